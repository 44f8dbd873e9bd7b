/*
 * Represents one processor found on the target, built from its DataStore CpuRec. The constructor
 * takes the JTAG mask of the first core as the node mask, builds node-based registers with it,
 * then creates one Core per NumCMPs, each with its own mask. Read-only properties expose CpuRec
 * fields, and the indexer returns cores by position.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.PCB
{
	#region NODE_CLASS
	public class Node
	{
		private RegisterList m_registerList;
		private ArrayList cores = new ArrayList();
		private CpuRec cpuRec;
		private UInt64 cpuMask;

		public int NumberPins { get { return cpuRec.NumPins; } }
		public string Name { get { return cpuRec.ProcName; } }
		public byte Family { get { return cpuRec.FamilyId; } }
		public UInt64 NodeMask { get { return cpuMask; } }
		public byte RevId { get { return cpuRec.RevId; } }
		public int RevKey { get { return cpuRec.RevKey; } }
		public PROCESSOR_DIE_ID DieId { get { return (PROCESSOR_DIE_ID)cpuRec.DieId;} }
		/// <summary>
		/// Parses the record's CPU ID string as hexadecimal; a non-hex string throws
		/// FormatException.
		/// </summary>
		public UInt32 CPUId { get{ return Convert.ToUInt32(cpuRec.CPUId,16); } }

		#region CONSTRUCTORS
		internal Node(DataStore dataStore, int cpuIndex, CpuRec cpuRec)
		{		
			this.cpuRec = cpuRec;
			// The mask for core index 0 doubles as the node mask used by node-based registers and
			// by Platform.
			cpuMask = JTagLib.Current.GetCpuMask(cpuIndex,0);

			// Now create the node based registers
			this.m_registerList = RegisterList.CreateRegisterList(dataStore.m_registerDataArray,this.cpuRec.RevKey, REG_DEPENDENT.NODE_BASED, cpuMask);
			// Now create each core
			for(int i=0; i<cpuRec.NumCMPs; i++)
			{
				UInt64 coreMask = JTagLib.Current.GetCpuMask(cpuIndex,i);
				// cpuRec must already be set here, because Core.Create reads this node's DieId and
				// revision data while the constructor is still running.
				cores.Add(Core.Create(dataStore,coreMask,this.cpuRec.RevKey,this));
			}
		}
		#endregion
		#region PROPERTIES
		public ArrayList Cores { get{ return cores; } }
		/// <summary>
		/// An index at or past Count writes a console message and returns null; a negative index
		/// reaches ArrayList and throws ArgumentOutOfRangeException.
		/// </summary>
		public Core this[int i]
		{
			get
			{
				if ( i < cores.Count )
					return (Core)cores[i];
				System.Console.WriteLine( "ERROR: Core returned NULL" );
				return null;
			}
		}
		public int Count { get { return cores.Count; } }
		public RegisterList RegisterArray { get{ return m_registerList; } }
		#endregion
	}
	#endregion
}
