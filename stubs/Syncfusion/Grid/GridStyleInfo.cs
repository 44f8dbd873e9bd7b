// Stand-in for the Syncfusion grid control (written from its callers): the per-cell style,
// a property bag that remembers which properties were set, so styles can be layered
// (table, base style, column, row, cell) and a style read from a cell writes back into it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Drawing;

namespace Syncfusion.Windows.Forms.Grid
{
	public class GridStyleInfo
	{
		internal Dictionary<string, object> m_values = new Dictionary<string, object>();
		// Model used to look up cell models and base styles; may be null for a free style.
		internal GridModel m_model;
		// Called with each written key; set for styles bound to a cell or stored in the grid.
		internal Action<string, object> m_writeThrough;

		public GridStyleInfo() { }

		internal GridStyleInfo Clone()
		{
			GridStyleInfo s = new GridStyleInfo();
			s.m_model = m_model;
			s.MergeFrom(this);
			return s;
		}

		internal void MergeFrom(GridStyleInfo other)
		{
			if (other == null)
				return;
			foreach (KeyValuePair<string, object> kv in other.m_values)
				m_values[kv.Key] = kv.Value;
		}

		internal bool Has(string key) { return m_values.ContainsKey(key); }

		internal object Get(string key, object def)
		{
			object v;
			return m_values.TryGetValue(key, out v) ? v : def;
		}

		internal T Get<T>(string key, T def)
		{
			object v;
			return m_values.TryGetValue(key, out v) && v is T ? (T)v : def;
		}

		internal void Set(string key, object value)
		{
			m_values[key] = value;
			if (m_writeThrough != null)
				m_writeThrough(key, value);
		}

		// Copies every key under a prefix ("Font.") from another style.
		internal void CopyGroup(string prefix, GridStyleInfo from)
		{
			foreach (KeyValuePair<string, object> kv in new List<KeyValuePair<string, object>>(from.m_values))
				if (kv.Key.StartsWith(prefix))
					Set(kv.Key, kv.Value);
		}

		public object CellValue { get { return Get("CellValue", (object)""); } set { Set("CellValue", value); } }	// unset: an empty text (callers read it as a string)
		public string Text
		{
			get { object v = CellValue; return v == null ? "" : Convert.ToString(v); }
			set { Set("CellValue", value); }
		}
		public Type CellValueType { get { return Get<Type>("CellValueType", null); } set { Set("CellValueType", value); } }
		public string CellType { get { return Get("CellType", "TextBox"); } set { Set("CellType", value); } }
		public string BaseStyle { get { return Get<string>("BaseStyle", null); } set { Set("BaseStyle", value); } }
		public object Tag { get { return Get("Tag", (object)null); } set { Set("Tag", value); } }
		public bool HasTag { get { return Has("Tag"); } }
		public string Description { get { return Get("Description", ""); } set { Set("Description", value); } }
		public string CellTipText { get { return Get("CellTipText", ""); } set { Set("CellTipText", value); } }
		public bool Enabled { get { return Get("Enabled", true); } set { Set("Enabled", value); } }
		public bool ReadOnly { get { return Get("ReadOnly", false); } set { Set("ReadOnly", value); } }
		public BrushInfo Interior { get { return Get<BrushInfo>("Interior", null); } set { Set("Interior", value); } }
		public Color BackColor
		{
			get { BrushInfo b = Interior; return b == null ? SystemColors.Window : b.BackColor; }
			set { Interior = new BrushInfo(value); }
		}
		public Color TextColor { get { return Get("TextColor", SystemColors.WindowText); } set { Set("TextColor", value); } }
		public GridHorizontalAlignment HorizontalAlignment { get { return Get("HorizontalAlignment", GridHorizontalAlignment.Left); } set { Set("HorizontalAlignment", value); } }
		public GridVerticalAlignment VerticalAlignment { get { return Get("VerticalAlignment", GridVerticalAlignment.Top); } set { Set("VerticalAlignment", value); } }
		public GridTextAlign TextAlign { get { return Get("TextAlign", GridTextAlign.Default); } set { Set("TextAlign", value); } }
		public bool WrapText { get { return Get("WrapText", true); } set { Set("WrapText", value); } }
		public CharacterCasing CharacterCasing { get { return Get("CharacterCasing", CharacterCasing.Normal); } set { Set("CharacterCasing", value); } }
		public int MaxLength { get { return Get("MaxLength", 0); } set { Set("MaxLength", value); } }
		public GridCellAppearance CellAppearance { get { return Get("CellAppearance", GridCellAppearance.Flat); } set { Set("CellAppearance", value); } }
		public GridMergeCellDirection MergeCell { get { return Get("MergeCell", GridMergeCellDirection.None); } set { Set("MergeCell", value); } }
		public GridMarginsInfo BorderMargins { get { return Get<GridMarginsInfo>("BorderMargins", null); } set { Set("BorderMargins", value); } }
		public bool Themed { get { return Get("Themed", false); } set { Set("Themed", value); } }
		public bool TriState { get { return Get("TriState", false); } set { Set("TriState", value); } }
		public GridDropDownStyle DropDownStyle { get { return Get("DropDownStyle", GridDropDownStyle.Editable); } set { Set("DropDownStyle", value); } }
		public bool ExclusiveChoiceList { get { return Get("ExclusiveChoiceList", false); } set { Set("ExclusiveChoiceList", value); } }
		public object DataSource { get { return Get("DataSource", (object)null); } set { Set("DataSource", value); } }
		public string ValueMember { get { return Get("ValueMember", ""); } set { Set("ValueMember", value); } }
		public ImageList ImageList { get { return Get<ImageList>("ImageList", null); } set { Set("ImageList", value); } }
		public int ImageIndex { get { return Get("ImageIndex", -1); } set { Set("ImageIndex", value); } }
		public Control Control { get { return Get<Control>("Control", null); } set { Set("Control", value); } }

