using System;
using System.Collections;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Utilities;

namespace LANLETRA.HDT.Functions.Registers
{
	#region IOAPICRegister class

	/// <summary>
	/// The IO APIC registers are indirectly addressed at MMIO address FEC00000_01
	/// With IORegSel pointing to address 0x10-0x3f is actual redirection register and
	/// 0 and 1 to APIC_ID and Version respectively.
	/// 
	/// </summary>
	[Serializable]
	public class IOAPICRegister : Register
	{
		/// <summary>
		/// The data window lies 0x10 above the select address.
		/// </summary>
		private const ulong AddOffset = 0x10;
		ulong m_ioRegSel;

		public ulong IORegSel
		{
			get {return m_ioRegSel;}
			set	{m_ioRegSel = value;}
		}
		public IOAPICRegister(RegisterData regData, ulong cpuMask) :base(regData, cpuMask)
		{
			Init();
		}
		void Init()
		{
			System.Collections.ArrayList fields = new System.Collections.ArrayList();
			// Bit ranges are inclusive; bits 17-55 are reserved and have no field. Delivery Status
			// and Remote IRR carry a different first argument from the other fields.
			fields.Add(new FieldRec(0, "Interrupt Vector", 0,  7, 30));
			fields.Add(new FieldRec(0, "Delivery Mode", 8,  10, 30));
			fields.Add(new FieldRec(0, "Destination Mode", 11,  11, 30));
			fields.Add(new FieldRec(1, "Delivery Status", 12,  12, 30));
			fields.Add(new FieldRec(0, "Interupt Input Pin Polarity", 13,  13, 30));
			fields.Add(new FieldRec(1, "Remote IRR", 14,  14, 30));
			fields.Add(new FieldRec(0, "Trigger Mode", 15,  15, 30));
			fields.Add(new FieldRec(0, "Interupt Mask", 16, 16, 30));
			fields.Add(new FieldRec(0, "Destination Field", 56, 63, 30));

			AddRegFields(fields);
		}
		/// <summary>
		/// Executes the actual read operation.
		/// </summary>
		/// <returns></returns>
		public override bool ExecuteRead()
		{
			// Access is indirect: the register index (Address) is first written to the select
			// address, then the data is moved through select + 0x10. Both steps must stay in this
			// order and must not be split by another access.
			ulong regAddr = m_ioRegSel + AddOffset;
			
			try
			{
				// Writing the offset value to APIC base + 0x0
				ulong cpuMask = m_cpuMask;
				// Access width is fixed at 32 bits regardless of the register size.
				JTagLib.Current.HDT_Write(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , m_ioRegSel, 32, Address);

				Value = JTagLib.Current.HDT_Read(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , regAddr, 32);
			}
			catch(Exception)
			{
				m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Executes the actual write operation.
		/// </summary>
		/// <returns></returns>
		public override bool ExecuteWrite()
		{
			ulong regAddr = m_ioRegSel + AddOffset;

			try
			{
				// Writing the offset value to APIC base + 0x0
				ulong cpuMask = m_cpuMask;
				JTagLib.Current.HDT_Write(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , m_ioRegSel, 32, Address);
				JTagLib.Current.HDT_Write(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , regAddr, 32, Value);
			}
			catch(Exception)
			{
				m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
				return false;
			}
			return true;
		}
		///<summary>
		///Gets the Perl code to refresh this register.
		///</summary>
		///<returns></returns>
		public override string GetPerlCodeRefresh()
		{
			string perlCode = "";

			if(ReadAccess())
			{
				perlCode += "# Begin reading " + Name + Environment.NewLine;
				ulong regAddr = (ulong)m_ioRegSel + AddOffset;
			
				// These two values are not used in the emitted script.
				ulong origVal_hi = (ulong)Value;
				ulong origVal_lo = (ulong)Value;
		
				perlCode += "$val_hi=0; $val_lo=0; $retStatus=0;" + Environment.NewLine;
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, 0, m_ioRegSel, 32, 0, Address);
				perlCode += String.Format("$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}, \\${4};" + Environment.NewLine, 0, regAddr, 32,  "val_hi", "val_lo");

				perlCode += "# End reading " + Name + Environment.NewLine;
			}

			return perlCode;
		}
		///<summary>
		///Gets the Perl code to write this register.
		///</summary>
		///<returns></returns>
		public override string GetPerlCodeWrite(string hexString)
		{
			string perlCode = "";
			// Padding to 16 digits keeps both Substring calls in range; values longer than 16
			// digits are not trimmed.
			hexString = hexString.PadLeft(16, '0');

			if(WriteAccess())
			{
				perlCode += "# Begin writing " + Name + Environment.NewLine;
				ulong regAddr = (ulong)m_ioRegSel + AddOffset;
			
				ulong hi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
				ulong lo = Convert.ToUInt64(hexString.Substring(8, 8), 16);

				perlCode += "$retStatus=0;" + Environment.NewLine;
				// The index goes to the select address before the data is written, as in
				// ExecuteWrite.
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, 0, m_ioRegSel, 32, 0, Address);
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, 0, regAddr, 32,  hi,  lo);
				perlCode += "# End writing " + Name + Environment.NewLine;
			}

			return perlCode;
		}
	}
	#endregion
}
