using System;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.HTTraceDefinition {

	public partial class ClauseDefinition {

		/// <summary>
		/// A command trigger is one set of registers, so every row naming the same trigger shows
		/// the same settings. The match, command, encoding and address cells of the given row are
		/// copied to the other rows of destGrid with the same trigger item. The trigger bits stay
		/// per row, because they belong to the row's own register.
		/// </summary>
		private void UpdateTriggers(HDTGridControl grid, int row, HDTGridControl destGrid) {
			string item = grid[row, (int) COL.ITEM].Text;
			if (!item.EndsWith(HTDConstants.trigger0) && !item.EndsWith(HTDConstants.trigger1))
				return;
			int[] cols = new int[] { (int) COL.CONTROL, (int) COL.PKTTYPES, (int) COL.ENC, (int) COL.ADDR };
			for (int destRow = 1; destRow < destGrid.RowCount; destRow++) {
				if ((destGrid.Equals(grid) && destRow == row) || destGrid[destRow, (int) COL.ITEM].Text != item)
					continue;
				foreach (int col in cols) {
					string cellType = grid[row, col].CellType;
					if (destGrid.CellModels.ContainsKey(cellType))
						destGrid[destRow, col].CellType = cellType;
					destGrid[destRow, col].Tag = grid[row, col].Tag;
					destGrid[destRow, col].Text = grid[row, col].Text;
				}
			}
		}
	}
}
