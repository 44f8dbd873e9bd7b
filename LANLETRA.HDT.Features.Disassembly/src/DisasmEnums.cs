/*
 * Enumerations for the disassembly views: breakpoint icon states that combine hardware, software
 * and arrow markers, and the column identifiers.
 */
namespace LANLETRA.HDT.Features.Disassembly
{
	#region struct_enum

	internal enum BP_ICON
	{
		NONE = -1,
		ARROW,
		HW_DIS,					 //1, 
		HW_DIS_ARROW,			 //2, 
		HW_ENA,					 //3, 
		HW_ENA_ARROW,			 //4, 
		HW_DIS_SW_ENA,			 //5, 
		HW_DIS_SW_ENA_ARROW,	 //6, 
		HW_ENA_SW_DIS,			 //7,
		HW_ENA_SW_DIS_ARROW,	 //8,
		HW_SW_DIS,				 //9, 
		HW_SW_DIS_ARROW,		 //10,
		HW_SW_ENA,				 //11,
		HW_SW_ENA_ARROW,		 //12,
		SW_DIS,					 //13
		SW_DIS_ARROW,			 //14
		SW_ENA,					 //15
		SW_ENA_ARROW			 //16
	}

	public enum COL : int
	{
		/// <summary>
		/// Numbering starts at 1, so ADDR through CODE_SIZE take the values 2 to 6.
		/// </summary>
		BP = 1,
		ADDR,
		OPCODE,
		MNEMONIC,
		CODE,
		CODE_SIZE
	}
	#endregion
}
