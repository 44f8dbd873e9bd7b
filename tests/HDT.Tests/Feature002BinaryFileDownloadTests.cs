/*
 * Tests the Binary File Loader form through its private controls. Execute picks a job in the combo
 * box, sets the file path and, for cache jobs, an address in grid cell [1,2], then invokes the
 * private Execute handler and returns the message it yields. The jobs used are 0 to export memory
 * to a file, 1 to import a file into memory, 2 to 4 to import into caches and 5 to load a
 * microcode patch. Results are checked in files, target memory, a register and the byte count in
 * grid cell [2,2].
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LANLETRA.HDT.Features.BinaryFileDownload;
using LANLETRA.HDT.Features.Disassembly;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 002 Binary File Loader through its controller and form as the program creates them.
	/// </summary>
	public class Feature002BinaryFileDownloadTests
	{
		/// <summary>
		/// Reads a private instance field by name from the object's runtime type; a wrong name
		/// makes GetField return null and the call throw, and a wrong T throws on the cast.
		/// </summary>
		static T Field<T>(object frm, string name)
		{
			return (T)frm.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
		}

		static string Execute(FrmBinaryFileDownload frm, int job, string path, string cacheAddr = null)
		{
			Field<ComboBox>(frm, "comboBoxBFD").SelectedIndex = job;
			Field<TextBox>(frm, "tbFilePath").Text = path;
			if (cacheAddr != null)
				Field<HDTGridControl>(frm, "hdtGridControl1")[1, 2].Text = cacheAddr;
			return Feature022RegistersTests.MessageOf(() => typeof(FrmBinaryFileDownload)
				.GetMethod("buExecute_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, EventArgs.Empty }));
		}

		[Fact]
		public void MemoryIsExportedToAFileAndImportedBack()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			// The value is written as one 64-bit value and exported as bytes 88 77 ... 11, so the
			// file holds memory in address order, lowest byte first.
			JTagLib.Current.HDT_Write(core0, 4, 0x20000, 64, 0x1122334455667788);
			string path = Path.GetTempFileName();
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
			{
				BFDMemoryInputControl input = Field<BFDMemoryInputControl>(frm, "memoryAddressInput1");
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				input.SegOffsetValue = 0x20000;
				input.NumOfBytes = 8;
				Assert.Null(Execute(frm, 0, path));
				Assert.Equal(new byte[] { 0x88, 0x77, 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 }, File.ReadAllBytes(path));

				// Importing six bytes sets NumOfBytes to the file length, 6. Only the low 48 bits
				// of the 64-bit read at 0x30000 are compared, because the two bytes above them lie
				// outside what was imported.
				File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6 });
				input.SegOffsetValue = 0x30000;
				Assert.Null(Execute(frm, 1, path));
				Assert.Equal(6u, input.NumOfBytes);
				Assert.Equal(0x060504030201ul, JTagLib.Current.HDT_Read(core0, 4, 0x30000, 64) & 0xFFFFFFFFFFFF);
			}
			File.Delete(path);
		}

		[Theory]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		public void FileIsImportedIntoTheCaches(int job)
		{
			JTagOperation.EnterHDTDebugModeAll();
			string path = Path.GetTempFileName();
			// The file is 128 zero bytes, so the grid's count cell reads "0x80", that is 128.
			File.WriteAllBytes(path, new byte[128]);
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
			{
				Assert.Null(Execute(frm, job, path, "0000000000040000"));
				Assert.Equal("0x80", Field<HDTGridControl>(frm, "hdtGridControl1")[2, 2].Text);
			}
			File.Delete(path);
		}

		[Theory]
		[InlineData(2, 0x380000ul)]	// I-cache
		[InlineData(4, 0x308000ul)]	// L2, with address bit 15 set: not in the I-cache, read from L2 when "Display L2Cache" is on
		public void TwoLinesImportedAreShownByICacheDisassembly(int job, ulong address)
		{
			JTagOperation.EnterHDTDebugModeAll();
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, new byte[128]);
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
				Assert.Null(Execute(frm, job, path, address.ToString("X16")));
			File.Delete(path);
			// The setting is switched on only for this read and switched off again in finally, so
			// a failing assertion does not leave it on for other tests.
			PropertyPage.SetBool(FeatureNames.ICacheDisassemblyForm, "Display L2Cache", true);
			try
			{
				// The form is built around the controller as the program does. Then ReadTarget
				// asks for 2 lines at the imported address, and the 128-byte file supplies both.
				ICacheDisasmController ctrl = new ICacheDisasmController();
				using (new FrmICacheDisassembly(FeatureNames.ICacheDisassemblyForm, ctrl))
					Assert.Equal(2, ctrl.ReadTarget(0, 0, address, 2));
			}
			finally
			{
				PropertyPage.SetBool(FeatureNames.ICacheDisassemblyForm, "Display L2Cache", false);
			}
		}

		[Fact]
		public void DCacheBestFitReusesTheWayHoldingTheLine()
		{
			JTagOperation.EnterHDTDebugModeAll();
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, new byte[64]);
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
			{
				// The same 64-byte file is imported twice at one address, the second time with
				// best fit chosen, and the count cell shows "0x40", that is 64.
				Assert.Null(Execute(frm, 3, path, "0000000000060000"));
				Field<RadioButton>(frm, "rbBestFit").Checked = true;
				Assert.Null(Execute(frm, 3, path, "0000000000060000"));
				Assert.Equal("0x40", Field<HDTGridControl>(frm, "hdtGridControl1")[2, 2].Text);
			}
			File.Delete(path);
		}

		[Fact]
		public void MicrocodePatchIsWrittenLoadedAndCheckedAgainstTheBridges()
		{
			JTagOperation.EnterHDTDebugModeAll();
			byte[] patch = new byte[32];
			// The 32-bit patch ID is placed at offset 4 in the machine's byte order. After
			// loading, the register read below must return that same value, and the register is
			// then zeroed again.
			BitConverter.GetBytes(0x01000055u).CopyTo(patch, 4);
			byte[] bridge = { 0x11, 0x01, 0x10, 0x22 };   // big-endian id of a bus-0 device (function 1)
			bridge.CopyTo(patch, 16);
			bridge.CopyTo(patch, 20);
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, patch);
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
			{
				Field<BFDMemoryInputControl>(frm, "memoryAddressInput1").SegOffsetValue = 0x50000;
				Assert.StartsWith("Microcode Patch loaded successfully.", Execute(frm, 5, path));
			}
			Register patchId = Platform.Current[0, 0].RegisterArray.RegByID("3000000008B");
			patchId.ReadTarget();
			Assert.Equal(0x01000055ul, patchId.Value);
			patchId.Value = 0;
			patchId.WriteTarget();
			File.Delete(path);
		}

		[Fact]
		public void ExecuteNeedsAPathAndAMissingFileIsReported()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmBinaryFileDownload frm = new FrmBinaryFileDownload("Binary File Loader", new BinaryFileDownloadController()))
			{
				// The text is set to "x" and then to "" because TextChanged is raised only when
				// the text changes; starting from an empty box, setting "" alone would raise no
				// event.
				Field<TextBox>(frm, "tbFilePath").Text = "x";
				Field<TextBox>(frm, "tbFilePath").Text = "";
				Assert.False(Field<Button>(frm, "buExecute").Enabled);
				string missing = Path.Combine(Path.GetTempPath(), "no-such-file.bin");
				// A path to a file that does not exist is reported with this exact message instead
				// of running the job.
				Assert.Equal(missing + " is an invalid file path", Execute(frm, 1, missing));
			}
		}
	}
}
