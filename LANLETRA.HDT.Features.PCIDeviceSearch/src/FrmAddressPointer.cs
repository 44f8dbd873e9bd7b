/*
 * Shows a combined address pointer, built from a control value and an address value held in two
 * caller-owned hex text-box objects, and lets the user edit it. The constructor parses both
 * fields, merges them with HTTraceUtilities.GetAddrPtrFromValues and writes the result as ten hex
 * digits into grid cell (1,2). On OK the edited cell is parsed and split back by
 * HTTraceUtilities.GetAddrPtrRegValues into two 32-bit values, which are written to the same
 * text-box objects as eight-digit hex. Changes made here reach the caller only through those
 * shared objects.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public class FrmAddressPointer : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panelOKCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Kept from the constructor so the OK handler can both read the current values and write
        /// the new ones back into the same objects.
        /// </summary>
        private HDTGridTextBoxObject m_controlTextBox;
        private HDTGridTextBoxObject m_addrTextBox;
        private HDTGridControl hdtGridControl;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FrmAddressPointer(HDTGridTextBoxObject controlTextBox, HDTGridTextBoxObject addrTextBox)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_controlTextBox = controlTextBox;
            m_addrTextBox = addrTextBox;

            string addressMask ="HHHHHHHHHH";
            // The grid is one row by two columns, and cell (1,2) is the only value the dialog
            // reads and writes.
            this.hdtGridControl[1,2].CellType = "HDTViewCell";
            // Ten hex digits, matching the ten-digit text that FillAddressPointer writes.
            this.hdtGridControl[1,2].MaskEdit.Mask = addressMask;
            // Non-hex data in either field makes the constructor throw.
            ulong addr = Convert.ToUInt64(addrTextBox.Data,16);
            ulong ctl = Convert.ToUInt64(controlTextBox.Data,16);

            FillAddressPointer(addr,ctl);
        }

        private void FillAddressPointer(ulong addrVal, ulong ctrlVal)
        {
            // Both register values go in whole, so the merged pointer can be wider than the ten
            // digits the cell shows.
            ulong addrPtrVal = HTTraceUtilities.GetAddrPtrFromValues(addrVal,ctrlVal);
            string addrPtrValString = addrPtrVal.ToString("X10");
            // "X10" only sets a minimum width, so keep the last ten digits: 0x123456789AB shows as
            // "23456789AB".
            addrPtrValString = addrPtrValString.Substring(addrPtrValString.Length-10,10);

            this.hdtGridControl[1,2].Text = addrPtrValString;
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
            System.Resources.ResourceManager res_man;    // Resource Manager

            res_man = new System.Resources.ResourceManager(typeof(FrmAddressPointer));
            this.hdtGridControl = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panelOKCancel = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl)).BeginInit();
            this.panelOKCancel.SuspendLayout();
            this.SuspendLayout();
            // 
            // hdtGridControl
            // 
            this.hdtGridControl.ActivateCurrentCellBehavior = ((Syncfusion.Windows.Forms.Grid.GridCellActivateAction)((Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCurrentCell | Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell)));
            this.hdtGridControl.ColCount = 2;
            this.hdtGridControl.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(res_man.GetObject("hdtGridControl.ColWidths")));
            this.hdtGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(res_man.GetObject("hdtGridControl.Data")));
            this.hdtGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrim;
            this.hdtGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.hdtGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hdtGridControl.Location = new System.Drawing.Point(0, 0);
            this.hdtGridControl.Name = "hdtGridControl";
            this.hdtGridControl.Properties.ColHeaders = false;
            this.hdtGridControl.Properties.RowHeaders = false;
            this.hdtGridControl.RowCount = 1;
            this.hdtGridControl.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.hdtGridControl.Size = new System.Drawing.Size(292, 37);
            this.hdtGridControl.TabIndex = 2;
            this.hdtGridControl.Text = "hdtGridControl1";
            this.hdtGridControl.CurrentCellChanged += new System.EventHandler(this.hdtGridControl_CurrentCellChanged);
            // 
            // panelOKCancel
            // 
            this.panelOKCancel.Controls.Add(this.buttonCancel);
            this.panelOKCancel.Controls.Add(this.buttonOK);
            this.panelOKCancel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelOKCancel.Location = new System.Drawing.Point(0, 37);
            this.panelOKCancel.Name = "panelOKCancel";
            this.panelOKCancel.Size = new System.Drawing.Size(292, 40);
            this.panelOKCancel.TabIndex = 3;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(88, 8);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(8, 8);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "Ok";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // FrmAddressPointer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 77);
            this.ControlBox = false;
            this.Controls.Add(this.hdtGridControl);
            this.Controls.Add(this.panelOKCancel);
            this.Name = "FrmAddressPointer";
            this.Text = "Address Pointer";
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl)).EndInit();
            this.panelOKCancel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // These defaults are only used if parsing fails, and that path returns before they are
            // read.
            UInt32 ctrlVal = 0;
            UInt32 addrVal = 0;
            ulong addrPtr = 0;

            try
            {
                // Uses only the last eight hex digits of each field. Data shorter than eight
                // characters throws and lands in the catch.
                string ctrlString = this.m_controlTextBox.Data.Substring(this.m_controlTextBox.Data.Length - 8, 8);
                string addrString = this.m_addrTextBox.Data.Substring(this.m_addrTextBox.Data.Length - 8, 8);              

                ctrlVal = Convert.ToUInt32(ctrlString,16);            
                addrVal = Convert.ToUInt32(addrString,16);            
                // The cell is parsed as a full 64-bit value, so a pointer longer than the
                // ten-digit mask still parses if it holds hex digits only.
                addrPtr = Convert.ToUInt64(this.hdtGridControl[1,2].Text,16);            
            }
            catch
            {
                ctrlVal = 0; 
                addrVal = 0;
                // The fields are left unchanged, but the button's DialogResult of OK still closes
                // the dialog.
                return;
            }

            // Both variables hold the values parsed from the fields going in and receive the
            // values derived from the pointer through ref.
            HTTraceUtilities.GetAddrPtrRegValues(addrPtr, ref addrVal, ref ctrlVal);

            // For a UInt32, "X8" gives exactly eight digits, for example 0x1A becomes "0000001A",
            // matching the eight-digit slices read above.
            string rstring = ctrlVal.ToString("X8");
            string rstring2 = addrVal.ToString("X8");

            // Each field is written only when its eight-digit text differs from what is already
            // there.
            if(rstring != this.m_controlTextBox.Data)
            {
                this.m_controlTextBox.Data = rstring;                
            }

            if(rstring2 != this.m_addrTextBox.Data)
            {
                this.m_addrTextBox.Data = rstring2;                                
            }
        }

        private void hdtGridControl_CurrentCellChanged(object sender, System.EventArgs e)
        {
            // Runs on every change of the current cell and colors the value cell with the text
            // color for the UNSUPPORTED_INVALID status.
            this.hdtGridControl[1,2].TextColor = HDTColor.GetTextColor(VALUE_STATUS.UNSUPPORTED_INVALID);
            // An empty cell is set to "0" so the hex parse on OK has digits to read.
            if (this.hdtGridControl[1,2].Text == "")
                this.hdtGridControl[1,2].Text = "0";
    
        }
    }
}
