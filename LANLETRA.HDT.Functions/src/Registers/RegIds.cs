/*
 * Gathers register identifiers as string constants, each eleven hexadecimal digits, for other code
 * to pass wherever a register must be named. Nothing here computes, parses or checks a value.
 * Because these are C# const fields, each string is copied into the calling assembly at build
 * time, so a changed value reaches callers only after they are rebuilt. The first character splits
 * the table into families: 3 for the block commented as MSR IDs, 1 for general, floating-point and
 * XMM registers, 2 for segment, Emem and internal registers, and A for paired cache-array entries.
 * Many names share one value, so mapping a value back to a single name is ambiguous.
 */
namespace LANLETRA.HDT.Functions.Registers
{
    /// <summary>
    /// Holds only public const string fields, reached as RegIds.Name without an instance, and an
    /// instance would carry no state. Field order has no bearing on the values, so a new entry can
    /// go anywhere. Search the whole class for its value first, because an existing match makes the
    /// new name an alias. Values are plain strings, so under an ordinal comparison a lower-case hex
    /// digit or a dropped leading zero gives a different ID.
    /// </summary>
    public class RegIds
    {
        //**************************  Different Register Ids **********************
        //MSR Register IDs
        public const string rFLAGS = "10000000008";
        /// <summary>
        /// From here the 3-family values take one of two shapes: 30000000 followed by three digits,
        /// or 300C00 followed by five. Within each numbered run below, the last digits step by one
        /// per register.
        /// </summary>
        public const string DebugCtlMSR = "300000001D9";
        /// <summary>
        /// Its value belongs to the 300C00110xx run further down and fills the gap between
        /// CpuIdExtFeatures at 300C0011005 and BHTraceBase at 300C0011007. Anyone looking for a
        /// free value in that run must count this entry too.
        /// </summary>
        public const string DebugStatusMSR = "300C0011006";
        /// <summary>
        /// MachineCheckAddr and MachineCheckType hold the two smallest values in the 3 family,
        /// 30000000000 and 30000000001.
        /// </summary>
        public const string MachineCheckAddr = "30000000000";
        public const string MachineCheckType = "30000000001";
        /// <summary>
        /// TSC_MSR is a separate string from the 2-family TSC, TSC_LO and TSC_HI entries, so
        /// choosing between these names picks a different ID.
        /// </summary>
        public const string TSC_MSR = "30000000010";
        public const string APICBASE = "3000000001B";
        public const string EBL_CR_POWERON = "3000000002A";
        public const string PatchLevel = "3000000008B";
        public const string MTRRcap = "300000000FE";
        public const string MCG_CAP = "30000000179";
        public const string MCG_STAT = "3000000017A";
        public const string MCG_CTL = "3000000017B";
        public const string LastBranchFromIP = "300000001DB";
        public const string LastBranchToIP = "300000001DC";
        public const string LastIntFromIP = "300000001DD";
        public const string LastIntToIP = "300000001DE";
        /// <summary>
        /// Variable MTRR entries come in base and mask pairs: pair n puts the base at hex 200 plus
        /// 2n and the mask one higher. For pair 5 that gives 200 + A = 20A for MTRRphysBase5 and
        /// 20B for MTRRphysMask5. Pair 7 ends the run at 20F.
        /// </summary>
        public const string MTRRphysBase0 = "30000000200";
        public const string MTRRphysMask0 = "30000000201";
        public const string MTRRphysBase1 = "30000000202";
        public const string MTRRphysMask1 = "30000000203";
        public const string MTRRphysBase2 = "30000000204";
        public const string MTRRphysMask2 = "30000000205";
        public const string MTRRphysBase3 = "30000000206";
        public const string MTRRphysMask3 = "30000000207";
        public const string MTRRphysBase4 = "30000000208";
        public const string MTRRphysMask4 = "30000000209";
        public const string MTRRphysBase5 = "3000000020A";
        public const string MTRRphysMask5 = "3000000020B";
        public const string MTRRphysBase6 = "3000000020C";
        public const string MTRRphysMask6 = "3000000020D";
        public const string MTRRphysBase7 = "3000000020E";
        public const string MTRRphysMask7 = "3000000020F";
        /// <summary>
        /// Fixed-range entries are not contiguous: 250, then 258 and 259, then eight consecutive
        /// values from 268 to 26F. C# names are case-sensitive, so the two MTRRFIX4k names and the
        /// six MTRRfix4k names must be written exactly as declared.
        /// </summary>
        public const string MTRRfix64k_0000 = "30000000250";
        public const string MTRRfix16k_80000 = "30000000258";
        public const string MTRRfix16k_A0000 = "30000000259";
        public const string MTRRFIX4k_C0000 = "30000000268";
        public const string MTRRFIX4k_C8000 = "30000000269";
        public const string MTRRfix4k_D0000 = "3000000026A";
        public const string MTRRfix4k_D8000 = "3000000026B";
        public const string MTRRfix4k_E0000 = "3000000026C";
        public const string MTRRfix4k_E8000 = "3000000026D";
        public const string MTRRfix4k_F0000 = "3000000026E";
        public const string MTRRfix4k_F8000 = "3000000026F";
        public const string PAT = "30000000277";
        public const string MTRRdefType = "300000002FF";
        /// <summary>
        /// Each machine-check bank n takes four consecutive values starting at hex 400 plus 4n, in
        /// the fixed order CTL, STATUS, ADDR, MISC. Bank 3 therefore starts at 400 + C = 40C and
        /// runs to 40F. Bank 4, the last here, covers 410 to 413.
        /// </summary>
        public const string MC0_CTL = "30000000400";
        public const string MC0_STATUS = "30000000401";
        public const string MC0_ADDR = "30000000402";
        public const string MC0_MISC = "30000000403";
        public const string MC1_CTL = "30000000404";
        public const string MC1_STATUS = "30000000405";
        public const string MC1_ADDR = "30000000406";
        public const string MC1_MISC = "30000000407";
        public const string MC2_CTL = "30000000408";
        public const string MC2_STATUS = "30000000409";
        public const string MC2_ADDR = "3000000040A";
        public const string MC2_MISC = "3000000040B";
        public const string MC3_CTL = "3000000040C";
        public const string MC3_STATUS = "3000000040D";
        public const string MC3_ADDR = "3000000040E";
        public const string MC3_MISC = "3000000040F";
        public const string MC4_CTL = "30000000410";
        public const string MC4_STATUS = "30000000411";
        public const string MC4_ADDR = "30000000412";
        public const string MC4_MISC = "30000000413";
        /// <summary>
        /// The SYSENTER trio, 174 to 176, is listed after the bank run although its values fall
        /// just below MCG_CAP at 179. The class is not sorted by value, so neighbours in the file
        /// say nothing about neighbouring IDs.
        /// </summary>
        public const string SYSENTER_CS = "30000000174";
        public const string SYSENTER_ESP = "30000000175";
        public const string SYSENTER_EIP = "30000000176";
        /// <summary>
        /// These entries switch to the 300C00 shape, with 80 to 84 in one run and then 100 to 102
        /// for FS_BASE, GS_BASE and KernelGSbase. FS_BASE and GS_BASE are different strings from
        /// the 2-family FSBase and GSBase, whose names differ only by the underscore and letter
        /// case.
        /// </summary>
        public const string EFER = "300C0000080";
        public const string STAR = "300C0000081";
        public const string LSTAR = "300C0000082";
        public const string CSTAR = "300C0000083";
        public const string SYSCALL_FLAG_MASK = "300C0000084";
        public const string FS_BASE = "300C0000100";
        public const string GS_BASE = "300C0000101";
        public const string KernelGSbase = "300C0000102";
        /// <summary>
        /// Controls and counters are grouped, not interleaved. PERF_CTL0 to PERF_CTL3 take 10000 to
        /// 10003, and counter n sits at 10004 plus n, so PERF_CTR2 is 10006. The 2-family PERFMON
        /// entries use a different layout.
        /// </summary>
        public const string PERF_CTL0 = "300C0010000";
        public const string PERF_CTL1 = "300C0010001";
        public const string PERF_CTL2 = "300C0010002";
        public const string PERF_CTL3 = "300C0010003";
        public const string PERF_CTR0 = "300C0010004";
        public const string PERF_CTR1 = "300C0010005";
        public const string PERF_CTR2 = "300C0010006";
        public const string PERF_CTR3 = "300C0010007";
        public const string SYS_CFG = "300C0010010";
        public const string HWCR = "300C0010015";
        /// <summary>
        /// IORR entries pair like the MTRR ones, with the base on the even value and the mask on
        /// the next. Pair 0 is 10016 and 10017, and pair 1 is 10018 and 10019.
        /// </summary>
        public const string IORR_BASE0 = "300C0010016";
        public const string IORR_MASK0 = "300C0010017";
        public const string IORR_BASE1 = "300C0010018";
        public const string IORR_MASK1 = "300C0010019";
        /// <summary>
        /// TOP_MEM and TOP_MEM2 are not adjacent, because Clk_CTL and L2_CFG_MSR take 1001B and
        /// 1001C between 1001A and 1001D.
        /// </summary>
        public const string TOP_MEM = "300C001001A";
        public const string Clk_CTL = "300C001001B";
        public const string L2_CFG_MSR = "300C001001C";
        public const string TOP_MEM2 = "300C001001D";
        public const string MANID_MSR = "300C001001E";
        public const string PATCH_LOADER = "300C0010020";
        public const string MBOX_IN_MSR = "300C0010021";
        public const string MBOX_OUT_MSR = "300C0010022";
        /// <summary>
        /// The six name-string entries are consecutive, with index n at 10030 plus n, so
        /// CPUIDNameString4 is 10034.
        /// </summary>
        public const string CPUIDNameString0 = "300C0010030";
        public const string CPUIDNameString1 = "300C0010031";
        public const string CPUIDNameString2 = "300C0010032";
        public const string CPUIDNameString3 = "300C0010033";
        public const string CPUIDNameString4 = "300C0010034";
        public const string CPUIDNameString5 = "300C0010035";
        public const string PowerCtl = "300C0010040";
        public const string FidVidCtl = "300C0010041";
        public const string FidVidStatus = "300C0010042";
        public const string ThermTripStatus = "300C0010043";
        /// <summary>
        /// The four trap-address entries take 10050 to 10053, and the control entry follows at
        /// 10054, one past the last address.
        /// </summary>
        public const string IOTRAP_ADDR0 = "300C0010050";
        public const string IOTRAP_ADDR1 = "300C0010051";
        public const string IOTRAP_ADDR2 = "300C0010052";
        public const string IOTRAP_ADDR3 = "300C0010053";
        public const string IOTRAP_CTL = "300C0010054";
        public const string APIC_C2_C3 = "300C0010055";
        /// <summary>
        /// Callers must use these names exactly as declared, including the lower-case b in
        /// Sysbus_SpecCycBase while its neighbours start SysBus. C# treats the two spellings as
        /// different identifiers.
        /// </summary>
        public const string SysBus_IOBase = "300C0010100";
        public const string SysBus_CondfigBase = "300C0010101";
        public const string SysBus_IAckBase = "300C0010102";
        public const string Sysbus_SpecCycBase = "300C0010103";
        public const string SysBus_UpperAddr = "300C0010104";
        public const string SMM_ENTER_SCYC = "300C0010105";
        public const string SMM_EXIT_SCYC = "300C0010106";
        /// <summary>
        /// From SMM_BASE to MMU_DEV_BASE the values run without a gap from 10111 to 1011C, twelve
        /// entries. No entry in this class takes 10107 through 10110, the range between
        /// SMM_EXIT_SCYC and SMM_BASE.
        /// </summary>
        public const string SMM_BASE = "300C0010111";
        public const string SMMADDRHL = "300C0010112";
        public const string SMMMASKHL = "300C0010113";
        public const string SEMCR = "300C0010114";
        public const string SK_ENTRYPT = "300C0010115";
        public const string SK_EPSEGS = "300C0010116";
        public const string SKEDABASE = "300C0010117";
        public const string RPVBASE = "300C0010118";
        public const string TX_CR3 = "300C0010119";
        public const string SM_IOPM_BASE = "300C001011A";
        public const string SM_MSR_PBM_BASE = "300C001011B";
        public const string MMU_DEV_BASE = "300C001011C";
        /// <summary>
        /// The 300C00110xx run starts here and is contiguous from 11000 to 11011 once
        /// DebugStatusMSR, declared at the top with 11006, is counted.
        /// </summary>
        public const string McodeCtl = "300C0011000";
        public const string APIC_ClusterID = "300C0011001";
        public const string ConfigAddrPort = "300C0011002";
        public const string ConfigDataPort = "300C0011003";
        public const string CpuIdFeatures = "300C0011004";
        public const string CpuIdExtFeatures = "300C0011005";
        public const string BHTraceBase = "300C0011007";
        public const string BHTracePtr = "300C0011008";
        public const string BHTracelimit = "300C0011009";
        public const string HDT_CFG = "300C001100A";
        public const string FastFlushCount = "300C001100B";
        public const string IntMstate = "300C001100C";
        public const string CpuIdHyperExtFeatures = "300C001100D";
        public const string WRMSRBreakpoint = "300C001100E";
        public const string WRMSRBreakpointMask = "300C001100F";
        public const string BHTraceCTL = "300C0011010";
        public const string BHTraceUsrD = "300C0011011";
        /// <summary>
        /// MobilDebug and ExcpBP_RIP hold the same string, 300C0011014, so either name selects the
        /// same ID and a reverse lookup cannot tell which was meant. No entry takes 11012 or 11013.
        /// </summary>
        public const string MobilDebug = "300C0011014";
        public const string ExcpBP_RIP = "300C0011014";
        public const string ExcpBP_RIP_MASK = "300C0011015";
        public const string CondHDT_Value = "300C0011016";
        public const string CondHDT_Value_MASK = "300C0011017";
        public const string ExcpBP_Ctl = "300C0011018";
        /// <summary>
        /// From NBBist the run continues without a gap through 1101F and, past the blank line, on
        /// to DR0_ADDR_MASK at 11027. The values 11019 to 1101C are not taken.
        /// </summary>
        public const string NBBist = "300C001101D";
        public const string ThermTrip2 = "300C001101E";
        public const string NB_CFG = "300C001101F";

