using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using System.Xml.Serialization;


namespace LANLETRA.HDT.Functions.PCIDevices
{
	/// <summary>
	/// This contains the PCI Device
	/// </summary>
    /// 
	[ Serializable() ]
	public class PCIDevice
	{
		
		private String m_StrVendorName;
		private String m_StrVendorID;
		private String m_IntDeviceID;
		private String m_StrRevisionID;
		private Int32 m_IntBusNumber;
		private Int32 m_IntDeviceNumber;
		private Int32 m_IntFunctionNumber;
		private String m_StrDeviceName;
		bool m_BoolDeviceECS = false;
		private LANLETRA.HDT.Functions.Registers.RegisterList m_PCIRegisterList;
		bool m_HTDevice = false;
		

		/// <summary>
		/// PCI Device Constructor
		/// </summary>
		public PCIDevice()
		{
		}
		/// <summary>
		/// PCI Device Constructor
		/// </summary>
		/// <param name="ObjectParameters"></param>
		public PCIDevice(ArrayList ObjectParameters)
		{
			// ObjectParameters must hold eleven items in this fixed order: vendor ID, vendor name,
			// device ID, device name, revision, bus, device, function, ECS flag, register list, HT
			// flag.
			m_StrVendorID = ObjectParameters[0].ToString();
			m_StrVendorName = ObjectParameters[1].ToString();
			m_IntDeviceID = ObjectParameters[2].ToString();
			m_StrDeviceName = ObjectParameters[3].ToString();
			m_StrRevisionID = ObjectParameters[4].ToString();
			// Bus, device and function pass through ToString and Parse, so boxed ints or numeric
			// strings are both accepted.
			m_IntBusNumber = Int32.Parse(ObjectParameters[5].ToString());
			m_IntDeviceNumber = Int32.Parse(ObjectParameters[6].ToString());
			m_IntFunctionNumber = Int32.Parse(ObjectParameters[7].ToString());
			// The items at 8 and 10 must be boxed bools; any other type throws
			// InvalidCastException.
			m_BoolDeviceECS = (bool)ObjectParameters[8];
			// The register list may be null when the header type is neither 0 nor 1.
			m_PCIRegisterList = (LANLETRA.HDT.Functions.Registers.RegisterList)ObjectParameters[9];
			m_HTDevice = (bool)ObjectParameters[10];
		} 
		/// <summary>
		/// Vendor ID
		/// </summary>
		/// <returns>VendorID</returns>
		public String VendorID
		{
			get{return m_StrVendorID;}
		}
		/// <summary>
		/// Vendor Name
		/// </summary>
		/// <returns>VendorName</returns>
		public String VendorName
		{
			get{return m_StrVendorName;}
		}
		/// <summary>
		/// DeviceID
		/// </summary>
		public String DeviceID
		{
			get{return m_IntDeviceID;}
		}
		/// <summary>
		/// DeviceName
		/// </summary>
		public String DeviceName
		{
			get{return m_StrDeviceName;}
		}
		/// <summary>
		/// RevisionID
		/// </summary>
		public String RevisionID
		{
			get{return m_StrRevisionID;}
		}
		/// <summary>
		/// BusNumber
		/// </summary>
		public Int32 BusNumber
		{
			get{return m_IntBusNumber;}
		}
		/// <summary>
		/// DeviceNumber
		/// </summary>
		public Int32 DeviceNumber
		{
			get{return m_IntDeviceNumber;}
		}
		/// <summary>
		/// FunctionNumber
		/// </summary>
		public Int32 FunctionNumber
		{
			get{return m_IntFunctionNumber;}
		}
		/// <summary>
		/// DeviceECS
		/// </summary>
		public bool DeviceECS
		{
			get{return m_BoolDeviceECS;}
		}
		/// <summary>
		/// HTDevice
		/// </summary>
		public bool HTDevice
		{
			get{return m_HTDevice;}
		}
		/// <summary>
		/// RegisterList
		/// </summary>
		public LANLETRA.HDT.Functions.Registers.RegisterList PCIRegisterList
		{
			get{return m_PCIRegisterList;}
		}
	}
}
