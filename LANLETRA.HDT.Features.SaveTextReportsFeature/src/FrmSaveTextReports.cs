/*
 * Lets the user pick what goes into a text report: register groups, a memory dump, a disassembly
 * range, caches and a PCI device with a bus range. It then writes the report to a file, either for
 * one node and core or for every node and core. Grid cells act as check boxes whose text is "1" or
 * "0", and changes are copied into the working controller STRController. The compact register cell
 * at row 1, column 2 and the other check cells shut each other out. The constructor loads the
 * caller's controller into the view through SetupView, and buOK_Click copies choices back into it.
 * FormData wraps the working controller in SaveTextReportsData, which SaveFormAs writes with
 * BinaryFormatter and LoadFormData reads back through the FormData setter.
 */
namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	using System;
	using System.Drawing;
	using LANLETRA.HDT.HDTLib;
	using LANLETRA.HDT.Functions;
	using LANLETRA.HDT.Functions.HDTProperties;
	using LANLETRA.HDT.Functions.PCB;
	using LANLETRA.HDT.Functions.Memory;
	using System.Collections.Specialized;
	using LANLETRA.HDT.Features.Registers;
	using Syncfusion.Windows.Forms.Grid;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FrmSaveTextReports.
	/// </summary>
	public class FrmSaveTextReports : System.Windows.Forms.Form, LANLETRA.HDT.HDTLib.IHDTForm, LANLETRA.HDT.HDTLib.IHDTSaveable, LANLETRA.HDT.HDTLib.IHDTFeatureController
    {
        #region Member Variables

        protected LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
		protected System.Windows.Forms.Button buExportReport;
		/// <summary>
		/// Working controller that every grid edit, drop-down and export in this form reads and
		/// writes.
		/// </summary>
		private SaveTextReportsController STRController = null;
		/// <summary>
		/// Controller handed in by the caller; it receives the working choices only in buOK_Click.
		/// </summary>
		private SaveTextReportsController prevSTRController = null;
		protected System.Windows.Forms.Button buOK;
		protected System.Windows.Forms.Button buCancel;
        private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Passed to SaveTextReportsData and used as the property page key when restoring the node
		/// and core.
		/// </summary>
		private string featureName;
		/// <summary>
		/// Gives the address range for the memory dump; its memory object is rebuilt from the input
		/// just before saving or exporting.
		/// </summary>
		private MemoryAddressInput memAddressInputDump;
		/// <summary>
		/// Gives the address range for the disassembly, rebuilt the same way as the dump input.
		/// </summary>
		private MemoryAddressInput memAddressInputDisassembly;
        /// <summary>
        /// Eight rows by seven columns of option cells; the handlers address each option by its
        /// fixed row and column.
        /// </summary>
        private HDTGridControl saveTextGrid;
		protected System.Windows.Forms.TextBox tbFileName;
		private System.Windows.Forms.Button buFileBrowse;
		private System.Windows.Forms.Label label1;
        /// <summary>
        /// Single cell holding the columns-per-line count, kept at 1 or more by
        /// gridControl1_CurrentCellChanged.
        /// </summary>
        private GridControl gridControl1;
		private System.Windows.Forms.CheckBox cbRegsOnly;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors
		/// <summary>
		/// SetupView runs after InitializeComponent because it writes into grid cells and address
		/// inputs that InitializeComponent creates.
		/// </summary>
		public FrmSaveTextReports(string featureName, SaveTextReportsController controller)
		{
			//
			// Required for Windows Form Designer support
			//

			InitializeComponent();
			this.featureName = featureName;

			// The caller's controller is only read here; edits go to the fresh STRController until
			// buOK_Click copies them back.
			prevSTRController = controller;
			STRController = new SaveTextReportsController();
			// Ticks the cells for the flags set in the caller's controller and copies those flags
			// into STRController.
			SetupView(prevSTRController);
            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
            // Overrides the lighter background set in InitializeComponent so the grid matches the
            // form colour.
            saveTextGrid.Properties.BackgroundColor = SystemColors.Control;
            // Restores the node and core stored for this feature under the "Open with Node" and
            // "Open with Core" property page keys.
            hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(featureName, "Open with Node"), PropertyPage.GetCore(featureName, "Open with Core"));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose, not from the finalizer path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Constructors

		#region Designer generated code
		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmSaveTextReports));
            Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.saveTextGrid = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buExportReport = new System.Windows.Forms.Button();
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.memAddressInputDump = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbRegsOnly = new System.Windows.Forms.CheckBox();
            this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.tbFileName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buFileBrowse = new System.Windows.Forms.Button();
            this.memAddressInputDisassembly = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
            ((System.ComponentModel.ISupportInitialize)(this.saveTextGrid)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = false;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 449);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(704, 21);
            this.hdtFeatureController1.TabIndex = 0;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = false;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = false;
            // 
            // saveTextGrid
            // 
            this.saveTextGrid.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
            this.saveTextGrid.BackColor = System.Drawing.SystemColors.Control;
            this.saveTextGrid.ColCount = 7;
            this.saveTextGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("saveTextGrid.ColWidths")));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(3, 1, 3, 7));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(5, 1, 5, 7));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(6, 4, 6, 5));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(7, 1, 7, 7));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(4, 1, 4, 5));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 1, 2, 5));
            this.saveTextGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(8, 6, 8, 7));
            this.saveTextGrid.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("saveTextGrid.Data")));
            this.saveTextGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
            this.saveTextGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.saveTextGrid.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.saveTextGrid.Location = new System.Drawing.Point(8, 7);
            this.saveTextGrid.Name = "saveTextGrid";
            this.saveTextGrid.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.saveTextGrid.Properties.ColHeaders = false;
            this.saveTextGrid.Properties.GridLineColor = System.Drawing.SystemColors.ControlDark;
            this.saveTextGrid.Properties.RowHeaders = false;
            this.saveTextGrid.RowCount = 8;
            this.saveTextGrid.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("saveTextGrid.RowHeights")));
            this.saveTextGrid.ScrollFrozen = false;
            this.saveTextGrid.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left;
            this.saveTextGrid.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.GreenRectangleBorder;
            this.saveTextGrid.Size = new System.Drawing.Size(602, 297);
            this.saveTextGrid.TabIndex = 1;
            gridStyleInfo1.CellAppearance = Syncfusion.Windows.Forms.Grid.GridCellAppearance.Flat;
            gridStyleInfo1.CheckBoxOptions.FlatLook = false;
            this.saveTextGrid.TableStyle = gridStyleInfo1;
            this.saveTextGrid.Text = "hdtGridControl1";
            this.saveTextGrid.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.saveTextGrid.CurrentCellChanged += new System.EventHandler(this.saveTextGrid_CurrentCellChanged);
            this.saveTextGrid.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.saveTextGrid_CellButtonClicked);
            this.saveTextGrid.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(this.saveTextGrid_CurrentCellCloseDropDown);
            // 
            // buExportReport
            // 
            this.buExportReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buExportReport.Enabled = false;
            this.buExportReport.Location = new System.Drawing.Point(1, 447);
            this.buExportReport.Name = "buExportReport";
            this.buExportReport.Size = new System.Drawing.Size(108, 23);
            this.buExportReport.TabIndex = 3;
            this.buExportReport.Text = "Export Report";
            this.buExportReport.Click += new System.EventHandler(this.buExportReport_Click);
            // 
            // buOK
            // 
            this.buOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buOK.Enabled = false;
            this.buOK.Location = new System.Drawing.Point(0, 448);
            this.buOK.Name = "buOK";
            this.buOK.TabIndex = 4;
            this.buOK.Text = "OK";
            this.buOK.Visible = false;
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buCancel.Location = new System.Drawing.Point(88, 448);
            this.buCancel.Name = "buCancel";
            this.buCancel.TabIndex = 5;
            this.buCancel.Text = "Cancel";
            this.buCancel.Visible = false;
            // 
            // memAddressInputDump
            // 
            this.memAddressInputDump.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
            this.memAddressInputDump.AutoPhysType = false;
            this.memAddressInputDump.core = null;
            this.memAddressInputDump.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.memAddressInputDump.Location = new System.Drawing.Point(12, 47);
            this.memAddressInputDump.Name = "memAddressInputDump";
            this.memAddressInputDump.Size = new System.Drawing.Size(538, 59);
            this.memAddressInputDump.TabIndex = 6;
            this.memAddressInputDump.UseDisplaySize = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.cbRegsOnly);
            this.panel1.Controls.Add(this.gridControl1);
            this.panel1.Controls.Add(this.tbFileName);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.buFileBrowse);
            this.panel1.Controls.Add(this.memAddressInputDump);
            this.panel1.Controls.Add(this.memAddressInputDisassembly);
            this.panel1.Controls.Add(this.saveTextGrid);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(704, 440);
            this.panel1.TabIndex = 7;
            // 
            // cbRegsOnly
            // 
            this.cbRegsOnly.Location = new System.Drawing.Point(463, 343);
            this.cbRegsOnly.Name = "cbRegsOnly";
            this.cbRegsOnly.Size = new System.Drawing.Size(104, 17);
            this.cbRegsOnly.TabIndex = 11;
            this.cbRegsOnly.Text = "Registers Only";
            this.cbRegsOnly.Visible = false;
            this.cbRegsOnly.CheckedChanged += new System.EventHandler(this.cbRegsOnly_CheckedChanged);
            // 
            // gridControl1
            // 
            this.gridControl1.ColCount = 1;
            this.gridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridControl1.ColWidths")));
            this.gridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gridControl1.Data")));
            this.gridControl1.Location = new System.Drawing.Point(448, 25);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Properties.ColHeaders = false;
            this.gridControl1.ResizeRowsBehavior = Syncfusion.Windows.Forms.Grid.GridResizeCellsBehavior.None;
            this.gridControl1.RowCount = 1;
            this.gridControl1.Size = new System.Drawing.Size(141, 21);
            this.gridControl1.TabIndex = 10;
            this.gridControl1.Text = "gridControl1";
            this.gridControl1.CurrentCellChanged += new System.EventHandler(this.gridControl1_CurrentCellChanged);
            // 
            // tbFileName
            // 
            this.tbFileName.Location = new System.Drawing.Point(111, 262);
            this.tbFileName.Name = "tbFileName";
            this.tbFileName.Size = new System.Drawing.Size(333, 20);
            this.tbFileName.TabIndex = 7;
            this.tbFileName.Text = "";
            this.tbFileName.TextChanged += new System.EventHandler(this.tbFileName_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 268);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 23);
            this.label1.TabIndex = 9;
            this.label1.Text = "Full Path File Name:";
            // 
            // buFileBrowse
            // 
            this.buFileBrowse.Location = new System.Drawing.Point(447, 261);
            this.buFileBrowse.Name = "buFileBrowse";
            this.buFileBrowse.TabIndex = 8;
            this.buFileBrowse.Text = "Browse...";
            this.buFileBrowse.Click += new System.EventHandler(this.buFileBrowse_Click);
            // 
            // memAddressInputDisassembly
            // 
            this.memAddressInputDisassembly.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
            this.memAddressInputDisassembly.AutoPhysType = false;
            this.memAddressInputDisassembly.core = null;
            this.memAddressInputDisassembly.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.memAddressInputDisassembly.Location = new System.Drawing.Point(12, 140);
            this.memAddressInputDisassembly.Name = "memAddressInputDisassembly";
            this.memAddressInputDisassembly.Size = new System.Drawing.Size(538, 59);
            this.memAddressInputDisassembly.TabIndex = 6;
            this.memAddressInputDisassembly.UseDisplaySize = false;
            // 
            // FrmSaveTextReports
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(704, 470);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buExportReport);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.hdtFeatureController1);
            this.Name = "FrmSaveTextReports";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.saveTextGrid)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
		#endregion

		#region Interface implementations
		#region IHDTSaveable
		/// <summary>
		/// Returns false, so Save is not offered through this check even though SaveForm works.
		/// </summary>
		public bool SaveEnabled() 
		{
			return false;
		}

		public bool SaveAsEnabled() 
		{
			return false;
		}

		/// <summary>
		/// Getting FormData first refreshes the memory objects for checked dump and disassembly
		/// items, so the file holds the current address ranges.
		/// </summary>
		public void SaveFormAs()
		{
			SaveFileDialog know = new SaveFileDialog();
			know.Filter = "Save Text Reports File (*.str)|*.str";
			
			if (know.ShowDialog()==DialogResult.OK) 
			{
				try
				{					
					// FileMode.Create replaces any file already at the chosen path.
					System.IO.FileStream file = new System.IO.FileStream(know.FileName,FileMode.Create);
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					
					b.Serialize(file, this.FormData);
					
					file.Close();
				}
				catch (System.IO.IOException fe)
				{
                    // Only I/O errors reach this message box; other exceptions pass to the caller.
                    System.Windows.Forms.MessageBox.Show(fe.Message, "Save Error");
				}
			}
		}

		public void SaveForm()
		{
			// Always shows the file dialog, because no remembered file name is kept.
			this.SaveFormAs();
		}
		#endregion

		#region IHDTForm
		public void LoadFormData() 
		{
			FormUtilities fu = new FormUtilities("savetext.str");
			object o = fu.LoadDataFile("Save Text Reports File (*.str)|*.str");
			
			// The `is` test also rejects null, so a cancelled or unreadable load leaves the form
			// unchanged.
			if (o != null && o is FormDataObject)
				this.FormData = o as FormDataObject;
		}


		public FormDataObject FormData
		{ 
			// Called when saving this form's data.  Lets it create its own data obj.
			get
			{
				// Base data carries the feature name and form name; the controller is attached
				// below.
				SaveTextReportsData myData = new SaveTextReportsData(this);
		
				// Memory objects are rebuilt only for checked items; unchecked ones keep whatever
				// object the controller already holds.
				if (this.STRController.MemoryDumpChecked)
				{
					this.STRController.MemObject = memAddressInputDump.CreateMemObj( true );
				}
				if (this.STRController.MemoryDisasmChecked)
				{
					this.STRController.DisasmObject = memAddressInputDisassembly.CreateMemObj( true );
				}
				myData.data = this.STRController;
				return myData;
			}

			set
			{
				try 
				{
					// A value that is not SaveTextReportsData becomes null through `as`, and
					// SetupView then throws on con.GPRChecked before touching the grid; the empty
					// catch swallows that and the view stays as it was.
					this.SetupView(((FormDataObject)value as SaveTextReportsData).data);
				}
				catch 
				{
				}
				return;
			}
		}
		#endregion
		#endregion

		#region Helpers
		/// <summary>
		/// Flags are copied only when true, so a flag already set in STRController is never cleared
		/// here. Each ticked item also disables the compact cell at row 1, column 2.
		/// </summary>
		private void SetupView(SaveTextReportsController con)
		{
			if (con.GPRChecked)
			{
                this.saveTextGrid[1, 1].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.GPRChecked = true;
			}

			// Compact register output excludes every other check cell, so all of them are disabled
			// while it is ticked.
			if (con.GPRCompactChecked)
			{
                this.saveTextGrid[1, 2].Text = "1";
                this.saveTextGrid[1, 1].Enabled = false;
                this.saveTextGrid[1, 3].Enabled = false;
                this.saveTextGrid[1, 4].Enabled = false;
                this.saveTextGrid[1, 5].Enabled = false;
                this.saveTextGrid[2, 1].Enabled = false;
                this.saveTextGrid[4, 1].Enabled = false;
                this.saveTextGrid[6, 1].Enabled = false;
                this.saveTextGrid[6, 2].Enabled = false;
                this.saveTextGrid[6, 3].Enabled = false;
                this.saveTextGrid[6, 4].Enabled = false;
                this.saveTextGrid[8, 1].Enabled = false;
                STRController.GPRCompactChecked = true;
			}

			if (con.rIPChecked)
			{
                this.saveTextGrid[1, 3].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.rIPChecked = true;
			}

			// Outside PHASE2 builds the SBR cell becomes static text and the SBR flag is forced
			// off, whatever the saved choice was.
			if (Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.PHASE2) 
            {
                this.saveTextGrid[1, 4].CellType = "Static";
                STRController.SBRChecked = false;
			} 
			else if ( con.SBRChecked == true )
			{
                this.saveTextGrid[1, 4].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.SBRChecked = true;
			}

			if (con.MSRChecked)
			{
                this.saveTextGrid[1, 5].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.MSRChecked = true;
			}

			if (con.MemoryDumpChecked)
			{
                this.saveTextGrid[2, 1].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.MemoryDumpChecked = true;
			}
			
			if (con.MemoryDisasmChecked)
			{
                this.saveTextGrid[4, 1].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.MemoryDisasmChecked = true;
			}

			if( con.PCIDeviceChecked )
			{
                this.saveTextGrid[8, 1].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.PCIDeviceChecked = true;
			}

			if (con.ICacheChecked)
			{
				
                this.saveTextGrid[6, 1].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.ICacheChecked = true;
			}
			
			if (con.DCacheChecked)
			{
                this.saveTextGrid[6, 2].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.DCacheChecked = true;
			}
			
			if (con.L2CacheChecked)
			{
                this.saveTextGrid[6, 3].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.L2CacheChecked = true;
			}

			if (con.RefreshCacheChecked)
			{
                this.saveTextGrid[6, 4].Text = "1";
                this.saveTextGrid[1, 2].Enabled = false;
                STRController.RefreshCacheChecked = true;
			}

			// Disassembly mode choices; saveTextGrid_CurrentCellCloseDropDown casts the chosen
			// index straight to OP_MODE, so this order is tied to that enum's values.
			this.saveTextGrid[4, 7].ChoiceList = new StringCollection();
            this.saveTextGrid[4, 7].ChoiceList.Add("16");
            this.saveTextGrid[4, 7].ChoiceList.Add("32");
            this.saveTextGrid[4, 7].ChoiceList.Add("64");
            this.saveTextGrid[4, 7].ChoiceList.Add("Auto");

			// With no saved range, each address input starts from core 0 of node 0 of the current
			// platform.
			if (con.MemObject != null) 
			{
				memAddressInputDump.Init(con.MemObject, true);
			} 
			else 
			{
				memAddressInputDump.Init(Platform.Current[0,0], true);
			}

			if (con.DisasmObject != null) 
			{
				memAddressInputDisassembly.Init(con.DisasmObject, false);
			} 
			else 
			{
				memAddressInputDisassembly.Init(Platform.Current[0,0], false);
			}

			// Both display drop-downs are reset to their defaults each time a view is set up;
			// saved choices for them are not shown.
			this.saveTextGrid[4, 7].Text = "Auto";
			con.DisasmOpMode = OP_MODE.AUTO;

			this.saveTextGrid[2, 7].Text = "8 Bit";
			con.MemDisplaySize = 8;

			// The PCI bus start and end cells show the controller's numbers, and the same numbers
			// go into STRController.
			this.saveTextGrid[8, 3].Text = con.PCIDeviceBusStart.ToString();
			this.saveTextGrid[8, 5].Text = con.PCIDeviceBusEnd.ToString();
			STRController.PCIDeviceBusStart = con.PCIDeviceBusStart;
			STRController.PCIDeviceBusEnd = con.PCIDeviceBusEnd;
		}

		/// <summary>
		/// Reads the text of the cell that just changed, then branches by column and row. A "1"
		/// ticks the option, clears and disables the compact cell, and sets the flag. A "0" clears
		/// the flag and re-enables the compact cell once no check cell is ticked. For example,
		/// ticking MSR at row 1, column 5 disables the compact cell; unticking it with nothing else
		/// ticked enables it again.
		/// </summary>
		private void saveTextGrid_CurrentCellChanged(object sender, EventArgs e) 
		{
            GridCurrentCell curcell = this.saveTextGrid.CurrentCell;
            string currentValue = saveTextGrid[curcell.RowIndex, curcell.ColIndex].Text;
			
			if (curcell.ColIndex == 1) 
			{
				if (curcell.RowIndex == 1)
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.GPRChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.GPRChecked = false;
					}
				}

				// Row 2, column 1 is the memory dump option.
				if (curcell.RowIndex == 2)
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.MemoryDumpChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.MemoryDumpChecked = false;
					}
				}

				// Row 4, column 1 is the disassembly option.
				if (curcell.RowIndex == 4)
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.MemoryDisasmChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.MemoryDisasmChecked = false;
					}
				}

				// Row 8, column 1 is the PCI device option.
				if (curcell.RowIndex == 8) 
				{
					if (currentValue == "1")
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.PCIDeviceChecked = true;
					}

					if (currentValue == "0")
					{
						if (AllProcRegsUnchecked())
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.PCIDeviceChecked = false;
					}
				}
			} 
			else if (curcell.ColIndex == 2) 
			{
				if (curcell.RowIndex == 1) 
				{
					// Ticking compact output clears and disables every other check cell and resets
					// the register, cache and PCI flags in STRController.
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 1].Text = "0";
                        saveTextGrid[1, 1].Enabled = false;
                        saveTextGrid[1, 3].Text = "0";
                        saveTextGrid[1, 3].Enabled = false;
                        saveTextGrid[1, 4].Text = "0";
                        saveTextGrid[1, 4].Enabled = false;
                        saveTextGrid[1, 5].Text = "0";
                        saveTextGrid[1, 5].Enabled = false;

                        saveTextGrid[6, 1].Text = "0";
                        saveTextGrid[6, 2].Text = "0";
                        saveTextGrid[6, 3].Text = "0";
                        saveTextGrid[6, 4].Text = "0";
                        saveTextGrid[6, 1].Enabled = false;
                        saveTextGrid[6, 2].Enabled = false;
                        saveTextGrid[6, 3].Enabled = false;
                        saveTextGrid[6, 4].Enabled = false;
                        STRController.ICacheChecked = false;
                        STRController.DCacheChecked = false;
                        STRController.L2CacheChecked = false;
                        STRController.RefreshCacheChecked = false;

                        saveTextGrid[2, 1].Text = "0";
                        saveTextGrid[2, 1].Enabled = false;
                        saveTextGrid[2, 1].Text = "0";
                        saveTextGrid[2, 1].Enabled = false;

                        saveTextGrid[4, 1].Text = "0";
                        saveTextGrid[4, 1].Enabled = false;

                        saveTextGrid[8, 1].Text = "0";
                        saveTextGrid[8, 1].Enabled = false;
                        
                        STRController.GPRChecked = false;
                        STRController.rIPChecked = false;
                        STRController.SBRChecked = false;
                        STRController.MSRChecked = false;
                        STRController.PCIDeviceChecked = false;
                        STRController.GPRCompactChecked = true;
					}

					if (currentValue == "0") 
					{
						// Everything else is re-enabled only when AllProcRegsUnchecked finds no
						// "1", which by now includes this cell's own "0".
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 1].Enabled = true;
                            saveTextGrid[1, 3].Enabled = true;
                            saveTextGrid[1, 4].Enabled = true;
                            saveTextGrid[1, 5].Enabled = true;

                            saveTextGrid[2, 1].Enabled = true;
                            saveTextGrid[2, 1].Enabled = true;
                            saveTextGrid[4, 1].Enabled = true;
                            saveTextGrid[8, 1].Enabled = true;

                            saveTextGrid[6, 1].Enabled = true;
                            saveTextGrid[6, 2].Enabled = true;
                            saveTextGrid[6, 3].Enabled = true;
                            saveTextGrid[6, 4].Enabled = true;

						}
						STRController.GPRCompactChecked = false;
					}
				}
			} 
			else if (curcell.ColIndex == 3) 
			{
				if (curcell.RowIndex == 1) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.rIPChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.rIPChecked = false;
					}
				}
				else if (curcell.RowIndex == 8) 
				{
                    // Reads the editor's text rather than the cell's Text. Any parse failure, such
                    // as letters, stores 0, so "12" gives 12 and "ab" gives 0.
                    currentValue = (curcell.Renderer as GridMaskEditCellRenderer).ControlText;
					try
					{
						this.STRController.PCIDeviceBusStart = Convert.ToInt32(currentValue, 10);
					}
					catch
					{
						this.STRController.PCIDeviceBusStart = 0;
					}
				}
			} 
			else if (curcell.ColIndex == 4) 
			{
				if (curcell.RowIndex == 1) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.SBRChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;						
                        }

						STRController.SBRChecked = false;
					}
				}
			} 
			else if (curcell.ColIndex == 5) 
			{
				if (curcell.RowIndex == 1) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.MSRChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.MSRChecked = false;
					}
				}
				else if (curcell.RowIndex == 8)
				{
					// Same parsing as the bus start: unreadable text stores 0 as the end bus.
					currentValue = (curcell.Renderer as GridMaskEditCellRenderer).ControlText;
					try
					{
						this.STRController.PCIDeviceBusEnd = Convert.ToInt32(currentValue, 10);
					}
					catch
					{
						this.STRController.PCIDeviceBusEnd = 0;
					}
				}
			}

			// Cache cells sit in row 6, which none of the column branches above handles, so they
			// are checked here after that chain.
			if (curcell.RowIndex == 6) 
			{
				if (curcell.ColIndex == 1) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.ICacheChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.ICacheChecked = false;
					}
				}

				if (curcell.ColIndex == 2) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.DCacheChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.DCacheChecked = false;
					}
				}

				if (curcell.ColIndex == 3) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.L2CacheChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.L2CacheChecked = false;
					}
				}

				if (curcell.ColIndex == 4) 
				{
					if (currentValue == "1") 
					{
                        saveTextGrid[1, 2].Text = "0";
                        saveTextGrid[1, 2].Enabled = false;
						STRController.RefreshCacheChecked = true;
					}

					if (currentValue == "0") 
					{
						if (AllProcRegsUnchecked()) 
						{
                            saveTextGrid[1, 2].Enabled = true;
						}

						STRController.RefreshCacheChecked = false;
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when none of the check cells reads "1", including the compact cell at
		/// row 1, column 2. Any other text, such as empty, counts as unticked.
		/// </summary>
		private bool AllProcRegsUnchecked() 
		{
			// Check GPRs
			for (int i = 1; i <= 5; i++) 
			{
                if (saveTextGrid[1, i].Text == "1") 
				{
					return false;
				}
			}

			// Check Mem Dump
            if (saveTextGrid[2, 1].Text == "1")
            {
                return false;
            }
			
			// Check Mem Disasm
            if (saveTextGrid[4, 1].Text == "1")
            {
                return false;
            }

			// Check Caches
            if (saveTextGrid[6, 1].Text == "1")
            {
                return false;
            }

            if (saveTextGrid[6, 2].Text == "1")
            {
                return false;
            }
			
            if (saveTextGrid[6, 3].Text == "1")
            {
                return false;
            }
			
            if (saveTextGrid[6, 4].Text == "1")
            {
                return false;
            }

			// Check PCI Device
            if (saveTextGrid[8, 1].Text == "1")
            {
                return false;
            }
			return true;
		}

		/// <summary>
		/// Export Report is enabled only while the file name box is not empty (see
		/// tbFileName_TextChanged).
		/// </summary>
		private void buExportReport_Click(object sender, System.EventArgs e) 
		{
			Cursor = Cursors.WaitCursor;
			try 
			{
				// Opening with FileMode.Create creates or empties the target file and tests that
				// it can be written; it is closed before any report writing starts.
				System.IO.FileStream s = new System.IO.FileStream(this.tbFileName.Text,FileMode.Create);
				if (s.CanWrite)
				{
					s.Close();
					// With one node and core selected, the controller writes the whole report
					// itself for that pair.
					if (!hdtFeatureController1.AllNodesOrCoresSelected) 
					{
						if (STRController.MemoryDumpChecked)
						{
							this.STRController.MemObject = this.memAddressInputDump.CreateMemObj(true);
						}
						if (STRController.MemoryDisasmChecked)

						{
							this.STRController.DisasmObject = this.memAddressInputDisassembly.CreateMemObj(true);
						}

						this.STRController.FileName = this.tbFileName.Text;
						this.STRController.WriteTextFile(false, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
					} 
					else
					{
						// The writing flag is false only for the very first write and true for
						// every later one. For example, CoresPerNode {2, 2} gives four register
						// writes, the first with false.
						int[] cpn = Platform.Current.CoresPerNode;
						bool writingMultiNodeCores = false;
						for (int node = 0; node < cpn.Length; node++) 
						{
							for (int core = 0;core < cpn[node]; core++) 
							{
								this.STRController.WriteRegistersToFile(this.tbFileName.Text, writingMultiNodeCores, node, core);
								writingMultiNodeCores = true;
							}
						}
						// Memory and disassembly are written once after all the cores, chosen by
						// the cell text rather than the controller flags. Each target is read
						// first.
						if (this.saveTextGrid[2, 1].Text == "1")
						{
							this.STRController.MemObject = this.memAddressInputDump.CreateMemObj(true);
							this.STRController.MemObject.ReadTarget();
							this.STRController.WriteMemoryToFile(this.tbFileName.Text, writingMultiNodeCores);
							writingMultiNodeCores = true;
                        }

					    if (this.saveTextGrid[4, 1].Text == "1")
						{
							this.STRController.DisasmObject = this.memAddressInputDisassembly.CreateMemObj(true);
							this.STRController.DisasmObject.ReadTarget();
							this.STRController.WriteDisasmToFile(this.tbFileName.Text, writingMultiNodeCores);
					    }
                    }
                }
				else
				{
					s.Close();
					MessageBox.Show("Error: File Destination is invalid");
				}
			}
			catch (IOException)
			{
				MessageBox.Show("Error: File cannot be written.  Verify that file is not open with another application or is not read only.", "File Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// The cursor is restored after any I/O error as well, since this line follows the
			// catch.
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Copies the working choices into the caller's controller once the file path opens for
		/// writing; like the export, opening with FileMode.Create empties any existing file.
		/// </summary>
		private void buOK_Click(object sender, System.EventArgs e) 
		{
			System.IO.FileStream s = new System.IO.FileStream(this.tbFileName.Text,FileMode.Create);
			if (s.CanWrite)
			{
				this.prevSTRController.MemDisplaySize = this.STRController.MemDisplaySize;
				s.Close();
				this.prevSTRController.FileName = this.tbFileName.Text;
				if (hdtFeatureController1.AllNodesOrCoresSelected)
				{
					// The platform's cores-per-node array stands for "all nodes and cores"; null
					// means a single selection.
					prevSTRController.NodesCores = Platform.Current.CoresPerNode;
				}
				else
				{
					prevSTRController.NodesCores = null;
				}
				CopyController(STRController, prevSTRController);
				if (STRController.MemoryDumpChecked)
				{
					// The caller's controller gets new memory objects built from the address
					// inputs for checked items.
					this.prevSTRController.MemObject = this.memAddressInputDump.CreateEmptyMemObj(true);
				}
				if (STRController.MemoryDisasmChecked)
				{
					this.prevSTRController.DisasmObject = this.memAddressInputDisassembly.CreateEmptyMemObj(true);
				}

			}
			else
			{
				s.Close();
				MessageBox.Show("Error: File Destination is invalid");
			}
		}

		/// <summary>
		/// Copies the register and memory selection flags from src to dst.
		/// </summary>
		private void CopyController(SaveTextReportsController src, SaveTextReportsController dst)
		{
			dst.GPRChecked = src.GPRChecked;
			dst.GPRCompactChecked = src.GPRCompactChecked;
			dst.MSRChecked = src.MSRChecked;
			dst.rIPChecked = src.rIPChecked;
			dst.SBRChecked = src.SBRChecked;
			dst.MemoryDumpChecked = src.MemoryDumpChecked;
			dst.MemoryDisasmChecked = src.MemoryDisasmChecked;
		}

		private void saveTextGrid_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
		{
			// The disassembly mode drop-down is in row 4; returning here keeps the row 2 mapping
			// from running.
			if (this.saveTextGrid.CurrentCell.RowIndex == 4)
			{
				this.STRController.DisasmOpMode = (OP_MODE)FormUtilities.GetComboBoxIndex(sender);
				return;
			}
			if (this.saveTextGrid.CurrentCell.RowIndex == 2)
			{
				// Display size index maps 0→8, 1→16, 2→32, 3→64, 4→128 bits; any other index
				// leaves MemDisplaySize unchanged.
				int val = FormUtilities.GetComboBoxIndex(sender);
				if (val == 0)
				{
					STRController.MemDisplaySize = 8;
					return;
				}
				if (val == 1)
				{
					STRController.MemDisplaySize = 16;
					return;
				}
				if (val == 2)
				{
					STRController.MemDisplaySize = 32;
					return;
				}
				if (val == 3)
				{
					STRController.MemDisplaySize = 64;
					return;
				}
				if (val == 4)
				{
					STRController.MemDisplaySize = 128;
					return;
				}
			}
		}

		private void buFileBrowse_Click(object sender, System.EventArgs e) 
		{
			SaveFileDialog s = new SaveFileDialog();
			if (s.ShowDialog()==DialogResult.OK)
			{
				// Setting the text raises tbFileName_TextChanged, which enables the export and OK
				// buttons; a cancelled dialog leaves the path as it was.
				tbFileName.Text = s.FileName;
			}
		}

		/// <summary>
		/// Keeps both write buttons disabled while the path is empty, so their handlers always get
		/// a non-empty file name.
		/// </summary>
		private void tbFileName_TextChanged(object sender, System.EventArgs e) 
		{
			if (tbFileName.Text.Length > 0)
			{
				this.buExportReport.Enabled = true;
				this.buOK.Enabled = true;
			}
			else
			{
				this.buExportReport.Enabled = false;
				this.buOK.Enabled = false;
			}
		}

		private void gridControl1_CurrentCellChanged(object sender, EventArgs e) 
		{
            GridCurrentCell curcell = this.gridControl1.CurrentCell;
            GridMaskEditCellRenderer renderer = curcell.Renderer as GridMaskEditCellRenderer;
			// Empty text and zero both become "1", so the column count is at least 1; for example
			// "0" is shown as "1" and stored as 1.
			if (renderer.ControlText.Length == 0)
			{
				renderer.ControlText = "1";
			}
			if (Convert.ToInt32(renderer.ControlText, 10) == 0)
			{
				renderer.ControlText = "1";
			}
			this.STRController.ColumnsPerLine = Convert.ToInt32(renderer.ControlText, 10);
		}

		protected override bool ProcessDialogChar(char charCode)
		{
			// If we're the top-level form or control, we need to do the mnemonic handling
			if (ProcessMnemonic (charCode))
			{
				return true;
			}
			return base.ProcessDialogChar (charCode);
		}

		#endregion Helpers

		private void cbRegsOnly_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.cbRegsOnly.Checked)
			{
				this.STRController.PCIRegsOnly = true;
			}
			else
			{
				this.STRController.PCIRegsOnly = false;
			}
		}

		/// <summary>
		/// The button at row 8, column 6 toggles between whole PCI config space and registers only;
		/// its label shows the mode now in force.
		/// </summary>
		private void saveTextGrid_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			if (e.RowIndex == 8 && e.ColIndex == 6) 
			{
				if (this.STRController.PCIRegsOnly)
				{
					this.STRController.PCIRegsOnly = false;
					this.saveTextGrid[e.RowIndex, e.ColIndex].Description = "PCI Config Space";
					this.saveTextGrid[e.RowIndex, e.ColIndex].Text = "PCI Config Space";
				}
				else
				{
					this.STRController.PCIRegsOnly = true;
					this.saveTextGrid[e.RowIndex, e.ColIndex].Description = "PCI Registers";
					this.saveTextGrid[e.RowIndex, e.ColIndex].Text = "PCI Registers";
				}
			}
		}

		/// <summary>
		/// Gives the host the docked node and core selector that this form uses for exporting.
		/// </summary>
		public HDTFeatureController HDTFeatureController
		{
			get {return this.hdtFeatureController1;}
		}
		#region SaveTextReportsData
		/// <summary>
		/// Serializable wrapper that carries the working controller inside the saved form data.
		/// </summary>
		[System.Serializable]
		public class SaveTextReportsData : FormDataObject
		{
			public SaveTextReportsController data;

			// Called when creating data obj from this form's data.  Called in FormData get accessor.
			public SaveTextReportsData(System.Windows.Forms.Form f) : base(((FrmSaveTextReports)f).featureName, f.Name){}

			// constructor for serialization
			public SaveTextReportsData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
				// The "data" key must match the one written in GetObjectData.
				data = (SaveTextReportsController)info.GetValue("data", typeof(SaveTextReportsController));
			}

			public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				// Base fields go first, then the controller under the same "data" key that the
				// serialization constructor reads.
				base.GetObjectData(info, context);
				info.AddValue("data", data);
			}
		}
		#endregion		
	}
}
