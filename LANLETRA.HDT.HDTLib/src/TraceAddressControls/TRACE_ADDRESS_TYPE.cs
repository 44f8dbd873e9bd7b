/*
 * Kinds of trace address, numbered 0 through 7.
 */
namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
	public enum TRACE_ADDRESS_TYPE
	{
		USER_DEFINED = 0,
		TRACE_BUFFER_BASE,
		TRACE_BUFFER_OFFSET,
		TRACE_BUFFER_LIMIT,
		TRACE_BUFFER_PLUS,
		TRACE_BUFFER_MINUS,
		/// <summary>
		/// INVALID takes -1, outside the 0-7 range.
		/// </summary>
		INVALID=-1,
		STOPADDRESS_TYPE_LINEAR = 6, STOPADDRESS_TYPE_PHYSICAL = 7
		
	};



}
