using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Modal box shown while the state machine polls DBRdy: it shows the seconds elapsed or a
	/// message; Stop (or the form closing it) ends the run.
	/// </summary>
	public class ETTimerDialog : Form
	{
		private Label m_label = new Label();
		private Button m_buttonStop = new Button();

		public ETTimerDialog()
		{
			Text = "Events Analyzer";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(240, 80);
			m_label.SetBounds(8, 8, 224, 32);
			m_label.TextAlign = ContentAlignment.MiddleCenter;
			m_buttonStop.SetBounds(82, 48, 75, 23);
			m_buttonStop.Text = "Stop";
			m_buttonStop.Click += new EventHandler(this.buttonStop_Click);
			Controls.Add(m_label);
			Controls.Add(m_buttonStop);
		}

		public string DisplayMessage
		{
			get { return m_label.Text; }
			set { m_label.Text = value; }
		}

		public void DisplayTimer()
		{
			UpdateTime(0);
		}

		public void UpdateTime(ulong seconds)
		{
			m_label.Text = "Polling DBRdy... " + TimeSpan.FromSeconds(seconds).ToString();
		}

		private void buttonStop_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
