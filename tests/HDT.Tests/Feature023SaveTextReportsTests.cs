/*
 * Tests the Save Text Reports feature: the report window's grid of check boxes and settings, its
 * export to a text file, the dialog form that stores choices in the controller it is given, and
 * the .str settings saved through BinaryFormatter. Set moves the grid's current cell and sets its
 * renderer text, as a click or typing does. Application_ stands in for the program so the cache
 * section can find an open cache window by name. Tests that export enter HDT debug mode and write
 * to a temporary file, which they delete after reading.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.CacheArrayFeature;
using LANLETRA.HDT.Features.SaveTextReportsFeature;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 023 Save Text Reports: the report window, its dialog mode and its .str settings, through
	/// the part's controller and forms as the program creates them.
	/// </summary>
	public class Feature023SaveTextReportsTests
	{
		/// <summary>
		/// Reuse the PCI tests' helpers, which search base classes too; Call passes
		/// EventArgs.Empty.
		/// </summary>
		static object Field(object o, string name) { return Feature021PCIDeviceSearchTests.Field(o, name); }
		static void Call(object o, string name) { Feature021PCIDeviceSearchTests.Call(o, name, EventArgs.Empty); }

		/// <summary>Sets a cell of the report grid as a click on a check box or typing in it does.</summary>
		static void Set(FrmSaveTextReports frm, int row, int col, string text)
		{
			HDTGridControl grid = (HDTGridControl)Field(frm, "saveTextGrid");
			grid.CurrentCell.MoveTo(row, col);
			// Setting the renderer's control text edits the current cell as user input would, so
			// the grid's change handling runs.
			grid.CurrentCell.Renderer.ControlText = text;
		}

		/// <summary>The program's list of open windows, as the cache sections look them up.</summary>
		class Application_ : IHDTApplication
		{
			readonly ArrayList m_features;
			public Application_(params object[] features) { m_features = new ArrayList(features); }
			public Form CreateFeature(string featureName, bool show, ArrayList objects) { return null; }
			public Form CreateFeature(string featureName, bool show) { return null; }
			public ArrayList GetFeatures() { return m_features; }
			public bool PollDBReadyButtonChecked { get; set; }
		}

		[Fact]
		public void ExportWritesTheCheckedRegistersMemoryDisassemblyCacheAndPCISections()
		{
			JTagOperation.EnterHDTDebugModeAll();
			string file = Path.GetTempFileName();
			// The global application is saved and restored in finally, so later tests see the real
			// one even if the export throws.
			IHDTApplication program = HDTGlobals.HDTApplication;
			using (FrmCacheDataArray icache = new FrmCacheDataArray("ICache Data Array", new ICacheDataController()))
			using (FrmSaveTextReports frm = new FrmSaveTextReports(FeatureNames.SaveTextReportsForm, new SaveTextReportsController()))
			{
				icache.Name = "ICache Data Array";	// the program names each window after its feature
				// The cache section looks up the ICache window through this list.
				HDTGlobals.HDTApplication = new Application_(icache);
				try
				{
					Set(frm, 1, 1, "1");	// GPRs
					Set(frm, 1, 3, "1");	// rIP
					Set(frm, 2, 1, "1");	// memory dump
					Set(frm, 4, 1, "1");	// disassembly
					Set(frm, 6, 1, "1");	// ICache
					Set(frm, 8, 1, "1");	// PCI, buses 0 to 0
					Set(frm, 8, 5, "0");
					((TextBox)Field(frm, "tbFileName")).Text = file;
					Call(frm, "buExportReport_Click");
				}
				finally
				{
					HDTGlobals.HDTApplication = program;
				}
			}
			// The export wrote to the temporary file; its text is read and the file deleted before
			// the checks.
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("rIP Register", text);
			Assert.Contains("GPRs", text);
			Assert.Contains("Memory:", text);
			Assert.Contains("Number of Bytes: 200", text);
			Assert.Matches("Disassembly (16|32|64) Bit", text);
			Assert.Contains("ICache Data Array", text);
			// Only bus 0 was scanned, so bus 1 never appears.
			Assert.Contains("HyperTransport Technology Configuration  Bus: 0, Device: 24, Func: 0", text);
			Assert.DoesNotContain("Bus: 1,", text);
		}

		[Fact]
		public void CompactGPRsFollowTheOtherRegisterSectionsInTheSameFile()
		{
			JTagOperation.EnterHDTDebugModeAll();
			string file = Path.GetTempFileName();
			SaveTextReportsController ctrl = new SaveTextReportsController();
			ctrl.GPRChecked = true;
			ctrl.GPRCompactChecked = true;
			// Writes only the register sections, returning true on success.
			Assert.True(ctrl.WriteRegistersToFile(file, false, 0, 0));
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("GPRs", text);
			Assert.Contains("General Register (Compact)", text);
		}

		[Fact]
		public void ExportAndOKStayDisabledWithoutAFileNameAndAnUnwritableDestinationIsReported()
		{
			using (FrmSaveTextReports frm = new FrmSaveTextReports(FeatureNames.SaveTextReportsForm, new SaveTextReportsController()))
			{
				TextBox name = (TextBox)Field(frm, "tbFileName");
				name.Text = "x";
				// Typing and then clearing the name raises the text change that disables both
				// buttons.
				name.Text = "";
				Assert.False(((Button)Field(frm, "buExportReport")).Enabled);
				Assert.False(((Button)Field(frm, "buOK")).Enabled);

				// With rIP checked the export tries to write the missing folder path, shows the
				// error and creates no file.
				Set(frm, 1, 3, "1");
				name.Text = "/no/such/folder/report.txt";
				Assert.Equal("Error: File cannot be written.  Verify that file is not open with another application or is not read only.",
					Feature022RegistersTests.MessageOf(() => Call(frm, "buExportReport_Click")));
				Assert.False(File.Exists(name.Text));
			}
		}

		[Fact]
		public void DialogOKStoresTheChoicesInTheControllerPassedIn()
		{
			JTagOperation.EnterHDTDebugModeAll();
			string file = Path.GetTempFileName();
			SaveTextReportsController ctrl = new SaveTextReportsController();
			ctrl.FileName = file;
			// The dialog shows the controller's file name when it opens.
			using (DlgSaveTextReports dlg = new DlgSaveTextReports("Save Text Reports", ctrl))
			{
				Assert.Equal(file, ((TextBox)Field(dlg, "tbFileName")).Text);
				Set(dlg, 1, 1, "1");	// GPRs
				Set(dlg, 2, 1, "1");	// memory dump
				// OK copies the grid's choices into the controller passed in.
				Call(dlg, "buOK_Click");
			}
			Assert.True(ctrl.GPRChecked && ctrl.MemoryDumpChecked && !ctrl.rIPChecked);
			Assert.NotNull(ctrl.MemObject);
			// No node and core list is stored by the dialog.
			Assert.Null(ctrl.NodesCores);

			// the events trigger writes the report with the stored choices
			Assert.True(ctrl.WriteTextFile(true, 0, 0, true));
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("GPRs", text);
			Assert.Contains("Memory:", text);
			Assert.DoesNotContain("rIP Register", text);
		}

		[Fact]
		public void SavedSettingsLoadBackIntoANewWindowEvenAfterAPCIExport()
		{
			JTagOperation.EnterHDTDebugModeAll();
			string file = Path.GetTempFileName();
			MemoryStream str = new MemoryStream();
			using (FrmSaveTextReports frm = new FrmSaveTextReports(FeatureNames.SaveTextReportsForm, new SaveTextReportsController()))
			{
				Set(frm, 1, 3, "1");	// rIP
				Set(frm, 8, 1, "1");	// PCI, buses 0 to 0
				Set(frm, 8, 5, "0");
				((TextBox)Field(frm, "tbFileName")).Text = file;
				Call(frm, "buExportReport_Click");
				// Settings are saved after an export that included PCI, and must still load.
				new BinaryFormatter().Serialize(str, frm.FormData);	// Save (.str)
			}
			File.Delete(file);
			str.Position = 0;
			using (FrmSaveTextReports frm = new FrmSaveTextReports(FeatureNames.SaveTextReportsForm, new SaveTextReportsController()))
			{
				// Loading puts the saved choices back into the grid and the form's controller.
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(str);	// Load (.str)
				HDTGridControl grid = (HDTGridControl)Field(frm, "saveTextGrid");
				Assert.Equal("1", grid[1, 3].Text);
				Assert.Equal("1", grid[8, 1].Text);
				Assert.Equal("0", grid[8, 5].Text);
				// GPRs was never checked, so its cell is not 1.
				Assert.NotEqual("1", grid[1, 1].Text);
				SaveTextReportsController loaded = (SaveTextReportsController)Field(frm, "STRController");
				Assert.True(loaded.rIPChecked && loaded.PCIDeviceChecked && !loaded.GPRChecked);
			}
		}

		[Fact]
		public void LoadingAnotherFeaturesDataLeavesTheWindowAsItWas()
		{
			using (FrmSaveTextReports frm = new FrmSaveTextReports(FeatureNames.SaveTextReportsForm, new SaveTextReportsController()))
			{
				Set(frm, 1, 1, "1");
				// Data named for another feature is ignored, leaving the grid and controller
				// unchanged.
				frm.FormData = new FormDataObject("Memory Dump", "Memory Dump 1");
				Assert.Equal("1", ((HDTGridControl)Field(frm, "saveTextGrid"))[1, 1].Text);
				Assert.True(((SaveTextReportsController)Field(frm, "STRController")).GPRChecked);
			}
		}
	}
}