        public const string LS_CFG = "300C0011020";
        public const string IC_CFG_MSR = "300C0011021";
        public const string DC_CFG_MSR = "300C0011022";
        public const string BU_CFG = "300C0011023";
        public const string DBGCTLMSR2 = "300C0011024";
        /// <summary>
        /// The underscored DR0_Data_Match, DR0_Data_Mask and DR0_ADDR_MASK belong to the 3 family.
        /// The 2 family has DR0DataMatch, DR0DataMask and DR0AddressMask with unrelated values, so
        /// the spelling alone decides which ID a caller gets.
        /// </summary>
        public const string DR0_Data_Match = "300C0011025";
        public const string DR0_Data_Mask = "300C0011026";
        public const string DR0_ADDR_MASK = "300C0011027";

        /// <summary>
        /// Each SRB name ends in the same three characters as its value, which is 300C0012 followed
        /// by those characters. So SRB1A3 is 300C00121A3 and SRB000 is 300C0012000. The list is not
        /// sorted: 1D4 comes before 1BF, and the 168 to 16B group comes after 1DC.
        /// </summary>
        public const string SRB000 = "300C0012000";
        public const string SRB001 = "300C0012001";
        public const string SRB100 = "300C0012100";
        public const string SRB101 = "300C0012101";
        public const string SRB102 = "300C0012102";
        public const string SRB10B = "300C001210B";
        public const string SRB112 = "300C0012112";
        /// <summary>
        /// L2_DA and L2_CFG0 to L2_CFG3 use the same 300C0012 prefix, with configuration index n at
        /// 12130 plus n.
        /// </summary>
        public const string L2_DA = "300C001211E";
        public const string L2_CFG0 = "300C0012130";
        public const string L2_CFG1 = "300C0012131";
        public const string L2_CFG2 = "300C0012132";
        public const string L2_CFG3 = "300C0012133";
        public const string SRB1A0 = "300C00121A0";
        public const string SRB1A2 = "300C00121A2";
        public const string SRB1A3 = "300C00121A3";
        public const string SRB1D4 = "300C00121D4";
        public const string SRB1BF = "300C00121BF";
        /// <summary>
        /// Three descriptive names repeat SRB values: IC_DR0_ADDR_MASK_MSR equals SRB1D0,
        /// IC_CTL_MSR equals SRB1D6 and IC_FATAL_MSR equals SRB1DC. The 2 family has
        /// IC_DR0_ADDR_MASK, IC_CTL and IC_FATAL ending in the same three digits but starting
        /// 2000000, so dropping the _MSR suffix changes the family.
        /// </summary>
        public const string SRB1D0 = "300C00121D0";
        public const string IC_DR0_ADDR_MASK_MSR = "300C00121D0";
        public const string SRB1D1 = "300C00121D1";
        public const string SRB1D2 = "300C00121D2";
        public const string SRB1D3 = "300C00121D3";
        public const string SRB1D5 = "300C00121D5";
        public const string SRB1D6 = "300C00121D6";
        public const string IC_CTL_MSR = "300C00121D6";
        public const string SRB1DC = "300C00121DC";
        public const string IC_FATAL_MSR = "300C00121DC";
        public const string SRB168 = "300C0012168";
        public const string SRB16B = "300C001216B";
        public const string SRB16A = "300C001216A";
        public const string SRB169 = "300C0012169";
        public const string SRB1CB = "300C00121CB";
        /// <summary>
        /// PWR_CTRL, at 121F2, is the highest 300C0012 value and the last 3-family entry.
        /// </summary>
        public const string PWR_CTRL = "300C00121F2";

