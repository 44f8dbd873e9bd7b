/*
 * Holds fixed values for PCI configuration access through the 0xCF8 address and 0xCFC data ports:
 * the enable bit, the bus, device and function fields with their shifts and masks, and the limits
 * for a search.
 */
namespace LANLETRA.HDT.Functions
{
	internal class PCIDeviceConstants
	{
		public const uint PCI_ENABLE = 0x80000000;
		public const uint PCI_NO_DEVICE = 0xffffffff;
		public const int  PCI_BUS_SHIFT = 16;
		public const int  PCI_DEV_SHIFT = 11;
		public const int  PCI_FUNC_SHIFT = 8;
		/// <summary>
		/// Each mask is its field's maximum shifted into place: 0xFF&lt;&lt;16, 0x1F&lt;&lt;11 and
		/// 0x7&lt;&lt;8.
		/// </summary>
		public const uint PCI_BUS_MASK = 0x00FF0000;
		public const uint PCI_DEV_MASK = 0x0000F800;
		public const uint PCI_FUNC_MASK = 0x00000700;
		public const uint PCI_REG_MASK = 0xFFFFFF03;
		public const uint PCI_MAX_OFFSET = 0xFF;
		public const uint PCI_ADDR_PORT = 0x0CF8;			// Port 0xCF8 used for accessing PCI Configuration Space
		public const uint PCI_DATA_PORT = 0x0CFC;			// Port 0xCFC used for reading/writing PCI Configuration Space
		public const int  MAX_PCI_BUS = 0xFF;
		public const int  MAX_PCI_FUNC = 0x7;
		public const int  MAX_PCI_DEVICE = 0x1F;
		public  ulong[]  HTFunctions = new ulong[] {0x11001022, 0x11011022, 0x11021022, 0x11031022};
	}
}
