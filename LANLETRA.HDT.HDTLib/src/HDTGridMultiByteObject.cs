/*
 * Shows a group of DisplayByte objects as one grid cell. The cell is either a hex number, with the
 * list's first element as its least significant byte, or a single ASCII character for one memory
 * byte. Each byte's OnDataChanged is wired to OnTargetChanged, so any change to a byte redraws the
 * grid view and pushes the cell to its related objects. Typed or pasted text arrives through
 * ChangeData and is split into two-character pairs, one pair per byte. Data joins and splits the
 * bytes in the same order.
 */
using System;
using System.Text;
using System.Collections;

using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
    public class HDTGridMultiByteObject : HDTGridTextBoxObject
    {
        /// <summary>
        /// Index 0 holds the rightmost two hex digits of the displayed value.
        /// </summary>
        ArrayList m_displayBytes;
        /// <summary>
        /// Holds either "A" for the ASCII form or one "HH" per byte joined by the separator.
        /// </summary>
        string m_viewMask;

        /// <summary>
        /// The list needs at least one element, because the base cell is built from element 0.
        /// </summary>
        public HDTGridMultiByteObject(ArrayList displayBytes)
            : base(((DisplayByte)displayBytes[0]))
        {
            Initialize(displayBytes, "");
        }

        public HDTGridMultiByteObject(ArrayList displayBytes, string separator)
            : base(((DisplayByte)displayBytes[0]))
        {
            Initialize(displayBytes, separator);
        }

        void Initialize(ArrayList displayBytes, string separator)
        {
            m_displayBytes = displayBytes;
            m_viewMask = "";

            foreach (DisplayByte dispB in m_displayBytes)
            {
                dispB.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);
                if (m_viewMask.Length > 0)
                {
                    m_viewMask += separator;
                }
                // Three bytes with the separator " " give the mask "HH HH HH".
                m_viewMask += "HH";
            }
        }

        /// <summary>
        /// Builds the single-byte ASCII form, in which the byte list holds only this target.
        /// </summary>
        public HDTGridMultiByteObject(MemoryDisplayByte targetValue)
            :base(targetValue)
        {
            targetValue.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);
            m_displayBytes = new ArrayList();
            m_displayBytes.Add(targetValue);
            m_viewMask = "A"; //1 Ascii Character
        }

        public void OnTargetChanged()
        {
            this.RefreshView();
            this.DataChanged();
        }

        /// <summary>
        /// Sets all displayBytes to '00'
        /// </summary>
        public override void Reset()
        {
            foreach (DisplayByte dispB in m_displayBytes)
            {
                // The handler is detached while each byte is written, so no byte write redraws the
                // cell. One OnTargetChanged call after the loop covers all of the bytes.
                dispB.OnDataChanged -= new DisplayByte.DataChangedDelegate(OnTargetChanged);
                dispB.StrValue = "00";
                dispB.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);
            }
            OnTargetChanged();
        }

        internal override void ChangeData(string data, int position)
        {
            if (m_viewMask.Equals("A"))
            {
                //for ASCII value.
                if (data.Length == 1)
                {
                    ((DisplayByte)m_displayBytes[0]).Value = Convert.ToByte(data.ToCharArray()[0]);                    
                }
                return;
            }

            //for Hex value
            if (data.Length < m_displayBytes.Count * 2 || data.Length == position + 1)
            {
                for (int i = 0; i < m_displayBytes.Count; i++)
                {
                    if (data.Length > i * 2)
                    {
                        int strt = data.Length - 1 - i * 2; // strt of char pair 
                        // Byte 0 is always assigned, so at least one change notification fires.
                        // The other bytes are assigned only when their pair differs from the
                        // stored text.
                        if (data.Length > i * 2 + 1)
                        {
                            //2 char available
                            if (((DisplayByte)m_displayBytes[i]).StrValue != data.Substring(strt - 1, 2) || i == 0)
                            {
                                ((DisplayByte)m_displayBytes[i]).StrValue = data.Substring(strt - 1, 2);
                            }
                        }
                        else
                        {
                            //this part will always be executed if(data.Length == m_displayBytes.Count*2 + 1)
                            if (((DisplayByte)m_displayBytes[i]).StrValue != data.Substring(strt, 1) || i == 0)
                            {
                                ((DisplayByte)m_displayBytes[i]).StrValue = data.Substring(strt, 1);
                            }
                        }
                    }
                    else
                    {
                        ((DisplayByte)m_displayBytes[i]).StrValue = "00";
                    }
                }
                return;
            }//end if(not paste)
            // This branch runs for text with exactly two digits per byte, edited somewhere before
            // its last character. With two bytes and "1234", position 1 rounds down to 0, so i = 1
            // and byte 1 gets "12". Position 2 gives i = 0, so byte 0 gets "34". Longer text
            // edited before its end changes nothing.
            if (data.Length == m_displayBytes.Count * 2)
            {
                //This is the case when data is pasted into the textbox
                if (position % 2 > 0)//position an odd index means mid of a char pair=> set it to starting of that charpair
                    position--;

                int i = m_displayBytes.Count - 1 - position / 2;

                ((DisplayByte)m_displayBytes[i]).StrValue = data.Substring(position, 2);
                // we cannot be sure whether this function is called by MaskedTextbox since it only checks for data.Length. It can also be called
                // by the Textbox at the Read function of a HDTGridObject.
                // MaskedTextbox will call it many times to set it to the the required value => undesired behavior if data.Length == messageBytes.Count*2
                // we should not program for this corner case            
            }
        }


        #region overridden base functions
        /// <summary>
        /// Returns DIRTY if any byte is DIRTY. Otherwise it returns WRITTEN if any byte is WRITTEN,
        /// and otherwise Readonly, which is also the result for an empty list.
        /// </summary>
        public override VALUE_STATUS DataState
        {
            get
            {
                VALUE_STATUS returnVal = VALUE_STATUS.Readonly;

                foreach (DisplayByte dispB in m_displayBytes)
                {
                    if (dispB.DataState == VALUE_STATUS.DIRTY)
                    {
                        returnVal = VALUE_STATUS.DIRTY;
                        break;
                    }
                    else if (dispB.DataState == VALUE_STATUS.WRITTEN)
                        returnVal = VALUE_STATUS.WRITTEN;
                }
                return returnVal;
            }
            set
            {
                // The state is always derived from the bytes, so an assignment is only logged and
                // then dropped.
                Logger.log.Error("Cannot Set state on HDTGridMultiByteObject");
            }
        }
        public override String Data
        {
            get
            {
                String returnVal = "";

                foreach (DisplayByte dispB in m_displayBytes)
                {
                    // Each byte's text is prepended, so byte 0 ends up last. Bytes "34" and "12"
                    // read as "1234".
                    returnVal = dispB.StrValue + returnVal;
                }
                return returnVal;
            }
            set
            {
                //Padding the String
                if ((value.Length % 2) == 1)
                {
                    value = "0" + value;
                }

                for (int index = 0; index < m_displayBytes.Count; index++)
                {
                    if (value.Length >= (index + 1) * 2)
                    {
                        ((DisplayByte)m_displayBytes[index]).StrValue = value.Substring(value.Length - ((index + 1) * 2), 2);
                    }
                    else
                    {
                        ((DisplayByte)m_displayBytes[index]).StrValue = "00";
                    }
                }
                // Each byte write has already redrawn the cell through OnTargetChanged. This call
                // redraws it once more after every byte is set.
                this.RefreshView();
            }
        }
        public override string Mask
        {
            get
            {
                return m_viewMask;
            }
        }

        #endregion
    }
}
