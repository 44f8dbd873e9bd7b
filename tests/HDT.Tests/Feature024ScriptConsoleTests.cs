/*
 * Drives the script console form by reflection: the form is built with its controller, text is
 * typed into the private console box, and the private key and menu handlers are fired as user
 * input would fire them. The test then checks the text the console prints back. Type is the path
 * most tests share. It appends a line after the current end, sends Enter through the key-press
 * handler, and pumps messages until the box is writable again and ends with the prompt. It returns
 * only what was added. Tests that act on the target first put every core into debug mode through
 * the probe layer. The last test round-trips the form's saved data through binary serialization.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using LANLETRA.HDT.Features.ScriptConsole;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 024 Script Console through its controller and form as the program creates them, on the
	/// Perl engine stand-in.
	/// </summary>
	public class Feature024ScriptConsoleTests
	{
		/// <summary>
		/// Reads a private instance field of the form by name. If the field is renamed, GetField
		/// returns null and the call throws NullReferenceException.
		/// </summary>
		static T Field<T>(FrmScript frm, string name)
		{
			return (T)typeof(FrmScript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
		}

		/// <summary>
		/// Invokes a private instance handler through MethodBase.Invoke, so an exception raised
		/// inside it comes back wrapped in TargetInvocationException.
		/// </summary>
		static void Call(FrmScript frm, string name, params object[] args)
		{
			typeof(FrmScript).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
		}

		static FrmScript Open()
		{
			FrmScript frm = new FrmScript("Script Console", new ScriptConsoleController());
			// Showing the form creates its window and control handles before any handler is
			// invoked on it.
			frm.Show();
			return frm;
		}

		/// <summary>Types line at the prompt, presses Enter and waits for the console to take input again.</summary>
		static string Type(FrmScript frm, string line)
		{
			RichTextBox tb = Field<RichTextBox>(frm, "tbScript");
			// Remembers where the new input begins, so the result holds only the typed line and
			// what the command printed after it.
			int start = tb.TextLength;
			tb.AppendText(line);
			// Enter is delivered as a carriage-return key press straight to the private handler;
			// no real keystroke is needed.
			Call(frm, "tbScript_KeyPress", tb, new KeyPressEventArgs('\r'));
			// Waits at most 1000 rounds of 10 ms, about 10 s. The loop ends once the box is
			// writable and its text ends with '>'. On timeout it falls through and returns
			// whatever text is there.
			for (int i = 0; i < 1000 && (tb.ReadOnly || !tb.Text.EndsWith(">")); i++)
			{
				// DoEvents processes pending window messages on this thread between sleeps, so
				// updates queued for the box are applied while the test waits.
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// Math.Min keeps Substring in range when the box was cleared and is now shorter than
			// the remembered start; the result is then empty.
			return tb.Text.Substring(Math.Min(start, tb.TextLength));
		}

		[Fact]
		public void TypedCommandRunsInPerlAndActsOnTheTarget()
		{
			// Every core goes into debug mode so the I/O write and read below reach the target.
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmScript frm = Open())
			{
				Assert.Contains("42", Type(frm, "print 6*7, \"\\n\""));
				// The Perl line prints the status that write_io32 returns, and 0 is expected. The
				// next line reads the same port 0x8C back through the probe, not through the
				// console.
				Assert.Contains("status 0", Type(frm, "$s = hdtPerl::write_io32 0x0, 0x8C, 32, 0x0, 0x5678; print \"status $s\\n\""));
				Assert.Equal(0x5678ul, JTagLib.Current.HDT_Read(JTagLib.Current.GetCpuMask(0, 0), 5 /* I/O space */, 0x8C, 32));
				// read_io32 fills $hi and $lo through references. The low half is printed as hex,
				// so 0x5678 shows as 5678.
				Assert.Contains("value 5678", Type(frm, "hdtPerl::read_io32 0x0, 0x8C, 32, \\$hi, \\$lo; printf \"value %X\\n\", $lo"));
				// A Perl die is expected to show its message in the console, and the console takes
				// input again afterwards.
				Assert.Contains("bad thing", Type(frm, "die \"bad thing\\n\""));
			}
		}

		[Fact]
		public void BuiltInCommandsAndRunWithNothingLoaded()
		{
			using (FrmScript frm = Open())
			{
				// With nothing loaded, run and list both report the same error.
				Assert.Contains("Error: No File Loaded", Type(frm, "run"));
				Assert.Contains("Error: No File Loaded", Type(frm, "list"));
				// save without a name and load of a missing path each give an error that names the
				// cause.
				Assert.Contains("Error: No Save File Specified", Type(frm, "save"));
				Assert.Contains("Error: Could not load /nonexistent/x.pl", Type(frm, "load /nonexistent/x.pl"));
				// Each recording command reports the state it leaves. The second message has a
				// lowercase 'on'.
				Assert.Contains("Recording Mode is Off", Type(frm, "stoprec"));
				Assert.Contains("Recording Mode is on", Type(frm, "startrec"));
				// exit is typed without checking its output; clear afterwards must still work and
				// leave only the prompt.
				Type(frm, "exit");
				Type(frm, "clear");
				Assert.Equal(">", Field<RichTextBox>(frm, "tbScript").Text);
			}
		}

		[Fact]
		public void LoadedScriptFileListsAndRunsInAFreshEngine()
		{
			// A two-line script in the temp folder. $kept lets the test tell whether the file's
			// variables outlive its run.
			string file = Path.Combine(Path.GetTempPath(), "hdt_f024_script.pl");
			File.WriteAllText(file, "$kept = 1;\nprint \"file ran\\n\";\n");
			try
			{
				using (FrmScript frm = Open())
				{
					Assert.Contains("Loaded " + file, Type(frm, "load " + file));
					Assert.Contains("$kept = 1;", Type(frm, "list"));
					Assert.Contains("file ran", Type(frm, "run"));
					// After run, a typed line sees $kept undefined, so the variables set by the
					// file are not visible at the prompt.
					Assert.Contains("fresh", Type(frm, "print defined($kept) ? \"kept\" : \"fresh\""));
					// Running the file also copies its text into the History tab.
					Assert.Contains("$kept = 1;", Field<RichTextBox>(frm, "tbHistory").Text);
				}
			}
			finally { File.Delete(file); }
		}

		[Fact]
		public void HistoryIsRecalledSearchedRecordedSavedAndCleared()
		{
			string file = Path.Combine(Path.GetTempPath(), "hdt_f024_history.pl");
			using (FrmScript frm = Open())
			{
				RichTextBox tb = Field<RichTextBox>(frm, "tbScript");
				RichTextBox history = Field<RichTextBox>(frm, "tbHistory");
				// Only lines typed while recording reach history, stored with a trailing
				// semicolon. print 1 is kept; stoprec and print 2 are not.
				Type(frm, "print 1");
				Type(frm, "stoprec");
				Type(frm, "print 2");
				Assert.Equal("print 1;", history.Text);

				// Up steps back through typed lines, newest first, whether they were recorded or
				// not: print 2, then stoprec.
				Call(frm, "tbScript_KeyDown", tb, new KeyEventArgs(Keys.Up));
				Assert.EndsWith(">print 2", tb.Text);
				Call(frm, "tbScript_KeyDown", tb, new KeyEventArgs(Keys.Up));
				Assert.EndsWith(">stoprec", tb.Text);
				// Escape drops the recalled line. F8 then searches earlier lines for the typed
				// prefix 'print' and lands on print 1, not print 2.
				Call(frm, "tbScript_KeyDown", tb, new KeyEventArgs(Keys.Escape));
				tb.AppendText("print");
				Call(frm, "tbScript_KeyDown", tb, new KeyEventArgs(Keys.F8));
				Assert.EndsWith(">print 1", tb.Text);
				Call(frm, "tbScript_KeyDown", tb, new KeyEventArgs(Keys.Escape));

				// savehistory writes the History tab's text as it stands, with no line breaks
				// added.
				Assert.Contains("Saved to " + file, Type(frm, "savehistory " + file));
				Assert.Equal("print 1;", File.ReadAllText(file));
				// Save acts on the selected tab: the History tab saves the history again.
				history.AppendText("x");
				// Index 1 is the History tab, as the comment above says. SaveForm then rewrites
				// the same file, now with the added x.
				Field<TabControl>(frm, "tcScript").SelectedIndex = 1;
				frm.SaveForm();
				Assert.Equal("print 1;x", File.ReadAllText(file));
				// clearhistory empties the History tab.
				Type(frm, "clearhistory");
				Assert.Equal("", history.Text);
			}
			File.Delete(file);
		}

		[Fact]
		public void StopEndsARunningCommandOnceConfirmed()
		{
			using (FrmScript frm = Open())
			{
				RichTextBox tb = Field<RichTextBox>(frm, "tbScript");
				// 100 ticks 50 ms apart take about 5 s, so the loop is still running when Stop is
				// chosen.
				tb.AppendText("for (1..100) { print \"tick $_\\n\"; select(undef, undef, undef, 0.05) }");
				// Enter is sent without Type's wait, so the command keeps running while the test
				// goes on.
				Call(frm, "tbScript_KeyPress", tb, new KeyPressEventArgs('\r'));
				// Waits up to 5 s for the third tick, so the command has started printing before
				// Stop.
				for (int i = 0; i < 500 && !tb.Text.Contains("tick 3"); i++) { Application.DoEvents(); Thread.Sleep(10); }
				// A WinForms timer answers the confirmation. Every 100 ms it sets OK on any open
				// MessageBoxForm, and setting DialogResult closes a modal form. Its ticks run
				// because the modal loop keeps pumping messages on this thread.
				System.Windows.Forms.Timer ok = new System.Windows.Forms.Timer { Interval = 100 };
				ok.Tick += delegate
				{
					// The open-forms collection is copied first, because closing a form while the
					// loop runs would change it.
					foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
						if (f.GetType().Name == "MessageBoxForm") f.DialogResult = DialogResult.OK;
				};
				ok.Start();
				// Stop is on the console's context menu, which opens with an empty clipboard as well
				Clipboard.Clear();
				// The popup handler runs before the Stop item, as opening the menu would, and the
				// clipboard is cleared just before it.
				Call(frm, "cmScript_Popup", null, EventArgs.Empty);
				Call(frm, "miScriptStop_Click", null, EventArgs.Empty);
				ok.Dispose();
				// When the Stop handler returns, the box is writable again.
				Assert.False(tb.ReadOnly);
				int stopped = tb.TextLength;
				// Half a second of pumping after Stop must add no further tick lines.
				for (int i = 0; i < 50; i++) { Application.DoEvents(); Thread.Sleep(10); }
				Assert.DoesNotContain("tick", tb.Text.Substring(stopped));
			}
		}

		[Fact]
		public void ConsoleDataSurvivesSaveAndLoad()
		{
			using (FrmScript frm = Open())
			{
				// FormData is taken through the IHDTForm interface and filled by hand, then
				// written and read back with BinaryFormatter.
				FrmScriptData data = (FrmScriptData)((IHDTForm)frm).FormData;
				data.history = new[] { "print 1;" };
				data.console = new[] { ">print 1", "1" };
				data.fileName = "a.pl";
				data.title = "Script Console";
				MemoryStream stream = new MemoryStream();
				new BinaryFormatter().Serialize(stream, data);
				stream.Position = 0;
				FrmScriptData loaded = (FrmScriptData)new BinaryFormatter().Deserialize(stream);
				// feature comes back equal to the console's title, although the test sets only
				// title.
				Assert.Equal("Script Console", loaded.feature);
				Assert.Equal(data.console, loaded.console);
				Assert.Equal(data.history, loaded.history);
				Assert.Equal("a.pl", loaded.fileName);
			}
		}
	}
}
