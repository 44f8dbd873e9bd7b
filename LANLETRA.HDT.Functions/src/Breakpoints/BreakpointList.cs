/*
 * Holds one core's breakpoints, four hardware slots sharing one control register plus a growing
 * list of software breakpoints, and works out which of them caused a stop. BPStatus checks the
 * slots and other fields in the status register, then the debug status MSR. It then translates the
 * current instruction address and compares it with each software breakpoint. ResetBPStatus clears
 * the same fields afterwards. The static SetSWBreakpoints and UnsetSWBreakpoints patch and restore
 * target memory for a core's software breakpoints, and list changes are reported through
 * OnSWListChanged.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.OperatingMode;


namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for BreakpointsList.
	/// </summary>
	public class BreakpointList
	{
        /// <summary>
        /// Four HardwareBreakpoint slots built in the constructor in order B0 to B3; each search
        /// below takes the first match in that order.
        /// </summary>
        ArrayList m_hardwareBreakpoints;

        ArrayList m_softwareBreakpoints;

        Register m_controlRegister;
        Register m_instRegister;
        Register m_segmentRegister;
        Register m_statusRegister;
        Register m_debugStatusMSR;
        Register m_hdtcfgRegister;

        public event SWListChangedDelegate OnSWListChanged;

        /// <summary>
        /// One shared instance per non-address cause, reused on every BPStatus call and returned as
        /// its result.
        /// </summary>
        BPDebugRegisterAccess debugRegAccess = new BPDebugRegisterAccess();
        BPSingleStep singleStep = new BPSingleStep();
        BPTaskSwitch taskSwitch = new BPTaskSwitch();
        BPExceptionBPMatch excpBPMatch = new BPExceptionBPMatch();
        BPBranchHistTraceBufOverflow branchHistTBO = new BPBranchHistTraceBufOverflow();

        Core m_core;

        public BreakpointList(RegisterList regList, Core core)
        {
            // This one control register is passed to all four slots, so all their field changes go
            // through the same register.
            m_controlRegister = regList.RegByID("20000000006");
            m_statusRegister = regList.RegByID("20000000248");
            m_debugStatusMSR = regList.RegByID("300C0011006");
            m_hdtcfgRegister = regList.RegByID("300C001100A");

            m_hardwareBreakpoints = new ArrayList();

            // initialize bp0
            Register bp0 = regList.RegByID("20000000002");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bp0, m_controlRegister, "B0", "L0", "G0", "RW0", "LEN0" ));

            // initialize bp1
            Register bp1 = regList.RegByID("20000000003");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bp1, m_controlRegister, "B1", "L1", "G1", "RW1", "LEN1" ));

            // initialize bp2
            Register bp2 = regList.RegByID("20000000004");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bp2, m_controlRegister, "B2", "L2", "G2", "RW2", "LEN2" ));

            Register bp3 = regList.RegByID("20000000005");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bp3, m_controlRegister, "B3", "L3", "G3", "RW3", "LEN3" ));

            m_core = core;

            m_instRegister = regList.RegByID("10000000009");
            m_segmentRegister = regList.RegByID("200000000E1");

            m_softwareBreakpoints = new ArrayList();
        }

        /// <summary>
        /// Returns the first cause found, or null. The order is slots B0 to B3, then BD, BS and BT,
        /// then the two debug status MSR fields, then software breakpoints. Example: on family 0x8
        /// with revId 1 the MSR is never read, so a stop with no status bit set goes straight to
        /// the software breakpoint check.
        /// </summary>
        public BreakpointType BPStatus(byte family, byte revId)
        {
            BreakpointType brKPType = null;

            // Read once here; every status test below reads fields from this cached copy rather
            // than the target.
            m_statusRegister.ReadTarget();
            foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints )
            {
                if( hwBP.BPStatus(m_statusRegister))
                {
                    brKPType = hwBP;
                    break;
                }
            }

            if( brKPType == null )
            {
                // look into the other break points
                if( debugRegAccess.BPStatus(m_statusRegister))
                {
                    brKPType = debugRegAccess;
                }
                else if( singleStep.BPStatus(m_statusRegister))
                {
                    brKPType = singleStep;
                }
                else if (taskSwitch.BPStatus(m_statusRegister))
                {
                    brKPType = taskSwitch;
                }
                else if( family == 0x8 && ( (revId==0) || (revId==0x01) ))
                {
                    // Silicon Bug. In corrupted form of debug_status,  BP status may be updated. SW issue
                }
                else
                {
                    // also look for BPs specified in Debug::Dr7 - at H/W we can't observe them since this
                    // has the same as Debug_Status::Excpt BP Match
                    m_debugStatusMSR.ReadTarget();
                    if (excpBPMatch.BPStatus(m_debugStatusMSR))
                    {
                        brKPType = excpBPMatch;
                    }
                    else if (branchHistTBO.BPStatus(m_debugStatusMSR))
                    {
                        brKPType = branchHistTBO;
                    }
                }
            }

            // there could be in failures in reading register. HDT
            // uses text based platform - not dtect disconnection of HDT from system
            if( brKPType == null)
            {
                m_instRegister.ReadTarget();
                m_segmentRegister.ReadTarget();

                // these breakpoints are not even registers. 
                UInt64 instAddress = 0;

                // let operation mode give logical to linear - it is complicated device to include all modes
                OpMode opMode = m_core.OperatingMode;
                // Converts segment and instruction pointer to a linear address using the core's
                // current mode; if the conversion fails, software breakpoints are not checked and
                // null is returned.
                if(opMode.LogicalToLinear( m_segmentRegister.Value,  m_instRegister.Value, ref instAddress))
                {
                    foreach ( SoftwareBreakpoint swBP in m_softwareBreakpoints)
                    {
                        if( swBP.BPStatus(instAddress))
                        {
                            brKPType = swBP;
                            break;
                        }
                    }
                }
            }

            return brKPType;

        }


        /// <summary>
        /// Reads the shared control register once, then each slot's address register.
        /// </summary>
        public void RefreshHWBPs()
        {
            m_controlRegister.ReadTarget();
            // Read all values
            foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints )
            {
                hwBP.Refresh();
            }
        }

        /// <summary>
        /// Clears exactly the fields BPStatus tests, so a cause found once isn't reported again
        /// after the next stop; each register is read before its fields are cleared and then
        /// written with WriteDirty.
        /// </summary>
        public void ResetBPStatus()
        {
            m_statusRegister.ReadTarget();
            m_statusRegister.SetFieldValue("B0", 0);
            m_statusRegister.SetFieldValue("B1", 0);
            m_statusRegister.SetFieldValue("B2", 0);
            m_statusRegister.SetFieldValue("B3", 0);
            m_statusRegister.SetFieldValue("BD", 0);
            m_statusRegister.SetFieldValue("BS", 0);
            m_statusRegister.SetFieldValue("BT", 0);
            m_statusRegister.WriteDirty();


            // Debug status MSR
            m_debugStatusMSR.ReadTarget();
            m_debugStatusMSR.SetFieldValue("Excpt BP Match", 0);
            m_debugStatusMSR.SetFieldValue("Brnch Hist Buf Ovrflw", 0);
            m_debugStatusMSR.WriteDirty();


        }


        /// <summary>
        /// A slot with address 0 counts as free, so the first such slot in B0 to B3 order is used;
        /// returns null when all four hold a non-zero address. The ApplyBreakpoint result isn't
        /// checked, and HDT_DBG is set after every add.
        /// </summary>
        public HardwareBreakpoint AddHWBreakpoint(ulong data, string type, string length)
        {
            // Find an empty breakpoint
            foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints)
            {
                if (hwBP.Value == 0)
                {
                    // apply and exit
                    hwBP.ApplyBreakpoint(data, type, length, true);
                    SetRedirectionBit();
                    return hwBP;
                }
            }

            // Coudldn't be applied
            return null;
        }

        /// <summary>
        /// Sets HDT_DBG in the config register; nothing in this class clears it, so
        /// DeleteHWBreakpoint leaves it set.
        /// </summary>
        private void SetRedirectionBit()
        {
            // if it's disabled , make it enable
            m_hdtcfgRegister.ReadTarget();
            m_hdtcfgRegister.SetFieldValue("HDT_DBG", 1);
            m_hdtcfgRegister.WriteDirty();
        }

        /// <summary>
        /// A slot matches only if address, type and length all agree. Type and length are compared
        /// as the hex strings from HardwareBreakpoint, e.g. "1" and "3" for a data-write dword.
        /// Only the first match is cleared; returns false when none matches or the write fails.
        /// </summary>
        public bool DeleteHWBreakpoint(ulong data, string type, string length)
        {
            bool rVal = false;

            // Find a matching breakpoint
            foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints)
            {
                if ((hwBP.Value == data) && (hwBP.Type.Equals(type)) && (hwBP.Length.Equals(length)))
                {
                    rVal = hwBP.ApplyBreakpoint(0, HWBreakpointType.INST_EXEC, BreakpointLength.BYTE, false);
                    break;
                }
            }

            return rVal;
        }

        /// <summary>
        /// Matches on address only, so asking for address 0 returns the first free slot.
        /// </summary>
        public HardwareBreakpoint GetHardwareBreakpoint(ulong linearAddr)
        {
            // Find a matching breakpoint
            foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints)
            {
                if (hwBP.Value == linearAddr )
                {
                    return hwBP;
                }
            }

            return null;
        }

        public System.Collections.ArrayList HWBreakpoints
        {
            get
            {
                return m_hardwareBreakpoints;
            }
        }

        public System.Collections.ArrayList SWBreakpoints 
        {
            get
            {
                return m_softwareBreakpoints;
            }
        }

        /// <summary>
        /// Each enabled breakpoint gets a one-byte linear memory object at its address. Only
        /// addresses on the DRAM bus are patched; any other address disables the breakpoint
        /// instead, which raises BreakpointChanged through Enabled.
        /// </summary>
        public static void SetSWBreakpoints(Core core)
        {
            MemDisasmObj memObj = new MemDisasmObj();

            foreach (SoftwareBreakpoint swBP in core.Breakpoints.SWBreakpoints)
            {
                if (swBP.Enabled)
                {
                    memObj.Create(core, 0, swBP.Value, ADDRESS_TYPE.LINEAR, 1, true, 0, 0);
                    if (memObj.GetMemBus(0) == MemoryMapping.MEMORY_BUS.DRAM_BUS)
                    {
                        swBP.SetBreakpoint(memObj);
                        // Cleared after the first patch, so later Create calls on this reused
                        // object run with it false.
                        memObj.SetupMemTypeRegs = false;
                    }
                    else
                    {
                        swBP.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Restores every breakpoint whose patch is in place, enabled or not; BreakpointController
        /// calls this for each core with DBReadyState set.
        /// </summary>
        public static void UnsetSWBreakpoints(Core core)
        {
            MemDisasmObj memObj = new MemDisasmObj();

            foreach (SoftwareBreakpoint swBP in core.Breakpoints.SWBreakpoints)
            {
                if (swBP.IsBPSet)
                {
                    memObj.Create(core, 0, swBP.Value, ADDRESS_TYPE.LINEAR, 1, true, 0, 0);
                    swBP.UnsetBreakpoint(memObj);
                    memObj.SetupMemTypeRegs = false;
                }
            }
        }

        /// <summary>
        /// Returns the first breakpoint with this address; the list allows duplicates, so later
        /// ones with the same address are never returned here.
        /// </summary>
        public SoftwareBreakpoint GetSoftwareBreakpoint(ulong linearAddr)
        {

            // Find an matching software breakpoint
            foreach (SoftwareBreakpoint swBP in SWBreakpoints )
            {
                if (swBP.Value == linearAddr )
                {
                    return swBP;
                }
            }

            return null;
        }


		/// <summary>
		/// No duplicate check. The deletion handler is subscribed so a later Delete removes the
		/// breakpoint from this list; OnSWListChanged then fires with the new breakpoint.
		/// </summary>
		public void AddSWBreakpoint(SoftwareBreakpoint swBreakpoint)
		{
		    swBreakpoint.OnBreakpointDeleted += new Breakpoint.BreakpointDeletedDelegate(OnSWBreakpointDeleted);
			m_softwareBreakpoints.Add(swBreakpoint);
			SWListChanged(swBreakpoint);
		}

		void SWListChanged(SoftwareBreakpoint swBreakpoint)
		{
			if( OnSWListChanged != null)
			{
				OnSWListChanged(this, new BreakpointListArgs(swBreakpoint));
			}
		}

        /// <summary>
        /// The change event fires even when the breakpoint was not in the list.
        /// </summary>
        void OnSWBreakpointDeleted(Breakpoint swBreakpoint, EventArgs e)
        {
            if( m_softwareBreakpoints.Contains(swBreakpoint))
            {
                m_softwareBreakpoints.Remove(swBreakpoint);
            }

            SWListChanged( swBreakpoint as SoftwareBreakpoint );
        }

        /// <summary>
        /// Order: the four slot descriptions, five fixed status causes, CPU reset and trigger-in
        /// only for the two listed device types, then DBReq and software breakpoint. That gives 11
        /// entries, or 13 on those devices.
        /// </summary>
        public string[] Descriptions
        {
            get
            {
                ArrayList descriptions = new ArrayList();
                foreach (HardwareBreakpoint hwBP in m_hardwareBreakpoints)
                {
                    descriptions.Add(hwBP.Description);
                }

                descriptions.Add(BPDebugRegisterAccess.BPTypeDescription);
                descriptions.Add(BPSingleStep.BPTypeDescription);
                descriptions.Add(BPTaskSwitch.BPTypeDescription);
                descriptions.Add(BPExceptionBPMatch.BPTypeDescription);
                descriptions.Add(BPBranchHistTraceBufOverflow.BPTypeDescription);

                // This break point conditions are valid only for possum1 and possum2
                if( (LANLETRA.HDT.Functions.JTAG.JTagLib.Current.GetDeviceType() == JTAG.DEVTYPE.POSSUM_USB_1)
                    || (LANLETRA.HDT.Functions.JTAG.JTagLib.Current.GetDeviceType() == JTAG.DEVTYPE.POSUM_USB_2) )
                {
                    descriptions.Add(BPCPUReset.BPTypeDescription);
                    descriptions.Add(BPTriggerIn.BPTypeDescription);
                }

                descriptions.Add(BPDBReqAssert.BPTypeDescription);
                descriptions.Add("SW breakpoint");

                // convert array list to array
                string[] descriptionList = new string[descriptions.Count];
                for( int i=0; i<descriptions.Count; i++ )
                {
                    descriptionList[i] = (string) descriptions[i];
                }

                return descriptionList;
            }
        }

        public delegate void SWListChangedDelegate(BreakpointList sender, BreakpointListArgs e);
	}


	/// <summary>
	/// Event data for OnSWListChanged, carrying the software breakpoint that was added or deleted.
	/// </summary>
	public class BreakpointListArgs: EventArgs
	{
		Breakpoint m_breakpoint;

		public BreakpointListArgs(Breakpoint breakpoint)
		{
			m_breakpoint = breakpoint;
		}

		public Breakpoint Breakpoint
		{
			get
			{
				return m_breakpoint;
			}
		}
	}
}
