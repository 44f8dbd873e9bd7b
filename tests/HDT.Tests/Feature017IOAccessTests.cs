/*
 * Drives the IO Access form and its controller by reaching private grid fields and event handlers
 * through reflection, the way a user's typing and button presses would. Access fills the input
 * grid's size, port and value cells, updates the value cell's mask for the size, then invokes a
 * button handler. The tests then check the history grid, the controller's history list, the
 * simulated target's I/O space, the tab-separated text save, and that the form data survives a
 * BinaryFormatter round trip into a new form. Tests that touch the target first put all cores into
 * HDT debug mode.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.IOAccessFeature;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 017 IO Access through its controller and form as the program creates them.
	/// </summary>
	public class Feature017IOAccessTests
	{
		/// <summary>
		/// xUnit creates a new instance of the class for each test, so the working directory is
		/// reset to the test assembly's folder before every test and relative file lookups resolve
		/// there.
		/// </summary>
		public Feature017IOAccessTests()
		{
			// The port's node comes from PropertyPage.config in the program's folder.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Finds a private instance method by name and invokes it, returning its result; handlers
		/// here take (sender, args).
		/// </summary>
		static object Call(FrmIOAccess frm, string name, params object[] args)
		{
			return typeof(FrmIOAccess).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
		}

		/// <summary>
		/// Reads a private grid field of the form by name.
		/// </summary>
		static HDTGridControl Grid(FrmIOAccess frm, string name)
		{
			return (HDTGridControl)typeof(FrmIOAccess).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
		}

		/// <summary>Fills port, value and size as the user does, then presses Wr All or Refresh.</summary>
		static void Access(FrmIOAccess frm, string port, string value, string size, string button)
		{
			HDTGridControl input = Grid(frm, "gcInputValues");
			input[3, 2].CellValue = size;
			// The size goes in first so the value cell's mask matches it before the value is
			// typed; at 16 bits the mask becomes HHHH, four hex digits, as the first test checks.
			Call(frm, "UpdateGridObjectMask", size);
			(input[1, 2].Tag as HDTGridTextBoxObject).Data = port;
			(input[2, 2].Tag as HDTGridTextBoxObject).Data = value;
			// Handlers are invoked with a null sender and fresh default args.
			Call(frm, button, null, new HDTFeatureControllerArgs());
		}

		[Fact]
		public void WriteAndReadAPortShowTheValueAndAddHistoryRowsOnTop()
		{
			// The write and read below reach the simulated target only with the cores in debug
			// mode.
			JTagOperation.EnterHDTDebugModeAll();
			IOAccessController ctrl = new IOAccessController();
			using (FrmIOAccess frm = new FrmIOAccess("IO Access", ctrl))
			{
				Access(frm, "84", "BEEF", "16", "portController_WriteAllClick");
				Assert.Equal("HHHH", (Grid(frm, "gcInputValues")[2, 2].Tag as HDTGridTextBoxObject).Mask);
				// The read starts with 0 in the value cell, so seeing BEEF there afterwards shows
				// the value came back from the port.
				Access(frm, "84", "0", "16", "portController_ReadClick");

				HDTGridControl history = Grid(frm, "gcIOHistory");
				// Newest entries go on top: row 1 is the read, row 2 the earlier write.
				Assert.Equal(2, history.RowCount);
				Assert.Equal(new[] { "R", "84", "16", "BEEF" }, new[] { history[1, 1].Text, history[1, 2].Text, history[1, 3].Text, history[1, 4].Text });
				Assert.Equal("W", history[2, 1].Text);
				Assert.Equal("BEEF", (Grid(frm, "gcInputValues")[2, 2].Tag as HDTGridTextBoxObject).Data);
				// Reads the port directly (space 5, port 0x84, 16 bits) to confirm the write
				// reached the target and not only the grid.
				Assert.Equal(0xBEEFul, JTagLib.Current.HDT_Read(JTagLib.Current.GetCpuMask(0, 0), 5 /* I/O space */, 0x84, 16));
			}
		}

		[Fact]
		public void RefreshWithThePortEmptyDoesNothing()
		{
			IOAccessController ctrl = new IOAccessController();
			using (FrmIOAccess frm = new FrmIOAccess("IO Access", ctrl))
			{
				// The user clears the port cell and types a value.
				Grid(frm, "gcInputValues")[1, 2].Text = "";
				Grid(frm, "gcInputValues")[2, 2].Text = "12";
				// With the port cell empty, neither handler adds a history row or a controller
				// history entry.
				Call(frm, "portController_ReadClick", null, new HDTFeatureControllerArgs());
				Call(frm, "portController_WriteAllClick", null, new HDTFeatureControllerArgs());
				Assert.Equal(0, Grid(frm, "gcIOHistory").RowCount);
				Assert.Empty(ctrl.HistoryList);
			}
		}

		[Fact]
		public void HistoryRowIsRecalledAndTheHistoryIsSavedAndLoaded()
		{
			JTagOperation.EnterHDTDebugModeAll();
			IOAccessController ctrl = new IOAccessController();
			// The stream outlives the first form so a second form can load what it saved.
			MemoryStream ioa = new MemoryStream();
			using (FrmIOAccess frm = new FrmIOAccess("IO Access", ctrl))
			{
				Access(frm, "80", "5A", "8", "portController_WriteAllClick");
				Access(frm, "70", "1234", "16", "portController_WriteAllClick");
				// Row 2 holds the older write (port 80), since newer rows are added above;
				// double-clicking it copies port, size and value back into the input grid.
				Call(frm, "gcIOHistory_CellDoubleClick", null, new Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs(2, 1, null));
				HDTGridControl input = Grid(frm, "gcInputValues");
				Assert.Equal(new[] { "80", "8", "5A" }, new[] { (input[1, 2].Tag as HDTGridTextBoxObject).Data, input[3, 2].Text, (input[2, 2].Tag as HDTGridTextBoxObject).Data });

				new BinaryFormatter().Serialize(ioa, frm.FormData);
				MemoryStream txt = new MemoryStream();
				StreamWriter writer = new StreamWriter(txt);
				ctrl.SaveTextfile(writer);
				writer.Flush();
				// Each field is followed by two tabs, and entries appear newest first, matching
				// the grid order.
				Assert.EndsWith("W\t\t70\t\t16\t\t1234\t\t" + writer.NewLine + "W\t\t80\t\t8\t\t5A\t\t", System.Text.Encoding.UTF8.GetString(txt.ToArray()));
			}
			// Rewinds the stream so deserialization starts at the saved data.
			ioa.Position = 0;
			using (FrmIOAccess frm = new FrmIOAccess("IO Access", new IOAccessController()))
			{
				// Loading into a form with a fresh controller rebuilds both history rows in the
				// same order.
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(ioa);
				HDTGridControl history = Grid(frm, "gcIOHistory");
				Assert.Equal(2, history.RowCount);
				Assert.Equal("70", history[1, 2].Text);
				Assert.Equal("5A", history[2, 4].Text);
			}
		}
	}
}
