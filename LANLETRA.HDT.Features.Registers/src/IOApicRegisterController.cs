/*
 * Builds and drives a register editor for an I/O APIC, split into a three-register header list and
 * a redirection table. Init calls BuildIOAPICRegisters once, which wraps the APIC_IO registers in
 * grid objects and registers both grids in aRegisters, header first. Read loads the header,
 * derives the row count m_rows from it, then reads only that many redirection registers, so m_rows
 * must be set before any table read, write, save or restore. GetRegisterArray pulls the register
 * entries out of the table's ten-slot blocks for each hardware call. The ControllerData property
 * snapshots or restores the base address, row count, node, core and grid values, and reader mode
 * makes the hardware calls return early.
 */
using System;
using System.Collections;
using System.IO;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.Registers
{
    public class IOApicRegisterController : RegisterController
    {
        /// <summary>
        /// Base address handed to every IOAPICRegister as IORegSel when the grids are built;
        /// SetBaseAddress replaces it, and BaseAddress reports it in saved text files.
        /// </summary>
        private ulong m_ioRegSel = 0xfec00000;
        /// <summary>
        /// One-time guard for Init, so a second call does not rebuild the grids or add them to
        /// aRegisters again.
        /// </summary>
        private bool m_check;
        /// <summary>
        /// Redirection row count used to bound table reads, writes, saves and restores; it stays
        /// 256 until Read derives it from the header.
        /// </summary>
        private int m_rows = 256;
        private int m_node = 0;
        private int m_core = 0;
        public int TotalRows { get { return m_rows; } }
        public ulong BaseAddress { get { return m_ioRegSel; } }
        public int Node { get { return m_node; } }
        public int Core { get { return m_core; } }
        public IOApicRegisterController() : base() { m_check = false; }

        /// <summary>
        /// Only the IOAPICRegistersForm feature builds anything, and the header grid is added
        /// before the table grid because RestoreValue treats aRegisters index 0 as the header and
        /// index 1 as the table.
        /// </summary>
        public override void Init(string featureName)
        {
            if (this.m_check)
            {
                return;
            }
            else
                m_check = true;
            if (featureName == Functions.FeatureNames.IOAPICRegistersForm)
            {
                filter = "IO Apic Register File (*.ioapicr)|*.ioapicr";
                this.BuildIOAPICRegisters();
                aRegisters.Add(registers1);
                aRegisters.Add(registers2);
            }
        }

        /// <summary>
        /// The first three APIC_IO registers form the header list and every later register gets a
        /// ten-slot block in the table, so at least three registers are needed for the table size
        /// to be valid.
        /// </summary>
        public void BuildIOAPICRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();
            groupsInfo2 = new RegisterGroupsInfo();

            registers1 = new HDTGridTextBoxObject[1][][];
            registers2 = new HDTGridTextBoxObject[1][][];
            ArrayList alregs = pCurPlatform.RegisterArray.RegistersByClass(REG_CLASS.APIC_IO);

            registers1[0] = new HDTGridTextBoxObject[1][];
            registers2[0] = new HDTGridTextBoxObject[1][];
            registers1[0][0] = new HDTGridTextBoxObject[3];
            // Ten slots per redirection register: one for the register itself and up to nine for
            // its fields. With 27 registers this gives (27 - 3) * 10 = 240 slots.
            registers2[0][0] = new HDTGridTextBoxObject[(alregs.Count - 3) * 10];
            IOAPICRegister pReg;
            int r = 0;
            for (int i = 0; i < alregs.Count; i++)
            {
                if (i < 3)
                {
                    pReg = alregs[i] as IOAPICRegister;
                    pReg.IORegSel = this.m_ioRegSel;
                    if (pReg != null)
                    {
                        registers1[0][0][i] = new HDTGridTextBoxObject(pReg);
                        pReg.OnRegisterWrite += RegisterController_OnRegisterWrite;
                    }
                }
                else
                {
                    pReg = alregs[i] as IOAPICRegister;
                    pReg.IORegSel = this.m_ioRegSel;
                    if (pReg != null)
                    {
                        HDTGridTextBoxObject root = new HDTGridTextBoxObject(pReg);
                        // Block start for this register, e.g. i = 5 gives r = 20, so the register
                        // sits at slot 20 and its fields at 21, 22 and onward.
                        r = (i - 3) * 10;
                        registers2[0][0][r] = root;
                        for (int j = 0; j < pReg.DisplayableFields.Count; j++)
                        {
                            HDTGridTextBoxObject fieldObject = new HDTGridTextBoxObject(pReg.DisplayableFields[j] as RegisterField);
                            // Each field object and its register object are added as sub-fields of
                            // each other, linking the two both ways.
                            fieldObject.AddSubField(root);
                            root.AddSubField(fieldObject);
                            registers2[0][0][r + j + 1] = fieldObject;
                        }
                    }
                }
            }

            groupsInfo1.name = "Header";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            groupsInfo2.name = "Redirection Table";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // The table has no row headers, and its twelve column headers run from the register
            // name, address and value to one column for each displayed field.
            groupsInfo2.rowHeaders = new string[0];
            groupsInfo2.colHeaders = new string[12];
            groupsInfo2.colHeaders[0] = "Name";
            groupsInfo2.colHeaders[1] = "Address";
            groupsInfo2.colHeaders[2] = "Value";
            groupsInfo2.colHeaders[3] = "Int Vec";
            groupsInfo2.colHeaders[4] = "Del Mode";
            groupsInfo2.colHeaders[5] = "Dest Mode";
            groupsInfo2.colHeaders[6] = "Del Status";
            groupsInfo2.colHeaders[7] = "Int Pin Pol";
            groupsInfo2.colHeaders[8] = "Rem Irr";
            groupsInfo2.colHeaders[9] = "Trig Mode";
            groupsInfo2.colHeaders[10] = "Int Mask";
            groupsInfo2.colHeaders[11] = "Dest Field";

            // Weights rank the groups, header 1 and redirection table 2.
            groupsInfo1.Weight = 1;
            groupsInfo2.Weight = 2;
        }

        /// <summary>
        /// Does nothing in reader mode. Otherwise it clears the register with ID "2000000001C" if
        /// needed, applies the core's CPU mask, reads the header, and only then reads the table,
        /// because the table's row count comes from the header just read.
        /// </summary>
        public override void Read(int n, int c)
        {
            if (readerMode)
            {
                return;
            }
            WritePTRegister(n, c);
            SetMask(n, c);

            ArrayList tempRegisters = new ArrayList();
            tempRegisters.Add(this.registers1);
            HDTGridObject.Read(tempRegisters, 0, 0);
            // The second header entry's Data is parsed as hex, and bits 16–23 plus one give the
            // row count; for Data "00170020", (0x170020 >> 16) & 0xFF = 0x17 = 23, so m_rows
            // becomes 24.
            ulong ulVersiong = Convert.ToUInt64(registers1[0][0][1].Data, 16);
            m_rows = ((int)(ulVersiong >> 16) & 0xFF) + 1;
            tempRegisters.Clear();
            tempRegisters.Add(this.GetRegisterArray(0,0));
            HDTGridObject.Read(tempRegisters, 0, 0);
            this.m_node = n;
            this.m_core = c;
        }
        /// <summary>
        /// Builds a one-node, one-core array holding only the register entry of each of the first
        /// m_rows ten-slot blocks, slots 0, 10, 20 and so on. The field entries are left out, and
        /// the caller always passes 0, 0 since the array has one slot per dimension.
        /// </summary>
        private HDTGridTextBoxObject[][][] GetRegisterArray(int n, int c)
        {
            HDTGridTextBoxObject[][][] tempRegisters = null;
            tempRegisters = new HDTGridTextBoxObject[1][][];
            tempRegisters[n] = new HDTGridTextBoxObject[1][];
            tempRegisters[n][c] = new HDTGridTextBoxObject[m_rows];
            for (int i = 0; i < m_rows; i++)
            {
                tempRegisters[n][c][i] = registers2[0][0][i * 10];
            }
            return tempRegisters;
        }
        /// <summary>
        /// Writes only changed values of the header and the first m_rows redirection registers. It
        /// clears the register with ID "2000000001C" first and does nothing in reader mode.
        /// </summary>
        public override void Write(int node, int core)
        {
            if (readerMode)
            {
                return;
            }
            WritePTRegister(node, core);
            ArrayList tempRegisters = new ArrayList();
            tempRegisters.Add(registers1);
            tempRegisters.Add(GetRegisterArray(0,0));
            HDTGridObject.WriteChanges(tempRegisters, 0, 0);
        }

        /// <summary>
        /// Same as Write, but writes every header and redirection register whether changed or not.
        /// </summary>
        public override void WriteAll(int node, int core)
        {
            if (readerMode)
            {
                return;
            }
            WritePTRegister(node, core);
            ArrayList tempRegisters = new ArrayList();
            tempRegisters.Add(registers1);
            tempRegisters.Add(GetRegisterArray(0, 0));
            HDTGridObject.WriteAll(tempRegisters, 0, 0);
        }

        /// <summary>
        /// Reads the register with ID "2000000001C" on the given node and core, and writes it back
        /// as zero only when it is not already zero.
        /// </summary>
        private void WritePTRegister(int node, int core)
        {
            Register p = RegisterController.pCurPlatform[node, core].RegisterArray.RegByID("2000000001C");
            p.ReadTarget();
            if (p.Value != 0)
            {
                p.Value = 0;
                p.WriteTarget();
            }
        }

        /// <summary>
        /// Stores the new base address and pushes it into every grid entry whose target is an
        /// IOAPICRegister; field entries with other targets are skipped.
        /// </summary>
        public void SetBaseAddress(ulong baseAddress, int node, int core)
        {
            m_ioRegSel = baseAddress;
            foreach (HDTGridTextBoxObject r in this.registers1[0][0])
            {
                if (r.TargetData is IOAPICRegister)
                {
                    IOAPICRegister ioApicReg = r.TargetData as IOAPICRegister;
                    ioApicReg.IORegSel = baseAddress;
                }
            }
            foreach (HDTGridTextBoxObject r in this.registers2[0][0])
            {
                if (r.TargetData is IOAPICRegister)
                {
                    IOAPICRegister ioApicReg = r.TargetData as IOAPICRegister;
                    ioApicReg.IORegSel = baseAddress;
                }
            }
        }
        /// <summary>
        /// Passes the selected core's CoreMask to each IOAPICRegister in both grids; Read calls it
        /// before reading so access goes through that core.
        /// </summary>
        public void SetMask(int node, int core)
        {
            Functions.PCB.Core cr = pCurPlatform[node, core];
            ulong cpuMask = cr.CoreMask;
            foreach (HDTGridTextBoxObject r in this.registers1[0][0])
            {
                if (r.TargetData is IOAPICRegister)
                {
                    IOAPICRegister ioApicReg = r.TargetData as IOAPICRegister;
                    ioApicReg.ChangeCpuMask(cpuMask);
                }
            }
            foreach (HDTGridTextBoxObject r in this.registers2[0][0])
            {
                if (r.TargetData is IOAPICRegister)
                {
                    IOAPICRegister ioApicReg = r.TargetData as IOAPICRegister;
                    ioApicReg.ChangeCpuMask(cpuMask);
                }
            }
        }
        /// <summary>
        /// After a register write, reloads only the header entries whose target is the register
        /// that was written; table entries are not refreshed here.
        /// </summary>
        public override void RegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (readerMode)
            {
                return;
            }
            for (int i = 0; i < this.registers1[0][0].Length; i++)
            {
                if (registers1[0][0][i] != null && registers1[0][0][i].TargetData != null && sender == registers1[0][0][i].TargetData)
                    registers1[0][0][i].ReloadData();
            }
        }
        /// <summary>
        /// The grids hold a single node and core slot, so dirtiness is always checked at 0, 0
        /// whatever is passed in.
        /// </summary>
        public override int RegisterDirty(int n, int c)
        {
            return base.RegisterDirty(0, 0);
        }
        public override void SaveTextFile(bool overwrite, string fileName, int node, int core, bool writeAddress)
        {
            // With overwrite set, Create truncates the file; otherwise Append keeps old content,
            // and the seek to end makes writing start after it.
            FileMode mode = FileMode.Create;
            if (!overwrite)
                mode = FileMode.Append;
            FileStream fs = new FileStream(fileName, mode, FileAccess.Write);
            StreamWriter m_StreamWriter = new StreamWriter(fs);
            m_StreamWriter.BaseStream.Seek(0, SeekOrigin.End);
            m_StreamWriter.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);
            m_StreamWriter.WriteLine("Base Address is : " + BaseAddress.ToString("X"));
            if (groupsInfo1 != null)
            {
                m_StreamWriter.WriteLine(groupsInfo1.name);
                for (int j = 0; j < groupsInfo1.view[0][0].Length; j++)
                {
                    if (groupsInfo1.view[0][0][j] != null && groupsInfo1.view[0][0][j].TargetData != null)
                    {
                        m_StreamWriter.Write(groupsInfo1.view[0][0][j].Name + "\t\t");
                        if (writeAddress)
                        {
                            m_StreamWriter.Write(groupsInfo1.view[0][0][j].Address + "\t\t");
                        }
                        m_StreamWriter.Write(groupsInfo1.view[0][0][j].Data + "\t\t");
                        m_StreamWriter.WriteLine();
                    }
                }
            }
            m_StreamWriter.WriteLine("");
            m_StreamWriter.WriteLine("");
            if (groupsInfo2 != null)
            {
                m_StreamWriter.WriteLine(groupsInfo2.name);
                // Walks m_rows * 10 slots, so each redirection register is written followed by its
                // field entries, e.g. 24 rows cover slots 0 to 239; empty slots and entries
                // without a target are skipped.
                for (int j = 0; j < m_rows * 10; j++)
                {
                    if (groupsInfo2.view[0][0][j] != null && groupsInfo2.view[0][0][j].TargetData != null)
                    {
                        m_StreamWriter.Write(groupsInfo2.view[0][0][j].Name + "\t\t");
                        if (writeAddress)
                        {
                            m_StreamWriter.Write(groupsInfo2.view[0][0][j].Address + "\t\t");
                        }
                        m_StreamWriter.Write(groupsInfo2.view[0][0][j].Data + "\t\t");
                        m_StreamWriter.WriteLine();
                    }
                }
            }
            m_StreamWriter.Flush();
            fs.Close();
        }

        /// <summary>
        /// The three Perl code methods use the same header and register-only table pair as Write,
        /// always at grid indices 0, 0.
        /// </summary>
        public override void PerlCodeRefresh(int n, int c, StreamWriter sw)
        {
            HDTGridObject.PerlCodeRead(GetTempRegisters(), n, c, 0, 0, sw, true);
        }
        public override void PerlCodeWriteChanged(int n, int c, StreamWriter sw)
        {
            HDTGridObject.PerlCodeWriteChanges(GetTempRegisters(), n, c, 0, 0, sw, true);
        }
        public override void PerlCodeWriteAnyway(int n, int c, StreamWriter sw, bool setNodeCore)
        {
            HDTGridObject.PerlCodeWriteAll(GetTempRegisters(), n, c, 0, 0, sw, setNodeCore, true);
        }
        private ArrayList GetTempRegisters()
        {
            ArrayList tempRegisters = new ArrayList();
            tempRegisters.Add(this.registers1);
            tempRegisters.Add(this.GetRegisterArray(0, 0));
            return tempRegisters;
        }
        /// <summary>
        /// Controller snapshot that adds the base address, row count, node and core to the base
        /// data. They are stored under their field names on serialization, and Equals ignores them,
        /// leaving the comparison to the base.
        /// </summary>
        [System.Serializable]
        public class IOApicRegisterControllerData : RegisterControllerData
        {
            public ulong m_baseAddress;
            public int m_rows;
            public int m_node;
            public int m_core;
            public IOApicRegisterControllerData(ArrayList aRegister, ArrayList a, RegisterGroupsInfo groupsInfo1, RegisterGroupsInfo groupsInfo2, RegisterGroupsInfo groupsInfo3, ulong baseAddress, int rows, int node, int core)
                : base(aRegister, a, groupsInfo1, groupsInfo2, groupsInfo3)
            {
                m_baseAddress = baseAddress;
                m_rows = rows;
                m_node = node;
                m_core = core;
            }
            //Serialization
            public IOApicRegisterControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                m_baseAddress = (ulong)info.GetValue("m_baseAddress", typeof(ulong));
                m_rows = (int)info.GetValue("m_rows", typeof(int));
                m_node = (int)info.GetValue("m_node", typeof(int));
                m_core = (int)info.GetValue("m_core", typeof(int));
            }
            //ISerializable
            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("m_baseAddress", this.m_baseAddress);
                info.AddValue("m_rows", this.m_rows);
                info.AddValue("m_node", this.m_node);
                info.AddValue("m_core", this.m_core);
            }

            public override bool Equals(ControllerData data)
            {
                return base.Equals(data);
            }
        }
        /// <summary>
        /// Getting builds a new snapshot each time. Setting compares the given data with a fresh
        /// snapshot: if the controller is not in reader mode and they match, it stays live.
        /// Otherwise it takes the snapshot's cores-per-node and keys and enters reader mode, which
        /// stops hardware access. In both cases the stored state and grid values are copied in.
        /// </summary>
        public override ControllerData ControllerData
        {
            get
            {
                return new IOApicRegisterControllerData(aRegisters, a, groupsInfo1, groupsInfo2, groupsInfo3, m_ioRegSel, m_rows, m_node, m_core);
            }
            set
            {
                if (value != null && value is IOApicRegisterControllerData)
                {
                    IOApicRegisterControllerData data = value as IOApicRegisterControllerData;
                    ControllerData current = this.ControllerData;

                    if (!ReaderMode && data.Equals(current))
                    {
                        readerMode = false;
                    }
                    else
                    {
                        m_CoresPerNode = data.m_coresPerNode;
                        m_RevKeys = data.m_revKeys;
                        readerMode = true;
                    }
                    a = data.m_a;
                    m_ioRegSel = data.m_baseAddress;
                    m_rows = data.m_rows;
                    m_node = data.m_node;
                    m_core = data.m_core;

                    RestoreValue(data.m_aRegisters);
                }
            }
        }

        /// <summary>
        /// Copies Data by matching position from the saved arrays into the live grids in
        /// aRegisters. Index 0 is the header, where every slot is copied, and index 1 is the table,
        /// limited to the first m_rows * 10 slots. Any later index is ignored, and null saved slots
        /// are skipped.
        /// </summary>
        public override void RestoreValue(ArrayList tempRegisters)
        {
            for (int outer = 0; outer < tempRegisters.Count; outer++)
            {
                HDTGridTextBoxObject[][][] regArray = (HDTGridTextBoxObject[][][])tempRegisters[outer];
                if (regArray != null)
                {
                    for (int i = 0; i < regArray.Length; i++)
                    {
                        for (int j = 0; j < regArray[i].Length; j++)
                        {
                            if (outer == 0)
                            {
                                for (int k = 0; k < regArray[i][j].Length; k++)
                                {
                                    if (regArray[i][j][k] != null && ((HDTGridTextBoxObject[][][])tempRegisters[outer])[i][j][k] != null)
                                    {
                                        ((HDTGridTextBoxObject[][][])aRegisters[outer])[i][j][k].Data = regArray[i][j][k].Data;
                                    }
                                }
                            }
                            else if (outer == 1)
                            {
                                // The current m_rows bounds the copy, so the ControllerData setter
                                // sets m_rows before calling this.
                                for (int k = 0; k < m_rows * 10; k++)
                                {

                                    if (regArray[i][j][k] != null && ((HDTGridTextBoxObject[][][])tempRegisters[outer])[i][j][k] != null)
                                    {
                                        ((HDTGridTextBoxObject[][][])aRegisters[outer])[i][j][k].Data = regArray[i][j][k].Data;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }    
    }
}
