/*
 * Loads cache diagnostic binaries from a folder into the selected node and core, then runs the
 * target and services its requests through a console. buLoad_Click parses every file into
 * CacheDiagnostic objects, hands them to the controller, programs setup registers and writes the
 * eight grid arguments into general registers. buExecute_Click and ResumeTargetExecution resume
 * all CPUs and show a modal TimerDialog that a 1 ms timer closes once a break is seen. On each
 * break jtagLib_DBReadyAssertedAll checks ecx for a marker and dispatches on eax to finish,
 * request input, print output, download a file or simply resume. Typed input is collected from
 * inputStart to the end of tbConsole and copied into target memory when Enter is pressed.
 */
namespace LANLETRA.HDT.Features.CacheDiagnosticLoader {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

    using LANLETRA.HDT.HDTLib;
    using LANLETRA.HDT.Functions;
    using LANLETRA.HDT.Functions.JTAG;
    using LANLETRA.HDT.Functions.PCB;
    using LANLETRA.HDT.Functions.Registers;
    using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;

	/// <summary>
	/// Form hosting the loader UI; it keeps the run state in fields shared by the button handlers,
	/// the JTAG break callback and the console key handlers.
	/// </summary>
	public class CacheDiagnosticLoaderForm : System.Windows.Forms.Form, IHDTForm {
        private System.Windows.Forms.TextBox tbDiagPath;
        private System.Windows.Forms.Button buDiag;
        private System.Windows.Forms.RichTextBox tbConsole;
        private Syncfusion.Windows.Forms.Grid.GridControl GridArgs;
        private System.Windows.Forms.Label label2;
        private HDTFeatureController hdtFeatureController1;
        private CacheDiagnosticLoaderController m_Controller;
        /// <summary>
        /// True from a Run click until completion, an invalid return code or BreakIntoHDT; break
        /// callbacks are ignored while it is false.
        /// </summary>
        private bool m_DiagRunning = false;
        private string featureName;
        private System.Windows.Forms.Button buLoad;
        private Syncfusion.Windows.Forms.Grid.GridControl gridControl1;
        private System.Windows.Forms.Button buRun;
        /// <summary>
        /// Set by every load and cleared by the first resume, so only resumes after the first one
        /// bump the counter register in ResumeTargetExecution.
        /// </summary>
        private bool m_firstRun = true;
        /// <summary>
        /// Replaced on every resume; the previous dialog is closed first so only the newest one is
        /// shown.
        /// </summary>
        private TimerDialog m_timerDlg;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem miListHeader;
        /// <summary>
        /// Offset in tbConsole where the target's requested input begins, recorded by the
        /// input-request case and read by tbConsole_KeyPress on Enter.
        /// </summary>
        private int inputStart = 0;
        /// <summary>
        /// Target address and byte limit for requested input, taken from esi and edx at the break
        /// and used when Enter is pressed.
        /// </summary>
        private ulong startAddress = 0;
        private ulong numBytes = 0;
        
        // Required designer variable.
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;

