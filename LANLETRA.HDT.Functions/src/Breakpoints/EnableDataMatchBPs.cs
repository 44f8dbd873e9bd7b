/*
 * Four decimal-string codes, 0 to 3, in the same string form as HWBreakpointType and
 * BreakpointLength.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for EnableDataMatchBPs.
	/// </summary>
	public class EnableDataMatchBPs
	{
            public const string OnlyAddrMatch = "0"; // Existing
            public const string OnlyDataMatch = "1";
            public const string AddrDataMatch = "2";
            public const string AddrDataMismatch = "3";
	}
}
