/*
 * Shows a modal dialog that lists a register's subfields in a grid. Each displayable field gets
 * one row with read-only name, start-bit and end-bit cells and an editable value cell. The
 * constructor copies the caller's grid object into a private working object and fills the grid
 * from it. Each value editor is linked to that working object. ShowSubfields returns the working
 * object's data only when the user confirms and the state is dirty; otherwise it returns null.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	public class FrmRegFields : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buOK;
		private System.Windows.Forms.Button buCancel;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Working copy built from the caller's target, data and state. It is the parent and
		/// FieldData of every value editor, and ShowSubfields reads its result from here.
		/// </summary>
		private HDTGridTextBoxObject m_gridObject;

		private HDTGridControl gcRegFields;
		private System.Windows.Forms.Panel paRegFields;

		private FrmRegFields( HDTGridTextBoxObject gridObject )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			gcRegFields = new HDTGridControl();
			paRegFields.Controls.Add( gcRegFields );

			gcRegFields.ColCount = 4;
			gcRegFields.Dock = DockStyle.Fill;
			// Column 0 is hidden and row 0 holds the headers, so data occupies rows from 1 and
			// columns 1 to 4.
			gcRegFields.HideCols[0] = true;

			gcRegFields[ 0, 1 ].Text = "Name";
			gcRegFields[ 0, 2 ].Text = "Start Bit";
			gcRegFields[ 0, 3 ].Text = "End Bit";
			gcRegFields[ 0, 4 ].Text = "Value";

			Text = gridObject.Name + " Subfields";

			// A new object is used instead of the caller's, so the caller's object is never handed
			// to the editors.
			m_gridObject = new HDTGridTextBoxObject( gridObject.TargetData );
			m_gridObject.Data = gridObject.Data;
			m_gridObject.DataState = gridObject.DataState;

			FillSubFields();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buOK = new System.Windows.Forms.Button();
			this.buCancel = new System.Windows.Forms.Button();
			this.paRegFields = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// buOK
			// 
			this.buOK.Anchor = ( (System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right );
			this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buOK.Location = new System.Drawing.Point( 254, 326 );
			this.buOK.Name = "buOK";
			this.buOK.Size = new System.Drawing.Size( 80, 22 );
			this.buOK.TabIndex = 1;
			this.buOK.Text = "OK";
			// 
			// buCancel
			// 
			this.buCancel.Anchor = ( (System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right );
			this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buCancel.Location = new System.Drawing.Point( 343, 326 );
			this.buCancel.Name = "buCancel";
			this.buCancel.Size = new System.Drawing.Size( 80, 22 );
			this.buCancel.TabIndex = 2;
			this.buCancel.Text = "Cancel";
			// 
			// paRegFields
			// 
			this.paRegFields.Anchor = ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
				| System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right );
			this.paRegFields.Location = new System.Drawing.Point( 0, 0 );
			this.paRegFields.Name = "paRegFields";
			this.paRegFields.Size = new System.Drawing.Size( 428, 322 );
			this.paRegFields.TabIndex = 3;
			// 
			// FrmRegFields
			// 
			this.AcceptButton = this.buOK;
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.CancelButton = this.buCancel;
			this.ClientSize = new System.Drawing.Size( 428, 349 );
			this.Controls.Add( this.paRegFields );
			this.Controls.Add( this.buCancel );
			this.Controls.Add( this.buOK );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.Name = "FrmRegFields";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register Fields";
			this.ResumeLayout( false );
		}
		#endregion

		private void FillSubFields()
		{
			// Cleared first, so a target that is not a Register, or one with no displayable
			// fields, leaves zero rows. ShowSubfields relies on this to skip the dialog.
			gcRegFields.RowCount = 0;

			if (   ( m_gridObject.TargetData is Register )
				&& ( (m_gridObject.TargetData as Register).DisplayableFields.Count > 0 ) )
			{
				Register register = m_gridObject.TargetData as Register;
				gcRegFields.RowCount = register.DisplayableFields.Count;

				// Field i goes to grid row i + 1 because row 0 is the header.
				for ( int i = 0 ; i < gcRegFields.RowCount ; i++ )
				{
					RegisterField regField = register.DisplayableFields[i] as RegisterField;
					gcRegFields[i + 1, 1].Text = regField.Name;
					gcRegFields[i + 1, 1].BackColor = this.BackColor = SystemColors.Control;
					gcRegFields[i + 1, 1].Enabled = false;
					gcRegFields[i + 1, 1].ReadOnly = true;

					gcRegFields[i + 1, 2].Text = regField.StartBit.ToString();
					gcRegFields[i + 1, 2].BackColor = this.BackColor = SystemColors.Control;
					gcRegFields[i + 1, 2].HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Right;
					gcRegFields[i + 1, 2].Enabled = false;
					gcRegFields[i + 1, 2].ReadOnly = true;

					gcRegFields[i + 1, 3].Text = regField.EndBit.ToString();
					gcRegFields[i + 1, 3].BackColor = this.BackColor = SystemColors.Control;
					gcRegFields[i + 1, 3].HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Right;
					gcRegFields[i + 1, 3].Enabled = false;
					gcRegFields[i + 1, 3].ReadOnly = true;

					HDTGridObject obj;
					// Editor choice: a 1-bit field gets a check box, a wider field with listed
					// values gets a combo box, and any other field gets a text box.
					if ( regField.ValueSizeInBits == 1 )
					{
						obj = new HDTGridCheckBoxObject( (ITargetValue)regField, m_gridObject );
					}
					else if ( regField.FieldValues.Count > 0 )
					{
						obj = new HDTGridComboBoxObject( regField, m_gridObject );
					}
					else
					{
						obj = new HDTGridTextBoxObject( (ITargetValue)regField, m_gridObject );
					}
					gcRegFields.AddHDTGridObject( i + 1, 4, obj );
					obj.FieldData = m_gridObject;
				}

				gcRegFields.ColWidths[1] = 150;
				gcRegFields.ColWidths[2] = 40;
				gcRegFields.ColWidths[3] = 35;
				gcRegFields.ColWidths[4] = 150;
				gcRegFields.RowHeights.ResizeToFit(
					Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cols( 1, 4 ) );
			}
		}

		public static string ShowSubfields( HDTGridTextBoxObject gridObject )
		{
			FrmRegFields	frm = new FrmRegFields( gridObject );
			
			// The checks short-circuit, so with zero rows the dialog is never shown and null is
			// returned.
			if ( frm.gcRegFields.RowCount > 0 &&
				frm.ShowDialog() == DialogResult.OK &&
				frm.m_gridObject.DataState == VALUE_STATUS.DIRTY )
			{
				return frm.m_gridObject.Data; 
			}
			else
			{
				return null;
			}
		}
	}
}