		/// <summary>The choices of a combo box cell; a list read from a cell is the stored one, so Add persists.</summary>
		public StringCollection ChoiceList
		{
			get
			{
				StringCollection c = Get<StringCollection>("ChoiceList", null);
				if (c == null)
				{
					c = new StringCollection();
					Set("ChoiceList", c);
				}
				return c;
			}
			set { Set("ChoiceList", value); }
		}

		public GridFontInfo Font
		{
			get { return new GridFontInfo(this); }
			set { if (value != null) CopyGroup("Font.", value.m_owner); }
		}
		public GridBordersInfo Borders { get { return new GridBordersInfo(this); } }
		public GridMaskEditInfo MaskEdit { get { return new GridMaskEditInfo(this); } }
		public GridValidateValueInfo ValidateValue { get { return new GridValidateValueInfo(this); } }
		public GridCheckBoxCellInfo CheckBoxOptions
		{
			get { return new GridCheckBoxCellInfo(this); }
			set { if (value != null) CopyGroup("CheckBox.", value.m_owner); }
		}

		/// <summary>The cell model registered for CellType in the grid (TextBox when unknown).</summary>
		public GridCellModelBase CellModel { get { return m_model == null ? null : m_model.CellModels.Find(CellType); } }

		internal Font GetFont(Font fallback)
		{
			string face = Get("Font.Facename", fallback.FontFamily.Name);
			float size = Get("Font.Size", fallback.Size);
			FontStyle fs = FontStyle.Regular;
			if (Get("Font.Bold", fallback.Bold)) fs |= FontStyle.Bold;
			if (Get("Font.Italic", fallback.Italic)) fs |= FontStyle.Italic;
			if (Get("Font.Underline", false)) fs |= FontStyle.Underline;
			if (Get("Font.Strikeout", false)) fs |= FontStyle.Strikeout;
			GraphicsUnit unit = Get("Font.Unit", GraphicsUnit.Point);
			return GridFontCache.Get(face, size, fs, unit);
		}
	}

	internal static class GridFontCache
	{
		private static Dictionary<string, Font> s_fonts = new Dictionary<string, Font>();
		internal static Font Get(string face, float size, FontStyle fs, GraphicsUnit unit)
		{
			string key = face + "|" + size + "|" + fs + "|" + unit;
			Font f;
			if (!s_fonts.TryGetValue(key, out f))
			{
				try { f = new Font(face, size <= 0 ? 8.25f : size, fs, unit); }
				catch (ArgumentException) { f = new Font(FontFamily.GenericSansSerif, 8.25f, fs); }
				s_fonts[key] = f;
			}
			return f;
		}
	}

