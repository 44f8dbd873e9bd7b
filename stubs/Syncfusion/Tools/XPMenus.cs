// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// the main window's menu bar and tool bars, built on MenuStrip/ToolStrip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Syncfusion.Runtime.Serialization;

namespace Syncfusion.Windows.Forms.Tools.XPMenus
{
	[Flags]
	public enum BarStyle
	{
		DrawDragBorder = 1,
		MultiLine = 2
	}

	public enum ParentBarItemStyle
	{
		Default,
		/// <summary>On a tool bar: a split button, the button part raises Click.</summary>
		DropDown
	}

	/// <summary>An ordered list of bar items; tells its owner when it changes.</summary>
	public class BarItems : IEnumerable
	{
		private List<BarItem> m_items = new List<BarItem>();
		private MethodInvoker m_changed;

		internal BarItems(MethodInvoker changed)
		{
			m_changed = changed;
		}

		public int Count
		{
			get { return m_items.Count; }
		}

		public void Add(BarItem item)
		{
			m_items.Add(item);
			Changed();
		}

		public void AddRange(BarItem[] items)
		{
			m_items.AddRange(items);
			Changed();
		}

		public void Insert(int index, BarItem item)
		{
			m_items.Insert(index, item);
			Changed();
		}

		public void Remove(BarItem item)
		{
			m_items.Remove(item);
			Changed();
		}

		public bool Contains(BarItem item)
		{
			return m_items.Contains(item);
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.ToArray().GetEnumerator();
		}

		private void Changed()
		{
			if (m_changed != null)
				m_changed();
		}
	}

	/// <summary>Indices of the items a separator line is drawn before.</summary>
	public class IntList
	{
		private List<int> m_list = new List<int>();
		private MethodInvoker m_changed;

		internal IntList(MethodInvoker changed)
		{
			m_changed = changed;
		}

		public void Add(int value)
		{
			m_list.Add(value);
			m_changed();
		}

		public void AddRange(int[] values)
		{
			m_list.AddRange(values);
			m_changed();
		}

		public void Remove(int value)
		{
			m_list.Remove(value);
			m_changed();
		}

		internal bool Contains(int value)
		{
			return m_list.Contains(value);
		}
	}

	/// <summary>
	/// A command. It may stand in several menus and tool bars at once: every ToolStripItem made for it
	/// is kept and follows its text, checked, enabled and visible state. Click is raised with the item as sender.
	/// </summary>
	public class BarItem : Component
	{
		private string m_text = "";
		private string m_tooltip;
		private bool m_checked;
		private bool m_enabled = true;
		private bool m_visible = true;
		private int m_imageIndex = -1;
		private ImageList m_imageList;
		private Shortcut m_shortcut = Shortcut.None;
		private List<ToolStripItem> m_views = new List<ToolStripItem>();

		public event EventHandler Click;

		public BarItem()
		{
		}

		public BarItem(string text)
		{
			m_text = text;
		}

		public BarItem(string text, EventHandler click) : this(text)
		{
			Click += click;
		}

		public int CategoryIndex { get; set; }
		public string ID { get; set; }
		public object Tag { get; set; }

		public string Text
		{
			get { return m_text; }
			set { m_text = value; UpdateViews(); }
		}

		public string Tooltip
		{
			get { return m_tooltip; }
			set { m_tooltip = value; UpdateViews(); }
		}

