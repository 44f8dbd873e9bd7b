// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// docking windows at the edges of the main window (a captioned panel with a splitter each), or showing
// them as tabbed documents (MDI children, see TabbedMDIManager).
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Tools.XPMenus;

namespace Syncfusion.Windows.Forms.Tools
{
	public enum DockingStyle
	{
		Top,
		Bottom,
		Left,
		Right
	}

	public class DockStateChangeEventArgs : EventArgs
	{
		private Control[] m_controls;

		public DockStateChangeEventArgs(Control[] controls)
		{
			m_controls = controls;
		}

		public Control[] Controls
		{
			get { return m_controls; }
		}
	}

	public delegate void DockStateChangeEventHandler(object sender, DockStateChangeEventArgs arg);

	public class DockVisibilityChangedEventArgs : EventArgs
	{
		private Control m_control;

		public DockVisibilityChangedEventArgs(Control control)
		{
			m_control = control;
		}

		public Control Control
		{
			get { return m_control; }
		}
	}

	public delegate void DockVisibilityChangedEventHandler(object sender, DockVisibilityChangedEventArgs arg);

	public class DockActivationChangedEventArgs : EventArgs
	{
		private Control m_control;

		public DockActivationChangedEventArgs(Control control)
		{
			m_control = control;
		}

		public Control Control
		{
			get { return m_control; }
		}
	}

	public delegate void DockActivationChangedEventHandler(object sender, DockActivationChangedEventArgs arg);

	public class DockContextMenuEventArgs : EventArgs
	{
		private PopupMenu m_contextMenu;
		private Control m_owner;

		public DockContextMenuEventArgs(PopupMenu contextMenu, Control owner)
		{
			m_contextMenu = contextMenu;
			m_owner = owner;
		}

		public PopupMenu ContextMenu
		{
			get { return m_contextMenu; }
		}

		public Control Owner
		{
			get { return m_owner; }
		}
	}

	public delegate void DockContextMenuEventHandler(object sender, DockContextMenuEventArgs arg);

	internal static class HostLayout
	{
		/// <summary>
		/// Docking lays out the last control of a collection first: the MDI tab strip and the MDI client area
		/// go to the front, so they take what the bars and the docked windows leave.
		/// </summary>
		internal static void KeepFillInFront(Control host)
		{
			foreach (Control c in new ArrayList(host.Controls))
				if (c is MdiTabStrip)
					c.BringToFront();
			foreach (Control c in new ArrayList(host.Controls))
				if (c is MdiClient)
					c.BringToFront();
		}
	}

	/// <summary>
	/// Keeps the windows docked in the host, in docking order. A docked window sits in a panel with a caption
	/// (icon, label, close box; right click: context menu) and a splitter; as an MDI child it sits in a
	/// borderless form. Closing a window hides it and raises DockVisibilityChanged.
	/// </summary>
	public class DockingManager : Component, ISupportInitialize
	{
		private const string StateKey = "DockingManager.DockState";
		private ArrayList m_docked = new ArrayList();
		private ImageList m_imageList;

		public event DockStateChangeEventHandler DockStateChanged;
		public event DockVisibilityChangedEventHandler DockVisibilityChanged;
		public event DockContextMenuEventHandler DockContextMenu;
		public event DockActivationChangedEventHandler DockControlActivated;

