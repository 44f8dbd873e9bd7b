/*
 * Carries the progress state that is handed to each work callback and to the cancel callback.
 * InitArgs resets it for a new run. Tag can only be set from within this assembly.
 */
using System;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
	public class ProgressEventArgs : EventArgs
	{
		protected bool m_bWorkIsDone = false;
		protected int m_overallCompletedWork = 0;
		protected int m_remainingWork = 0;
		protected bool m_bWorkIsCancelled = false;
		internal object m_tag;

		public ProgressEventArgs()
		{
		}
		/// <summary>
		/// Example: InitArgs(500) clears both flags, sets completed to 0 and remaining to 500.
		/// </summary>
		public void InitArgs(int total)
		{
			m_bWorkIsDone = false;
			m_overallCompletedWork = 0;
			m_remainingWork = total;
			m_bWorkIsCancelled = false;
		}
		public int RemainingWork
		{
			get{ return m_remainingWork;}
			set
			{
				// Negative remaining work is clamped to 0, so overshooting the total never shows
				// as a negative value.
				if(value < 0)
				{
					value = 0;
				}
				m_remainingWork = value;
			}
		}
		public int OverallCompletedWork
		{
			get{ return m_overallCompletedWork;}
			set{ m_overallCompletedWork = value;}
		}
		public bool WorkIsDone
		{
			get{ return m_bWorkIsDone;}
			set{ m_bWorkIsDone = value;}
		}
		public bool WorkIsCancelled
		{
			get{ return m_bWorkIsCancelled;}
			set{ m_bWorkIsCancelled = value;}
		}
		public object Tag
		{
			get{ return m_tag;}
		}
	}
}
