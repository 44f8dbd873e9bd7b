using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.Registers;
using System.Text;

namespace LANLETRA.HDT.Functions.JTAG
{
	/// <summary>
	/// Summary description for JTagOperation.
	/// </summary>
	public class JTagOperation
	{
		/// <summary>
		/// Handlers receive the combined state of all cores, which is ALL_HIGH, ALL_LOW or MIXED.
		/// </summary>
		public delegate void JTagOperationDelegate(DBReadyState state);
		public static event JTagOperationDelegate OnDBReadyAssertedAll;
		public static event JTagOperationDelegate OnResetVector;

		/// <summary>
		/// If this flag is set it will enable the LBR didbits on all threads.
		/// </summary>
		static bool m_debugCtlMSR_LBR1 = false;
		/// <summary>
		/// If this flag is set it will reset the breakpoint status in MSR Space.
		/// </summary>
		static bool m_resetBPStatus = false;
		/// <summary>
		/// If this flag is set, BIST will be disabled (DisableBIST)
		/// </summary>
		static bool m_disableBISTFlag = false;

		/// <summary>
		/// Holds the handlers added through AddDBReadyChangedDelegateToEnd so they can be moved to
		/// the end of the invocation list before each DBReady change is raised.
		/// </summary>
		static ArrayList m_DBReadyChangedDelegates = new ArrayList();
		/// <summary>
		/// Tracks reset-vector stepping. AssertDBReqAll moves it to DBReqAsserted, and
		/// UpdateResetVectorState advances or resets it after each misc command.
		/// </summary>
		static ResetVectorStates m_resetVectorState;

		public JTagOperation()
		{

		}

		private	static bool m_dbReqAsserted=false;
		internal static bool DBReqAsserted{ get{return m_dbReqAsserted;} }

