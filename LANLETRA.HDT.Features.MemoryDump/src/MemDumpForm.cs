/*
 * Shows a block of target memory in a virtual grid and lets the user pick an address, read it,
 * edit cells, fill memory, write changes back, and save, load or print the result. A Read click
 * copies the address inputs into the MDController (directly, or after translating to a physical
 * address), calls ReadTarget, then UpdateThingsAfterRead sizes the grid. The grid pulls visible
 * cells on demand through GetGridBuf, which asks the controller for address strings, data objects
 * and code-column bytes. The m_refresh flag stays false until the first read or load and gates
 * auto-tracking, resizing and context-menu setup. Single-step and DBReady events from the JTAG
 * layer re-read the memory when auto-tracking is checked, and the form must be built with Init for
 * any of this to be wired.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using System.Drawing.Printing;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;


namespace LANLETRA.HDT.Features.MemoryDump
{
	/// <summary>
	/// Summary description for MemDumpForm.
	/// </summary>
	public class MemDumpForm : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTInitialize, IHDTFeatureController
	{
		/// <summary>
		/// Serializable snapshot of the form: the address input settings plus the controller's
		/// data, written by the .md save and read back through FormData.
		/// </summary>
		[System.Serializable] 
		public class MemDumpFormData : FormDataObject
		{
			public MemoryAddressInput.MemAddrInputControlData m_memAddrInputData;
			public MDController.MDControllerData m_MDControllerData;

			/// <summary>
			/// The form passed in must be a MemDumpForm, because the cast result is dereferenced
			/// straight away to fetch the feature name.
			/// </summary>
			public MemDumpFormData(System.Windows.Forms.Form f) : base((f as MemDumpForm).m_featureName, f.Name) {}

			public MemDumpFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
				// The address input entry is optional: GetValue throws when the name is absent, so
				// a missing entry becomes null, matching GetObjectData, which skips it when null.
				try
				{
					m_memAddrInputData = info.GetValue("m_memAddrInputData", typeof(MemoryAddressInput.MemAddrInputControlData)) as MemoryAddressInput.MemAddrInputControlData;
				}
				catch
				{
					m_memAddrInputData = null;
				}
				
				// The controller data has no fallback, so a stream without this entry makes
				// deserialization throw.
				m_MDControllerData = info.GetValue("m_MDControllerData", typeof(MDController.MDControllerData)) as MDController.MDControllerData;
			}

			public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
			{ 
				base.GetObjectData(info, context);

				if (null != m_memAddrInputData)
				{
					info.AddValue("m_memAddrInputData", m_memAddrInputData);
				}
				info.AddValue("m_MDControllerData", m_MDControllerData);
			} 
		}
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelNodeCore;
		private System.Windows.Forms.MenuItem menuItemLoad;
		private System.Windows.Forms.MenuItem menuItemSaveAs;
		/// <summary>
		/// Stays null until Init receives an MDController; most handlers dereference it without
		/// checking.
		/// </summary>
		private MDController m_controller = null;

		protected HDTFeatureController hdtFeatureController1;

		protected string m_featureName;
		protected MemoryAddressInput MemAddrInput;
		protected HDTGridControl GridMemData;
		protected GridControl GridPrint;
		protected System.Windows.Forms.Label labelAddrPageInfo;
		protected ContextMenu contextMenu1;
		protected MenuItem menuItemPrint;
		protected ImageList imageBPIcons;
		/// <summary>
		/// Callback the grid invokes to fill its buffer of visible rows; created in Init and handed
		/// to the grid on each RefreshGrid.
		/// </summary>
		protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
		protected int m_contextMenu1InitialCount;
		protected System.Windows.Forms.Button buttonFillMem_Breakpoints;
		/// <summary>
		/// Node and core chosen in the feature controller; copied into the controller's
		/// RefreshDataNode and RefreshDataCore before each read.
		/// </summary>
		protected int m_currentNode = 0;
		protected int m_currentCore = 0;
		private MenuItem menuItem1;
		private CheckBox cbDumpPhysMem;
		protected CheckBox chkBoxAutoTrack;
		protected GridRowColSizeEventHandler m_ResizeEvent;
		/// <summary>
		/// Zero until the first resize pass records the grid width; a nonzero value enables the
		/// adaptive column sizing in ResizeGridMemData.
		/// </summary>
		private int m_previousGridWidth = 0;
		private bool m_ResizeHandled = false;	// flag for when the grid is resized due to a user action
        protected bool m_refresh = false;	// flag used for the auto refresh which allows the grid to refresh when an event occurs
		protected string m_fileName = "";
		protected bool m_readerMode = false;		// class is in reader mode																						
		public MemDumpForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Constructor for real use; the parameterless one leaves the controller null and no events
		/// hooked.
		/// </summary>
		public MemDumpForm(string featureName, IHDTController controller)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Init(featureName, controller);
		}
		protected virtual void Init(string featureName, IHDTController controller)
		{
			m_featureName = featureName;
			// Any other controller type leaves m_controller null, and Init returns before hooking
			// events or clearing the designer's row and column counts.
			if (controller is MDController)
			{
				m_controller = (MDController)controller;
			}

			if (null == m_controller) return;

			GridMemData.ShowDisplaySize(false);

			// Row 0 and column 0 are headers and are hidden; column 1 still gets the "BP" header
			// text.
			GridMemData.Rows.Hidden[0] = true;
			GridMemData.Cols.Hidden[0] = true;

			GridMemData[0, 1].Text = "BP";

			hdtFeatureController1.WriteAllVisible = false;
			hdtFeatureController1.WriteChangeEnabled = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;

            // The node and core picker must be set up before the GetSelectedNode and
            // GetSelectedCore calls below.
            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

			MemAddrInput.Init(m_controller.GetCore((int)hdtFeatureController1.GetSelectedNode(), (int)hdtFeatureController1.GetSelectedCore()), true);
			MemAddrInput.OnDisplaySizeChanged += new MemoryAddressInput.DisplaySizeChangeDelegate(MemAddrInput_OnDisplaySizeChanged);

			// The controller reports changed memory blocks here, and the handler redraws only when
			// the change falls in the visible rows.
			m_controller.OnMemBlockUpdate += new MDController.UpdateMemBlockDelegate(MemDumpForm_OnMemBlockUpdate);

			gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);

			// Both events are static or global, so they are removed in MemDumpForm_Closed;
			// otherwise they would keep this form reachable after it closes.
			JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(jtagLib_OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);

			m_contextMenu1InitialCount = contextMenu1.MenuItems.Count;

			// setup auto tracking check box
			chkBoxAutoTrack.Visible = false;
			chkBoxAutoTrack.Text	= "Auto Track SS:rSP";
			
			// The physical-dump checkbox appears only under this feature name; forms using other
			// names keep it hidden.
			if (featureName == HDT.Functions.FeatureNames.MemoryDumpForm)
			{
				cbDumpPhysMem.Visible = true;
			}

			// The grid starts empty and gets its size from the first read or load.
			GridMemData.RowCount = 0;
			GridMemData.ColCount = 0;
		}
		/// <summary>
		/// Sets a column width by the column's role: header column ignored, breakpoint column 1
		/// collapsed to zero, separator columns 5 pixels, one-character code columns 15 pixels,
		/// other columns scaled by text length.
		/// </summary>
		protected virtual void SetColWidth(int col)
		{
			if (0 >= col) return;
			if (1 == col)
			{
				GridMemData.ColWidths[col] = 0;
				return;
			}
			if ((m_controller.ObjRightCol + 1 == col) || (m_controller.RightMarginCol == col))
			{
				GridMemData.ColWidths[col] = 5;
				return;
			}

			if ((m_controller.CodeLeftCol <= col) && (m_controller.CodeRightCol >= col))
			{
				GridMemData.ColWidths[col] = 15;
				return;
			}
			// Narrower text gets more pixels per character: length 4 gives 48, length 8 gives 80,
			// length 16 gives 144.
			int len = m_controller.GetTextLength(col);
			if (len < 5) GridMemData.ColWidths[col] = len * 12;
			else if (len < 9) GridMemData.ColWidths[col] = len * 10;
			else GridMemData.ColWidths[col] = len * 9;
		}

		/// <summary>
		/// Resizes the grid, registers the 50-row buffer callback and redraws, which makes the grid
		/// call GetGridBuf for the visible rows.
		/// </summary>
		protected virtual void RefreshGrid(int numRows, int numCols)
		{
			GridMemData.RowCount = numRows;
			GridMemData.ColCount = numCols;
			GridMemData.SetBufferSize(50, gridBufDelegate);
			GridMemData.Refresh();
		}
		/// <summary>
		/// Used when the controller holds data marked as reader mode: every input that could start
		/// a read, write or fill is disabled and the grid becomes read-only.
		/// </summary>
		protected virtual void SetReaderMode()
		{
			m_readerMode = true;
			hdtFeatureController1.ButtonsEnabled = false;
			hdtFeatureController1.NodeCoreEnabled = false;
			MemAddrInput.Enabled = false;
			buttonFillMem_Breakpoints.Enabled = false;
			GridMemData.SetViewState(HDTGridState.READONLY);
		}

		/// <summary>
		/// Re-enables the inputs that SetReaderMode disabled.
		/// </summary>
		protected virtual void SetFullMode()
		{
			m_readerMode = false;

			hdtFeatureController1.ButtonsEnabled = true;
			hdtFeatureController1.NodeCoreEnabled = true;
			MemAddrInput.Enabled = true;
			buttonFillMem_Breakpoints.Enabled = true;
		}

		/// <summary>
		/// Colours a cell by value status: filled values red, compared values blue, anything else
		/// black.
		/// </summary>
		protected void SetTextColor(GridStyleInfo cell, VALUE_STATUS status)
		{
			if (status == VALUE_STATUS.VS_MEM_BLK_FILL)
			{
				cell.TextColor = System.Drawing.Color.Red;
				return;
			}

			if (status == VALUE_STATUS.VS_MEM_BLK_COMPARE)
			{
				cell.TextColor = System.Drawing.Color.Blue;
				return;
			}

			cell.TextColor = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Hook for derived forms; called when a cell is activated or changed once data is shown.
		/// </summary>
		protected virtual void SetupContextMenu() { }

		/// <summary>
		/// Recomputes the columns when the display size changes, and rebuilds the grid only if data
		/// is already shown.
		/// </summary>
		protected void MemAddrInput_OnDisplaySizeChanged(MemoryAddressInput sender, DataDisplayType dispSize)
		{
			if (sender == MemAddrInput)
			{
				// The width in bytes of one displayed object, doubled until it reaches the minimum
				// code width; for example, if the cast gives 16 the start is 2 bytes, and with a
				// minimum of 8 it goes 2, 4, 8.
				int numCodeBytes = (int)MemAddrInput.DisplaySize / 8;
				while (numCodeBytes < m_controller.MinCodeBytesWidth) numCodeBytes *= 2;
				m_controller.SetMemDataGridColNum(MemAddrInput.DisplaySize, numCodeBytes);
				// Before the first read or load only the column layout is updated; the grid stays
				// empty.
				if (!m_refresh) return;
				// Hidden while rebuilt; ResizeGridMemData shows it again once it has fitted the
				// width.
				GridMemData.Hide();
				RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
                ResizeGridMemData();
            }
		}

		/// <summary>
		/// Copies every address setting from the input control into the controller before a read;
		/// the column count is reset to the minimum code width so ResizeGridMemData can widen it
		/// afterwards.
		/// </summary>
		protected virtual void UpdateInputAttributes()
		{
			// refresh all aperture registers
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
			m_controller.AddressMask = MemAddrInput.AddrMask;
			m_controller.SegmentMask = MemAddrInput.SegMask;
			m_controller.PhysAddrMask = MemAddrInput.PhysAddrMask;

			m_controller.SetMemDataGridColNum(MemAddrInput.DisplaySize, m_controller.MinCodeBytesWidth);
		}

		/// <summary>
		/// Same as UpdateInputAttributes, except that the address sent to the controller is
		/// physical, computed from the inputs by GetPhysAddress, which can throw; the caller
		/// catches that and aborts the read.
		/// </summary>
		protected virtual void UpdateWithPhysAddr()
		{
			// refresh all aperture registers
			MemAddrInput.RefreshIndexRegs();
			m_controller.RefreshDataNode = m_currentNode;
			m_controller.RefreshDataCore = m_currentCore;
			m_controller.core = MemAddrInput.core;
			m_controller.SegmentValue = UInt64.MaxValue;
			m_controller.SegmentOffsetValue = GetPhysAddress(MemAddrInput.core);
			m_controller.AddressType = ADDRESS_TYPE.PHYSICAL;
			m_controller.NumOfBytes = MemAddrInput.NumOfBytes;
			m_controller.AutoPhysType = MemAddrInput.AutoPhysType;
			m_controller.PhysTypeValue = UInt64.MaxValue;

			m_controller.OffsetValue = MemAddrInput.OffsetValue;
			// Sixteen-character mask used for the physical address instead of the input's own
			// mask.
			m_controller.AddressMask = "HHHHHHHHHHHHHHHH";
			m_controller.SegmentMask = MemAddrInput.SegMask;
			m_controller.PhysAddrMask = MemAddrInput.PhysAddrMask;

			m_controller.SetMemDataGridColNum(MemAddrInput.DisplaySize, m_controller.MinCodeBytesWidth);
		}

		/// <summary>
		/// Turns the input address into a physical one: logical addresses go segment:offset to
		/// linear first, linear addresses use the offset as is, then linear goes to physical
		/// through the core's operating mode.
		/// </summary>
		private UInt64 GetPhysAddress(Core core)
		{
			UInt64 linearAddr = 0;
			UInt64 physAddr = 0;

			OpMode opmode = core.OperatingMode;

			try
			{
				if (MemAddrInput.AddrType != ADDRESS_TYPE.LINEAR)
				{
					if (!opmode.LogicalToLinear(MemAddrInput.SegValue, MemAddrInput.SegOffsetValue, ref linearAddr))
						throw new Exception(opmode.ErrorMsg);
				}
				else
				{
					linearAddr = MemAddrInput.SegOffsetValue;
				}
				
				if (!opmode.LinearToPhysical(linearAddr, ref physAddr))
					throw new Exception(opmode.ErrorMsg);
			}
			catch (Exception e)
			{
				// The message is written to the console, and the exception is rethrown for the
				// caller to report.
				Console.WriteLine(e.Message);
				throw;
			}

			return physAddr;
		}

		/// <summary>
		/// Fills the grid's buffer for rows TopRow+1 through BottomRow, one cell per column, asking
		/// the controller for the content of each cell.
		/// </summary>
		public virtual void GetGridBuf(GridDataBuffer gridData)
		{
			ArrayList memAry = new ArrayList();

			// memAry gathers the memory objects of the row's object columns, so the code columns
			// that come later in the same row reuse the same objects; object columns must
			// therefore be visited before code columns.
			for (int row = gridData.TopRow + 1; row <= gridData.BottomRow; row++)
			{
				memAry.Clear();
				for (int col = 1; col <= gridData.Buffer.GetLength(1); col++)
				{
					if (row == gridData.TopRow + 1)
					{
						// Widths are set once per buffer fill, on the first row only.
						SetColWidth(col);
					}
					GridStyleInfo cell = new GridStyleInfo();
					cell.Borders.Bottom = new GridBorder(GridBorderStyle.DashDotDot);
					if ((col == 2) || (m_controller.ObjRightCol == col))
					{
						cell.Borders.Right = new GridBorder(GridBorderStyle.DashDotDot);
					}
					// Code columns, and the column just before them, have no right border, so
					// their characters read as one string.
					if (((m_controller.CodeLeftCol - 1) <= col) && (m_controller.CodeRightCol >= col))
					{
						cell.Borders.Right = new GridBorder(GridBorderStyle.None);
					}
					if ((m_controller.ObjRightCol + 1 == col) || (m_controller.RightMarginCol == col))
					{
						cell.BackColor = System.Drawing.Color.LightGray;
					}

					if (col == 2)
					{
						HDTGridControl.SetCellProperties(cell, null);
						cell.MaskEdit.Mask = MemAddrInput.AddrMask;
						// The address column shows the address of the row's first object column.
						cell.CellValue = m_controller.GetAddrStr(row, 3);
						cell.ReadOnly = true;
						cell.BackColor = System.Drawing.Color.LightGray;
					}
					else if ((col >= 3) && (m_controller.ObjRightCol >= col))
					{
						ArrayList tempMe = m_controller.GetMemData(row, col, m_controller.CodeObjSize);
						// An empty list means no memory backs this cell, so it is shown as static
						// text.
						if (tempMe.Count > 0)
						{
							HDTGridMultiByteObject memObj = new HDTGridMultiByteObject(tempMe);
							memObj.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridMemObj_OnDataChanged);
							HDTGridControl.SetCellProperties(cell, memObj);
							memAry.AddRange(tempMe);
						}
						else
						{
							cell.CellType = "Static";
						}
					}
					else if ((m_controller.CodeLeftCol <= col) && (m_controller.CodeRightCol >= col))
					{
						uint offs = m_controller.GetOffsetAtObjCell(row, col, -1);
						uint offs1 = m_controller.GetOffsetAtObjCell(row, m_controller.CodeLeftCol, -1);
						// Byte index of this code column within the row: with a row offset of
						// 0x100 and this column at 0x103 it reads memAry[3].
						int index = (int)(offs - offs1);
						if (index < memAry.Count)
						{
							HDTGridMultiByteObject memObj = new HDTGridMultiByteObject(((MemoryDisplayByte)memAry[(int)(offs - offs1)]));
							memObj.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridMemObj_OnDataChanged);
							HDTGridControl.SetCellProperties(cell, memObj);
						}
						else
						{
							cell.CellType = "Static";
						}
					}

					cell.HorizontalAlignment = GridHorizontalAlignment.Left;
					// The buffer is zero-based from the top row; with TopRow 10, row 11 and column
					// 1 land at index [0, 0].
					gridData.Buffer[row - 1 - gridData.TopRow, col - 1] = cell;

				}
			}
		}


		/// <summary>
		/// Writes a node/core header and the address description, then lets a progress controller
		/// call StartSaveTextFile in 50-row chunks, passing the writer through Tag.
		/// </summary>
		public void SaveTextFile(int node, int core, string inputsStr, System.IO.StreamWriter sw)
		{
			
			sw.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);
			sw.WriteLine(inputsStr + Environment.NewLine);

            SmartProgressController pBar = new SmartProgressController(GridMemData.RowCount, 50, StartSaveTextFile, null);
			pBar.ProgressTitle = "Saving to text file";
			pBar.Tag = sw;
			pBar.StartProgress();

		}
		/// <summary>
		/// Each callback writes the next block of rows, from OverallCompletedWork+1 up to 50 rows
		/// on, capped at RowCount; with 120 rows and 100 done it writes rows 101 to 120. Columns
		/// run from 2 up to ColCount-1.
		/// </summary>
		private void StartSaveTextFile(ProgressEventArgs e)
		{
			if (!e.WorkIsCancelled && !e.WorkIsDone)
			{
				int lastRow = 0;

				if ((e.OverallCompletedWork + 50) > GridMemData.RowCount) lastRow = GridMemData.RowCount;
				else lastRow = (e.OverallCompletedWork + 50);

				System.IO.StreamWriter sw = e.Tag as System.IO.StreamWriter;

				for (int i=(e.OverallCompletedWork + 1); i<=lastRow; i++)
				{
					for (int j=2; j<GridMemData.ColCount; j++)
					{
						sw.Write(GridMemData[i, j].Text + "  ");
					}
					sw.WriteLine("");
				}
			}
		}

		/// <summary>
		/// filterIdx is the dialog's 1-based FilterIndex in SaveFormAs order: 1 whole form (.md), 2
		/// raw buffer (.bin), 3 text, 4 and 5 Perl files. Only IOException is caught and shown.
		/// </summary>
		protected void PerformSave(string fileName, int filterIdx)
		{
			try
			{
				System.IO.FileStream s = new System.IO.FileStream(fileName, System.IO.FileMode.Create);

				System.IO.StreamWriter sw = new System.IO.StreamWriter(s);
				// The file was just created, so the end is position 0.
				sw.BaseStream.Seek(0, System.IO.SeekOrigin.End);

				if (filterIdx == 1)
				{
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					// The binary form data goes straight to the stream, not through the writer.
					b.Serialize(s, FormData);
				}
				else if (filterIdx == 2)
				{
					m_controller.SaveBuffer(s);
				}
				else if (filterIdx == 3)
				{
					SaveTextFile(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), MemAddrInput.GetDisplayString(), sw);
				}
				else if (filterIdx == 4)
				{
					m_controller.SavePerlCodeRefresh(sw);
				}
				else if (filterIdx == 5)
				{
					m_controller.SavePerlCodeWriteChanges(sw);
				}
				sw.Flush();

				s.Close();
			}
			catch (System.IO.IOException e)
			{
				MessageBox.Show(e.Message, "Save Error");
			}
		}

		/// <summary>
		/// Re-reads or re-scrolls to the address held in the named registers when auto-tracking is
		/// on and data has been shown.
		/// </summary>
		protected virtual void AutoRefresh(IMemoryController controller, string segRegId, string offsRegId)
		{
			if (this.chkBoxAutoTrack.Checked && m_refresh)
			{
				// refresh seg and offset with current values
				UInt64 segValue = UInt64.MaxValue;
				UInt64 offsValue = UInt64.MaxValue;

				UpdateInputAttributes();
				// Register values come back through the ref arguments; the return value serves as
				// the tracked address for linear and physical types and for the refresh checks
				// below.
				UInt64 refType = MDController.GetIndexRegAddress(controller.core, controller.AddressType, segRegId, offsRegId, ref segValue, ref offsValue);

				if (controller.AddressType == ADDRESS_TYPE.LOGICAL)
				{
					controller.SegmentValue = segValue;
					controller.SegmentOffsetValue = offsValue;
				}
				else if ((controller.AddressType == ADDRESS_TYPE.LINEAR) || (controller.AddressType == ADDRESS_TYPE.PHYSICAL))
				{
					controller.SegmentOffsetValue = refType;
				}

				// since we are refreshing, determine if we need a new buffer of data
				if (controller.IsRefreshRequired(controller.AddressType, refType))
				{
					this.GridMemData.TopRowIndex = 1;
					bool retVal = controller.ReadTarget();
					RefreshGrid(controller.GetNumRows(), controller.GetNumCols());
					m_refresh = true;

					if (retVal == false)
					{
						// Show message box to user?
						MessageBox.Show(controller.ErrorMessage);
					}
				}
				else
				{
					int refreshRow = controller.GetRowAtAddress(refType);

					// If the new refType is not on the current page, scroll to refreshRow
					if ((refreshRow < this.GridMemData.TopRowIndex) ||
						(refreshRow >= GridMemData.ViewLayout.LastVisibleRow))
					{
						this.GridMemData.TopRowIndex = refreshRow;
					}
					RefreshGrid(controller.GetNumRows(), controller.GetNumCols());
				}
			}
		}


		#region IHDTSaveable Implementation

		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		/// <summary>
		/// The two Perl filters are added only for internal builds, which is why PerformSave's
		/// indices 4 and 5 appear only there.
		/// </summary>
		public virtual void SaveFormAs()
		{
			SaveFileDialog saveDialog = new SaveFileDialog();

			saveDialog.Filter = "Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin|Text File (*.txt)|*.txt";
			if (HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				saveDialog.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl";
			}

			if (saveDialog.ShowDialog() == DialogResult.OK)
			{
				m_fileName = saveDialog.FileName;
				PerformSave(m_fileName, saveDialog.FilterIndex);
			}
		}

		/// <summary>
		/// Plain Save shows the same dialog as Save As; the stored file name is not reused.
		/// </summary>
		public virtual void SaveForm()
		{
			SaveFormAs();
		}
		#endregion

		#region IHDTLoadable Implementation

		/// <summary>
		/// Loads either a whole .md form (filter 1) or a raw buffer (any other filter), then
		/// chooses reader or full mode from the controller. An empty name means the dialog was
		/// cancelled.
		/// </summary>
		public virtual void LoadFormData()
		{
			try
			{
				int idx=-1;
				string fileName = FormUtilities.LoadOpenFileDlg("Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin|All Files(*.*)|*.*", "", ref idx);
				if (fileName.Length < 1) return;
				if (idx == 1)
				{
					FormData = FormUtilities.LoadFormData(fileName) as MemDumpFormData;
				}
				else
				{
					// The inputs are pushed to the controller and the columns laid out before the
					// buffer is loaded, so the data is laid out against the current address
					// settings.
					this.UpdateInputAttributes();
					m_controller.SetMemDataGridColNum(m_controller.DisplaySize, m_controller.MinCodeBytesWidth);
					
					System.IO.FileStream s = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

					m_controller.LoadBuffer(s);
					s.Close();
				}
				if (m_controller.ReaderMode) SetReaderMode();
				else
				{
					m_refresh = true;
					SetFullMode();
				}
			}
			catch (System.IO.IOException e)
			{
				MessageBox.Show(e.Message, "Memory Dump: Load Error");
			}
		}

		
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout: the input panel on top, the grid panel anchored between, and labels
		/// plus the feature controller docked at the bottom. The grid starts at 1,000,000 rows and
		/// 100 columns until Init clears it.
		/// </summary>
		private void InitializeComponent() 
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MemDumpForm));
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labelAddrPageInfo = new System.Windows.Forms.Label();
            this.labelNodeCore = new System.Windows.Forms.Label();
            this.MemAddrInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemLoad = new System.Windows.Forms.MenuItem();
            this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemPrint = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkBoxAutoTrack = new System.Windows.Forms.CheckBox();
            this.buttonFillMem_Breakpoints = new System.Windows.Forms.Button();
            this.cbDumpPhysMem = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.GridMemData = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.imageBPIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridMemData)).BeginInit();
            this.SuspendLayout();
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 48);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(704, 24);
            this.hdtFeatureController1.TabIndex = 0;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
            this.hdtFeatureController1.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteClick);
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labelAddrPageInfo);
            this.panel2.Controls.Add(this.labelNodeCore);
            this.panel2.Controls.Add(this.hdtFeatureController1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 245);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(704, 72);
            this.panel2.TabIndex = 5;
            // 
            // labelAddrPageInfo
            // 
            this.labelAddrPageInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelAddrPageInfo.Location = new System.Drawing.Point(0, 20);
            this.labelAddrPageInfo.Name = "labelAddrPageInfo";
            this.labelAddrPageInfo.Size = new System.Drawing.Size(704, 28);
            this.labelAddrPageInfo.TabIndex = 1;
            // 
            // labelNodeCore
            // 
            this.labelNodeCore.Location = new System.Drawing.Point(0, 8);
            this.labelNodeCore.Name = "labelNodeCore";
            this.labelNodeCore.Size = new System.Drawing.Size(240, 16);
            this.labelNodeCore.TabIndex = 2;
            // 
            // MemAddrInput
            // 
            this.MemAddrInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LOGICAL;
            this.MemAddrInput.AutoPhysType = false;
            this.MemAddrInput.ContextMenu = this.contextMenu1;
            this.MemAddrInput.core = null;
            this.MemAddrInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_8BIT;
            this.MemAddrInput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MemAddrInput.Location = new System.Drawing.Point(0, 0);
            this.MemAddrInput.Name = "MemAddrInput";
            this.MemAddrInput.Size = new System.Drawing.Size(696, 64);
            this.MemAddrInput.TabIndex = 3;
            this.MemAddrInput.UseDisplaySize = false;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemLoad,
            this.menuItemSaveAs,
            this.menuItem6,
            this.menuItemPrint,
            this.menuItem1});
            // 
            // menuItemLoad
            // 
            this.menuItemLoad.Index = 0;
            this.menuItemLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItemLoad.Text = "Load";
            this.menuItemLoad.Click += new System.EventHandler(this.menuItemLoad_Click);
            // 
            // menuItemSaveAs
            // 
            this.menuItemSaveAs.Index = 1;
            this.menuItemSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItemSaveAs.Text = "Save As ...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // menuItemPrint
            // 
            this.menuItemPrint.Index = 3;
            this.menuItemPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuItemPrint.Text = "Print";
            this.menuItemPrint.Click += new System.EventHandler(this.menuItemPrint_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 4;
            this.menuItem1.Text = "-";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.chkBoxAutoTrack);
            this.panel1.Controls.Add(this.buttonFillMem_Breakpoints);
            this.panel1.Controls.Add(this.cbDumpPhysMem);
            this.panel1.Controls.Add(this.MemAddrInput);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(696, 64);
            this.panel1.TabIndex = 6;
            // 
            // chkBoxAutoTrack
            // 
            this.chkBoxAutoTrack.Location = new System.Drawing.Point(568, 24);
            this.chkBoxAutoTrack.Name = "chkBoxAutoTrack";
            this.chkBoxAutoTrack.Size = new System.Drawing.Size(120, 24);
            this.chkBoxAutoTrack.TabIndex = 6;
            this.chkBoxAutoTrack.Text = "Auto Track";
            this.chkBoxAutoTrack.CheckedChanged += new System.EventHandler(this.chkBoxAutoTrack_CheckedChanged);
            // 
            // buttonFillMem_Breakpoints
            // 
            this.buttonFillMem_Breakpoints.Location = new System.Drawing.Point(568, 0);
            this.buttonFillMem_Breakpoints.Name = "buttonFillMem_Breakpoints";
            this.buttonFillMem_Breakpoints.Size = new System.Drawing.Size(80, 23);
            this.buttonFillMem_Breakpoints.TabIndex = 5;
            this.buttonFillMem_Breakpoints.Text = "Fill Memory";
            this.buttonFillMem_Breakpoints.Click += new System.EventHandler(this.buttonFillMem_Breakpoints_Click);
            // 
            // cbDumpPhysMem
            // 
            this.cbDumpPhysMem.Location = new System.Drawing.Point(568, 43);
            this.cbDumpPhysMem.Name = "cbDumpPhysMem";
            this.cbDumpPhysMem.Size = new System.Drawing.Size(112, 24);
            this.cbDumpPhysMem.TabIndex = 7;
            this.cbDumpPhysMem.Text = "Dump Phys Mem";
            this.cbDumpPhysMem.Visible = false;
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.GridMemData);
            this.panel3.Location = new System.Drawing.Point(0, 64);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(704, 176);
            this.panel3.TabIndex = 7;
            // 
            // GridMemData
            // 
            this.GridMemData.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.GridMemData.ColCount = 100;
            this.GridMemData.ContextMenu = this.contextMenu1;
            this.GridMemData.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.DashDotDot;
            this.GridMemData.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.GridMemData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridMemData.Location = new System.Drawing.Point(0, 0);
            this.GridMemData.Name = "GridMemData";
            this.GridMemData.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.GridMemData.Properties.RowHeaders = false;
            this.GridMemData.RowCount = 1000000;
            this.GridMemData.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
            this.GridMemData.Size = new System.Drawing.Size(704, 176);
            this.GridMemData.TabIndex = 0;
            this.GridMemData.Text = "hdtGridControl1";
            this.GridMemData.CurrentCellChanged += new System.EventHandler(this.GridMemData_CurrentCellChanged);
            this.GridMemData.Click += new System.EventHandler(this.GridMemData_Click);
            this.GridMemData.CurrentCellActivated += new System.EventHandler(this.GridMemData_CurrentCellActivated);
            this.GridMemData.CurrentCellMoved += new Syncfusion.Windows.Forms.Grid.GridCurrentCellMovedEventHandler(this.GridMemData_CurrentCellMoved);
            this.GridMemData.Resize += new System.EventHandler(this.GridMemData_Resize);
            // 
            // imageBPIcons
            // 
            this.imageBPIcons.ImageSize = new System.Drawing.Size(20, 20);
            this.imageBPIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBPIcons.ImageStream")));
            this.imageBPIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // MemDumpForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(704, 317);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Name = "MemDumpForm";
            this.Text = "Memory Dump";
            this.Resize += new System.EventHandler(this.MemDumpForm_Resize);
            this.Closed += new System.EventHandler(this.MemDumpForm_Closed);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridMemData)).EndInit();
            this.ResumeLayout(false);

        }

		#endregion


		#region IHDTPrintable Implementation

		/// <summary>
		/// Merges the address input grid and the memory grid into one GridControl for printing,
		/// each with its own header lists, then fits the columns and wraps the result in a
		/// MemPrintDocument.
		/// </summary>
		public PrintDocument GetPrintDocument()
		{
			MemPrintDocument pd = null;
			GridPrint = new GridControl();

			ArrayList rowHeaders = new ArrayList();
			ArrayList colHeaders = new ArrayList();
			ArrayList rowHold = new ArrayList();
			
			// For this case, we have 2 grids, MemAddrInput and GridMemData.  Both are combined
			// into a single grid for printing, with empty headers where none are shown.
			ArrayList tRow = new ArrayList();
			int ii;
			for (ii = 1; ii <= MemAddrInput.GridCtrl.RowCount; ii++)
			{
				tRow.Add("");
			}
			ArrayList tCol = new ArrayList();
			for (ii = 1; ii <= MemAddrInput.GridCtrl.ColCount; ii++)
			{
				tCol.Add("");
			}
			rowHold.Add(tRow);
			colHeaders.Add(tCol);

			ArrayList grids = new ArrayList() ;
			grids.Add(MemAddrInput.GridCtrl);

			ArrayList grid2Row = new ArrayList();
			for (ii = 1; ii <= GridMemData.RowCount; ii++)
			{
				// Header text is copied only if the header row is visible; Init hides it, so blank
				// strings are used.
				if (!GridMemData.Rows.Hidden[0])
				{
					grid2Row.Add(GridMemData[ii,0].Text);
				}
				else
				{
					grid2Row.Add("");
				}
			}

			ArrayList grid2Col = new ArrayList();
			for (ii = 1; ii <= GridMemData.ColCount; ii++)
			{
				if (!GridMemData.Cols.Hidden[0])
				{
					grid2Col.Add(GridMemData[0,ii].Text);
				}
				else
				{
					grid2Col.Add("");
				}
			}

			rowHold.Add(grid2Row);
			colHeaders.Add(grid2Col);
			
			grids.Add(GridMemData);

			GridPrint = FormUtilities.CombineGridsControls(rowHold, colHeaders, grids);

			GridPrint.Location = new Point(0, 0);
			GridPrint.Name = "GridPrint";
			GridPrint.Size = new Size(0, 0);
			this.Controls.Add(GridPrint);

			// Each column, headers included, is sized to fit its content before printing.
			for(int col=0; col<=GridPrint.ColCount; col++)
			{
				GridPrint.ColWidths.ResizeToFit(GridRangeInfo.Col(col), GridResizeToFitOptions.IncludeHeaders);

			}

			GridPrint.Properties.ColHeaders = false;
			GridPrint.Properties.RowHeaders = false;
			
			// Print file
			pd = new MemPrintDocument(GridPrint, true);

			return pd;
		}

		#endregion
		
		/// <summary>
		/// Custom printing class.
		/// </summary>
		public class MemPrintDocument : GridPrintDocument
		{
			/// <summary>
			/// Passes printing to the base document and keeps the grid it was given.
			/// </summary>
			private GridControlBase grid1;

			public MemPrintDocument(GridControlBase grid1, bool printPreview)
				: base(grid1, printPreview)
			{
				this.grid1 = grid1;
			}

			protected override void OnPrintPage(PrintPageEventArgs ev)
			{
				base.OnPrintPage(ev);
			}
		}

		
		/// <summary>
		/// A read returning zero bytes clears the rows and stops. Otherwise, on the first read
		/// only, the display size is set to the controller's default and m_refresh turns on. Write
		/// Changes is then disabled because the fresh data has no edits.
		/// </summary>
		protected void UpdateThingsAfterRead()
		{
			if (m_controller.MemNumBytes > 0)
			{
				MemAddrInput.NumOfBytes = m_controller.MemNumBytes;
			}
			else
			{
				RefreshGrid(0, m_controller.GetNumCols());
				return;
			}

			if (!m_refresh)
			{
				MemAddrInput.DisplaySize = m_controller.DefaultDisplaySize;
				m_controller.SetMemDataGridColNum(MemAddrInput.DisplaySize, m_controller.MinCodeBytesWidth);
				m_refresh = true;
			}

			RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
				
			hdtFeatureController1.WriteChangeEnabled = false;

			// For Multi-Core
			labelNodeCore.Text = "Node: " + m_controller.RefreshDataNode + ",  Core: " + m_controller.RefreshDataCore + "\n";
			labelAddrPageInfo.Text = "";
		}

		protected virtual void jtagLib_OnSingleStep(object sender, JTagArgs e)
		{
			AutoRefresh(m_controller, "200000000E2", "10000000004");	// CS, EIP
		}

		protected virtual void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
		{
			// Refreshes when all cores are ready, or when this controller's own core reports
			// ready.
			if ((DBReadyState.ALL_HIGH == state) || ((m_controller != null) && (m_controller.core != null) && (m_controller.core.DBReadyState)))
			{
				AutoRefresh(m_controller, "200000000E2", "10000000004");	// CS, EIP
			}
		}

		/// <summary>
		/// A physical-dump read applies only when the address is not already physical; a failed
		/// translation aborts the read. A failed ReadTarget still runs UpdateThingsAfterRead, so
		/// the grid shows whatever the controller holds.
		/// </summary>
		protected virtual void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			if (FormUtilities.VerifyRefresh(this.hdtFeatureController1))
			{
				// Get Inputs if read button was actually pressed
				if ((MemAddrInput.AddrType != ADDRESS_TYPE.PHYSICAL) && cbDumpPhysMem.Checked)
				{
					try
					{
						UpdateWithPhysAddr();
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Memory Dump: Read Error");
						return;
					}
				}
				else
				{
					UpdateInputAttributes();
				}
				
				bool retVal = m_controller.ReadTarget();

				if (retVal == false)
				{
					// Show message box to user?
					MessageBox.Show(m_controller.ErrorMessage);
				}

				UpdateThingsAfterRead();
			}

		}

		/// <summary>
		/// After the edits are sent, Write Changes stays disabled until gridMemObj_OnDataChanged
		/// reports another edit.
		/// </summary>
		protected virtual void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChangesToTarget();
			GridMemData.Refresh();
			hdtFeatureController1.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Rebinds the address input to the new core; memory is not re-read until the next Read.
		/// </summary>
		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			m_currentNode = hdtFeatureController1.GetSelectedNode();
			m_currentCore = hdtFeatureController1.GetSelectedCore();
			MemAddrInput.ChangeCore(m_controller.GetCore(m_currentNode, m_currentCore));

		}

		private void GridMemData_Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The first call only records the width. Once data is shown, the bytes per row grow while
		/// the last column stays visible, then drop back one step if that keeps the minimum code
		/// width, so a row fills the width without overflowing. m_ResizeHandled blocks re-entry
		/// from the resize events raised by RefreshGrid.
		/// </summary>
		protected virtual void ResizeGridMemData()
		{
			// We are guaranteed at this point that a resize has occurred since we are within the event handler.
			if (m_ResizeHandled) return;

			// The second check for m_previousGridWidth is to check for the first time the EventHandler is called
			// since we are starting resizing from a non-previous grid width in this case.
			if (m_refresh && (m_previousGridWidth != 0))
			{
				m_ResizeHandled = true;
				// The step is the larger of MinIncreaseNumBytes and CodeObjSize; a minimum of 4
				// with 8-byte objects gives 8.
				int increment = (m_controller.MinIncreaseNumBytes < m_controller.CodeObjSize) ? m_controller.CodeObjSize : m_controller.MinIncreaseNumBytes;

				bool lastColVisible = GridMemData.IsVisibleCell(GridMemData.TopRowIndex, GridMemData.ColCount);
				int cnt = 1;
				while (lastColVisible)
				{
					m_controller.SetMemDataGridColNum(m_controller.DisplaySize, m_controller.NumBytesPerRow + increment*cnt);
					if (GridMemData.Visible)
					{
						GridMemData.Hide();
					}
					RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
					lastColVisible = GridMemData.IsVisibleCell(GridMemData.TopRowIndex, GridMemData.ColCount);
					cnt++;
				}
				if (!lastColVisible && (m_controller.NumBytesPerRow - increment >= m_controller.MinCodeBytesWidth))
				{
					m_controller.SetMemDataGridColNum(m_controller.DisplaySize, m_controller.NumBytesPerRow - increment);
					RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
				}

				GridMemData.Show();
			}
			else
			{
				m_previousGridWidth = GridMemData.Width;
			}
			m_ResizeHandled = false;
		}

		private void MemDumpForm_OnMemBlockUpdate(uint offset, uint numBytes)
		{
			// Offsets of the first object cell in the top row and of the last object cell in the
			// last visible row; only a start offset between them causes a redraw.
			uint first = m_controller.GetOffsetAtObjCell(GridMemData.TopRowIndex, 3, -1);
			uint last = m_controller.GetOffsetAtObjCell(GridMemData.ViewLayout.LastVisibleRow, m_controller.ObjRightCol, m_controller.CodeObjSize * 2 - 1);
			if ((offset >= first) && (offset <= last))
			{
				GridMemData.Refresh();
			}
		}

		private void GridMemData_Click(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Shows page information for the activated cell, once data exists.
		/// </summary>
		protected virtual void GridMemData_CurrentCellActivated(object sender, System.EventArgs e)
		{
			if (m_refresh)
			{
				labelAddrPageInfo.Text = m_controller.GetAddrPageInfo(GridMemData.CurrentCell.RowIndex, GridMemData.CurrentCell.ColIndex);
				SetupContextMenu();
			}
		}

		private void menuItemLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
			RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
		}

		private void menuItemSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		private void menuItemPrint_Click(object sender, System.EventArgs e)
		{
			FormUtilities.Print(this.GetPrintDocument());
		}

		/// <summary>
		/// When typing lands on the separator after the last object column or the last code column,
		/// the cursor wraps to the first column of that section on the next row. Only text-box
		/// cells are handled.
		/// </summary>
		protected virtual void GridMemData_CurrentCellKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			GridTextBoxCellRenderer renderer = null;
			if (GridMemData.CurrentCell.Renderer is GridTextBoxCellRenderer)
			{
				renderer = (GridTextBoxCellRenderer)(GridMemData.CurrentCell.Renderer);
			}
			if (null == renderer) return;

			int idx = renderer.TextBox.SelectionStart;

			if (GridMemData.CurrentCell.ColIndex == m_controller.ObjRightCol + 1)
			{
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex + 1, 3);
			}
			else if (GridMemData.CurrentCell.ColIndex == m_controller.CodeRightCol + 1)
			{
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex + 1, m_controller.CodeLeftCol);
			}
		}
		/// <summary>
		/// The same wrap as the key-press handler, applied to every move of the current cell.
		/// </summary>
		protected virtual void GridMemData_CurrentCellMoved(object sender, GridCurrentCellMovedEventArgs e)
		{
			if (GridMemData.CurrentCell.ColIndex == m_controller.ObjRightCol + 1)
			{
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex + 1, 3);
			}
			else if (GridMemData.CurrentCell.ColIndex == m_controller.CodeRightCol + 1)
			{
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex + 1, m_controller.CodeLeftCol);
			}
		}

		protected virtual void buttonFillMem_Breakpoints_Click(object sender, System.EventArgs e)
		{
			// The dialog gets the object width in bits; 4-byte objects give 32.
			FillResetMemForm f = new FillResetMemForm(m_controller.CodeObjSize*8);
			if (DialogResult.OK == f.ShowDialog(this))
			{
				m_controller.FillResetMemory(f.StrValue);
				// The fill changes only the controller's data, so Write Changes is enabled to send
				// it.
				hdtFeatureController1.WriteChangeEnabled = true;
				RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
			}
		}

		private void MemDumpForm_Resize(object sender, System.EventArgs e)
		{
			ResizeGridMemData();
		}

		protected void GridMemData_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if (m_refresh) SetupContextMenu();
		}

		/// <summary>
		/// The getter takes a fresh snapshot of the inputs and controller data. The setter applies
		/// one, picks reader or full mode, and redraws.
		/// </summary>
		public virtual FormDataObject FormData
		{
			get
			{
				MemDumpFormData d = new MemDumpFormData(this);

				d.m_memAddrInputData = this.MemAddrInput.GetControlData();
				d.m_MDControllerData = (MDController.MDControllerData)m_controller.ControllerData;

				return d;
			}
			set
			{
				SetFormData(value);
				if (m_controller.ReaderMode) SetReaderMode();
				else
				{
					m_refresh = true;
					SetFullMode();
				}
				RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
			}
		}

		/// <summary>
		/// Ignores objects of any other type; the input settings are applied only if present.
		/// </summary>
		protected void SetFormData(object mdfd)
		{
			if (mdfd is MemDumpFormData)
			{
				MemDumpFormData d = mdfd as MemDumpFormData;
				if (null != d.m_memAddrInputData) this.MemAddrInput.SetControlData(d.m_memAddrInputData);
				m_controller.ControllerData = d.m_MDControllerData;
			}
		}

		protected void gridMemObj_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			hdtFeatureController1.WriteChangeEnabled = true;
		}

		/// <summary>
		/// When the first object holds address input settings, they are applied and a Read click is
		/// simulated; anything else is ignored.
		/// </summary>
		public void InitializeForm(ArrayList objects)
		{
			if ((null != objects) && (objects.Count > 0))
			{
				if (objects[0] is MemoryAddressInput.MemAddrInputControlData)
				{
					MemoryAddressInput.MemAddrInputControlData d = objects[0] as MemoryAddressInput.MemAddrInputControlData;
					this.MemAddrInput.SetControlData(d);
					hdtFeatureController1.ReadClickAction();
				}
			}
		}

		/// <summary>
		/// Mnemonics are handled before the default dialog-key processing.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if (ProcessMnemonic(charCode))
			{
				return true;
			}

			return base.ProcessDialogChar(charCode);
		}

		/// <summary>
		/// Turning auto-track on clears and locks the physical-dump option, because AutoRefresh
		/// loads the inputs through UpdateInputAttributes rather than the physical path.
		/// </summary>
		protected virtual void chkBoxAutoTrack_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.chkBoxAutoTrack.Checked)
			{
				this.cbDumpPhysMem.Checked = false;
				this.cbDumpPhysMem.Enabled = false;
				AutoRefresh(m_controller, "200000000E2", "10000000004");	// CS, EIP
			}
			else
			{
				this.cbDumpPhysMem.Enabled = true;
				RefreshGrid(m_controller.GetNumRows(), m_controller.GetNumCols());
			}
		}

		public HDTFeatureController HDTFeatureController { get { return hdtFeatureController1; } }

		/// <summary>
		/// Removes the two global JTAG subscriptions made in Init.
		/// </summary>
		private void MemDumpForm_Closed(object sender, System.EventArgs e)
		{
			JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(jtagLib_OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
		}
	}
}
