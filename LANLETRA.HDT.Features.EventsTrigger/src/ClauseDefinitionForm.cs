/*
 * Edits one Clause through two Syncfusion grids: the If grid holds one comparison per row and the
 * Then grid holds one action per row. The constructor builds the column headers, then
 * DisplayClause copies each stored expression and action into a row. It does this by replaying the
 * same selection handlers a user's combo choice runs, so dependent cells (register lists, memory
 * buttons, file buttons, disabled columns) are built the same way either way. The handlers keep
 * each chosen index in a cell's ValueMember and any backing object in its Tag. On OK, SaveClause
 * checks the required cells, reads those values back into the Clause and lets the form close only
 * when every check passes.
 */
using LANLETRA.HDT.Features;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Features.SaveTextReportsFeature;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Registers;

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Summary description for ClauseDefinitionForm.
	/// </summary>
	public class ClauseDefinitionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Column indexes of the If grid, starting at 1 because SetColHeaders hides column 0.
		/// SetupAddRemButtonCell puts Rem and Add at ColCount - 1 and ColCount, which with ColCount
		/// 11 are REM_BUTTON and ADD_BUTTON. The handlers reach neighbouring cells as nCol + 1 or
		/// nCol - 1, so the order of these values is relied on.
		/// </summary>
		public enum IF_COL
		{
			AND_OR = 1,
			NODE = 2,
			CORE = 3,
			ITEM = 4,
			REG_ADDR = 5,
			OPERATOR = 6,
			MATCH_ITEM = 7,
			MATCH_REG_ADDR = 8,
			MASK = 9,
			REM_BUTTON = 10,
			ADD_BUTTON = 11
		}
		/// <summary>
		/// Column indexes of the Then grid, with ColCount 9. Some calls use bare numbers for these
		/// columns: 4 to 7 is REG_ADDR through MASK and 5 to 7 is DATA_ITEM through MASK, so
		/// renumbering here means changing those calls as well.
		/// </summary>
		public enum THEN_COL
		{
			NODE = 1,
			CORE = 2,
			ACTION = 3,
			REG_ADDR = 4,
			DATA_ITEM = 5,
			DATA_REG_ADDR = 6,
			MASK = 7,
			REM_BUTTON = 8,
			ADD_BUTTON = 9
		}

		/// <summary>
		/// Filled by the first SetupGridIf call and reused for the rest of the form's life. Both
		/// handlers treat an index equal to its Count - 1 (its last entry) differently from any
		/// other node. DisplayClause also uses it to turn stored Then node numbers into text.
		/// </summary>
		StringCollection m_ifNodeList = null;
		StringCollection m_ifItemList = null;
		StringCollection m_matchItemList = null;
		/// <summary>
		/// Unlike the other lists, this one is fetched from the clause again on every SetupGridIf
		/// call while a clause is present.
		/// </summary>
		StringCollection m_ifOperList = null;
		StringCollection m_actionList = null;

		/// <summary>
		/// Open-file filter for the Run Perl File action, in the usual description|pattern form.
		/// </summary>
		private const string PERL_FILE_FILTER = "Perl File (*.pl)|*.pl";

		private System.Windows.Forms.Panel panelIf;
        private System.Windows.Forms.Panel panelThen;
		private System.Windows.Forms.Panel panelIfThen;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Panel panelLabelThen;
		private System.Windows.Forms.Label labelIf;
		private System.Windows.Forms.Panel panelLabelIf;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridIf;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridThen;
		private System.Windows.Forms.Splitter splitterIfThen;
		private System.Windows.Forms.Splitter splitterButtons;
		private System.Windows.Forms.Label labelThen;
		private System.Windows.Forms.Button buttonOK;

		/// <summary>
		/// The clause being edited. SaveClause writes into it directly, updating, appending and
		/// removing its expressions and actions.
		/// </summary>
		Clause m_clause = null;
		ETController m_controller = null;
        private System.Windows.Forms.ContextMenu contextMenu2;
		private System.ComponentModel.Container components = null;
		
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objClause">Clause object</param>
        /// <param name="controller">Controller object</param>
		public ClauseDefinitionForm(Clause objClause, ETController controller)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		
			// Both fields must be set before SetColHeaders and DisplayClause run, because every
			// row setup reads its choice lists from the controller and its values from the clause.
			m_clause = objClause;
			m_controller = controller;

			gridIf.ShowDisplaySize(false);
			gridThen.ShowDisplaySize(false);

			// ColCount and the header row must exist before DisplayClause sets the row counts and
			// addresses cells by column.
			SetColHeaders();

			DisplayClause();

			// In reader mode the clause is still displayed and the grids are left editable, but OK
			// stays disabled, so SaveClause cannot be reached from the button.
			if (m_controller.ReaderMode)
				this.buttonOK.Enabled = false;
		}	

        /// <summary>
        /// Sets the grid row and column headers
        /// </summary>
		protected void SetColHeaders()
		{
			// Hides row-header column 0, then gives each data column its header text in row 0 and
			// a width in pixels. Header cells are addressed by literal numbers while widths use
			// the enum, so the two must stay in step.
			this.gridIf.Cols.Hidden[0] = true;
			this.gridIf.ColCount = 11; 
			this.gridIf[0, 1].Text = " ";
			this.gridIf.ColWidths[(int)IF_COL.AND_OR] = 35;
			this.gridIf[0, 2].Text = "Node";
			this.gridIf.ColWidths[(int)IF_COL.NODE] = 48;
			this.gridIf[0, 3].Text = "Core";
			this.gridIf.ColWidths[(int)IF_COL.CORE] = 48;
			this.gridIf[0, 4].Text = "Item";
			this.gridIf.ColWidths[(int)IF_COL.ITEM] = 80;
			this.gridIf[0, 5].Text = "Reg/Addr";
			this.gridIf.ColWidths[(int)IF_COL.REG_ADDR] = 150;
			this.gridIf[0, 6].Text = "Oper";
			this.gridIf.ColWidths[(int)IF_COL.OPERATOR] = 40;
			this.gridIf[0, 7].Text = "Match Item";
			this.gridIf.ColWidths[(int)IF_COL.MATCH_ITEM] = 85;
			this.gridIf[0, 8].Text = "Match Reg/Addr";
			this.gridIf.ColWidths[(int)IF_COL.MATCH_REG_ADDR] = 150;
			this.gridIf[0, 9].Text = "Mask";
			this.gridIf.ColWidths[(int)IF_COL.MASK] = 140;
			this.gridIf[0, 10].Text = " ";
			this.gridIf.ColWidths[(int)IF_COL.REM_BUTTON] = 40;
			this.gridIf[0, 11].Text = " ";
			this.gridIf.ColWidths[(int)IF_COL.ADD_BUTTON] = 40;

			// Same layout for the Then grid, with nine visible columns ending in the Rem and Add
			// buttons.
			this.gridThen.Cols.Hidden[0] = true;
			this.gridThen.ColCount = 9; 
			this.gridThen[0, 1].Text = "Node";
			this.gridThen.ColWidths[(int)THEN_COL.NODE] = 48;
			this.gridThen[0, 2].Text = "Core";
			this.gridThen.ColWidths[(int)THEN_COL.CORE] = 48;
			this.gridThen[0, 3].Text = "Action";
			this.gridThen.ColWidths[(int)THEN_COL.ACTION] = 100;
			this.gridThen[0, 4].Text = "Reg/Addr";
			this.gridThen.ColWidths[(int)THEN_COL.REG_ADDR] = 170;
			this.gridThen[0, 5].Text = "Item";
			this.gridThen.ColWidths[(int)THEN_COL.DATA_ITEM] = 100;
			this.gridThen[0, 6].Text = "Data";
			this.gridThen.ColWidths[(int)THEN_COL.DATA_REG_ADDR] = 150;
			this.gridThen[0, 7].Text = "Mask";
			this.gridThen.ColWidths[(int)THEN_COL.MASK] = 140;
			this.gridThen[0, 8].Text = " ";
			this.gridThen.ColWidths[(int)THEN_COL.REM_BUTTON] = 40;
			this.gridThen[0, 9].Text = " ";
			this.gridThen.ColWidths[(int)THEN_COL.ADD_BUTTON] = 40;
		}

        /// <summary>
        /// Initializes the "If" grid row at nRow
        /// </summary>
        /// <param name="nRow">Row index of the "If" grid</param>
		protected void SetupGridIf(int nRow)
		{
			// Without a controller the row is left untouched, since every choice list comes from
			// it.
			if (m_controller == null)
				return;

			// Row 1 has no operator in front of it, so only rows 2 and later get the AND/OR push
			// button. Its Description holds the operator text that SaveClause reads.
			if (nRow > 1)
			{
				this.gridIf[nRow, (int)IF_COL.AND_OR].CellType = "PushButton";
				this.gridIf[nRow, (int)IF_COL.AND_OR].CellAppearance = GridCellAppearance.Raised;
			}
			// A row after row 2 copies the operator shown in the row above, so all rows show the
			// one logic operator the clause keeps. Row 2 always starts at AND. Example: inserting
			// row 4 while row 3 shows OR gives OR.
			if (nRow > 2)
			{
				this.gridIf[nRow, (int)IF_COL.AND_OR].Description = this.gridIf[nRow-1, (int)IF_COL.AND_OR].Description;
			}
			else if (nRow == 2)
			{
				this.gridIf[nRow, (int)IF_COL.AND_OR].Description = "AND";
			}

			// The node list is fetched only once and shared with every later row and with the Then
			// handler's index checks.
			if (m_ifNodeList == null)
				m_ifNodeList = m_controller.NodeList(true);
			this.gridIf[nRow, (int)IF_COL.NODE].CellType = "ComboBox";
			this.gridIf[nRow, (int)IF_COL.NODE].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridIf[nRow, (int)IF_COL.NODE].ChoiceList = m_ifNodeList;
			// New rows start on the first node entry. ExclusiveChoiceList keeps the cell to the
			// listed entries.
			this.gridIf[nRow, (int)IF_COL.NODE].Text = m_ifNodeList[0];
			this.gridIf[nRow, (int)IF_COL.NODE].ExclusiveChoiceList = true;
            
			this.gridIf[nRow, (int)IF_COL.CORE].CellType = "ComboBox";
			this.gridIf[nRow, (int)IF_COL.CORE].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridIf[nRow, (int)IF_COL.CORE].ExclusiveChoiceList = true;

			// Set the choices for column 3
			gridIf_HandleComboBoxSelection(nRow, (int)IF_COL.NODE, m_ifNodeList[0], 0, false, null);
			// The NODE replay just replaced the core ChoiceList for that node, so its first entry
			// is chosen. The CORE replay that follows stores index 0 in the core ValueMember.
			this.gridIf[nRow, (int)IF_COL.CORE].Text = this.gridIf[nRow, (int)IF_COL.CORE].ChoiceList[0];
			// Update display
			gridIf_HandleComboBoxSelection(nRow, (int)IF_COL.CORE, this.gridIf[nRow, (int)IF_COL.CORE].ChoiceList[0], 0, false, null);

			// The item list is fetched once and shared by all If rows.
			if (m_ifItemList == null)
				m_ifItemList = m_controller.IfItemList;

			this.gridIf[nRow, (int)IF_COL.ITEM].CellType = "ComboBox";
			this.gridIf[nRow, (int)IF_COL.ITEM].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridIf[nRow, (int)IF_COL.ITEM].ChoiceList = m_ifItemList;
			this.gridIf[nRow, (int)IF_COL.ITEM].ExclusiveChoiceList = true;

			// With a clause present the operator list is refreshed for each row. With no clause
			// the field keeps whatever an earlier call left in it.
			if (m_clause != null)
				m_ifOperList = m_clause.GetIfOperatorList();
			this.gridIf[nRow, (int)IF_COL.OPERATOR].CellType = "ComboBox";
			this.gridIf[nRow, (int)IF_COL.OPERATOR].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridIf[nRow, (int)IF_COL.OPERATOR].ChoiceList = m_ifOperList;
			this.gridIf[nRow, (int)IF_COL.OPERATOR].ExclusiveChoiceList = true;

			// The data-item list is shared with the Then grid's Data Item column. Whichever grid
			// needs it first fills the field.
			if (m_matchItemList == null)
				m_matchItemList = m_controller.DataItemList;
			this.gridIf[nRow, (int)IF_COL.MATCH_ITEM].CellType = "ComboBox";
			this.gridIf[nRow, (int)IF_COL.MATCH_ITEM].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridIf[nRow, (int)IF_COL.MATCH_ITEM].ChoiceList = m_matchItemList;
			this.gridIf[nRow, (int)IF_COL.MATCH_ITEM].ExclusiveChoiceList = true;

			// The mask cell becomes a text box with a sixteen-character edit mask. Its content is
			// filled later, by the item handling or by DisplayClause.
			HDTGridControl.SetCellProperties(this.gridIf[nRow, (int)IF_COL.MASK], new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			// Adds the Rem and Add push buttons in the two right-hand columns.
			SetupAddRemButtonCell(this.gridIf, nRow, "Remove");
		}
		
        /// <summary>
        /// Initializes the "Then" grid row at nRow 
        /// </summary>
        /// <param name="nRow">Row index of the "Then" grid</param>
		protected void SetupGridThen(int nRow)
		{
			// A new node list is fetched for each Then row. The If grid's node handler may later
			// replace a single row's list with NodeList(true) or NodeList(false).
			StringCollection thenNodeList = m_controller.NodeList(true);

			this.gridThen[nRow, (int)THEN_COL.NODE].CellType = "ComboBox";
			this.gridThen[nRow, (int)THEN_COL.NODE].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridThen[nRow, (int)THEN_COL.NODE].ChoiceList = thenNodeList;
			this.gridThen[nRow, (int)THEN_COL.NODE].Text = thenNodeList[0];
			this.gridThen[nRow, (int)THEN_COL.NODE].ExclusiveChoiceList = true;

			this.gridThen[nRow, (int)THEN_COL.CORE].CellType = "ComboBox";
			this.gridThen[nRow, (int)THEN_COL.CORE].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridThen[nRow, (int)THEN_COL.CORE].ExclusiveChoiceList = true;

			// Set the choices for column 2
			gridThen_HandleComboBoxSelection(nRow, (int)THEN_COL.NODE, thenNodeList[0], 0, false, null);
			// As in the If grid, the node replay installs the core choices first. The first core
			// is then selected and replayed so its index lands in ValueMember.
			this.gridThen[nRow, (int)THEN_COL.CORE].Text = this.gridThen[nRow, (int)THEN_COL.CORE].ChoiceList[0];
			// Update display
			gridThen_HandleComboBoxSelection(nRow, (int)THEN_COL.CORE, this.gridThen[nRow, (int)THEN_COL.CORE].ChoiceList[0], 0, false, null);

			// The action list is fetched once and shared by all Then rows.
			if (m_actionList == null)
				m_actionList = m_controller.ThenActionList;
			this.gridThen[nRow, (int)THEN_COL.ACTION].CellType = "ComboBox";
			this.gridThen[nRow, (int)THEN_COL.ACTION].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridThen[nRow, (int)THEN_COL.ACTION].ChoiceList = m_actionList;
			this.gridThen[nRow, (int)THEN_COL.ACTION].ExclusiveChoiceList = true;

			// Reuses the If grid's data-item list if it has already been fetched.
			if (m_matchItemList == null)
				m_matchItemList = m_controller.DataItemList;
			this.gridThen[nRow, (int)THEN_COL.DATA_ITEM].CellType = "ComboBox";
			this.gridThen[nRow, (int)THEN_COL.DATA_ITEM].HorizontalAlignment = GridHorizontalAlignment.Left;
			this.gridThen[nRow, (int)THEN_COL.DATA_ITEM].ChoiceList = m_matchItemList;
			this.gridThen[nRow, (int)THEN_COL.DATA_ITEM].ExclusiveChoiceList = true;

			// The data and mask cells both start as sixteen-character text boxes. The ACTION and
			// DATA_ITEM handlers later reshape the data cell to suit the chosen item.
			HDTGridControl.SetCellProperties(this.gridThen[nRow, (int)THEN_COL.DATA_REG_ADDR], new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			HDTGridControl.SetCellProperties(this.gridThen[nRow, (int)THEN_COL.MASK], new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			// Adds the Rem and Add buttons at the right-hand end of the row.
			SetupAddRemButtonCell(this.gridThen, nRow, "Remove");
		}

        /// <summary>
        /// Fills in the contents of the grid rows
        /// </summary>
		protected void DisplayClause()
		{
			// With no clause the grids keep only their header rows.
			if (m_clause == null)
				return;

			int numIfExpressions = m_clause.IfExpressionCount;
			int numThenActions = m_clause.ThenActionCount;

			// Row counts are set first so that grid row i (1-based) exists for expression or
			// action i-1. An empty clause leaves a grid with no data rows.
			this.gridIf.RowCount = numIfExpressions;
			this.gridThen.RowCount = numThenActions;

			IfExpression ifExp;
			ThenAction thenAct;

			// Fill in the If rows
			for (int i = 1; i <= numIfExpressions; ++i)
			{
				// SetupGridIf runs before any stored value is applied. It builds the combo cells
				// and choice lists that the stored indexes below are looked up in.
				SetupGridIf(i);
				ifExp = m_clause.GetIfExpression(i-1);

				// Rows 2 and later show the clause's single logic operator in place of the default
				// SetupGridIf copied.
				if (i > 1)
					this.gridIf[i, (int)IF_COL.AND_OR].Description = m_clause.IfLogicOperator;

				// A negative node means the expression was saved with node and core disabled, so
				// the defaults from SetupGridIf stay. Otherwise node is replayed before core,
				// because the node replay installs the core list that the stored core index is
				// looked up in.
				if (ifExp.Node >= 0)
				{
					this.gridIf[i, (int)IF_COL.NODE].Text = m_ifNodeList[ifExp.Node];
					gridIf_HandleComboBoxSelection(i, (int)IF_COL.NODE, this.gridIf[i, (int)IF_COL.NODE].Text, ifExp.Node, false, null);

					this.gridIf[i, (int)IF_COL.CORE].Text = this.gridIf[i, (int)IF_COL.CORE].ChoiceList[ifExp.Core];
					gridIf_HandleComboBoxSelection(i, (int)IF_COL.CORE, this.gridIf[i, (int)IF_COL.CORE].Text, ifExp.Core, false, null);
				}

				// The item replay rebuilds the Reg/Addr cell for this item type. It reuses the
				// index left in that cell's ValueMember and the object in obj, so it must run
				// before the stored Reg/Addr value is written.
				this.gridIf[i, (int)IF_COL.ITEM].Text = ifExp.LeftItem;
				object obj;
				// Objects saved for several nodes or cores are nested ArrayLists indexed by node,
				// then core (see GetObjectList). The entry for node 0, core 0 stands in when
				// rebuilding the cell. A single object is passed as it is.
				if (ifExp.LeftObj is ArrayList)
					obj = ((ifExp.LeftObj as ArrayList)[0] as ArrayList)[0];
				else
					obj = ifExp.LeftObj;
				gridIf_HandleComboBoxSelection(i, (int)IF_COL.ITEM, ifExp.LeftItem, ifExp.LeftItemIdx, false, obj);

				// How the saved string is shown depends on the cell type the item replay just
				// chose. A masked HDTViewCell gets it through MaskData with the cell's mask, a
				// push button shows it as its caption, and any other cell takes it as plain text.
				if ("HDTViewCell" == this.gridIf[i, (int)IF_COL.REG_ADDR].CellType)
					this.gridIf[i, (int)IF_COL.REG_ADDR].Text = HDTMaskEdit.MaskData(ifExp.LeftRegAddr, this.gridIf[i, (int)IF_COL.REG_ADDR].MaskEdit.Mask);
				else if ("PushButton" == this.gridIf[i, (int)IF_COL.REG_ADDR].CellType)
					this.gridIf[i, (int)IF_COL.REG_ADDR].Description = ifExp.LeftRegAddr;
				else
					this.gridIf[i, (int)IF_COL.REG_ADDR].Text = ifExp.LeftRegAddr;
				// Stores the saved index in ValueMember and the object in Tag. These are the
				// values SaveClause reads back.
				gridIf_HandleComboBoxSelection(i, (int)IF_COL.REG_ADDR, ifExp.LeftRegAddr, ifExp.LeftRegAddrIdx, false, obj);

				// The operator is restored by text alone. Its ChoiceList comes from the clause's
				// own operator list.
				this.gridIf[i, (int)IF_COL.OPERATOR].Text = ifExp.Operator;

				this.gridIf[i, (int)IF_COL.MATCH_ITEM].Text = ifExp.RightItem;
				if (ifExp.RightObj is ArrayList)
					obj = ((ifExp.RightObj as ArrayList)[0] as ArrayList)[0];
				else
					obj = ifExp.RightObj;
				// The match side follows the same order as the left side: item first, then its
				// Reg/Addr value.
				gridIf_HandleComboBoxSelection(i, (int)IF_COL.MATCH_ITEM, ifExp.RightItem, ifExp.RightItemIdx, false, obj);

				if ("HDTViewCell" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType)
					this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Text = HDTMaskEdit.MaskData(ifExp.RightRegAddr, this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].MaskEdit.Mask);
				else if ("PushButton" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType)
					this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Description = ifExp.RightRegAddr;
				else
					this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Text = ifExp.RightRegAddr;
				gridIf_HandleComboBoxSelection(i, (int)IF_COL.MATCH_REG_ADDR, ifExp.RightRegAddr, ifExp.RightRegAddrIdx, false, obj);

				// The stored mask is written only when the item left the mask cell enabled. It
				// comes after the item replay, which had set the cell to all ones. The value is
				// shown as upper-case hex of its 64-bit pattern, so a mask of 255 becomes "FF"
				// before MaskData applies the cell's mask.
				if (this.gridIf[i, (int)IF_COL.MASK].Enabled)
					this.gridIf[i, (int)IF_COL.MASK].Text = HDTMaskEdit.MaskData(Convert.ToString((long)ifExp.Mask, 16).ToUpper(), this.gridIf[i, (int)IF_COL.MASK].MaskEdit.Mask);
			}
			// Fill in the Then rows
			for (int i = 1; i <= numThenActions; ++i)
			{
				// Then rows are rebuilt in the same order: row setup, node and core, action and
				// its target, then data item and its value, then mask.
				SetupGridThen(i);

				thenAct = m_clause.GetThenAction(i-1);
				if (thenAct.Node >= 0)
				{
					// Node text is taken from the If grid's node list, which SetupGridIf filled.
					this.gridThen[i, (int)THEN_COL.NODE].Text = m_ifNodeList[thenAct.Node];
					gridThen_HandleComboBoxSelection(i, (int)THEN_COL.NODE, m_ifNodeList[thenAct.Node], thenAct.Node, false, null);

					this.gridThen[i, (int)THEN_COL.CORE].Text = this.gridThen[i, (int)THEN_COL.CORE].ChoiceList[thenAct.Core];
					gridThen_HandleComboBoxSelection(i, (int)THEN_COL.CORE, this.gridThen[i, (int)THEN_COL.CORE].Text, thenAct.Core, false, null);
				}

				// The action replay reshapes the Reg/Addr cell and may disable columns, so it must
				// run before the stored Reg/Addr value is applied.
				this.gridThen[i, (int)THEN_COL.ACTION].Text = thenAct.Action;
				object obj;
				if (thenAct.ActionObj is ArrayList)
					obj = ((thenAct.ActionObj as ArrayList)[0] as ArrayList)[0];
				else
					obj = thenAct.ActionObj;
				gridThen_HandleComboBoxSelection(i, (int)THEN_COL.ACTION, thenAct.Action, thenAct.ActionIdx, false, obj);

				if ("HDTViewCell" == this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType)
					this.gridThen[i, (int)THEN_COL.REG_ADDR].Text = HDTMaskEdit.MaskData(thenAct.ActionRegAddr, this.gridThen[i, (int)THEN_COL.REG_ADDR].MaskEdit.Mask);
				else if ("PushButton" == this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType)
					this.gridThen[i, (int)THEN_COL.REG_ADDR].Description = thenAct.ActionRegAddr;
				else
					this.gridThen[i, (int)THEN_COL.REG_ADDR].Text = thenAct.ActionRegAddr;
				gridThen_HandleComboBoxSelection(i, (int)THEN_COL.REG_ADDR, thenAct.ActionRegAddr, thenAct.ActionRegAddrIdx, false, obj);

				// The data item replay likewise chooses the Data cell's type before the stored
				// data value is written into it.
				this.gridThen[i, (int)THEN_COL.DATA_ITEM].Text = thenAct.DataItem;
				if (thenAct.DataObj is ArrayList)
					obj = ((thenAct.DataObj as ArrayList)[0] as ArrayList)[0];
				else
					obj = thenAct.DataObj;
				gridThen_HandleComboBoxSelection(i, (int)THEN_COL.DATA_ITEM, thenAct.DataItem, thenAct.DataItemIdx, false, obj);

				if ("HDTViewCell" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType)
					this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Text = HDTMaskEdit.MaskData(thenAct.DataRegAddr, this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].MaskEdit.Mask);
				else if ("PushButton" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType)
					this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Description = thenAct.DataRegAddr;
				else
					this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Text = thenAct.DataRegAddr;
				gridThen_HandleComboBoxSelection(i, (int)THEN_COL.DATA_REG_ADDR, thenAct.DataRegAddr, thenAct.DataRegAddrIdx, false, obj);

				// As with If rows, the stored mask is shown only when the action left the mask
				// enabled, and it replaces the all-ones default.
				if (this.gridThen[i, (int)THEN_COL.MASK].Enabled)
					this.gridThen[i, (int)THEN_COL.MASK].Text = HDTMaskEdit.MaskData(Convert.ToString((long)thenAct.Mask, 16).ToUpper(), this.gridThen[i, (int)THEN_COL.MASK].MaskEdit.Mask);
			}
		}

        /// <summary>
        /// Write the clause to the file
        /// </summary>
        /// <returns>True if successful; false otherwise</returns>
		protected bool SaveClause()
		{
			// There is nothing to save without a clause, and true lets the form close as if the
			// save had worked.
			if (m_clause == null)
				return true;

			// success only ever goes from true to false. Every row is still checked, so every
			// empty cell gets coloured. Once it is false, no further row is copied into the
			// clause, and rows copied before that point stay changed.
			bool success = true;

			// Counts come from the grids, not the clause. Rows beyond the clause's current count
			// become new expressions or actions.
			int numIfExpressions = this.gridIf.RowCount;
			int numThenActions = this.gridThen.RowCount;

			IfExpression ifExp;
			ThenAction thenAct;

			int i;
			for (i = 1; i <= numIfExpressions; ++i)
			{
				// Required-field rule: an empty cell turns light blue and fails the save, while a
				// filled or disabled cell is reset to white, so colours clear on a later OK once
				// fixed. The item is always required.
				if ("" == this.gridIf[i, (int)IF_COL.ITEM].Text)
				{
					this.gridIf[i, (int)IF_COL.ITEM].BackColor = Color.LightBlue;
					success = false;
				}
				else
					this.gridIf[i, (int)IF_COL.ITEM].BackColor = Color.White;

				// A push-button cell keeps its value in Description and every other type keeps it
				// in Text, so the empty check looks at whichever one this cell type uses.
				if (this.gridIf[i, (int)IF_COL.REG_ADDR].Enabled)
				{
					if (("PushButton" != this.gridIf[i, (int)IF_COL.REG_ADDR].CellType && "" == this.gridIf[i, (int)IF_COL.REG_ADDR].Text)
						|| ("PushButton" == this.gridIf[i, (int)IF_COL.REG_ADDR].CellType && "" == this.gridIf[i, (int)IF_COL.REG_ADDR].Description))
					{
						this.gridIf[i, (int)IF_COL.REG_ADDR].BackColor = Color.LightBlue;
						success = false;
                    }
					else
						this.gridIf[i, (int)IF_COL.REG_ADDR].BackColor = Color.White;
				}
				else
					this.gridIf[i, (int)IF_COL.REG_ADDR].BackColor = Color.White;
					
				// The operator and match item are required only while enabled. TRUE and FALSE
				// items disable them.
				if (this.gridIf[i, (int)IF_COL.OPERATOR].Enabled && "" == this.gridIf[i, (int)IF_COL.OPERATOR].Text)
				{
					this.gridIf[i, (int)IF_COL.OPERATOR].BackColor = Color.LightBlue;
					success = false;
				}
				else
					this.gridIf[i, (int)IF_COL.OPERATOR].BackColor = Color.White;

				if (this.gridIf[i, (int)IF_COL.MATCH_ITEM].Enabled && "" == this.gridIf[i, (int)IF_COL.MATCH_ITEM].Text)
				{
					this.gridIf[i, (int)IF_COL.MATCH_ITEM].BackColor = Color.LightBlue;
					success = false;
				}
				else
					this.gridIf[i, (int)IF_COL.MATCH_ITEM].BackColor = Color.White;

				if (this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Enabled)
				{
					if (("PushButton" != this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType && "" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Text)
						|| ("PushButton" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType && "" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Description))
					{
						this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].BackColor = Color.LightBlue;
						success = false;
					}
					else
						this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].BackColor = Color.White;
				}
				else
					this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].BackColor = Color.White;

				// This row is copied into the clause only while every row checked so far has
				// passed.
				if (success)
				{
					// A row within the clause's count overwrites the expression at i-1. A later
					// row appends a new expression. Because rows are handled in order, the
					// appended one ends up at index i-1.
					if (i <= m_clause.IfExpressionCount)
						ifExp = m_clause.GetIfExpression(i-1);
					else
					{
						ifExp = new IfExpression();
						m_clause.AddIfExpression(ifExp);
					}
					// Node and Core become -1 when their cells are disabled, which DisplayClause
					// reads as "keep the defaults". Each index is parsed in base 10 from the
					// ValueMember string a handler wrote, and a non-numeric string throws into the
					// catch. IfLogicOperator is set from every row in turn, so the last row copied
					// decides its value.
					try
					{
                        // Set And or Or
                        m_clause.IfLogicOperator = this.gridIf[i, (int)IF_COL.AND_OR].Description;

						// Set Node column
						if (this.gridIf[i, (int)IF_COL.NODE].Enabled)
							ifExp.Node = Convert.ToInt32(this.gridIf[i, (int)IF_COL.NODE].ValueMember, 10);
						else
							ifExp.Node = -1;

						// Set Core column
						if (this.gridIf[i, (int)IF_COL.CORE].Enabled)
							ifExp.Core = Convert.ToInt32(this.gridIf[i, (int)IF_COL.CORE].ValueMember, 10);
						else
							ifExp.Core = -1;

						// Set Item column
						ifExp.LeftItemIdx = Convert.ToInt32(this.gridIf[i, (int)IF_COL.ITEM].ValueMember, 10);
						ifExp.LeftItem = this.gridIf[i, (int)IF_COL.ITEM].Text;

						// Set Reg/Addr column
						ifExp.LeftRegAddrIdx = Convert.ToInt32(this.gridIf[i, (int)IF_COL.REG_ADDR].ValueMember, 10);
						// Reverse of DisplayClause: a push button yields its Description, a masked
						// HDTViewCell has its mask removed by UnmaskedData, and any other cell
						// gives its raw Text.
						if ("PushButton" == this.gridIf[i, (int)IF_COL.REG_ADDR].CellType)
							ifExp.LeftRegAddr = this.gridIf[i, (int)IF_COL.REG_ADDR].Description;
						else if ("HDTViewCell" == this.gridIf[i, (int)IF_COL.REG_ADDR].CellType)
							ifExp.LeftRegAddr = HDTMaskEdit.UnmaskedData(this.gridIf[i, (int)IF_COL.REG_ADDR].Text, this.gridIf[i, (int)IF_COL.REG_ADDR].MaskEdit.Mask);
						else
							ifExp.LeftRegAddr = this.gridIf[i, (int)IF_COL.REG_ADDR].Text;

						// Store the register object
						ifExp.LeftObj = null;
						// The Tag holds the object chosen for this cell, such as a Register or a
						// memory object, put there by the Reg/Addr handler or SetupMemoryCell.
						// HDTGridObject tags are not stored.
						object obj = this.gridIf[i, (int)IF_COL.REG_ADDR].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							// GetObjectList returns null when one real node and core are selected,
							// and the single object is then stored. Otherwise a nested per-node,
							// per-core list of matching objects is stored.
							ifExp.LeftObj = GetObjectList(ifExp.Node, ifExp.Core, obj);
							if (ifExp.LeftObj == null)
								ifExp.LeftObj = obj;
						}

						// Set Operator column
						ifExp.Operator = this.gridIf[i, (int)IF_COL.OPERATOR].Text;

						// Set Match Item column
						ifExp.RightItemIdx = Convert.ToInt32(this.gridIf[i, (int)IF_COL.MATCH_ITEM].ValueMember, 10);
						// The match side is copied with the same rules as the left side: index
						// from ValueMember, text by cell type, object from Tag.
						ifExp.RightItem = this.gridIf[i, (int)IF_COL.MATCH_ITEM].Text;

						// Set Match Reg/Addr column
						ifExp.RightRegAddrIdx = Convert.ToInt32(this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].ValueMember, 10);
						if ("PushButton" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType)
							ifExp.RightRegAddr = this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Description;
						else if ("HDTViewCell" == this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].CellType)
							ifExp.RightRegAddr = HDTMaskEdit.UnmaskedData(this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Text, this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].MaskEdit.Mask);
						else
							ifExp.RightRegAddr = this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Text;
						
						// Store the register object
						ifExp.RightObj = null;
						obj = this.gridIf[i, (int)IF_COL.MATCH_REG_ADDR].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							ifExp.RightObj = GetObjectList(ifExp.Node, ifExp.Core, obj);
							if (ifExp.RightObj == null)
								ifExp.RightObj = obj;
						}

						// Set Mask column
						if (this.gridIf[i, (int)IF_COL.MASK].Text != "")
							ifExp.Mask = Convert.ToUInt64(HDTMaskEdit.UnmaskedData(this.gridIf[i, (int)IF_COL.MASK].Text, this.gridIf[i, (int)IF_COL.MASK].MaskEdit.Mask), 16);
					}
					catch (Exception e)
					{
						// A conversion failure leaves this expression partly updated. It is
						// written to the console and marks the save as failed.
						Console.WriteLine(e.ToString());
						success = false;
					}
				}
			}

			// Delete unnecessary if operations
			if (success)
			{
				// Runs only after a fully successful pass. Expressions from the grid's row count
				// to the end are removed from the top down so the lower indexes stay valid.
				// Example: 5 stored and 3 rows removes index 4, then 3.
				for (int j = m_clause.IfExpressionCount - 1; j >= numIfExpressions; --j)
				{
					m_clause.RemoveIfExpression(j);
				}
			}

			// Then rows follow the same rules. success carries over from the If loop, so a failed
			// If row also stops every Then row from being copied, while still colouring its empty
			// cells.
			for (i = 1; i <= numThenActions; ++i)
			{
				// The action is always required. The other columns are required only while the
				// chosen action leaves them enabled.
				if ("" == this.gridThen[i, (int)THEN_COL.ACTION].Text)
				{
					this.gridThen[i, (int)THEN_COL.ACTION].BackColor = Color.LightBlue;
					success = false;
				}
				else 
					this.gridThen[i, (int)THEN_COL.ACTION].BackColor = Color.White;


				if (this.gridThen[i, (int)THEN_COL.REG_ADDR].Enabled)
				{
					if (("PushButton" != this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType && "" == this.gridThen[i, (int)THEN_COL.REG_ADDR].Text)
						|| ("PushButton" == this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType && "" == this.gridThen[i, (int)THEN_COL.REG_ADDR].Description))
					{
						this.gridThen[i, (int)THEN_COL.REG_ADDR].BackColor = Color.LightBlue;
						success = false;
					}
					else
						this.gridThen[i, (int)THEN_COL.REG_ADDR].BackColor = Color.White;
				}
				else 
					this.gridThen[i, (int)THEN_COL.REG_ADDR].BackColor = Color.White;

				if(this.gridThen[i, (int)THEN_COL.DATA_ITEM].Enabled && "" == this.gridThen[i, (int)THEN_COL.DATA_ITEM].Text)
				{
					this.gridThen[i, (int)THEN_COL.DATA_ITEM].BackColor = Color.LightBlue;
					success = false;
				}
				else
					this.gridThen[i, (int)THEN_COL.DATA_ITEM].BackColor = Color.White;

				if (this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Enabled)
				{
					if (("PushButton" != this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType && "" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Text)
						|| ("PushButton" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType && "" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Description))
					{
						this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].BackColor = Color.LightBlue;
						success = false;
					}
					else
						this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].BackColor = Color.White;
				}
				else 
					this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].BackColor = Color.White;

				// As for If rows, an existing action at i-1 is updated and a row past the clause's
				// count appends a new action.
				if (success)
				{
					if (i <= m_clause.ThenActionCount)
						thenAct = m_clause.GetThenAction(i-1);
					else
					{
						thenAct = new ThenAction();
						m_clause.AddThenAction(thenAct);
					}
					// Disabled node and core cells are saved as -1, which covers actions such as
					// Do Nothing that switch them off.
					try
					{
						// Set Node column
						if (this.gridThen[i, (int)THEN_COL.NODE].Enabled)
							thenAct.Node = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.NODE].ValueMember, 10);
						else
							thenAct.Node = -1;

						// Set Core column
						if (this.gridThen[i, (int)THEN_COL.CORE].Enabled)
							thenAct.Core = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.CORE].ValueMember, 10);
						else
							thenAct.Core = -1;

						// Set Action column
						thenAct.ActionIdx = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.ACTION].ValueMember, 10);
						thenAct.Action = this.gridThen[i, (int)THEN_COL.ACTION].Text;

						// Set Reg/Addr column
						thenAct.ActionRegAddrIdx = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.REG_ADDR].ValueMember, 10);
						// Reg/Addr is read back by cell type. For file and feature actions this is
						// the push button's caption, which holds a file name.
						if ("PushButton" == this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType)
							thenAct.ActionRegAddr = this.gridThen[i, (int)THEN_COL.REG_ADDR].Description;
						else if ("HDTViewCell" == this.gridThen[i, (int)THEN_COL.REG_ADDR].CellType)
							thenAct.ActionRegAddr = HDTMaskEdit.UnmaskedData(this.gridThen[i, (int)THEN_COL.REG_ADDR].Text, this.gridThen[i, (int)THEN_COL.REG_ADDR].MaskEdit.Mask);
						else
							thenAct.ActionRegAddr = this.gridThen[i, (int)THEN_COL.REG_ADDR].Text;

						// Store the register/counter/memory object
						thenAct.ActionObj = null;
						// A SaveTextReportsController tag is stored as it is and never expanded
						// per node and core. Register and memory objects go through GetObjectList.
						object obj = this.gridThen[i, (int)THEN_COL.REG_ADDR].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							if (!(obj is SaveTextReportsController))
							{
								thenAct.ActionObj = GetObjectList(thenAct.Node, thenAct.Core, obj);
							}
							if (thenAct.ActionObj == null)
								thenAct.ActionObj = obj;
						}

						// Set Data column
						thenAct.DataItemIdx = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.DATA_ITEM].ValueMember, 10);
						thenAct.DataItem = this.gridThen[i, (int)THEN_COL.DATA_ITEM].Text;

						// Set Data Reg/Addr column
						thenAct.DataRegAddrIdx = Convert.ToInt32(this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].ValueMember, 10);
						if ("PushButton" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType)
							thenAct.DataRegAddr = this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Description;
						else if ("HDTViewCell" == this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].CellType)
							thenAct.DataRegAddr = HDTMaskEdit.UnmaskedData(this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Text, this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].MaskEdit.Mask);
						else
							thenAct.DataRegAddr = this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Text;

						// Store the register object
						thenAct.DataObj = null;
						obj = this.gridThen[i, (int)THEN_COL.DATA_REG_ADDR].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							// The Data column's object is expanded the same way as the action's,
							// using this action's node and core.
							thenAct.DataObj = GetObjectList(thenAct.Node, thenAct.Core, obj);
							if (thenAct.DataObj == null)
								thenAct.DataObj = obj;
						}

						// Set Mask column
						if (this.gridThen[i, (int)THEN_COL.MASK].Text != "")
							thenAct.Mask = Convert.ToUInt64(HDTMaskEdit.UnmaskedData(this.gridThen[i, (int)THEN_COL.MASK].Text, this.gridThen[i, (int)THEN_COL.MASK].MaskEdit.Mask), 16);
					}
					catch (Exception e)
					{
						Console.WriteLine(e.ToString());
						success = false;
					}
				}
			}

			// Delete unnecessary then actions
			if (success)
			{
				// Surplus actions are removed from the top down, only after a fully successful
				// pass, matching the If cleanup.
				for (int j = m_clause.ThenActionCount - 1; j >= numThenActions; --j)
				{
					m_clause.RemoveThenAction(j);
				}
			}

			// One message covers every failure, including conversion errors that were only written
			// to the console.
			if (!success)
				MessageBox.Show("Please select or enter data into empty buttons or required fields of blue background.", "Events Analyzer error");

			return success;
		}

        /// <summary>
        /// Gather an array list of registers or counters for every node and core number
        /// </summary>
        /// <param name="node">Node number</param>
        /// <param name="core">Core number</param>
        /// <param name="obj">Register object or counter number</param>
        /// <returns>Array list object</returns>
		protected ArrayList GetObjectList(int node, int core, Object obj)
		{
			// A node and a core that both name a real position need no list, and null tells the
			// caller to store the single object. A node index of NumNodes or more selects every
			// node, and a core index at or past a node's core count selects every core of that
			// node.
			if (node < ETController.NumNodes && core < ETController.NumCores(node))
				return null;

			// The result is indexed [node][core]: null for a node that was not selected, otherwise
			// an ArrayList with one slot per core. nodeIdx is incremented in both branches, so it
			// always equals i.
			ArrayList onj = new ArrayList();
			int nodeIdx = 0;
			for (int i = 0; i < ETController.NumNodes; ++i)
			{
				if (node < ETController.NumNodes && node != i)
				{
					onj.Add(null);
					++nodeIdx;
				}
				else
				{
					onj.Add(new ArrayList());
					for (int j = 0; j < ETController.NumCores(i); ++j)
					{
						// Example with 2 nodes of 4 cores, node 1 and core 4: node 0 gets null,
						// and node 1 gets four slots, one per core, each holding that core's
						// counterpart of obj. Within a selected node, cores other than a chosen
						// real core get null, and object types other than Register or memory
						// object give null slots.
						if (core < ETController.NumCores(i) && core != j)
							(onj[nodeIdx] as ArrayList).Add(null);
						else if (obj is Register)
						{
							(onj[nodeIdx] as ArrayList).Add(m_controller.GetRegisterArray(i, j).RegByID((obj as Register).ID));
						}
                        else if (obj is SPBMemDisasmObj)
                        {
                            // A memory object is rebuilt for each core, with the source's segment,
                            // address, size, type and offset settings bound to that core.
                            SPBMemDisasmObj memDisasmObj = new SPBMemDisasmObj();
                            memDisasmObj.UpdateInputAttributes(m_controller.GetCore(i, j),
                                (obj as SPBMemDisasmObj).Segment,
                                (obj as SPBMemDisasmObj).StartAddress,
                                (obj as SPBMemDisasmObj).AddressType,
                                (obj as SPBMemDisasmObj).NumOfBytes,
                                (obj as SPBMemDisasmObj).AutoPhysType,
                                (obj as SPBMemDisasmObj).Phys_Type,
                                (obj as SPBMemDisasmObj).Offset);
                            // Segment registers are matched again by ID on the target core only
                            // when both are set. Otherwise the new object keeps what
                            // UpdateInputAttributes gave it.
                            if ((obj as SPBMemDisasmObj).SegmentReg != null && (obj as SPBMemDisasmObj).SegOffsetReg != null)
                            {
                                memDisasmObj.SegmentReg = m_controller.GetRegisterArray(i, j).RegByID((obj as SPBMemDisasmObj).SegmentReg.ID);
                                memDisasmObj.SegOffsetReg = m_controller.GetRegisterArray(i, j).RegByID((obj as SPBMemDisasmObj).SegOffsetReg.ID);
                            }
                            (onj[nodeIdx] as ArrayList).Add(memDisasmObj);
                        }
						else
							(onj[nodeIdx] as ArrayList).Add(null);
					}
					++nodeIdx;
				}
			}
			return onj;
		}

        /// <summary>
        /// Initializes a counter cell at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
        /// <param name="nIdx">Index to the counter combo box</param>
		protected void SetupCounterCell(HDTGridControl grid, int nRow, int nCol, int nIdx)
		{
			grid[nRow, nCol].CellType = "ComboBox";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;

			// Set the choices
			StringCollection list = m_controller.CounterList;
			grid[nRow, nCol].ChoiceList = list;
			// An index past the end shows the last counter, but ValueMember keeps the index as
			// given, so SaveClause stores the original number. Example: 4 counters and nIdx 6
			// shows the fourth, with ValueMember "6".
			if (nIdx < list.Count)
				grid[nRow, nCol].Text = list[nIdx];
			else
				grid[nRow, nCol].Text = list[list.Count-1];
			grid[nRow, nCol].ValueMember = Convert.ToString(nIdx, 10);
		}

        /// <summary>
        /// Initializes a state cell at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
        /// <param name="nIdx">Index number to the state combo box</param>
		protected void SetupStateCell(HDTGridControl grid, int nRow, int nCol, int nIdx)
		{
			grid[nRow, nCol].CellType = "ComboBox";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;

			// Set the choices
			StringCollection list = m_controller.StateNumList;
			grid[nRow, nCol].ChoiceList = list;
			// States follow the same rule: an index past the end shows the last state and keeps
			// the given index in ValueMember.
			if (nIdx < list.Count)
				grid[nRow, nCol].Text = list[nIdx];
			else
				grid[nRow, nCol].Text = list[list.Count-1];
			grid[nRow, nCol].ValueMember = Convert.ToString(nIdx, 10);
		}

        /// <summary>
        /// Initializes a register cell at position (nRow, nCol)
        /// </summary>
        /// <param name="RegClass">Register class - GPR, SRB, or MSR</param>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
        /// <param name="nIdx">Index number to the register combo box</param>
        /// <param name="regObj">Register object</param>
		protected void SetupRegCell(REG_CLASS RegClass, HDTGridControl grid, int nRow, int nCol, int nIdx, Object regObj)
		{
			// ValueMember is set first, so the index is stored even when no register list is
			// available for this class.
			grid[nRow, nCol].ValueMember = Convert.ToString(nIdx, 10);
			ArrayList regList = null;
			int nNode = 0, nCore = 0;
			// Register lists depend on the row's node and core, and GetNodeCoreNum maps the last
			// list entry of either to 0.
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);
			
			if (RegClass == REG_CLASS.GPR)
				regList = m_controller.GetGPRList(nNode, nCore);
			else if (RegClass == REG_CLASS.SRB)
				regList = m_controller.GetSRBList(nNode, nCore);
			else if (RegClass == REG_CLASS.MSR)
				regList = m_controller.GetMSRList(nNode, nCore);
			
			if (regList != null)
			{
				// Names are read after RegisterSort has ordered the list, so position i in the
				// combo names regList[i]. The Reg/Addr handler relies on this when it maps a
				// selection index back to a register.
				regList.Sort(new RegisterSort());
				StringCollection list = new StringCollection();
				foreach (Register reg in regList)
				{
					list.Add(reg.Name);
				}

				grid[nRow, nCol].CellType = "ComboBox";
				grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
				grid[nRow, nCol].ChoiceList = list;
				grid[nRow, nCol].ExclusiveChoiceList = true;

				// When a saved Register is supplied it becomes the Tag, and the caller writes its
				// name. Otherwise the entry at nIdx is selected, so nIdx must lie inside the list
				// here.
				if (regObj is Register)
					grid[nRow, nCol].Tag = regObj;
				else if (list.Count > 0)
				{
					grid[nRow, nCol].Text = list[nIdx];
					grid[nRow, nCol].Tag = regList[nIdx] as Register;
				}
			}
			// The item cell to the left keeps the whole sorted list in its Tag, or null when the
			// class had none. The Reg/Addr handler indexes this list with the user's selection.
			grid[nRow, nCol-1].Tag = regList;
		}

        /// <summary>
        /// Initializes a constant value cell at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
		protected void SetupConstantCell(HDTGridControl grid, int nRow, int nCol)
		{
			// An existing value is kept only when the cell is already a non-empty HDTViewCell.
			// Otherwise the cell starts at "0". ValueMember -1 records that no list position
			// applies.
			string val = "0";
			if ("HDTViewCell" == grid[nRow, nCol].CellType && "" != grid[nRow, nCol].Text)
				val = grid[nRow, nCol].Text;

			HDTGridControl.SetCellProperties(grid[nRow, nCol], new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));
			grid[nRow, nCol].Text = HDTMaskEdit.MaskData(val, "HHHHHHHHHHHHHHHH");
			grid[nRow, nCol].ValueMember = Convert.ToString(-1, 10);
		}

        /// <summary>
        /// Initializes a memory address cell at position (nRow, nCol). And displays an abbreviated form of the address.
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
        /// <param name="mObj">Memory object</param>
		protected void SetupMemoryCell(HDTGridControl grid, int nRow, int nCol, object mObj)
		{
			// A null or non-memory object leaves an empty push button with a null Tag. SaveClause
			// rejects it as empty while the cell is enabled.
			SPBMemDisasmObj memObj=null;
			if (mObj is SPBMemDisasmObj)
				memObj = (SPBMemDisasmObj)mObj;

			grid[nRow, nCol].ValueMember = Convert.ToString(-1, 10);
			grid[nRow, nCol].Tag = memObj;
			grid[nRow, nCol].CellType = "PushButton";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow, nCol].Description = "";

			if (memObj == null)
				return;

			// Get abbreviated form of address and display it
			if (memObj.SegOffsetReg != null && memObj.SegmentReg != null)
			{
                // With both segment registers set, the caption is register-based: for register
                // names X and Y and offset 16 it reads "X:Y + 0x10". An offset of zero or less
                // adds nothing.
                String logical = memObj.SegmentReg.Name + ":" + memObj.SegOffsetReg.Name;
                if (0 < memObj.Offset)
                    logical += " + " + String.Format("0x{0:X}", memObj.Offset);
                grid[nRow, nCol].Description = logical;
			}
            else if (2 <= (int)memObj.AddressType)
			{
                int logicalMaxWidth = ((DisasmDataObj)memObj).core.RegisterArray.RegByID("200000000E1").ValueSizeInBits;
                int offsetMaxWidth = ((DisasmDataObj)memObj).core.RegisterArray.RegByID("10000000000").ValueSizeInBits;
                String logicalString = Convert.ToString((Int64)memObj.Segment, 16);
				logicalString = HDTMaskEdit.MaskData(logicalString, HDTMaskEdit.GetHexMask(logicalMaxWidth));
                String offsetString = Convert.ToString((Int64)((DisasmDataObj)memObj).StartAddress, 16);
				offsetString = HDTMaskEdit.MaskData(offsetString, HDTMaskEdit.GetHexMask(offsetMaxWidth));

				String logical = logicalString + ":" + offsetString;
				grid[nRow, nCol].Description = logical;
			}
			else if (1 >= (int)memObj.AddressType)
			{
                String offsetString = Convert.ToString((Int64)((DisasmDataObj)memObj).StartAddress, 16);
                offsetString = HDTMaskEdit.MaskData(offsetString, HDTMaskEdit.GetHexMask(((DisasmDataObj)memObj).core.RegisterArray.RegByID("10000000000").ValueSizeInBits));

				grid[nRow, nCol].Description = offsetString;
			}
		}

		// Used for port access (Byte, Word, DWord)
        /// <summary>
        /// Initializes a I/O cell at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
		protected void SetupIOCell(HDTGridControl grid, int nRow, int nCol)
		{
			// Same pattern as SetupConstantCell, but the mask comes from
			// HDTMaskEdit.GetHexMask(16) rather than a literal.
			string val = "0";
			if ("HDTViewCell" == grid[nRow, nCol].CellType && "" != grid[nRow, nCol].Text)
				val = grid[nRow, nCol].Text;

            HDTGridControl.SetCellProperties(grid[nRow, nCol], new HDTGridTextBoxObject(HDTMaskEdit.GetHexMask(16)));
            grid[nRow, nCol].Text = HDTMaskEdit.MaskData(val, HDTMaskEdit.GetHexMask(16));
			grid[nRow, nCol].ValueMember = Convert.ToString(-1, 10);
		}

        /// <summary>
        /// Initializes the cell for the breakpoint condition at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
        /// <param name="nRegAddrIdx">Index to the selection combo box</param>
		protected void SetupBrkptStatusCell(HDTGridControl grid, int nRow, int nCol, int nRegAddrIdx)
		{
			int nIdx = 0;
			int nNode = 0, nCore = 0;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);
			StringCollection list = m_controller.BrkptStatusList(nNode, nCore);

			grid[nRow, nCol].CellType = "ComboBox";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow, nCol].ChoiceList = list;
			grid[nRow, nCol].ExclusiveChoiceList = true;

			// A stored index outside the list falls back to 0. Every column from the next one up
			// to ColCount - 2, the column before Rem, is then disabled.
			if (nRegAddrIdx < list.Count && nRegAddrIdx >= 0)
				nIdx = nRegAddrIdx;
			else
				nIdx = 0;
			grid[nRow, nCol].Text = list[nIdx];
			grid[nRow, nCol].ValueMember = Convert.ToString(nIdx, 10);
			DisableColumns(grid, nRow, nCol+1, grid.ColCount - 2);
		}

        /// <summary>
        /// Initializes the cell to do nothing with "True" or "False" at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
		protected void SetupTrueFalseCells(HDTGridControl grid, int nRow, int nCol)
		{
			// Nothing is set in the cell itself: it and every column up to ColCount - 2 are
			// disabled. From the If grid's ITEM column this covers Reg/Addr through Mask, so a
			// TRUE or FALSE row has no operator, match item or mask.
			DisableColumns(grid, nRow, nCol, grid.ColCount - 2);
		}

        /// <summary>
        /// Initializes the cell for internal Exit/Enter HDT to at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
		protected void SetupExitHDTCells(HDTGridControl grid, int nRow, int nCol)
		{
			// Shows the precondition list, starting at its first entry with ValueMember 0. Columns
			// 5 to 7 are disabled on gridThen whatever grid is passed in.
			StringCollection list = m_controller.ExitHDTPreCondList;
			grid[nRow, nCol].CellType = "ComboBox";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow, nCol].ChoiceList = list;
			grid[nRow, nCol].ExclusiveChoiceList = true;
			// An empty list leaves the cell's text as it was, but ValueMember is still set to 0.
			if (list.Count > 0)
				grid[nRow, nCol].Text = list[0];
			grid[nRow, nCol].ValueMember = Convert.ToString(0, 10);
			DisableColumns(gridThen, nRow, 5, 7);
		}

        /// <summary>
        /// Initializes the Add/Rem buttons at the end of a row
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="strText">Text to be displayed in the Rem button</param>
		protected void SetupAddRemButtonCell(HDTGridControl grid, int nRow, string strText)
		{
			// Rem goes in the second-to-last column and Add in the last, which lines up with
			// REM_BUTTON and ADD_BUTTON in both enums. The Rem caption is fixed.
			int nCol = grid.ColCount - 1;
			grid[nRow, nCol].CellType = "PushButton";
			grid[nRow, nCol].Description = "Rem";
			grid[nRow, nCol].CellAppearance = GridCellAppearance.Raised;
			++nCol;
			grid[nRow, nCol].CellType = "PushButton";
			grid[nRow, nCol].Description = "Add";
			grid[nRow, nCol].CellAppearance = GridCellAppearance.Raised;
		}

        /// <summary>
        /// Initializes the cells of operating modes at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid</param>
		protected void SetupOpModeCells(HDTGridControl grid, int nRow, int nCol)
		{
			grid[nRow, nCol].CellType = "ComboBox";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;

			// Set the choices
			StringCollection list = m_controller.OpModeNameList;
			grid[nRow, nCol].ChoiceList = list;
			grid[nRow, nCol].ExclusiveChoiceList = true;
			// Starts at the first mode, so the list must not be empty. The columns after it, up to
			// the one before Rem, are disabled.
			grid[nRow, nCol].Text = list[0];
			grid[nRow, nCol].ValueMember = Convert.ToString(0, 10);
			DisableColumns(grid, nRow, nCol+1, grid.ColCount - 2);
		}

        /// <summary>
        /// Initializes the feature cells at position (nRow, nCol) for the given feature object
        /// </summary>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nCol">Column index in the grid; note: one cell to the right will show the feature object name</param>
        /// <param name="featureName">Feature object name</param>
        /// <param name="fileName">File name of the perl script for the feature</param>
		protected void SetupFeature(int nRow, int nCol, string featureName, string fileName)
		{
			// Node and core come from the Then row. The feature opens on that node and core with
			// its own node and core selection turned off.
			int nNode=0, nCore=0;
			GetNodeCoreNum(gridThen, nRow, ref nNode, ref nCore);
			// A form that does not implement both interfaces is ignored, and the cell is left as
			// it was.
			Form frm = HDTGlobals.HDTApplication.CreateFeature(featureName, false);
			
			if (frm is IFeatureForEventsTrigger && frm is IHDTFeatureController)
			{
				// TopLevel must be true for ShowDialog to show the form modally.
				frm.TopLevel = true;
				(frm as IHDTFeatureController).HDTFeatureController.SetNodeCore(nNode, nCore);
				(frm as IHDTFeatureController).HDTFeatureController.WriteAllVisible = false;
				(frm as IHDTFeatureController).HDTFeatureController.WriteChgVisible = false;
				(frm as IHDTFeatureController).HDTFeatureController.NodeCoreEnabled = false;
				(frm as IHDTFeatureController).HDTFeatureController.AddCloseCancelButtons();
				(frm as IFeatureForEventsTrigger).DisableControls();
				// A script is written only on OK and only when the form implements ISaveToPerl. An
				// empty fileName is replaced by a new temporary file from Path.GetTempFileName.
				// FileMode.Create truncates an existing file, so a later click rewrites the same
				// script.
				if (frm.ShowDialog() == DialogResult.OK)
				{
					if (frm is ISaveToPerl)
					{
						if (fileName.Length < 1)
						{
							fileName = Path.GetTempFileName();
						}
						FileStream ofs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
						StreamWriter sw = new StreamWriter(ofs);
						(frm as ISaveToPerl).SaveToPerlWriteAll(sw);
						sw.Flush();
						ofs.Close();
					}
				}
				// Runs on OK and on cancel alike, so the caption is always fileName. After a
				// cancel on a fresh choice that is the empty name passed in.
				SetupOpenSaveFileCells(gridThen, nRow, nCol, fileName);			
			}
		}

        /// <summary>
        /// Calculates node and core number from the grid selection combo boxes
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index in the grid</param>
        /// <param name="nNode">Node number</param>
        /// <param name="nCore">Core number</param>
		protected void GetNodeCoreNum(HDTGridControl grid, int nRow, ref int nNode, ref int nCore)
		{
			int nNodeCol = 0;
			int nCoreCol = 0;
			StringCollection nodeList = null;
			StringCollection coreList = null;
			// The node list is taken only for gridIf or gridThen. Both grids store node and core
			// as base-10 indexes in ValueMember.
			if (grid == this.gridIf)
			{
				nNodeCol = (int) IF_COL.NODE;
				nCoreCol = (int) IF_COL.CORE;
				nodeList = this.gridIf[nRow, (int) IF_COL.NODE].ChoiceList;
			}
			else if (grid == this.gridThen)
			{
				nNodeCol = (int) THEN_COL.NODE;
				nCoreCol = (int) THEN_COL.CORE;
				nodeList = this.gridThen[nRow, (int) THEN_COL.NODE].ChoiceList;
			}
			coreList = grid[nRow, nCoreCol].ChoiceList;

			// For the cell that is current in this grid, the index is read from the live combo
			// box. Every other cell uses its stored ValueMember.
			if (grid.CurrentCell.RowIndex == nRow && grid.CurrentCell.ColIndex == nNodeCol)
				nNode = FormUtilities.GetComboBoxIndex(grid);
			else
				nNode = Convert.ToInt32(grid[nRow, nNodeCol].ValueMember, 10);
			if (grid.CurrentCell.RowIndex == nRow && grid.CurrentCell.ColIndex == nCoreCol)
				nCore = FormUtilities.GetComboBoxIndex(grid);
			else
				nCore = Convert.ToInt32(grid[nRow, nCoreCol].ValueMember, 10);

			// The last entry of either list maps to 0, so lookups use node or core 0 whenever the
			// last choice is selected. Example: node entries A, B, C with C chosen gives nNode 0.
			if (nNode == nodeList.Count - 1)
				nNode = 0;
			if (nCore == coreList.Count - 1)
				nCore = 0;

		}

        /// <summary>
        /// Runs the Set Memory dialog
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index</param>
        /// <param name="nCol">Column index</param>
        /// <param name="changeCore">Indicates whether the core was changed since the dialog was called up the last time.
		/// If changeCore is true, then the controller will regenerate a new core object.</param>
		protected void RunMemoryDialog(HDTGridControl grid, int nRow, int nCol, bool changeCore)
		{
			int nNode = -1;
			int nCore = -1;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);

            MemAddrInputForm dlg = new MemAddrInputForm(8u);

            // A memory object already in the cell seeds the dialog, and with changeCore it is
            // moved to the row's current node and core. Otherwise the dialog starts from that core
            // alone.
            if (grid[nRow, nCol].Tag is SPBMemDisasmObj)
            {
                dlg.Init((SPBMemDisasmObj)grid[nRow, nCol].Tag);
                if (changeCore)
                {
                    dlg.ChangeCore(m_controller.GetCore(nNode, nCore));
                }
            }

            else
            {
                dlg.Init(m_controller.GetCore(nNode, nCore));
            }

			// If changeCore, then create a new core object; otherwise allow the dialog to be displayed
			//    allowing the user to type in a value, and then create a core object with the value entered.
			if (changeCore || DialogResult.OK == dlg.ShowDialog(this))
			{
				// With changeCore, the short-circuit skips ShowDialog and the object is recreated
				// for the new core straight away. After a cancel, the cell is rebuilt from the
				// dialog's MemObj without recreating it.
				dlg.ReCreateMemObj();
				SetupMemoryCell(grid, nRow, nCol, dlg.MemObj);
			}
			else
				SetupMemoryCell(grid, nRow, nCol, dlg.MemObj);
            if (null != dlg.MemObj)
                dlg.MemObj.UseSPB = false;  // spb is not valid here because it is local
		}

        /// <summary>
        /// Runs the SaveTextReports dialog
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index</param>
        /// <param name="nCol">Column index</param>
		protected void RunSaveTextDialog(HDTGridControl grid, int nRow, int nCol)
		{
			int nNode = -1;
			int nCore = -1;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);

			SaveTextReportsController ctrl;
			// A controller already in the cell's Tag is edited in place. Its node and core are
			// updated from the row before the dialog opens, even if it is then cancelled.
			if (grid[nRow, nCol].Tag is SaveTextReportsController)
				ctrl = grid[nRow, nCol].Tag as SaveTextReportsController;
			else
				ctrl = new SaveTextReportsController();
			ctrl.Node = nNode;
			ctrl.Core = nCore;
            
			DlgSaveTextReports dlg = new DlgSaveTextReports("Save Text Reports", ctrl);

			DialogResult retVal = dlg.ShowDialog(this);
			// OK puts the controller in the Tag and its FileName in the caption. Cancel rebuilds
			// the cell from its current caption and leaves the Tag as it was.
			if (retVal == DialogResult.OK)
				SetupOpenSaveFileCells(grid, nRow, nCol, ctrl);
			else
				SetupOpenSaveFileCells(grid, nRow, nCol, grid[nRow, nCol].Description);
		}

        /// <summary>
        /// Initializes the open/save file cell at position (nRow, nCol)
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index</param>
        /// <param name="nCol">Column index</param>
        /// <param name="obj">An object whose type determines how to initialize the cell. If it's a SaveTextReportsController, it's a cell to
		/// display the SaveTextReportsController dialog. If it's a string, it's a cell to open/save a filename.</param>
		protected void SetupOpenSaveFileCells(HDTGridControl grid, int nRow, int nCol, Object obj)
		{
			// ValueMember -1 is what SaveClause parses as the Reg/Addr index for file cells.
			grid[nRow, nCol].ValueMember = Convert.ToString(-1, 10);
			grid[nRow, nCol].CellType = "PushButton";
			grid[nRow, nCol].HorizontalAlignment = GridHorizontalAlignment.Left;

			// A controller is stored in Tag and its FileName is shown. A string is only shown.
			// Null or any other object leaves the caption unchanged.
			if (obj is SaveTextReportsController)
			{
				grid[nRow, nCol].Tag = obj;
				grid[nRow, nCol].Description = (obj as SaveTextReportsController).FileName;
			}
			else if (obj is string)
			{
				grid[nRow, nCol].Description = (string) obj;
			}
			// Columns after the file cell, up to the one before Rem, are cleared and disabled.
			DisableColumns(grid, nRow, nCol+1, grid.ColCount - 2);
		}

        /// <summary>
        /// Enables or disables the Node column and Core column for both the "If" and "Then" grids
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index</param>
        /// <param name="enabled">Indicates whether the two cells should be enabled or disabled</param>
		protected void EnableNodeCore(HDTGridControl grid, int nRow, bool enabled)
		{
			int nNodeCol = 0;
			int nCoreCol = 0;
			// Any grid other than gridIf is treated as the Then grid.
			if (grid == this.gridIf)
			{
				nNodeCol = (int) IF_COL.NODE;
				nCoreCol = (int) IF_COL.CORE;
			}
			else 
			{
				nNodeCol = (int) THEN_COL.NODE;
				nCoreCol = (int) THEN_COL.CORE;
			}

			// The Enabled flags decide what SaveClause stores: disabled node and core are saved as
			// -1. InactiveBorder greys them to show this.
			if (enabled)
			{
				grid[nRow, nNodeCol].Enabled = true;
				grid[nRow, nNodeCol].BackColor = System.Drawing.SystemColors.Window;
				grid[nRow, nCoreCol].Enabled = true;
				grid[nRow, nCoreCol].BackColor = System.Drawing.SystemColors.Window;
			}
			else
			{
				grid[nRow, nNodeCol].Enabled = false;
				grid[nRow, nNodeCol].BackColor = System.Drawing.SystemColors.InactiveBorder;
				grid[nRow, nCoreCol].Enabled = false;
				grid[nRow, nCoreCol].BackColor = System.Drawing.SystemColors.InactiveBorder;
			}
		}

        /// <summary>
        /// Initializes the "Do Nothing" cells at row nRow
        /// </summary>
        /// <param name="nRow">Row index to the "Then" grid</param>
		protected void SetupDoNothingCells(int nRow)
		{
			// Node and core plus Reg/Addr through Mask (columns 4 to 7) are disabled, so such a
			// row saves only its action, with node and core -1.
			EnableNodeCore(gridThen, nRow, false);
			DisableColumns(gridThen, nRow, 4, 7);
		}

        /// <summary>
        /// Disables selected columns in the grid
        /// </summary>
        /// <param name="grid">Grid control object</param>
        /// <param name="nRow">Row index</param>
        /// <param name="startCol">Start column index</param>
        /// <param name="endCol">End column index</param>
		protected void DisableColumns(HDTGridControl grid, int nRow, int startCol, int endCol)
		{
			// Push buttons become Static so they cannot be clicked. Every cell in the inclusive
			// range gets ValueMember -1 and empty text, which parse cleanly in SaveClause. Other
			// cell types keep their type. Cells are enabled again only by the selection handlers.
			for (int i = startCol; i <= endCol; ++i)
			{
				if ("PushButton" == grid[nRow, i].CellType)
					grid[nRow, i].CellType = "Static";
				grid[nRow, i].ValueMember = Convert.ToString(-1, 10);
				grid[nRow, i].Text = "";
				grid[nRow, i].Enabled = false;
			}
		}

        /// <summary>
        /// If the combo box selection on the "If" grid is changed, this function handles changing the display of the affected rows
        /// </summary>
        /// <param name="nRow">Row index</param>
        /// <param name="nCol">Column index</param>
        /// <param name="sSelText">Selection text</param>
        /// <param name="nSelIdx">Selection index</param>
        /// <param name="comboBoxAction">Indicates whether the function is called by a user action or programmatic</param>
        /// <param name="obj">Register object if applicable</param>
		protected void gridIf_HandleComboBoxSelection(int nRow, int nCol, string sSelText, int nSelIdx, bool comboBoxAction, Object obj)
		{
			// Three column groups are handled: node and core, item and match item, and the two
			// Reg/Addr columns. Other columns get only the focus redraw at the end.
			if (nCol == (int) IF_COL.NODE || nCol == (int) IF_COL.CORE)
			{
				// Set index number so that it can be queried later
				gridIf[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);

				// Choosing a node loads that node's cores. For the last node entry, the core is
				// reset to the first core entry.
				if (nCol == (int) IF_COL.NODE)
				{
					StringCollection cores = m_controller.CoreList(nSelIdx, true);
					gridIf[nRow, (int) IF_COL.CORE].ChoiceList = cores;
					if (m_ifNodeList.Count - 1 == nSelIdx)
						gridIf[nRow, (int) IF_COL.CORE].Text = cores[0];
				}

				// Only a user choice spreads to other rows. Calls from setup or DisplayClause pass
				// false and change just this row.
				if (comboBoxAction)
				{
					// Picking the last node entry pushes that same entry into every If row below,
					// each through a non-user call.
					for (int i = nRow+1; i <= gridIf.RowCount; ++i)
					{
						if (nCol == (int) IF_COL.NODE && m_ifNodeList.Count - 1 == nSelIdx)
						{
							gridIf[i, (int) IF_COL.NODE].Text = gridIf[i, (int) IF_COL.NODE].ChoiceList[m_ifNodeList.Count - 1];
							gridIf_HandleComboBoxSelection(i, (int) IF_COL.NODE, gridIf[i, (int) IF_COL.NODE].ChoiceList[m_ifNodeList.Count - 1], m_ifNodeList.Count - 1, false, null);
						}
					}
					
					// Every Then row is then brought into line. The Then grid's current cell is
					// moved onto that row's node or core cell, which also decides which cell
					// GetNodeCoreNum reads live.
					for (int i = 1; i <= this.gridThen.RowCount; ++i)
					{
						if (nCol == (int) IF_COL.NODE)
						{
							gridThen.CurrentCell.MoveTo(i, (int)THEN_COL.NODE, GridSetCurrentCellOptions.SetFocus);
							// If the last node entry was chosen, the Then row gets a fresh
							// NodeList(true) with its last entry selected. If the Then row shows
							// the text of the If list's last entry, it switches to NodeList(false)
							// with its first entry. Otherwise the row is left as it is.
							if (m_ifNodeList.Count - 1 == nSelIdx)
							{
								StringCollection thenNodeList = m_controller.NodeList(true);
								gridThen[i, (int)THEN_COL.NODE].ChoiceList = thenNodeList;
								gridThen[i, (int)THEN_COL.NODE].Text = thenNodeList[thenNodeList.Count - 1];
								gridThen_HandleComboBoxSelection(i, (int)THEN_COL.NODE, thenNodeList[thenNodeList.Count - 1], thenNodeList.Count - 1, false, null);
							}
							else if (m_ifNodeList[m_ifNodeList.Count-1] == gridThen[i, (int)THEN_COL.NODE].Text)
							{
								StringCollection thenNodeList = m_controller.NodeList(false);
								gridThen[i, (int)THEN_COL.NODE].ChoiceList = thenNodeList;
								gridThen[i, (int)THEN_COL.NODE].Text = thenNodeList[0];
								gridThen_HandleComboBoxSelection(i, (int)THEN_COL.NODE, thenNodeList[0], 0, false, null);
							}
						}
						else
						{
							// For a core change, the chosen core's text is compared with the text
							// of the If node list's last entry. The Then row's own node index
							// selects which cores are loaded, and the same switch between true and
							// false lists applies.
							gridThen.CurrentCell.MoveTo(i, (int)THEN_COL.CORE, GridSetCurrentCellOptions.SetFocus);
							if (m_ifNodeList[m_ifNodeList.Count-1] == sSelText)
							{
								StringCollection thenCoreList = m_controller.CoreList(Convert.ToInt32(gridThen[i, (int)THEN_COL.NODE].ValueMember, 10), true);
								gridThen[i, (int)THEN_COL.CORE].ChoiceList = thenCoreList;
								gridThen[i, (int)THEN_COL.CORE].Text = thenCoreList[thenCoreList.Count - 1];
								gridThen_HandleComboBoxSelection(i, (int)THEN_COL.CORE, thenCoreList[thenCoreList.Count - 1], thenCoreList.Count - 1, false, null);
							}
							else if (m_ifNodeList[m_ifNodeList.Count-1] == gridThen[i, (int)THEN_COL.CORE].Text)
							{
								StringCollection thenCoreList = m_controller.CoreList(Convert.ToInt32(gridThen[i, (int)THEN_COL.NODE].ValueMember, 10), false);
								gridThen[i, (int)THEN_COL.CORE].ChoiceList = thenCoreList;
								gridThen[i, (int)THEN_COL.CORE].Text = thenCoreList[0];
								gridThen_HandleComboBoxSelection(i, (int)THEN_COL.CORE, thenCoreList[0], 0, false, null);
							}
						}
					}
				}

				// Check whether if nodes and cores need to be updated
				if (comboBoxAction && m_ifNodeList.Count - 1 > nSelIdx)
				{
					if (gridIf[nRow, (int) IF_COL.ITEM].Text == "Memory")
					{
						RunMemoryDialog(gridIf, nRow, (int) IF_COL.ITEM + 1, true);
					}
					else
					{
						gridIf_HandleComboBoxSelection(nRow, (int) IF_COL.ITEM, 
							gridIf[nRow, (int) IF_COL.ITEM].Text, 
							Convert.ToInt32(gridIf[nRow, (int) IF_COL.ITEM].ValueMember, 10), false, null);
						if (gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text == "Memory")
						{
							RunMemoryDialog(gridIf, nRow, (int) IF_COL.MATCH_ITEM + 1, true);
						}
                        else
                        {
                            gridIf_HandleComboBoxSelection(nRow, (int)IF_COL.MATCH_ITEM, 
                                gridIf[nRow, (int)IF_COL.MATCH_ITEM].Text, 
                                Convert.ToInt32(gridIf[nRow, (int)IF_COL.MATCH_ITEM].ValueMember, 10), false, null);
                        }
					}
				}
			}
			else if (nCol == (int) IF_COL.ITEM || nCol == (int) IF_COL.MATCH_ITEM)
			{
				int nIdx = 0;
				// Choosing a left item enables every column to its right. The case below may
				// disable some of them again.
				if (nCol == (int) IF_COL.ITEM)
				{
					this.gridIf[nRow, (int) IF_COL.REG_ADDR].Enabled = true;
					this.gridIf[nRow, (int) IF_COL.OPERATOR].Enabled = true;
					this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Enabled = true;
					this.gridIf[nRow, (int) IF_COL.MATCH_REG_ADDR].Enabled = true;
					this.gridIf[nRow, (int) IF_COL.MASK].Enabled = true;
				}

				// Set selection index number so that it can be queried later
				gridIf[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				
				// If we're not user interacting and there's a previous selection option
				if (!comboBoxAction && "" != gridIf[nRow, nCol+1].ValueMember)
				{
					// On a replay, the position stored in the next column (a register, counter or
					// status index) is reused. A user choice starts at 0.
					nIdx = Convert.ToInt32(gridIf[nRow, nCol+1].ValueMember, 10);
				}

				// Each item type reshapes the next column: a text box for Constant and I/O, a
				// register combo for GPR, SRB and MSR, counter, status or mode combos, a memory
				// button, or disabled cells. TRUE and FALSE disable node and core, Constant leaves
				// them as they are, and Counter and I/O disable them only as a left item with no
				// match item yet.
				switch (sSelText)
				{
					case "Constant":
						SetupConstantCell(gridIf, nRow, nCol+1);
						if (!this.gridIf[nRow, (int) IF_COL.NODE].Enabled)
							EnableNodeCore(gridIf, nRow, false);
						break;
					case "TRUE":
					case "FALSE":
						EnableNodeCore(gridIf, nRow, false);
						SetupTrueFalseCells(gridIf, nRow, nCol+1);
						break;
					case "GPR":
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridIf, nRow, nCol+1, nIdx, obj);
						break;
					case "SRB":
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridIf, nRow, nCol+1, nIdx, obj);
						break;
					case "MSR":
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridIf, nRow, nCol+1, nIdx, obj);
						break;
					case "Counter":
						SetupCounterCell(gridIf, nRow, nCol+1, nIdx);
						if (nCol == (int) IF_COL.ITEM && "" == this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text)
							EnableNodeCore(gridIf, nRow, false);
						break;
					case "Memory":
						EnableNodeCore(gridIf, nRow, true);
						// A user choice of Memory opens the dialog at once. A replay rebuilds the
						// button only when obj is a memory object.
						if (comboBoxAction)
						{
							RunMemoryDialog(gridIf, nRow, nCol + 1, false);
						}
						else if (obj is SPBMemDisasmObj)
						{
							SetupMemoryCell(gridIf, nRow, nCol + 1, obj as SPBMemDisasmObj);
						}
						break;
					case "Breakpoint Status":
						EnableNodeCore(gridIf, nRow, true);
						SetupBrkptStatusCell(gridIf, nRow, nCol+1, nIdx);
						break;
					case "I/O (Byte)":
					case "I/O (Word)":
					case "I/O (DWord)":
						SetupIOCell(gridIf, nRow, nCol+1);
						if (nCol != (int) IF_COL.MATCH_ITEM && "" == this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text)
							EnableNodeCore(gridIf, nRow, false);
						break;
					case "DBRdy high":
						SetupTrueFalseCells(gridIf, nRow, nCol+1);
						EnableNodeCore(gridIf, nRow, true);
						break;
					case "Operating Mode":
						SetupOpModeCells(gridIf, nRow, nCol+1);
						EnableNodeCore(gridIf, nRow, true);
						break;
				}
				// Whenever the mask stays enabled it is reset to all ones. 18446744073709551615 is
				// 2^64 - 1, which as Int64 is -1, and Convert.ToString(-1, 16) gives sixteen f
				// digits, upper-cased to FFFFFFFFFFFFFFFF. DisplayClause writes any stored mask
				// after this.
				if(this.gridIf[nRow, (int) IF_COL.MASK].Enabled)
				{
					ulong mask = 18446744073709551615;
					this.gridIf[nRow, (int) IF_COL.MASK].Text = HDTMaskEdit.MaskData(Convert.ToString((Int64)mask, 16).ToUpper(), this.gridIf[nRow, (int)IF_COL.MASK].MaskEdit.Mask);										// default: all bits are selected
				}
				// If Match Item for this "If" clause is empty, then select the first operator, change the Match Item to "Constant" and set default 0.
				if (nCol == (int) IF_COL.ITEM && 
					this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Enabled && 
					this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text.Length < 1)
				{
					// TRUE and FALSE never reach this point, because they disable the match item.
					// The replay passes index -1, since a Constant has no list position.
					this.gridIf[nRow, (int) IF_COL.OPERATOR].Text = this.gridIf[nRow, (int) IF_COL.OPERATOR].ChoiceList[0];
					this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text = "Constant";
					gridIf_HandleComboBoxSelection(nRow, (int) IF_COL.MATCH_ITEM, 
						this.gridIf[nRow, (int) IF_COL.MATCH_ITEM].Text, -1, false, null);
				}
			}
			else if (nCol == (int) IF_COL.REG_ADDR || nCol == (int) IF_COL.MATCH_REG_ADDR)
			{
				// Set index number so that it can be queried later
				gridIf[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				// When the user picks a register, the list that SetupRegCell put in the item
				// cell's Tag gives the Register at the same position, and it becomes this cell's
				// Tag for SaveClause. Replays and items without a list use obj instead.
				if (comboBoxAction && gridIf[nRow, nCol-1].Tag is ArrayList)
				{
					gridIf[nRow, nCol].Tag = (gridIf[nRow, nCol-1].Tag as ArrayList)[nSelIdx];
				}
				else
				{
					gridIf[nRow, nCol].Tag = obj;
				}
			}

			// Move focus to next cell and back so that old format can be redrawn.
			if (comboBoxAction)
			{
				gridIf.CurrentCell.MoveRight(1);
				gridIf.CurrentCell.MoveLeft(1);
			}
		}

        /// <summary>
        /// If the combo box selection for the "Then" grid is changed, this function handles changing the display of the affected rows
        /// </summary>
        /// <param name="nRow">Row index</param>
        /// <param name="nCol">Column index</param>
        /// <param name="sSelText">Selection text</param>
        /// <param name="nSelIdx">Selection index</param>
        /// <param name="comboBoxAction">Indicates whether the function is called by a user action or programmatic</param>
        /// <param name="obj">Register object if applicable</param>
		protected void gridThen_HandleComboBoxSelection(int nRow, int nCol, string sSelText, int nSelIdx, 
			bool comboBoxAction, Object obj)
		{
			// A real node index loads CoreList(nSelIdx, false). The last entry loads
			// CoreList(nSelIdx, true) and selects its first core. Both checks use the If grid's
			// node list count.
			if (nCol == (int) THEN_COL.NODE)
			{
				// Set index number so that it can be queried later
				gridThen[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				StringCollection coreList;
				if (m_ifNodeList.Count - 1 > nSelIdx)
					coreList = m_controller.CoreList(nSelIdx, false);
				else
					coreList = m_controller.CoreList(nSelIdx, true);

				gridThen[nRow, (int) THEN_COL.CORE].ChoiceList = coreList;
				if (m_ifNodeList.Count - 1 == nSelIdx)
					gridThen[nRow, (int) THEN_COL.CORE].Text = coreList[0];

				// Check whether if nodes and cores need to be updated
				if (comboBoxAction && m_ifNodeList.Count - 1 > nSelIdx)
				{
					// A real node chosen by the user refreshes the action's and the data item's
					// cells for the new core. Write to Memory and Memory rerun memory setup
					// without a dialog, and other choices are replayed.
					if (gridThen[nRow, (int) THEN_COL.ACTION].Text == "Write to Memory")
					{
						RunMemoryDialog(gridThen, nRow, (int) THEN_COL.ACTION+1, true);
					}
					else
					{
						gridThen_HandleComboBoxSelection(nRow, (int) THEN_COL.ACTION, 
							gridThen[nRow, (int) THEN_COL.ACTION].Text, 
							Convert.ToInt32(gridThen[nRow, (int) THEN_COL.ACTION].ValueMember, 10), false, null);
					}
					if (gridThen[nRow, (int) THEN_COL.DATA_ITEM].Text == "Memory")
					{
						RunMemoryDialog(gridThen, nRow, (int) THEN_COL.DATA_ITEM + 1, true);
					}
                    else
                    {
                        gridThen_HandleComboBoxSelection(nRow, (int)THEN_COL.DATA_ITEM,
                            gridThen[nRow, (int)THEN_COL.DATA_ITEM].Text,
                            Convert.ToInt32(gridThen[nRow, (int)THEN_COL.DATA_ITEM].ValueMember, 10), false, null);
                    }
				}
			}

			// nIdx carries a stored list position into the setup calls and is reset in each
			// branch.
			int nIdx = 0;
			if (nCol == (int) THEN_COL.CORE)
			{
				// Set index number so that it can be queried later
				gridThen[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
			}
			else if (nCol == (int) THEN_COL.ACTION)
			{
				// Enable 
				gridThen[nRow, (int) THEN_COL.REG_ADDR].Enabled = true;
				// These enables come before the switch, so each action starts from an open row and
				// disables only what it does not use.
				gridThen[nRow, (int) THEN_COL.DATA_ITEM].Enabled = true;
				gridThen[nRow, (int) THEN_COL.DATA_REG_ADDR].Enabled = true;
				gridThen[nRow, (int) THEN_COL.MASK].Enabled = true;

				nIdx = 0;
				// Set index number so that it can be queried later
				gridThen[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				
				// If we're not user interacting and there's a previous selection option
				if (!comboBoxAction && "" != gridThen[nRow, nCol+1].ValueMember)
				{
					// As in the If grid, a replay reuses the index stored in the Reg/Addr cell,
					// and a user choice starts at 0.
					nIdx = Convert.ToInt32(gridThen[nRow, nCol+1].ValueMember, 10);
				}
				// Do Nothing, Enter HDT for All and Stop keep only the action. The three Exit
				// entries show a precondition list. Single Step and the two instruction entries
				// keep node and core. Counter and state actions keep only their list. The Write
				// entries set up a target. File, Perl and the setup actions use a file button.
				switch (sSelText)
				{
					case "Do Nothing":
					case "Enter HDT for All":
					case "Stop":
						SetupDoNothingCells(nRow);
						break;
					case "Exit HDT for All":
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;
					case "Exit RIP for All":
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;
					case "Exit Resume for All":
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;
					case "Single Step":
					case "Skip Current Instruction":
					case "Replace Current Instruction with NOPs":
						// Order matters here: SetupDoNothingCells disables node and core, then
						// EnableNodeCore turns them back on.
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, true);
						break;
					case "Increment Counter":
					case "Reset Counter":
						EnableNodeCore(gridThen, nRow, false);
						this.gridThen[nRow, nCol+1].Enabled = true;
						SetupCounterCell(gridThen, nRow, nCol+1, nIdx);
						DisableColumns(gridThen, nRow, 5, 7);
						break;
					case "Go to State":
						EnableNodeCore(gridThen, nRow, false);
						this.gridThen[nRow, nCol+1].Enabled = true;
						SetupStateCell(gridThen, nRow, nCol+1, nIdx);
						DisableColumns(gridThen, nRow, 5, 7);
						break;
					case "Write to GPR":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "Write to SRB":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "Write to MSR":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "Write to Memory":
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							RunMemoryDialog(gridThen, nRow, nCol + 1, false);
						}
						else if (obj is SPBMemDisasmObj)
						{
							SetupMemoryCell(gridThen, nRow, nCol + 1, obj as SPBMemDisasmObj);
						}
						break;
					case "Write to I/O (Byte)":
					case "Write to I/O (Word)":
					case "Write to I/O (DWord)":
						SetupIOCell(gridThen, nRow, nCol+1);
						// Node and core are turned off only when no data item has been chosen yet.
						if ("" == this.gridThen[nRow, (int) THEN_COL.DATA_ITEM].Text)
							EnableNodeCore(gridThen, nRow, false);
						break;
					case "Write to File":
						EnableNodeCore(gridThen, nRow, true);
						// A user choice opens the Save Text Reports dialog. A replay shows obj,
						// which DisplayClause passes from the stored action object.
						if (comboBoxAction)
						{
							RunSaveTextDialog(gridThen, nRow, nCol+1);
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					case "Run Perl File":
						EnableNodeCore(gridThen, nRow, false);
						if (comboBoxAction)
						{
							int index = -1;
							// The file picked in the open dialog becomes the button caption, which
							// SaveClause saves as ActionRegAddr.
							string strFile = FormUtilities.LoadOpenFileDlg(ClauseDefinitionForm.PERL_FILE_FILTER, "", ref index);
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, strFile);
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, obj);
						}
						break;
					case "Run Debug Registers Setup":
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							// A new choice opens the feature form with an empty file name, so on
							// OK the script goes to a temporary file.
							SetupFeature(nRow, nCol + 1, FeatureNames.DebugRegistersForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, obj);
						}
						break;
					case "Run BTHB Control Setup":
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol + 1, FeatureNames.BTHBControlForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, obj);
						}
						break;
					case "Run Breakpoint Setup":
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol + 1, FeatureNames.BreakpointsForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, obj);
						}
						break;
				}
				// Same all-ones default as in the If grid. DisplayClause then applies any stored
				// mask.
				if(this.gridThen[nRow, (int) THEN_COL.MASK].Enabled)
				{
					ulong mask = 18446744073709551615;
					this.gridThen[nRow, (int) THEN_COL.MASK].Text = HDTMaskEdit.MaskData(Convert.ToString((Int64)mask, 16).ToUpper(), this.gridThen[nRow, (int) THEN_COL.MASK].MaskEdit.Mask);										// default: all bits are selected
				}
				// If the Data Item for this "Then" clause is empty, then change the selection to "Constant" and set default 0.
				if (nCol == (int) THEN_COL.ACTION && 
					this.gridThen[nRow, (int) THEN_COL.DATA_ITEM].Enabled && 
					this.gridThen[nRow, (int) THEN_COL.DATA_ITEM].Text.Length < 1)
				{
					// Only actions that leave Data Item enabled and empty get a Constant, replayed
					// with index -1. Do Nothing and similar actions disable it first and are
					// skipped.
					this.gridThen[nRow, (int) THEN_COL.DATA_ITEM].Text = "Constant";
					gridThen_HandleComboBoxSelection(nRow, (int) THEN_COL.DATA_ITEM, 
						this.gridThen[nRow, (int) THEN_COL.DATA_ITEM].Text, -1, false, null);
				}
			}

			else if (nCol == (int) THEN_COL.DATA_ITEM)
			{
				// A data item only reshapes the Data column. Counter, Constant and I/O leave node
				// and core as they are.
				nIdx = 0;
				// Set index number so that it can be queried later
				gridThen[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				
				// If we're not user interacting and there's a previous selection option
				if (!comboBoxAction && "" != gridThen[nRow, nCol+1].ValueMember)
				{
					nIdx = Convert.ToInt32(gridThen[nRow, nCol+1].ValueMember, 10);
				}

				switch (sSelText)
				{
					case "GPR":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "SRB":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "MSR":
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridThen, nRow, nCol+1, nIdx, obj);
						break;
					case "Counter":
						SetupCounterCell(gridThen, nRow, nCol+1, nIdx);
						break;
					case "Constant":
						SetupConstantCell(gridThen, nRow, nCol+1);
						break;
					case "Memory":
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							RunMemoryDialog(gridThen, nRow, nCol + 1, false);
						}
						else if (obj is SPBMemDisasmObj)
						{
							SetupMemoryCell(gridThen, nRow, nCol + 1, obj as SPBMemDisasmObj);
						}
						break;
					case "I/O (Byte)":
					case "I/O (Word)":
					case "I/O (DWord)":
						SetupIOCell(gridThen, nRow, nCol+1);
						break;
				}
			}
			else if (nCol == (int) THEN_COL.REG_ADDR || nCol == (int) THEN_COL.DATA_REG_ADDR)
			{
				// Set index number so that it can be queried later
				gridThen[nRow, nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				// As in the If grid, a user's register choice is mapped through the list in the
				// item cell's Tag, and replays take obj.
				if (comboBoxAction && gridThen[nRow, nCol-1].Tag is ArrayList)
				{
					gridThen[nRow, nCol].Tag = (gridThen[nRow, nCol-1].Tag as ArrayList)[nSelIdx];
				}
				else
				{
					gridThen[nRow, nCol].Tag = obj;
				}
			}

			// Move focus to next cell and back so that old cell format can be redrawn.
			if (comboBoxAction)
			{
				gridThen.CurrentCell.MoveRight(1);
				gridThen.CurrentCell.MoveLeft(1);
			}
		}

        /// <summary>
        /// Enables the default "If row" selection at row nRow
        /// </summary>
        /// <param name="nRow">Row index in the "If" grid</param>
		protected void SetDefaultIfItem(int nRow)
		{
			// New If rows start as TRUE, which disables everything after the item. A fresh row
			// therefore passes SaveClause with no further input.
			this.gridIf[nRow, (int) IF_COL.ITEM].Text = "TRUE";
			gridIf_HandleComboBoxSelection(nRow, (int) IF_COL.ITEM, this.gridIf[nRow, (int) IF_COL.ITEM].Text, -1, false, null);
		}

        /// <summary>
        /// Enables the default "Then row" selection at row nRow
        /// </summary>
        /// <param name="nRow">Row index in the "Then" grid</param>
		protected void SetDefaultThenAction(int nRow)
		{
			// New Then rows start as Do Nothing, which likewise leaves only the action to be
			// saved.
			this.gridThen[nRow, (int) THEN_COL.ACTION].Text = "Do Nothing";
			gridThen_HandleComboBoxSelection(nRow, (int) THEN_COL.ACTION, this.gridThen[nRow, (int) THEN_COL.ACTION].Text, -1, false, null);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only when called through Dispose, not from the
			// finalizer.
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ClauseDefinitionForm));
            this.panelLabelThen = new System.Windows.Forms.Panel();
            this.labelThen = new System.Windows.Forms.Label();
            this.panelIf = new System.Windows.Forms.Panel();
            this.gridIf = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.contextMenu2 = new System.Windows.Forms.ContextMenu();
            this.panelLabelIf = new System.Windows.Forms.Panel();
            this.labelIf = new System.Windows.Forms.Label();
            this.panelThen = new System.Windows.Forms.Panel();
            this.gridThen = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panelIfThen = new System.Windows.Forms.Panel();
            this.splitterIfThen = new System.Windows.Forms.Splitter();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.splitterButtons = new System.Windows.Forms.Splitter();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panelLabelThen.SuspendLayout();
            this.panelIf.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridIf)).BeginInit();
            this.panelLabelIf.SuspendLayout();
            this.panelThen.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridThen)).BeginInit();
            this.panelIfThen.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelLabelThen
            // 
            this.panelLabelThen.Controls.Add(this.labelThen);
            this.panelLabelThen.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLabelThen.Location = new System.Drawing.Point(0, 0);
            this.panelLabelThen.Name = "panelLabelThen";
            this.panelLabelThen.Size = new System.Drawing.Size(852, 24);
            this.panelLabelThen.TabIndex = 3;
            // 
            // labelThen
            // 
            this.labelThen.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelThen.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelThen.Location = new System.Drawing.Point(0, 0);
            this.labelThen.Name = "labelThen";
            this.labelThen.Size = new System.Drawing.Size(852, 24);
            this.labelThen.TabIndex = 0;
            this.labelThen.Text = "Then";
            this.labelThen.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelIf
            // 
            this.panelIf.Controls.Add(this.gridIf);
            this.panelIf.Controls.Add(this.panelLabelIf);
            this.panelIf.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelIf.Location = new System.Drawing.Point(0, 0);
            this.panelIf.Name = "panelIf";
            this.panelIf.Size = new System.Drawing.Size(856, 154);
            this.panelIf.TabIndex = 7;
            // 
            // gridIf
            // 
            this.gridIf.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gridIf.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridIf.ColWidths")));
            this.gridIf.ContextMenu = this.contextMenu2;
            this.gridIf.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrackBar;
            this.gridIf.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gridIf.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridIf.Location = new System.Drawing.Point(0, 24);
            this.gridIf.Name = "gridIf";
            this.gridIf.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gridIf.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridIf.Size = new System.Drawing.Size(856, 130);
            this.gridIf.TabIndex = 4;
            this.gridIf.Text = "gridControl1";
            this.gridIf.CurrentCellChanged += new System.EventHandler(this.gridIf_CurrentCellChanged);
            this.gridIf.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridIf_CellButtonClicked);
            // 
            // panelLabelIf
            // 
            this.panelLabelIf.Controls.Add(this.labelIf);
            this.panelLabelIf.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLabelIf.Location = new System.Drawing.Point(0, 0);
            this.panelLabelIf.Name = "panelLabelIf";
            this.panelLabelIf.Size = new System.Drawing.Size(856, 24);
            this.panelLabelIf.TabIndex = 3;
            // 
            // labelIf
            // 
            this.labelIf.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelIf.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIf.Location = new System.Drawing.Point(0, 0);
            this.labelIf.Name = "labelIf";
            this.labelIf.Size = new System.Drawing.Size(856, 24);
            this.labelIf.TabIndex = 1;
            this.labelIf.Text = "If";
            this.labelIf.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelThen
            // 
            this.panelThen.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelThen.Controls.Add(this.gridThen);
            this.panelThen.Controls.Add(this.panelLabelThen);
            this.panelThen.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelThen.Location = new System.Drawing.Point(0, 157);
            this.panelThen.Name = "panelThen";
            this.panelThen.Size = new System.Drawing.Size(856, 160);
            this.panelThen.TabIndex = 8;
            // 
            // gridThen
            // 
            this.gridThen.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gridThen.ContextMenu = this.contextMenu2;
            this.gridThen.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrackBar;
            this.gridThen.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gridThen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridThen.Location = new System.Drawing.Point(0, 24);
            this.gridThen.Name = "gridThen";
            this.gridThen.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gridThen.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridThen.Size = new System.Drawing.Size(852, 132);
            this.gridThen.TabIndex = 4;
            this.gridThen.Text = "gridControl2";
            this.gridThen.CurrentCellChanged += new System.EventHandler(this.gridThen_CurrentCellChanged);
            this.gridThen.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridThen_CellButtonClicked);
            // 
            // panelIfThen
            // 
            this.panelIfThen.Controls.Add(this.panelIf);
            this.panelIfThen.Controls.Add(this.splitterIfThen);
            this.panelIfThen.Controls.Add(this.panelThen);
            this.panelIfThen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelIfThen.Location = new System.Drawing.Point(0, 0);
            this.panelIfThen.Name = "panelIfThen";
            this.panelIfThen.Size = new System.Drawing.Size(856, 317);
            this.panelIfThen.TabIndex = 9;
            this.panelIfThen.Resize += new System.EventHandler(this.panelIfThen_Resize);
            // 
            // splitterIfThen
            // 
            this.splitterIfThen.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitterIfThen.Location = new System.Drawing.Point(0, 154);
            this.splitterIfThen.Name = "splitterIfThen";
            this.splitterIfThen.Size = new System.Drawing.Size(856, 3);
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
            this.splitterButtons.Size = new System.Drawing.Size(856, 40);
            this.splitterButtons.TabIndex = 10;
            this.splitterButtons.TabStop = false;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOK.Location = new System.Drawing.Point(8, 328);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ClauseDefinitionForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(856, 357);
            this.ControlBox = false;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.panelIfThen);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.splitterButtons);
            this.Name = "ClauseDefinitionForm";
            this.ShowInTaskbar = false;
            this.Text = "Clause Definition";
            this.panelLabelThen.ResumeLayout(false);
            this.panelIf.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridIf)).EndInit();
            this.panelLabelIf.ResumeLayout(false);
            this.panelThen.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridThen)).EndInit();
            this.panelIfThen.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Called when the panel containing the "If row" and the "Then row" is resized, this function resizes the "If" grid and the "Then" grid.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
		private void panelIfThen_Resize(object sender, System.EventArgs e)
		{
			Size inPanel = this.panelIfThen.ClientSize, inGrid = this.gridIf.ClientSize;
			
			int numIfRows = this.gridIf.RowCount;
			int numThenRows = this.gridThen.RowCount;
		}

        /// <summary>
        /// Called when OK button is clicked, this function saves the clause to the clause object and then exits.
        /// </summary>
        /// <param name="sender">Send object</param>
        /// <param name="e">Event arguments</param>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// On failure the form stays open with the blank cells shown in light blue.
			// DialogResult is set here because buttonOK, unlike buttonCancel, has no DialogResult
			// of its own.
			if (SaveClause())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

        /// <summary>
        /// Called when buttons at the rightside of the "If" row is clicked, this function handles adding or removing a "If" row
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
		private void gridIf_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			// The AND/OR button flips the operator based on the clicked row and writes the result
			// to every row from 2 on. This keeps the grid in line with the clause's single
			// IfLogicOperator.
			if (e.ColIndex == (int) IF_COL.AND_OR)
			{
				string sAndOr;
				// Toggle between AND and OR for all rows
				if (this.gridIf[e.RowIndex, e.ColIndex].Description == "AND")
				{
					sAndOr = "OR";
				}
				else
				{
					sAndOr = "AND";
				}

				for (int i = 2; i <= this.gridIf.RowCount; ++i)
				{
					this.gridIf[i, e.ColIndex].Description = sAndOr;
				}
			}
			else if (e.ColIndex == (int) IF_COL.ADD_BUTTON) // Add button
			{
				// Inserts a row directly below the clicked one, builds its cells and sets it to
				// TRUE.
				this.gridIf.Rows.InsertRange(e.RowIndex+1, 1);
				SetupGridIf(e.RowIndex+1);
				SetDefaultIfItem(e.RowIndex+1);
			}
			else if (e.ColIndex == (int) IF_COL.REM_BUTTON) // Delete button
			{
				// The last remaining row cannot be removed. The clicked index is passed as both
				// ends of the range, so exactly one row goes.
				if (gridIf.RowCount > 1)
					this.gridIf.Rows.RemoveRange(e.RowIndex, e.RowIndex);
			}
			else if (e.ColIndex == (int) IF_COL.REG_ADDR || e.ColIndex == (int) IF_COL.MATCH_REG_ADDR)
			{
				// Reg/Addr buttons react only when the item to their left is Memory.
				if ("Memory" == this.gridIf[e.RowIndex, e.ColIndex-1].Text)
				{
					RunMemoryDialog(gridIf, e.RowIndex, e.ColIndex, false);
				}
			}
		}

        /// <summary>
        /// Called when the buttons at the right side of the "Then row"is clicked, this function handles adding or removing a "Then row"
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
		private void gridThen_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			if (e.ColIndex == (int) THEN_COL.ADD_BUTTON) // Add button
			{
				// Inserts a Then row below the clicked one and starts it as Do Nothing.
				this.gridThen.Rows.InsertRange(e.RowIndex+1, 1);
				SetupGridThen(e.RowIndex+1);
				SetDefaultThenAction(e.RowIndex+1);
			}
			else if (e.ColIndex == (int) THEN_COL.REM_BUTTON) // Delete button
			{
				// As in the If grid, one row is removed, and only while more than one row remains.
				if (gridThen.RowCount > 1)
					this.gridThen.Rows.RemoveRange(e.RowIndex, e.RowIndex);
			}
			else if (e.ColIndex == (int) THEN_COL.REG_ADDR)
			{
				// The Reg/Addr button's job follows the action to its left. For Run Perl File the
				// current caption is the dialog's starting name. For the setup actions it is
				// passed as fileName, so the script goes back to the same file.
				if ("Write to File" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					RunSaveTextDialog(gridThen, e.RowIndex, e.ColIndex);
				}
				else if ("Run Perl File" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					int index = -1;
					string strFile = FormUtilities.LoadOpenFileDlg(ClauseDefinitionForm.PERL_FILE_FILTER, this.gridThen[e.RowIndex, e.ColIndex].Description, ref index);
					SetupOpenSaveFileCells(gridThen, e.RowIndex, e.ColIndex, strFile);
				}
				else if ("Write to Memory" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					RunMemoryDialog(gridThen, e.RowIndex, e.ColIndex, false);
				}
				else if ("Run Debug Registers Setup" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.DebugRegistersForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
				}
				else if ("Run BTHB Control Setup" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.BTHBControlForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
				}
				else if ("Run Breakpoint Setup" == this.gridThen[e.RowIndex, e.ColIndex - 1].Text)
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.BreakpointsForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
				}

			}
			else if (e.ColIndex == (int) THEN_COL.DATA_REG_ADDR)
			{
				// The Data button reopens memory setup only for the Memory data item.
				if ("Memory" == this.gridThen[e.RowIndex, e.ColIndex-1].Text)
				{
					RunMemoryDialog(gridThen, e.RowIndex, e.ColIndex, false);
				}
			}
		}

        /// <summary>
        /// When the grid focus is set on a combo box, this function will send a message to handle changing the grid display.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
		private void gridIf_CurrentCellChanged(object sender, System.EventArgs e)
		{
            // Marks the current cell's text red. For a combo cell, the selected text and index are
            // passed to the handler as a user action. An empty selection text is ignored, so the
            // row is not reshaped.
            this.gridIf[this.gridIf.CurrentCell.RowIndex, this.gridIf.CurrentCell.ColIndex].TextColor = Color.Red;
			// If in a combo box, we may want to change it to selectable ones
			if ("ComboBox" == this.gridIf[this.gridIf.CurrentCell.RowIndex, this.gridIf.CurrentCell.ColIndex].CellType)
			{
				int nRow = this.gridIf.CurrentCell.RowIndex;
				int nCol = this.gridIf.CurrentCell.ColIndex;
				string sSelTxt = FormUtilities.GetComboBoxText(sender);
				if ("" == sSelTxt)
					return;
				int nSelIdx = FormUtilities.GetComboBoxIndex(sender); 
				gridIf_HandleComboBoxSelection(nRow, nCol, sSelTxt, nSelIdx, true, null);
			}
		}

        /// <summary>
        /// When the grid focus is set on a combo box, this function will send a message to handle changing the grid display.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
		private void gridThen_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// Same flow for the Then grid: red text, then combo selections are passed to the Then
			// handler as user actions unless the selected text is empty.
			this.gridThen[this.gridThen.CurrentCell.RowIndex, this.gridThen.CurrentCell.ColIndex].TextColor = Color.Red;
			// If in a combo box, we may want to change it to selectable ones
			if ("ComboBox" == this.gridThen[this.gridThen.CurrentCell.RowIndex, this.gridThen.CurrentCell.ColIndex].CellType)
			{
				int nRow = this.gridThen.CurrentCell.RowIndex;
				int nCol = this.gridThen.CurrentCell.ColIndex;
				string sSelTxt = FormUtilities.GetComboBoxText(sender);
				if ("" == sSelTxt)
					return;
				int nSelIdx = FormUtilities.GetComboBoxIndex(sender); 
				gridThen_HandleComboBoxSelection(nRow, nCol, sSelTxt, nSelIdx, true, null);
			}
		}
	}
}
