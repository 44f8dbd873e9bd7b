/*
 * A grid control that lets the user choose start and stop addresses for reading a core's trace
 * buffer, either by typing hex or by picking a value derived from the buffer's base, pointer and
 * limit registers. The abstract base builds the grid: rows 2 and 4 hold a masked 16-digit hex
 * address in column 1 and a source drop-down in column 2. SetCore picks the core and then calls
 * SetRegisters, which a derived class implements to bind the three registers. Until then,
 * register-driven choices do nothing. BTHBTraceAddressControl turns the chosen range into one or
 * two physical memory read objects, splitting the range at the buffer end when it wraps, and reads
 * them. It hands them to BTHBTraceEntry to build entries, trims those entries for count-based
 * stops, and can write the resulting range back into the grid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;

using LANLETRA.HDT.Functions.PCB;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.BTHB;


namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
	/// <summary>
	/// Holds the grid and the three register references; each derived class decides which registers
	/// of the core these refer to.
	/// </summary>
	public abstract class TraceAddressControl : System.Windows.Forms.UserControl, IHDTCopyPaste
	{
		/// <summary>
		/// Indexed as [row, column]: row 2 is the start address and row 4 the stop address; column
		/// 1 holds the hex text and column 2 the source choice.
		/// </summary>
		protected HDTGridControl gridControl1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set by SetCore and null until then; SetRegisters in the derived class and
        /// CreateBTHBMemObjs dereference it.
        /// </summary>
        protected Core m_core = null;
        /// <summary>
        /// These stay null until SetRegisters runs, and the cell-change handler ignores every
        /// selection while any of the three is null.
        /// </summary>
        protected Register m_regBase = null;
        protected Register m_regLimit = null;
        protected Register m_regPointer = null;

		/// <summary>
		/// These strings are both the drop-down items shown to the user and the keys matched
		/// against cell text by the type properties and the change handler, so changing one changes
		/// both.
		/// </summary>
		protected static string USER_DEFINED = "User Defined";
		protected static string TRACE_BUFFER_BASE = "Trace Buffer Base";
		protected static string TRACE_BUFFER_OFFSET = "Trace Buffer Offset";
		protected static string TRACE_BUFFER_LIMIT = "Trace Buffer Limit";
		/// <summary>
		/// Only the stop list offers these two; when either is chosen, the stop address cell holds
		/// a count of entries rather than an address.
		/// </summary>
		protected static string TRACE_BUFFER_PLUS = "Number of Entries (+)";
		protected static string TRACE_BUFFER_MINUS = "Number of Entries (-)";

		public TraceAddressControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Sixteen hex digits hold a full 64-bit value, matching the "X16" format the address
            // setters write.
            HDTGridControl.SetCellProperties(this.gridControl1[2, 1], null);
			this.gridControl1[2, 1].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
            this.gridControl1[2, 1].Text = "0000000000000000";

            HDTGridControl.SetCellProperties(this.gridControl1[4, 1], null);
            this.gridControl1[4, 1].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
            this.gridControl1[4, 1].Text = "0000000000000000";

            // Column 1 is sized after its text is set, so the width fits all sixteen digits.
            this.gridControl1.ColWidths.ResizeToFit(GridRangeInfo.Col(1), GridResizeToFitOptions.None);

            // Start choices are the user-defined entry plus the three register-derived sources, in
            // the order the change handler's index tests expect.
            this.gridControl1[2,2].ChoiceList = new StringCollection();
            this.gridControl1[2, 2].ChoiceList.Add(USER_DEFINED);
            this.gridControl1[2, 2].ChoiceList.Add(TRACE_BUFFER_BASE);
            this.gridControl1[2, 2].ChoiceList.Add(TRACE_BUFFER_OFFSET);
            this.gridControl1[2, 2].ChoiceList.Add(TRACE_BUFFER_LIMIT);
			// Exclusive style allows only list items, so the string comparisons in the type
			// properties normally see one of the known strings.
			this.gridControl1[2,2].DropDownStyle = GridDropDownStyle.Exclusive;
			this.gridControl1[2,2].Text = USER_DEFINED;

            // The stop list repeats the start list and appends the two count-based choices at
            // indices 4 and 5.
            this.gridControl1[4,2].ChoiceList = new StringCollection();
            this.gridControl1[4, 2].ChoiceList.Add(USER_DEFINED);
            this.gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_BASE);
            this.gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_OFFSET);
            this.gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_LIMIT);
            this.gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_PLUS);
            this.gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_MINUS);
			this.gridControl1[4,2].DropDownStyle = GridDropDownStyle.Exclusive;
			this.gridControl1[4,2].Text = USER_DEFINED;

		}

		/// <param name="node">The Node Number of the core to use</param>
		/// <param name="core">The Core Number of the core to use</param>
		public void SetCore(int node, int core)
		{
			// SetRegisters must follow this lookup because the derived implementation reads its
			// registers from m_core.
			m_core = Platform.Current[node, core];
            SetRegisters();
		}

        /// <summary>
        /// A method that takes what is in the selected region and copies it to the clipboard
        /// </summary>
		public void Copy()
		{
			// Uses the grid's own cut-and-paste support to copy the selected cells.
			gridControl1.CutPaste.Copy();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TraceAddressControl));
			this.gridControl1 = new HDTGridControl();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			this.SuspendLayout();
			// 
			// gridControl1
			// 
			this.gridControl1.ColCount = 2;
			this.gridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridControl1.ColWidths")));
			this.gridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gridControl1.Data")));
			this.gridControl1.Location = new System.Drawing.Point(0, 0);
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Properties.ColHeaders = false;
			this.gridControl1.Properties.RowHeaders = false;
			this.gridControl1.RowCount = 4;
			this.gridControl1.Size = new System.Drawing.Size(285, 88);
			this.gridControl1.TabIndex = 1;
			this.gridControl1.Text = "gridControl1";
			this.gridControl1.CurrentCellChanged += new System.EventHandler(this.gridControl1_CurrentCellChanged);
			// 
			// TraceAddressControl
			// 
			this.Controls.Add(this.gridControl1);
			this.Name = "TraceAddressControl";
			this.Size = new System.Drawing.Size(264, 72);
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


        /// <summary>
        /// Implementations must assign m_regBase, m_regLimit and m_regPointer from m_core; SetCore
        /// calls this after choosing the core.
        /// </summary>
        protected abstract void SetRegisters();

        /// <summary>
        /// Runs whenever the current cell moves, both after a drop-down pick and when the user
        /// enters an address cell.
        /// </summary>
        protected virtual void gridControl1_CurrentCellChanged(object sender, System.EventArgs e)
        {
            if ((m_regBase == null) || (m_regLimit == null) || (m_regPointer == null))
            {
                return;
            }
            GridCurrentCell cell = gridControl1.CurrentCell;

            // A source cell in column 2 gets its matching address cell filled from a freshly read
            // register.
            if (cell.ColIndex == 2)
            {
                if (cell.RowIndex == 2 || cell.RowIndex == 4)
                {
                    // The branches treat indices 1, 2 and 3 as the Base, Offset and Limit
                    // positions of both choice lists; index 0 and the count choices 4 and 5 leave
                    // the address cell untouched.
                    int index = FormUtilities.GetComboBoxIndex(gridControl1);

                    if (index == 1)
                    {
                        m_regBase.ReadTarget();
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData(m_regBase.StrValue, gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (index == 2)
                    {
                        m_regBase.ReadTarget();
                        m_regPointer.ReadTarget();
                        // Offset is base plus pointer as 16 hex digits; for example, base 0x1000
                        // and pointer 0x40 give "0000000000001040".
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData((m_regBase.Value + m_regPointer.Value).ToString("X16"), gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (index == 3)
                    {
                        m_regLimit.ReadTarget();
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData(m_regLimit.StrValue, gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }
                }
            }
            else if (cell.RowIndex == 2 || cell.RowIndex == 4)
            {
                if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_BASE)
                {
                    gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                }
                else if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_OFFSET)
                {
                    gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                }
                else if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_LIMIT)
                {
                    gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                }
            }
        }

        /// <summary>
		/// Gets or Sets the value of the startAddress Field
		/// </summary>
		public ulong StartAddress
		{
			// Parses the cell as hex; text that fails to convert yields 0 instead of throwing.
			get
			{
				ulong result = 0;
				try
				{
					result = Convert.ToUInt64(gridControl1[2, 1].Text, 16);
				}
				catch {}
				return result;
			}
			set
			{
				gridControl1[2,1].Text = value.ToString("X16");
			}
		}

		/// <summary>
		/// Gets or Sets the value of the stopAddress Field
		/// </summary>
		public ulong StopAddress
		{
			// When the stop type is a count choice this is the entry count, for example
			// "000000000000000A" reads as 10.
			get
			{
				ulong result = 0;
				try
				{
					result = Convert.ToUInt64(gridControl1[4, 1].Text, 16);
				}
				catch {}
				return result;
			}
			set
			{
				gridControl1[4,1].Text = value.ToString("X16");
			}
		}

        /// <summary>
        /// Gets or sets the value of the Stop Address Type
        /// </summary>
        public TRACE_ADDRESS_TYPE StopAddressType
        {
            // Maps the drop-down text to the enum; any text not in the list gives INVALID.
            get
            {
                if (gridControl1[4, 2].Text == USER_DEFINED)
                {
                    return TRACE_ADDRESS_TYPE.USER_DEFINED;
                }
                else if (gridControl1[4, 2].Text == TRACE_BUFFER_BASE)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE;
                }
                else if (gridControl1[4, 2].Text == TRACE_BUFFER_OFFSET)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET;
                }
                else if (gridControl1[4, 2].Text == TRACE_BUFFER_LIMIT)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT;
                }
                else if (gridControl1[4, 2].Text == TRACE_BUFFER_PLUS)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS;
                }
                else if (gridControl1[4, 2].Text == TRACE_BUFFER_MINUS)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS;
                }
                return TRACE_ADDRESS_TYPE.INVALID;
            }
            // Only USER_DEFINED has an effect; any other value leaves the cell as it is.
            set
            {
                if (value == TRACE_ADDRESS_TYPE.USER_DEFINED)
                {
                    gridControl1[4,2].Text = USER_DEFINED;
                }
            }
        }

        /// <summary>
        /// Gets the value of the Start Address Type
        /// </summary>
        public TRACE_ADDRESS_TYPE StartAddressType
        {
            // Same mapping as StopAddressType, applied to row 2.
            get
            {
                if (gridControl1[2, 2].Text == USER_DEFINED)
                {
                    return TRACE_ADDRESS_TYPE.USER_DEFINED;
                }
                else if (gridControl1[2, 2].Text == TRACE_BUFFER_BASE)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE;
                }
                else if (gridControl1[2, 2].Text == TRACE_BUFFER_OFFSET)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET;
                }
                else if (gridControl1[2, 2].Text == TRACE_BUFFER_LIMIT)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT;
                }
                else if (gridControl1[2, 2].Text == TRACE_BUFFER_PLUS)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS;
                }
                else if (gridControl1[2, 2].Text == TRACE_BUFFER_MINUS)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS;
                }
                return TRACE_ADDRESS_TYPE.INVALID;
            }
        }

        /// <summary>
        /// IHDTCopyPaste members; both pass straight through to the grid's own copy and paste.
        /// </summary>
        public void HDTCopy()
        {
            this.gridControl1.HDTCopy();
        }

        public void HDTPaste()
        {
            this.gridControl1.HDTPaste();
        }
    }

    public class BTHBTraceAddressControl : TraceAddressControl
    {
        private IContainer components = null;
        /// <summary>
        /// Set by the failing paths below and never cleared, so after a success it may still hold
        /// an earlier message.
        /// </summary>
        private string m_errorMsg = null;

        public BTHBTraceAddressControl()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public string ErrorMsg
        {
            get { return m_errorMsg; }
        }

        /// <summary>
        /// Reads the live register each time; returns ulong.MaxValue when no registers are bound
        /// yet.
        /// </summary>
        public ulong BaseAddress
        {
            get
            {
                if (m_regBase != null)
                {
                    m_regBase.ReadTarget();
                    return m_regBase.Value;
                }
                return ulong.MaxValue;
            }
        }
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
        protected override void SetRegisters()
        {
            m_regBase = m_core.RegisterArray.RegByID("300C0011007");//BUTTERFLY_BASE
            m_regLimit = m_core.RegisterArray.RegByID("300C0011009");//BUTTERFLY_LIMIT
            m_regPointer = m_core.RegisterArray.RegByID("300C0011008");//BUTTERFLY_CONTROL;
        }

        /// <summary>
        /// Builds the memory objects covering the chosen range, working in byte offsets from the
        /// base register. It returns false and sets m_errorMsg on a bad range or a failed create.
        /// The null check throws before the try block, so that exception reaches the caller.
        /// </summary>
        protected bool CreateBTHBMemObjs(ref ArrayList memObjs)
        {
            // The config register is looked up on each call rather than kept in a field; its
            // direction bit and memory-type fields are read below.
            Register regBTHBConfig = m_core.RegisterArray.RegByID("300C0011010");//BUTTERFLY_CONFIG
            ulong physTypeValue = 0;
            if (((this.m_regBase == null) || (this.m_regPointer == null)) || ((this.m_regLimit == null) || (regBTHBConfig == null)))
            {
                throw new ApplicationException("Class BTHBFunction - SetupBTHBBufferObjs() : Invalid parameters");
            }

            ulong tempStartAddress = StartAddress;
            ulong tempStopAddress = StopAddress;
            ulong baseValue, regConfigValue;
            uint buffReadOffset, buffLimitOffset, regPointerValue, butterflySize;
            bool isBufferClockwise;

            SPBMemDisasmObj newObj;
            bool objCreated = true;
            try
            {
                //Grab the BTHB Settings
                this.m_regBase.ReadTarget();
                this.m_regLimit.ReadTarget();
                this.m_regPointer.ReadTarget();
                regBTHBConfig.ReadTarget();


                //Check the parameter values and do some error handling
                if ((tempStartAddress < this.m_regBase.Value) ||
                    (tempStartAddress > this.m_regLimit.Value) ||
                    ((this.StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS) &&
                    (this.StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS) &&
                    ((tempStopAddress < this.m_regBase.Value) ||
                    (tempStopAddress > this.m_regLimit.Value))))
                {
                    // The start address must lie within [base, limit], and so must the stop
                    // address, unless the stop type is a count, in which case it is not an
                    // address.
                    this.m_errorMsg = ("Invalid Parameters:  Start Address and Stop Address must be within the "
                        + "bounds of the Trace Buffer Base Register value and the Trace Buffer Limit Register value");
                    return false;
                }

                //check that tempStartAddress and tempStopAddress aren't at ends
                if (tempStopAddress == this.m_regBase.Value)
                    tempStopAddress = this.m_regLimit.Value;
                // With the line above, a stop at the base moves to the limit and a start at the
                // limit moves to the base, so such a range wraps around the buffer instead of
                // being empty.
                if (tempStartAddress == this.m_regLimit.Value)
                    tempStartAddress = this.m_regBase.Value;

                // The physical memory type passed to every object created below comes from two
                // fields of the config register.
                physTypeValue = MemoryMapping.GetPhysTypeValue(
                    (byte)regBTHBConfig.GetFieldValue("Memory Type Descriptor"),
                    (MemoryMapping.MEMORY_BUS)regBTHBConfig.GetFieldValue("Message Goes to DRAM"));

                //base address for BTHB - defines beginning of memory region allocated to BTHB
                baseValue = this.m_regBase.Value;

                if (tempStartAddress < baseValue)
                    tempStartAddress = baseValue;

                // Offsets are truncated to uint; for example, base 0x1000 and start 0x1080 give a
                // read offset of 0x80.
                buffReadOffset = (uint)(tempStartAddress - baseValue);
                // Clamping applies only when the stop is an address; in count modes
                // tempStopAddress is a count and the offset computed next is replaced below.
                if ((StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS) && (StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS))
                {
                    if (tempStopAddress < baseValue)
                        tempStopAddress = baseValue;
                    if (tempStopAddress > this.m_regLimit.Value)
                        tempStopAddress = this.m_regLimit.Value;
                }
                buffLimitOffset = (uint)(tempStopAddress - baseValue);
                regPointerValue = (uint)this.m_regPointer.Value;
                // The size includes the limit byte; for example, base 0x1000 and limit 0x1FFF give
                // 0x1000.
                butterflySize = (uint)(this.m_regLimit.Value - baseValue + 1);
                regConfigValue = regBTHBConfig.Value;
                isBufferClockwise = !Convert.ToBoolean(((regConfigValue & 0x20000000) >> 29));   //Buffer direction is clockwise if bit 29 of the config register is 0

                //Determine the TraceAddressType and fill in the appropriate value for the stop offset
                uint numBytesPerEntry = (uint)BTHBTraceEntry.NUM_BYTES_PER_ENTRY;
                //if we are dealing with "positive numbers of lines of data" then calc the number of bytes
                //away from buffReadOffset that we are going to end
                if (StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
                {
                    // Each requested entry advances 2 * NUM_BYTES_PER_ENTRY bytes, so a count of 5
                    // with entry size N moves the end 10N bytes past the start. If the start is
                    // behind the pointer and the end passes it, the end stops at the pointer. If
                    // the start is past the pointer and the end runs beyond the buffer,
                    // subtracting the size wraps it, leaving end <= start for the split below.
                    buffLimitOffset = buffReadOffset + ((numBytesPerEntry + numBytesPerEntry) * (uint)tempStopAddress);
                    if ((buffReadOffset < regPointerValue) && (buffLimitOffset > regPointerValue))
                        buffLimitOffset = regPointerValue;
                    else if ((buffReadOffset > regPointerValue) && (buffLimitOffset >= butterflySize))
                        buffLimitOffset -= butterflySize;
                }
                //if we are dealing with "negative numbers of lines of data" then calc the number of bytes
                //before buffReadOffset that we are going to start
                else if (StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    // Counting backward from offset 0 is rejected with the same out-of-range
                    // message.
                    if (buffReadOffset == 0)
                    {
                        this.m_errorMsg = ("Invalid Parameters:  Start Address and Stop Address must be within the "
                            + "bounds of the Trace Buffer Base Register value and the Trace Buffer Limit Register value");
                        return false;
                    }
                    // The original start becomes the end, and the start moves back 2 *
                    // NUM_BYTES_PER_ENTRY per entry; going below zero wraps the uint to a value
                    // larger than the end.
                    buffLimitOffset = buffReadOffset;
                    buffReadOffset -= ((numBytesPerEntry + numBytesPerEntry) * ((uint)tempStopAddress));
                    // For a wrapped start with the end behind the pointer: a clockwise buffer maps
                    // the shortfall to the buffer's top, so with size 0x1000, start 0x40 and a
                    // step back of 0x80, the wrapped value gives 0 minus it = 0x40 and 0x1000 -
                    // 0x40 = 0xFC0. A counterclockwise buffer clamps the start to 0.
                    if ((buffLimitOffset < regPointerValue) && (buffReadOffset > buffLimitOffset))
                    {
                        if (isBufferClockwise)
                            buffReadOffset = butterflySize - (0u - buffReadOffset);
                        else
                            buffReadOffset = 0;
                    }
                    else if ((buffLimitOffset > regPointerValue) && ((buffReadOffset < regPointerValue) || (buffReadOffset > buffLimitOffset)))  //see if the start offset is outside of the oldest data to newest data range
                        buffReadOffset = regPointerValue;
                }
                //if buffReadOffset (beginning) < buffLimitOffset (end), then buffer is flat
                //In the following "if" statement the set of conditions in the parentheses are used to check for freezing the buffer
                else if ((buffReadOffset < buffLimitOffset) &&  //break for flat buffer case
                    (buffReadOffset + numBytesPerEntry <= buffLimitOffset))
                {
                    // In address mode, when the pointer lies strictly between start and end, the
                    // end is cut at the pointer. This branch runs only when the start is at least
                    // one entry before the end.
                    if (((buffReadOffset > buffLimitOffset) && ((buffReadOffset < regPointerValue) || (buffLimitOffset > regPointerValue))) ||
                        ((buffReadOffset < regPointerValue) && (buffLimitOffset > regPointerValue)))  //check for refreeze
                        buffLimitOffset = regPointerValue;
                }

                // Both offsets round down to an entry boundary; if an entry were 16 bytes, 0x4C
                // would become 0x40.
                buffReadOffset -= (buffReadOffset % numBytesPerEntry);
                buffLimitOffset -= (buffLimitOffset % numBytesPerEntry);

                // An end at or before the start means the range wraps past the limit, so it is
                // read as up to two pieces.
                if (buffLimitOffset <= buffReadOffset)
                {
                    //opt for 2 consecutive memory objects to handle the rollover
                    if (isBufferClockwise)
                    {
                        //first buffer chunk - assumes data collection stopped
                        newObj = new SPBMemDisasmObj();
                        // The first piece runs from the start offset to the end of the buffer,
                        // size - start bytes long.
                        objCreated = newObj.Create(m_core,
                                        (ulong)0,
                                        (ulong)(baseValue + buffReadOffset),
                                        ADDRESS_TYPE.PHYSICAL,
                                        butterflySize - buffReadOffset,
                                        false,
                                        physTypeValue,
                                        0);
                        if (objCreated)
                        {
                            memObjs.Add(newObj);

                            //second buffer chunk - assumes data collection stopped
                            newObj = new SPBMemDisasmObj();
                            // The second piece runs from the base for buffLimitOffset bytes; an
                            // end offset of 0 gives a zero-length read.
                            objCreated = newObj.Create(m_core,
                                          (ulong)0,
                                          (ulong)baseValue,
                                          ADDRESS_TYPE.PHYSICAL,
                                          buffLimitOffset,
                                          false,
                                          physTypeValue,
                                          0);
                            // The second object is added only when it is created; a failure leaves
                            // just the first piece in memObjs and returns false.
                            if (objCreated)
                            {
                                memObjs.Add(newObj);
                            }
                        }
                    }
                    else
                    {
                        //only buffer chunk - assumes data collection stopped
                        newObj = new SPBMemDisasmObj();
                        // A counterclockwise wrap reads only the tail from the start offset to the
                        // buffer end.
                        objCreated = newObj.Create(m_core,
                                        (ulong)0,
                                        (ulong)(baseValue + buffReadOffset),
                                        ADDRESS_TYPE.PHYSICAL,
                                        butterflySize - buffReadOffset,
                                        false,
                                        physTypeValue,
                                        0);
                        if (objCreated)
                        {
                            memObjs.Add(newObj);
                        }
                    }
                }
                else
                {
                    //only buffer chunk - assumes data collection stopped
                    newObj = new SPBMemDisasmObj();
                    // A flat range reads end - start bytes from base + start.
                    objCreated = newObj.Create(m_core,
                                    (ulong)0,
                                    (ulong)(baseValue + buffReadOffset),
                                    ADDRESS_TYPE.PHYSICAL,
                                    buffLimitOffset - buffReadOffset,
                                    false,
                                    physTypeValue,
                                    0);
                    if (objCreated)
                    {
                        memObjs.Add(newObj);
                    }
                    else
                    {
                        m_errorMsg = (newObj as SPBMemDisasmObj).ErrorMessage;
                    }
                }
                // The message comes from whichever object failed to create.
                if (!objCreated)
                    m_errorMsg = newObj.ErrorMessage;
                return objCreated;
            }
            catch (Exception)
            {
                // A failure in a register read or object creation returns false without updating
                // m_errorMsg.
                return false;
            }
        }



        /// <summary>
        /// This function returns an array list of BTHBTrace entries that have been sorted by offset
        /// </summary>
        /// <returns></returns>
        public ArrayList CreateTraceEntries(ref ArrayList regLoadEntryIndexes)
        {
            // Builds the memory objects, reads their memory, converts them to entries, and then
            // trims to the requested count; returns null on any failure, with ErrorMsg set where a
            // message is available.
            ArrayList memObjs = new ArrayList();
            ArrayList entryList = null;
            bool success = CreateBTHBMemObjs(ref memObjs);
            if (!success)
            {
                return entryList;
            }
            for (int i = 0; i < memObjs.Count; ++i)
            {
                // ReadTarget loads the memory each object covers before the entries are parsed.
                if (memObjs[i] is SPBMemDisasmObj)
                    ((DisasmDataObj)(memObjs[i] as SPBMemDisasmObj)).ReadTarget();
            }
            // A single piece is padded with null so BTHBTraceEntry always receives two slots, the
            // second empty when there is no wrap.
            if (memObjs.Count < 2)
            {
                memObjs.Add(null);
            }
            // Base and limit values are those cached by the ReadTarget calls in CreateBTHBMemObjs.
            entryList = BTHBTraceEntry.CreateTraceEntries(memObjs, m_regBase.Value, m_regLimit.Value, ref regLoadEntryIndexes);
            if (entryList == null)
            {
                this.m_errorMsg = "Failed to get trace entries";
                return entryList;
            }
            //Handle the case where the user wants a specific number of trace entries by removing the extra entries
            if (this.StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && (ulong)entryList.Count > this.StopAddress)
            {
                // Keeps the first StopAddress entries; for example, 12 entries with a count of 5
                // removes 7 starting at index 5.
                entryList.RemoveRange((int)this.StopAddress, entryList.Count - (int)(this.StopAddress));
            }
            else if (this.StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS && (ulong)entryList.Count > this.StopAddress)
            {
                // Keeps the last StopAddress entries; 12 entries with a count of 5 give a floor of
                // 7, so indices 0 to 6 are dropped and lines renumbered. Register-load indexes
                // below 7 are dropped, and the rest shift down by 7, so 9 becomes 2.
                int tempFloor = entryList.Count - (int)this.StopAddress;
                entryList.RemoveRange(0, entryList.Count - (int)this.StopAddress);
                BTHBTraceEntry.ResetLineNumbers(ref entryList);
                int i = 0;
                for (int j = 0; j < regLoadEntryIndexes.Count; ++j)
                {
                    if ((int)regLoadEntryIndexes[j] < tempFloor)
                        ++i;
                    else
                        regLoadEntryIndexes[j] = (int)regLoadEntryIndexes[j] - tempFloor;
                }
                // Removing the first i items requires regLoadEntryIndexes to be in ascending
                // order, so that those below the floor come first.
                regLoadEntryIndexes.RemoveRange(0, i);
            }

            return entryList;
        }

        /// <summary>
        /// For callers that do not need the register-load indexes; the collected indexes are
        /// discarded.
        /// </summary>
        public ArrayList CreateTraceEntries()
        {
            ArrayList dummy = new ArrayList();
            return this.CreateTraceEntries(ref dummy);
        }

        /// <summary>
        /// Writes the range actually read back into the grid, so a later read starts from what was
        /// shown.
        /// </summary>
        public void UpdateAddressFields(ArrayList entryList)
        {
            if (entryList == null)
                return;
            // The start is the first entry's offset plus the base register, re-read through
            // BaseAddress.
            this.StartAddress = (entryList[0] as BTHBTraceEntry).OffsetFromBase + this.BaseAddress;
            //if the stop address parameter is a positive or negative number of entries, we don't need to reassign it since it is invariant
            if ((StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS) && (this.StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS))
            {
                // The stop is the byte just past the last entry: its offset, plus its line count
                // times NUM_BYTES_PER_ENTRY, plus the base.
                this.StopAddress = (entryList[entryList.Count - 1] as BTHBTraceEntry).OffsetFromBase + (ulong)((entryList[entryList.Count - 1] as BTHBTraceEntry).NumLines * BTHBTraceEntry.NUM_BYTES_PER_ENTRY) + this.BaseAddress;
            }
        }
    }
}
