using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// Instruction node represents an instruction from the disassembly pass.
	/// </summary>
	[Serializable()]
	public class InstructionNode : ISerializable
	{
		/// <summary>
		/// Where two opcodes are listed, the one-byte form matches when IsLongopcode is false and
		/// the 0x0F-prefixed form matches when it is true.
		/// </summary>
		private const byte JCC_NEAR_OPCODE_MIN  = 0x80; //0x80, 0x0F80
		private const byte JCC_NEAR_OPCODE_MAX  = 0x8F; //0x8F, 0x0F8F
		private const byte JCC_SHORT_OPCODE_MIN = 0x70; //0x70, 0x0F70
		private const byte JCC_SHORT_OPCODE_MAX = 0x7F; //0x7F, 0x0F7F
		private const byte JMP_NEAR_REL_8_OPCODE		   = 0xEB;
		private const byte JMP_NEAR_REL_16_32_OPCODE       = 0xE9;
		private const byte JMP_FAR_DIR_OPCODE              = 0xEA;
		private const byte JMP_INDIR_OPCODE 	           = 0xFF;
		private const byte CALL_NEAR_REL_OPCODE 	       = 0xE8;
		private const byte CALL_FAR_DIR_OPCODE 	           = 0x9A;
		/// <summary>
		/// This is the same byte as JMP_INDIR_OPCODE. The ModRM reg field tells a jump from a call.
		/// </summary>
		private const int  CALL_INDIR_OPCODE 	           = 0xFF;
		private const byte RET_NEAR_OPCODE                 = 0xC3;
		private const byte RET_NEAR_IMM_OPCODE             = 0xC2;
		private const byte RET_FAR_OPCODE                  = 0xCB;
		private const byte RET_FAR_IMM_OPCODE              = 0xCA;
		private const byte SYSCALL_OPCODE				   = 0x05;
		private const byte SYSRET_OPCODE				   = 0x07;
		private const byte IRET_OPCODE					   = 0xCF;
		private const byte LOOPNZ_LOOPNE_OPCODE            = 0xE0;
		private const byte LOOPZ_LOOPE_OPCODE              = 0xE1;
		private const byte LOOP_OPCODE                     = 0xE2;
		private const byte JCXZ_OPCODE 		               = 0xE3;
		private const byte JMP_NEAR_MODRM_REG              = 0x04;
		private const byte JMP_FAR_MODRM_REG               = 0x05;
		private const byte CALL_NEAR_MODRM_REG             = 0x02;
		private const byte CALL_FAR_MODRM_REG              = 0x03;

		/// <summary>
		/// Maximum number of opcode bytes.
		/// </summary>
		public const int MAX_OPCODE_SIZE				   = 16;
		/// <summary>
		/// The offset of the this instruction within m_disasmInstrList.
		/// </summary>
		protected uint   m_offset;

		/// <summary>
		/// ASCII string of disassembled instruction produced from DISASM::Disassemble().
		/// </summary>
		protected string m_mnemonic;
		/// <summary>
		/// Number of opcode bytes permitted.
		/// </summary>
		protected int    m_numOpCodeBytes;
		/// <summary>
		/// The target instruction set
		/// </summary>
		protected CODE_SIZE m_codeSize;

		/// <summary>
		/// Pointer to the object from where this instrcution is retrieve
		/// </summary>
		protected DisasmDataObj m_disasmDataObj;
		
		public InstructionNode(){}

		/// <summary>
		/// To be used for CSRs. Return Segment, else return a big meaningless number or NULL
		/// </summary>
		public ulong Segment	
		{
			get
			{
				if(m_disasmDataObj is MemDisasmObj)
					return ((MemDisasmObj)m_disasmDataObj).Segment;
				// Non-memory objects return UInt32.MaxValue to mean no segment.
				return UInt32.MaxValue;
			}
		}

		/// <summary>
		/// Returns the initial offset used in disasssembly.
		/// </summary>
		public ulong SegmentOffset
		{
			get{return m_disasmDataObj.StartAddress + m_offset;}
		}

		/// <summary>
		/// The data object from which the disassembled instruction originated.
		/// </summary>
		public LANLETRA.HDT.Functions.Memory.DisasmDataObj DisasmDataObj
		{
			set{ m_disasmDataObj = value; }
			get{ return m_disasmDataObj; }
		}

		/// <summary>
		/// Offset into which this instruction is disassembled.
		/// </summary>
		public uint Offset
		{
			get{return m_offset;}
		}

		/// <summary>
		/// Returns the linear address + offset within the data object.
		/// This takes into consideration memory instructions vs. CSR instructions.
		/// </summary>
		public ulong LinearAddress
		{
			get
			{
				if(m_disasmDataObj is MemDisasmObj)
					return ((MemDisasmObj)m_disasmDataObj).StartLinearAddress + m_offset;
				else
					return m_disasmDataObj.StartAddress + m_offset;
			}
		}

		/// <summary>
		/// calculates the physical address within the memory chunk on a byte-by-byte basis
		/// physicalAddress is the address in physical memory from which this instruction is taken
		/// </summary>
		public ulong PhysicalAddress
		{
			get { return 	m_disasmDataObj.PhysicalAddress(m_offset); } 
		}
 
		/// <summary>
		/// Returns the number of bytes in an instruction's opcode.
		/// </summary>
		public int OpCodesSize
		{
			get{return m_numOpCodeBytes;}
		}

		/// <summary>
		/// Obtains the mnemonic string.
		/// </summary>
		public string Mnemonic
		{
			get{return m_mnemonic;}
		}

		/// <summary>
		/// Obtains the mnemonic string operator.
		/// </summary>
		public string MnemonicOp
		{
			get
			{
				// The text before the first space is the operator, for example "mov" from "mov
				// eax, ebx".
				int pos = m_mnemonic.IndexOf(" ",0,m_mnemonic.Length);
				if(pos>=0)
					return m_mnemonic.Substring(0,pos);
				else
					return m_mnemonic;
			}
		}

		/// <summary>
		/// Obtains the mnemonic string code minus the operator.
		/// </summary>
		public string MnemonicCode
		{
			get
			{
				int pos = m_mnemonic.IndexOf(" ",0,m_mnemonic.Length);
				if(pos>=0)
					return m_mnemonic.Substring(pos+1);
				else
					return "";
			}
		}

		/// <summary>
		/// Get the instruction size
		/// </summary>
		public CODE_SIZE CodeSize
		{
			get{return m_codeSize;}
			set{m_codeSize = value;}
		}

		/// <summary>
		/// Return array of bytes that represents
		/// the opcode of this instruction.
		/// </summary>
		public byte[] OpCodeBytes
		{
			get
			{
				return m_disasmDataObj.GetMemBytes(m_offset, (uint)m_numOpCodeBytes);
			}
		}

		// ************ Methods ************

		private static DISASM m_disasm = new DISASM();
		
		/// <summary>
		/// Set ip-address and disassemble the instruction to find out
		/// how many bytes it is.
		/// </summary>
		public int Create(DisasmDataObj disasmDataObj, uint offset, CODE_SIZE codeSize)
		{
			int xdata = 0;

			// if too big an offset into the memory buffer bye
			if(offset >= disasmDataObj.NumOfBytes)
				return 0;

			// calculate rip
			ulong rip = disasmDataObj.StartAddress + offset;

			// setup disassembler
			SetDisassembler_Dbit_LongMode(codeSize);

			// the mnemonic string
			string mnemonics = "";

			// find mnemonics of instruction
			byte[] bbx = disasmDataObj.GetMemBytes(offset,MAX_OPCODE_SIZE);

			// bbx is null when this instruction is outside of iaray tiles
			if(bbx == null)
				return 0;

			// Disassemble
			mnemonics = m_disasm.Disassemble(bbx, rip);

			// save data
			m_offset = offset;
			// The length comes from the native decoder. A value of 0 stops DisassembleMemChunck.
			xdata   = m_disasm.GetLength();
			m_numOpCodeBytes = xdata;
			m_codeSize = codeSize;

			// save the disassembled instruction strings
			if(mnemonics.ToString().Length > 0)
				m_mnemonic = mnemonics.ToString();
			else
				m_mnemonic= "???";

			m_disasmDataObj = disasmDataObj;
			
			// return bytes of the instruction
			return xdata;
		}

		/// <summary>
		/// Set the Dbit and LongMode to the disassembler
		/// </summary>
		/// <param name="codeSize"></param>
		protected void SetDisassembler_Dbit_LongMode(CODE_SIZE codeSize)
		{
			if(codeSize == CODE_SIZE.CODESIZE_16)
			{
				m_disasm.SetDbit(false);
				m_disasm.SetLongMode(false);
			}
			else if(codeSize == CODE_SIZE.CODESIZE_32)
			{
				m_disasm.SetDbit(true);
				m_disasm.SetLongMode(false);
			}
			else
			{
				m_disasm.SetDbit(false);
				m_disasm.SetLongMode(true);
			}
		}

		/// <summary>
		/// Indicates the type of instruction and whether or not the node is for a long mode.
		/// </summary>
		/// <returns>A value indicating the instruction type and whether or not long mode is enabled.</returns>
		public INSTRUCTION_TYPE InstructionType()
		{
			// setup m_disasm and decode opcode...
			SetDisassembler_Dbit_LongMode(m_codeSize);
			// This decodes again from the object's current memory, so edits made since Create
			// change the result.
			m_disasm.Decode(this.OpCodeBytes);
			
			byte m_opcode = m_disasm.GetOpcode();
			byte m_modrm_reg = m_disasm.GetModrmReg();
			// This is true when the opcode was a two-byte 0x0F form, not when the CPU is in long
			// mode. So near Jcc, SYSCALL and SYSRET are matched only after 0x0F.
			bool m_longMode = m_disasm.IsLongopcode();
			
			if ( (( !m_longMode) && (((m_opcode >= JCC_SHORT_OPCODE_MIN) && (m_opcode <= JCC_SHORT_OPCODE_MAX)) || (JCXZ_OPCODE == m_opcode)))
			   ||((  m_longMode) && ((m_opcode >= JCC_NEAR_OPCODE_MIN)  && (m_opcode <= JCC_NEAR_OPCODE_MAX))) )
				return INSTRUCTION_TYPE.COND_BRANCH;
			else if((!m_longMode) && ((m_opcode == JMP_NEAR_REL_8_OPCODE) || (m_opcode == JMP_NEAR_REL_16_32_OPCODE)))
				return INSTRUCTION_TYPE.JMP_NEAR_REL;
			else if((!m_longMode) && (m_opcode == JMP_FAR_DIR_OPCODE))
				return INSTRUCTION_TYPE.JMP_FAR_DIR;
			else if( (!m_longMode) && (m_opcode == JMP_INDIR_OPCODE) && ( (m_modrm_reg == JMP_NEAR_MODRM_REG) || (m_modrm_reg == JMP_FAR_MODRM_REG) ) )
				return INSTRUCTION_TYPE.JMP_INDIR;
			else if((!m_longMode) && (m_opcode == CALL_NEAR_REL_OPCODE))
				return INSTRUCTION_TYPE.CALL_NEAR_REL;
			else if((!m_longMode) && (m_opcode == CALL_FAR_DIR_OPCODE))
				return INSTRUCTION_TYPE.CALL_FAR_DIR;
			else if( (!m_longMode) && (m_opcode == CALL_INDIR_OPCODE) && ( (m_modrm_reg == CALL_NEAR_MODRM_REG) || (m_modrm_reg ==CALL_FAR_MODRM_REG) ) )
				return INSTRUCTION_TYPE.CALL_INDIR;
			else if( (!m_longMode) && ( (m_opcode == RET_NEAR_OPCODE) || (m_opcode == RET_NEAR_IMM_OPCODE) || (m_opcode ==RET_FAR_OPCODE) || (m_opcode == RET_FAR_IMM_OPCODE) ) )
				return INSTRUCTION_TYPE.RET;
			else if((m_longMode) && (m_opcode == SYSCALL_OPCODE))
				return INSTRUCTION_TYPE.SYSCALL;
			else if((m_longMode) && (m_opcode == SYSRET_OPCODE))
				return INSTRUCTION_TYPE.SYSRET;
			else if((!m_longMode) && (m_opcode == IRET_OPCODE))
				return INSTRUCTION_TYPE.IRET;
			else if(!m_longMode && ((m_opcode == LOOPNZ_LOOPNE_OPCODE) || (m_opcode == LOOPZ_LOOPE_OPCODE) || (m_opcode == LOOP_OPCODE)))
				return INSTRUCTION_TYPE.LOOP;

			// Return if not any above conditions
			return INSTRUCTION_TYPE.OTHERS;
		}

		/// <summary>
		/// Returns the displacement for a jump instruction.
		/// </summary>
		/// <returns>Displacement value.</returns>
		public ulong GetJumpDisplacement()
		{
			SetDisassembler_Dbit_LongMode(m_codeSize);
			m_disasm.Decode(this.OpCodeBytes);
			return m_disasm.GetDisplacement();
		}

	/******************* SERIALIZATION SPECIFIC ***********************/
		/// <summary>
		/// Constructor used for when an instruction node needs to be serialized.
		/// </summary>
		/// <param name="info">Encapsulates all the information that is required to serialize an object.</param>
		/// <param name="context">Serialization context in which to disassociate from a serialization stream.</param>
		public InstructionNode(SerializationInfo info, StreamingContext context)
		{
			m_offset = (uint) info.GetValue("m_offset",typeof(uint));
			m_mnemonic = (string) info.GetValue("m_mnemonic",typeof(string));
			m_numOpCodeBytes = (int) info.GetValue("m_numOpCodeBytes",typeof(int));
			m_codeSize = (CODE_SIZE) info.GetValue("m_codeSize",typeof(CODE_SIZE));
		}

		/// <summary>
		/// Adds this object's information to a SerializationInfo object.
		/// </summary>
		/// <param name="info">Encapsulates all the information that is required to serialize an object.</param>
		/// <param name="context">Serialization context in which to disassociate from a serialization stream.</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("m_offset", m_offset);
			info.AddValue("m_mnemonic", m_mnemonic);
			info.AddValue("m_numOpCodeBytes", m_numOpCodeBytes);
			info.AddValue("m_codeSize", m_codeSize);
		}
	/*****************************************************************/		
	}
}
