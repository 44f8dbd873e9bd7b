/*
 * Builds an ordered array of grid editors for each core of each node on the current platform. Each
 * array covers one group of registers plus the fields of its control register. Reads, writes,
 * script output and text saves for a chosen node and core are passed to the static HDTGridObject
 * helpers. The constructor subscribes to each register's write event, so a write to the register
 * reloads the matching text box. The ControllerData property exports the grid arrays, and when set
 * it either copies text values into the live grid or adopts the supplied arrays and enters reader
 * mode.
 */
using System;

using System.Collections;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

using System.IO;

namespace LANLETRA.HDT.Features.BTHBControl
{
    public class BTHBControlController : IHDTController, IDisposable
    {
        /// <summary>
        /// Maps each subscribed Register to the text box object built for it, so OnRegisterChanged
        /// can find which editor to reload and Dispose can find every subscription to remove.
        /// </summary>
        private Hashtable m_BTHBData;
        /// <summary>
        /// Indexed [node][core][slot]. Slots 0 to 4 are the base, limit, pointer, traffic and
        /// control registers in that order. After them come one check box per one-bit control
        /// field, then the five combo boxes.
        /// </summary>
        private HDTGridObject[][][] m_gridObjects;

        /// <summary>
        /// Only assigned when the ControllerData setter adopts supplied data; nothing in this class
        /// reads it.
        /// </summary>
        private int[] m_revKeys;
        private int[] m_coresPerNode;

        /// <summary>
        /// Becomes true when the ControllerData setter adopts another grid array wholesale instead
        /// of copying values into its own.
        /// </summary>
        private bool m_readerMode;
        /// <summary>
        /// These slot numbers must stay in step with the order in which the constructor adds
        /// objects to coreBTHB.
        /// </summary>
        private const int BTHBBaseIndex = 0;
        private const int BTHBLimitIndex = 1;
        private const int BTHBPtrIndex = 2;
        private const int BTHBCTLIndex = 4;

