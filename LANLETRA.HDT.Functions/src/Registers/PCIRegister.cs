using System;
using System.Collections;
using System.Text;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// PCI registers need special treatments and different read/write access methods.
	/// </summary>
	[Serializable()]
	public class PCIRegister : Register
	{
		#region Class Fields
		/// <summary>
		/// This keeps the PCI-typed data next to the base class's m_registerData. Both point to the
		/// same object.
		/// </summary>
		private PCIRegisterData m_RegisterData;
		private int m_BusNumber;
		private int m_DeviceNumber ;
		private int m_FunctionNumber; 
		#endregion

		#region Constructors
		/// <summary>
		/// Create a new PCI Register.
		/// ie. GPROFFSET-o3
		/// </summary>
		/// <param name="regData"> DB Register Data </param>
		public PCIRegister(PCIRegisterData regData, ulong cpuMask)
            :base(regData, cpuMask)
		{
			m_RegisterData = regData;
		}

		/// <summary>
		/// Create a new PCI Register.
		/// ie. GPROFFSET-o3
		/// </summary>
		/// <param name="regData">DB Register Data</param>
		/// <param name="busNumber">bus number that PCI register associated</param>
		/// <param name="deviceNumber">device number that PCI register associated</param>
		/// <param name="functionNumber"> function number that PCI register associated</param>
		public PCIRegister(PCIRegisterData regData, ulong cpuMask, int busNumber, int deviceNumber, int functionNumber)
            : base(regData, cpuMask)
		{
			m_RegisterData = regData;
			// m_CpuMask is static, so this changes the mask for every PCIRegister instance.
			m_CpuMask = cpuMask;
			m_BusNumber = busNumber;
			m_DeviceNumber = deviceNumber;
			m_FunctionNumber = functionNumber;
		}

        /// <summary>
        /// Create a new PCI Register.
        /// ie. GPROFFSET-o3
        /// </summary>
        /// <param name="regData">DB Register Data</param>
        /// <param name="busNumber">bus number that PCI register associated</param>
        /// <param name="deviceNumber">device number that PCI register associated</param>
        /// <param name="functionNumber"> function number that PCI register associated</param>
        /// <param name="revKey">Revision number of CPU to determine what registes are valid</param>
        public PCIRegister(PCIRegisterData regData, ulong cpuMask, int busNumber, int deviceNumber, int functionNumber, int revKey)
            : base(regData, cpuMask)
        {
            m_RegisterData = regData;
            m_CpuMask = cpuMask;
            m_BusNumber = busNumber;
            m_DeviceNumber = deviceNumber;
            m_FunctionNumber = functionNumber;

            // Replaces the fields loaded by the base constructor with the subfields that are valid
            // for revKey.
            SetRegisterFields(regData.m_pciRegID, revKey);
        }

        /// <summary>
        /// Overloaded SetRegisterFields with cpu rev support for sub fields
        /// </summary>
        /// <param name="regID">The register id supplied to get the appropriate sub fields off it</param>
        /// <param name="revKey">The revKey used to prepare the db query</param>
        public void SetRegisterFields(int regID, int revKey)
        {
            m_regFields = new ArrayList();
            m_privilegeFields = new ArrayList();
            StringBuilder strQuery = new StringBuilder();
            // Both ends of the CPU range are inclusive: CPURev_low <= revKey <= cpurev_high.
            strQuery.AppendFormat("select * from PCISubFields where SubFieldId in (select distinct Subfield from PCIRegistersToSubfields where Register={0}) and {1} >= CPURev_low and  {1}<=cpurev_high order by StartBit",
                                  regID, revKey);
            DataStore data = DataStore.CreateFromSQL(strQuery.ToString(),
                                                     "PCIRegisterFieldRec");

            if (data.PCIFieldRec != null)
            {
                foreach (PCIRegisterFieldRec rec in data.PCIFieldRec)
                {
                    // The subfield name and id are copied onto the record before RegisterField is
                    // built, so lookup by name uses subfield names.
                    rec.Name = rec.SubFieldName; //Override the name to be the subfield name
                    rec.FieldId = rec.SubFieldId; //Override the field id to be the subfield id
                    RegisterField regField = new RegisterField(rec, this);
                    m_regFields.Add(regField);
                    if (regField.BuildPrivilege <= Build.ACCESS_PRIVILEGE)
                        m_privilegeFields.Add(regField);
                }
            }
        }
        #endregion

		/// <summary>
		/// This static field hides the instance mask from the base class. PCI accesses here use
		/// this shared value and not the mask given to the constructor.
		/// </summary>
		public static UInt64 m_CpuMask = 1;

		public override string GetPerlCodeWrite(string hexString)
		{
			string perlcode="";
			hexString=hexString.PadLeft(16,'0');
			if(WriteAccess())
			{
				perlcode+="# Begin writing "+Name + Environment.NewLine;
				UInt64 hi=0x80000000;
				// The layout is as shown in ExecuteWrite. Example: bus 0, device 0x18, function 3
				// gives 0x8000C300 before Address is ORed in.
				hi |= ((UInt64)m_BusNumber << 16);
				hi |= ((UInt64)m_DeviceNumber << 11);
				hi|= ((UInt64)m_FunctionNumber << 8);
				// This keeps bits 31 to 8 and bits 1 to 0, so bits 7 to 2 are left for Address to
				// fill.
				hi&=0x00000000FFFFFF03;
				hi|=Address;
				UInt64 inhi=Convert.ToUInt64(hexString.Substring(0,8),16);
				UInt64 inlo = Convert.ToUInt64(hexString.Substring(8,8),16);
				perlcode+="$retStatus=0;"+Environment.NewLine;
				object[] args = new object[]{0,0,32,0x0,hi};
				// The config address is written to port 0xCF8 first. The data access on 0xCFC
				// below depends on that address being in place.
				perlcode+=String.Format("$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};"+Environment.NewLine,args);
				args = new object[]{0xCFC + Address % 4,0,ValueSizeInBits,inhi,inlo};
				perlcode+=String.Format("$retStatus = hdtPerl::write_io32 0x0, 0x{0:X}, {2}, 0x{3:x8}, 0x{4:x8};"+Environment.NewLine, args);
				perlcode+="# End writing " + Name + Environment.NewLine;
			}
			return perlcode;
		}

		public override string GetPerlCodeRefresh()
		{
			string perlcode="";
			if(ReadAccess())
			{
				perlcode+="# Begin reading " + Name + Environment.NewLine;
				UInt64 hi=0x80000000;
				hi |= ((UInt64)m_BusNumber << 16);
				hi |= ((UInt64)m_DeviceNumber << 11);
				hi|= ((UInt64)m_FunctionNumber << 8);
				hi&=0x00000000FFFFFF03;
				hi|=Address;
				// lo is not used in the script that is generated.
				UInt64 lo = Value;
				perlcode+="$"+Name.Replace(" ","")+"_hi=0; $"+Name.Replace(" ","")+"_lo=0; $retStatus=0;"+Environment.NewLine;
				object[] args = new object[]{0,0,32,0x0,hi};
				perlcode+=String.Format("$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};"+Environment.NewLine,args);
				args = new object[]{0,0,ValueSizeInBits,Name.Replace(" ","")+"_hi",Name.Replace(" ","")+"_lo"};
				// The {3:x8} and {4:x8} format is applied to strings, which are not affected by
				// it, so only the Perl variable names are inserted.
				perlcode+=String.Format("$retStatus = hdtPerl::read_io32 0x0, 0xCFC, {2}, \\${3:x8}, \\${4:x8};"+Environment.NewLine, args);
				perlcode+="# End reading " + Name + Environment.NewLine;
			}
			return perlcode;
		}

        public override bool ExecuteRead()
        {
            try
            {
                UInt64 data;   // register return data

                ulong address = 0x80000000;
                address |= (((UInt64) m_BusNumber) << 16);
                address |= (((UInt64) m_DeviceNumber) << 11);
                address |= (((UInt64) m_FunctionNumber) << 8);
                address &= 0x00000000FFFFFF03;
                address |= Address;
                string dataValue = "";

                // The address is written to 0xD08 before the read from 0xD0C, because that read
                // returns data for the address last written.
                JTagLib.Current.HDT_Write(m_CpuMask, (byte)REG_CLASS.SRB, 0xD08, 32, address);   // write address to register

                data = JTagLib.Current.HDT_Read(m_CpuMask, (byte)REG_CLASS.SRB, 0xD0C, 32);      // read data from register

                // The read is cut down to its low 32 bits in a signed int. The masking for smaller
                // sizes below removes any sign extension.
                int dwData = (int)data;

                // Example: an 8-bit register at Address 0x41 gives an offset of 1, so the data is
                // shifted right by 8 before the mask.
                int i_byteOffset = (int)Address % 32;

                // 32 Bits registers
                if (ValueSizeInBits == 32)
                {
                    // ToString on a negative int still gives 8 hex digits, so 32-bit values pass
                    // through without loss.
                    dataValue = dwData.ToString("X");
                }

                // 24 Bits registers
                if (ValueSizeInBits == 24)
                {
                    if (i_byteOffset == 0)
                    {
                        dwData = dwData & 0xFFFFFF;
                    }
                    else
                    {
                        dwData >>= (i_byteOffset * 8);
                        dwData = dwData & 0xFFFFFF;
                    }
                    dataValue = dwData.ToString("X");
                }

                // 16 Bits registers
                if (ValueSizeInBits == 16)
                {
                    if (i_byteOffset == 0)
                    {
                        dwData = dwData & 0xFFFF;
                    }
                    else
                    {
                        dwData >>= (i_byteOffset * 8);
                        dwData = dwData & 0xFFFF;
                    }
                    dataValue = dwData.ToString("X");
                }

                // 8 Bits registers
                if (ValueSizeInBits == 8)
                {
                    if (i_byteOffset == 0)
                    {
                        dwData = dwData & 0xFF;
                    }
                    else
                    {
                        dwData >>= (i_byteOffset * 8);
                        dwData = dwData & 0xFF;
                    }
                    dataValue = dwData.ToString("X");
                }

                // This goes through the Value setter, so a changed value marks the register DIRTY.
                // ReadTarget then changes the status to REFRESHED.
                Value = Convert.ToUInt64(dataValue,16);
            }
            catch(Exception)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }
            return true;
        }

        public override bool ExecuteWrite()
        {
            try
            {
                // A read-only PCI register makes this return true with nothing written.
                if (m_RegisterData.Access != ACCESS_RIGHT.READONLY)
                {
                    // First compute the configuration the address
                    // =========================================================
                    // BIT VALUE
                    // =========================================================
                    // 31    Config Enable
                    // 30-24 Reserved
                    // 23-16 Bus Number		(Select a system)
                    // 15-11 Device Number
                    // 10-08 Function Number
                    //  07-02 Register Number
                    // 01-00 '00'
                    UInt64 address = 0x80000000;
                    address |= (((UInt64) m_BusNumber) << 16);
                    address |= (((UInt64) m_DeviceNumber) << 11);
                    address |= (((UInt64) m_FunctionNumber) << 8);
                    address &= 0x00000000FFFFFF03;
                    address |= Address;

                    // The address write to 0xD08 must come before the data write to 0xD0C, so the
                    // data goes to the right register.
                    JTagLib.Current.HDT_Write(m_CpuMask, (byte) REG_CLASS.SRB,
                                            0xD08, 32, address); // write address to register
                    UInt64 writeData = Value;
                    int byteShift = (int)(Address % 4) * 8;
                    if (ValueSizeInBits < 32)
                    {
                        UInt64 mask = ((1UL << ValueSizeInBits) - 1) << byteShift;
                        UInt64 current = JTagLib.Current.HDT_Read(m_CpuMask, (byte)REG_CLASS.SRB, 0xD0C, 32);
                        writeData = (current & ~mask & 0xFFFFFFFF) | ((Value << byteShift) & mask);
                    }
                    JTagLib.Current.HDT_Write(m_CpuMask, (byte) REG_CLASS.SRB,
                                              0xD0C, 32, writeData); // write value to register
                }
            }
            catch (Exception)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }
            return true;
        }
    }
}
