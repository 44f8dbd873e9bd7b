/*
 * Tests PCI device search, the PCI register and config space views, and the HT trace registers on
 * the simulated bus 0, driving each form's private handlers through reflection helpers that other
 * test classes share. Config reads a config dword through the program's own bus scan, while
 * SetConfig writes one directly through ports CF8 and CFC, so tests can prepare values and check
 * what the forms wrote. SavedAndLoaded round-trips form data through BinaryFormatter, letting a
 * fresh form show the saved view. Every test that touches the target first enters HDT debug mode.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.PCIDeviceSearch;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 021: PCI device search, PCI registers, PCI config space and HT trace registers, through
	/// their controllers and forms as the program creates them, on the simulated bus 0.
	/// </summary>
	public class Feature021PCIDeviceSearchTests
	{
		/// <summary>
		/// Handler args naming node 0, core 0, passed to the Read and Write handlers.
		/// </summary>
		internal static readonly HDTFeatureControllerArgs Node0 = new HDTFeatureControllerArgs { currentNode = 0, currentCore = 0 };

		internal static object Field(object o, string name)
		{
			// Walks up the class chain because private fields of a base class are not returned
			// when looking on the derived type; the most derived match wins.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (f != null)
					return f.GetValue(o);
			}
			// Fails with the field's name instead of returning null.
			throw new MissingFieldException(name);
		}

		internal static void Call(object o, string name, EventArgs e)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				// DeclaredOnly restricts each step to methods declared on that type, so the most
				// derived declaration is found first.
				MethodInfo m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m != null)
				{
					// Handlers are called with a null sender and the given args.
					m.Invoke(o, new object[] { null, e });
					return;
				}
			}
			throw new MissingMethodException(name);
		}

		/// <summary>A dword of bus 0 config space, through the mechanism the code uses (CF8/CFC).</summary>
		internal static ulong Config(int dev, int fn, ulong offset)
		{
			ulong v = 0;
			// The scan must succeed or the test fails here rather than using a zero value.
			Assert.True(new PCIDeviceFactory().BusScan(JTagLib.Current.GetCpuMask(0, 0), 0, dev, fn, true, offset, ref v));
			return v;
		}

		internal static void SetConfig(int dev, int fn, ulong offset, ulong value)
		{
			ulong mask = JTagLib.Current.GetCpuMask(0, 0);
			// Config address: bit 31 enables, device goes at bits 11 and up, function at bits 8
			// and up, bus 0 leaves bits 16 to 23 clear; e.g. device 24, function 2, offset 0x80
			// gives 0x80000000 | 0xC000 | 0x200 | 0x80 = 0x8000C280.
			JTagLib.Current.HDT_Write(mask, 5, 0xCF8, 32, 0x80000000ul | (ulong)dev << 11 | (ulong)fn << 8 | offset);
			// The data port then takes the 32-bit value for that address.
			JTagLib.Current.HDT_Write(mask, 5, 0xCFC, 32, value);
		}

		static T SavedAndLoaded<T>(T data)
		{
			MemoryStream s = new MemoryStream();
			new BinaryFormatter().Serialize(s, data);
			// Rewinds before deserializing.
			s.Position = 0;
			return (T)new BinaryFormatter().Deserialize(s);
		}

		[Fact]
		public void DeviceSearchListsEachDeviceOfTheBusesTypedAndItsSavedListLoads()
		{
			JTagOperation.EnterHDTDebugModeAll();
			PCIDeviceSearchController ctrl = new PCIDeviceSearchController();
			using (FrmPCIDeviceSearch frm = new FrmPCIDeviceSearch(FeatureNames.PCIDeviceSearchForm, ctrl))
			{
				((TextBox)Field(frm, "txtBusesToScan")).Text = "0,3-5";
				Call(frm, "cmdRefresh_Click", EventArgs.Empty);
				HDTGridControl grid = (HDTGridControl)Field(frm, "gcPCISearch");
				Assert.Equal(8, grid.RowCount);
				Assert.Equal("LANLETRA", grid[1, (int)PCIDeviceSearchHeader.VendorName].Text);
				Assert.Equal("1022", grid[1, (int)PCIDeviceSearchHeader.VID].Text);
				Assert.Equal("1100", grid[1, (int)PCIDeviceSearchHeader.DID].Text);
				Assert.Equal("HyperTransport Technology Configuration", grid[1, (int)PCIDeviceSearchHeader.Description].Text);
				Assert.Equal("25", grid[8, (int)PCIDeviceSearchHeader.Dev].Text);
				Assert.Equal("3", grid[8, (int)PCIDeviceSearchHeader.Fun].Text);
				// The space column's description carries BCS rather than its text.
				Assert.Equal("BCS", grid[8, (int)PCIDeviceSearchHeader.Space].Description);
				Assert.Equal("PushButton", grid[8, (int)PCIDeviceSearchHeader.Registers].CellType);

				PCIDeviceSearchController ctrl2 = new PCIDeviceSearchController();
				using (FrmPCIDeviceSearch frm2 = new FrmPCIDeviceSearch(FeatureNames.PCIDeviceSearchForm, ctrl2))
				{
					// A form with a new controller loads the saved list and shows all eight rows.
					frm2.FormData = SavedAndLoaded(frm.FormData);
					Assert.Equal(8, ((HDTGridControl)Field(frm2, "gcPCISearch")).RowCount);
				}
			}
		}

		[Theory]
		[InlineData("", "Buses to Scan cannot be empty")]
		[InlineData("300", "Bus Number can within 0 to 255")]
		[InlineData("0-300", "Invalid Bus Range")]
		[InlineData("0,,1", "Invalid Bus")]
		public void DeviceSearchRefusesAnEmptyOrOutOfRangeBusList(string buses, string message)
		{
			PCIDeviceSearchController ctrl = new PCIDeviceSearchController();
			using (FrmPCIDeviceSearch frm = new FrmPCIDeviceSearch(FeatureNames.PCIDeviceSearchForm, ctrl))
			{
				((TextBox)Field(frm, "txtBusesToScan")).Text = buses;
				// Each invalid bus list shows its message and leaves the grid empty.
				Assert.Equal(message, Feature022RegistersTests.MessageOf(() => Call(frm, "cmdRefresh_Click", EventArgs.Empty)));
				Assert.Equal(0, ((HDTGridControl)Field(frm, "gcPCISearch")).RowCount);
			}
		}

		[Fact]
		public void PCIRegistersReadEditAndWriteOneDeviceAndItsSavedViewLoads()
		{
			JTagOperation.EnterHDTDebugModeAll();
			PCIRegisterController ctrl = new PCIRegisterController();
			using (FrmPCIRegisters frm = new FrmPCIRegisters(FeatureNames.PCIRegistersForm, ctrl))
			{
				// The list ends with device 24, function 1, the function that Config reads back
				// below.
				frm.InitializeForm(new ArrayList { 0, 24, 1 });
				HDTGridTextBoxObject device = Array.Find(ctrl.info.view[0][0], o => o.Name == "Device ID");
				HDTGridTextBoxObject command = Array.Find(ctrl.info.view[0][0], o => o.Name == "Command");
				Assert.Equal("1101", device.Data);
				Assert.Equal("Address Map", ctrl.DeviceName);

				command.Data = "0006";
				Call(frm, "fcPCIRegister_WriteClick", Node0);
				// Command is the low 16 bits of the dword at offset 4.
				Assert.Equal(0x6ul, Config(24, 1, 4) & 0xFFFF);
				// After the write no register is counted as dirty.
				Assert.Equal(0, ctrl.RegisterDirty());

				PCIRegisterController ctrl2 = new PCIRegisterController();
				using (FrmPCIRegisters frm2 = new FrmPCIRegisters(FeatureNames.PCIRegistersForm, ctrl2))
				{
					frm2.FormData = SavedAndLoaded(frm.FormData);
					// A form that loaded saved data is in reader mode.
					Assert.True(ctrl2.ReaderMode);
					Assert.Equal("0006", Array.Find(ctrl2.info.view[0][0], o => o.Name == "Command").Data);
				}
			}
		}

		[Fact]
		public void PCIRegisterWriteOfAByteAtOffset13KeepsTheOtherBytesOfItsDword()
		{
			JTagOperation.EnterHDTDebugModeAll();
			SetConfig(24, 1, 0x0C, 0x10);		// Cache Line Size 0x10, Latency Timer 0
			PCIRegisterController ctrl = new PCIRegisterController();
			using (FrmPCIRegisters frm = new FrmPCIRegisters(FeatureNames.PCIRegistersForm, ctrl))
			{
				frm.InitializeForm(new ArrayList { 0, 24, 1 });
				Array.Find(ctrl.info.view[0][0], o => o.Name == "Latency Timer").Data = "40";
				Call(frm, "fcPCIRegister_WriteClick", Node0);
				// Trace: Latency Timer is byte 0x0D, bits 8 to 15 of the dword at 0x0C, so writing
				// 0x40 gives 0x40 << 8 | 0x10 = 0x4010 and keeps Cache Line Size.
				Assert.Equal(0x4010ul, Config(24, 1, 0x0C));
			}
		}

		[Fact]
		public void ConfigSpaceReads64Or1024DwordsAndWritesAnEditedByte()
		{
			JTagOperation.EnterHDTDebugModeAll();
			PCIConfigSpaceController ctrl = new PCIConfigSpaceController();
			using (FrmPCIConfigSpace frm = new FrmPCIConfigSpace(FeatureNames.PCIConfigSpaceForm, ctrl))
			{
				// With the fourth item "false" the view reads 64 dwords, 256 bytes; with "true" it
				// reads 1024 dwords, 4096 bytes.
				frm.InitializeForm(new ArrayList { 0, 24, 3, "false", "Miscellaneous Control" });
				Assert.Equal(64, ctrl.info.cellList.Count);
				ArrayList bytes = (ArrayList)Field(frm, "m_gridObjects");
				// One grid object per byte, in little-endian order: bytes 0 and 3 are the low byte
				// of the vendor ID 1022 and the high byte of the device ID.
				Assert.Equal("22", ((HDTGridObject)bytes[0]).Data);
				Assert.Equal("11", ((HDTGridObject)bytes[3]).Data);

				((HDTGridObject)bytes[0x44]).Data = "5A";
				// Editing byte 0x44 marks one cell dirty, and only that byte is checked after the
				// write.
				Assert.Equal(1, ctrl.DirtyCells());
				Call(frm, "fcConfigSpace_WriteClick", Node0);
				Assert.Equal(0x5Aul, Config(24, 3, 0x44) & 0xFF);

				frm.InitializeForm(new ArrayList { 0, 24, 3, "true", "Miscellaneous Control" });
				Assert.Equal(1024, ctrl.info.cellList.Count);
			}
		}

		[Fact]
		public void HTTraceRegistersReadStartStopAndSetThePointerToTheBufferBase()
		{
			JTagOperation.EnterHDTDebugModeAll();
			SetConfig(24, 2, 0x80, 0x00500040);	// trace buffer base 0x40 << 24, limit 0x50 << 24
			SetConfig(24, 2, 0x94, 0x10);		// Trace Start
			SetConfig(24, 2, 0x98, 0);			// Trace Stop
			HTTRegisterController ctrl = new HTTRegisterController();
			using (FrmHTTRegisters frm = new FrmHTTRegisters(FeatureNames.HTTraceRegistersForm, ctrl))
			{
				// Reading fills the controller's 16 register cells; index 5 is Trace Start, the
				// dword at 0x94 set above.
				Call(frm, "fcPCIRegister_ReadClick", Node0);
				HDTGridTextBoxObject[] regs = ctrl.info.view[0][0];
				Assert.Equal(16, regs.Length);
				Assert.Equal("Trace Start", regs[5].Name);
				Assert.Equal("00000010", regs[5].Data);

				// Start Now and Stop Now set bit 31 and keep the register's other bits.
				Call(frm, "startButton_Click", EventArgs.Empty);
				// Trace: 0x10 with bit 31 set gives 0x80000010.
				Assert.Equal(0x80000010ul, Config(24, 2, 0x94));
				Call(frm, "stopButton_Click", EventArgs.Empty);
				Assert.Equal(0x80000000ul, Config(24, 2, 0x98));
				// Bit 12 of the dword at 0x90 is set as well.
				Assert.Equal(0x1000ul, Config(24, 2, 0x90) & 0x1000);

				// The pointer goes to the base in the cells only; the address pointer view shows it.
				Call(frm, "SetPointersToBase", EventArgs.Empty);
				HDTGridTextBoxObject addr = null, ctl = null;
				// Fetches the address and control cells of pointer 0 used by the pointer view.
				ctrl.GetAddrPtrObjects(ref addr, ref ctl, 0);
				Assert.Equal("01000000", addr.Data);
				using (FrmAddressPointer view = new FrmAddressPointer(ctl, addr))
					Assert.Equal("0040000000", ((HDTGridControl)Field(view, "hdtGridControl"))[1, 2].Text);
				// Nothing was written to the target, so the dword at 0x84 stays 0.
				Assert.Equal(0ul, Config(24, 2, 0x84));
			}
		}

		[Fact]
		public void HTTraceRegistersExtraGridShowsItsBitsAndWritesThem()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTRegisterController ctrl = new HTTRegisterController();
			using (FrmHTTRegisters frm = new FrmHTTRegisters(FeatureNames.HTTraceRegistersForm, ctrl))
			{
				HDTGridControl extra = (HDTGridControl)Field(frm, "gcExtraGrid");
				// Row 0 is the header; column 3 is the Transaction Control register.
				Assert.Equal("Transaction Control", extra[0, 3].Text);
				HDTGridObject seqIdSrcNodeEn = (HDTGridObject)extra[1, 3].Tag;
				// The cell's tag is the controller's own bit object, so editing it changes what
				// the controller writes.
				Assert.Same(ctrl.info.extraBits[0][2], seqIdSrcNodeEn);

				seqIdSrcNodeEn.Data = "1";
				Call(frm, "fcPCIRegister_WriteClick", Node0);
				// Bit 19 (0x80000) of the dword at 0x68 on function 0.
				Assert.Equal(0x80000ul, Config(24, 0, 0x68) & 0x80000);	// LDT Transaction Control bit 19
			}
		}
	}
}
