// Stand-in for the Syncfusion grid control (written from its callers): the popup window that
// hosts a drop-down cell's control, and its close notification.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
	public enum PopupCloseType { Done, Canceled, Deactivated }

	public class PopupClosedEventArgs : EventArgs
	{
		public PopupClosedEventArgs(PopupCloseType type) { PopupCloseType = type; }
		public PopupCloseType PopupCloseType { get; private set; }
	}

	public delegate void PopupClosedEventHandler(object sender, PopupClosedEventArgs e);

	/// <summary>A panel shown as a popup (ToolStripDropDown) under a cell.</summary>
	public class PopupControlContainer : Panel
	{
		private ToolStripDropDown m_drop;
		private ToolStripControlHost m_host;
		private bool m_hiding;
		private Point m_last;

		/// <summary>Raised when the popup closes on its own (click outside, Escape/Enter).</summary>
		internal event PopupClosedEventHandler PopupClosedByUser;

		public PopupControlContainer()
		{
			BorderStyle = BorderStyle.FixedSingle;
			Size = new Size(150, 120);
		}

		/// <summary>When set, Enter and Escape go to the hosted control instead of closing the popup.</summary>
		public bool IgnoreDialogKey { get; set; }

		internal bool IsShowing { get { return m_drop != null && m_drop.Visible; } }

		/// <summary>Shows the popup at a screen point; Point.Empty shows it where it was last.</summary>
		public void ShowPopup(Point location)
		{
			if (m_drop == null)
			{
				m_drop = new ToolStripDropDown();
				m_drop.AutoSize = false;
				m_drop.Padding = Padding.Empty;
				m_host = new ToolStripControlHost(this);
				m_host.AutoSize = false;
				m_host.Margin = Padding.Empty;
				m_host.Padding = Padding.Empty;
				m_drop.Items.Add(m_host);
				m_drop.Closed += delegate
				{
					if (!m_hiding && PopupClosedByUser != null)
						PopupClosedByUser(this, new PopupClosedEventArgs(PopupCloseType.Canceled));
				};
			}
			if (location != Point.Empty)
				m_last = location;
			Size size = Size;
			m_host.Size = size;
			m_drop.Size = new Size(size.Width + 2, size.Height + 2);
			Visible = true;
			m_drop.Show(m_last);
		}

		public void HidePopup()
		{
			if (!IsShowing)
				return;
			m_hiding = true;
			try { m_drop.Close(ToolStripDropDownCloseReason.CloseCalled); }
			finally { m_hiding = false; }
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (!IgnoreDialogKey && (keyData == Keys.Escape || keyData == Keys.Enter) && PopupClosedByUser != null)
			{
				HidePopup();
				PopupClosedByUser(this, new PopupClosedEventArgs(keyData == Keys.Enter ? PopupCloseType.Done : PopupCloseType.Canceled));
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}
	}
}
