using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	/// <summary>
	/// Memory disassembly object to be used by the BTHB Code Flow Feature
	/// </summary>
	[Serializable()]
	public class BTHBCodeFlowMemObj : MemDisasmObj, ISerializable
	{
		/// <summary>
		/// For saving the trace entry history fields, including: PG, PE, VM, D, L, LMA
		/// </summary>
		private uint   m_historyFields = 0 ;

		/// <summary>
		/// Constructor.
		/// </summary>
		public BTHBCodeFlowMemObj()
		{
		}

		/// <summary>
		/// Constructor.  Reconstructing constructor.
		/// </summary>
		public BTHBCodeFlowMemObj(SerializationInfo info, StreamingContext context)
			: base( info, context)
		{
			// This must pair with the key written in GetObjectData; an archive without it throws
			// here.
			m_historyFields = (uint)   info.GetValue("m_historyFields", typeof(uint));
		}

		/// <summary>
		/// Required function
		/// </summary>
		/// <param name="info">SerializationInfo instance for sterialization</param>
		/// <param name="context">StreamingContext instance for serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData( info, context);
			info.AddValue("m_historyFields", m_historyFields);
		}
		/// <summary>
		/// Property to get or se tthe history fields.
		/// </summary>
		public uint HistoryFields
		{
			// Packed operating mode bits as built by GetHistoryFields. Lookups reuse a cached
			// object only when this matches the current mode, so the same address seen in
			// different modes is disassembled separately.
			get{return m_historyFields ;}
			set{m_historyFields = value ;}
		}
	}
}
