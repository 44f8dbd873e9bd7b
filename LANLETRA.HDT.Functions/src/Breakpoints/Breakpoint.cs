/*
 * Defines the stop causes a core can report and the two kinds of breakpoint a user can place. Each
 * BreakpointType subclass pairs a status field name with a description. BreakpointList tests that
 * name against a status register to find why the target stopped. HardwareBreakpoint drives one
 * address register plus its own fields in a control register that all four slots share. It reads
 * the target only when the cached value is stale and writes changes back at once.
 * SoftwareBreakpoint keeps its address on the host and patches one byte of target memory between
 * SetBreakpoint and UnsetBreakpoint, while SWBreakpointEnabled exposes its enabled flag through
 * the same ITargetValue interface.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    /// <summary>
    /// CPU reset, trigger-in, DBReq and Unknown are not tested by field name; BreakpointController
    /// creates them directly when the JTAG layer reports the matching condition.
    /// </summary>
    public class BPCPUReset : BreakpointType
    {
        public BPCPUReset()
            :
            base("CPUReset", BPTypeDescription)
        {
        }

        /// <summary>
        /// Static so BreakpointList.Descriptions can list the text without an instance; the
        /// constructor passes the same value to the base.
        /// </summary>
        public static string BPTypeDescription = "CPU Reset Detected";

    }

    public class BPTriggerIn : BreakpointType
    {
        public BPTriggerIn()
            :
            base("TriggerIn", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Trigger In Detected";

    }

    public class BPDebugRegisterAccess : BreakpointType
    {
        /// <summary>
        /// BD, BS and BT are field names in the status register that BreakpointList.BPStatus tests
        /// and ResetBPStatus clears.
        /// </summary>
        public BPDebugRegisterAccess() 
            :
            base("BD", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Debug-Register-Access Detected";

    }

    public class BPSingleStep : BreakpointType
    {
        public BPSingleStep()
            :
            base("BS", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Single Step";

    }

    public class BPTaskSwitch : BreakpointType
    {
        public BPTaskSwitch()
            :
            base("BT", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Task-Switch";

    }


    public class BPExceptionBPMatch : BreakpointType
    {
        /// <summary>
        /// This name and the branch history one are fields of the debug status MSR, not the status
        /// register, and are checked only when the family and revision test in
        /// BreakpointList.BPStatus allows it.
        /// </summary>
        public BPExceptionBPMatch()
            :
            base("Excpt BP Match", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Exception Breakpoint Match";

    }

    public class BPBranchHistTraceBufOverflow : BreakpointType
    {
        public BPBranchHistTraceBufOverflow()
            :
            base("Brnch Hist Buf Ovrflw", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Branch History Trace Buffer Overflow";

    }

    public class BPDBReqAssert : BreakpointType
    {
        public BPDBReqAssert()
            :
            base("DBReq", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "DBReq Asserted";

    }

    public class BPUnknown : BreakpointType
    {
        /// <summary>
        /// Fallback cause that BreakpointController returns at node 0, core 0 when no condition or
        /// core reports a break.
        /// </summary>
        public BPUnknown()
            :
            base("Unknown", BPTypeDescription)
        {
        }

        public static string BPTypeDescription = "Enter HDT Unknown";
    }


    /// <summary>
    /// One of four debug address slots. The status field name (B0 to B3) is both the name BPStatus
    /// tests and the suffix of its description, e.g. "BP-Condition Detected - DR6 B0".
    /// </summary>
    public class HardwareBreakpoint : Breakpoint
    {

        // hardware breakpoint
        private Register m_controlRegister;
        private Register m_breakpointRegister;
        /// <summary>
        /// Field names inside m_controlRegister for this slot, as passed by BreakpointList, e.g.
        /// "RW0" and "LEN0" for slot 0.
        /// </summary>
        private string m_transTypeField;
        private string m_lengthField;
        private string m_GEField;
        private string m_LEField;
        private string m_statusField;


        public static string BPTypeDescription = "BP-Condition Detected - DR6 ";

        public HardwareBreakpoint(Register bpRegister, Register cRegister, string statusField, string localEnabled, string globalEnabled, string transType, string length)
            :
            base(statusField, BPTypeDescription+statusField)
        {
            m_breakpointRegister = bpRegister;
            // BreakpointList hands the same control register to all four slots, so any
            // OnRegisterWrite from it reaches every slot's BreakpointChanged.
            m_breakpointRegister.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite); 
            m_controlRegister = cRegister;
            m_controlRegister.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite); 
            m_statusField = statusField;
            m_LEField = localEnabled;
            m_GEField = globalEnabled;
            m_transTypeField = transType;
            m_lengthField= length;
        }

        /// <summary>
        /// Returns the type field as unpadded lowercase hex, e.g. 3 gives "3". DeleteHWBreakpoint
        /// compares this text with the caller's string, so for 0 to 3 it matches the
        /// HWBreakpointType constants.
        /// </summary>
        internal string Type
        {
            get
            {
                // Reads the target only when the cached copy isn't REFRESHED, so repeated reads
                // after one refresh reuse it.
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) m_controlRegister.ReadTarget();  
                return Convert.ToString((long)m_controlRegister.GetFieldValue(m_transTypeField), 16);
            }
        }

        /// <summary>
        /// Same hex form as Type, so a length field of 3 gives "3" and compares equal to
        /// BreakpointLength.DWORD.
        /// </summary>
        internal string Length
        {
            get
            {
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) m_controlRegister.ReadTarget();  
                return Convert.ToString((long)m_controlRegister.GetFieldValue(m_lengthField), 16);
            }
        }

        /// <summary>
        /// The slot's address; AddHWBreakpoint treats an address of 0 as a free slot.
        /// </summary>
        public override ulong Value
        {
            get
            {
                if (m_breakpointRegister.DataState != VALUE_STATUS.REFRESHED) m_breakpointRegister.ReadTarget();  
                return m_breakpointRegister.Value;
            }
            set
            {
                // Writes and reads back at once without touching the enable, type or length
                // fields.
                m_breakpointRegister.Value = value;
                m_breakpointRegister.WriteReadTarget();
            }
        }

        /// <summary>
        /// Returns true only when both the control write and the address write succeed. If the
        /// first read fails, nothing is written and no change is signalled. type and length are
        /// decimal strings parsed by Convert.ToUInt64, so "3" becomes 3 and non-numeric text throws
        /// FormatException.
        /// </summary>
        internal bool ApplyBreakpoint(ulong data, string type, string length, bool enabled)
        {
            bool rVal = false;
            // A fresh read first, so the other slots' fields in the shared register carry their
            // current target values when the register is written back.
            if (m_controlRegister.ReadTarget())
            {
                NotifyBPState = false; // Avoid notification due to ControlRegister changes

                // must set in the four fields at once because the target will read to see if the DBG_ENABLE is set
                m_controlRegister.SetFieldValue(m_lengthField, Convert.ToUInt64(length));// m_lengthField = "2" n-3 bit wide data in control-register 
                m_controlRegister.SetFieldValue(m_transTypeField, Convert.ToUInt64(type)); // 0 = inst only, 1= write only,  2= it/o, 3 = data
                m_controlRegister.SetFieldValue(m_GEField, (enabled) ? 1ul : 0ul);
                // Only the global enable is driven, so Enabled, which reads GE alone, reflects
                // this call.
                m_controlRegister.SetFieldValue(m_LEField, 0); // GE field will taekover G3 as well
                // The address is written only after the control write succeeds; a failed control
                // write leaves the address register as it was.
                if ( m_controlRegister.WriteReadTarget() )
                {
                    m_breakpointRegister.Value = data;
                    rVal = m_breakpointRegister.WriteReadTarget();
                }

                // The flag is restored before the explicit BreakpointChanged, which runs even when
                // either write failed.
                NotifyBPState = true;
                BreakpointChanged();
            }

            return rVal;
        }

        /// <summary>
        /// Enabled means the GE field equals exactly 1; the LE field is ignored.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) m_controlRegister.ReadTarget();  
                return (m_controlRegister.GetFieldValue(m_GEField) == 1);
            }
            set
            {
                NotifyBPState = false; // Avoid notification due to ControlRegister changes

                // Refreshes only if stale, so the write-back carries current values for this
                // slot's other fields and the other slots' fields.
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) m_controlRegister.ReadTarget();  

                if (value)
                {
                    m_controlRegister.SetFieldValue(m_GEField, 1);
                }
                else
                {
                    m_controlRegister.SetFieldValue(m_GEField, 0);
                }

                // The write result is not returned; BreakpointChanged runs either way.
                m_controlRegister.WriteReadTarget();
                
                NotifyBPState = true;
                BreakpointChanged();
            }
        }

        /// <summary>
        /// Rereads only the address register; BreakpointList.RefreshHWBPs reads the shared control
        /// register once before calling this for each slot.
        /// </summary>
        internal void Refresh()
        {
            m_breakpointRegister.ReadTarget();
        }

        public override void Delete()
        {
            // Address 0 makes the slot look free to AddHWBreakpoint; type and length 0 with the
            // enable off clear its control fields.
            ApplyBreakpoint(0, "0", "0", false);
        }

        private void OnRegisterWrite(Register sender, RegisterArgs e)
        {
            BreakpointChanged();
        }

    }

    /// <summary>
    /// Presents a SoftwareBreakpoint's enabled flag as a one-bit ITargetValue. The value lives only
    /// on the host, so the target read and write calls report false.
    /// </summary>
    public class SWBreakpointEnabled: ITargetValue
    {

        SoftwareBreakpoint m_swBreakpoint;
        public SWBreakpointEnabled(SoftwareBreakpoint swBreakpoint)
        {
            m_swBreakpoint = swBreakpoint;
        }

        public SoftwareBreakpoint SWBreakpoint
        {
            get
            {
                return m_swBreakpoint;
            }
        }

        #region ITargetValue Members

        public bool ReadTarget()
        {
            return false;
        }

        public bool WriteTarget()
        {
            return false;
        }

        public bool WriteReadTarget()
        {
            return false;
        }

        public int ValueSizeInBits
        {
            get
            {
                return 1;
            }
        }

        public string StrValue
        {
            get
            {
                string val = "0";
                if (m_swBreakpoint.Enabled)
                {
                    val = "1";
                }
                return val;
            }
            // Any text other than exactly "0" enables, e.g. "00" sets true. The field is written
            // directly rather than through Enabled, so no BreakpointChanged is raised.
            set
            {
                if (value.Equals("0"))
                {
                    m_swBreakpoint.m_enabled = false;
                    return;
                }

                m_swBreakpoint.m_enabled = true;
            }
        }

        public ulong Value
        {
            get
            {
                ulong val = 0;
                if (m_swBreakpoint.Enabled)
                {
                    val = 1;
                }
                return val;
            }
            // Any non-zero value, e.g. 2, enables; like StrValue this bypasses Enabled and raises
            // no change.
            set
            {
                if (value == 0)
                {
                    m_swBreakpoint.m_enabled = false;
                    return;
                }

                m_swBreakpoint.m_enabled = true;
            }
        }

        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }

        /// <summary>
        /// DataState and WarningCode come from the owning breakpoint, so the flag reports the same
        /// state as the address.
        /// </summary>
        public VALUE_STATUS DataState
        {
            get
            {
                return m_swBreakpoint.DataState;
            }
        }

        public REG_WARNING_CODE WarningCode
        {
            get
            {
                return m_swBreakpoint.WarningCode;
            }
        }

        public string Name
        {
            get
            {
                return "SWBP Enabled";
            }
        }

        #endregion
    }



    /// <summary>
    /// Breakpoint identified by a linear address held on the host. Its memory patch exists only
    /// between SetBreakpoint and UnsetBreakpoint, and while the patch is in place the address can't
    /// be changed.
    /// </summary>
    public class SoftwareBreakpoint : Breakpoint, ITargetValue
    {
        /// <summary>
        /// Original byte saved by SetBreakpoint and written back by UnsetBreakpoint.
        /// </summary>
        byte m_opcode;

        ulong m_address;
        internal bool m_enabled;

        bool m_deleted;

        public static string BPTypeDescription = "SW breakpoint";

        SWBreakpointEnabled m_swBPEnabledObject;

        /// <summary>
        /// True while the target byte is replaced; it gates address edits, WriteReadTarget and
        /// WarningCode.
        /// </summary>
        bool m_breakpointSet;

        public SoftwareBreakpoint(ulong address, bool enabled)
            :
            base("SW", BPTypeDescription)
        {
            m_enabled = enabled;
            m_address = address;
            m_deleted = false;
            m_swBPEnabledObject = new SWBreakpointEnabled(this);
            m_breakpointSet = false;
        }

        /// <summary>
        /// Matches on address alone, whether or not the breakpoint is enabled or currently set.
        /// </summary>
        public bool BPStatus(ulong instAddress)
        {
            return (m_address == instAddress);
        }
        
        public override bool Enabled
        {
            get
            {                                
                return m_enabled;
            }
            set
            {
                // Only an actual change raises BreakpointChanged; assigning the current value does
                // nothing.
                if (m_enabled != value)
                {
                    m_enabled = value;
                    BreakpointChanged();
                }
            }
        }

        public SWBreakpointEnabled EnabledField
        {
            get
            {
                return m_swBPEnabledObject;
            }
        }

        public bool Deleted
        {
            get
            {
                return m_deleted;
            }
        }

        /// <summary>
        /// Only marks and signals. Removal from BreakpointList happens in its OnSWBreakpointDeleted
        /// handler, which AddSWBreakpoint subscribes.
        /// </summary>
        public override void Delete()
        {
            m_deleted = true;
            BreakpointDeleted();
        }



        #region ITargetValue Members

        /// <summary>
        /// The address is held locally, so there is nothing to read and the call always succeeds.
        /// </summary>
        public bool ReadTarget()
        {
            return true;
        }

        public bool WriteTarget()
        {
            return false;
        }

        /// <summary>
        /// Reports success only while no patch is active, the same condition under which address
        /// writes are accepted.
        /// </summary>
        public bool WriteReadTarget()
        {
            return ! m_breakpointSet;
        }

        public int ValueSizeInBits
        {
            get
            {
                return 64;
            }
        }

        public string StrValue
        {
            get
            {
                // ValueSizeInBits is 64, giving "{0:X16}", so address 0x401000 shows as
                // "0000000000401000".
                string sFormat = "{0:X" + ValueSizeInBits / 4 + "}";
                return String.Format(sFormat, Value);
            }
            set
            {
                if ( ! m_breakpointSet)
                {
                    // Parsed as plain hex digits; a "0x" prefix or non-hex text throws
                    // FormatException.
                    m_address = ulong.Parse(value, System.Globalization.NumberStyles.HexNumber);
                    BreakpointChanged();
                }
                else
                {
                    Logger.log.Error("Cannot modify addr of Software Breakpoint that is already set");
                }
            }
        }

        public override ulong Value
        {
            get
            {
                return m_address;
            }
            set
            {
                if ( ! m_breakpointSet)
                {
                    m_address = value;
                    BreakpointChanged();
                }
                else
                {
                    Logger.log.Error("Cannot modify addr of Software Breakpoint that is already set");
                }
            }
        }

        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }

        public VALUE_STATUS DataState
        {
            get
            {
                return VALUE_STATUS.REFRESHED;
            }
        }

        public REG_WARNING_CODE WarningCode
        {
            get
            {
                REG_WARNING_CODE warningCode = REG_WARNING_CODE.ACCESS_OK;

                if (m_breakpointSet)
                {
                    warningCode = REG_WARNING_CODE.DBRDY_LOW;
                }

                return warningCode;
            }
        }

        public override string Name
        {
            get
            {
                return "SWBP Address";
            }
        }

        /// <summary>
        /// Does nothing when disabled. The byte must be read and saved before 0xCC is stored,
        /// because UnsetBreakpoint restores exactly m_opcode. memObj must already point at this
        /// breakpoint's address, which SetSWBreakpoints arranges.
        /// </summary>
        public void SetBreakpoint(LANLETRA.HDT.Functions.Memory.MemDisasmObj memObj)
        {
            if (m_enabled)
            {
                memObj.ReadTarget();
                m_opcode = memObj.GetMemByte(0);
                memObj.SetMemByte(0, 0xCC);
                memObj.WriteTarget();
                m_breakpointSet = true ;

                // The address and the saved byte are logged as decimal numbers, not hex.
                Logger.log.Info("SWBP replaced " + m_address + " value: " + m_opcode);
            }
        }

        /// <summary>
        /// Only byte 0 is written back, so no read is needed first. Does nothing if no patch is
        /// active.
        /// </summary>
        public void UnsetBreakpoint(LANLETRA.HDT.Functions.Memory.MemDisasmObj memObj)
        {
            if( m_breakpointSet)
            {
                memObj.SetMemByte(0, m_opcode);
                memObj.WriteTarget();
                m_breakpointSet = false ;

                Logger.log.Info("SWBP restored " + m_address + " value: " + m_opcode);
            }
        }

        public bool IsBPSet
        {
            get
            {
                return m_breakpointSet;
            }
        }

        #endregion
    }


    /// <summary>
    /// Decimal strings that ApplyBreakpoint parses into a slot's type field; Type reads them back
    /// as hex, which gives the same text for 0 to 3.
    /// </summary>
    public class HWBreakpointType
    {
        public const string INST_EXEC = "0"; 
        public const string DATA_WRITE = "1"; 
        public const string IO_RW = "2"; 
        public const string DATA_RW = "3"; 
    }

    /// <summary>
    /// Decimal strings for a slot's length field, parsed and read back the same way as
    /// HWBreakpointType.
    /// </summary>
    public class BreakpointLength
    {
        public const string BYTE = "0";
        public const string WORD = "1";
        public const string QWORD = "2";
        public const string DWORD = "3";
    }

}
