/*
 * Shows disassembled instructions in a grid built on the memory-dump form. Each row is one
 * instruction, with columns for a breakpoint icon, address, opcode bytes, mnemonic, code text and
 * a code-size choice. Init keeps the full disassembly controller and hands only its memory-dump
 * part to the base form. The grid is filled row by row through GetGridBuf and SetupGridBuf from
 * that controller. SetupContextMenu re-derives the menu from the current row's breakpoint state
 * after each cell activation and each breakpoint action. The auto-track and opcode-column settings
 * are saved and restored through DisasmFormData via the FormData property.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Features.MemoryDump;
using Syncfusion.Windows.Forms.Grid;


namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Reuses the base form's grid, address input, auto-track checkbox, button and context menu. It
    /// overrides grid filling, column sizing, the read/write handlers and the target-event handlers
    /// for instruction rows.
    /// </summary>
    public class DisassemblyForm : LANLETRA.HDT.Features.MemoryDump.MemDumpForm, IHDTDockStateChanged, IPollDBReady
    {
        /// <summary>
        /// Serializable settings snapshot that adds two flags to the memory-dump data. The
        /// deserialization constructor and GetObjectData must use the same key strings, or saved
        /// values fall back to their defaults.
        /// </summary>
        [Serializable]
        public class DisasmFormData : LANLETRA.HDT.Features.MemoryDump.MemDumpForm.MemDumpFormData
        {
            public bool m_autoTrackrIP;
            public bool m_displayOpcode;

            /// <summary>
            /// Used by the FormData getter to capture current state; the getter assigns both flags
            /// after construction.
            /// </summary>
            public DisasmFormData(Form f)
                : base(f)
            {
            }
            /// <summary>
            /// Each flag is read in its own try block. A missing or unreadable entry resets only
            /// that flag to true and leaves the other flag and the base data as read.
            /// </summary>
            public DisasmFormData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                try {
                    this.m_autoTrackrIP = (bool)info.GetValue("m_autoTrackrIP", typeof(bool));
                }
                catch {
                    this.m_autoTrackrIP = true;
                }
                try {
                    this.m_displayOpcode = (bool)info.GetValue("m_displayOpcode", typeof(bool));
                }
                catch {
                    this.m_displayOpcode = true;
                }
            }
            /// <summary>
            /// Writes the base fields first, then both flags under the keys the deserialization
            /// constructor looks for.
            /// </summary>
            public override void  GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("m_autoTrackrIP", this.m_autoTrackrIP);
                info.AddValue("m_displayOpcode", this.m_displayOpcode);
            }
        }
        #region Fields
        //---
        // bp events
        protected EventHandler m_InsertHwBpEvent;
        /// <summary>
        /// The handler delegates are created once in Init and held here. SetupContextMenu detaches
        /// these same instances and reattaches the one that fits the row, so a menu item's action
        /// can change without creating new items.
        /// </summary>
        protected EventHandler m_RemoveHwBpEvent;
        protected EventHandler m_EnableHwBpEvent;
        protected EventHandler m_DisableHwBpEvent;
        protected EventHandler m_InsertSwBpEvent;
        protected EventHandler m_RemoveSwBpEvent;
        protected EventHandler m_EnableSwBpEvent;
        protected EventHandler m_DisableSwBpEvent;

        /// <summary>
        /// Menu items are kept as fields so SetupContextMenu can change their text, shortcut,
        /// enabled state and click handler after InitContextMenu creates them.
        /// </summary>
        protected MenuItem m_miDisplayOpcode;
        protected MenuItem m_miInsertHWBP;
        protected MenuItem m_miEnableHWBP;
        protected MenuItem m_miInsertSWBP;
        protected MenuItem m_miEnableSWBP;
        protected MenuItem m_miStepInto;
        protected MenuItem m_miStepOver;
        protected MenuItem m_miJumpRip;
        protected MenuItem m_miRunToCursor;

        /// <summary>
        /// The controller passed to the constructor, cast to the disassembly type. The base form
        /// receives only its MemDumpController.
        /// </summary>
        private MemDisasmController m_controller;
        /// <summary>
        /// Grid row recorded by SetupContextMenu from the current cell. All breakpoint and
        /// run-to-cursor handlers act on this row, so it is the row that was current when the menu
        /// was last set up.
        /// </summary>
        protected int m_bpRow;

        /// <summary>
        /// Longest text lengths seen in the opcode, mnemonic and code columns. RefreshGrid resets
        /// them to the header text lengths, and SetupGridBuf raises them cell by cell.
        /// </summary>
        protected int m_maxOpcodeTextLen = 0;
        protected int m_maxMnemonicTextLen = 0;
        protected int m_maxCodeTextLen = 0;
        /// <summary>
        /// Whether the opcode column is visible; when false, SetColWidth gives column 3 a width of
        /// 0. It is toggled from the context menu and restored from DisasmFormData.
        /// </summary>
        protected bool m_displayOpcode = true;
        #endregion
        #region Constructors
        /// <summary>
        /// Performs no setup of its own.
        /// </summary>
        public DisassemblyForm()
        {
        }
        /// <summary>
        /// Only the main disassembly feature loads the auto-track setting from the property page.
        /// The change handler is then called directly, so the menu and grid match the checkbox even
        /// if assigning Checked raised no change event.
        /// </summary>
        public DisassemblyForm(string featureName, IHDTController controller)
            : base(featureName, controller)
        {
            if (featureName == FeatureNames.DisassemblyForm) {
                this.chkBoxAutoTrack.Checked = Functions.HDTProperties.PropertyPage.GetBool(featureName, "Auto Track rIP");
                chkBoxAutoTrack_CheckedChanged(this.chkBoxAutoTrack, new EventArgs());
            }
        }
        #endregion
        #region Methods
        // overrides
        #region public
        #endregion

        #region protected
        protected override void Init(string featureName, IHDTController controller)
        {
            // The cast throws if the controller is not a MemDisasmController. It has to come
            // before base.Init, which is handed the inner memory-dump controller.
            this.m_controller = (MemDisasmController)controller;

            base.Init(featureName, this.m_controller.MemDumpController);

            // remove row header from grid
            this.GridMemData.Rows.Hidden[0] = false;
            // With column 0 hidden, the visible content starts at column 1, the breakpoint column.
            this.GridMemData.Cols.Hidden[0] = true;

            // add header row to grid
            this.GridMemData.RowCount = 1;
            // The header texts below sit in columns 1 to 6, the same numbering that SetColWidth
            // and SetupGridBuf use.
            this.GridMemData.ColCount = this.m_controller.GetNumCols();

            // The address input does not follow the display-size setting. SetReaderMode and
            // SetFullMode assign this again after their base calls.
            this.MemAddrInput.UseDisplaySize = false;

            this.GridMemData[0, 1].Text = "BP";
            this.GridMemData[0, 2].Text = "Address";
            this.GridMemData[0, 3].Text = "Opcodes";
            this.GridMemData[0, 4].Text = "Mnemonic";
            this.GridMemData[0, 5].Text = "Code";
            this.GridMemData[0, 6].Text = "Size";

            // Closing the Size combo drop-down re-disassembles the program starting from that row.
            this.GridMemData.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(GridMemData_CurrentCellCloseDropDown);

            // cs:rip pts to diff address
            this.m_controller.OnBreakpointColChanged += new DisasmController.BPColChangedDelegate(m_controller_OnBreakpointColChanged);
            // The breakpoint-column handler is attached before SetupCSrIPChangedEvent is called.
            this.m_controller.SetupCSrIPChangedEvent();

            // These delegates must exist before InitContextMenu runs, because the breakpoint menu
            // items are constructed with these fields as their click handlers.
            this.m_InsertHwBpEvent = new System.EventHandler(this.menuItemInsertHwBp_Click);
            this.m_RemoveHwBpEvent = new System.EventHandler(this.menuItemRemoveHwBp_Click);
            this.m_EnableHwBpEvent = new System.EventHandler(this.menuItemEnableHwBp_Click);
            this.m_DisableHwBpEvent = new System.EventHandler(this.menuItemDisableHwBp_Click);

            this.m_InsertSwBpEvent = new System.EventHandler(this.menuItemInsertSwBp_Click);
            this.m_RemoveSwBpEvent = new System.EventHandler(this.menuItemRemoveSwBp_Click);
            this.m_EnableSwBpEvent = new System.EventHandler(this.menuItemEnableSwBp_Click);
            this.m_DisableSwBpEvent = new System.EventHandler(this.menuItemDisableSwBp_Click);

            // Repurposes base-form controls: the button opens the breakpoints feature, and the
            // checkbox toggles tracking of CS:rIP.
            this.buttonFillMem_Breakpoints.Text = "Breakpoints";
            this.chkBoxAutoTrack.Visible = true;
            this.chkBoxAutoTrack.Text = "Auto Track CS:rIP";

            // Runs last because it reads m_readerMode and m_refresh and uses the handler fields
            // set above.
            this.InitContextMenu();
        }
        /// <summary>
        /// Builds the initial menu in a fixed order: opcode toggle, then breakpoint items, then
        /// execution items, with separators between groups. SetupContextMenu later rewrites the
        /// text and handlers of the breakpoint items for each row.
        /// </summary>
        protected virtual void InitContextMenu()
        {
            this.m_miDisplayOpcode = new MenuItem("Display Opcode Column", new System.EventHandler(this.menuItemDisplayOpcode_Click));
            this.m_miDisplayOpcode.Shortcut = Shortcut.AltF3;
            this.m_miDisplayOpcode.Checked = this.m_displayOpcode;
            this.contextMenu1.MenuItems.Add(this.m_miDisplayOpcode);
            this.contextMenu1.MenuItems.Add(new MenuItem("-"));
           
            this.m_miInsertHWBP = new MenuItem("Insert HW Breakpoint", (EventHandler)this.m_InsertHwBpEvent);
            this.m_miInsertHWBP.Shortcut = Shortcut.F9;
            this.contextMenu1.MenuItems.Add(this.m_miInsertHWBP);

            this.m_miEnableHWBP = new MenuItem("Enable HW Breakpoint", (EventHandler)this.m_EnableHwBpEvent);
            this.m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
            this.contextMenu1.MenuItems.Add(this.m_miEnableHWBP);

            this.m_miInsertSWBP = new MenuItem("Insert SW Breakpoint", (EventHandler)this.m_InsertSwBpEvent);
            this.m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
            this.contextMenu1.MenuItems.Add(this.m_miInsertSWBP);

            this.m_miEnableSWBP = new MenuItem("Enable SW Breakpoint", (EventHandler)this.m_EnableSwBpEvent);
            this.m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
            this.contextMenu1.MenuItems.Add(this.m_miEnableSWBP);
            this.contextMenu1.MenuItems.Add(new MenuItem("-"));

            this.m_miStepInto = new MenuItem("Step Into (Single Step)", new System.EventHandler(this.menuItemStepInto_Click));
            this.m_miStepInto.Shortcut = Shortcut.F8;
            this.contextMenu1.MenuItems.Add(this.m_miStepInto);

            this.m_miStepOver = new MenuItem("Step Over", new System.EventHandler(this.menuItemStepOver_Click));
            this.m_miStepOver.Shortcut = Shortcut.AltF10;
            this.contextMenu1.MenuItems.Add(this.m_miStepOver);

            this.m_miJumpRip = new MenuItem("Jump rIP to Next Row", new System.EventHandler(this.menuItemJumpRIP_Click));
            this.contextMenu1.MenuItems.Add(this.m_miJumpRip);

            this.m_miRunToCursor = new MenuItem("Run to Cursor", new System.EventHandler(this.menuItemRunToCursor_Click));
            this.m_miRunToCursor.Shortcut = Shortcut.F7;
            this.contextMenu1.MenuItems.Add(this.m_miRunToCursor);

            // In reader mode, or when refresh is off, every item that acts on the target starts
            // disabled. Only the opcode-column toggle stays usable.
            if (this.m_readerMode || !this.m_refresh)
            {
                this.m_miInsertHWBP.Enabled = false;
                this.m_miEnableHWBP.Enabled = false;
                this.m_miInsertSWBP.Enabled = false;
                this.m_miEnableSWBP.Enabled = false;
                this.m_miStepInto.Enabled = false;
                this.m_miStepOver.Enabled = false;
                this.m_miJumpRip.Enabled = false;
                this.m_miRunToCursor.Enabled = false;
            }
        }
        protected override void UpdateInputAttributes()
        {
            base.UpdateInputAttributes();

            // After the base refresh, the controller is pointed at the core selected in the
            // address input. The DB-ready check in JTagOperation_OnDBReadyAssertedAll reads
            // m_controller.core.
            m_controller.core = this.MemAddrInput.core;
        }
        protected override void RefreshGrid(int numRows, int numCols)
        {
            // Ignores its arguments and always passes the controller's current row and column
            // counts to the base refresh.
            base.RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());

            //store widths of cells to find max text later and use it for column width
            m_maxMnemonicTextLen = this.GridMemData[0, 4].Text.Length;
            // Reset after the base refresh to the header text lengths: 8 for "Mnemonic", 7 for
            // "Opcodes", 4 for "Code". Cell fills then compare against at least the header length.
            m_maxOpcodeTextLen = this.GridMemData[0, 3].Text.Length;
            m_maxCodeTextLen = this.GridMemData[0, 5].Text.Length;
        }
        protected override void SetReaderMode()
        {
            // Assigns UseDisplaySize after the base mode switch so false is its final value, then
            // rebuilds the controller's instruction list.
            base.SetReaderMode();
            this.MemAddrInput.UseDisplaySize = false;

            m_controller.InitInstrList();
        }
        protected override void SetFullMode()
        {
            // Same sequence as SetReaderMode, for full mode.
            base.SetFullMode();
            this.MemAddrInput.UseDisplaySize = false;

            m_controller.InitInstrList();
        }
        /// <summary>
        /// Sets a fixed pixel width per column. Column 0, which is hidden, and any column above 6
        /// are left unchanged.
        /// </summary>
        protected override void SetColWidth(int col)
        {
            if(0 >= col) {
                return;
            }

            if(1 == col) {
                this.GridMemData.ColWidths[col] = 22;
                return;
            }
            else if(2 == col) {
                // The address column scales with the controller's address text length. For
                // example, 16 characters gives 16 * 9 = 144 pixels.
                int textLen = m_controller.GetTextLength(col);
                this.GridMemData.ColWidths[col] = textLen * 9;
                return;
            }
            else if(3 == col) {
                // The opcode column is hidden by giving it width 0 rather than hiding the column.
                if(this.m_displayOpcode) {
                    this.GridMemData.ColWidths[col] = 200;
                }
                else {
                    this.GridMemData.ColWidths[col] = 0;
                }
                return;
            }
            else if(4 == col) {
                this.GridMemData.ColWidths[col] = 70;
                return;
            }
            else if(5 == col) {
                this.GridMemData.ColWidths[col] = 180;
                return;
            }
            else if(6 == col) {
                this.GridMemData.ColWidths[col] = 40;
            }
        }
        protected void SetBpCell(GridStyleInfo cell, int row, UInt64 csripAddress)
        {
            // In reader mode no icon is drawn and the cell keeps the default type given to it by
            // SetupGridBuf.
            if(m_readerMode) {
                return;
            }

            cell.CellType = GridCellTypeName.Static;
            cell.ImageList = imageBPIcons;
            // The controller picks the icon from the row, the auto-track state and the current
            // CS:rIP address.
            cell.ImageIndex = m_controller.GetBPIconIndex(row, this.chkBoxAutoTrack.Checked, csripAddress);
        }
        /// <summary>
        /// Fills the data buffer for the visible rows. Grid row r maps to buffer row r - 1 -
        /// TopRow; for TopRow 0, grid row 1 lands in buffer row 0. Grid column c is stored in
        /// buffer column c - 1. Rows beyond the controller's row count are not written.
        /// </summary>
        protected void SetupGridBuf(GridDataBuffer gridData, DisasmController controller)
        {
            UInt64 csripAddress;
            UInt64 runAddress = 0;
            UInt64 ripAddress = 0;

            // The CS:rIP address is computed once per fill and shared by every breakpoint cell.
            // The two ref outputs are not used further here.
            csripAddress = controller.GetCSrIPAddress(m_controller.AddressType, ref runAddress, ref ripAddress);

            // Starts one row below TopRow because row 0 is the header.
            for(int r = gridData.TopRow + 1; r <= gridData.BottomRow && r <= controller.GetNumRows(); ++r) {
                for(int c = 1; c <= gridData.Buffer.GetLength(1); ++c) {

                    // call setColWidth only once
                    if(r == gridData.TopRow + 1) {
                        // Widths are set only while processing the first data row, so each column
                        // is sized once per fill.
                        SetColWidth(c);
                    }
                    GridStyleInfo cell = new GridStyleInfo();

                    // Each cell gets a fresh style with thin dim-gray bottom and right borders,
                    // which draw the grid lines.
                    cell.Borders.Bottom = new GridBorder(GridBorderStyle.Solid, Color.DimGray, GridBorderWeight.Thin);
                    cell.Borders.Right = new GridBorder(GridBorderStyle.Solid, Color.DimGray, GridBorderWeight.Thin);

                    if(c == 1) {
                        SetBpCell(cell, r, csripAddress);
                    }
                    else if(c == 2) {
                        // address
                        HDTGridControl.SetCellProperties(cell, null);
                        // The address is shown with the input's mask and is read-only on an
                        // inactive-border background, like the mnemonic and code cells.
                        cell.MaskEdit.Mask = MemAddrInput.AddrMask;
                        cell.CellValue = controller.GetAddrStr(r, -1);
                        cell.ReadOnly = true;
                        cell.BackColor = Color.FromKnownColor(KnownColor.InactiveBorder);
                    }
                    else if(c == 3) {
                        // opcode
                        HDTGridMultiByteObject grid = new HDTGridMultiByteObject(controller.GetOpcodeCellData(r), " ");
                        // The opcode bytes can be edited as a space-separated multi-byte object,
                        // and edits are routed to gridMemObj_OnDataChanged. In reader mode the
                        // cell is read-only.
                        grid.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridMemObj_OnDataChanged);
                        HDTGridControl.SetCellProperties(cell, grid);

                        if(controller.ReaderMode) {
                            cell.ReadOnly = true;
                        }
                        // Keeps the longest opcode string seen so far in this fill.
                        if(m_maxOpcodeTextLen < (cell.CellValue as string).Length) {
                            m_maxOpcodeTextLen = (cell.CellValue as string).Length;
                        }
                    }
                    else if(c == 4) {
                        // mnemonic
                        HDTGridControl.SetCellProperties(cell, null);

                        string strWarning = "";
                        string strMnemonic = "";
                        strMnemonic = (string)controller.GetMnemonicOpStr(r);

                        cell.CellValue = strMnemonic;
                        cell.ReadOnly = true;
                        cell.BackColor = Color.FromKnownColor(KnownColor.InactiveBorder);

                        // The mnemonic text colour follows the validity status of the row's
                        // column-3 hex data, which is the opcode bytes. The warning text is
                        // discarded.
                        VALUE_STATUS dataValid = controller.GetHexDataStr(r, 3, ref strWarning);
                        SetTextColor(cell, dataValid);

                        if(m_maxMnemonicTextLen < (cell.CellValue as string).Length) {
                            m_maxMnemonicTextLen = (cell.CellValue as string).Length;
                        }
                    }
                    else if(c == 5) {
                        // code
                        HDTGridControl.SetCellProperties(cell, null);

                        string strWarning = "";
                        string strCode = "";
                        strCode = (string)controller.GetMnemonicCodeStr(r);

                        cell.CellValue = strCode;
                        cell.ReadOnly = true;
                        cell.BackColor = Color.FromKnownColor(KnownColor.InactiveBorder);

                        // Uses the same opcode-column status as the mnemonic cell, so both columns
                        // are coloured alike.
                        VALUE_STATUS dataValid = controller.GetHexDataStr(r, 3, ref strWarning);
                        SetTextColor(cell, dataValid);

                        if(m_maxCodeTextLen < (cell.CellValue as string).Length) {
                            m_maxCodeTextLen = (cell.CellValue as string).Length;
                        }
                    }
                    else if(c == 6) {
                        // size
                        cell.CellType = GridCellTypeName.ComboBox;
                        // The Size column is a combo box restricted to the controller's list.
                        // Closing its drop-down re-disassembles the program from that row via
                        // GridMemData_CurrentCellCloseDropDown.
                        cell.ChoiceList = controller.GetCodeSizeList();
                        cell.ExclusiveChoiceList = true;

                        string strCodeSize = "";
                        strCodeSize = controller.GetCodeSize(r).ToString();
                        cell.CellValue = strCodeSize;
                    }
                    cell.HorizontalAlignment = GridHorizontalAlignment.Center;
                    // Each cell is centred before it is stored at its buffer position.
                    gridData.Buffer[r - 1 - gridData.TopRow, c - 1] = cell;
                }
            }
        }
        #endregion
        #region public
        /// <summary>
        /// Override that fills the buffer through SetupGridBuf, using this form's disassembly
        /// controller.
        /// </summary>
        public override void GetGridBuf(GridDataBuffer gridData)
        {
            SetupGridBuf(gridData, m_controller);
        }
        #endregion
        #region protected
        protected override void AutoRefresh(LANLETRA.HDT.Functions.Memory.IMemoryController controller, string segRegId, string offsRegId)
        {
            base.AutoRefresh(controller, segRegId, offsRegId);
        }
        protected override void jtagLib_OnSingleStep(object sender, LANLETRA.HDT.Functions.JTAG.JTagArgs e)
        {
            // Each single-step event refreshes with the same register identifier strings that the
            // DB-ready and auto-track handlers pass.
            AutoRefresh(m_controller, "200000000E1", "10000000009");
        }
        protected override void JTagOperation_OnDBReadyAssertedAll(LANLETRA.HDT.Functions.JTAG.DBReadyState state)
        {
            // Refreshes when all DB-ready signals are high, or when the controller's own core
            // reports ready. The null checks guard only the second condition, so m_controller must
            // be set by the time ALL_HIGH arrives.
            if(state == LANLETRA.HDT.Functions.JTAG.DBReadyState.ALL_HIGH || 
                (m_controller != null && m_controller.core != null && m_controller.core.DBReadyState)) {
                // The temporary hardware breakpoint is cleared before the refresh reads the
                // target.
                m_controller.RemoveTempHwBp();
                AutoRefresh(m_controller, "200000000E1", "10000000009");
            }
        }
        /// <summary>
        /// Empty override: the base form's grid resizing is not performed for this form.
        /// </summary>
        protected override void ResizeGridMemData()
        {

        }
        protected override void SetupContextMenu()
        {
            // In reader mode the items keep the state InitContextMenu gave them, and m_bpRow is
            // not updated.
            if(m_readerMode) {
                return;
            }

            // row in grid
            m_bpRow = this.GridMemData.CurrentCell.RowIndex;

            bool isEnabled = false;
            // For physical addresses, all breakpoint, step-over and run-to-cursor items are
            // disabled. Single step and jump rIP remain available only while auto track is on. The
            // early return leaves the breakpoint handlers unchanged.
            if(ADDRESS_TYPE.PHYSICAL == m_controller.AddressType) {
                this.m_miInsertHWBP.Enabled = false;
                this.m_miEnableHWBP.Enabled = false;
                this.m_miInsertSWBP.Enabled = false;
                this.m_miEnableSWBP.Enabled = false;
                this.m_miStepOver.Enabled = false;
                this.m_miRunToCursor.Enabled = false;
                if(this.chkBoxAutoTrack.Checked) {
                    this.m_miJumpRip.Enabled = true;
                    this.m_miStepInto.Enabled = true;
                    this.m_miStepInto.Shortcut = Shortcut.F8;
                }
                else {
                    this.m_miJumpRip.Enabled = false;
                    this.m_miStepInto.Enabled = false;
                }
                return;
            }
            else {
                // For other address types, step into, step over, run to cursor and jump rIP all
                // follow the auto-track checkbox.
                if(this.chkBoxAutoTrack.Checked) {
                    this.m_miStepInto.Enabled = true;
                    this.m_miStepOver.Enabled = true;
                    this.m_miRunToCursor.Enabled = true;
                    this.m_miJumpRip.Enabled = true;
                    this.m_miStepInto.Shortcut = Shortcut.F8;
                    this.m_miStepOver.Shortcut = Shortcut.AltF10;
                    this.m_miRunToCursor.Shortcut = Shortcut.F7;
                }
                else {
                    this.m_miStepInto.Enabled = false;
                    this.m_miStepOver.Enabled = false;
                    this.m_miRunToCursor.Enabled = false;
                    this.m_miJumpRip.Enabled = false;
                }


                // Every possible handler is detached before the matching one is attached, so each
                // item ends with at most one click handler. Removing a handler that is not
                // attached has no effect.
                this.m_miInsertHWBP.Click -= this.m_InsertHwBpEvent;
                this.m_miInsertHWBP.Click -= this.m_RemoveHwBpEvent;
                this.m_miEnableHWBP.Click -= this.m_EnableHwBpEvent;
                this.m_miEnableHWBP.Click -= this.m_DisableHwBpEvent;
                this.m_miInsertSWBP.Click -= this.m_InsertSwBpEvent;
                this.m_miInsertSWBP.Click -= this.m_RemoveSwBpEvent;
                this.m_miEnableSWBP.Click -= this.m_EnableSwBpEvent;
                this.m_miEnableSWBP.Click -= this.m_DisableSwBpEvent;

                // - hw bp
                if(m_controller.IsHwBpSet(m_bpRow, ref isEnabled)) {
                    this.m_miInsertHWBP.Enabled = true;
                    this.m_miInsertHWBP.Text = "Remove HW Breakpoint";
                    this.m_miInsertHWBP.Shortcut = Shortcut.F9;
                    this.m_miInsertHWBP.Click += this.m_RemoveHwBpEvent;

                    this.m_miEnableHWBP.Enabled = true;
                    this.m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
                    if(isEnabled) {
                        this.m_miEnableHWBP.Text = "Disable HW Breakpoint";
                        this.m_miEnableHWBP.Click += this.m_DisableHwBpEvent;
                    }
                    else {
                        this.m_miEnableHWBP.Text = "Enable HW Breakpoint";
                        this.m_miEnableHWBP.Click += this.m_EnableHwBpEvent;
                    }
                }
                else {
                    // With no hardware breakpoint on the row, the first item inserts one, and the
                    // enable item stays disabled with no handler attached.
                    this.m_miInsertHWBP.Enabled = true;
                    this.m_miInsertHWBP.Text = "Insert HW Breakpoint";
                    this.m_miInsertHWBP.Shortcut = Shortcut.F9;
                    this.m_miInsertHWBP.Click += this.m_InsertHwBpEvent;

                    this.m_miEnableHWBP.Enabled = false;
                    this.m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
                }

                // - sw bp
                if(m_controller.IsSwBpSet(m_bpRow, ref isEnabled)) {
                    this.m_miInsertSWBP.Enabled = true;
                    this.m_miInsertSWBP.Text = "Remove SW Breakpoint";
                    this.m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
                    this.m_miInsertSWBP.Click += this.m_RemoveSwBpEvent;

                    this.m_miEnableSWBP.Enabled = true;
                    this.m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
                    if(isEnabled) {
                        this.m_miEnableSWBP.Text = "Disable SW Breakpoint";
                        this.m_miEnableSWBP.Click += this.m_DisableSwBpEvent;
                    }
                    else {
                        this.m_miEnableSWBP.Text = "Enable SW Breakpoint";
                        this.m_miEnableSWBP.Click += this.m_EnableSwBpEvent;
                    }
                }
                else {
                    this.m_miInsertSWBP.Enabled = true;
                    this.m_miInsertSWBP.Text = "Insert SW Breakpoint";
                    this.m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
                    this.m_miInsertSWBP.Click += this.m_InsertSwBpEvent;

                    this.m_miEnableSWBP.Enabled = false;
                    this.m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
                }
            }
        }
        public override void LoadFormData()
        {
            base.LoadFormData();

            // After the base load, the grid is rebuilt using the controller's counts.
            RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
        }
        protected override void buttonFillMem_Breakpoints_Click(object sender, EventArgs e)
        {
            // Opens the breakpoints feature. If that feature exposes a feature controller, it is
            // given this form's selected node and core so it works on the same target.
            System.Windows.Forms.Form feature = HDTGlobals.HDTApplication.CreateFeature(FeatureNames.BreakpointsForm, true);
            if(feature is IHDTFeatureController) {
                (feature as IHDTFeatureController).HDTFeatureController.SetNodeCore(
                    this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore());
            }
        }
        #endregion
        #region Event handlers
        #endregion
        #region private
        #endregion
        #endregion Methods

        protected void menuItemDisplayOpcode_Click(object sender, System.EventArgs e)
        {
            // Flips the check mark and copies it into m_displayOpcode. The refresh then makes
            // SetColWidth apply width 200 or 0 to column 3.
            this.m_miDisplayOpcode.Checked = !this.m_miDisplayOpcode.Checked;
            this.m_displayOpcode = this.m_miDisplayOpcode.Checked;

            RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
        }
        #region context menu event handlers
        private void menuItemInsertHwBp_Click(object sender, EventArgs e)
        {
            // Each breakpoint handler acts on m_bpRow and then reruns SetupContextMenu, so the
            // text and handler change with the new state, for example from Insert to Remove.
            this.m_controller.InsertHwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemRemoveHwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.RemoveHwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemEnableHwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.EnableHwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemDisableHwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.DisableHwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemInsertSwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.InsertSwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemRemoveSwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.RemoveSwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemEnableSwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.EnableSwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        private void menuItemDisableSwBp_Click(object sender, EventArgs e)
        {
            this.m_controller.DisableSwBp(this.m_bpRow);
            this.SetupContextMenu();
        }
        protected void menuItemStepInto_Click(object sender, System.EventArgs e)
        {
            // Step into, step over and jump rIP act on the controller's current position, not on
            // m_bpRow.
            this.m_controller.SingleStep();
        }
        protected void menuItemStepOver_Click(object sender, System.EventArgs e)
        {
            this.m_controller.StepOver();
        }
        protected void menuItemJumpRIP_Click(object sender, System.EventArgs e)
        {
            this.m_controller.JumpRIPToNextRow();
        }
        protected void menuItemRunToCursor_Click(object sender, System.EventArgs e)
        {
            // Runs to the row saved in m_bpRow, which is the row that was current when the menu
            // was last set up.
            this.m_controller.RunToCursor(this.m_bpRow);
        }
        #endregion context menu event handlers

        protected virtual void GridMemData_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
        {
            // get string
            string strEnumSize = FormUtilities.GetComboBoxText(sender);
            // The selected text is parsed as a base-10 integer and cast to CODE_SIZE, so the combo
            // entries must be numeric strings. The grid row becomes a 0-based index by subtracting
            // the header row; row 3 becomes index 2.
            m_controller.DisassembleInstructions(
                this.GridMemData.CurrentCell.RowIndex - 1, 
                (CODE_SIZE)Convert.ToInt32(strEnumSize, 10));

            RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
        }
        // cs:rip pts to diff address
        private void m_controller_OnBreakpointColChanged(int row)
        {
            // While any temporary or jump hardware breakpoint is in use or enabled, the change is
            // ignored and the grid is not redrawn.
            if(m_controller.TempHwBpUsed || m_controller.TempHwBpEnabled ||
                m_controller.TempJumpHwBpUsed || m_controller.TempJumpHwBpEnabled) {
                // this will stay temporary; after step we'll bring it back
                return;
            }
            RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
        }
        protected override void chkBoxAutoTrack_CheckedChanged(object sender, EventArgs e)
        {
            // The menu is updated first. Turning tracking on reads from the target through
            // AutoRefresh; turning it off only redraws the grid from current data.
            SetupContextMenu();
            if(this.chkBoxAutoTrack.Checked) {
                // bypass core.DBReadyState check inside AutoRefreshEvent
                AutoRefresh(m_controller, "200000000E1", "10000000009");
            }
            else {
                RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
            }
        }
        #region hdtFeatureController1 button event handlers
        protected override void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            // Reads only when VerifyRefresh allows it. The core is updated from the address input
            // before ReadTarget, so the read uses the selected core. A failed read shows the
            // memory-dump controller's message, and UpdateThingsAfterRead still runs.
            if(FormUtilities.VerifyRefresh(hdtFeatureController1)) {
                UpdateInputAttributes();

                bool success = m_controller.ReadTarget();
                if(!success) {
                    MessageBox.Show(m_controller.MemDumpController.ErrorMessage);
                }
                UpdateThingsAfterRead();
            }
        }
        protected override void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            // Writes pending edits to the target, redraws the grid, then disables the
            // write-changes button until new edits are made.
            m_controller.WriteChangesToTarget();
            this.GridMemData.Refresh();
            this.hdtFeatureController1.WriteChangeEnabled = false;
        }
        #endregion hdtFeatureController1 button event handlers
        #region grid event handlers
        #region disasm specific

        protected override void GridMemData_CurrentCellKeyPress(object sender, KeyPressEventArgs e)
        {
            GridTextBoxCellRenderer curTextRenderer = null;
            // Only text-box cells are handled. A key press in the mnemonic column sends the
            // current cell to the opcode column of the next row.
            if (this.GridMemData.CurrentCell.Renderer is GridTextBoxCellRenderer)
            {
                curTextRenderer = (GridTextBoxCellRenderer)this.GridMemData.CurrentCell.Renderer;
            }
            if (curTextRenderer == null)
            {
                return;
            }
            else
            {
                int selectionStart = curTextRenderer.TextBox.SelectionStart;
            }
            if (this.GridMemData.CurrentCell.ColIndex == 4)
            {
                this.GridMemData.CurrentCell.MoveTo(this.GridMemData.CurrentCell.RowIndex + 1, 3);
            }
        }
        protected override void GridMemData_CurrentCellMoved(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellMovedEventArgs e)
        {
            // Keeps the current cell out of the mnemonic column: landing there moves it to the
            // opcode column of the following row.
            if (this.GridMemData.CurrentCell.ColIndex == 4)
            {
                this.GridMemData.CurrentCell.MoveTo(this.GridMemData.CurrentCell.RowIndex + 1, 3);
            }
        }
        protected override void GridMemData_CurrentCellActivated(object sender, EventArgs e)
        {
            // When refresh is on, each activation updates the page-info label for the cell and
            // rebuilds the menu, which also records m_bpRow.
            if(this.m_refresh) {
                this.labelAddrPageInfo.Text =
                    this.m_controller.GetAddrPageInfo(
                        this.GridMemData.CurrentCell.RowIndex, this.GridMemData.CurrentCell.ColIndex);

                this.SetupContextMenu();
            }
        }
        #endregion disasm sepcific
        #endregion
        /// <summary>
        /// Sets sizes, names and visibility of inherited controls, and loads the breakpoint icon
        /// list from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DisassemblyForm));
            ((System.ComponentModel.ISupportInitialize)(this.GridMemData)).BeginInit();
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(776, 24);
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.MemAddrInput.Name = "MemAddrInput";
            this.GridMemData.Name = "GridMemData";
            this.GridMemData.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.GridMemData.Properties.RowHeaders = false;
            this.GridMemData.Size = new System.Drawing.Size(776, 176);
            this.labelAddrPageInfo.Name = "labelAddrPageInfo";
            this.labelAddrPageInfo.Size = new System.Drawing.Size(776, 28);
            this.imageBPIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBPIcons.ImageStream")));
            this.buttonFillMem_Breakpoints.Location = new System.Drawing.Point(568, 0);
            this.buttonFillMem_Breakpoints.Name = "buttonFillMem_Breakpoints";
            this.chkBoxAutoTrack.Location = new System.Drawing.Point(568, 24);
            this.chkBoxAutoTrack.Name = "chkBoxAutoTrack";
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(776, 317);
            this.Name = "DisassemblyForm";
            ((System.ComponentModel.ISupportInitialize)(this.GridMemData)).EndInit();

        }
        public override FormDataObject FormData
        {
            get
            {
                // Captures the address input data, the controller data cast to MDControllerData,
                // and both form flags.
                DisasmFormData formData = new DisasmFormData(this);
                formData.m_memAddrInputData = MemAddrInput.GetControlData();
                formData.m_MDControllerData = (MDController.MDControllerData)m_controller.ControllerData;
                formData.m_autoTrackrIP = this.chkBoxAutoTrack.Checked;
                formData.m_displayOpcode = this.m_displayOpcode;
                return formData;
            }
            set
            {
                // Accepts a DisasmFormData or a plain memory-dump snapshot; any other value is
                // ignored.
                if(value is DisasmFormData || value is MemDumpFormData) {
                    DisasmFormData formData = null;
                    if(value is DisasmFormData) {
                        formData = value as DisasmFormData;
                    }
                    else {
                        // For a memory-dump snapshot, a new DisasmFormData for this form is
                        // created and applied after the snapshot. The new object's fields, not the
                        // snapshot's, feed the steps below.
                        formData = new DisasmFormData(this);
                        SetFormData(value as MemDumpFormData);
                        // not sure what the memdump portion of the object was registering on
                        SetFormData(formData);
                    }
                    if(formData.m_memAddrInputData != null) {
                        this.MemAddrInput.SetControlData(formData.m_memAddrInputData);
                    }
                    // The mode is chosen from the restored controller's ReaderMode. Full mode
                    // turns refresh on before SetFullMode.
                    m_controller.ControllerData = formData.m_MDControllerData;
                    if(m_controller.ReaderMode) {
                        SetReaderMode();
                    }
                    else {
                        m_refresh = true;
                        SetFullMode();
                    }

                    // The flags and the breakpoint event registration are applied only for
                    // DisasmFormData, after the mode switch. A memory-dump snapshot keeps the
                    // form's current flags.
                    if(value is DisasmFormData) {
                        // done last to overwrite whatever may be saved from past
                        this.chkBoxAutoTrack.Checked = formData.m_autoTrackrIP;
                        m_displayOpcode= formData.m_displayOpcode;
                        this.m_miDisplayOpcode.Checked = m_displayOpcode;
                        m_controller.RegisterBpChangedEvents();
                    }

                    // The final refresh uses the restored controller counts and the opcode flag.
                    RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
                }
            }
        }
        
        #region IHDTDockStateChanged Members
        public void FloatStateChanged(bool isFloating)
        {
            // The auto-track checkbox can be used only while docked. Its checked value is left as
            // it is.
            if(isFloating) {
                this.chkBoxAutoTrack.Enabled = false;
            }
            else {
                this.chkBoxAutoTrack.Enabled = true;
            }
        }
        #endregion

        #region IPollDBReady Members
        public bool PollDBReady
        {
            get
            {
                // Polling is requested exactly when auto track is checked. The setter ignores the
                // assigned value.
                if(chkBoxAutoTrack.Checked) {
                    return (true);
                }
                return (false);
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Always reports false, and its setter ignores the assigned value.
        /// </summary>
        private bool PollDBReadyButtonChecked
        {
            set
            {
                
            }
            get
            {
                return false;
            }
        }

        #endregion
    }
}
