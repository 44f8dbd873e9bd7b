/*
 * Shows a hex value as a grid of bits and lets the user edit it either one bit at a time or one
 * hex digit at a time. The grid has three rows, with the most significant bit in the leftmost
 * column. Row 1 labels each group of four columns with its high and low bit numbers. Row 2 holds
 * one hex digit covered across the group. Row 3 holds checkbox texts "0" or "1". An InitBitmap
 * overload fills row 3 from the input and derives row 2 and the value label from it; after that
 * the grid event handlers keep rows 2 and 3 in step, and OK folds the checkboxes into BitmapValue.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for HDTBitmapForm.
	/// </summary>

	public class HDTBitmapForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buOK;
		private System.Windows.Forms.Button buCancel;
		protected HDTGridControl hdtGridControl1;
		/// <summary>
		/// Bit count set only by the two-argument InitBitmap; with the other constructors it stays
		/// 0.
		/// </summary>
		private int MaxBits;
        /// <summary>
        /// Result read through BitmapValue; assigned only in the OK handler, otherwise 0.
        /// </summary>
        private ulong Value;
        /// <summary>
        /// High part of the input, taken from the hex digits before the last 16.
        /// </summary>
        private ulong valueUpper;
        /// <summary>
        /// Low 64 bits of the input, from the last 16 hex digits.
        /// </summary>
        private ulong valueLower;
		private System.Windows.Forms.Label labelValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HDTBitmapForm() 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

        /// <summary>
        /// Constructor for array
        /// </summary>
        /// <param name="StringValue"></param>
        public HDTBitmapForm(string StringValue, int maxBits)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            InitBitmap(StringValue, maxBits);		

		}

        /// <summary>
        /// Constructor for array
        /// </summary>
        /// <param name="StringValue"></param>
        public HDTBitmapForm(string StringValue)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            InitBitmap(StringValue);
		}

		/// <summary>
		/// Packs each group of four checkboxes into a nibble, first column as bit 3, and writes it
		/// as one uppercase hex digit into row 2 at the group's first column. For example, checks
		/// 1,0,1,1 give 0b1011, shown as "B". It then refreshes the label from the checkboxes.
		/// </summary>
		protected void ConvertChecksToFields() {
			int val = 0;
			// loop through each check and update the fields
			for (int i = 1; i <= hdtGridControl1.ColCount; i+=4) {
				val = 0;
				for (int j = i; j < i+4; j++) {
					val <<= 1;
					if (hdtGridControl1[3,j].Text == "1") {
						val |= 1;
					}					
				}
				hdtGridControl1[2,i].Text = string.Format("{0:x1}",val).ToUpper();
			}
			// The label is rebuilt from row 3, so it only reflects row 2 once that row has been
			// copied into the checkboxes.
			this.labelValue.Text = "0x" + getAlteredValue();
			
		}

        /// <summary>
        /// Each hex character of the string becomes four columns, so "A5" gives 8 columns. Every
        /// character must be a hex digit, since each is parsed on its own with Convert.ToUInt32.
        /// </summary>
        public virtual void InitBitmap(string StringValue)
		{
			int offHigh = 0;
			int offLow = 0;
			string lab = "";

			// setup some marginal things for the grid
			hdtGridControl1.Properties.ColHeaders = false;
			hdtGridControl1.Properties.RowHeaders = false;
			// set number of columns to a bit representation of the length
			hdtGridControl1.ColCount = StringValue.Length * 4;
			// set the column widths
			for (int i = 1; i <= hdtGridControl1.ColCount; i++) {
				hdtGridControl1.ColWidths[i] = 15;
			}
			// set the row heights
			for (int i = 1; i <= hdtGridControl1.RowCount; i++) {
				// arbitrary value that looks better
				hdtGridControl1.RowHeights[i] = 15;
			}
			// set the row type 
			hdtGridControl1.RowStyles[3].CellType = "CheckBox";
			hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;
						
			// load the boolean array
			int strPos = 0;
			// The loop moves strPos one character forward for each four columns, expanding the
			// digit MSB first into columns i to i+3.
			for (int i = 1; i <= hdtGridControl1.ColCount; i+=4) {
				UInt32 intVal = Convert.ToUInt32(StringValue.Substring(strPos, 1), 16);
				strPos++;
				// bit 4
				if (((UInt32)(8 & intVal)) > 0) {
					hdtGridControl1[3,i].Text = "1";
				}
				else {
					hdtGridControl1[3,i].Text = "0";
				}
				// bit 3
				if (((UInt32)(4 & intVal)) > 0) {
					hdtGridControl1[3,i+1].Text = "1";
				}
				else {
					hdtGridControl1[3,i+1].Text = "0";
				}
				// bit 2
				if (((UInt32)(2 & intVal)) > 0) {
					hdtGridControl1[3,i+2].Text = "1";
				}
				else {
					hdtGridControl1[3,i+2].Text = "0";
				}
				// bit 1
				if (((UInt32)(1 & intVal)) > 0) {
					hdtGridControl1[3,i+3].Text = "1";
				}
				else {
					hdtGridControl1[3,i+3].Text = "0";
				}
			}
			// Covered ranges over cells of 4s
			for (int i = 1; i <= hdtGridControl1.ColCount; i+=4) {
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, i, 1, i+3));
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, i, 2, i+3));				
				hdtGridControl1[1, i].CellType = "Static";
				hdtGridControl1[2, i].HorizontalAlignment = GridHorizontalAlignment.Center;
				// This builds a label seven characters wide by padding between the high and low
				// bit numbers. For 128 columns at i=1, "127" and "124" leave one space; at i=125,
				// "3" and "0" leave five.
				offHigh = 7;
				offLow = hdtGridControl1.ColCount - i;				
				offHigh -= offLow.ToString().Length;
				offLow = hdtGridControl1.ColCount - i-3;
				offHigh -= offLow.ToString().Length;
				lab = "";
				for (int j = 0; j < offHigh; j++) {
					lab+=" ";
				}
				hdtGridControl1[1, i].Text = (hdtGridControl1.ColCount - i) + lab + (hdtGridControl1.ColCount - i-3);
			}
			ConvertChecksToFields();
			hdtGridControl1.BackColor = SystemColors.Control;
			hdtGridControl1.Properties.BackgroundColor = SystemColors.Control;
		}

        /// <summary>
        /// Splits the hex string into two 64-bit halves and sizes the grid to the rounded and
        /// clamped maxBits, not to the string length.
        /// </summary>
        public void InitBitmap(string StringValue, int maxBits)
        {
			int offHigh = 0;
			int offLow = 0;
			string lab = "";
            ulong upperVal = 0;
            ulong lowerVal = 0;

			// parse StringValue for upper and lower
			if ( StringValue.Length > 16 ) {
 				// The last 16 digits go to the low half and the rest to the high half; a high part
 				// longer than 16 digits cannot fit in a ulong.
 				lowerVal = Convert.ToUInt64(StringValue.Substring(StringValue.Length-16,16),16);
				upperVal = Convert.ToUInt64(StringValue.Substring(0,StringValue.Length-16),16);
			} else {
				lowerVal = Convert.ToUInt64(StringValue,16);
				upperVal = 0;
			}				



			// Rounds up to a multiple of 8, e.g. 12 becomes 16; values over 128 and
			// negative values fall back to 128.
			if ( maxBits % 8 > 0 ) {
				maxBits = maxBits + (8 - (maxBits % 8));
			}
			if ( maxBits > 128 ) {
				maxBits = 128 ;
			}
			// In C#, a negative % keeps its sign, so negative maxBits skip the rounding above and
			// are caught only here.
			if ( maxBits < 0 ) {
				maxBits = 128;
			}
			MaxBits = maxBits;

			// Grab offseted values
            valueLower = lowerVal;
			valueUpper = upperVal;

			// setup some marginal things for the grid
			hdtGridControl1.HideCols[0] = true;
			hdtGridControl1.HideRows[0] = true;

			hdtGridControl1.ColCount = maxBits;
			// set the column widths
			for (int i = 1; i <= hdtGridControl1.ColCount; i++) {
				hdtGridControl1.ColWidths[i] = 15;
			}
			// set the row heights
			for (int i = 1; i <= hdtGridControl1.RowCount; i++) {
				// arbitrary value that looks better
				hdtGridControl1.RowHeights[i] = 15;
			}
			// set the row type 
			hdtGridControl1.RowStyles[3].CellType = "CheckBox";
			hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;
						
			// Covered ranges over cells of 4s
			for (int i = 1; i <= maxBits; i+=4) {
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, i, 1, i+3));
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, i, 2, i+3));				
				hdtGridControl1[1, i].CellType = "Static";
				hdtGridControl1[2, i].HorizontalAlignment = GridHorizontalAlignment.Center;
				offHigh = 7;
				offLow = maxBits - i;				
				offHigh -= offLow.ToString().Length;
				offLow = maxBits - i-3;
				offHigh -= offLow.ToString().Length;
				lab = "";
				for (int k = 0; k < offHigh; k++) {
					lab+=" ";
				}
				hdtGridControl1[1, i].Text = (maxBits - i) + lab + (maxBits - i-3);
			}

			ulong tempVal;
			int j = 1;

			// Columns beyond the low 64 bits take their bits from valueUpper. For maxBits=72,
			// columns 1–8 get upper bits 7..0, and then columns 9–72 get lower bits 63..0. If
			// maxBits is 64 or less, this loop is skipped.
			for (; j <= maxBits - 64; j++) {
				tempVal = valueUpper >> (maxBits-64-j);
				tempVal &= 0x1;	
				hdtGridControl1[3,j].Text = tempVal.ToString();
			}
			for (; j <= maxBits; j++) {
				tempVal = valueLower >> (maxBits-j);
				tempVal &= 0x1;
				hdtGridControl1[3,j].Text = tempVal.ToString();
			}
			ConvertChecksToFields();
			hdtGridControl1.BackColor = SystemColors.Control;
			hdtGridControl1.Properties.BackgroundColor = SystemColors.Control;

		}
		/// <summary>
		/// Reverse of ConvertChecksToFields for every group: each row-2 text is parsed as hex and
		/// only its low four bits are spread over the group's checkboxes.
		/// </summary>
		protected void ConvertFieldsToChecks() {
			// go through each one of the fields and update the check
			ulong val;
			ulong checkVal;
			for (int i = 1; i <= hdtGridControl1.ColCount; i+=4) {
                val = Convert.ToUInt64(hdtGridControl1[2,i].Text, 16);
				// loop through 4 checks 
				for (int j = 0; j < 4; j++) {
					checkVal = val >> (3-j);
					checkVal &= 0x1;
					if (checkVal == 1) {
						hdtGridControl1[3,i+j].Text = "1";
					}
					else {
						hdtGridControl1[3,i+j].Text = "0";
					}
				}
			}
			this.labelValue.Text = "0x" + getAlteredValue();

		}

		/// <summary>
		/// Same as ConvertFieldsToChecks, but only for the group that starts at column field, using
		/// the text being typed rather than the committed cell value.
		/// </summary>
		protected void ConvertFieldToChecks(int field, string strVal) {
			// update the checks from a field
			ulong val;
			ulong checkVal;
			int i = field;
			val = Convert.ToUInt64(strVal, 16);
			for (int j = 0; j < 4; j++) {
				checkVal = val >> (3-j);
				checkVal &= 0x1;
				if (checkVal == 1) {
					hdtGridControl1[3,i+j].Text = "1";
				}
				else {
					hdtGridControl1[3,i+j].Text = "0";
				}
			}
			this.labelValue.Text = "0x" + getAlteredValue();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HDTBitmapForm));
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.labelValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // buOK
            // 
            this.buOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buOK.Location = new System.Drawing.Point(552, 88);
            this.buOK.Name = "buOK";
            this.buOK.TabIndex = 1;
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buCancel.Location = new System.Drawing.Point(640, 88);
            this.buCancel.Name = "buCancel";
            this.buCancel.TabIndex = 2;
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // hdtGridControl1
            // 
            this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.hdtGridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
            this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Flat;
            this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_128BIT;
            this.hdtGridControl1.Location = new System.Drawing.Point(8, 8);
            this.hdtGridControl1.Name = "hdtGridControl1";
            this.hdtGridControl1.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.hdtGridControl1.RowCount = 3;
            this.hdtGridControl1.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.hdtGridControl1.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.GridDefaultIfFormFocused;
            this.hdtGridControl1.Size = new System.Drawing.Size(704, 64);
            this.hdtGridControl1.TabIndex = 3;
            this.hdtGridControl1.Text = "hdtGridControl1";
            this.hdtGridControl1.ThemesEnabled = true;
            this.hdtGridControl1.CurrentCellChanged += new System.EventHandler(this.hdtGridControl1_CurrentCellChanged);
            this.hdtGridControl1.CurrentCellValidateString += new Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventHandler(this.hdtGridControl1_CurrentCellValidateString);
            // 
            // labelValue
            // 
            this.labelValue.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelValue.Location = new System.Drawing.Point(8, 88);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(400, 23);
            this.labelValue.TabIndex = 4;
            // 
            // HDTBitmapForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(720, 118);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.hdtGridControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(1500, 152);
            this.MinimumSize = new System.Drawing.Size(0, 152);
            this.Name = "HDTBitmapForm";
            this.Text = "Bitmap Dialog";
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Runs while a cell is edited; only row-2 edits with text are handled. Any non-hex
		/// character cancels the edit.
		/// </summary>
		private void hdtGridControl1_CurrentCellValidateString(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventArgs e)
		{
			if (hdtGridControl1.CurrentCell.RowIndex != 2 || e.Text.Length == 0) {
				return;
			}
			foreach (char c in e.Text) {
				if (!Uri.IsHexDigit(c)) {
					e.Cancel = true;
					return;
				}
			}
			int col = hdtGridControl1.CurrentCell.ColIndex;
			// Maps any column of a group to the group's first column. For example, col 7 gives 7 -
			// (6 % 4) = 5.
			ConvertFieldToChecks(col - ((col - 1) % 4), e.Text);
		}

		/// <summary>
		/// Leaving a row-2 cell pushes all hex digits into the checkboxes, and leaving a row-3 cell
		/// pushes the checkboxes into the hex digits.
		/// </summary>
		private void hdtGridControl1_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if (hdtGridControl1.CurrentCell.RowIndex  == 2) {
				ConvertFieldsToChecks();
			}
			if (hdtGridControl1.CurrentCell.RowIndex  == 3) {
				ConvertChecksToFields();
			}
			this.labelValue.Text = "0x" + getAlteredValue();
		}

		/// <summary>
		/// Builds the uppercase hex string from row 3, one digit per four columns and MSB first, so
		/// the string has ColCount/4 digits. Every checkbox text must parse as a byte.
		/// </summary>
		protected virtual string getAlteredValue() {
			int i;
			string tStr = "";
			int value = 0;
			for (i = 1; i <= hdtGridControl1.ColCount; i+=4) {
				value =  Convert.ToByte(hdtGridControl1[3,i].Text) << 3;
				value |= Convert.ToByte(hdtGridControl1[3,i+1].Text) << 2;
				value |= Convert.ToByte(hdtGridControl1[3,i+2].Text) << 1;
				value |= Convert.ToByte(hdtGridControl1[3,i+3].Text) << 0;
				tStr+=value.ToString("X");
			}
			return tStr;
		}

		/// <summary>
		/// Shifts in the first MaxBits checkboxes MSB first; with more than 64 bits, earlier bits
		/// are shifted out of the ulong. When MaxBits is 0 the loop is skipped and Value becomes 0.
		/// </summary>
		private void buOK_Click(object sender, System.EventArgs e)
		{
			//OK button click
			ulong tempVal = 0;
			for (int i = 1; i <= MaxBits; i++) {
				tempVal <<= 1;
				if (hdtGridControl1[3,i].Text == "1") {
					tempVal |= 0x1;
				}
			}			
			Value = tempVal;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void buCancel_Click(object sender, System.EventArgs e)
		{
			// cancel button click
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Edits a hex string in place using the one-argument constructor, so the grid width
		/// follows the string length.
		/// </summary>
		public static DialogResult ShowBitmap(ref string bitmapValue)
		{
            try {
                HDTBitmapForm bitmap = new HDTBitmapForm(bitmapValue);
                DialogResult res = bitmap.ShowDialog();
                // bitmapValue is overwritten with the grid contents only when the dialog returned OK.
                if (res == DialogResult.OK) {
                    bitmapValue = bitmap.getAlteredValue();
                }
                return res;
            }
	    	catch(Exception e) {
				System.Console.WriteLine("Error:" + e.ToString());
				bitmapValue = "DEADBEEF";
                return DialogResult.Cancel;
			}
		}
	

        /// <summary>
        /// Valid after the dialog closes with OK; it is 0 otherwise.
        /// </summary>
        public ulong BitmapValue
		{
			get {
				return Value;
			}
		}
	}
}
