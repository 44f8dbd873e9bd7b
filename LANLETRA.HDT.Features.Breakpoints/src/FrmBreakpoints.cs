/*
 * Defines a Windows Forms window for viewing and editing one processor core's hardware and
 * software breakpoints. The window binds grid cells to HDTGridObject values supplied by
 * BreakpointsFeatureController. When the user picks a node and core,
 * nodeCoreController_SelectedNodeCoreChanged fills the hardware, advanced, conditional, settings
 * and software grids from the controller and hooks each value's OnDataChanged, so any edit enables
 * "write changes". Read and write buttons call into the controller for the chosen node and core.
 * Events from the core's software breakpoint list and from JTAG single-step, DBReady and
 * reset-vector notifications trigger rebuilds, re-reads or rewrites. The form unsubscribes from
 * these events in FrmBreakpoints_Closed.
 */
namespace LANLETRA.HDT.Features.Breakpoints {
	using System;
	using System.IO;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Windows.Forms;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;

	using Syncfusion.Windows.Forms;
	using Syncfusion.Windows.Forms.Grid;

	using LANLETRA.HDT;
	using LANLETRA.HDT.HDTLib;
	using LANLETRA.HDT.Functions;
	using LANLETRA.HDT.Functions.PCB;
	using LANLETRA.HDT.Functions.HDTProperties;
	using LANLETRA.HDT.Functions.JTAG;
	using LANLETRA.HDT.Functions.Registers;
	using LANLETRA.HDT.Functions.Breakpoints;

	/// <summary>
	/// Window that binds the breakpoint controller's grid objects to Syncfusion grids, and saves
	/// and loads that data through the IHDTSaveable and ISaveToPerl members.
	/// </summary>
	public class FrmBreakpoints : Form, IHDTForm, IHDTSaveable, IHDTFeatureController, IFeatureForEventsTrigger, ISaveToPerl {

		/// <summary>
		/// The button text doubles as the panel's open or closed state: buAdvanced_Click compares
		/// Text against these constants and checks for a trailing "&lt;&lt;", so changing any of
		/// these strings changes the toggle behaviour.
		/// </summary>
		private const string AdvOpened = "Advanced >>";
		private const string AdvClosed = "Advanced <<";
		private const string CondOpened = "Conditional BP >>";
		private const string CondClosed = "Conditional BP <<";

		/// <summary>
		/// A single collection shared as the ChoiceList of every address combo box in both grids,
		/// so an address added once shows up in every dropdown.
		/// </summary>
		private StringCollection m_bpAddresses;
		/// <summary>
		/// One cached delegate instance, so the repeated "-=" then "+=" pairs below remove an
		/// earlier subscription before adding, and each grid object holds at most one.
		/// </summary>
		private HDTGridObject.DataChangedDelegate OnDataChangedDelegate;
		private BreakpointsFeatureController m_controller;
		
		#region Windows component variables
		private System.Windows.Forms.Panel controlPanel;
		private System.Windows.Forms.Button buAddSWBreakpoint;
		private HDTGridControl gcSWBreakpoints;
		private HDTFeatureController nodeCoreController;
		private System.Windows.Forms.Button buAdvanced;
		private System.Windows.Forms.GroupBox gbHWBreakpoints;
		private System.Windows.Forms.Button buBreakSMM;
		private HDTGridControl gcHWBreakpoints;
		private HDTGridControl gcAdvanced;
		private HDTGridControl gcSettings;
		private System.Windows.Forms.MenuItem miLoad;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ContextMenu cmBreakpoints;
		private System.Windows.Forms.Button buRemoveAll;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox cbWriteOnReset;
		private System.Windows.Forms.Label lbSWBPs;
		private System.Windows.Forms.Panel paBreakpoints;
		private System.ComponentModel.Container components = null;
		private HDTGridControl gcConditional;
		private System.Windows.Forms.Button buConditional;
		#endregion