        // Intel Register
        public const string EAX = "10000000000";
        public const string EBX = "10000000003";
        public const string ECX = "10000000001";
        public const string EDX = "10000000002";
        public const string ESP = "10000000004";
        public const string EBP = "10000000005";
        public const string ESI = "10000000006";
        public const string EDI = "10000000007";
        public const string EFLAG = "10000000008";
        public const string EIP = "10000000009";


        // rXX and rYY Are Same Register Values
        public const string rAX = "10000000000";
        public const string rBX = "10000000003";
        public const string rCX = "10000000001";
        public const string rDX = "10000000002";
        public const string rSP = "10000000004";
        public const string rBP = "10000000005";
        public const string rSI = "10000000006";
        public const string rDI = "10000000007";
        public const string rFLAG = "10000000008";
        public const string rIP = "10000000009";

        /// <summary>
        /// RegDataHi fills value 0A between rIP and R8. R8 to R15 then follow at 0B plus (n minus
        /// 8), so R12 is 0B + 4 = 0F and R15 ends the run at 12.
        /// </summary>
        public const string RegDataHi = "1000000000A";
        public const string R8 = "1000000000B";
        public const string R9 = "1000000000C";
        public const string R10 = "1000000000D";
        public const string R11 = "1000000000E";
        public const string R12 = "1000000000F";
        public const string R13 = "10000000010";
        public const string R14 = "10000000011";
        public const string R15 = "10000000012";

