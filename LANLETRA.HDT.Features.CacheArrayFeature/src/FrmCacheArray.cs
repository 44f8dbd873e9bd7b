using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.CacheArrays;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions.HDTProperties;
 
namespace LANLETRA.HDT.Features.CacheArrayFeature
{
	public abstract class FrmCacheArray : System.Windows.Forms.Form, IHDTForm, ISaveToText, IHDTFeatureController, IHDTSaveable
	{
    private System.Windows.Forms.Label lbStartIndex;
    private System.Windows.Forms.Label lbIndexCount;
    protected Syncfusion.Windows.Forms.Grid.GridControl gcWay;
    protected LANLETRA.HDT.HDTLib.HDTGridControl gcCacheArray;
    private System.Windows.Forms.ContextMenu cmCacheArray;
    private System.Windows.Forms.MenuItem miLoad;
    private System.Windows.Forms.MenuItem miSaveAs;
    private HDTFeatureController nodeCoreController;
    private System.Windows.Forms.Panel paCacheArray;
    private LANLETRA.HDT.HDTLib.HDTGridControl gcStartIndex;
    private LANLETRA.HDT.HDTLib.HDTGridControl gcIndexCount;

    // Allow the grid control to view up to 75 rows at a time
    private const int BufferDisplaySize = 75;

    // Controller for the cache arrays
    CacheArrayController m_controller;

    // Node and Core that is currently being viewed
    int m_currentNode;
    int m_currentCore;

    // The name of this feature
    private string m_featureName;

    // The cache data
    private int[][] m_startIndex;
    private int[][] m_indexes;
    private ArrayList[][] m_selectedWays;

    // The format line for saving in text file
    private string m_formatLine;

    // The delegate that handles backend population of the grid
    protected HDTGridControl.HDTGridBufferDelegate m_gridBufferDelegate;

    // Number of columns that are frozen
    private int m_fixedColumns;

    // Indicates whether or not all fields are shown or just data fields
    bool m_showAllFields;

    // Number of rows per index
    int m_bankRows;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;



		public FrmCacheArray(string featureName, CacheArrayController c, bool showAllFields)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

      m_showAllFields = showAllFields;
      m_featureName = featureName;
      m_controller = c;
      m_controller.UseSPB = true;

      InitializeForm();

      for( int i = 0; i <= gcCacheArray.ColCount; i++ )
        gcCacheArray.ColWidths.ResizeToFit( GridRangeInfo.Cell( 1, i ), GridResizeToFitOptions.IncludeHeaders );

