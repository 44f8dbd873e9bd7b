/*
 * Moves a binary file between the host and the target. It can export target memory to a file,
 * import a file into target memory, into the instruction, data or L2 cache of the selected node
 * and core, or import a microcode file. The combo box index drives both the layout and the action.
 * comboBoxBFD_SelectedIndexChanged shows either the memory address input or a grid holding a
 * physical address and the bytes written, and buExecute_Click branches on the same index to do the
 * transfer. Execute is enabled once a file path is entered, and the node and core picked in the
 * feature controller decide which core the address input and the cache writes use.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
	/// <summary>
	/// Binary File Download: Downloads one binary file to the target from the host.
	/// </summary>
	public class FrmBinaryFileDownload : System.Windows.Forms.Form,	IHDTForm, IHDTFeatureController
	{
		/// <summary>
		/// The item order matters: indices 0 to 5 are compared by number in both the selection
		/// handler and the Execute handler, so inserting an item shifts every branch.
		/// </summary>
		private ComboBox comboBoxBFD;
		/// <summary>
		/// Used only for the cache imports: row 1 holds the hex start address, row 2 shows the
		/// bytes written, and row 3, added only for L2, shows the L2 cache size.
		/// </summary>
		private HDTLib.HDTGridControl hdtGridControl1;
		private Button buExecute;
		private Button buSelectFile;
		private TextBox tbFilePath;
		/// <summary>
		/// Supplies the address and byte count for export, memory import and microcode import, and
		/// builds the memory objects those branches read or write.
		/// </summary>
		private BFDMemoryInputControl memoryAddressInput1;
		private Label label1;
		private BinaryFileDownloadController controller;
		private HDTFeatureController hdtFeatureController1;
		private RadioButton rbBestFit;
		private RadioButton rbForceDownload;
		/// <summary>
		/// Holds the Force Download and Best Fit choices; it is shown for DCache and L2 imports,
		/// and rbBestFit.Checked is passed to their WriteBlock calls.
		/// </summary>
		private GroupBox gbDownload;
		/// <summary>
		/// Shown only for the L2 import, whose WriteBlock receives its Checked state.
		/// </summary>
		private CheckBox cbDirtyStateBits;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmBinaryFileDownload(string featurename, BinaryFileDownloadController controller)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The address input starts bound to node 0, core 0; it is rebound whenever the feature
			// controller reports a new node and core.
			memoryAddressInput1.Init(Platform.Current[0,0], false);
			// The handler is already attached, so moving the index from -1 to 0 raises
			// SelectedIndexChanged and applies the export layout before the form is shown.
			this.comboBoxBFD.SelectedIndex = 0;
			this.controller = controller;
			hdtFeatureController1.ButtonsVisible = false;
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			// Restores the node and core stored in this feature's properties under "Open with
			// Node" and "Open with Core".
			hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(featurename, "Open with Node"), PropertyPage.GetCore(featurename, "Open with Core"));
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmBinaryFileDownload));
            Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
            this.comboBoxBFD = new System.Windows.Forms.ComboBox();
            this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buExecute = new System.Windows.Forms.Button();
            this.buSelectFile = new System.Windows.Forms.Button();
            this.tbFilePath = new System.Windows.Forms.TextBox();
            this.memoryAddressInput1 = new LANLETRA.HDT.Features.BinaryFileDownload.BFDMemoryInputControl();
            this.label1 = new System.Windows.Forms.Label();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.rbBestFit = new System.Windows.Forms.RadioButton();
            this.rbForceDownload = new System.Windows.Forms.RadioButton();
            this.gbDownload = new System.Windows.Forms.GroupBox();
            this.cbDirtyStateBits = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
            this.gbDownload.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxBFD
            // 
            this.comboBoxBFD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBFD.Items.AddRange(new object[] {
            "Export target memory to binary file",
            "Import binary file to target memory",
            "Import binary file to ICache",
            "Import binary file to DCache",
            "Import binary file to L2Cache",
            "Import Microcode File"});
            this.comboBoxBFD.Location = new System.Drawing.Point(40, 16);
            this.comboBoxBFD.Name = "comboBoxBFD";
            this.comboBoxBFD.Size = new System.Drawing.Size(200, 21);
            this.comboBoxBFD.TabIndex = 0;
            this.comboBoxBFD.SelectedIndexChanged += new System.EventHandler(this.comboBoxBFD_SelectedIndexChanged);
            // 
            // hdtGridControl1
            // 
            this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.hdtGridControl1.ColCount = 2;
            this.hdtGridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("hdtGridControl1.ColWidths")));
            this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
            this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
            this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.hdtGridControl1.Font = new System.Drawing.Font("Courier New", 9F);
            this.hdtGridControl1.Location = new System.Drawing.Point(40, 48);
            this.hdtGridControl1.Name = "hdtGridControl1";
            this.hdtGridControl1.Properties.ColHeaders = false;
            this.hdtGridControl1.Properties.RowHeaders = false;
            this.hdtGridControl1.RowCount = 6;
            this.hdtGridControl1.Size = new System.Drawing.Size(352, 120);
            this.hdtGridControl1.TabIndex = 0;
            gridStyleInfo1.Font.Bold = false;
            gridStyleInfo1.Font.Facename = "Courier New";
            gridStyleInfo1.Font.Italic = false;
            gridStyleInfo1.Font.Size = 9F;
            gridStyleInfo1.Font.Strikeout = false;
            gridStyleInfo1.Font.Underline = false;
            gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
            this.hdtGridControl1.TableStyle = gridStyleInfo1;
            this.hdtGridControl1.Visible = false;
            // 
            // buExecute
            // 
            this.buExecute.Enabled = false;
            this.buExecute.Location = new System.Drawing.Point(40, 184);
            this.buExecute.Name = "buExecute";
            this.buExecute.TabIndex = 1;
            this.buExecute.Text = "Execute";
            this.buExecute.Click += new System.EventHandler(this.buExecute_Click);
            // 
            // buSelectFile
            // 
            this.buSelectFile.Location = new System.Drawing.Point(432, 152);
            this.buSelectFile.Name = "buSelectFile";
            this.buSelectFile.Size = new System.Drawing.Size(88, 23);
            this.buSelectFile.TabIndex = 2;
            this.buSelectFile.Text = "Browse...";
            this.buSelectFile.Click += new System.EventHandler(this.buSelectFile_Click);
            // 
            // tbFilePath
            // 
            this.tbFilePath.Location = new System.Drawing.Point(144, 152);
            this.tbFilePath.Name = "tbFilePath";
            this.tbFilePath.Size = new System.Drawing.Size(288, 20);
            this.tbFilePath.TabIndex = 3;
            this.tbFilePath.Text = "";
            this.tbFilePath.TextChanged += new System.EventHandler(this.tbFilePath_TextChanged);
            // 
            // memoryAddressInput1
            // 
            this.memoryAddressInput1.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.PHYSICAL;
            this.memoryAddressInput1.AutoPhysType = false;
            this.memoryAddressInput1.core = null;
            this.memoryAddressInput1.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_64BIT;
            this.memoryAddressInput1.Location = new System.Drawing.Point(40, 48);
            this.memoryAddressInput1.Name = "memoryAddressInput1";
            this.memoryAddressInput1.Size = new System.Drawing.Size(538, 59);
            this.memoryAddressInput1.TabIndex = 4;
            this.memoryAddressInput1.UseDisplaySize = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 152);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 23);
            this.label1.TabIndex = 10;
            this.label1.Text = "Full Path File Name:";
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 302);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            this.hdtFeatureController1.Size = new System.Drawing.Size(704, 24);
            this.hdtFeatureController1.TabIndex = 11;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // rbBestFit
            // 
            this.rbBestFit.Location = new System.Drawing.Point(8, 40);
            this.rbBestFit.Name = "rbBestFit";
            this.rbBestFit.TabIndex = 12;
            this.rbBestFit.Text = "Best Fit";
            // 
            // rbForceDownload
            // 
            this.rbForceDownload.Checked = true;
            this.rbForceDownload.Location = new System.Drawing.Point(8, 16);
            this.rbForceDownload.Name = "rbForceDownload";
            this.rbForceDownload.Size = new System.Drawing.Size(112, 24);
            this.rbForceDownload.TabIndex = 13;
            this.rbForceDownload.TabStop = true;
            this.rbForceDownload.Text = "Force Download";
            // 
            // gbDownload
            // 
            this.gbDownload.Controls.Add(this.rbBestFit);
            this.gbDownload.Controls.Add(this.rbForceDownload);
            this.gbDownload.Location = new System.Drawing.Point(392, 40);
            this.gbDownload.Name = "gbDownload";
            this.gbDownload.Size = new System.Drawing.Size(128, 72);
            this.gbDownload.TabIndex = 14;
            this.gbDownload.TabStop = false;
            this.gbDownload.Visible = false;
            // 
            // cbDirtyStateBits
            // 
            this.cbDirtyStateBits.Location = new System.Drawing.Point(392, 112);
            this.cbDirtyStateBits.Name = "cbDirtyStateBits";
            this.cbDirtyStateBits.Size = new System.Drawing.Size(128, 24);
            this.cbDirtyStateBits.TabIndex = 15;
            this.cbDirtyStateBits.Text = "Set Dirty State Bits";
            // 
            // FrmBinaryFileDownload
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(704, 326);
            this.Controls.Add(this.tbFilePath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buSelectFile);
            this.Controls.Add(this.buExecute);
            this.Controls.Add(this.cbDirtyStateBits);
            this.Controls.Add(this.gbDownload);
            this.Controls.Add(this.hdtGridControl1);
            this.Controls.Add(this.hdtFeatureController1);
            this.Controls.Add(this.memoryAddressInput1);
            this.Controls.Add(this.comboBoxBFD);
            this.Name = "FrmBinaryFileDownload";
            this.Text = "FrmBinaryFileDownload";
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
            this.gbDownload.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion



		#region IHDTForm Members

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
			
		}

		public void SaveForm()
		{
		}

		public void LoadFormData()
		{
		}

		/// <summary>
		/// The getter builds a new object on each call from a fixed title and the form's Name; the
		/// setter discards the value.
		/// </summary>
		public FormDataObject FormData
		{
			get
			{
				FormDataObject formData = new FormDataObject("Binary File Loader", Name);
				return formData;
			}

			set
			{
			}

		}
		#endregion

		#region IHDTFeatureController Members

		public HDTFeatureController HDTFeatureController
		{
			get
			{
				return hdtFeatureController1;
			}
		}
		#endregion

		/// <summary>
		/// Event Handler for the Select File button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buSelectFile_Click(object sender, System.EventArgs e)
		{
			// Export writes a new file, so it asks through a save dialog; every import reads an
			// existing file and uses an open dialog.
			if(this.comboBoxBFD.SelectedIndex == 0)
			{
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				saveFileDialog1.Filter = "Binary File (*.bin)|*.bin|All Files|*.*";


				if(saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					this.tbFilePath.Text = saveFileDialog1.FileName;
				}
			}
			else
			{
				OpenFileDialog openFileDialog1 = new OpenFileDialog();

				openFileDialog1.Filter = "Binary File (*.bin)|*.bin|All Files|*.*";

				if(openFileDialog1.ShowDialog() == DialogResult.OK)
				{
					this.tbFilePath.Text = openFileDialog1.FileName;
				}
			}
		}

		/// <summary>
		/// Event Handler for selecting a new status in the combobox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboBoxBFD_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ComboBox cbox = sender as ComboBox;
			// Both option controls are hidden first, so each branch below only needs to re-show
			// what its mode uses.
			gbDownload.Visible = false;
			cbDirtyStateBits.Visible = false;

			if(cbox.SelectedIndex == 0)
			{
				hdtGridControl1.Visible = false;
				memoryAddressInput1.Visible = true;
				memoryAddressInput1.SetStaticAddressTypePhysical(false);
				memoryAddressInput1.SetStaticNumBytes(false);
				return;
			}
			if (cbox.SelectedIndex == 1)
			{
				hdtGridControl1.Visible = false;
				memoryAddressInput1.Visible = true;
				memoryAddressInput1.SetStaticAddressTypePhysical(false);
				// The byte count is fixed for memory import because Execute fills it from the file
				// length rather than from user input.
				memoryAddressInput1.SetStaticNumBytes(true);
				return;
			}

			if(cbox.SelectedIndex == 2 || cbox.SelectedIndex == 3 || cbox.SelectedIndex == 4)
			{
				hdtGridControl1.Visible = true;
				memoryAddressInput1.Visible = false;

				// The grid is reset to two rows on every cache selection, so the L2 row added
				// below disappears when switching to ICache or DCache.
				hdtGridControl1.RowCount = 2;

				hdtGridControl1[1,1].CellType = "Header";
				hdtGridControl1[1,1].Text = "Physical Address";
				hdtGridControl1[1,1].BaseStyle = "Row Header";

				hdtGridControl1[2,1].CellType = "Header";
				hdtGridControl1[2,1].Text = "Bytes Written";
				hdtGridControl1[2,1].BaseStyle = "Row Header";

				hdtGridControl1[1,2].CellType = "MaskEdit";
				hdtGridControl1[1,2].MaskEdit.Mask = "XXXXXXXXXXXXXXXX";
				// Execute parses this text as base 16, so "0000000000001000" becomes address
				// 0x1000.
				hdtGridControl1[1,2].Text = "0000000000000000";
				hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCell;

				hdtGridControl1[2,2].CellType = "Static";
				hdtGridControl1[2,2].BackColor = SystemColors.Control;
				if(cbox.SelectedIndex == 3 || cbox.SelectedIndex == 4)
				{
					gbDownload.Visible = true;
				}
				if(cbox.SelectedIndex == 4)
				{
					hdtGridControl1.RowCount = 3;

					hdtGridControl1[3,1].CellType = "Header";
					hdtGridControl1[3,1].Text = "L2 Cache Size";
					hdtGridControl1[3,1].BaseStyle = "Row Header";

					hdtGridControl1[3,2].CellType = "Static";
					hdtGridControl1[3,2].BackColor = SystemColors.Control;
					// If the L2 size cannot be read for the selected core, the exception is
					// swallowed and the cell keeps its previous text.
					try
					{
						hdtGridControl1[3,2].Text = 
							Platform.Current[this.HDTFeatureController.GetSelectedNode(), this.HDTFeatureController.GetSelectedCore()].DieCoreOn.L2CacheSizeInKB.ToString();
					}
					catch
					{
					}
					cbDirtyStateBits.Visible = true;
				}
				return;
			}

			if(cbox.SelectedIndex == 5)
			{
				hdtGridControl1.Visible = false;
				memoryAddressInput1.Visible = true;
				memoryAddressInput1.SetStaticAddressTypePhysical(true);
				memoryAddressInput1.SetStaticNumBytes(true);
				return;
			}
		}

		/// <summary>
		/// Event Handler for the Execute button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buExecute_Click(object sender, System.EventArgs e)
		{
			if(comboBoxBFD.SelectedIndex == 0)
			{
				try
				{
					// FileMode.Create truncates an existing file before target memory is read. Any
					// exception in this branch, including a failed target read, is reported as an
					// invalid path.
					FileStream output = new System.IO.FileStream(tbFilePath.Text, FileMode.Create);
					SPBMemDisasmObj memObj = this.memoryAddressInput1.CreateMemObj(false);
					memObj.ReadTarget();
					// The count the memory object actually read is written back so the input shows
					// what was exported.
					memoryAddressInput1.NumOfBytes = memObj.NumOfBytes;
					for(uint i = 0; i < memObj.NumOfBytes; i++)
					{
						output.WriteByte(memObj.GetMemByte(i));
					}
					output.Flush();
					output.Close();
				}
				catch
				{
					MessageBox.Show(tbFilePath.Text + " is an invalid file path");
				}
			}
			else if(comboBoxBFD.SelectedIndex == 1)
			{
				try
				{
					FileStream fTest = new System.IO.FileStream(tbFilePath.Text, FileMode.Open, FileAccess.Read);
					// The file length is copied into the input before CreateMemObj so the memory
					// object spans the whole file; for example, a 4096-byte file gives NumOfBytes
					// 4096. The count returned by LoadToTargetMemory then replaces it.
					memoryAddressInput1.NumOfBytes = (uint)fTest.Length;
					fTest.Close();
					this.memoryAddressInput1.NumOfBytes = controller.LoadToTargetMemory(tbFilePath.Text, memoryAddressInput1.CreateMemObj(true));
				}
				catch(FileNotFoundException)
				{
					MessageBox.Show(tbFilePath.Text + " is an invalid file path");
				}
				catch(Exception exp)
				{
					MessageBox.Show("An Error Has Occurred: " + exp.ToString());
				}
			}
			else if(comboBoxBFD.SelectedIndex == 2)
			{
				try
				{
					byte[] tempBuffer;
					FileStream txtFile = new System.IO.FileStream(tbFilePath.Text, FileMode.Open, FileAccess.Read);
					tempBuffer = new byte[txtFile.Length];
					// The buffer is sized to the file and filled by one Read call; the length is
					// cast to int.
					txtFile.Read(tempBuffer, 0, (int)txtFile.Length);
					txtFile.Close();
					int BufferWritten = ICacheData.WriteBlock(tempBuffer, 
						Convert.ToUInt64(this.hdtGridControl1[1,2].Text, 16), 
						this.HDTFeatureController.GetSelectedNode(), 
						this.HDTFeatureController.GetSelectedCore());
					// The count is shown in hex, so 256 bytes written displays as "0x100".
					hdtGridControl1[2,2].Text = "0x" + BufferWritten.ToString("X");
				}
				catch(FileNotFoundException)
				{
					MessageBox.Show(tbFilePath.Text + " is an invalid file path");
				}
				catch(Exception exp)
				{
					MessageBox.Show("An Error Has Occurred: " + exp.ToString());
				}
			}
			else if(comboBoxBFD.SelectedIndex == 3)
			{
				try
				{
					byte[] tempBuffer;
					FileStream txtFile = new System.IO.FileStream(tbFilePath.Text, FileMode.Open, FileAccess.Read);
					tempBuffer = new byte[txtFile.Length];
					txtFile.Read(tempBuffer, 0, (int)txtFile.Length);
					txtFile.Close();
					int BufferWritten = DCacheData.WriteBlock(tempBuffer, 
						Convert.ToUInt64(this.hdtGridControl1[1,2].Text, 16), 
						this.HDTFeatureController.GetSelectedNode(), 
						this.HDTFeatureController.GetSelectedCore(),
						rbBestFit.Checked);
					// Same flow as the ICache branch, with the Best Fit choice passed to the
					// write.
					hdtGridControl1[2,2].Text = "0x" + BufferWritten.ToString("X");
				}
				catch(FileNotFoundException)
				{
					MessageBox.Show(tbFilePath.Text + " is an invalid file path");
				}
				catch(Exception exp)
				{
					MessageBox.Show("An Error Has Occurred: " + exp.ToString());
				}
			}
			else if(comboBoxBFD.SelectedIndex == 4)
			{
				// The revision check reads node 0 only, whatever node is selected; a RevKey of
				// 79999 or less blocks the L2 write with a message.
				if(Platform.Current[0].RevKey <= 79999)
				{
					MessageBox.Show("L2 Download is unavailable for K7 Processors");
				}
				else
				{
					try
					{
						byte[] tempBuffer;
						FileStream txtFile = new System.IO.FileStream(tbFilePath.Text, FileMode.Open, FileAccess.Read);
						tempBuffer = new byte[txtFile.Length];
						txtFile.Read(tempBuffer, 0, (int)txtFile.Length);
						txtFile.Close();
						int BufferWritten = L2CacheData.WriteBlock(tempBuffer, 
							Convert.ToUInt64(this.hdtGridControl1[1,2].Text, 16), 
							this.HDTFeatureController.GetSelectedNode(), 
							this.HDTFeatureController.GetSelectedCore(),
							rbBestFit.Checked,
							cbDirtyStateBits.Checked);
						// Same flow as the other cache branches, adding the Best Fit and
						// dirty-state-bit choices to the write.
						hdtGridControl1[2,2].Text = "0x" + BufferWritten.ToString("X");
					}
					catch(FileNotFoundException)
					{
						MessageBox.Show(tbFilePath.Text + " is an invalid file path");
					}
					catch(Exception exp)
					{
						MessageBox.Show("An Error Has Occurred: " + exp.ToString());
					}
				}
			}
			else if (comboBoxBFD.SelectedIndex == 5)
			{
				try
				{
					//Static address type and text
					this.memoryAddressInput1.SetStaticAddressTypePhysical(true);
					// The address type and byte count are locked again here, as the selection
					// handler does for this mode.
					this.memoryAddressInput1.SetStaticNumBytes(true);

					FileStream fTest = new System.IO.FileStream(tbFilePath.Text, FileMode.Open, FileAccess.Read);
					// The length must be set before CreateMemObj so the memory object is sized to
					// the whole microcode file.
					this.memoryAddressInput1.NumOfBytes = (uint)fTest.Length; //Gets Length of file and saves
					SPBMemDisasmObj memObj = this.memoryAddressInput1.CreateMemObj(false); //Create memory object of appopriate address type and length
					
					//Read File to Buffer
					byte[] tempBuffer = new byte[fTest.Length];
					fTest.Read(tempBuffer, 0, (int)fTest.Length);

					//Write tempBuffer to memObj
					memObj.SetMemBytes(0, tempBuffer, true);
					// The bytes are written to target memory before DoMicrocodePatch runs, and the
					// patch receives the same buffer plus the start address the memory object
					// resolved.
					memObj.WriteTarget();
					this.memoryAddressInput1.NumOfBytes = memObj.NumOfBytes; //Writes new numOfBytes
					fTest.Close();

					//Microcode Patch the file
					this.controller.DoMicrocodePatch(tempBuffer, memObj.StartAddress);

				}
				catch(FileNotFoundException)
				{
					MessageBox.Show(tbFilePath.Text + " is an invalid file path");
				}
				catch(Exception exp)
				{
					MessageBox.Show("An Error Has Occurred: " + exp.ToString());
				}
			}
		}

		/// <summary>
		/// Event Handler for the file path textbox.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tbFilePath_TextChanged(object sender, System.EventArgs e)
		{
			// Only emptiness is checked; whether the path exists is found out when Execute opens
			// the file.
			if(tbFilePath.Text.Length > 0)
			{
				buExecute.Enabled=true;
				return;
			}
			buExecute.Enabled=false;
		}

		/// <summary>
		/// Event Handler for the HDT Feature Controller.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// Rebinding the address input keeps memory objects created later on the node and core
			// now selected.
			memoryAddressInput1.Init(Platform.Current[e.currentNode,e.currentCore], false);
		}
	}
}
