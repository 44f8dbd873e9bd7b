/*
 * Entry for command code 0, which carries no address or routing. Its encode range is 0..0, and its
 * source tag and packet definition are blank.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class NOP : HTTraceEntry
	{
		public NOP(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress)
			: 
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			m_commandName       = "NOP";
			m_routeInfo         = "";
			m_commandRangeStart = 0;
			m_commandRangeStop  = 0;
		}
		public override string GetPacketDefinition()
		{
			return "";
		}
		public override string SourceTag
		{
			get {return "";}
		}
	}
}
