/*
 * Entry holding a timestamp quadword. SetAsOutOfOrderTSC sets the text that GetPacketDefinition
 * appends at the end of ToString.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class Timestamp : HTTraceEntry
	{
		private string desc = "";
		public Timestamp(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress)
			:
			base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			// Storing the quadword as Timestamp also sets validTimestamp, so AssignTimestamps
			// stops walking back at this entry.
			Timestamp = qwd;
			m_routeInfo = "";
		}
		public void SetAsOutOfOrderTSC(bool outOfOrder)
		{
			if (outOfOrder)
			{
				desc = "*** Out of order timestamp ***";
			}
			else 
			{
				desc = "";
			}
		}
		public override string GetPacketDefinition()
		{
			return desc;
		}
		public override string CommandNameField
		{
			get {return "";}
		}
		public override string SourceTag
		{
			get {return "";}
		}
	}
}
