/*
 * An entry type that spans every command code from 0 to 63. It builds its address from quadword
 * bits 63:32 and 31:26 into a 4-byte-aligned value.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class AllCommand : HTTraceEntry
	{
		public AllCommand(
			ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress)
			: 
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			m_commandName = "All Commands";
			m_commandRangeStart = 0;
			m_commandRangeStop  = 63;
			
			m_addressStart = 26;
			m_address      = makeAddress((uint)bits64(qwd, 63, 32), 
				(uint)bits64(qwd, 31, (byte)m_addressStart), 6);
			m_hasAddressField = true;
		}
	}
}
