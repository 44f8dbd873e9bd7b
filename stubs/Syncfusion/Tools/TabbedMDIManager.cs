// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// the MDI children of a form shown as tabbed documents, in one or more tab groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Runtime.Serialization;

namespace Syncfusion.Windows.Forms.Tools
{
	/// <summary>
	/// Every MDI child fills the area of its tab group; a tab strip above the MDI area lists the children
	/// group by group (click: activate, right click: the window's context menu, "x": close the active one).
	/// Groups are stacked (horizontal groups) or side by side (vertical groups).
	/// </summary>
	public class TabbedMDIManager : Component
	{
		private const string StateKey = "TabbedMDIManager.TabGroups";
		private Form m_container;
		private MdiClient m_client;
		private MdiTabStrip m_strip;
		private List<List<Form>> m_groups = new List<List<Form>>();
		private bool m_vertical;

		public bool UseIconsInTabs { get; set; }

		public Form[] MdiChildren
		{
			get { return m_container.MdiChildren; }
		}

		public void AttachToMdiContainer(Form container)
		{
			m_container = container;
			foreach (Control c in container.Controls)
				if (c is MdiClient)
					m_client = (MdiClient)c;
			m_client.ControlAdded += new ControlEventHandler(Client_ControlAdded);
			m_client.ControlRemoved += new ControlEventHandler(Client_ControlRemoved);
			// after the handler that resized the client: a feature docked for a moment before it becomes a tab
			// (FrmMain.AddDockableForm) must not squeeze the tabs, as Mono leaves a squeezed AutoScroll form's controls scrolled
			m_client.Resize += delegate { if (m_client.IsHandleCreated) m_client.BeginInvoke(new MethodInvoker(Arrange)); else Arrange(); };
			container.MdiChildActivate += delegate { Arrange(); };
			m_strip = new MdiTabStrip(this);
			container.Controls.Add(m_strip);
			HostLayout.KeepFillInFront(container);
			foreach (Form child in container.MdiChildren)
				Add(child);
			Arrange();
		}

		private void Client_ControlAdded(object sender, ControlEventArgs e)
		{
			if (e.Control is Form)
			{
				Add((Form)e.Control);
				Arrange();
			}
		}

		private void Client_ControlRemoved(object sender, ControlEventArgs e)
		{
			foreach (List<Form> group in m_groups)
				group.Remove(e.Control as Form);
			Arrange();
		}

		private void Add(Form child)
		{
			child.TextChanged += delegate { Arrange(); };
			child.VisibleChanged += delegate { Arrange(); };
			int index = GroupOf(m_container.ActiveMdiChild);
			if (m_groups.Count == 0)
				m_groups.Add(new List<Form>());
			m_groups[index < 0 ? 0 : index].Add(child);
		}

		private int GroupOf(Form child)
		{
			for (int i = 0; i < m_groups.Count; i++)
				if (m_groups[i].Contains(child))
					return i;
			return -1;
		}

		/// <summary>Sizes every child to its group's area and refills the tab strip.</summary>
		internal void Arrange()
		{
			if (m_client == null)
				return;
			m_groups.RemoveAll(delegate(List<Form> g) { return g.Count == 0; });
			Rectangle area = m_client.ClientRectangle;
			for (int i = 0; i < m_groups.Count; i++)
			{
				Rectangle r = m_vertical
					? new Rectangle(area.Width * i / m_groups.Count, 0, area.Width / m_groups.Count, area.Height)
					: new Rectangle(0, area.Height * i / m_groups.Count, area.Width, area.Height / m_groups.Count);
				foreach (Form child in m_groups[i])
				{
					if (child.WindowState != FormWindowState.Normal)
						child.WindowState = FormWindowState.Normal;
					child.Bounds = r;
				}
			}
			m_strip.Fill(m_groups, m_container.ActiveMdiChild, UseIconsInTabs);
		}

		private bool CanNewGroup(bool vertical)
		{
			int index = GroupOf(m_container.ActiveMdiChild);
			return index >= 0 && m_groups[index].Count > 1 && (m_groups.Count == 1 || m_vertical == vertical);
		}

		private void NewGroup(bool vertical)
		{
			if (!CanNewGroup(vertical))
				return;
			Form active = m_container.ActiveMdiChild;
			int index = GroupOf(active);
			m_vertical = vertical;
			m_groups[index].Remove(active);
			m_groups.Insert(index + 1, new List<Form>(new Form[] { active }));
			Arrange();
			active.Activate();
		}

