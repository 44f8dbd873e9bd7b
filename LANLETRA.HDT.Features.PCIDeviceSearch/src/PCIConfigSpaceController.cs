/*
 * Reads one PCI function's configuration space over JTAG as a list of cells, splits each cell into
 * four display bytes, and groups those bytes into grid objects of a chosen width. GetConfigSpace
 * fills the cells and display bytes and records the scan in info. GetHDTMultiBytes must run after
 * it to build the grid and store the display size. Edited bytes flow back through ExecuteWrite,
 * which rebuilds each cell's hex value, writes it and reads it back. Setting ControllerData loads
 * saved cells and enters reader mode instead of reading hardware.
 */
using System;
using System.Collections;
using System.IO;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{

    public class PCIConfigSpaceController : IHDTController
    {
        private PCIDeviceFactory m_objPCIDeviceFactory = null;
        private ArrayList m_PCICellList = new ArrayList();
        /// <summary>
        /// Holds four DisplayByte entries per cell, in cell order, so entries 4n to 4n+3 belong to
        /// cell n.
        /// </summary>
        public ArrayList m_PCIDisplayType = null;
        public ArrayList PCIDispType
        {
            get
            {
                return m_PCIDisplayType;
            }
        }
        public PCIConfigControllerData info = null;
        private string m_filter = ".PCICS";
        /// <summary>
        /// Grid entries built by GetHDTMultiBytes; each wraps a run of consecutive display bytes.
        /// </summary>
        private ArrayList m_arrGridObjects = null;
        private bool m_readerMode = false;
        private bool m_ECS = false;
        private string m_deviceName = "";
        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }

        public PCIConfigSpaceController()
        {
            m_objPCIDeviceFactory = new PCIDeviceFactory();
            m_PCIDisplayType = new ArrayList();
            m_arrGridObjects = new ArrayList();
            info = new PCIConfigControllerData();
        }

        public string Filter
        {
            get
            {
                return m_filter;
            }
        }

        public bool ReaderMode
        {
            get
            {
                return m_readerMode;
            }
        }

        public bool ECS
        {
            get
            {
                return m_ECS;
            }
        }

        public void GetConfigSpace(System.Int32 busNumber, System.Int32 deviceNumber, System.Int32 functionNumber, System.Int32 displaySize, bool boolECS, string deviceName)
        {
			int size = 128 / displaySize;
			m_PCICellList.Clear();
			int maximum;
			// With ECS, 256 * 4 = 1024 cells are read, which is 4096 bytes at four bytes per cell;
			// without it, 64 cells, or 256 bytes.
			if (boolECS)
			{
				maximum = 256 * 4;
				m_ECS = true;
			}
			else
			{
				maximum = 16 * 4;
				m_ECS = false;
			}

			// The CPU mask comes from the node and core chosen on the form's property page.
			ulong cpu = JTagLib.Current.GetCpuMask(PropertyPage.GetNode(FeatureNames.PCIConfigSpaceForm, "Open with Node"), PropertyPage.GetCore(FeatureNames.PCIConfigSpaceForm,"Open with Core"));
			m_deviceName = deviceName;

			for (int location = 0; location < maximum; location++)
			{
				PCICell cell = new PCICell(location, cpu, busNumber, deviceNumber, functionNumber, displaySize);
				cell.ReadTarget();
				m_PCICellList.Add(cell);
			}
			// Live reads clear reader mode; only data loaded through ControllerData sets it.
			m_readerMode = false;
			// Create array list for display purposes
			m_arrGridObjects.Clear();
			CreatePCIDisplayByte();
			info.busNumber = busNumber;
			info.deviceNumber = deviceNumber;
			info.functionNumber = functionNumber;
			// info gets the same list instance, not a copy, so a later GetConfigSpace also clears
			// and refills the saved cells.
			info.cellList = m_PCICellList;
			info.ecs = boolECS;
			info.deviceName = m_deviceName;
		}
		public void WriteChanges()
		{
			ExecuteWrite(false);
		}
		/// <summary>
		/// Handles display bytes in groups of four, so group i/4 maps to cell i/4. Each byte is
		/// prepended, which puts the first byte lowest: bytes 86, 80, 12, 34 give "34128086". After
		/// the write, all four bytes take the value read back and are marked REFRESHED.
		/// </summary>
		private void ExecuteWrite(bool writeAll)
		{
			for (int i = 0; i < m_PCIDisplayType.Count; i += 4)
			{
				string hex = "";
				bool bWrite = false;
				for (int j = i; j < i + 4; j++)
				{
					DisplayByte dByte = (DisplayByte)m_PCIDisplayType[j];
					if (dByte.DataState == VALUE_STATUS.DIRTY || writeAll)
					{
						bWrite = true;
					}
					hex = dByte.StrValue + hex;
				}

				if (bWrite)
				{
					PCICell cell = UpdatePCICell(i / 4, hex);
					for (int j = i; j < i + 4; j++)
					{
						DisplayByte dByte = (DisplayByte)m_PCIDisplayType[j];
						dByte.SetValueState(cell.HexByteAt(j - i), VALUE_STATUS.REFRESHED);
					}
				}
			}
		}
		public void WriteAll()
		{
			ExecuteWrite(true);
		}
		/// <summary>
		/// Counts grid entries, not cells, so a multi-byte entry counts once however many of its
		/// bytes changed.
		/// </summary>
		public int DirtyCells()
		{
			int count = 0;

			foreach (HDTGridMultiByteObject obj in m_arrGridObjects)
			{
				if (obj.DataState == VALUE_STATUS.DIRTY)
					count++;
			}
			return count;
		}
		private PCICell UpdatePCICell(int index, string hexData)
		{
			PCICell objCell = (PCICell)m_PCICellList[index];
			objCell.Value = Convert.ToUInt64(hexData, 16);
			objCell.ExecuteWriteRead();
			return objCell;
		}
		private void CreatePCIDisplayByte()
		{
			m_PCIDisplayType.Clear();
			for (int i = 0; i < m_PCICellList.Count; i++)
			{
				PCICell cell = m_PCICellList[i] as PCICell;
				for (int j = 0; j < 4; j++)
				{
					DisplayByte dHexByte = new DisplayByte(cell.HexByteAt(j));
					m_PCIDisplayType.Add(dHexByte);
				}
			}
		}

		/// <summary>
		/// dispSize is a width in bits: "32" gives a step of 4, so each grid entry holds four
		/// consecutive bytes. The outer index then jumps by the step.
		/// </summary>
		public ArrayList GetHDTMultiBytes(string dispSize)
		{
			m_arrGridObjects.Clear();
			int step = Convert.ToInt32(dispSize) / 8;
			for (int i = 0; i < m_PCIDisplayType.Count; i++)
			{
				ArrayList arrDispTypes = new ArrayList();
				int j;
				for (j = i; j < i + step; j++)
				{
					arrDispTypes.Add((DisplayByte)m_PCIDisplayType[j]);
				}
				HDTGridMultiByteObject objBytes = new HDTGridMultiByteObject(arrDispTypes);
				m_arrGridObjects.Add(objBytes);
				i = i + step - 1;
			}

			info.displaySize = Convert.ToInt32(dispSize);
			return m_arrGridObjects;
		}

		/// <summary>
		/// After a header, entries are tab-separated, with a line break after every 128 /
		/// displaySize entries. For example, a width of 32 gives 4 entries, or 16 bytes, per line.
		/// </summary>
		public void SaveAllToTextFile(StreamWriter sw)
		{
			string tabString = "\t";
			int count = 0;
			sw.WriteLine("PCI Config Space for Device :" + info.deviceName);
            sw.WriteLine("Scanned for Bus:" + info.busNumber);
            sw.WriteLine("Scanned for Device Number:" + info.deviceNumber);
            sw.WriteLine("Scanned for Function Number:" + info.functionNumber);
			foreach (HDTGridMultiByteObject obj in m_arrGridObjects)
			{
				count++;
				if (128 / info.displaySize == count)
				{
					sw.WriteLine(obj.Data + tabString);
					count = 0;
				}
				else
				{
					sw.Write(obj.Data + tabString);
				}
			}
		}
		/// <summary>
		/// Reads the function's first dword. A value other than all ones is looked up in the PCI
		/// table by swapping its 16-bit halves: 0x12348086 becomes "80861234". The last matching
		/// row sets the name and ECS flag. An all-ones read gives "Unknown Device", and a failed
		/// scan changes nothing.
		/// </summary>
		public void CheckECS(int busNumber, int deviceNumber, int functionNumber)
		{
			ulong value = 0x0;
			if (m_objPCIDeviceFactory.BusScan(1, busNumber, deviceNumber, functionNumber, false, 0, ref value))
			{
				if (value != 0xFFFFFFFF)
				{
					string hexValue = value.ToString("X");
					if (hexValue.Length < 8)
					{
						// The two substrings below need exactly eight hex digits.
						hexValue = m_objPCIDeviceFactory.PadLeftZeros(hexValue);
					}
					string HighVal = hexValue.Substring(4, 4);
					string LowValue = hexValue.Substring(0, 4);

					string strdidvid = HighVal.ToString() + LowValue.ToString();
					System.Data.DataRow[] drArr = DataStore.DataSetPCI.Tables[1].Select("VidDid='" + (strdidvid) + "'");
					System.Collections.IEnumerator myEnumerator = drArr.GetEnumerator();
					while (myEnumerator.MoveNext())
					{
						System.Data.DataRow dr = (System.Data.DataRow)myEnumerator.Current;
						m_deviceName = dr.ItemArray.GetValue(2).ToString();
						if (dr.ItemArray.GetValue(3) != System.DBNull.Value)
						{
							// A null or zero in column 3 means no ECS.
							if (Convert.ToInt32(dr.ItemArray.GetValue(3).ToString()) == 0)
							{
								m_ECS = false;
							}
							else
							{
								m_ECS = true;
							}
						}
						else
						{
							m_ECS = false;
						}
					}
				}
				else
				{
					m_deviceName = "Unknown Device";
				}
			}
		}

		#region IHDTController members
		public ControllerData ControllerData
		{
			get
			{
				return this.info;
			}
			// Values of other types are ignored. A matching value restores the cells and flags and
			// rebuilds the display bytes, but the grid waits for GetHDTMultiBytes.
			set
			{
				if (value is PCIConfigControllerData)
				{
					info = value as PCIConfigControllerData;
					m_readerMode = true;
					m_PCICellList = info.cellList;
					m_ECS = info.ecs;
					m_deviceName = info.deviceName;
					RetrieveData();
				}
			}

		}

		/// <summary>
		/// Rebuilds the display bytes from the current cell list.
		/// </summary>
		public void RetrieveData()
		{
			CreatePCIDisplayByte();
		}
        #endregion
    }

}
