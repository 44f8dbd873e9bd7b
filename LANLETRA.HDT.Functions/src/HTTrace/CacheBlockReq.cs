/*
 * Decodes coherent cache-block request quadwords into source and destination unit and node, a
 * source tag and an 8-byte-aligned address. It then builds a routing string and a coherent-data
 * summary from those fields. The command name passed in by HTTraceEntry.CreateNewEntry also picks
 * the single command code this entry reports as its encode range.
 */
using System;
namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class CacheBlockReq : HTTraceEntry
	{
		private byte m_srcunit   = 0;
		private byte m_srcnode   = 0;
		private byte m_dstunit   = 0;
		private byte m_dstnode   = 0;

		public CacheBlockReq(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress,
			string name) 
			: 
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			m_srcunit              = (byte)bits64(qwd, 7,6);
			m_srcnode              = (byte)bits64(qwd, 10,8);
			m_dstunit              = (byte)bits64(qwd, 12, 11);
			m_dstnode              = (byte)bits64(qwd, 15, 13);
			m_srctag               = (byte)bits64(qwd, 20, 16);
			// The low address part is bits 31:27, which is five bits, so makeAddress shifts the
			// result left by 3 and the address comes out 8-byte aligned.
			m_addressStart         = 27;
			m_address              = makeAddress((uint)  bits64(qwd, 63, 32), 
				(uint)  bits64(qwd, 31, (byte)m_addressStart), 5);
			m_hasAddressField      = true;
			m_commandName          = name;
			
			m_routeInfo            = GetRouting(m_srcunit, m_dstunit, m_srcnode, 
				m_dstnode, m_srctag);
			// The == comparisons match string values, not references. A name outside these six
			// leaves the encode range at 0..0.
			if (name == VicBlk)
			{
				m_commandRangeStart = 1;
				m_commandRangeStop  = 1;
			}
			else if (name == ValidateBlk)
			{
				m_commandRangeStart = 3;
				m_commandRangeStop  = 3;
			}
			else if (name == CtoD)
			{
				m_commandRangeStart = 7;
				m_commandRangeStop  = 7;
			}
			else if (name == RdBlk)
			{
				m_commandRangeStart = 4;
				m_commandRangeStop  = 4;
			}
			else if (name == RdBlkS)
			{
				m_commandRangeStart = 5;
				m_commandRangeStop  = 5;
			}
			else if (name == RdBlkMod)
			{
				m_commandRangeStart = 6;
				m_commandRangeStop  = 6;
			}
			m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + 
				", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + 
				m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
		}

		public override string GetPacketDefinition()
		{
			return "";
		}
	}
}
