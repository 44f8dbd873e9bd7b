/*
 * A text box cell model whose one change is that CreateRenderer hands out HDTViewCellRenderer, so
 * cells using this model get masked key handling, copy and paste; the serialization constructor
 * only forwards to the base.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace LANLETRA.HDT.HDTLib 
{
	//Extension for the default cell models to support data type criteria
	#region class HDTViewCell
	public class HDTViewCell : GridTextBoxCellModel
	{
		//-----------------------------------------------------
		#region Constructors and Destructors
		protected HDTViewCell(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	
		public HDTViewCell(GridModel grid) : base(grid)
		{
		}
		#endregion

		//-----------------------------------------------------
		#region Create Renderer
		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			// A new renderer is built per grid control, linked back to this model.
			return new HDTViewCellRenderer(control, this);
		}
		#endregion
	}
	#endregion
}
