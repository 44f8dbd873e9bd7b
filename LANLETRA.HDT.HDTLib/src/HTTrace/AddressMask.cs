/*
 * Lays out two hex text boxes with labels, and Bits, Save and Cancel buttons below them. Bits
 * opens a bitmap dialog seeded with the don't-care text and m_bits, and writes its result back as
 * hex. MaskedValue parses both texts each time it is read and builds the bit string from them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.HTTrace
{
    /// <summary>
    /// Edits an address and its don't-care bits (both hex) for the address-mask grid cell.
    /// MaskedValue shows the address in binary, most significant bit first, with 'X' for each
    /// don't-care bit. Save and Cancel raise UserControlSave and UserControlCancel.
    /// </summary>
    public class AddressMask : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The bit width of the address: it sets the length of MaskedValue and is passed to the
        /// bitmap dialog.
        /// </summary>
        private int m_bits;
        private TextBox m_address;
        private TextBox m_dontCare;

        /// <summary>
        /// The bitmap dialog editing the don't-care bits, while it is open; null otherwise.
        /// </summary>
        public HDTBitmapForm bitmapForm = null;

        public event EventHandler UserControlSave;
        public event EventHandler UserControlCancel;

        public AddressMask(int bits, string addressValue, string dontCareValue)
        {
            m_bits = bits;
            m_address = new TextBox();
            m_dontCare = new TextBox();
            Button butBits = new Button();
            Button butSave = new Button();
            Button butCancel = new Button();
            // The rows are placed 4 and 30 pixels from the top, and the buttons follow at 58.
            AddRow("Address", m_address, 4);
            AddRow("Don't care", m_dontCare, 30);
            butBits.Text = "Bits...";
            butBits.SetBounds(4, 58, 70, 24);
            butBits.Click += new EventHandler(butBits_Click);
            butSave.Text = "Save";
            butSave.SetBounds(80, 58, 70, 24);
            butSave.Click += delegate(object s, EventArgs e) { if (UserControlSave != null) UserControlSave(this, e); };
            butCancel.Text = "Cancel";
            butCancel.SetBounds(156, 58, 70, 24);
            butCancel.Click += delegate(object s, EventArgs e) { if (UserControlCancel != null) UserControlCancel(this, e); };
            Controls.AddRange(new Control[] { butBits, butSave, butCancel });
            Size = new Size(232, 88);
            AddressValue = addressValue;
            DontCareValue = dontCareValue;
        }

        private void AddRow(string text, TextBox box, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(4, top + 3, 70, 20);
            box.SetBounds(80, top, 146, 20);
            // Upper-case input keeps typed hex in the same form as the "X"-formatted value the
            // bits dialog writes back.
            box.CharacterCasing = CharacterCasing.Upper;
            Controls.Add(label);
            Controls.Add(box);
        }

        private void butBits_Click(object sender, EventArgs e)
        {
            bitmapForm = new HDTBitmapForm(DontCareValue, m_bits);
            try
            {
                // Only OK replaces the don't-care text. The finally block clears bitmapForm
                // whether the dialog ends normally or throws.
                if (bitmapForm.ShowDialog() == DialogResult.OK)
                    DontCareValue = bitmapForm.BitmapValue.ToString("X");
            }
            finally
            {
                bitmapForm = null;
            }
        }

        public string AddressValue
        {
            get { return m_address.Text; }
            set { m_address.Text = value; }
        }

        public string DontCareValue
        {
            get { return m_dontCare.Text; }
            set { m_dontCare.Text = value; }
        }

        public string MaskedValue
        {
            get
            {
                ulong address = Parse(AddressValue);
                ulong dontCare = Parse(DontCareValue);
                char[] text = new char[m_bits];
                for (int bit = 0; bit < m_bits; bit++)
                {
                    ulong mask = 1UL << bit;
                    // A don't-care bit shows 'X' whatever the address bit is; for example, with 8
                    // bits, address A5 and don't-care 0F give "1010XXXX".
                    text[m_bits - 1 - bit] = ((dontCare & mask) != 0) ? 'X' : (((address & mask) != 0) ? '1' : '0');
                }
                return new string(text);
            }
        }

        private static ulong Parse(string hex)
        {
            // Null or blank text counts as 0. Other text is read as base 16, so text that is not
            // hex throws a FormatException.
            return (hex == null || hex.Trim().Length == 0) ? 0 : Convert.ToUInt64(hex.Trim(), 16);
        }
    }
}
