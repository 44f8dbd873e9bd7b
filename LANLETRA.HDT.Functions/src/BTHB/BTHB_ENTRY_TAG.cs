/*
 * Names BTHB entry tags, numbered 0 to 15 so each tag fits in four bits.
 */
namespace LANLETRA.HDT.Functions.BTHB
{
	public enum BTHB_ENTRY_TAG
	{
		TRACE_START						=  0, 
		BIT_MAP							=  1, 
		UNCOND_BRANCH					=  2, 
		INSTBRKPT_EXP					=  3, 
		INTERRUPT				        =  4, 
		IRET							=  5, 
		SYS_INTERRUPT				    =  6, 
		RSM								=  7, 
		REG_LOAD						=  8, 
		USER_LABEL						=  9, 
		TSC								= 10, 
		DATABRKPT						= 11, 
		/// <summary>
		/// The four reserved names fill out values 12 to 15.
		/// </summary>
		RESERVED_1						= 12, 
		RESERVED_2						= 13, 
		RESERVED_3						= 14, 
		RESERVED_4						= 15 
	};
} // namespace LANLETRA.HDT.Functions.BTHB
