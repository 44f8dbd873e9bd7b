/*
 * Keeps a two-way map between the hex values and descriptions of a register field's values. Data
 * and m_viewData hold the hex form, while ComboBoxText reads and writes the description. Each
 * setter accepts only known keys, marks the object dirty, calls DataChanged and refreshes the
 * view. Serialization writes the description text, and the deserializing constructor stores that
 * text in m_viewData with empty maps.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.HDTLib
{
	[Serializable]
	public class HDTGridComboBoxObject : HDTGridObject, System.Runtime.Serialization.ISerializable
	{
		StringCollection m_descriptions;		// Strings that would be displayed
							// use values in here to add items in a combobox

		Hashtable m_hexKeys;					// Hex keys (based on content) for getting description

		Hashtable m_descKeys;					// Description keys (based on content) for getting hexvalue

		public HDTGridComboBoxObject(ITargetValue targetValue)
			: base(targetValue)
		{
			m_hexKeys = new Hashtable();
			m_descKeys = new Hashtable();
			m_descriptions = new StringCollection();
		}

		public HDTGridComboBoxObject(RegisterField regField, HDTGridTextBoxObject regDisplay)
			: base(regField)
		{
			m_hexKeys = new Hashtable();
			m_descKeys = new Hashtable();
			m_descriptions = new StringCollection();

			if (regField.FieldValues.Count > 0)
			{
				foreach (FieldValuesRec rec in regField.FieldValues)
				{
					AddValue(rec.Name, rec.HexValue);
				}
			}

			m_relatedGridObjects.Add(regDisplay);
		}

		/// <summary>
		/// Hashtable.Add throws on a duplicate key. A duplicate description fails only after its
		/// hex entry has been added, which leaves the maps out of step.
		/// </summary>
		public void AddValue(string desc, string hexVal)
		{
			m_hexKeys.Add(hexVal, desc);									// add key-hexvalue
			m_descKeys.Add(desc, hexVal);									// add key-desc reverse key
			m_descriptions.Add(desc);										// add to values
		}

		public StringCollection Descriptions												// Strings should be added to a combobox
		{
			get { return m_descriptions; }
		}

		public string ComboBoxText								// Meant to accept description from combobox
		{
			get
			{
				string desc = m_viewData;
				// A value with no entry, such as after deserialization, is returned as it is.
				if ((m_hexKeys != null) && m_hexKeys.Contains(m_viewData))
					desc = (string)m_hexKeys[m_viewData];
				return desc;
			}
			set
			{
				// An unknown description is ignored without logging.
				if (m_descKeys.Contains(value))
				{
					m_viewData = (string)m_descKeys[value];
					DataState = VALUE_STATUS.DIRTY;
					DataChanged();
					RefreshView();
				}
			}
		}

		public override string Data
		{
			get { return m_viewData; }
			set
			{
				// Only hex values registered through AddValue are accepted. Any other value is
				// dropped without notice.
				if (m_hexKeys.Contains(value))
				{
					m_viewData = value;
					DataState = VALUE_STATUS.DIRTY;
					DataChanged();
					RefreshView();
				}
			}
		}

		public override HDTGridObject FieldData
		{
			set
			{
				if (m_targetData is RegisterField)
				{
					// The same conversion as in the check-box object: the hex value is taken from
					// the other object's Data, and DataChanged is not called.
					m_viewData = (m_targetData as RegisterField).GetFieldHexValue(value.Data);
					DataState = value.DataState;
					RefreshView();
				}
			}
		}

		#region Serialization

		public HDTGridComboBoxObject(System.Runtime.Serialization.SerializationInfo info,
									System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			m_hexKeys = new Hashtable();
			m_descKeys = new Hashtable();
			m_descriptions = new StringCollection();
			// This reads the description that GetObjectData wrote through ComboBoxText, not a hex
			// value.
			m_viewData = (string)info.GetValue("HDTGridComboBoxObject_cbDescription",
														typeof(string));
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
												System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HDTGridComboBoxObject_cbDescription", ComboBoxText);
		}

		#endregion
	}
}
