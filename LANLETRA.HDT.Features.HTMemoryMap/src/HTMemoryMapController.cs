/*
 * Builds per-node grids of register and field text-box objects for four memory-map groups (DRAM
 * base/limit, MMIO base/limit, PCI I/O base/limit, DRAM hole) from the function-1 HT PCI devices
 * of the current platform. Callers size their grids with GetGridRegisters and GetGridSubs and
 * fetch cells with GetHDTView. Hardware reads and writes, Perl script output and text saving pass
 * the per-grid register arrays to static HDTGridObject routines. ControllerData snapshots this
 * state; assigning a snapshot either copies values in or adopts its arrays and enters reader mode,
 * which blocks hardware access. Register write events reload the matching grid box.
 */
using System;
using System.IO;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Features.HTMemoryMap
{
    /// <summary>
    /// Holds, for each grid and node, the register boxes and a flat list of their field boxes, plus
    /// per-row field counts used to map grid coordinates onto the flat list.
    /// </summary>
    [Serializable()]
    public class HTMemoryMapController : IHDTController, IDisposable
    {
        /// <summary>
        /// Values index the outer dimension of both grid arrays; NUM_ITEMS is their count (4) and
        /// is not a grid itself.
        /// </summary>
        protected enum GRIDS
        {
            DRAM,
            MMIO,
            PCIIO,
            DRAM_HOLE,
            NUM_ITEMS,
        }

        private const int NUM_REG_SETS = 4;
        /// <summary>
        /// Only devices whose PCI function number equals this value supply memory-map registers.
        /// </summary>
        private const int MEMMAP_FUNC = 1;

        /// <summary>
        /// Indexed [grid][node]; each ArrayList holds field boxes only, register by register, each
        /// register's fields in reverse field order.
        /// </summary>
        protected ArrayList[][] m_GridObjectsList;
        /// <summary>
        /// Indexed [grid][node][0][register]; the third level always has a single row, and for
        /// paired grids registers alternate base, limit, base, limit.
        /// </summary>
        protected HDTGridTextBoxObject[][][][] m_RegisterGridObjects;

        /// <summary>
        /// True after ControllerData adopts another controller's arrays; Read, WriteChanges and
        /// WriteAll then do nothing and return false.
        /// </summary>
        public bool m_readerMode = false;

        /// <summary>
        /// Fields per grid row: for paired grids this is base fields plus limit fields, for the
        /// DRAM hole it is the hole register's field count.
        /// </summary>
        protected int m_DRAMHoleSubs = 0;
        protected int m_DRAMSubs = 0;
        protected int m_MMIOSubs = 0;
        protected int m_PCIIOSubs = 0;

        /// <summary>
        /// Grids are built at construction, so Platform.Current and its node list must already be
        /// populated.
        /// </summary>
        public HTMemoryMapController()
        {
            BuildRegistersFromHTDevices();
        }

        protected void BuildRegistersFromHTDevices()
        {
            ArrayList regSubSet = null;
            RegisterList regList;
            Platform platform = Platform.Current;
            ArrayList devList = platform.GetAllHTDevices(0);
            ArrayList firstSubSet, secondSubSet;

            // Outer arrays have one slot per GRIDS value; the per-node arrays inside are created
            // lazily on the first matching device.
            m_RegisterGridObjects = new HDTGridTextBoxObject[(int)GRIDS.NUM_ITEMS][][][];
            m_GridObjectsList = new ArrayList[(int)GRIDS.NUM_ITEMS][];

            foreach (PCIDevice device in devList)
            {
                // Memory map is under function 1
                if (device.FunctionNumber == MEMMAP_FUNC)
                {
                    regList = device.PCIRegisterList;
                    if (regList != null)
                    {
                        // Loops over the four grids by index; m_GridObjectsList.Length equals
                        // NUM_ITEMS here.
                        for (int i = 0; i < m_GridObjectsList.Length; i++)
                        {
                            // Sized by the platform node count; the node slot a device fills is
                            // computed later from its device number.
                            if (m_RegisterGridObjects[i] == null)
                            {
                                m_RegisterGridObjects[i] = new HDTGridTextBoxObject[platform.NodeList.Count][][];
                                m_GridObjectsList[i] = new ArrayList[platform.NodeList.Count];
                            }

                            if (i == (int)GRIDS.DRAM)
                            {
                                firstSubSet = regList.RegistersByPartialName("DRAM Base");
                                secondSubSet = regList.RegistersByPartialName("DRAM Limit");
                                regSubSet = BuildCombinedRegList(firstSubSet, secondSubSet) ;
                                // Counts come from the first base and first limit register only,
                                // so every later pair is assumed to have the same field counts;
                                // each matching device overwrites these counts, and the last one
                                // processed is what remains.
                                m_DRAMSubs = ((PCIRegister)regSubSet[0]).RegisterFields.Count + ((PCIRegister)regSubSet[1]).RegisterFields.Count;
                            }
                            else if (i == (int)GRIDS.MMIO)
                            {
                                firstSubSet = regList.RegistersByPartialName("Memory-Mapped I/O Base");
                                secondSubSet = regList.RegistersByPartialName("Memory-Mapped I/O Limit");
                                regSubSet = BuildCombinedRegList(firstSubSet, secondSubSet);
                                m_MMIOSubs = ((PCIRegister)regSubSet[0]).RegisterFields.Count + ((PCIRegister)regSubSet[1]).RegisterFields.Count;
                            }
                            else if (i == (int)GRIDS.PCIIO)
                            {
                                firstSubSet = regList.RegistersByPartialName("PCI I/O Base");
                                secondSubSet = regList.RegistersByPartialName("PCI I/O Limit");
                                regSubSet = BuildCombinedRegList(firstSubSet, secondSubSet);
                                m_PCIIOSubs = ((PCIRegister)regSubSet[0]).RegisterFields.Count + ((PCIRegister)regSubSet[1]).RegisterFields.Count;
                            }
                            else if (i == (int)GRIDS.DRAM_HOLE)
                            {
                                // The hole register is not paired, so its list is used as is; an
                                // empty list leaves m_DRAMHoleSubs unchanged and builds an empty
                                // row.
                                firstSubSet = regList.RegistersByPartialName("DRAM Hole");
                                regSubSet = firstSubSet;
                                if (regSubSet.Count > 0)
                                {
                                    m_DRAMHoleSubs = ((PCIRegister)regSubSet[0]).RegisterFields.Count;
                                }
                            }

                            // regSubSet is declared outside the loops, so a grid whose lookup
                            // produced nothing still carries the list set by the previous grid.
                            if (regSubSet != null)
                            {
                                BuildRegisterObjects(i, regSubSet, device.DeviceNumber);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interleaves base registers into the limit list in place and returns that same limit
        /// list; null is returned if either input is null.
        /// </summary>
        protected ArrayList BuildCombinedRegList(ArrayList list1, ArrayList list2)
        {
            if (list1 == null || list2 == null)
                return null;

            // Example with bases [B0,B1] and limits [L0,L1]: i=0 inserts B0 at 0 giving
            // [B0,L0,L1], i=1 inserts B1 at 2 giving [B0,L0,B1,L1], so each row pair is base then
            // limit.
            for (int i = 0; i < list1.Count; i++)
            {
                // Insert base list inbetween each register in limit list
                list2.Insert((2 * i), list1[i]);   
            }
                
            return list2;
        }

        /// <summary>
        /// Creates one box per register and one per field for a single node of one grid, linking
        /// each field box and register box in both directions.
        /// </summary>
        protected bool BuildRegisterObjects(int grid, ArrayList regSubSet, int deviceNumber)
        {
            PCIRegister register;
            RegisterField field;
            HDTGridTextBoxObject fieldObj;

            // Turns the HT device number into a zero-based node index; it must fall within the
            // node count or the array stores below throw.
            int dev = deviceNumber - Functions.HTTrace.HTTraceUtilities.FIRST_HT_DEVICE;

            try
            {
                // Replaces any earlier content for this grid and node, so a later device with the
                // same device number overwrites the previous one.
                m_RegisterGridObjects[grid][dev] = new HDTGridTextBoxObject[1][];
                m_RegisterGridObjects[grid][dev][0] = new HDTGridTextBoxObject[regSubSet.Count];
                m_GridObjectsList[grid][dev] = new ArrayList();
                // Each register box subscribes to its register's write event so hardware writes
                // refresh it; Dispose removes these subscriptions.
                for (int i = 0; i < regSubSet.Count; i++)
                {
                    // Get the register
                    register = (PCIRegister)regSubSet[i];
                    // Create register grid box
                    m_RegisterGridObjects[grid][dev][0][i] = new HDTGridTextBoxObject((ITargetValue)register);

                    // Update the grid if a register has been written
                    (m_RegisterGridObjects[grid][dev][0][i].TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(HTMemoryMapController_OnRegisterWrite);

                    // Create subfield grid boxes, add to subfield and grid lists
                    for (int j = register.RegisterFields.Count - 1; j > -1; j--)
                    {
                        // Fields are visited from last to first, so the flat list stores a
                        // register's fields in reverse; GetHDTView's column numbering follows that
                        // order.
                        field = (RegisterField)register.RegisterFields[j];
                        fieldObj = new HDTGridTextBoxObject((ITargetValue)field);
                        // The field box records its parent register box, and the line below adds
                        // the field to the register's own subfield list.
                        fieldObj.AddSubField(m_RegisterGridObjects[grid][dev][0][i]);
                        m_GridObjectsList[grid][dev].Add(fieldObj);
                        // Add to parent's subfield list
                        m_RegisterGridObjects[grid][dev][0][i].AddSubField(fieldObj);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a node index out of range, returns false and leaves
                // whatever was built before it in place.
                string s = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a row and column of a grid to a field box in the node's flat list; any index or
        /// cast failure returns null.
        /// </summary>
        public HDTGridTextBoxObject GetHDTView(int node, int registerRow, int subfieldColumn, int gridNumber)
        {
            try
            {
                int subsPerRegister = GetGridSubs(gridNumber);
                // Example for DRAM with 3 base fields and 2 limit fields: subs is 5, row 1 covers
                // flat entries 5 to 9, and column 2 gives index 7, which is the second base
                // register's first field because fields are stored reversed.
                int flatIndex = (registerRow * subsPerRegister) + subfieldColumn;
                return (HDTGridTextBoxObject)m_GridObjectsList[gridNumber][node][flatIndex];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the number of grid rows, read from node 0 only, so all nodes are taken to have
        /// the same register count; 0 if node 0 was never built.
        /// </summary>
        public int GetGridRegisters(int gridNumber)
        {
            try
            {
                // Example: eight combined DRAM registers give 8, halved below to 4 rows of base
                // and limit pairs.
                int regsPerNode = m_RegisterGridObjects[gridNumber][0][0].Length;
                
                // Divide actual number of registers for Base+Limit registers because they are grouped
                // together into one row.
                if (gridNumber != (int)GRIDS.DRAM_HOLE)
                    regsPerNode /= 2;

                return regsPerNode;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the stored per-row field count for the grid, or 0 for any unknown grid number.
        /// </summary>
        public int GetGridSubs(int gridNumber)
        {
            try
            {
                if (gridNumber == (int)GRIDS.DRAM)
                {
                    return m_DRAMSubs;
                }
                else if (gridNumber == (int)GRIDS.MMIO)
                {
                    return m_MMIOSubs;
                }
                else if (gridNumber == (int)GRIDS.PCIIO)
                {
                    return m_PCIIOSubs;
                }
                else if (gridNumber == (int)GRIDS.DRAM_HOLE)
                {
                    return m_DRAMHoleSubs;
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts field boxes of one node in the DIRTY state across all four grids.
        /// </summary>
        public int DirtyCount(int node)
        {
            int count = 0;
            try
            {
                for (int i = 0; i < m_GridObjectsList.Length; i++)
                {
                    // Only field boxes live in these lists, so register boxes are not counted
                    // here.
                    foreach (HDTGridTextBoxObject data in m_GridObjectsList[i][node])
                    {
                        if (data != null && data.DataState == VALUE_STATUS.DIRTY)
                            count++;
                    }
                }
            }
            catch
            {
                // Any exception, such as a missing list for this node, discards the partial total
                // and reports 0.
                count = 0;
            }
            return count;
        }

        /// <summary>
        /// Builds a new list on each access holding the four grid arrays themselves, in GRIDS
        /// order; the HDTGridObject routines below receive this shape.
        /// </summary>
        private ArrayList RegisterList
        {
            get
            {           
                ArrayList list = new ArrayList();
                for (int i = 0; i < m_RegisterGridObjects.Length; i++)
                {
                    list.Add(m_RegisterGridObjects[i]);
                }
                return list;
            }

        }

        public bool Read(int tapNode, int htNode)
        {
            bool result = false;

            // In reader mode the shown data came from another controller, so no hardware access is
            // attempted and false is returned.
            if (!m_readerMode)
            {
                try
                {
                    // Recalculate Cpu Mask so we can use it in the linkLib dll call
                    PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

                    // Depends on the static PCIRegister.m_CpuMask set just above; that mask is
                    // shared by every PCIRegister, so it must be set for this tap node right
                    // before each call.
                    HDTGridObject.Read(RegisterList, htNode, 0);
                    result = true;
                }
                catch
                {
                    // do nothing
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as Read, but passes the register arrays to the write-changes routine; any
        /// exception gives false.
        /// </summary>
        public bool WriteChanges(int tapNode, int htNode)
        {
            bool result = false;

            if (!m_readerMode)
            {
                try
                {
                    // Recalculate Cpu Mask so we can use it in the linkLib dll call
                    PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

                    HDTGridObject.WriteChanges(RegisterList, htNode, 0);
                    result = true;
                }
                catch
                {
                    //do nothing
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as Read, but passes the register arrays to the write-all routine; any
        /// exception gives false.
        /// </summary>
        public bool WriteAll(int tapNode, int htNode)
        {
            bool result = false;

            if (!m_readerMode)
            {
                try
                {
                    // Recalculate Cpu Mask so we can use it in the linkLib dll call
                    PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

                    HDTGridObject.WriteAll(RegisterList, htNode, 0);
                    result = true;
                }
                catch
                {
                    //do nothing
                }
            }

            return result;
        }

        /// <summary>
        /// Writes Perl script output for a read through writer; unlike the hardware calls this does
        /// not check reader mode.
        /// </summary>
        public bool PerlCodeRead(int tapNode, int htNode, StreamWriter writer)
        {
            try
            {
                HDTGridObject.PerlCodeRead(RegisterList, tapNode, 0, htNode, 0, writer, false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool PerlCodeWriteChanges(int tapNode, int htNode, StreamWriter writer)
        {
            try
            {
                HDTGridObject.PerlCodeWriteChanges(RegisterList, tapNode, 0, htNode, 0, writer, false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool PerlCodeWriteAll(int tapNode, int htNode, StreamWriter writer)
        {
            try
            {
                // Unlike the other two Perl methods, this call passes an extra true flag ahead of
                // the final false.
                HDTGridObject.PerlCodeWriteAll(RegisterList, tapNode, 0, htNode, 0, writer, true, false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the node's grid values as text through writer; reader mode does not block it, and
        /// any exception gives false.
        /// </summary>
        public bool SaveToTextFile(int node, StreamWriter writer)
        {
            bool result = false;
            try
            {
                HDTGridObject.SaveToTextFile(RegisterList, node, 0, writer, false);
                result = true;
            }
            catch
            {
                // do nothing
            }

            return result;
        }

        public bool DRAMHoleExists
        {
            get
            {
                Node node = Platform.Current.NodeList[0] as Node;

                // True when the first node's RevKey is at least 80400; an empty node list makes
                // the index above throw.
                return (node.RevKey >= 80400);
            }
        }

        /// <summary>
        /// The getter wraps references to the live arrays rather than copies, so the snapshot
        /// shares the same box objects as this controller.
        /// </summary>
        public ControllerData ControllerData
        {
            get
            {
                return new MemoryMapControllerData(m_GridObjectsList, m_RegisterGridObjects, m_DRAMSubs, m_MMIOSubs, m_PCIIOSubs, m_DRAMHoleSubs, m_readerMode);
            }
            // Assigning a snapshot with the same layout copies its values into this controller's
            // boxes; any other snapshot replaces the arrays outright.
            set
            {
                if (value is MemoryMapControllerData)
                {
                    MemoryMapControllerData mmControllerData = value as MemoryMapControllerData;
                    ControllerData controllerData = this.ControllerData;

                    // Compares the incoming snapshot against a fresh snapshot of this controller:
                    // box names, list lengths, field counts and reader mode must all match.
                    if (mmControllerData.Equals(controllerData))
                    {
                        // Copy data
                        for (int i = 0; i < mmControllerData.m_GridObjectsList.Length; i++)
                        {
                            for (int j = 0; j < mmControllerData.m_GridObjectsList[i].Length; j++)
                            {
                                for (int k = 0; k < mmControllerData.m_GridObjectsList[i][j].Count; k++)
                                {
                                    if (mmControllerData.m_GridObjectsList[i][j][k] is HDTGridTextBoxObject)
                                    {
                                        ((HDTGridTextBoxObject)this.m_GridObjectsList[i][j][k]).Data =
                                            ((HDTGridTextBoxObject)mmControllerData.m_GridObjectsList[i][j][k]).Data;
                                    }
                                }
                            }
                        }

                        // Register boxes are copied separately because the flat lists hold field
                        // boxes only.
                        for (int i = 0; i < mmControllerData.m_RegisterGridObjects.Length; i++)
                        {
                            for (int j = 0; j < mmControllerData.m_RegisterGridObjects[i].Length; j++)
                            {
                                for (int k = 0; k < mmControllerData.m_RegisterGridObjects[i][j][0].Length; k++)
                                {
                                    this.m_RegisterGridObjects[i][j][0][k].Data =
                                        mmControllerData.m_RegisterGridObjects[i][j][0][k].Data;
                                }
                            }
                        }

                        // Values now sit in this controller's own boxes, so hardware access is
                        // allowed again.
                        this.m_readerMode = false;
                    }
                    else
                    {
                        // Unsubscribes the current register boxes first, so registers being
                        // dropped no longer call back into this controller.
                        Dispose();

                        // Assign references
                        this.m_GridObjectsList = ((MemoryMapControllerData)value).m_GridObjectsList;
                        this.m_RegisterGridObjects = ((MemoryMapControllerData)value).m_RegisterGridObjects;
                        // The adopted boxes come from elsewhere, so hardware reads and writes are
                        // refused until a layout-matching snapshot is assigned.
                        this.m_readerMode = true;
                    }

                    // The per-row counts are taken from the snapshot in both branches, so
                    // GetGridSubs matches the arrays now held.
                    this.m_MMIOSubs = mmControllerData.m_MMIOSubs;
                    this.m_DRAMSubs = mmControllerData.m_DRAMSubs;
                    this.m_PCIIOSubs = mmControllerData.m_PCIIOSubs;
                    this.m_DRAMHoleSubs = mmControllerData.m_DRAMHoleSubs;
                }
                else
                    System.Console.WriteLine("ERROR");
            }
        }

        /// <summary>
        /// Scans every grid, node and register box and reloads any box whose target is the written
        /// register, compared by reference.
        /// </summary>
        void HTMemoryMapController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            // Find the register that was written and then update the Grid Box any data rows associated
            // with it
            try
            {
                for (int i = 0; i < m_RegisterGridObjects.Length; i++)
                {
                    for (int j = 0; j < m_RegisterGridObjects[i].Length; j++)
                    {
                        for (int k = 0; k < m_RegisterGridObjects[i][j][0].Length; k++)
                        {
                            // More than one box can share a register, and each one found is
                            // reloaded.
                            if (m_RegisterGridObjects[i][j][0][k].TargetData != null && sender == m_RegisterGridObjects[i][j][0][k].TargetData)
                            {
                                m_RegisterGridObjects[i][j][0][k].ReloadData();
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Removes this controller's write handler from each register; -= with a new delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < m_RegisterGridObjects.Length; i++)
            {
                for (int j = 0; j < m_RegisterGridObjects[i].Length; j++)
                {
                    for (int k = 0; k < m_RegisterGridObjects[i][j][0].Length; k++)
                    {
                        if (m_RegisterGridObjects[i][j][0][k].TargetData != null)
                        {
                            (m_RegisterGridObjects[i][j][0][k].TargetData as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(HTMemoryMapController_OnRegisterWrite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializable snapshot of a controller's grid arrays, per-row field counts and reader
        /// mode, passed through the ControllerData property.
        /// </summary>
        [Serializable]
        public class MemoryMapControllerData : ControllerData, System.Runtime.Serialization.ISerializable
        {
            public ArrayList[][] m_GridObjectsList;
            public HDTGridTextBoxObject[][][][] m_RegisterGridObjects;
            public int m_DRAMSubs;
            public int m_MMIOSubs;
            public int m_PCIIOSubs;
            public int m_DRAMHoleSubs;

            /// <summary>
            /// Stores the given references without copying; readerMode goes to the inherited
            /// m_readerMode field.
            /// </summary>
            public MemoryMapControllerData(ArrayList[][] gridObjectsList, HDTGridTextBoxObject[][][][] registerGridObjects, int DRAMSubs, int MMIOSubs, int PCIIOSubs, int DRAMHoleSubs, bool readerMode)
            {
                this.m_GridObjectsList = gridObjectsList;
                this.m_RegisterGridObjects = registerGridObjects;
                this.m_DRAMSubs = DRAMSubs;
                this.m_MMIOSubs = MMIOSubs;
                this.m_PCIIOSubs = PCIIOSubs;
                this.m_DRAMHoleSubs = DRAMHoleSubs;
                this.m_readerMode = readerMode;
            }

            /// <summary>
            /// True only when the base comparison passes, both sides hold the same box names in the
            /// same positions, and the four counts and reader mode are equal; any exception, such
            /// as a shorter array on this side, returns false.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                bool equal = false;

                try
                {
                    // Equality starts true here and each mismatch below clears it, so the loops
                    // keep running after the first difference.
                    if (data is MemoryMapControllerData && base.Equals(data))
                    {
                        MemoryMapControllerData mmControllerData = data as MemoryMapControllerData;
                        equal = true;

                        for (int i = 0; i < mmControllerData.m_GridObjectsList.Length; i++)
                        {
                            for (int j = 0; j < mmControllerData.m_GridObjectsList[i].Length; j++)
                            {
                                // A different field-box count for a node makes the snapshots
                                // unequal without comparing names.
                                if (this.m_GridObjectsList[i][j].Count == mmControllerData.m_GridObjectsList[i][j].Count)
                                {
                                    for (int k = 0; k < mmControllerData.m_GridObjectsList[i][j].Count; k++)
                                    {
                                        if (!((HDTGridObject)this.m_GridObjectsList[i][j][k]).Name.Equals(((HDTGridObject)mmControllerData.m_GridObjectsList[i][j][k]).Name))
                                        {
                                            equal = false;
                                        }
                                    }
                                }
                                else
                                {
                                    equal = false;
                                }
                            }
                        }

                        for (int i = 0; i < mmControllerData.m_RegisterGridObjects.Length; i++)
                        {
                            for (int j = 0; j < mmControllerData.m_RegisterGridObjects[i].Length; j++)
                            {
                                // This compares the single-row outer length; differing column
                                // counts surface as an exception in the loop, caught as false.
                                if (this.m_RegisterGridObjects[i][j].Length == mmControllerData.m_RegisterGridObjects[i][j].Length)
                                {
                                    for (int k = 0; k < mmControllerData.m_RegisterGridObjects[i][j][0].Length; k++)
                                    {
                                        if (!((HDTGridObject)this.m_RegisterGridObjects[i][j][0][k]).Name.Equals(((HDTGridObject)mmControllerData.m_RegisterGridObjects[i][j][0][k]).Name))
                                        {
                                            equal = false;
                                        }
                                    }
                                }
                                else
                                {
                                    equal = false;
                                }
                            }
                        }

                        // Combined with &= so any earlier name or length mismatch still yields
                        // false.
                        equal &= (mmControllerData.m_DRAMSubs == this.m_DRAMSubs) &&
                            (mmControllerData.m_MMIOSubs == this.m_MMIOSubs) &&
                            (mmControllerData.m_PCIIOSubs == this.m_PCIIOSubs) &&
                            (mmControllerData.m_DRAMHoleSubs == this.m_DRAMHoleSubs) &&
                            (mmControllerData.m_readerMode == this.m_readerMode);
                    }
                }
                catch
                {
                    return false;
                }

                return equal;
            }

            #region ISerializable Members
            /// <summary>
            /// Reads the fields by the same keys GetObjectData writes; SerializationInfo is keyed,
            /// so read order does not matter, but every key must be present.
            /// </summary>
            public MemoryMapControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
            {
                this.m_GridObjectsList = (ArrayList[][])info.GetValue("GridObjectsList", typeof(ArrayList[][]));
                this.m_RegisterGridObjects = (HDTGridTextBoxObject[][][][])info.GetValue("RegisterGridObjects", typeof(HDTGridTextBoxObject[][][][]));
                this.m_DRAMSubs = (int)info.GetValue("DRAMSubs", typeof(int));
                this.m_MMIOSubs = (int)info.GetValue("MMIOSubs", typeof(int));
                this.m_PCIIOSubs = (int)info.GetValue("PCIIOSubs", typeof(int));
                this.m_readerMode = (bool)info.GetValue("readerMode", typeof(bool));
                this.m_DRAMHoleSubs = (int)info.GetValue("DRAMHoleSubs", typeof(int)); 
            }
            /// <summary>
            /// Writes the base data first, then each field under the keys the deserializing
            /// constructor reads.
            /// </summary>
            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);

                info.AddValue("GridObjectsList", this.m_GridObjectsList);
                info.AddValue("RegisterGridObjects", this.m_RegisterGridObjects);
                info.AddValue("DRAMSubs", this.m_DRAMSubs);
                info.AddValue("MMIOSubs", this.m_MMIOSubs);
                info.AddValue("PCIIOSubs", this.m_PCIIOSubs);
                info.AddValue("readerMode", this.m_readerMode);
                info.AddValue("DRAMHoleSubs", this.m_DRAMHoleSubs);
            }
            #endregion
        }
    }
}
