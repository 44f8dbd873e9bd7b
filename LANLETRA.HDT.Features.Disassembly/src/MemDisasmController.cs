using System;
using System.Collections;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using core = LANLETRA.HDT.Functions.PCB.Core;
using IMemoryController = LANLETRA.HDT.Functions.Memory.IMemoryController;
using MDController = LANLETRA.HDT.Features.MemoryDump.MDController;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Forwards its memory settings to an owned MDController, so the disassembly and the memory
    /// dump panel share one data object.
    /// </summary>
    public class MemDisasmController : DisasmController, IMemoryController
    {
        // This class serves as a data connector between the data obj and the controller

        private MDController m_mdController;

        public MemDisasmController()
        {
            m_mdController = new MDController();
            // The base class data object is the MDController's MemObj, so both controllers read
            // the same memory buffer.
            m_disasmDataObj = (m_mdController.MemObj); // create a backdoor connection to the data 
        }

        #region properties

        // bindings

        public MDController MemDumpController
        {
            get { return m_mdController; }
        }

        public int RefreshDataNode
        {
            get { return m_mdController.RefreshDataNode; }
            set { m_mdController.RefreshDataNode = value; }
        }

        public int RefreshDataCore
        {
            get { return m_mdController.RefreshDataCore; }
            set { m_mdController.RefreshDataCore = value; }
        }

        public SPBMemDisasmObj MemObj
        {
            get { return m_mdController.MemObj; }
            set { m_mdController.MemObj = value; }
        }

        public core core
        {
            get { return m_mdController.core; }
            set { m_mdController.core = value; }
        }

        public ulong SegmentValue
        {
            get { return m_mdController.SegmentValue; }
            set { m_mdController.SegmentValue = value; }
        }

        public ulong SegmentOffsetValue
        {
            get { return m_mdController.SegmentOffsetValue; }
            set { m_mdController.SegmentOffsetValue = value; }
        }

        public ADDRESS_TYPE AddressType
        {
            get { return m_mdController.AddressType; }
            set { m_mdController.AddressType = value; }
        }

        public uint NumOfBytes
        {
            get { return m_mdController.NumOfBytes; }
            set { m_mdController.NumOfBytes = value; }
        }

        public bool AutoPhysType
        {
            get { return m_mdController.AutoPhysType; }
            set { m_mdController.AutoPhysType = value; }
        }

        public ulong PhysTypeValue
        {
            get { return m_mdController.PhysTypeValue; }
            set { m_mdController.PhysTypeValue = value; }
        }

        public ulong OffsetValue
        {
            get { return m_mdController.OffsetValue; }
            set { m_mdController.OffsetValue = value; }
        }

        public DataDisplayType DisplaySize
        {
            get { return m_mdController.DisplaySize; }
            set { m_mdController.DisplaySize = value; }
        }

        public string ErrorMessage
        {
            get { return m_mdController.ErrorMessage; }
        }

        public string AddressMask
        {
            get { return m_mdController.AddressMask; }
            set { m_mdController.AddressMask = value; }
        }

        public string SegmentMask
        {
            get { return m_mdController.SegmentMask; }
            set { m_mdController.SegmentMask = value; }
        }

        public string PhysAddrMask
        {
            get { return m_mdController.PhysAddrMask; }
            set { m_mdController.PhysAddrMask = value; }
        }

        public override bool ReaderMode
        {
            get { return m_mdController.ReaderMode; }
        }

        #endregion

        #region overriding methods

        public override ArrayList GetOpcodeCellData(int row)
        {
            // Rows are 1-based while the instruction list is 0-based, hence row - 1 here and
            // below.
            if (!IsValidInstrIndex(row - 1)) return null;

            ArrayList list = new ArrayList();
            // Bytes are added from the last opcode byte down to the first, so the list holds them
            // in reverse address order; each byte keeps its own address, Offset + i.
            for (int i = (m_instrNodesList[row - 1] as InstructionNode).OpCodesSize - 1; i >= 0; i--)
                list.Add(new MemoryDisplayByte((m_disasmDataObj as MemDisasmObj).GetMemoryBuffer((uint) (m_instrNodesList[row - 1] as InstructionNode).Offset + (uint) i), (uint) (m_instrNodesList[row - 1] as InstructionNode).Offset + (uint) i));
            return list;
        }

        /// <summary>
        /// This method determine whether the data needs to be refreshed since we control
        /// two different controllers for two panels.
        /// </summary>
        /// <returns>true if the data needs to be refreshed
        ////        false if data does not need to be refreshed</returns>
        public override bool ReadTarget()
        {
            // The memory read must finish before instructions are generated from the refreshed
            // buffer.
            bool ret = m_mdController.ReadTarget();
            GenerateInstructions();
            // Register lookups follow generation so they come from the core of the current data
            // object.
            m_CSReg = m_disasmDataObj.core.RegisterArray.RegByID("200000000E1");
            m_rIPReg = m_disasmDataObj.core.RegisterArray.RegByID("10000000009");

            return ret;
        }

        /// <summary>
        /// generate the instructions 
        /// </summary>
        public void GenerateInstructions()
        {
            try
            {
                // Breakpoint events are registered before the list is rebuilt; any exception
                // leaves the previous instruction list in place.
                RegisterBpChangedEvents();
                m_instrNodesList = m_disasmDataObj.GenerateDisasmInstructions(0,GetDefaultCodeSize());
            }
            catch 
            {
            }
        }

        /// <summary>
        /// override the method GetAddrStr, the real address will be the linear address if something
        /// </summary>
        /// <param name="row">the row number</param>
        /// <param name="col">the column number</param>
        /// <returns>the masked string corresponding to the cell</returns>
        public override string GetAddrStr(int row, int col)
        {
            // cast it to a SPB memory dump 
            SPBMemDisasmObj obj = null;
            // Only SPB memory objects carry segment and start address data; any other object gives
            // an empty address.
            if (m_disasmDataObj is SPBMemDisasmObj)
                obj = m_disasmDataObj as SPBMemDisasmObj;
            else
                return "";
            string addr = "";
            string segAddr = "";
            // A segment prefix is added only for Virtual and the address types ordered after it in
            // ADDRESS_TYPE.
            if ((uint) (obj.AddressType) >= (uint) (ADDRESS_TYPE.LOGICAL))
                segAddr = HDTMaskEdit.MaskData(Convert.ToString((long) obj.Segment, 16), SegmentMask);
            ulong physAddr = obj.StartAddress + GetOffsetAtObjCell(row, col, -1); // if virtual, this is the linear address, otherwise, it is the physical address
            addr = HDTMaskEdit.MaskData(Convert.ToString((long) physAddr, 16), PhysAddrMask);
            // The segment and physical parts are masked separately first, then the joined string
            // goes through AddressMask.
            return (HDTMaskEdit.MaskData(segAddr + addr, AddressMask));
        }

        public string GetAddrPageInfo(int row, int col)
        {
            // The offset and the formatted address both come from the same cell, so the page info
            // matches the shown address.
            uint offset = GetOffsetAtObjCell(row, col, -1);
            return (m_mdController).GetAddrPageInfo(offset, GetAddrStr(row, col));
        }

        /// <summary>
        /// determine if the data needs to be refreshed
        /// it will not refresh if the new address is within the range of old address
        /// </summary>
        /// <param name="csripAddrType">the type of the csrip address</param>
        /// <param name="csripAddr">the address of the csrip address</param>
        /// <returns>true if the data needs to be refreshed
        ////        false if data does not need to be refreshed</returns>
        public bool IsRefreshRequired(ADDRESS_TYPE csripAddrType, ulong csripAddr)
        {
            // With no instructions there is nothing to compare against, so a refresh is always
            // requested.
            if (m_instrNodesList == null || m_instrNodesList.Count < 1) return true;
            // get the dataObj from the controller
            SPBMemDisasmObj obj = null;
            if (m_disasmDataObj is SPBMemDisasmObj)
                obj = m_disasmDataObj as SPBMemDisasmObj;
            else
                return false;

            // find the range of address that is displayed
            ulong startingAddr, endingAddr;
            // Both ends of the shown range come from the first and last rows, in the same address
            // space as csripAddr.
            if (csripAddrType == ADDRESS_TYPE.PHYSICAL)
            {
                startingAddr = (m_instrNodesList[0] as InstructionNode).PhysicalAddress;
                endingAddr = (m_instrNodesList[m_instrNodesList.Count - 1] as InstructionNode).PhysicalAddress;
            }
            else // linear address is used
            {
                startingAddr = (m_instrNodesList[0] as InstructionNode).LinearAddress;
                endingAddr = (m_instrNodesList[m_instrNodesList.Count - 1] as InstructionNode).LinearAddress;
            }
            // if any of the value is different, then refresh is required
            if (obj.core != this.core ||
                obj.AddressType != this.AddressType ||
                ((AddressType == ADDRESS_TYPE.LOGICAL) &&
                 (obj.Segment != this.SegmentValue)) ||
                this.SegmentOffsetValue < obj.StartAddress ||
                this.SegmentOffsetValue >= obj.StartAddress + obj.NumOfBytes ||
                obj.AutoPhysType != this.AutoPhysType ||
                obj.Phys_Type != this.PhysTypeValue ||
                csripAddr < startingAddr ||
                csripAddr > endingAddr
                )
                return true;
            else
                return false;
        }

        /// <summary>
        /// override the GetTextLength method
        /// </summary>
        /// <param name="col">the column number</param>
        /// <returns>the number of characters the column needs to be</returns>
        public int GetTextLength(int col)
        {
            string returnStr = "";
            // Column widths are measured from row 1, so this assumes every row formats to the same
            // length.
            switch (col)
            {
                case 2: //mid section of the 3
                    returnStr = GetAddrStr(1, -1);
                    break;
                case 3: // far-right section
                    GetHexDataStr(1, -1, ref returnStr);
                    break;
                case 4: // far-right section
                    // The mnemonic result is not stored, so column 4 always gives length 0, as do
                    // columns not listed.
                    GetMnemonicStr(1);
                    break;
            }
            return returnStr.Length;
        }

        public int GetRowAtAddress(ulong addr)
        {
            for (int i = 0; i < m_instrNodesList.Count; i++)
            {
                InstructionNode node = (InstructionNode) (m_instrNodesList[i]);
                ulong address;
                // Linear, SegmentOffset and Virtual match on the linear address; all other types
                // match on the physical address.
                if (AddressType == ADDRESS_TYPE.LINEAR || AddressType == ADDRESS_TYPE.LOGICAL)
                    address = node.LinearAddress;
                else
                    address = node.PhysicalAddress;

                // Returns a 1-based row to match the grid; -1 means no row starts exactly at addr.
                if (addr == address)
                    return i + 1;
            }
            return -1;
        }

        #endregion

        public ControllerData ControllerData
        {
            get { return m_mdController.ControllerData; }
            set
            {
                m_mdController.ControllerData = value;
                // Reader mode and the data object are taken again after assignment, because the
                // MDController may have replaced MemObj.
                m_readerMode = m_mdController.ReaderMode;
                m_disasmDataObj = (m_mdController.MemObj); // create a backdoor connection to the data 
                // Reuses the instruction list already held by the data object instead of
                // regenerating it.
                m_instrNodesList = m_disasmDataObj.DisasmInstrList;
            }
        }
    }
}
