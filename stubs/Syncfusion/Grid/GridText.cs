// Stand-in for the Syncfusion grid control (written from its callers): the designer resources of a
// grid (x.Data, x.ColWidths, x.RowHeights, x.HideCols) in a plain text form that a .resx holds and
// that these types convert from, serialize as and read back.
//   GridData:  one item a line: "RowCount=n", "ColCount=n", or "row,col: Property=value; ..." where
//              Property is a GridStyleInfo property (Text, CellType, BaseStyle, ReadOnly, ...).
//              Row -1 holds column styles ("-1,col: CellType=PushButton"), used where ColStyles has none.
//   sizes:     "index=size, index=size, ..."     hidden rows/cols: "index, index, ..."
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Syncfusion.Windows.Forms.Grid
{
	/// <summary>Converts the text form of a grid resource into its object.</summary>
	public abstract class GridTextConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}
	}

	internal static class GridText
	{
		internal static IEnumerable<string> Items(string text, char separator)
		{
			foreach (string item in text.Split(separator))
				if (item.Trim().Length > 0)
					yield return item.Trim();
		}
	}

	[TypeConverter(typeof(GridDataConverter))]
	public partial class GridData : ISerializable
	{
		public GridData() { }

		protected GridData(SerializationInfo info, StreamingContext context)
		{
			Load((string)info.GetValue("Text", typeof(string)));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Text", ToText());
		}

		internal static GridData FromText(string text)
		{
			GridData data = new GridData();
			data.Load(text);
			return data;
		}

		private void Load(string text)
		{
			m_cells = new Dictionary<long, GridStyleInfo>();
			foreach (string line in GridText.Items(text, '\n'))
			{
				int colon = line.IndexOf(':');
				if (line.StartsWith("RowCount="))
					m_rowCount = int.Parse(line.Substring(9));
				else if (line.StartsWith("ColCount="))
					m_colCount = int.Parse(line.Substring(9));
				else if (colon > 0)
				{
					string[] cell = line.Substring(0, colon).Split(',');
					GridStyleInfo style = Obtain(int.Parse(cell[0]), int.Parse(cell[1]));
					foreach (string setting in GridText.Items(line.Substring(colon + 1), ';'))
					{
						int eq = setting.IndexOf('=');
						PropertyInfo property = typeof(GridStyleInfo).GetProperty(setting.Substring(0, eq).Trim());
						string value = setting.Substring(eq + 1).Trim();
						property.SetValue(style, property.PropertyType == typeof(object) ? value : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value), null);
					}
				}
			}
		}

		private static readonly string[] s_saved = { "Text", "CellType", "BaseStyle", "ReadOnly", "Enabled", "CellValue", "Description" };

		internal string ToText()
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat("RowCount={0}\nColCount={1}\n", m_rowCount, m_colCount);
			foreach (KeyValuePair<long, GridStyleInfo> kv in m_cells)
			{
				text.AppendFormat("{0},{1}:", (int)(kv.Key >> 32), (int)kv.Key);
				foreach (string name in s_saved)
				{
					PropertyInfo property = typeof(GridStyleInfo).GetProperty(name);
					object value = property == null ? null : property.GetValue(kv.Value, null);
					if (value != null && !(value is string && ((string)value).Length == 0 && name != "CellValue"))
						text.AppendFormat(" {0}={1};", name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
				}
				text.Append('\n');
			}
			return text.ToString();
		}
	}

	public class GridDataConverter : GridTextConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return value is string ? GridData.FromText((string)value) : base.ConvertFrom(context, culture, value);
		}
	}

	[Serializable, TypeConverter(typeof(GridSizesConverter))]
	public partial class GridModelRowColSizeIndexer : ISerializable
	{
		public GridModelRowColSizeIndexer() { }

		protected GridModelRowColSizeIndexer(SerializationInfo info, StreamingContext context)
		{
			foreach (KeyValuePair<int, int> kv in FromText((string)info.GetValue("Text", typeof(string))).m_sizes)
				m_sizes[kv.Key] = kv.Value;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<int, int> kv in m_sizes)
				text.AppendFormat("{0}={1},", kv.Key, kv.Value);
			info.AddValue("Text", text.ToString());
		}

		internal static GridModelRowColSizeIndexer FromText(string text)
		{
			GridModelRowColSizeIndexer sizes = new GridModelRowColSizeIndexer();
			foreach (string item in GridText.Items(text, ','))
			{
				string[] pair = item.Split('=');
				sizes.m_sizes[int.Parse(pair[0])] = int.Parse(pair[1]);
			}
			return sizes;
		}
	}

	public class GridSizesConverter : GridTextConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return value is string ? GridModelRowColSizeIndexer.FromText((string)value) : base.ConvertFrom(context, culture, value);
		}
	}

	[Serializable, TypeConverter(typeof(GridHiddenConverter))]
	public partial class GridModelHideRowColsIndexer : ISerializable
	{
		public GridModelHideRowColsIndexer() { }

		protected GridModelHideRowColsIndexer(SerializationInfo info, StreamingContext context)
		{
			m_hidden.UnionWith(FromText((string)info.GetValue("Text", typeof(string))).m_hidden);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Text", string.Join(",", m_hidden));
		}

		internal static GridModelHideRowColsIndexer FromText(string text)
		{
			GridModelHideRowColsIndexer hidden = new GridModelHideRowColsIndexer();
			foreach (string item in GridText.Items(text, ','))
				hidden.m_hidden.Add(int.Parse(item));
			return hidden;
		}
	}

	public class GridHiddenConverter : GridTextConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return value is string ? GridModelHideRowColsIndexer.FromText((string)value) : base.ConvertFrom(context, culture, value);
		}
	}
}
