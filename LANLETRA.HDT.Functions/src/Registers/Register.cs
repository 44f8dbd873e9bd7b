using System;
using System.Collections;
using System.Text;

using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Simple Register Class
	/// For compound registers eg. Timestamp register (TSCHighReg and TSCLowReg)
	/// the classes needed to be derived.
	/// </summary>
	[Serializable()]
	public class Register:ITargetValue //implements interface
	{
		protected ArrayList m_regFields = new ArrayList();
		protected ArrayList m_privilegeFields = new ArrayList();
        protected ulong  m_cpuMask;
		protected RegisterData m_registerData;
		/// <summary>
		/// Starts at all ones until a read or write gives it a real value, so an unread register
		/// shows every bit set.
		/// </summary>
		protected ulong m_qwRegisterValue = ulong.MaxValue;
		protected VALUE_STATUS m_regStatus = VALUE_STATUS.INITIAL;
        protected REG_WARNING_CODE m_warningCode = REG_WARNING_CODE.ACCESS_OK;

 

		/// <summary>
		/// Create the simple register
		/// Note: this constructor used for normal non HDT bit implemented
		///	system registers which do not need to initialize with the
		///	DllImport for controling the PCI configuration accessing.
		/// </summary>
		/// <param name="regData"> DB Register Data </param>
 
		public Register(RegisterData regData,ulong cpuMask)
		{
			// The field list is built after the register data is stored, since each RegisterField
			// is created with this register as its owner.
			m_registerData = regData;
			m_qwRegisterValue = ulong.MaxValue;
			m_cpuMask = cpuMask;
			// A FieldId of zero or less means the register has no bit fields, and both field lists
			// stay empty.
			if(regData.FieldId > 0)
			{
				// need to get the BitField from Database
				SetRegisterFields(regData.FieldId);
			}
		}

		#region Register Field Retrieves Methods
		/// <summary>
		/// Set the value of a field to the physical register.
		/// It updates the register value based on the field
		/// value and calulate the new reigster value.
		/// </summary>
		/// <param name="fieldName">Name of register field</param>
		/// <param name="data">field value data to be set</param>
		public void SetFieldValue(string fieldName, ulong data)
		{
			// Only the first field with a matching name is changed, and an unknown name changes
			// nothing without any message.
			foreach(RegisterField regField in m_regFields)
			{
				if(regField.Name.Equals(fieldName))
				{
					regField.Value = data;
					break;
				}
			}
		}

		/// <summary>
		/// Get the cooresponding field value based on field name
		/// </summary>
		/// <param name="fieldName"> field name </param>
		/// <returns> data of the bit fields </returns>
		public ulong GetFieldValue(string fieldName)
		{
			// An unknown field name gives 0, which looks the same as a field whose value is 0.
			ulong data = 0;
			foreach(RegisterField regField in m_regFields)
			{
				if(regField.Name.Equals(fieldName))
				{
					data = regField.Value;
					break;
				}
			}
			return data;
		}

		/// <summary>
		/// Get the Register Field Object based on the Filed Name
		/// </summary>
		/// <param name="fieldName"> Field Name </param>
		/// <returns> Object of RegisterField that has bit attributes information </returns>
		public RegisterField GetRegisterField(string fieldName)
		{
			RegisterField regField = null;

			foreach(RegisterField tempField in m_regFields)
			{
				if(tempField.Name.Equals(fieldName))
				{
					regField = tempField;
					break;
				}
			}
            // Returns null when no field matches, so callers must check before using the result.
            if (regField == null)
                Logger.log.Info("Could not find field: " + fieldName);
			return regField;
		}

		#endregion

		#region Read / Write Registers
       
		/// <summary>
		/// Read the HDT bit value from physical register.
        /// 
        /// Assume that target is not running and read access is valid.
        /// The register value  and register Status are updated.
		/// </summary>
		/// <returns> True= sucessful read from register cache, otherwise False</returns>
        public virtual bool ExecuteRead()
        {
            
            try
            {
                // A failed read leaves the cached value as it was, and only the warning code shows
                // that the read failed.
                m_qwRegisterValue = JTagLib.Current.HDT_Read(m_cpuMask, (byte) RegisterType,
                                                             Address, (byte) ValueSizeInBits);

            }
            catch(Exception e)
            {
                Logger.log.Error(e.Message, e);
                // The error flag is ORed in, so flags set earlier by the access checks in this
                // call are kept.
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }
            return true;
        }

        /// <summary>
        /// High level interface to read register.
        /// 
        /// Sanity checks are here
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ReadTarget()
        {
            bool retVal = false;
            // IsValidAccess resets the warning code first, so the code after this call describes
            // only this read.
            if (IsValidAccess())
            {
                if (ReadAccess())
                {
                    retVal = ExecuteRead();
                    if (retVal)
                    {
                        // Status becomes REFRESHED only after a read that succeeded, and read
                        // listeners are told only then.
                        m_regStatus = VALUE_STATUS.REFRESHED;
                        if (OnRegisterRead != null)
                        {
                            OnRegisterRead(this, new RegisterArgs(this.Value));
                        } 
                    }

                }
            }  
            return retVal;
        }

		/// <summary>
		/// Write the HDT bit value to physical register, the message 
		/// sent is 128 bits.
        /// 
        /// Assumes target is not running.
        /// 
		/// </summary>
        /// <returns> True = Successful write physical register, otherwise False </returns>
		public virtual bool ExecuteWrite()
        {
            try
            {
                JTagLib.Current.HDT_Write(m_cpuMask, (byte) RegisterType,
                                          Address, (byte) ValueSizeInBits, Value);
                // WRITTEN is set inside the try block, so a write that throws keeps the earlier
                // status, usually DIRTY.
                m_regStatus = VALUE_STATUS.WRITTEN;
            }
            catch(Exception)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write to target memory cache.
        /// 
        /// Assumes that target is not running and write is allowed.
        /// 
        /// </summary>
        /// <returns></returns>
        public bool WriteTarget()
        {
            bool retVal = false;
            // A register still in INITIAL state has never been read or set, so its all-ones value
            // is never written.
            if ((IsValidAccess()) && (WriteAccess()) && (DataState != VALUE_STATUS.INITIAL))
            {
                retVal = ExecuteWrite();
                if (retVal)
                {
                    if (OnRegisterWrite != null)
                    {
                        OnRegisterWrite(this, new RegisterArgs(this.Value));
                    }
                    
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes target is in DIRTY state.
        /// </summary>
        public bool WriteDirty()
        {
            bool retVal = true;
            // Returns true when nothing needs writing, so a caller can treat "not dirty" the same
            // as "written".
            if (DataState == VALUE_STATUS.DIRTY)
            {
                retVal = WriteTarget();
            }
            return retVal;
        }

	    public delegate void RegisterReadDelegate(Register sender, RegisterArgs e);
	    public delegate void RegisterWriteDelegate(Register sender, RegisterArgs e);

        /// <summary>
        /// Only the write event is marked NonSerialized, so read handlers are kept when the
        /// register is serialized.
        /// </summary>
        private event RegisterReadDelegate OnRegisterRead;
        [field: NonSerializedAttribute()]
        public event RegisterWriteDelegate OnRegisterWrite;

        /// <summary>
        /// Will write, then read back the register for confirmation.
        /// 
        /// Assumes target is not running, and read-write access.
        /// </summary>
        /// <returns></returns>
        public bool WriteReadTarget()
        {
            bool retVal = false;
            if (IsValidAccess())
            {
                if (WriteAccess())
                {
                    // For a write-only register the read step is skipped and the result comes from
                    // the write alone. For a read-write register the result comes from the read
                    // back.
                    retVal = ExecuteWrite();
                    if (retVal == true)
                    {
                        m_regStatus = VALUE_STATUS.WRITTEN;
                    }
                }
                if (ReadAccess())
                {
                    retVal = ExecuteRead();
                    if (retVal == true)
                    {
                        m_regStatus = VALUE_STATUS.REFRESHED;
                    }
                }
                // Write listeners also fire after a read alone, for example on a read-only
                // register, whenever either step succeeded.
                if ((m_regStatus == VALUE_STATUS.WRITTEN) || (m_regStatus == VALUE_STATUS.REFRESHED))
                {
                    if (OnRegisterWrite != null)
                    {
                        OnRegisterWrite(this, new RegisterArgs(this.Value));
                    } 
                }
            }
            return retVal;
        }
        private bool IsValidAccess()
        {
            // Clears the warnings from any earlier access. Every public read or write path calls
            // this first.
            m_warningCode = REG_WARNING_CODE.ACCESS_OK;
            if (JTagLib.Current.GetDBRdyAsserted(m_cpuMask) == false)
            {
                m_warningCode |= REG_WARNING_CODE.DBRDY_LOW;
                return false;
            }
            return true;
        }
 
        protected bool ReadAccess()
        {
            bool retVal = ((AccessRight == ACCESS_RIGHT.READONLY) ||
                           (AccessRight == ACCESS_RIGHT.READWRITE));
            if (retVal == false)
                m_warningCode |= REG_WARNING_CODE.INVALID_ACCESS_WO;
            return retVal;
        }

	    protected bool WriteAccess()
        {
            bool retVal = ((AccessRight == ACCESS_RIGHT.WRITEONLY) ||
                           (AccessRight == ACCESS_RIGHT.READWRITE));
            // Note the flag names: a failed write check sets INVALID_ACCESS_RO, and a failed read
            // check sets INVALID_ACCESS_WO.
            if (retVal == false) m_warningCode |= REG_WARNING_CODE.INVALID_ACCESS_RO;
            return retVal;
        }

		#endregion

		#region Accessor Methods
		/// <summary>
		/// Get the bits value from the internal value
		/// </summary>
		/// <param name="startBit">startBit</param>
		/// <param name="endBit">endBit</param>
		/// <returns> the bits value </returns>
		public virtual ulong GetBitsValue(int startBit,int endBit)
		{
            ulong returnValue = 0;
			// Bits are inclusive and numbered from 0. A bad range gives 0 and does not log
			// anything.
			if (startBit <= endBit && endBit < ValueSizeInBits)
			{
				ulong bitMask = ulong.MaxValue;
				// When endBit is 63 the shift count is 64, and C# masks the count to 0 for ulong.
				// The mask then stays all ones, which is why it is not inverted below.
				bitMask <<= (endBit + 1);
				if (bitMask != ulong.MaxValue)
				{
					bitMask = ~bitMask;
				}

				// Example: start 4, end 7 gives a mask of 0xF0. A Value of 0xAB then gives (0xA0
				// >> 4) = 0xA.
				ulong tmp = ulong.MaxValue;
				tmp <<= startBit;
				bitMask &= tmp;
                
				ulong tmpResult = Value & bitMask;
                returnValue = tmpResult >> startBit;
			}
            return returnValue;
		}

        public virtual ulong SetBitsValue(int startBit, int endBit, ulong bitsValue)
		{
			if (startBit <= endBit && endBit < ValueSizeInBits)
			{
				ulong bitMask = ulong.MaxValue;
				bitMask <<= startBit;

				ulong tmp = ulong.MaxValue;
				// Shifting right by 63 minus endBit keeps bits 0 through endBit. For endBit 63 the
				// shift is 0 and all bits stay set.
				tmp >>= (64 - (endBit + 1));
				bitMask &= tmp;

                ulong newValue = Value;
				tmp = bitsValue;
				tmp <<= startBit;
				// Bits of bitsValue that do not fit in the field are dropped. Example: start 4,
				// end 7 with value 0x1F writes only 0xF.
				tmp &= bitMask;

				newValue &= ~bitMask;
				newValue |= tmp;

				// This goes through the Value setter, so the register is marked DIRTY if the bits
				// changed.
				Value = newValue;
			}
			else
			{
                Logger.log.Error("Setting invalid bits on the register");
			}
			// On an invalid range the value is returned unchanged after the error is logged.
			return Value;
		}
        /// <summary>
        /// Gets/Sets value of register.
        /// 
        /// Value always represents the register state on the target.
        /// </summary>
        public virtual ulong Value
        {
            get { return m_qwRegisterValue; }
            set
            {
                // The status changes to DIRTY only when the value really differs, so setting the
                // same value keeps REFRESHED or WRITTEN.
                if (value != m_qwRegisterValue)
                {
                    m_regStatus = VALUE_STATUS.DIRTY;
                }
                m_qwRegisterValue = value;
            }

        }

        /// <summary>
		/// Get / Set the value use string
		/// </summary>
		public virtual string StrValue
		{
			get
			{
                // The width in hex digits is rounded up. Example: 24 bits gives 6 digits, and 33
                // bits gives 9.
                string strFormat = "{0:X" + ((ValueSizeInBits + 3) / 4) + "}";
				return String.Format(strFormat, m_qwRegisterValue);
			}
			set
			{
				// An empty string is ignored. A string that is not hex makes Convert throw
				// FormatException.
				if (value.Length > 0)
				{
					ulong val = Convert.ToUInt64(value, 16);
					if (val != m_qwRegisterValue)
					{
						m_qwRegisterValue = val;
						m_regStatus = VALUE_STATUS.DIRTY;
					}
				}
			}
		}

		#endregion

		#region Database Accessors
		/// <summary>
		/// Get Bits Size for the register received it 
		/// from the database.
		/// </summary>
        public int ValueSizeInBits 
		{
			get
			{
				return m_registerData.ValueSize;
			}
		}

		/// <summary>
		/// Get the Register Name, the name is from the
        /// LANLETRA token names. 
		/// </summary>
		public string Name
		{
			get
			{
				return m_registerData.Name;
			}
		}

		/// <summary>
		/// Get the Register hexdecimal ID number. 
		/// </summary>
		public string ID
		{
			get
			{
				return m_registerData.RegId;
			}
		}

		/// <summary>
		/// Get the Register Category
		/// </summary>
		public int Category
		{
			get
			{
                // This always returns 1. The database is not used here.
                return 1;
			}	
		}

		/// <summary>
		/// Get the Register Description
		/// </summary>
		public string Description
		{
			get
			{
				return m_registerData.Description;
			}
		}

		/// <summary>
		/// Get the AccessRight    
		/// </summary>
		public ACCESS_RIGHT AccessRight
		{
			get
			{
				return m_registerData.Access;
			}
		}

		/// <summary>
		/// Get the BuildPrivilege
		/// </summary>
		public BUILD_PRIVILEGE BuildPrivilege
		{
			get
			{
				return m_registerData.BuildPrivilege;
			}
		}

		/// <summary>
		/// Get the register type
		/// </summary>
		public REG_CLASS RegisterType
		{
			get
			{
				return m_registerData.RegisterType;
			}
		}

		/// <summary>
		/// Get Register Status
		/// </summary>
		public virtual VALUE_STATUS DataState
		{
			get
			{
				return m_regStatus;
			}
		}


		/// <summary>
		/// Get the JTAG Address for the register
		/// </summary>
		public UInt64 Address
		{
			get
			{
				return m_registerData.Address;
			}
		}

        public REG_DEPENDENT Dependency
        {
            get
            {
                return m_registerData.Dependency;
            }
        }
		#endregion

        #region Batch Registers

        public virtual ArrayList GetBatchElements(byte operationType)
        {
            ArrayList returnArray = new ArrayList();
            // A plain register always makes exactly one batch element, which matches
            // BatchElementCount.
            returnArray.Add(GetBatchElement(operationType));
            return returnArray;
        }

        internal BatchElement GetBatchElement(byte operationType)
        {
            BatchElement returnElement = new BatchElement()
            {
                Address = this.Address,
                AddrType = (byte)this.RegisterType,
                CPUMask = m_cpuMask,
                OpType = operationType,
                sizeInBits = (byte)this.ValueSizeInBits,
                Value = this.Value
            };
            return returnElement;
        }

        public virtual int BatchElementCount
        {
            get { return 1; }
        }

        public virtual void SetBatchElements(ArrayList be)
        {
            // Lists that do not have exactly one element are ignored and nothing is logged.
            if (be.Count == 1)
            {
                SetBatchElement((BatchElement) be[0]);
            }
        }

        protected void SetBatchElement(BatchElement be)
        {
            // Setting Value may mark the register DIRTY, so the status is set back to REFRESHED
            // right after, because the batch value came from the target.
            Value = be.Value;
            m_regStatus = VALUE_STATUS.REFRESHED;
        }
       
        #endregion

		#region REGISTER FIELD METHODS
		private void SetRegisterFields(int fieldId)
		{
			m_regFields = new ArrayList();
			m_privilegeFields = new ArrayList();
			StringBuilder strQuery  = new StringBuilder();			
			// The fields are ordered by StartBit, so the field lists run from low bits to high
			// bits.
			strQuery.AppendFormat("SELECT * FROM FieldRec WHERE FieldId = {0} ORDER BY StartBit", fieldId);
			DataStore data = DataStore.CreateFromSQL(strQuery.ToString(), "FieldRec");

			if(data.RegField != null)
			{
				foreach(FieldRec rec in data.RegField)
				{
					RegisterField regField = new RegisterField(rec, this);
					m_regFields.Add(regField);
					// Every field goes into RegisterFields. Only fields allowed by the build
					// privilege also go into DisplayableFields.
					if(regField.BuildPrivilege <= Build.ACCESS_PRIVILEGE)
						m_privilegeFields.Add(regField);
				}
			}
		}

		/// <summary>
		/// Getter of the register field's list.
		/// </summary>
		public ArrayList RegisterFields
		{
			get { return m_regFields; }
		}

		/// <summary>
		/// Getter of the register field's list.
		/// </summary>
		public ArrayList DisplayableFields
		{
			get { return m_privilegeFields; }
		} 

		/// <summary>
		/// Add a register field ArrayList to the existing reigster list.
		/// </summary>
		/// <param name="fields">ArrayList of RegisterField items</param>
		public void AddRegFields(ArrayList fields)
		{
			// Every item must be a FieldRec, or the cast in the loop throws InvalidCastException.
			foreach(FieldRec rec in fields)
			{
				AddRegField(rec);
			}
		}

		/// <summary>
		/// Add a register field based on the FieldRec
		/// </summary>
		/// <param name="fieldRec">Register field record from DB</param>
		private void AddRegField(FieldRec fieldRec)
		{
			bool found = false;
			// Names already in the list are skipped, so the first definition of a field is kept.
			foreach(RegisterField regItem in m_regFields)
			{
				if(regItem.Name.Equals(fieldRec.Name))
				{
					// the register field existed in the list already
					found = true;
					break;
				}
			}

			if(!found)
			{
				// add new register field item to the list
				RegisterField newField = new RegisterField(fieldRec, this);
				m_regFields.Add(newField);
				if(newField.BuildPrivilege <= Build.ACCESS_PRIVILEGE)
					m_privilegeFields.Add(newField);
			}			
		}

		#endregion

		#region ErrorReporting
        public REG_WARNING_CODE WarningCode
        {
            get { return m_warningCode; }
        }
 
		#endregion 
        /// <summary>
        /// Later reads, writes and batch elements go to the CPUs in the new mask. Cached values are
        /// not cleared.
        /// </summary>
        public void ChangeCpuMask(ulong newCpuMask )
        {
            m_cpuMask = newCpuMask;
        }

        // factory function
	    internal static Register Create(RegisterData registerData, ulong mask, RegisterList regList)
        {
            Register newReg = null;
            // APIC types get their own subclasses. All other types, including PCI and compound,
            // come back as a plain Register from this method.
            switch (registerData.RegisterType)
            {
                case REG_CLASS.APIC_LOCAL:
                    newReg = new LocalAPICRegister(registerData, regList, mask);
                    break;
                case REG_CLASS.APIC_IO:
                    newReg = new IOAPICRegister(registerData, mask);
                    break;
                default:
                    newReg = new Register(registerData, mask);
                    break;
            }
	        return newReg;
        }

        public static bool SetBits(Register register, ulong bits)
        {
            bool status=false;
            if (register != null)
            {
                // The result of the read is not checked. If it fails, the old cached value is used
                // for the test below.
                register.ReadTarget();
                // If all requested bits are already set, nothing is written and the method returns
                // true.
                if ((register.Value & bits) == bits)
                    status=true;
                else
                {
                    // This is a read, then OR, then write, so the other bits keep the value just
                    // read.
                    register.Value = register.Value | bits;
                    status= register.WriteReadTarget();
                }
            }
            else
            {
                Console.WriteLine("Attempting to write to an invalid Register");
            }
            return status;
        }

        public virtual string GetPerlCodeRefresh()
        {
            string perlcode="";
            if (ReadAccess())
            {
                perlcode += "# Begin reading " + Name + Environment.NewLine;
                // Spaces are removed from the name so it can be used as a Perl variable name.
                perlcode += "$" + Name.Replace(" ", "") +
                    "_hi=0; $" + Name.Replace(" ", "") + "_lo=0; $retStatus=0;" +
                    Environment.NewLine;
                // The 64-bit address is split into two 32-bit halves for the 32-bit Perl calls.
                // Example: 0x1_C0010015 gives hi 0x1 and lo 0xC0010015.
                ulong hi = Address >> 32;
                ulong lo = Address & 0xFFFFFFFF;
                object[] args = new object[] { hi, lo, ValueSizeInBits, Name.Replace(" ", ""), Name.Replace(" ", "") };

                // Only GPR, SRB and MSR types produce a command. Any other type gets only the
                // begin and end comments.
                if (RegisterType == REG_CLASS.GPR)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::read_gpr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" +
                        Environment.NewLine, args);
                }
                else if (RegisterType == REG_CLASS.SRB)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::read_sr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" +
                        Environment.NewLine, args);
                }
                else if (RegisterType == REG_CLASS.MSR)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" +
                        Environment.NewLine, args);
                }
                perlcode += "# End reading " + Name + Environment.NewLine;
            }
            return perlcode;
        }

        public virtual string GetPerlCodeWrite(string hexString)
        {
            string perlcode = ""; 
            // The hex string is padded to 16 digits before the split. It must have 16 digits or
            // fewer, or the split below drops the extra ones.
            hexString = hexString.PadLeft(16, '0');
            if (WriteAccess())
            {
                perlcode += "# Begin writing " + Name + Environment.NewLine;
                ulong hi = Address >> 32;
                ulong lo = Address & 0xFFFFFFFF;
                // The first 8 hex digits are the high dword and the last 8 are the low dword.
                // Example: "1234" gives inhi 0 and inlo 0x1234.
                ulong inhi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong inlo = Convert.ToUInt64(hexString.Substring(8, 8), 16);
                perlcode += "$retStatus=0;" + Environment.NewLine;
                object[] args = new object[] { hi, lo, ValueSizeInBits, inhi, inlo };
                if (RegisterType == REG_CLASS.GPR)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::write_gpr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                        Environment.NewLine, args);
                }
                else if (RegisterType == REG_CLASS.SRB)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::write_sr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                        Environment.NewLine, args);
                }
                else if (RegisterType == REG_CLASS.MSR)
                {
                    perlcode += String.Format(
                        "$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                        Environment.NewLine, args);
                }
                perlcode += "# End writing " + Name + Environment.NewLine;
            }
            return perlcode;
        } 
	}
}
