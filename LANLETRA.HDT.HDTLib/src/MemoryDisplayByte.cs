/*
 * Presents one byte of a MemoryBuffer at a fixed offset as a grid DisplayByte. It reads and writes
 * through the buffer and raises OnDataChanged after each write. With no buffer, it shows FF in the
 * REFRESHED state and ignores edits.
 */
namespace LANLETRA.HDT.HDTLib
{
	using System;
	using LANLETRA.HDT.Functions;
	using LANLETRA.HDT.Functions.Memory;
	using System.Windows.Forms;
	using Syncfusion.Windows.Forms.Grid;
	using System.Drawing.Design;

	#region Memory Display Byte
	public class MemoryDisplayByte : DisplayByte
	{
		private MemoryBuffer m_memBuf;
		private UInt32 m_offset;

		public MemoryDisplayByte(MemoryBuffer memBuf, UInt32 offset)
		{
			m_memBuf = memBuf;
			m_offset = offset;
		}

		public override VALUE_STATUS DataState
		{
			get
			{
				if(m_memBuf == null) {
					return VALUE_STATUS.REFRESHED;
				}
				return m_memBuf.GetDataState(m_offset);
			}
		}

		public override ulong Value
		{
			get 
			{
				if(m_memBuf == null) {
					return 0xFF;
				}
				return m_memBuf.GetMemByte(m_offset);
			}
			set
			{				
				if (m_memBuf != null) {
					// Only the low byte of the value is stored, so 0x1FF becomes 0xFF.
					m_memBuf.SetMemByte(m_offset, (byte)value);
						
					//Also notify the other who is using us
					if(OnDataChanged != null) OnDataChanged();
				}
			}
		}

		public override String StrValue
		{
			set 
			{
				if (m_memBuf != null) {
					// Edits are parsed as hexadecimal, so "7F" stores 127, and invalid or
					// too-large text throws before anything is stored.
					m_memBuf.SetMemByte(m_offset, Convert.ToByte(value, 16));
					//Also notify the other who is using us
					if(OnDataChanged != null) OnDataChanged();
				}
			}
			get
			{
				if(m_memBuf == null) {
					return "FF";
				}

				return String.Format("{0:X2}", m_memBuf.GetMemByte(m_offset));
			}
		}

	}
	#endregion
}