        /// <summary>
        /// Each x87 register n occupies four values from hex 20 plus 4n. LOW, MID and HIGH fill the
        /// first three, and a control or status entry fills the fourth (FPUCW, FPUSW, FPUTW,
        /// FPUOpcode, then the code selector and offset, then the data selector and offset). The
        /// unsuffixed FPU_REGn repeats the LOW digits but starts 101 instead of 100. For n = 3, 20
        /// + C = 2C, giving LOW 2C, MID 2D, HIGH 2E, FPUOpcode 2F and FPU_REG3 1010000002C.
        /// </summary>
        public const string FPU_REG0 = "10100000020";
        public const string FPU_REG0_LOW = "10000000020";
        public const string FPU_REG0_MID = "10000000021";
        public const string FPU_REG0_HIGH = "10000000022";
        public const string FPUCW = "10000000023";
        public const string FPU_REG1 = "10100000024";
        public const string FPU_REG1_LOW = "10000000024";
        public const string FPU_REG1_MID = "10000000025";
        public const string FPU_REG1_HIGH = "10000000026";
        public const string FPUSW = "10000000027";
        public const string FPU_REG2 = "10100000028";
        public const string FPU_REG2_LOW = "10000000028";
        public const string FPU_REG2_MID = "10000000029";
        public const string FPU_REG2_HIGH = "1000000002A";
        public const string FPUTW = "1000000002B";
        public const string FPU_REG3 = "1010000002C";
        public const string FPU_REG3_LOW = "1000000002C";
        public const string FPU_REG3_MID = "1000000002D";
        public const string FPU_REG3_HIGH = "1000000002E";
        public const string FPUOpcode = "1000000002F";
        public const string FPU_REG4 = "10100000030";
        public const string FPU_REG4_LOW = "10000000030";
        public const string FPU_REG4_MID = "10000000031";
        public const string FPU_REG4_HIGH = "10000000032";
        public const string FPUCodeSelector = "10000000033";
        public const string FPU_REG5 = "10100000034";
        public const string FPU_REG5_LOW = "10000000034";
        public const string FPU_REG5_MID = "10000000035";
        public const string FPU_REG5_HIGH = "10000000036";
        public const string FPUCodeOffset = "10000000037";
        public const string FPU_REG6 = "10100000038";
        public const string FPU_REG6_LOW = "10000000038";
        public const string FPU_REG6_MID = "10000000039";
        public const string FPU_REG6_HIGH = "1000000003A";
        public const string FPUDataSelector = "1000000003B";
        public const string FPU_REG7 = "1010000003C";
        public const string FPU_REG7_LOW = "1000000003C";
        public const string FPU_REG7_MID = "1000000003D";
        public const string FPU_REG7_HIGH = "1000000003E";
        public const string FPUDataOffset = "1000000003F";
        /// <summary>
        /// MXCSR takes value 43, the fourth slot of the group beginning at 40 that holds XMM0. Each
        /// XMM register n has _LO at hex 40 plus 4n and _HI one higher, and the unsuffixed name
        /// again starts 101. For n = 11, 40 + 2C = 6C, so XMM11_LO is 6C, XMM11_HI 6D and XMM11
        /// 1010000006C. Slot +2 is empty for every register, and slot +3 for all but XMM0.
        /// </summary>
        public const string MXCSR = "10000000043";
        public const string XMM0 = "10100000040";
        public const string XMM0_LO = "10000000040";
        public const string XMM0_HI = "10000000041";
        public const string XMM1 = "10100000044";
        public const string XMM1_LO = "10000000044";
        public const string XMM1_HI = "10000000045";
        public const string XMM2 = "10100000048";
        public const string XMM2_LO = "10000000048";
        public const string XMM2_HI = "10000000049";
        public const string XMM3 = "1010000004C";
        public const string XMM3_LO = "1000000004C";
        public const string XMM3_HI = "1000000004D";
        public const string XMM4 = "10100000050";
        public const string XMM4_LO = "10000000050";
        public const string XMM4_HI = "10000000051";
        public const string XMM5 = "10100000054";
        public const string XMM5_LO = "10000000054";
        public const string XMM5_HI = "10000000055";
        public const string XMM6 = "10100000058";
        public const string XMM6_LO = "10000000058";
        public const string XMM6_HI = "10000000059";
        public const string XMM7 = "1010000005C";
        public const string XMM7_LO = "1000000005C";
        public const string XMM7_HI = "1000000005D";
        public const string XMM8 = "10100000060";
        public const string XMM8_LO = "10000000060";
        public const string XMM8_HI = "10000000061";
        public const string XMM9 = "10100000064";
        public const string XMM9_LO = "10000000064";
        public const string XMM9_HI = "10000000065";
        public const string XMM10 = "10100000068";
        public const string XMM10_LO = "10000000068";
        public const string XMM10_HI = "10000000069";
        public const string XMM11 = "1010000006C";
        public const string XMM11_LO = "1000000006C";
        public const string XMM11_HI = "1000000006D";
        public const string XMM12 = "10100000070";
        public const string XMM12_LO = "10000000070";
        public const string XMM12_HI = "10000000071";
        public const string XMM13 = "10100000074";
        public const string XMM13_LO = "10000000074";
        public const string XMM13_HI = "10000000075";
        public const string XMM14 = "10100000078";
        public const string XMM14_LO = "10000000078";
        public const string XMM14_HI = "10000000079";
        public const string XMM15 = "1010000007C";
        public const string XMM15_LO = "1000000007C";
        public const string XMM15_HI = "1000000007D";
        /// <summary>
        /// Limits, bases and attributes use the same offsets from three starting values, 80, A0 and
        /// C0. ES to HS take offsets 0 to 6, and GDTR, LDTR, IDTR and TR take A to D, so FSBase is
        /// A0 + 4 = A4. The selector run from E0 stops at GS (E5), so LDTR and TR selectors exist
        /// only as Emem entries.
        /// </summary>
        public const string ESLimit = "20000000080";
        public const string CSLimit = "20000000081";
        public const string SSLimit = "20000000082";
        public const string DSLimit = "20000000083";
        public const string FSLimit = "20000000084";
        public const string GSLimit = "20000000085";
        public const string HSLimit = "20000000086";
        public const string GDTRLimit = "2000000008A";
        public const string LDTRLimit = "2000000008B";
        public const string IDTRLimit = "2000000008C";
        public const string TRLimit = "2000000008D";
        public const string ESBase = "200000000A0";
        public const string CSBase = "200000000A1";
        public const string SSBase = "200000000A2";
        public const string DSBase = "200000000A3";
        public const string FSBase = "200000000A4";
        public const string GSBase = "200000000A5";
        public const string HSBase = "200000000A6";
        public const string GDTRBase = "200000000AA";
        public const string LDTRBase = "200000000AB";
        public const string IDTRBase = "200000000AC";
        public const string TRBase = "200000000AD";
        /// <summary>
        /// EmemSMMBase is declared among the base entries, but its value, 240, lies in the Emem
        /// range that starts at 200.
        /// </summary>
        public const string EmemSMMBase = "20000000240";
        public const string ESAttr = "200000000C0";
        public const string CSAttr = "200000000C1";
        public const string SSAttr = "200000000C2";
        public const string DSAttr = "200000000C3";
        public const string FSAttr = "200000000C4";
        public const string GSAttr = "200000000C5";
        public const string HSAttr = "200000000C6";
        public const string GDTRAttr = "200000000CA";
        public const string LDTRAttr = "200000000CB";
        public const string IDTRAttr = "200000000CC";
        public const string TRAttr = "200000000CD";
        public const string ESSel = "200000000E0";
        public const string CSSel = "200000000E1";
        public const string SSSel = "200000000E2";
        public const string DSSel = "200000000E3";
        public const string FSSel = "200000000E4";
        public const string GSSel = "200000000E5";
        /// <summary>
        /// The Emem selector entries sit four apart from 200: ES at 200, CS 204, SS 208, DS 20C, FS
        /// 210 and GS 214, then LDTR 218 and TR 21C. Segment k in that order therefore sits at 200
        /// plus 4k.
        /// </summary>
        public const string EmemLDTRSel = "20000000218";
        public const string EmemTRSel = "2000000021C";
        public const string EmemESSel = "20000000200";
        public const string EmemCSSel = "20000000204";
        public const string EmemSSSel = "20000000208";
        public const string EmemDSSel = "2000000020C";
        public const string EmemFSSel = "20000000210";
        public const string EmemGSSel = "20000000214";
        public const string EmemTRLimit = "20000000238";
        /// <summary>
        /// The debug and control entries in the Emem range also sit on multiples of four: DR0 to
        /// DR3 at 350 to 35C, DR6 at 248, and CR0, CR2, CR3 and CR4 at 220, 228, 22C and 230. The
        /// gap at 224 between CR0 and CR2 carries the generic name Emem0024h.
        /// </summary>
        public const string EmemDR0 = "20000000350";
        public const string EmemDR1 = "20000000354";
        public const string EmemDR2 = "20000000358";
        public const string EmemDR3 = "2000000035C";
        public const string EmemDR6 = "20000000248";
        public const string EmemCR0 = "20000000220";
        public const string EmemCR2 = "20000000228";
        public const string EmemCR3 = "2000000022C";
        public const string EmemCR4 = "20000000230";
        /// <summary>
        /// The SR entries use small 2-family values: SRCR0 and SRCR4 at 0 and 1, SRDR0 to SRDR3 at
        /// 2 to 5 and SRDR7 at 6. SRDR6 takes 248, the same string as EmemDR6. SRCR0 and EAX differ
        /// only in the first character, so IDs must be compared in full.
        /// </summary>
        public const string SRCR0 = "20000000000";
        public const string SRCR4 = "20000000001";
        public const string SRDR0 = "20000000002";
        public const string SRDR1 = "20000000003";
        public const string SRDR2 = "20000000004";
        public const string SRDR3 = "20000000005";
        public const string SRDR6 = "20000000248";
        public const string SRDR7 = "20000000006";
        public const string VIRTCR = "20000000008";
        /// <summary>
        /// TSC and TSC_LO are the same string, and TSC_HI is one higher. The MCA entries below
        /// follow the same pattern, with the unsuffixed name standing for the low half.
        /// </summary>
        public const string TSC_LO = "2000000000B";
        public const string TSC_HI = "2000000000C";
        public const string TSC = "2000000000B";
        public const string FP_SEL = "2000000000E";
        public const string LS_CTL = "2000000000F";
        public const string SEG_CPL = "20000000010";
        public const string EXCEPTION = "20000000016";
        public const string RET_INV_VEC = "20000000014";
        public const string CPL = "20000000015";
        public const string IDREG = "20000000017";
        public const string TMPDESC_LO = "20000000018";
        public const string TMPDESC_HI = "20000000019";
        public const string FP_DP_SEL = "2000000001A";
        public const string FP_IP_SEL = "2000000001B";
        public const string Upper4bitsPhysAddr = "2000000001C";
        public const string MCGCapability = "2000000001D";
        public const string MCGStatus = "2000000001F";
        public const string MCGControl = "20000000021";
        /// <summary>
        /// In each MCA group the unsuffixed STAT or ADDR name equals its _LO form, and _HI is one
        /// higher. For example, LS_MCA_STAT and LS_MCA_STAT_LO are both 25 and LS_MCA_STAT_HI is
        /// 26. LS_MCA_CTL has no _LO or _HI form.
        /// </summary>
        public const string LS_MCA_CTL = "20000000023";
        public const string LS_MCA_STAT = "20000000025";
        public const string LS_MCA_STAT_LO = "20000000025";
        public const string LS_MCA_STAT_HI = "20000000026";
        public const string LS_MCA_ADDR = "20000000027";
        public const string LS_MCA_ADDR_LO = "20000000027";
        public const string LS_MCA_ADDR_HI = "20000000028";
        public const string DR0DataMatch = "2000000002B";
        public const string DR0DataMask = "2000000002C";
        /// <summary>
        /// The control entries take 30 to 33. Each counter n then has _LO at hex 34 plus 2n and _HI
        /// one higher, so PERFMON2_LO is 34 + 4 = 38 and PERFMON2_HI is 39.
        /// </summary>
        public const string PERFMON0_MCTL = "20000000030";
        public const string PERFMON1_MCTL = "20000000031";
        public const string PERFMON2_MCTL = "20000000032";
        public const string PERFMON3_MCTL = "20000000033";
        public const string PERFMON0_LO = "20000000034";
        public const string PERFMON0_HI = "20000000035";
        public const string PERFMON1_LO = "20000000036";
        public const string PERFMON1_HI = "20000000037";
        public const string PERFMON2_LO = "20000000038";
        public const string PERFMON2_HI = "20000000039";
        public const string PERFMON3_LO = "2000000003A";
        public const string PERFMON3_HI = "2000000003B";
        public const string PERFMON0 = "20000000034";
        public const string PERFMON1 = "20000000035";
        public const string PERFMON2 = "20000000036";
        public const string PERFMON3 = "20000000037";
        public const string DR0AddressMask = "2000000003C";
        public const string SYS_LOAD_CS = "2000000003D";
        public const string SYS_LOAD_SS = "2000000003E";
        /// <summary>
        /// BU_PDP entries pair low and high halves, with entry n at 100 plus 2n for L and one more
        /// for H. So BU_PDP3L is 106 and BU_PDP3H is 107.
        /// </summary>
        public const string BU_PDP0L = "20000000100";
        public const string BU_PDP0H = "20000000101";
        public const string BU_PDP1L = "20000000102";
        public const string BU_PDP1H = "20000000103";
        public const string BU_PDP2L = "20000000104";
        public const string BU_PDP2H = "20000000105";
        public const string BU_PDP3L = "20000000106";
        public const string BU_PDP3H = "20000000107";
        public const string FFPDC_ADDR_SR = "20000000100";
        public const string FFPDC_DATA1 = "20000000101";
        public const string FFPDC_DATA2 = "20000000102";
        public const string BU_PDP0 = "20000000104";
        public const string BU_PDP1 = "20000000105";
        public const string BU_PDP2 = "20000000106";
        public const string BU_PDP3 = "20000000107";
        public const string BU_PFLA = "20000000108";
        public const string BU_PFCODE = "20000000109";
        public const string BU_CR3 = "2000000010A";
        public const string SYS_INITL = "20000000112";
        public const string SYS_INITH = "20000000113";
        public const string BU_APICLADDRL = "20000000114";
        public const string BU_APICLADDRH = "20000000115";
        public const string BU_APICDADDRL = "20000000116";
        public const string BU_APICDADDRH = "20000000117";
        public const string BU_PATL = "20000000116";
        public const string BU_PATH = "20000000117";
        public const string BU_SMMLADDRL = "20000000118";
        public const string BU_SMMLADDRH = "20000000119";
        public const string BU_SMMDMASKL = "2000000011A";
        public const string BU_SMMDMASKH = "2000000011B";
        public const string BU_L2DATAL = "2000000011C";
        public const string BU_L2DATAH = "2000000011D";
        public const string BU_L2ADDR = "2000000011E";
        /// <summary>
        /// Each I/O range n takes four values from hex 120 plus 4n: base low, base high, mask low,
        /// mask high. Range 1 therefore runs from 124 to 127.
        /// </summary>
        public const string BU_IOBASE0L = "20000000120";
        public const string BU_IOBASE0H = "20000000121";
        public const string BU_IOMASK0L = "20000000122";
        public const string BU_IOMASK0H = "20000000123";
        public const string BU_IOBASE1L = "20000000124";
        public const string BU_IOBASE1H = "20000000125";
        public const string BU_IOMASK1L = "20000000126";
        public const string BU_IOMASK1H = "20000000127";
        /// <summary>
        /// The following BU pairs keep the same rule, low half on the even value and high half on
        /// the next odd one, from BU_TOMADDRL at 128 to BU_TOMADDR2H at 12F.
        /// </summary>
        public const string BU_TOMADDRL = "20000000128";
        public const string BU_TOMADDRH = "20000000129";
        public const string BU_MTRRCAPL = "2000000012A";
        public const string BU_MTRRCAPH = "2000000012B";
        public const string BU_MTRRDEFL = "2000000012C";
        public const string BU_MTRRDEFH = "2000000012D";
        public const string BU_TOMADDR2L = "2000000012E";
        public const string BU_TOMADDR2H = "2000000012F";
        public const string BU_ARRAYADDR = "20000000134";
        public const string BU_ARRAYDATA = "20000000135";
        /// <summary>
        /// Unlike LS_MCA_CTL and DC_MCA_CTL, BU_MCA_CTL also follows the LO/HI rule: BU_MCA_CTL and
        /// BU_MCA_CTL_LO are 138, and BU_MCA_CTL_HI is 139.
        /// </summary>
        public const string BU_MCA_CTL = "20000000138";
        public const string BU_MCA_CTL_LO = "20000000138";
        public const string BU_MCA_CTL_HI = "20000000139";
        public const string BU_MCA_STAT = "2000000013A";
        public const string BU_MCA_STAT_LO = "2000000013A";
        public const string BU_MCA_STAT_HI = "2000000013B";
        public const string BU_MCA_ADDR = "2000000013C";
        public const string BU_MCA_ADDR_LO = "2000000013C";
        public const string BU_MCA_ADDR_HI = "2000000013D";
        /// <summary>
        /// Variable-range entry n uses four values from hex 140 plus 4n: BASE low and high, then
        /// MASK low and high. For n = 6 that is 140 + 18 = 158, giving BU_MTRRBASE6L 158,
        /// BU_MTRRBASE6H 159, BU_MTRRMASK6L 15A and BU_MTRRMASK6H 15B.
        /// </summary>
        public const string BU_MTRRBASE0L = "20000000140";
        public const string BU_MTRRBASE0H = "20000000141";
        public const string BU_MTRRMASK0L = "20000000142";
        public const string BU_MTRRMASK0H = "20000000143";
        public const string BU_MTRRBASE1L = "20000000144";
        public const string BU_MTRRBASE1H = "20000000145";
        public const string BU_MTRRMASK1L = "20000000146";
        public const string BU_MTRRMASK1H = "20000000147";
        public const string BU_MTRRBASE2L = "20000000148";
        public const string BU_MTRRBASE2H = "20000000149";
        public const string BU_MTRRMASK2L = "2000000014A";
        public const string BU_MTRRMASK2H = "2000000014B";
        public const string BU_MTRRBASE3L = "2000000014C";
        public const string BU_MTRRBASE3H = "2000000014D";
        public const string BU_MTRRMASK3L = "2000000014E";
        public const string BU_MTRRMASK3H = "2000000014F";
        public const string BU_MTRRBASE4L = "20000000150";
        public const string BU_MTRRBASE4H = "20000000151";
        public const string BU_MTRRMASK4L = "20000000152";
        public const string BU_MTRRMASK4H = "20000000153";
        public const string BU_MTRRBASE5L = "20000000154";
        public const string BU_MTRRBASE5H = "20000000155";
        public const string BU_MTRRMASK5L = "20000000156";
        public const string BU_MTRRMASK5H = "20000000157";
        public const string BU_MTRRBASE6L = "20000000158";
        public const string BU_MTRRBASE6H = "20000000159";
        public const string BU_MTRRMASK6L = "2000000015A";
        public const string BU_MTRRMASK6H = "2000000015B";
        public const string BU_MTRRBASE7L = "2000000015C";
        public const string BU_MTRRBASE7H = "2000000015D";
        public const string BU_MTRRMASK7L = "2000000015E";
        public const string BU_MTRRMASK7H = "2000000015F";
        /// <summary>
        /// Fixed-range halves pair on even and odd values: 64K at 160 and 161, the two 16K entries
        /// at 164 to 167, and 4K entry n at 170 plus 2n. So BU_MTRR4K5L is 17A and BU_MTRR4K5H is
        /// 17B. The L2 entries between these groups take 168 to 16D, all except 16B.
        /// </summary>
        public const string BU_MTRR64KL = "20000000160";
        public const string BU_MTRR64KH = "20000000161";
        public const string BU_MTRR16K0L = "20000000164";
        public const string BU_MTRR16K0H = "20000000165";
        public const string BU_MTRR16K1L = "20000000166";
        public const string BU_MTRR16K1H = "20000000167";
        public const string L2_ADDR_SR = "20000000168";
        public const string L2_DATA_ECC = "20000000169";
        public const string L2_DATA_LO = "2000000016A";
        public const string L2_CFG = "2000000016C";
        public const string L2_FATAL = "2000000016D";
        public const string BU_MTRR4K0L = "20000000170";
        public const string BU_MTRR4K0H = "20000000171";
        public const string BU_MTRR4K1L = "20000000172";
        public const string BU_MTRR4K1H = "20000000173";
        public const string BU_MTRR4K2L = "20000000174";
        public const string BU_MTRR4K2H = "20000000175";
        public const string BU_MTRR4K3L = "20000000176";
        public const string BU_MTRR4K3H = "20000000177";
        public const string BU_MTRR4K4L = "20000000178";
        public const string BU_MTRR4K4H = "20000000179";
        public const string BU_MTRR4K5L = "2000000017A";
        public const string BU_MTRR4K5H = "2000000017B";
        public const string BU_MTRR4K6L = "2000000017C";
        public const string BU_MTRR4K6H = "2000000017D";
        public const string BU_MTRR4K7L = "2000000017E";
        public const string BU_MTRR4K7H = "2000000017F";
        /// <summary>
        /// SR_EIP and SR_RIP are the same string, the same E and r pairing that the general
        /// registers use.
        /// </summary>
        public const string SR_EIP = "20000000180";
        public const string SR_RIP = "20000000180";
        public const string FP_IP_OFF = "20000000181";
        public const string FP_DP_OFF = "20000000182";
        public const string FP_OP = "20000000183";
        public const string RCV_ESP = "20000000184";
        public const string BR_FROM = "20000000185";
        public const string BR_TO = "20000000186";
        public const string BITMAP = "20000000187";
        public const string DBG_CTL_MSR = "20000000188";
        public const string DBG_CTL_MSR2 = "20000000189";
        public const string DR6_MSTR = "2000000018A";
        public const string DISP_FLT = "2000000018B";
        public const string FIROB_CTL = "2000000018C";
        public const string INT_EDGE = "2000000018D";
        public const string INT_LEVEL = "2000000018E";
        public const string INT_MASK = "2000000018F";
        public const string INT_PENDING = "20000000190";
        public const string FR_DBG_CTL = "20000000191";
        public const string FPEX = "20000000192";
        public const string FPMAP = "20000000193";
        public const string PER_FPU = "20000000194";
        public const string FP_ARRAY = "20000000195";
        /// <summary>
        /// FP_PATCH0 to FP_PATCH3 take 196 to 199 in index order, followed by FCTRL at 19A and FPSR
        /// at 19B.
        /// </summary>
        public const string FP_PATCH0 = "20000000196";
        public const string FP_PATCH1 = "20000000197";
        public const string FP_PATCH2 = "20000000198";
        public const string FP_PATCH3 = "20000000199";
        public const string SSE_DP_OFF = "20000000192";
        public const string SSE_IP_OFF = "20000000193";
        public const string SSE_OP = "20000000194";
        public const string FCTRL = "2000000019A";
        public const string FPSR = "2000000019B";
        /// <summary>
        /// The data-cache entries run from 1A0. As in the other MCA groups, STAT and ADDR equal
        /// their _LO forms and _HI is one higher, so DC_MCA_ADDR_HI is 1A9.
        /// </summary>
        public const string DC_ADDR = "200000001A0";
        public const string DC_INVLPG = "200000001A1";
        public const string DC_DATA_LO = "200000001A2";
        public const string DC_DATA_HI = "200000001A3";
        public const string DC_MCA_CTL = "200000001A4";
        public const string DC_MCA_STAT = "200000001A6";
        public const string DC_MCA_STAT_LO = "200000001A6";
        public const string DC_MCA_STAT_HI = "200000001A7";
        public const string DC_MCA_ADDR = "200000001A8";
        public const string DC_MCA_ADDR_LO = "200000001A8";
        public const string DC_MCA_ADDR_HI = "200000001A9";
        public const string DC_CFG = "200000001AC";
        public const string DC_BIST = "200000001AD";
        public const string PER_EX = "200000001AF";
        public const string DC_SCRUB_ADDR = "200000001AE";
        public const string DC_SCRUB_CORR = "200000001AF";
        /// <summary>
        /// IC_DR0 to IC_DR3 take 1B0 to 1B3 in index order, and the CS base, limit and attribute
        /// entries follow at 1B4 to 1B6.
        /// </summary>
        public const string IC_DR0 = "200000001B0";
        public const string IC_DR1 = "200000001B1";
        public const string IC_DR2 = "200000001B2";
        public const string IC_DR3 = "200000001B3";
        public const string IC_CS_BASE = "200000001B4";
        public const string IC_CS_LIMIT = "200000001B5";
        public const string IC_CS_ATTR = "200000001B6";
        public const string IC_MCA_CTL = "200000001B7";
        public const string IC_MCA_STAT = "200000001B9";
        public const string IC_MCA_STAT_LO = "200000001B9";
        public const string IC_MCA_STAT_HI = "200000001BA";
        public const string IC_MCA_ADDR = "200000001BB";
        public const string IC_MCA_ADDR_LO = "200000001BB";
        public const string IC_MCA_ADDR_HI = "200000001BC";
        /// <summary>
        /// PC_DATA_LO and PC_DATA_HI are not adjacent: they are 1BF and 1D1, with IC_DR0_ADDR_MASK
        /// holding 1D0 between them.
        /// </summary>
        public const string PC_DATA_LO = "200000001BF";
        public const string IC_DR0_ADDR_MASK = "200000001D0";
        public const string PC_DATA_HI = "200000001D1";
        public const string IC_DATA_LO = "200000001D2";
        public const string IC_DATA_HI = "200000001D3";
        public const string IC_ADDR = "200000001D4";
        public const string IC_PERF = "200000001D5";
        public const string IC_CTL = "200000001D6";
        public const string IC_CFG = "200000001D7";
        public const string MBOX_IN = "200000001D8";
        public const string MBOX_OUT = "200000001D9";
        /// <summary>
        /// CLK_CTL here and Clk_CTL in the 3 family differ only in letter case and hold different
        /// strings. CLK_CTL shares its value with MBOX_OUT.
        /// </summary>
        public const string CLK_CTL = "200000001D9";
        public const string HDTCMD = "200000001DA";
        /// <summary>
        /// HDT_DATA_HI is not declared next to HDTDATA. Its value, 2000000024C, lies in the Emem
        /// range between EmemDR6 and Emem0050h.
        /// </summary>
        public const string HDTDATA = "200000001DB";
        public const string IC_FATAL = "200000001DC";
        /// <summary>
        /// MANID here is a different string from MANID_MSR in the 3 family. The family prefix in
        /// the value, not the similar name, decides which ID a caller gets.
        /// </summary>
        public const string CPUID = "200000001DD";
        public const string MANID = "200000001DE";
        public const string UTIL = "200000001DF";
        /// <summary>
        /// Each ME_PWORD entry n pairs L at 1C0 plus 2n with H one higher, so ME_PWORD_2L is 1C4.
        /// The breakpoint entries follow with ME_BKPT_REGn at 1C8 plus n, ending at 1CF for index
        /// 7.
        /// </summary>
        public const string ME_PWORD_0L = "200000001C0";
        public const string ME_PWORD_0H = "200000001C1";
        public const string ME_PWORD_1L = "200000001C2";
        public const string ME_PWORD_1H = "200000001C3";
        public const string ME_PWORD_2L = "200000001C4";
        public const string ME_PWORD_2H = "200000001C5";
        public const string ME_PSEQCTL = "200000001C6";
        public const string ME_PADDR = "200000001C7";
        public const string ME_BKPT_REG0 = "200000001C8";
        public const string ME_BKPT_REG1 = "200000001C9";
        public const string ME_BKPT_REG2 = "200000001CA";
        public const string ME_BKPT_REG3 = "200000001CB";
        public const string ME_BKPT_REG4 = "200000001CC";
        public const string ME_BKPT_REG5 = "200000001CD";
        public const string ME_BKPT_REG6 = "200000001CE";
        public const string ME_BKPT_REG7 = "200000001CF";
        /// <summary>
        /// The four control entries take 1E0 to 1E3 for indices 0 to 3. The first is declared as
        /// PERMONO_CTL and must be referenced by that exact name. These are separate from the
        /// PERFMONn_MCTL entries at 30 to 33.
        /// </summary>
        public const string PERMONO_CTL = "200000001E0";
        public const string PERMON1_CTL = "200000001E1";
        public const string PERMON2_CTL = "200000001E2";
        public const string PERMON3_CTL = "200000001E3";
        public const string ME_SLINE = "200000001F0";
        public const string HDT_DATA_HI = "2000000024C";
        /// <summary>
        /// These nine names hold exactly the strings of the LS, DC and IC MCA entries.
        /// LoadStore_MCA_CTL, _STAT and _ADDR equal 23, 25 and 27, the DCache_ ones 1A4, 1A6 and
        /// 1A8, and the ICache_ ones 1B7, 1B9 and 1BB.
        /// </summary>
        public const string LoadStore_MCA_CTL = "20000000023";
        public const string LoadStore_MCA_STAT = "20000000025";
        public const string LoadStore_MCA_ADDR = "20000000027";
        public const string DCache_MCA_CTL = "200000001A4";
        public const string DCache_MCA_STAT = "200000001A6";
        public const string DCache_MCA_ADDR = "200000001A8";
        public const string ICache_MCA_CTL = "200000001B7";
        public const string ICache_MCA_STAT = "200000001B9";
        public const string ICache_MCA_ADDR = "200000001BB";

