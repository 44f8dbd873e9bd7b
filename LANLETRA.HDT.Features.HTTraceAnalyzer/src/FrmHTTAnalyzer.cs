/*
 * Reads HyperTransport trace buffer entries through an HTTAnalyzerController, shows them in a
 * virtual grid, and lets the user filter, save and load them. A read starts in
 * hdtFeatureController_ReadClick. The address control fills the per-node start, base and limit
 * arrays, and the controller sets up its entry lists from them. AddEntriesToGrid then sizes the
 * grid and registers GetGridBuf, which the grid calls for each page of rows. Filters are chosen in
 * the list box, and their input is taken from cell (2,1) of the filter grid. Apply swaps the
 * controller's traceEntries for a filtered list, and Remove restores the full dumpedTraceEntries
 * list. Saving and loading go through FormData, a text export or a memory dump file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections;
using System.Drawing;
using log4net;
using Syncfusion.Windows.Forms.Grid;
using System.Drawing.Printing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.HTTraceAnalyzer;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using LANLETRA.HDT.HDTLib.HTTrace;
using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Features.HTTraceAnalyzer
{
	/// <summary>
	/// Form that reads, shows and filters HT trace buffer entries.
	/// </summary>
	public class FrmHTTAnalyzer : System.Windows.Forms.Form,
		LANLETRA.HDT.HDTLib.IHDTSaveable,
		LANLETRA.HDT.HDTLib.IHDTForm,
		LANLETRA.HDT.HDTLib.IHDTPrintable,
		LANLETRA.HDT.HDTLib.IHDTFeatureController,
		LANLETRA.HDT.HDTLib.IHDTInitialize
    {
		/// <summary>
		/// Bottom-docked panel that hosts the feature controller bar with the node selector and
		/// read button.
		/// </summary>
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Panel addressPanel;
        private System.Windows.Forms.Splitter splitter;
        private System.Windows.Forms.Panel gridPanel;
        /// <summary>
        /// Main trace grid; its cells are not stored up front but are pulled page by page through
        /// GetGridBuf.
        /// </summary>
        private HDTGridControl dataGridControl;
		/// <summary>
		/// Raises the read, all-nodes and node-change events handled below; its selected node is
		/// passed to the controller whenever entries are created.
		/// </summary>
		private HDTFeatureController hdtFeatureController;
        private HTTraceAddressControl addressControl;

		/// <summary>
		/// Cache only; the NodeNumber getter overwrites it from the property page on every read.
		/// </summary>
		private int m_nodeNumber;

        /// <summary>
        /// Per-node arrays sized to Platform.Current.Count in Init; ReadClick fills one slot, or
        /// all slots, by ref through the address control and then passes the whole arrays to the
        /// controller.
        /// </summary>
        private UInt64[] m_startAddress;
        private UInt64[] m_baseAddress;
        private UInt64[] m_limitAddress;

        /// <summary>
        /// Created once in Init and handed to the grid in every AddEntriesToGrid call.
        /// </summary>
        protected HDTGridControl.HDTGridBufferDelegate m_gridBufferDelegate;
        /// <summary>
        /// Holds traceEntries, the list currently shown and possibly filtered, and
        /// dumpedTraceEntries, the full list that filters start from.
        /// </summary>
        private HTTAnalyzerController m_controller;
		#region control declarations

        private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem m_miLoad;
        private System.Windows.Forms.MenuItem m_miSave;
        private System.Windows.Forms.GroupBox filterGroupBox;
        /// <summary>
        /// The item index, not its text, selects the filter: it drives
        /// listBox1_SelectedIndexChanged and is passed to FilterTraceEntries as the filter kind.
        /// </summary>
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button removeButton;

        private string m_featureName;
        /// <summary>
        /// Only cell (2,1) matters: it holds the filter input that applyButton_Click reads.
        /// </summary>
        private HDTGridControl filterGrid;

		#endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Rows per page requested from the grid, and also the chunk size CreateAllEntries uses
        /// when it builds every entry.
        /// </summary>
        private int BufferDisplaySize = 128;

        /// <summary>
        /// Grid column indexes. Column 0 is not used, so numbering starts at 1 and DEF is 14, which
        /// matches the designer's ColCount of 14. NUM_ITEMS is 15 and is not a grid column.
        /// </summary>
        private enum COL
        {
            PHYS_ADDR = 1,
            NODE,
            QUADWORD,
            CTRL_BYTE,
            TSC,
            TRACE_TYPE,
            CNC,
            PORT,
            ROUTE,
            CMD_NAME,
            ADDRESS,
            SRCTAG,
            COH_DATA,
            DEF,
            NUM_ITEMS,
        };

		#region Constructors and Destructor
		/// <summary>
		/// The constructor.
		/// </summary>
		public FrmHTTAnalyzer(string featureName, HTTAnalyzerController controller)
		{
			// Controls must exist before addressControl.FeatureName is set.
			InitializeComponent();
            this.addressControl.FeatureName = featureName;
            m_featureName = featureName;
            m_controller = controller;
            // Init reads m_controller.CoresPerNode, so the controller must be assigned before this
            // call.
            Init();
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
		#endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmHTTAnalyzer));
            Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
            this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.addressControl = new LANLETRA.HDT.HDTLib.TraceAddressControls.HTTraceAddressControl();
            this.addressPanel = new System.Windows.Forms.Panel();
            this.filterGroupBox = new System.Windows.Forms.GroupBox();
            this.filterGrid = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.removeButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.splitter = new System.Windows.Forms.Splitter();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.dataGridControl = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.m_miLoad = new System.Windows.Forms.MenuItem();
            this.m_miSave = new System.Windows.Forms.MenuItem();
            this.mainPanel.SuspendLayout();
            this.addressPanel.SuspendLayout();
            this.filterGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterGrid)).BeginInit();
            this.gridPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).BeginInit();
            this.SuspendLayout();
            // 
            // hdtFeatureController
            // 
            this.hdtFeatureController.ButtonsEnabled = true;
            this.hdtFeatureController.ButtonsVisible = true;
            this.hdtFeatureController.CoresVisible = false;
            this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController.Location = new System.Drawing.Point(0, 8);
            this.hdtFeatureController.Name = "hdtFeatureController";
            this.hdtFeatureController.NodeCoreEnabled = true;
            this.hdtFeatureController.NodesVisible = true;
            this.hdtFeatureController.RefreshEnabled = true;
            this.hdtFeatureController.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController.Size = new System.Drawing.Size(848, 24);
            this.hdtFeatureController.TabIndex = 0;
            this.hdtFeatureController.WriteAllEnabled = true;
            this.hdtFeatureController.WriteAllVisible = true;
            this.hdtFeatureController.WriteChangeEnabled = true;
            this.hdtFeatureController.WriteChgVisible = true;
            this.hdtFeatureController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_ReadClick);
            this.hdtFeatureController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_AllNodesSelected);
            this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_SelectedNodeCoreChanged);
            // 
            // mainPanel
            // 
            this.mainPanel.AutoScroll = true;
            this.mainPanel.Controls.Add(this.hdtFeatureController);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mainPanel.Location = new System.Drawing.Point(0, 629);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(848, 32);
            this.mainPanel.TabIndex = 0;
            // 
            // addressControl
            // 
            this.addressControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.addressControl.Location = new System.Drawing.Point(0, 0);
            this.addressControl.Name = "addressControl";
            this.addressControl.Size = new System.Drawing.Size(328, 104);
            this.addressControl.StartTypeString = "User Defined";
            ((LANLETRA.HDT.HDTLib.TraceAddressControls.TraceAddressControl)(this.addressControl)).StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
            this.addressControl.StopTypeString = "User Defined";
            this.addressControl.TabIndex = 0;
            // 
            // addressPanel
            // 
            this.addressPanel.AutoScroll = true;
            this.addressPanel.Controls.Add(this.filterGroupBox);
            this.addressPanel.Controls.Add(this.addressControl);
            this.addressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.addressPanel.Location = new System.Drawing.Point(0, 525);
            this.addressPanel.Name = "addressPanel";
            this.addressPanel.Size = new System.Drawing.Size(848, 104);
            this.addressPanel.TabIndex = 1;
            // 
            // filterGroupBox
            // 
            this.filterGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left)));
            this.filterGroupBox.Controls.Add(this.filterGrid);
            this.filterGroupBox.Controls.Add(this.removeButton);
            this.filterGroupBox.Controls.Add(this.applyButton);
            this.filterGroupBox.Controls.Add(this.listBox1);
            this.filterGroupBox.Location = new System.Drawing.Point(328, 0);
            this.filterGroupBox.Name = "filterGroupBox";
            this.filterGroupBox.Size = new System.Drawing.Size(472, 104);
            this.filterGroupBox.TabIndex = 1;
            this.filterGroupBox.TabStop = false;
            this.filterGroupBox.Text = "Filters";
            // 
            // filterGrid
            // 
            this.filterGrid.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.filterGrid.ColCount = 1;
            this.filterGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("filterGrid.ColWidths")));
            this.filterGrid.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("filterGrid.Data")));
            this.filterGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.WindowsXPThemed;
            this.filterGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.filterGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.filterGrid.Location = new System.Drawing.Point(232, 16);
            this.filterGrid.Name = "filterGrid";
            this.filterGrid.Properties.ColHeaders = false;
            this.filterGrid.Properties.RowHeaders = false;
            this.filterGrid.RowCount = 2;
            this.filterGrid.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right)));
            this.filterGrid.Size = new System.Drawing.Size(130, 56);
            this.filterGrid.TabIndex = 3;
            gridStyleInfo1.Font.Bold = false;
            gridStyleInfo1.Font.Facename = "Microsoft Sans Serif";
            gridStyleInfo1.Font.Italic = false;
            gridStyleInfo1.Font.Size = 8.25F;
            gridStyleInfo1.Font.Strikeout = false;
            gridStyleInfo1.Font.Underline = false;
            gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
            this.filterGrid.TableStyle = gridStyleInfo1;
            this.filterGrid.Text = "hdtGridControl1";
            // 
            // removeButton
            // 
            this.removeButton.Enabled = false;
            this.removeButton.Location = new System.Drawing.Point(368, 48);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(88, 23);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "Remove Filter";
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // applyButton
            // 
            this.applyButton.Location = new System.Drawing.Point(368, 16);
            this.applyButton.Name = "applyButton";
            this.applyButton.TabIndex = 1;
            this.applyButton.Text = "Apply Filter";
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // listBox1
            // 
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Items.AddRange(new object[] {
                "0  Text Filter",
                "1  Add Timestamps",
                "2  Merge ALL by Adjusted Timestamps (ALL only)",
                "3  Merge ALL by Timestamps (ALL only)",
                "4  Filter by Command (needs input)",
                "5  Filter by Address (needs input)",
                "6  Filter by XBar (needs input)",
                "7  Filter by Routing Info(needs input)"});
            this.listBox1.Location = new System.Drawing.Point(8, 16);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(216, 82);
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // splitter
            // 
            this.splitter.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter.Location = new System.Drawing.Point(0, 522);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(848, 3);
            this.splitter.TabIndex = 2;
            this.splitter.TabStop = false;
            // 
            // gridPanel
            // 
            this.gridPanel.Controls.Add(this.dataGridControl);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 0);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(848, 525);
            this.gridPanel.TabIndex = 3;
            // 
            // dataGridControl
            // 
            this.dataGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.dataGridControl.ColCount = 14;
            this.dataGridControl.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("dataGridControl.ColWidths")));
            this.dataGridControl.ContextMenu = this.contextMenu;
            this.dataGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("dataGridControl.Data")));
            this.dataGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.WindowsXPThemed;
            this.dataGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.dataGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridControl.Location = new System.Drawing.Point(0, 0);
            this.dataGridControl.Name = "dataGridControl";
            this.dataGridControl.Properties.RowHeaders = false;
            this.dataGridControl.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right)));
            this.dataGridControl.Size = new System.Drawing.Size(848, 525);
            this.dataGridControl.TabIndex = 0;
            this.dataGridControl.Text = "hdtGridControl1";
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.m_miLoad,
                this.m_miSave});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // m_miLoad
            // 
            this.m_miLoad.Index = 0;
            this.m_miLoad.Text = "Load";
            this.m_miLoad.Click += new System.EventHandler(this.m_miLoad_Click);
            // 
            // m_miSave
            // 
            this.m_miSave.Index = 1;
            this.m_miSave.Text = "Save ";
            this.m_miSave.Click += new System.EventHandler(this.m_miSave_Click);
            // 
            // FrmHTTAnalyzer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(848, 661);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.gridPanel);
            this.Controls.Add(this.addressPanel);
            this.Controls.Add(this.mainPanel);
            this.Name = "FrmHTTAnalyzer";
            this.Text = "FrmHTTAnalyzer";
            this.mainPanel.ResumeLayout(false);
            this.addressPanel.ResumeLayout(false);
            this.filterGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.filterGrid)).EndInit();
            this.gridPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// init
        /// </summary>
        private void Init()
        {
            // Write buttons are hidden so only reading is offered. The node/core selector is sized
            // from the controller's cores per node, and the address defaults follow the node
            // selected after that setup.
            hdtFeatureController.ButtonsVisible = true;
            hdtFeatureController.ButtonsEnabled = true;
            hdtFeatureController.WriteAllVisible = false;
            hdtFeatureController.WriteChgVisible = false;
            hdtFeatureController.NodePrefix = HTTraceUtilities.HTNODE_STRING;
            hdtFeatureController.InitializeNodeCore(m_controller.CoresPerNode);
            InitColHeaders();
            // The grid stays empty until a read or a load supplies entries.
            this.dataGridControl.RowCount = 0;
            addressControl.SetAddressDefaults(hdtFeatureController.GetSelectedNode());

            // One slot per platform node; ReadClick indexes the arrays by e.currentNode.
            int num = Platform.Current.Count;
            m_startAddress = new UInt64[num];
            m_baseAddress = new UInt64[num];
            m_limitAddress = new UInt64[num];

            m_gridBufferDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);
            
            HTTEntryUtilities.BuildTriggerList();
        }

        /// <summary>
        /// Initialize or "link" this form to the calling feature - IHDTInitialize Interface
        /// </summary>
        /// <param name="objects">
        /// [0] start Memory Address (UInt64),
        /// [1] start string
        /// [2] stop Memory Address (UInt64)
        /// [3] stop string
        /// [4] nodeCore (int)
        /// </param>
        public void InitializeForm(System.Collections.ArrayList objects)
        {
            // Needs exactly five items, and any other count is ignored without a message. Unboxing
            // with (UInt64) or (int) needs the boxed value to have exactly that type, so a boxed
            // int for an address throws InvalidCastException, which is logged here. On success the
            // read action is run right away with the given addresses and a core argument of 0.
            try
            {
                if (objects.Count == 5)
                {
                    addressControl.StartAddress = (UInt64)objects[0];
                    addressControl.StartTypeString = objects[1].ToString();

                    addressControl.StopAddress = (UInt64)objects[2];
                    addressControl.StopTypeString = objects[3].ToString();

                    hdtFeatureController.SetNodeCore((int)objects[4], 0);

                    hdtFeatureController.ReadClickAction();
                }
            }
            catch (System.Exception e)
            {
                Logger.log.Error("Invalid parameters initializing FrmHttAnalyzer");
                Logger.log.Error(e);
            }
        }

        /// <summary>
        /// Row 0 is the header row. CNC and COH_DATA get width 0 unless the build privilege is
        /// PUBLIC, which hides them visually; HideCols changes made elsewhere do not affect that
        /// width.
        /// </summary>
        public void InitColHeaders()
        {
            dataGridControl[0, (int)COL.PHYS_ADDR].Text = "Physical Address";
            dataGridControl[0, (int)COL.NODE].Text = "Node";
            dataGridControl[0, (int)COL.QUADWORD].Text = "Quadword";
            dataGridControl[0, (int)COL.CTRL_BYTE].Text = "Ctrl Byte";
            dataGridControl[0, (int)COL.TSC].Text = "TSC";
            dataGridControl[0, (int)COL.TRACE_TYPE].Text = "Type";
            dataGridControl[0, (int)COL.CNC].Text = "C/NC";
            dataGridControl[0, (int)COL.PORT].Text = "Src->Dest";
            dataGridControl[0, (int)COL.ROUTE].Text = "Route Info";
            dataGridControl[0, (int)COL.CMD_NAME].Text = "Command Type";
            dataGridControl[0, (int)COL.ADDRESS].Text = "Address";
            dataGridControl[0, (int)COL.SRCTAG].Text = "SrcTag";
            dataGridControl[0, (int)COL.COH_DATA].Text = "Routing(Detailed)";
            dataGridControl[0, (int)COL.DEF].Text = "Packet Definition";

            this.dataGridControl.ColWidths[(int)COL.PHYS_ADDR] = 120;
            this.dataGridControl.ColWidths[(int)COL.NODE] = 40;
            this.dataGridControl.ColWidths[(int)COL.QUADWORD] = 120;
            this.dataGridControl.ColWidths[(int)COL.CTRL_BYTE] = 60;
            this.dataGridControl.ColWidths[(int)COL.TSC] = 120;
            this.dataGridControl.ColWidths[(int)COL.TRACE_TYPE] = 45;
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.PUBLIC)
                this.dataGridControl.ColWidths[(int)COL.CNC] = 50;
            else
                this.dataGridControl.ColWidths[(int)COL.CNC] = 0;
            this.dataGridControl.ColWidths[(int)COL.PORT] = 65;
            this.dataGridControl.ColWidths[(int)COL.ROUTE] = 70;
            this.dataGridControl.ColWidths[(int)COL.ADDRESS] = 75;
            this.dataGridControl.ColWidths[(int)COL.SRCTAG] = 50;
            this.dataGridControl.ColWidths[(int)COL.CMD_NAME] = 290;
            this.dataGridControl.ColWidths[(int)COL.DEF] = 360;
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.PUBLIC)
                this.dataGridControl.ColWidths[(int)COL.COH_DATA] = 250;
            else
                this.dataGridControl.ColWidths[(int)COL.COH_DATA] = 0;
        }

        #region file IO
        //********************************************************************
        //  File I/O related functions
        #region menu click
        private void m_miLoad_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }

        private void m_miSave_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        #endregion

        // 'IHDTSaveable Interface'
        // Returns:
        //     true, saving is always enabled.
        public bool SaveEnabled()
        {
            return true;
        }

        #region File IO
        /// <summary>
        /// Save As is always enabled.
        /// </summary>
        /// 
        public bool SaveAsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Never writes silently to a previous file; it always prompts through SaveFormAs.
        /// </summary>
        public void SaveForm()
        {
            SaveFormAs();
        }

        /// <summary>
        /// Save to a new file.
        /// </summary>
        public void SaveFormAs()
        {
            // FilterIndex is 1-based: 1 is the native .httdv file and 2 is text. Index 3, the .bin
            // dump, exists only when a single node/core is selected, because that filter is
            // appended only then.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HyperTransport™ Trace Data Viewer File (*.httdv)|*.httdv|Text File (*.txt)|*.txt";
            if (!hdtFeatureController.AllNodesOrCoresSelected) saveFileDialog.Filter += "|Memory Dump file - buffer only (*.bin)|*.bin";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // FileMode.Create truncates an existing file of the same name.
                    FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:      // Native binary format
                            {
                                // Write the form data to the file using the binary
                                // formatter.
                                BinaryFormatter bf = new BinaryFormatter();
                                // FormData builds a fresh snapshot wrapping the controller's
                                // ControllerData.
                                bf.Serialize(stream, this.FormData);
                                break;
                            }
                        case 2:
                            {
                                // Save to text file
                                StreamWriter writer = new StreamWriter(stream);
                                writer.BaseStream.Seek(0, SeekOrigin.End);
                                SaveToTextFile(writer);
                                writer.Flush();
                                break;
                            }

                        case 3:
                            {
                                // The controller writes the dump straight into the open stream.
                                m_controller.SaveToMemoryDumpFile(stream);
                                break;
                            }
                    }
                    stream.Close();        //close the file handle
                }
                catch (IOException error)
                {
                    // Only IOException is caught here; other exceptions from serialization leave
                    // this method.
                    MessageBox.Show(error.Message, "Save Error");
                }
            }
        }

        /// <summary>
        /// Loads data from a user selected file from a File Open Dialog.
        /// </summary>
        public void LoadFormData()
        {
            // Filter indexes differ from the save dialog: here the .bin dump is index 2 and
            // appears only when a single node/core is selected.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            object loadedData = null;
            openFileDialog.Filter = "HyperTransport™ Trace Data Viewer File (*.httdv)|*.httdv";
            if (!hdtFeatureController.AllNodesOrCoresSelected) openFileDialog.Filter += "|Memory Dump file - buffer only (*.bin)|*.bin";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Stream stream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read);
                    BinaryFormatter bf = new BinaryFormatter();
                    // Types read from the file are resolved through FormDataBinder.
                    bf.Binder = new FormDataBinder();
                    try
                    {
                        switch (openFileDialog.FilterIndex)
                        {
                            case 1:
                                loadedData = bf.Deserialize(stream);
                                break;

                            case 2:
                                // The cast holds because the stream was opened as a FileStream
                                // above.
                                m_controller.LoadMemoryDumpFile((FileStream)stream);
                                // A dump file loads without timestamps shown; AddEntriesToGrid
                                // then sizes the grid from the controller's lists.
                                dataGridControl.HideCols[(int)COL.TSC] = true;
                                AddEntriesToGrid();
                                break;
                        }
                    }
                    // Raised when a Deserialization Error Occurs
                    catch (SerializationException)
                    {
                        // A corrupt or foreign .httdv file leaves loadedData null, so FormData is
                        // not replaced and the grid is only refreshed.
                        loadedData = null;
                    }

                    stream.Close();
                }
                catch (IOException error)
                {
                    MessageBox.Show(error.Message, "Save Error");
                }
            }

            if (loadedData != null && loadedData is HTTAnalyzerData)
            {
                FormData = loadedData as HTTAnalyzerData;
            }
            this.dataGridControl.Refresh();
        }
        #endregion

        #region FormDataObject
        /// <summary>
        /// Serializable wrapper tagged with the feature name and form name; its payload is the
        /// ControllerData set by the FormData getter. The SerializationInfo constructor lets
        /// BinaryFormatter rebuild it.
        /// </summary>
        [Serializable]
		public class HTTAnalyzerData : FormDataObject
		{
            public HTTAnalyzerData(Form f)
                : base(FeatureNames.HTTraceAnalyzerForm, f.Name)
			{
			}
			
			public HTTAnalyzerData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}
		
		/// <summary>
		/// Get/Set FormData object for Save/Load operations
		/// </summary>
		/// 
		public FormDataObject FormData
		{
			get
			{
                // Each get builds a new object rather than returning a cached one.
                HTTAnalyzerData formData = new HTTAnalyzerData(this);
                formData.ControllerData = m_controller.ControllerData;
                return formData;
			}
			set
			{
				// Values of any other type are ignored. In reader mode the node/core selector is
				// rebuilt from the loaded cores per node, the grid becomes read-only, and the
				// controller buttons are disabled so no hardware read can replace the loaded data.
				if ((value != null) && (value is HTTAnalyzerData))
                {
                    HTTAnalyzerData read = value as HTTAnalyzerData;

                    m_controller.ControllerData = read.ControllerData as HTTAnalyzerController.HTTAnalyzerControllerData;
                    if (m_controller.ReaderMode)
                    {
                        hdtFeatureController.InitializeNodeCore(m_controller.CoresPerNode);
                        dataGridControl.SetViewState(HDTGridState.READONLY);
                    }
                    dataGridControl.HideCols[(int)COL.TSC] = true;
                    AddEntriesToGrid();
                    hdtFeatureController.ButtonsEnabled = !m_controller.ReaderMode;
                }
			}
		}

        public PrintDocument GetPrintDocument()
        {
            // Prints the main trace grid only.
            GridPrintDocument hdtPD = new GridPrintDocument(dataGridControl, true);
            return hdtPD;
        }
        #endregion
        #endregion
        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return hdtFeatureController;
            }
        }

        // Mandatory delegate function.  This is called by the 
        // grid control to fill up the buffer.
        public void  GetGridBuf(GridDataBuffer gridData)
        {
            try
            {
                // The controller first builds entries for this page for the selected node. The
                // loops then cover rows TopRow up to BottomRow minus one. The buffer is addressed
                // relative to the page and shifted by one column. For example, with TopRow 128,
                // row 130 and column PORT (8), the cell goes to Buffer[2,7].
                m_controller.CreateNewTraceEntries(hdtFeatureController.GetSelectedNode(), gridData.TopRow, gridData.BottomRow);
                for (int row = gridData.TopRow; row < gridData.BottomRow; row++)
                {
                    for (int col = 1; col <= this.dataGridControl.ColCount; col++)
                    {
                        GridStyleInfo t = new GridStyleInfo();
                        t.ReadOnly = true;

                        // Odd rows are shaded to make alternating bands.
                        if ((row % 2) == 1)
                            t.BackColor = Color.LightGray;

                        //load an item
                        Object o = m_controller.traceEntries[row];

                        // A row with no entry yet is shown blank instead of failing.
                        if (o != null)
                        {
                            HTTraceEntry he = o as HTTraceEntry;
                            if (col == (int)COL.PHYS_ADDR)
                            {
                                t.Text = he.PhysicalAddress.ToString("X16");
                            }
                            else if (col == (int)COL.NODE)
                            {
                                t.Text = he.Node.ToString("X2");
                            }
                            else if (col == (int)COL.QUADWORD)
                            {
                                t.Text = he.Quadword.ToString("X16");
                            }
                            else if (col == (int)COL.CTRL_BYTE)
                            {
                                t.Text = he.ControlByte.ToString("X2");
                            }
                            else if (col == (int)COL.TSC)
                            {
                                t.Text = ("TSC(" + he.Timestamp.ToString("X16") + ")");
                            }
                            else if (col == (int)COL.TRACE_TYPE)
                            {
                                t.Text = he.TraceType;
                            }
                            else if (col == (int)COL.CNC)
                            {
                                t.Text = he.Coherency;
                            }
                            else if (col == (int)COL.PORT)
                            {
                                t.Text = he.SrcDest;
                            }
                            else if (col == (int)COL.ROUTE)
                            {
                                t.Text = he.RouteInfo;
                            }
                            else if (col == (int)COL.CMD_NAME)
                            {
                                t.Text = he.CommandNameField;
                            }
                            else if (col == (int)COL.ADDRESS)
                            {
                                t.Text = he.AddressField;
                            }
                            else if (col == (int)COL.SRCTAG)
                            {
                                t.Text = he.SourceTag;
	                        }
	                        else if (col == (int)COL.COH_DATA)
	                        {
	                            t.Text = he.CoherentData;
	                        }
	                        else if (col == (int)COL.DEF)
	                        {
	                            t.Text = he.GetPacketDefinition();
                            }
                        }
                        else
                        {
                            t.Text = "";
                        }
                        gridData.Buffer[row - gridData.TopRow, col-1] = t;
                    }
                }
            }
            catch
            {
            }
        }

        
        /// <summary>
        /// The physical address column is hidden whenever the controller reports IsTCB. The row
        /// count comes from traceEntries, falls back to dumpedTraceEntries, and is 0 when both are
        /// null. SetBufferSize then makes the grid request pages of BufferDisplaySize rows from
        /// GetGridBuf.
        /// </summary>
        private void AddEntriesToGrid()
        {
            dataGridControl.HideCols[(int)COL.PHYS_ADDR] = m_controller.IsTCB;

            if (m_controller.traceEntries != null)
            {
                dataGridControl.RowCount = m_controller.traceEntries.Count;
            }
            else if (m_controller.dumpedTraceEntries != null)
            {
                dataGridControl.RowCount = m_controller.dumpedTraceEntries.Count;
            }
            else
            {
                dataGridControl.RowCount = 0;
            }
            dataGridControl.SetBufferSize(BufferDisplaySize, m_gridBufferDelegate);
        }

        // event handlers
        private void hdtFeatureController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
            // When the start type is TRACE_CACHE_BUFFER, a flag is passed on to the controller.
            // With a single node, only that node's array slots are filled. With all nodes or
            // cores, every slot from 0 to Platform.Current.Count is filled. If the address control
            // rejects the addresses, the grid is cleared and the user is told why.
            bool goodTraceBuffer = false;
            ArrayList memorySpaceList = new ArrayList();
            // The current cell goes back to the first data cell before the row count changes.
            this.dataGridControl.CurrentCell.MoveTo(1, 1);
            bool node_all_core_all = hdtFeatureController.AllNodesOrCoresSelected;
            bool libra_trace_trigger_start_addr = (addressControl.StartAddressType == HTTraceAddressControl.TRACE_ADDRESS_TYPE.TRACE_CACHE_BUFFER);
            if (!node_all_core_all)
            {
                goodTraceBuffer = addressControl.CreateMemoryObject(ref memorySpaceList, ref m_startAddress[(uint)e.currentNode], ref m_baseAddress[(uint)e.currentNode], ref m_limitAddress[(uint)e.currentNode]);
            }
            else
            {
                goodTraceBuffer = addressControl.CreateAllMemoryObjects(ref memorySpaceList, ref m_startAddress, ref m_baseAddress, ref m_limitAddress, 0, Platform.Current.Count);
            }
            if (goodTraceBuffer)
            {
                // The node comes from the NodeNumber property page value, not from e.currentNode.
                m_controller.SetupTraceEntries(NodeNumber, libra_trace_trigger_start_addr, memorySpaceList, node_all_core_all, m_startAddress, m_baseAddress, m_limitAddress);
                dataGridControl.HideCols[(int)COL.TSC] = true;
                AddEntriesToGrid();
            }
            else
            {
                this.dataGridControl.RowCount = 0;
                string message = "Invalid Start and Stop Address:  Addresses should be within the bounds of the Trace Buffer Base Register value and the Trace Buffer Limit Register value.";
                message += " Make sure the memory has been reserved correctly for the trace buffer you are trying to access.";
                MessageBox.Show(message);
            }
            this.dataGridControl.Refresh();
		}

		/// <summary>
		/// Keeps the address control's node in step with the selector so its defaults and bounds
		/// match.
		/// </summary>
		private void hdtFeatureController_SelectedNodeCoreChanged(object sender,HDTFeatureControllerArgs c)
		{
			addressControl.HTNode = hdtFeatureController.GetSelectedNode();
		}

		/// <summary>
		/// Switches the address control to all nodes and keeps refresh available in that mode.
		/// </summary>
		private void hdtFeatureController_AllNodesSelected(object sender, HDTFeatureControllerArgs c)
		{
			addressControl.SetAllNodes();
			hdtFeatureController.RefreshEnabled = true;
		}

		/// <summary>
		/// Writes rows 1 through RowCount, skipping header row 0. Only columns not flagged in
		/// HideCols are written, each followed by a tab, and there is one line per row. Columns
		/// hidden only by zero width are still written.
		/// </summary>
		private bool SaveToTextFile(StreamWriter writer)
		{
			bool success = false;
			// try to save the text
			try
			{
				string s;	// current string value
				for (int row = 1; row <= dataGridControl.RowCount; row++)
				{
					for (int col = 1; col <= dataGridControl.ColCount; col++)
					{
						if (!dataGridControl.HideCols[col])
						{
                            s = dataGridControl[row, col].Text;
                            if (s == "")
                                s = "\t";
							writer.Write(s + "\t");
						}
					}
					writer.WriteLine();
				}
			}
			catch
			{
				return false;
			}
			return success;
		}

        /// <summary>
        /// Index 0 hides every column after CTRL_BYTE, leaving physical address, node, quadword and
        /// control byte. Any index of 1 or more first builds every entry, then replaces
        /// traceEntries with the controller's filtered copy of dumpedTraceEntries. With no
        /// selection (-1), the entries are left as they are. In every case Remove becomes
        /// available.
        /// </summary>
        private void applyButton_Click(object sender, System.EventArgs e)
        {
            int selectedIndex = listBox1.SelectedIndex;
            if (selectedIndex == 0)
            {
                int numCollsDefault = (int)COL.CTRL_BYTE;
                for (int i = numCollsDefault+1; i <= dataGridControl.ColCount; i++)
                    dataGridControl.HideCols[i] = true;
            }
            else if (selectedIndex > -1)
            {
                CreateAllEntries();
                // The filter text comes from cell (2,1), which listBox1_SelectedIndexChanged
                // prepared for the chosen filter.
                m_controller.traceEntries = m_controller.FilterTraceEntries(NodeNumber, m_controller.dumpedTraceEntries, selectedIndex, filterGrid[2, 1].Text);
            }

            // 1 = Add Timestamps
            dataGridControl.HideCols[(int)COL.TSC] = (selectedIndex != 1);
            AddEntriesToGrid();
            removeButton.Enabled = true;
            this.dataGridControl.Refresh();
        }

        /// <summary>
        /// Builds entries in chunks of BufferDisplaySize so the filter sees all of them. For
        /// example, 300 dumped entries give three calls starting at 0, 128 and 256, each asking for
        /// the next 128 rows.
        /// </summary>
        private void CreateAllEntries()
        {
            if (m_controller.dumpedTraceEntries != null)
            {
                int startIndex = 0;
                while (startIndex < m_controller.dumpedTraceEntries.Count)
                {
                    m_controller.CreateNewTraceEntries(hdtFeatureController.GetSelectedNode(), startIndex, startIndex + BufferDisplaySize);
                    startIndex += BufferDisplaySize;
                }
            }
        }

        /// <summary>
        /// Restores the full list and shows columns from CTRL_BYTE + 2 (TRACE_TYPE, 6) through 14.
        /// TSC (5) is then hidden again explicitly, and AddEntriesToGrid resets the physical
        /// address column from IsTCB.
        /// </summary>
        private void removeButton_Click(object sender, System.EventArgs e)
        {
            m_controller.traceEntries = m_controller.dumpedTraceEntries;
            int numCollsDefault = (int)COL.CTRL_BYTE;
            for (int i = numCollsDefault + 2; i <= dataGridControl.ColCount; i++)
                dataGridControl.HideCols[i] = false;

            dataGridControl.HideCols[(int)COL.TSC] = true;
            AddEntriesToGrid();
            removeButton.Enabled = false;
            this.dataGridControl.Refresh();
        }

        /// <summary>
        /// Save is offered only when dumped entries exist and there is at least one; Load stays
        /// enabled.
        /// </summary>
        private void contextMenu_Popup(object sender, System.EventArgs e)
        {
            if (m_controller.dumpedTraceEntries != null && m_controller.dumpedTraceEntries.Count > 0)
                m_miSave.Enabled = true;
            else
                m_miSave.Enabled = false;
        }

        /// <summary>
        /// Prepares the input cell (2,1) for the chosen filter. Address filtering uses a custom
        /// mask cell model, registered once under its key and reused. Command and XBar filtering
        /// use combo boxes, and routing info uses a free text box. Every other index, including -1,
        /// clears the cell and disables the filter grid, since those filters take no input.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int selectedIndex = listBox1.SelectedIndex;
            int row = 2;
            int col = 1;
            if (selectedIndex == 5)         // Filter by Address
            {
                string addressMaskText = "AddressMask";
                if (!filterGrid.CellModels.ContainsKey(addressMaskText))
                    filterGrid.CellModels.Add(addressMaskText, new AddrMaskUserCellModel(this.filterGrid.Model, new AddressMask(40, "0000000000", "0000000000")));
                filterGrid[row,col].Tag = addressMaskText;
                filterGrid[row,col].CellType = addressMaskText;
            }
            else if (selectedIndex == 4)    // Filter by Command
            {
                // "Data" is offered as a choice alongside the entry names.
                StringCollection entryList = HTTEntryUtilities.ListOfEntryNames;
                entryList.Add("Data");
                AddComboBox(row, col, entryList);
            }
            else if (selectedIndex == 7)    // Filter by Routing Info
            {
                this.filterGrid.AddHDTTextBox(row,col);
                filterGrid[row, col].Text = "";
                this.filterGrid.Enabled = true;
            }
            else if (selectedIndex == 6)    // Filter by XBar
            {
                StringCollection ports = HTTEntryUtilities.GetXBarPorts();
                AddComboBox(row, col, ports);
            }
            else
            {
                filterGrid[row, col].CellType = "HDTGridTextBoxObject"; 
                filterGrid[row, col].Text = "";
                this.filterGrid.Enabled = false;
            }
        }

        /// <summary>
        /// A null or empty choice list still gives a combo box, with its mask and text cleared.
        /// Otherwise the first choice is preselected so Apply always has a value.
        /// </summary>
        private void AddComboBox(int row, int col, StringCollection choiceList)
        {
            filterGrid[row, col].CellType = "ComboBox";
            if (choiceList != null && choiceList.Count > 0)
            {
                filterGrid[row, col].ChoiceList = choiceList;
                filterGrid[row, col].Text = choiceList[0];
            }
            else
            {
                filterGrid[row, col].MaskEdit.Mask = "";
                filterGrid[row, col].Text = "";
            }
            this.filterGrid.Enabled = true;
        }

        /// <summary>
        /// Starts the text as one '0' for each mask character; for example, a mask four characters
        /// long gives "0000".
        /// </summary>
        private void AddMaskedText(int row, int col, string mask)
        {
            string maskStr = "";

            this.filterGrid.AddHDTTextBox(row,col);
            filterGrid[row, col].MaskEdit.Mask = mask;
            for (int i = 0; i < mask.Length; i++)
            {
                maskStr += "0";
            }
            filterGrid[row,col].Text = maskStr;
            this.filterGrid.Enabled = true;
        }
		#region properties
        /// <summary>
        /// The getter reads this feature's "Open with Node" property on every call, so changes made
        /// in the property page take effect on the next read or filter. The setter writes the value
        /// back to that property.
        /// </summary>
        public int NodeNumber
        {
            get
            {
                m_nodeNumber = HDTProperties.PropertyPage.GetNode(m_featureName, "Open with Node");
                return m_nodeNumber;
            }
            set
            {
                HDTProperties.PropertyPage.SetInt(m_featureName, "Open with Node", value);
                m_nodeNumber = value;
            }
        }
        #endregion

        /// <summary>
        /// Process Mnemonics
        /// </summary>
        /// <param name="charCode"></param>
        /// <returns></returns>
        protected override bool ProcessDialogChar(char charCode)
        {
            // Mnemonics are tried first, and the base handler runs only if no mnemonic matched.
            return this.ProcessMnemonic(charCode) || base.ProcessDialogChar(charCode);
        }
	}
}
