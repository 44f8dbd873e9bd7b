using System;
using System.Runtime.Serialization;
namespace LANLETRA.HDT.Functions.DataType
{
	/// <summary>
	/// Provides features of HDT data having N (N>1) bits
	/// </summary>
	[Serializable]
	public class HDTData : ISerializable
	{
		/// <summary>
		/// Unsigned byte array stores HDTdata
		/// </summary>
		private byte [] m_data;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="hexData">HEX value</param>
		/// <param name="bitSize">Bits allocated to value</param>
		public HDTData(string hexData,int bitSize)
		{
			// Rounds up to whole bytes, so 12 bits need 2 bytes.
			int byteSize = (bitSize+7)/8;
			m_data = new byte[byteSize];

			// Left-pads with zeros so the string has exactly two hex digits per byte.
			if (hexData.Length < byteSize*2)
			{
				string zeros = "";
				for (int i=0 ; i<(byteSize*2-hexData.Length) ; i++)
				{
					zeros += "0";
				}
				hexData = zeros + hexData;
			}
			
			// m_data[0] is the least significant byte. With "A00000" and 24 bits, m_data[2]=0xA0
			// and m_data[0]=0x00.
			for (int i=0; i<byteSize; i++)
			{
				m_data[i] = Convert.ToByte(hexData.Substring(hexData.Length-i*2-2,2),16);
			}
		}

		/// <summary>
		/// Returns HEX value(string) of m_data
		/// </summary>
		public string HexValue
		{
			get
			{
				string retVal = "";
				for (int i= m_data.Length-1; i>=0 ; i--)
				{
					retVal += m_data[i].ToString("X2");
				}
				return retVal;
			}
		}

		/// <summary>
		/// Get bits of HDT data
		/// </summary>
		/// <param name="startBit">Start bit</param>
		/// <param name="endBit">End bit</param>
		/// <returns>Bits value</returns>
		public UInt64 GetBits(int startBit, int endBit)
		{
			UInt64 Value = 0x0;

			// Ranges of 64 bits or more return 0.
			if (endBit-startBit < 64)
			{
				// Walks from the highest byte downward, appending each byte's slice below the bits
				// already collected.
				for (int i=m_data.Length-1; i>=0; i--)
				{
					if (endBit>=i*8)
					{
						if (startBit>(i*8))
						{
							byte Value2 = GetBits(m_data[i],startBit-i*8,endBit-i*8);
							Value <<= endBit-startBit+1;
							Value += Value2;
							break;
						}
						else
						{
							byte Value2 = GetBits(m_data[i],0,endBit-i*8);
							Value = Value << 8;
							Value += Value2;
							endBit = i*8-1;
						}
					}
				}
			}
			return Value;
		}
		
		/// <summary>
		/// Set bits of HDT data
		/// </summary>
		/// <param name="bitsValue">Bits value</param>
		/// <param name="startBit">Start bit</param>
		/// <param name="endBit">End bit</param>
		public void SetBits(UInt64 bitsValue, int startBit, int endBit)
		{
			int iBitsValueStartBit = 0;
			// Walks bytes from lowest to highest. The first slice takes the lowest bits of
			// bitsValue, and each later slice takes the next 8.
			for (int i = 0; i < m_data.Length; i++)
			{
				if (startBit < (i+1)*8)
				{
					if (endBit < (i+1)*8)
					{
						byte iBitsValue = GetBits(bitsValue,
							iBitsValueStartBit,
							iBitsValueStartBit+endBit-startBit);
						m_data[i] = SetBits(m_data[i],
							iBitsValue,
							startBit-i*8,
							endBit-i*8);
						return;
					}
					else
					{
						byte iBitsValue = 0;
						int iBitsValueEndBit = iBitsValueStartBit+7;
						// The first byte may hold only part of a byte, from startBit up to bit 7
						// of that byte.
						if (iBitsValueStartBit == 0)
						{
							iBitsValueEndBit = (i+1)*8-1-startBit;
						}
						iBitsValue = GetBits(bitsValue, iBitsValueStartBit, iBitsValueEndBit);
						m_data[i] = SetBits(m_data[i],
							iBitsValue,
							startBit-i*8,
							7);
						iBitsValueStartBit = iBitsValueEndBit+1;
						startBit = (i+1)*8;
					}
				}
			}
		}

		/// <summary>
		/// Get bits of dest
		/// </summary>
		/// <param name="val">Value containing bits</param>
		/// <param name="startBit">Start bit of val</param>
		/// <param name="endBit">end Bit of val</param>
		/// <returns>Bits value</returns>
		private byte GetBits(UInt64 val, int startBit, int endBit)
		{
            // The result is capped at 8 bits because the mask is byte-sized.
            val = val >> startBit;
            byte mask = (byte)0xFF;
            mask = (byte)~(mask << (endBit+1-startBit));
            return (byte)((byte)val & mask);
		}

		/// <summary>
		/// Set bits of dest
		/// </summary>
		/// <param name="dest">dest</param>
		/// <param name="bitsVal">Bits value containing required bits</param>
		/// <param name="startBit">Start bit of dest</param>
		/// <param name="endBit">End bit of dest</param>
		/// <returns>dest updated with required bits</returns>
		private byte SetBits(byte dest, byte bitsVal, int startBit, int endBit)
		{
            // The mask covers bits startBit..endBit inclusive, so start 4 and end 7 give 0xF0.
            // Bits outside the mask keep their old value.
            byte mask = (byte)(0xFF << startBit);
            byte mask2 = (byte)(0xFF >> (7-endBit));
            mask &= mask2;
            dest = (byte)(~mask & dest);
            bitsVal = (byte)((bitsVal << startBit) & mask);
            dest |= bitsVal;
            return dest;
		}
		
		/// <summary>
		/// constructor used for serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public HDTData(SerializationInfo info, StreamingContext context)
		{
			m_data = (byte[])info.GetValue("HDTData_data", typeof(byte[]));
		}

		/// <summary>
		/// GetObjectData implementation of ISerializable interface 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("HDTData_data", m_data);
		}

		///////////////////
		//For Simple Test//
		///////////////////
		[STAThread]
		static void MainTest()
		{
			Console.WriteLine("HH");
			HDTData myData = new HDTData("A00000",24);
			Console.WriteLine("A00000:" + myData.HexValue);
			// Writes 0xCD into bits 4..11, which turns "A00000" into "A00CD0".
			myData.SetBits(0xCD,4,11);
			Console.WriteLine("A00CD0:" + myData.HexValue);
			Console.WriteLine("205:" + myData.GetBits(4,11));

			myData = new HDTData("A00000000000000000000000",96);
			myData.SetBits(2882382797,19,50);
			Console.WriteLine("A00000000000000ABCD00000:" + myData.HexValue);
			Console.WriteLine("205:" + myData.GetBits(19,50).ToString("X"));
			Console.WriteLine("A00000:" + myData.HexValue);
		}
	}
}
