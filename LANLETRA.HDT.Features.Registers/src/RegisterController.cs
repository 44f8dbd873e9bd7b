/*
 * Builds one to three grids of register cells for each node and core of the current platform, for
 * the feature named in Init, and sends reads, writes, script output, text dumps and session
 * restore through them. Init picks a builder. The builder resolves an ID list or a utility list
 * against each core's register array, falling back to the node's array, wraps each hit in a cell
 * and subscribes to its write event. The grids are held both in the registers fields and, in fixed
 * order, in aRegisters, which the Read, Write and PerlCode methods hand to static
 * HDTGridTextBoxObject helpers. When a subscribed register is written, every cell bound to it
 * reloads. The ControllerData property packs the grids into a serializable snapshot, and on
 * restore it either copies values into matching live grids or switches to read-only reader mode.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.Registers
{
    /// <summary>
    /// Builds per-node, per-core register views for one feature and keeps them in step with writes
    /// to the target. Each view is indexed [node][core][row]; a null row is a blank separator.
    /// </summary>
    public class RegisterController : IHDTController, IDisposable
    {

        /// <summary>
        /// Platform layout shared by every controller. Each view is sized from it when built, so
        /// built views follow the platform current at that time.
        /// </summary>
        [NonSerialized]
        protected static Functions.PCB.Platform pCurPlatform = Functions.PCB.Platform.Current;


        /// <summary>
        /// Up to three display groups. Group N shows view registersN, and SaveTextFile and
        /// SaveAllNodeCoreTextFile walk them in this order.
        /// </summary>
        public RegisterGroupsInfo groupsInfo1 = null;
        /// <summary>
        /// Left null by the builders that show only one group. SaveTextFile and
        /// SaveAllNodeCoreTextFile test it for null before writing a second section.
        /// </summary>
        public RegisterGroupsInfo groupsInfo2 = null;
        /// <summary>
        /// No builder here assigns it. The ControllerData setter can replace it with a group from a
        /// saved session.
        /// </summary>
        public RegisterGroupsInfo groupsInfo3 = null;

        /// <summary>
        /// The ControllerData setter fills it from the saved snapshot when it switches to reader
        /// mode, and CoresPerNode exposes it. Nothing else shown here assigns it.
        /// </summary>
        protected int[] m_CoresPerNode;
        /// <summary>
        /// Assigned together with m_CoresPerNode from the saved snapshot in reader mode, and
        /// exposed through RevKeys.
        /// </summary>
        protected int[] m_RevKeys;
        /// <summary>
        /// Makes Init run only once. A second call would subscribe the write handlers again and add
        /// the views to aRegisters again.
        /// </summary>
        private bool Inited = false;

        /// <summary>
        /// When true, the views come from a restored session and Read and most Write variants
        /// return without touching the target.
        /// </summary>
        public bool readerMode = false;
        /// <summary>
        /// Set once by Init and read by AddRegisterToList to decide whether the grids may grow. It
        /// stays empty until Init runs.
        /// </summary>
        private string featureName = "";
        /// <summary>
        /// Every builder assigns it, and RegisterController_OnRegisterWrite walks it without a null
        /// test. The write handler is subscribed only by those builders, so it runs only after one
        /// of them has filled this grid.
        /// </summary>
        protected HDTGridTextBoxObject[][][] registers1 = null;
        /// <summary>
        /// Only the Program, MCA and MTRR builders assign this grid. Every other feature leaves it
        /// null, and the write handler and Dispose test for that.
        /// </summary>
        protected HDTGridTextBoxObject[][][] registers2 = null;
        /// <summary>
        /// No builder assigns it. It becomes non-null only through the ControllerData setter or the
        /// growth path of AddRegisterToList.
        /// </summary>
        private HDTGridTextBoxObject[][][] registers3 = null;
        /// <summary>
        /// Holds registers1, registers2 and registers3, always in that order. RestoreValue,
        /// AddRegisterToList and the ControllerData setter find each view by its index here.
        /// </summary>
        public ArrayList aRegisters = new ArrayList();
        /// <summary>
        /// Goes into each snapshot as m_a. The ControllerData setter replaces it with the saved
        /// list in both of its branches.
        /// </summary>
        protected ArrayList a = new ArrayList();

        /// <summary>
        /// Used as the file dialog filter for saved sessions. Init replaces it with a
        /// feature-specific filter; the default stays only for an unknown feature name.
        /// </summary>
        protected string filter = ".reg";

        #region Constructors

        /// <summary>
        /// Builds nothing. Init must be called with a feature name before any grid exists; until
        /// then aRegisters is empty and the groups are null.
        /// </summary>
        public RegisterController()
        {
        }

        #endregion Constructors

        #region Custom Control variables and events
        #endregion

        /// <summary>
        /// Copies only the Data values from a saved list into the live views, slot by slot, so
        /// handlers and bindings stay attached. It assumes both lists have the same shape; a saved
        /// slot that is non-null where the live slot is null or missing fails.
        /// </summary>
        public virtual void RestoreValue(ArrayList tempRegisters)
        {
            //set aRegister to the same value as tempRegisters without creating a new object (doesn't set the address!)
            for (int i = 0; i < tempRegisters.Count; i++)
            {
                // Each saved entry is cast to a three-level cell array. An entry of any other type
                // throws InvalidCastException, and a null entry casts to null.
                HDTGridTextBoxObject[][][] rr = (HDTGridTextBoxObject[][][])tempRegisters[i];
                // A null saved grid, such as the unbuilt second or third group, is skipped, so the
                // live grid at that index keeps its values.
                if (rr != null)
                {
                    // j, k and l are node, core and row, and their bounds come from the saved
                    // grid. The live grid at index i must therefore be at least as large in every
                    // dimension, or the indexing throws.
                    for (int j = 0; j < rr.Length; j++)
                    {
                        for (int k = 0; k < rr[j].Length; k++)
                        {
                            for (int l = 0; l < rr[j][k].Length; l++)
                            {
                                // Blank saved rows are skipped. Names are not compared here; the
                                // ControllerData setter calls Equals first, and Equals checks
                                // names slot by slot.
                                if (rr[j][k][l] != null &&
                                    ((HDTGridTextBoxObject[][][])tempRegisters[i])[j][k][l] != null)
                                    ((HDTGridTextBoxObject[][][])aRegisters[i])[j][k][l].Data = rr[j][k][l].Data;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Picks the file filter and builds the groups for the named feature. An unknown name
        /// builds nothing, and the three views are added as nulls.
        /// </summary>
        public virtual void Init(string featureName)
        {
            // Inited is private and set only here, so the first feature name given stays in force
            // for this object. Later calls with any name return at once.
            if (!Inited)
            {
                Inited = true;
                Functions.Constants con = new Functions.Constants();

                // Stored before any builder runs, so that AddRegisterToList can later tell whether
                // this is the MSR feature.
                this.featureName = featureName;
                
                // Each branch sets the save-file filter in file-dialog form, a description and a
                // pattern separated by a bar, and then calls one builder. The names are compared
                // with ordinary case-sensitive string equality.
                if (featureName == FeatureNames.PerfRegistersForm)
                {
                    filter = "Performance Registers file (*.prfr)|*.prfr";
                    BuildPerformanceRegs();
                }
                else if (featureName == FeatureNames.CPURegistersForm)
                {
                    filter = "CPU Registers file (*.cpur)|*.cpur";
                    BuildCPURegs();
                }
                else if (featureName == FeatureNames.SSERegistersForm)
                {
                    filter = "SSE Registers file (*.sser)|*.sser";
                    BuildSSERegs();
                }
                else if (featureName == FeatureNames.MSRRegistersForm)
                {
                    filter = "MSRs file (*.msr)|*.msr";
                    BuildMSRRegs();
                }
                else if (featureName == "GPRs")
                {
                    // GPRs, SBRs, rIP and GPRCompact are matched against literal strings instead
                    // of FeatureNames members, so callers must pass exactly these spellings.
                    filter = "GPRs file (*.gsr)|*.gsr";
                    BuildGPRRegs();
                }
                else if (featureName == "SBRs")
                {
                    filter = "SBRs file (*.sbr)|*.sbr";
                    BuildSBRRegs();
                }
                else if (featureName == FeatureNames.SegmentRegistersForm)
                {
                    filter = "Segment Registers file (*.segr)|*.segr";
                    BuildSegmentRegisters();
                }
                else if (featureName == FeatureNames.LastBranchRegistersForm)
                {
                    filter = "Last Branch Registers file (*.lbr)|*.lbr";
                    BuildLastBranchRegisters();
                }
                else if (featureName == FeatureNames.TRSMMRegistersForm)
                {
                    filter = "TR & SMM Registers file (*.trsmmr)|*.trsmmr";
                    BuildGDTR_LDTR_IDTR_TR_SMMRegisters();
                }
                else if (featureName == FeatureNames.SEMRegistersForm)
                {
                    filter = "SEM Registers file (*.semr)|*.semr";
                    BuildSEMRegisters();
                }
                else if (featureName == FeatureNames.MTRRRegistersForm)
                {
                    filter = "MTRR Registers file (*.mtrr)|*.mtrr";
                    BuildMTRRRegisters();
                }
                else if (featureName == FeatureNames.DebugRegistersForm)
                {
                    filter = "Debug Registers file (*.dbgr)|*.dbgr";
                    BuildDebugRegisters();
                }
                else if (featureName == FeatureNames.MCARegistersForm)
                {
                    filter = "MCA Registers file (*.mcar)|*.mcar";
                    BuildMCARegisters();
                }
                else if (featureName == FeatureNames.EmemRegistersForm)
                {
                    filter = "Emulation Mem Registers file (*.ememr)|*.ememr";
                    BuildEmemRegisters();
                }
                else if (featureName == FeatureNames.FPURegistersForm)
                {
                    filter = "FPU Registers file (*.fpur)|*.fpur";
                    BuildFPURegisters();
                }
                else if (featureName == FeatureNames.LocalAPICRegistersForm)
                {
                    filter = "Local APIC Registers file (*.lapicr)|*.lapicr";
                    BuildLocalAPICRegisters();
                }
                else if (featureName == "rIP")
                {
                    filter = "rIP file (*.rip)|*.rip";
                    BuildRIPRegister();
                }
                else if (featureName == "GPRCompact")
                {
                    filter = "GPRCompact file (*.gprc)|*.gprc";
                    BuildGPRCompactRegisters();
                }
                else if (featureName == FeatureNames.ProgramRegistersForm)
                {
                    filter = "ProgramRegisters file (*.pgmr)|*.pgmr";
                    BuildProgramRegisters();
                }

                //Add all the views
                aRegisters.Add(registers1);
                // Null grids are added as well, so aRegisters has exactly three entries after Init
                // for every feature name. Code that walks it, such as RegisterDirty, tests each
                // entry for null.
                aRegisters.Add(registers2);
                aRegisters.Add(registers3 );
            }
        }

        // Program Registers
        private void BuildProgramRegisters()
        {
            // Builds two groups: a list from ProgramRegisterArr, and a one-row table of the fields
            // of the register named rFLAGS.
            groupsInfo1 = new RegisterGroupsInfo();
            groupsInfo2 = new RegisterGroupsInfo();
            // Empty entries become blank separator rows. Any ID not found on a core or its node is
            // skipped, so the row count can differ between platforms.
            string[] ProgramRegisterArr ={
                "10000000000","10000000003","10000000001", "10000000002",
                "10000000004", "10000000005", "10000000006", "10000000007",
                "",
                "10000000009",
                "",
                "200000000E1",
                "200000000A1",
                "200000000E3",
                "200000000E0",
                "200000000E4",
                "200000000E5",
                "200000000E2",
                "10000000008",
            };
            // aReg is reused for every core and cleared at the start of each one, so no register
            // from one core leaks into the next core's rows.
            ArrayList aReg = new ArrayList();
            // The outer dimension is the platform's node count and the next is each node's core
            // count. The arrays are jagged, so nodes with different core counts get core arrays of
            // different lengths.
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            // fieldDesc gathers column headers once for the whole platform. A description is added
            // only when its index is past those already held. For example, if node 0 core 0 has 18
            // fields, later cores add nothing unless one has more than 18.
            ArrayList fieldDesc = new ArrayList();
            // Every builder uses the same lookup order: the core's own register array first, then
            // the node-wide array. A node-level register is therefore the same object in every
            // core's view of that node.
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ProgramRegisterArr.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ProgramRegisterArr[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ProgramRegisterArr[i]);
                        // A missing ID adds nothing, so later rows move up by one. For example, if
                        // 10000000003 is absent, 10000000001 moves from row 2 to row 1, and every
                        // later row shifts the same way.
                        if (rr != null)
                            aReg.Add(rr);
                        // An empty ID adds a null placeholder, and the second loop keeps it as a
                        // blank row.
                        if (ProgramRegisterArr[i] == "")
                            aReg.Add(null);
                    }
                    // The row array is sized to the resolved registers plus the placeholders, so
                    // its length can differ from core to core on one platform.
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        // A null placeholder fails the is test, so the else branch stores null and
                        // the cell shows as a blank separator.
                        if (aReg[i] is ITargetValue)
                        {
                            // po is kept in a local because the rFLAGS branch below links it to
                            // each field cell it creates.
                            HDTGridTextBoxObject po = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            registers1[n][c][i] = po;
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);

                            // Resolved values are expected to be Register instances. The as casts
                            // here and in the subscription above are used without a null test.
                            Register r = aReg[i] as Register;
                            // Only rFLAG gets a sub-field row. Its field cells and the
                            // whole-register cell are linked both ways, so an edit in either one
                            // reaches the other.
                            if (r.Name == "rFLAGS")
                            {
                                // The field row gets one cell per entry of r.RegisterFields, in
                                // that order, and it sits under the same node and core as the
                                // parent row.
                                registers2[n][c] = new HDTGridTextBoxObject[r.RegisterFields.Count];
                                for (int j = 0; j < registers2[n][c].Length; j++)
                                {
                                    HDTGridTextBoxObject hp =
                                        new HDTGridTextBoxObject((ITargetValue)r.RegisterFields[j]);
                                    hp.AddSubField(po);
                                    po.AddSubField(hp);
                                    registers2[n][c][j] = hp;
                                    if (j >= fieldDesc.Count)
                                        fieldDesc.Add(((RegisterField)r.RegisterFields[j]).Description);
                                }
                            }
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            // The list is registers1 and the table is registers2. SaveTextFile writes them in that
            // order and prints the table as a flat list without its headers.
            groupsInfo1.name = "Program Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            groupsInfo2.name = "SubFields";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // The sub-field table has a single row, rFLAG, with one column per field description
            // collected above.
            groupsInfo2.rowHeaders = new string[1]; 
            groupsInfo2.rowHeaders[0] = "rFLAG";
            // One column header per collected description, so the table is as wide as the longest
            // field list found on any core.
            groupsInfo2.colHeaders = new string[fieldDesc.Count]; 
            for (int j = 0; j < fieldDesc.Count; j++)
                groupsInfo2.colHeaders[j] = (string)fieldDesc[j];
            // This builder is the only one here that sets Weight.
            groupsInfo2.Weight = 5;
        }

        //MC Banks
        private void BuildMCARegisters()
        {
            // Builds a Global list from GlobalArr and a Local table from LocalArr. Each is
            // resolved per core with the core-then-node lookup and subscribed to the write
            // handler.
            groupsInfo1 = new RegisterGroupsInfo();
            // Global machine-check registers are listed first; the per-bank registers form the
            // Local table below.
            string[] GlobalArr ={ "30000000179", "3000000017B", "3000000017A", };
            // The IDs are grouped by column (Control, Status, Address, Misc), with one ID per bank
            // in each group. Banks missing on a platform drop out, which shortens every group by
            // one.
            string[] LocalArr ={
                "30000000400",
                "30000000404",
                "30000000408",
                "3000000040C",
                "30000000410",

                "30000000401",
                "30000000405",
                "30000000409",
                "3000000040D",
                "30000000411",

                "30000000402",
                "30000000406",
                "3000000040A",
                "3000000040E",
                "30000000412",

                "30000000403",
                "30000000407",
                "3000000040B",
                "3000000040F",
                "30000000413"
           };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    // GlobalArr has no empty entries, so the blank test never adds a placeholder
                    // here. A core therefore has at most three Global rows.
                    for (int i = 0; i < GlobalArr.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(GlobalArr[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(GlobalArr[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (GlobalArr[i] == "")
                            aReg.Add(null);
                    }
                    // As in the other list builders, the row count is the number of IDs resolved
                    // on this core or its node.
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Global";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
            // groupsInfo2 is created only after the Global grid is finished. The second pass below
            // repeats the resolve-and-wrap steps for LocalArr.
            groupsInfo2 = new RegisterGroupsInfo();

            // A new list is used for the Local pass and cleared for each core, like the first one.
            aReg = new ArrayList();
            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < LocalArr.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(LocalArr[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(LocalArr[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (LocalArr[i] == "")
                            aReg.Add(null);
                    }
                    // With every LocalArr ID found, a core has 20 cells, 5 in each of the 4 column
                    // groups. Without 30000000410 to 30000000413 it has 16, 4 per column group,
                    // which matches the four-row header case below.
                    registers2[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers2[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers2[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers2[n][c][i] = null;
                    }
                }
            }
            groupsInfo2.name = "Local";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // Only node 0 core 0 decides the row count, and it tests 30000000410 on that core's
            // own array without the node fallback. The same row headers then serve every node and
            // core.
            groupsInfo2.colHeaders = new string[4];

            //Switch QuadCore and DualCore platforms
            if (pCurPlatform[0, 0].RegisterArray.RegByID("30000000410") == null)
                groupsInfo2.rowHeaders = new string[4];
            else
                groupsInfo2.rowHeaders = new string[5];

            groupsInfo2.colHeaders[0] = "Control";
            groupsInfo2.colHeaders[1] = "Status";
            groupsInfo2.colHeaders[2] = "Address";
            groupsInfo2.colHeaders[3] = "Misc";
            groupsInfo2.rowHeaders[0] = "DCache (MC0)";
            groupsInfo2.rowHeaders[1] = "ICache (MC1)";
            groupsInfo2.rowHeaders[2] = "BU (MC2)";
            groupsInfo2.rowHeaders[3] = "Load/Store (MC3)";
            // Guards the fifth header, which exists only when the array was sized for 5 rows
            // above.
            if (groupsInfo2.rowHeaders.Length > 4)
                groupsInfo2.rowHeaders[4] = "North Bridge (MC4)";
        }

        public void BuildCPURegs()
        {
            // Single-list builder. It resolves ArrayReg per core with the core-then-node lookup,
            // wraps each hit, keeps a null row for each empty entry and subscribes the write
            // handler. The Debug, Last Branch, FPU, SEM, Performance, rIP, GPRCompact and SSE
            // builders follow the same steps.
            groupsInfo1 = new RegisterGroupsInfo();
            // Empty entries separate the general registers, the instruction pointer, the
            // configuration registers and the last block.
            string[] ArrayReg ={
                "10000000000",
                "10000000003",
                "10000000001",
                "10000000002",
                "10000000004",
                "10000000005",
                "10000000006",
                "10000000007",
                "10000000008",
                "",
                "10000000009",
                "",
                "20000000000",
                "20100000228", //NB_CFG
                "2000000010A", //HWCR
                "20000000001",
                "201000002A8", //DC_CFG
                "",
                "1000000000B", //SPEC
                "1000000000C", //BP_TRACE
                "1000000000D", 
                "1000000000E", //BP_CFM
                "1000000000F", 
                "10000000010", 
                "10000000011", 
                "10000000012", 
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            // One subscription is added per cell. A node-level register found for
                            // several cores is therefore subscribed once per core, and each of its
                            // writes runs the handler that many times.
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            // A one-group list; registers2 and groupsInfo2 stay null for this feature.
            groupsInfo1.name = "CPU Regs";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildDebugRegisters()
        {
            // Same steps as BuildCPURegs over its own ArrayReg. The two empty entries give two
            // blank rows when every ID resolves.
            groupsInfo1 = new RegisterGroupsInfo();
            // Empty entries split the list into visual blocks. The order here is the display
            // order.
            string[] ArrayReg ={
                "20000000002", //DR0
                "300C0011025",
                "300C0011026",
                "300C0011027",//300C0011026 & 300C0011027 are ext
                "20000000003", //DR1
                "20000000004", //DR2
                "20000000005", //DR3
                "20000000248", //DR6
                "20000000006", //DR7
                "300000001D9", //Debug Ctl
                "300C0011024", //DBG Addr Mask
                "300C0011006", //IBS_OP_DATA2
                "",
                "300C0011014", //BP_IBS_OP_DATA2
                "300C0011015", //BP_IBS_OP_DATA3
                "300C0011018", //DR_ADDR_MSK0
                "",
                "300C0011000", //IBS_FETCH_CTL
                "300C001100E", //IBS_OP_RIP
                "300C001100F", //IBS_OP_DATA
            };

            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Debug Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildLastBranchRegisters()
        {
            // Four IDs and no blanks, so a core shows at most four rows, and fewer if some IDs are
            // not found.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "300000001DB", "300000001DC", "300000001DD", "300000001DE"};
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Last Branch Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildFPURegisters()
        {
            // Eleven IDs and no blanks; rows keep the array order once missing IDs drop out.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "10100000020", 
                "10100000024", 
                "10100000028",
                "1010000002C", 
                "10100000030", 
                "10100000034",
                "10100000038",
                "1010000003C",
                "10000000023",
                "10000000027",
                "1000000002B",
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "FPU Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildEmemRegisters()
        {
            // Looks up registers by address and class instead of by ID, so the rows come from a
            // fixed address range, not from a list.
            groupsInfo1 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // A new list is made for each core instead of clearing one, which gives the
                    // same result.
                    ArrayList aReg = new ArrayList();

                    // Walks addresses 512 to 1020 in steps of 4, which gives 128 slots. A slot
                    // whose address is not found on the core or node stays null and shows as a
                    // blank.
                    for (int i = 512; i <= 1020; i += 4)
                    {
                        // Both lookups ask for class SRB at the same address, first on the core
                        // and then on the node.
                        Register rr = pCurPlatform[n, c].RegisterArray.RegisterByAddress_Class((ulong)i, REG_CLASS.SRB);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegisterByAddress_Class((ulong)i, REG_CLASS.SRB);
                        // The result is added even when null, so every core gets 128 rows and row
                        // i always stands for address 512 + 4 × i. For example, row 3 is address
                        // 524.
                        aReg.Add(rr);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        // The as cast turns a missing register into null. That row keeps the
                        // default null of the new array, with no explicit else.
                        ITargetValue t = aReg[i] as ITargetValue;
                        if (t != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(t);
                            (t as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }
            groupsInfo1.name = "Emem Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildMTRRRegisters()
        {
            // Builds a list group from ArrayNotTable and a table group from ArrayTable, both with
            // the core-then-node lookup and write subscriptions.
            groupsInfo1 = new RegisterGroupsInfo();
            // List part of the MTRR page. Empty entries separate the definition, fixed-range and
            // top-of-memory blocks.
            string[] ArrayNotTable ={"300C001001A", "300C001001D", "",
            "30000000250", "30000000258", "30000000259", 
            "30000000268", "30000000269", "3000000026A",
            "3000000026B", "3000000026C", "3000000026D",
            "3000000026E", "3000000026F", "",
            "30000000277", "300000002FF"};
            // Table part. The first 16 IDs alternate base and mask order per column group, and the
            // trailing IORR IDs are padded with blanks so that each column fills the eight n=
            // rows.
            string[] ArrayTable = { 
                "30000000200","30000000202","30000000204","30000000206",
                "30000000208","3000000020A","3000000020C","3000000020E",
                "30000000201","30000000203","30000000205","30000000207",
                "30000000209","3000000020B","3000000020D","3000000020F",
                "300C0010016","300C0010017","","","","","",
                "","300C0010018","300C0010019","","","","",""
                };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                // p is the core index in both passes of this builder.
                for (int p = 0; p < pCurPlatform[n].Count; p++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayNotTable.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, p].RegisterArray.RegByID(ArrayNotTable[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayNotTable[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayNotTable[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][p] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][p].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][p][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][p][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Definitions, Fixed-Range MTRRs, and Top Memory";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            // groupsInfo2 is created only after the list grid is done. The table pass then repeats
            // the steps for ArrayTable.
            groupsInfo2 = new RegisterGroupsInfo();
            aReg = new ArrayList();
            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int p = 0; p < pCurPlatform[n].Count; p++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayTable.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, p].RegisterArray.RegByID(ArrayTable[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayTable[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayTable[i] == "")
                            aReg.Add(null);
                    }
                    registers2[n][p] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers2[n][p].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers2[n][p][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers2[n][p][i] = null;
                    }
                }
            }
            groupsInfo2.name = "Variable-Range MTRRs and I/O Range";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // Four columns by eight rows, n=0 to n=7, matching the padded order of ArrayTable.
            groupsInfo2.colHeaders = new string[4];
            groupsInfo2.rowHeaders = new string[8];
            groupsInfo2.colHeaders[0] = "MTRRphysBase(n)";
            groupsInfo2.colHeaders[1] = "MTRRphysMask(n)";
            groupsInfo2.colHeaders[2] = "IORR BASE(n)";
            groupsInfo2.colHeaders[3] = "IORR MASK(n)";
            groupsInfo2.rowHeaders[0] = "n=0";
            groupsInfo2.rowHeaders[1] = "n=1";
            groupsInfo2.rowHeaders[2] = "n=2";
            groupsInfo2.rowHeaders[3] = "n=3";
            groupsInfo2.rowHeaders[4] = "n=4";
            groupsInfo2.rowHeaders[5] = "n=5";
            groupsInfo2.rowHeaders[6] = "n=6";
            groupsInfo2.rowHeaders[7] = "n=7";
        }

        public void BuildSEMRegisters()
        {
            // Nine IDs and no blanks; same steps as BuildCPURegs.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "300C0010114",
                "300C0010115",
                "300C0010116",
                "300C0010117",
                "300C0010118",
                "300C0010119",
                "300C001011A",
                "300C001011B",
                "300C001011C",
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "SEM Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildPerformanceRegs()
        {
            // Three blocks of IDs separated by two empty entries. With every ID found a core has
            // 12 rows, and rows 4 and 9 are blank.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "300C0010004",
                "300C0010005",
                "300C0010006",
                "300C0010007",
                "",
                "300C0010000",
                "300C0010001",
                "300C0010002",
                "300C0010003",
                "",
                "2000000000B",
                "2000000000C"
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Performance Regs";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildRIPRegister()
        {
            // One ID, so each core's list has one row, or none if the ID is found neither on the
            // core nor on its node.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "10000000009"                
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "rIP Register";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildGPRCompactRegisters()
        {
            // Ten IDs with 10000000009 first and no blanks; same steps as BuildCPURegs.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "10000000009",
                "10000000000",
                "10000000003",
                "10000000001", "10000000002", "10000000004", "10000000005", "10000000006", "10000000007", "10000000008"};
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            // Uses the same group name as BuildRIPRegister, so text dumps of the two features
            // carry the same heading.
            groupsInfo1.name = "rIP Register";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildMSRRegs()
        {
            // Rows come from RegisterUtilities instead of a fixed ID list, so their number and
            // order follow whatever it returns for each node and core.
            groupsInfo1 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    //Sorting can only be done for a list.  It cannot be done for a table
                    ArrayList msrList = RegisterUtilities.GetMSRList(n, c);
                    // The core's own list comes first and the list fetched with core -1 is
                    // appended after it, so its entries always follow the core's entries.
                    msrList.AddRange(RegisterUtilities.GetMSRList(n, -1));
                    // One cell per list entry. An entry that is not an ITargetValue leaves its
                    // cell null, which shows as a blank row.
                    registers1[n][c] = new HDTGridTextBoxObject[msrList.Count];
                    for (int i = 0; i < msrList.Count; i++)
                    {
                        ITargetValue rr = msrList[i] as ITargetValue;
                        if (rr != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(rr);
                            ((registers1[n][c][i].TargetData) as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }
            groupsInfo1.name = "MSRs";
            // sortable is set only for the three utility-backed lists here: MSRs, GPRs and SRs.
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildGPRRegs()
        {
            // Same shape as BuildMSRRegs, but only the core's own list is used, with nothing
            // appended.
            groupsInfo1 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    ArrayList gprList = RegisterUtilities.GetGPRList(n, c);
                    registers1[n][c] = new HDTGridTextBoxObject[gprList.Count];
                    for (int i = 0; i < gprList.Count; i++)
                    {
                        ITargetValue rr = gprList[i] as ITargetValue;
                        if (rr != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(rr);
                            ((rr) as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }
            groupsInfo1.name = "GPRs";
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }
        
        public void BuildSBRRegs()
        {
            // Same steps as BuildGPRRegs over a different utility list, again with only the core's
            // own list.
            groupsInfo1 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // Uses RegisterUtilities.GetSRBList for the feature named SBRs. The group
                    // title is SRs.
                    ArrayList srbList = RegisterUtilities.GetSRBList(n, c);
                    registers1[n][c] = new HDTGridTextBoxObject[srbList.Count];
                    for (int i = 0; i < srbList.Count; i++)
                    {
                        ITargetValue rr = srbList[i] as ITargetValue;
                        if (rr != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(rr);
                            ((rr) as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }
            groupsInfo1.name = "SRs";
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildSSERegs()
        {
            // Seventeen IDs and no blanks, resolved with the core-then-node lookup.
            groupsInfo1 = new RegisterGroupsInfo();
            string[] ArrayReg ={
                "10000000043", "10100000040", "10100000044","10100000048", 
                "1010000004C", "10100000050", "10100000054", "10100000058", 
                "1010000005C", "10100000060", "10100000064", "10100000068",
                "1010000006C", "10100000070", "10100000074", "10100000078",
                "1010000007C"
            };
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            ((registers1[n][c][i].TargetData) as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "SSE Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        public void BuildSegmentRegisters()
        {
            // Builds one table group whose data and row headers depend on the build privilege and
            // on the family of node 0.
            groupsInfo1 = new RegisterGroupsInfo();
            // Six segment registers in four-column row order (Selector, Base, Limit, Attribute).
            // The list holds 28 entries, and seven of them belong to the HS row.
            string[] OrigArrRergst ={
                "200000000E1",
                "200000000E3",
                "200000000E0",
                "200000000E4",
                "200000000E5",
                "200000000E2",
                "",

                "200000000A1",
                "200000000A3",
                "200000000A0",
                "200000000A4",
                "200000000A5",
                "200000000A2",
                "200000000A6",

                "20000000081",
                "20000000083",
                "20000000080",
                "20000000084",
                "20000000085",
                "20000000082",
                "20000000086",

                "200000000C1",
                "200000000C3",
                "200000000C0",
                "200000000C4",
                "200000000C5",
                "200000000C2",
                "200000000C6"
            };

            // ArrayReg is a copy of OrigArrRergst, in full or filtered, chosen by build privilege
            // below.
            string[] ArrayReg;
            // Debug-privilege builds keep every entry, including the HS row and the blank
            // separator.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.DEBUG)
            {
                ArrayReg = new string[OrigArrRergst.Length];
                for (int i = 0; i < OrigArrRergst.Length; i++)
                    ArrayReg[i] = OrigArrRergst[i];
            }
            else
            {
                // Other builds drop exactly four entries: the one blank and the three HS IDs. The
                // array size depends on that count, so adding a blank or an HS entry here means
                // changing the subtraction as well.
                ArrayReg = new string[OrigArrRergst.Length - 4];
                // count is the next free slot. After the loop it is 24, 28 minus the 4 skipped
                // entries, which fills the array exactly.
                int count = 0;
                for (int i = 0; i < OrigArrRergst.Length; i++)
                {
                    if (OrigArrRergst[i] == "" ||//blank line
                        OrigArrRergst[i] == "200000000A6" || //HS
                        OrigArrRergst[i] == "20000000086" || //HS
                        OrigArrRergst[i] == "200000000C6")//HS
                        continue;
                    ArrayReg[count] = OrigArrRergst[i];
                    count++;
                }
            }

            // In non-debug builds no empty entries remain, so every row is a resolved register and
            // a core with all 24 IDs has 24 cells.
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);

                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            ((registers1[n][c][i].TargetData) as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "Segment Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_TABLE;
            groupsInfo1.colHeaders = new string[4];
            // The seventh, HS row header is shown only for family 8 or higher in debug builds. On
            // older families the HS IDs are not expected to resolve, so no seventh row of data
            // appears.
            if (pCurPlatform[0].Family < 8 || Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.DEBUG)
                groupsInfo1.rowHeaders = new string[6];
            else
                groupsInfo1.rowHeaders = new string[7];
            groupsInfo1.colHeaders[0] = "Selector";
            groupsInfo1.colHeaders[1] = "Base";
            groupsInfo1.colHeaders[2] = "Limit";
            groupsInfo1.colHeaders[3] = "Attribute";
            groupsInfo1.rowHeaders[0] = "CS";
            groupsInfo1.rowHeaders[1] = "DS";
            groupsInfo1.rowHeaders[2] = "ES";
            groupsInfo1.rowHeaders[3] = "FS";
            groupsInfo1.rowHeaders[4] = "GS";
            groupsInfo1.rowHeaders[5] = "SS";
            // The same two tests as the sizing above, written as Family > 7, so the seventh header
            // is written exactly when the array has seven slots.
            if (pCurPlatform[0].Family > 7 && Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.DEBUG)
                groupsInfo1.rowHeaders[6] = "HS";
        }

        public void BuildGDTR_LDTR_IDTR_TR_SMMRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();
            // Empty entries pad the GDTR, LDTR and IDTR rows, which have no selector, so the flat
            // list lines up with the four columns for each of the five rows.
            string[] ArrayReg ={
                "", "20000000218", "", "2000000021C", "",
                "200000000AA",
                "200000000AB",
                "200000000AC",
                "200000000AD",
                "20000000240",
                "2000000008A",
                "2000000008B",
                "2000000008C",
                "2000000008D",
                "",
                "200000000CA",
                "200000000CB",
                "200000000CC",
                "200000000CD",
                "",
            };
            // ArrayReg has 20 entries, 4 columns by 5 rows, so a core with every ID found fills
            // the table exactly. A missing ID moves every later cell back by one.
            ArrayList aReg = new ArrayList();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    aReg.Clear();
                    for (int i = 0; i < ArrayReg.Length; i++)
                    {
                        ITargetValue rr = pCurPlatform[n, c].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr == null)
                            rr = pCurPlatform[n].RegisterArray.RegByID(ArrayReg[i]);
                        if (rr != null)
                            aReg.Add(rr);
                        if (ArrayReg[i] == "")
                            aReg.Add(null);
                    }
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        if (aReg[i] is ITargetValue)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(aReg[i] as ITargetValue);
                            (aReg[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                            registers1[n][c][i] = null;
                    }
                }
            }
            groupsInfo1.name = "GDTR_LDTR_IDTR_TR_SMM Registers";
            groupsInfo1.view = registers1;
            // A table like the segment group, with its four column and five row headers set below.
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_TABLE;
            groupsInfo1.colHeaders = new string[4];
            groupsInfo1.rowHeaders = new string[5];
            groupsInfo1.colHeaders[0] = "Selector";
            groupsInfo1.colHeaders[1] = "Base";
            groupsInfo1.colHeaders[2] = "Limit";
            groupsInfo1.colHeaders[3] = "Attribute";
            groupsInfo1.rowHeaders[0] = "GDTR";
            groupsInfo1.rowHeaders[1] = "LDTR";
            groupsInfo1.rowHeaders[2] = "IDTR";
            groupsInfo1.rowHeaders[3] = "TR";
            groupsInfo1.rowHeaders[4] = "SMM";
        }

        public void BuildLocalAPICRegisters() //not table, just list
        {
            groupsInfo1 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // Lists every LAPIC-class register on the core, led by the node's MSR
                    // 3000000001B. A null is inserted at index 1 to show a blank row after it.
                    ArrayList aReg = pCurPlatform[n, c].RegisterArray.RegistersByClass(REG_CLASS.APIC_LOCAL);
                    // This lookup uses the core's own array only, with no node fallback. A missing
                    // ID puts null at index 0, and the insert below adds a second blank at index
                    // 1.
                    aReg.Insert(0, pCurPlatform[n, c].RegisterArray.RegByID("3000000001B"));
                    aReg.Insert(1, null);
                    // A core with k registers of the local APIC class gets k + 2 rows. For
                    // example, 30 registers give 32 rows.
                    registers1[n][c] = new HDTGridTextBoxObject[aReg.Count];
                    for (int i = 0; i < registers1[n][c].Length; i++)
                    {
                        ITargetValue rr = aReg[i] as ITargetValue;
                        if (rr != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(rr);
                            (rr as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }
            groupsInfo1.name = "Local APIC Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// group is 1-based, from 1 to 3. Any other value returns null; indexes out of range throw.
        /// </summary>
        public HDTGridTextBoxObject GetHDTView(int n, int c, int r, int group)
        {
            // n, c and r are node, core and row in the chosen grid. A blank separator row returns
            // null, and group 2 or 3 throws NullReferenceException when that grid was never built.
            if (group == 1)
                return registers1[n][c][r];
            if (group == 2)
                return registers2[n][c][r];
            if (group == 3)
                return registers3[n][c][r];
            return null;
        }

        #region base methods

        /// <summary>
        /// Reads every view for the node and core from the target, unless the controller holds a
        /// restored session.
        /// </summary>
        public virtual void Read(int n, int c)
        {
            // In reader mode the method returns before any target access, so the restored values
            // stay as they are.
            if (readerMode)
                return;
            // All three aRegisters entries are passed, nulls included, with the node and core to
            // read.
            HDTGridTextBoxObject.Read(aRegisters, n, c);
            
        }

        /// <summary>
        /// The Write variants differ in scope: changed cells only or every cell, and this core
        /// only, all cores of the node, or all nodes and cores.
        /// </summary>
        public virtual void Write(int node, int core)
        {
            if (readerMode)
                return;
            // Write, WriteNodes, WriteCores, WriteAllNodes and WriteAll share one shape: return in
            // reader mode, otherwise pass aRegisters, node and core to one static helper. The
            // helper sets the scope.
            HDTGridTextBoxObject.WriteChanges(aRegisters, node, core);
        }

        public void WriteNodes(int node, int core)
        {
            if (readerMode)
                return;
            HDTGridTextBoxObject.WriteChangesToAllNodesCores(aRegisters, node, core);
        }

        public void WriteCores(int node, int core)
        {
            if (readerMode)
                return;
            HDTGridTextBoxObject.WriteChangesToAllCores(aRegisters, node, core);
        }

        public void WriteAllNodes(int node, int core)
        {
            if (readerMode)
                return;
            HDTGridTextBoxObject.WriteToAllNodesCores(aRegisters, node, core);
        }

        /// <summary>
        /// Writes every cell to all cores.
        /// </summary>
        public void WriteAllCores(int node, int core)
        {            
            HDTGridTextBoxObject.WriteToAllCores(aRegisters, node, core);
        }

        public virtual void WriteAll(int node, int core)
        {
            if (readerMode)
                return;
            HDTGridTextBoxObject.WriteAll(aRegisters, node, core);
        }

        public string Filter
        {
            get
            {
                // Returns the filter Init chose, or .reg before Init or for a feature name no
                // branch matched.
                return filter;
            }
        }

        /// <summary>
        /// These emit script text for the same operations to sw instead of touching the target.
        /// </summary>
        public virtual void PerlCodeRefresh(int n, int c, StreamWriter sw)
        {
            // The PerlCode methods pass aRegisters and the node and core to a static helper along
            // with sw, and do not check readerMode.
            HDTGridTextBoxObject.PerlCodeRead(aRegisters, n, c, sw);
        }

        public virtual void PerlCodeWriteChanged(int n, int c, StreamWriter sw)
        {
            HDTGridTextBoxObject.PerlCodeWriteChanges(aRegisters, n, c, sw);
        }

        public void PerlCodeWriteAnyway(int n, int c, StreamWriter sw)
        {
            // Forwards with setNodeCore true. The overload below lets a caller pass false.
            PerlCodeWriteAnyway(n, c, sw, true);
        }

        public virtual void PerlCodeWriteAnyway(int n, int c, StreamWriter sw, bool setNodeCore)
        {
            HDTGridTextBoxObject.PerlCodeWriteAll(aRegisters, n, c, sw, setNodeCore);
        }

        /// <summary>
        /// Writes one node and core as text. If overwrite is false the file is appended, and the
        /// seek to the end keeps the new text after what is already there.
        /// </summary>
        public virtual void SaveTextFile(bool overwrite, string fileName, int node, int core, bool writeAddress)
        {
            // Create truncates an existing file. Append, chosen when overwrite is false, opens the
            // file or creates it.
            FileMode createFlag = FileMode.Create;
            if (!overwrite)
                createFlag = FileMode.Append;
            FileStream file = new FileStream(fileName, createFlag, FileAccess.Write);
            StreamWriter writer = new StreamWriter(file);
            writer.BaseStream.Seek(0, SeekOrigin.End);

            // We should always write the node and core to the file
            writer.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);
            
            // Each group section is written only when its group info exists. The two blank lines
            // between sections are written either way.
            if (groupsInfo1 != null)
            {
                writer.WriteLine(groupsInfo1.name);
                // Only the given node and core are dumped. Each line holds the name, the address
                // when writeAddress is set, and the data, each followed by two tabs.
                for (int i = 0; i < groupsInfo1.view[node][core].Length; i++)
                {
                    // Blank separators and cells without a target value are skipped, so the dump
                    // lists only real registers.
                    if (groupsInfo1.view[node][core][i] != null && groupsInfo1.view[node][core][i].TargetData != null)
                    {
                        writer.Write(groupsInfo1.view[node][core][i].Name + "\t\t");
                        if (writeAddress)
                            writer.Write(groupsInfo1.view[node][core][i].Address + "\t\t");
                        writer.Write(groupsInfo1.view[node][core][i].Data + "\t\t");
                        writer.WriteLine();
                    }
                }
            }
            writer.WriteLine("");
            writer.WriteLine("");
            if (groupsInfo2 != null)
            {
                writer.WriteLine(groupsInfo2.name);
                // A table group is written row array by row array as a flat list, with no row or
                // column headers.
                for (int i = 0; i < groupsInfo2.view[node][core].Length; i++)
                {
                    if (groupsInfo2.view[node][core][i] != null && groupsInfo2.view[node][core][i].TargetData != null)
                    {
                        writer.Write(groupsInfo2.view[node][core][i].Name + "\t\t");
                        if (writeAddress)
                            writer.Write(groupsInfo2.view[node][core][i].Address + "\t\t");
                        writer.Write(groupsInfo2.view[node][core][i].Data + "\t\t");
                        writer.WriteLine();
                    }
                }
            }
            writer.WriteLine("");
            writer.WriteLine("");
            if (groupsInfo3 != null)
            {
                writer.WriteLine(groupsInfo3.name);
                for (int i = 0; i < groupsInfo3.view[node][core].Length; i++)
                {
                    if (groupsInfo3.view[node][core][i] != null && groupsInfo3.view[node][core][i].TargetData != null)
                    {
                        writer.Write(groupsInfo3.view[node][core][i].Name + "\t\t");
                        // The third group prints its address as at least eight lowercase hex
                        // digits; for example, 0x1B becomes 0000001b.
                        if (writeAddress)
                            writer.Write(String.Format("{0:x8}", groupsInfo3.view[node][core][i].Address) + "\t\t");
                        writer.Write(groupsInfo3.view[node][core][i].Data + "\t\t");
                        writer.WriteLine();
                    }
                }
            }
            writer.WriteLine("");
            // Flush moves the writer's buffered text into the file stream before the stream is
            // closed.
            writer.Flush();
            file.Close();
        }

        /// <summary>
        /// Same layout as SaveTextFile, but for every node and core, grouped by register group
        /// first and then by node and core.
        /// </summary>
        public void SaveAllNodeCoreTextFile(bool overwrite, string fileName, bool writeAddress)
        {
            // Opens the file as SaveTextFile does: Create when overwrite is true, Append
            // otherwise.
            FileMode createFlag = FileMode.Create;
            if (!overwrite)
                createFlag = FileMode.Append;
            FileStream file = new FileStream(fileName, createFlag, FileAccess.Write);
            StreamWriter writer = new StreamWriter(file);
            writer.BaseStream.Seek(0, SeekOrigin.End);
            if (groupsInfo1 != null)
            {
                writer.WriteLine(groupsInfo1.name);
                // Loop bounds come from each group's own grid, not from the platform, so a
                // restored session dumps its saved layout.
                for (int n = 0; n < groupsInfo1.view.Length; n++)
                    for (int c = 0; c < groupsInfo1.view[n].Length; c++)
                    {
                        // A Node/Core header is written for every core within each group, so the
                        // headers repeat once per group section.
                        writer.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine);
                        for (int r = 0; r < groupsInfo1.view[n][c].Length; r++)
                        {
                            if (groupsInfo1.view[n][c][r] != null && groupsInfo1.view[n][c][r].TargetData != null)
                            {
                                writer.Write(groupsInfo1.view[n][c][r].Name + "\t\t");
                                if (writeAddress)
                                    writer.Write(groupsInfo1.view[n][c][r].Address + "\t\t");
                                writer.Write(groupsInfo1.view[n][c][r].Data + "\t\t");
                                writer.WriteLine();
                            }
                        }
                    }
            }
            writer.WriteLine("");
            writer.WriteLine("");
            if (groupsInfo2 != null)
            {
                writer.WriteLine(groupsInfo2.name);
                for (int n = 0; n < groupsInfo2.view.Length; n++)
                    for (int c = 0; c < groupsInfo2.view[n].Length; c++)
                    {
                        writer.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine);
                        for (int r = 0; r < groupsInfo2.view[n][c].Length; r++)
                        {
                            if (groupsInfo2.view[n][c][r] != null && groupsInfo2.view[n][c][r].TargetData != null)
                            {
                                writer.Write(groupsInfo2.view[n][c][r].Name + "\t\t");
                                if (writeAddress)
                                    writer.Write(groupsInfo2.view[n][c][r].Address + "\t\t");
                                writer.Write(groupsInfo2.view[n][c][r].Data + "\t\t");
                                writer.WriteLine();
                            }
                        }
                    }
            }
            writer.WriteLine("");
            writer.WriteLine("");
            if (groupsInfo3 != null)
            {
                writer.WriteLine(groupsInfo3.name);
                for (int n = 0; n < groupsInfo3.view.Length; n++)
                    for (int c = 0; c < groupsInfo3.view[n].Length; c++)
                    {
                        writer.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine); 
                        for (int r = 0; r < groupsInfo3.view[n][c].Length; r++)
                        {
                            if (groupsInfo3.view[n][c][r] != null && groupsInfo3.view[n][c][r].TargetData != null)
                            {
                                writer.Write(groupsInfo3.view[n][c][r].Name + "\t\t");
                                if (writeAddress)
                                    writer.Write(String.Format("{0:x8}", groupsInfo3.view[n][c][r].Address) + "\t\t");
                                writer.Write(groupsInfo3.view[n][c][r].Data + "\t\t");
                                writer.WriteLine();
                            }
                        }
                    }
            }
            writer.WriteLine("");
            writer.Flush();
            file.Close();
        }

        #endregion base methods

        #region event methods

        /// <summary>
        /// Counts cells edited but not yet written (STATUS_NEW) in this node and core across all
        /// views. A result of 0 means nothing is pending.
        /// </summary>
        public virtual int RegisterDirty(int n, int c)
        {
            // Counts across all grids. For example, two edited cells in the first grid and one in
            // the second give 3.
            int count = 0;
            for (int v = 0; v < aRegisters.Count; v++)
            {
                // Each aRegisters entry is cast to a grid, so every entry must be a grid or null.
                HDTGridTextBoxObject[][][] hp = (HDTGridTextBoxObject[][][])aRegisters[v];
                // Null grids are skipped. An n or c outside a non-null grid throws
                // IndexOutOfRangeException.
                if (hp != null)
                    for (int r = 0; r < hp[n][c].Length; r++)
                        if (hp[n][c][r] != null && hp[n][c][r].DataState == VALUE_STATUS.DIRTY)
                            count++;
            }
            return count;
        }

        /// <summary>
        /// Only the MSR feature grows its views. Every node and core gets a copy of the row array
        /// with one extra slot at the end, holding a new cell for the given register.
        /// </summary>
        public void AddRegisterToList(Register register)
        {
            // For any other feature the call does nothing.
            if(featureName == FeatureNames.MSRRegistersForm)
            {
                for (int i = 0; i < aRegisters.Count; i++)
                {
                    HDTGridTextBoxObject[][][] hp = (HDTGridTextBoxObject[][][])aRegisters[i];
                    if (hp != null)
                    {
                        // A new jagged array with the same node and core shape is built, and each
                        // row array is one slot longer.
                        HDTGridTextBoxObject[][][] tt = new HDTGridTextBoxObject[hp.Length][][];
                        for (int j = 0; j < tt.Length; j++)
                        {
                            tt[j] = new HDTGridTextBoxObject[hp[j].Length][];
                            for (int k = 0; k < tt[j].Length; k++)
                            {
                                tt[j][k] = new HDTGridTextBoxObject[hp[j][k].Length + 1];
                                // Existing cells are copied by reference, so their bindings and
                                // write subscriptions carry over unchanged.
                                for (int l = 0; l < tt[j][k].Length - 1; l++)
                                    tt[j][k][l] = hp[j][k][l];
                            }
                        }
                        for (int j = 0; j < tt.Length; j++)
                        {
                            for (int k = 0; k < tt[j].Length; k++)
                            {
                                // The same register object backs the new last row in every node
                                // and core. The new cell is not subscribed to write events.
                                tt[j][k][tt[j][k].Length - 1] = new HDTGridTextBoxObject((ITargetValue)register);
                            }
                        }
                        // The enlarged array replaces the old one in aRegisters, and the matching
                        // field and group are updated so that all three refer to the same view.
                        aRegisters[i] = tt;
                        if(i == 0)
                        {
                            registers1 = tt;
                            groupsInfo1.view = registers1;
                        }
                        else if(i == 1)
                        {
                            registers2 = tt;
                            groupsInfo2.view = registers2;
                        }
                        else if(i == 3)
                        {
                            registers3 = tt;
                            groupsInfo3.view = registers3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A register can appear in several cells: in more than one group, or in every core of a
        /// node when it is node-wide. Every cell bound to the sender reloads so that all of them
        /// show the written value.
        /// </summary>
        public virtual void RegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            // Returns without reloading while a saved session is shown.
            if (readerMode)
                return;
            // The loops take their bounds from the current platform's node and core counts, not
            // from the grids, so the grids must match the platform layout.
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // Every cell of every core is scanned on each write, so the cost grows with
                    // nodes × cores × rows.
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        // A cell matches when its TargetData is the very object that raised the
                        // event. Null rows and cells without a target are passed over.
                        if (registers1[n][c][r] != null &&
                            (registers1[n][c][r]).TargetData != null && sender == (registers1[n][c][r]).TargetData)
                        {
                            (registers1[n][c][r]).ReloadData();
                        }
                    }
                    if (registers2 != null)
                    {
                        for (int r = 0; r < registers2[n][c].Length; r++)
                        {
                            if (registers2[n][c][r] != null &&
                                (registers2[n][c][r]).TargetData != null && sender == (registers2[n][c][r]).TargetData)
                            {
                                (registers2[n][c][r]).ReloadData();
                            }
                        }
                        // registers3 is checked only when registers2 exists, since a third group
                        // is never built without a second one.
                        if (registers3 != null)
                        {
                            for (int r = 0; r < registers3[n][c].Length; r++)
                            {
                                if (registers3[n][c][r] != null &&
                                    (registers3[n][c][r]).TargetData != null && sender == (registers3[n][c][r]).TargetData)
                                {
                                    (registers3[n][c][r]).ReloadData();
                                }
                            }

                        }
                    }
                }
            }
        }

        #endregion event methods

        #region Properties

        public int[] CoresPerNode
        {
            get
            {
                return m_CoresPerNode;
            }
        }

        public int[] RevKeys
        {
            get
            {
                return m_RevKeys;
            }
        }

        public bool ReaderMode
        {
            get
            {
                return readerMode;
            }
        }

        #region IHDTController Members

        /// <summary>
        /// The getter packs the live views and groups for saving. The setter restores a saved
        /// session.
        /// </summary>
        public virtual ControllerData ControllerData
        {
            get
            {
                // A new snapshot is made on each get. It holds the live aRegisters list and group
                // objects themselves, not copies, so later edits show through until it is
                // serialized.
                return new RegisterControllerData(aRegisters, a, groupsInfo1, groupsInfo2, groupsInfo3);
            }
            set
            {
                // A value that is not a RegisterControllerData is ignored, and the controller
                // keeps its current state.
                if (value != null && value is RegisterControllerData)
                {
                    RegisterControllerData rcd = value as RegisterControllerData;
                    // The current state is captured before anything is replaced, so it can be
                    // compared with the saved data.
                    ControllerData original = ControllerData;
                    // The extra list is taken from the saved data in both branches below.
                    a = rcd.m_a;
                    // If the saved layout matches the live one, only the values are copied in and
                    // the target stays usable. Otherwise the live handlers are removed and the
                    // saved views are shown read-only in reader mode.
                    if (!ReaderMode && rcd.Equals(original))
                    {
                        readerMode = false;
                        // Only Data values are copied, into live cells that keep their write
                        // subscriptions.
                        RestoreValue(rcd.m_aRegisters);
                    }
                    else
                    {
                        // Unhooks the write handler from the grids about to be replaced. This must
                        // happen before registers1 to registers3 are reassigned; otherwise the old
                        // cells would stay subscribed.
                        Dispose();
                        m_CoresPerNode = rcd.m_coresPerNode;
                        m_RevKeys = rcd.m_revKeys;
                        readerMode = true;
                        aRegisters = rcd.m_aRegisters;
                        // Indexes 0, 1 and 2 match the add order in Init.
                        this.registers1 = rcd.m_aRegisters[0] as HDTGridTextBoxObject[][][];
                        this.registers2 = rcd.m_aRegisters[1] as HDTGridTextBoxObject[][][];
                        this.registers3 = rcd.m_aRegisters[2] as HDTGridTextBoxObject[][][];
                        this.groupsInfo1 = rcd.groupsInfo1;
                        this.groupsInfo2 = rcd.groupsInfo2;
                        this.groupsInfo3 = rcd.groupsInfo3;
                    }
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Serializable snapshot of a controller: the views, the extra list and the three group
        /// descriptions. GetObjectData and the deserializing constructor must use the same keys.
        /// </summary>
        [Serializable ]
        public class RegisterControllerData : ControllerData, ISerializable
        {
            public ArrayList m_aRegisters = null;
            public ArrayList m_a = null;
            public RegisterGroupsInfo groupsInfo1 = null;
            public RegisterGroupsInfo groupsInfo2 = null;
            public RegisterGroupsInfo groupsInfo3 = null;

            /// <summary>
            /// Keeps the references it is given; nothing is copied.
            /// </summary>
            public RegisterControllerData(ArrayList aRegister, ArrayList a, RegisterGroupsInfo groupsInfo1, 
                RegisterGroupsInfo groupsInfo2, RegisterGroupsInfo groupsInfo3)
            {
                m_aRegisters = aRegister;
                m_a = a;
                this.groupsInfo1 = groupsInfo1;
                this.groupsInfo2 = groupsInfo2;
                this.groupsInfo3 = groupsInfo3;
            }

            /// <summary>
            /// Reads back the five values under the keys GetObjectData writes. A missing key makes
            /// GetValue throw SerializationException.
            /// </summary>
            public RegisterControllerData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                m_aRegisters = info.GetValue("aRegisters", typeof(ArrayList)) as ArrayList;
                m_a = info.GetValue("a", typeof(ArrayList)) as ArrayList;
                groupsInfo1= info.GetValue("groupsInfo1", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
                groupsInfo2 = info.GetValue("groupsInfo2", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
                groupsInfo3 = info.GetValue("groupsInfo3", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // The base data is written first, just as the deserializing constructor calls the
                // base before reading these keys.
                base.GetObjectData(info, context);
                info.AddValue("aRegisters", m_aRegisters);
                info.AddValue("a", m_a);
                info.AddValue("groupsInfo1", groupsInfo1);
                info.AddValue("groupsInfo2", groupsInfo2);
                info.AddValue("groupsInfo3", groupsInfo3);
            }

            /// <summary>
            /// Compares slot by slot by register name, and only when the base data also matches.
            /// The result is false if there are no non-null slots to compare.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                // sameObject becomes true on the first matching name and stays true. Any mismatch
                // returns false at once.
                bool sameObject = false;
                if (data is RegisterControllerData && base.Equals(data))
                {
                    RegisterControllerData registerControllerData = data as RegisterControllerData;
                    // data supplies the layout to check and this object supplies saved. In the
                    // ControllerData setter, this object is the saved snapshot and data is the
                    // live state.
                    ArrayList aRegister = registerControllerData.m_aRegisters;
                    for (int i = 0; i < aRegister.Count; i++)
                    {
                        HDTGridTextBoxObject[][][] rr = (HDTGridTextBoxObject[][][])aRegister[i];
                        if (rr != null)
                        {
                            for (int j = 0; j < rr.Length; j++)
                            {
                                for (int k = 0; k < rr[j].Length; k++)
                                {
                                    for (int l = 0; l < rr[j][k].Length; l++)
                                    {
                                        // saved is null when this snapshot has fewer grids than
                                        // data, and the test below then returns false at the first
                                        // non-null cell.
                                        HDTGridTextBoxObject[][][] saved = i < m_aRegisters.Count ? m_aRegisters[i] as HDTGridTextBoxObject[][][] : null;
                                        if (rr[j][k][l] != null &&
                                            (saved == null || saved.Length != rr.Length || saved[j].Length != rr[j].Length ||
                                             saved[j][k].Length != rr[j][k].Length || saved[j][k][l] == null))
                                            return false;
                                        // Blank rows of data are not checked, so a saved cell
                                        // where the live row is blank does not fail the match.
                                        if (rr[j][k][l] != null)
                                        {
                                            if (saved[j][k][l].Name == rr[j][k][l].Name)
                                                sameObject = true;
                                            else
                                                return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return sameObject;
            }

            
        }

        #region IDisposable Members

        //Unhook events

        public void Dispose()
        {
            // Removes the write handlers added by the builders. A new delegate for the same method
            // and target matches the one that was added, so -= removes it.
            if (registers1 != null)
                for (int n = 0; n < registers1.Length; n++)
                {
                    // Walks the grid in its own dimensions, so it also works on a restored layout
                    // that differs from the platform.
                    for (int c = 0; c < registers1[n].Length; c++)
                    {
                        // Each -= removes one matching delegate. A register subscribed once per
                        // core is unhooked once per core as well.
                        for (int r = 0; r < registers1[n][c].Length; r++)
                        {
                            // Only cells whose TargetData is a Register are unhooked, which are
                            // the cells the builders subscribed.
                            if (registers1[n][c][r] != null && 
                                registers1[n][c][r].TargetData != null &&
                                registers1[n][c][r].TargetData is Register)
                                (registers1[n][c][r].TargetData as Register).OnRegisterWrite -=
                                    new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                            
                        }
                    }
                }
            // registers2 and registers3 are unhooked only when they exist. Single-group features
            // leave them null.
            if (registers2 != null)
                for (int n = 0; n < registers2.Length; n++)
                {
                    for (int c = 0; c < registers2[n].Length; c++)
                    {
                        for (int r = 0; r < registers2[n][c].Length; r++)
                        {
                            if (registers2[n][c][r] != null &&
                                registers2[n][c][r].TargetData != null &&
                                registers2[n][c][r].TargetData is Register)
                                (registers2[n][c][r].TargetData as Register).OnRegisterWrite -=
                                    new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);

                        }
                    }
                }
            if (registers3 != null)
                for (int n = 0; n < registers3.Length; n++)
                {
                    for (int c = 0; c < registers3[n].Length; c++)
                    {
                        for (int r = 0; r < registers3[n][c].Length; r++)
                        {
                            if (registers3[n][c][r] != null &&
                                registers3[n][c][r].TargetData != null &&
                                registers3[n][c][r].TargetData is Register)
                                (registers3[n][c][r].TargetData as Register).OnRegisterWrite -=
                                    new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);

                        }
                    }
                }
        }

        #endregion
    }
}
