using System;

using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.SingleMSR
{
	public partial class FrmSingleMSR
	{
		/// <summary>
		/// Keeps the custom MSR fields as the user types them. An address that is not in the MSR
		/// list unlocks name, description, access and size, and Insert MSR is enabled once an
		/// address and a name are given (the build's access rule then decides, as after an insert).
		/// </summary>
		private void singleMSRGrid_CurrentCellChanged(object sender, System.EventArgs e)
		{
			string text = singleMSRGrid.CurrentCell.Renderer.ControlText;
			switch (singleMSRGrid.CurrentCell.RowIndex)
			{
				case 1: m_CustomAddress = text; break;
				case 2: m_CustomName = text; break;
				case 3: m_CustomDescription = text; break;
				case 4: m_CustomAccessType = text; break;
				case 5: m_CustomSizeInBits = text; break;
				default: return;
			}

			bool custom = m_CustomAddress.Length > 0;
			if (msrList != null)
				foreach (Register reg in msrList)
					if (custom && string.Format("{0:X8}", reg.Address) == m_CustomAddress.ToUpper().PadLeft(8, '0'))
						custom = false;

			if (singleMSRGrid.CurrentCell.RowIndex == 1 && custom)
			{
				singleMSRGrid[2, 2].Enabled = true;
				singleMSRGrid[3, 2].Enabled = true;
				singleMSRGrid[4, 2].Enabled = true;
				singleMSRGrid[5, 2].Enabled = true;
			}
			this.buInsertMSR.Enabled = m_CustomAddress.Length > 0 && m_CustomName.Length > 0;
		}
	}
}
