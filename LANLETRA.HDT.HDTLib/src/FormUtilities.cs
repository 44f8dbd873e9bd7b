using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// FormUtilities is used to save and load forms.
	/// </summary>
	public class FormUtilities
	{
		string formDataFile;
		string defaultDataFile;
		static Hashtable uniqueNameID;

		public FormUtilities(string defaultFile)
		{
			this.formDataFile = "";
			this.defaultDataFile = defaultFile;
			if( defaultFile.IndexOf(" - [") > 0 )
			{
				this.defaultDataFile = defaultFile.Substring(0, defaultFile.IndexOf(" - ["));
			}
			if( uniqueNameID == null )
			{
				uniqueNameID = new Hashtable();
			}
		}

		static public string LoadOpenFileDlg(string filter, string defFileName,
			ref int filterIdx )
		{
			string dataFile = defFileName;
			filterIdx = -1;
			OpenFileDialog openFile = new OpenFileDialog();
			openFile.Filter = filter;
			openFile.FileName = defFileName;

			if( openFile.ShowDialog() == DialogResult.OK )
			{
				dataFile = openFile.FileName;
				filterIdx = openFile.FilterIndex;
			}
			return dataFile;
		}

		/// <summary>
		/// Save and updates this.DataFile member
		/// </summary>
		/// <param name="defaultExt">default file extension</param>
		/// <param name="data">Object that can be serialized to disk</param>
		/// <returns>Success/failure</returns>
		public bool SaveFormAs(string defaultExt, object data)
		{
			bool success = false;
			SaveFileDialog saveFile = new SaveFileDialog();
			saveFile.DefaultExt = defaultExt;

			// If the name of the current file is not an empty string
			// then use it as the default name.
			if (this.formDataFile.Length > 0)
				saveFile.FileName = this.formDataFile;
			else
				saveFile.FileName = this.defaultDataFile;

			if(saveFile.ShowDialog() == DialogResult.OK )
			{
				this.formDataFile = saveFile.FileName;
				success = SaveFormData(saveFile.FileName, data);
			}
			return success;
		}

		/// <summary>
		///  If data file is provided then save to new file, otherwise save
		///  to existing file.
		/// </summary>
		public void SaveForm(string defaultExt, object data)
		{
			if (this.formDataFile.Length == 0)
			{
				SaveFormAs(defaultExt, data);
				return;
			}

			SaveFormData(this.formDataFile , data);
		}

		static public bool SaveFormData(string fileName, object data)
		{
			bool success = false;
			try
			{
				FileStream hFile = new FileStream(fileName, FileMode.Create);
				BinaryFormatter formatter = new BinaryFormatter();

				formatter.Serialize(hFile, data);
				hFile.Close();
				success = true;
			}
			catch(System.IO.IOException e)
			{
				MessageBox. Show(e.Message, "Save Error");
			}
			return success;
		}

		/// <summary>
		/// Loads data from disk and saves the filename in formDataFile as a side-effect
		/// </summary>
		public object LoadDataFile(string filter)
		{
			OpenFileDialog openFile = new OpenFileDialog();
			openFile.Filter = filter;
			object data = null;
			if(openFile.ShowDialog() == DialogResult.OK )
			{
				this.formDataFile = openFile.FileName;
				data = LoadFormData(openFile.FileName);
			}
			return data;
		}

		static public object LoadFormData(string fileName)
		{
			object data = null;
			try
			{
				FileStream hFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);

				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new FormDataBinder();
				try 
				{
					data = formatter.Deserialize(hFile);
				}
				catch(Exception de)
				{
					Logger.log.Error("Cannot Deserialize file:" + fileName);
					Logger.log.Error(de);
					data = null;
				}

				hFile.Close();
			}
			catch(System.Exception e)
			{
				MessageBox.Show(e.Message, "Load Error");
			}
			return data;
		}

		public string DataFile
		{
			get
			{
				return this.formDataFile;
			}
			set
			{
				this.formDataFile = value;
			}
		}

		/// <summary>
		/// Create a unique name for a node. Used for adding nodes
		/// to a tree. The name is composed of the name passed in
		/// plus a unique number, for example, the name passed in 
		/// might be "Target" and the name returned "Target 3"
		/// </summary>
		/// <param name="name">Desired name for the node</param>
		/// <returns>Unique name</returns>
		static public string GetUniqueName(string name)
		{
			if( uniqueNameID == null )
			{
				uniqueNameID = new Hashtable();
			}
			string uniqueName="";
			if( uniqueNameID.Contains(name) )
			{
				int id = (int)uniqueNameID[name] + 1;
				uniqueName = name + " " + id.ToString();
				uniqueNameID[name] = id;
			}
			else
			{
				uniqueNameID.Add(name,1);
				uniqueName = name + " 1";
			}
			return uniqueName;
		}

		static public void ResetUniqueHash()
		{
			uniqueNameID = new Hashtable();
		}

		static public string GetComboBoxText(object gridControl)
		{
			GridControl grid = (GridControl) gridControl;
			GridCurrentCell cell=null;
			GridCellRendererBase comboBox=null;
			string text = "";
			
			if( grid != null && grid.CurrentCell.HasCurrentCell )
			{
				cell = grid.CurrentCell;
				comboBox = cell.Renderer;
				GridStyleInfo si = grid[cell.RowIndex, cell.ColIndex];
				text = comboBox.ControlText;
				if( comboBox.HasControlText )
				{
					text = comboBox.ControlText;
				}
			}
			return text;
		} //end of function

		static public bool SetComboBoxText(object gridControl, string text)
		{
			GridControl grid = (GridControl) gridControl;
			GridCurrentCell cell=null;
			GridCellRendererBase comboBox=null;
			
			if( grid != null && grid.CurrentCell.HasCurrentCell )
			{
				cell = grid.CurrentCell;
				comboBox = cell.Renderer;
				GridStyleInfo si = grid[cell.RowIndex, cell.ColIndex];
				string newText = comboBox.ControlText;
				comboBox.ControlText = text;
			}
			else
			{
				return false;
			}
			return true;
		} //end of function

		static public int GetComboBoxIndex(object gridControl)
		{
			GridControl grid = (GridControl) gridControl;
			GridCurrentCell cell=null;
			GridComboBoxCellRenderer comboBox=null;
			
			if( grid != null && grid.CurrentCell.HasCurrentCell )
			{
				cell = grid.CurrentCell;
				comboBox = cell.Renderer as GridComboBoxCellRenderer;
				if( comboBox != null )
				{
					return comboBox.ListBoxPart.SelectedIndex;
				}
			}
			return -1;
		} //end of function

		static public bool SetComboBoxIndex(object gridControl, int index)
		{
			GridControl grid = (GridControl) gridControl;
			GridCurrentCell cell=null;
			GridComboBoxCellRenderer comboBox=null;
			
			if( grid != null && grid.CurrentCell.HasCurrentCell )
			{
				cell = grid.CurrentCell;
				comboBox = cell.Renderer as GridComboBoxCellRenderer;
				if( comboBox != null )
				{
					comboBox.ListBoxPart.SelectedIndex = index;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		} //end of function

		static public string GetHDTViewCellText(object gridControl)
		{
			GridControl grid = (GridControl) gridControl;
			GridCurrentCell cell=null;
			
			if( grid != null && grid.CurrentCell.HasCurrentCell )
			{
				cell = grid.CurrentCell;
				HDTViewCellRenderer hdtCell = cell.Renderer as HDTViewCellRenderer;
				return hdtCell.ControlText;
			}
			return "";
		} //end of function


		/// <summary>
		/// Combine grid controls into one grid control and return the control.  The rowHeaders
		/// and colHeaders arrayLists contain ArrayList objects with a list of header text for
		/// the row/col headers.  The gridControls arrayList contains GridControls with 
		/// GridCellInfo cells in them.
		/// </summary>
		/// <param name="rowHeaders">A list of ArrayLists that provide header text for the rows</param>
		/// <param name="colHeaders">A list of ArrayLists that provide header text for the cols</param>
		/// <param name="gridControls">A list of GridControl objects</param>
		/// <returns>Combined grid controls</returns>
		public static GridControl CombineGridsControls(ArrayList rowHeaders, ArrayList colHeaders, 
			ArrayList gridControls)
		{
			GridControl gridControl=new GridControl();

            int rowDelta = 1;
            gridControl.RowCount = 0;
            gridControl.ColCount = 0;

			//First calculate the total number of rows and max of columns
			foreach(GridControl curGrid in gridControls)
			{
				gridControl.RowCount += curGrid.RowCount + 1;  //+1 for title
				if( curGrid.ColCount > gridControl.ColCount )
				{
					gridControl.ColCount = curGrid.ColCount;
				}
			}
			gridControl.ColCount = gridControl.ColCount + 1; //+1 to allow for title column
			gridControl.RowCount = gridControl.RowCount + (gridControls.Count - 1); //add one for each empty row between grids
			//Now build the grid we want to return
			int i;
			for(i=0 ; i < gridControls.Count ; i++)  //loop through individual grids
			{
				GridControl curGrid = gridControls[i] as GridControl;
                for (int j = 1; j <= curGrid.ColCount; j++)  //Add col titles
                {
                    ArrayList headerList = (ArrayList)colHeaders[i];
                    gridControl[rowDelta, j + 1].Text = headerList[j - 1] as string;
                    gridControl[rowDelta, j + 1].BackColor = SystemColors.Control;
                    gridControl[rowDelta, j + 1].CellType = "Header";
                }
                for (int j = 1; j <= curGrid.RowCount; j++)  //Add row titles
                {
                    ArrayList headerList = (ArrayList)rowHeaders[i];
                    gridControl[j + rowDelta, 1].Text = headerList[j - 1] as string;
                    gridControl[j + rowDelta, 1].BackColor = SystemColors.Control;
                    gridControl[j + rowDelta, 1].CellType = "Header";
                }
				for(int j=1 ; j <= curGrid.RowCount ; j++) //Add the cells
				{
					for(int k=1 ; k <= curGrid.ColCount ; k++)
					{
						gridControl[j + rowDelta,k + 1] = curGrid[j,k]; //offset to account for 
											                            //col/row titles

					}
				}
                rowDelta = rowDelta + curGrid.RowCount + 2;  //add one for the title and one for space.
			}
			return gridControl;
		}


		public static void ReSortGrid(GridControl g)
		{
			int oldSortIndex = -1;
			if( g.CurrentCell.IsEditing )
					g.CurrentCell.EndEdit();
			GridStyleInfo newStyle = new GridStyleInfo();
			newStyle.Tag = "";

			for( int j = 1; j <= g.ColCount; j++)
			{
				if( j != oldSortIndex )
				{
					if( g[0,j].CellType == "ColumnHeaderCell" )
					{
						g[0,j].CellType="Header";
						oldSortIndex = j;
						break;
					}
				}
			}
			if( oldSortIndex == -1 ) return;

			g[0,oldSortIndex].CellType="ColumnHeaderCell";
			g.Data.SortByColumn(oldSortIndex, (ListSortDirection)g[0,oldSortIndex].Tag);
			g.Refresh();
			
			for( int i = 1; i <= g.RowCount; i++)
			{
				for( int j = 1; j <= g.ColCount; j++)
				{
					if( g[i,j].Tag is HDTGridObject )
					{
						(g[i,j].Tag as HDTGridObject).RowIndex = i;
						(g[i,j].Tag as HDTGridObject).ColIndex = j;
					}
				}
			}
		}

		public static void SortGridByColumn(GridControl g, int col)
		{
			if( g.CurrentCell.IsEditing )
				g.CurrentCell.EndEdit();
			GridStyleInfo newStyle = new GridStyleInfo();
			newStyle.Tag = "";

			for( int j = 1; j <= g.ColCount; j++)
			{
				if( j != col )
				{
					if( g[0,j].CellType == "ColumnHeaderCell" )
					{
						g[0,j].CellType="Header";
						break;
					}
				}
			}
			g[0,col].CellType="ColumnHeaderCell";
			if( g[0,col].HasTag )
			{
				if( (ListSortDirection)g[0,col].Tag == ListSortDirection.Ascending)
					g[0,col].Tag = ListSortDirection.Descending;
				else
					g[0,col].Tag = ListSortDirection.Ascending;
			}
			else
				g[0,col].Tag = ListSortDirection.Ascending;
			g.Data.SortByColumn(col, (ListSortDirection)g[0,col].Tag);
			g.Refresh();
			
			for( int i = 1; i <= g.RowCount; i++)
			{
				for( int j = 1; j <= g.ColCount; j++)
				{
					if( g[i,j].Tag is HDTGridObject )
					{
						(g[i,j].Tag as HDTGridObject).RowIndex = i;
						(g[i,j].Tag as HDTGridObject).ColIndex = j;
					}		
				}
			}
		}

		public static void Print(PrintDocument pd)
		{
			if( pd != null )
			{
				PrintDialog pgDialog = new PrintDialog();
				pgDialog.Document = pd;
				if( pgDialog.ShowDialog() == DialogResult.OK )
				{
					pd.Print();
				}
			}
		} //end of Print function

		public static bool VerifyRefresh(HDTFeatureController controller)
		{
			DialogResult answer;
			bool bRet = true;
			
			if (controller.WriteChangeEnabled)
			{
				answer = MessageBox.Show("One or more of the values has been changed.  " + 
				"Refreshing without writing will lose your changes." +
				Environment.NewLine + Environment.NewLine + 
					"Do you want to write your changes to the target computer?",
					"Refresh Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				if (answer == DialogResult.Cancel)
					bRet = false;
				else
					if (answer == DialogResult.Yes)
						controller.WriteClickAction();
			}
			return bRet;
		}

		/// <summary>
		/// All columns in the grid passed in will be compressed
		/// </summary>
		public static void ResizeAllColumns(GridControl grid, GridResizeToFitOptions fitOption)
		{
			for (int i = 0; i <= grid.ColCount; i++)
				grid.ColWidths.ResizeToFit(GridRangeInfo.Col(i), fitOption);
		}

		/// <summary>
		/// Reset all rows/columns to a size that would show all rows/columns
		/// </summary>
		public static void ResizeGridControl(GridControl grid)
		{
			ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);

			int width = 0, height = 0;

			for(int i = 1; i <= grid.ColCount; i++)
				width += grid.ColWidths[i];
			grid.Width = width;

			for (int i = 0; i <= grid.RowCount; i++)
				height += grid.RowHeights[i];
			grid.Height = height;

		}//end of ResizeGrid

	}//end of Form utilities class
}
