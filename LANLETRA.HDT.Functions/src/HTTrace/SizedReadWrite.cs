/*
 * Decodes coherent sized read and write commands into source and destination unit and node, source
 * tag, compat bit, mask count and a 4-byte-aligned address from bits 63:32 and 31:26. The name
 * from GetSizedName picks the encode range. The routing and coherent-data strings are built from
 * the same fields.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class SizedReadWrite : HTTraceEntry
	{
		private byte m_srcunit     = 0;
		private byte m_srcnode     = 0;
		private byte m_dstunit     = 0;
		private byte m_dstnode     = 0;
		private byte m_compat      = 0;
		private byte m_maskcount   = 0;

		public SizedReadWrite(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress,
			string name) 
			: 
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			m_srcunit          =(byte)bits64(qwd, 7,6);
			m_srcnode          =(byte)bits64(qwd, 10,8);
			m_dstunit          =(byte)bits64(qwd, 12, 11);
			m_dstnode          =(byte)bits64(qwd, 15, 13);
			m_srctag           =(byte)bits64(qwd, 20, 16);
			m_compat           = bitn64(qwd, 21);
			m_maskcount        =(byte) bits64(qwd, 25, 22);

			m_addressStart     = 26;
			m_address          = makeAddress((uint)  bits64(qwd, 63, 32), 
				(uint)  bits64(qwd, 31, (byte)m_addressStart), 6);
			m_hasAddressField  = true;
			m_commandName      = name;

			m_routeInfo        = GetRouting(m_srcunit, m_dstunit, 
				m_srcnode, m_dstnode, m_srctag);

			// Read names cover codes 16 to 31. Write names containing "Non-posted" cover 8 to 15,
			// and other writes cover 40 to 47, matching command bit 5 clear or set.
			if (name.StartsWith(RdSized))
			{
				m_commandRangeStart = 16;
				m_commandRangeStop  = 31;
			}
			else if (name.StartsWith(WrSized))
			{
				if (name.IndexOf(NonPosted) > -1)
				{
					m_commandRangeStart = 8;
					m_commandRangeStop  = 15;
				}
				else 
				{
					m_commandRangeStart = 40;
					m_commandRangeStop  = 47;
				}
			}
			m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + 
				", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + 
				m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
		}

		public override string GetPacketDefinition()
		{
			string desc;
			desc  = "Compat="    + m_compat.ToString("X");
			desc += ", MaskCount="  + m_maskcount.ToString("X");
			return desc;
		}
	}
}
