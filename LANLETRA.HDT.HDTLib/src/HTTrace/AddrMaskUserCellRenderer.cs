/*
 * Grid drop-down cell renderer that edits a cell through the AddressMask control held by its
 * model. The control is hidden until the drop-down opens, then sized by the grid's
 * showing-drop-down event and shown. The control's save and cancel events close the drop-down. On
 * save, the close handler writes MaskedValue into the cell, and user_Save then stores the address
 * and don't-care pair in the cell's Tag and marks changed text as dirty. While the control has a
 * bitmap form open, closing re-shows the popup instead.
 */
using Syncfusion.Windows.Forms.Grid;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Syncfusion.Windows.Forms;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib.HTTrace
{
    public class AddrMaskUserCellRenderer : GridDropDownCellRenderer
    {
        internal AddressMask amUser;

        /// <summary>
        /// The renderer and the model refer to the same AddressMask instance, so its events and
        /// size changes are shared with the model.
        /// </summary>
        public AddrMaskUserCellRenderer(GridControlBase grid, GridCellModelBase cellModel): base(grid, cellModel)
        {
            // Copy the model's copy of amUser into current cell.
            amUser = ((AddrMaskUserCellModel)this.Model).amUser;

            // Kept hidden here; DropDownContainerShowingDropDown makes it visible only after
            // sizing it.
            amUser.Visible = false;

            // Specify what kind of button to put on the cell.
            AddButton(new GridCellComboBoxButton(this));

            // Set whether or not we can enter text.
            this.DisableTextBox = true;

            // Setup some events
            amUser.UserControlSave += new EventHandler(user_Save);

            amUser.UserControlCancel += new EventHandler(user_Cancel);
        }

        protected override void InitializeDropDownContainer()
        {
            base.InitializeDropDownContainer();
            // Host the address mask control in DropDownContainer
            if (this.DropDownContainer != null)
            {
                this.DropDownContainer.Controls.Add(this.amUser);               
            }
        }

        /// <summary>
        /// Lets handlers of the grid's CurrentCellShowingDropDown event veto the drop-down or
        /// change its size, starting from the control's current size.
        /// </summary>
        public override void DropDownContainerShowingDropDown(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GridCurrentCell currentCell = this.Grid.CurrentCell;
            Size size = amUser.Size;
            
            GridCurrentCellShowingDropDownEventArgs args;
            args = new GridCurrentCellShowingDropDownEventArgs(size);
            
            base.Grid.RaiseCurrentCellShowingDropDown(args);
            if (args.Cancel)
            {
                // Prevent DropDown 
                e.Cancel = true;
                return;
            }

            // Host DropDown Size in DropDownContainer    
            amUser.Size = args.Size;
            // The container takes the control's size so the hosted control fills the popup
            // exactly.
            this.DropDownContainer.Size = amUser.Size;

            amUser.Visible = true;
        }
        
        /// <summary>
        /// Only a Done close writes a value, and only if NotifyCurrentCellChanging allows it;
        /// Canceled closes leave the cell unchanged.
        /// </summary>
        public override void DropDownContainerCloseDropDown(object sender, PopupClosedEventArgs e)
        {
            if (e.PopupCloseType == PopupCloseType.Done)
                if (this.NotifyCurrentCellChanging())
                {
                this.ControlValue = amUser.MaskedValue;              
                GridStyleInfo style = Grid.Model[Grid.CurrentCell.RowIndex, Grid.CurrentCell.ColIndex];
                this.NotifyCurrentCellChanged();
            }

            // While the control's bitmap form is open, the popup is shown again rather than
            // closed.
            if (IsShowingBitmap)
            {
                DropDownContainer.ShowPopup(Point.Empty);
            }
            else
            {                
                
                // Repaints the cell, including merged covered cells, before the base class
                // finishes the close.
                base.Grid.InvalidateRange(GridRangeInfo.Cell(this.RowIndex, this.ColIndex), GridRangeOptions.MergeCoveredCells);
                base.DropDownContainerCloseDropDown(sender, e);
            }
        }

        /// <summary>
        /// Handles the control's save event: the Done close writes MaskedValue into the cell, then
        /// the raw pair goes into the cell's Tag.
        /// </summary>
        private void user_Save(object sender, EventArgs e)
        {
            // Text, row and column are captured before the close, so the comparison and the style
            // lookup afterwards refer to the edited cell.
            string origText = ControlText;
            int row = Grid.CurrentCell.RowIndex;
            int col = Grid.CurrentCell.ColIndex;

            Grid.CurrentCell.CloseDropDown(PopupCloseType.Done);  //This will indirectly call DropDownContainerCloseDropDown above.
            GridStyleInfo style = Grid.Model[row, col];
            Grid.Model[row, col].Tag = CurrentValues;

            // The cell is coloured as dirty only when the close changed its text.
            if (!origText.Equals(ControlText))
            {
                style.TextColor = HDTColor.GetTextColor (VALUE_STATUS.DIRTY);
            }

        }

        private void user_Cancel(object sender, EventArgs e)
        {
            Grid.CurrentCell.CloseDropDown(PopupCloseType.Canceled);
        }

        public string MaskedValue
        {
            get { return amUser.MaskedValue; }
        }

        /// <summary>
        /// Joins the two values with a comma, for example address "1F" and don't-care "00" give
        /// "1F,00", the form stored in the cell's Tag.
        /// </summary>
        public string CurrentValues
        {
            get { return amUser.AddressValue + "," + amUser.DontCareValue; }
        }

        /// <summary>
        /// Writes straight to the control; the cell's text and Tag are not touched.
        /// </summary>
        public void ResetValues(string addrValue, string dontCareValue)
        {
            amUser.AddressValue = addrValue;
            amUser.DontCareValue = dontCareValue;
        }

        public bool IsShowingBitmap
        { 
            get
            {
                return (amUser.bitmapForm != null);
            }
        }
    }
}
