/*
 * Reads trace-related PCI registers on the platform's HyperTransport devices and converts between
 * a trace buffer byte address and its register form. In that form the pointer register holds
 * address bits 37 to 6, counted in 64-byte entries, and bits 17 and 16 of the trace control
 * register hold address bits 39 and 38. Methods that read registers first set the shared static
 * Registers.PCIRegister.m_CpuMask from JTagLib for the tap node; BuildNCLinkList does so only for
 * a valid tap node. Devices are found by bus 0, device 24 plus the node index, and a function
 * number. Link types are cached in m_LDTPortType, built on first use and cleared through
 * PortTypes.
 */
using System;
using System.Diagnostics;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.HTTrace
{
    public class HTTraceUtilities
    {
        #region Local Variables
        /// <summary>
        /// Base and limit fields hold address bits 39 to 24, which is why BASE_SHIFT is 24.
        /// </summary>
        public static string BASE_SUBFIELD_NAME = "TrcBufDramBase[39:24]";
        public static string LIMIT_SUBFIELD_NAME = "TrcBufDramLimit[39:24]";
        /// <summary>
        /// 64 is 2 to the power 6, matching PTR_SHIFT: the pointer register counts 64-byte entries.
        /// </summary>
        public static int NUM_BYTES_PER_ENTRY = 64; // 64 bytes per entry
        public static int CONFIG_FUNCTION = 0;
        public static int MEMORY_MAP_FUNCTION = 1;
        public static int HTTRACE_FUNCTION = 2;
        public static int MISC_FUNCTION = 3;
        public static int HTTRACE_BUS = 0;
        public static int FIRST_HT_DEVICE = 24;

        public static string HTNODE_STRING = "HyperTransport™ Node";
        public static string TSC_HIGH_REG = "Time Stamp Counter High";
        public static string TSC_LOW_REG = "Time Stamp Counter Low";
        public static string START_REG_NAME = "Trace Start";
        public static string CAPTURE_REG_NAME = "Trace Capture";
        public static string STOP_REG_NAME = "Trace Stop";
        public static string BASELIMIT_REG_NAME = "Trace Buffer Base/Limit Address";
        public static string ADDRPTR_REG_NAME = "Trace Buffer Address Pointer";
        public static string CTRL_REG_NAME = "Trace Control";
        public static string TRIGGER0CMDHIGH = "Trigger Event 0 Command High";
        public static string TRIGGER0MASKHIGH = "Trigger Event 0 Mask High";
        public static string TRIGGER0CMDLOW = "Trigger Event 0 Command Low";
        public static string TRIGGER0MASKLOW = "Trigger Event 0 Mask Low";
        public static string TRIGGER1CMDHIGH = "Trigger Event 1 Command High";
        public static string TRIGGER1MASKHIGH = "Trigger Event 1 Mask High";
        public static string TRIGGER1CMDLOW = "Trigger Event 1 Command Low";
        public static string TRIGGER1MASKLOW = "Trigger Event 1 Mask Low";

        public static string EnterDBRdyOnGo = "Enter HDT on Start";
        public static string ExitDBRdyOnGo = "Exit HDT on Start";
        public static string ResetTraceControl = "Reset Trace Control before writing";
        public static string SingleStep = "SingleStep";

        public static string HDTOn = "HDTOn";
        public static string HDTOff = "HDTOff";
        public static string SetPtrToBase = "Set Pointer To Base";

        public static string USE_TCB_MODE = "Default to TCB Mode";
        public static string TCBMode = "TcbModeEn";
        public static string TraceMode = "TraceModeEn";

        private const int BASE_SHIFT = 24;
        private const int PTR_SHIFT = 6;
        /// <summary>
        /// Covers trace control bits 17 and 16, which carry address bits 39 and 38
        /// (TRACECTRL_SHIFT) moved down to TRACECTRL_ADR_PTR_SHIFT.
        /// </summary>
        private const uint CTRL_MASK = 0x30000;
        private const int TRACECTRL_SHIFT = 38;
        private const int TRACECTRL_ADR_PTR_SHIFT = 16;
        private const int NUM_LDT_PORTS = 3;

        #endregion Local Variables

        #region Local Enumerations
        public enum LDT_PORT_TYPE { COHERENT, NON_COHERENT, NOT_INITIALIZED, INVALID };

        #endregion Local Enumerations
        public HTTraceUtilities()
        {
        }

        /// <summary>
        /// Fills slot i of both arrays for node i (device 24 + i) across Platform.Current.Count
        /// nodes, so each array needs at least that many elements. Slots whose device is not found
        /// keep their incoming values.
        /// </summary>
        public static void SetAllAddressPtrToBase(int tapNode, ref ulong[] controlVal, ref ulong[] addrVal)
        {
            for (int i = 0; i < Platform.Current.Count; i++)
            {
                SetAddressPointerToBase(tapNode, i + FIRST_HT_DEVICE, ref controlVal[i], ref addrVal[i]);
            }
        }
        /// <summary>
        /// Computes trace control and pointer values for the buffer base read from the device;
        /// nothing is written back. For example, base field 0x4010 gives base 0x4010000000, whose
        /// bits 39 and 38 are 01, so control gets 0x10000 in bits 17 and 16 with its other bits
        /// kept, and addrVal is the base shifted right 6. If the device is missing, both ref values
        /// are unchanged.
        /// </summary>
        public static void SetAddressPointerToBase(int tapNode, int htDevice, ref ulong controlVal, ref ulong addrVal)
        {
            ulong baseVal;

            Registers.PCIRegister.m_CpuMask = Functions.JTAG.JTagLib.Current.GetCpuMask(tapNode, 0);

            PCIDevices.PCIDevice foundDevice = GetPCIDevice(HTTRACE_BUS, htDevice, HTTRACE_FUNCTION);
            if (foundDevice != null)
            {
                Registers.PCIRegister baseReg = foundDevice.PCIRegisterList.RegisterByName(BASELIMIT_REG_NAME) as Registers.PCIRegister;
                Registers.PCIRegister ctrlReg = foundDevice.PCIRegisterList.RegisterByName(CTRL_REG_NAME) as Registers.PCIRegister;
                Registers.PCIRegister addrReg = foundDevice.PCIRegisterList.RegisterByName(ADDRPTR_REG_NAME) as Registers.PCIRegister;

                // These reads happen after m_CpuMask is set above. The control value starts from
                // the live register, so only bits 17 and 16 change.
                baseReg.ReadTarget();
                baseVal = baseReg.GetFieldValue(BASE_SUBFIELD_NAME) << BASE_SHIFT;
                ctrlReg.ReadTarget();
                controlVal = ctrlReg.Value & ~CTRL_MASK;
                controlVal |= ((baseVal >> TRACECTRL_SHIFT) << TRACECTRL_ADR_PTR_SHIFT);
                addrVal = (baseVal >> PTR_SHIFT);
            }
        }
        /// <summary>
        /// Same arithmetic as the overload above, but it uses values the caller supplies, so no
        /// hardware is read.
        /// </summary>
        public static void SetAddressPointerToBase(ulong initBaseVal, ulong initControlVal, ref ulong controlVal, ref ulong addrVal)
        {
            ulong baseVal = initBaseVal << BASE_SHIFT;
            controlVal = initControlVal & ~CTRL_MASK;
            controlVal |= ((baseVal >> TRACECTRL_SHIFT) << TRACECTRL_ADR_PTR_SHIFT);
            addrVal = (baseVal >> PTR_SHIFT);
        }
        /// <summary>
        /// Returns the current pointer as a byte address through GetAddrPtrFromValues. With tCtrl
        /// false the control bits count as zero, so address bits 39 and 38 are lost. Returns 0 when
        /// no device matches; the scan continues after a match, so a later match would overwrite
        /// the result.
        /// </summary>
        public static ulong GetAddrPtr(int tapNode, int htDevice, bool tCtrl)
        {
            ulong result = 0;
            ArrayList devices = Platform.Current.GetAllHTDevices(0);
            Registers.PCIRegister.m_CpuMask = Functions.JTAG.JTagLib.Current.GetCpuMask(tapNode, 0);

            foreach (PCIDevices.PCIDevice device in devices)
            {
                if (device.DeviceNumber == htDevice && device.BusNumber == HTTRACE_BUS
                    && device.FunctionNumber == HTTRACE_FUNCTION)
                {
                    Registers.PCIRegister addrPtr = device.PCIRegisterList.RegisterByName(ADDRPTR_REG_NAME) as Registers.PCIRegister;
                    addrPtr.ReadTarget();
                    if (tCtrl)
                    {
                        Registers.PCIRegister traceControl = device.PCIRegisterList.RegisterByName(
                            CTRL_REG_NAME) as Registers.PCIRegister;
                        traceControl.ReadTarget();
                        result = GetAddrPtrFromValues(addrPtr.Value, traceControl.Value);
                    }
                    else
                        result = GetAddrPtrFromValues(addrPtr.Value, 0);
                }
            }

            return result;
        }
        /// <summary>
        /// Inverse of GetAddrPtrRegValues. For example, addrPtr 0x00100000 with control bits 17 and
        /// 16 equal to 01 gives 0x4000000 | 1 &lt;&lt; 38 = 0x4004000000.
        /// </summary>
        public static ulong GetAddrPtrFromValues(ulong addrPtr, ulong tCtrl)
        {
            ulong result = addrPtr << PTR_SHIFT;
            ulong upperBits = (tCtrl & CTRL_MASK) >> TRACECTRL_ADR_PTR_SHIFT;
            upperBits <<= TRACECTRL_SHIFT;
            result |= upperBits;

            return result;
        }
        /// <summary>
        /// Splits a byte address into register values. The uint cast keeps address bits 37 to 6,
        /// and tCtrl is read, modified and written so its other bits stay, which means callers pass
        /// the current control value in. For example, 0x4004000000 gives addrPtr 0x00100000 and
        /// sets 0x10000 in tCtrl.
        /// </summary>
        public static void GetAddrPtrRegValues(ulong physicalAddrPtr, ref uint addrPtr, ref uint tCtrl)
        {
            addrPtr = (uint)(physicalAddrPtr >> PTR_SHIFT);
            tCtrl &= ~CTRL_MASK;
            tCtrl |= (uint)((physicalAddrPtr >> TRACECTRL_SHIFT) << TRACECTRL_ADR_PTR_SHIFT);
        }
        /// <summary>
        /// Returns the first HT device with the given bus, device and function, or null.
        /// </summary>
        public static PCIDevices.PCIDevice GetPCIDevice(int bus, int dev, int func)
        {
            ArrayList devices = Platform.Current.GetAllHTDevices(0);

            foreach (PCIDevices.PCIDevice device in devices)
            {
                if (device.DeviceNumber == dev && device.BusNumber == bus && device.FunctionNumber == func)
                    return device;
            }
            return null;
        }
        /// <summary>
        /// Reads 64 values through the misc function's array address and data registers and packs
        /// them into 256 bytes, which is four 64-byte entries. Any exception returns null, while a
        /// missing device returns the buffer still all zero.
        /// </summary>
        public static byte[] ReadTCB(int tapNode, int htDevice)
        {
            ulong[] entry = new ulong[64]; //4 entries -- 16 qws
            uint foundOffset = 0xA0000000;
            byte[] tcbBuffer = new byte[256];
            int i = 0, totalAdded = 0;
            try
            {
                Registers.PCIRegister.m_CpuMask = Functions.JTAG.JTagLib.Current.GetCpuMask(tapNode, 0);

                PCIDevices.PCIDevice foundDevice = GetPCIDevice(HTTRACE_BUS, htDevice, MISC_FUNCTION);
                if (foundDevice != null)
                {
                    Registers.PCIRegister addrRegister = foundDevice.PCIRegisterList.RegisterByName(
                        "Northbridge Array Address") as Registers.PCIRegister;
                    Registers.PCIRegister dataRegister = foundDevice.PCIRegisterList.RegisterByName(
                        "Northbridge Array Data") as Registers.PCIRegister;

                    // Each value is fetched by writing foundOffset + k to the address register and
                    // then reading the data register, so entry[k] keeps the read order.
                    for (int k = 0; k < 64; k++)
                    {
                        addrRegister.Value = (ulong)(foundOffset + k);
                        addrRegister.WriteTarget();
                        dataRegister.ReadTarget();
                        entry[k] = dataRegister.Value;
                    }

                    // The j and l loops walk the pairs 0-1, 2-3 and so on up to 62-63 in order.
                    // Each pair forms one 64-bit word with the odd-indexed value in the upper
                    // half, and BitConverter emits its 8 bytes in the machine's byte order, 32
                    // words in all.
                    for (int j = 0; j < 4; j++)
                    {
                        for (int l = 0; l < 8; l++)
                        {
                            i = 16 * j + 2 * l;
                            ulong data = (ulong)((entry[i + 1] << 32) | entry[i]); // swap the entries

                            byte[] destArray = BitConverter.GetBytes(data);
                            foreach (byte b in destArray)
                            {
                                tcbBuffer[totalAdded] = (b);
                                totalAdded++;
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return tcbBuffer;
        }
        /// <summary>
        /// True for 0 up to Platform.Current.Count − 1.
        /// </summary>
        public static bool TapNodeValid(int tapNode)
        {
            return (tapNode >= 0 && tapNode < Platform.Current.Count);
        }
        protected static LDT_PORT_TYPE[][] m_LDTPortType = null;
        /// <summary>
        /// Expects the register to be already read. Returns INVALID for null, NOT_INITIALIZED when
        /// InitComplete is 0, NON_COHERENT when NC is 1, and COHERENT otherwise.
        /// </summary>
        protected static LDT_PORT_TYPE GetLinkType(Registers.PCIRegister reg)
        {

            if (reg != null)
            {
                Registers.RegisterField init = reg.GetRegisterField("InitComplete") as Registers.RegisterField;
                if (init.Value == 0)
                {
                    return LDT_PORT_TYPE.NOT_INITIALIZED;
                }
                else
                {
                    Registers.RegisterField nc = reg.GetRegisterField("NC") as Registers.RegisterField;
                    if (nc.Value == 1)
                        return LDT_PORT_TYPE.NON_COHERENT;
                    else
                        return LDT_PORT_TYPE.COHERENT;
                }
            }

            return LDT_PORT_TYPE.INVALID;
        }

        /// <summary>
        /// The cache is sized to Platform.Current.Count only when first allocated; later calls
        /// reuse it and reread every port. The CPU mask is set only for a valid tap node, so
        /// otherwise the previous mask stays. Rows for nodes whose config device is not found keep
        /// their old values, which on a new array is the enum default, COHERENT.
        /// </summary>
        protected static LDT_PORT_TYPE[][] BuildNCLinkList(int tapNode)
        {
            if (TapNodeValid(tapNode))
            {
                Registers.PCIRegister.m_CpuMask = Functions.JTAG.JTagLib.Current.GetCpuMask(tapNode, 0);
            }
            //each htdevice on the platform has 3 ldt ports, gotta check each one
            if (m_LDTPortType == null)
            {
                m_LDTPortType = new LDT_PORT_TYPE[Platform.Current.Count][];
                for (int i = 0; i < m_LDTPortType.Length; i++)
                    m_LDTPortType[i] = new LDT_PORT_TYPE[NUM_LDT_PORTS];
            }

            PCIDevices.PCIDevice deviceHTConfig;
            Registers.PCIRegister ldtPort;
            for (int htDevice = 0; htDevice < Platform.Current.Count; htDevice++)
            {
                deviceHTConfig = GetPCIDevice(HTTRACE_BUS, htDevice + FIRST_HT_DEVICE, CONFIG_FUNCTION);
                if (deviceHTConfig != null)
                {
                    for (int i = 0; i < m_LDTPortType[htDevice].Length; i++)
                    {
                        // Port registers are found by the names "LDT 0 Type" to "LDT 2 Type" and
                        // read before GetLinkType inspects their fields.
                        ldtPort = deviceHTConfig.PCIRegisterList.RegisterByName("LDT " + i + " Type") as Registers.PCIRegister;
                        ldtPort.ReadTarget();
                        m_LDTPortType[htDevice][i] = GetLinkType(ldtPort);
                    }
                }
            }
            return m_LDTPortType;
        }

        /// <summary>
        /// The setter ignores the assigned value and always clears the cache, so the next
        /// GetNCLinkTotal rebuilds it.
        /// </summary>
        public static LDT_PORT_TYPE[][] PortTypes
        {
            get { return m_LDTPortType; }
            set { m_LDTPortType = null; }
        }

        /// <summary>
        /// Returns a bitmask with bit i set when port i of htNode is non-coherent; for example,
        /// ports 0 and 2 give 1 + 4 = 5. The cache is built from tapNode only when it is empty. Any
        /// exception, such as an htNode outside the cache, gives 0.
        /// </summary>
        public static byte GetNCLinkTotal(int tapNode, int htNode)
        {
            byte linkTotal = 0;
            try
            {
                if (m_LDTPortType == null)
                {
                    BuildNCLinkList(tapNode);
                }
                for (int i = 0; i < m_LDTPortType[htNode].Length; i++)
                {
                    if (m_LDTPortType[htNode][i] == LDT_PORT_TYPE.NON_COHERENT)
                    {
                        linkTotal += (byte)Math.Pow(2, i);
                    }
                }
            }
            catch
            {

                linkTotal = 0;
            }
            return linkTotal;
        }
        /// <summary>
        /// An htNode equal to Platform.Current.Count means all nodes and returns true if any node
        /// has a non-coherent link; with two nodes, htNode 2 checks nodes 0 and 1. Any other
        /// out-of-range value gives false.
        /// </summary>
        public static bool EnableWriteAccess(int tapNode, int htNode)
        {
            if (htNode >= 0 && htNode < Platform.Current.Count)
            {
                return (GetNCLinkTotal(tapNode, htNode) > 0);
            }
            else if (htNode == Platform.Current.Count)
            {
                for (int i = 0; i < htNode; i++)
                {
                    if (GetNCLinkTotal(tapNode, i) > 0)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns a two-element array whose slots stay null when the node's config device is not
        /// found. Slot 0 holds a register found by ID on Platform.Current[htNode, 0], followed by
        /// its two bypass fields. Slot 1 holds the LDT Transaction Control register, followed by
        /// its SeqIdSrcNodeEn field.
        /// </summary>
        public static ArrayList[] GetDisableObjects(int htNode)
        {
            ArrayList[] textBoxList = new ArrayList[2];
            PCIDevices.PCIDevice deviceHTConfig = GetPCIDevice(HTTRACE_BUS, htNode + FIRST_HT_DEVICE,
                CONFIG_FUNCTION);
            if (deviceHTConfig != null)
            {
                textBoxList[0] = new ArrayList();
                Registers.Register allBoundsReg = Platform.Current[htNode, 0].RegisterArray.RegByID("300C001101F") as Registers.Register;
                Registers.RegisterField sriBit = allBoundsReg.GetRegisterField("Disable MCT-SRI Bypass") as Registers.RegisterField;
                textBoxList[0].Add(allBoundsReg);
                textBoxList[0].Add(sriBit);
                sriBit = allBoundsReg.GetRegisterField("Disable SRI-MCT Bypass") as Registers.RegisterField;
                textBoxList[0].Add(sriBit);

                textBoxList[1] = new ArrayList();
                Registers.Register ldtReg = deviceHTConfig.PCIRegisterList.RegisterByName("LDT Transaction Control") as Registers.Register;
                Registers.RegisterField ldtBit = ldtReg.GetRegisterField("SeqIdSrcNodeEn") as Registers.RegisterField;
                textBoxList[1].Add(ldtReg);
                textBoxList[1].Add(ldtBit);
            }
            return textBoxList;
        }
    }
}
