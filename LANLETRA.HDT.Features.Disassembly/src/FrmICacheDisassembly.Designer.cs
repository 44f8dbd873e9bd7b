using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.Disassembly
{
    public class FrmICacheDisassembly : DisassemblyForm
    {
        #region Members
        private const int BufferDisplaySize = 75;
        #endregion
        #region Form Objects
        private System.ComponentModel.IContainer components;
        private ICacheDisasmController m_controller;
        private CacheAddressControl m_address;
        #endregion Form Objects
        #region Delegates
        protected HDTGridControl.HDTGridBufferDelegate m_gridBufferDelegate;
        #endregion
        #region Properties
        protected int Currentnode
        {
            get
            {
                return m_currentNode;
            }
        }
        protected int Currentcore
        {
            get
            {
                return m_currentCore;
            }
        }
        #endregion
        #region Public Interface
        // HDTForm Constructor
        public FrmICacheDisassembly(string featureName, ICacheDisasmController c)
            : base(featureName, c)
        {
            components = null;

            m_address = new CacheAddressControl();
            m_address.Location = new System.Drawing.Point(0, 0);
            m_address.Name = "m_address";
            m_address.Size = new System.Drawing.Size(576, 56);
            m_address.TabIndex = 8;
            this.Controls.Add(m_address);
            this.Controls.SetChildIndex(m_address, 0);

            buttonFillMem_Breakpoints.Location = new System.Drawing.Point(576, 0);
            chkBoxAutoTrack.Visible = false;
            chkBoxAutoTrack.Checked = false;

            contextMenu1.Popup += new System.EventHandler(OnContextMenuPopup);

            hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            hdtFeatureController1.SelectedNodeCoreChanged += new HDTFeatureController.HDTFeatureControllerDelegate(OnSelectedNodeCoreChanged);

            m_featureName = featureName;
            m_controller = c;
            m_gridBufferDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);
        }
        #endregion
        #region Protected Functions

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void InitContextMenu()
        {
            m_miDisplayOpcode = new System.Windows.Forms.MenuItem("Display Opcode Column", new System.EventHandler(menuItemDisplayOpcode_Click));
            m_miDisplayOpcode.Shortcut = System.Windows.Forms.Shortcut.AltF3;
            m_miDisplayOpcode.Checked = m_displayOpcode;
            contextMenu1.MenuItems.Add(m_miDisplayOpcode);
            contextMenu1.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
            m_miStepInto = new System.Windows.Forms.MenuItem("Step Into (Single Step)", new EventHandler(OnStepInto));
            m_miStepInto.Shortcut = System.Windows.Forms.Shortcut.F8;
            contextMenu1.MenuItems.Add(m_miStepInto);
            m_miJumpRip = new System.Windows.Forms.MenuItem("Jump rIP to Next Row", new EventHandler(OnJumpRIP));
            m_miJumpRip.Enabled = false;
            contextMenu1.MenuItems.Add(m_miJumpRip);
        }
        private void OnJumpRIP(object sender, EventArgs e)
        {
        }
        private void OnStepInto(object sender, EventArgs e)
        {
            JTagOperation.MiscFunction(Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].CoreMask, MISC_FUNCTION.SINGLE_STEP);
            RefreshCacheArray();
        }
        private void OnContextMenuPopup(object sender, EventArgs e)
        {
            if (GridMemData.RowCount > 1 && !m_controller.ReaderMode)
            {
                m_miStepInto.Enabled = true;
            }
            else
            {
                m_miStepInto.Enabled = false;
            }
        }
        protected override void SetupContextMenu() {}

        #endregion
 
        #region Public Function/Properties
        public override FormDataObject FormData
        {
            get
            {
                ICDFormData FD = new ICDFormData(this);
                FD.ControllerData = m_controller.ControllerData;
                FD.m_cacheAddrControlData = m_address.GetControlData();
                FD.m_displayOpcode = m_displayOpcode;
                return FD;
            }
            set
            {
                if (value is ICDFormData)
                {
                    ICDFormData FD = value as ICDFormData;
                    m_controller.ControllerData = FD.ControllerData;
                    m_displayOpcode = FD.m_displayOpcode;
                    m_miDisplayOpcode.Checked = m_displayOpcode;
                    m_address.SetControlData(FD.m_cacheAddrControlData);
                    RefreshCacheArray();
                }
            }
        }

        protected override void GridMemData_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
        {
            string sizeStr = FormUtilities.GetComboBoxText(sender);
            m_controller.SetCodeSize(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(), GridMemData.CurrentCell.RowIndex - 1, (CODE_SIZE)Convert.ToInt32(sizeStr));
            RefreshCacheArray();
        }

        protected override void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            if (FormUtilities.VerifyRefresh(hdtFeatureController1))
            {
                GridMemData.SetBufferSize(BufferDisplaySize, null);
                GridMemData.RowCount = 0;
                int numLines = m_controller.ReadTarget(e.currentNode, e.currentCore, m_address.PhysicalAddress, m_address.NumberOfLineIndex);
                RefreshCacheArray();
                m_address.AddPhysicalAddress(m_address.PhysicalAddress.ToString("X"));
                m_address.UpdateNumberOfLines((ulong)numLines);
            }
        }

        public override void SaveFormAs()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "ICache Disassembly (*.icd)|*.icd|Text File (*.txt)|*.txt";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                m_fileName = sfd.FileName;
                PerformSave(m_fileName, sfd.FilterIndex);
            }
        }

        public override void SaveForm()
        {
            SaveFormAs();
        }

        protected void PerformSave(string fileName, int filterIdx)
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                sw.BaseStream.Seek(0, SeekOrigin.End);

                if (filterIdx == 1)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fs, FormData);
                }
                else if (filterIdx == 2)
                {
                    base.SaveTextFile(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore(),
                        m_address.GetDisplayString(), sw);
                }

                sw.Flush();
                fs.Close();
            }
            catch (IOException ioe)
            {
                MessageBox.Show(ioe.Message, "Save Error");
            }
            catch (UnauthorizedAccessException uae)
            {
                MessageBox.Show(uae.Message, "Save Error");
            }
        }

        public override void GetGridBuf(GridDataBuffer gridData)
        {
            SetupGridBuf(gridData, m_controller);
        }

        public void SetupGridBuf(GridDataBuffer gridData, DisasmController controller)
        {
            int currentnode = Currentnode;
            int currentcore = Currentcore;
            ulong dr0 = UInt64.MaxValue;
            ulong dr1 = UInt64.MaxValue;
            ulong rip = m_controller.GetCSrIPAddress(Platform.Current[currentnode, currentcore], ADDRESS_TYPE.PHYSICAL, ref dr0, ref dr1);

            for (int row = (gridData.TopRow + 1); row <= gridData.BottomRow && row <= m_controller.Data(currentnode, currentcore).Count; row++)
            {
                InstructionNode instrNode = m_controller.Data(currentnode, currentcore)[row - 1] as InstructionNode;
                for (int col = 1; col <= gridData.Buffer.GetLength(1); col++)
                {
                    if (row == gridData.TopRow + 1)
                    {
                        SetColWidth(col);
                    }
                    GridStyleInfo gsi = new GridStyleInfo();
                    gsi.Borders.Bottom = new GridBorder(GridBorderStyle.Dotted);
                    gsi.Borders.Right = new GridBorder(GridBorderStyle.Dotted);

                    if (1 == col)
                    {
                        gsi.CellType = "Static";
                        gsi.ImageList = imageBPIcons;
                        if (m_controller.StartAddress(currentnode, currentcore) + instrNode.Offset == rip)
                        {
                            gsi.ImageIndex = 0;
                        }
                        else
                        {
                            gsi.ImageIndex = -1;
                        }
                    }
                    else if (2 == col)
                    {
                        HDTGridControl.SetCellProperties(gsi, null);
                        long address = (long)m_controller.StartAddress(currentnode, currentcore) + instrNode.Offset;
                        gsi.CellValue = HDTMaskEdit.MaskData(Convert.ToString(address, 16), MemAddrInput.AddrMask);
                        gsi.ReadOnly = true;
                        gsi.BackColor = Color.LightGray;
                    }
                    else if (3 == col)
                    {
                        System.Collections.ArrayList arrByteObj = new System.Collections.ArrayList();
                        for (int i = instrNode.OpCodeBytes.Length - 1; i >= 0; i--)
                        {
                            arrByteObj.Add(
                                new ICacheDisplayByte(
                                    instrNode.DisasmDataObj, (uint)((long)instrNode.Offset + i)
                                    ));
                        }
                        HDTGridMultiByteObject obj_ = new HDTGridMultiByteObject(arrByteObj, " ");
                        obj_.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridMemObj_OnDataChanged);
                        HDTGridControl.SetCellProperties(gsi, obj_);
                        if (m_maxOpcodeTextLen < (gsi.CellValue as string).Length)
                        {
                            m_maxOpcodeTextLen = (gsi.CellValue as string).Length;
                        }
                    }
                    else if (4 == col)
                    {
                        HDTGridControl.SetCellProperties(gsi, null);
                        gsi.CellValue = instrNode.MnemonicOp;
                        gsi.ReadOnly = true;
                        gsi.BackColor = SystemColors.InactiveBorder;
                        if (m_maxMnemonicTextLen < (gsi.CellValue as string).Length)
                        {
                            m_maxMnemonicTextLen = (gsi.CellValue as string).Length;
                        }
                    }
                    else if (5 == col)
                    {
                        HDTGridControl.SetCellProperties(gsi, null);
                        gsi.CellValue = instrNode.MnemonicCode;
                        gsi.ReadOnly = true;
                        gsi.BackColor = SystemColors.InactiveBorder;
                        if (m_maxCodeTextLen < (gsi.CellValue as string).Length)
                        {
                            m_maxCodeTextLen = (gsi.CellValue as string).Length;
                        }
                    }
                    else if (6 == col)
                    {
                        gsi.CellType = "ComboBox";
                        gsi.ChoiceList = controller.GetCodeSizeList();
                        gsi.ExclusiveChoiceList = true;
                        gsi.CellValue = ((Int32)instrNode.CodeSize).ToString();
                    }
                    gsi.HorizontalAlignment = GridHorizontalAlignment.Left;
                    gridData.Buffer[(row - 1) - gridData.TopRow, col - 1] = gsi;
                }
            }
        }

        protected override void Init(string featureName, IHDTController controller)
        {
            base.Init(featureName, controller);
            MemAddrInput.Visible = false;
            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
            hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(featureName, "Open with Node"), PropertyPage.GetCore(featureName, "Open with Core"));
        }
        protected override void SetColWidth(int col)
        {
            if (0 >= col)
            {
                return;
            }
            else if (1 == col)
            {
                GridMemData.ColWidths[col] = 22;
            }
            else if (2 == col)
            {
                int CharWidth = 20;
                GridMemData.ColWidths[col] = CharWidth * 9;
            }
            else if (3 == col)
            {
                GridMemData.ColWidths[col] = (m_displayOpcode) ? 200 : 0;
            }
            else if (4 == col)
            {
                GridMemData.ColWidths[col] = 70;
            }
            else if (5 == col)
            {
                GridMemData.ColWidths[col] = 180;
            }
            else if (6 == col)
            {
                GridMemData.ColWidths[col] = 40;
            }
        }

        public override void LoadFormData()
        {
            OpenFileDialog fld = new OpenFileDialog();
            fld.Filter = "ICache Disassembly (*.icd)|*.icd";
            object ld = null;
            if (fld.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    FileStream fs = new FileStream(fld.FileName, FileMode.Open, FileAccess.Read);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new FormDataBinder();
                    try
                    {
                        ld = bf.Deserialize(fs);
                    }
                    catch (Exception ex)
                    {
                        Logger.log.Error("Deserialization error", ex);
                        ld = null;
                    }
                    fs.Close();
                }
                catch (IOException ioe)
                {
                    MessageBox.Show(ioe.Message, "Load Form Data Error");
                }
                catch (UnauthorizedAccessException uae)
                {
                    MessageBox.Show(uae.Message, "Load Form Data Error");
                }
            }
            if (ld != null && ld is ICDFormData)
            {
                FormData = ld as ICDFormData;
            }
        }

        private void RefreshCacheArray()
        {
            if (m_controller.ReaderMode)
            {
                GridMemData.SetViewState(HDTGridState.READONLY);
                hdtFeatureController1.ButtonsEnabled = false;
            }
            GridMemData.SetBufferSize(BufferDisplaySize, m_gridBufferDelegate);
            GridMemData.RowCount = m_controller.Data(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()).Count;
            hdtFeatureController1.WriteChangeEnabled = m_controller.IsDirty(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
            GridMemData.Refresh();
            GridMemData.Visible = false;
            GridMemData.Visible = true;
        }

        protected override void RefreshGrid(int numRows, int numCols)
        {
            // Not Needed
        }

        private void OnSelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
        {
            m_currentNode = e.currentNode;
            m_currentCore = e.currentCore;
            m_address.ChangeCore(LANLETRA.HDT.Functions.PCB.Platform.Current[e.currentNode, e.currentCore]);
            RefreshCacheArray();

        }

        protected override void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            if (!m_controller.WriteTarget(e.currentNode, e.currentCore))
            {
                MessageBox.Show("Failed To Write To Target");
                return;
            }
            GridMemData.Refresh();
            hdtFeatureController1.WriteChangeEnabled = false;
        }
        #endregion
        #region Classes
        /// <summary>
        /// Form Data Class used to sync a loaded FormData with a ICacheDisassemblyForm.
        /// </summary>
        [Serializable]
        public class ICDFormData : FormDataObject
        {
            public CacheAddrControlData m_cacheAddrControlData;
            public bool m_displayOpcode;

            public ICDFormData(System.Windows.Forms.Form f)
                : base((f as FrmICacheDisassembly).m_featureName, f.Name) { }

            public ICDFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                m_cacheAddrControlData = null;
                m_displayOpcode = true;
                try
                {
                    m_cacheAddrControlData =
                        info.GetValue("m_icacheAddrInputData", typeof(CacheAddrControlData)) as
                        CacheAddrControlData;
                    m_displayOpcode = (bool)(info.GetValue("m_displayOpcode", typeof(bool)));
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.Message.ToString());
                }
            }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                if (m_cacheAddrControlData != null)
                {
                    info.AddValue("m_icacheAddrInputData", m_cacheAddrControlData);
                }
                info.AddValue("m_displayOpcode", m_displayOpcode);
            }
        }
        #endregion
	}
}
