/*
 * Holds one "then" step of an event trigger and runs it against an ETController. The step is
 * described by an action name, a target node and core, action and data operand strings with their
 * list indexes, optional target and data objects, and a bit mask. Execute chooses a branch by the
 * action string: controller calls, register, I/O, memory or file writes, script runs, or
 * instruction edits. It returns success and passes the next state back through its ref parameter.
 * ReplaceGlobalObjects rebinds stored Register objects to the current core's registers, and
 * serialization carries a script file's bytes, which are written to a new temp file on load.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime;
using System.Runtime.Serialization;
using System.IO;
using System.Diagnostics;
using LANLETRA.HDT;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Features.SaveTextReportsFeature;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	[Serializable]
	public class ThenAction : ISerializable 
    {
        /// <summary>
        /// Node and core start at -1 and are passed as-is to controller calls. GetNodeCoreIndex
        /// turns copies of them into list indexes inside Execute.
        /// </summary>
        private int     m_node;
        private int     m_core;
        private int     m_actionIdx;
        /// <summary>
        /// Execute compares this with literal action names. The default "Do Nothing" matches no
        /// branch, so Execute returns true with next state -1.
        /// </summary>
        private string  m_action;
        private int     m_actionRegAddrIdx;
        /// <summary>
        /// The meaning depends on the action: a decimal counter number (1-based), a decimal state
        /// number, a hex I/O address, a script file path, or the argument passed to the exit calls.
        /// </summary>
        private string  m_actionRegAddr;
        private int     m_dataItemIdx;
        private string  m_dataItem;
        private int     m_dataRegAddrIdx;
        private string  m_dataRegAddr;
        /// <summary>
        /// All ones means the whole value is written. Any other mask makes the register and I/O
        /// branches read the target first and merge, while the memory branch ANDs the value with
        /// it.
        /// </summary>
        private ulong   m_mask = 0xFFFFFFFFFFFFFFFF;
        /// <summary>
        /// Each of these is either a single object or an ArrayList indexed first by node index and
        /// then by core index.
        /// </summary>
        private Object  m_actionObj = null;
        private Object  m_dataObj   = null;
        /// <summary>
        /// Set only by the deserialization constructor, when it has written a Run Perl File script
        /// to a temp file. It is not serialized.
        /// </summary>
        private bool    m_tempFileUsed = false;

        public int      Node              { get {return m_node;}              set{m_node = value;}}
        public int      Core              { get {return m_core;}              set{m_core = value;}}
        public string   Action            { get {return m_action;}            set{m_action = value;}}
        public string   ActionRegAddr     { get {return m_actionRegAddr;}     set{m_actionRegAddr = value;}}
        public string   DataItem          { get {return m_dataItem;}          set{m_dataItem = value;}}
        public string   DataRegAddr       { get {return m_dataRegAddr;}       set{m_dataRegAddr = value;}}
        public int  ActionIdx         { get {return m_actionIdx;}         set{m_actionIdx = value;}}
        public int  DataItemIdx       { get {return m_dataItemIdx;}       set{m_dataItemIdx = value;}}
        public int  ActionRegAddrIdx  { get {return m_actionRegAddrIdx;}  set{m_actionRegAddrIdx = value;}}
        public int  DataRegAddrIdx    { get {return m_dataRegAddrIdx;}    set{m_dataRegAddrIdx = value;}}
        public Object ActionObj             { get {return m_actionObj;}         set{m_actionObj = value;}}
        public Object DataObj               { get {return m_dataObj;}           set{m_dataObj = value;}}
        public ulong    Mask              { get {return m_mask;}              set{m_mask = value;}}
        public bool     TempFileUsed      { get { return m_tempFileUsed;}}

		public ThenAction() : base()
		{
			m_node = -1;
			m_core = -1;
			m_actionIdx = -1;
			m_action = "Do Nothing";
			m_actionRegAddrIdx = -1;
			m_actionRegAddr = "";
			m_dataItemIdx = -1;
			m_dataItem = "";
			m_dataRegAddrIdx = -1;
			m_dataRegAddr = "";
		}
        /// <summary>
        /// Joins the action name and each non-empty operand with single spaces, then adds a
        /// node/core suffix when GetNodeCoreStr yields a non-empty node string. For example, "Go to
        /// State" with operand "3" gives "Go to State 3".
        /// </summary>
        public string GetActionStr()
        {
            string nodeStr = "";
            string coreStr = "";
            string actionStr;
            string retStr = "";

            actionStr = Action;
            if (m_actionRegAddr != "")
                actionStr = actionStr + " " + m_actionRegAddr;
            if (m_dataItem != "")
                actionStr = actionStr + " " + m_dataItem;
            if (m_dataRegAddr != "")
                actionStr = actionStr + " " + m_dataRegAddr;

            ETController.GetNodeCoreStr(m_node, m_core, ref nodeStr, ref coreStr);
            if (nodeStr.Length > 0)
                retStr = actionStr + " (Node = " + nodeStr + ", Core = " + coreStr + ")";
            else
                retStr = actionStr;

            return retStr;
        }
        /// <summary>
        /// On entry nNextState holds the state that exit and single-step actions pass on when they
        /// succeed. On the normal exit it is overwritten with nextState, which stays -1 unless a
        /// branch sets it. Returns false for a null controller, a missing operand, bad indexes or
        /// failed operations.
        /// </summary>
        public bool Execute(ETController Controller, ref int nNextState)
        {
            int nextState = -1;
            bool retVal = true;
            bool createRestoreEntry = false;
            RegisterList regArray;

            if (Controller == null)
                return false;

            regArray = Controller.GetRegisterArray(m_node, m_core);

            // m_node and m_core are left untouched for controller calls. These copies become
            // indexes into the per-node/per-core ArrayLists, and a negative result means no
            // element can be chosen.
            int node = m_node;
            int core = m_core;
            Controller.GetNodeCoreIndex(ref node, ref core);

            if ("Increment Counter" == m_action)
            {
                // The counter number is parsed as decimal and made 0-based, so "1" selects counter
                // 0. Text that is not a number makes Convert.ToInt32 throw a FormatException.
                if (0 < m_actionRegAddr.Length)
                    Controller.IncrementCounter(Convert.ToInt32(m_actionRegAddr, 10)-1);
                else
                    retVal = false;
            }
            else if ("Reset Counter" == m_action)
            {
                if (0 < m_actionRegAddr.Length)
                    Controller.ResetCounter(Convert.ToInt32(m_actionRegAddr, 10) - 1);
                else
                    retVal = false;
            }
            else if ("Go to State" == m_action)
            {
                // Parsed as decimal with no offset, so "5" selects state 5.
                if (0 < m_actionRegAddr.Length)
                    nextState = Convert.ToInt32(m_actionRegAddr, 10);
                else
                    retVal = false;
            }
            else if ("Enter HDT for All" == m_action)
            {
                // nextState is not set here, so the caller receives -1.
                retVal = JTagOperation.EnterHDTDebugModeAll();
            }
            else if ("Exit RIP for All" == m_action)
            {
                // On success the incoming nNextState is handed back unchanged as the next state.
                retVal = Controller.ExitRipAll(m_actionRegAddr);
                if (retVal)
                    nextState = nNextState;
            }
            else if ("Exit Resume for All" == m_action)
            {
                retVal = Controller.ExitResumeAll(m_actionRegAddr);
                if (retVal)
                    nextState = nNextState;
            }
            else if ("Exit HDT for All" == m_action)
            {
                retVal = Controller.ExitHDTAll(m_actionRegAddr);
                if (retVal)
                    nextState = nNextState;
            }
            else if ("Single Step" == m_action)
            {
                retVal = Controller.SingleStep(m_node, m_core);
                if (retVal)
                    nextState = nNextState;
            }
            else if ("Write to GPR" == m_action || 
                     "Write to MSR" == m_action ||
                     "Write to SRB" == m_action)
            {
                Object dataObj;
                Register regObj;
                ulong dataVal;
                ulong regVal;

                // Picking a per-core element needs valid node and core indexes. Without them the
                // code jumps to the common exit and returns false.
                if ((m_dataObj is ArrayList) || (m_actionObj is ArrayList))
                {
                    if ((node < 0) || (core < 0))
                    {
                        retVal = false;
                        goto ExecuteReturn;
                    }
                }

                if (m_dataObj is ArrayList)
                    dataObj = ((m_dataObj as ArrayList)[node] as ArrayList)[core];
                else
                    dataObj = m_dataObj;

                if (m_actionObj is ArrayList)
                    regObj = ((m_actionObj as ArrayList)[node] as ArrayList)[core] as Register;
                else
                    regObj = m_actionObj as Register;

                // The operand is evaluated with the real m_node/m_core, not with the index copies.
                dataVal = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, dataObj, false, ref createRestoreEntry);
                regVal = dataVal;
                // With a partial mask, the register's current value is read from the target and
                // dataVal is merged into it by HDTUtilities.SetBitsValue under m_mask.
                if (m_mask != ulong.MaxValue)
                {
                    regObj.ReadTarget();
                    regVal = regObj.Value;
                    HDTUtilities.SetBitsValue(ref regVal, dataVal, m_mask);
                }

                regObj.Value = regVal;
                // When operand evaluation sets createRestoreEntry, the target is not written and
                // the method returns true at once, leaving nNextState as passed in.
                if (createRestoreEntry)
                    return true;
                retVal = regObj.WriteTarget();
                // A write refused with WRITE_CURRENTLY_UNAVAILABLE is reported as success, again
                // without updating nNextState.
                if (!retVal && regObj.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.WRITE_CURRENTLY_UNAVAILABLE)
                {
                    createRestoreEntry = true;
                    return true;
                }
            }
            else if ("Write to I/O (Byte)"  == m_action ||
                     "Write to I/O (Word)"  == m_action ||
                     "Write to I/O (DWord)" == m_action)
            {
                ulong ioValue;
                ulong regVal;
                uint ioVal;
                uint ioMask;
                int  size;

                // Unlike the register and memory branches, the data object is used as stored, with
                // no per-core selection.
                ioValue = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, m_dataObj, false, ref createRestoreEntry);
               
                if (createRestoreEntry)
                    return true;

                regVal = ioValue;
                if ("Write to I/O (Byte)" == m_action)
                {
                    size = 8;
                    ioMask = 0x000000FF;
                 }
                else if ("Write to I/O (Word)" == m_action)
                {
                    size = 16;
                    ioMask = 0x0000FFFF;
                }
                else
                { 
                    size = 32;
                    ioMask = 0xFFFFFFFF;
                }

                // Only the low 32 bits of the mask take part. For a byte write with the default
                // mask, 0xFFFFFFFF & 0xFF = 0xFF, which is not below 0xFF, so there is no read. A
                // mask of 0x0F gives 0x0F < 0xFF, so the port is read and merged first.
                ioVal = (uint)m_mask & ioMask;
                if (ioVal < ioMask)
                {
                    // The port address is parsed as hex, so "80" means 0x80.
                    regVal = Controller.ReadIO(Convert.ToUInt64(m_actionRegAddr, 16), size);
                    HDTUtilities.SetBitsValue(ref regVal, ioValue, ioVal);
                }
                // The result of WriteIO is not checked, so this branch returns true.
                Controller.WriteIO(Convert.ToUInt64(m_actionRegAddr, 16), size, regVal);
            }
            else if ("Write to Memory" == m_action)
            {
                Object dataObj;
                Object actionObj;
                byte[] byteArr = null;
                ulong memValue;

                if ((m_dataObj is ArrayList) || (m_actionObj is ArrayList))
                {
                    if ((node < 0) || (core < 0))
                    {
                        retVal = false;
                        goto ExecuteReturn;
                    }
                }

                if (m_dataObj is ArrayList)
                    dataObj = ((m_dataObj as ArrayList)[node] as ArrayList)[core];
                else
                    dataObj = m_dataObj;

                if (m_actionObj is ArrayList)
                    actionObj = ((m_actionObj as ArrayList)[node] as ArrayList)[core];
               else
                    actionObj = m_actionObj;

                // A memory source is read as bytes and turned into one ulong. On this path
                // createRestoreEntry is not checked before writing.
                if (dataObj is SPBMemDisasmObj)
                {
                   byteArr = Controller.GetMemoryData(dataObj as SPBMemDisasmObj, ref createRestoreEntry);
                   memValue = HDTUtilities.ConvertByteArrayToUlong(byteArr);
                }
                else
                {
                    memValue = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, dataObj, false, ref createRestoreEntry);
                    if (createRestoreEntry)
                        return true;
                }

                // The mask is applied with a plain AND and the old memory is not read. For
                // example, 0x1234 with mask 0xFF gives 0x34, and the cleared bits are written as
                // zero.
                memValue = memValue & m_mask;
                byteArr = HDTUtilities.ConvertUlongToByteArray(memValue);
                
                if (retVal && (actionObj is SPBMemDisasmObj) && (byteArr != null))
                { 
                    (actionObj as SPBMemDisasmObj).SetupMemTypeRegs = true;
                    // SetupMemTypeRegs is set before Create. Create must succeed before the bytes
                    // are placed at offset 0 and written to the target.
                    retVal = (actionObj as SPBMemDisasmObj).Create();
                    if (retVal)
                    {
                        (actionObj as SPBMemDisasmObj).SetMemBytes(0, byteArr, true);
                        retVal = (actionObj as SPBMemDisasmObj).WriteTarget();
                        // A write refused with HDT_WRITE_MEM_NOT_AVAILABLE is reported as success
                        // and returns early.
                        if (!retVal && (actionObj as SPBMemDisasmObj).WarningCode == MEM_WARNING_CODE.HDT_WRITE_MEM_NOT_AVAILABLE)
                        {
                            createRestoreEntry = true;
                            return true;
                        }
                    }
                }
            }
            else if ("Write to File" == m_action)
            {
                // Needs a SaveTextReportsController as the action object. If the node or core
                // index is negative, nothing is written and retVal stays true.
                if (m_actionObj is SaveTextReportsController)
                {
                    SaveTextReportsController stc;

                    if (node >=0 && core >= 0)
                    {
                        stc = m_actionObj as SaveTextReportsController;
                        // The controller's GPRInitialStart flag sets the compact header and is
                        // cleared after the write. Only the first write while the flag is set gets
                        // that header value.
                        stc.GPRCompactHeader = Controller.GPRInitialStart;
                        retVal = stc.WriteTextFile(true, node, core, true);
                        Controller.GPRInitialStart = false;
                    }
                }
                else
                    retVal = false;
            }
            else if ("Run Perl File" == m_action)
            {
                // The script path comes from m_actionRegAddr. The call's outcome does not affect
                // retVal.
                Controller.RunScriptFile(m_actionRegAddr);
            }
            else if ("Run Debug Registers Setup" == m_action ||
                     "Run BTHB Control Setup" == m_action ||
                     "Run Breakpoint Setup" == m_action)
            {
                // The setup scripts run with this action's node and core, unlike Run Perl File.
                Controller.RunScriptFile(m_node, m_core, m_actionRegAddr);
            }
            else if ("Skip Current Instruction" == m_action)
            {
                MemDisasmObj mObj = new MemDisasmObj();

                // A fresh MemDisasmObj acts on the core that the controller returns for
                // m_node/m_core.
                mObj.SkipCurrentInstruction(Controller.GetCore(m_node, m_core));
            }
            else if ("Replace Current Instruction with NOPs" == m_action)
            {
                MemDisasmObj mObj = new MemDisasmObj();

                mObj.ReplaceCurrentInstrWithNOPs(Controller.GetCore(m_node, m_core));
            }
        // Reached by fall-through from every branch and by the goto on bad indexes. The next state
        // is published only here.
        ExecuteReturn:
            nNextState = nextState;
            return retVal;
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares ActionObj, DataObj, any per-core
        /// ArrayLists and the script file path with the original.
        /// </summary>
        public ThenAction Copy()
        {
            return ((ThenAction)this.MemberwiseClone());
        }
        /// <summary>
        /// Swaps stored Register objects for the ones with the same ID in the current core's
        /// RegisterArray. Nothing changes when the core is null or the object is not a Register,
        /// which includes per-core ArrayLists.
        /// </summary>
        public void ReplaceGlobalObjects(ETController controller)
        {
            Core core = controller.GetCore(m_node, m_core);

            if (m_actionObj is Register && core != null)
                m_actionObj = core.RegisterArray.RegByID(((Register)m_actionObj).ID);

            if (m_dataObj is Register && core != null)
                m_dataObj = core.RegisterArray.RegByID(((Register)m_dataObj).ID);
        }
        #region Constructor/Serialization 

        /// <summary>
        /// Reads the same keys GetObjectData writes, so renaming a key on either side breaks
        /// loading. For script actions, the stored path is replaced by a new temp file holding the
        /// saved script bytes.
        /// </summary>
        public ThenAction(SerializationInfo info, StreamingContext context)
        {
            m_node = (int)info.GetValue("m_node", typeof(int));
            m_core = (int)info.GetValue("m_core", typeof(int));
            m_actionIdx = (int)info.GetValue("m_actionIdx", typeof(int));
            m_action = info.GetValue("m_action", typeof(string)) as string;
            m_actionRegAddrIdx = (int)info.GetValue("m_actionRegAddrIdx", typeof(int));
            m_actionRegAddr = info.GetValue("m_actionRegAddr", typeof(string)) as string;
            m_dataItemIdx = (int)info.GetValue("m_dataItemIdx", typeof(int));
            m_dataItem = info.GetValue("m_dataItem", typeof(string)) as string;
            m_dataRegAddrIdx = (int)info.GetValue("m_dataRegAddrIdx", typeof(int));
            m_dataRegAddr = info.GetValue("m_dataRegAddr", typeof(string)) as string;
            m_actionObj = info.GetValue("m_actionObj", typeof(Object));
            m_dataObj = info.GetValue("m_dataObj", typeof(Object));
            m_mask = (ulong)info.GetValue("m_mask", typeof(ulong));
            if ((m_action == "Run Perl File") ||
                (m_action == "Run Breakpoint Setup") ||
                (m_action == "Run BTHB Control Setup") ||
                (m_action == "Run Debug Registers Setup"))
            {
                FileStream fs;
                byte[] fileData;

                // Path.GetTempFileName creates an empty file with a unique name. FileMode.Create
                // below then overwrites it with the saved bytes.
                m_actionRegAddr = Path.GetTempFileName();
                fileData = (byte[])info.GetValue("Then action file data", typeof(byte[]));
                fs = new FileStream(m_actionRegAddr, FileMode.Create, FileAccess.Write);
                fs.Write(fileData, 0, fileData.Length);
                fs.Flush();
                fs.Close();
                if (m_action == "Run Perl File")
                    m_tempFileUsed = true;
            }
        }
        /// <summary>
        /// For script actions, reads the whole file at m_actionRegAddr into the stream. The file
        /// must exist when serializing, or opening the FileStream throws. m_tempFileUsed is not
        /// written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_node", m_node);
            info.AddValue("m_core", m_core);
            info.AddValue("m_actionIdx", m_actionIdx);
            info.AddValue("m_action", m_action);
            info.AddValue("m_actionRegAddrIdx", m_actionRegAddrIdx);
            info.AddValue("m_actionRegAddr", m_actionRegAddr);
            info.AddValue("m_dataItemIdx", m_dataItemIdx);
            info.AddValue("m_dataItem", m_dataItem);
            info.AddValue("m_dataRegAddrIdx", m_dataRegAddrIdx);
            info.AddValue("m_dataRegAddr", m_dataRegAddr);
            info.AddValue("m_actionObj", m_actionObj);
            info.AddValue("m_dataObj", m_dataObj);
            info.AddValue("m_mask", m_mask);
            if ((m_action == "Run Perl File") ||
                (m_action == "Run Breakpoint Setup") ||
                (m_action == "Run BTHB Control Setup") ||
                (m_action == "Run Debug Registers Setup"))
            {
                FileStream fs = new FileStream(m_actionRegAddr, FileMode.Open, FileAccess.Read);
                byte[] fileData = new byte[fs.Length];
                fs.Read(fileData, 0, fileData.Length);
                fs.Close();
                info.AddValue("Then action file data", fileData);
            }
        }
        #endregion
    }
}
