/*
 * Lets the user specify a memory region in an eight-column, three-row grid and builds
 * SPBMemDisasmObj instances from it. The address type picks the layout. Physical and Linear use a
 * plain offset field. Logical uses a segment:offset field. Index and its CS:rIP and SS:RSP presets
 * also enable row 2, where a segment register, an offset register, a +/- sign and a constant are
 * combined into the address. Register lists and edit masks come from the Core handed to the core
 * setter or Init, so Init must run before the grid or any value property is used. Grid events
 * reach HandleComboBoxSel and UpdateAddrField, which keep the address text, the register indices
 * and m_IndexAddrType consistent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.Collections.Specialized;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for MemoryAddressInput.
	/// </summary>
	public class MemoryAddressInput : System.Windows.Forms.UserControl, IHDTCopyPaste
	{
		private const string COLON_STR	= ":";

		/// <summary>
		/// Row 1 layout: address label, then the address cell (merged over columns 2–4), the type
		/// label (merged 5–7) and the type combo in column 8.
		/// </summary>
		private const int COL_ADDR_LABEL		= 1;
		private const int COL_ADDR				= 2;
		private const int COL_ADDR_TYPE_LABEL	= 5;
		private const int COL_ADDR_TYPE			= 8;

		/// <summary>
		/// Row 2 layout. COL_SEGMENT equals COL_ADDR, so the segment register combo in row 2 shares
		/// column 2 with the address cell, which GetSegOffsStrs reads in row 1.
		/// </summary>
		private const int COL_SEGMENT_LABEL		= 1;
		private const int COL_SEGMENT			= 2;
		private const int COL_SEG_OFFSET_LABEL	= 3;
		private const int COL_SEG_OFFSET		= 4;
		private const int COL_PLUS_MINUS		= 5;
		private const int COL_OFFSET			= 7;

		/// <summary>
		/// Row 3 layout. COL_DISP_SIZE-2 is the same column as COL_DISP_SIZE_LABEL, and that is the
		/// label cell SetupDisplaySizeField writes.
		/// </summary>
		private const int COL_NUMBYTES_LABEL	= 1;
		private const int COL_NUMBYTES			= 2;
		private const int COL_PHYSTYPE_LABEL	= 3;
		private const int COL_PHYSTYPE_VAL		= 4;
		private const int COL_PHYSTYPE_COMBOBOX	= 5;
		private const int COL_DISP_SIZE_LABEL	= 6;
		private const int COL_DISP_SIZE			= 8;

		private const int ROW_ADDR_TYPE			= 1;
		private const int ROW_INDEX_ADDR		= 2;
		private const int ROW_NUM_BYTES			= 3;

		/// <summary>
		/// Positions line up with ADDRESS_TYPE values: the setter indexes this array with the enum,
		/// and the getter folds every position from Index upward back to INDEX.
		/// </summary>
		private string[] m_AddrTypeStrList	= { "Physical", "Linear", "Logical", "Index", "CS:rIP", "SS:RSP" };
		private DataDisplayType[] m_DisplaySize = { DataDisplayType.DISP_8BIT, DataDisplayType.DISP_16BIT, DataDisplayType.DISP_32BIT, 
													  DataDisplayType.DISP_64BIT, DataDisplayType.DISP_80BIT,  DataDisplayType.DISP_96BIT, DataDisplayType.DISP_128BIT };

		/// <summary>
		/// Register IDs handed to Core.GetRegisterList. Their order fixes what m_SegRegIdx means,
		/// including the preset indices used for CS:rIP and SS:RSP.
		/// </summary>
		private string[] m_SegRegsIdList =	{ 
												"200000000E1",
												"200000000E3",
												"200000000E0",
												"200000000E4",
												"200000000E5",
												"200000000E2"
											};

		/// <summary>
		/// Register IDs handed to Core.GetRegisterList. Their order fixes what m_OffsRegIdx means,
		/// including the presets 9 and 4 set in HandleComboBoxSel.
		/// </summary>
		private string[] m_OffsRegsIdList =	{ 
												"10000000000",
												"10000000003",
												"10000000001",
												"10000000002",
												"10000000004",
												"10000000005",
												"10000000006",
												"10000000007",
												"10000000008",
												"10000000009",
												"1000000000A",
												"1000000000B",
												"1000000000C",
												"1000000000D",
												"1000000000E",
												"1000000000F",
												"10000000010",
												"10000000011",
												"10000000012"
											};

		/// <summary>
		/// The last entry must stay "Auto": the code tests for auto mode by comparing the phys type
		/// cell against m_PhysTypeStrList[Length-1].
		/// </summary>
		private string[] m_PhysTypeStrList	= { "Cache DRAM",   "UnC DRAM",
											  "WrtBk DRAM",    "PCI Bus Mem",
											  "Auto" };
		/// <summary>
		/// Parallel to the first four names, so HandleComboBoxSel indexes it with the combo
		/// position only when that position is below the "Auto" index.
		/// </summary>
		private ulong[]	m_PhysTypeValList	= { 0x240, 0x40, 0x340, 0 };		// "Auto" is not in this list

		/// <summary>
		/// Kept as a field so HandleComboBoxSel can detach and reattach the exact same delegate
		/// while it rewrites the type combo.
		/// </summary>
		private EventHandler m_currentCellChangedEvent = null;

		// Public events
		[Serializable]
		public delegate void DisplaySizeChangeDelegate(MemoryAddressInput sender, DataDisplayType dispSize);
		public event DisplaySizeChangeDelegate OnDisplaySizeChanged;
		
		// Protected variables           
		protected HDTGridControl GridMemAddr;

		private Register[] m_SegRegsList	= null;
		private Register[] m_OffsRegsList	= null;
		private Core m_Core					= null;
		/// <summary>
		/// Positions in m_SegRegsList and m_OffsRegsList, including null entries, not positions in
		/// the combo name lists.
		/// </summary>
		private int m_SegRegIdx				= 0;
		private int m_OffsRegIdx			= 0;
		private SPBMemDisasmObj	m_memObj	= null;
		/// <summary>
		/// True only between SetupIndexAddrFields and DisableIndexAddrFields. SegReg, SegOffsetReg,
		/// ChangeCore and the address-cell edit handler depend on it.
		/// </summary>
		private bool m_IndexAddrType		= false;
		private bool m_UseDisplaySize		= false;
		private int	m_DisplaySizeIdx		= 0;
		/// <summary>
		/// Hex masks derived from the bit width of the first register in each list. The logical
		/// address mask is m_segMask + ":" + m_offsMask.
		/// </summary>
		private string m_segMask			= "";
		private string m_offsMask			= "";

		/// <summary>
		/// Filled by Init with one "&lt;n&gt; bits" string per m_DisplaySize entry, in the same
		/// order, so one index serves both arrays.
		/// </summary>
		private StringCollection m_displaySizeStrList = new StringCollection();

        private System.ComponentModel.Container components = null;

		public MemoryAddressInput()
		{
			this.InitializeComponent();

			// Subscribed here rather than in InitializeComponent so the stored delegate can later
			// be removed and re-added.
			m_currentCellChangedEvent = new EventHandler(this.GridMemAddr_CurrentCellChanged);
			this.GridMemAddr.CurrentCellChanged += this.m_currentCellChangedEvent;
		}

		public bool UseAddressOnly {
			// Any assigned value shrinks the grid to two rows, which drops the byte count, phys
			// type and display size row.
			set { this.GridMemAddr.RowCount = 2; }
		}
		
		public HDTGridControl GridCtrl {
			get { return this.GridMemAddr; }
		}

		/// <summary>
		/// The setter immediately enables or greys out the display size cells. DisplaySize writes
		/// are ignored while that cell is disabled.
		/// </summary>
		public bool UseDisplaySize {
			get { return m_UseDisplaySize; }
			set 
			{ 
				m_UseDisplaySize = value;
				SetupDisplaySizeField();
			}
		}

		public int RowCount {
			get { return this.GridMemAddr.RowCount; }
		}

        /// <summary>
        /// Lists and masks are rebuilt only when a different core is assigned. If a list comes back
        /// empty, the previous mask is kept.
        /// </summary>
        public Core core {
            set {
                if(value != m_Core)
                {
                    m_Core = value;
                    // Uses the getter, which already returns the new m_Core assigned on the line
                    // above.
                    m_SegRegsList = core.GetRegisterList(m_SegRegsIdList);
                    m_OffsRegsList = core.GetRegisterList(m_OffsRegsIdList);
                    if(m_SegRegsList.Length > 0)
                        m_segMask = HDTMaskEdit.GetHexMask(m_SegRegsList[0].ValueSizeInBits);
                    if(m_OffsRegsList.Length > 0)
                        m_offsMask = HDTMaskEdit.GetHexMask(m_OffsRegsList[0].ValueSizeInBits);
                }
            }
            get { return m_Core; }
        }

		/// <summary>
		/// Writing the combo text does not fire the grid event, so the setter calls
		/// HandleComboBoxSel itself to apply the matching layout.
		/// </summary>
		public ADDRESS_TYPE AddrType {		
			set 
			{
				if((int)value < 6)
				{
					this.GridMemAddr[ROW_ADDR_TYPE, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)value];
					this.HandleComboBoxSel(ROW_ADDR_TYPE, COL_ADDR_TYPE, (int)value);
				}
			}
			get 
			{
				int idx = 0;
				for(; idx < m_AddrTypeStrList.Length; idx++)
				{
					if(m_AddrTypeStrList[idx] == GridMemAddr[ROW_ADDR_TYPE, COL_ADDR_TYPE].Text)
						break;
				}

				// Text matching "CS:rIP" or "SS:RSP", or matching no entry at all (idx ends at 6),
				// is reported as INDEX.
				if(idx >= (int)ADDRESS_TYPE.INDEX)
					return ADDRESS_TYPE.INDEX;
				else
					return (ADDRESS_TYPE)idx;
			}
		}

		public string AddrMask {
			get { return this.GridMemAddr[ROW_ADDR_TYPE, COL_ADDR].MaskEdit.Mask; }
		}

		public string SegMask {
			get { return m_segMask; }
		}

		public string PhysAddrMask {
			get { return m_offsMask; }
		}

		public ulong SegValue {
			// Rewrites the address cell, keeping the current offset. A segment part is shown only
			// while AddrMask is the logical segment:offset mask.
			set { UpdateAddrField(value, this.SegOffsetValue, this.AddrMask); }
			get { return GetSegValue(); }
		}

		public ulong SegOffsetValue {
			set { UpdateAddrField(this.SegValue, value, this.AddrMask); }
			get { return GetSegOffsValue(); }
		}

		/// <summary>
		/// Reads return 0 while the constant cell is static, which is the case outside index mode,
		/// or empty. Otherwise the text is parsed as hex.
		/// </summary>
		public ulong OffsetValue {
			set { this.GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text = HDTMaskEdit.MaskData(value.ToString("x"),
														GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask); }
			get 
			{ 
				if(GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].CellType == "Static" ||
					GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text == "")
					return 0;
			
				return Convert.ToUInt64(GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text, 16); 
			}
		}

		/// <summary>
		/// Null unless index mode is active. The register comes from the list position stored in
		/// m_SegRegIdx.
		/// </summary>
		public Register SegReg {
			get 
			{
				if(m_IndexAddrType == false)
					return null;

				if(m_SegRegsList[m_SegRegIdx] != null)
					return (Register)m_SegRegsList[m_SegRegIdx];

				return null;
			}
		}

		public Register SegOffsetReg {
			get 
			{
				if(m_IndexAddrType == false)
					return null;

				if(m_OffsRegsList[m_OffsRegIdx] != null)
					return (Register)m_OffsRegsList[m_OffsRegIdx];

				return null;
			}
		}

		/// <summary>
		/// Stored as masked hex text. For example, the default "200" reads back as 512.
		/// </summary>
		public uint NumOfBytes {
			set { this.GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(value.ToString("x"),
									GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].MaskEdit.Mask); }
			get 
			{
				if(GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text.Length > 0)
					return Convert.ToUInt32(HDTMaskEdit.UnmaskedData(GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text,
									GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].MaskEdit.Mask), 16);

				return 0;
			}
		}

		/// <summary>
		/// When auto mode is on, the assigned value is ignored and the cell keeps showing "Auto".
		/// </summary>
		public ulong PhysTypeVal {
			set { this.SetPhysTypeField(this.AutoPhysType, value); }
			get 
			{
				// "Auto" or an empty cell yields ulong.MaxValue as the auto marker. Otherwise the
				// unmasked text is parsed as hex.
				if(m_PhysTypeStrList[m_PhysTypeStrList.Length-1] == GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text
                    || GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text.Length < 1)
					return ulong.MaxValue;
				else
					return Convert.ToUInt64(HDTMaskEdit.UnmaskedData(GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text,
									GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask), 16);
			}
		}

		public bool AutoPhysType {
			set
			{
				// The cell is retyped first, so that the value written next goes into a cell with
				// the matching type and mask.
				this.SetupPhysTypeField(value);
				this.SetPhysTypeField(value, this.PhysTypeVal);
			}
			get 
			{
				if(m_PhysTypeStrList[m_PhysTypeStrList.Length-1] == GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Values not in m_DisplaySize, and indices beyond the string list, leave the selection
		/// unchanged. The getter returns the last stored index.
		/// </summary>
		public DataDisplayType DisplaySize {
			set 
			{ 
				if(GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].Enabled == false)
					return;

				int idx = 0;
				for(; idx < this.m_DisplaySize.Length; idx++)
				{
					if(m_DisplaySize[idx] == value)
						break;
				}

				if(idx < m_DisplaySize.Length && idx < m_displaySizeStrList.Count)
				{
					GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].Text = m_displaySizeStrList[idx];
					m_DisplaySizeIdx = idx;
				}
			}
			get 
			{ 
				return m_DisplaySize[m_DisplaySizeIdx]; 
			}
		}

		/// <summary>
		/// True for the same register pair that SelectCSrIPAddress and the CS:rIP preset select,
		/// and only while in index mode.
		/// </summary>
		public bool CSrIPSelected {
			get 
			{
				if(AddrType == ADDRESS_TYPE.INDEX && m_SegRegIdx == 0 && m_OffsRegIdx == 9)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Snapshots every field through the public getters into a new object, which replaces
		/// m_memObj. Registers are attached only when requested and only in index mode.
		/// </summary>
		public SPBMemDisasmObj CreateMemObj(bool indexRegs)
		{
			m_memObj = new SPBMemDisasmObj();

            m_memObj.Create(m_Core, SegValue, SegOffsetValue, AddrType, 
							NumOfBytes, AutoPhysType, PhysTypeVal, 
							OffsetValue);

			if(indexRegs == true && m_IndexAddrType == true)
			{
				m_memObj.SegmentReg = SegReg;
				m_memObj.SegOffsetReg = SegOffsetReg;
			}
			else
			{
				m_memObj.SegmentReg = null;
				m_memObj.SegOffsetReg = null;
			}

			return m_memObj; 
		}

		/// <summary>
		/// Same as CreateMemObj, except that UpdateInputAttributes is called instead of Create.
		/// </summary>
		public SPBMemDisasmObj CreateEmptyMemObj(bool indexRegs)
		{
			m_memObj = new SPBMemDisasmObj();

            m_memObj.UpdateInputAttributes(m_Core, SegValue, SegOffsetValue, AddrType, 
										NumOfBytes, AutoPhysType, PhysTypeVal, 
										OffsetValue);

			if(indexRegs == true && m_IndexAddrType == true)
			{
				m_memObj.SegmentReg = SegReg;
				m_memObj.SegOffsetReg = SegOffsetReg;
			}
			else
			{
				m_memObj.SegmentReg = null;
				m_memObj.SegOffsetReg = null;
			}

			return m_memObj; 
		}

		/// <summary>
		/// Builds the editable layout. Properties that read or write cells depend on it having run
		/// with a non-null core.
		/// </summary>
		public void Init(Core core,	bool useDisplaySize)
		{
			// A null core leaves the grid, register lists and display size strings untouched.
			if(core == null)
				return;
			this.core = core;

			this.m_UseDisplaySize = useDisplaySize;
			for(int idx = 0; idx < m_DisplaySize.Length; idx++)
			{
				// "{0:d}" formats the enum's underlying number. The default selection is the
				// DISP_32BIT position.
				m_displaySizeStrList.Add(String.Format("{0:d}", m_DisplaySize[idx]) + " bits");
				if(m_DisplaySize[idx] == DataDisplayType.DISP_32BIT)
					m_DisplaySizeIdx = idx;
			}

			this.GridMemAddr.IgnoreReadOnly = false;

			// Init segment:offset combo type
			GridMemAddr[1, COL_ADDR_TYPE].CellType = "ComboBox";
			GridMemAddr[1, COL_ADDR_TYPE].DataSource = m_AddrTypeStrList;
			// The combo shows "Linear", but it is configured with selection 0. Physical and Linear
			// share the same branch, so both get the offset-only mask and disabled index fields.
			GridMemAddr[1, COL_ADDR_TYPE].Text = m_AddrTypeStrList[1];	//display in linear 
			GridMemAddr[1, COL_ADDR_TYPE].ExclusiveChoiceList = true;	// allow combobox selection only
			this.HandleComboBoxSel(1, COL_ADDR_TYPE, 0);			//change address field to physical

			// Merge cells together 
			this.GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE, COL_ADDR, ROW_ADDR_TYPE, 4));
			// Merges cells so that the address type label, the +/- button and the constant each
			// span two or more columns, matching the column constants above.
			this.GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE, 5, ROW_ADDR_TYPE, 7));
			this.GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(2, 5, 2, 6));
			this.GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(2, 7, 2, 8));
			
			// Init 'Number of Bytes' field
			GridMemAddr.AddHDTTextBox(ROW_NUM_BYTES, COL_NUMBYTES);
			GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].MaskEdit.Mask = HDTMaskEdit.GetHexMask(32);
			// An empty cell defaults to hex "200", which NumOfBytes reads as 512. Any existing
			// text is re-masked to the 32-bit hex mask.
			if(GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text == "")
				GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text = HDTMaskEdit.MaskData("200",
								GridMemAddr[3, 2].MaskEdit.Mask);
			else
				GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text,
								GridMemAddr[3, 2].MaskEdit.Mask);

			// Init physical type field
			SetupPhysTypeField(true);
			// Physical type always starts in auto mode with a static "Auto" cell, and its combo
			// sits in the next column.
			this.SetPhysTypeField(true, 0);
			GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_COMBOBOX].CellType = "ComboBox";
			GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_COMBOBOX].DataSource = m_PhysTypeStrList;
			GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_COMBOBOX].ExclusiveChoiceList = true;

			// Merges the display size label over columns 6–7, leaving column 8 for the combo.
			GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_NUM_BYTES, COL_DISP_SIZE_LABEL, ROW_NUM_BYTES, COL_DISP_SIZE_LABEL+1));

			// Init display size
			this.SetupDisplaySizeField();
		}

		/// <summary>
		/// Restores the layout from an existing object. Init runs first, because the masks and
		/// register lists must exist before any field is written.
		/// </summary>
		public void Init(SPBMemDisasmObj memObj, bool useDisplaySize)
		{
			if(memObj == null)
				return;

			this.m_memObj = memObj;
			this.Init(memObj.core, useDisplaySize);

			GridMemAddr[ROW_ADDR_TYPE, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)memObj.AddressType];
			// Logical or index objects that carry both registers get the logical mask and
			// register-driven row 2. The combo text stays whatever AddressType names.
			if(memObj.AddressType >= ADDRESS_TYPE.LOGICAL && memObj.SegmentReg != null &&
				memObj.SegOffsetReg != null)
			{
				this.ChangeAddrFieldMask(m_segMask + COLON_STR + m_offsMask);

				this.SetupIndexAddrFields(memObj.SegmentReg, memObj.SegOffsetReg);

				GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text = HDTMaskEdit.MaskData(memObj.Offset.ToString("x"),
																	GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask);
			}
			else 
			{
				// Otherwise the normal type handling runs, and the stored segment and start
				// address are written through the mask it leaves in place.
				this.HandleComboBoxSel(ROW_ADDR_TYPE, COL_ADDR_TYPE, (int)memObj.AddressType);
				this.UpdateAddrField(memObj.Segment, memObj.StartAddress, GridMemAddr[ROW_ADDR_TYPE, COL_ADDR].MaskEdit.Mask);
			}

			GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(memObj.NumOfBytes.ToString("x"),
						GridMemAddr[ROW_NUM_BYTES, COL_NUMBYTES].MaskEdit.Mask);

			this.SetPhysTypeField(memObj.AutoPhysType, memObj.Phys_Type);
		}
        /// <summary>
        /// Switching core replaces the register lists. In index mode, the combos are rebuilt with
        /// the same list positions, and the address is re-read from the new target.
        /// </summary>
        public void ChangeCore(Core core)        
		{
			if(core != this.m_Core)
			{
				this.core = core;

				if(m_IndexAddrType == true)
				{
					this.SetupIndexAddrFields();	// update reg field with new core

					// Only refreshes m_memObj when one already exists. The new object is not
					// returned here.
					if(m_memObj != null)
						CreateEmptyMemObj(true);	
				}
			}
		}

		/// <summary>
		/// Walks every cell in row order and skips empty ones. Static labels get ": " appended,
		/// other cells get ",   ", and each grid row ends with a newline.
		/// </summary>
		public string GetDisplayString()
		{
			string retVal = "";
			for(int r = 1; r <= GridMemAddr.RowCount; r++)
			{
				for(int c = 1; c <= GridMemAddr.ColCount; c++)
				{
					if(GridMemAddr[r, c].Text.Length >= 1)
					{
						retVal += GridMemAddr[r, c].Text;
						// The phys type value cell is static in auto mode, so it is excluded here
						// to keep "Auto" from being followed by a colon.
						if(GridMemAddr[r, c].CellType == "Static" && c != COL_PHYSTYPE_VAL)		// Do not add COLON_STR after text labels
							retVal += COLON_STR + " ";
						else
							retVal += ",   ";
					}
				}
				retVal += Environment.NewLine;
			}

			return retVal;
		}

		/// <summary>
		/// Re-reads both index registers from the target. The constant is passed as hex text
		/// produced from OffsetValue.
		/// </summary>
		public void RefreshIndexRegs()
		{
			if(AddrType == ADDRESS_TYPE.INDEX)
				UpdateAddrField(this.m_SegRegIdx, this.m_OffsRegIdx, Convert.ToString((long)OffsetValue, 16));
		}

		public void SelectCSrIPAddress()
		{
			m_SegRegIdx = 0;			// Register: CS
			m_OffsRegIdx = 9;	
			// Indices are set before the type: the Index selection (3) does not touch them in
			// HandleComboBoxSel, so SetupIndexAddrFields shows this pair.
			this.AddrType = ADDRESS_TYPE.INDEX;
		}

		/// <summary>
		/// In auto mode the cell is a static label. Otherwise it becomes a hex editor limited to
		/// three digits by the "HHH" mask.
		/// </summary>
		protected void SetupPhysTypeField(bool autoPT)
		{
			if(autoPT == true)
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].CellType = "Static";
			else
			{
				GridMemAddr.AddHDTTextBox(ROW_NUM_BYTES, COL_PHYSTYPE_VAL);
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].HorizontalAlignment = GridHorizontalAlignment.Left;
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask = "HHH";
			}
		}

		/// <summary>
		/// When enabled, the cell becomes an exclusive combo over m_displaySizeStrList. If Init has
		/// not filled that list yet, no text is selected.
		/// </summary>
		protected void SetupDisplaySizeField()
		{
			if(m_UseDisplaySize == true)
			{
				GridMemAddr[3, 6].Enabled = true;
				GridMemAddr[3, 8].Enabled = true;
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE-2].Text = "Display Size";
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].CellType = "ComboBox";
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].ChoiceList = this.m_displaySizeStrList;
				if(m_DisplaySizeIdx < m_displaySizeStrList.Count)
					GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].Text = m_displaySizeStrList[m_DisplaySizeIdx];
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].ExclusiveChoiceList = true;
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].CellAppearance = GridCellAppearance.Sunken;
				// Need for this to reset colors
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE-2].BackColor = SystemColors.Window;
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].BackColor = SystemColors.Window;
			}
			else
			{
				GridMemAddr[3, 6].Enabled = false;
				GridMemAddr[3, 8].Enabled = false;
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].CellType = "Static";
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE-2].Text = "";
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].Text = "";
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE-2].BackColor = SystemColors.InactiveBorder;
				GridMemAddr[ROW_NUM_BYTES, COL_DISP_SIZE].BackColor = SystemColors.InactiveBorder;
			}
		}

		/// <summary>
		/// In auto mode the cell shows "Auto". Otherwise it shows physTypeVal as hex through the
		/// cell's current mask.
		/// </summary>
		protected void SetPhysTypeField(bool autoPT, ulong physTypeVal)
		{
			if(autoPT == true)
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text = m_PhysTypeStrList[m_PhysTypeStrList.Length-1];
			else
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(physTypeVal.ToString("x"),
																	GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask);
		}

		/// <summary>
		/// Turns row 2 into register combos and a constant editor, then recomputes the address from
		/// the live register values. This is the only place that sets m_IndexAddrType to true.
		/// </summary>
		protected void SetupIndexAddrFields()
		{
			// Before any core has been assigned, the method does nothing and index mode stays off.
			if(m_SegRegsList == null || m_OffsRegsList == null)
				return;

			int idx;
			StringCollection segRegNames = new StringCollection();
			StringCollection offsRegNames = new StringCollection();

			for(idx = 0; idx < m_SegRegsList.Length; idx++)
			{
				if(m_SegRegsList[idx] != null)
					segRegNames.Add(m_SegRegsList[idx].Name);
			}

			for(idx = 0; idx < m_OffsRegsList.Length; idx++)
			{
				if(m_OffsRegsList[idx] != null)
					offsRegNames.Add(m_OffsRegsList[idx].Name);
			}

			//set up segment colon offset AddrType index address
			GridMemAddr[2, 2].BackColor = SystemColors.Window;	// Need for this to reset colors
			GridMemAddr[ROW_INDEX_ADDR, 2].CellType = "ComboBox";
			GridMemAddr[ROW_INDEX_ADDR, 2].ChoiceList = segRegNames;
			// m_SegRegIdx and m_OffsRegIdx must be valid positions in the name lists built above,
			// or these lookups throw.
			GridMemAddr[ROW_INDEX_ADDR, 2].Text = segRegNames[m_SegRegIdx];
			GridMemAddr[ROW_INDEX_ADDR, 2].ExclusiveChoiceList = true;

			GridMemAddr[ROW_INDEX_ADDR, 4].BackColor = SystemColors.Window;	// Need for this to reset colors
			GridMemAddr[ROW_INDEX_ADDR, 4].CellType = "ComboBox";
			GridMemAddr[ROW_INDEX_ADDR, 4].ChoiceList = offsRegNames;
			GridMemAddr[ROW_INDEX_ADDR, 4].Text = offsRegNames[m_OffsRegIdx];
			GridMemAddr[ROW_INDEX_ADDR, 4].ExclusiveChoiceList = true;

			GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Enabled = true;
			
			GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].BackColor = SystemColors.Window;	// Need for this to reset colors
			this.GridMemAddr.AddHDTTextBox(ROW_INDEX_ADDR, COL_OFFSET);
			GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask = this.m_offsMask;
			if(GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text == "")
				 GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text = HDTMaskEdit.MaskData("0",
																GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask);

			// Shows the result immediately, for example segment register value plus or minus the
			// constant, in the address cell.
			UpdateAddrField(this.m_SegRegIdx, this.m_OffsRegIdx, GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text);

			m_IndexAddrType = true;
		}

		/// <summary>
		/// Maps registers to list positions by ID. A register that is not found keeps the previous
		/// index, and the layout is then rebuilt.
		/// </summary>
		protected void SetupIndexAddrFields(Register segReg, Register offsReg)
		{
			if(segReg == null || offsReg == null)
				return;

			int idx = 0;
			for(; idx < m_SegRegsList.Length; idx++)
			{
				if(m_SegRegsList[idx] != null && segReg.ID == m_SegRegsList[idx].ID)
				{
					this.m_SegRegIdx = idx;
					break;
				}
			}

			idx = 0;
			for(; idx < m_OffsRegsList.Length; idx++)
			{
				if(m_OffsRegsList[idx] != null && offsReg.ID == m_OffsRegsList[idx].ID)
				{
					this.m_OffsRegIdx = idx;
					break;
				}
			}

			this.SetupIndexAddrFields();
		}
	
		/// <summary>
		/// Reverts row 2 to greyed static cells and turns index mode off, so SegReg and
		/// SegOffsetReg return null.
		/// </summary>
		protected void DisableIndexAddrFields()
		{
			GridMemAddr[2, 2].CellType = "Static";
			GridMemAddr[2, 2].BackColor = SystemColors.InactiveBorder;	// Need for this to reset colors
			GridMemAddr[2, 4].CellType = "Static";
			GridMemAddr[2, 4].BackColor = SystemColors.InactiveBorder;	// Need for this to reset colors
			GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Enabled = false;
			GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].CellType = "Static";
			GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].BackColor = SystemColors.InactiveBorder;	// Need for this to reset colors

			m_IndexAddrType = false;
		}

		/// <summary>
		/// Linear search by display name. Null list entries are skipped, and no match returns null.
		/// </summary>
		protected Register GetSegReg(string RegName)
		{
			int offset = 0;
			for(;offset < this.m_SegRegsList.Length; offset++)
			{
				if(m_SegRegsList[offset] != null && m_SegRegsList[offset].Name == RegName)
					break;
			}

			if(offset < m_SegRegsList.Length)
				return (Register)m_SegRegsList[offset];
			else
				return null;
		}

		protected Register GetSegOffsetReg(string RegName)
		{
			int offset = 0;
			for(;offset < m_OffsRegsList.Length; offset++)
			{
				if(m_OffsRegsList[offset] != null && m_OffsRegsList[offset].Name == RegName)
					break;
			}

			if(offset < m_OffsRegsList.Length)
				return (Register)m_OffsRegsList[offset];
			else
				return null;
		}

		/// <summary>
		/// Central dispatcher for combo changes, keyed by the cell position. It is called by the
		/// grid event handler, by the AddrType setter and during initialisation.
		/// </summary>
		protected void HandleComboBoxSel(long Row, long Col, int SelIdx)
		{
			if(Row == ROW_ADDR_TYPE && Col == COL_ADDR_TYPE)
			{
				GridMemAddr.AddHDTTextBox(ROW_ADDR_TYPE, COL_SEGMENT);	// Need for this to reset colors
				GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].BackColor = SystemColors.Window;

				// Positions 0 and 1 use the offset-only mask. Positions 2 and above use the
				// logical segment:offset mask, and only positions 3 to 5 also enable the register
				// row.
				if(SelIdx <= 1)				// physical or linear
				{
					this.ChangeAddrFieldMask(m_offsMask);

					GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].Text = HDTMaskEdit.MaskData(GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].Text, 
																GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].MaskEdit.Mask);
					this.DisableIndexAddrFields();
				}
				else						// editable table has index address fields
				{
					this.ChangeAddrFieldMask(m_segMask + COLON_STR + m_offsMask);			// change mask to logical

					if(SelIdx >= (int)ADDRESS_TYPE.INDEX)
					{
						switch(SelIdx)
						{
							case 4:		// CS:RIP
								this.m_SegRegIdx = 0;
								this.m_OffsRegIdx = 9;
								break;
							case 5:		// SS:RSP
								this.m_SegRegIdx = 5;
								this.m_OffsRegIdx = 4;
								break;
						}
						this.SetupIndexAddrFields();

						// While the text is rewritten, the handler is detached. Otherwise the
						// write would fire CurrentCellChanged and re-enter this method with the
						// Index position.
						if(SelIdx > (int)ADDRESS_TYPE.INDEX) // CS:RIP or SS:RSP selected write "Index" back
						{
							this.GridMemAddr.CurrentCellChanged -= this.m_currentCellChangedEvent;
							FormUtilities.SetComboBoxText(this.GridMemAddr, this.m_AddrTypeStrList[(int)ADDRESS_TYPE.INDEX]);
							this.GridMemAddr.CurrentCellChanged += this.m_currentCellChangedEvent;
						}
					}
					else
						this.DisableIndexAddrFields();
				}
			}
			else if(Row == ROW_INDEX_ADDR)		// update "Segment:Offset" field
			{
				// Any non-segment column in row 2 is treated as the offset register combo, since
				// that is the only other combo in the row.
				if(Col == COL_SEGMENT)
					m_SegRegIdx = SelIdx;
				else
					m_OffsRegIdx = SelIdx;

				UpdateAddrField(this.m_SegRegIdx, this.m_OffsRegIdx, GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text);
			}
			else if(Row == ROW_NUM_BYTES)		// "Phys Type" and "Disp Size"  
			{
				if(Col == COL_PHYSTYPE_COMBOBOX)
				{
					// "Auto" is the last entry. For example, position 1 writes 0x40 masked to
					// three digits, and position 4 writes the "Auto" text.
					this.SetupPhysTypeField(SelIdx == m_PhysTypeStrList.Length-1);

					if(SelIdx < m_PhysTypeStrList.Length-1)
						GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(m_PhysTypeValList[SelIdx].ToString("x"),
							GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask);
					else
						GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text = m_PhysTypeStrList[SelIdx];
				}
				else if(Col == COL_DISP_SIZE)
				{
					// The new index is stored before the event is raised, so handlers reading
					// DisplaySize see the new size.
					m_DisplaySizeIdx = SelIdx;
					if(OnDisplaySizeChanged != null)
						OnDisplaySizeChanged(this, DisplaySize);
				}
			}
		}

		/// <summary>
		/// Keeps the numeric value across a mask change. The old segment and offset are read before
		/// the editor is replaced. Switching from "1234:5678" to the offset mask leaves just 5678
		/// shown.
		/// </summary>
		protected void ChangeAddrFieldMask(string mask)
		{
			ulong segVal, offsVal;

			this.GetSegOffsValues(out segVal, out offsVal);
			this.GridMemAddr.AddHDTTextBox(ROW_ADDR_TYPE, COL_SEGMENT);
			this.GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].MaskEdit.Mask = mask;
			this.UpdateAddrField(segVal, offsVal, mask);
		}

		/// <summary>
		/// Reads both registers from the target. For example, an offset register holding 0x1000,
		/// constant "10" and sign "-" give 0x1000 − 0x10 = 0xFF0.
		/// </summary>
		protected void UpdateAddrField(int SegRegIdx, int OffsRegIdx, string OffsStr)
		{
			ulong SegVal, OffsVal, constant = 0;

			Register r;

			r = (Register)m_SegRegsList[SegRegIdx];
			r.ReadTarget();
			SegVal = r.Value;

			r = (Register)m_OffsRegsList[OffsRegIdx];
			r.ReadTarget();
			OffsVal = r.Value;
			if(OffsStr != "") 
				constant = Convert.ToUInt64(OffsStr, 16);

			// The sign is stored in the +/- cell's Description text, which
			// GridMemAddr_CellButtonClicked toggles.
			if(GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Description == "+")
				OffsVal += constant;
			else
				OffsVal -= constant;

			this.UpdateAddrField(SegVal, OffsVal, GridMemAddr[ROW_ADDR_TYPE, COL_ADDR].MaskEdit.Mask);
		}

		/// <summary>
		/// Masks the segment and offset parts separately, then masks the concatenation with the
		/// address mask.
		/// </summary>
		protected void UpdateAddrField(ulong segVal, ulong offsVal, string mask)
		{
			string segStr = "";
			// The segment part is included only when the mask is exactly the logical mask.
			// Otherwise only the offset is written.
			if(m_segMask + COLON_STR + m_offsMask == mask)
			{
				segStr = segVal.ToString("x");
				segStr = HDTMaskEdit.MaskData(segStr, m_segMask);
			}

			string offsStr = offsVal.ToString("x");
			offsStr = HDTMaskEdit.MaskData(offsStr, m_offsMask);

			string updatedRegVal = segStr + offsStr;

			GridMemAddr[ROW_ADDR_TYPE, COL_ADDR].Text = HDTMaskEdit.MaskData(updatedRegVal,mask);	
		}

		/// <summary>
		/// Without a colon in the address text, this returns ulong.MaxValue, unlike
		/// GetSegOffsValues, which yields 0 in the same case.
		/// </summary>
		protected ulong GetSegValue()
		{
			string segStr="", offsStr="";
			
			this.GetSegOffsStrs(out segStr, out offsStr);

			if(segStr != "")
				return Convert.ToUInt64(segStr, 16);
			else
				return ulong.MaxValue;
		}

		protected ulong GetSegOffsValue()
		{
			string segStr="", offsStr="";
			
			this.GetSegOffsStrs(out segStr, out offsStr);

			if(offsStr != "")
				return Convert.ToUInt64(offsStr, 16);
			else
				return ulong.MaxValue;
		}

		/// <summary>
		/// Empty parts become 0, so a change of mask never fails to parse a missing segment.
		/// </summary>
		protected void GetSegOffsValues(out ulong segVal, out ulong offsVal)
		{
			string segStr="", offsStr="";
			
			this.GetSegOffsStrs(out segStr, out offsStr);

			if(segStr != "")
				segVal = Convert.ToUInt64(segStr, 16);
			else
				segVal = 0;

			if(offsStr != "")
				offsVal = Convert.ToUInt64(offsStr, 16);
			else
				offsVal = 0;
		}

		/// <summary>
		/// Splits the address cell at its first colon. For example, "1234:5678" gives "1234" and
		/// "5678".
		/// </summary>
		protected void GetSegOffsStrs(out string SegStr, out string OffsStr)
		{
			string octUnmasked = this.GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].Text;
			int colonIdx = octUnmasked.IndexOf(COLON_STR, 0, octUnmasked.Length);
			if(colonIdx < 0)	// no colon, it should never happen....
			{
				SegStr = "";
				OffsStr = HDTMaskEdit.MaskData(octUnmasked, this.GridMemAddr[ROW_ADDR_TYPE, COL_SEGMENT].MaskEdit.Mask);
				return;
			}
			else 
			{
				SegStr = octUnmasked.Substring(0, colonIdx);
				OffsStr = octUnmasked.Substring(colonIdx+1, octUnmasked.Length-(colonIdx+1));
			}
		}	

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MemoryAddressInput));
			this.GridMemAddr = new HDTGridControl();
			((System.ComponentModel.ISupportInitialize)(this.GridMemAddr)).BeginInit();
			this.SuspendLayout();
			// 
			// GridMemAddr
			// 
			this.GridMemAddr.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.GridMemAddr.ColCount = 8;
			this.GridMemAddr.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("GridMemAddr.ColWidths")));
			this.GridMemAddr.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("GridMemAddr.Data")));
			this.GridMemAddr.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.SingleFlat;
			this.GridMemAddr.DisplayType = DataDisplayType.DISP_128BIT;
			this.GridMemAddr.Location = new System.Drawing.Point(1, 1);
			this.GridMemAddr.Name = "GridMemAddr";
			this.GridMemAddr.Properties.BackgroundColor = SystemColors.ControlLight;
			this.GridMemAddr.Properties.ColHeaders = false;
			this.GridMemAddr.Properties.RowHeaders = false;
			this.GridMemAddr.RowCount = 3;
			this.GridMemAddr.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("GridMemAddr.RowHeights")));
			this.GridMemAddr.Size = new System.Drawing.Size(553, 80);
			this.GridMemAddr.TabIndex = 0;
			this.GridMemAddr.Text = "hdtGridControl1";
			this.GridMemAddr.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.GridMemAddr_CellButtonClicked);
			this.GridMemAddr.DoubleClick += new System.EventHandler(this.GridMemAddr_DoubleClick);
			// 
			// MemoryAddressInput
			// 
			this.Controls.Add(this.GridMemAddr);
			this.Name = "MemoryAddressInput";
			this.Size = new System.Drawing.Size(538, 59);
			((System.ComponentModel.ISupportInitialize)(this.GridMemAddr)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Double-clicking the phys type value switches it to an editable hex cell preset to the
		/// first value in m_PhysTypeValList.
		/// </summary>
		private void GridMemAddr_DoubleClick(object sender, System.EventArgs e)
		{
			// Enable edit on table cell for:'Phys Type' 
			if(GridMemAddr.CurrentCell.RowIndex == ROW_NUM_BYTES && 
				GridMemAddr.CurrentCell.ColIndex == COL_PHYSTYPE_VAL)
			{
				GridMemAddr.AddHDTTextBox(ROW_NUM_BYTES, COL_PHYSTYPE_VAL);
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].HorizontalAlignment = GridHorizontalAlignment.Left;
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask = "HHH";
				GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(m_PhysTypeValList[0].ToString("x"),
					GridMemAddr[ROW_NUM_BYTES, COL_PHYSTYPE_VAL].MaskEdit.Mask);
			}
		}

		/// <summary>
		/// Toggles the +/- sign only while index mode has the button enabled. The address is
		/// recomputed the next time the constant or a register changes.
		/// </summary>
		private void GridMemAddr_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			if(e.RowIndex == 2 && e.ColIndex == COL_PLUS_MINUS && GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Enabled == true)
			{
				if(GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Description == "+")
					GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Description = "-";
				else if(GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Description == "-")
					GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Description = "+";
			}
		}

		/// <summary>
		/// Handles edits of the constant cell (row 2, column 7), of any combo cell, and of the
		/// address cell in index mode.
		/// </summary>
		private void GridMemAddr_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// Passes the cell's live edit text, so the address follows the constant as it is
			// typed.
			if(this.GridMemAddr.CurrentCell.RowIndex == 2 && this.GridMemAddr.CurrentCell.ColIndex == 7)
			{
				this.UpdateAddrField(this.m_SegRegIdx, this.m_OffsRegIdx, FormUtilities.GetHDTViewCellText(sender));
			}
			else if("ComboBox" == this.GridMemAddr[this.GridMemAddr.CurrentCell.RowIndex, this.GridMemAddr.CurrentCell.ColIndex].CellType)
			{
				this.HandleComboBoxSel(this.GridMemAddr.CurrentCell.RowIndex, this.GridMemAddr.CurrentCell.ColIndex, FormUtilities.GetComboBoxIndex(sender));

				// Refresh the cell to clear trailing pixels on display 
				this.GridMemAddr.CurrentCell.MoveLeft(1);
				this.GridMemAddr.CurrentCell.MoveRight(1);
			}
			else if(this.GridMemAddr.CurrentCell.RowIndex == 1 && this.GridMemAddr.CurrentCell.ColIndex == COL_SEGMENT && this.m_IndexAddrType)
			{
				// Typing an address by hand in index mode changes the type to Logical, which
				// disables the register row.
				GridMemAddr[ROW_ADDR_TYPE, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)ADDRESS_TYPE.LOGICAL];
				this.HandleComboBoxSel(ROW_ADDR_TYPE, COL_ADDR_TYPE, (int)ADDRESS_TYPE.LOGICAL);	// manual entry of seg:offset remains logical

			}
		}

		// ------------------- Methods used to save/restore control contents and state -------------------
		[Serializable]
		public class MemAddrInputControlData
		{
			public bool	m_useDisplaySize;
			public DataDisplayType m_displaySize;
			public ulong m_segValue;
			public ulong m_segOffsetValue;
			public ADDRESS_TYPE m_addrType;
			public int m_SegRegIdx;
			public int m_OffsRegIdx;
			public ulong m_offsetValue;
			public uint m_numOfBytes;
			public bool m_autoPhysType;
			public ulong m_physTypeValue;
		}

		/// <summary>
		/// Reads everything through the public getters. AddrType is never CS:rIP or SS:RSP here,
		/// and SegValue may be ulong.MaxValue when no segment is shown.
		/// </summary>
		public MemAddrInputControlData GetControlData()
		{
			MemAddrInputControlData controlData = new MemAddrInputControlData();

			controlData.m_SegRegIdx = this.m_SegRegIdx;
			controlData.m_OffsRegIdx = this.m_OffsRegIdx;
			controlData.m_addrType = this.AddrType;
			controlData.m_autoPhysType = this.AutoPhysType;
			controlData.m_numOfBytes = this.NumOfBytes;
			controlData.m_physTypeValue = this.PhysTypeVal;
			controlData.m_segOffsetValue = this.SegOffsetValue;
			controlData.m_segValue = this.SegValue;
			controlData.m_useDisplaySize = this.UseDisplaySize;
			controlData.m_displaySize = this.DisplaySize;
			controlData.m_offsetValue = this.OffsetValue;

			return controlData;
		}

		/// <summary>
		/// The order matters. Register indices come before AddrType so the Index layout uses them.
		/// UseDisplaySize comes before DisplaySize, which is ignored while the cell is disabled.
		/// </summary>
		public void SetControlData(MemAddrInputControlData controlData)
		{
			if(controlData != null)
			{
				this.m_SegRegIdx = controlData.m_SegRegIdx;
				this.m_OffsRegIdx = controlData.m_OffsRegIdx;			
				this.AddrType = controlData.m_addrType;			
				this.AutoPhysType = controlData.m_autoPhysType;			
				this.NumOfBytes = controlData.m_numOfBytes;			
				this.PhysTypeVal = controlData.m_physTypeValue;			
				this.SegOffsetValue = controlData.m_segOffsetValue;			
				this.SegValue = controlData.m_segValue;			
				this.UseDisplaySize = controlData.m_useDisplaySize;			
				this.DisplaySize = controlData.m_displaySize;
				this.OffsetValue = controlData.m_offsetValue;	
			}
		}

		// Methods that implements the IHDTCopyPaste interface
		public void HDTCopy()
		{
			// Copy and paste are delegated to the grid.
			GridMemAddr.HDTCopy();
		}

		public void HDTPaste()
		{
			GridMemAddr.HDTPaste();
		}
	}
}
