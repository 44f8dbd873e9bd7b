/*
 * Two enumerations whose named integer values start at 1, not 0.
 */
namespace LANLETRA.HDT.Features.MemoryDump
{
    public enum COL
    {
        BP = 1,
        ADDR = 2,
        OBJL = 3,
    }

    public enum MEMCODEAREA
    {
        INVALID_MEMCODEAREA = -1,

        BRKPNTAREA = 1,
        /// <summary>
        /// Unassigned members count up from 1, so MAXDIM_MEMCODEAREA equals 7.
        /// </summary>
        ADDRESSAREA,
        CODEOBJAREA,
        CODEASCIIBORDER,
        ASCIIAREA,
        RIGHTMARGINBORDER,

        MAXDIM_MEMCODEAREA
    }


}
