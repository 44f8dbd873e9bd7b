using System;
using System.Runtime.Serialization;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;


namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>
    /// Local APIC page: the base class's UC on the IO bus is the APIC decision.
    /// </summary>
    [Serializable]
    public class APICMem : MemoryMapping
    {
        public APICMem() { }

        protected APICMem(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.APIC_MEM;
        }
    }

    /// <summary>
    /// ASEG (0xA0000-0xBFFFF). In SMM it is DRAM of the SMM mask's DRAM type, except data accesses
    /// while the range is closed; otherwise it is IO, WC when the mask's IoWc bit is set, else UC.
    /// </summary>
    [Serializable]
    public class SMM_ASEG : MemoryMapping
    {
        public SMM_ASEG() { }

        protected SMM_ASEG(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected virtual string CloseField { get { return RegFieldIds.SMMAClose; } }
        protected virtual string MTypeDramField { get { return RegFieldIds.SMMAMTypeDRAM; } }
        protected virtual string MTypeIoWcField { get { return RegFieldIds.SMMAMTypeIoWC; } }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.ASEG;
        }

        protected bool IsSMMDram(bool bCodeFetch)
        {
            SetSMMStatus(0 < m_RegDebug_Status_MSR.GetFieldValue(RegFieldIds.SystemManageModeActive));
            return GetSMMStatus() && (bCodeFetch || 0 == m_RegSMM_MASK_MSR.GetFieldValue(CloseField));
        }

        protected override bool SetMemoryType(bool bCodeFetch)
        {
            if (IsSMMDram(bCodeFetch))
            {
                m_memTypeEncoding = (byte)(m_RegSMM_MASK_MSR.GetFieldValue(MTypeDramField) & MEMTYPE_MASK);
            }
            else if (0 < m_RegSMM_MASK_MSR.GetFieldValue(MTypeIoWcField))
            {
                m_memTypeEncoding = (byte)MEMORY_TYPE.WC;
            }
            else
            {
                m_memTypeEncoding = (byte)MEMORY_TYPE.UC;
            }
            return true;
        }

        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            m_memBus = IsSMMDram(bCodeFetch) ? DRAMBUS_ENCODE : IOBUS_ENCODE;
            return true;
        }
    }

    /// <summary>
    /// TSEG (SMM address/mask range): the ASEG rules with the TSEG fields of the SMM mask.
    /// </summary>
    [Serializable]
    public class SMM_TSEG : SMM_ASEG
    {
        public SMM_TSEG() { }

        protected SMM_TSEG(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override string CloseField { get { return RegFieldIds.SMMTClose; } }
        protected override string MTypeDramField { get { return RegFieldIds.SMMTMTypeDRAM; } }
        protected override string MTypeIoWcField { get { return RegFieldIds.SMMTMTypeIoWC; } }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.TSEG;
        }
    }

    /// <summary>
    /// MTRR-typed memory outside the fixed range and the IORRs: the type of the matching valid
    /// variable MTRR pair, else MTRRdefType's default type; the bus is DRAM unless an IORR covers
    /// the address. Initialize also reads the PAT, fixed and variable MTRRs (m_MTRRRegIds), which
    /// IORR, FixedMTRR and PAT4MemType use as well.
    /// </summary>
    [Serializable]
    public class VariableMTRR : MemoryMapping
    {
        public VariableMTRR() { }

        /// <summary>
        /// The MTRR registers are not saved, so they are looked up again on the restored core.
        /// </summary>
        protected VariableMTRR(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (m_core != null)
            {
                SetMTRRRegs(m_core.GetRegisterList(m_MTRRRegIds));
            }
        }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.VARIABLEMTRR;
        }

        /// <summary>
        /// Appends the m_MTRRRegIds registers at PAT_MSR after the shared list and re-reads them,
        /// so RefreshRegs sets MFDM and the fixed MTRRs show their RdDram/WrDram bits.
        /// </summary>
        public override bool Initialize(Core core, ulong memAddr, uint offsetNextMemType)
        {
            if (!base.Initialize(core, memAddr, offsetNextMemType))
            {
                return false;
            }

            Register[] mtrrRegs = core.GetRegisterList(m_MTRRRegIds);
            if (Array.IndexOf(mtrrRegs, null) >= 0)
            {
                return false;
            }
            ArrayList regs = new ArrayList(m_regsList);
            regs.AddRange(mtrrRegs);
            if (!RefreshRegs(core, regs, (int)MEM_MAP_REGS.PAT_MSR))
            {
                return false;
            }
            SetMTRRRegs(mtrrRegs);
            return true;
        }

        /// <summary>
        /// regs follows m_MTRRRegIds, i.e. MEM_MAP_REGS from PAT_MSR on.
        /// </summary>
        protected void SetMTRRRegs(Register[] regs)
        {
            int first = (int)MEM_MAP_REGS.PAT_MSR;
            m_RegPAT_MSR = regs[0];
            m_RegMTRRfix64K00 = regs[(int)MEM_MAP_REGS.MTRR_FIX_64K00 - first];
            Array.Copy(regs, (int)MEM_MAP_REGS.MTRR_FIX_04K_0 - first, m_RegsMTRRfix04K, 0, m_RegsMTRRfix04K.Length);
            Array.Copy(regs, (int)MEM_MAP_REGS.MTRR_PHYS_BASE_0 - first, m_RegsMTRRphysBase, 0, m_RegsMTRRphysBase.Length);
            Array.Copy(regs, (int)MEM_MAP_REGS.MTRR_PHYS_MASK_0 - first, m_RegsMTRRphysMask, 0, m_RegsMTRRphysMask.Length);
            Array.Copy(regs, (int)MEM_MAP_REGS.MTRR_FIX_16K_0 - first, m_RegsMTRRfix16K, 0, m_RegsMTRRfix16K.Length);
        }

        /// <summary>
        /// Where valid pairs overlap, UC wins and WT wins over WB; other mixes keep the first.
        /// </summary>
        protected override bool SetMemoryType(bool bCodeFetch)
        {
            ulong type = m_RegMTRRDefType.GetFieldValue(RegFieldIds.MTRRDefType_DefMemType);
            bool found = false;
            for (int i = 0; i < m_RegsMTRRphysBase.Length; i++)
            {
                ulong mask = m_RegsMTRRphysMask[i].Value & MASK51_12;
                if ((0 == m_RegsMTRRphysMask[i].GetFieldValue(RegFieldIds.MTRRPhysMask_Valid)) ||
                    ((m_RegsMTRRphysBase[i].Value & mask) != (m_memAddr & mask)))
                {
                    continue;
                }
                ulong current = m_RegsMTRRphysBase[i].Value & MEMTYPE_MASK;
                if (!found || (ulong)MEMORY_TYPE.UC == current ||
                    ((ulong)MEMORY_TYPE.WT == current && (ulong)MEMORY_TYPE.WB == type))
                {
                    type = current;
                }
                found = true;
            }
            m_memTypeEncoding = (byte)(type & MEMTYPE_MASK);
            return true;
        }

        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            m_memBus = DRAMBUS_ENCODE;
            for (int i = 0; i < m_RegsIORRBase.Length; i++)
            {
                ulong mask = m_RegsIORRMask[i].Value & MASK51_12;
                ulong baseValue = m_RegsIORRBase[i].Value;
                if ((0 < m_RegsIORRMask[i].GetFieldValue(RegFieldIds.IORRMask_Valid)) &&
                    ((baseValue & mask) == (m_memAddr & mask)))
                {
                    m_memBus = GetDramBits(baseValue);
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// RdDram (bit 4) becomes the read (high) bit of m_memBus and WrDram (bit 3) the write
        /// (low) bit.
        /// </summary>
        protected static byte GetDramBits(ulong value)
        {
            return (byte)((((value >> RDDRAM_BIT) & 1) << 1) | ((value >> WRDRAM_BIT) & 1));
        }
    }

    /// <summary>
    /// Address inside a valid IORR: the MTRR type (see VariableMTRR), the bus from the IORR base's
    /// RdDram/WrDram bits.
    /// </summary>
    [Serializable]
    public class IORR : VariableMTRR
    {
        public IORR() { }

        protected IORR(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.IORR;
        }
    }

    /// <summary>
    /// Address below 1 MB with fixed MTRRs enabled: the type is bits 2:0 of the fixed MTRR byte
    /// covering the address. That byte's RdDram/WrDram bits choose the bus when SYSCFG
    /// MtrrFixDramEn is set; when it is clear the range goes to IO. NextMemTypeOffset is the
    /// distance to the end of the range that byte covers.
    /// </summary>
    [Serializable]
    public class FixedMTRR : VariableMTRR
    {
        public FixedMTRR() { }

        protected FixedMTRR(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.FIXEDMTRR;
        }

        public override bool Initialize(Core core, ulong memAddr, uint offsetNextMemType)
        {
            if (!base.Initialize(core, memAddr, offsetNextMemType))
            {
                return false;
            }

            ulong range = FIXEDMTRR04K_INV;
            if (FIXEDMTRR64K_UP > m_memAddr)
            {
                range = FIXEDMTRR64K_INV;
            }
            else if (FIXEDMTRR16K_UP > m_memAddr)
            {
                range = FIXEDMTRR16K_INV;
            }
            m_nextMemTypeOffset = (uint)(range - m_memAddr % range);
            return true;
        }

        /// <summary>
        /// 64K entries from MTRRfix64K_00000 below 0x80000, 16K entries from the two 16K MSRs
        /// below 0xC0000, 4K entries from the eight 4K MSRs below 0x100000; one byte per entry.
        /// </summary>
        protected byte GetFixedMTRRByte()
        {
            Register reg;
            ulong index;
            if (FIXEDMTRR64K_UP > m_memAddr)
            {
                reg = m_RegMTRRfix64K00;
                index = m_memAddr / FIXEDMTRR64K_INV;
            }
            else if (FIXEDMTRR16K_UP > m_memAddr)
            {
                reg = m_RegsMTRRfix16K[(m_memAddr - FIXEDMTRR64K_UP) / FIXEDMTRR16K_RANGE];
                index = (m_memAddr - FIXEDMTRR64K_UP) % FIXEDMTRR16K_RANGE / FIXEDMTRR16K_INV;
            }
            else
            {
                reg = m_RegsMTRRfix04K[(m_memAddr - FIXEDMTRR16K_UP) / FIXEDMTRR04K_RANGE];
                index = (m_memAddr - FIXEDMTRR16K_UP) % FIXEDMTRR04K_RANGE / FIXEDMTRR04K_INV;
            }
            return (byte)(reg.Value >> (int)(index * 8));
        }

        protected override bool SetMemoryType(bool bCodeFetch)
        {
            m_memTypeEncoding = (byte)(GetFixedMTRRByte() & MEMTYPE_MASK);
            return true;
        }

        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            if (0 < m_RegSYSCFG_MSR.GetFieldValue(RegFieldIds.MttrFixDramEn))
            {
                m_memBus = GetDramBits(GetFixedMTRRByte());
            }
            else
            {
                m_memBus = IOBUS_ENCODE;
            }
            return true;
        }
    }

    /// <summary>
    /// Paged (non-physical) access on a CPU with PAT. The page's PAT/PCD/PWT bits are not known
    /// here, so the type is PAT entry 0 (PA0), the entry of a page with all three clear. The bus
    /// follows VariableMTRR (IORR, else DRAM).
    /// </summary>
    [Serializable]
    public class PAT4MemType : VariableMTRR
    {
        public PAT4MemType() { }

        protected PAT4MemType(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.PAT;
        }

        protected override bool SetMemoryType(bool bCodeFetch)
        {
            SetPATStatus(true);
            m_memTypeEncoding = (byte)(m_RegPAT_MSR.GetFieldValue(RegFieldIds.PAT_PA0) & MEMTYPE_MASK);
            return true;
        }
    }
}
