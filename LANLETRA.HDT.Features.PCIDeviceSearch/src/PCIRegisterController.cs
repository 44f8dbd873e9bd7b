/*
 * Builds grid objects for the registers of one PCI function and drives reads, writes, text saves
 * and Perl script output for them through HDTGridObject helpers working on m_arrayListRegisters.
 * GetRegisters finds the register list either in the platform configuration or by scanning the bus
 * and asking the device factory. It then wraps each register in a grid object, hooks its write
 * event and raises PCIRegisterFound for each one. The ControllerData setter and RetrieveData
 * restore a saved view instead. Each hardware access first stores the tap node's CPU mask in the
 * static PCIRegister field.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Runtime;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;  // RegisterArgs
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    /// <summary>
    /// Summary description for PCIRegisterController.
    /// </summary>
    [Serializable()]
	public class PCIRegisterController:IHDTController, IDisposable
	{
		#region Member variables
        private string              m_filter = ".PCIRS";
        /// <summary>
        /// Shaped [node][0][register]; a device loaded by GetRegisters has one node and one row.
        /// </summary>
        protected HDTGridTextBoxObject [][][]    m_registers  = null;

		PCIDeviceFactory m_objDeviceFactory;
		/// <summary>
		/// Raised once per register, as it is built or restored, with its grid object and true.
		/// </summary>
		public event PCIRegisterEventHandler PCIRegisterFound;

		public PCIRegisterControllerData info = null;
		#endregion

		#region Properties
        public string Filter
        {
            get
            {
                return m_filter;
            }
        }

		public bool ReaderMode
		{
			get {return m_readerMode;}
		}

        public ArrayList RegisterList
        {
            get { return m_arrayListRegisters;}
        }

		public string DeviceName
		{
			get {return m_deviceName;}
		}
		#endregion

		/// <summary>
		/// PCI Register Controller constructor
		/// </summary>
        public PCIRegisterController()
		{
			m_objDeviceFactory = new PCIDeviceFactory();
		}

		/// <summary>
		/// Get the registers from the nodenumber, bus, device and function registers
		/// </summary>
        public HDTGridTextBoxObject [][][] GetRegisters(int nodeNumber, int busNumber, int deviceNumber, int functionNumber)
		{
            int     vid_did  = 0;
            ulong   data     = 0;
            string  device   = "";
			string   vendor = "";

            RegisterList registerList = null;
            // The CPU mask of nodeNumber is stored in the static PCIRegister field before any
            // register is touched.
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(nodeNumber, 0);
			m_readerMode = false;

			// default case, then get it from the PCI device list
			m_deviceName = "Unknown Device";

			// Only Function PCI registers can be obtained from Platform Config File
			if((busNumber == 0) && (deviceNumber > 23) && (functionNumber < 4))
			{
				ArrayList devices = Functions.PCB.Platform.Current.GetAllHTDevices(0);

				for(int i = 0; i< devices.Count;i++)
				{
					PCIDevice pci = (PCIDevice)devices[i];

					if(pci.BusNumber == busNumber)
						if(pci.DeviceNumber == deviceNumber)
							if(pci.FunctionNumber == functionNumber)
							{
								registerList = pci.PCIRegisterList;
								m_deviceName = pci.DeviceName;
								break;
							}
				}
			}
			else
			{
                ulong unitId;

                unitId = m_objDeviceFactory.GetCpuMask(nodeNumber);
                
                // A scan result of 0xFFFFFFFF returns null with no view built; a failed scan still
                // builds a list, with vid_did 0.
                if (m_objDeviceFactory.BusScan(unitId, busNumber, deviceNumber, functionNumber, false, 0, ref data))
                {
                    if (data != 0xFFFFFFFF)
                    {
                        // Get Vendor and Device ids
                        string tmp = "";

                        try
                        {
                            // The value is padded to eight hex digits and split, e.g. 0x12345678
                            // gives vendor "1234" and device "5678". The name lookup then gets the
                            // key "56781234" (device first), and vid_did becomes 0x12345678. A
                            // value above int.MaxValue makes Int32.Parse throw, which is logged
                            // and leaves vid_did at 0.
                            tmp = data.ToString("X");
                            if (tmp.Length < 8)
                                tmp = tmp.PadLeft(8, '0');

                            device = tmp.Substring(4, 4);
                            vendor = tmp.Substring(0, 4);

                            GetDeviceName(device, vendor);
                            vid_did = Int32.Parse(Convert.ToInt64((vendor.ToString() + device.ToString()), 16).ToString());
                        }
                        catch (Exception exc)
                        {
                            Logger.log.Error(exc.Message.ToString());
                        }
                    }
                    else
                        return null;
                }

                registerList = m_objDeviceFactory.BuildRegisterList(unitId, busNumber, deviceNumber, functionNumber, vid_did, false, true);    
			}

			// A 1x1x0 view is the result when no register list is found, so callers get an empty
			// structure rather than null.
			m_registers = new HDTGridTextBoxObject[1][][];
			m_registers[0] = new HDTGridTextBoxObject[1][];
			m_registers[0][0] = new HDTGridTextBoxObject[0];

			if((registerList != null))
			{
                // The list is filtered for the current build before any grid objects are made.
                registerList = RegisterUtilities.GetCurrBuildRegList(registerList);

                m_registers = new HDTGridTextBoxObject[1][][];
                m_registers[0] = new HDTGridTextBoxObject[1][];

                m_registers[0][0] = new HDTGridTextBoxObject[registerList.Registers.Count];

                for (int j = 0; j < m_registers[0][0].Length; j++)
				{
                    Application.DoEvents();
                    // DoEvents keeps the UI responsive during a long build; each register's write
                    // event is hooked to reload its grid object, and Dispose removes that hook.
                    m_registers[0][0][j] = new HDTGridTextBoxObject(registerList.Registers[j] as Register);

                    (registerList.Registers[j] as Register).OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);

                    if (PCIRegisterFound != null)
                    {
                        Application.DoEvents();
                        PCIRegisterFound(m_registers[0][0][j], true);
                    }
                }
            }
			
			// info is rebuilt from scratch, so a later save describes this device.
			info = new PCIRegisterControllerData();
			info.view = m_registers;
			info.busNumber = busNumber;
			info.deviceNumber = deviceNumber;
			info.functionNumber = functionNumber;
			info.devicename = m_deviceName;

		    
            m_arrayListRegisters.Clear();
            m_arrayListRegisters.Add(m_registers);

            return m_registers;
		}

		/// <summary>
		/// Gets the number of dirty registers
		/// </summary>
		public int RegisterDirty()
        {
            int dirtyCount = 0;

            // Counts dirty entries in row [0][0] of every array in RegisterList, skipping null
            // arrays.
            for (int nodeCount = 0; nodeCount < RegisterList.Count; nodeCount++)
            {
                HDTGridTextBoxObject[][][] regView = (HDTGridTextBoxObject[][][])RegisterList[nodeCount];

                if (regView != null)
                {
                    for (int registerCount = 0; registerCount < regView[0][0].Length; registerCount++)
                    {
                        if (regView[0][0][registerCount] != null)
                            if (regView[0][0][registerCount].DataState == VALUE_STATUS.DIRTY)
                            { dirtyCount++; }
                    }
                }
            }

            return dirtyCount;
        }

        /// <summary>
        ///  read a register and display the value in the textbox 
        /// </summary>
        public void Read(int tapNode)
        {

            // Read, WriteChanges and WriteAll each set the mask for tapNode first, then operate on
            // RegisterList with view 0 and row 0.
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            HDTGridObject.Read(RegisterList, 0, 0);
        }

        /// <summary>
        ///  writes the dirty registers to the node associated to the specified
        ///  tap node
        /// </summary>
        public void WriteChanges(int tapNode)
        {
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            HDTGridObject.WriteChanges(RegisterList, 0, 0);
        }

        /// <summary>
        /// Writes All registers to the selected node controlled by the specified
        /// tap node
        /// </summary>
        public void WriteAll(int tapNode)
        {
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            HDTGridObject.WriteAll(RegisterList, 0, 0);
        }

        /// <summary>
        /// Handels the OnRegisterWrite events of the stored registers
        /// </summary>
        protected void PCIRegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            // Finds the grid object bound to the written Register across all nodes and reloads it.
            for (int i = 0; i < m_registers.Length; i++)
            {
                if (m_registers[i] != null)
                {
                    for (int j = 0; j < m_registers[i][0].Length; j++)
                    {
                        if (m_registers[i][0][j].TargetData != null && sender == m_registers[i][0][j].TargetData)
                        {
                            m_registers[i][0][j].ReloadData();
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Gets the device name from the database using vendorId and DeviceId
		/// </summary>
		private void GetDeviceName(string vendorID, string deviceID)
		{
			// Get the right Table from Dataset
			string selectQuery = (vendorID.ToString() + deviceID.ToString());

			// Looks up table 1 by VidDid. With several matching rows the third column of the last
			// one wins, and with none the name is left as it was.
			DataRow[] foundRows = Functions.DB.DataStore.DataSetPCI.Tables[1].Select("VidDid='" +  selectQuery + "'" );
       
			for(IEnumerator myEnumerator = foundRows.GetEnumerator();myEnumerator.MoveNext();)
			{
				DataRow dataTableRow = (DataRow) myEnumerator.Current;
				m_deviceName = dataTableRow.ItemArray.GetValue(2).ToString();
			}
		}

		public void SaveAllToTextFile(System.IO.StreamWriter sw)
		{
			HDTGridObject.SaveToTextFile(RegisterList,0,0,sw,true);
		}

		public void PerlCodeRefresh(System.IO.StreamWriter sw, int node)
		{
			HDTGridObject.PerlCodeRead(RegisterList, node , 0, 0, 0, sw, false);
		}

		public void PerlCodeWriteChanged(System.IO.StreamWriter sw, int node)
		{
			HDTGridObject.PerlCodeWriteChanges(RegisterList, node, 0, 0, 0, sw, false);
		}

		public void PerlCodeWriteAnyway(System.IO.StreamWriter sw, int node)
		{
			HDTGridObject.PerlCodeWriteAll(RegisterList, node, 0, 0, 0, sw, true, false);
		}

		#region IHDTController implementation
		public virtual HDTLib.ControllerData ControllerData
		{
			get {return info;}
			set 
			{
				// Clear the old configuration
				if(value is LANLETRA.HDT.Features.PCIDeviceSearch.PCIRegisterControllerData)
				{
					// Old write hooks are detached before the saved data replaces info; data of
					// any other type is ignored.
					Dispose();
					info = value as LANLETRA.HDT.Features.PCIDeviceSearch.PCIRegisterControllerData;
					m_readerMode = true;
					RetrieveData();
				}
			}
		}

		protected bool m_readerMode = false;

		public void RetrieveData()
        {
            // Does nothing without a saved view. Otherwise the event is raised for each saved
            // register before the view becomes m_registers and the sole RegisterList entry.
            if (info.view != null)
            {
                for (int i = 0; i < info.view[0][0].Length; i++)
                {
                    Application.DoEvents();
                    if (PCIRegisterFound != null)
                    {
                        Application.DoEvents();
                        PCIRegisterFound(info.view[0][0][i], true);
                    }
                }

                m_arrayListRegisters.Clear();
                m_registers = info.view;
                m_deviceName = info.devicename;
                m_arrayListRegisters.Add(info.view);
            }
        }

		#endregion		

        protected ArrayList m_arrayListRegisters = new ArrayList();
        private string m_deviceName = "";
        #region IDisposable Members

        public void Dispose()
        {
            if (m_registers != null)
            {
                // Only row [0][0] is walked, which is the only row GetRegisters builds.
                for (int j = 0; j < m_registers[0][0].Length; j++)
                {
                    if (m_registers[0][0][j].TargetData != null)
                    {
                        (m_registers[0][0][j].TargetData as Register).OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                    }
                }
            }
        }

        #endregion
    }
}
