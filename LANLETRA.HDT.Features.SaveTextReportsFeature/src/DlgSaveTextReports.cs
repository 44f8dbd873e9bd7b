using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	/// <summary>
	/// Summary description for FrmSaveTextReports : DontSaveThis Form is used as the GUI Form.  To be used in Standalone Dlg mode only
	/// </summary>
	public class DlgSaveTextReports : FrmSaveTextReports
	{

		private System.ComponentModel.IContainer components = null;

		public DlgSaveTextReports(string featureName, SaveTextReportsController controller)
			: base(featureName, controller)
		{
			// The standalone dialog shows OK and Cancel and hides the export button and the
			// feature controller strip.
			InitializeComponent();
			buCancel.Visible = true;
			buOK.Visible = true;
			buExportReport.Visible = false;
			this.hdtFeatureController1.Visible = false;

			// Prefill the file box from the controller so the dialog opens on the current
			// destination.
			tbFileName.Text = controller.FileName;
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Designer generated code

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
