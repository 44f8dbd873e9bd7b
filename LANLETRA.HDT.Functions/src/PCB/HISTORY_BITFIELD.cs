/*
 * Gives bit positions for flags in history buffer and BTHB entries; the values are indices, not
 * masks.
 */
using System.Xml.XPath;

namespace LANLETRA.HDT.Functions.PCB
{
    #region History

    /// <summary>
    /// Masks and bitfields for HISTORY_BUFFER_ENTRY and BTHB
    /// </summary>
    public enum HISTORY_BITFIELD : int {
            /// <summary>
            /// The nine positions run from 3 to 11 without gaps; PG at 11 gives a mask of 1
            /// &lt;&lt; 11, or 0x800.
            /// </summary>
            PG                                      = 11
        ,   PE                                      = 10
        ,   D                                       = 9
        ,   VM                                      = 8
        ,   SM                                      = 7
        ,   SU                                      = 6
        ,   L                                       = 5
        ,   LMA                                     = 4
        ,   REX                                     = 3
    };
    #endregion History

} // namespace LANLETRA.HDT.Functions.PCB
