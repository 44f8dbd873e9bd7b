using System.Windows.Forms;

using LANLETRA.HDT.Common;
using LANLETRA.HDT.Core.Features;
using LANLETRA.HDT.Utility;
using Keys = LANLETRA.HDT.Utility.Keys;
using LANLETRA.HDT.Utility.ScriptConsole.Core.Evaluation;
using LANLETRA.HDT.Utility.ScriptConsole;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Callback reporting a grid row's evaluated condition result; the result is untyped, so
	/// handlers must check its type.
	/// </summary>
	public delegate void UpdateResultHandler(int row, object IfExprn);

}
