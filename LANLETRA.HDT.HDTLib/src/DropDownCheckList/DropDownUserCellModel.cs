/*
 * Puts a DropDownUser into a grid drop-down cell. The model holds the control, and its renderer
 * places it in the drop-down container and sizes the container to it. The renderer writes
 * CheckedText into the cell only when the list closes through OK.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib.DropDownCheckList
{
    /// <summary>
    /// A drop-down cell whose drop-down is a DropDownUser check list; the cell text is the checked
    /// choices joined by ", ".
    /// </summary>
    public class DropDownUserCellModel : GridDropDownCellModel
    {
        internal DropDownUser ddUser;

        protected DropDownUserCellModel(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }

        public DropDownUserCellModel(GridModel grid, DropDownUser ddUser): base(grid)
        {
            this.ddUser = ddUser;
        }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new DropDownUserCellRenderer(control, this);
        }
    }

    public class DropDownUserCellRenderer : GridDropDownCellRenderer
    {
        internal DropDownUser ddUser;

        public DropDownUserCellRenderer(GridControlBase grid, GridCellModelBase cellModel): base(grid, cellModel)
        {
            // The renderer uses the model's control, so every renderer of this model shows the
            // same instance.
            ddUser = ((DropDownUserCellModel)this.Model).ddUser;
            AddButton(new GridCellComboBoxButton(this));
            this.DisableTextBox = true;
            // OK and Cancel close the current cell's drop-down as Done or Canceled, which
            // DropDownContainerCloseDropDown below tells apart.
            ddUser.UserControlSave += delegate { Grid.CurrentCell.CloseDropDown(PopupCloseType.Done); };
            ddUser.UserControlCancel += delegate { Grid.CurrentCell.CloseDropDown(PopupCloseType.Canceled); };
        }

        protected override void InitializeDropDownContainer()
        {
            base.InitializeDropDownContainer();
            this.DropDownContainer.Controls.Add(this.ddUser);
        }

        public override void DropDownContainerShowingDropDown(object sender, CancelEventArgs e)
        {
            // The checks follow the cell text each time the list drops down.
            ddUser.CheckedText = Grid.Model[RowIndex, ColIndex].Text;
            // The container takes the control's size, which the control's constructor worked out
            // from the choices.
            this.DropDownContainer.Size = ddUser.Size;
            base.DropDownContainerShowingDropDown(sender, e);
        }

        public override void DropDownContainerCloseDropDown(object sender, PopupClosedEventArgs e)
        {
            // On Cancel, or when NotifyCurrentCellChanging returns false, the cell value is left
            // as it was.
            if (e.PopupCloseType == PopupCloseType.Done && this.NotifyCurrentCellChanging())
            {
                this.ControlValue = ddUser.CheckedText;
                this.NotifyCurrentCellChanged();
            }
            base.DropDownContainerCloseDropDown(sender, e);
        }
    }
}
