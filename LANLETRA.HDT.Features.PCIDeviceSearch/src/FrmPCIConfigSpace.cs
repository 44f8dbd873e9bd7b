/*
 * Shows the PCI configuration space of one bus/device/function as a hex grid and lets the user
 * read, edit and write it back through a PCIConfigSpaceController. The constructor fills the
 * address combos and builds a placeholder grid of zeros. InitializeForm or a Read click asks the
 * controller for data; FillGrid then reshapes the grid and switches it to a buffer fed by
 * GetGridBuf from the controller's list of grid objects. A grid object's OnDataChanged event
 * enables Write Changes, and each read or write disables it again. Form state can be saved as a
 * binary .pcics file or as text, and is restored through the FormData setter.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Summary description for FrmPCIConfigSpace.
	/// </summary>
	public class FrmPCIConfigSpace : Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTInitialize, IHDTFeatureController
	{
		private System.Windows.Forms.MenuItem menuItem_Load;
		private System.Windows.Forms.MenuItem menuItem_SaveAs;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.ComboBox cmbFunction;
		private System.Windows.Forms.Label lblFunction;
		private System.Windows.Forms.Label lblDevice;
		private System.Windows.Forms.Label lblBus;
		private System.Windows.Forms.ComboBox cmbBus;
		private System.Windows.Forms.ComboBox cmbDevice;
		private System.Windows.Forms.ComboBox cmbDisplaySize;
		private System.Windows.Forms.Label lblDisplaySize;
		private System.Windows.Forms.ContextMenu ctxtPCIConfigSpace;
		private System.Windows.Forms.Panel panelFeatureControllerConfigSpace;
		private System.Windows.Forms.Panel panelGridConfigSpace;
		private HDTLib.HDTGridControl gcConfigSpace;
		private HDTLib.HDTFeatureController fcConfigSpace;

		/// <summary>
		/// Owns the configuration data and the ECS flag, device name and reader mode that decide
		/// how the grid is shaped and whether it can be edited.
		/// </summary>
		private PCIConfigSpaceController m_pciConfigSpaceController;
		private string m_featureName;
		/// <summary>
		/// Grid objects returned by GetHDTMultiBytes, laid out row-major. GetGridBuf reads cell
		/// (row, col) at index row * ColCount + col.
		/// </summary>
		private System.Collections.ArrayList m_gridObjects;
		private System.Windows.Forms.Label lblDeviceName;
		private System.Windows.Forms.Panel panelDeviceLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmPCIConfigSpace(string featureName, PCIConfigSpaceController controller)
		{
			InitializeComponent();

			m_featureName = featureName;
			m_pciConfigSpaceController = controller;

			// The combos are DropDownList style, so the Text assignments below only take effect
			// once matching items exist.
			InitializeCombo();

			cmbBus.Text = "0";
			cmbDevice.Text = "0";
			cmbFunction.Text = "0";
			// Selecting "8" can raise cmbDisplaySize_SelectedIndexChanged before the grid is built
			// explicitly on the next line.
			cmbDisplaySize.Text = "8";

			InitializeGrid(Convert.ToInt32(cmbDisplaySize.Text), m_pciConfigSpaceController.ECS);

			fcConfigSpace.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Expects exactly five entries: bus, device, function, an ECS flag string and a device
		/// name. Any other count is ignored, and conversion failures are caught and logged.
		/// </summary>
		public void InitializeForm(ArrayList objects)
		{
			try
			{
				if (objects.Count == 5)
				{
					bool boolECS = false;

					cmbBus.Text = objects[0].ToString();
					cmbDevice.Text = objects[1].ToString();
					cmbFunction.Text = objects[2].ToString();
					string ECS = objects[3].ToString();
					string devName = objects[4].ToString();
					// Only the exact lowercase string "true" turns ECS on, so "True" leaves it
					// off.
					if (ECS == "true")
					{
						boolECS = true;
					}
					// Each initialization starts at byte granularity, whatever size was shown
					// before.
					cmbDisplaySize.Text = "8";

					m_pciConfigSpaceController.GetConfigSpace(Convert.ToInt32(cmbBus.Text), 
						Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text), Convert.ToInt32(cmbDisplaySize.Text), boolECS, devName);

					InitializeGrid(Convert.ToInt32(cmbDisplaySize.Text), m_pciConfigSpaceController.ECS);

					FillGrid(m_pciConfigSpaceController.ECS);

					fcConfigSpace.WriteChangeEnabled = false;
				}
			}
			catch (System.Exception e)
			{
				Logger.log.Error("Invalid parameters initializing FrmPCIRegisters");
				Logger.log.Error(e);
			}
		}

		private void InitializeGrid(int displaySize, bool boolECS)
		{			
			// Each row spans 128 bits, so 8-bit cells give 16 columns and 32-bit cells give 4.
			int offsetIncrement = 128 / displaySize;
			gcConfigSpace.RowCount = 0;
			int gridRowCount;
			

			if (boolECS == true)
			{
				// With ECS, 256 rows of 16 bytes cover 4096 bytes; otherwise 16 rows cover 256
				// bytes.
				gridRowCount = 256;
			}
			else
			{
				gridRowCount = 16;
			}

			gcConfigSpace.ColCount = offsetIncrement;
			gcConfigSpace.RowCount = gridRowCount;
			
			// One H per hex digit of a cell, i.e. display size / 4. For example, 16 bits gives
			// "HHHH". Unmatched text keeps two digits.
			string cellType = "HH";
			switch(cmbDisplaySize.Text)
			{
				case "8" :
					cellType = "HH";
					break;
				case "16" :
					cellType = "HHHH";
					break;
				case "32" :
					cellType = "HHHHHHHH";
					break;
				case "64" :
					cellType = "HHHHHHHHHHHHHHHH";
					break;
				case "128" :
					cellType = "HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH";
					break;
			}

			// Hidden while up to 4096 cell objects are added, and shown again after the columns
			// are resized.
			gcConfigSpace.Visible = false;

			for (int i = 1; i <= offsetIncrement; i++)
			{
				// Column header is the byte offset within the row. At 32 bits that is (16 / 4) *
				// (i - 1), giving 0, 4, 8, C.
				gcConfigSpace[0, i].Text = (((16 / (128 / Convert.ToInt32(cmbDisplaySize.Text))) * (i - 1)).ToString("X"));
			}
			for (int x = 1; x <= gcConfigSpace.RowCount; x++)
			{
				// Row headers are the zero-based row index in hex, so row 17 shows "10".
				gcConfigSpace[x, 0].Text = ((x - 1).ToString("X"));
			}
			for (int i = 1; i <= gridRowCount; i++)
			{
				for (int l = 1; l <= offsetIncrement; l++)
				{
					HDTGridTextBoxObject to = new HDTGridTextBoxObject(cellType);
					to.Data = "0";

					gcConfigSpace.AddHDTGridObject(i, l, to);
				}
			}

			FormUtilities.ResizeAllColumns(this.gcConfigSpace, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeColumnHeaders);
			gcConfigSpace.Visible = true;
		}

		private void InitializeCombo()
		{
			// The ranges are the PCI address field widths: 256 buses, 32 devices and 8 functions.
			for (int i = 0; i < 256; i++)
			{
				cmbBus.Items.Add(i);
			}
			for (int i = 0; i < 32; i++)
			{
				cmbDevice.Items.Add(i);
			}
			for (int i = 0; i < 8; i++)
			{
				cmbFunction.Items.Add(i);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPCIConfigSpace));
            this.ctxtPCIConfigSpace = new System.Windows.Forms.ContextMenu();
            this.menuItem_Load = new System.Windows.Forms.MenuItem();
            this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.panelFeatureControllerConfigSpace = new System.Windows.Forms.Panel();
            this.cmbDisplaySize = new System.Windows.Forms.ComboBox();
            this.lblDisplaySize = new System.Windows.Forms.Label();
            this.fcConfigSpace = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.cmbFunction = new System.Windows.Forms.ComboBox();
            this.lblFunction = new System.Windows.Forms.Label();
            this.lblDevice = new System.Windows.Forms.Label();
            this.lblBus = new System.Windows.Forms.Label();
            this.cmbBus = new System.Windows.Forms.ComboBox();
            this.cmbDevice = new System.Windows.Forms.ComboBox();
            this.panelGridConfigSpace = new System.Windows.Forms.Panel();
            this.gcConfigSpace = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.lblDeviceName = new System.Windows.Forms.Label();
            this.panelDeviceLabel = new System.Windows.Forms.Panel();
            this.panelFeatureControllerConfigSpace.SuspendLayout();
            this.panelGridConfigSpace.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcConfigSpace)).BeginInit();
            this.panelDeviceLabel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctxtPCIConfigSpace
            // 
            this.ctxtPCIConfigSpace.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Load,
            this.menuItem_SaveAs,
            this.menuItem7});
            // 
            // menuItem_Load
            // 
            this.menuItem_Load.Index = 0;
            this.menuItem_Load.Text = "Load";
            this.menuItem_Load.Click += new System.EventHandler(this.menuItem_Load_Click);
            // 
            // menuItem_SaveAs
            // 
            this.menuItem_SaveAs.Index = 1;
            this.menuItem_SaveAs.Text = "SaveAs";
            this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 2;
            this.menuItem7.Text = "-";
            // 
            // panelFeatureControllerConfigSpace
            // 
            this.panelFeatureControllerConfigSpace.Controls.Add(this.cmbDisplaySize);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.lblDisplaySize);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.fcConfigSpace);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.cmbFunction);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.lblFunction);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.lblDevice);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.lblBus);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.cmbBus);
            this.panelFeatureControllerConfigSpace.Controls.Add(this.cmbDevice);
            this.panelFeatureControllerConfigSpace.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFeatureControllerConfigSpace.Location = new System.Drawing.Point(0, 493);
            this.panelFeatureControllerConfigSpace.Name = "panelFeatureControllerConfigSpace";
            this.panelFeatureControllerConfigSpace.Size = new System.Drawing.Size(784, 24);
            this.panelFeatureControllerConfigSpace.TabIndex = 6;
            // 
            // cmbDisplaySize
            // 
            this.cmbDisplaySize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDisplaySize.Items.AddRange(new object[] {
            "8",
            "16",
            "32",
            "64",
            "128"});
            this.cmbDisplaySize.Location = new System.Drawing.Point(552, 2);
            this.cmbDisplaySize.Name = "cmbDisplaySize";
            this.cmbDisplaySize.Size = new System.Drawing.Size(56, 21);
            this.cmbDisplaySize.TabIndex = 15;
            this.cmbDisplaySize.SelectedIndexChanged += new System.EventHandler(this.cmbDisplaySize_SelectedIndexChanged);
            // 
            // lblDisplaySize
            // 
            this.lblDisplaySize.Location = new System.Drawing.Point(480, 7);
            this.lblDisplaySize.Name = "lblDisplaySize";
            this.lblDisplaySize.Size = new System.Drawing.Size(72, 16);
            this.lblDisplaySize.TabIndex = 16;
            this.lblDisplaySize.Text = "Display Size";
            // 
            // fcConfigSpace
            // 
            this.fcConfigSpace.ButtonsEnabled = true;
            this.fcConfigSpace.ButtonsVisible = true;
            this.fcConfigSpace.CoresVisible = false;
            this.fcConfigSpace.Dock = System.Windows.Forms.DockStyle.Left;
            this.fcConfigSpace.Location = new System.Drawing.Point(0, 0);
            this.fcConfigSpace.Name = "fcConfigSpace";
            this.fcConfigSpace.NodeCoreEnabled = true;
            this.fcConfigSpace.NodesVisible = false;
            this.fcConfigSpace.RefreshEnabled = true;
            this.fcConfigSpace.ShowAllNodeAllCoreOption = true;
            this.fcConfigSpace.Size = new System.Drawing.Size(192, 24);
            this.fcConfigSpace.TabIndex = 14;
            this.fcConfigSpace.WriteAllEnabled = true;
            this.fcConfigSpace.WriteAllVisible = true;
            this.fcConfigSpace.WriteChangeEnabled = true;
            this.fcConfigSpace.WriteChgVisible = true;
            this.fcConfigSpace.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_WriteAllClick);
            this.fcConfigSpace.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_ReadClick);
            this.fcConfigSpace.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_WriteClick);
            // 
            // cmbFunction
            // 
            this.cmbFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFunction.Location = new System.Drawing.Point(416, 0);
            this.cmbFunction.Name = "cmbFunction";
            this.cmbFunction.Size = new System.Drawing.Size(56, 21);
            this.cmbFunction.TabIndex = 3;
            // 
            // lblFunction
            // 
            this.lblFunction.Location = new System.Drawing.Point(384, 5);
            this.lblFunction.Name = "lblFunction";
            this.lblFunction.Size = new System.Drawing.Size(32, 16);
            this.lblFunction.TabIndex = 6;
            this.lblFunction.Text = "Func";
            // 
            // lblDevice
            // 
            this.lblDevice.Location = new System.Drawing.Point(304, 5);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(24, 16);
            this.lblDevice.TabIndex = 5;
            this.lblDevice.Text = "Dev";
            // 
            // lblBus
            // 
            this.lblBus.Location = new System.Drawing.Point(216, 5);
            this.lblBus.Name = "lblBus";
            this.lblBus.Size = new System.Drawing.Size(24, 16);
            this.lblBus.TabIndex = 4;
            this.lblBus.Text = "Bus";
            // 
            // cmbBus
            // 
            this.cmbBus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBus.Location = new System.Drawing.Point(240, 0);
            this.cmbBus.Name = "cmbBus";
            this.cmbBus.Size = new System.Drawing.Size(56, 21);
            this.cmbBus.TabIndex = 1;
            // 
            // cmbDevice
            // 
            this.cmbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDevice.Location = new System.Drawing.Point(328, 0);
            this.cmbDevice.Name = "cmbDevice";
            this.cmbDevice.Size = new System.Drawing.Size(56, 21);
            this.cmbDevice.TabIndex = 2;
            // 
            // panelGridConfigSpace
            // 
            this.panelGridConfigSpace.Controls.Add(this.gcConfigSpace);
            this.panelGridConfigSpace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGridConfigSpace.Location = new System.Drawing.Point(0, 24);
            this.panelGridConfigSpace.Name = "panelGridConfigSpace";
            this.panelGridConfigSpace.Size = new System.Drawing.Size(784, 469);
            this.panelGridConfigSpace.TabIndex = 5;
            // 
            // gcConfigSpace
            // 
            this.gcConfigSpace.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
            this.gcConfigSpace.ColCount = 16;
            this.gcConfigSpace.ContextMenu = this.ctxtPCIConfigSpace;
            this.gcConfigSpace.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcConfigSpace.Data")));
            this.gcConfigSpace.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatThin;
            this.gcConfigSpace.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcConfigSpace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcConfigSpace.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            this.gcConfigSpace.Location = new System.Drawing.Point(0, 0);
            this.gcConfigSpace.Name = "gcConfigSpace";
            this.gcConfigSpace.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gcConfigSpace.ResizeRowsBehavior = Syncfusion.Windows.Forms.Grid.GridResizeCellsBehavior.ResizeOff;
            this.gcConfigSpace.RowCount = 0;
            this.gcConfigSpace.Size = new System.Drawing.Size(784, 469);
            this.gcConfigSpace.TabIndex = 6;
            this.gcConfigSpace.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
            // 
            // lblDeviceName
            // 
            this.lblDeviceName.AutoSize = true;
            this.lblDeviceName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDeviceName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDeviceName.Location = new System.Drawing.Point(0, 0);
            this.lblDeviceName.Name = "lblDeviceName";
            this.lblDeviceName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblDeviceName.Size = new System.Drawing.Size(92, 16);
            this.lblDeviceName.TabIndex = 7;
            this.lblDeviceName.Text = "Unknown Device";

            //
            // panelDeviceLabel
            //
            this.panelDeviceLabel.Controls.Add(this.lblDeviceName);
            this.panelDeviceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDeviceLabel.Location = new System.Drawing.Point(0, 0);
            this.panelDeviceLabel.Name = "panelDeviceLabel";
            this.panelDeviceLabel.Size = new System.Drawing.Size(784, 24);
            this.panelDeviceLabel.TabIndex = 8;

			//
			// FrmPCIConfigSpace
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(784, 517);
			this.Controls.Add(this.panelGridConfigSpace);
			this.Controls.Add(this.panelFeatureControllerConfigSpace);
			this.Controls.Add(this.panelDeviceLabel);

			this.Name = "FrmPCIConfigSpace";
			this.Text = "FrmPCIConfigSpace";
			this.panelFeatureControllerConfigSpace.ResumeLayout(false);
			this.panelGridConfigSpace.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcConfigSpace)).EndInit();
			this.panelDeviceLabel.ResumeLayout(false);
			this.ResumeLayout(false);
			
		}
		#endregion

		#region IHDTForm Members		
		public FormDataObject FormData
		{
			get
			{
				// Snapshot tagged with the feature name and form name, carrying the controller's
				// current data.
				PCIConfigSpaceFormData data = new PCIConfigSpaceFormData(this);
				data.ControllerData = m_pciConfigSpaceController.ControllerData;

				return data;
			}
			set
			{
                // Values of any other type are ignored.
                if (value is PCIConfigSpaceFormData)
                {
                    m_pciConfigSpaceController.ControllerData = (value as PCIConfigSpaceFormData).ControllerData as PCIConfigControllerData;

                    cmbBus.Text = m_pciConfigSpaceController.info.busNumber.ToString();
                    cmbDevice.Text = m_pciConfigSpaceController.info.deviceNumber.ToString();
                    cmbFunction.Text = m_pciConfigSpaceController.info.functionNumber.ToString();

                    // If the size already matches, the grid is refilled directly. Otherwise,
                    // changing the combo raises SelectedIndexChanged, which does the refill.
                    if (m_pciConfigSpaceController.info.displaySize.ToString() == cmbDisplaySize.Text)
                    {
                        FillGrid(m_pciConfigSpaceController.ECS);
                    }
                    else
                    {
                        cmbDisplaySize.Text = m_pciConfigSpaceController.info.displaySize.ToString();
                    }
                }
			}
		}
		#endregion

		#region IHDTPrintable Members

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			// Printing is not provided; callers receive null.
			return null;
		}

		#endregion

		#region IHDTSaveable Members

		public bool SaveEnabled()
		{
			return true;
		}

		public void SaveFormAs()
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "PCI Config Space  file (*.pcics)|*.pcics|Text File (*.txt)|*.txt";

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream outStream = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write);	
					StreamWriter sw = new StreamWriter(outStream);

					sw.BaseStream.Seek(0, SeekOrigin.End);

					// Filter 1 serializes FormData straight to the file stream. Filter 2 lets the
					// controller write text through the StreamWriter.
					if (dlg.FilterIndex == 1)
					{
						// create binary formatter
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

						// serialize data to stream
						formatter.Serialize(outStream, this.FormData);
					}
					else if (dlg.FilterIndex == 2)
					{
						m_pciConfigSpaceController.SaveAllToTextFile(sw);
					}

					// Flushes the writer's buffered text before the underlying stream is closed.
					sw.Flush();
					outStream.Close();
				}
				catch(Exception e)
				{
					// Only the message is logged, and the dialog is not shown again.
					Logger.log.Error(e.Message.ToString());
				}
			}
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveForm()
		{
		}

		#endregion

		#region Private Class

		[Serializable()]
		public class PCIConfigSpaceFormData : FormDataObject
		{
			#region Public Constructor

			/// <summary>
			/// f must be a FrmPCIConfigSpace. For any other form the as-cast yields null and
			/// reading m_featureName throws.
			/// </summary>
			public PCIConfigSpaceFormData(Form f) : base((f as FrmPCIConfigSpace).m_featureName, f.Name)
			{
			}

			/// <summary>
			/// Serialization constructor that hands the stored values to FormDataObject.
			/// </summary>
			public PCIConfigSpaceFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
				base(info, context)
			{
			}
			#endregion
		}
		#endregion

		public void LoadFormData()
		{
			FormUtilities utilities = new FormUtilities("PCIDevices.pcics");
			object data = utilities.LoadDataFile("PCI Config Space  file (*.pcics)|*.pcics");
			if (data != null)
			{
				// Only this form's data type is applied. Assigning FormData updates the
				// controller, the combos and the grid.
				if (data is PCIConfigSpaceFormData)
				{
					FormData = (data as PCIConfigSpaceFormData);
				}
			}
		}

		#region Events
		private void fcConfigSpace_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			if (FormUtilities.VerifyRefresh(fcConfigSpace))
			{
				// ECS is checked first, so the read and the grid shape both use the extended-space
				// flag for the selected function.
				m_pciConfigSpaceController.CheckECS(Convert.ToInt32(cmbBus.Text), Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text));

				m_pciConfigSpaceController.GetConfigSpace(Convert.ToInt32(cmbBus.Text), 
					Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text), Convert.ToInt32(cmbDisplaySize.Text), m_pciConfigSpaceController.ECS, m_pciConfigSpaceController.DeviceName);
				
				FillGrid(m_pciConfigSpaceController.ECS);

				fcConfigSpace.WriteChangeEnabled = false;
			}
		}

		private void FillGrid(bool boolECS)
		{
			int currBufferSize = 0;
			if (boolECS == true)
			{
				currBufferSize = 256;
			}
			else
			{
				currBufferSize = 16;
			}

			// Detaches the buffer callback while the column and row counts change. It is
			// reattached below with the new object list.
			gcConfigSpace.SetBufferSize(20, null);

			// Same shape rules as InitializeGrid: 128 / display size columns, and 16 or 256 rows.
			gcConfigSpace.ColCount = 128 / Convert.ToInt32(cmbDisplaySize.Text);
			gcConfigSpace.RowCount = currBufferSize;

			for (int i = 1; i <= gcConfigSpace.ColCount; i++)
			{
				gcConfigSpace[0, i].Text = (((16 / (128 / Convert.ToInt32(cmbDisplaySize.Text))) * (i - 1)).ToString("X"));
			}
			for (int x = 1; x <= gcConfigSpace.RowCount; x++)
			{
				gcConfigSpace[x, 0].Text = ((x - 1).ToString("X"));
			}

            this.lblDeviceName.Text = m_pciConfigSpaceController.DeviceName;

			// Regroups the controller's data into cells of the selected width.
			m_gridObjects = m_pciConfigSpaceController.GetHDTMultiBytes(cmbDisplaySize.Text);
			gcConfigSpace.SetBufferSize(20, new HDTGridControl.HDTGridBufferDelegate(GetGridBuf));	
			gcConfigSpace.Refresh();

			FormUtilities.ResizeAllColumns(this.gcConfigSpace, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeColumnHeaders);

			// In reader mode every cell becomes static and both write buttons are disabled.
			// Otherwise Write All is re-enabled, while Write Changes waits for a data change.
			if (m_pciConfigSpaceController.ReaderMode)
			{
				// Disable Buttons, Disable Write All
				for (int i = 1; i <= currBufferSize; i++)
				{
					for (int l = 1; l <= gcConfigSpace.ColCount; l++)
					{
						gcConfigSpace[i, l].BackColor = SystemColors.Control;
						gcConfigSpace[i,l].CellType = "Static";
					}
				}
				fcConfigSpace.WriteChangeEnabled = false;
				fcConfigSpace.WriteAllEnabled = false;
			}
			else
			{
				fcConfigSpace.WriteAllEnabled = true;
			}
			
		}

		public HDTFeatureController HDTFeatureController
		{
			get
			{
				return this.fcConfigSpace;
			}
		}

		private void GetGridBuf(HDTLib.GridDataBuffer gridData)
		{						
			// Fills visible rows TopRow up to, but not including, BottomRow. Buffer rows are
			// relative to TopRow.
			for(int i = gridData.TopRow; i < gridData.BottomRow; i++)
			{
				for(int j = 0; j < this.gcConfigSpace.ColCount; j++)
				{
					Syncfusion.Windows.Forms.Grid.GridStyleInfo gi = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
					
					// For example, with 4 columns, row 3 column 2 reads object 14. Positions past
					// the end of the list get an empty style.
					if ((i * gcConfigSpace.ColCount + j) < m_gridObjects.Count)
					{
						Object o = m_gridObjects[((i * gcConfigSpace.ColCount + j))];

						HDTGridObject kO = (HDTGridObject)o;
						// Ties each shown object to gridObject_OnDataChanged so edits enable Write
						// Changes.
						kO.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridObject_OnDataChanged);

						HDTGridControl.SetCellProperties(gi, kO);                        
					}
					gridData.Buffer[i - gridData.TopRow, j] = gi;
				}
			}
		}

		private void cmbDisplaySize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Once data has been read (PCIDispType is non-empty), the same data is regrouped.
			// Before that, a zero-filled placeholder grid of the new width is built.
			if ((m_pciConfigSpaceController.PCIDispType != null) && (m_pciConfigSpaceController.PCIDispType.Count > 0))
			{
				FillGrid(m_pciConfigSpaceController.ECS);
			}	
			else
			{
				InitializeGrid(Convert.ToInt32(cmbDisplaySize.Text), m_pciConfigSpaceController.ECS);
			}
		}

		private void fcConfigSpace_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_pciConfigSpaceController.WriteAll();
			// Write Changes stays off until another grid object reports a change.
			fcConfigSpace.WriteChangeEnabled = false;
		}

		private void menuItem_Load_Click(object sender, System.EventArgs e)
		{
			this.LoadFormData();
		}

		private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
		{
			this.SaveFormAs();
		}

		private void fcConfigSpace_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_pciConfigSpaceController.WriteChanges();
			fcConfigSpace.WriteChangeEnabled = false;
		}

		#endregion

		private void gridObject_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			// Any change to a grid object makes pending edits writable.
			fcConfigSpace.WriteChangeEnabled = true;
		}

		//Called to sink the characters for mnenomics so they do not activite the dlg
		protected override bool ProcessDialogChar(char charCode)
		{
			// A character that matches a mnemonic is consumed here.
			if(ProcessMnemonic(charCode))
				return true;

			return base.ProcessDialogChar(charCode);
		}

	}
}
