/*
 * Shows the HT memory map registers of one HT node in tabbed grids. The constructor builds the
 * grids and then sets up the node selector. Choosing a node fills the grids with the controller's
 * field objects for that node. Read, Write and Write All pass the controller the tap node from the
 * property page and the selected HT node, then disable write-changes. Field edits turn that button
 * back on from the controller's dirty count, and Save As writes the selected node's map as text.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.HTMemoryMap
{
	/// <summary>
	/// The HT memory map of one HT node: a grid per register set of the controller (DRAM, MMIO and
	/// PCI I/O base/limit pairs, one row a pair, and the DRAM hole), columns the register fields.
	/// </summary>
	public class FrmHTMemoryMap : Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTFeatureController
	{
		#region Private Data Members
		/// <summary>
		/// The index of each title is the grid number g passed to the controller, and index 3 is
		/// the DRAM hole. Its tab is left out when the controller reports no hole, but its grid is
		/// still built and filled.
		/// </summary>
		private static readonly string[] m_gridTitles = { "DRAM Base/Limit", "MMIO Base/Limit", "PCI I/O Base/Limit", "DRAM Hole" };
		private string m_featureName;
		private HTMemoryMapController m_controller;
		private HDTGridControl[] m_grids;
		private HDTFeatureController fcMemoryMap;
		private TabControl tabGrids;
		private ContextMenu ctxtMemoryMap;
		private MenuItem menuItem_SaveAs;
		#endregion

		public FrmHTMemoryMap(string featureName, HTMemoryMapController controller)
		{
			m_featureName = featureName;
			// The controller must be set before InitializeComponent, which reads DRAMHoleExists.
			m_controller = controller;
			InitializeComponent();

			// fcMemoryMap exists only once InitializeComponent has run.
			fcMemoryMap.NodePrefix = HTTraceUtilities.HTNODE_STRING;
			fcMemoryMap.ShowAllNodeAllCoreOption = false;
			fcMemoryMap.InitializeNodeCore(Platform.Current.CoresPerNode);
			fcMemoryMap.WriteChangeEnabled = false;
		}

		private void InitializeComponent()
		{
			this.ctxtMemoryMap = new ContextMenu();
			this.menuItem_SaveAs = new MenuItem("Save As...", new EventHandler(this.menuItem_SaveAs_Click));
			this.ctxtMemoryMap.MenuItems.Add(this.menuItem_SaveAs);

			this.tabGrids = new TabControl();
			this.tabGrids.Dock = DockStyle.Fill;

			m_grids = new HDTGridControl[m_gridTitles.Length];
			for (int i = 0; i < m_gridTitles.Length; i++)
			{
				m_grids[i] = new HDTGridControl();
				m_grids[i].Name = "gcMemoryMap" + i;
				m_grids[i].Dock = DockStyle.Fill;
				m_grids[i].Properties.RowHeaders = false;
				m_grids[i].Properties.BackgroundColor = SystemColors.ControlLight;
				m_grids[i].ContextMenu = this.ctxtMemoryMap;
				TabPage page = new TabPage(m_gridTitles[i]);
				page.Controls.Add(m_grids[i]);
				if (i != 3 || m_controller.DRAMHoleExists)
					this.tabGrids.TabPages.Add(page);
			}

			this.fcMemoryMap = new HDTFeatureController();
			this.fcMemoryMap.Dock = DockStyle.Bottom;
			this.fcMemoryMap.NodesVisible = true;
			this.fcMemoryMap.CoresVisible = false;
			this.fcMemoryMap.ButtonsVisible = true;
			this.fcMemoryMap.ReadClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcMemoryMap_ReadClick);
			this.fcMemoryMap.WriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcMemoryMap_WriteClick);
			this.fcMemoryMap.WriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcMemoryMap_WriteAllClick);
			this.fcMemoryMap.SelectedNodeCoreChanged += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcMemoryMap_SelectedNodeCoreChanged);

			this.ClientSize = new Size(700, 500);
			this.ContextMenu = this.ctxtMemoryMap;
			this.Controls.Add(this.tabGrids);
			this.Controls.Add(this.fcMemoryMap);
			this.Name = "FrmHTMemoryMap";
			this.Text = "HT Memory Map";
		}

		/// <summary>
		/// The tap node the registers are accessed through
		/// </summary>
		public int NodeNumber
		{
			// The tap node is read from the property page on every access, so each Read or Write
			// uses the current setting.
			get { return PropertyPage.GetNode(m_featureName, "Open with Node"); }
		}

		/// <summary>
		/// Puts the field objects of one HT node into the grids
		/// </summary>
		private void FillGrids(int htNode)
		{
			for (int g = 0; g < m_grids.Length; g++)
			{
				HDTGridControl grid = m_grids[g];
				int rows = m_controller.GetGridRegisters(g);
				int cols = m_controller.GetGridSubs(g);

				// Row 0 holds the field names, and register r goes to grid row r + 1 and field c
				// to column c + 1. For example, 3 registers of 2 fields fill rows 1 to 3 and
				// columns 1 to 2.
				grid.RowCount = rows;
				grid.ColCount = cols;
				for (int r = 0; r < rows; r++)
				{
					for (int c = 0; c < cols; c++)
					{
						HDTGridTextBoxObject field = m_controller.GetHDTView(htNode, r, c, g);
						if (field != null)
						{
							// Every non-null field in a column writes its name to the header, so
							// the last one written stands.
							grid[0, c + 1].Text = field.Name;
							grid.AddHDTGridObject(r + 1, c + 1, field);
							// Removing the handler before adding it keeps a refill of the same
							// field object from subscribing twice. Removing a handler that was
							// never attached does nothing.
							field.OnDataChanged -= new HDTGridObject.DataChangedDelegate(Field_OnDataChanged);
							field.OnDataChanged += new HDTGridObject.DataChangedDelegate(Field_OnDataChanged);
						}
					}
				}
				FormUtilities.ResizeAllColumns(grid, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
			}
		}

		#region Feature Controller Event Receivers
		private void fcMemoryMap_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// Write-changes follows the dirty count of the newly selected node.
			FillGrids(e.currentNode);
			fcMemoryMap.WriteChangeEnabled = m_controller.DirtyCount(e.currentNode) > 0;
		}

		private void fcMemoryMap_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			// Refresh repaints the grids with the values just read.
			m_controller.Read(NodeNumber, e.currentNode);
			fcMemoryMap.WriteChangeEnabled = false;
			Refresh();
		}

		private void fcMemoryMap_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			// Nothing edited on this node: nothing to write.
			if (m_controller.DirtyCount(e.currentNode) > 0)
			{
				m_controller.WriteChanges(NodeNumber, e.currentNode);
			}
			// Write-changes is disabled even when nothing was dirty.
			fcMemoryMap.WriteChangeEnabled = false;
			Refresh();
		}

		private void fcMemoryMap_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAll(NodeNumber, e.currentNode);
			fcMemoryMap.WriteChangeEnabled = false;
			Refresh();
		}

		private void Field_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			// Uses the selected node, whichever field raised the event.
			fcMemoryMap.WriteChangeEnabled = m_controller.DirtyCount(fcMemoryMap.GetSelectedNode()) > 0;
		}
		#endregion

		#region IHDTForm, IHDTPrintable, IHDTFeatureController
		public FormDataObject FormData
		{
			get
			{
				FormDataObject data = new FormDataObject(m_featureName, this.Name);
				data.ControllerData = m_controller.ControllerData;
				return data;
			}
			set
			{
				// The controller's state is restored first, so the refill shows the restored
				// values.
				m_controller.ControllerData = value.ControllerData;
				FillGrids(fcMemoryMap.GetSelectedNode());
			}
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return null;
		}

		public HDTFeatureController HDTFeatureController
		{
			get { return fcMemoryMap; }
		}
		#endregion

		#region IHDTSaveable
		public bool SaveEnabled()
		{
			return false;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveForm()
		{
		}

		public void LoadFormData()
		{
		}

		public void SaveFormAs()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Text File (*.txt)|*.txt";

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				SaveToTextFile(saveFileDialog.FileName);
			}
		}

		/// <summary>
		/// Writes the memory map of the selected HT node as text
		/// </summary>
		public bool SaveToTextFile(string fileName)
		{
			// The using block disposes the writer, closing the file even if the controller throws;
			// the result is the controller's.
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				return m_controller.SaveToTextFile(fcMemoryMap.GetSelectedNode(), writer);
			}
		}

		private void menuItem_SaveAs_Click(object sender, EventArgs e)
		{
			SaveFormAs();
		}
		#endregion
	}
}
