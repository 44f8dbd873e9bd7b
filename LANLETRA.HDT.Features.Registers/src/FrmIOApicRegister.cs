/*
 * Shows I/O APIC registers in a form. The user types a hex base address into a one-row input grid.
 * A Read click passes that address, with the selected node and core, to the controller, runs the
 * base read, and refills the grids. Grid 1 shows list-type register views as name, address and
 * value rows, and grid 2 packs ten consecutive table-view entries into each row. Setting FormData
 * restores saved controller data and makes the form either writable or read-only, depending on the
 * controller's reader mode.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.Registers
{
	public class FrmIOApicRegister : FrmRegister, IHDTInitialize
	{
		/// <summary>
		/// Default base address, which InitializeForm replaces; InitializeHeaderGrid shows it in
		/// the input cell as hex.
		/// </summary>
		private ulong m_ioRegSel = 0xFEC00000;
		private IOApicRegisterController m_ioApicRegisterController;
		/// <summary>
		/// Assigned only in Init, and UpdateGridData reads it, so Init has to run before any grid
		/// update.
		/// </summary>
		private RegisterController m_controller;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Stays false until a Read click or a FormData set; while it is false, UpdateGridData
		/// fills grid 1 only.
		/// </summary>
		private bool m_refresh = false;

		public FrmIOApicRegister(string featureName, IOApicRegisterController controller)
			: base(featureName, controller)
		{
			InitializeComponent();
			this.featureName = featureName;
			m_ioApicRegisterController = controller;
			hdtFeatureController1.NodesVisible = false;
			hdtFeatureController1.CoresVisible = false;
		}

		#region IHDTInitialize Members

		public void InitializeForm(ArrayList objects)
		{
			// Only a single argument is used, parsed as hex, so "FEC00000" gives 0xFEC00000; any
			// other count leaves the base address as it was.
			if (objects.Count == 1)
			{
				m_ioRegSel = Convert.ToUInt64(objects[0].ToString(), 16);
				m_ioApicRegisterController.SetBaseAddress(m_ioRegSel, hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
				InitializeHeaderGrid();
			}
		}
		#endregion

		protected override void Init(string featureName, RegisterController controller)
		{
			m_controller = controller;
			base.Init(featureName, controller);
			InitializeHeaderGrid();
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Height = 75;
			// Column 0 is the row header; hiding columns 2 and 3 also hides the address and the
			// first value entry of each table row.
			hdtGridControl2.HideCols[0] = true;
			hdtGridControl2.HideCols[2] = true;
			hdtGridControl2.HideCols[3] = true;
		}

		private void InitializeHeaderGrid()
		{
			panelInput.Visible = true;
			hdtGridControlInput.Visible = true;
			hdtGridControlInput.RowCount = 1;
			hdtGridControlInput.ColCount = 2;
			// Hiding the row-header column leaves only the Name and Address columns visible.
			hdtGridControlInput.HideCols[0] = true;
			hdtGridControlInput[0, 1].Text = "Name";
			hdtGridControlInput[0, 2].Text = "Address";
			hdtGridControlInput[1, 1].CellType = "Static";
			hdtGridControlInput[1, 1].BackColor = SystemColors.Control;
			hdtGridControlInput[1, 1].Text = "Base Address";

			// The mask allows eight hex characters, pads with '0' and shows no prompt characters.
			GridStyleInfo style = new GridStyleInfo();
			style.CellType = "MaskEdit";
			style.MaskEdit.Mask = "XXXXXXXX";
			style.CellValue = m_ioRegSel.ToString("X");
			style.MaskEdit.PaddingCharacter = '0';
			style.MaskEdit.PassivePromptCharacter = (char)0;
			style.MaskEdit.PromptCharacter = (char)0;
			style.MaxLength = 8;
			hdtGridControlInput[1, 2] = style;

			ResizeGrid();
		}

		protected override void UpdateGridData(int node, int core)
		{
			if (m_controller.groupsInfo1 != null)
			{
				// Grid rows start at 1 because row 0 is the header, so row i shows view entry i -
				// 1.
				for (int i = 1; i <= m_controller.groupsInfo1.view[node][core].Length; i++)
				{
					HDTGridTextBoxObject field = m_controller.GetHDTView(node, core, i - 1, 1) as HDTGridTextBoxObject;
					if (m_controller.groupsInfo1.type == REG_VIEW_TYPE.VIEW_LIST)
					{
						// An entry that is not an HDTGridTextBoxObject becomes a grey, read-only
						// static row.
						if (field == null)
						{
							hdtGridControl1[i, 1].CellType = "Static";
							hdtGridControl1[i, 1].BackColor = SystemColors.Control;
							hdtGridControl1[i, 2].CellType = "Static";
							hdtGridControl1[i, 2].BackColor = SystemColors.Control;
							hdtGridControl1[i, 3].CellType = "Static";
							hdtGridControl1[i, 3].BackColor = SystemColors.Control;
							hdtGridControl1[i, 1].ReadOnly = true;
							hdtGridControl1[i, 2].ReadOnly = true;
							hdtGridControl1[i, 3].ReadOnly = true;
						}
						else
						{
							hdtGridControl1[i, 1].CellType = "Header";
							hdtGridControl1[i, 1].BackColor = SystemColors.Control;
							hdtGridControl1[i, 1].Text = field.Name;
							hdtGridControl1[i, 1].ReadOnly = true;

							hdtGridControl1[i, 2].CellType = "Header";
							hdtGridControl1[i, 2].BackColor = SystemColors.Control;
							hdtGridControl1[i, 2].Text = field.Address;
							hdtGridControl1[i, 2].ReadOnly = true;

							hdtGridControl1.AddHDTGridObject(i, 3, field);
						}
					}
				}
			}

			if (m_refresh == true)
			{
				if (m_controller.groupsInfo2 != null)
				{
					int r = 0;//row index
					// Used as the row count when there is no IOApic controller.
					int total = 0x100;// default value 256

					if (m_ioApicRegisterController != null)
						total = m_ioApicRegisterController.TotalRows;
					hdtGridControl2.RowCount = total;
					// Each filled row uses ten view entries: entry i - 1 goes in column 3 and
					// entries i to i + 8 go in columns 4 to 12. The i += 9 plus the loop's own
					// increment then moves on by ten, so i = 1 fills row 1 from entries 0 to 9 and
					// i = 11 fills row 2 from entries 10 to 19. A null entry uses up only one
					// index but still advances r.
					for (int i = 1; i <= (total * 10); i++)
					{
						r++;
						HDTGridTextBoxObject field = m_controller.GetHDTView(node, core, i - 1, 2) as HDTGridTextBoxObject;
						if (m_controller.groupsInfo2.type == REG_VIEW_TYPE.VIEW_TABLE)
						{
							if (field == null)
							{
								hdtGridControl2[r, 1].CellType = "Static";
								hdtGridControl2[r, 1].BackColor = SystemColors.Control;
								hdtGridControl2[r, 2].CellType = "Static";
								hdtGridControl2[r, 2].BackColor = SystemColors.Control;
								hdtGridControl2[r, 3].CellType = "Static";
								hdtGridControl2[r, 3].BackColor = SystemColors.Control;
								hdtGridControl2[r, 1].ReadOnly = true;
								hdtGridControl2[r, 2].ReadOnly = true;
								hdtGridControl2[r, 3].ReadOnly = true;
							}
							else
							{
								hdtGridControl2[r, 1].CellType = "Header";
								hdtGridControl2[r, 1].BackColor = SystemColors.Control;
								hdtGridControl2[r, 1].Text = field.Name;
								hdtGridControl2[r, 1].ReadOnly = true;

								hdtGridControl2[r, 2].ReadOnly = false;
								hdtGridControl2[r, 2].CellType = "Header";
								hdtGridControl2[r, 2].BackColor = SystemColors.Control;
								hdtGridControl2[r, 2].Text = field.Address;
                                hdtGridControl2.AddHDTGridObject(r, 3, field);
								for (int j = 1; j < 10; j++)
								{
									field = m_controller.GetHDTView(node, core, i - 1 + j, 2) as HDTGridTextBoxObject;
									// Editing one of these cells enables Write Change through
									// gridObjectField_OnDataChanged.
									field.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridObjectField_OnDataChanged);
									hdtGridControl2.AddHDTGridObject(r, j + 3, field);
								}

								i += 9;

							}
						}
					}
				}

				ResizeGrid();
			}
		}

		private void ResizeGrid()
		{
			FormUtilities.ResizeAllColumns(hdtGridControlInput, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(hdtGridControl1, GridResizeToFitOptions.IncludeHeaders);
			FormUtilities.ResizeAllColumns(hdtGridControl2, GridResizeToFitOptions.IncludeHeaders);
		}

		private void gridObjectField_OnDataChanged(HDTGridObject gridObject, System.EventArgs e)
		{
			// In reader mode no write is offered, so edits leave Write Change as it is.
			if (!m_ioApicRegisterController.ReaderMode)
				hdtFeatureController1.WriteChangeEnabled = true;
		}

		protected override void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			// The address has to be set before the base read so that the read uses it; text that
			// is not hex makes Convert throw before any read.
			m_ioApicRegisterController.SetBaseAddress(Convert.ToUInt64(hdtGridControlInput[1, 2].Text, 16), hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());

			base.hdtFeatureController1_ReadClick(sender, e);
			// The flag is set after the read so that grid 2 is filled with the newly read data;
			// the grids are always refreshed for node 0, core 0.
			m_refresh = true;
			UpdateGridData(0, 0);
		}

		public override FormDataObject FormData
		{
			set
			{
				// If the value is null or not RegisterData, nothing is restored, but the grids are
				// still refreshed below.
				if (value != null && value is RegisterData)
				{
					RegisterData data = value as RegisterData;
					m_ioApicRegisterController.ControllerData = data.ControllerData as IOApicRegisterController.IOApicRegisterControllerData;
					if (!m_ioApicRegisterController.ReaderMode)
					{
						hdtFeatureController1.WriteAllEnabled = true;
						hdtFeatureController1.WriteChangeEnabled = true;
						menuItem1Save.Enabled = true;
						if (CellInDirtyState())
							hdtFeatureController1.WriteChangeEnabled = true;
					}
					else
					{
						// Reader mode rebuilds the form from the saved feature and node/core
						// count, then turns off every read, write and refresh control.
						Init(data.feature, m_ioApicRegisterController);
						hdtFeatureController1.InitializeNodeCore(m_ioApicRegisterController.CoresPerNode);
						hdtFeatureController1.ButtonsEnabled = false;
						hdtFeatureController1.WriteAllEnabled = false;
						hdtFeatureController1.WriteChangeEnabled = false;
						hdtFeatureController1.RefreshEnabled = false;
					}
				}
				m_refresh = true;
				UpdateGridData(0, 0);
				// The input cell shows the controller's base address in hex after the load.
				hdtGridControlInput[1, 2].Text = m_ioApicRegisterController.BaseAddress.ToString("X");
			}
			get
			{
				// Wraps the controller's current data so that it can be saved and later restored
				// through the setter.
				RegisterData data = new RegisterData(this);
				data.ControllerData = m_ioApicRegisterController.ControllerData;
				return data;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components before the base form cleanup.
			if (disposing && components != null)
			{
				components.Dispose();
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
