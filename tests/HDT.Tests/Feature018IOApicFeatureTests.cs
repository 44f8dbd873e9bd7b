/*
 * Runs the IO APIC locator's refresh on the simulated target, using the reflection helpers
 * imported statically from the PCI device search tests. One test checks the single row found, its
 * push-button column and that the form data loads into a fresh form after a BinaryFormatter round
 * trip. The other puts a nonzero value into a register before refreshing twice and checks that the
 * list holds one device and the register reads back as zero from the target.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.IOApicFeature;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;
using static LANLETRA.HDT.Tests.Feature021PCIDeviceSearchTests;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 018: the IO APIC locator on the simulated target (the legacy IO APIC at FECFF000).
	/// </summary>
	public class Feature018IOApicFeatureTests
	{
		/// <summary>
		/// Form title shared by both tests.
		/// </summary>
		const string Locator = "IO APIC Locator";

		[Fact]
		public void RefreshFindsTheLegacyIOApicAndTheSavedListLoads()
		{
			JTagOperation.EnterHDTDebugModeAll();
			IOApicLocatorController ctrl = new IOApicLocatorController();
			using (FrmIOApicLocator frm = new FrmIOApicLocator(Locator, ctrl))
			{
				// The shared Call invokes the handler with a null sender and the given args.
				Call(frm, "cmdRefresh_Click", EventArgs.Empty);
				HDTGridControl grid = (HDTGridControl)Field(frm, "gcAPICLocator");
				Assert.Equal(1, grid.RowCount);
				Assert.Equal("Legacy I/O APIC", grid[1, 1].Text);
				Assert.Equal("FECFF000", grid[1, 2].Text);
				Assert.Equal("PushButton", grid[1, 3].CellType);

				MemoryStream s = new MemoryStream();
				new BinaryFormatter().Serialize(s, frm.FormData);
				s.Position = 0;
				using (FrmIOApicLocator frm2 = new FrmIOApicLocator(Locator, new IOApicLocatorController()))
				{
					frm2.FormData = (FormDataObject)new BinaryFormatter().Deserialize(s);
					Assert.Equal("FECFF000", ((HDTGridControl)Field(frm2, "gcAPICLocator"))[1, 2].Text);
				}
			}
		}

		[Fact]
		public void RefreshClearsThePhysicalTypeFirstAndStartsTheListOver()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// Register looked up by ID on node 0, core 0; giving it a nonzero value and writing it
			// to the target lets the test see that refresh clears it.
			Register physType = Platform.Current[0, 0].RegisterArray.RegByID("2000000001C");
			physType.Value = 0x5;
			physType.WriteTarget();
			IOApicLocatorController ctrl = new IOApicLocatorController();
			using (FrmIOApicLocator frm = new FrmIOApicLocator(Locator, ctrl))
			{
				Call(frm, "cmdRefresh_Click", EventArgs.Empty);
				// A second refresh must replace the list, not append, so one device remains.
				Call(frm, "cmdRefresh_Click", EventArgs.Empty);
				Assert.Single(ctrl.DeviceList);
				Assert.Equal(1, ((HDTGridControl)Field(frm, "gcAPICLocator")).RowCount);
			}
			// Reads back from the target so the check covers the hardware value, not only the
			// cached one.
			physType.ReadTarget();
			Assert.Equal(0ul, physType.Value);
		}
	}
}
