/*
 * Provides a window that searches target memory for a hex opcode pattern or a string and lists the
 * matching addresses. The user picks a node and core, sets the address range in MemAddrInput and
 * types search data into the two-row gcSearchData grid. On Read, UpdateInputAttributes copies
 * every input into the TargetMemorySearchController and calls SearchMemory; gcSearchResult then
 * pulls its rows on demand from the controller's AddressList through GetGridBuf. Opcode text is
 * grouped by the current display size and regrouped when that size changes. Each result row has a
 * Show button that opens a disassembly or memory dump feature at that address.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Globalization;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.HDTLib;

using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.TargetMemorySearch {
	public class FrmTargetMemorySearch : Form, IHDTForm, IHDTFeatureController {
		#region Use Parent Constructor to Throw Exception
		/// <summary>
		/// Passes only the feature name and the form name to the base; the SerializationInfo
		/// constructor lets the base rebuild a saved form.
		/// </summary>
		[Serializable]
		public class TargetMemorySearchFormDataObject : HDTLib.FormDataObject {
			public TargetMemorySearchFormDataObject(Form f) : base (FeatureNames.TargetMemorySearchForm, f.Name) { }
			public TargetMemorySearchFormDataObject(SerializationInfo info,StreamingContext context) : base (info, context) { }
		}
		#endregion

		#region Data Members
		/// <summary>
		/// Also sets how many XX pairs SetMask puts into the opcode mask, and the MaxLength of both
		/// input cells.
		/// </summary>
		private const int MaxLengthOfSearchData = 250;		// maximum number of 2 byte segments in opcode and segment fields

		protected HDTFeatureController hdtFeatureController1;
		protected MemoryAddressInput MemAddrInput;
		protected HDTGridControl gcSearchResult;
		protected GridControl gcSearchData;

		private System.Windows.Forms.Label lblSearchResult;
		private System.Windows.Forms.Label lblSearchData;
		
		/// <summary>
		/// Created in the constructor; Init adds the opcode and string radio buttons to it.
		/// </summary>
		private System.Windows.Forms.GroupBox grpBox;

		private string m_featureName;
		private TargetMemorySearchController m_controller;
		/// <summary>
		/// Set by RadioButton_Click; UpdateInputAttributes reads it to send either opcode bytes or
		/// string text to the controller.
		/// </summary>
		private SEARCHBY m_searchBy;
		/// <summary>
		/// Set from the bottom bar's selection in hdtFeatureController1_SelectedNodeCoreChanged and
		/// handed to the controller before each search.
		/// </summary>
		protected int m_currentNode;
		protected int m_currentCore;
		/// <summary>
		/// The display size the opcode text is currently grouped by; SetDataInOpcodeField compares
		/// the new size against it, so it must still hold the old size while SetMask runs.
		/// </summary>
		DataDisplayType m_dispType;

		private System.Windows.Forms.ContextMenu m_cmMemAddrInput;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radMemDump;
		private System.Windows.Forms.RadioButton radDisassem;
		/// <summary>
		/// Made in Init to point at GetGridBuf and passed to SetBufferSize, so the result grid asks
		/// for row styles only as it needs them.
		/// </summary>
		protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;

		#endregion 
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first because Init configures its controls; grpBox and
		/// m_dispType must also be set before Init, which adds to grpBox and calls SetMask with
		/// m_dispType.
		/// </summary>
		public FrmTargetMemorySearch(string featureName, TargetMemorySearchController c) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Routes pastes into the search data through gcSearchData_ClipboardPaste, which strips
			// tabs and line breaks.
			gcSearchData.ClipboardPaste += new GridCutPasteEventHandler(gcSearchData_ClipboardPaste);

			grpBox = new GroupBox();

			m_currentNode = 0;
			m_currentCore = 0;
			m_searchBy = SEARCHBY.OPCODE;
			m_dispType = DataDisplayType.DISP_32BIT;
			Init(featureName, (TargetMemorySearchController) c);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing )	{
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmTargetMemorySearch));
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.MemAddrInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.m_cmMemAddrInput = new System.Windows.Forms.ContextMenu();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.miPaste = new System.Windows.Forms.MenuItem();
			this.gcSearchResult = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcSearchData = new Syncfusion.Windows.Forms.Grid.GridControl();
			this.lblSearchResult = new System.Windows.Forms.Label();
			this.lblSearchData = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radDisassem = new System.Windows.Forms.RadioButton();
			this.radMemDump = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchData)).BeginInit();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = true;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 389);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController1.Size = new System.Drawing.Size(680, 24);
			this.hdtFeatureController1.TabIndex = 5;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = true;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = true;
			this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
			// 
			// MemAddrInput
			// 
			this.MemAddrInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LOGICAL;
			this.MemAddrInput.AutoPhysType = false;
			this.MemAddrInput.ContextMenu = this.m_cmMemAddrInput;
			this.MemAddrInput.core = null;
			this.MemAddrInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_8BIT;
			this.MemAddrInput.Dock = System.Windows.Forms.DockStyle.Left;
			this.MemAddrInput.Location = new System.Drawing.Point(0, 0);
			this.MemAddrInput.Name = "MemAddrInput";
			this.MemAddrInput.Size = new System.Drawing.Size(536, 64);
			this.MemAddrInput.TabIndex = 0;
			this.MemAddrInput.UseDisplaySize = false;
			// 
			// m_cmMemAddrInput
			// 
			this.m_cmMemAddrInput.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miCopy,
            this.miPaste});
			this.m_cmMemAddrInput.Popup += new System.EventHandler(this.m_cmMemAddrInput_Popup);
			// 
			// miCopy
			// 
			this.miCopy.Index = 0;
			this.miCopy.Shortcut = ((System.Windows.Forms.Shortcut)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.miCopy.Text = "Copy";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miPaste
			// 
			this.miPaste.Index = 1;
			this.miPaste.Shortcut = ((System.Windows.Forms.Shortcut)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.miPaste.Text = "Paste";
			this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// gcSearchResult
			// 
			this.gcSearchResult.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCell;
			this.gcSearchResult.ColCount = 2;
			this.gcSearchResult.ContextMenu = this.m_cmMemAddrInput;
			this.gcSearchResult.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
			this.gcSearchResult.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_128BIT;
			this.gcSearchResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcSearchResult.Location = new System.Drawing.Point(0, 173);
			this.gcSearchResult.Name = "gcSearchResult";
			this.gcSearchResult.RowCount = 0;
			this.gcSearchResult.Size = new System.Drawing.Size(680, 216);
			this.gcSearchResult.TabIndex = 4;
            this.gcSearchResult.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcSearchResult_CellButtonClicked);
			// 
			// gcSearchData
			// 
			this.gcSearchData.ColCount = 2;
			this.gcSearchData.ContextMenu = this.m_cmMemAddrInput;
			this.gcSearchData.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcSearchData.Data")));
			this.gcSearchData.DefaultColWidth = 100;
			this.gcSearchData.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
			this.gcSearchData.Dock = System.Windows.Forms.DockStyle.Top;
			this.gcSearchData.Location = new System.Drawing.Point(0, 88);
			this.gcSearchData.Name = "gcSearchData";
			this.gcSearchData.RowCount = 2;
			this.gcSearchData.Size = new System.Drawing.Size(680, 61);
			this.gcSearchData.TabIndex = 0;
			// 
			// lblSearchResult
			// 
			this.lblSearchResult.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSearchResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearchResult.Location = new System.Drawing.Point(0, 149);
			this.lblSearchResult.Name = "lblSearchResult";
			this.lblSearchResult.Size = new System.Drawing.Size(680, 24);
			this.lblSearchResult.TabIndex = 3;
			this.lblSearchResult.Text = "Search Result";
			this.lblSearchResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSearchData
			// 
			this.lblSearchData.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSearchData.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearchData.Location = new System.Drawing.Point(0, 64);
			this.lblSearchData.Name = "lblSearchData";
			this.lblSearchData.Size = new System.Drawing.Size(680, 24);
			this.lblSearchData.TabIndex = 1;
			this.lblSearchData.Text = "Search Data";
			this.lblSearchData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.MemAddrInput);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(680, 64);
			this.panel1.TabIndex = 6;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radDisassem);
			this.groupBox1.Controls.Add(this.radMemDump);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox1.Location = new System.Drawing.Point(546, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(131, 58);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Open Feature";
			// 
			// radDisassem
			// 
			this.radDisassem.Checked = true;
			this.radDisassem.Location = new System.Drawing.Point(16, 17);
			this.radDisassem.Name = "radDisassem";
			this.radDisassem.Size = new System.Drawing.Size(104, 18);
			this.radDisassem.TabIndex = 1;
			this.radDisassem.TabStop = true;
			this.radDisassem.Text = "Disassembly";
			this.radDisassem.CheckedChanged += new System.EventHandler(this.radDisassem_CheckedChanged);
			// 
			// radMemDump
			// 
			this.radMemDump.Location = new System.Drawing.Point(16, 35);
			this.radMemDump.Name = "radMemDump";
			this.radMemDump.Size = new System.Drawing.Size(104, 16);
			this.radMemDump.TabIndex = 0;
			this.radMemDump.Text = "Memory Dump";
			// 
			// FrmTargetMemorySearch
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 413);
			this.Controls.Add(this.gcSearchResult);
			this.Controls.Add(this.lblSearchResult);
			this.Controls.Add(this.gcSearchData);
			this.Controls.Add(this.lblSearchData);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.hdtFeatureController1);
			this.Name = "FrmTargetMemorySearch";
			this.Text = "FrmTargetMemorySearch";
			((System.ComponentModel.ISupportInitialize)(this.gcSearchResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchData)).EndInit();
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Methods
		/// <summary>
		/// Initializes target memory search form according to Target Memory Search controller information.
		/// </summary>
		/// <param name="featureName"> Name of the feature </param>
		/// <param name="controller"> Target Memory Search controller </param>
		private void Init(string featureName, IHDTController controller) {
			
			// With a null controller or one of another type, Init returns before any grid or input
			// setup.
			if (controller == null || !(controller is TargetMemorySearchController)) {
				return;
			}

			m_featureName = featureName;
			m_controller = (TargetMemorySearchController)controller;
			m_controller.UseSmartProgressBar = true;

			// HDTFeatureController properties
			hdtFeatureController1.WriteAllVisible = false;
			hdtFeatureController1.WriteChgVisible = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			// The node and core list is sized by the platform's cores per node, then preset from
			// the feature's "Open with Node" and "Open with Core" properties.
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
			hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));
			// Binds the address input to the core selected just above, so SetNodeCore must come
			// first.
			MemAddrInput.Init(Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()], true);
			MemAddrInput.OnDisplaySizeChanged += new MemoryAddressInput.DisplaySizeChangeDelegate(MemAddrInput_OnDisplaySizeChanged);
			gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);

			// Hides the row header column; FillSearchResultGrid writes the column titles into row
			// 0.
			gcSearchResult.Cols.Hidden[0] = true;
			FillSearchResultGrid();

			gcSearchData.Rows.Hidden[0] = true;		// hide grid row header
			gcSearchData.Cols.Hidden[0] = true;		// hide grid col header
			
			// Row 1 is the opcode search and row 2 the string search; column 1 holds the radio
			// button and column 2 the input.
			gcSearchData.RowCount = 2;
			gcSearchData.ColCount = 2;
			gcSearchData.ColWidths[1] = 110;		// width = 110px for col 1
			gcSearchData.ColWidths[2] = 450;		// width = 450px for col 2

			RadioButton rbOpcode = new RadioButton();
			rbOpcode.Text = "Opcode (in Hex)";
			rbOpcode.Checked = true;
			rbOpcode.Click += new EventHandler(RadioButton_Click);
			gcSearchData[1, 1].CellType = "Control";
			gcSearchData[1, 1].Control = rbOpcode;

			RadioButton rbString = new RadioButton();
			rbString.Text = "String";
			rbString.Checked = false;
			rbString.Click += new EventHandler(RadioButton_Click);
			gcSearchData[2, 1].CellType = "Control";
			gcSearchData[2, 1].Control = rbString;

			grpBox.Controls.Add(rbOpcode);
			grpBox.Controls.Add(rbString);

			gcSearchData[1, 2].CellType = "MaskEdit";
			// A '\0' prompt keeps empty mask positions blank instead of showing placeholder
			// characters.
			gcSearchData[1, 2].MaskEdit.PassivePromptCharacter = '\0';
			gcSearchData[1, 2].MaskEdit.PromptCharacter = '\0';
			gcSearchData[1, 2].MaxLength = MaxLengthOfSearchData;
			// Called with m_dispType itself, so SetDataInOpcodeField keeps the text as it is.
			SetMask(this.m_dispType);

			gcSearchData[2, 2].CellType = "TextBox";
			gcSearchData[2, 2].MaxLength = MaxLengthOfSearchData;
		}

		/// <summary>
		/// The second column's title follows the radio choice; this runs at start, on every Read
		/// and whenever radDisassem changes.
		/// </summary>
		private void FillSearchResultGrid() {
			gcSearchResult[0, 1].Text = "Address";
			if (radDisassem.Checked) {
				gcSearchResult[0, 2].Text = "Disassembly";
			} else {
				gcSearchResult[0, 2].Text = "Memory Dump";
			}
			gcSearchResult.ColWidths.ResizeToFit(GridRangeInfo.Row(1), GridResizeToFitOptions.IncludeHeaders);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns an object with the form's data - used for storing the feature
		/// </summary>
		public FormDataObject FormData {
			get {
				// Each get builds a new object that carries only the names.
				return new TargetMemorySearchFormDataObject(this);
			}
			set {
				// Only controller data is restored; values of any other type are ignored.
				if (value is TargetMemorySearchFormDataObject) {
					TargetMemorySearchFormDataObject dataObj = value as TargetMemorySearchFormDataObject;
					m_controller.ControllerData = dataObj.ControllerData;
				}
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Order matters: SetMask must see the old m_dispType to regroup the text; setting it first
		/// would make both sizes equal and skip regrouping.
		/// </summary>
		private void MemAddrInput_OnDisplaySizeChanged(MemoryAddressInput sender, DataDisplayType dispSize) {
			SetMask(dispSize);
			m_dispType = dispSize;
		}

		// sets mask into the opcode field according to data display size
		private void SetMask(DataDisplayType dispSize) {
			// The current text is read first because clearing the cell and replacing the mask
			// would otherwise lose it.
			string data = gcSearchData[1, 2].CellValue as string;
			string mask = string.Empty;

			// The enum value is treated as a bit count: for 16 bits, 16/8 = 2 bytes per unit, so
			// the mask becomes "XXXX XXXX ..." with a space after every unit.
			for (int i = 1; i <= MaxLengthOfSearchData; i++) {
				mask += "XX";
				if (i % ((int)dispSize / 8) == 0) {
					mask += " ";		// insert a space after the number of bytes of each data unit
				}
			}
			gcSearchData[1, 2].CellValue = "";
			gcSearchData[1, 2].MaskEdit.Mask = mask;
			SetDataInOpcodeField(data, dispSize);
		}

		// modifies the data in the mask according to data display size
		private string ModifyData(string[] datas, DataDisplayType dispSize) {
			string data = string.Empty;
			int dataUnitLength = (int)dispSize / 4;		// data unit length = (# bits)/4 bits per hex digit
			string temp;
			int k;

			foreach (string opt in datas) {
				temp = opt;
				k = temp.Length;
				while (k > 0) {
					if (temp.Length < dataUnitLength) {
						data += temp + " ";
					} else {
						data += temp.Substring(k - dataUnitLength, dataUnitLength) + " ";
						temp = temp.Remove(k - dataUnitLength, dataUnitLength);
					}
					k -= dataUnitLength;
				}
			}
			return data;
		}

		// set the data into the opcode field
		private void SetDataInOpcodeField(string data, DataDisplayType dispSize) {
			// Empty text needs no regrouping, since SetMask has already cleared the cell.
			if (data == string.Empty) {
				return;
			}
			data = data.Trim();

			string[] datas = data.Split(new char[]{ ' '});
			if (datas == null || datas.Length <= 0)
				return;

			string newData = string.Empty;
			// With different sizes, the text is first split into single bytes with the low byte
			// first, then rebuilt into units of the new size with their bytes turned back to high
			// byte first.
			if (dispSize == m_dispType) {
				newData = data;
			} else {
				 // first modifies data in byte unit
				string modifiedData = ModifyData(datas, DataDisplayType.DISP_8BIT);
				if (modifiedData == string.Empty)
					return;

				// Characters in one unit of the byte list, counting the spaces between bytes: for
				// 32 bits, 8 + 4 - 1 = 11, as in "34 12 78 56".
				int length = ((int)dispSize / 4) + ((int)dispSize / 8) - 1;
				int i = 0;
				string tempData;
				string[] tempDatas;
				int m;
				do {
					// Near the end, a trailing run that still holds a space is taken whole; one
					// without a space is appended as it stands, and the loop stops.
					if ((i + length) >= modifiedData.Length) {
						if (modifiedData.IndexOf(' ', i) != -1) {
							length = modifiedData.Length - i;
						} else {
							newData += modifiedData.Substring(i) + " ";
							break;
						}
					}
					tempData = modifiedData.Substring(i, length);
					tempDatas = tempData.Split(new char[]{ ' '});
					// Reverses the bytes inside the unit. For example, 16-bit "1234 5678" becomes
					// "34 12 78 56 " and then, at 32 bits, "56781234" followed by spaces.
					for (m = tempDatas.Length - 1; m >= 0; m--) {
						newData += tempDatas[m];
					}
					newData += " ";
					// Skips the space that separates one unit from the next.
					i += length + 1;
				} while (i <= modifiedData.Length);
			}
			gcSearchData[1, 2].CellValue = newData;
		}

		private void RadioButton_Click(object sender, EventArgs e) {
			RadioButton selectBtn = sender as RadioButton;
			if (selectBtn.Checked) {
				// The button is recognised by its text, which must match the text set in Init.
				if (selectBtn.Text == "Opcode (in Hex)") {
					m_searchBy = SEARCHBY.OPCODE;
				} else if (selectBtn.Text == "String") {
					m_searchBy = SEARCHBY.STRING;
				}
			}
			// Redraws the grid so the hosted radio buttons show their new state.
			gcSearchData.Refresh();
		}
		
		/// <summary>
		/// Header, inputs, search and then the grid, in that order; the controller's NumOfBytes is
		/// written back to the input, and a non-empty return string is shown as an error after the
		/// grid has been refreshed.
		/// </summary>
		private void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e) {
			FillSearchResultGrid();
			UpdateInputAttributes();
			string rtnStr = m_controller.SearchMemory();
			MemAddrInput.NumOfBytes = m_controller.NumOfBytes;
			RefreshGrid();
			if (rtnStr.Length > 0) {
				MessageBox.Show(this, rtnStr, "Target Memory Search Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void UpdateInputAttributes() {
			// Called before any input value is read below.
			MemAddrInput.RefreshIndexRegs();

			m_controller.RefreshDataNode = m_currentNode;
			m_controller.RefreshDataCore = m_currentCore;
			m_controller.core = MemAddrInput.core;
			m_controller.SegmentValue = MemAddrInput.SegValue;
			m_controller.SegmentOffsetValue = MemAddrInput.SegOffsetValue;
			m_controller.AddressType = MemAddrInput.AddrType;
			m_controller.NumOfBytes = MemAddrInput.NumOfBytes;
			m_controller.AutoPhysType = MemAddrInput.AutoPhysType;
			m_controller.PhysTypeValue = MemAddrInput.PhysTypeVal;
			m_controller.OffsetValue = MemAddrInput.OffsetValue;
			m_controller.DisplaySize = MemAddrInput.DisplaySize;
			m_controller.AddressMask = MemAddrInput.AddrMask;
			m_controller.SegmentMask = MemAddrInput.SegMask;
			m_controller.PhysAddrMask = MemAddrInput.PhysAddrMask;
			// Only one of OpcodeData or StringData is set per search; IsOpcodeSearch tells the
			// controller which one to use.
			if (m_searchBy == SEARCHBY.OPCODE) {
				m_controller.OpcodeData = GetOpcodeData();
				m_controller.IsOpcodeSearch = true;
			} else {
				m_controller.StringData = GetStringData();
				m_controller.IsOpcodeSearch = false;
			}
		}

		/// <summary>
		/// Each token is one unit written high digit first, and bytes are taken from its right end,
		/// so "1234" gives 0x34 then 0x12. Returns null for empty text.
		/// </summary>
		private byte[] GetOpcodeData() {
			string data = string.Empty;
			data = gcSearchData[1, 2].CellValue as string;
			if (data == string.Empty) {
				return null;
			}

			data = data.Trim();
			string[] datas = data.Split(new char[]{' '});
			if (datas == null || datas.Length <= 0) {
				return null;
			}

			ArrayList byteList = new ArrayList();
			foreach (string opt in datas) {
				string temp = opt;
				// An odd-length token gets a leading zero, so "123" becomes "0123" and gives 0x23,
				// 0x01. Empty tokens from double spaces add no bytes, and a non-hex digit makes
				// byte.Parse throw.
				if ((temp.Length % 2) != 0) {		// these two lines is to make sure
					temp = temp.Insert(0, "0");		// the hex number has even numbers of digits	before changing them into byte
				}
				int j;
				for (j = temp.Length; j > 0; j -= 2) {
					string str = temp.Substring(j - 2, 2);
					byte b = byte.Parse(str, NumberStyles.HexNumber);
					byteList.Add(b);
				}
			}
			byte[] outData = (byte[])byteList.ToArray(typeof(byte));
			return outData;
		}

		private string GetStringData() {
			string data = string.Empty;
			data = gcSearchData[2, 2].CellValue as string;
			// Returned as it stands; this is null when the cell holds no string.
			return data;
		}
		#endregion

		private void RefreshGrid() {
			gcSearchResult.RowCount = m_controller.AddressList.Count;
			// The buffer has 50 rows of room beyond the match count; its rows are filled by
			// GetGridBuf.
			gcSearchResult.SetBufferSize(m_controller.AddressList.Count + 50, gridBufDelegate);
			gcSearchResult.Refresh();
			gcSearchResult.ColWidths.ResizeToFit(GridRangeInfo.Row(1), GridResizeToFitOptions.IncludeHeaders);
		}

		/// <summary>
		/// Fills rows from TopRow up to, but not including, BottomRow, and never past AddressList.
		/// Buffer rows are counted from TopRow.
		/// </summary>
		private void GetGridBuf(GridDataBuffer gridData) {
			ArrayList data = m_controller.AddressList;

			for (int r = gridData.TopRow; r < gridData.BottomRow && r < data.Count; r++) {
				for (int c = 0; c < gridData.Buffer.GetLength(1); c++) {
					GridStyleInfo style = new GridStyleInfo();
					// Column 0 shows the address read-only through the address mask; every other
					// column gets a Show push button.
					if (c == 0) {
						style.Borders.Bottom = new GridBorder(GridBorderStyle.Custom);
						style.Borders.Right = new GridBorder(GridBorderStyle.Custom);
						HDTGridControl.SetCellProperties(style, null);
						style.MaskEdit.Mask = MemAddrInput.AddrMask;
						style.CellValue = data[r] as string;
						style.BackColor = Color.LightGray;
						style.ReadOnly = true;
					} else {
						style.CellType = "PushButton";
						style.Description = "Show";
					}
					gridData.Buffer[r - gridData.TopRow, c] = style;
				}
			}
		}

		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e) {
			m_currentNode = hdtFeatureController1.GetSelectedNode();
			m_currentCore = hdtFeatureController1.GetSelectedCore();
			// Rebinds the address input to the controller's core for the new node and core.
			MemAddrInput.ChangeCore(m_controller.GetCore(m_currentNode, m_currentCore));
		}

		// opens the disassembly form or memory dump form at the
		// address of the row whose button was clicked.
		private void gcSearchResult_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e) {
			// Acts only when the form is hosted under an IHDTApplication.
			if (base.ParentForm.Parent.Parent is IHDTApplication) {
				ArrayList outList = new ArrayList();
				string featureName = string.Empty;
				if (radDisassem.Checked) {
					featureName = FeatureNames.DisassemblyForm;
				} else {
					featureName = FeatureNames.MemoryDumpForm;
				}

				MemoryAddressInput.MemAddrInputControlData data = MemAddrInput.GetControlData();
				// The address is read from the cell to the left of the clicked button.
				string addrStr = gcSearchResult[e.RowIndex, e.ColIndex - 1].CellValue as string;
				int segOffset = addrStr.IndexOf(":", 0);
				// For a segment:offset address, only the offset part is parsed as hex. With a
				// previous segment offset of 0x100, "0010:0180" gives m_offsetValue 0x80 and
				// m_segOffsetValue 0x180. Without a colon, the whole text becomes the segment
				// offset.
				if (segOffset != -1) {
					string offsetStr = addrStr.Substring(segOffset + 1, addrStr.Length - segOffset - 1);
					ulong offsetValue = ulong.Parse(offsetStr, NumberStyles.HexNumber);
					data.m_offsetValue = offsetValue - data.m_segOffsetValue;
					data.m_segOffsetValue = offsetValue;
				} else {
					data.m_segOffsetValue = ulong.Parse(addrStr, NumberStyles.HexNumber);
				}
				outList.Add(data);

				// The new feature receives the edited control data as its only start argument.
				HDTGlobals.HDTApplication.CreateFeature(featureName, true, outList);
			}
		}

		private void miCopy_Click(object sender, EventArgs e) {
			// Focus is checked in order, so only the first control that holds focus copies.
			if (gcSearchData.ContainsFocus) {
				gcSearchData.CutPaste.Copy();
			} else if (gcSearchResult.ContainsFocus) {
				gcSearchResult.CutPaste.Copy();
			} else if (MemAddrInput.ContainsFocus) {
				MemAddrInput.HDTCopy();
			}
		}

		/// <summary>
		/// The result grid is left out of the paste targets.
		/// </summary>
		private void miPaste_Click(object sender, EventArgs e) {
			if (gcSearchData.ContainsFocus) {
				gcSearchData.CutPaste.Paste();
			} else if (MemAddrInput.ContainsFocus) {
				MemAddrInput.HDTPaste();
			}
		}

		/// <summary>
		/// One menu serves three controls: Paste is re-added for the input controls and removed for
		/// the result grid, and Copy is disabled on push button cells.
		/// </summary>
		private void m_cmMemAddrInput_Popup(object sender, EventArgs e) {
			if (MemAddrInput.ContainsFocus || gcSearchData.ContainsFocus) {
				if (!miCopy.Enabled) {
					miCopy.Enabled = true;
				}
				if (this.m_cmMemAddrInput.MenuItems.Contains(miPaste) == false) {
					this.m_cmMemAddrInput.MenuItems.Add(miPaste);
				}
			} else if (gcSearchResult.ContainsFocus) {
				if (gcSearchResult[gcSearchResult.CurrentCell.RowIndex, gcSearchResult.CurrentCell.ColIndex].CellType == "PushButton") {
					miCopy.Enabled = false;
				} else {
					miCopy.Enabled = true;
				}
				if (this.m_cmMemAddrInput.MenuItems.Contains(miPaste) == true) {
					this.m_cmMemAddrInput.MenuItems.Remove(miPaste);
				}
			}
		}

		/// <summary>
		/// Exposes the bottom bar that carries the node, core and Read controls.
		/// </summary>
		public HDTFeatureController HDTFeatureController {
			get {
				return this.hdtFeatureController1;
			}
		}

		/// <summary>
		/// Tabs and line breaks are stripped so that copied multi-cell text lands in the current
		/// cell as one line; e.Handled stops the grid's own paste. When the clipboard holds no
		/// text, e.Handled is left unset.
		/// </summary>
		private void gcSearchData_ClipboardPaste(object sender, GridCutPasteEventArgs e) {
			string clipData = (string)Clipboard.GetDataObject().GetData(DataFormats.StringFormat);
			if (clipData == null) {
				return;
			}
			clipData = clipData.Replace("\t", "");
			clipData = clipData.Replace("\r", "");
			clipData = clipData.Replace("\n", "");
			gcSearchData.CurrentCell.Renderer.ControlText = clipData;
			e.Handled = true;
		}

		protected override bool ProcessDialogChar(char charCode) {
			// If we're the top-level form or control, we need to do the mnemonic handling
			if (this.ProcessMnemonic (charCode)) {
				return true;
			}
			return base.ProcessDialogChar(charCode);
		}

		/// <summary>
		/// Only this button is hooked, since checking or unchecking either button of the pair
		/// raises this event.
		/// </summary>
		private void radDisassem_CheckedChanged(object sender, EventArgs e) {
			FillSearchResultGrid();
		}

	}
}
