using System;
using System.Collections;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Functions.IOApicDevices
{
	/// <summary>
	/// Finds I/O APICs through the debug probe and reports each one both through DeviceFoundEvent
	/// and in the shared static list.
	/// </summary>
	public class IOApicDeviceFactory
	{
		private PCIDeviceFactory m_pciDeviceFactory;		
		public event DeviceFoundEventHandler DeviceFoundEvent;
		/// <summary>
		/// Static and replaced by every constructor call, so a new factory drops devices found by
		/// earlier instances.
		/// </summary>
		static ArrayList m_ioApicDeviceList = null;

		public static ArrayList IOApicDeviceList
		{
			get { return m_ioApicDeviceList; }
		}

		
		public IOApicDeviceFactory()
		{
			m_pciDeviceFactory = new PCIDeviceFactory();
			m_ioApicDeviceList = new ArrayList();
		}

		public void GetLegacyIOApic()
		{
		
			try
			{
                // Select a register and check that its value cannot be changed

				//init data
				byte[] indata;
				byte[] outdata = new byte[4];
				int value;

				// value to be written
				indata = new byte[] {1};

				//Write the INDEX REGISTER
				JTagLib.Current.HDT_WriteBlock(
					1,
					JTagLibWrapper.ADDRTYPE_MEM,
					0xFECFF000,
					1,
					indata);

				//read the DATA REGISTER
				JTagLib.Current.HDT_ReadBlock(
					1,
					JTagLibWrapper.ADDRTYPE_MEM,
					0xFECFF010,
					4,
					outdata);

				// Keeps the low byte before the write so the read-back can be compared with it.
				value = outdata[0];

				//negate the value
				outdata[0] = (byte) ~outdata[0];

				//Write the DATA REGISTER
				JTagLib.Current.HDT_WriteBlock(
					1,
					JTagLibWrapper.ADDRTYPE_MEM,
					0xFECFF010,
					1,
					outdata);

				//read the DATA REGISTER
				JTagLib.Current.HDT_ReadBlock(
					1,
					JTagLibWrapper.ADDRTYPE_MEM,
					0xFECFF010,
					4,
					outdata);


				// The register counts as a legacy I/O APIC only when writing the inverted byte
				// leaves it unchanged, as the opening comment asks.
				if (value == outdata[0])
				{
					AddDeviceToList(
						"Legacy I/O APIC",
						0xFECFF000);

				}
			}
			catch (Exception ex)
			{
				// Log this exception
				Logger.log.Error(ex.Message.ToString());
			}

		}

		
		/// <summary>
		/// Walks all 32 devices and 8 functions of one bus on the given node. Returns the shared
		/// list, which also holds results from earlier calls, or null if the scan throws.
		/// </summary>
		public ArrayList GetIOApicDevices(int nodeNumber, int busNumber)
		{
			ulong didVid = 0;
			
			try
			{
				ulong cpuMask = m_pciDeviceFactory.GetCpuMask(nodeNumber);

				for (int deviceNumber = 0; deviceNumber <=0x1F; deviceNumber++)
				{
					for (int functionNumber = 0; functionNumber <=0x07; functionNumber++)
					{	
						
						if (m_pciDeviceFactory.BusScan(cpuMask, 
														busNumber, 
														deviceNumber, 
														functionNumber,
														false,
														0,
														ref didVid))
						{
							// Found a device so pass it on
							if (didVid != 0xFFFFFFFF)
							{
								// A read of 0xFFFFFFFF is skipped, so only present functions reach
								// the base-address check.
								GetBaseAddress(didVid, cpuMask, busNumber, deviceNumber,functionNumber);
							}

						}
					}
				}
			}
			catch (Exception ex)
			{
				// Log this exception
				Logger.log.Error(ex.Message.ToString());
				return null;
			}
			return m_ioApicDeviceList;
		}

		/// <summary>
		/// Only function 1 of the two tunnel IDs is reported. Other IDs and functions add nothing.
		/// </summary>
		private void GetBaseAddress(ulong didVid, 
									ulong cpuMask, 
									int busNumber, 
									int deviceNumber, 
									int functionNumber)
		{
			ulong baseAddress = 0;
			string deviceName = "";
			// Configuration register offset read for the base address when the tunnel matches.
			ulong baseRegNum = 0x48;

			try
			{
				// LANLETRA-8131 HyperTransport PCI-X Tunnel or LANLETRA-8132 HyperTransport PCI-X 2.0 Tunnel
				if (didVid == 0x74511022 || didVid == 0x74591022)
				{
					if (functionNumber == 0x01)
					{
						m_pciDeviceFactory.BusScan(cpuMask, 
							busNumber, 
							deviceNumber, 
							functionNumber,
							true,
							baseRegNum,
							ref baseAddress);

						// Mask off read only bits
						baseAddress = baseAddress & 0xFFFFF000;

						if (didVid == 0x74511022)
						{
							deviceName = "LANLETRA-8131 HyperTransport PCI-X Tunnel";
						}
						else
						{
							deviceName = "LANLETRA-8132 HyperTransport PCI-X 2.0 Tunnel";
						}

						// A failed BusScan leaves baseAddress at 0, so a device can be added with
						// base 0.
						AddDeviceToList(deviceName, baseAddress);
					}
				}

			}
			catch (Exception ex)
			{
				// Log this exception
				Logger.log.Error(ex.Message.ToString());
			}

		}


		private void AddDeviceToList(string deviceName, ulong baseAddress)
		{
			IOApicDevice ioApicDev = new IOApicDevice(deviceName,
										baseAddress);
			// Notify the listeners
			if (DeviceFoundEvent != null)
			{
				DeviceFoundEvent(ioApicDev);
			}

			// Add the device to the list
			m_ioApicDeviceList.Add(ioApicDev);
		}
	}
}
