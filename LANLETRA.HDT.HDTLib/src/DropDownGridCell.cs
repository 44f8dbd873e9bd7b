using System.Runtime.Serialization;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// A Cell that implements a combo drop down where a Syncfusion grid control can be added to the drop down
    /// </summary>
    public class DropDownGridCellModel : GridDropDownGridCellModel
    {
        GridControlBase _embbeddedGrid = null;
        public GridControlBase EmbeddedGrid
        {
            get
            {
                // Created lazily so a model that is never given a grid still has an embedded
                // control.
                if (_embbeddedGrid == null)
                    _embbeddedGrid = new GridControlBaseImp(); //default embedded control to Syncfusion Grid
                return _embbeddedGrid;
            }
            set { _embbeddedGrid = value; }
        }
        protected DropDownGridCellModel(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        public DropDownGridCellModel(GridModel grid)
            : base(grid) { }
        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new DropDownGridCellRenderer(control, this);
        }
    }


    public class DropDownGridCellRenderer : GridDropDownGridCellRenderer
    {
        GridControlBase grid;
        public DropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
        {
            // Text cannot be typed into the cell; values come only from the drop-down grid.
            this.DisableTextBox = true;
            this.DropDownButton = new GridCellComboBoxButton(this);
            // Left empty here and taken from the model in OnInitialize, because the model's grid
            // can be replaced after the renderer is made.
            this.grid = null;
        }

        /// <summary>
        /// Method which is used to Initialize the Cell Renderer
        /// </summary>
        protected override void OnInitialize(int rowIndex, int colIndex)
        {
            this.grid = ((DropDownGridCellModel)Model).EmbeddedGrid;
            grid.Dock = DockStyle.Fill;
            base.OnInitialize(rowIndex, colIndex);
        }

        /// <summary>
        /// Intializes the Drop Down Container - which is the container for the embedded control
        /// </summary>
        protected override void InitializeDropDownContainer()
        {
            base.InitializeDropDownContainer();
            // Dialog keys such as Enter and Escape go to the embedded grid instead of closing the
            // drop-down.
            this.DropDownContainer.IgnoreDialogKey = true;
        }

        /// <summary>
        /// Overridden to provide the embedded control for the Cell
        /// </summary>
        protected override System.Windows.Forms.Control CreateInnerControl(out GridControlBase grid)
        {
            grid = this.grid;
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            // Turning off validation keeps focus changes inside the drop-down from triggering
            // validation of the grid.
            grid.CausesValidation = false;
            return grid;
        }
    }
}
