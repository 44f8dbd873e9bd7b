/*
 * Represents a data quadword that follows a command. Its display shows the whole quadword as 16
 * hex digits instead of a command name, and leaves the source tag blank.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class DataPacket : HTTraceEntry
	{
		public DataPacket(ulong qwd, 
			byte controlByte, 
			byte ncLdtPorts, 
			int htNode, 
			ulong physicalAddress)
			: 
			base( qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
		{
			m_commandName = "Data";
		}
		public override string GetPacketDefinition()
		{
			return "";
		}
		public override string CommandNameField
		{
			get
			{
				return "data= " + Quadword.ToString("X16");
			}
		}
		public override string SourceTag
		{
			get {return "";}
		}
	}
}
