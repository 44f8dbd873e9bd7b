/*
 * Windows form that turns branch trace entries, chosen through an address control, into a
 * scrollable grid of decoded instructions for one node and core. It also keeps the three register
 * inputs (GDTR, LDTR, CR3) that the analysis needs. On the feature controller's Read click it
 * parses the register text, builds trace entries and hands them to
 * BTHBCodeFlowController.PreAnalyzeSetup; a progress controller then calls AnalyzeTraceEntry once
 * per entry. When the work ends, the code flow grid is sized to the instruction count and fills
 * visible rows through GetGridBuf, asking the controller for each cell by row number and coloring
 * rows by match type. Node or core changes are pushed to the address control, register grid and
 * controller together, colors come from the property page, and state can be saved as binary
 * BTHBCFFormData or as a text report.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;


using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{

    /// <summary>
    /// Implements the form, feature controller, save and print interfaces. m_controller holds the
    /// analysis results, and every code flow cell is read from it by row number, so the grid keeps
    /// no data of its own.
    /// </summary>
    public class BTHBCodeFlowForm : System.Windows.Forms.Form, IHDTForm, HDTLib.IHDTFeatureController,
                                    HDTLib.IHDTSaveable, HDTLib.IHDTPrintable
    {
        #region Class Labels
        /// <summary>
        /// Columns of gridRegisters. NAME is 0, the row header column, so ColCount = NUM_COLS = 2
        /// gives the VALUE (1) and TYPE (2) data columns, with the register names shown in the
        /// header. gridColors reuses these values: VALUE (1) is its swatch column and TYPE (2) its
        /// label or check box column.
        /// </summary>
        private enum GRID_REGS_COL
        {
            NAME,
            VALUE,
            TYPE,
            NUM_COLS = TYPE
        };

        /// <summary>
        /// Rows of gridRegisters, starting at 1 below the header row. NUM_ROWS aliases CR3, so
        /// RowCount is 3, and a row number is always the matching REG_INDEX + 1.
        /// </summary>
        private enum GRID_REGS_ROW
        {
            GDTR = 1,
            LDTR,
            CR3,
            NUM_ROWS = CR3
        };

        /// <summary>
        /// Rows of gridColors, one per highlight color. The order must match the row texts written
        /// in the constructor and the swatches painted in UpdateColorsOnGUI.
        /// </summary>
        private enum GRID_COLORS_ROW
        {
            INSTR_BRKPT_EXCPTN = 1,
            INTR_INT3,
            SYS_INTERRUPT,
            DATA_BRKPT,
            START_ANOTHER_TRACE,
            COND_BRANCH_TAKEN
        };

        /// <summary>
        /// Columns of the code flow grid, numbered 1 to 7 because row headers are off. NUM_COLS
        /// aliases LOOP_COUNT, so ColCount is 7.
        /// </summary>
        private enum GRID_CODEFLOW_COL
        {
            ADDR = 1,
            OPCODE,
            MNEMONIC,
            CODE,
            CODE_SIZE,
            BTHB_OFFSET,
            LOOP_COUNT,
            NUM_COLS = LOOP_COUNT
        };


        /// <summary>
        /// Indices into the innermost m_regGridObjects array. NUM_ITEMS (3) sizes that array and
        /// the combo list array in the constructor.
        /// </summary>
        private enum REG_INDEX
        {
            GDTR = 0,
            LDTR,
            CR3,
            NUM_ITEMS
        };

        #endregion
        
        /// <summary>
        /// Serializable snapshot used by the .bcf save and load paths: four highlight colors plus
        /// the controller's data.
        /// </summary>
        [Serializable]
        public class BTHBCFFormData : FormDataObject
        {
            public System.Drawing.Color	m_instrBreakpointColor;
            public System.Drawing.Color	m_INTR_INT3Color;
            public System.Drawing.Color	m_sysInterruptColor;
            public System.Drawing.Color	m_dataBreakpointColor;
            
            public BTHBCFControllerData m_controllerData;
            
            /// <summary>
            /// Takes the feature name from the form, so f must be a BTHBCodeFlowForm; for any other
            /// form the as cast yields null and reading m_featureName throws.
            /// </summary>
            public BTHBCFFormData(Form f) : 
                base( (f as BTHBCodeFlowForm).m_featureName, f.Name)
            {
            }

            /// <summary>
            /// Deserialization constructor. Each key must match one written by GetObjectData, or
            /// GetValue throws for the missing entry.
            /// </summary>
            public BTHBCFFormData (SerializationInfo info, StreamingContext context):
                base(info, context)
            {  
              m_instrBreakpointColor = (System.Drawing.Color)
                                       info.GetValue("m_instrBreakpointColor", typeof(System.Drawing.Color));
              m_INTR_INT3Color = (System.Drawing.Color)
                                       info.GetValue("m_INTR_INT3Color", typeof(System.Drawing.Color));
              m_sysInterruptColor = (System.Drawing.Color)
                                     info.GetValue("m_sysInterruptColor", typeof(System.Drawing.Color));
              m_dataBreakpointColor = (System.Drawing.Color)
                                             info.GetValue("m_dataBreakpointColor", typeof(System.Drawing.Color));
              
              m_controllerData = info.GetValue("m_controllerData", typeof(BTHBCFControllerData)) as BTHBCFControllerData;
            }


            /// <summary>
            /// Writes the base fields first, then the four colors and the controller data under the
            /// keys the deserialization constructor reads back.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData (info, context);
            
                info.AddValue("m_instrBreakpointColor", m_instrBreakpointColor);
                info.AddValue("m_INTR_INT3Color", m_INTR_INT3Color);
                info.AddValue("m_sysInterruptColor", m_sysInterruptColor);
                info.AddValue("m_dataBreakpointColor", m_dataBreakpointColor);

                info.AddValue("m_controllerData", m_controllerData);
            }        

        }



        /// <summary>
        /// Key for the property page lookups of node, core and colors, and the feature name stored
        /// in saved form data.
        /// </summary>
        protected string m_featureName;
        /// <summary>
        /// Analysis engine, cast from the IHDTController given to the constructor, so a controller
        /// of any other type throws InvalidCastException there.
        /// </summary>
        private BTHBCodeFlowController  m_controller;

        private System.Windows.Forms.Panel panel1;
        private LANLETRA.HDT.HDTLib.HDTGridControl gridColors;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl BTHBAddressControl;
        private LANLETRA.HDT.HDTLib.HDTGridControl gridCodeFlow;

        /// <summary>
        /// Callback through which gridCodeFlow asks for styled cells. It is bound to GetGridBuf in
        /// the constructor and handed to the grid on each RefreshGrid.
        /// </summary>
        protected  LANLETRA.HDT.HDTLib.HDTGridControl.HDTGridBufferDelegate gridBufDelegate;	

        // color variables
        private Color m_instrBreakpointColor;
        private Color m_INTR_INT3Color;
        private Color m_sysInterruptColor;
        private Color m_dataBreakpointColor;
        private Color m_startAnotherTraceColor;
        private Color m_condBranchTakenColor;
        /// <summary>
        /// Whether taken conditional branches get m_condBranchTakenColor. Loaded from the property
        /// page, then read back from the gridColors check box for each row that has an entry.
        /// </summary>
        private bool  m_condBranchTakenColorEnable;

        private LANLETRA.HDT.HDTLib.HDTGridControl gridRegisters;
        private LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
        protected System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItemLoad;
        private System.Windows.Forms.MenuItem menuItemSaveAs;
        private System.Windows.Forms.MenuItem menuItem6;
        protected System.Windows.Forms.MenuItem menuItemPrint;
        protected System.Windows.Forms.Label labelAddrPageInfo;

        /// <summary>
        /// Indexed [node][core][REG_INDEX]. There is one text box object per GDTR, LDTR and CR3
        /// register of every core, built once, so switching cores only rebinds the grid to other
        /// objects.
        /// </summary>
        private LANLETRA.HDT.HDTLib.HDTGridTextBoxObject[][][]	m_regGridObjects;

        private System.ComponentModel.Container components = null;


        /// <summary>
        /// Setup order matters. Controls exist only after InitializeComponent, and gridColors is
        /// filled before GetProperties. GetProperties paints swatches into gridColors and may call
        /// NodeCoreChangeSetup, which needs m_controller and m_regGridObjects.
        /// </summary>
        public BTHBCodeFlowForm(string featureName, HDTLib.IHDTController controller)
        {
            this.InitializeComponent();

            m_featureName = featureName;
            m_controller = (BTHBCodeFlowController) controller;
            InitRegGridObjects();

            // Write buttons are hidden and the all-node/all-core option is removed, so this form
            // only reads.
            hdtFeatureController1.WriteAllVisible = false;
            hdtFeatureController1.WriteChgVisible = false;
            hdtFeatureController1.ShowAllNodeAllCoreOption = false;

            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

            
            // REG GRID SETUP
            this.gridRegisters.ColCount = (int) GRID_REGS_COL.NUM_COLS;
            this.gridRegisters.RowCount = (int) GRID_REGS_ROW.NUM_ROWS;

            // Row headers stay on because column 0 (NAME) carries the register names.
            this.gridRegisters.Properties.ColHeaders = false;
            this.gridRegisters.Properties.RowHeaders = true;

            gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.NAME].Text = "GDTR";
            gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.NAME].HorizontalAlignment = GridHorizontalAlignment.Left;

            gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.NAME].Text = "LDTR";
            gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.NAME].HorizontalAlignment = GridHorizontalAlignment.Left;

            gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.NAME].Text = "CR3";
            gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.NAME].HorizontalAlignment = GridHorizontalAlignment.Left;

            // adjust col widths
            gridRegisters.ColWidths.ResizeToFit(GridRangeInfo.Col((int)GRID_REGS_COL.NAME), GridResizeToFitOptions.None);

            // One choice list per register row, indexed by row - 1. Each starts as Target, User,
            // and AddRegValueToComboBox later appends values the user typed.
            StringCollection[] comboList = new StringCollection[(int)REG_INDEX.NUM_ITEMS];
            for (int row = (int) GRID_REGS_ROW.GDTR; row <= (int) GRID_REGS_ROW.CR3; row++)
            {
                comboList[row-1] = new StringCollection();
                comboList[row-1].Add("Target");
                comboList[row-1].Add("User");

                gridRegisters[row, (int) GRID_REGS_COL.TYPE].CellType = "ComboBox";
                gridRegisters[row, (int) GRID_REGS_COL.TYPE].ChoiceList = (StringCollection) comboList[row-1];
                gridRegisters[row, (int) GRID_REGS_COL.TYPE].ExclusiveChoiceList = (bool) true;
                // Every register row starts in Target mode.
                gridRegisters[row, (int) GRID_REGS_COL.TYPE].Text = comboList[row-1][0];
                // Moving the current cell to the TYPE column before calling the handler directly
                // lets the handler take the same TYPE-column path it takes after a user edit.
                this.gridRegisters.CurrentCell.MoveTo(row, (int) GRID_REGS_COL.TYPE);

                gridRegisters_CurrentCellChanged(gridRegisters, null);
            }

            gridRegisters.ColWidths.ResizeToFit(GridRangeInfo.Col((int)GRID_REGS_COL.VALUE), GridResizeToFitOptions.None);
            gridRegisters.ColWidths.ResizeToFit(GridRangeInfo.Col((int)GRID_REGS_COL.TYPE), GridResizeToFitOptions.None);




            // In gridColors, column 1 is a 20-pixel color swatch and column 2 its label. ColCount
            // 2 and RowCount 6 match the six GRID_COLORS_ROW values, and NAME+1 and NAME+2 below
            // are just columns 1 and 2.
            this.gridColors.Properties.ColHeaders = false;
            this.gridColors.Properties.RowHeaders = false;
            
            this.gridColors.ColCount = 2;
            this.gridColors.RowCount = 6;

            gridColors [(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            gridColors [(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, ((int) GRID_REGS_COL.NAME)+2].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, ((int) GRID_REGS_COL.NAME)+2].Text = "Instruction Breakpoint, Exceptions";
            gridColors [(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors [(int) GRID_COLORS_ROW.INTR_INT3, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.INTR_INT3, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            gridColors [(int) GRID_COLORS_ROW.INTR_INT3, ((int) GRID_REGS_COL.NAME)+2].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.INTR_INT3, ((int) GRID_REGS_COL.NAME)+2].Text = "INTR, NMI, INT, INTO, BOUND, or INT3";
            gridColors [(int) GRID_COLORS_ROW.INTR_INT3, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors [(int) GRID_COLORS_ROW.SYS_INTERRUPT, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.SYS_INTERRUPT, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            gridColors [(int) GRID_COLORS_ROW.SYS_INTERRUPT, ((int) GRID_REGS_COL.NAME)+2].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.SYS_INTERRUPT, ((int) GRID_REGS_COL.NAME)+2].Text = "System Management Interrupt";
            gridColors [(int) GRID_COLORS_ROW.SYS_INTERRUPT, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors [(int) GRID_COLORS_ROW.DATA_BRKPT, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.DATA_BRKPT, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            gridColors [(int) GRID_COLORS_ROW.DATA_BRKPT, ((int) GRID_REGS_COL.NAME)+2].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.DATA_BRKPT, ((int) GRID_REGS_COL.NAME)+2].Text = "Data Breakpoints";
            gridColors [(int) GRID_COLORS_ROW.DATA_BRKPT, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors [(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            gridColors [(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, ((int) GRID_REGS_COL.NAME)+2].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, ((int) GRID_REGS_COL.NAME)+2].Text = "Start Another Trace Process";
            gridColors [(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+1].CellType = "Static";
            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+1].Text = "";
            // The last row holds a check box instead of a label. Its text is "1" or "0", written
            // by UpdateColorsOnGUI and read in SetupGridBuf; the cell is disabled, so the grid
            // does not let it be toggled.
            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+2].CellType = "CheckBox";
            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+2].CheckBoxOptions.FlatLook = false;

            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+2].Enabled = false;
            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+2].Description = "Conditional Branch Taken";
            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, ((int) GRID_REGS_COL.NAME)+2].BackColor = System.Drawing.SystemColors.Control;

            gridColors.ColWidths[1] = 20;
            gridColors.ColWidths.ResizeToFit ( GridRangeInfo.Col((int)GRID_REGS_COL.NAME+2), GridResizeToFitOptions.None );


            // Loads node, core and colors now that gridColors has rows to paint.
            GetProperties ();

            //
            // CODE FLOW GRID SETUP
            //
            this.gridCodeFlow.ColCount  = (int) GRID_CODEFLOW_COL.NUM_COLS;

            this.gridCodeFlow.Properties.RowHeaders = false;
            this.gridCodeFlow.Properties.ColHeaders = true;

            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.ADDR].Text = "Address";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.OPCODE].Text = "Opcodes";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.MNEMONIC].Text = "Mnemonic";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.CODE].Text = "Code";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.CODE_SIZE].Text = "Size";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.BTHB_OFFSET].Text = "BTHB Buffer Offset";
            gridCodeFlow [0, (int)GRID_CODEFLOW_COL.LOOP_COUNT].Text = "Loops";


            gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.ADDR] = 190;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.OPCODE] = 200;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.MNEMONIC] = 70;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.CODE] = 180;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.CODE_SIZE] = 40;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.BTHB_OFFSET] = 170;
            gridCodeFlow.ColWidths[(int) GRID_CODEFLOW_COL.LOOP_COUNT] = 40;

            // SetupGridBuf reads m_controller and gridColors, so the delegate is only useful once
            // both are set up.
            gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);			


            // Re-reads Target-mode registers whenever the JTAG layer raises OnDBReadyAssertedAll.
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
        }


        /// <summary>
        /// Walks nodes and cores in list order, so index1 and index2 must agree with the node and
        /// core numbers returned by hdtFeatureController1, which are used directly as indices
        /// elsewhere. The write events of every core's registers are hooked, and each handler
        /// reloads the selected core's object.
        /// </summary>
        protected void InitRegGridObjects()
        {
            Platform platform = Platform.Current;
            m_regGridObjects = new HDTGridTextBoxObject[platform.Count][][];


            int	index1 = 0;
            foreach (Node node in platform.NodeList)
            {
                m_regGridObjects[index1] = new HDTGridTextBoxObject[node.Count][];
                int	index2 = 0;
                foreach (Core core in node.Cores)
                {
                    m_regGridObjects[index1][index2] = new HDTGridTextBoxObject[(int)REG_INDEX.NUM_ITEMS];

                    // GDTR, LDTR and CR3 are looked up by fixed register ID strings, in that
                    // order.
                    Register gdtrReg = core.RegisterArray.RegByID("200000000AA");
                    Register ldtrReg = core.RegisterArray.RegByID("200000000AB");
                    Register cr3Reg = core.RegisterArray.RegByID("2000000010A");

                    m_regGridObjects[index1][index2][(int)REG_INDEX.GDTR] = new HDTGridTextBoxObject(gdtrReg);
                    m_regGridObjects[index1][index2][(int)REG_INDEX.LDTR] = new HDTGridTextBoxObject(ldtrReg);
                    m_regGridObjects[index1][index2][(int)REG_INDEX.CR3] = new HDTGridTextBoxObject(cr3Reg);

                    gdtrReg.OnRegisterWrite += new Register.RegisterWriteDelegate(gdtr_OnRegisterWrite);
                    ldtrReg.OnRegisterWrite += new Register.RegisterWriteDelegate(ldtr_OnRegisterWrite);
                    cr3Reg.OnRegisterWrite += new Register.RegisterWriteDelegate(cr3_OnRegisterWrite);

                    index2++;
                }
                index1++;
            }
        }

        /// <summary>
        /// Binds the three register rows to the given core's objects. Rows in User mode first copy
        /// the displayed text into the new object, so a typed value survives the core switch. After
        /// binding, rows in Target mode read fresh values from the target.
        /// </summary>
        protected void SetupRegGridValueField (int node, int core)
        {
            if (this.gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.TYPE].Text == "User")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.GDTR].Data = this.gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.VALUE].Text;
            }

            if (this.gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.TYPE].Text == "User")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.LDTR].Data = this.gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.VALUE].Text;
            }

            if (this.gridRegisters [(int) GRID_REGS_ROW.CR3, (int) GRID_REGS_COL.TYPE].Text == "User")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.CR3].Data = this.gridRegisters [(int) GRID_REGS_ROW.CR3, (int) GRID_REGS_COL.VALUE].Text;
            }

            // Rows 1 to 3 and column 1 are GRID_REGS_ROW and GRID_REGS_COL.VALUE written as
            // literals.
            this.gridRegisters.AddHDTGridObject (1, 1, m_regGridObjects [node][core][(int) REG_INDEX.GDTR]);
            this.gridRegisters.AddHDTGridObject (2, 1, m_regGridObjects [node][core][(int) REG_INDEX.LDTR]);
            this.gridRegisters.AddHDTGridObject (3, 1, m_regGridObjects [node][core][(int) REG_INDEX.CR3]);

            if (this.gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.GDTR].ReadTarget();
            }

            if (this.gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.LDTR].ReadTarget();
            }

            if (this.gridRegisters [(int) GRID_REGS_ROW.CR3, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [node][core][(int)REG_INDEX.CR3].ReadTarget();
            }
        }

        /// <summary>
        /// For each User-mode row whose value is DIRTY, marks it INITIAL again and records the text
        /// in that row's TYPE choice list, so the value can be picked later. For example, typing
        /// 1000 in the CR3 row makes its list Target, User, 1000; typing 1000 again adds nothing.
        /// </summary>
        protected void AddRegValueToComboBox ()
        {
            for (int index = (int) REG_INDEX.GDTR; index <= (int) REG_INDEX.CR3; index++)
            {
                bool isInList = false;

                if (gridRegisters [index+1, (int) GRID_REGS_COL.TYPE].Text == "User" &&
                    (gridRegisters [index+1, (int) GRID_REGS_COL.VALUE].Tag as HDTGridTextBoxObject).DataState == VALUE_STATUS.DIRTY) 
                {
                    (gridRegisters [index+1, (int) GRID_REGS_COL.VALUE].Tag as HDTGridTextBoxObject).DataState = VALUE_STATUS.INITIAL;
                    (gridRegisters [index+1, (int) GRID_REGS_COL.VALUE].Tag as HDTGridTextBoxObject).RefreshView ();

                    string newValue = gridRegisters [index+1, (int) GRID_REGS_COL.VALUE].Text;
                    // Linear search over the whole choice list, including the Target and User
                    // entries.
                    for (int i=0; i<gridRegisters [index+1, (int) GRID_REGS_COL.TYPE].ChoiceList.Count; i++)
                    {
                        if (newValue == gridRegisters [index+1, (int) GRID_REGS_COL.TYPE].ChoiceList[i])
                        {
                            isInList = true;
                            break;
                        }
                    }

                    if (!isInList)
                    {
                        gridRegisters [index+1, (int) GRID_REGS_COL.TYPE].ChoiceList.Add (newValue);
                    }	
                }

            }
        }
        

        /// <summary>
        /// Applies property page settings in this order: node and core, six colors each falling
        /// back to a fixed color, the branch flag, then a repaint of the swatches. Called from the
        /// constructor, on each Read click and at the start of every SetupGridBuf call.
        /// </summary>
        private void GetProperties()
        {	
            Int32   nodeProp = Convert.ToInt32(HDTProperties.PropertyPage.GetNode(m_featureName, "Open with Node"));
            Int32   coreProp = Convert.ToInt32(HDTProperties.PropertyPage.GetCore(m_featureName, "Open with Core"));

            hdtFeatureController1.SetNodeCore(nodeProp, coreProp);

            // NodeCoreChangeSetup runs here only when the selection after SetNodeCore differs from
            // the requested node or core.
            if (nodeProp != hdtFeatureController1.GetSelectedNode() || coreProp != hdtFeatureController1.GetSelectedCore()) 
            {
                NodeCoreChangeSetup ();
            }

            // Color.Empty means the property is unset. For example, no stored instruction
            // breakpoint color gives Yellow.
            m_instrBreakpointColor = HDTProperties.PropertyPage.GetColor( m_featureName, "Instruction Breakpoint, Exceptions" );
            if ( m_instrBreakpointColor == Color.Empty )  
                m_instrBreakpointColor = Color.Yellow;

            m_INTR_INT3Color = HDTProperties.PropertyPage.GetColor( m_featureName, "INTR, NMI, INT, INTO, BOUND, or INT3" );
            if ( m_INTR_INT3Color == Color.Empty )  
                m_INTR_INT3Color = Color.LightGreen;

            m_sysInterruptColor = HDTProperties.PropertyPage.GetColor( m_featureName, "System Management Interrupt" );
            if ( m_sysInterruptColor == Color.Empty )  
                m_sysInterruptColor = Color.Pink;

            m_dataBreakpointColor = HDTProperties.PropertyPage.GetColor( m_featureName, "Data Breakpoints" );
            if ( m_dataBreakpointColor == Color.Empty )  
                m_dataBreakpointColor = Color.LightBlue;

            m_startAnotherTraceColor = HDTProperties.PropertyPage.GetColor( m_featureName, "Start Another Trace Process" );
            if ( m_startAnotherTraceColor == Color.Empty )  
                m_startAnotherTraceColor = Color.Orange;

            m_condBranchTakenColor = HDTProperties.PropertyPage.GetColor( m_featureName, "Conditional Branch Taken" );
            if ( m_condBranchTakenColor == Color.Empty )
                m_condBranchTakenColor = Color.BurlyWood;

            m_condBranchTakenColorEnable = HDTProperties.PropertyPage.GetBool( m_featureName, "Enable Conditional Branch Taken Color" );

            UpdateColorsOnGUI ();
        }


        /// <summary>
        /// Paints column 1 of each gridColors row with its current color, and sets the check box
        /// text to "1" or "0" from m_condBranchTakenColorEnable.
        /// </summary>
        private void UpdateColorsOnGUI()
        {
            gridColors[(int) GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, (int) GRID_REGS_COL.VALUE].BackColor = m_instrBreakpointColor;
            gridColors[(int) GRID_COLORS_ROW.INTR_INT3, (int) GRID_REGS_COL.VALUE].BackColor = m_INTR_INT3Color;
            gridColors[(int) GRID_COLORS_ROW.SYS_INTERRUPT, (int) GRID_REGS_COL.VALUE].BackColor = m_sysInterruptColor;
            gridColors[(int) GRID_COLORS_ROW.DATA_BRKPT, (int) GRID_REGS_COL.VALUE].BackColor = m_dataBreakpointColor;
            gridColors[(int) GRID_COLORS_ROW.START_ANOTHER_TRACE, (int) GRID_REGS_COL.VALUE].BackColor = m_startAnotherTraceColor;
            gridColors[(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, (int) GRID_REGS_COL.VALUE].BackColor = m_condBranchTakenColor;

            gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, (int) GRID_REGS_COL.TYPE].Text = 
                (m_condBranchTakenColorEnable) ? "1" : "0";

        }	




        /// <summary>
        /// Resizes the code flow grid and hands it the buffer delegate with size 50 before
        /// repainting. Callers pass NumInstructions, so there is one row per analyzed instruction
        /// and zero rows when none were found.
        /// </summary>
        protected void RefreshGrid(int numRows, int numCols)
        {
            this.gridCodeFlow.RowCount = numRows;
            this.gridCodeFlow.ColCount = numCols;

            gridCodeFlow.SetBufferSize(50, gridBufDelegate);
            gridCodeFlow.Refresh();
        }

        /// <summary>
        /// Fills a GridDataBuffer with styles for rows TopRow+1 to BottomRow. Buffer row is grid
        /// row - (TopRow + 1) and buffer column is grid column - 1. For example, TopRow 99 and
        /// BottomRow 149 map grid rows 100 to 149 to buffer rows 0 to 49, and the Address column
        /// (1) to buffer column 0.
        /// </summary>
        protected void SetupGridBuf(GridDataBuffer gridData)
        {

            // Reloads colors on every fill, so property page changes show on the next repaint.
            // This also rewrites the gridColors check box from the property page before it is read
            // below.
            GetProperties ();

            for (int row = gridData.TopRow + 1; row <= gridData.BottomRow; row++)
            {
                // breakpointType starts at int.MaxValue and is overwritten through ref by
                // GetEntryInfoAtRow.
                int breakpointType = int.MaxValue;
                bool entryExists = false, isBranchTaken = false;

                m_controller.GetEntryInfoAtRow (row, ref entryExists, ref isBranchTaken, ref breakpointType);

                // Row info above is fetched once per row and reused for each column, so every cell
                // in a row gets the same background.
                for (int col = 1; col <= gridData.Buffer.GetLength(1);col++)
                {
                    GridStyleInfo style = new GridStyleInfo();

                    style.Borders.Bottom = new GridBorder(GridBorderStyle.Dash);

                    style.Borders.Right = new GridBorder(GridBorderStyle.Dash);

                    if (entryExists)
                    {
                        // update color flag from GUI
                        m_condBranchTakenColorEnable = (gridColors [(int) GRID_COLORS_ROW.COND_BRANCH_TAKEN, (int) GRID_REGS_COL.TYPE].Text == "1");

                        // Precedence: a new trace start beats any match type; then come IBS,
                        // INTR_INT3, SMI and DR; last is a conditional branch, colored only when
                        // the flag is on and the branch was taken. Any other type keeps the
                        // default background.
                        if (m_controller.IsNewTraceStart (row))
                        {
                            style.BackColor = m_startAnotherTraceColor;
                        }
                        else if ((int) TRACE_ADDRESS_MATCH.IBS == breakpointType)
                        {
                            style.BackColor = m_instrBreakpointColor;
                        }
                        else if ((int) TRACE_ADDRESS_MATCH.INTR_INT3 == breakpointType)
                        {
                            style.BackColor = m_INTR_INT3Color;
                        }
                        else if ((int) TRACE_ADDRESS_MATCH.SMI == breakpointType)
                        {
                            style.BackColor = m_sysInterruptColor;
                        }
                        else if ((int) TRACE_ADDRESS_MATCH.DR == breakpointType)
                        {	
                            style.BackColor = m_dataBreakpointColor;
                        }
                        else if ((int) TRACE_ADDRESS_MATCH.COND_BRANCH == breakpointType)
                        {
                            if (m_condBranchTakenColorEnable)
                            {
                                if (isBranchTaken)
                                   style.BackColor = m_condBranchTakenColor;
                            }
                        }
                    }
                    else
                    {
                        // Rows without a trace entry are greyed across every column.
                        style.BackColor = SystemColors.InactiveBorder;		
                    }						

                    if ((int) GRID_CODEFLOW_COL.ADDR == col)
                    {
                        HDTGridControl.SetCellProperties(style);

                        // Mask of four H positions, a colon, then sixteen H positions, matching
                        // the address text from GetAddrStr.
                        style.MaskEdit.Mask = "HHHH:HHHHHHHHHHHHHHHH";

                        style.CellValue = m_controller.GetAddrStr (row);
                        style.ReadOnly = true;						
                    }
                    else if ((int) GRID_CODEFLOW_COL.OPCODE == col)
                    {
                        HDTGridControl.SetCellProperties(style);

                        // The opcode mask is asked for per row because instructions differ in
                        // length. MaskData then fits the hex byte string into that mask.
                        string maskStrDisplay = m_controller.GetOpcodeMask (row);

                        style.MaskEdit.Mask = maskStrDisplay;

                        string data = "";
                        data = m_controller.GetHexDataStr (row);

                        style.CellValue = HDTMaskEdit.MaskData (data, style.MaskEdit.Mask);
                        style.ReadOnly = true;						

                    }
                    else if ((int) GRID_CODEFLOW_COL.MNEMONIC == col)
                    {
                        HDTGridControl.SetCellProperties(style);

                        string mnemStr = "";
                        mnemStr = m_controller.GetMnemonicOpStr (row);

                        style.CellValue = mnemStr;
                        style.ReadOnly = true;						
                    }
                    else if ((int) GRID_CODEFLOW_COL.CODE == col)
                    {					
                        HDTGridControl.SetCellProperties(style);

                        string codeStr = "";
                        codeStr = m_controller.GetMnemonicCodeStr (row);

                        style.CellValue = codeStr;
                        style.ReadOnly = true;																	
                    }
                    else if ((int) GRID_CODEFLOW_COL.CODE_SIZE == col)
                    {
                        style.CellType = "Static";
                        
                        string str = "";
                        str = m_controller.GetCodeSize(row).ToString();
                        style.CellValue = str;
                    }						
                    else if ((int) GRID_CODEFLOW_COL.BTHB_OFFSET == col)
                    {
                        // The offset cell stays blank unless the controller says this row should
                        // show its entry offset.
                        if (m_controller.DisplayEntryOffset(row))
                        {
                            HDTGridControl.SetCellProperties(style);

                            style.CellValue = m_controller.GetEntryOffsetStr(row);
                            style.ReadOnly = true;
                        }
                    }						
                    else if ((int) GRID_CODEFLOW_COL.LOOP_COUNT == col)
                    {
                        int loopCount = m_controller.LoopCount(row);

                        // Zero or negative counts leave the cell blank; a count of 3 shows "3".
                        if (loopCount > 0)
                        {
                            HDTGridControl.SetCellProperties(style);

                            style.CellValue = loopCount.ToString();
                            style.ReadOnly = true;
                        }
                    }

                    style.HorizontalAlignment = GridHorizontalAlignment.Left;
                    // Stores each style at its zero-based buffer position, following the mapping
                    // described above.
                    gridData.Buffer[row - (gridData.TopRow+1), col-1] = style;											

                }
            }
        }

        /// <summary>
        /// Target of gridBufDelegate; forwards the grid's request to SetupGridBuf.
        /// </summary>
        public void GetGridBuf(GridDataBuffer gridData)
        {
            this.SetupGridBuf(gridData);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BTHBCodeFlowForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.gridColors = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemLoad = new System.Windows.Forms.MenuItem();
            this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemPrint = new System.Windows.Forms.MenuItem();
            this.gridRegisters = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.BTHBAddressControl = new LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.gridCodeFlow = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panel3 = new System.Windows.Forms.Panel();
            this.labelAddrPageInfo = new System.Windows.Forms.Label();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.panel1.SuspendLayout();
            this.gridColors.BeginInit();
            this.gridRegisters.BeginInit();
            this.panel2.SuspendLayout();
            this.gridCodeFlow.BeginInit();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gridColors);
            this.panel1.Controls.Add(this.gridRegisters);
            this.panel1.Controls.Add(this.BTHBAddressControl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(816, 112);
            this.panel1.TabIndex = 0;
            // 
            // gridColors
            // 
            this.gridColors.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectCurrentCell;
            this.gridColors.AllowDrop = true;
            this.gridColors.ContextMenu = this.contextMenu1;
            this.gridColors.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Dash;
            this.gridColors.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gridColors.Location = new System.Drawing.Point(560, 0);
            this.gridColors.Name = "gridColors";
            this.gridColors.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridColors.Size = new System.Drawing.Size(248, 104);
            this.gridColors.TabIndex = 2;
            this.gridColors.Text = "hdtGridControl1";
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.menuItemLoad,
                                                                                         this.menuItemSaveAs,
                                                                                         this.menuItem6,
                                                                                         this.menuItemPrint});
            // 
            // menuItemLoad
            // 
            this.menuItemLoad.Index = 0;
            this.menuItemLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItemLoad.Text = "Load";
            this.menuItemLoad.Click += new System.EventHandler(this.menuItemLoad_Click);
            // 
            // menuItemSaveAs
            // 
            this.menuItemSaveAs.Index = 1;
            this.menuItemSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItemSaveAs.Text = "Save As ...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // menuItemPrint
            // 
            this.menuItemPrint.Index = 3;
            this.menuItemPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuItemPrint.Text = "Print";
            // 
            // gridRegisters
            // 
            this.gridRegisters.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectCurrentCell;
            this.gridRegisters.AllowDrop = true;
            this.gridRegisters.ColCount = 3;
            this.gridRegisters.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridRegisters.ColWidths")));
            this.gridRegisters.ContextMenu = this.contextMenu1;
            this.gridRegisters.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gridRegisters.Data")));
            this.gridRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Dash;
            this.gridRegisters.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gridRegisters.Location = new System.Drawing.Point(288, 0);
            this.gridRegisters.Name = "gridRegisters";
            this.gridRegisters.Properties.ColHeaders = false;
            this.gridRegisters.Properties.RowHeaders = false;
            this.gridRegisters.RowCount = 3;
            this.gridRegisters.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridRegisters.Size = new System.Drawing.Size(264, 64);
            this.gridRegisters.TabIndex = 1;
            this.gridRegisters.Text = "gridRegisters";
            this.gridRegisters.CurrentCellChanged += new System.EventHandler(this.gridRegisters_CurrentCellChanged);
            // 
            // BTHBAddressControl
            // 
            this.BTHBAddressControl.ContextMenu = this.contextMenu1;
            this.BTHBAddressControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.BTHBAddressControl.Location = new System.Drawing.Point(0, 0);
            this.BTHBAddressControl.Name = "BTHBAddressControl";
            this.BTHBAddressControl.Size = new System.Drawing.Size(280, 112);
            this.BTHBAddressControl.StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.STOPADDRESS_TYPE_PHYSICAL;
            this.BTHBAddressControl.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.gridCodeFlow);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 112);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(816, 317);
            this.panel2.TabIndex = 1;
            // 
            // gridCodeFlow
            // 
            this.gridCodeFlow.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectCurrentCell;
            this.gridCodeFlow.AllowDrop = true;
            this.gridCodeFlow.ContextMenu = this.contextMenu1;
            this.gridCodeFlow.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Dash;
            this.gridCodeFlow.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gridCodeFlow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCodeFlow.Location = new System.Drawing.Point(0, 0);
            this.gridCodeFlow.Name = "gridCodeFlow";
            this.gridCodeFlow.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridCodeFlow.Size = new System.Drawing.Size(816, 247);
            this.gridCodeFlow.TabIndex = 1;
            this.gridCodeFlow.Text = "hdtGridControl1";
            this.gridCodeFlow.CurrentCellActivated += new System.EventHandler(this.gridCodeFlow_CurrentCellActivated);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.labelAddrPageInfo);
            this.panel3.Controls.Add(this.hdtFeatureController1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 247);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(816, 70);
            this.panel3.TabIndex = 0;
            // 
            // labelAddrPageInfo
            // 
            this.labelAddrPageInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelAddrPageInfo.Location = new System.Drawing.Point(0, 6);
            this.labelAddrPageInfo.Name = "labelAddrPageInfo";
            this.labelAddrPageInfo.Size = new System.Drawing.Size(816, 40);
            this.labelAddrPageInfo.TabIndex = 2;
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 46);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(816, 24);
            this.hdtFeatureController1.TabIndex = 0;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // BTHBCodeFlowForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(816, 429);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "BTHBCodeFlowForm";
            this.Text = "BTHBCodeFlowForm";
            this.panel1.ResumeLayout(false);
            this.gridColors.EndInit();
            this.gridRegisters.EndInit();
            this.panel2.ResumeLayout(false);
            this.gridCodeFlow.EndInit();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Work callback of the progress controller, run once per unit with the completed count
        /// passed as the entry index. A false result from the controller stops the run with an
        /// error. Otherwise the run ends when RemainingWork is 1 or less.
        /// </summary>
        private void AnalyzeTraceEntry(HDTLib.SmartProgressBar.ProgressEventArgs e)
        {
            if (m_controller.AnalyzeTraceEntry(e.OverallCompletedWork) == false)
            {
                MessageBox.Show("Analyzing process stopped in the middle because of invalid instruction\nor code flow path breaking.", "BTHB Code Flow Error");
                e.WorkIsDone = true;
            }
            else
            {
                e.WorkIsDone = (e.RemainingWork <= 1);
                if ((e.WorkIsDone == true) && (m_controller.NumInstructions < 1))
                {
                    // The run finished without error but produced no instructions. The grid is
                    // still refreshed below, to zero rows.
                    MessageBox.Show("Cannot analyze because all trace entries are bit map entries.", "BTHB Code Flow Warning");
                }
            }
            
            if (e.WorkIsDone)
            {
                // Only at the end is the grid sized to the instruction count, so rows are not
                // drawn while analysis is still adding instructions.
                RefreshGrid(m_controller.NumInstructions, (int)GRID_CODEFLOW_COL.NUM_COLS);
                
                // Flags the selected core to update its operating mode once the analysis is done.
                Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].UpdateOperatingMode = true;
            }
        }



        /// <summary>
        /// Starts the progress dialog with one unit of work per trace entry and a step of 1,
        /// driving AnalyzeTraceEntry; a null list starts nothing. The analysis works on what
        /// PreAnalyzeSetup already gave the controller.
        /// </summary>
        private void RunCodeFlow(ArrayList entryList, ArrayList regLoadIndexList, UInt64 CR3Val, UInt64 GDTRVal, UInt64 LDTRVal)
        {
            if (entryList == null) return;

            HDTLib.SmartProgressBar.SmartProgressController smartProgress;
            smartProgress = new HDTLib.SmartProgressBar.SmartProgressController(entryList.Count, 1, new HDTLib.SmartProgressBar.WorkDelegate(AnalyzeTraceEntry), null);
            smartProgress.ProgressTitle = "Generating code flow instructions";
            smartProgress.StartProgress();		
        }

        /// <summary>
        /// Read handler: records edited user values, reloads properties, parses the three register
        /// texts, builds trace entries and starts the analysis. PreAnalyzeSetup must receive the
        /// entries and register values before RunCodeFlow starts AnalyzeTraceEntry calls.
        /// </summary>
        private void hdtFeatureController1_ReadClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
        {
            AddRegValueToComboBox ();

            GetProperties ();

            UInt64 CR3Val, GDTRVal, LDTRVal;
            try
            {
                // Parsed as hexadecimal: for example "1F000" becomes 0x1F000 (126976). Bad or
                // overlong text shows the exception message and ends the Read before any trace
                // entries are built.
                CR3Val = Convert.ToUInt64(this.gridRegisters [(int) GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text, 16);
                GDTRVal = Convert.ToUInt64(this.gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.VALUE].Text, 16);
                LDTRVal = Convert.ToUInt64(this.gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.VALUE].Text, 16);
            }
            catch (Exception ex)
            {
                MessageBox.Show (ex.Message, "BTHB Code Flow Error");
                return;
            }

            // Filled through ref by CreateTraceEntries alongside the entry list, then passed on to
            // the controller.
            ArrayList traceEntryInfoIndexList = new ArrayList ();
            ArrayList traceEntryList = this.BTHBAddressControl.CreateTraceEntries (ref traceEntryInfoIndexList);

            // Null means CreateTraceEntries failed; the address control gives the reason in
            // ErrorMsg.
            if (traceEntryList == null)
            {
                MessageBox.Show (this.BTHBAddressControl.ErrorMsg);
                return;
            }

            // Writes the address fields back from the entries just built, before the controller
            // sees them.
            this.BTHBAddressControl.UpdateAddressFields (traceEntryList);

            m_controller.PreAnalyzeSetup (traceEntryList, traceEntryInfoIndexList, CR3Val, GDTRVal, LDTRVal);

            RunCodeFlow (traceEntryList, traceEntryInfoIndexList, CR3Val, GDTRVal, LDTRVal);
        }

        /// <summary>
        /// Keeps the TYPE and VALUE columns consistent. Choosing Target re-reads the register
        /// through the value cell's object, and choosing User leaves the value alone. Any other
        /// combo text, typed or picked from stored values, is copied into VALUE and the type is
        /// switched to User. A change in a VALUE cell marks its row User.
        /// </summary>
        private void gridRegisters_CurrentCellChanged(object sender, EventArgs e)
        {
            if (((GridControl)sender).CurrentCell.ColIndex == (int) GRID_REGS_COL.TYPE)
            {
                string cellText = FormUtilities.GetComboBoxText(sender);
                if (cellText == "Target")
                {
                    // update target info
                    ((gridRegisters [gridRegisters.CurrentCell.RowIndex, (int) GRID_REGS_COL.VALUE])
                        .Tag as HDTGridTextBoxObject).ReadTarget();
                }
                else if (cellText == "User")
                {
                    // do nothing
                }
                else // user type something in combo box edit ctrl
                {
                    string typedInData = FormUtilities.GetComboBoxText(sender);

                    this.gridRegisters[((GridControl)sender).CurrentCell.RowIndex, 
                        (int) GRID_REGS_COL.VALUE].Text = typedInData;

                    // change cell type to user so that TBObject won't re-read
                    FormUtilities.SetComboBoxText(sender, "User");
                }
            }
            else if (((GridControl)sender).CurrentCell.ColIndex == (int) GRID_REGS_COL.VALUE)
            {
                // change the cell type to user if value has changed
                this.gridRegisters[((GridControl)sender).CurrentCell.RowIndex, 
                    (int) GRID_REGS_COL.TYPE].Text = "User";	
            }

        }

        /// <summary>
        /// Pushes the selected node and core to the address control, the register grid and the
        /// controller, in that order, so all three agree before the next Read.
        /// </summary>
        private void NodeCoreChangeSetup ()
        {
            BTHBAddressControl.SetCore (hdtFeatureController1.GetSelectedNode (), hdtFeatureController1.GetSelectedCore ());
            SetupRegGridValueField(hdtFeatureController1.GetSelectedNode (), hdtFeatureController1.GetSelectedCore ());
            m_controller.SetCore (hdtFeatureController1.GetSelectedNode (), hdtFeatureController1.GetSelectedCore ());
        }

        private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
        {
            NodeCoreChangeSetup ();
        }

        private void BTHBCodeFlowForm_RegGridOnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
        }


        /// <summary>
        /// The getter snapshots the four serialized colors and the controller's data; the start
        /// trace and conditional branch colors are not part of it. The setter ignores null and any
        /// other type.
        /// </summary>
        public FormDataObject FormData
        {
            get
            {
                BTHBCFFormData data = new BTHBCFFormData ((Form) this);
                data.m_instrBreakpointColor = this.m_instrBreakpointColor;
                data.m_INTR_INT3Color = this.m_INTR_INT3Color;
                data.m_sysInterruptColor = this.m_sysInterruptColor;
                data.m_dataBreakpointColor = this.m_dataBreakpointColor;

                data.m_controllerData = (BTHBCFControllerData) m_controller.ControllerData;
                return data;
            }	

            set
            {
                if (value is BTHBCFFormData)
                {
                    BTHBCFFormData data = value as BTHBCFFormData;
                    // Controller data is restored first, so the RefreshGrid below sizes the grid
                    // by the loaded NumInstructions.
                    m_controller.ControllerData = data.m_controllerData;
                    m_instrBreakpointColor = data.m_instrBreakpointColor;
                    m_INTR_INT3Color = data.m_INTR_INT3Color;
                    m_sysInterruptColor = data.m_sysInterruptColor;
                    m_dataBreakpointColor = data.m_dataBreakpointColor;
                    RefreshGrid (m_controller.NumInstructions, (int)GRID_CODEFLOW_COL.NUM_COLS);
                }
            }
        }

        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return hdtFeatureController1;
            }
        }


        /// <summary>
        /// On a GDTR write, a Target-mode row reloads the selected core's GDTR object, whichever
        /// core's register raised the event.
        /// </summary>
        private void gdtr_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.GDTR].ReloadData ();
            }
        }

        /// <summary>
        /// Same as the GDTR hook, for the LDTR row.
        /// </summary>
        private void ldtr_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.LDTR].ReloadData ();
            }
        }

        /// <summary>
        /// Same as the GDTR hook, for the CR3 row.
        /// </summary>
        private void cr3_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (gridRegisters [(int) GRID_REGS_ROW.CR3, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.CR3].ReloadData ();
            }
        }

        /// <summary>
        /// After the DB ready event, each Target-mode row re-reads its register from the target for
        /// the selected core; User rows keep their text.
        /// </summary>
        private void JTagOperation_OnDBReadyAssertedAll (DBReadyState state)
        {
            if (gridRegisters [(int) GRID_REGS_ROW.GDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.GDTR].ReadTarget ();
            }
            if (gridRegisters [(int) GRID_REGS_ROW.LDTR, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.LDTR].ReadTarget (); 
            }
            if (gridRegisters [(int) GRID_REGS_ROW.CR3, (int) GRID_REGS_COL.TYPE].Text == "Target")
            {
                m_regGridObjects [hdtFeatureController1.GetSelectedNode ()][hdtFeatureController1.GetSelectedCore ()][(int)REG_INDEX.CR3].ReadTarget (); 
            }
        }

        /// <summary>
        /// Loads a .bcf file, then resizes the grid to the current instruction count, whether or
        /// not a file was loaded.
        /// </summary>
        private void menuItemLoad_Click(object sender, System.EventArgs e)
        {
            this.LoadFormData ();
            RefreshGrid (m_controller.NumInstructions,(int)GRID_CODEFLOW_COL.NUM_COLS);
        }
		
        private void menuItemSaveAs_Click(object sender, System.EventArgs e)
        {
            this.SaveFormAs();
        }

        /// <summary>
        /// Gives mnemonic characters priority over the default dialog character handling.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            if ( ProcessMnemonic( charCode ) )  
                return true;
            else 				
                return base.ProcessDialogChar( charCode );
        }

        public bool SaveEnabled()
        {
            return true;
        }


        /// <summary>
        /// Writes a text report for one node and core. It contains a header, start and stop
        /// addresses as 16 hex digits (0x1000 prints as 0000000000001000), the three register
        /// texts, and then each code flow row with cells separated by two spaces. The inner loop
        /// stops before ColCount, so with 7 columns the Loops column is not written.
        /// </summary>
        public void SaveTextFile(int node, int core, StreamWriter sw)
        {
            sw.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);

            sw.WriteLine ("Start Address: " + string.Format ("{0:X16}", BTHBAddressControl.StartAddress));
            sw.WriteLine ("Stop Address: " + string.Format ("{0:X16}", BTHBAddressControl.StopAddress) + Environment.NewLine);
			
            sw.WriteLine ("GDTR: " + gridRegisters [(int) GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE].Text);
            sw.WriteLine ("LDTR: " + gridRegisters [(int) GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE].Text);
            sw.WriteLine ("CR3: " + gridRegisters [(int) GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text + Environment.NewLine);

            for (int row = 1; row <= this.gridCodeFlow.RowCount; row++)
            {
                for ( int col = 1; col < this.gridCodeFlow.ColCount; col++)
                {
                    sw.Write(this.gridCodeFlow[row, col].Text + "  ");
                }
                sw.WriteLine("");
            }			
        }

        /// <summary>
        /// Filter index 1 (.bcf) serializes FormData in binary straight into the file stream. Index
        /// 2 (.txt) writes the text report through the StreamWriter. FileMode.Create truncates an
        /// existing file, so the seek to the end lands at offset 0.
        /// </summary>
        public void SaveFormAs()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "BTHB Code Flow file (*.bcf)|*.bcf|Text File (*.txt)|*.txt";
			
            if (dlg.ShowDialog () == DialogResult.OK)
            {
                try
                {
                    FileStream outfile = new FileStream (dlg.FileName, FileMode.Create);
                    StreamWriter sw = new StreamWriter (outfile);

                    sw.BaseStream.Seek(0, SeekOrigin.End);

                    if (dlg.FilterIndex == 1)
                    {
                        BinaryFormatter formatter = new BinaryFormatter ();
                        formatter.Serialize (outfile, FormData);
                    }
                    else if (dlg.FilterIndex == 2)
                    {
                        SaveTextFile(hdtFeatureController1.GetSelectedNode (), hdtFeatureController1.GetSelectedCore (), sw);
                    }
					
                    // Flush pushes buffered report text into the stream before the stream is
                    // closed; the binary path writes to outfile directly.
                    sw.Flush();
                    outfile.Close ();
                }
                catch (Exception ex)
                {
                    // Any exception, from opening the file through serialization, is shown in a
                    // message box.
                    MessageBox.Show (ex.Message, "Save Error");
                }
            }
        }

        public bool SaveAsEnabled()
        {
            return true;
        }


        /// <summary>
        /// Save always prompts for a file name, the same as Save As.
        /// </summary>
        public void SaveForm()
        {
            SaveFormAs();
        }


        /// <summary>
        /// Only filter index 1 (.bcf) loads; choosing All Files returns without loading. An empty
        /// file name ends the load with no change, and only IOException is caught here.
        /// </summary>
        public void LoadFormData ()
        {	
            try
            {
                int	fileIndex = -1;
                string fileName = FormUtilities.LoadOpenFileDlg("BTHB Code Flow file (*.bcf)|*.bcf|All Files(*.*)|*.*", "", ref fileIndex);
                if (fileName.Length < 1)
                    return;

                if (fileIndex == 1)
                {
                    // Open the selected file to read.
                    this.FormData = FormUtilities.LoadFormData (fileName) as BTHBCFFormData;
                }
            } 
            catch (IOException ex)
            {
                MessageBox.Show (ex.Message, "BTHB Code Flow: Load Error");
            }
        }

        /// <summary>
        /// No print document is offered; callers get null.
        /// </summary>
        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            return null;
        }

        /// <summary>
        /// Shows the controller's address page info for the activated row.
        /// </summary>
        private void gridCodeFlow_CurrentCellActivated(object sender, System.EventArgs e)
        {
            labelAddrPageInfo.Text = m_controller.GetAddrPageInfo (gridCodeFlow.CurrentCell.RowIndex);
        }
    }
}
