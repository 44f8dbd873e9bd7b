/*
 * Keeps the bytes from one core's cache read as a flat array with one state per byte, and
 * disassembles them from the requested address onward. Each cache entry, IC or L2, contributes one
 * 8-byte chunk, so chunk i/8 of m_cacheData backs bytes i to i+7 of m_data. ResetValues rebuilds
 * the bytes from the chunks, and SetMemByte edits bytes and marks them DIRTY. DirtyCacheData
 * copies edited chunks back into their CacheData for the controller to write, and WriteTarget then
 * flags them WRITTEN. Only the chunks and layout fields are serialized, and ResetValues rebuilds
 * the bytes from them.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;

using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.Disassembly
{
	[Serializable()]
	public class ICacheDisasmData : DisasmDataObj, ISerializable
	{
		/// <summary>
		/// Byte offset of the requested address within m_data, where disassembly begins.
		/// </summary>
		private uint m_offset;
		private byte[] m_data;
		/// <summary>
		/// Holds one state per byte of m_data; ResetValues sizes it to match.
		/// </summary>
		private VALUE_STATUS[] m_state;
		private CODE_SIZE m_codeSize;
		/// <summary>
		/// Source entries in read order; entry n supplies bytes 8n to 8n+7.
		/// </summary>
		private DisassemblyCacheData[] m_cacheData;
		private CacheDisplayField m_icData;
		private CacheDisplayField m_l2Data;

		public ICacheDisasmData(CacheDisplayField icData, CacheDisplayField l2Data)
		{
			m_icData = icData;
			m_l2Data = l2Data;
			// setup the members, using some defaults values.
			m_cacheData = new DisassemblyCacheData[0];
			this.m_start_address = 0;
			this.m_offset = 0;
			this.m_data = new byte[0];
			this.m_state = new VALUE_STATUS[0];
			this.m_disasmInstrList = new ArrayList();
			this.m_num_bytes = 0;
			this.m_codeSize = CODE_SIZE.CODESIZE_64;
		}
		/// <summary>
		/// Replaces the address, offset, code size and chunks with those from a new read, then
		/// rebuilds the bytes with the given state.
		/// </summary>
		public void ResetValues(ulong address, ulong offset, ArrayList cacheData, CODE_SIZE codeSize, VALUE_STATUS state)
		{
			this.m_start_address = address;
			this.m_offset = (uint)offset;
			this.m_codeSize = codeSize;
			m_cacheData = (DisassemblyCacheData[])cacheData.ToArray(typeof(DisassemblyCacheData));

			ResetValues(state);
		}
		public void ResetValues(VALUE_STATUS state)
		{
			// each cache line chunk yields 8 bytes of data
			ArrayList data = new ArrayList();
			foreach (DisassemblyCacheData dcd in m_cacheData)
			{
				ulong cacheLineData = 0;
				if (dcd.DataType == DisassemblyCacheData.CacheDataType.ICData)
				{
					// The data object's field bit range picks the instruction bytes out of the
					// entry; IC and L2 entries may use different ranges.
					cacheLineData = dcd.CacheData.Data.GetBits(m_icData.StartBit, m_icData.EndBit);
				}
				else
				{
					cacheLineData = dcd.CacheData.Data.GetBits(m_l2Data.StartBit, m_l2Data.EndBit);
				}

				// Bytes are taken lowest first: a value of 0x1122334455667788 yields 0x88, 0x77
				// and so on down to 0x11.
				for (int i = 0; i < 64; i += 8)
				{
					data.Add((byte)HDTUtilities.GetBitsValue(cacheLineData, i, i + 7));
				}
			}
			m_data = (byte[])data.ToArray(typeof(byte));
			m_state = new VALUE_STATUS[m_data.Length];
			for (int i = 0; (i < m_data.Length); ++i)
				m_state[i] = state;
			m_num_bytes = (uint)m_data.Length;
			// The instruction list is cleared so that disassembly rebuilds it from scratch.
			this.m_disasmInstrList.Clear();
			// m_offset is the offset of the specified address within the data read,
			// so the disassembly starts there and covers m_num_bytes - m_offset bytes.
			this.DisassembleMemChunck(m_offset, m_codeSize, m_num_bytes - m_offset);
		}

		/// <summary>
		/// Builds the list of chunks that hold at least one DIRTY byte. Each such chunk's eight
		/// current bytes are written back into its CacheData in the same low-byte-first order, so
		/// the chunks themselves change, while the byte states are left as they are.
		/// </summary>
		public ArrayList DirtyCacheData
		{
			get
			{
				ArrayList dirtyData = new ArrayList();
				for (int i = 0; i < m_data.Length; i+= 8)
				{
					for(int j = 0; j < 8; ++j)
					{
						if (m_state[i + j] == VALUE_STATUS.DIRTY)
						{
							ulong cmcData = 0;
							for (int k = 0; k < 8; ++k)
								HDTUtilities.SetBitsValue(ref cmcData, k * 8, k * 8 + 7, m_data[k + i]);
							if (m_cacheData[i/8].DataType == DisassemblyCacheData.CacheDataType.ICData)
							{
								m_cacheData[i/8].CacheData.Data.SetBits(cmcData, m_icData.StartBit, m_icData.EndBit);
							}
							else if (m_cacheData[i / 8].DataType == DisassemblyCacheData.CacheDataType.L2Data)
							{
								m_cacheData[i/8].CacheData.Data.SetBits(cmcData, m_l2Data.StartBit, m_l2Data.EndBit);
							}
							dirtyData.Add(m_cacheData[i/8]);
							// One dirty byte is enough to take the whole chunk, and the break
							// keeps the chunk from being added twice.
							break;
						}
					}
				}
				return dirtyData;
			}
		}

		/// <summary>
		/// Stops scanning at the first DIRTY byte.
		/// </summary>
		public bool IsDirty()
		{
			bool dirty = false;
			for(int i = 0; i < m_state.Length && !dirty; ++i)
			{
				if (m_state[i] == VALUE_STATUS.DIRTY)
					dirty = true;
			}
			return dirty;
		}
		public void SetCodeSize(int instrIndex, CODE_SIZE codeSize)
		{
			// Changing the first instruction's size also sets the size that ResetValues uses when
			// it disassembles again.
			if (instrIndex == 0)
			{
				m_codeSize = codeSize;
			}
			GenerateDisasmInstructions(instrIndex, codeSize);
			
		}
	
		public override ulong PhysicalAddress(uint offset)
		{
			return m_start_address;
		}

		public override bool ReadTarget()
		{
			// NO OP. Has to be implemented as this is an abstract class.
			return false;
		}

		public override byte GetMemByte(uint offset)
		{
			return m_data[offset];
		}

		/// <summary>
		/// Marking the byte DIRTY is what later makes DirtyCacheData pick up its chunk.
		/// </summary>
		public override uint SetMemByte(uint offset, byte memByte)
		{
			m_data[offset] = memByte;
			m_state[offset] = VALUE_STATUS.DIRTY;
			return (uint)memByte;
		}

		/// <summary>
		/// Reports the state of the byte at offset.
		/// </summary>
		public override VALUE_STATUS GetDataState(uint offset, uint numBytes)
		{
			return m_state[offset];
		}

		public void SetDataState(uint offset, uint numBytes, VALUE_STATUS state)
		{
			for (int i = 0; i < numBytes; i++)
				m_state[offset + i] = state;
		}

		/// <summary>
		/// Only changes states; the controller does the hardware write before it calls this.
		/// </summary>
		public override bool WriteTarget()
		{
			for (int i = 0; i < m_state.Length; ++i)
			{
				if (m_state[i] == VALUE_STATUS.DIRTY)
					m_state[i] = VALUE_STATUS.WRITTEN;
			}
			return true;
		}
		/// <summary>
		/// Builds a copy of the requested memory block from the cache instance, 
		/// passing this response to the caller of the method.
		/// </summary>
		public override byte[] GetMemBytes(uint offset, uint numBytes)
		{
			// numBytes is cut back so that the range ends at the end of m_data.
			if (m_data.Length < offset + numBytes)
				numBytes = (uint)(m_data.Length - offset);
			byte[] toBytes = new byte[numBytes <= NumOfBytes - (offset - m_offset) ? numBytes : NumOfBytes - (offset - m_offset)];
			Array.Copy(m_data, offset, toBytes, 0, numBytes);
			return toBytes;
		}

		public override uint SetMemBytes(uint offset, byte[] memBytes, bool setDirty)
		{
			return 0;
		}

		// Serializable Constructor
		public ICacheDisasmData(SerializationInfo info, StreamingContext context)
		{
			// m_data, m_state and m_num_bytes are not restored here; ResetValues(VALUE_STATUS)
			// must run before the bytes are used, as the controller's ControllerData setter does.
			m_disasmInstrList = new ArrayList();
            m_icData = (CacheDisplayField)info.GetValue("ICacheDisasmData_icData", typeof(CacheDisplayField));
            m_l2Data = (CacheDisplayField)info.GetValue("ICacheDisasmData_l2Data", typeof(CacheDisplayField));
            m_offset = (uint)info.GetValue("ICacheDisasmData_offset", typeof(uint));
            m_start_address = (UInt64)info.GetValue("ICacheDisasmData_address", typeof(UInt64));
            m_codeSize = (CODE_SIZE)info.GetValue("ICacheDisasmData_codeSize", typeof(CODE_SIZE));
            m_cacheData = (DisassemblyCacheData[])info.GetValue("ICacheDisasmData_cacheData", typeof(DisassemblyCacheData[]));
        }

		/// <summary>
		/// Saves the fields ResetValues needs to rebuild the bytes, under keys that match the
		/// serialization constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ICacheDisasmData_offset", m_offset);
			info.AddValue("ICacheDisasmData_address", m_start_address);
			info.AddValue("ICacheDisasmData_codeSize", m_codeSize);
			info.AddValue("ICacheDisasmData_cacheData", m_cacheData);
			info.AddValue("ICacheDisasmData_icData", m_icData);
            info.AddValue("ICacheDisasmData_l2Data", m_l2Data);
		}
	}
	/// <summary>
	/// Pairs a cache entry with the array it came from, so that its data field range and its
	/// write-back target can be chosen.
	/// </summary>
	[Serializable()]
	class DisassemblyCacheData : ISerializable
	{
		public enum CacheDataType
		{
			L2Data,
			ICData
		}
		private CacheDataType m_dataType;
		private CacheData m_cacheData;
		public DisassemblyCacheData(CacheDataType dataType, CacheData cacheData)
		{
			m_cacheData = cacheData;
			m_dataType = dataType;
		}

		public CacheDataType DataType { get { return m_dataType; } }
		public CacheData CacheData { get { return m_cacheData; } }
		// Serializable Constructor
		public DisassemblyCacheData(SerializationInfo info, StreamingContext context)
		{
			m_dataType = (CacheDataType)info.GetValue("CacheData_dataType", typeof(CacheDataType));
			m_cacheData = (CacheData)info.GetValue("CacheData_cacheData", typeof(CacheData));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CacheData_dataType", m_dataType);
			info.AddValue("CacheData_cacheData", m_cacheData);
		}
	}
}
