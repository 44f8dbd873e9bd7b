/*
 * Tests the Address Translator form end to end. Each test writes page-table entries into target
 * memory with HDT_Write and sets core 0.0 registers through WithRegs. It then puts an address into
 * the form's private address input and invokes its private Read handler by reflection. Results are
 * read back from the controller: the address pair, the level count, a table row, a translation
 * bit, the saved text and a print document.
 */
using System;
using System.IO;
using System.Reflection;
using LANLETRA.HDT.Features.AddressTranslator;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 001 Address Translator through its controller and form as the program creates them.
	/// </summary>
	public class Feature001AddressTranslatorTests
	{
		/// <summary>
		/// Changes the value held for a core 0.0 register, found by ID, and then writes it to the
		/// target with WriteTarget.
		/// </summary>
		static void SetReg(string id, ulong value)
		{
			Register reg = Platform.Current[0, 0].RegisterArray.RegByID(id);
			reg.Value = value;
			reg.WriteTarget();
		}

		// Writes the registers of core 0.0 in the order given, runs the action, then clears them
		// again in the reverse order.
		internal static void WithRegs(Action action, params (string id, ulong value)[] regs)
		{
			foreach ((string id, ulong value) in regs)
				SetReg(id, value);
			try { action(); }
			finally
			{
				// Cleanup writes 0, not the earlier value, and runs in finally, so a failing
				// assertion still leaves these registers zeroed for the next test.
				for (int i = regs.Length - 1; i >= 0; i--)
					SetReg(regs[i].id, 0);
			}
		}

		/// <summary>
		/// Calls the form's private Read-click handler with a null sender and with arguments naming
		/// node 0, core 0, as a click on core 0.0 would.
		/// </summary>
		static void Read(FrmAddrTranslator frm)
		{
			HDTFeatureControllerArgs e = new HDTFeatureControllerArgs();
			e.currentNode = 0;
			e.currentCore = 0;
			typeof(FrmAddrTranslator).GetMethod("hdtFeatureController_ReadClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(frm, new object[] { null, e });
		}

		static MemoryAddressInput Input(FrmAddrTranslator frm)
		{
			return (MemoryAddressInput)typeof(FrmAddrTranslator).GetField("memoryAddressInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
		}

		[Fact]
		public void LinearAddressWalksTheFourKPageTablesAndIsSavedAndPrinted()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			// Page directory at 0x10000, page table at 0x11000: 0x00401234 -> page 0x12345000.
			JTagLib.Current.HDT_Write(core0, 4, 0x10004, 32, 0x11003);
			JTagLib.Current.HDT_Write(core0, 4, 0x11004, 32, 0x12345003);
			WithRegs(delegate
			{
				AddrTranslatorController ctrl = new AddrTranslatorController();
				using (FrmAddrTranslator frm = new FrmAddrTranslator("Address Translator", ctrl))
				{
					Input(frm).AddrType = ADDRESS_TYPE.LINEAR;
					Input(frm).SegOffsetValue = 0x401234;
					Read(frm);
					Assert.Null(ctrl.ErrorMessage);
					Assert.Equal("0000000000401234 (Linear) = 0000000012345234 (Physical)", ctrl.TranslationAddresses);
					Assert.Equal(3, ctrl.NumberOfTranslationLevels);
					Assert.Equal("0000000012345234  (Phys Addr)", ctrl.GetTranslationRowInfo(2)[3]);
					Assert.Equal(1ul, ctrl.m_translationBits["CR0.PG"]);

					// StreamWriter buffers its output, so Flush must run before the stream's bytes
					// are decoded and searched.
					MemoryStream file = new MemoryStream();
					StreamWriter writer = new StreamWriter(file);
					Assert.True(ctrl.SaveToTextFile(0, 0, writer));
					writer.Flush();
					Assert.Contains(ctrl.TranslationAddresses, System.Text.Encoding.UTF8.GetString(file.ToArray()));
					Assert.NotNull(frm.GetPrintDocument());
				}
			}, ("2000000010A", 0x10000), ("20000000000", 0x80000011));
		}

		[Fact]
		public void PaeTwoMPageAboveFourGBKeepsTheHighFrameBits()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			// PDPT at 0x30000, page directory at 0x31000: 0x00201234 -> 2 MB page 0x1_4000_0000.
			JTagLib.Current.HDT_Write(core0, 4, 0x30000, 64, 0x31001);
			JTagLib.Current.HDT_Write(core0, 4, 0x31008, 64, 0x140000083);
			WithRegs(delegate
			{
				AddrTranslatorController ctrl = new AddrTranslatorController();
				using (FrmAddrTranslator frm = new FrmAddrTranslator("Address Translator", ctrl))
				{
					Input(frm).AddrType = ADDRESS_TYPE.LINEAR;
					Input(frm).SegOffsetValue = 0x201234;
					Read(frm);
					Assert.Null(ctrl.ErrorMessage);
					Assert.Equal("0000000000201234 (Linear) = 0000000140001234 (Physical)", ctrl.TranslationAddresses);
				}
			}, ("2000000010A", 0x30000), ("20000000001", 0x20), ("20000000000", 0x80000011));
		}

		[Fact]
		public void CompatibilityModeWalksTheLongModeTables()
		{
			JTagOperation.EnterHDTDebugModeAll();
			ulong core0 = JTagLib.Current.GetCpuMask(0, 0);
			// PML4 at 0x40000, PDPT at 0x41000, page directory at 0x42000: 0x00401234 -> 2 MB page 0x600000.
			JTagLib.Current.HDT_Write(core0, 4, 0x40000, 64, 0x41003);
			JTagLib.Current.HDT_Write(core0, 4, 0x41000, 64, 0x42003);
			JTagLib.Current.HDT_Write(core0, 4, 0x42010, 64, 0x600083);
			WithRegs(delegate
			{
				AddrTranslatorController ctrl = new AddrTranslatorController();
				using (FrmAddrTranslator frm = new FrmAddrTranslator("Address Translator", ctrl))
				{
					Input(frm).AddrType = ADDRESS_TYPE.LINEAR;
					Input(frm).SegOffsetValue = 0x401234;
					// The read must yield no message, and the register values given to WithRegs
					// must leave core 0.0 in the mode checked on the next line.
					Assert.Null(Feature022RegistersTests.MessageOf(() => Read(frm)));
					Assert.Equal("Compatible 32-bit Mode", Platform.Current[0, 0].OperatingMode.NameOpMode);
					Assert.Equal("0000000000401234 (Linear) = 0000000000601234 (Physical)", ctrl.TranslationAddresses);
				}
			}, ("2000000010A", 0x40000), ("20000000001", 0x20), ("300C0000080", 0x500), ("20000000000", 0x80000011));
		}

		[Fact]
		public void PhysicalAddressIsNotTranslated()
		{
			JTagOperation.EnterHDTDebugModeAll();
			AddrTranslatorController ctrl = new AddrTranslatorController();
			using (FrmAddrTranslator frm = new FrmAddrTranslator("Address Translator", ctrl))
			{
				Input(frm).AddrType = ADDRESS_TYPE.PHYSICAL;
				// No registers are set here: a physical input address is answered with this
				// message instead of a translation.
				Assert.Equal("Physical to Linear Translation currently not supported.", Feature022RegistersTests.MessageOf(() => Read(frm)));
			}
		}
	}
}
