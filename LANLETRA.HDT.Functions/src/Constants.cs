using System;

namespace LANLETRA.HDT.Functions
{
	/// <summary>
	/// Sealed holder of shared numeric and string constants; nothing here is computed.
	/// </summary>
	public sealed class Constants
	{
		//************* CONSTANTS **************

		public const byte	QWORD_BITS       = 64;
		public const byte	DWORD_BITS       = 32;
		public const byte	WORD_BITS        = 16;
		public const byte	BYTE_BITS        = 8;
		public const uint ADDR_1M					= 0x000FFFFF;

		// 4G Address Mask

		public const uint	ADDR_4G					= 0xFFFFFFFF;

		// Deadbeef 32- and 64-bit

		public const ulong	DEADBEEF_64				= 0xdeadbeefdeadbeef;	// 64-bit
		public const uint	DEADBEEF_32				= 0xdeadbeef;			// 32-bit

		// Private MSR Regions

		public const uint   SEMI_PRIVATE_MSR_LOW	= 0xC0011000;
		public const uint   SEMI_PRIVATE_MSR_HIGH	= 0xC0011FFF;
		public const uint   PRIVATE_MSR_LOW			= 0xC0012000;
		public const uint   PRIVATE_MSR_HIGH		= 0xC0012FFF;

		public const string BugReportURL			= "mailto:support@debugtools.example";

		public const string LegalAgreementURL		= "HDT_NDA_GR_SLA.rtf";

		// Memory sizes, mask

		public const ulong	NUM_4KBYTES				= 0x1000;				// 4K bytes:  0000 0000 0000 0000 0001 0000 0000 0000
		/// <summary>
		/// Clearing the low 12 bits aligns an address down to its 4K page: 0x12345 becomes 0x12000.
		/// </summary>
		public const ulong	UL_MASK_4KADDR			= 0xFFFFFFFFFFFFF000;	// UL mask to extract physical address: 1111 0000 0000 
		public const uint	UI_MASK_4KADDR			= 0xFFFFF000;			// UI mask to extract physical address: 1111 0000 0000 
		public const ulong	LANLETRA64_TBL_BASE_ADDR     = 0x000FFFFFFFFFF000;
	}
}
