// Stand-in for the Syncfusion grid control (written from its callers): the grid control on
// plain System.Windows.Forms - layout, scrolling, painting, mouse and keyboard, the current
// cell with editing, selections, clipboard, events and printing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	public class GridControlBase : Control, ISupportInitialize
	{
		internal struct Line { public int Index, Start, Size; }

		private GridModel m_model;
		private GridCurrentCell m_currentCell;
		private VScrollBar m_vsb = new VScrollBar();
		private HScrollBar m_hsb = new HScrollBar();
		private int m_topRow = 1, m_leftCol = 1;
		private int m_initDepth;
		private bool m_printing;
		private BorderStyle m_borderStyle = BorderStyle.Fixed3D;
		private GridScrollbarMode m_vMode = GridScrollbarMode.Automatic, m_hMode = GridScrollbarMode.Automatic;
		private bool m_vScroll = true, m_hScroll = true;
		private HashSet<Control> m_cellControls = new HashSet<Control>(), m_shownControls = new HashSet<Control>();
		private int m_downRow = -1, m_downCol = -1, m_anchorRow = -1, m_anchorCol = -1;
		private bool m_selecting;
		private bool m_numberedCols, m_numberedRows;

		public GridControlBase()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			TabStop = true;
			m_model = new GridModel();
			m_model.Grid = this;
			m_currentCell = new GridCurrentCell(this);
			CutPaste = new GridModelCutPaste(this);
			ViewLayout = new GridViewLayout(this);
			ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
			DefaultGridBorderStyle = GridBorderStyle.Solid;
			SelectCellsMouseButtonsMask = MouseButtons.Left;
			AllowSelection = GridSelectionFlags.Any;
			m_vsb.Dock = DockStyle.Right;
			m_hsb.Dock = DockStyle.Bottom;
			m_vsb.Visible = m_hsb.Visible = false;
			m_vsb.ValueChanged += delegate { if (m_vsb.Visible && m_vsb.Value != m_topRow) TopRowIndex = m_vsb.Value; };
			m_hsb.ValueChanged += delegate { if (m_hsb.Visible && m_hsb.Value != m_leftCol) LeftColIndex = m_hsb.Value; };
			Controls.Add(m_vsb);
			Controls.Add(m_hsb);
		}

		// ---- data ----

		public GridModel Model { get { return m_model; } }
		public GridCurrentCell CurrentCell { get { return m_currentCell; } }
		public GridStyleInfo this[int row, int col] { get { return m_model[row, col]; } set { m_model[row, col] = value; } }
		public int RowCount { get { return m_model.RowCount; } set { m_model.RowCount = value; } }
		public int ColCount { get { return m_model.ColCount; } set { m_model.ColCount = value; } }
		public GridData Data { get { return m_model.Data; } set { m_model.Data = value; } }
		public GridStyleInfo TableStyle { get { return m_model.TableStyle; } set { m_model.TableStyle = value; } }
		public GridBaseStylesMap BaseStylesMap { get { return m_model.BaseStylesMap; } }
		public GridCellModelCollection CellModels { get { return m_model.CellModels; } }
		public GridModelColStylesIndexer ColStyles { get { return m_model.ColStyles; } }
		public GridModelRowStylesIndexer RowStyles { get { return m_model.RowStyles; } }
		public GridModelCoveredRanges CoveredRanges { get { return m_model.CoveredRanges; } }
		public GridModelSelections Selections { get { return m_model.Selections; } }
		public GridModelRowColOperations Rows { get { return m_model.Rows; } }
		public GridModelRowColOperations Cols { get { return m_model.Cols; } }
		public GridProperties Properties { get { return m_model.Properties; } }
		public GridModelCutPaste CutPaste { get; private set; }
		public GridViewLayout ViewLayout { get; private set; }

		public GridModelRowColSizeIndexer ColWidths
		{
			get { return m_model.ColWidths; }
			set { if (value != null) foreach (KeyValuePair<int, int> kv in value.m_sizes) m_model.ColWidths[kv.Key] = kv.Value; }
		}
		public GridModelRowColSizeIndexer RowHeights
		{
			get { return m_model.RowHeights; }
			set { if (value != null) foreach (KeyValuePair<int, int> kv in value.m_sizes) m_model.RowHeights[kv.Key] = kv.Value; }
		}
		public GridModelHideRowColsIndexer HideCols
		{
			get { return m_model.HideCols; }
			set { if (value != null) foreach (int i in value.m_hidden) m_model.HideCols[i] = true; }
		}
		public GridModelHideRowColsIndexer HideRows
		{
			get { return m_model.HideRows; }
			set { if (value != null) foreach (int i in value.m_hidden) m_model.HideRows[i] = true; }
		}
		public int DefaultColWidth { get { return m_model.ColWidths.m_default; } set { m_model.ColWidths.m_default = value; OnModelChanged(); } }
		public int DefaultRowHeight { get { return m_model.RowHeights.m_default; } set { m_model.RowHeights.m_default = value; OnModelChanged(); } }

		// ---- behaviour settings ----

		public GridCellActivateAction ActivateCurrentCellBehavior { get; set; }
		public GridSelectionFlags AllowSelection { get; set; }
		public MouseButtons SelectCellsMouseButtonsMask { get; set; }
		public GridBorderStyle DefaultGridBorderStyle { get { return m_gridBorder; } set { m_gridBorder = value; Invalidate(); } }
		private GridBorderStyle m_gridBorder;
		/// <summary>
		/// ShowCurrentCellBorderBehavior is only stored in this stub; PaintCell draws the current
		/// cell's frame whenever the grid has focus and no editor shows, whereas Syncfusion uses
		/// this setting to decide when the frame appears.
		/// </summary>
		public GridShowCurrentCellBorder ShowCurrentCellBorderBehavior { get; set; }
		/// <summary>
		/// ResizeRowsBehavior is only stored in this stub, and its mouse handling offers no
		/// dragging of header borders, whereas Syncfusion lets users resize rows by dragging as
		/// this setting allows.
		/// </summary>
		public GridResizeCellsBehavior ResizeRowsBehavior { get; set; }
		public bool IgnoreReadOnly { get; set; }
		/// <summary>
		/// ThemesEnabled is only stored in this stub, which paints with plain system colours,
		/// whereas Syncfusion draws headers and cell buttons with visual styles when it is true.
		/// </summary>
		public bool ThemesEnabled { get; set; }
		public bool ScrollFrozen { get; set; }
		/// <summary>
		/// HorizontalThumbTrack and VerticalThumbTrack are only stored in this stub: a WinForms
		/// scroll bar changes its Value while the thumb is dragged, so the grid scrolls during the
		/// drag whatever these hold, whereas Syncfusion scrolls during the drag only when the
		/// matching flag is true.
		/// </summary>
		public bool HorizontalThumbTrack { get; set; }
		public bool VerticalThumbTrack { get; set; }
		/// <summary>
		/// Both flags start false in this stub, and PaintCell then leaves empty header texts blank;
		/// Syncfusion labels column headers A, B, C unless NumberedColHeaders is true, and
		/// NumberedRowHeaders starts true there, so rows are numbered by default.
		/// </summary>
		public bool NumberedColHeaders { get { return m_numberedCols; } set { m_numberedCols = value; Invalidate(); } }
		public bool NumberedRowHeaders { get { return m_numberedRows; } set { m_numberedRows = value; Invalidate(); } }
		public new bool VScroll { get { return m_vScroll; } set { m_vScroll = value; UpdateScrollBars(); } }
		public new bool HScroll { get { return m_hScroll; } set { m_hScroll = value; UpdateScrollBars(); } }
		public GridScrollbarMode VScrollBehavior { get { return m_vMode; } set { m_vMode = value; UpdateScrollBars(); } }
		public GridScrollbarMode HScrollBehavior { get { return m_hMode; } set { m_hMode = value; UpdateScrollBars(); } }
		public BorderStyle BorderStyle { get { return m_borderStyle; } set { m_borderStyle = value; Invalidate(); } }
		/// <summary>True while a GridPrintDocument draws the grid.</summary>
		public bool PrintingMode { get { return m_printing; } internal set { m_printing = value; } }

		public void BeginInit() { m_initDepth++; }
		public void EndInit() { if (m_initDepth > 0) m_initDepth--; OnModelChanged(); }

		// ---- events ----

		public event GridQueryCellInfoEventHandler QueryCellInfo;
		public event GridRowColSizeEventHandler QueryColWidth;
		public event GridRowColSizeEventHandler QueryRowHeight;
		public event GridCellClickEventHandler CellClick;
		public event GridCellClickEventHandler CellDoubleClick;
		public event GridCellButtonClickedEventHandler CellButtonClicked;
		public event GridCutPasteEventHandler ClipboardPaste;
		public event EventHandler CurrentCellActivated;
		public event EventHandler CurrentCellChanged;
		public event GridCurrentCellDeactivatedEventHandler CurrentCellDeactivated;
		public event GridCurrentCellMovedEventHandler CurrentCellMoved;
		public event GridCurrentCellShowingDropDownEventHandler CurrentCellShowingDropDown;
		public event PopupClosedEventHandler CurrentCellCloseDropDown;
		public event GridCurrentCellValidateStringEventHandler CurrentCellValidateString;

		protected virtual void OnQueryCellInfo(GridQueryCellInfoEventArgs e) { if (QueryCellInfo != null) QueryCellInfo(this, e); }
		internal void RaiseQueryCellInfo(GridQueryCellInfoEventArgs e) { OnQueryCellInfo(e); }

		internal int RaiseQuerySize(bool rows, int index, int size)
		{
			GridRowColSizeEventHandler h = rows ? QueryRowHeight : QueryColWidth;
			if (h == null)
				return size;
			GridRowColSizeEventArgs e = new GridRowColSizeEventArgs(index, size);
			h(this, e);
			return e.Handled ? Math.Max(0, e.Size) : size;
		}

		public void RaiseCurrentCellShowingDropDown(GridCurrentCellShowingDropDownEventArgs e)
		{
			if (CurrentCellShowingDropDown != null) CurrentCellShowingDropDown(this, e);
		}
		internal void RaiseCurrentCellCloseDropDown(PopupClosedEventArgs e) { if (CurrentCellCloseDropDown != null) CurrentCellCloseDropDown(this, e); }
		internal void RaiseCurrentCellChanged() { if (CurrentCellChanged != null) CurrentCellChanged(this, EventArgs.Empty); }
		internal void RaiseCurrentCellValidateString(GridCurrentCellValidateStringEventArgs e) { if (CurrentCellValidateString != null) CurrentCellValidateString(this, e); }
		internal void RaiseCellButtonClicked(int row, int col) { if (CellButtonClicked != null) CellButtonClicked(this, new GridCellButtonClickedEventArgs(row, col)); }
		internal void RaiseCurrentCellMoved() { if (CurrentCellMoved != null) CurrentCellMoved(this, new GridCurrentCellMovedEventArgs()); }
		internal void RaiseCurrentCellActivated() { if (CurrentCellActivated != null) CurrentCellActivated(this, EventArgs.Empty); }
		internal void RaiseCurrentCellDeactivated() { if (CurrentCellDeactivated != null) CurrentCellDeactivated(this, new GridCurrentCellDeactivatedEventArgs()); }
		internal bool RaiseClipboardPaste()
		{
			GridCutPasteEventArgs e = new GridCutPasteEventArgs();
			if (ClipboardPaste != null) ClipboardPaste(this, e);
			return e.Handled;
		}

		protected virtual void OnControlGotFocus() { Invalidate(); }

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			OnControlGotFocus();
		}

		/// <summary>Leaving the grid reports the current cell deactivated, to its renderer too (a one-cell grid has no other cell to move to), then ends its edit, so that a tidied text does not leave the cell editing.</summary>
		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			if (m_currentCell.HasCurrentCell)
			{
				if (m_currentCell.RendererOrNull != null)
					m_currentCell.RendererOrNull.RaiseDeactived(m_currentCell.RowIndex, m_currentCell.ColIndex);
				m_currentCell.EndEdit();
				RaiseCurrentCellDeactivated();
			}
		}

		// ---- model notifications ----

		internal void OnModelChanged()
		{
			if (m_initDepth > 0)
				return;
			UpdateScrollBars();
			Invalidate();
		}

		internal void OnCellStored(int row, int col)
		{
			if (m_initDepth > 0)
				return;
			m_currentCell.OnCellStored(row, col);
			Invalidate();
		}

		// ---- layout ----

		internal Rectangle GridArea
		{
			get
			{
				Rectangle r = ClientRectangle;
				if (m_vsb.Visible) r.Width -= m_vsb.Width;
				if (m_hsb.Visible) r.Height -= m_hsb.Height;
				return r;
			}
		}

		private int Frozen(bool rows)
		{
			return Math.Min((rows ? Rows : Cols).FrozenCount, rows ? RowCount : ColCount);
		}

		internal List<Line> Layout(bool rows, int first, int limit)
		{
			List<Line> list = new List<Line>();
			int count = rows ? RowCount : ColCount, frozen = Frozen(rows), pos = 0;
			for (int i = 0; i <= frozen; i++)
				Add(list, rows, i, ref pos);
			for (int i = Math.Max(first, frozen + 1); i <= count && pos < limit; i++)
				Add(list, rows, i, ref pos);
			return list;
		}

		private void Add(List<Line> list, bool rows, int i, ref int pos)
		{
			int size = m_model.GetSize(rows, i);
			if (size <= 0)
				return;
			list.Add(new Line { Index = i, Start = pos, Size = size });
			pos += size;
		}

		internal List<Line> RowLines { get { return Layout(true, m_topRow, GridArea.Height); } }
		internal List<Line> ColLines { get { return Layout(false, m_leftCol, GridArea.Width); } }

		public int TopRowIndex
		{
			get { return Math.Max(m_topRow, Frozen(true) + 1); }
			set
			{
				int v = Math.Max(Frozen(true) + 1, Math.Min(value, Math.Max(1, RowCount)));
				if (v == m_topRow) return;
				m_topRow = v;
				UpdateScrollBars();
				Invalidate();
			}
		}

		public int LeftColIndex
		{
			get { return Math.Max(m_leftCol, Frozen(false) + 1); }
			set
			{
				int v = Math.Max(Frozen(false) + 1, Math.Min(value, Math.Max(1, ColCount)));
				if (v == m_leftCol) return;
				m_leftCol = v;
				UpdateScrollBars();
				Invalidate();
			}
		}

		/// <summary>How many scrollable rows/cols fit fully below/right of the frozen ones, counted back from the end.</summary>
		private int FitFromEnd(bool rows, int limit)
		{
			int count = rows ? RowCount : ColCount, frozen = Frozen(rows), pos = 0, n = 0;
			for (int i = 0; i <= frozen; i++) pos += m_model.GetSize(rows, i);
			for (int i = count; i > frozen; i--)
			{
				pos += m_model.GetSize(rows, i);
				if (pos > limit) break;
				n++;
			}
			return n;
		}

		private void UpdateScrollBars()
		{
			if (m_initDepth > 0 || m_printing)
				return;
			UpdateBar(true);
			UpdateBar(false);
			UpdateBar(true);
			PlaceCurrentEditor();
		}

		private void UpdateBar(bool rows)
		{
			ScrollBar sb = rows ? (ScrollBar)m_vsb : m_hsb;
			int count = rows ? RowCount : ColCount, frozen = Frozen(rows);
			int limit = rows ? ClientSize.Height - (m_hsb.Visible ? m_hsb.Height : 0) : ClientSize.Width - (m_vsb.Visible ? m_vsb.Width : 0);
			int fit = FitFromEnd(rows, limit), scrollable = count - frozen;
			bool allowed = (rows ? m_vScroll : m_hScroll) && (rows ? m_vMode : m_hMode) != GridScrollbarMode.Disabled;
			bool need = scrollable > Math.Max(fit, 1);	// one row/column that cannot fit gains nothing from a scroll bar
			if (!need)
			{
				if (rows) m_topRow = frozen + 1; else m_leftCol = frozen + 1;
			}
			else if ((rows ? m_topRow : m_leftCol) > count - fit + 1)
			{
				if (rows) m_topRow = count - fit + 1; else m_leftCol = count - fit + 1;
			}
			sb.Visible = allowed && need;
			if (sb.Visible)
			{
				sb.Minimum = frozen + 1;
				sb.Maximum = Math.Max(frozen + 1, count);
				sb.LargeChange = Math.Max(1, fit);
				sb.SmallChange = 1;
				int v = rows ? m_topRow : m_leftCol;
				sb.Value = Math.Max(sb.Minimum, Math.Min(v, sb.Maximum));
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBars();
			Invalidate();
		}

		private static int Find(List<Line> lines, int index)
		{
			for (int i = 0; i < lines.Count; i++)
				if (lines[i].Index == index)
					return i;
			return -1;
		}

		/// <summary>The client rectangle a range covers in the current view (empty when not shown).</summary>
		public Rectangle RangeInfoToRectangle(GridRangeInfo range)
		{
			return RangeRect(range, Layout(true, m_topRow, int.MaxValue), Layout(false, m_leftCol, int.MaxValue));	// the whole range, also past the visible area
		}

		internal Rectangle RangeRect(GridRangeInfo range, List<Line> rows, List<Line> cols)
		{
			if (range == null || range.IsEmpty)
				return Rectangle.Empty;
			GridRangeInfo e = range.ExpandRange(RowCount, ColCount);
			int top = -1, bottom = -1, left = -1, right = -1;
			foreach (Line l in rows)
				if (l.Index >= e.Top && l.Index <= e.Bottom) { if (top < 0) top = l.Start; bottom = l.Start + l.Size; }
			foreach (Line l in cols)
				if (l.Index >= e.Left && l.Index <= e.Right) { if (left < 0) left = l.Start; right = l.Start + l.Size; }
			if (top < 0 || left < 0)
				return Rectangle.Empty;
			return new Rectangle(left, top, right - left, bottom - top);
		}

		/// <summary>The cell under a client point (the top-left cell of a covered range); false outside cells.</summary>
		internal bool PointToCell(Point p, out int row, out int col)
		{
			row = col = -1;
			foreach (Line l in RowLines) if (p.Y >= l.Start && p.Y < l.Start + l.Size) row = l.Index;
			foreach (Line l in ColLines) if (p.X >= l.Start && p.X < l.Start + l.Size) col = l.Index;
			if (row < 0 || col < 0 || !GridArea.Contains(p))
				return false;
			GridRangeInfo cov = CoveredRanges.FindRange(row, col);
			if (!cov.IsEmpty) { row = cov.Top; col = cov.Left; }
			return true;
		}

		public bool IsVisibleCell(int row, int col) { return Find(RowLines, row) >= 0 && Find(ColLines, col) >= 0; }

		public void ScrollCellInView(int row, int col)
		{
			Rectangle area = GridArea;
			if (row > Frozen(true))
			{
				if (row < m_topRow) TopRowIndex = row;
				else
					for (int guard = 0; guard < RowCount && m_topRow < row; guard++)
					{
						List<Line> lines = RowLines;
						int i = Find(lines, row);
						if (i >= 0 && lines[i].Start + lines[i].Size <= area.Height) break;
						m_topRow++;
					}
			}
			if (col > Frozen(false))
			{
				if (col < m_leftCol) LeftColIndex = col;
				else
					for (int guard = 0; guard < ColCount && m_leftCol < col; guard++)
					{
						List<Line> lines = ColLines;
						int i = Find(lines, col);
						if (i >= 0 && lines[i].Start + lines[i].Size <= area.Width) break;
						m_leftCol++;
					}
			}
			UpdateScrollBars();
			Invalidate();
		}

		public void RefreshRange(GridRangeInfo range, bool update) { InvalidateRange(range, GridRangeOptions.None); if (update) Update(); }
		public void InvalidateRange(GridRangeInfo range, GridRangeOptions options)
		{
			Rectangle r = RangeInfoToRectangle(range);
			if (!r.IsEmpty) Invalidate(Rectangle.Inflate(r, 1, 1));
		}

		// ---- painting ----

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			using (SolidBrush b = new SolidBrush(Properties.BackgroundColor))
				g.FillRectangle(b, ClientRectangle);
			m_shownControls.Clear();
			PaintCells(g, RowLines, ColLines, GridArea);
			foreach (Control c in m_cellControls)
				if (!m_shownControls.Contains(c) && c.Visible)
					c.Visible = false;
			PlaceCurrentEditor();
			if (m_borderStyle != BorderStyle.None)
				ControlPaint.DrawBorder3D(g, ClientRectangle, m_borderStyle == BorderStyle.Fixed3D ? Border3DStyle.Sunken : Border3DStyle.Flat);
		}

		internal void PaintCells(Graphics g, List<Line> rows, List<Line> cols, Rectangle clip)
		{
			HashSet<GridRangeInfo> done = new HashSet<GridRangeInfo>();
			Region old = g.Clip;
			g.SetClip(clip, System.Drawing.Drawing2D.CombineMode.Intersect);
			foreach (Line rl in rows)
				foreach (Line cl in cols)
				{
					int r = rl.Index, c = cl.Index;
					Rectangle rect = new Rectangle(cl.Start, rl.Start, cl.Size, rl.Size);
					GridRangeInfo cov = CoveredRanges.FindRange(r, c);
					if (!cov.IsEmpty)
					{
						if (!done.Add(cov))
							continue;
						rect = RangeRect(cov, rows, cols);
						r = cov.Top;
						c = cov.Left;
					}
					rect.Offset(clip.Location);
					PaintCell(g, rect, r, c);
				}
			g.Clip = old;
		}

		private void PaintCell(Graphics g, Rectangle rect, int row, int col)
		{
			GridStyleInfo s = m_model.ComposeStyle(row, col);
			bool header = s.CellType == "Header" || s.CellType == "ColumnHeaderCell";
			if (header && s.Text.Length == 0 && ((row == 0 && col > 0 && m_numberedCols) || (col == 0 && row > 0 && m_numberedRows)))
				s.Text = (row == 0 ? col : row).ToString();
			if (s.Interior != null) s.Interior.Fill(g, rect);
			else g.FillRectangle(SystemBrushes.Window, rect);
			bool current = m_currentCell.HasCurrentCell && m_currentCell.RowIndex == row && m_currentCell.ColIndex == col;
			if (!m_printing && !current && !header && Selections.IsSelected(row, col))
				using (SolidBrush sel = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
					g.FillRectangle(sel, rect);
			m_model.CellModels.Find(s.CellType).GetRenderer(this).Draw(g, rect, row, col, s);
			if (m_gridBorder != GridBorderStyle.None)
				using (Pen p = new Pen(header ? SystemColors.ControlDark : Properties.GridLineColor))
				{
					if (Properties.DisplayVertLines || header) g.DrawLine(p, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
					if (Properties.DisplayHorzLines || header) g.DrawLine(p, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
				}
			DrawBorder(g, s.Borders.Left, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
			DrawBorder(g, s.Borders.Top, rect.Left, rect.Top, rect.Right - 1, rect.Top);
			DrawBorder(g, s.Borders.Right, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
			DrawBorder(g, s.Borders.Bottom, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
			if (current && !m_printing && !m_currentCell.EditorVisible && Focused)
				using (Pen p = new Pen(SystemColors.WindowText, 2))
					g.DrawRectangle(p, rect.Left + 1, rect.Top + 1, rect.Width - 3, rect.Height - 3);
		}

		private static void DrawBorder(Graphics g, GridBorder b, int x1, int y1, int x2, int y2)
		{
			if (b == null || b.Style == GridBorderStyle.None)
				return;
			using (Pen p = b.CreatePen(SystemColors.ControlText))
				g.DrawLine(p, x1, y1, x2, y2);
		}

		/// <summary>Shows a cell's hosted control over the cell (Control cell type).</summary>
		internal void ShowCellControl(Control c, Rectangle r)
		{
			if (c.Parent != this)
				Controls.Add(c);
			m_cellControls.Add(c);
			m_shownControls.Add(c);
			if (c.Bounds != r) c.Bounds = r;
			if (!c.Visible) c.Visible = true;
		}

		internal void PlaceCurrentEditor()
		{
			if (!m_currentCell.HasCurrentCell || m_currentCell.RendererOrNull == null)
				return;
			GridRangeInfo cov = CoveredRanges.FindRange(m_currentCell.RowIndex, m_currentCell.ColIndex);
			Rectangle r = RangeInfoToRectangle(cov.IsEmpty ? GridRangeInfo.Cell(m_currentCell.RowIndex, m_currentCell.ColIndex) : cov);
			m_currentCell.RendererOrNull.PlaceEditor(r);
		}

		// ---- mouse ----

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!Focused && !ContainsFocus)
				Focus();
			int row, col;
			m_downRow = m_downCol = -1;
			if (!PointToCell(e.Location, out row, out col))
				return;
			m_downRow = row;
			m_downCol = col;
			bool select = (SelectCellsMouseButtonsMask & e.Button) != 0 && AllowSelection != GridSelectionFlags.None;
			if (row == 0 || col == 0)
			{
				if (select && e.Button == MouseButtons.Left)
				{
					Selections.Clear();
					if (row == 0 && col > 0 && (AllowSelection & GridSelectionFlags.Column) != 0) Selections.Add(GridRangeInfo.Col(col));
					else if (col == 0 && row > 0 && (AllowSelection & GridSelectionFlags.Row) != 0) Selections.Add(GridRangeInfo.Row(row));
				}
				return;
			}
			if (!this[row, col].Enabled)
				return;
			bool wasCurrent = m_currentCell.HasCurrentCell && m_currentCell.RowIndex == row && m_currentCell.ColIndex == col;
			if (select)
			{
				Selections.Clear();
				m_anchorRow = row; m_anchorCol = col;
				m_selecting = e.Button == MouseButtons.Left;
			}
			if (!m_currentCell.MoveTo(row, col) || e.Button != MouseButtons.Left)
				return;
			GridCellRendererBase rd = m_currentCell.Renderer;
			GridRangeInfo cov = CoveredRanges.FindRange(row, col);
			Rectangle rect = RangeInfoToRectangle(cov.IsEmpty ? GridRangeInfo.Cell(row, col) : cov);
			rd.OnCellClick(rect, e.Location, this[row, col]);
			GridCellActivateAction a = ActivateCurrentCellBehavior;
			if ((a & (GridCellActivateAction.ClickOnCell | GridCellActivateAction.ActivateAndEnterEdit | GridCellActivateAction.ActivateAndStartCellEdit
				| GridCellActivateAction.ActivateCellDifferentColRowOrMode)) != 0
				|| ((a & GridCellActivateAction.ClickOnCurrentCell) != 0 && wasCurrent))
				m_currentCell.ShowEditor((a & GridCellActivateAction.SelectAll) != 0);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int row, col;
			if (!m_selecting || e.Button != MouseButtons.Left || !PointToCell(e.Location, out row, out col) || row == 0 || col == 0)
				return;
			if (row == m_anchorRow && col == m_anchorCol)
				return;
			GridRangeInfo r = GridRangeInfo.Cells(m_anchorRow, m_anchorCol, row, col);
			if (Selections.m_ranges.Count == 1 && Selections.m_ranges[0] == r)
				return;
			Selections.m_ranges.Clear();
			Selections.Add(r);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_selecting = false;
			int row, col;
			if (PointToCell(e.Location, out row, out col) && row == m_downRow && col == m_downCol && CellClick != null)
				CellClick(this, new GridCellClickEventArgs(row, col, e));
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int row, col;
			if (!PointToCell(e.Location, out row, out col))
				return;
			if (CellDoubleClick != null)
				CellDoubleClick(this, new GridCellClickEventArgs(row, col, e));
			if (row > 0 && col > 0 && m_currentCell.RowIndex == row && m_currentCell.ColIndex == col
				&& (ActivateCurrentCellBehavior & GridCellActivateAction.DblClickOnCell) != 0)
				m_currentCell.ShowEditor(false);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			TopRowIndex = TopRowIndex - e.Delta / 120 * 3;
		}

		// ---- keyboard ----

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Enter:
				case Keys.Home: case Keys.End: case Keys.PageUp: case Keys.PageDown: case Keys.Escape:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>A printable key starts editing the current cell; it is no menu's or button's mnemonic.</summary>
		protected override bool IsInputChar(char charCode)
		{
			return !char.IsControl(charCode) || base.IsInputChar(charCode);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled)
				ProcessCellKeyDown(e, false);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (!e.Handled)
				ProcessCellKeyPress(e, false);
		}

		/// <summary>A key for the current cell, from the grid or from the cell's editor.</summary>
		internal void ProcessCellKeyDown(KeyEventArgs e, bool fromEditor)
		{
			GridCurrentCell cc = m_currentCell;
			if (!cc.HasCurrentCell)
			{
				if (!fromEditor && RowCount > 0 && ColCount > 0 && (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right))
					cc.MoveTo(Math.Max(1, TopRowIndex), Math.Max(1, LeftColIndex));
				return;
			}
			GridCellRendererBase rd = cc.Renderer;
			rd.RaiseKeyDown(e);
			if (e.Handled)
				return;
			TextBox tb = fromEditor && rd is GridTextBoxCellRenderer ? ((GridTextBoxCellRenderer)rd).TextBox : null;
			int row = cc.RowIndex, col = cc.ColIndex;
			switch (e.KeyCode)
			{
				case Keys.Up: if (rd.IsDroppedDown) return; cc.MoveVertical(-1); break;
				case Keys.Down:
					if (e.Alt) { rd.ShowDropDown(); break; }
					if (rd.IsDroppedDown) return;
					cc.MoveVertical(1);
					break;
				case Keys.Left:
					if (tb != null && (tb.SelectionStart > 0 || tb.SelectionLength > 0)) return;
					cc.MoveLeft(1);
					break;
				case Keys.Right:
					if (tb != null && (tb.SelectionStart < tb.TextLength || tb.SelectionLength > 0)) return;
					cc.MoveRight(1);
					break;
				case Keys.PageUp: cc.MoveVertical(-Math.Max(1, RowLines.Count - Frozen(true) - 2)); break;
				case Keys.PageDown: cc.MoveVertical(Math.Max(1, RowLines.Count - Frozen(true) - 2)); break;
				case Keys.Home: if (tb != null) return; cc.MoveTo(e.Control ? 1 : row, 1); break;
				case Keys.End: if (tb != null) return; cc.MoveTo(e.Control ? RowCount : row, ColCount); break;
				case Keys.Enter: if (cc.EditorVisible) cc.EndEdit(); else cc.ShowEditor(false); break;
				case Keys.Escape:
					if (rd.IsDroppedDown) rd.CloseDropDown(PopupCloseType.Canceled);
					else if (rd is GridTextBoxCellRenderer) { ((GridTextBoxCellRenderer)rd).CancelEdit(); cc.EndEdit(); }
					break;
				case Keys.F2: cc.ShowEditor(false); break;
				case Keys.F4: rd.ShowDropDown(); break;
				case Keys.Space: if (tb != null) return; rd.OnSpace(); break;
				case Keys.Delete:
					if (tb != null || !GridCellRendererBase.IsEditable(this[row, col]) || !(rd is GridTextBoxCellRenderer) || ((GridTextBoxCellRenderer)rd).DisableTextBox) return;
					rd.ControlText = "";
					break;
				default: return;
			}
			e.Handled = true;
		}

		internal void ProcessCellKeyPress(KeyPressEventArgs e, bool fromEditor)
		{
			GridCurrentCell cc = m_currentCell;
			if (!cc.HasCurrentCell)
				return;
			GridCellRendererBase rd = cc.Renderer;
			if (!fromEditor && !char.IsControl(e.KeyChar))
			{
				if (e.KeyChar == ' ' && !(rd is GridTextBoxCellRenderer))
					return;
				cc.ShowEditor(true);
			}
			rd.m_keyFromGrid = !fromEditor;
			try { rd.RaiseKeyPress(e); }
			finally { rd.m_keyFromGrid = false; }
			if (fromEditor && (e.KeyChar == '\r' || e.KeyChar == '\x1b'))
				e.Handled = true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// GridControl derives straight from GridControlBase in this stub, whereas in Syncfusion it
	/// derives from GridControlBaseImp, so a GridControl here is not a GridControlBaseImp.
	/// </summary>
	public class GridControl : GridControlBase
	{
		public GridControl() { }
	}

	public class GridControlBaseImp : GridControlBase
	{
		public GridControlBaseImp() { }
	}

	/// <summary>The grid's current cell: position, renderer and edit state.</summary>
	public class GridCurrentCell
	{
		private GridControlBase m_grid;
		private GridCellRendererBase m_renderer;
		private int m_row = -1, m_col = -1;
		internal bool m_editing;
		private bool m_busy;

		internal GridCurrentCell(GridControlBase grid) { m_grid = grid; }

		public int RowIndex { get { return m_row; } }
		public int ColIndex { get { return m_col; } }
		public bool HasCurrentCell { get { return m_row >= 0 && m_col >= 0; } }
		/// <summary>True once the cell's value was changed since it became current (or after BeginEdit).</summary>
		public bool IsEditing { get { return HasCurrentCell && m_editing; } }
		public GridRangeInfo RangeInfo { get { return HasCurrentCell ? GridRangeInfo.Cell(m_row, m_col) : GridRangeInfo.Empty; } }

		public GridCellRendererBase Renderer
		{
			get
			{
				if (m_renderer == null)
				{
					GridStyleInfo s = m_grid.Model[Math.Max(m_row, 0), Math.Max(m_col, 0)];
					return s.CellModel.GetRenderer(m_grid);
				}
				return m_renderer;
			}
		}
		internal GridCellRendererBase RendererOrNull { get { return m_renderer; } }
		internal bool EditorVisible { get; private set; }

		public bool MoveTo(int row, int col) { return MoveTo(row, col, GridSetCurrentCellOptions.None); }

		public bool MoveTo(int row, int col, GridSetCurrentCellOptions options)
		{
			if (row < 0 || col < 0 || row > m_grid.RowCount || col > m_grid.ColCount)
				return false;
			if (options == GridSetCurrentCellOptions.SetFocus && !m_grid.ContainsFocus)
				m_grid.Focus();
			if (row == m_row && col == m_col)
				return true;
			Deactivate();
			m_row = row;
			m_col = col;
			m_editing = false;
			m_busy = true;
			try
			{
				m_renderer = m_grid.Model[row, col].CellModel.GetRenderer(m_grid);
				m_renderer.Initialize(row, col);
			}
			finally { m_busy = false; }
			m_grid.ScrollCellInView(row, col);
			m_grid.Invalidate();
			m_grid.RaiseCurrentCellMoved();
			m_grid.RaiseCurrentCellActivated();
			return true;
		}

		private void Deactivate()
		{
			if (!HasCurrentCell)
				return;
			int row = m_row, col = m_col;
			m_busy = true;
			try
			{
				EditorVisible = false;
				if (m_renderer != null)
					m_renderer.Deactivate(row, col);
			}
			finally { m_busy = false; }
			m_renderer = null;
			m_editing = false;
			m_grid.RaiseCurrentCellDeactivated();
		}

		/// <summary>Reloads the renderer when code changes the current cell while it is not being edited.</summary>
		internal void OnCellStored(int row, int col)
		{
			if (m_busy || m_editing || row != m_row || col != m_col || m_renderer == null || m_renderer.IsDroppedDown)
				return;
			m_busy = true;
			try
			{
				GridCellRendererBase r = m_grid.Model[row, col].CellModel.GetRenderer(m_grid);
				if (r != m_renderer)
				{
					m_renderer.Deactivate(row, col);
					m_renderer = r;
					EditorVisible = false;
				}
				m_renderer.Initialize(row, col);
			}
			finally { m_busy = false; }
		}

		internal void ShowEditor(bool selectAll)
		{
			if (!HasCurrentCell || m_renderer == null || EditorVisible)
				return;
			EditorVisible = m_renderer.ShowEditor(selectAll);
			m_grid.Invalidate();
		}

		/// <summary>
		/// The focus argument is ignored in this stub, whereas in Syncfusion true gives the cell's
		/// editor the keyboard focus.
		/// </summary>
		public void BeginEdit(bool focus)
		{
			ShowEditor(false);
			if (EditorVisible)
				m_editing = true;
		}

		/// <summary>Ends editing: the editor goes away, the value stays in the cell.</summary>
		public void EndEdit()
		{
			if (m_renderer != null)
			{
				m_busy = true;
				try { m_renderer.HideEditor(); }
				finally { m_busy = false; }
			}
			EditorVisible = false;
			m_editing = false;
			m_grid.Invalidate();
		}

		public void CloseDropDown(PopupCloseType type)
		{
			if (m_renderer != null)
				m_renderer.CloseDropDown(type);
		}

		public void MoveLeft() { MoveLeft(1); }
		public void MoveRight() { MoveRight(1); }
		public void MoveUp() { MoveVertical(-1); }
		public void MoveDown() { MoveVertical(1); }
		public void MoveLeft(int n) { Step(0, -1, n); }
		public void MoveRight(int n) { Step(0, 1, n); }
		internal void MoveVertical(int n) { Step(Math.Sign(n), 0, Math.Abs(n)); }

		/// <summary>Moves n visible cells in a direction, skipping hidden rows/cols and covered parts.</summary>
		private void Step(int dr, int dc, int n)
		{
			if (!HasCurrentCell)
				return;
			int row = m_row, col = m_col;
			GridRangeInfo cov = m_grid.CoveredRanges.FindRange(row, col);
			for (int k = 0; k < n; k++)
			{
				int r = row, c = col;
				do
				{
					if (!cov.IsEmpty && k == 0)
					{
						if (dr > 0) r = cov.Bottom; if (dc > 0) c = cov.Right;
						cov = GridRangeInfo.Empty;
					}
					r += dr; c += dc;
				}
				while (r >= 1 && c >= 1 && r <= m_grid.RowCount && c <= m_grid.ColCount
					&& (m_grid.HideRows[r] || m_grid.HideCols[c] || m_grid.Model.GetSize(true, r) == 0 || m_grid.Model.GetSize(false, c) == 0));
				if (r < 1 || c < 1 || r > m_grid.RowCount || c > m_grid.ColCount)
					break;
				GridRangeInfo target = m_grid.CoveredRanges.FindRange(r, c);
				row = target.IsEmpty ? r : target.Top;
				col = target.IsEmpty ? c : target.Left;
			}
			MoveTo(row, col);
		}
	}

	public class GridViewLayout
	{
		private GridControlBase m_grid;
		internal GridViewLayout(GridControlBase grid) { m_grid = grid; }
		/// <summary>The last row shown (even partly) in the view.</summary>
		public int LastVisibleRow
		{
			get
			{
				List<GridControlBase.Line> rows = m_grid.RowLines;
				return rows.Count == 0 ? 0 : rows[rows.Count - 1].Index;
			}
		}
	}

	public class GridModelCutPaste
	{
		private GridControlBase m_grid;
		internal GridModelCutPaste(GridControlBase grid) { m_grid = grid; ClipboardFlags = GridClipboardFlags.DefaultCopy; }

		/// <summary>
		/// ClipboardFlags is only stored in this stub, whose Copy and Paste move tab-separated text
		/// alone, whereas in Syncfusion these flags choose what a copy or paste carries, such as
		/// cell styles as well as text.
		/// </summary>
		public GridClipboardFlags ClipboardFlags { get; set; }

		/// <summary>Copies the selected cells as tab separated text, or the current cell through its renderer.</summary>
		public void Copy()
		{
			List<GridRangeInfo> sel = m_grid.Selections.m_ranges;
			GridCurrentCell cc = m_grid.CurrentCell;
			if (sel.Count == 0)
			{
				if (cc.HasCurrentCell && !cc.Renderer.Copy())
				{
					string t = m_grid[cc.RowIndex, cc.ColIndex].Text;
					if (t.Length > 0) Clipboard.SetDataObject(t, true);
				}
				return;
			}
			int top = int.MaxValue, left = int.MaxValue, bottom = -1, right = -1;
			foreach (GridRangeInfo r in sel)
			{
				GridRangeInfo e = r.ExpandRange(m_grid.RowCount, m_grid.ColCount);
				top = Math.Min(top, Math.Max(1, e.Top)); left = Math.Min(left, Math.Max(1, e.Left));
				bottom = Math.Max(bottom, Math.Min(e.Bottom, m_grid.RowCount)); right = Math.Max(right, Math.Min(e.Right, m_grid.ColCount));
			}
			StringBuilder sb = new StringBuilder();
			for (int r = top; r <= bottom; r++)
			{
				if (m_grid.HideRows[r] || !m_grid.Selections.IsSelectedRow(r, left, right))
					continue;
				bool first = true;
				for (int c = left; c <= right; c++)
				{
					if (m_grid.HideCols[c])
						continue;
					if (!first) sb.Append('\t');
					first = false;
					if (m_grid.Selections.IsSelected(r, c))
						sb.Append(m_grid[r, c].Text);
				}
				sb.Append("\r\n");
			}
			if (sb.Length > 0)
				Clipboard.SetDataObject(sb.ToString(), true);
		}

		/// <summary>Pastes clipboard text: ClipboardPaste handlers first, then the current cell's renderer, then cell by cell.</summary>
		public void Paste()
		{
			if (m_grid.RaiseClipboardPaste())
				return;
			GridCurrentCell cc = m_grid.CurrentCell;
			if (!cc.HasCurrentCell)
				return;
			string text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
			if (text == null)
				return;
			if (text.IndexOf('\t') < 0 && text.TrimEnd('\r', '\n').IndexOf('\n') < 0)
			{
				cc.Renderer.Paste();
				return;
			}
			string[] lines = text.TrimEnd('\r', '\n').Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string[] cells = lines[i].TrimEnd('\r').Split('\t');
				for (int j = 0; j < cells.Length; j++)
				{
					int r = cc.RowIndex + i, c = cc.ColIndex + j;
					if (r > m_grid.RowCount || c > m_grid.ColCount) continue;
					GridStyleInfo s = m_grid[r, c];
					if (GridCellRendererBase.IsEditable(s) && s.CellType != "Static" && s.CellType != "Header")
						s.Text = cells[j];
				}
			}
		}
	}

	/// <summary>Prints the grid page by page, scaled to the page width.</summary>
	public class GridPrintDocument : PrintDocument
	{
		private GridControlBase m_grid;
		private int m_nextRow;

		public GridPrintDocument(GridControlBase grid, bool printPreview) { m_grid = grid; }

		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			m_nextRow = 0;
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			m_grid.PrintingMode = true;
			try
			{
				List<GridControlBase.Line> cols = m_grid.Layout(false, 1, int.MaxValue);
				int width = cols.Count == 0 ? 1 : cols[cols.Count - 1].Start + cols[cols.Count - 1].Size;
				Rectangle page = e.MarginBounds;
				float scale = Math.Min(1f, page.Width / (float)Math.Max(1, width));
				int pageHeight = (int)(page.Height / scale);
				List<GridControlBase.Line> all = m_grid.Layout(true, 1, int.MaxValue);
				List<GridControlBase.Line> rows = new List<GridControlBase.Line>();
				int pos = 0, last = m_nextRow;
				foreach (GridControlBase.Line l in all)
				{
					// Headers (row 0 and frozen rows) repeat on every page; others continue from m_nextRow.
					bool fixedRow = l.Index <= Math.Min(m_grid.Rows.FrozenCount, m_grid.RowCount);
					if (!fixedRow && l.Index < m_nextRow)
						continue;
					if (pos + l.Size > pageHeight && rows.Count > 0 && !fixedRow)
						break;
					rows.Add(new GridControlBase.Line { Index = l.Index, Start = pos, Size = l.Size });
					pos += l.Size;
					last = l.Index;
				}
				// painted as on screen, then put on the page: Mono's printer graphics draw text at the printer's resolution
				using (Bitmap bmp = new Bitmap(Math.Max(1, width), Math.Max(1, pos)))
				{
					using (Graphics bg = Graphics.FromImage(bmp))
					{
						bg.Clear(Color.White);
						m_grid.PaintCells(bg, rows, cols, new Rectangle(0, 0, width, pos));
					}
					e.Graphics.DrawImage(bmp, page.Left, page.Top, width * scale, pos * scale);
				}
				m_nextRow = Math.Max(last + 1, m_nextRow + 1);
				e.HasMorePages = m_nextRow <= m_grid.RowCount;
			}
			finally { m_grid.PrintingMode = false; }
		}
	}

	// ---- event arguments ----

	public class GridQueryCellInfoEventArgs : EventArgs
	{
		public GridQueryCellInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style) { RowIndex = rowIndex; ColIndex = colIndex; Style = style; }
		public int RowIndex { get; private set; }
		public int ColIndex { get; private set; }
		public GridStyleInfo Style { get; private set; }
		public bool Handled { get; set; }
	}
	public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);

	public class GridRowColSizeEventArgs : EventArgs
	{
		public GridRowColSizeEventArgs(int index, int size) { Index = index; Size = size; }
		public int Index { get; private set; }
		public int Size { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void GridRowColSizeEventHandler(object sender, GridRowColSizeEventArgs e);

	public class GridCellClickEventArgs : EventArgs
	{
		public GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs e) { RowIndex = rowIndex; ColIndex = colIndex; MouseEventArgs = e; }
		public int RowIndex { get; private set; }
		public int ColIndex { get; private set; }
		public MouseEventArgs MouseEventArgs { get; private set; }
	}
	public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);

	public class GridCellButtonClickedEventArgs : EventArgs
	{
		public GridCellButtonClickedEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
		public int RowIndex { get; private set; }
		public int ColIndex { get; private set; }
	}
	public delegate void GridCellButtonClickedEventHandler(object sender, GridCellButtonClickedEventArgs e);

	public class GridCurrentCellDeactivatedEventArgs : EventArgs { }
	public delegate void GridCurrentCellDeactivatedEventHandler(object sender, GridCurrentCellDeactivatedEventArgs e);

	public class GridCurrentCellMovedEventArgs : EventArgs { }
	public delegate void GridCurrentCellMovedEventHandler(object sender, GridCurrentCellMovedEventArgs e);

	public class GridCurrentCellShowingDropDownEventArgs : CancelEventArgs
	{
		public GridCurrentCellShowingDropDownEventArgs(Size size) { Size = size; }
		public Size Size { get; set; }
	}
	public delegate void GridCurrentCellShowingDropDownEventHandler(object sender, GridCurrentCellShowingDropDownEventArgs e);

	public class GridCurrentCellValidateStringEventArgs : CancelEventArgs
	{
		public GridCurrentCellValidateStringEventArgs(string text) { Text = text; }
		public string Text { get; private set; }
	}
	public delegate void GridCurrentCellValidateStringEventHandler(object sender, GridCurrentCellValidateStringEventArgs e);

	public class GridCutPasteEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}
	public delegate void GridCutPasteEventHandler(object sender, GridCutPasteEventArgs e);
}