      nodeCoreController.InitializeNodeCore( Platform.Current.CoresPerNode );
      nodeCoreController.SetNodeCore( PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));
    }

    /// <summary>
    /// Set appropriate variables depending on all fields or data field mode
    /// </summary>
    private void InitializeForm()
    {
      m_bankRows = m_controller.MaxBank;

      if( m_showAllFields )
        InitializeAllFields();
      else
        InitializeDataFields();

      // Initialize row count
      gcCacheArray.RowCount = 0;

      // Initialize the cache variables
      m_startIndex = new int[m_controller.CoresPerNode.Length][];
      m_indexes = new int[m_controller.CoresPerNode.Length][];
      m_selectedWays = new ArrayList[m_controller.CoresPerNode.Length][];

      for( int i = 0; i < m_controller.CoresPerNode.Length; i++ )
      {
        m_startIndex[i] = new int[m_controller.CoresPerNode[i]];
        m_indexes[i] = new int[m_controller.CoresPerNode[i]];
        m_selectedWays[i] = new ArrayList[m_controller.CoresPerNode[i]];

        for( int j = 0; j < m_controller.CoresPerNode[i]; j++ )
        {
          m_startIndex[i][j] = 0;
          m_indexes[i][j] = 0;
          m_selectedWays[i][j] = new ArrayList();
        }
      }

      // Create mask for start index and index count
      string mask = "";
      string indexMax = m_controller.MaxIndex.ToString("X");
      for( int i = 0; i < indexMax.Length; i++ )
        mask += "H";

      gcStartIndex[1,1].CellType = "HDTViewCell";
      gcStartIndex[1,1].MaskEdit.Mask = mask;
      gcStartIndex[1,1].Text = "0";

      gcIndexCount[1,1].CellType = "HDTViewCell";
      gcIndexCount[1,1].MaskEdit.Mask = mask;
      gcIndexCount[1,1].Text = indexMax;

      // Initially hide index range selectors if cache has only 1 index
      if( m_controller.MaxIndex == 1 )
      {
        lbStartIndex.Visible = false;
        gcStartIndex.Visible = false;
        lbIndexCount.Visible = false;
        gcIndexCount.Visible = false;
      }
      // If maxIndex is 0, we don't know what the start index or index count should be yet, so set an event to populate
      // the information once we know it
      else if( m_controller.MaxIndex == 0 )
      {
        JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate( OnDBReadyAssertedAll );
      }

      // Initialize way control
      gcWay.ColCount = m_controller.MaxWay;

      // Hide way control if there is only 1 way
      if( m_controller.MaxWay == 1 )
        gcWay.Visible = false;

      gcWay[0,0].HorizontalAlignment = GridHorizontalAlignment.Center;
      gcWay[1,0].CellType = "PushButton";
      gcWay[1,0].Font.Bold = false;
      gcWay[1,0].Description = "Clear All";

      for( int i = 0; i < gcWay.ColCount; i++ )
      {
        gcWay[0,i+1].Text = i.ToString();
        gcWay[0,i+1].Font.Facename = "courier new";
        gcWay[0,i+1].Font.Bold = false;
        gcWay[0,i+1].Font.Size = 9;
        gcWay[1,i+1].Text = "1";
      }
    }

    /// <summary>
    /// This function prepares the grid to display data fields only
    /// </summary>    
    private void InitializeDataFields()
    {
      m_bankRows = 1;
      
      // Calculate number of bytes per way/index (8 = number of bytes in one cell)
      int bytes = Controller.DataSize/8;

      // Set column count
      gcCacheArray.ColCount = 2 + 64 / bytes;  

      // Set up fixed columns
      gcCacheArray[0, 1].Text = "WAY";
      gcCacheArray[0, 1].Font.Facename = "courier new";
      gcCacheArray[0, 1].Font.Bold = false;
      gcCacheArray[0, 1].Font.Size = 9;

      gcCacheArray[0, 2].Text = "Index";
      gcCacheArray[0, 2].Font.Facename = "courier new";
      gcCacheArray[0, 2].Font.Bold = false;
      gcCacheArray[0, 2].Font.Size = 9;

      // Set header text
      int col = 3;
      int nibbleCount = 63; 
      while( nibbleCount > 0 )
      {
        gcCacheArray[0, col].Text = "Bytes " + nibbleCount + ":" + (nibbleCount - bytes + 1);      
        gcCacheArray[0, col].Font.Facename = "courier new";
        gcCacheArray[0, col].Font.Bold = false;
        gcCacheArray[0, col].Font.Size = 9;
        col++;
        nibbleCount -= bytes;
      }

      // Register the grid buffer delegate
      m_gridBufferDelegate = new HDTGridControl.HDTGridBufferDelegate( GetGridBufDataFields );

      // Freeze the scrolling on the left two columns
      gcCacheArray.Cols.FreezeRange(0,1);
    }

    /// <summary>
    /// This function prepares the grid to show all metadata fields
    /// </summary>
    private void InitializeAllFields()
    {
      m_fixedColumns = 0;

      // The fixed columns are the shown metadata fields - this is not all fields, because if
      // only one way and/or one bank are allowed, then that metadata field is not needed
      if( Controller.MaxIndex > 1 )
        m_fixedColumns++;       // Index column

      if( Controller.MaxWay > 1 )
        m_fixedColumns++;       // Way column

      if( Controller.MaxBank > 1 )
        m_fixedColumns++;       // Bank column

      gcCacheArray.ColCount = Controller.Fields.Length;

      // Set up column headers
      for( int i = 1; i <= gcCacheArray.ColCount; i++ )
      {
        gcCacheArray[0, i].Text = Controller.Fields[i-1].Name;
        gcCacheArray[0, i].CellTipText = Controller.Fields[i-1].Description;
        gcCacheArray[0, i].Font.Facename = "courier new";
        gcCacheArray[0, i].Font.Bold = false;
        gcCacheArray[0, i].Font.Size = 9;
      }

      // Freeze left-most fixed columns
      if( m_fixedColumns > 0 )
        gcCacheArray.Cols.FreezeRange(0, m_fixedColumns - 1);

      // Register the grid buffer delegate
      m_gridBufferDelegate = new HDTGridControl.HDTGridBufferDelegate( GetGridBufAllFields );
    }

		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmCacheArray));
      Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle headerFormat = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle columnHeaderFormat = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle rowHeaderFormat = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle standard = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo2 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
      Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo3 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
      Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo4 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
      this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
      this.lbStartIndex = new System.Windows.Forms.Label();
      this.lbIndexCount = new System.Windows.Forms.Label();
      this.gcCacheArray = new LANLETRA.HDT.HDTLib.HDTGridControl();
      this.cmCacheArray = new System.Windows.Forms.ContextMenu();
      this.miLoad = new System.Windows.Forms.MenuItem();
      this.miSaveAs = new System.Windows.Forms.MenuItem();
      this.gcWay = new Syncfusion.Windows.Forms.Grid.GridControl();
      this.paCacheArray = new System.Windows.Forms.Panel();
      this.gcIndexCount = new LANLETRA.HDT.HDTLib.HDTGridControl();
      this.gcStartIndex = new LANLETRA.HDT.HDTLib.HDTGridControl();
      ((System.ComponentModel.ISupportInitialize)(this.gcCacheArray)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gcWay)).BeginInit();
      this.paCacheArray.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gcIndexCount)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gcStartIndex)).BeginInit();
      this.SuspendLayout();
      // 
      // nodeCoreController
      // 
      this.nodeCoreController.ButtonsEnabled = true;
      this.nodeCoreController.ButtonsVisible = true;
      this.nodeCoreController.CoresVisible = true;
      this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.nodeCoreController.Location = new System.Drawing.Point(0, 309);
      this.nodeCoreController.Name = "nodeCoreController";
      this.nodeCoreController.NodeCoreEnabled = true;
      this.nodeCoreController.NodesVisible = true;
      this.nodeCoreController.RefreshEnabled = true;
      this.nodeCoreController.ShowAllNodeAllCoreOption = true;
      this.nodeCoreController.Size = new System.Drawing.Size(576, 24);
      this.nodeCoreController.TabIndex = 0;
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
      // lbStartIndex
      // 
      this.lbStartIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lbStartIndex.Location = new System.Drawing.Point(8, 224);
      this.lbStartIndex.Name = "lbStartIndex";
      this.lbStartIndex.Size = new System.Drawing.Size(64, 16);
      this.lbStartIndex.TabIndex = 3;
      this.lbStartIndex.Text = "Start Index:";
      this.lbStartIndex.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // lbIndexCount
      // 
      this.lbIndexCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lbIndexCount.Location = new System.Drawing.Point(144, 224);
      this.lbIndexCount.Name = "lbIndexCount";
      this.lbIndexCount.Size = new System.Drawing.Size(104, 16);
      this.lbIndexCount.TabIndex = 4;
      this.lbIndexCount.Text = "Number of Indexes:";
      this.lbIndexCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // cmCacheArray
      // 
      this.cmCacheArray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.miLoad,
                                                                                  this.miSaveAs});
      // 
      // gcCacheArray
      // 
      this.gcCacheArray.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
      this.gcCacheArray.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.gcCacheArray.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gcCacheArray.ColWidths")));
      this.gcCacheArray.ContextMenu = this.cmCacheArray;
      this.gcCacheArray.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcCacheArray.Data")));
      this.gcCacheArray.DefaultColWidth = 100;
      this.gcCacheArray.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
      this.gcCacheArray.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
      this.gcCacheArray.Font = new System.Drawing.Font("Courier New", 9F);
      this.gcCacheArray.HideCols = ((Syncfusion.Windows.Forms.Grid.GridModelHideRowColsIndexer)(resources.GetObject("gcCacheArray.HideCols")));
      this.gcCacheArray.Location = new System.Drawing.Point(0, 0);
      this.gcCacheArray.Name = "gcCacheArray";
      this.gcCacheArray.NumberedColHeaders = false;
      this.gcCacheArray.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
      this.gcCacheArray.Properties.RowHeaders = false;
      this.gcCacheArray.RowCount = 100;
      this.gcCacheArray.Size = new System.Drawing.Size(576, 216);
      this.gcCacheArray.TabIndex = 11;
      gridStyleInfo1.Font.Bold = false;
      gridStyleInfo1.Font.Facename = "Courier New";
      gridStyleInfo1.Font.Italic = false;
      gridStyleInfo1.Font.Size = 9F;
      gridStyleInfo1.Font.Strikeout = false;
      gridStyleInfo1.Font.Underline = false;
      gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
      this.gcCacheArray.TableStyle = gridStyleInfo1;
      this.gcCacheArray.Text = "hdtGridControl1";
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
      // gcWay
      // 
      this.gcWay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)
        | System.Windows.Forms.AnchorStyles.Bottom)));
      headerFormat.Name = "Header";
      headerFormat.StyleInfo.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      headerFormat.StyleInfo.Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      headerFormat.StyleInfo.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      headerFormat.StyleInfo.Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      headerFormat.StyleInfo.CellType = "Header";
      headerFormat.StyleInfo.Font.Bold = true;
      headerFormat.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Vertical, new Syncfusion.Drawing.BrushInfoColorArrayList(new System.Drawing.Color[] {
                                                                                                                                                                           System.Drawing.Color.FromArgb(((System.Byte)(238)), ((System.Byte)(234)), ((System.Byte)(216))),
                                                                                                                                                                           System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(199)), ((System.Byte)(184)))}));
      headerFormat.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
      columnHeaderFormat.Name = "Column Header";
      columnHeaderFormat.StyleInfo.BaseStyle = "Header";
      columnHeaderFormat.StyleInfo.CellValueType = null;
      columnHeaderFormat.StyleInfo.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
      columnHeaderFormat.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
      rowHeaderFormat.Name = "Row Header";
      rowHeaderFormat.StyleInfo.BaseStyle = "Header";
      rowHeaderFormat.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
      rowHeaderFormat.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Horizontal, new Syncfusion.Drawing.BrushInfoColorArrayList(new System.Drawing.Color[] {
                                                                                                                                                                         System.Drawing.Color.FromArgb(((System.Byte)(238)), ((System.Byte)(234)), ((System.Byte)(216))),
                                                                                                                                                                         System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(199)), ((System.Byte)(184)))}));
      standard.Name = "Standard";
      standard.StyleInfo.Font.Facename = "Tahoma";
      standard.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.SystemColors.Window);
      this.gcWay.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
                                                                                            headerFormat,
                                                                                            columnHeaderFormat,
                                                                                            rowHeaderFormat,
                                                                                            standard});
      this.gcWay.ColCount = 2;
      this.gcWay.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gcWay.ColWidths")));
      this.gcWay.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcWay.Data")));
      this.gcWay.DefaultColWidth = 30;
      this.gcWay.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
      this.gcWay.Location = new System.Drawing.Point(0, 248);
      this.gcWay.Name = "gcWay";
      this.gcWay.NumberedRowHeaders = false;
      this.gcWay.RowCount = 1;
      this.gcWay.Size = new System.Drawing.Size(576, 56);
      this.gcWay.TabIndex = 12;
      gridStyleInfo2.CellType = "CheckBox";
      gridStyleInfo2.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
      this.gcWay.TableStyle = gridStyleInfo2;
      this.gcWay.Text = "gridControl1";
      this.gcWay.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcWay_CellButtonClicked);
      // 
      // paCacheArray
      // 
      this.paCacheArray.Controls.Add(this.gcIndexCount);
      this.paCacheArray.Controls.Add(this.gcStartIndex);
      this.paCacheArray.Controls.Add(this.gcCacheArray);
      this.paCacheArray.Controls.Add(this.lbStartIndex);
      this.paCacheArray.Controls.Add(this.gcWay);
      this.paCacheArray.Controls.Add(this.lbIndexCount);
      this.paCacheArray.Dock = System.Windows.Forms.DockStyle.Fill;
      this.paCacheArray.Location = new System.Drawing.Point(0, 0);
      this.paCacheArray.Name = "paCacheArray";
      this.paCacheArray.Size = new System.Drawing.Size(576, 309);
      this.paCacheArray.TabIndex = 15;
      // 
      // gcIndexCount
      // 
      this.gcIndexCount.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
      this.gcIndexCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.gcIndexCount.ColCount = 1;
      this.gcIndexCount.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcIndexCount.Data")));
      this.gcIndexCount.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
      this.gcIndexCount.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
      this.gcIndexCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.gcIndexCount.Location = new System.Drawing.Point(248, 224);
      this.gcIndexCount.Name = "gcIndexCount";
      this.gcIndexCount.Properties.ColHeaders = false;
      this.gcIndexCount.Properties.RowHeaders = false;
      this.gcIndexCount.RowCount = 1;
      this.gcIndexCount.Size = new System.Drawing.Size(64, 16);
      this.gcIndexCount.TabIndex = 16;
      gridStyleInfo3.CellAppearance = Syncfusion.Windows.Forms.Grid.GridCellAppearance.Flat;
      gridStyleInfo3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      gridStyleInfo3.Font.Bold = false;
      gridStyleInfo3.Font.Facename = "Microsoft Sans Serif";
      gridStyleInfo3.Font.Italic = false;
      gridStyleInfo3.Font.Size = 8.25F;
      gridStyleInfo3.Font.Strikeout = false;
      gridStyleInfo3.Font.Underline = false;
      gridStyleInfo3.Font.Unit = System.Drawing.GraphicsUnit.Point;
      this.gcIndexCount.TableStyle = gridStyleInfo3;
      this.gcIndexCount.Text = "hdtGridControl1";
      this.gcIndexCount.CurrentCellDeactivated += new Syncfusion.Windows.Forms.Grid.GridCurrentCellDeactivatedEventHandler(this.gcIndexCount_CurrentCellDeactivated);
      // 
      // gcStartIndex
      // 
      this.gcStartIndex.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
      this.gcStartIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.gcStartIndex.ColCount = 1;
      this.gcStartIndex.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcStartIndex.Data")));
      this.gcStartIndex.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
      this.gcStartIndex.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
      this.gcStartIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.gcStartIndex.Location = new System.Drawing.Point(72, 224);
      this.gcStartIndex.Name = "gcStartIndex";
      this.gcStartIndex.Properties.ColHeaders = false;
      this.gcStartIndex.Properties.RowHeaders = false;
      this.gcStartIndex.RowCount = 1;
      this.gcStartIndex.Size = new System.Drawing.Size(64, 16);
      this.gcStartIndex.TabIndex = 15;
      gridStyleInfo4.CellAppearance = Syncfusion.Windows.Forms.Grid.GridCellAppearance.Flat;
      gridStyleInfo4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      gridStyleInfo4.Font.Bold = false;
      gridStyleInfo4.Font.Facename = "Microsoft Sans Serif";
      gridStyleInfo4.Font.Italic = false;
      gridStyleInfo4.Font.Size = 8.25F;
      gridStyleInfo4.Font.Strikeout = false;
      gridStyleInfo4.Font.Underline = false;
      gridStyleInfo4.Font.Unit = System.Drawing.GraphicsUnit.Point;
      this.gcStartIndex.TableStyle = gridStyleInfo4;
      this.gcStartIndex.Text = "hdtGridControl1";
      this.gcStartIndex.CurrentCellDeactivated += new Syncfusion.Windows.Forms.Grid.GridCurrentCellDeactivatedEventHandler(this.gcStartIndex_CurrentCellDeactivated);

      // 
      // FrmCacheArray
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(576, 333);
      this.ContextMenu = this.cmCacheArray;
      this.Controls.Add(this.paCacheArray);
      this.Controls.Add(this.nodeCoreController);
      this.Name = "FrmCacheArray";
      this.Text = "FrmCacheArray";
      ((System.ComponentModel.ISupportInitialize)(this.gcCacheArray)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gcWay)).EndInit();
      this.paCacheArray.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.gcIndexCount)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gcStartIndex)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

    /// <summary>
    /// This function is the backend delegate to sets the buffer for the grid.  It is called by
    /// the delegate anytime a scrolling event occurs that requires more data to be retrieved.
    /// </summary>
    private void GetGridBufDataFields(GridDataBuffer gridData)
    {
      System.Console.WriteLine("Grabbing data for rows " + gridData.TopRow + " - " + (gridData.BottomRow - 1));

      for( int i = gridData.TopRow; i < gridData.BottomRow; i++ )
      {
        for( int j = 2; j < gcCacheArray.ColCount; j++ )
        {
          int offset = i * (gcCacheArray.ColCount - 2) + gcCacheArray.ColCount - (j + 1);

          if( Controller.Data(CurrentNode, CurrentCore).Count <= offset )
          {
            // If the offset is too high, there should be no data here
            GridStyleInfo data = new GridStyleInfo();
            data.ReadOnly = true;
            data.BackColor = HDTColor.GetErrorColor(true);
            gridData.Buffer[i - gridData.TopRow, j] = data;

            // Fill in way and index columns
            if( j == 2 )
            {
              gridData.Buffer[i - gridData.TopRow, 0] = data;
              gridData.Buffer[i - gridData.TopRow, 1] = data;
            }
          }
          else
          {
            if( j == 2 )
            {
              GridStyleInfo way = new GridStyleInfo();
              CAGridObject gridObject = new CAGridObject( Controller.Data(CurrentNode, CurrentCore)[offset] as CacheData, 
                                                          Controller.Fields[0] );
              HDTGridControl.SetCellProperties(way, gridObject.GridObject); 
              way.HorizontalAlignment = GridHorizontalAlignment.Center;
              way.ReadOnly = true;
              gridData.Buffer[i - gridData.TopRow, 0] = way;

              GridStyleInfo index = new GridStyleInfo();
              CAGridObject gridObject2 = new CAGridObject(Controller.Data(CurrentNode, CurrentCore)[offset] as CacheData, 
                                                          Controller.Fields[1]);
              HDTGridControl.SetCellProperties(index, gridObject2.GridObject); 
              index.HorizontalAlignment = GridHorizontalAlignment.Center;
              index.ReadOnly = true;
              gridData.Buffer[i-gridData.TopRow, 1] = index;
            }

            GridStyleInfo data = new GridStyleInfo();
            CAGridObject gridObject3 = new CAGridObject( Controller.Data(CurrentNode, CurrentCore)[offset] as CacheData, 
                                                        Controller.Fields[Controller.DataIndex]);
            gridObject3.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged );
            HDTGridControl.SetCellProperties(data, gridObject3.GridObject); 
            data.HorizontalAlignment = GridHorizontalAlignment.Center;
            gridData.Buffer[i - gridData.TopRow, j] = data;
          }
        }
      }
    }

    /// <summary>
    /// This function is the backend delegate to sets the buffer for the grid.  It is called by
    /// the delegate anytime a scrolling event occurs that requires more data to be retrieved.
    /// </summary>
    private void GetGridBufAllFields(GridDataBuffer gridData)
    {
      System.Console.WriteLine("Grabbing data for rows " + gridData.TopRow + " - " + (gridData.BottomRow - 1));

      for( int i = gridData.TopRow; i < gridData.BottomRow; i++ )
      {
        if( i >= Controller.Data(CurrentNode, CurrentCore).Count )
        {
          // If the offset is too high, there should be no data here
          for( int j = 0; j < gcCacheArray.ColCount; j++ )
          {
            GridStyleInfo data = new GridStyleInfo();
            data.ReadOnly = true;
            data.BackColor = HDTColor.GetErrorColor(true);
            gridData.Buffer[i - gridData.TopRow, j] = data;
          }
        }
        else
        {
          // Flag for bolding - if the way is above the highest way defined by the user, it will be in bold
          bool bold = false;

          for( int j = 0; j < gcCacheArray.ColCount; j++ )
          {
            GridStyleInfo data = new GridStyleInfo();
            CAGridObject gridObject = new CAGridObject( Controller.Data(CurrentNode, CurrentCore)[i] as CacheData, 
                                                        Controller.Fields[j]);
            HDTGridControl.SetCellProperties(data, gridObject.GridObject); 
            data.HorizontalAlignment = GridHorizontalAlignment.Center;

            // If this is a fixed column, set the ReadOnly property
            if( j < m_fixedColumns )
            {

              // If its the index column and the index is above the index break, then set the bold flag
              // true for the rest of the row
              if( Controller.Fields[j].Name == "Index" && Convert.ToUInt64(gridObject.GridObject.Data, 16) >= 
                  (ulong)Controller.IndexChange )
                bold = true;


              data.ReadOnly = true;
            }
            // Otherwise we need to register the data with the OnDataChanged event so we can detect changes
            else
            {
              gridObject.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged );
            }

            if( bold == true )
              data.Font.Bold = true;

            gridData.Buffer[i - gridData.TopRow, j] = data;
          }
        }
      }
    }

    #region ISaveable Members

    /// <summary>
    /// Returns the form data object for this window
    /// </summary>
    public LANLETRA.HDT.HDTLib.FormDataObject FormData
    {
      get
      {
        FormDataObject formData = new CacheFormData( m_controller.ControllerData, m_featureName, this.Name, m_selectedWays, m_startIndex, m_indexes, m_showAllFields );

        return formData;
      }
      set
      {
        // If the passed form data isn't a cache form data, we don't know how to deal with it
        if( value is CacheFormData )
        {
          // If the feature names don't match, we can't show the form
          if( value.feature != m_featureName )
          {
            System.Windows.Forms.MessageBox.Show( "You cannot open " + value.feature + " data from this feature.  " +
                                                  "To open this file, please do so from the " + value.feature + " feature.",
                                                  "Load Error", MessageBoxButtons.OK );
            return;
          }

          // Cast the form data object to a cache form data
          CacheFormData data = value as CacheFormData;

          // Try to cast the controller data to the appropriate ControllerData type
          ControllerData cd = data.ControllerData;

          if( cd != null && cd is CacheArrayController.CAControllerData )
          {
            m_controller.ControllerData = cd;

            // Intialize the form but set the cache variables to the saved form data
            m_showAllFields = data.m_allFields;
            InitializeForm();

            m_startIndex = data.m_startIndex;
            m_indexes = data.m_indexes;
            m_selectedWays = data.m_selectedWays;

            // If the form is in reader mode just show the form data
            if( m_controller.ReaderMode == true )
            {
              gcCacheArray.SetViewState( HDTGridState.READONLY );
              nodeCoreController.InitializeNodeCore( m_controller.CoresPerNode );
              nodeCoreController.ButtonsEnabled = false;
            }

            RefreshCacheArray();
          }
        }
      }
    }

    /// <summary>
    /// Always returns true, save is allowed
    /// </summary>
    public bool SaveEnabled()
    {
      return true;
    }

    /// <summary>
    /// Always returns true, save as is allowed
    /// </summary>
    public bool SaveAsEnabled()
    {
      return true;
    }

    /// <summary>
    /// This functions saves the form
    /// </summary>
    public void SaveFormAs()
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.Filter = "Cache Array file (*.ca)|*.ca|Text File (*.txt)|*.txt";
      
      if( dlg.ShowDialog() ==  DialogResult.OK )
      {
        try
        {
          // Create the file
          FileStream stream = new FileStream( dlg.FileName, FileMode.Create, FileAccess.Write );

          // Create a stream writer
          StreamWriter t = new StreamWriter(stream);                  
          t.BaseStream.Seek(0, SeekOrigin.End);

          switch( dlg.FilterIndex )
          {
            // Binary file
            case (1):
              BinaryFormatter formatter = new BinaryFormatter();
              formatter.Serialize(stream, FormData);
              break;

            // Text file
            case (2):
              SaveToText( t );
              break;
          }

          // Flush and close
          t.Flush();
          stream.Close();
        }
        // Catch any exceptions that might occur while writing to the file
        catch( IOException ex )
        {
          System.Windows.Forms.MessageBox.Show( ex.Message, "Save Error" );
        }
      }
    }

    /// <summary>
    /// Same functionality as save as (prompts user to save file)
    /// </summary>
    public void SaveForm()
    {
      SaveFormAs();
    }

    /// <summary>
    /// Prompts user for file, and loads and initializes form using the data saved in the file
    /// </summary>
    public void LoadFormData()
    {
      // Prompt user to select a file
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "Cache Array file (*.ca)|*.ca";
      object data = null;
          
      if( dlg.ShowDialog() == DialogResult.OK )
      {
        // Open the file
        try
        {
          FileStream stream = new FileStream( dlg.FileName, FileMode.Open, FileAccess.Read );

          // Load the file as a form object
          BinaryFormatter formatter = new BinaryFormatter();
          formatter.Binder = new FormDataBinder();
          try
          {
            data = formatter.Deserialize(stream);
          }
          catch( SerializationException )
          {
            data = null;
          }
          stream.Close();
        }
        catch( IOException ex )
        {
          System.Windows.Forms.MessageBox.Show( ex.Message, "Load Error" );
        }
      }

      // If the file was successfully read, load the form
      if( data != null && data is CacheFormData )
      {
        FormData = data as FormDataObject;
      }
    }
    #endregion

    /// <summary>
    /// This function refreshes the cache array
    /// </summary>
    private void RefreshCacheArray()
    {
      // Set up the view state depending on the mode the form is in
      if( !m_controller.ReaderMode )
      {
        // Default reader state
        gcCacheArray.SetViewState( HDTGridState.NORMAL );

        // Enable or disable write all based on if the node is dirty
        if( Controller.Data(CurrentNode, CurrentCore).Count > 0 )
          nodeCoreController.WriteAllEnabled = true;
        else 
          nodeCoreController.WriteAllEnabled = false;

        // Enable or disable write changes based on if the node is dirty
        if( Controller.IsDirty(CurrentNode, CurrentCore) )
          nodeCoreController.WriteChangeEnabled = true;
        else
          nodeCoreController.WriteChangeEnabled = false;
      }

      // Calculate row count and set up buffer
      gcCacheArray.RowCount = m_indexes[CurrentNode][CurrentCore] * m_selectedWays[CurrentNode][CurrentCore].Count * m_bankRows;
      gcCacheArray.SetBufferSize( BufferDisplaySize, m_gridBufferDelegate );

      // Refresh grid
      gcCacheArray.Refresh();
      gcCacheArray.ColWidths.ResizeToFit( GridRangeInfo.Row(gcCacheArray.TopRowIndex), 
                                          GridResizeToFitOptions.IncludeHeaders );

      gcCacheArray.Visible = false;
      gcCacheArray.Visible = true;
    }

    /// <summary>
    /// This function handles when the node/core target is changed
    /// </summary>
    private void nodeCoreController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
    {
      m_currentNode = e.currentNode;
      m_currentCore = e.currentCore;
      RefreshCacheArray();
    }

    #region Properties
    protected int CurrentNode
    {
      get
      {
        return m_currentNode;
      }
    }

    protected int CurrentCore
    {
      get
      {
        return m_currentCore;
      }
    }

    protected CacheArrayController Controller
    {
      get
      {
        return m_controller;
      }
    }
    #endregion

    #region Node Core Controller Events
    /// <summary>
    /// This function handles when the read button is clicked
    /// </summary>
    private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e)
    {
      // Verify that the user wants to refresh
      if( FormUtilities.VerifyRefresh(nodeCoreController) )
      {
        // Save selected ways/indexes for this node/core
        int startIndex = 0;
        int indexCount = 0;

        m_selectedWays[CurrentNode][CurrentCore].Clear();

        try
        {
          startIndex = Convert.ToInt32(gcStartIndex[1, 1].Text, 16);
          indexCount = Convert.ToInt32(gcIndexCount[1, 1].Text, 16);

          for( int i = 1; i <= gcWay.ColCount; i++ )
          {
            if( gcWay[1,i].Text.Equals("1") )
            {
              m_selectedWays[CurrentNode][CurrentCore].Add(i-1);
            }
          }

          // Set to arrays
          m_startIndex[CurrentNode][CurrentCore] = startIndex;
          m_indexes[CurrentNode][CurrentCore] = indexCount;

          // Read data
          Controller.ReadCache(CurrentNode, CurrentCore, m_selectedWays[CurrentNode][CurrentCore], startIndex, indexCount);
          RefreshCacheArray();
        }
        catch( Exception ex )
        {
          System.Console.WriteLine(ex.ToString());
        }     
      }
    }

    /// <summary>
    /// This function handles when the write changed button is clicked
    /// </summary>
    private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e)
    {
      nodeCoreController.WriteChangeEnabled = false;
      m_controller.WriteChanges(e.currentNode, e.currentCore);
      gcCacheArray.SetBufferSize( BufferDisplaySize, m_gridBufferDelegate );
      gcCacheArray.Refresh();
    }

    /// <summary>
    /// This function handles when the write all double is clicked
    /// </summary>
    private void nodeCoreController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
    {
      nodeCoreController.WriteChangeEnabled = false;
      m_controller.WriteAll(e.currentNode, e.currentCore);
      gcCacheArray.SetBufferSize( BufferDisplaySize, m_gridBufferDelegate );
      gcCacheArray.Refresh();
    }

    protected void OnDataChanged( HDTGridObject gridObject, EventArgs e )
    {
      if( !nodeCoreController.WriteChangeEnabled )
        nodeCoreController.WriteChangeEnabled = true;
    }

    #endregion

    #region OnDBReady
    /// <summary>
    /// This is the Event that happens on the DBReady asserted All.
    /// Once the index count is known, the start index and index count
    /// selectors are populated and the handler is removed.
    /// </summary>
    private void OnDBReadyAssertedAll(DBReadyState state)
    {
      if( state == DBReadyState.ALL_HIGH && m_controller.MaxIndex != 0 )
      {
        // Create mask for start index and index count
        string mask = "";
        string indexMax = m_controller.MaxIndex.ToString("X");
        for( int i = 0; i < indexMax.Length; i++ )
          mask += "H";

        gcStartIndex[1,1].CellType = "HDTViewCell";
        gcStartIndex[1,1].MaskEdit.Mask = mask;
        gcStartIndex[1,1].Text = "0";

        gcIndexCount[1,1].CellType = "HDTViewCell";
        gcIndexCount[1,1].MaskEdit.Mask = mask;
        gcIndexCount[1,1].Text = indexMax;
      }

      // Once we've gotten the index count information, we don't need to worry about this
      // event anymore
      if( m_controller.MaxIndex != 0 )
        JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate( OnDBReadyAssertedAll );
    }
    #endregion

    /// <summary>
    /// IHDTForm member - returns the feature type for this cache array
    /// </summary>
    public string FeatureType
    {
      get 
      {
        if( this.Name.IndexOf("ICache") >= 0 )
          return "ICache";
        else if( this.Name.IndexOf("DCache") >= 0 )
          return "DCache";
        else if( this.Name.IndexOf("L2Cache") >= 0 )
          return "L2Cache";
        else
          return null;    
      }
    }

    #region ISaveToText Members
    /// <summary>
    /// This function saves the data to a text file
    /// </summary>
    public void SaveToText(StreamWriter streamWriter)
    {
      // Write title to file
      streamWriter.WriteLine( this.Name );

      // Set up header line
      string dashLine = "";
      // Get columns headers
      string[] columnHeaders = new string[gcCacheArray.ColCount];
      m_formatLine = BuildFormatLine(0);

      for( int i = 1; i <= gcCacheArray.ColCount; i++ )
      {
        columnHeaders[i-1] = gcCacheArray[0, i].Text;
        dashLine += "--------------------  ";
      }
    
      // Save headers
      streamWriter.WriteLine(string.Format(m_formatLine, columnHeaders));
      streamWriter.WriteLine(dashLine);

      // Use the second line    
      if( gcCacheArray.RowCount > 0 )
        m_formatLine = BuildFormatLine(1);

      // Create progress controller
      SmartProgressController progressController = new SmartProgressController(gcCacheArray.RowCount, 50, new WorkDelegate(StartSaveTextFile), null);
      progressController.ProgressTitle = "Saving to text file";
      progressController.Tag = streamWriter;
      progressController.StartProgress();
    }

    /// <summary>
    /// This function writes to the text file, 50 rows at a time
    /// </summary>
    private void StartSaveTextFile(ProgressEventArgs e)
    {
      if( !e.WorkIsCancelled && !e.WorkIsDone )
      {
        int stop = 0;

        if( e.OverallCompletedWork + 50 > gcCacheArray.RowCount )
          stop = gcCacheArray.RowCount;
        else
          stop = e.OverallCompletedWork + 50;

        // Get row values
        string[] columns = new string[gcCacheArray.ColCount];
        StreamWriter sw = e.Tag as StreamWriter;
    
        for( int i = e.OverallCompletedWork + 1; i <= stop; i++ )
        {
          for( int j = 1; j <= gcCacheArray.ColCount; j++ )
          {
            columns[j-1] = gcCacheArray[i, j].Text;
          }

          sw.WriteLine(string.Format(m_formatLine, columns));
        }
      }
    }

    /// <summary>
    /// This function builds the format line for text format
    /// </summary>
    private string BuildFormatLine(int row)
    {
      string table = "                    ";
      string formatString = "";

      // Format for text saving and padding alignment
      for( int i = 1; i <= gcCacheArray.ColCount; i++ )
      {
        string textToFormat = gcCacheArray[row, i].Text;
        
        // Calculate how much padding should be after this (each string should be 20 characters plus 2 spaces)
        // Find the midpoint of each string, and then take 20 - midpoint to determine how much padding we need.
        int midpoint = 10 + (textToFormat.Length / 2);   
        formatString += "{" + (i-1) + "," + midpoint + "}" + table.Substring(0, 20-midpoint) + "  ";
      }

      return formatString;
    }
    #endregion

    /// <summary>
    /// Event handler for context menu Load button
    /// </summary>
    private void miLoad_Click(object sender, System.EventArgs e)
    {
      LoadFormData();    
    }

    /// <summary>
    /// Event handler for context menu Save As button
    /// </summary>
    private void miSaveAs_Click(object sender, System.EventArgs e)
    {
      SaveFormAs();
    }

    /// <summary>
    /// This function determines whether or not the user has entered an appropriate hex value
    /// </summary>
    private void ValidateHexValue(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if( sender is MaskedEditBox )
      {
        MaskedEditBox box = sender as MaskedEditBox;

        try
        {
          if( Convert.ToUInt64(box.Text, 16) > box.MaxValue )
          {
            string message = "Cannot enter value greater than 0x" + ((int)box.MaxValue).ToString("X");
            MessageBox.Show( message, "Invalid Value", MessageBoxButtons.OK );
            box.Focus();
          }
        }
        catch( Exception ex )
        {
          System.Console.WriteLine(ex.ToString());
        }
      }
    }

    /// <summary>
    /// This function is receive AllNodes.AllCores or AllNodes.Core selected
    /// </summary>
    private void nodeCoreController_AllNodesCoresSelected(object sender, HDTFeatureControllerArgs e)
    {
      // Ignore this event for ReaderMode
      if( !m_controller.ReaderMode )
        gcCacheArray.SetViewState( HDTGridState.NOT_APPLICABLE );
    }

    /// <summary>
    /// This function receives WriteClick for Node.AllCores
    /// </summary>
    private void nodeCoreController_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
    {
      m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
    }

    /// <summary>
    /// This function receives WriteClick for AllNodes.Core
    /// </summary>
    private void nodeCoreController_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
    {
      m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
    }

    /// <summary>
    /// This function receives AllCoresWriteAllClick
    /// </summary>
    private void nodeCoreController_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
    {
      m_controller.WriteAllToAllCores(e.currentNode, e.currentCore);
    }

    /// <summary>
    /// This function receive AllNodesWriteAllClick
    /// </summary>
    private void nodeCoreController_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
    {
      m_controller.WriteAllToAllNodesCores(e.currentNode, e.currentCore);
    }

    /// <summary>
    /// This function validates that the start index entered is not out of bounds
    /// </summary>
    private void gcStartIndex_CurrentCellDeactivated(object sender, GridCurrentCellDeactivatedEventArgs e)
    {
      if( gcStartIndex[1,1].Text.Trim() == "" )
        return;

      int startIndex = Convert.ToInt32(gcStartIndex[1,1].Text, 16);

      // Give error if the value is not within range
      if( startIndex > m_controller.MaxIndex-1 )
      {
        startIndex = m_controller.MaxIndex - 1;
        gcStartIndex[1,1].CellValue = startIndex.ToString("X");
        MessageBox.Show("Start Index must be equal or less then 0x" + startIndex.ToString("X"), "Error");
      }
    }

    /// <summary>
    /// This function validates that the index count entered is not out of bounds
    /// </summary>
    private void gcIndexCount_CurrentCellDeactivated(object sender, GridCurrentCellDeactivatedEventArgs e)
    {
      if( gcIndexCount[1,1].Text.Trim() == "" )
        return;

      int indexCount = Convert.ToInt32(gcIndexCount[1,1].Text, 16);

      // Give error if the value is not within range
      if( indexCount > m_controller.MaxIndex )
      {
        indexCount = m_controller.MaxIndex;
        gcIndexCount[1,1].CellValue = indexCount.ToString("X");
        MessageBox.Show("Number of Indexes must be equal or less then 0x" + indexCount.ToString("X"), "Error");
      }
    }

    /// <summary>
    /// This function handles clearing or setting all fields
    /// </summary>
    private void gcWay_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
    {
      string value = "0";

      if( gcWay[1,0].Description == "Clear All" )
      {
        gcWay[1,0].Description = "Set All"; 
      }
      else
      {
        gcWay[1,0].Description = "Clear All";
        value = "1";
      }

      for( int i = 1; i <= gcWay.ColCount; i++ )
      {
        gcWay[1,i].Text = value;
      }
    }

    /// <summary>
    /// ProcessDialogChar is here to deactivate the form if we are performing a long operation.
    /// It prevents the user from moving from tab to tab with the CTRL + TAB keys.
    /// </summary>
    protected override bool ProcessDialogChar(char charCode)
    {
      if( this.ProcessMnemonic(charCode) )
        return true;

      return base.ProcessDialogChar (charCode);
    }

    #region IHDTForm Members

    public LANLETRA.HDT.HDTLib.HDTFeatureController HDTFeatureController
    {
      get
      {
        return nodeCoreController;
      }
    }

    #endregion

    #region CacheFormData
    [Serializable]
    internal class CacheFormData : FormDataObject, ISerializable
    {
      internal CacheFormData( ControllerData controllerData, string featureName, string formName, 
        ArrayList[][] ways, int[][] startIndex, int[][] indexes, bool allFields ) 
        : base( featureName, formName )
      {
        m_selectedWays = ways;
        m_startIndex = startIndex;
        m_indexes = indexes;
        m_allFields = allFields;

        this.ControllerData = controllerData;
      }

      public CacheFormData(SerializationInfo info, StreamingContext context) : base( info, context )
      {
        m_selectedWays = (ArrayList[][])info.GetValue("CacheFormData_selectedWays", typeof(ArrayList[][]));
        m_startIndex = (int[][])info.GetValue("CacheFormData_startIndex", typeof(int[][]));
        m_indexes = (int[][])info.GetValue("CacheFormData_indexes", typeof(int[][]));
        m_allFields = (bool)info.GetValue("CacheFormData_allFields", typeof(bool));
      }

      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
        base.GetObjectData (info, context);

        info.AddValue("CacheFormData_selectedWays", m_selectedWays);
        info.AddValue("CacheFormData_startIndex", m_startIndex);
        info.AddValue("CacheFormData_indexes", m_indexes);
        info.AddValue("CacheFormData_allFields", m_allFields);
      }

      public ArrayList[][] m_selectedWays;
      public int[][] m_startIndex;
      public int[][] m_indexes;
      public bool m_allFields;
    }
    #endregion
  }
}
