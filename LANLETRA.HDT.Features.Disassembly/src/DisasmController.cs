/*
 * Drives a disassembly grid for one core: it turns the instruction list of a DisasmDataObj into
 * rows of hex bytes, mnemonics and breakpoint icons, and maps row actions onto the core's hardware
 * and software breakpoint lists. Grid rows are 1-based, so row r reads list index r - 1, and every
 * row accessor rejects an index outside the list. InitInstrList must run before the grid methods,
 * and the CS:rIP row checks cache the current instruction's index, which JumpRIPToNextRow and
 * StepOver need. Step over and run to cursor place temporary hardware breakpoints, record in the
 * temp fields whether each was inserted or only enabled, resume the CPUs, and let RemoveTempHwBp
 * undo exactly that. Breakpoint and CS/rIP register changes raise OnBreakpointColChanged so the
 * view can repaint the breakpoint column.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Features.MemoryDump;
using LANLETRA.HDT.Functions.Registers;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Breakpoints;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Base class for disassembly controllers; subclasses supply target reading, opcode cell data
    /// and address text, while this class handles rows, breakpoints and stepping.
    /// </summary>
    public abstract class DisasmController : IHDTController
    {
        #region member variables
        /// <summary>
        /// Cached copy of the DisasmDataObj instruction list; null until InitInstrList succeeds,
        /// which makes every row accessor report an invalid row.
        /// </summary>
        protected ArrayList m_instrNodesList = null;
        protected DisasmDataObj m_disasmDataObj;

        /// <summary>
        /// 0-based list index of the instruction at CS:rIP, set by the IsCSrIPInstr overloads;
        /// MaxValue (or -1 from IndexOf) fails IsValidInstrIndex, so stepping does nothing until a
        /// CS:rIP check has matched a row.
        /// </summary>
        protected int m_rIPInstrIndex = Int32.MaxValue;

        protected bool m_readerMode = false;

        /// <summary>
        /// True when SetTempHwBp inserted a new breakpoint at m_tempHwBpRow, so RemoveTempHwBp
        /// deletes it afterwards.
        /// </summary>
        protected bool m_tempHwBpUsed = false;
        /// <summary>
        /// 1-based grid row of the step-over or run-to-cursor breakpoint, not a list index.
        /// </summary>
        protected int m_tempHwBpRow = 0;
        /// <summary>
        /// True when an existing disabled breakpoint was enabled for the temporary stop, so
        /// RemoveTempHwBp only disables it again.
        /// </summary>
        protected bool m_tempHwBpEnabled = false;

        /// <summary>
        /// The same inserted/enabled pair as above for the branch target that StepOver computes,
        /// keyed by linear address instead of row.
        /// </summary>
        protected bool m_tempJumpHwBpUsed = false;
        protected UInt64 m_tempJumpHwBpLinAddr = UInt64.MaxValue;
        protected bool m_tempJumpHwBpEnabled = false;

        #endregion

        #region events
        public delegate void BPColChangedDelegate(int row);
        private BPColChangedDelegate m_evBPColChanged;
        /// <summary>
        /// The Synchronized attribute makes add and remove take a lock, so subscribers from
        /// different threads don't lose each other's changes.
        /// </summary>
        public event BPColChangedDelegate OnBreakpointColChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_evBPColChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_evBPColChanged -= value;
            }

        }
        /// <summary>
        /// Held as fields so the same handler delegates are attached and detached from every
        /// breakpoint and from the software list.
        /// </summary>
        protected Breakpoint.BreakpointChangedDelegate BreakpointChanged;
        protected BreakpointList.SWListChangedDelegate SwBpListChanged;
        protected Register m_CSReg = null;
        protected Register m_rIPReg = null;
        #endregion

        public DisasmController()
        {
            BreakpointChanged = new Breakpoint.BreakpointChangedDelegate(bp_OnBreakpointChanged);
            SwBpListChanged = new BreakpointList.SWListChangedDelegate(OnSWListChanged);
        }

        #region abstract methods
        /// <summary>
        /// Implemented by subclasses to refresh data from the target.
        /// </summary>
        public abstract bool ReadTarget();

        public abstract ArrayList GetOpcodeCellData(int row);

        public abstract string GetAddrStr(int row, int col);
        #endregion

        #region properties

        public virtual bool ReaderMode
        {
            get { return  m_readerMode;}
            set { m_readerMode = value; }
        }

        public bool TempHwBpUsed
        {
            get { return m_tempHwBpUsed; }
        }

        public bool TempHwBpEnabled
        {
            get { return m_tempHwBpEnabled; }
        }

        public bool TempJumpHwBpUsed
        {
            get { return m_tempJumpHwBpUsed; }
        }

        public bool TempJumpHwBpEnabled
        {
            get { return m_tempJumpHwBpEnabled; }
        }

        public int TempHwBpRow
        {
            get { return m_tempHwBpRow; }
        }

        #endregion
        public Core GetCore(int nNode, int nCore)
        {
            return Platform.Current[nNode, nCore];
        }

        public Node GetNode(int nNode)
        {
            return Platform.Current[nNode];
        }

        /// <summary>
        /// Hooks the CS and rIP registers (the IDs labelled cs and rip in GetCSrIPAddress) of every
        /// core on every node, not only this controller's core, so any write repaints the column;
        /// nothing is unsubscribed first.
        /// </summary>
        public void SetupCSrIPChangedEvent()
        {
            int nodes = Platform.Current.Count;
            for (int nNode = 0; nNode < nodes; nNode++)
            {
                int cores = Platform.Current[nNode].Count;
                for (int nCore = 0; nCore < cores; nCore++)
                {
                    Core core = Platform.Current[nNode, nCore];
                    Register csReg = core.RegisterArray.RegByID("200000000E1");
                    Register rIPReg = core.RegisterArray.RegByID("10000000009");
                    csReg.OnRegisterWrite += new Register.RegisterWriteDelegate(csReg_OnRegisterWrite);
                    rIPReg.OnRegisterWrite += new Register.RegisterWriteDelegate(rIPReg_OnRegisterWrite);
                }
            }
        }

        /// <summary>
        /// Takes a 0-based list index; callers holding a 1-based row pass row - 1, e.g. row 1
        /// checks index 0.
        /// </summary>
        protected bool IsValidInstrIndex(int index)
        {
            if (m_instrNodesList == null || index >= m_instrNodesList.Count || index < 0)
            {
                return false;
            }
            else
            {
               return true;
            }
        }

        public UInt32 NumBytes
        {
            get { return m_disasmDataObj.NumOfBytes; }
        }

        /// <summary>
        /// Generates the list from offset 0 at the core's default code size only when none exists,
        /// gives each node a back-reference to the data object, then caches the list; if generation
        /// still yields null, the cache stays as it was.
        /// </summary>
        public void InitInstrList()
        {
            if (this.m_disasmDataObj.DisasmInstrList == null)
            {
                this.m_disasmDataObj.GenerateDisasmInstructions(0, this.GetDefaultCodeSize());
            }
            if (this.m_disasmDataObj.DisasmInstrList == null)
            {
                return;
            }
            for (int i = 0; i < this.m_disasmDataObj.DisasmInstrList.Count; i++)
            {
                (this.m_disasmDataObj.DisasmInstrList[i] as Functions.Memory.InstructionNode).DisasmDataObj = m_disasmDataObj;
            }
            this.m_instrNodesList = this.m_disasmDataObj.DisasmInstrList;
        }

        /// <summary>
        /// Returns the byte offset of the row's instruction, or UInt32.MaxValue for an invalid row;
        /// col and sel are not used.
        /// </summary>
        public UInt32 GetOffsetAtObjCell(int row, int col, int sel)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return UInt32.MaxValue;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return instrNode.Offset;
        }

        #region OBJECT_GRID
        public int GetNumRows()
        {
            if (m_instrNodesList != null)
            {
                return m_instrNodesList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Fixed column count of the grid.
        /// </summary>
        public int GetNumCols()
        {
            return 6;
        }

        /// <summary>
        /// Chooses the code size from the core's maximum linear address width: 16 bits gives
        /// CODESIZE_16, 64 gives CODESIZE_64, and any other width, such as 32, gives CODESIZE_32.
        /// </summary>
        protected CODE_SIZE GetDefaultCodeSize()
        {
            if (16 == m_disasmDataObj.core.OperatingMode.MaxLinearAddrWidthInBits)
            {
                return CODE_SIZE.CODESIZE_16;
            }
            else if (64 == m_disasmDataObj.core.OperatingMode.MaxLinearAddrWidthInBits)
            {
                return CODE_SIZE.CODESIZE_64;
            }
            else
            {
               return CODE_SIZE.CODESIZE_32;
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps repeated calls from subscribing twice; any
        /// exception while walking the lists is swallowed, leaving later breakpoints unhooked.
        /// </summary>
        public void RegisterBpChangedEvents()
        {
            try
            {
                HardwareBreakpoint hwBp;
                for (int j = 0; j < m_disasmDataObj.core.Breakpoints.HWBreakpoints.Count; j++)
                {
                    hwBp = m_disasmDataObj.core.Breakpoints.HWBreakpoints[j] as HardwareBreakpoint;
                    hwBp.OnBreakpointChanged -= BreakpointChanged;
                    hwBp.OnBreakpointChanged += BreakpointChanged;
                }
                m_disasmDataObj.core.Breakpoints.OnSWListChanged -= SwBpListChanged;
                m_disasmDataObj.core.Breakpoints.OnSWListChanged += SwBpListChanged;
                SoftwareBreakpoint swBp;
                for (int j = 0; j < m_disasmDataObj.core.Breakpoints.SWBreakpoints.Count; j++)
                {
                    swBp = m_disasmDataObj.core.Breakpoints.SWBreakpoints[j] as SoftwareBreakpoint;
                    swBp.OnBreakpointChanged -= BreakpointChanged;
                    swBp.OnBreakpointChanged += BreakpointChanged;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an edit mask with one "HH" per opcode byte, e.g. a 3-byte instruction gives "HH
        /// HH HH"; Trim drops the trailing space.
        /// </summary>
        public string GetHexMask(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            String HexMask = "";
            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row-1];
            for (int j = 0; j < instrNode.OpCodesSize; j++)
            {
                HexMask += "HH ";
            }
            HexMask = HexMask.Trim();

            return HexMask;
        }

        /// <summary>
        /// Writes the opcode bytes as unspaced two-digit hex, e.g. 0F 1F 00 becomes "0F1F00", then
        /// returns the data state of that byte range from the data object; dataStr is left empty
        /// when there are no opcode bytes.
        /// </summary>
        public VALUE_STATUS GetHexDataStr(int row, int col, ref string dataStr)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return VALUE_STATUS.UNSUPPORTED_INVALID;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];

            dataStr = "";
            byte[] opcodes = instrNode.OpCodeBytes;
            if (opcodes == null)
            {
                return VALUE_STATUS.UNSUPPORTED_INVALID;
            }
            for (int j = 0; j < opcodes.Length; j++)
            {
                dataStr += string.Format("{0:X2}", opcodes[j]);
            }

            return m_disasmDataObj.GetDataState(instrNode.Offset, (UInt32)instrNode.OpCodesSize);
        }

        public string GetMnemonicStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return instrNode.Mnemonic;
        }

        public string GetMnemonicOpStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return instrNode.MnemonicOp;
        }

        public string GetMnemonicCodeStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return instrNode.MnemonicCode;
        }

        /// <summary>
        /// Returns -1 for an invalid row, which no CODE_SIZE value shown here uses.
        /// </summary>
        public int GetCodeSize(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return -1;
            }
            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return (int)instrNode.CodeSize;
        }

        /// <summary>
        /// Offers the three code sizes as their numeric enum values in text, for a selection list.
        /// </summary>
        public StringCollection GetCodeSizeList()
        {
            StringCollection sCollection = new StringCollection();
            sCollection.Add(((int)CODE_SIZE.CODESIZE_16).ToString());
            sCollection.Add(((int)CODE_SIZE.CODESIZE_32).ToString());
            sCollection.Add(((int)CODE_SIZE.CODESIZE_64).ToString());
            return sCollection;
        }

        /// <summary>
        /// Writes edits to the target and regenerates the whole list from offset 0 with the first
        /// instruction's code size, so the user's chosen size is kept; indexing [0] needs a
        /// non-empty list, i.e. InitInstrList must have produced instructions.
        /// </summary>
        public bool WriteChangesToTarget()
        {
            bool retVal = false;
            retVal = m_disasmDataObj.WriteTarget();
            InstructionNode firstInstr = (InstructionNode)m_instrNodesList[0];
            m_instrNodesList = m_disasmDataObj.GenerateDisasmInstructions(0, firstInstr.CodeSize);
            return retVal;
        }
        #endregion

        #region HW BP
        // instrIdx range: 0.. m_instrNodesList.Count-1
        public void DisassembleInstructions(int instrIdx, CODE_SIZE codeSize)
        {
            if (!IsValidInstrIndex(instrIdx))
            {
                return;
            }
            m_disasmDataObj.GenerateDisasmInstructions(instrIdx, codeSize);
        }

        /// <summary>
        /// Resolves the row to its linear address and inserts there; a failed insert is reported
        /// with a warning box before false is returned.
        /// </summary>
        public bool InsertHwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];

            bool retVal = InsertHwBp(instrNode.LinearAddress);
            if (!retVal)
            {
                System.Windows.Forms.MessageBox.Show(null, "No more HW breakpoints available. Remove a HW breakpoint and try again.", "Disassembly Warning",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// A null from AddHWBreakpoint means no breakpoint was created, which the row overload
        /// reports as no free hardware breakpoint.
        /// </summary>
        private bool InsertHwBp(UInt64 linAddr)
        {
            String mask = "0";
            String tag = "0";

            HardwareBreakpoint hwBp = this.m_disasmDataObj.core.Breakpoints.AddHWBreakpoint(linAddr, mask, tag);
            if (hwBp == null)
            {
                return false;
            }
            return true;
        }
        public bool RemoveHwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return RemoveHwBp(instrNode.LinearAddress);
        }

        /// <summary>
        /// The address overloads below act on whatever hardware breakpoint the core holds at that
        /// address and return false when there is none.
        /// </summary>
        private bool RemoveHwBp(UInt64 linAddr)
        {
            HardwareBreakpoint hwBp = this.m_disasmDataObj.core.Breakpoints.GetHardwareBreakpoint(linAddr);
            if (hwBp != null)
            {
                hwBp.Delete();
                return true;
            }
            return false;
        }
        public bool EnableHwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return EnableHwBp(instrNode.LinearAddress);
        }
        private bool EnableHwBp(UInt64 linAddr)
        {
            HardwareBreakpoint hwBp = this.m_disasmDataObj.core.Breakpoints.GetHardwareBreakpoint(linAddr);
            if (hwBp != null)
            {
                hwBp.Enabled = true;
                return true;
            }
            return false;
        }

        public bool DisableHwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return DisableHwBp(instrNode.LinearAddress);
        }
        private bool DisableHwBp(UInt64 linAddr)
        {
            HardwareBreakpoint hwBp = this.m_disasmDataObj.core.Breakpoints.GetHardwareBreakpoint(linAddr);
            if (hwBp != null)
            {
                hwBp.Enabled = false;
                return true;
            }
            return false;
        }

        #endregion

        #region SW BP
        /// <summary>
        /// Returns true for any valid row, even when the list already holds a breakpoint at this
        /// address; only an invalid row gives false.
        /// </summary>
        public bool InsertSwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            SoftwareBreakpoint swBp = new SoftwareBreakpoint(instrNode.LinearAddress, true);
            if (swBp != null)
            {
                this.m_disasmDataObj.core.Breakpoints.AddSWBreakpoint(swBp);
            }
            return true;
        }
        /// <summary>
        /// These software breakpoint operations also return true for a valid row when no breakpoint
        /// exists at that address.
        /// </summary>
        public bool RemoveSwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            SoftwareBreakpoint swBp = this.m_disasmDataObj.core.Breakpoints.GetSoftwareBreakpoint(instrNode.LinearAddress);
            if (swBp != null)
            {
                swBp.Delete();
            }
            return true;
        }
        public bool EnableSwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            SoftwareBreakpoint swBp = this.m_disasmDataObj.core.Breakpoints.GetSoftwareBreakpoint(instrNode.LinearAddress);
            if (swBp != null)
            {
                swBp.Enabled = true;
            }
            return true;
        }
        public bool DisableSwBp(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            SoftwareBreakpoint swBp = this.m_disasmDataObj.core.Breakpoints.GetSoftwareBreakpoint(instrNode.LinearAddress);
            if (swBp != null)
            {
                swBp.Enabled = false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// bpEnable is reset to false only after the row check, so for an invalid row the caller's
        /// value is left unchanged.
        /// </summary>
        public virtual bool IsHwBpSet(int row, ref bool bpEnable)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            bpEnable = false;
            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            return IsHwBpSet(instrNode.LinearAddress, ref bpEnable);
        }
        /// <summary>
        /// Reports whether a hardware breakpoint exists at the address and passes its enabled state
        /// back through bpEnable; bpEnable is not touched when none exists.
        /// </summary>
        private bool IsHwBpSet(UInt64 linAddr, ref bool bpEnable)
        {
            HardwareBreakpoint hwBp = this.m_disasmDataObj.core.Breakpoints.GetHardwareBreakpoint(linAddr);
            if (hwBp != null)
            {
                bpEnable = hwBp.Enabled;
                return true;
            }
            return false;
        }

        public virtual bool IsSwBpSet(int row, ref bool bpEnable)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }
            bpEnable = false;
            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
            SoftwareBreakpoint swBp = this.m_disasmDataObj.core.Breakpoints.GetSoftwareBreakpoint(instrNode.LinearAddress);
            if (swBp != null)
            {
                bpEnable = swBp.Enabled;
                return true;
            }

            return false;
        }

        #region CSrIP
        /// <summary>
        /// Reads CS and rIP for this controller's core and returns their combined address in the
        /// requested form, also handing back the raw register values.
        /// </summary>
        public UInt64 GetCSrIPAddress(ADDRESS_TYPE addrType, ref UInt64 csVal, ref UInt64 ripVal)
        {
            return GetCSrIPAddress(this.m_disasmDataObj.core, addrType, ref csVal, ref ripVal);
        }

        /// <summary>
        /// UInt64.MaxValue from this method is treated by the callers as no usable address.
        /// </summary>
        public virtual UInt64 GetLinearCSrIPAddress()
        {
            UInt64 csVal = 0;
            UInt64 ripVal = 0;
            return GetCSrIPAddress(ADDRESS_TYPE.LINEAR, ref csVal, ref ripVal);
        }

        public UInt64 GetCSrIPAddress(Core core, ADDRESS_TYPE addrType, ref UInt64 csVal, ref UInt64 ripVal)
        {
            return MDController.GetIndexRegAddress(core, addrType, "200000000E1" /*cs*/, "10000000009" /*rip*/, ref csVal, ref ripVal);
        }

        /// <summary>
        /// Reads the registers from the core on each call; a match also caches the row's index for
        /// stepping.
        /// </summary>
        public bool IsCSrIPInstr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            UInt64 csVal = UInt64.MaxValue;
            if ((csVal = GetLinearCSrIPAddress()) != UInt64.MaxValue)
            {
                InstructionNode instrNode = (InstructionNode)m_instrNodesList[row - 1];
                if (csVal == instrNode.LinearAddress)
                {
                    m_rIPInstrIndex = row - 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IndexOf gives -1 for a node not in the cached list, which leaves m_rIPInstrIndex invalid
        /// even though true is returned.
        /// </summary>
        public bool IsCSrIPInstr(InstructionNode instrNode)
        {
            UInt64 csrIP = GetLinearCSrIPAddress();
            if ((csrIP) != UInt64.MaxValue)
            {
                if (csrIP == instrNode.LinearAddress)
                {
                    m_rIPInstrIndex = m_instrNodesList.IndexOf(instrNode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes an address the caller already read, so a full grid repaint reads CS:rIP once
        /// instead of once per row.
        /// </summary>
        public bool IsCSrIPInstr(int row, UInt64 csripAddress)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            InstructionNode instrNode = (InstructionNode)m_instrNodesList[row-1];
            if (csripAddress == instrNode.LinearAddress)
            {
                m_rIPInstrIndex = row - 1;
                return true;
            }
            return false;	
        }
        #endregion

        /// <summary>
        /// Picks one BP_ICON from three facts: hardware breakpoint present and enabled, software
        /// breakpoint present and enabled, and whether the row is at CS:rIP, e.g. a disabled
        /// hardware plus enabled software breakpoint at CS:rIP gives HW_DIS_SW_ENA_ARROW.
        /// </summary>
        public int GetBPIconIndex(int row, bool autoRefresh, UInt64 csripAddress)
        {
            BP_ICON icon = BP_ICON.NONE;

            bool hwBpEnable = true;
            bool swBpEnable = true;
            bool csrIPInstr = false;

            // Without autoRefresh no arrow is drawn and m_rIPInstrIndex is not updated by this
            // call.
            if (autoRefresh)
            {
                csrIPInstr = IsCSrIPInstr(row, csripAddress);
            }
            if (IsHwBpSet(row, ref hwBpEnable))
            {
                if (hwBpEnable)
                {
                    if (IsSwBpSet(row, ref swBpEnable))
                    {
                        if (swBpEnable)
                        {
                            if (csrIPInstr)
                            {
                                icon = BP_ICON.HW_SW_ENA_ARROW;
                            }
                            else
                            {
                                icon = BP_ICON.HW_SW_ENA;
                            }
                        }
                        else
                        {
                            if (csrIPInstr)
                            {
                                icon = BP_ICON.HW_ENA_SW_DIS_ARROW;
                            }
                            else
                            {
                                icon = BP_ICON.HW_ENA_SW_DIS;
                            }
                        }
                    }
                    else
                    {
                        if (csrIPInstr)
                        {
                            icon = BP_ICON.HW_ENA_ARROW;
                        }
                        else
                        {
                            icon = BP_ICON.HW_ENA;
                        }
                    }
                }
                else
                {
                    if (IsSwBpSet(row, ref swBpEnable))
                    {
                        if (swBpEnable)
                        {
                            if (csrIPInstr)
                            {
                                icon = BP_ICON.HW_DIS_SW_ENA_ARROW;
                            }
                            else
                            {
                                icon = BP_ICON.HW_DIS_SW_ENA;
                            }
                        }
                        else
                        {
                            if (csrIPInstr)
                            {
                                icon = BP_ICON.HW_SW_DIS_ARROW;
                            }
                            else
                            {
                                icon = BP_ICON.HW_SW_DIS;
                            }
                        }
                    }
                    else
                    {
                        if (csrIPInstr)
                        {
                            icon = BP_ICON.HW_DIS_ARROW;
                        }
                        else
                        {
                            icon = BP_ICON.HW_DIS;
                        }
                    }
                }
            }
            else if (IsSwBpSet(row, ref swBpEnable))
            {
                if (swBpEnable)
                {
                    if (csrIPInstr)
                    {
                        icon = BP_ICON.SW_ENA_ARROW;
                    }
                    else
                    {
                        icon = BP_ICON.SW_ENA;
                    }
                }
                else
                {
                    if (csrIPInstr)
                    {
                        icon = BP_ICON.SW_DIS_ARROW;
                    }
                    else
                    {
                        icon = BP_ICON.SW_DIS;
                    }
                }
            }
            else
            {
                // A row with no breakpoints gets ARROW only at CS:rIP and otherwise keeps NONE.
                if (csrIPInstr)
                {
                    icon = BP_ICON.ARROW;
                }
            }
            return (int)icon;
        }

        // puts the target in single step mode
        public bool SingleStep()
        {
            // Only this controller's core is stepped, through its core mask.
            return JTagOperation.MiscFunction(m_disasmDataObj.core.CoreMask, MISC_FUNCTION.SINGLE_STEP);
        }

        /// <summary>
        /// Moves rIP by the byte distance between the cached CS:rIP row and the next row, e.g.
        /// 0x2000 to 0x2003 adds 3, and writes it back; fails when the cached index or the row
        /// after it is outside the list, or the register read fails.
        /// </summary>
        public bool JumpRIPToNextRow()
        {
            if (!IsValidInstrIndex(m_rIPInstrIndex))
            {
                return false;
            }

            InstructionNode instrCurr = (InstructionNode)m_instrNodesList[m_rIPInstrIndex];

            if (!IsValidInstrIndex(m_rIPInstrIndex + 1))
            {
                return false;
            }

            InstructionNode instrNext = (InstructionNode)m_instrNodesList[m_rIPInstrIndex + 1];
            UInt64 offset = instrNext.LinearAddress - instrCurr.LinearAddress;

            Register curRip = m_disasmDataObj.core.RegisterArray.RegByID("10000000009");
            if (!curRip.ReadTarget())
            {
                return false;
            }

            // Adding the distance to the current register value leaves CS untouched.
            curRip.Value += offset;
            return curRip.WriteTarget();
        }

        #region STEP OVER
        // return false if an existing HW bp can't be enabled or no more hw breakpoints can be inserted
        private bool SetTempHwBp(int row)
        {
            // Starts by assuming a new breakpoint will be inserted; the flags are then corrected
            // for a reused or failed one.
            bool retVal = true;

            bool tempBpEnable = false;

            m_tempHwBpRow = row;

            m_tempHwBpUsed = true;
            m_tempHwBpEnabled = false;

            // The row overload of IsHwBpSet checks row - 1 as the list index, and so does the
            // guard below.
            if (IsHwBpSet(row, ref tempBpEnable))
            {
                // an existing one is reused
                m_tempHwBpUsed = false;

                // An already enabled breakpoint is left as it is and neither flag is set, so
                // RemoveTempHwBp won't touch it.
                if (!tempBpEnable)
                {
                    m_tempHwBpEnabled = true;
                    retVal = EnableHwBp(row);
                }
            }
            else if(IsValidInstrIndex(row - 1))
            {
                // On failure the row overload has already shown the warning box.
                if (!InsertHwBp(row))
                {
                    retVal = false;
                    m_tempHwBpUsed = false;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Resumes every CPU in the JTAG chain, not only this core.
        /// </summary>
        protected bool ExitHDT()
        {
            return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
        }

        /// <summary>
        /// Needs m_rIPInstrIndex from an earlier CS:rIP check; places a temporary breakpoint on the
        /// next instruction and, for branches, calls and returns, another on the computed target,
        /// then resumes.
        /// </summary>
        public bool StepOver()
        {
            bool retVal = false;
            if (!IsValidInstrIndex(m_rIPInstrIndex))
            {
                return retVal;
            }
            InstructionNode instrCurr = (InstructionNode)m_instrNodesList[m_rIPInstrIndex];
            if (instrCurr == null)
            {
                return retVal;
            }

            INSTRUCTION_TYPE instrType = instrCurr.InstructionType();
            if ((instrType == INSTRUCTION_TYPE.COND_BRANCH) || (instrType == INSTRUCTION_TYPE.JMP_NEAR_REL) ||
                (instrType == INSTRUCTION_TYPE.CALL_NEAR_REL) || (instrType == INSTRUCTION_TYPE.RET))
            {
                // The target is the address after this instruction plus the displacement, e.g. a
                // 2-byte branch at 0x1000 with displacement 0x10 gives 0x1012.
                UInt64 jmpDistance = instrCurr.GetJumpDisplacement();
                UInt64 jumpAddr = instrCurr.LinearAddress + (UInt64)instrCurr.OpCodesSize + jmpDistance;

                // if this address already has a hardware breakpoint, it is reused
                // (enabled if it is disabled); otherwise a new one is inserted
                if(this.IsHwBpSet(jumpAddr, ref m_tempJumpHwBpEnabled))
                {
                    if (!m_tempJumpHwBpEnabled)
                    {
                        m_tempJumpHwBpEnabled = true;
                        retVal = EnableHwBp(jumpAddr);
                        if (!retVal)
                        {
                            m_tempJumpHwBpEnabled = false;
                        }
                    }
                    else
                    {
                        // An existing breakpoint that was already enabled is marked as neither
                        // inserted nor enabled here, so cleanup leaves it alone.
                        m_tempJumpHwBpEnabled = false;
                    }
                    m_tempJumpHwBpUsed = false;
                }
                else
                {
                    m_tempJumpHwBpUsed = true;
                    retVal = InsertHwBp(jumpAddr);
                    if (!retVal)
                    {
                        m_tempJumpHwBpUsed = false;
                    }
                }

                // The address is kept even when insertion failed, since RemoveTempHwBp looks it up
                // only when a flag is set.
                m_tempJumpHwBpLinAddr = jumpAddr;
            }
            // Row index + 2 is the row of the following instruction: cached index 4 is row 5, so
            // row 6 reads list index 5; the CPUs resume only if this breakpoint is in place.
            retVal = SetTempHwBp(m_rIPInstrIndex + 2);
            if (retVal)
            {
                retVal = ExitHDT();
            }

            return retVal;
        }
        /// <summary>
        /// Undoes what StepOver or RunToCursor did: an inserted breakpoint is deleted, an enabled
        /// one disabled, and each flag is cleared; the result reflects the last of these
        /// operations.
        /// </summary>
        public bool RemoveTempHwBp()
        {
            bool retVal = true;
            if (m_tempJumpHwBpUsed)
            {
                retVal = RemoveHwBp(m_tempJumpHwBpLinAddr);
                m_tempJumpHwBpUsed = false;
            }
            else if (m_tempJumpHwBpEnabled)
            {
                retVal = DisableHwBp(m_tempJumpHwBpLinAddr);
                m_tempJumpHwBpEnabled = false;
            }

            // m_tempHwBpRow is a row, so the row overloads of RemoveHwBp and DisableHwBp are used;
            // row 0 is skipped because it maps to no list entry.
            if (m_tempHwBpUsed && m_tempHwBpRow > 0)
            {
                retVal = RemoveHwBp(m_tempHwBpRow);
                m_tempHwBpUsed = false;
            }
            else if (m_tempHwBpEnabled)
            {
                retVal = DisableHwBp(m_tempHwBpRow);
                m_tempHwBpEnabled = false;
            }
            return retVal;
        }
        #endregion
        /// <summary>
        /// The &amp;&amp; means the CPUs resume only when the temporary breakpoint was set or
        /// reused.
        /// </summary>
        public bool RunToCursor(int row)
        {
            return SetTempHwBp(row) && ExitHDT();
        }
        #region Event handling
        // when a breakpoint is changed, the breakpoint column needs to be repainted
        private void bp_OnBreakpointChanged(Breakpoint sender, EventArgs e)
        {
            if (m_evBPColChanged != null)
            {
                // -1 is passed instead of a row number.
                m_evBPColChanged(-1);
            }
        }

        private void csReg_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (m_evBPColChanged != null)
            {
                m_evBPColChanged(-1);
            }
        }

        private void rIPReg_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (m_evBPColChanged != null)
            {
                m_evBPColChanged(-1);
            }
        }

        /// <summary>
        /// The loop tells whether the breakpoint is in the list: if found it is hooked once (remove
        /// then add); if j ran to Count it is no longer listed and is unhooked. The column is
        /// repainted either way.
        /// </summary>
        private void OnSWListChanged(BreakpointList sender, BreakpointListArgs e)
        {
            int j;
            for (j = 0; j < m_disasmDataObj.core.Breakpoints.SWBreakpoints.Count; j++)
            {
                if (e.Breakpoint == m_disasmDataObj.core.Breakpoints.SWBreakpoints[j])
                {
                    e.Breakpoint.OnBreakpointChanged -= BreakpointChanged;
                    e.Breakpoint.OnBreakpointChanged += BreakpointChanged;
                    break;
                }
            }
            if (j == m_disasmDataObj.core.Breakpoints.SWBreakpoints.Count)
            {
                e.Breakpoint.OnBreakpointChanged -= BreakpointChanged;
            }
            if (m_evBPColChanged != null)
            {
                m_evBPColChanged(-1);
            }
        }
        #endregion
    }
}
