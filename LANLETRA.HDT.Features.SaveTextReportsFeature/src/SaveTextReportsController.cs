using System;
using System.Collections;
using System.IO;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Features.PCIDeviceSearch;
using LANLETRA.HDT.Features.Registers;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using System.Windows.Forms;


namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	/// <summary>
	/// AUTO is resolved when writing the disassembly, from the operating mode of node 0, core 0.
	/// </summary>
	public enum OP_MODE { MODE16, MODE32, MODE64, AUTO };             // 0 for 16 bit, 1 for 32 bit, 2 for 64 bit and 3 for Automatic detection

	[Serializable]
	public class SaveTextReportsController : IHDTController
	{

		private bool GPRchk = false;          // general purpose registers
		private bool GPRCchk = false;           // gen purpose registers compact
		private bool rIPchk = false;          // instruction pointer
		private bool MSRchk = false;          // model specific registers
        private bool SBRchk = false;           // segment base registers
		private bool MemDumpchk = false;        // memory
		private bool MemDisasmchk = false;      // disassembly
		/// <summary>
		/// This is the number of display units per memory row. Bytes per row = ColsPerLine *
		/// (MemDisplaySize / 8); for example 8 columns of 16-bit units give 16 bytes per row.
		/// </summary>
		private int ColsPerLine = 8;
		private bool PCIchk = false;            // instructs if we should dump PCI regs
		/// <summary>
		/// The bus range is inclusive at both ends. If the end is below the start, the PCI section
		/// is skipped.
		/// </summary>
		private int PCIBusLow = 0;       // pci low bus number
		private int PCIBusHi = 255;        // pci hi bus number

		[NonSerialized]
		private System.IO.StreamWriter pciStream;
		private string fileName;
		private int[] nodecores;
		private int node;
		private int core;
		private string pciFilename = "";
		private bool pciAppend = false;
		/// <summary>
		/// When true, each PCI device is listed by its named registers rather than as a raw config
		/// space dump.
		/// </summary>
		public bool PCIRegsOnly = false;      // instructs if we should only write out PCI Regs
		public bool GPRCompactHeader = false;   // insturcts if we should over-ride the append text to file for the header header
		private bool m_useSPB = true;

		private bool ICacheChk = false;
		private bool DCacheChk = false;
		private bool L2CacheChk = false;

		// ADD new checkbox for Refresh Cache Values checkbox
		private bool RefreshCacheChk = false;

		private OP_MODE disasmBits = OP_MODE.AUTO;    // 0 for 16 bit, 1 for 32 bit, 2 for 64 bit and 3 for Automatic detection
		/// <summary>
		/// The size is in bits. The memory writer formats 8, 16, 32, 64, 80, 96 and 128.
		/// </summary>
		private int memDisplaySize = 8;        // default display size is 8 bit.

		/// <summary>
		/// The memory and disassembly objects are not serialized. After deserialization they are
		/// null and must be set again before a memory or disassembly section is written.
		/// </summary>
		[NonSerialized]
		private SPBMemDisasmObj m_MemObj = null;
		[NonSerialized]
		private SPBMemDisasmObj m_DisasmObj = null;


		public SaveTextReportsController()
		{
		}

		public int PCIDeviceBusStart
		{
			get { return PCIBusLow; }
			set { PCIBusLow = value; }
		}

		public int ColumnsPerLine
		{
			get { return ColsPerLine; }
			set { ColsPerLine = value; }
		}

		public int PCIDeviceBusEnd
		{
			get { return PCIBusHi; }
			set { PCIBusHi = value; }
		}

		public int MemDisplaySize
		{
			get { return memDisplaySize; }
			set { memDisplaySize = value; }
		}

		public bool GPRChecked
		{
			get { return GPRchk; }
			set { GPRchk = value; }
		}

		public bool GPRCompactChecked
		{
			get { return GPRCchk; }
			set { GPRCchk = value; }
		}
		public bool rIPChecked
		{
			get { return rIPchk; }
			set { rIPchk = value; }
		}

		public bool MSRChecked
		{
			get { return MSRchk; }
			set { MSRchk = value; }
		}

        public bool SBRChecked
        {
            get { return SBRchk; }
            set { SBRchk = value; }
        }

		public bool MemoryDumpChecked
		{
			get { return MemDumpchk; }
			set { MemDumpchk = value; }
		}

		public bool MemoryDisasmChecked
		{
			get { return MemDisasmchk; }
			set { MemDisasmchk = value; }
		}

		public bool ICacheChecked
		{
			get { return ICacheChk; }
			set { ICacheChk = value; }
		}

		public bool DCacheChecked
		{
			get { return DCacheChk; }
			set { DCacheChk = value; }
		}

		public bool L2CacheChecked
		{
			get { return L2CacheChk; }
			set { L2CacheChk = value; }
		}

		public bool RefreshCacheChecked
		{
			get { return RefreshCacheChk; }
			set { RefreshCacheChk = value; }
		}

		public bool PCIDeviceChecked
		{
			get { return PCIchk; }
			set { PCIchk = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public int[] NodesCores
		{
			get { return nodecores; }
			set { nodecores = value; }
		}

		public int Node
		{
			get { return node; }
			set { node = value; }
		}

		public int Core
		{
			get { return core; }
			set { core = value; }
		}

		// MEMORY DUMP SETTINGS OBJECT
		// ----------------------------
		//		Format of object is as follows
		//			StartAddress, NumOfBytes, AddressType
		//			
		//		StartAddress - UInt64 with the starting address of desired command
		//		NumOfBytes - ulong with the total number of bytes
		//		AddressType - segmented 16bit mode, 32 bit physical or 64bit physical
		// ----------------------------
		public SPBMemDisasmObj MemObject
		{
			get { return m_MemObj; }
			set { m_MemObj = value; }
		}

		// DISASM SETTINGS OBJECT
		// ----------------------------
		//		Format of object is as follows
		//			StartAddress, NumOfBytes, AddressType
		//			
		//		StartAddress - UInt64 with the starting address of desired disassembled command
		//		NumOfBytes - ulong with the total number of bytes
		//		AddressType - segmented 16bit mode, 32 bit physical or 64bit physical
		// ----------------------------
		public SPBMemDisasmObj DisasmObject
		{
			get { return m_DisasmObj; }
			set { m_DisasmObj = value; }
		}


		public OP_MODE DisasmOpMode
		{
			get { return disasmBits; }
			set { disasmBits = value; }
		}

		/// <summary>
		/// This is write only. The value is copied to the memory, disassembly and PCI search
		/// objects just before they read the target.
		/// </summary>
		public bool UseSPB
		{
			set { m_useSPB = value; }
		}

		// WriteRegistersToFile()
		// appendToExistingFile parameter instructs routine to overwrite or append to the destination file specified
		// returns - true if anything was written, false otherwise.
		public bool WriteRegistersToFile(string filename, bool appendToExistingFile, int node, int core)
		{

			// SaveTextFile receives the inverse of the caller's flag. After the first register
			// section writes, later sections pass false.
			bool append = !appendToExistingFile;
			bool docontinue = false;

			// write out the instruction pointer if selected
			if (rIPchk)
			{
				RegisterController rIP = new RegisterController();
				rIP.Init("rIP");
				rIP.Read(node,core);
				rIP.SaveTextFile(append, filename,node,core, false);
				append = false;
				docontinue = true;
			}

			// write out the gprs if selected
			if (GPRchk)
			{
				RegisterController gprc = new RegisterController();
				gprc.Init("GPRs");
				gprc.Read(node,core);
				gprc.SaveTextFile(append, filename,node,core, false);
				append = false;
				docontinue = true;
			}

			// Write out the MSRs if selected
			if (MSRchk)
			{
				RegisterController msrc = new RegisterController();
				msrc.Init(FeatureNames.MSRRegistersForm);
				msrc.Read(node,core);
				msrc.SaveTextFile(append, filename,node,core, false);
				append = false;
				docontinue = true;
			}

			// WRite out the seggment base registers
            if (SBRchk)
            {
                RegisterController sbrc = new RegisterController();
                sbrc.Init("SBRs");
                sbrc.Read(node, core);
                sbrc.SaveTextFile(append, filename, node, core, false);
                append = false;
                docontinue = true;
            }

			// write out the gprs compact if selected
			if (GPRCchk)
			{
				// The compact GPR section opens the file itself. It appends when the caller asked
				// for it or when an earlier register section has already written to the file.
				WriteGPRCompactToTextFile(filename, appendToExistingFile || docontinue,
					GPRCompactHeader || (docontinue && !appendToExistingFile), node, core);
				docontinue = true;
			}

			// Returns true if any register section was selected. WriteTextFile then makes every
			// later section append.
			return docontinue;
		}

		private void WriteGPRCompactToTextFile(string filename, bool appendToExistingFile, bool header, int node, int core)
		{
			RegisterController gprc = new RegisterController();
			// FileMode.Create truncates an existing file. FileMode.Append creates the file if it
			// is missing.
			FileMode mode = FileMode.Create;
			if(appendToExistingFile)
			{
				mode = FileMode.Append;
			}
			if(!File.Exists(filename))
			{
				appendToExistingFile=false;
			}

			FileStream stream = new FileStream(filename, mode, FileAccess.Write);
			StreamWriter stm = new StreamWriter(stream);

			// With Append the stream already starts at the end, and with Create the length is
			// zero, so this seek changes nothing in either case.
			stm.BaseStream.Seek(0, SeekOrigin.End);

			gprc.Init("GPRCompact");
			gprc.Read(node,core);

			string tmpString;

			// write out the header if append is not true or the text file doesn't exist yet
			if (header || appendToExistingFile == false || !File.Exists(filename))
			{
				stm.WriteLine("General Register (Compact)");
				// The view is indexed by node, then core, then register.
				for (int i = 0; i < gprc.groupsInfo1.view[node][core].Length; i++)
				{
					tmpString = ((HDTGridObject)gprc.groupsInfo1.view[node][core][i]).Name;
					tmpString = tmpString.PadRight(18, ' ');	// to get it inline with the uncompact version

					stm.Write(tmpString);
				}
				stm.WriteLine("");
			}

			// write out the compact GPR data
			for (int i = 0; i < gprc.groupsInfo1.view[node][core].Length; i++)
			{
				tmpString = ((HDTGridObject)gprc.groupsInfo1.view[node][core][i]).Data;
				tmpString = tmpString.PadRight(18, ' ');	// to get it inline with the uncompact version

				stm.Write(tmpString);
			}
			stm.WriteLine("");

			stm.Flush();
			stream.Close();
		}

		public bool WriteMemoryToFile(string filename, bool appendToExistingFile)
		{
			if (!MemoryDumpChecked)
			{
				return false;
			}

			MemObject.UseSPB = m_useSPB;
			MemObject.ReadTarget();

			FileMode mode = FileMode.Create;

			if (appendToExistingFile)
			{
				mode = FileMode.Append;
			}

			FileStream stream = new FileStream(filename, mode, FileAccess.Write);
			StreamWriter stm = new StreamWriter(stream);

			// move to the end of the file
			stm.BaseStream.Seek(0, SeekOrigin.End);

			byte[] data = MemObject.GetMemBytes(0, MemObject.NumOfBytes);
			string startAddr = String.Format("{0:x16}", MemObject.StartAddress);
			string bytes = "";
			string memoryText = "";


			// write out the header info
			stm.WriteLine();
			stm.WriteLine();
			stm.WriteLine("Memory:");
			stm.WriteLine("Start Address: " + String.Format("{0:x}", MemObject.StartAddress));
			stm.WriteLine("Number of Bytes: " + String.Format("{0:x}", MemObject.NumOfBytes));
			stm.WriteLine("Memory Type: " + MemObject.AddressType.ToString());
			stm.WriteLine();
            
			// start processing the data
			for (int loopIndex = 0; loopIndex < data.Length; loopIndex++)
			{
				// A new row starts every ColsPerLine * (MemDisplaySize / 8) bytes, for example at
				// offsets 0, 16, 32 for 8 columns of 16 bits. The ASCII text of the finished row
				// is written first, so the first row begins with a tab and an empty text.
				if (loopIndex % (ColsPerLine * (MemDisplaySize / 8)) == 0)
				{
					// The address is StartAddress + offset in 16 uppercase hex digits.
					// ADDRESS_32REAL adds a 4-digit segment prefix, for example
					// 1234:0000000000000010.
					startAddr = String.Format("{0:x16}", MemObject.StartAddress + (ulong)loopIndex).ToUpper();
					if (MemObject.AddressType == ADDRESS_TYPE.LOGICAL)
					{
						startAddr = String.Format("{0:x4}", MemObject.Segment).ToUpper() + ":" + startAddr;
					}
					stm.Write("\t" + memoryText + System.Environment.NewLine + startAddr + "   ");
					memoryText = "";
				}

				// This handles a tail shorter than one unit. The remaining bytes are prepended, so
				// they print highest address first: AA BB CC gives "CC BB AA ".
				if ((data.Length) < (loopIndex + (MemDisplaySize / 8)))
				{
					bytes = "";

					for (int index = loopIndex; index < data.Length; index++)
					{
						bytes = String.Format("{0:x2} ", data[index]).ToUpper() + bytes;
						// Only printable ASCII from 32 to 126 is shown as a character; every other
						// byte shows as a dot.
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex = data.Length;
				}
				else if (MemDisplaySize == 8)
				{
					bytes = String.Format("{0:x2} ", data[loopIndex]).ToUpper();
					if (System.Convert.ToInt16(data[loopIndex]) <= 126 && System.Convert.ToInt16(data[loopIndex]) >= 32)
					{
						memoryText = memoryText + System.Convert.ToChar(data[loopIndex]).ToString();
					}
					else
					{
						memoryText = memoryText + ".";
					}
				}
				else if (MemDisplaySize == 16)
				{
					// Units are printed little-endian, high byte first: bytes 34 12 print as
					// "1234".
					bytes = String.Format("{1:x2}{0:x2} ", data[loopIndex], data[loopIndex + 1]).ToUpper();

					for (int index = loopIndex; index <= (loopIndex + 1); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					// Together with the loop increment, this advances past the whole 2-byte unit.
					// The larger sizes skip size/8 - 1 in the same way.
					loopIndex += 1;
				}
				else if (MemDisplaySize == 32)
				{
					bytes = String.Format("{3:x2}{2:x2}{1:x2}{0:x2} ", data[loopIndex], data[loopIndex + 1],
						data[loopIndex + 2], data[loopIndex + 3]).ToUpper();

					for (int index = loopIndex; index <= (loopIndex + 3); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex += 3;

				}
				else if (MemDisplaySize == 64)
				{
					bytes = String.Format("{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ", data[loopIndex], data[loopIndex + 1],
						data[loopIndex + 2], data[loopIndex + 3], data[loopIndex + 4], data[loopIndex + 5], data[loopIndex + 6],
						data[loopIndex + 7]).ToUpper();

					for (int index = loopIndex; index <= (loopIndex + 7); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex += 7;
				}

				else if (MemDisplaySize == 80)
				{
					bytes = String.Format("{9:x2}{8:x2}{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ", data[loopIndex], data[loopIndex + 1],
						data[loopIndex + 2], data[loopIndex + 3], data[loopIndex + 4], data[loopIndex + 5], data[loopIndex + 6],
						data[loopIndex + 7], data[loopIndex + 8], data[loopIndex + 9]).ToUpper();


					for (int index = loopIndex; index <= (loopIndex + 9); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex += 9;
				}
				else if (MemDisplaySize == 96)
				{
					bytes = String.Format("{11:x2}{10:x2}{9:x2}{8:x2}{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ", data[loopIndex], data[loopIndex + 1],
						data[loopIndex + 2], data[loopIndex + 3], data[loopIndex + 4], data[loopIndex + 5], data[loopIndex + 6],
						data[loopIndex + 7], data[loopIndex + 8], data[loopIndex + 9], data[loopIndex + 10],
						data[loopIndex + 11]).ToUpper();

					for (int index = loopIndex; index <= (loopIndex + 11); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex += 11;
				}
				else if (MemDisplaySize == 128)
				{
					bytes = String.Format("{15:x2}{14:x2}{13:x2}{12:x2}{11:x2}{10:x2}{9:x2}{8:x2}{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ",
						data[loopIndex], data[loopIndex + 1], data[loopIndex + 2], data[loopIndex + 3], data[loopIndex + 4],
						data[loopIndex + 5], data[loopIndex + 6], data[loopIndex + 7], data[loopIndex + 8], data[loopIndex + 9],
						data[loopIndex + 10], data[loopIndex + 11], data[loopIndex + 12], data[loopIndex + 13], data[loopIndex + 14],
						data[loopIndex + 15]).ToUpper();

					for (int index = loopIndex; index <= (loopIndex + 15); index++)
					{
						if (System.Convert.ToInt16(data[index]) <= 126 && System.Convert.ToInt16(data[index]) >= 32)
						{
							memoryText = memoryText + System.Convert.ToChar(data[index]).ToString();
						}
						else
						{
							memoryText = memoryText + ".";
						}
					}
					loopIndex += 15;
				}
				stm.Write(bytes);

			}
			// The ASCII text of the last row is only written here, after the loop.
			stm.Write("\t" + memoryText);
			stm.WriteLine("");
			stm.Flush();
			stream.Close();

			return true;
		}

		// WriteTextFile()
		// appendToFile parameter instructs routine to overwrite or append to the destination file specified
		// the FileName property gives the destination file
		// returns - true if successful, false if there was an error.
		public bool WriteTextFile(bool appendToFile, int node, int core)
		{
			// The sections are written in a fixed order: registers, memory, disassembly, cache,
			// PCI. Once any section writes, every later one appends so earlier output is kept.
			// Until then, each section uses the caller's flag.
			bool append = appendToFile;
			bool create = false;

			try
			{
				create = WriteRegistersToFile(FileName, append, node, core);
				if (create)
				{
					append = true;
				}

				create = WriteMemoryToFile(FileName, append);
				if (create)
				{
					append = true;
				}

				create = WriteDisasmToFile(FileName, append);
				if (create)
				{
					append = true;
				}

				create = WriteCacheToFile(FileName, append);
				if (create)
				{
					append = true;
				}

				create = WritePCIRegsToFile(FileName, append);
				if (create)
				{
					append = true;
				}
			}

			catch
			{
				// Any exception returns false. Sections already written stay in the file.
				return false;
			}

			return true;
		}

		// WriteTextFile()
		// appendToFile parameter instructs routine to overwrite or append to the destination file specified
		// the FileName property gives the destination file
		// returns - true if successful, false if there was an error.
		public bool WriteTextFile(bool appendToFile, int node, int core, bool createMemBufs)
		{
			// run through the memory and disassemble settings and read them
			bool memCreated = false;
			// The memory buffers are created before any writing. The disassembly object sets
			// SetupMemTypeRegs only when the memory object was not created in this call.
			if (MemDumpchk)
			{
				if (m_MemObj != null)
				{
					m_MemObj.SetupMemTypeRegs = true;
					m_MemObj.Create();
					memCreated = true;
				}
			}

			if (MemDisasmchk)
			{
				if (m_DisasmObj != null)
				{
					if (memCreated == false)
					{
						m_DisasmObj.SetupMemTypeRegs = true;
					}
					m_DisasmObj.Create();
				}
			}

			// The node and core arguments are passed on; the Node and Core properties are not used
			// here.
			return WriteTextFile(appendToFile, node, core);
		}

		public bool WriteDisasmToFile(string filename, bool appendToExistingFile)
		{
			if (!MemoryDisasmChecked)
			{
				return false;
			}

			FileMode mode = FileMode.Create;

			if (appendToExistingFile)
			{
				mode = FileMode.Append;
			}

			// first thing is to figure out how we are disassembling the data
			int disasmMode = 32;		// default to 32 bit
			string modeString="";

			if (DisasmOpMode == OP_MODE.AUTO)
			{
				// AUTO always reads node 0, core 0, whatever node is being reported.
				OpMode mode32 = Platform.Current[0, 0].OperatingMode;

				if ((mode32.TypeOpMode == OP_MODE_TYPE.COMPATIBLE_16) || (mode32.TypeOpMode == OP_MODE_TYPE.LEGACY_16))
				{
					modeString = "16 Bit";
					disasmMode = 16;
				}
				else if ((mode32.TypeOpMode == OP_MODE_TYPE.LEGACY_32) || (mode32.TypeOpMode == OP_MODE_TYPE.COMPATIBLE_32))
				{
					modeString = "32 Bit";
					disasmMode = 32;
				}
				else if ((mode32.TypeOpMode == OP_MODE_TYPE.LONG_64))
				{
					modeString = "64 Bit";
					disasmMode = 64;
				}
				else
				{
					// A mode of -1 shows a message and skips the file, but the method still
					// returns true.
					disasmMode = -1;
					MessageBox.Show("Error: Current Operating mode is INVALID");
				}

			}
			else if (DisasmOpMode == OP_MODE.MODE16)
			{
				modeString = "16 Bit";
				disasmMode = 16;
			}
			else if (DisasmOpMode == OP_MODE.MODE32)
			{
				modeString = "32 Bit";
				disasmMode = 32;
			}
			else if (DisasmOpMode == OP_MODE.MODE64)
			{
				modeString = "64 Bit";
				disasmMode = 64;
			}


			// if disasm mode is invalid, cancel disasm
			if (disasmMode >= 0)
			{
				// Now initiate the disassembly process
				FileStream stream = new FileStream(filename, mode, FileAccess.Write);
				StreamWriter stm = new StreamWriter(stream);

				// move to the end of the file
				stm.BaseStream.Seek(0, SeekOrigin.End);
				stm.WriteLine();
				stm.WriteLine();

				DisasmObject.UseSPB = m_useSPB;
				DisasmObject.ReadTarget();

				stm.WriteLine("Start Address: " + String.Format("{0:x}", DisasmObject.StartAddress));
				stm.WriteLine("Number of Bytes: " + String.Format("{0:x}", DisasmObject.NumOfBytes));
				stm.WriteLine("Address Type: " + DisasmObject.AddressType.ToString());
				stm.WriteLine();

				// CODE_SIZE is built straight from the bit count 16, 32 or 64.
				ArrayList disasm = DisasmObject.GetDisasmMnemonics((CODE_SIZE)disasmMode);
				stm.WriteLine("Disassembly " + modeString);
				stm.WriteLine();
				for (int loopIndex = 0; loopIndex < disasm.Count; loopIndex++)
				{
					stm.WriteLine((string)disasm[loopIndex]);
				}

				stm.Flush();
				stream.Close();

			}
			return true;
		}

		public bool WriteCacheToFile(string filename, bool appendToExistingFile)
		{
			if (!ICacheChecked && !DCacheChecked && !L2CacheChecked)
			{
				return false;
			}

			FileMode mode = FileMode.Create;

			if (appendToExistingFile)
			{
				mode = FileMode.Append;
			}

			// startup the destination file
			FileStream stream = new FileStream(filename, mode, FileAccess.Write);
			StreamWriter stm = new StreamWriter(stream);

			// move to the end of the file
			stm.BaseStream.Seek(0, SeekOrigin.End);

			// The cache text comes from open feature windows that implement ISaveToText, matched
			// by their FeatureType string. If no matching window is open, only the file is opened
			// and closed.
			ArrayList windows = HDTGlobals.HDTApplication.GetFeatures();

			foreach (IHDTForm window in windows)
			{
				if (window is ISaveToText)
				{
					ISaveToText txtSaver = window as ISaveToText;
					if ((txtSaver.FeatureType == "ICache" && ICacheChecked) ||
						(txtSaver.FeatureType == "DCache" && DCacheChecked) ||
						(txtSaver.FeatureType == "L2Cache" && L2CacheChecked))
					{
						// re-read cache before we write it to the file to save
						if ((RefreshCacheChecked) && (window is IHDTFeatureController))
						{
							((IHDTFeatureController)(window as IHDTFeatureController)).HDTFeatureController.ReadClickAction();
						}

						txtSaver.SaveToText(stm);
						stm.WriteLine();
					}
				}
			}

			stm.Flush();
			stream.Close();

			return true;
		}


		public bool WritePCIRegsToFile(string filename, bool appendToExistingFile)
		{
			if (!PCIDeviceChecked)
			{
				return false;
			}

			// verify hi and low values
			if (PCIDeviceBusEnd - PCIDeviceBusStart < 0)
			{
				return false;
			}

			// The file name and append flag are kept in fields, and the writer is kept in
			// pciStream until this method closes it.
			pciAppend = appendToExistingFile;
			pciFilename = filename;

			FileMode mode = FileMode.Create;

			if (appendToExistingFile)
			{
				mode = FileMode.Append;
			}

			// startup the destination file
			FileStream stream = new FileStream(filename, mode, FileAccess.Write);
			StreamWriter stm = new StreamWriter(stream);

			// move to the end of the file
			stm.BaseStream.Seek(0, SeekOrigin.End);

			pciStream = stm;

			// Create a array of bus numbers to be searched
			int[] busnumbers = new int[PCIDeviceBusEnd - PCIDeviceBusStart + 1];

			for (int index = 0; index < busnumbers.Length; ++index)
			{
				busnumbers[index] = PCIDeviceBusStart + index;
			}

			PCIDeviceSearchController pds = new PCIDeviceSearchController();
			pds.UseSPB = m_useSPB;
			// The search uses the Node property, since this method takes no node argument.
			pds.GetPCIDeviceInfo(busnumbers, node);

			foreach (PCIDevice device in pds.DeviceList)
			{
				pciStream.WriteLine();
				pciStream.WriteLine(device.DeviceName + "  Bus: " + device.BusNumber +
					", Device: " + device.DeviceNumber + ", Func: " + device.FunctionNumber);

				// dump just PCI registers for the device
				if (PCIRegsOnly)
				{
					foreach (PCIRegister r in device.PCIRegisterList.Registers)
					{
						r.ReadTarget();
						pciStream.WriteLine(r.Name.PadRight(50, ' ') + r.StrValue);
					}
				}
				else
				{
					// Cells are read one index at a time. Their values print as 8 hex digits, four
					// per line.
					ArrayList cs = GetConfigSpace(device.BusNumber, device.DeviceNumber, device.FunctionNumber, 8, device.DeviceECS);
					for (int i = 0; i < cs.Count; i++)
					{
						if ((i % 4) == 0)
						{
							pciStream.WriteLine();
						}
						pciStream.Write((cs[i] as PCICell).Value.ToString("X8") + " ");
					}
				}
				pciStream.WriteLine(Environment.NewLine);
			}

			pciStream.Flush();
			pciStream.Close();
			stream.Close();
			// Returns true even when no devices were found; the file then holds only what came
			// before.
			return true;
		}

		public ArrayList GetConfigSpace(int busNumber, int deviceNumber, int functionNumber, int displaySize, bool boolECS)
		{
			int rowCount = 128/ displaySize;
			int configSpace;
			ArrayList configSpaceArray = new ArrayList();

			if (boolECS)
			{
				// With extended config space 0x400 cells are read, otherwise 0x40. Every cell is
				// read from the target.
				configSpace = 0x0400;
			}
			else
			{
				configSpace = 0x0040;
			}

			for (int index = 0; index < configSpace; index++)
			{
				PCICell c = new PCICell(index, 1, busNumber, deviceNumber, functionNumber, displaySize);
				c.ReadTarget();
				configSpaceArray.Add(c);
			}

			return configSpaceArray;
		}

	}
}
