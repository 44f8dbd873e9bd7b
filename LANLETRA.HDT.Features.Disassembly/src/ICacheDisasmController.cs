/*
 * Reads instruction bytes straight out of each core's instruction cache, optionally falling back
 * to the L2 cache, and hands them to a per-core ICacheDisasmData for disassembly and editing.
 * ReadTarget turns an address into a tag and a line index. It then probes every way of the tag
 * array through JTAG batches until it finds a valid matching tag, and batch-reads all banks of
 * that line. WriteTarget goes the other way: it collects the lines whose bytes were edited and
 * writes each back to the array it came from. Per-core state lives in one serializable
 * ControllerData object, indexed by package and core.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.Disassembly
{
	public class ICacheDisasmController : MemDisasmController
	{
		/// <summary>
		/// Holds the per-core ICacheDisasmData, indexed [package][core]; this is the object the
		/// ControllerData property exposes and replaces.
		/// </summary>
		private ICacheDisasmControllerData m_controllerData;
		/// <summary>
		/// Per-core cache arrays, indexed [package][core] like m_controllerData.m_icd: instruction
		/// cache data and tag, then L2 data and L2 tag.
		/// </summary>
		private CacheArray[][] m_icData, m_icTagA, m_l2Data, m_l2Tag;

		public ICacheDisasmController()
		{
			m_instrNodesList = new ArrayList();
			Platform plat = Platform.Current;

			m_controllerData = new ICacheDisasmControllerData();
			m_controllerData.m_icd = new ICacheDisasmData[plat.Count][];
			m_icData = new CacheArray[plat.Count][];
			m_icTagA = new CacheArray[plat.Count][];
			m_l2Data = new CacheArray[plat.Count][];
			m_l2Tag = new CacheArray[plat.Count][];

			for (int p = 0; p < plat.Count; ++p)// packages
			{
				m_controllerData.m_icd[p] = new ICacheDisasmData[plat[p].Count];
				m_icData[p] = new CacheArray[plat[p].Count];
				m_icTagA[p] = new CacheArray[plat[p].Count];
				m_l2Data[p] = new CacheArray[plat[p].Count]; 
				m_l2Tag[p] = new CacheArray[plat[p].Count]; 

				for (int c = 0; c < plat[p].Count; ++c)// cores
				{
					// The arrays are looked up by fixed IDs, and these four serve every ReadTarget
					// and WriteTarget call for this core.
					m_icData[p][c] = plat[p, c].CacheArray.CacheArrayByID(17);
					m_icTagA[p][c] = plat[p, c].CacheArray.CacheArrayByID(15);
					m_l2Data[p][c] = plat[p, c].CacheArray.CacheArrayByID(31);
					m_l2Tag[p][c] = plat[p, c].CacheArray.CacheArrayByID(30);

					CacheDisplayField icData = null;
					CacheDisplayField l2Data = null;
					// The field named Data gives the bit range of the instruction bytes within a
					// data entry; if no field has that name, the variable stays null.
					foreach (CacheDisplayField cdf in m_icData[p][c].DisplayFields)
					{
						if (cdf.Name == "Data")
						{
							icData = cdf;
							break;
						}
					}
					foreach (CacheDisplayField cdf in m_l2Data[p][c].DisplayFields)
					{
						if (cdf.Name == "Data")
						{
							l2Data = cdf;
							break;
						}
					}

					// Each core's data object receives both field ranges, because a single read
					// can mix IC lines and L2 lines.
					m_controllerData.m_icd[p][c] = new ICacheDisasmData(icData, l2Data);
				}
			}
		}

		public int[] CoresPerNode { get { return m_controllerData.m_coresPerNode; } }

		public ArrayList Data(int node, int core)
		{
			return m_controllerData.m_icd[node][core].DisasmInstrList;
		}

		public bool IsDirty(int node, int core)
		{
			return m_controllerData.m_icd[node][core].IsDirty();
		}

		public ulong StartAddress(int node, int core)
		{
			return m_controllerData.m_icd[node][core].StartAddress;
		}

		protected bool IsValidInstrIndex(int node, int core, int index)
		{
            ArrayList instrList = Data(node, core);

            if (instrList != null && instrList.Count <= index)
            return false;
            else
            return true;
		}

		/// <summary>
		/// Reports the code size of the first decoded instruction, and falls back to 64-bit when
		/// nothing has been decoded.
		/// </summary>
		public CODE_SIZE GetCodeSize(int node, int core)
		{
			CODE_SIZE codeSize = CODE_SIZE.CODESIZE_64;
			if (m_controllerData.m_icd[node][core].DisasmInstrList.Count > 0)
				codeSize = ((InstructionNode)m_controllerData.m_icd[node][core].DisasmInstrList[0]).CodeSize;

			return codeSize;
		}

		public void SetCodeSize(int node, int core, int instrIndex, CODE_SIZE codeSize)
		{
			m_controllerData.m_icd[node][core].SetCodeSize(instrIndex, codeSize);
		}

        /// <summary>
        /// Cache-backed rows never show a breakpoint, so both breakpoint queries answer false.
        /// </summary>
        public override bool IsHwBpSet(int row, ref bool bpEnable)
        {
            return false;
        }

        public override bool IsSwBpSet(int row, ref bool bpEnable)
        {
            return false;
        }

		/// <summary>
		/// The parameterless read does nothing; the per-core overload below does the real work.
		/// </summary>
		public override bool ReadTarget()
		{
			return true;
		}

		/// <summary>
		/// Reads numlines lines, starting at the line that holds address, and reloads that core's
		/// data object with every byte marked REFRESHED. Returns the number of collected entries
		/// divided by 8, rounded up: 20 entries give 3, and none give 0.
		/// </summary>
		public int ReadTarget(int node, int core, ulong address, ulong numlines)
		{
            ArrayList cacheData = new ArrayList();
            bool displayL2Cache = Functions.HDTProperties.PropertyPage.GetBool(FeatureNames.ICacheDisassemblyForm, "Display L2Cache");

            //loop through all of the cache lines needed to disassemble all bytes.
            ulong tag = HDTUtilities.GetBitsValue(address, m_icTagA[node][core].GetField("Tag").StartBit,
					m_icTagA[node][core].GetField("Tag").EndBit);
            ulong index = HDTUtilities.GetBitsValue(address, m_icData[node][core].GetField("Index").StartBit, 
					m_icData[node][core].GetField("Index").EndBit);
            // bankOffset is the address's low bits up to the top of the Bank field, that is, its
            // byte offset within the line; subtracting it gives the start address passed on below.
            ulong bankOffset = HDTUtilities.GetBitsValue(address, 0, m_icData[node][core].GetField("Bank").EndBit);

			int way = 0;
            // Line indexes run from index to index + numlines - 1, and each is searched with the
            // tag taken from address.
            for (ulong l = index; l < index + numlines; ++l)
            {
                way = 0;
				//search all ways in IC-Tag to find matching tag
                for (; way < m_icTagA[node][core].MaxWay; ++way)
                {
                    // Reset clears earlier field values before WAY and Index select the tag entry
                    // to read.
                    m_icTagA[node][core].Reset();
                    m_icTagA[node][core].SetFieldValue("WAY", (ulong)way);
                    m_icTagA[node][core].SetFieldValue("Index", l);
                    ArrayList icTagRdRegs = m_icTagA[node][core].ReadBatchElements;
                    BatchElement[] icTagValue = JTagLib.Current.HDT_DoBatch(icTagRdRegs);
                    // The batch results are stored back so that GetField returns the values just
                    // read from hardware.
                    icTagRdRegs = new ArrayList(icTagValue);
                    m_icTagA[node][core].ReadBatchElements = icTagRdRegs;

                    //if matching tag is found, break out of loop 
                    if (m_icTagA[node][core].GetField("Tag").Value == tag && m_icTagA[node][core].GetField("V").Value == 1)
                        break;
                }

                // way stays below MaxWay only when the search loop broke on a hit.
                if (way < m_icTagA[node][core].MaxWay)
                {
                    // read the data from the Instruction Cache Data array
					ArrayList icDataRdRegs = m_icData[node][core].BatchRead(way, (int)l, 1, m_icData[node][core].MaxBank);
					foreach (CacheData CacheLine in icDataRdRegs)
					{
						cacheData.Add(new DisassemblyCacheData(DisassemblyCacheData.CacheDataType.ICData, CacheLine));
					}
				}
				else
				{
					// if tag is NOT found in the IC, check L2
					if (!displayL2Cache)
						break;

					// On an IC miss with L2 display turned off, the whole line loop has already
					// stopped. Otherwise the L2 tag array is searched with the same tag and line
					// index.
					way = 0;
					for (; way < m_l2Tag[node][core].MaxWay; ++way)
					{
						// search all ways of L2 tag to find matching tag
						m_l2Tag[node][core].Reset();
						m_l2Tag[node][core].SetFieldValue("WAY", (ulong)way);
						m_l2Tag[node][core].SetFieldValue("Index", l);
						ArrayList l2TagRdRegs = m_l2Tag[node][core].ReadBatchElements;
						BatchElement[] l2TagValue = JTagLib.Current.HDT_DoBatch(l2TagRdRegs);
						l2TagRdRegs = new ArrayList(l2TagValue);
						m_l2Tag[node][core].ReadBatchElements = l2TagRdRegs;

						// if matching tag is found, break out of loop 
						if (m_l2Tag[node][core].GetField("Tag").Value == tag && m_l2Tag[node][core].GetField("V").Value == 1)
							break;
					}
				
					// An L2 miss also ends the loop, so the result holds only the lines read
					// before the first line that was found in neither cache.
					if(way >= m_l2Tag[node][core].MaxWay)
						break;

					ArrayList l2DataRdRegs = m_l2Data[node][core].BatchRead(way, (int)l, 1, m_l2Data[node][core].MaxBank);
					foreach (CacheData CacheLine in l2DataRdRegs)
					{
						cacheData.Add(new DisassemblyCacheData(DisassemblyCacheData.CacheDataType.L2Data, CacheLine));
					}
				}
            }

            // Data starts at the line boundary, and bankOffset tells the data object where the
            // requested address falls; every read resets the code size to 64-bit.
            m_controllerData.m_icd[node][core].ResetValues(address - bankOffset, bankOffset, cacheData, CODE_SIZE.CODESIZE_64, VALUE_STATUS.REFRESHED);
            return (cacheData.Count + 7) / 8;
        }

		/// <summary>
		/// Writes edited lines back only when JTagOperation.IsDBReadyAssertedAll() holds; otherwise
		/// nothing is sent and the method returns false.
		/// </summary>
		public bool WriteTarget(int node, int core)
		{
			bool batchSent = false;
			if (JTagOperation.IsDBReadyAssertedAll())
			{
				ArrayList icCacheLine = new ArrayList();
				ArrayList l2CacheLine = new ArrayList();

				// Reading DirtyCacheData also copies the edited bytes into the chunks' CacheData,
				// so it has to come before the batch writes.
				ArrayList dirtyData = m_controllerData.m_icd[node][core].DirtyCacheData;
				foreach (DisassemblyCacheData cd in dirtyData)
				{
					if (cd.DataType == DisassemblyCacheData.CacheDataType.ICData)
						icCacheLine.Add(cd.CacheData);
					else if (cd.DataType == DisassemblyCacheData.CacheDataType.L2Data)
						l2CacheLine.Add(cd.CacheData);
				}
				if (icCacheLine.Count > 0)
					m_icData[node][core].BatchWrite(icCacheLine);
				if (l2CacheLine.Count > 0)
					m_l2Data[node][core].BatchWrite(l2CacheLine);

				// States move from DIRTY to WRITTEN only after both arrays have been written.
				m_controllerData.m_icd[node][core].WriteTarget();

				batchSent = true;
			}
			return batchSent;
		}

		public HDTLib.ControllerData ControllerData
		{
			get 
			{
				return m_controllerData; 
			}
			set 
			{
				// A value of any other type is logged and ignored, and the current data stays in
				// place.
				if (value is ICacheDisasmControllerData)
				{
					// An incoming object that differs from the current one is flagged as reader
					// mode before it takes over.
					if (!m_controllerData.Equals(value))
						((ICacheDisasmControllerData)value).m_readerMode = true;
					m_controllerData = value as ICacheDisasmControllerData;
					// Deserialized data carries only the cache chunks, so each core's bytes and
					// instruction list are rebuilt here. Every byte comes back DIRTY, which makes
					// every line count as edited for the next WriteTarget.
					for (int p = 0; p < m_controllerData.m_coresPerNode.Length; ++p)
						for (int c = 0; c < m_controllerData.m_coresPerNode[p]; ++c)
							m_controllerData.m_icd[p][c].ResetValues(VALUE_STATUS.DIRTY);
				}
				else
					Logger.log.Error("ERROR");
			}
		}
		/// <summary>
		/// Serializable container for the per-core data objects; ISerializable is listed again so
		/// that the formatter reaches this class's GetObjectData.
		/// </summary>
		[Serializable()]
		public class ICacheDisasmControllerData : HDTLib.ControllerData, ISerializable
		{
			internal ICacheDisasmData[][] m_icd;

			public ICacheDisasmControllerData() { }

			public ICacheDisasmControllerData(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
				// Restores the jagged per-core array saved under the same key that GetObjectData
				// writes.
				m_icd = (ICacheDisasmData[][])info.GetValue("Controller_disasmData", typeof(ICacheDisasmData[][]));
			}

			public new void GetObjectData(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
			{
				// The base data is written first, then the per-core array.
				base.GetObjectData(info, context);

				info.AddValue("Controller_disasmData", m_icd);
			}
		}
	}
}
