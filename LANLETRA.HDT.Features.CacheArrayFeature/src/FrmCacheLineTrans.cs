/*
 * Displays and edits the cache lines that a CacheLineTransController reads for one memory address
 * on a chosen node and core. Each cache array gets its own grid, and the grids are stacked down a
 * scrolling panel. GetAddresses turns the segment:offset typed into the address input into linear
 * and physical addresses using the core's operating mode. ReadCache passes one of those addresses
 * to the controller, and ReloadGridControls either refills the existing grids or builds them the
 * first time data is present. The node/core selector's buttons drive reads and writes, and the two
 * single-core writes reload the grids afterwards. The address fields and controller data can be
 * saved to a .clt file with BinaryFormatter or written out as formatted text; loading a .clt file
 * rebuilds the grids, read-only when the controller is in reader mode.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using Memory = LANLETRA.HDT.Functions.Memory;
using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;


namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    public class FrmCacheLineTrans : System.Windows.Forms.Form, IHDTForm, IHDTFeatureController, IHDTSaveable, ISaveToText, IHDTInitialize
    {
        /// <summary>
        /// Serializable snapshot of the form: the base FormDataObject plus the address type, offset
        /// and segment from the address input; the constructor and GetObjectData must use the same
        /// three key names.
        /// </summary>
        [Serializable]
        internal class CLTFormData : FormDataObject, ISerializable
        {
            public Memory.ADDRESS_TYPE m_addrType;
            public UInt64 m_segOffset;
            public UInt64 m_segValue;

            /// <summary>
            /// Stores the controller's data in the inherited ControllerData property, so a saved
            /// file carries the cache contents along with the address.
            /// </summary>
            internal
                CLTFormData(ControllerData controllerData, string featureName, string formName, Memory.ADDRESS_TYPE addrType, UInt64 segOffset, UInt64 segValue)
                : base(featureName, formName)
            {
                ControllerData = controllerData;

                m_addrType = addrType;
                m_segOffset = segOffset;
                m_segValue = segValue;
            }

            /// <summary>
            /// Deserialization constructor; renaming any of these keys stops existing .clt files
            /// from loading, because GetValue finds no entry for the new name.
            /// </summary>
            public CLTFormData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                m_addrType = (Memory.ADDRESS_TYPE)info.GetValue("CLTFormData_addrType", typeof(Memory.ADDRESS_TYPE));
                m_segOffset = (UInt64)info.GetValue("CLTFormData_segOffset", typeof(UInt64));
                m_segValue = (UInt64)info.GetValue("CLTFormData_segValue", typeof(UInt64));
            }

            /// <summary>
            /// The base class writes its entries first, then the three address values are added
            /// under the same keys the deserialization constructor reads.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("CLTFormData_addrType", m_addrType);
                info.AddValue("CLTFormData_segOffset", m_segOffset);
                info.AddValue("CLTFormData_segValue", m_segValue);
            }
        }

        private Panel paMemoryAddr;
        private Label laAddress;
		private string m_featureName;
		private Panel paCacheArrays;
		private HDTFeatureController nodeCoreController;
        private MemoryAddressInput memoryAddressInput;
		/// <summary>
		/// Supplies the field layout, row counts, array names and per-node/core data that every
		/// grid is built from.
		/// </summary>
		private CacheLineTransController m_controller;
		/// <summary>
		/// m_currentNode and m_currentCore are changed only by the selection-changed handler; every
		/// Data lookup and read uses them.
		/// </summary>
		private int m_currentNode;
		private int m_currentCore;
		private System.Windows.Forms.ContextMenu cmCacheArray;
		private System.Windows.Forms.MenuItem miLoad;
		private System.Windows.Forms.MenuItem miSaveAs;
		/// <summary>
		/// Holds one grid per entry of m_controller.Fields, in the same order, so a list position
		/// equals the cache-array index that ReloadGridControls passes to FillRows and
		/// FillBankRows.
		/// </summary>
		private ArrayList m_gridControls;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmCacheLineTrans(string featureName, CacheLineTransController c)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// InitializeComponent has to run first, because the lines below use the
			// designer-created nodeCoreController and memoryAddressInput.
			m_featureName = featureName;
			m_controller = c;
            m_controller.UseSPB = true;
            
			m_gridControls = new ArrayList();

			// The selector must know the cores per node before GetSelectedNode and GetSelectedCore
			// are used to pick the core for the address input.
			nodeCoreController.InitializeNodeCore(c.CoresPerNode);

            Core theCore = Platform.Current[nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore()];
            // The designer leaves the input's core null, so it is bound here to the initially
            // selected core.
            this.memoryAddressInput.Init(theCore, false);

            this.memoryAddressInput.UseAddressOnly = true;
            
            // The node and core to open with are taken last from the feature's property page, once
            // the selector and address input are ready.
            nodeCoreController.SetNodeCore(HDTProperties.PropertyPage.GetNode(m_featureName, "Open with Node"),
				HDTProperties.PropertyPage.GetCore(m_featureName, "Open with Core"));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer code never assigns components, so it stays null and only base disposal
			// does work.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.paMemoryAddr = new System.Windows.Forms.Panel();
            this.laAddress = new System.Windows.Forms.Label();
            this.memoryAddressInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
            this.paCacheArrays = new System.Windows.Forms.Panel();
            this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.cmCacheArray = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.paMemoryAddr.SuspendLayout();
            this.SuspendLayout();
            // 
            // paMemoryAddr
            // 
            this.paMemoryAddr.Controls.Add(this.laAddress);
            this.paMemoryAddr.Controls.Add(this.memoryAddressInput);
            this.paMemoryAddr.Dock = System.Windows.Forms.DockStyle.Top;
            this.paMemoryAddr.Location = new System.Drawing.Point(0, 0);
            this.paMemoryAddr.Name = "paMemoryAddr";
            this.paMemoryAddr.Size = new System.Drawing.Size(608, 56);
            this.paMemoryAddr.TabIndex = 0;
            // 
            // laAddress
            // 
            this.laAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.laAddress.Location = new System.Drawing.Point(8, 40);
            this.laAddress.Name = "laAddress";
            this.laAddress.Size = new System.Drawing.Size(376, 23);
            this.laAddress.TabIndex = 2;
            // 
            // memoryAddressInput
            // 
            this.memoryAddressInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
            this.memoryAddressInput.AutoPhysType = false;
            this.memoryAddressInput.core = null;
            this.memoryAddressInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_32BIT;
            this.memoryAddressInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.memoryAddressInput.Location = new System.Drawing.Point(0, 0);
            this.memoryAddressInput.Name = "memoryAddressInput";
            this.memoryAddressInput.Size = new System.Drawing.Size(608, 59);
            this.memoryAddressInput.TabIndex = 0;
            this.memoryAddressInput.UseDisplaySize = false;
            // 
            // paCacheArrays
            // 
            this.paCacheArrays.AutoScroll = true;
            this.paCacheArrays.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paCacheArrays.Location = new System.Drawing.Point(0, 56);
            this.paCacheArrays.Name = "paCacheArrays";
            this.paCacheArrays.Size = new System.Drawing.Size(608, 237);
            this.paCacheArrays.TabIndex = 1;
            // 
            // nodeCoreController
            // 
            this.nodeCoreController.ButtonsEnabled = true;
            this.nodeCoreController.ButtonsVisible = true;
            this.nodeCoreController.CoresVisible = true;
            this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeCoreController.Location = new System.Drawing.Point(0, 293);
            this.nodeCoreController.Name = "nodeCoreController";
            this.nodeCoreController.NodeCoreEnabled = true;
            this.nodeCoreController.NodesVisible = true;
            this.nodeCoreController.RefreshEnabled = true;
            this.nodeCoreController.ShowAllNodeAllCoreOption = true;
            this.nodeCoreController.Size = new System.Drawing.Size(608, 24);
            this.nodeCoreController.TabIndex = 2;
            this.nodeCoreController.WriteAllEnabled = true;
            this.nodeCoreController.WriteAllVisible = true;
            this.nodeCoreController.WriteChangeEnabled = true;
            this.nodeCoreController.WriteChgVisible = true;
            this.nodeCoreController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteAllClick);
            this.nodeCoreController.AllCoresSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesCoresSelected);
            this.nodeCoreController.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteClick);
            this.nodeCoreController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_ReadClick);
            this.nodeCoreController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesCoresSelected);
            this.nodeCoreController.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteClick);
            this.nodeCoreController.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteAllClick);
            this.nodeCoreController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteClick);
            this.nodeCoreController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_SelectedNodeCoreChanged);
            this.nodeCoreController.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteAllClick);
            // 
            // cmCacheArray
            // 
            this.cmCacheArray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoad,
            this.miSaveAs});
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load...";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 1;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // FrmCacheLineTrans
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(608, 317);
            this.ContextMenu = this.cmCacheArray;
            this.Controls.Add(this.paCacheArrays);
            this.Controls.Add(this.nodeCoreController);
            this.Controls.Add(this.paMemoryAddr);
            this.Name = "FrmCacheLineTrans";
            this.Text = "FrmCacheLineTrans";
            this.paMemoryAddr.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Read-only views of the selection fields, used for all data lookups in this form.
        /// </summary>
        protected int CurrentNode
        {
            get
            {
                return m_currentNode;
            }
        }

        protected int CurrentCore
        {
            get
            {
                return m_currentCore;
            }
        }

		/// <summary>
		/// Rebuilds every grid from scratch. Old grids are removed from the panel, then one grid is
		/// created per cache array. Row 0 holds the title, row 1 the column headers, and rows 2
		/// onward the data.
		/// </summary>
		private void CreateGridControls()
		{
			// Destroy the old grid controls.
			foreach (HDTGridControl gridControl in m_gridControls)
			{
				paCacheArrays.Controls.Remove(gridControl);
			}
			m_gridControls.Clear();

			int top = 0;
			for (int index = 0; index < m_controller.Fields.Length; index++)
			{
				HDTGridControl gridControl = new HDTGridControl();
				paCacheArrays.Controls.Add(gridControl);

				gridControl.ContextMenu = cmCacheArray;
				gridControl.Location = new Point(0, top);
				gridControl.Properties.RowHeaders = false;
				// One extra row beyond the data rows holds the headers, so RowCount[index] data
				// rows occupy grid rows 2 through RowCount[index]+1.
				gridControl.RowCount = m_controller.RowCount[index] + 1;
			
				// Ordinary arrays get one column per display field; the data array is laid out
				// instead as WAY, Index, then one column per chunk of a 64-byte line.
				if (index != m_controller.CacheDataIndex)
				{
					gridControl.ColCount  = m_controller.Fields[index].Length;
					for (int j = 0; j < m_controller.Fields[index].Length; j++)
					{
						gridControl[1, j + 1].Text = m_controller.Fields[index][j].Name;
						gridControl[1, j + 1].Font.Facename = "courier new";
						gridControl[1, j + 1].Font.Bold = false;
						gridControl[1, j + 1].Font.Size = 9f;
						gridControl[1, j + 1].BackColor = Color.Silver;
						gridControl[1, j + 1].HorizontalAlignment = GridHorizontalAlignment.Center;
						gridControl[1, j + 1].ReadOnly = true;
						gridControl[1, j + 1].Enabled = false;
					}
					FillRows(gridControl, index);
				}
				else
				{
					// DataSize is in bits and becomes bytes per cell. For example, DataSize 64
					// gives 8 bytes per cell and ColCount 2+8=10; the loop then labels columns
					// 3..10 as "Bytes 63:56", "Bytes 55:48", and so on down to "Bytes 7:0",
					// stopping when i reaches -1.
					int dataSize = m_controller.DataSize / 8;
					gridControl.ColCount  = 2 + 64 / dataSize;
					// Special considerations for the data portion of the cache array.
					gridControl[1, 1].Text = "WAY";
					gridControl[1, 1].Font.Facename = "courier new";
					gridControl[1, 1].Font.Bold = false;
					gridControl[1, 1].Font.Size = 9f;
					gridControl[1, 1].BackColor = Color.Silver;
					gridControl[1, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
					gridControl[1, 1].ReadOnly = true;
					gridControl[1, 1].Enabled = false;
					gridControl[1, 2].Text = "Index";
					gridControl[1, 2].Font.Facename = "courier new";
					gridControl[1, 2].Font.Bold = false;
					gridControl[1, 2].Font.Size = 9f;
					gridControl[1, 2].BackColor = Color.Silver;
					gridControl[1, 2].HorizontalAlignment = GridHorizontalAlignment.Center;
					gridControl[1, 2].ReadOnly = true;
					gridControl[1, 2].Enabled = false;
					int j = 3;
					int i = 64 - 1;
					while (i > 0)
					{
						gridControl[1, j].Text = "Bytes " + i + ":" + (i - dataSize + 1);
						gridControl[1, j].Font.Facename = "courier new";
						gridControl[1, j].Font.Bold = false;
						gridControl[1, j].Font.Size = 9f;
						gridControl[1, j].BackColor = Color.Silver;
						gridControl[1, j].HorizontalAlignment = GridHorizontalAlignment.Center;
						gridControl[1, j].ReadOnly = true;
						gridControl[1, j].Enabled = false;
						j++;
						i -= dataSize;
					}
					FillBankRows(gridControl, index);
				}

				// Add the title
				gridControl[0, 1].Text = m_controller.CacheNames[index];
				// Merges row 0 across all columns so the array name spans the grid width.
				gridControl.Model.CoveredRanges.Add(GridRangeInfo.Cells(0, 1, 0, gridControl.ColCount));
				for (int i = 1; i <= gridControl.ColCount; i++)
				{
					// Widths are fitted to the header row and the first data row only, so longer
					// text in later rows can be clipped.
					gridControl.ColWidths.ResizeToFit(GridRangeInfo.Cells(1, i, 2, i), GridResizeToFitOptions.None);
				}

				// Each grid is sized to its full content with its own scrollbars off, so the
				// AutoScroll panel scrolls the whole stack; top advances by each height so the
				// grids sit one below another.
				Rectangle rect = gridControl.RangeInfoToRectangle(GridRangeInfo.Cells(0, 1, gridControl.RowCount, gridControl.ColCount));

				gridControl.Size = new Size(rect.Width, rect.Height);
				gridControl.HScroll = false;
				gridControl.VScroll = false;
				gridControl.HScrollBehavior = GridScrollbarMode.Disabled;
				gridControl.VScrollBehavior = GridScrollbarMode.Disabled;

				top += gridControl.Height;

				m_gridControls.Add(gridControl);
			}
		}

		/// <summary>
		/// Both write buttons are turned off first; FillRows and FillBankRows turn them back on
		/// when they find data or a dirty value, so the buttons match what the current node and
		/// core hold.
		/// </summary>
		private void ReloadGridControls()
		{
			nodeCoreController.WriteChangeEnabled = false;
			nodeCoreController.WriteAllEnabled = false;

			// If there are grid controls, then we simply need to repopulate them.
			if (m_gridControls.Count > 0)
			{
				// Refill the rows.
				for (int index = 0; index < m_gridControls.Count; index++)
				{
					if (index != m_controller.CacheDataIndex)
					{
						FillRows((HDTGridControl) m_gridControls[index], index);
					}
					else
					{
						FillBankRows((HDTGridControl) m_gridControls[index], index);
					}
				}
			}
			else if (m_controller.Data(CurrentNode, CurrentCore, 0).Count > 0)
			{
				// Otherwise, we need to create the grid controls.
				CreateGridControls();
			}
		}

		/// <summary>
		/// Places data row r in grid row r+2 and binds each display field to a column. Grid rows
		/// with no matching data are blanked and disabled.
		/// </summary>
		private void FillRows(HDTGridControl gridControl, int index)
		{
			gridControl.SetViewState(HDTGridState.NORMAL);

			for (int row = 0; row < gridControl.RowCount - 1; row++)
			{
				if (row < m_controller.Data(CurrentNode, CurrentCore, index).Count)
				{
					// checkConstant keeps every column up to and including the "Index" field
					// silver and disabled, so only the fields after Index can be edited; if no
					// field is named "Index", the whole row stays disabled.
					bool checkConstant = true;
					bool boldText = false;
					CacheDisplayField [] field = m_controller.Fields[index];
					for (int col = 0; col < field.Length; col++)
					{
						CAGridObject gridObject = new CAGridObject(m_controller.Data(CurrentNode, CurrentCore, index)[row] as CacheData, field[col]);

						// Any edit raises OnDataChanged, which enables the Write Changes button.
						gridObject.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(this.OnDataChanged);
						if (!nodeCoreController.WriteChangeEnabled && gridObject.GridObject.DataState == VALUE_STATUS.DIRTY)
						{
							nodeCoreController.WriteChangeEnabled = true;
						}

						gridControl.AddHDTGridObject(row + 2, col + 1, gridObject.GridObject);
						gridControl[row + 2, col + 1].HorizontalAlignment = GridHorizontalAlignment.Center;
						if (checkConstant)
						{
							gridControl[row + 2, col + 1].BackColor = Color.Silver;
							gridControl[row + 2, col + 1].Enabled = false;
						}

						if (field[col].Name == "Index")
						{
							checkConstant = false;
							// The Index cell's text is parsed as hexadecimal. If it is at or above
							// IndexChange for this array, the Index cell and every later cell in
							// that row turn bold; for example, with IndexChange 0x40 an Index of
							// "7F" (127) is bold. Cells before Index never turn bold.
							if(Convert.ToUInt64(gridObject.GridObject.Data,16)>=(ulong)m_controller.IndexChange[index])
							{
                                boldText = true;
							}
						}
						if(boldText)
						{
						    gridControl[row + 2, col + 1].Font.Bold = true;
						}
					}
					// Write All becomes available as soon as one data row is shown.
					if (!nodeCoreController.WriteAllEnabled)
					{
						nodeCoreController.WriteAllEnabled = true;
					}
				}
				else
				{
					for (int col = 1; col <= gridControl.ColCount; col++)
					{
						gridControl[row + 2, col].Tag = null;
						gridControl[row + 2, col].Text = "";
						gridControl[row + 2, col].Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Fills the data array's grid, which holds several items per grid row: the
		/// highest-numbered item of each row goes in the leftmost byte column, matching the
		/// descending byte headers.
		/// </summary>
		private void FillBankRows(HDTGridControl gridControl, int index)
		{
			gridControl.SetViewState(HDTGridState.NORMAL);

			CacheDisplayField cacheField = null;
			// If more than one field is named "Data", the last one wins, because the loop keeps
			// overwriting cacheField.
			foreach (CacheDisplayField field in m_controller.Fields[index])
			{
				if (field.Name == "Data")
				{
					cacheField = field;
				}
			}

			for (int row = 0; row < gridControl.RowCount - 1; row++)
			{
				for (int col = 0; col < gridControl.ColCount - 2; col++)
				{
					// With n = ColCount-2 byte columns, item = row*n + (n-1) - col. For n=8, row 0
					// maps col 0 to item 7 and col 7 to item 0, and row 1 starts at item 15.
					int item = row * (gridControl.ColCount - 2) + (gridControl.ColCount - 3) - col;
					if (item < m_controller.Data(CurrentNode, CurrentCore, index).Count)
					{
						// WAY and Index are taken once per grid row, from the item in the leftmost
						// byte column, using the first two display fields, and are shown
						// read-only.
						if (col == 0)
						{
							CAGridObject gridObject = new CAGridObject(m_controller.Data(CurrentNode, CurrentCore, index)[item] as CacheData, m_controller.Fields[index][0]);

							gridControl.AddHDTGridObject(row + 2, 1, gridObject.GridObject);
							gridControl[row + 2, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
							gridControl[row + 2, 1].BackColor = Color.Silver;
							gridControl[row + 2, 1].Enabled = false;


							gridObject = new CAGridObject(m_controller.Data(CurrentNode, CurrentCore, index)[item] as CacheData, m_controller.Fields[index][1]);
							gridControl.AddHDTGridObject(row + 2, 2, gridObject.GridObject);
							gridControl[row + 2, 2].HorizontalAlignment = GridHorizontalAlignment.Center;
							gridControl[row + 2, 2].BackColor = Color.Silver;
							gridControl[row + 2, 2].Enabled = false;
						}

						// Only the byte cells are hooked to OnDataChanged and left enabled, so
						// they are the only editable part of this grid.
						CAGridObject gridObject2 = new CAGridObject(m_controller.Data(CurrentNode, CurrentCore, index)[item] as CacheData, cacheField);
						gridObject2.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(this.OnDataChanged);
						if (!nodeCoreController.WriteChangeEnabled && gridObject2.GridObject.DataState == VALUE_STATUS.DIRTY)
						{
							nodeCoreController.WriteChangeEnabled = true;
						}

						gridControl.AddHDTGridObject(row + 2, col + 3, gridObject2.GridObject);
						gridControl[row + 2, col + 3].HorizontalAlignment = GridHorizontalAlignment.Center;
					}
					else
					{
						// The offset of 3 clears just the byte column for a missing item; the WAY
						// and Index cells of that row are left as they were.
						gridControl[row + 2, col + 3].Tag = null;
						gridControl[row + 2, col + 3].Text = "";
						gridControl[row + 2, col + 3].Enabled = false;
					}
				}
			}
		}

		private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (!nodeCoreController.WriteChangeEnabled)
			{
				nodeCoreController.WriteChangeEnabled = true;
			}
		}

      /// <summary>
      /// Returns true only when both conversions succeed. Both outputs start at 0. A failed
      /// conversion or an exception is written to the console and gives false, and linearAddr may
      /// already hold a value at that point.
      /// </summary>
      private bool GetAddresses(int node, int core,
                                           out UInt64 linearAddr, out UInt64 physAddr)
	   {
         bool retVal = false;
         bool converted = true;

         linearAddr = 0;
         physAddr = 0;

         LANLETRA.HDT.Functions.OperatingMode.OpMode opMode = Platform.Current[node, core].OperatingMode;

         try
         {

            // For any type other than PHYSICAL or LINEAR, segment and offset go through
            // LogicalToLinear. For PHYSICAL and LINEAR the offset is taken as the linear address
            // as-is, and both cases still pass through LinearToPhysical below.
            if (memoryAddressInput.AddrType != Memory.ADDRESS_TYPE.PHYSICAL
                && memoryAddressInput.AddrType != Memory.ADDRESS_TYPE.LINEAR)
            {
               converted = opMode.LogicalToLinear(memoryAddressInput.SegValue,
                                                  memoryAddressInput.SegOffsetValue,
                                                  ref linearAddr);
            }
            else
            {
               linearAddr = memoryAddressInput.SegOffsetValue;
            }
         
            if (converted == true)
            {
               converted = opMode.LinearToPhysical(linearAddr, ref physAddr);
            }

            retVal = converted;

            if (converted == false)
            {
               Console.WriteLine(opMode.ErrorMsg);
            }
         }
         catch (Exception exc)
         {
            Console.WriteLine(exc.Message);
         }

         return retVal;

      }

		#region nodeCoreController events
		/// <summary>
		/// Updates the node and core that all lookups use, then redraws the grids with whatever the
		/// controller already holds for that node and core; nothing new is read from hardware here.
		/// </summary>
		private void nodeCoreController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			m_currentNode = e.currentNode;
			m_currentCore = e.currentCore;

			// In reader mode the data comes from a loaded file, so the address input is not
			// rebound to a live core.
			if (!m_controller.ReaderMode)
			{
                memoryAddressInput.ChangeCore(Platform.Current[e.currentNode, e.currentCore]);
			}

			ReloadGridControls();
		}

      private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e)
      {
         UInt64   linearAddr;
         UInt64   physAddr;

         // The && short-circuits, so addresses are converted only after VerifyRefresh agrees, and
         // the read happens only if the conversion succeeds.
         if (FormUtilities.VerifyRefresh(nodeCoreController) &&
                      GetAddresses(this.CurrentNode, this.CurrentCore,
                                                   out linearAddr, out physAddr))
         {
            ReadCache(linearAddr, physAddr);
         }
      }

      private void ReadCache(UInt64 linearAddr, UInt64 physAddr)
      {
         // Shows both addresses as 16 hex digits, whichever one is actually sent to the
         // controller.
         laAddress.Text = String.Format("{0:X16} (Linear) = {1:X16} (Physical)",
                                        linearAddr, physAddr);
         UInt64 addr = physAddr;
         // The controller decides per node and core whether the read takes the linear or the
         // physical address.
         if (m_controller.UseLinearAddress(CurrentNode, CurrentCore))
         {
            addr = linearAddr;
         }

         m_controller.ReadCache(this.CurrentNode, this.CurrentCore, addr);
         ReloadGridControls();
      }

		private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			// Writes target the node and core carried by the event; the reload then shows the
			// written state and resets the button states.
			m_controller.WriteChanges(e.currentNode, e.currentCore);
			ReloadGridControls();
		}

		private void nodeCoreController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAll(e.currentNode, e.currentCore);
			ReloadGridControls();
		}

		/// <summary>
		/// Bound to both the all-nodes and all-cores selections, because one grid cannot show
		/// several cores at once; in reader mode the grids are left as they are.
		/// </summary>
		private void nodeCoreController_AllNodesCoresSelected(object sender, HDTFeatureControllerArgs e)
		{
            if (!m_controller.ReaderMode)
			{
				foreach (HDTGridControl gridControl in m_gridControls)
				{
					gridControl.SetViewState(HDTGridState.NOT_APPLICABLE);
				}
			}
		}

		/// <summary>
		/// The broadcast writes below pass the selected node and core to the controller and, unlike
		/// the single-core writes, do not reload the grids.
		/// </summary>
		private void nodeCoreController_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
		}

		private void nodeCoreController_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
		}

		private void nodeCoreController_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAllToAllCores(e.currentNode, e.currentCore);
		}

		private void nodeCoreController_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAllToAllNodesCores(e.currentNode, e.currentCore);
		}
		#endregion

		#region context sensitive events
		private void miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}
		#endregion

		#region IHDTForm Members
		public FormDataObject FormData
		{
			get
			{
                // Captures the current address input values and the controller's data; this.Name
                // fills the base object's form name.
                FormDataObject formData = new CLTFormData(m_controller.ControllerData, m_featureName, this.Name,
                                                      memoryAddressInput.AddrType, 
                                                      memoryAddressInput.SegOffsetValue, 
                                                      memoryAddressInput.SegValue);
				return formData;
			}
            set
           {
              if (value is CLTFormData)
              {
                 CLTFormData formData = (CLTFormData)value;
                 ControllerData data = (ControllerData)formData.ControllerData;
                 // Values that are not CLTFormData, or whose controller data is null or of another
                 // type, are ignored and leave the form unchanged.
                 if( (data != null) && (data is CacheLineTransController.CacheLineTransControllerData))
                 {
                    memoryAddressInput.AddrType = formData.m_addrType;
                    memoryAddressInput.SegOffsetValue = formData.m_segOffset;
                    memoryAddressInput.SegValue = formData.m_segValue;
                    
                    // The controller's data is replaced after the address fields are restored and
                    // before CreateGridControls, because the grids are built from this data.
                    m_controller.ControllerData = data;

                    CreateGridControls();
                    // In reader mode the grids are made read-only, the selector is reset to the
                    // loaded data's cores per node, and its buttons are disabled; otherwise
                    // ReloadGridControls refills the grids for the current selection and sets the
                    // write buttons.
                    if (m_controller.ReaderMode)
                    {
                       foreach (HDTGridControl gridControl in m_gridControls)
                       {
                          gridControl.SetViewState(HDTGridState.READONLY);
                       }

                       nodeCoreController.InitializeNodeCore(m_controller.CoresPerNode);
                       nodeCoreController.ButtonsEnabled = false;
                    }
                    else
                    {
                       ReloadGridControls();
                    }
                 }
              }
           }
        }

        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return nodeCoreController;
            }
        }

        public bool SaveEnabled()
        {
            return true;
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        public void SaveFormAs()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // FilterIndex is 1-based: choice 1 writes the binary .clt form, and choice 2 writes
            // the text layout from SaveToText.
            dialog.Filter = "Cache Line Trans file (*.clt)|*.clt|Text File (*.txt)|*.txt";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so the seek to the end leaves
                    // the position at 0; the formatter and the writer both write to this same
                    // stream.
                    FileStream stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter = new StreamWriter(stream);
                    streamWriter.BaseStream.Seek(0L, SeekOrigin.End);
                    switch (dialog.FilterIndex)
                    {
                        case 1:
                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Serialize(stream, this.FormData);
                            break;
                        case 2:
                            SaveToText(streamWriter);
                            break;
                    }
                    // Flush pushes any buffered text into the stream before it is closed; only
                    // IOException is caught and shown to the user.
                    streamWriter.Flush();
                    stream.Close();
                }
                catch (IOException exc)
                {
                    MessageBox.Show(exc.Message, "Save Error");
                }
            }
        }

        public void SaveForm()
        {
            // No file path is kept between saves, so Save always asks for a file name.
            this.SaveFormAs();
        }

		public void LoadFormData()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			object obj = null;
			dialog.Filter = "Cache Line Trans file (*.clt)|*.clt";
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read);
					BinaryFormatter formatter = new BinaryFormatter();
					// A FormDataBinder controls how the type names in the file are resolved to
					// types during deserialization.
					formatter.Binder = new FormDataBinder();
					try
					{
						obj = formatter.Deserialize(stream);
					}
					catch (SerializationException exc)
					{
						// A file that will not deserialize is logged and treated as no data, so
						// the form stays unchanged; file-access errors are shown in a message box
						// instead.
						Console.WriteLine(exc.ToString());
						obj = null;
					}
					stream.Close();
				}
				catch (IOException exc)
				{
				    MessageBox.Show(exc.Message, "Load Error");
				}
			}
			// Cancelling the dialog or loading any object other than CLTFormData leaves the form
			// untouched.
			if ((obj != null) && (obj is CLTFormData)) 
			{
				this.FormData = obj as FormDataObject;
			}
		}

        /// <summary>
        /// Text layout: the form name, then for each grid that has at least one data row its title,
        /// header line, dashed divider, and every data row from grid row 2 through RowCount.
        /// </summary>
        public void SaveToText(StreamWriter streamWriter)
        {
            // Write out the form name.
            streamWriter.WriteLine(this.Name);

            foreach (HDTGridControl gridControl in m_gridControls)
            {
                if (gridControl.RowCount > 1)
                {
                    streamWriter.WriteLine(gridControl[0, 1].Text);
                    string divider = "";
                    string[] args = new string[gridControl.ColCount];
                    // Header widths come from row 1 and value widths from row 2, the first data
                    // row; the value format is reused for every later row.
                    string nameFormat = BuildFormatLine(gridControl, 1);
                    for (int col = 1; col <= gridControl.ColCount; col++)
                    {
                        args[col - 1] = gridControl[1, col].Text;
                        // 20 dashes plus 2 spaces per column, matching the 22 characters that
                        // BuildFormatLine gives each column.
                        divider += "--------------------  ";
                    }
                    streamWriter.WriteLine(String.Format(nameFormat, args));
                    streamWriter.WriteLine(divider);
                    string valueFormat = BuildFormatLine(gridControl, 2);
                    for (int row = 2; row <= gridControl.RowCount; row++)
                    {
                        for (int col = 1; col <= gridControl.ColCount; col++)
                        {
                            args[col - 1] = gridControl[row, col].Text;
                        }
                        streamWriter.WriteLine(String.Format(valueFormat, args));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a String.Format pattern with one 22-character slot per column.
        /// </summary>
        private string BuildFormatLine(HDTGridControl gridControl, int row)
        {
            string maxWhitespace = "                    ";
            string format = "";
            for (int col = 1; col <= gridControl.ColCount; col++)
            {
                // The value is right-aligned in a width of 10 plus half the text length, then
                // padded to 20 and followed by 2 spaces. For example, "Index" (length 5) gives
                // "{n,12}", 8 spaces and 2 more; text longer than its width is not cut, so it
                // pushes later columns right.
                int whitespaceCount = 10 + gridControl[row, col].Text.Length / 2;
                // Add a variable field.
                format += "{" + (col - 1) + "," + whitespaceCount + "}" +
                          maxWhitespace.Substring(0, 20 - whitespaceCount) + "  ";
            }
            return format;
        }
        #endregion

        #region IHDTFeatureController Members

        public string FeatureType
        {
            get
            {
                return "L2Cache";
            }
        }

        #endregion

        public void InitializeForm(System.Collections.ArrayList objects)
        {
            // Expects exactly seven items, in this order: node, core, linear address, physical
            // address, address type, segment offset and segment value. Any other list is ignored.
            if (objects.Count == 7 && objects[0] is int && objects[1] is int
               && objects[2] is UInt64 && objects[3] is UInt64
               && objects[4] is Memory.ADDRESS_TYPE && objects[5] is UInt64
               && objects[6] is UInt64)
            {
                memoryAddressInput.AddrType = (Memory.ADDRESS_TYPE)objects[4];
                memoryAddressInput.SegOffsetValue = (UInt64)objects[5];
                memoryAddressInput.SegValue = (UInt64)objects[6];
                nodeCoreController.SetNodeCore((int)objects[0], (int)objects[1]);
                // Reads with the supplied addresses directly, without going through GetAddresses;
                // ReadCache uses m_currentNode and m_currentCore, which change only in the
                // selection-changed handler.
                ReadCache(((UInt64)objects[2]), ((UInt64)objects[3]));
            }
        }

        override protected bool ProcessDialogChar(char charCode)
        {
            // Mnemonic keys are offered to the form's controls before the default dialog handling.
            if (this.ProcessMnemonic(charCode))
            {
                return true;
            }

            return base.ProcessDialogChar(charCode);
        }
	}
}
