/*
 * A Windows Forms window that takes a linear address from an address input control and has an
 * AddrTranslatorController translate it for the chosen node and core. A read clears the labels,
 * runs the translation, fills one grid with a row per translation level and a one-row grid with
 * named bit values, and then fits the column widths. Changing the node or core rebinds the address
 * input to the controller's matching core, and physical addresses are refused with a message.
 * Saving hands a text stream to the controller. Printing merges the address input grid and the
 * level grid into one grid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;

using LANLETRA.HDT.HDTLib;
using OpenMode = LANLETRA.HDT.Functions.OperatingMode.OpMode;

namespace LANLETRA.HDT.Features.AddressTranslator {

	/// <summary>
	/// The form keeps no translation results of its own: every read pulls levels, labels and bit
	/// values from m_controller, which the constructor receives and every handler shares.
	/// </summary>
	public class FrmAddrTranslator : Form, IHDTForm, IHDTSaveable, IHDTPrintable, IHDTFeatureController {
		/// <summary>
		/// Assigned in the constructor before InitForm runs, since InitForm already calls GetCore
		/// and reads m_translationBits through it.
		/// </summary>
		private AddrTranslatorController m_controller = null;

		/// <summary>
		/// Values are grid column indices. NAME is 0, the row-header column.
		/// </summary>
		private enum COL { NAME, BASE, OFFSET, ENTRY }

        /// <summary>
        /// These heading texts go into row 0 in InitForm and are read back from that row by
        /// GetPrintDocument as the printed column titles.
        /// </summary>
        private const string BASE_NAME = "Base";
        private const string OFFSET_NAME = "Offset";
        private const string ENTRY_NAME = "Table Entry";

		/// <summary>
		/// The key used to look up the "Open with Node" and "Open with Core" property page values
		/// at start-up.
		/// </summary>
		private string m_featureName = null;

		[Serializable]
		public class AddrTransData : FormDataObject {
			public AddrTransData(Form f)
				: base(FeatureNames.AddrTranslatorForm, f.Name) { }
			/// <summary>
			/// This constructor lets the runtime rebuild the object during deserialization;
			/// everything is handled by the base.
			/// </summary>
			public AddrTransData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) { }
		}

		/// <summary>
		/// Not created by the designer; GetPrintDocument builds it on each call and parents it to
		/// the form.
		/// </summary>
		private Syncfusion.Windows.Forms.Grid.GridControl GridPrint;
		private System.Windows.Forms.Label m_transNameLabel;
		private System.Windows.Forms.Panel memPanel;
		private System.Windows.Forms.Panel gridPanel;
		private System.Windows.Forms.Panel conPanel;
		private LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController;
		private LANLETRA.HDT.HDTLib.MemoryAddressInput memoryAddressInput;
		private System.Windows.Forms.MenuItem m_miSaveAs;
        private System.Windows.Forms.Label addrLabel;
        private HDTGridControl hdtGridControl;
        private HDTGridControl bitGridControl;
        private System.Windows.Forms.Label extraAddrLabel;
        private System.Windows.Forms.ContextMenu cmAddressTranslator;
		private System.ComponentModel.Container components = null;

		public FrmAddrTranslator(string featureName, AddrTranslatorController controller) {
			// Must run first, because InitForm sets properties on the controls this creates.
			InitializeComponent();
			m_controller = controller;
			m_featureName = featureName;
			InitForm();
		}

		private void InitForm() {
			// This overrides the designer, which leaves the buttons hidden and disabled.
			hdtFeatureController.ButtonsVisible = true;
			hdtFeatureController.ButtonsEnabled = true;
			// Write All and Write Changed are hidden because this form only reads.
			hdtFeatureController.WriteAllVisible = false;
			hdtFeatureController.WriteChgVisible = false;
			// Node and core must be set before GetCore below, so the address input starts bound to
			// the core chosen in the property page.
			hdtFeatureController.InitializeNodeCore(Platform.Current.CoresPerNode);
			hdtFeatureController.SetNodeCore(Functions.HDTProperties.PropertyPage.GetNode(m_featureName, "Open with Node"),
				Functions.HDTProperties.PropertyPage.GetCore(m_featureName, "Open with Core"));
			
            //Give the gridcontrol headings
            hdtGridControl[0, (int)COL.BASE].Text = BASE_NAME;
            hdtGridControl[0, (int)COL.OFFSET].Text = OFFSET_NAME;
            hdtGridControl[0, (int)COL.ENTRY].Text = ENTRY_NAME;

			Core selectedCore = m_controller.GetCore(hdtFeatureController.GetSelectedNode(), hdtFeatureController.GetSelectedCore());
			memoryAddressInput.Init(selectedCore, true);
			memoryAddressInput.UseAddressOnly = true;

            //Set names for each bit
            int i = 1;
            // Names go into columns 1 upward in the order the keys enumerate.
            // RefreshExtraAddressInfo writes the values into the same columns by position, so both
            // must come in the same order.
            foreach (object bitName in m_controller.m_translationBits.Keys)
            {
                bitGridControl[1, i].Description = bitName as string;
                i++;
            }

            // This replaces the designer's placeholder text with blanks until a translation is
            // read.
            ClearLabels();
		}

		/// <summary>
		/// Treat '&' for the textboxes.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode) {
			// Mnemonics of child controls get the first chance at the character, and the base
			// dialog handling runs only if none of them takes it.
			if (ProcessMnemonic(charCode)) return true;
			return base.ProcessDialogChar(charCode);
		}

		/// <summary>
		/// Adjust the column widths of the gridControls to fit
		/// </summary>
		private void ResizeGridControls() {
			//Resize the row and column headers
			FormUtilities.ResizeAllColumns(hdtGridControl, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
			// The loop starts at 0 so the header row is fitted too.
			for (int i = 0; i <= hdtGridControl.RowCount; i++) {
				hdtGridControl.RowHeights.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Row(i),
					Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
			}
            // The bit grid has a single row and no headers, so only its columns need fitting.
            FormUtilities.ResizeAllColumns(bitGridControl, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
		}

		private void hdtFeatureController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e) {
			// This keeps the address input reading from the node and core currently selected.
			memoryAddressInput.ChangeCore(m_controller.GetCore(hdtFeatureController.GetSelectedNode(), hdtFeatureController.GetSelectedCore()));
		}

		/// <summary>
		/// Set the gridControl's information based on selected core's registers
		/// </summary>
		private void hdtFeatureController_ReadClick(object sender, HDTFeatureControllerArgs e) {
			// The previous translation's texts are blanked before anything else, so they are gone
			// on every path below.
			ClearLabels();
			// Labels were already cleared and the grids are hidden, so results from an earlier
			// read do not stay on screen next to this message.
			if (memoryAddressInput.AddrType == ADDRESS_TYPE.PHYSICAL) {
                ShowGridControls(false);
                MessageBox.Show("Physical to Linear Translation currently not supported.", "Not supported",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            // The operating mode comes from the node and core carried by the event.
            OpenMode mode = m_controller.GetCore(e.currentNode, e.currentCore).OperatingMode;
			// PerformTranslation leaves its results in the controller, and
			// NumberOfTranslationLevels, TranslationName, GetTranslationRowInfo and the label
			// properties all read them, so this call must come before them.
			m_controller.PerformTranslation(mode, memoryAddressInput.SegValue,
				memoryAddressInput.SegOffsetValue, memoryAddressInput.AddrType);
            // Setting RowCount to the level count also drops any extra rows left over from an
            // earlier, deeper translation.
            hdtGridControl.RowCount = m_controller.NumberOfTranslationLevels;
			m_transNameLabel.Text = m_controller.TranslationName;
			// Grid rows start at 1 because row 0 holds the headings, while translation levels are
			// indexed from 0. The first entry of each row array lands in column 0, the row-header
			// column.
			for (int curRow = 1; curRow <= hdtGridControl.RowCount; curRow++) {
				// For example, level 0 fills grid row 1, and a four-entry array fills column 0
				// (the row header) and then the Base, Offset and Table Entry columns.
				string[] addrInfo = m_controller.GetTranslationRowInfo(curRow - 1);
				for (int curCol = 0; curCol < addrInfo.Length; curCol++) {
					hdtGridControl[curRow, curCol].Text = addrInfo[curCol];
				}
			}
			// The address labels and bit values come from the same translation as the rows just
			// written.
			RefreshExtraAddressInfo();
			ShowGridControls(true);
			// Widths are fitted only after the cells are filled, so they match the new text.
			ResizeGridControls();
            // The filled grids stay visible when an error is reported, so the levels that were
            // produced remain readable.
            if (m_controller.ErrorMessage != null)
            {
                addrLabel.Text = "Translation error ";
                if (m_controller.ErrorMessage != null)
                    addrLabel.Text += "in " + m_controller.ErrorMessage;
                // The dialog reuses the label's text, so the label and the message box show the
                // same wording.
                MessageBox.Show(addrLabel.Text, "Translation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

		private void RefreshExtraAddressInfo() {
			// Overwrites the blanks set by ClearLabels with the addresses produced by the latest
			// translation.
			addrLabel.Text = m_controller.TranslationAddresses;
            extraAddrLabel.Text = m_controller.ExtraTranslationInfo;

            string[] bitValues = m_controller.GetTranslationBits;
            for (int i = 0; i < bitValues.Length; i++)
            {
                // Value i goes into column i + 1. For example, value 0 lands in column 1, under
                // the name InitForm took from the first key of m_translationBits.
                bitGridControl[1, i + 1].Text = bitValues[i];
            }
		}

        /// <summary>
        /// Clear the labels
        /// </summary>
        private void ClearLabels(){
            addrLabel.Text = "";
            extraAddrLabel.Text = "";
            m_transNameLabel.Text = "";
        }

		/// <summary>
		/// Show or hide the grid controls
		/// </summary>
		private void ShowGridControls(bool shown) {
			hdtGridControl.Visible = shown;
            bitGridControl.Visible = shown;
		}

		private void m_miSaveAs_Click(object sender, EventArgs e) {
			// The context menu item and SaveForm both lead here, so every save goes through the
			// file dialog.
			SaveFormAs();
		}

		#region IHDTForm Members

		public FormDataObject FormData {
			// A fresh object is built on each get. The setter ignores its value, so nothing is
			// restored from saved form data.
			get { return new AddrTransData(this); }
			set { }
		}

		/// <summary>
		/// Saving is always offered, whether or not a translation has been read.
		/// </summary>
		public bool SaveEnabled() {
			return true;
		}

		public bool SaveAsEnabled() {
			return true;
		}

		/// <summary>
		/// Save always prompts for a file name, the same as Save As.
		/// </summary>
		public void SaveForm() {
			SaveFormAs();
		}

		public void SaveFormAs() {
			// A new dialog is made on each save, so the last folder and file name are not kept by
			// this form.
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Text File (*.txt)|*.txt";
			if (sfd.ShowDialog() == DialogResult.OK) {
				try {
					// FileMode.Create truncates an existing file, so the seek that follows leaves
					// the writer at position 0 and the file holds only this save.
					System.IO.FileStream fs = new System.IO.FileStream(sfd.FileName,
						System.IO.FileMode.Create, System.IO.FileAccess.Write);
					System.IO.StreamWriter fileStream = new System.IO.StreamWriter(fs);
					fileStream.BaseStream.Seek(0, System.IO.SeekOrigin.End);
					// FilterIndex is 1-based, and the filter holds only the text format.
					if (sfd.FilterIndex == 1) {
						// The controller writes the contents for the node and core selected now,
						// which may differ from those used for the last read.
						m_controller.SaveToTextFile(hdtFeatureController.GetSelectedNode(), hdtFeatureController.GetSelectedCore(), fileStream);
					}
					fileStream.Flush();
					// The writer is flushed first because closing the underlying FileStream alone
					// does not empty the StreamWriter's buffer.
					fs.Close();
				}
				catch (System.IO.IOException ioe) {
					// An IOException is reported in a message box, and the dialog is not reopened.
					MessageBox.Show(ioe.Message,"Save Error");
				}
			}
		}

		/// <summary>
		/// Saved form data is never loaded back, which matches the empty FormData setter.
		/// </summary>
		public void LoadFormData() { }

		public System.Drawing.Printing.PrintDocument GetPrintDocument() {
			AddrTransPrintDocument pd = null;

            GridPrint = new Syncfusion.Windows.Forms.Grid.GridControl();
            System.Collections.ArrayList colwidths = new System.Collections.ArrayList();
            System.Collections.ArrayList rowheights = new System.Collections.ArrayList();

            System.Collections.ArrayList rowhdrs = new System.Collections.ArrayList();

            System.Collections.ArrayList memAddrHdrs = new System.Collections.ArrayList();
            // These lists are matched by position. Entry 0 of rowheights, colwidths and rowhdrs
            // describes the address input grid, and entry 1 describes hdtGridControl. Adding or
            // reordering one list means doing the same to the others.
            for (int i = 1; i <= this.memoryAddressInput.GridCtrl.RowCount; ++i)
            {
                // One blank row label per address input row, so no row titles are printed for that
                // grid.
                memAddrHdrs.Add("");
            }
            System.Collections.ArrayList memAddrColWidths = new System.Collections.ArrayList();
            for (int i = 1; i <= this.memoryAddressInput.GridCtrl.ColCount; ++i)
            {
                // One blank entry per address input column, matching that grid's column count.
                memAddrColWidths.Add("");
            }

            rowheights.Add(memAddrHdrs);
            colwidths.Add(memAddrColWidths);

            rowhdrs.Add(memoryAddressInput.GridCtrl);

            System.Collections.ArrayList rowhdrs2 = new System.Collections.ArrayList();
            for (int i = 1; i <= hdtGridControl.RowCount; ++i)
            {
                // Each data row adds exactly one entry, its column 0 text or a blank, so rowhdrs2
                // holds RowCount entries either way.
                if (!hdtGridControl.Rows.Hidden[0])
                {
                    rowhdrs2.Add(hdtGridControl[i, 0].Text);
                }
                else
                {
                    rowhdrs2.Add("");
                }
            }
            System.Collections.ArrayList colhdrs2 = new System.Collections.ArrayList();
            // With the heading row shown, this yields the three headings Base, Offset and Table
            // Entry, because ColCount is 3.
            for (int i = 1; i <= hdtGridControl.ColCount; ++i)
            {
                if (!hdtGridControl.Cols.Hidden[0])
                {
                    colhdrs2.Add(hdtGridControl[0, i].Text);
                }
                else
                {
                    colhdrs2.Add("");
                }
            }
            rowheights.Add(rowhdrs2);
            colwidths.Add(colhdrs2);

            rowhdrs.Add(hdtGridControl);
            // The grid it returns replaces the empty GridControl made at the top of this method.
            GridPrint = FormUtilities.CombineGridsControls(rowheights, colwidths, rowhdrs);

            GridPrint.Location = new System.Drawing.Point(0, 0);
            GridPrint.Name = "GridPrint";
            // Zero size keeps the print grid from taking space on the form while it is parented
            // there.
            GridPrint.Size = new System.Drawing.Size(0, 0);
            // Parenting the grid to the form gives it a window for layout, and its zero size keeps
            // it from showing.
            this.Controls.Add(GridPrint);

            FormUtilities.ResizeAllColumns(GridPrint, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
            // Columns are fitted while headers are still on. The printout then shows no row or
            // column headers.
            GridPrint.Properties.ColHeaders = false;
            GridPrint.Properties.RowHeaders = false;
            // The printPreview argument is passed as true.
            pd = new AddrTransPrintDocument(GridPrint, true);
			return pd;
		}

		public HDTFeatureController HDTFeatureController {
            get { return hdtFeatureController; }
		}

		#endregion

		protected override void Dispose(bool disposing) {
			// components is never filled in this form, so in practice only base.Dispose runs.
			if (disposing && components != null) {
			components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The grids, both labels' real texts and the feature buttons start hidden or disabled
		/// here; InitForm and the first read change them. The grid data and column widths are
		/// loaded from the form's resources, and cmAddressTranslator with its single Save As item
		/// is shared by the address input and the level grid.
		/// </summary>
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new
                System.Resources.ResourceManager(typeof(FrmAddrTranslator));
            this.memPanel = new System.Windows.Forms.Panel();
            this.memoryAddressInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
            this.cmAddressTranslator = new System.Windows.Forms.ContextMenu();
            this.m_miSaveAs = new System.Windows.Forms.MenuItem();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.hdtGridControl = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.bitGridControl = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.m_transNameLabel = new System.Windows.Forms.Label();
            this.conPanel = new System.Windows.Forms.Panel();
            this.extraAddrLabel = new System.Windows.Forms.Label();
            this.addrLabel = new System.Windows.Forms.Label();
            this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.memPanel.SuspendLayout();
            this.gridPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bitGridControl)).BeginInit();
            this.conPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // memPanel
            // 
            this.memPanel.Controls.Add(this.memoryAddressInput);
            this.memPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.memPanel.Location = new System.Drawing.Point(0, 0);
            this.memPanel.Name = "memPanel";
            this.memPanel.Size = new System.Drawing.Size(552, 56);
            this.memPanel.TabIndex = 2;
            // 
            // memoryAddressInput
            // 
            this.memoryAddressInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
            this.memoryAddressInput.AutoPhysType = false;
            this.memoryAddressInput.BackColor = System.Drawing.SystemColors.ControlLight;
            this.memoryAddressInput.ContextMenu = this.cmAddressTranslator;
            this.memoryAddressInput.core = null;
            this.memoryAddressInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.memoryAddressInput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memoryAddressInput.Location = new System.Drawing.Point(0, 0);
            this.memoryAddressInput.Name = "memoryAddressInput";
            this.memoryAddressInput.Size = new System.Drawing.Size(552, 56);
            this.memoryAddressInput.TabIndex = 0;
            this.memoryAddressInput.UseDisplaySize = false;
            // 
            // cmAddressTranslator
            // 
            this.cmAddressTranslator.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_miSaveAs});
            // 
            // m_miSaveAs
            // 
            this.m_miSaveAs.Index = 0;
            this.m_miSaveAs.Text = "Save As";
            this.m_miSaveAs.Click += new System.EventHandler(this.m_miSaveAs_Click);
            // 
            // gridPanel
            // 
            this.gridPanel.Controls.Add(this.hdtGridControl);
            this.gridPanel.Controls.Add(this.bitGridControl);
            this.gridPanel.Controls.Add(this.m_transNameLabel);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.DockPadding.Bottom = 60;
            this.gridPanel.Location = new System.Drawing.Point(0, 56);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(552, 485);
            this.gridPanel.TabIndex = 5;
            // 
            // hdtGridControl
            // 
            this.hdtGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.hdtGridControl.ColCount = 3;
            this.hdtGridControl.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("hdtGridControl.ColWidths")));
            this.hdtGridControl.ContextMenu = this.cmAddressTranslator;
            this.hdtGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl.Data")));
            this.hdtGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
            this.hdtGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.hdtGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hdtGridControl.Location = new System.Drawing.Point(0, 56);
            this.hdtGridControl.Name = "hdtGridControl";
            this.hdtGridControl.RowCount = 0;
            this.hdtGridControl.Size = new System.Drawing.Size(552, 369);
            this.hdtGridControl.TabIndex = 2;
            this.hdtGridControl.Text = "hdtGridControl1";
            this.hdtGridControl.Visible = false;
            // 
            // bitGridControl
            // 
            this.bitGridControl.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.bitGridControl.ColCount = 4;
            this.bitGridControl.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("bitGridControl.Data")));
            this.bitGridControl.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
            this.bitGridControl.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.bitGridControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.bitGridControl.Location = new System.Drawing.Point(0, 24);
            this.bitGridControl.Name = "bitGridControl";
            this.bitGridControl.Properties.ColHeaders = false;
            this.bitGridControl.Properties.DisplayHorzLines = false;
            this.bitGridControl.Properties.DisplayVertLines = false;
            this.bitGridControl.Properties.RowHeaders = false;
            this.bitGridControl.RowCount = 1;
            this.bitGridControl.Size = new System.Drawing.Size(552, 32);
            this.bitGridControl.TabIndex = 1;
            this.bitGridControl.Text = "hdtGridControl1";
            this.bitGridControl.Visible = false;
            // 
            // m_transNameLabel
            // 
            this.m_transNameLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_transNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_transNameLabel.Location = new System.Drawing.Point(0, 0);
            this.m_transNameLabel.Name = "m_transNameLabel";
            this.m_transNameLabel.Size = new System.Drawing.Size(552, 24);
            this.m_transNameLabel.TabIndex = 0;
            this.m_transNameLabel.Text = "Translation Name";
            // 
            // conPanel
            // 
            this.conPanel.Controls.Add(this.extraAddrLabel);
            this.conPanel.Controls.Add(this.addrLabel);
            this.conPanel.Controls.Add(this.hdtFeatureController);
            this.conPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.conPanel.Location = new System.Drawing.Point(0, 461);
            this.conPanel.Name = "conPanel";
            this.conPanel.Size = new System.Drawing.Size(552, 80);
            this.conPanel.TabIndex = 6;
            // 
            // extraAddrLabel
            // 
            this.extraAddrLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.extraAddrLabel.Location = new System.Drawing.Point(0, 16);
            this.extraAddrLabel.Name = "extraAddrLabel";
            this.extraAddrLabel.Size = new System.Drawing.Size(552, 43);
            this.extraAddrLabel.TabIndex = 2;
            this.extraAddrLabel.Text = "label1";
            // 
            // addrLabel
            // 
            this.addrLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.addrLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addrLabel.Location = new System.Drawing.Point(0, 0);
            this.addrLabel.Name = "addrLabel";
            this.addrLabel.Size = new System.Drawing.Size(552, 16);
            this.addrLabel.TabIndex = 1;
            this.addrLabel.Text = "Addr";
            // 
            // hdtFeatureController
            // 
            this.hdtFeatureController.ButtonsEnabled = false;
            this.hdtFeatureController.ButtonsVisible = false;
            this.hdtFeatureController.CoresVisible = true;
            this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController.Location = new System.Drawing.Point(0, 59);
            this.hdtFeatureController.Name = "hdtFeatureController";
            this.hdtFeatureController.NodeCoreEnabled = true;
            this.hdtFeatureController.NodesVisible = true;
            this.hdtFeatureController.RefreshEnabled = false;
            this.hdtFeatureController.ShowAllNodeAllCoreOption = false;
            this.hdtFeatureController.Size = new System.Drawing.Size(552, 21);
            this.hdtFeatureController.TabIndex = 0;
            this.hdtFeatureController.WriteAllEnabled = false;
            this.hdtFeatureController.WriteAllVisible = false;
            this.hdtFeatureController.WriteChangeEnabled = false;
            this.hdtFeatureController.WriteChgVisible = false;
            this.hdtFeatureController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_ReadClick);
            this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_SelectedNodeCoreChanged);
            // 
            // FrmAddrTranslator
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(552, 541);
            this.Controls.Add(this.conPanel);
            this.Controls.Add(this.gridPanel);
            this.Controls.Add(this.memPanel);
            this.Name = "FrmAddrTranslator";
            this.Text = "FrmAddrTranslator";
            this.memPanel.ResumeLayout(false);
            this.gridPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bitGridControl)).EndInit();
            this.conPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        
        /// <summary>
        /// Adds nothing to the printing itself. It keeps a reference to the grid, and its page
        /// handler only defers to GridPrintDocument.
        /// </summary>
        public class AddrTransPrintDocument : Syncfusion.Windows.Forms.Grid.GridPrintDocument
        {
            Syncfusion.Windows.Forms.Grid.GridControlBase grid1;

            public AddrTransPrintDocument(Syncfusion.Windows.Forms.Grid.GridControlBase grid1, bool printPreview)
                :base(grid1, printPreview)
            {
                // The same grid is also handed to the base constructor, which does the actual
                // printing.
                this.grid1 = grid1;
            }

            /// <summary>
            /// Called whenever a page needs to be printed
            /// </summary>
            /// <param name="ev">The PrintPageEventArg</param>
            protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs ev)
            {
                // Each page is laid out and drawn entirely by the base grid print logic.
                base.OnPrintPage(ev);
            }
        }
	}
}
