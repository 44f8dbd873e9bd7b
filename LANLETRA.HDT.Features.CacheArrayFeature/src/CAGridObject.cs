/*
 * Links one bit range of a cache entry's data to an editable hex cell in a grid. The constructor
 * copies the range into the cell and sets its state. When the cell is edited, OnDataChanged writes
 * the value back into the same shared CacheData and marks that field dirty.
 */
using System;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    class CAGridObject
    {
        HDTGridTextBoxObject m_gridObject;

        CacheData            m_data;
        int                  m_startBit;
        int                  m_endBit;
        int                  m_fieldIndex;

        public CAGridObject(CacheData caData, CacheDisplayField displayField)
        {
            this.m_data        = caData;
            this.m_startBit    = displayField.StartBit;
            this.m_endBit      = displayField.EndBit;
            this.m_fieldIndex  = displayField.FieldIndex;
            
            ulong dataVal = caData.Data.GetBits(this.m_startBit, this.m_endBit);

            // The mask width is the inclusive bit count, so bits 4 to 11 give an 8-bit mask.
            this.m_gridObject  = new HDTGridTextBoxObject(HDTMaskEdit.GetHexMask(this.m_endBit - this.m_startBit+1));
            // The value is shown as uppercase hex without leading zeros.
            m_gridObject.Data  = dataVal.ToString("X");

            // way, index and bank fields are always shown as valid
            if (((displayField.Name == "WAY") || (displayField.Name == "Index") || (displayField.Name == "Bank")))
            {
                m_gridObject.DataState = VALUE_STATUS.REFRESHED;
            }
            else
            {
                this.m_gridObject.DataState = m_data.GetDataState(this.m_fieldIndex);
            }

            this.m_gridObject.OnDataChanged += new LANLETRA.HDT.HDTLib.HDTGridObject.DataChangedDelegate(OnDataChanged);
        }

        private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
            // The cell text is parsed as base 16 and stored into the same inclusive bit range that
            // was read.
            this.m_data.Data.SetBits(Convert.ToUInt64(m_gridObject.Data, 16), m_startBit, m_endBit);
            this.m_data.SetDirty(this.m_fieldIndex);
        }

        public HDTGridTextBoxObject GridObject
        {
            get
            {
                return this.m_gridObject;
            }
        }
    }
}
