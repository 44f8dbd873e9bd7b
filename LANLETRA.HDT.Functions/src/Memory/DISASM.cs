using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// DISASM wraps HDTDisASM.dll in a C# class.
	/// </summary>
	public class DISASM
	{
		/// <summary>
		/// Thin wrappers over the native disassembler. Every instance method works on the last
		/// instruction decoded through this handle.
		/// </summary>
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Create")]
		private static extern IntPtr 	Create();
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Destroy")]
		private static extern void    	Destroy(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Disassemble")]
		private static extern void    	Disassemble(IntPtr disHandle, byte[] inst_buf, ulong rip, StringBuilder mnemonics);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_IsLongopcode")]
		private static extern int 	IsLongopcode(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetLength")]
		private static extern int     	GetLength(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetOpcode")]
		private static extern byte    	GetOpcode(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetModrmReg")]
		private static extern byte    	GetModrmReg(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetDisplacement")]
		private static extern ulong   	GetDisplacement(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_ClearRex32Mode")]
		private static extern void    	ClearRex32Mode(IntPtr disHandle);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetLongMode")]
		private static extern void	SetLongMode(IntPtr disHandle, int longmode);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetDbit")]
		private static extern void 	SetDbit(IntPtr disHandle, int dbit);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetMnemonicBuffer")]
		private static extern void 	SetMnemonicBuffer(IntPtr disHandle, string mnemonic);
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Decode")]
		private static extern void 	Decode(IntPtr disHandle, byte[] inst_buf);

		/// <summary>
		/// This is the disassembler handle.
		/// </summary>
		private IntPtr disHandle = IntPtr.Zero;

		/// <summary>
		/// Constructor - Creates the disassembler handle.
		/// </summary>
		public DISASM()
		{
			// The native handle is freed only by Close. After Close the handle is Zero and must
			// not be used.
			disHandle = Create();
		}

		/// <summary>
		/// Close and free memory.
		/// </summary>
		public void Close()
		{
			Destroy(disHandle);
			disHandle = System.IntPtr.Zero;
		}

		/// <summary>
		/// This function converts x86 machine code to assembly 
		/// manemonics and populates such informations as length, disp and immed.
		/// Immediate and displacement information is retrieved via property. 
		/// </summary>
		/// <param name="inst_buf">Instruction buffer of machine code for disassembly.</param>
		/// <param name="rip">Program counter.</param>
		/// <returns>Disassembled value in string format.</returns>
		public string Disassemble(byte[] inst_buf, ulong rip)
		{
			// The native side writes the mnemonic text into this builder, so its 2048-character
			// capacity is the longest text that can be returned.
			StringBuilder mnemonics = new StringBuilder(2048);

			// This also updates the length, opcode, ModRM and displacement values that the getters
			// below read.
			Disassemble(disHandle, inst_buf, rip, mnemonics);

			return mnemonics.ToString();
		}
 
		/// <summary>
		/// Is the instruction being disassembled a long opcode?
		/// </summary>
		/// <returns>True if a long opcode.</returns>
		public bool IsLongopcode()
		{
			// The native int is read as a C boolean: any nonzero value means true.
			return (IsLongopcode(this.disHandle)==0)?false:true;
		}

		/// <summary>
		/// Gets the length of the opcode instruction.
		/// </summary>
		/// <returns>Length of the opcode.</returns>
		public int GetLength()
		{
			return GetLength(this.disHandle);
		}

		/// <summary>
		/// Gets the opcode byte of the last decoded instruction.
		/// </summary>
		/// <returns>Last decoded opcode.</returns>
		public byte GetOpcode()
		{
			return GetOpcode(this.disHandle);
		}

		/// <summary>
		/// Gets the MOD/RM byte of the last decoded instruction.
		/// </summary>
		/// <returns>Last decoded MOD/RM byte.</returns>
		public byte GetModrmReg()
		{
			return GetModrmReg(this.disHandle);
		}

		/// <summary>
		/// Gets the displacement of the last decoded instruction.
		/// </summary>
		/// <returns>Displacement of last decoded instruction</returns>
		public ulong GetDisplacement()
		{
			return GetDisplacement(this.disHandle);
		}

		/// <summary>
		/// This function clears REX operand size override, assuming the decoder is in long mode.
		/// The most common usage for this function will be when the chip is running in a long mode and 
		/// disassembling 32-bit code (D bit clear in code segment descriptor).
		/// </summary>
		public void ClearRex32Mode()
		{
			ClearRex32Mode(this.disHandle);
		}

		/// <summary>
		/// Sets the long mode for disassembly.
		/// </summary>
		/// <param name="longmode"></param>
		public void SetLongMode(bool longmode)
		{
			SetLongMode(this.disHandle,(longmode==true)?1:0);
		}

		/// <summary>
		/// This function sets Dbit during disassembly.
		/// Dbit is the segment descriptor Operand Size flag.
		/// If D = 1, Default operand size is 32 bits for operation.
		/// If D = 0, Default operand size is 16 bits for operation.
		/// </summary>
		/// <param name="dbit">True or False</param>
		public void SetDbit(bool dbit)
		{
			SetDbit(this.disHandle,(dbit==true)?1:0);
		}

		/// <summary>
		/// Mnemonic string buffer passed by the users. 
		/// </summary>
		/// <param name="mnemonic">Mnemonic string</param>
		public void SetMnemonicBuffer(string mnemonic)
		{	
			SetMnemonicBuffer(this.disHandle,mnemonic);
		}

		/// <summary>
		/// This function parses single instruction pointed by inst_ptr. 
		/// </summary>
		/// <param name="inst_buf">Instruction buffer of machine code for decoding.</param>
		public void Decode(byte[] inst_buf)
		{
			Decode(this.disHandle,inst_buf);
		}
	}

	/// <summary>
	/// A console test that disassembles the fixed byte array at rip 0 and prints the decoder
	/// results for the first instruction.
	/// </summary>
	public class App
	{
		public static void Main()
		{
			DISASM dissAssembler = new DISASM();
			string   ss;
			ss = dissAssembler.Disassemble(inst, 0);
			Console.WriteLine("Mnemonics ==> " + ss);
			Console.WriteLine("Length ==> " + dissAssembler.GetLength());
			Console.WriteLine("LongOpCode ==> " + dissAssembler.IsLongopcode());
			Console.WriteLine("GetOpCode ==> " + dissAssembler.GetOpcode());
			Console.WriteLine("Displacement ==> " + dissAssembler.GetDisplacement());
			Console.WriteLine("GetModrmReg ==> " + dissAssembler.GetModrmReg());
			dissAssembler.Close();
		}

		/// <summary>
		/// Trailing zero bytes keep the buffer longer than the instructions that precede them.
		/// </summary>
		private static byte[] inst = {
										 0x8B,0xEC,0x83,0xEC,0x0C,0x68,0x00,0x01,
										 0x00,0x00,0xE8,0x60,0x7E,0x00,0x00,0x00,
										 0x00,0x00,0x00
									 };
	}
}
