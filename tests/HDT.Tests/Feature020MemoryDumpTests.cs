/*
 * Drives the Memory Dump form and its controller. Read puts a physical address and byte count into
 * the form's private address input and presses Read, while Target reads a dword straight from the
 * simulated target's memory space. The tests check the dump grid's address, hex and ASCII columns,
 * the print grid, the error shown for a zero-length read and for a physical dump of an unmapped
 * linear address, and writing edited or filled bytes back to the target. The last test also saves
 * the controller's buffer to a file, overwrites the buffer and loads it back.
 */
using System;
using System.IO;
using System.Reflection;
using LANLETRA.HDT.Features.MemoryDump;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 020 Memory Dump through its controller and form as the program creates them.
	/// </summary>
	public class Feature020MemoryDumpTests
	{
		/// <summary>
		/// Looks only on MemDumpForm itself, so a private field declared on a base class would not
		/// be found.
		/// </summary>
		internal static object Field(object form, string name)
		{
			return typeof(MemDumpForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		internal static void Call(object form, string handler)
		{
			// Invokes the handler with a null sender and fresh default args.
			typeof(MemDumpForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, new HDTFeatureControllerArgs() });
		}

		internal static void Read(MemDumpForm frm, ulong address, uint numBytes)
		{
			MemoryAddressInput input = (MemoryAddressInput)Field(frm, "MemAddrInput");
			// A physical address type means the address is used without translation.
			input.AddrType = ADDRESS_TYPE.PHYSICAL;
			input.SegOffsetValue = address;
			input.NumOfBytes = numBytes;
			Call(frm, "hdtFeatureController1_ReadClick");
		}

		static ulong Target(ulong address)
		{
			// Space 4 is the memory space used throughout this file, read as 32 bits.
			return JTagLib.Current.HDT_Read(JTagLib.Current.GetCpuMask(0, 0), 4, address, 32);
		}

		[Fact]
		public void ReadShowsAddressHexAndAscii()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// Worked example: the dword 0x44434241 is stored little-endian as bytes 41 42 43 44,
			// which the ASCII columns show as ABCD.
			JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 4, 0x20000, 32, 0x44434241);
			MDController ctrl = new MDController();
			using (MemDumpForm frm = new MemDumpForm("Memory Dump", ctrl))
			{
				// 0x40 bytes fill four grid rows, so each row shows 16 bytes.
				Read(frm, 0x20000, 0x40);
				HDTGridControl grid = (HDTGridControl)Field(frm, "GridMemData");
				Assert.Equal(4, grid.RowCount);
				Assert.Equal("0000000000020000", grid[1, 2].Text);
				// The hex column shows the dword as a 32-bit value, while columns 8 to 11 show one
				// character per byte in memory order.
				Assert.Equal("44434241", grid[1, 3].Text);
				Assert.Equal("ABCD", grid[1, 8].Text + grid[1, 9].Text + grid[1, 10].Text + grid[1, 11].Text);
				// Column 3 of row 1 is the first data cell, so the cursor address is the dump's
				// start.
				Assert.StartsWith("Cursor Addr = 0000000000020000", ctrl.GetAddrPageInfo(1, 3));
			}
		}

		[Fact]
		public void PrintPutsTheAddressInputAboveTheDump()
		{
			JTagOperation.EnterHDTDebugModeAll();
			JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 4, 0x20000, 32, 0x44434241);
			using (MemDumpForm frm = new MemDumpForm("Memory Dump", new MDController()))
			{
				Read(frm, 0x20000, 0x40);
				// Building the print document fills the print grid: the address input sits in the
				// rows above the dump, whose first line lands on row 7.
				Assert.NotNull(frm.GetPrintDocument());
				Syncfusion.Windows.Forms.Grid.GridControl print = (Syncfusion.Windows.Forms.Grid.GridControl)Field(frm, "GridPrint");
				Assert.Equal("Address", print[2, 2].Text);
				Assert.Equal("0000000000020000", print[7, 3].Text);
				Assert.Equal("44434241", print[7, 4].Text);
			}
		}

		[Fact]
		public void ZeroLengthReadShowsTheControllersError()
		{
			MDController ctrl = new MDController();
			using (MemDumpForm frm = new MemDumpForm("Memory Dump", ctrl))
			{
				// MessageOf captures the text of the message box shown; for zero bytes it must
				// equal the controller's error.
				string shown = Feature022RegistersTests.MessageOf(() => Read(frm, 0x20000, 0));
				Assert.False(string.IsNullOrEmpty(ctrl.ErrorMessage));
				Assert.Equal(ctrl.ErrorMessage, shown);
			}
		}

		[Fact]
		public void PhysicalDumpOfAnUnmappedLinearAddressShowsTheErrorAndDumpsNothing()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			// Paging on with the page directory at 0x10000; its entry for 0x800000 is not present.
			JTagLib.Current.HDT_Write(core0, 4, 0x10008, 32, 0);
			// The trailing tuples give register IDs and the values the body runs with, providing
			// the paging setup described above.
			Feature001AddressTranslatorTests.WithRegs(delegate
			{
				using (MemDumpForm frm = new MemDumpForm("Memory Dump", new MDController()))
				{
					MemoryAddressInput input = (MemoryAddressInput)Field(frm, "MemAddrInput");
					input.AddrType = ADDRESS_TYPE.LINEAR;
					input.SegOffsetValue = 0x800000;
					input.NumOfBytes = 0x10;
					((System.Windows.Forms.CheckBox)Field(frm, "cbDumpPhysMem")).Checked = true;
					string shown = Feature022RegistersTests.MessageOf(() => Call(frm, "hdtFeatureController1_ReadClick"));
					Assert.Contains("does not exist", shown);
					Assert.Equal(0, ((HDTGridControl)Field(frm, "GridMemData")).RowCount);
				}
			}, ("2000000010A", 0x10000), ("20000000000", 0x80000011));
		}

		[Fact]
		public void EditedAndFilledBytesAreWrittenAndTheBufferSavesAndLoads()
		{
			JTagOperation.EnterHDTDebugModeAll();
			MDController ctrl = new MDController();
			using (MemDumpForm frm = new MemDumpForm("Memory Dump", ctrl))
			{
				// 0x10 bytes is one row of the dump.
				Read(frm, 0x21000, 0x10);
				((MemoryDisplayByte)ctrl.GetMemData(1, 3, 4)[0]).StrValue = "5A";
				Call(frm, "hdtFeatureController1_WriteClick");
				Assert.Equal(0x5Aul, Target(0x21000) & 0xFF);

				// At 32-bit width the fill value is padded on the left to eight hex digits.
				Assert.Equal("000000AB", new FillResetMemForm(32) { StrValue = "AB" }.StrValue);
				// The pattern repeats across the buffer, so the last dword of the 16 bytes, at
				// 0x2100C, also holds 0x11223344.
				ctrl.FillResetMemory("11223344");
				Call(frm, "hdtFeatureController1_WriteClick");
				Assert.Equal(0x11223344ul, Target(0x2100C));

				string file = Path.GetTempFileName();
				using (FileStream fs = File.Create(file)) ctrl.SaveBuffer(fs);
				// Overwrites the buffer so that reading 0x44 after the load can only come from the
				// file.
				ctrl.FillResetMemory("00");
				using (FileStream fs = File.OpenRead(file)) ctrl.LoadBuffer(fs);
				// 0x44 is the low byte of the pattern, the first byte of the buffer in memory
				// order.
				Assert.Equal(0x44ul, ((MemoryDisplayByte)ctrl.GetMemData(1, 3, 4)[0]).Value);
				File.Delete(file);
			}
		}
	}
}
