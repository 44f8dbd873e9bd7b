/*
 * A Windows Forms control that shows one grid row per processor core, grouped by node, with
 * debug-state columns such as DBReq, DBRdy, SMM, operating mode, BSP/AP, breakpoint status and L2
 * size. The constructor builds the column headers and sizes the grid to the total core count. It
 * then fills the basic columns through UpdateStatusInfo and subscribes to JTAG events.
 * UpdateAdvancedInfo reads registers only from cores whose DBReadyState is true, and marks the
 * others "n/a". Every method walks CoresPerNode node by node and core by core, so row 1 is node 0
 * core 0 and rows follow in that order. The m_IsPossum flag, set once in the constructor, decides
 * whether the DBReq column is shown and refreshed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Breakpoints;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.StatusInfo
{
    /// <summary>
    /// Each value is used directly as a grid column index; row 0 of statusGrid holds the headers,
    /// so data rows start at 1.
    /// </summary>
    public enum STATUS_FIELDS
	{
        NODE    = 1, 
        CPUNAME = 2, 
        DBREQ   = 3,
        CORE    = 4, 
        DBRDY   = 5, 
        SMM     = 6, 
        OPMODE  = 7, 
        BSPAP   = 8,
        DBSTATUS= 9, 
        L2SIZE  =10
    }

    public class StatusInfoControl : System.Windows.Forms.UserControl
	{
        private LANLETRA.HDT.Functions.JTAG.JTagLib			jtagLib;
        private System.Windows.Forms.ContextMenu		statusMenu;
        private System.Windows.Forms.MenuItem			miAdvancedMode;
        private System.Windows.Forms.Button				buRefresh;
        private System.Windows.Forms.CheckBox			cbAutoRefresh;
        private LANLETRA.HDT.HDTLib.HDTGridControl			statusGrid;
        private System.ComponentModel.Container			components = null;
        /// <summary>
        /// Set only in the constructor from the JTAG version; when false, the DBReq column stays
        /// hidden, its cells are never written, and OnDBReq is not subscribed.
        /// </summary>
        private bool m_IsPossum;

        public StatusInfoControl()
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            #region Set the StatusGrid's column headers and tips

            statusGrid[0, (int)STATUS_FIELDS.NODE].Text     = "Node";
            statusGrid[0, (int)STATUS_FIELDS.CPUNAME].Text  = "CPU Name";
            statusGrid[0, (int)STATUS_FIELDS.DBREQ].Text    = "DBReq";
            statusGrid[0, (int)STATUS_FIELDS.CORE].Text     = "Core";
            statusGrid[0, (int)STATUS_FIELDS.DBRDY].Text    = "DBRdy";
            statusGrid[0, (int)STATUS_FIELDS.SMM].Text      = "SMM";
            statusGrid[0, (int)STATUS_FIELDS.OPMODE].Text   = "Operating Mode";

            statusGrid[0, (int)STATUS_FIELDS.BSPAP].Text    = "BSP/AP";
            statusGrid[0, (int)STATUS_FIELDS.BSPAP].CellTipText = "Boot Processor/Application Processor";
            statusGrid[0, (int)STATUS_FIELDS.DBSTATUS].Text = "#DB Status";
            statusGrid[0, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "Breakpoint Status";
            statusGrid[0, (int)STATUS_FIELDS.L2SIZE].Text   = "L2 Size";
            statusGrid[0, (int)STATUS_FIELDS.L2SIZE].CellTipText = "L2 Cache Size";
            #endregion

            // Create objects
            jtagLib          = JTagLib.Current;

            // Initialize Status Grid
            int[] cpuCount  = Platform.Current.CoresPerNode;
            // Sums the cores of every node to get the data row count, e.g. CoresPerNode {2, 4}
            // gives 6 rows.
            int coreTotal   = 0;
            for (int i = 0; i < cpuCount.Length; i++)
			{
                coreTotal += cpuCount[i];
            }

            // Keeps only the low 16 bits of the JTAG version, and that value alone chooses between
            // the two modes below.
            ulong 			 taggerFPGARev = JTagLib.Current.Version & 0xFFFF;
            if(taggerFPGARev == 0x800D)
            {
                m_IsPossum = true;
            }
            else
            {
                m_IsPossum = false;
                // Without this mode the DBReq column is hidden rather than removed, so column
                // indices from STATUS_FIELDS stay the same.
                statusGrid.HideCols[(int)STATUS_FIELDS.DBREQ] = true;
            }

            // Allocate space
            statusGrid.RowCount = coreTotal;
            // Rows and columns run from 1 to the count inclusive because index 0 is the header row
            // and column; only data cells become static, centered text.
            for (int row = 1; row <= statusGrid.RowCount; row++)
			{
                for (int col = 1; col <= statusGrid.ColCount; col++)
				{
                    statusGrid[row, col].CellType               = "Static";
                    statusGrid[row, col].HorizontalAlignment    = GridHorizontalAlignment.Center;
                }
            }

            // Query for platform status at startup
            JTagOperation.IsDBReadyAssertedAll();

            // Query JTAG for platform status and refresh form
            UpdateStatusInfo();

            // Catch JTAG events
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
            // Handlers are attached only after the startup query and first fill, so any event
            // raised synchronously by that query does not reach this control.
            if (m_IsPossum == true)
            {
                jtagLib.OnDBReq += new JTagLib.JTagDelegate(jtagLib_OnDBReq);
            }

            // Setting Checked raises CheckedChanged only when the value changes, and that handler
            // writes the same value back to the property page.
            cbAutoRefresh.Checked = HDTProperties.PropertyPage.GetBool("Status Info", "Auto-Refresh");
        }

        /// <summary>
        /// Fills the Node, CPU Name, Core, DBRdy and, in m_IsPossum mode, DBReq columns for every
        /// core in row order. For cores whose DBReadyState is false it also sets every advanced
        /// column to "n/a". Advanced cells of ready cores are left as they were, for
        /// UpdateAdvancedInfo to fill.
        /// </summary>
        protected void UpdateStatusInfo()
		{
            int core = 1;
            int[] cpuCount = Platform.Current.CoresPerNode;

            for (int pkg = 0; pkg < cpuCount.Length; pkg++)
			{
                for (int i = 0; i < cpuCount[pkg]; i++)
				{
                    // Fill node information
                    statusGrid[core,(int)STATUS_FIELDS.NODE].Text       = pkg.ToString();
                    // The node name is written on every row of the node, although the covered
                    // range below shows only the first row's cell.
                    statusGrid[core,(int)STATUS_FIELDS.CPUNAME].Text    = (Platform.Current.NodeList[pkg] as Node).Name;

                    // Fill core information
                    statusGrid[core,(int)STATUS_FIELDS.CORE].Text       = i.ToString();

                    if (m_IsPossum == true)
                    {
                        // Get DBReq state
                        if(JTagOperation.GetDBReqAsserted(JTagLib.Current.GetCpuMask(pkg, i)) == true )
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBREQ].Text = "1";
                        }
                        else
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBREQ].Text = "0";
                        }
                    }
                    // Get DBRdy state
                    if(Platform.Current[pkg, i].DBReadyState == true )
                    {
                        statusGrid[core, (int)STATUS_FIELDS.DBRDY].Text = "1";
                    }
                    else
                    {
                        statusGrid[core, (int)STATUS_FIELDS.DBRDY].Text         = "0";
                        statusGrid[core, (int)STATUS_FIELDS.SMM].Text           = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.OPMODE].Text        = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.BSPAP].Text         = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].Text      = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                        statusGrid[core, (int)STATUS_FIELDS.L2SIZE].Text        = "n/a";
                    }
                    core++;
                }

                // Cover rows of the same node together.
                statusGrid.CoveredRanges.Add(GridRangeInfo.Cells( core - cpuCount[pkg], 1, core-1, 1 ));
                // With CoresPerNode {2, 4}, core is 3 after node 0, so rows 1–2 are covered; after
                // node 1 core is 7, so rows 3–6 are covered. The three ranges span columns 1, 2
                // and 3, which are NODE, CPUNAME and DBREQ.
                statusGrid.CoveredRanges.Add(GridRangeInfo.Cells( core - cpuCount[pkg], 2, core-1, 2 ));
                statusGrid.CoveredRanges.Add(GridRangeInfo.Cells( core - cpuCount[pkg], 3, core-1, 3 ));

                // Fill the node information in the middle
                statusGrid[core - cpuCount[pkg], (int)STATUS_FIELDS.NODE].VerticalAlignment = GridVerticalAlignment.Middle;
                // A covered range displays its top-left cell, so the alignment is set on the
                // node's first row, core - cpuCount[pkg].
                statusGrid[core - cpuCount[pkg], (int)STATUS_FIELDS.CPUNAME].VerticalAlignment = GridVerticalAlignment.Middle;
                statusGrid[core - cpuCount[pkg], (int)STATUS_FIELDS.DBREQ].VerticalAlignment = GridVerticalAlignment.Middle;
            }
            ResizeControls();
        }

        /// <summary>
        /// Fills SMM, operating mode, BSP/AP, breakpoint status and L2 size for each core whose
        /// DBReadyState is true, reading values from the target. Other cores get "n/a". It relies
        /// on the same row order as UpdateStatusInfo and then re-lays out the controls.
        /// </summary>
        protected void UpdateAdvancedInfo()
		{
            int core = 1;
            int[] cpuCount = Platform.Current.CoresPerNode;
            BreakpointStatus bpStatus = BreakpointController.Current.BPStatus;
            
            for (int pkg = 0; pkg < cpuCount.Length; pkg++)
			{
                for (int i = 0; i < cpuCount[pkg]; i++)
				{
                    if (Platform.Current[pkg,i].DBReadyState == true)
					{
                        // Read and fill SMM information
                        Register statusReg = Platform.Current[pkg,i].RegisterArray.RegByID("300C0011006");
                        // ReadTarget is called before Value so the cell shows the current hardware
                        // value rather than a cached one.
                        statusReg.ReadTarget();
                        // Isolates bit 2 as 0 or 1; e.g. a Value of 0x6 gives (0x6 & 0x4) >> 2 =
                        // 1.
                        ulong regValue = (statusReg.Value & 0x4) >> 2;
                        statusGrid[core, (int)STATUS_FIELDS.SMM].Text = regValue.ToString();

                        // Update the operating mode
                        (((Platform.Current.NodeList[pkg] as Node).Cores[i]) as Core).UpdateOperatingMode = true;

                        // Read and fill Opmode information
                        statusGrid[core, (int)STATUS_FIELDS.OPMODE].Text    = ((Platform.Current.NodeList[pkg] as Node).Cores[i] as Core).OperatingMode.NameOpMode;

                        // Read and fill BSP information
                        (((Platform.Current.NodeList[pkg] as Node).Cores[i]) as Core).RegisterArray.RegByID("3000000001B").ReadTarget();
                        // Bit 8 (mask 0x100) of the register read on the line above selects "BSP"
                        // when set and "AP" when clear.
                        if( ((((Platform.Current.NodeList[pkg] as Node).Cores[i]) as Core).RegisterArray.RegByID("3000000001B").Value & 0x100) == 0x100 )
						{
                            statusGrid[core, (int)STATUS_FIELDS.BSPAP].Text = "BSP";
                        }
                        else
                        {
                            statusGrid[core, (int)STATUS_FIELDS.BSPAP].Text = "AP";
                        }

                        // Fill in breakpoint status information
                        if( pkg == bpStatus.Node && i == bpStatus.Core )
                        {
                            // Only the single node/core pair recorded in BPStatus gets the
                            // breakpoint name and description; every other ready core has these
                            // cells cleared.
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].Text = bpStatus.Breakpoint.Name;
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].CellTipText = bpStatus.Breakpoint.Description;
                        }
                        else
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].Text = "";
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                        }

                        // Read and fill L2 Cache Size information
                        try
                        {
                            // If this read throws, the message goes to the console and the L2 cell
                            // keeps whatever text it had; the other columns of the row are already
                            // written.
                            statusGrid[core, (int)STATUS_FIELDS.L2SIZE].Text = ((Platform.Current.NodeList[pkg] as Node).Cores[i] as Core).DieCoreOn.L2CacheSizeInKB.ToString();
                        }
                        catch
                        {
                            Console.WriteLine("Status Info: Could not read L2 Cache");
                        }
                    }
                    else
                    {
                        statusGrid[core, (int)STATUS_FIELDS.SMM].Text = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.OPMODE].Text = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.BSPAP].Text = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].Text = "n/a";
                        statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                        statusGrid[core, (int)STATUS_FIELDS.L2SIZE].Text = "n/a";
                    }
                    core++;
                }
            }
            ResizeControls();
        }

        /// <summary>
        /// Disposes the designer container when called from Dispose(); the base class then releases
        /// the control itself.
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

        /// <summary>
        /// Designer-generated setup; the grid's column widths and cell data are loaded from the
        /// control's resources, and the button and checkbox start to the right of the grid.
        /// </summary>
        private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StatusInfoControl));
            this.statusMenu = new System.Windows.Forms.ContextMenu();
            this.miAdvancedMode = new System.Windows.Forms.MenuItem();
            this.buRefresh = new System.Windows.Forms.Button();
            this.cbAutoRefresh = new System.Windows.Forms.CheckBox();
            this.statusGrid = new LANLETRA.HDT.HDTLib.HDTGridControl();
            ((System.ComponentModel.ISupportInitialize)(this.statusGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // statusMenu
            // 
            this.statusMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAdvancedMode});
            // 
            // miAdvancedMode
            // 
            this.miAdvancedMode.Index = 0;
            this.miAdvancedMode.Text = "Advanced Mode";
            this.miAdvancedMode.Click += new System.EventHandler(this.miAdvancedMode_Click);
            // 
            // buRefresh
            // 
            this.buRefresh.Location = new System.Drawing.Point(782, 2);
            this.buRefresh.Name = "buRefresh";
            this.buRefresh.Size = new System.Drawing.Size(75, 18);
            this.buRefresh.TabIndex = 2;
            this.buRefresh.Text = "Refresh";
            this.buRefresh.Click += new System.EventHandler(this.buRefresh_Click);
            // 
            // cbAutoRefresh
            // 
            this.cbAutoRefresh.Location = new System.Drawing.Point(782, 24);
            this.cbAutoRefresh.Name = "cbAutoRefresh";
            this.cbAutoRefresh.Size = new System.Drawing.Size(89, 15);
            this.cbAutoRefresh.TabIndex = 3;
            this.cbAutoRefresh.Text = "Auto Refresh";
            this.cbAutoRefresh.CheckedChanged += new System.EventHandler(this.cbAutoRefresh_CheckedChanged);
            // 
            // statusGrid
            // 
            this.statusGrid.ActivateCurrentCellBehavior = ((Syncfusion.Windows.Forms.Grid.GridCellActivateAction)((Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCurrentCell | Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell)));
            this.statusGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("statusGrid.ColWidths")));
            this.statusGrid.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("statusGrid.Data")));
            this.statusGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.HelpClient;
            this.statusGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.statusGrid.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.statusGrid.Location = new System.Drawing.Point(0, 0);
            this.statusGrid.Name = "statusGrid";
            this.statusGrid.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.statusGrid.Properties.RowHeaders = false;
            this.statusGrid.RowCount = 1;
            this.statusGrid.Size = new System.Drawing.Size(774, 45);
            this.statusGrid.TabIndex = 1;
            this.statusGrid.Text = "gridControl1";
            this.statusGrid.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            // 
            // StatusInfoControl
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.cbAutoRefresh);
            this.Controls.Add(this.buRefresh);
            this.Controls.Add(this.statusGrid);
            this.Name = "StatusInfoControl";
            this.Size = new System.Drawing.Size(875, 87);
            ((System.ComponentModel.ISupportInitialize)(this.statusGrid)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Equals the total core count once the constructor has run, since each data row is one
        /// core.
        /// </summary>
        public int RowCount
		{
            get 
			{
                return (statusGrid.RowCount);
            }
        }

        /// <summary>
        /// Returns the height of row 0, the header row.
        /// </summary>
        public int RowHeight
		{
            get 
			{
                return (statusGrid.RowHeights[0]);
            }
        }

        /// <summary>
        /// Converts a 1-based grid row into node and core indices by subtracting each node's core
        /// count in turn. For example, with CoresPerNode {2, 4} and row 5, coreIdx starts at 4.
        /// Since 4 &gt;= 2 it becomes 2 with nodeIdx 1, and the loop stops at the last node, giving
        /// node 1 core 2. Rows past the end stay on the last node with coreIdx out of its range.
        /// </summary>
        private void RowToNodeCore(int row, out int nodeIdx, out int coreIdx)
        {
            int[] cpuCount = Platform.Current.CoresPerNode;
            coreIdx = row - 1;
            for (nodeIdx = 0; nodeIdx < cpuCount.Length - 1 && coreIdx >= cpuCount[nodeIdx]; nodeIdx++)
            {
                coreIdx -= cpuCount[nodeIdx];
            }
        }

        /// <summary>
        /// Runs after a DBRdy query. It first refreshes DBReq per row in m_IsPossum mode, then
        /// applies the reported state. The steps run in order: ALL_HIGH marks every row ready,
        /// auto-refresh either reloads or clears the advanced columns, and ALL_LOW then overwrites
        /// everything with "n/a". MIXED checks each core's own state.
        /// </summary>
        private void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
		{
            for (int row = 1; row <= statusGrid.RowCount; row++)
			{
                if (m_IsPossum == true)
                {
                    // Get DBReq state
                    int nodeIdx, coreIdx;
                    RowToNodeCore(row, out nodeIdx, out coreIdx);
                    if (JTagOperation.GetDBReqAsserted(JTagLib.Current.GetCpuMask(nodeIdx, coreIdx)) == true)
                    {
                        statusGrid[row, (int)STATUS_FIELDS.DBREQ].Text = "1";
                    }
                    else
                    {
                        statusGrid[row, (int)STATUS_FIELDS.DBREQ].Text = "0";
                    }
                }
            }

            if (state == DBReadyState.ALL_HIGH)
			{
                for (int row = 1; row <= statusGrid.RowCount; row++)
				{
                    statusGrid[row, (int)STATUS_FIELDS.DBRDY].Text = "1";
                }
            }

            // When auto-refresh is off, the advanced columns are blanked instead of left stale,
            // because the targets may have changed since the last read.
            if (cbAutoRefresh.Checked == true)
			{
                UpdateAdvancedInfo();
            }
            else // Empty the advanced fields
            {
                for (int row = 1; row <= statusGrid.RowCount; row++)
				{
                    statusGrid[row, (int)STATUS_FIELDS.SMM].Text = "";
                    statusGrid[row, (int)STATUS_FIELDS.OPMODE].Text = "";
                    statusGrid[row, (int)STATUS_FIELDS.BSPAP].Text = "";
                    statusGrid[row, (int)STATUS_FIELDS.DBSTATUS].Text = "";
                    statusGrid[row, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                    statusGrid[row, (int)STATUS_FIELDS.L2SIZE].Text = "";
                }
            }

            // Checked after the advanced step, so for ALL_LOW any blanking done above is replaced
            // by "0" and "n/a".
            if (state == DBReadyState.ALL_LOW)
			{
                for (int row = 1; row <= statusGrid.RowCount; row++)
				{
                    statusGrid[row, (int)STATUS_FIELDS.DBRDY].Text = "0";
                    statusGrid[row, (int)STATUS_FIELDS.SMM].Text = "n/a";
                    statusGrid[row, (int)STATUS_FIELDS.OPMODE].Text = "n/a";
                    statusGrid[row, (int)STATUS_FIELDS.BSPAP].Text = "n/a";
                    statusGrid[row, (int)STATUS_FIELDS.DBSTATUS].Text = "n/a";
                    statusGrid[row, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                    statusGrid[row, (int)STATUS_FIELDS.L2SIZE].Text = "n/a";
                }
            }

            // The MIXED branch only marks not-ready cores "n/a"; ready cores keep whatever the
            // advanced step above wrote or cleared.
            if (state == DBReadyState.MIXED)
            {
                int[] cpuCount = Platform.Current.CoresPerNode;
                int core = 1;

                for (int pkg = 0; pkg < cpuCount.Length; pkg++)
                {
                    for (int i = 0; i < cpuCount[pkg]; i++)
                    {
                        if (Platform.Current[pkg, i].DBReadyState == true)
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBRDY].Text = "1";
                        }
                        else
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBRDY].Text = "0";
                            statusGrid[core, (int)STATUS_FIELDS.SMM].Text = "n/a";
                            statusGrid[core, (int)STATUS_FIELDS.OPMODE].Text = "n/a";
                            statusGrid[core, (int)STATUS_FIELDS.BSPAP].Text = "n/a";
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].Text = "n/a";
                            statusGrid[core, (int)STATUS_FIELDS.DBSTATUS].CellTipText = "";
                            statusGrid[core, (int)STATUS_FIELDS.L2SIZE].Text = "n/a";
                        }

                        core++;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only the DBReq column, walking cores in row order; the constructor subscribes
        /// it only when m_IsPossum is true.
        /// </summary>
        private void jtagLib_OnDBReq(object sender, JTagArgs e)
		{
            int core = 1;
            int[] cpuCount = Platform.Current.CoresPerNode;

            for (int pkg = 0; pkg < cpuCount.Length; pkg++)
			{
                for (int i = 0; i < cpuCount[pkg]; i++)
				{
                    // Get DBReq state
                    if(m_IsPossum == true)
                    {
                        if(JTagOperation.GetDBReqAsserted(JTagLib.Current.GetCpuMask(pkg, i)) == true)
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBREQ].Text = "1";
                        }
                        else
                        {
                            statusGrid[core, (int)STATUS_FIELDS.DBREQ].Text = "0";
                        }
                    }
                    core++;
                }
            }
        }

        #region Button Events
        /// <summary>
        /// Toggles the menu check. Turning it on reloads the advanced columns once; turning it off
        /// only unchecks the item and leaves the grid as is.
        /// </summary>
        private void miAdvancedMode_Click(object sender, System.EventArgs e)
		{
            if ( (sender as MenuItem).Checked )
			{
                (sender as MenuItem).Checked = false;
                return;
            }

            (sender as MenuItem).Checked = true;
            UpdateAdvancedInfo();
        }

        /// <summary>
        /// Queries DBRdy first, then fills basic columns, then advanced ones. The advanced step
        /// runs here regardless of the auto-refresh checkbox or the menu item.
        /// </summary>
        private void buRefresh_Click(object sender, System.EventArgs e)
		{
            JTagOperation.IsDBReadyAssertedAll();
            UpdateStatusInfo();
            UpdateAdvancedInfo();
        }
        #endregion
        #region Resizing

        /// <summary>
        /// The grid is resized first so that statusGrid.Right is current when the button and
        /// checkbox are placed 5 pixels to its right.
        /// </summary>
        private void ResizeControls()
		{
            FormUtilities.ResizeGridControl(statusGrid);
            buRefresh.Left = statusGrid.Right + 5;
            cbAutoRefresh.Left = statusGrid.Right + 5;
        }
		#endregion

        /// <summary>
        /// Stores the checkbox under the same "Status Info" / "Auto-Refresh" keys the constructor
        /// reads, so the setting survives the next creation of the control.
        /// </summary>
        private void cbAutoRefresh_CheckedChanged(object sender, System.EventArgs e)
        {
            HDTProperties.PropertyPage.SetBool("Status Info", "Auto-Refresh", cbAutoRefresh.Checked);
        }
    }
}
