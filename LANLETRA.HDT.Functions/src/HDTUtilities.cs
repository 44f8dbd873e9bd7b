/*
 * Provides static helpers that read and write bit fields in byte and ulong values and convert
 * between ulongs, byte arrays and hex strings. Bit ranges are inclusive, with bit 0 the least
 * significant. Byte arrays are little-endian, with the first byte lowest. The hex text puts the
 * last byte first, so ConvertStringToByteArray and ConvertByteArrayToString invert each other for
 * even-length uppercase input.
 */
using System;
using System.Collections;

namespace LANLETRA.HDT.Functions
{
	public class HDTUtilities
	{
		public HDTUtilities()
		{
		}

		/// <summary>
		/// Writes the low endBit-startBit+1 bits of BitsValue into bits startBit..endBit of Value
		/// and drops any higher bits; a false result leaves Value unchanged. Example: start 2, end
		/// 4, BitsValue 5 and Value 0xFF give mask 0x1C and shifted value 0x14, so 0xE3 | 0x14 =
		/// 0xF7.
		/// </summary>
		public static bool SetBitsValue(ref byte Value, int startBit, int endBit, byte BitsValue)
		{
			byte mask;

			if( 8 <= startBit || 8 <= endBit )
				return false;
			if( startBit > endBit )
				return false;

			byte valuePlus = BitsValue;
			mask = (byte)0xFF;
			//shift for masking
			mask <<= 8-(endBit+1);
			mask = (byte)((mask >> (8-(endBit+1))+startBit)<<startBit);

			valuePlus = (byte)((byte)(valuePlus << 8 -(endBit-startBit+1)) >> 8-(endBit+1));
			Value &= (byte)~mask;
			Value |= valuePlus;

			return true;
		}

		/// <summary>
		/// Uses the same steps over 64 bits; start 4, end 7 and BitsValue 0xA give mask 0xF0 and
		/// shifted value 0xA0.
		/// </summary>
		public static bool SetBitsValue(ref ulong Value, int startBit, int endBit, ulong BitsValue)
		{
			ulong mask;

			if( 64 <= startBit || 64 <= endBit )
				return false;
			if( startBit > endBit )
				return false;

			ulong valuePlus = BitsValue;
			mask = 0xFFFFFFFFFFFFFFFF;
			//shift for masking
			mask <<= (64-(endBit+1));
			//ex>---------------------|
			//|----------------------||
			//xxxxxxxxxxxxxxxxxxxxxxx11111111
			mask = (mask >> (64-(endBit+1))+startBit) <<startBit;
			//|---->>>>>>>>>>>>>>>>>>|
			//|----------------------||
			//xxxxxxxxxxxxxxxxxxxx1111|
			valuePlus = (valuePlus << (64-(endBit-startBit+1))) >> 64-(endBit+1);
			//|----------------->>---|
			//|----------------------||
			//000000000000000000000000|
			Value &= ~mask;
			//xxxxxxxxxxxxxxxxxxxxxxx00
			//ex<---------------------|
			//|----------------------||
			//00000000000xxxxxxxxxxxx00
			Value |= valuePlus;
			//|----------------------||
			//|----------------------||
			//00000000000xxxxxxxxxxxx99

			return true;
		}

		/// <summary>
		/// Copies source bits into destination wherever mask is set and leaves all other bits
		/// alone. Each run of set mask bits is written in one call. At a clear bit, j stays equal
		/// to i, so that call gets endBit below startBit and returns false, and j++ steps past the
		/// bit. Example: mask 0xF0 copies source bits 4..7.
		/// </summary>
		public static void SetBitsValue(ref ulong destination, ulong source, ulong mask)
		{
			for (int i = 0, j = 0; i < 64; i = j)
			{
				while (j < 64 && (mask >> j & 1) > 0)
					j++;
				SetBitsValue(ref destination, i, j - 1, source >> i);
				j++;
				i = j;
			}
		}


