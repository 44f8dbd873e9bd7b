/*
 * Declares a callback delegate type that takes a row index and an object value and returns
 * nothing.
 */
using System.Windows.Forms;


namespace LANLETRA.HDT.Features.EventsTrigger
{
	public delegate void UpdateResultHandler(int row, object IfExprn);

}