	/// <summary>A group of style properties kept under a key prefix of the owning style.</summary>
	public abstract class GridStyleSubInfo
	{
		internal GridStyleInfo m_owner;
		private string m_prefix;
		internal GridStyleSubInfo(GridStyleInfo owner, string prefix) { m_owner = owner ?? new GridStyleInfo(); m_prefix = prefix; }
		internal T Get<T>(string name, T def) { return m_owner.Get(m_prefix + name, def); }
		internal void Set(string name, object value) { m_owner.Set(m_prefix + name, value); }
	}

	public class GridFontInfo : GridStyleSubInfo
	{
		internal GridFontInfo(GridStyleInfo owner) : base(owner, "Font.") { }
		public bool Bold { get { return Get("Bold", false); } set { Set("Bold", value); } }
		public bool Italic { get { return Get("Italic", false); } set { Set("Italic", value); } }
		public bool Underline { get { return Get("Underline", false); } set { Set("Underline", value); } }
		public bool Strikeout { get { return Get("Strikeout", false); } set { Set("Strikeout", value); } }
		public string Facename { get { return Get("Facename", "Microsoft Sans Serif"); } set { Set("Facename", value); } }
		public float Size { get { return Get("Size", 8.25f); } set { Set("Size", value); } }
		public GraphicsUnit Unit { get { return Get("Unit", GraphicsUnit.Point); } set { Set("Unit", value); } }
	}

	public class GridBordersInfo : GridStyleSubInfo
	{
		internal GridBordersInfo(GridStyleInfo owner) : base(owner, "Borders.") { }
		public GridBorder Left { get { return Get<GridBorder>("Left", null); } set { Set("Left", value); } }
		public GridBorder Top { get { return Get<GridBorder>("Top", null); } set { Set("Top", value); } }
		public GridBorder Right { get { return Get<GridBorder>("Right", null); } set { Set("Right", value); } }
		public GridBorder Bottom { get { return Get<GridBorder>("Bottom", null); } set { Set("Bottom", value); } }
		public GridBorder All { set { Left = value; Top = value; Right = value; Bottom = value; } }
	}

	public class GridMaskEditInfo : GridStyleSubInfo
	{
		internal GridMaskEditInfo(GridStyleInfo owner) : base(owner, "MaskEdit.") { }
		public string Mask { get { return Get("Mask", ""); } set { Set("Mask", value); } }
		public double MaxValue { get { return Get("MaxValue", 0.0); } set { Set("MaxValue", value); } }
		public char PaddingCharacter { get { return Get("PaddingCharacter", ' '); } set { Set("PaddingCharacter", value); } }
		public char PromptCharacter { get { return Get("PromptCharacter", '_'); } set { Set("PromptCharacter", value); } }
		public char PassivePromptCharacter { get { return Get("PassivePromptCharacter", ' '); } set { Set("PassivePromptCharacter", value); } }
	}

	public class GridValidateValueInfo : GridStyleSubInfo
	{
		internal GridValidateValueInfo(GridStyleInfo owner) : base(owner, "ValidateValue.") { }
		public double Maximum { get { return Get("Maximum", double.NaN); } set { Set("Maximum", value); } }
	}

	public class GridCheckBoxCellInfo : GridStyleSubInfo
	{
		internal GridCheckBoxCellInfo(GridStyleInfo owner) : base(owner, "CheckBox.") { }
		public GridCheckBoxCellInfo(string checkedValue, string uncheckedValue, string indeterminateValue, bool flatLook)
			: base(null, "CheckBox.")
		{
			CheckedValue = checkedValue;
			UncheckedValue = uncheckedValue;
			IndeterminateValue = indeterminateValue;
			FlatLook = flatLook;
		}
		public string CheckedValue { get { return Get("CheckedValue", "1"); } set { Set("CheckedValue", value); } }
		public string UncheckedValue { get { return Get("UncheckedValue", "0"); } set { Set("UncheckedValue", value); } }
		public string IndeterminateValue { get { return Get("IndeterminateValue", ""); } set { Set("IndeterminateValue", value); } }
		public bool FlatLook { get { return Get("FlatLook", false); } set { Set("FlatLook", value); } }
	}

