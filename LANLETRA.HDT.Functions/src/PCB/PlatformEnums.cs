namespace LANLETRA.HDT.Functions.PCB
{
	//------------------------------------------------------------------------------------------
  /// <summary>
  /// The following enumeration determines the return status for transaction with hardware
  /// </summary>
  public enum PlatformStatus
  {
    /// <summary>
    /// SUCCESS is 0 so that a zero status means the transaction worked.
    /// </summary>
    SUCCESS = 0             // 
    , COMMUNICATION_ERROR    // Communication error
    , UNKNOWN_CPU            // Protocol level has not been determined
  }; 

  /// <summary>
  /// The enumeration identifies the processor die
  /// </summary>
  public enum PROCESSOR_DIE_ID {
      /// <summary>
      /// NUM_ITEMS counts the valid dies from 0.
      /// </summary>
      INVALID = -1
    , JACKHAMMER = 0
    , SLEDGEHAMMER = 1
    , CLAWHAMMER = 2
    , DRILLHAMMER = 3
    , K7SLOT = 4
    , K7SOCKETA = 5
    , NUM_ITEMS
  } // PROCESSOR_DIE_ID
}// namespace LANLETRA.HDT.Functions.PCB
