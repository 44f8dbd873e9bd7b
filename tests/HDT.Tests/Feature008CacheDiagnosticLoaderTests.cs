using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LANLETRA.HDT.Features.CacheDiagnosticLoader;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 008 Cache Diagnostic Loader through its controller and form as the program creates them, with diagnostic
	/// files made here (36-byte header "CDIA", size, CRC-32 of the image, min cache size, version, type, overlay id,
	/// 64-bit start address, then the image).
	/// </summary>
	public class Feature008CacheDiagnosticLoaderTests : IDisposable
	{
		/// <summary>
		/// Every header written here carries this start address, and the loader is expected to set
		/// register 10000000009 to it.
		/// </summary>
		const ulong Start = 0x280000;
		const string Text = "Hello from the cache\r\n";
		/// <summary>
		/// Each test instance gets its own folder, so runs never see another run's files. Dispose
		/// deletes it recursively.
		/// </summary>
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "f008-" + Guid.NewGuid().ToString("N"));
		readonly CacheDiagnosticLoaderController m_ctrl = new CacheDiagnosticLoaderController();
		readonly CacheDiagnosticLoaderForm m_form;

		public Feature008CacheDiagnosticLoaderTests()
		{
			JTagOperation.EnterHDTDebugModeAll();
			Directory.CreateDirectory(m_folder);
			// The CRC matches (delta 0), so this is the one file expected to load. Its size field
			// is 36 + 22 = 58.
			File.WriteAllBytes(Path.Combine(m_folder, "diag.bin"), Diagnostic(Encoding.ASCII.GetBytes(Text), 0));
			// A CRC off by one makes the loader reject this file. The load test expects it
			// reported with "(2)" while loading goes on.
			File.WriteAllBytes(Path.Combine(m_folder, "bad.bin"), Diagnostic(new byte[] { 1, 2, 3 }, 1));
			// A file that is not a diagnostic sits in the same folder, so Load must cope with
			// mixed contents.
			File.WriteAllText(Path.Combine(m_folder, "notes.txt"), "not a diagnostic");
			// The form is built only after debug mode is entered and the files exist, as the
			// program does.
			m_form = new CacheDiagnosticLoaderForm("Cache Diagnostic Loader", m_ctrl);
		}

		public void Dispose()
		{
			m_form.BreakIntoHDT();	// ends any run, leaves the target halted
			// Drops the debug request that run tests assert, so the next test does not start with
			// it raised.
			JTagOperation.AssertDBReqAll(false);
			m_form.Dispose();
			Directory.Delete(m_folder, true);
		}

		/// <summary>
		/// Header layout adds up to 36 bytes: 4 (magic) + 4 (size) + 4 (CRC) + 4 × 4 (uints) + 8
		/// (start). BinaryWriter writes little-endian.
		/// </summary>
		static byte[] Diagnostic(byte[] image, uint crcDelta)
		{
			MemoryStream file = new MemoryStream();
			BinaryWriter w = new BinaryWriter(file);
			w.Write(Encoding.ASCII.GetBytes("CDIA"));
			// The size counts the header too, not only the image.
			w.Write((uint)(36 + image.Length));
			// Adding crcDelta (uint, wraps) corrupts the CRC on purpose when it is nonzero.
			w.Write(CacheDiagnostic.Crc32(image) + crcDelta);
			// Min cache size, version, type, overlay id. Overlay 7 is what the download request in
			// BreakRequestsAreServed asks for.
			w.Write(64u); w.Write(1u); w.Write(0x5u); w.Write(7u);
			w.Write(Start);
			w.Write(image);
			return file.ToArray();
		}

		object Field(string name)
		{
			// Reaches private members by name. A renamed member makes GetField return null, and
			// the test fails with NullReferenceException.
			return typeof(CacheDiagnosticLoaderForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
		}

		void Invoke(string name, params object[] args)
		{
			typeof(CacheDiagnosticLoaderForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, args);
		}

		/// <summary>
		/// Inside this class the name Console means this property, not System.Console.
		/// </summary>
		string Console { get { return ((RichTextBox)Field("tbConsole")).Text; } }

		static Register Reg(string id)
		{
			return Platform.Current[0, 0].RegisterArray.RegByID(id);
		}

		static ulong Read(string id) { return Feature003BreakpointsTests.Read(id); }

		static void Write(string id, ulong value)
		{
			Register r = Reg(id);
			r.Value = value;
			r.WriteReadTarget();
		}

		/// <summary>Loads the folder with Arg 8 (EAX) set, as Browse + Load do.</summary>
		void Load(string folder)
		{
			((TextBox)Field("tbDiagPath")).Text = folder;
			((GridControl)Field("GridArgs"))[8, 1].Text = "000000000001FFFF";
			// The handler is called directly with a null sender, as the form does not look at it
			// here.
			Invoke("buLoad_Click", null, EventArgs.Empty);
		}

		/// <summary>A break with the diagnostic's request in the registers, served by the form.</summary>
		void Break(ulong eax, ulong ebx, ulong edx, ulong esi, ulong ecx = 0x646E45)
		{
			// The register IDs map in parameter order: EAX, EBX, EDX, ESI, ECX.
			Write("10000000000", eax);
			Write("10000000003", ebx);
			Write("10000000002", edx);
			Write("10000000006", esi);
			Write("10000000001", ecx);
			// Raising DBReady on all cores is what makes the form read and serve the request.
			Invoke("jtagLib_DBReadyAssertedAll", DBReadyState.ALL_HIGH);
		}

		[Fact]
		public void LoadWritesTheFolderDiagnosticsArgumentsAndReportsBadFiles()
		{
			Load(m_folder);
			// One bad file is reported but does not stop the other diagnostics from loading.
			Assert.Contains("Error in file: " + Path.Combine(m_folder, "bad.bin") + " (2)", Console);
			Assert.Contains("Diagnostic Loaded:", Console);
			Assert.Equal(Text, m_ctrl.WriteBytesFromAddress(Start, (ulong)Text.Length, 0, 0));
			Assert.Equal(Start, Read("10000000009"));
			Assert.Equal(0x1FFFFul, Read("10000000000"));
			Assert.Equal(0x806ul, Read("300000002FF"));
			// Run is enabled only after a successful load (compare the invalid-folder test).
			Assert.True(((Button)Field("buRun")).Enabled);
		}

		static List<string> ClosingBoxes(Action action) { return Feature007CacheArrayTests.ClosingBoxes(action); }

		[Theory]
		[InlineData("")]
		[InlineData("/no/such/folder")]
		public void LoadWithoutAValidFolderOnlyShowsAMessage(string folder)
		{
			List<string> boxes = ClosingBoxes(delegate { Load(folder); });
			// The form's message must be matched exactly as it is shown.
			Assert.Contains(boxes, b => b.Contains("A vaild folder must be selected before Diagnostic can be loaded."));
			Assert.False(((Button)Field("buRun")).Enabled);
		}

		[Fact]
		public void RunResumesUntilDBReadyAndContinueStepsPastTheBreak()
		{
			Load(m_folder);
			JTagOperation.AssertDBReqAll(true);	// the simulated core halts again at once
			// The first click resumes. Because the core halts again at once, RIP is still Start.
			Invoke("buExecute_Click", null, EventArgs.Empty);
			Assert.Equal(Start, Read("10000000009"));
			// The second click continues past the break, so RIP moves by one.
			Invoke("buExecute_Click", null, EventArgs.Empty);
			Assert.Equal(Start + 1, Read("10000000009"));
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
		}

		static void Type(RichTextBox console, string keys)
		{
			// Sends WM_CHAR (0x102) per character through WndProc, so the console's own key
			// handling runs as if typed. Reading Handle creates the window if needed.
			foreach (char key in keys)
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(console, new object[] { Message.Create(console.Handle, 0x102, (IntPtr)key, IntPtr.Zero) });
		}

		[Fact]
		public void BreakRequestsAreServed()
		{
			Load(m_folder);
			JTagOperation.AssertDBReqAll(true);
			Invoke("buExecute_Click", null, EventArgs.Empty);

			// EAX selects the request, EDX is the byte count, ESI is the address of the text.
			Break(0x1FFFF, 0, (ulong)Text.Length, Start);	// text output
			Assert.EndsWith(Text, Console);

			Break(0x80000, 0, 8, 0x290000);	// text input: at most 8 bytes
			RichTextBox console = (RichTextBox)Field("tbConsole");
			Assert.False(console.ReadOnly);
			// The carriage return ends the line. Six characters fit under the 8-byte limit, and
			// EDX reports the count copied.
			Type(console, "abcdef\r");	// typed into the console
			Assert.Equal("abcdef", m_ctrl.WriteBytesFromAddress(0x290000, 6, 0, 0));
			Assert.Equal(6ul, Read("10000000002"));
			Assert.True(console.ReadOnly);

			Break(0x80000, 0, 8, 0x290000);	// an empty line resumes with nothing copied
			Type(console, "\r");
			Assert.Equal(0ul, Read("10000000002"));
			Assert.True(console.ReadOnly);

			// Overwrites the image at Start, so only the overlay download can bring Text back.
			m_ctrl.LoadInputByteBuffer("xxxxxxxxxxxxxxxxxxxxxx");
			m_ctrl.ReadBytesFromAddress(Start, (ulong)Text.Length, 0, 0);
			Break(0x340000, 7, 0, 0);	// file download of overlay 7
			Assert.Equal(Text, m_ctrl.WriteBytesFromAddress(Start, (ulong)Text.Length, 0, 0));

			// EBX carries the diagnostic's return value.
			Break(0x20000, 0x2A, 0, 0);	// done
			Assert.Contains("Return Value: ", Console);
			Assert.EndsWith("Diagnostic Complete." + Environment.NewLine + Environment.NewLine, Console);
			Assert.Equal("Continue Diagnostic", ((Button)Field("buRun")).Text);
		}

		[Fact]
		public void ABreakWithoutTheRequestMarkEndsTheRunWithAnError()
		{
			Load(m_folder);
			JTagOperation.AssertDBReqAll(true);
			Invoke("buExecute_Click", null, EventArgs.Empty);
			// Any ECX other than the default (the request mark) ends the run with an error.
			Break(0x20000, 0, 0, 0, 0x1234);
			Assert.Contains("Error: Invalid Return Code(0x", Console);
			int length = Console.Length;
			Break(0x20000, 0, 0, 0);	// the run has ended: later breaks are not served
			Assert.Equal(length, Console.Length);
		}

		[Fact]
		public void ConsoleSelectAllAndCopy()
		{
			m_form.Show();	// shown before Load, as the program shows it
			Load(m_folder);
			RichTextBox console = (RichTextBox)Field("tbConsole");
			// Select All first, then Copy. The clipboard must then hold the console text.
			Invoke("menuItem2_Click", null, EventArgs.Empty);
			Assert.Contains("Diagnostic Loaded:", console.SelectedText);
			Invoke("menuItem1_Click", null, EventArgs.Empty);
			Assert.Contains("Diagnostic Loaded:", Clipboard.GetText());
		}
	}
}
