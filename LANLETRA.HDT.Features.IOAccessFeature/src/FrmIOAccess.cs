/*
 * A Windows Forms window for reading and writing I/O ports. The user types a hex port, a hex value
 * and an access size of 8, 16 or 32 into a small input grid, then presses the read or write button
 * of the embedded feature controller. Each request goes through the IOAccessController, and each
 * non-null IOPortData it returns becomes a new top row of the history grid. The controller's
 * ControllerData and HistoryList are the shared state. Saving serializes ControllerData in an
 * IOAccessFormDataObject or has the controller write text. Loading restores ControllerData and
 * rebuilds the history grid from HistoryList.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace LANLETRA.HDT.Features.IOAccessFeature
{
    /// <summary>
    /// Form for reading and writing I/O ports.
    /// </summary>
    public class FrmIOAccess : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IHDTFeatureController
    {
        #region Serializable class

        /// <summary>
        /// Data object saved by the binary ".ioa" format; the FormData getter fills in
        /// ControllerData after construction.
        /// </summary>
        [Serializable]
        public class IOAccessFormDataObject : FormDataObject
        {

            /// <summary>
            /// f must be a FrmIOAccess, because the base call reads its m_featureName through an
            /// as-cast that yields null for any other form.
            /// </summary>
            public IOAccessFormDataObject(Form f)
                : base((f as FrmIOAccess).m_featureName, f.Name)
            {
            }

            /// <summary>
            /// Deserialization constructor that BinaryFormatter calls when an .ioa file is loaded.
            /// </summary>
            public IOAccessFormDataObject(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #endregion Serializable class

        #region Windows Form Designer generated code
        private System.Windows.Forms.Panel panel1;
        private HDTGridControl gcIOHistory;
        private HDTGridControl gcInputValues;
        private HDTFeatureController portController;
        /// <summary>
        /// Editor of the value cell (row 2, column 2); its hex mask is changed to follow the
        /// selected access size.
        /// </summary>
        private HDTGridTextBoxObject m_gridObjectValue;
        private string m_featureName;
        /// <summary>
        /// Performs the port reads and writes and keeps the operation history that saving and
        /// loading carry.
        /// </summary>
        private IOAccessController m_ioAccessController;
        private System.Windows.Forms.RadioButton rdAccess;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ContextMenu ctxIOAccess;
        private System.Windows.Forms.MenuItem miLoad;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.MenuItem miSaveAs;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// InitializeComponent must run first, because FillHeaders and UpdateGridObjects write into
        /// grids it creates.
        /// </summary>
        public FrmIOAccess(string featureName, IOAccessController c)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_featureName = featureName;
            m_ioAccessController = c;
            FillHeaders();
            UpdateGridObjects();
            FormUtilities.ResizeAllColumns(gcIOHistory, GridResizeToFitOptions.DataOnly);

            // Enable or disable standard feature controller number of Nodes and Core
            portController.NodesVisible = false;
            portController.CoresVisible = false;
            portController.WriteChgVisible = false;
            // Refresh and write-all start disabled; gcInputValues_CurrentCellValidateString turns
            // them on once a port, and for writing also a value, has been entered.
            portController.RefreshEnabled = false;
            portController.WriteAllEnabled = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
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
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmIOAccess));
            this.gcIOHistory = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.ctxIOAccess = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.gcInputValues = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rdAccess = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.portController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            ((System.ComponentModel.ISupportInitialize)(this.gcIOHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gcIOHistory
            // 
            this.gcIOHistory.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcIOHistory.ColCount = 4;
            this.gcIOHistory.ContextMenu = this.ctxIOAccess;
            this.gcIOHistory.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcIOHistory.Data")));
            this.gcIOHistory.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
            this.gcIOHistory.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcIOHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcIOHistory.Location = new System.Drawing.Point(0, 80);
            this.gcIOHistory.Name = "gcIOHistory";
            this.gcIOHistory.RowCount = 0;
            this.gcIOHistory.Size = new System.Drawing.Size(384, 229);
            this.gcIOHistory.TabIndex = 1;
            this.gcIOHistory.CellDoubleClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gcIOHistory_CellDoubleClick);
            // 
            // ctxIOAccess
            // 
            this.ctxIOAccess.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
            // gcInputValues
            // 
            this.gcInputValues.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcInputValues.ColCount = 2;
            this.gcInputValues.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcInputValues.Data")));
            this.gcInputValues.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
            this.gcInputValues.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcInputValues.Location = new System.Drawing.Point(8, 16);
            this.gcInputValues.Name = "gcInputValues";
            this.gcInputValues.Properties.ColHeaders = false;
            this.gcInputValues.Properties.RowHeaders = false;
            this.gcInputValues.RowCount = 3;
            this.gcInputValues.Size = new System.Drawing.Size(248, 64);
            this.gcInputValues.TabIndex = 2;
            this.gcInputValues.CurrentCellChanged += new System.EventHandler(this.gcInputValues_CurrentCellChanged);
            this.gcInputValues.CurrentCellValidateString += new Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventHandler(this.gcInputValues_CurrentCellValidateString);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(384, 80);
            this.panel1.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.gcInputValues);
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(408, 80);
            this.panel3.TabIndex = 3;
            // 
            // rdAccess
            // 
            this.rdAccess.Location = new System.Drawing.Point(0, 0);
            this.rdAccess.Name = "rdAccess";
            this.rdAccess.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.portController);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 309);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(384, 32);
            this.panel2.TabIndex = 3;
            // 
            // portController
            // 
            this.portController.ButtonsEnabled = true;
            this.portController.ButtonsVisible = true;
            this.portController.CoresVisible = true;
            this.portController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.portController.Location = new System.Drawing.Point(0, 8);
            this.portController.Name = "portController";
            this.portController.NodeCoreEnabled = true;
            this.portController.NodesVisible = true;
            this.portController.RefreshEnabled = true;
            this.portController.ShowAllNodeAllCoreOption = true;
            this.portController.Size = new System.Drawing.Size(384, 24);
            this.portController.TabIndex = 4;
            this.portController.WriteAllEnabled = true;
            this.portController.WriteAllVisible = true;
            this.portController.WriteChangeEnabled = true;
            this.portController.WriteChgVisible = true;
            this.portController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.portController_WriteAllClick);
            this.portController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.portController_ReadClick);
            // 
            // FrmIOAccess
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(384, 341);
            this.ContextMenu = this.ctxIOAccess;
            this.Controls.Add(this.gcIOHistory);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "FrmIOAccess";
            this.Text = "FrmIOAccess";
            ((System.ComponentModel.ISupportInitialize)(this.gcIOHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region Initialization Routines
        /// <summary>
        /// Row 0 holds the headers, and columns 1 to 4 match the order in which UpdateHistory fills
        /// each row.
        /// </summary>
        private void FillHeaders()
        {
            gcIOHistory[0, 1].Text = "R/W";
            gcIOHistory[0, 2].Text = "Port";
            gcIOHistory[0, 3].Text = "Access";
            gcIOHistory[0, 4].Text = "Value";
        }

        /// <summary>
        /// Column 1 holds static row labels and column 2 the editable inputs: port in row 1, value
        /// in row 2, access size in row 3.
        /// </summary>
        private void UpdateGridObjects()
        {
            gcInputValues.ColWidths[1] = 90;
            gcInputValues.ColStyles[1].Borders.Top = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[1].Borders.Left = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[1].Borders.Right = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[1].Borders.Bottom = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues[1, 1].CellType = "Static";
            gcInputValues[1, 1].BackColor = System.Drawing.SystemColors.Control;
            gcInputValues[1, 1].Text = "Port (Hex)";
            gcInputValues[2, 1].CellType = "Static";
            gcInputValues[2, 1].BackColor = System.Drawing.SystemColors.Control;
            gcInputValues[2, 1].Text = "Value (Hex)";
            gcInputValues[3, 1].CellType = "Static";
            gcInputValues[3, 1].BackColor = System.Drawing.SystemColors.Control;
            gcInputValues[3, 1].Text = "Access Size";
            gcInputValues.ColWidths[2] = 90;
            gcInputValues.ColStyles[2].Borders.Top = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[2].Borders.Left = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[2].Borders.Right = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);
            gcInputValues.ColStyles[2].Borders.Bottom = new GridBorder(GridBorderStyle.Custom, System.Drawing.Color.Black);

            HDTGridTextBoxObject gridObjectPort;

            gcInputValues.ColStyles[2].HorizontalAlignment = GridHorizontalAlignment.Left;
            // The port editor accepts up to four hex digits.
            gridObjectPort = new HDTGridTextBoxObject("HHHH");
            this.gcInputValues.AddHDTGridObject(1, 2, gridObjectPort);
            // The value mask starts at two hex digits to match the default access size of 8;
            // UpdateGridObjectMask changes it when the size changes.
            m_gridObjectValue = new HDTGridTextBoxObject("HH");
            this.gcInputValues.AddHDTGridObject(2, 2, m_gridObjectValue);

            // The size combo offers only 8, 16 and 32, and these are parsed as decimal integers
            // when a port is read or written.
            gcInputValues[3, 2].CellType = "ComboBox";
            StringCollection sc = new StringCollection();
            sc.Add("8");
            sc.Add("16");
            sc.Add("32");
            gcInputValues[3, 2].ChoiceList = sc;
            gcInputValues[3, 2].CellValue = "8";
        }
        #endregion

        #region IHDTSaveable Members

        public FormDataObject FormData
        {
            get
            {
                // The feature and form names come from the data object's constructor, and the
                // controller's current data is attached to it.
                IOAccessFormDataObject data = new IOAccessFormDataObject(this);

                data.ControllerData = m_ioAccessController.ControllerData;

                return data;
            }
            set
            {
                // Objects of any other type are ignored, so the form keeps its current history.
                if (value is IOAccessFormDataObject)
                {
                    // The history rows are cleared before RetrieveData re-adds them; without this,
                    // loaded entries would be appended to the ones already shown.
                    gcIOHistory.RowCount = 0;
                    m_ioAccessController.ControllerData = (value as IOAccessFormDataObject).ControllerData;
                    RetrieveData();
                }
            }
        }

        /// <summary>
        /// UpdateHistory inserts each row at the top, so the last list entry ends up in row 1. With
        /// 3 entries, row 1 shows index 2 and row 3 shows index 0, which is row r showing index
        /// Count - r.
        /// </summary>
        private void RetrieveData()
        {
            foreach (IOPortData data in m_ioAccessController.HistoryList)
            {
                UpdateHistory(data);
            }
        }
        public bool SaveEnabled()
        {
            return true;
        }
        public void SaveFormAs()
        {
            SaveFileDialog saveFDlg = new SaveFileDialog();

            saveFDlg.Filter = "IOAccess file (*.ioa)|*.ioa|Text File (*.txt)|*.txt";
            if (saveFDlg.ShowDialog() == DialogResult.OK)
            {
                string filename = saveFDlg.FileName;
                try
                {
                    // Open the file in Read Write mode. There are other flags that can be passed here.
                    System.IO.FileStream saveFile = new System.IO.FileStream(saveFDlg.FileName, FileMode.Create, FileAccess.ReadWrite);
                    // The writer wraps the same stream and is used only for the text format.
                    StreamWriter saveWriter = new StreamWriter(saveFile);

                    // Position to the end of the file
                    saveWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);

                    // FilterIndex is 1-based and follows the filter string: 1 serializes FormData
                    // in binary straight to the file stream, and 2 has the controller write text
                    // through the writer.
                    switch (saveFDlg.FilterIndex)
                    {
                        case 1:
                            // Create a new binary formatter
                            BinaryFormatter saveFormatter = new BinaryFormatter();
                            // Serialize the object to a file
                            saveFormatter.Serialize(saveFile, (object)FormData);
                            break;
                        case 2:
                            m_ioAccessController.SaveTextfile(saveWriter);
                            break;
                        default:
                            break;
                    }
                    // Flushing before the stream closes pushes any text buffered in the writer
                    // into the file; closing the FileStream alone would not.
                    saveWriter.Flush();
                    saveFile.Close();
                }
                catch (System.IO.IOException except)
                {
                    System.Windows.Forms.MessageBox.Show(except.Message, "Save Error");
                }
            }
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        /// <summary>
        /// There is no remembered file name, so every save prompts for one.
        /// </summary>
        public void SaveForm()
        {
            SaveFormAs();
        }
        public void LoadFormData()
        {
            OpenFileDialog loadFDlg = new OpenFileDialog();
            loadFDlg.Filter = "IOAccess file (*.ioa)|*.ioa";

            object returnObject = null;
            if (loadFDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Open the file and create a file stream
                    System.IO.FileStream loadFile = new System.IO.FileStream(loadFDlg.FileName, FileMode.Open, FileAccess.Read);
                    BinaryFormatter loadFormatter = new BinaryFormatter();
                    // During deserialization, BinaryFormatter asks the binder to resolve each type
                    // named in the file.
                    loadFormatter.Binder = new FormDataBinder();
                    try
                    {
                        // De-serialize the object from the file
                        returnObject = loadFormatter.Deserialize(loadFile);
                    }
                    catch (Exception)
                    {
                        // Any deserialization failure leaves returnObject null, so nothing is
                        // applied to the form and no message is shown.
                        returnObject = null;
                    }
                    ;
                    // Close the file
                    loadFile.Close();
                    // The buttons are enabled once the file has been opened and closed, whether or
                    // not deserialization succeeded.
                    portController.WriteAllEnabled = true;
                    portController.ButtonsEnabled = true;
                }
                catch (System.IO.IOException except)
                {
                    System.Windows.Forms.MessageBox.Show(except.Message, "Save Error");
                }
            }

            // Cast the de-serialized object as needed & put back to this form
            if (returnObject != null && returnObject is IOAccessFormDataObject)
            {
                // Loading through the FormData setter clears the history grid and rebuilds it from
                // the restored controller data.
                FormData = returnObject as IOAccessFormDataObject;
            }
        }

        private void miLoad_Click(object sender, EventArgs e)
        {
            LoadFormData();
        }

        private void miSaveAs_Click(object sender, EventArgs e)
        {
            SaveFormAs();
        }

        #endregion

        #region Grid Validation Routines
        /// <summary>
        /// The access size arrives as decimal text such as "16". If it cannot be converted, the
        /// mask falls back to eight hex digits, which covers a 32-bit value.
        /// </summary>
        private void UpdateGridObjectMask(string access)
        {
            try
            {
                m_gridObjectValue.Mask = HDTMaskEdit.GetHexMask(Convert.ToInt32(access));
            }
            catch (Exception)
            {
                m_gridObjectValue.Mask = "HHHHHHHH";
            }

            // The value editor is registered again at the value cell after its mask changes.
            gcInputValues.AddHDTGridObject(2, 2, m_gridObjectValue);
        }
        #endregion

        #region Grid event handlers

        private void gcInputValues_CurrentCellChanged(object sender, System.EventArgs e)
        {
            // This event fires on every cell move, so only a move onto the access-size cell (row
            // 3, column 2) updates the value mask.
            if ((gcInputValues.CurrentCell.RowIndex == 3) && (gcInputValues.CurrentCell.ColIndex == 2))
                UpdateGridObjectMask(FormUtilities.GetComboBoxText(gcInputValues));
        }

        private void portController_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            // An empty port makes the read a no-op.
            string temp = "";

            temp = gcInputValues[1, 2].Text;
            temp = temp.Trim();
            if (temp == String.Empty)
            {
                return;
            }
            // The port is parsed as hex and the size as decimal; for example, "3F8" and "16" give
            // port 1016 with size 16. The HHHH mask keeps the port text to hex digits.
            IOPortData data = m_ioAccessController.ReadPort(Convert.ToUInt64(temp, 16), Convert.ToInt32(gcInputValues[3, 2].Text));
            if (data != null)
            {
                // The value that was read is shown through the value cell's editor, which is
                // stored in the cell's Tag.
                HDTGridTextBoxObject gridObject = gcInputValues[2, 2].Tag as HDTGridTextBoxObject;
                gridObject.Data = data.PortValue;
                UpdateHistory(data);
                // Write-all is enabled after a successful read, because the value cell now holds
                // data.
                portController.WriteAllEnabled = true;
            }
        }

        private void portController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            // A write needs both a port and a value; if either is empty, nothing is sent.
            string temp = "";
            temp = gcInputValues[1, 2].Text;
            temp = temp.Trim();
            if (temp == String.Empty)
            {
                return;
            }

            string tempPortValue = gcInputValues[2, 2].Text;
            tempPortValue = tempPortValue.Trim();
            if (tempPortValue == String.Empty)
            {
                return;
            }

            // Port and value are both parsed as hex, so "FF" becomes 255, while the access size is
            // parsed as decimal.
            IOPortData data = m_ioAccessController.WritePort(Convert.ToUInt64(temp, 16), Convert.ToUInt64(tempPortValue, 16), Convert.ToInt32(gcInputValues[3, 2].Text));
            if (data != null)
            {
                UpdateHistory(data);
            }
        }

        private void UpdateHistory(IOPortData portDataObj)
        {
            // Inserting at row 1, just below the header, keeps the newest operation at the top.
            gcIOHistory.Rows.InsertRange(1, 1);
            gcIOHistory[1, 1].Text = portDataObj.LastPortOperation;
            // The address is shown as uppercase hex without a prefix; for example, 1016 becomes
            // "3F8".
            gcIOHistory[1, 2].Text = portDataObj.PortAddress.ToString("X");
            gcIOHistory[1, 3].Text = portDataObj.AccessSize.ToString();
            gcIOHistory[1, 4].Text = portDataObj.PortValue;
            // Columns are resized after every insert so that wider values stay fully visible.
            FormUtilities.ResizeAllColumns(gcIOHistory, GridResizeToFitOptions.DataOnly);
        }

        private void gcIOHistory_CellDoubleClick(object sender, GridCellClickEventArgs e)
        {
            // Double-clicks on the header row are ignored.
            if (e.RowIndex < 1)
            {
                return;
            }

            IOPortData data = (IOPortData)m_ioAccessController.HistoryList[m_ioAccessController.HistoryList.Count - e.RowIndex];

            // Set the Hex Port field data
            gcIOHistory.Selections.SelectRange(GridRangeInfo.Row(e.RowIndex), true);
            // The clicked row's port is copied into the port editor, which is reached through the
            // cell's Tag just as in the read handler.
            HDTGridTextBoxObject gridObject = gcInputValues[1, 2].Tag as HDTGridTextBoxObject;
            gridObject.Data = gcIOHistory[e.RowIndex, 2].Text;

            // The size is copied before the mask is updated below, so the combo and the value mask
            // show the same width.
            gcInputValues[3, 2].CellValue = gcIOHistory[e.RowIndex, 3].Text;

            // Spaces are stripped from the displayed value before it goes into the masked value
            // editor.
            m_gridObjectValue.Data = gcIOHistory[e.RowIndex, 4].Text.Replace(" ","");
            // The value mask is set from the copied access size, not from the combo's current
            // text.
            UpdateGridObjectMask(gcIOHistory[e.RowIndex, 3].Text);
        }

        private void gcInputValues_CurrentCellValidateString(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventArgs e)
        {
            // Refresh depends only on a port being present, while write-all needs both a port and
            // a value.
            if (gcInputValues[1, 2].Text != string.Empty)
            {
                portController.RefreshEnabled = true;
                if (gcInputValues[2, 2].Text != string.Empty)
                {
                    portController.WriteAllEnabled = true;
                }
                else
                {
                    portController.WriteAllEnabled = false;
                }
            }
            else
            {
                portController.RefreshEnabled = false;
                portController.WriteAllEnabled = false;
            }
        }

        /// <summary>
        /// Processes mnemonic keystrokes on the form.
        /// </summary>
        /// <param name="charCode"></param>
        /// <returns></returns>
        protected override bool ProcessDialogChar(char charCode)
        {
            // Mnemonic keys are tried first; if none matches, the base dialog-character handling
            // runs.
            if (this.ProcessMnemonic(charCode))
            {
                return (true);
            }
            return (base.ProcessDialogChar(charCode));
        }

        /// <summary>
        /// Exposes the embedded read/write button bar so that the host can reach it through
        /// IHDTFeatureController.
        /// </summary>
        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return portController;
            }
        }
        #endregion

    }
}
