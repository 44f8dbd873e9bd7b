namespace LANLETRA.HDT.Functions.DataType
{
  /// <summary>
  /// Display format of a value
  /// </summary>
  public enum FormatStyle
  {
    /// <summary>
    /// Numbered explicitly because the value may be stored as an integer.
    /// </summary>
    HEX = 0,
    DECIMAL = 1
  };
} // namespace LANLETRA.HDT.Functions.DataType
