/*
 * Lets the user scan a chosen set of PCI buses and lists each device found in a grid, one row per
 * bus/device/function. The Refresh button parses the bus text into a sorted, de-duplicated list of
 * numbers from 0 to 255 and hands it to the controller. The controller reports each device through
 * a callback that adds a grid row, and it can call back to pump window messages while it works.
 * The grid's Registers and Space buttons open related features for that row. The controller's data
 * can be saved as a binary or text file and loaded again through the context menu.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	public class FrmPCIDeviceSearch : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable
	{
		private System.Windows.Forms.Label lblBusesToScan;
		private System.Windows.Forms.Button cmdRefresh;
		private System.Windows.Forms.TextBox txtBusesToScan;
		private System.Windows.Forms.ContextMenu ctxtPCIDeviceSearch;
		private System.Windows.Forms.MenuItem menuItem_SaveAs;
		private System.Windows.Forms.MenuItem menuItem_Load;
		private System.Windows.Forms.CheckBox chkAppend;
		private System.Windows.Forms.Panel panelGridPCISearch;
		private System.Windows.Forms.GroupBox grpBoxPCISearch;
		private HDTGridControl gcPCISearch;
		private string m_featureName;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Bus numbers gathered by the current Refresh, stored as boxed ints with no duplicates; it
		/// is rebuilt on every click.
		/// </summary>
		private ArrayList m_busList;
		private PCIDeviceSearchController m_controller;
		/// <summary>
		/// Set by KeyDown when the key just pressed should not reach the bus text box; KeyPress
		/// reads it to drop the character.
		/// </summary>
		private bool m_boolNonBusValues = false;

		public FrmPCIDeviceSearch(string featureName, PCIDeviceSearchController controller)
		{
			InitializeComponent();
			m_featureName = featureName;
			m_controller = controller;
			// The controller calls PCIDeviceUIEvent once per device found and RefreshGui while
			// scanning, so both hooks must be in place before any scan starts.
			m_controller.CaptureDeviceFoundEvents(new PCIDeviceUIEventHandler (PCIDeviceUIEvent));
			m_controller.OnPCIRefreshGui = new PCIRefreshGui (RefreshGui);
			// Column 0 is hidden, and row 0 holds the captions that FillHeaders writes, so device
			// data starts at row 1.
			gcPCISearch.Cols.Hidden[0] = true;
			FillHeaders();
			FormUtilities.ResizeAllColumns  (gcPCISearch, GridResizeToFitOptions.NoShrinkSize);
			// Save as stays disabled until a Refresh has reached the scan call.
			this.menuItem_SaveAs.Enabled = false;
			m_busList = new ArrayList();
		}

		/// <summary>
		/// Pumps pending window messages so the grid can repaint while the controller is still
		/// scanning.
		/// </summary>
		private void RefreshGui()
		{
			Application.DoEvents();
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
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPCIDeviceSearch));
			this.cmdRefresh = new System.Windows.Forms.Button();
			this.txtBusesToScan = new System.Windows.Forms.TextBox();
			this.lblBusesToScan = new System.Windows.Forms.Label();
			this.ctxtPCIDeviceSearch = new System.Windows.Forms.ContextMenu();
			this.menuItem_Load = new System.Windows.Forms.MenuItem();
			this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
			this.grpBoxPCISearch = new System.Windows.Forms.GroupBox();
			this.chkAppend = new System.Windows.Forms.CheckBox();
			this.panelGridPCISearch = new System.Windows.Forms.Panel();
			this.gcPCISearch = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.grpBoxPCISearch.SuspendLayout();
			this.panelGridPCISearch.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcPCISearch)).BeginInit();
			this.SuspendLayout();
			// 
			// cmdRefresh
			// 
			this.cmdRefresh.Location = new System.Drawing.Point(184, 16);
			this.cmdRefresh.Name = "cmdRefresh";
			this.cmdRefresh.Size = new System.Drawing.Size(72, 24);
			this.cmdRefresh.TabIndex = 4;
			this.cmdRefresh.Text = "Refresh";
			this.cmdRefresh.Click += new System.EventHandler(this.cmdRefresh_Click);
			// 
			// txtBusesToScan
			// 
			this.txtBusesToScan.Location = new System.Drawing.Point(104, 18);
			this.txtBusesToScan.Name = "txtBusesToScan";
			this.txtBusesToScan.Size = new System.Drawing.Size(64, 20);
			this.txtBusesToScan.TabIndex = 6;
			this.txtBusesToScan.Text = "0-255";
			this.txtBusesToScan.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBusesToScan_KeyDown);
			this.txtBusesToScan.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtBusesToScan_MouseDown);
			this.txtBusesToScan.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBusesToScan_KeyPress);
			// 
			// lblBusesToScan
			// 
			this.lblBusesToScan.Location = new System.Drawing.Point(16, 20);
			this.lblBusesToScan.Name = "lblBusesToScan";
			this.lblBusesToScan.Size = new System.Drawing.Size(80, 16);
			this.lblBusesToScan.TabIndex = 7;
			this.lblBusesToScan.Text = "Buses to Scan";
			// 
			// ctxtPCIDeviceSearch
			// 
			this.ctxtPCIDeviceSearch.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
			// grpBoxPCISearch
			// 
			this.grpBoxPCISearch.Controls.Add(this.chkAppend);
			this.grpBoxPCISearch.Controls.Add(this.txtBusesToScan);
			this.grpBoxPCISearch.Controls.Add(this.lblBusesToScan);
			this.grpBoxPCISearch.Controls.Add(this.cmdRefresh);
			this.grpBoxPCISearch.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.grpBoxPCISearch.Location = new System.Drawing.Point(0, 285);
			this.grpBoxPCISearch.Name = "grpBoxPCISearch";
			this.grpBoxPCISearch.Size = new System.Drawing.Size(704, 48);
			this.grpBoxPCISearch.TabIndex = 15;
			this.grpBoxPCISearch.TabStop = false;
			// 
			// chkAppend
			// 
			this.chkAppend.Location = new System.Drawing.Point(280, 20);
			this.chkAppend.Name = "chkAppend";
			this.chkAppend.Size = new System.Drawing.Size(104, 16);
			this.chkAppend.TabIndex = 8;
			this.chkAppend.Text = "Append To List";
			// 
			// panelGridPCISearch
			// 
			this.panelGridPCISearch.Controls.Add(this.gcPCISearch);
			this.panelGridPCISearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGridPCISearch.Location = new System.Drawing.Point(0, 0);
			this.panelGridPCISearch.Name = "panelGridPCISearch";
			this.panelGridPCISearch.Size = new System.Drawing.Size(704, 285);
			this.panelGridPCISearch.TabIndex = 16;
			// 
			// gcPCISearch
			// 
			this.gcPCISearch.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
			this.gcPCISearch.ContextMenu = this.ctxtPCIDeviceSearch;
			this.gcPCISearch.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcPCISearch.Data")));
			this.gcPCISearch.DefaultColWidth = 90;
			this.gcPCISearch.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Flat;
			this.gcPCISearch.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcPCISearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcPCISearch.Location = new System.Drawing.Point(0, 0);
			this.gcPCISearch.Name = "gcPCISearch";
			this.gcPCISearch.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gcPCISearch.RowCount = 0;
			this.gcPCISearch.Size = new System.Drawing.Size(704, 285);
			this.gcPCISearch.TabIndex = 6;
			this.gcPCISearch.Text = "hdtGridControl1";
			this.gcPCISearch.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcPCISearch_CellButtonClicked);
			// 
			// FrmPCIDeviceSearch
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(704, 333);
			this.ContextMenu = this.ctxtPCIDeviceSearch;
			this.Controls.Add(this.panelGridPCISearch);
			this.Controls.Add(this.grpBoxPCISearch);
			this.ImeMode = System.Windows.Forms.ImeMode.On;
			this.Name = "FrmPCIDeviceSearch";
			this.Text = "PCI Device Search";
			this.grpBoxPCISearch.ResumeLayout(false);
			this.panelGridPCISearch.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcPCISearch)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Writes the column captions into header row 0, with one column per PCIDeviceSearchHeader
		/// value.
		/// </summary>
		private void FillHeaders()
		{
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.VendorName].Text = "Vendor Name";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.VID].Text = "VID";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.DID].Text = "DID";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Rev].Text = "Rev";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Bus].Text = "Bus";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Dev].Text = "Dev";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Fun].Text = "Fun";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Description].Text = "Description";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Space].Text = "Space";
			this.gcPCISearch[0, (int)PCIDeviceSearchHeader.Registers].Text = "Register";
		}

		/// <summary>
		/// Adds every bus from start to end inclusive to m_busList, skipping ones already there,
		/// and returns 0 on success or 1 on any invalid range. For example, "3-5" adds 3, 4 and 5,
		/// while "5-3", "1-2-3", "-4" and "300-301" each return 1. All checks run before anything
		/// is added, and a parse failure is logged and also returns 1.
		/// </summary>
		private int GetBusNumbersFromRange(string [] hyphenSeparatedBusValues)
		{
			try
			{
				if (hyphenSeparatedBusValues.Length > 2)
					return 1;
				if (hyphenSeparatedBusValues[0].ToString()=="" || hyphenSeparatedBusValues[1].ToString()=="")
					return 1;
				if (int.Parse(hyphenSeparatedBusValues[0].ToString()) < 0 || int.Parse(hyphenSeparatedBusValues[0].ToString()) > 255)
					return 1;
				if (int.Parse(hyphenSeparatedBusValues[1].ToString()) < 0 || int.Parse(hyphenSeparatedBusValues[1].ToString()) > 255)
					return 1;

				int busStart = int.Parse(hyphenSeparatedBusValues[0].ToString());
				int busEnd = int.Parse(hyphenSeparatedBusValues[1].ToString());

				if (busStart > busEnd)
					return 1;

				for(int busCounter=busStart;busCounter<=busEnd;busCounter++)
				{
					if (!m_busList.Contains(busCounter))
						m_busList.Add(busCounter);
				}
				return 0;
			}
			catch (Exception err)
			{
				Logger.log.Error(err.Message.ToString());
				return 1;
			}
		}

		/// <summary>
		/// The flag is cleared on every key, so each key is judged alone. Any Shift or Control
		/// chord is blocked, and so is every key whose code is outside the listed set.
		/// </summary>
		private void txtBusesToScan_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			m_boolNonBusValues = false;

			if (e.Shift==true || e.Control==true)
			{
				m_boolNonBusValues = true;
				return;
			}
			if ((e.KeyValue >= 48 && e.KeyValue <= 57) || (e.KeyValue >= 96 && e.KeyValue <= 105) || e.KeyValue == 8 || e.KeyValue == 144 || e.KeyValue == 109 || e.KeyValue == 188 || e.KeyValue == 189)
			{
			}
			else
			{
				m_boolNonBusValues = true;
			}
		}

		/// <summary>
		/// KeyPress follows KeyDown for the same key, so setting Handled here keeps the character
		/// out of the text box.
		/// </summary>
		private void txtBusesToScan_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (m_boolNonBusValues)
				e.Handled = true;
		}

		/// <summary>
		/// For the mouse button value tested here, places an empty string on the clipboard.
		/// </summary>
		private void txtBusesToScan_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (Convert.ToInt32(e.Button)==2097152)
				Clipboard.SetDataObject("");
		}

		private string Filter
		{
			get { return ".PCIDS"; }
		}
		/// <summary>
		/// The setter accepts only PCIDevicesFormData and ignores anything else. It restores the
		/// controller's data, resets the bus text to the full range and resizes the columns. The
		/// getter wraps the controller's current data in a new snapshot of this form.
		/// </summary>
		public FormDataObject FormData
		{
			set
			{
				if (value is PCIDevicesFormData)
				{
					m_controller.ControllerData = (value as PCIDevicesFormData).ControllerData;
					this.txtBusesToScan.Text = "0-255";
					FormUtilities.ResizeAllColumns  (gcPCISearch, GridResizeToFitOptions.NoShrinkSize);
				}
			}
			get
			{
				PCIDevicesFormData data = new PCIDevicesFormData(this);
				data.ControllerData = m_controller.ControllerData;
				return data;
			}
		}

		public void LoadFormData()
		{
			// If LoadDataFile returns null or an object of another type, the grid is left
			// untouched.
			FormUtilities utils = new FormUtilities("PCIDevices.pcids");
			object o = utils.LoadDataFile("PCI Device Search file (*.pcids)|*.pcids");
			if ((o != null) && (o is PCIDevicesFormData))
			{
				// Rows are cleared before the loaded data is applied. The setter itself adds no
				// rows.
				this.gcPCISearch.RowCount = 0;
				FormData = o as PCIDevicesFormData;
			}
		}
		#region save
		public bool SaveEnabled()
		{
			return true;
		}
		public bool SaveAsEnabled()
		{
			return true;
		}
		/// <summary>
		/// Saving always goes through the file dialog, so it behaves exactly like Save as.
		/// </summary>
		public void SaveForm()
		{
			this.SaveFormAs();
		}

		public void SaveFormAs()
		{
			SaveFileDialog m_dlgSaveFile = new SaveFileDialog();

			m_dlgSaveFile.Filter = "PCI Device Search file (*.pcids)|*.pcids|Text File (*.txt)|*.txt";

			if (m_dlgSaveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{ 
					// FileMode.Create truncates any existing file, so both formats write to an
					// empty file.
					FileStream s = new FileStream(m_dlgSaveFile.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter writer = new StreamWriter(s);
					writer.BaseStream.Seek(0, SeekOrigin.End);
					// FilterIndex is 1-based and follows the order of the filter string: 1 is the
					// binary form, 2 is text.
					if (m_dlgSaveFile.FilterIndex == 1) // binary file
					{
						BinaryFormatter b = new BinaryFormatter();
						// Serializes straight to the FileStream rather than through the writer, so
						// the later Flush has nothing buffered from this branch.
						b.Serialize(s, this.FormData);
					}
					else if(m_dlgSaveFile.FilterIndex == 2) // text file
					{
						this.m_controller.SaveAllToTextFile(writer);
					}	
					// The writer is flushed before the stream closes, so text buffered by
					// SaveAllToTextFile reaches the file.
					writer.Flush();
					s.Close();
				}
				catch(Exception err)
				{
					Logger.log.Error(err.Message.ToString());
					MessageBox.Show("Unable to save file: " + err.Message);
				}
			}
		}
		/// <summary>
		/// Scans data rows 1 to RowCount for a row whose VID, DID, Bus, Dev and Fun text equal the
		/// device's values formatted with ToString. This is the same formatting PCIDeviceUIEvent
		/// uses, so the comparison matches rows that this form added.
		/// </summary>
		private bool DeviceInList(PCIDevice device)
		{
			bool foundIt = false;
			for (int rowCounter=1;rowCounter<=this.gcPCISearch.RowCount;rowCounter++)
			{
				if (this.gcPCISearch [rowCounter, (int)PCIDeviceSearchHeader.VID].Text == device.VendorID.ToString() &&
					this.gcPCISearch [rowCounter, (int)PCIDeviceSearchHeader.DID].Text == device.DeviceID.ToString())
				{
					if (this.gcPCISearch [rowCounter, (int)PCIDeviceSearchHeader.Bus].Text == device.BusNumber.ToString())
					{
						if (this.gcPCISearch [rowCounter, (int)PCIDeviceSearchHeader.Dev].Text == device.DeviceNumber.ToString())
						{
							if (this.gcPCISearch [rowCounter, (int)PCIDeviceSearchHeader.Fun].Text == device.FunctionNumber.ToString())
							{
								foundIt = true;
								break;
							}
						}
					}
				}
			}
			return foundIt;
		}
		#endregion
		private void PCIDeviceUIEvent(PCIDevice device)
		{
			// When Append is off, the grid was already emptied by Refresh, so every device is
			// added. When Append is on, a device matching an existing row is skipped.
			if (this.chkAppend.Checked==false || DeviceInList(device)==false)
			{
				// The new row's index is the increased RowCount; for example, with 4 rows the
				// device fills row 5.
				gcPCISearch.RowCount++;

				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.VendorName].Text = device.VendorName;
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.VID].Text = device.VendorID.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.DID].Text = device.DeviceID.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Rev].Text = device.RevisionID.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Bus].Text = device.BusNumber.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Dev].Text = device.DeviceNumber.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Fun].Text = device.FunctionNumber.ToString();
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Description].Text = device.DeviceName;
				// The Space cell's Description holds "BCS" or "ECS". The cell-button handler later
				// reads this value to pass the flag on.
				if (!device.DeviceECS)
					this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Space].Description = "BCS";
				else
					this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Space].Description = "ECS";
				// Keeps the PCIDevice object itself in the Registers cell's Tag.
				this.gcPCISearch [gcPCISearch.RowCount, (int)PCIDeviceSearchHeader.Registers].Tag = device;
				this.gcPCISearch.ColWidths.ResizeToFit (GridRangeInfo.Row(this.gcPCISearch.RowCount),GridResizeToFitOptions.IncludeHeaders | GridResizeToFitOptions.NoShrinkSize);

			}
		}

		private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
		{
			this.SaveFormAs();
		}

		private void menuItem_Load_Click(object sender, System.EventArgs e)
		{
			this.LoadFormData();
		}

		private void cmdRefresh_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The list is rebuilt on each click, so buses from an earlier scan are never
				// carried over.
				m_busList = new ArrayList();
				if (this.chkAppend.Checked == false)
				{
					// Rows are cleared before the input is checked, so bad input still leaves an
					// empty grid when Append is off.
					this.gcPCISearch.RowCount = 0;
				}
				if (this.txtBusesToScan.Text == "")
				{
					MessageBox.Show("Buses to Scan cannot be empty");
					return;
				}
				string busesToScan = this.txtBusesToScan.Text;
				// Example: "0-3,7" splits into "0-3" and "7", giving the bus list 0, 1, 2, 3, 7.
				// An empty piece, as in "1,,2" or a trailing comma, stops with "Invalid Bus".
				string [] commaDelmitedValues = busesToScan.Split(new char[]{','});
				for (int i=0;i<commaDelmitedValues.Length;i++)
				{
					if (commaDelmitedValues[i].ToString()=="")
					{
						MessageBox.Show("Invalid Bus");
						return;
					}
					string [] hyphenSeparatedBusValues = commaDelmitedValues[i].Split(new char[]{'-'});
					if (hyphenSeparatedBusValues.Length > 1)
					{
						if (GetBusNumbersFromRange(hyphenSeparatedBusValues)==1)
						{
							MessageBox.Show("Invalid Bus Range");
							return;
						}
						continue;
					}
					
					// A non-numeric entry makes int.Parse throw; the catch below only logs it and
					// shows no message.
					if (int.Parse(commaDelmitedValues[i].ToString()) < 0 || int.Parse(commaDelmitedValues[i].ToString()) > 255)
					{
						MessageBox.Show("Bus Number can within 0 to 255");
						return;
					}
					if (!m_busList.Contains(int.Parse(commaDelmitedValues[i])))
						m_busList.Add(int.Parse(commaDelmitedValues[i]));
				}
				
				m_busList.Sort();
				// The ToArray call with typeof(int) works because every element was added as an
				// int.
				int [] busNumbersToScan = (int[])m_busList.ToArray(typeof(int));
				this.m_controller.GetPCIDeviceInfo(busNumbersToScan, PropertyPage.GetNode(m_featureName, "Open with Node"));

				this.menuItem_SaveAs.Enabled = true;
			}
			catch (Exception err)
			{
				Logger.log.Error(err.Message.ToString());
			}
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return null;
		}

		/// <summary>
		/// The row's Bus, Dev and Fun text is converted back to integers. The Space button also
		/// passes the ECS flag as the string "true" or "false", followed by the row's description
		/// text.
		/// </summary>
		private void gcPCISearch_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			// A feature is created only when the form is hosted two parent levels below an
			// IHDTApplication.
			if (this.ParentForm.Parent.Parent is IHDTApplication)
			{
				string featureName = "";
				ArrayList parameters = new ArrayList();

				if (e.ColIndex == (int)PCIDeviceSearchHeader.Registers)
				{
					featureName = FeatureNames.PCIRegistersForm;
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Bus].Text));
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Dev].Text));
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Fun].Text));
				}
				else if (e.ColIndex == (int)PCIDeviceSearchHeader.Space)
				{
					featureName = FeatureNames.PCIConfigSpaceForm;
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Bus].Text));
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Dev].Text));
					parameters.Add(Convert.ToInt32(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Fun].Text));
					if (this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Space].Description == "ECS")
						parameters.Add("true");
					else
						parameters.Add("false");
					parameters.Add(this.gcPCISearch [e.RowIndex, (int)PCIDeviceSearchHeader.Description].Text);
				}
				HDTGlobals.HDTApplication.CreateFeature(featureName, true, parameters);
			}
		}

		/// <summary>
		/// Mnemonics are tried first, so an accelerator character is handled before the default
		/// dialog-character processing.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if (this.ProcessMnemonic(charCode))
				return true;
			return base.ProcessDialogChar(charCode);
		}

		/// <summary>
		/// Summary description for PCIDevicesFormData.
		/// </summary>
		[Serializable]
		public class PCIDevicesFormData: FormDataObject
		{
			/// <summary>
			/// The nested class can read the form's private feature name; this needs the passed
			/// form to be a FrmPCIDeviceSearch.
			/// </summary>
			public PCIDevicesFormData(Form f):base((f as FrmPCIDeviceSearch).m_featureName, f.Name)
			{

			}
			// Deserialization constructor.
			public PCIDevicesFormData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}
	}
}
