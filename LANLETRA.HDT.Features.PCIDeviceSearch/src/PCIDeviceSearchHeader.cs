namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Columns of the PCI device search grid (column 0 is the hidden row header).
	/// </summary>
	public enum PCIDeviceSearchHeader
	{
		VendorName = 1, VID, DID, Rev, Bus, Dev, Fun, Description, Space, Registers
	}
}
