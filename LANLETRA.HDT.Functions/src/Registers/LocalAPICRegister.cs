/*
 * Reads and writes a local APIC register in physical memory at an address built from the APIC Base
 * register's cached value plus this register's own Address offset. Before each access, the
 * register with ID "2000000001C" is set to zero and written to the target. ExecuteRead and
 * ExecuteWrite do both steps through JTagLib, and the two Perl methods emit script lines that
 * repeat them in the same order.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Utilities;

namespace LANLETRA.HDT.Functions.Registers
{
	#region LocalAPICRegister class

	/// <summary>
	/// A local APIC register, accessed at its offset from the APIC base address
	/// taken from the APIC Base MSR.
	/// </summary>
	[Serializable]
	public class LocalAPICRegister : Register
	{
		/// <summary>
		/// Both helper registers are resolved once, in the constructor, from the supplied list. If
		/// RegByID finds no match, the field stays null, and ExecuteRead and ExecuteWrite then
		/// return false without touching hardware.
		/// </summary>
		private Register m_physAddr = null;
		// MSR 0000_001B
		private Register m_apicBase = null;


		/// <summary>
		/// Local APIC register constructor.
		/// </summary>
		/// <param name="regData"></param>
		/// <param name="regList"></param>
		/// <param name="cpuMask"></param>
		public LocalAPICRegister(RegisterData regData, RegisterList regList,  
			ulong cpuMask) : base(regData, cpuMask)
		{
			m_physAddr = regList.RegByID("2000000001C");
			m_apicBase = regList.RegByID("3000000001B");		
		}
		/// <summary>
		/// Executes the actual read operation.
		/// </summary>
		/// <returns></returns>
		public override bool ExecuteRead()
		{
			if (m_physAddr != null && m_apicBase != null)
			{
				m_physAddr.Value =0;
				m_physAddr.WriteTarget();

				// Masking with 0xFFFFF000 keeps bits 12 to 31 of the APIC Base value and clears
				// the rest, including bits above 31. Example: 0xFEE00900 gives 0xFEE00000, and
				// with Address 0x20 the read goes to 0xFEE00020. m_apicBase is not re-read here,
				// so its Value must already be current.
				ulong lAPICAddress = 0xFFFFF000 & m_apicBase.Value;
				ulong address = lAPICAddress + base.Address;
				ulong cpuMask = m_cpuMask;
				try
				{
					Value = JTagLib.Current.HDT_Read(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , address, (byte)ValueSizeInBits);
				}
				catch(Exception)
				{
					// The exception is swallowed, and the failure shows only as ACCESS_ERROR in
					// m_warningCode and a false return. Value keeps its previous content.
					m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
					return false;
				}
				return true;
			}
			return false;	
		}
		/// <summary>
		/// Executes the actual write operation.
		/// </summary>
		/// <returns></returns>
		public override bool ExecuteWrite()
		{
			if (m_physAddr != null && m_apicBase!=null)
			{
				m_physAddr.Value = 0;
				m_physAddr.WriteTarget();

				ulong lAPICAddress = 0xFFFFF000 & m_apicBase.Value;
				ulong address = lAPICAddress + base.Address;
				ulong cpuMask = m_cpuMask;

				try
				{
					JTagLib.Current.HDT_Write(cpuMask, ErrorUtils.HDTAccessType.AccessTypePhysical , address, (byte)ValueSizeInBits, Value);
				}
				catch(Exception)
				{
					m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gets the Perl code to refresh this register.
		/// </summary>
		/// <returns></returns>
		public override string GetPerlCodeRefresh()
		{
			string perlCode = "";

			if(ReadAccess())
			{
				perlCode += "# Begin writing " + m_physAddr.Name + Environment.NewLine;
				// The helper register's 64-bit Address is split into two 32-bit halves for
				// write_msr32. For example, 0x0000000100000020 becomes hi 0x00000001 and lo
				// 0x00000020. Its data halves are written as literal zeros, as in ExecuteRead.
				ulong hi = (ulong)m_physAddr.Address >> 32;
				ulong lo = (ulong)m_physAddr.Address & 0xFFFFFFFF;
		
				perlCode += "$retStatus=0;" + Environment.NewLine;
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine,
					hi, lo, m_physAddr.ValueSizeInBits, 0, 0 );
				perlCode += "# End writing " + m_physAddr.Name + Environment.NewLine;

				perlCode += "# Begin reading " + Name + Environment.NewLine;
				// The address is computed from m_apicBase.Value when the script is generated and
				// is embedded as constants. The script does not follow later APIC Base changes.
				ulong lAPICAddress = 0xFFFFF000 & m_apicBase.Value;
				ulong address = lAPICAddress + base.Address;		
				hi = (ulong)address >> 32;
				lo = (ulong)address & 0xFFFFFFFF;
		
				perlCode += "$val_hi=0; $val_lo=0; $retStatus=0;" + Environment.NewLine;
				perlCode += String.Format("$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}, \\${4};" + Environment.NewLine, hi, lo, ValueSizeInBits, "val_hi", "val_lo");
				perlCode += "# End reading " + Name + Environment.NewLine;
			}

			return perlCode;
		}
		/// <summary>
		/// Gets the Perl code to write this register.
		/// </summary>
		/// <returns></returns>
		public override string GetPerlCodeWrite(string hexString)
		{
			string perlCode = "";
			// Padding to 16 digits makes the first eight the high dword and the last eight the low
			// dword; for example, "1F" yields hi 0 and lo 0x1F. Non-hex characters make
			// Convert.ToUInt64 throw.
			hexString = hexString.PadLeft(16, '0');

			if(WriteAccess())
			{
				perlCode += "# Begin writing " + m_physAddr.Name + Environment.NewLine;
				ulong address = m_physAddr.Address;
			
				ulong msrAddressHi = (ulong)(address >> 32);
				ulong msrAddressLo = (ulong)(address & 0xFFFFFFFF);

				perlCode += "$retStatus=0;" + Environment.NewLine;
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine,
					msrAddressHi, msrAddressLo, m_physAddr.ValueSizeInBits, 0, 0);

				perlCode += "# End writing " + m_physAddr.Name + Environment.NewLine;


				perlCode += "# Begin writing " + Name + Environment.NewLine;

				ulong lAPICAddress = 0xFFFFF000 & m_apicBase.Value;
				address = lAPICAddress + base.Address;

			
				msrAddressHi = (ulong)address >> 32;
				msrAddressLo = (ulong)address & 0xFFFFFFFF;

				UInt64 hi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
				UInt64 lo = Convert.ToUInt64(hexString.Substring(8, 8), 16);

				perlCode += "$retStatus=0;" + Environment.NewLine;
				perlCode += String.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine,
					msrAddressHi, msrAddressLo, ValueSizeInBits, hi, lo);

				perlCode += "# End writing " + Name + Environment.NewLine;
			}

			return perlCode;
		}
	}
	#endregion
}
