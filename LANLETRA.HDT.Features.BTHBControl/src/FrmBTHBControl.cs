/*
 * Shows one node and core's register values from the controller in a two-column name/value grid
 * with section headers, and passes the read and write buttons of a node/core selector to that
 * controller. When the selection changes, the grid rows are rebuilt and the form subscribes to
 * each value's change event. Edits turn on Write Changes, and reads and writes turn it off. JTAG
 * single-step and DB-ready events are subscribed in the constructor and removed on Closed, after
 * which the controller is disposed. Saving writes binary-serialized form data, text or Perl
 * output, and loading accepts only the binary form.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BTHBControl
{	
	/// <summary>
	/// Summary description for FrmBTHBControl.
	/// </summary>
	public class FrmBTHBControl : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IFeatureForEventsTrigger, IHDTFeatureController, ISaveToPerl
	{
		/// <summary>
		/// Holds the grid objects for every node and core and does the reads and writes; each
		/// button handler here passes the selected node and core to it.
		/// </summary>
		BTHBControlController					m_controller;
		/// <summary>
		/// One delegate instance is kept so that it can be removed and then re-added on each grid
		/// object during a rebuild, which stops handlers from stacking up.
		/// </summary>
		HDTGridObject.DataChangedDelegate		OnDataChangedDelegate;

		private LANLETRA.HDT.HDTLib.HDTFeatureController nodeCoreController;

		private HDTGridControl gcBTHB;
		private System.ComponentModel.Container components = null;
		private ContextMenu cmBTHB;
		private MenuItem menuItem2;
		private MenuItem miLoad;
		private MenuItem miSaveAs;
		private Panel panelGrid;
		private Panel panelView;
		private MenuItem miSetupCodeFlow;

		/// <summary>
		/// Form data to be persisted
		/// </summary>
		[Serializable()]
		public class BTHBControlData : FormDataObject {
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="f"></param>
			public BTHBControlData(Form f) : base(FeatureNames.BTHBControlForm, f.Name) {
			}
			#region << De-Serialization code >>
			/// <summary>
			/// De-Serialization stream reader
			/// </summary>
			/// <param name="info"></param>
			/// <param name="context"></param>
			public BTHBControlData(SerializationInfo info, StreamingContext context) : base(info, context) {
			}
			#endregion
		}
		
		public FrmBTHBControl(string featureName, BTHBControlController c)
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();

			// Column 1 holds names and column 2 holds values. The 21 rows are 3 headers, 2 blank
			// spacers and 16 value rows.
			gcBTHB.ColCount = 2;
			gcBTHB.RowCount = 21;
			gcBTHB.Properties.ColHeaders = false;
			gcBTHB.Properties.RowHeaders = false;

			// This overrides the Solid border set by the designer, so only the borders that
			// AddHeader and the row fill draw on each cell are visible.
			gcBTHB.BorderStyle = System.Windows.Forms.BorderStyle.None;
			gcBTHB.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;

			gcBTHB.OnDisplayTypeChanged+=new HDTGridControl.DisplayTypeChanged(gcBTHB_OnDisplayTypeChanged);

			this.m_controller = c;

			OnDataChangedDelegate = new HDTGridObject.DataChangedDelegate(OnDataChanged);

			// This has to run before SetNodeCore below, so that the selector knows how many cores
			// each node has before a node and core are picked.
			this.nodeCoreController.InitializeNodeCore(c.CoresPerNode);

			// These are static events, so they keep this form reachable until
			// FrmBTHBControl_Closed removes both handlers.
			JTagLib.Current.OnSingleStep+=new JTagLib.JTagDelegate(OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll+=new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);

			// default to the core to display
			nodeCoreController.SetNodeCore(PropertyPage.GetNode(FeatureNames.BTHBControlForm, "Open with Node"), PropertyPage.GetCore(FeatureNames.BTHBControlForm, "Open with Core"));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && this.components != null )
			{
				this.components.Dispose();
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
			this.gcBTHB = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.cmBTHB = new System.Windows.Forms.ContextMenu();
			this.miSetupCodeFlow = new System.Windows.Forms.MenuItem();
			this.miLoad = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.panelGrid = new System.Windows.Forms.Panel();
			this.panelView = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.gcBTHB)).BeginInit();
			this.panelGrid.SuspendLayout();
			this.panelView.SuspendLayout();
			this.SuspendLayout();
			// 
			// gcBTHB
			// 
			this.gcBTHB.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcBTHB.ContextMenu = this.cmBTHB;
			this.gcBTHB.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcBTHB.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcBTHB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcBTHB.Location = new System.Drawing.Point(0, 0);
			this.gcBTHB.Name = "gcBTHB";
			this.gcBTHB.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gcBTHB.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcBTHB.Size = new System.Drawing.Size(576, 414);
			this.gcBTHB.TabIndex = 1;
			this.gcBTHB.Text = "hdtGridControl1";
			// 
			// cmBTHB
			// 
			this.cmBTHB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miSetupCodeFlow,
																				   this.miLoad,
																				   this.miSaveAs,
																				   this.menuItem2});
			this.cmBTHB.Popup += new System.EventHandler(this.cmBTHB_Popup);
			// 
			// miSetupCodeFlow
			// 
			this.miSetupCodeFlow.Index = 0;
			this.miSetupCodeFlow.Text = "Setup For CodeFlow";
			this.miSetupCodeFlow.Click += new System.EventHandler(this.miSetupCodeFlow_Click);
			// 
			// miLoad
			// 
			this.miLoad.Index = 1;
			this.miLoad.Text = "Load...";
			this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
			// 
			// miSaveAs
			// 
			this.miSaveAs.Index = 2;
			this.miSaveAs.Text = "Save As...";
			this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			// 
			// nodeCoreController
			// 
			this.nodeCoreController.AutoScroll = true;
			this.nodeCoreController.ButtonsEnabled = true;
			this.nodeCoreController.ButtonsVisible = true;
			this.nodeCoreController.CoresVisible = true;
			this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.nodeCoreController.Location = new System.Drawing.Point(0, 414);
			this.nodeCoreController.Name = "nodeCoreController";
			this.nodeCoreController.NodeCoreEnabled = true;
			this.nodeCoreController.NodesVisible = true;
			this.nodeCoreController.RefreshEnabled = true;
			this.nodeCoreController.ShowAllNodeAllCoreOption = true;
			this.nodeCoreController.Size = new System.Drawing.Size(576, 24);
			this.nodeCoreController.TabIndex = 0;
			this.nodeCoreController.WriteAllEnabled = true;
			this.nodeCoreController.WriteAllVisible = true;
			this.nodeCoreController.WriteChangeEnabled = true;
			this.nodeCoreController.WriteChgVisible = true;
			this.nodeCoreController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteAllClick);
			this.nodeCoreController.AllCoresSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesOrCoresSelected);
			this.nodeCoreController.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteClick);
			this.nodeCoreController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_ReadClick);
			this.nodeCoreController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesOrCoresSelected);
			this.nodeCoreController.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteClick);
			this.nodeCoreController.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteAllClick);
			this.nodeCoreController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteClick);
			this.nodeCoreController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_SelectedNodeCoreChanged);
			this.nodeCoreController.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteAllClick);
			// 
			// panelGrid
			// 
			this.panelGrid.Controls.Add(this.gcBTHB);
			this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGrid.Location = new System.Drawing.Point(0, 0);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(576, 414);
			this.panelGrid.TabIndex = 2;
			// 
			// panelView
			// 
			this.panelView.AutoScroll = true;
			this.panelView.Controls.Add(this.panelGrid);
			this.panelView.Controls.Add(this.nodeCoreController);
			this.panelView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelView.Location = new System.Drawing.Point(0, 0);
			this.panelView.Name = "panelView";
			this.panelView.Size = new System.Drawing.Size(576, 438);
			this.panelView.TabIndex = 3;
			// 
			// FrmBTHBControl
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 438);
			this.ContextMenu = this.cmBTHB;
			this.Controls.Add(this.panelView);
			this.Name = "FrmBTHBControl";
			this.Text = "FrmBTHBControl";
			this.Closed += new System.EventHandler(this.FrmBTHBControl_Closed);
			((System.ComponentModel.ISupportInitialize)(this.gcBTHB)).EndInit();
			this.panelGrid.ResumeLayout(false);
			this.panelView.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IHDTSaveable Members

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
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// The order of the filters sets FilterIndex for the switch below: 1 is binary, 2 is
			// text, and 3 to 5 are Perl, which is offered only in FIELD builds.
			saveFileDialog.Filter = "BTHB file (*.bthbr)|*.bthbr|Text File (*.txt)|*.txt";
			if(Build.ACCESS_PRIVILEGE==BUILD_PRIVILEGE.FIELD)
			{
				saveFileDialog.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			}

			if(saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter writer = new StreamWriter(stream);
					writer.BaseStream.Seek(0, SeekOrigin.End);
					switch(saveFileDialog.FilterIndex)
					{
						case 1:
							// we are saving as a serialized file
							BinaryFormatter bf = new BinaryFormatter();
							// The binary formatter writes straight to the stream, not through the
							// writer, so the writer has nothing buffered when it is flushed later.
							bf.Serialize(stream, FormData);
							break;	
						case 2:
							// Text output covers every node and core when the selector is in
							// all-nodes or all-cores mode, and only the selected pair otherwise.
							if(nodeCoreController.AllNodesOrCoresSelected)
							{
								m_controller.SaveAllToTextFile(writer);
							}
							else
							{
								m_controller.SaveToTextFile(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), writer);
							}
							break;
						case 3:
							// The Perl outputs use the selected node and core whether or not the
							// all-nodes or all-cores option is set.
							this.m_controller.PerlCodeRead(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), writer);
							break;
						case 4:
							this.m_controller.PerlCodeWriteChanges(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), writer);
							break;
						case 5:
							this.m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), writer);
							break;

					}
					// The writer buffers text and is never closed itself, so without this flush,
					// closing the stream would drop output that has not been written yet.
					writer.Flush();
					stream.Close();
				}
				catch(IOException ex)
				{
					// Only IOException is caught here, so any other exception from the controller
					// or the formatter reaches the caller.
					MessageBox.Show(ex.Message, "Save Error");
				}
			}
		}

		public void SaveForm()
		{
			// Save behaves like Save As and asks for a file name every time.
			SaveFormAs();
		}

		public void LoadFormData()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			object obj = null;
			openFileDialog.Filter = "BTHB file (*.bthbr)|*.bthbr";
			if(openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream stream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read);
					// we are loading from a serialized file
					BinaryFormatter bf = new BinaryFormatter();
					// FormDataBinder decides which types the serialized stream resolves to.
					bf.Binder = new FormDataBinder();
					try 
					{
						// If a SerializationException is thrown, obj stays null, so the form state
						// is left as it was and no message is shown.
						obj = bf.Deserialize(stream);
					}
					catch(SerializationException se)
					{
						string em = se.ToString();
						if ( em.Equals("ee") )
						{
							obj = null;
						}
						obj = null;
					}
					// Close the file.
					stream.Close();
				}
				catch(IOException ex)
				{
					MessageBox.Show(ex.Message, "Save Error");
				}
			}

			// Data is applied only through the FormData setter, and only when it is a
			// BTHBControlData.
			if(obj!=null && obj is BTHBControlData)
			{
				FormData = obj as BTHBControlData;
			}
		}

		public FormDataObject FormData
		{
			get
			{
				// The getter builds a new snapshot on every call and wraps the controller's
				// current data.
				BTHBControlData bd = new BTHBControlData(this);
				bd.ControllerData = m_controller.ControllerData;
				return bd;
			}
			set
			{
				if( value != null && value is BTHBControlData )
				{
					BTHBControlData bd = value as BTHBControlData;
					m_controller.ControllerData = bd.ControllerData as BTHBControlController.BTHBControllerData;
					// Data loaded in reader mode makes the grid read-only, sets up the selector
					// again with the loaded core count and disables its buttons.
					if(m_controller.ReaderMode==true)
					{
						gcBTHB.SetViewState(HDTGridState.READONLY);
						nodeCoreController.InitializeNodeCore(m_controller.CoresPerNode);
						nodeCoreController.ButtonsEnabled = false;
					}
					else
					{
						gcBTHB.SetViewState(HDTGridState.NORMAL);
					}
				}
			}
		}
		#endregion


		private void nodeCoreController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// The state of the first grid object decides the case. INITIAL means the pair has not
			// been read yet, so a read starts automatically with Write Changes off. Otherwise,
			// Write Changes follows the controller's dirty flag.
			if(((IHDTCell)m_controller.GridObjects(e.currentNode, e.currentCore)[0]).DataState == Functions.VALUE_STATUS.INITIAL)
			{
				nodeCoreController.WriteChangeEnabled = false;
				// auto read
				nodeCoreController.ReadClickAction();
			}
			else
			{
				nodeCoreController.WriteChangeEnabled = m_controller.IsDirty(e.currentNode, e.currentCore);
			}

			// Objects fill the rows that are not headers or blanks. Rows 2 to 4 take objects 1 to
			// 3, row 7 takes object 4 and rows 10 to 21 take objects 5 to 16. If there are fewer
			// objects, the remaining rows are left as they were. If there are more, the extra
			// objects are not shown.
			IEnumerator iter = m_controller.GridObjects(e.currentNode, e.currentCore).GetEnumerator();
			for(int i=1; i<=gcBTHB.RowCount; ++i)
			{
				if(i==1)
				{
					AddHeader(i, "Trace Buffer Addresses");
				}
				else if(i==5)
				{
					AddBlank(i);
				}
				else if(i==6)
				{
					AddHeader(i, "User Data");
				}
				else if(i==8)
				{
					AddBlank(i);
				}
				else if(i==9)
				{
					AddHeader(i, "Trace Control");
				}
				else if( iter.MoveNext() == true )
				{
					gcBTHB[i,1].Text = ((IHDTCell)(iter.Current)).Name;
					gcBTHB[i,1].CellType = "Static";
					gcBTHB[i,1].BackColor = System.Drawing.SystemColors.Control;
					gcBTHB[i,1].Borders.Left = new GridBorder(GridBorderStyle.Solid);
					gcBTHB[i,1].Borders.Right = new GridBorder(GridBorderStyle.Solid);
					gcBTHB[i,1].Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
					
					if(iter.Current is HDTGridObject)
					{
						((HDTGridObject)iter.Current).OnDataChanged-=OnDataChangedDelegate;
						((HDTGridObject)iter.Current).OnDataChanged+=OnDataChangedDelegate;
					}
					gcBTHB.AddHDTGridObject(i, 2, ((IHDTCell)(iter.Current)));
					gcBTHB[i,2].Borders.Right = new GridBorder(GridBorderStyle.Solid);
					gcBTHB[i,2].Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
				}
			}
			// Column 1 has a fixed width of 175. Column 2 is fitted to the cell in row 2 and kept
			// at 75 or wider.
			gcBTHB.ColWidths[1] = 175;
			gcBTHB.ColWidths.ResizeToFit(GridRangeInfo.Cells(2,2,2,2));
			if(gcBTHB.ColWidths[2] < 75)
			{
				gcBTHB.ColWidths[2] = 75;
			}
			gcBTHB.RowHeights.ResizeToFit(GridRangeInfo.Cols(1,2));
			gcBTHB.SetViewState(HDTGridState.NORMAL);
		}
		/// <summary>
		/// A spacer row is a merged header with empty text and all four borders removed.
		/// </summary>
		private void AddBlank(int row)
		{
			this.AddHeader(row, "");
			gcBTHB[row,1].Borders.Left = new GridBorder(GridBorderStyle.None);
			gcBTHB[row,1].Borders.Right = new GridBorder(GridBorderStyle.None);
			gcBTHB[row,1].Borders.Top = new GridBorder(GridBorderStyle.None);
			gcBTHB[row,1].Borders.Bottom = new GridBorder(GridBorderStyle.None);
		}

		private void AddHeader(int row, string header)
		{
			gcBTHB[row, 1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.RowsInColumn;
			// The covered range merges columns 1 and 2, so the header runs across the whole grid.
			gcBTHB.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(row, 1, row, 2));
			gcBTHB[row, 1].CellType = "Static";
			gcBTHB[row, 1].HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
			gcBTHB[row, 1].BackColor = System.Drawing.SystemColors.Control;
			gcBTHB[row, 1].Font.Bold = true;
			gcBTHB[row, 1].Text = header;
			gcBTHB[row,1].Borders.Left = new GridBorder(GridBorderStyle.Solid);
			gcBTHB[row,1].Borders.Right = new GridBorder(GridBorderStyle.Solid);
			gcBTHB[row,1].Borders.Top = new GridBorder(GridBorderStyle.Solid);
			gcBTHB[row,1].Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
		}

		private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			// The read goes ahead only when FormUtilities.VerifyRefresh returns true.
			if(FormUtilities.VerifyRefresh(nodeCoreController)==true)
			{
				m_controller.Read(e.currentNode, e.currentCore);
				nodeCoreController.WriteChangeEnabled = false;
				
				// resize the columns if column 2 is not properly resized

				if(this.gcBTHB.ColWidths[2]<=75)
				{
					gcBTHB.ColWidths.ResizeToFit(GridRangeInfo.Cells(2,2,2,2));
					gcBTHB.RowHeights.ResizeToFit(GridRangeInfo.Cols(1,2));
				}
			}
		}

		private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			// After a write nothing is pending, so Write Changes is turned off. The other write
			// handlers below do the same thing with a wider scope.
			m_controller.WriteChanges(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAll(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			// This scope covers all cores of the current node, and the node and core are passed to
			// the controller.
			m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteToAllCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			// This scope covers every node and core, starting from the selected pair.
			m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteToAllNodesCores(e.currentNode, e.currentCore);
			nodeCoreController.WriteChangeEnabled = false;
		}

		/// <summary>
		/// This handles both AllNodesSelected and AllCoresSelected. The grid shows no values
		/// because it can display only one pair.
		/// </summary>
		private void nodeCoreController_AllNodesOrCoresSelected(object sender, HDTFeatureControllerArgs e)
		{
			gcBTHB.SetViewState(HDTGridState.NOT_APPLICABLE);
		}

		private void miLoad_Click(object sender, EventArgs e)
		{
			LoadFormData();
		}

		private void miSaveAs_Click(object sender, EventArgs e)
		{
			SaveFormAs();
		}

		private void gcBTHB_OnDisplayTypeChanged(HDTGridControl sender)
		{
			// resize the columns
			gcBTHB.ColWidths[1] = 175;
			gcBTHB.ColWidths.ResizeToFit(GridRangeInfo.Cells(2,2,2,2));
			gcBTHB.RowHeights.ResizeToFit(GridRangeInfo.Cols(1,2));

		}

		private void OnSingleStep(object sender, JTagArgs e)
		{
			if( PropertyPage.GetBool(FeatureNames.BTHBControlForm, "Refresh sync with Single Step") )
			{
				// With this option on, every single step reads every core of every node, not only
				// the one on display.
				for(int i=0; i<Platform.Current.Count; ++i)
				{
					for(int j=0; j<Platform.Current[i].Count; ++j)
					{
						m_controller.Read(i, j);
					}
				}
				nodeCoreController.WriteChangeEnabled = false;
			}
		}

		private void OnDBReadyChanged(DBReadyState state)
		{
			// f means read cores whose DB-ready flag is true, and b means read cores whose flag is
			// false. For example, with only b set, only cores whose DBReadyState is false are
			// read.
			bool f = PropertyPage.GetBool(FeatureNames.BTHBControlForm, "Refresh sync with HDT On");
			bool b = PropertyPage.GetBool(FeatureNames.BTHBControlForm, "Refresh sync with HDT Off");
			if(f || b)
			{
				for(int i=0; i<Platform.Current.Count; ++i)
				{
					for(int j=0; j<Platform.Current[i].Count; ++j)
					{
						if(( Platform.Current[i,j].DBReadyState==true && f==true) || ( Platform.Current[i,j].DBReadyState==false && b==true))
						{
							m_controller.Read(i, j);
							nodeCoreController.WriteChangeEnabled = false;
						}
					}
				}
			}
		}

		private void OnDataChanged(HDTGridObject gridObject, System.EventArgs e)
		{
			// This fires from the grid objects subscribed during a rebuild, so any edit makes
			// Write Changes available again.
			nodeCoreController.WriteChangeEnabled= true;
		}

		#region IHDTForm Members

		public void DisableControls()
		{
			// Starting at index 2 disables Save As and the separator, while Setup For CodeFlow and
			// Load stay enabled.
			for(int i=2; i<cmBTHB.MenuItems.Count; ++i)
			{
				cmBTHB.MenuItems[i].Enabled = false;
			}
		}

		#endregion

		#region ISaveToPerl Members

		/// <summary>
		/// Persists the form data value using Perl Save Code
		/// </summary>
		/// <param name="streamWriter"></param>
		public void SaveToPerlWriteAll(StreamWriter streamWriter)
		{
			// This writes the Perl code for the selected node and core only.
			m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), streamWriter, false);
		}

		#endregion

		protected override bool ProcessDialogChar(char charCode)
		{
			// Mnemonics are checked first so that shortcut characters in menus are handled before
			// the default dialog processing.
			if(ProcessMnemonic(charCode)==true)
			{
				return true;
			}
			return base.ProcessDialogChar (charCode);
		
		}

		private void miSetupCodeFlow_Click(object sender, EventArgs e)
		{
			m_controller.SetupForCodeFlow(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore());
		}

		private void cmBTHB_Popup(object sender, EventArgs e)
		{
			// Code-flow setup works on one node and core, so it is unavailable in all-nodes or
			// all-cores mode.
			miSetupCodeFlow.Enabled = !nodeCoreController.AllNodesOrCoresSelected;
		}
		public LANLETRA.HDT.HDTLib.HDTFeatureController HDTFeatureController
		{
			get
			{
				return this.nodeCoreController;
			}
		}

		private void FrmBTHBControl_Closed(object sender, System.EventArgs e)
		{
			// Removing a new delegate works because delegates compare equal by target and method.
			// Without these removals, the static events would keep calling this closed form.
			JTagLib.Current.OnSingleStep-=new JTagLib.JTagDelegate(OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll-=new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
			
			m_controller.Dispose();
		}
	}
}
