using System;
using System.Collections;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Register IDs of the PCI time stamp, trace and trigger registers.
	/// </summary>
	/// 
	public class PCIRegisterIds
	{
		public const string TS_CTR_LOW 		= "148";		
		public const string TS_CTR_HIGH 	= "149";		
		public const string BASE_LIMIT 		= "150";		
		public const string ADDR_POINTER 	= "151";		
		public const string TRACE_CONTROL 	= "152";		
		public const string TRACE_START 	= "153";		
		public const string TRACE_STOP 		= "154";		
		public const string TRACE_CAPTURE 	= "155";		
		public const string TRIGGER_EVENT_0_CMD_LOW 	= "156";		
		public const string TRIGGER_EVENT_0_CMD_HIGH 	= "157";		
		public const string TRIGGER_EVENT_0_MASK_LOW 	= "158";		
		public const string TRIGGER_EVENT_0_MASK_HIGH 	= "159";		
		public const string TRIGGER_EVENT_1_CMD_LOW 	= "160";		
		public const string TRIGGER_EVENT_1_CMD_HIGH 	= "161";		
		public const string TRIGGER_EVENT_1_MASK_LOW 	= "162";		
		public const string TRIGGER_EVENT_1_MASK_HIGH 	= "163";		
	}

	/// <summary>
	/// This class is the class of a PCI "record". It is only for display in the Configuration tab.
	/// Desktop has decided that this data will not be stored in an Ansi File. Assuming this decision is maintained
	/// through our release cycle, this code may be dramtically simplified.
	/// </summary>
	[ Serializable() ]
	public class RegisterData
	{
		protected DB.RegisterRec m_registerRec;
		protected String m_regId;
		protected ACCESS_RIGHT m_access;
		protected BUILD_PRIVILEGE m_buildPrivilege;
		protected REG_CLASS m_registerType;
		protected REG_DEPENDENT m_dependency;
		protected int m_fieldId;
		/// <summary>
		/// All ones marks an address not yet set.
		/// </summary>
		protected ulong m_address = 0xFFFFFFFFFFFFFFFF;

		/// <summary>
		/// RegisterData Constructor
		/// </summary>
		/// <param name="registerRec">RegisterRec from Database</param>
		public RegisterData(RegisterRec registerRec)
		{
			try
			{
				this.m_registerRec = registerRec;
				this.m_regId = registerRec.RegUniID;
				// Address is stored in the database as hex text.
				this.m_address = Convert.ToUInt64(registerRec.Address, 16);
				// Each byte from the database must be below its enum's MAX value before it is
				// cast.
				if (registerRec.AccessRight >= (byte)ACCESS_RIGHT.MAX)
				{
					throw new Exception("Invalid AccessRight value");
				}
				this.m_access = (ACCESS_RIGHT)registerRec.AccessRight;
				if (registerRec.BuildPrivilege >= (byte)BUILD_PRIVILEGE.MAX_BUILD)
				{
					throw new Exception("Invalid BuildPrivilege value");
				}
				this.m_buildPrivilege = (BUILD_PRIVILEGE)registerRec.BuildPrivilege;
				if (registerRec.RegClass >= (byte)REG_CLASS.MAX)
				{
					throw new Exception("Invalid RegClass value");
				}
				this.m_registerType = (REG_CLASS)registerRec.RegClass;
				if (registerRec.RegDependent >= (byte)REG_DEPENDENT.MAX)
				{
					throw new Exception("Invalid RegDependent value");
				}
				this.m_dependency = (REG_DEPENDENT)registerRec.RegDependent;
				this.m_fieldId = registerRec.FieldId;
			}
			catch (Exception e)
			{
				Console.WriteLine("Invalid Value in DB: " + e.ToString());
				// Any failure, from a bad hex address as well, is rethrown as ApplicationException
				// with the cause in the text.
				throw new ApplicationException("Invalid Value in DB:" + e.ToString());
			}
		}

		/// <summary>
		/// Gets ValueSize
		/// </summary>
		public byte ValueSize 
		{
			get 
			{
				return this.m_registerRec.ValueSizeInBits;
			}
		}

		/// <summary>
		/// Gets Address
		/// </summary>
		public ulong Address
		{
			get 
			{
				return this.m_address;
			}
		}

		/// <summary>
		/// Gets Name
		/// </summary>
		public string Name
		{
			get 
			{
				return this.m_registerRec.Name;
			}
		}
		
		/// <summary>
		/// Gets RegId
		/// </summary>
		public string RegId
		{
			get 
			{
				return this.m_regId;
			}
		}

		/// <summary>
		/// Gets Description
		/// </summary>
		public string Description
		{
			get 
			{
				return this.m_registerRec.Description;
			}
		}

		/// <summary>
		/// Gets AccessRight
		/// </summary>
		public ACCESS_RIGHT Access
		{
			get
			{
				return this.m_access;
			}
		}

		/// <summary>
		/// Gets BuildPrivilege
		/// </summary>
		public BUILD_PRIVILEGE BuildPrivilege
		{
			get
			{
				return this.m_buildPrivilege;
			}
		}

		/// <summary>
		/// Gets RegisterType
		/// </summary>
		public REG_CLASS RegisterType
		{
			get 
			{
				return this.m_registerType;
			}
		}

		/// <summary>
		/// Gets reg sensitivty indicator
		/// </summary>
		public REG_DEPENDENT Dependency
		{
			get 
			{
				return this.m_dependency;
			}
		}

		/// <summary>
		/// Gets LoMonRev
		/// </summary>
		public int RevLow
		{
			get
			{
				return this.m_registerRec.CPURev_Low;
			}
		}
		
		/// <summary>
		/// Gets HiMonRev
		/// </summary>
		public int RevHigh
		{
			get
			{
				return this.m_registerRec.CPURev_High;
			}
		}
		
		/// <summary>
		/// Gets FieldId
		/// </summary>
		public int FieldId
		{
			get
			{
				return this.m_fieldId;
			}
		}
		
		/// <summary>
		/// Gets ArrayList of RegisterData
		/// </summary>
		/// <param name="registerRecs">RegisterRec[]</param>
		/// <returns>ArrayList of RegisterData</returns>
		public static ArrayList GetRegisterDataArray(RegisterRec[] registerRecs)
		{
			ArrayList theArray = new ArrayList();
			foreach (RegisterRec regRec in registerRecs)
			{
				theArray.Add(new RegisterData(regRec));
			}
			return theArray;
		}
	}

	/// <summary>
	/// This class is the class of a PCI "record". It is only for display in the Configuration tab.
	/// Extended to support Combination Registers
	/// Desktop has decided that this data will not be stored in an Ansi File. Assuming this decision is maintained
	/// through our release cycle, this code may be dramtically simplified.
	/// </summary>
	[ Serializable() ]
	public class CompoundRegisterData : RegisterData
	{
		protected string m_register1;
		protected string m_register2;
		protected string m_register3;
		protected string m_register4;
		protected string m_register5;
		protected string m_register6;
		protected int m_miscFunction;

		/// <summary>
		/// CompoundRegisterData Constructor
		/// </summary>
		/// <param name="compoundRegisterRec">CompoundRegisterRec from Database</param>
		public CompoundRegisterData(CompoundRegisterRec compoundRegisterRec) : base(compoundRegisterRec)
		{
			m_miscFunction = compoundRegisterRec.MiscFunction;
			// The six register names are copied as given; they are not checked against anything
			// here.
			m_register1 = compoundRegisterRec.Register1;
			m_register2 = compoundRegisterRec.Register2;
			m_register3 = compoundRegisterRec.Register3;
			m_register4 = compoundRegisterRec.Register4;
			m_register5 = compoundRegisterRec.Register5;
			m_register6 = compoundRegisterRec.Register6;
		}

		/// <summary>
		/// Gets m_register1
		/// </summary>
		public string Register1
		{
			get
			{
				return this.m_register1;
			}
		}

		/// <summary>
		/// Gets m_register2
		/// </summary>
		public string Register2
		{
			get
			{
				return this.m_register2;
			}
		}

		/// <summary>
		/// Gets m_register3
		/// </summary>
		public string Register3
		{
			get
			{
				return this.m_register3;
			}
		}

		/// <summary>
		/// Gets m_register4
		/// </summary>
		public string Register4
		{
			get
			{
				return this.m_register4;
			}
		}

		/// <summary>
		/// Gets m_register5
		/// </summary>
		public string Register5
		{
			get
			{
				return this.m_register5;
			}
		}

		/// <summary>
		/// Gets m_register6
		/// </summary>
		public string Register6
		{
			get
			{
				return this.m_register6;
			}
		}

		/// <summary>
		/// Gets m_miscFunction
		/// </summary>
		public int MiscFunction
		{
			get
			{
				return this.m_miscFunction;
			}
		}
		
		/// <summary>
		/// Gets ArrayList of CompoundRegisterData
		/// </summary>
		/// <param name="compoundRegisterRecs">CompoundRegisterRec[]</param>
		/// <returns>ArrayList of CompoundRegisterData</returns>
		public static ArrayList GetCompoundRegisterDataArray(CompoundRegisterRec[] compoundRegisterRecs)
		{
			ArrayList theArray = new ArrayList();
			foreach (CompoundRegisterRec regRec in compoundRegisterRecs)
			{
				theArray.Add(new CompoundRegisterData(regRec));
			}
			return theArray;
		}
	}

	/// <summary>
	/// This class is the class of a PCI Combination Register "record". It is only for display in the Configuration tab.
	/// Desktop has decided that this data will not be stored in an Ansi File. Assuming this decision is maintained
	/// through our release cycle, this code may be dramtically simplified.
	/// </summary>
	[ Serializable() ]
	public class CombinationRegisterData : RegisterData
	{
		protected string reguniid0;
		protected string reguniid1;
		protected string reguniid2;
		protected string reguniid3;

		/// <summary>
		/// CombinationRegisterData Constructor
		/// </summary>
		/// <param name="combinationRegisterRec">CombinationRegisterRec from Database</param>
		public CombinationRegisterData(CombinationRegisterRec combinationRegisterRec) : base(combinationRegisterRec)
		{
			this.reguniid0 = combinationRegisterRec.Reg0;
			this.reguniid1 = combinationRegisterRec.Reg1;
			this.reguniid2 = combinationRegisterRec.Reg2;
			this.reguniid3 = combinationRegisterRec.Reg3;
		}

		/// <summary>
		/// Gets reguniid0
		/// </summary>
		public string RegUniID0
		{
			get
			{
				return this.reguniid0;
			}
		}

		/// <summary>
		/// Gets reguniid1
		/// </summary>
		public string RegUniID1
		{
			get
			{
				return this.reguniid1;
			}
		}
	
		/// <summary>
		/// Gets reguniid2
		/// </summary>
		public string RegUniID2
		{
			get
			{
				return this.reguniid2;
			}
		}

		/// <summary>
		/// Gets reguniid3
		/// </summary>
		public string RegUniID3
		{
			get
			{
				return this.reguniid3;
			}
		}
		
		/// <summary>
		/// Gets ArrayList of CombinationRegisterData
		/// </summary>
		/// <param name="combinationRegisterRecs">CombinationRegisterRec[]</param>
		/// <returns>ArrayList of CombinationRegisterData</returns>
		public static ArrayList GetCombinationRegisterDataArray(CombinationRegisterRec[] combinationRegisterRecs)
		{
			ArrayList theArray = new ArrayList();
			foreach (CombinationRegisterRec regRec in combinationRegisterRecs)
			{
				theArray.Add(new CombinationRegisterData(regRec));
			}
			return theArray;
		}
	}

	/// <summary>
	/// This class is a PCI Configuration register "record".
	/// </summary>
	[ Serializable() ]
	public class PCIRegisterData : RegisterData
	{
		/// <summary>
		/// RegID indexing the PCIFixedRegisterTable
		/// </summary>
		public int m_pciRegID;

		/// <summary>
		/// PCIRegisterData Constructor
		/// </summary>
		/// <param name="objPCIRegister">pciRegisterRec</param>
		public PCIRegisterData(PCIRegisterRec objPCIRegister) : base (objPCIRegister)
		{
			// A PCI configuration register uses its config ID as its register ID and its numeric
			// offset as its address, overwriting what the base constructor set.
			this.m_regId = objPCIRegister.ConfigRegId.ToString();
			this.m_pciRegID = objPCIRegister.ConfigRegId;
			// This writes into the shared RegisterRec that was passed in.
			this.m_registerRec.Name = objPCIRegister.Name;
			this.m_address = objPCIRegister.Offset;
			this.m_registerRec.ValueSizeInBits = (byte)objPCIRegister.SizeInBits;
		}
		
		/// <summary>
		/// Returns an ArrayList of RegisterData.
		/// </summary>
		/// <param name="objRegisterRecs">PCIRegisterRec[]</param>
		/// <returns>ArrayList of RegisterData.</returns>
		public static ArrayList GetPCIRegisterDataArray(PCIRegisterRec[] objRegisterRecs)
		{
			ArrayList theArray = new ArrayList();
			foreach (PCIRegisterRec reg in objRegisterRecs)
			{
				theArray.Add(new PCIRegisterData(reg));
			}
			return theArray;
		}
	}
}
