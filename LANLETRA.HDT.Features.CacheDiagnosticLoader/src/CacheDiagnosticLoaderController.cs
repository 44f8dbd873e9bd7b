namespace LANLETRA.HDT.Features.CacheDiagnosticLoader {
    using System;
    using System.Collections;
    using System.Text;

    using LANLETRA.HDT.HDTLib;
    using LANLETRA.HDT.Functions.JTAG;
    using LANLETRA.HDT.Functions.PCB;
    using LANLETRA.HDT.Functions.Registers;

    /// <summary>
    /// Moves the loaded diagnostics and the diagnostic's console buffers between the host and the
    /// memory of the selected core.
    /// </summary>
    public class CacheDiagnosticLoaderController : IHDTController {
        // Address type of target memory in the block transfers
        private const byte ADDRTYPE_MEM = 4;
        private ArrayList m_diagList = new ArrayList();
        private byte[] m_inputBuffer = new byte[0];

        public CacheDiagnosticLoaderController() {
        }

        /// <summary>
        /// Writes every diagnostic's image at its start address and points rIP at the first one.
        /// </summary>
        public void LoadCacheDiagnostic(ArrayList diagList, int node, int core) {
            m_diagList = diagList;
            foreach (CacheDiagnostic cd in diagList) {
                WriteImage(cd, node, core);
            }
            if (diagList.Count > 0) {
                Register rip = Platform.Current[node, core].RegisterArray.RegByID("10000000009");
                rip.Value = ((CacheDiagnostic)diagList[0]).StartAddr;
                rip.WriteReadTarget();
            }
        }

        /// <summary>
        /// Returns numBytes of target memory at address as text (the diagnostic's output request).
        /// </summary>
        public string WriteBytesFromAddress(ulong address, ulong numBytes, int node, int core) {
            byte[] data = new byte[numBytes];
            JTagLib.Current.HDT_ReadBlock(Platform.Current[node, core].CoreMask, ADDRTYPE_MEM, address, (uint)numBytes, data);
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Copies the last console input to target memory at address, at most numBytes of it, and
        /// returns the number of bytes copied (the diagnostic's input request).
        /// </summary>
        public ulong ReadBytesFromAddress(ulong address, ulong numBytes, int node, int core) {
            uint count = (uint)Math.Min((ulong)m_inputBuffer.Length, numBytes);
            if (count > 0) {
                JTagLib.Current.HDT_WriteBlock(Platform.Current[node, core].CoreMask, ADDRTYPE_MEM, address, count, m_inputBuffer);
            }
            return count;
        }

        public void LoadInputByteBuffer(string input) {
            m_inputBuffer = Encoding.ASCII.GetBytes(input);
        }

        /// <summary>
        /// Writes the loaded diagnostic with the given overlay id to its start address.
        /// </summary>
        public void FileDownload(int overlayID, int node, int core) {
            foreach (CacheDiagnostic cd in m_diagList) {
                if (cd.OverlayID == (uint)overlayID) {
                    WriteImage(cd, node, core);
                }
            }
        }

        private void WriteImage(CacheDiagnostic cd, int node, int core) {
            JTagLib.Current.HDT_WriteBlock(Platform.Current[node, core].CoreMask, ADDRTYPE_MEM, cd.StartAddr, (uint)cd.Image.Length, cd.Image);
        }
    }
}
