/*
 * Lets the user edit the "if" and "then" clauses for one register index in two grids, one clause
 * per row, and passes the result to the controller when OK is clicked. The controller supplies
 * each row's cell objects, and SetCellInGrid turns them into combo boxes, drop-down check lists,
 * an encoding drop-down or an address-mask cell, filling columns left to right from the item
 * column. A single encoding grid serves as the drop-down of the encoding column in both clause
 * grids, and its Tag records which clause grid it last served. Choosing a combo-box value fetches
 * that row's extra cells from the controller, recolours the row and updates any other row that
 * shows the same item. Each clause added through AddNewRowObjectToGrid is followed by an "add"
 * row.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.DropDownCheckList;
using LANLETRA.HDT.HDTLib.HTTrace;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using log4net;

namespace LANLETRA.HDT.Features.HTTraceDefinition {

	public partial class ClauseDefinition : Form {

		/// <summary>
		/// Supplies clause objects, extra cells and text colours, and receives the final
		/// selections.
		/// </summary>
		private HTTDefinitionController m_controller = null;
		/// <summary>
		/// Passed to every controller call. CurrentCellChanged colours a value of 0 as CAPTURE
		/// without changing this field.
		/// </summary>
		private HTDConstants.REG_INDEX m_registerIndex = HTDConstants.REG_INDEX.START;
		private System.Windows.Forms.Panel panelIf;
		private System.Windows.Forms.Panel panelThen;
		private System.Windows.Forms.Panel panelIfThen;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Panel panelLabelThen;
		private System.Windows.Forms.Label labelIf;
		private System.Windows.Forms.Panel panelLabelIf;
		private System.Windows.Forms.Splitter splitterIfThen;
		private HDTLib.HDTGridControl ifGridControl;
		private HDTLib.HDTGridControl thenGridControl;
		/// <summary>
		/// Built in the constructor, not by the designer. This one instance is the encoding
		/// drop-down for both clause grids, so its cells are rewritten each time an encoding
		/// drop-down opens.
		/// </summary>
		private Syncfusion.Windows.Forms.Grid.GridControl encodingGridControl;
		private System.Windows.Forms.Splitter splitterButtons;
		private System.Windows.Forms.Label labelThen;
		private System.Windows.Forms.Button buttonOK;


		/// <summary>
		/// Column numbers of both clause grids. The designer sets ColCount to 8, so ADDREM is the
		/// last column, and every loop bounded by "&lt; ColCount" skips the add/remove buttons.
		/// </summary>
		private enum COL {
			OP = 1,
			ITEM = 2,
			CONTROL = 3,
			REGBITS = 4, 
			PKTTYPES = 5,
			ENC = 6,
			ADDR = 7,
			ADDREM = 8,
		}

		private System.ComponentModel.Container components = null;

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
        /// The if grid fills the upper panel and the then grid docks at the bottom, with a splitter
        /// between them. Both grids have 8 columns, load their first cell data from the form's
        /// resources, and route current-cell, button and drop-down events to the handlers at the
        /// end of the class.
        /// </summary>
        private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ClauseDefinition));
			this.panelLabelThen = new System.Windows.Forms.Panel();
			this.labelThen = new System.Windows.Forms.Label();
			this.panelIf = new System.Windows.Forms.Panel();
			this.ifGridControl = new HDTLib.HDTGridControl();
			this.panelLabelIf = new System.Windows.Forms.Panel();
			this.labelIf = new System.Windows.Forms.Label();
			this.panelThen = new System.Windows.Forms.Panel();
			this.thenGridControl = new HDTLib.HDTGridControl();
			this.panelIfThen = new System.Windows.Forms.Panel();
			this.splitterIfThen = new System.Windows.Forms.Splitter();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.splitterButtons = new System.Windows.Forms.Splitter();
			this.buttonOK = new System.Windows.Forms.Button();
			this.panelLabelThen.SuspendLayout();
			this.panelIf.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ifGridControl)).BeginInit();
			this.panelLabelIf.SuspendLayout();
			this.panelThen.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.thenGridControl)).BeginInit();
			this.panelIfThen.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLabelThen
			// 
			this.panelLabelThen.Controls.Add(this.labelThen);
			this.panelLabelThen.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelLabelThen.Location = new System.Drawing.Point(0, 0);
			this.panelLabelThen.Name = "panelLabelThen";
			this.panelLabelThen.Size = new System.Drawing.Size(836, 24);
			this.panelLabelThen.TabIndex = 3;
			// 
			// labelThen
			// 
			this.labelThen.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelThen.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelThen.Location = new System.Drawing.Point(0, 0);
			this.labelThen.Name = "labelThen";
			this.labelThen.Size = new System.Drawing.Size(836, 24);
			this.labelThen.TabIndex = 0;
			this.labelThen.Text = "Then ";
			this.labelThen.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// panelIf
			// 
			this.panelIf.Controls.Add(this.ifGridControl);
			this.panelIf.Controls.Add(this.panelLabelIf);
			this.panelIf.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelIf.Location = new System.Drawing.Point(0, 0);
			this.panelIf.Name = "panelIf";
			this.panelIf.Size = new System.Drawing.Size(840, 154);
			this.panelIf.TabIndex = 7;
			// 
			// ifGridControl
			// 
			this.ifGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectAll;
			this.ifGridControl.ColCount = 8;
			this.ifGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("ifGridControl.Data")));
			this.ifGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Standard;
			this.ifGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.ifGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ifGridControl.Location = new System.Drawing.Point(0, 24);
			this.ifGridControl.Name = "ifGridControl";
			this.ifGridControl.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.ifGridControl.Properties.RowHeaders = false;
			this.ifGridControl.RowCount = 2;
			this.ifGridControl.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.ifGridControl.Size = new System.Drawing.Size(840, 130);
			this.ifGridControl.TabIndex = 4;
			this.ifGridControl.Text = "gridControl1";
			this.ifGridControl.CurrentCellChanged += new System.EventHandler(this.ifGridControl_CurrentCellChanged);
			this.ifGridControl.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.ifGridControl_CellButtonClicked);
			this.ifGridControl.CurrentCellShowingDropDown += new Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventHandler(this.ifGridControl_CurrentCellShowingDropDown);
			// 
			// panelLabelIf
			// 
			this.panelLabelIf.Controls.Add(this.labelIf);
			this.panelLabelIf.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelLabelIf.Location = new System.Drawing.Point(0, 0);
			this.panelLabelIf.Name = "panelLabelIf";
			this.panelLabelIf.Size = new System.Drawing.Size(840, 24);
			this.panelLabelIf.TabIndex = 3;
			// 
			// labelIf
			// 
			this.labelIf.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelIf.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelIf.Location = new System.Drawing.Point(0, 0);
			this.labelIf.Name = "labelIf";
			this.labelIf.Size = new System.Drawing.Size(840, 24);
			this.labelIf.TabIndex = 1;
			this.labelIf.Text = "If";
			this.labelIf.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// panelThen
			// 
			this.panelThen.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelThen.Controls.Add(this.thenGridControl);
			this.panelThen.Controls.Add(this.panelLabelThen);
			this.panelThen.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelThen.Location = new System.Drawing.Point(0, 157);
			this.panelThen.Name = "panelThen";
			this.panelThen.Size = new System.Drawing.Size(840, 160);
			this.panelThen.TabIndex = 8;
			// 
			// thenGridControl
			// 
			this.thenGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectAll;
			this.thenGridControl.ColCount = 8;
			this.thenGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("thenGridControl.Data")));
			this.thenGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Standard;
			this.thenGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.thenGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.thenGridControl.Location = new System.Drawing.Point(0, 24);
			this.thenGridControl.Name = "thenGridControl";
			this.thenGridControl.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.thenGridControl.Properties.RowHeaders = false;
			this.thenGridControl.RowCount = 2;
			this.thenGridControl.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.thenGridControl.Size = new System.Drawing.Size(836, 132);
			this.thenGridControl.TabIndex = 4;
			this.thenGridControl.Text = "gridControl2";
			this.thenGridControl.CurrentCellChanged += new System.EventHandler(this.thenGridControl_CurrentCellChanged);
			this.thenGridControl.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.thenGridControl_CellButtonClicked);
			this.thenGridControl.CurrentCellShowingDropDown += new Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventHandler(this.thenGridControl_CurrentCellShowingDropDown);
			// 
			// panelIfThen
			// 
			this.panelIfThen.Controls.Add(this.panelIf);
			this.panelIfThen.Controls.Add(this.splitterIfThen);
			this.panelIfThen.Controls.Add(this.panelThen);
			this.panelIfThen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelIfThen.Location = new System.Drawing.Point(0, 0);
			this.panelIfThen.Name = "panelIfThen";
			this.panelIfThen.Size = new System.Drawing.Size(840, 317);
			this.panelIfThen.TabIndex = 9;
			// 
			// splitterIfThen
			// 
			this.splitterIfThen.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterIfThen.Location = new System.Drawing.Point(0, 154);
			this.splitterIfThen.Name = "splitterIfThen";
			this.splitterIfThen.Size = new System.Drawing.Size(840, 3);
			this.splitterIfThen.TabIndex = 9;
			this.splitterIfThen.TabStop = false;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(96, 328);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// splitterButtons
			// 
			this.splitterButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterButtons.Location = new System.Drawing.Point(0, 317);
			this.splitterButtons.MinExtra = 100;
			this.splitterButtons.MinSize = 75;
			this.splitterButtons.Name = "splitterButtons";
			this.splitterButtons.Size = new System.Drawing.Size(840, 40);
			this.splitterButtons.TabIndex = 10;
			this.splitterButtons.TabStop = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(8, 328);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 11;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.okButton_Click);
			// 
			// ClauseDefinition
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(840, 357);
			this.ControlBox = false;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.panelIfThen);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.splitterButtons);
			this.Name = "ClauseDefinition";
			this.ShowInTaskbar = false;
			this.Text = "Clause Definition";
			this.panelLabelThen.ResumeLayout(false);
			this.panelIf.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ifGridControl)).EndInit();
			this.panelLabelIf.ResumeLayout(false);
			this.panelThen.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.thenGridControl)).EndInit();
			this.panelIfThen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Order matters here. The encoding grid must exist before AddDropDownGrid embeds it, and
		/// both "GridADropCell" models must be registered before Initialize fills cells of that
		/// type.
		/// </summary>
		public ClauseDefinition(HTTDefinitionController controller, HTDConstants.REG_INDEX registerIndex) {
			InitializeComponent();
			m_controller = controller;
			m_registerIndex = registerIndex;
 			encodingGridControl = new GridControl();
 			encodingGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectAll;
 			encodingGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Standard;
 			encodingGridControl.Properties.RowHeaders = false;
 			encodingGridControl.Size = new Size(292, 117);
 			encodingGridControl.TabIndex = 1;
 			// Six rows: four bit rows, a blank spacer and a row with OK and Cancel, as
 			// InitEncodingDropDown lays them out.
 			encodingGridControl.RowCount = 6;
 			encodingGridControl.ColCount = 2;
 			encodingGridControl[0,1].Text = "Bit";
 			encodingGridControl[0,2].Text = "Values";
 			encodingGridControl.CellButtonClicked += new GridCellButtonClickedEventHandler(this.encodingGridControl_CellButtonClicked);

 			AddDropDownGrid(ifGridControl);
			AddDropDownGrid(thenGridControl);

			Initialize();
		}


		/// <summary>
		/// Registers the "GridADropCell" model, whose drop-down hosts the shared encoding grid. The
		/// ContainsKey check stops a second call on the same grid from adding the name twice.
		/// Clicking a cell now only makes it current, instead of the select-all behaviour set by
		/// the designer.
		/// </summary>
		private void AddDropDownGrid(HDTGridControl grid) {
			// add an encoding dropdowngrid to both if and thenGrids
			DropDownGridCellModel dropDownModel = new DropDownGridCellModel(grid.Model);
			dropDownModel.EmbeddedGrid = encodingGridControl;
			if (!grid.CellModels.ContainsKey("GridADropCell"))
			grid.CellModels.Add("GridADropCell", dropDownModel);
			grid.ShowCurrentCellBorderBehavior = GridShowCurrentCellBorder.VisibleKeyboardFocus;
			grid.ActivateCurrentCellBehavior = GridCellActivateAction.SetCurrent;
		}

		/// <summary>
		/// SetColHeaders must run after SetupClauses, because it blanks row 1's operator cell,
		/// which AddNewRowObjectToGrid set to OR or AND. A null then list hides the then grid and
		/// picks the stop caption instead of the capture caption.
		/// </summary>
		private void Initialize() {
			ArrayList firstIfObjects = m_controller.GetIfComboBoxObjects((HTDConstants.REG_INDEX) m_registerIndex);
			ArrayList firstThenObjects = m_controller.GetThenComboBoxObjects((HTDConstants.REG_INDEX) m_registerIndex);
			SetupClauses(ifGridControl, firstIfObjects);
			SetupClauses(thenGridControl, firstThenObjects);

			if (firstThenObjects == null) {
				labelThen.Text += HTDConstants.STOP_THEN_STRING;
			}
			else {
				labelThen.Text += HTDConstants.THEN_CAPTURE_STRING;
			}
			SetColHeaders(ifGridControl);
			SetColHeaders(thenGridControl);
		}

		private void SetColHeaders(HDTGridControl grid) {
			grid[0, (int) COL.OP].Text = HTDConstants.COLNAME_OP;
			grid[0, (int) COL.ITEM].Text = HTDConstants.COLNAME_ITEM;
			grid[0, (int) COL.CONTROL].Text = HTDConstants.COLNAME_CONTROL;
			grid[0, (int) COL.REGBITS].Text = HTDConstants.COLNAME_REGBITS; 
			grid[0, (int) COL.PKTTYPES].Text = HTDConstants.COLNAME_PKTTYPES;
			grid[0, (int) COL.ENC].Text = HTDConstants.COLNAME_ENC;
			grid[0, (int) COL.ADDR].Text = HTDConstants.COLNAME_ADDR;
			grid[0, (int) COL.ADDREM].Text = HTDConstants.COLNAME_ADDREM;
			// The first clause has no clause before it to join, so its operator cell is static and
			// empty.
			grid[1, (int) COL.OP].CellType = "Static";
			grid[1, (int) COL.OP].Text = "";
			FormUtilities.ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);
		}

		/// <summary>
		/// A null list hides the grid but still reaches the colour loop below. Otherwise the grid
		/// is cut to one row and columns CONTROL to ADDR are hidden; SetCellInGrid later unhides
		/// only the columns a row uses. Each row object fills the current last row and appends a
		/// new add row. Example: two objects leave RowCount at 3, with clauses in rows 1 and 2 and
		/// the add row in row 3.
		/// </summary>
		private void SetupClauses(HDTGridControl gridControl, ArrayList gridObjects) {
			if (gridObjects == null) {
				gridControl.Visible = false;
			}
			else {
				// set row count to 1, rows will be added next
				gridControl.RowCount = 1;

				// hide all arguments that are not part of 1st row
				for (int currentCol = (int) COL.CONTROL; currentCol < gridControl.ColCount; currentCol++) 
					gridControl.HideCols[currentCol] = true;

				// set grid with 1st row elements, also set add remove button
				foreach(ArrayList gridObject in gridObjects) 
					AddNewRowObjectToGrid(gridControl, gridObject);
			}
			// The bound is inclusive, so the trailing add row is coloured too.
			for (int i = 1; i <= gridControl.RowCount; i++)
				SyncColors(gridControl, i, m_registerIndex);
		}	

		/// <summary>
		/// The button always ends up in column ColCount (ADDREM). For an add button the loop walks
		/// bColIndex from OP up to ColCount and makes every other cell static, so only the button
		/// on that row reacts. A remove button leaves the row's other cells unchanged.
		/// </summary>
		protected void SetupAddRemButtonCell(HDTGridControl grid, int nRow, string strText) {
			int bColIndex = grid.ColCount;
			if (strText == HTDConstants.ADD_BUTTON_STRING) { // this is an add button
				bColIndex = (int) COL.OP;		  // so don't allow it to span the grid, and set as static for selection purposes.
				for(; bColIndex < grid.ColCount; bColIndex++) 
					grid[nRow, bColIndex].CellType = "Static";
			}
			grid[nRow, bColIndex].Description = strText;			
			grid[nRow, bColIndex].CellAppearance = GridCellAppearance.StaticRaised;
		}

		/// <summary>
		/// Fills the current last row (the add row, or row 1 on a fresh grid) with a clause: a
		/// remove button, object n in column n + 2, and an operator, AND in the then grid and OR in
		/// the if grid. It then appends a row, makes it the add row and copies row 1's item
		/// background into it. A null or empty list changes nothing.
		/// </summary>
		private void AddNewRowObjectToGrid(HDTGridControl grid, ArrayList gridObjects) {
			if (gridObjects != null && gridObjects.Count != 0) {
				SetupAddRemButtonCell(grid, grid.RowCount, HTDConstants.REM_BUTTON_STRING);

				for(int objIndex = 0; objIndex < gridObjects.Count; objIndex++) 
					SetCellInGrid(grid, gridObjects[objIndex], grid.RowCount, objIndex + (int) COL.ITEM);

				if (grid.Equals(thenGridControl))
					grid[grid.RowCount, (int) COL.OP].Text = HTDConstants.OP_AND;
				else
					grid[grid.RowCount, (int) COL.OP].Text = HTDConstants.OP_OR;
				grid.RowCount += 1;         
				SetupAddRemButtonCell(grid, grid.RowCount, HTDConstants.ADD_BUTTON_STRING);
				for (int i = (int) COL.OP; i < grid.ColCount; i++) 
					grid[grid.RowCount, i].BackColor = grid[1, (int) COL.ITEM].BackColor; // sync op, etc with item column.
			}
		}

		/// <summary>
		/// Acts only on clicks in ADDREM. Add asks the controller for an object for index RowCount
		/// - 1, which is the number of clause rows, and fills the add row with it. Remove blanks
		/// the item's combo text and the row from ITEM on. The row is deleted only while more than
		/// one clause remains (RowCount &gt; 2), so the last clause is emptied instead of removed.
		/// </summary>
		private void AddRemoveFromGrid(int row, int col, HDTGridControl grid) {
			if (col == (int) COL.ADDREM) { // col 8 is for +/-
				if (grid[row, col].Description == HTDConstants.ADD_BUTTON_STRING) { // this is an add
					if (grid.Equals(ifGridControl))
						AddNewRowObjectToGrid(grid, m_controller.GetNewIfComboBoxObject(m_registerIndex, grid.RowCount - 1));
					else 
						AddNewRowObjectToGrid(grid, m_controller.GetNewThenComboBoxObject(m_registerIndex, grid.RowCount - 1));
				}
				else { // this is a remove
					(grid[row, (int)COL.ITEM].Tag as HDTGridComboBoxObject).ComboBoxText = "";
					ClearExtraSettings(grid, row, (int) COL.ITEM);
					if (grid.RowCount > 2) {
						grid.Rows.RemoveRange(row, row);
						// RemoveRange(row, row) deletes just that row. If it was row 1, the next
						// clause moves up and its operator must be blanked.
						grid[1, (int) COL.OP].Text = "";
					}	
				}
				FormUtilities.ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);

			}
		}
		/// <summary>
		/// Converts both grids to plain lists and hands them to the controller for this register. A
		/// hidden grid contributes an empty list.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e) {
			ArrayList ifExtraCellsList = CreateGridExtraList(ifGridControl);
			ArrayList thenExtraCellsList = CreateGridExtraList(thenGridControl);
			m_controller.ChangeSelections(m_registerIndex, ifExtraCellsList, thenExtraCellsList );
		}

		/// <summary>
		/// Returns one list per clause row, covering rows 1 to RowCount - 1 so the add row is
		/// skipped. Each list has six entries: the item text, the CONTROL, REGBITS, PKTTYPES and
		/// ENC texts, and the ADDR cell's Tag.
		/// </summary>
		private ArrayList CreateGridExtraList(HDTGridControl grid) {
			ArrayList returnList = new ArrayList();
			if (grid.Visible) {
				ArrayList tmpList;
				for (int i = 1; i < grid.RowCount; i++) {
					tmpList = new ArrayList();
					tmpList.Add(grid[i, (int) COL.ITEM].Text);

					// start at 3 (2nd col w/extra info), discard ref col 2 which is current combobox selection
					// discard 8 add remove col
					for (int j = (int) COL.CONTROL; j < grid.ColCount; j++) {
						if (j == (int) COL.ADDR) 
							tmpList.Add(grid[i, j].Tag); // for user CellType, there is no Text
						else
							tmpList.Add(grid[i, j].Text);
					}
					returnList.Add(tmpList);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Shared by both grids. If the current cell is a combo box, its Tag is an
		/// HDTGridComboBoxObject or the "ComboBox" marker from SetAsComboBox, and the selection
		/// read from the sender goes to gridHandleComboBoxSelection. In every case the row's item
		/// object is marked dirty and redrawn, the row is recoloured, and UpdateTriggers runs for
		/// that row against both grids.
		/// </summary>
		private void CurrentCellChanged(HDTGridControl grid, object sender) { 

			string cellChoice;
			int selectedIndex;

			object currentCellTag = grid[grid.CurrentCell.RowIndex, grid.CurrentCell.ColIndex].Tag;
			int currentRow = grid.CurrentCell.RowIndex;
			int currentCol = grid.CurrentCell.ColIndex;

			HDTGridComboBoxObject mainGridCellObject = grid[currentRow, (int) COL.ITEM].Tag as HDTGridComboBoxObject;
			// check to see if CurrentCell is a ComboBox
			if (currentCellTag is HDTGridComboBoxObject || "ComboBox".Equals(currentCellTag)) { 
				cellChoice = FormUtilities.GetComboBoxText(sender); // get text from combobox
				selectedIndex = FormUtilities.GetComboBoxIndex(sender);
				gridHandleComboBoxSelection(grid, currentRow, currentCol, cellChoice, selectedIndex);
			}
			mainGridCellObject.DataState = VALUE_STATUS.DIRTY;
			mainGridCellObject.RefreshView();
			HTDConstants.REG_INDEX regIndex = m_registerIndex; 
			if (m_registerIndex == 0) // set to capture initially, user can override by combobox
				regIndex = HTDConstants.REG_INDEX.CAPTURE;
			SyncColors(grid, currentRow, regIndex);
			UpdateTriggers(grid, currentRow, ifGridControl);
			UpdateTriggers(grid, currentRow, thenGridControl);
			FormUtilities.ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);
		}

		/// <summary>
		/// Unhides the target column, then picks the cell kind. A grid combo object is added
		/// directly. An ArrayList is routed by its first element: "Command Trigger", "ExtraInfo",
		/// or anything else for a drop-down check list. Other object types leave the column visible
		/// but unset.
		/// </summary>
		private void SetCellInGrid(HDTGridControl grid, Object gridObject, int row, int col) {
			grid.HideCols[col] = false;
			if (gridObject is HDTGridComboBoxObject) { 
				grid.AddHDTGridObject(row, col, gridObject as HDTGridComboBoxObject);
			}
			else if (gridObject is ArrayList) {
				ArrayList list = gridObject as ArrayList;
				if (list[0].Equals("Command Trigger")) 
				    SetAsTrigger(list, row, col, grid);
				else if (list[0].Equals("ExtraInfo")) 
					SetAsTriggerAddress(list, row, col, grid);				
				else	
					SetAsDropDownCheckList(gridObject as ArrayList, row, col, grid); 
			}
		}

		/// <summary>
		/// Copies the item cell's background to OP and to ITEM through ADDR. The controller's text
		/// colour is applied to ITEM through ADDR unless it is Color.Empty. ADDREM is not touched.
		/// </summary>
		private void SyncColors(HDTGridControl grid, int row, HTDConstants.REG_INDEX registerIndex) {
			Color anotherColor = grid[row, (int) COL.ITEM].BackColor; // to preserve alt row colors
			Color textColor = m_controller.GetTextColor(registerIndex, grid[row, (int) COL.ITEM].Tag as HDTGridComboBoxObject);
			grid[row, (int) COL.OP].BackColor = anotherColor;
			for (int i = (int) COL.ITEM; i < grid.ColCount; i++) {
 				grid[row, i].BackColor = anotherColor;
 				if (textColor != Color.Empty) 
 					grid[row, i].TextColor = textColor; 
			}
		}
	 

		/// <summary>
		/// Asks the controller, using the if or then variant, which extra cells follow the chosen
		/// text, and places them at col + 1, col + 2 and so on. If there are none, the row is
		/// cleared from col + 1. It then looks for another row with the same item, first in the if
		/// grid and then in the then grid, and runs UpdateTriggers on the first match. Nothing
		/// happens if text or grid is null.
		/// </summary>
		private void gridHandleComboBoxSelection(HDTGridControl grid, int row, int col, String text, int index) {
			ArrayList additionalCellList = new ArrayList();
			int foundRow = 0;
			if (text != null && grid != null) {
				if (grid.Equals(ifGridControl)) {
					m_controller.AddExtraCells(m_registerIndex, ref additionalCellList, text);
				}
				else 
					m_controller.AddExtraThenCells(m_registerIndex, ref additionalCellList, text);

				if (additionalCellList != null && additionalCellList.Count != 0) {
					for (int i = 1; i <= additionalCellList.Count; i++) { 
						SetCellInGrid(grid, additionalCellList[i-1], row, col + i);
					} 
				}
				else { // clear extra cell settings of this row
					ClearExtraSettings(grid, row, col + 1);
				}
				if (IsTriggerPresent(ifGridControl, row, text, grid, ref foundRow)) { 
					UpdateTriggers(ifGridControl, foundRow, grid);
				} else 
					if (IsTriggerPresent(thenGridControl, row, text, grid, ref foundRow)) 
						UpdateTriggers(thenGridControl, foundRow, grid);
			}
		}

		/// <summary>
		/// Scans rows 1 to RowCount, add row included, comparing column 2 (ITEM) with text and
		/// skipping the row being edited. foundRow holds the first match; with no match it ends at
		/// RowCount + 1.
		/// </summary>
		private bool IsTriggerPresent(HDTGridControl grid, int newRow, String text, HDTGridControl newGrid, ref int foundRow) {
			for (foundRow = 1; foundRow <= grid.RowCount; foundRow++) {
				if (grid[foundRow, 2].Text == text) 
					if (!grid.Equals(newGrid) || foundRow != newRow) // make sure its not the same one we're looking at
						return true;
			}
			return false;
		}

		/// <summary>
		/// Blanks cells from col up to ADDR and resets each one except ITEM to a text-box type, so
		/// the ITEM combo box survives.
		/// </summary>
		private void ClearExtraSettings(HDTGridControl grid, int row, int col) {
			for (int i = col; i < grid.ColCount; i++) {
				grid[row, i].Text = "";
				if (i != (int) COL.ITEM)
 					grid[row, i].CellType = "HDTGridTextBoxObject";
			}
		}
		/// <summary>
		/// Expects the "ExtraInfo" title followed by five entries: the encoding list, an entry that
		/// is skipped, the compound-expression value as a decimal string, the mask default and the
		/// literal elements. Encodings go in col and, if the value is non-zero, an address mask in
		/// col + 1. Any other length clears the row from col. The list is changed in place.
		/// </summary>
		private void SetAsTriggerAddress(ArrayList list, int row, int col, HDTGridControl grid) {
			list.RemoveRange(0, 1); // get rid of "ExtraInfo" title
			if (list.Count == 5) {
				grid.HideCols[col] = false;
				grid.HideCols[col + 1] = false;
				SetAsEncodings(list[0] as ArrayList, row, col, grid);
				list.RemoveRange(0, 2); 
				int cexp = Convert.ToInt32((string) list[0], 10); // compound expression
				if (cexp != 0) { 
					col += 1;
					string cellModelID = "AddressMask";
					string defaultValue = list[1] as string;
					string litElements = list[2] as string;
					// The "AddressMask" model is built once per grid from the first row's values,
					// so for later rows the renderer is reset to this row's values below.
					bool modelExists = grid.CellModels.ContainsKey(cellModelID);
					if (!modelExists)
						grid.CellModels.Add(cellModelID, new AddrMaskUserCellModel(grid.Model, new AddressMask(cexp, defaultValue, litElements)));

					// The renderer is reached through CurrentCell, so the current cell must sit on
					// the mask cell before it is read or reset.
					grid.CurrentCell.MoveTo(row, col); // move to correct cell
					grid[row, col].CellType = cellModelID;
					// need to set values in celltype to match dialog box, if it exists
					if (modelExists) { 
						(grid.CurrentCell.Renderer as AddrMaskUserCellRenderer).ResetValues(defaultValue, litElements);
					} 
					grid[row, col].Tag = (grid.CurrentCell.Renderer as AddrMaskUserCellRenderer).CurrentValues;
					grid[row, col].Text = (grid.CurrentCell.Renderer as AddrMaskUserCellRenderer).MaskedValue;
				} 
				// If a mask was set, col is now the mask column and this clears what follows it.
				// Otherwise it clears the unused mask column.
				ClearExtraSettings(grid, row, col+1);
			}
			else ClearExtraSettings(grid, row, col);
		}

		/// <summary>
		/// Expects the "Command Trigger" title and six entries: packet list, command list,
		/// "ExtraInfo", enum choices, selected enum and address list. With col = 3 (CONTROL),
		/// packets go to 3, commands to 4 and the enum combo to 5, then encodings to 6 (ENC) and
		/// the mask to 7 (ADDR). The check lists clear everything to their right, so later cells
		/// must be set after them. Other lengths leave the row unchanged.
		/// </summary>
		private void SetAsTrigger(ArrayList list, int row, int col, HDTGridControl grid) {
			int i = 0;
			list.RemoveRange(0, 1); // get rid of "Command Trigger" title
			if (list.Count == 6) {
				ArrayList packetList = list[i] as ArrayList;
				SetAsDropDownCheckList(packetList, row, col + i, grid);
				i++;
				ArrayList cmdList = list[i] as ArrayList;
				SetAsDropDownCheckList(cmdList, row, col + i, grid);
				i++;
				// After this, the enum list is at index 2 and the address list at index 4, which
				// the indexing below relies on.
				list.RemoveAt(i);  // remove "ExtraInfo" title
				StringCollection enumList = list[i] as StringCollection;
				grid.HideCols[col + i] = false; 
				string selected = list[i + 1] as string;
				SetAsComboBox(selected, enumList, row, col + i, grid);
 
				i += 2;
				ArrayList rdAddrList = list[i] as ArrayList;
				// i is 4 here, so the address cells start at col + 3.
				SetAsTriggerAddress(rdAddrList, row, col + i - 1, grid);
			}
		}
		/// <summary>
		/// Expects two choices per bit, optionally followed by the current value string. An even
		/// count means no value was given, so "" is appended: 8 entries become 9 with "" as the
		/// value. The Tag tells the encoding grid's button handler which clause grid to write to.
		/// </summary>
		private void SetAsEncodings(ArrayList encodingList, int row, int col, HDTGridControl grid) {
			if (encodingList != null) {
				if (encodingList.Count % 2 == 0)
					encodingList.Add("");
				string vals = encodingList[encodingList.Count - 1] as string;
 				InitEncodingDropDown(encodingList, vals);
				grid[row, col].Text = vals;
				encodingGridControl.Tag = grid; 
				grid[row, col].CellType = "GridADropCell";
			}
			else ClearExtraSettings(grid, row, col);
		}
 
		/// <summary>
		/// Shows item if it is one of the choices, otherwise the first choice. The "ComboBox" Tag
		/// lets CurrentCellChanged recognise the cell. With no choices the cell is blanked and,
		/// unless it is ITEM, reset to a text box.
		/// </summary>
		private void SetAsComboBox(string item, StringCollection choiceList, int row, int col, HDTGridControl grid) {
			if (choiceList != null && choiceList.Count > 0) { 
				grid[row, col].Tag = "ComboBox"; // so we reuse it 
				grid[row, col].CellType = "ComboBox";
				grid[row, col].ChoiceList = choiceList;
				int i = choiceList.IndexOf(item);
				if (item != null && i > -1)  
					grid[row, col].Text = choiceList[i];
				else 
					grid[row, col].Text = choiceList[0];
				grid[row, col].ExclusiveChoiceList = true;
			}
			else {
				grid[row, col].Text = "";
				if (col != (int) COL.ITEM)
					grid[row, col].CellType = "HDTGridTextBoxObject";	
			}
		}

		/// <summary>
		/// list[0] is skipped, list[1] names the cell model and list[2] is the default text; the
		/// remaining entries become the choices. A model is registered only the first time its name
		/// appears in a grid, so later lists with that name reuse the first choices. The list is
		/// changed in place.
		/// </summary>
		private void SetAsDropDownCheckList(ArrayList list, int row, int col, HDTGridControl grid) { 
			string userCellID = (string) list[1];
			string userDefault = (string) list[2];
			list.RemoveRange(0, 3);
			grid.HideCols[col] = false;
			if (!grid.CellModels.ContainsKey(userCellID))
				grid.CellModels.Add(userCellID, new DropDownUserCellModel(grid.Model, new DropDownUser(list)));
			// This is done to allow us to look for trigger events easily below.
			grid[row, col].Tag = "DropDownCheckList";
			grid[row, col].CellType = userCellID;
			grid[row, col].Text = userDefault;
			ClearExtraSettings(grid, row, col + 1);
		}	 

		/// <summary>
		/// Rows 1 to 4 hold bits 0 to 3, each a combo offering values[2n] and values[2n+1], so
		/// values needs at least eight entries. A choice list is set only when neither choice is
		/// empty. currentValues is comma-separated, one part per bit, and a part is shown only if
		/// it matches that bit's choices. COL.OP and COL.ITEM serve here only as column numbers 1
		/// and 2.
		/// </summary>
		private void InitEncodingDropDown(ArrayList values, string currentValues) {
			int index = 0;
			string trimmedVal = "";
			StringCollection stringValueList;

			string[] encodings = null;
			if (currentValues != "") 
				encodings = currentValues.Split(',');
 
			encodingGridControl.CurrentCell.MoveTo(1, 1);

			if (values != null) {
				for (int row = 1; row <= 4; row++) {
					encodingGridControl[row, (int) COL.OP].Text = "Bit " + (row - 1);
					encodingGridControl[row, (int) COL.OP].BaseStyle = "Row Header";
					stringValueList = new StringCollection();
					stringValueList.Add(values[index++] as string);
					stringValueList.Add(values[index++] as string);

					encodingGridControl[row, (int) COL.ITEM].CellType = "ComboBox";
					if (stringValueList != null && !stringValueList.Contains("")) 
						encodingGridControl[row, (int) COL.ITEM].ChoiceList = stringValueList;

					if (encodings != null && encodings.Length >= row)
						trimmedVal = encodings[row - 1].Trim();
						 
					if (stringValueList != null && stringValueList.Contains(trimmedVal))
						encodingGridControl[row, (int) COL.ITEM].Text = trimmedVal;
					else 
						encodingGridControl[row, (int) COL.ITEM].Text = "";
				}
				SetAsBlank(encodingGridControl, 5, (int) COL.OP);
				SetAsBlank(encodingGridControl, 5, (int) COL.ITEM);
				SetAsButton(encodingGridControl, 6, (int) COL.OP, new GridMarginsInfo(0,0,2,0), "OK");
				SetAsButton(encodingGridControl, 6, (int) COL.ITEM, new GridMarginsInfo(2,0,0,0), "Cancel");
				FormUtilities.ResizeAllColumns(encodingGridControl, GridResizeToFitOptions.IncludeHeaders); 
			}
		}
 

		private void SetAsBlank(GridControl grid, int row, int col) {
			grid[row, col].CellType = "Static";
			grid[row, col].Text = "";			
			grid[row, col].BackColor = SystemColors.Control;
			grid[row, col].Borders.All = new GridBorder(GridBorderStyle.None);

		}

		/// <summary>
		/// Description is what encodingGridControl_CellButtonClicked compares to pick the action.
		/// </summary>
		private void SetAsButton(GridControl grid, int row, int col, GridMarginsInfo mInfo, string desc) {
			grid[row, col].CellType = "PushButton";
			grid[row, col].Description = desc;
			grid[row, col].BorderMargins = mInfo;			
			grid[row, col].BackColor = SystemColors.Control;
			grid[row, col].Borders.All = new GridBorder(GridBorderStyle.None);
		}

		/// <summary>
		/// Moves the current cell onto each row before calling FormUtilities.GetComboBoxText, and
		/// joins the non-blank texts. Example: "A" and "B" give "A, B, ", then "A, B," after Trim,
		/// then "A, B".
		/// </summary>
		private string SelectedValues {
			get {
				string sValue = "";
				string encodingVal = "";
				if (encodingGridControl != null)  {
					encodingGridControl.CurrentCell.MoveTo(1,1);
					for (int i = 1; i <= encodingGridControl.RowCount; i++) {
						encodingGridControl.CurrentCell.MoveTo(i,2);
						encodingVal = FormUtilities.GetComboBoxText(encodingGridControl);
						if (encodingVal != "")
							sValue += encodingVal + ", ";
					}
					sValue = sValue.Trim();
					// this removes the last ',' or we'll have to do back up and remove
					if (sValue.Length > 0)
						sValue = sValue.Remove(sValue.Length - 1, 1);
				}
				return sValue;
			}
			// Splits the value over bits 1 to 4 in order, keeps a trimmed part only if it is among
			// that row's choices, and hides rows left blank. Example: "A, B" fills rows 1 and 2
			// and hides rows 3 and 4.
			set {
				string encodingVal = "";
				string[] fValues = null;
				if (value != "") 
					fValues = value.Split(',');
				for (int i = 1; i <= 4; i++) {
					if (fValues != null && fValues.Length >= i)
						encodingVal = fValues[i-1].Trim();
					else encodingVal = "";
					encodingGridControl.CurrentCell.MoveTo(i,2);
					StringCollection choiceList = encodingGridControl[i, 2].ChoiceList;
					if (choiceList != null && choiceList.Contains(encodingVal))
						FormUtilities.SetComboBoxText(encodingGridControl, encodingVal);
					else 
						FormUtilities.SetComboBoxText(encodingGridControl, "");
					encodingGridControl.HideRows[i] = FormUtilities.GetComboBoxText(encodingGridControl) == ""; // hide row if blank
				}
				encodingGridControl.ColWidths.ResizeToFit(GridRangeInfo.Col(2), Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
			}
		}
 
		/// <summary>
		/// OK writes the selected bits into the ENC cell of the clause grid's current row, refits
		/// that column and runs UpdateTriggers against both grids. Both OK and Cancel close the
		/// drop-down; cells without a description do not.
		/// </summary>
		private void encodingGridControl_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e) {
			HDTGridControl clauseGrid = encodingGridControl.Tag as HDTGridControl;
			String desc = encodingGridControl[e.RowIndex, e.ColIndex].Description;
			if (desc == "OK") {
				int row = clauseGrid.CurrentCell.RowIndex;
				clauseGrid.CurrentCell.MoveTo(row, (int) COL.ENC);
				clauseGrid[clauseGrid.CurrentCell.RowIndex, clauseGrid.CurrentCell.ColIndex].Text = SelectedValues;
				clauseGrid.ColWidths.ResizeToFit(GridRangeInfo.Col(clauseGrid.CurrentCell.ColIndex), Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
				UpdateTriggers(clauseGrid, row, ifGridControl);
				UpdateTriggers(clauseGrid, row, thenGridControl);
			} 
			if (desc != "")
				clauseGrid.CurrentCell.CloseDropDown(Syncfusion.Windows.Forms.PopupCloseType.Done);
		}
 
		/// <summary>
		/// For ENC, the cell's text is loaded into the shared grid and the popup is sized to its
		/// columns 0–2 and rows 0–6, plus 20 pixels each way. For ADDR, unless a bitmap is showing,
		/// a Tag string of exactly two comma-separated parts resets the renderer.
		/// </summary>
		private void CurrentCellShowingDropDown(HDTGridControl grid, Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventArgs e) {
			if (grid.CurrentCell.ColIndex == (int) COL.ENC) {
				SelectedValues = grid[grid.CurrentCell.RowIndex, grid.CurrentCell.ColIndex].Text;
				e.Size = new Size(encodingGridControl.ColWidths.GetTotal(0,(int) COL.ITEM) + 20, encodingGridControl.RowHeights.GetTotal(0, 6) + 20);
			}
			if (grid.CurrentCell.ColIndex == (int) COL.ADDR) {
				if (!(grid.CurrentCell.Renderer as AddrMaskUserCellRenderer).IsShowingBitmap) {
					string strValues = grid[grid.CurrentCell.RowIndex, grid.CurrentCell.ColIndex].Tag as string;
					if (strValues != null) {
						string [] aStr = strValues.Split(',');
						if (aStr.Length == 2) {
							(grid.CurrentCell.Renderer as AddrMaskUserCellRenderer).ResetValues(aStr[0], aStr[1]);
						}				 
					}
				}
			}
		}
 
		#region Event Functions

		/// <summary>
		/// Each handler forwards to a shared method with its own grid, which is how the shared code
		/// tells the two grids apart.
		/// </summary>
		private void ifGridControl_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e) {
			AddRemoveFromGrid(e.RowIndex, e.ColIndex, ifGridControl);
		}
 
		private void thenGridControl_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e) {
			AddRemoveFromGrid(e.RowIndex, e.ColIndex, thenGridControl);
		}

		private void ifGridControl_CurrentCellChanged(object sender, System.EventArgs e) {
			CurrentCellChanged(ifGridControl, sender);
		}

		private void thenGridControl_CurrentCellChanged(object sender, System.EventArgs e) {
			CurrentCellChanged(thenGridControl, sender);
		}

		private void ifGridControl_CurrentCellShowingDropDown(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventArgs e) {
			CurrentCellShowingDropDown(ifGridControl, e);
		}

		private void thenGridControl_CurrentCellShowingDropDown(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventArgs e) {
			CurrentCellShowingDropDown(thenGridControl, e);
		}

		#endregion
	}
}