        /// <summary>
        /// Each EmemNNNNh name maps to 200 plus its hex offset, so Emem0024h is 200 + 24 = 224 and
        /// Emem00FCh is 200 + FC = 2FC. Together with the named Emem entries and HDT_DATA_HI, every
        /// multiple of four from 20000000200 to 200000003FC has at least one name. The generic
        /// names skip any slot that a named entry already holds.
        /// </summary>
        public const string Emem0024h = "20000000224";
        public const string Emem0034h = "20000000234";
        public const string Emem003Ch = "2000000023C";
        public const string Emem0044h = "20000000244";
        public const string Emem0050h = "20000000250";
        public const string Emem0054h = "20000000254";
        public const string Emem0058h = "20000000258";
        public const string Emem005Ch = "2000000025C";
        public const string Emem0060h = "20000000260";
        public const string Emem0064h = "20000000264";
        public const string Emem0068h = "20000000268";
        public const string Emem006Ch = "2000000026C";
        public const string Emem0070h = "20000000270";
        public const string Emem0074h = "20000000274";
        public const string Emem0078h = "20000000278";
        public const string Emem007Ch = "2000000027C";
        public const string Emem0080h = "20000000280";
        public const string Emem0084h = "20000000284";
        public const string Emem0088h = "20000000288";
        public const string Emem008Ch = "2000000028C";
        public const string Emem0090h = "20000000290";
        public const string Emem0094h = "20000000294";
        public const string Emem0098h = "20000000298";
        public const string Emem009Ch = "2000000029C";
        public const string Emem00A0h = "200000002A0";
        public const string Emem00A4h = "200000002A4";
        public const string Emem00A8h = "200000002A8";
        public const string Emem00ACh = "200000002AC";
        public const string Emem00B0h = "200000002B0";
        public const string Emem00B4h = "200000002B4";
        public const string Emem00B8h = "200000002B8";
        public const string Emem00BCh = "200000002BC";
        public const string Emem00C0h = "200000002C0";
        public const string Emem00C4h = "200000002C4";
        public const string Emem00C8h = "200000002C8";
        public const string Emem00CCh = "200000002CC";
        public const string Emem00D0h = "200000002D0";
        public const string Emem00D4h = "200000002D4";
        public const string Emem00D8h = "200000002D8";
        public const string Emem00DCh = "200000002DC";
        public const string Emem00E0h = "200000002E0";
        public const string Emem00E4h = "200000002E4";
        public const string Emem00E8h = "200000002E8";
        public const string Emem00ECh = "200000002EC";
        public const string Emem00F0h = "200000002F0";
        public const string Emem00F4h = "200000002F4";
        public const string Emem00F8h = "200000002F8";
        public const string Emem00FCh = "200000002FC";

