// Stand-in for the Syncfusion grid control (written from its callers): the brush description
// a grid style uses for a cell interior (solid colour or two-colour gradient).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Syncfusion.Drawing
{
	public enum GradientStyle { None, Vertical, Horizontal }

	public class BrushInfoColorArrayList : List<Color>
	{
		public BrushInfoColorArrayList(Color[] colors) : base(colors) { }
	}

	public class BrushInfo
	{
		private GradientStyle m_style;
		private Color[] m_colors;

		public BrushInfo(Color c) { m_style = GradientStyle.None; m_colors = new Color[] { c }; }

		public BrushInfo(GradientStyle s, BrushInfoColorArrayList colors)
		{
			m_style = s;
			m_colors = colors.Count > 0 ? colors.ToArray() : new Color[] { Color.Empty };
		}

		/// <summary>The first colour; the whole colour of a solid brush.</summary>
		public Color BackColor { get { return m_colors[0]; } }

		internal void Fill(Graphics g, Rectangle r)
		{
			if (r.Width <= 0 || r.Height <= 0 || BackColor.IsEmpty)
				return;
			if (m_style == GradientStyle.None || m_colors.Length < 2)
			{
				using (SolidBrush b = new SolidBrush(BackColor))
					g.FillRectangle(b, r);
				return;
			}
			LinearGradientMode mode = m_style == GradientStyle.Vertical ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal;
			using (LinearGradientBrush b = new LinearGradientBrush(r, m_colors[0], m_colors[m_colors.Length - 1], mode))
				g.FillRectangle(b, r);
		}
	}
}
