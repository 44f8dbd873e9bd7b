using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Permissions;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.Breakpoints
{
    /// <summary>
    /// Controller for the breakpoint feature. It keeps one set of grid objects per node and core,
    /// indexed [node][core][entry] in the order of Platform.Current.NodeList and each node's Cores.
    /// It forwards reads, writes, script output and saves to the static HDTGridObject helpers.
    /// </summary>
    public class BreakpointsFeatureController : IHDTController, IDisposable
    {
        #region Controller classes

        /// <summary>
        /// Snapshot of the controller's grid arrays, handed between the live controller and a
        /// reader through the ControllerData property. Each array keeps the [node][core][entry]
        /// layout the controller built.
        /// </summary>
        [Serializable]
        public class BPControllerData : ControllerData, ISerializable
        {
            /// <summary>
            /// These fields are internal so the ControllerData setter can copy values entry by
            /// entry. Every index must line up with the controller's own arrays.
            /// </summary>
            internal HDTGridObject[][][] m_hwObjects;
            internal HDTGridObject[][][] m_settings;
            internal HDTGridObject[][][] m_advanced1;
            internal HDTGridObject[][][] m_advanced2;
            internal HDTGridObject[][][] m_conditional;
            internal ArrayList[][] m_swObjects;

            public BPControllerData(HDTGridObject[][][] hwObjects, HDTGridObject[][][] settings, HDTGridObject[][][] advanced1,
                                    HDTGridObject[][][] advanced2, HDTGridObject[][][] conditional, ArrayList[][] swObjects) : base()
            {
                m_hwObjects = hwObjects;
                m_settings = settings;
                m_advanced1 = advanced1;
                m_advanced2 = advanced2;
                m_conditional = conditional;
                m_swObjects = swObjects;
            }

            /// <summary>
            /// Deserialization constructor. Each key must match the key written in GetObjectData,
            /// or GetValue throws for the missing entry.
            /// </summary>
            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public BPControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                m_hwObjects = ((HDTGridObject[][][])(info.GetValue("BPController_hwObjects", typeof(HDTGridObject[][][]))));
                m_settings = ((HDTGridObject[][][])(info.GetValue("BPController_settings", typeof(HDTGridObject[][][]))));
                m_advanced1 = ((HDTGridObject[][][])(info.GetValue("BPController_advanced1", typeof(HDTGridObject[][][]))));
                m_advanced2 = ((HDTGridObject[][][])(info.GetValue("BPController_advanced2", typeof(HDTGridObject[][][]))));
                m_conditional = ((HDTGridObject[][][])(info.GetValue("BPController_conditional", typeof(HDTGridObject[][][]))));
                m_swObjects = ((ArrayList[][])(info.GetValue("BPController_swObjects", typeof(ArrayList[][]))));
            }

            /// <summary>
            /// Writes the base data first, then one entry per array. The key strings are shared
            /// with the deserialization constructor.
            /// </summary>
            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("BPController_hwObjects", m_hwObjects);
                info.AddValue("BPController_settings", m_settings);
                info.AddValue("BPController_advanced1", m_advanced1);
                info.AddValue("BPController_advanced2", m_advanced2);
                info.AddValue("BPController_conditional", m_conditional);
                info.AddValue("BPController_swObjects", m_swObjects);
            }
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Maps each register (the grid object's TargetData) to its text box. OnDebugRegChanged
        /// uses it to refresh the grid. Hashtable.Add throws on a duplicate key, so each register
        /// may be passed to AddDebugRegister only once per core.
        /// </summary>
        private Hashtable m_debugRegisters;
        /// <summary>
        /// Holds two kinds of key. A SoftwareBreakpoint maps to its text box, and its
        /// SWBreakpointEnabled field maps to its check box. Both entries are added and removed
        /// together.
        /// </summary>
        private Hashtable m_swBreakpoints;
        private int[] m_revKeys;
        private int[] m_coresPerNode;
        private bool m_readerMode;

        private ArrayList m_allGridObjects;
        private HDTGridObject[][][] m_gridObjects;
        private HDTGridObject[][][] m_settings;
        private HDTGridObject[][][] m_advanced1;
        private HDTGridObject[][][] m_advanced2;
        private HDTGridObject[][][] m_conditional;
        /// <summary>
        /// Each per-core list holds pairs: the even index is a breakpoint text box, and the next
        /// odd index is that breakpoint's enabled check box. The ControllerData setter steps by 2
        /// and relies on this pairing.
        /// </summary>
        private ArrayList[][] m_swObjects;
        /// <summary>
        /// Slot in m_allGridObjects that AllGridObjects fills with the current SW breakpoint
        /// arrays. The copy-to-all-cores methods set it to empty arrays instead.
        /// </summary>
        private HDTGridObject[][][] m_swHolder;
        /// <summary>
        /// The four RW transaction-type combo boxes per core. CheckDebugExt scans them to decide
        /// whether the Debugging Exts bit must be set.
        /// </summary>
        private ArrayList[][] m_transTypes;

        /// <summary>
        /// Kept as one instance so that OnSWBreakpointChanged can detach and re-attach the same
        /// delegate around a reload.
        /// </summary>
        private HDTGridObject.DataChangedDelegate m_swObjectChangedDelegate;
        #endregion

        #region Constructor
        public BreakpointsFeatureController()
        {
            Platform pcb = Platform.Current;

            BreakpointController bpController = BreakpointController.Current;

            m_swObjectChangedDelegate = new HDTGridObject.DataChangedDelegate(OnSWEnabledChanged);

            m_debugRegisters = new Hashtable();
            m_swBreakpoints = new Hashtable();

            m_gridObjects = new HDTGridObject[pcb.Count][][];
            m_settings = new HDTGridObject[pcb.Count][][];
            m_advanced1 = new HDTGridObject[pcb.Count][][];
            m_advanced2 = new HDTGridObject[pcb.Count][][];
            m_conditional = new HDTGridObject[pcb.Count][][];
            m_swObjects = new ArrayList[pcb.Count][];
            m_swHolder = new HDTGridObject[pcb.Count][][];
            m_transTypes = new ArrayList[pcb.Count][];

            // The order of this list is the order the HDTGridObject helpers see the groups in, so
            // reads, writes and saved text follow it. m_swHolder comes last and is refilled on
            // each AllGridObjects access.
            m_allGridObjects = new ArrayList();
            m_allGridObjects.Add(m_gridObjects);
            m_allGridObjects.Add(m_settings);
            m_allGridObjects.Add(m_advanced1);
            m_allGridObjects.Add(m_advanced2);
            m_allGridObjects.Add(m_conditional);
            m_allGridObjects.Add(m_swHolder);

            int index1 = 0;
            // index1 and index2 follow enumeration order. They must match the
            // Platform.Current[node, core] indexing used elsewhere, such as in OnSWListChanged and
            // the ControllerData setter.
            foreach (Node node in pcb.NodeList)
            {
                m_gridObjects[index1] = new HDTGridObject[node.Count][];
                m_settings[index1] = new HDTGridObject[node.Count][];
                m_advanced1[index1] = new HDTGridObject[node.Count][];
                m_advanced2[index1] = new HDTGridObject[node.Count][];
                m_conditional[index1] = new HDTGridObject[node.Count][];
                m_swObjects[index1] = new ArrayList[node.Count];
                m_swHolder[index1] = new HDTGridObject[node.Count][];
                m_transTypes[index1] = new ArrayList[node.Count];

                int index2 = 0;
                foreach (Core core in node.Cores)
                {
                    // The order of entries added here fixes their index k in m_gridObjects. The
                    // ControllerData setter copies values by that index, so inserting or
                    // reordering entries changes which saved value lands where.
                    ArrayList hwObjects = new ArrayList();

                    // *** HW breakpoints ***
                    hwObjects.Add(AddDebugRegister(core.RegisterArray.RegByID(@"20000000002")));
                    hwObjects.Add(AddDebugRegister(core.RegisterArray.RegByID(@"20000000003")));
                    hwObjects.Add(AddDebugRegister(core.RegisterArray.RegByID(@"20000000004")));
                    hwObjects.Add(AddDebugRegister(core.RegisterArray.RegByID(@"20000000005")));
                    // DebugCtl1 is added to m_debugRegisters once here and then reused as the
                    // parent for every field below. Calling AddDebugRegister again for the same
                    // register would throw on the duplicate key.
                    HDTGridTextBoxObject debugCtl1 = AddDebugRegister(core.RegisterArray.RegByID(@"20000000006"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "G0"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "G1"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "G2"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "G3"));
                    // Each RW combo box is also recorded in m_transTypes, so that writes can check
                    // for the I/O type.
                    m_transTypes[index1][index2] = new ArrayList();
                    HDTGridComboBoxObject transType = AddTransTypeField(debugCtl1, "RW0");
                    hwObjects.Add(transType);
                    m_transTypes[index1][index2].Add(transType);
                    transType = AddTransTypeField(debugCtl1, "RW1");
                    hwObjects.Add(transType);
                    m_transTypes[index1][index2].Add(transType);
                    transType = AddTransTypeField(debugCtl1, "RW2");
                    hwObjects.Add(transType);
                    m_transTypes[index1][index2].Add(transType);
                    transType = AddTransTypeField(debugCtl1, "RW3");
                    hwObjects.Add(transType);
                    m_transTypes[index1][index2].Add(transType);
                    hwObjects.Add(AddLengthField(debugCtl1, "LEN0"));
                    hwObjects.Add(AddLengthField(debugCtl1, "LEN1"));
                    hwObjects.Add(AddLengthField(debugCtl1, "LEN2"));
                    hwObjects.Add(AddLengthField(debugCtl1, "LEN3"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "L0"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "L1"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "L2"));
                    hwObjects.Add(AddCheckBox(debugCtl1, "L3"));
                    // The status register's text box is added after its PB check boxes, so its
                    // position in hwObjects is the last one.
                    HDTGridTextBoxObject debugStatus = AddDebugRegister(core.RegisterArray.RegByID(@"300000001D9"));
                    hwObjects.Add(AddCheckBox(debugStatus, "PB0"));
                    hwObjects.Add(AddCheckBox(debugStatus, "PB1"));
                    hwObjects.Add(AddCheckBox(debugStatus, "PB2"));
                    hwObjects.Add(AddCheckBox(debugStatus, "PB3"));
                    hwObjects.Add(debugStatus);

                    // *** Settings ***
                    ArrayList settings = new ArrayList();
                    // This check box reuses debugCtl1 as its parent. No new register object is
                    // created for it.
                    settings.Add(AddCheckBox(debugCtl1, "General Detect Enabled"));
                    // Remote Debugging
                    HDTGridTextBoxObject maskReg15_7 = AddDebugRegister(core.RegisterArray.RegByID(@"300C001100A"));
                    settings.Add(AddCheckBox(maskReg15_7, "HDT_DBG"));
                    // Conditional BP Control
                    ArrayList condList = new ArrayList();
                    condList.Add(maskReg15_7);
                    condList.Add(AddCondCompareRegAddr(maskReg15_7, "Conditional HDT Compare Reg Address"));
                    condList.Add(AddCondBPRedirectHDTFalse(maskReg15_7, "False Branch"));
                    condList.Add(AddCondBPRedirectHDTTrue(maskReg15_7, "True Branch"));
                    condList.Add(AddCheckBox(maskReg15_7, "Enable Conditional HDT"));
                    condList.Add(AddCheckBox(maskReg15_7, "Disable Snoops in HDT"));
                    // AddRegister skips a null register, so cores without these IDs simply get a
                    // shorter conditional list.
                    AddRegister(condList, core.RegisterArray.RegByID(@"300C0011016"));
                    AddRegister(condList, core.RegisterArray.RegByID(@"300C0011017"));

                    // *** Advanced1 ***
                    ArrayList advanced1 = new ArrayList();
                    // debugCtl1 appears again, as an entry of advanced1. It is the same object
                    // that already sits in m_debugRegisters, not a second registration.
                    advanced1.Add(debugCtl1);
                    advanced1.Add(AddCheckBox(debugCtl1, "Global Exact Enabled"));
                    advanced1.Add(AddCheckBox(debugCtl1, "Local Exact Enabled"));
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C0011014"));
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C0011015"));
                    HDTGridTextBoxObject mcExceptCtl = AddDebugRegister(core.RegisterArray.RegByID(@"300C0011018"));
                    advanced1.Add(mcExceptCtl);
                    AddCheckBoxFields(advanced1, mcExceptCtl);
                    AddExceptionVectorField(advanced1, mcExceptCtl);
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C0011025"));
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C0011026"));
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C0011027"));
                    HDTGridTextBoxObject mc2 = AddDebugRegister(core.RegisterArray.RegByID(@"300C0011000"));
                    advanced1.Add(mc2);
                    // The one-bit fields of this register get check boxes only when the node's
                    // RevKey is 80200 or higher. Lower revisions show only the whole register.
                    if (node.RevKey >= 80200)
                        AddCheckBoxFields(advanced1, mc2);
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C001100E"));
                    AddRegister(advanced1, core.RegisterArray.RegByID(@"300C001100F"));

                    // *** Advanced2 ***
                    ArrayList advanced2 = new ArrayList();
                    HDTGridTextBoxObject iEnables = AddDebugRegister(core.RegisterArray.RegByID(@"20000000189"));
                    advanced2.Add(iEnables);
                    AddEnableDataMatchBPs(advanced2, iEnables);
                    AddCheckBoxFields(advanced2, iEnables);
                    HDTGridTextBoxObject debugCtrExt = AddDebugRegister(core.RegisterArray.RegByID(@"300C0011006"));
                    advanced2.Add(debugCtrExt);
                    AddRegister(advanced2, core.RegisterArray.RegByID(@"20000000248"));

                    // *** SW Breakpoints ***
                    m_swObjects[index1][index2] = new ArrayList();
                    core.Breakpoints.OnSWListChanged += new BreakpointList.SWListChangedDelegate(OnSWListChanged);
                    foreach (SoftwareBreakpoint swBreakpoint in core.Breakpoints.SWBreakpoints)
                    {
                        // The breakpoint is added before its enabled field, which gives the
                        // even/odd pairing the list relies on.
                        m_swObjects[index1][index2].Add(AddSWBreakpoint(swBreakpoint));
                        m_swObjects[index1][index2].Add(AddSWBPEnabledField(swBreakpoint.EnabledField));
                    }

                    // store these in an array
                    m_gridObjects[index1][index2] = new HDTGridObject[hwObjects.Count];
                    for (int i = 0; i < hwObjects.Count; ++i)
                        m_gridObjects[index1][index2][i] = (HDTGridObject)hwObjects[i];
                    // store settings in an array
                    m_settings[index1][index2] = new HDTGridObject[settings.Count];
                    for (int i = 0; i < settings.Count; ++i)
                        m_settings[index1][index2][i] = (HDTGridObject)settings[i];
                    // store advanced1 in an array
                    m_advanced1[index1][index2] = new HDTGridObject[advanced1.Count];
                    for (int i = 0; i < advanced1.Count; ++i)
                        m_advanced1[index1][index2][i] = (HDTGridObject)advanced1[i];
                    // store advanced2 in an array
                    m_advanced2[index1][index2] = new HDTGridObject[advanced2.Count];
                    for (int i = 0; i < advanced2.Count; ++i)
                        m_advanced2[index1][index2][i] = (HDTGridObject)advanced2[i];
                    // store conditional BPs in an array
                    m_conditional[index1][index2] = new HDTGridObject[condList.Count];
                    for (int i = 0; i < condList.Count; ++i)
                        m_conditional[index1][index2][i] = (HDTGridObject)condList[i];

                    ++index2;
                }
                ++index1;
            }
        }
        #endregion

        #region Gui Helper functions

        /// <summary>
        /// Retrieves the array of cores per node.
        /// </summary>
        public int[] CoresPerNode
        {
            get { return m_coresPerNode; }
        }

        /// <summary>
        /// Determines if we are in reader mode or not.
        /// </summary>
        public bool ReaderMode
        {
            get { return m_readerMode; }
        }

        /// <summary>
        /// Adds a check box for a specific register's field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field check box.</returns>
        private HDTGridCheckBoxObject AddCheckBox(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register debugCtl1 = (Register)regObject.TargetData;
            RegisterField g0 = debugCtl1.GetRegisterField(fieldId);
            HDTGridCheckBoxObject gridObject = new HDTGridCheckBoxObject(g0, regObject);
            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a check box for each register field of a register.
        /// This assumes the register field is of size 1.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        private void AddCheckBoxFields(ArrayList gridObjects, HDTGridTextBoxObject regObject)
        {
            Register register = (Register)regObject.TargetData;
            if (register != null)
            {
                foreach (RegisterField field in register.RegisterFields)
                {
                    if (field.ValueSizeInBits == 1)
                    {
                        HDTGridCheckBoxObject gridObject = new HDTGridCheckBoxObject(field, regObject);
                        regObject.AddSubField(gridObject);
                        gridObjects.Add(gridObject);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when an SW enabled check box changes. Assigning the breakpoint's text box Data to
        /// itself makes that box re-evaluate against the new enabled state. Exceptions are written
        /// to the console and not rethrown, so a missing map entry does not break the grid edit.
        /// </summary>
        private void OnSWEnabledChanged(HDTGridObject gridObject, EventArgs e)
        {
            try
            {
                ITargetValue target = gridObject.TargetData;
                if (target is SWBreakpointEnabled)
                {
                    SoftwareBreakpoint swBP = (target as SWBreakpointEnabled).SWBreakpoint;
                    HDTGridTextBoxObject swBPObject = (HDTGridTextBoxObject)m_swBreakpoints[swBP];
                    swBPObject.Data = swBPObject.Data;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Adds a combo box for Conditional BP - comparison register address field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field combo box.</returns>
        private HDTGridComboBoxObject AddCondCompareRegAddr(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register maskReg = (Register)regObject.TargetData;
            RegisterField rf = maskReg.GetRegisterField(fieldId);
            HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(rf, regObject);

            gridObject.AddValue("RAX", "00");
            gridObject.AddValue("RCX", "01");
            gridObject.AddValue("RDX", "02");
            gridObject.AddValue("RBX", "03");
            gridObject.AddValue("RSP", "04");
            gridObject.AddValue("RBP", "05");
            gridObject.AddValue("RSI", "06");
            gridObject.AddValue("RDI", "07");
            gridObject.AddValue("EFLAGS", "08");
            gridObject.AddValue("RIP", "09");
            gridObject.AddValue("REG Data High", "0A");
            gridObject.AddValue("R8", "0B");
            gridObject.AddValue("R9", "0C");
            gridObject.AddValue("R10", "0D");
            gridObject.AddValue("R11", "0E");
            gridObject.AddValue("R12", "0F");
            gridObject.AddValue("R13", "10");
            gridObject.AddValue("R14", "11");
            gridObject.AddValue("R15", "12");
            gridObject.AddValue("CR2", "13");

            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a combo box for Conditional BP - Conditional Branch True field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field combo box.</returns>
        private HDTGridComboBoxObject AddCondBPRedirectHDTTrue(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register maskReg = (Register)regObject.TargetData;
            RegisterField rf = maskReg.GetRegisterField(fieldId);
            HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(rf, regObject);

            gridObject.AddValue("Enter HDT", "0");
            gridObject.AddValue("Return to current CS:RIP", "1");
            gridObject.AddValue("Pulse BP(0) pin and return to current CS:RIP", "2");

            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a combo box for Conditional BP - Conditional Branch False field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field combo box.</returns>
        private HDTGridComboBoxObject AddCondBPRedirectHDTFalse(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register maskReg = (Register)regObject.TargetData;
            RegisterField rf = maskReg.GetRegisterField(fieldId);
            HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(rf, regObject);

            gridObject.AddValue("Enter HDT", "0");
            gridObject.AddValue("Return to current CS:EIP", "1");
            gridObject.AddValue("Pulse BP(1) pin and return to current CS:EIP", "2");

            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a combo box for a transaction type field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field combo box.</returns>
        private HDTGridComboBoxObject AddTransTypeField(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register maskReg = (Register)regObject.TargetData;
            RegisterField rf = maskReg.GetRegisterField(fieldId);
            HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(rf, regObject);

            gridObject.AddValue("Instruction Fetch", "0");
            gridObject.AddValue("Data Write", "1");
            gridObject.AddValue("I/O Read Write", "2");
            gridObject.AddValue("Data Read Write", "3");

            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a combo box for a length field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        /// <param name="fieldId">The id of the field.</param>
        /// <returns>The new register field combo box.</returns>
        private HDTGridComboBoxObject AddLengthField(HDTGridTextBoxObject regObject, string fieldId)
        {
            Register maskReg = (Register)regObject.TargetData;
            RegisterField rf = maskReg.GetRegisterField(fieldId);
            HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(rf, regObject);

            gridObject.AddValue("Byte", "0");
            gridObject.AddValue("Word", "1");
            gridObject.AddValue("DWord", "3");
            gridObject.AddValue("Long", "2");

            regObject.AddSubField(gridObject);
            return gridObject;
        }

        /// <summary>
        /// Adds a combo box for the exception vector field.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        private void AddExceptionVectorField(ArrayList gridObjects, HDTGridTextBoxObject regObject)
        {
            Register register = (Register)regObject.TargetData;
            if (register != null)
            {
                RegisterField field = register.GetRegisterField("Excpt/Int Vector");
                HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(field, regObject);
                gridObject.AddValue("0x00 - DE", "00");
                gridObject.AddValue("0x01 - DB", "01");
                gridObject.AddValue("0x02 - NMI", "02");
                gridObject.AddValue("0x03 - BP", "03");
                gridObject.AddValue("0x04 - OF", "04");
                gridObject.AddValue("0x05 - BR", "05");
                gridObject.AddValue("0x06 - UD", "06");
                gridObject.AddValue("0x07 - NM", "07");
                gridObject.AddValue("0x08 - DF", "08");
                gridObject.AddValue("0x09 - CSO", "09");
                gridObject.AddValue("0x0A - TS", "0A");
                gridObject.AddValue("0x0B - NP", "0B");
                gridObject.AddValue("0x0C - SS", "0C");
                gridObject.AddValue("0x0D - GP", "0D");
                gridObject.AddValue("0x0E - PF", "0E");
                gridObject.AddValue("0x0F - Reserved", "0F");
                gridObject.AddValue("0x10 - MF", "10");
                gridObject.AddValue("0x11 - AC", "11");
                gridObject.AddValue("0x12 - MC", "12");
                gridObject.AddValue("0x13 - XM", "13");
                regObject.AddSubField(gridObject);
                gridObjects.Add(gridObject);
            }
        }

        /// <summary>
        /// Adds a combo box for the enable data match bps.
        /// </summary>
        /// <param name="regObject">The object that reads the whole register.</param>
        private void AddEnableDataMatchBPs(ArrayList gridObjects, HDTGridTextBoxObject regObject)
        {
            Register reg = (Register)regObject.TargetData;
            if (reg != null)
            {
                RegisterField field = reg.GetRegisterField("Data Match BPs");
                if (field != null)
                {
                    HDTGridComboBoxObject gridObject = new HDTGridComboBoxObject(field, regObject);
                    gridObject.AddValue("Address Match Only", "0");
                    gridObject.AddValue("Data Match Only", "1");
                    gridObject.AddValue("Address & Data Match", "2");
                    gridObject.AddValue("Address & Data Mismatch", "3");
                    regObject.AddSubField(gridObject);
                    gridObjects.Add(gridObject);
                }
            }
        }

        /// <summary>
        /// Adds a grid object for a debug register.
        /// </summary>
        /// <param name="register">The register to add a grid object.</param>
        /// <returns>The grid object for the register.</returns>
        private HDTGridTextBoxObject AddDebugRegister(Register register)
        {
            HDTGridTextBoxObject drGridObject = new HDTGridTextBoxObject(register);
            m_debugRegisters.Add(drGridObject.TargetData, drGridObject);
            register.OnRegisterWrite += new Register.RegisterWriteDelegate(OnDebugRegChanged);
            return drGridObject;
        }

        /// <summary>
        /// Adds a grid object for a register to the list of objects to write when dirty.
        /// </summary>
        /// <param name="gridObjects">List of grid objects to write when dirty.</param>
        /// <param name="register">Register to add.</param>
        private void AddRegister(ArrayList gridObjects, Register register)
        {
            if (register != null)
            {
                HDTGridTextBoxObject gridObject = AddDebugRegister(register);
                gridObjects.Add(gridObject);
            }
        }

        /// <summary>
        /// Adds a grid object for a sw breakpoint.
        /// </summary>
        /// <param name="swBreakpoint">The breakpoint to add a grid object.</param>
        /// <returns>The grid object for the breakpoint.</returns>
        private HDTGridTextBoxObject AddSWBreakpoint(SoftwareBreakpoint swBreakpoint)
        {
            HDTGridTextBoxObject ret = new HDTGridTextBoxObject(swBreakpoint);
            m_swBreakpoints.Add(swBreakpoint, ret);
            swBreakpoint.OnBreakpointChanged += new Breakpoint.BreakpointChangedDelegate(OnSWBreakpointChanged);
            ret.ReloadData();
            return ret;
        }

        /// <summary>
        /// Adds a grid object for a sw breakpoint.
        /// </summary>
        /// <param name="enabledField">The enabled field of the breakpoint to add a grid object.</param>
        /// <returns>The grid object for the enabled field.</returns>
        private HDTGridCheckBoxObject AddSWBPEnabledField(SWBreakpointEnabled enabledField)
        {
            HDTGridCheckBoxObject ret = new HDTGridCheckBoxObject(enabledField);
            ret.Data = enabledField.StrValue;
            ret.OnDataChanged += m_swObjectChangedDelegate;
            m_swBreakpoints.Add(enabledField, ret);
            return ret;
        }

        /// <summary>
        /// Handles a debug register change.
        /// This will update the correct grid object to ensure the gui is accurate.
        /// </summary>
        /// <param name="register">The changed register.</param>
        /// <param name="e">Registerargs.</param>
        private void OnDebugRegChanged(Register register, RegisterArgs e)
        {
            if (m_debugRegisters.Contains(register))
            {
                HDTGridTextBoxObject drGridObject = (HDTGridTextBoxObject)m_debugRegisters[register];
                drGridObject.ReloadData();
            }
        }

        /// <summary>
        /// Handles a sw breakpoint change.
        /// This will update the correct grid object to ensure the gui is accurate.
        /// </summary>
        /// <param name="swBreakpoint">The changed sw breakpoing.</param>
        /// <param name="e">Eventargs.</param>
        private void OnSWBreakpointChanged(Breakpoint swBreakpoint, EventArgs e)
        {
            if (m_swBreakpoints.Contains(swBreakpoint))
            {
                HDTGridObject swBPObject = (HDTGridObject)m_swBreakpoints[swBreakpoint];
                swBPObject.ReloadData();
                swBPObject = (HDTGridObject)m_swBreakpoints[((SoftwareBreakpoint)swBreakpoint).EnabledField];
                swBPObject.OnDataChanged -= m_swObjectChangedDelegate;
                swBPObject.ReloadData();
                swBPObject.OnDataChanged += m_swObjectChangedDelegate;
            }
        }

        /// <summary>
        /// Finds the node and core whose BreakpointList raised the event by reference comparison.
        /// If no core matches, the event is ignored. A deleted breakpoint removes both the text box
        /// and the check box from the list and from the map; any other change appends a new pair.
        /// </summary>
        private void OnSWListChanged(BreakpointList sender, BreakpointListArgs e)
        {
            int index1 = 0;
            int index2 = 0;
            bool found = false;
            for (int i1 = 0; i1 < Platform.Current.Count && !found; ++i1)
            {
                for (int i2 = 0; i2 < Platform.Current[i1].Count && !found; ++i2)
                {
                    if (Platform.Current[i1][i2].Breakpoints == sender)
                    {
                        index1 = i1;
                        index2 = i2;
                        found = true;
                    }
                }
            }
            if (found)
            {
                if (((SoftwareBreakpoint)e.Breakpoint).Deleted)
                {
                    HDTGridObject swBPObject = (HDTGridObject)m_swBreakpoints[e.Breakpoint];
                    // The text box is removed before its map entry, and the same is done for the
                    // enabled field, so that both halves of the pair leave together and the
                    // even/odd layout is kept.
                    m_swObjects[index1][index2].Remove(swBPObject);
                    m_swBreakpoints.Remove(e.Breakpoint);
                    swBPObject = (HDTGridObject)m_swBreakpoints[((SoftwareBreakpoint)e.Breakpoint).EnabledField];
                    m_swObjects[index1][index2].Remove(swBPObject);
                    m_swBreakpoints.Remove(((SoftwareBreakpoint)e.Breakpoint).EnabledField);
                }
                else
                {
                    m_swObjects[index1][index2].Add(AddSWBreakpoint((SoftwareBreakpoint)e.Breakpoint));
                    m_swObjects[index1][index2].Add(AddSWBPEnabledField(((SoftwareBreakpoint)e.Breakpoint).EnabledField));
                }
            }
        }

        #endregion

        #region IHDTController Functions

        /// <summary>
        /// Returns an array of grids for a specific node's core.
        /// </summary>
        /// <param name="node">The node requesting the array of grids.</param>
        /// <param name="core">The core requesting the array of grids.</param>
        /// <returns>Array of grids for the specified node/core.</returns>
        public HDTGridObject[] HWBreakpoints(int node, int core)
        {
            return m_gridObjects[node][core];
        }

        /// <summary>
        /// Returns an array of grids for a specific node's core.
        /// </summary>
        /// <param name="node">The node requesting the array of grids.</param>
        /// <param name="core">The core requesting the array of grids.</param>
        /// <returns>Array of grids for the specified node/core.</returns>
        public HDTGridObject[] Settings(int node, int core)
        {
            return m_settings[node][core];
        }

        /// <summary>
        /// Returns an array of grids for a specific node's core.
        /// </summary>
        /// <param name="node">The node requesting the array of grids.</param>
        /// <param name="core">The core requesting the array of grids.</param>
        /// <returns>Array of grids for the specified node/core.</returns>
        public HDTGridObject[] Advanced1(int node, int core)
        {
            return m_advanced1[node][core];
        }

        /// <summary>
        /// Returns an array of grids for a specific node's core.
        /// </summary>
        /// <param name="node">The node requesting the array of grids.</param>
        /// <param name="core">The core requesting the array of grids.</param>
        /// <returns>Array of grids for the specified node/core.</returns>
        public HDTGridObject[] Advanced2(int node, int core)
        {
            return m_advanced2[node][core];
        }

        /// <summary>
        /// Returns an array of grids for a specific node's core.
        /// </summary>
        /// <param name="node">The node requesting the array of grids.</param>
        /// <param name="core">The core requesting the array of grids.</param>
        /// <returns>Array of grids for the specified node/core.</returns>
        public HDTGridObject[] ConditionalBP(int node, int core)
        {
            return m_conditional[node][core];
        }

        /// <summary>
        /// Returns the SW breakpoints for a specific node and core.
        /// </summary>
        /// <param name="node">Index of node requesting SW breakpoints.</param>
        /// <param name="core">Index of core requesting SW breakpoints.</param>
        /// <returns>Array of SW breakpoints.</returns>
        public HDTGridObject[] SWBreakpoints(int node, int core)
        {
            HDTGridObject[] gridObjects = new HDTGridObject[m_swObjects[node][core].Count];
            for (int i = 0; i < m_swObjects[node][core].Count; ++i)
                gridObjects[i] = (HDTGridObject)m_swObjects[node][core][i];
            return gridObjects;
        }

        /// <summary>
        /// Create a new SW breakpoint
        /// </summary>
        /// <param name="node">Index of node to create SW breakpoint</param>
        /// <param name="core">Index of core to create SW breakpoint</param>
        public void AddNewSWBreakpoint(int node, int core)
        {
            // Only adds to the target's list. The grid objects appear through the OnSWListChanged
            // subscription.
            if (!ReaderMode)
            {
                Platform.Current[node, core].Breakpoints.AddSWBreakpoint(new SoftwareBreakpoint(0, false));
            }
        }

        /// <summary>
        /// Reads all the grid objects for the breakpoint window. 
        /// </summary>
        /// <param name="node">The node of the grid objects to read.</param>
        /// <param name="core">The core of the grid objects to read.</param>
        public void Read(int node, int core)
        {
            // Goes through AllGridObjects, not the field directly, so m_swHolder holds the current
            // SW breakpoints for the read.
            if (!ReaderMode)
                HDTGridObject.Read(AllGridObjects, node, core);
        }

        /// <summary>
        /// If any RW combo box on this core holds "2" (I/O Read Write), this reads the register
        /// with ID 20000000001 and sets its Debugging Exts field to 1 when it is 0, then writes it
        /// back. It stops after the first match, since one write covers all four slots.
        /// </summary>
        private void CheckDebugExt(int node, int core)
        {
            if (!ReaderMode)
            {
                foreach (HDTGridComboBoxObject combo in m_transTypes[node][core])
                {
                    if (combo.Data.Equals("2"))
                    {
                        // need to check Debugging Ext bit
                        Register nbdbfg = Platform.Current[node, core].RegisterArray.RegByID(@"20000000001");
                        nbdbfg.ReadTarget();
                        if (nbdbfg.GetRegisterField("Debugging Exts").Value == 0)
                        {
                            nbdbfg.SetFieldValue("Debugging Exts", 1);
                            nbdbfg.WriteReadTarget();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the grid objects that have been modified.
        /// </summary>
        /// <param name="node">The node of the grid objects to write.</param>
        /// <param name="core">The core of the grid objects to write.</param>
        public void WriteChanges(int node, int core)
        {
            if (!ReaderMode)
            {
                // Enabled check boxes in the HW_WRITTEN state are copied into their
                // SWBreakpointEnabled first. The grid write that follows then sees the
                // breakpoint's new enabled value.
                foreach (HDTGridObject gridObject in m_swObjects[node][core])
                {
                    if (gridObject is HDTGridCheckBoxObject && ((HDTGridCheckBoxObject)gridObject).DataState == VALUE_STATUS.DIRTY)
                    {
                        ((SWBreakpointEnabled)gridObject.TargetData).StrValue = gridObject.Data;
                    }
                }
                HDTGridObject.WriteChanges(AllGridObjects, node, core);
                // Runs after the grid write, so a transaction type just written is considered.
                CheckDebugExt(node, core);
            }
        }

        /// <summary>
        /// Write all of the grid objects.
        /// </summary>
        /// <param name="node">The node of the grid objects to write.</param>
        /// <param name="core">The core of the grid objects to write.</param>
        public void WriteAll(int node, int core)
        {
            if (!ReaderMode)
            {
                // Unlike WriteChanges, every enabled check box is pushed regardless of state.
                foreach (HDTGridObject gridObject in m_swObjects[node][core])
                {
                    if (gridObject is HDTGridCheckBoxObject)
                    {
                        ((SWBreakpointEnabled)gridObject.TargetData).StrValue = gridObject.Data;
                    }
                }
                HDTGridObject.WriteAll(AllGridObjects, node, core);
                CheckDebugExt(node, core);
            }
        }

        /// <summary>
        /// Write the changes that have been made to the all other cores for a selected core on a specific node.
        /// </summary>
        /// <param name="node">The node of the grid objects to write.</param>
        /// <param name="core">The core of the grid objects to write.</param>
        public void WriteChangesToAllCores(int node, int core)
        {
            if (!ReaderMode)
            {
                // m_swHolder is emptied and m_allGridObjects is passed directly, not
                // AllGridObjects. As a result, SW breakpoints are not copied to the other cores;
                // only the register groups are.
                for (int i = 0; i < m_swHolder.Length; ++i)
                {
                    for (int j = 0; j < m_swHolder[i].Length; ++j)
                    {
                        m_swHolder[i][j] = new HDTGridObject[0];
                    }
                }
                HDTGridObject.WriteChangesToAllCores(m_allGridObjects, node, core);
                // Every core on the node is checked, because each may now hold an I/O transaction
                // type.
                for (int i2 = 0; i2 < Platform.Current[node].Count; ++i2)
                    CheckDebugExt(node, i2);
            }
        }

        /// <summary>
        /// Write the changes that have been made to the all other cores for a selected core on a specific node.
        /// </summary>
        /// <param name="node">The node of the grid objects to write.</param>
        /// <param name="core">The core of the grid objects to write.</param>
        public void WriteToAllCores(int node, int core)
        {
            if (!ReaderMode)
            {
                for (int i = 0; i < m_swHolder.Length; ++i)
                {
                    for (int j = 0; j < m_swHolder[i].Length; ++j)
                    {
                        m_swHolder[i][j] = new HDTGridObject[0];
                    }
                }
                HDTGridObject.WriteToAllCores(m_allGridObjects, node, core);
                for (int i2 = 0; i2 < Platform.Current[node].Count; ++i2)
                    CheckDebugExt(node, i2);
            }
        }

        /// <summary>
        /// Write the changes that have been made to the all other cores for all nodes.
        /// </summary>
        public void WriteChangesToAllNodesCores(int node, int core)
        {
            if (!ReaderMode)
            {
                // As in WriteChangesToAllCores, SW breakpoints are excluded by emptying m_swHolder
                // before the copy.
                for (int i = 0; i < m_swHolder.Length; ++i)
                {
                    for (int j = 0; j < m_swHolder[i].Length; ++j)
                    {
                        m_swHolder[i][j] = new HDTGridObject[0];
                    }
                }
                HDTGridObject.WriteChangesToAllNodesCores(m_allGridObjects, node, core);
                // Every core of every node is checked after the copy.
                for (int i1 = 0; i1 < Platform.Current.Count; ++i1)
                    for (int i2 = 0; i2 < Platform.Current[i1].Count; ++i2)
                        CheckDebugExt(i1, i2);
            }
        }

        /// <summary>
        /// Write the changes that have been made to the all other cores for all nodes.
        /// </summary>
        public void WriteToAllNodesCores(int node, int core)
        {
            if (!ReaderMode)
            {
                for (int i = 0; i < m_swHolder.Length; ++i)
                {
                    for (int j = 0; j < m_swHolder[i].Length; ++j)
                    {
                        m_swHolder[i][j] = new HDTGridObject[0];
                    }
                }
                HDTGridObject.WriteToAllNodesCores(m_allGridObjects, node, core);
                for (int i1 = 0; i1 < Platform.Current.Count; ++i1)
                    for (int i2 = 0; i2 < Platform.Current[i1].Count; ++i2)
                        CheckDebugExt(i1, i2);
            }
        }

        /// <summary>
        /// Script counterpart of CheckDebugExt. It reads the register live but does not write it
        /// back. Instead it sets the Debugging Exts bits in a copy of the value and emits a script
        /// write of that value in hex. The first "2" found ends the scan.
        /// </summary>
        private void CheckDebugExtForPerl(int node, int core, StreamWriter sw)
        {
            if (!ReaderMode)
            {
                foreach (HDTGridComboBoxObject combo in m_transTypes[node][core])
                {
                    if (combo.Data.Equals("2"))
                    {
                        // need to check Debugging Ext bit
                        Register nbdbfg = Platform.Current[node, core].RegisterArray.RegByID(@"20000000001");
                        nbdbfg.ReadTarget();
                        RegisterField dbgExt = nbdbfg.GetRegisterField("Debugging Exts");
                        if (dbgExt.Value == 0)
                        {
                            ulong val = nbdbfg.Value;
                            HDTUtilities.SetBitsValue(ref val, dbgExt.StartBit, dbgExt.EndBit, 1ul);
                            sw.WriteLine(nbdbfg.GetPerlCodeWrite(val.ToString("X")));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Emits script code that reads this core's grid objects. Nothing is emitted in reader
        /// mode.
        /// </summary>
        public void PerlCodeRead(int node, int core, StreamWriter sw)
        {
            if (!ReaderMode)
            {
                HDTGridObject.PerlCodeRead(AllGridObjects, node, core, sw);
            }
        }

        public void PerlCodeWriteChanges(int node, int core, StreamWriter sw)
        {
            if (!ReaderMode)
            {
                HDTGridObject.PerlCodeWriteChanges(AllGridObjects, node, core, sw);
                CheckDebugExtForPerl(node, core, sw);
            }
        }

        /// <summary>
        /// Overload that passes true for setNodeCore.
        /// </summary>
        public void PerlCodeWriteAll(int node, int core, StreamWriter sw)
        {
            PerlCodeWriteAll(node, core, sw, true);
        }

        public void PerlCodeWriteAll(int node, int core, StreamWriter sw, bool setNodeCore)
        {
            if (!ReaderMode)
            {
                HDTGridObject.PerlCodeWriteAll(AllGridObjects, node, core, sw, setNodeCore);
                CheckDebugExtForPerl(node, core, sw);
            }
        }

        /// <summary>
        /// Writes the specific node and core information to a text file.
        /// </summary>
        /// <param name="node">The node of the grid objects to write.</param>
        /// <param name="core">The core of the grid objects to write.</param>
        /// <param name="sw">The streamwriter for the file handle.</param>
        public void SaveToTextFile(int node, int core, StreamWriter sw)
        {
            HDTGridObject.SaveToTextFile(AllGridObjects, node, core, sw, true);
        }

        /// <summary>
        /// Writes all grid object information to a text file.
        /// This is a full Perl script to read all data.
        /// </summary>
        /// <param name="sw">The stream writer for the file handle.</param>
        public void SaveAllToTextFile(StreamWriter sw)
        {
            HDTGridObject.SaveAllToTextFile(AllGridObjects, sw, true);
        }

        /// <summary>
        /// Returns true of any of the grid objects are dirty for an
        /// indicated node and core.
        /// </summary>
        /// <param name="node">Node to check dirty.</param>
        /// <param name="core">Core to check dirty.</param>
        /// <returns>True if any object is dirty, false otherwise.</returns>
        public bool IsDirty(int node, int core)
        {
            return HDTGridObject.IsDirty(AllGridObjects, node, core);
        }

        /// <summary>
        /// Returns true of all of the grid objects are initial for an
        /// indicated node and core.
        /// </summary>
        /// <param name="node">Node to check if initial.</param>
        /// <param name="core">Core to check if initial.</param>
        /// <returns>True if all objects are initial, false otherwise.</returns>
        public bool IsInitial(int node, int core)
        {
            return HDTGridObject.IsInitial(AllGridObjects, node, core);
        }

        /// <summary>
        /// Each access overwrites every m_swHolder slot with a fresh copy of that core's SW
        /// breakpoints. Methods that need SW breakpoints must use this property rather than
        /// m_allGridObjects.
        /// </summary>
        private ArrayList AllGridObjects
        {
            get
            {
                for (int i = 0; i < m_swHolder.Length; ++i)
                {
                    for (int j = 0; j < m_swHolder[i].Length; ++j)
                    {
                        m_swHolder[i][j] = SWBreakpoints(i, j);
                    }
                }
                return m_allGridObjects;
            }
        }

        /// <summary>
        /// Gets/Sets the controllerdata to use for this plugin.  The getter is
        /// called after the plugin retrieves all of the data from its targets
        /// and performed write to alls.  The setter will be called before a 
        /// new reader is launched.
        /// </summary>
        public ControllerData ControllerData
        {
            // Wraps the live arrays themselves, not copies. Later edits to the grid are therefore
            // visible through the returned object.
            get
            {
                return new BPControllerData(m_gridObjects, m_settings, m_advanced1, m_advanced2, m_conditional, m_swObjects);
            }
            set
            {
                if (value is BPControllerData)
                {
                    BPControllerData cData = (value as BPControllerData);
                    // Builds a snapshot of the live controller to compare against. Which branch
                    // runs depends on the Equals result of ControllerData, which is defined
                    // outside this class.
                    ControllerData data = ControllerData;

                    if (cData.Equals(data))
                    {
                        // Copies Data only for entries that are text boxes, by matching index.
                        // Check boxes and combo boxes take their values through the parent
                        // register's text box.
                        for (int i = 0; i < cData.m_hwObjects.Length; ++i)
                        {
                            for (int j = 0; j < cData.m_hwObjects[i].Length; ++j)
                            {
                                for (int k = 0; k < cData.m_hwObjects[i][j].Length; ++k)
                                {
                                    if (cData.m_hwObjects[i][j][k] is HDTGridTextBoxObject)
                                        ((HDTGridTextBoxObject)m_gridObjects[i][j][k]).Data = ((HDTGridTextBoxObject)cData.m_hwObjects[i][j][k]).Data;
                                }
                            }
                        }
                        for (int i = 0; i < cData.m_settings.Length; ++i)
                        {
                            for (int j = 0; j < cData.m_settings[i].Length; ++j)
                            {
                                for (int k = 0; k < cData.m_settings[i][j].Length; ++k)
                                {
                                    if (cData.m_settings[i][j][k] is HDTGridTextBoxObject)
                                        ((HDTGridTextBoxObject)m_settings[i][j][k]).Data = ((HDTGridTextBoxObject)cData.m_settings[i][j][k]).Data;
                                }
                            }
                        }
                        for (int i = 0; i < cData.m_advanced1.Length; ++i)
                        {
                            for (int j = 0; j < cData.m_advanced1[i].Length; ++j)
                            {
                                for (int k = 0; k < cData.m_advanced1[i][j].Length; ++k)
                                {
                                    if (cData.m_advanced1[i][j][k] is HDTGridTextBoxObject)
                                        ((HDTGridTextBoxObject)m_advanced1[i][j][k]).Data = ((HDTGridTextBoxObject)cData.m_advanced1[i][j][k]).Data;
                                }
                            }
                        }
                        for (int i = 0; i < cData.m_advanced2.Length; ++i)
                        {
                            for (int j = 0; j < cData.m_advanced2[i].Length; ++j)
                            {
                                for (int k = 0; k < cData.m_advanced2[i][j].Length; ++k)
                                {
                                    if (cData.m_advanced2[i][j][k] is HDTGridTextBoxObject)
                                        ((HDTGridTextBoxObject)m_advanced2[i][j][k]).Data = ((HDTGridTextBoxObject)cData.m_advanced2[i][j][k]).Data;
                                }
                            }
                        }
                        for (int i = 0; i < cData.m_conditional.Length; ++i)
                        {
                            for (int j = 0; j < cData.m_conditional[i].Length; ++j)
                            {
                                for (int k = 0; k < cData.m_conditional[i][j].Length; ++k)
                                {
                                    if (cData.m_conditional[i][j][k] is HDTGridTextBoxObject)
                                        ((HDTGridTextBoxObject)m_conditional[i][j][k]).Data = ((HDTGridTextBoxObject)cData.m_conditional[i][j][k]).Data;
                                }
                            }
                        }
                        // Steps by 2 through each saved pair. For each pair it creates a new
                        // breakpoint on the target, whose grid objects come from OnSWListChanged,
                        // and then copies in the saved text box and check box values.
                        for (int x = 0; x < cData.m_swObjects.Length; ++x)
                        {
                            for (int i = 0; i < cData.m_swObjects[x].Length; ++i)
                            {
                                for (int j = 0; j < cData.m_swObjects[x][i].Count; j+=2)
                                {
                                    SoftwareBreakpoint swBP = new SoftwareBreakpoint(0, false);
                                    Platform.Current[x, i].Breakpoints.AddSWBreakpoint(swBP);
                                    // This lookup only succeeds because AddSWBreakpoint has
                                    // already raised OnSWListChanged and filled m_swBreakpoints.
                                    HDTGridTextBoxObject swBPObject = (HDTGridTextBoxObject)m_swBreakpoints[swBP];
                                    HDTGridCheckBoxObject swBPEnabled = (HDTGridCheckBoxObject)m_swBreakpoints[swBP.EnabledField];
                                    swBPObject.Data = ((HDTGridTextBoxObject)cData.m_swObjects[x][i][j]).Data;
                                    swBPEnabled.Data = ((HDTGridCheckBoxObject)cData.m_swObjects[x][i][j + 1]).Data;
                                }
                            }
                        }
                        // Leaving reader mode re-enables the target reads and writes guarded by
                        // ReaderMode.
                        m_readerMode = false;
                    }
                    else
                    {
                        // Adopts the reader's arrays as the live ones and rebuilds
                        // m_allGridObjects around them. After this, reads and writes to the target
                        // are skipped until a matching snapshot is set again.
                        m_coresPerNode = value.m_coresPerNode;
                        m_revKeys = value.m_revKeys;
                        m_gridObjects = (value as BPControllerData).m_hwObjects;
                        m_settings = (value as BPControllerData).m_settings;
                        m_advanced1 = (value as BPControllerData).m_advanced1;
                        m_advanced2 = (value as BPControllerData).m_advanced2;
                        m_conditional = (value as BPControllerData).m_conditional;
                        m_swObjects = (value as BPControllerData).m_swObjects;
                        m_allGridObjects.Clear();
                        m_allGridObjects.Add(m_gridObjects);
                        m_allGridObjects.Add(m_settings);
                        m_allGridObjects.Add(m_advanced1);
                        m_allGridObjects.Add(m_advanced2);
                        m_allGridObjects.Add(m_conditional);
                        m_allGridObjects.Add(m_swHolder);
                        m_readerMode = true;
                    }
                }
                else
                {
                    // A value of any other type is only reported on the console. The controller
                    // state is left unchanged.
                    Console.WriteLine("ERROR");
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches every handler the constructor and the Add helpers attached. Delegates compare
        /// equal by target and method, so removing a new delegate instance removes the one added
        /// earlier. Only SoftwareBreakpoint keys carry a handler; the enabled-field keys are
        /// skipped.
        /// </summary>
        public void  Dispose()
        {
 	        foreach (Node node in Platform.Current.NodeList)
            {
                foreach (Core core in node.Cores)
                {
                    core.Breakpoints.OnSWListChanged -= new BreakpointList.SWListChangedDelegate(OnSWListChanged);
                }
            }

            foreach (Register reg in m_debugRegisters.Keys)
            {
                reg.OnRegisterWrite -= new Register.RegisterWriteDelegate(OnDebugRegChanged);
            }

            foreach (Object obj in m_swBreakpoints.Keys)
            {
                if (obj is SoftwareBreakpoint)
                    ((obj as SoftwareBreakpoint)).OnBreakpointChanged -= new Breakpoint.BreakpointChangedDelegate(OnSWBreakpointChanged);
            }
        }

        #endregion
    }
}
