/*
 * Runs the disassembly views against the target reached through JTagLib.Current and
 * Platform.Current. Each memory test writes a short instruction sequence at Code and opens a
 * DisassemblyForm over a new MemDisasmController with Open. It then checks decoding, byte edits,
 * breakpoints, run control and saving through the controller and through the form's private menu
 * handlers. The I-cache tests instead seed a valid tag with CacheLine100000, then read, edit and
 * write that line through ICacheDisasmController. Target memory, registers and breakpoints are
 * shared across tests, so tests that set breakpoints remove them and tests that let the target run
 * enter debug mode again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.Disassembly;
using LANLETRA.HDT.Features.MemoryDump;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 009 Disassembly through its controllers and forms as the program creates them.
	/// </summary>
	public class Feature009DisassemblyTests
	{
		/// <summary>
		/// Target address where Open writes the instruction bytes and where every memory read
		/// starts.
		/// </summary>
		const ulong Code = 0x30000;

		/// <summary>
		/// Returns a form whose controller has read 0x10 bytes at Code right after they were
		/// written, so each memory test starts from the same decoded rows; the caller disposes the
		/// form.
		/// </summary>
		static DisassemblyForm Open(MemDisasmController ctrl)
		{
			JTagOperation.EnterHDTDebugModeAll();
			// mov eax,1 (16 bit: mov ax,1 + add [bx+si],al) ; nop ; ret
			JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 4, Code, 32, 0x000001B8);
			// Both dwords are stored little-endian, so memory holds B8 01 00 00 then 00 90 C3 00;
			// in 32-bit mode that decodes as B8 01 00 00 00 (five bytes), 90, C3.
			JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 4, Code + 4, 32, 0xC39000);
			DisassemblyForm frm = new DisassemblyForm(FeatureNames.DisassemblyForm, ctrl);
			Feature020MemoryDumpTests.Read(frm, Code, 0x10);
			return frm;
		}

		/// <summary>
		/// The string starts empty and is filled through the ref argument; for row 1 in 32-bit mode
		/// it comes back as "B801000000".
		/// </summary>
		static string Opcodes(DisasmController ctrl, int row)
		{
			string s = "";
			ctrl.GetHexDataStr(row, 3, ref s);
			return s;
		}

		/// <summary>
		/// Sets the private m_bpRow field so the handler acts on that row, then invokes the handler
		/// with a null sender and EventArgs.Empty. A misspelled name makes GetField or GetMethod
		/// return null, and the call throws.
		/// </summary>
		static void Menu(DisassemblyForm frm, string handler, int row)
		{
			typeof(DisassemblyForm).GetField("m_bpRow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frm, row);
			typeof(DisassemblyForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void ReadDisassemblesAndACodeSizeChangeDisassemblesAgain()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				// the grid fills its 50-row buffer from the 0x10 bytes' few instructions
				Assert.Equal("mov", ((HDTGridControl)Feature020MemoryDumpTests.Field(frm, "GridMemData"))[1, 4].Text);
				// In 32-bit mode the mov takes all five bytes, so nop follows on row 2.
				ctrl.DisassembleInstructions(0, CODE_SIZE.CODESIZE_32);
				Assert.Equal("B801000000", Opcodes(ctrl, 1));
				Assert.Equal("mov", ctrl.GetMnemonicOpStr(1));
				Assert.Equal("nop", ctrl.GetMnemonicOpStr(2));
				Assert.Equal(32, ctrl.GetCodeSize(1));
				// In 16-bit mode the mov carries a 16-bit immediate, so row 1 shrinks to B8 01 00.
				ctrl.DisassembleInstructions(0, CODE_SIZE.CODESIZE_16);
				Assert.Equal("B80100", Opcodes(ctrl, 1));
				Assert.Equal(16, ctrl.GetCodeSize(1));
			}
		}

		[Fact]
		public void EditedOpcodeBytesAreWritten()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				// With the bytes listed last first, index Count - 2 is the mov's second byte, the
				// 01 at Code + 1.
				System.Collections.ArrayList bytes = ctrl.GetOpcodeCellData(1);	// last byte first
				((MemoryDisplayByte)bytes[bytes.Count - 2]).StrValue = "07";
				Feature020MemoryDumpTests.Call(frm, "hdtFeatureController1_WriteClick");
				// The low 16 bits of the dword at Code are the bytes B8 07, read back as 0x07B8.
				Assert.Equal(0x07B8ul, JTagLib.Current.HDT_Read(JTagLib.Current.GetCpuMask(0, 0), 4, Code, 32) & 0xFFFF);
			}
		}

		[Fact]
		public void BreakpointsFromTheMenuAndNoFreeDebugRegisterIsTold()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				ctrl.DisassembleInstructions(0, CODE_SIZE.CODESIZE_16);
				bool enabled = false;
				try
				{
					// Four hardware breakpoints fill rows 1 to 4; the fifth insert below is
					// refused.
					for (int row = 1; row <= 4; row++)
						Menu(frm, "menuItemInsertHwBp_Click", row);
					Assert.True(ctrl.IsHwBpSet(4, ref enabled));
					Menu(frm, "menuItemDisableHwBp_Click", 4);
					ctrl.IsHwBpSet(4, ref enabled);
					Assert.False(enabled);
					string msg = Feature022RegistersTests.MessageOf(() => Menu(frm, "menuItemInsertHwBp_Click", 5));
					Assert.StartsWith("No more HW breakpoints available", msg);
					Assert.False(ctrl.IsHwBpSet(5, ref enabled));

					// A software breakpoint still goes in on row 5 after the hardware ones have
					// run out.
					Menu(frm, "menuItemInsertSwBp_Click", 5);
					Assert.True(ctrl.IsSwBpSet(5, ref enabled));
					Menu(frm, "menuItemRemoveSwBp_Click", 5);
					Assert.False(ctrl.IsSwBpSet(5, ref enabled));
				}
				finally
				{
					// Removing them in finally keeps a failed assertion from leaving hardware
					// breakpoints on the shared target.
					for (int row = 1; row <= 4; row++)
						Menu(frm, "menuItemRemoveHwBp_Click", row);
				}
				Assert.False(ctrl.IsHwBpSet(1, ref enabled));
			}
		}

		[Fact]
		public void JumpRipStepOverAndRunToCursorDriveTheCore()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				ctrl.DisassembleInstructions(0, CODE_SIZE.CODESIZE_32);
				Core core = Platform.Current[0, 0];
				// These two registers are set and written to the target so that IsCSrIPInstr
				// reports row 1, at Code.
				core.RegisterArray.RegByID("200000000E1").Value = 0;
				core.RegisterArray.RegByID("200000000E1").WriteTarget();
				core.RegisterArray.RegByID("10000000009").Value = Code;
				core.RegisterArray.RegByID("10000000009").WriteTarget();
				Assert.True(ctrl.IsCSrIPInstr(1));

				// Jumping on row 1 moves register 10000000009 past the five-byte mov, to Code + 5.
				Menu(frm, "menuItemJumpRIP_Click", 1);
				core.RegisterArray.RegByID("10000000009").ReadTarget();
				Assert.Equal(Code + 5, core.RegisterArray.RegByID("10000000009").Value);

				Menu(frm, "menuItemStepInto_Click", 1);
				Assert.True(JTagOperation.IsDBReadyAssertedAll());

				// run to cursor: a temporary HW breakpoint on the row, then the target runs
				bool enabled = false;
				// Row 3 gets a temporary hardware breakpoint and the target runs, so DBReady
				// drops.
				Menu(frm, "menuItemRunToCursor_Click", 3);
				Assert.True(ctrl.IsHwBpSet(3, ref enabled));
				Assert.False(JTagOperation.IsDBReadyAssertedAll());
				// Debug mode is entered again before the temporary breakpoint is taken out.
				JTagOperation.EnterHDTDebugModeAll();
				Assert.True(ctrl.RemoveTempHwBp());
				Assert.False(ctrl.IsHwBpSet(3, ref enabled));
			}
		}

		[Fact]
		public void RunToCursorOnTheLastRowStopsThere()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				ctrl.DisassembleInstructions(0, CODE_SIZE.CODESIZE_32);
				// The last row's number equals GetNumRows, since rows start at 1.
				int last = ctrl.GetNumRows();
				bool enabled = false;
				Menu(frm, "menuItemRunToCursor_Click", last);
				Assert.True(ctrl.IsHwBpSet(last, ref enabled));
				JTagOperation.EnterHDTDebugModeAll();
				Assert.True(ctrl.RemoveTempHwBp());
			}
		}

		[Fact]
		public void DisassemblySavedAndLoadedComesBack()
		{
			MemDisasmController ctrl = new MemDisasmController();
			using (DisassemblyForm frm = Open(ctrl))
			{
				MemoryStream s = new MemoryStream();
				new BinaryFormatter().Serialize(s, frm.FormData);
				s.Position = 0;
				MemDisasmController ctrl2 = new MemDisasmController();
				using (DisassemblyForm frm2 = new DisassemblyForm(FeatureNames.DisassemblyForm, ctrl2))
				{
					frm2.FormData = (FormDataObject)new BinaryFormatter().Deserialize(s);
					// The second controller was never read from the target, so its rows come from
					// the deserialized FormData.
					Assert.Equal(ctrl.GetNumRows(), ctrl2.GetNumRows());
					Assert.Equal(ctrl.GetMnemonicStr(1), ctrl2.GetMnemonicStr(1));
				}
			}
		}

		[Fact]
		public void ICacheReadOfALineNotInTheCacheShowsNoLines()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ICacheDisasmController ctrl = new ICacheDisasmController();
			using (FrmICacheDisassembly frm = new FrmICacheDisassembly(FeatureNames.ICacheDisassemblyForm, ctrl))
			{
				// the simulated ICache holds no valid tag, and L2 display is off: the read stops at the miss
				Assert.Equal(0, ctrl.ReadTarget(0, 0, Code, 2));
				Assert.Empty(ctrl.Data(0, 0));
			}
		}

		/// <summary>
		/// Seeds one I-cache tag so the line at 0x100000 counts as cached: Tag = 0x100000 &gt;&gt;
		/// 15 = 0x20 and V = 1 are written to the target as one batch.
		/// </summary>
		static void CacheLine100000()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// way 0 of index 0 holds a valid tag for 0x100000 (the I-cache tag array written through the target)
			CacheArray tagA = Platform.Current[0, 0].CacheArray.CacheArrayByID(15);
			tagA.Reset();
			tagA.SetFieldValue("Tag", 0x100000 >> 15);	// address bits 39:15
			tagA.SetFieldValue("V", 1);
			JTagLib.Current.HDT_DoBatch(tagA.WriteBatchElements());
		}

		[Fact]
		public void ICacheReadOfALineInTheCacheDisassemblesIt()
		{
			CacheLine100000();
			ICacheDisasmController ctrl = new ICacheDisasmController();
			using (FrmICacheDisassembly frm = new FrmICacheDisassembly(FeatureNames.ICacheDisassemblyForm, ctrl))
			{
				Assert.Equal(1, ctrl.ReadTarget(0, 0, 0x100000, 1));
				Assert.Equal(0x100000UL, ctrl.StartAddress(0, 0));
				Assert.NotEmpty(ctrl.Data(0, 0));
			}
		}

		[Fact]
		public void ICacheEditedBytesAreWrittenToTheCacheLine()
		{
			CacheLine100000();
			ICacheDisasmController ctrl = new ICacheDisasmController();
			using (FrmICacheDisassembly frm = new FrmICacheDisassembly(FeatureNames.ICacheDisassemblyForm, ctrl))
			{
				ctrl.ReadTarget(0, 0, 0x100000, 1);
				// C3 is the ret opcode; the edit marks the line dirty, WriteTarget stores it, and
				// a fresh read decodes ret.
				new ICacheDisplayByte(((InstructionNode)ctrl.Data(0, 0)[0]).DisasmDataObj, 0).StrValue = "C3";
				Assert.True(ctrl.IsDirty(0, 0));
				Assert.True(ctrl.WriteTarget(0, 0));
				ctrl.ReadTarget(0, 0, 0x100000, 1);
				Assert.Equal("ret", ((InstructionNode)ctrl.Data(0, 0)[0]).MnemonicOp);
			}
		}
	}
}
