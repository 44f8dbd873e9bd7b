/*
 * Asks for a single fill value in hex whose width comes from a bit count. Key filtering and
 * MaxLength limit the text to hex digits of at most that width, and StrValue pads it out to the
 * full width.
 */
using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.MemoryDump
{
	/// <summary>
	/// Asks for the hex value that fills the whole memory buffer (MemDumpForm Fill Memory).
	/// StrValue holds one object of the given width in bits, zero-padded on the left.
	/// </summary>
	public class FillResetMemForm : System.Windows.Forms.Form
	{
		private int m_numDigits;
		private TextBox textBoxValue = new TextBox();

		public FillResetMemForm(int numBits)
		{
			// Four bits per hex digit; for example, 32 bits allows 8 digits, and any remainder
			// bits are dropped.
			m_numDigits = numBits / 4;
			Text = "Fill Memory";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(260, 80);
			Label label = new Label();
			label.Text = "Value (hex, " + numBits + " bits):";
			label.SetBounds(8, 12, 120, 20);
			textBoxValue.SetBounds(130, 10, 120, 20);
			textBoxValue.MaxLength = m_numDigits;
			// Lowercase digits are shown, and returned, in upper case.
			textBoxValue.CharacterCasing = CharacterCasing.Upper;
			textBoxValue.KeyPress += new KeyPressEventHandler(textBoxValue_KeyPress);
			Button buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(94, 46, 75, 24);
			Button buttonCancel = new Button();
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(176, 46, 75, 24);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			Controls.AddRange(new Control[] { label, textBoxValue, buttonOK, buttonCancel });
		}

		public string StrValue
		{
			// For example, "1F" with 8 digits returns "0000001F".
			get { return textBoxValue.Text.PadLeft(m_numDigits, '0'); }
			set { textBoxValue.Text = value; }
		}

		private void textBoxValue_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Handled set to true discards the key; control keys such as Backspace still pass.
			e.Handled = !Char.IsControl(e.KeyChar) && !Uri.IsHexDigit(e.KeyChar);
		}
	}
}
