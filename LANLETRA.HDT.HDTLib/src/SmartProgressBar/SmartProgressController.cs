/*
 * Runs a unit of work in fixed-size steps behind a modal progress form, calling the work delegate
 * repeatedly with one shared ProgressEventArgs. StartProgress initialises the counters, then
 * blocks in ShowDialog. StartUpdate loops DoProgressUpdate while m_bUpdatingProgress is true. Each
 * pass advances the count by m_iUpdateIncrement and updates the overall percentage, the segment
 * bar and the time estimate. The run stops when the total is reached, when cancellation is flagged
 * or when an exception occurs. EndProgress then clears the flag and closes the form.
 */
using System;
using System.Windows.Forms;
namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
	public class SmartProgressController
	{
		protected FrmSmartProgressBar m_progressForm = null;
		protected WorkDelegate m_dProgressMethod = null;
		protected CancelDelegate m_dCancelMethod = null;
		protected ProgressEventArgs m_eventArgs = new ProgressEventArgs();
		protected bool m_bUpdatingProgress = false;

		protected DateTime m_tLastTime;
		protected TimeSpan m_tPrevTimeSpan;

		protected int m_iOverallWorkCompleted = 0;
		protected int m_iOverallTotal = 0;
		protected int m_iUpdateIncrement = 0;

		/// <summary>
		/// A value of -1 means unset; InitProgress substitutes 10 segments.
		/// </summary>
		protected int m_iSegmentCount = -1;
		protected int m_iSegmentSize = 0;
		private object m_tag;

		public SmartProgressController(int totalOverallWork, int workIncrement, WorkDelegate featureMethod, CancelDelegate cancelMethod)
		{
			m_dProgressMethod = featureMethod;
			m_dCancelMethod = cancelMethod;
			m_iOverallTotal = totalOverallWork;
			m_iUpdateIncrement = workIncrement;

			m_progressForm = new FrmSmartProgressBar(this);
		}

		public int SegmentCount
		{
			set{ m_iSegmentCount = value; }
		}
		public bool CancelButtonEnabled
		{
			set{ if(m_progressForm != null){ m_progressForm.EnableCancelButton( value); } }
		}
		public string ProgressTitle
		{
			set{ if(value != null && m_progressForm != null){ m_progressForm.Text = value; } }
		}

		public object Tag
		{
			set{ m_tag = value; }
		}
		public void StartProgress()
		{
			// The m_bUpdatingProgress check stops a second start while a run is active.
			if(m_dProgressMethod != null && m_eventArgs != null && !m_bUpdatingProgress)
			{
				if(InitProgress())
				{
					if(m_progressForm != null)
					{
						m_progressForm.ShowDialog();
					}
				}
			}
		}
		protected bool InitProgress()
		{
			bool bReturnVal = false;

			if(m_progressForm != null && m_iOverallTotal > 0)
			{
				if(m_iSegmentCount == -1)
					m_iSegmentCount = 10;
				m_iSegmentSize = m_iOverallTotal / m_iSegmentCount;

				// Large increments widen the segment. Example: total 1000 with 10 segments gives a
				// size of 100, and an increment of 60 (more than 50) makes it 240. An increment of
				// 300 gives 1200, which is clamped to 1000.
				if(m_iUpdateIncrement > 0.5 * m_iSegmentSize)
				{
					m_iSegmentSize = m_iUpdateIncrement * 4;
					if(m_iSegmentSize > m_iOverallTotal)
					{
						m_iSegmentSize = m_iOverallTotal;
					}
				}
				// The form's segment scale is set to 100, matching the percentage that
				// UpdateSegment computes.
				m_progressForm.SetSegmentSize(100);
				m_bUpdatingProgress = true;
				m_eventArgs.InitArgs(m_iOverallTotal);

				m_iOverallWorkCompleted = 0;
				// The tag is copied into the shared args so the work delegate can read it through
				// Tag.
				m_eventArgs.m_tag = m_tag;

				m_tLastTime = DateTime.Now;

				bReturnVal = true;
			}

			return bReturnVal;
		}
		
		public void StartUpdate()
		{
			while (m_bUpdatingProgress)
			{
				DoProgressUpdate(m_eventArgs);
			}
		}
		protected void DoProgressUpdate(ProgressEventArgs e)
		{
			try
			{
				// Pumping messages before each work call keeps the form responsive and lets a
				// cancel click run between steps.
				Application.DoEvents();

				m_dProgressMethod(e);

				// Progress is counted here, not by the delegate: each call is treated as exactly
				// one increment. Example: total 1000 and increment 300 finish after the 4th call
				// (1200 ≥ 1000).
				m_iOverallWorkCompleted += m_iUpdateIncrement;
				e.OverallCompletedWork = m_iOverallWorkCompleted;
				e.RemainingWork = m_iOverallTotal - e.OverallCompletedWork;

				if(e.OverallCompletedWork >= m_iOverallTotal)
				{
					//ensure progress forms show 100% completion
					m_progressForm.OverallVal = m_progressForm.OverallMax;
					Application.DoEvents();

					e.WorkIsDone = true;
				}

				if(e.WorkIsDone || e.WorkIsCancelled)
				{
					EndProgress();
				}
				else
				{
					//update overall progress
					m_progressForm.OverallVal = (int)((float)e.OverallCompletedWork / (float)m_iOverallTotal * 100);

					//update segment progress
					UpdateSegment(e);

					// update time/etc
					m_progressForm.RemainingTime = UpdateRemainingTime(ref m_tLastTime, DateTime.Now);
				}
			}
			catch(Exception e1)
			{
				// Any exception from the delegate or the form ends the run as if it were done, and
				// the exception is discarded.
				m_eventArgs.WorkIsDone = true;
				EndProgress();
			}
		}
		protected bool UpdateSegment(ProgressEventArgs e)
		{
			if(e==null || m_progressForm.SegmentMax == 0 || m_iSegmentSize == 0)
				return false;

			// Example: segment size 240 and 600 completed gives a remainder of 120, shown as 50%;
			// 480 completed gives 0 and shows a full segment.
			uint dTotalCount = (uint)e.OverallCompletedWork % (uint)m_iSegmentSize;

			if(dTotalCount==0 && e.OverallCompletedWork > 0)
			{
				m_progressForm.SegmentVal = m_progressForm.SegmentMax;
			}
			else
			{
				//update segment progress
				m_progressForm.SegmentVal = (int)((float)dTotalCount * 100f / m_iSegmentSize);
			}

			return true;
		}
		protected string UpdateRemainingTime(ref DateTime last, DateTime current)
		{
			long newTicks;  
			TimeSpan timeRemaining;
			string remaining = "";

			// If no whole millisecond has passed, an empty string is returned, but last is still
			// advanced.
			if((current.Ticks / TimeSpan.TicksPerMillisecond) > (last.Ticks / TimeSpan.TicksPerMillisecond))
			{
				//calculate estimated time remaining
				timeRemaining = current.Subtract(last);
				// The elapsed time of the last step is scaled by a factor built from the form's
				// remaining overall value, the increment and the total.
				newTicks = timeRemaining.Ticks * 
					(long)(m_progressForm.GetRemainingOverall() / m_iUpdateIncrement 
					* m_iOverallTotal);

				timeRemaining = new TimeSpan( newTicks);
				// A new estimate is kept only on the first pass or when it is smaller, so the
				// displayed time never rises.
				if(m_tPrevTimeSpan.Ticks == 0  
					|| timeRemaining.Ticks / TimeSpan.TicksPerMillisecond <
					m_tPrevTimeSpan.Ticks / TimeSpan.TicksPerMillisecond)
				{
					m_tPrevTimeSpan = timeRemaining;
				}

				// Only the Minutes and Seconds components are shown, so any hours are dropped.
				remaining = m_tPrevTimeSpan.Minutes + " minutes " + m_tPrevTimeSpan.Seconds + " seconds";
			}
			
			last = current;
			return remaining;
		}

		protected void EndProgress()
		{
			// Clearing the flag ends the StartUpdate loop, and closing the form lets ShowDialog
			// return.
			m_bUpdatingProgress = false;
            if (m_progressForm != null)
            {
                m_progressForm.Close();
            }
		}
		public void CancelProgress(int overallPercent)
		{
			m_eventArgs.WorkIsCancelled = true;

			// Example: a cancel at 40% of a total of 1000 records 400 completed.
			if(m_progressForm != null && overallPercent >=0 && overallPercent <= m_progressForm.OverallMax)
			{
				//for display purposes
				m_eventArgs.OverallCompletedWork = (int)(overallPercent / 100f * 
					m_iOverallTotal);
				m_eventArgs.RemainingWork = 0;

				//for processing purposes
				m_iOverallWorkCompleted = m_eventArgs.OverallCompletedWork;
			}
			if(m_dCancelMethod != null)
			{
				// The cancel delegate receives the args after these adjustments.
				m_dCancelMethod(m_eventArgs);
			}
		}
	}
}
