/*
 * Holds a single shared view of the target system: Current builds it on first use by connecting
 * through JTagLib, reading CPU IDs, matching each against DataStore records and creating one Node
 * per match. Platform-based registers are bound to the first node's mask, and Status records a
 * communication failure or an unknown CPU. The other members find nodes and cores by index or mask
 * and return the HT device collection.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Functions.PCB
{
	public class Platform
	{
		private RegisterList m_registerList;
		private ArrayList m_nodes = new ArrayList();
		private PlatformStatus m_status;

		private Platform() {} //prevent instantiation

		#region PROPERTIES
		public ArrayList NodeList { get{ return m_nodes; } }
		public Node this[int i]
		{
			get
			{
				if ( i < m_nodes.Count )
					return (Node)m_nodes[i];
				System.Console.WriteLine( "ERROR: Node returned NULL" );
				return null;
			}
		}
		/// <summary>
		/// Returns null with a console message when the node index is out of range; an out-of-range
		/// core index is handled the same way by the Node indexer.
		/// </summary>
		public Core this[int node, int core]
		{
			get
			{
				if ( node < m_nodes.Count )
				{
					Node n = (Node)m_nodes[node];
					if(n != null)
						return n[core];
					System.Console.WriteLine( "ERROR: Core returned NULL" );
					return null;
				}
				System.Console.WriteLine( "ERROR: Core returned NULL" );
				return null;

			}
		}
		public int Count { get { return m_nodes.Count; } }
		/// <summary>
		/// Element i holds the core count of node i.
		/// </summary>
		public int[] CoresPerNode
		{
			get
			{
				int[] arrCores = new int[m_nodes.Count];
				for(int i = 0; i <  m_nodes.Count; i++)
				{
					arrCores[i] = ((Node)m_nodes[i]).Count;
				}
				return arrCores;
			}
		}
		public RegisterList RegisterArray { get{ return m_registerList; } }
		#endregion

		#region PUBLIC STATIC METHODS
		private static Platform platform = null;

		/// <summary>
		/// Lazy creation without locking; the first caller triggers the JTAG connection and
		/// database read.
		/// </summary>
		public static Platform Current
		{
			get
			{
				if(platform != null)
					return platform;

				// Create also stores the new instance when nodes were found, so later calls return it.
				return Create();;
			}
		}
		#endregion

		#region STATIC METHODS
		private static Platform Create()
		{
			// If the connection fails, this one-entry array of 0 is passed on to the DataStore.
			UInt32[] cpus = new UInt32[] {0};
			platform = new Platform();
			
			platform.m_status = PlatformStatus.SUCCESS;

			//Connect to the target
			if ( JTagLib.Current.ConnectToTarget() )
			{	
				//If it connects, get a list of CPUIDs
				cpus = JTagLib.Current.GetCpuIds();
			}
			else
			{
				platform.m_status = PlatformStatus.COMMUNICATION_ERROR;
			}
			
			//Read the database with these CPUIDs
			DataStore dataStore = DataStore.Create(cpus);

			// Set after the connection check, so an unknown CPU replaces a COMMUNICATION_ERROR
			// status.
			if(dataStore.UnknownCPU)
			{
				platform.m_status = PlatformStatus.UNKNOWN_CPU;
			}

			//Build the platform from the specific cpus that were found
			for(byte i=0; i<cpus.Length; i++)
			{
				bool cpuFound = false;
				
				//the same cpuID can be in the db file more than once 
				//(I.E. different rinvkeys designate 939 pin Santa Ana and 939 pin Troy)
				foreach(CpuRec foundRec in dataStore.m_cpuRecordArray)
				{
					// Only the first record with a matching CPU ID is used, even when several
					// share it.
					if ( Convert.ToInt32( foundRec.CPUId,16 ) == cpus[i] )
					{
						cpuFound = true;
						// Position i in the CPU ID list is the cpuIndex from which Node asks
						// JTagLib for core masks.
						platform.m_nodes.Add(new Node(dataStore, i, foundRec));
						break;
					}
				}
				if(!cpuFound)
					Logger.log.Error("Error: CPU ID was not found in dataStore array. This should never happen");
			}

			// With no nodes the static field is cleared, so the next Current call tries to connect
			// again, while this caller still gets the instance and its Status.
			if(platform.Count == 0)
			{
				Platform incomplete = platform;
				platform = null;
				return incomplete;
			}

			//Create nodebased registers
			platform.m_registerList = RegisterList.CreateRegisterList(dataStore.m_registerDataArray,REG_DEPENDENT.PLATFORM_BASED,platform[0].NodeMask);
			platform.GetAllHTDevices(0);
			return platform;
		}

		/// <summary>
		/// Rebinds every platform-based register to the given node's mask; an index at or past
		/// Count does nothing.
		/// </summary>
		public void ResetRegisterMask(int processorId)
		{
			if(processorId < Count)
			{
				foreach(Register register in m_registerList.Registers)
				{
					register.ChangeCpuMask(platform[processorId].NodeMask);	
				}
			}
		}

		/// <summary>
		/// Scans every core of every node; if several share the mask the last one found wins, and
		/// null means no match.
		/// </summary>
		public Core GetCore(ulong mask)
		{
			Core foundCore = null;
			foreach(Node node in NodeList)
			{
				foreach(Core core in node.Cores)
				{
					if(core.CoreMask == mask)
					{
						foundCore = core;
					}
				}
			}
			return foundCore;
		}

		public ArrayList GetAllHTDevices(int nodeNumber)
		{
			try
			{
				// HT devices are created only when none exist yet and the node's RevKey is at
				// least 80000; otherwise the existing collection is returned, and any exception is
				// logged and gives null.
				if ((PCIDeviceFactory.HTDeviceCollection == null) && ( (m_nodes[nodeNumber] as Node).RevKey >= 80000 ))
					return PCIDeviceFactory.CreateHTDevices(nodeNumber);
				return PCIDeviceFactory.HTDeviceCollection;
			}
			catch(Exception ex)
			{
				Logger.log.Error(ex.Message.ToString());
				return null;
			}
		}
		public PlatformStatus Status {get{return m_status;} }
		#endregion
	}
}
