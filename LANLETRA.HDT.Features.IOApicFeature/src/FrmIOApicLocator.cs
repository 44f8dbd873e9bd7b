/*
 * Shows the I/O APIC devices found by an IOApicLocatorController in a grid, one row per device
 * with its name and hex base address. The form subscribes to the controller's IOApicEvent, so a
 * Refresh clears the grid and the controller's GetIOApicDeviceList call appends one row per event
 * it raises. Column 3 holds per-row buttons that open a registers feature for that row's base
 * address. Form state is saved as a binary FormDataObject wrapping the controller's data, or as
 * text written by the controller, and can be loaded back from the binary form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.IOApicDevices;

using LANLETRA.HDT.HDTLib;

using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.IOApicFeature
{
	/// <summary>
	/// Summary description for FrmIOApicLocator.
	/// </summary>
	public class FrmIOApicLocator : Form,IHDTForm,IHDTPrintable, IHDTSaveable
	{
		private Panel panelRefresh;
		private Button cmdRefresh;

		private IOApicLocatorController					m_ioApicLocatorController;

		private HDTGridControl							gcAPICLocator;
        private int m_nodeNumber;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	
		private ContextMenu ctxtIOApicLocator;
		private MenuItem menuItem_Load;
		private MenuItem menuItem_SaveAs;
		private Panel panelGrid;

        private string m_featureName;

		public FrmIOApicLocator(string featureName, IOApicLocatorController controller)
		{
			InitializeComponent();
	
            m_featureName = featureName;
			m_ioApicLocatorController = controller;
            // UseSPB is switched on before any device list is requested through this controller.
            m_ioApicLocatorController.UseSPB = true;

			// Column 0 is hidden, so visible data starts at column 1.
			gcAPICLocator.Cols.Hidden[0] = true;

            // The node is read once here and is used on every later Refresh.
            m_nodeNumber = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode(featureName, "Open with Node");
			FillHeaders();
			
			// The handler must be attached before the first Refresh, or device events would add no
			// rows.
			m_ioApicLocatorController.IOApicEvent += new IOApicUIEventHandler(IOApicEvent);

			FormUtilities.ResizeAllColumns(gcAPICLocator, GridResizeToFitOptions.ResizeCoveredCells);
		}

		private void FillHeaders()
		{	
			gcAPICLocator[0, 1].Text = "I/O APIC Name";
			gcAPICLocator[0, 2].Text = "Base Address";
            gcAPICLocator[0, 3].Text = "Registers";
		}

		/// <summary>
		/// Mnemonics are tried first, so a matching character activates its control instead of
		/// falling through to the base handling.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{				
			if (ProcessMnemonic(charCode))
			{
				return true;
			}

			return base.ProcessDialogChar(charCode);
		}

		private void cmdRefresh_Click(object sender, System.EventArgs e)
		{
			// Rows are cleared first because IOApicEvent only appends and never replaces existing
			// rows.
			gcAPICLocator.RowCount = 0;

            m_ioApicLocatorController.GetIOApicDeviceList(NodeNumber);

			FormUtilities.ResizeAllColumns(gcAPICLocator, GridResizeToFitOptions.ResizeCoveredCells);
		}

		/// <summary>
		/// Runs once per device reported by the controller. RowCount is raised before writing, so
		/// with 2 rows the new device lands in row 3. Row 0 is the header row. The base address is
		/// written as uppercase hex without a prefix, so 255 becomes "FF".
		/// </summary>
		private void IOApicEvent(IOApicDevice device)
		{   
			gcAPICLocator.RowCount++;
			gcAPICLocator[gcAPICLocator.RowCount, 1].Text = device.DeviceName;
			gcAPICLocator[gcAPICLocator.RowCount, 2].Text = device.BaseAddress.ToString("X");
		}

		private void menuItem_Load_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

        private void gcAPICLocator_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            IHDTApplication app = this.ParentForm.Parent.Parent as IHDTApplication;

            if (app != null)
            {
                string featureName = "";
                ArrayList arguments = new ArrayList();

                // Only a button in column 3 picks a feature. The hex text in column 2 of the same
                // row is passed as the argument.
                if (e.ColIndex == 3)
                {
                    featureName = FeatureNames.IOAPICRegistersForm;
                    arguments.Add((string)gcAPICLocator[e.RowIndex, 2].Text); // base address
                }

                LANLETRA.HDT.HDTLib.HDTGlobals.HDTApplication.CreateFeature(featureName, true, arguments);
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Save/Load Subroutines
		public FormDataObject FormData
		{
			get
			{
				// The returned object is built fresh on each read, so later grid changes are not
				// reflected in it.
				IOApicLocatorFormData data = new IOApicLocatorFormData(this);
				data.ControllerData = m_ioApicLocatorController.ControllerData;
				
				return data;
			}
			set
			{
				// A value of any other type is ignored and leaves the controller data unchanged.
				if(value is IOApicLocatorFormData)
				{
					m_ioApicLocatorController.ControllerData = (value as IOApicLocatorFormData).ControllerData as IOApicControllerData;
					FormUtilities.ResizeAllColumns(gcAPICLocator, GridResizeToFitOptions.ResizeCoveredCells);
				}
			}			
		}

		public bool SaveEnabled()
		{
			return true;
		}

		public void SaveFormAs()
		{			
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "IOApic Locator file (*.ioapicl)|*.ioapicl|Text File (*.txt)|*.txt";
            if (sfd.ShowDialog() == DialogResult.OK)
            {				
				try
				{					
					System.IO.FileStream fileStream = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream);
					streamWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);

					// FilterIndex is 1-based. With 1, FormData is written in binary to the raw
					// FileStream. With 2, the controller writes text through the StreamWriter.
					if (sfd.FilterIndex == 1)
					{						
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter seriousClass = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						seriousClass.Serialize(fileStream, this.FormData);
					}
					else if (sfd.FilterIndex == 2)
					{													 
						m_ioApicLocatorController.SaveAllToTextFile(streamWriter);	
					}

					streamWriter.Flush();
					fileStream.Close();
				}
				catch (Exception exc)
				{
					// A failed save is only logged, and the user sees no message.
					Logger.log.Error(exc.Message.ToString());
				}
            }
		}

		public bool SaveAsEnabled()
		{
			return true;
		}
	
		/// <summary>
		/// There is no remembered file name, so every save opens the Save As dialog.
		/// </summary>
		public void SaveForm()
		{
			SaveFormAs();
		}

		/// <summary>
		/// Loads a saved data file and sets the contents of this form from it.
		/// </summary>
		public void LoadFormData()
		{
			FormUtilities fu = new FormUtilities("IOApicDevices.pcids");
			object data = fu.LoadDataFile("IOApic Locator file (*.ioapicl)|*.ioapicl");
			if (data != null && (data is IOApicLocatorFormData))
			{
				// Rows are cleared before the loaded data is applied, just as Refresh does.
				gcAPICLocator.RowCount = 0;
				this.FormData = data as IOApicLocatorFormData;
			}
		}
		#endregion

		#region serialization stuff
		[Serializable()] 
		public class IOApicLocatorFormData : FormDataObject{
		
			/// <summary>
			/// The form passed in must be a FrmIOApicLocator, since its feature name is read
			/// through a cast.
			/// </summary>
			public IOApicLocatorFormData(Form f):base((f as FrmIOApicLocator).m_featureName, f.Name){}
			/// <summary>
			/// The BinaryFormatter calls this constructor when it rebuilds the object during Load.
			/// </summary>
			public IOApicLocatorFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context):base (info,context){}
		}
		#endregion

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return null;
		}
		private void InitializeComponent()
		{
			this.panelRefresh = new System.Windows.Forms.Panel();
			this.cmdRefresh = new System.Windows.Forms.Button();
			this.gcAPICLocator = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.ctxtIOApicLocator = new System.Windows.Forms.ContextMenu();
			this.menuItem_Load = new System.Windows.Forms.MenuItem();
			this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
			this.panelGrid = new System.Windows.Forms.Panel();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmIOApicLocator));
			((System.ComponentModel.ISupportInitialize)(this.gcAPICLocator)).BeginInit();
			this.panelRefresh.SuspendLayout();
			this.panelGrid.SuspendLayout();
			this.SuspendLayout();
			// 
			// gcAPICLocator
			// 
			this.gcAPICLocator.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
			this.gcAPICLocator.ColCount = 3;
			this.gcAPICLocator.ContextMenu = this.ctxtIOApicLocator;
			this.gcAPICLocator.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcAPICLocator.Data")));
			this.gcAPICLocator.DefaultColWidth = 90;
			this.gcAPICLocator.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcAPICLocator.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcAPICLocator.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcAPICLocator.Location = new System.Drawing.Point(0, 0);
			this.gcAPICLocator.Name = "gcAPICLocator";
			this.gcAPICLocator.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gcAPICLocator.RowCount = 0;
			this.gcAPICLocator.Size = new System.Drawing.Size(368, 141);
			this.gcAPICLocator.TabIndex = 7;
			this.gcAPICLocator.Text = "hdtGridControl1";
			this.gcAPICLocator.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcAPICLocator_CellButtonClicked);
			// 
			// ctxtIOApicLocator
			// 
			this.ctxtIOApicLocator.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.menuItem_Load,
																							  this.menuItem_SaveAs});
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
			this.menuItem_SaveAs.Text = "Save as";
			this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
			// 
			// panelRefresh
			// 
			this.panelRefresh.Controls.Add(this.cmdRefresh);
			this.panelRefresh.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelRefresh.Location = new System.Drawing.Point(0, 141);
			this.panelRefresh.Name = "panelRefresh";
			this.panelRefresh.Size = new System.Drawing.Size(368, 32);
			this.panelRefresh.TabIndex = 1;
			// 
			// cmdRefresh
			// 
			this.cmdRefresh.Location = new System.Drawing.Point(0, 8);
			this.cmdRefresh.Name = "cmdRefresh";
			this.cmdRefresh.Size = new System.Drawing.Size(56, 24);
			this.cmdRefresh.TabIndex = 0;
			this.cmdRefresh.Text = "Refresh";
			this.cmdRefresh.Click += new System.EventHandler(this.cmdRefresh_Click);
			// 
			// panelGrid
			// 
			this.panelGrid.Controls.Add(this.gcAPICLocator);
			this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGrid.Location = new System.Drawing.Point(0, 0);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(368, 141);
			this.panelGrid.TabIndex = 8;
			// 
			// FrmIOApicLocator
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 173);
			this.Controls.Add(this.panelGrid);
			this.Controls.Add(this.panelRefresh);
			this.ContextMenu = this.ctxtIOApicLocator;
			this.Name = "FrmIOApicLocator";
			this.Text = "FrmIOApicLocator";
			((System.ComponentModel.ISupportInitialize)(this.gcAPICLocator)).EndInit();
			this.panelRefresh.ResumeLayout(false);
			this.panelGrid.ResumeLayout(false);
			this.ResumeLayout(false);

		}

        private int NodeNumber
        {
            get
            {
                return m_nodeNumber;

            }
            set
            {
                m_nodeNumber = value;
            }
        }

      }
}
