/*
 * Supports an event trigger built from ordered states, each with If conditions and Then actions.
 * The constant classes hold the display strings for If operands, data items, Then actions and exit
 * preconditions. ETController turns these into choice lists, keeps the State list and four
 * counters, and performs the register, I/O, memory, script and JTAG work that conditions and
 * actions need. A node or core index equal to the count means "Auto": register and breakpoint
 * lists map it to node 0 core 0, while GetCore, GetNode and script runs resolve it from the
 * current breakpoint status. The static platform reference is assigned only in the constructor, so
 * the static helpers need an instance built first.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Collections;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.IOAccess;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;
using Core = LANLETRA.HDT.Functions.PCB.Core;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Features.ScriptConsole;


namespace LANLETRA.HDT.Features.EventsTrigger {
	/// <summary>
	/// Summary description for ETConstants.
	/// </summary>
	public class ETConstants {
		public const String HEX_MASK = "HHHHHHHHHHHHHHHH";
		public const String STR_IF = "If";
		public const String STR_ELSEIF = "Else If";
		public const String STR_THEN = "Then";
		public const String FILE_EXT = ".ead";

		public const String AUTO = "Auto";
		public const int IOPORT_SIZE_IN_BITS = 16;
		/// <summary>
		/// Sizes m_countersVal and bounds every counter index check, and sets how many labels
		/// CounterList produces.
		/// </summary>
		public const int NUM_COUNTERS = 4;
	}

	/// <summary>
	/// GetOperandValue compares its item against these strings. Entries shared with DataItemStrs
	/// have identical text, so a data item such as "GPR" matches here too.
	/// </summary>
	public class IfLeftItemStrs {
		public const String GPR = "GPR";
		public const String SRB = "SRB";
		public const String MSR = "MSR";
		public const String MEMORY = "Memory";
		public const String IO_BYTE = "I/O (Byte)";
		public const String IO_WORD = "I/O (Word)";
		public const String IO_DWORD = "I/O (DWord)";
		public const String COUNTER = "Counter";
		public const String TRUE = "TRUE";
		public const String FALSE = "FALSE";
		public const String BP_STATUS = "Breakpoint Status";
		public const String DBRDY_HIGH = "DBRdy high";
		public const String OP_MODE = "Operating Mode";
	}

	/// <summary>
	/// CONSTANT is the only entry absent from IfLeftItemStrs. GetOperandValue honours it only when
	/// the operand is not the left side of an If.
	/// </summary>
	public class DataItemStrs {
		public const String GPR = "GPR";
		public const String SRB = "SRB";
		public const String MSR = "MSR";
		public const String MEMORY = "Memory";
		public const String IO_BYTE = "I/O (Byte)";
		public const String IO_WORD = "I/O (Word)";
		public const String IO_DWORD = "I/O (DWord)";
		public const String COUNTER = "Counter";
		public const String CONSTANT = "Constant";
	}

	/// <summary>
	/// The constructor copies every one of these into ThenActionList in this declaration order.
	/// </summary>
	public class ThenActionStrs {
		public const String DO_NOTHING = "Do Nothing";
		public const String ENTER_HDT = "Enter HDT for All";
		public const String EXIT_HDT = "Exit HDT for All";
		public const String EXIT_RES = "Exit Resume for All";
		public const String EXIT_RIP = "Exit RIP for All";
		public const String GO_TO_STATE = "Go to State";
		public const String INCREMENT_COUNTER = "Increment Counter";
		public const String RESET_COUNTER = "Reset Counter";
		public const String RUN_PERL_FILE = "Run Perl File";
		public const String SINGLE_STEP = "Single Step";
		public const String SKIP_CUR_INSTR = "Skip Current Instruction";
		public const String REPLACE_CUR_INSTR_NOP = "Replace Current Instruction with NOPs";
		public const String STOP = "Stop";
		public const String WRITE_FILE = "Write to File";

		public const String WRITE_GPR = "Write to GPR";
		public const String WRITE_SRB = "Write to SRB";
		public const String WRITE_MSR = "Write to MSR";
		public const String WRITE_IO_BYTE = "Write to I/O (Byte)";
		public const String WRITE_IO_WORD = "Write to I/O (Word)";
		public const String WRITE_IO_DWORD = "Write to I/O (DWord)";
		public const String WRITE_MEM = "Write to Memory";

		public const String DEBUG_REG_SETUP = "Run Debug Registers Setup";
		public const String BTHB_SETUP = "Run BTHB Control Setup";
		public const String BP_SETUP = "Run Breakpoint Setup";
	}

	/// <summary>
	/// SetExitPreCondition raises a JTAG flag for LBR_1 and BPS_0. EMPTY, or any other string,
	/// raises none.
	/// </summary>
	public class ExitHDTPreCond {
		public const String EMPTY = "Empty";
		public const String LBR_1 = "LBR=1";
		public const String BPS_0 = "BPS=0";
	}

	/// <summary>
	/// Summary description for ETController.
	/// </summary>
	public class ETController : IHDTController {
		#region Members
		/// <summary>
		/// Ordered State objects. A state's position is its index for State, RemoveState and
		/// GetIndexOf, and StateNumList shows it as position plus one.
		/// </summary>
		private ArrayList m_SL = new ArrayList();
		/// <summary>
		/// Static, so all instances share one reference, and each construction reassigns it from
		/// Platform.Current.
		/// </summary>
		private static Platform pf;
		/// <summary>
		/// Indexed 0 to NUM_COUNTERS-1. The user-facing labels from CounterList are one higher.
		/// </summary>
		private long[] m_countersVal;
		/// <summary>
		/// Changed only by the ControllerData setter.
		/// </summary>
		private bool m_readerMode = false;
		private bool m_pollingDBRdy;
		private bool m_gprinitialStart = false;
		private StringCollection m_nodeList = new StringCollection();
		/// <summary>
		/// Same entries as m_nodeList plus "Auto" appended last, at the index equal to the node
		/// count, which is how Auto is encoded as a number.
		/// </summary>
		private StringCollection m_nodeListWithAuto = new StringCollection();
		private StringCollection m_ifItemList = new StringCollection();
		private StringCollection m_dataItemList = new StringCollection();
		private StringCollection m_thenActionList = new StringCollection();
		private StringCollection m_exitHDTPreCondList = new StringCollection();
		#endregion

		#region Construction
		/// <summary>
		/// Counters start at zero and the choice lists are filled once here. The node lists copy
		/// the platform's node count at this moment and are not rebuilt later.
		/// </summary>
		public ETController() {
			m_SL.Clear();
			m_countersVal = new long[ETConstants.NUM_COUNTERS];
			for (int i = 0; i < ETConstants.NUM_COUNTERS; i++) {
				m_countersVal[i] = 0;
			}
			pf = Platform.Current;

			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.GPR);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.SRB);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.MSR);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.MEMORY);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.IO_BYTE);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.IO_WORD);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.IO_DWORD);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.COUNTER);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.TRUE);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.FALSE);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.BP_STATUS);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.DBRDY_HIGH);
			m_ifItemList.Add(LANLETRA.HDT.Features.EventsTrigger.IfLeftItemStrs.OP_MODE);

			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.GPR);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.SRB);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.MSR);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.MEMORY);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.IO_BYTE);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.IO_WORD);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.IO_DWORD);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.COUNTER);
			m_dataItemList.Add(LANLETRA.HDT.Features.EventsTrigger.DataItemStrs.CONSTANT);

			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.DO_NOTHING);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.ENTER_HDT);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.EXIT_HDT);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.EXIT_RES);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.EXIT_RIP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.GO_TO_STATE);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.INCREMENT_COUNTER);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.RESET_COUNTER);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.RUN_PERL_FILE);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.SINGLE_STEP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.SKIP_CUR_INSTR);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.REPLACE_CUR_INSTR_NOP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.STOP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_FILE);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_GPR);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_SRB);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_MSR);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_IO_BYTE);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_IO_WORD);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_IO_DWORD);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.WRITE_MEM);

			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.DEBUG_REG_SETUP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.BTHB_SETUP);
			m_thenActionList.Add(LANLETRA.HDT.Features.EventsTrigger.ThenActionStrs.BP_SETUP);

			m_exitHDTPreCondList.Add(LANLETRA.HDT.Features.EventsTrigger.ExitHDTPreCond.EMPTY);
			m_exitHDTPreCondList.Add(LANLETRA.HDT.Features.EventsTrigger.ExitHDTPreCond.LBR_1);
			m_exitHDTPreCondList.Add(LANLETRA.HDT.Features.EventsTrigger.ExitHDTPreCond.BPS_0);

			// With two nodes, m_nodeList becomes "0","1" and m_nodeListWithAuto becomes
			// "0","1","Auto".
			for (int i=0; i < pf.Count; ++i) {
				m_nodeList.Add(Convert.ToString(i));
				m_nodeListWithAuto.Add(Convert.ToString(i));
			}
			m_nodeListWithAuto.Add(LANLETRA.HDT.Features.EventsTrigger.ETConstants.AUTO);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Read-only here; it follows whether the last assigned ControllerData equalled a freshly
		/// built one.
		/// </summary>
		public bool ReaderMode {
			get {return m_readerMode;}
		}

		public bool PollDBRdy {
			get {return m_pollingDBRdy;}
			set {m_pollingDBRdy = value;}
		}

		public bool GPRInitialStart {
			get {return m_gprinitialStart;}
			set {m_gprinitialStart = value;}
		}

		public int StateCount {
			get { return m_SL.Count; }
		}

		/// <summary>
		/// Assigning a new list replaces all states at once; StateCount and every index then refer
		/// to the new list.
		/// </summary>
		public ArrayList StateList {
			get { return m_SL; }
			set { m_SL = value;}
		}

		/// <summary>
		/// Returns the live array, so writes through it change the values CounterValue reports.
		/// </summary>
		public Int64 [] Counters {
			get {return m_countersVal;}
			set {m_countersVal = value;}
		}

		/// <summary>
		///	 Abstraction of the state counter list, so, not hard coding these numbers.
		/// </summary>
		public StringCollection CounterList {
			// Labels start at "1". GetOperandValue subtracts one when it turns such a label back
			// into an index.
			get {
				StringCollection sl = new StringCollection();
				for(int i=0; i < ETConstants.NUM_COUNTERS; ++i) {
					sl.Add(Convert.ToString(i+1, 10));
				}
				return sl;
			}
		}

		/// <summary>
		/// Returns the stored collection itself, so changes a caller makes show up in later calls.
		/// </summary>
		public StringCollection NodeList(bool anyNode) {
			if (anyNode) {
				return m_nodeListWithAuto;
			}
			else {
				return m_nodeList;
			}
		}

		public StringCollection IfItemList {
			get {
				return m_ifItemList;
			}
		}

		public StringCollection DataItemList {
			get {
				return m_dataItemList;
			}
		}

		public StringCollection ThenActionList {
			get {
				return m_thenActionList;
			}
		}

		/// <summary>
		/// Auto node falls back to node 0 core 0, and Auto core to core 0 of the given node.
		/// Negative indices give null.
		/// </summary>
		public StringCollection BrkptStatusList(int nNode, int nCore) {
			if (!IsValidCoreIndex(nNode, nCore)) return null;

			int nodeIdx = nNode;
			int coreIdx=nCore;
			// With two nodes, nNode 2 (Auto) reads the breakpoint descriptions of node 0, core 0.
			if (nNode >= NumNodes) {
				nodeIdx = 0;
				coreIdx = 0;
			}
			else if (nCore >= NumCores(nNode)) {
				coreIdx = 0;
			}

			StringCollection sl = new StringCollection();
			// A new collection is built on each call from the core's breakpoint descriptions.
			sl.AddRange(pf[nodeIdx,coreIdx].Breakpoints.Descriptions);
			return sl;
		}

		public StringCollection StateNumList {
			get {
				StringCollection sl = new StringCollection();
				for(int i=0; i < StateCount; ++i) {
					sl.Add(Convert.ToString(i+1, 10));
				}
				return sl;
			}
		}

		public static int NumNodes {
			get {
				return pf.Count;
			}
		}

		public StringCollection ExitHDTPreCondList {
			get {
				return m_exitHDTPreCondList;
			}
		}

		/// <summary>
		/// Built fresh on each read. IsOpModeTrue compares a chosen name with the core's NameOpMode
		/// text exactly, so these strings must match it character for character.
		/// </summary>
		public StringCollection OpModeNameList {
			get {
				StringCollection sl = new StringCollection();
				sl.Add("Real Mode");
				sl.Add("Legacy 16-bit Mode");
				sl.Add("Compatible 16-bit Mode");
				sl.Add("Protected Mode");
				sl.Add("Legacy 32-bit Mode");
				sl.Add("Compatible 32-bit Mode");
				sl.Add("Long 64-bit Mode");
				sl.Add("Invalid Operating Mode");
				return sl;
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Only negatives are rejected. Indices at or past the count stay valid because the count
		/// encodes Auto, and callers handle the upper bound.
		/// </summary>
		private static bool IsValidNodeIndex(int nNode) {
			if (nNode < 0) return false;
			return true;
		}

		/// <summary>
		/// Checks signs only. Like the node check, it leaves Auto and out-of-range cores to the
		/// caller.
		/// </summary>
		protected static bool IsValidCoreIndex(int nNode, int nCore) {
			if (!IsValidNodeIndex(nNode) || (nCore < 0)) return false;
			return true;
		}

		/// <summary>
		/// A negative node gives 0 cores. Callers handle Auto nodes before asking for their cores.
		/// </summary>
		public static int NumCores(int nNode) {
			if (!IsValidNodeIndex(nNode)) return 0;
			return pf.CoresPerNode[nNode];
		}

		public Int64 CounterValue(int nCounterNum) {
			// -1 marks an out-of-range counter number, since real counters are read from the
			// array.
			if ((nCounterNum < 0) || (nCounterNum >= ETConstants.NUM_COUNTERS)) return -1;
			return m_countersVal[nCounterNum];
		}

		public void SetCounterValue(int nCounterNum, Int64 nValue) {
			if ((nCounterNum < 0) || (nCounterNum >= ETConstants.NUM_COUNTERS)) return;
			m_countersVal[nCounterNum] = nValue;
		}

		public void IncrementCounter(int nCounterNum) {
			// Counter 2 holding 5 becomes 6. For an out-of-range number, -1 + 1 = 0 is passed on,
			// and SetCounterValue rejects the index, so nothing changes.
			SetCounterValue(nCounterNum, CounterValue(nCounterNum) + 1);
		}

		public void ResetCounter(int nCounterNum) {
			if ((nCounterNum < 0) || (nCounterNum >= ETConstants.NUM_COUNTERS)) return;
			m_countersVal[nCounterNum] = 0;
		}

		/// <summary>
		/// Appends to the end, so the new state's index is StateCount-1.
		/// </summary>
		public State AddState() {
			m_SL.Add(new State(true));
			State state = (State)m_SL[m_SL.Count-1];
			return state;
		}

		public State State(int nIdx) {
			// Out-of-range indices give null instead of throwing.
			if ((nIdx < 0) || (nIdx >= StateCount)) return null;
			else return (State)m_SL[nIdx];
		}

		/// <summary>
		/// A node past the count gives no numbered cores, so the result is just "Auto" or empty. A
		/// two-core node with anyCore gives "0","1","Auto".
		/// </summary>
		public StringCollection CoreList(int nNode, bool anyCore) {
			if (!IsValidNodeIndex(nNode)) return null;
			StringCollection sl = new StringCollection();
			if (nNode < NumNodes) {
				for (int i=0; i < pf.CoresPerNode[nNode]; ++i) {
					sl.Add(Convert.ToString(i));
				}
			}
			if (anyCore) {
				sl.Add(LANLETRA.HDT.Features.EventsTrigger.ETConstants.AUTO);
			}
			return sl;
		}

		/// <summary>
		/// Inserts after objStateBefore, or at the front when it is null, and returns the index
		/// used or -1. Given [A,B], inserting X after A yields index 1 and [A,X,B].
		/// </summary>
		public int InsertState(State objStateBefore, State objStateInsert) {
			int idx;
			if(objStateInsert == null) {
				idx = -1;
			}
			else if(objStateBefore == null) {
				idx = 0;
			}
			else {
				// If objStateBefore is not in the list, idx stays -1 and nothing is inserted.
				idx = m_SL.IndexOf(objStateBefore, 0, m_SL.Count);
				if(idx > -1) {
					idx++;
				}
			}
			if(idx > -1) {
				m_SL.Insert(idx, objStateInsert);
			}
			return idx;
		}

		public void RemoveState(int nIdx) {
			if ((nIdx >= 0) && (nIdx < m_SL.Count)) m_SL.RemoveAt(nIdx);
		}

		/// <summary>
		/// Returns the index the state had before removal, or -1 when absent, in which case the
		/// list is unchanged.
		/// </summary>
		public int RemoveState(State objState) {
			int idx = m_SL.IndexOf(objState, 0, m_SL.Count);
			m_SL.Remove(objState);
			return idx;
		}

		/// <summary>
		/// A null state returns -1 without searching.
		/// </summary>
		public int GetIndexOf(State objState) {
			if(objState==null) {
				return -1;
			}
			return m_SL.IndexOf(objState, 0, StateCount);
		}

		/// <summary>
		/// Current node/core determination for GPR list
		/// </summary>
		/// <param name="nNode">Desired Node - the node count means node 0</param>
		/// <param name="nCore">Desired Core - the core count means core 0</param>
		/// <returns></returns>
		public ArrayList GetGPRList(int nNode, int nCore) {
			// Auto node or core is mapped to node 0 core 0 here, not resolved from breakpoint
			// status as GetCore does, so the list exists even with no breakpoint hit.
			if (!IsValidCoreIndex(nNode, nCore)) return null;
			int nodeIdx = nNode;
			int coreIdx = nCore;
			if (nNode >= NumNodes) {
				nodeIdx = 0;
				coreIdx = 0;
			}
			else if (nCore >= NumCores(nNode)) {
				coreIdx = 0;
			}

			return RegisterUtilities.GetGPRList(nodeIdx, coreIdx);
		}

		/// <summary>
		/// Current node/core determination for SRB list
		/// </summary>
		/// <param name="nNode">Desired Node - the node count means node 0</param>
		/// <param name="nCore">Desired Core - the core count means core 0</param>
		/// <returns></returns>
		public ArrayList GetSRBList(int nNode, int nCore) {
			// Same Auto fallback as GetGPRList, applied to the SRB list.
			if (!IsValidCoreIndex(nNode, nCore)) return null;
			int nodeIdx = nNode;
			int coreIdx = nCore;
			if (nNode >= NumNodes) {
				nodeIdx = 0;
				coreIdx = 0;
			}
			else if (nCore >= NumCores(nNode)) {
				coreIdx = 0;
			}

			return RegisterUtilities.GetSRBList(nodeIdx, coreIdx);
		}


		/// <summary>
		/// Current node/core determination for MSR list
		/// </summary>
		/// <param name="nNode">Desired Node - the node count means node 0</param>
		/// <param name="nCore">Desired Core - the core count means core 0</param>
		/// <returns></returns>
		public ArrayList GetMSRList(int nNode, int nCore) {
			// Same Auto fallback as GetGPRList, applied to the MSR list.
			if (!IsValidCoreIndex(nNode, nCore)) return null;
			int nodeIdx = nNode;
			int coreIdx = nCore;
			if (nNode >= NumNodes) {
				nodeIdx = 0;
				coreIdx = 0;
			}
			else if (nCore >= NumCores(nNode)) {
				coreIdx = 0;
			}

			return RegisterUtilities.GetMSRList(nodeIdx, coreIdx);
		}

		/// <summary>
		/// Same Auto fallback; returns that core's RegisterArray object itself.
		/// </summary>
		public RegisterList GetRegisterArray(int nNode, int nCore) {
			if (!IsValidCoreIndex(nNode, nCore)) return null;
			int nodeIdx = nNode;
			int coreIdx = nCore;
			if (nNode >= NumNodes) {
				nodeIdx = 0;
				coreIdx = 0;
			}
			else if (nCore >= NumCores(nNode)) {
				coreIdx = 0;
			}

			return pf[nodeIdx,coreIdx].RegisterArray;
		}



		/// <summary>
		/// A new IOPort is made per access. GetOperandValue passes 8, 16 or 32 bits for byte, word
		/// and dword reads.
		/// </summary>
		public UInt64 ReadIO(UInt64 ioPort, int sizeInBits) {
			IOPort ioObj = new IOPort(ioPort, sizeInBits);
			ioObj.ReadTarget();
			return ioObj.Value;
		}

		public void WriteIO(UInt64 ioPort, int sizeInBits, UInt64 ioValue) {
			IOPort ioObj = new IOPort(ioPort, sizeInBits);
			// The value must be set before WriteTarget, which writes the port object's current
			// Value.
			ioObj.Value = ioValue;
			ioObj.WriteTarget();
		}

		/// <summary>
		/// Resolves Auto in place. An Auto node takes both node and core from the current
		/// breakpoint status. An Auto core on a real node takes only the core, keeping the given
		/// node. With no breakpoint status, the resolved index becomes -1.
		/// </summary>
		public void GetNodeCoreIndex(ref int nNode, ref int nCore) {
			if (nNode >= NumNodes) {
				if (BreakpointController.Current.BPStatus == null) {
					nNode = -1;
					nCore = -1;
				} else {
					nNode = BreakpointController.Current.BPStatus.Node;
					nCore = BreakpointController.Current.BPStatus.Core;
				}
			} else {
				if (nCore >= NumCores(nNode)) {
					if (BreakpointController.Current.BPStatus == null) {
						nCore = -1;
					} else {
						nCore = BreakpointController.Current.BPStatus.Core;
					}
				}
			}
		}

		/// <summary>
		/// Checked twice: before resolution to reject negative input, and after to catch the -1
		/// produced when Auto cannot be resolved.
		/// </summary>
		public Core GetCore(int nNode, int nCore) {
			if (!IsValidCoreIndex(nNode, nCore)) return null;
			int nodeIdx = nNode;
			int coreIdx = nCore;
			GetNodeCoreIndex(ref nodeIdx, ref coreIdx);
			if (!IsValidCoreIndex(nodeIdx, coreIdx)) return null;
			return pf[nodeIdx, coreIdx];
		}

		/// <summary>
		/// An Auto node resolves to the breakpoint status node. Without a status it becomes -1 and
		/// null is returned.
		/// </summary>
		public Node GetNode(int nNode) {
			if (!IsValidNodeIndex(nNode)) return null;
			int nodeIdx = nNode;
			if (nNode >= NumNodes) {
				if (BreakpointController.Current.BPStatus != null) {
					nodeIdx = BreakpointController.Current.BPStatus.Node;
				} else {
					nodeIdx = -1;
				}
			}
			if (!IsValidNodeIndex(nodeIdx)) return null;
			return pf[nodeIdx];
		}

		/// <summary>
		/// Returns UInt64.MaxValue whenever no value is read: a failed register read, Memory, TRUE,
		/// FALSE and the other unhandled items, and a Constant on the left side or with empty text.
		/// </summary>
		public UInt64 GetOperandValue(int node, int core, string item, string regAddr,
			object obj, bool ifLeftOperand, ref bool dbRdyLow) {

			UInt64 value = UInt64.MaxValue;
			// Cleared on entry, so the flag reflects only this call.
			dbRdyLow = false;
			if (item == IfLeftItemStrs.GPR || item == IfLeftItemStrs.SRB || item == IfLeftItemStrs.MSR) {
				if (obj is Register) {
					// A failed read sets dbRdyLow only when the warning is DBRDY_LOW. Other
					// failures just leave MaxValue.
					if (((Register)obj).ReadTarget()) {
						value = ((Register)obj).Value;
					}
					else if(((Register)obj).WarningCode == Functions.REG_WARNING_CODE.DBRDY_LOW) {
						dbRdyLow = true;
					}
				}
			} else if (item == IfLeftItemStrs.COUNTER) {
				// Label "1" reads counter index 0. An out-of-range label makes CounterValue return
				// -1, which the cast turns into UInt64.MaxValue.
				value = (UInt64)(CounterValue(Convert.ToInt32(regAddr) - 1));
			} else if (item == IfLeftItemStrs.IO_BYTE) {
				// regAddr is parsed as hex, so "80" addresses port 0x80.
				value = ReadIO(Convert.ToUInt64(regAddr, 16), 8);
			} else if (item == IfLeftItemStrs.IO_WORD) {
				value = ReadIO(Convert.ToUInt64(regAddr, 16), 16);
			} else if (item == IfLeftItemStrs.IO_DWORD) {
				value = ReadIO(Convert.ToUInt64(regAddr, 16), 32);
			}
			else if (!ifLeftOperand) {
				if (item == DataItemStrs.CONSTANT && regAddr.Length > 0) {
					value = Convert.ToUInt64(regAddr, 16);
				}
			}
			return value;
		}


		/// <summary>
		/// Create must succeed before ReadTarget is tried. A failure at either step returns null.
		/// </summary>
		public byte[] GetMemoryData(SPBMemDisasmObj memObj, ref bool dbRdyLow) {
			if (memObj != null) {
				memObj.SetupMemTypeRegs = true; // For TLB and DRAMConfig in the memory page
				bool result = memObj.Create();
				if (result) {
					result = memObj.ReadTarget();
				}
				// dbRdyLow is only ever set here, never cleared, so the caller must reset it
				// before the call.
				if (!result) {
					if (memObj.WarningCode == MEM_WARNING_CODE.DBRDY_LOW) {
						dbRdyLow = true;
					}
					return null;
				}
				// Copies all NumOfBytes bytes starting at offset 0.
				byte[] readBytes = memObj.GetMemBytes(0, memObj.NumOfBytes);
				return readBytes;
			}
			return null;
		}

		/// <summary>
		/// Requires a current breakpoint status. The text must equal that breakpoint's description
		/// exactly, as listed by BrkptStatusList.
		/// </summary>
		public bool IsBreakpointStatusTrue(string statusDes) {
			if (statusDes == BreakpointController.Current.BPStatus.Breakpoint.Description) {
				return true;
			}
			return false;
		}



		/// <summary>
		/// Auto is resolved through GetCore. An unresolved or invalid core yields false.
		/// </summary>
		public bool IsOpModeTrue(int nNode, int nCore, string OpModeName) {
			Core targetCore = GetCore(nNode, nCore);
			if (null != targetCore) {
				if (targetCore.OperatingMode.NameOpMode == OpModeName) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Runs the file without selecting a node or core first.
		/// </summary>
		public void RunScriptFile(string fileName) {
			ScriptOutputDelegate deleg =
				new ScriptOutputDelegate(ScriptOutput);
			using(ScriptEngine se = new ScriptEngine()) {
				se.ExecuteScriptFile(fileName, deleg);
			}
		}

		/// <summary>
		/// Runs the given script file for the given node/core.
		/// The node and core index uses the 0 based index   
		/// </summary>    
		/// <param name="node">The node index in 0 based index</param>    
		/// <param name="core">The core index in 0 based index</param>    ///
		/// <param name="fileName">Perl script file name with absolute path</param>    
		public void RunScriptFile(int node, int core, string fileName) {
			// Auto is resolved before the check, so with no breakpoint status the -1 result makes
			// the method return without running anything.
			GetNodeCoreIndex(ref node, ref core);
			if (!IsValidCoreIndex(node, core)) return;
			ScriptOutputDelegate deleg = new ScriptOutputDelegate(ScriptOutput);
			using(ScriptEngine se = new ScriptEngine()) {
				// The node and core are selected before the file runs, so the script starts with
				// that selection in place.
				se.ExecuteScriptCommand("hdtPerl::setnode "+node.ToString()+";", deleg);
				se.ExecuteScriptCommand("hdtPerl::setcore "+core.ToString()+";",  deleg);
				se.ExecuteScriptFile(fileName, deleg);
			}
		}

		/// <summary>
		/// Receives each output line from the script engine and writes it to the console.
		/// </summary>
		private void ScriptOutput(object sender, ScriptOutputArgs e) {
			System.Console.WriteLine("Script Output:" + e.output);
		}


		/// <summary>
		/// The flags are static on JTagOperation and are not cleared here, so they stay set for
		/// later exits.
		/// </summary>
		public void SetExitPreCondition(string preCondStr) {
			if(ExitHDTPreCond.LBR_1 == preCondStr) {
				JTagOperation.DebugCtlMSR_LBR1 = true;
			}
			else if(ExitHDTPreCond.BPS_0 == preCondStr) {
				JTagOperation.ResetBPStatus = true;
			}
		}

		/// <summary>
		/// Perform Exit RIP function (to Exit HDT state and resume the executin at current EIP)
		/// </summary>
		/// <param name="preCondStr">The exit precondition</param>    
		public bool ExitRipAll(string preCondStr) {

			SetExitPreCondition(preCondStr);

			// Sends RESUME_IP to every CPU at once, after the precondition flags are set.
			return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);

		}

		public bool ExitResumeAll(string preCondStr){
			SetExitPreCondition(preCondStr);

			// Visits every core of every node before the resume is sent.
			foreach (Node node in LANLETRA.HDT.Functions.PCB.Platform.Current.NodeList) {
				foreach (Core core in node.Cores) {
					// ORs the 0x00010000 bit into the register found by that ID on each core,
					// leaving its other bits as they are.
					Register.SetBits(core.RegisterArray.RegByID("10000000008"), 0x00010000UL);
				}
			}
			return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
		}

		public bool ExitHDTAll(string preCondStr){
			SetExitPreCondition(preCondStr);

			// Same precondition handling and RESUME_IP call as ExitRipAll.
			return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
		}

		/// <summary>
		/// Perform Single step function (to step one instruction in HDT state)
		/// </summary>
		/// <param name="nNode">The node index in 0 based index</param>    
		/// <param name="nCore">The core index in 0 based index</param>    
		public bool SingleStep(int nNode, int nCore) {
			Core core = GetCore(nNode, nCore);
			// A null core short-circuits to false, so no JTAG call is made.
			return ((null != core) && JTagOperation.MiscFunction(core.CoreMask, MISC_FUNCTION.SINGLE_STEP));
		}


		/// <summary>
		/// Returns strings from integer values of node and core.  If these equal the node or core count then "Auto" is used.
		/// </summary>
		/// <param name="nNode">0 based index - using the node count for Auto</param>
		/// <param name="nCore">0 based index - using the core count for Auto</param>
		/// <param name="sNode">Node string [or Auto]</param>
		/// <param name="sCore">Core string [or Auto]</param>
		public static void GetNodeCoreStr(int nNode, int nCore, ref string sNode, ref string sCore) {
			// A negative node leaves both strings unchanged. With two nodes, (2, anything) gives
			// "Auto","Auto", and (1, 2) on a two-core node gives "1","Auto".
			if (nNode >= 0) {
				if (nNode == NumNodes) {
					sNode = LANLETRA.HDT.Features.EventsTrigger.ETConstants.AUTO;
					sCore = LANLETRA.HDT.Features.EventsTrigger.ETConstants.AUTO;
				} else {
					sNode = Convert.ToString(nNode);
					if (nCore == NumCores(nNode)) {
						sCore = LANLETRA.HDT.Features.EventsTrigger.ETConstants.AUTO;
					} else {
						sCore = Convert.ToString(nCore);
					}
				}
			}
		}

		/// <summary>
		/// Auto is resolved through GetCore. With no core, it reports false.
		/// </summary>
		public bool IsDBRdyHigh(int nNode, int nCore) {
			Core core = GetCore(nNode, nCore);
			return ((core != null) && core.DBReadyState);
		}

		public virtual ControllerData ControllerData {
			get {
				// A new instance is made on every read.
				ETControllerData CD =
					new ETControllerData();
				return CD;
			}

			set {
				if (value is ETControllerData) {
					ETControllerData fgrCD =
						value as ETControllerData;
					// Matching a fresh instance turns reader mode off, and any difference turns it
					// on. Values that are not ETControllerData leave the mode unchanged.
					if (fgrCD.Equals(ControllerData)) {
						m_readerMode=false;
					} else {
						m_readerMode = true;
					}
				}

			}
		}


		#endregion
	}

	/// <summary>
	/// Controller data of the Events Analyzer: the platform identity kept by ControllerData.
	/// </summary>
	[Serializable]
	public class ETControllerData : ControllerData {
		/// <summary>
		/// Holds no fields of its own; all data comes from ControllerData.
		/// </summary>
		public ETControllerData() : base() {
		}

		/// <summary>
		/// Deserialization constructor that passes the stored data to the base class.
		/// </summary>
		public ETControllerData(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context) {
		}
	}
}
