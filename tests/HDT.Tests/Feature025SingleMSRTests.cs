/*
 * Drives the single-MSR form by reflection. Open builds it and raises the node/core change handler
 * for node 0, core 0. Tests then move the grid's current cell, set cell text and invoke private
 * click handlers as the toolbar buttons would. Reads and writes are checked against the register
 * objects of the platform's first core and the target behind them. For Update, AnswerUpdate starts
 * a timer before the click, and its ticks fill in and confirm the update dialog while the click
 * waits on it. Error texts are captured with Feature022RegistersTests.MessageOf.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using LANLETRA.HDT.Features.SingleMSR;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 025 Single MSR through its controller and form as the program creates them.
	/// </summary>
	public class Feature025SingleMSRTests
	{
		/// <summary>
		/// Reads a private instance field declared on the object's own type; it serves both the
		/// main form and the update dialog.
		/// </summary>
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Click(FrmSingleMSR frm, string handler)
		{
			// Handlers get a null sender and empty controller args.
			HDTFeatureControllerArgs e = new HDTFeatureControllerArgs();
			typeof(FrmSingleMSR).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(frm, new object[] { null, e });
		}

		static FrmSingleMSR Open()
		{
			FrmSingleMSR frm = new FrmSingleMSR(FeatureNames.SingleMSR, new SingleMSRController());
			HDTFeatureControllerArgs e = new HDTFeatureControllerArgs();
			e.currentNode = 0;
			e.currentCore = 0;
			// Selecting node 0, core 0 through the change handler ties the form to the first core
			// before any read or write.
			typeof(FrmSingleMSR).GetMethod("hdtFeatureController_SelectedNodeCoreChanged", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(frm, new object[] { null, e });
			return frm;
		}

		/// <summary>Types text into the value column of a row, as the user does.</summary>
		static void Type(HDTGridControl grid, int row, string text)
		{
			// Text goes into the current cell through its renderer's editor, not straight into the
			// cell's stored value.
			grid.CurrentCell.MoveTo(row, 2);
			grid.CurrentCell.Renderer.ControlText = text;
		}

		/// <summary>Answers the Update dialog when it shows: the given address and name, then OK.</summary>
		static void AnswerUpdate(string address, string name)
		{
			// A WinForms timer, so its ticks run on this thread while the dialog's modal loop
			// pumps messages.
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f is FrmSingleMSRUpdate)
					{
						// Stops first, so a later tick cannot answer the dialog a second time.
						t.Stop();
						HDTGridControl g = (HDTGridControl)Field(f, "singleMSRGrid");
						// Row 2 of the dialog grid holds the address in column 1 and the name in
						// column 2; buOK_Click then accepts them.
						g[1, 2].Text = address;
						g[2, 2].Text = name;
						f.GetType().GetMethod("buOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
						return;
					}
			};
			t.Start();
		}

		[Fact]
		public void ChosenMsrIsReadAndWritten()
		{
			JTagOperation.EnterHDTDebugModeAll();
			Register efer = Platform.Current[0, 0].RegisterArray.RegByID("300C0000080");
			// Puts a known value, 0x500, into the register on the target, so Refresh can be
			// checked against it.
			efer.Value = 0x500;
			efer.WriteTarget();
			using (FrmSingleMSR frm = Open())
			{
				HDTGridControl grid = (HDTGridControl)Field(frm, "singleMSRGrid");
				// Row 2, column 2 is the name combo. Choosing the register's index in msrList and
				// closing the drop-down as Done selects it.
				grid.CurrentCell.MoveTo(2, 2);
				int index = ((ArrayList)Field(frm, "msrList")).IndexOf(efer);
				((Syncfusion.Windows.Forms.Grid.GridComboBoxCellRenderer)grid.CurrentCell.Renderer).ListBoxPart.SelectedIndex = index;
				typeof(FrmSingleMSR).GetMethod("singleMSRGrid_CurrentCellCloseDropDown", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(frm, new object[] { grid, new Syncfusion.Windows.Forms.PopupClosedEventArgs(Syncfusion.Windows.Forms.PopupCloseType.Done) });
				// The selection fills the row's name and a size of 64.
				Assert.Equal("EFER", grid[2, 2].Text);
				Assert.Equal("64", grid[5, 2].Text);

				Click(frm, "hdtFeatureController_ReadClick");
				// The value cell shows underscores between digit groups; they are removed before
				// parsing as hex.
				Assert.Equal(0x500ul, Convert.ToUInt64(grid[6, 2].Text.Replace("_", ""), 16));

				// The write accepts the same underscored form, and the register read back from the
				// target holds 0xD01.
				grid[6, 2].Text = "00000000_00000D01";
				Click(frm, "hdtFeatureController_WriteClick");
				efer.ReadTarget();
				Assert.Equal(0xD01ul, efer.Value);
			}
		}

		[Fact]
		public void RefreshWithNothingChosenOrAnUnlistedAddressIsRefused()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmSingleMSR frm = Open())
			{
				// With no register chosen, Refresh is refused with this message.
				Assert.Equal("Not a valid Address", Feature022RegistersTests.MessageOf(() => Click(frm, "hdtFeatureController_ReadClick")));
				HDTGridControl grid = (HDTGridControl)Field(frm, "singleMSRGrid");
				// C0019999 is not a listed address, so Insert refuses it.
				grid[1, 2].Text = "C0019999";
				Assert.Equal("MSR Address = C0019999h is invalid", Feature022RegistersTests.MessageOf(() => Click(frm, "buInsertMSR_Click")));
			}
		}

		[Fact]
		public void CustomMsrIsInsertedUpdatedAndKeepsOffOthersAddresses()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmSingleMSR frm = Open())
			{
				HDTGridControl grid = (HDTGridControl)Field(frm, "singleMSRGrid");
				Type(grid, 1, "0000001B");	// this build inserts only listed addresses
				Type(grid, 2, "MyApicBase");
				// Once address and name are typed, the Insert button is enabled.
				Assert.True(((Button)Field(frm, "buInsertMSR")).Enabled);
				Click(frm, "buInsertMSR_Click");
				// After insert, the first core's register array holds a register under the custom
				// ID with the typed name.
				Assert.Equal("MyApicBase", Platform.Current[0, 0].RegisterArray.RegByID("3SM000000000000001B").Name);

				// Started before the click, because the update dialog opens inside buUpdate_Click.
				AnswerUpdate("C0019000", "Renamed");
				Click(frm, "buUpdate_Click");
				// Update moves the register to the new address: the old ID is gone, and the grid
				// shows the new one as read-write at 32 bits.
				Assert.Null(Platform.Current[0, 0].RegisterArray.RegByID("3SM000000000000001B"));
				Register custom = Platform.Current[0, 0].RegisterArray.RegByID("3SM00000000C0019000");
				Assert.Equal("Renamed", custom.Name);
				Assert.Equal("READWRITE", grid[4, 2].Text);
				Assert.Equal("32", grid[5, 2].Text);

				AnswerUpdate("000001D9", "Renamed");
				// An address another register already holds is refused, and the message names that
				// register.
				Assert.Equal("Cannot Set Address: This Address is already used for DebugCtlMSR", Feature022RegistersTests.MessageOf(() => Click(frm, "buUpdate_Click")));
				// The custom register is removed so later tests on the shared platform don't find
				// it.
				Platform.Current[0, 0].RegisterArray.Remove(custom);
			}
		}
	}
}