        /// <summary>
        /// The same rule carries past offset 0100h, so Emem0100h is 200 + 100 = 300.
        /// </summary>
        public const string Emem0100h = "20000000300";
        public const string Emem0104h = "20000000304";
        public const string Emem0108h = "20000000308";
        public const string Emem010Ch = "2000000030C";
        public const string Emem0110h = "20000000310";
        public const string Emem0114h = "20000000314";
        public const string Emem0118h = "20000000318";
        public const string Emem011Ch = "2000000031C";
        public const string Emem0120h = "20000000320";
        public const string Emem0124h = "20000000324";
        public const string Emem0128h = "20000000328";
        public const string Emem012Ch = "2000000032C";
        public const string Emem0130h = "20000000330";
        public const string Emem0134h = "20000000334";
        public const string Emem0138h = "20000000338";
        public const string Emem013Ch = "2000000033C";
        public const string Emem0140h = "20000000340";
        public const string Emem0144h = "20000000344";
        public const string Emem0148h = "20000000348";
        public const string Emem014Ch = "2000000034C";
        /// <summary>
        /// The generic names skip offsets 0150h to 015Ch, whose values 350 to 35C belong to EmemDR0
        /// to EmemDR3, and resume here at 360.
        /// </summary>
        public const string Emem0160h = "20000000360";
        public const string Emem0164h = "20000000364";
        public const string Emem0168h = "20000000368";
        public const string Emem016Ch = "2000000036C";
        public const string Emem0170h = "20000000370";
        public const string Emem0174h = "20000000374";
        public const string Emem0178h = "20000000378";
        public const string Emem017Ch = "2000000037C";
        public const string Emem0180h = "20000000380";
        public const string Emem0184h = "20000000384";
        public const string Emem0188h = "20000000388";
        public const string Emem018Ch = "2000000038C";
        public const string Emem0190h = "20000000390";
        public const string Emem0194h = "20000000394";
        public const string Emem0198h = "20000000398";
        public const string Emem019Ch = "2000000039C";
        public const string Emem01A0h = "200000003A0";
        public const string Emem01A4h = "200000003A4";
        public const string Emem01A8h = "200000003A8";
        public const string Emem01ACh = "200000003AC";
        public const string Emem01B0h = "200000003B0";
        public const string Emem01B4h = "200000003B4";
        public const string Emem01B8h = "200000003B8";
        public const string Emem01BCh = "200000003BC";
        public const string Emem01C0h = "200000003C0";
        public const string Emem01C4h = "200000003C4";
        public const string Emem01C8h = "200000003C8";
        public const string Emem01CCh = "200000003CC";
        public const string Emem01D0h = "200000003D0";
        public const string Emem01D4h = "200000003D4";
        public const string Emem01D8h = "200000003D8";
        public const string Emem01DCh = "200000003DC";
        public const string Emem01E0h = "200000003E0";
        public const string Emem01E4h = "200000003E4";
        public const string Emem01E8h = "200000003E8";
        public const string Emem01ECh = "200000003EC";
        public const string Emem01F0h = "200000003F0";
        public const string Emem01F4h = "200000003F4";
        public const string Emem01F8h = "200000003F8";
        /// <summary>
        /// Emem01FCh, at 3FC, is the highest Emem value.
        /// </summary>
        public const string Emem01FCh = "200000003FC";
        /// <summary>
        /// CR2 and CR8 start 201, and their remaining digits match Emem entries: CR2 ends like
        /// EmemCR2 at 228, and CR8 like Emem00A8h at 2A8. As with the FPU and XMM names, only the
        /// third character separates them.
        /// </summary>
        public const string CR2 = "20100000228";
        public const string CR8 = "201000002A8";
        /// <summary>
        /// Cache-array entries come in Addr and Data pairs that share the second and third
        /// characters, which select the array. The last eight characters repeat those of a 300C0012
        /// entry. Data-cache pairs end like SRB1A0 and SRB1A2, so DCacheLRUAddr is A05 followed by
        /// C00121A0, and DCacheLRUData is A05 followed by C00121A2.
        /// </summary>
        public const string DCacheTagAddr = "A00C00121A0";
        public const string DCacheTagData = "A00C00121A2";
        /// <summary>
        /// DCacheTagCData uses 06, which no Addr entry shares.
        /// </summary>
        public const string DCacheTagCData = "A06C00121A2";
        public const string DCacheDataAddr = "A01C00121A0";
        public const string DCacheDataData = "A01C00121A2";
        public const string DCacheEMAAddr = "A02C00121A0";
        public const string DCacheEMAData = "A02C00121A2";
        public const string DCacheL1TLBAddr = "A03C00121A0";
        public const string DCacheL1TLBData = "A03C00121A2";
        public const string DCacheL2TLBAddr = "A04C00121A0";
        public const string DCacheL2TLBData = "A04C00121A2";
        public const string DCacheLRUAddr = "A05C00121A0";
        public const string DCacheLRUData = "A05C00121A2";
        /// <summary>
        /// Instruction-cache addresses end like SRB1D4. Their data entries end like SRB1BF, or like
        /// SRB1D2 for the data and predecode arrays. ICachePredecodeData (09) and
        /// ICacheBranchTargetData (0F) have no Addr entry.
        /// </summary>
        public const string ICacheTagAddr = "A07C00121D4";
        public const string ICacheTagData = "A07C00121BF";
        public const string ICacheDataAddr = "A08C00121D4";
        public const string ICacheDataData = "A08C00121D2";
        public const string ICachePredecodeData = "A09C00121D2";
        public const string ICacheL1TLBAddr = "A0AC00121D4";
        public const string ICacheL1TLBData = "A0AC00121BF";
        public const string ICacheL2TLBAddr = "A0BC00121D4";
        public const string ICacheL2TLBData = "A0BC00121BF";
        public const string ICacheLRUAddr = "A0CC00121D4";
        public const string ICacheLRUData = "A0CC00121BF";
        public const string ICacheBranchSelectorAddr = "A0DC00121D4";
        public const string ICacheBranchSelectorData = "A0DC00121BF";
        public const string ICacheBimodalCounterAddr = "A0EC00121D4";
        public const string ICacheBimodalCounterData = "A0EC00121BF";
        public const string ICacheBranchTargetData = "A0FC00121BF";
        /// <summary>
        /// L2 pairs end like SRB168 for the address and SRB169 for the data. The exception is
        /// L2CacheECCScrubData, which ends like SRB16A.
        /// </summary>
        public const string L2CacheTagAddr = "A10C0012168";
        public const string L2CacheTagData = "A10C0012169";
        public const string L2CacheDataAddr = "A11C0012168";
        public const string L2CacheDataData = "A11C0012169";
        public const string L2CacheECCScrubAddr = "A12C0012168";
        public const string L2CacheECCScrubData = "A12C001216A";
    }

}
