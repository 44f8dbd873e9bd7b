/*
 * Provides a toolbar control where the user picks a node and a core from two drop-down lists, then
 * raises read, write-changes or write-all events for that pair. InitializeNodeCore must run first:
 * it fills the node list from a per-node core count array, and each node change rebuilds the core
 * list through populateCores. Setting the core index then runs cbCore_SelectedIndexChanged, which
 * either records the pair as the last concrete selection or, for an "All" entry, disables Refresh.
 * Write actions on an "All" entry raise the All* events with that last concrete pair instead of
 * the combo indices. Visibility setters re-run a right-to-left layout, and a checkbox cell model
 * supplies a custom grid renderer.
 */
namespace LANLETRA.HDT.HDTLib
{
	using System;
	using System.Drawing;
	using LANLETRA.HDT.Functions;
	using LANLETRA.HDT.Functions.Memory;
	using System.Windows.Forms;
	using Syncfusion.Windows.Forms.Grid;
	using System.Drawing.Design;
	using System.Runtime.Serialization;

    public class HDTFeatureController : System.Windows.Forms.UserControl
    {
        // control border separation
        const int ControlSeparation = 4;
        #region Controls
        private System.Windows.Forms.ComboBox cbNode;
        private System.Windows.Forms.ComboBox cbCore;
        private System.Windows.Forms.Button buRead;
        private System.ComponentModel.IContainer components;
        #endregion
        #region Private Members
        /// <summary>
        /// Both prefixes are read only when list items are built, so changing them affects the next
        /// fill, not the current items.
        /// </summary>
        private string nodePrefix="Node";
        private string corePrefix="Core";
        /// <summary>
        /// Holds the label of the extra list entry. The NodePrefix setter rebuilds it as "All " +
        /// prefix + "s", so the prefix "Socket" gives "All Sockets".
        /// </summary>
        private string allNodeString="All Nodes";
        private string allCoreString="All Cores";
        private System.Windows.Forms.Button buWrite;
        private System.Windows.Forms.Button buWriteAll;
        /// <summary>
        /// Stores the number of cores per node, indexed by node. For example, {4, 2} means node 0
        /// has four cores and node 1 has two. It is set by InitializeNodeCore.
        /// </summary>
        private int[] cores;
        /// <summary>
        /// Holds the last node picked on a real (non-"All") entry. It stays -1 until one is picked,
        /// and while it is -1 the All* write events are not raised.
        /// </summary>
        private int lastNodeAccessed;
        private Syncfusion.Windows.Forms.Tools.FlowLayout flowLayout1;
        private int lastCoreAccessed;
        /// <summary>
        /// This flag is read only while lists are filled, so it must be set before
        /// InitializeNodeCore to take effect.
        /// </summary>
        private bool showAllNodeAllCoreOption;
        /// <summary>
        /// Remembers whether Refresh should be enabled, because the button is forced off while an
        /// "All" entry is selected and must be restored afterwards.
        /// </summary>
        private bool m_readEnabled = true;
        #endregion

        public delegate void HDTFeatureControllerDelegate(object sender, HDTFeatureControllerArgs e);

        #region Events
        public event HDTFeatureControllerDelegate ReadClick;
        public event HDTFeatureControllerDelegate WriteClick;
        public event HDTFeatureControllerDelegate WriteAllClick;
        public event HDTFeatureControllerDelegate AllCoresWriteClick;
        public event HDTFeatureControllerDelegate AllNodesWriteClick;
        public event HDTFeatureControllerDelegate AllCoresWriteAllClick;
        public event HDTFeatureControllerDelegate AllNodesWriteAllClick;
        public event HDTFeatureControllerDelegate SelectedNodeCoreChanged;
        public event HDTFeatureControllerDelegate AllNodesSelected;
        public event HDTFeatureControllerDelegate AllCoresSelected;
        #endregion

