/*
 * Lets callers lock two cells of the inherited memory-address grid, fixing cell [1, 8] to
 * "Physical" and cell [3, 2] to "0", and unlock them again; each setter takes a flag choosing lock
 * or unlock.
 */
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
    public class BFDMemoryInputControl : MemoryAddressInput
    {
        public BFDMemoryInputControl()
            : base()
        {
            
        }

        public void SetStaticAddressTypePhysical(bool staticPhysical)
        {
            if (staticPhysical)
            {
                HandleComboBoxSel(1, 8, 0);
                GridMemAddr[1, 8].Enabled = false;
                GridMemAddr[1, 8].Text = "Physical";
            }
            else
            {
                // Unlocking only re-enables the cell, so the text set while it was locked stays
                // until the user changes it.
                GridMemAddr[1, 8].Enabled = true;
            }
        }

        public void SetStaticNumBytes(bool staticBytes)
        {
            if (staticBytes)
            {
                GridMemAddr[3, 2].Enabled = false;
                GridMemAddr[3, 2].Text = "0";
            }
            else
            {
                GridMemAddr[3, 2].Enabled = true;

            }
        }
    }
}
