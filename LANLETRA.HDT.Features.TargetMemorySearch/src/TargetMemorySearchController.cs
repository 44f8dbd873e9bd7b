/*
 * Searches a range of target memory for a byte sequence, given either as opcode bytes or as a
 * string, and collects the formatted address of each hit. SearchMemory checks the pattern, has the
 * SPBMemDisasmObj set up and read the range, then passes the data to Search in ByteChunk-sized
 * pieces through m_memDump_OnMemBlockRead. That happens either in a direct loop or, with the smart
 * progress bar on and more data than one chunk, through the object's OnMemBlockRead event. Search
 * keeps the number of pattern bytes matched so far in m_indexOfSearchData between calls, so a hit
 * split across two chunks is still found. GetAddressString turns each hit's offset into masked
 * address text.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;

//--------------------------------------------------------------------------
namespace LANLETRA.HDT.Features.TargetMemorySearch
{
	//----------------------------------------------------------------------
	public enum SEARCHBY { OPCODE, STRING };

	public class TargetMemorySearchController : IHDTController
	{
		//------------------------------------------------------------------
		#region PRIVATE MEMBER VARIABLES
		private SPBMemDisasmObj m_memDump;
		private int	m_refreshDataNode;
		private int	m_refreshDataCore;
		private Core m_core;
		private ulong m_segmentValue;
		private ulong m_segOffsValue;
		private ADDRESS_TYPE m_addrType;
		private uint m_numOfBytes;
		private bool m_autoPhysType;
		private ulong m_physTypeVal;
		private ulong m_offsetValue;
		private DataDisplayType m_displaySize;
		private string m_addrMask;
		private string m_segMask;
		private string m_physAddrMask;
		private byte[] m_opcodeData;
		private string m_stringData;
		private bool m_isOpcodeSearch;
		private ArrayList m_addList;
		private uint m_bytesSearched;
		private bool m_useSPB;
		/// <summary>
		/// Chunk size for direct reads, taken once from the dump object's SPB threshold in the
		/// constructor.
		/// </summary>
		private uint m_chunkOfBytes;
		/// <summary>
		/// Number of pattern bytes already matched; it carries over between Search calls and is
		/// reset to 0 at the start of each SearchMemory.
		/// </summary>
		private int m_indexOfSearchData;
		#endregion
		
		//------------------------------------------------------------------
		#region PUBLIC CLASS FUNCTIONS
		//------------------------------------------------------------------
		public TargetMemorySearchController()
		{
			m_memDump	= new SPBMemDisasmObj();
			m_memDump.UseSPB = false;
			// Routes block-read notifications into the same handler the direct loop calls, so both
			// paths search and count in the same way.
			m_memDump.OnMemBlockRead += new SPBMemDisasmObj.MemBlockReadDelegate(m_memDump_OnMemBlockRead);

			m_addList = new ArrayList();
			m_bytesSearched = 0;
			m_chunkOfBytes = m_memDump.SPBThreshold;
			m_useSPB = false;
			m_indexOfSearchData = 0;
			m_stringData = "";
		}

		public Core GetCore(int nNode, int nCore)
		{
			// Looks up the core by node and core index on the current platform; m_core is left
			// unchanged.
			return Platform.Current[nNode, nCore];
		}
		#endregion
		//------------------------------------------------------------------
		#region PUBLIC CLASS PROPERTIES
		public int RefreshDataNode
		{
			get { return m_refreshDataNode;  }
			set { m_refreshDataNode = value; }
		}

		public int RefreshDataCore
		{
			get { return m_refreshDataCore;  }
			set { m_refreshDataCore = value; }
		}

		public Core core
		{
			get { return m_core;  }
			set { m_core = value; }
		}

		public ulong SegmentValue
		{
			get { return m_segmentValue;  }
			set { m_segmentValue = value; }
		}

		public ulong SegmentOffsetValue
		{
			get { return m_segOffsValue;  }
			set { m_segOffsValue = value; }
		}

		public ADDRESS_TYPE AddressType
		{
			get { return m_addrType;  }
			set { m_addrType = value; }
		}

		public uint NumOfBytes
		{
			get { return m_numOfBytes;  }
			set { m_numOfBytes = value; }
		}

		public bool AutoPhysType
		{
			get { return m_autoPhysType;  }
			set { m_autoPhysType = value; }
		}

		public ulong PhysTypeValue
		{
			get { return m_physTypeVal;  }
			set { m_physTypeVal = value; }
		}

		public ulong OffsetValue
		{
			get { return m_offsetValue;  }
			set { m_offsetValue = value; }
		}

		public DataDisplayType DisplaySize
		{
			get { return m_displaySize;  }
			set { m_displaySize = value; }
		}

		public string AddressMask
		{
			get { return m_addrMask;  }
			set { m_addrMask = value; }
		}

		public string SegmentMask
		{
			get { return m_segMask;  }
			set { m_segMask = value; }
		}

		public string PhysAddrMask
		{
			get { return m_physAddrMask;  }
			set { m_physAddrMask = value; }
		}

		public byte[] OpcodeData
		{
			get { return m_opcodeData;  }
			set { m_opcodeData = value; }
		}

		public string StringData
		{
			get { return m_stringData;  }
			set { m_stringData = value; }
		}

		public bool IsOpcodeSearch
		{
			get { return m_isOpcodeSearch;  }
			set { m_isOpcodeSearch = value; }
		}

		public ArrayList AddressList
		{
			// Reference to the live result list, which is cleared at the start of every
			// SearchMemory.
			get { return m_addList;  }
		}

		public uint NumOfBytesSearched
		{
			get { return m_bytesSearched;  }
			set { m_bytesSearched = value; }
		}

		public uint ByteChunk
		{
			get { return m_chunkOfBytes; }
		}

		public bool UseSmartProgressBar
		{
			get { return m_useSPB; }
			set { m_useSPB = value; }
		}

		/// <summary>
		/// Read the Target memory and return any error message.
		/// </summary>
		public string SearchMemory()
		{
			// Results and the searched-byte count are cleared first, so they are also reset when
			// the pattern check below returns early.
			m_addList.Clear();
			NumOfBytesSearched = 0;

			if (IsOpcodeSearch)
			{
				if (OpcodeData == null || OpcodeData.Length <= 0)
					return "No Opcode data to search";
			}
			else
			{
				if (StringData == String.Empty)
					return "No string data to search";
			}
			
			m_indexOfSearchData = 0;
			m_memDump.SetupMemTypeRegs = true;

			string errMsg = "";
			// A Create failure records its message but the read still runs; if ReadTarget also
			// fails, its message replaces this one.
			if (!m_memDump.Create(m_core, m_segmentValue, m_segOffsValue, m_addrType, m_numOfBytes, m_autoPhysType, m_physTypeVal, m_offsetValue))
				errMsg = m_memDump.ErrorMessage;

			m_memDump.UseSPB = m_useSPB;
			m_memDump.SPBTitle = "Searching Memory";

			if (!m_memDump.ReadTarget())
				errMsg = m_memDump.ErrorMessage;

			// The dump's own byte count replaces the requested one, so Search clamps each chunk to
			// what was actually read.
			NumOfBytes = m_memDump.NumOfBytes;
			//if chunks size is bigger than the amount of data read then read direct
			if (!m_useSPB || (m_useSPB && NumOfBytes <= ByteChunk))
			{
				do
				{
					// Each pass asks for a full ByteChunk at the current count, and the handler
					// adds that full amount, so the loop ends once the count reaches or passes
					// NumOfBytes. With NumOfBytes 100 and ByteChunk 64, calls run at offsets 0 and
					// 64, and the second searches 36 bytes.
					m_memDump_OnMemBlockRead(m_memDump, m_bytesSearched, (uint)ByteChunk);

				} while (m_bytesSearched < NumOfBytes);
			}
			return errMsg;
		}

		/// <summary>
		/// Returns false without searching if the bytes can't be fetched or the pattern is empty;
		/// otherwise it returns true, with hits appended to m_addList.
		/// </summary>
		private bool Search(uint offset, uint bytesToRead)
		{
			//Get the chunk of data to search
			if ((offset + bytesToRead) > NumOfBytes)
				bytesToRead = NumOfBytes - offset;

			byte[] dataRead = m_memDump.GetMemBytes(offset, bytesToRead);
			if (dataRead == null)
				return false;

			if (IsOpcodeSearch)
			{
				if (m_opcodeData == null || m_opcodeData.Length == 0)
					return false;

				for (int i=0; i<dataRead.Length; i++)
				{
					// On a mismatch after a partial match, falls back to the longest prefix that
					// is still matched instead of starting over, so no start position is skipped.
					// With pattern AAB and data AAAB, the third A mismatches B at index 2, falls
					// back to 1, then matches, and the hit is reported at the second A.
					while (m_indexOfSearchData != 0 && dataRead[i] != m_opcodeData[m_indexOfSearchData])
						m_indexOfSearchData = FallbackIndex(delegate(int n) { return m_opcodeData[n]; }, m_indexOfSearchData);

					if (dataRead[i] == m_opcodeData[m_indexOfSearchData])
					{
						if (m_indexOfSearchData == (m_opcodeData.Length - 1)) //last byte checked
						{
							// The start is the current position minus the bytes matched before it,
							// which may lie in an earlier chunk: a 4-byte match ending at i=1 of
							// the chunk at offset 64 starts at 62.
							string strAdd = GetAddressString(offset + (ulong)i - (ulong)m_indexOfSearchData);
							m_addList.Add(strAdd);
							// Resetting to 0 after a hit means hits never overlap: AA in AAA is
							// reported once, at offset 0.
							m_indexOfSearchData = 0;
						}
						else
						{
							m_indexOfSearchData++;
						}
					}
					else if (m_indexOfSearchData != 0)
					{
						m_indexOfSearchData = 0;
					}
				}
			}
			else
			{
				if (m_stringData == String.Empty)
					return false;

				for (int i=0; i<dataRead.Length; i++)
				{
					// Same matcher as the opcode branch; each character is compared by its value
					// cast to byte.
					while (m_indexOfSearchData != 0 && dataRead[i] != (byte)m_stringData[m_indexOfSearchData])
						m_indexOfSearchData = FallbackIndex(delegate(int n) { return (byte)m_stringData[n]; }, m_indexOfSearchData);

					if (dataRead[i] == (byte)m_stringData[m_indexOfSearchData])
					{
						if (m_indexOfSearchData == (m_stringData.Length - 1)) //last byte checked
						{
							string strAdd = GetAddressString(offset + (ulong)i - (ulong)m_indexOfSearchData);
							m_addList.Add(strAdd);
							m_indexOfSearchData = 0;
						}
						else
						{
							m_indexOfSearchData++;
						}
					}
					else
					{
						m_indexOfSearchData = 0;
					}
				}
			}
			return true;
		}

		// Length of the longest proper prefix of the pattern that is also a suffix of its
		// first 'matched' bytes.
		private static int FallbackIndex(Converter<int, byte> pattern, int matched)
		{
			// Tries each length k from matched-1 down to 1, comparing the pattern's first k bytes
			// with the k bytes ending at position matched-1. It returns the first k that agrees,
			// or 0, so each call costs time quadratic in matched.
			for (int k = matched - 1; k > 0; k--)
			{
				bool same = true;
				for (int j = 0; j < k && same; j++)
					same = pattern(j) == pattern(matched - k + j);
				if (same)
					return k;
			}
			return 0;
		}

		private string GetAddressString(ulong offset)
		{
			string segmentAdd;
			string physAdd;
			segmentAdd = "";
			physAdd = "";
			// Only address types whose underlying value is 2 or more get a segment part; for the
			// others the text is just the masked address.
			if ( (int)m_memDump.AddressType >= 2 )
			{
				string shortString  = System.Convert.ToString((long)m_memDump.Segment, 16);
				segmentAdd = HDTMaskEdit.MaskData( shortString, m_segMask);
			}

			// Offsets are relative to the dump's start, so StartAddress 0x1000 and offset 0x10
			// give the hex text 1010 before masking.
			ulong address  = m_memDump.StartAddress + offset;

			physAdd = HDTMaskEdit.MaskData(System.Convert.ToString((long)address, 16), m_physAddrMask);
			// The segment and address texts are joined and then masked again with the overall
			// address mask.
			return HDTMaskEdit.MaskData(segmentAdd + physAdd, m_addrMask);
		}
		#endregion

		//------------------------------------------------------------------
		#region EVENT HANDLERS
		private void m_memDump_OnMemBlockRead(object sender, uint offset, uint numBytes)
		{
			Search(offset, numBytes);
			// This running count is both the offset of the next direct chunk and what ends the
			// loop in SearchMemory.
			NumOfBytesSearched += numBytes;
		}
		
		public ControllerData ControllerData
		{
			get
			{
				// Each get builds a new data object and set discards its value, so nothing is
				// stored here.
				return new TargetMemorySearchControllerData();
			}
			set
			{
			}
		}
		#endregion
	}
}
