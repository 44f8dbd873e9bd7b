/*
 * Decodes sized reads and writes seen on non-coherent ports. Here the quadword carries sequence
 * ID, unit ID, PassPW, compat and mask-count fields instead of node numbers. Routing is shown as
 * unit, tag and sequence ID. The command name picks the encode range the same way as the coherent
 * sized entry does.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class NCSizedReadWrite : HTTraceEntry
	{
		private byte m_seqid     = 0;
		private byte m_unitid    = 0;
		private byte m_passpw    = 0;
		private byte m_compat    = 0;
		private byte m_maskcount = 0;

		public NCSizedReadWrite(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress,
			string name) 
			: 
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{

			// The sequence ID takes bits 7:6 as its high two bits and bits 14:13 as its low two;
			// for example, 2 and 1 give (2 << 2) + 1 = 9.
			m_seqid                 = (byte) ((bits64(qwd, 7,6) << 2) + bits64(qwd, 14, 13));
			m_unitid                = (byte) bits64(qwd, 12, 8);
			m_passpw                = bitn64(qwd, 15);
			m_srctag                = (byte) bits64(qwd, 20, 16);
			m_compat                = bitn64(qwd, 21); 
			m_maskcount             = (byte) bits64(qwd, 25, 22);
			

			m_addressStart          = 26;
			m_address               = makeAddress((uint) bits64(qwd, 63, 32), 
				(uint) bits64(qwd, 31, (byte)m_addressStart), 6);
			m_hasAddressField       = true;
			m_commandName           = name;

			m_routeInfo             = GetNCRouting(m_unitid, m_srctag, m_seqid);
			if (name.StartsWith(RdSized))
			{
				m_commandRangeStart = 16;
				m_commandRangeStop  = 31;
			}
			// Deal with the overloading, since WrSized and WrSizedNonPosted have the same
			// bits set to differentiate - The Nonposted control bit to differentiate
			else if (name.StartsWith(WrSized))
			{
				// Posted names contain "Posted" but not "Non-posted", so this test separates the
				// two kinds of write.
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
		}
	
		public override string GetPacketDefinition()
		{
			string desc;
			desc = "SeqID="    + m_seqid.ToString("X");
			desc += ", UintID="  + m_unitid.ToString("X");
			desc += ", PassPW="  + m_passpw.ToString("X");
			desc += ", Compat="  + m_compat.ToString("X");
			desc += ", MaskCount=" + m_maskcount.ToString("X");
			return desc;
		}
	}
}
