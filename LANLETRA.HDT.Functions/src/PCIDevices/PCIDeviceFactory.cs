using System;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.PCIDevices
{
	/// <summary>
	/// Builds the PCIDevices
	/// </summary>
	public class PCIDeviceFactory
	{

		/// <summary>
		/// HTDeviceCollection Read Only Property
		/// </summary>
		/// 
		private static ArrayList m_HTDeviceCollection = null; //Make as singleton , as DB is same for all , no need to load config for all nodes.
    public static ArrayList HTDeviceCollection
        {
            get
            {
                return m_HTDeviceCollection;
            }
        }

		#region PCIDeviceFoundEventHandler event publishers

		public event PCIDeviceFoundEventHandler PCIDeviceFoundEvent;
		PCIRefreshGui m_guiRefresh = null;
		
		/// <summary>
		/// Event raised for each bus location scanned, to refresh the GUI.
		/// </summary>
		public event PCIRefreshGui OnRefreshGui
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_guiRefresh += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_guiRefresh -= value;
			}

		}
		#endregion

		/// <summary>
		/// Constructor for PCIDeviceFactory
		/// </summary>
		public PCIDeviceFactory()
		{
		}

		/// <summary>
		/// Scans all nodes on a specific bus, builds PCI Device Object, and Register Lists for each Object and returns an 
		/// ArrayList of all PCI Devices on that bus.
		/// </summary>
		/// <param name="bus">Bus Number</param>
		/// <param name="node">Node Number</param>
		/// <returns>thePCIDevices</returns>
		public ArrayList Create(int bus, int node)
		{
			ArrayList thePCIDevices = new ArrayList();
			string vendorIDString = "";
			string deviceID = "";
			string revisionID = "";
			int classCode = 0;
			ulong regValue = 0;
			// One mask is worked out per call and used for every slot on the bus.
			ulong cpuMask = GetCpuMask( node );

			// Tries all 32 device numbers and 8 functions, 256 configuration reads at most.
			for (int device = 0; device <= 31; device++)
			{
				for (int function = 0; function <= 7; function++)
				{
					if( m_guiRefresh!=null ) 
						m_guiRefresh();
					// A read of all ones means nothing answers at that slot, so it is skipped.
					if (BusScan(cpuMask, bus, device, function, false, 0, ref regValue) && regValue!=0xFFFFFFFF)
					{
						PCIDevice thePCIDevice = null;
						// Bus 0 devices 24 and up, functions 0-3, come from the cached HT list
						// instead of being rebuilt; device 25 function 2 maps to index 2 + 4 = 6.
						if (m_HTDeviceCollection!=null && bus == 0 && device > 23 && function < 4)
						{
							thePCIDevice = 
								(PCIDevice)m_HTDeviceCollection[function+(4*(device-24))];
						}
						else
						{
							// Dword 0 holds the device ID in the upper 16 bits and the vendor ID
							// in the lower 16; padding to 8 digits keeps the Substring offsets
							// valid.
							string theRegValue = regValue.ToString("X");
							if (theRegValue.Length < 8)
							{
								theRegValue = PadLeftZeros(theRegValue);
							}
							vendorIDString = theRegValue.Substring(4,4);
							deviceID = theRegValue.Substring(0,4);

							// If this read fails, the revision and class code are left over from
							// the previous device found.
							if (BusScan(cpuMask, bus, device, function, true, 8, ref regValue))
							{
								// Offset 8 holds revision ID in bits 0-7 (the last two hex digits)
								// and class code in bits 24-31.
								revisionID = PadLeftZeros(regValue.ToString("X")).Substring(6,2);
								// The shift is done on the int cast, so a class code of 0x80 or
								// higher comes out negative and is named as unknown.
								classCode = (Int32)(regValue)>>24;
							}
							thePCIDevice = 
								BuildPCIHTDeviceObject(vendorIDString, deviceID, revisionID, classCode, 
								bus, device, function, false, cpuMask, true);
						}

						thePCIDevices.Add(thePCIDevice);
						if (PCIDeviceFoundEvent!=null)
						{
							PCIDeviceFoundEvent(thePCIDevice);
						}
						if( function == 0 )//Checking for multi function device, if not then skipping rest functions
						{
							// Offset 0x0C bit 23 is bit 7 of the header type byte, the
							// multi-function flag.
							BusScan(cpuMask, bus, device, function, true, 0xC, ref regValue);
							if ((regValue & 0x800000) == 0x0) // Bit 7 indicates multi functionality.   
							{
								// Single-function devices skip functions 1-7; a device that is
								// missing at function 0 still gets its other functions scanned.
								break;
							}
						}
					}
				}
			}
			return thePCIDevices;
		}

		/// <summary>
		/// Reads the PCI Register
		/// </summary>
		/// <param name="cpuMask"></param>
		/// <param name="bus"></param>
		/// <param name="device"></param>
		/// <param name="function"></param>
		/// <param name="offSet"></param>
		/// <param name="offSetValue"></param>
		/// <param name="regValue"></param>
		/// <returns></returns>
		public bool BusScan(
			ulong cpuMask, 
			int bus,
			int device, 
			int function, 
			bool offSet, 
			ulong offSetValue, 
			ref ulong regValue)
		{
			bool valuesRetrieved = false;
			try
			{

				// Nothing is read unless the debug-ready signal is asserted for this cpu mask;
				// otherwise the method returns false and regValue is left as it was.
				if (JTagLib.Current.GetDBRdyAsserted(cpuMask))
				{
					regValue = 0x80000000;       //Initialize with PCI Configuration Addr(CF8) enable bit set                      
					regValue |= (ulong) bus << 16;    //Set bus address part
					regValue |= (ulong) device << 11; //Set device address
					regValue |= (ulong) function << 8; //Set Function address
					regValue &= 0xFFFFFF03;                  //Clear the register offset bits 
					if (offSet)                                       
					{
						// offSetValue is ORed in as is, so it should be a multiple of 4 below
						// 0x100.
						regValue |= offSetValue;             //Set register offset address   
					}
					// Write the sequence to CF8 to set the bus, device, & function addresses
					JTagLib.Current.HDT_Write(cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, regValue); 
					// Read back the results of this sequence
					regValue = JTagLib.Current.HDT_Read(cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32);
					valuesRetrieved = true;
				}
			}
			catch(Exception e)
			{
				// Errors are logged with bus, device and function and then reported as false.
				Logger.log.Error(e.Message.ToString() + ":" + 
					bus + ":" + device + ":" + function);
			}

			return valuesRetrieved;
		}

		/// <summary>
		/// Pads the value with 0 to create an 8-digit hex string
		/// </summary>
		/// <param name="regValue">32 bit hex string</param>
		/// <returns>8 digit hex string.</returns>
		public string PadLeftZeros(string regValue)
		{
			// Strings already 8 characters or longer come back unchanged.
			regValue = regValue.PadLeft(8,'0');
			return regValue;
		}

		/// <summary>
		/// Returns the cpu mask for the specified node.
		/// </summary>
		/// <param name="nodeNumber">node number</param>
		/// <returns>cpu mask.</returns>
		/// 
		public ulong GetCpuMask( int nodeNumber )
		{
			return JTagLib.Current.GetCpuMask( nodeNumber , 0 );
		}

		/// <summary>
		/// Build PCI device object.
		/// </summary>
		/// <param name="vendorIDString">Vendor ID.</param>
		/// <param name="deviceID">Device ID.</param>
		/// <param name="revisionID">Revision ID.</param>
		/// <param name="classCode">Class Code.</param>
		/// <param name="busNumber">Bus Number.</param>
		/// <param name="deviceNumber">Device Number.</param>
		/// <param name="functionNumber">Function Number.</param>
		/// <param name="boolHTDevice">HTDevice Flag.</param>
		/// <param name="cpuMask">cpu Mask.</param>
		/// <param name="scanForHeader">Scan for Header Flag</param>
		/// <returns>PCIDevice.</returns>
		private PCIDevice BuildPCIHTDeviceObject(string vendorIDString, 
			string deviceID, string revisionID, int classCode, 
			int busNumber, int deviceNumber, int functionNumber, bool boolHTDevice, 
			ulong cpuMask,  bool scanForHeader)
		{
			ArrayList objectParameters = new ArrayList();
			// The vendor-then-device string is the key for the device table; the
			// device-then-vendor number goes to the HT register list.
			string vendorIDDeviceID = vendorIDString.ToString()+deviceID.ToString();
			string deviceName = "";
			string classType = "";
			// Vendor 1022 with device 1100 gives 0x11001022.
			int deviceIDVendorID = Convert.ToInt32(deviceID.ToString()+vendorIDString.ToString(),16);

			// The IDs come from hex formatting of a register, so only hex digits reach the filter
			// string.
			DataRow[] vendorRows = 
				DataStore.DataSetPCI.Tables[0].Select("VendorIdString='"+vendorIDString+"'");
			DataRow[] deviceRows = 
				DataStore.DataSetPCI.Tables[1].Select("VidDid='"+vendorIDDeviceID+"'");
			IEnumerator deviceRowsEnumerator = deviceRows.GetEnumerator();
			IEnumerator vendorRowsEnumerator = vendorRows.GetEnumerator();

			// If several rows match, the last one wins.
			while (deviceRowsEnumerator.MoveNext())
			{
				DataRow theRow = (DataRow) deviceRowsEnumerator.Current;
				classType = theRow.ItemArray.GetValue(2).ToString();
			}

			// Column 2 of the vendor row is stored as the device name, so the vendor name comes
			// from the vendor table.
			while (vendorRowsEnumerator.MoveNext())
			{
				DataRow theRow = (DataRow) vendorRowsEnumerator.Current;
				deviceName = theRow.ItemArray.GetValue(2).ToString();
			}

			// The class code names the device only when the table gave no class type.
			if (classType.Length == 0)
			{
				classType = ClassCodeToClassType(classCode);
			}

			if( deviceName.Length == 0 )
			{
				deviceName = "Unknown Vendor";
			}

			objectParameters.Add(vendorIDString);
			objectParameters.Add(deviceName);
			objectParameters.Add(deviceID);
			objectParameters.Add(classType);
			objectParameters.Add(revisionID);
			objectParameters.Add(busNumber); 
			objectParameters.Add(deviceNumber);
			objectParameters.Add(functionNumber);
			// The ECS flag is always false for devices built here.
			objectParameters.Add(false);
			objectParameters.Add(BuildRegisterList( cpuMask, busNumber, deviceNumber, functionNumber, 
									deviceIDVendorID, boolHTDevice, scanForHeader ) );
			if (boolHTDevice)
			{
				objectParameters.Add(true);
			}
			else
			{
				objectParameters.Add(false);
			}

			PCIDevice thePCIHTDevice = new PCIDevice(objectParameters);
			return thePCIHTDevice;
		}

		/// <summary>
		/// Converts ClassCode register value to Class Type Description.
		/// </summary>
		/// <param name="classCode">classCode</param>
		/// <returns>System Class Type</returns>
		public string ClassCodeToClassType(int classCode)
		{
			if (classCode == 0x0)
			{
				return "Unknown PCI Device";
			}
			else if (classCode == 0x1)
			{
				return "Mass storage controller";
			}
			else if (classCode == 0x2)
			{
				return "Network controller";
			}
			else if (classCode == 0x3)
			{
				return "Display controller";
			}
			else if (classCode == 0x4)
			{
				return "Multimedia device";
			}
			else if (classCode == 0x5)
			{
				return "Memory Controller";
			}
			else if (classCode == 0x6)
			{
				return "Bridge Device";
			}
			else if (classCode == 0x7)
			{
				return "Simple communications controller";
			}
			else if (classCode == 0x8)
			{
				return "Base system peripheral";
			}
			else if (classCode == 0x9)
			{
				return "Input device";
			}
			else if (classCode == 0xa)
			{
				return "Docking Station";
			}
			else if (classCode == 0xb)
			{
				return "Processor";
			}
			else if (classCode == 0xc)
			{
				return "Serial bus controller";
			}
			else
			{
				return "Unknown PCI Device";
			}
		}

		/// <summary>
		/// Creates a RegisterList base on the Vendor and Device IDs of the device and the Header Type, and then populates the 
		/// Register Values.
		/// </summary>
		/// <param name="cpuMask">Cpu Mask.</param>
		/// <param name="busNumber">Bus Number.</param>
		/// <param name="deviceNumber">Device Number.</param>
		/// <param name="functionNumber">Functionn Number.</param>
		/// <param name="deviceIDVendorID">Device ID.</param>
		/// <param name="htDevice">HT Device Flag</param>
		/// <param name="scanForHeader">Scan for Header flag</param>
		/// <returns>RegisterList</returns>
		public RegisterList BuildRegisterList(ulong cpuMask, int busNumber, int deviceNumber, int functionNumber, 
			int deviceIDVendorID, bool htDevice, bool scanForHeader)
		{
			ulong regValue=0;
			ulong offset = 0xE;

			// With scanForHeader false regValue stays 0, so header type 0 is assumed.
			if (scanForHeader)
				BusScan( cpuMask, busNumber, deviceNumber, functionNumber, true, offset, ref regValue );

			// After the read at 0x0C the fourth hex digit is the low nibble of the header type;
			// 0x00800000 gives "0". The value is masked with 0xE without its low bits, so it
			// selects the dword at 0x0C.
			string headerValue = PadLeftZeros(regValue.ToString("X")).Substring(3,1);

			if (headerValue == "0")
			{
				if (htDevice)
				{
					// HT devices are numbered from 24, so device 24 is node 0; other device
					// numbers would go out of range.
					int revKey = ((Node)Platform.Current.NodeList[deviceNumber-24]).RevKey;
					return RegisterList.CreateHTRegisterList(
						DataStore.m_PCIHeader0RegisterDataArray, cpuMask, busNumber, deviceNumber, functionNumber, revKey, deviceIDVendorID);
				
				}
				else
				{
					return RegisterList.CreatePCIRegisterList(
						DataStore.m_PCIHeader0RegisterDataArray, cpuMask, busNumber, deviceNumber, functionNumber);
				}
			}
			else if (headerValue == "1")
			{
				if (htDevice)
				{
					int revKey = ((Node)Platform.Current.NodeList[deviceNumber-24]).RevKey;
					return RegisterList.CreateHTRegisterList(
						DataStore.m_PCIHeader1RegisterDataArray, cpuMask, busNumber, deviceNumber, functionNumber, revKey, deviceIDVendorID); 		
				}
				else
				{
					return RegisterList.CreatePCIRegisterList(
						DataStore.m_PCIHeader1RegisterDataArray, cpuMask, busNumber, deviceNumber, functionNumber);
				}
			}
			else
			{
				// Header types other than 0 or 1 get no register list, and the device keeps a null
				// list.
				return null;
			}
		}

		/// <summary>
		/// Initial search for HT Devices
		/// </summary>
		/// <param name="intNodeNumber"></param>
		/// <returns></returns>
		public static ArrayList CreateHTDevices(int intNodeNumber)
		{
			// The list is built once per process and shared by every factory and node; later calls
			// ignore intNodeNumber.
			if (m_HTDeviceCollection != null)
			{
				return m_HTDeviceCollection;
			}
			PCIDeviceFactory theFactory = new PCIDeviceFactory();
			string vendorIDString = "";
			string deviceID = "";
			string revID = "";
			int classCode=0;
			int bus, device, function, ext;
			ulong regValue  = 0;    
			PCIDeviceConstants theConstants = new PCIDeviceConstants();
			
			// Only the first node's cpu mask is used, for every core's entries.
			ulong cpuMask = JTagLib.Current.GetCpuMask( intNodeNumber , 0 );
			m_HTDeviceCollection = new ArrayList();

			int[] coresPerNode = Platform.Current.CoresPerNode;

			for (int coreIndex=0; coreIndex < coresPerNode.Length; coreIndex++)
			{
				for (int functionIndex=0; functionIndex < theConstants.HTFunctions.Length; functionIndex++)
				{			
					ext = 0; //Extended PCI configuration is not yet supported - always zero.
					// The HT IDs come from a constants table, not from the target, so no
					// configuration read is made here.
					regValue = theConstants.HTFunctions[functionIndex];
					if (ext == 0 && regValue != 0xFFFFFFFF)
					{
						try
						{
							string theRegValue = regValue.ToString("X");
							if (theRegValue.Length < 8)
							{
								theRegValue = theFactory.PadLeftZeros(theRegValue);
							}
							vendorIDString = theRegValue.Substring(4,4);
							deviceID = theRegValue.Substring(0,4);
							// The revision and class code are fixed here because nothing is read
							// from the device.
							revID = "00";
							bus = 0;
							device = coreIndex+24;
							function = functionIndex;
							// Entries are added core by core, in function order, which is the
							// order Create indexes with function + 4*(device-24).
							m_HTDeviceCollection.Add(
								theFactory.BuildPCIHTDeviceObject(vendorIDString, deviceID, revID, classCode, 
								bus, device, function, true, cpuMask, false));
					   }
						catch( Exception e )
						{
							Logger.log.Error(e.Message.ToString());
						}
					}
				}
			}
			if (m_HTDeviceCollection.Count > 0)
			{
				return m_HTDeviceCollection;
			}
			else
			{
				// If nothing was added the caller gets null and the list is not cached, so a
				// later call builds it again.
				m_HTDeviceCollection = null;
				return null;
			}
		}

	}
}
