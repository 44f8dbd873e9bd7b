/*
 * Exposes one byte at a fixed offset of a DisasmDataObj as a DisplayByte, for grid display and
 * editing. Reads and writes go straight to the object, and writes then fire OnDataChanged. With no
 * object, a byte reads as FF and REFRESHED, and writes are dropped.
 */
namespace LANLETRA.HDT.HDTLib
{
	using System;
	using LANLETRA.HDT.Functions;
	using LANLETRA.HDT.Functions.Memory;
	using System.Windows.Forms;
	using Syncfusion.Windows.Forms.Grid;
	using System.Drawing.Design;

	#region Instruction Cache Display Byte
	public class ICacheDisplayByte : DisplayByte
	{
		private LANLETRA.HDT.Functions.Memory.DisasmDataObj m_memObj;
		private uint m_offset;

		public ICacheDisplayByte(LANLETRA.HDT.Functions.Memory.DisasmDataObj memObj, uint offset)
		{
			m_memObj = memObj;
			m_offset = offset;
		}

		public override LANLETRA.HDT.Functions.VALUE_STATUS DataState
		{
			get
			{
				if(m_memObj == null) {
					return VALUE_STATUS.REFRESHED;
				}

				// The state is asked for a span of one byte that starts at the offset.
				return m_memObj.GetDataState(m_offset, 1);
			}
		}

		public override ulong Value
		{
			get 
			{
				if(m_memObj == null) {
					return 0xFF;
				}

				return m_memObj.GetMemByte(m_offset);
			}
			set
			{				
				if (m_memObj != null) {
					// A cast to byte keeps only the low eight bits, for example 0x1FF stores 0xFF.
					m_memObj.SetMemByte(m_offset, (byte)value);
						
					// Also notify the other who is using us
					if(OnDataChanged != null) OnDataChanged();
				}
			}
		}

		public override String StrValue
		{
			set 
			{
				if (m_memObj != null) {
					// The text is parsed as hexadecimal, so "1A" stores 26, and text outside 00 to
					// FF throws before anything is written.
					m_memObj.SetMemByte(m_offset, Convert.ToByte(value, 16));
					// Also notify the other who is using us
					if(OnDataChanged != null) OnDataChanged();
				}
			}
			get
			{
				if(m_memObj == null) {
					return "FF";
				}

				return String.Format("{0:X2}", m_memObj.GetMemByte(m_offset));
			}
		}

	}
	#endregion
}
