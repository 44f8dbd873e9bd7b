using System;
using System.Windows.Forms;
using log4net;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    /// <summary>
    /// Holds the work and cancel callbacks and the progress size, and hands them to a new progress
    /// dialog on each start.
    /// </summary>
    public class SmartProgressController
    {
        #region Private fields.
        private string progressTitle;
        private WorkDelegate work;
        private CancelDelegate cancel;
        private int progressMaximum;
        private int progressWorkIncrement;

        #endregion
        #region Constructors
        /// <summary>
        /// Defaults give one hundred steps of one unit each, but no work callback, so Work must be
        /// set before starting.
        /// </summary>
        public SmartProgressController()
        {
            ProgressMaximum = 100;
            ProgressWorkIncrement = 1;
        }
        /// <summary>
        /// The total units of work  equals the total number of iterations through SmartProgressBar.Work.
        /// </summary>
        /// <param name="progressMaximum">The maximum value of the progress bar. 
        /// The progress bar increments by progressWorkIncrement each time SmartProgressBar.Work is called</param>
        /// <param name="progressWorkIncrement">The value the progress bar increments for each call to SmartProgressBar.Work</param>
        /// <param name="work">The work to perform. WorkCompletedEventArgs is used to signal that this unit of work is complete
        /// or that the work is cancelled</param>
        /// <param name="cancel">The cancel. See parameter details for "work"</param>
        public SmartProgressController(int progressMaximum, 
            int progressWorkIncrement,
            WorkDelegate work,
            CancelDelegate cancel)
        {
            ProgressMaximum=progressMaximum;
            ProgressWorkIncrement=progressWorkIncrement;
            this.work=work;
            this.cancel=cancel;
        }
        #endregion
        #region Public properties
        public WorkDelegate Work { set { work=value; } }
        public CancelDelegate Cancel { set { cancel=value; } }
        public string ProgressTitle { get { return progressTitle;} set{ progressTitle=value;  } }
        /// <summary>
        /// The total units of work  equals the total number of iterations through SmartProgressBar.Work.
        /// </summary>
        /// <param name="progressMaximum">The maximum value of the progress bar. 
        /// The progress bar increments by progressWorkIncrement each time SmartProgressBar.Work is called</param>
        /// <param name="progressWorkIncrement">The value the progress bar increments for each call to SmartProgressBar.Work</param>
        /// <param name="work">The work to perform. WorkCompletedEventArgs is used to signal that this unit of work is complete
        /// or that the work is cancelled</param>
        /// <param name="cancel">The cancel. See parameter details for "work"</param>
        public bool SetProgressParameters(int progressMaximum, 
            int progressWorkIncrement,
            WorkDelegate work,
            CancelDelegate cancel)
        {
            // Only field assignments happen here, so the false return only covers the catch path.
            try
            {
                ProgressMaximum=progressMaximum;
                ProgressWorkIncrement=progressWorkIncrement;
                this.work=work;
                this.cancel=cancel;
                return true;
            }
            catch (Exception E)
            {

                return false;
            }

        }
        public int ProgressWorkIncrement
        {
            get { return progressWorkIncrement; }
            set { progressWorkIncrement = value; }
        }

        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set { progressMaximum = value; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Each call builds fresh event arguments and a fresh dialog, so no progress carries over
        /// between runs.
        /// </summary>
        public void StartProgress()
        {
            SmartProgressBar.ProgressEventArgs pe = new ProgressEventArgs();
            pe.OverallCompletedWork = 0;

            // The cancel callback is optional; without it the work callback must check
            // WorkIsCancelled itself.
            if (cancel != null)
                pe.Cancel += new CancelDelegate(cancel);
            pe.ProgressTitle = this.ProgressTitle;
            pe.WorkIsDone = false;
            // TotalWork is the byte count, not a chunk count; the increment sets how many
            // callbacks run.
            pe.TotalWork = ProgressMaximum;
            SmartProgressBar smartProgress = new SmartProgressBar();
            smartProgress.progressHandler(this, pe);
            smartProgress.OK = false;        
        }
        #endregion
    }
}
