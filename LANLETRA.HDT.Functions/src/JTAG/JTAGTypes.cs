using System;

namespace LANLETRA.HDT.Functions.JTAG
{
  /// <summary>
  /// One element of a batch of accesses
  /// </summary>
  public struct BatchElement
  {
    /// <summary>
    /// One bit per CPU selects which processors the access goes to.
    /// </summary>
    public ulong CPUMask;
    public ulong Address;
    public ulong Value;
    public int Result;
    public byte AddrType;
    public byte OpType;
    public byte sizeInBits;
  };

  /// <summary>
  /// Retry count configuration type
  /// </summary>
  public enum CFGTYPE
  {
    RETRY_CNT_REGISTERS = 0,
    RETRY_CNT_MEMORY,
    RETRY_CNT_IO
  };

  /// <summary>
  /// State of the DBReady lines
  /// </summary>
  public enum DBReadyState
  {
    ALL_HIGH = 0,
    ALL_LOW,
    MIXED
  };

  /// <summary>
  /// Information about the connected device
  /// </summary>
  public struct DEVICE_INFO
  {
    /// <summary>
    /// The byte and ulong fields keep the layout of the structure passed to the probe.
    /// </summary>
    public byte DevType;
    public byte bReserved1;
    public byte bReserved2;
    public byte bReserved3;
    public ulong Reserved1;
    public ulong Reserved2;
  };

  /// <summary>
  /// Type of the connected device
  /// </summary>
  public enum DEVTYPE
  {
    /// <summary>
    /// Order fixes the numeric codes; new kinds go before UNKNOWN only if the probe uses the same
    /// numbering.
    /// </summary>
    RAVEN = 0,
    RAVEN_SPROCKET,
    POSSUM_USB_1,
    POSUM_USB_2,
    SPROCKET,
    UNKNOWN
  };

  /// <summary>
  /// Function control block
  /// </summary>
  public struct FUNCCTRL
  {
    public byte OpType;
    public byte FuncType;
    public byte bReserved1;
    public byte bReserved2;
    public ulong CtrlValue;
    public ulong Reserved1;
    public ulong Reserved2;
    public ulong Reserved3;
    public uint IsSupported;
  };

  /// <summary>
  /// Function type of a function control block
  /// </summary>
  public enum FUNCTYPE
  {
    CPU_RESET_DETECT = 0,
    FIRST_DBRDY_NODE,
    TRIGGER
  };

  /// <summary>
  /// Miscellaneous functions
  /// </summary>
  public enum MISC_FUNCTION
  {
    /// <summary>
    /// MAX counts the valid functions, RESUME_IP to EXIT_WAIT.
    /// </summary>
    INVALID = -1,
    RESUME_IP = 0,
    RESUME_RESET,
    RESUME_INIT,
    RESUME_SMI,
    RESUME_RSM,
    SINGLE_STEP,
    RESUME,
    IC_BKPT_SETUP,
    FLUSH_TLB,
    WBINVD,
    EXIT_WAIT,
    MAX,
    IN_CIRCUIT_EMULATION = RESUME_IP,
    EXITrIP = RESUME_IP, HDTRST = RESUME_RESET, HDTINIT = RESUME_INIT, HDTSMI = RESUME_SMI, HDTRSM = RESUME_RSM,
    SINGLESTEP = SINGLE_STEP, HDTOFF = RESUME_IP, FLUSHCACHE = WBINVD, HDTOUT = RESUME_IP,
    EXIT_DEBUGGER = RESUME_IP, PC = RESUME_IP,
    ExitRip = RESUME_IP, ExitHDT = RESUME_IP, SingleStep = SINGLE_STEP
  };

  /// <summary>
  /// Operation type of a function control block
  /// </summary>
  public enum OPTYPE
  {
    READ = 0,
    WRITE,
    ENABLE,
    CLEAR
  };

  /// <summary>
  /// States of the reset vector handling
  /// </summary>
  public enum ResetVectorStates
  {
    Initial = 0,
    DBReqAsserted,
    SingleStep
  };
} // namespace LANLETRA.HDT.Functions.JTAG
