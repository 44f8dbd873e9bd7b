/*
 * Drives a grid view of one block of target memory held by an SPBMemDisasmObj. The controller
 * stores the address settings, has the memory object create and read the buffer, and maps grid
 * rows and columns to byte offsets in that buffer. SetMemDataGridColNum fixes the column layout:
 * breakpoint column 1, address column 2, hex cells, one border column, ASCII cells and a right
 * margin. Call it before any cell lookup, because CurrentMemObjArea, GetOffsetAtObjCell and the
 * string getters read that layout. Block-read notifications from the memory object are re-raised
 * through OnMemBlockUpdate, and the nested MDControllerData saves and restores this state.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.OperatingMode;

namespace LANLETRA.HDT.Features.MemoryDump
{
	/// <summary>
	/// The backing delegate of OnMemBlockUpdate is NonSerialized. Subscribers are not carried
	/// through serialization, so after deserialization the delegate is null until handlers are
	/// added again.
	/// </summary>
	[Serializable]
	public class MDController : IHDTController, IMemoryController
	{
        /// <summary>
        /// Starts false. The ControllerData setter sets it to true when it adopts a stored memory
        /// object as is, and to false when it rebuilds the buffer around a live core.
        /// </summary>
        protected bool              m_readerMode   = false;
        /// <summary>
        /// Shown in the ASCII column in place of any byte whose character is a control character.
        /// </summary>
        public    const string DOT_CHAR_STR       = ".";
        public    const string ALL_FILTER         = ".mdaf";   // ALL Regs
        public    const string BUFFER_ONLY_FILTER = ".mdbo";   // MEM DUMP: just the buffer
        public    const string PERL_FILTER        = ".pl";     // Perl Script
	    /// <summary>
	    /// Handlers receive the buffer offset and byte count of a block that the memory object
	    /// reports as read.
	    /// </summary>
	    public delegate void UpdateMemBlockDelegate(uint offset, uint numBytes);
        [NonSerialized]
        private UpdateMemBlockDelegate updateMemBlock;
        /// <summary>
        /// Add and remove lock on the controller instance, so concurrent subscriptions cannot
        /// overwrite each other's combined delegate.
        /// </summary>
        public event UpdateMemBlockDelegate OnMemBlockUpdate
        {
            add 
            { 
                lock (this)
                {
                    this.updateMemBlock += value;
                }
            }
            remove
            { 
                lock (this)
                {
                    this.updateMemBlock -= value;
                }
            }
        }
        // Controller variables:
        protected   SPBMemDisasmObj         m_memObj;
        protected   Core                    m_core;

        /// <summary>
        /// These seven fields, in this order, are the creation arguments. They are passed unchanged
        /// to m_memObj.Create in ReadTarget and to UpdateInputAttributes in LoadBuffer; the
        /// controller itself does not interpret them.
        /// </summary>
        protected   ulong                   m_segmentValue;
        protected   ulong                   m_segOffsValue;
        protected   ADDRESS_TYPE            m_addrType;
        protected   uint                    m_numOfBytes;
        protected   bool                    m_autoPhysType;
        protected   ulong                   m_physTypeVal;
        protected   ulong                   m_offsetValue;
        /// <summary>
        /// Set by SetMemDataGridColNum. Its numeric value divided by 8 gives the number of bytes
        /// shown in one hex cell.
        /// </summary>
        protected   DataDisplayType         m_displaySize; 
        /// <summary>
        /// In GetAddrStr, m_segMask formats the segment part, m_physAddrMask the offset part, and
        /// m_addrMask the joined result.
        /// </summary>
        protected   string                  m_addrMask;
        protected   string                  m_segMask;
        protected   string                  m_physAddrMask;
        /// <summary>
        /// Only stored and exposed through properties; nothing in this class reads these two
        /// values.
        /// </summary>
        protected   int                     m_refreshDataNode;
        protected   int                     m_refreshDataCore;

        // End variables:
        
        // Form variables:

        private     int                     m_rightMarginCol;
        /// <summary>
        /// Until SetMemDataGridColNum runs, these layout columns are all zero, so NumBytesPerRow
        /// evaluates to 1 and every area check except columns 1 and 2 fails.
        /// </summary>
        private     int                     m_objRightCol;
        private     int                     m_codeLeftCol;
        private     int                     m_codeRightCol;
        private     int                     m_codeObjSize;        
        /// <summary>
        /// Holds the last error copied from the memory object by ReadTarget. It starts empty and is
        /// not cleared by a later successful read.
        /// </summary>
        private     string                  m_errorMsg;
        // End variables:

        public MDController()
		{
            // Every controller starts with its own memory object in SPB mode.
            m_memObj            = new SPBMemDisasmObj();
            m_memObj.UseSPB     = true;
            // The handler forwards the memory object's block-read notifications to this
            // controller's OnMemBlockUpdate subscribers.
            m_memObj.OnMemBlockRead += new SPBMemDisasmObj.MemBlockReadDelegate(MDController_UpdateMemBlock);
            m_errorMsg          = "";
		}
        public string   ErrorMessage        
                                    { get{return m_errorMsg;    }}
        public int      RefreshDataNode     
                                    { get{return m_refreshDataNode;     } set{ m_refreshDataNode = value;   }}
        public int      RefreshDataCore     
                                    { get{return m_refreshDataCore;     } set{ m_refreshDataCore = value;   }}                                    
        public SPBMemDisasmObj      MemObj
                                    { get{ return m_memObj;               }  set { m_memObj = value;               }}
        public Core                 core
                                    { get{return m_core;            } set{ m_core = value;  }}
        public ulong                SegmentValue
                                    { get{ return m_segmentValue;               }  set { m_segmentValue = value;               }}
        public ulong                SegmentOffsetValue
                                    { get{ return m_segOffsValue;               } set { m_segOffsValue = value;                }}
        public ADDRESS_TYPE         AddressType
                                    { get{ return m_addrType;                   } set { m_addrType = value;                    }}
        public uint                 NumOfBytes
                                    { get{ return m_numOfBytes;                 }  set { m_numOfBytes = value;                 }}
        public bool                 AutoPhysType
                                    { get{ return m_autoPhysType;               }  set { m_autoPhysType = value;               }}
        public ulong                PhysTypeValue
                                    { get{ return m_physTypeVal;                }  set { m_physTypeVal = value;                }}
        public ulong                OffsetValue
                                    { get{ return m_offsetValue;                } set { m_offsetValue = value;                 }}
        public DataDisplayType      DisplaySize
                                    { get{ return m_displaySize;                } set { m_displaySize = value;                 }}
        public string               AddressMask
                                    { get{ return m_addrMask;                   } set { m_addrMask = value;                    }}
        public string               SegmentMask
                                    { get{ return m_segMask;                    } set { m_segMask = value;                     }}
        public string               PhysAddrMask
                                    { get{ return m_physAddrMask;               } set { m_physAddrMask = value;                }}
        public bool                 ReaderMode
                                    { get{ return m_readerMode; }}
        public int                  MinCodeBytesWidth
                                    { get { return 16;                              }}
        public int                  MinIncreaseNumBytes
                                    { get { return 8;                               }}
        public int                  CodeObjSize
                                    { get { return m_codeObjSize;                   }}
        public int                  ObjRightCol
                                    { get { return m_objRightCol;                   }}
        public int                  CodeLeftCol
                                    { get { return m_codeLeftCol;                   }}
        public int                  CodeRightCol
                                    { get { return m_codeRightCol;                  }}
        public int                  RightMarginCol
                                    { get { return m_rightMarginCol;                }}
        public int                  NumBytesPerRow
                                    { get { return m_codeRightCol - m_codeLeftCol + 1; }}   
        /// <summary>
        /// Reports the memory object's actual size rather than the requested m_numOfBytes. Row
        /// counts therefore follow the buffer that was actually created or loaded, for example a
        /// dummy buffer sized to a file.
        /// </summary>
        public virtual uint         MemNumBytes
                                    { get { return m_memObj.NumOfBytes;        }}
        /// <summary>
        /// Looks the core up in Platform.Current; neither this method nor GetNode changes m_core.
        /// </summary>
        public Core GetCore( int nNode, int nCore )
        {
            return Platform.Current[nNode, nCore];
        }
        public Node GetNode( int nNode )
        {
            return Platform.Current[nNode];
        }
        /// <summary>
        /// Example with a display size value of 32 and 16 bytes per row. Cells hold 4 bytes, hex
        /// columns run from 3 to 6, column 7 is the border, ASCII columns run from 8 to 23, and
        /// column 24 is the right margin.
        /// </summary>
        public void SetMemDataGridColNum(DataDisplayType displaySize, int numBytesPerRow)
        {
            m_displaySize           = displaySize;
            m_codeObjSize           = (int)m_displaySize / 8;
            // A display size under 8 bits gives 0 bytes per cell. The method then returns early
            // and keeps the previous column layout, which also avoids dividing by zero below.
            if (m_codeObjSize < 1) return;
            // The hex cells start at column 3, so the last hex column is 2 plus the number of
            // whole cells in a row.
            m_objRightCol           = 3 + numBytesPerRow / m_codeObjSize - 1;
            // A partial cell at the end of a row still gets a column. For example, 10 bytes with
            // 4-byte cells gives 2 whole cells plus one partial cell, so 3 columns.
            if ( numBytesPerRow % m_codeObjSize > 0)
            {
                m_objRightCol ++ ;
            }
            // Leaves exactly one border column between the last hex cell and the first ASCII cell.
            m_codeLeftCol           = m_objRightCol + 2;
            m_codeRightCol          = m_codeLeftCol + numBytesPerRow - 1;
            m_rightMarginCol        = m_codeRightCol + 1;
        }
        public DataDisplayType DefaultDisplaySize
        {
            // Reads through the core property, so m_core must be set. The core's maximum linear
            // address width in bits is cast directly to a display type.
            get { return (DataDisplayType)core.OperatingMode.MaxLinearAddrWidthInBits; }
        }
        /// <summary>
        /// Classifies a grid cell by its column alone. Only row values below 1 are rejected; there
        /// is no upper bound on the row.
        /// </summary>
        private MEMCODEAREA CurrentMemObjArea(int row, int col)
        {
            if (col < 0 || col <1 || col > m_rightMarginCol || row < 1) return MEMCODEAREA.INVALID_MEMCODEAREA;
            switch(col)
            {
                case 1:                                 return MEMCODEAREA.BRKPNTAREA;
                case 2:                                 return MEMCODEAREA.ADDRESSAREA;
                default:
                    // The checks run in column order: hex cells, then ASCII cells, then the single
                    // border column between them, then the margin column just after the last ASCII
                    // cell.
                    if (  3 <= col && m_objRightCol >= col)         return MEMCODEAREA.CODEOBJAREA;
                    if (m_codeLeftCol <= col && m_codeRightCol >= col) return MEMCODEAREA.ASCIIAREA;
                    if (m_codeLeftCol >  col && m_objRightCol  <  col) return MEMCODEAREA.CODEASCIIBORDER;
                    if (m_rightMarginCol  ==  col)                  return MEMCODEAREA.RIGHTMARGINBORDER;
                    return MEMCODEAREA.INVALID_MEMCODEAREA;
            }
        }
        //*****************************************
        // returns offset into memObj buffer for the cell
        public virtual uint GetOffsetAtObjCell(int row, int col, int sel)
        {
            // UInt32.MaxValue means that no buffer byte belongs to the cell. It is returned for
            // the breakpoint, border, margin and invalid areas.
            uint offset = UInt32.MaxValue;
            MEMCODEAREA area = CurrentMemObjArea(row, col);
            switch (area)
            {
                case MEMCODEAREA.ADDRESSAREA:
                    // The address column maps to the first byte of its row.
                    offset = (uint)((row - 1) * this.NumBytesPerRow);
                    break;
                case MEMCODEAREA.CODEOBJAREA: // Right-to-Left
                    // Hex text shows the highest byte first, so sel/2 counts bytes from the left
                    // of the cell and the Abs term turns that into the byte's position in memory.
                    // A negative sel picks the last position, which maps to the cell's lowest
                    // byte.
                    if (0 > sel)
                    {
                        sel = m_codeObjSize * 2 -1;
                    }
                    // Example with 4-byte cells and 16 bytes per row: row 2, column 4, sel 0 gives
                    // 16 + 4 + |0 - 3| = 23. With sel -1, sel becomes 7, 7/2 = 3, and the result
                    // is 16 + 4 + 0 = 20.
                    offset = (uint)((row - 1) * this.NumBytesPerRow + (col - 3) * m_codeObjSize + Math.Abs(sel/2 - (m_codeObjSize - 1)));
                    break;
                case MEMCODEAREA.ASCIIAREA: // Left-to-Right
                    // ASCII columns hold one byte each, in address order from left to right.
                    offset = (uint)((row - 1) * this.NumBytesPerRow + (col - m_codeLeftCol));
                    break;
            }
            return offset;
        }
        public int  GetRowAtAddress(ulong addr)
        {
            // Returns the 1-based row of a linear address. For example, with a start of 0x1000,
            // address 0x1025 and 16 bytes per row, the offset 37 divided by 16 gives 2, so row 3.
            ulong startLinearAddr       = ((MemDisasmObj)m_memObj).StartLinearAddress;
            return (int)((addr - startLinearAddr)/(ulong)this.NumBytesPerRow) + 1;
        }
        public virtual int GetNumCols()
        {
            // Columns are numbered from 1, so the right margin's index is also the column count.
            return m_rightMarginCol;
        }
        //*****************************************
        public virtual int GetNumRows()
        {
            int numBytesPerRow      = this.NumBytesPerRow;
            // Ceiling division, so a partly filled last row still counts. For example, 40 bytes at
            // 16 per row gives (40 + 15) / 16 = 3 rows; an empty buffer gives 0 rows.
            int numRows             = (int)(((Int64)this.MemNumBytes + numBytesPerRow - 1)/numBytesPerRow);
            return numRows;
        }
        public virtual     bool ReadTarget()
        {
            // Asks for the memory-type registers to be set up on every create before the read.
            m_memObj.SetupMemTypeRegs   = true;
            bool createRetVal           = m_memObj.Create(m_core, m_segmentValue, m_segOffsValue, m_addrType, m_numOfBytes, m_autoPhysType, m_physTypeVal, m_offsetValue);
            if (!createRetVal)
            {
                m_errorMsg              = m_memObj.ErrorMessage;
            }
            // The read is attempted even when Create failed, and a read error overwrites a create
            // error in m_errorMsg.
            bool readRetVal             = m_memObj.ReadTarget();
            if (!readRetVal)
            {
                m_errorMsg              = m_memObj.ErrorMessage;
            }
            // Returns true only when both Create and the read succeed.
            if (createRetVal)
            {
                return readRetVal;
            }
            return false;
        }
        public virtual VALUE_STATUS GetHexDataStr(int row, int col, ref string dataStr)
        {
            VALUE_STATUS valueStatus;
            // With sel -1 the offset is the cell's lowest byte, and the whole cell of
            // m_codeObjSize bytes is read from there.
            uint offset = GetOffsetAtObjCell(row, col, -1);
            byte[]  data            = m_memObj.GetMemBytes(offset, (uint)m_codeObjSize);
            // When no bytes are available, dataStr keeps whatever the caller passed in.
            if (data == null)
            {
                valueStatus         = VALUE_STATUS.UNSUPPORTED_INVALID;
            }
            else
            {
                dataStr             = HDTUtilities.ConvertByteArrayToString(data);
                valueStatus         = m_memObj.GetDataState(offset,(uint)m_codeObjSize);
            }
            return valueStatus;
        }
        public VALUE_STATUS GetMemAsciiStr(int row, int col, ref string dataStr)
        {
            uint offset             = GetOffsetAtObjCell(row, col, -1);
            byte   data     = m_memObj.GetMemByte(offset);
            // Convert.ToChar maps each byte 0 to 255 to the same code point. Char.IsControl is
            // true for 0 to 31 and 127 to 159, and those bytes are shown as a dot.
            dataStr                 = Convert.ToChar(data).ToString();
            if (Char.IsControl((dataStr), 0))
            {
                dataStr             = DOT_CHAR_STR;
            }
            // The status reported is that of the single byte under the cell.
            return m_memObj.GetDataState(offset,1);
        }
        public string GetAddrStr(int row, int col)
        {
            string  segmentStr          = "";
            string  offsetStr           = "";
            // A segment prefix is added only for address types whose numeric value is 2 or more.
            if (2 <= (int)m_memObj.AddressType)
            {
                // Convert.ToString with base 16 gives lowercase hex without leading zeros, so any
                // padding comes only from the masks.
                segmentStr              = HDTMaskEdit.MaskData(Convert.ToString((long)m_memObj.Segment, 16), m_segMask);
            }
            // Called with the address column, the offset is the row's first byte, so the result is
            // the address of that row.
            ulong   logicalAddress      = m_memObj.StartAddress + GetOffsetAtObjCell(row, col, -1);
            offsetStr                   = HDTMaskEdit.MaskData(Convert.ToString((long)logicalAddress, 16), m_physAddrMask); 
            return                      HDTMaskEdit.MaskData(segmentStr + offsetStr, m_addrMask);
        }
        public int GetTextLength(int col)
        {
            // Row 1 stands in for every row. For the address column, cell (1, 3) with sel -1
            // resolves to offset 0, the same as the address cell itself.
            MEMCODEAREA area            = CurrentMemObjArea(1, col);
            string      str             = "";

            switch (area)
            {
                case MEMCODEAREA.ADDRESSAREA:
                    str                 = GetAddrStr(1, 3);
                    break;
                case MEMCODEAREA.CODEOBJAREA:
                    // If the hex bytes cannot be read, str stays empty and the length is 0; any
                    // other area also gives 0.
                    GetHexDataStr(1, col, ref str);
                    break;
                case MEMCODEAREA.ASCIIAREA:
                    GetMemAsciiStr(1, col, ref str);
                    break;
            }
            return  str.Length;
        }
        public virtual bool WriteChangesToTarget()
        {
            // Writes whatever pending changes the memory object holds; the controller adds no
            // checks of its own.
            bool returnValue        = m_memObj.WriteTarget();
            return returnValue;
        }
        public ArrayList GetMemData(int row, int col, int numBytes)
        {
            ArrayList arrMemByte    = new ArrayList(); 
            arrMemByte.Clear();
            uint offset             = GetOffsetAtObjCell(row, col, -1);
            // Only the start offset is checked against the buffer size. This also returns an empty
            // list for non-data columns, whose offset is UInt32.MaxValue.
            if (offset >= m_memObj.NumOfBytes)
            {
                return      arrMemByte;
            }
            for(int j=0; j< numBytes ; j++)
            {
                // Each entry pairs the buffer value with its own offset. The sum is formed in
                // 64-bit arithmetic before the cast back to uint.
                arrMemByte.Add(new MemoryDisplayByte(m_memObj.GetMemoryBuffer((uint)((Int64)offset + j)), (uint)((Int64)offset + j)));
            }
            return arrMemByte;
        }
        protected void MDController_UpdateMemBlock(object sender, uint offset, uint numBytes)
        {
            // Drops notifications from any object other than the current m_memObj, for example one
            // that was replaced through MemObj.
            if (sender != m_memObj) return;
            // The delegate is null when there are no subscribers, including right after
            // deserialization.
            if(updateMemBlock!=null)
            {
                updateMemBlock(offset, numBytes);
            }
        }
        //***********************************************************************************
        public string GetAddrPageInfo(int row, int col)
        {
            // Resolves the cell to its buffer offset and address text, then uses the overload
            // below.
            uint            offset          = GetOffsetAtObjCell(row, col, -1);
            string          addrStr         = GetAddrStr(row, col);
            return          GetAddrPageInfo(offset, addrStr);
        }
        public string GetAddrPageInfo(uint offset, string addrStr)
        {
            ushort              pageSize            = 0;
            ushort              numOfBits           = 0;
            // The physical address and the page details both come from the memory object.
            ulong               physAddress         = m_memObj.PhysicalAddress(offset);
            m_memObj.GetPageInfo(out pageSize, out numOfBits);
            string              tmpStr              = "Cursor Addr = " + addrStr;
            // The physical address is added only when the view is not physical, as 16 uppercase
            // hex digits padded with zeros.
            if (m_memObj.AddressType != ADDRESS_TYPE.PHYSICAL)
            {
                tmpStr                              += " = " + string.Format("{0:X16}", physAddress) + " (Phys)\n";
            }
            else
            {
                tmpStr              += "\n";
            }
            // The page line appears only for a nonzero page size. The comma separates it from the
            // memory-type text when AutoPhysType adds that as well.
            if (pageSize                            > 0)
            {
                tmpStr                              += "Phys Addr Len = " + numOfBits.ToString() + " bits,  Page Size = " + pageSize.ToString() + " KB (dec)" ;
                if (m_memObj.AutoPhysType)
                {
                    tmpStr                          += ",  ";
                }
            }         
            if (m_memObj.AutoPhysType)
            {
                tmpStr                              += m_memObj.GetMemType(offset);
            }
            return tmpStr;
        }
        //***********************************************************************************
        // this function is used to paste buffers that are longer than one byte in length.
        public void FillResetMemory(string strValue)
        {
            // Repeats the byte pattern across the whole buffer. For example, a 2-byte pattern over
            // a 5-byte buffer is written at offsets 0, 2 and 4.
            byte[]  btArray             = HDTUtilities.ConvertStringToByteArray(strValue); 
            uint    pos                 = 0;
            while (pos < m_memObj.NumOfBytes)
            {
                m_memObj.SetMemBytes(pos, btArray, true);
                pos                     += (uint)btArray.Length;
            }
        }
        //*********************************************************************************
        //*********************************************************************************
        public void SavePerlCodeRefresh(StreamWriter sw)
        {
            // Writes the memory object's generated refresh text as one line.
            sw.WriteLine(m_memObj.GetPerlCodeRefresh());
        }
        //*********************************************************************************
        //*********************************************************************************
        public void SavePerlCodeWriteChanges(StreamWriter sw)
        {
            // Writes the memory object's generated write-changes text as one line.
            sw.WriteLine(m_memObj.GetPerlCodeWriteChanges());
        }
        //*********************************************************************************
        public void SaveBuffer(FileStream fs)
        {
            // Writes the raw buffer from offset 0 with no header, so LoadBuffer can read it back
            // byte for byte.
            byte[]  memBytes            = m_memObj.GetMemBytes(0, m_memObj.NumOfBytes);
            fs.Write(memBytes, 0, memBytes.Length);
        }
        //*********************************************************************************
        public void LoadBuffer(FileStream fs)
        {
            // The whole file is read into memory, sized by its length.
            byte[]          memBytes    = new byte[fs.Length];
            fs.Read(memBytes, 0, (int)fs.Length);
            // If no buffer exists yet, the current settings are recorded and a dummy buffer the
            // size of the file is made. A file can therefore be loaded without reading the target.
            if(m_memObj.GetMemBytes(0, 1) == null)
            {
                m_memObj.UpdateInputAttributes(m_core, m_segmentValue, m_segOffsValue, m_addrType, m_numOfBytes, m_autoPhysType, m_physTypeVal, m_offsetValue);
                m_memObj.CreateDummyBuffer((uint)fs.Length);
            }
            // Copies the file bytes from offset 0 with the flag false, while FillResetMemory and
            // the ControllerData setter pass true.
            m_memObj.SetMemBytes(0, memBytes, false);
        }
        //*********************************************************************************
        public static bool GetCSrIPValues(Core c, ref ulong csVal, ref ulong ripVal)
        {
            // Reads two registers chosen by fixed ID strings, with the same results and failure
            // rules as GetRegisterValues.
            return GetRegisterValues(c, "200000000E1", "10000000009", ref csVal, ref ripVal);
        }
        //*****************************************
        public static bool GetRegisterValues(Core c, string segRegId, string offsRegId, ref ulong segRegVal, ref ulong offsRegVal)
        {
            Register    segReg  = c.RegisterArray.RegByID(segRegId);
            Register    offsReg = c.RegisterArray.RegByID(offsRegId);

            // Each register must exist and be read from the target before its value is used. The
            // method stops at the first failure.
            if(null==segReg    || segReg.ReadTarget() == false)
            {
                return  false;
            }
            if(null==offsReg   || offsReg.ReadTarget() == false)
            {
                return false;
            }
            // The outputs are assigned only when both reads succeed, so callers keep their
            // previous values when false is returned.
            segRegVal   = segReg.Value;
            offsRegVal  = offsReg.Value;
            return  true;
        }
        //*****************************************
        public static ulong GetIndexRegAddress(Core core, ADDRESS_TYPE addrType, string segRegId, string offsRegId, ref ulong segVal, ref ulong offsVal)
        {
            // UInt64.MaxValue is returned when a register read fails and for any address type not
            // handled below.
            ulong   context             = UInt64.MaxValue;
            if (!GetRegisterValues(core, segRegId, offsRegId, ref segVal, ref offsVal))
            {
                return  context;
            }
            // LINEAR and LOGICAL both go through LogicalToLinear. segVal and offsVal are filled in
            // even when no conversion applies.
            if (ADDRESS_TYPE.LINEAR == addrType || ADDRESS_TYPE.LOGICAL == addrType)
            {
                core.OperatingMode.LogicalToLinear(segVal, offsVal, ref context);
            }
            else if (ADDRESS_TYPE.PHYSICAL == addrType)
            {
                core.OperatingMode.LogicalToPhysical(segVal, offsVal, ref context);
            }
            return context;
        }
        //*****************************************
        public bool IsRefreshRequired(ADDRESS_TYPE addrType, ulong addr)
        {
            // Ignores both arguments and always asks for a refresh.
            return true;
        }
        //*********************************************************************************
        public virtual ControllerData ControllerData
        {
            get
            {
                // Builds a new snapshot on each call, holding all address settings and the grid
                // layout.
                MDControllerData        data        = new MDControllerData();
                data.m_segmentValue                 = m_segmentValue;
                data.m_segOffsValue                 = m_segOffsValue;
                data.m_addrType                     = m_addrType;
                data.m_numOfBytes                   = m_numOfBytes;
                data.m_autoPhysType                 = m_autoPhysType;
                data.m_physTypeVal                  = m_physTypeVal;
                data.m_offsetValue                  = m_offsetValue;
                data.m_displaySize                  = m_displaySize;
                data.m_addrMask                     = m_addrMask;
                data.m_segMask                      = m_segMask;
                data.m_physAddrMask                 = m_physAddrMask;
                data.m_codeLeftCol                  = m_codeLeftCol;
                data.m_codeObjSize                  = m_codeObjSize;
                data.m_codeRightCol                 = m_codeRightCol;
                data.m_objRightCol                  = m_objRightCol;
                data.m_rightMarginCol               = m_rightMarginCol;
                // Stores the same memory object, not a copy, so the snapshot shares its buffer.
                data.m_memObj                       = m_memObj;
                if (m_memObj != null && m_memObj.core != null)
                {
                    data.m_opModeType               = m_memObj.core.OperatingMode.TypeOpMode;
                }
                else
                {
                    // -1 marks that no core was available when the snapshot was taken.
                    data.m_opModeType               = (OP_MODE_TYPE)(-1);
                }
                return data;
            }
            set
            {
                // Values of any other ControllerData type are ignored and leave the controller
                // unchanged.
                if (value is MDControllerData)
                {
                    MDControllerData data                   = value as MDControllerData;
                    // The layout is copied as stored and not recomputed, so it matches the saved
                    // grid rather than a new call to SetMemDataGridColNum.
                    m_segmentValue                          = data.m_segmentValue;
                    m_segOffsValue                          = data.m_segOffsValue;
                    m_addrType                              = data.m_addrType;
                    m_numOfBytes                            = data.m_numOfBytes;
                    m_autoPhysType                          = data.m_autoPhysType;
                    m_physTypeVal                           = data.m_physTypeVal;
                    m_offsetValue                           = data.m_offsetValue;
                    m_displaySize                           = data.m_displaySize;
                    m_addrMask                              = data.m_addrMask;
                    m_segMask                               = data.m_segMask;
                    m_physAddrMask                          = data.m_physAddrMask;
                    m_codeLeftCol                           = data.m_codeLeftCol;
                    m_codeObjSize                           = data.m_codeObjSize;
                    m_codeRightCol                          = data.m_codeRightCol;
                    m_objRightCol                           = data.m_objRightCol;
                    m_rightMarginCol                        = data.m_rightMarginCol;
                    // Compares the data with a fresh snapshot of the state just copied. The live
                    // branch also needs the stored object's core to still be in the operating mode
                    // recorded in the data.
                    if (data.Equals(ControllerData) &&
                        null != data.m_memObj &&
                        null != data.m_memObj.core &&
                        data.m_memObj.core.OperatingMode.TypeOpMode == data.m_opModeType) // new core is created for Architectural Register Test write results
                    {
                        m_readerMode                        = false;
                        m_core                              = data.m_memObj.core;
                        // Rebuilds this controller's own memory object from the stored object's
                        // attributes, then copies over its disassembly list and bytes instead of
                        // reading the target.
                        m_memObj.Create(data.m_memObj.core, data.m_memObj.Segment, data.m_memObj.StartAddress, data.m_memObj.AddressType, data.m_memObj.NumOfBytes, data.m_memObj.AutoPhysType, data.m_memObj.Phys_Type, data.m_memObj.Offset);
                        m_memObj.DisasmInstrList            = data.m_memObj.DisasmInstrList;
                        if (data.m_memObj != null)
                        {
                            m_memObj.SetMemBytes(0, data.m_memObj.GetMemBytes(0, data.m_memObj.NumOfBytes), true);
                        }
                    }
                    else
                    {
                        // Adopts the stored object as is. The MemBlockRead handler set up in the
                        // constructor stays on the earlier object, so block reads of the adopted
                        // object are not forwarded.
                        m_readerMode                        = true;
                        m_memObj                            = data.m_memObj;
                    }
                }
            }
        }
        public void         GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        //*********************************************************************************
		/// <summary>
		/// This is a datastructure which encapsulates information 
		/// that is related to sustaining the state of MemoryDump.
		/// 
		/// This class is marked as Serializable so that it can be
		/// written to / read from disk. It also may be transferred over
		/// remoting boundaries from client to server. 
		/// </summary>
		[Serializable] 
		public class MDControllerData :  HDTLib.ControllerData, ISerializable
		{	
            /// <summary>
            /// Shares the controller's memory object by reference and is serialized with the rest
            /// of the data.
            /// </summary>
            public  SPBMemDisasmObj     m_memObj;

            public ulong                m_segmentValue;
            public ulong                m_segOffsValue;
            public ADDRESS_TYPE         m_addrType;
            public uint                 m_numOfBytes;
            public bool                 m_autoPhysType;
            public ulong                m_physTypeVal;
            public ulong                m_offsetValue;
            public DataDisplayType      m_displaySize;
            public string               m_addrMask;
            public string               m_segMask;
            public string               m_physAddrMask;
            public int                  m_rightMarginCol;
            public int                  m_objRightCol;
            public int                  m_codeLeftCol;
            public int                  m_codeRightCol;
            public int                  m_codeObjSize;
            
            /// <summary>
            /// The operating mode of the memory object's core when the snapshot was taken, or -1
            /// when there was no core.
            /// </summary>
            public  OP_MODE_TYPE        m_opModeType;

 
            // Constructors
			public MDControllerData()
			{
			}
            /// <summary>
            /// Restores the base data first, then each field by the same names that GetObjectData
            /// writes. A renamed key would break loading of saved data.
            /// </summary>
            public MDControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
                 m_memObj                   = (SPBMemDisasmObj)info.GetValue("m_memObj",          typeof(SPBMemDisasmObj));
                    m_segmentValue          = (ulong)         info.GetValue("m_segmentValue",     typeof(ulong));
                    m_segOffsValue          = (ulong)         info.GetValue("m_segOffsValue",     typeof(ulong));
                    m_addrType              = (ADDRESS_TYPE)  info.GetValue("m_addrType",         typeof(ADDRESS_TYPE));
                    m_numOfBytes            = (uint)          info.GetValue("m_numOfBytes",       typeof(uint));
                    m_autoPhysType          = (bool)          info.GetValue("m_autoPhysType",     typeof(bool));
                    m_physTypeVal           = (ulong)         info.GetValue("m_physTypeVal",      typeof(ulong));
                    m_offsetValue           = (ulong)         info.GetValue("m_offsetValue",      typeof(ulong));
                    m_displaySize           = (DataDisplayType)info.GetValue("m_displaySize",     typeof(DataDisplayType));
                    m_addrMask              = (string)        info.GetValue("m_addrMask",         typeof(string));
                    m_segMask               = (string)        info.GetValue("m_segMask",          typeof(string));
                    m_physAddrMask          = (string)        info.GetValue("m_physAddrMask",     typeof(string));
                    m_rightMarginCol        = (int)           info.GetValue("m_rightMarginCol",   typeof(int));;
                    m_objRightCol           = (int)           info.GetValue("m_objRightCol",      typeof(int));;
                    m_codeLeftCol           = (int)           info.GetValue("m_codeLeftCol",      typeof(int));;
                    m_codeRightCol          = (int)           info.GetValue("m_codeRightCol",     typeof(int));;
                    m_codeObjSize           = (int)           info.GetValue("m_codeObjSize",      typeof(int));;
                    
                    m_opModeType            = (OP_MODE_TYPE)  info.GetValue("m_opModeType",       typeof(OP_MODE_TYPE));
			}
            /// <summary>
            /// When a live core exists, the mode saved is the core's current mode, not the stored
            /// field.
            /// </summary>
            public override void       GetObjectData(SerializationInfo info, StreamingContext context)
			{
                base.GetObjectData(info, context);
                info.AddValue("m_memObj",       m_memObj);
                info.AddValue("m_segmentValue", m_segmentValue);
                info.AddValue("m_segOffsValue", m_segOffsValue);
                info.AddValue("m_addrType",     m_addrType);
                info.AddValue("m_numOfBytes",   m_numOfBytes);
                info.AddValue("m_autoPhysType", m_autoPhysType);
                info.AddValue("m_physTypeVal",  m_physTypeVal);
                info.AddValue("m_offsetValue",  m_offsetValue);
                info.AddValue("m_displaySize",  m_displaySize);
                info.AddValue("m_addrMask",     m_addrMask);
                info.AddValue("m_segMask",      m_segMask);
                info.AddValue("m_physAddrMask", m_physAddrMask);
                info.AddValue("m_rightMarginCol",   m_rightMarginCol);
                info.AddValue("m_objRightCol",      m_objRightCol);
                info.AddValue("m_codeLeftCol",      m_codeLeftCol);
                info.AddValue("m_codeRightCol",     m_codeRightCol);
                info.AddValue("m_codeObjSize",      m_codeObjSize);
                
                if (m_memObj != null && m_memObj.core != null)
                {
                    info.AddValue("m_opModeType",   m_memObj.core.OperatingMode.TypeOpMode);
                }
                else
                {
                    info.AddValue("m_opModeType",   m_opModeType);
                }
            }
            /// <summary>
            /// True only for another MDControllerData that the base class also considers equal.
            /// </summary>
            public override bool        Equals(ControllerData cData)
            {
                bool    returnValue                 = false;
                if (cData is MDControllerData &&
                    base.Equals(cData))
                {
                    returnValue                     = true;
                }
                return returnValue;
            }
        }
	}
}
