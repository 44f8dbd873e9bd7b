/*
 * Shows a caller-supplied decimal string in a small, fixed tool window so it can be selected and
 * copied. The text box is read-only, right-aligned and monospaced. The caller passes the text in
 * through SetDecimalValue, and on load the caret is moved to the end of it. Close is both the
 * accept and the cancel button, so Enter or Escape dismisses the window with a Cancel result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Display the current register value in a text box as decimal value.
	/// This allows strings to easily be selected and copied.
	/// </summary>
	public class FrmDecimalView : System.Windows.Forms.Form
	{
        private System.Windows.Forms.TextBox tbDecimalValue;
        private System.Windows.Forms.Button buClose;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		#region CTOR
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		public FrmDecimalView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
        }
		#endregion 

        #region Public interface //==================================
        /// <summary>
        /// The string is displayed exactly as given, with no parsing or formatting, so the caller
        /// owns how the value is rendered.
        /// </summary>
        public void SetDecimalValue(string decVal)
        {
            tbDecimalValue.Text = decVal;
            // Focus goes to Close so that Enter dismisses the window rather than leaving the caret
            // in the text box.
            buClose.Focus();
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
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tbDecimalValue = new System.Windows.Forms.TextBox();
            this.buClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbDecimalValue
            // 
            this.tbDecimalValue.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tbDecimalValue.Location = new System.Drawing.Point(8, 16);
            this.tbDecimalValue.Name = "tbDecimalValue";
            this.tbDecimalValue.ReadOnly = true;
            this.tbDecimalValue.Size = new System.Drawing.Size(306, 20);
            this.tbDecimalValue.TabIndex = 0;
            this.tbDecimalValue.Text = "";
            this.tbDecimalValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // buClose
            // 
            this.buClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buClose.Location = new System.Drawing.Point(239, 43);
            this.buClose.Name = "buClose";
            this.buClose.Size = new System.Drawing.Size(75, 20);
            this.buClose.TabIndex = 1;
            this.buClose.Text = "Close";
            // 
            // FrmDecimalView
            // 
            this.AcceptButton = this.buClose;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buClose;
            this.ClientSize = new System.Drawing.Size(332, 68);
            this.Controls.Add(this.tbDecimalValue);
            this.Controls.Add(this.buClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmDecimalView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Decimal Value";
            this.Load += new System.EventHandler(this.FrmDecimalView_Load);
            this.ResumeLayout(false);

        }
        #endregion

        #region Events
        private void FrmDecimalView_Load(object sender, System.EventArgs e)
        {
            // Focus is set again here because focus set before the form is shown may not hold.
            buClose.Focus();
            // Puts the caret after the last character with nothing selected, so the right end of a
            // long value stays in view.
            tbDecimalValue.Select(tbDecimalValue.Text.Length, 0);
        }

        #endregion  // Events
    }
}