		#region Constructor
		/// <summary>
		/// The order matters here: InitializeComponent creates the grids, m_bpAddresses must exist
		/// before it is used as a ChoiceList, and m_controller is set before the node/core
		/// controller is initialised and given a selection, because the selection handlers
		/// dereference it.
		/// </summary>
		public FrmBreakpoints(string featureName, BreakpointsFeatureController c) {
			InitializeComponent();

			m_bpAddresses = new StringCollection();

			#region Grid Layout
			//BPs box grid
			gcHWBreakpoints.RowCount = 4;
			// Rows 1 to 4 hold DR0 to DR3. Column 1 is the address, column 2 an address picker,
			// columns 3 to 7 the per-breakpoint fields, and column 8 a clear button.
			gcHWBreakpoints.ColCount = 8;
			gcHWBreakpoints.VScrollBehavior = GridScrollbarMode.Disabled;
			gcHWBreakpoints.HScrollBehavior = GridScrollbarMode.Disabled;
			gcHWBreakpoints.RowHeights[0] = 30;
			gcHWBreakpoints.ColWidths[0] = 30;
			gcHWBreakpoints[1, 0].Text = "DR0";
			gcHWBreakpoints[2, 0].Text = "DR1";
			gcHWBreakpoints[3, 0].Text = "DR2";
			gcHWBreakpoints[4, 0].Text = "DR3";
			gcHWBreakpoints.ColWidths[1] = 150;
			gcHWBreakpoints[0, 1].Text = "Linear Address";
			gcHWBreakpoints.ColWidths[2] = 20;
			gcHWBreakpoints[0, 2].Text = " ";
			gcHWBreakpoints[1, 2].CellType = GridCellTypeName.ComboBox;
			gcHWBreakpoints[1, 2].ExclusiveChoiceList = true;
			gcHWBreakpoints[1, 2].ChoiceList = m_bpAddresses;
			gcHWBreakpoints[2, 2].CellType = GridCellTypeName.ComboBox;
			gcHWBreakpoints[2, 2].ExclusiveChoiceList = true;
			gcHWBreakpoints[2, 2].ChoiceList = m_bpAddresses;
			gcHWBreakpoints[3, 2].CellType = GridCellTypeName.ComboBox;
			gcHWBreakpoints[3, 2].ExclusiveChoiceList = true;
			gcHWBreakpoints[3, 2].ChoiceList = m_bpAddresses;
			gcHWBreakpoints[4, 2].CellType = GridCellTypeName.ComboBox;
			gcHWBreakpoints[4, 2].ExclusiveChoiceList = true;
			gcHWBreakpoints[4, 2].ChoiceList = m_bpAddresses;
			gcHWBreakpoints.ColWidths[3] = 55;
			gcHWBreakpoints.ColStyles[3].HorizontalAlignment = GridHorizontalAlignment.Center;
			gcHWBreakpoints[0, 3].Text = "Global Enabled";
			gcHWBreakpoints.ColWidths[4] = 108;
			gcHWBreakpoints[0, 4].Text = "Transaction Type";
			gcHWBreakpoints.ColWidths[5] = 70;
			gcHWBreakpoints[0, 5].Text = "Breakpoint Length";
			gcHWBreakpoints.ColWidths[6] = 52;
			gcHWBreakpoints.ColStyles[6].HorizontalAlignment = GridHorizontalAlignment.Center;
			gcHWBreakpoints[0, 6].Text = "Local Enabled";
			gcHWBreakpoints.ColWidths[7] = 28;
			gcHWBreakpoints.ColStyles[7].HorizontalAlignment = GridHorizontalAlignment.Center;
			gcHWBreakpoints[0, 7].Text = "BP Pin";
			gcHWBreakpoints.ColWidths[8] = 60;
			gcHWBreakpoints.ColStyles[8].HorizontalAlignment = GridHorizontalAlignment.Center;
			gcHWBreakpoints[0, 8].Text = "Reset BP";
			gcHWBreakpoints[1, 8].CellType = GridCellTypeName.PushButton;
			gcHWBreakpoints[1, 8].Description = "Clear BP0";
			gcHWBreakpoints[2, 8].CellType = GridCellTypeName.PushButton;
			gcHWBreakpoints[2, 8].Description = "Clear BP1";
			gcHWBreakpoints[3, 8].CellType = GridCellTypeName.PushButton;
			gcHWBreakpoints[3, 8].Description = "Clear BP2";
			gcHWBreakpoints[4, 8].CellType = GridCellTypeName.PushButton;
			gcHWBreakpoints[4, 8].Description = "Clear BP3";

			//SW Breakpoint grid
			gcSWBreakpoints.RowCount = 1;
			// Only the header layout is set here. ReloadSWBreakpoints sets the real row count,
			// with one row per software breakpoint.
			gcSWBreakpoints.ColCount = 4;
			gcSWBreakpoints.HScrollBehavior = GridScrollbarMode.Disabled;
			gcSWBreakpoints.RowHeights[0] = 30;
			gcSWBreakpoints.ColWidths[0] = 20;
			gcSWBreakpoints.ColWidths[1] = 150;
			gcSWBreakpoints[0, 1].Text = "Linear Address";
			gcSWBreakpoints.ColWidths[2] = 20;
			gcSWBreakpoints[0, 2].Text = " ";
			gcSWBreakpoints.ColWidths[3] = 55;
			gcSWBreakpoints.ColStyles[3].HorizontalAlignment = GridHorizontalAlignment.Center;
			gcSWBreakpoints[0, 3].Text = "Enabled";
			gcSWBreakpoints.ColWidths[4] = 60;
			gcSWBreakpoints[0, 4].Text = "Action";

			//Advanced grid
			gcAdvanced.ColCount = 4;
			gcAdvanced.Properties.ColHeaders = false;
			gcAdvanced.Properties.RowHeaders = false;
			gcAdvanced.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

			//Conditonal BP grid
			gcConditional.ColCount = 2;
			gcConditional.ColWidths[1] = 150;
			gcConditional.ColWidths[2] = 150;
			gcConditional.Properties.ColHeaders = false;
			gcConditional.Properties.RowHeaders = false;
			gcConditional.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

			gcSettings.ColCount = 2;
			gcSettings.RowCount = 1;
			gcSettings.Properties.ColHeaders = false;
			gcSettings.Properties.RowHeaders = false;
			gcSettings.BorderStyle = System.Windows.Forms.BorderStyle.None;
			gcSettings.DefaultGridBorderStyle = GridBorderStyle.Standard;
			gcSettings.BackColor = System.Drawing.SystemColors.Control;
			#endregion
			
			m_controller = c;
			OnDataChangedDelegate = new HDTGridObject.DataChangedDelegate(OnDataChanged);

			// Each core's software breakpoint list gets a subscription, but OnSWListChanged only
			// reacts to the list of the core currently selected.
			nodeCoreController.InitializeNodeCore(Platform.Current.CoresPerNode);
			foreach(Node n in Platform.Current.NodeList) {
				foreach(Core core in n.Cores) {
					core.Breakpoints.OnSWListChanged += new BreakpointList.SWListChangedDelegate(OnSWListChanged);
				}
			}
			// Setting the text to AdvOpened and then simulating a click runs the close branch, so
			// the window opens collapsed: both extra grids are hidden, the group box is 153 high,
			// and columns 6 and 7 are hidden.
			buAdvanced.Text = AdvOpened;
			buAdvanced_Click(buAdvanced, null);
			JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
			JTagOperation.OnResetVector += new JTagOperation.JTagOperationDelegate(OnResetVector);
			nodeCoreController.SetNodeCore(PropertyPage.GetNode(FeatureNames.BreakpointsForm, "Open with Node"),
				PropertyPage.GetCore(FeatureNames.BreakpointsForm, "Open with Core"));
			cbWriteOnReset.Checked = PropertyPage.GetBool(FeatureNames.BreakpointsForm, "Write All Upon Reset");
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmBreakpoints));
            this.controlPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.paBreakpoints = new System.Windows.Forms.Panel();
            this.lbSWBPs = new System.Windows.Forms.Label();
            this.gcSWBreakpoints = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.cmBreakpoints = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.gbHWBreakpoints = new System.Windows.Forms.GroupBox();
            this.gcConditional = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.cbWriteOnReset = new System.Windows.Forms.CheckBox();
            this.gcSettings = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.gcAdvanced = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buConditional = new System.Windows.Forms.Button();
            this.buBreakSMM = new System.Windows.Forms.Button();
            this.buAdvanced = new System.Windows.Forms.Button();
            this.gcHWBreakpoints = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buAddSWBreakpoint = new System.Windows.Forms.Button();
            this.buRemoveAll = new System.Windows.Forms.Button();
            this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.controlPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.paBreakpoints.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcSWBreakpoints)).BeginInit();
            this.gbHWBreakpoints.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcConditional)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcAdvanced)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcHWBreakpoints)).BeginInit();
            this.SuspendLayout();
            // 
            // controlPanel
            // 
            this.controlPanel.AutoScroll = true;
            this.controlPanel.Controls.Add(this.panel1);
            this.controlPanel.Controls.Add(this.nodeCoreController);
            this.controlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlPanel.Location = new System.Drawing.Point(0, 0);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.Size = new System.Drawing.Size(664, 678);
            this.controlPanel.TabIndex = 11;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.paBreakpoints);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(664, 654);
            this.panel1.TabIndex = 12;
            // 
            // paBreakpoints
            // 
            this.paBreakpoints.AutoScroll = true;
            this.paBreakpoints.Controls.Add(this.lbSWBPs);
            this.paBreakpoints.Controls.Add(this.gcSWBreakpoints);
            this.paBreakpoints.Controls.Add(this.gbHWBreakpoints);
            this.paBreakpoints.Controls.Add(this.buAddSWBreakpoint);
            this.paBreakpoints.Controls.Add(this.buRemoveAll);
            this.paBreakpoints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paBreakpoints.Location = new System.Drawing.Point(0, 0);
            this.paBreakpoints.Name = "paBreakpoints";
            this.paBreakpoints.Size = new System.Drawing.Size(664, 654);
            this.paBreakpoints.TabIndex = 11;
            // 
            // lbSWBPs
            // 
            this.lbSWBPs.Location = new System.Drawing.Point(16, 384);
            this.lbSWBPs.Name = "lbSWBPs";
            this.lbSWBPs.Size = new System.Drawing.Size(120, 16);
            this.lbSWBPs.TabIndex = 9;
            this.lbSWBPs.Text = "Software Breakpoints:";
            // 
            // gcSWBreakpoints
            // 
            this.gcSWBreakpoints.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndEnterEdit;
            this.gcSWBreakpoints.ColCount = 4;
            this.gcSWBreakpoints.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gcSWBreakpoints.ColWidths")));
            this.gcSWBreakpoints.ContextMenu = this.cmBreakpoints;
            this.gcSWBreakpoints.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
            this.gcSWBreakpoints.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcSWBreakpoints.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Automatic | Syncfusion.Windows.Forms.Grid.GridScrollbarMode.DetectIfShared;
            this.gcSWBreakpoints.Location = new System.Drawing.Point(120, 400);
            this.gcSWBreakpoints.Name = "gcSWBreakpoints";
            this.gcSWBreakpoints.RowCount = 1;
            this.gcSWBreakpoints.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right;
            this.gcSWBreakpoints.Size = new System.Drawing.Size(336, 192);
            this.gcSWBreakpoints.TabIndex = 6;
            this.gcSWBreakpoints.Text = "hdtGridControl1";
            this.gcSWBreakpoints.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Automatic | Syncfusion.Windows.Forms.Grid.GridScrollbarMode.DetectIfShared;
            this.gcSWBreakpoints.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcSWBreakpoints_CellButtonClicked);
            this.gcSWBreakpoints.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(this.gcSWBreakpoints_CurrentCellCloseDropDown);
            // 
            // cmBreakpoints
            // 
            this.cmBreakpoints.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoad,
            this.miSaveAs,
            this.menuItem2});
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load...";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 1;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // gbHWBreakpoints
            // 
            this.gbHWBreakpoints.Controls.Add(this.gcConditional);
            this.gbHWBreakpoints.Controls.Add(this.cbWriteOnReset);
            this.gbHWBreakpoints.Controls.Add(this.gcSettings);
            this.gbHWBreakpoints.Controls.Add(this.gcAdvanced);
            this.gbHWBreakpoints.Controls.Add(this.buConditional);
            this.gbHWBreakpoints.Controls.Add(this.buBreakSMM);
            this.gbHWBreakpoints.Controls.Add(this.buAdvanced);
            this.gbHWBreakpoints.Controls.Add(this.gcHWBreakpoints);
            this.gbHWBreakpoints.Location = new System.Drawing.Point(8, 0);
            this.gbHWBreakpoints.Name = "gbHWBreakpoints";
            this.gbHWBreakpoints.Size = new System.Drawing.Size(648, 384);
            this.gbHWBreakpoints.TabIndex = 1;
            this.gbHWBreakpoints.TabStop = false;
            this.gbHWBreakpoints.Text = "Hardware Breakpoints";
            // 
            // gcConditional
            // 
            this.gcConditional.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndEnterEdit;
            this.gcConditional.ContextMenu = this.cmBreakpoints;
            this.gcConditional.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
            this.gcConditional.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcConditional.Location = new System.Drawing.Point(8, 152);
            this.gcConditional.Name = "gcConditional";
            this.gcConditional.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right;
            this.gcConditional.Size = new System.Drawing.Size(632, 224);
            this.gcConditional.TabIndex = 10;
            this.gcConditional.Text = "gcConditionalBP";
            // 
            // cbWriteOnReset
            // 
            this.cbWriteOnReset.Location = new System.Drawing.Point(496, 132);
            this.cbWriteOnReset.Name = "cbWriteOnReset";
            this.cbWriteOnReset.Size = new System.Drawing.Size(128, 16);
            this.cbWriteOnReset.TabIndex = 9;
            this.cbWriteOnReset.Text = "Write All upon Reset";
            // 
            // gcSettings
            // 
            this.gcSettings.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndEnterEdit;
            this.gcSettings.ColCount = 1;
            this.gcSettings.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
            this.gcSettings.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcSettings.Location = new System.Drawing.Point(8, 120);
            this.gcSettings.Name = "gcSettings";
            this.gcSettings.RowCount = 2;
            this.gcSettings.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right;
            this.gcSettings.Size = new System.Drawing.Size(152, 24);
            this.gcSettings.TabIndex = 8;
            this.gcSettings.Text = "hdtGridControl1";
            // 
            // gcAdvanced
            // 
            this.gcAdvanced.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndEnterEdit;
            this.gcAdvanced.ContextMenu = this.cmBreakpoints;
            this.gcAdvanced.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
            this.gcAdvanced.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcAdvanced.Location = new System.Drawing.Point(8, 154);
            this.gcAdvanced.Name = "gcAdvanced";
            this.gcAdvanced.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right;
            this.gcAdvanced.Size = new System.Drawing.Size(632, 224);
            this.gcAdvanced.TabIndex = 7;
            this.gcAdvanced.Text = "hdtGridControl1";
            // 
            // buConditional
            // 
            this.buConditional.Location = new System.Drawing.Point(384, 125);
            this.buConditional.Name = "buConditional";
            this.buConditional.Size = new System.Drawing.Size(104, 23);
            this.buConditional.TabIndex = 6;
            this.buConditional.Text = "Conditional BP >>";
            this.buConditional.Click += new System.EventHandler(this.buAdvanced_Click);
            // 
            // buBreakSMM
            // 
            this.buBreakSMM.Location = new System.Drawing.Point(272, 125);
            this.buBreakSMM.Name = "buBreakSMM";
            this.buBreakSMM.Size = new System.Drawing.Size(96, 23);
            this.buBreakSMM.TabIndex = 5;
            this.buBreakSMM.Text = "Break On SMM";
            this.buBreakSMM.Click += new System.EventHandler(this.buBreakSMM_Click);
            // 
            // buAdvanced
            // 
            this.buAdvanced.Location = new System.Drawing.Point(160, 125);
            this.buAdvanced.Name = "buAdvanced";
            this.buAdvanced.Size = new System.Drawing.Size(96, 23);
            this.buAdvanced.TabIndex = 4;
            this.buAdvanced.Text = "Advanced >>";
            this.buAdvanced.Click += new System.EventHandler(this.buAdvanced_Click);
            // 
            // gcHWBreakpoints
            // 
            this.gcHWBreakpoints.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndEnterEdit;
            this.gcHWBreakpoints.ContextMenu = this.cmBreakpoints;
            this.gcHWBreakpoints.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
            this.gcHWBreakpoints.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcHWBreakpoints.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.gcHWBreakpoints.Location = new System.Drawing.Point(8, 16);
            this.gcHWBreakpoints.Name = "gcHWBreakpoints";
            this.gcHWBreakpoints.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right;
            this.gcHWBreakpoints.Size = new System.Drawing.Size(632, 112);
            this.gcHWBreakpoints.TabIndex = 0;
            this.gcHWBreakpoints.Text = "hdtGridControl1";
            this.gcHWBreakpoints.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Automatic | Syncfusion.Windows.Forms.Grid.GridScrollbarMode.DetectIfShared;
            this.gcHWBreakpoints.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcHWBreakpoints_CellButtonClicked);
            this.gcHWBreakpoints.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(this.gcHWBreakpoints_CurrentCellCloseDropDown);
            // 
            // buAddSWBreakpoint
            // 
            this.buAddSWBreakpoint.Location = new System.Drawing.Point(24, 400);
            this.buAddSWBreakpoint.Name = "buAddSWBreakpoint";
            this.buAddSWBreakpoint.Size = new System.Drawing.Size(80, 23);
            this.buAddSWBreakpoint.TabIndex = 7;
            this.buAddSWBreakpoint.Text = "Add";
            this.buAddSWBreakpoint.Click += new System.EventHandler(this.buAddSWBreakpoint_Click);
            // 
            // buRemoveAll
            // 
            this.buRemoveAll.Location = new System.Drawing.Point(24, 440);
            this.buRemoveAll.Name = "buRemoveAll";
            this.buRemoveAll.Size = new System.Drawing.Size(80, 23);
            this.buRemoveAll.TabIndex = 8;
            this.buRemoveAll.Text = "Remove All";
            this.buRemoveAll.Click += new System.EventHandler(this.buRemoveAll_Click);
            // 
            // nodeCoreController
            // 
            this.nodeCoreController.ButtonsEnabled = true;
            this.nodeCoreController.ButtonsVisible = true;
            this.nodeCoreController.CoresVisible = true;
            this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeCoreController.Location = new System.Drawing.Point(0, 654);
            this.nodeCoreController.Name = "nodeCoreController";
            this.nodeCoreController.NodeCoreEnabled = true;
            this.nodeCoreController.NodesVisible = true;
            this.nodeCoreController.RefreshEnabled = true;
            this.nodeCoreController.ShowAllNodeAllCoreOption = true;
            this.nodeCoreController.Size = new System.Drawing.Size(664, 24);
            this.nodeCoreController.TabIndex = 11;
            this.nodeCoreController.WriteAllEnabled = true;
            this.nodeCoreController.WriteAllVisible = true;
            this.nodeCoreController.WriteChangeEnabled = true;
            this.nodeCoreController.WriteChgVisible = true;
            this.nodeCoreController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteAllClick);
            this.nodeCoreController.AllCoresSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesCoresSelected);
            this.nodeCoreController.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteClick);
            this.nodeCoreController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_ReadClick);
            this.nodeCoreController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesCoresSelected);
            this.nodeCoreController.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteClick);
            this.nodeCoreController.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteAllClick);
            this.nodeCoreController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteClick);
            this.nodeCoreController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_SelectedNodeCoreChanged);
            this.nodeCoreController.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteAllClick);
            // 
            // FrmBreakpoints
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(664, 678);
            this.ContextMenu = this.cmBreakpoints;
            this.Controls.Add(this.controlPanel);
            this.Name = "FrmBreakpoints";
            this.Text = "FrmBreakpoints";
            this.Closed += new System.EventHandler(this.FrmBreakpoints_Closed);
            this.controlPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.paBreakpoints.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcSWBreakpoints)).EndInit();
            this.gbHWBreakpoints.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcConditional)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcAdvanced)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcHWBreakpoints)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#region interfaces
		#region IHDTSaveable Members

		/// <summary>
		/// Save is always offered. SaveForm opens the same dialog as Save As.
		/// </summary>
		public bool SaveEnabled() {
			return true;
		}

		public bool SaveAsEnabled() {
			return true;
		}


		/// <summary>
		/// Writes the controller's data in the format chosen by the dialog's filter index. Indexes
		/// 3 to 5 exist only when the build privilege is PERL.
		/// </summary>
		public void SaveFormAs() {
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Breakpoints file (*.bpr)|*.bpr|Text File (*.txt)|*.txt";
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.PERL) {
				saveFileDialog.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				try {
					// FileMode.Create truncates an existing file, so seeking to the end leaves the
					// writer at position 0.
					FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create,
						FileAccess.Write);
					StreamWriter sw = new StreamWriter(stream);
					sw.BaseStream.Seek(0, SeekOrigin.End);
					// FilterIndex is 1-based. For example, choosing "Text File (*.txt)" gives 2.
					switch (saveFileDialog.FilterIndex) {
						case 1:
							BinaryFormatter binFmt = new BinaryFormatter();
							// Binary output goes straight to the FileStream, bypassing the
							// StreamWriter. Text and Perl output go through sw.
							binFmt.Serialize(stream, m_controller.ControllerData);
							break;
						case 2:
							// With "all" selected, every node and core goes to the text file.
							// Otherwise only the selected one does.
							if (nodeCoreController.AllNodesOrCoresSelected) {
								m_controller.SaveAllToTextFile(sw);
							} else {
								m_controller.SaveToTextFile(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							}
							break;
						case 3:
							m_controller.PerlCodeRead(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
						case 4:
							m_controller.PerlCodeWriteChanges(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
						case 5:
							m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
					}
					// Flushing pushes the writer's buffered text into the stream before the stream
					// is closed. Only IOException is caught here.
					sw.Flush();
					stream.Close();
				} catch (IOException e) {
					MessageBox.Show(e.Message, "Save Error");
				}
			}
		}
		public void SaveForm() {
			SaveFormAs();
		}
        /// <summary>
        /// Loads a .bpr file written by SaveFormAs (filter index 1) and hands the deserialized
        /// ControllerData to the controller.
        /// </summary>
        public void LoadFormData() {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            object o = null;

            openFileDialog.Filter = "Breakpoints file (*.bpr)|*.bpr";
            if (openFileDialog.ShowDialog() == DialogResult.OK) {
                try {
                    FileStream stream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read);
                    BinaryFormatter binFmt = new BinaryFormatter();
                    // A custom binder controls which types the deserializer resolves.
                    binFmt.Binder = new FormDataBinder();
                    try {
                        o = binFmt.Deserialize(stream);
                    } catch (SerializationException) {
                        o = null;
                    }
                    stream.Close();
                } catch (IOException e) {
                    MessageBox.Show(e.Message, "Load Error");
                }
            }

            if (o != null) {
                // Objects of any other type are ignored, and the current data stays.
                if (o is ControllerData) {
                    m_controller.ControllerData = o as ControllerData;
                    // When the controller reports ReaderMode after the load, the grids become
                    // read-only, the node/core selector is rebuilt from the loaded CoresPerNode
                    // instead of the live platform, and its buttons are disabled.
                    if (m_controller.ReaderMode) {
                        this.gcHWBreakpoints.SetViewState(HDTGridState.READONLY);
                        this.gcAdvanced.SetViewState(HDTGridState.READONLY);
                        this.gcSettings.SetViewState(HDTGridState.READONLY);
                        this.gcSWBreakpoints.SetViewState(HDTGridState.READONLY);
                        nodeCoreController.InitializeNodeCore(m_controller.CoresPerNode);
                        nodeCoreController.ButtonsEnabled = false;

                    }
                }
            }
        }

		public FormDataObject FormData {
			get {
				// Builds a fresh BreakpointsData on each get. It carries only the "Breakpoints"
				// tag and the form's name.
				BreakpointsData data = new BreakpointsData(this);
				return data;
			}
			set {
			}
		}
		#endregion 
		#endregion

		#region Dynamic eventhandling
		/// <summary>
		/// Rebuilds the software grid only when a single node and core is selected and the list
		/// that changed belongs to that core. In "all" mode, or for another core's list, nothing
		/// happens.
		/// </summary>
		private void OnSWListChanged(BreakpointList sender, BreakpointListArgs e) {
			if (!nodeCoreController.AllNodesOrCoresSelected) {
				if (Platform.Current[nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore()].Breakpoints == sender) {
					ReloadSWBreakpoints(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore());
				}
			}
		}
		#endregion
		
		/// <summary>
		/// The controller returns objects in pairs: the address text box at even indexes and its
		/// enabled check box right after. For example, 6 objects give 3 rows. An empty array gives
		/// 0 rows.
		/// </summary>
		private void ReloadSWBreakpoints(int node, int core) {
			HDTGridObject[] objs = m_controller.SWBreakpoints(node, core);
			gcSWBreakpoints.RowCount = objs.Length / 2;
			int r = 1;
			for (int i = 0; i < objs.Length; i+=2) {
				((HDTGridTextBoxObject)objs[i]).OnDataChanged -= OnDataChangedDelegate;
				((HDTGridTextBoxObject)objs[i]).OnDataChanged += OnDataChangedDelegate;
				// Column 2 of each row is an address picker over m_bpAddresses, and column 4 is
				// the Remove button handled by gcSWBreakpoints_CellButtonClicked.
				gcSWBreakpoints.AddHDTGridObject(r, 1, (HDTGridTextBoxObject)objs[i]);
				gcSWBreakpoints[r, 2].CellType = GridCellTypeName.ComboBox;
				gcSWBreakpoints[r,2].ExclusiveChoiceList = true;
				gcSWBreakpoints[r,2].ChoiceList = m_bpAddresses;
				gcSWBreakpoints.AddHDTGridObject(r, 3, (HDTGridCheckBoxObject)objs[i+1]);
				gcSWBreakpoints[r, 4].CellType = GridCellTypeName.PushButton;
				gcSWBreakpoints[r, 4].Description = "Remove";
				r++;
			}			
		}

		/// <summary>
		/// Shared by both toggle buttons. Only one of gcAdvanced and gcConditional is visible at a
		/// time, since they occupy nearly the same spot. Opening one resets the other button's text
		/// to its closed form.
		/// </summary>
		private void buAdvanced_Click(object sender, System.EventArgs e) {
			gcAdvanced.Visible = false;
			gcConditional.Visible = false;
			// Trace from the collapsed state: clicking Advanced finds AdvClosed, so it shows
			// gcAdvanced and sets AdvOpened ("Advanced >>"). The text does not end in "<<", so the
			// box grows to 384 and columns 6 and 7 reappear.
			if (sender == buAdvanced) {
				buConditional.Text = CondClosed;
				if (buAdvanced.Text == AdvOpened) {
					buAdvanced.Text = AdvClosed;
				} else {
					gcAdvanced.Visible = true;
					buAdvanced.Text = AdvOpened;
				}
			} else {
				buAdvanced.Text = AdvClosed;
				if (buConditional.Text == CondOpened) {
					buConditional.Text = CondClosed;
				} else {
					gcConditional.Visible = true;
					buConditional.Text = CondOpened;
				}
			}
			// The clicked button's new text decides the layout: a trailing "<<" means collapsed.
			if ((sender as Button).Text.EndsWith("<<")) {
				gbHWBreakpoints.Size = new System.Drawing.Size(gbHWBreakpoints.Size.Width, 153);
				gcHWBreakpoints.HideCols[6] = true;
				gcHWBreakpoints.HideCols[7] = true;
			} else {
				gbHWBreakpoints.Size = new System.Drawing.Size(gbHWBreakpoints.Size.Width, 384);
				gcHWBreakpoints.HideCols[6] = false;
				gcHWBreakpoints.HideCols[7] = false;
			}
			// The software breakpoint controls follow the group box's height. With a 153 box, the
			// label sits at 153, the Add button and grid at 169, and Remove All at 209.
			lbSWBPs.Top = gbHWBreakpoints.Size.Height;
			buAddSWBreakpoint.Top = gbHWBreakpoints.Size.Height + 16;
			gcSWBreakpoints.Top = gbHWBreakpoints.Size.Height + 16;
			buRemoveAll.Top = gbHWBreakpoints.Size.Height + 56;
		}

		#region HDTFeatureController Events
		/// <summary>
		/// Runs whenever the selected node or core changes. It updates button states, then rebinds
		/// every grid to that core's objects.
		/// </summary>
		private void nodeCoreController_SelectedNodeCoreChanged(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			if (m_controller.ReaderMode) {
				nodeCoreController.ButtonsEnabled = false;
			} else {
				// The first time a core is shown, its data is read from the target. After that,
				// "write changes" is enabled only if the core has unwritten edits.
				if (m_controller.IsInitial(e.currentNode, e.currentCore)) {
					nodeCoreController.WriteChangeEnabled = false;
					nodeCoreController.ReadClickAction();
				} else {
					nodeCoreController.WriteChangeEnabled = m_controller.IsDirty(e.currentNode, e.currentCore);
				}
				buBreakSMM.Enabled = true;
			}
			int objIndex = 0;
			int row, col;
			HDTGridObject obj;
			// Fills columns 1 and 3 to 7, skipping the picker column 2, walking down rows before
			// columns. Index = (column slot) * 4 + (row - 1), so column 3 row 1 takes index 4, and
			// the six columns use 24 objects.
			for (col=1; col<=7; col++) {
				if (col!=2) {
					for (row=1; row <=4; row++) {
						obj = m_controller.HWBreakpoints(e.currentNode, e.currentCore)[objIndex];
                        gcHWBreakpoints.AddHDTGridObject(row, col, obj);
                        obj.OnDataChanged -= OnDataChangedDelegate;
                        obj.OnDataChanged += OnDataChangedDelegate;
						objIndex++;
					}
				}
			}
			gcHWBreakpoints.ColWidths.ResizeToFit(GridRangeInfo.Col(1), GridResizeToFitOptions.NoShrinkSize);
			
			GridBorder markGridCellsBorder = new GridBorder(GridBorderStyle.Office2003, Color.Black, GridBorderWeight.Medium);
			// The row count is the longer of the two advanced lists. For example, lengths 5 and 3
			// give 5 rows, with rows 4 and 5 of columns 3 and 4 left empty.
			int count = m_controller.Advanced1(e.currentNode, e.currentCore).Length;
			if (count > m_controller.Advanced2(e.currentNode, e.currentCore).Length) {
				gcAdvanced.RowCount = count;
			} else {
				gcAdvanced.RowCount = m_controller.Advanced2(e.currentNode, e.currentCore).Length;
			}
			
			objIndex = 0;
            // Advanced1 fills columns 1 (name) and 2 (value). A medium black right border on
            // column 2 separates it from the Advanced2 pair.
            for (row = 1; row <= count; row++) {
				obj = m_controller.Advanced1(e.currentNode, e.currentCore)[objIndex];
				gcAdvanced[row, 1].CellType = GridCellTypeName.Static;
				gcAdvanced[row, 1].BackColor = System.Drawing.SystemColors.Control;
				gcAdvanced[row, 1].Text = obj.Name;
				gcAdvanced[row, 2].Borders.Right = markGridCellsBorder;
                gcAdvanced.AddHDTGridObject(row, 2, obj);
                obj.OnDataChanged -= OnDataChangedDelegate;
                obj.OnDataChanged += OnDataChangedDelegate;

                objIndex++;
			}

            count = m_controller.Advanced2(e.currentNode, e.currentCore).Length;
			objIndex = 0;
            // Advanced2 fills columns 3 (name) and 4 (value) from the top row down. The loop
            // variable counts rows.
            for (col = 1; col <= count; col++) {
				obj = m_controller.Advanced2(e.currentNode, e.currentCore)[objIndex];
				gcAdvanced[col, 3].CellType = GridCellTypeName.Static;
				gcAdvanced[col, 3].BackColor = System.Drawing.SystemColors.Control;
				gcAdvanced[col, 3].Text = obj.Name;
                gcAdvanced.AddHDTGridObject(col, 4, obj);
                obj.OnDataChanged -= OnDataChangedDelegate;
                obj.OnDataChanged += OnDataChangedDelegate;

                objIndex++;
			}

			// Conditional BP gc
			count = m_controller.ConditionalBP(e.currentNode, e.currentCore).Length;
			gcConditional.RowCount = count;
            for (row = 1; row <= count; row++) {
				obj = m_controller.ConditionalBP(e.currentNode, e.currentCore)[row-1];				
				gcConditional[row, 1].CellType = GridCellTypeName.Static;
				gcConditional[row, 1].BackColor = System.Drawing.SystemColors.Control;
				gcConditional[row, 1].Text = obj.Name;
                gcConditional.AddHDTGridObject(row, 2, obj);
                obj.OnDataChanged -= OnDataChangedDelegate;
                obj.OnDataChanged += OnDataChangedDelegate;
				
			}
			FormUtilities.ResizeAllColumns(gcAdvanced, GridResizeToFitOptions.NoShrinkSize);
			// The settings grid always takes the first two settings objects. buBreakSMM_Click
			// later writes to the one at (1,2).
			gcSettings.AddHDTGridObject(1, 1, m_controller.Settings(e.currentNode, e.currentCore)[0]);
			m_controller.Settings(e.currentNode, e.currentCore)[0].OnDataChanged -= OnDataChangedDelegate;
			m_controller.Settings(e.currentNode, e.currentCore)[0].OnDataChanged += OnDataChangedDelegate;
			gcSettings.AddHDTGridObject(1, 2, m_controller.Settings(e.currentNode, e.currentCore)[1]);
			m_controller.Settings(e.currentNode, e.currentCore)[1].OnDataChanged -= OnDataChangedDelegate;
			m_controller.Settings(e.currentNode, e.currentCore)[1].OnDataChanged += OnDataChangedDelegate;
			
			// SW Breakpoints gc
			ReloadSWBreakpoints(e.currentNode, e.currentCore);

			// refresh views
			gcHWBreakpoints.DisplayType = gcHWBreakpoints.DisplayType;
			gcHWBreakpoints.SetViewState(HDTGridState.NORMAL);
			// Column widths are floored after the refresh: the HW address column at 140, the
			// advanced value columns at 140 and 80, and both conditional columns reset to 150.
			if (gcHWBreakpoints.ColWidths[1] < 140) {
				gcHWBreakpoints.ColWidths[1] = 140;
			}
			gcAdvanced.DisplayType = gcAdvanced.DisplayType;
			gcAdvanced.SetViewState(HDTGridState.NORMAL);
			if (gcAdvanced.ColWidths[2] < 140) {
				gcAdvanced.ColWidths[2] = 140;
			}
			if (gcAdvanced.ColWidths[4] < 80) {
				gcAdvanced.ColWidths[4] = 80;
			}
			gcConditional.DisplayType = gcAdvanced.DisplayType;
			gcConditional.SetViewState(HDTGridState.NORMAL);
			gcConditional.ColWidths[1] = 150;
			gcConditional.ColWidths[2] = 150;
			gcConditional.RowHeights.ResizeToFit(GridRangeInfo.Cols(1, 2));
		}

		/// <summary>
		/// Adds every dirty address from column 1 of both grids to the shared picker list, skipping
		/// exact string duplicates. It runs before each write, so the addresses being written
		/// become choices in every combo box.
		/// </summary>
		private void AddBreakpointAddresses() {
			for (int r=1; r <= gcHWBreakpoints.RowCount; r++) {
				if (gcHWBreakpoints[r, 1].Tag is HDTGridTextBoxObject) {
					HDTGridTextBoxObject bpObj = gcHWBreakpoints[r, 1].Tag as HDTGridTextBoxObject;
					if (bpObj.DataState == VALUE_STATUS.DIRTY) {
						if (!m_bpAddresses.Contains(bpObj.Data)) {
							m_bpAddresses.Add(bpObj.Data);
						}
					}                    
                }
			}
			for (int r=1; r <= gcSWBreakpoints.RowCount; r++) {
				if (gcSWBreakpoints[r, 1].Tag is HDTGridTextBoxObject) {
					HDTGridTextBoxObject bpObj = gcSWBreakpoints[r, 1].Tag as HDTGridTextBoxObject;
					if (bpObj.DataState == VALUE_STATUS.DIRTY) {
						if (!m_bpAddresses.Contains(bpObj.Data)) {
							m_bpAddresses.Add(bpObj.Data);
						}
					}                    
				}
			}
		}

		private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e) {
			// The read goes ahead only when VerifyRefresh agrees. Afterwards, "write changes" is
			// turned off.
			if (FormUtilities.VerifyRefresh(nodeCoreController)) {
				m_controller.Read(e.currentNode, e.currentCore);
				nodeCoreController.WriteChangeEnabled = false;
			}
		}

		/// <summary>
		/// Every write handler follows the same steps: collect addresses, call the matching
		/// controller write for the node and core in the event, then disable "write changes".
		/// </summary>
		private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteChanges(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_WriteAllClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteAll(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Handles both "all nodes" and "all cores". The HW, advanced and conditional grids show as
		/// not applicable, and the SMM button is disabled because it needs one specific core.
		/// </summary>
		private void nodeCoreController_AllNodesCoresSelected(object sender, HDTFeatureControllerArgs e) {
			buBreakSMM.Enabled = false;
			gcHWBreakpoints.SetViewState(HDTGridState.NOT_APPLICABLE);
			gcAdvanced.SetViewState(HDTGridState.NOT_APPLICABLE);
			gcConditional.SetViewState(HDTGridState.NOT_APPLICABLE);
		}

		private void nodeCoreController_AllCoresWriteClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllCoresWriteAllClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteToAllCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteAllClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e) {
			AddBreakpointAddresses();
			m_controller.WriteToAllNodesCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}
		#endregion

		#region Events
		private void gcHWBreakpoints_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e) {
			// A Reset BP button in column 8 of rows 1 to 4 sets "0" in every cell of that row
			// whose Tag is an HDTGridObject.
			if (e.ColIndex == 8 && e.RowIndex > 0 && e.RowIndex <= 4) {
				for (int i = 1; i <= 8; i++) {
					if (gcHWBreakpoints[e.RowIndex, i].Tag is HDTGridObject) {
						((HDTGridObject)gcHWBreakpoints[e.RowIndex, i].Tag).Data = "0";
					}
				}
			}
		}

		private void gcSWBreakpoints_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e) {
			// Column 4 is the Remove button. The grid is not edited here. Its rows change only
			// when ReloadSWBreakpoints runs, for example from OnSWListChanged.
			if (e.ColIndex == 4) {
                if (gcSWBreakpoints[e.RowIndex, 1].Tag is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gcSWBreakpoints[e.RowIndex, 1].Tag).TargetData is SoftwareBreakpoint) {
					SoftwareBreakpoint bp = ((HDTGridTextBoxObject)gcSWBreakpoints[e.RowIndex, 1].Tag).TargetData as SoftwareBreakpoint;
					bp.Delete();
				}
			}
		}

		private void buAddSWBreakpoint_Click(object sender, System.EventArgs e) {
			// Adds to the selected core's list through the controller. A new row then appears only
			// when the software grid is reloaded.
			m_controller.AddNewSWBreakpoint(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore());
		}
		private void gcHWBreakpoints_CurrentCellCloseDropDown(object sender, PopupClosedEventArgs e) {
			GridCurrentCell cell = gcHWBreakpoints.CurrentCell;
            // When the address picker in column 2 closes with non-empty text, that text is copied
            // into the address cell in column 1 of the same row.
            if (cell.RowIndex > 0 && cell.ColIndex == 2) { //Address combobox
				string result = FormUtilities.GetComboBoxText(gcHWBreakpoints);
				if (result.Length > 0) {
					gcHWBreakpoints.UpdateHDTCell(cell.RowIndex, 1, result);
				}
			}
		}

		private void gcSWBreakpoints_CurrentCellCloseDropDown(object sender, PopupClosedEventArgs e) {
			GridCurrentCell cell = gcSWBreakpoints.CurrentCell;
            if (cell.RowIndex > 0 && cell.ColIndex == 2) { //Address combobox
				string result = FormUtilities.GetComboBoxText(gcSWBreakpoints);
				if (result.Length > 0) {
					gcSWBreakpoints.UpdateHDTCell(cell.RowIndex, 1, result);
				}
			}
		}

		private void miLoad_Click(object sender, System.EventArgs e) {
			LoadFormData();
		}
		private void miSaveAs_Click(object sender, System.EventArgs e) {
			SaveFormAs();
		}
		/// <summary>
		/// If the matching property is on, re-reads every core of every node after each single
		/// step, not just the core on screen.
		/// </summary>
		private void OnSingleStep(object sender, JTagArgs e) {
			if (PropertyPage.GetBool(FeatureNames.BreakpointsForm, "Refresh sync with Single Step")) {
				for (uint n=0; n<Platform.Current.Count; n++) {
					for (uint c=0; c<Platform.Current[(int)n].Count; c++) {
						m_controller.Read((int)n, (int)c);
					}
				}
			}
		}
		/// <summary>
		/// Re-reads each core whose DBReady state matches an enabled option. For example, with only
		/// "HDT On" set, cores whose DBReadyState is true are read and the rest are skipped.
		/// </summary>
		private void OnDBReadyChanged(DBReadyState state) {
			bool refreshHDTOn = PropertyPage.GetBool(FeatureNames.BreakpointsForm, 
				"Refresh sync with HDT On");            
			bool refreshHDTOff = PropertyPage.GetBool(FeatureNames.BreakpointsForm, 
				"Refresh sync with HDT Off");
			if (refreshHDTOn || refreshHDTOff) {
				for (uint n=0; n<Platform.Current.Count; n++) {
					for (uint c=0; c<Platform.Current[(int)n].Count; c++) {
						if ((Platform.Current[(int)n,(int)c].DBReadyState && refreshHDTOn != false) ||
							(!Platform.Current[(int)n,(int)c].DBReadyState && refreshHDTOff != false)) {
							m_controller.Read((int)n, (int)c);
						}
					}
				}
			}
		}


		/// <summary>
		/// Any edit in a bound grid object enables "write changes".
		/// </summary>
		private void OnDataChanged(HDTGridObject gridObject, EventArgs e) {
			nodeCoreController.WriteChangeEnabled = true;
		}


		/// <summary>
		/// Reads a register from the selected core, adds 0x8000, and makes sure a software
		/// breakpoint exists at that address. For example, a value of 0xA0000 gives 0xA8000.
		/// </summary>
		private void buBreakSMM_Click(object sender, System.EventArgs e) {
			Core core = Platform.Current[nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore()];
			Register ASEG = core.RegisterArray.RegByID("300C0010111");
			ASEG.ReadTarget();
			ulong smmBreakAddr = ASEG.Value + 0x8000;
			bool bpExist = false;
			for (int r = 1; r <= gcSWBreakpoints.RowCount; r++) {
				// Addresses are parsed as base-16 text. Convert.ToUInt64 throws FormatException
				// for text that is not hex, and this method does not catch it.
				ulong swBp = Convert.ToUInt64(((HDTGridTextBoxObject)gcSWBreakpoints[r, 1].Tag).Data, 16);
				if (swBp == smmBreakAddr) {
					bpExist = true;
					break;
				}
			}
			if (!bpExist) {
				// The new breakpoint starts at address 0, and the address is then written into the
				// last grid row. This assumes the new row has already been appended by
				// OnSWListChanged. The address is stored as lowercase hex with no prefix.
				core.Breakpoints.AddSWBreakpoint(new SoftwareBreakpoint(0, true));
				((HDTGridTextBoxObject)gcSWBreakpoints[gcSWBreakpoints.RowCount, 1].Tag).Data = Convert.ToString((long)smmBreakAddr, 16);
			}
			((HDTGridObject)gcSettings[1,2].Tag).Data = "1";
		}

		/// <summary>
		/// The breakpoints are collected first and deleted afterwards, because each Delete can
		/// trigger OnSWListChanged, which rebuilds the grid rows being read.
		/// </summary>
		private void buRemoveAll_Click(object sender, System.EventArgs e) {
			System.Collections.ArrayList list = new ArrayList();
			for (int r = 1; r <= gcSWBreakpoints.RowCount; r++) {
				list.Add(((HDTGridTextBoxObject)gcSWBreakpoints[r, 1].Tag).TargetData as SoftwareBreakpoint);
			}
			foreach (SoftwareBreakpoint bp in list) {
				bp.Delete();
			}
		}
		#endregion

		#region Reset Vector
		/// <summary>
		/// If "Write All upon Reset" is checked and the controller is not in ReaderMode, writes
		/// everything to each core that has left its initial state. Cores still initial are
		/// skipped.
		/// </summary>
		private void OnResetVector(DBReadyState state) {
			if (cbWriteOnReset.Checked && !m_controller.ReaderMode) {
				int[] coresPerNode = Platform.Current.CoresPerNode;
				for (int n = 0; n < coresPerNode.Length; n++) {
					for (int c = 0; c < coresPerNode[n]; c++) {
						if (!m_controller.IsInitial(n,c)) {
							m_controller.WriteAll(n, c);
						}
					}
				}
			}
		}
		#endregion

		#region IHDTForm Members
		/// <summary>
		/// Disables context-menu items from index 2 onward. Load (0) and Save As (1) stay enabled.
		/// </summary>
		public void DisableControls() {
			for (int i = 2; i < cmBreakpoints.MenuItems.Count; i++) {
				cmBreakpoints.MenuItems[i].Enabled = false;
			}
		}
		#endregion

		#region ISaveToPerl Members
		public void SaveToPerlWriteAll(StreamWriter streamWriter) {
			m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), streamWriter, false);
		}
		#endregion

		#region ProcessDialog
		/// <summary>
		/// Mnemonic keys are tried first, and only unmatched characters go to the base handler.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode) {
			
			if (this.ProcessMnemonic(charCode))
				return true;
			else
				return base.ProcessDialogChar (charCode);
		}
		#endregion

		/// <summary>
		/// Removes every handler added in the constructor, then disposes the controller. Removing
		/// with a new delegate instance works because delegates compare equal by target and method.
		/// </summary>
		private void FrmBreakpoints_Closed(object sender, System.EventArgs e) {
			foreach (Node n in Platform.Current.NodeList) {
				foreach (Core core in n.Cores) {
					core.Breakpoints.OnSWListChanged -= new BreakpointList.SWListChangedDelegate(OnSWListChanged);
				}
			}
			JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
			JTagOperation.OnResetVector -= new JTagOperation.JTagOperationDelegate(OnResetVector);
			m_controller.Dispose();
		}

		#region IHDTForm Members
		public HDTFeatureController HDTFeatureController {
			get { return this.nodeCoreController;}
		}
		#endregion

		/// <summary>
		/// Serializable marker for the form's saved state. The second constructor is the
		/// deserialization constructor, and it forwards to the base class.
		/// </summary>
		[Serializable]
		public class BreakpointsData : FormDataObject {
			public BreakpointsData(Form f) : base("Breakpoints", f.Name) {
			}
			public BreakpointsData(SerializationInfo info, StreamingContext context) : base(info, context) {
			}
		}
	}
}
