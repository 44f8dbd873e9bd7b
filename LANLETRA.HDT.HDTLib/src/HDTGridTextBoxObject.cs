/*
 * A concrete text cell for one target value that keeps the displayed hex text, an edit mask and,
 * for Register targets, an 8-digit hex address. ReadTarget and WriteReadTarget move text between
 * the cell and its target. Data and ChangeData record edits as DIRTY and notify related cells. A
 * register cell and its field cells are linked as related objects, and FieldData recomputes one's
 * text from the other's whenever either changes.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTLib
{
    [Serializable]
    public class HDTGridTextBoxObject : HDTGridObject, ISerializable
    {
        /// <summary>
        /// The edit mask comes from HDTMaskEdit.GetHexMask for the target's bit width, or is the
        /// mask passed to the string constructor.
        /// </summary>
        private string m_viewMask;
        private string m_address;

        #region public member functions
        public HDTGridTextBoxObject(ITargetValue t)
            : base(t)
        {
            m_viewData = "";
            m_viewMask = HDTMaskEdit.GetHexMask(t.ValueSizeInBits);
            if (t is Register)
            {
                // An address of 0x1F gives "0000001F".
                m_address = string.Format("{0:X8}", ((Register)t).Address);
            }
            else
            {
                m_address = "";
            }
        }

        /// <summary>
        /// The register cell is added as a related object, so every DataChanged on this field cell
        /// pushes it into the register cell's FieldData. m_address is not assigned here, so Address
        /// returns null for these cells.
        /// </summary>
        public HDTGridTextBoxObject(ITargetValue regField, HDTGridTextBoxObject registerDisplay)
            : base(regField)
        {
            m_viewData = "";
            m_viewMask = HDTMaskEdit.GetHexMask(regField.ValueSizeInBits);
            m_relatedGridObjects.Add(registerDisplay);
        }

        /// <summary>
        /// The cell has no target, so target operations and the read-only check in Data are
        /// skipped.
        /// </summary>
        public HDTGridTextBoxObject(string mask)
            : base(null)
        {
            m_viewMask = mask;
            m_address = "";
        }

        /// <summary>
        /// Property to get address of a register
        /// </summary>
        public string Address
        {
            get { return m_address; }
        }

        /// <summary>
        /// Read data from target
        /// </summary>
        public void ReadTarget()
        {
            if (m_targetData != null)
            {
                // The target is read first, so the uppercased text and the state reflect the fresh
                // value before related cells and the grid are told.
                m_targetData.ReadTarget();
                m_viewData = m_targetData.StrValue.ToUpper();
                DataState = m_targetData.DataState;
                DataChanged();
                RefreshView();
            }
        }

        public void WriteReadTarget()
        {
            if (m_targetData != null)
            {
                // The displayed text goes into the target before the write. The text and state are
                // then taken back from the target after its read-back.
                m_targetData.StrValue = m_viewData;
                m_targetData.WriteReadTarget();
                m_viewData = m_targetData.StrValue.ToUpper();
                DataState = m_targetData.DataState;
                DataChanged();
                RefreshView();
            }
        }
        #endregion

        #region overridden base functions
        public override String Data
        {
            get { return m_viewData; }
            set
            {
                // An edit to a read-only target is dropped without marking the cell or sending a
                // notification.
                if (m_targetData != null && m_targetData.AccessRight == ACCESS_RIGHT.READONLY)
                    return;
                m_viewData = value;
                DataState = VALUE_STATUS.DIRTY;
                DataChanged();
                RefreshView();
            }
        }

        /// <summary>
        /// Resets the displayed value to "0"
        /// </summary>
        public virtual void Reset()
        {
            // Goes through Data, so a read-only target keeps its value. Otherwise the cell becomes
            // DIRTY and related cells are updated.
            this.Data = "0";
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Store changed data
        /// </summary>
        internal virtual void ChangeData(string data, int position)
        {
            // Checks the cell's AccessPriv, which can differ from the target's right after the
            // setter is used. Unlike the Data setter, this method does not call RefreshView.
            if (AccessPriv == ACCESS_RIGHT.READONLY)
                return;

            m_viewData = data;

            DataState = VALUE_STATUS.DIRTY;
            DataChanged();
        }
        #endregion

        #region HDTGridTextBoxObject Properties

        /// <summary>
        /// Accessor to the associated mask String
        /// </summary>
        public virtual String Mask
        {
            get { return m_viewMask; }
            set { m_viewMask = value; }
        }//end Mask

        public void AddSubField(HDTGridObject gridObject)
        {
            m_relatedGridObjects.Add(gridObject);
        }
        #endregion
        #region ISerializable Members

        /// <summary>
        /// Updates the displayed value from a changed related register or register field.
        /// </summary>
        public override HDTGridObject FieldData
        {
            set
            {
                // On the register side, the changed field's text is merged into this register's
                // hex text. Then every other related field cell whose bit range overlaps the
                // changed field gets this register back through FieldData. A changed field at bits
                // 4..7 and another at bits 6..9 match the first test. A changed field at bits 5..6
                // inside another at bits 4..8 matches the third test. Fields that do not overlap
                // are left alone.
                if (value.TargetData is RegisterField)
                {
                    //update the new field
                    RegisterField regFieldVal = value.TargetData as RegisterField;
                    m_viewData = regFieldVal.GetRegisterHexValue(this.m_viewData, value.Data);
                    DataState = value.DataState;
                    RefreshView();

                    //refresh the other fields as well
                    foreach (HDTGridObject o in m_relatedGridObjects)
                    {
                        if (value != o)
                        {
                            if (o.TargetData is RegisterField)
                            {
                                RegisterField regFieldLoop = o.TargetData as RegisterField;
                                if ((regFieldVal.StartBit <= regFieldLoop.StartBit && regFieldVal.EndBit >= regFieldLoop.StartBit) ||
                                    (regFieldVal.StartBit <= regFieldLoop.EndBit && regFieldVal.EndBit >= regFieldLoop.EndBit) ||
                                    (regFieldVal.StartBit > regFieldLoop.StartBit && regFieldVal.EndBit < regFieldLoop.EndBit))
                                {
                                    o.FieldData = this;
                                }
                            }
                        }
                    }
                }
                else if (m_targetData is RegisterField)
                {
                    // On the field side, a changed register's text is cut down to this field's
                    // bits. Both branches assign the view text directly, so no DataChanged is
                    // raised and the update does not echo back.
                    this.m_viewData = (this.m_targetData as RegisterField).GetFieldHexValue(value.Data);
                    DataState = value.DataState;
                    RefreshView();
                }
            }
        }
        
        /// <summary>
        /// This constructor is needed because of implementation of 
        /// ISerializable and will be reverted when deserializing.
        /// </summary>
        public HDTGridTextBoxObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The mask and address keys match the ones written by GetObjectData, and the base
            // constructor restores the shared fields.
            m_viewMask = (string)info.GetValue("HDTGridTextBoxObject_viewMask", typeof(string));
            m_address = (string)info.GetValue("HDTGridTextBoxObject_address", typeof(string));
        }
        /// <summary>
        /// Sets the info that gets serialized when a Grid is
        /// persisted.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("HDTGridTextBoxObject_viewMask", m_viewMask);
            info.AddValue("HDTGridTextBoxObject_address", m_address);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
