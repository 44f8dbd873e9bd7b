/*
 * Models the trace registers of each HT device that has the trace function as one node: fourteen
 * register objects, plus subfield objects and condition combos. The constructor builds them from
 * PCI register lists. The UI sets CurrentNode, fetches combo rows and hands choices to
 * ChangeSelections, which ORs masks, pointer bits and trigger values into register Data. Target
 * access runs through HDTGridObject helpers, which get the register array in a one-element list,
 * after the static PCIRegister.m_CpuMask is set from the TAP node. Reader mode, set when
 * ControllerData adopts a mismatched snapshot, keeps reads, writes, StopNow and SetTraceMode off
 * the target.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HTTrace;
using PCIDevices = LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Features.HTTraceDefinition
{
    public partial class HTTDefinitionController : IHDTController, IDisposable
    {
        /// <summary>
        /// Condition lists built by BuildConditionList for the start, stop and capture registers.
        /// The build loop reassigns them for each trace node, so they hold the lists of the last
        /// node built. The ControllerData snapshot carries and compares them.
        /// </summary>
        protected StringCollection m_startList;
        protected StringCollection m_stopList;
        protected StringCollection m_captureList;
        /// <summary>
        /// Subfield objects, indexed as [node][register][field position]. The second level has four
        /// entries, so the START, STOP, CAPTURE and CONTROL enum values used on it must fall
        /// between 0 and 3. Field order follows the register's RegisterFields.
        /// </summary>
        public HDTGridTextBoxObject[][][] m_MainSubfieldObjects;
        /// <summary>
        /// Register objects, indexed as [node][0][slot]; the middle level holds a single row of
        /// fourteen slots. Slots 4 and 5 hold the base/limit and address pointer registers, slots 6
        /// to 13 the trigger command and mask registers, and the enum slots the start, stop,
        /// capture and control registers.
        /// </summary>
        public HDTGridTextBoxObject[][][] m_MainRegisterObjects;
        /// <summary>
        /// Combo-box objects, indexed as [node][register][condition]. Rows exist for START, STOP
        /// and CAPTURE, with one combo per non-empty condition, and each combo offers every
        /// condition of that register as a choice.
        /// </summary>
        protected HDTGridComboBoxObject[][][] m_GridComboBoxes;
        /// <summary>
        /// Disable-bit field objects per node. Positions 0 and 1 come from the first list that
        /// GetDisableObjects returns and position 2 from the second; position 2 stays null when
        /// that list carries no field.
        /// </summary>
        protected HDTGridTextBoxObject[][] m_extraBits;
        /// <summary>
        /// Disable-register objects per node, as [node][0][0..1]. Position 0 owns bits 0 and 1 of
        /// m_extraBits, and position 1 owns bit 2.
        /// </summary>
        protected HDTGridTextBoxObject[][][] m_extraRegisters;
        protected int[] m_coresPerNode;

        /// <summary>
        /// The node that the combo, trigger and text-colour methods work on. It is set through
        /// CurrentNode, which ignores values outside NodeList.
        /// </summary>
        protected int currentNode = 0;
        /// <summary>
        /// True once ControllerData has adopted foreign grid arrays. The Read and Write paths,
        /// StopNow, SetTraceMode and ExitHDTMode then leave the target alone.
        /// </summary>
        public bool m_readerMode = false;

        /// <summary>
        /// Maps a subfield Name to its Description. BuildConditionList fills it, keeping the first
        /// description seen for each name. RetrieveSettingsByIndex reads it for subfield objects
        /// that have no TargetData.
        /// </summary>
        private Hashtable descriptionHash = new Hashtable();
        
        public int[] CoresPerNode
        {
            get
            {
                return m_coresPerNode;
            }
        }

        public bool ReaderMode
        {
            get
            {
                return m_readerMode;
            }
        }


        /// <summary>
        /// Order matters here. The register grids must exist before anything indexes them.
        /// BuildTriggerList fills the table that IsTrigger and AddTriggerExtraInfo consult through
        /// HTTEntryUtilities.TriggerCmds.
        /// </summary>
        public HTTDefinitionController()
            : base()
        {
            BuildRegsFromHTDevices();
            CreateExtraBits();
            HTTEntryUtilities.BuildTriggerList();
            m_coresPerNode = Platform.Current.CoresPerNode;
        }

        /// <summary>
        /// Walks the platform's HT devices. For each device whose function number is the trace
        /// function, it builds that node's fourteen register objects, their subfields and the
        /// condition combos. The node counter moves only on such devices, so the n-th trace device
        /// fills node n. The arrays are sized by NodeList.Count, and nodes past the last trace
        /// device keep null rows.
        /// </summary>
        protected void BuildRegsFromHTDevices()
        {
            PCIRegister start, stop, capture;
            ArrayList bitsToReset = new ArrayList();

            RegisterList regList;
            int node = 0;

            Platform pcircuit = Platform.Current;

            ArrayList httDevices = pcircuit.GetAllHTDevices(0);
            m_MainSubfieldObjects = new HDTGridTextBoxObject[pcircuit.NodeList.Count][][];
            m_MainRegisterObjects = new HDTGridTextBoxObject[pcircuit.NodeList.Count][][];
            m_GridComboBoxes = new HDTGridComboBoxObject[pcircuit.NodeList.Count][][];
            for (int pciNum = 0; pciNum < httDevices.Count; pciNum++)
            {
                PCIDevices.PCIDevice device = httDevices[pciNum] as PCIDevices.PCIDevice;
                if (device.FunctionNumber == HTTraceUtilities.HTTRACE_FUNCTION)
                {
                    // Shapes for this node: one row of fourteen register slots, three combo rows,
                    // and four subfield rows for start, stop, capture and control.
                    m_MainRegisterObjects[node] = new HDTGridTextBoxObject[1][];
                    m_MainRegisterObjects[node][0] = new HDTGridTextBoxObject[14];
                    m_GridComboBoxes[node] = new HDTGridComboBoxObject[3][];
                    m_MainSubfieldObjects[node] = new HDTGridTextBoxObject[4][];

                    regList = device.PCIRegisterList;

                    if (regList != null)
                    {
                        #region Initialized Register Settings
                        // Set up initial controls 
                        start = regList.RegisterByName(HTTraceUtilities.START_REG_NAME) as PCIRegister;
                        stop = regList.RegisterByName(HTTraceUtilities.STOP_REG_NAME) as PCIRegister;
                        capture = regList.RegisterByName(HTTraceUtilities.CAPTURE_REG_NAME) as PCIRegister;

                        m_MainRegisterObjects[node][0][4] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.BASELIMIT_REG_NAME) as PCIRegister);
                        m_MainRegisterObjects[node][0][5] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.ADDRPTR_REG_NAME) as PCIRegister);
                        m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CONTROL] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.CTRL_REG_NAME) as PCIRegister);

                        // Trigger 1 sits one slot above trigger 0 for each value: command high
                        // 6/7, mask high 8/9, command low 10/11 and mask low 12/13.
                        // CombineCommandEventRegisters and AddCommandTrigger rely on this layout.
                        m_MainRegisterObjects[node][0][6] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER0CMDHIGH) as PCIRegister);
                        m_MainRegisterObjects[node][0][10] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER0CMDLOW) as PCIRegister);
                        m_MainRegisterObjects[node][0][8] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER0MASKHIGH) as PCIRegister);
                        m_MainRegisterObjects[node][0][12] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER0MASKLOW) as PCIRegister);

                        m_MainRegisterObjects[node][0][7] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER1CMDHIGH) as PCIRegister);
                        m_MainRegisterObjects[node][0][11] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER1CMDLOW) as PCIRegister);
                        m_MainRegisterObjects[node][0][9] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER1MASKHIGH) as PCIRegister);
                        m_MainRegisterObjects[node][0][13] = new HDTGridTextBoxObject(regList.RegisterByName(HTTraceUtilities.TRIGGER1MASKLOW) as PCIRegister);
                        #endregion

                        // Each condition register goes through the same three steps: wrap it,
                        // build its description and mask lists, then build subfields and combos
                        // from them. BuildConditionList replaces bitsToReset with a new list on
                        // every call, so each register gets masks parallel to its own condition
                        // list.
                        m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.START] = new HDTGridTextBoxObject(start);
                        m_startList = BuildConditionList(start, ref bitsToReset);
                        BuildSubfieldsFromRegisters(node, 
                            (uint)HTDConstants.REG_INDEX.START,
                            ref m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.START],
                            m_startList,
                            bitsToReset);

                        m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.STOP] = new HDTGridTextBoxObject(stop);
                        m_stopList = BuildConditionList(stop, ref bitsToReset);

                        BuildSubfieldsFromRegisters(node, 
                            (uint)HTDConstants.REG_INDEX.STOP,
                            ref m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.STOP],
                            m_stopList,
                            bitsToReset);

                        m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CAPTURE] = new HDTGridTextBoxObject(capture);
                        m_captureList = BuildConditionList(capture, ref bitsToReset);
                        BuildSubfieldsFromRegisters(node, 
                            (uint)HTDConstants.REG_INDEX.CAPTURE,
                            ref m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CAPTURE],
                            m_captureList,
                            bitsToReset);

                        // The control register gets subfields but, with empty lists, no combos.
                        // SetTraceMode, StopNow and ClearTraceControl search these subfields by
                        // name.
                        BuildSubfieldsFromRegisters(node, 
                            (uint)HTDConstants.REG_INDEX.CONTROL,
                            ref m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CONTROL],
                            new StringCollection(),
                            new ArrayList());
                    }

                    // Every register object of the node is subscribed, so a write to that register
                    // from anywhere reloads the matching grid object. Dispose removes these
                    // handlers.
                    foreach (HDTGridTextBoxObject obj in m_MainRegisterObjects[node][0])
                    {
                        (obj.TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(HTTDefinitionController_OnRegisterWrite);
                    }

                    node++;
                }
            }
        }

        /// <summary>
        /// Fills m_MainSubfieldObjects[node][regNum] with one object per register field. When
        /// conditions exist, it also fills m_GridComboBoxes[node][regNum] with one combo per
        /// non-empty condition. It returns false for an invalid node, a register object without a
        /// PCIRegister, condition and mask lists of different lengths, or any exception.
        /// registerObject is never reassigned.
        /// </summary>
        protected bool BuildSubfieldsFromRegisters(int node, uint regNum, ref HDTGridTextBoxObject registerObject,
            StringCollection conditionList, ArrayList maskList)
        {
            try
            {
                HDTGridTextBoxObject newSubfield;
                HDTGridComboBoxObject comboBox;
                string hex;
                RegisterField subfield;

                PCIRegister pciReg = registerObject.TargetData as PCIRegister;

                if (!NodeIsValid(node) || pciReg == null || conditionList.Count != maskList.Count)
                    return false;

                #region CreateComboBoxList
                if (conditionList.Count != 0)
                {
                    int conditionCount = conditionList.Count;
                    // The empty condition that BuildConditionList appends gets no combo, so the
                    // row is one shorter than the list. For a start register with two described
                    // fields, the list has five entries and the row four combos.
                    if (conditionList.Contains(""))
                    {
                        conditionCount--;
                    }
                    m_GridComboBoxes[node][regNum] = new HDTGridComboBoxObject[conditionCount];
                }
                #endregion

                #region Subfields
                m_MainSubfieldObjects[node][regNum] = new HDTGridTextBoxObject[pciReg.RegisterFields.Count];
                for (int i = 0; i < pciReg.RegisterFields.Count; i++)
                {
                    subfield = pciReg.RegisterFields[i] as RegisterField;
                    newSubfield = new HDTGridTextBoxObject(subfield);
                    // CombineTriggerStartStopCapture sets subfield Data and then reads the
                    // register's Data, which depends on this two-way link.
                    newSubfield.AddSubField(registerObject);
                    registerObject.AddSubField(newSubfield);
                    m_MainSubfieldObjects[node][regNum][i] = newSubfield;
                }
                #endregion

                #region Create ComboBoxes
                // Combo i is created for each non-empty condition i. Because the empty condition
                // is last, indexes 0 to count-2 fill the row exactly. The inner loop tests
                // conditionList[i], which is non-empty here, so every condition j, the empty one
                // included, is added as a choice.
                for (int i = 0; i < conditionList.Count; i++)
                {
                    if (!conditionList[i].Equals(""))
                    {
                        comboBox = new HDTGridComboBoxObject(pciReg);

                        for (int j = 0; j < conditionList.Count; j++)
                        {
                            // Masks are rendered as eight upper-case hex digits, so mask 254
                            // becomes 000000FE and the empty choice 00000000.
                            // CombineBitsFromComboBoxes parses a combo's Data with base 16.
                            hex = String.Format("{0:X8}", maskList[j]);
                            if (!conditionList[i].Equals(""))
                            {
                                comboBox.AddValue(conditionList[j], hex);
                            }
                        }
                        this.m_GridComboBoxes[node][regNum][i] = comboBox;
                    }
                }
                #endregion
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the disable-register objects and their bit objects for every index below
        /// Platform.Current.Count, taking registers and fields from
        /// HTTraceUtilities.GetDisableObjects. The fields are attached as subfields of their
        /// register objects. SetDisableBits then reads these registers, sets the bits and writes
        /// them back.
        /// </summary>
        private void CreateExtraBits()
        {
            // These outer arrays use Platform.Current.Count, while the register grids use
            // NodeList.Count.
            this.m_extraRegisters = new HDTGridTextBoxObject[Platform.Current.Count][][];
            this.m_extraBits = new HDTGridTextBoxObject[Platform.Current.Count][];
            for (int i = 0; i < this.m_extraRegisters.Length; i++)
            {
                this.m_extraRegisters[i] = new HDTGridTextBoxObject[1][];
            }
            for (int i = 0; i < this.m_extraRegisters.Length; i++)
            {
                this.m_extraBits[i] = new HDTGridTextBoxObject[3];
                this.m_extraRegisters[i][0] = new HDTGridTextBoxObject[2];
            }
            for (int i = 0; i < Platform.Current.Count; i++)
            {
                // Get LDT Disable registers
                ArrayList[] lists = HTTraceUtilities.GetDisableObjects(i);
                // The second list's register gets an object unconditionally. Its field is
                // optional: m_extraBits[i][2] stays null when that list holds no RegisterField at
                // index 1.
                this.m_extraRegisters[i][0][1] = new HDTGridTextBoxObject(lists[1][0] as Register);
                HDTGridTextBoxObject register = this.m_extraRegisters[i][0][1];
                RegisterField field = lists[1][1] as RegisterField;
                if (field != null)
                {
                    this.m_extraBits[i][2] = new HDTGridTextBoxObject(field);
                    register.AddSubField(this.m_extraBits[i][2]);
                }

                // Get SendWithNop... disable bits
                Register reg = lists[0][0] as Register;
                this.m_extraRegisters[i][0][0] = new HDTGridTextBoxObject(reg);
                HDTGridTextBoxObject subregister = this.m_extraRegisters[i][0][0];
                this.m_extraBits[i][0] = new HDTGridTextBoxObject(lists[0][1] as RegisterField);
                this.m_extraBits[i][1] = new HDTGridTextBoxObject(lists[0][2] as RegisterField);
                subregister.AddSubField(this.m_extraBits[i][0]);
                subregister.AddSubField(this.m_extraBits[i][1]);
            }
        }
        
        /// <summary>
        /// Returns the descriptions of the register's selectable conditions and, through maskList,
        /// their data masks in the same order. Fields are taken from last to first, and those whose
        /// description ends with either trigger suffix are left out. The capture register gets ALL
        /// in front. Each non-null register's list ends with the two command-trigger entries and an
        /// empty entry. For fields A then B, the result is B, A, Command Trigger 0, Command Trigger
        /// 1, empty, with masks B, A, 255, 254, 0.
        /// </summary>
        protected StringCollection BuildConditionList(PCIRegister register, ref ArrayList maskList)
        {
            StringCollection list = new StringCollection();
            // maskList is replaced before the checks, so callers always get a fresh list. That
            // list is empty when the register or its name is null.
            maskList = new ArrayList();
            if (register != null && register.Name != null && maskList != null)
            {
                if (register.RegisterFields != null)
                {
                    string description;
                    RegisterField subField;

                    for (int i = register.RegisterFields.Count - 1; i > -1; i--)
                    {
                        subField = register.RegisterFields[i] as RegisterField;
                        if (subField != null)
                        {
                            description = subField.Description;
                            if (description != null)
                            {
                                // Descriptions are recorded before the trigger filter, so trigger
                                // subfields also get an entry. A name already present keeps its
                                // first description.
                                if (!this.descriptionHash.ContainsKey(subField.Name))
                                {
                                    this.descriptionHash.Add(subField.Name, description);
                                }

                                if (!description.EndsWith(HTDConstants.trigger0) && !description.EndsWith(HTDConstants.trigger1))
                                {
                                    list.Add(description);
                                    maskList.Add(subField.DataMask);
                                }
                            }
                        }
                    }
                }

                // Capture register can get more than one packet ocurring at once, so we check for that here
                if (register.Name.Equals(HTTraceUtilities.CAPTURE_REG_NAME))
                {
                    // ALL is inserted at the front together with its own combined mask, which
                    // keeps the description and mask lists aligned.
                    list.Insert(0, "ALL");
                    maskList.Insert(0, 0x9F1F0000u);
                }
                
                list.Add("Command Trigger 0");
                maskList.Add(255);
                list.Add("Command Trigger 1");
                maskList.Add(254);

                // The empty entry, paired with mask 0, is offered as a choice in every combo but
                // gets no combo of its own.
                list.Add("");
                maskList.Add(0);
            }
            return list;
        }
 
        /// <summary>
        /// Invalid nodes are ignored without notice, so currentNode keeps its previous value.
        /// </summary>
        public int CurrentNode
        {
            set
            {
                if (NodeIsValid(value))
                {
                    currentNode = value;
                }
            }
        }

        /// <summary>
        /// Moves every node's pointer back to its base. The helper fills, for each node, the
        /// control value carrying the pointer's upper bits and the pointer at the base. The control
        /// value is written into the CONTROL slot and the pointer into slot 5. When resetControl
        /// is set, the control register is cleared on the target before the write.
        /// </summary>
        public void AutoSetPointerToBase(int tapNode, bool setPtr, bool resetControl)
        {
            if (setPtr)
            {
                ulong[] baseAtZero = new ulong[m_MainRegisterObjects.Length];
                ulong[] currentPtr = new ulong[m_MainRegisterObjects.Length];
                HDTGridTextBoxObject obj;
                // The helper fills both arrays for every node before any write. Each node then
                // gets its control value written first and its pointer second. ToString("X") gives
                // unpadded upper-case hex, so 0x1A40 is written as 1A40.
                HTTraceUtilities.SetAllAddressPtrToBase(tapNode, ref currentPtr, ref baseAtZero);
                for (int node = 0; node < m_MainRegisterObjects.Length; node++)
                {
                    obj = m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CONTROL];
                    obj.Data = currentPtr[node].ToString("X");
                    // ClearTraceControl writes zero to the target and then restores the new Data
                    // text. The write below therefore still sends the value just set.
                    if (resetControl)
                    {
                        ClearTraceControl(node);
                    }
                    obj.WriteReadTarget();
                    obj = m_MainRegisterObjects[node][0][5];
                    obj.Data = baseAtZero[node].ToString("X");
                    obj.WriteReadTarget();
                }
            }
        }

        /// <summary>
        /// Returns the register object in slot stateNum of the node's single row, or null when the
        /// node or slot is out of range. Slots run from 0 to 13.
        /// </summary>
        public HDTGridObject GetHDTView(int htNode, int stateNum)
        {
            if (NodeIsValid(htNode) &&
                stateNum >= 0 && (stateNum < this.m_MainRegisterObjects[htNode][0].Length))
            {
                return this.m_MainRegisterObjects[htNode][0][stateNum];
            }
            return null;
        }

        public int NumberRegistersDisplayed
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Counts the node's register objects whose state is DIRTY. Any exception, such as a node
        /// index outside the array or a node without a row, makes the result 0, even if some
        /// objects were already counted.
        /// </summary>
        public int DirtyCount(int htNode)
        {
            int count = 0;

            try
            {
                foreach (HDTGridTextBoxObject obj in this.m_MainRegisterObjects[htNode][0])
                {
                    if (obj != null && obj.DataState == VALUE_STATUS.DIRTY)
                    {
                        count++;
                    }
                }
            }
            catch
            {
                count = 0;
            }

            return count;
        }

        /// <summary>
        /// Package the associated register as an array so HDTLib 
        /// can use it to read/write to target
        /// </summary>
        private ArrayList HDTGridArray
        {
            get
            {
                // A new list is built on each read, but its single element is the controller's own
                // register array, not a copy.
                ArrayList oneElementList = new ArrayList();
                oneElementList.Add(m_MainRegisterObjects);
                return oneElementList;
            }
        }

        /// <summary>
        /// Reads the node's registers only outside reader mode and only for a valid node.
        /// IsAccessible first sets the shared CPU mask from tapNode.
        /// </summary>
        public void Read(int tapNode, int htNode)
        {
            if (IsAccessible(tapNode, htNode, false))
            {
                HDTGridObject.Read(HDTGridArray, htNode, 0);
            }
        }

        /// <summary>
        /// Sets Data to 0 in every node's registers except those named as base/limit or address
        /// pointer. htNode only gates the call, and nothing is written to the target here.
        /// </summary>
        public void ResetRegistersToZero(int tapNode, int htNode)
        {
            if (IsAccessible(tapNode, htNode, false))
            {
                for (int i = 0; i < m_MainRegisterObjects.Length; i++)
                {
                    foreach (HDTGridTextBoxObject g in m_MainRegisterObjects[i][0])
                    {
                        if (g.Name != HTTraceUtilities.BASELIMIT_REG_NAME &&
                            g.Name != HTTraceUtilities.ADDRPTR_REG_NAME)
                        {
                            g.Data = "0";
                        }
                    }
                }
            }
        }

        public void WriteAll(int tapNode, int htNode, bool resetControl)
        {
            ArrayList objects = HDTGridArray;
            // ClearInitialRegisters runs before the access check, so it edits the node's objects
            // even when the write is then skipped. objects wraps the live array, so the zeros are
            // what WriteAll sends.
            ClearInitialRegisters(htNode, ref objects);
            if (IsAccessible(tapNode, htNode, resetControl))
            {
                HDTGridObject.WriteAll(objects, htNode, 0);
            }
        }

        /// <summary>
        /// Sends only the node's changed registers. With resetControl, IsAccessible first clears
        /// the node's control register on the target.
        /// </summary>
        public void WriteChanges(int tapNode, int htNode, bool resetControl)
        {
            if (IsAccessible(tapNode, htNode, resetControl))
            {
                HDTGridObject.WriteChanges(HDTGridArray, htNode, 0);
            }
        }

        /// <summary>
        /// With resetControl, every node's control register is cleared on the target, not only
        /// htNode's. The zeros from ClearInitialRegisters reach the final call even though it
        /// builds a new wrapper, because both wrappers hold the same array.
        /// </summary>
        public void WriteToAllNodes(int tapNode, int htNode, bool resetControl)
        {
            if (IsAccessible(tapNode, htNode, false))
            {
                if (resetControl)
                {
                    ClearAllTraceControls();
                }
                ArrayList objects = HDTGridArray;
                ClearInitialRegisters(htNode, ref objects);
                HDTGridObject.WriteToAllNodesCores(HDTGridArray, htNode, 0);
            }
        }
        
        /// <summary>
        /// This method will clear the ctl, addressptr, and baselimit registers
        /// on the given node. We need this becuase if we have changed them,
        /// but haven't saved them, and then read their state, we don't want
        /// to write what we originally read in, but we want to write the 
        /// registers to zero.
        /// </summary>
        /// <param name="htNode"></param>
        /// <param name="registers"></param>
        private void ClearInitialRegisters(int htNode, ref ArrayList registers)
        {
            HDTGridTextBoxObject[][][] registerList = (HDTGridTextBoxObject[][][])registers[0];
            HDTGridTextBoxObject controlRegister = registerList[htNode][0][(int)HTDConstants.REG_INDEX.CONTROL];
            ulong controlAddress = ((controlRegister.TargetData as PCIRegister) as Register).Address;
            foreach (HDTGridTextBoxObject r in registerList[htNode][0])
            {
                // Only registers still in INITIAL state and at addresses strictly above the
                // control register's are zeroed, so the control register and edited registers keep
                // their Data. With control at 0x80, an untouched register at 0x84 becomes 0, while
                // one at 0x7C stays as it is.
                if (r.DataState == VALUE_STATUS.INITIAL)
                {
                    if (((r.TargetData as PCIRegister) as Register).Address > controlAddress)
                    {
                        r.Data = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Works like WriteToAllNodes but sends only changes, and leaves INITIAL registers as they
        /// are.
        /// </summary>
        public void WriteChangesToAllNodes(int tapNode, int htNode, bool resetControl)
        {
            if (IsAccessible(tapNode, htNode, false))
            {
                if (resetControl)
                {
                    ClearAllTraceControls();
                }
                HDTGridObject.WriteChangesToAllNodesCores(HDTGridArray, htNode, 0);
            }
        }

        /// <summary>
        /// Returns whether debug mode is ready. When entry is requested outside reader mode, it
        /// calls EnterHDTDebugModeAll only if DBREADY is not already asserted for all, and
        /// otherwise reports true. In every other case it reports the DBREADY state it sampled.
        /// </summary>
        public bool EnterHDTMode(bool enterExitHDTMode)
        {
            bool HDTReady = true;
            bool isDBReady = JTagOperation.IsDBReadyAssertedAll();
            // if we are in reader mode, then we are already in HDT mode
            // DBREADY went high during reset
            if (!this.m_readerMode && enterExitHDTMode == true)
            {
                if (!isDBReady)
                {
                    HDTReady = JTagOperation.EnterHDTDebugModeAll();
                }
            }
            else
            {
                HDTReady = isDBReady;
            }
            return HDTReady;
        }

        /// <summary>
        /// Short-circuits to true in reader mode or when exit is not requested. RESUME_IP is
        /// therefore sent only when exitHDTMode is true outside reader mode, and the method then
        /// returns that call's result.
        /// </summary>
        public bool ExitHDTMode(bool exitHDTMode)
        {
            // if we are in reader mode, this function will do nothing
            return this.m_readerMode
                || !exitHDTMode
                || JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
        }

        /// <summary>
        /// Stops tracing on htNode, or on every node when htNode equals Platform.Current.Count. It
        /// sets the StopNow and FlushTcb subfields to 1 and writes all collected stop registers
        /// before any control register. A node whose register lacks the named subfield is not
        /// written.
        /// </summary>
        public void StopNow(int tapNode, int htNode)
        {
            if (!this.m_readerMode)
            {
                int firstNode;
                int lastNode;
                HDTGridTextBoxObject[] registerList;
                ArrayList writeList = new ArrayList();

                // htNode equal to the platform count selects the range 0 to count-1; any other
                // value selects that single node. SetDisableBits and SetTraceMode use the same
                // rule.
                if (htNode == Platform.Current.Count)
                {
                    firstNode = 0;
                    lastNode = htNode;
                }
                else
                {
                    firstNode = htNode;
                    lastNode = firstNode + 1;
                }
                // The CPU mask is a static on PCIRegister, so it must be set for tapNode before
                // any WriteReadTarget below.
                PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

                #region Stop Node Now
                for (int i = firstNode; i < lastNode; i++)
                {
                    registerList = this.m_MainSubfieldObjects[i][(int)HTDConstants.REG_INDEX.STOP];
                    foreach (HDTGridTextBoxObject subField in registerList)
                    {
                        if (subField.Name == "StopNow")
                        {
                            subField.Data = "1";
                            writeList.Add(this.m_MainRegisterObjects[i][0][(int)HTDConstants.REG_INDEX.STOP]);
                        }
                    }
                }
                for (int i = firstNode; i < lastNode; i++)
                {
                    registerList = this.m_MainSubfieldObjects[i][(int)HTDConstants.REG_INDEX.CONTROL];
                    foreach (HDTGridTextBoxObject subField in registerList)
                    {
                        if (subField.Name == "FlushTcb")
                        {
                            // FlushTcb stays 1 in the object afterwards. While it does,
                            // ClearTraceControl skips this node's control register.
                            subField.Data = "1";
                            writeList.Add(this.m_MainRegisterObjects[i][0][(int)HTDConstants.REG_INDEX.CONTROL]);
                        }
                    }
                }
                foreach (HDTGridTextBoxObject obj in writeList)
                {
                    obj.WriteReadTarget();
                }
                #endregion
            }
        }

        /// <summary>
        /// Gate used by Read, ResetRegistersToZero and the write methods. Outside reader mode and
        /// for a valid node, it sets the shared CPU mask from tapNode and returns true. With
        /// resetControl, it also clears that node's control register on the target before
        /// returning.
        /// </summary>
        private bool IsAccessible(int tapNode, int htNode, bool resetControl)
        {
            if (!this.m_readerMode && NodeIsValid(htNode))
            {
                PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
                if (resetControl)
                {
                    ClearTraceControl(htNode);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the disable bits to 1 on htNode, or on all nodes when htNode equals
        /// Platform.Current.Count, by a read, modify and write of each disable register. The reads
        /// come first, so the write-back starts from the target's current contents.
        /// </summary>
        public void SetDisableBits(int tapNode, int htNode)
        {
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            
            int firstNode;
            int lastNode;
            if (htNode == Platform.Current.Count)
            {
                firstNode = 0;
                lastNode = htNode;
            }
            else
            {
                firstNode = htNode;
                lastNode = firstNode + 1;
            }
            RegisterField field;
            for (int n = firstNode; n < lastNode; n++)
            {
                foreach (HDTGridTextBoxObject obj in this.m_extraRegisters[n][0])
                {
                    if (obj != null)
                    {
                        obj.ReadTarget();
                    }
                }

                // Bits are set on the RegisterField targets directly rather than through the Data
                // text. Null slots, such as an absent position 2, are skipped.
                foreach (HDTGridTextBoxObject obj2 in this.m_extraBits[n])
                {
                    if ((obj2 != null) && (obj2.TargetData != null))
                    {
                        field = obj2.TargetData as RegisterField;
                        if (field != null)
                        {
                            field.Value = 1;
                        }
                    }
                }

                foreach (HDTGridTextBoxObject obj in this.m_extraRegisters[n][0])
                {
                    if (obj != null)
                    {
                        obj.WriteReadTarget();
                    }
                }
            }
        }

        /// <summary>
        /// Puts the control register of htNode, or of all nodes when htNode equals
        /// Platform.Current.Count, into trace mode and writes it. TCBMode follows useTCBMode, while
        /// TraceMode and MPEnable become 1. Reader mode or a negative htNode does nothing.
        /// </summary>
        public void SetTraceMode(int tapNode, int htNode, bool resetControl, bool useTCBMode)
        {
            int firstNode;
            int lastNode;
            if (!this.m_readerMode && htNode >= 0)
            {
                if (htNode == Platform.Current.Count)
                {
                    firstNode = 0;
                    lastNode = htNode;
                }
                else
                {
                    firstNode = htNode;
                    lastNode = firstNode + 1;
                }

                PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
                int IDX = (int)HTDConstants.REG_INDEX.CONTROL;
                for (int i = firstNode; i < lastNode; i++)
                {
                    foreach (HDTGridTextBoxObject subField in m_MainSubfieldObjects[i][IDX])
                    {
                        if ( subField.Name == HTTraceUtilities.TCBMode )
                        {
                            if (useTCBMode)
                            {
                                subField.Data = "1";
                            }
                            else
                            {
                                subField.Data = "0";
                            }
                        }
                        else if (subField.Name == HTTraceUtilities.TraceMode)
                        {
                            subField.Data = "1";
                        }
                        else if (subField.Name == HTDConstants.MPEnable)
                        {
                            subField.Data = "1";
                        }
                    }
                    // Clearing happens after the subfields are set. ClearTraceControl restores the
                    // Data text after writing zero, so the write below still sends the new mode
                    // bits.
                    if (resetControl)
                    {
                        ClearTraceControl(i);
                    }
                    this.m_MainRegisterObjects[i][0][IDX].WriteReadTarget();
                }
            }
        }

        /// <summary>
        /// Clears every node's control register on the target through ClearTraceControl, with the
        /// same FlushTcb exception.
        /// </summary>
        private void ClearAllTraceControls()
        {
            for (int i = 0; i < Platform.Current.Count; i++)
            {
                ClearTraceControl(i);
            }
        }

        /// <summary>
        /// Writes 0 to the node's control register on the target and puts the old Data text back
        /// into the object, so pending edits survive for a later write. It does nothing while the
        /// object's FlushTcb subfield Data is 1.
        /// </summary>
        private void ClearTraceControl(int htNode)
        {
            bool writeCtrl = true;
            foreach (HDTGridTextBoxObject obj2 in this.m_MainSubfieldObjects[htNode][(int)HTDConstants.REG_INDEX.CONTROL])
            {
                if ((obj2.Name == "FlushTcb") && (obj2.Data == "1"))
                {
                    writeCtrl = false;
                }
            }
            if (writeCtrl)
            {
                HDTGridTextBoxObject obj3 = this.m_MainRegisterObjects[htNode][0][(int)HTDConstants.REG_INDEX.CONTROL];
                string data = obj3.Data;
                obj3.Data = "0";
                obj3.WriteReadTarget();
                obj3.Data = data;
            }          
        }
        
        /// <summary>
        /// Handler for every subscribed register. A write to a register reloads each grid object,
        /// across all nodes, whose TargetData is that same register instance. Null node rows are
        /// skipped.
        /// </summary>
        private void HTTDefinitionController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            for( int i = 0; i < m_MainRegisterObjects.Length; i++)
            {
                if ( m_MainRegisterObjects[i] != null )
                {
                    for( int j = 0; j < m_MainRegisterObjects[i][0].Length; j++ )
                    {
                        if (m_MainRegisterObjects[i][0][j].TargetData != null &&
                            sender == m_MainRegisterObjects[i][0][j].TargetData)
                        {
                            m_MainRegisterObjects[i][0][j].ReloadData();
                        }
                    }
                }
            }        
        }

        /// <summary>
        /// Builds display text for the set subfields of one register on node. A value of exactly 1
        /// adds the bare description. A larger value, or a longer text such as 01, adds the
        /// description followed by AddTrcCmdPtr's text in parentheses. Command-trigger text from
        /// RetrieveCommandTrigger is then appended, and an empty result becomes EMPTY_VALUE. An
        /// invalid node returns an empty list.
        /// </summary>
        public ArrayList RetrieveSettingsByIndex(int node, HTDConstants.REG_INDEX index)
        {
            ArrayList valueList = null;
            ArrayList regList = new ArrayList();
            ulong val = 0;
            string description = "";
            int regIndex = (int)index;
            bool isTrigger = false;
            if ( NodeIsValid(node) &&  m_MainSubfieldObjects[node].Length > regIndex)
            {
                foreach (HDTGridTextBoxObject subObject in (HDTGridTextBoxObject[])m_MainSubfieldObjects[node][regIndex])
                {
                    if (subObject != null && subObject.Data != null && subObject.Data != "" )
                    {
                        try
                        {
                            // A subfield without TargetData takes its description from
                            // descriptionHash by name. With a target, trigger descriptions are
                            // skipped here, and the triggers appear through RetrieveCommandTrigger
                            // instead.
                            isTrigger = subObject.TargetData == null;
                            if (isTrigger)
                            {
                                description = (string)descriptionHash[subObject.Name];
                            }
                            else
                            {
                                description = (subObject.TargetData as RegisterField).Description;
                            }

                            if (description != null)
                            {
                                if (!IsTrigger(description) || isTrigger)
                                {
                                    val = Convert.ToUInt64(subObject.Data, 16);
                                    if (val == 1 && subObject.Data.Length == 1)
                                    {
                                        regList.Add(description);
                                    }
                                    else if (val >= 1)
                                    {
                                        // AddTrcCmdPtr fills index 2 only for DstPtr or SrcPtr
                                        // fields; for other fields the index throws and the catch
                                        // drops the entry. For a DstPtr value of 5, the
                                        // parenthesised text is the TRC_SRI and HT_LINK0 names
                                        // joined by a comma.
                                        valueList = AddTrcCmdPtr(subObject);
                                        regList.Add(description + " (" + valueList[2] + ")");
                                    }
                                }                                
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Trigger text is read from currentNode, not from the node parameter.
                RetrieveCommandTrigger(index, ref regList);

                if (regList.Count == 0)
                {
                    regList.Add(HTDConstants.EMPTY_VALUE);
                }
            }
            return regList;
        }

        /// <summary>
        /// Applies combo choices on currentNode. START first zeroes the control register's Data,
        /// then combines ifList into the start register and thenList into the capture register.
        /// STOP combines ifList into the stop register. Any other index, or an invalid currentNode,
        /// returns false without changes.
        /// </summary>
        public bool ChangeSelections(HTDConstants.REG_INDEX registerIndex, ArrayList ifList, ArrayList thenList)
        {
            int i;
            HDTGridComboBoxObject[] comboList;
            bool dirty = false;
            if ( NodeIsValid(currentNode) )
            {
                if (registerIndex == HTDConstants.REG_INDEX.START)
                {
                    // Reset control register if we change start or capture
                    m_MainRegisterObjects[currentNode][0][(int)HTDConstants.REG_INDEX.CONTROL].Data = "0";
                    
                    i = (int)HTDConstants.REG_INDEX.START;
                    comboList = m_GridComboBoxes[currentNode][i];
                    dirty = CombineBitsFromComboBoxes(comboList, m_MainRegisterObjects[currentNode][0][i], ifList);

                    i = (int)HTDConstants.REG_INDEX.CAPTURE;
                    comboList = m_GridComboBoxes[currentNode][i];
                    // The |= means START reports dirty when either the start or capture
                    // result is dirty.
                    dirty |= CombineBitsFromComboBoxes(comboList, m_MainRegisterObjects[currentNode][0][i], thenList);
                }
                else if (registerIndex == HTDConstants.REG_INDEX.STOP)
                {
                    i = (int)HTDConstants.REG_INDEX.STOP;
                    comboList = m_GridComboBoxes[currentNode][i];
                    dirty = CombineBitsFromComboBoxes(comboList, m_MainRegisterObjects[currentNode][0][i], ifList);
                }
            }
            return dirty;
        }

        /// <summary>
        /// Finds the table entry whose first element equals the combo's text and turns it into
        /// bits. Pointer entries go through CombineTrcPtr and are shifted by 24 for DstPtr or by 16
        /// for SrcPtr. Trigger entries go through CombineCommandTrigger for the combo's register. A
        /// later matching entry overwrites an earlier one. The return value only says whether the
        /// text is a pointer or a trigger, so it can be true while val is 0.
        /// </summary>
        protected bool CombineExtraBits(ArrayList extraBits, HDTGridComboBoxObject gridObject, ref ulong val)
        {
            bool hasExtraInfo = false;
            val = 0;
            if (extraBits != null && gridObject != null)
            {
                HTDConstants.REG_INDEX triggerRegIndex;
                string activeReg;
                foreach (ArrayList tableEntry in extraBits)
                {
                    if (tableEntry[0].Equals(gridObject.ComboBoxText))
                    {
                        if (IsPtr(gridObject.ComboBoxText))
                        {
                            // An entry listing the TRC_SRI and HT_LINK1 names gives 1 | 8 = 9,
                            // which DstPtr shifts to 0x09000000.
                            val = CombineTrcPtr(tableEntry);
                            if (gridObject.ComboBoxText.Equals(HTDConstants.STRING_DSTPTR))
                            {
                                val = (val << 24);
                            }
                            else if (gridObject.ComboBoxText.Equals(HTDConstants.STRING_SRCPTR))
                            {
                                val = (val << 16);
                            }
                        }
                        else if (IsTrigger(gridObject.ComboBoxText))
                        {
                            // The trigger register is chosen by the name of the combo's target
                            // register. Anything not named start or stop is treated as capture.
                            activeReg = ((gridObject.TargetData as PCIRegister) as Register).Name;
                            if (activeReg.Equals(HTTraceUtilities.START_REG_NAME))
                            {
                                triggerRegIndex = HTDConstants.REG_INDEX.START;
                            }
                            else if (activeReg.Equals(HTTraceUtilities.STOP_REG_NAME))
                            {
                                triggerRegIndex = HTDConstants.REG_INDEX.STOP;
                            }
                            else
                            {
                                triggerRegIndex = HTDConstants.REG_INDEX.CAPTURE;
                            }
                            val = CombineCommandTrigger(tableEntry, triggerRegIndex);
                        }
                    }
                }
                hasExtraInfo = HasExtraInfo(gridObject.ComboBoxText);
            }
            return hasExtraInfo;
        }

        // Combine the selected register entries, and writes them to the controller register fields
        protected bool CombineBitsFromComboBoxes(HDTGridComboBoxObject[] subfieldList, HDTGridTextBoxObject mainObject, ArrayList extraBits)
        {
            // ORs the values of all combos of one register into its register object. Pointer and
            // trigger combos contribute the value from CombineExtraBits and mark the result dirty.
            // Other combos contribute their hex Data when their text is non-empty and their state
            // is not INITIAL. Any exception returns false.
            bool dirty;
            bool hasExtraInfo;
            ulong fieldValue, extraValue;
            string hexNumber;
            try
            {
                dirty = false;
                hasExtraInfo = false;
                fieldValue = 0;
                extraValue = 0;

                // ReloadData runs before the combination, so the comparison below is made against
                // the reloaded Data.
                mainObject.ReloadData();

                if (subfieldList != null && subfieldList.Length != 0)
                {
                    foreach (HDTGridComboBoxObject field in subfieldList)
                    {
                        extraValue = 0;
                        hasExtraInfo = CombineExtraBits(extraBits, field, ref extraValue);
                        if (hasExtraInfo)
                        {
                            fieldValue |= extraValue;
                            dirty = true;
                        }
                        else if (!field.ComboBoxText.Equals("")
                            && field.DataState != VALUE_STATUS.INITIAL)
                        {
                            fieldValue |= Convert.ToUInt64(field.Data, 16);
                        }
                    }

                    // The value is formatted as eight upper-case digits and written only when it
                    // differs, so selections that leave the value unchanged do not touch the
                    // register's Data. Combos with Data 00000004 and 00000010 give 00000014.
                    hexNumber = string.Format("{0:X8}", fieldValue);
                    if (!mainObject.Data.Equals(hexNumber))
                    {
                        mainObject.Data = hexNumber;
                    }
                }

                // The result is dirty when any extra-info combo was seen or the register's state
                // is not INITIAL. This also covers edits made before this call.
                dirty = mainObject.DataState != VALUE_STATUS.INITIAL || dirty;

                
            }
            catch
            {
                dirty = false;
            }

            return dirty;
        }

        /// <summary>
        /// Refreshes the combo row of a register on currentNode from its subfields. Each subfield
        /// with a non-zero value fills the next combo in order, provided its description is a
        /// choice of that combo or is a trigger. The first trigger-0 and trigger-1 subfields become
        /// Command texts. A further trigger subfield blanks the current combo without advancing, so
        /// the next match overwrites it. Combos left over are reset to empty and INITIAL.
        /// </summary>
        protected void CopyFromMainObjectsToComboObjects(HTDConstants.REG_INDEX registerIndex)
        {
            string description;
            HDTGridComboBoxObject combo;
            int comboIndex = 0;
            ulong mask = 0;
            bool trigger0Exists = false, trigger1Exists = false;
            bool isTrigger;

            foreach (HDTGridTextBoxObject obj in m_MainSubfieldObjects[currentNode][(int)registerIndex])
            {
                if (!obj.Data.Equals(""))
                {
                    mask = Convert.ToUInt64(obj.Data, 16);
                    if (mask != 0)
                    {
                        description = (obj.TargetData as RegisterField).Description;
                        combo = m_GridComboBoxes[currentNode][(int)registerIndex][comboIndex];
                        isTrigger = IsTrigger(description);

                        if (combo.Descriptions.Contains(description) || isTrigger)
                        {
                            if (isTrigger)
                            {
                                // Take non-zero subfields D, T0a and T0b, where both T names end
                                // with the trigger-0 suffix. Combo 0 shows D and combo 1 shows the
                                // Command trigger-0 text. Combo 2 is blanked and then reset by the
                                // final loop.
                                if (description.EndsWith(HTDConstants.trigger0) && !trigger0Exists)
                                {
                                    combo.ComboBoxText = "Command " + HTDConstants.trigger0;
                                    trigger0Exists = true;
                                    comboIndex++;
                                }
                                else if (description.EndsWith(HTDConstants.trigger1) && !trigger1Exists)
                                {
                                    combo.ComboBoxText = "Command " + HTDConstants.trigger1;
                                    trigger1Exists = true;
                                    comboIndex++;
                                }
                                else
                                {
                                    combo.ComboBoxText = "";
                                }
                            }
                            else
                            {
                                combo.ComboBoxText = description;
                                comboIndex++;
                            }

                            // The combo takes the subfield's state, so GetTextColor colours it the
                            // same way as the field behind it.
                            combo.DataState = obj.DataState;
                        }
                    }
                }
            }

            for (int i = comboIndex; i < this.m_GridComboBoxes[currentNode][(int)registerIndex].Length; i++)
            {
                combo = this.m_GridComboBoxes[currentNode][(int)registerIndex][i];
                combo.ComboBoxText = "";
                combo.DataState = VALUE_STATUS.INITIAL;
            }
        }

        /// <summary>
        /// A null combo asks for the colour of the register object itself on currentNode; otherwise
        /// the combo's own state decides.
        /// </summary>
        public Color GetTextColor(HTDConstants.REG_INDEX registerIndex, HDTGridObject combo)
        {
            if (combo == null)
            {
                return HDTColor.GetTextColor(this.m_MainRegisterObjects[currentNode][0][(int)registerIndex].DataState);
            }
            return HDTColor.GetTextColor(combo.DataState);
        }

        /// <summary>
        /// Any clause that mentions either trigger suffix reports dirty at once. Otherwise the node
        /// is dirty when its control register or the given register is DIRTY. An invalid node
        /// returns false before the clauses are checked.
        /// </summary>
        public bool ShowAsDirty(int node, ArrayList clauseList, HTDConstants.REG_INDEX state)
        {
            bool retVal = false;

            if (NodeIsValid(node))
            {
                if (clauseList != null)
                {
                    foreach (string text in clauseList)
                    {
                        if ((text.IndexOf(HTDConstants.trigger0) >= 0) || (text.IndexOf(HTDConstants.trigger1) >= 0))
                        {
                            return true;
                        }
                    }
                }
                retVal = m_MainRegisterObjects[node][0][(int)HTDConstants.REG_INDEX.CONTROL].DataState == VALUE_STATUS.DIRTY;
                retVal |= ( this.m_MainRegisterObjects[node][0][(int)state].DataState == VALUE_STATUS.DIRTY);
            }

            return retVal;
        }

        /// <summary>
        /// Trims the text, then treats it as a trigger when it ends with either trigger suffix or
        /// is a command name in HTTEntryUtilities.TriggerCmds, which the constructor fills. Null is
        /// never a trigger.
        /// </summary>
        public bool IsTrigger(string text)
        {
            bool isTrigger = false;
            if (text != null)
            {
                text = text.Trim();
                isTrigger = text.EndsWith(HTDConstants.trigger0) || text.EndsWith(HTDConstants.trigger1)
                    || HTTEntryUtilities.TriggerCmds.ContainsKey(text);
            }
            return isTrigger;
        }

        /// <summary>
        /// Matches the DstPtr and SrcPtr display strings after trimming; null gives false.
        /// </summary>
        protected bool IsPtr(string text)
        {
            bool isPtr = false;
            if (text != null)
            {
                text = text.Trim();
                isPtr = text.Equals(HTDConstants.STRING_DSTPTR)
                    || text.Equals(HTDConstants.STRING_SRCPTR);
            }
            return isPtr;
        }

        /// <summary>
        /// Pointer and trigger selections carry extra cells and extra bits. CombineExtraBits,
        /// AddExtraCells and CombineBitsFromComboBoxes branch on this.
        /// </summary>
        protected bool HasExtraInfo(string comboText)
        {
            return (IsPtr(comboText) || IsTrigger(comboText));
        }

        #region Command Trigger specific

        /// <summary>
        /// Adds one Command Trigger line for each non-null entry from GetTriggerSubfields, numbered
        /// by its array index, after trimming it and removing one trailing comma. An entry of A, B,
        /// becomes Command Trigger 0 (A, B).
        /// </summary>
        protected void RetrieveCommandTrigger(HTDConstants.REG_INDEX registerIndex, ref ArrayList regList )
        {
            string[] triggerFields = this.GetTriggerSubfields(this.m_MainSubfieldObjects[currentNode][(int)registerIndex]);

            for (int i = 0; i < triggerFields.Length; i++)
            {
                if (triggerFields[i] != null)
                {
                    triggerFields[i] = triggerFields[i].Trim();
                    if (triggerFields[i].EndsWith(","))
                    {
                        triggerFields[i] = triggerFields[i].Remove(triggerFields[i].Length - 1, 1);
                    }
                    regList.Add("Command Trigger " + i + " (" + triggerFields[i] + ")");
                }
            }
        }
        
        /// <summary>
        /// Expects the trigger name followed by five strings: control packet list, trigger packet
        /// list, command type, address text and command text. The name is removed from the caller's
        /// list, shifting the rest down. The remaining steps set the control enables, the
        /// register's trigger bits and the four command and mask registers, and the trigger bits
        /// are returned. A non-trigger name, or a list of one element, returns 0 with nothing
        /// changed.
        /// </summary>
        protected ulong CombineCommandTrigger(ArrayList triggerInfo, HTDConstants.REG_INDEX regIndex)
        {
            string s = "";
            string triggerText = "";

            ulong commandHigh = 0;
            ulong commandLow = 0;
            ulong maskHigh = 0;
            // maskLow starts at 0xFFFFFFFF and the other three at 0. GetTriggerValues receives all
            // four by reference and may replace them.
            ulong maskLow = 4294967295;
            ulong tmpCommandHigh = 0;
            ulong tmpCommandLow = 0;
            ulong triggerBits = 0;
            string triggerName = (string)triggerInfo[0];

            if (triggerInfo != null && triggerInfo.Count > 1 && IsTrigger(triggerName))
            {
                triggerInfo.RemoveAt(0);
                CombineTraceControlRegister((string) triggerInfo[0], triggerName);
                triggerBits = CombineTriggerStartStopCapture((string) triggerInfo[1], triggerName, regIndex);
                s = (string) triggerInfo[2];
                string address = (string) triggerInfo[3];
                triggerText = (string) triggerInfo[4];
                
                // The command text must split into exactly two comma-separated parts, parsed as
                // hex high then low. 1F,2000 gives high 0x1F and low 0x2000. Empty parts stay 0,
                // and any other part count leaves both at 0.
                string[] tmpAddresses = triggerText.Split(new char[] { ',' });

                if (tmpAddresses.Length == 2)
                {
                    if (tmpAddresses[0] != "")
                    {
                        tmpCommandHigh = Convert.ToUInt64(tmpAddresses[0], 16);
                    }

                    if (tmpAddresses[1] != "")
                    {
                        tmpCommandLow = Convert.ToUInt64(tmpAddresses[1], 16);
                    }
                }
                HTTEntryUtilities.GetTriggerValues(s, tmpCommandHigh, tmpCommandLow, ref maskHigh, ref maskLow, ref commandHigh, ref commandLow, address);
                // GetTriggerValues fills its (commandHigh, maskHigh, commandLow, maskLow) into
                // maskHigh, maskLow, commandHigh and commandLow here, so each value is passed on
                // to the CombineCommandEventRegisters parameter of its real name.
                CombineCommandEventRegisters(maskLow, maskHigh, commandLow, commandHigh, triggerName);
                return triggerBits;
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the register's Data from a comma-separated packet list. The register is zeroed
        /// first, and every subfield whose description starts with a listed name and ends with the
        /// trigger digit is set to 1. The register's Data is then read back as hex. With trigger 1
        /// and the list Foo, a subfield described as Foo1 is set. A null or empty list returns 0
        /// and leaves the register alone.
        /// </summary>
        protected ulong CombineTriggerStartStopCapture(string packetString, string triggerName, HTDConstants.REG_INDEX regIndex)
        {
            ulong bitField = 0;

            if (packetString != null && packetString != "")
            {
                string id = "0";
                string[] list = packetString.Split(new char[] { ',' });
                HDTGridTextBoxObject[] subobjects = this.m_MainSubfieldObjects[currentNode][(int)regIndex];
                string description;

                if (triggerName.EndsWith(HTDConstants.trigger1))
                {
                    id = "1";
                }

                // Zeroing first means that packets from an earlier selection do not stay set.
                m_MainRegisterObjects[currentNode][0][(int)regIndex].Data = "0";

                foreach (string requestName in list)
                {
                    foreach (HDTGridTextBoxObject obj in subobjects)
                    {
                        description = (obj.TargetData as RegisterField).Description;
                        if (description.StartsWith(requestName.Trim()) && description.EndsWith(id))
                        {
                            obj.Data = "1";
                        }
                    }
                }

                return Convert.ToUInt64(m_MainRegisterObjects[currentNode][0][(int)regIndex].Data, 16);
            }
            return bitField;
        }

        /// <summary>
        /// Sets the cLDTEn and ncLDTEn control subfields of one trigger to 1 when the packet list
        /// names the first or second C_NC_LIST entry. Subfields are only set here, never cleared.
        /// Any trigger name not ending with the trigger-0 suffix is treated as trigger 1.
        /// </summary>
        protected void CombineTraceControlRegister(string packetString, string triggerNames)
        {
            if (packetString != null)
            {
                string triggerId = "0";
                bool ncLDT = false;
                bool cLDT = false;
                
                HDTGridTextBoxObject[] ctrlReg = m_MainSubfieldObjects[currentNode][(int)HTDConstants.REG_INDEX.CONTROL];
            
                string[] split = packetString.Split(new char[] { ',' });

                foreach ( string s in split )
                {
                    if ( s.Trim().Equals(HTPacketInfo.C_NC_LIST[0]))
                    {
                        cLDT = true;
                    }
                    if ( s.Trim().Equals(HTPacketInfo.C_NC_LIST[1]))
                    {
                        ncLDT = true;
                    }
                }

                if ( triggerNames.EndsWith(HTDConstants.trigger0))
                {
                    triggerId = "0";
                }
                else
                {
                    triggerId = "1";
                }

                foreach (HDTGridTextBoxObject obj in ctrlReg)
                {
                    if (obj.Name.Equals("ncLDTEn" + triggerId))
                    {
                        if (ncLDT)
                        {
                            obj.Data = "1";
                        }
                    }
                    else if (obj.Name.Equals("cLDTEn" + triggerId))
                    {
                        if ( cLDT )
                        {
                            obj.Data = "1";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the four command and mask values into the trigger's slots on currentNode: 6, 10,
        /// 8 and 12 for trigger 0, and one higher each for trigger 1. Values use unpadded
        /// upper-case hex, so 0xFFFFFFFF becomes FFFFFFFF and 0 becomes 0. Only the objects' Data
        /// changes; nothing is written to the target.
        /// </summary>
        protected void CombineCommandEventRegisters(ulong maskHigh, ulong commandHigh, ulong maskLow, ulong commandLow, string triggerName)
        {
            HDTGridTextBoxObject highCmdReg, lowCmdReg, highMskReg, lowMskReg;
            int highCmdIndex = 6;
            int lowCmdIndex = 10;
            int highMaskIndex = 8;
            int lowMaskIndex = 12;

            if (triggerName.EndsWith(HTDConstants.trigger1))
            {
                highCmdIndex++;
                lowCmdIndex++;
                highMaskIndex++;
                lowMaskIndex++;
            }

            highCmdReg = m_MainRegisterObjects[currentNode][0][highCmdIndex];
            highMskReg = m_MainRegisterObjects[currentNode][0][highMaskIndex];

            lowCmdReg = m_MainRegisterObjects[currentNode][0][lowCmdIndex];
            lowMskReg = m_MainRegisterObjects[currentNode][0][lowMaskIndex];

            highCmdReg.Data = string.Format("{0:X}", commandHigh);
            highMskReg.Data = string.Format("{0:X}", maskHigh);

            lowCmdReg.Data = string.Format("{0:X}", commandLow);
            lowMskReg.Data = string.Format("{0:X}", maskLow);
        }

        /// <summary>
        /// Turns the comma-separated names in the entry's second element into pointer bits, each
        /// name trimmed first: TRC_SRI 1, TRC_MCT 2, HT_LINK0 4, HT_LINK1 8, HT_LINK2 16. HT_LINK0
        /// and HT_LINK2 give 4 | 16 = 20. Unknown names add nothing, and an entry with fewer than
        /// two elements returns 0. AddTrcCmdPtr decodes the same bits.
        /// </summary>
        protected ulong CombineTrcPtr(ArrayList trcBits)
        {
            ulong val = 0;
            if (trcBits != null && trcBits.Count >= 2)
            {
                string[] trcFields = ((string)trcBits[1]).Split(new char[] { ',' });
                string trimmedString;
                foreach (string s in trcFields)
                {
                    if (s != null)
                    {
                        trimmedString = s.Trim();
                        if (trimmedString.Equals(HTDConstants.TRC_SRI))
                        {
                            val |= (ulong)1;
                        }
                        if (trimmedString.Equals(HTDConstants.TRC_MCT))
                        {
                            val |= (ulong)2;
                        }
                        if (trimmedString.Equals(HTDConstants.HT_LINK0))
                        {
                            val |= (ulong)4;
                        }
                        if (trimmedString.Equals(HTDConstants.HT_LINK1))
                        {
                            val |= (ulong)8;
                        }
                        if (trimmedString.Equals(HTDConstants.HT_LINK2))
                        {
                            val |= (ulong)16;
                        }
                    }
                }
            }
            return val;
        }
        #endregion

        /// <summary>
        /// If-side rows exist for START and STOP only; other registers return null.
        /// </summary>
        public ArrayList GetIfComboBoxObjects(HTDConstants.REG_INDEX regNumber)
        {
            if (IsValidIfReg(regNumber))
            {
                return GetComboBoxList(regNumber);
            }
            return null;
        }

        /// <summary>
        /// The then side exists only for START and shows the capture register's combos.
        /// </summary>
        public ArrayList GetThenComboBoxObjects(HTDConstants.REG_INDEX regNumber)
        {
            if (regNumber == HTDConstants.REG_INDEX.START)
            {
                return GetComboBoxList(HTDConstants.REG_INDEX.CAPTURE);
            }
            return null;
        }

        /// <summary>
        /// CopyFromMainObjectsToComboObjects runs first, so the rows reflect the current subfield
        /// values. Each row holds the combo, when its text is non-empty, followed by its extra
        /// cells; blank combos produce no row. When no row results, a single row holding the first
        /// combo is returned.
        /// </summary>
        protected ArrayList GetComboBoxList(HTDConstants.REG_INDEX regNumber)
        {
            ArrayList list = new ArrayList();
            this.CopyFromMainObjectsToComboObjects(regNumber);
            ArrayList comboAndSubfield;
            foreach (HDTGridComboBoxObject comboBox in this.m_GridComboBoxes[currentNode][(int)regNumber])
            {
                comboAndSubfield = new ArrayList();
                if (!comboBox.ComboBoxText.Equals(""))
                {
                    comboAndSubfield.Add(comboBox);
                }
                AddExtraCells(regNumber, ref comboAndSubfield, comboBox.ComboBoxText);
                if (comboAndSubfield.Count != 0)
                {
                    list.Add(comboAndSubfield);
                }
            }
            if (list.Count == 0)
            {
                comboAndSubfield = new ArrayList();
                HDTGridComboBoxObject combo = this.m_GridComboBoxes[currentNode][(int)regNumber][0];
                comboAndSubfield.Add(combo);
                list.Add(comboAndSubfield);
            }

            return list;
        }
        
        /// <summary>
        /// Wraps combo itemNumber of a START or STOP register on currentNode in a list. Any other
        /// register gives null. An index outside the row throws inside the try and also gives null.
        /// </summary>
        public ArrayList GetNewIfComboBoxObject(HTDConstants.REG_INDEX regNumber, int itemNumber)
        {
            ArrayList list = null;
            try
            {
                if (IsValidIfReg(regNumber))
                {
                    list = new ArrayList();
                    list.Add(this.m_GridComboBoxes[currentNode][(int)regNumber][itemNumber]);
                }
            }
            catch
            {
                list = null;
            }
            return list;
        }

        /// <summary>
        /// The then-side counterpart: START picks combo itemNumber from row 2 of the node's combos,
        /// and an out-of-range index yields null.
        /// </summary>
        public ArrayList GetNewThenComboBoxObject(HTDConstants.REG_INDEX regNumber, int itemNumber)
        {
            ArrayList list = null;
            try
            {
                if (regNumber == HTDConstants.REG_INDEX.START)
                {
                    list = new ArrayList();
                    list.Add(this.m_GridComboBoxes[currentNode][2][itemNumber]);
                }
            }
            catch
            {
                list = null;
            }
            return list;
        }

        /// <summary>
        /// Then-side extra cells come from the capture register and exist only for START.
        /// </summary>
        public void AddExtraThenCells(HTDConstants.REG_INDEX registerIndex, ref ArrayList fieldList, string comboText)
        {
            if (registerIndex == HTDConstants.REG_INDEX.START)
            {
                AddExtraCells(HTDConstants.REG_INDEX.CAPTURE, ref fieldList, comboText);
            }
        }

        /// <summary>
        /// Appends the extra cells for a pointer or trigger selection of a register on currentNode.
        /// Trigger texts ending with a trigger suffix get the full command-trigger cell set.
        /// Pointer texts get one checklist per matching subfield wider than one bit. Other trigger
        /// command names get the extra-info cell with zero values.
        /// </summary>
        public void AddExtraCells(HTDConstants.REG_INDEX registerIndex, ref ArrayList fieldList, string comboText)
        {
            HDTGridTextBoxObject[] regSubObjectList = this.m_MainSubfieldObjects[currentNode][(int)registerIndex];

            if (fieldList != null && !comboText.Equals("") && HasExtraInfo(comboText))
            {
                if (IsTrigger(comboText) && comboText.EndsWith(HTDConstants.trigger0))
                {
                    fieldList.Add(AddCommandTrigger(registerIndex, 0));
                }
                else if (IsTrigger(comboText) && comboText.EndsWith(HTDConstants.trigger1))
                {
                    fieldList.Add(AddCommandTrigger(registerIndex, 1));
                }
                else if (comboText.Equals(HTDConstants.STRING_SRCPTR)
                    || comboText.Equals(HTDConstants.STRING_DSTPTR))
                {
                    // Only multi-bit subfields whose description equals the pointer text qualify,
                    // so a single-bit field with the same description is skipped.
                    RegisterField regField;
                    foreach (HDTGridTextBoxObject field in regSubObjectList)
                    {
                        regField = field.TargetData as RegisterField;
                        if (regField.Description.Equals(comboText)
                            && regField.ValueSizeInBits > 1)
                        {
                            fieldList.Add(AddTrcCmdPtr(field));
                        }
                    }
                }
                else
                {
                    fieldList.Add(AddTriggerExtraInfo(comboText, 0, 0, 0, 0));
                }
            }
        }

        /// <summary>
        /// For a command name in TriggerCmds, returns six items: the ExtraInfo tag, the command's
        /// encodings list, the TextBox tag, the address and mask lengths, then the addresses
        /// derived from the command value and from the mask value. Any other name gives an empty
        /// list. Parameters are ordered low before high.
        /// </summary>
        protected ArrayList AddTriggerExtraInfo(string commandType, ulong commandLow, ulong commandHigh, ulong maskLow, ulong maskHigh)
        {
            ArrayList triggerExtraInfo = new ArrayList();

            if (HTTEntryUtilities.TriggerCmds.ContainsKey(commandType))
            {
                triggerExtraInfo.Add("ExtraInfo");
                ArrayList list = HTTEntryUtilities.GetMoreEncodings(commandType, commandLow);
                triggerExtraInfo.Add(list);
                triggerExtraInfo.Add("TextBox");
                string addresslist = HTTEntryUtilities.GetPacketAddressMaskLength(commandType);
                triggerExtraInfo.Add(addresslist);
                triggerExtraInfo.Add(HTTEntryUtilities.GetAddressFromCommand(commandType, commandLow, commandHigh));
                triggerExtraInfo.Add(HTTEntryUtilities.GetAddressFromCommand(commandType, maskLow, maskHigh));
            }
            return triggerExtraInfo;
        }

        /// <summary>
        /// Appends to valueStrings the names that HTPacketInfo.SubfieldToName maps from
        /// descriptions containing the trigger number, and inserts at index 2 the comma-joined
        /// names counted as selected. A subfield counts when its hex value is above 0 or its state
        /// is INITIAL. Callers put two header items first. With A set and B zero but edited, the
        /// list is DropDownCheckList, title, A, A, B.
        /// </summary>
        private void GetCheckListItems(HTDConstants.REG_INDEX registerIndex, int triggerNumber, string[] goodValues, ref ArrayList valueStrings)
        {
            string description;
            string value;
            string finalString = "";
            foreach (HDTGridObject subObject in this.m_MainSubfieldObjects[currentNode][(int)registerIndex])
            {
                description = (subObject.TargetData as RegisterField).Description;
                // The match looks for the digit anywhere in the description, not only at its end.
                if (description.IndexOf(triggerNumber.ToString()) > -1)
                {
                    value = HTPacketInfo.SubfieldToName(description, goodValues);
                    if (value != null)
                    {
                        if (((subObject.Data != "") && (Convert.ToUInt64(subObject.Data, 16) > 0)) || subObject.DataState == VALUE_STATUS.INITIAL)
                        {
                            finalString = finalString + value + ", ";
                        }
                        valueStrings.Add(value);
                    }
                }
            }
            // Trim drops the trailing space and Substring drops the trailing comma, so A, B,
            // becomes A, B. An empty result is inserted as is.
            finalString = finalString.Trim();
            if (finalString != "")
            {
                finalString = finalString.Substring(0, finalString.Length - 1);
            }
            valueStrings.Insert(2, finalString);
        }

        /// <summary>
        /// Builds the cell set for one command trigger on the register. It holds the tag, a
        /// checklist of control packet enables, a checklist of trigger bits using the capture or
        /// start/stop name table, the ComboBox tag and the entry names. Then come the entry type
        /// decoded from the command low value and the extra-info cell filled from the current
        /// command and mask registers.
        /// </summary>
        protected ArrayList AddCommandTrigger(HTDConstants.REG_INDEX registerIndex, int triggerNumber)
        {
            ArrayList triggerInfo = new ArrayList();
            ArrayList ctrlRegList = new ArrayList();
            ArrayList triggerRegList = new ArrayList();
            string entryType;

            triggerInfo.Add("Command Trigger");
            ctrlRegList.Add("DropDownCheckList");
            ctrlRegList.Add("Command Trigger");
            GetCheckListItems(HTDConstants.REG_INDEX.CONTROL, triggerNumber, HTPacketInfo.C_NC_LIST, ref ctrlRegList);
            triggerInfo.Add(ctrlRegList);
            triggerRegList.Add("DropDownCheckList");
            triggerRegList.Add("Trigger Bits");
            if (registerIndex == HTDConstants.REG_INDEX.CAPTURE)
            {
                GetCheckListItems(registerIndex, triggerNumber, HTPacketInfo.CAPTURE_TRIGGER, ref triggerRegList);
            }
            else
            {
                GetCheckListItems(registerIndex, triggerNumber, HTPacketInfo.STARTSTOP_TRIGGER, ref triggerRegList);
            }

            triggerInfo.Add(triggerRegList);
            triggerInfo.Add("ComboBox");
            triggerInfo.Add(HTTEntryUtilities.ListOfEntryNames);

            ulong[] vals = new ulong[4];
            HDTGridTextBoxObject obj;
            int commandHigh, commandLow, maskLow, maskHigh;
            
            // Slot numbers follow the layout used by CombineCommandEventRegisters: trigger 1 reads
            // the slot one above trigger 0 for each value.
            if (triggerNumber == 0)
            {
                commandLow = 10;
                commandHigh = 6;
                maskLow = 12;
                maskHigh = 8;
            }
            else
            {
                commandLow = 11;
                commandHigh = 7;
                maskLow = 13;
                maskHigh = 9;
            }
            obj = this.m_MainRegisterObjects[currentNode][0][commandLow];
            
            HDTGridTextBoxObject obj2 = this.m_MainRegisterObjects[currentNode][0][commandHigh];
            HDTGridTextBoxObject obj3 = this.m_MainRegisterObjects[currentNode][0][maskLow];

            HDTGridTextBoxObject obj4 = this.m_MainRegisterObjects[currentNode][0][maskHigh];

            // Empty Data leaves the value at 0 instead of being parsed. vals is ordered command
            // low, command high, mask low, mask high, matching AddTriggerExtraInfo's parameters.
            if (obj.Data != "")
            {
                vals[0] = Convert.ToUInt64(obj.Data, 16);
            }
            if (obj2.Data != "")
            {
                vals[1] = Convert.ToUInt64(obj2.Data, 16);
            }
            if (obj3.Data != "")
            {
                vals[2] = Convert.ToUInt64(obj3.Data, 16);
            }
            if (obj4.Data != "")
            {
                vals[3] = Convert.ToUInt64(obj4.Data, 16);
            }

            entryType = HTTEntryUtilities.CommandToString(vals[0]);
            triggerInfo.Add(entryType);

            triggerInfo.Add(AddTriggerExtraInfo(entryType, vals[0], vals[1], vals[2], vals[3]));

            return triggerInfo;
        }

        /// <summary>
        /// Builds the pointer checklist for a subfield: the tag, the DstPtr or SrcPtr display name,
        /// the names of the set bits, then the five choices. The value comes from the target field
        /// when the object is INITIAL and has one, and otherwise from its hex Data. 0x0C gives the
        /// HT_LINK0 and HT_LINK1 names joined by a comma. Names other than the two pointers give an
        /// empty list.
        /// </summary>
        protected ArrayList AddTrcCmdPtr(HDTGridTextBoxObject subObject)
        {
            ulong trcCmd = 0;
            string widgetText = "";
            ArrayList regFieldList = new ArrayList();

            if (subObject != null)
            {
                RegisterField subfield = subObject.TargetData as RegisterField;
                bool noTarget = subfield == null;
                if (subObject.DataState == VALUE_STATUS.INITIAL && !noTarget)
                {
                    trcCmd = subObject.TargetData.Value;
                }
                else
                {
                    trcCmd = Convert.ToUInt64(subObject.Data, 16);
                }

                string name;
                // Without a target field, the object's Name is mapped from the pointer subfield
                // names to the display strings, so objects without a RegisterField still produce a
                // checklist.
                if (noTarget)
                {
                    if (subObject.Name.Equals(HTDConstants.DSTPTR_SUBFIELD))
                    {
                        name = HTDConstants.STRING_DSTPTR;
                    }
                    else if (subObject.Name.Equals(HTDConstants.SRCPTR_SUBFIELD))
                    {
                        name = HTDConstants.STRING_SRCPTR;
                    }
                    else
                    {
                        name = subObject.Name;
                    }
                }
                else
                {
                    name = subfield.Description;
                }
                
                if (name.Equals(HTDConstants.STRING_DSTPTR) || name.Equals(HTDConstants.STRING_SRCPTR))
                {
                    regFieldList.Add("DropDownCheckList");
                    regFieldList.Add(name);

                    if ((trcCmd & 1) > 0)
                    {
                        widgetText = widgetText + HTDConstants.TRC_SRI + ", ";
                    }
                    if ((trcCmd & 2) > 0)
                    {
                        widgetText = widgetText + HTDConstants.TRC_MCT + ", ";
                    }
                    if ((trcCmd & 4) > 0)
                    {
                        widgetText = widgetText + HTDConstants.HT_LINK0 + ", ";
                    }
                    if ((trcCmd & 8) > 0)
                    {
                        widgetText = widgetText + HTDConstants.HT_LINK1 + ", ";
                    }
                    if ((trcCmd & 0x10) > 0)
                    {
                        widgetText = widgetText + HTDConstants.HT_LINK2 + ", ";
                    }
                    // With no bits set the text is empty and Remove throws. The catch leaves the
                    // empty text in place.
                    try
                    {
                        widgetText = widgetText.Remove(widgetText.Length - 2, 2);
                    }
                    catch
                    {
                    }
                    regFieldList.Add(widgetText);
                    regFieldList.Add(HTDConstants.HT_LINK0);
                    regFieldList.Add(HTDConstants.HT_LINK1);
                    regFieldList.Add(HTDConstants.HT_LINK2);
                    regFieldList.Add(HTDConstants.TRC_SRI);
                    regFieldList.Add(HTDConstants.TRC_MCT);
                }
            }
            return regFieldList;
        }

        /// <summary>
        /// Valid nodes run from 0 to NodeList.Count minus one. The all-nodes value used by StopNow,
        /// SetDisableBits and SetTraceMode is compared against Platform.Current.Count, a separate
        /// property from the count checked here.
        /// </summary>
        protected bool NodeIsValid(int node)
        {
            return ((node >= 0) && (node < Platform.Current.NodeList.Count));
        }

        public bool IsValidIfReg(HTDConstants.REG_INDEX regNum)
        {
            return (regNum == HTDConstants.REG_INDEX.START || regNum == HTDConstants.REG_INDEX.STOP);
        }

        /// <summary>
        /// Text and Perl output delegate to HDTGridObject with the wrapped register array.
        /// Subfields and combos are not passed.
        /// </summary>
        public void SaveAllToTextFile(StreamWriter writer)
        {
            HDTGridObject.SaveAllToTextFile(HDTGridArray, writer, true);
        }

        public void SaveToTextFile(int node, StreamWriter writer)
        {
            HDTGridObject.SaveToTextFile(HDTGridArray, node, 0, writer, true);
        }

        public void PerlCodeRead(int tapNode, int htNode, StreamWriter writer)
        {
            HDTGridObject.PerlCodeRead(HDTGridArray, tapNode, 0, htNode, 0, writer, false);
        }

        public void PerlCodeWriteChanges(int tapNode, int htNode, StreamWriter writer)
        {
            HDTGridObject.PerlCodeWriteChanges(HDTGridArray, tapNode, 0, htNode, 0, writer, false);
        }


        public void PerlCodeWriteAll(int tapNode, int htNode, StreamWriter writer)
        {
            HDTGridObject.PerlCodeWriteAll(HDTGridArray, tapNode, 0, htNode, 0, writer, true, false);
        }

        #region IHDTController Members

        /// <summary>
        /// Assigns Data element by element, walking the shape of dataList. originalList must be at
        /// least as large in every dimension; the ControllerData setter checks this through Equals
        /// before calling. Only the Data text is assigned.
        /// </summary>
        private void CopyGridObjectData(HDTGridObject[][][] originalList, HDTGridObject[][][] dataList)
        {
            for (int i = 0; i < dataList.Length; i++)
            {
                for (int j = 0; j < dataList[i].Length; j++)
                {
                    for (int k = 0; k < dataList[i][j].Length; k++)
                    {
                        originalList[i][j][k].Data = dataList[i][j][k].Data;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same walk for combos, assigning ComboBoxText.
        /// </summary>
        private void CopyComboBoxObject(HDTGridComboBoxObject[][][] originalList, HDTGridComboBoxObject[][][] dataList)
        {
            for (int i = 0; i < dataList.Length; i++)
            {
                for (int j = 0; j < dataList[i].Length; j++)
                {
                    for (int k = 0; k < dataList[i][j].Length; k++)
                    {
                        originalList[i][j][k].ComboBoxText = dataList[i][j][k].ComboBoxText;
                    }
                }
            }
        }

        public ControllerData ControllerData
        {
            get
            {
                // The snapshot holds references to the controller's own arrays and lists, not
                // copies. Later edits here therefore show in any snapshot still held.
                return new HTTDefControllerData(this.m_readerMode,
                this.currentNode,
                this.m_startList,
                this.m_stopList,
                this.m_captureList,
                this.m_MainSubfieldObjects,
                this.m_MainRegisterObjects,
                this.m_GridComboBoxes,
                this.m_coresPerNode,
                this.descriptionHash);
            }

            // A snapshot that matches the live layout, taken while not in reader mode, has its
            // values copied into the existing objects, which keeps their register targets and
            // handlers. Any other snapshot unhooks the handlers, switches to reader mode and
            // adopts the snapshot's arrays. Node, lists, core counts and descriptions are adopted
            // in both cases. Other types only print ERROR.
            set
            {
                if (value is HTTDefControllerData)
                {
                    HTTDefControllerData data = value as HTTDefControllerData;

                    ControllerData cData = this.ControllerData;

                    // Equals also compares the reader-mode flag, so a snapshot taken in reader
                    // mode never takes this branch. Once in reader mode, the controller stays
                    // there.
                    if (!this.m_readerMode && data.Equals(cData))
                    {
                        this.m_readerMode = false;
                        CopyComboBoxObject(this.m_GridComboBoxes, data.m_GridComboBoxes);
                        CopyGridObjectData(this.m_MainRegisterObjects, data.m_MainRegisterObjects);
                        CopyGridObjectData(this.m_MainSubfieldObjects, data.m_MainSubfieldObjects);
                    }
                    else
                    {
                        // Dispose runs before the arrays are replaced, so the handlers are removed
                        // from the register objects that were subscribed.
                        this.Dispose();
                        this.m_readerMode = true;
                        this.m_GridComboBoxes = data.m_GridComboBoxes;
                        this.m_MainRegisterObjects = data.m_MainRegisterObjects;
                        this.m_MainSubfieldObjects = data.m_MainSubfieldObjects;
                    }
                    this.currentNode = data.currentNode;
                    this.m_captureList = data.m_captureList;
                    this.m_startList = data.m_startList;
                    this.m_stopList = data.m_stopList;
                    this.m_coresPerNode = data.m_coresPerNode;
                    this.descriptionHash = data.descriptionHash;
                }
                else
                {
                    Console.WriteLine("ERROR");
                }
            }
        }

        /// <summary>
        /// Removes the write handler from the Register target of every register object. Objects
        /// without a Register target are skipped.
        /// </summary>
        public void Dispose()
        {
            Register reg;
            for (int i = 0; i < m_MainRegisterObjects.Length; i++)
            {
                foreach (HDTGridTextBoxObject obj in m_MainRegisterObjects[i][0])
                {
                    if (obj != null)
                    {
                        reg = obj.TargetData as Register;
                        if (reg != null)
                        {
                            reg.OnRegisterWrite -= HTTDefinitionController_OnRegisterWrite;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Serializable snapshot of the controller state. m_readerMode is inherited from
        /// ControllerData, and the disable registers and bits are not part of it.
        /// </summary>
        [Serializable]
        public class HTTDefControllerData : ControllerData, System.Runtime.Serialization.ISerializable
        {
            public StringCollection m_startList;
            public StringCollection m_stopList;
            public StringCollection m_captureList;
            public HDTGridTextBoxObject[][][] m_MainSubfieldObjects;
            public HDTGridTextBoxObject[][][] m_MainRegisterObjects;
            public HDTGridComboBoxObject[][][] m_GridComboBoxes;
            public int[] coresPerNode;

            public int currentNode = 0;

            public Hashtable descriptionHash = new Hashtable();

            public HTTDefControllerData(bool readerMode, int currNode, StringCollection startList, StringCollection stopList,
                StringCollection captureList, HDTGridTextBoxObject[][][] subfieldObjects, HDTGridTextBoxObject[][][] registerObjects,
                HDTGridComboBoxObject[][][] gridCombos, int[] coresNodes, Hashtable descriptions)
            {
                m_readerMode = readerMode;
                this.currentNode = currNode;
                this.m_startList = startList;
                this.m_stopList = stopList;
                this.m_captureList = captureList;
                this.m_MainSubfieldObjects = subfieldObjects;
                this.m_MainRegisterObjects = registerObjects;
                this.m_GridComboBoxes = gridCombos;
                this.coresPerNode = coresNodes;
                this.descriptionHash = descriptions;
            }

            /// <summary>
            /// Equal when the base parts match and the reader flag, current node, three condition
            /// lists, per-node core counts, and the names and lengths of all grid objects agree.
            /// Data values are not compared, so two snapshots with different settings can be equal.
            /// Any exception, such as a shorter core array on the other side, gives false.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                bool ok = false;
                ArrayList list1 = new ArrayList();
                ArrayList list2 = new ArrayList();
                try
                {
                    if (data is HTTDefControllerData && base.Equals(data))
                    {
                        HTTDefControllerData cData = data as HTTDefControllerData;

                        ok = true;

                        ok &= (this.m_readerMode == cData.m_readerMode) && (this.currentNode == cData.currentNode)
                            && StringCollectionEquals(this.m_startList, cData.m_startList)
                            && StringCollectionEquals(this.m_stopList, cData.m_stopList)
                            && StringCollectionEquals(this.m_captureList, cData.m_captureList);

                        // Loops over this snapshot's core counts, so a longer array on the other
                        // side passes if its leading entries agree.
                        for (int j = 0; j < coresPerNode.Length; j++)
                        {
                            ok &= (this.coresPerNode[j] == cData.coresPerNode[j]);
                        }

                        list1.Add(this.m_MainSubfieldObjects);
                        list2.Add(cData.m_MainSubfieldObjects);
                        list1.Add(this.m_MainRegisterObjects);
                        list2.Add(cData.m_MainRegisterObjects);
                        list1.Add(this.m_GridComboBoxes);
                        list2.Add(cData.m_GridComboBoxes);

                        ok &= GridListsEqual(list1, list2);
                    }
                }
                catch
                {
                    ok = false;
                }

                return ok;
            }

            /// <summary>
            /// Compares a's entries with b's at the same positions. A shorter b, a null a, or a
            /// null entry in a throws and returns false. Extra entries in b are not examined.
            /// </summary>
            private bool StringCollectionEquals(StringCollection a, StringCollection b)
            {
                try
                {
                    for (int j = 0; j < a.Count; j++)
                    {
                        if (!a[j].Equals(b[j]))
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Walks each grid array of origin against the array at the same position in comp,
            /// requiring equal row lengths and the same Name at every position. A null row or
            /// object, or a shorter comp, throws and returns false.
            /// </summary>
            private bool GridListsEqual(ArrayList origin, ArrayList comp)
            {
                HDTGridObject[][][] baseList;
                HDTGridObject[][][] toComp;

                bool retval = true;
                try
                {
                    for (int i = 0; i < origin.Count; i++)
                    {

                        baseList = (HDTGridObject[][][])origin[i];
                        toComp = (HDTGridObject[][][])comp[i];

                        for (int k = 0; k < baseList.Length; k++)
                        {
                            for (int j = 0; j < baseList[k].Length; j++)
                            {
                                if (baseList[k][j].Length == toComp[k][j].Length)
                                {
                                    for (int h = 0; h < baseList[k][j].Length; h++)
                                    {
                                        if (!baseList[k][j][h].Name.Equals(toComp[k][j][h].Name))
                                        {
                                            retval = false;
                                        }
                                    }
                                }
                                else
                                {
                                    retval = false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    retval = false;
                }

                return retval;
            }

            // These are a necessity for serialization
            public HTTDefControllerData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                // These defaults are overwritten below by the stored values. The keys read here
                // must match those that GetObjectData writes.
                this.currentNode = 0;
                this.descriptionHash = new Hashtable();
                m_readerMode = (bool)info.GetValue("readerMode", typeof(bool));
                this.currentNode = (int)info.GetValue("currentNode", typeof(int));
                this.m_startList = (StringCollection)info.GetValue("startList", typeof(StringCollection));
                this.m_stopList = (StringCollection)info.GetValue("stopList", typeof(StringCollection));
                this.m_captureList = (StringCollection)info.GetValue("captureList", typeof(StringCollection));
                this.m_MainSubfieldObjects = (HDTGridTextBoxObject[][][])info.GetValue("subfieldObjects", typeof(HDTGridTextBoxObject[][][]));
                this.m_MainRegisterObjects = (HDTGridTextBoxObject[][][])info.GetValue("registerObjects", typeof(HDTGridTextBoxObject[][][]));
                this.m_GridComboBoxes = (HDTGridComboBoxObject[][][])info.GetValue("comboBoxes", typeof(HDTGridComboBoxObject[][][]));
                this.coresPerNode = (int[])info.GetValue("coresPerNode", typeof(int[]));
                this.descriptionHash = (Hashtable)info.GetValue("descriptionHash", typeof(Hashtable));
            }

            /// <summary>
            /// Writes the base data first, then each field under the key that the serialization
            /// constructor reads back.
            /// </summary>
            public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("readerMode", m_readerMode);
                info.AddValue("currentNode", this.currentNode);
                info.AddValue("startList", this.m_startList);
                info.AddValue("stopList", this.m_stopList);
                info.AddValue("captureList", this.m_captureList);
                info.AddValue("subfieldObjects", this.m_MainSubfieldObjects);
                info.AddValue("registerObjects", this.m_MainRegisterObjects);
                info.AddValue("comboBoxes", this.m_GridComboBoxes);
                info.AddValue("coresPerNode", this.coresPerNode);
                info.AddValue("descriptionHash", this.descriptionHash);
            }
        }
    }
}