        /// <summary>
        /// Sets the option before any list exists and marks the last node and core as -1, meaning
        /// no concrete selection yet.
        /// </summary>
        public HDTFeatureController()
        {
            InitializeComponent();
            showAllNodeAllCoreOption = true;
            lastCoreAccessed = -1;
            lastNodeAccessed = -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cbNode = new System.Windows.Forms.ComboBox();
            this.cbCore = new System.Windows.Forms.ComboBox();
            this.buRead = new System.Windows.Forms.Button();
            this.buWrite = new System.Windows.Forms.Button();
            this.buWriteAll = new System.Windows.Forms.Button();
            this.flowLayout1 = new Syncfusion.Windows.Forms.Tools.FlowLayout(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).BeginInit();
            this.SuspendLayout();
            // 
            // cbNode
            // 
            this.cbNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNode.Location = new System.Drawing.Point(54, 1);
            this.cbNode.Name = "cbNode";
            this.flowLayout1.SetPreferredSize(this.cbNode, new System.Drawing.Size(80, 21));
            this.cbNode.Size = new System.Drawing.Size(80, 21);
            this.cbNode.TabIndex = 0;
            this.cbNode.SelectedIndexChanged += new System.EventHandler(this.cbNode_SelectedIndexChanged);
            // 
            // cbCore
            // 
            this.cbCore.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCore.Location = new System.Drawing.Point(139, 1);
            this.cbCore.Name = "cbCore";
            this.flowLayout1.SetPreferredSize(this.cbCore, new System.Drawing.Size(80, 21));
            this.cbCore.Size = new System.Drawing.Size(80, 21);
            this.cbCore.TabIndex = 1;
            this.cbCore.SelectedIndexChanged += new System.EventHandler(this.cbCore_SelectedIndexChanged);
            // 
            // buRead
            // 
            this.buRead.Location = new System.Drawing.Point(224, 0);
            this.buRead.Name = "buRead";
            this.buRead.Size = new System.Drawing.Size(59, 24);
            this.buRead.TabIndex = 2;
            this.buRead.Text = "&Refresh";
            this.buRead.Click += new System.EventHandler(this.buRead_Click);
            // 
            // buWrite
            // 
            this.buWrite.Location = new System.Drawing.Point(288, 0);
            this.buWrite.Name = "buWrite";
            this.buWrite.Size = new System.Drawing.Size(64, 24);
            this.buWrite.TabIndex = 3;
            this.buWrite.Text = "&Wr Chgs";
            this.buWrite.Click += new System.EventHandler(this.buWrite_Click);
            // 
            // buWriteAll
            // 
            this.buWriteAll.Location = new System.Drawing.Point(357, 0);
            this.buWriteAll.Name = "buWriteAll";
            this.buWriteAll.Size = new System.Drawing.Size(59, 24);
            this.buWriteAll.TabIndex = 4;
            this.buWriteAll.Text = "Wr &All";
            this.buWriteAll.Click += new System.EventHandler(this.buWriteAll_Click);
            // 
            // flowLayout1
            // 
            this.flowLayout1.Alignment = Syncfusion.Windows.Forms.Tools.FlowAlignment.Far;
            this.flowLayout1.AutoHeight = true;
            this.flowLayout1.ContainerControl = this;
            this.flowLayout1.ReverseRows = true;
            // 
            // HDTFeatureController
            // 
            this.Controls.Add(this.cbNode);
            this.Controls.Add(this.cbCore);
            this.Controls.Add(this.buRead);
            this.Controls.Add(this.buWrite);
            this.Controls.Add(this.buWriteAll);
            this.Name = "HDTFeatureController";
            this.Size = new System.Drawing.Size(416, 24);
            ((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Places the controls from the right edge leftward. A hidden Write All button or core list
        /// still gets a Location but uses no width. With width 416 and designer sizes, Write All
        /// lands at 357, Write Changes at 289, Refresh at 226 (the gap is folded into that
        /// subtraction), the core list at 142 and the node list at 60.
        /// </summary>
        private void ResizeAllControls()
        {
            int x = this.Size.Width;
            if (buWriteAll.Visible) x -= buWriteAll.Width;
            buWriteAll.Location = new Point(x, 0);
            if (buWriteAll.Visible) x -= ControlSeparation;

            x -= buWrite.Width;
            buWrite.Location = new Point(x, 0);

            x -= buRead.Width + ControlSeparation;
            buRead.Location = new Point(x, 0);
            x -= ControlSeparation;

            if (cbCore.Visible) x -= cbCore.Width;
            cbCore.Location = new Point(x, 0);
            if (cbCore.Visible) x -= 2;

            x -= cbNode.Width;
            cbNode.Location = new Point(x, 0);
        }

        /// <summary>
        /// Handlers run synchronously, so the button stays disabled and the wait cursor shows only
        /// while ReadClick subscribers are running.
        /// </summary>
        private void buRead_Click(object sender, System.EventArgs e)
        {
            buRead.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            ReadClickAction();
            this.Cursor = Cursors.Default;
            buRead.Enabled = true;
        }

        /// <summary>
        /// Hosts can call this to act like a click, without the cursor change or disabling. The
        /// args carry raw combo indices: with four cores, "All Cores" sits at index 4.
        /// </summary>
        public void ReadClickAction()
        {
            HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
            args.currentNode = cbNode.SelectedIndex;
            args.currentCore = cbCore.SelectedIndex;
            buRead.Focus();
            if (ReadClick != null) ReadClick(this, args);
        }

        private void buWrite_Click(object sender, System.EventArgs e)
        {
            WriteClickAction();
        }

        /// <summary>
        /// "All Nodes" is tested before "All Cores". For either one, the event fires only if it has
        /// a subscriber and a concrete node and core were picked earlier. Otherwise nothing is
        /// raised. The plain WriteClick gets the current indices.
        /// </summary>
        public void WriteClickAction()
        {
            HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
            args.currentNode = cbNode.SelectedIndex;
            args.currentCore = cbCore.SelectedIndex;
            buWrite.Focus();
            if (cbNode.Text.IndexOf("All") >= 0)
            {
                if (AllNodesWriteClick != null && lastNodeAccessed >= 0 && lastCoreAccessed >= 0)
                {
                    args.currentNode = lastNodeAccessed;
                    args.currentCore = lastCoreAccessed;
                    AllNodesWriteClick(this, args);
                }
            }
            else if (cbCore.Text.IndexOf("All") >= 0)
            {
                if (AllCoresWriteClick != null && lastNodeAccessed >= 0 && lastCoreAccessed >= 0)
                {
                    args.currentNode = lastNodeAccessed;
                    args.currentCore = lastCoreAccessed;
                    AllCoresWriteClick(this, args);
                }
            }
            else if (WriteClick != null)
            {
                WriteClick(this, args);
            }
        }

        private void buWriteAll_Click(object sender, System.EventArgs e)
        {
            WriteAllClickAction();
        }

        /// <summary>
        /// Uses the same dispatch rules as WriteClickAction, but raises the write-all family of
        /// events.
        /// </summary>
        public void WriteAllClickAction()
        {
            HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
            args.currentNode = cbNode.SelectedIndex;
            args.currentCore = cbCore.SelectedIndex;
            buWriteAll.Focus();
            if (cbNode.Text.IndexOf("All") >= 0)
            {
                if (AllNodesWriteAllClick != null && lastNodeAccessed >= 0 && lastCoreAccessed >= 0)
                {
                    args.currentNode = lastNodeAccessed;
                    args.currentCore = lastCoreAccessed;
                    AllNodesWriteAllClick(this, args);
                }
            }
            else if (cbCore.Text.IndexOf("All") >= 0)
            {
                if (AllCoresWriteAllClick != null && lastNodeAccessed >= 0 && lastCoreAccessed >= 0)
                {
                    args.currentNode = lastNodeAccessed;
                    args.currentCore = lastCoreAccessed;
                    AllCoresWriteAllClick(this, args);
                }
            }
            else if (WriteAllClick != null)
            {
                WriteAllClick(this, args);
            }
        }

        #region Properties
        /// <summary>
        /// Each visibility setter re-runs ResizeAllControls so that the remaining controls close
        /// the gap.
        /// </summary>
        public bool NodesVisible
        {
            get { return cbNode.Visible; }
            set
            {
                cbNode.Visible = value;
                ResizeAllControls();
            }
        }

        public bool CoresVisible
        {
            get { return cbCore.Visible; }
            set
            {
                cbCore.Visible = value;
                ResizeAllControls();
            }
        }

        public bool WriteAllVisible
        {
            get { return buWriteAll.Visible; }
            set
            {
                buWriteAll.Visible = value;
                ResizeAllControls();
            }
        }

        public bool WriteChgVisible
        {
            get { return buWrite.Visible; }
            set
            {
                buWrite.Visible = value;
                ResizeAllControls();
            }
        }

        /// <summary>
        /// The getter returns true only when all three buttons are visible, and the setter changes
        /// all three together.
        /// </summary>
        public bool ButtonsVisible
        {
            get
            {
                if (!buWriteAll.Visible) return false;
                if (!buRead.Visible) return false;
                if (!buWrite.Visible) return false;
                return true;
            }
            set
            {
                buWriteAll.Visible = value;
                buRead.Visible = value;
                buWrite.Visible = value;
                ResizeAllControls();
            }
        }

        /// <summary>
        /// The getter returns false if either list is disabled.
        /// </summary>
        public bool NodeCoreEnabled
        {
            get
            {
                if (!cbCore.Enabled || !cbNode.Enabled) return false;
                return true;
            }
            set
            {
                cbNode.Enabled = value;
                cbCore.Enabled = value;
            }
        }

        /// <summary>
        /// The setter also records m_readEnabled, so a later return from an "All" selection
        /// restores Refresh to this value.
        /// </summary>
        public bool ButtonsEnabled
        {
            get
            {
                if (!buWriteAll.Enabled) return false;
                if (!buRead.Enabled) return false;
                if (!buWrite.Enabled) return false;
                return true;
            }
            set
            {
                buWriteAll.Enabled = value;
                buRead.Enabled = value;
                buWrite.Enabled = value;
                m_readEnabled = value;
            }
        }

        /// <summary>
        /// This also updates m_readEnabled, for the same reason as ButtonsEnabled.
        /// </summary>
        public bool RefreshEnabled
        {
            get { return buRead.Enabled; }
            set
            {
                buRead.Enabled = value;
                m_readEnabled = value;
            }
        }

        public bool WriteChangeEnabled
        {
            get { return buWrite.Enabled; }
            set { buWrite.Enabled = value; }
        }

        public bool WriteAllEnabled
        {
            get { return buWriteAll.Enabled; }
            set { buWriteAll.Enabled = value; }
        }

        public bool ShowAllNodeAllCoreOption
        {
            get { return showAllNodeAllCoreOption; }
            set { showAllNodeAllCoreOption = value; }
        }

        /// <summary>
        /// Write-only, and a null value is ignored. Assigning "Node" keeps the "All Nodes" label.
        /// </summary>
        public string NodePrefix
        {
            set
            {
                if (value != null)
                {
                    nodePrefix = value;
                    allNodeString = "All " + value + "s";
                }
            }
        }

        public string CorePrefix
        {
            set
            {
                if (value != null)
                {
                    corePrefix = value;
                    allCoreString = "All " + value + "s";
                }
            }
        }

        /// <summary>
        /// This detects "All" by looking for it in the displayed text of either list.
        /// </summary>
        public bool AllNodesOrCoresSelected
        {
            get
            {
                if (cbCore.Text.IndexOf("All") >= 0) return true;
                if (cbNode.Text.IndexOf("All") >= 0) return true;
                return false;
            }
        }
        #endregion

        public int GetSelectedNode()
        {
            return cbNode.SelectedIndex;
        }

        public int GetSelectedCore()
        {
            return cbCore.SelectedIndex;
        }

        /// <summary>
        /// Rebuilds the core list for a node index. An index at or beyond cores.Length is the "All
        /// Nodes" entry, so the list becomes only "All Cores". With {4, 2}, node 0 gives Core 0 to
        /// Core 3 plus "All Cores", and the "All Nodes" entry (index 2) gives "All Cores" alone.
        /// </summary>
        private void populateCores(int node)
        {
            int selected = cbCore.SelectedIndex;
            // If the last entry (the "All" entry when present) was selected, the new list starts
            // from the first core.
            if (selected == cbCore.Items.Count - 1) selected = 0;

            cbCore.Items.Clear();
            if (node < cores.Length)
            {
                for (int i = 0; i < cores[node]; i++)
                {
                    cbCore.Items.Add(corePrefix + " " + i.ToString());
                }
                if (showAllNodeAllCoreOption && cores[node] > 1)
                {
                    cbCore.Items.Add(allCoreString);
                }
                // A kept index of cores[node]-1 or higher, or below zero, falls back to 0. For
                // example, with four cores a previous index of 3 becomes 0.
                if (selected >= cores[node] - 1 || selected < 0) selected = 0;
            }
            else if (showAllNodeAllCoreOption)
            {
                cbCore.Items.Add(allCoreString);
                selected = 0;
            }
            // Assigning the index drives cbCore_SelectedIndexChanged, which turns a node change
            // into the core selection events.
            cbCore.SelectedIndex = selected;
            AutofitComboBox(cbCore);
        }

        /// <summary>
        /// Keeps a reference to the array and lists one entry per node, adding "All" only when
        /// there are several nodes. Selecting index 0 triggers cbNode_SelectedIndexChanged and so
        /// populateCores(0). An empty array leaves both lists empty.
        /// </summary>
        public void InitializeNodeCore(int[] cores)
        {
            cbNode.Items.Clear();
            cbCore.Items.Clear();
            this.cores = cores;
            int nodeCount = cores.Length;
            if (nodeCount > 0)
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    cbNode.Items.Add(nodePrefix + " " + i.ToString());
                }
                if (showAllNodeAllCoreOption && nodeCount > 1)
                {
                    cbNode.Items.Add(allNodeString);
                }
                cbNode.SelectedIndex = 0;
                AutofitComboBox(cbNode);
            }
        }

        /// <summary>
        /// Sizes the list to fit its last item, which is the "All" entry or the highest-numbered
        /// one. It measures with the control font within a 500-pixel layout width, adds 25 pixels,
        /// and sets that size as both the preferred and the minimum size in flowLayout1. The list
        /// must hold at least one item.
        /// </summary>
        private void AutofitComboBox(ComboBox combo)
        {
            string longest = (string)combo.Items[combo.Items.Count - 1];
            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            Graphics g = Graphics.FromHwnd(combo.Handle);
            SizeF size = g.MeasureString(longest, this.Font, 500, format);
            g.Dispose();
            combo.Width = (int)size.Width + 25;
            flowLayout1.SetPreferredSize(combo, new Size(combo.Width, combo.Height));
            flowLayout1.SetMinimumSize(combo, new Size(combo.Width, combo.Height));
        }

        /// <summary>
        /// Both indices are checked against the current list counts. Setting the node can rebuild
        /// the core list, so the core bound is checked again against the new list. If either index
        /// is out of range, nothing changes.
        /// </summary>
        public void SetNodeCore(int node, int core)
        {
            if (cbNode.Items.Count > node && cbCore.Items.Count > core)
            {
                cbNode.SelectedIndex = node;
                if (cbCore.Items.Count > core) cbCore.SelectedIndex = core;
            }
        }

        /// <summary>
        /// Handles every selection change. A -1 index on either list ends it early. On an "All"
        /// entry, the args carry the last concrete pair and Refresh is turned off after its state
        /// is saved. A core list holding only "All Cores" is what populateCores builds for "All
        /// Nodes", and that is how the two cases are told apart.
        /// </summary>
        private void cbCore_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
            args.currentNode = cbNode.SelectedIndex;
            args.currentCore = cbCore.SelectedIndex;
            if (args.currentNode < 0 || args.currentCore < 0) return;

            if (cbNode.Text.IndexOf("All") >= 0 || cbCore.Text.IndexOf("All") >= 0)
            {
                args.currentNode = lastNodeAccessed;
                args.currentCore = lastCoreAccessed;
                if (buRead.Enabled) m_readEnabled = true;
                buRead.Enabled = false;
                if (cbCore.Items.Count == 1 && (string)cbCore.Items[0] == allCoreString)
                {
                    if (AllNodesSelected != null) AllNodesSelected(sender, args);
                }
                else if (AllCoresSelected != null)
                {
                    AllCoresSelected(sender, args);
                }
            }
            else
            {
                // A concrete pick becomes the target for later "All" writes, and Refresh comes
                // back only if m_readEnabled allows it.
                lastCoreAccessed = args.currentCore;
                lastNodeAccessed = args.currentNode;
                if (m_readEnabled) buRead.Enabled = true;
                if (SelectedNodeCoreChanged != null) SelectedNodeCoreChanged(sender, args);
            }
        }

