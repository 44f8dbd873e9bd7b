
/*
 * Abstract breakpoint base whose subclasses call protected helpers to raise change and delete
 * events; one static flag mutes change events for all instances, while delete events ignore it.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
	public abstract class Breakpoint : BreakpointType
	{
		/// <summary>
		/// Static, so one setting covers every Breakpoint instance; it starts as true.
		/// </summary>
		private static bool m_notifyBPState = true;
		public delegate void BreakpointChangedDelegate(Breakpoint sender,  System.EventArgs e);
		public event BreakpointChangedDelegate OnBreakpointChanged;

		internal delegate void BreakpointDeletedDelegate(Breakpoint sender, System.EventArgs e);
		internal event BreakpointDeletedDelegate OnBreakpointDeleted;

		public abstract ulong Value{get;set;}
		public abstract bool Enabled{get;set;}
		public abstract	void Delete();

		public Breakpoint(string statusField, string description) : base(statusField, description) {;}
	
		protected void BreakpointChanged()
		{
			if (m_notifyBPState && OnBreakpointChanged != null)
			{
				OnBreakpointChanged(this,new System.EventArgs());
			}
		}

		protected void BreakpointDeleted()
		{
			if (OnBreakpointDeleted != null)
			{
				OnBreakpointDeleted(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// Write-only; setting false stops BreakpointChanged from raising events on every instance
		/// until it is set true again.
		/// </summary>
		protected static bool NotifyBPState
		{
			set { m_notifyBPState = value; }
		}
	}

}
