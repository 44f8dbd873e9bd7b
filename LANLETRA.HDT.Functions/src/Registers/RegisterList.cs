/*
 * Holds an ordered collection of Register objects with linear lookups by ID, name, partial name,
 * class and address. The factory methods build lists from database rows, filtering by dependency
 * and, where a key is given, by an inclusive revision range. Compound and combination registers
 * resolve their parts through RegByID, so those parts must already be present. Add and Remove
 * raise OnAddRegister; the other mutators change the list directly and raise nothing.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using LANLETRA.HDT.Functions.DB;
using log4net;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Summary description for RegisterList.
	/// </summary>
	[Serializable]
	public class RegisterList
	{
		/// <summary>
		/// Kept in insertion order with no index. Every lookup is a linear scan, and nothing
		/// prevents two registers with the same ID or name.
		/// </summary>
		private ArrayList registers;

		public delegate void AddRegisterDelegate(Register sender, RegisterArgs e);
		/// <summary>
		/// Event subscribers are not serialized, so a deserialized copy starts with no
		/// OnAddRegister handlers.
		/// </summary>
		[field: NonSerialized] // For cloning.
		public event AddRegisterDelegate OnAddRegister;

		public RegisterList()
		{
			registers = new ArrayList();
		}
		public void Add(Register register)
		{
			registers.Add(register);
			if (OnAddRegister != null)
				OnAddRegister(register, new RegisterArgs(register.Value));
		}

		public void Remove(Register register)
		{
			// ArrayList.Remove does nothing if the register is absent, yet the same OnAddRegister
			// event still fires. Handlers cannot tell a removal from an addition by the event
			// alone.
			registers.Remove(register);
			if (OnAddRegister != null)
				OnAddRegister(register, new RegisterArgs(register.Value));
		}

		public System.Collections.ArrayList Registers
		{
			get
			{
				// Returns the live list, not a copy, so changes made through it bypass
				// OnAddRegister.
				return registers;
			}
		}
		public Register RegByID(string id)
		{
			// An empty id returns null without searching or logging, and a null id throws on
			// Length. Otherwise the first equal ID wins, and a miss is logged at Info level before
			// null is returned.
			if(id.Length > 0)
			{
				foreach(Register Register in registers)
				{
					if(Register.ID == id) return Register;
				}
				Logger.log.Info("Could not find Register:" + id);
			}
			return null;
		}
		public ArrayList RegistersByClass(REG_CLASS registerClass)
		{
			ArrayList al = new ArrayList();
			foreach(Register register in registers)
			{
				if(register.RegisterType == registerClass)
					al.Add(register);
			}
			return al;
		}
		
		public Register RegisterByAddress_Class(ulong address, REG_CLASS registerClass)
		{
			foreach(Register register in registers)
			{
				if(registerClass == register.RegisterType && address == register.Address)
					return register;
			}
			return null;
		}
		public Register RegisterByName(string name)
		{
			Register reg = null;
			foreach (Register rgstr in registers)
			{
				// string.Equals is an exact, case-sensitive match, and the first hit in list order
				// is returned.
				if (rgstr.Name.Equals(name))
				{
					reg = rgstr;
					break;
				}
			}

			return reg;
		}
		public ArrayList RegistersByPartialName(string name)
		{
			ArrayList regs = new ArrayList();
			foreach (Register rgstr in registers)
			{
				// IndexOf is case-sensitive. An empty name is found at index 0 in every name, so
				// it returns all registers.
				if (rgstr.Name.IndexOf(name) >= 0)
					regs.Add(rgstr);
			}

			return regs;
		}

		public static RegisterList CreateRegisterList(ArrayList registerDataArray, Int32 revisionKey, REG_DEPENDENT regDependency, ulong mask)
		{
			RegisterList registerList = new RegisterList();

			foreach (RegisterData regisetrData in registerDataArray)
			{
				// Both bounds are inclusive: with RevLow 2 and RevHigh 5, keys 2 through 5 pass
				// and 6 does not.
				if((regDependency == regisetrData.Dependency) && (revisionKey >= regisetrData.RevLow) && (revisionKey <= regisetrData.RevHigh))
				{
					// Register.Create receives the list being built. A constructor that resolves
					// others through it, as LocalAPICRegister's does with RegByID, can only find
					// registers added from earlier rows.
					Register register = Register.Create(regisetrData, mask, registerList);
					if(register != null)
						registerList.Add(register);
				}
			}
			
			return registerList;
		}
		/// <summary>
		/// Create a list which doesn't depend on revision check.
		/// </summary>
		/// <param name="registerDataArray"></param>
		/// <param name="regDependency"></param>
		/// <param name="mask"></param>
		/// <returns></returns>
		public static RegisterList CreateRegisterList(ArrayList registerDataArray, REG_DEPENDENT regDependency, ulong mask)
		{
			RegisterList registerList = new RegisterList();

			foreach (RegisterData regisetrData in registerDataArray)
			{
				if(regDependency == regisetrData.Dependency)
				{
					Register register = Register.Create(regisetrData, mask, registerList);
					if(register != null)
						registerList.Add(register);
				}
			}
			
			return registerList;
		}

		public void AddCompoundRegisters(ArrayList compoundRegisterDataArray, DataStore dataStore, ulong mask)
		{
			foreach (CompoundRegisterData compRegisterData in compoundRegisterDataArray)
			{
				// count is the run of non-null ids starting at Register1 and stops at the first
				// null. If Register1 and Register2 are set, Register3 is null and Register4 is
				// set, count is 2 and Register4 is ignored.
				Int32 count = 0;
				if(compRegisterData.Register1 != null)
				{
					count++;
					if(compRegisterData.Register2 != null)
					{
						count++;
						if(compRegisterData.Register3 != null)
						{
							count++;
							if(compRegisterData.Register4 != null)
							{
								count++;
								if(compRegisterData.Register5 != null)
								{
									count++;
									if(compRegisterData.Register6 != null)
									{
										count++;
									}
								}
							}
						}
					}
				}
				// Throwing ends the whole loop, and compound registers added for earlier entries
				// stay in the list.
				if (count == 0)
				{
					throw new System.ApplicationException ("not a compound register");
				}
				Register[] regComponents = new Register[count];	
				if(compRegisterData.Register1 != null)
				{
					regComponents[0] = RegByID(compRegisterData.Register1);
					if(compRegisterData.Register2 != null)
					{
						regComponents[1] = RegByID(compRegisterData.Register2);
						if(compRegisterData.Register3 != null)
						{
							regComponents[2] = RegByID(compRegisterData.Register3);
							if(compRegisterData.Register4 != null)
							{
								regComponents[3] = RegByID(compRegisterData.Register4);
								if(compRegisterData.Register5 != null)
								{
									regComponents[4] = RegByID(compRegisterData.Register5);
									if(compRegisterData.Register6 != null)
									{
										regComponents[5] = RegByID(compRegisterData.Register6);
									}
								}
							}
						}
					}
				}

				CompoundRegister compReg = new CompoundRegister(compRegisterData, regComponents, mask);

				// An existing register with the same ID is taken out first so that the compound
				// one replaces it.
				RemoveRegisterFromList(compReg.ID);

				registers.Add(compReg);
			}
		}

		public void AddCombinationRegisters(ArrayList combinationRegisterDataArray, Int32 revisionKey, REG_DEPENDENT regDependency, ulong mask)
		{
			foreach (CombinationRegisterData combRegisterData in combinationRegisterDataArray)
			{
				if(regDependency == combRegisterData.Dependency && 
					 (revisionKey >= combRegisterData.RevLow) && (revisionKey <= combRegisterData.RevHigh))
				{
					ArrayList regComponents = new ArrayList();
					
					// Null or empty ids are skipped, but an id that RegByID cannot find still adds
					// a null entry.
					if (combRegisterData.RegUniID0 != null && combRegisterData.RegUniID0.Length > 0)
						regComponents.Add(RegByID(combRegisterData.RegUniID0));
					
					if(combRegisterData.RegUniID1 != null && combRegisterData.RegUniID1.Length > 0)
						regComponents.Add(RegByID(combRegisterData.RegUniID1));
					if(combRegisterData.RegUniID2 != null && combRegisterData.RegUniID2.Length > 0)
						regComponents.Add(RegByID(combRegisterData.RegUniID2));
					if(combRegisterData.RegUniID3 != null && combRegisterData.RegUniID3.Length > 0)
						regComponents.Add(RegByID(combRegisterData.RegUniID3));

					CombinationRegister combReg = new CombinationRegister(combRegisterData, regComponents, mask);
					registers.Add(combReg);
				}
			}
		}
		private void RemoveRegisterFromList(string RegUniID)
		{
			for (int n = 0; n < registers.Count; n++)
			{
				if ((registers[n] as Register).ID == RegUniID)
				{
					registers.Remove(registers[n] as Register);
				}
			}
		}

		public static RegisterList CreatePCIRegisterList(ArrayList registerDataArray, ulong cpuMask, int busNumber, int deviceNumber, int functionNumber)
		{
			RegisterList registerList = new RegisterList();

			// Every row becomes a PCIRegister with the same bus, device and function, with no
			// dependency or revision filter.
			foreach (PCIRegisterData regisetrData in registerDataArray)
			{
				PCIRegister PCIRegister = new PCIRegister(regisetrData, cpuMask, busNumber, deviceNumber, functionNumber);
				if(PCIRegister != null)
					registerList.Add(PCIRegister);
			}
			
			return registerList;
		}
		public static RegisterList CreateHTRegisterList(ArrayList registerDataArray, ulong cpuMask, int busNumber, 
			int deviceNumber, int functionNumber, Int32 revKey, Int32 deviceIDVendorID)
		{
			RegisterList registerList = CreatePCIRegisterList(registerDataArray, cpuMask, 
				busNumber, deviceNumber, functionNumber);

			System.Text.StringBuilder sql = new StringBuilder();
			// Selects the configuration registers linked to deviceIDVendorID whose inclusive
			// revision range contains revKey, ordered by Offset. Both values are Int32 and are
			// formatted in as plain numbers.
			sql.AppendFormat("select *  from PCIConfigRegisters " +  
							 " where ConfigRegId in (select distinct RegId from PCIDevicesToRegisters where DevId={0})" +
							 " and {1} >= CPURev_low and {1} <=cpurev_high ORDER BY Offset ASC", deviceIDVendorID, revKey);
			DataStore DS = DataStore.CreateFromSQL(sql.ToString(), "PCIHTRec");
			// With no PCIHTRec data, only the registers from registerDataArray are returned.
			if(DS.PCIHTRec != null)
			{
				ArrayList PCIHTRegisterDataArray = PCIRegisterData.GetPCIRegisterDataArray(DS.PCIHTRec);
				foreach (PCIRegisterData regisetrData in PCIHTRegisterDataArray)
				{
					PCIRegister PCIRegister = new PCIRegister(regisetrData, cpuMask, busNumber, deviceNumber, functionNumber, revKey);
					if(PCIRegister != null)
						registerList.Add(PCIRegister);
				}
			}
			return registerList;
		}
		public RegisterList CreateSubsetListByID(ArrayList subsetList)
		{			
			RegisterList registerList = new RegisterList();
			foreach (string uniRegId in subsetList)
			{
				// Order follows subsetList, and unknown ids are skipped. The new list holds the
				// same Register objects as this one.
				Register reg = RegByID(uniRegId);
				if(reg!=null)
					registerList.Add(reg);
			}
			return registerList;
		}
	}
}
