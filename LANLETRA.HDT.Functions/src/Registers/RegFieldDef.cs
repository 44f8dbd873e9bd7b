/*
 * Defines field identifier strings for many register kinds, grouped by register, plus static
 * ArrayList slots named after registers. RegFieldIds holds only const strings. RegFieldDef's
 * static constructor creates empty lists for some slots, adds no entries, and leaves the other
 * slots null. Nothing here reads hardware or the database; the values are plain labels whose
 * meaning lies in the code that compares them.
 */
using System;
using System.Collections;
using System.Text;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// This serves as a central location for the field identifiers of the registers.
	/// </summary>
	public class RegFieldIds
	{
		#region Data Cache Registers
		/// <summary>
		/// Because these are const, the strings are copied into each referencing assembly at
		/// compile time. A changed value takes effect there only after that assembly is rebuilt.
		/// </summary>
		public const string WRITE = "W";
		public const string Way = "WAY";
		public const string ArrayID = "ArrayID";
		public const string SetParity = "SP";
		public const string DataCacheIndex = "Index";
		public const string Tag = "Tag";
		public const string Parity = "P";
		public const string StateParityForState32 = "SP1";
		public const string StateParityForState10 = "SP0";
		/// <summary>
		/// Same value as State in the tag array group, so code comparing field ids cannot tell the
		/// two apart.
		/// </summary>
		public const string DataCacheState = "State";
		/// <summary>
		/// Shares the value "Bank" with RedundantRowSelect.
		/// </summary>
		public const string CacheBankSelect = "Bank";
		public const string ECCForData = "ECC";
		/// <summary>
		/// The naming is crossed: this constant holds "Parity", while the constant named Parity
		/// holds "P".
		/// </summary>
		public const string ExtraParityBit = "Parity";
		public const string Data = "Data";
		public const string Repair = "R";
		#endregion

		#region Redundant Row Registers
		/// <summary>
		/// Uses the same "Bank" value as CacheBankSelect, so a field named "Bank" satisfies both
		/// constants.
		/// </summary>
		public const string RedundantRowSelect = "Bank";
		public const string RedundantRowEnable = "En";
		public const string RedundantRow = "Row";
		public const string RedundantRowEmem = "Em";
		#endregion

		#region Tag Array Registers
		public const string TagParity = "TP";
		public const string ValidParity = "VP";
		public const string StateParity = "StP";
		/// <summary>
		/// Valid is "V", the same value as IORRMask_Valid, while MTRRPhysMask_Valid spells out
		/// "Valid".
		/// </summary>
		public const string Valid = "V";
		public const string State = "State";
		public const string Writeable = "Writeable";
		#endregion

		#region STATE values for L2 and L1 (Data and Inst.)
		/// <summary>
		/// These are grouped as state values rather than field ids. WB and Writeback are separate
		/// strings and do not compare equal.
		/// </summary>
		public const string Wr = "Wr";
		public const string WB = "WB";
		public const string SMC = "SMC";
		public const string Writeback = "Writeback";
		#endregion
		#region NB Specigic Registers
		public const string LRU = "LRU";
		public const string IxD = "IxD";
		#endregion

		#region DR7 Flags

		/// <summary>
		/// The breakpoint enables follow a fixed pattern: L or G followed by the breakpoint index 0
		/// to 3. Alongside them are three longer descriptive ids with no index.
		/// </summary>
		public const string LocalExactEnabledBP0 = "L0";
		public const string GlobalExactEnabledBP0 = "G0";
		public const string LocalExactEnabledBP1 = "L1";
		public const string GlobalExactEnabledBP1 = "G1";
		public const string LocalExactEnabledBP2 = "L2";
		public const string GlobalExactEnabledBP2 = "G2";
		public const string LocalExactEnabledBP3 = "L3";
		public const string GlobalExactEnabledBP3 = "G3";
		public const string LocalExactEnabled = "Local Exact Enabled";
		public const string GlobalExactEnabled = "Global Exact Enabled";
		public const string GeneralDetectEnabled = "General Detect Enabled";

		/// <summary>
		/// Each of the four breakpoints has an RW id and a LEN id, numbered 0 to 3 like the enables
		/// above.
		/// </summary>
		public const string TransTypeBP0 = "RW0";
		public const string LengthBP0 = "LEN0";
		public const string TransTypeBP1 = "RW1";
		public const string LengthBP1 = "LEN1";
		public const string TransTypeBP2 = "RW2";
		public const string LengthBP2 = "LEN2";
		public const string TransTypeBP3 = "RW3";
		public const string LengthBP3 = "LEN3";
		#endregion

		#region DR6 Flags
		/// <summary>
		/// B0 to B3 give one id per breakpoint. BD, BS and BT are single ids not tied to an index.
		/// </summary>
		public const string BP0Detect = "B0";
		public const string BP1Detect = "B1";
		public const string BP2Detect = "B2";
		public const string BP3Detect = "B3";
		public const string BPDbgRegAccDetect = "BD";
		public const string BPSingleStep = "BS";
		public const string BPTaskSwitch = "BT";  
		#endregion  

		#region rFLAGS flags
		/// <summary>
		/// Several constant names differ from their values, for example FLAGSIdFlag is "ID" and
		/// IOPrivlegeFlag is "IOPL", so search by value when tracing uses.
		/// </summary>
		public const string CarryFlag = "CF";
		public const string ParityFlag = "PF";
		public const string AuxiliaryFlag = "AF";
		public const string ZeroFlag = "ZF";
		public const string SignFlag = "SF";
		public const string TrapFlag = "TF";
		public const string InterruptFlag = "IF";
		public const string DirectionFlag = "DF";
		public const string OverflowFlag = "OF";
		public const string IOPrivlegeFlag = "IOPL";
		public const string NestedTask = "NT";
		public const string ResumeFlag = "RF";
		public const string Virtual8086Mode = "VM";
		public const string AlignmentCheck = "AC";
		public const string VirtualInterruptFlag = "VIF";
		public const string VirtualInterruptPending = "VIP";
		public const string FLAGSIdFlag = "ID";
		#endregion

		#region DebugCtl flags
		public const string LastBranchRecord = "LBR";
		public const string BranchSingleStep = "BTF";
		public const string PerfPinControl0 = "PB0";
		public const string PerfPinControl1 = "PB1";
		public const string PerfPinControl2 = "PB2";
		public const string PerfPinControl3 = "PB3";
		#endregion

		#region MCodeCTL flags
		/// <summary>
		/// From here on, many values are descriptive phrases containing spaces and characters such
		/// as '!', '#' and '/'. They must match exactly, including spacing and case.
		/// </summary>
		public const string EnableStoreDataMatchBP = "Data Match BPs";
		public const string Inst3DNow = "3DNow! causes #DNA";
		public const string MMXInstCausesDNA = "MMX causes #DNA";
		public const string x86InstCausesDNA = "x86 causes #DNA";
		public const string SSEInstCausesDNA = "SSE causes #DNA";
		#endregion

		#region HDT Control register
		public const string SignatureOnBPPins = "Signature on BP";
		public const string EnterHDTMode = "Enter HDT Mode";
		public const string EnableExceptionBreakpointing = "Enable Except BP";
		public const string ExceptionOrInterruptVector = "Excpt/Int Vector";
		public const string EnterDebugEndWRMSR = "Enter Debug end WRMSR";
		public const string EnterDebugEndCPUId = "Enter Debug end CPUID";
		public const string RedirectToHDT = "HDT_DBG";
		public const string DisableSnoopsHDTMode = "Disable Snoops in HDT";
		public const string EnableCondHDT = "Enable Conditional HDT";
		public const string HDTTrueBranch = "True Branch";
		public const string HDTFalseBranch = "False Branch";
		public const string CondHDTCompRegAddr = "Conditional HDT Compare Reg Address";
		#endregion

		#region SYS CFG
		public const string MttrTom2En = "TOM2";
		public const string MttrVarDramEn = "MVDM";
		public const string MttrFixDramModEn = "MFDM";
		public const string MttrFixDramEn = "MFDE";
		public const string SysUcLockEn = "SULE";
		public const string ChxToDirtyDis = "CTDD";
		public const string ClVicBlkEn = "CVBE";
		public const string SetDirtyEnO = "SDEO";
		public const string SetDirtyEnS = "SDES";
		#endregion

		#region SMM MASK
		public const string SMMAValid = "AVA";
		public const string SMMTValid = "TVA";
		public const string SMMAClose = "ACL";
		public const string SMMTClose = "TCL";
		public const string SMMAMTypeIoWC = "AMI";
		public const string SMMTMTypeIoWC = "TMI";
		public const string SMMAMTypeDRAM = "LANLETRA";
		public const string SMMTMTypeDRAM = "TMD";
		public const string SMMMASKHL = "SMK";
		#endregion

		#region DebugStatus flags
		public const string ExceptionBreakpointMatch = "Excpt BP Match";
		public const string SystemManageModeActive = "Sys Manage Mode Active";
		public const string BranchHistTraceBufOverflow = "Brnch Hist Buf Ovrflw";
		#endregion

		#region CR0 flags
		/// <summary>
		/// PAT_SUPPORT sits in the CR0 group even though it lacks the CR0_ prefix. Like the two CR0
		/// ids, its value equals its constant name.
		/// </summary>
		public const string CR0_PG = "CR0_PG";
		public const string CR0_PE = "CR0_PE";
		public const string PAT_SUPPORT = "PAT_SUPPORT";
		#endregion

		#region MTRRDefType
		/// <summary>
		/// These constant names carry a register prefix that the values lack, so strings such as
		/// "Type" and "E" are not unique to MTRRDefType.
		/// </summary>
		public const string MTRRDefType_En = "E";
		public const string MTRRDefType_FixEn = "FE";
		public const string MTRRDefType_DefMemType = "Type";
		#endregion

		#region IORRMask
		public const string IORRMask_Mask = "Mask";
		public const string IORRMask_Valid = "V";
		#endregion

		#region MTRRPhysMask
		public const string MTRRPhysMask_PhysMask = "PhysMask";
		public const string MTRRPhysMask_Valid = "Valid";
		#endregion

		#region APICBase
		public const string APICBase_Addr = "ApicBase";
		public const string APICBase_ApicEn = "ApicEn";
		public const string APICBase_BSP = "BSP";
		#endregion

		#region PAT
		public const string PAT_PA0 = "PA0";
		#endregion

		#region CSAttr
		public const string CSAttr_L = "L";
		public const string CSAttr_D = "D";
		#endregion

		#region EFER
		public const string EFER_LMA = "LMA";
		#endregion

		#region Exception BreakPoint Ctl
		public const string MessageGoesDRAM = "Message Goes to DRAM";
		public const string MemoryTypeDescriptor = "Memory Type Descriptor";
		#endregion

		#region Branch History Trace Ctl
		public const string TraceEnable = "Trace Enable";
		public const string EnableFullTraceAllBranches = "Enable Full Trace Record";
		public const string UncondBranchIntoBitmap = "Unconditional Branches Entered Into Bitmap";
		public const string EnableTimeStamp = "Enable Time Stamp";
		public const string EnableDbgIntOnBufOvrflw = "Enable Debug Interrupt On Trace Buffer Overflow";
		public const string EnablePrivlegeTrace = "Enable Privilege Level Specific Trace";
		public const string TRNGFieldPrivledge = "TRNG Field Privilege";
		public const string TraceSMICode = "Trace SMI Code";
		public const string TraceOperationCtrl = "Trace Operation Control";
		#endregion

		#region SRCR4
		public const string VirtualModeExt = "Virtual-8086 Mode Exts";
		public const string ProtectedVirtualInt = "Protected-Mode Virtual Ints";
		public const string TimeStampDisable = "Time Stamp Disable";
		public const string DebugExt = "Debugging Exts";
		public const string PageSizeExts = "Page Size Exts";
		public const string PhysAddrExts = "Physical Addr Exts";
		public const string MachineCheckEn = "Machine Check Enable";
		public const string PageGlobalEn = "Page Global Enable";
		public const string PerfMonCntrEn = "Performance-Monitering Counter Enable";
		public const string OSSupport = "Oper System FXSAVE/FXRSTOR Support";
		public const string OSUnmaskedExc = "Oper System Unmasked Excpt";
		#endregion

		#region NB CFG
		public const string DisMctToSriBypass = "Disable MCT-SRI Bypass";
		public const string DisSriToMctBypass = "Disable SRI-MCT Bypass";
		#endregion

		#region PerfEvtSel
		/// <summary>
		/// Besides the whole Event Qualification id, there is one id per unit mask bit, numbered 0
		/// to 7.
		/// </summary>
		public const string PerfEvtSel_EventMaskEnc = "Event Mask Unit Encoding";
		public const string PerfEvtSel_EventMask = "Unit and Event Selection";
		public const string PerfEvtSel_UnitMask = "Event Qualification";
		public const string PerfEvtSel_UnitMask0 = "Unit Mask Bit 0";
		public const string PerfEvtSel_UnitMask1 = "Unit Mask Bit 1";
		public const string PerfEvtSel_UnitMask2 = "Unit Mask Bit 2";
		public const string PerfEvtSel_UnitMask3 = "Unit Mask Bit 3";
		public const string PerfEvtSel_UnitMask4 = "Unit Mask Bit 4";
		public const string PerfEvtSel_UnitMask5 = "Unit Mask Bit 5";
		public const string PerfEvtSel_UnitMask6 = "Unit Mask Bit 6";
		public const string PerfEvtSel_UnitMask7 = "Unit Mask Bit 7";
		public const string PerfEvtSel_UserMode = "User Mode";
		public const string PerfEvtSel_OSMode = "Operating-Sys Mode";
		public const string PerfEvtSel_EdgeDetect = "Edge Detect";
		public const string PerfEvtSel_PinControl = "Pin Control";
		public const string PerfEvtSel_InterruptEnable = "Enable APIC Interrupt";
		public const string PerfEvtSel_CounterEnable = "Enable Counter";
		public const string PerfEvtSel_InvertMask = "Invert Counter Mask";
		public const string PerfEvtSel_CounterMask = "Counter Mask";
		#endregion
		
	}

	/// <summary>
	/// Contains the fields and decription for all registers in definition form.
	/// Creating these is somewhat involved, and thus these are created for use
	/// prior to creating the register.
	/// </summary>
	public class RegFieldDef
	{
		/// <summary>
		/// These are public static fields, so every user shares one list instance per slot, and
		/// anything added is seen by all later readers. These seven are not created by the static
		/// constructor and stay null until assigned.
		/// </summary>
		public static ArrayList	SRDR7;
		public static ArrayList	SRDR6;
		public static ArrayList	rFlags;
		public static ArrayList	DebugCtlMSR;
		public static ArrayList	DebugCtlMSR2;   
		public static ArrayList	MCodeCTL;
		public static ArrayList	HDT_CFG;
	
		/// <summary>
		/// SYS_CFG, SMM_Mask, DebugStatusMSR and CR0 receive empty lists in the static constructor.
		/// </summary>
		public static ArrayList	SYS_CFG;
		public static ArrayList	SMM_Mask;
		public static ArrayList	DebugStatusMSR;
		public static ArrayList	CR0;
                
		/// <summary>
		/// All eight slots from here through EFER also get empty lists in the static constructor.
		/// </summary>
		public static ArrayList	CpuIdExtFeatures;
		public static ArrayList MTRRDefType;
		public static ArrayList IORRMask;
		public static ArrayList MTRRPhysMask;
		public static ArrayList ApicBase;
		public static ArrayList PAT;
		public static ArrayList CSAttr;
		public static ArrayList	EFER;
	    
		/// <summary>
		/// EXCP_BP_CTL, BHTraceCTL, SRCR4, NB_CFG and PerfEvtSel are not created in the static
		/// constructor, so reading them before assignment yields null.
		/// </summary>
		public static ArrayList EXCP_BP_CTL;
		public static ArrayList BHTraceCTL;

		public static ArrayList SRCR4;
		public static ArrayList NB_CFG;
 
		// MSR
		public static ArrayList PerfEvtSel;
		#region Create RegData
		/// <summary>
		/// Runs once, before the first access to any static field of RegFieldDef. It only allocates
		/// empty lists and fills none of them.
		/// </summary>
		static RegFieldDef()
		{
			SYS_CFG  = new ArrayList();
		
			SMM_Mask = new ArrayList();
			DebugStatusMSR = new ArrayList();

			CR0   = new ArrayList();

			CpuIdExtFeatures  = new ArrayList();
			MTRRDefType = new ArrayList();
			IORRMask = new ArrayList();
			MTRRPhysMask = new ArrayList();
			ApicBase     = new ArrayList();
			PAT = new ArrayList();
			CSAttr = new ArrayList();
			EFER = new ArrayList();

		}
		#endregion
	}
}
