namespace LANLETRA.HDT.Functions.PCIDevices
{
	////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Event handler delegate for reporting of PCI Device found events.
	/// </summary>
	/// <param name="device">The device that was found</param>
	public delegate void PCIDeviceFoundEventHandler( PCIDevice device );
} // namespace LANLETRA.HDT.Functions.PCIDevices
