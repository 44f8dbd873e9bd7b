/*
 * Drives the target memory search form by reflection over a 256-byte physical region whose content
 * SetUpMemory writes through the probe. Search sets the address input and the opcode or string
 * pattern, and picks the matching radio button. It then invokes the Refresh handler while a timer
 * closes any search error box and records it. After a search, the controller's AddressList holds
 * the hits as 16-digit hex strings. The Show test opens the form through the main window fixture,
 * since clicking a hit opens another feature window there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANLETRA.HDT.Features.TargetMemorySearch;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 027 Target Memory Search through its controller and form as the program creates them; Show
	/// through the main window, which hosts the form.
	/// </summary>
	public class Feature027TargetMemorySearchTests : IClassFixture<MainWindowFixture>
	{
		/// <summary>
		/// Main window shared by every test in this class through the xUnit class fixture.
		/// </summary>
		readonly MainWindowFixture m_app;

		public Feature027TargetMemorySearchTests(MainWindowFixture app)
		{
			m_app = app;
		}

		static object Field(object form, string name)
		{
			return typeof(FrmTargetMemorySearch).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Call(object form, string handler, params object[] args)
		{
			typeof(FrmTargetMemorySearch).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		/// <summary>Memory 30000-300FF: DEADBEEF (as a dword) at 30010 and 30084, "HDT!" at 30040.</summary>
		static void SetUpMemory()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong mask = JTagLib.Current.GetCpuMask(0, 0);
			// Zeroes the whole 0x100-byte region first, so only the dwords written next can match.
			JTagLib.Current.HDT_WriteBlock(mask, 4, 0x30000, 0x100, new byte[0x100]);
			// Space 4 is memory. Each dword lies in memory low byte first, as the hit for 00 00 00
			// EF at 3000D below shows.
			JTagLib.Current.HDT_Write(mask, 4, 0x30010, 32, 0xDEADBEEF);
			JTagLib.Current.HDT_Write(mask, 4, 0x30084, 32, 0xDEADBEEF);
			JTagLib.Current.HDT_Write(mask, 4, 0x30040, 32, 0x21544448);
		}

		/// <summary>Search 30000-300FF as Refresh does; the message boxes shown are closed and their texts returned.</summary>
		static List<string> Search(FrmTargetMemorySearch frm, string opcode, string text)
		{
			MemoryAddressInput input = (MemoryAddressInput)Field(frm, "MemAddrInput");
			input.AddrType = ADDRESS_TYPE.PHYSICAL;
			// Physical 30000 for 0x100 bytes, the region SetUpMemory prepared.
			input.SegOffsetValue = 0x30000;
			input.NumOfBytes = 0x100;
			GridControl data = (GridControl)Field(frm, "gcSearchData");
			// Row 1 holds the opcode pattern and row 2 the string. The radio button in column 1 of
			// the chosen row picks which is searched: the string row unless text is null.
			data[1, 2].CellValue = opcode;
			data[2, 2].CellValue = text;
			RadioButton by = (RadioButton)data[text == null ? 1 : 2, 1].Control;
			by.Checked = true;
			// The click handler is called as well as setting Checked, as a user click would raise
			// both.
			Call(frm, "RadioButton_Click", by, EventArgs.Empty);

			List<string> boxes = new List<string>();
			// Every 300 ms, a modal form with the search error caption is closed and its caption
			// recorded. Callers can therefore count boxes but not read their messages.
			Timer closer = new Timer();
			closer.Interval = 300;
			closer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.Modal && f.Text == "Target Memory Search Error") { boxes.Add(f.Text); f.Close(); break; }
			};
			closer.Start();
			// Refresh runs the search. Any error box it opens is modal, so the timer closes it
			// during this call.
			Call(frm, "hdtFeatureController1_ReadClick", null, new HDTFeatureControllerArgs());
			closer.Stop();
			return boxes;
		}

		[Fact]
		public void OpcodeAndStringSearchesListTheHits()
		{
			SetUpMemory();
			TargetMemorySearchController ctrl = new TargetMemorySearchController();
			using (FrmTargetMemorySearch frm = new FrmTargetMemorySearch("Target Memory Search", ctrl))
			{
				// DEADBEEF finds the dwords at 30010 and 30084 with no error box, and the result
				// grid has one row per hit.
				Assert.Empty(Search(frm, "DEADBEEF", null));
				Assert.Equal(new[] { "0000000000030010", "0000000000030084" }, ctrl.AddressList.Cast<string>().ToArray());
				Assert.Equal(2, ((HDTGridControl)Field(frm, "gcSearchResult")).RowCount);

				// An empty opcode with text HDT! switches to string search, which finds only
				// 30040.
				Assert.Empty(Search(frm, "", "HDT!"));
				Assert.Equal(new[] { "0000000000030040" }, ctrl.AddressList.Cast<string>().ToArray());
			}
		}

		[Fact]
		public void AHitRightAfterAFailedPartialMatchIsListed()
		{
			SetUpMemory();
			// Two bytes at 3003E put more H characters ahead of the text at 30040, as the inline
			// note says.
			JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 4, 0x3003E, 16, 0x4848);	// "HHHDT!" at 3003E
			TargetMemorySearchController ctrl = new TargetMemorySearchController();
			using (FrmTargetMemorySearch frm = new FrmTargetMemorySearch("Target Memory Search", ctrl))
			{
				// Spaced hex bytes: three zero bytes, then the low byte EF of each DEADBEEF. The
				// hits are therefore 3 bytes before 30010 and 30084, at 3000D and 30081.
				Assert.Empty(Search(frm, "00 00 00 EF", null));
				Assert.Equal(new[] { "000000000003000D", "0000000000030081" }, ctrl.AddressList.Cast<string>().ToArray());

				// In HHHDT! from 3003E, a match begun at 3003E fails on its third byte, H instead
				// of D. The search must restart at 3003F, not skip past the failed bytes, to list
				// the hit there.
				Assert.Empty(Search(frm, "", "HHD"));
				Assert.Equal(new[] { "000000000003003F" }, ctrl.AddressList.Cast<string>().ToArray());
			}
		}

		[Fact]
		public void EmptyPatternSaysThereIsNothingToSearch()
		{
			SetUpMemory();
			TargetMemorySearchController ctrl = new TargetMemorySearchController();
			using (FrmTargetMemorySearch frm = new FrmTargetMemorySearch("Target Memory Search", ctrl))
			{
				// With both patterns empty there is one error box each time. SearchMemory returns
				// the message for the kind selected: opcode when text is null, string when it is
				// "".
				Assert.Single(Search(frm, "", null));
				Assert.Equal("No Opcode data to search", ctrl.SearchMemory());
				Assert.Single(Search(frm, "", ""));
				Assert.Equal("No string data to search", ctrl.SearchMemory());
				// A refused search leaves no hits.
				Assert.Empty(ctrl.AddressList);
			}
		}

		/// <summary>Show on the second hit; the grid of the feature window it opens.</summary>
		HDTGridControl Show(FrmTargetMemorySearch frm)
		{
			// Counts feature windows before and after the Show button of row 2, the second hit, so
			// exactly one new window must open.
			int before = m_app.Main.GetFeatures().Count;
			Call(frm, "gcSearchResult_CellButtonClicked", Field(frm, "gcSearchResult"), new GridCellButtonClickedEventArgs(2, 2));
			Assert.Equal(before + 1, m_app.Main.GetFeatures().Count);
			// Returns the memory grid of the newest feature window; its first cell gives the
			// address the window opened at.
			return (HDTGridControl)Feature020MemoryDumpTests.Field(m_app.Main.GetFeatures().Cast<Form>().Last(), "GridMemData");
		}

		[Fact]
		public void ShowOpensDisassemblyOrMemoryDumpAtTheHit()
		{
			SetUpMemory();
			// Created through the main window, so Show can add feature windows beside it.
			FrmTargetMemorySearch frm = (FrmTargetMemorySearch)m_app.Main.CreateFeature("Target Memory Search", true);
			Assert.NotNull(frm);
			try
			{
				Search(frm, "DEADBEEF", null);
				// the choice lies beside the address input, not under it
				Assert.False(((Control)Field(frm, "MemAddrInput")).Bounds.IntersectsWith(((Control)Field(frm, "groupBox1")).Bounds));
				// Before radMemDump is checked, Show opens a window whose first row is the second
				// hit, 30084; with it checked, the memory dump does the same.
				Assert.Equal("0000000000030084", Show(frm)[1, 2].Text);
				((RadioButton)Field(frm, "radMemDump")).Checked = true;
				Assert.Equal("0000000000030084", Show(frm)[1, 2].Text);
			}
			finally
			{
				// Closes the feature windows through the main window's handler, even when an
				// assert fails.
				m_app.Click("biCloseAllFeatures_Click");
			}
		}

		[Fact]
		public void PasteDropsTabsAndLineBreaks()
		{
			using (FrmTargetMemorySearch frm = new FrmTargetMemorySearch("Target Memory Search", new TargetMemorySearchController()))
			{
				// Paste acts on the current cell of the focused grid, so the form is shown and the
				// string cell of row 2 made current.
				frm.Show();
				GridControl data = (GridControl)Field(frm, "gcSearchData");
				data.Focus();
				data.CurrentCell.MoveTo(2, 2);
				// The tab and the CR/LF in the text are dropped on paste, leaving HDT!.
				Clipboard.SetText("HD\tT\r\n!");
				Call(frm, "miPaste_Click", null, EventArgs.Empty);
				Assert.Equal("HDT!", data[2, 2].Text);
			}
		}
	}
}
