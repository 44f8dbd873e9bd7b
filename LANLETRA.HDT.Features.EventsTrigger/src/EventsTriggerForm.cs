/*
 * Edits and runs a list of trigger states held by ETController, showing them in gridStates as a
 * grey title row per state followed by its clauses, each clause being one or more If rows and a
 * Then row. The grid and the model are kept in step by hand: every row insert or removal is
 * followed by MoveClauseStartEndRow so that each later Clause's StartRow and EndRow still point at
 * its rows, and cells carry Tag references back to their State or Clause for selection, the
 * context menu and cut, copy and paste. The Enable button runs states one after another, either in
 * a loop or from timers that wait for DB ready, moving m_curStateIdx to whatever 1-based index
 * each executed state reports. Save and load pass counters, the state list and controller data
 * through ETDataObject with BinaryFormatter, and loading rebinds clause result handlers before
 * redrawing the grid from the stored row numbers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Form for defining and running event trigger states.
	/// </summary>
	public class EventsTriggerForm : Form, IHDTForm, IHDTSaveable
	{
        /// <summary>
        /// Read by the ETDataObject constructor, so saved data carries the feature name.
        /// </summary>
        public string FeatureName { get { return m_featureName; } }

        /// <summary>
        /// One dialog serves every run; the timer handlers treat its Visible flag as the sign that
        /// a run is still active.
        /// </summary>
        private ETTimerDialog m_timerDlg = new ETTimerDialog();
        /// <summary>
        /// Seconds elapsed in a timed run, set to zero when a run starts and raised on each 1000 ms
        /// tick of TimerEventProcessor1.
        /// </summary>
        private ulong m_time = 0;
        /// <summary>
        /// Re-entry guard for TimerEventProcessor, needed because Application.DoEvents inside a
        /// tick lets the next tick fire before the state has finished.
        /// </summary>
        private bool m_stateRunning = false;
        /// <summary>
        /// Path of the last Save As; SaveForm reuses it only when m_saveFilterIdx has also been
        /// set.
        /// </summary>
        protected string m_fileName = "";
        /// <summary>
        /// Stays -1 until a Save As succeeds, which sends SaveForm back to the Save As dialog.
        /// </summary>
        protected int m_saveFilterIdx = -1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonEnable;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem AddState;
        private System.Windows.Forms.MenuItem AddClause;
        private System.Windows.Forms.MenuItem CutClause;
        private System.Windows.Forms.MenuItem CopyClause;
        private System.Windows.Forms.MenuItem PasteClause;
        private System.Windows.Forms.MenuItem DeleteClause;
        protected HDTGridControl gridStates;
        protected HDTGridControl gridCounters;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem SaveAs;
        private System.Windows.Forms.MenuItem Open;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radiobutPollDBRdy;
        private System.Windows.Forms.RadioButton radiobutForceHDT;
        /// <summary>
        /// Paths gathered by UpdateClause for actions that work through temporary files, all
        /// deleted in Dispose; a clause redrawn several times adds its path again, and File.Delete
        /// does not throw for a file that is already gone.
        /// </summary>
        private ArrayList m_tmpFileNameList = new ArrayList();

        /// <summary>
        /// Owns the states, clauses and counters; gridStates only mirrors them.
        /// </summary>
        public ETController m_controller;
        protected string m_featureName;
        /// <summary>
        /// State under the most recent selection, set by SelectClauseRows; clause insert and remove
        /// act on it, and MoveClauseStartEndRow uses it to choose where shifting starts. It is null
        /// until the grid has been clicked.
        /// </summary>
        protected State m_curSelState = null;
        /// <summary>
        /// Clipboard for cut and copy, holding the original Clause or State reference;
        /// PasteClause_Click makes the copy, so one clipboard entry can be pasted many times.
        /// </summary>
        protected object m_copyObject = null;

		/// <summary>
        /// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Zero-based index of the state to execute next, while State.Execute and RunState work
        /// with 1-based indexes.
        /// </summary>
        private int m_curStateIdx = 0;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonResetAll;
        private System.Windows.Forms.ComboBox ComboBoxCurState;
        private System.Windows.Forms.NumericUpDown nudPollingDelay;

        /// <summary>
        /// Row 0 of gridCounters holds the titles, row 1 the read-only values and row 2 the reset
        /// buttons.
        /// </summary>
        private const int ROW_COUNTER_VALUE = 1;
        private const int ROW_COUNTER_RESET = 2;
        /// <summary>
        /// Column layout of gridStates after the hidden column 0; title rows merge all four
        /// columns, and the Tag on column 1 names the row's State or Clause.
        /// </summary>
        public enum COL
        {
            IF_THEN_BUTTON = 1,
            EXPRESSION = 2,
            RESULT = 3,
            RES_DATA = 4
        }

		public EventsTriggerForm(string featureName, IHDTController controller)
		{
			// Must run before Initialize, which sets up the grid controls created here.
			InitializeComponent();
            Initialize(featureName, controller);
        }

        protected void Initialize(string featureName, IHDTController controller)
        {
            m_featureName = featureName;

            // The controller must be an ETController, or the cast throws InvalidCastException.
            m_controller = (ETController)controller;
            
            // Hide column 0 and row 0
            gridStates.Cols.Hidden[0] = true;
            gridStates.Rows.Hidden[0] = true;
            
            // Default insert 1 state with no clause
            gridStates.ColCount = (int)COL.RES_DATA;
            // Starting from zero rows, AddNewState builds the first state in rows 1 to 3: title,
            // If, Then.
            gridStates.RowCount = 0;
            AddNewState();
            
            m_curStateIdx = 0;
            // Index 0 is valid because AddNewState has already filled the combo box through
            // SetupComboBoxCurState.
            ComboBoxCurState.SelectedIndex = m_curStateIdx;

            // Setup the counters grid
            gridCounters.Cols.Hidden[0] = true;
            // Counter n (zero-based) is shown in column n+1, one column per counter.
            gridCounters.RowCount = 2;
            gridCounters.ColCount = 4;
            for (int col = 1; col <= gridCounters.ColCount; col++)
            {
                // Setup titles and buttons
                gridCounters[0, col].Text = "Counter " + Convert.ToString(col);
                gridCounters[ROW_COUNTER_RESET, col].CellType = "PushButton";
                gridCounters[ROW_COUNTER_RESET, col].Description = "Reset";
                gridCounters[ROW_COUNTER_RESET, col].CellAppearance = GridCellAppearance.Raised;
                // Add an edit box to display the counter value
                gridCounters.AddHDTTextBox(ROW_COUNTER_VALUE, col);
                // Sixteen hex digits cover a full 64-bit counter value.
                gridCounters[ROW_COUNTER_VALUE, col].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
                // Make it ReadOnly and colored
                gridCounters[ROW_COUNTER_VALUE, col].BackColor = SystemColors.InactiveBorder;
                // Disabled so the value changes only through UpdateCounter.
                gridCounters[ROW_COUNTER_VALUE, col].Enabled = false;
            }

            // Update the counter values
            UpdateAllCounters();
            // Resize the counter cols
            for (int col = 1; col <= gridCounters.ColCount; col++)
            {
                gridCounters.ColWidths.ResizeToFit(GridRangeInfo.Col(col), GridResizeToFitOptions.IncludeHeaders);
            }

            // Setup polling
            radiobutPollDBRdy.Checked = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetBool(m_featureName, "Polling DBRdy");
            if (!radiobutPollDBRdy.Checked)
            {
                radiobutForceHDT.Checked = true;
            }
            // Called directly because CheckedChanged fires only on a change; if the saved setting
            // is false no event would come, and ETController.PollDBRdy and the delay box state
            // would not be set.
            radiobutPollDBRdy_CheckedChanged(radiobutPollDBRdy, new EventArgs());

            // NumericUpDown accepts only 0 to its Maximum of 10000000, so the stored property must
            // fall in that range.
            nudPollingDelay.Value = (decimal)LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt(m_featureName, "Polling Delay");
        }

        protected void UpdateCounter(int nCounterNum)
        {
            // Counter nCounterNum is written in hex and passed through MaskData with the same
            // sixteen-digit mask the cell uses; the cell column is the counter number plus one.
            string strCounterVal = Convert.ToString(m_controller.CounterValue(nCounterNum), 16);
            strCounterVal = HDTMaskEdit.MaskData(strCounterVal, "HHHHHHHHHHHHHHHH");
            gridCounters[ROW_COUNTER_VALUE, nCounterNum + 1].Text= strCounterVal;
        }
        protected void UpdateAllCounters()
        {
            // Four counters, matching the four columns built in Initialize.
            for (int nCounterNum = 0; nCounterNum < 4; nCounterNum++)
            {
                UpdateCounter(nCounterNum);
            }
        }

        /// <summary>
        /// Rebuilds the combo items as "1" to StateCount and puts back the earlier selection only
        /// if it still exists; with index 3 selected and the state count down to 3, index 3 is not
        /// below 3 and is not restored.
        /// </summary>
        protected void SetupComboBoxCurState()
        {
            int nSelIndex = ComboBoxCurState.SelectedIndex;

            ComboBoxCurState.Items.Clear();
            for (int i = 1; i <= (int)m_controller.StateCount; i++)
            {
                ComboBoxCurState.Items.Add(i.ToString());
            }

            if (nSelIndex < ComboBoxCurState.Items.Count)
            {
                ComboBoxCurState.SelectedIndex = nSelIndex;
            }
        }

        /// <summary>
        /// Appends a state to the controller and gives it three rows at the end of the grid; with
        /// one state in rows 1 to 3, RowCount becomes 6, the title goes to row 4, If to row 5 and
        /// Then to row 6. The three rows fit a new state whose single clause has one If expression.
        /// </summary>
        protected void AddNewState()
        {
            // Add a new state to the back of the state list
            State state = m_controller.AddState();

            // Add rows for the new state
            gridStates.RowCount += 3;

            // Set the state title
            SetupStateTitle(gridStates.RowCount - 2, m_controller.StateCount-1, state);

            // Add clause rows
            SetupClauseRows("If", gridStates.RowCount-1, 2);

            // Update the Then row
            UpdateClause(state.GetClause(state.ClauseCount-1), gridStates.RowCount-1);

            // Only the clause just drawn is hooked; UpdateResult then writes its results into the
            // grid.
            state.GetClause(state.ClauseCount - 1).UpdateRes += new UpdateResultHandler(UpdateResult);

            SetupComboBoxCurState();
        }

        /// <summary>
        /// Makes row nRow the state's title by merging columns 1 to 4 into one centred grey static
        /// cell; the State stored in the Tag is what SelectClauseRows, the context menu and paste
        /// look for.
        /// </summary>
        protected void SetupStateTitle(int nRow, int nStateIdx, State state)
        {
            // Cover all columns for the Title row
            gridStates.Model.CoveredRanges.Add(GridRangeInfo.Cells(nRow, 1, nRow, 4));

            // Change the cell to static
            gridStates[nRow, 1].CellType = "Static";
            // Set the title
            UpdateStateTitle(nRow, nStateIdx);
            // Center it
            gridStates[nRow, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates[nRow, 1].BackColor = Color.FromArgb(192, 192, 192);           
            // Set grid line to none
            gridStates[nRow, 1].Borders.All = new GridBorder(GridBorderStyle.None);

            gridStates[nRow, 1].Tag = state;
        }

        protected void UpdateStateTitle(int nRow, int nStateIdx)
        {
            // States are stored zero-based but titled from 1, so index 2 reads "State 3".
            gridStates[nRow, 1].Text = "State " + Convert.ToString(nStateIdx+1); 
        }

        /// <summary>
        /// Formats row nRow as an If row and merges the If button cell in column 1 with the If rows
        /// directly above it in the same clause. If rows 5 and 6 are already merged and row 7 is
        /// added, the covered range found above starts at 5 with height 2, so it is removed and
        /// rows 5 to 7 (nRows = 7 - 5 + 1 = 3) are covered instead; if row 6 is a single If with no
        /// merge, rows 6 and 7 are covered.
        /// </summary>
        protected void SetupIfRow(int nRow, string sIfStr)
        {
            #region Setup Merging of IF-THEN buttons for multiple If Exprs

            int nDescRow, nDescCol;
            int nStartRow = 0;
            int nRows = 0;

            // If the previous row is either "If" or "Else If"
            // then hide the dasline and cover range
            string test = gridStates[nRow - 1, (int)COL.IF_THEN_BUTTON].Description;
            GridRangeInfo coveredRange = gridStates.CoveredRanges.FindRange(nRow - 1, (int)COL.IF_THEN_BUTTON);
            
            // "If" also appears inside "Else If", so either label on the row above counts, while a
            // "Then" row or a title row does not start a merge.
            if (test.IndexOf("If", 0, test.Length) >= 0 || coveredRange != GridRangeInfo.Empty)
            {
                if (coveredRange != GridRangeInfo.Empty)
                {
                    // Get merged row start
                    coveredRange.GetFirstCell(out nDescRow, out nDescCol);

                    // Uncover row range that includes current button
                    gridStates.CoveredRanges.SetCoveredRange(GridRangeInfo.Cells(nDescRow, 1, nDescRow + coveredRange.Height - 1, 1), false);
                    nStartRow = nDescRow;
                    nRows = nRow - nDescRow + 1;
                }
                else
                {
                    nStartRow = nRow - 1;
                    nRows = 2;
                }

                // A dotted line between merged If rows marks where one expression ends and the
                // next begins.
                gridStates.RowStyles[nRow - 1].Borders.Bottom = new GridBorder(GridBorderStyle.Dotted);

                // Cover row range with got button, blank row, plus current row
                gridStates.CoveredRanges.SetCoveredRange(GridRangeInfo.Cells(nStartRow, 1, nStartRow + nRows - 1, 1), true);
            }

            gridStates[nRow, (int)COL.IF_THEN_BUTTON].CellType = "PushButton";
            gridStates[nRow, (int)COL.IF_THEN_BUTTON].CellAppearance = GridCellAppearance.Raised;
            // When rows are merged the covered range shows the first row's label, so later rows
            // are given an empty label by callers that extend a clause.
            gridStates[nRow, (int)COL.IF_THEN_BUTTON].Description = sIfStr;
            gridStates.ColWidths[(int)COL.IF_THEN_BUTTON] = 65;

            gridStates.RowStyles[nRow].Borders.Right = new GridBorder(GridBorderStyle.None);
            gridStates.RowStyles[nRow].Borders.Bottom = new GridBorder(GridBorderStyle.None);

            #endregion
            #region Setup IfExpr, Result, and Result Data Columns

            gridStates[nRow, (int)COL.EXPRESSION].CellType = "Static";
            gridStates[nRow, (int)COL.EXPRESSION].WrapText = true;
            gridStates.ColWidths[(int)COL.EXPRESSION] = 400;

            gridStates[nRow, (int)COL.RESULT].CellType = "Static";
            gridStates[nRow, (int)COL.RESULT].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates.ColWidths[(int)COL.RESULT] = 30;

            // The result data column is a hex text box made read-only; UpdateResult lifts
            // IgnoreReadOnly around its own writes.
            gridStates.AddHDTTextBox(nRow, (int)COL.RES_DATA);
            gridStates[nRow, (int)COL.RES_DATA].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
            gridStates[nRow, (int)COL.RES_DATA].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates.ColWidths[(int)COL.RES_DATA] = 150; 
            gridStates.IgnoreReadOnly = false;
            gridStates[nRow, (int)COL.RES_DATA].ReadOnly = true;

            #endregion

        }

        /// <summary>
        /// Formats row nRow as a Then row: a "Then" button in column 1 and columns 2 to 4 merged so
        /// the action text has the full width.
        /// </summary>
        protected void SetupThenRow(int nRow)
        {
            gridStates[nRow, (int)COL.IF_THEN_BUTTON].CellType = "PushButton";
            gridStates[nRow, (int)COL.IF_THEN_BUTTON].CellAppearance = GridCellAppearance.Raised;
            gridStates[nRow, (int)COL.IF_THEN_BUTTON].Description = "Then";
            for (int i = 1; i <= gridStates.ColCount; i++)
            {
                gridStates.RowStyles[nRow].Borders.Right = new GridBorder(GridBorderStyle.None);
                gridStates.RowStyles[nRow].Borders.Bottom = new GridBorder(GridBorderStyle.None);
            }
            gridStates.Model.CoveredRanges.Add(GridRangeInfo.Cells(nRow, (int)COL.EXPRESSION, nRow, (int)COL.RES_DATA));
            gridStates[nRow, (int)COL.EXPRESSION].CellType = "static";
        }

        /// <summary>
        /// Writes a clause into rows starting at nRow: one row per If expression, then the Then row
        /// with all actions joined by " AND ", with the Clause in each button Tag. A clause with
        /// two If expressions drawn at row 5 fills rows 5 and 6 with expressions and row 7 with
        /// actions, and ends with StartRow 5 and EndRow 7. A null clause changes nothing.
        /// </summary>
        protected void UpdateClause(Clause objClause, int nRow)
        {
            if (objClause == null)
            {
                return;
            }

            int nNumRows = objClause.IfExpressionCount;
            string sExprn = "";
            string sResAction = "";

            // Init Ifs
            for (int i = 0; i < nNumRows; i++)
            {
                sExprn = "";
                if (i > 0)
                {
                    // Expressions after the first are shown with the clause's logic operator in
                    // front, such as "<operator> <expression>".
                    sExprn += objClause.IfLogicOperator + " ";
                }
                sExprn += objClause.GetIfExpressionStr(i);
                gridStates[nRow + i, (int)COL.EXPRESSION].CellValue = sExprn;

                // Save object ref to first IF button
                gridStates[nRow + i, (int)COL.IF_THEN_BUTTON].Tag = objClause;

                // Refresh the row height
                gridStates.RowHeights.ResizeToFit(GridRangeInfo.Row(nRow + i), GridResizeToFitOptions.None);
            }

            nNumRows = objClause.ThenActionCount;
            for (int i = 0; i < nNumRows; i++)
            {
                if (i > 0)
                {
                    sResAction += " AND ";
                }
                sResAction += objClause.GetThenActionsStr(i);

                // Add temp file name to list for deletion
                ThenAction ta = objClause.GetThenAction(i);
                // For these four kinds of action ActionRegAddr holds a temporary file path; a Perl
                // action only counts when TempFileUsed is set.
                if (("Run Perl File" == ta.Action && ta.TempFileUsed == true) ||
                     "Run Breakpoint Setup" == ta.Action ||
                     "Run BTHB Control Setup" == ta.Action ||
                     "Run Debug Registers Setup" == ta.Action)
                {
                    m_tmpFileNameList.Add(ta.ActionRegAddr);
                }
            }
            // The Then row comes straight after the last If row, at nRow plus the If count.
            gridStates[nRow + objClause.IfExpressionCount, (int)COL.EXPRESSION].CellValue = sResAction;

            // Refresh the row height
            gridStates.RowHeights.ResizeToFit(GridRangeInfo.Row(nRow + objClause.IfExpressionCount), GridResizeToFitOptions.NoShrinkSize);

            // Save reference to THEN resultActions
            gridStates[nRow + objClause.IfExpressionCount, (int)COL.IF_THEN_BUTTON].Tag = objClause;

            // Every later row calculation, as well as selection and removal, relies on these two
            // values.
            objClause.StartRow = nRow;
            objClause.EndRow = nRow + objClause.IfExpressionCount;
        }

        /// <summary>
        /// nNumRows includes the Then row: with nStartClRow 2 and nNumRows 2, row 2 becomes an If
        /// row and row 3 the Then row.
        /// </summary>
        protected void SetupClauseRows(string sIfStr, int nStartClRow, int nNumRows)
        {
            int nRow;
            for (nRow = nStartClRow; nRow < nStartClRow + nNumRows - 1; nRow++)
            {
                SetupIfRow(nRow, sIfStr);
            }
            SetupThenRow(nStartClRow + nNumRows - 1);
        }

        /// <summary>
        /// Inserts blank rows and formats each one as an If row; SetupIfRow merges each with the If
        /// rows above it.
        /// </summary>
        protected void InsertIfRows(string strIf, int nStartRow, int nNumRows)
        {
            gridStates.Rows.InsertRange(nStartRow, nNumRows);
            for (int i = nStartRow; i < nStartRow + nNumRows; i++)
            {
                SetupIfRow(i, strIf);
            }
        }

        protected void InsertThenRow(int nRow)
        {
            gridStates.Rows.InsertRange(nRow, 1);
            SetupThenRow(nRow);
        }

        /// <summary>
        /// Removes nNumRows If rows from the top of a clause, keeping the label of the first row
        /// ("If" or "Else If") so the new first row still shows it. EndRow - StartRow is the
        /// current If count; with StartRow 5, EndRow 8 (three Ifs) and two rows removed, one If
        /// remains, 1 is below 2, and the merge over rows 5 to 7 is dropped first.
        /// </summary>
        protected void RemoveIfRows(Clause cls, int nNumRows)
        {
            // Remove the description put where the IF button is removed
            string desc = gridStates[cls.StartRow, (int)COL.IF_THEN_BUTTON].Description;

            // if just one if, then remove Covered range
            if (2 > cls.EndRow - cls.StartRow - nNumRows)
            {
                gridStates.CoveredRanges.Remove(GridRangeInfo.Cells(cls.StartRow, 1, cls.EndRow - 1, 1));
            }

            gridStates.Rows.RemoveRange(cls.StartRow, cls.StartRow+nNumRows-1);

            gridStates[cls.StartRow, (int)COL.IF_THEN_BUTTON].Description = desc;
        }

        /// <summary>
        /// Replaces any selection with rows nStartRow to nEndRow across all columns.
        /// </summary>
        protected void SelectRows(int nStartRow, int nEndRow)
        {
            GridRangeInfo rangeInfo = new GridRangeInfo();
            int firstCol = 1;
            int lastCol = gridStates.ColCount;

            gridStates.Selections.Clear();
            gridStates.Selections.SelectRange(GridRangeInfo.Cells(nStartRow, firstCol, nEndRow, lastCol), true);        
        }

        /// <summary>
        /// Selects the whole block of the row under the current cell: every row of a clause when
        /// its Tag is a Clause, otherwise just that row, and updates m_curSelState from the clause
        /// or title. It returns the number of rows selected, which for a clause is its If count
        /// plus one; a clause in rows 5 to 7 gives 3.
        /// </summary>
        protected int SelectClauseRows()
        {
            int nStartRow, nEndRow;
            object obj = gridStates[gridStates.CurrentCell.RowIndex, (int)COL.IF_THEN_BUTTON].Tag;

            // if returned object is a Clause or state
            if (obj is Clause)
            {
                nStartRow = ((Clause)obj).StartRow;
                nEndRow = ((Clause)obj).EndRow;
                m_curSelState = ((Clause)obj).StateObject;
            }
            else
            {
                nStartRow = gridStates.CurrentCell.RowIndex;
                nEndRow = gridStates.CurrentCell.RowIndex;
            }

            SelectRows(nStartRow, nEndRow);

            if (obj is State)
            {
                m_curSelState = (State)obj;
            }

            return nEndRow - nStartRow + 1;
        }

        /// <summary>
        /// Reads the Tag at the top of the first selected row range, so it gives the clause chosen
        /// by SelectClauseRows, or null when that row is a title or blank row.
        /// </summary>
        protected Clause GetCurrentClause()
        {
            GridRangeInfoList list;
            object oTemp;

            // select the clause that corresponds to current cell
            list = gridStates.Selections.GetSelectedRows(false, true);
            oTemp = gridStates[list[0].Top, 1].Tag;
            
            if (oTemp is Clause)
            {
                return (Clause)oTemp;
            }
            else
            {
                return null;
            }
        }

        protected object GetObjectAtCurrentRow()
        {
            return gridStates[(int)gridStates.CurrentCell.RowIndex, 1].Tag;
        }
        
        /// <summary>
        /// Adds objNewClause to m_curSelState and to the grid. With no current clause (the current
        /// row is the state title) the new clause goes right below the title as "If", and the old
        /// first If row is relabelled "Else If" before the insert pushes it down; otherwise the new
        /// clause goes after objCurrClause.EndRow as "Else If". Later clauses then move down by the
        /// new clause's If count plus one, so a one-If clause inserted after rows 5 to 6 fills rows
        /// 7 to 8 and moves every later clause down by 2.
        /// </summary>
        protected void InsertClause(Clause objCurrClause, Clause objNewClause)
        {
            // Insert the clause into the current state
            int nInsertedIdx =  m_curSelState.InsertClause(objCurrClause, objNewClause);

            int nCurrClStartRow;
            if (objCurrClause == null)
            {
                // The insert is from the right-click menu
                nCurrClStartRow = gridStates.CurrentCell.RowIndex;

                // If it's not the first clause then update the "Else If" behind it
                if (gridStates.CurrentCell.RowIndex < gridStates.RowCount)
                {
                    SetupIfRow(nCurrClStartRow+1, "Else If");
                }
                InsertIfRows("If", nCurrClStartRow + 1, objNewClause.IfExpressionCount);
            }
            else
            {
                // The insert is from the Clause->New
                nCurrClStartRow = objCurrClause.EndRow;
                InsertIfRows("Else If", nCurrClStartRow + 1, objNewClause.IfExpressionCount);
            }

            InsertThenRow(nCurrClStartRow+1 + objNewClause.IfExpressionCount);

            // Insert Clause into GridStates
            UpdateClause(objNewClause, nCurrClStartRow + 1);

            // Move start end row for clauses after this one
            MoveClauseStartEndRow(false, objNewClause.IfExpressionCount + 1, m_controller.GetIndexOf(m_curSelState), nInsertedIdx + 1, true);
        }

        /// <summary>
        /// Removes the clause's rows and its place in m_curSelState, then moves the later clauses
        /// up by its If count plus one. RemoveClause returns the index the clause had, which the
        /// following clause now has, so StartRow is shifted from that index on; removing a one-If
        /// clause at rows 5 to 6 moves a clause at rows 7 to 8 to rows 5 to 6.
        /// </summary>
        protected void RemoveClause(Clause objClause)
        {
            if (objClause == null)
            {
                return;
            }
            // Remove from grid
            gridStates.Rows.RemoveRange(objClause.StartRow, objClause.EndRow);

            // Remove from State's clause list
            int nClauseIndex = m_curSelState.RemoveClause(objClause);

            if (nClauseIndex == 0)
            {
                // If removed clause is the first clause in a state
                // then put back the "If" on the first button
                gridStates[objClause.StartRow, (int)COL.IF_THEN_BUTTON].Description = "If";
            }

            // Move start end row for ifTheens after this one
            MoveClauseStartEndRow(true, objClause.IfExpressionCount + 1, m_controller.GetIndexOf(m_curSelState), nClauseIndex, true);
        }

        /// <summary>
        /// Places a pasted state directly below objCurrState: the block size comes from the new
        /// state's StartRow and EndRow, the title goes in the first row and each clause in turn
        /// below it, and UpdateClause gives each new clause its real rows. Every clause of the
        /// states after the insertion point then moves down by the block size, and those titles are
        /// renumbered.
        /// </summary>
        protected void InsertState(State objCurrState, State objNewState)
        {
            int row, nNumClRows;
            Clause tempClause;
            // Make space for new State
            int nStartRow = objCurrState.EndRow + 1;
            int nNumStRows = objNewState.EndRow - objNewState.StartRow + 1;
            gridStates.Rows.InsertRange(nStartRow, nNumStRows);

            // Insert new clauses
            row = nStartRow + 1;
            for (int i = 0; i < objNewState.ClauseCount; i++)
            {
                tempClause = objNewState.GetClause(i);
                nNumClRows = (tempClause.EndRow - tempClause.StartRow + 1);
                if (i == 0)
                {
                    SetupClauseRows("If", row, nNumClRows);
                }
                else
                {
                    SetupClauseRows("Else If", row, nNumClRows);
                }
                UpdateClause(tempClause, row);
                row += nNumClRows;
            }

            // Insert into controller's state list at given index
            int nInsertedIdx = m_controller.InsertState(objCurrState, objNewState);

            // The title row is taken from objNewState.StartRow as it reads after the clauses were
            // drawn and the state was added to the controller.
            this.SetupStateTitle(objNewState.StartRow, nInsertedIdx, objNewState);

            // Move start end row for states after this one
            MoveClauseStartEndRow(false, nNumStRows, nInsertedIdx + 1, 0, true);

            // Update the state title label
            for (int i = nInsertedIdx + 1; i < m_controller.StateCount; i++)
            {
                State st = m_controller.State(i);
                if (st != null)
                {
                    UpdateStateTitle(st.StartRow, i);
                }
            }

            SetupComboBoxCurState();
        }

        /// <summary>
        /// Shifts stored rows by nNumRows, up when bUp is set and down otherwise, for every state
        /// from nFirstStateIdx on; in m_curSelState it starts at clause nFirstClauseIdx, and in
        /// other states at clause 0. EndRow always moves, and StartRow moves for later clauses and
        /// for the first one only when bSetFirstClauseStartRow is set. Example: clause 1 in rows 5
        /// to 6 gains an If with the flag false, so its StartRow stays 5 and EndRow becomes 7,
        /// while clause 2 moves from 7 to 8 into 8 to 9.
        /// </summary>
        protected void MoveClauseStartEndRow(bool bUp, int nNumRows, int nFirstStateIdx, int nFirstClauseIdx, bool bSetFirstClauseStartRow)
        {
            for (int stIdx = nFirstStateIdx; stIdx < m_controller.StateCount; stIdx++)
            {
                State state = m_controller.State(stIdx);
                if (state != null)
                {
                    int startClIdx;
                    // Compared as object references, so only the same State instance counts.
                    if ((object)state == (object)m_curSelState)
                    {
                        startClIdx = nFirstClauseIdx;
                    }
                    else
                    {
                        startClIdx = 0;
                    }

                    for (int i = startClIdx; i < state.ClauseCount; i++)
                    {
                        Clause cl = state.GetClause(i);
                        if (cl != null)
                        {
                            if (bUp)
                            {
                                cl.EndRow -= nNumRows;
                                if ((nFirstStateIdx == stIdx && nFirstClauseIdx == i && bSetFirstClauseStartRow == true) ||
                                    (nFirstStateIdx < stIdx || nFirstClauseIdx < i))
                                {
                                    cl.StartRow -= nNumRows;
                                }
                            }
                            else
                            {
                                // set the first clause start row if specified,
                                // but do not check for state and clause number (if insert at start of first state)
                                if (((0 < stIdx || 0 < i) && (nFirstStateIdx == stIdx && nFirstClauseIdx == i && bSetFirstClauseStartRow == true)) ||
                                    (nFirstStateIdx < stIdx || nFirstClauseIdx < i))
                                {
                                    cl.StartRow += nNumRows;
                                }
                                cl.EndRow += nNumRows;
                            }
                        }
                    }
                }
            }
        }

        protected void RemoveState(State objState)
        {
            // Read before the controller removal, since the row span is needed afterwards.
            int nOrigEndRow = objState.EndRow;
            int nNumRows = nOrigEndRow - objState.StartRow + 1;
 
            // The returned index now belongs to the state that followed, so shifting and
            // renumbering start there.
            int nRemoveIdx = m_controller.RemoveState(objState);

            gridStates.Rows.RemoveRange(objState.StartRow, nOrigEndRow);

            MoveClauseStartEndRow(true, nNumRows, nRemoveIdx, 0, true);

            // Update the State titles
            for (int i = nRemoveIdx; i < m_controller.StateCount; i++)
            {
                State objState2 = m_controller.State(i);
                if (objState2 != null)
                {
                    UpdateStateTitle(objState2.StartRow, i);
                }
            }

            SetupComboBoxCurState();
        }

        /// <summary>
        /// Rebuilds gridStates from the controller by trusting the stored StartRow and EndRow of
        /// every state and clause, so those values must describe contiguous blocks starting at row
        /// 1; RowCount grows by each state's span.
        /// </summary>
        protected void DisplayStates()
        {
            State state;
            Clause clause;
            string strClType = "";
            
            gridStates.RowCount = 0;

            for (int i = 0; i < m_controller.StateCount; i++)
            {
                state = m_controller.State(i);

                // Insert rows for state
                gridStates.RowCount += state.EndRow - state.StartRow + 1;

                SetupStateTitle(state.StartRow, i, state);
                
                for (int j = 0; j < state.ClauseCount; j++)
                {
                    clause = state.GetClause(j);
                    
                    if (j == 0)
                    {
                        strClType = "If";
                    }
                    else
                    {
                        strClType = "Else If";
                    }
                    
                    SetupClauseRows(strClType, clause.StartRow, clause.EndRow - clause.StartRow + 1);
                    UpdateClause(clause, clause.StartRow);
                }
            }
        }

        /// <summary>
        /// Clauses that come from a loaded file have no UpdateRes subscriber, so each clause of
        /// each state gets UpdateResult and a ReplaceGlobalObjects call against the current
        /// controller.
        /// </summary>
        protected void AssignDelegateMethodAndReplaceObjs()
        {//assign delegate method and replace objs
            foreach (State s in m_controller.StateList)
            {
                foreach (Clause c in s.ClauseList)
                {
                    c.UpdateRes += new UpdateResultHandler(UpdateResult);
                    c.ReplaceGlobalObjects(m_controller);
                }
            }
        }

        /// <summary>
        /// UpdateRes handler: shows the result and data of an IfExpression in its row and ignores
        /// any other object type.
        /// </summary>
        public void UpdateResult(int row, object ifExprn)
        {

            if (ifExprn is IfExpression)
            {
                gridStates[row, (int)COL.RESULT].Text = ((IfExpression)ifExprn).Res;
                // The result data cell is read-only, so read-only enforcement is lifted only for
                // this write.
                gridStates.IgnoreReadOnly = true;
                gridStates[row, (int)COL.RES_DATA].Text = ((IfExpression)ifExprn).Data;
                gridStates.IgnoreReadOnly = false;
            }
        }

        /// <summary>
        /// Deletes every path in m_tmpFileNameList.
        /// </summary>
        protected void DeleteTempFiles()
        {
            string tempFileName;
            for (int i = 0; i < m_tmpFileNameList.Count; i++)
            {
                tempFileName = (string)m_tmpFileNameList[i];
                File.Delete(tempFileName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Runs on both the dispose and the finalizer path, so the temporary files are removed
            // either way.
            DeleteTempFiles();
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EventsTriggerForm));
      this.panel2 = new System.Windows.Forms.Panel();
      this.nudPollingDelay = new System.Windows.Forms.NumericUpDown();
      this.ComboBoxCurState = new System.Windows.Forms.ComboBox();
      this.buttonResetAll = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.radiobutPollDBRdy = new System.Windows.Forms.RadioButton();
      this.radiobutForceHDT = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.gridCounters = new LANLETRA.HDT.HDTLib.HDTGridControl();
      this.buttonEnable = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.gridStates = new LANLETRA.HDT.HDTLib.HDTGridControl();
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.AddState = new System.Windows.Forms.MenuItem();
      this.AddClause = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.CutClause = new System.Windows.Forms.MenuItem();
      this.CopyClause = new System.Windows.Forms.MenuItem();
      this.PasteClause = new System.Windows.Forms.MenuItem();
      this.DeleteClause = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.SaveAs = new System.Windows.Forms.MenuItem();
      this.Open = new System.Windows.Forms.MenuItem();
      this.panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudPollingDelay)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridCounters)).BeginInit();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gridStates)).BeginInit();
      this.SuspendLayout();
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.nudPollingDelay);
      this.panel2.Controls.Add(this.ComboBoxCurState);
      this.panel2.Controls.Add(this.buttonResetAll);
      this.panel2.Controls.Add(this.label3);
      this.panel2.Controls.Add(this.label2);
      this.panel2.Controls.Add(this.radiobutPollDBRdy);
      this.panel2.Controls.Add(this.radiobutForceHDT);
      this.panel2.Controls.Add(this.label1);
      this.panel2.Controls.Add(this.gridCounters);
      this.panel2.Controls.Add(this.buttonEnable);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel2.Location = new System.Drawing.Point(0, 157);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(712, 152);
      this.panel2.TabIndex = 0;
      // 
      // nudPollingDelay
      // 
      this.nudPollingDelay.BackColor = System.Drawing.SystemColors.Window;
      this.nudPollingDelay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.nudPollingDelay.Location = new System.Drawing.Point(128, 120);
      this.nudPollingDelay.Maximum = new System.Decimal(new int[] {
                                                                    10000000,
                                                                    0,
                                                                    0,
                                                                    0});
      this.nudPollingDelay.Name = "nudPollingDelay";
      this.nudPollingDelay.ReadOnly = true;
      this.nudPollingDelay.Size = new System.Drawing.Size(96, 20);
      this.nudPollingDelay.TabIndex = 13;
      // 
      // ComboBoxCurState
      // 
      this.ComboBoxCurState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ComboBoxCurState.Location = new System.Drawing.Point(88, 4);
      this.ComboBoxCurState.Name = "ComboBoxCurState";
      this.ComboBoxCurState.Size = new System.Drawing.Size(56, 21);
      this.ComboBoxCurState.TabIndex = 12;
      // 
      // buttonResetAll
      // 
      this.buttonResetAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonResetAll.Location = new System.Drawing.Point(448, 104);
      this.buttonResetAll.Name = "buttonResetAll";
      this.buttonResetAll.Size = new System.Drawing.Size(112, 22);
      this.buttonResetAll.TabIndex = 11;
      this.buttonResetAll.Text = "Reset All Counters";
      this.buttonResetAll.Click += new System.EventHandler(this.buttonResetAll_Click);
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(224, 122);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(24, 16);
      this.label3.TabIndex = 10;
      this.label3.Text = "ms";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(128, 104);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(80, 16);
      this.label2.TabIndex = 9;
      this.label2.Text = "Polling Delay :";
      // 
      // radiobutPollDBRdy
      // 
      this.radiobutPollDBRdy.Location = new System.Drawing.Point(16, 128);
      this.radiobutPollDBRdy.Name = "radiobutPollDBRdy";
      this.radiobutPollDBRdy.Size = new System.Drawing.Size(104, 16);
      this.radiobutPollDBRdy.TabIndex = 7;
      this.radiobutPollDBRdy.Text = "Polling DBRdy";
      this.radiobutPollDBRdy.CheckedChanged += new System.EventHandler(this.radiobutPollDBRdy_CheckedChanged);
      // 
      // radiobutForceHDT
      // 
      this.radiobutForceHDT.Location = new System.Drawing.Point(16, 104);
      this.radiobutForceHDT.Name = "radiobutForceHDT";
      this.radiobutForceHDT.Size = new System.Drawing.Size(104, 16);
      this.radiobutForceHDT.TabIndex = 6;
      this.radiobutForceHDT.Text = "Force HDT On";
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label1.Location = new System.Drawing.Point(0, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(88, 16);
      this.label1.TabIndex = 4;
      this.label1.Text = "Current State  : ";
      // 
      // gridCounters
      // 
      this.gridCounters.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
      this.gridCounters.ColCount = 4;
      this.gridCounters.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridCounters.ColWidths")));
      this.gridCounters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
      this.gridCounters.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
      this.gridCounters.HideCols = ((Syncfusion.Windows.Forms.Grid.GridModelHideRowColsIndexer)(resources.GetObject("gridCounters.HideCols")));
      this.gridCounters.Location = new System.Drawing.Point(0, 40);
      this.gridCounters.Name = "gridCounters";
      this.gridCounters.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
      this.gridCounters.RowCount = 2;
      this.gridCounters.Size = new System.Drawing.Size(584, 56);
      this.gridCounters.TabIndex = 3;
      this.gridCounters.Text = "gridControl2";
      this.gridCounters.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridCounters_CellButtonClicked);
      // 
      // buttonEnable
      // 
      this.buttonEnable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonEnable.Location = new System.Drawing.Point(264, 120);
      this.buttonEnable.Name = "buttonEnable";
      this.buttonEnable.Size = new System.Drawing.Size(75, 22);
      this.buttonEnable.TabIndex = 1;
      this.buttonEnable.Text = "Enable";
      this.buttonEnable.Click += new System.EventHandler(this.buttonEnable_Click);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.gridStates);
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(712, 309);
      this.panel1.TabIndex = 0;
      // 
      // gridStates
      // 
      this.gridStates.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
      this.gridStates.ContextMenu = this.contextMenu1;
      this.gridStates.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
      this.gridStates.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
      this.gridStates.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridStates.Location = new System.Drawing.Point(0, 0);
      this.gridStates.Name = "gridStates";
      this.gridStates.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
      this.gridStates.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridStates.RowHeights")));
      this.gridStates.Size = new System.Drawing.Size(712, 157);
      this.gridStates.TabIndex = 1;
      this.gridStates.Text = "gridControl1";
      this.gridStates.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridStates_CellButtonClicked);
      this.gridStates.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gridStates_CellClick);
      this.gridStates.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridStates_MouseDown);
      this.gridStates.CurrentCellMoved += new Syncfusion.Windows.Forms.Grid.GridCurrentCellMovedEventHandler(this.gridStates_CurrentCellMoved);
      // 
      // contextMenu1
      // 
      this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                 this.Open,
                                                                                 this.SaveAs,
                                                                                 this.menuItem1,
                                                                                 this.AddState,
                                                                                 this.AddClause,
                                                                                 this.menuItem3,
                                                                                 this.CutClause,
                                                                                 this.CopyClause,
                                                                                 this.PasteClause,
                                                                                 this.DeleteClause});
      this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
      // 
      // AddState
      // 
      this.AddState.Index = 3;
      this.AddState.Text = "Add State";
      this.AddState.Click += new System.EventHandler(this.AddState_Click);
      // 
      // AddClause
      // 
      this.AddClause.Index = 4;
      this.AddClause.Text = "Add If-Then Clause";
      this.AddClause.Click += new System.EventHandler(this.AddClause_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 5;
      this.menuItem3.Text = "-";
      // 
      // CutClause
      // 
      this.CutClause.Index = 6;
      this.CutClause.Text = "Cut Clause";
      this.CutClause.Click += new System.EventHandler(this.CutClause_Click);
      // 
      // CopyClause
      // 
      this.CopyClause.Index = 7;
      this.CopyClause.Text = "Copy Clause";
      this.CopyClause.Click += new System.EventHandler(this.CopyClause_Click);
      // 
      // PasteClause
      // 
      this.PasteClause.Index = 8;
      this.PasteClause.Text = "Paste";
      this.PasteClause.Click += new System.EventHandler(this.PasteClause_Click);
      // 
      // DeleteClause
      // 
      this.DeleteClause.Index = 9;
      this.DeleteClause.Text = "Delete Clause";
      this.DeleteClause.Click += new System.EventHandler(this.DeleteClause_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 2;
      this.menuItem1.Text = "-";
      // 
      // SaveAs
      // 
      this.SaveAs.Index = 1;
      this.SaveAs.Text = "Save As...";
      this.SaveAs.Click += new System.EventHandler(this.SaveAs_Click);
      // 
      // Open
      // 
      this.Open.Index = 0;
      this.Open.Text = "Load";
      this.Open.Click += new System.EventHandler(this.Open_Click);
      // 
      // EventsTriggerForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(712, 309);
      this.Controls.Add(this.panel1);
      this.Name = "EventsTriggerForm";
      this.Text = "States Definition";
      this.panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.nudPollingDelay)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridCounters)).EndInit();
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.gridStates)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            // Runs the form as its own application with a new ETController.
            Application.Run(new EventsTriggerForm("Events Trigger", new ETController()));
		}

        #region Menu item event handlers

        private void AddState_Click(object sender, System.EventArgs e)
        {
            AddNewState();
        }

        /// <summary>
        /// Needs a state selected first; the new clause goes after the selected clause, or at the
        /// top of the state when the selection is its title.
        /// </summary>
        private void AddClause_Click(object sender, System.EventArgs e)
        {
            if (m_curSelState == null)
            {
                return;
            }
            Clause objCurrent = GetCurrentClause();

            Clause objNewClause = new Clause(true);
            InsertClause(objCurrent, objNewClause);
            objNewClause.UpdateRes += new UpdateResultHandler(this.UpdateResult);
        }

        private void CutClause_Click(object sender, System.EventArgs e)
        {
            // The menu text set by contextMenu1_Popup decides between clause and state; a state's
            // last clause and the controller's last state are never cut.
            if (CutClause.Text == "Cut Clause" && (int)m_curSelState.ClauseCount > 1)
            {
                Clause objClause = GetCurrentClause();
                if (objClause != null)
                {
                    // The removed clause stays on the clipboard, so Paste can put it back.
                    m_copyObject = objClause;
                    RemoveClause(objClause);
                }
            }
            else if (CutClause.Text == "Cut State" && (int)m_controller.StateCount > 1)
            {
                m_copyObject = m_curSelState;
                RemoveState(m_curSelState);
            }
        }

        private void CopyClause_Click(object sender, System.EventArgs e)
        {
            // Only the reference is kept; the copy is made at paste time.
            if (CopyClause.Text == "Copy Clause")
            {
                m_copyObject = GetCurrentClause();
            }
            else if (CopyClause.Text == "Copy State")
            {
                m_copyObject = m_curSelState;
            }
        }

        private void DeleteClause_Click(object sender, System.EventArgs e)
        {
            // Same guards as cut, keeping at least one clause per state and one state overall,
            // without touching the clipboard.
            if (DeleteClause.Text == "Delete Clause" && (int)m_curSelState.ClauseCount > 1)
            {
                Clause objClause = GetCurrentClause();
                if (objClause != null)
                {
                    RemoveClause(objClause);
                }
            }
            else if (DeleteClause.Text == "Delete State" && (int)m_controller.StateCount > 1)
            {
                RemoveState(m_curSelState);
            }
        }

        /// <summary>
        /// Resolves the current row to a clause and its state, or to a state title, then pastes a
        /// copy of the clipboard object there.
        /// </summary>
        private void PasteClause_Click(object sender, System.EventArgs e)
        {
            Clause objCurrClause = null;
            Clause objNewClause = null;
            State objCurrState = null;
            State objNewState = null;
            
            if (m_copyObject == null)
            {
                return;
            }
            
            object objCurrSelObj = gridStates[(int)gridStates.CurrentCell.RowIndex, (int)COL.IF_THEN_BUTTON].Tag;

            if (objCurrSelObj is Clause)
            {
                objCurrClause = (Clause)objCurrSelObj;
                objCurrState = objCurrClause.StateObject;
            }
            else if (objCurrSelObj is State)
            {
                objCurrState = (State)objCurrSelObj;
                objCurrClause = null;
            }

	        if (m_copyObject is Clause)
	        {
		        objNewClause = ((Clause)m_copyObject).Copy();
		        // InsertClause works on m_curSelState, which the selection handlers have already
		        // set from this row; a null objCurrClause places the copy first in the state.
		        InsertClause(objCurrClause, objNewClause);
                return;
	        }

	        if (m_copyObject is State)
	        {
		        // A fresh Copy each time keeps repeated pastes independent of each other and of
		        // the original.
		        objNewState = ((State)m_copyObject).Copy();
		        InsertState(objCurrState, objNewState);
	        }
        }

        #endregion
        #region Context menu event handlers

        /// <summary>
        /// Before the menu opens, enables the items and relabels Cut, Copy and Delete to fit a
        /// title row or a clause row; the click handlers branch on these texts. On a row with no
        /// State or Clause Tag every item is disabled.
        /// </summary>
        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {
            object currObj = gridStates[(int)gridStates.CurrentCell.RowIndex, (int)COL.IF_THEN_BUTTON].Tag;

            if (currObj is State)
            {
	            AddState.Enabled = true;
	            AddClause.Enabled = true;
	            CutClause.Enabled = true;
	            CopyClause.Enabled = true;
	            PasteClause.Enabled = true;
	            DeleteClause.Enabled = true;

	            CutClause.Text = "Cut State";
	            CopyClause.Text = "Copy State";
	            DeleteClause.Text = "Delete State";
            }
            else if (currObj is Clause)
            {
	            AddState.Enabled = true;
	            AddClause.Enabled = true;
	            CutClause.Enabled = true;
	            CopyClause.Enabled = true;
	            PasteClause.Enabled = true;
	            DeleteClause.Enabled = true;

                CutClause.Text = "Cut Clause";
	            CopyClause.Text = "Copy Clause";
	            DeleteClause.Text = "Delete Clause";
            }
            else
            {
	            AddState.Enabled = false;
	            AddClause.Enabled = false;
	            CutClause.Enabled = false;
	            CopyClause.Enabled = false;
	            PasteClause.Enabled = false;
	            DeleteClause.Enabled = false;
	            return;
            }

            // Paste is shown only with something on the clipboard, and its label names the kind of
            // object.
            PasteClause.Visible = true;
            if (m_copyObject is Clause)
            {
                PasteClause.Text = "Paste Clause";
                PasteClause.Enabled = true;
            }
            else if (m_copyObject is State)
            {
                PasteClause.Text = "Paste State";
                PasteClause.Enabled = true;
            }
            else
            {
                PasteClause.Visible = false;
            }
        }
        #endregion

        #region Save/Open menu handlers

        private void SaveAs_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        private void Open_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }

        #endregion
        #region GridStates event handlers

        /// <summary>
        /// Opens ClauseDefinitionForm for the clause whose If or Then button was pressed. nNumRows
        /// is the row count before editing (If count plus one); on OK, rows are added or removed so
        /// the count becomes the new If count plus one, later clauses are moved, and the clause is
        /// redrawn. Going from 1 If to 3: nNumRows is 2, the target is 4, so two rows are inserted
        /// and later clauses move down 2.
        /// </summary>
        private void gridStates_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            Clause objCurrClause = null;
       
            // Set the current cell
            gridStates.CurrentCell.MoveTo(e.RowIndex, e.ColIndex);

            int nNumRows;
            // Get the correct rows to display as selected
            nNumRows = SelectClauseRows();
            
            // Get the Ifs and Thens from the selected rows
            objCurrClause = GetCurrentClause();

            ClauseDefinitionForm frmClDef = new ClauseDefinitionForm(objCurrClause, m_controller);
            frmClDef.StartPosition = FormStartPosition.CenterScreen;
            DialogResult result = frmClDef.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                if (objCurrClause.IfExpressionCount+1 > nNumRows)
                {
                    // Inserting at EndRow puts the new rows above the Then row, and the empty
                    // label lets SetupIfRow merge them under the clause's existing button.
                    InsertIfRows("", objCurrClause.EndRow, objCurrClause.IfExpressionCount + 1 - nNumRows);
                    MoveClauseStartEndRow(false,
                                            objCurrClause.IfExpressionCount + 1 - nNumRows,
                                            m_controller.GetIndexOf(m_curSelState),
                                            m_curSelState.GetIndexOf(objCurrClause), false);
                }
                else if (nNumRows > objCurrClause.IfExpressionCount + 1)
                {
                    // Rows come off the top of the clause, and RemoveIfRows puts the first row's
                    // label back.
                    RemoveIfRows(objCurrClause, nNumRows - (objCurrClause.IfExpressionCount + 1));
                    MoveClauseStartEndRow(true,
                                            nNumRows - (objCurrClause.IfExpressionCount + 1),
                                            m_controller.GetIndexOf(m_curSelState),
                                            m_curSelState.GetIndexOf(objCurrClause), false);
                }
                UpdateClause(objCurrClause, objCurrClause.StartRow);
            }
            frmClDef.Dispose();
        }

        private void gridStates_CellClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
        {
            // Clicks, cell moves and mouse presses all widen the selection to the whole clause and
            // update m_curSelState.
            SelectClauseRows();
        }

        private void gridStates_CurrentCellMoved(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellMovedEventArgs e)
        {
            SelectClauseRows();            
        }

        private void gridStates_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SelectClauseRows();
        }

        #endregion

        private void gridCounters_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            // Reset buttons sit in columns 1 to 4, so subtracting one gives the zero-based counter
            // number.
            m_controller.ResetCounter(e.ColIndex - 1);
            UpdateCounter(e.ColIndex - 1);
        }

        /// <summary>
        /// Executes the state at m_curStateIdx once and returns the 1-based index of the next one,
        /// or -1 when Execute fails. If the button reads "Enable" (the run was switched off)
        /// nothing runs and the current index plus one is returned. With no state selected
        /// m_curStateIdx is -1, so 0 is returned and the polling loops stop.
        /// </summary>
        protected int RunState()
        {
            int nNewStateIndex = m_curStateIdx+1;

            // Make sure that enabled flag hasn't just been toggled?!
            if (nNewStateIndex > 0)
            {
                // Pumps pending messages so a click on Disable is seen before the state runs.
                System.Windows.Forms.Application.DoEvents();
                if (this.buttonEnable.Text == "Enable")
                {
                    return (m_curStateIdx+1);
                }

                State state = m_controller.State(m_curStateIdx);

                this.ComboBoxCurState.SelectedIndex = m_curStateIdx;
                if (state.Execute(m_controller, ref nNewStateIndex) == false)
                {
                    return -1;
                }

                // Only a positive index moves the run; executing state index 0 that reports 3
                // makes index 2 (titled "State 3") the next to run.
                if (nNewStateIndex > 0)
                {
                    m_curStateIdx = nNewStateIndex - 1;
                }
                this.UpdateAllCounters();
            }
            return nNewStateIndex;
        }
        /// <summary>
        /// Tick handler for polling with a fixed delay: it runs one state when every target reports
        /// DB ready, and ignores ticks while the dialog is hidden or a previous tick is still
        /// working.
        /// </summary>
        private void TimerEventProcessor(System.Object myObject, EventArgs myEventArgs) 
        {
            if (m_timerDlg.Visible == false)
            {//don't process any events
                return;
            }
            if (m_stateRunning == true)
            {//don't re-enter
                return;
            }
            m_stateRunning = true;

            Application.DoEvents();

            if (LANLETRA.HDT.Functions.JTAG.JTagOperation.IsDBReadyAssertedAll(true) == true)
            {
                if (RunState() < 0)
                {
                    // Closing the dialog ends ShowDialog in buttonEnable_Click, which then stops
                    // both timers.
                    m_timerDlg.Close();
                }
            }
            m_stateRunning = false;
        }
        /// <summary>
        /// Called each second to show the elapsed run time in the dialog.
        /// </summary>
        private void TimerEventProcessor1(System.Object myObject, EventArgs myEventArgs) 
        {
            m_time++;
            m_timerDlg.UpdateTime((ulong)m_time);
        }
        /// <summary>
        /// Used for continuous polling: the first tick after the dialog appears stops the timer and
        /// stays in a loop, running states while every target reports DB ready, until RunState
        /// returns 0 or less or the dialog is closed. Ticks before the dialog is visible return and
        /// wait for the next one.
        /// </summary>
        private void TimerEventProcessor2(System.Object myObject, EventArgs myEventArgs) 
        {
            if (m_timerDlg.Visible == true)
            {
                (myObject as Timer).Stop();
            }
            else
            {
                return;
            }

            int nNewStateIndex = m_curStateIdx+1;
            while (nNewStateIndex > 0)
            {
                if (LANLETRA.HDT.Functions.JTAG.JTagOperation.IsDBReadyAssertedAll(true) == true)
                {
                    nNewStateIndex = RunState();
                }
                // Keeps the modal dialog responsive so closing it can end the loop.
                Application.DoEvents();
                if (m_timerDlg.Visible == false)
                {
                    break;
                }
            }
            m_timerDlg.Close();
        }
        /// <summary>
        /// Toggles the run through the button text, which RunState and the loops check. With
        /// polling and a delay above zero, two timers run under the modal dialog; with polling and
        /// no delay, TimerEventProcessor2 polls continuously; otherwise a loop runs states until
        /// the text changes. The global PollDBReadyButtonChecked flag is cleared for the run and
        /// set again afterwards.
        /// </summary>
        private void buttonEnable_Click(object sender, System.EventArgs e)
        {
            bool bResetPDBR = false;

            if (this.buttonEnable.Text == "Enable")
            {
                // The run starts at the state chosen in the combo box.
                m_curStateIdx = this.ComboBoxCurState.SelectedIndex;
                m_controller.GPRInitialStart = true;
                // change the text of the button
                this.buttonEnable.Text = "Disable";
                // Repaints so "Disable" shows before the run blocks this handler.
                this.Update();

                if (HDTGlobals.HDTApplication.PollDBReadyButtonChecked == true)
                {
                    bResetPDBR = true;
                    HDTGlobals.HDTApplication.PollDBReadyButtonChecked = false;
                }

                if (m_controller.PollDBRdy == true && (decimal)0 < nudPollingDelay.Value)
                {
                    m_time = 0;

                    Timer timerSecs = new Timer();
                    timerSecs.Tick += new EventHandler(this.TimerEventProcessor1);
                    timerSecs.Interval = 1000;
                    timerSecs.Start();
                    
                    Timer timerPollDBRdy = new Timer();
                    timerPollDBRdy.Tick += new EventHandler(this.TimerEventProcessor);
                    // The delay is in milliseconds, as label3 shows.
                    timerPollDBRdy.Interval = (int)nudPollingDelay.Value;
                    timerPollDBRdy.Start();

                    // Create the timer dialog
                    m_timerDlg.DisplayTimer();
                    // Blocks until the dialog closes, by the user or after a failed state, and
                    // only then stops the timers.
                    m_timerDlg.ShowDialog(this);
                    
                    // stop the timer
                    timerPollDBRdy.Stop();
                    timerSecs.Stop();
                }
                else if (m_controller.PollDBRdy == true && 
                         m_timerDlg.Visible == false)
                {//don't create multiple timers
                    m_time = 0;

                    Timer timerPollDBRdy = new Timer();
                    timerPollDBRdy.Tick += new EventHandler(this.TimerEventProcessor2);
                    // A 1 ms interval just makes the first tick come soon after the dialog opens.
                    timerPollDBRdy.Interval = 1;//1 ms
                    m_timerDlg.DisplayMessage = "Continuous polling...";
                    timerPollDBRdy.Start();
                    
                    // Create the timer dialog
                    m_timerDlg.ShowDialog(this);
                }
                else
                {
                    // A click on "Disable" during DoEvents runs this handler again, sets the text
                    // back to "Enable" and ends this loop.
                    while (this.buttonEnable.Text == "Disable")
                    {
                        RunState();
                        Application.DoEvents();
                    }
                }
            }

            {
                // change the text of the button
                this.buttonEnable.Text = "Enable";
            }
            
            // Puts back the global polling flag that was cleared for the run.
            if (bResetPDBR == true)
            {
                HDTGlobals.HDTApplication.PollDBReadyButtonChecked = true;
            }
        }

        /// <summary>
        /// Writes FormData with BinaryFormatter when filterIdx is 1, the one *.ead filter
        /// (SaveFileDialog filter indexes start at 1); other indexes write nothing. FileMode.Create
        /// replaces an existing file, and only IOException is reported to the user.
        /// </summary>
        protected void PerformSave(string fileName, int filterIdx)
        {
            // filter idx 1 is binary - *.ead
            if (filterIdx == 1)
            {
                try
                {
                    FileStream fs = new FileStream(fileName, FileMode.Create);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fs, FormData);
                    fs.Close(); 
                }
                catch (IOException ex) 
                { 
                    MessageBox.Show(ex.Message, "Save Error"); 
                }
            }
        }

        public void LoadFormData()
        {
            try 
            {
                // LoadDataFile's result must be an ETDataObject; anything else becomes null, which
                // the FormData setter ignores.
                string newFilter = "Events Analyzer Data (*.ead)|*.ead";
                FormUtilities formUtils = new FormUtilities("");
                FormData = formUtils.LoadDataFile(newFilter) as ETDataObject;
            }
            catch (IOException ex) 
            { 
                MessageBox.Show(ex.Message, "Load Error"); 
            }
            // These steps run even when loading failed or was cancelled, refreshing the screen
            // from the current controller.
            UpdateAllCounters();
            AssignDelegateMethodAndReplaceObjs();
            SetupComboBoxCurState();
            if (m_controller.ReaderMode) SetReaderMode();
        }

        /// <summary>
        /// Saves to the last Save As path when there is one, otherwise asks for a path first.
        /// </summary>
        public void SaveForm()
        {
            if (m_saveFilterIdx >= 0 && m_fileName.Length > 0)
            {
                PerformSave(m_fileName, m_saveFilterIdx);
            }
            else
            {
                SaveFormAs();
            }
        }

        public bool SaveEnabled()
        {
            return true;
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        public void SaveFormAs()
        {
            SaveFileDialog fileDlg = new SaveFileDialog();

            fileDlg.Filter = "Events Analyzer Data (*.ead)|*.ead";
            if (DialogResult.OK == fileDlg.ShowDialog())
            {
                // Remembered so SaveForm can later save again without a dialog.
                m_saveFilterIdx = fileDlg.FilterIndex;
                m_fileName = fileDlg.FileName;

                PerformSave(m_fileName, m_saveFilterIdx);
            }
        }

        /// <summary>
        /// Data object for events analyzer save/restore. Must contain clauses and 
        /// action supports
        /// </summary>
        [Serializable]
        public class ETDataObject : FormDataObject
        {
            /// <summary>
            /// Set from the controller by the FormData getter, so they refer to the live counters,
            /// state list and controller data at save time.
            /// </summary>
            public long[] m_Counters;
            public ArrayList m_StateList;
            public ETControllerData m_ETControllerData;
 
            /// <summary>
            /// The form passed in must be an EventsTriggerForm, since its FeatureName and Name
            /// label the data.
            /// </summary>
            public ETDataObject(Form frm) : base(((EventsTriggerForm)frm).FeatureName, frm.Name)
            {
                
            }
            /// <summary>
            /// Deserialization constructor; the keys must match those written by GetObjectData for
            /// saved files to load.
            /// </summary>
            public ETDataObject(SerializationInfo info,  StreamingContext context) : base(info, context) 
            {
                m_Counters = info.GetValue("m_Counters", typeof(long[])) as long[];
                m_StateList = info.GetValue("m_StateList", typeof(ArrayList)) as ArrayList;
                m_ETControllerData = info.GetValue("m_ETControllerData", typeof(ETControllerData)) as ETControllerData;
            }
    
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // Base fields go first, matching the base deserialization constructor called
                // above.
                base.GetObjectData(info, context);
                info.AddValue("m_Counters", m_Counters);
                info.AddValue("m_StateList", m_StateList);
                info.AddValue("m_ETControllerData", m_ETControllerData);
            }
        }

        /// <summary>
        /// Keeps ETController.PollDBRdy equal to the polling radio button; the two radio buttons
        /// exclude each other, so choosing "Force HDT On" also triggers this, and the delay box is
        /// enabled only while polling.
        /// </summary>
        private void radiobutPollDBRdy_CheckedChanged(object sender, System.EventArgs e)
        {
            m_controller.PollDBRdy = this.radiobutPollDBRdy.Checked;
            if (m_controller.PollDBRdy == true)
            {
                nudPollingDelay.Enabled = true;
            }
            else
            {
                nudPollingDelay.Enabled = false;
            }
        }

        /// <summary>
        /// Resets all four counters on the controller, then refreshes their cells.
        /// </summary>
        private void buttonResetAll_Click(object sender, System.EventArgs e)
        {
            for (int i = 0; i < 4; i++)
            {
                m_controller.ResetCounter(i);
            }
            UpdateAllCounters();
        }

        /// <summary>
        /// Read-only viewing: disables running, resets, start-state choice and the polling delay,
        /// while clause editing in gridStates stays available.
        /// </summary>
        protected void SetReaderMode()
        {
            buttonEnable.Enabled = false;
            buttonResetAll.Enabled = false;
            ComboBoxCurState.Enabled = false;
            nudPollingDelay.Enabled = false;
            for (int i = 1; i <= gridCounters.ColCount; i++)
            {
                gridCounters[ROW_COUNTER_RESET, i].Enabled = false;
            }
        }
        protected void SetFullMode()
        {
            buttonEnable.Enabled = true;
            buttonResetAll.Enabled = true;
            ComboBoxCurState.Enabled = true;
            // Enabled here whatever the polling choice is.
            nudPollingDelay.Enabled = true;
            for (int i = 1; i <= gridCounters.ColCount; i++)
            {
                gridCounters[ROW_COUNTER_RESET, i].Enabled = true;
            }
        }

        /// <summary>
        /// The getter bundles the controller's live state for saving; the setter installs loaded
        /// data into the controller and rebuilds the whole screen from it.
        /// </summary>
        public FormDataObject FormData
        {
            get 
            {
                ETDataObject dataObj = new ETDataObject(this);

                dataObj.m_Counters = m_controller.Counters;
                dataObj.m_StateList = m_controller.StateList;
                dataObj.m_ETControllerData = m_controller.ControllerData as ETControllerData;

                return dataObj;
            }
            set
            {
                if (value is ETDataObject)
                {
                    // The counters go in first because UpdateAllCounters reads them from the
                    // controller.
                    m_controller.Counters = (value as ETDataObject).m_Counters;
                    m_controller.StateList = (value as ETDataObject).m_StateList;
                    m_controller.ControllerData = (value as ETDataObject).m_ETControllerData as ETControllerData;

                    UpdateAllCounters();
                    // Handlers and global objects are hooked up before DisplayStates draws the
                    // clauses from their stored rows.
                    AssignDelegateMethodAndReplaceObjs();
                    SetupComboBoxCurState();
                    DisplayStates();

                    if (m_controller.ReaderMode) SetReaderMode();
                    else SetFullMode();
                }
            }
        }       
    }
}
