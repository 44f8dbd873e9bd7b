/*
 * Callback type passing a grid text box and read-target flag.
 */
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public delegate void PCIRegisterEventHandler(HDTGridTextBoxObject objHDTTextBox, bool readTarget);
}
