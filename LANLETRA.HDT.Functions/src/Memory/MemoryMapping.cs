/*
 * Classifies a physical address by checking processor registers for the APIC, SMM, PAT, MTRR and
 * IORR cases, and turns the result into a memory-type/bus value. SetupRegsList must run first: it
 * fills the static m_regsList from a core and reads the values into it. Create then reads that
 * list to pick which MemoryMapping subclass to build, and calls Initialize on it.
 * GetValuePHYS_TYPE calls the virtual SetMemoryType and SetMemoryBus hooks before packing the
 * result. Instances go through ISerializable by saving the core's mask and register IDs, and are
 * rebuilt by looking both up again.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;


namespace LANLETRA.HDT.Functions.Memory
{

    /// <summary>
    /// Serves as the base class and the fallback mapping when no special region matches: its hooks
    /// report UC memory on the IO bus. It also holds the static factory and the register list that
    /// every subclass reads from.
    /// </summary>
    [Serializable]
    public class MemoryMapping : System.Runtime.Serialization.ISerializable
    {

        #region defines

        protected const ulong MASK51_12 = 1125899906838528;
        protected const byte DRAMBUS_ENCODE = 3;
        protected const byte IOBUS_ENCODE = 0;

        protected const byte RDDRAM_BIT = 4;
        protected const byte WRDRAM_BIT = 3;
        protected const byte MEMTYPE_MASK = 7;

        protected const ulong MSR_ADDR_MTRRPHYSMASK0 = 0x201;
        /// <summary>
        /// Keeps bits 12 through 39 of an address; Create shifts the result right by 12 before
        /// comparing it with the ApicBase field.
        /// </summary>
        protected const ulong APIC_BASE_ADDR_MASK = 0xFFFFFFF000;

        protected const ulong MSR_ADDR_MTRRFIX64K00 = 0x250;
        protected const ulong MSR_ADDR_MTRRFIX16K80 = 0x258;
        protected const ulong MSR_ADDR_MTRRFIX04KC0 = 0x268;
        protected const ulong MSR_ADDR_MTRRPHYSBASE0 = 0x200;
        /// <summary>
        /// The fixed-range constants chain together. One 64 KiB-granule register spans 8 × 64 KiB =
        /// 512 KiB (0 to FIXEDMTRR64K_UP). Two 16 KiB-granule registers each span 128 KiB, which
        /// takes the range to 768 KiB. Eight 4 KiB-granule registers each span 32 KiB, which
        /// reaches 1 MiB. These counts match the array sizes below.
        /// </summary>
        protected const ulong FIXEDMTRR64K_INV = ((ulong)64) * 1024;
        protected const ulong FIXEDMTRR64K_UP = ((ulong)512) * 1024;

        /// <summary>
        /// 16 KiB per granule; one register covers eight granules.
        /// </summary>
        protected const ulong FIXEDMTRR16K_INV = ((ulong)16) * 1024;
        /// <summary>
        /// 16 × 1024 × 8 = 131072 bytes, the range one 16 KiB-granule register covers.
        /// </summary>
        protected const ulong FIXEDMTRR16K_RANGE = ((ulong)16) * 1024 * 8;
        /// <summary>
        /// 512 KiB + 2 × 128 KiB = 768 KiB, the end of the 16 KiB-granule area.
        /// </summary>
        protected const ulong FIXEDMTRR16K_UP = ((ulong)768) * 1024;
        /// <summary>
        /// Also the page size Create uses to compute the offset to the next 4 KiB boundary.
        /// </summary>
        protected const ulong FIXEDMTRR04K_INV = 4096;
        /// <summary>
        /// 4 × 1024 × 8 = 32768 bytes, the range one 4 KiB-granule register covers.
        /// </summary>
        protected const ulong FIXEDMTRR04K_RANGE = ((ulong)4) * 1024 * 8;

        /// <summary>
        /// 768 KiB + 8 × 32 KiB = 1 MiB; Create treats only addresses below this as fixed-MTRR
        /// candidates.
        /// </summary>
        protected const ulong FIXEDMTRR04K_UP = ((ulong)1024) * 1024;
        #endregion

        #region static data members

        /// <summary>
        /// The order of these IDs matters: SetupRegsList loads them in this order, and Initialize
        /// and Create read them back by the first twelve MEM_MAP_REGS ordinals (SMM_ADDR_MSR = 0
        /// through CPUID_EXT_FEATURES = 11).
        /// </summary>
        protected static string[] m_MemMapRegIds = {
			"300C0010112",
			"300C0010113",
			"300000002FF",
			"300C0010010",
			"300C0011006",
			"20000000000",
			"3000000001B",
			"300C0010016",
			"300C0010018",
			"300C0010017",
			"300C0010019",
			"300C0011005",
		};

        protected static string[] m_MTRRRegIds = {
			"30000000277",
			"30000000250",
			"30000000268",
			"30000000269",
			"3000000026A",
			"3000000026B",
			"3000000026C",
			"3000000026D",
			"3000000026E",
			"3000000026F",
			"30000000200",
			"30000000202",
			"30000000204",
			"30000000206",
			"30000000208",
			"3000000020A",
			"3000000020C",
			"3000000020E",
			"30000000201",
			"30000000203",
			"30000000205",
			"30000000207",
			"30000000209",
			"3000000020B",
			"3000000020D",
			"3000000020F",
			"30000000258",
			"30000000259",
		};

        /// <summary>
        /// Ordinals 0 to 11 are indexes into m_regsList. RefreshRegs compares its start index
        /// against PAT_MSR (12) to decide whether to wrap the reads with the MFDM toggle.
        /// </summary>
        protected enum MEM_MAP_REGS
        {
            SMM_ADDR_MSR = 0,
            SMM_MASK_MSR,
            MTRR_DEF_TYPE,
            SYSCFG_MSR,
            DEBUG_STATUS_MSR,
            CR0_MSR,
            APIC_BASE_MSR,
            IORR_BASE_0,
            IORR_BASE_1,
            IORR_MASK_0,
            IORR_MASK_1,
            CPUID_EXT_FEATURES,
            PAT_MSR,

            //not filled in above list, due to it's not being treated properly in some platforms
            MTRR_FIX_64K00,
            MTRR_FIX_04K_0,
            MTRR_FIX_04K_1,
            MTRR_FIX_04K_2,
            MTRR_FIX_04K_3,
            MTRR_FIX_04K_4,
            MTRR_FIX_04K_5,
            MTRR_FIX_04K_6,
            MTRR_FIX_04K_7,
            MTRR_PHYS_BASE_0,
            MTRR_PHYS_BASE_1,
            MTRR_PHYS_BASE_2,
            MTRR_PHYS_BASE_3,
            MTRR_PHYS_BASE_4,
            MTRR_PHYS_BASE_5,
            MTRR_PHYS_BASE_6,
            MTRR_PHYS_BASE_7,
            MTRR_PHYS_MASK_0,
            MTRR_PHYS_MASK_1,
            MTRR_PHYS_MASK_2,
            MTRR_PHYS_MASK_3,
            MTRR_PHYS_MASK_4,
            MTRR_PHYS_MASK_5,
            MTRR_PHYS_MASK_6,
            MTRR_PHYS_MASK_7,
            MTRR_FIX_16K_0,
            MTRR_FIX_16K_1,
            NUM_REGS,
        }
        /// <summary>
        /// Set by Initialize from m_regsList, or on deserialization by looking up the saved
        /// register ID.
        /// </summary>
        protected Register m_RegSMM_ADDR_MSR;
        protected Register m_RegSMM_MASK_MSR;
        protected Register m_RegMTRRDefType;
        protected Register m_RegSYSCFG_MSR;
        protected Register m_RegDebug_Status_MSR;
        protected Register m_RegCR0_MSR;
        protected Register m_RegAPIC_BASE_MSR;
        protected Register m_RegMTRRfix64K00;
        protected Register m_RegPAT_MSR;
        protected Register m_RegCpuIdExtFeatures;

        /// <summary>
        /// Index 0 and 1 of the IORR arrays are filled by Initialize from list slots 7–10.
        /// </summary>
        protected Register[] m_RegsIORRBase = new Register[2];
        protected Register[] m_RegsIORRMask = new Register[2];
        protected Register[] m_RegsMTRRfix04K = new Register[8];
        protected Register[] m_RegsMTRRfix16K = new Register[2];
        protected Register[] m_RegsMTRRphysBase = new Register[8];
        protected Register[] m_RegsMTRRphysMask = new Register[8];

        /// <summary>
        /// GetMemoryMapType returns these ordinals as bytes, and GetMemoryMapTypeStr maps them back
        /// to names.
        /// </summary>
        protected enum MEMORYMAP_TYPE
        {
            BASIC_MEM_MAP = 0,
            APIC_MEM,
            BASIC_SMM,
            BASIC_MTRR_IORR,
            ASEG,
            TSEG,
            FIXEDMTRR,
            VARIABLEMTRR,
            IORR,
            PAT,

            NUM_MEMORYMAP_TYPE
        }

        /// <summary>
        /// IO_BUS and DRAM_BUS are the only values GetBusType ever returns.
        /// </summary>
        public enum MEMORY_BUS
        {
            IO_BUS = 0,
            DRAM_BUS,

            NUM_MEMORYBUS,
            INVALID_MEMORYBUS
        }

        /// <summary>
        /// The ordinals are the encoding stored in m_memTypeEncoding: UC = 0 up to UC_MINUS = 7,
        /// and INVALID_MEMTYPE = 9. GetMemoryTypeStr maps the same numbers to names.
        /// </summary>
        protected enum MEMORY_TYPE
        {
            UC = 0,
            WC,
            UNKNOWN_MEMTYPE,
            CD,
            WT,
            WP,
            WB,
            UC_MINUS,

            NUM_MEMORYTYPE,
            INVALID_MEMTYPE
        }

        /// <summary>
        /// Shared by every instance and every core, and replaced entirely each time SetupRegsList
        /// runs. Any mapping built afterwards points at whichever core's registers were loaded
        /// last.
        /// </summary>
        protected static ArrayList m_regsList = new ArrayList();
        #endregion

        #region utility functions
 
        /// <summary>
        /// Leaves every field at its default. Initialize (through Create) or the serialization
        /// constructor must populate the object before use.
        /// </summary>
        public MemoryMapping() { }


        public ulong MemPhysAddr
        {
            get { return m_memAddr; }
        }

        /// <summary>
        /// m_nextMemTypeOffset is the distance from m_memAddr to the next address whose type may
        /// differ. Example: an address of 0x1234 with the offset Create computes (0xDCC) gives
        /// 0x2000.
        /// </summary>
        public ulong NextMemTypeAddr
        {
            get { return m_memAddr + m_nextMemTypeOffset; }
        }

        public uint NextMemTypeOffset
        {
            get { return m_nextMemTypeOffset; }
            set { this.m_nextMemTypeOffset = value; }
        }

        /// <summary>
        /// m_SMM is stored as a byte flag; any nonzero value counts as set.
        /// </summary>
        protected bool GetSMMStatus()
        {
            if (m_SMM > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Writes 1 or 0 so that GetSMMStatus reads the flag back.
        /// </summary>
        protected void SetSMMStatus(bool bSMM)
        {
            if (bSMM) m_SMM = 1;
            else m_SMM = 0;
        }

        /// <summary>
        /// Writes 1 or 0 so that GetPATStatus reads the flag back.
        /// </summary>
        protected void SetPATStatus(bool bPat)
        {
            if (bPat) m_PAT = 1;
            else m_PAT = 0;
        }

        protected bool GetPATStatus()
        {
            if (m_PAT > 0) return true;
            else return false;
        }

        /// <summary>
        /// m_memBus is decoded as two bits: bit 1 routes reads to DRAM and bit 0 routes writes to
        /// DRAM. For example, 2 means reads go to DRAM and writes go to IO, while 3
        /// (DRAMBUS_ENCODE) sends both to DRAM and 0 (IOBUS_ENCODE) sends neither.
        /// </summary>
        public virtual MEMORY_BUS GetBusType(bool bReading)
        {
            MEMORY_BUS busType;
            if (bReading)
            {
                if ((1 == m_memBus) || (0 == m_memBus))
                {
                    busType = MEMORY_BUS.IO_BUS;
                }
                else
                {
                    busType = MEMORY_BUS.DRAM_BUS;
                }
            }
            else
            {
                if ((m_memBus == 1) || (m_memBus == 3))
                {
                    busType = MEMORY_BUS.DRAM_BUS;
                }
                else
                {
                    busType = MEMORY_BUS.IO_BUS;
                }
            }

            return busType;
        }

        /// <summary>
        /// The default branch cannot be reached through the base GetBusType, which only yields IO
        /// or DRAM.
        /// </summary>
        public string GetBusTypeStr(bool bReading)
        {
            switch (GetBusType(bReading))
            {
                case MEMORY_BUS.DRAM_BUS:
                    return "DRAM";
                case MEMORY_BUS.IO_BUS:
                    return "IO";
                default:
                    return "INVALID MEMORY BUS";
            }
        }

        /// <summary>
        /// Subclasses fill m_memTypeEncoding through SetMemoryType, so call GetValuePHYS_TYPE or
        /// SetMemoryType before relying on this value.
        /// </summary>
        public virtual byte GetMemoryType()
        {
            return m_memTypeEncoding;
        }

        /// <summary>
        /// The cases follow the MEMORY_TYPE ordinals; 9 and any unlisted value both give
        /// "INVALID_MEMTYPE".
        /// </summary>
        public string GetMemoryTypeStr()
        {
            switch (GetMemoryType())
            {
                case 0x3:
                    return "CD";
                case 0x9:
                    return "INVALID_MEMTYPE";
                case 0x0:
                    return "UC";
                case 0x7:
                    return "UC-";
                case 0x2:
                    return "UNKNOWN_MEMTYPE";
                case 0x6:
                    return "WB";
                case 0x1:
                    return "WC";
                case 0x5:
                    return "WP";
                case 0x4:
                    return "WT";
                default:
                    return "INVALID_MEMTYPE";
            }
        }

        /// <summary>
        /// Subclasses override this to report their own MEMORYMAP_TYPE ordinal; the base class
        /// reports BASIC_MEM_MAP.
        /// </summary>
        public virtual byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.BASIC_MEM_MAP;
        }

        /// <summary>
        /// The cases follow the MEMORYMAP_TYPE ordinals; anything else, including
        /// NUM_MEMORYMAP_TYPE, falls to "Invalid_MemMap".
        /// </summary>
        public string GetMemoryMapTypeStr()
        {
            switch (GetMemoryMapType())
            {
                case 0x1:
                    return "Apic";
                case 0x4:
                    return "ASeg";
                case 0x0:
                    return "Basic";
                case 0x3:
                    return "MTRR-IORR";
                case 0x2:
                    return "SMM";
                case 0x6:
                    return "Fixed_MTRR";
                case 0x8:
                    return "IORR";
                case 0x9:
                    return "PAT";
                case 0x5:
                    return "TSeg";
                case 0x7:
                    return "Variable_MTRR";
                default:
                    return "Invalid_MemMap";
            }
        }


        /// <summary>
        /// SetMemoryType runs first, and because || short-circuits, SetMemoryBus is skipped when it
        /// fails. ulong.MaxValue is the failure sentinel, and it cannot collide with a real result,
        /// which fits well below 0x400.
        /// </summary>
        public virtual ulong GetValuePHYS_TYPE(bool bReading, bool bCodeFetch, bool bUpdate)
        {
            if ((false == SetMemoryType(bCodeFetch)) || (false == SetMemoryBus(bReading, bCodeFetch)))
            {
                return ulong.MaxValue;
            }
            return GetPhysTypeValue(bReading);
        }

        /// <summary>
        /// Combines the stored encoding with the bus chosen for the given direction.
        /// </summary>
        public virtual ulong GetPhysTypeValue(bool bReading)
        {
            return GetPhysTypeValue(m_memTypeEncoding, GetBusType(bReading));
        }

        /// <summary>
        /// The bus sets bit 6 (0x40) when it is DRAM, and the encoding is shifted to start at bit
        /// 7; bit 8 is then cleared. Example: WB (6) on DRAM gives 6 &lt;&lt; 7 = 0x300, OR 0x40
        /// gives 0x340, and clearing 0x100 gives 0x240. Because bit 1 of the encoding lands on bit
        /// 8, encodings that differ only in that bit (such as 1 and 3) produce the same value.
        /// </summary>
        public static ulong GetPhysTypeValue(byte memTypeEncoding, MEMORY_BUS bus)
        {
            int bus2nb = 0;
            int mem2nb = 0;
            if (MEMORY_BUS.DRAM_BUS == bus)
            {
                bus2nb |= 0x40;
            }

            mem2nb = memTypeEncoding;
            mem2nb = mem2nb << 7;
            bus2nb |= mem2nb;

            //again in some reason, BIT8 should be cleared. so here..
            bus2nb &= ~0x100;

            return (ulong)bus2nb;
        }

        /// <summary>
        /// Base hook: always succeeds and records UC. Overrides return false to make
        /// GetValuePHYS_TYPE return ulong.MaxValue.
        /// </summary>
        protected virtual bool SetMemoryType(bool bCodeFetch)
        {
            m_memTypeEncoding = (byte)MEMORY_TYPE.UC;
            return true;
        }

        /// <summary>
        /// Base hook: records 0, which GetBusType decodes as IO for both reads and writes.
        /// </summary>
        protected virtual bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            m_memBus = (byte)MEMORY_BUS.IO_BUS;
            return true;
        }

        /// <summary>
        /// Copies the shared registers into instance fields, so SetupRegsList must have run
        /// beforehand. Slots 0 through 11 are read in m_MemMapRegIds order, so the list is expected
        /// to hold that full set. offsetNextMemType is stored unchanged as the distance to the next
        /// type boundary.
        /// </summary>
        public virtual bool Initialize(Core core, ulong memAddr, uint offsetNextMemType)
        {
            // An empty list means SetupRegsList has not loaded anything, so initialization is
            // refused.
            if (m_regsList.Count < 1)
            {
                return false;
            }

            m_core = core;
            m_memAddr = memAddr;
            m_nextMemTypeOffset = offsetNextMemType;

            m_RegSMM_ADDR_MSR = (Register)m_regsList[0];
            m_RegSMM_MASK_MSR = (Register)m_regsList[1];
            m_RegMTRRDefType = (Register)m_regsList[2];
            m_RegSYSCFG_MSR = (Register)m_regsList[3];
            m_RegDebug_Status_MSR = (Register)m_regsList[4];
            m_RegCR0_MSR = (Register)m_regsList[5];
            m_RegAPIC_BASE_MSR = (Register)m_regsList[6];

            m_RegsIORRBase[0] = (Register)m_regsList[7];
            m_RegsIORRBase[1] = (Register)m_regsList[8];
            m_RegsIORRMask[0] = (Register)m_regsList[9];
            m_RegsIORRMask[1] = (Register)m_regsList[10];
            m_RegCpuIdExtFeatures = (Register)m_regsList[11];


            return true;
        }


        /// <summary>
        /// Reads each register from startRegIdx onward from the target, and stops at the first read
        /// that fails. When the start index is at or past PAT_MSR, the register with the same ID as
        /// the fourth m_MemMapRegIds entry has its MFDM field set to 1 around the reads, then
        /// restored.
        /// </summary>
        protected static bool RefreshRegs(Core core, ArrayList RegsList, int startRegIdx)
        {
            bool succeed = true;
            ulong old = 0;
            Register reg = null;
            // SetupRegsList passes 0, so this branch is only taken by callers that refresh the
            // later part of a list.
            if (startRegIdx >= (int)MEM_MAP_REGS.PAT_MSR)
            {
                reg = core.RegisterArray.RegByID("300C0010010");
                if (reg == null)
                {
                    return false;
                }
                // The previous MFDM value is saved so that it can be written back after the reads.
                old = reg.GetFieldValue("MFDM");

                reg.SetFieldValue("MFDM", 1);
                succeed = reg.WriteDirty();
            }

            // The loop checks succeed before each read, so a failed MFDM write skips every read.
            for (int i = startRegIdx; i < RegsList.Count; i++)
            {
                if (!succeed)
                {
                    break;
                }
                succeed = ((Register)RegsList[i]).ReadTarget();
            }

            // reg is non-null only when the toggle was applied, so the restore happens only in
            // that case; the result of this write becomes the return value.
            if (reg != null)
            {
                reg.SetFieldValue("MFDM", old);
                succeed = reg.WriteDirty();
            }
            return succeed;
        }

        /// <summary>
        /// Replaces the shared list with this core's registers in m_MemMapRegIds order and reads
        /// all of them. Call it before Create and before Initialize.
        /// </summary>
        public static bool SetupRegsList(Core core)
        {
            m_regsList.Clear();
            m_regsList.AddRange((ICollection)core.GetRegisterList(m_MemMapRegIds));
            return RefreshRegs(core, m_regsList, (int)MEM_MAP_REGS.SMM_ADDR_MSR);
        }

        /// <summary>
        /// Picks the first matching case in fixed order: APIC, ASEG, TSEG, PAT, fixed MTRR, then
        /// IORR or variable MTRR when MTRRs are enabled, and basic memory otherwise. Returns null
        /// for the ulong.MaxValue sentinel address, when any required register is missing from the
        /// shared list, or when Initialize fails.
        /// </summary>
        public static MemoryMapping Create(Core core, ulong memAddr, ADDRESS_TYPE originalAddrType)
        {
            if (ulong.MaxValue == memAddr)
            {
                return null;
            }

            MemoryMapping memMap = null;

            ulong mask;
            ulong baseValue;
            uint offsetToSkip;

            Register RegSYSCFG_MSR = null;
            Register RegMTRRDefType = null;
            Register RegSMM_MASK_MSR = null;
            Register RegSMM_ADDR_MSR = null;
            Register RegDebug_Status_MSR = null;
            Register RegCR0_MSR = null;
            Register RegAPIC_BASE_MSR = null;
            Register RegCpuIdExtFeatures = null;

            Register[] RegsIORRBase = new Register[2];
            Register[] RegsIORRMask = new Register[2];

            // Each slot is read only if the list is long enough, leaving null otherwise; the
            // combined null check below then rejects a short list instead of throwing.
            if (m_regsList.Count > 0)
            {
                RegSMM_ADDR_MSR = (Register)m_regsList[0];
            }

            if (m_regsList.Count > 1)
            {
                RegSMM_MASK_MSR = (Register)m_regsList[1];
            }

            if (m_regsList.Count > 2)
            {
                RegMTRRDefType = (Register)m_regsList[2];
            }

            if (m_regsList.Count > 3)
            {
                RegSYSCFG_MSR = (Register)m_regsList[3];
            }

            if (m_regsList.Count > 4)
            {
                RegDebug_Status_MSR = (Register)m_regsList[4];
            }

            if (m_regsList.Count > 5)
            {
                RegCR0_MSR = (Register)m_regsList[5];
            }

            if (m_regsList.Count > 6)
            {
                RegAPIC_BASE_MSR = (Register)m_regsList[6];
            }

            if (m_regsList.Count > (int)MEM_MAP_REGS.CPUID_EXT_FEATURES)
            {
                RegCpuIdExtFeatures = (Register)m_regsList[(int)MEM_MAP_REGS.CPUID_EXT_FEATURES];
            }

            if (m_regsList.Count > (int)MEM_MAP_REGS.IORR_BASE_0)
            {
                RegsIORRBase[0] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_BASE_0];
            }

            if (m_regsList.Count > (int)MEM_MAP_REGS.IORR_BASE_1)
            {
                RegsIORRBase[1] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_BASE_1];
            }

            if (m_regsList.Count > (int)MEM_MAP_REGS.IORR_MASK_0)
            {
                RegsIORRMask[0] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_MASK_0];
            }

            if (m_regsList.Count > (int)MEM_MAP_REGS.IORR_MASK_1)
            {
                RegsIORRMask[1] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_MASK_1];
            }

            // The CPUID extended-features register is required here, since the PAT check below
            // calls .Value on it.
            if ((null == RegSMM_ADDR_MSR) || (null == RegSMM_MASK_MSR) || (null == RegCR0_MSR) ||
                (null == RegSYSCFG_MSR) || (null == RegMTRRDefType) || (null == RegAPIC_BASE_MSR) ||
                (null == RegDebug_Status_MSR) || (null == RegCpuIdExtFeatures) ||
                (null == RegsIORRBase[0]) || (null == RegsIORRBase[1]) || (null == RegsIORRMask[0]) || (null == RegsIORRMask[1]))
            {
                return null;
            }

            // Distance to the next 4 KiB boundary. Example: 0x1234 % 0x1000 = 0x234, so the offset
            // is 0x1000 − 0x234 = 0xDCC. An aligned address yields a full 4096 rather than 0.
            offsetToSkip = (uint)(FIXEDMTRR04K_INV - memAddr % (FIXEDMTRR04K_INV));

            // These SMM values feed the TSEG test; baseValue is reused later in the IORR loop.
            baseValue = RegSMM_ADDR_MSR.Value;
            mask = RegSMM_MASK_MSR.Value;

            //1st. Check whether it is APIC_MEM
            if (((APIC_BASE_ADDR_MASK & memAddr) >> 12 == RegAPIC_BASE_MSR.GetFieldValue("ApicBase")) &&
                0 < RegAPIC_BASE_MSR.GetFieldValue("ApicEn"))
            {
                // Reached when bits 12–39 of the address equal the ApicBase field and ApicEn is
                // nonzero. This test comes first, so it wins over every later case.
                memMap = new APICMem();
            }
            //2nd. Check whether it is ASEG
            else if (0 < RegSMM_MASK_MSR.GetFieldValue("AVA") && (0xa0000 <= memAddr) && (0xbffff >= memAddr))
            {
                // Only addresses from 0xA0000 through 0xBFFFF qualify, and only while the AVA
                // field of the SMM mask register is set.
                memMap = new SMM_ASEG();
            }
            //3rd. Check whether it is TSEG
            else if (0 < RegSMM_MASK_MSR.GetFieldValue("TVA") && ((mask & baseValue) == (memAddr & mask)))
            {
                // Matches when the address agrees with the SMM base on every bit set in the mask,
                // with TVA set. Example: if mask = 0xFFF00000 and base = 0x7FF00000, then
                // 0x7FF12345 matches.
                memMap = new SMM_TSEG();
            }
            //4th check whether this is PAT memory (Only >=Fam10h could suppor this)
            else if (0 < (RegCpuIdExtFeatures.Value & FIXEDMTRR64K_INV) && ADDRESS_TYPE.PHYSICAL != originalAddrType && 0 < RegCR0_MSR.GetFieldValue("CR0_PG"))
            {
                // FIXEDMTRR64K_INV equals 0x10000, so the first test checks bit 16 of the
                // extended-features value. The case also requires that the caller's address was
                // not physical and that CR0_PG is set.
                memMap = new PAT4MemType();
            }
            //5th. Check whether it is FIXEDMTRR or VARIABLEMTRR
            //6th. If it is neither FIXEDMTRR or VARIABLEMTRR, then it must be IO_MEM or DRAM_MEM, which is normal memory check next.
            else if ((0 < RegMTRRDefType.GetFieldValue("FE")) && (FIXEDMTRR04K_UP > memAddr) && (0 < RegMTRRDefType.GetFieldValue("E")))
            {
                // Needs both FE and E set and an address below 1 MiB. When FE or E is clear, the
                // address falls through to the later cases.
                memMap = new FixedMTRR();
            }
            else if (0 < RegMTRRDefType.GetFieldValue("E"))
            {
                // Tests the two IORR pairs in order and stops at the first valid pair whose base
                // agrees with the address under its mask.
                ulong current;
                //IORR case
                for (ulong i = 0; i < 2; i++)
                {
                    // Each iteration overwrites the SMM base read earlier; the TSEG test no longer
                    // needs that value.
                    baseValue = RegsIORRBase[i].Value;
                    current = RegsIORRMask[i].Value;
                    if ((0 < RegsIORRMask[i].GetFieldValue("V")) && ((current & baseValue) == (current & memAddr)))
                    {
                        memMap = new IORR();
                        break;
                    }
                }
                if (null == memMap)
                {
                    // With MTRRs enabled and no IORR match, every remaining address is treated as
                    // variable-MTRR memory.
                    memMap = new VariableMTRR();
                }
            }

            //7th. if all above not match, it should be a normal basic memory map, which is this defined
            // one scheme of above is not normal memory map.
            if (null == memMap)
            {
                // Reached when MTRRs are disabled and no earlier special case matched.
                memMap = new MemoryMapping();
            }

            // The subclass gets the 4 KiB offset computed above as its initial distance to the
            // next type boundary.
            if ((null != memMap) && (memMap.Initialize(core, memAddr, offsetToSkip)))
            {
                return memMap;
            }
            else
            {
                return null;
            }
        }

    #endregion	

        #region ISerializable Implementation
        /// <summary>
        /// Rebuilds an instance from the values GetObjectData wrote. The core is recovered by
        /// matching the saved mask against every core of Platform.Current, and a later match
        /// replaces an earlier one. If no core matches, m_core stays null and none of the register
        /// fields are restored.
        /// </summary>
        public MemoryMapping(SerializationInfo info,
        StreamingContext context)
        {
            // Reset the property value using the GetValue method.
            ulong coreMask = (ulong)info.GetValue("Core Mask", typeof(ulong));
            // Platform.Current is indexed first by one level and then by core within it; both
            // counts bound the nested loops.
            for (int i = 0; i < Platform.Current.Count; i++)
            {
                for (int j = 0; j < Platform.Current[i].Count; j++)
                {
                    if (Platform.Current[i, j].CoreMask == coreMask)
                        m_core = Platform.Current[i, j];
                }
            }

            // Plain values are restored whether or not a core was found.
            m_memAddr = (ulong)info.GetValue("m_memAddr", typeof(ulong));
            m_memBus = (byte)info.GetValue("m_memBus", typeof(byte));
            m_memTypeEncoding = (byte)info.GetValue("m_memTypeEncoding", typeof(byte));
            m_nextMemTypeOffset = (uint)info.GetValue("m_nextMemTypeOffset", typeof(uint));
            m_PAT = (byte)info.GetValue("m_PAT", typeof(byte));
            m_SMM = (byte)info.GetValue("m_SMM", typeof(byte));


            // Registers are recovered by ID through the matched core's register array, so they
            // refer to that core's live objects.
            if (m_core != null)
            {
                m_RegAPIC_BASE_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegAPIC_BASE_MSR.ID", typeof(string)));
                m_RegCR0_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegCR0_MSR.ID", typeof(string)));
                m_RegDebug_Status_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegDebug_Status_MSR.ID", typeof(string)));
                m_RegMTRRDefType = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegMTRRDefType.ID", typeof(string)));

                // The IORR loops use the fixed array length of 2 to build the per-index keys.
                int IORRBaseCount = (int)info.GetValue("m_RegsIORRBase Count", typeof(int));
                for (int i = 0; i < m_RegsIORRBase.Length; i++)
                {
                    string IORRBaseID = "m_RegsIORRBase" + i + ".ID";
                    m_RegsIORRBase[i] = m_core.RegisterArray.RegByID((string)info.GetValue(IORRBaseID, typeof(string)));
                }

                int IORRMaskCount = (int)info.GetValue("m_RegsIORRMask Count", typeof(int));
                for (int i = 0; i < m_RegsIORRMask.Length; i++)
                {
                    string IORRMaskID = "m_RegsIORRMask" + i + ".ID";
                    m_RegsIORRMask[i] = m_core.RegisterArray.RegByID((string)info.GetValue(IORRMaskID, typeof(string)));
                }
                m_RegSMM_ADDR_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSMM_ADDR_MSR.ID", typeof(string)));
                m_RegSMM_MASK_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSMM_MASK_MSR.ID", typeof(string)));
                m_RegSYSCFG_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSYSCFG_MSR.ID", typeof(string)));
                m_RegCpuIdExtFeatures = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegCpuIdExtFeatures.ID", typeof(string)));
            }
        }

      
        /// <summary>
        /// Saves the core as its mask and each register as its ID instead of storing the objects.
        /// Every register field listed here must be non-null, which holds after a successful
        /// Initialize.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info,
                                          StreamingContext context)
        {
            // m_core is marked NonSerialized; this mask is what lets the constructor above find it
            // again.
            info.AddValue("Core Mask", m_core.CoreMask);
            info.AddValue("m_memAddr", m_memAddr);
            info.AddValue("m_memBus", m_memBus);
            info.AddValue("m_memTypeEncoding", m_memTypeEncoding);
            info.AddValue("m_nextMemTypeOffset", m_nextMemTypeOffset);
            info.AddValue("m_PAT", m_PAT);
            info.AddValue("m_SMM", m_SMM);
            info.AddValue("m_RegAPIC_BASE_MSR.ID", m_RegAPIC_BASE_MSR.ID);
            info.AddValue("m_RegCR0_MSR.ID", m_RegCR0_MSR.ID);
            info.AddValue("m_RegDebug_Status_MSR.ID", m_RegDebug_Status_MSR.ID);
            info.AddValue("m_RegMTRRDefType.ID", m_RegMTRRDefType.ID);

            // The IORR keys take the form "m_RegsIORRBase" plus the index plus ".ID", matching the
            // names the constructor rebuilds.
            info.AddValue("m_RegsIORRBase Count", m_RegsIORRBase.Length);
            for (int i = 0; i < m_RegsIORRBase.Length; i++)
            {
                string IORRBaseID = "m_RegsIORRBase" + i + ".ID";
                info.AddValue(IORRBaseID, m_RegsIORRBase[i].ID);
            }

            info.AddValue("m_RegsIORRMask Count", m_RegsIORRMask.Length);
            for (int i = 0; i < m_RegsIORRMask.Length; i++)
            {
                string IORRMaskID = "m_RegsIORRMask" + i + ".ID";
                info.AddValue(IORRMaskID, m_RegsIORRMask[i].ID);
            }
            info.AddValue("m_RegSMM_ADDR_MSR.ID", m_RegSMM_ADDR_MSR.ID);
            info.AddValue("m_RegSMM_MASK_MSR.ID", m_RegSMM_MASK_MSR.ID);
            info.AddValue("m_RegSYSCFG_MSR.ID", m_RegSYSCFG_MSR.ID);
            info.AddValue("m_RegCpuIdExtFeatures.ID", m_RegCpuIdExtFeatures.ID);
        }
        #endregion



        [NonSerialized]
        protected Core m_core;
        /// <summary>
        /// The address this mapping describes, as passed to Create.
        /// </summary>
        protected ulong m_memAddr;
        /// <summary>
        /// Byte distance from m_memAddr to the next possible type change, read through
        /// NextMemTypeAddr.
        /// </summary>
        protected uint m_nextMemTypeOffset;
        /// <summary>
        /// Holds a MEMORY_TYPE ordinal set by SetMemoryType.
        /// </summary>
        protected byte m_memTypeEncoding;
        /// <summary>
        /// Two-bit encoding decoded by GetBusType: bit 1 covers reads and bit 0 covers writes.
        /// </summary>
        protected byte m_memBus;
        /// <summary>
        /// Byte flags written as 0 or 1 by the SMM and PAT setters.
        /// </summary>
        protected byte m_SMM;
        protected byte m_PAT;

    }
}
