// Stand-in for the Syncfusion grid control (written from its callers): cell models (one per
// cell type, registered in GridModel.CellModels) and their renderers, which paint a cell and
// edit the current cell.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	/// <summary>
	/// Cell models stand for cell types, and each hands out one renderer per grid control, built on
	/// first request through the overridable CreateRenderer and cached in a dictionary. Renderers
	/// paint a cell from its GridStyleInfo. Initialize binds a renderer to the current cell;
	/// RowIndex and ColIndex are -1 otherwise. While bound, the renderer holds that cell's edit
	/// state. Edits go through CommitValue, which writes the value into the grid model and raises
	/// the current-cell change event, so each text change in the TextBox laid over the cell reaches
	/// the model at once. Drop-down renderers add a button and a popup container, created on first
	/// show, whose close is reported to the grid and, for combo boxes, copies the chosen item into
	/// the cell.
	/// </summary>
	public class GridCellModelBase
	{
		private Dictionary<GridControlBase, GridCellRendererBase> m_renderers = new Dictionary<GridControlBase, GridCellRendererBase>();

		protected GridCellModelBase(GridModel grid) { Model = grid; }
		protected GridCellModelBase(SerializationInfo info, StreamingContext context) { }

		public GridModel Model { get; private set; }

		public virtual GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridStaticCellRenderer(control, this); }

		/// <summary>The one renderer this model has for a grid, made on first use.</summary>
		internal GridCellRendererBase GetRenderer(GridControlBase grid)
		{
			GridCellRendererBase r;
			if (!m_renderers.TryGetValue(grid, out r))
				m_renderers[grid] = r = CreateRenderer(grid);
			return r;
		}
	}

	public class GridStaticCellModel : GridCellModelBase
	{
		public GridStaticCellModel(GridModel grid) : base(grid) { }
	}

	public class GridHeaderCellModel : GridCellModelBase
	{
		public GridHeaderCellModel(GridModel grid) : base(grid) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridHeaderCellRenderer(control, this); }
	}

	public class GridSortColumnHeaderCellModel : GridHeaderCellModel
	{
		public GridSortColumnHeaderCellModel(GridModel grid) : base(grid) { }
	}

	public class GridTextBoxCellModel : GridCellModelBase
	{
		public GridTextBoxCellModel(GridModel grid) : base(grid) { }
		protected GridTextBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridTextBoxCellRenderer(control, this); }
	}

	public class GridMaskEditCellModel : GridTextBoxCellModel
	{
		public GridMaskEditCellModel(GridModel grid) : base(grid) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridMaskEditCellRenderer(control, this); }
	}

	public class GridCheckBoxCellModel : GridCellModelBase
	{
		public GridCheckBoxCellModel(GridModel grid) : base(grid) { }
		protected GridCheckBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridCheckBoxCellRenderer(control, this); }
	}

	public class GridPushButtonCellModel : GridCellModelBase
	{
		public GridPushButtonCellModel(GridModel grid) : base(grid) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridPushButtonCellRenderer(control, this); }
	}

	public class GridGenericControlCellModel : GridCellModelBase
	{
		public GridGenericControlCellModel(GridModel grid) : base(grid) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridGenericControlCellRenderer(control, this); }
	}

	public class GridDropDownCellModel : GridTextBoxCellModel
	{
		public GridDropDownCellModel(GridModel grid) : base(grid) { }
		protected GridDropDownCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridDropDownCellRenderer(control, this); }
	}

	public class GridComboBoxCellModel : GridDropDownCellModel
	{
		public GridComboBoxCellModel(GridModel grid) : base(grid) { }
		protected GridComboBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridComboBoxCellRenderer(control, this); }
	}

	public class GridDropDownGridCellModel : GridDropDownCellModel
	{
		public GridDropDownGridCellModel(GridModel grid) : base(grid) { }
		protected GridDropDownGridCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridDropDownGridCellRenderer(control, this); }
	}

	/// <summary>A button drawn at the right edge of a cell.</summary>
	public class GridCellButton
	{
		public GridCellButton(GridCellRendererBase renderer) { Renderer = renderer; }
		public GridCellRendererBase Renderer { get; private set; }
		internal virtual void Draw(Graphics g, Rectangle r, bool enabled)
		{
			ControlPaint.DrawComboButton(g, r, enabled ? ButtonState.Normal : ButtonState.Inactive);
		}
	}

	public class GridCellComboBoxButton : GridCellButton
	{
		public GridCellComboBoxButton(GridCellRendererBase renderer) : base(renderer) { }
	}

	/// <summary>Paints cells of one type and, for the current cell, holds the edit state.</summary>
	public class GridCellRendererBase
	{
		private string m_controlText = "";
		private bool m_hasControlText;
		internal List<GridCellButton> m_buttons = new List<GridCellButton>();
		// Set while a key typed on the grid (not in the editor) is passed to OnKeyPress.
		internal bool m_keyFromGrid;

		public GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel)
		{
			Grid = grid;
			Model = cellModel;
			RowIndex = -1;
			ColIndex = -1;
		}

		public GridControlBase Grid { get; private set; }
		public GridCellModelBase Model { get; private set; }
		public GridCurrentCell CurrentCell { get { return Grid.CurrentCell; } }
		public int RowIndex { get; private set; }
		public int ColIndex { get; private set; }

		/// <summary>The text the current cell shows or is being edited to.</summary>
		public virtual string ControlText
		{
			get { return m_controlText; }
			set { m_controlText = value ?? ""; m_hasControlText = true; if (RowIndex >= 0) CommitValue(m_controlText); }
		}
		public bool HasControlText { get { return m_hasControlText; } }
		public virtual object ControlValue { get { return ControlText; } set { ControlText = value == null ? "" : Convert.ToString(value); } }

		public void AddButton(GridCellButton button) { m_buttons.Add(button); }

		/// <summary>
		/// Always returns true in this stub, so a caller is never told the change is refused; in
		/// Syncfusion this call raises CurrentCellChanging and returns false when a handler cancels
		/// it.
		/// </summary>
		public bool NotifyCurrentCellChanging() { return true; }
		public void NotifyCurrentCellChanged() { if (Grid.CurrentCell.HasCurrentCell) Grid.RaiseCurrentCellChanged(); }

		protected virtual void OnInitialize(int rowIndex, int colIndex)
		{
			m_controlText = Grid.Model[rowIndex, colIndex].Text;
			m_hasControlText = true;
		}
		protected virtual void OnDeactived(int rowIndex, int colIndex) { }
		protected virtual void OnKeyDown(KeyEventArgs e) { }
		protected virtual void OnKeyPress(KeyPressEventArgs e) { }

		public virtual bool Copy()
		{
			string text = ControlText;
			if (text.Length == 0)
				return false;
			Clipboard.SetDataObject(text, true);
			return true;
		}

		public virtual bool Paste()
		{
			if (!IsEditable(CurrentStyle) || !Clipboard.ContainsText())
				return false;
			ControlText = Clipboard.GetText();
			return true;
		}

		public virtual bool CanCut() { return IsEditable(CurrentStyle); }

		// ---- machinery the grid drives ----

		internal GridStyleInfo CurrentStyle { get { return RowIndex < 0 ? new GridStyleInfo() : Grid.Model[RowIndex, ColIndex]; } }

		internal static bool IsEditable(GridStyleInfo s) { return s.Enabled && !s.ReadOnly; }

		/// <summary>Writes an edited value into the current cell and tells the grid.</summary>
		internal void CommitValue(object value)
		{
			if (RowIndex < 0)
				return;
			Grid.CurrentCell.m_editing = true;
			Grid.Model[RowIndex, ColIndex].CellValue = value;
			Grid.RaiseCurrentCellChanged();
		}

		internal void Initialize(int row, int col) { RowIndex = row; ColIndex = col; OnInitialize(row, col); }
		internal void Deactivate(int row, int col) { HideEditor(); OnDeactived(row, col); RowIndex = -1; ColIndex = -1; }
		internal void RaiseDeactived(int row, int col) { OnDeactived(row, col); }
		internal void RaiseKeyDown(KeyEventArgs e) { OnKeyDown(e); }
		internal void RaiseKeyPress(KeyPressEventArgs e) { OnKeyPress(e); }

		/// <summary>Shows the editing control in the cell; false when the cell type has none.</summary>
		internal virtual bool ShowEditor(bool selectAll) { return false; }
		internal virtual void HideEditor() { }
		internal virtual void PlaceEditor(Rectangle r) { }
		internal virtual bool EditorFocused { get { return false; } }
		internal virtual void OnCellClick(Rectangle cell, Point p, GridStyleInfo style) { }
		internal virtual void OnSpace() { }
		internal virtual bool IsDroppedDown { get { return false; } }
		internal virtual void ShowDropDown() { }
		internal virtual void CloseDropDown(PopupCloseType type) { }

		internal Rectangle ButtonBounds(Rectangle cell)
		{
			int w = Math.Min(17, cell.Width / 2);
			return new Rectangle(cell.Right - w - 1, cell.Top + 1, w, cell.Height - 3);
		}

		internal virtual void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo style)
		{
			Rectangle text = r;
			if (m_buttons.Count > 0)
			{
				Rectangle b = ButtonBounds(r);
				m_buttons[0].Draw(g, b, style.Enabled);
				text.Width -= b.Width;
			}
			DrawText(g, text, style, style.Text);
		}

		internal void DrawText(Graphics g, Rectangle r, GridStyleInfo s, string text)
		{
			Font f = s.GetFont(Grid.Font);
			TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
			flags |= s.HorizontalAlignment == GridHorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
				: s.HorizontalAlignment == GridHorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
			flags |= s.VerticalAlignment == GridVerticalAlignment.Middle ? TextFormatFlags.VerticalCenter
				: s.VerticalAlignment == GridVerticalAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.Top;
			ImageList images = s.ImageList;
			if (images != null && s.ImageIndex >= 0 && s.ImageIndex < images.Images.Count)
			{
				images.Draw(g, r.Left + 1, r.Top + Math.Max(0, (r.Height - images.ImageSize.Height) / 2), s.ImageIndex);
				r = new Rectangle(r.Left + images.ImageSize.Width + 2, r.Top, r.Width - images.ImageSize.Width - 2, r.Height);
			}
			r.Inflate(-2, -1);
			Color color = s.Enabled || s.CellType == "Header" ? s.TextColor : SystemColors.GrayText;
			TextRenderer.DrawText(g, text, f, r, color, flags);
		}
	}

	public class GridStaticCellRenderer : GridCellRendererBase
	{
		public GridStaticCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }
	}

	public class GridHeaderCellRenderer : GridStaticCellRenderer
	{
		public GridHeaderCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }
		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo style)
		{
			ControlPaint.DrawBorder3D(g, r, Border3DStyle.RaisedInner);
			Rectangle t = r;
			if (style.CellType == "ColumnHeaderCell" && style.Tag is ListSortDirection)
			{
				int x = r.Right - 12, y = r.Top + r.Height / 2;
				Point[] tri = (ListSortDirection)style.Tag == ListSortDirection.Ascending
					? new Point[] { new Point(x, y + 3), new Point(x + 8, y + 3), new Point(x + 4, y - 3) }
					: new Point[] { new Point(x, y - 3), new Point(x + 8, y - 3), new Point(x + 4, y + 3) };
				g.FillPolygon(SystemBrushes.ControlDark, tri);
				t.Width -= 14;
			}
			DrawText(g, t, style, style.Text);
		}
	}

	/// <summary>Edits the current cell in a TextBox laid over the cell.</summary>
	public class GridTextBoxCellRenderer : GridCellRendererBase
	{
		private TextBox m_textBox;
		internal bool m_loading;
		private string m_original = "";

		public GridTextBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			m_textBox = new TextBox();
			m_textBox.BorderStyle = BorderStyle.None;
			m_textBox.Visible = false;
			m_textBox.TextChanged += delegate
			{
				if (!m_loading && RowIndex >= 0)
				{
					CommitValue(m_textBox.Text);
					ValidateString(m_textBox.Text);
				}
			};
			m_textBox.KeyDown += delegate(object s, KeyEventArgs e) { Grid.ProcessCellKeyDown(e, true); };
			m_textBox.KeyPress += delegate(object s, KeyPressEventArgs e) { Grid.ProcessCellKeyPress(e, true); };
		}

		public TextBox TextBox { get { return m_textBox; } }

		/// <summary>Set on drop-down cells whose text can only come from the drop-down.</summary>
		public bool DisableTextBox { get; set; }

		public override string ControlText
		{
			get { return m_textBox.Text; }
			set { if (RowIndex >= 0 && m_textBox.Text != (value ?? "")) m_textBox.Text = value ?? ""; }
		}

		/// <summary>Raises CurrentCellValidateString for the text; true when it is accepted.</summary>
		public bool ValidateString(string text)
		{
			GridCurrentCellValidateStringEventArgs e = new GridCurrentCellValidateStringEventArgs(text);
			Grid.RaiseCurrentCellValidateString(e);
			return !e.Cancel;
		}

		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			GridStyleInfo s = Grid.Model[rowIndex, colIndex];
			m_loading = true;
			m_textBox.Text = s.Text;
			m_textBox.SelectionStart = 0;
			m_loading = false;
			m_original = s.Text;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (e.Handled || char.IsControl(e.KeyChar))
				return;
			// A key typed at the start of a cell that is not being edited replaces its text.
			if (!CurrentCell.IsEditing && m_textBox.SelectionStart == 0)
				m_textBox.SelectAll();
			// A key typed while the grid (not the TextBox) has focus goes into the text.
			if (!m_keyFromGrid)
				return;
			int at = m_textBox.SelectionStart;
			string t = m_textBox.Text;
			t = t.Substring(0, at) + e.KeyChar + t.Substring(Math.Min(t.Length, at + m_textBox.SelectionLength));
			if (m_textBox.MaxLength > 0 && t.Length > m_textBox.MaxLength)
				return;
			m_textBox.Text = t;
			m_textBox.SelectionStart = at + 1;
			e.Handled = true;
		}

		internal void CancelEdit()
		{
			if (RowIndex >= 0 && m_textBox.Text != m_original)
				m_textBox.Text = m_original;
		}

		internal override bool EditorFocused { get { return m_textBox.Focused; } }

		internal override bool ShowEditor(bool selectAll)
		{
			GridStyleInfo s = CurrentStyle;
			if (!IsEditable(s) || DisableTextBox)
				return false;
			m_textBox.Font = s.GetFont(Grid.Font);
			m_textBox.BackColor = s.BackColor;
			m_textBox.ForeColor = s.TextColor;
			m_textBox.CharacterCasing = s.CharacterCasing;
			m_textBox.TextAlign = s.HorizontalAlignment == GridHorizontalAlignment.Center ? HorizontalAlignment.Center
				: s.HorizontalAlignment == GridHorizontalAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			int max = s.MaxLength;
			if (s.MaskEdit.Mask.Length > 0 && this is GridMaskEditCellRenderer)
				max = s.MaskEdit.Mask.Length;
			m_textBox.MaxLength = max > 0 ? max : 32767;
			if (m_textBox.Parent != Grid)
				Grid.Controls.Add(m_textBox);
			Grid.PlaceCurrentEditor();
			m_textBox.Visible = true;
			m_textBox.Focus();
			if (selectAll)
				m_textBox.SelectAll();
			return true;
		}

		internal override void PlaceEditor(Rectangle r)
		{
			if (r.IsEmpty) { m_textBox.Visible = false; return; }
			if (m_buttons.Count > 0) r.Width -= ButtonBounds(r).Width;
			r.Inflate(-2, -2);
			int h = m_textBox.PreferredHeight;
			if (h < r.Height) r = new Rectangle(r.X, r.Y + (r.Height - h) / 2, r.Width, h);
			if (m_textBox.Bounds != r) m_textBox.Bounds = r;
		}

		internal override void HideEditor()
		{
			if (!m_textBox.Visible)
				return;
			bool focus = m_textBox.Focused;
			m_textBox.Visible = false;
			if (focus)
				Grid.Focus();
		}
	}

	/// <summary>Text cell whose input follows GridStyleInfo.MaskEdit.Mask (X/H hex, 9/# digit, A alnum, L letter).</summary>
	public class GridMaskEditCellRenderer : GridTextBoxCellRenderer
	{
		public GridMaskEditCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			string mask = CurrentStyle.MaskEdit.Mask;
			if (!char.IsControl(e.KeyChar) && mask.Length > 0)
			{
				int at = TextBox.SelectionStart;
				char m = at < mask.Length ? mask[at] : '\0';
				char c = e.KeyChar;
				bool ok;
				switch (char.ToUpper(m))
				{
					case 'X': case 'H': c = char.ToUpper(c); ok = Uri.IsHexDigit(c); break;
					case '9': case '#': case '0': ok = char.IsDigit(c); break;
					case 'A': ok = char.IsLetterOrDigit(c); break;
					case 'L': case '?': ok = char.IsLetter(c); break;
					case '\0': ok = false; break;
					default: ok = true; break;
				}
				if (!ok)
				{
					e.Handled = true;
					return;
				}
				e.KeyChar = c;
			}
			base.OnKeyPress(e);
		}
	}

	public class GridCheckBoxCellRenderer : GridCellRendererBase
	{
		public GridCheckBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		/// <summary>Toggles the current cell between the checked and unchecked values.</summary>
		protected virtual void OnClickedCheckBox()
		{
			GridStyleInfo s = CurrentStyle;
			GridCheckBoxCellInfo o = s.CheckBoxOptions;
			bool isChecked = string.Equals(s.Text, o.CheckedValue, StringComparison.OrdinalIgnoreCase);
			object v = isChecked ? o.UncheckedValue : o.CheckedValue;
			if (s.CellValue is bool)
				v = !isChecked;
			CommitValue(v);
		}

		private Rectangle BoxBounds(Rectangle r, GridStyleInfo s)
		{
			int size = Math.Min(13, Math.Min(r.Width, r.Height) - 2);
			int x = s.HorizontalAlignment == GridHorizontalAlignment.Center && s.Description.Length == 0 ? r.Left + (r.Width - size) / 2
				: s.HorizontalAlignment == GridHorizontalAlignment.Right ? r.Right - size - 3 : r.Left + 3;
			return new Rectangle(x, r.Top + (r.Height - size) / 2, Math.Max(1, size), Math.Max(1, size));
		}

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			GridCheckBoxCellInfo o = s.CheckBoxOptions;
			ButtonState state = string.Equals(s.Text, o.CheckedValue, StringComparison.OrdinalIgnoreCase) ? ButtonState.Checked : ButtonState.Normal;
			if (o.FlatLook) state |= ButtonState.Flat;
			if (!s.Enabled) state |= ButtonState.Inactive;
			Rectangle box = BoxBounds(r, s);
			ControlPaint.DrawCheckBox(g, box, state);
			if (s.Description.Length > 0)
				DrawText(g, new Rectangle(box.Right + 2, r.Top, Math.Max(0, r.Right - box.Right - 2), r.Height), s, s.Description);
		}

		internal override void OnCellClick(Rectangle cell, Point p, GridStyleInfo style)
		{
			if (IsEditable(style) && BoxBounds(cell, style).Contains(p))
				OnClickedCheckBox();
		}

		internal override void OnSpace() { if (IsEditable(CurrentStyle)) OnClickedCheckBox(); }
	}

	public class GridPushButtonCellRenderer : GridCellRendererBase
	{
		public GridPushButtonCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			Rectangle b = Rectangle.Inflate(r, -1, -1);
			ControlPaint.DrawButton(g, b, s.Enabled ? ButtonState.Normal : ButtonState.Inactive);
			GridStyleInfo t = s.Clone();
			t.HorizontalAlignment = GridHorizontalAlignment.Center;
			t.VerticalAlignment = GridVerticalAlignment.Middle;
			DrawText(g, b, t, s.Description.Length > 0 ? s.Description : s.Text);
		}

		internal override void OnCellClick(Rectangle cell, Point p, GridStyleInfo style)
		{
			if (style.Enabled)
				Grid.RaiseCellButtonClicked(RowIndex, ColIndex);
		}

		internal override void OnSpace() { if (CurrentStyle.Enabled) Grid.RaiseCellButtonClicked(RowIndex, ColIndex); }
	}

	/// <summary>Shows the control held in GridStyleInfo.Control inside the cell.</summary>
	public class GridGenericControlCellRenderer : GridCellRendererBase
	{
		public GridGenericControlCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			Control c = s.Control;
			if (c == null || Grid.PrintingMode)
			{
				DrawText(g, r, s, c != null ? c.Text : s.Text);
				return;
			}
			Grid.ShowCellControl(c, Rectangle.Inflate(r, -1, -1));
		}
	}

	/// <summary>A cell with a drop-down button that shows DropDownContainer under the cell.</summary>
	public class GridDropDownCellRenderer : GridTextBoxCellRenderer
	{
		private PopupControlContainer m_container;
		private bool m_closing;

		public GridDropDownCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		public GridCellButton DropDownButton
		{
			get { return m_buttons.Count > 0 ? m_buttons[0] : null; }
			set { m_buttons.Clear(); if (value != null) m_buttons.Add(value); }
		}

		public PopupControlContainer DropDownContainer { get { return m_container; } }

		/// <summary>Creates the popup; overrides add their control to it.</summary>
		protected virtual void InitializeDropDownContainer()
		{
			m_container = new PopupControlContainer();
			m_container.PopupClosedByUser += delegate(object s, PopupClosedEventArgs e)
			{
				if (!m_closing)
					DropDownContainerCloseDropDown(m_container, e);
			};
		}

		public virtual void DropDownContainerShowingDropDown(object sender, CancelEventArgs e)
		{
			GridCurrentCellShowingDropDownEventArgs args = new GridCurrentCellShowingDropDownEventArgs(m_container.Size);
			Grid.RaiseCurrentCellShowingDropDown(args);
			if (args.Cancel)
			{
				e.Cancel = true;
				return;
			}
			m_container.Size = args.Size;
		}

		/// <summary>Done writes the control value into the cell; every close is reported to the grid.</summary>
		public virtual void DropDownContainerCloseDropDown(object sender, PopupClosedEventArgs e)
		{
			m_container.HidePopup();
			Grid.RaiseCurrentCellCloseDropDown(e);
		}

		internal override bool IsDroppedDown { get { return m_container != null && m_container.IsShowing; } }

		internal override void ShowDropDown()
		{
			if (RowIndex < 0 || !CurrentStyle.Enabled || IsDroppedDown)
				return;
			if (m_container == null)
				InitializeDropDownContainer();
			CancelEventArgs ce = new CancelEventArgs();
			DropDownContainerShowingDropDown(m_container, ce);
			if (ce.Cancel)
				return;
			Rectangle r = Grid.RangeInfoToRectangle(GridRangeInfo.Cell(RowIndex, ColIndex));
			m_container.ShowPopup(Grid.PointToScreen(new Point(r.Left, r.Bottom)));
		}

		internal override void CloseDropDown(PopupCloseType type)
		{
			if (m_container == null)
				return;
			m_closing = true;
			try { DropDownContainerCloseDropDown(m_container, new PopupClosedEventArgs(type)); }
			finally { m_closing = false; }
		}

		internal override void OnCellClick(Rectangle cell, Point p, GridStyleInfo style)
		{
			if (m_buttons.Count > 0 && ButtonBounds(cell).Contains(p))
				ShowDropDown();
		}

		internal override void HideEditor()
		{
			if (IsDroppedDown)
				CloseDropDown(PopupCloseType.Canceled);
			base.HideEditor();
		}
	}

	/// <summary>A drop-down whose popup holds a grid (or the control CreateInnerControl returns).</summary>
	public class GridDropDownGridCellRenderer : GridDropDownCellRenderer
	{
		public GridDropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			DropDownButton = new GridCellComboBoxButton(this);
		}

		protected override void InitializeDropDownContainer()
		{
			base.InitializeDropDownContainer();
			GridControlBase inner;
			Control c = CreateInnerControl(out inner);
			if (c != null)
			{
				DropDownContainer.Size = new Size(Math.Max(c.Width, 100), Math.Max(c.Height, 60));
				c.Dock = DockStyle.Fill;
				DropDownContainer.Controls.Add(c);
			}
		}

		protected virtual Control CreateInnerControl(out GridControlBase grid)
		{
			grid = new GridControl();
			return grid;
		}
	}

	/// <summary>Combo box cell: choices from ChoiceList or DataSource, listed in ListBoxPart.</summary>
	public class GridComboBoxCellRenderer : GridDropDownCellRenderer
	{
		private ListBox m_list = new ListBox();
		private bool m_filling;

		public GridComboBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			DropDownButton = new GridCellComboBoxButton(this);
			m_list.IntegralHeight = false;
			m_list.BorderStyle = BorderStyle.FixedSingle;
			m_list.MouseClick += delegate { if (m_list.SelectedIndex >= 0) CurrentCell.CloseDropDown(PopupCloseType.Done); };
			m_list.KeyDown += delegate(object s, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter) CurrentCell.CloseDropDown(PopupCloseType.Done);
				else if (e.KeyCode == Keys.Escape) CurrentCell.CloseDropDown(PopupCloseType.Canceled);
			};
			m_list.SelectedIndexChanged += delegate
			{
				// A selection made by code while the list is closed picks that choice for the cell.
				if (!m_filling && !IsDroppedDown && m_list.SelectedItem != null && RowIndex >= 0)
					ControlText = m_list.SelectedItem.ToString();
			};
		}

		public ListBox ListBoxPart { get { return m_list; } }

		/// <summary>Text set by code selects its choice in the list too, before the grid hears of the change.</summary>
		public override string ControlText
		{
			get { return base.ControlText; }
			set
			{
				m_filling = true;
				m_list.SelectedIndex = m_list.Items.IndexOf(value ?? "");
				m_filling = false;
				base.ControlText = value;
			}
		}

		private void FillList(GridStyleInfo s)
		{
			m_filling = true;
			m_list.BeginUpdate();
			m_list.Items.Clear();
			if (s.Has("ChoiceList") && s.ChoiceList.Count > 0)
				foreach (string c in s.ChoiceList)
					m_list.Items.Add(c);
			else if (s.DataSource is System.Collections.IEnumerable)
				foreach (object o in (System.Collections.IEnumerable)s.DataSource)
					m_list.Items.Add(o == null ? "" : o.ToString());
			m_list.SelectedIndex = m_list.Items.IndexOf(s.Text);
			m_list.EndUpdate();
			m_filling = false;
		}

		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			base.OnInitialize(rowIndex, colIndex);
			FillList(Grid.Model[rowIndex, colIndex]);
		}

		protected override void InitializeDropDownContainer()
		{
			base.InitializeDropDownContainer();
			m_list.Dock = DockStyle.Fill;
			DropDownContainer.Controls.Add(m_list);
		}

		public override void DropDownContainerShowingDropDown(object sender, CancelEventArgs e)
		{
			FillList(CurrentStyle);
			Rectangle r = Grid.RangeInfoToRectangle(GridRangeInfo.Cell(RowIndex, ColIndex));
			DropDownContainer.Size = new Size(Math.Max(r.Width, 60), Math.Min(200, Math.Max(1, m_list.Items.Count) * m_list.ItemHeight + 4));
			base.DropDownContainerShowingDropDown(sender, e);
		}

		public override void DropDownContainerCloseDropDown(object sender, PopupClosedEventArgs e)
		{
			OnCloseDropDown(e.PopupCloseType);
			base.DropDownContainerCloseDropDown(sender, e);
		}

		/// <summary>Done puts the selected choice into the cell.</summary>
		protected virtual void OnCloseDropDown(PopupCloseType reason)
		{
			if (reason == PopupCloseType.Done && m_list.SelectedItem != null)
				ControlText = m_list.SelectedItem.ToString();
		}

		internal override bool ShowEditor(bool selectAll)
		{
			GridStyleInfo s = CurrentStyle;
			if (s.ExclusiveChoiceList || s.DropDownStyle == GridDropDownStyle.Exclusive)
				return false;
			return base.ShowEditor(selectAll);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			GridStyleInfo s = CurrentStyle;
			if (s.ExclusiveChoiceList || s.DropDownStyle == GridDropDownStyle.Exclusive)
			{
				// Typing picks the next choice starting with the key.
				if (!char.IsControl(e.KeyChar) && IsEditable(s))
				{
					FillList(s);
					for (int i = 0; i < m_list.Items.Count; i++)
						if (m_list.Items[i].ToString().StartsWith(e.KeyChar.ToString(), StringComparison.OrdinalIgnoreCase))
						{
							ControlText = m_list.Items[i].ToString();
							break;
						}
				}
				e.Handled = true;
				return;
			}
			base.OnKeyPress(e);
		}
	}
}
