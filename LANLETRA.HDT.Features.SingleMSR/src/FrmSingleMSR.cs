/*
 * Provides a grid form for picking, defining, reading and writing a single model-specific register
 * on the node and core chosen in the feature controller strip at the bottom. Changing the node or
 * core loads that core's register list into msrList, and Init rebuilds the dropdowns from it, so
 * msrList must be set before Init runs. Picking an address or name, inserting a custom register,
 * or updating one binds row 6 to a value object (m_RegValueCell) that reads from and writes to the
 * target. The register last shown for each node/core is kept in m_nodeCoreRegisters, so switching
 * back restores it. Before any read, write or insert, the address is checked by IsValidToAccess
 * against the build privilege or the register list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.SingleMSR
{
	/// <summary>
	/// Form for reading and writing a single MSR on the selected node/core.
	/// </summary>
	public partial class FrmSingleMSR : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IHDTFeatureController
	{
		#region Private Data Members
		/// <summary>
		/// Registers of the currently selected node/core. Init adds them to the address and name
		/// dropdowns in the same order, so a dropdown index is also an index into this list.
		/// </summary>
		private ArrayList				msrList;

		/// <summary>
		/// Custom-entry fields. In the code shown, only the access type and the size are ever
		/// assigned, and both are set in Init.
		/// </summary>
		private string					m_CustomAddress						= "";
		private string					m_CustomName						= "";
		private string					m_CustomDescription					= "";
		private string					m_CustomAccessType					= "";
		private string					m_CustomSizeInBits					= "";

		private System.Windows.Forms.Button	buInsertMSR;
		private LANLETRA.HDT.HDTLib.HDTGridControl	singleMSRGrid;
		private LANLETRA.HDT.HDTLib.HDTFeatureController	hdtFeatureController;
		
		//Holds the selected register.
		private LANLETRA.HDT.HDTLib.HDTGridTextBoxObject m_RegValueCell;
		
		//Holds the Controller.
		private SingleMSRController m_Controller;

		//Holds the registers for each node/core
		private Register[,] m_nodeCoreRegisters;
		/// <summary>
		/// Enabled once a custom MSR has been inserted. Init disables it again.
		/// </summary>
		private System.Windows.Forms.Button buUpdate;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new Instance of the Single MSR Feature.
		/// </summary>
		public FrmSingleMSR(string featureName,SingleMSRController	controller)
		{
			// The designer makes WriteAllVisible true, so it is turned off only after
			// InitializeComponent has run.
			InitializeComponent();
			// This form writes one register at a time, so the Write All button is hidden.
			this.hdtFeatureController.WriteAllVisible = false;

			//Initialize Data Members.
			m_Controller = controller;


			//Initialize Feature Controller with the cores of each node.
			hdtFeatureController.InitializeNodeCore(Platform.Current.CoresPerNode);

			// Set Height of the HDT grid Row that holds the register value.
			(this.singleMSRGrid).RowHeights[6] = 20;

			//Initialize the array containing the registers for each node/core
			m_nodeCoreRegisters = new Register[Platform.Current.CoresPerNode.Length,Platform.Current.CoresPerNode[0]];	
		}
		#endregion

		/// <summary>
		/// Resets the grid to an empty entry and fills its dropdowns from msrList. It throws if
		/// msrList is still null, so callers set msrList first.
		/// </summary>
		private void Init()
		{
			// Row 1 is not a covered range, so its address has a text box in column 2 and a
			// dropdown in column 3. Rows 2 to 6 span columns 2 and 3.
			singleMSRGrid[1,3].ChoiceList = new StringCollection();
			singleMSRGrid[2,2].ChoiceList = new StringCollection();
			singleMSRGrid[4, 2].ChoiceList = new StringCollection();
			singleMSRGrid[5, 2].ChoiceList = new StringCollection();

			singleMSRGrid.AddHDTTextBox(1, 2);

			// The address box takes exactly eight hex digits.
			singleMSRGrid[1, 2].MaskEdit.Mask = "HHHHHHHH";
			singleMSRGrid[1, 2].HorizontalAlignment = GridHorizontalAlignment.Left;
			singleMSRGrid[1, 2].Text = "";

			singleMSRGrid[2, 2].Text = "";
			singleMSRGrid[3, 2].Text = "";
			singleMSRGrid[4, 2].Text = "";
			singleMSRGrid[5, 2].Text = "";
			singleMSRGrid[6, 2].Text = "";

			singleMSRGrid[6,2].CellType = "TextBox";
			singleMSRGrid[6, 2].ReadOnly = false;
			singleMSRGrid[6, 2].BackColor = System.Drawing.Color.White;

			// Addresses and names are added at the same index, so choosing either dropdown entry
			// points to the same msrList element.
			for (int count = 0;count < msrList.Count;count++)
			{
				Register reg = msrList[count] as Register;
				string format = "{0:x8}";  // "x" specifies Hexadecimal.
				// For example, address 0x1B is formatted as "0000001b" and then shown as
				// "0000001B".
				singleMSRGrid[1, 3].ChoiceList.Add(string.Format(format, reg.Address).ToUpper());
				singleMSRGrid[2, 2].ChoiceList.Add(reg.Name);
			}

			// Lists the names of the first three ACCESS_RIGHT values, taken from the enum by
			// casting 0, 1 and 2.
			for (int i = 0; i < 3; i++)
			{
				singleMSRGrid[4, 2].ChoiceList.Add(((ACCESS_RIGHT)i).ToString());
			}

			singleMSRGrid[5, 2].ChoiceList.Add("32");
			singleMSRGrid[5, 2].ChoiceList.Add("64");

			singleMSRGrid[4, 2].Text	= ACCESS_RIGHT.READWRITE.ToString();
			singleMSRGrid[5, 2].Text	= "32";

			// These defaults match the text put into rows 4 and 5 just above.
			m_CustomAccessType			= ACCESS_RIGHT.READWRITE.ToString();
			m_CustomSizeInBits			= "32";	

			// Nothing is bound or edited yet, so Write Changes and Update stay off until a
			// register is chosen or inserted.
			this.hdtFeatureController.WriteChangeEnabled = false;
			this.buUpdate.Enabled = false;
		}

		#region Clean Up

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
		#endregion

		#region Initialization

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmSingleMSR));
			this.singleMSRGrid = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.buInsertMSR = new System.Windows.Forms.Button();
			this.buUpdate = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.singleMSRGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// singleMSRGrid
			// 
			this.singleMSRGrid.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.singleMSRGrid.ColCount = 3;
			this.singleMSRGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("singleMSRGrid.ColWidths")));
			this.singleMSRGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(6, 2, 6, 3));
			this.singleMSRGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(5, 2, 5, 3));
			this.singleMSRGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(4, 2, 4, 3));
			this.singleMSRGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(3, 2, 3, 3));
			this.singleMSRGrid.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 2, 2, 3));
			this.singleMSRGrid.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("singleMSRGrid.Data")));
			this.singleMSRGrid.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.WhiteWithBlackBorder;
			this.singleMSRGrid.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.singleMSRGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.singleMSRGrid.Location = new System.Drawing.Point(0, 0);
			this.singleMSRGrid.Name = "singleMSRGrid";
			this.singleMSRGrid.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.singleMSRGrid.Properties.ColHeaders = false;
			this.singleMSRGrid.Properties.RowHeaders = false;
			this.singleMSRGrid.RowCount = 6;
			this.singleMSRGrid.Size = new System.Drawing.Size(648, 310);
			this.singleMSRGrid.TabIndex = 0;
			this.singleMSRGrid.Tag = "";
			this.singleMSRGrid.Text = "hdtGridControl1";
			this.singleMSRGrid.CurrentCellChanged += new System.EventHandler(this.singleMSRGrid_CurrentCellChanged);
			this.singleMSRGrid.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(this.singleMSRGrid_CurrentCellCloseDropDown);
			// 
			// hdtFeatureController
			// 
			this.hdtFeatureController.ButtonsEnabled = true;
			this.hdtFeatureController.ButtonsVisible = true;
			this.hdtFeatureController.CoresVisible = true;
			this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController.Location = new System.Drawing.Point(0, 310);
			this.hdtFeatureController.Name = "hdtFeatureController";
			this.hdtFeatureController.NodeCoreEnabled = true;
			this.hdtFeatureController.NodesVisible = true;
			this.hdtFeatureController.RefreshEnabled = true;
			this.hdtFeatureController.ShowAllNodeAllCoreOption = false;
			this.hdtFeatureController.Size = new System.Drawing.Size(648, 24);
			this.hdtFeatureController.TabIndex = 1;
			this.hdtFeatureController.WriteAllEnabled = true;
			this.hdtFeatureController.WriteAllVisible = true;
			this.hdtFeatureController.WriteChangeEnabled = true;
			this.hdtFeatureController.WriteChgVisible = true;
			// 
			// buInsertMSR
			// 
			this.buInsertMSR.Enabled = false;
			this.buInsertMSR.Location = new System.Drawing.Point(0, 112);
			this.buInsertMSR.Name = "buInsertMSR";
			this.buInsertMSR.Size = new System.Drawing.Size(104, 23);
			this.buInsertMSR.TabIndex = 2;
			this.buInsertMSR.Text = "Insert MSR";
			this.buInsertMSR.Click += new System.EventHandler(this.buInsertMSR_Click);
			// 
			// buUpdate
			// 
			this.buUpdate.Location = new System.Drawing.Point(112, 112);
			this.buUpdate.Name = "buUpdate";
			this.buUpdate.Size = new System.Drawing.Size(96, 23);
			this.buUpdate.TabIndex = 3;
			this.buUpdate.Text = "Update MSR";
			this.buUpdate.Click += new System.EventHandler(this.buUpdate_Click);
			// 
			// FrmSingleMSR
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(648, 334);
			this.Controls.Add(this.buUpdate);
			this.Controls.Add(this.buInsertMSR);
			this.Controls.Add(this.singleMSRGrid);
			this.Controls.Add(this.hdtFeatureController);
			this.Name = "FrmSingleMSR";
			this.Text = "Form1";
			this.hdtFeatureController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_ReadClick);
			this.hdtFeatureController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_WriteClick);
			this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_SelectedNodeCoreChanged);
			((System.ComponentModel.ISupportInitialize)(this.singleMSRGrid)).EndInit();
			this.ResumeLayout(false);

		}


		#endregion
		#region IHDTSave Interface Members
		/// <summary>
		///		Determines if the "File|Save [Feature Name]" menu item is enabled or disabled
		///		for this form.
		/// </summary>
		/// <returns>
		///		Returns true if Save should be enabled. Returns false if Save should be disabled.
		/// </returns>
		public bool SaveEnabled()
		{
			// The plain Save menu item is always disabled for this form.
			return false;
		}


		/// <summary>
		///		Determines if the "File|Save [Feature Name] As..." menu item is enabled or disabled
		///		for this form.
		/// </summary>
		/// <returns>
		///		Returns true if Save As should be enabled. Returns false if Save As should be disabled.
		/// </returns>
		public bool SaveAsEnabled()
		{
			// Save As is offered only in the INCHWORM privilege build.
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INCHWORM)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		///		Saves the 'Save As' data associated with this form.
		/// </summary>
		public void SaveFormAs()
		{
			// Writes a Perl script that selects the current node and core and then refreshes the
			// shown register, or writes the shown register, depending on the chosen filter.
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INCHWORM)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				string perlString = "";
				saveFileDialog.Filter = "Perl Refresh File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";

				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					// When Insert MSR is enabled, the grid holds an entry that is not bound yet. A
					// temporary register is built from it and bound, so the script covers what is
					// on screen.
					if (this.buInsertMSR.Enabled)
					{
						ACCESS_RIGHT accessRight = ACCESS_RIGHT.READONLY;

						// Any text other than these three names leaves the default READONLY.
						if (singleMSRGrid[4, 2].Text == "READONLY")
						{
							accessRight = ACCESS_RIGHT.READONLY;
						}
						else if (singleMSRGrid[4, 2].Text == "READWRITE")
						{
							accessRight = ACCESS_RIGHT.READWRITE;
						}
						else if (singleMSRGrid[4, 2].Text == "WRITEONLY")
						{
							accessRight = ACCESS_RIGHT.WRITEONLY;
						}

						Register reg = m_Controller.CreateTemporaryRegister( singleMSRGrid[1, 2].Text,
															singleMSRGrid[2, 2].Text, 
															singleMSRGrid[3, 2].Text,
															accessRight,
															Convert.ToInt32(singleMSRGrid[5,2].Text),
															this.hdtFeatureController.GetSelectedNode(),
															this.hdtFeatureController.GetSelectedCore());

						BindValueCell(reg);
					}

					try
					{
						FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
						StreamWriter m_StreamWriter = new StreamWriter(fs);
						m_StreamWriter.BaseStream.Seek(0, SeekOrigin.End);			

						//Refresh
						if (saveFileDialog.FilterIndex == 1)
						{
							// With no bound register, perlString stays empty, and the file gets
							// only the setnode and setcore lines plus a blank line.
							if (m_RegValueCell != null)
								perlString = (m_RegValueCell.TargetData as Register).GetPerlCodeRefresh();
						}
						//WriteAll 
						else if (saveFileDialog.FilterIndex == 2)
						{
							if (m_RegValueCell != null)
								perlString = (m_RegValueCell.TargetData as Register).GetPerlCodeWrite(m_RegValueCell.Data);
						}

						// The node and core are selected before the register code, so the script
						// runs on the same target as the form.
						m_StreamWriter.WriteLine("hdtPerl::setnode "+this.HDTFeatureController.GetSelectedNode()+";");
						m_StreamWriter.WriteLine("hdtPerl::setcore "+this.HDTFeatureController.GetSelectedCore()+";");
						m_StreamWriter.WriteLine(perlString);
						
						m_StreamWriter.Flush();
						fs.Close();
					}
					catch (IOException e)
					{
						// Only I/O failures are caught here. They are shown to the user and the
						// file may be left partly written.
						MessageBox.Show(e.Message, "Save Error");
					}
				}
			}
		}
		


		/// <summary>
		///		Save the associated form.
		/// </summary>
		public void SaveForm() { }
		#endregion


		#region IHDTForm Interface Members
		/// <summary>
		///		Gets and sets the associated <c>FormDataObject</c>, containing all metadata
		///		for the associated form.
		/// </summary>
		public LANLETRA.HDT.HDTLib.FormDataObject FormData
		{
			get
			{
				// Each get returns a new object holding only the feature name and form name. The
				// setter ignores its value.
				LANLETRA.HDT.HDTLib.FormDataObject formData = new LANLETRA.HDT.HDTLib.FormDataObject(FeatureNames.SingleMSR, Name);
				return formData;
			}
			set 
			{
			}
		}

		/// <summary>
		///		Load RDA Data into the grid(and metadata, if any).
		/// </summary>
		public void LoadFormData()
		{

		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Fires when the address (row 1) or name (row 2) dropdown closes. It fills all fields from
		/// the chosen register and binds its value to row 6.
		/// </summary>
		private void singleMSRGrid_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
		{
			try
			{
				GridCurrentCell currentCell = singleMSRGrid.CurrentCell;
				//the address or name entry is selected
				if(currentCell.RowIndex == 1 || currentCell.RowIndex == 2)
				{
					// The same index serves both rows because Init built the address and name
					// lists in msrList order.
					int index = FormUtilities.GetComboBoxIndex(sender);
					Register reg = msrList[index] as Register;
					string format = "{0:x8}";  // "x" specifies Hexadecimal.
					singleMSRGrid[1, 2].Text = string.Format(format, reg.Address);
					singleMSRGrid[2, 2].Text = reg.Name;
					singleMSRGrid[3, 2].Text = reg.Description;
					singleMSRGrid[4, 2].Text = reg.AccessRight.ToString();
					singleMSRGrid[5, 2].Text = reg.ValueSizeInBits.ToString();

					BindValueCell(reg);

					if (currentCell.RowIndex == 1)
					{
						// Description, access and size come from the chosen register, so those
						// cells are locked.
						singleMSRGrid[3, 2].Enabled = false;
						singleMSRGrid[4, 2].Enabled = false;
						singleMSRGrid[5, 2].Enabled = false;
					}
					else
					{
						singleMSRGrid[3, 2].Enabled = false;
						singleMSRGrid[4, 2].Enabled = false;
						singleMSRGrid[5, 2].Enabled = false;
					}

					int n = this.hdtFeatureController.GetSelectedNode();
					int c = this.hdtFeatureController.GetSelectedCore();

					// Remembered per node/core so that SelectedNodeCoreChanged can restore this
					// register later.
					this.m_nodeCoreRegisters[n,c] = reg;
				}

				// The new binding has no edits yet, so there is nothing to write.
				this.HDTFeatureController.WriteChangeEnabled = false;
			}
			catch (Exception ex)
			{
				// Failures here, such as an index outside msrList, are only logged to the console.
				Console.WriteLine("Single MSR Combo Close Error: " + ex.ToString());
			}
		}

		private void hdtFeatureController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			try
			{
				// Before any register has been chosen, m_RegValueCell is null and there is no
				// edited value to keep; with no address typed either, the invalid-address
				// message is shown below.
				if (m_RegValueCell != null && m_RegValueCell.DataState == VALUE_STATUS.DIRTY)
				{
					// If the check returns false, the read is abandoned and the edited value stays
					// in the cell.
					if (!FormUtilities.VerifyRefresh(hdtFeatureController))
					{
						return;
					}
				}

				// A custom entry is turned into a temporary register and bound, so the read goes
				// to whatever address is typed. This is the same as BindValueCell, apart from
				// remembering reg first.
				if (this.buInsertMSR.Enabled)
				{
					ACCESS_RIGHT accessRight = ACCESS_RIGHT.READONLY;

					if (singleMSRGrid[4, 2].Text == "READONLY")
					{
						accessRight = ACCESS_RIGHT.READONLY;
					}
					else if (singleMSRGrid[4, 2].Text == "READWRITE")
					{
						accessRight = ACCESS_RIGHT.READWRITE;
					}
					else if (singleMSRGrid[4, 2].Text == "WRITEONLY")
					{
						accessRight = ACCESS_RIGHT.WRITEONLY;
					}

					Register reg = m_Controller.CreateTemporaryRegister( singleMSRGrid[1, 2].Text, 
															singleMSRGrid[2, 2].Text, 
															singleMSRGrid[3, 2].Text,
															accessRight,
															Convert.ToInt32(singleMSRGrid[5,2].Text),
															this.hdtFeatureController.GetSelectedNode(),
															this.hdtFeatureController.GetSelectedCore());

					this.m_RegValueCell = new HDTGridTextBoxObject(reg);

					singleMSRGrid[6, 2].MaskEdit.Mask = null;

					this.singleMSRGrid.AddHDTGridObject(6, 2, m_RegValueCell);

					if (this.m_RegValueCell.TargetData.ValueSizeInBits == 64)
					{
						singleMSRGrid[6,2].MaskEdit.Mask = "HHHHHHHH_HHHHHHHH";
					}

					this.m_nodeCoreRegisters[hdtFeatureController.GetSelectedNode(),hdtFeatureController.GetSelectedCore()] = reg;
					this.m_RegValueCell.OnDataChanged += new HDTGridObject.DataChangedDelegate(m_RegValueCell_OnDataChanged);
				}

				this.HDTFeatureController.WriteChangeEnabled = false;

				// When the address fails the check, IsValidToAccess has already shown its own
				// message, so nothing more is shown here.
				if (this.m_RegValueCell != null && IsValidToAccess(this.m_RegValueCell.Address))
				{
					this.m_RegValueCell.ReadTarget();
				}
				else if (this.m_RegValueCell == null)
				{
					MessageBox.Show("Not a valid Address");
				}
			}
			catch
			{
				MessageBox.Show("Not a valid Address");
			}
		}
		
		/// <summary>
		/// Returns whether address may be accessed and shows an "Illegal access" message when it
		/// may not. For example, under IRON, "C0010015" gives 0xC0010015, which is below
		/// 0xC0012000, so it passes. Under MANUFACTURING the same address fails the 0xC0011000
		/// limit and passes only if some register in msrList has that address.
		/// </summary>
		private bool IsValidToAccess(string address)
		{
			bool ret = false;
			try
			{
				// Parses as hex. Empty or non-hex text throws and is treated as invalid.
				UInt64 addr = Convert.ToUInt64(address, 16);
				if(Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INCHWORM || 
					(Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.IRON && addr < 0xC0012000) || 
					(Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.MANUFACTURING && addr < 0xC0011000))
				{
					ret = true;
				}
				else // check MSR list
				{
					foreach(Register msr in msrList)
					{
						if(msr.Address == addr)
						{
							ret = true;
							break;
						}
					}
				}
				// The parameter is reused to hold the message fragment. For example, "C0012000"
				// becomes " = C0012000h ", giving "MSR Address = C0012000h is invalid".
				address = " = " + address + "h ";
			}
			catch
			{
				ret = false;
				// With an unparsable address the message becomes "MSR Address is invalid".
				address = " ";
			}
			
			if(!ret)
			{
				MessageBox.Show("MSR Address" + address + "is invalid", "Illegal access");
			}
			return ret;
		}

		private void hdtFeatureController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// Loaded before Init or the restore below, because both depend on this core's list.
			msrList = m_Controller.GetMSRRegisters(e.currentNode, e.currentCore);
			
			int node	= e.currentNode;
			int core	= e.currentCore;

			// With no register remembered for this node/core, the grid is reset to an empty entry.
			if (this.m_nodeCoreRegisters == null || this.m_nodeCoreRegisters[node,core] == null)
			{
				this.Init();
			}
			else
			{
				Register reg = this.m_nodeCoreRegisters[node,core];
				
				string format = "{0:x8}";  // "x" specifies Hexadecimal.
				singleMSRGrid[1, 2].Text = string.Format(format, reg.Address);
				singleMSRGrid[2, 2].Text = reg.Name;
				singleMSRGrid[3, 2].Text = reg.Description;
				singleMSRGrid[4, 2].Text = reg.AccessRight.ToString();
				singleMSRGrid[5, 2].Text = reg.ValueSizeInBits.ToString();

				BindValueCell(reg);

				// The restored register gets a new value cell, which is then reloaded.
				m_RegValueCell.ReloadData();
			}
		}

		/// <summary>
		/// Adds the typed address, name, description, access and size as a new register on the
		/// selected node/core, after it passes IsValidToAccess.
		/// </summary>
		private void buInsertMSR_Click(object sender, EventArgs e)
		{
			ACCESS_RIGHT accessRight = ACCESS_RIGHT.READONLY;

			if (singleMSRGrid[4, 2].Text == "READONLY")
			{
				accessRight = ACCESS_RIGHT.READONLY;
			}
			else if (singleMSRGrid[4, 2].Text == "READWRITE")
			{
				accessRight = ACCESS_RIGHT.READWRITE;
			}
			else if (singleMSRGrid[4, 2].Text == "WRITEONLY")
			{
				accessRight = ACCESS_RIGHT.WRITEONLY;
			}
			
			if(IsValidToAccess(singleMSRGrid[1, 2].Text))
			{
				// add new MSR to list and reset 
				msrList = m_Controller.GetMSRRegisters(this.hdtFeatureController.GetSelectedNode(),this.hdtFeatureController.GetSelectedCore());
				Register msr = m_Controller.AddMSRToNodeCore(singleMSRGrid[1, 2].Text,
																					singleMSRGrid[2, 2].Text, 
																					singleMSRGrid[3, 2].Text,
																					accessRight,
																					Convert.ToInt32(singleMSRGrid[5,2].Text),
																					this.hdtFeatureController.GetSelectedNode(),
																					this.hdtFeatureController.GetSelectedCore());
		
				// Fetched again after the add, so the dropdowns built by Init include the new
				// register.
				msrList = m_Controller.GetMSRRegisters(this.hdtFeatureController.GetSelectedNode(),this.hdtFeatureController.GetSelectedCore());
				// Init clears every field, so the new register is shown again by the loop below.
				Init();
				this.buUpdate.Enabled = true;

				try
				{
					bool found = false;

					foreach (Register reg in msrList)
					{
						// A reference comparison finds the very object AddMSRToNodeCore returned,
						// not just one with an equal address.
						if ((object)reg == (object)msr)
						{
							string format = "{0:x8}";  // "x" specifies Hexadecimal.
							singleMSRGrid[1, 2].Text = string.Format(format, reg.Address);
							singleMSRGrid[2, 2].Text = reg.Name;
							singleMSRGrid[3, 2].Text = reg.Description;
							singleMSRGrid[4, 2].Text = reg.AccessRight.ToString();
							singleMSRGrid[5, 2].Text = reg.ValueSizeInBits.ToString();

							BindValueCell(reg);

							found = true;
							this.buInsertMSR.Enabled = false;
						}
					}
				
					// If the new register is not in the list, the fields stay editable so the
					// entry can be retried.
					if (!found)
					{
						singleMSRGrid[2, 2].Enabled = true;
						singleMSRGrid[3, 2].Enabled = true;
						singleMSRGrid[4, 2].Enabled = true;
						singleMSRGrid[5, 2].Enabled = true;

						if (this.m_CustomAddress.Length > 0 && this.m_CustomName.Length > 0)
						{
							this.buInsertMSR.Enabled = true;
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Always builds a temporary register from the grid fields, so the write goes to whatever
		/// is typed, even if it is not in the list.
		/// </summary>
		private void hdtFeatureController_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			try
			{
				ACCESS_RIGHT accessRight = ACCESS_RIGHT.READONLY;

				if (singleMSRGrid[4, 2].Text == "READONLY")
				{
					accessRight = ACCESS_RIGHT.READONLY;
				}
				else if (singleMSRGrid[4, 2].Text == "READWRITE")
				{
					accessRight = ACCESS_RIGHT.READWRITE;
				}
				else if (singleMSRGrid[4, 2].Text == "WRITEONLY")
				{
					accessRight = ACCESS_RIGHT.WRITEONLY;
				}

				Register reg = m_Controller.CreateTemporaryRegister( singleMSRGrid[1, 2].Text, 
													singleMSRGrid[2, 2].Text, 
													singleMSRGrid[3, 2].Text,
													accessRight,
													Convert.ToInt32(singleMSRGrid[5,2].Text),
													this.hdtFeatureController.GetSelectedNode(),
													this.hdtFeatureController.GetSelectedCore());


				this.m_RegValueCell = new HDTGridTextBoxObject(reg);

				// The typed value is taken before the cell is rebound to the new object.
				string data = singleMSRGrid[6,2].Text;

				singleMSRGrid[6, 2].MaskEdit.Mask = null;
				this.singleMSRGrid.AddHDTGridObject(6, 2, m_RegValueCell);

				if (m_RegValueCell != null && IsValidToAccess(this.m_RegValueCell.Address))
				{
					this.m_RegValueCell.Data = data;
					// Removes the separator of the 64-bit mask. For example, "12345678_9ABCDEF0"
					// becomes "123456789ABCDEF0".
					this.m_RegValueCell.Data = this.m_RegValueCell.Data.Replace("_","");
					// Only addresses that pass IsValidToAccess are written.
					this.m_RegValueCell.WriteReadTarget();

					if (this.m_RegValueCell.TargetData.ValueSizeInBits == 64)
					{
						singleMSRGrid[6,2].MaskEdit.Mask = "HHHHHHHH_HHHHHHHH";
					}
					
					this.m_RegValueCell.OnDataChanged += new HDTGridObject.DataChangedDelegate(m_RegValueCell_OnDataChanged);
					// After the write, the cell is read back so the grid shows the target's value.
					this.m_RegValueCell.Data = this.singleMSRGrid[6,2].Text;
					this.m_RegValueCell.ReadTarget();
				}
				this.HDTFeatureController.WriteChangeEnabled = false;
			}
			catch (Exception ex)
			{
				// Any failure, including a non-numeric size, is shown as a write error.
				MessageBox.Show(ex.Message, "Write Error");
			}
		}


		private void m_RegValueCell_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			// Write Changes turns on only when the bound value has been edited.
			if (gridObject.DataState == VALUE_STATUS.DIRTY)
			{
				hdtFeatureController.WriteChangeEnabled = true;
			}
		}


		/// <summary>
		/// Opens the update dialog for the shown register. If the new address is not taken, it
		/// replaces that register with one built from the dialog's values.
		/// </summary>
		private void buUpdate_Click(object sender, System.EventArgs e)
		{
			// The old address is kept because the fields are overwritten before the old register
			// is looked up.
			string address = singleMSRGrid [1, 2].Text;
					
			FrmSingleMSRUpdate update = new FrmSingleMSRUpdate();
				
			update.Init(singleMSRGrid[2, 2].Text, singleMSRGrid[3, 2].Text, singleMSRGrid[1, 2].Text,
										singleMSRGrid[4, 2].Text, singleMSRGrid[5, 2].Text);
			if (update.ShowDialog() == DialogResult.OK)
			{
				foreach (Register reg in this.msrList)
				{
					// Rejects a new address that equals the address of a register whose ID does
					// not start with "3SM". A clash with such a "3SM" register is allowed.
					if ((Convert.ToUInt64(update.Address, 16) == reg.Address) &&
						(!reg.ID.StartsWith("3SM")))
					{
						MessageBox.Show("Cannot Set Address: This Address is already used for " + reg.Name);
						return;
					}
				}

				singleMSRGrid [1, 2].Text = update.Address;
				singleMSRGrid [2, 2].Text = update.Name;
				singleMSRGrid [3, 2].Text = update.Description;
				singleMSRGrid [4, 2].Text = update.SizeInBits;
				singleMSRGrid [5, 2].Text = update.AccessRight;
				
				foreach (Register reg in msrList)
				{
					// The ID is matched without regard to case. For example, the old address
					// "c0001000" is matched against "3SM00000000c0001000".
					if (string.Compare(reg.ID, "3SM" + address.PadLeft(16, '0'), true) == 0)
					{
						// The old register is removed from the platform's register array before
						// the new one is added.
						Platform.Current[this.hdtFeatureController.GetSelectedNode(),this.hdtFeatureController.GetSelectedCore()].RegisterArray.Remove(reg);
		
						ACCESS_RIGHT accessRight = ACCESS_RIGHT.READONLY;

						if (singleMSRGrid[4, 2].Text == "READONLY")
						{
							accessRight = ACCESS_RIGHT.READONLY;
						}
						else if (singleMSRGrid[4, 2].Text == "READWRITE")
						{
							accessRight = ACCESS_RIGHT.READWRITE;
						}
						else if (singleMSRGrid[4, 2].Text == "WRITEONLY")
						{
							accessRight = ACCESS_RIGHT.WRITEONLY;
						}

						Register n_reg = m_Controller.AddMSRToNodeCore(singleMSRGrid[1, 2].Text, 
																				singleMSRGrid[2, 2].Text, 
																				singleMSRGrid[3, 2].Text,
																				accessRight,
																				Convert.ToInt32(singleMSRGrid[5,2].Text),
																				this.hdtFeatureController.GetSelectedNode(),
																				this.hdtFeatureController.GetSelectedCore());

						msrList = m_Controller.GetMSRRegisters(this.hdtFeatureController.GetSelectedNode(),this.hdtFeatureController.GetSelectedCore());
						Init();
						DisplayRegisterOnGui(n_reg);
						BindValueCell(n_reg);
						// The new register is remembered so that switching away and back shows it.
						this.m_nodeCoreRegisters[this.hdtFeatureController.GetSelectedNode(),this.hdtFeatureController.GetSelectedCore()] = n_reg;
						// Stops after the single matching register has been replaced, because
						// msrList now refers to a new list.
						break;
					}
				}
			}
		}


		/// <summary>
		/// Binds row 6 to a new value object for reg. The mask is cleared first, so that a 64-bit
		/// mask left from a previous register does not apply to a 32-bit one; a 64-bit value is
		/// edited as two groups of eight hex digits joined by "_".
		/// </summary>
		private void BindValueCell(Register reg)
		{
			m_RegValueCell = new HDTGridTextBoxObject(reg);
			singleMSRGrid[6, 2].MaskEdit.Mask = null;
			this.singleMSRGrid.AddHDTGridObject(6, 2, m_RegValueCell);
			if (this.m_RegValueCell.TargetData.ValueSizeInBits == 64)
			{
				singleMSRGrid[6,2].MaskEdit.Mask = "HHHHHHHH_HHHHHHHH";
			}
			// Each new cell gets this handler, so editing it can enable Write Changes.
			this.m_RegValueCell.OnDataChanged += new HDTGridObject.DataChangedDelegate(m_RegValueCell_OnDataChanged);
		}

		/// <summary>
		/// Fills rows 1 to 5 from r without binding row 6. Callers bind it afterwards with
		/// BindValueCell.
		/// </summary>
		private void DisplayRegisterOnGui(Register r)
		{
			string format = "{0:x8}";  // "x" specifies Hexadecimal.
			singleMSRGrid[1, 2].Text = string.Format(format, r.Address);
			singleMSRGrid[2, 2].Text = r.Name;
			singleMSRGrid[3, 2].Text = r.Description;
			singleMSRGrid[4, 2].Text = r.AccessRight.ToString();
			singleMSRGrid[5, 2].Text = r.ValueSizeInBits.ToString();
		}
		#endregion

		/// <summary>        
		/// ProcessDialogChar        
		/// This member overrides Control.ProcessDialogChar.        
		/// </summary>        
		/// <param name="charCode"></param>        
		protected override bool ProcessDialogChar(char charCode) 
		{          
			// If we're the top-level form or control, we need to do the mnemonic handling
			if (ProcessMnemonic(charCode)) 
			{
				// A character handled as a mnemonic is consumed and goes no further.
				return true;
			}
			return base.ProcessDialogChar(charCode);
		}


		/// <summary>
		/// The bottom controller strip. SaveFormAs and the event handlers use it for the selected
		/// node/core and for the Write Changes state.
		/// </summary>
		public LANLETRA.HDT.HDTLib.HDTFeatureController HDTFeatureController {
			get { return this.hdtFeatureController; }
		}
	}
}
