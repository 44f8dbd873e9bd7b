/*
 * A modal property editor for features, opened through the static ShowProperties. The tree lists
 * feature groups and their features from HDTFeatures.featureList, keeping only those the shared
 * property reader reports, and puts a "General" node first. Selecting a node loads that node's
 * properties into a two-column grid. Each row has a name cell tagged with its Property object and
 * an editor cell chosen by GuiType. Before the selection moves, and before Apply or OK save, edits
 * are copied from the grid back into the tagged Property objects, and then the reader's Save is
 * called.
 */
using System ;
using System.Drawing ;
using System.Collections ;
using System.ComponentModel ;
using System.Windows.Forms ;
using System.Collections.Specialized;
using LANLETRA.HDT.Functions;
using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.HDTApplication
{
	/// <summary>
	/// Summary description for FrmProperty.
	/// </summary>

	public class FrmProperty : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView tvFeatures;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Button butDefault;
		private System.Windows.Forms.Button butApply;
		private System.Windows.Forms.Button butOK;
		private System.Windows.Forms.Button butCancel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelGrid;
        private Syncfusion.Windows.Forms.Grid.GridControl gcProperties;
		private System.Windows.Forms.Panel panelSelector;

		/// <summary>
		/// Shared reader from PropertyPage.Properties that lists features and their properties. The
		/// Property objects taken from it are edited in place before Save is called on it.
		/// </summary>
		private LANLETRA.HDT.Functions.HDTProperties.PropertyPage m_reader;


		/// <summary>
		/// Private, so ShowProperties is the only way to open the dialog. The controls must exist
		/// and m_reader must be set before FillTreeView runs, because FillTreeView reads both.
		/// </summary>
		private FrmProperty(string featureName)
		{
			InitializeComponent();
			m_reader = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.Properties;
			// Column 0 is the grid's row-header column, so only the name column (1) and the value
			// column (2) are shown, with captions in row 0.
			gcProperties.HideCols[0] = true;
			gcProperties[0, 1].Text = "Name";
			gcProperties[0, 2].Text = "Value";
			FillTreeView(featureName);
			// The tree is empty only when the reader reports no features, because FillTreeView
			// then returns before adding "General". In that case Default, Apply and OK cannot be
			// used.
			if (tvFeatures.Nodes.Count <= 0)
			{
				EnableAllButtons = false;
			}
            SetToolTip();		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmProperty));
			this.tvFeatures = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panelBottom = new System.Windows.Forms.Panel();
			this.butCancel = new System.Windows.Forms.Button();
			this.butOK = new System.Windows.Forms.Button();
			this.butApply = new System.Windows.Forms.Button();
			this.butDefault = new System.Windows.Forms.Button();
            this.gcProperties = new Syncfusion.Windows.Forms.Grid.GridControl();
			this.panelGrid = new System.Windows.Forms.Panel();
			this.panelSelector = new System.Windows.Forms.Panel();
			this.panelBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcProperties)).BeginInit();
			this.panelGrid.SuspendLayout();
			this.panelSelector.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvFeatures
			// 
			this.tvFeatures.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvFeatures.ImageIndex = 2;
			this.tvFeatures.ImageList = this.imageList1;
			this.tvFeatures.Location = new System.Drawing.Point(8, 8);
			this.tvFeatures.Name = "tvFeatures";
			this.tvFeatures.Size = new System.Drawing.Size(176, 287);
			this.tvFeatures.Sorted = true;
			this.tvFeatures.TabIndex = 0;
			this.tvFeatures.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFeatures_AfterSelect);
			this.tvFeatures.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvFeatures_BeforeSelect);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.butCancel);
			this.panelBottom.Controls.Add(this.butOK);
			this.panelBottom.Controls.Add(this.butApply);
			this.panelBottom.Controls.Add(this.butDefault);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 303);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(538, 24);
			this.panelBottom.TabIndex = 1;
			// 
			// butCancel
			// 
			this.butCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.Location = new System.Drawing.Point(450, 3);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(75, 20);
			this.butCancel.TabIndex = 3;
			this.butCancel.Text = "Cancel";
			// 
			// butOK
			// 
			this.butOK.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.butOK.Location = new System.Drawing.Point(370, 3);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(75, 20);
			this.butOK.TabIndex = 2;
			this.butOK.Text = "OK";
			this.butOK.Click += new System.EventHandler(this.butOK_Click);
			// 
			// butApply
			// 
			this.butApply.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.butApply.Location = new System.Drawing.Point(290, 3);
			this.butApply.Name = "butApply";
			this.butApply.Size = new System.Drawing.Size(75, 20);
			this.butApply.TabIndex = 1;
			this.butApply.Text = "Apply";
			this.butApply.Click += new System.EventHandler(this.butApply_Click);
			// 
			// butDefault
			// 
			this.butDefault.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.butDefault.Location = new System.Drawing.Point(210, 3);
			this.butDefault.Name = "butDefault";
			this.butDefault.Size = new System.Drawing.Size(75, 20);
			this.butDefault.TabIndex = 0;
			this.butDefault.Text = "Default";
			this.butDefault.Click += new System.EventHandler(this.butDefault_Click);
			// 
			// gcProperties
			// 
            this.gcProperties.ColCount = 2;
			this.gcProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcProperties.HorizontalThumbTrack = true;
			this.gcProperties.Location = new System.Drawing.Point(0, 0);
            this.gcProperties.Name = "gcProperties";
            this.gcProperties.RowCount = 0;
			this.gcProperties.Size = new System.Drawing.Size(346, 303);
            this.gcProperties.TabIndex = 0;
            this.gcProperties.Text = "gridControl1";
            this.gcProperties.VerticalThumbTrack = true;
			// 
			// panelGrid
			// 
            this.panelGrid.Controls.Add(this.gcProperties);
			this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGrid.Location = new System.Drawing.Point(192, 0);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(346, 303);
			this.panelGrid.TabIndex = 2;
			// 
			// panelSelector
			// 
			this.panelSelector.Controls.Add(this.tvFeatures);
			this.panelSelector.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelSelector.Location = new System.Drawing.Point(0, 0);
			this.panelSelector.Name = "panelSelector";
			this.panelSelector.Size = new System.Drawing.Size(192, 303);
			this.panelSelector.TabIndex = 3;
			// 
			// FrmProperty
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(538, 327);
			this.Controls.Add(this.panelGrid);
			this.Controls.Add(this.panelSelector);
			this.Controls.Add(this.panelBottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmProperty";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Property Page";
			this.panelBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcProperties)).EndInit();
			this.panelGrid.ResumeLayout(false);
			this.panelSelector.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Delays are in milliseconds: a tip appears after 1 s, hides after 3 s, and reappears
		/// after 0.5 s when moving between buttons.
		/// </summary>
		private void SetToolTip()
		{
			ToolTip ttip = new ToolTip();
			ttip.AutoPopDelay = 3000;
			ttip.InitialDelay = 1000;
			ttip.ReshowDelay = 500;
			ttip.ShowAlways = true;
			
			ttip.SetToolTip(butDefault, 
				"Retains the default values for the Selected Feature");
			ttip.SetToolTip(butApply, 
				"Saves all feature properties");
			ttip.SetToolTip(butOK,
				"Saves all feature properties");
		}

		/// <summary>
		/// Walks the values and keys of featureList with two enumerators that must stay in step.
		/// The key enumerator is advanced once before the loop and once at the end of every pass,
		/// both when a feature is skipped and when it is added. Example: A in group "X", B with an
		/// empty group, C in group "X", and the reader reporting A and C, gives General, then X
		/// with children A and C.
		/// </summary>
		private void FillTreeView(string selectedFeature)
		{
			ArrayList features = m_reader.GetFeatures();
			if ((features == null) || (features.Count <= 0))
			{
				return;
			}
			IEnumerator featureInfoEnumerator = HDTFeatures.featureList.Values.GetEnumerator();
			IEnumerator featureInfoEnumeratorKeys = HDTFeatures.featureList.Keys.GetEnumerator();
			featureInfoEnumeratorKeys.MoveNext();
			while (featureInfoEnumerator.MoveNext())
			{
				FeatureInfo fi = featureInfoEnumerator.Current as FeatureInfo;

				if ((fi.featureGroup == string.Empty) || (!features.Contains(
					featureInfoEnumeratorKeys.Current as string)))
				{
					featureInfoEnumeratorKeys.MoveNext();
					continue;
				}
				// Group nodes are created the first time a group is met and are reused for later
				// features of the same group.
				TreeNode tnGroup = FindGroupNode(fi.featureGroup);
				if (tnGroup == null)
				{
					tnGroup = new TreeNode(fi.featureGroup);
					tvFeatures.Nodes.Add(tnGroup);
				}
				TreeNode tnChild = new TreeNode(featureInfoEnumeratorKeys.Current as string);
				tnGroup.Nodes.Add(tnChild);
				// Preselects the feature the caller asked for, when it passes the filter above.
				if (selectedFeature == (featureInfoEnumeratorKeys.Current as string))
				{
					tvFeatures.SelectedNode = tnChild;
				}
				featureInfoEnumeratorKeys.MoveNext();
			}
			// Sorting stays on while groups and features are added, so they appear alphabetically.
			// It is turned off before "General" is inserted so that node stays at index 0.
			tvFeatures.Sorted = false;
			TreeNode tnGeneral = new TreeNode("General");
			tvFeatures.Nodes.Insert(0, tnGeneral);
		}

		/// <summary>
		/// Searches only the top-level nodes, by exact text, and returns null when no group has
		/// that name.
		/// </summary>
		private TreeNode FindGroupNode(string groupName)
		{
			IEnumerator tnEnumerator = tvFeatures.Nodes.GetEnumerator();
			while(tnEnumerator.MoveNext())
			{
				TreeNode tn = tnEnumerator.Current as TreeNode;
				if (tn.Text == groupName)
				{
					return tn;
				}
			}
			return null;
		}

		private bool EnableAllButtons
		{
			set
			{
				butDefault.Enabled = value;
				butApply.Enabled = value;
				butOK.Enabled = value;
			}
		}

		/// <summary>
		/// Copies the current grid edits into their Property objects before AfterSelect clears the
		/// grid for the new node. Without this, edits are lost when switching nodes. They reach
		/// storage only on Apply, OK or Default.
		/// </summary>
		private void tvFeatures_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			GetDataFromControls();
		}

		/// <summary>
		/// Reads each row's editor cell back into the Property stored in that row's name-cell Tag.
		/// Rows without a tag are skipped, and so are cell types not handled below.
		/// </summary>
		private void GetDataFromControls()
		{
            gcProperties.RefreshRange(gcProperties.CurrentCell.RangeInfo, true);
            for (int i = 1; i <= gcProperties.RowCount; i++)
			{
				if (gcProperties[i, 1].Tag != null)
				{
					HDTProperties.Property p 
						= gcProperties[i, 1].Tag as HDTProperties.Property;

					// Writes back only when the name cell still shows that property's name.
					if (gcProperties[i, 1].Text == p.Name)
					{
                        if (gcProperties[i, 2].CellType == "TextBox")
                        {
                            p.Value = gcProperties[i, 2].Text;
                        }

                        else if (gcProperties[i, 2].CellType == "CheckBox")
                        {
                            // The cell holds a bool, so the stored value becomes "True" or
                            // "False".
                            p.Value = gcProperties[i, 2].CellValue.ToString();
                        }
                        else if (gcProperties[i, 2].CellType == "ComboBox")
                        {
                            p.Value = gcProperties[i, 2].Text;
                        }
                        else if (gcProperties[i, 2].CellType == "ColorEdit")
                        {
                            p.Value = gcProperties[i, 2].CellValue.ToString();
                        }
                        else if ((gcProperties[i, 2].CellType == "Control") && gcProperties[i, 2].Control is Syncfusion.Windows.Forms.Tools.IntegerTextBox)
                        {
                            string tmpValue = gcProperties[i, 2].Control.Text;
                            // Group separators are stripped, so "12,345" is stored as "12345".
                            p.Value = tmpValue.Replace(",", "");
                        }
				
					}
				}
			}
		}

		private void tvFeatures_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
            // RowCount is reset to 0 first, so the grid is empty whenever the node has no property
            // list. That can happen for "General", and then Default is disabled.
            System.Collections.ArrayList list = m_reader.GetProperties(e.Node.Text);
			gcProperties.RowCount = 0;
			if (list == null)
			{
				butDefault.Enabled = false;
				return;
			}
			butDefault.Enabled = true;
			AddProperties(list, e.Node.Text);
            // Sizes columns 1 and 2 to their new contents.
            for (int i = 1; i <= gcProperties.ColCount; i++)
            {
                gcProperties.ColWidths.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col(i), Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
            }
		}
       /// <summary>
       /// Appends one grid row per property, starting at row 1. The name cell in column 1 carries
       /// the Property in its Tag for GetDataFromControls, and column 2 gets the editor for its
       /// GuiType. Only the handled cases advance row and reset col to 1.
       /// </summary>
       private void AddProperties(System.Collections.ArrayList list, string feature)
       {
           int row = 1;
           int col = 1;
           foreach (HDTProperties.Property p in list)
           {
               gcProperties.RowCount = gcProperties.RowCount + 1;
               switch (p.GuiType)
               {
                   case HDTProperties.GuiType.TEXTBOX:
                       gcProperties[row, col].Tag = p;
                       gcProperties[row, col].CellType = "Header";
                       gcProperties[row, col].BaseStyle = "Row Header";
                       gcProperties[row, col].Text = p.Name;
                       gcProperties[row, col].Font.Size = 8;
                       col = col + 1;
                       gcProperties[row, col].CellType = "TextBox";
                       gcProperties[row, col].CellValueType = typeof(string);
                       gcProperties[row, col].Text = p.Value;
                       gcProperties[row, col].Font.Size = 8;
                       col = 1; row = row + 1;
                       break;
                   case HDTProperties.GuiType.INTEGERTEXTBOX:
                       gcProperties[row, col].Tag = p;
                       gcProperties[row, col].CellType = "Header";
                       gcProperties[row, col].BaseStyle = "Row Header";
                       gcProperties[row, col].Text = p.Name;
                       gcProperties[row, col].Font.Size = 8;
                       col = col + 1;
                       gcProperties[row, col].CellType = "Control";
                       // A hosted IntegerTextBox shows an empty value as "0". MaxValue is applied
                       // only when non-empty, and Int64.Parse throws on text that is not an
                       // integer.
                       Syncfusion.Windows.Forms.Tools.IntegerTextBox tmpCtrl = new Syncfusion.Windows.Forms.Tools.IntegerTextBox();
                       tmpCtrl.IntegerValue = 0;
                       tmpCtrl.NullString = "0";
                       tmpCtrl.Text = p.Value;
                       tmpCtrl.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
                       if (!p.Enable)
                       {
                           // This control is disabled directly, which is why the disabling step
                           // below skips this type.
                           tmpCtrl.Enabled = false;
                       }
                       if (p.MaxValue != string.Empty)
                       {
                           tmpCtrl.MaxValue = Int64.Parse(p.MaxValue);
                       }
                       gcProperties[row, col].Control = tmpCtrl;
                       gcProperties[row, col].CellValueType = typeof(Int32);
                       gcProperties[row, col].Font.Size = 8;
                       col = 1; row = row + 1;
                       break;
                   case HDTProperties.GuiType.CHECKBOX:
                       gcProperties[row, col].Tag = p;
                       gcProperties[row, col].CellType = "Header";
                       gcProperties[row, col].BaseStyle = "Row Header";
                       gcProperties[row, col].Text = p.Name;
                       gcProperties[row, col].Font.Size = 8;
                       col = col + 1;
                       // Convert.ToBoolean accepts only "True" or "False" in any case, treats null
                       // as false, and throws FormatException on other text.
                       gcProperties.TableStyle.CheckBoxOptions = new Syncfusion.Windows.Forms.Grid.GridCheckBoxCellInfo("True", "False", "", false);
                       gcProperties[row, col].CellType = "CheckBox";
                       gcProperties[row, col].CellValue = Convert.ToBoolean(p.Value);
                       gcProperties[row, col].TriState = false;

                       col = 1; row = row + 1;
                       break;
                   case HDTProperties.GuiType.COMBOBOX:
                       gcProperties[row, col].Tag = p;
                       gcProperties[row, col].CellType = "Header";
                       gcProperties[row, col].BaseStyle = "Row Header";
                       gcProperties[row, col].Text = p.Name;
                       gcProperties[row, col].Font.Size = 8;
                       col = col + 1;
                       // Choices come from the property's indexer, positions 0 to Count-1.
                       // ExclusiveChoiceList limits input to those entries.
                       StringCollection tmpBuff = new StringCollection();
                       for (int i = 0; i < p.Count; i++)
                       {
                           tmpBuff.Add(p[i]);
                       }
                       gcProperties[row, col].CellType = "ComboBox";
                       gcProperties[row, col].ChoiceList = tmpBuff;
                       gcProperties[row, col].Text = p.Value;
                       gcProperties[row, col].ExclusiveChoiceList = true;
                       col = 1; row = row + 1;
                       break;
                   case HDTProperties.GuiType.COLOREDIT:
                       gcProperties[row, col].Tag = p;
                       gcProperties[row, col].CellType = "Header";
                       gcProperties[row, col].BaseStyle = "Row Header";
                       gcProperties[row, col].Text = p.Name;
                       gcProperties[row, col].Font.Size = 8;
                       col = col + 1;
                       gcProperties[row, col].CellType = "ColorEdit";
                       gcProperties[row, col].CellValue = p.Value;
                       col = 1; row = row + 1;
                       break;
                   default:
                       break;
               }
               if (!p.Enable)
               {
                   if (p.GuiType != HDTProperties.GuiType.INTEGERTEXTBOX)
                   {
                       // After each case, row has moved one past the row just filled and col is
                       // back to 1, so this addresses that row's value cell. Example: for the
                       // first property, row is 2 and col is 1, which gives cell (1, 2).
                       gcProperties[row - 1, col + 1].Enabled = false;
                   }
               }
           }
       }

		private void butApply_Click(object sender, System.EventArgs e)
		{
			SaveProperties();
		}

		/// <summary>
		/// The grid is read first so edits in the current node are included in the save.
		/// </summary>
		private void SaveProperties()
		{
			GetDataFromControls();
			m_reader.Save();
		}

		/// <summary>
		/// Resets only the selected node's properties to their Default values and saves at once,
		/// without waiting for Apply. It then rebuilds the grid so it shows the reset values.
		/// </summary>
		private void butDefault_Click(object sender, System.EventArgs e)
		{
			DialogResult result = MessageBox.Show(
				this, 
				"Do you want to retain the default values.", 
				Text, 
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);
			if (result == DialogResult.Yes)
			{
				TreeNode node = tvFeatures.SelectedNode;
				if (node == null)
				{
					return;
				}
				ArrayList list = m_reader.GetProperties(node.Text);
				if (list == null)
				{
					return;
				}
				foreach (HDTProperties.Property p in list)
				{
					p.Value = p.Default;
				}
				m_reader.Save();
				gcProperties.RowCount = 0;
				AddProperties(list, node.Text);
			}
		}

		/// <summary>
		/// Setting DialogResult closes the modal dialog after saving. Cancel closes through its
		/// designer DialogResult without calling Save.
		/// </summary>
		private void butOK_Click(object sender, System.EventArgs e)
		{
			SaveProperties();
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The form is created per call and shown modally. featureName is preselected when it
		/// appears in the tree, and the result is OK or Cancel.
		/// </summary>
		public static DialogResult ShowProperties(string featureName)
		{
			FrmProperty dlg = new FrmProperty(featureName);
			return dlg.ShowDialog();
		}
	}
}
