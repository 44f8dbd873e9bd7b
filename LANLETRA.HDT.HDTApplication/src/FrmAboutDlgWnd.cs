/*
 * Builds a fixed-size About dialog in code: a label with the program's title and the version of
 * the executing assembly, and an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTApplication
{
	/// <summary>
	/// Help > About: the program's name and version.
	/// </summary>
	public class FrmAboutDlgWnd : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAbout;
		private System.Windows.Forms.Button butOK;

		public FrmAboutDlgWnd()
		{
			lblAbout = new System.Windows.Forms.Label();
			butOK = new System.Windows.Forms.Button();
			lblAbout.Location = new Point(12, 12);
			lblAbout.Size = new Size(300, 60);
			lblAbout.Text = "Hardware Debug Tool\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;
			butOK.Text = "OK";
			// Giving the button a DialogResult lets it close the dialog when it is shown modally,
			// and AcceptButton below lets Enter press it too.
			butOK.DialogResult = DialogResult.OK;
			butOK.Location = new Point(237, 80);
			Controls.Add(lblAbout);
			Controls.Add(butOK);
			AcceptButton = butOK;
			Text = "About HDT";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(324, 115);
		}
	}
}
