// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// layout helpers that place the children of a container control when it lays out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
	public enum AnchorTypes
	{
		Center,
		North
	}

	public enum FillType
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public enum FlowAlignment
	{
		Near,
		Center,
		Far
	}

	public class Insets
	{
		public int Left, Top, Right, Bottom;

		public Insets(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	/// <summary>Where a child goes in a GridBagLayout: its cell(s), share of spare room, anchor and fill.</summary>
	public class GridBagConstraints
	{
		public int GridPosX, GridPosY, CellSpanX, CellSpanY;
		public double WeightX, WeightY;
		public AnchorTypes Anchor;
		public FillType Fill;
		public Insets Insets;
		public int InternalPadX, InternalPadY;
		/// <summary>Kept as given; the callers always pass false and nothing reads it.</summary>
		public bool Flag;

		public GridBagConstraints(int gridPosX, int gridPosY, int cellSpanX, int cellSpanY, double weightX, double weightY,
			AnchorTypes anchor, FillType fill, Insets insets, int internalPadX, int internalPadY, bool flag)
		{
			GridPosX = gridPosX;
			GridPosY = gridPosY;
			CellSpanX = cellSpanX;
			CellSpanY = cellSpanY;
			WeightX = weightX;
			WeightY = weightY;
			Anchor = anchor;
			Fill = fill;
			Insets = insets;
			InternalPadX = internalPadX;
			InternalPadY = internalPadY;
			Flag = flag;
		}

		internal GridBagConstraints Clone()
		{
			return (GridBagConstraints)MemberwiseClone();
		}
	}

	/// <summary>Base of the layout helpers: per-child preferred and minimum sizes, relayout of the container.</summary>
	public abstract class LayoutHelper : Component, ISupportInitialize
	{
		private Control m_container;
		private bool m_initializing;
		protected Dictionary<Control, Size> m_preferred = new Dictionary<Control, Size>();
		protected Dictionary<Control, Size> m_minimum = new Dictionary<Control, Size>();

		protected LayoutHelper(IContainer container)
		{
			container.Add(this);
		}

		public Control ContainerControl
		{
			get { return m_container; }
			set
			{
				if (m_container != null)
					m_container.Layout -= new LayoutEventHandler(Container_Layout);
				m_container = value;
				if (m_container != null)
					m_container.Layout += new LayoutEventHandler(Container_Layout);
				Relayout();
			}
		}

		public void SetPreferredSize(Control control, Size size)
		{
			m_preferred[control] = size;
			Relayout();
		}

		public void SetMinimumSize(Control control, Size size)
		{
			m_minimum[control] = size;
			Relayout();
		}

		protected Size PreferredSize(Control control)
		{
			Size size;
			return m_preferred.TryGetValue(control, out size) ? size : control.Size;
		}

		protected Size MinimumSize(Control control)
		{
			Size size;
			return m_minimum.TryGetValue(control, out size) ? size : Size.Empty;
		}

		public void BeginInit()
		{
			m_initializing = true;
		}

		public void EndInit()
		{
			m_initializing = false;
			Relayout();
		}

		protected void Relayout()
		{
			if (m_container != null && !m_initializing)
				m_container.PerformLayout();
		}

		private void Container_Layout(object sender, LayoutEventArgs e)
		{
			if (!m_initializing)
				LayoutContainer(m_container);
		}

		protected abstract void LayoutContainer(Control container);
	}

	/// <summary>
	/// Places each child with constraints in a grid of rows and columns: a row (column) is as high (wide) as its
	/// largest preferred child, and the room left over is shared by the rows (columns) by their weights.
	/// </summary>
	public class GridBagLayout : LayoutHelper
	{
		private Dictionary<Control, GridBagConstraints> m_constraints = new Dictionary<Control, GridBagConstraints>();

		public GridBagLayout(IContainer container) : base(container)
		{
		}

		public void SetConstraints(Control control, GridBagConstraints constraints)
		{
			m_constraints[control] = constraints.Clone();
			Relayout();
		}

		/// <summary>A copy of the control's constraints (change it and set it back with SetConstraints).</summary>
		public GridBagConstraints GetConstraints(Control control)
		{
			GridBagConstraints constraints;
			if (m_constraints.TryGetValue(control, out constraints))
				return constraints.Clone();
			return new GridBagConstraints(0, 0, 1, 1, 0, 0, AnchorTypes.Center, FillType.None, new Insets(0, 0, 0, 0), 0, 0, false);
		}

		protected override void LayoutContainer(Control container)
		{
			List<Control> children = new List<Control>();
			foreach (Control c in container.Controls)
				if (c.Visible && m_constraints.ContainsKey(c))
					children.Add(c);
			int cols = 0, rows = 0;
			foreach (Control c in children)
			{
				GridBagConstraints g = m_constraints[c];
				cols = Math.Max(cols, g.GridPosX + g.CellSpanX);
				rows = Math.Max(rows, g.GridPosY + g.CellSpanY);
			}
			Rectangle area = container.DisplayRectangle;
			int[] widths = Sizes(children, cols, area.Width, true);
			int[] heights = Sizes(children, rows, area.Height, false);
			foreach (Control c in children)
			{
				GridBagConstraints g = m_constraints[c];
				Rectangle cell = new Rectangle(area.X + Sum(widths, 0, g.GridPosX), area.Y + Sum(heights, 0, g.GridPosY),
					Sum(widths, g.GridPosX, g.CellSpanX), Sum(heights, g.GridPosY, g.CellSpanY));
				cell = new Rectangle(cell.X + g.Insets.Left, cell.Y + g.Insets.Top,
					Math.Max(0, cell.Width - g.Insets.Left - g.Insets.Right), Math.Max(0, cell.Height - g.Insets.Top - g.Insets.Bottom));
				Size preferred = PreferredSize(c) + new Size(g.InternalPadX, g.InternalPadY);
				int width = (g.Fill == FillType.Both || g.Fill == FillType.Horizontal) ? cell.Width : Math.Min(preferred.Width, cell.Width);
				int height = (g.Fill == FillType.Both || g.Fill == FillType.Vertical) ? cell.Height : Math.Min(preferred.Height, cell.Height);
				int y = g.Anchor == AnchorTypes.North ? cell.Y : cell.Y + (cell.Height - height) / 2;
				c.Bounds = new Rectangle(cell.X + (cell.Width - width) / 2, y, width, height);
			}
		}

		/// <summary>Column widths (or row heights): preferred sizes, then the room left shared by weight.</summary>
		private int[] Sizes(List<Control> children, int count, int room, bool across)
		{
			int[] sizes = new int[count];
			int[] minimums = new int[count];
			double[] weights = new double[count];
			foreach (Control c in children)
			{
				GridBagConstraints g = m_constraints[c];
				int first = across ? g.GridPosX : g.GridPosY;
				int span = across ? g.CellSpanX : g.CellSpanY;
				int last = first + span - 1;
				Size preferred = PreferredSize(c);
				int size = across ? preferred.Width + g.InternalPadX + g.Insets.Left + g.Insets.Right
					: preferred.Height + g.InternalPadY + g.Insets.Top + g.Insets.Bottom;
				int minimum = across ? MinimumSize(c).Width : MinimumSize(c).Height;
				sizes[last] = Math.Max(sizes[last], size - Sum(sizes, first, span - 1));
				minimums[last] = Math.Max(minimums[last], minimum);
				weights[last] = Math.Max(weights[last], across ? g.WeightX : g.WeightY);
			}
			double totalWeight = 0;
			foreach (double w in weights)
				totalWeight += w;
			int spare = room - Sum(sizes, 0, count);
			if (totalWeight > 0)
				for (int i = 0; i < count; i++)
					sizes[i] = Math.Max(minimums[i], sizes[i] + (int)(spare * weights[i] / totalWeight));
			return sizes;
		}

		private static int Sum(int[] values, int first, int count)
		{
			int sum = 0;
			for (int i = first; i < first + count; i++)
				sum += values[i];
			return sum;
		}
	}

	/// <summary>
	/// Places the children in rows, in their order, 5 pixels apart, wrapping when a row is full; each row
	/// is aligned by Alignment and its children centred vertically. ReverseRows stacks the rows from the
	/// bottom up; AutoHeight makes the container as high as the rows.
	/// </summary>
	public class FlowLayout : LayoutHelper
	{
		private const int Gap = 5;

		public FlowLayout(IContainer container) : base(container)
		{
		}

		public FlowAlignment Alignment { get; set; }
		public bool AutoHeight { get; set; }
		public bool ReverseRows { get; set; }

		protected override void LayoutContainer(Control container)
		{
			Rectangle area = container.DisplayRectangle;
			List<List<Control>> rows = new List<List<Control>>();
			List<Control> row = null;
			int rowWidth = 0;
			foreach (Control c in container.Controls)
			{
				if (!c.Visible && container.Visible)
					continue;
				int width = PreferredSize(c).Width;
				if (row == null || (row.Count > 0 && rowWidth + Gap + width > area.Width))
				{
					row = new List<Control>();
					rows.Add(row);
					rowWidth = -Gap;
				}
				row.Add(c);
				rowWidth += Gap + width;
			}
			if (ReverseRows)
				rows.Reverse();
			int y = area.Y;
			foreach (List<Control> r in rows)
			{
				int width = -Gap, height = 0;
				foreach (Control c in r)
				{
					width += Gap + PreferredSize(c).Width;
					height = Math.Max(height, PreferredSize(c).Height);
				}
				int x = area.X + (Alignment == FlowAlignment.Far ? area.Width - width : Alignment == FlowAlignment.Center ? (area.Width - width) / 2 : 0);
				foreach (Control c in r)
				{
					Size size = PreferredSize(c);
					c.Bounds = new Rectangle(x, y + (height - size.Height) / 2, size.Width, size.Height);
					x += size.Width + Gap;
				}
				y += height + Gap;
			}
			int needed = y - Gap - area.Y + (container.Height - area.Height);
			if (AutoHeight && rows.Count > 0 && container.Height != needed)
				container.Height = needed;
		}
	}
}
