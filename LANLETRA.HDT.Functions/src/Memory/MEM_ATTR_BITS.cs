using System;

namespace LANLETRA.HDT.Functions.Memory
{
  /// <summary>
  /// Memory attributes
  /// All memory controllers may not manage all these attributes.
  /// No members of this enum have an
  /// enumeration value greater than 7.
  /// </summary>
  public enum MEM_ATTR_BITS : int
  {
    /// <summary>
    /// Each value is a bit position, not a mask; DIRTY is bit 0, giving mask 1 &lt;&lt; 0.
    /// </summary>
    DIRTY = 0, // dirty bit. fDirty bit is set to true whenever the cell is updated
    WRITTEN, // written. This is a write-only bit. Software cannot read this bit
    ACCESS_FAIL, // memory access fail. error occurs during memory access
    SEM_MODE // This is a write-only bit. If this bit is set to true,
    // there will be a son instruction to restore the value in the memory location.
  };
  
}// namespace LANLETRA.HDT.Functions.Memory
