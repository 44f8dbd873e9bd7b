namespace LANLETRA.HDT.Functions
{
  /// <summary>
  /// A value that can be read from and written to the target
  /// </summary>
  public interface ITargetValue
  {
    bool ReadTarget();
    bool WriteTarget();
    bool WriteReadTarget();
    /// <summary>
    /// Size of Value in bits; Value itself is 64 bits wide.
    /// </summary>
    int ValueSizeInBits { get; }
    string StrValue { get; set; }
    ulong Value { get; set; }
    ACCESS_RIGHT AccessRight { get; }
    VALUE_STATUS DataState { get; }
    string Name { get; }
    REG_WARNING_CODE WarningCode { get; }
  }
} // namespace LANLETRA.HDT.Functions
