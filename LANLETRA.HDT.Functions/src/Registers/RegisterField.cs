using System;
using System.Collections;
using System.Text;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Represents a field within a register
	/// </summary>
	[ Serializable() ]
	public class RegisterField : ITargetValue
	{
		private Register m_register;
		private ulong m_dataMask;
		private int m_valueSize;
		private int m_StartBit;
		private int m_EndBit;
		private ACCESS_RIGHT m_accessRight;
		private string m_fieldName;
		private string m_description;
		private BUILD_PRIVILEGE m_buildPrivilege;
		private ArrayList m_fieldValues;

		/// <summary>
		/// RegisterField Constructor
		/// </summary>
		/// <param name="rec">FieldRec from Database</param>
		/// <param name="reg">Register enclosing this field</param>
		public RegisterField(FieldRec rec, Register reg)
		{
			this.m_register = reg;
			this.m_fieldName = rec.Name;
			this.m_description = rec.Description;
			this.m_StartBit = rec.StartBit;
			this.m_EndBit = rec.EndBit;
			// Mask is ones from StartBit up to EndBit; start 4 and end 7 gives 0xF0.
			this.m_dataMask = ulong.MaxValue;
			this.m_dataMask <<= rec.StartBit;
			ulong tmp = this.m_dataMask;
			this.m_dataMask = ulong.MaxValue;
			// EndBit must be 0 to 63, as larger shift counts are masked by C# and do not give this
			// mask.
			this.m_dataMask >>= (64 - (rec.EndBit + 1));
			this.m_dataMask &= tmp;
			this.m_valueSize = 0;
			this.m_buildPrivilege = (BUILD_PRIVILEGE)rec.BuildPrivilege;
			// If EndBit is below StartBit the size stays 0 and the mask is 0.
			if (rec.EndBit >= rec.StartBit)
			{
				this.m_valueSize = rec.EndBit - rec.StartBit + 1;
			}
			this.m_accessRight = (ACCESS_RIGHT)rec.AccessRight;
			this.m_fieldValues = new ArrayList();
			StringBuilder sqlquery = new StringBuilder();
			sqlquery.AppendFormat(@"SELECT * FROM FieldValuesRec WHERE FieldID = {0}",rec.ID);
			DataStore fieldvaluestore = DataStore.CreateFromSQL(sqlquery.ToString(),@"FieldValuesRec");
			// A field with no value rows keeps an empty list.
			if (fieldvaluestore.FieldValues != null)
			{
				foreach (FieldValuesRec record in fieldvaluestore.FieldValues)
				{
					this.m_fieldValues.Add(record);
				}
			}
		}
	

		/// <summary>
		/// Gets field value within a register
		/// </summary>
		public ulong Value
		{
			get 
			{
				// Read and write go through the enclosing register; a field holds no value of its
				// own.
				return this.m_register.GetBitsValue(this.m_StartBit, this.m_EndBit); 
			}
			set
			{
				this.m_register.SetBitsValue(this.m_StartBit, this.m_EndBit, value);
			}
		}

		/// <summary>
		///  Gets String or Hex value of another register<para>This property Gets/Sets a StrValue</para>
		///  Initiates a ReadTarget() call which operates on entire register
		/// </summary>
		public string StrValue
		{
			get
			{
				// one hex digit per 4 bits, rounded up
				string itemFormat = @"{0:X" + ((this.ValueSizeInBits + 3) / 4).ToString() + "}";
				string strVal;
				strVal = string.Format(itemFormat, Value);
				return strVal;
			}

			set
			{
				// in cases where the wrong clock setting occur, StrValue may be set to a longer than <=16 string, causing problems for strings of size 17
				if (value.Length > 16)
				{
					// keep only the last 16 hex digits
					Value = Convert.ToUInt64(value.Substring(value.Length - 16 ), 16);

				}
				else
				{
					Value = Convert.ToUInt64(value, 16);
				}
			}
		}


		/// <summary>
		/// Convert Hex string representing an entire register to a Hex string representing only this field
		/// </summary>
		/// <param name="regHexValue">register hex string</param>
		/// <returns>field hex string</returns>
		public string GetFieldHexValue(string regHexValue)
		{
			ulong theRegValue = 0;
			try
			{
				if( regHexValue.Length == 0 )
				{
					regHexValue = "0";
				}
				theRegValue = Convert.ToUInt64(regHexValue,16);
			}
			catch(Exception)
			{
				//Catch nothing, but log it.  No need to display it, as the DataState does.
				Logger.log.Error("Error converting HEX:" + regHexValue + " to ulong");
			}

			// Unparsable input is logged and treated as zero.
			ulong theFieldValue = theRegValue & this.m_dataMask;
			theFieldValue >>= m_StartBit;
			
			// one hex digit per 4 bits, rounded up
			string itemFormat = @"{0:X" + ((this.ValueSizeInBits + 3) / 4).ToString() + "}";
			return string.Format(itemFormat, theFieldValue);
		}

		/// <summary>
		///  Convert Hex string representing only this field to a Hex string representing an entire register
		/// </summary>
		/// <param name="regHexValue">register hex string</param>
		/// <param name="fieldHexValue">this field's hex diplay string</param>
		/// <returns>register hex display string</returns>
		public string GetRegisterHexValue(string regHexValue, string fieldHexValue)
		{
			ulong regValue = 0, fieldValue = 0;
			if (regHexValue != null && !regHexValue.Equals(""))
			{
				regValue = Convert.ToUInt64(regHexValue,16);
			}
			if (fieldHexValue != null && !fieldHexValue.Equals(""))
			{
				fieldValue = Convert.ToUInt64(fieldHexValue,16);
			}
			// Field bits beyond the mask are dropped, and all other register bits are kept.
			fieldValue <<= this.m_StartBit;
			fieldValue &= this.m_dataMask;
			regValue &= ~this.m_dataMask;
			regValue |= fieldValue;
			// The width comes from the field size, not the register size, so a larger register
			// value prints with as many digits as it needs.
			return string.Format(@"{0:X"+((this.ValueSizeInBits + 3) / 4).ToString()+"}", regValue);

		}

		/// <summary>
		/// Gets this areas Register
		/// </summary>
		public Register Register
		{
			get
			{
				return m_register;
			}
		}
		
		/// <summary>
		/// Reads the region into the register
		/// </summary>
		/// <returns>not implemented</returns>
		public bool ReadTarget()
		{
			return false;
		}

		/// <summary>
		/// Writes the field out to the specified destination.
		/// </summary>
		/// <returns>not implemented</returns>
		public bool WriteTarget()
		{
			return false;
		}

		/// <summary>
		/// Writes out the field and reads it back from the specified source.
		/// </summary>
		/// <returns>not implemented</returns>
		public bool WriteReadTarget()
		{
			return false;
		}

		/// <summary>
		/// Gets ValueSizeInBits
		/// </summary>
		public int ValueSizeInBits
		{
			get
			{
				return (this.m_valueSize);
			}
		}

		/// <summary>
		/// Gets AccessRight
		/// </summary>
		public ACCESS_RIGHT AccessRight
		{
			get
			{
				return this.m_accessRight;
			}
		}

		/// <summary>
		/// Gets VALUE_STATUS of the enclosing register
		/// </summary>
		/// <remarks>A field has no independent value status</remarks>
		public VALUE_STATUS DataState
		{
			get
			{
				return m_register.DataState;
			}
		}

		/// <summary>
		/// Gets the warning code of the enclosing register
		/// </summary>
		/// <remarks>A field has no independent warning code</remarks>
		public REG_WARNING_CODE WarningCode
		{
			get
			{
				return m_register.WarningCode;
			}
		}

		/// <summary>
		/// Gets Name
		/// </summary>
		public string Name
		{
			get
			{
				return this.m_fieldName;
			}
		}
		
		/// <summary>
		/// Gets Description
		/// </summary>
		public string Description
		{
			get
			{
				return this.m_description;
			}
		}

		/// <summary>
		/// Gets this field's StartBit value
		/// </summary>
		public int StartBit
		{
			get
			{
				return m_StartBit;
			}
		}
		
		/// <summary>
		/// Gets this field's EndBit value
		/// </summary>
		public int EndBit
		{
			get
			{
				return m_EndBit;
			}
		}

		/// <summary>
		/// Gets field Bit mask
		/// </summary>
		public ulong DataMask
		{
			get
			{
				return m_dataMask;
			}
		}

		/// <summary>
		/// Gets field BuildPrivilege 
		/// </summary>
		public BUILD_PRIVILEGE BuildPrivilege
		{
			get
			{
				return m_buildPrivilege;
			}
		}

		/// <summary>
		/// Gets field FieldValues ArrayList
		/// </summary>
		public ArrayList FieldValues
		{
			get
			{
				return m_fieldValues;
			}
		}
	}
}
