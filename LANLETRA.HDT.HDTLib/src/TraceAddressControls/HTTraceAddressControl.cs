/*
 * Provides a grid-based editor for choosing the start and stop addresses of a trace buffer on one
 * node or on a range of nodes, and turns that choice into memory objects that hold the traced
 * data. Setting a node looks up the base/limit, address-pointer and control registers on a PCI
 * device. Choosing a register-derived address type in the grid then reads the matching register
 * into the address cell. The grid's current cell is shared state: several members move it to the
 * start-type cell before reading combo text or index, so call order decides which cell is
 * inspected. CreateAllMemoryObjects steps through nodes and refreshes the addresses for each one,
 * then leaves the control in all-nodes mode.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
    public class HTTraceAddressControl : TraceAddressControl
    {
        /// <summary>
        /// Choice-list text for the start type that selects a whole-buffer read; StartAddressType
        /// matches it by text, not by combo index.
        /// </summary>
        protected const string TRACE_CACHE_BUFFER = "TCB";

        /// <summary>
        /// The numeric values are compared directly with combo-box indexes in
        /// gridControl1_CurrentCellChanged and UpdateCellProperties, so they must match the
        /// positions of the entries in the choice lists.
        /// </summary>
        public enum TRACE_ADDRESS_TYPE
        {
            USER_DEFINED = 0,
            TRACE_BUFFER_BASE = 1,
            TRACE_BUFFER_OFFSET = 2,
            TRACE_BUFFER_LIMIT = 3,
            TRACE_BUFFER_PLUS = 4,
            TRACE_BUFFER_MINUS = 5,
            TRACE_CACHE_BUFFER = 6,
            INVALID = -1
        }

        /// <summary>
        /// Only read in SetAddressDefaults, to decide whether the start type defaults to
        /// TRACE_CACHE_BUFFER.
        /// </summary>
        private Register	m_regControl = null;
        /// <summary>
        /// True after SetAllNodes; every HTNode assignment clears it. It changes which address
        /// cells UpdateCellProperties enables.
        /// </summary>
        private bool allNodes = false;
        private int node = 0;
        private string m_sFeatureName = "";
        /// <summary>
        /// Always node + FIRST_HT_DEVICE while node is set through HTNode; SetRegisters uses it as
        /// the PCI device number.
        /// </summary>
        private int device = HTTraceUtilities.FIRST_HT_DEVICE;

        public string FeatureName
        {
            set { m_sFeatureName = value; }
        }
            
        public int HTNode
        {
            set
            {
                node = value;
                // Node 0 maps to FIRST_HT_DEVICE, node 1 to the next device number, and so on.
                device = node + HTTraceUtilities.FIRST_HT_DEVICE;
                allNodes = false;
                
                // If no PCI device is found, the register fields keep the previous node's
                // registers.
                SetRegisters();
                // SetAllNodes removes entry 0 from both lists, so this puts USER_DEFINED back at
                // index 0 and keeps the enum-to-index mapping lined up.
                if (!gridControl1[2, 2].ChoiceList.Contains(USER_DEFINED))
                    gridControl1[2, 2].ChoiceList.Insert(0, USER_DEFINED);

                if (!gridControl1[4, 2].ChoiceList.Contains(USER_DEFINED))
                    gridControl1[4, 2].ChoiceList.Insert(0, USER_DEFINED);

                // UpdateCellProperties reads the current cell's combo text, so both calls below
                // inspect the start-type cell.
                gridControl1.CurrentCell.MoveTo(2, 2);

                UpdateCellProperties(2);
                UpdateCellProperties(4);
            }
        }

        /// <summary>
        /// Relies on HTNode having placed USER_DEFINED at index 0 of both choice lists, because it
        /// removes whatever sits at that index. The start address is greyed out because each node's
        /// value comes from its own registers.
        /// </summary>
        public void SetAllNodes()
        {
            allNodes = true;
            gridControl1[2, 2].ChoiceList.RemoveAt(0);
            gridControl1[4, 2].ChoiceList.RemoveAt(0);

            SetCellProps(gridControl1[2, 1], false);

            // A byte count (plus/minus) stays editable across nodes; an absolute stop address does
            // not.
            if (StopAddressType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS &&
                StopAddressType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
            {
                SetCellProps(gridControl1[4, 1], false);
            }
        }

        public int NodeNumber
        {
            // Taken from the feature's property page, not from the node field; it selects the CPU
            // mask and trace reads.
            get { return Functions.HDTProperties.PropertyPage.GetNode(m_sFeatureName, "Open with Node"); }
        }

        public string StartTypeString
        {
            get { return gridControl1[2, 2].Text; }
            set
            {
                gridControl1[2, 2].Text = value;
                gridControl1.CurrentCell.MoveTo(2, 2);
                UpdateCellProperties(2);
            }
        }

        public string StopTypeString
        {
            get { return gridControl1[4, 2].Text; }
            // Unlike StartTypeString, this does not move the current cell, so UpdateCellProperties
            // inspects whichever cell is current.
            set 
            {
                gridControl1[4, 2].Text = value;
                UpdateCellProperties(4);
            }
        }

     

        public HTTraceAddressControl()
            : base()
        {
            // Replaces the inherited plus/minus entries with this control's wording, removing the
            // old text before reassigning the strings so that Remove still finds it.
            gridControl1[4, 2].ChoiceList.Remove(TRACE_BUFFER_PLUS);
            gridControl1[4, 2].ChoiceList.Remove(TRACE_BUFFER_MINUS);
            TRACE_BUFFER_PLUS = "Number of Bytes (+)";
            TRACE_BUFFER_MINUS = "Number of Bytes (-)";

            gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_PLUS);
            gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_MINUS);

            gridControl1[2, 2].ChoiceList.Add(TRACE_CACHE_BUFFER);
        }

        public void SetAddressDefaults(int htNode)
        {
            // Assigning HTNode also resolves m_regControl for this node before it is read below.
            HTNode = htNode;

            bool tcb = false;
            if(m_regControl != null)
            {
                m_regControl.ReadTarget();
                // A nonzero field selects the TRACE_CACHE_BUFFER start type; otherwise the default
                // range is the buffer base plus the byte count "100".
                tcb = (m_regControl.GetRegisterField(HTTraceUtilities.TCBMode).Value != 0);
            }
            if (tcb)
            {
                gridControl1.CurrentCell.MoveTo(2, 2);
                FormUtilities.SetComboBoxText(gridControl1, TRACE_CACHE_BUFFER);
            }
            else
            {
                gridControl1.CurrentCell.MoveTo(2, 2);
                FormUtilities.SetComboBoxText(gridControl1, TRACE_BUFFER_BASE);
                gridControl1.CurrentCell.MoveTo(4, 2);
                FormUtilities.SetComboBoxText(gridControl1, TRACE_BUFFER_PLUS);
                gridControl1.CurrentCell.MoveTo(4, 1);
                FormUtilities.SetComboBoxText(gridControl1, "100");
            }
        }

        protected override void SetRegisters()
        {
            PCIDevice dev = HTTraceUtilities.GetPCIDevice(HTTraceUtilities.HTTRACE_BUS, device, HTTraceUtilities.HTTRACE_FUNCTION);

            if (dev != null && dev.PCIRegisterList != null)
            {
                m_regBase = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.BASELIMIT_REG_NAME);
                // Base and limit are two subfields of one register, so both references point to
                // the same object.
                m_regLimit = m_regBase;
                m_regPointer = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.ADDRPTR_REG_NAME);
                m_regControl = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.CTRL_REG_NAME);
            }
        }

        private string GetBaseLimit(string subfieldName)
        {
            ulong bl = 0;
            if (m_regBase != null)
            {
                // The CPU mask must be set before ReadTarget so that the read goes to the node
                // returned by NodeNumber.
                PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(NodeNumber, 0);
                m_regBase.ReadTarget();
                RegisterField rf = m_regBase.GetRegisterField(subfieldName);
                // The field holds address bits 24 and up. For example, a base field of 0x12 gives
                // 0x0000000012000000, and a limit field of 0x13 gives 0x0000000013FFFFFF, because
                // the low 24 bits are filled in to make the limit an inclusive top byte.
                bl = rf.Value << 24;
                if (subfieldName != null && subfieldName.Equals(HTTraceUtilities.LIMIT_SUBFIELD_NAME))
                    bl |= 0xFFFFFF;
            }
            // Returns sixteen hex digits, all zeros when no register was resolved; callers parse
            // it back with base 16.
            return String.Format("{0:X16}", bl);
        }

        private string GetAddressPointer()
        {
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(NodeNumber, 0);
            // m_regPointer must be resolved by SetRegisters first, since there is no null check
            // here.
            m_regPointer.ReadTarget();
            ulong addr = HTTraceUtilities.GetAddrPtr(NodeNumber, device, false);
            return String.Format("{0:X16}", addr);
        }

        protected override void gridControl1_CurrentCellChanged(object sender, System.EventArgs e)
        {
            // Nothing is filled in until SetRegisters has found both registers.
            if (m_regBase == null || m_regPointer == null)
                return;

            GridCurrentCell curr = this.gridControl1.CurrentCell;
            string addr;
            if (curr.ColIndex == 2)
            {
                if (curr.RowIndex == 2 || curr.RowIndex == 4)
                {
                    // Indexes line up with TRACE_ADDRESS_TYPE only while USER_DEFINED occupies
                    // index 0.
                    int ind = FormUtilities.GetComboBoxIndex(gridControl1);
                    if (ind == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE)
                    {
                        addr = GetBaseLimit(HTTraceUtilities.BASE_SUBFIELD_NAME);
                        // The register value goes through the address cell's edit mask so that it
                        // displays in the same format as typed input.
                        gridControl1[curr.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr, gridControl1[curr.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (ind == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET)
                    {
                        addr = GetAddressPointer();
                        gridControl1[curr.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr, gridControl1[curr.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (ind == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT)
                    {
                        addr = GetBaseLimit(HTTraceUtilities.LIMIT_SUBFIELD_NAME);
                        gridControl1[curr.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr, gridControl1[curr.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (ind == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && curr.RowIndex != 4)
                    {
                        // Choosing this entry in the start row forces the stop-type cell to user
                        // defined.
                        gridControl1[4, 2].Text = USER_DEFINED;
                    }

                    UpdateCellProperties(curr.RowIndex);
                }
            }
            else if (curr.RowIndex == 2 || curr.RowIndex == 4)
            {
                // Moving to any other column of a start or stop row turns a register-derived type
                // back into USER_DEFINED, because the address cell may now be edited by hand.
                if (gridControl1[curr.RowIndex, 2].Text == TRACE_BUFFER_BASE)
                    gridControl1[curr.RowIndex, 2].Text = USER_DEFINED;
                else if (gridControl1[curr.RowIndex, 2].Text == TRACE_BUFFER_OFFSET)
                    gridControl1[curr.RowIndex, 2].Text = USER_DEFINED; 
                else if (gridControl1[curr.RowIndex, 2].Text == TRACE_BUFFER_LIMIT)
                    gridControl1[curr.RowIndex, 2].Text = USER_DEFINED;
            }
        }

        public new HTTraceAddressControl.TRACE_ADDRESS_TYPE StartAddressType
        {
            get
            {
                // Moves the current cell as a side effect, so callers that rely on the current
                // cell must reposition it afterwards.
                gridControl1.CurrentCell.MoveTo(2, 2);
                if (FormUtilities.GetComboBoxText(gridControl1).Equals(TRACE_CACHE_BUFFER))
                    return HTTraceAddressControl.TRACE_ADDRESS_TYPE.TRACE_CACHE_BUFFER;
                else
                    return (HTTraceAddressControl.TRACE_ADDRESS_TYPE)base.StartAddressType;
            }
        }

        private void UpdateCellProperties(int row)
        {
            string rt = FormUtilities.GetComboBoxText(gridControl1);
            if (rt == TRACE_CACHE_BUFFER)
            {
                // Only the start type stays editable here, because the whole buffer is read and no
                // addresses apply.
                SetCellProps(gridControl1[2, 1], false);
                SetCellProps(gridControl1[4, 1], false);
                SetCellProps(gridControl1[4, 2], false);
            }
            else 
            {
                if (allNodes)
                {
                    SetCellProps(gridControl1[2, 1], false);

                    bool enabled;
                    if (row == 2)
                    {
                        string ct = gridControl1[4, 2].Text;
                        // The stop address stays editable only when it is a byte count, which can
                        // apply to every node.
                        enabled = (ct == TRACE_BUFFER_PLUS || ct == TRACE_BUFFER_MINUS);
                    }
                    else
                    {
                        // The index comes from the current cell, which HTNode and StartTypeString
                        // place on the start-type cell.
                        int t = FormUtilities.GetComboBoxIndex(gridControl1);
                        enabled = (t == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT || t == (int)TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS);
                    }
                    SetCellProps(gridControl1[4, 1], enabled);
                    SetCellProps(gridControl1[4, 2], true);
                }
                else 
                {
                    SetCellProps(gridControl1[2, 1], true);
                    SetCellProps(gridControl1[2, 2], true);
                    SetCellProps(gridControl1[4, 1], true);
                    SetCellProps(gridControl1[4, 2], true);
                }
            }
        }

        private void SetCellProps(GridStyleInfo style, bool enabled)
        {
            if (enabled)
            {
                style.TextColor = System.Drawing.Color.Black;
                style.Enabled = true;
            }
            else
            {
                style.TextColor = System.Drawing.Color.LightGray;
                style.Enabled = false;
            }
        }

        /// <summary>
        /// Steps through nodes startNode up to stopNode - 1 and fills the arrays at index i, so
        /// they must be at least stopNode long. A failure on one node clears the result but does
        /// not stop the loop. When startNode &gt;= stopNode, no objects are made, the control still
        /// switches to all-nodes mode, and true is returned.
        /// </summary>
        public bool CreateAllMemoryObjects(
            ref ArrayList memObjects,
            ref ulong[] startAddresses,
            ref ulong[] baseAddresses,
            ref ulong[] limitAddresses,
            int startNode,
            int stopNode)
        {
            bool success = true;
            for (int i = startNode; i < stopNode; i++)
            {
                // Switches registers to node i, which also resets all-nodes mode and the choice
                // lists for this pass.
                HTNode = i;

                // Register-derived types are re-read so that each node uses its own addresses;
                // user-typed values are reused as they are.
                if (StartAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE)
                {
                    gridControl1[2, 1].Text = GetBaseLimit(HTTraceUtilities.BASE_SUBFIELD_NAME);
                }
                else if (StartAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET)
                {
                    gridControl1[2, 1].Text = GetAddressPointer();
                }
                else if (StartAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT)
                {
                    gridControl1[2, 1].Text = GetBaseLimit(HTTraceUtilities.LIMIT_SUBFIELD_NAME);
                }

                if (StopAddressType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE)
                {
                    gridControl1[4, 1].Text = GetBaseLimit(HTTraceUtilities.BASE_SUBFIELD_NAME);
                }
                else if (StopAddressType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET)
                {
                    gridControl1[4, 1].Text = GetAddressPointer();
                }
                else if (StopAddressType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT)
                {
                    gridControl1[4, 1].Text = GetBaseLimit(HTTraceUtilities.LIMIT_SUBFIELD_NAME);
                }

                success &= CreateMemoryObject(ref memObjects, ref startAddresses[i], ref baseAddresses[i], ref limitAddresses[i]);
            }

            SetAllNodes();

            return success;
        }

        public bool CreateMemoryObject(
            ref ArrayList memObjs,
            ref ulong startAddress,
            ref ulong baseAddress,
            ref ulong limitAddress)
        {
            // On the TRACE_CACHE_BUFFER path baseAddress stays 0, and startAddress and
            // limitAddress are not changed.
            baseAddress = 0;

            if (StartAddressType == TRACE_ADDRESS_TYPE.TRACE_CACHE_BUFFER)
                return CreateTCBMemoryObject(ref memObjs);
            else
                return CreatePhysicalMemoryObject(ref memObjs, ref startAddress, ref baseAddress, ref limitAddress);
        }

        protected bool CreateTCBMemoryObject(ref ArrayList memObjs)
        {
            bool success = true;
            try
            {
                // Any exception from the read or from the object calls lands in the catch. The
                // object is added only as the last step, so a failure leaves memObjs unchanged.
                byte[] tcb = HTTraceUtilities.ReadTCB(NodeNumber, device);
                MemDisasmObj m = new MemDisasmObj();
                // The object starts at address 0 and its size equals the number of bytes read,
                // before those bytes are copied in.
                m.Create(Platform.Current[0, 0], 0, 0, ADDRESS_TYPE.PHYSICAL, (uint)tcb.Length, true, 64, 0);
                m.SetMemBytes(0, tcb, false);
                memObjs.Add(m);
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Rounds startAddress down to an entry boundary measured from baseValue. With base 0x1000,
        /// an entry size of 32 and a start of 0x1045, the difference 69 loses 69 % 32 = 5, giving
        /// 0x1040. The start must not be below the base, because the unsigned subtraction would
        /// wrap.
        /// </summary>
        protected void AdjustToBoundary(ref ulong startAddress, ulong baseValue)
        {
            ulong diff = (startAddress - baseValue);
            diff -= (diff % (ulong)HTTraceUtilities.NUM_BYTES_PER_ENTRY);
            startAddress = (baseValue + diff);
        }

        protected bool CreatePhysicalMemoryObject(
                                    ref ArrayList memObjs,
                                    ref ulong stAddress,
                                    ref ulong baseAddress,
                                    ref ulong limitAddress)
        {
            bool success = false;
            ulong size;
            SPBMemDisasmObj m2 = null;
            try
            {
                SPBMemDisasmObj m = new SPBMemDisasmObj();
                ulong baseVal = Convert.ToUInt64(GetBaseLimit(HTTraceUtilities.BASE_SUBFIELD_NAME), 16);
                ulong limitVal = Convert.ToUInt64(GetBaseLimit(HTTraceUtilities.LIMIT_SUBFIELD_NAME), 16);
                baseAddress = baseVal;
                // Reported as an exclusive end, one past the inclusive limit.
                limitAddress = limitVal + 1;

                ulong startVal, stopVal;
                if (StopAddressType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
                {
                    startVal = StartAddress;
                    stopVal = startVal + StopAddress;
                }
                else if (StopAddressType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    // Minus mode ends the range at the start address inclusive. For example, start
                    // 0x2000 with count 0x10 gives startVal 0x1FF1 and stopVal 0x2001.
                    startVal = StartAddress - StopAddress + 1;
                    stopVal = StartAddress + 1;
                }
                else
                {
                    startVal = StartAddress;
                    stopVal = StopAddress;
                }

                // Rejects an empty range, a range entirely above or below the buffer, and a range
                // that overhangs the buffer on both sides.
                if (stopVal == startVal ||
                    startVal > limitVal ||
                    stopVal < baseVal ||
                    (startVal < baseVal && stopVal > limitVal))
                {
                    success = false;
                }
                else if (stopVal > startVal && startVal >= baseVal && stopVal <= limitVal)
                {
                    AdjustToBoundary(ref startVal, baseVal); 
                    size = stopVal - startVal; 

                    stAddress = startVal;
                    m.Create(Platform.Current[0, 0], 0, startVal, ADDRESS_TYPE.PHYSICAL, (uint)size, false, 64, 0);
                    success = true;
                }
                else
                {
                    // The remaining cases wrap around the circular buffer: a start below base, a
                    // stop past limit, or a stop before the start. For example, with base
                    // 0x1000000, limit 0x1FFFFFF, start 0x1800000 and stop 0x1200000, the first
                    // object covers 0x1800000 up to the limit and the second covers the base up to
                    // 0x1200000.
                    ulong diff;
                    if (startVal < baseVal)
                    {
                        diff = baseVal - startVal;
                        // The part below base is moved to the top. A start 0x100 below base
                        // becomes limit - 0x100 + 1.
                        startVal = limitVal - diff + 1;
                    }
                    else if (stopVal > limitVal)
                    {
                        diff = stopVal - limitVal;
                        stopVal = baseVal + diff;
                    }

                    AdjustToBoundary(ref startVal, baseVal);
                    AdjustToBoundary(ref stopVal, baseVal);
                    // The first piece always runs from the aligned start through the inclusive
                    // limit.
                    size = limitVal - startVal + 1;
                    stAddress = startVal;
                    m.Create(Platform.Current[0, 0], 0, startVal, ADDRESS_TYPE.PHYSICAL, (uint)size, false, 64, 0);

                    m2 = new SPBMemDisasmObj();
                    if (m2 != null)
                    {
                        size = stopVal - baseVal;  
                        m2.Create(Platform.Current[0, 0], 0, baseVal, ADDRESS_TYPE.PHYSICAL, (uint)size, false, 64, 0);
                        success = true;
                    }
                }

                if (success)
                {
                    if (m != null)
                        m.ReadTarget();

                    if (m2 != null)
                        m2.ReadTarget();

                    // Both pieces are read from the target before they are joined; m2 is still
                    // null for a single-piece range.
                    memObjs.Add(BTHBTraceEntry.CombineMemoryObjects(m, m2));
                }
            }
            catch
            {
                success = false;
                // On failure the caller's list is left without the new entry.
            }

            return success;
        }
    }
}