		public bool Checked
		{
			get { return m_checked; }
			set { m_checked = value; UpdateViews(); }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; UpdateViews(); }
		}

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; UpdateViews(); }
		}

		public int ImageIndex
		{
			get { return m_imageIndex; }
			set { m_imageIndex = value; UpdateViews(); }
		}

		public ImageList ImageList
		{
			get { return m_imageList; }
			set { m_imageList = value; UpdateViews(); }
		}

		public Shortcut Shortcut
		{
			get { return m_shortcut; }
			set { m_shortcut = value; UpdateViews(); }
		}

		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}

		/// <summary>Makes a ToolStripItem showing this item: a button on a tool bar, a menu item elsewhere.</summary>
		internal virtual ToolStripItem CreateView(bool onToolBar)
		{
			ToolStripItem view = onToolBar ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
			view.Click += delegate { OnClick(EventArgs.Empty); };
			Attach(view);
			return view;
		}

		internal void Attach(ToolStripItem view)
		{
			m_views.Add(view);
			view.Disposed += delegate { m_views.Remove(view); };
			UpdateView(view);
		}

		private void UpdateViews()
		{
			foreach (ToolStripItem view in m_views.ToArray())
				UpdateView(view);
		}

		private void UpdateView(ToolStripItem view)
		{
			view.Text = m_text;
			view.ToolTipText = m_tooltip != null ? m_tooltip : m_text;
			view.Enabled = m_enabled;
			view.Visible = m_visible;
			view.Image = (m_imageList != null && m_imageIndex >= 0 && m_imageIndex < m_imageList.Images.Count) ? m_imageList.Images[m_imageIndex] : null;
			if (view is ToolStripMenuItem)
			{
				((ToolStripMenuItem)view).Checked = m_checked;
				((ToolStripMenuItem)view).ShortcutKeys = (Keys)m_shortcut;
			}
			else if (view is ToolStripButton)
			{
				((ToolStripButton)view).Checked = m_checked;
			}
			if (!(view is ToolStripMenuItem))	// a tool bar button
				view.DisplayStyle = view.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
		}

		/// <summary>Disposes the views in a ToolStrip item list (and their sub menus), so their items forget them.</summary>
		internal static void DisposeViews(ToolStripItemCollection items)
		{
			ToolStripItem[] old = new ToolStripItem[items.Count];
			items.CopyTo(old, 0);
			items.Clear();
			foreach (ToolStripItem item in old)
			{
				if (item is ToolStripDropDownItem)
					DisposeViews(((ToolStripDropDownItem)item).DropDownItems);
				item.Dispose();
			}
		}
	}

	/// <summary>
	/// A sub menu (or a drop-down button on a tool bar). BeforePopup and Popup are raised before it opens.
	/// </summary>
	public class ParentBarItem : BarItem
	{
		private BarItems m_items;
		private IntList m_separatorIndices;
		private List<ToolStripDropDownItem> m_menus = new List<ToolStripDropDownItem>();

		public event CancelEventHandler BeforePopup;
		public event EventHandler Popup;

		public ParentBarItem() : this("")
		{
		}

		public ParentBarItem(string text) : base(text)
		{
			m_items = new BarItems(new MethodInvoker(Rebuild));
			m_separatorIndices = new IntList(new MethodInvoker(Rebuild));
		}

		public BarItems Items
		{
			get { return m_items; }
		}

		public IntList SeparatorIndices
		{
			get { return m_separatorIndices; }
		}

		public ParentBarItemStyle ParentStyle { get; set; }

		internal override ToolStripItem CreateView(bool onToolBar)
		{
			ToolStripDropDownItem view;
			if (!onToolBar)
				view = new ToolStripMenuItem();
			else if (ParentStyle == ParentBarItemStyle.DropDown)
			{
				ToolStripSplitButton split = new ToolStripSplitButton();
				split.ButtonClick += delegate { OnClick(EventArgs.Empty); };
				view = split;
			}
			else
				view = new ToolStripDropDownButton();
			view.DropDown.Opening += new CancelEventHandler(OnOpening);
			m_menus.Add(view);
			view.Disposed += delegate { m_menus.Remove(view); };
			Attach(view);
			FillItems(view.DropDownItems);
			return view;
		}

		internal void OnOpening(object sender, CancelEventArgs e)
		{
			if (BeforePopup != null)
				BeforePopup(this, e);
			if (!e.Cancel && Popup != null)
				Popup(this, EventArgs.Empty);
		}

		/// <summary>Fills a ToolStrip item list with menu items for Items, with separators before SeparatorIndices.</summary>
		internal void FillItems(ToolStripItemCollection items)
		{
			BarItem.DisposeViews(items);
			int index = 0;
			foreach (BarItem item in m_items)
			{
				if (index > 0 && m_separatorIndices.Contains(index))
					items.Add(new ToolStripSeparator());
				items.Add(item.CreateView(false));
				index++;
			}
		}

		private void Rebuild()
		{
			foreach (ToolStripDropDownItem menu in m_menus.ToArray())
				FillItems(menu.DropDownItems);
		}
	}

	/// <summary>The context menu of a docked window; its items may be changed before it shows.</summary>
	public class PopupMenu
	{
		private ParentBarItem m_parentBarItem;

		internal PopupMenu(ParentBarItem parentBarItem)
		{
			m_parentBarItem = parentBarItem;
		}

		public ParentBarItem ParentBarItem
		{
			get { return m_parentBarItem; }
		}
	}

	/// <summary>A menu bar (when it holds only sub menus) or a tool bar.</summary>
	public class Bar
	{
		private BarItems m_items;
		private ToolStrip m_strip;

		public Bar(MainFrameBarManager manager, string barName)
		{
			Manager = manager;
			BarName = barName;
			m_items = new BarItems(new MethodInvoker(Fill));
		}

		public string BarName { get; set; }
		public BarStyle BarStyle { get; set; }
		public MainFrameBarManager Manager { get; set; }

		public BarItems Items
		{
			get { return m_items; }
		}

		internal ToolStrip Strip
		{
			get { return m_strip; }
		}

		internal ToolStrip CreateStrip()
		{
			bool menu = m_items.Count > 0;
			foreach (BarItem item in m_items)
				menu &= item is ParentBarItem;
			m_strip = menu ? new MenuStrip() : new ToolStrip();
			m_strip.Name = BarName;
			m_strip.Text = BarName;
			m_strip.Dock = DockStyle.Top;
			// Tool bars wrap rather than overflow: Mono draws overflowing items over the first ones.
			if (!menu || (BarStyle & BarStyle.MultiLine) != 0)
				m_strip.LayoutStyle = ToolStripLayoutStyle.Flow;
			m_strip.GripStyle = (BarStyle & BarStyle.DrawDragBorder) != 0 ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			Fill();
			return m_strip;
		}

		private void Fill()
		{
			if (m_strip == null)
				return;
			BarItem.DisposeViews(m_strip.Items);
			foreach (BarItem item in m_items)
				m_strip.Items.Add(item.CreateView(!(m_strip is MenuStrip)));
		}
	}

	/// <summary>
	/// Puts the bars on the form at EndInit: the menu bar on top, the tool bars under it. Right-clicking a bar
	/// lists the tool bars to show or hide; SaveBarState/LoadBarState keep which are shown.
	/// </summary>
	public class MainFrameBarManager : Component, ISupportInitialize
	{
		private const string StateKey = "MainFrameBarManager.BarState";
		private List<Bar> m_bars = new List<Bar>();
		private StringCollection m_categories = new StringCollection();
		private BarItems m_items = new BarItems(null);

		public MainFrameBarManager(IContainer container, Form form)
		{
			container.Add(this);
			Form = form;
		}

		/// <summary>Bar positions saved by a designer; accepted, the bars are laid out from Bars.</summary>
		public MemoryStream BarPositionInfo { get; set; }
		public string CurrentBaseFormType { get; set; }
		public Form Form { get; set; }
		public ImageList ImageList { get; set; }
		public ImageList LargeImageList { get; set; }
		public bool ResetCustomization { get; set; }

		public List<Bar> Bars
		{
			get { return m_bars; }
		}

		public StringCollection Categories
		{
			get { return m_categories; }
		}

		/// <summary>Every item the form uses, menus and tool bars together.</summary>
		public BarItems Items
		{
			get { return m_items; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			if (Form == null)
				return;
			ContextMenuStrip barsMenu = new ContextMenuStrip();
			barsMenu.Opening += new CancelEventHandler(BarsMenu_Opening);
			// Added last-first: the control added last is docked first, so the first bar ends on top.
			for (int i = m_bars.Count - 1; i >= 0; i--)
			{
				ToolStrip strip = m_bars[i].CreateStrip();
				strip.ContextMenuStrip = barsMenu;
				Form.Controls.Add(strip);
				if (strip is MenuStrip)
					Form.MainMenuStrip = (MenuStrip)strip;
			}
			HostLayout.KeepFillInFront(Form);
		}

		private void BarsMenu_Opening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip menu = (ContextMenuStrip)sender;
			menu.Items.Clear();
			foreach (Bar bar in m_bars)
			{
				if (bar.Strip is MenuStrip)
					continue;
				ToolStrip strip = bar.Strip;
				ToolStripMenuItem item = new ToolStripMenuItem(bar.BarName);
				item.Checked = strip.Visible;
				item.Click += delegate { strip.Visible = !strip.Visible; };
				menu.Items.Add(item);
			}
			e.Cancel = menu.Items.Count == 0;
		}

		public void SaveBarState(AppStateSerializer serializer)
		{
			Hashtable shown = new Hashtable();
			foreach (Bar bar in m_bars)
				if (bar.Strip != null)
					shown[bar.BarName] = bar.Strip.Visible;
			serializer.SerializeObject(StateKey, shown, true);
		}

		public void LoadBarState(AppStateSerializer serializer)
		{
			Hashtable shown = serializer.DeserializeObject(StateKey) as Hashtable;
			if (shown == null)
				return;
			foreach (Bar bar in m_bars)
				if (bar.Strip != null && shown.ContainsKey(bar.BarName))
					bar.Strip.Visible = (bool)shown[bar.BarName];
		}
	}
}
