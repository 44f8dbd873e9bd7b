/*
 * Toggles check-box grid cells between "0" and "1" and carries one-bit register values behind
 * them. HDTGridCheckBoxRenderer handles the click. For cells whose model is HDTGridCheckBox and
 * whose Tag is an HDTGridCheckBoxObject, it flips the cell text and pushes it into that object's
 * Data. The Data setter then marks the object dirty, calls DataChanged and refreshes the view.
 * HDTGridCheckBoxObject splits a "name(description)" target name into its two parts and serializes
 * the description after the base data.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.HDTLib
{
	public class HDTGridCheckBoxRenderer : GridCheckBoxCellRenderer
	{
		public HDTGridCheckBoxRenderer(GridControlBase grid,
												GridCellModelBase cellModel)
												: base(grid, cellModel)
		{
		}

		protected override void OnClickedCheckBox()
		{
			GridCurrentCell currCell = Grid.CurrentCell;
			GridStyleInfo style = Grid.Model[currCell.RowIndex, currCell.ColIndex];
			HDTGridCheckBoxObject cbObj = null;

			if ((style.CellModel is HDTGridCheckBox) && (style.Tag is HDTGridCheckBoxObject))
			{
				cbObj = style.Tag as HDTGridCheckBoxObject;
				// An empty cell counts as "0", so the first click on it sets "1".
				if(style.Text.Equals(""))
					style.Text = "0";
				if (style.Text.Equals("0"))
				{
					style.Text = "1";
				}
				else
				{
					style.Text = "0";
				}
				// The cell text is already flipped at this point. For a read-only target the Data
				// setter returns without storing anything.
				cbObj.Data = style.Text;
			}

			else
			{
				// Cells that do not match both type checks keep the grid's default toggle.
				base.OnClickedCheckBox();
			}
			return;
		}
	}

	[Serializable]
	public class HDTGridCheckBoxObject : HDTGridObject, System.Runtime.Serialization.ISerializable
	{
		string m_targetDescription = "";

		public HDTGridCheckBoxObject(ITargetValue regField)
			: base(regField)
		{
			// A target wider than one bit leaves the object with no target data and an empty
			// description.
			if (regField.ValueSizeInBits != 1) // not a bit value, cannot be displayed in Check box
			{
				m_targetData = null;
				return;
			}

			// A non-empty RegisterField description wins and returns early, so the name is not
			// split. Otherwise a name such as "EN(Enable)" gives the description "Enable".
			if ((regField is RegisterField) && (regField as RegisterField).Description != null &&
				(regField as RegisterField).Description.Length > 0)
			{
				m_targetDescription = (regField as RegisterField).Description;
				return;
			}
			else if (m_targetName.IndexOf('(', 0) > 0 &&
					m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetDescription = m_targetName.Substring(m_targetName.IndexOf('(', 0) + 1,
						m_targetName.IndexOf(')', 0) - m_targetName.IndexOf('(', 0) - 1);

			// This applies only when '(' is past index 0 and ')' is at least two places after it,
			// so "EN()" and "(X)" stay whole. "EN(Enable)" becomes "EN".
			if (m_targetName.IndexOf('(', 0) > 0 &&
					m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetName = m_targetName.Substring(0, m_targetName.IndexOf('(', 0));
		}

		public HDTGridCheckBoxObject(ITargetValue regField, HDTGridTextBoxObject registerDisplay)
			: base(regField)
		{
			m_relatedGridObjects.Add(registerDisplay);

			if (regField.ValueSizeInBits != 1) // not a bit value, cannot be displayed in Check box
			{
				m_targetData = null;
				return;
			}

			// Unlike the first constructor, this one always splits the name. A parenthesised part
			// also overrides the RegisterField description.
			m_targetName = regField.Name;
			if (regField is RegisterField)
			{
				m_targetDescription = (regField as RegisterField).Description;
				if (m_targetDescription == null)
					m_targetDescription = "";
			}
			if (m_targetName.IndexOf('(', 0) > 0 &&
					m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetDescription = m_targetName.Substring(m_targetName.IndexOf('(', 0) + 1,
						m_targetName.IndexOf(')', 0) - m_targetName.IndexOf('(', 0) - 1);

			if (m_targetName.IndexOf('(', 0) > 0 &&
					m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetName = m_targetName.Substring(0, m_targetName.IndexOf('(', 0));
		}

		public override string Data
		{
			get { return m_viewData; }
			set
			{
				if (m_targetData.AccessRight == ACCESS_RIGHT.READONLY)
					return;

				// Any other value is logged and m_viewData keeps its old value, but the dirty
				// marking and notification below still run.
				if (value.Equals("0") || value.Equals("1"))
					m_viewData = value;
				else
					LANLETRA.HDT.Functions.Logger.log.Error(
						"Attempting to set a value of " + value + " to a bit value");

				DataState = VALUE_STATUS.DIRTY;
				DataChanged();
				RefreshView();
			}
		}

		public override HDTGridObject FieldData
		{
			set
			{
				// The other object's Data is converted through GetFieldHexValue and its state is
				// copied. DataChanged is not called, so the change is not passed on to related
				// objects.
				if (m_targetData is RegisterField)
				{
					m_viewData = (m_targetData as RegisterField).GetFieldHexValue(value.Data);
					DataState = value.DataState;
					RefreshView();
				}
			}
		}

		public string Description
		{
			get { return m_targetDescription; }
			set { m_targetDescription = value; }
		}

		#region Serialization

		public HDTGridCheckBoxObject(System.Runtime.Serialization.SerializationInfo info,
									System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData.
			m_targetDescription = (string)info.GetValue("HDTGridCheckBoxObject_targetDescription",
																typeof(string));
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
												System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HDTGridCheckBoxObject_targetDescription", m_targetDescription);
		}

		#endregion
	}
}
