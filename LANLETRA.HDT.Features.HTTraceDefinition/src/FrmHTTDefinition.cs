/*
 * A trace-definition editor form: a grid shows the trace's Start, Capture and Stop conditions as
 * text built from clause lists that m_controller returns for the selected node. Clicking a row's
 * button opens a ClauseDefinition dialog, and the edited state is then redrawn. The
 * hdtFeatureController toolbar raises read, write and node-change events, which this form passes
 * to m_controller along with NodeNumber, a value kept in the property page. The enableWrites
 * field, together with the build privilege, decides whether dirty data and node changes may enable
 * the write buttons. Form state is saved and loaded by binary-serializing an HTTDefData that wraps
 * the controller's data, and it can also be exported as text or Perl. Static JTAG events are
 * subscribed in the constructor and removed when the form closes.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Resources;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using Logging = LANLETRA.HDT.Functions.Logger;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.HTTrace;
using Syncfusion.Windows.Forms.Grid;
#endregion

namespace LANLETRA.HDT.Features.HTTraceDefinition
{
	/// <summary>
	/// Definition editor for the Hardware Debug Tool
	/// </summary>
	public class FrmHTTDefinition : System.Windows.Forms.Form, IHDTSaveable, IHDTForm, IHDTPrintable, IHDTFeatureController, IHDTInitialize
	{
		private System.ComponentModel.IContainer components = null;
		private HDTFeatureController hdtFeatureController;
		private ContextMenu contextMenu;
		private MenuItem m_miLoad;
		private MenuItem m_miSaveAs;
		private System.Windows.Forms.Panel mainPanel;
        /// <summary>
        /// Grid row numbers, which are 1-based. AddNewState gives each state a header row, then IF
        /// rows, then one THEN row. With two clause items per state this yields rows 1 header, 2
        /// IF, 3 THEN, 4 header, 5 IF and 6 THEN, which is the layout these values and the
        /// designer's RowCount of 6 assume.
        /// </summary>
        public enum ROWS : int {STCAP_STATENAME = 1, START, CAPTURE, STOP_STATENAME, STOP, STOPTHEN };
        /// <summary>
        /// Column 1 holds the button that opens the clause dialog and carries the state number in
        /// its Tag. Column 2 shows the built expression text.
        /// </summary>
        public enum COL : int {IF_THEN_BUTTON = 1, EXPRESSION = 2 };

        /// <summary>
        /// Serializable wrapper that SaveFormAs writes and LoadFormData reads back. It carries the
        /// controller's data in ControllerData.
        /// </summary>
        [Serializable]
        public class HTTDefData : FormDataObject
        {
            public HTTDefData(Form f) :
                base(FeatureNames.HTTDefinitionForm, f.Name)
            {
            }
            /// <summary>
            /// Deserialization constructor used by BinaryFormatter. It hands all fields to the base
            /// class.
            /// </summary>
            public HTTDefData(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        /// <summary>
        /// Set by EnableWrites from the node's write access. When false in a non-LEAF build, dirty
        /// data no longer turns on the write-changes button.
        /// </summary>
        private bool enableWrites = true;
        string m_featureName = null;
        private Panel gridPanel;
        private HDTGridControl regGridControl;
        private Button dataAnalyzerButton;
        private Button goButton;
        private Panel controlPanel;
        private HTTraceAddressControl addressControl;
        private ToolTip goToolTip;
        private Label addrLabel;
        private Button registersButton;
        /// <summary>
        /// Holds the register settings and hardware operations. Nearly every handler here delegates
        /// to it.
        /// </summary>
        HTTDefinitionController m_controller = null;

        #region Form initialization

        /// <summary>
        /// For hdt.xml initlaization
        /// </summary>
		public FrmHTTDefinition(string featureName, HTTDefinitionController controller)
		{
			// The controls must exist before Init, and m_controller must be assigned before Init,
			// because Init reads CoresPerNode and views from it.
			InitializeComponent();
            this.addressControl.FeatureName = featureName;
            m_featureName = featureName;
            m_controller = controller;
            // Initialize performs the work that was originally put into form initialization
            Init();
            //don't do a read unless HDT is stopped
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
            // Both events are static. They are unsubscribed in FrmHTTDefinition_Closed so a closed
            // form does not keep receiving hardware notifications.
            JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
        }

        public void InitializeForm(ArrayList objects)
        {
            try
            {
                // Only a one-element list is used, and its element is taken as the node number.
                // Any other count leaves the form as Init set it.
                if (objects.Count == 1)
                {
                    // Initialize the start and stop address types and values
                    this.hdtFeatureController.SetNodeCore((int)objects[0], 0);
                    // Selecting core 0 of that node and then running the read action loads the
                    // node's registers, just as a Read click would.
                    this.hdtFeatureController.ReadClickAction();   
                }
            }
            catch(Exception ex)
            {
                // An element that is not a boxed int makes the cast throw. That is logged here and
                // the form stays on its current node.
                Logging.log.Error("Invalid parameters initializing FrmHTTDefinition");
                Logging.log.Error(ex);
            }
        }

        #endregion Form initialization

        #region Windows generated methods

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmHTTDefinition));
            this.mainPanel = new System.Windows.Forms.Panel();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.regGridControl = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.m_miLoad = new System.Windows.Forms.MenuItem();
            this.m_miSaveAs = new System.Windows.Forms.MenuItem();
            this.controlPanel = new System.Windows.Forms.Panel();
            this.goButton = new System.Windows.Forms.Button();
            this.registersButton = new System.Windows.Forms.Button();
            this.dataAnalyzerButton = new System.Windows.Forms.Button();
            this.addressControl = new LANLETRA.HDT.HDTLib.TraceAddressControls.HTTraceAddressControl();
            this.addrLabel = new System.Windows.Forms.Label();
            this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.goToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mainPanel.SuspendLayout();
            this.gridPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.regGridControl)).BeginInit();
            this.controlPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.AutoScroll = true;
            this.mainPanel.Controls.Add(this.gridPanel);
            this.mainPanel.Controls.Add(this.controlPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(712, 349);
            this.mainPanel.TabIndex = 0;
            // 
            // gridPanel
            // 
            this.gridPanel.Controls.Add(this.regGridControl);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 0);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(712, 205);
            this.gridPanel.TabIndex = 3;
            // 
            // regGridControl
            // 
            this.regGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.regGridControl.ColCount = 2;
            this.regGridControl.ColWidths = (Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)resources.GetObject("regGridControl.ColWidths");
            this.regGridControl.ContextMenu = this.contextMenu;
            this.regGridControl.Data = (Syncfusion.Windows.Forms.Grid.GridData)resources.GetObject("regGridControl.Data");
            this.regGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.ExcelDouble;
            this.regGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.regGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.regGridControl.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Automatic;
            this.regGridControl.Location = new System.Drawing.Point(0, 0);
            this.regGridControl.Name = "regGridControl";
            this.regGridControl.Properties.ColHeaders = false;
            this.regGridControl.Properties.RowHeaders = false;
            this.regGridControl.RowCount = 6;
            this.regGridControl.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left 
            | System.Windows.Forms.MouseButtons.Middle)));
            this.regGridControl.Size = new System.Drawing.Size(712, 205);
            this.regGridControl.TabIndex = 0;
            this.regGridControl.Text = "hdtGridControl1";
            this.regGridControl.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Automatic;
            this.regGridControl.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.regGridControl_CellButtonClicked);
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_miLoad,
            this.m_miSaveAs});
            // 
            // m_miLoad
            // 
            this.m_miLoad.Index = 0;
            this.m_miLoad.Text = "Load";
            this.m_miLoad.Click += new System.EventHandler(this.m_miLoad_Click);
            // 
            // m_miSaveAs
            // 
            this.m_miSaveAs.Index = 1;
            this.m_miSaveAs.Text = "Save As";
            this.m_miSaveAs.Click += new System.EventHandler(this.m_miSaveAs_Click);
            // 
            // controlPanel
            // 
            this.controlPanel.AutoScroll = true;
            this.controlPanel.Controls.Add(this.goButton);
            this.controlPanel.Controls.Add(this.registersButton);
            this.controlPanel.Controls.Add(this.dataAnalyzerButton);
            this.controlPanel.Controls.Add(this.addressControl);
            this.controlPanel.Controls.Add(this.addrLabel);
            this.controlPanel.Controls.Add(this.hdtFeatureController);
            this.controlPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.controlPanel.Location = new System.Drawing.Point(0, 205);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.Size = new System.Drawing.Size(712, 144);
            this.controlPanel.TabIndex = 2;
            // 
            // goButton
            // 
            this.goButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.goButton.Location = new System.Drawing.Point(0, 120);
            this.goButton.Name = "goButton";
            this.goButton.TabIndex = 2;
            this.goButton.Text = "Start Trace";
            this.goButton.Click += new System.EventHandler(this.goButton_Click);
            // 
            // registersButton
            // 
            this.registersButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.registersButton.Location = new System.Drawing.Point(168, 120);
            this.registersButton.Name = "registersButton";
            this.registersButton.Size = new System.Drawing.Size(96, 23);
            this.registersButton.TabIndex = 1;
            this.registersButton.Text = "Advanced Setup";
            this.registersButton.Click += new System.EventHandler(this.registersButton_Click);
            // 
            // dataAnalyzerButton
            // 
            this.dataAnalyzerButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.dataAnalyzerButton.Location = new System.Drawing.Point(80, 120);
            this.dataAnalyzerButton.Name = "dataAnalyzerButton";
            this.dataAnalyzerButton.Size = new System.Drawing.Size(80, 23);
            this.dataAnalyzerButton.TabIndex = 0;
            this.dataAnalyzerButton.Text = "Analyze Data";
            this.dataAnalyzerButton.Click += new System.EventHandler(this.dataAnalyzerButton_Click);
            // 
            // addressControl
            // 
            this.addressControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.addressControl.Location = new System.Drawing.Point(0, 23);
            this.addressControl.Name = "addressControl";
            this.addressControl.Size = new System.Drawing.Size(296, 97);
            this.addressControl.StartTypeString = "User Defined";
            this.addressControl.StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
            this.addressControl.StopTypeString = "User Defined";
            this.addressControl.TabIndex = 3;
            // 
            // addrLabel
            // 
            this.addrLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.addrLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addrLabel.Location = new System.Drawing.Point(0, 0);
            this.addrLabel.Name = "addrLabel";
            this.addrLabel.Size = new System.Drawing.Size(712, 23);
            this.addrLabel.TabIndex = 4;
            this.addrLabel.Text = "View data from Address Range:";
            // 
            // hdtFeatureController
            // 
            this.hdtFeatureController.ButtonsEnabled = true;
            this.hdtFeatureController.ButtonsVisible = true;
            this.hdtFeatureController.CoresVisible = false;
            this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController.Location = new System.Drawing.Point(0, 120);
            this.hdtFeatureController.Name = "hdtFeatureController";
            this.hdtFeatureController.NodeCoreEnabled = true;
            this.hdtFeatureController.NodesVisible = true;
            this.hdtFeatureController.RefreshEnabled = true;
            this.hdtFeatureController.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController.Size = new System.Drawing.Size(712, 24);
            this.hdtFeatureController.TabIndex = 0;
            this.hdtFeatureController.WriteAllEnabled = true;
            this.hdtFeatureController.WriteAllVisible = true;
            this.hdtFeatureController.WriteChangeEnabled = true;
            this.hdtFeatureController.WriteChgVisible = true;
            this.hdtFeatureController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_WriteAllClick);
            this.hdtFeatureController.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_AllNodesWriteClick);
            this.hdtFeatureController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_ReadClick);
            this.hdtFeatureController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_AllNodesSelected);
            this.hdtFeatureController.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_AllNodesWriteAllClick);
            this.hdtFeatureController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_WriteClick);
            this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_SelectedNodeCoreChanged);
            // 
            // goToolTip
            // 
            this.goToolTip.AutoPopDelay = 50000;
            this.goToolTip.InitialDelay = 500;
            this.goToolTip.ReshowDelay = 100;
            // 
            // FrmHTTDefinition
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(712, 349);
            this.ContextMenu = this.contextMenu;
            this.Controls.Add(this.mainPanel);
            this.Name = "FrmHTTDefinition";
            this.Text = "FrmHTTDefintion";
            this.Closed += new System.EventHandler(this.FrmHTTDefinition_Closed);
            this.mainPanel.ResumeLayout(false);
            this.gridPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.regGridControl)).EndInit();
            this.controlPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
        
        #region Form construction methods
        /// <summary>
        /// Initializes the form to be used.  This method is called by the constructor
        /// after the Windows Form generated method InitializeComponent().
        /// By doing this, a "reset" can easily be created by calling Init().
        /// </summary>
        public void Init()
        {
            // Prefix and node/core setup must come first, because GetSelectedNode is used below
            // and in SetupNewRow.
            this.hdtFeatureController.NodePrefix = HTTraceUtilities.HTNODE_STRING;
            this.hdtFeatureController.InitializeNodeCore(m_controller.CoresPerNode);
            this.addressControl.SetAddressDefaults(this.hdtFeatureController.GetSelectedNode());
            //Tooltips
            this.goToolTip.SetToolTip(this.goButton, HTDConstants.goTooltip);

            // Setup the grid...
            AddHdtObjToGrid(0);
            // AddHdtObjToGrid above subscribes to the node 0 views. Setting RowCount to zero then
            // drops the designer rows so the two AddNewState calls can rebuild rows 1 to 6 from
            // scratch.
            regGridControl.RowCount = 0;
            // Do not show STATE button for the STATE CHANGE MODULE BASIC FORMAT BLOCK
			AddNewState(HTDConstants.REG_INDEX.START);
			// Start is built first so that its header lands on row 1 and Stop's header on row 4,
			// matching ROWS.
			AddNewState(HTDConstants.REG_INDEX.STOP);
        }//InitProc
        #endregion  Form construction Methods

        #region Panel creation/maintenence
		/// <summary>
		/// Appends one state block at the end of the grid. The block is a header at RowCount minus
		/// NUM_CLAUSE_ITEMS, followed by NUM_CLAUSE_ITEMS clause rows ending at the new RowCount.
		/// The IF and THEN rows are filled by SetupClauseRows.
		/// </summary>
		protected void AddNewState(HTDConstants.REG_INDEX stateNum)
		{
			//Add the State Header Row
			regGridControl.RowCount += HTDConstants.NUM_CLAUSE_ITEMS + 1;

			//Setup the State Header Row
			SetupStateTitle(regGridControl.RowCount - HTDConstants.NUM_CLAUSE_ITEMS);

			// Setup associated Clause Rows
			SetupClauseRows(regGridControl.RowCount - (HTDConstants.NUM_CLAUSE_ITEMS - 1), stateNum,
				HTDConstants.NUM_CLAUSE_ITEMS);
		}
 
		/// <summary>
		/// The covered range merges every column of the row into one cell, so only the column 1
		/// style is set. Only rows 1 and 4 get a label; a header on any other row stays blank.
		/// </summary>
		protected void SetupStateTitle(int nRow)
		{
			// Make row into a header row by covering the entire row and filling it with a background color
			// and a bold title font...
			regGridControl.Model.CoveredRanges.Add(GridRangeInfo.Cells(nRow, (int) COL.IF_THEN_BUTTON, nRow,
				regGridControl.ColCount));
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].CellType = "Static";
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].HorizontalAlignment = GridHorizontalAlignment.Center;
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].BackColor = Color.FromArgb(192, 192, 192);
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].Borders.All = new GridBorder(GridBorderStyle.ExcelDouble);
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].CellAppearance = GridCellAppearance.Flat;

			if (nRow == (int) ROWS.STCAP_STATENAME)
				regGridControl[nRow, (int) COL.IF_THEN_BUTTON].Text = HTDConstants.START_LABEL;
			else if (nRow == (int) ROWS.STOP_STATENAME)
				regGridControl[nRow, (int) COL.IF_THEN_BUTTON].Text = HTDConstants.STOP_LABEL;

		}

		protected void SetupClauseRows(int startRow, HTDConstants.REG_INDEX stateNum, int numRows)
		{
			// Every row except the last is tagged as an IF row of stateNum. Example: startRow 2
			// with numRows 2 gives only row 2 here, and row 3 becomes the THEN row.
			for (int i = startRow; i < startRow + numRows - 1; i++)
			{
				SetupNewRow(i, stateNum, HTDConstants.STR_IF);
			}
			if (stateNum == 0)	// convert Start clauses to capture
				stateNum = HTDConstants.REG_INDEX.CAPTURE;	//All other state numbers handled as they are
			// The THEN row's Tag decides which state the clause dialog edits and which state
			// RefreshRegisters later draws into that row.
			SetupNewRow(startRow + numRows - 1, stateNum, HTDConstants.STR_THEN);
		}

		protected void SetupNewRow(int nRow, HTDConstants.REG_INDEX stateNum, string description)
		{
			// regGridControl_CellButtonClicked reads this Tag back and casts it to REG_INDEX, so
			// it must always hold that enum.
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].Tag = stateNum;
			regGridControl[nRow, (int) COL.IF_THEN_BUTTON].Description = description;

			// The expression cell's Tag holds the controller's view object for the selected node
			// and state. RefreshGridControl later refreshes the grid object for this cell's style.
			regGridControl[nRow, (int) COL.EXPRESSION].Tag = m_controller.GetHDTView(hdtFeatureController.GetSelectedNode(), (int)stateNum);
			for (int i = (int) COL.IF_THEN_BUTTON; i <= regGridControl.ColCount; i++)
			{
				// Each pass applies the same right and bottom double borders to the whole row
				// style.
				regGridControl.RowStyles[nRow].Borders.Right = new GridBorder(GridBorderStyle.ExcelDouble);
				regGridControl.RowStyles[nRow].Borders.Bottom = new GridBorder(GridBorderStyle.ExcelDouble);
			}
		}

        //Get the grid item and launch the ClauseDefinition dialog
		private void regGridControl_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
            // Clicks in the expression column, and all clicks in reader mode, are ignored.
            if (e.ColIndex == (int)COL.IF_THEN_BUTTON && !m_controller.ReaderMode) 
			{
                int currentNode = hdtFeatureController.GetSelectedNode();
                // The dialog works against m_controller, so the current node is stored on it
                // before the dialog opens.
                m_controller.CurrentNode = currentNode;

                HTDConstants.REG_INDEX stateNum = (HTDConstants.REG_INDEX)regGridControl[e.RowIndex, e.ColIndex].Tag;             
                if ( stateNum == HTDConstants.REG_INDEX.CAPTURE)
                {
                    //Putting the capture in the form of start
                    stateNum = HTDConstants.REG_INDEX.START;
                }                
				// CAPTURE was mapped to START above, so the dialog always edits either START or
				// STOP. On OK only that state's row is rebuilt.
				ClauseDefinition cform = new ClauseDefinition(m_controller, stateNum);
                if (cform.ShowDialog() == DialogResult.OK)
                {
                    RefreshRegisters(currentNode, stateNum);
                }
			}
		}

        /// <summary>
        /// Refreshes settings for the state column
        /// </summary>
        /// <param name="node">node to refresh</param>
        /// <param name="stateNum">State column to refresh</param>
        /// <returns>true, if the state shows as dirty</returns>
        private bool RefreshRegisters(int node, HTDConstants.REG_INDEX stateNum)
        {
            string exprString = "";
            int row;
            string opName = HTDConstants.OP_OR;
            System.Collections.ArrayList clauseList = m_controller.RetrieveSettingsByIndex(node, stateNum);
            bool dirty = m_controller.ShowAsDirty(node, clauseList, stateNum);

            if (stateNum == HTDConstants.REG_INDEX.START)
            {
                row = (int)ROWS.START;
            }
            else if (stateNum == HTDConstants.REG_INDEX.CAPTURE)
            {
                row = (int)ROWS.CAPTURE;
                opName = HTDConstants.OP_AND;
                exprString = HTDConstants.THEN_CAPTURE_STRING + " ";
            }
            else
            {
                row = (int)ROWS.STOP;
                // For Stop, the label row below (row 6) gets only the STOP_THEN_STRING text.
                // exprString is then reset so the clauses on row 5 start without that prefix.
                exprString = HTDConstants.STOP_THEN_STRING;
                // Append the first part of the object along with Then stop
                BuildClauseString(row + 1, null, null, ref exprString, stateNum);
                exprString = "";
            }

            BuildClauseString(row, clauseList, opName, ref exprString, stateNum);
            return dirty; 
        }

        //Build the child column item expression from a list of child expression strings
        private void BuildClauseString(int row, ArrayList clauseList, 
            string opName, 
            ref string exprString, HTDConstants.REG_INDEX stateNum)
        {
            // A null list adds nothing, and exprString keeps whatever prefix the caller passed.
            if (clauseList != null)
            {
                for (int i = 0; i < clauseList.Count; i++)
                {
                    if (i > 0)
                    {
                        // Joins items with a space, a line break and the operator. Example: items
                        // a and b with OP_OR give "a", a line break, then OP_OR followed by "b",
                        // which spreads the cell over two lines.
                        exprString = exprString + " " + System.Environment.NewLine + opName + " ";
                    }
                    exprString = exprString + clauseList[i];
                }
            }
            //Add (empty) to the child column item expression string if it's blank
            if (exprString.Equals("") || exprString.Equals(HTDConstants.THEN_CAPTURE_STRING + " "))
            {
                exprString += HTDConstants.EMPTY_VALUE;
            }

            //Display the child column item expression string and color it based on its current setup
            regGridControl[row, (int)COL.EXPRESSION].CellValue = exprString.Trim();
            regGridControl[row, (int)COL.EXPRESSION].TextColor = m_controller.GetTextColor(stateNum, null);           
            // The column and the row are resized after every rebuild so multi-line expressions
            // stay fully visible.
            regGridControl.ColWidths.ResizeToFit(GridRangeInfo.Col((int)COL.EXPRESSION), GridResizeToFitOptions.IncludeHeaders);
            regGridControl.RowHeights.ResizeToFit(GridRangeInfo.Row(row), GridResizeToFitOptions.IncludeHeaders);
        }
		#endregion //Panel creation/maintenence

        #region Event handling
        /// <summary>
        /// Raised by the view objects that AddHdtObjToGrid subscribes to. The object's name picks
        /// the state, and any name other than the Stop or Start register is treated as CAPTURE.
        /// </summary>
        private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			HTDConstants.REG_INDEX stateNum;
            
            int currentNode = 0;
			if(gridObject.Name.Equals( HTTraceUtilities.STOP_REG_NAME) )
				stateNum = HTDConstants.REG_INDEX.STOP;
			else if( gridObject.Name.Equals(HTTraceUtilities.START_REG_NAME))
				stateNum = HTDConstants.REG_INDEX.START;
			else 
				stateNum = HTDConstants.REG_INDEX.CAPTURE;
            // With all nodes or cores selected, node 0 is used for the refresh.
            if (!hdtFeatureController.AllNodesOrCoresSelected)
            {
                currentNode = hdtFeatureController.GetSelectedNode();
            }

            bool dirty = RefreshRegisters(currentNode, stateNum);
            if (dirty)
            {
                // The write-changes button is only ever turned on here; a clean refresh does not
                // turn it off.
                if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LEAF || enableWrites)
                {
                    this.hdtFeatureController.WriteChangeEnabled = true;
                }
            }
		}

		//Redraw all controls
		private void RefreshGridControl()
		{
			GridStyleInfo styleInfo;
			// Starts at row 2 (ROWS.START) and refreshes the expression column through the last
			// grid row.
			for( int i = (int)ROWS.START; i <= regGridControl.RowCount; i++)
			{
				styleInfo = regGridControl[ i, (int)COL.EXPRESSION];
                regGridControl.RefreshGridObject(styleInfo);
			}
		}		
		#endregion //Event handling

		#region Form Button Click helpers

		private void m_miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void m_miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}
		#endregion //Form Button Click helpers

        #region Interface Implementation

        #region IHDTSaveable implementation

        /// <summary>
        /// Save and Save As are always offered. SaveForm simply reuses the Save As dialog.
        /// </summary>
        public bool SaveEnabled()
        {
            return true;
        }
        public bool SaveAsEnabled()
        {
            return true;
        }
        public void SaveForm()
        {
            SaveFormAs();
        }

        public void SaveFormAs()
        {
			SaveFileDialog saveFileDialog = new SaveFileDialog( );
			// FilterIndex is 1-based, so the cases below map 1 to httc, 2 to txt, and 3 to 5 to
			// the three Perl entries. Those Perl entries exist only in LEAF builds.
			saveFileDialog.Filter  = "HyperTransport™ Trace Control File (*.httc)|*.httc|Text File (*.txt)|*.txt";
			//Add additional filter types based on the build privilege
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LEAF)
			{
				saveFileDialog.Filter  += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			}
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // FileMode.Create truncates any existing file, so the seek to the end below
                    // leaves the writer at position 0.
                    FileStream fileStream = new FileStream(saveFileDialog.FileName,
                        FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fileStream);
                    sw.BaseStream.Seek(0, SeekOrigin.End);
                    switch (saveFileDialog.FilterIndex)
                    {
                        //Serialized binary file
                        case 1:
                            BinaryFormatter formatter = new BinaryFormatter();
                            // The binary form is written straight to fileStream and bypasses sw.
                            // The payload is the HTTDefData built by the FormData getter.
                            formatter.Serialize(fileStream, FormData);
                            break;
                        //Readable Text Save... In reader mode this will allow the
                        //user to use the manual editor to manually modify the file
                        case 2:
                            // With all nodes or cores selected, every node's settings are written;
                            // otherwise only the selected node's settings are written.
                            if (this.hdtFeatureController.AllNodesOrCoresSelected)
                            {
                                m_controller.SaveAllToTextFile(sw);
                            }
                            else
                            {
                                m_controller.SaveToTextFile(hdtFeatureController.GetSelectedNode(), sw);
                            }
                            
                            break;
                        //Developer API Code 
                        case 3:                            
                            // The Perl exports pass both NodeNumber, read from the property page,
                            // and the node selected in the toolbar.
                            m_controller.PerlCodeRead(NodeNumber, hdtFeatureController.GetSelectedNode(), sw);
                            break;
                        case 4:
                            m_controller.PerlCodeWriteChanges(NodeNumber, hdtFeatureController.GetSelectedNode(), sw);
                            break;
                        case 5:
                            m_controller.PerlCodeWriteAll(NodeNumber, hdtFeatureController.GetSelectedNode(), sw);
                            break;

                    }
                    // Flushing sw before the stream is closed pushes buffered text output into the
                    // file. Only IOException is reported to the user.
                    sw.Flush();
                    fileStream.Close();
                }
				catch( IOException ex )
				{
					MessageBox.Show( ex.Message, "Save Error");
				}
            }
        }

        public void LoadFormData()
        {
			OpenFileDialog openFileDialog = new OpenFileDialog( );
			Object data = null;
            // Only the binary .httc format can be loaded; the text and Perl exports cannot be read
            // back.
            openFileDialog.Filter = "HyperTransport™ Trace Control File (*.httc)|*.httc";
			if( openFileDialog.ShowDialog() == DialogResult.OK)
            {
				try
				{
					FileStream fileStream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read);
					BinaryFormatter formatter = new BinaryFormatter();
					// Deserialization goes through FormDataBinder, which resolves the type names
					// stored in the file.
					formatter.Binder = new FormDataBinder();
					try
					{
						data = formatter.Deserialize(fileStream);
					}
					catch( System.Runtime.Serialization.SerializationException ex )
					{
						String exString = ex.ToString();
						if( exString.Equals("ee") ) // we have exception with text 'ee'
						{
							data = null;
						}
						// Any SerializationException ends with data null, so the load silently
						// does nothing.
						data = null;
					}
					fileStream.Close();
				}
				catch( IOException ex )
				{
					MessageBox.Show( ex.Message, "Save Error");
				}
			}
            // Anything that is not an HTTDefData, including null from a failed read or a cancelled
            // dialog, is ignored.
            if (data != null && data is HTTDefData)
            {
                FormData = (data as HTTDefData);
            }
        }

        public FormDataObject FormData
        {
            get
            {
                // Builds a new wrapper on every get. Only the controller's data is carried; the
                // grid text is rebuilt from it on load.
                HTTDefData formData = new HTTDefData(this);
                formData.ControllerData = m_controller.ControllerData;
                return formData;
            }
            set
            {
                if (value != null && value is HTTDefData)
                {
                    HTTDefData formData = (value as HTTDefData);
                    // After the controller data is replaced, everything below redraws from it for
                    // the selected node.
                    this.m_controller.ControllerData = (formData.ControllerData as HTTDefinitionController.HTTDefControllerData);
                    if (this.m_controller.ReaderMode)
                    {
                        // Loaded data can switch the controller into reader mode. The node/core
                        // list is then rebuilt and the grid made read-only so cells cannot be
                        // edited.
                        this.hdtFeatureController.InitializeNodeCore(this.m_controller.CoresPerNode);
                        this.regGridControl.SetViewState(HDTGridState.READONLY);
                    }
                    AddHdtObjToGrid(hdtFeatureController.GetSelectedNode());
                    RefreshRegisters(this.hdtFeatureController.GetSelectedNode(), HTDConstants.REG_INDEX.START);
                    RefreshRegisters(this.hdtFeatureController.GetSelectedNode(), HTDConstants.REG_INDEX.CAPTURE);
                    RefreshRegisters(this.hdtFeatureController.GetSelectedNode(), HTDConstants.REG_INDEX.STOP);

                    // This local hides the enableWrites field. LEAF builds and reader mode skip
                    // the per-node access check: the toolbar buttons are enabled unless in reader
                    // mode. Otherwise EnableWrites decides.
                    bool enableWrites = (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LEAF
                        || m_controller.ReaderMode);
                    if (enableWrites)
                    {
                        //if the editor is in reader mode, don't allow writes
                        this.hdtFeatureController.ButtonsEnabled = !m_controller.ReaderMode;
                    }
                    else
                    {
                        //not in dev mode, not in reader mode
                        EnableWrites(hdtFeatureController.GetSelectedNode());
                    }
                }
            }
        }
        #endregion IHDTSaveable implementation

        #region IHDTPrintable implementation

        /// <summary>
        /// Gets the print document for the grid on this form.
        /// </summary>
        public PrintDocument GetPrintDocument()
        {
            // Prints the grid through Syncfusion's grid print document.
            GridPrintDocument pDoc = new GridPrintDocument(this.regGridControl, true);
            return pDoc;
        }
        #endregion IHDTPrintable implementation

        #region IHDTFeatureController implementation

        public HDTFeatureController HDTFeatureController
        {
            get { return hdtFeatureController; }
        }
        #endregion IHDTFeatureController implementation

        #region HDTFeatureController delegate handling
        private void hdtFeatureController_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            // Passes the ResetTraceControl setting so the controller can reset trace control after
            // writing. The same pattern is used by the three other write handlers below.
            m_controller.WriteChanges(NodeNumber, e.currentNode, ResetTraceControl);
            //no more changes to write
            hdtFeatureController.WriteChangeEnabled = false;
        }

        private void hdtFeatureController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            m_controller.WriteAll(NodeNumber, e.currentNode, ResetTraceControl);
            hdtFeatureController.WriteChangeEnabled = false;
        }

        /// <summary>
        /// Rebinds the grid to the newly selected node: it resubscribes the view objects, points
        /// the controller at the node and redraws all three states. Writes stay disabled until data
        /// becomes dirty again.
        /// </summary>
        private void hdtFeatureController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
        {
            if (!m_controller.ReaderMode)
            {
                this.regGridControl.SetViewState(HDTGridState.NORMAL);
            }
            else
            {
                // In reader mode the grid is left untouched and the hardware buttons are disabled.
                this.hdtFeatureController.ButtonsEnabled = false;
            }
            this.hdtFeatureController.WriteChangeEnabled = false;
            this.AddHdtObjToGrid(e.currentNode);
            m_controller.CurrentNode = e.currentNode;
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.START);                
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.CAPTURE);
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.STOP);
            this.addressControl.HTNode = this.hdtFeatureController.GetSelectedNode();
            // Non-LEAF builds recheck write access for the node. LEAF builds keep their current
            // button states.
            if (Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.LEAF)
            {
                //User mode, adjust access privelage for single selected node single core
                EnableWrites(e.currentNode);
            }
        }

        private void hdtFeatureController_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            bool proceed = true;

            // Unwritten changes for the selected node would be overwritten by a read, so the user
            // must confirm first.
            if (m_controller.DirtyCount(hdtFeatureController.GetSelectedNode()) > 0)
            {
                proceed = FormUtilities.VerifyRefresh(this.hdtFeatureController);
            }
            if (proceed)
            {
                // After a read the cache matches the hardware, so there is nothing left to write
                // and the display is redrawn.
                m_controller.Read(NodeNumber, e.currentNode);
                hdtFeatureController.WriteChangeEnabled = false;
                RefreshGridControl();
            }
            this.Cursor = Cursors.Default;
        }

        private void hdtFeatureController_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            m_controller.WriteToAllNodes(NodeNumber, e.currentNode, ResetTraceControl);
            //no more changes to write
            hdtFeatureController.WriteChangeEnabled = false;
        }

        private void hdtFeatureController_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
        {
            m_controller.WriteChangesToAllNodes(NodeNumber, e.currentNode, ResetTraceControl);
            //no more changes to write
            hdtFeatureController.WriteChangeEnabled = false;
        }

        /// <summary>
        /// The grid is put back into normal view, and the address control switches to all nodes.
        /// Each state is then redrawn for e.currentNode.
        /// </summary>
        private void hdtFeatureController_AllNodesSelected(object sender, HDTFeatureControllerArgs e)
        {
            this.regGridControl.SetViewState(HDTGridState.NORMAL);
            this.addressControl.SetAllNodes();

            //Refresh the cell display value, since it was locked
            this.RefreshGridControl();

            m_controller.CurrentNode = e.currentNode;
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.START);
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.CAPTURE);
            this.RefreshRegisters(e.currentNode, HTDConstants.REG_INDEX.STOP);
            if (Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.LEAF)
            {
                //User mode, adjust access privelage for AllNodes Display
                this.EnableWrites(e.currentNode);
            }
        }

        #endregion HDTFeatureController delegate handling

        #endregion Interface Implementation

        #region Grid helpers

        /// <summary>
        /// Subscribes OnDataChanged on each displayed view object for the node and checks whether
        /// any of them hold unwritten data. If so, and writes are permitted, the write-changes
        /// button is turned on.
        /// </summary>
        private void AddHdtObjToGrid(int node)
        {
            HDTGridObject hdtObject;            
            bool dirty = false;
            try
            {
                // Once one dirty object is found the remaining objects are still subscribed, but
                // their state is no longer checked.
                for (int i = 0; i < m_controller.NumberRegistersDisplayed; i++)
                {
                    hdtObject = m_controller.GetHDTView(node, i);
                    hdtObject.OnDataChanged +=
                        new HDTGridObject.DataChangedDelegate(OnDataChanged);
                    if (!dirty)
                    {                        
                        if (hdtObject.DataState == VALUE_STATUS.DIRTY)
                        {                            
                            //there is something to write
                            dirty = true;
                        }  
                    }
                }
            //this needs to be done outside HDT object scope
            if (dirty)
            {
                bool enableWrites = (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.LEAF
                    || this.enableWrites);
                if (enableWrites)
                {
                    hdtFeatureController.WriteChangeEnabled = true;
                }                
            }
            }
            catch 
            {
            }
            //If the regsiter value changed, the controller need to refreh the regsiter view
            RefreshGridControl();
        }		

        /// <summary>
        /// Stores the node's write access in the enableWrites field and applies it to Write All and
        /// the Start Trace button. Write-changes is only ever switched off here, never on.
        /// </summary>
        private void EnableWrites(int node)
        {
            enableWrites = HTTraceUtilities.EnableWriteAccess(NodeNumber, node);
            
            this.hdtFeatureController.WriteAllEnabled = enableWrites;
            if (this.hdtFeatureController.WriteChangeEnabled)
            {
                this.hdtFeatureController.WriteChangeEnabled = enableWrites;
            }            
            goButton.Enabled = enableWrites;
        }
        #endregion Grid handling
        #region JTage interface handling
        /// <summary>
        /// Reads the selected node when the DB-ready lines all go high with the On setting checked,
        /// or all go low with the Off setting checked. Any other state is ignored.
        /// </summary>
        private void OnDBReadyChanged(DBReadyState state)
        {
            // Monitor HDT sync for enabled setting
            bool enabled_on = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT On");
            // Monitor HDT sync for disabled setting
            bool enabled_off = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT Off");

            if ((enabled_on && state.Equals(DBReadyState.ALL_HIGH)) ||
                (enabled_off && state.Equals(DBReadyState.ALL_LOW)))
            {
                m_controller.Read(NodeNumber, hdtFeatureController.GetSelectedNode());
                RefreshGridControl();
            }
        }

        /// <summary>
        /// Only the controller's cached values are re-read here; the grid is not redrawn.
        /// </summary>
        private void OnSingleStep(object sender, JTagArgs e)
        {
            if (PropertyPage.GetBool(m_featureName,
                "Refresh sync with Single Step"))
            {
                m_controller.Read(NodeNumber, hdtFeatureController.GetSelectedNode());
            }
        }
        #endregion
        #region DataAnalyzer methods
        private void registersButton_Click(object sender, EventArgs e)
        {
            // The new feature is opened only when the grandparent of the parent form is an
            // IHDTApplication.
            if (this.ParentForm.Parent.Parent is IHDTApplication)
            {
                ArrayList paramList = new ArrayList();
                string feature = FeatureNames.HTTraceRegistersForm;
                HDTGlobals.HDTApplication.CreateFeature(feature, true, paramList);
            }
        }

        private void dataAnalyzerButton_Click(object sender, EventArgs e)
        {
            // The trace is stopped before the check below, so it is stopped even when the analyzer
            // does not open.
            this.m_controller.StopNow( NodeNumber, this.hdtFeatureController.GetSelectedNode());
            if (this.ParentForm.Parent.Parent is IHDTApplication)
            {
                string feature = FeatureNames.HTTraceAnalyzerForm;
                
                ArrayList paramList;
                // Initialize the start and stop address types and values
                paramList = new ArrayList();
                // Parameter order is start address, start type, stop address, stop type, then the
                // node.
                paramList.Add(this.addressControl.StartAddress);
                paramList.Add(this.addressControl.StartTypeString);
                paramList.Add(this.addressControl.StopAddress);
                paramList.Add(this.addressControl.StopTypeString);
                paramList.Add(this.hdtFeatureController.GetSelectedNode());
                HDTGlobals.HDTApplication.CreateFeature(feature, true, paramList);
            }
        }

        /// <summary>
        /// Programs and starts the trace on the selected node in a fixed order: enter HDT mode, set
        /// disable bits, set trace mode, set the pointer base, write all registers through the
        /// toolbar action, and exit HDT mode. The two property-page flags control whether DB-ready
        /// is entered and exited around this sequence.
        /// </summary>
        private void goButton_Click(object sender, System.EventArgs e)
        {
            //If the editor user HDT mode and enter exit persistently and we didn't
            //enter HDT mode, bail out of the operation altogether
            bool enterDamode = PropertyPage.GetBool(m_featureName, HTTraceUtilities.EnterDBRdyOnGo);
            bool exitDamode = PropertyPage.GetBool(m_featureName, HTTraceUtilities.ExitDBRdyOnGo);
            bool enteredHDT = this.m_controller.EnterHDTMode(enterDamode);
            // When HDT mode cannot be entered nothing is written and ExitHDTMode is never called.
            if(!enteredHDT)
            {
                System.Windows.Forms.MessageBox.Show("Failed to enter HDT mode. Cannot apply values to the Trace Registers.",
                    "HyperTransport™ Trace Control", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            m_controller.SetDisableBits(NodeNumber, hdtFeatureController.GetSelectedNode());            
            m_controller.SetTraceMode(NodeNumber, hdtFeatureController.GetSelectedNode(),ResetTraceControl, UseTCBMode);
            bool setPointerToBase = PropertyPage.GetBool(m_featureName, HTTraceUtilities.SetPtrToBase);
            m_controller.AutoSetPointerToBase(NodeNumber, setPointerToBase, ResetTraceControl);

            this.hdtFeatureController.WriteAllClickAction();
            m_controller.ExitHDTMode(exitDamode);
        }

        /// <summary>
        /// The node number kept in the property page under "Open with Node". It is separate from
        /// the node selected in the toolbar, and both are passed to the controller.
        /// </summary>
        public int NodeNumber
        {
            get
            {
                return PropertyPage.GetNode(m_featureName, "Open with Node");
            }
            set
            {
                PropertyPage.SetInt(m_featureName, "Open with Node", value);
            }
        }
        #endregion DataAnalyzer methods

        protected override bool ProcessDialogChar(char charCode)
        {
            // Mnemonics are tried first so Alt-free accelerator keys reach the buttons before
            // default dialog handling.
            if (ProcessMnemonic(charCode))
            {
                return true;
            }

            return base.ProcessDialogChar(charCode);
        }

        private void FrmHTTDefinition_Closed(object sender, EventArgs e)
        {
            // Removing a new delegate with the same target and method detaches the one added in
            // the constructor. The controller is disposed last, once no event can reach this form.
            JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
            m_controller.Dispose();
        }

        #region Hyper Trace accessors
        /// <summary>
        /// Returns True if the harware reset to HT_TraceControl register after trace start is enable by the user
        /// </summary>
        public bool ResetTraceControl
        {
            get
            {
                // Stored per feature in the property page, so the value persists across uses of
                // the form and is passed to every write.
                return PropertyPage.GetBool(m_featureName, HTTraceUtilities.ResetTraceControl);
            }
            set
            {
                PropertyPage.SetBool(m_featureName, HTTraceUtilities.ResetTraceControl, value);
            }
        }

        /// <summary>
        /// Returns True if the TCB mode is enabled by the user
        /// </summary>
        public bool UseTCBMode
        {
            get
            {
                // Passed to SetTraceMode when Start Trace is pressed.
                return PropertyPage.GetBool(m_featureName, HTTraceUtilities.USE_TCB_MODE);
            }
            set
            {
                PropertyPage.SetBool(m_featureName, HTTraceUtilities.USE_TCB_MODE, value);
            }
        }
        #endregion
    }
}
