/*
 * Grid drop-down cell model that holds one AddressMask control and passes it, through
 * CreateRenderer, to each AddrMaskUserCellRenderer it builds; that renderer hosts the control in
 * the cell's drop-down and writes its value back.
 */
using Syncfusion.Windows.Forms.Grid;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.HTTrace
{
    public class AddrMaskUserCellModel : GridDropDownCellModel
    {
        internal AddressMask amUser;

        protected AddrMaskUserCellModel(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }

        public AddrMaskUserCellModel(GridModel grid, AddressMask amUser): base(grid)
        {
            this.amUser = amUser;
        }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new AddrMaskUserCellRenderer(control, this);
        }
    }
}
