/*
 * Provides a modal dialog that wraps a MemoryAddressInput control so the user can choose a memory
 * address, with OK and Cancel mapped to dialog results. Callers set it up through Init or
 * ChangeCore before showing it. Pressing OK builds a new SPBMemDisasmObj from the control, and
 * MemObj returns it.
 */
namespace LANLETRA.HDT.Features.EventsTrigger
{
    using LANLETRA.HDT.Functions.PCB;
    using LANLETRA.HDT.HDTLib;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class MemAddrInputForm : Form
    {
        private Button buttonCancel;
        private Button buttonOK;
        private Container components = null;
        /// <summary>
        /// Holds the object given to Init until OK replaces it; after Cancel it still holds the
        /// Init value.
        /// </summary>
        protected SPBMemDisasmObj m_MemObj = null;
        private MemoryAddressInput memoryAddressInput;

        public MemAddrInputForm()
        {
            this.InitializeComponent();
        }

        public MemAddrInputForm(uint numBytes)
        {
            this.InitializeComponent();
            // The parameterless constructor skips this, leaving the control's byte count
            // unchanged.
            this.memoryAddressInput.NumOfBytes = numBytes;
        }

        public void ChangeCore(Core core)
        {
            this.memoryAddressInput.ChangeCore(core);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.memoryAddressInput = new MemoryAddressInput();
            base.SuspendLayout();
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(0x178, 0x48);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(0x1d0, 0x48);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.memoryAddressInput.core = null;
            this.memoryAddressInput.Location = new Point(0, 8);
            this.memoryAddressInput.Name = "memoryAddressInput";
            this.memoryAddressInput.Size = new Size(0x21a, 60);
            this.memoryAddressInput.TabIndex = 3;
            base.AcceptButton = this.buttonOK;
            base.AutoScaleBaseSize = new Size(5, 13);
            base.CancelButton = this.buttonCancel;
            base.ClientSize = new Size(0x220, 0x65);
            base.Controls.Add(this.memoryAddressInput);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Name = "MemAddrInputForm";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Memory Address";
            base.ResumeLayout(false);
        }

        public void Init(Core core)
        {
            this.memoryAddressInput.Init(core, false);
        }

        public void Init(SPBMemDisasmObj memObj)
        {
            this.m_MemObj = memObj;
            this.memoryAddressInput.Init(memObj, false);
        }

        public void ReCreateMemObj()
        {
            // The returned object is discarded, so MemObj keeps its previous value.
            this.memoryAddressInput.CreateEmptyMemObj(true);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.m_MemObj = this.memoryAddressInput.CreateEmptyMemObj(true);
        }

        public SPBMemDisasmObj MemObj
        {
            get
            {
                return this.m_MemObj;
            }
        }
    }
}
