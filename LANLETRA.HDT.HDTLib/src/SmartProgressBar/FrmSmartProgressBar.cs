/*
 * Progress dialog with two bars, each with a percentage label, plus a status line and an estimated
 * remaining time line. The segment bar's range is set by the caller, and the overall bar is fixed
 * at 0 to 100. A SmartProgressController creates the form and pushes values into it through the
 * public properties. The form has no control box, so its Cancel button is how the user cancels;
 * the button passes the current overall percent back to the controller. Updates begin only after
 * the form first paints: Load attaches a Paint handler that removes itself and calls StartUpdate
 * once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    public class FrmSmartProgressBar : System.Windows.Forms.Form
    {
        protected System.Windows.Forms.Button		m_bCancelProgress;
        protected System.Windows.Forms.GroupBox		m_gbSegmentProgress;
        protected System.Windows.Forms.GroupBox		m_gbOverallProgress;
        protected System.Windows.Forms.Label		m_lOverallPercent;
        protected System.Windows.Forms.ProgressBar	m_pbOverallProgress;
        protected System.Windows.Forms.Label		m_lSegmentPercent;
        protected System.Windows.Forms.ProgressBar	m_pbSegmentProgress;
        protected System.Windows.Forms.Label		m_lProgressStatus;
        protected System.Windows.Forms.Label		m_lRemainingTime;
        // Required by designer.
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Status and time-label texts; because they are protected fields, a derived form can
        /// replace them.
        /// </summary>
        protected string STATUS_CANCELLING = "Status:  Cancelling...";
        protected string EST_TIME = "Estimated Remaining Time: ";
        protected string STATUS_PROCESSING = "Status:  Processing...";

        /// <summary>
        /// Controller that receives the StartUpdate and CancelProgress calls; the constructor sets
        /// it and does not check it for null.
        /// </summary>
        protected SmartProgressController parent = null;
		
        public FrmSmartProgressBar(SmartProgressController controller)
        {
            InitializeComponent();
            parent = controller;
            m_lProgressStatus.Text = this.STATUS_PROCESSING;
            SetOverallRange();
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
			this.m_bCancelProgress = new System.Windows.Forms.Button();
			this.m_gbSegmentProgress = new System.Windows.Forms.GroupBox();
			this.m_lSegmentPercent = new System.Windows.Forms.Label();
			this.m_pbSegmentProgress = new System.Windows.Forms.ProgressBar();
			this.m_gbOverallProgress = new System.Windows.Forms.GroupBox();
			this.m_lProgressStatus = new System.Windows.Forms.Label();
			this.m_lRemainingTime = new System.Windows.Forms.Label();
			this.m_lOverallPercent = new System.Windows.Forms.Label();
			this.m_pbOverallProgress = new System.Windows.Forms.ProgressBar();
			this.m_gbSegmentProgress.SuspendLayout();
			this.m_gbOverallProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_bCancelProgress
			// 
			this.m_bCancelProgress.Location = new System.Drawing.Point(384, 208);
			this.m_bCancelProgress.Name = "m_bCancelProgress";
			this.m_bCancelProgress.TabIndex = 2;
			this.m_bCancelProgress.Text = "Cancel";
			this.m_bCancelProgress.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// m_gbSegmentProgress
			// 
			this.m_gbSegmentProgress.Controls.Add(this.m_lSegmentPercent);
			this.m_gbSegmentProgress.Controls.Add(this.m_pbSegmentProgress);
			this.m_gbSegmentProgress.Location = new System.Drawing.Point(8, 16);
			this.m_gbSegmentProgress.Name = "m_gbSegmentProgress";
			this.m_gbSegmentProgress.Size = new System.Drawing.Size(472, 64);
			this.m_gbSegmentProgress.TabIndex = 8;
			this.m_gbSegmentProgress.TabStop = false;
			this.m_gbSegmentProgress.Text = "Current Progress";
			// 
			// m_lSegmentPercent
			// 
			this.m_lSegmentPercent.Location = new System.Drawing.Point(224, 16);
			this.m_lSegmentPercent.Name = "m_lSegmentPercent";
			this.m_lSegmentPercent.Size = new System.Drawing.Size(40, 16);
			this.m_lSegmentPercent.TabIndex = 9;
			this.m_lSegmentPercent.Text = "0%";
			// 
			// m_pbSegmentProgress
			// 
			this.m_pbSegmentProgress.Location = new System.Drawing.Point(16, 32);
			this.m_pbSegmentProgress.Name = "m_pbSegmentProgress";
			this.m_pbSegmentProgress.Size = new System.Drawing.Size(440, 16);
			this.m_pbSegmentProgress.TabIndex = 8;
			// 
			// m_gbOverallProgress
			// 
			this.m_gbOverallProgress.Controls.Add(this.m_lProgressStatus);
			this.m_gbOverallProgress.Controls.Add(this.m_lRemainingTime);
			this.m_gbOverallProgress.Controls.Add(this.m_lOverallPercent);
			this.m_gbOverallProgress.Controls.Add(this.m_pbOverallProgress);
			this.m_gbOverallProgress.Location = new System.Drawing.Point(8, 88);
			this.m_gbOverallProgress.Name = "m_gbOverallProgress";
			this.m_gbOverallProgress.Size = new System.Drawing.Size(472, 112);
			this.m_gbOverallProgress.TabIndex = 9;
			this.m_gbOverallProgress.TabStop = false;
			this.m_gbOverallProgress.Text = "Overall Progress";
			// 
			// m_lProgressStatus
			// 
			this.m_lProgressStatus.Location = new System.Drawing.Point(16, 64);
			this.m_lProgressStatus.Name = "m_lProgressStatus";
			this.m_lProgressStatus.Size = new System.Drawing.Size(200, 16);
			this.m_lProgressStatus.TabIndex = 9;
			this.m_lProgressStatus.Text = "Status:";
			// 
			// m_lRemainingTime
			// 
			this.m_lRemainingTime.Location = new System.Drawing.Point(16, 80);
			this.m_lRemainingTime.Name = "m_lRemainingTime";
			this.m_lRemainingTime.Size = new System.Drawing.Size(304, 16);
			this.m_lRemainingTime.TabIndex = 8;
			this.m_lRemainingTime.Text = "Estimated Remaining Time:";
			// 
			// m_lOverallPercent
			// 
			this.m_lOverallPercent.Location = new System.Drawing.Point(228, 16);
			this.m_lOverallPercent.Name = "m_lOverallPercent";
			this.m_lOverallPercent.Size = new System.Drawing.Size(40, 16);
			this.m_lOverallPercent.TabIndex = 7;
			this.m_lOverallPercent.Text = "0%";
			// 
			// m_pbOverallProgress
			// 
			this.m_pbOverallProgress.Location = new System.Drawing.Point(16, 32);
			this.m_pbOverallProgress.Name = "m_pbOverallProgress";
			this.m_pbOverallProgress.Size = new System.Drawing.Size(440, 15);
			this.m_pbOverallProgress.TabIndex = 6;
			// 
			// FrmSmartProgressBar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 238);
			this.ControlBox = false;
			this.Controls.Add(this.m_bCancelProgress);
			this.Controls.Add(this.m_gbSegmentProgress);
			this.Controls.Add(this.m_gbOverallProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FrmSmartProgressBar";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Progress";
			this.Load += new System.EventHandler(this.FrmSmartProgressBar_Load);
			this.m_gbSegmentProgress.ResumeLayout(false);
			this.m_gbOverallProgress.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public methods
        public string RemainingTime
        {
            set
            {
	            // Null clears the estimate and leaves only the prefix.
	            if ( value == null )
	            {
		            m_lRemainingTime.Text = EST_TIME;
	            }
	            else
	            {
		            // Skips the assignment when the label already ends with the same text, so
		            // repeated identical values do not reassign it.
		            if ( !m_lRemainingTime.Text.EndsWith( value ) )
		            {
		                m_lRemainingTime.Text = EST_TIME + value;
		            }
	            }
            }
        }

        public void EnableCancelButton(bool enabled)
        {
            m_bCancelProgress.Enabled = enabled;
        }

		protected void SetOverallRange()
		{
			m_pbOverallProgress.Minimum = 0;
			m_pbOverallProgress.Maximum = 100;
			m_pbOverallProgress.Step = 1;
			m_pbOverallProgress.Value = m_pbOverallProgress.Minimum;
		}

		public void SetSegmentSize( int maximum )
		{
			// A negative size is clamped to 0, which makes GetProgressPercent report 0%.
			if( maximum < 0 )
			{
				maximum = 0;
			}
			m_pbSegmentProgress.Minimum = 0;
			m_pbSegmentProgress.Maximum = maximum;
			m_pbSegmentProgress.Value = m_pbSegmentProgress.Minimum;
		}

		protected string GetProgressPercent( ProgressBar progressBar )
		{
			string tmpStr = "";
        
			if( progressBar != null )
			{
				float tmpPercent = 0;
				// A zero maximum would divide by zero, so the percent stays 0 in that case.
				if( progressBar.Maximum > 0 )
				{
					// Truncated, not rounded: a value of 37 with a maximum of 150 gives 24.67,
					// shown as "24%".
					tmpPercent = ((float)progressBar.Value)/((float)(progressBar.Maximum)) * 100;
				}
				tmpStr = ((int)tmpPercent).ToString()+"%";
			}
			return tmpStr;
		}

		public float GetRemainingOverall()
		{
			// Fraction of the overall bar still to go; for example, a value of 40 gives (100 - 40)
			// / 100 = 0.6.
			return (m_pbOverallProgress.Maximum - m_pbOverallProgress.Value) / 100.0F;
		}

		public int OverallMax 
		{ 
			get { return m_pbOverallProgress.Maximum; }
		}

		public int SegmentMax 
		{ 
			get { return m_pbSegmentProgress.Maximum; }
		}

        public int OverallVal
        {
            set
            {
                // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
                // so callers must stay within 0..100 here and within 0..SegmentMax for SegmentVal.
                m_pbOverallProgress.Value = value;
	            m_lOverallPercent.Text = GetProgressPercent(m_pbOverallProgress);
            }
        }
        public int SegmentVal
        {
            get { return m_pbSegmentProgress.Value; }
            set
            {
                m_pbSegmentProgress.Value = value;
	            m_lSegmentPercent.Text = GetProgressPercent(m_pbSegmentProgress);
            }
        }
        #endregion
        #region Protected methods

        protected void cancelButton_Click(object sender, System.EventArgs e)
        {
            m_bCancelProgress.Enabled = false;
            m_lProgressStatus.Text = this.STATUS_CANCELLING;
            // The overall label always has the form "N%", since it starts as "0%" and is set only
            // through GetProgressPercent; dropping the last character leaves an integer to parse.
            string tmpString = m_lOverallPercent.Text.Remove(m_lOverallPercent.Text.Length - 1, 1);
            int old = System.Convert.ToInt32(tmpString, 10);
            parent.CancelProgress(old);
        }

        protected void FrmSmartProgressBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // message pump problem resolution starts here
            base.Paint -= new System.Windows.Forms.PaintEventHandler(FrmSmartProgressBar_Paint);
            // Because the handler is removed first, StartUpdate runs on the first paint only, not
            // on every repaint.
            parent.StartUpdate();
            // message pump problem resolution ends here
        }

        private void FrmSmartProgressBar_Load(object sender, System.EventArgs e)
        {
            // message pump problem resolution starts here
            base.Paint += new PaintEventHandler(this.FrmSmartProgressBar_Paint);
            // message pump problem resolution ends here
        }
        #endregion
    }
}