		/// <summary>
		/// A single bit stays at its position, so bit 4 of 0x10 gives 0x10. A range is shifted down
		/// to bit 0, so bits 4..11 of 0xABCD give 0xBC.
		/// </summary>
		public static ulong GetBitsValue(ulong Value, int startBit, int endBit)
		{
			ulong valueToReturn = Value;

			if(startBit == endBit)
			{
				ulong mask = 1;
				mask = mask <<startBit; 
				valueToReturn &= mask;
			}
			else
			{
				if( startBit > endBit )
					return ulong.MaxValue;
				if( 64 <= endBit )
					endBit = 63;
				if( 64 <= startBit )
					startBit = 63;

				valueToReturn <<= (64-(endBit)-1);
				//remove left bits
				//x---->|
				//xxxxxx|
				//000000|
				valueToReturn >>=(64-(endBit)-1+startBit);
				//Remove right bits
				//      |---->x
				//      |xxxxxx
				//      |000000
  			}
  			
			return valueToReturn;
		}

		/// <summary>
		/// A null array gives ulong.MaxValue and an empty one gives 0; {0x01, 0x02} gives 0x0201.
		/// </summary>
		public static ulong ConvertByteArrayToUlong(byte[] dataBytes)
		{
			if(dataBytes == null)
				return ulong.MaxValue;
			
			ulong value = 0;
			ulong temp;
			int count = 0;

			// only the first 8 bytes are used
			foreach(byte oneByte in dataBytes)
			{
				temp = oneByte;
				value += (temp << (count++ * 8));
				if(count == 8)
					break;
			}

			return value;
		}
		
		public static byte[] ConvertUlongToByteArray(ulong dataVal)
		{
			byte[] temps = new byte[8];
			for(int i = 0; i < temps.Length; i++)
			{
				temps[i] = (byte)(dataVal >> i * 8);
			}
			return temps;
		}
		
		public static string ConvertByteArrayToString(byte[] dataBytes)
		{
			string str = "";
			if(dataBytes == null)
				return str;
			
			for(int i = dataBytes.Length - 1; i >= 0; i--)
			{
				str += String.Format("{0:X2}", dataBytes[i]);
			}

			return str;
		}


		/// <summary>
		/// Reads hex pairs from the right end; an odd leading digit becomes its own byte, so "ABC"
		/// gives {0xBC, 0x0A}. An empty string gives null, and a non-hex digit makes Convert.ToByte
		/// throw.
		/// </summary>
		public static byte[] ConvertStringToByteArray(string strValueInHex)
		{
			int ipos = strValueInHex.Length / 2;
			if(strValueInHex.Length % 2 > 0)
					ipos++;

			if (ipos < 1)
				return null;

			byte[] temps = new byte[ipos];
			
			for(int i = 0; i < ipos; i++)
			{
				int cutPos = strValueInHex.Length - 1 - (i*2+1);
				int extractNum;
				if(cutPos < 0)
				{
					cutPos = 0;
					extractNum = 1;
				}
				else
					extractNum = 2;
				
				//that leading number is extracted alone
				temps[i] = Convert.ToByte(strValueInHex.Substring(cutPos , extractNum), 16);
			}

			return temps;
		}


		/// <summary>
		/// Packs each group of byteSize bytes little-endian into one ulong; a short final group is
		/// packed as it is, so {1, 2, 3} with byteSize 2 gives 0x0201 and 0x3.
		/// </summary>
		public static ArrayList CreateArrayList(byte[] data, int byteSize)
		{
			if (data == null)
				return null;
			ArrayList arry = new ArrayList();
            for (int k = 0; k < data.Length; k += byteSize)
			{
				ulong temp = 0;
                for (int j = 0; j < byteSize && k + j < data.Length; j++)
				{
					temp += (ulong)data[k + j] << (8 * j);
				}
				arry.Add(temp);
			}
			return arry;
		}

	}
}
