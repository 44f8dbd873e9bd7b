/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace LANLETRA.HDT.Functions.PCIDevices
{
	public delegate void PCIRefreshGui();
}