		/// <summary>
		/// Sends a misc JTAG command to the CPUs in cpuMask. For any resume-type command, the JTAG
		/// settings, the LBR bit, the breakpoint status and the software breakpoints are reapplied
		/// on every core first. Returns false only when JTagLib throws.
		/// </summary>
		public static bool MiscFunction(ulong cpuMask, MISC_FUNCTION subFunction)
		{
			bool result = false;
			try
			{
				if ( (subFunction == MISC_FUNCTION.RESUME) || (subFunction == MISC_FUNCTION.RESUME_IP)
					|| (subFunction == MISC_FUNCTION.RESUME_RESET) || (subFunction == MISC_FUNCTION.RESUME_INIT)
					|| (subFunction == MISC_FUNCTION.RESUME_SMI) || (subFunction == MISC_FUNCTION.RESUME_RSM) )
				{
					// For resume commands this runs on every core of every node, whatever cpuMask
					// is.
					JTagLib.Current.ClearJTagSettings();
					
					foreach(Node node in Platform.Current.NodeList)
					{
						foreach(Core core in node.Cores)
						{
							if(m_debugCtlMSR_LBR1)
							{
								// This runs only when DebugCtlMSR_LBR1 was set true. It sets bit 0
								// of the register with this ID on each core.
								Register.SetBits(core.RegisterArray.RegByID("300000001D9"), 0x01);
							}
							if(m_resetBPStatus)
								core.Breakpoints.ResetBPStatus();

							BreakpointList.SetSWBreakpoints(core);
						}
					}
				}

				// This is cleared before the command is sent, so it stays false even if HDT_Misc
				// throws.
				m_dbReqAsserted = false;

				// Issue the JTAG command.
				JTagLib.Current.HDT_Misc(cpuMask, subFunction);
				// This runs only after HDT_Misc succeeds. Any command other than SINGLE_STEP
				// returns the reset-vector state to Initial.
				UpdateResetVectorState(subFunction);

				result = true;
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Returns the status of the DBReady pin for a given core.
		/// High status (TRUE) == we are in debug mode.  Low status (FALSE) == running.
		/// </summary>
		/// <param name="core">The core to check status for.</param>
		/// <returns>TRUE if in debug mode (DBReady high), FALSE if not in debug mode.</returns>
		static bool IsDBReadyAsserted(Core core)
		{
			try 
			{
				// The cached core state is updated only when the read succeeds. On a
				// JTagLibException the previous cached value is returned.
				core.SetDBReadyState(JTagLib.Current.GetDBReadyState(core.CoreMask));
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}
			
			return core.DBReadyState;
		}

		/// <summary>
		/// Returns the status of the DBRdy pin for all cores.
		/// Note that when we have started executing, the HWAss method should be used instead.
		/// </summary>
		/// <returns>TRUE if all cores are in debug mode, FALSE if not</returns>
		public static bool IsDBReadyAssertedAll()
		{
			return IsDBReadyAssertedAll(false);
		}
		/// <summary>
		/// Reads DBReady on every core and raises OnDBReadyAssertedAll when any core's cached state
		/// changed or when dbReadyHasChanged is true. Returns true if all cores are high, and also
		/// when the cores disagree.
		/// </summary>
		public static bool IsDBReadyAssertedAll(bool dbReadyHasChanged)
		{
			// First check to make sure all cores are equal, the methods
			// must check all cores in one instance.
			bool state = false;
			// This takes the first core's state. Later cores are only compared against it.
			bool assert = false;
			
			bool bFirst = true;
			
			// take from parameter, even if it is false
			bool bDBReadyHasChanged = dbReadyHasChanged;
			// This holds each core's cached state from before the read, so a change can be
			// detected.
			bool bCoreDbRdyState;

			foreach (Node node in Platform.Current.NodeList)
			{
				foreach(Core core in node.Cores)
				{
					bCoreDbRdyState = core.DBReadyState;	// hold old state

					if(bFirst)
					{
						assert = IsDBReadyAsserted(core);
						bFirst = false;
					}
					else
					{
						// IsDBReadyAsserted must still run for every core so that each cached
						// state is refreshed, even after a mismatch has been found.
						if(assert != IsDBReadyAsserted(core))
							state = true;	// mixed DBReady in multiple cores => error
					}

					// test, if dbReady has changed, if so then signal
					if(bCoreDbRdyState != core.DBReadyState)
						bDBReadyHasChanged = true;
				}
			}
			DBReadyState dbReadyState = DBReadyState.MIXED;
			
			if (state == true)
			{
				// A mixed state is reported to the caller as asserted, and to handlers as MIXED.
				assert = true;
				Logger.log.Error("DBReady Status not equal for all Cores");
				dbReadyState = DBReadyState.MIXED;
			}
			else
			{
				if (!assert)
				   dbReadyState = DBReadyState.ALL_LOW;
				else 
					dbReadyState = DBReadyState.ALL_HIGH;
			}

			if(bDBReadyHasChanged)
			{
				// jump out of debug-state?
				if ((!assert) && m_disableBISTFlag)
				{
					DisableBIST();
				}
				// dbrdy high->low or low->high?
				if (OnDBReadyAssertedAll != null)
				{
					// Removing and re-adding each registered handler moves it to the end of the
					// invocation list, so those handlers run after any added directly to the
					// event.
					foreach(JTagOperationDelegate dlg in m_DBReadyChangedDelegates)
					{
						OnDBReadyAssertedAll -= dlg;
						OnDBReadyAssertedAll += dlg;
					}
					OnDBReadyAssertedAll(dbReadyState);
				}
			}

			return assert;
		}

		/// <summary>
		/// Subscribes a handler that always runs after the handlers added directly to
		/// OnDBReadyAssertedAll.
		/// </summary>
		public static void AddDBReadyChangedDelegateToEnd(JTagOperationDelegate d)
		{
			m_DBReadyChangedDelegates.Add(d);
			OnDBReadyAssertedAll += d;
		}
		public static void RemoveDBReadyChangedDelegate(JTagOperationDelegate d)
		{
			m_DBReadyChangedDelegates.Remove(d);
			OnDBReadyAssertedAll -= d;
		}
		/// <summary>
		/// Forces the CPU into debug mode without setting HWAss.  HWAss must be set later via a SmnEvent
		/// or else HALT packet issued to the IA32 socket by PWON condition.
		/// </summary>
		/// <param name="cpuMask">The masked IASocket index to the CPU.</param>
		/// <returns>FALSE if an error occurred, TRUE otherwise.</returns>
		public static bool EnterHDTDebugMode(UInt64 cpuMask)
		{
			bool status = false;
			try
			{
				JTagLib.Current.EnterHDTMode(cpuMask);
				// Success means DBReady is high on the addressed core, not just that the command
				// was accepted.
				status = IsDBReadyAsserted(Platform.Current.GetCore(cpuMask));
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
				status = false;
			}

			return status;
		}

		/// <summary>
		/// Forces CPU into debug mode for all cores.
		/// </summary>
		/// <returns>FALSE if an error occurred, TRUE otherwise.</returns>
		public static bool EnterHDTDebugModeAll()
		{
			try
			{
				JTagLib.Current.EnterHDTMode(JTagLib.Current.AllCPUs);
				// This is set only if EnterHDTMode did not throw. The DBReady check below runs in
				// either case.
				m_dbReqAsserted= true;
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}

			// This code was changed to see if we ever get out of Debug Mode,
			// if so, give the user the ability to put us back in so that
			// the GUI should realize we've been at least interrupted and can
			// update accordingly.
			return IsDBReadyAssertedAll();
		}

		/// <summary>
		/// Forces the CPU into debug mode by asserting DBReq on the socket.
		/// </summary>
		/// <param name="cpuMask">The masked IASocket index.</param>
		/// <returns>FALSE if error occurred.</returns>
		public static bool AssertDBReq(UInt64 cpuMask, bool assert)
		{
			bool result = false;
			try
			{
				JTagLib.Current.AssertDBReq(cpuMask, assert);
				// Deasserting is counted as success without reading the pin. Asserting succeeds
				// only if DBReady then reads high.
				if (assert)
					result = IsDBReadyAsserted(Platform.Current.GetCore(cpuMask));
				else
					result = true;
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}

			return result;
		}

		/// <summary>
		/// Forces the CPUs into debug mode by asserting DBReq on the socket.
		/// </summary>
		/// <returns>FALSE if error occurred.</returns>
		public static bool AssertDBReqAll(bool assert)
		{
			bool result = false;
			try
			{
				JTagLib.Current.AssertDBReq(JTagLib.Current.AllCPUs, assert);
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}

			// The DBReq flag and the reset-vector state are updated even when AssertDBReq threw.
			// This arms the state so that two later SINGLE_STEP commands raise OnResetVector.
			if (assert)
			{
				result = IsDBReadyAssertedAll();
				m_dbReqAsserted=true;
				m_resetVectorState = ResetVectorStates.DBReqAsserted;

			}

			// Deasserting always returns true, even when the JTAG call threw.
			if(!assert)
				return true;
			return result;
		}

		/// <summary>
		/// Check the pin status of DBREQ
		/// </summary>
		/// <param name="cpuMask">The masked IASocket index.</param>
		/// <returns>TRUE if DBREQ is asserted to the corresponding CPU</returns>
		public static bool GetDBReqAsserted(UInt64 cpuMask)
		{
			bool result = false;
			try
			{
				result = JTagLib.Current.GetDBReqAsserted(cpuMask);
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Resets the JTAG state machine of all CPUs in the chain
		/// </summary>
		/// <returns>FALSE if an error occurred</returns>
		public static bool ResetTAP()
		{
			bool result = false;
			try
			{
				JTagLib.Current.JTAG_ResetTAP();
				// The TAP reset comes first, and BIST is disabled afterwards when the flag is set.
				if (m_disableBISTFlag)
				{
					DisableBIST();
				}
				result = true;
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Returns the first node checked in chain order.
		/// Note: Despite it's name, this should really get the
		/// first node checked that has it's DBRDY asserted, in debug mode, for
		/// some reason it returns the first node in the chain,
		/// regardless of if it has DBRDY asserted.
		/// </summary>
		/// <returns>The first node found in chain order that is checked by the JTagDLL.</returns>
		public static int GetFirstDBRdyNode()
		{
			// Int32.MaxValue is returned when the JTAG call throws.
			int FirstDBRdyNode = Int32.MaxValue;
			try
			{
				FirstDBRdyNode = JTagLib.Current.HDT_FirstDBRdyNode();
			}
			catch(JTagLibException ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return FirstDBRdyNode;
		}

		/// <summary>
		/// If this property is set, on resume, the LBR DebugBits will be enabled.
		/// </summary>
		public static bool DebugCtlMSR_LBR1
		{
			set { m_debugCtlMSR_LBR1 = value; }
		}
		/// <summary>
		/// If this flag is set, it will reset the breakpoint status in MSR space.
		/// </summary>
		public static bool ResetBPStatus
		{
			set { m_resetBPStatus = value; }
		}

		public static bool DisableBISTFlag
		{
			set { m_disableBISTFlag = value; }
		}

		/// <summary>
		/// Runs a read-modify-write on each core's indexed TAP register and clears bit 0. A
		/// JTagLibException is not caught here and reaches the caller.
		/// </summary>
		private static void DisableBIST()
		{
			UInt32 BIST = 0x0001;

			// TAP command index of the HW_CFG feature word
			Byte TAPC_INDEX = 0x10;
			// data register size is 28 bits
			Byte DATA_SIZE = 28;
			// One buffer is used for the first read. After that, each core's read goes into the
			// bytes written for the previous core.
			Byte[] value = new Byte[4];

			UInt32 DATA32;

			foreach ( Node node in Platform.Current.NodeList )
			{
				foreach ( Core core in node.Cores )
				{
					// Get indexed register value
					JTagLib.Current.TAPCommand(core.CoreMask, TAPC_INDEX,value, DATA_SIZE);
					// This assumes TAPCommand fills value with the register contents on the read
					// pass.
					DATA32 = BitConverter.ToUInt32(value,0);
					// disable BIST
					DATA32 &= ~BIST;
					value = BitConverter.GetBytes(DATA32);
					// Write indexed register value
					JTagLib.Current.TAPCommand(core.CoreMask, TAPC_INDEX,value, DATA_SIZE);
				}
			}
		}

		/// <summary>
		/// Raises OnResetVector on the second consecutive SINGLE_STEP after DBReq was asserted. Any
		/// other command, or a SINGLE_STEP from Initial, resets the state to Initial.
		/// </summary>
		private static void UpdateResetVectorState(MISC_FUNCTION miscEvent)
		{
			if ((miscEvent == MISC_FUNCTION.SINGLE_STEP) && (m_resetVectorState != ResetVectorStates.Initial))
			{
				if (m_resetVectorState == ResetVectorStates.DBReqAsserted)
				{
					m_resetVectorState = ResetVectorStates.SingleStep;
				}
				else if (m_resetVectorState == ResetVectorStates.SingleStep)
				{
					m_resetVectorState = ResetVectorStates.Initial;
					if (OnResetVector != null)
					{
						OnResetVector(DBReadyState.ALL_HIGH);
					}
				}
			}
			else
			{
				m_resetVectorState = ResetVectorStates.Initial;
			}
		}

	}
}
