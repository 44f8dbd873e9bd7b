using System;
using System.Xml.Serialization;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.PCIDevices
{
	/// <summary>
	/// A single cell (register) in a PCI Register List.
	/// </summary>
	/// 

	[ Serializable() ]
	public class PCICell : ITargetValue
	{
		/// <summary>
		/// Each cell stands for one 32-bit configuration dword, so OffSet is always four times the
		/// cell counter.
		/// </summary>
		private ulong m_offSet;
		private VALUE_STATUS m_valueStatus;
		private int m_busNumber;
		private int m_deviceNumber;
		private int m_functionNumber;
		private ulong m_cpuMask;
		private int m_counter;
		private int m_displaySize;
		private int m_step;
		private ulong m_value;

		[NonSerialized]
		PCIDeviceFactory m_objPCIDeviceFactory = new PCIDeviceFactory ();

		/// <summary>
		/// displaySize is taken as a bit count; step is the same width in bytes, e.g. 32 gives 4.
		/// </summary>
		public PCICell(int counter, ulong cpuMask, int busNumber, 
			           int deviceNumber, int functionNumber, int displaySize )
		{
			m_displaySize = displaySize;
			m_step = m_displaySize / 8; 
			m_counter = counter;
			// Counter 3 gives offset 0x0C, the fourth dword of the configuration space.
			m_offSet = (ulong)m_counter * 4;
			m_cpuMask = cpuMask;
			m_busNumber = busNumber;
			m_deviceNumber = deviceNumber;
			m_functionNumber = functionNumber;
			// A new cell starts as REFRESHED although its value is still zero until ReadTarget
			// runs.
			m_valueStatus = VALUE_STATUS.REFRESHED;
		}

		#region ITargetValue Members

        /// <summary>
        /// Write register to target.
        /// </summary>
        /// <returns>Boolean.</returns>
		public bool WriteTarget()
		{
			try
			{
				/* Pack addr into config int. */
				ulong addr = 0x80000000;
				addr |= (ulong)m_busNumber << 16;
				addr |= (ulong)m_deviceNumber << 11;
				addr |= (ulong)m_functionNumber << 8;
				// The mask clears bits 2-7 before the offset is ORed in, so only the offset
				// chooses the dword.
				addr &= 0xFFFFFF03;
				addr |= m_offSet;

				/* Set config address. */
				JTagLib.Current.HDT_Write( 1, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, addr );

				/* Write the data. */
				JTagLib.Current.HDT_Write( 1, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32, m_value );
				// The status is set only if both writes return without throwing.
				m_valueStatus = VALUE_STATUS.WRITTEN;
			}
			catch( Exception ex )
			{
				// Failures are logged and reported as false; the status keeps its earlier value.
				Logger.log.Error(ex.Message.ToString());
				return false;
			}
			return true;
		}

        /// <summary>
        ///  Read register from target.
        /// </summary>
        /// <returns>Boolean.</returns>
		public bool ReadTarget()
		{
			
			try
			{
				ulong newValue = 0;
				// Reads through the factory's BusScan, which checks the debug-ready state for
				// m_cpuMask first.
				if( !m_objPCIDeviceFactory.BusScan( m_cpuMask, m_busNumber, m_deviceNumber, m_functionNumber,
					true,m_offSet, ref newValue) )
				{
					return false;
				}
				// If BusScan returns false without throwing, m_value and the status keep
				// their earlier values.
				m_value = newValue;
				m_valueStatus = VALUE_STATUS.REFRESHED;
			}
			catch( Exception ex )
			{
				Logger.log.Error(ex.Message.ToString());
				return false;
			}
			return true;
		}

        /// <summary>
        /// Execute Write/Read Operation.
        /// </summary>
        /// <returns>Boolean.</returns>
		public bool ExecuteWriteRead()
		{
			// Both results are ignored, so this always returns true.
			WriteTarget();
			ReadTarget();

			return true;
		}

        /// <summary>
        /// OffSet property.
        /// </summary>
		public ulong OffSet
		{
			get
			{
				return m_offSet;
			}
		}

        /// <summary>
        /// DataState property.
        /// </summary>
		public VALUE_STATUS DataState
		{
			set
			{
				m_valueStatus = value;
			}
			get
			{
				return m_valueStatus;
			}
		}

        /// <summary>
        /// Value property.
        /// </summary>
		public ulong Value
		{
			set
			{
				m_value = value;
			}
			get
			{
				return m_value;
			}
		}

        /// <summary>
        /// Warning property.
        /// </summary>
		public REG_WARNING_CODE WarningCode
		{
			get
			{
				return REG_WARNING_CODE.ACCESS_OK;
			}
		}
        /// <summary>
        /// Name property.
        /// </summary>
        public string Name
        {
            
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Write/Read target.
        /// </summary>
        /// <returns>Boolean.</returns>
        public bool WriteReadTarget()
        {
            return false;
        }

        /// <summary>
        /// StrValue property.
        /// </summary>
		public string StrValue
        {
            get
            {
                // Casting to long keeps the bit pattern; Convert.ToString with base 16 gives
                // lower-case digits with no padding.
                return Convert.ToString((long)m_value, 16);
            }
            set
            {
                // Throws FormatException or OverflowException for text that is not hex or is
                // longer than 16 digits.
                m_value = Convert.ToUInt64(value, 16);
            }
        }

        /// <summary>
        /// ValueSizeInBits property.
        /// </summary>
		public int ValueSizeInBits
		{
			get
			{
				return 32;
			}
		}

        /// <summary>
        /// AccessRight property.
        /// </summary>
		public ACCESS_RIGHT AccessRight
		{
			get
			{
				return ACCESS_RIGHT.READWRITE;
			}
		}

		public string HexByteAt(int offset)
		{
			// offset counts bytes from the least significant end; 0 gives bits 0-7, 3 gives bits
			// 24-31.
			ulong mask = m_value >> (offset * 8);
			mask &= 0xFF;
			return string.Format(@"{0:X2}",mask);
		}


		#endregion

	} // class 

} //namespace
