/*
 * Supplies a combo-box cell model whose renderer sends the chosen list entry to the cell's
 * HDTGridComboBoxObject when the drop-down closes. The text goes in through ComboBoxText, which
 * maps the description to its hex value, and the grid's own close handling then runs.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.HDTLib
{
	public class HDTGridComboBox : GridComboBoxCellModel
	{
		#region Serialization

		protected HDTGridComboBox(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Serialization

		public HDTGridComboBox(GridModel grid)
			: base(grid)
		{
		}

		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			return new HDTGridComboBoxRenderer(control, this);
		}
	}

	public class HDTGridComboBoxRenderer : GridComboBoxCellRenderer
	{
		public HDTGridComboBoxRenderer(GridControlBase grid,
													GridCellModelBase cellModel)
													: base(grid, cellModel)
		{
		}

		protected override void OnCloseDropDown(PopupCloseType reason)
		{
			GridCurrentCell currCell = Grid.CurrentCell;
			GridStyleInfo style = Grid.Model[currCell.RowIndex, currCell.ColIndex];
			HDTGridComboBoxObject cbObj = null;

			if ((style.CellModel is HDTGridComboBox) && (style.Tag is HDTGridComboBoxObject) &&
				(ListBoxPart.SelectedItem != null))
			{
				cbObj = style.Tag as HDTGridComboBoxObject;
				string desc = ListBoxPart.SelectedItem.ToString();

				// Choosing the shown entry again does not mark the object dirty. An object still
				// in the INITIAL state is written anyway, so its value is committed.
				if (!cbObj.ComboBoxText.Equals(desc) ||
					cbObj.DataState == VALUE_STATUS.INITIAL)
					cbObj.ComboBoxText = desc;

			}

			// This always runs, even when nothing was matched or selected.
			base.OnCloseDropDown(reason);
		}
	}
}
