using System;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// The data field (wrapped in a class so it can be cast as an EventArgs) contains
	/// the register value which must be sent when an event is fired.
	/// </summary>
	public class RegisterArgs : EventArgs
	{
		private ulong m_data;

		/// <summary>
		/// Holds a copy of the value taken when the event was raised.
		/// </summary>
		public RegisterArgs(ulong data)
		{
			m_data = data;
		}

		public ulong Data
		{
			get { return m_data;}
		}
	}
}
