// Stand-in for the Syncfusion grid control (written from its callers): the grid's data model
// (cell store, sizes, hidden rows/cols, styles, covered ranges, selections, cell models) and
// the range type.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	/// <summary>A cell range: a block of cells, whole rows, whole columns or empty.</summary>
	public class GridRangeInfo
	{
		private enum Kind { Empty, Cells, Rows, Cols, Table }
		private Kind m_kind;
		private int m_top, m_left, m_bottom, m_right;

		public GridRangeInfo() { m_kind = Kind.Empty; }
		private GridRangeInfo(Kind k, int t, int l, int b, int r)
		{
			m_kind = k;
			m_top = Math.Min(t, b); m_bottom = Math.Max(t, b);
			m_left = Math.Min(l, r); m_right = Math.Max(l, r);
		}

		public static GridRangeInfo Empty { get { return new GridRangeInfo(); } }
		public static GridRangeInfo Cell(int r, int c) { return new GridRangeInfo(Kind.Cells, r, c, r, c); }
		public static GridRangeInfo Cells(int r1, int c1, int r2, int c2) { return new GridRangeInfo(Kind.Cells, r1, c1, r2, c2); }
		public static GridRangeInfo Row(int r) { return new GridRangeInfo(Kind.Rows, r, 0, r, 0); }
		public static GridRangeInfo Rows(int r1, int r2) { return new GridRangeInfo(Kind.Rows, r1, 0, r2, 0); }
		public static GridRangeInfo Col(int c) { return new GridRangeInfo(Kind.Cols, 0, c, 0, c); }
		public static GridRangeInfo Cols(int c1, int c2) { return new GridRangeInfo(Kind.Cols, 0, c1, 0, c2); }
		public static GridRangeInfo Table() { return new GridRangeInfo(Kind.Table, 0, 0, 0, 0); }

		public bool IsEmpty { get { return m_kind == Kind.Empty; } }
		public bool IsRows { get { return m_kind == Kind.Rows; } }
		public bool IsCols { get { return m_kind == Kind.Cols; } }
		public int Top { get { return m_top; } }
		public int Left { get { return m_left; } }
		public int Bottom { get { return m_bottom; } }
		public int Right { get { return m_right; } }
		public int Height { get { return m_bottom - m_top + 1; } }
		public int Width { get { return m_right - m_left + 1; } }

		public void GetFirstCell(out int row, out int col) { row = m_top; col = m_left; }

		/// <summary>The range as a block of cells inside a grid of the given size.</summary>
		internal GridRangeInfo ExpandRange(int rowCount, int colCount)
		{
			switch (m_kind)
			{
				case Kind.Rows: return Cells(m_top, 0, m_bottom, colCount);
				case Kind.Cols: return Cells(0, m_left, rowCount, m_right);
				case Kind.Table: return Cells(0, 0, rowCount, colCount);
				default: return this;
			}
		}

		public bool Contains(int row, int col)
		{
			switch (m_kind)
			{
				case Kind.Empty: return false;
				case Kind.Rows: return row >= m_top && row <= m_bottom;
				case Kind.Cols: return col >= m_left && col <= m_right;
				case Kind.Table: return true;
				default: return row >= m_top && row <= m_bottom && col >= m_left && col <= m_right;
			}
		}

		public override bool Equals(object obj)
		{
			GridRangeInfo o = obj as GridRangeInfo;
			if ((object)o == null) return false;
			if (m_kind == Kind.Empty || o.m_kind == Kind.Empty) return m_kind == o.m_kind;
			return m_kind == o.m_kind && m_top == o.m_top && m_left == o.m_left && m_bottom == o.m_bottom && m_right == o.m_right;
		}
		public override int GetHashCode() { return ((int)m_kind * 31 + m_top) * 31 + m_left + (m_bottom << 16) + (m_right << 8); }
		public static bool operator ==(GridRangeInfo a, GridRangeInfo b) { return (object)a == null ? (object)b == null : a.Equals(b); }
		public static bool operator !=(GridRangeInfo a, GridRangeInfo b) { return !(a == b); }
		public override string ToString() { return m_kind + "(" + m_top + "," + m_left + "," + m_bottom + "," + m_right + ")"; }
	}

	public class GridRangeInfoList : List<GridRangeInfo> { }

	/// <summary>The stored cells of a grid: row/column counts and a style per set cell.</summary>
	[Serializable]
	public partial class GridData
	{
		internal int m_rowCount, m_colCount;
		/// <summary>
		/// The stored cells are NonSerialized, so a GridData that is deserialized comes back with a
		/// null m_cells and no cell contents. The Data setter replaces the null with an empty
		/// store. Syncfusion's GridData keeps its cells when serialized.
		/// </summary>
		[NonSerialized] internal Dictionary<long, GridStyleInfo> m_cells = new Dictionary<long, GridStyleInfo>();
		[NonSerialized] internal GridModel m_model;

		internal static long Key(int r, int c) { return ((long)r << 32) | (uint)c; }

		internal GridStyleInfo Find(int r, int c)
		{
			GridStyleInfo s;
			return m_cells.TryGetValue(Key(r, c), out s) ? s : null;
		}

		internal GridStyleInfo Obtain(int r, int c)
		{
			GridStyleInfo s = Find(r, c);
			if (s == null)
				m_cells[Key(r, c)] = s = new GridStyleInfo();
			return s;
		}

		/// <summary>Reorders the data rows (1..RowCount) by the text of one column.</summary>
		public void SortByColumn(int col, ListSortDirection dir)
		{
			List<int> rows = new List<int>();
			for (int r = 1; r <= m_rowCount; r++)
				rows.Add(r);
			Func<int, string> text = r => { GridStyleInfo s = Find(r, col); return s == null ? "" : s.Text; };
			// Stable: equal keys keep their order.
			rows.Sort((a, b) =>
			{
				int c = string.Compare(text(a), text(b), StringComparison.OrdinalIgnoreCase);
				if (dir == ListSortDirection.Descending) c = -c;
				return c != 0 ? c : a.CompareTo(b);
			});
			Dictionary<long, GridStyleInfo> moved = new Dictionary<long, GridStyleInfo>();
			foreach (KeyValuePair<long, GridStyleInfo> kv in m_cells)
			{
				int r = (int)(kv.Key >> 32);
				if (r < 1 || r > m_rowCount)
					moved[kv.Key] = kv.Value;
			}
			for (int i = 0; i < rows.Count; i++)
				for (int c = 0; c <= m_colCount; c++)
				{
					GridStyleInfo s = Find(rows[i], c);
					if (s != null)
						moved[Key(i + 1, c)] = s;
				}
			m_cells = moved;
			if (m_model != null)
				m_model.Changed();
		}
	}

	public partial class GridModelHideRowColsIndexer
	{
		internal HashSet<int> m_hidden = new HashSet<int>();
		internal GridModel m_model;
		public bool this[int index]
		{
			get { return m_hidden.Contains(index); }
			set { if (value) m_hidden.Add(index); else m_hidden.Remove(index); if (m_model != null) m_model.Changed(); }
		}
	}

	public partial class GridModelRowColSizeIndexer
	{
		internal Dictionary<int, int> m_sizes = new Dictionary<int, int>();
		internal GridModel m_model;
		internal bool m_rows;
		internal int m_default;

		public int this[int index]
		{
			get { int v; return m_sizes.TryGetValue(index, out v) ? v : m_default; }
			set { m_sizes[index] = Math.Max(0, value); if (m_model != null) m_model.Changed(); }
		}

		/// <summary>Sum of the sizes from a to b inclusive, hidden ones left out.</summary>
		public int GetTotal(int a, int b)
		{
			int t = 0;
			for (int i = a; i <= b; i++)
				t += m_model == null ? this[i] : m_model.GetSize(m_rows, i);
			return t;
		}

		public void ResizeToFit(GridRangeInfo range) { ResizeToFit(range, GridResizeToFitOptions.None); }

		/// <summary>Sets each row/column of the range to the size its cell texts need.</summary>
		public void ResizeToFit(GridRangeInfo range, GridResizeToFitOptions options)
		{
			if (m_model == null || range == null || range.IsEmpty)
				return;
			GridRangeInfo cells = range.ExpandRange(m_model.RowCount, m_model.ColCount);
			bool headers = (options & (GridResizeToFitOptions.IncludeHeaders | GridResizeToFitOptions.ResizeColumnHeaders)) != 0;
			int first = m_rows ? cells.Top : cells.Left, last = m_rows ? cells.Bottom : cells.Right;
			Dictionary<int, int> need = new Dictionary<int, int>();
			for (int r = Math.Max(0, cells.Top); r <= Math.Min(cells.Bottom, m_model.RowCount); r++)
				for (int c = Math.Max(0, cells.Left); c <= Math.Min(cells.Right, m_model.ColCount); c++)
				{
					if (!headers && (m_rows ? c == 0 : r == 0) && !(m_rows ? r == 0 : c == 0))
						continue;
					if ((options & GridResizeToFitOptions.ResizeCoveredCells) == 0)
					{
						GridRangeInfo cov = m_model.CoveredRanges.FindRange(r, c);
						if (!cov.IsEmpty && (m_rows ? cov.Height : cov.Width) > 1)
							continue;
					}
					GridStyleInfo s = m_model[r, c];
					bool checkBox = s.CellModel is GridCheckBoxCellModel;
					string text = checkBox ? s.Description : s.Text;
					Size sz = TextRenderer.MeasureText(text.Length == 0 ? " " : text, s.GetFont(m_model.DefaultFont));
					int v = m_rows ? sz.Height + 6 : sz.Width + 8 + (s.CellType == "ComboBox" || checkBox ? 18 : 0);
					int idx = m_rows ? r : c, cur;
					if (!need.TryGetValue(idx, out cur) || v > cur)
						need[idx] = v;
				}
			for (int i = first; i <= last; i++)
			{
				int v;
				if (!need.TryGetValue(i, out v))
					continue;
				if ((options & GridResizeToFitOptions.NoShrinkSize) != 0 && v < this[i])
					continue;
				m_sizes[i] = v;
			}
			m_model.Changed();
		}
	}

	public class GridModelColStylesIndexer
	{
		internal Dictionary<int, GridStyleInfo> m_styles = new Dictionary<int, GridStyleInfo>();
		internal GridModel m_model;
		internal GridStyleInfo Find(int i) { GridStyleInfo s; return m_styles.TryGetValue(i, out s) ? s : null; }
		public GridStyleInfo this[int index]
		{
			get
			{
				GridStyleInfo s = Find(index);
				if (s == null)
				{
					m_styles[index] = s = new GridStyleInfo();
					s.m_model = m_model;
					s.m_writeThrough = (k, v) => m_model.Changed();
				}
				return s;
			}
		}
	}

	public class GridModelRowStylesIndexer : GridModelColStylesIndexer { }

	public class GridBaseStylesMap
	{
		internal Dictionary<string, GridBaseStyle> m_map = new Dictionary<string, GridBaseStyle>(StringComparer.OrdinalIgnoreCase);
		internal GridModel m_model;
		public void AddRange(GridBaseStyle[] styles)
		{
			foreach (GridBaseStyle b in styles)
				Add(b);
		}
		internal void Add(GridBaseStyle b)
		{
			b.StyleInfo.m_writeThrough = (k, v) => m_model.Changed();
			m_map[b.Name ?? ""] = b;
			m_model.Changed();
		}
		internal GridStyleInfo Find(string name)
		{
			GridBaseStyle b;
			return name != null && m_map.TryGetValue(name, out b) ? b.StyleInfo : null;
		}
	}

	public class GridModelCoveredRanges
	{
		private List<GridRangeInfo> m_list = new List<GridRangeInfo>();
		private Dictionary<long, GridRangeInfo> m_byCell = new Dictionary<long, GridRangeInfo>();
		internal GridModel m_model;

		public void Add(GridRangeInfo r)
		{
			if (r == null || r.IsEmpty || m_list.Contains(r))
				return;
			// a cell lies in one covered range at most: a range over a covered cell is refused
			for (int i = r.Top; i <= r.Bottom; i++)
				for (int j = r.Left; j <= r.Right; j++)
					if (m_byCell.ContainsKey(GridData.Key(i, j)))
						return;
			m_list.Add(r);
			for (int i = r.Top; i <= r.Bottom; i++)
				for (int j = r.Left; j <= r.Right; j++)
					m_byCell[GridData.Key(i, j)] = r;
			m_model.Changed();
		}
		public void AddRange(GridRangeInfo[] ranges) { foreach (GridRangeInfo r in ranges) Add(r); }
		public void Remove(GridRangeInfo r)
		{
			if (!m_list.Remove(r))
				return;
			for (int i = r.Top; i <= r.Bottom; i++)
				for (int j = r.Left; j <= r.Right; j++)
					m_byCell.Remove(GridData.Key(i, j));
			m_model.Changed();
		}
		public void SetCoveredRange(GridRangeInfo r, bool set) { if (set) Add(r); else Remove(r); }
		public void Clear() { m_list.Clear(); m_byCell.Clear(); m_model.Changed(); }
		/// <summary>The covered range holding the cell, or GridRangeInfo.Empty.</summary>
		public GridRangeInfo FindRange(int row, int col)
		{
			GridRangeInfo r;
			return m_byCell.TryGetValue(GridData.Key(row, col), out r) ? r : GridRangeInfo.Empty;
		}
		internal List<GridRangeInfo> Ranges { get { return m_list; } }
	}

	public class GridModelSelections
	{
		internal List<GridRangeInfo> m_ranges = new List<GridRangeInfo>();
		internal GridModel m_model;
		public void Add(GridRangeInfo r) { m_ranges.Add(r); m_model.Changed(); }
		public void Clear() { if (m_ranges.Count == 0) return; m_ranges.Clear(); m_model.Changed(); }
		public void SelectRange(GridRangeInfo r, bool select)
		{
			if (select) { if (!m_ranges.Contains(r)) m_ranges.Add(r); }
			else m_ranges.Remove(r);
			m_model.Changed();
		}
		internal bool IsSelected(int row, int col)
		{
			foreach (GridRangeInfo r in m_ranges)
				if (r.Contains(row, col))
					return true;
			return false;
		}
		internal bool IsSelectedRow(int row, int left, int right)
		{
			for (int c = left; c <= right; c++)
				if (IsSelected(row, c))
					return true;
			return false;
		}
		/// <summary>The selected rows as row ranges, top to bottom.</summary>
		public GridRangeInfoList GetSelectedRows(bool wholeRowsOnly, bool includeCurrentCell)
		{
			SortedSet<int> rows = new SortedSet<int>();
			foreach (GridRangeInfo r in m_ranges)
			{
				if (wholeRowsOnly && !r.IsRows)
					continue;
				GridRangeInfo e = r.ExpandRange(m_model.RowCount, m_model.ColCount);
				for (int i = Math.Max(1, e.Top); i <= Math.Min(e.Bottom, m_model.RowCount); i++)
					rows.Add(i);
			}
			GridCurrentCell cc = m_model.Grid == null ? null : m_model.Grid.CurrentCell;
			if (includeCurrentCell && rows.Count == 0 && cc != null && cc.HasCurrentCell)
				rows.Add(cc.RowIndex);
			GridRangeInfoList list = new GridRangeInfoList();
			foreach (int i in rows)
			{
				if (list.Count > 0 && list[list.Count - 1].Bottom == i - 1)
					list[list.Count - 1] = GridRangeInfo.Rows(list[list.Count - 1].Top, i);
				else
					list.Add(GridRangeInfo.Row(i));
			}
			return list;
		}
	}

	public class GridModelRowColOperations
	{
		internal GridModel m_model;
		internal bool m_rows;
		internal int m_frozen;
		internal GridModelRowColOperations(GridModel m, bool rows) { m_model = m; m_rows = rows; }

		public int FrozenCount { get { return m_frozen; } set { m_frozen = Math.Max(0, value); m_model.Changed(); } }
		public GridModelHideRowColsIndexer Hidden { get { return m_rows ? m_model.HideRows : m_model.HideCols; } }
		/// <summary>
		/// The from argument is ignored in this stub: it keeps only a count, so any call freezes
		/// rows or columns 1..to. Syncfusion's FreezeRange freezes the range given.
		/// </summary>
		public void FreezeRange(int from, int to) { FrozenCount = to; }

		/// <summary>Inserts count empty rows/columns before index at.</summary>
		public void InsertRange(int at, int count) { m_model.Shift(m_rows, at, count); }
		/// <summary>Removes the rows/columns from..to.</summary>
		public void RemoveRange(int from, int to) { if (to >= from) m_model.Shift(m_rows, to + 1, -(to - from + 1)); }
	}

	public class GridCellModelCollection
	{
		private Dictionary<string, GridCellModelBase> m_models = new Dictionary<string, GridCellModelBase>(StringComparer.OrdinalIgnoreCase);
		internal GridModel m_model;
		public void Add(string name, GridCellModelBase model) { m_models[name] = model; }
		public bool ContainsKey(string name) { return m_models.ContainsKey(name); }
		public GridCellModelBase this[string name] { get { return Find(name); } }
		internal GridCellModelBase Find(string name)
		{
			GridCellModelBase m;
			if (name != null && m_models.TryGetValue(name, out m))
				return m;
			return m_models["TextBox"];
		}
	}

	public class GridProperties
	{
		internal GridModel m_model;
		private Color m_back = SystemColors.ControlDark, m_line = SystemColors.ControlDark;
		private bool m_colHeaders = true, m_rowHeaders = true, m_horz = true, m_vert = true;
		public Color BackgroundColor { get { return m_back; } set { m_back = value; m_model.Changed(); } }
		public Color GridLineColor { get { return m_line; } set { m_line = value; m_model.Changed(); } }
		public bool ColHeaders { get { return m_colHeaders; } set { m_colHeaders = value; m_model.Changed(); } }
		public bool RowHeaders { get { return m_rowHeaders; } set { m_rowHeaders = value; m_model.Changed(); } }
		public bool DisplayHorzLines { get { return m_horz; } set { m_horz = value; m_model.Changed(); } }
		public bool DisplayVertLines { get { return m_vert; } set { m_vert = value; m_model.Changed(); } }
	}

	/// <summary>The grid's data: what the control shows and edits.</summary>
	public class GridModel
	{
		private GridData m_data;
		private GridStyleInfo m_tableStyle;
		internal GridControlBase Grid;
		internal Font DefaultFont { get { return Grid != null ? Grid.Font : Control.DefaultFont; } }

		public GridModel()
		{
			// A new grid has ten rows and ten columns until its designer data or code sizes it.
			m_data = new GridData { m_model = this, m_rowCount = 10, m_colCount = 10 };
			RowHeights = new GridModelRowColSizeIndexer { m_model = this, m_rows = true, m_default = 20 };
			ColWidths = new GridModelRowColSizeIndexer { m_model = this, m_rows = false, m_default = 65 };
			HideRows = new GridModelHideRowColsIndexer { m_model = this };
			HideCols = new GridModelHideRowColsIndexer { m_model = this };
			RowStyles = new GridModelRowStylesIndexer { m_model = this };
			ColStyles = new GridModelColStylesIndexer { m_model = this };
			BaseStylesMap = new GridBaseStylesMap { m_model = this };
			CoveredRanges = new GridModelCoveredRanges { m_model = this };
			Selections = new GridModelSelections { m_model = this };
			CellModels = new GridCellModelCollection { m_model = this };
			Properties = new GridProperties { m_model = this };
			Rows = new GridModelRowColOperations(this, true);
			Cols = new GridModelRowColOperations(this, false);
			TableStyle = new GridStyleInfo();

			GridStyleInfo header = new GridStyleInfo();
			header.CellType = "Header";
			header.BackColor = SystemColors.Control;
			header.HorizontalAlignment = GridHorizontalAlignment.Center;
			header.VerticalAlignment = GridVerticalAlignment.Middle;
			BaseStylesMap.Add(new GridBaseStyle("Standard", new GridStyleInfo()));
			BaseStylesMap.Add(new GridBaseStyle("Header", header));
			GridStyleInfo rowHeader = new GridStyleInfo(); rowHeader.BaseStyle = "Header";
			GridStyleInfo colHeader = new GridStyleInfo(); colHeader.BaseStyle = "Header";
			BaseStylesMap.Add(new GridBaseStyle("Row Header", rowHeader));
			BaseStylesMap.Add(new GridBaseStyle("Column Header", colHeader));

			CellModels.Add("TextBox", new GridTextBoxCellModel(this));
			CellModels.Add("Static", new GridStaticCellModel(this));
			CellModels.Add("Header", new GridHeaderCellModel(this));
			CellModels.Add("MaskEdit", new GridMaskEditCellModel(this));
			CellModels.Add("ComboBox", new GridComboBoxCellModel(this));
			CellModels.Add("CheckBox", new GridCheckBoxCellModel(this));
			CellModels.Add("PushButton", new GridPushButtonCellModel(this));
			CellModels.Add("Control", new GridGenericControlCellModel(this));
		}

		public GridData Data
		{
			get { return m_data; }
			set
			{
				if (value == null)
					return;
				if (value.m_cells == null)
					value.m_cells = new Dictionary<long, GridStyleInfo>();
				value.m_model = this;
				m_data = value;
				Changed();
			}
		}

		public int RowCount
		{
			get { return m_data.m_rowCount; }
			set
			{
				m_data.m_rowCount = Math.Max(0, value);
				// rows cut off by a smaller count take their covered ranges with them
				foreach (GridRangeInfo r in new List<GridRangeInfo>(CoveredRanges.Ranges))
					if (r.Bottom > m_data.m_rowCount)
						CoveredRanges.Remove(r);
				Changed();
			}
		}
		public int ColCount { get { return m_data.m_colCount; } set { m_data.m_colCount = Math.Max(0, value); Changed(); } }
		public GridModelRowColSizeIndexer RowHeights { get; internal set; }
		public GridModelRowColSizeIndexer ColWidths { get; internal set; }
		public GridModelHideRowColsIndexer HideRows { get; internal set; }
		public GridModelHideRowColsIndexer HideCols { get; internal set; }
		public GridModelRowStylesIndexer RowStyles { get; private set; }
		public GridModelColStylesIndexer ColStyles { get; private set; }
		public GridBaseStylesMap BaseStylesMap { get; private set; }
		public GridModelCoveredRanges CoveredRanges { get; private set; }
		public GridModelSelections Selections { get; private set; }
		public GridCellModelCollection CellModels { get; private set; }
		public GridProperties Properties { get; private set; }
		public GridModelRowColOperations Rows { get; private set; }
		public GridModelRowColOperations Cols { get; private set; }

		public GridStyleInfo TableStyle
		{
			get { return m_tableStyle; }
			set
			{
				m_tableStyle = value ?? new GridStyleInfo();
				m_tableStyle.m_model = this;
				m_tableStyle.m_writeThrough = (k, v) => Changed();
				Changed();
			}
		}

		/// <summary>The style of the current cell, or null when there is none.</summary>
		public GridStyleInfo CurrentCellInfo
		{
			get
			{
				GridCurrentCell cc = Grid == null ? null : Grid.CurrentCell;
				return cc != null && cc.HasCurrentCell ? this[cc.RowIndex, cc.ColIndex] : null;
			}
		}

		/// <summary>The composed style of a cell; writes to it go into the cell.</summary>
		public GridStyleInfo this[int row, int col]
		{
			get
			{
				GridStyleInfo s = ComposeStyle(row, col);
				s.m_writeThrough = (k, v) => StoreCellValue(row, col, k, v);
				return s;
			}
			set
			{
				GridStyleInfo s = new GridStyleInfo();
				s.MergeFrom(value);
				m_data.m_cells[GridData.Key(row, col)] = s;
				CellChanged(row, col);
			}
		}

		/// <summary>Table, base styles, column, row and cell layered, then QueryCellInfo.</summary>
		internal GridStyleInfo ComposeStyle(int row, int col)
		{
			GridStyleInfo s = new GridStyleInfo();
			s.m_model = this;
			AddBase(s, "Standard", 0);
			s.MergeFrom(m_tableStyle);
			GridStyleInfo colStyle = ColStyles.Find(col) ?? m_data.Find(-1, col), rowStyle = RowStyles.Find(row), cell = m_data.Find(row, col);
			string baseName = row == 0 ? "Column Header" : col == 0 ? "Row Header" : null;
			foreach (GridStyleInfo layer in new GridStyleInfo[] { colStyle, rowStyle, cell })
				if (layer != null && layer.BaseStyle != null)
					baseName = layer.BaseStyle;
			if (row == 0 || col == 0)
				AddBase(s, "Header", 0);
			if (baseName != null)
				AddBase(s, baseName, 0);
			s.MergeFrom(colStyle);
			s.MergeFrom(rowStyle);
			s.MergeFrom(cell);
			if (Grid != null)
				Grid.RaiseQueryCellInfo(new GridQueryCellInfoEventArgs(row, col, s));
			return s;
		}

		private void AddBase(GridStyleInfo s, string name, int depth)
		{
			GridStyleInfo b = BaseStylesMap.Find(name);
			if (b == null || depth > 8)
				return;
			if (b.BaseStyle != null)
				AddBase(s, b.BaseStyle, depth + 1);
			s.MergeFrom(b);
		}

		internal void StoreCellValue(int row, int col, string key, object value)
		{
			m_data.Obtain(row, col).m_values[key] = value;
			CellChanged(row, col);
		}

		internal void CellChanged(int row, int col)
		{
			if (Grid != null)
				Grid.OnCellStored(row, col);
		}

		internal void Changed()
		{
			if (Grid != null)
				Grid.OnModelChanged();
		}

		/// <summary>Row height or column width as laid out (hidden and switched-off headers are 0).</summary>
		internal int GetSize(bool rows, int i)
		{
			if ((rows ? HideRows : HideCols)[i])
				return 0;
			if (i == 0 && !(rows ? Properties.ColHeaders : Properties.RowHeaders))
				return 0;
			int size = (rows ? RowHeights : ColWidths)[i];
			if (Grid != null)
				size = Grid.RaiseQuerySize(rows, i, size);
			return size;
		}

		/// <summary>Moves rows/columns from index at onwards by delta (insert &gt; 0, remove &lt; 0).</summary>
		internal void Shift(bool rows, int at, int delta)
		{
			int removeFrom = delta < 0 ? at + delta : int.MaxValue;
			Func<int, int> move = i => i < (delta < 0 ? removeFrom : at) ? i : (delta < 0 && i < at) ? -1 : i + delta;
			Dictionary<long, GridStyleInfo> cells = new Dictionary<long, GridStyleInfo>();
			foreach (KeyValuePair<long, GridStyleInfo> kv in m_data.m_cells)
			{
				int r = (int)(kv.Key >> 32), c = (int)(kv.Key & 0xffffffff);
				int n = move(rows ? r : c);
				if (n >= 0)
					cells[rows ? GridData.Key(n, c) : GridData.Key(r, n)] = kv.Value;
			}
			m_data.m_cells = cells;
			GridModelRowColSizeIndexer sizes = rows ? RowHeights : ColWidths;
			Dictionary<int, int> newSizes = new Dictionary<int, int>();
			foreach (KeyValuePair<int, int> kv in sizes.m_sizes)
				if (move(kv.Key) >= 0) newSizes[move(kv.Key)] = kv.Value;
			sizes.m_sizes = newSizes;
			GridModelHideRowColsIndexer hidden = rows ? HideRows : HideCols;
			HashSet<int> newHidden = new HashSet<int>();
			foreach (int i in hidden.m_hidden)
				if (move(i) >= 0) newHidden.Add(move(i));
			hidden.m_hidden = newHidden;
			GridModelColStylesIndexer styles = rows ? (GridModelColStylesIndexer)RowStyles : ColStyles;
			Dictionary<int, GridStyleInfo> newStyles = new Dictionary<int, GridStyleInfo>();
			foreach (KeyValuePair<int, GridStyleInfo> kv in styles.m_styles)
				if (move(kv.Key) >= 0) newStyles[move(kv.Key)] = kv.Value;
			styles.m_styles = newStyles;
			List<GridRangeInfo> moved = new List<GridRangeInfo>();
			foreach (GridRangeInfo r in new List<GridRangeInfo>(CoveredRanges.Ranges))
			{
				int a = move(rows ? r.Top : r.Left), b = move(rows ? r.Bottom : r.Right);
				if (a == (rows ? r.Top : r.Left) && b == (rows ? r.Bottom : r.Right))
					continue;
				CoveredRanges.Remove(r);
				if (a >= 0 && b >= 0)
					moved.Add(rows ? GridRangeInfo.Cells(a, r.Left, b, r.Right) : GridRangeInfo.Cells(r.Top, a, r.Bottom, b));
			}
			CoveredRanges.AddRange(moved.ToArray());
			if (rows) m_data.m_rowCount = Math.Max(0, m_data.m_rowCount + delta);
			else m_data.m_colCount = Math.Max(0, m_data.m_colCount + delta);
			Changed();
		}
	}
}