		private void MoveToGroup(int step)
		{
			Form active = m_container.ActiveMdiChild;
			int index = GroupOf(active);
			if (index < 0 || index + step < 0 || index + step >= m_groups.Count)
				return;
			m_groups[index].Remove(active);
			m_groups[index + step].Add(active);
			Arrange();
			active.Activate();
		}

		public bool CanCreateNewHorizontalGroup()
		{
			return CanNewGroup(false);
		}

		public bool CanCreateNewVerticalGroup()
		{
			return CanNewGroup(true);
		}

		public void CreateNewHorizontalGroup()
		{
			NewGroup(false);
		}

		public void CreateNewVerticalGroup()
		{
			NewGroup(true);
		}

		public bool CanMoveToNextTabGroup()
		{
			int index = GroupOf(m_container.ActiveMdiChild);
			return index >= 0 && index + 1 < m_groups.Count;
		}

		public bool CanMoveToPreviousTabGroup()
		{
			return GroupOf(m_container.ActiveMdiChild) > 0;
		}

		public void MoveToNextTabGroup()
		{
			MoveToGroup(1);
		}

		public void MoveToPreviousTabGroup()
		{
			MoveToGroup(-1);
		}

		/// <summary>Stores the groups as lists of the children's texts, and their orientation.</summary>
		public void SaveTabGroupStates(AppStateSerializer serializer)
		{
			ArrayList groups = new ArrayList();
			foreach (List<Form> group in m_groups)
			{
				ArrayList texts = new ArrayList();
				foreach (Form child in group)
					texts.Add(child.Text);
				groups.Add(texts);
			}
			serializer.SerializeObject(StateKey, new object[] { m_vertical, groups }, true);
		}

		/// <summary>Regroups the children named in the saved groups; the others stay in the first group.</summary>
		public void LoadTabGroupStates(AppStateSerializer serializer)
		{
			object[] state = serializer.DeserializeObject(StateKey) as object[];
			if (state == null)
				return;
			m_vertical = (bool)state[0];
			List<Form> rest = new List<Form>();
			foreach (List<Form> group in m_groups)
				rest.AddRange(group);
			m_groups.Clear();
			m_groups.Add(new List<Form>());
			foreach (ArrayList texts in (ArrayList)state[1])
			{
				List<Form> group = m_groups[m_groups.Count - 1].Count == 0 ? m_groups[m_groups.Count - 1] : new List<Form>();
				foreach (string text in texts)
				{
					Form child = rest.Find(delegate(Form f) { return f.Text == text; });
					if (child != null)
					{
						rest.Remove(child);
						group.Add(child);
					}
				}
				if (group.Count > 0 && !m_groups.Contains(group))
					m_groups.Add(group);
			}
			m_groups[0].AddRange(rest);
			Arrange();
		}
	}

	/// <summary>The tab strip of a TabbedMDIManager.</summary>
	internal class MdiTabStrip : ToolStrip
	{
		private TabbedMDIManager m_manager;

		internal MdiTabStrip(TabbedMDIManager manager)
		{
			m_manager = manager;
			Dock = DockStyle.Top;
			GripStyle = ToolStripGripStyle.Hidden;
			Visible = false;
		}

		internal void Fill(List<List<Form>> groups, Form active, bool useIcons)
		{
			Items.Clear();
			foreach (List<Form> group in groups)
			{
				if (Items.Count > 0)
					Items.Add(new ToolStripSeparator());
				foreach (Form child in group)
				{
					if (!child.Visible)
						continue;
					Form tabChild = child;
					ToolStripButton tab = new ToolStripButton(child.Text);
					tab.Checked = child == active;
					tab.DisplayStyle = useIcons ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
					if (useIcons && child.Icon != null)
						tab.Image = child.Icon.ToBitmap();
					tab.MouseUp += delegate(object sender, MouseEventArgs e)
					{
						if (e.Button == MouseButtons.Left)
							BeginInvoke(new MethodInvoker(tabChild.Activate));	// the tabs are refilled on activation
						else if (e.Button == MouseButtons.Right && tabChild is DockedWindow.MdiHost)
							((DockedWindow.MdiHost)tabChild).ShowContextMenu(this, PointToClient(MousePosition));
					};
					Items.Add(tab);
				}
			}
			if (active != null)
			{
				ToolStripButton close = new ToolStripButton("x");
				close.Alignment = ToolStripItemAlignment.Right;
				close.ToolTipText = "Close";
				close.Click += delegate { active.Close(); };
				Items.Add(close);
			}
			Visible = Items.Count > 0;
		}
	}
}
