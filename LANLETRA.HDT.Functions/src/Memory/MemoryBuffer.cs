/*
 * Caches a window of target memory and tracks, per byte, whether the cached value was edited
 * locally, written back, or failed to access. Callers address the window with offsets that start
 * at m_offset. Each offset becomes an array index as offset minus m_offset, and a target address
 * as m_start_address plus that index. ReadTarget fills the cache over JTAG and clears the dirty
 * and written marks, the Set methods edit it and mark bytes dirty, and WriteTarget walks
 * contiguous dirty runs, writes each to the target and marks it written. When a MemoryMapping is
 * attached, both transfers first load the core's phys_type register through WritePhysType and stop
 * if that fails.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable()]
    public class MemoryBuffer : ISerializable
    {
        private ulong  m_start_address = ulong.MaxValue;     // The memory block start address.
        /// <summary>
        /// Offsets passed to the methods live in this offset's space, so the array index is always
        /// offset minus m_offset.
        /// </summary>
        private uint   m_offset = 0;      			         // The memory block start offset.
        private byte[] m_buffer = null;       			     // Cached bytes.
        private MemoryMapping m_memMap = null;			     // Pointer to the MemoryMapping.
        private MemDisasmObj  m_memDisObj = null;		     // Pointer to the MemDisasmObj.
        /// <summary>
        /// One attribute byte per cached byte: bit 0 marks dirty, bit 1 marks written, bit 2 marks
        /// an access failure.
        /// </summary>
        private byte[] m_attributes = null;              // The attributes of bytes.
        /// <summary>
        /// Lowered by SetWrittenAt and recomputed from the attribute bits only by GetDirtyBytesNum.
        /// </summary>
        private uint   m_numDirtyBytes= 0;               // The number of the dirty bytes.
        /// <summary>
        /// Buffer-wide state: DIRTY after any byte is marked dirty, REFRESHED after ReadTarget,
        /// WRITTEN once SetWrittenAt brings the dirty count below 1.
        /// </summary>
        private VALUE_STATUS m_dataState = VALUE_STATUS.INITIAL;  // Specify if current memory buffer is refreshed/dirty/written to the target.
        
        public MemoryBuffer(uint offset, ulong startAddr, uint numBytes, MemDisasmObj memDisObj)
        {
            Create(offset, startAddr, numBytes, memDisObj);
        }

        /// <summary>
        /// Reallocates the cache and attribute arrays to numBytes, so every byte starts with all
        /// flag bits clear and reports INITIAL; the mapping, dirty count and buffer-wide state keep
        /// their current values.
        /// </summary>
        public void Create(uint offset, ulong startAddr, uint numBytes, MemDisasmObj memDisObj)
        {
            m_offset = offset;
            m_start_address = startAddr;
            m_buffer = new byte[numBytes];
            m_memDisObj = memDisObj;
            m_attributes = new byte[numBytes];
            for (int i = 0; i < m_attributes.Length; i++)
            {
                m_attributes[i] = (byte)0;
            }            
        }

        public ulong StartAddress { get { return m_start_address; } }
        /// <summary>
        /// The window size is the cache length fixed by Create, so valid offsets run from Offset to
        /// Offset + NumOfBytes - 1.
        /// </summary>
        public uint  NumOfBytes   { get { return (uint)m_buffer.Length; } }
        public uint  Offset { get { return m_offset; } }
        
        public MemoryMapping MemMapping { get { return m_memMap; } set { m_memMap = value; } }

        // copy the data of m_buffer, which cached in HDT tool, to the inputted memory block "desMem".        
        public byte[] GetMemBytes(uint offset, uint numBytes)
        {
            // Returns null for an offset outside the window; otherwise the copy is clamped at the
            // cache end, e.g. with Offset 0x10, 16 bytes, offset 0x18 and numBytes 20, only the 8
            // bytes from index 8 are returned.
            if (!(IsValidOffset(offset)))
            {
                return null;
            }

            byte[] desMem = new byte[(numBytes <= NumOfBytes - (offset - m_offset))? numBytes : NumOfBytes - (offset - m_offset)];
            Array.Copy(m_buffer, offset - m_offset, desMem, 0, desMem.Length);
            return desMem;
        }

        /// <summary>
        /// Returns 1 and stores the byte in data for a valid offset; returns 0 and leaves data
        /// untouched otherwise.
        /// </summary>
        public int GetMemByte(uint offset, ref byte data)
        {
            if (!(IsValidOffset(offset)))
            {
                return 0;
            }

            data = m_buffer[offset - m_offset];
            return 1;
        }

        /// <summary>
        /// Unchecked: an offset outside the window indexes past the array (offsets below Offset
        /// wrap around as uint), so indexing throws IndexOutOfRangeException.
        /// </summary>
        public byte GetMemByte(uint offset)
        {            
            return m_buffer[offset - m_offset];
        }

        /// <summary>
        /// Returns the count actually copied, the smallest of numBytes, the room left in desBuf
        /// after desOffs and the bytes left in the cache; 0 when srcOffs is outside the window.
        /// </summary>
        public uint GetMemBytes(uint srcOffs, byte[] desBuf, uint desOffs, uint numBytes)
        {
            if (!(IsValidOffset(srcOffs)))
            {
                return 0;
            }

            uint num = numBytes;
            if (num > desBuf.Length - desOffs)
            {
                num = (uint)desBuf.Length - desOffs;
            }
            
            if (num > NumOfBytes - (srcOffs - m_offset))
            {
                num = NumOfBytes - (srcOffs - m_offset);
            }

            Array.Copy(m_buffer, srcOffs - m_offset, desBuf, desOffs, num);
            return num;
        }

        /// <summary>
        /// The count is clamped like GetMemBytes, so the dirty-bit update below never hits the
        /// range check in SetDirtyAt; ReadTarget passes setDirty false so freshly read bytes are
        /// not counted as local edits.
        /// </summary>
        public uint SetMemBytes(uint desOffs, byte[] srcBytes, uint srcOffs, uint numBytes, bool setDirty)
        {
            if (!(IsValidOffset(desOffs)))
            {
                return 0;
            }

            uint num = numBytes;
            if (num > srcBytes.Length - srcOffs)
            {
                num = (uint)srcBytes.Length - srcOffs;
            }

            if (num > NumOfBytes - (desOffs - m_offset))
            {
                num = NumOfBytes - (desOffs - m_offset);
            }

            Array.Copy(srcBytes, srcOffs, m_buffer, desOffs - m_offset, num);
            if (setDirty)
            {
                SetDirtyAt(desOffs, num, true);
            }
            else
            {
                SetDirtyAt(desOffs, num, false);
            }
            
            return num;
        }

        /// <summary>
        /// Marking the byte dirty also clears its written bit and sets the buffer state to DIRTY.
        /// </summary>
        public uint SetMemByte(uint offset, byte memByte)
        {
            if (!(IsValidOffset(offset)))
            {
                return 0;
            }

            m_buffer[offset - m_offset] = memByte;
            SetDirtyAt(offset, 1, true);
            return 1;
        }

        /// <summary>
        /// Accepts offsets in the half-open range from Offset to Offset + NumOfBytes.
        /// </summary>
        public bool IsValidOffset(uint offset)
        {
            if (offset < m_offset || offset >= m_offset + NumOfBytes)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Clamps a count at the window end without checking the start, e.g. with Offset 0x10 and
        /// 16 bytes (end 0x20), offset 0x1C and numBytes 8 end at 0x24, so 8 - 4 = 4 is returned.
        /// The Set*At methods compare the result with numBytes to reject ranges that run past the
        /// end.
        /// </summary>
        protected uint GetValidNumBytes(uint offset, uint numBytes)
        {
            long endOffs = m_offset + NumOfBytes;
            long endOffsToRead = offset + numBytes;
            if (endOffsToRead > endOffs)
            {
                return (uint)((long)numBytes - (endOffsToRead - endOffs));
            }
            
            return numBytes;
        }

        /// <summary>
        /// Out-of-window offsets give ulong.MaxValue, the same value an unset start address holds.
        /// </summary>
        public ulong PhysicalAddress(uint offset)
        {
            if (IsValidOffset(offset))
            {
                return m_start_address + (offset - m_offset);
            }
            
            return ulong.MaxValue;
        }
        
        /// <summary>
        /// Writes physTypeVal only when the register's cached value differs, then reads the
        /// register back. A failure maps to DBRDY_LOW or REG_ERROR from the register's WarningCode;
        /// a failed call whose WarningCode is still ACCESS_OK falls through as success.
        /// </summary>
        public MEM_WARNING_CODE WritePhysType(Registers.Register physTypeReg, ulong physTypeVal)
        {
            if (physTypeReg == null)
            {
                return MEM_WARNING_CODE.NULL_PHYSTYPE_REG;
            }

            bool val;
            // write the phys_type register firstly if needed
            val = true;
            ulong v = physTypeReg.Value;
            if (v != physTypeVal)
            {
                physTypeReg.Value = physTypeVal;
                val = physTypeReg.WriteTarget();
                if (!val)
                {
                    // found DBrdy low error case
                    if (physTypeReg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
                    {
                        return MEM_WARNING_CODE.DBRDY_LOW;
                    }
                    // write register error
                    else if (physTypeReg.WarningCode != REG_WARNING_CODE.ACCESS_OK)
                    {
                        return MEM_WARNING_CODE.REG_ERROR;
                    }
                }
            }
            
            // The read-back runs even when no write was needed, so every memory access checks the
            // register once.
            val = physTypeReg.ReadTarget();
            if (!val)
            {
                // found other error case
                if (physTypeReg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
                {
                    return MEM_WARNING_CODE.DBRDY_LOW;
                }
                // read register error
                else if (physTypeReg.WarningCode != REG_WARNING_CODE.ACCESS_OK)
                {
                    return MEM_WARNING_CODE.REG_ERROR;
                }
            }

            return MEM_WARNING_CODE.ACCESS_OK;
        }
        
        // read from the physical (target)
        public MEM_WARNING_CODE ReadTarget(ref uint numBytesRead)
        {
            // Reads the whole window; numBytesRead returns the count actually read.
            numBytesRead = NumOfBytes;
            return ReadTarget(m_offset, ref numBytesRead);
        }

        // read from the physical (target)
        public MEM_WARNING_CODE ReadTarget(uint offset, ref uint numBytes)
        {
            // An out-of-range offset is not treated as an error: it reports zero bytes read with
            // ACCESS_OK.
            if (!(IsValidOffset(offset)))
            {
                numBytes = 0;
                return MEM_WARNING_CODE.ACCESS_OK;
            }

            MEM_WARNING_CODE retVal = MEM_WARNING_CODE.ACCESS_OK;
            uint numBytesToRead = numBytes;
            uint num = 0;
            // With no mapping attached the phys_type register is left alone and the read goes
            // straight to the target.
            if (m_memMap != null)
            {
                // write the phys_type register firstly
                retVal = WritePhysType(m_memDisObj.m_phystype_reg, m_memMap.GetValuePHYS_TYPE(true, true, true));
            }
            if (retVal != MEM_WARNING_CODE.ACCESS_OK)
            {
                return retVal;
            }

            // Clamp to the window end so the temporary buffer and the target read never exceed the
            // cache.
            numBytesToRead = GetValidNumBytes(offset, numBytes);
            byte[] buf = new byte[(int)numBytesToRead];
            num = LANLETRA.HDT.Functions.JTAG.JTagLib.Current.HDT_ReadBlock(m_memDisObj.core.CoreMask, LANLETRA.HDT.Functions.JTAG.JTagLibWrapper.ADDRTYPE_MEM, 
                                                                       m_start_address + (offset - m_offset), numBytesToRead, buf);
            numBytes = num;
            // Stores only the bytes actually returned and clears their dirty bits, so unsaved
            // local edits in that range are overwritten.
            SetMemBytes(offset, buf, 0, num, false);
            // The state becomes REFRESHED even on a short read; the written bits of the read range
            // are then cleared.
            m_dataState = VALUE_STATUS.REFRESHED;
            SetWrittenAt(offset, num, false);            
            // A short read reports ACCESS_ERROR while numBytes carries the partial count.
            if (num < numBytesToRead)
            {
                return MEM_WARNING_CODE.ACCESS_ERROR;
            }

            return MEM_WARNING_CODE.ACCESS_OK;                    
        }
        
        // write to the physical (target)
        public MEM_WARNING_CODE WriteTarget(ref uint numBytesWritten)
        {
            // The byte budget is m_numDirtyBytes, which SetDirtyAt does not raise; calling
            // GetDirtyBytesNum first gives a current count. Scanning starts at the window start.
            numBytesWritten = m_numDirtyBytes;
            uint o = m_offset;
            return WriteTarget(ref o, true, ref numBytesWritten);
        }

        // write to the physical (target)
        public MEM_WARNING_CODE WriteTarget(ref uint startOffs, bool checkPhysType, ref uint numBytes)
        {
            // Writes dirty runs from startOffs onward until numBytes bytes are sent or no dirty
            // byte remains. A startOffs below Offset is raised to Offset, and on return startOffs
            // holds the first dirty offset written. numBytes returns the total written.
            uint offs = 0;
            if (startOffs < m_offset)
            {
                offs = m_offset;
            }
            else
            {
                offs = startOffs;
            }
            
            uint relOffs = offs - m_offset;
            uint numBytesToWrite = numBytes;
            uint num = 0;
            uint totalNum = 0;
            bool errAccess = false;
            
            while (totalNum < numBytes && !errAccess)
            {
                // Finds the next contiguous dirty run at or after offs, limited by
                // numBytesToWrite; offs moves to its first byte and numBytesToWrite becomes its
                // length, or 0 when no dirty byte is found.
                GetDirtyBytes(ref offs, ref numBytesToWrite);
                // Only the first run found updates startOffs.
                if (totalNum < 1 && numBytesToWrite > 0)
                {
                    startOffs = offs;
                }

                if (numBytesToWrite < 1)
                {
                    break;
                }
                
                if (!(IsValidOffset(offs)))
                {
                    errAccess = true;
                }
                
                relOffs = offs - m_offset;
                MEM_WARNING_CODE retVal = MEM_WARNING_CODE.ACCESS_OK;
                // The phys_type register is reloaded before each run; a failure returns at once
                // and leaves numBytes as passed in.
                if (checkPhysType && m_memMap != null)
                {
                    // write the phys_type register firstly
                    retVal = WritePhysType(m_memDisObj.m_phystype_reg, m_memMap.GetValuePHYS_TYPE(true, true, true));
                    if (retVal != MEM_WARNING_CODE.ACCESS_OK)
                    {
                        return retVal;
                    }
                }

                // Copy the run out so the target call receives exactly its bytes starting at index
                // 0.
                byte[] db = new byte[numBytesToWrite];
                Array.Copy(m_buffer, relOffs, db, 0, numBytesToWrite);
                try
                {
                    // Runs shorter than 4 bytes go byte by byte through HDT_Write and count as
                    // fully written; longer runs use one HDT_WriteBlock, whose return value is the
                    // count written.
                    if (numBytesToWrite < 4)
                    {
                        for (int i = 0; i < numBytesToWrite; i++)
                        {
                            LANLETRA.HDT.Functions.JTAG.JTagLib.Current.HDT_Write(m_memDisObj.core.CoreMask, LANLETRA.HDT.Functions.JTAG.JTagLibWrapper.ADDRTYPE_MEM, 
                                                                                m_start_address + relOffs + (uint)i, 8, db[i]);
                        }

                        num = numBytesToWrite;
                    }
                    else
                    {
                        num = LANLETRA.HDT.Functions.JTAG.JTagLib.Current.HDT_WriteBlock(m_memDisObj.core.CoreMask, LANLETRA.HDT.Functions.JTAG.JTagLibWrapper.ADDRTYPE_MEM, 
                                                                    m_start_address + relOffs, numBytesToWrite, db);
                    }   
                }
                catch (Exception)
                {
                    // Any exception from the JTAG calls ends the write with ACCESS_ERROR, and
                    // numBytes is not updated on this path.
                    return MEM_WARNING_CODE.ACCESS_ERROR;
                }
                
                // set the written flag
                SetWrittenAt(relOffs + m_offset, num, true);
                totalNum += num;                
                // SetWrittenAt has just cleared the dirty bits of the written bytes, marked them
                // written and taken them off m_numDirtyBytes; a short write then stops with
                // ACCESS_ERROR and numBytes set to the total so far.
                if (num < numBytesToWrite)
                {
                    numBytes = totalNum;
                    return MEM_WARNING_CODE.ACCESS_ERROR;
                }

                // Scanning resumes after this run, and the next GetDirtyBytes call is limited to
                // this run's length because numBytesToWrite now holds it.
                offs += numBytesToWrite;
            }
            
            numBytes = totalNum;
            return MEM_WARNING_CODE.ACCESS_OK;
        }

        /// <summary>
        /// Skips clean bytes up to the first dirty one, then counts consecutive dirty bytes until a
        /// clean byte, the window end or nb dirty bytes. Example: Offset 0x100, 8 bytes, dirty at
        /// 0x102 to 0x104, called with offset 0x100 and nb 8: 0x102 sets offset, and the clean
        /// 0x105 stops the count, giving offset 0x102 and nb 3. With no dirty byte, nb is 0 and
        /// offset is unchanged.
        /// </summary>
        public void GetDirtyBytes(ref uint offset, ref uint nb)
        {
            uint numBytesDesired = nb;
            uint offs = offset;
            nb = 0;

            // nb counts only dirty bytes, so clean bytes before the run do not use up the limit.
            for (; nb < NumOfBytes && nb < numBytesDesired && IsValidOffset(offs); offs++)
            {
                if (GetDataState(offs) == VALUE_STATUS.DIRTY)
                {
                    nb++;
                    if (nb < 2)
                    {
                        offset = offs;
                    }
                }
                else if (nb > 0)
                {
                    // return when encountering the first clean value after the first dirty value
                    break;
                }
            }
        }

        internal VALUE_STATUS DataState { get { return m_dataState; } }
        
        /// <summary>
        /// Dirty takes priority over written; a byte with neither bit, or an offset outside the
        /// window, reports INITIAL.
        /// </summary>
        public VALUE_STATUS GetDataState(uint offset)
        {
            // An offset below Offset wraps to a large uint here and fails the length check, so it
            // also reports INITIAL.
            offset -= m_offset;
            VALUE_STATUS retVal = VALUE_STATUS.INITIAL;
            if (offset >= 0 && offset < m_attributes.Length)
            {
                byte val = m_attributes[offset];
                if (HDTUtilities.GetBitsValue(val, 0, 0) > (ulong)0)
                {
                    retVal = VALUE_STATUS.DIRTY;
                }
                else if (HDTUtilities.GetBitsValue(val, 1, 1) > (ulong)0)
                {
                    retVal = VALUE_STATUS.WRITTEN;
                }
            }

            return retVal; 
        }

        /// <summary>
        /// Sets or clears bit 0 on the whole range. A range that starts outside the window or runs
        /// past its end is ignored rather than clamped. Marking dirty also clears the written bit
        /// and sets the state to DIRTY.
        /// </summary>
        public void SetDirtyAt(uint offset, uint numBytes, bool dirty)
        {
            if (numBytes < 1 || !IsValidOffset(offset) || GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }

            if (dirty)
            {
                SetWrittenAt(offset, numBytes, false);
                m_dataState = VALUE_STATUS.DIRTY;
            }

            uint startRelOffs = offset - m_offset;
            uint numBytesValid = GetValidNumBytes(offset, numBytes);
            uint startAbsOffs = startRelOffs;
            // flag stays 0 when dirty is false, so the same loop clears the bit.
            byte flag = 0;
            for (uint i = startAbsOffs; startRelOffs + numBytesValid > i; i++)
            {
                if (dirty)
                {
                    flag = (byte) 1;
                }

                HDTUtilities.SetBitsValue(ref m_attributes[i], 0, 0, flag);
            }
        }

        /// <summary>
        /// True if any byte in the range has bit 2 set; the range is clamped at the window end, and
        /// a start outside the window gives false.
        /// </summary>
        public bool IsAccessFailAt(uint offset, uint numBytes)
        {
            if (!IsValidOffset(offset))
            {
                return false;
            }

            uint startRelOffs = offset - m_offset;
            uint numBytesValid = GetValidNumBytes(offset, numBytes);
            uint startAbsOffs = startRelOffs;            
            for (uint i = startAbsOffs; startRelOffs + numBytesValid > i; i++)
            {
                if (HDTUtilities.GetBitsValue(m_attributes[i], 
                    2, 2) > (ulong)0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets or clears bit 2 across the range, with the same all-or-nothing range check as
        /// SetDirtyAt.
        /// </summary>
        public void SetAccessFailAt(uint offset, uint numBytes, bool fail)
        {
            if (numBytes < 1 || !IsValidOffset(offset) || GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }

            uint startRelOffs = offset - m_offset;
            uint numBytesValid = GetValidNumBytes(offset, numBytes);
            uint startAbsOffs = startRelOffs;
            byte flag = 0;
            for (uint i = startAbsOffs; startRelOffs + numBytesValid > i; i++)
            {
                if (fail)
                {
                    flag = (byte)1;
                }

                HDTUtilities.SetBitsValue(ref m_attributes[i], 
                    2, 2, flag);
            }
        }

        /// <summary>
        /// True if any byte in the clamped range has bit 1 set.
        /// </summary>
        public bool IsWrittenAt(uint offset, uint numBytes)
        {
            if (!IsValidOffset(offset))
            {
                return false;
            }

            uint startRelOffs = offset - m_offset;
            uint numBytesValid = GetValidNumBytes(offset, numBytes);
            uint startAbsOffs = startRelOffs;
            for (uint i = startAbsOffs; startRelOffs + numBytesValid > i; i++)
            {
                if (HDTUtilities.GetBitsValue(m_attributes[i], 
                    1, 1) > (ulong)0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With the flag named dirty set to true, clears the range's dirty bits and subtracts
        /// numBytes from m_numDirtyBytes. The state becomes WRITTEN once that count drops below 1,
        /// and bit 1 is then set. With false, only bit 1 is cleared. SetDirtyAt and this method
        /// call each other with false, so neither recurses.
        /// </summary>
        public void SetWrittenAt(uint offset, uint numBytes, bool dirty)
        {
            if (numBytes < 1 || !IsValidOffset(offset) || GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }

            if (dirty)
            {
                SetDirtyAt(offset, numBytes, false);
                m_numDirtyBytes -= numBytes;
                if (m_numDirtyBytes < 1)
                {
                    m_dataState = VALUE_STATUS.WRITTEN;
                }
            }

            uint startRelOffs = offset - m_offset;
            uint numBytesValid = GetValidNumBytes(offset, numBytes);
            uint startAbsOffs = startRelOffs;
            byte flag = 0;
            for (uint i = startAbsOffs; startRelOffs + numBytesValid > i; i++)
            {
                if (dirty)
                {
                    flag = (byte)1;
                }
                HDTUtilities.SetBitsValue(ref m_attributes[i], 
                    1, 1, flag);
            }
        }

        /// <summary>
        /// Builds "memory type/bus type@map type" from the mapping, or an empty string when none is
        /// attached.
        /// </summary>
        public string GetMemType()
        {
            if (m_memMap != null)
            {
                return m_memMap.GetMemoryTypeStr() + "/" + m_memMap.GetBusTypeStr(true) + "@" + m_memMap.GetMemoryMapTypeStr();
            }

            return "";
        }

        /// <summary>
        /// Requires MemMapping to be set, since a null mapping throws NullReferenceException here.
        /// </summary>
        public MemoryMapping.MEMORY_BUS GetMemBus()
        {
            return m_memMap.GetBusType(true);
        }

        /// <summary>
        /// Recounts dirty bytes across the whole window and caches the result in m_numDirtyBytes,
        /// which WriteTarget(ref uint) uses as its byte budget.
        /// </summary>
        public int GetDirtyBytesNum()
        {
            m_numDirtyBytes = 0;
            for (uint i = m_offset; i < m_offset + NumOfBytes; i++)
            {
                if (GetDataState(i) == VALUE_STATUS.DIRTY)
                {
                    m_numDirtyBytes++;
                }
            }
            return (int)m_numDirtyBytes;
        }

        #region ISerializable Members

        /// <summary>
        /// Restores the fields stored by GetObjectData; m_numDirtyBytes and m_dataState are not
        /// serialized, so they take their field initializers, 0 and INITIAL.
        /// </summary>
        public MemoryBuffer(SerializationInfo info, StreamingContext context)
        {
            m_start_address = (UInt64)info.GetValue("m_start_address", typeof(UInt64));
            m_offset = (UInt32)info.GetValue("m_offset", typeof(UInt32));
            m_buffer = info.GetValue("m_buffer", typeof(byte[])) as byte[];
            m_memMap = info.GetValue("m_memMap", typeof(MemoryMapping)) as MemoryMapping;
            m_memDisObj = info.GetValue("m_memDisObj", typeof(MemDisasmObj)) as MemDisasmObj;
            m_attributes = info.GetValue("m_attributes", typeof(byte[])) as byte[];
        }

        /// <summary>
        /// The key names must match those read by the deserialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_start_address", m_start_address);
            info.AddValue("m_offset", m_offset);
            info.AddValue("m_buffer", m_buffer);
            info.AddValue("m_memMap", m_memMap);
            info.AddValue("m_memDisObj", m_memDisObj);
            info.AddValue("m_attributes", m_attributes);
        }

        #endregion
    }
}
