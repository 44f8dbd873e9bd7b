namespace LANLETRA.HDT.Functions.IOApicDevices
{
  /// <summary>
  /// Event handler delegate for reporting of IO APIC Device found events.
  /// </summary>
  /// <param name="device">The device that was found</param>
  public delegate void DeviceFoundEventHandler( IOApicDevice device );
} // namespace LANLETRA.HDT.Functions.IOApicDevices