	public class GridMarginsInfo
	{
		public GridMarginsInfo(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
	}

	public class GridBorder
	{
		public GridBorder(GridBorderStyle style) : this(style, Color.Empty, GridBorderWeight.Thin) { }
		public GridBorder(GridBorderStyle style, Color color) : this(style, color, GridBorderWeight.Thin) { }
		public GridBorder(GridBorderStyle style, Color color, GridBorderWeight weight) { Style = style; Color = color; Weight = weight; }
		public GridBorderStyle Style { get; private set; }
		public Color Color { get; private set; }
		public GridBorderWeight Weight { get; private set; }

		internal Pen CreatePen(Color fallback)
		{
			Pen p = new Pen(Color.IsEmpty ? fallback : Color, Weight == GridBorderWeight.Thick ? 3 : Weight == GridBorderWeight.Medium ? 2 : 1);
			if (Style == GridBorderStyle.Dotted) p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			else if (Style == GridBorderStyle.Dash) p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			else if (Style == GridBorderStyle.DashDotDot) p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
			return p;
		}
	}

	/// <summary>A named style that cells refer to through GridStyleInfo.BaseStyle.</summary>
	public class GridBaseStyle
	{
		private GridStyleInfo m_style = new GridStyleInfo();
		public GridBaseStyle() { }
		internal GridBaseStyle(string name, GridStyleInfo style) { Name = name; m_style = style; }
		public string Name { get; set; }
		public GridStyleInfo StyleInfo { get { return m_style; } }
	}

	public static class GridCellTypeName
	{
		public const string TextBox = "TextBox";
		public const string Static = "Static";
		public const string Header = "Header";
		public const string ComboBox = "ComboBox";
		public const string CheckBox = "CheckBox";
		public const string PushButton = "PushButton";
		public const string MaskEdit = "MaskEdit";
		public const string Control = "Control";
	}

	public enum GridBorderStyle
	{
		None, Solid, Standard, Custom, Custom3D, Dotted, Dash, DashDotDot, ExcelDouble, Extended, Flat, FlatThin, FlatTrack,
		FlatTrackBar, FlatTable3D, FlatTrim, HelpClient, Office2003, SingleFlat, ThinSingleThick, WhiteWithBlackBorder,
		WindowsXPThemed, WithBorder
	}
	public enum GridBorderWeight { Thin, Medium, Thick }
	[Flags]
	public enum GridCellActivateAction
	{
		None = 0, SetCurrent = 1, ClickOnCell = 2, DblClickOnCell = 4, ClickOnCurrentCell = 8, SelectAll = 16,
		SelectCurrentCell = 32, ActivateAndEnterEdit = 64, ActivateAndStartCellEdit = 128, ActivateCellDifferentColRowOrMode = 256
	}
	public enum GridCellAppearance { Flat, Raised, Sunken, StaticRaised }
	[Flags]
	public enum GridClipboardFlags { DefaultCopy = 1, DisplayTextBoxOnCopyAndPaste = 2, CopyCurEditTextBoxContent = 4 }
	public enum GridDropDownStyle { Editable, Exclusive }
	public enum GridHorizontalAlignment { Left, Center, Right }
	public enum GridVerticalAlignment { Top, Middle, Bottom }
	public enum GridMergeCellDirection { None, RowsInColumn }
	public enum GridRangeOptions { None, MergeCoveredCells }
	public enum GridResizeCellsBehavior { None, ResizeOff }
	[Flags]
	public enum GridResizeToFitOptions { None = 0, IncludeHeaders = 1, ResizeCoveredCells = 2, NoShrinkSize = 4, DataOnly = 8, ResizeColumnHeaders = 16, NoHeaders = 32 }
	public enum GridScrollbarMode { Automatic, Disabled, Enabled, DetectIfShared }
	[Flags]
	public enum GridSelectionFlags { None = 0, Row = 1, Column = 2, Table = 4, Cell = 8, Multiple = 16, Any = 31 }
	public enum GridSetCurrentCellOptions { None, SetFocus }
	public enum GridShowCurrentCellBorder { ThinFrame, GridDefaultIfFormFocused, VisibleKeyboardFocus, GreenRectangleBorder }
	public enum GridTextAlign { Default, Left, Right }
}
