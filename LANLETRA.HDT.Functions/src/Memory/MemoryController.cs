using System;
using System.Diagnostics;

using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
  /// <summary>
  /// Defines the Memory Address Type
  /// </summary>
  public enum ADDRESS_TYPE
  {
    /// <summary>
    /// NUM_ITEMS counts the members, so INDEX stays in the count even though it is internal.
    /// </summary>
    PHYSICAL = 0, /// Physical Memory Address
    LINEAR = 1, /// Linear Memory Address
    LOGICAL = 2, /// Logical
    INDEX = 3, /// Using internally, not exposed to the user
    /// preferences dialog.  The internal version of this enum
    /// is used by the memctldiv window boxes to record the back and
    /// forwards history.
    NUM_ITEMS,
    ADDRESS_PHYSICAL = PHYSICAL, PhysicalAddress = PHYSICAL, SPB_LOGICAL_ADDRESS = PHYSICAL,
    ADDR_PHYSICAL = PHYSICAL, ADDR_LINEAR = LINEAR, ADDR_BOTH = LINEAR
    , Physical = PHYSICAL, Linear = LINEAR, Logical = LOGICAL, Virtual = LOGICAL, VirtualAddress = LOGICAL, SegmentOffset = LOGICAL, V86 = LOGICAL, FARMODE = LOGICAL, PHYSICAL_ADDRESS = PHYSICAL,
    Linear_48 = LINEAR, ADDR_VIRTUAL = LOGICAL, ADDRESS_32REAL = LOGICAL
  }; // ADDRESS_TYPE 

  /// <summary>
  /// The following enumeration determines the size of the code segment
  /// </summary>
  public enum CODE_SIZE
  {
    /// <summary>
    /// The numeric value equals the segment size in bits.
    /// </summary>
    CODESIZE_16 = 16, // Code segment size 16 bits
    CODESIZE_32 = 32, // Code segment size 32 bits
    CODESIZE_64 = 64, // Code segment size 64 bits
    INVALID = -1
  }

  /// <summary>
  /// Instruction causing the change of execution path
  /// </summary>
  public enum INSTRUCTION_TYPE
  {
    OTHERS = -1, // Normal sequential instruction
    COND_BRANCH = 0, // Conditional branch (Jcc, Loop, Jcxcxz).
    JMP_NEAR_REL, // Near relative jump. (E9 xxxx xxxx or EB yy)
    JMP_FAR_DIR, // Far direct jump. (EA aaaa aaaa ssss)
    // Note that CS will be replaced by new
    // value defined by new segment selector
    JMP_INDIR, // Jump indirect
    CALL_NEAR_REL, // Near call direct
    CALL_FAR_DIR, // Far direct cal
    CALL_INDIR, // Indirect call
    RET, // Return from procedure
    SYSCALL, // System call
    SYSRET, // Return from SYSCALL
    IRET, // Return from interrupt
    RSM, // Return from system management mode
    LOOP
  }; // INSTRUCTION_TYPE 

  /// <summary>
  /// List of warnings that can occur during a memory access
  /// </summary>
  public enum MEM_WARNING_CODE
  {
    /// <summary>
    /// Only ACCESS_OK shares its value with REG_WARNING_CODE; the rest count up from 1 and do not
    /// match the register flags.
    /// </summary>
    ACCESS_OK = (int)REG_WARNING_CODE.ACCESS_OK // the same as REG_WARNING_CODE.ACCESS_OK
    , ACCESS_ERROR
    , DBRDY_LOW
    , NUM_BYTES_EQUAL_0
    , ADDR_CONVERSION_ERROR
    , MEMORY_MAPPING_ERROR
    , NULL_PHYSTYPE_REG
    , REG_ERROR
    , HDT_WRITE_MEM_NOT_AVAILABLE
  };

  /// <summary>
  /// Interface between Memory Controller and the dockable window representation
  /// </summary>
  /// <remarks>IMemController are the data model defined by the IMemCtlState are used to interface the
  /// abstract, object-oriented Wx memory controller and the customized visualization
  /// encapsulated by each view type. This decoupling of view and controller, as well
  /// as the object oriented programming of the Wx memory state.
  /// </remarks>
  public interface IMemoryController
  {
    Core core { get; set; }
    ulong SegmentValue { get; set;}
    ulong SegmentOffsetValue { get; set;}
    ADDRESS_TYPE AddressType { get; set;}
    UInt32 NumOfBytes { get; set;}
    bool AutoPhysType { get; set;}
    ulong PhysTypeValue { get; set;}
    ulong OffsetValue { get; set;}
    string ErrorMessage { get;}
    int GetNumRows();
    int GetNumCols();
    int GetRowAtAddress(ulong addr);
    bool IsRefreshRequired(ADDRESS_TYPE addrType, ulong addr);
    bool ReadTarget();
  }
}// namespace LANLETRA.HDT.Functions.MEMORY
