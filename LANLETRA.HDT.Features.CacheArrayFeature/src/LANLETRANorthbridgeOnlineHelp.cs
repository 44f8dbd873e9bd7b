using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.PCB;

using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
	/// <summary>
	/// Controller for all Cache Arrays
	/// </summary>
	public class CacheArrayController : IHDTController
	{
		/// <summary>
		/// Indexed [node][core] to match the platform layout. Every core holds its own CacheArray
		/// for the same cache ID.
		/// </summary>
		private CacheArray[][] m_cacheArray;
		/// <summary>
		/// Everything that is saved and reloaded lives here. The other fields only track the state
		/// of the read or write in progress.
		/// </summary>
		private CAControllerData m_controllerData;
		private int m_startIndex;
		private int m_currentIndex;
		private int m_currentWay;
		private int m_node;
		private int m_core;
		private int m_indexes;
		private ArrayList m_ways;

		// Write
		private ArrayList m_writeData;
		/// <summary>
		/// Number of write chunks needed to cover m_writeData once for a single core. The write
		/// delegate uses it to tell which chunk of which core a work unit is.
		/// </summary>
		private int m_workIncrementsPerCore;

		private bool m_useSPB;
		public bool UseSPB { set { m_useSPB = value; } }

		/// <summary>
		/// Entries sent per BatchWrite call, which is also one unit of write progress.
		/// </summary>
		private int m_workIncrement = 5;
		private bool m_writeDirty;
		/// <summary>
		/// Indexes read per read work unit. It is set in InitializeController to 8, or to 1 when
		/// the array has banks.
		/// </summary>
		private int m_indexIncrement;

		/// <summary>
		/// Constructor.
		/// Initialize data specific to this controller
		/// </summary>
		/// <param name="cacheId">Cache ID of cache array this controller handles</param>
		public CacheArrayController(int cacheId)
		{
			m_useSPB = false;
			InitializeController(cacheId);
		}

		/// <summary>
		/// Builds one empty data list and one CacheArray per core on every node. It takes the
		/// shared layout (fields, sizes, limits) from node 0 core 0, so it needs at least one node
		/// with at least one core, and it assumes all cores share that layout.
		/// </summary>
		private void InitializeController(int cacheId)
		{
			Platform p = Platform.Current;
			m_controllerData = new CAControllerData();

			// Store the cache ID in the controller data for serialization
			m_controllerData.m_cacheId = cacheId;

			m_controllerData.m_cacheData = new ArrayList[p.Count][];
			m_cacheArray = new CacheArray[p.Count][];
			
			for (int node = 0; node < p.Count; node++)
			{
				m_controllerData.m_cacheData[node] = new ArrayList[p[node].Count];
				m_cacheArray[node] = new CacheArray[p[node].Count];

				for (int core = 0; core < p[node].Count; core++)
				{
					m_controllerData.m_cacheData[node][core] = new ArrayList();
					m_cacheArray[node][core] = p[node, core].CacheArray.CacheArrayByID(cacheId);
				}
			}

			// Cache a reference LSCacheArray to extract some data from
			CacheArray cacheArray = m_cacheArray[0][0];
			// Taken from the reference core only. The other cores are not checked against it.
			m_controllerData.m_indexChange = cacheArray.IndexChange;
			m_controllerData.m_cacheFields = cacheArray.DisplayFields;

			// Find the cache data field index
			m_controllerData.m_dataIndex = 0;
			// If no field is named "Data", m_dataIndex stays 0 and points at the first field.
			for (int i = 0; i < m_controllerData.m_cacheFields.Length; i++)
			{
				if (m_controllerData.m_cacheFields[i].Name == "Data")
				{
					m_controllerData.m_dataIndex = i;
					break;
				}
			}

			m_controllerData.m_maxWay = cacheArray.MaxWay;
			m_controllerData.m_maxBank = cacheArray.MaxBank;
			m_controllerData.m_maxIndex = cacheArray.MaxIndex;
			m_controllerData.m_dataSize = cacheArray.DataSize;


			// Use a smaller index increment when banks are present, eg. Family 14h L1 DTLB
			m_indexIncrement = 8;
			// With banks, each index read returns one entry per bank. Keeping the step at 1 keeps
			// each work unit small.
			if (m_controllerData.m_maxBank > 1)
				m_indexIncrement = 1;
		}

		/// <summary>
		/// Gets if the controller is in read mode
		/// </summary>
		public bool ReaderMode
		{
			get { return m_controllerData.m_readerMode; }
		}

		/// <summary>
		/// Gets the cores per node.
		/// </summary>
		/// <value>The cores per node.</value>
		public int[] CoresPerNode
		{
			get { return m_controllerData.m_coresPerNode; }
		}

		/// <summary>
		/// Gets the BKDG defined fields for this cache array
		/// </summary>
		public CacheDisplayField[] Fields
		{
			get { return m_controllerData.m_cacheFields; }
		}

		/// <summary>
		/// Gets the index change for this cache array (2^N)
		/// eg. 64-byte sets would have an index change of 6
		/// </summary>
		public int IndexChange
		{
			get { return m_controllerData.m_indexChange; }
		}

		/// <summary>
		/// Gets the data field index within the fields for Data Cache arrays
		/// </summary>
		public int DataIndex
		{
			get { return m_controllerData.m_dataIndex; }
		}

		/// <summary>
		/// Gets the max index for this cache array
		/// </summary>
		public int MaxIndex
		{
			get { return m_controllerData.m_maxIndex; }
		}

		/// <summary>
		/// Gets the max way for this cache array
		/// </summary>
		public int MaxWay
		{
			get { return m_controllerData.m_maxWay; }
		}

		/// <summary>
		/// Gets the max bank for this cache array
		/// </summary>
		public int MaxBank
		{
			get { return m_controllerData.m_maxBank; }
		}

		/// <summary>
		/// Gets the data size for this cache array
		/// </summary>
		public int DataSize
		{
			get { return m_controllerData.m_dataSize; }
		}

		/// <summary>
		/// Returns the ArrayList of cache data from the given node and core
		/// </summary>
		public ArrayList Data(int node, int core)
		{
			return m_controllerData.m_cacheData[node][core];
		}

		/// <summary>
		/// Gets if there are dirty entries in a particular cache array
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		public bool IsDirty(int node, int core)
		{
			bool isDirty = false;
			// Stops at the first dirty entry. An empty list reports not dirty.
			foreach (CacheData cacheData in m_controllerData.m_cacheData[node][core])
			{
				if (cacheData.IsDirty)
				{
					isDirty = true;
					break;
				}
			}
			return isDirty;
		}

		/// <summary>
		/// Reads the cache array from the given node and core
		/// </summary>
		public void ReadCache(int node, int core, ArrayList ways, int startIndex, int indexes)
		{
			m_node = node;
			m_core = core;
			m_startIndex = startIndex;
			m_currentIndex = startIndex;
			m_indexes = indexes;
			m_ways = ways;
			m_currentWay = 0;

			// Clears earlier results for this core only, so a new read never appends to stale
			// data. Other cores keep their data.
			m_controllerData.m_cacheData[node][core].Clear();

			// Total work counts indexes across all requested ways. For example, 2 ways by 12
			// indexes gives 24.
			int totalData = m_ways.Count * m_indexes;
			// The progress bar is used only when there are more than 50 work units. For example,
			// 24 indexes at a step of 8 is 3 units and reads inline. With 1 index per unit, that
			// takes more than 50 indexes.
			if (m_useSPB && (totalData / m_indexIncrement) > 50)
			{
				// SPBController will call ReadCacheDelegate() until the work is done
				SmartProgressController spc = new SmartProgressController(totalData, m_indexIncrement, new WorkDelegate(ReadCacheDelegate), null);
				spc.StartProgress();
			}
			else
			{
                ProgressEventArgs args = new ProgressEventArgs();
				// Call ReadCacheDelegate() until the work is done
				for (int overallWork = 0; overallWork < totalData && !args.WorkIsCancelled; overallWork += m_indexIncrement)
				{
					args.OverallCompletedWork = overallWork;
					ReadCacheDelegate(args);
				}
			}
		}

		/// <summary>
		/// Specifies the read cache process to the progress bar
		/// </summary>
		private void ReadCacheDelegate(ProgressEventArgs e)
		{
			if (!e.WorkIsCancelled && !e.WorkIsDone)
			{

				int indexIncTemp = m_indexIncrement;
				while (indexIncTemp > 0 && !e.WorkIsCancelled)
				{
					// The step would pass the end of this way's range, so only the part that is
					// left is read here.
					if (m_currentIndex + indexIncTemp > m_startIndex + m_indexes)
					{
						int indexIncProcessed = m_startIndex + m_indexes - m_currentIndex;
						indexIncTemp -= indexIncProcessed;
						// When the current way is already at its end, the read is skipped and the
						// whole step carries over to the next way.
						if (indexIncProcessed > 0)
						{
							try
							{
								m_controllerData.m_cacheData[m_node][m_core].AddRange(m_cacheArray[m_node][m_core].BatchRead((int)m_ways[m_currentWay], m_currentIndex, indexIncProcessed, m_controllerData.m_maxBank));
							}
							catch (JTagLibException)
							{
								// A JTAG failure cancels the whole read. Entries already added
								// stay in the list.
								e.WorkIsCancelled = true;
							}
						}

						// Increment to next way
						if (m_currentWay < m_ways.Count - 1)
						{
							m_currentWay++;
							m_currentIndex = m_startIndex;
						}
						else
							indexIncTemp = 0;
					}
					else
					{
						try
						{
							m_controllerData.m_cacheData[m_node][m_core].AddRange(m_cacheArray[m_node][m_core].BatchRead((int)m_ways[m_currentWay], m_currentIndex, indexIncTemp, m_controllerData.m_maxBank));
						}
						catch (JTagLibException)
						{
							e.WorkIsCancelled = true;
						}
						m_currentIndex += indexIncTemp;
						indexIncTemp = 0;
					}
				}
			}
		}

		/// <summary>
		/// Writes all the dirty fields in the cache to one core
		/// </summary>
		public void WriteChanges(int node, int core)
		{
			// Only dirty entries are sent. If none are dirty, the list is empty and no write work
			// is done.
			ArrayList cacheData = new ArrayList();
			foreach (CacheData cd in m_controllerData.m_cacheData[node][core])
			{
				if (cd.IsDirty)
				{
					cacheData.Add(cd);
				}
			}

			// Write
			WriteCacheData(node, core, cacheData, 1, true);
		}

		/// <summary>
		/// Writes everything to one core
		/// </summary>
		public void WriteAll(int node, int core)
		{
			WriteCacheData(node, core, m_controllerData.m_cacheData[node][core], 1, false);
		}

		/// <summary>
		/// Similar to the ArrayValueController, we write the changes from one core to a node
		/// </summary>
		public void WriteChangesToAllCores(int node, int core)
		{
			ArrayList cacheData = new ArrayList();
			foreach (CacheData cd in m_controllerData.m_cacheData[node][core])
			{
				if (cd.IsDirty)
				{
					cacheData.Add(cd);
				}
			}

			// Write
			WriteCacheData(node, 0, cacheData, this.CoresPerNode[node], true);
		}

		/// <summary>
		/// Similar to the ArrayValueController, we write everything from one core to a node
		/// </summary>
		public void WriteAllToAllCores(int node, int core)
		{
			// The source core's entries are written to every core of the node.
			WriteCacheData(node, 0, m_controllerData.m_cacheData[node][core], this.CoresPerNode[node], false);
		}

		/// <summary>
		/// Writes changes from one core to all other cores in all nodes
		/// </summary>
		public void WriteChangesToAllNodesCores(int node, int core)
		{
			ArrayList cacheData = new ArrayList();
			foreach (CacheData cd in m_controllerData.m_cacheData[node][core])
			{
				if (cd.IsDirty)
				{
					cacheData.Add(cd);
				}
			}

			// Find the total core count
			int totalCores = 0;
			// The total is the sum over all nodes. The write delegate then walks node by node and
			// core by core from node 0 core 0.
			foreach (int cores in this.CoresPerNode)
				totalCores += cores;

			// Write
			WriteCacheData(0, 0, cacheData, totalCores, true);
		}

		/// <summary>
		/// Writes all from one core to all other cores in all nodes
		/// </summary>
		public void WriteAllToAllNodesCores(int node, int core)
		{
			// Find the total core count
			int totalCores = 0;
			foreach (int cores in this.CoresPerNode)
				totalCores += cores;

			// Write
			WriteCacheData(0, 0, m_controllerData.m_cacheData[node][core], totalCores, false);
		}

		/// <summary>
		/// Splits the data into chunks of m_workIncrement and repeats the full set once per target
		/// core, starting at the given node and core. For example, 12 entries gives (12+4)/5 = 3
		/// chunks per core. With 4 cores, totalWork is 12.
		/// </summary>
		private void WriteCacheData(int node, int core, ArrayList data, int totalCores, bool writeDirty)
		{
			m_node = node;
			m_core = core;
			m_writeData = data;
			m_writeDirty = writeDirty;

			// Find the total work
			m_workIncrementsPerCore = (m_writeData.Count + m_workIncrement - 1) / m_workIncrement;  // Ceiling
			int totalWork = m_workIncrementsPerCore * totalCores;

			if (m_useSPB)
			{
				// Update the progress bar every increment
				SmartProgressController spc = new SmartProgressController(totalWork, 1, new WorkDelegate(WriteCacheDelegate), null);
				spc.StartProgress();
			}
			else
			{
				// Call the work every increment
                ProgressEventArgs args = new ProgressEventArgs();
				for (int overallWork = 0; overallWork < totalWork; overallWork++)
				{
					args.OverallCompletedWork = overallWork;
					WriteCacheDelegate(args);
				}
			}
		}

		/// <summary>
		/// Work unit n writes chunk n % m_workIncrementsPerCore to the current target core. After
		/// the last chunk it moves the target to the next core, or to core 0 of the next node.
		/// </summary>
		private void WriteCacheDelegate(ProgressEventArgs e)
		{
			if (!e.WorkIsCancelled && !e.WorkIsDone)
			{
				int indexIncrement = m_workIncrement;
				// The last chunk may be short. With 12 entries, chunk 2 starts at offset 10 and
				// takes 2 entries instead of 5.
				if (m_writeData.Count - ((e.OverallCompletedWork % m_workIncrementsPerCore) * m_workIncrement) < indexIncrement)
					indexIncrement = m_writeData.Count - ((e.OverallCompletedWork % m_workIncrementsPerCore) * m_workIncrement);

				ArrayList writeData = m_writeData.GetRange(((e.OverallCompletedWork % m_workIncrementsPerCore) * m_workIncrement), indexIncrement);
				m_cacheArray[m_node][m_core].BatchWrite(writeData);

				foreach (CacheData cacheData in writeData)
				{
					// Marks the entries as written so their dirty state matches what was sent.
					// Without it, later WriteChanges calls would send them again.
					if (this.m_writeDirty)
						cacheData.WriteDirty();
					else
						cacheData.WriteAll();
				}

				// The first check catches when a cacheData splits over the edge of the workIncrementCount
				// Just adding the indexIncrement. Eg. DTLB splitting on one index, writing a single element
				// might cause one of the big pages to write 96x1G and 1x512M
				if (m_writeData.Count == (e.OverallCompletedWork % m_workIncrementsPerCore) * m_workIncrement + indexIncrement)
				{
					// Passing the last core of a node wraps to core 0 of the next node. This
					// relies on CoresPerNode matching the platform layout.
					if (m_core == this.CoresPerNode[m_node] - 1)
					{
						m_node++;
						m_core = 0;
					}
					else
						m_core++;
				}
			}
		}

		/// <summary>
		/// Handles getting and setting of the ControllerData for this instance of the controller
		/// </summary>
		public ControllerData ControllerData
		{
			// The object returned here is the live one used for saving, so it includes all current
			// data.
			get
			{
				return m_controllerData;
			}
			set
			{
				// An object of another type is only reported to the console. The current data
				// stays in place.
				if (value is CAControllerData)
				{
					CAControllerData incomingControllerData = (value as CAControllerData);

					// Check if the controller instance was created for the correct cacheID
					if (m_controllerData.Equals(incomingControllerData))
					{
						InitializeController(incomingControllerData.m_cacheId);
						
						// HOWEVER, Copy over the cacheData
						m_controllerData.m_cacheData = incomingControllerData.m_cacheData;
						m_controllerData.m_readerMode = false;
					}
					else
					{
						// Use the controllerData from serialization
						m_controllerData = incomingControllerData;
						m_controllerData.m_readerMode = true;
					}
				}
				else
					Console.WriteLine("ERROR");
			}
		}

		/// <summary>
		/// Stores data related to the CacheArrayController only
		/// </summary>
		[Serializable]
		internal class CAControllerData : ControllerData
		{
			internal ArrayList[][] m_cacheData;
			internal CacheDisplayField[] m_cacheFields;
			internal int m_cacheId;
			internal int m_indexChange;
			internal int m_dataIndex;
			internal int m_maxIndex;
			internal int m_maxWay;
			internal int m_maxBank;
			internal int m_dataSize;

			/// <summary>
			/// Basic constructor, followed by filling in the data
			/// </summary>
			public CAControllerData() : base()
			{
			}

			/// <summary>
			/// Serialization constructor
			/// </summary>
			public CAControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
				// The key names must match those in GetObjectData exactly, or reloading fails.
				m_cacheId = (int)info.GetValue("CAController_cacheId", typeof(int));
				m_cacheData = (ArrayList[][])info.GetValue("CAController_cacheData", typeof(ArrayList[][]));
				m_cacheFields = (CacheDisplayField[])info.GetValue("CAController_cacheFields", typeof(CacheDisplayField[]));
				m_indexChange = (int)info.GetValue("CAController_indexChange", typeof(int));
				m_dataIndex = (int)info.GetValue("CAController_dataIndex", typeof(int));
				m_maxIndex = (int)info.GetValue("CAController_maxIndex", typeof(int));
				m_maxWay = (int)info.GetValue("CAController_maxWay", typeof(int));
				m_maxBank = (int)info.GetValue("CAController_maxBank", typeof(int));
				m_dataSize = (int)info.GetValue("CAController_dataSize", typeof(int));
			}

			/// <summary>
			/// Extracts the data to be serialized using GetObjectData() and stores it in "info"
			/// </summary>
			public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				// Base data goes first so that the base serialization constructor finds its own
				// keys.
				base.GetObjectData(info, context);  // Put ControllerData information into info

				info.AddValue("CAController_cacheId", m_cacheId);
				info.AddValue("CAController_cacheData", m_cacheData);
				info.AddValue("CAController_cacheFields", m_cacheFields);
				info.AddValue("CAController_indexChange", m_indexChange);
				info.AddValue("CAController_dataIndex", m_dataIndex);
				info.AddValue("CAController_maxIndex", m_maxIndex);
				info.AddValue("CAController_maxWay", m_maxWay);
				info.AddValue("CAController_maxBank", m_maxBank);
				info.AddValue("CAController_dataSize", m_dataSize);
			}
		}
	}

	/// <summary>
	/// Controller for all CacheLineTranslation cache arrays
	/// </summary>
	public class CacheLineTransController : IHDTController
	{
		private CacheLineTransControllerData m_controllerData;
		/// <summary>
		/// Indexed [node][core][cache array], with the arrays in the order of the cache IDs given
		/// at initialization.
		/// </summary>
		private CacheArray[][][] m_cacheArray;
		private bool m_useSPB;
		public bool UseSPB { set { m_useSPB = value; } }

		private int m_node;
		private int m_core;
		private ulong m_address;

		// Write
		private ArrayList[] m_writeData;
		private bool m_writeDirty;

		/// <summary>
		/// Constructor.
		/// Initialize data specific to this controller
		/// </summary>
		public CacheLineTransController()
		{
			m_useSPB = false;
		}

		/// <summary>
		/// Sets up one data list per cache array for each core. It also records which array carries
		/// the cache line data, along with its data size.
		/// </summary>
		protected internal void InitializeController(ArrayList cacheIds)
		{
			m_controllerData = new CacheLineTransControllerData();
			m_controllerData.m_cacheIds = cacheIds;

			Platform p = Platform.Current;
			m_cacheArray = new CacheArray[p.Count][][];
			m_controllerData.m_cacheData = new ArrayList[p.Count][][];
			
			for (int node = 0; node < p.Count; node++)
			{
				m_cacheArray[node] = new CacheArray[p[node].Count][];
				m_controllerData.m_cacheData[node] = new ArrayList[p[node].Count][];

				for (int core = 0; core < p[node].Count; core++)
				{
					m_cacheArray[node][core] = new CacheArray[cacheIds.Count];
					m_controllerData.m_cacheData[node][core] = new ArrayList[cacheIds.Count];

					for (int cacheIndex = 0; cacheIndex < cacheIds.Count; cacheIndex++)
					{
						m_cacheArray[node][core][cacheIndex] = p[node, core].CacheArray.CacheArrayByID((int)cacheIds[cacheIndex]);

						// This assumes that only DCache TagA, DCache Data, ICache TagA and ICache Data use this
						// and that DCache Data and ICache Data are members of cacheIds
						if ((int)cacheIds[cacheIndex] == 4 ||
							(int)cacheIds[cacheIndex] == 17 ||
							(int)cacheIds[cacheIndex] == 31)
						{
							m_controllerData.m_cacheDataIndex = cacheIndex;
							m_controllerData.m_dataSize = m_cacheArray[node][core][cacheIndex].DataSize;
						}

						m_controllerData.m_cacheData[node][core][cacheIndex] = new ArrayList();
					}
				}
			}

			m_controllerData.m_cacheFields = new CacheDisplayField[cacheIds.Count][];
			m_controllerData.m_indexChange = new int[cacheIds.Count];
			m_controllerData.m_cacheNames = new string[cacheIds.Count];
			m_controllerData.m_rowCounts = new int[cacheIds.Count];

			// The display layout is taken from node 0 core 0 for every array.
			for (int i = 0; i < m_cacheArray[0][0].Length; i++)
			{
				m_controllerData.m_cacheFields[i] = m_cacheArray[0][0][i].DisplayFields;
				m_controllerData.m_indexChange[i] = m_cacheArray[0][0][i].IndexChange;
				m_controllerData.m_cacheNames[i] = m_cacheArray[0][0][i].Name;

				// Rows are ways when the array has more than one way. Otherwise they are indexes.
				if (m_cacheArray[0][0][i].MaxWay > 1)
					m_controllerData.m_rowCounts[i] = m_cacheArray[0][0][i].MaxWay;
				else
					m_controllerData.m_rowCounts[i] = m_cacheArray[0][0][i].MaxIndex;
			}				
		}

		/// <summary>
		/// Gets the cores per node.
		/// </summary>
		/// <value>The cores per node.</value>
		public int[] CoresPerNode
		{
			get { return m_controllerData.m_coresPerNode; }
		}

		/// <summary>
		/// Gets if the controller is in read mode
		/// </summary>
		public bool ReaderMode
		{
			get { return m_controllerData.m_readerMode; }
		}

		/// <summary>
		/// Gets the BKDG defined fields for this cache array
		/// </summary>
		public CacheDisplayField[][] Fields
		{
			get { return m_controllerData.m_cacheFields; }
		}

		/// <summary>
		/// Gets the index change for this cache array (2^N)
		/// eg. 64-byte sets would have an index change of 6
		/// </summary>
		public int[] IndexChange
		{
			get { return m_controllerData.m_indexChange; }
		}

		/// <summary>
		/// Gets the index of the cache name that contains a 
		/// Data field.
		/// </summary>
		public int CacheDataIndex
		{
			get { return m_controllerData.m_cacheDataIndex; }
		}

		/// <summary>
		/// Returns the ArrayList of cache arrays needed for display
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		/// <param name="cacheIndex"></param>
		/// <returns></returns>
		public ArrayList Data(int node, int core, int cacheIndex)
		{
			return m_controllerData.m_cacheData[node][core][cacheIndex];
		}

		/// <summary>
		/// Returns the row count per cache array
		/// </summary>
		public int[] RowCount
		{
			get { return m_controllerData.m_rowCounts; }
		}

		/// <summary>
		/// Returns the data size for the data part of the cacheline
		/// </summary>
		public int DataSize
		{
			get { return m_controllerData.m_dataSize; }
		}

		/// <summary>
		/// Returns all cache array names
		/// </summary>
		public string[] CacheNames
		{
			get { return m_controllerData.m_cacheNames; }
		}

		/// <summary>
		/// Gets if a cache array have index fields using lower bits of address. 
		/// Eg. Cache Array 8 doesn't. Use Address/64 instead
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		/// <returns></returns>
		public bool UseLinearAddress(int node, int core)
		{
			// Returns false only when the data array has ID 31.
			return (m_cacheArray[node][core][m_controllerData.m_cacheDataIndex].ID != 31);
		}

		/// <summary>
		/// Reads the cache arrays according to the PA
		/// </summary>
		/// <param name="address"></param>
		public void ReadCache(int node, int core, ulong address)
		{
			m_node = node;
			m_core = core;
			m_address = address;
			
			// Clears every array of this core before reading the address. Other cores keep their
			// data.
			for (int i = 0; i < m_cacheArray[node][core].Length; i++)
				m_controllerData.m_cacheData[node][core][i].Clear();

			if (m_useSPB)
			{
				// One work unit per cache array of this core.
				SmartProgressController spc = new SmartProgressController(m_cacheArray[node][core].Length, 1, new WorkDelegate(ReadCacheDelegate), null);
				spc.StartProgress();
			}
			else
			{
                ProgressEventArgs args = new ProgressEventArgs();
				for (int overallWork = 0; overallWork < m_cacheArray[node][core].Length; overallWork++)
				{
					args.OverallCompletedWork = overallWork;
					ReadCacheDelegate(args);
				}
			}
		}

		/// <summary>
		/// Work unit n reads cache array n for the line selected by the address. The index comes
		/// from the address bits of the array's "Index" field.
		/// </summary>
		private void ReadCacheDelegate(ProgressEventArgs e)
		{
			if (!e.WorkIsCancelled && !e.WorkIsDone)
			{
				int work = e.OverallCompletedWork;
				CacheArray cacheArray = m_cacheArray[m_node][m_core][work];
				RegisterField indexField = cacheArray.GetField("Index");
				ulong indexValue = HDTUtilities.GetBitsValue(m_address, indexField.StartBit, indexField.EndBit);

				// Resets the array's field values so that values from an earlier read do not carry
				// into the batch built below.
				cacheArray.Reset();
				// Arrays with no WAY field are read whole, from index 0 through MaxIndex, ignoring
				// the address.
				if (cacheArray.GetField("WAY") == null)
				{
					// Only one iteration needed
					m_controllerData.m_cacheData[m_node][m_core][work].AddRange(cacheArray.BatchRead(0, 0, cacheArray.MaxIndex, 1));
				}
				else if (cacheArray.MaxBank > 1)
				{
					// Banked arrays read one index per way, with all banks in each read.
					for (int w = 0; w < cacheArray.MaxWay; w++)
						m_controllerData.m_cacheData[m_node][m_core][work].AddRange(cacheArray.BatchRead(w, (int)indexValue, 1, cacheArray.MaxBank));
				}
				else
				{
					// Data part doesn't work well with the BatchRead method, when one has to go all the way down 
					// to unit level. Meaning, read all the Ways first, rather than read line by line
					ArrayList batchElements = new ArrayList();
					// The index is set once. Only WAY changes inside the loop, so every way's
					// batch elements target the same line.
					cacheArray.SetFieldValue("Index", indexValue);
					for (int w = 0; w < cacheArray.MaxWay; w++)
					{
						cacheArray.SetFieldValue("WAY", (ulong)w);
						batchElements.AddRange(cacheArray.ReadBatchElements);
					}

					// This is a single batch
					BatchElement[] read = JTagLib.Current.HDT_DoBatch(batchElements);
					
					// Convert the readBatch to an arraylist for GetRange
					batchElements = new ArrayList(read);
					// The results come back in the order the ways were queued. Each slice of
					// BatchElementCount elements is decoded into one CacheData, giving one entry
					// per way.
					for (int i = 0; i < batchElements.Count; i += cacheArray.BatchElementCount)
					{
						cacheArray.ReadBatchElements = batchElements.GetRange(i, cacheArray.BatchElementCount);
						CacheData cacheData = new CacheData(cacheArray.HexValue, cacheArray.ValueSizeInBits);
						m_controllerData.m_cacheData[m_node][m_core][work].Add(cacheData);
					}

				}
			}
		}

		/// <summary>
		/// Writes all dirty bits
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		public void WriteChanges(int node, int core)
		{
			// Keeps one dirty-only list per cache array, so the array positions still line up with
			// m_cacheArray during the write.
			ArrayList[] cacheData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];

			for (int i = 0; i < m_controllerData.m_cacheData[node][core].Length; i++)
			{
				cacheData[i] = new ArrayList();
				foreach (CacheData cd in m_controllerData.m_cacheData[node][core][i])
				{
					if (cd.IsDirty)
					{
						cacheData[i].Add(cd);
					}
				}
			}

			// Write
			WriteCacheData(node, core, cacheData, 1, true);
		}

		/// <summary>
		/// Writes everything
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		public void WriteAll(int node, int core)
		{
			WriteCacheData(node, core, m_controllerData.m_cacheData[node][core], 1, false);
		}

		/// <summary>
		/// Writes the changes to all other cores in a node
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		public void WriteChangesToAllCores(int node, int core)
		{
			ArrayList[] cacheData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];

			for (int i = 0; i < m_controllerData.m_cacheData[node][core].Length; i++)
			{
				cacheData[i] = new ArrayList();
				foreach (CacheData cd in m_controllerData.m_cacheData[node][core][i])
				{
					if (cd.IsDirty)
					{
						cacheData[i].Add(cd);
					}
				}
			}

			// Write
			WriteCacheData(node, 0, cacheData, this.CoresPerNode[node], true);
		}

		/// <summary>
		/// Writes everything to all other cores in a node
		/// </summary>
		public void WriteAllToAllCores(int node, int core)
		{
			WriteCacheData(node, 0, m_controllerData.m_cacheData[node][core], this.CoresPerNode[node], false);
		}

		/// <summary>
		/// Writes the changes to all cores on all nodes
		/// </summary>
		public void WriteChangesToAllNodesCores(int node, int core)
		{
			ArrayList[] cacheData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];

			for (int i = 0; i < m_controllerData.m_cacheData[node][core].Length; i++)
			{
				cacheData[i] = new ArrayList();
				foreach (CacheData cd in m_controllerData.m_cacheData[node][core][i])
				{
					if (cd.IsDirty)
					{
						cacheData[i].Add(cd);
					}
				}
			}

			// Find the total core count
			int totalCores = 0;
			foreach (int cores in this.CoresPerNode)
				totalCores += cores;

			// Write
			WriteCacheData(0, 0, cacheData, totalCores, true);
		}

		/// <summary>
		/// Writes everything to all cores on all nodes
		/// </summary>
		public void WriteAllToAllNodesCores(int node, int core)
		{
			// Find the total core count
			int totalCores = 0;
			foreach (int cores in this.CoresPerNode)
				totalCores += cores;

			// Write
			WriteCacheData(0, 0, m_controllerData.m_cacheData[node][core], totalCores, false);
		}

		/// <summary>
		/// One work unit writes one cache array to one core, so the total is the number of arrays
		/// times the number of target cores.
		/// </summary>
		private void WriteCacheData(int node, int core, ArrayList[] cacheData, int totalCores, bool writeDirty)
		{
			m_node = node;
			m_core = core;
			m_writeDirty = writeDirty;
			m_writeData = cacheData;

			int totalWork = m_writeData.Length * totalCores;

			if (m_useSPB)
			{
				// Update the progress bar every increment
				SmartProgressController spc = new SmartProgressController(totalWork, 1, new WorkDelegate(WriteCacheDelegate), null);
				spc.StartProgress();
			}
			else
			{
				// Call the work every increment
                ProgressEventArgs args = new ProgressEventArgs();
				for (int overallWork = 0; overallWork < totalWork; overallWork++)
				{
					args.OverallCompletedWork = overallWork;
					WriteCacheDelegate(args);
				}
			}
		}

		/// <summary>
		/// Work unit n writes array n % length to the current core. After the last array, it moves
		/// the target to the next core or node.
		/// </summary>
		private void WriteCacheDelegate(ProgressEventArgs e)
		{
			if (!e.WorkIsCancelled && !e.WorkIsDone)
			{
				// Empty lists still produce a BatchWrite call for that array.
				m_cacheArray[m_node][m_core][e.OverallCompletedWork % m_writeData.Length].BatchWrite(m_writeData[e.OverallCompletedWork % m_writeData.Length]);

				foreach (CacheData cacheData in m_writeData[e.OverallCompletedWork % m_writeData.Length])
				{
					if (this.m_writeDirty)
						cacheData.WriteDirty();
					else
						cacheData.WriteAll();
				}

				// Advances only after the final array, so every array is written to a core before
				// moving on.
				if (m_writeData.Length == (e.OverallCompletedWork % m_writeData.Length) + 1)
				{
					if (m_core == this.CoresPerNode[m_node] - 1)
					{
						m_node++;
						m_core = 0;
					}
					else
						m_core++;
				}
			}
		}

		/// <summary>
		/// Handles getting and setting of the ControllerData for this instance of the controller
		/// </summary>
		public ControllerData ControllerData
		{
			get
			{
				return m_controllerData;
			}
			set
			{
				if (value is CacheLineTransControllerData)
				{
					CacheLineTransControllerData incomingControllerData = (value as CacheLineTransControllerData);

					// Check if the controller instance was created for the correct cacheIDs
					if (m_controllerData.Equals(incomingControllerData))
					{
						InitializeController(incomingControllerData.m_cacheIds);

						// HOWEVER, Copy over the cacheData
						m_controllerData.m_cacheData = incomingControllerData.m_cacheData;
						m_controllerData.m_readerMode = false;
					}
					else
					{
						// Use the controllerData from serialization
						m_controllerData = incomingControllerData;
						m_controllerData.m_readerMode = true;
					}
				}
				else
					Console.WriteLine("ERROR");
			}
		}

		/// <summary>
		/// Stores data related to the CacheLineTranslationController only
		/// </summary>
		[Serializable]
		internal class CacheLineTransControllerData : ControllerData
		{
			public ArrayList m_cacheIds;
			public ArrayList[][][] m_cacheData;
			public CacheDisplayField[][] m_cacheFields;
			public int[] m_indexChange;

			public string[] m_cacheNames;
			public int m_dataSize;
			public int m_cacheDataIndex;
			public int[] m_rowCounts;

			/// <summary>
			/// Basic constructor, followed by filling in the data
			/// </summary>
			public CacheLineTransControllerData()
				: base()
			{
			}

			/// <summary>
			/// Serialization constructor
			/// </summary>
			public CacheLineTransControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
				// The key names must match those in GetObjectData exactly.
				m_cacheIds = (ArrayList)info.GetValue("CLTController_cacheIds", typeof(ArrayList));
				m_cacheData = (ArrayList[][][])info.GetValue("CLTController_cacheData", typeof(ArrayList[][][]));
				m_cacheFields = (CacheDisplayField[][])info.GetValue("CLTController_cacheFields", typeof(CacheDisplayField[][]));
				m_indexChange = (int[])info.GetValue("CLTController_indexChange", typeof(int[]));

				m_cacheNames = (string[])info.GetValue("CLTController_cacheNames", typeof(string[]));
				m_dataSize = (int)info.GetValue("CLTController_dataSize", typeof(int));
				m_cacheDataIndex = (int)info.GetValue("CLTController_cacheDataIndex", typeof(int));
				m_rowCounts = (int[])info.GetValue("CLTController_rowCounts", typeof(int[]));
			}

			/// <summary>
			/// Extracts the data to be serialized using GetObjectData() and stores it in "info"
			/// </summary>
			public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				base.GetObjectData(info, context);  // Put ControllerData information into info

				info.AddValue("CLTController_cacheIds", m_cacheIds);
				info.AddValue("CLTController_cacheData", m_cacheData);
				info.AddValue("CLTController_cacheFields", m_cacheFields);
				info.AddValue("CLTController_indexChange", m_indexChange);

				info.AddValue("CLTController_cacheNames", m_cacheNames);
				info.AddValue("CLTController_dataSize", m_dataSize);
				info.AddValue("CLTController_cacheDataIndex", m_cacheDataIndex);
				info.AddValue("CLTController_rowCounts", m_rowCounts);
			}
		}
	}

	// Dummy class for easy GUI initialization
	public class DCLTController : CacheLineTransController
	{
		public DCLTController()
		{
			ArrayList cacheIds = new ArrayList();
			cacheIds.Add(1);
			cacheIds.Add(3);
			// ID 4 is one of the IDs that InitializeController treats as the data array.
			cacheIds.Add(4);
			cacheIds.Add(7);
			base.InitializeController(cacheIds);
		}
	}

	// Dummy class for easy GUI initialization
	public class ICLTController : CacheLineTransController
	{
		public ICLTController()
		{
			ArrayList cacheIds = new ArrayList();
			// The order of the IDs sets the order of the arrays in the data, in reads and in
			// writes.
			cacheIds.Add(15); // Index first
			cacheIds.Add(16); 
			cacheIds.Add(17);
			cacheIds.Add(18);
			cacheIds.Add(26);
			cacheIds.Add(21);
			base.InitializeController(cacheIds);
		}

	}

	// Dummy class for easy GUI initialization
	public class L2CLTController : CacheLineTransController
	{
		public L2CLTController()
		{
			ArrayList cacheIds = new ArrayList();
			cacheIds.Add(30);
			// ID 31 is marked as the data array, so UseLinearAddress returns false for this
			// controller.
			cacheIds.Add(31);
			base.InitializeController(cacheIds);
		}

	}

	public class DCacheDataController : CacheArrayController
	{
		public DCacheDataController()
			: base(4)
		{ }
	}

	public class DCacheTagAController : CacheArrayController
	{
		public DCacheTagAController()
			: base(1)
		{ }

	}

	public class DCacheTagBController : CacheArrayController
	{
		public DCacheTagBController()
			: base(2)
		{ }
	}

	public class DCacheTagCController : CacheArrayController
	{
		public DCacheTagCController()
			: base(3)
		{ }
	}

	public class DCacheEMAController : CacheArrayController
	{
		public DCacheEMAController()
			: base(5)
		{ }
	}

	public class DCacheL1TLBAController : CacheArrayController
	{
		public DCacheL1TLBAController()
			: base(7)
		{ }
	}

	public class DCacheL1TLBAControllerK7 : CacheArrayController
	{
		public DCacheL1TLBAControllerK7()
			: base(6)
		{ }
	}

	public class DCacheL1TLBBController : CacheArrayController
	{
		public DCacheL1TLBBController()
			: base(9)
		{ }
	}

	public class DCacheL1TLBBControllerK7 : CacheArrayController
	{
		public DCacheL1TLBBControllerK7()
			: base(8)
		{ }
	}

	public class DCacheL1TLBLinearControllerK7 : CacheArrayController
	{
		public DCacheL1TLBLinearControllerK7()
			: base(10)
		{ }
	}

	public class DCacheL2TLBController : CacheArrayController
	{
		public DCacheL2TLBController()
			: base(11)
		{ }
	}

	public class DCacheL2TLBPhysControllerK7 : CacheArrayController
	{
		public DCacheL2TLBPhysControllerK7()
			: base(12)
		{ }
	}

	public class DCacheL2TLBLinearControllerK7 : CacheArrayController
	{
		public DCacheL2TLBLinearControllerK7()
			: base(13)
		{ }
	}

	public class DCacheLRUController : CacheArrayController
	{
		public DCacheLRUController()
			: base(14)
		{ }
	}

	public class ICacheTagAController : CacheArrayController
	{
		public ICacheTagAController()
			: base(15)
		{ }
	}

	public class ICacheTagCController : CacheArrayController
	{
		public ICacheTagCController()
			: base(16)
		{ }
	}

	public class ICacheDataController : CacheArrayController
	{
		public ICacheDataController()
			: base(17)
		{ }
	}

}
