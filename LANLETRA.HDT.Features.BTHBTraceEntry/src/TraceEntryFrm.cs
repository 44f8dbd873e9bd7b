/*
 * Shows branch-trace entries read from a selected node and core in a virtual grid, which has three
 * frozen header rows and builds its cells on demand in the QueryCellInfo handler from the
 * controller's entry list. The Read button asks the trace address control to build entries and
 * stores them in the controller twice: as the full set (dumpedTraceEntries) and as the displayed
 * set (traceEntries). The tag and selector filters replace only the displayed set, and Remove
 * Filter puts the full set back. Each handler that replaces the displayed set recomputes RowCount
 * from the last entry's LineNumber, adding one row when that entry spans two grid rows. Color
 * mode, per-tag colors and offset mode are form state read on every cell query, so the menu
 * handlers that change them repaint the grid. Save As writes either a padded text table or a
 * binary-serialized TraceEntryFormData, which Load restores through the FormData setter.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.IO;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
  using BTHBTraceEntry = LANLETRA.HDT.Functions.BTHB.BTHBTraceEntry;

  public class TraceEntryFrm : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable,IHDTFeatureController
  {
    /// <summary>
    /// Node/core selector and Read button; its selected node and core choose the register set read
    /// in the constructor and in the Read handler.
    /// </summary>
    private HDTFeatureController hdtFeatureController1;
    /// <summary>
    /// Passed to the TraceEntryFormData base constructor so saved data carries the feature name.
    /// </summary>
    private string				 featureName;

    /// <summary>
    /// Background mode used in QueryCellInfo. OFF leaves the default background, GRAY shades
    /// alternate entries, and FULL colors each entry by its tag.
    /// </summary>
    enum COLOR_SETTING
    {
      OFF = 0,
      GRAY,
      FULL
    }
    
    /// <summary>
    /// Subtracted from OffsetFromBase in column 1 when "from Trace Buffer Base" is checked; the
    /// handlers shown only ever set it to zero.
    /// </summary>
    ulong m_BufferBaseOffset = 0;

    private System.Windows.Forms.Splitter splitter1;
    private System.Windows.Forms.Panel		panel1;
    private System.Windows.Forms.ListBox	listBox1;
    private System.Windows.Forms.Button		buApplyFilter;
    private System.Windows.Forms.Button		buRemoveFilter;
    private System.Windows.Forms.ContextMenu	cmPopUp;
    
    /// <summary>
    /// Owns both entry lists: dumpedTraceEntries is the last full read, traceEntries is what the
    /// grid shows (full or filtered).
    /// </summary>
    public TraceEntryController				m_Controller;
    private System.Windows.Forms.MenuItem	miColor;
    private System.Windows.Forms.MenuItem	miColorOff;
    private System.Windows.Forms.MenuItem	miColorGray;
    private System.Windows.Forms.MenuItem	miColorFull;
    private System.Windows.Forms.MenuItem	miCustomColors;

    /// <summary>
    /// One color per tag value 0x0–0xF, indexed directly by entry.Tag in full-color mode.
    /// </summary>
    private Color[] m_TraceColorArray;
    private System.Windows.Forms.GroupBox gbFilters;
    private Syncfusion.Windows.Forms.Grid.GridControl gridSelectorFilter;
    public LANLETRA.HDT.HDTLib.HDTGridControl hdtGridControl1;
    private System.Windows.Forms.MenuItem miSaveAs;
    private System.Windows.Forms.MenuItem menuItem5;
    private System.Windows.Forms.MenuItem miLoad;
    private System.Windows.Forms.MenuItem menuItem2;
    private System.Windows.Forms.MenuItem miShowTSC;

    /// <summary>
    /// Read on every cell query, so changing it needs a grid Refresh to take effect.
    /// </summary>
    COLOR_SETTING m_ColorSetting;
    protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
    private System.Windows.Forms.MenuItem mifromBase;
    private System.Windows.Forms.MenuItem miFromStart;
    private System.Windows.Forms.MenuItem miOffset;
    private BTHBTraceAddressControl bthbTraceAddressControl1;
    private System.Windows.Forms.MenuItem menuItem3;
    private System.Windows.Forms.MenuItem menuItem6;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Everything below needs InitializeComponent to have run first, because it configures controls
    /// created there.
    /// </summary>
    public TraceEntryFrm( string featureName, TraceEntryController controller )
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Fills the three header rows for columns 3–16: row 1 holds bit ranges, row 2 field names,
      // row 3 sub-fields. The merged header blocks come from the designer's CoveredRanges, so a
      // cell inside a merged block only shows the text of that block's top-left cell.
      hdtGridControl1[1, 3].Text = "95:92";
      hdtGridControl1[1, 3].CellType = "Header";
      hdtGridControl1[1, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 3].BaseStyle = "Column Header";
      hdtGridControl1[1, 3].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 4].Text = "91";
      hdtGridControl1[1, 4].CellType = "Header";
      hdtGridControl1[1, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 4].BaseStyle = "Column Header";
      hdtGridControl1[1, 4].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 5].Text = "90";
      hdtGridControl1[1, 5].CellType = "Header";
      hdtGridControl1[1, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 5].BaseStyle = "Column Header";
      hdtGridControl1[1, 5].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 6].Text = "89";
      hdtGridControl1[1, 6].CellType = "Header";
      hdtGridControl1[1, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 6].BaseStyle = "Column Header";
      hdtGridControl1[1, 6].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 7].Text = "88";
      hdtGridControl1[1, 7].CellType = "Header";
      hdtGridControl1[1, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 7].BaseStyle = "Column Header";
      hdtGridControl1[1, 7].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 8].Text = "87";
      hdtGridControl1[1, 8].CellType = "Header";
      hdtGridControl1[1, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 8].BaseStyle = "Column Header";
      hdtGridControl1[1, 8].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 9].Text = "86";
      hdtGridControl1[1, 9].CellType = "Header";
      hdtGridControl1[1, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 9].BaseStyle = "Column Header";
      hdtGridControl1[1, 9].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 10].Text = "85";
      hdtGridControl1[1, 10].CellType = "Header";
      hdtGridControl1[1, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 10].BaseStyle = "Column Header";
      hdtGridControl1[1, 10].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 11].Text = "84";
      hdtGridControl1[1, 11].CellType = "Header";
      hdtGridControl1[1, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 11].BaseStyle = "Column Header";
      hdtGridControl1[1, 11].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 12].Text = "83";
      hdtGridControl1[1, 12].CellType = "Header";
      hdtGridControl1[1, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 12].BaseStyle = "Column Header";
      hdtGridControl1[1, 12].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 13].Text = "82:80";
      hdtGridControl1[1, 13].CellType = "Header";
      hdtGridControl1[1, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 13].BaseStyle = "Column Header";
      hdtGridControl1[1, 13].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 14].Text = "79:64";
      hdtGridControl1[1, 14].CellType = "Header";
      hdtGridControl1[1, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 14].BaseStyle = "Column Header";
      hdtGridControl1[1, 14].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 15].Text = "63:00";
      hdtGridControl1[1, 15].CellType = "Header";
      hdtGridControl1[1, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 15].BaseStyle = "Column Header";
      hdtGridControl1[1, 15].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[1, 16].Text = "Comments";
      hdtGridControl1[1, 16].CellType = "Header";
      hdtGridControl1[1, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[1, 16].BaseStyle = "Column Header";
      hdtGridControl1[1, 16].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 3].Text = "Tag";
      hdtGridControl1[2, 3].CellType = "Header";
      hdtGridControl1[2, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 3].BaseStyle = "Column Header";
      hdtGridControl1[2, 3].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 4].Text = "PG";
      hdtGridControl1[2, 4].CellType = "Header";
      hdtGridControl1[2, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 4].BaseStyle = "Column Header";
      hdtGridControl1[2, 4].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 5].Text = "PE";
      hdtGridControl1[2, 5].CellType = "Header";
      hdtGridControl1[2, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 5].BaseStyle = "Column Header";
      hdtGridControl1[2, 5].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 6].Text = "D";
      hdtGridControl1[2, 6].CellType = "Header";
      hdtGridControl1[2, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 6].BaseStyle = "Column Header";
      hdtGridControl1[2, 6].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 7].Text = "Interrupt Vector";
      hdtGridControl1[2, 7].CellType = "Header";
      hdtGridControl1[2, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 7].BaseStyle = "Column Header";
      hdtGridControl1[2, 7].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 8].CellType = "Header";
      hdtGridControl1[2, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 8].BaseStyle = "Column Header";
      hdtGridControl1[2, 8].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 9].CellType = "Header";
      hdtGridControl1[2, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 9].BaseStyle = "Column Header";
      hdtGridControl1[2, 9].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 10].CellType = "Header";
      hdtGridControl1[2, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 10].BaseStyle = "Column Header";
      hdtGridControl1[2, 10].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 11].CellType = "Header";
      hdtGridControl1[2, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 11].BaseStyle = "Column Header";
      hdtGridControl1[2, 11].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 12].CellType = "Header";
      hdtGridControl1[2, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 12].BaseStyle = "Column Header";
      hdtGridControl1[2, 12].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 13].Text = "";
      hdtGridControl1[2, 13].CellType = "Header";
      hdtGridControl1[2, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 13].BaseStyle = "Column Header";
      hdtGridControl1[2, 13].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 14].Text = "Selector";
      hdtGridControl1[2, 14].CellType = "Header";
      hdtGridControl1[2, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 14].BaseStyle = "Column Header";
      hdtGridControl1[2, 14].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 15].Text = "Logical Address";
      hdtGridControl1[2, 15].CellType = "Header";
      hdtGridControl1[2, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 15].BaseStyle = "Column Header";
      hdtGridControl1[2, 15].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[2, 16].CellType = "Header";
      hdtGridControl1[2, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[2, 16].BaseStyle = "Column Header";
      hdtGridControl1[2, 16].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 3].Text = "";
      hdtGridControl1[3, 3].CellType = "Header";
      hdtGridControl1[3, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 3].BaseStyle = "Column Header";
      hdtGridControl1[3, 3].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 4].Text = "";
      hdtGridControl1[3, 4].CellType = "Header";
      hdtGridControl1[3, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 4].BaseStyle = "Column Header";
      hdtGridControl1[3, 4].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 5].Text = "";
      hdtGridControl1[3, 5].CellType = "Header";
      hdtGridControl1[3, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 5].BaseStyle = "Column Header";
      hdtGridControl1[3, 5].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 6].Text = "";
      hdtGridControl1[3, 6].CellType = "Header";
      hdtGridControl1[3, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 6].BaseStyle = "Column Header";
      hdtGridControl1[3, 6].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 7].Text = "VM";
      hdtGridControl1[3, 7].CellType = "Header";
      hdtGridControl1[3, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 7].BaseStyle = "Column Header";
      hdtGridControl1[3, 7].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 8].Text = "SM";
      hdtGridControl1[3, 8].CellType = "Header";
      hdtGridControl1[3, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 8].BaseStyle = "Column Header";
      hdtGridControl1[3, 8].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 9].Text = "SU";
      hdtGridControl1[3, 9].CellType = "Header";
      hdtGridControl1[3, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 9].BaseStyle = "Column Header";
      hdtGridControl1[3, 9].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 10].Text = "L";
      hdtGridControl1[3, 10].CellType = "Header";
      hdtGridControl1[3, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 10].BaseStyle = "Column Header";
      hdtGridControl1[3, 10].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 11].Text = "LMA";
      hdtGridControl1[3, 11].CellType = "Header";
      hdtGridControl1[3, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 11].BaseStyle = "Column Header";
      hdtGridControl1[3, 11].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 12].Text = "REX";
      hdtGridControl1[3, 12].CellType = "Header";
      hdtGridControl1[3, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 12].BaseStyle = "Column Header";
      hdtGridControl1[3, 12].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 13].Text = "Not Used";
      hdtGridControl1[3, 13].CellType = "Header";
      hdtGridControl1[3, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 13].BaseStyle = "Column Header";
      hdtGridControl1[3, 13].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 14].CellType = "Header";
      hdtGridControl1[3, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 14].BaseStyle = "Column Header";
      hdtGridControl1[3, 14].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 15].CellType = "Header";
      hdtGridControl1[3, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 15].BaseStyle = "Column Header";
      hdtGridControl1[3, 15].VerticalAlignment = GridVerticalAlignment.Middle;
      hdtGridControl1[3, 16].CellType = "Header";
      hdtGridControl1[3, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
      hdtGridControl1[3, 16].BaseStyle = "Column Header";
      hdtGridControl1[3, 16].VerticalAlignment = GridVerticalAlignment.Middle;

      // Freezing three rows keeps the headers in place while scrolling; RowCount 3 means no data
      // rows until a read or load sets a larger count.
      hdtGridControl1.Rows.FrozenCount = 3;
      hdtGridControl1.RowCount = 3;


      this.featureName = featureName;
      // These overrides replace the designer values: this form works on one node and core at a
      // time and offers no write buttons.
      hdtFeatureController1.NodesVisible = true;
      hdtFeatureController1.CoresVisible = true;
      hdtFeatureController1.ShowAllNodeAllCoreOption = false;
      hdtFeatureController1.WriteAllVisible = false;
      hdtFeatureController1.WriteChgVisible = false;
      hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
      // Auto-sizes every column first, then widens the offset, TSC, logical address and comment
      // columns to fixed widths that auto-size would not give.
      FormUtilities.ResizeAllColumns(hdtGridControl1, GridResizeToFitOptions.NoHeaders);
      hdtGridControl1.ColWidths[1] = 115;
      hdtGridControl1.ColWidths[2] = 115;
      hdtGridControl1.ColWidths[15] = 115;
      hdtGridControl1.ColWidths[16] = 245;
      // Keeps the offset column visible while scrolling horizontally.
      hdtGridControl1.Cols.FrozenCount = 1;

      // Data rows are not stored in the grid; each visible cell's text and style come from this
      // handler.
      hdtGridControl1.QueryCellInfo += new Syncfusion.Windows.Forms.Grid.GridQueryCellInfoEventHandler(this.hdtGridControl1_QueryCellInfo);

      bthbTraceAddressControl1.SetCore(0, 0);

      m_Controller = controller;

      // Sixteen slots, one per four-bit tag value, matching the first sixteen entries of the
      // filter list box.
      m_TraceColorArray = new Color[16];

      // Opens on the node and core stored as properties of the data viewer feature.
      hdtFeatureController1.SetNodeCore( PropertyPage.GetNode( FeatureNames.BTHBDataViewerForm, "Open with Node" ),
        PropertyPage.GetCore( FeatureNames.BTHBDataViewerForm, "Open with Core" ) );

      m_TraceColorArray[ 0] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Trace Start" );
      m_TraceColorArray[ 1] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Conditional Branch Bitmap" );
      m_TraceColorArray[ 2] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "JMP, CALL, RET, SYSCALL, or SYSRET" );
      m_TraceColorArray[ 3] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Instruction Breakpoint, Exceptions" );
      m_TraceColorArray[ 4] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "INTR, NMI, INT, INTO, BOUND, or INT3" );
      m_TraceColorArray[ 5] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "IRET" );
      m_TraceColorArray[ 6] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "System Management Interrupt" );
      m_TraceColorArray[ 7] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "RSM" );
      m_TraceColorArray[ 8] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Register Load" );
      m_TraceColorArray[ 9] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "User Supplied Trace Message" );
      m_TraceColorArray[10] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Time Stamp Counter (63:00)" );
      m_TraceColorArray[11] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Data Breakpoints" );
      m_TraceColorArray[12] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Reserved" );
      m_TraceColorArray[13] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Reserved" );
      m_TraceColorArray[14] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Reserved" );
      m_TraceColorArray[15] = PropertyPage.GetColor( FeatureNames.BTHBDataViewerForm, "Reserved" );

      // miShowTSC starts unchecked, so this toggle call shows the TSC column. The register check
      // further down sets HideCols[2] and the check state again, so the final visibility follows
      // the register field and not this property.
      if (PropertyPage.GetBool(FeatureNames.BTHBDataViewerForm, "Show TSC Column"))
      {
        miShowTSC_Click(this.miShowTSC, new EventArgs());
      }

      // These handlers shrink the column-0 and row-0 headers to zero only while printing.
      hdtGridControl1.QueryColWidth += new Syncfusion.Windows.Forms.Grid.GridRowColSizeEventHandler(this.hdtGridControl1_QueryColWidth);
      hdtGridControl1.QueryRowHeight += new Syncfusion.Windows.Forms.Grid.GridRowColSizeEventHandler(this.hdtGridControl1_QueryRowHeight);

      // set Hide Columns with TSC Enable value
      Register regTrcCtl1 = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("300C0011010");
      // ReadTarget refreshes the register value from the selected node and core before the "Enable
      // Time Stamp" field is tested.
      regTrcCtl1.ReadTarget();

      // A nonzero field shows column 2 (the TSC column) and checks the menu item; zero hides it,
      // so the menu check always matches the column state.
      if ( ( regTrcCtl1.GetRegisterField( "Enable Time Stamp" )).Value > 0 )
      {
        hdtGridControl1.HideCols[2] = false;
        miShowTSC.Checked = true;
      }
      else
      {
        hdtGridControl1.HideCols[2] = true;
        miShowTSC.Checked = false;
      }
      // Matches the designer, where miColorGray starts checked.
      m_ColorSetting = COLOR_SETTING.GRAY;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Only managed components are released, and only on an explicit Dispose.
      if ( disposing )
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
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TraceEntryFrm));
      Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
      this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
      this.cmPopUp = new System.Windows.Forms.ContextMenu();
      this.miLoad = new System.Windows.Forms.MenuItem();
      this.miSaveAs = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this.miColor = new System.Windows.Forms.MenuItem();
      this.miColorOff = new System.Windows.Forms.MenuItem();
      this.miColorGray = new System.Windows.Forms.MenuItem();
      this.miColorFull = new System.Windows.Forms.MenuItem();
      this.miCustomColors = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.miShowTSC = new System.Windows.Forms.MenuItem();
      this.miOffset = new System.Windows.Forms.MenuItem();
      this.mifromBase = new System.Windows.Forms.MenuItem();
      this.miFromStart = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.panel1 = new System.Windows.Forms.Panel();
      this.bthbTraceAddressControl1 = new LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl();
      this.gbFilters = new System.Windows.Forms.GroupBox();
      this.gridSelectorFilter = new Syncfusion.Windows.Forms.Grid.GridControl();
      this.listBox1 = new System.Windows.Forms.ListBox();
      this.buApplyFilter = new System.Windows.Forms.Button();
      this.buRemoveFilter = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
      this.panel1.SuspendLayout();
      this.gbFilters.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gridSelectorFilter)).BeginInit();
      this.SuspendLayout();
      // 
      // hdtGridControl1
      // 
      this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
      this.hdtGridControl1.ColCount = 16;
      this.hdtGridControl1.ContextMenu = this.cmPopUp;
      this.hdtGridControl1.CoveredRanges.AddRange(new Syncfusion.Windows.Forms.Grid.GridRangeInfo[] {
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 14, 3, 14),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 1, 3, 1),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 2, 3, 2),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 16, 3, 16),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 15, 3, 15),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 7, 2, 13),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 3, 3, 3),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 4, 3, 4),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 5, 3, 5),
                                                                                                      Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 6, 3, 6)});
      this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
      this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrack;
      this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_96BIT;
      this.hdtGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.hdtGridControl1.Font = new System.Drawing.Font("Courier New", 8F);
      this.hdtGridControl1.Location = new System.Drawing.Point(0, 0);
      this.hdtGridControl1.Name = "hdtGridControl1";
      this.hdtGridControl1.Properties.ColHeaders = false;
      this.hdtGridControl1.Properties.RowHeaders = false;
      this.hdtGridControl1.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
      this.hdtGridControl1.Size = new System.Drawing.Size(912, 443);
      this.hdtGridControl1.TabIndex = 0;
      gridStyleInfo1.Font.Bold = false;
      gridStyleInfo1.Font.Facename = "Courier New";
      gridStyleInfo1.Font.Italic = false;
      gridStyleInfo1.Font.Size = 8F;
      gridStyleInfo1.Font.Strikeout = false;
      gridStyleInfo1.Font.Underline = false;
      gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
      this.hdtGridControl1.TableStyle = gridStyleInfo1;
      // 
      // cmPopUp
      // 
      this.cmPopUp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                            this.miLoad,
                                                                            this.miSaveAs,
                                                                            this.menuItem5,
                                                                            this.miColor,
                                                                            this.menuItem2,
                                                                            this.miShowTSC,
                                                                            this.miOffset,
                                                                            this.menuItem3,
                                                                            this.menuItem6});
      this.cmPopUp.Popup += new System.EventHandler(this.cmPopUp_Popup);
      // 
      // miLoad
      // 
      this.miLoad.Index = 0;
      this.miLoad.Text = "Load";
      this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
      // 
      // miSaveAs
      // 
      this.miSaveAs.Enabled = false;
      this.miSaveAs.Index = 1;
      this.miSaveAs.Text = "Save As...";
      this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
      // 
      // menuItem5
      // 
      this.menuItem5.Index = 2;
      this.menuItem5.Text = "-";
      // 
      // miColor
      // 
      this.miColor.Index = 3;
      this.miColor.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                            this.miColorOff,
                                                                            this.miColorGray,
                                                                            this.miColorFull,
                                                                            this.miCustomColors});
      this.miColor.Text = "Color Coding";
      // 
      // miColorOff
      // 
      this.miColorOff.Index = 0;
      this.miColorOff.Text = "Off";
      this.miColorOff.Click += new System.EventHandler(this.miColorOff_Click);
      // 
      // miColorGray
      // 
      this.miColorGray.Checked = true;
      this.miColorGray.Index = 1;
      this.miColorGray.Text = "Gray Scale";
      this.miColorGray.Click += new System.EventHandler(this.miColorGray_Click);
      // 
      // miColorFull
      // 
      this.miColorFull.Index = 2;
      this.miColorFull.Text = "Full Color";
      this.miColorFull.Click += new System.EventHandler(this.miColorFull_Click);
      // 
      // miCustomColors
      // 
      this.miCustomColors.Index = 3;
      this.miCustomColors.Text = "Custom Colors...";
      this.miCustomColors.Click += new System.EventHandler(this.miCustomColors_Click);
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 4;
      this.menuItem2.Text = "-";
      // 
      // miShowTSC
      // 
      this.miShowTSC.Index = 5;
      this.miShowTSC.Text = "Show TSC Column";
      this.miShowTSC.Click += new System.EventHandler(this.miShowTSC_Click);
      // 
      // miOffset
      // 
      this.miOffset.Enabled = false;
      this.miOffset.Index = 6;
      this.miOffset.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                             this.mifromBase,
                                                                             this.miFromStart});
      this.miOffset.Text = "Offset";
      // 
      // mifromBase
      // 
      this.mifromBase.Checked = true;
      this.mifromBase.Index = 0;
      this.mifromBase.Text = "from Trace Buffer Base";
      this.mifromBase.Click += new System.EventHandler(this.mifromBase_Click);
      // 
      // miFromStart
      // 
      this.miFromStart.Index = 1;
      this.miFromStart.Text = "from Requested Start Address";
      this.miFromStart.Click += new System.EventHandler(this.miFromStart_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 7;
      this.menuItem3.Text = "-";
      // 
      // menuItem6
      // 
      this.menuItem6.Index = 8;
      this.menuItem6.Text = "Search Address...";
      this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
      // 
      // hdtFeatureController1
      // 
      this.hdtFeatureController1.ButtonsEnabled = true;
      this.hdtFeatureController1.ButtonsVisible = true;
      this.hdtFeatureController1.CoresVisible = true;
      this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.hdtFeatureController1.Location = new System.Drawing.Point(0, 112);
      this.hdtFeatureController1.Name = "hdtFeatureController1";
      this.hdtFeatureController1.NodeCoreEnabled = true;
      this.hdtFeatureController1.NodesVisible = true;
      this.hdtFeatureController1.RefreshEnabled = true;
      this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
      this.hdtFeatureController1.Size = new System.Drawing.Size(912, 24);
      this.hdtFeatureController1.TabIndex = 1;
      this.hdtFeatureController1.WriteAllEnabled = true;
      this.hdtFeatureController1.WriteAllVisible = true;
      this.hdtFeatureController1.WriteChangeEnabled = true;
      this.hdtFeatureController1.WriteChgVisible = true;
      this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
      this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
      // 
      // splitter1
      // 
      this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.splitter1.Location = new System.Drawing.Point(0, 443);
      this.splitter1.Name = "splitter1";
      this.splitter1.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.splitter1.Size = new System.Drawing.Size(912, 3);
      this.splitter1.TabIndex = 2;
      this.splitter1.TabStop = false;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.bthbTraceAddressControl1);
      this.panel1.Controls.Add(this.gbFilters);
      this.panel1.Controls.Add(this.hdtFeatureController1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 446);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(912, 136);
      this.panel1.TabIndex = 3;
      // 
      // bthbTraceAddressControl1
      // 
      this.bthbTraceAddressControl1.Location = new System.Drawing.Point(8, 8);
      this.bthbTraceAddressControl1.Name = "bthbTraceAddressControl1";
      this.bthbTraceAddressControl1.Size = new System.Drawing.Size(280, 72);
      this.bthbTraceAddressControl1.StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
      this.bthbTraceAddressControl1.TabIndex = 6;
      // 
      // gbFilters
      // 
      this.gbFilters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left)));
      this.gbFilters.Controls.Add(this.gridSelectorFilter);
      this.gbFilters.Controls.Add(this.listBox1);
      this.gbFilters.Controls.Add(this.buApplyFilter);
      this.gbFilters.Controls.Add(this.buRemoveFilter);
      this.gbFilters.Location = new System.Drawing.Point(312, 0);
      this.gbFilters.Name = "gbFilters";
      this.gbFilters.Size = new System.Drawing.Size(360, 112);
      this.gbFilters.TabIndex = 5;
      this.gbFilters.TabStop = false;
      this.gbFilters.Text = "Filters";
      // 
      // gridSelectorFilter
      // 
      this.gridSelectorFilter.ColCount = 1;
      this.gridSelectorFilter.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gridSelectorFilter.Data")));
      this.gridSelectorFilter.Location = new System.Drawing.Point(248, 16);
      this.gridSelectorFilter.Name = "gridSelectorFilter";
      this.gridSelectorFilter.Properties.ColHeaders = false;
      this.gridSelectorFilter.Properties.RowHeaders = false;
      this.gridSelectorFilter.RowCount = 2;
      this.gridSelectorFilter.Size = new System.Drawing.Size(80, 40);
      this.gridSelectorFilter.TabIndex = 5;
      this.gridSelectorFilter.Text = "gridControl2";
      // 
      // listBox1
      // 
      this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left)));
      this.listBox1.Items.AddRange(new object[] {
                                                  "0 Trace Start",
                                                  "1 Conditional Branch Bitmap",
                                                  "2 JMP, CALL, RET, SYSCALL, or SYSRET",
                                                  "3 Instruction Breakpoint, Exceptions",
                                                  "4 INTR, NMI, INT, INTO, BOUND, or INT3",
                                                  "5 IRET",
                                                  "6 System Management Interrupt",
                                                  "7 RSM",
                                                  "8 Register Load",
                                                  "9 User Supplied Trace Message",
                                                  "A Time Stamp Counter (63:00)",
                                                  "B Data Breakpoints",
                                                  "C Reserved",
                                                  "D Reserved",
                                                  "E Reserved",
                                                  "F Reserved",
                                                  "Trace Suspend Only"});
      this.listBox1.Location = new System.Drawing.Point(8, 16);
      this.listBox1.Name = "listBox1";
      this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.listBox1.Size = new System.Drawing.Size(232, 82);
      this.listBox1.TabIndex = 2;
      // 
      // buApplyFilter
      // 
      this.buApplyFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buApplyFilter.Location = new System.Drawing.Point(248, 60);
      this.buApplyFilter.Name = "buApplyFilter";
      this.buApplyFilter.TabIndex = 3;
      this.buApplyFilter.Text = "Apply Filter";
      this.buApplyFilter.Click += new System.EventHandler(this.buApplyFilter_Click);
      // 
      // buRemoveFilter
      // 
      this.buRemoveFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buRemoveFilter.Enabled = false;
      this.buRemoveFilter.Location = new System.Drawing.Point(248, 85);
      this.buRemoveFilter.Name = "buRemoveFilter";
      this.buRemoveFilter.Size = new System.Drawing.Size(88, 23);
      this.buRemoveFilter.TabIndex = 4;
      this.buRemoveFilter.Text = "Remove Filter";
      this.buRemoveFilter.Click += new System.EventHandler(this.buRemoveFilter_Click);
      // 
      // TraceEntryFrm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(912, 582);
      this.ContextMenu = this.cmPopUp;
      this.Controls.Add(this.hdtGridControl1);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.panel1);
      this.Name = "TraceEntryFrm";
      this.Text = "TraceEntryFrm";
      ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
      this.panel1.ResumeLayout(false);
      this.gbFilters.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.gridSelectorFilter)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
    
    #region HDT Gris function overriden
    /// <summary>
    /// Fills the requested buffer region with a fresh read-only style for each cell. The loop
    /// treats BottomRow as exclusive and runs columns 1 through ColCount inclusive.
    /// </summary>
    public void GetGridBuf( GridDataBuffer gridData )
    {
            GridStyleInfo gridInfo;

            for( int row = gridData.TopRow; row < gridData.BottomRow; row++ )
            {
                for( int col = 1; col <= hdtGridControl1.ColCount; col ++ )
                {
                    gridInfo = new GridStyleInfo();
                    gridInfo.ReadOnly = true;
                    gridInfo.BackColor = Color.ForestGreen;

                    gridData.Buffer[row, col] = gridInfo;
                    
                }
            }
    }
    #endregion

    #region public and private member function
    // Grid Handlers
    private void hdtGridControl1_QueryCellInfo( object sender, GridQueryCellInfoEventArgs e )
    { 

      int i;
      // Rows 1–3 are the frozen headers, so only rows from 4 on are data rows.
      if(e.RowIndex > 3)
      {
        BTHBTraceEntry entry = null;
        int lineNumber = e.RowIndex - 2;
        // Binary search over the whole displayed list for an entry that starts on this line; null
        // means the row is the second row of a two-row entry or matches no entry.
        entry = GetTraceEntryForLineNumber(0, m_Controller.traceEntries.Count, lineNumber);
        e.Style.CellType = "Static";
        if(entry == null)
        {
          for (i = 0; i < m_Controller.traceEntries.Count; i++)
          {
            entry = m_Controller.traceEntries[i] as BTHBTraceEntry;
            if (entry.LineNumber + 1 == lineNumber)
            {
              e.Style.HorizontalAlignment = GridHorizontalAlignment.Center;
              e.Style.VerticalAlignment = GridVerticalAlignment.Middle;
              
              // A second row fills only columns 15, 14 and 7 from the entry's second-line data;
              // the other columns are merged or left blank by the covered ranges set for the first
              // row.
              if (e.ColIndex == 15)
              {
                  ulong lineAddress = entry.SecondLineAddress;
                  e.Style.Text = lineAddress.ToString("X16");
              }
              else if (e.ColIndex == 14)
              {
                  string lineTag = entry.SecondLineSelector.ToString("X4");
                  e.Style.Text = lineTag;
              }
              else if (e.ColIndex == 7)
              {
                  // The low bit of EntryHigh[11] is written as one decimal digit ahead of
                  // EntryHigh[10] in two hex digits; for example, 0x01 and 0x2F give "12F".
                  string second = (entry.EntryHigh[11] & 0x01).ToString() + entry.EntryHigh[10].ToString("X2");
                  e.Style.Text = second;
              }
              // The second row takes the background of column 1 in the first row, so a two-row
              // entry is shaded as one unit in every color mode.
              e.Style.BackColor = hdtGridControl1[e.RowIndex - 1, 1].BackColor;
              return;
            }
          } 
        }
        // Tags 3, 4, 6 and 11 span two grid rows. Offset, TSC, tag and comment are merged
        // vertically across both rows, and the second row's middle columns are merged into blocks
        // that depend on the tag.
        if(entry.Tag == 3 || entry.Tag == 4 || entry.Tag == 6 || entry.Tag == 11)
        {
          // These ranges are added from inside the cell query, so they are added each time a cell
          // of this row is queried.
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 1, e.RowIndex+1, 1));
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 2, e.RowIndex+1, 2));
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 3, e.RowIndex+1, 3));
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 16, e.RowIndex+1, 16));
          if(entry.Tag == 6 || entry.Tag ==11)
          {
            hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex+1, 4, e.RowIndex+1, 13));
          }
          else if(entry.Tag == 3 || entry.Tag == 4)
          {
            hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex+1, 4, e.RowIndex+1, 6));
            hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex+1, 7, e.RowIndex+1, 13));
          }
        }
        // Tags 0xC–0xF show no field columns; columns 4–15 are merged into one cell.
        if(entry.Tag > 11)
        {
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 4, e.RowIndex, 15));
        }
        // Tag 10 merges columns 4–14, leaving column 15 to show the value built from EntryLow
        // bytes 0–7.
        if(entry.Tag == 10)
        {
          hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(e.RowIndex, 4, e.RowIndex, 14));
        }
        e.Style.HorizontalAlignment = GridHorizontalAlignment.Center;
        e.Style.VerticalAlignment = GridVerticalAlignment.Middle;
        if (m_ColorSetting == COLOR_SETTING.FULL)
        {
          // Tag is used directly as an index, so it must lie in 0–15 for the 16-entry array.
          e.Style.BackColor = m_TraceColorArray[entry.Tag];
        }
        else if (m_ColorSetting == COLOR_SETTING.GRAY)
        {
          // Shading follows the entry's position in the displayed list, not the grid row, so
          // banding is recomputed after filtering. OFF mode skips both branches and keeps the
          // default background.
          if(m_Controller.traceEntries.IndexOf(entry) % 2 == 1)
          {
            e.Style.BackColor = Color.LightGray;
          }
        }

        if (e.ColIndex == 1)
        {
          // Offset column. "from Requested Start Address" shows offsets relative to the first
          // displayed entry; the base mode shows OffsetFromBase less m_BufferBaseOffset.
          if(miFromStart.Checked)
          {
            // An entry whose offset is below the first entry's would give a negative ulong
            // difference, so LineNumber times the fixed entry size is shown instead.
            if(entry.OffsetFromBase < (m_Controller.traceEntries[0] as BTHBTraceEntry).OffsetFromBase)
            {
              e.Style.Text = (entry.LineNumber * BTHBTraceEntry.NUM_BYTES_PER_ENTRY).ToString("X16");
              return;
            }
            else
            {
              // Example: first entry at 0x300 and this entry at 0x318 display as 0000000000000018.
              e.Style.Text = ((entry.OffsetFromBase - (m_Controller.traceEntries[0] as BTHBTraceEntry).OffsetFromBase)).ToString("X16");
              return;
            }
          }
          else
          {
            e.Style.Text = ((entry.OffsetFromBase - m_BufferBaseOffset)).ToString("X16");
          }
        }
        else if (e.ColIndex == 2)
        {
          e.Style.Text = entry.TimeStamp.ToString("X16");
          return;
          
        }
        else if (e.ColIndex == 3)
        {
          e.Style.Text = entry.Tag.ToString("X");
          return;
        }
        else if (e.ColIndex == 16)
        {
          e.Style.Text = entry.Comment;
        }
        else if (e.ColIndex == 15 )
        {
          if (entry.Tag <= 0x0B)
          {
            ulong uiLogicalAddr = 0;
            // Bytes 0–7 of EntryLow are combined little-endian; EntryLow[0] = 0x10 and EntryLow[1]
            // = 0x20 with the rest zero gives 0000000000002010.
            uiLogicalAddr = entry.EntryLow[0] + 
  (((ulong)entry.EntryLow[1]) << 8) + 
  (((ulong)entry.EntryLow[2]) << 16) + 
  (((ulong)entry.EntryLow[3]) << 24) + 
  (((ulong)entry.EntryLow[4]) << 32) + 
  (((ulong)entry.EntryLow[5]) << 40) + 
  (((ulong)entry.EntryLow[6]) << 48) + 
  (((ulong)entry.EntryLow[7]) << 56);
            e.Style.Text = uiLogicalAddr.ToString("X16");
          }
        }
        else if (e.ColIndex == 14 )
        {
          if (entry.Tag <= 0x0B)
          {
            String tag;
            // Tags 1 and 9 leave the Selector column blank; other tags show EntryLow[9] as the
            // high byte and EntryLow[8] as the low byte, e.g. 0x00 and 0x08 give "0008".
            if(entry.Tag == 1 || entry.Tag == 9)
            {
              tag = "";
            }
            else
            {
              tag = entry.EntryLow[9].ToString("X2") + entry.EntryLow[8].ToString("X2");
            }
            e.Style.Text = tag;
          }
        }
        else if (e.ColIndex == 13 )
        {
          // Column 13 ("Not Used") holds text only for tag 8 entries.
          if (entry.Tag == 0x08)
          {
            e.Style.Text = entry.FirstLineNotUsedField.ToString("X");
          }
        }
        else if (e.ColIndex == 12)
        {
          if (entry.Tag <= 0x0B)
          {
            // Columns 4–12 each test one bit of EntryLow[10] or EntryLow[11] and normalize it to 0
            // or 1, in the order set by the header labels. A yellow background marks the entry's
            // matching flag and overrides the color mode for that cell.
            int nREX = (entry.EntryLow[10] & 0x8);
            if ( nREX > 0 )
            {
              nREX = 1;
            }
            e.Style.Text = nREX.ToString();
            if(entry.flagREX)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 11)
        {
          if (entry.Tag <= 0x0B)
          {
            // Bit 0x10 of EntryLow[10]; the LMA header sits in column 11.
            int nLMA = (entry.EntryLow[10] & 0x10);
            if ( nLMA > 0 )
            {
              nLMA = 1;
            }
            e.Style.Text = nLMA.ToString();
            if(entry.flagLMA)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 10)
        {
          if (entry.Tag <= 0x0B)
          {
            // Bit 0x20 of EntryLow[10] for the L column.
            int nL = (entry.EntryLow[10] & 0x20);
            if ( nL > 0 )
            {
              nL = 1;
            }
            e.Style.Text = nL.ToString();
            if(entry.flagL)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 9)
        {
          if (entry.Tag <= 0x0B)
          {
            // Bit 0x40 of EntryLow[10] for the SU column.
            int nSU = (entry.EntryLow[10] & 0x40);
            if ( nSU > 0 )
            {
              nSU = 1;
            }
            e.Style.Text = nSU.ToString();
            if(entry.flagSU)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 8)
        {
          if (entry.Tag <= 0x0B)
          {
            // Bit 0x80 of EntryLow[10] for the SM column.
            int nSM = (entry.EntryLow[10] & 0x80);
            if ( nSM > 0 )
            {
              nSM = 1;
            }
            e.Style.Text = nSM.ToString();
            if(entry.flagSM)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 7)
        {
          if (entry.Tag <= 0x0B)
          {
            // From here the bits come from EntryLow[11]: 0x01 for VM, then 0x02, 0x04 and 0x08 for
            // D, PE and PG.
            int nVM = (entry.EntryLow[11] & 0x01);
            if ( nVM > 0 )
            {
              nVM = 1;
            }
            e.Style.Text = nVM.ToString();
            if(entry.flagVM)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 6)
        {
          if (entry.Tag <= 0x0B)
          {
            int nD = (entry.EntryLow[11] & 0x02);
            if ( nD > 0 )
            {
              nD = 1;
            }
            e.Style.Text = nD.ToString();
            if(entry.flagD)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 5)
        {
          if (entry.Tag <= 0x0B)
          {
            int nPE = (entry.EntryLow[11] & 0x04);
            if ( nPE > 0 )
            {
              nPE = 1;
            }
            e.Style.Text = nPE.ToString();
            if(entry.flagPE)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
        else if (e.ColIndex == 4)
        {
          // Tag 10 is excluded here, so the merged cell covering columns 4–14 for that tag stays
          // blank.
          if (entry.Tag <= 0x0B && entry.Tag != 10)
          {
            int nPG = (entry.EntryLow[11] & 0x08);
            if ( nPG > 0 )
            {
              nPG = 1;
            }
            e.Style.Text = nPG.ToString();
            if(entry.flagPG)
            {
              e.Style.BackColor = Color.Yellow;
            }
          }
        }
      }
    }
    #endregion

    private void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
    {
      SPBMemDisasmObj rMemDisasmObj = new SPBMemDisasmObj();

      // The address control reads the trace for the node and core set by SetCore and returns the
      // parsed entries, or null/empty with ErrorMsg set.
      m_Controller.dumpedTraceEntries = bthbTraceAddressControl1.CreateTraceEntries();

      if (m_Controller.dumpedTraceEntries != null && m_Controller.dumpedTraceEntries.Count > 0)
      {
        // A new read resets the displayed set to the full set, which is why Remove Filter is
        // disabled below.
        m_Controller.traceEntries = m_Controller.dumpedTraceEntries;

        hdtGridControl1.RowCount = 3;

        if (m_Controller.traceEntries.Count > 0)
        {
          hdtGridControl1.RowCount = 2 + (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).LineNumber;
          if((m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x03 || 
             (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x04 || 
             (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x06 || 
             (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x0B) 
          {
            hdtGridControl1.RowCount += 1;
          }
        }

        buRemoveFilter.Enabled = false;
        // The Offset submenu stays disabled until the first read that returns entries.
        miOffset.Enabled = true;

        // Linear and physical stop-address modes end here. Other modes compare the control's stop
        // address with one computed from the register value and the last entry.
        if (bthbTraceAddressControl1.StopAddressType != TRACE_ADDRESS_TYPE.STOPADDRESS_TYPE_LINEAR
          && bthbTraceAddressControl1.StopAddressType != TRACE_ADDRESS_TYPE.STOPADDRESS_TYPE_PHYSICAL)
        {
          Register regWriteCnt = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("300C0011007");
          regWriteCnt.ReadTarget();

          // Register value plus the last entry's offset plus its size (24 bytes when it has a high
          // part, else 12). For example, 0x1000 + 0x2F4 + 12 = 0x1300.
          ulong stopAddress = regWriteCnt.Value + (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).OffsetFromBase;
          if ((m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).EntryHigh != null )
          {
            stopAddress += 24;
          }
          else
          {
            stopAddress += 12;
          }

          if (bthbTraceAddressControl1.StopAddress != stopAddress)
          {
            // A mismatch switches the control to user-defined mode before its address fields are
            // refreshed from the new entries.
            bthbTraceAddressControl1.StopAddressType = TRACE_ADDRESS_TYPE.USER_DEFINED;
          }
          bthbTraceAddressControl1.UpdateAddressFields(m_Controller.dumpedTraceEntries);
          return;
        }
      }
      else
      {
        // Null or empty results show the control's error text; the grid and the previous entry
        // lists stay unchanged.
        MessageBox.Show(bthbTraceAddressControl1.ErrorMsg);
      }
    }

    private void buApplyFilter_Click(object sender, System.EventArgs e)
    {
      // Filters need a completed read; without one the click does nothing.
      if (m_Controller.dumpedTraceEntries == null)
      {
        return;
      }

      ArrayList arrayListMasks = new ArrayList();

      int count = 0;
      // The last list item ("Trace Suspend Only") is skipped here and passed as a separate flag.
      // Each other selected index is the tag value it filters on, 0–15.
      for( int i = 0; i < listBox1.Items.Count - 1; i++ )
      {
        if(listBox1.GetSelected(i) == true)
        {
          count++;
          arrayListMasks.Add(i);
        }
      }

      if( count > 0 || listBox1.GetSelected( listBox1.Items.Count-1 ) == true )
      {
        // Tag filtering always starts from the full dumped set, so applying a new filter replaces
        // the previous one instead of narrowing it.
        m_Controller.traceEntries = m_Controller.FilterTraceEntries( m_Controller.dumpedTraceEntries, arrayListMasks, listBox1.GetSelected( listBox1.Items.Count-1 ) ); 
      }
      else
      {
        // With nothing selected, the full set is shown, and the selector filter below can still
        // narrow it.
        m_Controller.traceEntries = m_Controller.dumpedTraceEntries;
      }

      if( gridSelectorFilter[2,1].Text.Length > 0)
      {
        string sSelStr = gridSelectorFilter[2,1].Text;
        // Spaces are stripped before parsing, so "00 08" is read as 0x0008.
        sSelStr = sSelStr.Replace(" ", "");
        try 
        {
          // Int32.Parse with AllowHexSpecifier throws on non-hex text or on text emptied by
          // stripping spaces; the catch then clears the cell and keeps the tag-filtered list.
          Int32.Parse(sSelStr, System.Globalization.NumberStyles.AllowHexSpecifier);  // ensure text input only hex format
          uint devId = System.Convert.ToUInt32( sSelStr, 16);
          // The selector filter runs on the already tag-filtered list, so both filters combine.
          m_Controller.traceEntries = m_Controller.FilterTraceEntriesSelector( m_Controller.traceEntries, devId );
        }
        catch
        {
          gridSelectorFilter[2,1].Text = "";    // remove input selector with wrong format
        }
      }
                
      // Row count is recomputed as in the Read handler; an empty result leaves only the three
      // header rows.
      hdtGridControl1.RowCount = 3;

      if (m_Controller.traceEntries.Count > 0)
      {
        hdtGridControl1.RowCount = 2 + (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).LineNumber;
        if((m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x03 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x04 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x06 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x0B ) 
        {
          hdtGridControl1.RowCount += 1;
        }
      }
      hdtGridControl1.Refresh();
      // Enabled even when no filter criteria were given, since the displayed set was still
      // rebuilt.
      buRemoveFilter.Enabled = true;

    }

    private void buRemoveFilter_Click(object sender, System.EventArgs e)
    {
      // Restores the full set from the last read and recomputes the row count as in the Read
      // handler.
      m_Controller.traceEntries = m_Controller.dumpedTraceEntries;
      hdtGridControl1.RowCount = 3;
      if (m_Controller.traceEntries.Count > 0)
      {
        hdtGridControl1.RowCount = 2 + (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).LineNumber;
        if((m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x03 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x04 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x06 || 
          (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x0B ) 
        {
          hdtGridControl1.RowCount += 1;
        }
      }
      hdtGridControl1.Refresh(); 
      buRemoveFilter.Enabled = false;
    }

    /// <summary>
    /// The three color-mode handlers keep exactly one of the three items checked, set
    /// m_ColorSetting, and repaint, because the background is chosen per cell query.
    /// </summary>
    private void miColorOff_Click(object sender, System.EventArgs e)
    {
      miColorGray.Checked = false;
      miColorFull.Checked = false;
      miColorOff.Checked = true;
      m_ColorSetting = COLOR_SETTING.OFF;
      hdtGridControl1.Refresh();
    }

    private void miColorGray_Click(object sender, System.EventArgs e)
    {
      miColorGray.Checked = true;
      miColorFull.Checked = false;
      miColorOff.Checked = false;
      m_ColorSetting = COLOR_SETTING.GRAY;
      hdtGridControl1.Refresh();
    }

    private void miColorFull_Click(object sender, System.EventArgs e)
    {
      miColorGray.Checked = false;
      miColorFull.Checked = true;
      miColorOff.Checked = false;
      m_ColorSetting = COLOR_SETTING.FULL;

      // The colors are reloaded from the property page each time Full Color is chosen, so colors
      // set through Custom Colors are replaced by the stored property values.
      m_TraceColorArray[ 0] = PropertyPage.GetColor( "BTHB Data Viewer", "Trace Start" );
      m_TraceColorArray[ 1] = PropertyPage.GetColor( "BTHB Data Viewer", "Conditional Branch Bitmap" );
      m_TraceColorArray[ 2] = PropertyPage.GetColor( "BTHB Data Viewer", "JMP, CALL, RET, SYSCALL, or SYSRET" );
      m_TraceColorArray[ 3] = PropertyPage.GetColor( "BTHB Data Viewer", "Instruction Breakpoint, Exceptions" );
      m_TraceColorArray[ 4] = PropertyPage.GetColor( "BTHB Data Viewer", "INTR, NMI, INT, INTO, BOUND, or INT3" );
      m_TraceColorArray[ 5] = PropertyPage.GetColor( "BTHB Data Viewer", "IRET" );
      m_TraceColorArray[ 6] = PropertyPage.GetColor( "BTHB Data Viewer", "System Management Interrupt" );
      m_TraceColorArray[ 7] = PropertyPage.GetColor( "BTHB Data Viewer", "RSM" );
      m_TraceColorArray[ 8] = PropertyPage.GetColor( "BTHB Data Viewer", "Register Load" );
      m_TraceColorArray[ 9] = PropertyPage.GetColor( "BTHB Data Viewer", "User Supplied Trace Message" );
      m_TraceColorArray[10] = PropertyPage.GetColor( "BTHB Data Viewer", "Time Stamp Counter (63:00)" );
      m_TraceColorArray[11] = PropertyPage.GetColor( "BTHB Data Viewer", "Data Breakpoints" );
      m_TraceColorArray[12] = PropertyPage.GetColor( "BTHB Data Viewer", "Reserved" );
      m_TraceColorArray[13] = PropertyPage.GetColor( "BTHB Data Viewer", "Reserved" );
      m_TraceColorArray[14] = PropertyPage.GetColor( "BTHB Data Viewer", "Reserved" );
      m_TraceColorArray[15] = PropertyPage.GetColor( "BTHB Data Viewer", "Reserved" );

      hdtGridControl1.Refresh();
    }

    private void miCopy_Click(object sender, System.EventArgs e)
    {
      // Copies the current grid selection through the grid's clipboard support.
      hdtGridControl1.CutPaste.Copy();
    }

    private void miCustomColors_Click(object sender, System.EventArgs e)
    {
      // The array is passed by ref so the dialog can change or replace the form's colors; the grid
      // is repainted only when the dialog returns OK.
      ColorSettings frmClrSettings = new ColorSettings();
      frmClrSettings.Init(ref m_TraceColorArray);

      if (frmClrSettings.ShowDialog() == DialogResult.OK)
      {
        hdtGridControl1.Refresh(); 
      }

    }

    #region IHDTFeatureController Members
    public HDTFeatureController HDTFeatureController 
    {
      get
      {
        return hdtFeatureController1;
      }
    }
    #endregion

    #region IHDTSaveable Members
    public bool SaveEnabled()
    {
      // Plain Save is not offered; only Save As is, through SaveAsEnabled.
      return false;
    }

    public void SaveFormAs()
    {
      SaveFileDialog saveDialog = new SaveFileDialog();

      // FilterIndex is 1-based: 1 selects the binary .bthbte format and 2 the text table.
      saveDialog.Filter = "BTHB Data Viewer file (*.bthbte)|*.bthbte|Text File (*.txt)|*.txt";
      if (saveDialog.ShowDialog() == DialogResult.OK)
      {
        try
        {
          if(saveDialog.FilterIndex == 2)
          {
            FileStream fs = new FileStream(saveDialog.FileName, FileMode.Create, FileAccess.Write);
            StreamWriter swriter = new StreamWriter(fs);

            // Writes every row from the headers on and every column, including a hidden TSC
            // column, with each cell text padded to 20 characters.
            for (int rind = 1; rind <= hdtGridControl1.RowCount; rind ++)
            {
              StringBuilder sb = new StringBuilder(1024);
              for( int cind = 1; cind <= hdtGridControl1.ColCount; cind ++)
              {
                sb.Append( hdtGridControl1[rind, cind].Text.PadRight(20) );
              }
              swriter.WriteLine( sb.ToString() );
            }
            swriter.Flush();
            swriter.Close();
          }
          else if (saveDialog.FilterIndex == 1)
          {
            FileStream fs = new FileStream(saveDialog.FileName, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            // FormData builds a new TraceEntryFormData snapshot holding the colors and controller
            // data.
            bf.Serialize(fs, FormData);
            fs.Close();
          }
        }
        catch (IOException ioEx)
        {
          MessageBox.Show(ioEx.Message, "Save Error");
        }

      }
    }
    #endregion

    #region IHDTSaveable Members
    public bool SaveAsEnabled()
    {
      // Save As is possible only after a read that returned entries, whether or not a filter is
      // active.
      if (m_Controller.dumpedTraceEntries != null && m_Controller.dumpedTraceEntries.Count > 0)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    #endregion

    public void SaveForm()
    {
    }

    public void LoadFormData() 
    {
      // The file name passed here is the default offered by the load dialog. A canceled or
      // non-matching load yields null, which the FormData setter ignores.
      FormUtilities fu = new FormUtilities("traceEntry.bthbte");
      Object o = fu.LoadDataFile("BTHB Data Viewer file (*.bthbte)|*.bthbte");
      FormData = o as FormDataObject;
    }

    /// <summary>
    /// Serializable snapshot of the form: the per-tag colors plus the base FormDataObject state,
    /// which includes ControllerData.
    /// </summary>
    [Serializable]
    public class TraceEntryFormData : FormDataObject
    {
      public System.Drawing.Color[] m_colorArray;

      /// <summary>
      /// Copies the form's color array reference and its controller data at construction time.
      /// </summary>
      public TraceEntryFormData(System.Windows.Forms.Form f) : base((f as TraceEntryFrm).featureName, f.Name)
      {
        m_colorArray = (f as TraceEntryFrm).m_TraceColorArray;
        ControllerData = (LANLETRA.HDT.HDTLib.ControllerData)(f as TraceEntryFrm).m_Controller.ControllerData;
      }

      /// <summary>
      /// Deserialization constructor; the "m_colorArray" key must match the one written in
      /// GetObjectData.
      /// </summary>
      public TraceEntryFormData(SerializationInfo info, StreamingContext context) :
        base(info, context)
      {
        m_colorArray = (Color[])info.GetValue("m_colorArray", typeof( System.Drawing.Color[]));
      }

      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
        // Adds the colors and then the base data, so base fields are serialized together with the
        // colors.
        info.AddValue("m_colorArray", m_colorArray);
        base.GetObjectData(info, context);
      }
    }

    #region IHDTForm Members

    public FormDataObject FormData
    {
      get
      {
        // Each read of the getter builds a new snapshot from the current form state.
        TraceEntryFrm.TraceEntryFormData formData = new TraceEntryFormData(this);
        return formData;
      }
      set
      {
        // Values of any other FormDataObject type are ignored without changing the form.
        if(value != null && value is TraceEntryFormData)
        {
          TraceEntryFormData formData = (value as TraceEntryFormData);
          m_TraceColorArray = formData.m_colorArray;
          // Row count below is computed from m_Controller.traceEntries after this assignment, so
          // the grid sizes itself to the loaded entries.
          m_Controller.ControllerData = formData.ControllerData as TraceEntryControllerData;

          hdtGridControl1.RowCount = 3;
          if (m_Controller.traceEntries.Count > 0)
          {
            hdtGridControl1.RowCount = 2 + (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).LineNumber;
            if((m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x03 || 
              (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x04 || 
              (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x06 || 
              (m_Controller.traceEntries[m_Controller.traceEntries.Count - 1] as BTHBTraceEntry).Tag == 0x0B ) 
            {
              hdtGridControl1.RowCount += 1;
            }
          }
          // Loaded data is shown unfiltered, so the remove button starts disabled.
          buRemoveFilter.Enabled = false;


        }
      }
    }
    #endregion

    #region IHDTPrintable Members

    public System.Drawing.Printing.PrintDocument GetPrintDocument()
    {
      // Prints the trace grid; the size handlers below hide its row and column headers during
      // printing.
      GridPrintDocument pd = new GridPrintDocument(hdtGridControl1, true);
      return pd;
    }
    #endregion

    private void hdtGridControl1_QueryColWidth(object sender, Syncfusion.Windows.Forms.Grid.GridRowColSizeEventArgs e)
    {
      // Index 0 is the header column; setting Handled makes the grid use the zero width.
      if (hdtGridControl1.PrintingMode && e.Index == 0)
      {
        e.Size = 0;
        e.Handled = true;
      }
    }

    private void hdtGridControl1_QueryRowHeight(object sender, Syncfusion.Windows.Forms.Grid.GridRowColSizeEventArgs e)
    {
      // Same rule for the header row: zero height only while printing.
      if (hdtGridControl1.PrintingMode && e.Index == 0)
      {
        e.Size = 0;
        e.Handled = true;
      }
    }

    private void miSaveAs_Click(object sender, System.EventArgs e)
    {
      SaveFormAs();
    }

    private void cmPopUp_Popup(object sender, System.EventArgs e)
    {
      // Save As is enabled on each menu opening only if a read returned entries.
      if (m_Controller.dumpedTraceEntries != null && m_Controller.dumpedTraceEntries.Count > 0)
      {
        miSaveAs.Enabled = true;
      }
      else
      {
        miSaveAs.Enabled = false;
      }
    }

    private void miLoad_Click(object sender, System.EventArgs e)
    {
      LoadFormData();
    }

    private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
    {
      // Retargets the address control so the next read uses the newly selected node and core.
      bthbTraceAddressControl1.SetCore(e.currentNode, e.currentCore);
    }

    private void miShowTSC_Click(object sender, System.EventArgs e)
    {
      //Show/Hide TSC Column
      if(!miShowTSC.Checked)
      {
        miShowTSC.Checked = true;
        hdtGridControl1.HideCols[2] = false;
      }
      else
      {
        miShowTSC.Checked = false;
        hdtGridControl1.HideCols[2] = true;
      }

    }

    private void mifromBase_Click(object sender, System.EventArgs e)
    {
      mifromBase.Checked = true;
      miFromStart.Checked = false;
      // Resetting to zero makes column 1 show each entry's raw OffsetFromBase.
      m_BufferBaseOffset = 0;
      hdtGridControl1.Refresh();
    }

    private void miFromStart_Click(object sender, System.EventArgs e)
    {
      mifromBase.Checked = false;
      miFromStart.Checked = true;
      // Only the check state changes; column 1 reads miFromStart.Checked on each query and shows
      // offsets relative to the first displayed entry.
      hdtGridControl1.Refresh();
    }

    private void menuItem6_Click(object sender, System.EventArgs e)
    {
      BTHBAddressSearch frmBTHBSrch = new BTHBAddressSearch();
      // The search dialog receives this form and is shown modally.
      frmBTHBSrch.Init(this);
      frmBTHBSrch.ShowDialog();
    }

    /// <summary>
    /// Binary search on the half-open range [start, end) of traceEntries, which must be sorted by
    /// ascending LineNumber. Null means an empty range, a line outside the range's bounds, or no
    /// entry starting on that line. A one-element range either matches exactly or fails the bound
    /// checks, so the recursion ends.
    /// </summary>
    private BTHBTraceEntry GetTraceEntryForLineNumber(int start, int end, int lineNumber)
    {
      BTHBTraceEntry entry;
      if (start == end)
      {
        return null;
      }
      if ((end - start) == 1 && (m_Controller.traceEntries[end - 1] as BTHBTraceEntry).LineNumber - (m_Controller.traceEntries[start] as BTHBTraceEntry).LineNumber > 1)
      {
        return null;
      }
      if (lineNumber > (m_Controller.traceEntries[end - 1] as BTHBTraceEntry).LineNumber)
      {
        return null;
      }
      if (lineNumber < (m_Controller.traceEntries[start] as BTHBTraceEntry).LineNumber)
      {
        return null;
      }
      int mid = (end + start)/2;
      entry = m_Controller.traceEntries[mid] as BTHBTraceEntry;
      if (entry.LineNumber == lineNumber)
      {
        return entry;
      }
      else if (entry.LineNumber < lineNumber)
      {
        return GetTraceEntryForLineNumber(mid, end, lineNumber);
      }
      else if (entry.LineNumber > lineNumber)
      {
        return GetTraceEntryForLineNumber(start, mid, lineNumber);
      }
      return null;
    }

    protected override bool ProcessDialogChar( char charCode ) 
    {
      // Access-key characters are offered to ProcessMnemonic first and are consumed when a control
      // takes them; other characters go to the default handling.
      if ( ProcessMnemonic( charCode ) )
      {
        return true;
      }
      return base.ProcessDialogChar( charCode );
    }
  }
}
