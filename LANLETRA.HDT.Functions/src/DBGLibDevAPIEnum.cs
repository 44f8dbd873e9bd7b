using System;

namespace LANLETRA.HDT.Functions
{
/// <summary>
/// List of warnings that can occur
/// during a memory or register access
/// </summary>
[Flags]
public enum REG_WARNING_CODE : int
{
    /// <summary>
    /// Flags: several warnings can be set at once, for example ACCESS_ERROR | DBRDY_LOW is 0x900.
    /// </summary>
    ACCESS_OK           = 0
  , ACCESS_ERROR        = (1 << 8)
  , DBRDY_LOW           = (1 << 11)
  , INVALID_ACCESS_RO  = (1 << 12)
  , INVALID_ACCESS_WO  = (1 << 13)
  , WRITE_CURRENTLY_UNAVAILABLE = (1 << 14)
};

public enum REG_SUBCLASS
{
    SystemSoftwareRegisters = 0   // Registers with meaning dictated by system software,
                                  // eg TLB registers.
  , MemoryTypingRegisters         // Registers defining memory type eg MTRRs
  , APICRegisters                 // Advanced programmable interrupt controller registers
  , HiddenRegisters
} ;

/// <summary>
/// This enumeration defines the type of dependency of a register
/// when more than one node or more than one core exists.
/// </summary>
public enum REG_DEPENDENT
{
    /// <summary>
    /// Values are ordered by how finely a register must be addressed; MAX counts the members and is
    /// not a real kind.
    /// </summary>
    UNKNOWN = 0                                  // don't know the type
  , PLATFORM_BASED                              // The same for the whole platform
  , NODE_BASED                                   // Platform dependent. Should be set per node.
  , CORE_BASED                                  // Platform and node dependent. Should be set per core.
  , MAX
};

/// <summary>
/// This enumeration is logged status
/// </summary>
public enum LogState
{
      OFF
    , FATAL
    , ERROR
    , WARN
    , INFO
    , DEBUG
    , ALL
};

/// <summary>
/// REG_CLASS enum describe the data access method for the data
/// </summary>
public enum REG_CLASS
{
      /// <summary>
      /// Zero is not used, so a zero-initialised value is not a valid class.
      /// </summary>
      INVALID      = -1 // registers not accessible
    , GPR          = 1  // accessible only if thread halted
    , SRB          = 2  // accessible only if thread halted
    , MSR          = 3
    , MEM          = 4
    , IO           = 5
    , APIC_LOCAL   = 6
    , APIC_IO      = 7
    , PCI_CFG      = 8
    , PCI_EXT      = 9
    , COMPOUND     = 10
    , MAX          = 11
} ;

/// <summary>
/// Access rights of a register or a field
/// </summary>
public enum ACCESS_RIGHT
{
      INVALID      = -1
    , READWRITE    = 0
    , READONLY     = 1
    , WRITEONLY    = 2
    , MAX          = 3
    , MAX_ACCESS = MAX, None = INVALID, READ_ONLY = READONLY, Read = READONLY, READ_WRITE = READWRITE, WRITE_ONLY = WRITEONLY
} ;

/// <summary>
/// Privilege level of the build
/// </summary>
public enum BUILD_PRIVILEGE
{
      /// <summary>
      /// Higher numbers mean a wider privilege, so levels can be compared with greater-than.
      /// </summary>
      INVALID      = -1
    , PUBLIC       = 10
    , NDA          = 30
    , INTERNAL     = 50
    , MAX          = 75
    , MAX_BUILD = MAX, ENGINEERING = INTERNAL, LANLETRA = NDA, LEAF = INTERNAL
    , USR = 20, MANUFACTURING = 40, IRON = 45, INCHWORM = 60, DEBUG = 70, PHASE2 = 35
    , PERL = INTERNAL, FIELD = INTERNAL
} ;

/// <summary>
/// The way a value is combined
/// </summary>
public enum COMBINED_TYPE
{
      INVALID      = -1
    , STANDARD     = 0
    , COMPOUND     = 1
    , MULTIPLE     = 2
} ;

/// <summary>
/// State of a target value
/// </summary>
public enum VALUE_STATUS
{
      /// <summary>
      /// Powers of two so that states can be tested as bits.
      /// </summary>
      INITIAL      = 1
    , REFRESHED    = 2
    , DIRTY        = 4
    , WRITTEN      = 8
    , Readonly     = 16   // state hidden from the view
    , UNSUPPORTED_INVALID = 32
    , VS_MEM_BLK_FILL = 64, VS_MEM_BLK_COMPARE = 128
} ;

} // namespace LANLETRA.HDT.Functions
