/*
 * Keeps at most one borderless splash window in a static field. ShowSplashScreen creates it and
 * shows it non-modally, and CloseForm closes it and clears the field so that a later call can show
 * a new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTApplication
{
	/// <summary>
	/// Splash window shown while the platform is discovered at start-up.
	/// </summary>
	public class FrmSplash : System.Windows.Forms.Form
	{
		private static FrmSplash m_splash = null;
		private System.Windows.Forms.Label lblTitle;

		public FrmSplash()
		{
			lblTitle = new System.Windows.Forms.Label();
			lblTitle.Dock = DockStyle.Fill;
			lblTitle.TextAlign = ContentAlignment.MiddleCenter;
			lblTitle.Font = new Font(FontFamily.GenericSansSerif, 14F, FontStyle.Bold);
			lblTitle.Text = "Hardware Debug Tool\n\nDetecting the target...";
			Controls.Add(lblTitle);
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Size = new Size(360, 160);
		}

		public static void ShowSplashScreen()
		{
			// A second call while the splash is still up does nothing.
			if (m_splash == null)
			{
				m_splash = new FrmSplash();
				m_splash.Show();
			}
		}

		public static void CloseForm()
		{
			if (m_splash != null)
			{
				m_splash.Close();
				// Clearing the field means a second CloseForm call does nothing.
				m_splash = null;
			}
		}
	}
}