        private void cbNode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A node change only rebuilds the core list, and the selection events come from the
            // core handler that this triggers.
            populateCores(cbNode.SelectedIndex);
        }

        /// <summary>
        /// Adds Close and Cancel buttons at the top-left, with Cancel placed right of Close. Their
        /// DialogResult values close a modal host form as OK or Cancel. ResizeAllControls does not
        /// position them.
        /// </summary>
        public void AddCloseCancelButtons()
        {
            Button closeButton = new Button();
            Button cancelButton = new Button();
            closeButton.Text = "Close";
            closeButton.DialogResult = DialogResult.OK;
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            this.Controls.Add(closeButton);
            this.Controls.Add(cancelButton);
            closeButton.Top = 0;
            closeButton.Left = 0;
            cancelButton.Top = 0;
            cancelButton.Left = closeButton.Location.X + closeButton.Width;
        }
    }

    public class HDTFeatureControllerArgs : System.EventArgs
    {
        public int currentNode;
        public int currentCore;

        /// <summary>
        /// A value of -1 for either field means no selection was available.
        /// </summary>
        public HDTFeatureControllerArgs()
        {
            currentNode = -1;
            currentCore = -1;
        }
    }

    /// <summary>
    /// A Syncfusion checkbox cell model whose only change is to create HDTGridCheckBoxRenderer. The
    /// protected constructor is the standard serialization constructor, used when a saved model is
    /// loaded.
    /// </summary>
    public class HDTGridCheckBox : GridCheckBoxCellModel
    {
        protected HDTGridCheckBox(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public HDTGridCheckBox(GridModel grid) : base(grid)
        {
        }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new HDTGridCheckBoxRenderer(control, this);
        }
    }
}
