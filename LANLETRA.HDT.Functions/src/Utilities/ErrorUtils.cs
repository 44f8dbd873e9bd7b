using System;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Utilities
{
	/// <summary>
	/// Address types handed to the probe's HDT_Read and HDT_Write calls.
	/// </summary>
	public class ErrorUtils
	{
		public class HDTAccessType
		{
			public const byte AccessTypePhysical = JTagLibWrapper.ADDRTYPE_MEM;
		}
	}
}
