/*
 * Handles typing, deletion, leaving the cell, copy and paste for HDTViewCell cells, editing their
 * text through HDTMaskEdit helpers instead of the stock text box behaviour. The key and
 * deactivation handlers read the current cell's style from Grid.Model and take the mask from the
 * style's MaskEdit, falling back to the mask of an HDTGridTextBoxObject stored in the style's Tag.
 * After each edit the unmasked text, in the display type of the grid cast to HDTGridControl, goes
 * to the tag object through ChangeData. The text colour is then reset from its DataState, and the
 * style Text is updated and passed to ValidateString. Cut is turned off.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;


namespace LANLETRA.HDT.HDTLib 
{
	//Extension for the default cell renderers to support data type criteria
	#region class HDTViewCellRenderer
	public class HDTViewCellRenderer : GridTextBoxCellRenderer
	{
		//-----------------------------------------------------
		public HDTViewCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
		}


		//-----------------------------------------------------
		#region Keyboard Events
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) 
		{
			//Delete and backspace key
			if ( (e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back ) )
			{
				GridCurrentCell cell = Grid.CurrentCell;
				GridStyleInfo gridStyleInfo = Grid.Model[cell.RowIndex, cell.ColIndex];
				// Only editable HDTViewCell cells are edited here; other cells only get the key
				// marked handled below.
				if ((gridStyleInfo.ReadOnly == false) && (gridStyleInfo.CellModel is HDTViewCell))
				{
					int position = 0;
					HDTGridTextBoxObject tObj = null;

					if (gridStyleInfo.Tag != null && gridStyleInfo.Tag is HDTGridTextBoxObject)
					{
						tObj = gridStyleInfo.Tag as HDTGridTextBoxObject;
					}

					// The style's own mask wins; the tag object's mask is used only when the style
					// mask is null or empty.
					string mask = gridStyleInfo.MaskEdit.Mask;
					if ( (mask == null) || (mask.Length == 0) )
					{
						if (tObj != null)
						{
							mask = tObj.Mask;
						}
					}

					if ( (mask != null) && (mask.Length > 0))
					{
						// The caret index in the masked text is passed by ref and comes back as an
						// index into the unmasked text returned.
						position = base.TextBox.SelectionStart;
						string textData = HDTMaskEdit.UnmaskPartialData(TextBox.Text, mask, ref position);
						// Delete needs a character at the caret and Backspace needs one before it:
						// with unmasked "ABC" and position 3, Delete does nothing while Backspace
						// removes "C".
						if ( ((e.KeyCode == Keys.Delete) && (position < textData.Length)) || 
							((e.KeyCode == Keys.Back) && (position > 0)) )
						{
							//Only need to do this when editing a cell.
							if (cell.IsEditing)
							{
								if (e.KeyCode == Keys.Back)
								{
									--position;
								}
								// Removes the one character at position: "ABC" with Backspace at 2
								// gives position 1 and "AC".
								textData = textData.Substring(0, position) + textData.Substring(position + 1, textData.Length - position - 1);
								// Re-masking also turns position back into a caret index in the
								// masked text.
								TextBox.Text = HDTMaskEdit.MaskPartialData(textData, mask, ref position);
							}
							else
							{
								// A cell that is not being edited is cleared to the masked form of
								// empty text, with the caret at the start.
								TextBox.Text = HDTMaskEdit.MaskData("", mask);
								position = 0;
							}
							TextBox.SelectionStart = position;
							if (tObj != null)
							{
								tObj.ChangeData(HDTMaskEdit.UnmaskedDisplayType(TextBox.Text, mask, ((HDTGridControl)(Grid)).DisplayType), position);	
								gridStyleInfo.TextColor = HDTColor.GetTextColor(tObj.DataState);
							}
							gridStyleInfo.Text = TextBox.Text;
							ValidateString(gridStyleInfo.Text);
						}
					}
				}
				// Set for every Delete or Backspace, whether or not the text changed;
				// base.OnKeyDown still runs afterwards.
				e.Handled = true;
			}

			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e) 
		{
			GridCurrentCell cell = Grid.CurrentCell;
			GridStyleInfo gridStyleInfo = Grid.Model[cell.RowIndex, cell.ColIndex];
			if ((gridStyleInfo.ReadOnly==false) && (gridStyleInfo.CellModel is HDTViewCell))
			{
				HDTGridTextBoxObject tObj = null;

				if (gridStyleInfo.Tag != null && gridStyleInfo.Tag is HDTGridTextBoxObject)
				{
					tObj = gridStyleInfo.Tag as HDTGridTextBoxObject;
				}

				string mask = gridStyleInfo.MaskEdit.Mask;
				if ( (mask == null) || (mask.Length == 0) )
				{
					if (tObj != null)
					{
						mask = tObj.Mask;
					}
				}

				//Need to be able to delete without worrying about check.
				if (Char.IsControl(e.KeyChar))
				{
					// Control characters are swallowed here; deletion is done in OnKeyDown.
					e.Handled = true;
				}
				//Is the field full?  Restrict to one past the end so that the user sees the last character.
				else if ( (TextBox.SelectionStart == TextBox.MaxLength) && (TextBox.SelectionStart != 0))
				{
					e.Handled = true;
				}
				else
				{
					char testChar = e.KeyChar;
					int insertPosition = TextBox.SelectionStart;
					// Maps the caret to the mask index whose rule the typed character must meet.
					int validPosition = HDTMaskEdit.GetValidPosition(TextBox.Text.Length, insertPosition, mask);
					// An 'H' position in the mask turns the character to upper case before it is
					// checked.
					if ( (mask != null) && ((validPosition < mask.Length)) && (mask.Substring(validPosition,1) == "H"))
					{
						testChar = Char.ToUpper(testChar);
					}
					if ( HDTMaskEdit.ValidInput(testChar, validPosition, mask))
					{
						// The first key typed at the start of a cell not yet in edit mode replaces
						// the old text instead of inserting into it.
						if ( (cell.IsEditing==false) && (insertPosition == 0) )
						{
							TextBox.Text = "";
							TextBox.SelectionStart = 0;
						}
						TextBox.Text = HDTMaskEdit.AddToMaskedData(TextBox.Text, mask, testChar, ref insertPosition);
						TextBox.SelectionStart = insertPosition;
						if (tObj != null)
						{
							// The position given is the unmasked index one before the new caret.
							tObj.ChangeData(HDTMaskEdit.UnmaskedDisplayType(TextBox.Text, mask, ((HDTGridControl)(Grid)).DisplayType), HDTMaskEdit.UnmaskedPosition(mask, insertPosition)-1);	
							gridStyleInfo.TextColor = HDTColor.GetTextColor(tObj.DataState);
						}
						gridStyleInfo.Text = TextBox.Text;
						e.Handled = true;
						ValidateString(gridStyleInfo.Text);
						// Filling the last mask position moves the current cell one column right.
						if ((mask != null) && (TextBox.SelectionStart == mask.Length))
						{
							base.CurrentCell.MoveRight();
						}
					}
					else
					{
						e.Handled = true;
					}
				}
			}
			base.OnKeyPress (e);
		}
		#endregion

		//-----------------------------------------------------
		protected override void OnDeactived(int rowIndex, int colIndex) 
		{
			GridStyleInfo gridStyleInfo = Grid.Model[rowIndex, colIndex];
			if (gridStyleInfo.CellModel is HDTViewCell)
			{
				HDTGridTextBoxObject tObj = null;

				if (gridStyleInfo.Tag != null && gridStyleInfo.Tag is HDTGridTextBoxObject)
				{
					tObj = gridStyleInfo.Tag as HDTGridTextBoxObject;
				}

				string mask = gridStyleInfo.MaskEdit.Mask;
				if ( (mask == null) || (mask.Length == 0) )
				{
					if (tObj != null)
					{
						mask = tObj.Mask;
					}
				}

				//Remove position markers and validate for empty "" cell
				if ( (mask != null) && ( (mask.Length > 0) || (TextBox.Text.Length != mask.Length) ) )
				{
					int insertPosition = 0;
					string stripped = HDTMaskEdit.UnmaskPartialData(TextBox.Text, mask, ref insertPosition);
					TextBox.Text = HDTMaskEdit.MaskData(stripped, mask);
					gridStyleInfo.Text = TextBox.Text;
				}
			}
			base.OnDeactived (rowIndex, colIndex);
		}

		//-----------------------------------------------------
		#region Copy&Paste functions
		public override bool Paste()
		{
			bool bPaste = false;

			GridCurrentCell gridCurrentCell = Grid.CurrentCell;
			GridStyleInfo gridStyleInfo = Grid.Model[gridCurrentCell.RowIndex, gridCurrentCell.ColIndex];
			if ((gridStyleInfo.ReadOnly == false) && (gridStyleInfo.CellModel is HDTViewCell))
			{
				string dataToPaste = "";

				// Clipboard text is upper-cased and cut down to the characters HDTMaskEdit accepts
				// for a single 'H' mask position; the paste goes ahead only if at least one is
				// left.
				if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
				{
					dataToPaste = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();
					dataToPaste = dataToPaste.ToUpper();
					char[] sPaste = dataToPaste.ToCharArray();
					dataToPaste = "";
					for (int i = 0; i < sPaste.Length; ++i)
					{
						if (HDTMaskEdit.ValidInput(sPaste[i], 0, "H"))
						{
							dataToPaste = dataToPaste + sPaste[i];
						}
					}

					bPaste = (dataToPaste.Length > 0);
				}
				if (bPaste)
				{
					// Unlike the key handlers, the tag object's mask is checked first here, with
					// the style mask only as a fallback.
					string mask = null;
					HDTGridTextBoxObject tObj = null;
					if (gridStyleInfo.Tag is HDTGridTextBoxObject)
					{
						tObj = gridStyleInfo.Tag as HDTGridTextBoxObject;
						mask = tObj.Mask;
					}
					if (mask == null)
					{
						mask = gridStyleInfo.MaskEdit.Mask;
					}					
					// Only masks with an 'H' position take the paste; otherwise nothing is
					// written, yet true is still returned.
					if ((mask != null) && (mask.IndexOf('H') >= 0))
					{
						if (tObj != null)
						{
							// The tag object stores the filtered text, and the cell shows it
							// formatted for the grid's display type.
							tObj.Data = dataToPaste; 
							gridStyleInfo.Text = HDTMaskEdit.GetDisplayData(dataToPaste, ((HDTGridControl)(Grid)).DisplayType, mask);
							gridStyleInfo.TextColor = HDTColor.GetTextColor(tObj.DataState);
						}
						else
						{
							gridStyleInfo.Text = HDTMaskEdit.MaskData(dataToPaste, mask);
						}
					}
				}
			}
			else
			{
				// Read-only cells and cells of other models use the stock paste.
				bPaste = base.Paste();
			}

			return bPaste;
		}

		public override bool Copy()
		{
			bool bCopy = false;

			GridCurrentCell gridCurrentCell = Grid.CurrentCell;
			GridStyleInfo gridStyleInfo = Grid.Model[gridCurrentCell.RowIndex, gridCurrentCell.ColIndex];
			if (gridStyleInfo.CellModel is HDTViewCell)
			{
				string data = null;
				// The tag object's data comes first, then the unmasked text; if neither applies,
				// the stock copy is used.
				if (gridStyleInfo.Tag is HDTGridTextBoxObject)
				{
					data = (gridStyleInfo.Tag as HDTGridTextBoxObject).Data;
				}
				else if ( (gridStyleInfo.MaskEdit.Mask != null) && (gridStyleInfo.MaskEdit.Mask.Length > 0) )
				{
					data = HDTMaskEdit.UnmaskedData(TextBox.Text, gridStyleInfo.MaskEdit.Mask);
				}
				if (data != null)
				{
					Clipboard.SetDataObject(data);
					bCopy=true;
				}
			}
			if (!bCopy)
			{
				bCopy = base.Copy();
			}
			return bCopy;
		}

		/// <summary>
		/// Cut is refused for every cell drawn by this renderer.
		/// </summary>
		public override bool CanCut()
		{
			return false;
		}
		#endregion
	}
	#endregion
}
