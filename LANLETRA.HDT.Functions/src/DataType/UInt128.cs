using System ;
using System.Collections ;
namespace LANLETRA.HDT.Functions.DataType
{
	/// <summary>
	/// HDT implementation of an UInt128 compatible with CLR
	/// </summary>
	[Serializable, CLSCompliant(false)]
	public partial struct UInt128 : IComparable, IFormattable,IConvertible
	{
		/// <summary>
		/// 50 decimal digits is more than the 39 needed for the largest 128-bit value, 2^128 - 1.
		/// </summary>
		private const int MaxBCD = 50 ;
		/// <summary>
		/// Holds 32 nibbles, least significant first, each 0..15. Index 0 is the lowest hex digit
		/// of the value.
		/// </summary>
		private byte [] m_Data ;
		/// <summary>
		/// Row i holds 16^i as decimal digits, one per int, least significant first. It is shared
		/// by all instances and built on first use.
		/// </summary>
		private static int[][] m_BCDValues ;
		/// <summary>
		/// Constructor creates an UInt128 from array of bytes
		/// </summary>
		/// <param name="data">The array bytes containing the value </param>
		public UInt128(byte [] data)
		{
			if (data == null)
			{
				throw new System.ArgumentNullException("Argument should not be null") ;
			}			
			//iIndex index in 'm_Data'
			m_Data = new byte[32] ;
			byte iIndex = 0 ;
			foreach (byte b in  data)
			{
				if (iIndex >= 32)
				{
					break ;
				}
				m_Data[iIndex++] = (byte)(b & 0xF) ;
				m_Data[iIndex++] = (byte) (b>>4 & 0xF) ;
			}			
			// Pads the nibbles that the input did not reach.
			for (;iIndex<32;iIndex++)
			{
				m_Data[iIndex] = 0;
			}
		}
		/// <summary>
		/// Constructor creates an UInt128 from two ulongs
		/// </summary>
		/// <param name="Upper64">The upper 64 bits</param>
		/// <param name="Lower64">The lower 64 bits</param>
		public UInt128(ulong Upper64,ulong Lower64)
		{			
			m_Data = new byte[32] ;
			ulong temp = Lower64 ;
			// Nibbles 0..15 come from Lower64 and 16..31 from Upper64, each read 4 bits at a time
			// from its low end.
			for (byte i=0 ; i<32 ; i++)
			{
				//copy uppper 64bits
				if (i==16)
				{
					temp = Upper64 ;
				}
				m_Data[i] = (byte)(temp & 0xF);
				temp = temp >> 4 ;
			}
		}
		/// <summary>
		/// Constructor creates an UInt128 from a string containing the hex value
		/// </summary>
		/// <param name="data">Should be a valid hex value maximum 32 chars</param>
		public UInt128(string data)
		{
			if (data == "")
			{
				throw new System.ArgumentException("Argument should not contain empty string") ;
			}
			if (data.Length > 32)
			{
				throw new System.ArgumentException("Argument cannot be greater then 32 nibbles (chars)") ;
			}
			//conversion should be right-to-left since number stored is little-endian
			try
			{
				m_Data = new byte[32] ;
				// The last character lands in m_Data[0], so "1F" gives m_Data[0]=0xF and
				// m_Data[1]=0x1. Nibbles beyond the string length stay zero.
				for (int i=data.Length; i>0; i--)
				{
					// Convert.ToByte with base 16 throws FormatException on any non-hex character.
					// That exception is turned into the ArgumentException below.
					m_Data[data.Length-i] = Convert.ToByte(data.Substring(i-1,1),16) ; 
				}
			}
			catch(System.FormatException e)
			{
				throw new System.ArgumentException("Argument MUST be a valid HEX number") ;
			}
		}
		private int[][] BCDValues
		{
			get
			{
				if (m_BCDValues == null)
				{
					m_BCDValues = new int[32][] ;
					for (int i=0 ; i<32; i++)
					{
						m_BCDValues[i] = new int[MaxBCD] ;
					}
					m_BCDValues[0][0] = 1 ;
					// Each row is made by summing the previous row 16 times, so row i equals 16
					// times row i-1.
					for (int i=1 ; i<32 ; i++)
					{
						for (int j=0 ; j<16 ; j++)
						{
							m_BCDValues[i] = AddBCD(m_BCDValues[i],m_BCDValues[i-1]) ;
						}
					}
				}
				return m_BCDValues ;
			}
		}
        
