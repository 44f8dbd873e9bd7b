namespace LANLETRA.HDT.Functions.OperatingMode
{
	//############################################################################
  /// <summary>
  /// List the XAMP/EM64T operating mode
  /// </summary>
  public enum OP_MODE_TYPE
  {
    /// <summary>
    /// NUM_ITEMS counts the valid modes from 0; INVALID lies outside that range.
    /// </summary>
    INVALID = -1,
    LEGACY_16 = 0,
    COMPATIBLE_16,
    LEGACY_32,
    COMPATIBLE_32,
    LONG_64,
    NUM_ITEMS
  }; 
  
  /// <summary>
  /// List the cached info related to logical and linear address translation
  /// </summary>
  public enum LOG_TO_LIN_INFO
  {
    SEGMENT_BASE = 0,
    PAGE_UP_BOUNDARY
  }; // LOG_TO_LIN_INFO
} // namespace LANLETRA.HDT.Functions.OperatingMode
