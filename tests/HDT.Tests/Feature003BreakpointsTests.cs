/*
 * Tests the Breakpoints controller with its form created around it. Each test reads or edits the
 * controller's grid objects for core 0.0, then either writes them to the target or fires a private
 * button handler by reflection, and checks registers read back through Read. The last test copies
 * the controller's data with BinaryFormatter and changes its first revision key to check reader
 * mode and the saved text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 003 Breakpoints through its controller and form as the program creates them.
	/// </summary>
	public class Feature003BreakpointsTests
	{
		/// <summary>
		/// Reads a core 0.0 register by ID fresh from the target and returns its value; the BTHB
		/// tests use it too.
		/// </summary>
		internal static ulong Read(string id)
		{
			Register reg = Platform.Current[0, 0].RegisterArray.RegByID(id);
			reg.ReadTarget();
			return reg.Value;
		}

		[Fact]
		public void HardwareBreakpointIsWrittenToDr0AndDr7()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BreakpointsFeatureController ctrl = new BreakpointsFeatureController();
			using (FrmBreakpoints frm = new FrmBreakpoints("Breakpoints", ctrl))
			{
				ctrl.Read(0, 0);
				HDTGridObject[] hw = ctrl.HWBreakpoints(0, 0);
				hw[0].Data = "401000";     // DR0 address
				hw[4].Data = "1";          // G0
				ctrl.WriteChanges(0, 0);
				Assert.Equal(0x401000ul, Read("20000000002"));
				// Only bit 1 (value 2), the G0 enable set through hw[4], is checked; the other
				// bits of that register are not.
				Assert.Equal(2ul, Read("20000000006") & 2);
			}
		}

		[Fact]
		public void SoftwareBreakpointsAreAddedAndBreakOnSmmSetsHdtDbg()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BreakpointsFeatureController ctrl = new BreakpointsFeatureController();
			using (FrmBreakpoints frm = new FrmBreakpoints("Breakpoints", ctrl))
			{
				int before = ctrl.SWBreakpoints(0, 0).Length;
				// The Break-on-SMM handler adds two software breakpoints: the first one sits at
				// the value of register 300C0010111 plus 0x8000, and setting 1 becomes "1".
				typeof(FrmBreakpoints).GetMethod("buBreakSMM_Click", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(frm, new object[] { null, EventArgs.Empty });
				HDTGridObject[] sw = ctrl.SWBreakpoints(0, 0);
				Assert.Equal(before + 2, sw.Length);
				Assert.Equal(Read("300C0010111") + 0x8000, Convert.ToUInt64(sw[sw.Length - 2].Data, 16));
				Assert.Equal("1", ctrl.Settings(0, 0)[1].Data);

				typeof(FrmBreakpoints).GetMethod("buRemoveAll_Click", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(frm, new object[] { null, EventArgs.Empty });
				Assert.Empty(ctrl.SWBreakpoints(0, 0));
			}
		}

		[Fact]
		public void AnotherBoardsBreakpointFileOpensReadOnlyWithItsConditionalSettings()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BreakpointsFeatureController ctrl = new BreakpointsFeatureController();
			using (FrmBreakpoints frm = new FrmBreakpoints("Breakpoints", ctrl))
			{
				MemoryStream file = new MemoryStream();
				// Serializing and then deserializing gives a separate copy, so changing its
				// revision key leaves the controller's own data alone until the copy is assigned
				// back.
				new BinaryFormatter().Serialize(file, ctrl.ControllerData);
				file.Position = 0;
				ControllerData other = (ControllerData)new BinaryFormatter().Deserialize(file);
				other.m_revKeys[0] = 70402;
				ctrl.ControllerData = other;
				Assert.True(ctrl.ReaderMode);
				StreamWriter sw = new StreamWriter(new MemoryStream());
				ctrl.SaveToTextFile(0, 0, sw);
				sw.Flush();
				sw.BaseStream.Position = 0;
				Assert.Contains("Conditional HDT Compare Reg Address", new StreamReader(sw.BaseStream).ReadToEnd());
			}
		}
	}
}
