/*
 * Shows an editable cache address in a two-row grid and keeps its parts in step: tag, line index
 * and offset are bit fields of a hex physical address, and editing any of them rebuilds the others
 * through OnDataChanged. The address can also come from CS:rIP of the current core or from an
 * entry added to the combo list, chosen in the combo cell at row 2, column 6. Bit positions come
 * from register fields read once in the constructor. All values are held as hex strings and parsed
 * with Convert.ToUInt64(…, 16) wherever they are read, and GetControlData and SetControlData save
 * and restore them as strings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions;
using CacheArrays = LANLETRA.HDT.Functions.CacheArrays;

namespace LANLETRA.HDT.HDTLib.Caches
{
	public class CacheAddressControl : System.Windows.Forms.UserControl, IHDTCopyPaste
	{
        protected LANLETRA.HDT.HDTLib.HDTGridControl gcCacheAddress;
        private System.ComponentModel.Container components = null;

        private HDTGridTextBoxObject m_tag = null;
        private HDTGridTextBoxObject m_index = null;
        private HDTGridTextBoxObject m_bank = null;
        private HDTGridTextBoxObject m_numOfLines = null;
        private HDTGridTextBoxObject m_physAddr = null;

        private RegisterField m_indexField = null;
        private RegisterField m_tagField = null;
        private RegisterField m_bankField = null;

        /// <summary>
        /// Choices for the source combo; it starts with "CS:rIP" and "User" and grows through
        /// AddPhysicalAddress, which keeps entries unique.
        /// </summary>
        private StringCollection m_coll = null;

        /// <summary>
        /// Guard for OnDataChanged, which writes all four address objects; if those writes raise
        /// OnDataChanged again, the nested calls stop at this flag instead of recomputing.
        /// </summary>
        private bool m_ignoreDataChanges = false;

        /// <summary>
        /// True while the physical address is being written from CS:rIP, so the source combo keeps
        /// showing "CS:rIP".
        /// </summary>
        private bool m_settingCSrIP = false;

        /// <summary>
        /// Core whose registers feed SetCSrIPValue; it starts as Platform.Current[0,0] and
        /// ChangeCore replaces it.
        /// </summary>
        private Core m_core = null;

        private EventHandler m_currentCellChangedEvent = null;

		public CacheAddressControl()
        {
            InitializeComponent();

            m_currentCellChangedEvent = new EventHandler(gcCacheAddress_CurrentCellChanged);
            this.gcCacheAddress.CurrentCellChanged += m_currentCellChangedEvent;

            m_coll = new StringCollection();
            m_coll.AddRange(new string[] { "CS:rIP", "User" });
            m_core = Platform.Current[0,0];

            // Each object is given its Data before its handler is attached, so these first values
            // go in without running OnDataChanged.
            m_tag = new HDTGridTextBoxObject("HHHHHHH");
            m_tag.ShowStateInfo = false;
            m_tag.Data = "0";
            m_tag.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);

            m_index = new HDTGridTextBoxObject("HHH");
            m_index.ShowStateInfo = false;
            m_index.Data = "0";
            m_index.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);

            m_bank = new HDTGridTextBoxObject("HH");
            m_bank.ShowStateInfo = false;
            m_bank.Data = "0";
            m_bank.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);

            m_physAddr = new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH");
            m_physAddr.ShowStateInfo = false;
            m_physAddr.Data = "0";
            m_physAddr.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);

            m_numOfLines = new HDTGridTextBoxObject("HHH");
            m_numOfLines.ShowStateInfo = false;
            // Data is parsed as hex, so "020" here and "20" in Init both mean 0x20, that is 32
            // lines.
            m_numOfLines.Data = "020";
            m_numOfLines.OnDataChanged += new HDTGridObject.DataChangedDelegate(NumLinesChanged);

            // The index and offset layouts come from array 17 and the tag layout from array 15 of
            // m_core; OnDataChanged uses their StartBit and EndBit to split and build the address.
            CacheArrays.CacheArray ICache = m_core.CacheArray.CacheArrayByID(17);
            CacheArrays.CacheArray TagArrayA = m_core.CacheArray.CacheArrayByID(15);

            m_indexField = ICache.GetField("Index");
            m_tagField = TagArrayA.GetField("Tag");
            m_bankField = ICache.GetField("Bank");
            
            Init();
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CacheAddressControl));
            this.gcCacheAddress = new LANLETRA.HDT.HDTLib.HDTGridControl();
            ((System.ComponentModel.ISupportInitialize)(this.gcCacheAddress)).BeginInit();
            this.SuspendLayout();
            // 
            // gcCacheAddress
            // 
            this.gcCacheAddress.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ActivateAndStartCellEdit;
            this.gcCacheAddress.ColCount = 7;
            this.gcCacheAddress.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gcCacheAddress.ColWidths")));
            this.gcCacheAddress.DefaultColWidth = 70;
            this.gcCacheAddress.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTable3D;
            this.gcCacheAddress.DefaultRowHeight = 20;
            this.gcCacheAddress.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcCacheAddress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcCacheAddress.Location = new System.Drawing.Point(0, 0);
            this.gcCacheAddress.Name = "gcCacheAddress";
            this.gcCacheAddress.RowCount = 2;
            this.gcCacheAddress.Size = new System.Drawing.Size(584, 80);
            this.gcCacheAddress.TabIndex = 0;
            this.gcCacheAddress.Text = "gridControl1";
            // 
            // CacheAddressControl
            // 
            this.Controls.Add(this.gcCacheAddress);
            this.Name = "CacheAddressControl";
            this.Size = new System.Drawing.Size(552, 80);
            ((System.ComponentModel.ISupportInitialize)(this.gcCacheAddress)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// GetDisplayString recognises these label cells by the "Static" cell type and writes them
        /// followed by ": ".
        /// </summary>
        private void AddStatic(int row, int col, string text)
        {
            GridStyleInfo si = new GridStyleInfo();

            si.CellType = "Static";
            si.CellValue = text;
            si.TextAlign = GridTextAlign.Left;
            si.BackColor = SystemColors.Control;
            si.Font.Size = 9;

            gcCacheAddress[row, col] = si;
        }

        private void AddHexTextBox(int row, int col, string mask, int maxVal)
        {
            gcCacheAddress.AddHDTTextBox(row, col);
            gcCacheAddress[row, col].HorizontalAlignment = GridHorizontalAlignment.Left;
            gcCacheAddress[row, col].MaskEdit.Mask = mask;
            gcCacheAddress[row, col].ValidateValue.Maximum = maxVal;
        }

        /// <summary>
        /// Builds the exclusive drop-down used as the address source selector; its choice list is
        /// the m_coll object that AddPhysicalAddress extends.
        /// </summary>
        private void AddComboBox(int row, int col, StringCollection coll)
        {
            GridStyleInfo si = new GridStyleInfo();
            si.CellType = "ComboBox";
            si.MaskEdit.MaxValue = 0x10;
            si.ChoiceList = coll;
            si.DropDownStyle = GridDropDownStyle.Exclusive;

            gcCacheAddress[row, col] = si;
        }

        private void Init()
        {
            // With row 0 and column 0 hidden, the layout uses rows 1–2 and columns 1–7, the same
            // range that GetDisplayString walks.
            gcCacheAddress.Rows.Hidden[0] = true;
            gcCacheAddress.Cols.Hidden[0] = true; 

            AddStatic(1, 1, "Tag");
            gcCacheAddress.AddHDTGridObject(1, 2, m_tag);

            AddStatic(1, 3, "Line Index");
            gcCacheAddress.AddHDTGridObject(1, 4, m_index);

            AddStatic(1, 5, "Offset");
            // The offset value cell spans columns 6–7 of row 1 through a covered range.
            gcCacheAddress[1, 6].MergeCell = GridMergeCellDirection.RowsInColumn;
            gcCacheAddress.CoveredRanges.Add(GridRangeInfo.Cells(1, 6, 1, 7));
            gcCacheAddress.AddHDTGridObject(1, 6, m_bank);

            AddStatic(2, 1, "Number Of Lines");
            m_numOfLines.Data = "20";
            gcCacheAddress.AddHDTGridObject(2, 2, m_numOfLines);

            AddStatic(2, 3, "Physical Address");
            // The physical address spans columns 4–5 and the combo spans columns 6–7 of row 2;
            // CurrentCellChanged, ChangeCore, GetControlData and SetControlData all reach the
            // combo as cell (2, 6).
            gcCacheAddress[2, 4].MergeCell = GridMergeCellDirection.RowsInColumn;
            gcCacheAddress.CoveredRanges.Add(GridRangeInfo.Cells(2, 4, 2, 5));
            gcCacheAddress.AddHDTGridObject(2, 4, m_physAddr);

            gcCacheAddress[2, 6].MergeCell = GridMergeCellDirection.RowsInColumn;
            gcCacheAddress.CoveredRanges.Add(GridRangeInfo.Cells(2, 6, 2, 7));
            AddComboBox(2, 6, m_coll);
            // The combo is made the current cell before SetComboBoxText, which is given only the
            // grid; the combo starts on "CS:rIP".
            gcCacheAddress.CurrentCell.MoveTo(2, 6);

            FormUtilities.SetComboBoxText(gcCacheAddress, m_coll[0]);
        }

        /// <summary>
        /// Write-only; the value is stored as uppercase hex without padding, e.g. 0x1F40 becomes
        /// "1F40".
        /// </summary>
        public ulong CSRIP
        {
            set
            {
                m_physAddr.Data = value.ToString("X");
            }
        }

        /// <summary>
        /// Reads CSBase and rIP from the target and turns them into a physical address in two steps
        /// through m_core's operating mode. If either read returns false nothing is written;
        /// because &amp;&amp; short-circuits, rIP is not read when the CSBase read fails.
        /// </summary>
        private void SetCSrIPValue()
        {
            Register csbase = m_core.RegisterArray.RegByID(RegIds.CSBase);
            Register rIP = m_core.RegisterArray.RegByID(RegIds.rIP);

            if (csbase.ReadTarget() && rIP.ReadTarget())
            {
                // Both start at ulong.MaxValue and are passed by ref; whatever the translation
                // calls leave in physAddress is what gets written.
                ulong linearAddress = ulong.MaxValue;
                ulong physAddress = ulong.MaxValue;

                m_core.OperatingMode.LogicalToLinear(csbase.Value, rIP.Value, ref linearAddress);
                m_core.OperatingMode.LinearToPhysical(linearAddress, ref physAddress);

                // The flag is held during the write so OnDataChanged leaves the combo text alone,
                // and the finally block clears it even if the write throws.
                m_settingCSrIP = true;
                try
                {
                    this.CSRIP = physAddress;
                }
                finally
                {
                    m_settingCSrIP = false;
                }
            }
        }

        /// <summary>
        /// Acts only when the combo cell (2, 6) is current. "CS:rIP" loads the address from the
        /// registers, and "User" resets it to 0. Any other non-empty string, such as a 16-digit
        /// entry from AddPhysicalAddress, is taken as the address.
        /// </summary>
        private void gcCacheAddress_CurrentCellChanged(object sender, EventArgs e)
        {
            GridCurrentCell cell = gcCacheAddress.CurrentCell;

            if (cell.RowIndex == 2 && cell.ColIndex == 6)
            {
                string controlValue = (string)cell.Renderer.ControlValue;

                if (controlValue == string.Empty)
                    return;

                if (controlValue == "CS:rIP")
                {
                    SetCSrIPValue();
                    return;
                }

                if (controlValue == "User")
                {
                    m_physAddr.Data = "0";
                    return;
                }

                //
                // custom address
                //
                gcCacheAddress[2,6].CellValue = "User";
                // The selected string is copied as it stands, so it has to parse as hex when
                // OnDataChanged reads it.
                m_physAddr.Data = controlValue;
                gcCacheAddress[2,6].Text = "";
            }
        }

        /// <summary>
        /// The combo is made current first so that GetComboBoxText, which takes only the grid,
        /// reads the source combo; the address is reloaded only when the source is CS:rIP, and a
        /// user address is left as it was.
        /// </summary>
        public void ChangeCore(Core core)
        {
            gcCacheAddress.CurrentCell.MoveTo(2, 6);
            m_core = core;
            if (FormUtilities.GetComboBoxText(gcCacheAddress) == "CS:rIP")
            {
                SetCSrIPValue();
            }
        }

        /// <summary>
        /// Handles the tag, index, offset and physical address objects. The range checks run before
        /// the guard; a value over its limit is replaced by the limit and the method returns
        /// without rebuilding the address. Text that is not hex makes Convert throw.
        /// </summary>
        private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
            ulong value = Convert.ToUInt64(gridObject.Data, 16);

            if (gridObject == m_index && value > Cache.iIndexMax)
            {
                MessageBox.Show("The input [line index] exceeds the maximum value [1FF]");
                m_index.Data = "1FF";
                return;
            }

            if (gridObject == m_bank && value > Cache.iOffsetMax)
            {
                MessageBox.Show("The input [offset] exceeds the maximum value [3F]");
                m_bank.Data = "3F";
                return;
            }
                        
            if (!m_ignoreDataChanges)
            {
                m_ignoreDataChanges = true;

                // The current address is the base, and the edited field's bits are replaced in it
                // so the other fields keep theirs. For example, with an index field at bits 6–14,
                // entering index 3 into address 0x1000 gives 0xC0.
                ulong physAddr = Convert.ToUInt64(m_physAddr.Data, 16);

                if (gridObject != m_physAddr)
                {
                    if (gridObject == m_tag)
                    {
                        HDTUtilities.SetBitsValue(ref physAddr, m_tagField.StartBit, m_tagField.EndBit, value);
                    }
                    else if (gridObject == m_index)
                    {
                        HDTUtilities.SetBitsValue(ref physAddr, m_indexField.StartBit, m_indexField.EndBit, value);
                    }
                    else if (gridObject == m_bank)
                    {
                        // The offset is placed from bit 0 up to the bank field's end bit rather
                        // than from its start bit, and the read-back below uses the same range.
                        HDTUtilities.SetBitsValue(ref physAddr, 0, m_bankField.EndBit, value);
                    }
                }

                // Writing all four objects back, including the one just edited, makes tag, index
                // and offset agree with the address, all in uppercase hex without leading zeros.
                m_physAddr.Data = physAddr.ToString("X");
                m_tag.Data = HDTUtilities.GetBitsValue(physAddr, m_tagField.StartBit, m_tagField.EndBit).ToString("X");
                m_index.Data = HDTUtilities.GetBitsValue(physAddr, m_indexField.StartBit, m_indexField.EndBit).ToString("X");
                m_bank.Data = HDTUtilities.GetBitsValue(physAddr, 0, m_bankField.EndBit).ToString("X");

                // During SetCSrIPValue the combo keeps "CS:rIP"; any other edit marks the address
                // as a user value.
                if (!m_settingCSrIP)
                    gcCacheAddress[2,6].Text = "User";  // when other parameters have changed, treat it as custom address

                m_ignoreDataChanges = false;
            }
        }

        /// <summary>
        /// Limits the line count to 0x200, that is 512. The handler is detached while "200" is
        /// written so the clamp does not run this method again; removing a new delegate for the
        /// same method and target detaches the existing one.
        /// </summary>
        private void NumLinesChanged(HDTGridObject gridObject, EventArgs e)
        {
            if (Convert.ToUInt64(gridObject.Data, 16) > 0x200)
            {
                MessageBox.Show("The input [number of lines] exceeds the maximum value [200]");
                gridObject.OnDataChanged -= new HDTGridObject.DataChangedDelegate(NumLinesChanged);
                gridObject.Data = "200";
                gridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(NumLinesChanged);
            }

        }

        /// <summary>
        /// Builds a plain-text copy of the grid row by row: labels get ": ", values get ",   ",
        /// empty cells are skipped and each row ends with a newline. For example, row 1 can read
        /// "Tag: 0,   Line Index: 0,   Offset: 0,   ".
        /// </summary>
        public string GetDisplayString()
        {
            string result = "";

            for (int i = 1; i <= gcCacheAddress.RowCount; ++i)
            {
                for (int j = 1; j <= gcCacheAddress.ColCount; ++j)
                {
                    if (gcCacheAddress[i, j].Text.Length >= 1)
                    {
                        result += gcCacheAddress[i, j].Text;

                        if (gcCacheAddress[i, j].CellType == "Static")
                            result += ": ";
                        else
                            result += ",   ";
                    }
                }

                result += Environment.NewLine;
            }

            return result;
        }

        #region Get/Set Methods

        /// <summary>
        /// Parsed as hex, so the default "20" returns 32.
        /// </summary>
        public ulong NumberOfLineIndex
        {
            get
            {
                return Convert.ToUInt64(m_numOfLines.Data, 16);
            }
        }

        public ulong PhysicalAddress
        {
            get
            {
                return Convert.ToUInt64(m_physAddr.Data, 16);
            }
        }

        /// <summary>
        /// The address is left-padded with zeros to 16 characters before the duplicate check, so
        /// "1F40" and "0000000000001F40" count as one entry; longer strings are kept as they are.
        /// </summary>
        public void AddPhysicalAddress(string address)
        {
            string paddedAddress = address.PadLeft(16, '0');
            if (!m_coll.Contains(paddedAddress))
            {
                m_coll.Add(paddedAddress);
            }
        }

        /// <summary>
        /// Stored as uppercase hex, e.g. 64 becomes "40".
        /// </summary>
        public void UpdateNumberOfLines(ulong numLines)
        {
            m_numOfLines.Data = numLines.ToString("X");
        }

        #endregion

        #region Copy/Save Methods

        /// <summary>
        /// Captures the line count and the address as their hex strings, and the combo cell value
        /// as text.
        /// </summary>
        public CacheAddrControlData GetControlData()
        {
            CacheAddrControlData result = new CacheAddrControlData();
            result.m_numberoflines = m_numOfLines.Data;
            result.m_physAddr = m_physAddr.Data;
            result.m_type = gcCacheAddress[2,6].CellValue.ToString();
            return result;
        }

        /// <summary>
        /// A null argument is ignored. The address is written before the combo value, so the saved
        /// source is the last value put into cell (2, 6).
        /// </summary>
        public void SetControlData(CacheAddrControlData controlData)
        {
            if (controlData != null)
            {
                m_physAddr.Data = controlData.m_physAddr;
                m_numOfLines.Data = controlData.m_numberoflines;
                gcCacheAddress[2, 6].CellValue = controlData.m_type;
            }
        }

        #endregion

        #region IHDTCopyPaste Members

        public void HDTCopy()
        {
            gcCacheAddress.HDTCopy();
        }

        public void HDTPaste()
        {
            gcCacheAddress.HDTPaste();
        }

        #endregion


    }

    /// <summary>
    /// Serializable holder for the three strings that GetControlData produces.
    /// </summary>
    [Serializable()]
    public class CacheAddrControlData
    {
        public string m_numberoflines;
        public string m_physAddr;
        public string m_type;
    }
}
