/*
 * Find dialog that searches either one grid control or a list of them, depending on which
 * constructor built it. Find Next hands the search text, case flag, direction and row-or-cell mode
 * to FindNextInGrid on each grid. If no grid reports a match, it shows a not-found message. Cancel
 * calls ResetFindCurrent on the same grid or grids and then closes the dialog. Find Next is
 * enabled only while the search box is non-empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using log4net;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Dialog to search for text in one or more grids.
	/// </summary>
	public class FrmGridFind : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label m_laFind;
        private System.Windows.Forms.TextBox m_tbSearchString;
        private System.Windows.Forms.Button m_buFindNext;
        private System.Windows.Forms.Button m_buCancel;
        private System.Windows.Forms.CheckBox m_cbMatchCase;
        private System.Windows.Forms.GroupBox m_gbDirection;
        private System.Windows.Forms.RadioButton m_rbUp;
        private System.Windows.Forms.RadioButton m_rbDown;
        private System.Windows.Forms.GroupBox m_gbSelection;
        private System.Windows.Forms.RadioButton m_rbRow;
        private System.Windows.Forms.RadioButton m_rbCell;
        /// <summary>
        /// Only one of these two fields is set, depending on the constructor used. The handlers
        /// test m_gridControl first, so a single grid takes precedence.
        /// </summary>
        private HDTGridControl m_gridControl = null;
        private ArrayList m_gridArray = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		#region CTOR / Public Interface
		/// <summary>
        /// Creates an instance of this class.
		/// </summary>
        /// <param name="grid">The grid control we are to search for.</param>
		public FrmGridFind(HDTGridControl grid)
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();
            m_gridControl = grid;
		}

        /// <summary>
        /// Creates an instance of this class with the ability to search in
        /// multiple grids.
        /// </summary>
        /// <param name="grids">An ARray List of Grid control we are to search for.</param>
        public FrmGridFind(ArrayList grids)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Each element is cast to HDTGridControl in the handlers' foreach loops, so any other
            // element type throws InvalidCastException.
            m_gridArray = grids;
        }
        #endregion  //================================================

        #region Dispose/Finalize
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }


		#endregion 

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.m_laFind = new System.Windows.Forms.Label();
            this.m_tbSearchString = new System.Windows.Forms.TextBox();
            this.m_buFindNext = new System.Windows.Forms.Button();
            this.m_buCancel = new System.Windows.Forms.Button();
            this.m_cbMatchCase = new System.Windows.Forms.CheckBox();
            this.m_gbDirection = new System.Windows.Forms.GroupBox();
            this.m_rbDown = new System.Windows.Forms.RadioButton();
            this.m_rbUp = new System.Windows.Forms.RadioButton();
            this.m_gbSelection = new System.Windows.Forms.GroupBox();
            this.m_rbRow = new System.Windows.Forms.RadioButton();
            this.m_rbCell = new System.Windows.Forms.RadioButton();
            this.m_gbDirection.SuspendLayout();
            this.m_gbSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_laFind
            // 
            this.m_laFind.Location = new System.Drawing.Point(8, 16);
            this.m_laFind.Name = "m_laFind";
            this.m_laFind.Size = new System.Drawing.Size(64, 23);
            this.m_laFind.TabIndex = 0;
            this.m_laFind.Text = "Find what: ";
            // 
            // m_tbSearchString
            // 
            this.m_tbSearchString.Location = new System.Drawing.Point(72, 16);
            this.m_tbSearchString.Name = "m_tbSearchString";
            this.m_tbSearchString.Size = new System.Drawing.Size(192, 20);
            this.m_tbSearchString.TabIndex = 1;
            this.m_tbSearchString.Text = "";
            this.m_tbSearchString.TextChanged += new System.EventHandler(this.m_tbSearchString_TextChanged);
            // 
            // m_buFindNext
            // 
            this.m_buFindNext.Enabled = false;
            this.m_buFindNext.Location = new System.Drawing.Point(272, 16);
            this.m_buFindNext.Name = "m_buFindNext";
            this.m_buFindNext.TabIndex = 3;
            this.m_buFindNext.Text = "Find Next";
            this.m_buFindNext.Click += new System.EventHandler(this.m_buFindNext_Click);
            // 
            // m_buCancel
            // 
            this.m_buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buCancel.Location = new System.Drawing.Point(272, 48);
            this.m_buCancel.Name = "m_buCancel";
            this.m_buCancel.TabIndex = 4;
            this.m_buCancel.Text = "Cancel";
            this.m_buCancel.Click += new System.EventHandler(this.m_buCancel_Click);
            // 
            // m_cbMatchCase
            // 
            this.m_cbMatchCase.Location = new System.Drawing.Point(272, 80);
            this.m_cbMatchCase.Name = "m_cbMatchCase";
            this.m_cbMatchCase.TabIndex = 2;
            this.m_cbMatchCase.Text = "Match Case";
            // 
            // m_gbDirection
            // 
            this.m_gbDirection.Controls.Add(this.m_rbDown);
            this.m_gbDirection.Controls.Add(this.m_rbUp);
            this.m_gbDirection.Location = new System.Drawing.Point(128, 56);
            this.m_gbDirection.Name = "m_gbDirection";
            this.m_gbDirection.Size = new System.Drawing.Size(112, 48);
            this.m_gbDirection.TabIndex = 5;
            this.m_gbDirection.TabStop = false;
            this.m_gbDirection.Text = "Direction";
            // 
            // m_rbDown
            // 
            this.m_rbDown.Checked = true;
            this.m_rbDown.Location = new System.Drawing.Point(48, 24);
            this.m_rbDown.Name = "m_rbDown";
            this.m_rbDown.Size = new System.Drawing.Size(56, 16);
            this.m_rbDown.TabIndex = 1;
            this.m_rbDown.TabStop = true;
            this.m_rbDown.Text = "Down";
            // 
            // m_rbUp
            // 
            this.m_rbUp.Location = new System.Drawing.Point(8, 24);
            this.m_rbUp.Name = "m_rbUp";
            this.m_rbUp.Size = new System.Drawing.Size(40, 16);
            this.m_rbUp.TabIndex = 0;
            this.m_rbUp.Text = "Up";
            // 
            // m_gbSelection
            // 
            this.m_gbSelection.Controls.Add(this.m_rbRow);
            this.m_gbSelection.Controls.Add(this.m_rbCell);
            this.m_gbSelection.Location = new System.Drawing.Point(8, 56);
            this.m_gbSelection.Name = "m_gbSelection";
            this.m_gbSelection.Size = new System.Drawing.Size(112, 48);
            this.m_gbSelection.TabIndex = 6;
            this.m_gbSelection.TabStop = false;
            this.m_gbSelection.Text = "Selection";
            // 
            // m_rbRow
            // 
            this.m_rbRow.Checked = true;
            this.m_rbRow.Location = new System.Drawing.Point(8, 24);
            this.m_rbRow.Name = "m_rbRow";
            this.m_rbRow.Size = new System.Drawing.Size(48, 16);
            this.m_rbRow.TabIndex = 7;
            this.m_rbRow.TabStop = true;
            this.m_rbRow.Text = "Row";
            // 
            // m_rbCell
            // 
            this.m_rbCell.Location = new System.Drawing.Point(56, 24);
            this.m_rbCell.Name = "m_rbCell";
            this.m_rbCell.Size = new System.Drawing.Size(48, 16);
            this.m_rbCell.TabIndex = 7;
            this.m_rbCell.Text = "Cell";
            // 
            // FrmGridFind
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(362, 120);
            this.Controls.Add(this.m_gbSelection);
            this.Controls.Add(this.m_gbDirection);
            this.Controls.Add(this.m_cbMatchCase);
            this.Controls.Add(this.m_buCancel);
            this.Controls.Add(this.m_buFindNext);
            this.Controls.Add(this.m_tbSearchString);
            this.Controls.Add(this.m_laFind);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FrmGridFind";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find";
            this.m_gbDirection.ResumeLayout(false);
            this.m_gbSelection.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Events
        private void m_buFindNext_Click(object sender, System.EventArgs e)
        {
            bool isFound = false;
            // The wait cursor is restored before the message box appears, so the box is never
            // shown under a busy cursor.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            // see if a single grid or more...
            if (m_gridControl != null)
            {
                // m_rbDown.Checked true means search downward, and m_rbCell.Checked true means
                // cell mode rather than row mode.
                isFound = m_gridControl.FindNextInGrid(m_tbSearchString.Text, m_cbMatchCase.Checked, m_rbDown.Checked, m_rbCell.Checked);
            }
            else if (m_gridArray != null)
            {
                // loop through all grids, passing in appropriate value
                foreach (HDTGridControl grid in m_gridArray)
                {
                    // The non-short-circuit |= still searches every grid after an earlier hit, and
                    // a match in any one grid suppresses the not-found message.
                    isFound |= grid.FindNextInGrid(m_tbSearchString.Text, m_cbMatchCase.Checked, m_rbDown.Checked, m_rbCell.Checked);
                }
            }

            // let user know the value wasn't found
            this.Cursor = System.Windows.Forms.Cursors.Default;
            // With neither field set, or an empty list, isFound stays false and the message is
            // shown.
            if (!isFound)
            {
                MessageBox.Show("Cannot find " + m_tbSearchString.Text, "Hardware Debug Tool");
            }
        }

        private void m_buCancel_Click(object sender, System.EventArgs e)
        {
            // see if a single grid or more...
            if (m_gridControl != null)
            {
                // Clears the grid's find state before closing.
                m_gridControl.ResetFindCurrent();
            }
            else if (m_gridArray != null)
            {
                // loop through all grids, passing in appropriate value
                foreach (HDTGridControl grid in m_gridArray)
                {
                    grid.ResetFindCurrent();
                }
            }

            // Close runs after the reset loop.
            Close();
        }

        private void m_tbSearchString_TextChanged(object sender, System.EventArgs e)
        {
            // Only an empty string disables Find Next; whitespace-only text still enables it.
            if (m_tbSearchString.Text == "")
            {
                m_buFindNext.Enabled = false;
            }
            else
            {
                m_buFindNext.Enabled = true;
            }
        }
        #endregion  // Events
    }
}
