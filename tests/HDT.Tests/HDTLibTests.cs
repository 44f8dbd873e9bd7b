/*
 * Exercises shared library pieces. It covers the hex mask helpers, grid cells bound to registers
 * and read or written on the target, a grid cell restored by binary serialization, the memory
 * address input at physical and logical addresses, and the counter behind unique feature names.
 * Target tests first put every core into debug mode and write known values straight through the
 * probe. They then check what the library reads or writes against those values.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// 013 HDTLib: mask rules, grid data objects on the simulated target, unique feature names.
	/// </summary>
	public class HDTLibTests
	{
		[Fact]
		public void MaskRulesUnmaskMaskAndDisplay()
		{
			// Positions marked ? are dropped, leaving the characters at the H positions.
			Assert.Equal("Data", HDTMaskEdit.UnmaskedData("_Data__", "?HHHH??"));
			// Position 4 in HH-HH is unmasked position 3, since the dash before it is not counted.
			Assert.Equal(3, HDTMaskEdit.UnmaskedPosition("HH-HH", 4));
			// 12 bits need three hex digits; a single bit gets the mask letter B.
			Assert.Equal("HHH", HDTMaskEdit.GetHexMask(12));
			Assert.Equal("B", HDTMaskEdit.GetHexMask(1));
			// Each character is checked against the mask letter at its position: F fits H at 0, 2
			// doesn't fit B at 1, and position 2 lies past the mask.
			Assert.True(HDTMaskEdit.ValidInput('F', 0, "HB"));
			Assert.False(HDTMaskEdit.ValidInput('2', 1, "HB"));
			Assert.False(HDTMaskEdit.ValidInput('1', 2, "HB"));
		}

		[Fact]
		public void GridObjectsWriteOnlyChangesOrAll()
		{
			Assert.True(JTagOperation.EnterHDTDebugModeAll());
			Core core = Platform.Current[0, 0];
			Register debugCtl = core.RegisterArray.RegByID("300000001D9");
			Register dr0 = core.RegisterArray.RegByID("20000000002");
			// Starting values go straight through the probe, bypassing the register objects.
			JTagLib.Current.HDT_Write(core.CoreMask, (byte)debugCtl.RegisterType, debugCtl.Address, 64, 0x1);
			JTagLib.Current.HDT_Write(core.CoreMask, (byte)dr0.RegisterType, dr0.Address, 64, 0x1111);

			HDTGridTextBoxObject ctlCell = new HDTGridTextBoxObject(debugCtl);
			HDTGridTextBoxObject dr0Cell = new HDTGridTextBoxObject(dr0);
			ArrayList grids = new ArrayList();
			// Read and both write calls get this list and indexes 0, 0, with both cells in the
			// single innermost array.
			grids.Add(new HDTGridObject[][][] { new HDTGridObject[][] { new HDTGridObject[] { ctlCell, dr0Cell } } });

			// Read fills each cell from the target and leaves none dirty.
			HDTGridObject.Read(grids, 0, 0);
			Assert.Equal(0x1111ul, Convert.ToUInt64(dr0Cell.Data, 16));
			Assert.False(HDTGridObject.IsDirty(grids, 0, 0));

			ctlCell.Data = "3";
			Assert.Equal(VALUE_STATUS.DIRTY, ctlCell.DataState);
			Assert.True(HDTGridObject.IsDirty(grids, 0, 0));
			// dr0 changes on the target behind the grid. WriteChanges leaves it alone because its
			// cell is not dirty.
			JTagLib.Current.HDT_Write(core.CoreMask, (byte)dr0.RegisterType, dr0.Address, 64, 0x2222);

			HDTGridObject.WriteChanges(grids, 0, 0);
			Assert.Equal(0x3ul, JTagLib.Current.HDT_Read(core.CoreMask, (byte)debugCtl.RegisterType, debugCtl.Address, 64));
			Assert.Equal(0x2222ul, JTagLib.Current.HDT_Read(core.CoreMask, (byte)dr0.RegisterType, dr0.Address, 64));

			// WriteAll writes every cell, so dr0 goes back to the 0x1111 its cell still holds.
			HDTGridObject.WriteAll(grids, 0, 0);
			Assert.Equal(0x1111ul, JTagLib.Current.HDT_Read(core.CoreMask, (byte)dr0.RegisterType, dr0.Address, 64));
		}

		[Fact]
		public void ARestoredGridCellTakesAnEdit()
		{
			// what a saved PCI registers view holds
			MemoryStream file = new MemoryStream();
			// A cell built from a mask alone is serialized and read back, and must still take new
			// data.
			new BinaryFormatter().Serialize(file, new HDTGridTextBoxObject("HHHH"));
			file.Position = 0;
			HDTGridTextBoxObject cell = (HDTGridTextBoxObject)new BinaryFormatter().Deserialize(file);
			cell.Data = "12AB";
			Assert.Equal("12AB", cell.Data);
		}

		[Fact]
		public void AddressInputReadsMemoryAtAPhysicalAndALogicalAddress()
		{
			Assert.True(JTagOperation.EnterHDTDebugModeAll());
			Core core = Platform.Current[0, 0];
			// Bytes A0-AF at physical 64000-6400F, one byte-sized write each.
			for (uint i = 0; i < 0x10; i++)
				JTagLib.Current.HDT_Write(core.CoreMask, 4, 0x64000 + i, 8, 0xA0 + i);
			using (MemoryAddressInput input = new MemoryAddressInput())
			{
				input.Init(core, false);
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				// Physical 64004 for 4 bytes reads A4 to A7.
				input.SegOffsetValue = 0x64004;
				input.NumOfBytes = 4;
				SPBMemDisasmObj mem = input.CreateMemObj(false);
				Assert.True(mem.ReadTarget());
				Assert.Equal(new byte[] { 0xA4, 0xA5, 0xA6, 0xA7 }, mem.GetMemBytes(0, 4));

				// Selector 8 is the simulated target's flat code segment.
				input.AddrType = ADDRESS_TYPE.LOGICAL;
				input.SegValue = 8;
				// Offset 6400C in selector 8 maps to the same physical address, so the first
				// physical address is 6400C.
				input.SegOffsetValue = 0x6400C;
				mem = input.CreateMemObj(false);
				Assert.True(mem.ReadTarget());
				Assert.Equal(0x6400Cul, mem.PhysicalAddress(0));
				Assert.Equal(new byte[] { 0xAC, 0xAD, 0xAE, 0xAF }, mem.GetMemBytes(0, 4));
			}
		}

		[Fact]
		public void UniqueNamesCountPerName()
		{
			// Numbering is kept per base name and starts at 1. The counter is shared state, so
			// another use of these names in the same run would shift the results.
			Assert.Equal("Unique Test 1", FormUtilities.GetUniqueName("Unique Test"));
			Assert.Equal("Unique Test 2", FormUtilities.GetUniqueName("Unique Test"));
			Assert.Equal("Other Test 1", FormUtilities.GetUniqueName("Other Test"));
		}
	}
}
