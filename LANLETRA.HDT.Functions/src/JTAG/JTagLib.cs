/*
 * Wraps a native JTAG/HDT driver behind one lazily created JTagLib instance, which owns the device
 * handle opened in its constructor and released by Close, Dispose or the finalizer. Most methods
 * forward to a JTagLibWrapper call on that handle, throw JTagLibException on a nonzero return, and
 * then call FixForDotNetBug.TurnOffFPException. The reset-detect, trigger-in and first-ready-node
 * features go through HDT_FunctionControl. Their enabled and supported flags mean the driver only
 * hears about changes, while the "General" property page decides which detections are wanted.
 * Entering and leaving HDT mode, debug requests and single steps raise events whose JTagArgs names
 * the affected Core.
 */
using System;
using System.Collections;
using Microsoft.Win32.SafeHandles;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.JTAG
{
	public class JTagArgs : EventArgs 
	{
		/// <summary>
		/// Stays null when the mask equals JTagLib.Current.AllCPUs, so handlers see a null Core for
		/// all-CPU operations.
		/// </summary>
		private Core m_core = null;

		/// <summary>
		/// Reading JTagLib.Current here creates the driver singleton if none exists yet, which
		/// opens the device. Any other mask is resolved through Platform.Current.GetCore.
		/// </summary>
		public JTagArgs(UInt64 mask) 
		{
			if (mask != JTagLib.Current.AllCPUs)
			{
				m_core = Platform.Current.GetCore( mask );
			}
		}
		public JTagArgs(Core core) 
		{
			m_core = core;
		}

		public Core Core
		{
			get { return m_core; }
		}
	}

	public class JTagLib : IDisposable
	{
		/// <summary>
		/// Signature shared by the four events below; every raise site passes this JTagLib instance
		/// as sender.
		/// </summary>
		public delegate void JTagDelegate(object sender, JTagArgs e );

		//The static/singleton implementation.
		private const int ALL_NODES = 0xff;
        private const int ALL_CORES = 0xff;
		public const byte OPTYPE_READ   = 0;
		public const byte OPTYPE_WRITE  = 1;

		static private JTagLib theInstance = null;

		/// <summary>
		/// Mask for node and core index 0xff, obtained from the driver at construction. JTagArgs
		/// compares against it to tell an all-CPU operation from a single core.
		/// </summary>
		private UInt64 m_allCPUMask;
		/// <summary>
		/// The enabled flags track what this class last told the driver through SETCONFIG, so a
		/// repeated check with an unchanged property sends nothing.
		/// </summary>
		private bool m_detectCPUResetEnabled;
		private bool m_detectTriggerInEnabled;
		/// <summary>
		/// The supported flags start true and are only ever set to false, after the driver answers
		/// IsSupported 0 (or 0xFF for the first ready node). From then on the matching function
		/// control calls are skipped for the life of the instance.
		/// </summary>
		private bool m_firstNodeDBReadySupported;
		private bool m_detectCPUResetSupported;
		private bool m_detectTriggerInSupported;
		/// <summary>
		/// Cached by GetDeviceType; UNKNOWN means not yet read.
		/// </summary>
		DEVTYPE m_deviceType;


		/// <summary>
		/// Private, so instances come only from Create. If the device cannot be opened or returns a
		/// zero handle, this throws and no instance is stored, so the next Current call tries
		/// again.
		/// </summary>
		private JTagLib()
		{
			//Wrapper for API's loads dll at runtime.
			if (JTagLibWrapper.JL_OpenDevice(3, ref jtagHandle) != 0)
			{
				throw new JTagLibException("Unable to Open JTagLib.dll driver");
			}

			if(jtagHandle == IntPtr.Zero)
			{
				throw new JTagLibException("Unable to get Native Handle.");
			}

			// Needs the open handle, so it must come after the checks above.
			m_allCPUMask = GetCpuMask( ALL_NODES, ALL_CORES );
			
			//Default the states of these settings to false.
			m_detectCPUResetEnabled = false;
			m_detectTriggerInEnabled = false;
			m_firstNodeDBReadySupported = true;
			m_detectTriggerInSupported = true;
			m_detectCPUResetSupported = true;

			// Subscribes to property changes so that toggling "Detect CPU Reset" takes effect at
			// once; "Detect Trigger In" only takes effect the next time DetectTriggerIn runs.
			PropertyPage.OnPropertyChanged += new PropertyPage.PropertyChangedDelegate( OnPropertyChanged );

			m_deviceType = DEVTYPE.UNKNOWN;

			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Reads the field without a lock; when it is null, Create checks again under a lock on the
		/// JTagLib type before constructing.
		/// </summary>
		static public JTagLib Current
		{
			get { return theInstance == null ? Create() : theInstance; } 
		}

		static JTagLib Create()
		{
			lock( typeof(JTagLib) )
			{
				if( theInstance == null )
				{
					theInstance = new JTagLib();
				}
				return theInstance;
			}
		}

		/// <summary>
		/// Static and uses no device handle; on failure it throws a JTagLibException carrying a
		/// message instead of the handle.
		/// </summary>
		static public void LockDriver()
		{
			if(JTagLibWrapper.JL_LockDriver() != 0)
			{
				throw new JTagLibException("Unable to lock JTagLib.dll driver");
			}
			FixForDotNetBug.TurnOffFPException();
		}
		static public void UnlockDriver()
		{
			if(JTagLibWrapper.JL_UnlockDriver() != 0)
			{
				throw new JTagLibException("Unable to unlock JTagLib.dll driver");
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Queries the driver only while the cached type is UNKNOWN; if the device itself reports
		/// UNKNOWN, every call queries again.
		/// </summary>
		public DEVTYPE GetDeviceType()
		{
			if( m_deviceType == DEVTYPE.UNKNOWN )
			{
				DEVICE_INFO DevInfo = new DEVICE_INFO();

				int nRetVal = JTagLibWrapper.JL_GetDeviceInfo(jtagHandle, ref DevInfo);

				if(nRetVal != 0)
				{
					throw new JTagLibException(jtagHandle);
				}

				FixForDotNetBug.TurnOffFPException();

				m_deviceType = (DEVTYPE)DevInfo.DevType;
			}

			return m_deviceType;
		}

		/// <summary>
		/// Unlike the other wrappers this never throws: a nonzero return is logged and reported as
		/// false. The driver's answers come back through the ref struct's IsSupported and CtrlValue
		/// fields, and callers check both those and the return value.
		/// </summary>
		public bool HDT_FunctionControl(ref FUNCCTRL funcCtrl)
		{
			int nRetVal = JTagLibWrapper.HDT_FunctionControl(jtagHandle, ref funcCtrl);

			//Don't throw because this function may report that a function is not supported.
			if (nRetVal != 0)
			{
				Logger.log.Error("HDT_FunctionControl: Type:" + funcCtrl.FuncType + " Oper:" + funcCtrl.OpType + " ret:" + nRetVal);
			}
			FixForDotNetBug.TurnOffFPException();

			Logger.log.Debug("JTAG FunctionControl ret:" + nRetVal
				+ " Func:" + funcCtrl.FuncType + " Oper:" + funcCtrl.OpType + " Ctrl:" + funcCtrl.CtrlValue);

			//Because this function may return an unsupported, this function has to return a result flag.
			return nRetVal == 0;
		}

		/// <summary>
		/// Returns -1 when the feature is unsupported, the call fails or the node index is out of
		/// range; otherwise it returns the node index. IsSupported 0 or a value of 0xFF switches
		/// the feature off for good, while a failed call or an out-of-range node does not. Example:
		/// with two nodes in Platform.Current.NodeList, a CtrlValue of 1 returns 1, and a CtrlValue
		/// of 3 logs an error and returns -1.
		/// </summary>
		public int GetFirstDBReadyNode()
		{
			int firstNode = -1;
			
			if( m_firstNodeDBReadySupported )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.FuncType = 1;  //FIRSTDBREADYNODE
				funcCtrl.OpType = 0;  //GET
				if( HDT_FunctionControl(ref funcCtrl) )
				{
					firstNode = (int)funcCtrl.CtrlValue;

					if (funcCtrl.IsSupported == 0 || funcCtrl.CtrlValue == 0xFF)
					{
						firstNode = -1;
						m_firstNodeDBReadySupported = false;
					}
					else if( Platform.Current.NodeList.Count <= firstNode )
					{
						Logger.log.Error("GetFirstDBReadyNode returned invalid node:" + firstNode );
						firstNode = -1;
					}
				}
			}
			return firstNode;
		}

		// Property group name:
		//	  "General"
		// Property names:
		//		"Detect CPU Reset"
		//		"Detect Trigger In"

		private void OnPropertyChanged( PropertyPageArgs e )
		{
			// Only the CPU reset property is acted on here; DetectCPUReset brings the driver
			// setting in line with the new value.
			if (e.Feature == "General" && e.Property.Name == "Detect CPU Reset")
			{
				DetectCPUReset();
			}
		}
		
		/// <summary>
		/// Asks the driver only when detection is wanted and enabled, and DetectCPUReset may first
		/// switch it on or off. IsSupported 0 marks the feature unsupported, while a failed call
		/// leaves the flags alone; both cases return false.
		/// </summary>
		internal bool IsCPUResetDetected()
		{
			bool cpuResetDetected = false;
			if( DetectCPUReset() )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.FuncType = 0;  //RESETDETECT
				funcCtrl.OpType   = 0;  //GET

				if (HDT_FunctionControl(ref funcCtrl))
				{
					if (funcCtrl.IsSupported > 0)
					{
						cpuResetDetected = funcCtrl.CtrlValue > 0;
					}
					else
					{
						m_detectCPUResetSupported = false;
					}
				}
			}
			return cpuResetDetected;
		}
		/// <summary>
		/// Same flow as IsCPUResetDetected, for the trigger-in function.
		/// </summary>
		internal bool IsTriggerInDetected()
		{
			bool triggerInDetected = false;
			if( DetectTriggerIn() )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.FuncType = 2;  //TRIGGERINDETECT
				funcCtrl.OpType   = 0;  //GET

				if (HDT_FunctionControl(ref funcCtrl))
				{
					if (funcCtrl.IsSupported > 0)
					{
						triggerInDetected = funcCtrl.CtrlValue > 0;
					}
					else
					{
						m_detectTriggerInSupported = false;
					}
				}
			}

			return triggerInDetected;
		}

		/// <summary>
		/// Brings the driver in line with the "Detect CPU Reset" property and reports whether
		/// detection is now active. Only transitions reach the driver. Property on and not yet
		/// enabled sends SETCONFIG 1 and, if supported, marks it enabled and then issues CLEAR;
		/// property off while enabled sends SETCONFIG 0. Example: the first call after the property
		/// turns on makes two driver calls and returns true; the next call makes none and still
		/// returns true.
		/// </summary>
		private bool DetectCPUReset()
		{
			bool detectCPUReset = PropertyPage.GetBool("General", "Detect CPU Reset");
			if( m_detectCPUResetSupported )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.OpType = 2;  //SETCONFIG
				funcCtrl.FuncType = 0;  //RESETDETECT
				if( detectCPUReset )
				{
					if( !m_detectCPUResetEnabled )
					{
						funcCtrl.CtrlValue = 1;
						if (HDT_FunctionControl(ref funcCtrl))
						{
							if (funcCtrl.IsSupported > 0)
							{
								m_detectCPUResetEnabled = true;
								funcCtrl.OpType = 3;  //CLEAR
								HDT_FunctionControl(ref funcCtrl);
							}
							else
							{
								m_detectCPUResetSupported = false;
							}
						}
					}
				}
				else
				{
					if( m_detectCPUResetEnabled)
					{
						funcCtrl.CtrlValue = 0;
						// The enabled flag is dropped whether or not this call succeeds; only
						// IsSupported is checked afterwards.
						HDT_FunctionControl(ref funcCtrl);
						m_detectCPUResetEnabled = false;
						if(funcCtrl.IsSupported == 0)
						{
							m_detectCPUResetSupported = false;
						}
					}
				}
			}
			return detectCPUReset && m_detectCPUResetEnabled;
		}
		/// <summary>
		/// Mirrors DetectCPUReset, for the "Detect Trigger In" property and the trigger-in function
		/// type.
		/// </summary>
		private bool DetectTriggerIn()
		{
			bool detectTriggerIn = PropertyPage.GetBool("General", "Detect Trigger In");
			if( m_detectTriggerInSupported )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.OpType = 2;  //SETCONFIG
				funcCtrl.FuncType = 2;  //TRIGGERINDETECT
				if( detectTriggerIn )
				{
					if( !m_detectTriggerInEnabled )
					{
						funcCtrl.CtrlValue = 1;
						if (HDT_FunctionControl(ref funcCtrl))
						{
							if (funcCtrl.IsSupported > 0)
							{
								m_detectTriggerInEnabled = true;
								funcCtrl.OpType = 3;  //CLEAR
								HDT_FunctionControl(ref funcCtrl);
							}
							else
							{
								m_detectTriggerInSupported = false;
							}
						}
					}
				}
				else
				{
					if( m_detectTriggerInEnabled)
					{
						funcCtrl.CtrlValue = 0;
						HDT_FunctionControl(ref funcCtrl);
						m_detectTriggerInEnabled = false;
						if(funcCtrl.IsSupported == 0)
						{
							m_detectTriggerInSupported = false;
						}
					}
				}
			}
			return detectTriggerIn && m_detectTriggerInEnabled;
		}

		/// <summary>
		/// When detection is enabled and the property is still on, an explicit CLEAR is sent. When
		/// the property has since turned off, DetectCPUReset disables detection instead and nothing
		/// is cleared.
		/// </summary>
		private void ClearCPUResetDetect()
		{
			if (m_detectCPUResetSupported)
			{
				if (!m_detectCPUResetEnabled)
				{
					DetectCPUReset();	// Make sure to enable it before clearing (enabling includes clearing)
				}
				else if (DetectCPUReset())
				{
					FUNCCTRL funcCtrl = new FUNCCTRL();
					funcCtrl.OpType     = 3;  //CLEAR
					funcCtrl.FuncType   = 0;  //RESETDETECT
					HDT_FunctionControl(ref funcCtrl);
				}
			}
		}
		/// <summary>
		/// Same steps as ClearCPUResetDetect, for trigger-in detection.
		/// </summary>
		private void ClearTriggerInDetect()
		{
			if (m_detectTriggerInSupported)
			{
				if (!m_detectTriggerInEnabled)
				{
					DetectTriggerIn();	// Make sure to enable it before clearing (enabling includes clearing)
				}
				else if (DetectTriggerIn())
				{
					FUNCCTRL funcCtrl = new FUNCCTRL();
					funcCtrl.OpType     = 3;  //CLEAR
					funcCtrl.FuncType   = 2;  //TRIGGERINDETECT
					HDT_FunctionControl(ref funcCtrl);
				}
			}
		}
		/// <summary>
		/// The result of the CLEAR call is not checked.
		/// </summary>
		private void ClearFirstDBReadyNode()
		{
			//Must CLEAR First notification after enabling or getting.
			if( m_firstNodeDBReadySupported )
			{
				FUNCCTRL funcCtrl = new FUNCCTRL();
				funcCtrl.FuncType = 1;  //FIRSTDBREADYNODE
				funcCtrl.OpType = 3;  //CLEAR
				HDT_FunctionControl(ref funcCtrl);
			}
		}

		/// <summary>
		/// Clears reset, trigger-in and first-ready-node state in that order; each step is skipped
		/// once its feature has been found unsupported.
		/// </summary>
		internal void ClearJTagSettings()
		{
			ClearCPUResetDetect();
			ClearTriggerInDetect();
			ClearFirstDBReadyNode();
		}

		/// <summary>
		/// Both enums are narrowed to bytes for the native call. data starts at 0 and is returned
		/// as the driver left it.
		/// </summary>
		public UInt64 HDT_Configuration(OPTYPE opType, CFGTYPE cfgType)
		{
			UInt64 data = 0;
			int nRetVal = JTagLibWrapper.HDT_Configuration(jtagHandle, (byte)opType, (byte)cfgType, ref data);

			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			FixForDotNetBug.TurnOffFPException();

			return data;
		}

		/// <summary>
		/// Queries the driver on every read; nothing is cached.
		/// </summary>
		public UInt64 Version
		{
			get
			{
				UInt64 Version = 0;

				Logger.log.Debug("JTAG GetVersionInfo");

				int nRetVal = JTagLibWrapper.JTAG_GetVersionInfo(jtagHandle, ref Version);

				if(nRetVal != 0)
				{
					throw new JTagLibException(jtagHandle);
				}

				FixForDotNetBug.TurnOffFPException();

				return Version;
			}
		}

		/// <summary>
		/// Fixed at construction.
		/// </summary>
		public UInt64 AllCPUs
		{
			get { return m_allCPUMask; }
		}

		/// <summary>
		/// Shifts an instruction out with nothing read back; throws on a nonzero return.
		/// </summary>
		public void ShiftOutInstruction(byte[] OutBits, int numberOfBits)
		{
			Logger.log.Debug("JTAG ShiftOutInst");

			int nRetVal = JTagLibWrapper.JTAG_ShiftOutInstruction(jtagHandle, OutBits, numberOfBits);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			FixForDotNetBug.TurnOffFPException();
		}

		public byte[] ShiftOutInData(byte[] OutBits, int numberOfBits)
		{
			// Rounds up to whole bytes: 12 bits gives (12 + 7) / 8 = 2 bytes, 16 bits gives 2 and
			// 17 bits gives 3.
			byte[] InBits = new byte[ (numberOfBits + 7) / 8 ];
			
			Logger.log.Debug("JTAG ShiftOutInData");

			int nRetVal = JTagLibWrapper.JTAG_ShiftOutInData(jtagHandle, OutBits, numberOfBits, InBits);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			FixForDotNetBug.TurnOffFPException();

			return InBits;
		}

		/// <summary>
		/// Returns false instead of throwing when the status is nonzero.
		/// </summary>
		public bool ConnectToTarget()
		{
			bool bConnected = false;

			int ConnectedStatus = JTagLibWrapper.JTAG_ConnectedToTarget(jtagHandle);

			//For a 0 success value, this method will return a true.
			if(ConnectedStatus == 0)
			{
				bConnected = true;
			}

			FixForDotNetBug.TurnOffFPException();

			return bConnected;
		}

		/// <summary>
		/// Gets the node count from the driver, then for core 0 of each node reads 32 bits with TAP
		/// command 2 and keeps 16 bits of the result. Each node's mask comes from GetCpuMask, and a
		/// zero node count gives an empty array.
		/// </summary>
		public uint[] GetCpuIds()
		{
			byte byteNumCpus = 0;
			Logger.log.Debug("JTAG GetNumberOfNodes");

			int nRetVal = JTagLibWrapper.JTAG_GetNumberNodes(jtagHandle, ref byteNumCpus);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			UInt32[] cpuIds = new UInt32[byteNumCpus];
			UInt64 cpuMask = 0x1;

			//Bit order was: 0xD2, 0xBA, 0xE9, 0xDD
			//Put that together: 0xDDE9BAD2
			//Shift 4 bits off: 0x0DDE9BAD
			byte[] idBytes = new byte[4];

			// idBytes is reused for every node, so each read overwrites the previous one.
			for( int i=0; i<cpuIds.Length; ++i )
			{
				cpuMask = GetCpuMask( i, 0 );
				TAPCommand(cpuMask, 2, idBytes, 32);  //IDCODE
				// Takes the high nibble of byte 1 as bits 0-3, byte 2 as bits 4-11 and the low
				// nibble of byte 3 as bits 12-15; byte 0 is not used. Example: bytes 0x00, 0x30,
				// 0x12, 0x45 give 0x3 + 0x120 + 0x5000 = 0x5123.
				cpuIds[i] = System.Convert.ToUInt32((idBytes[1] >> 4) + (idBytes[2] << 4) + ((idBytes[3] & 0x0F) << 12));
			}

			FixForDotNetBug.TurnOffFPException();

			return cpuIds;
		}

		/// <summary>
		/// Both indices are cast to byte for the native call, so 0xff (as used for AllCPUs) passes
		/// through unchanged but 256 would become 0.
		/// </summary>
		public UInt64 GetCpuMask(int nodeIndex, int coreIndex)
		{
			UInt64 cpuMask = 0;

			Logger.log.Debug("JTAG GetCPUMask");

			int nRetVal = JTagLibWrapper.JTAG_GetCPUMask(jtagHandle, (byte)nodeIndex, (byte)coreIndex, ref cpuMask);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();

			return cpuMask;
		}

		/// <summary>
		/// Treats any nonzero value from the driver as enabled.
		/// </summary>
		public bool IsCoreEnabled(int nodeIndex, int coreIndex)
		{
			UInt64 val = 0;
			Logger.log.Debug("JTAG GetCoreEnabled");

			int nRetVal = JTagLibWrapper.JTAG_GetCoreEnabled(jtagHandle, (byte)nodeIndex, (byte)coreIndex, ref val);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();

			return val != 0;
		}
		internal void JTAG_ResetTAP()
		{
			Logger.log.Debug("ResetTAP");

			int nRetVal = JTagLibWrapper.JTAG_ResetTAP(jtagHandle);

			if (nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// data goes to the driver with numBits and no size check here; GetCpuIds passes a 4-byte
		/// buffer for 32 bits.
		/// </summary>
		public  void TAPCommand(UInt64 cpuMask, byte command, byte[] data, UInt64 numBits)
		{
			Logger.log.Debug("TAPCommand CPU:" + cpuMask + ", Command:" + command + ", numBits:" + numBits );

			int nRetVal = JTagLibWrapper.JTAG_TAPCommand(jtagHandle, cpuMask, command, numBits, data);
	
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}
		
		/// <summary>
		/// Plain query of the debug-ready state; unlike GetDBRdyAsserted it does not compare with
		/// the core's stored state.
		/// </summary>
		internal bool GetDBReadyState(UInt64 cpuMask)
		{
			bool state = false;
			int nRetVal = JTagLibWrapper.HDT_GetDBRdyAsserted(jtagHandle, cpuMask, ref state);
	
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			Logger.log.Debug("JTAG HDTGetDBRdyAsserted CPU:" + cpuMask + " state:" + state.ToString());
			FixForDotNetBug.TurnOffFPException();

			return state;
		}

		/// <summary>
		/// Returns the raw state, but also compares it with the stored DBReadyState of the matching
		/// Core, and on a difference calls JTagOperation.IsDBReadyAssertedAll(true). Example:
		/// stored false and read true makes the call; stored true and read true does not. A null
		/// Core skips the comparison.
		/// </summary>
		internal bool GetDBRdyAsserted(UInt64 cpuMask)
		{
			bool state = false;
			int nRetVal = JTagLibWrapper.HDT_GetDBRdyAsserted(jtagHandle, cpuMask, ref state);
	
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			Logger.log.Debug("JTAG HDTGetDBRdyAsserted CPU:" + cpuMask + " State:" + state.ToString());

			//Workaround for production hardware.  Use state change to trigger semaphores rather than actual corsight signal.
			Core core = Platform.Current.GetCore(cpuMask);
			if( core != null )
			{
				var newerState = state ^ core.DBReadyState;
				if (newerState)
				{
					JTagOperation.IsDBReadyAssertedAll(true);
				}
			}

			FixForDotNetBug.TurnOffFPException();

			return state;
		}

		internal bool GetDBReqAsserted(UInt64 cpuMask)
		{
			bool state = false;

			Logger.log.Debug("JTAG HDTGetDBReqAsserted CPU:" + cpuMask);
			int nRetVal = JTagLibWrapper.HDT_GetDBReqAsserted(jtagHandle, cpuMask, ref state);
	
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();

			return state;
		}
		
		/// <summary>
		/// Raises OnDBReq only after the driver accepts the call, whether asserting or deasserting.
		/// </summary>
		internal void AssertDBReq(UInt64 cpuMask, bool asserted)
		{
			Logger.log.Debug("AssertDBReq CPU:" + cpuMask);
			int nRetVal = JTagLibWrapper.HDT_AssertDBReq(jtagHandle, cpuMask, asserted);
	
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if( m_onDBReq != null )
			{
				m_onDBReq(this, new JTagArgs(cpuMask) );
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Raises OnHDTOn only after the driver call succeeds.
		/// </summary>
		internal void EnterHDTMode(UInt64 cpuMask)
		{
			Logger.log.Debug( "HDT Enter CPU:" + cpuMask);
			int nRetVal = JTagLibWrapper.HDT_EnterHDTMode(jtagHandle,cpuMask);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if( m_onHDTOn != null )
			{
				m_onHDTOn(this, new JTagArgs(cpuMask));
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// The event depends on enum order: SINGLE_STEP raises OnSingleStep, any value below it
		/// raises OnHDTOff, and values above it raise nothing.
		/// </summary>
		internal void HDT_Misc(UInt64 cpuMask, MISC_FUNCTION subFunction)
		{
			Logger.log.Debug( "HDT Misc:" + subFunction + " CPU:" + cpuMask);
			int nRetVal = JTagLibWrapper.HDT_Misc(jtagHandle, cpuMask, (UInt64)subFunction);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if( subFunction == MISC_FUNCTION.SINGLE_STEP )
			{
				if( m_onSingleStep != null )
				{
					m_onSingleStep(this, new JTagArgs(cpuMask));
				}
			}
			else if( subFunction < MISC_FUNCTION.SINGLE_STEP ) //LEAVE_HDT_MODE
			{
				if( m_onHDTOff != null )
				{
					m_onHDTOff(this, new JTagArgs(cpuMask));
				}
			}
			FixForDotNetBug.TurnOffFPException();
		}

		public void NULLCommand(UInt64 cpuMask, UInt64 value)
		{
			Logger.log.Debug("NULLCommand CPU:" + cpuMask);
			int nRetVal = JTagLibWrapper.HDT_NULLCommand(jtagHandle, cpuMask, value);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// The lock on this instance keeps one command's execute and result calls together against
		/// other callers of this method. Returns 0 when no result is requested, so a returned 0
		/// does not by itself show whether a result was read.
		/// </summary>
		public UInt64 HDT_ExecuteCommand(UInt64 cpuMask, byte command, UInt64 data, bool needResult)
		{
			int nRetVal;
			lock (this)
			{
				Logger.log.Debug( "HDT ExecuteCommand:" + command + " CPU:" + cpuMask);
				nRetVal = JTagLibWrapper.HDT_ExecuteCommand(jtagHandle, cpuMask, command, data);
				if (nRetVal != 0)
				{
					throw new JTagLibException(jtagHandle);
				}

				if (needResult)
				{
					UInt64 res = 0;
					Logger.log.Debug("HDT GetCommandResults CPU:" + cpuMask);
					nRetVal = JTagLibWrapper.HDT_GetCommandResults(jtagHandle, cpuMask, ref res);
					if (nRetVal != 0)
					{
						throw new JTagLibException(jtagHandle);
					}
					FixForDotNetBug.TurnOffFPException();
					return res;
				}
			}
			FixForDotNetBug.TurnOffFPException();
			return 0;
		}

		/// <summary>
		/// An empty list returns an empty array without calling the driver. Otherwise the elements
		/// are copied into a new array, which is both what the native batch call receives and what
		/// is returned.
		/// </summary>
		public  BatchElement[]   HDT_DoBatch(ArrayList batchElements)
		{
			BatchElement[] elements = new BatchElement[batchElements.Count];
			if (batchElements.Count > 0)
			{
				batchElements.CopyTo(elements);
				HDT_DoBatch(elements);
			}
			return elements;
		}

		private void HDT_DoBatch(BatchElement[] batchElements)
		{
			Logger.log.Debug("HDT DoBatch(): Length = " + batchElements.Length );
			int nRetVal = JTagLibWrapper.HDT_DoBatch(jtagHandle, batchElements, batchElements.Length);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// nodeId starts at 0xff, and a reported 255 is returned as 0, so unlike
		/// GetFirstDBReadyNode this never returns -1.
		/// </summary>
		public int HDT_FirstDBRdyNode()
		{
			Logger.log.Debug("HDT FirstDBRdyNode()");

			byte nodeId = ALL_NODES;
			int nRetVal = JTagLibWrapper.HDT_FirstDBRdyNode(jtagHandle,ref nodeId);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if( nodeId == 255 )
			{
				nodeId = 0;
			}
			FixForDotNetBug.TurnOffFPException();

			Logger.log.Debug("HDT FirstDBRdyNode Complete" );

			return nodeId;
		}

		public byte[] RetrieveData(UInt64 cpuMask, int numberOfBits)
		{
			// Sized as in ShiftOutInData: the bit count rounded up to whole bytes.
			byte[] dataBits = new byte[ (numberOfBits + 7) / 8 ];

			Logger.log.Debug("ScanRetrieveData CPU:" + cpuMask );
			int nRetVal = JTagLibWrapper.SCAN_RetrieveData(jtagHandle, cpuMask, dataBits, numberOfBits);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();

			return dataBits;
		}

		/// <summary>
		/// The value is logged before the return code is checked.
		/// </summary>
		public UInt64 HDT_Read(UInt64 cpuMask, byte addrType, UInt64 regAddr, byte sizeInBits)
		{
			UInt64 regValue = 0;
			int nRetVal = JTagLibWrapper.HDT_Read(jtagHandle, cpuMask, addrType, regAddr, sizeInBits, ref regValue);
			Logger.log.Debug( "HDTRead CPU:" + string.Format( "{0:X2}", cpuMask) + " Addr:" + string.Format( "{0:X8}", regAddr) + " Val:" + string.Format( "{0:X16}", regValue) );

			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();

			return regValue;
		}

		/// <summary>
		/// Neither checks the native return code nor calls TurnOffFPException. The returned count
		/// is blockSize as the driver left it, starting from sizeInBytes.
		/// </summary>
		public UInt32 HDT_ReadBlock(UInt64 cpuMask, byte addrType, UInt64 regAddr, UInt32 sizeInBytes, byte[] dataBytes)
		{
			uint blockSize = sizeInBytes;
			// Guarding the String.Format means the string is only built when debug logging is on.
			if(Logger.log.IsDebugEnabled)
			{
				string str = String.Format("HDTReadBlock CPU:{0:X2} Addr: {1:X}", cpuMask, regAddr);
				Logger.log.Debug( str );
			}

			JTagLibWrapper.HDT_ReadBlock(jtagHandle, cpuMask, addrType, regAddr, ref blockSize, dataBytes);

			return blockSize;
		}
		
		/// <summary>
		/// Same pattern as HDT_ReadBlock: no return code check, and the count comes back through
		/// blockSize.
		/// </summary>
		public UInt32 HDT_WriteBlock(UInt64 cpuMask, byte addrType, UInt64 regAddr, UInt32 sizeInBytes, byte[] dataBytes)
		{
			UInt32 blockSize = sizeInBytes;
			Logger.log.Debug("HDTWriteBlock CPU:" + cpuMask + " Addr:" + regAddr );

			JTagLibWrapper.HDT_WriteBlock(jtagHandle, cpuMask, addrType, regAddr, ref blockSize, dataBytes);

			return blockSize;
		}

		/// <summary>
		/// Logs before the call, then throws on a nonzero return.
		/// </summary>
		public void HDT_Write(UInt64 cpuMask, byte addrType, UInt64 regAddr, byte sizeInBits, UInt64 regValue)
		{
			Logger.log.Debug( "HDTWrite CPU:" + string.Format( "{0:X2}", cpuMask) + " Addr:" + string.Format( "{0:X8}", regAddr) + " Val:" + string.Format( "{0:X16}", regValue) );
			int nRetVal = JTagLibWrapper.HDT_Write(jtagHandle, cpuMask, addrType, regAddr, sizeInBits, regValue);
			if(nRetVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Native device handle. It is IntPtr.Zero after Close, which makes later Close calls do
		/// nothing.
		/// </summary>
		IntPtr jtagHandle;
		JTagDelegate m_onHDTOn;
		JTagDelegate m_onDBReq;
		JTagDelegate m_onHDTOff;
		JTagDelegate m_onSingleStep;

		/// <summary>
		/// The Synchronized accessors lock on the instance while combining or removing handlers;
		/// the same pattern is used for all four events.
		/// </summary>
		public event JTagDelegate OnHDTOn
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add { m_onHDTOn = (JTagDelegate) Delegate.Combine(m_onHDTOn, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove { m_onHDTOn = (JTagDelegate) Delegate.Remove(m_onHDTOn, value); }
		}

		public event JTagDelegate OnDBReq
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add { m_onDBReq = (JTagDelegate) Delegate.Combine(m_onDBReq, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove { m_onDBReq = (JTagDelegate) Delegate.Remove(m_onDBReq, value); }
		}

		public event JTagDelegate OnHDTOff
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add { m_onHDTOff = (JTagDelegate) Delegate.Combine(m_onHDTOff, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove { m_onHDTOff = (JTagDelegate) Delegate.Remove(m_onHDTOff, value); }
		}

		public event JTagDelegate OnSingleStep
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add { m_onSingleStep = (JTagDelegate) Delegate.Combine(m_onSingleStep, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove { m_onSingleStep = (JTagDelegate) Delegate.Remove(m_onSingleStep, value); }
		}

		/// <summary>
		/// Also clears theInstance, so the next Current call opens the device again through a new
		/// instance.
		/// </summary>
		public void Close()
		{
			if(jtagHandle != IntPtr.Zero)
			{
				Logger.log.Debug("CloseDevice");
				JTagLibWrapper.JL_CloseDevice(jtagHandle);
				jtagHandle = IntPtr.Zero;
				theInstance = null;   // remove reference to object now that we have disposed it.
				FixForDotNetBug.TurnOffFPException();
			}
		}

		// IDisposable implementation.
		public void Dispose()
		{
			// The handle check in Close means a Dispose after Close, or a second Dispose, does
			// nothing more.
			Close();
			GC.SuppressFinalize(this);
		}

		// destructor.
		~JTagLib()
		{
			// Runs only if Dispose was not called, because Dispose suppresses finalization.
			Close();
		}
	}
}
