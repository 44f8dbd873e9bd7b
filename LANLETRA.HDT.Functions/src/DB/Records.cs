using System;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.DB
{
    #region Record Definitions
    /// <summary>
    /// Data Structure defines a CPU record.
    /// </summary>
    [Serializable]
    public class CpuRec
    {
        public string CPUId;
        public byte FamilyId;
        public byte RevId;
        public byte DieId;
        public byte Stepping;
        public short NumPins;
        public byte NumCMPs;
        public string ProcName;
        public int RevKey;
    }

    /// <summary>
    /// Data Structure defines a register field in Field table.
    /// </summary>
    [Serializable]
    public class FieldRec
    {
        public int ID;
        public int FieldId;
        public int AccessRight;
        public string Name;
        public string Description;
        public int StartBit;
        public int EndBit;
        public byte BuildPrivilege;
        /// <summary>
        /// XmlSerializer requires a public parameterless constructor, and the classes below keep
        /// one for that reason.
        /// </summary>
        public FieldRec()
        {
        }
        public FieldRec(int accessRight, string name,
            int startBit, int endBit, byte buildPrivilege)
        {
            this.ID = 0;
            this.FieldId = 0;
            this.AccessRight = accessRight;
            this.Name = name;
            // Description is set to an empty string rather than left null.
            this.Description = "";
            this.StartBit = startBit;
            this.EndBit = endBit;
            this.BuildPrivilege = buildPrivilege;
        }
    }

    /// <summary>
    /// Data Structure defines a field value definition record
    /// </summary>
    [Serializable]
    public class FieldValuesRec
    {
        public int FieldID;
        public string Name;
        public string HexValue;
    }

    /// <summary>
    /// Data Structure defines a PCI config register record for diffrent PCI devices
    /// </summary>
    [Serializable]
    public class PCIRegisterFieldRec : FieldRec
    {
        public int SubFieldId;
        public string SubFieldName;
        public PCIRegisterFieldRec()
        {
        }
        /// <summary>
        /// Only the sub-field members are set. Every inherited FieldRec member keeps its default
        /// value.
        /// </summary>
        public PCIRegisterFieldRec(int FieldId, string Name)
        {
            this.SubFieldId = FieldId;
            this.SubFieldName = Name;
        }
    }

    /// <summary>
    /// Data Structure defines a register record in Register table.
    /// </summary>
    [Serializable]
    public class RegisterRec
    {
        public int SeqId;
        public string RegUniID;
        public int CPURev_Low;
        public int CPURev_High;
        public string Name;
        public string Description;
        public string Address;
        public byte AccessRight;
        public byte ValueSizeInBits;
        public byte RegClass;
        public byte BuildPrivilege;
        public byte RegDependent;
        public int FieldId;
        public RegisterRec()
        {
        }
        /// <summary>
        /// The parameter CPURev_Hig fills the field CPURev_High.
        /// </summary>
        public RegisterRec(int SeqId,
			string RegUniID,
			int CPURev_Low,
			int CPURev_Hig, 
			string Name, 
			string Description, 
			string Address,
			byte AccessRight,
			byte ValueSizeInBits,
			byte RegClass,
			byte BuildPrivilege,
			byte RegDependent,
			int FieldId)
        {
            this.SeqId = SeqId;
            this.RegUniID = RegUniID;
            this.CPURev_Low = CPURev_Low;
            this.CPURev_High = CPURev_Hig;
            this.Name = Name;
            this.Description = Description;
            this.Address = Address;
            this.AccessRight = AccessRight;
            this.ValueSizeInBits = ValueSizeInBits;
            this.RegClass = RegClass;
            this.BuildPrivilege = BuildPrivilege;
            this.RegDependent = RegDependent;
            this.FieldId = FieldId;
        }
    }
    /// <summary>
    /// Datastructure defining a cobimation register record
    /// </summary>
    [Serializable]
    public class CombinationRegisterRec : RegisterRec
    {
        public string Reg0;
        public string Reg1;
        public string Reg2;
        public string Reg3;
    }
    /// <summary>
    /// Data Structure defines a cache array register record.
    /// </summary>
    [Serializable]
    public class CacheArrayRec
    {
        public int SeqId;
        public int CPURev_Low;
        public int CPURev_High;
        public string Name;
        public string AddrRegister;
        public string DataRegister;
        public int ArrayID;
    }

    /// <summary>
    /// Data Structure defines a compound register record.
    /// </summary>
    [Serializable]
    public class CompoundRegisterRec : RegisterRec
    {
        public string Register1;
        public string Register2;
        public string Register3;
        public string Register4;
        public string Register5;
        public string Register6;
        public int MiscFunction;
    }
	
    /// <summary>
    /// Its public field names are in upper case, so the source XML elements must use the same
    /// spelling.
    /// </summary>
    [Serializable]
    public class CompoundRegRec
    {
        public int REG_ID;
        public int MEMBER_ID;
        public int SEQUENCE;
    }

    [Serializable]
    public class CompoundFuncRec
    {
        public int REG_ID;
        public int MISC_FUNC;
    }
    /// <summary>
    /// Data Structure defines a local APIC register record.
    /// </summary>
    [Serializable]
    public class LocalAPICBaseRec
    {
        public int REG_ID;
        public int BASE_MSR_ID;
        public int OFFSET;
    }
    /// <summary>
    /// Data Structure defines a PCI register record.
    /// </summary>
    [Serializable]
    public class PCIRegisterRec : RegisterRec
    {
        public int ConfigRegId;
        /// <summary>
        /// UInt64 is used for Offset, whereas the other numeric fields in these records are int or
        /// byte.
        /// </summary>
        public UInt64 Offset;
        public int SizeInBits;
    }
    #endregion Record Definitions
}
