using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.IO;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	public delegate void PCIDeviceUIEventHandler(PCIDevice device);

	[System.Serializable]
	public class PCIDeviceSearchController : IHDTController
	{
		private event PCIDeviceUIEventHandler m_deviceFoundEvent;
		private void PCIDeviceFoundEvent(PCIDevice device)
		{
			if (m_deviceFoundEvent != null)
			{
				// Support nested eventing
				System.Windows.Forms.Application.DoEvents();
				m_deviceFoundEvent(device);
			}
		}

		private const int WorkIncrement = 8;
		[System.NonSerialized]
		private PCIDeviceFactory m_deviceFactory;
		private ArrayList m_scanBusArrayList;
		private int m_node;
		private ArrayList m_pciDeviceList = null;
		private bool m_useSPB = false;

		public ArrayList DeviceList
		{
			get
			{
				return m_pciDeviceList;
			}
		}
		public bool UseSPB
		{
			set
			{
				m_useSPB = value;
			}
		}
		public PCIDeviceSearchController()
		{
			m_deviceFactory = new PCIDeviceFactory();
			m_scanBusArrayList = new ArrayList();
			m_pciDeviceList = new ArrayList();
		}

		public void CaptureDeviceFoundEvents(PCIDeviceUIEventHandler deviceFoundEvent)
		{
			m_useSPB = true;

			if (deviceFoundEvent != null)
			{
				m_deviceFactory.PCIDeviceFoundEvent += new PCIDeviceFoundEventHandler(PCIDeviceFoundEvent);
				m_deviceFoundEvent += deviceFoundEvent;
			}
		}

		public PCIRefreshGui OnPCIRefreshGui
		{
			set
			{
				m_deviceFactory.OnRefreshGui += value;
			}
		}

		public void GetPCIDeviceInfo(int[] busArray, int node)
		{
			try
			{
				m_node = node;
				m_pciDeviceList.Clear();
				m_scanBusArrayList.Clear();
				for (int i = 0; i < busArray.Length; i++)
				{
					m_scanBusArrayList.Add((int)busArray[i]);
				}
				if (m_useSPB)
				{
					SmartProgressController spController = new SmartProgressController((m_scanBusArrayList.Count * WorkIncrement), WorkIncrement, new WorkDelegate(SearchDevice), new CancelDelegate(CancelSearch));
					spController.ProgressTitle = "Finding PCI Devices";
					spController.StartProgress();
				}
				else
				{
					m_deviceFoundEvent = null; // when ignoring the spb controller, it is crucial to turn of the event
					for (int i = 0; i < m_scanBusArrayList.Count; i++)
					{
						m_pciDeviceList.AddRange(m_deviceFactory.Create((int)(m_scanBusArrayList[i]), m_node));
					}                    
				}
			}
			catch (Exception ex)
			{
				Logger.log.Error(ex.Message.ToString());
			}
		}
		void SearchDevice(ProgressEventArgs e)
		{
			try
			{
				if (e.WorkIsCancelled)
				{
					e.WorkIsDone = true;
				}
				else
				{
					int bus = (int)m_scanBusArrayList[e.OverallCompletedWork / WorkIncrement];
					m_pciDeviceList.AddRange(m_deviceFactory.Create(bus, m_node));
				}
			}
			catch (Exception ex)
			{
				e.WorkIsDone = true;
				Logger.log.Error(ex.Message.ToString());
			}
		}
		void CancelSearch(ProgressEventArgs e)
		{
			int index = (e.OverallCompletedWork / WorkIncrement + 1);
			int infoLengthDifference = m_scanBusArrayList.Count - index;
			m_scanBusArrayList.RemoveRange(index, infoLengthDifference);
		}
		public void SaveAllToTextFile(StreamWriter sw)
		{
			string tabString = "\t\t";
			foreach (PCIDevice device in m_pciDeviceList)
			{
				sw.WriteLine(device.VendorName + tabString + device.VendorID + tabString + device.DeviceID + tabString + device.RevisionID + tabString + device.BusNumber + tabString + device.FunctionNumber + tabString + device.DeviceName + tabString + device.DeviceNumber);
			}
		}

		#region IHDTController members
		public ControllerData ControllerData
		{
			get
			{
				return new PCIControllerData(m_pciDeviceList);
			}
			set
			{
				if (value is PCIControllerData)
				{
					PCIControllerData cData = value as PCIControllerData;
					m_pciDeviceList = cData.DeviceList;
					RetrieveData();
				}
			}
		}

		[System.Serializable]
		public class PCIControllerData : ControllerData, ISerializable
		{
			private ArrayList m_pciDeviceList;
			public ArrayList DeviceList
			{
				get
				{
					return m_pciDeviceList;
				}
			}
			public PCIControllerData(ArrayList deviceList)
			{
				m_pciDeviceList = deviceList;
			}
			public PCIControllerData(SerializationInfo info, StreamingContext context): base(info, context)
			{
				m_pciDeviceList = (ArrayList)info.GetValue("PCIDeviceController_m_pciDeviceList", typeof(ArrayList));
			}
#if FRAMEWORK_4
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#else
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
#endif
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("PCIDeviceController_m_pciDeviceList", m_pciDeviceList);
            }
            public override bool Equals(ControllerData cData)
            {
                bool validControllerData = false;
                if (cData is PCIControllerData &&
                    base.Equals(cData))
                {
                    validControllerData = true;
                }
                return validControllerData;
            }
            
        };

        public void RetrieveData()
        {
            try
            {
                if ((m_pciDeviceList != null) && (m_pciDeviceList.Count > 0))
                {
                    int index = 0;
                    foreach (PCIDevice device in m_pciDeviceList)
                    {
                        if (m_deviceFoundEvent != null)
                        {
                            // Support nested eventing
                            System.Windows.Forms.Application.DoEvents();
                            m_deviceFoundEvent(device);
                            index++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
            }
        }
        #endregion


    }

}
