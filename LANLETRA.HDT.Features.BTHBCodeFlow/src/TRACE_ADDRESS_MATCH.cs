namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	/// <summary>
	/// Event kinds that colour a code-flow row, matched against the tag of the row's trace entry
	/// (the tag numbers of BTHB_ENTRY_TAG).
	/// </summary>
	public enum TRACE_ADDRESS_MATCH
	{
		COND_BRANCH = 1,
		IBS = 3,
		INTR_INT3 = 4,
		SMI = 6,
		DR = 11
	}
}
