/*
 * Holds one byte of display data as hex text plus a VALUE_STATUS, and calls the OnDataChanged
 * delegate after every change made through Value, DataState, StrValue or SetValueState. Value
 * converts between a number and that hex text, while StrValue stores text as given. The
 * ITargetValue members return fixed results, and the three target calls return false.
 */
using System;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
    /*this class is the base class for single byte display values - the value is stored in a string, together with the state
     */
    public class DisplayByte: ITargetValue
    {
        /// <summary>
        /// Starts as INITIAL and becomes DIRTY after any edit through Value or StrValue.
        /// </summary>
        private VALUE_STATUS m_dataState;
        /// <summary>
        /// Raw hex text. It can be null when the string constructor is given null, and the Value
        /// getter reads that as 0.
        /// </summary>
        private string m_hexData;

        public virtual ulong Value
        {
            get
            {
                // Parsed as hex, which matches the Value setter and hex text like
                // "FF" from StrValue.
                if (string.IsNullOrEmpty(m_hexData))
                    return 0;
                return Convert.ToUInt64(m_hexData, 16); 
            }
            set
            {
                m_dataState = VALUE_STATUS.DIRTY;
                // The text is not padded, so 10 becomes "A" and 255 becomes "FF".
                m_hexData = value.ToString("X");
                if (OnDataChanged != null)
                    OnDataChanged();
            }
        }

        public virtual VALUE_STATUS DataState
        {
            get { return m_dataState; }
            set 
            {
                m_dataState = value;
                if (OnDataChanged != null)
                    OnDataChanged();
            }
        }

        /// <summary>
        /// Sets the text and the state together and sends one notification. Unlike StrValue, it
        /// does not force the state to DIRTY.
        /// </summary>
        public void SetValueState(string hexData, VALUE_STATUS state)
        {
            m_hexData = hexData;
            m_dataState = state;
            if (OnDataChanged != null)
                OnDataChanged();
        }

        public virtual string StrValue
        {
            get {return m_hexData;}
            // The text is stored without a check that it is hex. The Value getter's
            // Convert.ToUInt64 call throws on text it cannot parse.
            set 
            {
                m_dataState = VALUE_STATUS.DIRTY;
                m_hexData = value;
                if (OnDataChanged != null)
                    OnDataChanged();
            }
        }

        public REG_WARNING_CODE WarningCode
        {
            get { return REG_WARNING_CODE.ACCESS_OK; }
        }

        public int ValueSizeInBits
        {
            get { return 8; }
        }

        /// <summary>
        /// Delegate to signal the Data has changed
        /// </summary>
        public delegate void DataChangedDelegate();
        /// <summary>
        /// This is a multicast field. HDTGridMultiByteObject attaches its handler here and detaches
        /// it again.
        /// </summary>
        public DataChangedDelegate OnDataChanged;

        public DisplayByte()
        {
            m_hexData = "";
            m_dataState = VALUE_STATUS.INITIAL;
        }

        public DisplayByte(string val)
        {
            m_hexData = val;
            m_dataState = VALUE_STATUS.INITIAL;
        }

        #region ITargetValue Members


        public ACCESS_RIGHT AccessRight
        {
            get { return ACCESS_RIGHT.INVALID; }
        }

        public string Name
        {
            get { return ""; }
        }

        /// <summary>
        /// Nothing is read or written, and all three target calls return false.
        /// </summary>
        public bool WriteTarget()
        {
            return false;
        }

        public bool ReadTarget()
        {
            return false;
        }

        public bool WriteReadTarget()
        {
            return false;
        }

        #endregion
    }//end Class
}
