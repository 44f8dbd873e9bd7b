namespace LANLETRA.HDT.Features.CacheDiagnosticLoader {
    using System;
    using System.Windows.Forms;

    using LANLETRA.HDT.HDTLib.PollingWindow;

    /// <summary>
    /// The DBRdy wait dialog of 013, driven by the loader form's own timer: it shows the time since
    /// it was created, and its HDT On and Cancel buttons end the wait.
    /// </summary>
    public class TimerDialog : FrmPollingDBRdy {
        private DateTime m_start = DateTime.Now;

        public TimerDialog(Form owner) {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = owner.Text;
        }

        /// <summary>
        /// The base polling also runs, so the dialog closes on DBReady even when the owner's timer
        /// has stopped on a tick that came before the dialog was shown.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            Init();
            m_tiPollTimer.Start();
        }

        public void UpdateTime() {
            m_laPollingTime.Text = (int)(DateTime.Now - m_start).TotalSeconds + " seconds";
        }
    }
}
