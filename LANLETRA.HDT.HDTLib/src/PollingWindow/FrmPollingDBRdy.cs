/*
 * Shows a modal dialog that waits for JTagOperation.IsDBReadyAssertedAll to return true, checks it
 * once per timer tick and displays how long it has waited. StartPolling returns at once if the
 * condition already holds. Otherwise it resets the counters, starts the timer and blocks in
 * ShowDialog. Each tick either closes the form when the condition is met or advances the counter
 * and rearms the timer. Cancel sets a flag that stops further ticks and makes the returned result
 * Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.HDTLib.PollingWindow
{
	public class FrmPollingDBRdy : System.Windows.Forms.Form
	{
		// 1 second
		private const int TIME_INTERVAL = 1000;

		private System.Windows.Forms.GroupBox        m_gbPollingGroup;
		private System.Windows.Forms.Label           m_laPollingLabel;
		protected System.Windows.Forms.Label         m_laPollingTime;
		private System.Windows.Forms.Button          m_buHdtOn;
		private System.Windows.Forms.Button          m_buAssertDBReq;
		private System.Windows.Forms.Button          m_buCancel;
		protected System.Windows.Forms.Timer         m_tiPollTimer;
		private System.ComponentModel.IContainer     components;			// Required by designer.

        /// <summary>
        /// Ticks since Init, shown as the polling time.
        /// </summary>
        protected int                   m_elapsedTime = 0;
        /// <summary>
        /// Set by Cancel; once true, Timer_Tick leaves the timer stopped.
        /// </summary>
        protected bool                  m_exitFlag = false;
		/// <summary>
		/// Result returned by StartPolling: OK unless Cancel was clicked.
		/// </summary>
		protected DialogResult          m_modalResult = DialogResult.OK;


		public FrmPollingDBRdy()
		{
			InitializeComponent();
            m_buAssertDBReq.Visible = false;
			m_tiPollTimer.Interval = TIME_INTERVAL;
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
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
			this.m_gbPollingGroup = new System.Windows.Forms.GroupBox();
			this.m_buCancel = new System.Windows.Forms.Button();
			this.m_buAssertDBReq = new System.Windows.Forms.Button();
			this.m_buHdtOn = new System.Windows.Forms.Button();
			this.m_laPollingTime = new System.Windows.Forms.Label();
			this.m_laPollingLabel = new System.Windows.Forms.Label();
			this.m_tiPollTimer = new System.Windows.Forms.Timer(this.components);
			this.m_gbPollingGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_gbPollingGroup
			// 
			this.m_gbPollingGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.m_gbPollingGroup.Controls.Add(this.m_buCancel);
			this.m_gbPollingGroup.Controls.Add(this.m_buAssertDBReq);
			this.m_gbPollingGroup.Controls.Add(this.m_buHdtOn);
			this.m_gbPollingGroup.Controls.Add(this.m_laPollingTime);
			this.m_gbPollingGroup.Controls.Add(this.m_laPollingLabel);
			this.m_gbPollingGroup.Location = new System.Drawing.Point(8, 8);
			this.m_gbPollingGroup.Name = "m_gbPollingGroup";
			this.m_gbPollingGroup.Size = new System.Drawing.Size(232, 104);
			this.m_gbPollingGroup.TabIndex = 0;
			this.m_gbPollingGroup.TabStop = false;
			// 
			// m_buCancel
			// 
			this.m_buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_buCancel.Location = new System.Drawing.Point(88, 64);
			this.m_buCancel.Name = "m_buCancel";
			this.m_buCancel.TabIndex = 4;
			this.m_buCancel.Text = "Cancel";
			this.m_buCancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// m_buAssertDBReq
			// 
			this.m_buAssertDBReq.Location = new System.Drawing.Point(168, 64);
			this.m_buAssertDBReq.Name = "m_buAssertDBReq";
			this.m_buAssertDBReq.Size = new System.Drawing.Size(88, 23);
			this.m_buAssertDBReq.TabIndex = 3;
			this.m_buAssertDBReq.Text = "Assert DBReq";
			this.m_buAssertDBReq.Visible = false;
			this.m_buAssertDBReq.Click += new System.EventHandler(this.AssertDBReq_Click);
			// 
			// m_buHdtOn
			// 
			this.m_buHdtOn.Location = new System.Drawing.Point(8, 64);
			this.m_buHdtOn.Name = "m_buHdtOn";
			this.m_buHdtOn.TabIndex = 2;
			this.m_buHdtOn.Text = "HDT On";
			this.m_buHdtOn.Click += new System.EventHandler(this.HdtOn_Click);
			// 
			// m_laPollingTime
			// 
			this.m_laPollingTime.Location = new System.Drawing.Point(88, 24);
			this.m_laPollingTime.Name = "m_laPollingTime";
			this.m_laPollingTime.Size = new System.Drawing.Size(128, 23);
			this.m_laPollingTime.TabIndex = 1;
			this.m_laPollingTime.Text = "0 seconds";
			// 
			// m_laPollingLabel
			// 
			this.m_laPollingLabel.Location = new System.Drawing.Point(16, 24);
			this.m_laPollingLabel.Name = "m_laPollingLabel";
			this.m_laPollingLabel.Size = new System.Drawing.Size(72, 16);
			this.m_laPollingLabel.TabIndex = 0;
			this.m_laPollingLabel.Text = "Polling Time:";
			// 
			// m_tiPollTimer
			// 
			this.m_tiPollTimer.Interval = 1000;
			this.m_tiPollTimer.Tick += new System.EventHandler(this.Timer_Tick);
			// 
			// FrmPollingDBRdy
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 126);
			this.Controls.Add(this.m_gbPollingGroup);
			this.Name = "FrmPollingDBRdy";
			this.ShowInTaskbar = false;
			this.Text = "Polling DBRdy";
			this.m_gbPollingGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Blocks until polling ends because StartPolling uses ShowDialog; the result can be read
		/// afterwards from PollingDialogResult.
		/// </summary>
		public void Show()
		{
		    StartPolling();
		}

		public DialogResult PollingDialogResult
		{
			get
			{
			    return m_modalResult;
			}
		}

		public DialogResult StartPolling()
		{
			// Reset so that a Cancel from an earlier run does not carry over.
			m_modalResult = DialogResult.OK;
			if(!JTagOperation.IsDBReadyAssertedAll())
			{ // DBRdy is not asserted
				Init();
				m_tiPollTimer.Start();
				this.ShowDialog();
				m_tiPollTimer.Stop();
			}

			return m_modalResult;
		}

		protected void Init()
		{
			m_elapsedTime = 0;
			m_exitFlag = false;
			m_laPollingTime.Text = "0 seconds";
			// Stopped and disabled so that no tick arrives before StartPolling starts the timer.
			m_tiPollTimer.Stop();
			m_tiPollTimer.Enabled = false;
		}

		protected void Timer_Tick(object sender, System.EventArgs e)
		{
			int seconds;
			int minutes;

			// The timer stays stopped during the JTAG check and is re-enabled only at the end, so
			// a slow query cannot pile up ticks; an early return or a Cancel leaves it stopped.
			m_tiPollTimer.Stop();
			if(!m_exitFlag)
			{
                if (JTagOperation.IsDBReadyAssertedAll())
				{
					// Closing here leaves m_modalResult at OK.
					this.Close();
					return;
				}
				m_elapsedTime++;

                if (m_elapsedTime >= 60)
                {
                    // For example, 75 ticks show as "1 minutes 15 seconds".
                    seconds = m_elapsedTime % 60;
                    minutes = m_elapsedTime / 60;
                    m_laPollingTime.Text = minutes.ToString() + " minutes " + seconds.ToString() + " seconds";
                }
                else
                {
                    m_laPollingTime.Text = m_elapsedTime + " seconds";
                }
				m_tiPollTimer.Enabled = true;
			}
		}

		protected void HdtOn_Click(object sender, System.EventArgs e)
		{
			m_buHdtOn.Enabled = false;
			JTagOperation.EnterHDTDebugModeAll();
		}

		protected void Cancel_Click(object sender, System.EventArgs e)
		{
			// The button's DialogResult of Cancel closes the modal dialog; these fields make
			// StartPolling report Cancel and stop any pending tick.
			m_exitFlag = true;
			m_modalResult = DialogResult.Cancel;
		}

		protected void AssertDBReq_Click(object sender, System.EventArgs e)
		{
			m_buAssertDBReq.Enabled = false;
			JTagOperation.AssertDBReqAll(true);
		}
	}
}
