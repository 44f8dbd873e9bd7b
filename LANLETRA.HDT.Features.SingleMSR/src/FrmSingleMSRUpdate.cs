/*
 * Modal dialog that edits one MSR entry through five value cells in column 2 of a grid. A caller
 * constructs it, which fills the default choices and values. It may then call Init to preload the
 * five public string fields and their matching cells before showing the form. OK copies the cell
 * texts back into those fields and closes with DialogResult.OK, while Cancel closes with
 * DialogResult.Cancel and leaves the fields unchanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.SingleMSR
{
    /// <summary>
    /// Summary description for FrmSingleMSRUpdate.
    /// </summary>
    public class FrmSingleMSRUpdate : System.Windows.Forms.Form
    {
        private HDTGridControl singleMSRGrid;
        private System.Windows.Forms.Button
            buCancel;
        private System.Windows.Forms.Button
            buOK;

        /// <summary>
        /// These fields hold what Init received until OK overwrites them from the grid, and they
        /// stay null if neither runs.
        /// </summary>
        public string
            Name;
        public string
            Description;
        public string
            Address;
        public string
            SizeInBits;
        public string
            AccessRight;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container
            components = null;

        public FrmSingleMSRUpdate()
        {
            //
            // Required for Windows Form Designer support
            //
            this.components = null;
            InitializeComponent();

            // The choice lists must exist before the Add calls below fill them; column 2 is the
            // only column this code writes.
            singleMSRGrid[4, 2].ChoiceList = new System.Collections.Specialized.StringCollection();
            singleMSRGrid[5, 2].ChoiceList = new System.Collections.Specialized.StringCollection();
            // Row 1 gets an HDT text box with an eight-character mask, aligned left.
            singleMSRGrid.AddHDTTextBox( 1, 2 );
            singleMSRGrid[1,2].MaskEdit.Mask = "HHHHHHHH";
            singleMSRGrid[ 1, 2 ].HorizontalAlignment = GridHorizontalAlignment.Left;
            
            
            const string 
                EmptyString = "";
            
            // Every value cell is blanked first; rows 4 and 5 then receive their defaults at the
            // end of the constructor.
            singleMSRGrid[1, 2].Text = EmptyString;
            singleMSRGrid[2, 2].Text = EmptyString;
            singleMSRGrid[3, 2].Text = EmptyString;
            singleMSRGrid[4, 2].Text = EmptyString;
            singleMSRGrid[5, 2].Text = EmptyString;
                
            // Adds the names of ACCESS_RIGHT values 0, 1 and 2 to row 4's list.
            for (int i = 0; i < 3; ++i)
            {
                singleMSRGrid[4, 2].ChoiceList.Add(((ACCESS_RIGHT)i).ToString());
            }

            singleMSRGrid[5, 2].ChoiceList.Add("32");
            singleMSRGrid[5, 2].ChoiceList.Add("64");

            singleMSRGrid[4, 2].Text = ACCESS_RIGHT.READONLY.ToString();
            singleMSRGrid[5, 2].Text = "32";
        }

		/// <summary>
		/// Writes into rows 1 to 5 in the order address, name, description, SizeInBits,
		/// AccessRight, which is the order buOK_Click reads back.
		/// </summary>
		public void Init(string Name, string Description, string Address, string SizeInBits, string AccessRight)
		{
			this.Name 		  = Name;
			this.Description  = Description;
			this.Address 	  = Address;
			this.SizeInBits   = SizeInBits;
			this.AccessRight  = AccessRight;

            singleMSRGrid[1, 2].Text = Address;
            singleMSRGrid[2, 2].Text = Name;
            singleMSRGrid[3, 2].Text = Description;
            singleMSRGrid[4, 2].Text = SizeInBits;
            singleMSRGrid[5, 2].Text = AccessRight;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmSingleMSRUpdate));
            this.singleMSRGrid = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buCancel = new System.Windows.Forms.Button();
            this.buOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.singleMSRGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // singleMSRGrid
            // 
            this.singleMSRGrid.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.singleMSRGrid.ColCount = 2;
            this.singleMSRGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("singleMSRGrid.ColWidths")));
            this.singleMSRGrid.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("singleMSRGrid.Data")));
            this.singleMSRGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.WithBorder;
            this.singleMSRGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.singleMSRGrid.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.singleMSRGrid.Location = new System.Drawing.Point(0, 0);
            this.singleMSRGrid.Name = "singleMSRGrid";
            this.singleMSRGrid.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.singleMSRGrid.Properties.ColHeaders = false;
            this.singleMSRGrid.Properties.RowHeaders = false;
            this.singleMSRGrid.RowCount = 5;
            this.singleMSRGrid.Size = new System.Drawing.Size(400, 104);
            this.singleMSRGrid.TabIndex = 1;
            this.singleMSRGrid.Tag = "";
            this.singleMSRGrid.Text = "hdtGridControl1";
            this.singleMSRGrid.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            // 
            // buCancel
            // 
            this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buCancel.Location = new System.Drawing.Point(328, 112);
            this.buCancel.Name = "buCancel";
            this.buCancel.TabIndex = 2;
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // buOK
            // 
            this.buOK.Location = new System.Drawing.Point(248, 112);
            this.buOK.Name = "buOK";
            this.buOK.TabIndex = 3;
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // FrmSingleMSRUpdate
            // 
            this.AcceptButton = this.buOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buCancel;
            this.ClientSize = new System.Drawing.Size(410, 136);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.singleMSRGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSingleMSRUpdate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update MSR";
            ((System.ComponentModel.ISupportInitialize)(this.singleMSRGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Callers should read the fields only after DialogResult.OK, since this is the only place
        /// they take the grid's edits.
        /// </summary>
        private void buOK_Click(object sender, System.EventArgs e)
        {
            Address	  					= singleMSRGrid[1, 2].Text;
            Name 		  				= singleMSRGrid[2, 2].Text;
            Description   				= singleMSRGrid[3, 2].Text;
            SizeInBits 	  				= singleMSRGrid[4, 2].Text;
            AccessRight 	 			= singleMSRGrid[5, 2].Text;

            this.DialogResult		= DialogResult.OK;

            Close();
        }

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel, so the fields keep their
        /// earlier values.
        /// </summary>
        private void buCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult		= DialogResult.Cancel;

            Close();
        }
    }
}
