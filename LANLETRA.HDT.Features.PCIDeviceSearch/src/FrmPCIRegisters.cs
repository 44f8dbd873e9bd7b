/*
 * Shows the PCI configuration registers of one bus/device/function in a three-column grid (name,
 * offset, value) and lets the user read, edit and write them through a PCIRegisterController. A
 * read calls the controller's GetRegisters, whose PCIRegisterFound event is handled here by
 * appending rows with the shared m_rowIndex counter; the caller then trims the grid's RowCount to
 * that counter and resets it. Init hooks every value object's OnDataChanged so that a dirty edit
 * enables Write Changes. Reads can also follow JTAG single steps and debug-ready changes,
 * depending on property settings. Form state is saved and loaded by binary serialization, and it
 * can also be exported as text or Perl scripts.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public class FrmPCIRegisters : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTInitialize, IHDTFeatureController
	{
        #region Variables
        /// <summary>
        /// Number of grid rows filled during the current register enumeration;
        /// m_controller_PCIRegisterFound increments it, and after a read or load the grid is
        /// trimmed to it and it goes back to 0.
        /// </summary>
        protected int m_rowIndex = 0;
        #endregion

        #region Components
        protected System.Windows.Forms.ComboBox cmbBus;
        protected System.Windows.Forms.ComboBox cmbDevice;
        protected System.Windows.Forms.ComboBox cmbFunction;
        protected System.Windows.Forms.Label lblBus;
        protected System.Windows.Forms.Label lblDevice;
        protected System.Windows.Forms.Label lblFunction;
        protected System.Windows.Forms.ContextMenu ctxtPCIRegisters;
        protected System.Windows.Forms.MenuItem menuItem_SaveAs;
        private System.Windows.Forms.MenuItem menuItem_Load;
        protected System.Windows.Forms.Panel panelFeatureControllerPCIRegister;
        protected LANLETRA.HDT.HDTLib.HDTFeatureController fcPCIRegister;
        protected HDTGridControl gcPCIRegister;
        private int m_nodeNumber;
        protected PCIRegisterController m_controller;
        protected string m_featureName;
        private System.Windows.Forms.Panel panelDeviceLabel;
        protected System.Windows.Forms.Label lblDeviceName;
        protected System.Windows.Forms.Panel panelMain;
        protected Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// Components must exist before the combos are filled, and the PCIRegisterFound handler is
        /// attached before any GetRegisters call can raise it. Both write buttons start disabled
        /// until a writable register is found or a value becomes dirty. The two static JTAG
        /// subscriptions made here are removed in FrmPCIRegisters_Closed.
        /// </summary>
        public FrmPCIRegisters(string featureName, PCIRegisterController controller)
        {
            InitializeComponent();

            m_featureName = featureName;
            this.m_controller = controller;
            InitializeCombo();
            m_controller.PCIRegisterFound += new PCIRegisterEventHandler(m_controller_PCIRegisterFound);
            //Default
            cmbBus.Text = "0";
            cmbDevice.Text = "0";
            cmbFunction.Text = "0";

            // Column 0 is the grid's row-header column; only columns 1 to 3 carry data.
            gcPCIRegister.Cols.Hidden[0] = true;
            FillHeaders();
            FormUtilities.ResizeAllColumns(gcPCIRegister, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);

            InitProperties();

            this.menuItem_SaveAs.Enabled = false;

            fcPCIRegister.WriteAllEnabled = false;
            fcPCIRegister.WriteChangeEnabled = false;
            JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
        }

        /// <summary>
        /// Expects exactly three objects in the order bus, device and function, and does nothing
        /// for any other count. A value whose text is not an integer makes Convert.ToInt32 throw,
        /// and that is logged rather than shown to the user.
        /// </summary>
        public virtual void InitializeForm(ArrayList objects)
        {
            try
            {
                if (objects.Count == 3)
                {
                    cmbBus.Text = objects[0].ToString();
                    cmbDevice.Text = objects[1].ToString();
                    cmbFunction.Text = objects[2].ToString();
                    FillHeaders();
                    m_controller.GetRegisters(this.NodeNumber, Convert.ToInt32(cmbBus.Text), Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text));
                    Init();
                    lblDeviceName.Text = m_controller.DeviceName;
                    gcPCIRegister.Cols.Hidden[0] = true;
                    this.menuItem_SaveAs.Enabled = true;
                    FormUtilities.ResizeAllColumns(gcPCIRegister, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
                }
            }
            catch (System.Exception ex)
            {
                Logger.log.Error("Invalid parameters initializing FrmPCIRegisters");
                Logger.log.Error(ex);
            }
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

 		#region Windows Form Designer generated code
		/// <summary>
		/// Besides layout, this wires the context menu to both the grid and the form and connects
		/// the feature controller's Read, Write and WriteAll buttons to the handlers below.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPCIRegisters));
            this.ctxtPCIRegisters = new System.Windows.Forms.ContextMenu();
            this.menuItem_Load = new System.Windows.Forms.MenuItem();
            this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
            this.cmbBus = new System.Windows.Forms.ComboBox();
            this.cmbDevice = new System.Windows.Forms.ComboBox();
            this.cmbFunction = new System.Windows.Forms.ComboBox();
            this.panelFeatureControllerPCIRegister = new System.Windows.Forms.Panel();
            this.fcPCIRegister = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.lblFunction = new System.Windows.Forms.Label();
            this.lblDevice = new System.Windows.Forms.Label();
            this.lblBus = new System.Windows.Forms.Label();
            this.gcPCIRegister = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panelDeviceLabel = new System.Windows.Forms.Panel();
            this.lblDeviceName = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.panelFeatureControllerPCIRegister.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcPCIRegister)).BeginInit();
            this.panelDeviceLabel.SuspendLayout();
            this.panelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
            this.SuspendLayout();
            // 
            // ctxtPCIRegisters
            // 
            this.ctxtPCIRegisters.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
            this.menuItem_SaveAs.Text = "SaveAs";
            this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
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
            // cmbFunction
            // 
            this.cmbFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFunction.Location = new System.Drawing.Point(416, 0);
            this.cmbFunction.Name = "cmbFunction";
            this.cmbFunction.Size = new System.Drawing.Size(56, 21);
            this.cmbFunction.TabIndex = 3;
            // 
            // panelFeatureControllerPCIRegister
            // 
            this.panelFeatureControllerPCIRegister.Controls.Add(this.fcPCIRegister);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbFunction);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblFunction);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblDevice);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblBus);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbBus);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbDevice);
            this.panelFeatureControllerPCIRegister.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFeatureControllerPCIRegister.Location = new System.Drawing.Point(0, 487);
            this.panelFeatureControllerPCIRegister.Name = "panelFeatureControllerPCIRegister";
            this.panelFeatureControllerPCIRegister.Size = new System.Drawing.Size(954, 24);
            this.panelFeatureControllerPCIRegister.TabIndex = 4;
            // 
            // fcPCIRegister
            // 
            this.fcPCIRegister.ButtonsEnabled = true;
            this.fcPCIRegister.ButtonsVisible = true;
            this.fcPCIRegister.CoresVisible = false;
            this.fcPCIRegister.Dock = System.Windows.Forms.DockStyle.Left;
            this.fcPCIRegister.Location = new System.Drawing.Point(0, 0);
            this.fcPCIRegister.Name = "fcPCIRegister";
            this.fcPCIRegister.NodeCoreEnabled = true;
            this.fcPCIRegister.NodesVisible = false;
            this.fcPCIRegister.RefreshEnabled = true;
            this.fcPCIRegister.ShowAllNodeAllCoreOption = true;
            this.fcPCIRegister.Size = new System.Drawing.Size(192, 24);
            this.fcPCIRegister.TabIndex = 14;
            this.fcPCIRegister.WriteAllEnabled = true;
            this.fcPCIRegister.WriteAllVisible = true;
            this.fcPCIRegister.WriteChangeEnabled = true;
            this.fcPCIRegister.WriteChgVisible = true;
            this.fcPCIRegister.WriteAllClick += new HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_WriteAllClick);
            this.fcPCIRegister.ReadClick += new HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_ReadClick);
            this.fcPCIRegister.WriteClick += new HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_WriteClick);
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
            // gcPCIRegister
            // 
            this.gcPCIRegister.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCell;
            this.gcPCIRegister.ColCount = 3;
            this.gcPCIRegister.ContextMenu = this.ctxtPCIRegisters;
            this.gcPCIRegister.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcPCIRegister.Data")));
            this.gcPCIRegister.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Extended;
            this.gcPCIRegister.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcPCIRegister.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcPCIRegister.Location = new System.Drawing.Point(0, 24);
            this.gcPCIRegister.Name = "gcPCIRegister";
            this.gcPCIRegister.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gcPCIRegister.RowCount = 0;
            this.gcPCIRegister.Size = new System.Drawing.Size(954, 463);
            this.gcPCIRegister.TabIndex = 7;
            // 
            // panelDeviceLabel
            // 
            this.panelDeviceLabel.Controls.Add(this.lblDeviceName);
            this.panelDeviceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDeviceLabel.Location = new System.Drawing.Point(0, 0);
            this.panelDeviceLabel.Name = "panelDeviceLabel";
            this.panelDeviceLabel.Size = new System.Drawing.Size(954, 24);
            this.panelDeviceLabel.TabIndex = 9;
            // 
            // lblDeviceName
            // 
            this.lblDeviceName.AutoSize = true;
            this.lblDeviceName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDeviceName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDeviceName.Location = new System.Drawing.Point(0, 0);
            this.lblDeviceName.Name = "lblDeviceName";
            this.lblDeviceName.Size = new System.Drawing.Size(92, 16);
            this.lblDeviceName.TabIndex = 7;
            this.lblDeviceName.Text = "Unknown Device";
            this.lblDeviceName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.gcPCIRegister);
            this.panelMain.Controls.Add(this.panelDeviceLabel);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(954, 487);
            this.panelMain.TabIndex = 8;
            // 
            // FrmPCIRegisters
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(954, 511);
            this.ContextMenu = this.ctxtPCIRegisters;
            this.Closed += new System.EventHandler(this.FrmPCIRegisters_Closed);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelFeatureControllerPCIRegister);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmPCIRegisters";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PCI Config Registers";
            this.panelFeatureControllerPCIRegister.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcPCIRegister)).EndInit();
            this.panelDeviceLabel.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
    
        /// <summary>
        /// Runs after each GetRegisters and subscribes to OnDataChanged on every element of
        /// m_controller.info.view[0][0], so that editing any value can enable Write Changes. That
        /// button is then turned off because freshly read values are not yet edited. When info is
        /// null, nothing is hooked.
        /// </summary>
        protected void Init()
        {
            if (m_controller.info != null)
            {
                int size = m_controller.info.view[0][0].Length;
                for (int i = 0; i < size; i++)
                    m_controller.info.view[0][0][i].OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmPCIRegisters_OnDataChanged);
                fcPCIRegister.WriteChangeEnabled = false;
            }
        }

        #region InitializeCombo
        /// <summary>
        /// The ranges follow PCI addressing: 256 buses (0–255), 32 devices (0–31) and 8 functions
        /// (0–7).
        /// </summary>
        private void InitializeCombo()
        {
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
        #endregion

        /// <summary>
        /// Row 0 holds the column captions; register rows start at 1.
        /// </summary>
        private void FillHeaders()
        {
            gcPCIRegister.ColCount = 3;
            gcPCIRegister[0, 1].Text = "Register";
            gcPCIRegister[0, 2].Text = "Offset";
            gcPCIRegister[0, 3].Text = "Value";
        }
        /*-- Form Members --*/

        public virtual FormDataObject FormData
        {
            get
            {
                // Snapshots the controller's data inside a PCIRegistersFormData that also records
                // this form's feature name and control name.
                PCIRegistersFormData formData = new PCIRegistersFormData(this);
                formData.ControllerData = m_controller.ControllerData;
                return formData;
            }
            set
            {
                // Any other FormDataObject type is ignored. After the controller data is restored,
                // the combos and label are copied from m_controller.info, so info must be non-null
                // once ControllerData is assigned.
                if (value is PCIRegistersFormData)
                {
                    m_controller.ControllerData = (value as PCIRegistersFormData).ControllerData as PCIRegisterControllerData;
                    cmbBus.Text = m_controller.info.busNumber.ToString();
                    cmbDevice.Text = m_controller.info.deviceNumber.ToString();
                    cmbFunction.Text = m_controller.info.functionNumber.ToString();
                    lblDeviceName.Text = m_controller.DeviceName;
                    FormUtilities.ResizeAllColumns(gcPCIRegister, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
                }
            }
        }

        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            System.Drawing.Printing.PrintDocument printDocument = new Syncfusion.Windows.Forms.Grid.GridPrintDocument(this.gcPCIRegister, true);
            return printDocument;
        }

        /// <summary>
        /// Always true, so the host always offers Save for this form.
        /// </summary>
        public bool SaveEnabled()
        {
            return true;
        }

        public virtual void SaveFormAs()
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "PCI Registers file (*.pcir)|*.pcir|Text File (*.txt)|*.txt";
            // FilterIndex is 1-based, so the two standard filters are 1 (binary .pcir) and 2
            // (text). The extra Perl filters become 3 (refresh), 4 (write changed) and 5 (write
            // anyway), and they exist only in internal builds.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL) saveDialog.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
            

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so the following seek to the end
                    // stays at position 0.
                    FileStream fileStream = new FileStream(saveDialog.FileName,
FileMode.Create, FileAccess.Write);
                    StreamWriter writer = new StreamWriter(fileStream);
                    writer.BaseStream.Seek(0, SeekOrigin.End);
                    

                    // Binary form data goes straight to fileStream, not through writer, so the
                    // later writer.Flush has nothing to add for this choice.
                    if (saveDialog.FilterIndex == 1)
                    {
                        BinaryFormatter binFormatter = new BinaryFormatter();
                        binFormatter.Serialize(fileStream, FormData);
                    }
                    else if (saveDialog.FilterIndex == 2)
                    {
                        m_controller.SaveAllToTextFile(writer);
                    }
                    else if (saveDialog.FilterIndex == 3)
                    {
                        m_controller.PerlCodeRefresh(writer, this.NodeNumber);
                    }
                    else if (saveDialog.FilterIndex == 4)
                    {
                        m_controller.PerlCodeWriteChanged(writer, this.NodeNumber);
                    }
                    else if (saveDialog.FilterIndex == 5)
                    {
                        m_controller.PerlCodeWriteAnyway(writer, this.NodeNumber);
                    }
                    
                    // Flushing before closing the underlying stream pushes any text still buffered
                    // in the StreamWriter into the file.
                    writer.Flush();
                    fileStream.Close();
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.Message.ToString());
                    MessageBox.Show("Unable to save file: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Always true, so Save As is always offered, even before a read.
        /// </summary>
        public bool SaveAsEnabled()
        {
            return true;
        }
       
        /// <summary>
        /// Intentionally empty; saving is done only through SaveFormAs.
        /// </summary>
        public void SaveForm()
        {
        }

        /// <summary>
        /// Assigning FormData restores the controller state. The grid is then trimmed to
        /// m_rowIndex, the rows counted by any PCIRegisterFound events raised meanwhile, and the
        /// counter is reset. A null result or one of another type changes nothing.
        /// </summary>
        public virtual void LoadFormData()
        {
            FormUtilities utilities = new FormUtilities("PCIDevices.pcirs");
            object formData = utilities.LoadDataFile("PCI Registers file (*.pcir)|*.pcir");

            if (formData != null && formData is PCIRegistersFormData)
            {
                FormData = formData as PCIRegistersFormData;
                gcPCIRegister.RowCount = m_rowIndex;
                m_rowIndex = 0;
            }
        }

        // Private handling methods

        #region fcPCIRegister_ReadClick
        protected virtual void fcPCIRegister_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The refresh goes ahead only when FormUtilities.VerifyRefresh accepts the feature
            // controller's state; otherwise only the cursor is toggled.
            if (FormUtilities.VerifyRefresh(fcPCIRegister))
            {
                // Resetting the counter makes the new enumeration overwrite the grid from row 1
                // onward.
                m_rowIndex = 0;
                try
                {
                    // Write All stays disabled unless the row handler meets a freshly read
                    // register whose access right is READWRITE or WRITEONLY.
                    fcPCIRegister.WriteAllEnabled = false;
                    m_controller.GetRegisters(this.NodeNumber, Convert.ToInt32(
                        cmbBus.
                        Text), Convert.ToInt32(
                        cmbDevice.
                        Text), Convert.ToInt32(
                        cmbFunction.
                        Text));
                    Init();
                    lblDeviceName.Text = m_controller.DeviceName;
                    // Force visibility update of Register column
                    FormUtilities.ResizeAllColumns(gcPCIRegister, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells); 
                    // Drops rows left from a larger earlier read. For example, a previous device
                    // with 64 registers followed by one with 16 leaves RowCount at 16.
                    gcPCIRegister.RowCount = m_rowIndex;
                    m_rowIndex = 0;
                    this.menuItem_SaveAs.Enabled = true;
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.Message.ToString());
                }
            }

            this.Cursor = Cursors.Default;
        }
        #endregion

        /// <summary>
        /// Raised by the controller for each register it reports and called in the order they
        /// arrive; the row position comes from the shared m_rowIndex, not from the register.
        /// </summary>
        protected void m_controller_PCIRegisterFound(HDTGridTextBoxObject gridObject, bool readTarget)
        {
            try
            {
                // Pre-increment, so the first register lands in row 1 below the header row.
                m_rowIndex++;
                // The grid grows by one row only when the counter passes the current count;
                // otherwise existing rows from an earlier read are reused.
                if (m_rowIndex > gcPCIRegister.RowCount)
                    gcPCIRegister.RowCount++;

                gcPCIRegister[m_rowIndex, 1].Text = gridObject.Name;
                gcPCIRegister[m_rowIndex, 2].Text = gridObject.Address;
                gcPCIRegister.AddHDTGridObject(m_rowIndex, 3, gridObject);
                // Only objects still in INITIAL state are read from the target, and only when
                // readTarget is set. The Write All check also runs only for these.
                if (gridObject.DataState == VALUE_STATUS.INITIAL)
                {
                    if (readTarget)
                    {
                        gridObject.ReadTarget();
                    }

                    // Check accessRight for Write all 
                    ACCESS_RIGHT accessRight = gridObject.TargetData.AccessRight;
                    if (fcPCIRegister.WriteAllEnabled == false)
                    {
                        if (accessRight == ACCESS_RIGHT.READWRITE || accessRight == ACCESS_RIGHT.WRITEONLY)
                        {
                            fcPCIRegister.WriteAllEnabled = true;
                        }
                    }
                }

                // In reader mode the value cell becomes static with the control background, so it
                // cannot be edited.
                if (m_controller.ReaderMode)
                {
                    // Change color and cell type so that you can't edit values while controller thinks it's writing.
                    gcPCIRegister[m_rowIndex, 3].BackColor = SystemColors.Control;
                    gcPCIRegister[m_rowIndex, 3].CellType = "Static";
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
            }
        }

        #region fcPCIRegister_WriteClick
        /// <summary>
        /// The button is turned off before writing and turned back on only when OnDataChanged next
        /// sees a DIRTY object.
        /// </summary>
        protected virtual void fcPCIRegister_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            fcPCIRegister.WriteChangeEnabled = false;
            m_controller.WriteChanges(this.NodeNumber);
        }
        #endregion

       

        /// <summary>
        /// Subscribed by Init for every register object. States other than DIRTY leave the button
        /// as it is.
        /// </summary>
        protected virtual void FrmPCIRegisters_OnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
            if (gridObject.DataState == VALUE_STATUS.DIRTY)
            {
                fcPCIRegister.WriteChangeEnabled = true;
            }
        }

        #region fcPCIRegister_WriteAllClick
        /// <summary>
        /// Like Write Changes, this clears the Write Changes button and leaves re-enabling to the
        /// next dirty edit.
        /// </summary>
        protected virtual void fcPCIRegister_WriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            fcPCIRegister.WriteChangeEnabled = false;
            m_controller.WriteAll(this.NodeNumber);
        }
        #endregion

        private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        private void menuItem_Load_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }

        #region OnSingleStep
        /// <summary>
        /// When the property is set, the controller's Read(NodeNumber) runs once for each core of
        /// each platform node, always for this form's node. With 2 nodes of 4 cores, that is 8
        /// reads of the same node.
        /// </summary>
        private void OnSingleStep(object sender, JTagArgs e)
        {
            if (PropertyPage.GetBool(m_featureName, "Refresh sync with Single Step"))
            {
                for (int node = 0; node < Platform.Current.Count; node++)
                {
                    for (int core = 0; core < Platform.Current[node].Count; core++)
                    {
                        m_controller.Read(this.NodeNumber);
                    }
                }
            }

        }
        #endregion

        #region OnDBReadyChanged
        /// <summary>
        /// Each core whose DBReadyState matches an enabled setting triggers one Read of this form's
        /// node. For example, with only "HDT On" enabled and three of four cores ready, there are
        /// three reads. With neither setting enabled, nothing is read.
        /// </summary>
        private void OnDBReadyChanged(DBReadyState state)
        {
            bool turnedOn = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT On");
            bool turnedOff = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT Off");
            if (turnedOn || turnedOff)
            {
                for (int node = 0; node < Platform.Current.Count; node++)
                {
                    for (int core = 0; core < Platform.Current[node].Count; core++)
                    {
                        if ((Platform.Current[node, core].DBReadyState && turnedOn != false) || (!Platform.Current[node, core].DBReadyState && turnedOff != false))
                        {
                            m_controller.Read(this.NodeNumber);
                        }
                    }
                }
            }
        }
        #endregion

        public int NodeNumber
        {
            get { return m_nodeNumber; }
            set { m_nodeNumber = value; }
        }

        #region InitProperties
        /// <summary>
        /// The node comes from the "Open with Node" property of FeatureNames.PCIRegistersForm, not
        /// from m_featureName.
        /// </summary>
        private void InitProperties()
        {
            NodeNumber = PropertyPage.GetNode(FeatureNames.PCIRegistersForm, "Open with Node");
        }
        #endregion

        /// <summary>
        /// Mnemonics are tried first, and only unhandled characters reach the default dialog
        /// processing.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            if (this.ProcessMnemonic(charCode))
                return true;
            return base.ProcessDialogChar(charCode);
        }

        #region HDTFeatureController
        /// <summary>
        /// Exposes the bottom-bar controller so hosts can drive Read and Write from outside the
        /// form.
        /// </summary>
        public LANLETRA.HDT.HDTLib.HDTFeatureController HDTFeatureController
        {
            get
            {
                return this.fcPCIRegister;
            }
        }
        #endregion

        #region FrmPCIRegisters_Close
        /// <summary>
        /// Removing a new delegate for the same method and target detaches the one added in the
        /// constructor, because delegates compare by target and method. The controller is disposed
        /// here, so the form must not read or write after closing.
        /// </summary>
        protected virtual void FrmPCIRegisters_Closed(object sender, System.EventArgs e)
        {
            JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
            m_controller.Dispose();
        }
        #endregion

        #region PCIRegistersFormData Class
        /// <summary>
        /// Serializable so that SaveFormAs and LoadFormData can round-trip it with BinaryFormatter.
        /// </summary>
        [Serializable]
        public class PCIRegistersFormData : FormDataObject
        {
            /// <summary>
            /// The form must be a FrmPCIRegisters, because its protected m_featureName is read
            /// through the cast. The second constructor is the one deserialization calls.
            /// </summary>
            public PCIRegistersFormData(Form f) : base((f as FrmPCIRegisters).m_featureName, f.Name) { }
            public PCIRegistersFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        }
        #endregion
    }
}