		public DockingManager(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>A layout saved by a designer; accepted, windows are docked by the DockControl calls.</summary>
		public MemoryStream DockLayoutStream { get; set; }
		public Control HostControl { get; set; }

		public ImageList ImageList
		{
			get { return m_imageList; }
			set
			{
				m_imageList = value;
				foreach (DockedWindow window in m_docked)
					window.UpdateIcon();
			}
		}

		/// <summary>The docked controls, in docking order (a snapshot).</summary>
		public IEnumerator Controls
		{
			get
			{
				ArrayList controls = new ArrayList();
				foreach (DockedWindow window in m_docked)
					controls.Add(window.Control);
				return controls.GetEnumerator();
			}
		}

		/// <summary>The docked control holding the focus, or null.</summary>
		public Control ActiveControl
		{
			get
			{
				foreach (DockedWindow window in m_docked)
					if (window.Container != null && window.Container.ContainsFocus)
						return window.Control;
				return null;
			}
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>Docks the control at a side of host; size is the width (Left/Right) or height (Top/Bottom).</summary>
		public void DockControl(Control control, Control host, DockingStyle style, int size)
		{
			DockedWindow window = Find(control);
			if (window == null)
			{
				window = new DockedWindow(this, control);
				m_docked.Add(window);
			}
			window.Host = host;
			window.DockTo(style, size);
			OnDockStateChanged(new Control[] { control });
		}

		/// <summary>Makes a docked control a tabbed document of the host form, or docks it back.</summary>
		public void SetAsMDIChild(Control control, bool mdiChild)
		{
			DockedWindow window = Find(control);
			if (mdiChild)
				window.ToMdiChild();
			else
				window.DockTo(window.Style, window.Extent);
			OnDockStateChanged(new Control[] { control });
		}

		/// <summary>False takes the control out of the manager (it is no longer shown); DockControl docks it again.</summary>
		public void SetEnableDocking(Control control, bool enable)
		{
			DockedWindow window = Find(control);
			if (!enable && window != null)
			{
				window.Release();
				m_docked.Remove(window);
			}
		}

		public void SetControlSize(Control control, Size size)
		{
			Find(control).SetSize(size);
		}

		public void SetDockLabel(Control control, string label)
		{
			Find(control).Label = label;
		}

		public void SetDockIcon(Control control, int imageIndex)
		{
			DockedWindow window = Find(control);
			window.IconIndex = imageIndex;
			window.UpdateIcon();
		}

		public void SetCloseButtonVisibility(Control control, bool visible)
		{
			Find(control).CloseButton = visible;
		}

		public bool GetDockVisibility(Control control)
		{
			DockedWindow window = Find(control);
			return window != null && window.Visible;
		}

		public void SetDockVisibility(Control control, bool visible)
		{
			Find(control).Visible = visible;
			if (DockVisibilityChanged != null)
				DockVisibilityChanged(this, new DockVisibilityChangedEventArgs(control));
		}

		/// <summary>Nothing floats in this stand-in: every window is docked or a tabbed document.</summary>
		public bool GetFloatOnly(Control control)
		{
			return false;
		}

		/// <summary>Stores, by control name and in docking order, side, size, tabbed and visible state.</summary>
		public void SaveDockState(AppStateSerializer serializer)
		{
			ArrayList states = new ArrayList();
			foreach (DockedWindow window in m_docked)
				states.Add(new object[] { window.Control.Name, (int)window.Style, window.Extent, window.IsMdiChild, window.Visible });
			serializer.SerializeObject(StateKey, states, true);
		}

		/// <summary>Docks the windows whose names were saved again as saved (in the saved order).</summary>
		public void LoadDockState(AppStateSerializer serializer)
		{
			ArrayList states = serializer.DeserializeObject(StateKey) as ArrayList;
			if (states == null)
				return;
			ArrayList changed = new ArrayList();
			foreach (object[] state in states)
			{
				DockedWindow window = null;
				foreach (DockedWindow w in m_docked)
					if (w.Control.Name == (string)state[0] && !changed.Contains(w.Control))
					{
						window = w;
						break;
					}
				if (window == null)
					continue;
				if ((bool)state[3])
					window.ToMdiChild();
				else
					window.DockTo((DockingStyle)(int)state[1], (int)state[2]);
				window.Visible = (bool)state[4];
				changed.Add(window.Control);
			}
			if (changed.Count > 0)
				OnDockStateChanged((Control[])changed.ToArray(typeof(Control)));
		}

		private DockedWindow Find(Control control)
		{
			foreach (DockedWindow window in m_docked)
				if (window.Control == control)
					return window;
			return null;
		}

		private void OnDockStateChanged(Control[] controls)
		{
			if (DockStateChanged != null)
				DockStateChanged(this, new DockStateChangeEventArgs(controls));
		}

		internal void OnActivated(Control control)
		{
			if (DockControlActivated != null)
				DockControlActivated(this, new DockActivationChangedEventArgs(control));
		}

		/// <summary>Raises DockContextMenu (the handler may change the items), then shows the menu.</summary>
		internal void ShowContextMenu(DockedWindow window, Control source, Point location)
		{
			Control control = window.Control;
			ParentBarItem menu = new ParentBarItem();
			BarItem tabbed = new BarItem("&Tabbed Document", delegate { SetAsMDIChild(control, !window.IsMdiChild); });
			tabbed.Checked = window.IsMdiChild;
			menu.Items.AddRange(new BarItem[] {
				new BarItem("Dock &Left", delegate { window.DockTo(DockingStyle.Left, window.Extent); OnDockStateChanged(new Control[] { control }); }),
				new BarItem("Dock &Right", delegate { window.DockTo(DockingStyle.Right, window.Extent); OnDockStateChanged(new Control[] { control }); }),
				tabbed,
				new BarItem("&Hide", delegate { SetDockVisibility(control, false); }) });
			if (DockContextMenu != null)
				DockContextMenu(this, new DockContextMenuEventArgs(new PopupMenu(menu), control));
			ContextMenuStrip strip = new ContextMenuStrip();
			menu.FillItems(strip.Items);
			Control host = window.Host;
			strip.Closed += delegate
			{
				host.BeginInvoke(new MethodInvoker(delegate
				{
					BarItem.DisposeViews(strip.Items);
					strip.Dispose();
				}));
			};
			strip.Show(source, location);
		}
	}

	/// <summary>One control of a DockingManager and the panel or MDI child form that shows it.</summary>
	internal class DockedWindow
	{
		private const int CaptionHeight = 20;

		internal DockingManager Manager;
		internal Control Control;
		internal Control Host;
		internal DockingStyle Style = DockingStyle.Right;
		internal int IconIndex = -1;
		private int m_extent;
		private string m_label;
		private bool m_visible = true;
		private bool m_closeButton = true;
		private Panel m_panel;
		private Splitter m_splitter;
		private Label m_caption;
		private PictureBox m_icon;
		private Label m_close;
		private MdiHost m_mdiHost;

		internal DockedWindow(DockingManager manager, Control control)
		{
			Manager = manager;
			Control = control;
			m_label = control.Text;
			// Mono counts a child stretched by its anchors into an auto-scroll canvas, so a docked form that gets smaller
			// keeps its larger canvas (scroll bars, bottom controls out of view): the canvas is renewed after each resize
			control.Resize += delegate { ScrollableControl s = control as ScrollableControl; if (s != null && s.AutoScroll) { s.AutoScroll = false; s.AutoScroll = true; } };
		}

		internal bool IsMdiChild
		{
			get { return m_mdiHost != null; }
		}

		internal Control Container
		{
			get { return m_mdiHost != null ? (Control)m_mdiHost : m_panel; }
		}

		private bool SideBySide
		{
			get { return Style == DockingStyle.Left || Style == DockingStyle.Right; }
		}

		/// <summary>Width (Left/Right) or height (Top/Bottom) of the docked panel.</summary>
		internal int Extent
		{
			get
			{
				if (m_panel != null)
					return SideBySide ? m_panel.Width : m_panel.Height;
				return m_extent;
			}
		}

		internal string Label
		{
			get { return m_label; }
			set
			{
				m_label = value;
				if (Container != null)
					Container.Text = value;
			}
		}

		internal bool Visible
		{
			get { return m_visible; }
			set
			{
				m_visible = value;
				if (m_panel != null)
				{
					m_panel.Visible = value;
					m_splitter.Visible = value;
				}
				if (m_mdiHost != null)
					m_mdiHost.Visible = value;
			}
		}

		internal bool CloseButton
		{
			set
			{
				m_closeButton = value;
				if (m_close != null)
					m_close.Visible = value;
			}
		}

		internal void LabelChanged(string label)
		{
			m_label = label;
			if (m_caption != null)
				m_caption.Text = label;
		}

		internal void SetSize(Size size)
		{
			m_extent = SideBySide ? size.Width : size.Height + CaptionHeight;
			if (m_panel != null)
			{
				if (SideBySide)
					m_panel.Width = m_extent;
				else
					m_panel.Height = m_extent;
			}
		}

		internal void UpdateIcon()
		{
			if (m_icon == null)
				return;
			ImageList images = Manager.ImageList;
			m_icon.Image = (images != null && IconIndex >= 0 && IconIndex < images.Images.Count) ? images.Images[IconIndex] : null;
			m_icon.Visible = m_icon.Image != null;
		}

		internal void DockTo(DockingStyle style, int extent)
		{
			Release();
			Style = style;
			m_panel = new Panel();
			m_panel.Text = m_label;
			m_panel.Dock = style == DockingStyle.Left ? DockStyle.Left : style == DockingStyle.Right ? DockStyle.Right : style == DockingStyle.Top ? DockStyle.Top : DockStyle.Bottom;
			m_panel.Size = Control.Size;	// not smaller than the control until the host lays it out (extent 0: sized later): Mono keeps an anchor clamped by a smaller parent
			m_panel.MinimumSize = new Size(3 * CaptionHeight, 3 * CaptionHeight);	// Mono loops mapping a form squeezed to a height of a few pixels
			if (extent > 0 && SideBySide)
				m_panel.Width = extent;
			else if (extent > 0)
				m_panel.Height = extent;

			Panel caption = new Panel();
			caption.Dock = DockStyle.Top;
			caption.Height = CaptionHeight;
			caption.BackColor = SystemColors.ActiveCaption;
			caption.ForeColor = SystemColors.ActiveCaptionText;
			m_caption = new Label();
			m_caption.Dock = DockStyle.Fill;
			m_caption.TextAlign = ContentAlignment.MiddleLeft;
			m_caption.Text = m_label;
			m_caption.MouseUp += delegate(object sender, MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
					Manager.ShowContextMenu(this, m_caption, e.Location);
			};
			m_icon = new PictureBox();
			m_icon.Dock = DockStyle.Left;
			m_icon.Width = CaptionHeight;
			m_icon.SizeMode = PictureBoxSizeMode.CenterImage;
			m_close = new Label();
			m_close.Dock = DockStyle.Right;
			m_close.Width = CaptionHeight;
			m_close.Text = "x";
			m_close.TextAlign = ContentAlignment.MiddleCenter;
			m_close.Visible = m_closeButton;
			m_close.Click += delegate { Manager.SetDockVisibility(Control, false); };
			caption.Controls.AddRange(new Control[] { m_caption, m_icon, m_close });
			m_panel.Controls.Add(caption);
			m_panel.TextChanged += delegate { LabelChanged(m_panel.Text); };
			m_panel.Enter += delegate { Manager.OnActivated(Control); };
			Put(m_panel);

			m_splitter = new Splitter();
			m_splitter.Dock = m_panel.Dock;
			Host.Controls.Add(m_panel);
			Host.Controls.Add(m_splitter);
			m_panel.BringToFront();
			m_splitter.BringToFront();
			HostLayout.KeepFillInFront(Host);
			Visible = m_visible;
			UpdateIcon();
		}

		internal void ToMdiChild()
		{
			if (m_mdiHost != null)
				return;
			Release();
			m_mdiHost = new MdiHost(this);
			m_mdiHost.Text = m_label;
			m_mdiHost.MdiParent = (Form)Host;
			Put(m_mdiHost);
			m_mdiHost.Visible = m_visible;
		}

		private void Put(Control container)
		{
			Control.Dock = DockStyle.Fill;
			container.Controls.Add(Control);
			Control.BringToFront();
			Control.Visible = true;
		}

		/// <summary>Takes the control out of its panel or MDI child form and removes that.</summary>
		internal void Release()
		{
			if (m_panel != null)
			{
				m_extent = Extent;
				m_panel.Controls.Remove(Control);
				Host.Controls.Remove(m_splitter);
				Host.Controls.Remove(m_panel);
				m_splitter.Dispose();
				m_panel.Dispose();
				m_panel = null;
				m_splitter = null;
				m_caption = null;
				m_icon = null;
				m_close = null;
			}
			if (m_mdiHost != null)
			{
				MdiHost mdiHost = m_mdiHost;
				m_mdiHost = null;
				mdiHost.Controls.Remove(Control);
				mdiHost.Dispose();
			}
		}

		/// <summary>The borderless MDI child form a tabbed document sits in.</summary>
		internal class MdiHost : Form
		{
			private DockedWindow m_window;

			internal MdiHost(DockedWindow window)
			{
				m_window = window;
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
			}

			internal void ShowContextMenu(Control source, Point location)
			{
				m_window.Manager.ShowContextMenu(m_window, source, location);
			}

			protected override void OnFormClosing(FormClosingEventArgs e)
			{
				// Closing the document hides it (the manager's users then close the control); the main
				// window closing its MDI children goes ahead.
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Control control = m_window.Control;
					m_window.Host.BeginInvoke(new MethodInvoker(delegate { m_window.Manager.SetDockVisibility(control, false); }));
				}
				base.OnFormClosing(e);
			}

			protected override void OnActivated(EventArgs e)
			{
				base.OnActivated(e);
				m_window.Manager.OnActivated(m_window.Control);
			}

			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged(e);
				m_window.LabelChanged(Text);
			}
		}
	}
}
