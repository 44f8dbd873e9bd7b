/*
 * Tests the BTHB code flow feature end to end against a simulated target. SetUpBuffer writes a
 * small real-mode program and a list of packed 12-byte trace entries into target memory, then
 * returns the address just past the last entry. Generate runs the form's own read handler through
 * reflection, while a timer closes any message box that handler opens. Each test then checks the
 * controller's rows, the grid, the saved text or the error text against the trace. Each
 * SetUpBuffer call rewrites the buffer, so a test can change the trace partway through, as the
 * empty-trace test does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.BTHBCodeFlow;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 004 BTHB Code Flow: real-mode code at 1000:0000 and its trace entries written into the simulated
	/// target's buffer (node 0 core 0, base A0000), rebuilt through the form as the program creates it.
	/// </summary>
	public class Feature004BTHBCodeFlowTests
	{
		/// <summary>
		/// Reads a private instance field by reflection; a misspelt name makes GetField return
		/// null, and the test then fails with a NullReferenceException.
		/// </summary>
		static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>
		/// Packs one entry: bytes 0–7 hold the address and bytes 8–9 the selector, both
		/// little-endian, and the high nibble of byte 11 holds the tag. For example, Entry(2, 0x20,
		/// 0x1000) gives byte 0 = 0x20, byte 9 = 0x10 and byte 11 = 0x20. A tag above 15 would lose
		/// its upper bits when cast to byte.
		/// </summary>
		static byte[] Entry(int tag, ulong address, ushort selector)
		{
			byte[] e = new byte[12];
			for (int i = 0; i < 8; i++)
				e[i] = (byte)(address >> (8 * i));
			e[8] = (byte)selector; e[9] = (byte)(selector >> 8);
			e[11] = (byte)(tag << 4);
			return e;
		}

		/// <summary>Writes the code (nop, nop, jmp 20; 20: mov ax,1, ret; 40: jz 50; 50: jmp 60; 60: hlt) and the entries; returns the stop address.</summary>
		static ulong SetUpBuffer(params byte[][] entries)
		{
			JTagOperation.EnterHDTDebugModeAll();
			Core core = Platform.Current[0, 0];
			byte[] code = new byte[0x70];
			new byte[] { 0x90, 0x90, 0xEB, 0x1C }.CopyTo(code, 0);
			new byte[] { 0xB8, 0x01, 0x00, 0xC3 }.CopyTo(code, 0x20);
			new byte[] { 0x74, 0x0E }.CopyTo(code, 0x40);
			new byte[] { 0xEB, 0x0E }.CopyTo(code, 0x50);
			code[0x60] = 0xF4;
			// The code goes at physical 0x10000, which is real-mode segment 1000 times 16, so
			// offset 0 of selector 1000 in the trace finds it.
			JTagLib.Current.HDT_WriteBlock(core.CoreMask, 4, 0x10000, (uint)code.Length, code);

			// The entries lie back to back, so entry i starts at byte 12·i of the buffer.
			byte[] b = new byte[12 * entries.Length];
			for (int i = 0; i < entries.Length; i++)
				entries[i].CopyTo(b, 12 * i);
			// These four core registers are set before the entries are written. One of them is
			// given the base A0000 and another the entries' byte count.
			JTagLib.Current.HDT_Write(core.CoreMask, 3, 0xC0011007, 64, 0xA0000);
			JTagLib.Current.HDT_Write(core.CoreMask, 3, 0xC0011009, 64, 0xA7FF7);
			JTagLib.Current.HDT_Write(core.CoreMask, 3, 0xC0011008, 64, (ulong)b.Length);
			JTagLib.Current.HDT_Write(core.CoreMask, 3, 0xC0011010, 64, 0x2864);
			JTagLib.Current.HDT_WriteBlock(core.CoreMask, 4, 0xA0000, (uint)b.Length, b);
			// Five entries take 60 bytes, so the stop address is 0xA003C.
			return 0xA0000 + (ulong)b.Length;
		}

		static byte[][] Trace()
		{
			return new byte[][] {
				Entry(0, 0x00, 0x1000),          // trace start
				Entry(2, 0x20, 0x1000),          // jmp 20
				Entry(2, 0x40, 0x1000),          // ret to 40
				Entry(1, 0xC0000000, 0),         // bit map: marker, then jz taken
				Entry(2, 0x60, 0x1000) };        // jmp 60
		}

		/// <summary>Generate as Refresh does; the captions of the message boxes it shows are returned.</summary>
		static List<string> Generate(BTHBCodeFlowForm frm, ulong start, ulong stop)
		{
			BTHBTraceAddressControl addr = (BTHBTraceAddressControl)Field(frm, "BTHBAddressControl");
			addr.StartAddress = start;
			addr.StopAddress = stop;
			List<string> boxes = new List<string>();
			// ShowDialog pumps messages while a box is open, so this Forms timer still ticks
			// inside the blocking Invoke below. Each tick closes at most one modal form other than
			// the progress bar and records its caption.
			Timer closer = new Timer();
			closer.Interval = 300;
			closer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f != frm && f.Modal && !(f is LANLETRA.HDT.HDTLib.SmartProgressBar.FrmSmartProgressBar)) { boxes.Add(f.Text); f.Close(); break; }
			};
			closer.Start();
			typeof(BTHBCodeFlowForm).GetMethod("hdtFeatureController1_ReadClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(frm, new object[] { null, new HDTFeatureControllerArgs() });
			closer.Stop();
			return boxes;
		}

		[Fact]
		public void CodeFlowFollowsTheTraceAndShowsPageInformation()
		{
			ulong stop = SetUpBuffer(Trace());
			BTHBCodeFlowController ctrl = new BTHBCodeFlowController();
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", ctrl))
			{
				Assert.Empty(Generate(frm, 0xA0000, stop));
				// There are eight rows: nop, nop, jmp, mov, ret, jz, jmp and hlt. The ret lands at
				// 40, the bit-map entry makes jz go to 60, and the last entry jumps to 60.
				Assert.Equal(8, ctrl.NumInstructions);
				Assert.Equal("1000:0000000000000000", ctrl.GetAddrStr(1));
				Assert.Equal("1000:0000000000000040", ctrl.GetAddrStr(6));
				Assert.Equal("1000:0000000000000060", ctrl.GetAddrStr(8));
				Assert.Equal("EB1C", ctrl.GetHexDataStr(3));
				Assert.Equal("ret", ctrl.GetMnemonicOpStr(5).Trim());
				Assert.Equal(16, ctrl.GetCodeSize(1));
				Assert.True(ctrl.IsNewTraceStart(1));

				// the taken jz carries the bit map entry (coloured as a taken conditional branch)
				bool shown = false, taken = false;
				int tag = -1;
				Assert.True(ctrl.GetEntryInfoAtRow(6, ref shown, ref taken, ref tag));
				Assert.True(shown && taken);
				Assert.Equal((int)TRACE_ADDRESS_MATCH.COND_BRANCH, tag);
				// Row 6's entry is the bit-map entry, the fourth in the buffer: 3 × 12 = 36 = 0x24
				// bytes from the start.
				Assert.Equal("0000000000000024", ctrl.GetEntryOffsetStr(6));

				HDTGridControl grid = (HDTGridControl)Field(frm, "gridCodeFlow");
				Assert.Equal(8, grid.RowCount);
				// Row 4 is the mov at 1000:0020, whose physical address is 0x1000·16 + 0x20 =
				// 0x10020.
				grid.CurrentCell.MoveTo(4, 1);
				typeof(BTHBCodeFlowForm).GetMethod("gridCodeFlow_CurrentCellActivated", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(frm, new object[] { grid, EventArgs.Empty });
				string info = ((Label)Field(frm, "labelAddrPageInfo")).Text;
				Assert.StartsWith("Cursor Addr = 1000:0000000000000020 = 0000000000010020 (Phys)", info);
				Assert.Contains("PG = 0,  PE = 0", info);
			}
		}

		[Fact]
		public void ARangeOfOneEntryKeepsItsEntryAndGivesTheWarning()
		{
			SetUpBuffer(Trace());
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", new BTHBCodeFlowController()))
			{
				// one entry gives no instruction to follow; the stop address is put past that entry
				Assert.Equal(new[] { "BTHB Code Flow Warning" }, Generate(frm, 0xA0000, 0xA000C));
				// 0xA000C is exactly one entry past the base, so the stop address keeps its value.
				Assert.Equal(0xA000Cul, ((BTHBTraceAddressControl)Field(frm, "BTHBAddressControl")).StopAddress);
			}
		}

		[Fact]
		public void AnEmptyRegisterValueGivesAMessage()
		{
			ulong stop = SetUpBuffer(Trace());
			BTHBCodeFlowController ctrl = new BTHBCodeFlowController();
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", ctrl))
			{
				((HDTGridControl)Field(frm, "gridRegisters"))[3, 1].Text = "";	// the CR3 value cleared
				Assert.Equal(new[] { "BTHB Code Flow Error" }, Generate(frm, 0xA0000, stop));
				// A failed generate leaves no rows behind.
				Assert.Equal(0, ctrl.NumInstructions);
			}
		}

		[Fact]
		public void SavedCodeFlowLoadsIntoANewFormAndSavesAsText()
		{
			ulong stop = SetUpBuffer(Trace());
			MemoryStream file = new MemoryStream();
			string text;
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", new BTHBCodeFlowController()))
			{
				Generate(frm, 0xA0000, stop);
				// The first form is disposed before loading, so the rows in the second form come
				// only from the serialized data.
				new BinaryFormatter().Serialize(file, frm.FormData);	// what Save As .bcf writes
				MemoryStream txt = new MemoryStream();
				StreamWriter sw = new StreamWriter(txt);
				frm.SaveTextFile(0, 0, sw);								// what Save As .txt writes
				sw.Flush();
				text = System.Text.Encoding.UTF8.GetString(txt.ToArray());
			}
			Assert.Contains("Start Address: 00000000000A0000", text);
			Assert.Contains("1000:0000000000000040", text);

			file.Position = 0;
			BTHBCodeFlowController ctrl = new BTHBCodeFlowController();
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", ctrl))
			{
				frm.FormData = new BinaryFormatter().Deserialize(file) as FormDataObject;	// what Load sets
				Assert.Equal(8, ctrl.NumInstructions);
				Assert.Equal("1000:0000000000000060", ctrl.GetAddrStr(8));
				Assert.Equal("EB1C", ctrl.GetHexDataStr(3));
			}
		}

		[Fact]
		public void NoEntriesOrOnlyBitMapEntriesEachGiveTheirMessage()
		{
			ulong stop = SetUpBuffer(Trace());
			BTHBCodeFlowController ctrl = new BTHBCodeFlowController();
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", ctrl))
			{
				// a start address outside the buffer gives no entries: the address control says why
				Generate(frm, 0x90000, stop);
				Assert.StartsWith("Invalid Parameters:  Start Address and Stop Address must be within the bounds",
					((BTHBTraceAddressControl)Field(frm, "BTHBAddressControl")).ErrorMsg);
				Assert.Equal(0, ctrl.NumInstructions);

				// The buffer is rewritten with two bit-map entries and no address entries, so
				// there is nothing to follow.
				stop = SetUpBuffer(Entry(1, 0xC0000000, 0), Entry(1, 0x80000000, 0));
				Assert.Equal(new[] { "BTHB Code Flow Warning" }, Generate(frm, 0xA0000, stop));
				Assert.Equal(0, ctrl.NumInstructions);
			}
		}

		[Fact]
		public void RegisterLoadIndexesPointAtTheirEntriesAfterTimeStampsAreMerged()
		{
			// In the comments above, tag 0 starts the trace and tag 10 is a time stamp. The tag 8
			// entry is the one recorded as a register load.
			ulong stop = SetUpBuffer(Entry(0, 0x00, 0x1000), Entry(10, 0x1234, 0), Entry(8, 0x5000, 0), Entry(2, 0x20, 0x1000));
			using (BTHBCodeFlowForm frm = new BTHBCodeFlowForm("BTHB Code Flow", new BTHBCodeFlowController()))
			{
				BTHBTraceAddressControl addr = (BTHBTraceAddressControl)Field(frm, "BTHBAddressControl");
				addr.StartAddress = 0xA0000;
				addr.StopAddress = stop;
				ArrayList loads = new ArrayList();
				ArrayList entries = addr.CreateTraceEntries(ref loads);	// as Refresh builds them
				Assert.Equal(3, entries.Count);	// the time stamp is folded into the trace start
				// Merging the time stamp moves the tag 8 entry from index 2 to index 1. The single
				// load index must follow that move and point at it.
				Assert.Equal(8, ((BTHBTraceEntry)entries[(int)Assert.Single(loads)]).Tag);
			}
		}
	}
}