		/// <summary>
		/// Converts the current UInt128 value to its equivalent string representation (in decimal)
		/// </summary>
		/// <returns>A string representation of the UInt128 value in decimal</returns>
		public override string ToString()
		{
			//iTotal is represented in BCD format
			int[] iTotal = new int[MaxBCD] ;
			int i,j ;
			for (i=0 ; i<m_Data.Length ; i++)
			{
				for (j=0 ; j<m_Data[i] ; j++)
				{
					iTotal = AddBCD(iTotal, BCDValues[i]) ;
				}
			}
			string retVal = null ;
			//string is converted from BCD format
			for (i=MaxBCD-1 ; i>=0 ; i--)
			{
				if ((iTotal[i]>0)||retVal!=null)
				{
					if (retVal==null)
						retVal = "" ;
					retVal += iTotal[i].ToString() ;
				}
			}
			if (retVal==null)
				retVal = "0" ;
			return retVal ;
		}
		/// <summary>
		/// Supports overriding the ToString() method to return a string based on specified format
		/// </summary>
		/// <param name="Style">Style can be HEX (uppercase) or DECIMAL</param>
		/// <returns>A string representation of the UInt128 value</returns>
		public string ToString(FormatStyle Style)
		{
			switch(Style)
			{
				case FormatStyle.DECIMAL :
					return ToString() ;
				// Nibbles are prepended, so the most significant nibble comes first. All 32 are
				// always emitted, including leading zeros.
				case FormatStyle.HEX:
					string sRetVal = "" ;
					foreach(byte b in m_Data)
					{
						sRetVal = sRetVal.Insert(0,b.ToString("X")) ;
					}
					return sRetVal ;
				default:
					throw new ArgumentException("Format Style not supported") ;
			} 
		}
		/// <summary>
		/// Parses the input value in the specified array of bytes and returns an equivalent UInt128 number. 
		/// </summary>
		/// <param name="data">A value</param>
		/// <returns>UInt128 value</returns>
		public static UInt128 Parse(byte[] data)
		{
			return new UInt128(data) ;
		}
		/// <summary>
		/// Parses the input value in the specified string and returns an equivalent UInt128 number.
		/// </summary>
		/// <param name="data">A string containing the default value</param>
		/// <returns>UInt128 value</returns>
		public static UInt128 Parse(string data)
		{
			return new UInt128(data) ;
		}
		/// <summary>
		/// Parses the input values in unsigned long format and returns an equivalent UInt128 number.
		/// </summary>
		/// <param name="Upper64">A value</param>
		/// <param name="Lower64">A value</param>
		/// <returns>UInt128 value</returns>
		public static UInt128 Parse(ulong Upper64, ulong Lower64)
		{
			return new UInt128(Upper64,Lower64) ;
		}
		/// <summary>
		/// Returns the value as a byte array
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] ToByteArray()
		{
			ArrayList al = new ArrayList() ;
			//tranform nibbles in bytes
			for (int i=0 ; i<m_Data.Length ; i++)
			{
				byte b = m_Data[i++] ;
				b |= (byte)(m_Data[i]<<4) ;
				al.Add(b) ;
			}
			//transform arraylist back in byte[]
			return (byte[])al.ToArray(typeof(byte)) ;
		}
		#region "Explicit operators"
		/// <summary>
		/// Explicit conversion to sbyte
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>sbyte value</returns>
		public static explicit operator sbyte(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			// Only the low sizeof(T)*2 nibbles are read, and higher nibbles are ignored. Base-16
			// parsing into a signed type reads the top bit as the sign, so "FF" gives -1.
			for (sbyte i = sizeof(sbyte)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				sbyte retVal = System.Convert.ToSByte(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to byte
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>byte value</returns>
		public static explicit operator byte(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(byte)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				byte retVal = System.Convert.ToByte(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to short
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>short value</returns>
		public static explicit operator short(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(short)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				short retVal = System.Convert.ToInt16(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to ushort
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>ushort value</returns>
		public static explicit operator ushort(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(ushort)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				ushort retVal = System.Convert.ToUInt16(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to int
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>int value</returns>
		public static explicit operator int(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			// For int, nibbles 7 down to 0 are read, and "FFFFFFFF" parses to -1.
			for (sbyte i = sizeof(int)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				int retVal = System.Convert.ToInt32(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to uint
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>uint value</returns>
		public static explicit operator uint(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(uint)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				uint retVal = System.Convert.ToUInt32(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to long
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>long value</returns>
		public static explicit operator long(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(long)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				long retVal = System.Convert.ToInt64(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		/// <summary>
		/// Explicit conversion to ulong
		/// </summary>
		/// <param name="value">UInt128 value</param>
		/// <returns>ulong value</returns>
		public static explicit operator ulong(UInt128 value)
		{
			if (value.m_Data == null) 
			{
				throw new System.ArgumentException("Invalid numeric value") ;
			}
			string tempValue = "" ;
			for (sbyte i = sizeof(ulong)*2-1 ; i>=0 ; i--)
			{
				tempValue+= value.m_Data[i].ToString("X") ;
			}
			try
			{
				ulong retVal = System.Convert.ToUInt64(tempValue,16) ;
				return retVal ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		#endregion
		#region "IComparable, IFormattable members"
		/// <summary>
		/// Determines whether the specified Object is equal to the Object.
		/// </summary>
		/// <param name="obj">A Object with which this UInt128 have to be compared</param>
		/// <returns>true or false </returns>
		public override bool Equals(Object obj)
		{
			if (obj==null)
			{
				return false ;
			}
			bool retVal = false ;
			if (obj is UInt128)
			{
				UInt128 temp = (UInt128)obj ;

				for (byte i = 0 ; i <= 31 ;i++)
				{
					if (this.m_Data[i]==temp.m_Data[i])
						retVal = true ;
					else
					{
						retVal = false ;
						break ;
					}
				}
				return retVal ;
			}
			else
			{
				return false ;
			}
		}
		/// <summary>
		/// Return the Hash Code for this UInt128 value
		/// </summary>
		/// <returns>The hash code for this UInt128 value</returns>
		public override int GetHashCode()
		{
			int hash = 0 ;
			for (int i=0 ; i<m_Data.Length ; i++)
			{
				hash = unchecked(hash*31 + m_Data[i]) ;
			}
			return hash ;
		}
		/// <summary>
		/// Implements the IComparer interface
		/// </summary>
		/// <param name="obj">An UInt128 that have to be compared with the calling object</param>
		/// <returns>Less than zero- this object is less than 'value'
		///		Zero-this objcect equals 'value'
		///		Greater than zero- this object is greater then 'value'
		///	</returns>
		public int CompareTo(object obj)
		{
			if (obj==null)
			{
				throw new System.ArgumentNullException("Argument should not be null") ;
			}
			if (obj is UInt128)
			{
				int iRetVal = 0 ;
				UInt128 temp = (UInt128)obj ;

				// Scans from the most significant nibble, so the first nibble that differs decides
				// the order.
				for (int i = 31 ; i >= 0 ;i--)
				{
					if (this.m_Data[i]==temp.m_Data[i])
						iRetVal = 0 ;
					else
					{
						if (this.m_Data[i]< temp.m_Data[i])
						{
							iRetVal = -1 ;
							break ;
						}
						else if (this.m_Data[i]> temp.m_Data[i])
						{
							iRetVal = 1 ;
							break ;
						}
					}
				}
				return iRetVal ;
			}
			else
			{
				throw new System.ArgumentException("Argument should be a type of UInt128") ;
			}
		}
		/// <summary>
		/// An empty format string, "d" or "D" gives decimal output, and "h" or "H" gives uppercase
		/// hex.
		/// </summary>
		string IFormattable.ToString(string format, IFormatProvider formatProvider)
		{
			if (format == null)
			{
				return this.ToString(FormatStyle.DECIMAL) ;
			}
			if(format=="")
			{
				return this.ToString(FormatStyle.DECIMAL) ;
			}
			if (format=="d" || format=="D")
			{
				return this.ToString(FormatStyle.DECIMAL) ;
			}
			if (format=="h" || format=="H")
			{
				return this.ToString(FormatStyle.HEX) ;
			}
			throw new FormatException("Unknown Format") ;
		}	
    

		public ulong ToUInt64(IFormatProvider provider)
		{
			return (ulong)this ;
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return (sbyte)this ;
		}

		public double ToDouble(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		public float ToSingle(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		public int ToInt32(IFormatProvider provider)
		{
			return (int)this ;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return (ushort)this ;
		}

		public short ToInt16(IFormatProvider provider)
		{
			return (short)this ;
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return this.ToString() ;
		}
		public byte ToByte(IFormatProvider provider)
		{
			return (byte)this ;
		}

		public char ToChar(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		public long ToInt64(IFormatProvider provider)
		{
			return (long)this ;
		}
		public TypeCode GetTypeCode()
		{
			return TypeCode.Object ;
		}
		public decimal ToDecimal(IFormatProvider provider)
		{
			throw new System.InvalidCastException("Invalid cast operation") ;
		}

		/// <summary>
		/// Only the eight integer types are supported, each routed through the matching explicit
		/// operator with the same truncation.
		/// </summary>
		public object ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType.FullName == "System.Int16")
			{
				return (short)this ;
			}
			else if (conversionType.FullName == "System.UInt16")
			{
				return (ushort)this ;
			}
			else if (conversionType.FullName == "System.Int32")
			{
				return (int)this ;
			}
			else if (conversionType.FullName == "System.UInt32")
			{
				return (uint)this ;
			}
			else if (conversionType.FullName == "System.Int64")
			{
				return (long)this ;
			}
			else if (conversionType.FullName == "System.UInt64")
			{
				return (ulong)this ;
			}
			else if (conversionType.FullName == "System.Byte")
			{
				return (byte)this ;
			}
			else if (conversionType.FullName == "System.SByte")
			{
				return (sbyte)this ;
			}
			else
			{
				throw new System.ArgumentException("Type not supported") ;
			}
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return (uint)this;
		}
		#endregion
	}
}