        public BTHBControlController()
		{
            Functions.PCB.Platform pcb = Functions.PCB.Platform.Current;

            m_coresPerNode = pcb.CoresPerNode;
            m_readerMode = false;

            m_BTHBData = new Hashtable();
            // The outer array is sized from pcb.Count and each node's array from node.Count, but
            // they are filled by enumerating NodeList and Cores, so those counts must match the
            // enumerations.
            m_gridObjects = new HDTGridObject[pcb.Count][][];

            int nodeIDX = 0;

            foreach (LANLETRA.HDT.Functions.PCB.Node node in pcb.NodeList)
            {
                m_gridObjects[nodeIDX] = new HDTGridObject[node.Count][];
                int coreIDX = 0;

                foreach (LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
                {
                    // BTHB Registers
                    Functions.Registers.Register baseReg = core.RegisterArray.RegByID("300C0011007");
                    Functions.Registers.Register limitReg = core.RegisterArray.RegByID("300C0011009");
                    Functions.Registers.Register ptrReg = core.RegisterArray.RegByID("300C0011008");
                    Functions.Registers.Register trafficReg = core.RegisterArray.RegByID("300C0011011");

                    // The order of the Add calls below fixes the slot layout that the index
                    // constants and SetupForCodeFlow rely on.
                    ArrayList coreBTHB = new ArrayList();

                    coreBTHB.Add(AddRegister(baseReg));
                    coreBTHB.Add(AddRegister(limitReg));
                    coreBTHB.Add(AddRegister(ptrReg));
                    coreBTHB.Add(AddRegister(trafficReg));

                    // CTL Register
                    Functions.Registers.Register ctlReg = core.RegisterArray.RegByID("300C0011010");

                    // The control text box is the parent of every check box and combo box added
                    // below, through AddSubField.
                    HDTGridTextBoxObject ctlObj = AddRegister(ctlReg);
                    coreBTHB.Add(ctlObj);

                    // Add the single-bit registers
                    foreach (Functions.Registers.RegisterField field in ctlReg.RegisterFields)
                    {
                        // Only one-bit fields get a check box; wider fields of the control
                        // register get no editor unless they are one of the five named combo-box
                        // fields below.
                        if (field.ValueSizeInBits == 1)
                        {
                            HDTGridCheckBoxObject chkObj = new HDTGridCheckBoxObject(field, ctlObj);
                            coreBTHB.Add(chkObj);
                            ctlObj.AddSubField(chkObj);
                        }
                    }

                    // Add the combo box register fields
                    coreBTHB.Add(AddComboBox(ctlReg.GetRegisterField("Memory Type Descriptor"), ctlObj));
                    coreBTHB.Add(AddComboBox(ctlReg.GetRegisterField("Enable Privilege Level Specific Trace"), ctlObj));
                    coreBTHB.Add(AddComboBox(ctlReg.GetRegisterField("TRNG Field Privilege"), ctlObj));
                    coreBTHB.Add(AddComboBox(ctlReg.GetRegisterField("Trace SMI Code"), ctlObj));
                    coreBTHB.Add(AddComboBox(ctlReg.GetRegisterField("Trace Operation Control"), ctlObj));

                    // Copies the ArrayList into a typed array; the slot count depends on how many
                    // one-bit fields the control register has.
                    m_gridObjects[nodeIDX][coreIDX] = new HDTGridObject[coreBTHB.Count];

                    for (int i = 0; i < coreBTHB.Count; i++)
                    {
                        m_gridObjects[nodeIDX][coreIDX][i] = (HDTGridObject)coreBTHB[i];
                    }

                    ++coreIDX;
                }

                ++nodeIDX;
            }
		}

        public int[] CoresPerNode
        {
            get { return m_coresPerNode; }
        }

        public bool ReaderMode
        {
            get { return m_readerMode; }
        }

        /// <summary>
        /// Creates a new textbox object and adds it to the private BTHB data table.
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        private HDTGridTextBoxObject AddRegister(Functions.Registers.Register register)
        {
            // Each call subscribes OnRegisterChanged once per register.
            HDTGridTextBoxObject registerObj = new HDTGridTextBoxObject(register);
            register.OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(OnRegisterChanged);
            // Hashtable.Add throws if the same Register instance is added twice, so each core must
            // supply distinct register objects.
            m_BTHBData.Add(register, registerObj);
            return registerObj;
        }

        private HDTGridComboBoxObject AddComboBox(Functions.Registers.RegisterField regField, HDTGridTextBoxObject regObject)
        {
            HDTGridComboBoxObject registerObj = new HDTGridComboBoxObject(regField, regObject);
            regObject.AddSubField(registerObj);
            return registerObj;
        }

        private void OnRegisterChanged(LANLETRA.HDT.Functions.Registers.Register register, LANLETRA.HDT.Functions.Registers.RegisterArgs e)
        {
            // The Contains check ignores any event raised for a register this controller did not
            // add.
            if (m_BTHBData.Contains(register))
            {
                HDTGridTextBoxObject textBoxObj = (HDTGridTextBoxObject)m_BTHBData[register];
                (textBoxObj).ReloadData();
            }
        }

        public HDTGridObject[] GridObjects(int node, int core)
        {
            // Returns the live array rather than a copy, so a caller's changes to its elements
            // affect what the write methods send.
            return m_gridObjects[node][core];
        }

        /// <summary>
        /// Need special handling so that we can maintain 12-byte alignment
        /// </summary>
        /// <param name="node"></param>
        /// <param name="core"></param>
        private void UpdateLimitRegister(int node, int core)
        {
            // Adjusts the value only if the base or the limit has moved out of its initial state;
            // both are parsed as hex. Example: base A0000 and limit A7FFF give a span of 0x8000 =
            // 32768 bytes, and 32768 % 12 = 8. The limit therefore becomes A7FF7, which leaves a
            // span of 32760, a multiple of 12.
            if (m_gridObjects[node][core][BTHBBaseIndex].DataState != VALUE_STATUS.INITIAL
                || m_gridObjects[node][core][BTHBLimitIndex].DataState != VALUE_STATUS.INITIAL)
            {
                ulong baseVal = Convert.ToUInt64(m_gridObjects[node][core][BTHBBaseIndex].Data, 16);
                ulong limitVal = Convert.ToUInt64(m_gridObjects[node][core][BTHBLimitIndex].Data, 16);

                if ((limitVal + 1 - baseVal) % 12 > 0)
                {
                    // The limit is only ever lowered, never raised, so the span shrinks to the
                    // nearest multiple of 12 below it.
                    limitVal = limitVal - ((limitVal + 1 - baseVal) % 12);
                    m_gridObjects[node][core][BTHBLimitIndex].Data = limitVal.ToString("X");
                }
            }
        }

        #region Interfaces

        public void SetupForCodeFlow(int node, int core)
        {
            // The literal slots 0, 1, 2 and 4 match the base, limit, pointer and control
            // constants; nothing is written to the traffic slot.
            m_gridObjects[node][core][0].Data = "A0000"; // Base
            m_gridObjects[node][core][1].Data = "A7FFF"; // Limit
            m_gridObjects[node][core][2].Data = "0"; // Pointer
            // Unlike the hex literals above, this value is formatted with the default decimal
            // ToString.
            m_gridObjects[node][core][4].Data = (10340).ToString(); // CTL
        }

        public void Read(int node, int core)
        {
            // The static helpers take a list of grid arrays, so the single grid is wrapped in a
            // one-element ArrayList; every method below does the same.
            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.Read(allCoreData, node, core);
        }

        public void WriteChanges(int node, int core)
        {
            // Every write path trims the limit first, so the adjusted value is what gets written;
            // the read, save and dirty-check paths leave it alone.
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteChanges(allCoreData, node, core);
        }

        public void WriteAll(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteAll(allCoreData, node, core);
        }

        public void WriteChangesToAllCores(int node, int core)
        {
            // Only the selected node and core have their limit trimmed, even though the helper
            // writes to other cores as well.
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteChangesToAllCores(allCoreData, node, core);
        }

        public void WriteToAllCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteToAllCores(allCoreData, node, core);
        }

        public void WriteChangesToAllNodesCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteChangesToAllNodesCores(allCoreData, node, core);
        }

        public void WriteToAllNodesCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.WriteToAllNodesCores(allCoreData, node, core);
        }

        public void PerlCodeRead(int node, int core, StreamWriter sw)
        {
            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.PerlCodeRead(allCoreData, node, core, sw);
        }

        public void PerlCodeWriteChanges(int node, int core, StreamWriter sw)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.PerlCodeWriteChanges(allCoreData, node, core, sw);
        }

        public void PerlCodeWriteAll(int node, int core, StreamWriter sw)
        {
            // The three-argument overload always passes true for setNodeCore.
            PerlCodeWriteAll(node, core, sw, true);
        }

        public void PerlCodeWriteAll(int node, int core, StreamWriter sw, bool setNodeCore)
        {
            UpdateLimitRegister(node, core);

            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.PerlCodeWriteAll(allCoreData, node, core, sw, setNodeCore);
        }

        public void SaveToTextFile(int node, int core, StreamWriter sw)
        {
            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            // Passes true as the final flag, and SaveAllToTextFile below does the same.
            HDTGridObject.SaveToTextFile(allCoreData, node, core, sw, true);
        }

        public void SaveAllToTextFile(StreamWriter sw)
        {
            ArrayList allCoreData = new ArrayList();
            allCoreData.Add(m_gridObjects);
            HDTGridObject.SaveAllToTextFile(allCoreData, sw, true);
        }

        public bool IsDirty(int node, int core)
        {
            ArrayList allGridObjects = new ArrayList();
            allGridObjects.Add(m_gridObjects);
            return HDTGridObject.IsDirty(allGridObjects, node, core);
        }

        public ControllerData ControllerData
        {
            get
            {
                // Wraps the live array without copying it, so the returned data shares grid
                // objects with this controller.
                ControllerData theData = new BTHBControllerData(m_gridObjects);
                return theData;
            }

            set
            {
                if (value is BTHBControllerData)
                {
                    BTHBControllerData theData = value as BTHBControllerData;
                    // Builds a wrapper of this controller's own grid so that Equals compares the
                    // incoming layout against it.
                    ControllerData myData = this.ControllerData;

                    // If not already in reader mode and the incoming layout has the same slot
                    // counts and names, values are copied into the existing objects. Those objects
                    // stay subscribed to their registers. Any other case replaces the arrays
                    // outright.
                    if (!m_readerMode && theData.Equals(myData))
                    {

                        // Update reader mode objects...
                        // Don't do anything for non text box objects (we don't know what to do!)
                        for (int node = 0; node < theData.m_gridObjects.Length; ++node)
                        {
                            for (int core = 0; core < theData.m_gridObjects[node].Length; ++core)
                            {
                                for (int obj = 0; obj < theData.m_gridObjects[node][core].Length; ++obj)
                                {
                                    // The type test is made on the incoming object, but the cast
                                    // is applied to this controller's object in the same slot.
                                    // That relies on Equals having matched names slot by slot.
                                    if (theData.m_gridObjects[node][core][obj] is HDTGridTextBoxObject)
                                    {
                                        ((HDTGridTextBoxObject)m_gridObjects[node][core][obj]).Data = ((HDTGridTextBoxObject)theData.m_gridObjects[node][core][obj]).Data;
                                    }
                                }
                            }
                        }

                        // Not in reader mode anymore...
                        m_readerMode = false;
                    }
                    else
                    {
                        // The adopted grid objects are not linked to the register subscriptions in
                        // m_BTHBData, which still point at the text boxes built by the
                        // constructor.
                        m_coresPerNode = value.m_coresPerNode;
                        m_revKeys = value.m_revKeys;
                        m_gridObjects = ((BTHBControllerData)value).m_gridObjects;
                        m_readerMode = true;
                    }
                }
                else
                    Console.WriteLine("ERROR");
            }
        }

        #endregion

        #region Dispose
        public void Dispose()
        {
            // Passing a newly created delegate works for removal because delegates compare equal
            // when their target and method match. The table itself is left filled.
            foreach (Functions.Registers.Register key in m_BTHBData.Keys)
                key.OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(OnRegisterChanged);
            Console.WriteLine("Dispose controller");
        }
        #endregion

        #region BTHBControllerData
        [Serializable]
        public class BTHBControllerData : ControllerData, System.Runtime.Serialization.ISerializable
        {
            /// <summary>
            /// Public so that the ControllerData setter can read the incoming grid directly.
            /// </summary>
            public HDTGridObject[][][] m_gridObjects;

            public BTHBControllerData(HDTGridObject[][][] gridObjects):base()
            {
                m_gridObjects = gridObjects;
                }

            public BTHBControllerData(System.Runtime.Serialization.SerializationInfo info,
                                    System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                // The key string must stay identical to the one written in GetObjectData, or
                // deserialization fails to find the value.
                m_gridObjects = (HDTGridObject[][][])info.GetValue("BTHBControlController_gridObjects", typeof(HDTGridObject[][][]));
                }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                                    System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("BTHBControlController_gridObjects", m_gridObjects);
            }

            public override bool Equals(ControllerData data)
            {
                bool equals = false;
                // Starts false, so data of another type, or data the base comparison rejects, is
                // reported as unequal.
                if ((data is BTHBControllerData) && (base.Equals(data)))
                {
                    BTHBControllerData byData = data as BTHBControllerData;
                    equals = true;
                    // The loops run over this object's node and core counts. They assume the other
                    // data has at least as many nodes and cores, and they stop at the first core
                    // whose comparison fails.
                    for (int node = 0; node < m_gridObjects.Length && equals != false; ++node)
                    {
                        for (int core = 0; core < m_gridObjects[node].Length && equals != false; ++core)
                        {
                            // A different slot count for any core makes the whole comparison
                            // unequal, before any names are checked.
                            if (m_gridObjects[node][core].Length == byData.m_gridObjects[node][core].Length)
                            {
                                // Check each object...
                                for (int obj = 0; obj < m_gridObjects[node][core].Length; ++obj)
                                {
                                    // Only the Name of each object is compared, not its data, so
                                    // two grids with the same layout but different values count as
                                    // equal.
                                    if (!m_gridObjects[node][core][obj].Name.Equals(byData.m_gridObjects[node][core][obj].Name))
                                    {
                                        equals = false;
                                    }
                                }
                            }
                            else
                            {
                                equals = false;
                            }
                        }
                    }
                }
                return equals;
            }

        }

        #endregion
    }
}
