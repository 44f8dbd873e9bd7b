/*
 * A form that takes a memory address for a chosen node and core, translates it to linear and
 * physical form, shows both, and opens a cache-line translation feature for each checked cache.
 * The constructor sets up the node/core selector and binds the address input to a core. The
 * Translate button calls GetAddresses, which translates through that core's operating mode. It
 * then passes node, core, both addresses and the raw input to every opened feature as one shared
 * parameter list.
 */
using System;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
	public class FrmCLTAll : System.Windows.Forms.Form, IHDTForm
	{
		private MemoryAddressInput memoryAddressInput;
		private System.Windows.Forms.Label laAddress;
		private System.Windows.Forms.CheckBox cbDCache;
		private System.Windows.Forms.CheckBox cbICache;
		private System.Windows.Forms.CheckBox cbL2Cache;
		private System.Windows.Forms.Button buTranslate;
		private HDTFeatureController nodeCoreController;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private string m_featureName;

		public FrmCLTAll(string featureName, CacheLineTransController c)
		{
			InitializeComponent();
			m_featureName = featureName;

			nodeCoreController.ButtonsVisible = false;
			nodeCoreController.InitializeNodeCore(Platform.Current.CoresPerNode);
			// The address input is bound to the core selected at this point, before the node and
			// core saved under the feature name are applied below.
			Core core = Platform.Current[nodeCoreController.GetSelectedNode(),nodeCoreController.GetSelectedCore()];

			memoryAddressInput.Init(core,false);
			memoryAddressInput.UseAddressOnly = true;
			nodeCoreController.SetNodeCore(PropertyPage.GetNode(m_featureName,"Open with Node"),PropertyPage.GetCore(m_featureName,"Open with Core"));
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
			this.memoryAddressInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.laAddress = new System.Windows.Forms.Label();
			this.cbDCache = new System.Windows.Forms.CheckBox();
			this.cbICache = new System.Windows.Forms.CheckBox();
			this.cbL2Cache = new System.Windows.Forms.CheckBox();
			this.buTranslate = new System.Windows.Forms.Button();
			this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.SuspendLayout();
			// 
			// memoryAddressInput
			// 
			this.memoryAddressInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
			this.memoryAddressInput.AutoPhysType = false;
			this.memoryAddressInput.core = null;
			this.memoryAddressInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_32BIT;
			this.memoryAddressInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.memoryAddressInput.Location = new System.Drawing.Point(0, 0);
			this.memoryAddressInput.Name = "memoryAddressInput";
			this.memoryAddressInput.Size = new System.Drawing.Size(568, 59);
			this.memoryAddressInput.TabIndex = 1;
			this.memoryAddressInput.UseDisplaySize = false;
			// 
			// laAddress
			// 
			this.laAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.laAddress.Location = new System.Drawing.Point(8, 40);
			this.laAddress.Name = "laAddress";
			this.laAddress.Size = new System.Drawing.Size(376, 23);
			this.laAddress.TabIndex = 3;
			// 
			// cbDCache
			// 
			this.cbDCache.Location = new System.Drawing.Point(32, 64);
			this.cbDCache.Name = "cbDCache";
			this.cbDCache.Size = new System.Drawing.Size(112, 24);
			this.cbDCache.TabIndex = 4;
			this.cbDCache.Text = "Data Cache";
			// 
			// cbICache
			// 
			this.cbICache.Location = new System.Drawing.Point(120, 64);
			this.cbICache.Name = "cbICache";
			this.cbICache.Size = new System.Drawing.Size(112, 24);
			this.cbICache.TabIndex = 5;
			this.cbICache.Text = "Instruction Cache";
			// 
			// cbL2Cache
			// 
			this.cbL2Cache.Location = new System.Drawing.Point(232, 64);
			this.cbL2Cache.Name = "cbL2Cache";
			this.cbL2Cache.Size = new System.Drawing.Size(112, 24);
			this.cbL2Cache.TabIndex = 6;
			this.cbL2Cache.Text = "L2 Cache";
			// 
			// buTranslate
			// 
			this.buTranslate.Location = new System.Drawing.Point(400, 64);
			this.buTranslate.Name = "buTranslate";
			this.buTranslate.Size = new System.Drawing.Size(88, 24);
			this.buTranslate.TabIndex = 7;
			this.buTranslate.Text = "Translate";
			this.buTranslate.Click += new System.EventHandler(this.buTranslate_Click);
			// 
			// nodeCoreController
			// 
			this.nodeCoreController.ButtonsEnabled = true;
			this.nodeCoreController.ButtonsVisible = true;
			this.nodeCoreController.CoresVisible = true;
			this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.nodeCoreController.Location = new System.Drawing.Point(0, 293);
			this.nodeCoreController.Name = "nodeCoreController";
			this.nodeCoreController.NodeCoreEnabled = true;
			this.nodeCoreController.NodesVisible = true;
			this.nodeCoreController.RefreshEnabled = true;
			this.nodeCoreController.ShowAllNodeAllCoreOption = true;
			this.nodeCoreController.Size = new System.Drawing.Size(568, 24);
			this.nodeCoreController.TabIndex = 8;
			this.nodeCoreController.WriteAllEnabled = true;
			this.nodeCoreController.WriteAllVisible = true;
			this.nodeCoreController.WriteChangeEnabled = true;
			this.nodeCoreController.WriteChgVisible = true;
			// 
			// FrmCLTAll
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(568, 317);
			this.Controls.Add(this.nodeCoreController);
			this.Controls.Add(this.buTranslate);
			this.Controls.Add(this.cbL2Cache);
			this.Controls.Add(this.cbICache);
			this.Controls.Add(this.cbDCache);
			this.Controls.Add(this.laAddress);
			this.Controls.Add(this.memoryAddressInput);
			this.Name = "FrmCLTAll";
			this.Text = "FrmCLTAll";
			this.ResumeLayout(false);

		}
		#endregion

		private void buTranslate_Click(object sender, System.EventArgs e)
		{
			ulong linearAddress;
			ulong physAddress;
			
			if (GetAddresses(nodeCoreController.GetSelectedNode(),nodeCoreController.GetSelectedCore(),out linearAddress, out physAddress))
			{
				// X16 pads each value to 16 hex digits, so a linear address of 0x1000 shows as
				// 0000000000001000.
				laAddress.Text = string.Format("{0:X16} (Linear) = {1:X16} (Physical)", linearAddress, physAddress);

				// Seven entries in this fixed order, and the same list object is handed to each
				// feature created below.
				System.Collections.ArrayList paramList = new System.Collections.ArrayList();
				paramList.Add(nodeCoreController.GetSelectedNode());
				paramList.Add(nodeCoreController.GetSelectedCore());
				paramList.Add(linearAddress);
				paramList.Add(physAddress);
				paramList.Add(memoryAddressInput.AddrType);
				paramList.Add(memoryAddressInput.SegOffsetValue);
				paramList.Add(memoryAddressInput.SegValue);

				if (cbDCache.Checked)
				{
					HDTGlobals.HDTApplication.CreateFeature(FeatureNames.DCacheLineTransForm,true,paramList);
				}
				if (cbICache.Checked)
				{
					HDTGlobals.HDTApplication.CreateFeature(FeatureNames.ICacheLineTransForm,true,paramList);
				}
				if (cbL2Cache.Checked)
				{
					HDTGlobals.HDTApplication.CreateFeature(FeatureNames.L2CacheLineTransForm,true,paramList);
				}
			}
		}

		/// <summary>
		/// Returns true only when every translation step succeeds; on a failed step or an exception
		/// the message goes to the console and false is returned.
		/// </summary>
		private bool GetAddresses(int node, int core, out ulong linearAddr, out ulong physAddr)
		{
			bool rv = false;
			bool ok = true;
			linearAddr = 0;
			physAddr = 0;

			// Translation uses the operating mode of the node and core passed in, not the core the
			// address input was bound to.
			OpMode mode = Platform.Current[node,core].OperatingMode;

			try
			{
				if (memoryAddressInput.AddrType != ADDRESS_TYPE.PHYSICAL && memoryAddressInput.AddrType != ADDRESS_TYPE.LINEAR)
				{
					// A logical address is segment plus offset and is turned into a linear address;
					// a physical or linear address is taken as the linear address.
					ok = mode.LogicalToLinear(memoryAddressInput.SegValue, memoryAddressInput.SegOffsetValue,ref linearAddr);
				}
				else
				{
					// A physical address is also taken as linear here, so it still goes through
					// LinearToPhysical.
					linearAddr = memoryAddressInput.SegOffsetValue;
				}
				if (ok)
				{
					// Skipped when the logical-to-linear step failed, leaving physAddr at 0.
					ok = mode.LinearToPhysical(linearAddr, ref physAddr);
				}
				rv = ok;

				if (!ok)
				{
					System.Console.WriteLine(mode.ErrorMsg);
				}
			}
			catch(System.Exception ex)
			{
				System.Console.WriteLine(ex.Message);
			}
			return rv;
		}

		protected override bool ProcessDialogChar(char charCode)
		{
			// If we're the top-level form or control, set the focus on the mnemonic
			// and return true (the mnemonic is valid)
			if (this.ProcessMnemonic(charCode))
			{
				return true;
			}
			// If this isn’t a mnemonic, perform the base ProcessDialogChar logic
			return base.ProcessDialogChar(charCode);
		}

		#region IHDTForm Members

		public FormDataObject FormData
		{
			get 
			{
				// Builds a new object on each read from the feature name and form name; the setter
				// ignores its value.
				return new FormDataObject(m_featureName, this.Name);
			}
			set 
			{
			}
		}

		#endregion

	}
}
