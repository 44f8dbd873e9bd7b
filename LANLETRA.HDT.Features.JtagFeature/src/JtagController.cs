using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.JtagFeature
{
    /// <summary>
    /// The Jtag feature grants access to Jtag functions in typical debug targets.
    /// </summary>
    public class JtagController : IHDTController
    {
        #region Constructors
        public JtagController()
        {
        }
        #endregion

        # region Jtag feature functions
        
        /// <summary>
        /// Sends the command to the processor on the given node and returns the same array passed
        /// in as data, so callers read any result from that buffer.
        /// </summary>
        public byte[] WriteData(int node, byte command, byte[] data, ulong bits)
        {
            // Asks for the CPU mask of processor 0 on the node.
            ulong mask = JTagLib.Current.GetCpuMask(node, 0);
            JTagLib.Current.TAPCommand(mask, command, data, bits);
            return data;
        }

        #endregion Jtag feature functions
    }
}
