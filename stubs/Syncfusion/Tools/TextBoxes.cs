// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// a text box for whole numbers and a text box with an input mask.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
	/// <summary>
	/// Takes digits (and a leading minus when MinValue is negative); on leaving, the value is kept within
	/// MinValue..MaxValue. An empty box shows NullString and its value is 0.
	/// </summary>
	public class IntegerTextBox : TextBox, ISupportInitialize
	{
		private Border3DStyle m_border3DStyle = Border3DStyle.Sunken;

		public IntegerTextBox()
		{
			MinValue = long.MinValue;
			MaxValue = long.MaxValue;
			NullString = "";
		}

		public long MinValue { get; set; }
		public long MaxValue { get; set; }
		public string NullString { get; set; }

		public long IntegerValue
		{
			get
			{
				long value;
				return long.TryParse(Text, out value) ? value : 0;
			}
			set { Text = value.ToString(); }
		}

		public Border3DStyle Border3DStyle
		{
			get { return m_border3DStyle; }
			set
			{
				m_border3DStyle = value;
				BorderStyle = value == Border3DStyle.Flat ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
			}
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)
				&& !(e.KeyChar == '-' && MinValue < 0 && SelectionStart == 0 && !Text.StartsWith("-")))
				e.Handled = true;
			base.OnKeyPress(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			long value;
			if (Text.Length == 0 || Text == NullString)
				Text = NullString;
			else if (!long.TryParse(Text, out value))
				IntegerValue = Text.StartsWith("-") ? MinValue : MaxValue;
			else if (value < MinValue || value > MaxValue)
				IntegerValue = Math.Max(MinValue, Math.Min(MaxValue, value));
			base.OnLeave(e);
		}
	}

	/// <summary>
	/// Takes at each position only what the mask allows there: X a hex digit (shown upper case),
	/// 9 or 0 a digit, any other mask character any character; no more characters than the mask has.
	/// </summary>
	public class MaskedEditBox : TextBox, ISupportInitialize
	{
		private string m_mask = "";

		public MaskedEditBox()
		{
			MaxValue = double.MaxValue;
		}

		public double MaxValue { get; set; }
		public bool UseLocaleDefault { get; set; }

		public string Mask
		{
			get { return m_mask; }
			set { m_mask = value == null ? "" : value; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (m_mask.Length > 0 && !char.IsControl(e.KeyChar))
			{
				int position = SelectionStart;
				if (TextLength - SelectionLength >= m_mask.Length || position >= m_mask.Length)
					e.Handled = true;
				else
				{
					char m = m_mask[position];
					if (m == 'X')
					{
						e.Handled = Uri.IsHexDigit(e.KeyChar) == false;
						e.KeyChar = char.ToUpper(e.KeyChar);
					}
					else if (m == '9' || m == '0')
						e.Handled = !char.IsDigit(e.KeyChar);
				}
			}
			base.OnKeyPress(e);
		}
	}
}
