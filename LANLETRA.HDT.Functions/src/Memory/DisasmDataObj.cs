using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// DisasmDataObj is the base class of MemDisasmObj and CRsegDisasmObj.
	/// </summary>
	[Serializable()]
	public abstract class DisasmDataObj
	{
		/// <summary>
		/// The core is not serialized, so it is null after deserialization.
		/// </summary>
		[NonSerialized()]
		protected Core	m_core = null;

		/// <summary>
		/// The start address of the disassembled region.
		/// </summary>
		protected ulong	m_start_address = UInt64.MaxValue;
		/// <summary>
		/// The number of bytes in the disassembled region.
		/// </summary>
		protected uint	m_num_bytes	    = 0;
		/// <summary>
		/// Contains all of the disassembled instruction nodes.
		/// </summary>
		protected ArrayList  m_disasmInstrList = null;

		public DisasmDataObj(){}

		/// <summary>
		/// Gives access to the core using the disassembly object.
		/// </summary>
		/// <returns>A pointer to the corresponding core object.</returns>
		public Core core
		{
			get{ return m_core; }
		}
		/// <summary>
		/// The start address offset for the disassembled region.
		/// </summary>
		public ulong StartAddress
		{
			get{ return m_start_address; }
		}
		/// <summary>
		/// Number of bytes within the disassembled region.
		/// </summary>
		public uint NumOfBytes
		{
			get{ return m_num_bytes; }
		}

		/// <summary>
		/// A collection of instruction node objects which represent the contents of the
		/// disassembled region.
		/// </summary>
		public System.Collections.ArrayList DisasmInstrList
		{
			// The setter sets this object as the owner of every InstructionNode in the list, so
			// that the nodes' address and byte properties read from it. A null list is stored
			// without a walk.
			get
			{
				return m_disasmInstrList;
			}
			set
			{
				m_disasmInstrList = value;
				if(m_disasmInstrList == null)
				{
					return;
				}
				
				for(int i = 0; i < m_disasmInstrList.Count; i++)
				{
					if(m_disasmInstrList[i] is InstructionNode)
					{
						(m_disasmInstrList[i] as InstructionNode).DisasmDataObj = this;
					}
				}
			}
		}

		/// <summary>
		/// Returns an array of disassembled instructions.
		/// </summary>
		/// <param name="instrIdx">The index of instruction to disassemble.</param>
		/// <param name="codeSize">16 bit, 32 bit, or 64 bit (long mode).</param>
		/// <returns>An array of disassembled instructions.</returns>
		public virtual ArrayList GenerateDisasmInstructions(int instrIdx, CODE_SIZE codeSize)
		{
			// Validate and set up disassembly, init m_disasmInstrList and remove
			// instructions as needed.
			uint offset = PreDisasmSetup(instrIdx);

			// Create the disassembled instruction nodes
			DisassembleMemChunck(offset, codeSize, m_num_bytes - offset);

			// Returns the same list that this object keeps, not a copy.
			return m_disasmInstrList;
		}
		/// <summary>
		/// Validates and sets up disassembly
		/// </summary>
		/// <param name="instrIdx">The index of the instruction to disassemble.</param>
		/// <returns>The offset to begin disassembly.</returns>
		protected uint PreDisasmSetup(int instrIdx)
		{
			// If the instrIdx param is out range (>= existing instructions),
			// Then error.
			if( ( (instrIdx > 0) && ( (m_disasmInstrList == null) || (m_disasmInstrList.Count < 1) ) )
			   || ( (m_disasmInstrList != null) && (instrIdx > 0) && (instrIdx >= m_disasmInstrList.Count) ) )
			{
				throw new System.ApplicationException("LANLETRA.HDT.Functions.Memory.MemDisasmObj.PreDisasmSetup():\n Invalid parameter 1 value (instrIdx)");
			} // Else, if the instrIdx param is 0, then
			  //     if m_disasmInstrList is not null, clear(remove all) all instructions in m_disasmInstrList.
			  // Else, if the instrIdx param is > 0, then
			  //     offset is the address of the instruction at the instrIdx index.
			  //     Remove all instructions starting at the specified instrIdx index
			  //     on through the end of m_disasmInstrList.

			// offset is the start address of the memory to disassemble
			uint offset = 0;

			// if m_disasmInstrList is null, instantiate it.
			if(m_disasmInstrList == null)
			{
				m_disasmInstrList = new ArrayList();
			}
			
			// If, the instrIdx param is greater than 0, which means the
			// session is in a state of REdisassembly, and that an already
			// disassembled instruction at the instrIdx is being updated.
			if(instrIdx < m_disasmInstrList.Count)
			{
				// get the first offset of the dirty instruction(s)
				offset = ((InstructionNode)m_disasmInstrList[instrIdx]).Offset;

				// remove the dirty instruction(s) from the index,
				// note if there are 14 instructions, and the instruction
				// at index position 1 is removed, there remains 13 instructions,
				// so m_disasmInstrList->Count should be updated to 13 
				m_disasmInstrList.RemoveRange(instrIdx, m_disasmInstrList.Count - instrIdx);
			}

			return offset;
		}

		/// <summary>
		/// Disassembles a portion of the current page of memory.
		/// </summary>
		/// <param name="offset">Starting address.</param>
		/// <param name="codeSize">16, 32, or 64-bit prog.</param>
		/// <param name="numBytes">How many bytes to disassemble.</param>
		protected void DisassembleMemChunck(uint offset, CODE_SIZE codeSize, uint numBytes)
		{
			uint jmp = offset;
			// Because of the <= test, the last instruction may start exactly numBytes past offset.
			// In practice the jmp < m_num_bytes test limits the loop.
			while(jmp < m_num_bytes && jmp - offset <= numBytes)
			{
				InstructionNode instr = new InstructionNode();
				uint instr_size = (uint)instr.Create(this, jmp, codeSize);

				if(instr_size < 1)
					return;
				
				jmp += instr_size;
				// create an instruction node and put it in this chain
				m_disasmInstrList.Add(instr);
			}
		}

		/// <summary>
		/// calculates the physical address within the memory chunk on a byte-by-byte basis
		/// physicalAddress is the address in physical memory from which this instruction is taken
		/// </summary>
		public abstract ulong PhysicalAddress(uint offset);

		/// <summary>
		/// Get a byte array of num_bytes from the offset in the memory tile
		/// The offset takes into consideration the blocks and offset.
		/// </summary>
		/// <param name="offset">index into the memory buffer (bytes for memory, regs for regmap buffer)</param>
		/// <param name="numBytes">number of bytes in the memory buffer starting at offset</param>
		/// <returns> Returns a byte array of mem bytes or null if not valid </returns>
		public abstract byte[] GetMemBytes(uint offset, uint numBytes);

		/// <summary>
		/// Go through the blocks to get to the byte you are concerned with.
		/// </summary>
		/// <param name="offset">Offset into the memory tile.</param>
		/// <returns>The byte at the offset.</returns>
		public abstract byte GetMemByte(uint offset);
		/// <summary>
		/// Save memBytes from a byte array of size numBytes
		/// If used privately, then it's a low-level set, true means the memory block will be flagged to write
		/// The offset takes into consideration the blocks and offset.
		/// </summary>
		/// <param name="offset">index into the memory buffer (bytes for memory, regs for regmap buffer)</param>
		/// <param name="memBytes">array of bytes to save</param>
		/// <param name="setDirty">flag all the blocks involved as dirty</param>
		/// <returns> Returns 0=NULL, 1=FAILED or 2=OK </returns>
		public abstract uint SetMemBytes(uint offset, byte[] memBytes, bool setDirty);
		/// <summary>
		/// Set a byte in a given memory block to a given value.
		/// </summary>
		/// <param name="offset">Offset into the memory tile.</param>
		/// <param name="memByte">The value to write into the buffer.</param>
		/// <returns> returns 0=failure 1=success </returns>
		public abstract uint SetMemByte(uint offset, byte memByte);
		/// <summary>
		/// Read the specified memory location from the target into the memory buffer.
		/// </summary>
		/// <returns>False=Buffer Overflow, True=OK</returns>
		public abstract bool ReadTarget();
		/// <summary>
		/// Write the contents of the memory buffer to the target at the specified location.
		/// </summary>
		/// <returns>False=Buffer Overflow, True=OK</returns>
		public abstract bool WriteTarget();
		/// <summary>
		/// Get the state of the memory read from the target.
		/// </summary>
		/// <param name="offset">Offset into the memory tile.</param>
		/// <param name="numBytes">Number of bytes to check, starting at offset</param>
		/// <returns>Returns the total state</returns>
		public abstract VALUE_STATUS GetDataState(uint offset, uint numBytes);
	}
}
