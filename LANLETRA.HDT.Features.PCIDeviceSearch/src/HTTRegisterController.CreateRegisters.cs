/*
 * For each platform node, looks up the HT trace PCI function at device FIRST_HT_DEVICE + node. It
 * wraps every register of the subset in a grid text-box object and hooks the controller's write
 * handler to it. It then records bus, device, function, device name and cores per node in info,
 * and selects node 0's list.
 */
using System.Collections;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public partial class HTTRegisterController
    {
        /// <summary>
        /// Builds, per HT node, the trace registers of the node's HT trace function (the ids in
        /// subsetList, in that order), room for the extra registers and bits, and the serialized
        /// info; the register list starts on node 0.
        /// </summary>
        private void CreateRegisters()
        {
            int nodes = Functions.PCB.Platform.Current.Count;
            PCIDevice device = null;

            m_coresPerNode = Functions.PCB.Platform.Current.CoresPerNode;
            // Each jagged array has one outer entry per node.
            m_registers = new HDTGridTextBoxObject[nodes][][];
            m_extraRegisters = new HDTGridTextBoxObject[nodes][][];
            // Only the per-node slots are made here; their elements stay null.
            m_extraBits = new HDTGridCheckBoxObject[nodes][];

            for (int i = 0; i < nodes; i++)
            {
                device = HTTraceUtilities.GetPCIDevice(HTTraceUtilities.HTTRACE_BUS, HTTraceUtilities.FIRST_HT_DEVICE + i, HTTraceUtilities.HTTRACE_FUNCTION);
                ArrayList regs = device.PCIRegisterList.CreateSubsetListByID(subsetList).Registers;

                // Each node has one register group, index 0.
                m_registers[i] = new HDTGridTextBoxObject[1][];
                m_registers[i][0] = new HDTGridTextBoxObject[regs.Count];
                for (int j = 0; j < regs.Count; j++)
                {
                    m_registers[i][0][j] = new HDTGridTextBoxObject(regs[j] as Register);
                    (regs[j] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                }
                // Only the outer slot is made; its inner array stays null here.
                m_extraRegisters[i] = new HDTGridTextBoxObject[1][];
            }

            info = new HTTRegisterControllerData();
            info.view = m_registers;
            info.busNumber = HTTraceUtilities.HTTRACE_BUS;
            // The device number is node 0's; node i is at this number plus i.
            info.deviceNumber = HTTraceUtilities.FIRST_HT_DEVICE;
            info.functionNumber = HTTraceUtilities.HTTRACE_FUNCTION;
            // device holds the last lookup of the loop, so the name is that of the last node's
            // function.
            info.devicename = device.DeviceName;
            info.coresPerNode = m_coresPerNode;

            // This must come after m_registers is filled, since it selects node 0's list from it.
            SetRegisterList(0);
        }
    }
}
