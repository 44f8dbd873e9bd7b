/*
 * Shows up to three grids of hardware register values for one feature and lets the user read,
 * edit, write, save, load and print them. A RegisterController owns the register groups
 * (groupsInfo1..3), and each group's view is indexed by node, core and slot. Init sizes and labels
 * one grid per group. UpdateGridData binds the register objects for the chosen node and core into
 * those grids. The feature controller bar at the bottom raises the Read, Write and node/core
 * selection events, and the handlers pass these on to the register controller. Subscriptions to
 * register-added, data-changed, single-step and DBReady events made at construction or load keep
 * the grids and the Write Changes button current. The JTAG, DBReady and register-added
 * subscriptions are removed when the form closes.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Features.Registers
{
	/// <summary>
	/// Implements the host's form contracts: FormData, SaveFormAs and LoadFormData for saving,
	/// GetPrintDocument for printing, the HDTFeatureController property and DisableControls for the
	/// host, and SaveToPerlWriteAll for Perl script export.
	/// </summary>
	public class FrmRegister : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IHDTPrintable, IFeatureForEventsTrigger, IHDTFeatureController, ISaveToPerl
	{
        protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.Label label2;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Panel panel1;
		protected System.Windows.Forms.Panel panel2;
		protected System.Windows.Forms.Panel panel3;
		protected System.Windows.Forms.Panel panel4;
		protected System.Windows.Forms.Panel panelInput;

		/// <summary>
		/// Each of the three grids shows one register group, in either list or table layout, chosen
		/// in Init from that group's type.
		/// </summary>
		protected LANLETRA.HDT.HDTLib.HDTGridControl hdtGridControl1;
		protected LANLETRA.HDT.HDTLib.HDTGridControl hdtGridControl2;
		protected LANLETRA.HDT.HDTLib.HDTGridControl hdtGridControl3;
		/// <summary>
		/// Init hides this grid, so only the three group grids are shown.
		/// </summary>
		protected LANLETRA.HDT.HDTLib.HDTGridControl hdtGridControlInput;

		/// <summary>
		/// Rebuilt by each GetPrintDocument call as a merged copy of the visible grids; it is added
		/// to the form at zero size so it can be laid out and printed without being seen.
		/// </summary>
		private Syncfusion.Windows.Forms.Grid.GridControl printGrid;
		protected LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
		/// <summary>
		/// Keys every PropertyPage lookup ("Open with Node", the refresh sync options) and is
		/// stored in RegisterData so a loaded file can rebuild the same feature.
		/// </summary>
		protected string featureName;

		private System.Windows.Forms.MenuItem menuItem1Load;
		protected System.Windows.Forms.MenuItem menuItem1Save;
		private System.Windows.Forms.MenuItem menuItem2;
		
		private System.Windows.Forms.ContextMenu contextMenuGrid;
		/// <summary>
		/// Set to whichever group grid last got a right mouse button press, so context-menu actions
		/// know which grid the user pointed at.
		/// </summary>
		private HDTGridControl currentGrid;

		/// <summary>
		/// Holds the register groups and performs every read, write and file export; FormData's
		/// setter replaces it with a controller rebuilt from the loaded data.
		/// </summary>
		private RegisterController registerController;

		private System.Windows.Forms.Panel panel5;
		/// <summary>
		/// Arranges panel1..panel3 as rows 1 to 3 inside panel4; Init changes each panel's WeightY
		/// so the panels share height in proportion to their row counts.
		/// </summary>
		protected GridBagLayout gridBagLayout1;

		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miShowAddress;
		private System.Windows.Forms.Panel panel6;
		private IContainer components;

		/// <summary>
		/// Serializable snapshot of the form written by Save As (filter 1) and read back through
		/// FormData; it records the feature name, the form name and the controller data.
		/// </summary>
		[Serializable()]
		public class RegisterData : FormDataObject
		{
			/// <summary>
			/// The form passed in must be a FrmRegister, because featureName is read through an
			/// 'as' cast; any other form type gives a null and the constructor throws.
			/// </summary>
			public RegisterData(Form f) :
				base((f as FrmRegister).featureName, f.Name) { }

			/// <summary>
			/// Deserialization constructor that BinaryFormatter needs to rebuild the object from a
			/// saved file.
			/// </summary>
			public RegisterData(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		/// <summary>
		/// Construction order matters: the controls must exist before Init uses them, and Init must
		/// run registerController.Init before the groupsInfo views are walked to attach handlers.
		/// </summary>
		public FrmRegister(string featureName, RegisterController controller)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Sets up the grids and headers from the controller's groups; the handlers below read
			// the groupsInfo arrays, which are only checked for null after this call.
			Init(featureName, controller);

			// Fills the node and core selectors from the platform layout; for example,
			// CoresPerNode {2, 2} gives two nodes with two cores each.
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

			// Listens on every core's register array so that a register added at run time is shown
			// in the grids (see RegisterArray_OnAddRegister).
			for (int j = 0; j < Platform.Current.CoresPerNode.Length; j++)
				for (int k = 0; k < Platform.Current.CoresPerNode[j]; k++)
					Platform.Current[j, k].RegisterArray.OnAddRegister += new RegisterList.AddRegisterDelegate(RegisterArray_OnAddRegister);

			// Walks groupsInfo1.view[node][core][slot] and hooks each non-null register object, so
			// an edit that makes a value dirty enables Write Changes; empty slots are null and are
			// skipped.
			for (int k = 0; k < registerController.groupsInfo1.view.Length; k++)
				for (int i = 0; i < registerController.groupsInfo1.view[k].Length; i++)
					for (int j = 0; j < registerController.groupsInfo1.view[k][i].Length; j++)
						if (registerController.groupsInfo1.view[k][i][j] != null)
							registerController.groupsInfo1.view[k][i][j].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmRegister_OnDataChanged);

			// The second and third groups are optional, so they are hooked only when present;
			// groupsInfo1 is not null-checked here and must exist.
			if (registerController.groupsInfo2 != null)
			for (int k = 0; k < registerController.groupsInfo2.view.Length; k++)
				for (int i = 0; i < registerController.groupsInfo2.view[k].Length; i++)
					for (int j = 0; j < registerController.groupsInfo2.view[k][i].Length; j++)
						if (registerController.groupsInfo2.view[k][i][j] != null)
							registerController.groupsInfo2.view[k][i][j].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmRegister_OnDataChanged);
			if (registerController.groupsInfo3 != null)
			for (int k = 0; k < registerController.groupsInfo3.view.Length; k++)
				for (int i = 0; i < registerController.groupsInfo3.view[k].Length; i++)
					for (int j = 0; j < registerController.groupsInfo3.view[k][i].Length; j++)
						if (registerController.groupsInfo3.view[k][i][j] != null)
							registerController.groupsInfo3.view[k][i][j].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmRegister_OnDataChanged);
			// register for single step refreshes
			JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
			// Hooked along with single step so the grids can refresh when the DBReady state
			// changes on the cores (see OnDBReadyChanged); FrmRegister_Closed removes both
			// handlers.
			JTagOperation.OnDBReadyAssertedAll +=new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);

			// Selects the starting node and core from the feature's property page; this raises the
			// selection-changed path that fills the grids.
			hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(this.featureName, "Open with Node"), PropertyPage.GetCore(this.featureName, "Open with Core"));
		}
		
		

		/// <summary>
		/// Can run more than once (from the constructor, from FormData's setter and for each added
		/// register), and each run shapes the grids again from the controller's current groups.
		/// With one group only panel1 shows, without a title; a second or third group makes titles
		/// visible. List groups get Name, Address and Value columns, with the row-header column 0
		/// and the Address column 2 hidden. Table groups take their row and column headers from the
		/// group.
		/// </summary>
		protected virtual void Init(string featureName, RegisterController controller)
		{
			// The input grid is never used by this form, so it is hidden every time.
			hdtGridControlInput.Visible = false;

			this.featureName = featureName;
			this.registerController = controller;
			// Builds the controller's groups for this feature; every groupsInfo read below depends
			// on this call.
			registerController.Init(featureName);
			panel1.Visible = true;
			panel2.Visible = true;
			panel3.Visible = true;



			// A single group fills the whole area, so its title label and the other panels are
			// hidden here; the groupsInfo2 and groupsInfo3 blocks make them visible again when
			// those groups exist.
			if (registerController.groupsInfo1 != null)
			{
				label1.Visible = false;
				panel2.Visible = false;
				panel3.Visible = false;

				if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
				{
					this.hdtGridControl1.ColCount = 3;
					hdtGridControl1[0,1].Text = "Name";
					hdtGridControl1[0,2].Text = "Address";
					hdtGridControl1[0,3].Text = "Value";
				
					// Column 0 is the row header and column 2 is the address; the address stays
					// hidden until "Show Register Address" is checked.
					this.hdtGridControl1.HideCols[0] = true;
					this.hdtGridControl1.HideCols[2] = true;
					

					// Row count comes from node 0 core 0; when the selection changes, the row
					// count is reset to the selected core's slot count.
					this.hdtGridControl1.RowCount = registerController.groupsInfo1.view[0][0].Length;
					// Sortable groups get header cells that show a sort marker, whole-column
					// selection is turned off so a header click does not select the column, and a
					// click handler sorts by the clicked column. Any exception while setting this
					// up is ignored, so the form still opens.
					if (this.registerController.groupsInfo1.sortable)
					{
						try
						{
							this.hdtGridControl1.AllowSelection = GridSelectionFlags.Any & ~GridSelectionFlags.Column;
							this.hdtGridControl1.CellModels.Add("ColumnHeaderCell", new GridSortColumnHeaderCellModel(this.hdtGridControl1.Model));
							this.hdtGridControl1.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.hdtGridControl1_CellClick);
						}
						catch (Exception)
						{
						}
					}
				}
				else if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_TABLE)
				{
					// In table layout the registers are placed by slot index in UpdateGridData, so
					// the grid size comes from the header counts; 4 row headers and 3 column
					// headers give 12 cells.
					this.hdtGridControl1.RowCount = registerController.groupsInfo1.rowHeaders.Length;
					this.hdtGridControl1.ColCount = registerController.groupsInfo1.colHeaders.Length;
					{
						for (int i=1; i <= registerController.groupsInfo1.colHeaders.Length; i++)
							hdtGridControl1[0,i].Text = registerController.groupsInfo1.colHeaders[i-1];
						for (int i=1; i <= registerController.groupsInfo1.rowHeaders.Length; i++)
							hdtGridControl1[i,0].Text = registerController.groupsInfo1.rowHeaders[i-1];

					}
				}

				// The panel's height share is the group's Weight when it is zero or more,
				// otherwise its row count. For example, list groups of 12 and 4 registers with
				// Weight -1 get heights in a 3:1 ratio.
				GridBagConstraints c = gridBagLayout1.GetConstraints(panel1);
				if(registerController.groupsInfo1.Weight>=0)
					c.WeightY = (double)registerController.groupsInfo1.Weight;
				else
					c.WeightY = hdtGridControl1.RowCount;
				gridBagLayout1.SetConstraints(panel1, c);
				
				
			}


			if (registerController.groupsInfo2 != null)
			{
				// A second group needs both panels labelled, so label1 is given groupsInfo1's name
				// here rather than in the first block.
				label1.Text = registerController.groupsInfo1.name;
				label1.Visible = true;
				label2.Text = registerController.groupsInfo2.name;
				panel2.Visible = true;
				if (registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_LIST)
				{
					this.hdtGridControl2.ColCount = 3;
					hdtGridControl2[0,1].Text = "Name";
					hdtGridControl2[0,2].Text = "Address";
					hdtGridControl2[0,3].Text = "Value";
				
					this.hdtGridControl2.HideCols[0] = true;
					this.hdtGridControl2.HideCols[2] = true;
					
					this.hdtGridControl2.RowCount = registerController.groupsInfo2.view[0][0].Length;
					if (this.registerController.groupsInfo2.sortable)
					{
						try
						{
							this.hdtGridControl2.AllowSelection = GridSelectionFlags.Any & ~GridSelectionFlags.Column;
							this.hdtGridControl2.CellModels.Add("ColumnHeaderCell", new GridSortColumnHeaderCellModel(this.hdtGridControl2.Model));
							this.hdtGridControl2.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.hdtGridControl2_CellClick);
						}
						catch (Exception)
						{}
					}
				}
				else if (registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_TABLE)
				{
					this.hdtGridControl2.RowCount = registerController.groupsInfo2.rowHeaders.Length;
					this.hdtGridControl2.ColCount = registerController.groupsInfo2.colHeaders.Length;
					{
						for (int i=1; i <= registerController.groupsInfo2.colHeaders.Length; i++)
							hdtGridControl2[0,i].Text = registerController.groupsInfo2.colHeaders[i-1];
						for (int i=1; i <= registerController.groupsInfo2.rowHeaders.Length; i++)
							hdtGridControl2[i,0].Text = registerController.groupsInfo2.rowHeaders[i-1];

					}
				}
				
				GridBagConstraints c = gridBagLayout1.GetConstraints(panel2);
				if(registerController.groupsInfo2.Weight>=0)
					c.WeightY = (double)registerController.groupsInfo2.Weight;
				else
					c.WeightY = hdtGridControl2.RowCount;
				gridBagLayout1.SetConstraints(panel2, c);
			}

			// The third group mirrors the second: it shows its own title and panel, then shapes
			// and weights hdtGridControl3 from groupsInfo3.
			if (registerController.groupsInfo3 != null)
			{
				label3.Text = registerController.groupsInfo3.name;
				label3.Visible = true;
				panel3.Visible = true;
				if (registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_LIST)
				{
					MenuItem miShowAddress = new MenuItem("Show Register Address");
					miShowAddress.Checked = false;

					this.hdtGridControl3.ColCount = 3;
					hdtGridControl3[0,1].Text = "Name";
					hdtGridControl3[0,2].Text = "Address";
					hdtGridControl3[0,3].Text = "Value";
					

					this.hdtGridControl3.HideCols[0] = true;
					this.hdtGridControl3.HideCols[2] = true;
					

					this.hdtGridControl3.RowCount = registerController.groupsInfo3.view[0][0].Length;
					if (this.registerController.groupsInfo3.sortable)
					{
						try
						{
							this.hdtGridControl3.AllowSelection = GridSelectionFlags.Any & ~GridSelectionFlags.Column;
							this.hdtGridControl3.CellModels.Add("ColumnHeaderCell", new GridSortColumnHeaderCellModel(this.hdtGridControl3.Model));
							this.hdtGridControl3.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.hdtGridControl3_CellClick);
						}
						catch (Exception)
						{}
					}
				}
				else if (registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_TABLE)
				{
				
					this.hdtGridControl3.RowCount = registerController.groupsInfo3.rowHeaders.Length;
					this.hdtGridControl3.ColCount = registerController.groupsInfo3.colHeaders.Length;
					{
						for (int i=1; i <= registerController.groupsInfo3.colHeaders.Length; i++)
							hdtGridControl3[0,i].Text = registerController.groupsInfo3.colHeaders[i-1];
						for (int i=1; i <= registerController.groupsInfo3.rowHeaders.Length; i++)
							hdtGridControl3[i,0].Text = registerController.groupsInfo3.rowHeaders[i-1];
					}
				} 

				GridBagConstraints c = gridBagLayout1.GetConstraints(panel3);
				if(registerController.groupsInfo3.Weight>=0)
					c.WeightY = (double)registerController.groupsInfo3.Weight;
				else
					c.WeightY = hdtGridControl3.RowCount;
				gridBagLayout1.SetConstraints(panel3, c);
			}


            // panel4 must fill the area so that gridBagLayout1, which lays out inside panel4, has
            // the full height to share between the group panels.
            panel4.Dock = DockStyle.Fill;

			// Write All is allowed at once. Write Changes stays off until a register turns dirty,
			// and Save As stays off until a read or a load.
			hdtFeatureController1.WriteAllEnabled = true;
			hdtFeatureController1.WriteChangeEnabled = false;
			menuItem1Save.Enabled = false;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Standard dispose: disposing the components container also disposes gridBagLayout1,
			// which was created with it; managed parts are released only when disposing is true.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the control tree. panel6 (auto-scroll) holds panel5, which fills it, and the
		/// feature controller bar docked at the bottom. panel5 holds panel4 (fill) and the hidden
		/// panelInput (top). panel4 holds panel1..panel3, each with a title label and a grid. All
		/// three grids and the form share contextMenuGrid, whose items are Load, Save As, Show
		/// Register Address and two separators. The bar's Read, Write, Write All, all-cores,
		/// all-nodes and selection events are wired to the handlers below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenuGrid = new System.Windows.Forms.ContextMenu();
			this.menuItem1Load = new System.Windows.Forms.MenuItem();
			this.menuItem1Save = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miShowAddress = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.hdtGridControl1 = new HDTGridControl();
			this.panel2 = new System.Windows.Forms.Panel();
			this.hdtGridControl2 = new HDTGridControl();
			this.panel3 = new System.Windows.Forms.Panel();
			this.hdtGridControl3 = new HDTGridControl();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panelInput = new System.Windows.Forms.Panel();
			this.hdtGridControlInput = new HDTGridControl();
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.panel5 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl2)).BeginInit();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl3)).BeginInit();
			this.panel4.SuspendLayout();
			this.panelInput.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControlInput)).BeginInit();
			this.panel5.SuspendLayout();
			this.panel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// contextMenuGrid
			// 
			this.contextMenuGrid.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem1Load,
																							 this.menuItem1Save,
																							 this.menuItem2,
																							 this.miShowAddress,
																							 this.menuItem3});
			// 
			// menuItem1Load
			// 
			this.menuItem1Load.Index = 0;
			this.menuItem1Load.Text = "Load...";
			this.menuItem1Load.Click += new System.EventHandler(this.menu1Load_Click);
			// 
			// menuItem1Save
			// 
			this.menuItem1Save.Index = 1;
			this.menuItem1Save.Text = "Save As...";
			this.menuItem1Save.Click += new System.EventHandler(this.menu1ItemSave_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// miShowAddress
			// 
			this.miShowAddress.Index = 3;
			this.miShowAddress.Text = "Show Register Address";
			this.miShowAddress.Click += new System.EventHandler(this.miShowAddress_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(728, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "label1";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(728, 24);
			this.label2.TabIndex = 5;
			this.label2.Text = "label2";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label3
			// 
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(728, 24);
			this.label3.TabIndex = 6;
			this.label3.Text = "label3";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// panel1
			// 
			this.gridBagLayout1.SetConstraints(this.panel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panel1.Controls.Add(this.hdtGridControl1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.gridBagLayout1.SetMinimumSize(this.panel1, new System.Drawing.Size(0, 0));
			this.panel1.Name = "panel1";
			this.gridBagLayout1.SetPreferredSize(this.panel1, new System.Drawing.Size(0, 0));
			this.panel1.Size = new System.Drawing.Size(728, 194);
			this.panel1.TabIndex = 7;
			// 
			// hdtGridControl1
			// 
			this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateCellDifferentColRowOrMode;
			this.hdtGridControl1.ContextMenu = this.contextMenuGrid;
			this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom3D;
			this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.hdtGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hdtGridControl1.Location = new System.Drawing.Point(0, 16);
			this.hdtGridControl1.Name = "hdtGridControl1";
			this.hdtGridControl1.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.hdtGridControl1.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.hdtGridControl1.Size = new System.Drawing.Size(728, 178);
			this.hdtGridControl1.TabIndex = 5;
			this.hdtGridControl1.Text = "hdtGridControl4";
			this.hdtGridControl1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hdtGridControl1_MouseDown);
			// 
			// panel2
			// 
			this.gridBagLayout1.SetConstraints(this.panel2, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panel2.Controls.Add(this.hdtGridControl2);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 194);
			this.gridBagLayout1.SetMinimumSize(this.panel2, new System.Drawing.Size(0, 0));
			this.panel2.Name = "panel2";
			this.gridBagLayout1.SetPreferredSize(this.panel2, new System.Drawing.Size(0, 0));
			this.panel2.Size = new System.Drawing.Size(728, 194);
			this.panel2.TabIndex = 8;
			this.panel2.Visible = false;
			// 
			// hdtGridControl2
			// 
			this.hdtGridControl2.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateCellDifferentColRowOrMode;
			this.hdtGridControl2.ContextMenu = this.contextMenuGrid;
			this.hdtGridControl2.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom3D;
			this.hdtGridControl2.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.hdtGridControl2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hdtGridControl2.Location = new System.Drawing.Point(0, 24);
			this.hdtGridControl2.Name = "hdtGridControl2";
			this.hdtGridControl2.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.hdtGridControl2.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.hdtGridControl2.Size = new System.Drawing.Size(728, 170);
			this.hdtGridControl2.TabIndex = 6;
			this.hdtGridControl2.Text = "hdtGridControl5";
			this.hdtGridControl2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hdtGridControl2_MouseDown);
			// 
			// panel3
			// 
			this.gridBagLayout1.SetConstraints(this.panel3, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panel3.Controls.Add(this.hdtGridControl3);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 388);
			this.gridBagLayout1.SetMinimumSize(this.panel3, new System.Drawing.Size(0, 0));
			this.panel3.Name = "panel3";
			this.gridBagLayout1.SetPreferredSize(this.panel3, new System.Drawing.Size(0, 0));
			this.panel3.Size = new System.Drawing.Size(728, 194);
			this.panel3.TabIndex = 9;
			this.panel3.Visible = false;
			// 
			// hdtGridControl3
			// 
			this.hdtGridControl3.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateCellDifferentColRowOrMode;
			this.hdtGridControl3.ContextMenu = this.contextMenuGrid;
			this.hdtGridControl3.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom3D;
			this.hdtGridControl3.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.hdtGridControl3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hdtGridControl3.Location = new System.Drawing.Point(0, 24);
			this.hdtGridControl3.Name = "hdtGridControl3";
			this.hdtGridControl3.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.hdtGridControl3.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.hdtGridControl3.Size = new System.Drawing.Size(728, 170);
			this.hdtGridControl3.TabIndex = 7;
			this.hdtGridControl3.Text = "hdtGridControl6";
			this.hdtGridControl3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hdtGridControl3_MouseDown);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.panel2);
			this.panel4.Controls.Add(this.panel3);
			this.panel4.Controls.Add(this.panel1);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(0, 40);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(728, 582);
			this.panel4.TabIndex = 10;
			// 
			// panelInput
			// 
			this.panelInput.Controls.Add(this.hdtGridControlInput);
			this.panelInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelInput.Location = new System.Drawing.Point(0, 0);
			this.panelInput.Name = "panelInput";
			this.panelInput.Size = new System.Drawing.Size(728, 40);
			this.panelInput.TabIndex = 12;
			this.panelInput.Visible = false;
			// 
			// hdtGridControlInput
			// 
			this.hdtGridControlInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateCellDifferentColRowOrMode;
			this.hdtGridControlInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom3D;
			this.hdtGridControlInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.hdtGridControlInput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hdtGridControlInput.Location = new System.Drawing.Point(0, 0);
			this.hdtGridControlInput.Name = "hdtGridControlInput";
			this.hdtGridControlInput.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.hdtGridControlInput.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.hdtGridControlInput.Size = new System.Drawing.Size(728, 40);
			this.hdtGridControlInput.TabIndex = 0;
			this.hdtGridControlInput.Text = "hdtGridControlInput";
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = true;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 622);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController1.Size = new System.Drawing.Size(728, 24);
			this.hdtFeatureController1.TabIndex = 13;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = true;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = true;
			this.hdtFeatureController1.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteAllClick);
			this.hdtFeatureController1.AllCoresSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllCoresSelected);
			this.hdtFeatureController1.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllNodesWriteClick);
			this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllNodesSelected);
			this.hdtFeatureController1.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllCoresWriteClick);
			this.hdtFeatureController1.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllNodesWriteAllClick);
			this.hdtFeatureController1.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteClick);
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
			this.hdtFeatureController1.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_AllCoresWriteAllClick);
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.panel4);
			this.panel5.Controls.Add(this.panelInput);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(728, 622);
			this.panel5.TabIndex = 14;
			// 
			// panel6
			// 
			this.panel6.AutoScroll = true;
			this.panel6.Controls.Add(this.panel5);
			this.panel6.Controls.Add(this.hdtFeatureController1);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new System.Drawing.Point(0, 0);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(728, 646);
			this.panel6.TabIndex = 15;
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this.panel4;
			// 
			// FrmRegister
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(728, 646);
			this.ContextMenu = this.contextMenuGrid;
			this.Controls.Add(this.panel6);
			this.ImeMode = System.Windows.Forms.ImeMode.On;
			this.Name = "FrmRegister";
			this.Text = "FrmRegister";
			this.Closed += new System.EventHandler(this.FrmRegister_Closed);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl2)).EndInit();
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControl3)).EndInit();
			this.panel4.ResumeLayout(false);
			this.panelInput.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.hdtGridControlInput)).EndInit();
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Binds each slot of each group for the given node and core into its grid: slot s
		/// (0-based) goes to row s+1 in list layout, or to a position in table layout computed
		/// column by column. An empty slot (null from GetHDTView) becomes a grey static cell, so
		/// the user cannot edit it. The last argument to GetHDTView picks the group, 1 to 3,
		/// matching the grid being filled. All columns are resized at the end so new names and
		/// values fit.
		/// </summary>
		protected virtual void UpdateGridData(int node, int core)
		{
			HDTGridTextBoxObject gridObj;

			if (registerController.groupsInfo1 != null)
			{
				for (int i=1; i <= registerController.groupsInfo1.view[node][core].Length; i++)
				{
					gridObj = registerController.GetHDTView(node, core, i-1, 1);
					if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
					{
						// No register exists in this slot for this node or core, so the whole row
						// is made grey, static and read-only.
						if (gridObj == null)
						{
						
							this.hdtGridControl1[i,1].CellType = "Static";
							this.hdtGridControl1[i,1].BackColor = System.Drawing.SystemColors.Control;
						
							this.hdtGridControl1[i,2].CellType = "Static";
							this.hdtGridControl1[i,2].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl1[i,3].CellType = "Static";
							this.hdtGridControl1[i,3].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl1[i,1].ReadOnly = true;
							this.hdtGridControl1[i,2].ReadOnly = true;
							this.hdtGridControl1[i,3].ReadOnly = true;

						}
						else
						{
							// ReadOnly is cleared first so the style and text changes that follow
							// are accepted on a row that an earlier pass left read-only; it is set
							// again once the row is filled.
							this.hdtGridControl1[i,1].ReadOnly = false;
							this.hdtGridControl1[i,1].CellType = "Header";
							this.hdtGridControl1[i,1].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl1[i,1].Text = gridObj.Name;
							this.hdtGridControl1[i,1].ReadOnly = true;
						
															
							this.hdtGridControl1[i,2].ReadOnly = false;
							this.hdtGridControl1[i,2].CellType = "Header";
							this.hdtGridControl1[i,2].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl1[i,2].Text = gridObj.Address;
							this.hdtGridControl1[i,2].ReadOnly = true;
						
							// Attaches the register object to the Value cell, so that cell shows
							// and edits the register's data.
							hdtGridControl1.AddHDTGridObject(i,3, gridObj);
						}					
					}
					else if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_TABLE)
					{
						
						// Fills the table column by column. With RowCount 4, slot index i=6 gives
						// row (5 % 4) + 1 = 2 and column (5 / 4) + 1 = 2; slots 1 to 4 fill column
						// 1, slots 5 to 8 fill column 2.
						int j2 = (i-1) % this.hdtGridControl1.RowCount + 1;
						int i2 = (i-1) / this.hdtGridControl1.RowCount + 1;

						if (gridObj == null)
						{
							this.hdtGridControl1[j2,i2].CellType = "Static";
							this.hdtGridControl1[j2,i2].BackColor = System.Drawing.SystemColors.Control;
						}
						else
							hdtGridControl1.AddHDTGridObject(j2, i2, gridObj);
					}
				}
			}

			
			if (registerController.groupsInfo2 != null)
			{
				for (int i=1; i <= registerController.groupsInfo2.view[node][core].Length; i++)
				{
					gridObj = registerController.GetHDTView(node, core, i-1, 2);
					if (registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_LIST)
					{
						if (gridObj == null)
						{
							this.hdtGridControl2[i,1].CellType = "Static";
							this.hdtGridControl2[i,1].BackColor = System.Drawing.SystemColors.Control;
						
							this.hdtGridControl2[i,2].CellType = "Static";
							this.hdtGridControl2[i,2].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl2[i,3].CellType = "Static";
							this.hdtGridControl2[i,3].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl2[i,1].ReadOnly = true;
							this.hdtGridControl2[i,2].ReadOnly = true;
							this.hdtGridControl2[i,3].ReadOnly = true;

						}
						else
						{
							this.hdtGridControl2[i,1].ReadOnly = false;
							this.hdtGridControl2[i,1].CellType = "Header";
							this.hdtGridControl2[i,1].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl2[i,1].Text = gridObj.Name;
							this.hdtGridControl2[i,1].ReadOnly = true;
						
							this.hdtGridControl2[i,2].ReadOnly = false;
							this.hdtGridControl2[i,2].CellType = "Header";
							this.hdtGridControl2[i,2].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl2[i,2].Text = gridObj.Address;
							// Unlike groups 1 and 3, this address cell is left with ReadOnly false
							// after being filled.
							this.hdtGridControl2[i,2].ReadOnly = false;
						
							hdtGridControl2.AddHDTGridObject(i,3, gridObj);
						}					
					}
					else if (registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_TABLE)
					{
						int j2 = (i-1) % this.hdtGridControl2.RowCount + 1;
						int i2 = (i-1) / this.hdtGridControl2.RowCount + 1;

						if (gridObj == null)
						{
							this.hdtGridControl2[j2,i2].CellType = "Static";
							this.hdtGridControl2[j2,i2].BackColor = System.Drawing.SystemColors.Control;
						}
						else
							hdtGridControl2.AddHDTGridObject(j2, i2, gridObj);
					}
				}
			}
			
			if (registerController.groupsInfo3 != null)
			{
				for (int i=1; i <= registerController.groupsInfo3.view[node][core].Length; i++)
				{
					gridObj = registerController.GetHDTView(node, core, i-1, 3);
					if (registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_LIST)
					{
						if (gridObj == null)
						{
							this.hdtGridControl3[i,1].CellType = "Static";
							this.hdtGridControl3[i,1].BackColor = System.Drawing.SystemColors.Control;
						
							this.hdtGridControl3[i,2].CellType = "Static";
							this.hdtGridControl3[i,2].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl3[i,3].CellType = "Static";
							this.hdtGridControl3[i,3].BackColor = System.Drawing.SystemColors.Control;
							
							this.hdtGridControl3[i,1].ReadOnly = true;
							this.hdtGridControl3[i,2].ReadOnly = true;
							this.hdtGridControl3[i,3].ReadOnly = true;

						}
						else
						{
							this.hdtGridControl3[i,1].ReadOnly = false;
							this.hdtGridControl3[i,1].CellType = "Header";
							this.hdtGridControl3[i,1].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl3[i,1].Text = gridObj.Name;
							this.hdtGridControl3[i,1].ReadOnly = true;
						
							this.hdtGridControl3[i,2].ReadOnly = false;
							this.hdtGridControl3[i,2].CellType = "Header";
							this.hdtGridControl3[i,2].BackColor=System.Drawing.SystemColors.Control;
							this.hdtGridControl3[i,2].Text = gridObj.Address;
							this.hdtGridControl3[i,2].ReadOnly = true;
						
							hdtGridControl3.AddHDTGridObject(i,3, gridObj);
						}					
					}
					else if (registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_TABLE)
					{
						int j2 = (i-1) % this.hdtGridControl3.RowCount + 1;
						int i2 = (i-1) / this.hdtGridControl3.RowCount + 1;

						if (gridObj == null)
						{
							this.hdtGridControl3[j2,i2].CellType = "Static";
							this.hdtGridControl3[j2,i2].BackColor = System.Drawing.SystemColors.Control;
						}
						else
							hdtGridControl3.AddHDTGridObject(j2, i2, gridObj);
					}
				}
			}

			// Columns are fitted to the widest cell, headers included, for all three grids; a grid
			// whose group is absent still gets resized.
			FormUtilities.ResizeAllColumns(this.hdtGridControl1, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(this.hdtGridControl2, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(this.hdtGridControl3, GridResizeToFitOptions.IncludeHeaders);
		}

		#region READ

		/// <summary>
		/// Reads the selected node and core from hardware through the controller and refits the
		/// columns. Nothing happens if VerifyRefresh refuses. After a read, Save As is enabled and
		/// Write Changes is turned off, because the grid now matches the hardware.
		/// </summary>
		protected virtual void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			Cursor = Cursors.WaitCursor;
			if (FormUtilities.VerifyRefresh(hdtFeatureController1))
			{
				registerController.Read(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
				RefreshRegisters1();
				RefreshRegisters2();
				RefreshRegisters3();

				menuItem1Save.Enabled = true;
				hdtFeatureController1.WriteChangeEnabled = false;
			}
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// These refresh helpers only refit column widths; the values themselves update through the
		/// grid objects the controller changes during Read.
		/// </summary>
		private void RefreshRegisters1()
		{
			FormUtilities.ResizeAllColumns(this.hdtGridControl1, GridResizeToFitOptions.IncludeHeaders);
		}

		private void RefreshRegisters2()
		{
			FormUtilities.ResizeAllColumns(this.hdtGridControl2, GridResizeToFitOptions.IncludeHeaders);
		}

		private void RefreshRegisters3()
		{
			FormUtilities.ResizeAllColumns(this.hdtGridControl3, GridResizeToFitOptions.IncludeHeaders);
		}


		#endregion

		#region SELECTED NODE CORE CHANGED

		/// <summary>
		/// Re-fills the grids when the user picks a node and core. In reader mode the write buttons
		/// are turned off. A selection outside the range of groupsInfo1.view falls back to node 0,
		/// core 0; for example, node 3 on a two-node view becomes 0,0. Any exception from that
		/// check, including a missing groupsInfo1, is shown in a message box and the method goes
		/// on. List grids are emptied and resized to the new core's slot count before
		/// UpdateGridData binds the new objects. Write Changes comes back on if any bound value is
		/// still dirty.
		/// </summary>
		protected virtual void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			hdtFeatureController1.WriteChangeEnabled = false;
			if (registerController.readerMode)
				hdtFeatureController1.ButtonsEnabled = false;

			try
			{
				int nodeCount = registerController.groupsInfo1.view.GetLength(0);
				for (int n = 0; n < nodeCount; n++)
				{
					int coresCount = registerController.groupsInfo1.view[n].GetLength(0);
					if ((e.currentNode+1 > nodeCount) || (e.currentCore+1 > coresCount))
					{
						e.currentNode = 0;
						e.currentCore = 0;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			
			if (registerController.groupsInfo1 != null && registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
			{
				// Setting RowCount to 0 first drops every existing row and its cell styles, so
				// rows from the previous core do not carry over when the new count is applied.
				this.hdtGridControl1.RowCount = 0;
				this.hdtGridControl1.RowCount = registerController.groupsInfo1.view[e.currentNode][e.currentCore].Length;
			}

			if (registerController.groupsInfo2 != null && registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_LIST)
			{
				this.hdtGridControl2.RowCount = 0;
				this.hdtGridControl2.RowCount = registerController.groupsInfo2.view[e.currentNode][e.currentCore].Length;
			}

			if (registerController.groupsInfo3 != null && registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_LIST)
			{
				this.hdtGridControl3.RowCount = 0;
				this.hdtGridControl3.RowCount = registerController.groupsInfo3.view[e.currentNode][e.currentCore].Length;
			}

			// Clears the greyed-out state set when all cores or all nodes were selected, since a
			// single node and core is now shown.
			foreach (System.Windows.Forms.Control c in panel1.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = false;
			foreach (System.Windows.Forms.Control c in panel2.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = false;
			foreach (System.Windows.Forms.Control c in panel3.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = false;

			UpdateGridData(e.currentNode, e.currentCore);

			if (CellInDirtyState())
				hdtFeatureController1.WriteChangeEnabled = true;

			FormUtilities.ResizeAllColumns(this.hdtGridControl1, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(this.hdtGridControl2, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(this.hdtGridControl3, GridResizeToFitOptions.IncludeHeaders);

			// Reader mode shows saved data only, so all three grids are made read-only after being
			// filled.
			if (registerController.readerMode)
			{
				hdtGridControl1.SetViewState(HDTGridState.READONLY);
				hdtGridControl2.SetViewState(HDTGridState.READONLY);
				hdtGridControl3.SetViewState(HDTGridState.READONLY);
			}

			// Sortable grids are sorted again, because UpdateGridData writes rows back in slot
			// order.
			if (hdtGridControl1 != null && registerController.groupsInfo1 != null && registerController.groupsInfo1.sortable)
				FormUtilities.ReSortGrid(hdtGridControl1);
			if (hdtGridControl2 != null && registerController.groupsInfo2 != null && registerController.groupsInfo2.sortable)
				FormUtilities.ReSortGrid(hdtGridControl2);
			if (hdtGridControl3 != null && registerController.groupsInfo3 != null && registerController.groupsInfo3.sortable)
				FormUtilities.ReSortGrid(hdtGridControl3);
		}

		#endregion

		#region WRITE

		/// <summary>
		/// Writes every register of the current node and core, but only once every read-write
		/// register has a value; a READWRITE register still in the INITIAL state blocks the write
		/// with a notice.
		/// </summary>
		private void hdtFeatureController1_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
		
			if (CellInInitialState())
			{
				MessageBox.Show("Registers must be refreshed before Write All can be used","Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.WriteAll(e.currentNode, e.currentCore);
		}

		/// <summary>
		/// Write Changes passes the selection on to the controller's Write; the button is turned
		/// off first and comes back on when a value next becomes dirty.
		/// </summary>
		private void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.Write(e.currentNode, e.currentCore);
		}

		/// <summary>
		/// With all cores selected the grids no longer show one core, so they are put into the
		/// not-applicable state until SelectedNodeCoreChanged clears it.
		/// </summary>
		private void hdtFeatureController1_AllCoresSelected(object sender, HDTFeatureControllerArgs e)
		{
			foreach (System.Windows.Forms.Control c in panel1.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
			foreach (System.Windows.Forms.Control c in panel2.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
			foreach (System.Windows.Forms.Control c in panel3.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
		}


		private void hdtFeatureController1_AllNodesSelected(object sender, HDTFeatureControllerArgs e)
		{
			foreach (System.Windows.Forms.Control c in panel1.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
			foreach (System.Windows.Forms.Control c in panel2.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
			foreach (System.Windows.Forms.Control c in panel3.Controls)
				if (c is HDTGridControl)
					(c as HDTGridControl).NotApplicableState = true;
		}

        /// <summary>
        /// Writes changed values across cores through the controller; the current node and core
        /// from the bar are passed as the reference.
        /// </summary>
        private void hdtFeatureController1_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.WriteCores(e.currentNode, e.currentCore);
		}

        /// <summary>
        /// Same as the all-cores write, but across nodes through WriteNodes.
        /// </summary>
        private void hdtFeatureController1_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.WriteNodes(e.currentNode, e.currentCore);
		}

		/// <summary>
		/// The all-cores Write All has the same guard as the single-core Write All: no read-write
		/// register may still be in its INITIAL state.
		/// </summary>
		private void hdtFeatureController1_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			if (CellInInitialState())
			{
				MessageBox.Show("Registers must be refreshed before Write All can be used","Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.WriteAllCores(e.currentNode, e.currentCore);
		}

		/// <summary>
		/// This method is invoked whenever a Write All (all nodes  all cores) button is clicked.
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event args</param>
		private void hdtFeatureController1_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			// The guard here matches the other Write All handlers; then WriteAllNodes covers every
			// node with the current node and core as the reference.
			if (CellInInitialState())
			{
				MessageBox.Show("Registers must be refreshed before Write All can be used","Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			hdtFeatureController1.WriteChangeEnabled = false;
			registerController.WriteAllNodes(e.currentNode, e.currentCore);
		}

		#endregion

		#region show Register Address
		/// <summary>
		/// Toggles the menu item's check and shows or hides the Address column 2 of every
		/// list-layout grid; table grids have no address column and are left alone. groupsInfo1 is
		/// not null-checked here.
		/// </summary>
		private void miShowAddress_Click(object sender, EventArgs e)
		{
			if ((sender as MenuItem).Checked)
			{
				(sender as MenuItem).Checked = false;
				if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl1.HideCols[2] = true;
				if (registerController.groupsInfo2 != null && registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl2.HideCols[2] = true;
				if (registerController.groupsInfo3 != null && registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl3.HideCols[2] = true;
			}
			else if (!(sender as MenuItem).Checked)
			{
				(sender as MenuItem).Checked = true;
				if (registerController.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl1.HideCols[2] = false;
				if (registerController.groupsInfo2 != null && registerController.groupsInfo2.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl2.HideCols[2] = false;
				if (registerController.groupsInfo3 != null && registerController.groupsInfo3.type == REG_VIEW_TYPE.VIEW_LIST)
					this.hdtGridControl3.HideCols[2] = false;
			}
			
		}
		#endregion

		#region IHDTSaveable	
		/// <summary>
		/// The getter packs the feature name, form name and controller data into a RegisterData for
		/// saving. The setter rebuilds the controller from a RegisterData and re-initialises the
		/// form. A live (non-reader) controller gets the register-added and data-changed hooks
		/// again, with write buttons enabled. A reader-mode controller uses the saved node/core
		/// layout with buttons off and read-only grids. UpdateGridData(0,0) runs after any
		/// assignment, including a null one.
		/// </summary>
		public virtual FormDataObject FormData
		{
			get
			{
				RegisterData data = new RegisterData(this);
				data.ControllerData = registerController.ControllerData;
				return data;
			}
			set
			{
				if (value != null)
				{
					if (value is RegisterData)
					{
						RegisterData data = value as RegisterData;

						registerController = null;
						registerController = new RegisterController();
						registerController.Init(data.feature);
						registerController.ControllerData = data.ControllerData as RegisterController.RegisterControllerData;

						hdtFeatureController1.ButtonsEnabled = true;
						if (!registerController.ReaderMode)
						{
							// add a listener for AddRegister events
							for (int j = 0; j < Platform.Current.CoresPerNode.Length; j++)
								for (int k = 0; k < Platform.Current.CoresPerNode[j]; k++)
								{
									// Removing before adding keeps one subscription per core even
									// when data is loaded more than once.
									Platform.Current[j, k].RegisterArray.OnAddRegister -= new RegisterList.AddRegisterDelegate(RegisterArray_OnAddRegister);
									Platform.Current[j, k].RegisterArray.OnAddRegister += new RegisterList.AddRegisterDelegate(RegisterArray_OnAddRegister);
								}

							// Only groupsInfo1's objects are hooked for data changes here; a new
							// controller means the objects hooked in the constructor are no longer
							// the ones shown.
							for (int j = 0; j < registerController.groupsInfo1.view.Length; j++)
								for (int i = 0; i < registerController.groupsInfo1.view[j].Length; i++)
									for (int k = 0; k < registerController.groupsInfo1.view[j][i].Length; k++)
										if (registerController.groupsInfo1.view[j][i][k] != null)
											registerController.groupsInfo1.view[j][i][k].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmRegister_OnDataChanged);

							Init(data.feature, registerController);

							hdtFeatureController1.WriteAllEnabled = true;
							hdtFeatureController1.WriteChangeEnabled = true;
							menuItem1Save.Enabled = true;
							hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

							if (CellInDirtyState())
								hdtFeatureController1.WriteChangeEnabled = true;
						}
						else
						{
							// In reader mode the node and core lists come from the saved
							// controller rather than the live platform, so saved data from a
							// different board layout can still be browsed.
							hdtFeatureController1.InitializeNodeCore(registerController.CoresPerNode);
							hdtFeatureController1.ButtonsEnabled = false;
							Init(data.feature, registerController);
							hdtFeatureController1.InitializeNodeCore(registerController.CoresPerNode);
							hdtGridControl1.SetViewState(HDTGridState.READONLY);
							hdtGridControl2.SetViewState(HDTGridState.READONLY);
							hdtGridControl3.SetViewState(HDTGridState.READONLY);
						}
				}
				}
				UpdateGridData(0,0);
			}
		}	
		
		/// <summary>
		/// Plain Save is never offered; SaveForm simply forwards to Save As.
		/// </summary>
		public bool SaveEnabled()
		{
			return false;
		}

		/// <summary>
		/// Save As follows the context menu item, which is turned on after a read or a load.
		/// </summary>
		public bool SaveAsEnabled()
		{
			return menuItem1Save.Enabled;
		}

		/// <summary>
		/// Save the form via SaveAs.
		/// </summary>
		public void SaveFormAs()
		{
			// The filter order sets FilterIndex, which is 1-based: 1 is the controller's own
			// filter (binary RegisterData), 2 is text, and 3 to 5 are Perl refresh, write-changes
			// and write-all scripts. The Perl choices are offered only for a single node and core
			// at USR privilege. These indices assume registerController.Filter adds exactly one
			// description|pattern pair.
			SaveFileDialog saveFile = new SaveFileDialog();

			if (!hdtFeatureController1.AllNodesOrCoresSelected && Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.USR)
				saveFile.Filter = registerController.Filter + "|Text File (*.txt)|*.txt"
					+ "|Perl Refresh File (*.pl)|*.pl"
					+ "|Perl Write Changes File (*.pl)|*.pl"
					+ "|Perl Write All File (*.pl)|*.pl";
			else
				saveFile.Filter = registerController.Filter + "|Text File (*.txt)|*.txt";

			if (saveFile.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Text export covers the selected node and core, or every node and core when
					// an all option is selected in the bar.
					if (saveFile.FilterIndex==2)
					{
						if (!hdtFeatureController1.AllNodesOrCoresSelected)
							registerController.SaveTextFile(true, saveFile.FileName, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), true);
						else
							registerController.SaveAllNodeCoreTextFile(true, saveFile.FileName, true);
					}
					else if (saveFile.FilterIndex==1)
					{
						// Writes the FormData snapshot with BinaryFormatter; LoadFormData reads
						// this format back.
						FileStream stream = new FileStream(saveFile.FileName, FileMode.Create);
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(stream, FormData);
						stream.Close();
					}
					else if (saveFile.FilterIndex==3)
					{
						// Each Perl export writes the script text for the selected node and core
						// through the controller; flushing before closing the file stream makes
						// sure the buffered text reaches the file.
						FileStream f = new FileStream(saveFile.FileName, FileMode.Create, FileAccess.Write);
						StreamWriter s = new StreamWriter(f);
						s.BaseStream.Seek(0, SeekOrigin.End);
						registerController.PerlCodeRefresh(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), s);
						s.Flush();
						f.Close();
					}
					else if (saveFile.FilterIndex == 4)
					{
						FileStream f = new FileStream(saveFile.FileName, FileMode.Create, FileAccess.Write);
						StreamWriter s = new StreamWriter(f);
						s.BaseStream.Seek(0, SeekOrigin.End);
						registerController.PerlCodeWriteChanged(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), s);
						s.Flush();
						f.Close();
					}
					else if (saveFile.FilterIndex == 5)
					{
						FileStream f = new FileStream(saveFile.FileName, FileMode.Create, FileAccess.Write);
						StreamWriter s = new StreamWriter(f);
						s.BaseStream.Seek(0, SeekOrigin.End);
						registerController.PerlCodeWriteAnyway(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), s);
						s.Flush();
						f.Close();
					}
				}
				catch (IOException ioex)
				{
					MessageBox.Show(ioex.Message, "Save Error");
				}
			}
		}

		/// <summary>
		/// Save the form.
		/// </summary>
		public void SaveForm()
		{
			SaveFormAs();
		}

		/// <summary>
		/// Load the form from the file setup by the user.
		/// </summary>
		public void LoadFormData()
		{
			FormUtilities myLoad = new FormUtilities("registers.reg");
			object myData = myLoad.LoadDataFile(registerController.Filter);

			FormData = myData as FormDataObject;

			RefreshRegisters1();
			RefreshRegisters2();
			RefreshRegisters3();
		}
		#endregion

		#region IHDTPrintable
		/// <summary>
		/// Builds a merged print copy of the grids. For each grid, the column 0 texts are taken as
		/// row headers and the row 0 texts as column headers, and CombineGridsControls merges them
		/// into one grid. groupsInfo3's grid is included only when groupsInfo2 exists.
		/// </summary>
		public PrintDocument GetPrintDocument()
		{
			RegisterPrintDocument printDoc = null;

			printGrid = new GridControl();

			ArrayList colHeaders = new ArrayList();
			ArrayList printGrids = new ArrayList();
			ArrayList printHdtGrids = new ArrayList();
			ArrayList rowHeaders = new ArrayList();

			int i;
			for (i=1; i<=hdtGridControl1.RowCount; i++)
				rowHeaders.Add(hdtGridControl1[i, 0].Text);

			ArrayList cHeaders = new ArrayList();
			for (int j = 1; j <=hdtGridControl1.ColCount; j++)
				cHeaders.Add(hdtGridControl1[0, j].Text);

			printGrids.Add(rowHeaders);
			colHeaders.Add(cHeaders);
			printHdtGrids.Add(hdtGridControl1);

			if(registerController.groupsInfo2 != null)
			{
				ArrayList rowHeaders2 = new ArrayList();
				for (i=1; i<=hdtGridControl2.RowCount; i++)
					rowHeaders2.Add(hdtGridControl2[i, 0].Text);

				ArrayList cHeaders2 = new ArrayList();
				for (int j = 1; j <=hdtGridControl2.ColCount; j++)
					cHeaders2.Add(hdtGridControl2[0, j].Text);

				printGrids.Add(rowHeaders2);
				colHeaders.Add(cHeaders2);
				printHdtGrids.Add(hdtGridControl2);

				if(registerController.groupsInfo3 != null)
				{
					ArrayList rowHeaders3 = new ArrayList();
					for (i=1; i<=hdtGridControl3.RowCount; i++)
						rowHeaders3.Add(hdtGridControl3[i, 0].Text);

					ArrayList cHeaders3 = new ArrayList();
					for (int j = 1; j <=hdtGridControl3.ColCount; j++)
						cHeaders3.Add(hdtGridControl3[0, j].Text);

					printGrids.Add(rowHeaders3);
					colHeaders.Add(cHeaders3);
					printHdtGrids.Add(hdtGridControl3);
				}
			}

			printGrid = FormUtilities.CombineGridsControls(printGrids, colHeaders, printHdtGrids);

			printGrid.Location = new System.Drawing.Point(0, 0);
			printGrid.Name = "printGrid";
			printGrid.Size = new System.Drawing.Size(0, 0);
			// The print grid needs a parent for column auto-sizing and printing to work; its zero
			// size keeps it off screen.
			this.Controls.Add(printGrid);
			

			for (int j = 0; j <= printGrid.ColCount; j++)
				printGrid.ColWidths.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col(j), Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);

			this.printGrid.Properties.ColHeaders = false;
			this.printGrid.Properties.RowHeaders = false;

			// While printing, row 0 and column 0 are given zero size, so the header row and column
			// are left off the page.
			this.printGrid.QueryColWidth +=new GridRowColSizeEventHandler(printGrid_QueryColWidth);
			this.printGrid.QueryRowHeight +=new GridRowColSizeEventHandler(printGrid_QueryRowHeight);
			printDoc = new RegisterPrintDocument(printGrid, true);

			return printDoc;
		}

		/// <summary>
		/// Print document over the merged grid; page printing is passed to the base grid printer as
		/// is.
		/// </summary>
		public class RegisterPrintDocument:GridPrintDocument
		{
			private GridControlBase grid1;
			
			public RegisterPrintDocument(GridControlBase grid1, bool printPreview):
				base (grid1, printPreview)
			{
				this.grid1 = grid1;
			}

			protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs ev)
			{
				base.OnPrintPage (ev);
			}
		}
		#endregion

		private void menu1ItemSave_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}
		
		private void menu1Load_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}


		/// <summary>
		/// Applies only while PrintingMode is on, so the same grid keeps normal sizes on screen.
		/// </summary>
		private void printGrid_QueryColWidth(object sender, GridRowColSizeEventArgs e)
		{
			if (printGrid.PrintingMode)
			{
				if (e.Index == 0)
				{
					e.Size = 0;
					e.Handled = true;
				}
			}
		}

		private void printGrid_QueryRowHeight(object sender, GridRowColSizeEventArgs e)
		{
			if (printGrid.PrintingMode)
			{
				if (e.Index == 0)
				{
					e.Size = 0;
					e.Handled = true;
				}
			}
		} 
				
		
		private void menuItem1Zero_Click(object sender, System.EventArgs e)
		{
			try
			{
				(this.currentGrid[currentGrid.CurrentCell.RowIndex, currentGrid.CurrentCell.ColIndex].Tag as HDTGridTextBoxObject).Data = "0";
			}
			catch {}
		}

		private void menuItem1AllZero_Click(object sender, System.EventArgs e)
		{
			for(int i=1;i<=this.currentGrid.RowCount;i++)
				for(int j=1;j<=this.currentGrid.ColCount;j++)
				{
					if (this.currentGrid[i,j].Tag is HDTGridTextBoxObject)
						(this.currentGrid[i,j].Tag as HDTGridTextBoxObject).Data = "0";
				}
		}

		private void menuItem2AllZero_Click(object sender, System.EventArgs e)
		{
			for (int i=1; i<=this.hdtGridControl2.RowCount;i++)
				for (int j=1;j<=this.hdtGridControl2.ColCount;j++)
				{
					if (this.hdtGridControl2[i,j].Tag is HDTGridTextBoxObject)
						(this.hdtGridControl2[i,j].Tag as HDTGridTextBoxObject).Data = "0";
				}
		}

		private void menuItem3AllZero_Click(object sender, System.EventArgs e)
		{
			for(int i=1;i<=this.hdtGridControl3.RowCount;i++)
				for(int j=1;j<=this.hdtGridControl3.ColCount;j++)
				{
					if (this.hdtGridControl3[i,j].Tag is HDTGridTextBoxObject)
						(this.hdtGridControl3[i,j].Tag as HDTGridTextBoxObject).Data = "0";
				}
		}

		/// <summary>
		/// A left click on a header cell (row 0, column greater than 0) sorts this grid by that
		/// column; clicks on data cells and on the corner cell do nothing.
		/// </summary>
		private void hdtGridControl1_CellClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			if (e.MouseEventArgs.Button == MouseButtons.Left)
			{
				if (e.RowIndex==0 && e.ColIndex > 0 )
					FormUtilities.SortGridByColumn(this.hdtGridControl1, e.ColIndex);
			}
		}

		private void hdtGridControl2_CellClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			if (e.MouseEventArgs.Button == MouseButtons.Left)
			{
				if (e.RowIndex==0 && e.ColIndex > 0 )
					FormUtilities.SortGridByColumn(this.hdtGridControl2, e.ColIndex);
			}
		}

		private void hdtGridControl3_CellClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			if (e.MouseEventArgs.Button == MouseButtons.Left)
			{
				if (e.RowIndex==0 && e.ColIndex > 0 )
					FormUtilities.SortGridByColumn(this.hdtGridControl3, e.ColIndex);
			}
		}

		/// <summary>
		/// A register added to any core is added to the controller's lists, and Init then re-sizes
		/// the grids for the new slot. The grids are re-bound only when a single node and core is
		/// selected, because an all-nodes or all-cores view has no single core to show.
		/// </summary>
		private void RegisterArray_OnAddRegister(Register sender, RegisterArgs e)
		{
			registerController.AddRegisterToList(sender);
			Init(featureName, registerController);
			if (!hdtFeatureController1.AllNodesOrCoresSelected)
				UpdateGridData(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
		}

		/// <summary>
		/// True if any grid cell holds a READWRITE register object whose value is still INITIAL,
		/// that is, never read or set. Read-only registers are ignored. Every Write All handler
		/// uses this to block writing unset values.
		/// </summary>
		protected bool CellInInitialState()
		{
			foreach (System.Windows.Forms.Control c in this.panel1.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.INITIAL && (g[i,k].Tag as HDTGridObject).AccessPriv == ACCESS_RIGHT.READWRITE)
								return true;
				}
			foreach (System.Windows.Forms.Control c in this.panel2.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.INITIAL && (g[i,k].Tag as HDTGridObject).AccessPriv == ACCESS_RIGHT.READWRITE)
								return true;
				}
			foreach (System.Windows.Forms.Control c in this.panel3.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.INITIAL && (g[i,k].Tag as HDTGridObject).AccessPriv == ACCESS_RIGHT.READWRITE)
								return true;
				}
			return false;
		}

		/// <summary>
		/// True as soon as any bound register object in the three panels is DIRTY; used to turn
		/// Write Changes back on after a re-bind or a load.
		/// </summary>
		protected bool CellInDirtyState()
		{
			foreach (System.Windows.Forms.Control c in this.panel1.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.DIRTY)
								return true;
				}
			foreach (System.Windows.Forms.Control c in this.panel2.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.DIRTY)
								return true;
				}
			foreach (System.Windows.Forms.Control c in this.panel3.Controls)
				if (c is HDTGridControl)
				{
					HDTGridControl g = (c as HDTGridControl);
					for (int i = 1; i <= g.RowCount; i++)
						for (int k = 1; k <= g.ColCount; k++)
							if (g[i,k].Tag is HDTGridObject && (g[i,k].Tag as HDTGridObject).DataState == VALUE_STATUS.DIRTY)
								return true;
				}
			return false;
		}

		/// <summary>
		/// Only turns Write Changes on; the write handlers turn it off again.
		/// </summary>
		private void FrmRegister_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (gridObject.DataState == VALUE_STATUS.DIRTY)
				hdtFeatureController1.WriteChangeEnabled = true;
		}

		/// <summary>
		/// Records the right-clicked grid before the shared context menu opens, since the menu
		/// itself does not say which grid it was opened on.
		/// </summary>
		private void hdtGridControl1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				currentGrid = hdtGridControl1;
		}
		
		private void hdtGridControl2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				currentGrid = hdtGridControl2;
		}

		private void hdtGridControl3_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				currentGrid = hdtGridControl3;
		}

		/// <summary>
		/// Turns off every context menu item, separators included, which blocks Load, Save As and
		/// the address toggle from the menu.
		/// </summary>
		public void DisableControls()
		{
			for (int i = 0; i < this.contextMenuGrid.MenuItems.Count; i++)
				this.contextMenuGrid.MenuItems[i].Enabled = false;
		}

		/// <summary>
		/// Perl export for the selected node and core; passes false as the extra fourth argument,
		/// which Save As with filter 5 does not pass.
		/// </summary>
		public void SaveToPerlWriteAll(StreamWriter streamWriter)
		{
			registerController.PerlCodeWriteAnyway(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), streamWriter, false);
		}


		/// <summary>
		/// Lets the host reach the node/core selector and the write buttons.
		/// </summary>
		public HDTFeatureController HDTFeatureController { get { return hdtFeatureController1; }}

		
		#region JTAG Events - added for REGISTER interface that refreshes the GUI on single stepping when "sync" option is selected
		
		/// <summary>
		/// This method is invoked when a single step is performed.
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void OnSingleStep(object sender, JTagArgs e)
		{
			// When the feature's single-step sync option is on, every core of every node is read
			// again after a step. The column refits run once, after all the reads.
			bool refreshSynchWithSingleStep = PropertyPage.GetBool(this.featureName, "Refresh sync with Single Step");
			// Just do a refresh if single stepping is enabled.
			if ( refreshSynchWithSingleStep )
			{
				for (int nodeID=0; nodeID<(Platform.Current).Count; nodeID++)
					for (int coreID=0; coreID<Platform.Current[nodeID].Count; coreID++)
						registerController.Read(nodeID, coreID);
								RefreshRegisters1();
								RefreshRegisters2();
								RefreshRegisters3();
			}

		}

		/// <summary>
		/// This method is invoked when the dbready signal changes.
		/// </summary>
		/// <param name="state">New dbready state</param>
		private void OnDBReadyChanged(DBReadyState state)
		{
			// Don't sync if nothing is selected
			bool refreshSynchWithHDTOn = PropertyPage.GetBool(this.featureName, "Refresh sync with HDT On");
			// Each option selects cores by DBReady state. With only "HDT On" set, a core whose
			// DBReadyState is true is read and a false one is skipped; with both set every core is
			// read. Columns are refit once after the loop.
			bool refreshSynchWithHDTOff = PropertyPage.GetBool(this.featureName, "Refresh sync with HDT Off");
			if (refreshSynchWithHDTOn || refreshSynchWithHDTOff)
			{
				for (int nodeID=0; nodeID<Platform.Current.Count; nodeID++)
				{
					for (int coreID=0; coreID<Platform.Current[nodeID].Count; coreID++)
					{
						if (((Platform.Current[nodeID,coreID]).DBReadyState && (refreshSynchWithHDTOn != false))
							|| (!(Platform.Current[nodeID,coreID]).DBReadyState && (refreshSynchWithHDTOff != false)) )
						{
							registerController.Read(nodeID, coreID);
						}
					}
				}
								RefreshRegisters1();
								RefreshRegisters2();
								RefreshRegisters3();
			}

		}
		#endregion

		/// <summary>
		/// Mnemonic keys are tried first, so an underlined shortcut on a control is handled before
		/// normal dialog-key processing.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if (ProcessMnemonic(charCode))
			{
				return true;
			}
			return base.ProcessDialogChar(charCode);
		}

		/// <summary>
		/// JTagLib, JTagOperation and the platform cores live longer than this form, so the
		/// handlers are removed to stop events reaching a closed form. Then the controller is
		/// disposed.
		/// </summary>
		private void FrmRegister_Closed(object sender, EventArgs e)
		{
			// remove the listener for single step refreshes
			LANLETRA.HDT.Functions.JTAG.JTagLib.Current.OnSingleStep -= new LANLETRA.HDT.Functions.JTAG.JTagLib.JTagDelegate(OnSingleStep);
			LANLETRA.HDT.Functions.JTAG.JTagOperation.OnDBReadyAssertedAll -=new LANLETRA.HDT.Functions.JTAG.JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
			// remove the listener for AddRegister events
			for (int j = 0; j < Platform.Current.CoresPerNode.Length; j++)
				for (int k = 0; k < Platform.Current.CoresPerNode[j]; k++)
					Platform.Current[j, k].RegisterArray.OnAddRegister -= new RegisterList.AddRegisterDelegate(RegisterArray_OnAddRegister);
			registerController.Dispose();

		}
	}
}
