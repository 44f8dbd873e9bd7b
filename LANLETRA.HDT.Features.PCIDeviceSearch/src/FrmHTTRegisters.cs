/*
 * Shows and edits the HT trace registers of one selected node, reusing the PCI register form and
 * driving an HTTRegisterController that owns the per-node grid objects, reads and writes.
 * Selecting a node fills the grids from the controller's view and extraBits arrays, switches the
 * controller's register list and, outside a form-data load, triggers a read. Builds with the
 * LANLETRA access privilege get a second grid of extra bits; other builds get a status label that
 * appears when write access to the node is refused. Edits, writes, start/stop and address-pointer
 * actions all go to the controller, and FormData, the .httrs file and Save As move its state in
 * and out.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

using Syncfusion.Windows.Forms.Tools;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;


namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	public class FrmHTTRegisters : FrmPCIRegisters
	{
		#region Private Data Members
		private Button startButton;
		private Button stopButton;
		private MenuItem menuItem_SetPointers;
		private MenuItem menuItem_ViewAddressPointer;
		private Label statusLabel;
        private HDTGridControl gcExtraGrid;
        private Panel panelExtra;
        private Panel containerPanel;
        /// <summary>
        /// Supplies the grid objects (info.view, info.extraBits) and does every hardware read and
        /// write; this form disposes it when it closes.
        /// </summary>
        private HTTRegisterController m_controller;
        /// <summary>
        /// Starts true so edits pass through until EnableWrites checks the selected node.
        /// </summary>
        private bool enableWrites = true;
        /// <summary>
        /// Set to false only while FormData is being assigned, so node changes during that time
        /// skip the automatic read.
        /// </summary>
        private bool notLoading = true;
        private System.ComponentModel.Container components = null;
		#endregion

        #region Private Methods
        /// <summary>
        /// Setup form. 		
        /// </summary>
		public FrmHTTRegisters(string featureName, HTTRegisterController controller) : base(featureName, controller)
		{
			// The controller is kept here because later handlers use its HTT-specific members,
			// which the base constructor's parameter type does not offer.
			m_controller = controller;
            m_featureName = featureName;
            // These controls must exist before InitializeHTTForm, which lays them out and fills
            // them.
            gcExtraGrid = new HDTGridControl();
            statusLabel = new Label();
            panelExtra = new Panel();
            containerPanel = new Panel();

			InitializeHTTForm();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.Size = new System.Drawing.Size(300, 300);
            this.Text = "FrmHTTRegisters";
        }
        #endregion

        /// <summary>
        /// Initialize form
        /// </summary>
		private void InitializeHTTForm()
        {
			// Menu items and buttons are set up before the feature controller, because its
			// node-change handler enables them.
			lblDeviceName.Visible = false;
			
			SetupMenuItems();
			SetupStartStopButtons();
			SetupFeatureController();
            SetupExtraGrid();
			
			// panelMain goes in grid row 1 and panelExtra in row 2 of one column, both filling
			// their cells.
			gridBagLayout1.SetConstraints((Control)(base.panelMain), new GridBagConstraints(0, 1, 1, 1, 1, 1, AnchorTypes.North, FillType.Both, new Insets(0, 0, 0, 0), 0, 0, false));
            gridBagLayout1.SetMinimumSize(base.panelMain, new System.Drawing.Size(0, 0));
            gridBagLayout1.SetPreferredSize(base.panelMain, new System.Drawing.Size(0, 0));
            gridBagLayout1.SetConstraints((Control)(panelExtra), new GridBagConstraints(0, 2, 1, 1, 1, 1, AnchorTypes.North, FillType.Both, new Insets(0, 0, 0, 0), 0, 0, false));
            gridBagLayout1.SetMinimumSize(panelExtra, new System.Drawing.Size(0, 0));
            gridBagLayout1.SetPreferredSize(panelExtra, new System.Drawing.Size(0, 0));

            // The grid-bag layout now arranges containerPanel, so both panels must be added to it.
            gridBagLayout1.ContainerControl = containerPanel;

            containerPanel.Controls.Add(panelMain);
            containerPanel.Controls.Add(panelExtra);
            containerPanel.Dock = DockStyle.Fill;

			// The controller panel is removed and added again after the fill-docked container.
			// This puts it later in the Controls collection, so WinForms lays it out before the
			// Fill control and the container takes only the space left over.
			this.Controls.Remove(this.panelFeatureControllerPCIRegister);

            this.Controls.Add(containerPanel);
			this.Controls.Add(this.panelFeatureControllerPCIRegister);

			GridBagConstraints gbc = gridBagLayout1.GetConstraints(panelMain);
			// With panelMain at weight 6 and panelExtra at weight 1, spare height is split 6:1.
			// For example, 70 extra pixels gives 60 to the register grid and 10 to the extra
			// panel.
			gbc.WeightY = 6;	
			gridBagLayout1.SetConstraints((Control)(panelMain), gbc);

            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
            {
                // Other builds call this from EnableWrites only when writes are refused and the
                // status label is shown.
                SetExtraGridBagWeight();
            }

            // Subscriptions must come after the controller has built its grid objects, because
            // edits to any node are routed through the write-permission check in
            // FrmPCIRegisters_OnDataChanged.
            AddOnDataChanged();
		}

        /// <summary>
        /// Gives panelExtra a vertical weight of 1 so it gets a share of spare height next to
        /// panelMain's weight of 6.
        /// </summary>
        private void SetExtraGridBagWeight()
        {
            GridBagConstraints gbc = gridBagLayout1.GetConstraints(panelExtra);
            gbc.WeightY = 1;
            gridBagLayout1.SetConstraints((Control)(panelExtra), gbc);
        }

        /// <summary>
        /// Row 0 holds the column headers and row 1 the values. Columns 1 to 3 match extraBits
        /// indices 0 to 2 plus one, as AddObjectsToGrid uses them.
        /// </summary>
        private void SetupExtraGrid( )
        {
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
            {
                this.gcExtraGrid.RowCount = 1;
                this.gcExtraGrid.ColCount = 3;

                this.gcExtraGrid.Name = "gcExtraGrid";
                this.gcExtraGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003;
                this.gcExtraGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
                this.gcExtraGrid.Properties.RowHeaders = false;
                this.gcExtraGrid.Properties.ColHeaders = true;
                this.gcExtraGrid.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
                this.gcExtraGrid.TabIndex = 8;

                this.gcExtraGrid[0, 1].Text = "NB_CFG";
                this.gcExtraGrid[0, 2].Text = "NB_CFG";
                this.gcExtraGrid[0, 3].Text = "Transaction Control";

                this.gcExtraGrid.Visible = true;

                // The panel height is taken from the grid after this resize, so the extra panel
                // fits one header row and one value row.
                FormUtilities.ResizeGridControl(gcExtraGrid);

                panelExtra.AutoScroll = true;
                panelExtra.Height = gcExtraGrid.Height;
                panelExtra.Dock = DockStyle.Bottom;
                panelExtra.Controls.Add(gcExtraGrid);
            }
            else
            {
                // In these builds panelExtra holds only this label, and EnableWrites shows it only
                // when the node has no write access.
                this.statusLabel.Text = "No NC Links exist for this HT Node. Writing to registers is disabled.";
                this.statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
                this.statusLabel.Dock = DockStyle.Fill;
                this.statusLabel.Visible = true;

                panelExtra.Controls.Add(statusLabel);
            }
        }

		/// <summary>
		/// Add menu items to context menu.
		/// </summary>
		private void SetupMenuItems() 
		{
			// The base menu's Save As is enabled here because this form overrides SaveFormAs.
			menuItem_SaveAs.Enabled = true;
			
			menuItem_SetPointers = new MenuItem();
			menuItem_SetPointers.Index = 0;
			menuItem_SetPointers.Text = "Set Address Pointer To Base";
            menuItem_SetPointers.Click += new EventHandler(SetPointersToBase);
            ctxtPCIRegisters.MenuItems.Add(menuItem_SetPointers);

			menuItem_ViewAddressPointer = new MenuItem();
			menuItem_ViewAddressPointer.Index = 1;
			menuItem_ViewAddressPointer.Text = "View Address Pointer...";
            menuItem_ViewAddressPointer.Click +=new EventHandler(ViewAddressPointer);
			ctxtPCIRegisters.MenuItems.Add(menuItem_ViewAddressPointer);
		}

		/// <summary>
		/// Add stop and start buttons to form.
		/// </summary>
		private void SetupStartStopButtons()
		{
			stopButton = new Button();
			stopButton.Name = "stopButton";
			stopButton.Text = "Stop Now";
            stopButton.Click += new EventHandler(stopButton_Click);
			panelFeatureControllerPCIRegister.Controls.Add(stopButton);

			startButton = new Button();
			startButton.Name = "startButton";
			startButton.Text = "Start Now";
            startButton.Click += new EventHandler(startButton_Click);
			panelFeatureControllerPCIRegister.Controls.Add(startButton);

            startButton.Dock = DockStyle.Left;
            stopButton.Dock = DockStyle.Left;
		}

		/// <summary>
		/// Adjust the feature controller
		/// </summary>
		private void SetupFeatureController()
		{
			HDTFeatureController fc = this.fcPCIRegister;

			fc.SelectedNodeCoreChanged += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_SelectedNodeCoreChanged);
			fc.AllNodesSelected += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_AllNodesSelected);
			fc.AllNodesWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_AllNodesWriteAllClick);
			fc.AllNodesWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_AllNodesWriteClick);
			// Bus and function are fixed to the HT trace constants. The combo boxes and labels are
			// then taken off the panel so the user cannot change them, and the device is set from
			// the node in fcPCIRegister_SelectedNodeCoreChanged.
			cmbBus.Text = HTTraceUtilities.HTTRACE_BUS.ToString();
			cmbFunction.Text = HTTraceUtilities.HTTRACE_FUNCTION.ToString();

			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbBus);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbDevice);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbFunction);

			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblBus);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblDevice);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblFunction);

			fc.NodePrefix = HTTraceUtilities.HTNODE_STRING;
			fc.NodesVisible = true;
			fc.ButtonsVisible = true;
			
			// This is called again from the FormData setter with the loaded controller's core
			// count.
			fc.InitializeNodeCore(Platform.Current.CoresPerNode);
			fc.Dock = DockStyle.Fill;
		}

        /// <summary>
        /// Subscribes to every node's view objects, not just the selected one, so an edit on any
        /// node is checked. In LANLETRA builds it also subscribes to every non-null extra-bit
        /// object.
        /// </summary>
        private void AddOnDataChanged()
        {
            HDTGridObject o = null;

            for (int i = 0; i < m_controller.info.view.Length; i++)
            {
                for (int j = 0; j < m_controller.info.view[i][0].Length; j++)
                {
                    m_controller.info.view[i][0][j].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmPCIRegisters_OnDataChanged);
                }

                if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
                {
                    for (int j = 0; j < m_controller.info.extraBits[i].Length; j++)
                    {
                        o = m_controller.info.extraBits[i][j];

                        if (o != null)
                        {
                            o.OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmPCIRegisters_OnDataChanged);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both grids for the selected node. If any object is still DIRTY, Write Changes
        /// is turned back on so that pending edits survive switching nodes. The loop bound comes
        /// from node 0, so every node's view is expected to have the same length.
        /// </summary>
        private void AddObjectsToGrid()
        {
            // Resetting the row index makes m_controller_PCIRegisterFound fill the grid again from
            // the first row instead of appending.
            this.m_rowIndex = 0;
            HDTGridObject o;
            for (int j = 0; j < m_controller.info.view[0][0].Length; j++)
            {
                o = m_controller.info.view[fcPCIRegister.GetSelectedNode()][0][j];

                if (o.DataState == VALUE_STATUS.DIRTY)
                {
                    fcPCIRegister.WriteChangeEnabled = true;
                }

                this.m_controller_PCIRegisterFound(o as HDTGridTextBoxObject, false);
            }

            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
            {
                for (int j = 0; j < m_controller.info.extraBits[0].Length; j++)
                {
                    o = m_controller.info.extraBits[fcPCIRegister.GetSelectedNode()][j];

                    if (o != null)
                    {
                        if (o.DataState == VALUE_STATUS.DIRTY)
                        {
                            fcPCIRegister.WriteChangeEnabled = true;
                        }

                        // A null extra bit hides its column. For example, if only
                        // extraBits[node][2] is set, columns 1 and 2 are hidden and only
                        // "Transaction Control" shows.
                        gcExtraGrid.HideCols[j + 1] = false;
                        gcExtraGrid.AddHDTGridObject(1, j + 1, o);
                    }
                    else
                    {
                        gcExtraGrid.HideCols[j + 1] = true;
                    }
                }
            }

            ResizeGrid();
        }

        private void ResizeGrid()
        {
            FormUtilities.ResizeAllColumns(this.gcPCIRegister, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
            FormUtilities.ResizeAllColumns(this.gcExtraGrid, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
        }
        #endregion

        #region Feature Controller Event Receivers

        /// <summary>
        /// Runs when a single node is picked. The device box gets node plus 24, so node 0 shows 24
        /// and node 3 shows 27. The grids and the controller's register list are then switched to
        /// that node.
        /// </summary>
        private void fcPCIRegister_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
        {
            cmbDevice.Text = (fcPCIRegister.GetSelectedNode() + 24).ToString();
            AddObjectsToGrid();
            m_controller.SetRegisterList(fcPCIRegister.GetSelectedNode());

            // In reader mode the grid keeps its current view state rather than being set to
            // NORMAL.
            if (!m_controller.ReaderMode)
            {
                gcPCIRegister.SetViewState(HDTGridState.NORMAL);
            }

            // During a FormData load the grid shows the loaded values, so no hardware read is
            // started.
            if (notLoading)
            {
                fcPCIRegister.ReadClickAction();
            }

            if (Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.LANLETRA)
            {
                EnableWrites(e.currentNode);
            }

            menuItem_ViewAddressPointer.Enabled = true;
        }

        /// <summary>
        /// Asks HTTraceUtilities whether writes from NodeNumber to the given node are allowed, then
        /// sets every write control to match. In non-LANLETRA builds this is the only place that
        /// shows or hides the status panel.
        /// </summary>
        private void EnableWrites(int node)
        {
            enableWrites = HTTraceUtilities.EnableWriteAccess(NodeNumber, node);

            fcPCIRegister.WriteAllEnabled = enableWrites;

            // WriteChangeEnabled should only be disabled, until Read or an edit has been made.
            if (fcPCIRegister.WriteChangeEnabled)
            {
                // This can turn Write Changes off but never on. If it is already off, it stays off
                // until a read or an edit turns it on.
                fcPCIRegister.WriteChangeEnabled = enableWrites;
            }

            startButton.Enabled = enableWrites;
            stopButton.Enabled = enableWrites;
            menuItem_SetPointers.Enabled = enableWrites;

            if (enableWrites)
            {
                panelExtra.Visible = false;   
            }
            else
            {
                panelExtra.Visible = true;
                SetExtraGridBagWeight();
            }
        }

        /// <summary>
        /// When writes to the node are refused outside LANLETRA builds, edits are not passed to the
        /// base handler, so they are never marked for writing.
        /// </summary>
        protected override void FrmPCIRegisters_OnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
           if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA || enableWrites)
           {
               base.FrmPCIRegisters_OnDataChanged(gridObject, e);
           }
        }



		/// <summary>
		/// If the controller reports dirty registers on the node, the user must confirm the refresh
		/// first, since the read replaces the edits. Errors are only logged, and the cursor is
		/// always reset in finally.
		/// </summary>
		protected override void fcPCIRegister_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
            bool ok = true;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                if (m_controller.RegisterDirty(e.currentNode) > 0)
                {
                    ok = FormUtilities.VerifyRefresh(fcPCIRegister);
                }

                if (ok)
                {
                    this.m_controller.Read(NodeNumber);
                    // After a read the grid matches the hardware, so there are no changes left to
                    // write.
                    fcPCIRegister.WriteChangeEnabled = false;
                    ResizeGrid();
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }


		/// <summary>
		/// Each write passes the ResetTraceControl option read at click time.
		/// </summary>
		protected override void fcPCIRegister_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteChanges(this.NodeNumber, this.ResetTraceControl);
		}

		protected override void fcPCIRegister_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteAll(this.NodeNumber, this.ResetTraceControl);
		}

        private void fcPCIRegister_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			// Writes run from NodeNumber, with e.currentNode passed as the node to use. Afterwards
			// Write Changes is turned off, since the edits have been written.
			this.m_controller.WriteToAllNodesCores(this.NodeNumber, e.currentNode, this.ResetTraceControl);
			fcPCIRegister.WriteChangeEnabled = false;
		}

		private void fcPCIRegister_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteChangesToAllNodesCores(this.NodeNumber, e.currentNode, this.ResetTraceControl);
			fcPCIRegister.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Register values only apply to a single node. The grid is marked not applicable and the
		/// pointer view is turned off until a node is selected again.
		/// </summary>
		private void fcPCIRegister_AllNodesSelected(object sender, HDTFeatureControllerArgs e)
		{
			gcPCIRegister.SetViewState(HDTGridState.NOT_APPLICABLE);
			menuItem_ViewAddressPointer.Enabled = false;
		}


		#endregion

		#region Context Menu Event Receivers
        private void SetPointersToBase(object sender, EventArgs e)
		{
			this.m_controller.SetPointersToBase(NodeNumber, fcPCIRegister.GetSelectedNode());
		}

		private void ViewAddressPointer(object sender, EventArgs e)
		{
			HDTGridTextBoxObject low = null;
			HDTGridTextBoxObject high = null;

			int node = fcPCIRegister.GetSelectedNode();
			// The controller fills both references for the selected node, and the dialog receives
			// them high first, then low.
			this.m_controller.GetAddrPtrObjects(ref low, ref high, node);
			
			FrmAddressPointer f = new FrmAddressPointer(high, low);
			f.ShowDialog();
		}

        private void startButton_Click(object sender, System.EventArgs e)
		{
			this.m_controller.StartNow(this.NodeNumber, this.fcPCIRegister.GetSelectedNode());
		}

        private void stopButton_Click(object sender, System.EventArgs e)
		{
			this.m_controller.StopNow(this.NodeNumber, this.fcPCIRegister.GetSelectedNode());
		}
		#endregion

		#region Private Properties
		/// <summary>
		/// Stored in the property page under this feature's name, so it is kept per feature and
		/// read again on each write.
		/// </summary>
		public bool ResetTraceControl
		{
			get
			{
				return PropertyPage.GetBool(this.m_featureName, HTTraceUtilities.ResetTraceControl);
			}
			set
			{
				PropertyPage.SetBool(this.m_featureName, HTTraceUtilities.ResetTraceControl, value);
			}
		}
		#endregion

		#region Data Serialization

        /// <summary>
        /// The getter packs the feature and form names together with the controller's data. The
        /// setter ignores any value that is not HTTRegistersFormData.
        /// </summary>
        public override FormDataObject FormData
        {
            get
            {
                HTTRegistersFormData fd = new HTTRegistersFormData(this);
                fd.ControllerData = this.m_controller.ControllerData;
                return fd;
            }
            set
            {
                if (value is HTTRegistersFormData)
                {
                    // Blocks the automatic read that node-change handling would start while the
                    // loaded data is being applied.
                    this.notLoading = false;
                    this.m_controller.ControllerData = ((value as HTTRegistersFormData).ControllerData as HTTRegisterController.HTTRegisterControllerData);
                    fcPCIRegister.InitializeNodeCore(this.m_controller.CoresPerNode);
                    ResizeGrid();
                    // Data loaded in reader mode turns off pointer setting, and in LANLETRA builds
                    // also the controller buttons and start/stop.
                    bool ok = !m_controller.ReaderMode;
                    menuItem_SetPointers.Enabled = ok;

                    if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
                    {
                        fcPCIRegister.ButtonsEnabled = ok;
                        startButton.Enabled = ok;
                        stopButton.Enabled = ok;
                    }

                    this.notLoading = true;
                }
            }
        }

		public override void LoadFormData()
		{
			// Loads a file chosen by the user, with HTTraceRegisters.httrs as the default name.
			// Files that fail the type check are ignored.
			FormUtilities hf = new FormUtilities("HTTraceRegisters.httrs");
			object data = hf.LoadDataFile("HTT Registers file (*.httrs)|*.httrs");
			if (data != null && data is HTTRegistersFormData)
			{
				this.FormData = data as HTTRegistersFormData;
			}
		}
		
		public override void SaveFormAs()
		{
			SaveFileDialog saveFileDialog1;
			saveFileDialog1 = new SaveFileDialog();

			// FilterIndex counts from 1 in filter order. Index 1 is binary .httrs and index 2 is
			// text. Indices 3 to 5 exist only when the Perl filters are added below, for refresh,
			// write changes and write all.
			saveFileDialog1.Filter = "HTT Registers file (*.httrs)|*.httrs|Text File (*.txt)|*.txt";
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LANLETRA)
			{
				saveFileDialog1.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			}

			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream str = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw = new StreamWriter(str);
					// The writer and the binary formatter share one FileStream, so the Flush
					// before Close pushes out any text the writer has buffered.
					sw.BaseStream.Seek(0, SeekOrigin.End);
					if (saveFileDialog1.FilterIndex == 1)
					{
						BinaryFormatter b = new BinaryFormatter();
						// Serializes the HTTRegistersFormData built by the FormData getter, which
						// LoadFormData can read back.
						b.Serialize(str, FormData);
					}
					else if (saveFileDialog1.FilterIndex == 2)
					{
						this.m_controller.SaveAllToTextFile(sw);
					}
					else if (saveFileDialog1.FilterIndex == 3)
					{
						this.m_controller.PerlCodeRefresh(sw, this.NodeNumber);
					}
					else if (saveFileDialog1.FilterIndex == 4)
					{
						this.m_controller.PerlCodeWriteChanged(sw, this.NodeNumber);
					}
					else if (saveFileDialog1.FilterIndex == 5)
					{
						this.m_controller.PerlCodeWriteAnyway(sw, this.NodeNumber);
					}
					sw.Flush();
					str.Close();
				}
				catch (Exception ex)
				{
					Logger.log.Error(ex.Message.ToString());
				}
			}
		}
		#endregion

        #region Form Closing
        /// <summary>
        /// The controller is disposed only after the base close handling has run.
        /// </summary>
        protected override void FrmPCIRegisters_Closed(object sender, EventArgs e)
        {
            base.FrmPCIRegisters_Closed(sender, e);
            m_controller.Dispose();
        }
        #endregion

		#region Data Classes
		[Serializable()]
		public class HTTRegistersFormData : FormDataObject
		{
            /// <summary>
            /// Keeps the feature name from the form so the data can be tied back to its feature,
            /// together with the form's Name.
            /// </summary>
            public HTTRegistersFormData(Form f) : base((f as FrmHTTRegisters).m_featureName, f.Name){}
			
            /// <summary>
            /// The standard deserialization constructor that BinaryFormatter uses when an .httrs
            /// file is loaded.
            /// </summary>
            public HTTRegistersFormData(SerializationInfo info, StreamingContext context) : base(info, context){}
		}
		#endregion
	}
}
