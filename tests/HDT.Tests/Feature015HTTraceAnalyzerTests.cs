/*
 * Runs the HT trace viewer over one 64-byte trace entry that WriteEntry places at target address
 * 0; Read opens the form with the range as part 016 hands it over. CreateNewTraceEntries decodes
 * the buffer into traceEntries, filters change that list, and removing filters makes it
 * dumpedTraceEntries again. The tests cover decoding, a range check, command filtering, merging
 * timestamps across nodes, and saving both the decoded trace and the raw buffer.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.HTTraceAnalyzer;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 015 HT Trace Data Viewer: reading, filtering, saving and loading the trace buffer
	/// (target memory from the trace base, 0 on the simulated target), through the controller and
	/// form as the program creates them.
	/// </summary>
	public class Feature015HTTraceAnalyzerTests
	{
		static readonly string Name = FeatureNames.HTTraceAnalyzerForm;
		static readonly HDTFeatureControllerArgs Node0 = new HDTFeatureControllerArgs { currentNode = 0, currentCore = 0 };

		static object Field(object o, string name) { return Feature021PCIDeviceSearchTests.Field(o, name); }

		static object Invoke(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// One 64-byte trace entry at address 0: a sized read (command 0x14, address 0x1234500)
		/// from HT link 0, the noncoherent link of the simulated nodes, to the SRI.
		/// </summary>
		static void WriteEntry()
		{
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			JTagLib.Current.HDT_Write(core0, 4, 0, 32, 0x3400);       // control byte of quadword 1
			JTagLib.Current.HDT_Write(core0, 4, 4, 32, 0);
			// All 64 bytes are written, so no earlier contents stay in the entry; only the dwords
			// at 0 and 8 are nonzero.
			for (ulong a = 8; a < 64; a += 4)
				JTagLib.Current.HDT_Write(core0, 4, a, 32, a == 8 ? 0x14ul : 0);
		}

		static FrmHTTAnalyzer Read(HTTAnalyzerController ctrl)
		{
			FrmHTTAnalyzer frm = new FrmHTTAnalyzer(Name, ctrl);
			// As Analyze Data in 016 hands it over: start, start type, stop, stop type, node.
			frm.InitializeForm(new ArrayList { 0ul, "Trace Buffer Base", 0x40ul, "Number of Bytes (+)", 0 });
			return frm;
		}

		[Fact]
		public void ReadDecodesTheBufferBetweenStartAndStopAndRefusesARangeOutsideIt()
		{
			JTagOperation.EnterHDTDebugModeAll();
			WriteEntry();
			HTTAnalyzerController ctrl = new HTTAnalyzerController();
			using (FrmHTTAnalyzer frm = Read(ctrl))
			{
				ctrl.CreateNewTraceEntries(0, 0, 7);
				HTTraceEntry entry = (HTTraceEntry)ctrl.traceEntries[0];
				// The decoded quadword matches the 0x14 written at byte 8.
				Assert.Equal(8ul, entry.PhysicalAddress);
				Assert.Equal(0x14ul, entry.Quadword);
				Assert.Equal(14, ((HDTGridControl)Field(frm, "dataGridControl")).ColCount);

				HTTraceAddressControl address = (HTTraceAddressControl)Field(frm, "addressControl");
				// 0x2000000 lies outside the 0 to 0x40 buffer, so Read shows a message and leaves
				// the grid empty.
				address.StartAddress = 0x2000000;
				string message = Feature022RegistersTests.MessageOf(() => Invoke(frm, "hdtFeatureController_ReadClick", null, Node0));
				Assert.StartsWith("Invalid Start and Stop Address:", message);
				Assert.Equal(0, ((HDTGridControl)Field(frm, "dataGridControl")).RowCount);
			}
		}

		[Fact]
		public void FilterByCommandKeepsMatchingEntriesAndRemoveBringsAllBack()
		{
			JTagOperation.EnterHDTDebugModeAll();
			WriteEntry();
			HTTAnalyzerController ctrl = new HTTAnalyzerController();
			using (FrmHTTAnalyzer frm = Read(ctrl))
			{
				ctrl.CreateNewTraceEntries(0, 0, 7);
				string command = ((HTTraceEntry)ctrl.traceEntries[0]).CommandName;
				ListBox filters = (ListBox)Field(frm, "listBox1");
				HDTGridControl filterGrid = (HDTGridControl)Field(frm, "filterGrid");

				filters.SelectedIndex = 4;                       // Filter by Command
				filterGrid[2, 1].Text = "Probe";
				Invoke(frm, "applyButton_Click", null, EventArgs.Empty);
				// Filtering sets entries that don't match to null rather than removing them, so
				// "Probe" leaves no non-null entry.
				Assert.DoesNotContain(ctrl.traceEntries.ToArray(), o => o != null);

				filterGrid[2, 1].Text = command;
				Invoke(frm, "applyButton_Click", null, EventArgs.Empty);
				Assert.Contains(ctrl.traceEntries.ToArray(), o => o != null && ((HTTraceEntry)o).PhysicalAddress == 8);

				Invoke(frm, "removeButton_Click", null, EventArgs.Empty);
				Assert.Same(ctrl.dumpedTraceEntries, ctrl.traceEntries);
			}
		}

		[Fact]
		public void ApplyWithNoFilterSelectedOnlyHidesTheTimestampColumn()
		{
			JTagOperation.EnterHDTDebugModeAll();
			WriteEntry();
			HTTAnalyzerController ctrl = new HTTAnalyzerController();
			using (FrmHTTAnalyzer frm = Read(ctrl))
			{
				ArrayList entries = ctrl.traceEntries;
				Invoke(frm, "applyButton_Click", null, EventArgs.Empty);
				// With no filter selected, Apply keeps the same list object and only hides grid
				// column 5.
				Assert.Same(entries, ctrl.traceEntries);
				Assert.True(((HDTGridControl)Field(frm, "dataGridControl")).HideCols[5]);
			}
		}

		[Fact]
		public void MergeAdjustedTakesTheEntryThatHappenedFirstAfterTheClockSkewIsRemoved()
		{
			HTTAnalyzerController ctrl = new HTTAnalyzerController();
			// Node 0 reads 1000, node 1 reads 5000 and node 0 again 1040: node 1 should have read
			// 1020, so its clock runs 3980 ahead.
			Invoke(ctrl, "CalculateTimeDiff", new ulong[] { 0, 0, 0 }, new ulong[] { 1000, 5000, 1040 });
			HTTraceEntry first = new HTTraceEntry(0x14, 0, 0, 1, 0) { Timestamp = 5010 };	// 1030 on node 0's clock
			HTTraceEntry later = new HTTraceEntry(0x14, 0, 0, 0, 0) { Timestamp = 1100 };
			// 5010 - 3980 = 1030 is earlier than 1100, so index 1 wins despite its larger raw
			// timestamp.
			Assert.Equal(1, Invoke(ctrl, "GetLeastTimestamp", 0, new HTTraceEntry[] { later, first }));
		}

		[Fact]
		public void SavedTraceAndRawBufferLoadBack()
		{
			JTagOperation.EnterHDTDebugModeAll();
			WriteEntry();
			HTTAnalyzerController ctrl = new HTTAnalyzerController();
			using (FrmHTTAnalyzer frm = Read(ctrl))
			{
				ctrl.CreateNewTraceEntries(0, 0, 7);
				MemoryStream s = new MemoryStream();
				new BinaryFormatter().Serialize(s, frm.FormData);
				s.Position = 0;
				HTTAnalyzerController ctrl2 = new HTTAnalyzerController();
				using (FrmHTTAnalyzer frm2 = new FrmHTTAnalyzer(Name, ctrl2))
				{
					frm2.FormData = (FormDataObject)new BinaryFormatter().Deserialize(s);
					Assert.Equal(8ul, ((HTTraceEntry)ctrl2.dumpedTraceEntries[0]).PhysicalAddress);
				}

				string bin = Path.GetTempFileName();
				try
				{
					using (FileStream fs = new FileStream(bin, FileMode.Create))
						Assert.True(ctrl.SaveToMemoryDumpFile(fs));
					// The raw dump is the 0x40 bytes between start and stop; ctrl3 decodes the
					// same quadword from the loaded file.
					Assert.Equal(0x40, new FileInfo(bin).Length);
					HTTAnalyzerController ctrl3 = new HTTAnalyzerController();
					using (FileStream fs = new FileStream(bin, FileMode.Open))
						Assert.True(ctrl3.LoadMemoryDumpFile(fs));
					ctrl3.CreateNewTraceEntries(0, 0, 7);
					Assert.Equal(0x14ul, ((HTTraceEntry)ctrl3.traceEntries[0]).Quadword);
				}
				finally
				{
					File.Delete(bin);
				}
			}
		}
	}
}