        /// <summary>
        /// Builds the argument grid in code and embeds it as a drop-down inside gridControl1,
        /// selects node and core from the feature's property page, and wires the timer and the
        /// static JTAG break event.
        /// </summary>
        public CacheDiagnosticLoaderForm(string featureName, CacheDiagnosticLoaderController c) {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.featureName = featureName;
            m_Controller = c;
            buRun.Enabled = false;
            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
            hdtFeatureController1.SetNodeCore(HDTProperties.PropertyPage.GetNode(this.featureName, "Open with Node"),
                HDTProperties.PropertyPage.GetCore(this.featureName, "Open with Core"));
            // The event is static, so it keeps this form reachable until Dispose removes the
            // handler.
            JTagOperation.OnDBReadyAssertedAll += jtagLib_DBReadyAssertedAll;
            // Row 0 is the header row and rows 1 to 8 hold the arguments in column 1; buLoad_Click
            // reads exactly these eight cells.
            GridArgs = new Syncfusion.Windows.Forms.Grid.GridControl();
            GridArgs.RowCount = 8;
            GridArgs.ColCount = 1;
            GridArgs.ThemesEnabled = false;
            GridArgs.CausesValidation = false;
            GridArgs.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
            GridArgs.CellDoubleClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(GridArgs_CellDoubleClick);
            GridArgs[0, 1].Text = "Value";
            for (int i = 1; i <= 8; i++) {
                GridArgs[i, 0].Text = "Arg " + i;
                GridArgs[i, 1].CellType = "MaskEdit";
                // Sixteen mask characters hold up to 16 hex digits, one 64-bit value, which
                // buLoad_Click parses with base 16.
                GridArgs[i, 1].MaskEdit.Mask = "XXXXXXXXXXXXXXXX";
                GridArgs[i, 1].Text = "0000000000000000";
                GridArgs[i, 1].Font.Facename = "Courier New";
                GridArgs[i, 1].Font.Size = 9;
            }
            // The drop-down cell model shows GridArgs as the popup of cell (1,1) in gridControl1,
            // the only cell in that one-row, one-column grid.
            DropDownGridCellModel dGrid = new DropDownGridCellModel(gridControl1.Model);
            dGrid.EmbeddedGrid = GridArgs;
            gridControl1.CellModels.Add("GridADropCell", dGrid);
            gridControl1.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.ThinFrame;
            gridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SetCurrent;
            GridArgs.Width = GridArgs.ColWidths[0] + GridArgs.ColWidths[1];
            gridControl1[1, 1].Text = "Diagnostic Arguments";
            gridControl1[1, 1].CellType = "GridADropCell";
            FormUtilities.ResizeAllColumns(GridArgs, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
            gridControl1.CurrentCellShowingDropDown += new Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventHandler(gridControl1_CurrentCellShowingDropDown);
            gridControl1.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(gridControl1_CurrentCellCloseDropDown);
            GridArgs.CurrentCellChanged += new System.EventHandler(GridArgs_CurrentCellChanged);
            hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            timer.Tick += new EventHandler(TimerEventProcessor2);
            // A 1 ms interval makes the tick run as often as the UI message loop allows while the
            // target runs.
            timer.Interval = 1;
            // An initial dialog exists so the first ResumeTargetExecution can call Close on it
            // before creating a new one.
            m_timerDlg = new TimerDialog(this);
            tbConsole.Text = Environment.NewLine;
            this.tbConsole.ReadOnly = true;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Removing the static handler here stops breaks after disposal from reaching a
			// disposed form.
			if(disposing) {
				JTagOperation.OnDBReadyAssertedAll -= jtagLib_DBReadyAssertedAll;
			}
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CacheDiagnosticLoaderForm));
            this.tbDiagPath = new System.Windows.Forms.TextBox();
            this.tbConsole = new System.Windows.Forms.RichTextBox();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.miListHeader = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.buLoad = new System.Windows.Forms.Button();
            this.buDiag = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.buRun = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // tbDiagPath
            // 
            this.tbDiagPath.Location = new System.Drawing.Point(96, 8);
            this.tbDiagPath.Name = "tbDiagPath";
            this.tbDiagPath.Size = new System.Drawing.Size(248, 20);
            this.tbDiagPath.TabIndex = 11;
            this.tbDiagPath.Text = "";
            // 
            // tbConsole
            // 
            this.tbConsole.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.tbConsole.ContextMenu = this.contextMenu1;
            this.tbConsole.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tbConsole.Location = new System.Drawing.Point(8, 56);
            this.tbConsole.Name = "tbConsole";
            this.tbConsole.ReadOnly = true;
            this.tbConsole.Size = new System.Drawing.Size(552, 312);
            this.tbConsole.TabIndex = 10;
            this.tbConsole.Text = "";
            this.tbConsole.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbConsole_KeyDown);
            this.tbConsole.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbConsole_KeyPress);
            this.tbConsole.SelectionChanged += new System.EventHandler(this.tbConsole_SelectionChanged);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miListHeader,
            this.menuItem1,
            this.menuItem2});
            // 
            // miListHeader
            // 
            this.miListHeader.Index = 0;
            this.miListHeader.Text = "List Header On Load";
            this.miListHeader.Click += new System.EventHandler(this.miListHeader_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "Copy";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "Select All";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // buLoad
            // 
            this.buLoad.Location = new System.Drawing.Point(432, 8);
            this.buLoad.Name = "buLoad";
            this.buLoad.Size = new System.Drawing.Size(128, 20);
            this.buLoad.TabIndex = 13;
            this.buLoad.Text = "Load Diagnostic";
            this.buLoad.Click += new System.EventHandler(this.buLoad_Click);
            // 
            // buDiag
            // 
            this.buDiag.Location = new System.Drawing.Point(352, 8);
            this.buDiag.Name = "buDiag";
            this.buDiag.Size = new System.Drawing.Size(72, 20);
            this.buDiag.TabIndex = 12;
            this.buDiag.Text = "Browse...";
            this.buDiag.Click += new System.EventHandler(this.buDiag_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 23);
            this.label2.TabIndex = 17;
            this.label2.Text = "Diagnostic Path:";
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = false;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 377);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            this.hdtFeatureController1.Size = new System.Drawing.Size(568, 21);
            this.hdtFeatureController1.TabIndex = 18;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = false;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = false;
            // 
            // gridControl1
            // 
            this.gridControl1.ColCount = 1;
            this.gridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridControl1.ColWidths")));
            this.gridControl1.Location = new System.Drawing.Point(8, 32);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Properties.ColHeaders = false;
            this.gridControl1.Properties.RowHeaders = false;
            this.gridControl1.RowCount = 1;
            this.gridControl1.Size = new System.Drawing.Size(152, 16);
            this.gridControl1.TabIndex = 19;
            this.gridControl1.Text = "gridControl1";
            // 
            // buRun
            // 
            this.buRun.Location = new System.Drawing.Point(432, 32);
            this.buRun.Name = "buRun";
            this.buRun.Size = new System.Drawing.Size(128, 20);
            this.buRun.TabIndex = 20;
            this.buRun.Text = "Run Diagnostic";
            this.buRun.Click += new System.EventHandler(this.buExecute_Click);
            // 
            // CacheDiagnosticLoaderForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(568, 398);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.buRun);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.hdtFeatureController1);
            this.Controls.Add(this.tbDiagPath);
            this.Controls.Add(this.tbConsole);
            this.Controls.Add(this.buLoad);
            this.Controls.Add(this.buDiag);
            this.Controls.Add(this.label2);
            this.Name = "CacheDiagnosticLoaderForm";
            this.Text = "CacheDiagnosticLoaderForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Picks a folder rather than a file, because buLoad_Click loads every file in the chosen
        /// folder.
        /// </summary>
        private void buDiag_Click(object sender, System.EventArgs e) {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            if (folderDlg.ShowDialog() == DialogResult.OK) {
                tbDiagPath.Text = folderDlg.SelectedPath;
            }
        }

        /// <summary>
        /// The flag is set before resuming so that the break callback acts on the next break
        /// instead of ignoring it.
        /// </summary>
        private void buExecute_Click(object sender, System.EventArgs e) {
            m_DiagRunning = true;
            ResumeTargetExecution();
        }

        /// <summary>
        /// Programs three registers of the selected node and core by register ID before arguments
        /// are written. The second one is read first so that only its HDT_DBG field changes and its
        /// other fields keep the target's values; the first and third are overwritten as a whole.
        /// </summary>
        private void DiagnosticRegisterSetup() {
            Register er = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("20000000000");
            er.Value = 0x10;
            er.WriteReadTarget();
            Register hver = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("300C001100A");
            hver.ReadTarget();
            hver.SetFieldValue("HDT_DBG", 0x01);
            hver.WriteReadTarget();
            Register er2 = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("300000002FF");
            er2.Value = 0x806;
            er2.WriteReadTarget();
        }

        /// <summary>
        /// Parameters run from edi down to eax, so buLoad_Click's Arg 1 lands in edi and Arg 8 in
        /// eax; for example Arg 1 of 0000000000000010 puts 0x10 into edi. All eight values are set
        /// first, then each is written and read back.
        /// </summary>
        private void SetDiagnosticArguments(UInt64 edi, UInt64 esi, UInt64 ebp, UInt64 esp, UInt64 ebx, UInt64 edx, UInt64 ecx, UInt64 eax) {
            Register eax_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000000");
            Register ebx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000003");
            Register ecx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000001");
            Register edx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000002");
            Register esp_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000004");
            Register ebp_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000005");
            Register esi_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000006");
            Register edi_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000007");
            eax_r.Value = eax;
            ebx_r.Value = ebx;
            ecx_r.Value = ecx;
            edx_r.Value = edx;
            esp_r.Value = esp;
            ebp_r.Value = ebp;
            esi_r.Value = esi;
            edi_r.Value = edi;
            eax_r.WriteReadTarget();
            ebx_r.WriteReadTarget();
            ecx_r.WriteReadTarget();
            edx_r.WriteReadTarget();
            esp_r.WriteReadTarget();
            ebp_r.WriteReadTarget();
            esi_r.WriteReadTarget();
            edi_r.WriteReadTarget();
        }

        /// <summary>
        /// Appends one header block per parsed file; CRC and Type print as eight lowercase hex
        /// digits and the indented lines break Type down into its fields.
        /// </summary>
        private void PrintDiagInfo(string filename, CacheDiagnostic cd) {
            tbConsole.Text += "=-=-=-=-=-=-=-=-=-=-=-=-=-" + Environment.NewLine;
            tbConsole.Text += "File Name: " + filename + Environment.NewLine;
            tbConsole.Text += "tag: " + cd.FileTag + Environment.NewLine;
            tbConsole.Text += "size: " + cd.FileSize + Environment.NewLine;
            tbConsole.Text += "crce: " + cd.CRC.ToString("x8") + Environment.NewLine;
            tbConsole.Text += "min cache size: " + cd.MinCacheSize + Environment.NewLine;
            tbConsole.Text += "version: " + cd.Version + Environment.NewLine;
            tbConsole.Text += "type: " + cd.Type.ToString("x8") + Environment.NewLine;
            tbConsole.Text += "   |- isb: " + cd.ISB + Environment.NewLine;
            tbConsole.Text += "   |- bfb: " + cd.BFB + Environment.NewLine;
            tbConsole.Text += "   |- idb: " + cd.IDB + Environment.NewLine;
            tbConsole.Text += "   |- w: " + cd.W + Environment.NewLine;
            tbConsole.Text += "   |- smc: " + cd.SMC + Environment.NewLine;
            tbConsole.Text += "   |- wb: " + cd.WB + Environment.NewLine;
            tbConsole.Text += "   |- IxD: " + cd.IxD + Environment.NewLine;
            tbConsole.Text += "   |- d " + cd.D + Environment.NewLine;
            tbConsole.Text += "   |- s " + cd.S + Environment.NewLine;
            tbConsole.Text += "   |- scsb " + cd.SCSB + Environment.NewLine;
            tbConsole.Text += "   |- sipb " + cd.SIPB + Environment.NewLine;
            tbConsole.Text += "Overlay ID: " + cd.OverlayID + Environment.NewLine;
            tbConsole.Text += "Start Addr: " + cd.StartAddr + Environment.NewLine;
            tbConsole.Text += "=-=-=-=-=-=-=-=-=-=-=-=-=-" + Environment.NewLine;
            // Focusing, putting the caret at the end and scrolling keeps the newest appended text
            // visible; the same three steps follow other console writes.
            tbConsole.Select();
            tbConsole.Select(tbConsole.Text.Length, 0);
            tbConsole.ScrollToCaret();
        }

        /// <summary>
        /// Resumes every CPU and blocks in a modal TimerDialog until a tick sees all cores break or
        /// the user closes it. On every resume except the first since a load, the register with ID
        /// 10000000009 is read, incremented by one and written back before the target runs.
        /// </summary>
        private void ResumeTargetExecution() {
            if (!m_firstRun) {
                Register dbg = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000009");
                dbg.ReadTarget();
                dbg.Value = dbg.Value + 1;
                dbg.WriteReadTarget();
            }
            m_firstRun = false;
            // Resumes all CPUs, not only the node and core chosen in the controller strip.
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
            // The timer starts before the modal dialog opens, because ShowDialog blocks and only
            // the tick can close the dialog when a break arrives.
            timer.Start();
            m_timerDlg.Close();
            // Lets the closed dialog's messages be handled before the new dialog is shown.
            Application.DoEvents();
            m_timerDlg = new TimerDialog(this);
            m_timerDlg.ShowDialog();
        }

        //=========================================================
        // Event Handlers
        //=========================================================

        //
        // Callback for jtag lib.  It will get called upon the break.
        //
        private void jtagLib_DBReadyAssertedAll(DBReadyState state) {
            // Breaks outside a diagnostic run, such as those from BreakIntoHDT, fall through
            // untouched.
            if (m_DiagRunning) {
                timer.Stop();
                // The ready state is checked on node 0 core 0, while the registers below are read
                // from the selected node and core.
                if (Platform.Current[0, 0].DBReadyState) {
                    Register eax_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000000");
                    Register ebx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000003");
                    Register ecx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000001");
                    Register edx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000002");
                    Register esi_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000006");
                    eax_r.ReadTarget();
                    ebx_r.ReadTarget();
                    ecx_r.ReadTarget();
                    edx_r.ReadTarget();
                    esi_r.ReadTarget();
                    // Any other ecx value ends the run and prints ecx as an error; the target is
                    // not resumed on that path.
                    if (ecx_r.Value == 0x646E45) {
                        switch (eax_r.Value) {
                            // Completion: prints ebx as the return value and clears the running
                            // flag, so the next Run click resumes again and, since m_firstRun is
                            // now false, bumps the counter first.
                            case 0x20000:
                                tbConsole.Text += "Return Value: " + ebx_r.StrValue + Environment.NewLine;
                                tbConsole.Text += "Diagnostic Complete." + Environment.NewLine + Environment.NewLine;
                                buRun.Text = "Continue Diagnostic";
                                m_DiagRunning = false;
                                break;
                            // Input request: unlocks the console and records the buffer address
                            // from esi and limit from edx. The target is not resumed here and
                            // stays halted until Enter in tbConsole_KeyPress.
                            case 0x80000:
                                tbConsole.ReadOnly = false;
                                inputStart = tbConsole.Text.Length;
                                startAddress = esi_r.Value;
                                numBytes = edx_r.Value;
                                break;
                            // Output: the controller reads edx bytes from the esi address on the
                            // target and returns text, which is shown only when ebx is zero; the
                            // target resumes either way.
                            case 0x1FFFF:
                                string outputBuffer = m_Controller.WriteBytesFromAddress(esi_r.Value, edx_r.Value, hdtFeatureController1.GetSelectedNode(),
                                    hdtFeatureController1.GetSelectedCore());
                                if (ebx_r.Value == 0) {
                                    tbConsole.Text += outputBuffer;
                                    tbConsole.Select();
                                    tbConsole.Select(tbConsole.Text.Length, 0);
                                    tbConsole.ScrollToCaret();
                                }
                                Application.DoEvents();
                                ResumeTargetExecution();
                                break;
                            case 0x340000:
                                // ebx is cast to int and passed to the controller together with
                                // the selected node and core.
                                m_Controller.FileDownload((int)ebx_r.Value, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
                                ResumeTargetExecution();
                                break;
                            // Unrecognised request codes are passed over and the target is
                            // resumed.
                            default:
                                Application.DoEvents();
                                ResumeTargetExecution();
                                break;
                        }
                    }
                    else {
                        m_DiagRunning = false;
                        tbConsole.Text += "Error: Invalid Return Code(0x" + ecx_r.StrValue + ")";
                        tbConsole.Text += Environment.NewLine;
                        tbConsole.Text += Environment.NewLine;
                    }
                }
            }
        }

        /// <summary>
        /// The getter builds a new object from the feature name and form name on every call; the
        /// setter ignores the value it is given.
        /// </summary>
        public FormDataObject FormData { // FormData property getter
            get {
                FormDataObject fdo = new FormDataObject(featureName, this.Name);
                return fdo;
            }
            set { 
                return;
            }
        }

        private void gridControl1_CurrentCellShowingDropDown(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventArgs e) {
            // Sizes the popup to the embedded grid's columns 0 to 1 and rows 0 to 8, plus 20
            // pixels each way.
            e.Size = new Size(GridArgs.ColWidths.GetTotal(0, 1) + 20, GridArgs.RowHeights.GetTotal(0, 8) + 20);
        }

        /// <summary>
        /// Needs an existing folder; it parses each file, loads what parsed, then sets up registers
        /// and arguments and enables Run.
        /// </summary>
        private void buLoad_Click(object sender, System.EventArgs e) {
            if (tbDiagPath.Text.Length == 0 || !System.IO.Directory.Exists(tbDiagPath.Text)) {
                MessageBox.Show("A vaild folder must be selected before Diagnostic can be loaded.");
                return;
            }
            // Only files directly in the folder are read, not those in subfolders.
            string[] filesInFolder = System.IO.Directory.GetFiles(tbDiagPath.Text);
            System.Collections.ArrayList diagList = new ArrayList();
            foreach (string binaryName in filesInFolder) {
                try {
                    // Each file is read whole into memory before parsing.
                    System.IO.FileStream fStream = new System.IO.FileStream(binaryName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    Byte[] file = new Byte[fStream.Length];
                    fStream.Read(file, 0, (int)fStream.Length);
                    fStream.Close();
                    // A null result leaves the file out of the list without any console message.
                    CacheDiagnostic cd = CacheDiagnostic.BuildCacheDiagnostic(file);
                    if (cd != null) {
                        diagList.Add(cd);
                        if (miListHeader.Checked) {
                            PrintDiagInfo(binaryName, cd);
                        }
                    }
                }
                catch (Exception ex) {
                    // A DiagException is reported with the file name and its code, any other
                    // exception by its message only; the loop then goes on to the next file.
                    DiagException de = ex as DiagException;
                    if (de != null) {
                        tbConsole.Text = tbConsole.Text + "Error in file: " + binaryName + " (" + de.ExceptionCode.ToString() + ")" + Environment.NewLine;
                    }
                    else {
                        tbConsole.Text = tbConsole.Text + ex.Message + Environment.NewLine;
                    }
                }
            }
            // The list is handed over even when it is empty, and register setup still follows.
            m_Controller.LoadCacheDiagnostic(diagList, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
            DiagnosticRegisterSetup();
            // Each argument cell is parsed as hex, so 000000000000FFFF becomes 65535.
            UInt64 arg0 = Convert.ToUInt64(GridArgs[1, 1].Text, 16);
            UInt64 arg1 = Convert.ToUInt64(GridArgs[2, 1].Text, 16);
            UInt64 arg2 = Convert.ToUInt64(GridArgs[3, 1].Text, 16);
            UInt64 arg3 = Convert.ToUInt64(GridArgs[4, 1].Text, 16);
            UInt64 arg4 = Convert.ToUInt64(GridArgs[5, 1].Text, 16);
            UInt64 arg5 = Convert.ToUInt64(GridArgs[6, 1].Text, 16);
            UInt64 arg6 = Convert.ToUInt64(GridArgs[7, 1].Text, 16);
            UInt64 arg7 = Convert.ToUInt64(GridArgs[8, 1].Text, 16);
            SetDiagnosticArguments(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7);
            tbConsole.Text += "Diagnostic Loaded: " + Environment.NewLine + "(" + tbDiagPath.Text + ")" + Environment.NewLine;
            tbConsole.Text += "Arguments: " + GridArgs[1, 1].Text + ", " + GridArgs[2, 1].Text + ", " + GridArgs[3, 1].Text + ", " +
                GridArgs[4, 1].Text + ", " + GridArgs[5, 1].Text + ", " + GridArgs[6, 1].Text + ", " + GridArgs[7, 1].Text + ", " +
                GridArgs[8, 1].Text + Environment.NewLine;
            tbConsole.Select();
            tbConsole.Select(tbConsole.Text.Length, 0);
            tbConsole.ScrollToCaret();
            // Loading resets the run state, so the first Run after any load resumes without
            // bumping the counter.
            buRun.Text = "Run Diagnostic";
            m_firstRun = true;
            buRun.Enabled = true;
        }

        /// <summary>
        /// An emptied mask cell is set to "0" when the current cell changes, so the hex parse in
        /// buLoad_Click gets at least one digit.
        /// </summary>
        private void GridArgs_CurrentCellChanged(object sender, System.EventArgs e) {
            Syncfusion.Windows.Forms.Grid.GridCurrentCell currentCell = GridArgs.CurrentCell;
            Syncfusion.Windows.Forms.Grid.GridMaskEditCellRenderer maskCell = currentCell.Renderer as Syncfusion.Windows.Forms.Grid.GridMaskEditCellRenderer;
            if (maskCell.ControlText.Length == 0) {
                maskCell.ControlText = "0";
            }
        }

        /// <summary>
        /// Double-clicking an argument cell starts editing it, because the grid's own cell
        /// activation is turned off in the constructor.
        /// </summary>
        private void GridArgs_CellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e) {
            GridArgs.CurrentCell.BeginEdit(true);
        }

        /// <summary>
        /// Ending the edit when the popup closes commits the typed value into the cell's Text,
        /// which buLoad_Click reads.
        /// </summary>
        private void gridControl1_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e) {
            GridArgs.CurrentCell.EndEdit();
        }

        /// <summary>
        /// Clearing the flag first makes the break this call causes be ignored by
        /// jtagLib_DBReadyAssertedAll; every core is then sent into debug mode.
        /// </summary>
        public void BreakIntoHDT() {
            m_DiagRunning = false;
            JTagOperation.EnterHDTDebugModeAll();
        }

        /// <summary>
        /// Runs on every tick: refreshes the elapsed time, stops itself once the dialog is hidden,
        /// and closes the dialog once all cores report a break, which returns ShowDialog in
        /// ResumeTargetExecution.
        /// </summary>
        private void TimerEventProcessor2(Object myObject, EventArgs myEventArgs) {
            m_timerDlg.UpdateTime();
            if (!m_timerDlg.Visible) {
                timer.Stop();
            }
            if (JTagOperation.IsDBReadyAssertedAll()) {
                m_timerDlg.Close();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Toggles whether buLoad_Click prints each file's header block.
        /// </summary>
        private void miListHeader_Click(object sender, System.EventArgs e) {
            miListHeader.Checked = !miListHeader.Checked;
        }

        /// <summary>
        /// Only acts while input is enabled; it keeps the caret on the console's last line, which
        /// is treated as the editable line regardless of inputStart.
        /// </summary>
        private void tbConsole_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (!tbConsole.ReadOnly) {
                int textLength = tbConsole.Text.Length;
                int curLines = tbConsole.Lines.Length;
                int curLengthOfCurLine = tbConsole.Lines[curLines - 1].Length;
                // The caret moves to the end first, so the checks below see where a key lands
                // after that move.
                tbConsole.Select(tbConsole.Text.Length, 0);
                // Enter is left to tbConsole_KeyPress, which collects the input.
                if (e.KeyCode == System.Windows.Forms.Keys.Enter) {
                    tbConsole.Select(textLength, 0);
                    return;
                }
                if (e.KeyCode == System.Windows.Forms.Keys.ControlKey) {
                    return;
                }
                // Home goes to one character after the start of the last line; with 50 characters
                // in all and a 10-character last line, the caret goes to 41.
                if (e.KeyCode == System.Windows.Forms.Keys.Home) {
                    tbConsole.Select(textLength - curLengthOfCurLine + 1, 0);
                    e.Handled = true;
                    return;
                }
                int currentLine;
                int selectionStart = tbConsole.SelectionStart;
                currentLine = tbConsole.GetLineFromCharIndex(selectionStart);
                // A caret above the last line is moved to the end and the key still goes through.
                if (currentLine < curLines - 1) {
                    tbConsole.Select(textLength, 0);
                    return;
                }
                // Left and Backspace are swallowed when the caret is at or before the start of the
                // last line, so earlier text cannot be erased.
                if ((e.KeyCode == System.Windows.Forms.Keys.Left) || (e.KeyCode == System.Windows.Forms.Keys.Back)) {
                    if ((selectionStart - (textLength - curLengthOfCurLine)) <= 0) {
                        e.Handled = true;
                        return;
                    }
                }
                else { // We're typing; make sure we can always type
                    if ((selectionStart - (textLength - curLengthOfCurLine)) == 0) {
                        tbConsole.Select(textLength, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the caret to the end on every key; on Enter during an input request it sends the
        /// typed text to the target and resumes.
        /// </summary>
        private void tbConsole_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            tbConsole.Select(tbConsole.Text.Length, 0);
            if ((!tbConsole.ReadOnly) && (e.KeyChar == '\r')) {
                // Mono's RichTextBox raises KeyPress before it inserts the line break; add it here.
                if (!tbConsole.Text.Substring(inputStart).EndsWith("\n")) { tbConsole.AppendText(Environment.NewLine); e.Handled = true; }
                // Selects everything from the recorded input start to the end to pick up what the
                // user typed since the request.
                tbConsole.Select(inputStart, tbConsole.Text.Length);
                string input = tbConsole.SelectedText;
                tbConsole.Select(tbConsole.Text.Length, 0);
                // Drops the final character, the line break from Enter; typed abc followed by the
                // break becomes abc.
                if (input.Length > 0) {
                    input = input.Remove(input.Length - 1, 1);
                }
                // The controller buffers the text, then copies at most numBytes of it to
                // startAddress and returns the count it copied.
                m_Controller.LoadInputByteBuffer(input);
                UInt64 numBytesCopied = m_Controller.ReadBytesFromAddress(startAddress, numBytes, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
                Register edx_r = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000002");
                // The copied count goes back to the target in edx before execution resumes.
                edx_r.Value = numBytesCopied;
                edx_r.WriteReadTarget();
                // The console is locked again before resuming, so keys are ignored until the next
                // input request.
                tbConsole.ReadOnly = true;
                ResumeTargetExecution();
            }
        }

        /// <summary>
        /// Copies the console's current selection.
        /// </summary>
        private void menuItem1_Click(object sender, System.EventArgs e) {
            tbConsole.Copy();
        }

        private void menuItem2_Click(object sender, System.EventArgs e) {
            // Mono selects nothing when the caret is past the console's last line break (where each
            // load and output leaves it); moving it to the start first lets SelectAll select the text.
            tbConsole.Select(0, 0);
            tbConsole.SelectAll();
        }

        private void tbConsole_SelectionChanged(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// Mnemonic keys are tried before the default dialog-character handling.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode) {
            if (ProcessMnemonic(charCode)) {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }
	}
}
