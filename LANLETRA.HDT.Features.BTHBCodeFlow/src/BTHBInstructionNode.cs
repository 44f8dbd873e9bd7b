using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	/// <summary>
	/// Intrusction node to be used by the BTHB Code Flow Feature
	/// </summary>
	/// 
	[Serializable()]
	public class BTHBInstructionNode : InstructionNode, ISerializable
	{
		/// <summary>
		/// List of the attributes of entries, 8-bit field.
		/// </summary>
		public enum ATTR_BIT
		{
			/// <summary>Display Entry Offset</summary>
			DISPLAY_ENTRY_OFFSET = 0,
			/// <summary>Is this a conditional bracnh</summary>
			BRANCH_TAKEN = 1
		}

		/// <summary>Entry attributes.</summary>
		protected byte m_attributes ;

		/// <summary>The index of the Entry</summary>
		protected int m_entryIdx ;

		/// <summary>If this is an instruction within a branch loop</summary>
		protected int m_loopCount ;

		/// <summary>MemObject's index</summary>
		protected int m_memObjIdx ;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public BTHBInstructionNode()
		{
			// Both attribute bits start cleared, so a new node neither shows its entry offset nor
			// reports a taken branch until the controller sets them.
			m_attributes = 0 ;
			m_loopCount  = 0 ;
		}

		/// <summary>
		/// Constructor.  Reconstructing constructor.
		/// </summary>
		public BTHBInstructionNode(SerializationInfo info, StreamingContext context)
			: base( info, context)
		{
			// The key names and types must match those written in GetObjectData exactly, or
			// deserialization throws.
			m_attributes = (byte)  info.GetValue("m_attributes", typeof(byte));
			m_entryIdx   = (int)   info.GetValue("m_entryIdx",   typeof(int));
			m_loopCount  = (int)   info.GetValue("m_loopCount",  typeof(int));
			m_memObjIdx  = (int)   info.GetValue("m_memObjIdx",  typeof(int));
		}

		/// <summary>
		/// Required function
		/// </summary>
		/// <param name="info">SerializationInfo instance for sterialization</param>
		/// <param name="context">StreamingContext instance for serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base state is written first so the reconstructing constructor can restore it
			// through base(info, context) before reading these fields.
			base.GetObjectData( info, context);
			info.AddValue("m_attributes", m_attributes);
			info.AddValue("m_entryIdx",   m_entryIdx);
			info.AddValue("m_loopCount",  m_loopCount);
			info.AddValue("m_memObjIdx",  m_memObjIdx);
		}

		/// <summary>
		/// Property to get or set if to display the entry offset.
		/// </summary>
		public bool DisplayEntryOffset
		{
			get
			{
				// Start and end bit are both DISPLAY_ENTRY_OFFSET, so this reads the single bit 0
				// of m_attributes.
				return ( HDTUtilities.GetBitsValue(m_attributes, (int) ATTR_BIT.DISPLAY_ENTRY_OFFSET, (int) ATTR_BIT.DISPLAY_ENTRY_OFFSET) != 0) ;
			}

			set 
			{
				if (value == true)
				{
					HDTUtilities.SetBitsValue(ref m_attributes, 
						(int) ATTR_BIT.DISPLAY_ENTRY_OFFSET, 
						(int) ATTR_BIT.DISPLAY_ENTRY_OFFSET, 
						1) ;
				}
				else
				{
					HDTUtilities.SetBitsValue(ref m_attributes, 
						(int) ATTR_BIT.DISPLAY_ENTRY_OFFSET, 
						(int) ATTR_BIT.DISPLAY_ENTRY_OFFSET, 
						0) ;
				}
			}
		}

		/// <summary>
		/// Property to get or set if the branch taken status
		/// </summary>
		public bool BranchTaken
		{
			get
			{
				// A single-bit field at bit 1; it is meaningful only for nodes the controller
				// marked as conditional branches.
				return ( HDTUtilities.GetBitsValue(m_attributes, (int)ATTR_BIT.BRANCH_TAKEN, (int)ATTR_BIT.BRANCH_TAKEN) != 0) ;
			}

			set 
			{
				if (value == true)
				{
					HDTUtilities.SetBitsValue(ref m_attributes, 
						(int) ATTR_BIT.BRANCH_TAKEN, 
						(int) ATTR_BIT.BRANCH_TAKEN, 
						1) ;
				}
				else
				{
					HDTUtilities.SetBitsValue(ref m_attributes, 
						(int) ATTR_BIT.BRANCH_TAKEN, 
						(int) ATTR_BIT.BRANCH_TAKEN, 
						0) ;
				}
			}
		}
		/// <summary>
		/// Property to get or set the entry's index.
		/// </summary>
		public int EntryIndex
		{
			get{return m_entryIdx ;}

			set{m_entryIdx = value ;}
		}
		/// <summary>
		/// Property to get or set the looping's count.
		/// </summary>
		public int LoopCount
		{
			// A value of -1 marks the first instruction of a new trace, 0 means outside a loop,
			// and 1 or more counts passes through a loop.
			get{return m_loopCount ;}

			set{m_loopCount = value ;}
		}
		
		/// <summary>
		/// Property to get or set the MemObject's index.
		/// </summary>
		public int MemObjIdx
		{
			// Index into the controller's memory object list; it is used after deserialization to
			// reattach DisasmDataObj, so it must stay valid for that list.
			get{return m_memObjIdx ;}

			set{m_memObjIdx = value ;}
		}
	
	}
}
