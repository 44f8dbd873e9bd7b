/*
 * Runs a two-tab console window: the Console tab takes commands typed after a ">" prompt, and the
 * read-only History tab collects commands that finished without error. Pressing Enter makes
 * ExecuteCommandString read the line just entered. It handles built-in words (load, list, run,
 * save, savehistory, clear, clearhistory, startrec, stoprec, exit) locally and sends any other
 * text to the controller's executeCommand delegate with BeginInvoke. Menu items and the IHDTForm
 * save methods write an equivalent command into the prompt line and call ExecuteCommandString, so
 * every path goes through the same dispatch. Asynchronous results come back through ScriptOutput,
 * which moves to the UI thread and steps scriptState from Starting to Working to Idle, keeping the
 * console read-only while work runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace LANLETRA.HDT.Features.ScriptConsole
{
	/// <summary>
	/// Implements IHDTForm and IHDTSaveable so the host can call the save, save-as, copy and paste
	/// members below; each of those acts on whichever tab is selected.
	/// </summary>
	[Serializable]
	public class FrmScript : System.Windows.Forms.Form, LANLETRA.HDT.HDTLib.IHDTForm, LANLETRA.HDT.HDTLib.IHDTSaveable
	{
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.RichTextBox tbHistory;
		private System.Windows.Forms.RichTextBox tbScript;
		private System.Windows.Forms.ContextMenu cmScript;
		private System.Windows.Forms.ContextMenu cmHistory;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem22;
		private System.Windows.Forms.MenuItem miScriptPaste;
		private System.Windows.Forms.MenuItem miScriptLoad;
		private System.Windows.Forms.MenuItem miScriptCopy;
		private System.Windows.Forms.MenuItem miHistoryCopy;
		private System.Windows.Forms.MenuItem miHistorySelectAll;
		private System.Windows.Forms.MenuItem miHistorySave;
		private System.Windows.Forms.TabControl tcScript;
		private System.Windows.Forms.MenuItem miScriptRun;
		private System.Windows.Forms.MenuItem miScriptStop;
		private System.Windows.Forms.MenuItem miConsolePrint;
		private System.Windows.Forms.MenuItem miConsoleSave;
		private System.Windows.Forms.MenuItem miConsoleSaveAs;
		private System.Windows.Forms.MenuItem miConsoleClear;
		private System.Windows.Forms.MenuItem miConsoleRecStart;
		private System.Windows.Forms.MenuItem miConsoleRecStop;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miHistorySaveAs;
		private System.Windows.Forms.MenuItem miHistoryClear;
		private System.Windows.Forms.MenuItem miHistoryPrint;
		private System.Windows.Forms.MenuItem miHistoryRecStart;
		private System.Windows.Forms.MenuItem miHistoryRecStop;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem miScriptList;

		/// <summary>
		/// Supplies command-history navigation, F8 autocomplete and the two asynchronous delegates
		/// (executeCommand, executeScriptFile) that call back into ScriptOutput.
		/// </summary>
		private ScriptConsoleController scController;
		/// <summary>
		/// When true, ScriptOutput copies each command or script file that finishes without error
		/// into the History tab.
		/// </summary>
		private bool recordingConsole;
		/// <summary>
		/// Lowercased path set only by a successful LoadScriptFile; empty means no file is loaded,
		/// and the list/run commands and menu items check for that.
		/// </summary>
		private string loadedScriptFile;
		/// <summary>
		/// Set only after SaveText succeeds on the console; while empty, Save falls back to Save
		/// As.
		/// </summary>
		private string saveConsoleFile;
		private string saveHistoryFile;
		/// <summary>
		/// Idle becomes Starting when work is dispatched, then Working on the first ScriptOutput
		/// callback. It returns to Idle on done or error, and Stop can set Canceled in between.
		/// </summary>
		private enum ScriptExecutionState{Idle,Starting,Working,Canceled};
		private ScriptExecutionState scriptState;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmScript(string filename, ScriptConsoleController controller)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Replaces the title the designer code set.
			this.Text = "Script Console";
			loadedScriptFile = "";
			saveConsoleFile = "";
			saveHistoryFile = "";
			// Matches the designer's menu state, in which Start Recording is disabled and Stop
			// Recording is enabled.
			this.recordingConsole = true;
			this.scController = controller;
			this.scriptState = ScriptExecutionState.Idle;
		}


		/// <summary>
		/// Captured from the first ScriptOutput callback of a run so that miScriptStop_Click has a
		/// thread to abort; null while idle.
		/// </summary>
		private	Thread scriptThread=null;
		/// <summary>
		/// Used as both the filter pattern and the default extension in the save dialogs.
		/// </summary>
		private string PerlFileExt = ".pl";

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmScript));
			this.tcScript = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tbScript = new System.Windows.Forms.RichTextBox();
			this.cmScript = new System.Windows.Forms.ContextMenu();
			this.miScriptCopy = new System.Windows.Forms.MenuItem();
			this.miScriptPaste = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.miScriptLoad = new System.Windows.Forms.MenuItem();
			this.miScriptList = new System.Windows.Forms.MenuItem();
			this.miScriptRun = new System.Windows.Forms.MenuItem();
			this.miScriptStop = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miConsolePrint = new System.Windows.Forms.MenuItem();
			this.miConsoleSave = new System.Windows.Forms.MenuItem();
			this.miConsoleSaveAs = new System.Windows.Forms.MenuItem();
			this.miConsoleClear = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miConsoleRecStart = new System.Windows.Forms.MenuItem();
			this.miConsoleRecStop = new System.Windows.Forms.MenuItem();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tbHistory = new System.Windows.Forms.RichTextBox();
			this.cmHistory = new System.Windows.Forms.ContextMenu();
			this.miHistoryCopy = new System.Windows.Forms.MenuItem();
			this.miHistorySelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem22 = new System.Windows.Forms.MenuItem();
			this.miHistoryPrint = new System.Windows.Forms.MenuItem();
			this.miHistorySave = new System.Windows.Forms.MenuItem();
			this.miHistorySaveAs = new System.Windows.Forms.MenuItem();
			this.miHistoryClear = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.miHistoryRecStart = new System.Windows.Forms.MenuItem();
			this.miHistoryRecStop = new System.Windows.Forms.MenuItem();
			this.tcScript.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tcScript
			// 
			this.tcScript.Controls.Add(this.tabPage1);
			this.tcScript.Controls.Add(this.tabPage2);
			this.tcScript.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tcScript.Location = new System.Drawing.Point(0, 0);
			this.tcScript.Name = "tcScript";
			this.tcScript.SelectedIndex = 0;
			this.tcScript.Size = new System.Drawing.Size(456, 273);
			this.tcScript.TabIndex = 0;
			this.tcScript.Click += new System.EventHandler(this.tcScript_Click);
			this.tcScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tcScript_KeyDown);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.tbScript);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(448, 247);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Console";
			// 
			// tbScript
			// 
			this.tbScript.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.tbScript.ContextMenu = this.cmScript;
			this.tbScript.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbScript.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbScript.ForeColor = System.Drawing.Color.White;
			this.tbScript.Location = new System.Drawing.Point(0, 0);
			this.tbScript.Name = "tbScript";
			this.tbScript.Size = new System.Drawing.Size(448, 247);
			this.tbScript.TabIndex = 0;
			this.tbScript.Text = ">";
			this.tbScript.WordWrap = false;
			this.tbScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbScript_KeyDown);
			this.tbScript.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbScript_KeyPress);
			// 
			// cmScript
			// 
			this.cmScript.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miScriptCopy,
																					 this.miScriptPaste,
																					 this.menuItem11,
																					 this.miScriptLoad,
																					 this.miScriptList,
																					 this.miScriptRun,
																					 this.miScriptStop,
																					 this.menuItem1,
																					 this.miConsolePrint,
																					 this.miConsoleSave,
																					 this.miConsoleSaveAs,
																					 this.miConsoleClear,
																					 this.menuItem2,
																					 this.miConsoleRecStart,
																					 this.miConsoleRecStop});
			this.cmScript.Popup += new System.EventHandler(this.cmScript_Popup);
			// 
			// miScriptCopy
			// 
			this.miScriptCopy.Index = 0;
			this.miScriptCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.miScriptCopy.Text = "Copy";
			this.miScriptCopy.Click += new System.EventHandler(this.miScriptCopy_Click);
			// 
			// miScriptPaste
			// 
			this.miScriptPaste.Index = 1;
			this.miScriptPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.miScriptPaste.Text = "Paste";
			this.miScriptPaste.Click += new System.EventHandler(this.miScriptPaste_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 2;
			this.menuItem11.Text = "-";
			// 
			// miScriptLoad
			// 
			this.miScriptLoad.Index = 3;
			this.miScriptLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.miScriptLoad.Text = "Load Script File";
			this.miScriptLoad.Click += new System.EventHandler(this.miLoadScript_Click);
			// 
			// miScriptList
			// 
			this.miScriptList.Enabled = false;
			this.miScriptList.Index = 4;
			this.miScriptList.Text = "List Script File";
			this.miScriptList.Click += new System.EventHandler(this.miScriptList_Click);
			// 
			// miScriptRun
			// 
			this.miScriptRun.Enabled = false;
			this.miScriptRun.Index = 5;
			this.miScriptRun.Text = "Run Script File";
			this.miScriptRun.Click += new System.EventHandler(this.miScriptRun_Click);
			// 
			// miScriptStop
			// 
			this.miScriptStop.Index = 6;
			this.miScriptStop.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
			this.miScriptStop.Text = "Stop Execution";
			this.miScriptStop.Click += new System.EventHandler(this.miScriptStop_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 7;
			this.menuItem1.Text = "-";
			// 
			// miConsolePrint
			// 
			this.miConsolePrint.Index = 8;
			this.miConsolePrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.miConsolePrint.Text = "Print Console";
			// 
			// miConsoleSave
			// 
			this.miConsoleSave.Index = 9;
			this.miConsoleSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.miConsoleSave.Text = "Save Console";
			this.miConsoleSave.Click += new System.EventHandler(this.miConsoleSave_Click);
			// 
			// miConsoleSaveAs
			// 
			this.miConsoleSaveAs.Index = 10;
			this.miConsoleSaveAs.Text = "Save Console As";
			this.miConsoleSaveAs.Click += new System.EventHandler(this.miConsoleSaveAs_Click);
			// 
			// miConsoleClear
			// 
			this.miConsoleClear.Index = 11;
			this.miConsoleClear.Text = "Clear Console";
			this.miConsoleClear.Click += new System.EventHandler(this.miConsoleClear_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 12;
			this.menuItem2.Text = "-";
			// 
			// miConsoleRecStart
			// 
			this.miConsoleRecStart.Enabled = false;
			this.miConsoleRecStart.Index = 13;
			this.miConsoleRecStart.Text = "Start Recording";
			this.miConsoleRecStart.Click += new System.EventHandler(this.StartRecording);
			// 
			// miConsoleRecStop
			// 
			this.miConsoleRecStop.Index = 14;
			this.miConsoleRecStop.Text = "Stop Recording";
			this.miConsoleRecStop.Click += new System.EventHandler(this.StopRecording);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.tbHistory);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(448, 247);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "History";
			// 
			// tbHistory
			// 
			this.tbHistory.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.tbHistory.ContextMenu = this.cmHistory;
			this.tbHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbHistory.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbHistory.ForeColor = System.Drawing.Color.White;
			this.tbHistory.Location = new System.Drawing.Point(0, 0);
			this.tbHistory.Name = "tbHistory";
			this.tbHistory.ReadOnly = true;
			this.tbHistory.Size = new System.Drawing.Size(448, 247);
			this.tbHistory.TabIndex = 0;
			this.tbHistory.Text = "";
			this.tbHistory.WordWrap = false;
			// 
			// cmHistory
			// 
			this.cmHistory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miHistoryCopy,
																					  this.miHistorySelectAll,
																					  this.menuItem22,
																					  this.miHistoryPrint,
																					  this.miHistorySave,
																					  this.miHistorySaveAs,
																					  this.miHistoryClear,
																					  this.menuItem8,
																					  this.miHistoryRecStart,
																					  this.miHistoryRecStop});
			this.cmHistory.Popup += new System.EventHandler(this.cmHistory_Popup);
			// 
			// miHistoryCopy
			// 
			this.miHistoryCopy.Index = 0;
			this.miHistoryCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.miHistoryCopy.Text = "Copy";
			this.miHistoryCopy.Click += new System.EventHandler(this.miHistoryCopy_Click);
			// 
			// miHistorySelectAll
			// 
			this.miHistorySelectAll.Index = 1;
			this.miHistorySelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.miHistorySelectAll.Text = "Select All";
			this.miHistorySelectAll.Click += new System.EventHandler(this.miHistorySelectAll_Click);
			// 
			// menuItem22
			// 
			this.menuItem22.Index = 2;
			this.menuItem22.Text = "-";
			// 
			// miHistoryPrint
			// 
			this.miHistoryPrint.Index = 3;
			this.miHistoryPrint.Text = "Print History";
			// 
			// miHistorySave
			// 
			this.miHistorySave.Index = 4;
			this.miHistorySave.Text = "Save History";
			this.miHistorySave.Click += new System.EventHandler(this.miHistorySave_Click);
			// 
			// miHistorySaveAs
			// 
			this.miHistorySaveAs.Index = 5;
			this.miHistorySaveAs.Text = "Save History As";
			this.miHistorySaveAs.Click += new System.EventHandler(this.miHistorySaveAs_Click);
			// 
			// miHistoryClear
			// 
			this.miHistoryClear.Index = 6;
			this.miHistoryClear.Text = "Clear History";
			this.miHistoryClear.Click += new System.EventHandler(this.miHistoryClear_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 7;
			this.menuItem8.Text = "-";
			// 
			// miHistoryRecStart
			// 
			this.miHistoryRecStart.Index = 8;
			this.miHistoryRecStart.Text = "Start Recording";
			// 
			// miHistoryRecStop
			// 
			this.miHistoryRecStop.Index = 9;
			this.miHistoryRecStop.Text = "Stop Recording";
			// 
			// FrmScript
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(456, 273);
			this.Controls.Add(this.tcScript);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FrmScript";
			this.Text = "Script Console - PERL";
			this.Closed += new System.EventHandler(this.FrmScript_Closed);
			this.tcScript.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Does not load the file directly: it writes "&gt;load path" over the prompt line and runs
		/// it through ExecuteCommandString, so the path is lowercased like any typed command.
		/// </summary>
		public void LoadScript() {
			OpenFileDialog d = new OpenFileDialog();
			d.Filter = "Perl Refresh File (*.pl)|*.pl|" +
				"All Files(*.*)|*.*" ;
			d.InitialDirectory = ".";
			if (d.ShowDialog() == DialogResult.OK) {
				// Resets the working directory to the application folder after the dialog closes,
				// so later relative paths resolve from there.
				Directory.SetCurrentDirectory(Application.StartupPath);
				// Replaces the whole last line, prompt and any partial input, with the command.
				// For text "...\n>abc", length is 4 and the last four characters are selected.
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">load " + d.FileName + Environment.NewLine;
				this.ExecuteCommandString();
			}
		}

		/// <summary>
		/// Runs nothing when no script is loaded; otherwise it issues a "run" command for the
		/// loaded file by the same replace-and-dispatch pattern as LoadScript.
		/// </summary>
		public void RunScript() {
			if (loadedScriptFile.Length > 0) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">run " + loadedScriptFile + Environment.NewLine;
				this.ExecuteCommandString();
			}
		}

		/// <summary>
		/// Acts only on the Console tab. A box holding one character or less is reset to a bare
		/// "&gt;" so a prompt is always there to type after.
		/// </summary>
		public void SetFocusOnScriptWindow()
		{
			if (tcScript.SelectedIndex == 0)
			{
				tbScript.Focus();
				if (tbScript.TextLength <= 1)
				{
					tbScript.Clear();
					tbScript.AppendText(">");
				}
			}
		}


		private void tcScript_Click(object sender, System.EventArgs e)
		{
			this.SetFocusOnScriptWindow();
		}

		private void FrmScript_Closed(object sender, System.EventArgs e)
		{
			this.Text = "Done";
		}

		private void miLoadScript_Click(object sender, System.EventArgs e)
		{
			this.LoadScript();
		}

		private void miScriptList_Click(object sender, System.EventArgs e)
		{
			if (loadedScriptFile.Length > 0) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">list " + loadedScriptFile + Environment.NewLine;
				this.ExecuteCommandString();
			}
		}

		private void miScriptRun_Click(object sender, System.EventArgs e)
		{
			if (loadedScriptFile.Length > 0) {
				this.RunScript();
			}
		}

		/// <summary>
		/// Enables Paste only when the clipboard holds text, and Copy only when part of the console
		/// is selected.
		/// </summary>
		private void cmScript_Popup(object sender, System.EventArgs e)
		{
			IDataObject data = Clipboard.GetDataObject();
			miScriptPaste.Enabled = data != null && data.GetDataPresent(DataFormats.Text);	// Mono gives null for an empty clipboard
			if (tbScript.SelectionLength == 0)
			{
				miScriptCopy.Enabled = false;
			}
			else
			{
				miScriptCopy.Enabled = true;
			}
		}

		private void miScriptPaste_Click(object sender, System.EventArgs e)
		{
			this.PasteScriptText();
		}

		private void miScriptCopy_Click(object sender, System.EventArgs e)
		{
			tbScript.Copy();
		}

		private void miHistoryCopy_Click(object sender, System.EventArgs e)
		{
			tbHistory.Copy();
		}

		private void miHistorySelectAll_Click(object sender, System.EventArgs e)
		{
			tbHistory.SelectAll();
		}

		/// <summary>
		/// Enables Copy only when part of the history is selected.
		/// </summary>
		private void cmHistory_Popup(object sender, System.EventArgs e)
		{
			if (tbHistory.SelectionLength == 0)
			{
				miHistoryCopy.Enabled = false;
			}
			else
			{
				miHistoryCopy.Enabled = true;
			}
		}


		private void tbScript_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// The just-entered line must hold more than the ">" prompt to be executed; an
				// empty line only gets a new prompt.
				// Mono's RichTextBox raises KeyPress before it inserts the line break; add it here.
				if (!tbScript.Text.EndsWith("\n")) { tbScript.AppendText(Environment.NewLine); e.Handled = true; }
				// After the break is added, the final line is empty, so the line just typed sits
				// at index Lines.Length - 2.
				if (tbScript.Lines[tbScript.Lines.Length - 2].Length > 1)
				{
					this.ExecuteCommandString();
				}
				else
				{
					tbScript.AppendText(">");
				}
			}
		}

		/// <summary>
		/// Keeps editing confined to the last line, after its "&gt;" prompt. Keys pressed elsewhere
		/// move the caret to the end, and keys that would delete or pass the prompt are swallowed.
		/// </summary>
		private void tbScript_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int len = tbScript.Text.Length;
			int numLines = tbScript.Lines.Length;
			int LastLineLen = tbScript.Lines[numLines-1].Length;
			/* If Enter is pressed - Set Cursor at the End of Text
			 * Bug - using the mouse we can select the two last chars (>.)
			 * so we prevent that to happen pressing Enter by mistake.
			 */
			if (e.KeyCode == Keys.Enter)
			{
				tbScript.Select(len, 0);
				return;
			}
			// If not pressed on CTRL then changing the cursor position with ARROWs will not work
			if (e.KeyCode == Keys.ControlKey)
			{
				return;
			}
			// If ESC pressed - clear line
			if (e.KeyCode == Keys.Escape)
			{
				tbScript.Select(len - LastLineLen,LastLineLen);
				tbScript.SelectedText = ">";
				e.Handled = true;
				return;
			}
			// If UP pressed copy the previous command to the current line
			if (e.KeyCode == Keys.Up)
			{
				// Starts one character past the line start so the ">" survives, and replaces the
				// rest of the line with the controller's previous history entry.
				tbScript.Select(len - LastLineLen + 1,LastLineLen);
				tbScript.SelectedText = scController.getPreviousCommand();
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Down)
			{
				tbScript.Select(len - LastLineLen + 1, LastLineLen);
				tbScript.SelectedText = scController.getNextCommand();
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Home)
			{
				// Puts the caret just after the prompt rather than at the true line start.
				tbScript.Select(len - LastLineLen + 1, 0);
				e.Handled = true;
				return;
			}
			// Autocomplete commands on F8
			if (e.KeyCode == Keys.F8)
			{
				string currCommand;
				if (tbScript.SelectionStart < len - LastLineLen + 1 || tbScript.SelectedText.Length == 0)
				{
					tbScript.Select(len, 0);
				}
				// Takes the typed text without its prompt, then cuts off everything from the caret
				// or selection start onward. With length 20, last line ">print" and "nt" selected
				// from 18, "print" becomes "pri"; the controller's match then replaces the
				// selection.
				currCommand = tbScript.Lines[numLines-1].Substring(1);
				currCommand = currCommand.Substring(0,(currCommand.Length - (len - tbScript.SelectionStart)));
				currCommand = scController.findCommandString(currCommand);
				tbScript.SelectedText = currCommand;
				tbScript.SelectionStart = len - currCommand.Length;
				tbScript.SelectionLength = currCommand.Length;
				e.Handled = true;
				return;
			}
			// Any other key pressed while the caret is on an earlier line first moves the caret to
			// the end of the text.
			int iLine;
			int begLine = tbScript.SelectionStart;
			iLine = this.tbScript.GetLineFromCharIndex(begLine);
			if (iLine < (numLines - 1))
			{
				tbScript.Select(len, 0);
				return;
			}

			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Back)
			{
				// Offset 1 means the caret is just after ">", and 0 means it is before it.
				// Blocking Left and Backspace there stops the prompt from being deleted or passed.
				if (begLine - (len - LastLineLen) <= 1)
				{
					e.Handled = true;
					return;
				}
			}
			else
			{
				// Other keys with the caret before the prompt jump to the end, so typed text never
				// lands ahead of ">".
				if (begLine - (len - LastLineLen) == 0)
				{
					tbScript.Select(len, 0);
				}
			}
		}




		private void miConsoleClear_Click(object sender, System.EventArgs e)
		{
			tbScript.Clear();
			tbScript.AppendText(">");
		}

		/// <summary>
		/// Reuses the last console save file through a "save" command; with none set yet, it opens
		/// the Save As dialog instead.
		/// </summary>
		private void miConsoleSave_Click(object sender, System.EventArgs e)
		{
			if (saveConsoleFile.Length > 0) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">save " + saveConsoleFile + Environment.NewLine;
				this.ExecuteCommandString();
			} else {
				this.miConsoleSaveAs_Click(null,null);
			}
		}

		/// <summary>
		/// The dialog's suggested name is the form title. The chosen path goes through a "&gt;save"
		/// command, which lowercases it before SaveText writes the file.
		/// </summary>
		private void miConsoleSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = "Script files|*" + PerlFileExt + "|All Files|*.*";
			d.InitialDirectory = ".";
			d.DefaultExt = PerlFileExt;
			d.FileName = this.Text;
			if (d.ShowDialog() == DialogResult.OK) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">save " + d.FileName + Environment.NewLine;
				this.ExecuteCommandString();
			}
		}

		private void miHistoryClear_Click(object sender, System.EventArgs e)
		{
			tbHistory.Clear();
		}

		/// <summary>
		/// The "savehistory" command is written into the console even though it saves the History
		/// tab.
		/// </summary>
		private void miHistorySave_Click(object sender, System.EventArgs e)
		{
			if (saveHistoryFile.Length > 0) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">savehistory " + saveHistoryFile + Environment.NewLine;
				this.ExecuteCommandString();
			} else {
				this.miHistorySaveAs_Click(null,null);
			}
		}

		private void miHistorySaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = "Script files|*" + PerlFileExt + "|All Files|*.*";
			d.InitialDirectory = ".";
			d.DefaultExt = PerlFileExt;
			d.FileName = this.Text;
			if (d.ShowDialog() == DialogResult.OK) {
				int length = tbScript.Lines[tbScript.Lines.Length - 1].Length;
				tbScript.Select(tbScript.TextLength - length, length);
				tbScript.SelectedText = ">savehistory " + d.FileName + Environment.NewLine;
				this.ExecuteCommandString();
			}
		}

		/// <summary>
		/// Handles the menu item and the "startrec" command alike, swapping which Start/Stop item
		/// is enabled on both context menus.
		/// </summary>
		public void StartRecording(object sender, EventArgs e)
		{
			this.recordingConsole = true;
			miConsoleRecStart.Enabled = false;
			miConsoleRecStop.Enabled = true;
			miHistoryRecStart.Enabled = false;
			miHistoryRecStop.Enabled = true;
		}

		public void StopRecording(object sender, EventArgs e)
		{
			this.recordingConsole = false;
			miConsoleRecStart.Enabled = true;
			miConsoleRecStop.Enabled = false;
			miHistoryRecStart.Enabled = true;
			miHistoryRecStop.Enabled = false;
		}

		/// <summary>
		/// On the Console tab, returns focus to the console for any key except Left, Right and Tab,
		/// which stay with the tab control.
		/// </summary>
		private void tcScript_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right &&
				e.KeyCode != Keys.Tab && this.tcScript.SelectedIndex == 0)
			{
				this.ActiveControl = tbScript;
			}
		}
		/// <summary>
		/// Opens the file for reading and closes it again only to prove it is readable. Any
		/// exception counts as failure. On success it remembers the lowercased name and enables the
		/// List and Run menu items.
		/// </summary>
		private bool LoadScriptFile(string fileName)
		{
			bool readAccess = false;


			try {
				FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				if (s.CanRead) readAccess = true;
				s.Close();
			} catch (Exception) {
				readAccess = false;
			}

			if (readAccess) {
				loadedScriptFile = fileName.ToLower();
				miScriptList.Enabled = true;
				miScriptRun.Enabled = true;
				tbScript.AppendText("Loaded " + loadedScriptFile);
				return true;
			}

			tbScript.AppendText("Error: Could not load " + fileName);
			return false;
		}

		/// <summary>
		/// Reads the whole file and appends it, after a line break, to the given box, which
		/// ScriptOutput sets to History. Error messages always go to the console, whatever box was
		/// targeted.
		/// </summary>
		private bool ListScriptFile(string fileName, RichTextBox tb)
		{
			bool readAccess = false;
			string contents = "";

			try {
				FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				StreamReader sr = new StreamReader(s);
				contents = sr.ReadToEnd();
				sr.Close();
				s.Close();
				
				readAccess = true;
			} catch (Exception) {
				readAccess = false;
			}

			if (readAccess) {
				tb.AppendText(Environment.NewLine + contents);
				return true;
			}

			tbScript.AppendText("Error: Unable to open " + fileName);
			return false;
		}

		/// <summary>
		/// Locks the console and marks the state Starting, then starts the controller's script
		/// delegate asynchronously and returns at once. Output arrives later through ScriptOutput.
		/// </summary>
		public void RunScriptFile(string fileName)
		{
			this.tbScript.ReadOnly = true;
			Directory.SetCurrentDirectory(Application.StartupPath);
			scriptState = ScriptExecutionState.Starting;
			scController.executeScriptFile.BeginInvoke(fileName,new ScriptOutputDelegate(this.ScriptOutput),null,null);
		}

		/// <summary>
		/// Handles the line above the empty last line; callers must have just appended a line
		/// break. The raw text, minus its first character (the prompt), goes into the controller's
		/// history before trimming.
		/// </summary>
		private void ExecuteCommandString()
		{
			// pointer is cleared only by "clear" so no line break is added to an emptied console;
			// single stays true for built-in commands, which get their next prompt here.
			bool pointer = true;
			bool single = true;
			// For Lines {">load a.pl", ""} the command is "load a.pl".
			string command = tbScript.Lines[tbScript.Lines.Length - 2].Substring(1);
			
			scController.addCommandString(command);
			command = command.Trim();
			string lowerCommand = command.ToLower();
			// Only the lowercased copy loses its trailing semicolon, so "RUN;" still matches
			// "run", while the original text keeps its case for the controller.
			if (lowerCommand.EndsWith(";"))
			{
				lowerCommand = lowerCommand.Remove(lowerCommand.Length - 1,1);
			}

			// Order matters. The exact words "list", "run", "save" and "savehistory" are tested
			// before their forms with an argument. Any word starting with "clear", except
			// "clearhistory", empties the console.
			if (lowerCommand.StartsWith("load ")) {
				this.LoadScriptFile(lowerCommand.Substring(5));
			} else if (lowerCommand.Equals("list")) {
				if (loadedScriptFile.Length > 0) {
					this.ListScriptFile(loadedScriptFile, tbScript);
				} else {
					tbScript.AppendText("Error: No File Loaded");
				}
			} else if (lowerCommand.StartsWith("list ")) {
				this.ListScriptFile(lowerCommand.Substring(5),tbScript);
			} else if (lowerCommand.Equals("run")) {
				if (loadedScriptFile.Length > 0) {
					this.RunScriptFile(loadedScriptFile);
				} else {
					tbScript.AppendText("Error: No File Loaded");
				}
			} else if (lowerCommand.StartsWith("run ")) {
				this.RunScriptFile(lowerCommand.Substring(4));
			} else if (lowerCommand.Equals("save")) {
				if (saveConsoleFile.Length > 0) {
					this.SaveText(saveConsoleFile, tbScript);
				} else {
					tbScript.AppendText("Error: No Save File Specified");
				}
			} else if (lowerCommand.StartsWith("save ")) {
				this.SaveText(lowerCommand.Substring(5), tbScript);
			} else if (lowerCommand.Equals("savehistory")) {
				if (saveHistoryFile.Length > 0) {
					this.SaveText(saveHistoryFile, tbHistory);
				} else {
					tbScript.AppendText("Error: No Save File Specified");
				}
			} else if (lowerCommand.StartsWith("savehistory ")) {
				this.SaveText(lowerCommand.Substring(12), tbHistory);
			} else if (lowerCommand.StartsWith("clear") && !lowerCommand.Equals("clearhistory")) {
				tbScript.Clear();
				pointer = false;
			} else if (lowerCommand.Equals("clearhistory")) {
				tbHistory.Clear();
			} else if (lowerCommand.Equals("startrec")) {
				this.StartRecording(null,null);
				tbScript.AppendText("Recording Mode is on");
			} else if (lowerCommand.Equals("stoprec")) {
				this.StopRecording(null,null);
				tbScript.AppendText("Recording Mode is Off");
			} else if (lowerCommand.Equals("exit") || lowerCommand.StartsWith("exit ")) {
				// ignore
			} else {
				// Commands passed through get a trailing semicolon, so "print 1" becomes "print
				// 1;". The prompt is left to ScriptOutput, which adds it when the work finishes.
				if (!command.EndsWith(";")) { command = command + ";"; }
				this.tbScript.ReadOnly = true;
				scriptState = ScriptExecutionState.Starting;
				scController.executeCommand.BeginInvoke(command,new ScriptOutputDelegate(this.ScriptOutput),null,null);
				single = false;
			}

			// If last character written is not a line break - add it.
			if (pointer && tbScript.Lines[tbScript.Lines.Length - 1].Length > 0) tbScript.AppendText(Environment.NewLine);
			if (single)
			{
				tbScript.AppendText(">");
			}
		}

		/// <summary>
		/// Acts only on the Console tab while it is not locked by running work, and pastes only the
		/// clipboard text before its first line break.
		/// </summary>
		public void PasteScriptText()
		{
			if (this.tcScript.SelectedIndex == 0 && tbScript.ReadOnly == false)
			{
				IDataObject data = Clipboard.GetDataObject();
				string pasteText = (string)data.GetData(System.Windows.Forms.DataFormats.Text);
				if (pasteText != null)
				{
					int i = pasteText.IndexOf((Environment.NewLine));
					if (i >= 0)
					{
						pasteText = pasteText.Substring(0,pasteText.IndexOf((Environment.NewLine)));
					}
					int iLine;
					int begLine = tbScript.SelectionStart;
					iLine = this.tbScript.GetLineFromCharIndex(begLine);
					// If the caret is on an earlier line, or before the prompt (offset 0), the
					// text is inserted at the end instead.
					if (iLine < this.tbScript.GetLineFromCharIndex(this.tbScript.Text.Length - 1) 
						|| (begLine - (tbScript.TextLength - tbScript.Lines[tbScript.Lines.Length - 1].Length)) == 0)
					{
						begLine = this.tbScript.Text.Length;
					}
					tbScript.SelectionStart = begLine;
					tbScript.SelectedText = pasteText;
				}
			}
		}

		/// <summary>
		/// True only while the console box has focus; assignments are ignored.
		/// </summary>
		public bool CanPaste
		{
			get { 
				if (this.ActiveControl == tbScript)
					return true;
				else
					return false;
				}
			set {}
		}
	
		public void CopyScriptText()
		{
			if (tbScript.SelectionLength > 0)
			{
				tbScript.Copy();
			}
		}

		/// <summary>
		/// Creates or overwrites the file with the box's selected text, or with all of its text
		/// when nothing is selected. On success, it records the name as that box's default for
		/// later Save commands. The result is reported in the console either way.
		/// </summary>
		private bool SaveText(string fileName, RichTextBox tb)
		{
			bool writeAccess = false;

			try {
				FileStream f = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				StreamWriter s = new StreamWriter(f);
				if (tb.SelectedText == "") {
					s.Write(tb.Text);
				} else {
					s.Write(tb.SelectedText);
				}
				s.Close();
				f.Close();
				writeAccess = true;
				if (tb == tbScript) {
					saveConsoleFile = fileName;
				} else if (tb == tbHistory) {
					saveHistoryFile = fileName;
				}
			} catch (Exception) {
				writeAccess = false;
			}
			if (writeAccess) {
				tbScript.AppendText("Saved to " + fileName);
			} else {
				tbScript.AppendText("Error: Could not save to " + fileName);
			}
			return writeAccess;
		}

		#region IHDTForm Members

		/// <summary>
		/// Save is always reported disabled and Save As enabled; the save methods choose console or
		/// history by the selected tab index (0 or 1).
		/// </summary>
		public bool SaveEnabled()
		{
			return false;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveFormAs()
		{
			if (this.tcScript.SelectedIndex == 0)
				this.miConsoleSaveAs_Click(null,null);
			else if (this.tcScript.SelectedIndex == 1)
				this.miHistorySaveAs_Click(null,null);
		}

		public void SaveForm()
		{
			if (this.tcScript.SelectedIndex == 0)
				this.miConsoleSave_Click(null,null);
			else if (this.tcScript.SelectedIndex == 1)
				this.miHistorySave_Click(null,null);
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return null;
		}

		#endregion

		/// <summary>
		/// Acts only when a worker thread has been captured, the state is Working and the user
		/// confirms with OK. After the abort, a later callback that sees Canceled drops its output
		/// and resets to Idle.
		/// </summary>
		private void miScriptStop_Click(object sender, System.EventArgs e)
		{
			if (scriptThread != null && scriptState == ScriptExecutionState.Working 
				&& System.Windows.Forms.MessageBox.Show("Target is running command/script. Stopping the target before " +
				"waiting for it to finish could leave the application in an undesirable state. If you must Stop it, then be sure to restart the application.", "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK) {
				scriptThread.Abort();
				scriptState = ScriptExecutionState.Canceled;
				scriptThread = null;
				this.tbScript.ReadOnly = false;
				tbScript.AppendText("\n>");
			}
		}

		/// <summary>
		/// Called by the controller from a worker thread. Off the UI thread, it records the calling
		/// thread as sender and re-enters through a blocking Invoke, so the worker waits until the
		/// UI has handled each piece of output.
		/// </summary>
		public void ScriptOutput(System.Object sender, ScriptOutputArgs e)
		{
			if (tbScript.InvokeRequired)
			{
				ScriptOutputDelegate d = new ScriptOutputDelegate(this.ScriptOutput);
				Thread.Sleep(0);
				sender = Thread.CurrentThread;
				this.Invoke(d, new object[] { sender, e });
			}
			else
			{
				if (e.done || e.error || scriptState == ScriptExecutionState.Canceled)
				{
					// Output from a canceled run is dropped; an error shows its output in the
					// console. A success adds to History only while recording: the full script
					// listing for a script file, otherwise the command text.
					if (scriptState != ScriptExecutionState.Canceled)
					{
						if (!e.error)
						{
							if (recordingConsole)
							{
								if (e.scriptFile.Length > 0)
								{
									tbHistory.AppendText(Environment.NewLine);
									ListScriptFile(e.scriptFile, tbHistory);
								}
								else if (e.command.Length > 0)
								{
									tbHistory.AppendText(e.command);
								}
							}
						}
						else
						{
							tbScript.AppendText(e.output);
						}
					}
					e.done = true;
					scriptState = ScriptExecutionState.Idle;
					scriptThread = null;
					this.tbScript.ReadOnly = false;
					tbScript.AppendText("\n>");
				}
				else if (scriptState == ScriptExecutionState.Starting)
				{
					// The first callback of a run only captures the worker thread; its output is
					// not shown.
					scriptThread = sender as Thread;
					scriptState = ScriptExecutionState.Working;
				}
				else if (scriptState == ScriptExecutionState.Working)
				{
					tbScript.AppendText(e.output);
				} 
				else
				{
					System.Console.WriteLine("ERROR: SHOULD NEVER HAPPEN");
				}
			}
		}		
		#region IHDTSaveable Members

		/// <summary>
		/// True while part of the console is selected; assignments are ignored.
		/// </summary>
		public bool CanCopy
		{
			get { return (tbScript.SelectionLength > 0);	} 
			set {}
		}

		public void LoadFormData()
		{
			return;
		}

		/// <summary>
		/// Reachable only through the IHDTForm interface; each read wraps this form in a new
		/// FrmScriptData, and assignments are ignored.
		/// </summary>
		LANLETRA.HDT.HDTLib.FormDataObject LANLETRA.HDT.HDTLib.IHDTForm.FormData
		{
			get {
				FrmScriptData myFormData = new FrmScriptData(this);
				return myFormData;
			}
			set {}
		}

		#endregion
	}
}
