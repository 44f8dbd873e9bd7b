/*
 * Tests the register windows by creating a controller and its form, then calling the form's
 * private toolbar handlers by reflection, and comparing grid cells with register values on node 0,
 * core 0 of the simulated target. Most tests write a known value to the target first, then check
 * that a refresh shows it or that a write changes it. MessageOf catches the text of a message box
 * that a handler shows, so a refused command can be checked without anyone clicking OK.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LANLETRA.HDT.Features.Registers;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 022 Registers: a register-group window and the IO APIC window, through their
	/// controllers and forms as the program creates them.
	/// </summary>
	public class Feature022RegistersTests
	{
		/// <summary>Runs act and returns the text of the message box it shows (closed at once), or null.</summary>
		internal static string MessageOf(Action act)
		{
			// Stays null when act shows no message box before it returns.
			string text = null;
			// The Windows Forms timer ticks on the UI thread, and a modal message box keeps
			// pumping messages, so Tick runs while act is blocked inside the box.
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				// Finds the box by its runtime type name and not by a type reference.
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm")
					{
						// Takes the first private string field that is not the caption (f.Text) as
						// the message; a later match overwrites an earlier one.
						foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
							if (fi.FieldType == typeof(string) && fi.GetValue(f) != null && (string)fi.GetValue(f) != f.Text)
								text = (string)fi.GetValue(f);
						// Closing the box lets act return; without it the test would hang on the
						// modal box.
						f.Close();
						return;
					}
			};
			t.Start();
			// The finally stops and disposes the timer even when act throws, so no tick fires
			// after the test.
			try { act(); }
			finally { t.Stop(); t.Dispose(); }
			return text;
		}

		/// <summary>
		/// Handlers run with a null sender and args naming node 0, core 0, the same core that Reg
		/// reads.
		/// </summary>
		internal static void Click(object form, string handler)
		{
			HDTFeatureControllerArgs e = new HDTFeatureControllerArgs();
			e.currentNode = 0;
			e.currentCore = 0;
			typeof(FrmRegister).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(form, new object[] { null, e });
		}

		/// <summary>
		/// Looks up the register by ID on node 0, core 0 of the current platform.
		/// </summary>
		static Register Reg(string id)
		{
			return Platform.Current[0, 0].RegisterArray.RegByID(id);
		}

		[Fact]
		public void GroupWindowRefreshesEditsAndWritesTheSelectedCore()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// Writing 0x1234 to the target before the window exists means the refreshed cell can
			// only show it if Read really reads the target.
			Register rbx = Reg("10000000003");
			rbx.Value = 0x1234;
			rbx.WriteTarget();
			RegisterController ctrl = new RegisterController();
			using (FrmRegister frm = new FrmRegister(FeatureNames.ProgramRegistersForm, ctrl))
			{
				Click(frm, "hdtFeatureController1_ReadClick");
				// Cells hold hex text, so Convert.ToUInt64 with base 16 turns "1234" back into
				// 0x1234.
				HDTGridTextBoxObject cell = Array.Find(ctrl.groupsInfo1.view[0][0], o => o != null && o.Name == "rBX");
				Assert.Equal(0x1234ul, Convert.ToUInt64(cell.Data, 16));
				Assert.NotEmpty(ctrl.groupsInfo2.view[0][0]);	// the rFLAGS sub-field row

				// "5678" is taken as hex, so the expected target value is 0x5678 and not decimal
				// 5678.
				cell.Data = "5678";
				Click(frm, "hdtFeatureController1_WriteClick");
				// Reads the target again so the check sees what Write put on the target, not the
				// cached Value.
				rbx.ReadTarget();
				Assert.Equal(0x5678ul, rbx.Value);
			}
		}

		[Fact]
		public void FlagTableHasOneColumnHeaderPerFlagField()
		{
			RegisterController ctrl = new RegisterController();
			ctrl.Init(FeatureNames.ProgramRegistersForm);
			// Each flag sub-field is one cell in the row, so the cell count must equal the header
			// count.
			Assert.Equal(ctrl.groupsInfo2.view[0][0].Length, ctrl.groupsInfo2.colHeaders.Length);
		}

		[Fact]
		public void WriteAllBeforeAnyRefreshIsRefused()
		{
			JTagOperation.EnterHDTDebugModeAll();
			Register rbx = Reg("10000000003");
			// 0x77 is a marker: if the refused Write All had written anything, the read-back would
			// differ.
			rbx.Value = 0x77;
			rbx.WriteTarget();
			RegisterController ctrl = new RegisterController();
			using (FrmRegister frm = new FrmRegister(FeatureNames.CPURegistersForm, ctrl))
			{
				string msg = MessageOf(() => Click(frm, "hdtFeatureController1_WriteAllClick"));
				Assert.Equal("Registers must be refreshed before Write All can be used", msg);
				rbx.ReadTarget();
				Assert.Equal(0x77ul, rbx.Value);
			}
		}

		[Fact]
		public void LocalAPICRefreshScriptReadsItsRegistersAndWritesNone()
		{
			RegisterController ctrl = new RegisterController();
			using (FrmRegister frm = new FrmRegister(FeatureNames.LocalAPICRegistersForm, ctrl))
			{
				// PerlCodeRefresh writes through sw; Flush is needed before ToArray because
				// StreamWriter buffers.
				MemoryStream file = new MemoryStream();
				StreamWriter sw = new StreamWriter(file);
				ctrl.PerlCodeRefresh(0, 0, sw);	// Save As, Perl Refresh File
				sw.Flush();
				string script = Encoding.ASCII.GetString(file.ToArray());
				// Cuts out the script between the APIC_ID begin marker and the next end marker, so
				// the checks cover only that register's block.
				string read = script.Substring(script.IndexOf("# Begin reading APIC_ID"));
				read = read.Substring(0, read.IndexOf("# End reading"));
				// In the verbatim pattern, \\ matches one backslash and \$ a literal dollar sign,
				// so the script must contain \$val_hi and \$val_lo after two 8-digit lowercase hex
				// arguments and 32.
				Assert.Matches(@"hdtPerl::read_msr32 0x[0-9a-f]{8}, 0x[0-9a-f]{8}, 32, \\\$val_hi, \\\$val_lo;", read);
				Assert.DoesNotContain("write", read);
			}
		}

		[Fact]
		public void IOApicWindowReadsHeaderAndRedirectionTableAtTheTypedBase()
		{
			JTagOperation.EnterHDTDebugModeAll();
			IOApicRegisterController ctrl = new IOApicRegisterController();
			using (FrmIOApicRegister frm = new FrmIOApicRegister(FeatureNames.IOAPICRegistersForm, ctrl))
			{
				// The typed base address is passed as the form's initial data, the way the form
				// receives it when it opens.
				frm.InitializeForm(new ArrayList(new object[] { "FECFF000" }));
				Click(frm, "hdtFeatureController1_ReadClick");
				Assert.Equal(0xFECFF000ul, ctrl.BaseAddress);
				// The header cell's hex text is left-padded to 8 digits so the comparison does not
				// depend on leading zeros.
				Assert.Equal("00170011", ctrl.groupsInfo1.view[0][0][1].Data.PadLeft(8, '0'));
				Assert.Equal(24, ctrl.TotalRows);

				HDTGridTextBoxObject entry = ctrl.groupsInfo2.view[0][0][10];
				entry.Data = "1A";
				// Write then Read proves "1A" reached the target rather than just staying in the
				// grid cell.
				Click(frm, "hdtFeatureController1_WriteClick");
				Click(frm, "hdtFeatureController1_ReadClick");
				Assert.Equal(0x1Aul, Convert.ToUInt64(ctrl.groupsInfo2.view[0][0][10].Data, 16));
			}
		}
	}
}
