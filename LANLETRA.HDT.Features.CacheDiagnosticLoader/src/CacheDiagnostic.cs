namespace LANLETRA.HDT.Features.CacheDiagnosticLoader {
    using System;
    using System.Text;

    /// <summary>
    /// A cache-resident diagnostic binary: a 36-byte little-endian header followed by the image.
    ///   0 tag "CDIA"     4 file size      8 CRC-32 of the image    12 minimum cache size
    ///  16 version       20 type bits     24 overlay id            28 start address (64 bits)
    /// Type bits 0-10: isb, bfb, idb, w, smc, wb, IxD, d, s, scsb, sipb.
    /// </summary>
    public class CacheDiagnostic {
        public const string TAG = "CDIA";
        public const int HEADER_SIZE = 36;

        public string FileTag;
        public uint FileSize;
        public uint CRC;
        public uint MinCacheSize;
        public uint Version;
        public uint Type;
        public uint OverlayID;
        public ulong StartAddr;
        public byte[] Image;

        public uint ISB { get { return Type & 1; } }
        public uint BFB { get { return (Type >> 1) & 1; } }
        public uint IDB { get { return (Type >> 2) & 1; } }
        public uint W { get { return (Type >> 3) & 1; } }
        public uint SMC { get { return (Type >> 4) & 1; } }
        public uint WB { get { return (Type >> 5) & 1; } }
        public uint IxD { get { return (Type >> 6) & 1; } }
        public uint D { get { return (Type >> 7) & 1; } }
        public uint S { get { return (Type >> 8) & 1; } }
        public uint SCSB { get { return (Type >> 9) & 1; } }
        public uint SIPB { get { return (Type >> 10) & 1; } }

        /// <summary>
        /// Returns null for a file that is not a diagnostic (no tag); throws DiagException for a
        /// diagnostic whose size (code 1) or CRC (code 2) does not match.
        /// </summary>
        public static CacheDiagnostic BuildCacheDiagnostic(byte[] file) {
            if (file.Length < HEADER_SIZE || Encoding.ASCII.GetString(file, 0, 4) != TAG) {
                return null;
            }
            CacheDiagnostic cd = new CacheDiagnostic();
            cd.FileTag = TAG;
            cd.FileSize = BitConverter.ToUInt32(file, 4);
            cd.CRC = BitConverter.ToUInt32(file, 8);
            cd.MinCacheSize = BitConverter.ToUInt32(file, 12);
            cd.Version = BitConverter.ToUInt32(file, 16);
            cd.Type = BitConverter.ToUInt32(file, 20);
            cd.OverlayID = BitConverter.ToUInt32(file, 24);
            cd.StartAddr = BitConverter.ToUInt64(file, 28);
            if (cd.FileSize != file.Length) {
                throw new DiagException(1);
            }
            cd.Image = new byte[file.Length - HEADER_SIZE];
            Array.Copy(file, HEADER_SIZE, cd.Image, 0, cd.Image.Length);
            if (Crc32(cd.Image) != cd.CRC) {
                throw new DiagException(2);
            }
            return cd;
        }

        public static uint Crc32(byte[] data) {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data) {
                crc ^= b;
                for (int i = 0; i < 8; i++) {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }
            return ~crc;
        }
    }

    /// <summary>
    /// A diagnostic file that cannot be loaded; ExceptionCode tells why.
    /// </summary>
    public class DiagException : ApplicationException {
        private int m_exceptionCode;

        public DiagException(int exceptionCode) : base("Diagnostic error " + exceptionCode) {
            m_exceptionCode = exceptionCode;
        }

        public int ExceptionCode { get { return m_exceptionCode; } }
    }
}
