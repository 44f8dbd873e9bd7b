/*
 * Reads, edits and writes the DRAM rows of node 0's HT memory map through FrmHTMemoryMap handlers.
 * Results are checked in the dword at offset 0x48 of device 24, function 1, using the helpers
 * imported from Feature021PCIDeviceSearchTests. Both tests set that dword back to 0x00200003 at
 * the end.
 */
using System;
using System.IO;
using LANLETRA.HDT.Features.HTMemoryMap;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Xunit;
using static LANLETRA.HDT.Tests.Feature021PCIDeviceSearchTests;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 014: the HT memory map of node 0 (function 1 of device 24) through the controller and the form.
	/// </summary>
	public class Feature014HTMemoryMapTests
	{
		/// <summary>
		/// Last argument of GetHDTView, selecting the DRAM rows.
		/// </summary>
		const int DRAM = 0;

		[Fact]
		public void MemoryMapRefreshesWritesAnEditedLimitWritesAllAndSavesAsText()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTMemoryMapController ctrl = new HTMemoryMapController();
			using (FrmHTMemoryMap frm = new FrmHTMemoryMap(FeatureNames.HTMemoryMapForm, ctrl))
			{
				Call(frm, "fcMemoryMap_ReadClick", Node0);
				HDTGridTextBoxObject base1 = ctrl.GetHDTView(0, 1, 0, DRAM);
				Assert.Equal("DRAMBase[39:24]", base1.Name);
				Assert.Equal("0020", base1.Data);

				// The edit makes one row dirty; Write keeps the low 0003, giving 0x00400003.
				base1.Data = "0040";
				Assert.Equal(1, ctrl.DirtyCount(0));
				Call(frm, "fcMemoryMap_WriteClick", Node0);
				Assert.Equal(0x00400003ul, Config(24, 1, 0x48));
				Assert.Equal(0, ctrl.DirtyCount(0));

				// After the dword is cleared on the target, Write All puts the form's values back
				// even though no row is dirty.
				SetConfig(24, 1, 0x48, 0);
				Call(frm, "fcMemoryMap_WriteAllClick", Node0);
				Assert.Equal(0x00400003ul, Config(24, 1, 0x48));

				string file = Path.GetTempFileName();
				Assert.True(frm.SaveToTextFile(file));
				Assert.Contains("DRAM Base 1\t\t00400003", File.ReadAllText(file));
				File.Delete(file);
			}
			SetConfig(24, 1, 0x48, 0x00200003);
		}

		[Fact]
		public void WriteWithNothingChangedWritesNothing()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTMemoryMapController ctrl = new HTMemoryMapController();
			using (FrmHTMemoryMap frm = new FrmHTMemoryMap(FeatureNames.HTMemoryMapForm, ctrl))
			{
				Call(frm, "fcMemoryMap_ReadClick", Node0);
				// The dword changes on the target behind the form; with nothing dirty, Write
				// leaves 0x12340003 in place.
				SetConfig(24, 1, 0x48, 0x12340003);
				Call(frm, "fcMemoryMap_WriteClick", Node0);
				Assert.Equal(0x12340003ul, Config(24, 1, 0x48));
			}
			SetConfig(24, 1, 0x48, 0x00200003);
		}
	}
}
