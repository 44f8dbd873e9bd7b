/*
 * Hosts HDT cell objects (text box, check box, combo box and multi-byte) in a Syncfusion grid by
 * storing each one in its cell's Tag. It renders their data through masks and a selectable hex
 * width, and adds a context menu for copy, paste, find, reset to zero, display type, bitmap and
 * subfield editing. Cells are filled either directly through AddHDTGridObject or, once
 * SetBufferSize installs a fill delegate, on demand in OnQueryCellInfo from two alternating
 * buffers for visible rows and a third for off-screen rows. Every refresh path ends in
 * RefreshHDTGridObject(GridStyleInfo), which sets text by object type and then hands off to
 * RefreshGridObject for enable state and colors, based on the shared view state and warning bits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.Collections.Specialized;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DataType;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
    /// Summary description for HDTGridControl.
	/// </summary>
    public class HDTGridControl : GridControl, IHDTCopyPaste
	{
        private const string HDTGridDragData = "HDTGridControlDragData";

        /// <summary>
        /// Receives a GridDataBuffer whose TopRow has already been set and is expected to fill it
        /// with rows; OnQueryCellInfo calls it each time a buffer is repositioned.
        /// </summary>
        public delegate void HDTGridBufferDelegate(GridDataBuffer gridData);
        /// <summary>
        /// Raised by the DisplayType setter; when a handler is attached, it replaces the grid's own
        /// column resizing.
        /// </summary>
        public delegate void DisplayTypeChanged(HDTGridControl sender);
        public event DisplayTypeChanged OnDisplayTypeChanged;

        /// <summary>
        /// Menu handed to the ContextMenu setter and held here until the next focus, when
        /// OnControlGotFocus makes it the active menu and inserts the grid's own items at its top;
        /// null means nothing is pending.
        /// </summary>
        private ContextMenu m_mergeContextMenu;
        private ContextMenu m_contextMenu;

        private MenuItem miBinDisplay;
        /// <summary>
        /// Submenu holding the six hex-width items, a separator and the decimal viewer, all routed
        /// to miDisplayType_Click.
        /// </summary>
        private MenuItem miDisplayType;

        private MenuItem miCopy;
        private MenuItem miPaste;
        private MenuItem miCopyPasteSep;

        private MenuItem miResetZero;
        private MenuItem miResetAllZero;
        private MenuItem miResetSep;

        private MenuItem mi8Bit;
        private MenuItem mi16Bit;
        private MenuItem mi32Bit;
        private MenuItem mi64Bit;
        private MenuItem mi80Bit;
        private MenuItem mi128Bit;
        private MenuItem miDecimal;
        private MenuItem miRegFields;
        private MenuItem miSeparator;
        private MenuItem miDisplayTypeSep;

        private MenuItem miFind;

        private System.ComponentModel.Container components = null;
		
		public HDTGridControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// These names must match the CellType strings assigned in SetCellProperties,
			// AddHDTCheckBox and AddHDTComboBox, or those cells fall back to no custom model.
			CellModels.Add("HDTViewCell", new HDTViewCell(this.Model));
			CellModels.Add("HDTCheckBox", new HDTGridCheckBox(this.Model));
			CellModels.Add("HDTComboBox", new HDTGridComboBox(this.Model));

            miBinDisplay = new MenuItem("View Bitmap...", new EventHandler(miBinDisplay_Click));

            miCopy = new MenuItem("Copy", new EventHandler(miCopy_Click));
            miPaste = new MenuItem("Paste", new EventHandler(miPaste_Click));
            miCopyPasteSep = new MenuItem("-");

            miResetZero = new MenuItem("Reset current cell to Zero", new EventHandler(miResetZero_Click));
            miResetAllZero = new MenuItem("Reset all cells to Zero", new EventHandler(miResetAllZero_Click));
            miResetSep = new MenuItem("-");

            mi8Bit = new MenuItem("Hex 8 Bit", new EventHandler(miDisplayType_Click));
            mi16Bit = new MenuItem("Hex 16 Bit", new EventHandler(miDisplayType_Click));
            mi32Bit = new MenuItem("Hex 32 Bit", new EventHandler(miDisplayType_Click));
            mi64Bit = new MenuItem("Hex 64 Bit", new EventHandler(miDisplayType_Click));
            mi80Bit = new MenuItem("Hex 80 Bit", new EventHandler(miDisplayType_Click));
            mi128Bit = new MenuItem("Hex 128 Bit", new EventHandler(miDisplayType_Click));
            miDisplayTypeSep = new MenuItem("-");

            // Shares the display-type handler, but it opens a dialog instead of changing
            // DisplayType.
            miDecimal = new MenuItem("View Decimal Value...", new EventHandler(miDisplayType_Click));

            miRegFields = new MenuItem("Subfields...", new EventHandler(miRegFields_Click));
            miSeparator = new MenuItem("-");

            miFind = new MenuItem("Find...", new EventHandler(miFind_Click));

            miDecimal.Enabled = true;

            MenuItem[] displayTypeList = new MenuItem[] { mi8Bit, mi16Bit, mi32Bit, mi64Bit, mi80Bit, mi128Bit, miDisplayTypeSep, miDecimal };
            miDisplayType = new MenuItem("Display Type", displayTypeList);

			// Starts in NORMAL; once the state is READONLY, SetViewState ignores further changes.
			m_viewState = HDTGridState.NORMAL;
            this.notApplicableState = false;
            // Overridden by the later assignment below, which leaves the background at
            // SystemColors.Control.
            Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            m_displayType = DataDisplayType.DISP_NORMAL;
            m_virtualMode = false;


            this.DefaultGridBorderStyle = GridBorderStyle.ThinSingleThick;
            this.ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;

            this.Properties.BackgroundColor = SystemColors.Control;

            // Null means no externally supplied menu is waiting to be merged.
            m_mergeContextMenu = null;
            m_contextMenu = new ContextMenu();
            m_contextMenu.MenuItems.Add(miCopy);
            m_contextMenu.MenuItems.Add(miPaste);
            m_contextMenu.MenuItems.Add(miFind);
            m_contextMenu.MenuItems.Add(miCopyPasteSep);
            m_contextMenu.MenuItems.Add(miResetZero);
            m_contextMenu.MenuItems.Add(miResetAllZero);
            m_contextMenu.MenuItems.Add(miResetSep);
            m_contextMenu.MenuItems.Add(miDisplayType);
            m_contextMenu.MenuItems.Add(miBinDisplay);
            m_contextMenu.MenuItems.Add(miRegFields);
            m_contextMenu.MenuItems.Add(miSeparator);
            // Assigned through base because this class's own ContextMenu setter only records a
            // pending menu.
            base.ContextMenu = m_contextMenu;
            // The Popup handler decides item by item what is shown for the current cell; every
            // item starts hidden on each popup.
            this.ContextMenu.Popup += new System.EventHandler(HDTContextMenu_Popup);

            // Both options are offered by default; ShowDisplaySize and ShowBinDisplay switch them
            // off for the popup.
            m_showDisplaySize = true;
            m_showBinDisplay = true;
            this.miDecimal.Visible = true;

            // Mask out the right mouse button for selecting cells.
            SelectCellsMouseButtonsMask &= ~MouseButtons.Right;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the menus built in the constructor are
			// not part of it.
			if ( disposing && components != null )
			{  
                components.Dispose();
            }
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HDTGridControl));
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}
		#endregion

        #region Events
        // HDT Grid Events
        event HDTGridBufferDelegate GetHDTGridBuffer;

        #endregion Events

        /// <summary>
        /// Add an IHDTGridCell to the grid.  IHDTGridCell could be anything
        /// from an HDTGridCheckBox to an EnumTextObject.
        /// </summary>
        /// <param name="rowIndex">The grid row the HDTGridObject is added to.</param>
        /// <param name="colIndex">The grid column the HDTGridObject is added to.</param>
        /// <param name="dataObject">The IHDTGridCell that is added to the grid.</param>
        public void AddHDTGridObject(int rowIndex, int colIndex, IHDTCell dataObject)
        {
            //must be one less row and one less col for zero based addressing
            if (rowIndex <= RowCount && colIndex <= ColCount)
            {
                // The object records its own position and grid so that
                // RefreshHDTGridObject(IHDTCell) can later find its cell again.
                dataObject.RowIndex = rowIndex;
                dataObject.ColIndex = colIndex;
                dataObject.Grid = this;

                // Only the upper bounds were checked above, so indexes equal to RowCount or
                // ColCount are accepted. An object of none of the four types keeps the cell's
                // existing style but is still refreshed below.
                if (dataObject is HDTGridTextBoxObject)
                {
                    SetCellProperties(this[rowIndex, colIndex], dataObject as HDTGridTextBoxObject);
                }
                else if (dataObject is HDTGridCheckBoxObject)
                {
                    AddHDTCheckBox(this[rowIndex, colIndex], dataObject as HDTGridCheckBoxObject);
                }
                else if (dataObject is HDTGridComboBoxObject)
                {
                    AddHDTComboBox(this[rowIndex, colIndex], dataObject as HDTGridComboBoxObject);
                }
                else if (dataObject is HDTGridMultiByteObject)
                {
                    SetCellProperties(this[rowIndex, colIndex], dataObject as HDTGridMultiByteObject);
                }
                // Writes the initial text, enable state and colors right after the style is set.
                RefreshHDTGridObject(dataObject);
            }
            else
            {
                // An out-of-range request is only logged to the console; no exception is thrown
                // and the object is not placed.
                Console.WriteLine("ERROR: Attempting to add outside grid boundaries");
            }
        }


        /// <summary>
        /// Static so it can also be applied to a query style in AddHDTViewObject. Right alignment
        /// in a fixed-width font keeps digits of equal-length values aligned in a column.
        /// </summary>
        public static void SetCellProperties(GridStyleInfo cell, HDTGridObject dataObject = null)
        {
            cell.CellType = "HDTViewCell";
            cell.Tag = dataObject;
            cell.HorizontalAlignment = GridHorizontalAlignment.Right;
            cell.Font.Facename = "courier new";
            cell.Font.Size = (float)10;
        }


        /// <summary>
        /// Add a default (empty textbox) HDTViewCell to the grid.  HDTViewCell could be anything
        /// from an HDTGridCheckBox to an EnumTextObject, this will simply add an empty textbox.
        /// </summary>
        /// <param name="rowIndex">The grid row the HDTGridObject is added to.</param>
        /// <param name="colIndex">The grid column the HDTGridObject is added to.</param>
        public void AddHDTTextBox(int rowIndex, int colIndex)
        {
            //must be one less row and one less col for zero based addressing
            if (rowIndex <= RowCount && colIndex <= ColCount)
            {
                GridStyleInfo cell = this[rowIndex, colIndex];
                // A null Tag gives an empty text cell that every refresh path skips, because those
                // paths act only on HDTGridObject tags.
                SetCellProperties(cell, null);
            }
        }


        /// <summary>
        /// The description is copied into the style here, and RefreshHDTGridObject copies it again
        /// on every refresh.
        /// </summary>
        private void AddHDTCheckBox(GridStyleInfo cell, HDTGridCheckBoxObject dataObject)
        {
            cell.CellType = "HDTCheckBox";
            cell.Tag = dataObject;
            cell.Description = dataObject.Description;
            cell.CheckBoxOptions.FlatLook = false;
            cell.HorizontalAlignment = GridHorizontalAlignment.Left;
        }

        private void AddHDTComboBox(GridStyleInfo cell, HDTGridComboBoxObject dataObject)
        {
            cell.CellType = "HDTComboBox";
            cell.Tag = dataObject;
            // ExclusiveChoiceList below limits entries to this list, so the cell can only show one
            // of the object's descriptions.
            cell.ChoiceList = (StringCollection)dataObject.Descriptions;
            cell.Themed = true;
            cell.ExclusiveChoiceList = true;
            cell.HorizontalAlignment = GridHorizontalAlignment.Center;

        }


        /// <summary>
        /// This method should only be used to force the HDTViewCell to change 
        /// its renderer.  You must first add the HDTViewObject by calling addHDTgridObject();
        /// </summary>
        /// <param name="e">The query arguments of the cell the HDTGridObject is added to.</param>
        /// <param name="dataObject">The HDTGridObject that is added to the grid.</param>
        public void AddHDTViewObject(GridQueryCellInfoEventArgs e, HDTGridObject dataObject)
        {
            //must be one less row and one less col for zero based addressing
            if (e.RowIndex <= RowCount && e.ColIndex <= ColCount)
            {
                // Works on the style passed in during a cell query, so nothing is stored in the
                // grid model. Unlike AddHDTGridObject, the multi-byte type is tested before the
                // text-box type.
                if (dataObject is HDTGridMultiByteObject)
                {
                    SetCellProperties(e.Style, dataObject as HDTGridMultiByteObject);
                }
                else if (dataObject is HDTGridTextBoxObject)
                {
                    SetCellProperties(e.Style, dataObject as HDTGridTextBoxObject);
                }
                // Uses the style overload, because during a query the cell exists only as e.Style.
                RefreshHDTGridObject(e.Style);
            }
        }

        private DataDisplayType m_displayType;
        public DataDisplayType DisplayType
        {
            get
            {
                return m_displayType;
            }

            set
            {
                m_displayType = value;
                // Ends any active edit before cells are rewritten in the new format.
                this.CurrentCell.EndEdit();

                RefreshHDTView();
                // A subscriber takes over layout after the display type changes; only when none is
                // attached does the grid resize its columns itself.
                if (OnDisplayTypeChanged != null)
                {
                    OnDisplayTypeChanged(this);
                }
                else
                {
                    // In buffered mode each column is fitted from its cell in the top visible row,
                    // plus headers, because other rows are not held in the grid model.
                    if (GetHDTGridBuffer != null)
                    {
                        for (int col = 0; col <= ColCount; ++col)
                        {
                            ColWidths.ResizeToFit(GridRangeInfo.Cell(
                                TopRowIndex, col), GridResizeToFitOptions.IncludeHeaders);
                        }
                    }
                    else
                    {
                        // Without buffering, only the first 15 rows of each column are scanned,
                        // starting at row 0. The column is fitted when the first text-box object
                        // is found; a column holding only check boxes or combo boxes keeps its
                        // width.
                        for (int col = 0; col <= ColCount; ++col)
                        {
                            for (int row = 0; row < RowCount; ++row)
                            {
                                if (row >= 15)
                                {
                                    break;
                                }
                                if (this[row, col].Tag is HDTGridTextBoxObject)
                                {
                                    ColWidths.ResizeToFit(GridRangeInfo.Col(col), GridResizeToFitOptions.IncludeHeaders);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool m_virtualMode;
        public bool VirtualMode
        {
            set
            {
                m_virtualMode = value;
            }
        }

        /// <summary>
        /// Two buffers for visible rows that leapfrog each other during scrolling, and a third for
        /// rows requested outside the visible range.
        /// </summary>
        private GridDataBuffer gridDataBuffer1;
        private GridDataBuffer gridDataBuffer2;
        private GridDataBuffer nonDisplayBuffer;
        /// <summary>
        /// Sets up the row buffers used when the grid's rows are loaded on demand.
        /// </summary>
        /// <param name="rows">Number of rows that can be in memory at any one time.  The
        /// rest of the rows will be requested through the delegate when a row in the grid
        /// is accessed that is not in memory.</param>
        /// <param name="d">Delegate that fills a buffer with rows.</param>
        public void SetBufferSize(int rows, HDTGridBufferDelegate d)
        {
            // Each buffer is sized rows by the current ColCount, so this must be called after the
            // column count is final.
            gridDataBuffer1 = new GridDataBuffer(rows, ColCount);
            gridDataBuffer2 = new GridDataBuffer(rows, ColCount);
            nonDisplayBuffer = new GridDataBuffer(rows, ColCount);
            // A non-null delegate puts OnQueryCellInfo, RefreshHDTView and the context menu into
            // buffered mode.
            this.GetHDTGridBuffer = d;
        }

        private HDTGridState m_viewState;
        public void SetViewState(HDTGridState newState)
        {
            // Once the state is READONLY this method no longer changes it; only the
            // NotApplicableState setter, which writes the field directly, can move the grid out of
            // it.
            if (m_viewState != HDTGridState.READONLY)
            {
                m_viewState = newState;
                RefreshHDTView();
            }
        }

        private bool notApplicableState;
        public bool NotApplicableState
        {
            set
            {
                this.notApplicableState = value;
                // True gives NOT_APPLICABLE and false gives NORMAL, replacing whatever state was
                // set before, READONLY included.
                if (this.notApplicableState == true)
                {
                    this.m_viewState = HDTGridState.NOT_APPLICABLE;
                }
                else
                {
                    this.m_viewState = HDTGridState.NORMAL;
                }
                this.RefreshHDTView();
            }
        }

        private void RefreshHDTView()
        {
            // Without buffering, every cell including headers is visited and refreshed in place.
            // With buffering, Refresh makes the grid query cells again, and OnQueryCellInfo
            // refreshes each style it fills.
            if (GetHDTGridBuffer == null)
            {
                for (int row = 0; row <= RowCount; ++row)
                {
                    for (int col = 0; col <= ColCount; ++col)
                    {
                        if (this[row, col].Tag is HDTGridObject)
                        {
                            RefreshHDTGridObject(this[row, col]);
                        }
                    }
                }
            }
            else
            {
                this.Refresh();
            }
        }

        public void RefreshHDTGridObject(IHDTCell dataObject)
        {
            // Uses the indexes stored on the object by AddHDTGridObject or OnQueryCellInfo; only
            // the upper bounds are checked.
            if (dataObject.RowIndex <= RowCount && dataObject.ColIndex <= ColCount)
            {
                RefreshHDTGridObject(this[dataObject.RowIndex, dataObject.ColIndex]);
            }
        }

        private void RefreshHDTGridObject(GridStyleInfo cell)
        {
            // Sets the type-specific text first; RefreshGridObject then applies the shared rules,
            // which can still override the text and colors written here.
            if (cell.Tag is HDTGridTextBoxObject)
            {
                string mask;
                HDTGridTextBoxObject obj = cell.Tag as HDTGridTextBoxObject;
                // A mask already on the cell, such as one written by an earlier non-normal display
                // type, takes precedence over the object's own mask.
                mask = cell.MaskEdit.Mask;
                if ((mask == null) || (mask.Length == 0))
                {
                    mask = obj.Mask;
                }

                // Unsupported values are shown blank whatever the display type.
                if (obj.DataState == VALUE_STATUS.UNSUPPORTED_INVALID)
                {
                    cell.Text = "";
                }
                else if (obj.AccessPriv == ACCESS_RIGHT.WRITEONLY && obj.Data.Length == 0)
                {
                    cell.Text = "";
                }
                else
                {
                    // In normal display the data is only masked. Other display types reformat both
                    // the cell's edit mask and the text to the chosen width, each derived from the
                    // object's mask.
                    if (this.m_displayType == DataDisplayType.DISP_NORMAL)
                    {
                        cell.Text = HDTMaskEdit.MaskData(obj.Data, mask);
                    }
                    else
                    {
                        cell.MaskEdit.Mask = HDTMaskEdit.GetDisplayData(obj.Mask, m_displayType, obj.Mask);
                        cell.Text = HDTMaskEdit.GetDisplayData(obj.Data, m_displayType, obj.Mask);
                    }
                }
            }
            else if (cell.Tag is HDTGridCheckBoxObject)
            {
                HDTGridCheckBoxObject obj = cell.Tag as HDTGridCheckBoxObject;
                // The check box state comes from the object's Data string.
                cell.Text = obj.Data;
                cell.Description = obj.Description;
                cell.TextColor = HDTColor.GetTextColor(obj.DataState);
            }
            else if (cell.Tag is HDTGridComboBoxObject)
            {
                HDTGridComboBoxObject box = cell.Tag as HDTGridComboBoxObject;
                cell.Text = box.ComboBoxText;
                cell.TextColor = HDTColor.GetTextColor(box.DataState);
            }

            // Every cell passes through here; a Tag that is not an HDTGridObject makes it do
            // nothing.
            RefreshGridObject(cell);
        }

        public void RefreshGridObject(GridStyleInfo cell)
        {
            if (cell.Tag is HDTGridObject)
            {
                HDTGridObject obj = cell.Tag as HDTGridObject;
                // Re-enabled on every refresh, so a cell disabled earlier becomes editable again
                // once none of the conditions below still hold.
                cell.Enabled = true;
                // Editing is blocked by any of three conditions: the grid is in READONLY, the
                // object is read-only, or the cell style is ReadOnly.
                if (m_viewState == HDTGridState.READONLY || obj.AccessPriv == ACCESS_RIGHT.READONLY || cell.ReadOnly)
                {
                    cell.Enabled = false;
                }
                // Replaces any text color set by the type-specific branch, using the same
                // data-state mapping.
                cell.TextColor = HDTColor.GetTextColor(obj.DataState);
                // Read-only cells get the control-gray background; the grid's READONLY state is
                // not tested here and is colored by the view-state step below.
                if (obj.AccessPriv == ACCESS_RIGHT.READONLY || cell.ReadOnly)
                {
                    cell.BackColor = SystemColors.Control;
                }
                else
                {
                    cell.BackColor = this.BackColor;
                }

                // Any state other than NORMAL replaces the access-based background. The steps run
                // in order, so the error color wins over the view state, which wins over access.
                if (m_viewState != HDTGridState.NORMAL)
                {
                    cell.BackColor = HDTColor.ViewStateColor(m_viewState);
                }
                // Either the AERR bit or the NWRITE bit in the warning code gives the error
                // background, whatever was set before.
                if (((int)obj.WarningCode & (int)HDTWarning.HDT_WARNING_AERR) > 0 ||
                    ((int)obj.WarningCode & (int)HDTWarning.HDT_WARNING_NWRITE) > 0)
                {
                        cell.BackColor = HDTColor.GetErrorColor(true);
                }
                // A locked value hides its text; this runs after the type-specific text was
                // written, so it always wins.
                if (((int)obj.WarningCode & (int)HDTWarning.HDT_WARNING_LOCKED) > 0)
                {
                        cell.Text = "";
                }
            }
        }

        /// <summary>
        /// Lets callers refresh a cell by position without holding its IHDTCell.
        /// </summary>
        public void RefreshHDTViewObject(int row, int col)
        {
            if (this[row, col].Tag is HDTGridObject)
            {
                RefreshHDTGridObject(this[row, col]);
            }
        }


        /// <summary>
        /// Updates the data displayed in an HDTGridTextBoxObject.
        /// </summary>
        /// <param name="rowIndex">The row of the HDTGridTextBoxObject</param>
        /// <param name="colIndex">The column of the HDTGridTextBoxObject</param>
        /// <param name="data">The new string to display in the cell.</param>
        public void UpdateHDTCell(int rowIndex, int colIndex, string data)
        {
            // Reads the style through the model indexer and writes changes into that returned
            // style object.
            GridStyleInfo cell = this.Model[rowIndex, colIndex];

            // Read-only cells ignore updates; so does any cell whose model is not HDTViewCell or
            // whose tag is not a text-box object.
            if (cell.ReadOnly == false)
            {
                if ((cell.CellModel is HDTViewCell) && (cell.Tag is HDTGridTextBoxObject))
                {
                    HDTGridTextBoxObject obj = cell.Tag as HDTGridTextBoxObject;
                    // The input is masked before it is stored, so the object keeps masked data.
                    // The display text is then formatted for the current DisplayType rather than
                    // taken from the raw input.
                    data = HDTMaskEdit.MaskData(data, obj.Mask);
                    obj.ChangeData(data, 0);
                    cell.Text = HDTMaskEdit.GetDisplayData(data, DisplayType, obj.Mask);
                    cell.TextColor = HDTColor.GetTextColor(obj.DataState);
                }
            }
        }

        protected override void OnControlGotFocus()
        {
            // Runs once per menu assigned through the ContextMenu setter, because the pending
            // reference is cleared at the end.
            if (m_mergeContextMenu != null)
            {
                base.ContextMenu = m_mergeContextMenu;
                // Inserts the grid's items at positions 0 to 10, in the same order as the default
                // menu, so they appear above the supplied menu's own items.
                ContextMenu.MenuItems.Add(0, miCopy);
                ContextMenu.MenuItems.Add(1, miPaste);
                ContextMenu.MenuItems.Add(2, miFind);
                ContextMenu.MenuItems.Add(3, miCopyPasteSep);
                ContextMenu.MenuItems.Add(4, miResetZero);
                ContextMenu.MenuItems.Add(5, miResetAllZero);
                ContextMenu.MenuItems.Add(6, miResetSep);
                ContextMenu.MenuItems.Add(7, miDisplayType);
                ContextMenu.MenuItems.Add(8, miBinDisplay);
                ContextMenu.MenuItems.Add(9, miRegFields);
                ContextMenu.MenuItems.Add(10, miSeparator);
                // The merged menu needs its own Popup hook, because the one wired in the
                // constructor belongs to the default menu.
                this.ContextMenu.Popup += new System.EventHandler(HDTContextMenu_Popup);
                m_mergeContextMenu = null;
            }
            base.OnControlGotFocus();
        }

        /// <summary>
        /// Reading returns the menu that is active now, while writing only queues a menu for the
        /// next focus. A value set and read back before focus is therefore not the same object.
        /// </summary>
        public override ContextMenu ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                m_mergeContextMenu = value;
            }
        }

        /// <summary>
        /// Every optional item is hidden first, so a popup that fails the checks below shows none
        /// of them.
        /// </summary>
        private void HDTContextMenu_Popup(object sender, System.EventArgs e)
        {
            miDisplayType.Visible = false;
            miBinDisplay.Visible = false;
            miRegFields.Visible = false;
            miCopy.Visible = false;
            miPaste.Visible = false;
            miCopyPasteSep.Visible = false;
            miResetZero.Visible = false;
            miResetAllZero.Visible = false;
            miResetSep.Visible = false;
            miSeparator.Visible = false;
            miFind.Visible = false;

            // Items are shown only when the menu was opened over this grid and there is a current
            // cell.
            if (sender is ContextMenu && this.Model.CurrentCellInfo != null
                && ((ContextMenu)sender).SourceControl == this)
            {
                miCopy.Visible = true;
                miPaste.Visible = true;
                // Paste is visible for every cell but enabled only for HDTViewCell cells.
                miPaste.Enabled = false;
                miCopyPasteSep.Visible = true;

                miFind.Visible = true;

                if (this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].CellType == "HDTViewCell")
                {
                    miPaste.Enabled = true;
                    if (this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag is HDTGridTextBoxObject)
                    {
                        HDTGridTextBoxObject obj = this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag as HDTGridTextBoxObject;
                        // Subfields need a Register target with at least one displayable field and
                        // a value state other than UNSUPPORTED_INVALID.
                        if ((obj.TargetData != null) && (obj.TargetData is Register) &&
                            (((Register)obj.TargetData).DisplayableFields.Count > 0) &&
                            (obj.DataState != VALUE_STATUS.UNSUPPORTED_INVALID))
                        {
                            miRegFields.Visible = true;
                        }

                        if (m_showBinDisplay)
                        {
                            miBinDisplay.Visible = true;
                        }

                        miResetZero.Visible = true;
                        // Reset-all is offered only without a buffer delegate; its handler walks
                        // the cells held in the grid model.
                        if (GetHDTGridBuffer == null)
                        {
                            miResetAllZero.Visible = true;
                        }

                        miResetSep.Visible = true;

                        if (m_showDisplaySize)
                        {
                            miDisplayType.Visible = true;
                        }
                        miSeparator.Visible = true;
                    }
                }
            }
        }

        #region IHDTCopyPaste Members

        /// <summary>
        /// Switches the clipboard flags so the copy uses displayed text and includes the text being
        /// edited, then restores the defaults. OnKeyUp repeats the same sequence for Ctrl+C.
        /// </summary>
        public void HDTCopy()
        {
            // Copy from selected rows.  Run this before copying data to the clipboard.
            this.CutPaste.ClipboardFlags = (GridClipboardFlags.DisplayTextBoxOnCopyAndPaste |
                GridClipboardFlags.CopyCurEditTextBoxContent);

            // Clipboard now contains the list of selected rows
            this.CutPaste.Copy();

            // Restore flags to default
            this.CutPaste.ClipboardFlags = GridClipboardFlags.DefaultCopy;
        }

        private void miCopy_Click(object sender, System.EventArgs e)
        {
            HDTCopy();
        }
        public void HDTPaste()
        {
            // Pastes with whatever clipboard flags are current, which OnCreateControl and HDTCopy
            // leave at the default.
            this.CutPaste.Paste();
        }

        private void miPaste_Click(object sender, System.EventArgs e)
        {
            HDTPaste();
        }

        #endregion

        private void miFind_Click(object sender, System.EventArgs e)
        {
            // Opens the find dialog modally, passing this grid; the grid keeps its search position
            // between finds.
            FrmGridFind gridFinder = new FrmGridFind(this);
            gridFinder.ShowDialog();
        }
        private void miResetZero_Click(object sender, System.EventArgs e)
        {
            // Affects only the current cell, and only when it holds a text-box object.
            if (this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag is HDTGridTextBoxObject)
            {
                ((HDTGridTextBoxObject)this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag).Reset();
            }
        }

        private void miResetAllZero_Click(object sender, System.EventArgs e)
        {
            // Starts at 1 so the header row and header column are skipped.
            for (int row = 1; row <= RowCount; ++row)
            {
                for (int col = 1; col <= ColCount; ++col)
                {
                    if (this[row, col].Tag is HDTGridTextBoxObject)
                    {
                        (this[row, col].Tag as HDTGridTextBoxObject).Reset();
                    }
                }
            }
        }

        private void miBinDisplay_Click(object sender, System.EventArgs e)
        {
            GridStyleInfo cell = this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex];
            if (cell.Tag is HDTGridTextBoxObject)
            {
                HDTGridTextBoxObject obj = cell.Tag as HDTGridTextBoxObject;
                // The bitmap dialog edits the masked value through ref; on OK the result is stored
                // uppercased, otherwise the object is left unchanged.
                string data = HDTMaskEdit.MaskData(obj.Data, obj.Mask);
                if (HDTBitmapForm.ShowBitmap(ref data) == DialogResult.OK)
                {
                    obj.Data = data.ToUpper();
                }
            }
        }

        /// <summary>
        /// The width items set DisplayType, update the check marks and copy the new type to sibling
        /// grids. The decimal item returns early, so it changes neither the check marks nor the
        /// siblings.
        /// </summary>
        private void miDisplayType_Click(object sender, System.EventArgs e)
        {
            if (sender == mi8Bit)
            {
                this.DisplayType = DataDisplayType.DISP_8BIT;
            }
            else if (sender == mi16Bit)
            {
                this.DisplayType = DataDisplayType.DISP_16BIT;
            }
            else if (sender == mi32Bit)
            {
                this.DisplayType = DataDisplayType.DISP_32BIT;
            }
            else if (sender == mi64Bit)
            {
                this.DisplayType = DataDisplayType.DISP_64BIT;
            }
            else if (sender == mi80Bit)
            {
                this.DisplayType = DataDisplayType.DISP_80BIT;
            }
            else if (sender == mi128Bit)
            {
                this.DisplayType = DataDisplayType.DISP_128BIT;
            }
            else if (sender == miDecimal)
            {
                try
                {
                    GridStyleInfo cell = this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex];
                    if (cell.Tag is HDTGridTextBoxObject)
                    {
                        HDTGridTextBoxObject obj = cell.Tag as HDTGridTextBoxObject;
                        string data = obj.Data;
                        FrmDecimalView f = new FrmDecimalView();
                        // Any exception while converting the data or showing the dialog is
                        // swallowed, so the user sees no dialog and no message.
                        UInt128 val128 = new UInt128(data);
                        f.SetDecimalValue(val128.ToString());
                        f.ShowDialog();
                    }
                }
                catch (System.Exception)
                {
                }

                return;
            }
            // Clears every mark, then checks the clicked item, so exactly one width stays checked.
            mi8Bit.Checked = false;
            mi16Bit.Checked = false;
            mi32Bit.Checked = false;
            mi64Bit.Checked = false;
            mi80Bit.Checked = false;
            mi128Bit.Checked = false;
            miDecimal.Checked = false;

            (sender as MenuItem).Checked = true;

            // Each sibling's setter runs its own refresh and resize or event, but the check marks
            // in the siblings' menus are not updated. The grid must have a parent here.
            foreach (Control c in this.Parent.Controls)
            {
                if ((c is HDTGridControl) && (c != this))
                {
                    (c as HDTGridControl).DisplayType = DisplayType;
                }
            }
        }

        private void miRegFields_Click(object sender, System.EventArgs e)
        {
            if (this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag is HDTGridTextBoxObject)
            {
                HDTGridTextBoxObject obj = this[this.CurrentCell.RowIndex, this.CurrentCell.ColIndex].Tag as HDTGridTextBoxObject;
                // Checks RegisterFields here, while the popup shows the item based on
                // DisplayableFields.
                if ((obj.TargetData != null) && (obj.TargetData is Register) &&
                    (((Register)obj.TargetData).RegisterFields.Count > 0))
                {
                    // A null result leaves the data unchanged.
                    string newdata = FrmRegFields.ShowSubfields(obj);
                    if (newdata != null)
                    {
                        obj.Data = newdata;
                    }
                }
            }
        }

        protected override void OnQueryCellInfo(GridQueryCellInfoEventArgs e)
        {
            // Buffered fetching applies only to non-header cells when a delegate is installed;
            // headers and unbuffered grids use the default query.
            if (this.GetHDTGridBuffer != null && e.RowIndex > 0 && e.ColIndex > 0)
            {
                // Converts to zero-based logical rows. For example, with TopRowIndex 11 and
                // LastVisibleRow 30, the visible range is rows 10 to 29, and a query for grid row
                // 15 gives logical row 14, which lies inside it.
                int logRow = e.RowIndex - 1;
                int topRow = TopRowIndex - 1;
                int visRow = ViewLayout.LastVisibleRow - 1;
                if ((topRow <= logRow) && (logRow <= visRow))
                {
                    GridDataBuffer gdb = null;
                    // A buffer that already holds the row is reused without refilling.
                    if (gridDataBuffer1.IsValid(logRow))
                    {
                        gdb = gridDataBuffer1;
                    }
                    else if (gridDataBuffer2.IsValid(logRow))
                    {
                        gdb = gridDataBuffer2;
                    }
                    else if ((gridDataBuffer1.IsValid(topRow) == false
                        && gridDataBuffer1.IsValid(visRow) == false)
                        && !(gridDataBuffer2.IsValid(topRow) == false
                        && gridDataBuffer2.IsValid(visRow) == false))
                    {
                        if (logRow < gridDataBuffer2.TopRow)
                        {
                            gridDataBuffer1.TopRow = gridDataBuffer2.TopRow - (gridDataBuffer2.BottomRow - gridDataBuffer2.TopRow);
                        }
                        else
                        {
                            gridDataBuffer1.TopRow = gridDataBuffer2.BottomRow;
                        }
                        GetHDTGridBuffer(gridDataBuffer1);
                        gdb = gridDataBuffer1;
                    }
                    else if ((gridDataBuffer2.IsValid(topRow) == false
                        && gridDataBuffer2.IsValid(visRow) == false)
                        && !(gridDataBuffer1.IsValid(topRow) == false
                        && gridDataBuffer1.IsValid(visRow) == false))
                    {
                        if (logRow < gridDataBuffer1.TopRow)
                        {
                            gridDataBuffer2.TopRow = gridDataBuffer1.TopRow - (gridDataBuffer1.BottomRow - gridDataBuffer1.TopRow);
                        }
                        else
                        {
                            gridDataBuffer2.TopRow = gridDataBuffer1.BottomRow;
                        }
                        GetHDTGridBuffer(gridDataBuffer2);
                        gdb = gridDataBuffer2;
                    }
                    else if (gridDataBuffer1.IsValid(topRow) == false
                        && gridDataBuffer1.IsValid(visRow) == false)
                    {
                        gridDataBuffer1.TopRow = topRow;
                        GetHDTGridBuffer(gridDataBuffer1);
                        gdb = gridDataBuffer1;
                    }
                    else if (gridDataBuffer2.IsValid(topRow) == false
                        && gridDataBuffer2.IsValid(visRow) == false)
                    {
                        gridDataBuffer2.TopRow = topRow;
                        GetHDTGridBuffer(gridDataBuffer2);
                        gdb = gridDataBuffer2;
                    }
                    if (gdb != null)
                    {
                        // The buffer is indexed with zero-based row and column, so grid cell (1,1)
                        // reads buffer entry (0,0).
                        GridStyleInfo data = gdb.Data(e.RowIndex - 1, e.ColIndex - 1);
                        if (data != null)
                        {
                            e.Style.Text = data.Text;
                            if (data.Tag is HDTGridObject)
                            {
                                (data.Tag as HDTGridObject).RowIndex = e.RowIndex;
                                (data.Tag as HDTGridObject).ColIndex = e.ColIndex;
                                (data.Tag as HDTGridObject).Grid = this;
                            }
                            // Copies style attributes one by one from the buffered style; the
                            // refresh afterwards still applies view state, access and warning
                            // colors.
                            e.Style.Tag = data.Tag;
                            e.Style.ReadOnly = data.ReadOnly;
                            e.Style.BackColor = data.BackColor;
                            e.Style.CellType = data.CellType;
                            e.Style.TextColor = data.TextColor;
                            e.Style.Borders.Bottom = data.Borders.Bottom;
                            e.Style.Borders.Right = data.Borders.Right;
                            e.Style.Borders.Left = data.Borders.Left;
                            e.Style.Borders.Top = data.Borders.Top;
                            e.Style.Font = data.Font;
                            e.Style.ChoiceList = data.ChoiceList;
                            e.Style.ExclusiveChoiceList = data.ExclusiveChoiceList;
                            e.Style.HorizontalAlignment = data.HorizontalAlignment;
                            e.Style.Description = data.Description;
                            e.Style.ImageList = data.ImageList;
                            e.Style.ImageIndex = data.ImageIndex;
                            RefreshHDTGridObject(e.Style);
                        }
                    }
                }
                else
                {
                    // Rows outside the visible range come from a separate buffer that is reloaded
                    // starting at the requested row whenever it misses. Only text and tag are
                    // copied for these rows.
                    if (!nonDisplayBuffer.IsValid(logRow))
                    {
                        nonDisplayBuffer.TopRow = logRow;
                        GetHDTGridBuffer(nonDisplayBuffer);
                    }
                    GridStyleInfo data = nonDisplayBuffer.Data(e.RowIndex - 1, e.ColIndex - 1);
                    if (data != null)
                    {
                        e.Style.Text = data.Text;
                        if (data.Tag is HDTGridObject)
                        {
                            e.Style.Tag = data.Tag;
                            RefreshHDTGridObject(e.Style);
                        }
                    }
                }
            }
            else
            {
                // Header cells and unbuffered grids get the normal cell query.
                base.OnQueryCellInfo(e);
            }
        }

        private bool m_showDisplaySize;
        /// <summary>
        /// Controls only whether the Display Type submenu appears in the popup; DisplayType itself
        /// can still be set in code.
        /// </summary>
        public void ShowDisplaySize(bool show)
        {
            m_showDisplaySize = show;
        }

        private bool m_showBinDisplay;
        public void ShowBinDisplay(bool show)
        {
            // Controls only whether the View Bitmap item appears for text-box cells.
            m_showBinDisplay = show;
        }

        protected override void OnCreateControl()
        {
            //This call should always be placed first in any overridden
            //OnCreateControl method for proper initialization
            base.OnCreateControl();

            // Always want to reset this value, otherwise it can persist,
            // even if user closes screen and goes to other screens
            this.CutPaste.ClipboardFlags = GridClipboardFlags.DefaultCopy;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            //To allow keyboard input to be recognized
            //OnKeyDown&OnKeyPress usually are not called by .NET controls
            if (e.KeyValue == Convert.ToInt32('C') || e.KeyValue == Convert.ToInt32('c'))
            {
                // Ctrl+C is handled on key up with the same flag sequence as HDTCopy, and the
                // event is marked handled before the base handler runs.
                if (e.Control)
                {
                    // Copy from selected rows.  Run this before copying data to the clipboard.
                    this.CutPaste.ClipboardFlags = (GridClipboardFlags.DisplayTextBoxOnCopyAndPaste | 
                        GridClipboardFlags.CopyCurEditTextBoxContent);
                    
                    // Clipboard now contains the list of selected rows
                    this.CutPaste.Copy();
                    
                    // Restore flags to default
                    this.CutPaste.ClipboardFlags = GridClipboardFlags.DefaultCopy;
                    e.Handled = true;
                }
            }
            base.OnKeyUp(e);
        }

        #region Find

        /// <summary>
        /// Records the direction of the last search so that a change of direction can adjust the
        /// start column.
        /// </summary>
        private enum DIR
        {
            INIT = 0,
            DOWN = 1,
            UP = 2
        }

        /// <summary>
        /// The search position persists between calls and starts at (1,1). ResetFindCurrent
        /// restores the position but leaves the recorded direction as it is.
        /// </summary>
        private int m_currentFindRow = 1;
        private int m_currentFindCol = 1;
        private DIR m_currentFindDir = DIR.INIT;

        public void ResetFindCurrent()
        {
            m_currentFindRow = 1;
            m_currentFindCol = 1;
        }

        /// <summary>
        /// Scans cells in row-major order from the stored position, wrapping to the next or
        /// previous row at a column end, until it finds a match or leaves the grid. Searching down
        /// wraps to column 1 and stops after row RowCount. Searching up wraps to ColCount and also
        /// visits column 0 and row 0.
        /// </summary>
        public bool FindNextInGrid(string searchString, bool matchCase, bool searchDown, bool highlightCellOnly)
        {
            bool foundMatch = false;
            int findRow = 0;
            int findCol = 0;

            SetCurrentFindDir(searchDown, highlightCellOnly);
            findRow = m_currentFindRow;
            findCol = m_currentFindCol;
            while (((searchDown && findCol <= ColCount && findRow <= RowCount) ||
                    (!searchDown && findCol >= 0 && findRow >= 0)) &&
                    !foundMatch)
            {
                foundMatch = IsCellMatching(findRow, findCol, searchString, matchCase, highlightCellOnly);
                // At a row end the position jumps to the next row's start or the previous row's
                // end. For example, with ColCount 3 searching down from (2,3), the cell (2,3) is
                // checked and the search then moves to (3,1).
                if ((!searchDown && findCol == 0) || (searchDown && findCol == ColCount))
                {
                    SwitchEndPosition(ref findRow, ref findCol, searchDown);
                }
                else if (searchDown)
                {
                    findCol++;
                }
                else
                {
                    findCol--;
                }
            }

            if (foundMatch)
            {
                // The loop has already stepped past the matched cell. In row-highlight mode the
                // position jumps to the start of the next row, unless it already sits there, so
                // the same row is not matched again. For example, a match at (2,2) going down
                // leaves column 3, which then becomes (3,1).
                if (!highlightCellOnly && (((searchDown && findCol != 1) || (!searchDown && findCol != ColCount))))
                {
                    SwitchEndPosition(ref findRow, ref findCol, searchDown);
                }
                // The position is saved only on a match; a failed search leaves it unchanged, so
                // the next call starts from the same place.
                m_currentFindRow = findRow;
                m_currentFindCol = findCol;
            }

            return foundMatch;
        }

        /// <summary>
        /// Moves down to column 1 of the next row, or up to column ColCount of the previous row.
        /// </summary>
        private void SwitchEndPosition(ref int findRow, ref int findCol, bool searchDown)
        {
            if (searchDown)
            {
                findCol = 1;
                findRow = findRow + 1;
            }
            else
            {
                findCol = ColCount;
                findRow = findRow - 1;
            }
        }

        private void SetCurrentFindDir(bool searchDown, bool highlightCellOnly)
        {
            DIR newDir;
            if (searchDown == true)
            {
                newDir = DIR.DOWN;
            }
            else
            {
                newDir = DIR.UP;
            }

            // The first search after start-up has no previous direction and is not adjusted. A
            // reversal shifts the stored column one step in the new direction, within columns 0 to
            // ColCount.
            if (m_currentFindDir != DIR.INIT && (newDir != m_currentFindDir))
            {
                if (searchDown && m_currentFindCol <= (ColCount - 1))
                {
                    m_currentFindCol += 1;
                }
                else if (!searchDown && m_currentFindCol >= 1)
                {
                    m_currentFindCol -= 1;
                }
            }

            m_currentFindDir = newDir;
        }

        private bool IsCellMatching(int findRow, int findCol, string searchString, bool matchCase, bool highlightCellOnly)
        {
            string cellText;
            bool foundMatch = false;

            if (findRow >= 0 && findRow <= RowCount &&
                findCol >= 0 && findCol <= ColCount)
            {
                // Check boxes are matched on their description, because their Text holds the check
                // state.
                if (this[findRow, findCol].Tag is HDTGridCheckBoxObject)
                {
                    cellText = this[findRow, findCol].Description;
                }
                else
                {
                    cellText = this[findRow, findCol].Text;
                }

                // Substring search; case-insensitive matching compares uppercased copies. An empty
                // search string matches every visible cell, because IndexOf("") returns 0.
                if ((matchCase && cellText.IndexOf(searchString) > -1) || 
                    (!matchCase && cellText.ToUpper().IndexOf(searchString.ToUpper()) > -1))
                {
                    // Cells in hidden rows or columns are never counted as matches, even when
                    // their text contains the string.
                    if (!this.HideCols[findCol] && !this.HideRows[findRow])
                    {
                        foundMatch = true;
                        // A match scrolls the cell into view and replaces the selection with
                        // either that single cell or its whole row.
                        ScrollCellInView(findRow, findCol);
                        Selections.Clear();
                        if (highlightCellOnly)
                        {
                            Selections.Add(GridRangeInfo.Cell(findRow, findCol));
                        }
                        else
                        {
                            Selections.Add(GridRangeInfo.Row(findRow));
                        }
                    }
                }
            }
            return foundMatch;
        }

        #endregion
    }
}
