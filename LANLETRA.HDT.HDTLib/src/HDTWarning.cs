using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Warning bits of a grid cell's target value, as set in its REG_WARNING_CODE.
    /// </summary>
    [System.Flags]
    public enum HDTWarning
    {
        HDT_WARNING_AERR = REG_WARNING_CODE.ACCESS_ERROR,
        HDT_WARNING_NWRITE = REG_WARNING_CODE.INVALID_ACCESS_RO,
        HDT_WARNING_LOCKED = REG_WARNING_CODE.DBRDY_LOW
    }
}
