/*
 * Provides a window for sending one JTAG instruction to the node picked in the node/core bar. The
 * user enters an instruction encoding as a hex byte, a data bit count, and one hex byte per grid
 * column. The bit count decides how many data columns the grid shows, numbered from the highest
 * byte on the left down to byte 0 on the right. Read and Write All clicks from the node bar both
 * pass the grid bytes to the JtagController through SendDataBits, which can show the array's
 * contents in the grid after the call. A static debug-ready event is subscribed in the constructor
 * and removed on close; while it reports all high, the node bar buttons are disabled. Encoding,
 * bit count and grid bytes can be saved to and loaded from .jtag files as a binary-serialized
 * nested data object.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;
using Syncfusion.Windows.Forms.Tools;
using System.Diagnostics;

namespace LANLETRA.HDT.Features.JtagFeature
{
	/// <summary>
	/// Implements the HDT form, saveable and feature-controller interfaces so the host can save or
	/// load the form and reach its node bar.
	/// </summary>
	public class FrmJtag : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IHDTFeatureController
	{
        #region Local variables

        /// <summary>
        /// Receives every JTAG write this form makes; it is set only in the constructor.
        /// </summary>
        private JtagController m_controller;

        #endregion

        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
        private HDTGridControl gcJtag;
        private MaskedEditBox tbEncoding;
        private IntegerTextBox tbDataBits;
        private System.Windows.Forms.CheckBox cbResetRefresh;
        private System.Windows.Forms.CheckBox cbWriteRefresh;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelView;
        private HDTFeatureController nodeController;
        private System.Windows.Forms.Button buDisplayBits;
        private ContextMenu cmJtag;
        private MenuItem miLoad;
        private MenuItem miSave;
        /// <summary>
        /// Key for the PropertyPage lookups in the constructor, and the feature name stored in
        /// saved form data.
        /// </summary>
        private string m_featureName;
        private System.Windows.Forms.Label laWarning;

        private System.ComponentModel.Container components = null;

		#region Constructor/Destructor
		public FrmJtag(string featureName, JtagController c)
		{
			InitializeComponent();

            // Stays disabled until UpdateGridObjects sees a bit count above zero, because there
            // are no data columns to convert before then.
            this.buDisplayBits.Enabled = false;

            this.m_featureName = featureName;

            // Grid
            this.gcJtag.VScroll = false;
            this.gcJtag.HScrollBehavior = GridScrollbarMode.Enabled;
            this.gcJtag.Properties.ColHeaders = false;
            this.gcJtag.Properties.RowHeaders = false;
            // Row 1 holds byte-number labels and row 2 holds the values; columns 1 and 2 hold the
            // prompt and the Reset button, so data columns always start at index 3.
            this.gcJtag.RowCount = 2;
            this.gcJtag.ColCount = 2;
            // Display prompts in column 1
            this.gcJtag.ColWidths[1] = 80;
            this.gcJtag.ColStyles[1].HorizontalAlignment = GridHorizontalAlignment.Center;
            this.gcJtag.ColStyles[1].BackColor = Color.DarkGray;
            this.gcJtag.ColStyles[1].CellType="Static";
            this.gcJtag[1,1].Text = "";
            this.gcJtag[1,1].Borders.All = new GridBorder(GridBorderStyle.Dotted);
            this.gcJtag[2,1].Text = "Data (Hex)";
            this.gcJtag[2,1].Borders.All = new GridBorder(GridBorderStyle.Solid, Color.Black);
            this.gcJtag.ColWidths[2] = 50;
            this.gcJtag.ColStyles[2].BackColor = Color.DarkGray;
            this.gcJtag.ColStyles[2].Borders.Top = new GridBorder(GridBorderStyle.Solid, Color.Black);
            this.gcJtag.ColStyles[2].Borders.Left = new GridBorder(GridBorderStyle.Solid, Color.Black);
            this.gcJtag.ColStyles[2].Borders.Right = new GridBorder(GridBorderStyle.Solid, Color.Black);
            this.gcJtag.ColStyles[2].Borders.Bottom = new GridBorder(GridBorderStyle.Dotted);
            this.gcJtag[1,2].CellType = "Static";
            this.gcJtag[1,2].Text = "Byte";
            this.gcJtag[1,2].HorizontalAlignment = GridHorizontalAlignment.Center;
            this.gcJtag[2,2].CellType = "PushButton";
            this.gcJtag[2,2].Description = "Reset";

            // Freezes the prompt and Reset columns so they stay in view while the data columns
            // scroll horizontally.
            this.gcJtag.Cols.FreezeRange(1,2);

            this.m_controller = c;
            this.nodeController.CoresVisible = false;
            this.nodeController.WriteChgVisible = false;
            this.nodeController.InitializeNodeCore(Platform.Current.CoresPerNode);
            // Sets the starting state to match the current debug-ready status; later changes come
            // through the event subscribed below.
            if (JTagOperation.IsDBReadyAssertedAll())
            {
                this.laWarning.Visible = true;
                this.nodeController.ButtonsEnabled = false;
            }
            else
            {
                this.laWarning.Visible = false;
                this.nodeController.ButtonsEnabled = true;
            }
            // Detached again in FrmJtag_Closed, so the static event does not keep calling a closed
            // form.
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
            // Restores the starting node/core and both checkbox states from this feature's
            // property settings.
            this.nodeController.SetNodeCore(PropertyPage.GetNode(featureName, "Open with Node"), PropertyPage.GetCore(featureName, "Open with Core"));
            this.cbResetRefresh.Checked = PropertyPage.GetBool(featureName, "Reset Before Refresh");
            this.cbWriteRefresh.Checked = PropertyPage.GetBool(featureName, "Refresh After Write");
        }

		#endregion

		#region Dispose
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
		#endregion
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmJtag));
            this.gcJtag = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.tbEncoding = new Syncfusion.Windows.Forms.Tools.MaskedEditBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbDataBits = new Syncfusion.Windows.Forms.Tools.IntegerTextBox();
            this.cbResetRefresh = new System.Windows.Forms.CheckBox();
            this.cbWriteRefresh = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.laWarning = new System.Windows.Forms.Label();
            this.buDisplayBits = new System.Windows.Forms.Button();
            this.panelView = new System.Windows.Forms.Panel();
            this.nodeController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.cmJtag = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSave = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gcJtag)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbEncoding)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbDataBits)).BeginInit();
            this.panel1.SuspendLayout();
            this.panelView.SuspendLayout();
            this.SuspendLayout();
            // 
            // gcJtag
            // 
            this.gcJtag.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcJtag.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gcJtag.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
            this.gcJtag.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcJtag.Location = new System.Drawing.Point(0, 32);
            this.gcJtag.Name = "gcJtag";
            this.gcJtag.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
            this.gcJtag.Size = new System.Drawing.Size(608, 52);
            this.gcJtag.TabIndex = 0;
            this.gcJtag.Text = "hdtGridControl1";
            this.gcJtag.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcJtag_CellButtonClicked);
            // 
            // tbEncoding
            // 
            this.tbEncoding.AccessibleDescription = "MaskedEdit TextBox";
            this.tbEncoding.AccessibleName = "MaskedEditBox";
            this.tbEncoding.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.tbEncoding.Location = new System.Drawing.Point(88, 8);
            this.tbEncoding.Mask = "XX";
            this.tbEncoding.MaxLength = 2;
            this.tbEncoding.Name = "tbEncoding";
            this.tbEncoding.Size = new System.Drawing.Size(32, 20);
            this.tbEncoding.TabIndex = 1;
            this.tbEncoding.UseLocaleDefault = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "Encoding (Hex)";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(128, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Data Bits (Dec)";
            // 
            // tbDataBits
            // 
            this.tbDataBits.IntegerValue = ((long)(0));
            this.tbDataBits.Location = new System.Drawing.Point(224, 8);
            this.tbDataBits.MaxValue = ((long)(999));
            this.tbDataBits.MinValue = ((long)(0));
            this.tbDataBits.Name = "tbDataBits";
            this.tbDataBits.NullString = "0";
            this.tbDataBits.Size = new System.Drawing.Size(32, 20);
            this.tbDataBits.TabIndex = 5;
            this.tbDataBits.TextChanged += new System.EventHandler(this.tbDataBits_TextChanged);
            // 
            // cbResetRefresh
            // 
            this.cbResetRefresh.Location = new System.Drawing.Point(0, 88);
            this.cbResetRefresh.Name = "cbResetRefresh";
            this.cbResetRefresh.Size = new System.Drawing.Size(136, 24);
            this.cbResetRefresh.TabIndex = 7;
            this.cbResetRefresh.Text = "Reset before Refresh";
            // 
            // cbWriteRefresh
            // 
            this.cbWriteRefresh.Location = new System.Drawing.Point(128, 88);
            this.cbWriteRefresh.Name = "cbWriteRefresh";
            this.cbWriteRefresh.Size = new System.Drawing.Size(120, 24);
            this.cbWriteRefresh.TabIndex = 8;
            this.cbWriteRefresh.Text = "Refresh After Write";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.laWarning);
            this.panel1.Controls.Add(this.buDisplayBits);
            this.panel1.Controls.Add(this.cbWriteRefresh);
            this.panel1.Controls.Add(this.tbDataBits);
            this.panel1.Controls.Add(this.cbResetRefresh);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tbEncoding);
            this.panel1.Controls.Add(this.gcJtag);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(616, 366);
            this.panel1.TabIndex = 10;
            // 
            // laWarning
            // 
            this.laWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.laWarning.Location = new System.Drawing.Point(8, 112);
            this.laWarning.Name = "laWarning";
            this.laWarning.Size = new System.Drawing.Size(304, 16);
            this.laWarning.TabIndex = 10;
            this.laWarning.Text = "* JTAG Instructions are inaccessible in HDT Debug Mode";
            // 
            // buDisplayBits
            // 
            this.buDisplayBits.Location = new System.Drawing.Point(264, 5);
            this.buDisplayBits.Name = "buDisplayBits";
            this.buDisplayBits.Size = new System.Drawing.Size(80, 24);
            this.buDisplayBits.TabIndex = 9;
            this.buDisplayBits.Text = "Convert...";
            this.buDisplayBits.Click += new System.EventHandler(this.buDisplayBits_Click);
            // 
            // panelView
            // 
            this.panelView.AutoScroll = true;
            this.panelView.Controls.Add(this.nodeController);
            this.panelView.Controls.Add(this.panel1);
            this.panelView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelView.Location = new System.Drawing.Point(0, 0);
            this.panelView.Name = "panelView";
            this.panelView.Size = new System.Drawing.Size(616, 366);
            this.panelView.TabIndex = 11;
            // 
            // nodeController
            // 
            this.nodeController.ButtonsEnabled = true;
            this.nodeController.ButtonsVisible = true;
            this.nodeController.CoresVisible = true;
            this.nodeController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeController.Location = new System.Drawing.Point(0, 342);
            this.nodeController.Name = "nodeController";
            this.nodeController.NodeCoreEnabled = true;
            this.nodeController.NodesVisible = true;
            this.nodeController.RefreshEnabled = true;
            this.nodeController.ShowAllNodeAllCoreOption = true;
            this.nodeController.Size = new System.Drawing.Size(616, 24);
            this.nodeController.TabIndex = 11;
            this.nodeController.WriteAllEnabled = true;
            this.nodeController.WriteAllVisible = true;
            this.nodeController.WriteChangeEnabled = true;
            this.nodeController.WriteChgVisible = true;
            this.nodeController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeController_WriteAllClick);
            this.nodeController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeController_ReadClick);
            // 
            // cmJtag
            // 
            this.cmJtag.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                   this.miLoad,
                                                                                   this.miSave});
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSave
            // 
            this.miSave.Index = 1;
            this.miSave.Text = "Save";
            this.miSave.Click += new System.EventHandler(this.miSave_Click);
            // 
            // FrmJtag
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(616, 366);
            this.ContextMenu = this.cmJtag;
            this.Controls.Add(this.panelView);
            this.Name = "FrmJtag";
            this.Text = "Jtag";
            this.Closed += new System.EventHandler(this.FrmJtag_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.gcJtag)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbEncoding)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbDataBits)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panelView.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Rebuilds the data columns from the bit count and attaches a fresh grid object holding
        /// "0" to each data cell. Any values already entered are therefore lost whenever the bit
        /// count changes. For example, 12 bits gives 2 columns: column 3 is labelled "1" and column
        /// 4 is labelled "0".
        /// </summary>
        private void UpdateGridObjects()
        {
            if (this.tbDataBits.IntegerValue > 0)
                this.buDisplayBits.Enabled = true;
            else
                this.buDisplayBits.Enabled = false;

            // Ceiling division by 8, one column per started byte: 8 bits gives 1 column, 9 gives
            // 2, 0 gives none, and the maximum of 999 gives 125.
            int ceiling = ((int)this.tbDataBits.IntegerValue + 7) / 8;
            this.gcJtag.ColCount = ceiling+2;
            for(int i=3; i<=ceiling+2; i++)
            {
                this.gcJtag.ColWidths[i] = 33;
                this.gcJtag.ColStyles[i].HorizontalAlignment = GridHorizontalAlignment.Center;

                this.gcJtag.ColStyles[i].Borders.Top = new GridBorder(GridBorderStyle.Solid, Color.Black);
                this.gcJtag.ColStyles[i].Borders.Left = new GridBorder(GridBorderStyle.Dotted);
                this.gcJtag.ColStyles[i].Borders.Right = new GridBorder(GridBorderStyle.Solid, Color.Black);
                this.gcJtag.ColStyles[i].Borders.Bottom = new GridBorder(GridBorderStyle.Dotted);

                this.gcJtag[1, i].CellType = "Static";
                this.gcJtag[1, i].BackColor = Color.DarkGray;
                this.gcJtag[1, i].Text = Convert.ToString(ceiling-i+2);
                this.gcJtag[2, i].Text = "";
                this.gcJtag[2, i].Borders.Bottom = new GridBorder(GridBorderStyle.Solid, Color.Black);

                HDTGridTextBoxObject obj = new HDTGridTextBoxObject("HH");
                obj.Data = "0";
                this.gcJtag.AddHDTGridObject(2, i, obj);
            }
        }

		/// <summary>
		/// Each edit of the bit count resizes the grid at once.
		/// </summary>
		private void tbDataBits_TextChanged(object sender, EventArgs e)
		{
            UpdateGridObjects();
		}

        /// <summary>
        /// A refresh still sends the grid bytes to WriteData. When Reset before Refresh is checked,
        /// all bytes are zeroed first, so zeros are sent. Afterwards the grid always shows the
        /// array's contents.
        /// </summary>
        private void nodeController_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            if (this.cbResetRefresh.Checked == true)
                Reset();
            SendDataBits(true);
        }

        /// <summary>
        /// Write All always sends the grid bytes. It redisplays the array only when Refresh After
        /// Write is checked; otherwise the cells stay marked invalid.
        /// </summary>
        private void nodeController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            if (this.cbWriteRefresh.Checked == true)
            {
                SendDataBits(true);
            }
            else
            {
                SendDataBits(false);
            }
        }

        /// <summary>
        /// Parses the encoding text as a hex byte and takes the bit count as is. A single catch
        /// shows one message for any exception, whether it comes from parsing or from inside the
        /// overload and WriteData.
        /// </summary>
        private void SendDataBits(bool readBits)
        {
            try
            {
                byte inst = byte.Parse(this.tbEncoding.Text, System.Globalization.NumberStyles.HexNumber);
                ulong bits = (ulong)this.tbDataBits.IntegerValue;

                SendDataBits(readBits, inst, bits);
            }
            catch(Exception)
            {
                MessageBox.Show("Invalid values for Encoding and/or Data Bits", "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Builds one array byte per data column. data[ColCount - i] puts the rightmost column at
        /// index 0. For example, with ColCount 4, column 4 goes to data[0] and column 3 to data[1],
        /// which matches the byte labels. Each cell is marked invalid before the write. When
        /// readBits is set, the array's contents after WriteData are written back and the cells are
        /// marked refreshed.
        /// </summary>
        private void SendDataBits(bool readBits, byte inst, ulong bits)
        {
            int node = this.nodeController.GetSelectedNode();
            byte[] data = new byte[this.gcJtag.ColCount-2];
            for(int i=3; i<=this.gcJtag.ColCount; i++)
            {
                HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                // Parses the cell text as base 16, so a value that is not hex or is out of byte
                // range throws here and reaches the caller's catch.
                data[this.gcJtag.ColCount - i] = Convert.ToByte(obj.Data, 16);
                obj.DataState = VALUE_STATUS.UNSUPPORTED_INVALID;
                obj.RefreshView();
            }
            this.m_controller.WriteData(node, inst, data, bits);

            if (readBits)
            {
                for(int i=3; i<= this.gcJtag.ColCount; i++)
                {
                    HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                    // Converting base 16 gives lowercase text without padding; for example, 10
                    // becomes "a" and 5 becomes "5".
                    obj.Data = Convert.ToString(data[this.gcJtag.ColCount-i], 16);
                    obj.DataState = VALUE_STATUS.REFRESHED;
                    obj.RefreshView();
                }
            }
        }

        /// <summary>
        /// Only the data cell values are zeroed; the encoding, the bit count and the cell states
        /// are left unchanged.
        /// </summary>
        private void Reset()
        {
            for (int i = 3; i <= this.gcJtag.ColCount; i++)
            {
                HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                obj.Data = "0";
            }
        }

        /// <summary>
        /// Only the push button in row 2, column 2 triggers a reset; clicks on any other cell
        /// button are ignored.
        /// </summary>
        private void gcJtag_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            if(e.RowIndex==2 && e.ColIndex==2)
            {
                Reset();
            }
        }

		#endregion

        /// <summary>
        /// Joins the cell texts from left to right, highest byte first, and passes them to the
        /// bitmap dialog. When the dialog returns OK, the returned string is read two characters
        /// per column: column 3 takes characters 0 to 1, column 4 takes characters 2 to 3, and so
        /// on. Only cells whose text differs are updated.
        /// </summary>
        private void buDisplayBits_Click(object sender, EventArgs e)
        {
            // Get current Jtag bits
            string bits = "";
            for (int i = 3; i <= this.gcJtag.ColCount; i++)
            {
                bits += this.gcJtag[2, i].Text;
            }

            // Try to convert the string
            if (HDTBitmapForm.ShowBitmap(ref bits) == DialogResult.OK)
            {
                // Refresh the controlls that have been changed
                for (int i = 3; i <= this.gcJtag.ColCount; i++)
                {
                    if(this.gcJtag[2, i].Text != bits.Substring((i-3)*2, 2))
                    {
                        HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                        obj.Data = bits.Substring((i - 3) * 2, 2);
                    }
                }
            }
        }

        #region Form Data object for save and load

        /// <summary>
        /// Holds the form's state for .jtag files. The key names written in GetObjectData must
        /// match the ones read in the deserializing constructor, or saved files will not load.
        /// </summary>
        [Serializable]
        private class JtagFormData : FormDataObject
        {
            /// <summary>
            /// The encoding byte, stored as an int; a value of 0 is stored when the encoding text
            /// could not be parsed.
            /// </summary>
            public int encoding;
            public int dataBits;
            /// <summary>
            /// Bytes in the same order SendDataBits uses, with index 0 as the rightmost grid
            /// column.
            /// </summary>
            public byte[] data;

            public JtagFormData(string featureName, string formName)
                : base(featureName, formName)
            { }

            /// <summary>
            /// Deserializing constructor used by BinaryFormatter; the base class reads its own
            /// fields first.
            /// </summary>
            public JtagFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                this.encoding = info.GetInt32("Jtag_encoding");
                this.dataBits = info.GetInt32("Jtag_dataBits");
                this.data = info.GetValue("Jtag_data", typeof(byte[])) as byte[];
            }

            /// <summary>
            /// The base class writes its own fields first, then the three keys read back by the
            /// constructor above.
            /// </summary>
            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Jtag_encoding", this.encoding);
                info.AddValue("Jtag_dataBits", this.dataBits);
                info.AddValue("Jtag_data", this.data);
            }
        }

        #endregion

        /// <summary>
        /// ALL_HIGH disables the node bar buttons and shows the warning, and ALL_LOW undoes both;
        /// any other state leaves the form as it is.
        /// </summary>
        private void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
        {
            if (state == DBReadyState.ALL_HIGH)
            {
                this.laWarning.Visible = true;
                this.nodeController.ButtonsEnabled = false;
            }
            else if (state == DBReadyState.ALL_LOW)
            {
                this.laWarning.Visible = false;
                this.nodeController.ButtonsEnabled = true;
            }
        }

        private void miLoad_Click(object sender, EventArgs e)
        {
            LoadFormData();
        }

        private void miSave_Click(object sender, EventArgs e)
        {
            SaveFormAs();
        }

        /// <summary>
        /// Lets mnemonic keys be handled before the default dialog character processing.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            if (this.ProcessMnemonic(charCode)) return true;
            return base.ProcessDialogChar(charCode);
        }

        #region IHDTSaveable interface

        /// <summary>
        /// This method will return true, if this form can currently save data
        /// </summary>
        /// <returns>True if this form can save data; False otherwise</returns>
        public bool SaveEnabled()
        {
            // Saving is allowed in every state of the form.
            return true;
        }

        /// <summary>
        /// This will save form data to a file
        /// </summary>
        public void SaveFormAs()
        {
            // Only one filter is offered, so FilterIndex is 1 whenever the dialog returns OK.
            // FileMode.Create empties any existing file, so the seek to its end stays at position
            // 0. Only IOException is caught here.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Jtag file (*.jtag)|*.jtag";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    System.IO.FileStream stream = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                    writer.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf;
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            bf.Serialize(stream, this.FormData);
                            break;
                    }
                    writer.Flush();
                    stream.Close();
                }
                catch (System.IO.IOException e)
                {
                    MessageBox.Show(e.Message, "Save Error");
                }
            }
        }

        /// <summary>
        /// This method will return true if we can save the file to a new location
        /// </summary>
        /// <returns>True is we can save to a new location; False otherwise</returns>
        public bool SaveAsEnabled()
        {
            // Saving to a new location is also always allowed.
            return true;
        }

        /// <summary>
        /// This method will save the file again after a save has already occurred
        /// </summary>
        public void SaveForm()
        {
            // Every save asks for a file name again, because it goes through the Save As dialog.
            this.SaveFormAs();
        }

        /// <summary>
        /// Cancelling the dialog, an IOException, a SerializationException, or an object that is
        /// not JtagFormData all leave the form unchanged. Only an IOException shows a message. The
        /// FormDataBinder controls which types deserialization resolves to.
        /// </summary>
        public void LoadFormData()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Jtag file (*.jtag)|*.jtag";
            object obj = null;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    System.IO.FileStream stream = new System.IO.FileStream(openFileDialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Binder = new FormDataBinder();
                    try
                    {
                        obj = bf.Deserialize(stream);
                    }
                    catch (System.Runtime.Serialization.SerializationException)
                    {
                        obj = null;
                    }
                    stream.Close();
                }
                catch (System.IO.IOException e)
                {
                    MessageBox.Show(e.Message, "Load Error");
                }
            }

            // Loaded data is applied through the FormData setter, so the grid is resized before
            // the bytes are filled in.
            if (obj != null && obj is JtagFormData)
            {
                this.FormData = obj as JtagFormData;
            }
        }
        #endregion

        private void FrmJtag_Closed(object sender, EventArgs e)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor.
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
        }

        #region IHDTFeatureController interface
        /// <summary>
        /// This will hold implementation specific data about the form
        /// Beyond node, core, thread
        /// This will be used for save and load operation
        /// </summary>
        public FormDataObject FormData
        {
            // Reads the cells into an array in the same order SendDataBits uses. If the encoding
            // text fails to parse, the bit count assignment is skipped as well, so both are stored
            // as 0.
            get
            {
                JtagFormData data = new JtagFormData(this.m_featureName, this.Name);
                // Get Jtag Bytes
                byte[] result = new byte[this.gcJtag.ColCount - 2];
                for (int i = 3; i <= this.gcJtag.ColCount; i++)
                {
                    HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                    result[this.gcJtag.ColCount - i] = Convert.ToByte(obj.Data, 16);
                }
                // Get Encoding
                byte encoding = 0;
                // Stays 0 when the encoding parse throws first, because the bit count assignment
                // comes after it inside the same try.
                int dataBits = 0;
                try
                {
                    encoding = byte.Parse(this.tbEncoding.Text, System.Globalization.NumberStyles.HexNumber);
                    dataBits = (int)this.tbDataBits.IntegerValue;
                }
                catch (Exception)
                { }

                data.encoding = encoding;
                data.dataBits = dataBits;
                data.data = result;

                return data;
            }
            // Setting the bit count rebuilds the grid, so all cells start at zero. The stored
            // bytes are copied only if their count equals the new number of data columns;
            // otherwise the cells stay at zero. A value that is not JtagFormData is ignored.
            set
            {
                if (value is JtagFormData)
                {
                    JtagFormData data = value as JtagFormData;
                    // Writes the encoding back as lowercase hex without padding; for example, 10
                    // becomes "a".
                    this.tbEncoding.Text = Convert.ToString(data.encoding, 16);
                    this.tbDataBits.IntegerValue = data.dataBits;
                    UpdateGridObjects();
                    if (data.data.Length == this.gcJtag.ColCount - 2)
                    {
                        for (int i = 3; i <= this.gcJtag.ColCount; i++)
                        {
                            HDTGridTextBoxObject obj = this.gcJtag[2, i].Tag as HDTGridTextBoxObject;
                            obj.Data = Convert.ToString(data.data[this.gcJtag.ColCount - i], 16);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the host access to the node/core bar that this form wires to its Read and Write
        /// All handlers.
        /// </summary>
        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return this.nodeController;
            }
        }
        #endregion

    }
}
