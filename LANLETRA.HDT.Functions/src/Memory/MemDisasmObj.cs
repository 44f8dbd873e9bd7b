using System;
using System.IO;
using System.Collections;
using System.Text;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.OperatingMode;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// Summary description for MemDisasmObj.
	/// </summary>
	[Serializable()]
	public unsafe class MemDisasmObj : DisasmDataObj, ISerializable
	{
		private string m_errorMsg;

		/// <summary>
		/// m_phystype_reg is used to read and write physical type value from/to memory mapping.
		/// </summary>
		public Register m_phystype_reg = null;

		/// <summary>
		/// m_segment is used only when address type is ADDRESS_TYPE.LOGICAL.
		/// </summary>
		protected ulong m_segment = ulong.MaxValue;

		/// <summary>
		/// m_addr_type could be ADDRESS_TYPE.LINEAR, ADDRESS_TYPE.PHYSICAL or ADDRESS_TYPE.LOGICAL
		/// </summary>
		protected ADDRESS_TYPE m_addr_type = ADDRESS_TYPE.PHYSICAL;

		/// <summary>
		/// m_phys_type is used only when address type is ADDRESS_TYPE.LINEAR or ADDRESS_TYPE.LOGICAL
		/// and there's no memory mapping for the start address.
		/// </summary>
		protected ulong m_phys_type = 576;

		/// <summary>
		/// m_start_addr_offset is used memory obj for index mode
		/// Default offset is 0;
		/// </summary>
		protected ulong m_start_addr_offset = 0;

		/// <summary>
		/// The linear address of m_start_address (in case of LINEAR or LOGICAL address)
		/// </summary>
		protected ulong m_start_linear_addr = ulong.MaxValue;

		/// <summary>
		/// if true, phystype register is not neccessary to set because HDT finds the
		/// the phystype automatically for physical addresses.
		/// </summary>
		protected bool m_auto_phystype = false;

		/// <summary>
		/// Segment register could used in index mode (ADDRESS_TYPE is INDEX).
		/// For example, RCX register could be used for index mode.
		/// </summary>
		protected Register m_segment_reg = null;

		/// <summary>
		/// Register that holds segment offset in index mode.
		/// For example RSI register could be used for index mode
		/// </summary>
		protected Register m_seg_offset_reg = null;

		protected ArrayList m_bufferList = new ArrayList();
		protected int m_memBufIdx = 0;

		/// <summary>
		/// Setup memory type registers for memory mapping such as MSR,PCI,etc. to read and write values
		/// to them when requested.
		/// </summary>
		protected bool m_setupMemTypeRegs = true;

		protected MEM_WARNING_CODE m_warningCode = MEM_WARNING_CODE.ACCESS_OK;

		private MemoryBuffer m_lastMemBufSearched = null;

		//=============================================================================================

		#region  Public methods

		/// <summary>Constructor</summary>
		public MemDisasmObj()
			: base()
		{

		}

		public MEM_WARNING_CODE WarningCode
		{
			get { return m_warningCode; }
		}

		public bool SetupMemTypeRegs
		{
			set { m_setupMemTypeRegs = value; }
		}

		public ulong Segment
		{
			get { return m_segment; }
		}

		public ulong Offset
		{
			get { return m_start_addr_offset; }
		}

		public ADDRESS_TYPE AddressType
		{
			get { return m_addr_type; }
		}

		public ulong Phys_Type
		{
			get { return m_phys_type; }
		}

		public Register SegmentReg
		{
			get { return m_segment_reg; }
			set { m_segment_reg = value; }
		}

		public Register SegOffsetReg
		{
			get { return m_seg_offset_reg; }
			set { m_seg_offset_reg = value; }
		}

		public ulong StartLinearAddress
		{
			get { return m_start_linear_addr; }
		}

		public bool AutoPhysType
		{
			get { return m_auto_phystype; }
		}

		public void UpdateInputAttributes(Core core, ulong segment, ulong startAddr, ADDRESS_TYPE addrType,
		                                  uint numBytes, bool autoPhysType, ulong physTypeVal,
		                                  ulong startAddrOffset)
		{
			m_core = core;
			m_segment = segment;
			m_start_address = startAddr;
			m_addr_type = addrType;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
			m_start_addr_offset = startAddrOffset;
                   
		}

		public bool Create(Core core, ulong segment, ulong startAddr, ADDRESS_TYPE addrType, uint numBytes,
		                   bool autoPhysType, ulong physTypeVal, ulong startAddrOffset)
		{
			m_core = core;
			m_segment = segment;
			m_start_address = startAddr;
			m_addr_type = addrType;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
            m_start_addr_offset = startAddrOffset;
			
			return CreateMemBuffers();
		}

		public void Create(Core core, Register segmentReg, Register segOffsetReg, uint numBytes,
		                   bool autoPhysType, ulong physTypeVal, ulong startAddrOffset)
		{
			m_core = core;
			m_segment_reg = segmentReg;
			m_seg_offset_reg = segOffsetReg;
			m_addr_type = ADDRESS_TYPE.INDEX;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
            m_start_addr_offset = startAddrOffset;
		}

		public bool Create()
		{
			return UpdateIndexAddressAndCreate(true);
		}

		protected bool CreateMemBuffers()
		{
			//Avoid reading with 0 bytes.
			if (m_num_bytes < 1)
			{
				m_warningCode = MEM_WARNING_CODE.NUM_BYTES_EQUAL_0;
				return false;
			}
			if (!m_core.DBReadyState)
			{
				m_warningCode = MEM_WARNING_CODE.DBRDY_LOW;
				return false;
			}
			ulong ul_StartAddr = m_start_address;
			ulong ul_AddrAssigned = ul_StartAddr;
			ulong ul_EndAddr = 0;
			ulong ulPhysAddrOut = 0;
			ulong ulPhysAddr = 0;
			ulong ulLinearAddrIn = 0;
			ulong ulLinearAddrOut = 0;
			uint ulBytesRead = 0;
			uint uiNewBytesRead;
			uint uiNumOfBytes = 0;
			uint uiAmountOfBytes = 0;
			MemoryMapping memMapping = null;
			MemoryBuffer memBuffer = null;
			bool refreshRegs = true;

			if (m_bufferList != null && 0 < m_bufferList.Count)
			{
				m_bufferList = new ArrayList();
				m_lastMemBufSearched = null;
				GC.Collect();
			}
			// For PHYSICAL and LINEAR types the start address is taken as the linear address
			// unchanged; LOGICAL and INDEX types go through LogicalToLinear, and a failed
			// conversion stops here with the operating mode's message kept for ErrorMessage.
			if (GetStartLinearAddr(true, ref m_start_linear_addr, ref refreshRegs))
			{
				ulLinearAddrIn = ul_AddrAssigned = m_start_linear_addr;
			}
			else
			{
				m_errorMsg = m_core.OperatingMode.ErrorMsg;
				m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
				return false;
			}
                 
			//if User checked "Auto" get memory typeS (can be more then one type) of the address region (using physical address)
			while ((m_start_linear_addr + m_num_bytes) > ul_AddrAssigned && (m_auto_phystype && (OP_MODE_TYPE.LEGACY_16 >= m_core.OperatingMode.TypeOpMode || ADDRESS_TYPE.PHYSICAL == m_addr_type)))
			{
				//Setup memory registers lists only if needed (it takes time).
				if (m_setupMemTypeRegs)
				{
					MemoryMapping.SetupRegsList(core);
					m_setupMemTypeRegs = false;
				}
				memMapping = MemoryMapping.Create(m_core, ul_AddrAssigned, m_addr_type);
				if (memMapping == null)
				{
					m_warningCode = MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;
					// On a mapping failure the requested length is cut to the bytes already
					// assigned, so callers see how far the range was usable.
					if (uiNumOfBytes != 0)
						m_num_bytes = uiNumOfBytes;

					return false;
				}
				//if the number of bytes is larger than NextMemTypeAddr
				if ((memMapping.NextMemTypeAddr - memMapping.MemPhysAddr) > (m_num_bytes - ulBytesRead))
					uiNumOfBytes = (m_num_bytes - ulBytesRead);
				else
					uiNumOfBytes = (uint)(memMapping.NextMemTypeAddr - memMapping.MemPhysAddr);
                
				if (uiNumOfBytes < uint.MaxValue)
				{
					memBuffer = new MemoryBuffer(ulBytesRead, ul_AddrAssigned, uiNumOfBytes, this);
					memBuffer.MemMapping = memMapping;
					m_bufferList.Add(memBuffer);
				}
				else
				{
					return true; //avoid infinite loop
				}
				ulBytesRead += memBuffer.NumOfBytes;
				// The next pass starts at the next memory-type boundary, so the buffers are
				// contiguous and their offsets are the running total in ulBytesRead.
				ul_AddrAssigned = memMapping.NextMemTypeAddr;
			}
			// PHYSICAL without automatic phys type gets a single buffer over the whole range; the
			// phys type register is written later in ReadTarget and WriteTarget.
			if (ADDRESS_TYPE.PHYSICAL == m_addr_type && (!m_auto_phystype))
			{
				if (uiNumOfBytes < uint.MaxValue)
				{
					memBuffer = new MemoryBuffer(0, ul_StartAddr, m_num_bytes, this);
					m_bufferList.Add(memBuffer);
				}
				else
				{
					return true; //avoid infinite loop
				}
			}
			// Either path above already covers the range, so page-by-page translation is needed
			// only for paged LINEAR, LOGICAL or INDEX access.
			if (m_bufferList.Count > 0) return true;

			// Each pass translates one page: LinearToPhysical returns the last linear address of
			// the page in ulLinearAddrOut and the physical address for ulLinearAddrIn. The second
			// condition ends the loop once the page end reaches the top of the address space.
			while ((ulBytesRead < m_num_bytes) && (ulong.MaxValue > ulLinearAddrOut))
			{
				if (!m_core.OperatingMode.LinearToPhysical(ulLinearAddrIn, ref ulLinearAddrOut, ref ulPhysAddrOut))
				{
					m_errorMsg = m_core.OperatingMode.ErrorMsg;
					m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
					if (ulBytesRead != 0)
						m_num_bytes = ulBytesRead;

					return false;
				}
				refreshRegs = false;

				// Example: a page from linear 0x1F00 ending at 0x1FFF gives 0x100 bytes; if only
				// 0x40 remain of m_num_bytes, the buffer is cut to 0x40.
				if ((uiAmountOfBytes + (uint)(ulLinearAddrOut - ulLinearAddrIn + 1)) <= m_num_bytes)
					uiNumOfBytes = (uint)(ulLinearAddrOut - ulLinearAddrIn + 1);
				else
					uiNumOfBytes = m_num_bytes - uiAmountOfBytes;

				uiAmountOfBytes += uiNumOfBytes;
				// uiNewBytesRead is the total covered from the start linear address up to the end
				// of this page, capped at m_num_bytes; ulBytesRead is set to it at the end of the
				// pass.
				uiNewBytesRead = (uint)(ulLinearAddrOut - m_start_linear_addr + 1);
				uiNewBytesRead = uiNewBytesRead < m_num_bytes ? uiNewBytesRead : m_num_bytes;
				ulPhysAddr = ulPhysAddrOut;
				// ul_EndAddr is the physical address just past this page's part of the range, so
				// the inner loop splits only inside this page.
				ul_EndAddr = uiNewBytesRead - ulBytesRead + ulPhysAddrOut;
				ulLinearAddrIn = ulLinearAddrOut + 1;

				if (m_auto_phystype)
				{
					//if User checked "Auto" get memory type of the address region (using physical address)
					while ((ADDRESS_TYPE.PHYSICAL != m_addr_type) && (OP_MODE_TYPE.LEGACY_16 < m_core.OperatingMode.TypeOpMode) && ul_EndAddr > ulPhysAddr)
					{
						//Setup memory registers lists only if needed (it takes time).
						if (m_setupMemTypeRegs)
						{
							MemoryMapping.SetupRegsList(core);
							m_setupMemTypeRegs = false;
						}
						memMapping = MemoryMapping.Create(m_core, ulPhysAddr, m_addr_type);
						if (memMapping == null)
						{
							m_warningCode = MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;
							if (ulBytesRead != 0) m_num_bytes = ulBytesRead;
							return false;
						}
						// A mapping that reaches past the page end is cut at the page end, so a
						// buffer never spans two pages whose physical addresses may not be
						// adjacent.
						if (memMapping.NextMemTypeAddr >= ul_EndAddr) 
							memMapping.NextMemTypeOffset = (uint)(ul_EndAddr - memMapping.MemPhysAddr);

						uint mapNumOfBytes = (uint)(memMapping.NextMemTypeAddr - memMapping.MemPhysAddr);

						if (mapNumOfBytes < uint.MaxValue)
						{
							memBuffer = new MemoryBuffer(ulBytesRead, ulPhysAddr, mapNumOfBytes, this);
							memBuffer.MemMapping = memMapping;
							m_bufferList.Add(memBuffer);
						}
						else
						{
							return true; //avoid infinite loop
						}
						ulBytesRead += mapNumOfBytes;
						// Inside a page the physical addresses are contiguous, so the next mapping
						// starts at this one's type boundary.
						ulPhysAddr = memMapping.NextMemTypeAddr;
					}
				}
				else
				{
					if (uiNumOfBytes < uint.MaxValue)
					{
						memBuffer = new MemoryBuffer(ulBytesRead, ulPhysAddr, uiNumOfBytes, this);
						m_bufferList.Add(memBuffer);
					}
					else
					{
						return true; //avoid infinite loop
					}
				}
				// This resets ulBytesRead to the page total, so it stays in step with the page end
				// and not with the sum of the inner buffers.
				ulBytesRead = uiNewBytesRead;
			} // while ...

			// Translation can succeed and still yield no buffer, so an empty list is reported as
			// an invalid address and not as success.
			if (m_bufferList.Count < 1) //There may be no valid memory
			{
				m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
				m_errorMsg = "Invalid address";
				return false;
			}
			else
			{
				m_warningCode = MEM_WARNING_CODE.ACCESS_OK;
				return true;
			}
		}

		/// <summary>
		/// Merges neighbours only when memory type, bus type and address range all line up; idx is
		/// not advanced after a merge, so a run of three or more buffers collapses into one. Every
		/// buffer must have a MemMapping here.
		/// </summary>
		protected void CombineMemoryBuffer()
		{
			//Combine adjacent buffers which have the same memory type and same bus type
			int idx = 0;
			while (idx < m_bufferList.Count - 1)
				if ((((MemoryBuffer)m_bufferList[idx]).MemMapping.GetMemoryType() == ((MemoryBuffer)m_bufferList[idx + 1]).MemMapping.GetMemoryType()) &&
				    ((((MemoryBuffer)m_bufferList[idx]).MemMapping.GetBusType(true) == ((MemoryBuffer)m_bufferList[idx + 1]).MemMapping.GetBusType(true))) &&
				    (((MemoryBuffer)m_bufferList[idx]).StartAddress + ((MemoryBuffer)m_bufferList[idx]).NumOfBytes == ((MemoryBuffer)m_bufferList[idx + 1]).StartAddress))
				{
					((MemoryBuffer)m_bufferList[idx]).Create(((MemoryBuffer)m_bufferList[idx]).Offset, ((MemoryBuffer)m_bufferList[idx]).StartAddress,
					                                               ((MemoryBuffer)m_bufferList[idx]).NumOfBytes + ((MemoryBuffer)m_bufferList[idx + 1]).NumOfBytes, this);
					m_bufferList.RemoveAt(idx + 1);
				}
				else
				{
					idx++;
				}
		}

		/// <summary>
		/// This method can be used for editing and writing memory even if the corresponding physical address doesn't exist.
		/// Use CreateMemBuffers to create busffers with valid or available address (otherwise this method will fial to create a dummy buffer).
		/// Note that MemBufer.ReadTarget isn't supported for dummy bufers.
		/// </summary>
		/// <param name="numBytes"></param>
		/// <remarks>
		/// The caller code is responsible for freeing this buffer.  See UCodeCommands::WriteUCode
		/// for an example.
		/// </remarks>
		public void CreateDummyBuffer(UInt32 numBytes)
		{
			// The dummy buffer starts at m_start_address with no memory mapping and takes the
			// place of every buffer built earlier.
			m_bufferList.Clear();
			m_num_bytes = numBytes;
			m_bufferList.Add(new MemoryBuffer(0, m_start_address, m_num_bytes,this));
		}

		//=================      virtual methods
		public override ulong PhysicalAddress(uint offset)
		{
			foreach (MemoryBuffer memBuffer in m_bufferList)
				if (memBuffer.IsValidOffset(offset))
					return memBuffer.PhysicalAddress(offset);

			return ulong.MaxValue;
		}

		/// <summary>
		/// Set and updates m_ulLinearAddr if linear address isn't 0 and it is LINEAR address type
		/// or it isn't 0 and num of bytes to read is non-zero.
		///
		/// If there's a change in index address type, m_ulSegment and m_start_address members are updated
		/// (return true means refresh is needed).
		/// </summary>
		/// <param name="updateLinStAddr"></param>
		/// <param name="qwLinAddr"></param>
		/// <param name="refreshRegs"></param>
		/// <returns></returns>
		protected bool GetStartLinearAddr(bool updateLinStAddr, ref ulong qwLinAddr, ref bool refreshRegs)
		{
			// refreshRegs is set to true only when a logical to linear conversion really ran.
			refreshRegs = false;
			if (ADDRESS_TYPE.LOGICAL != m_addr_type && ADDRESS_TYPE.INDEX != m_addr_type)
			{
				//update linear address only if:
				qwLinAddr = m_start_address;
			}
			else
			{
				// With no bytes requested, or when no update is asked for, the cached linear start
				// address is returned without any conversion.
				if (0 < m_num_bytes && updateLinStAddr)
				{
					refreshRegs = true;
					return m_core.OperatingMode.LogicalToLinear(m_segment, m_start_address, ref qwLinAddr);
				}
				else
				{
					//otherwise:
					qwLinAddr = m_start_linear_addr;
				}
			}
			return true;
		}

		public void GetPageInfo(out ushort pageSize, out ushort physAddrLen)
		{
			// Physical addresses are not paged, so both values are reported as 0.
			if (ADDRESS_TYPE.PHYSICAL == AddressType)
			{
				pageSize = 0;
				physAddrLen = 0;
				return;
			}
			m_core.OperatingMode.GetPageInfo(out pageSize, out physAddrLen);
		}

		public string GetMemType(uint offset)
		{
			foreach (MemoryBuffer memBuffer in m_bufferList)
				if (memBuffer.IsValidOffset(offset))
					return memBuffer.GetMemType();

			return "Invalid";
		}

		public MemoryMapping.MEMORY_BUS GetMemBus(uint offset)
		{
			foreach (MemoryBuffer memBuffer in m_bufferList)
				if (memBuffer.IsValidOffset(offset))
					return memBuffer.GetMemBus();

			return MemoryMapping.MEMORY_BUS.INVALID_MEMORYBUS;
		}

		public override byte[] GetMemBytes(uint offset, uint numBytes)
		{
			//The current offset for all of the buffers (relative to m_start_addr)
			if (offset >= m_num_bytes || m_bufferList.Count < 1)
				return null;

			byte[] data = new byte[(numBytes <= (m_num_bytes - offset)) ? numBytes : NumOfBytes - offset];
			uint curOffset = offset;		//Offset for each buffer
			uint bytesLeftToRead = numBytes;
			uint bytesRead;
			// The buffers are walked in offset order. Each buffer copies only the part of the
			// request it covers, and curOffset - offset is where in data that part goes.
			foreach (MemoryBuffer memBuffer in m_bufferList)
			{
				if (1 > bytesLeftToRead)
					break;
				bytesRead = memBuffer.GetMemBytes(curOffset, data, curOffset - offset, bytesLeftToRead);
				curOffset += bytesRead;
				bytesLeftToRead -= bytesRead;
			}
			return data;
		}

		/// <summary>
		/// Binary search the mem buffer that contains the specified offset
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		public MemoryBuffer GetMemoryBuffer(uint offset)
		{
			MemoryBuffer memBuf = null;
			// The last buffer found is checked first, because callers such as GetDataState ask for
			// consecutive offsets that usually fall in the same buffer.
			if (null != m_lastMemBufSearched && m_lastMemBufSearched.IsValidOffset(offset))
				memBuf = m_lastMemBufSearched;
			else
			{
				// The binary search depends on m_bufferList being ordered by offset with no
				// overlap, as CreateMemBuffers builds it.
				int min = 0;
				int max = m_bufferList.Count - 1;
				while (min <= max)
				{
					int mid = (min + max) / 2;
					MemoryBuffer mB = (MemoryBuffer)m_bufferList[mid];
					if (mB.IsValidOffset(offset))
					{
						memBuf = mB;
						m_lastMemBufSearched = mB;
						break;
					}
					else if (offset < mB.Offset)
						max = mid - 1;
					else
						min = mid + 1;
				}
			}
			return memBuf;
		}

		public override byte GetMemByte(uint offset)
		{
			// 0xff is returned when no buffer covers the offset.
			byte b = 0xff;
			if (offset >= m_num_bytes || m_bufferList.Count < 1)
				return b;

			foreach (MemoryBuffer memBuffer in m_bufferList)
				if (memBuffer.GetMemByte(offset, ref b) > 0)
					break;

			return b;
		}

		/// <summary>
		/// Returns how many bytes were stored; bytes past the last buffer are not counted.
		/// </summary>
		public override uint SetMemBytes(uint offset, byte[] memBytes, bool setDirty)
		{
			uint curOffset = offset;		//Offset for each buffer
			uint bytesLeftToSet = (uint)memBytes.Length;
			uint bytesSet;

			foreach (MemoryBuffer memBuffer in m_bufferList)
			{
				if (1 > bytesLeftToSet)
					break;
				bytesSet = memBuffer.SetMemBytes(curOffset, memBytes, curOffset - offset, bytesLeftToSet, setDirty);
				curOffset += bytesSet;
				bytesLeftToSet -= bytesSet;
			}
			return (uint)memBytes.Length - bytesLeftToSet;
		}

		public override uint SetMemByte(uint offset, byte memByte)
		{
			uint setBytes = 0;

			foreach (MemoryBuffer memBuffer in m_bufferList)
				if (0 < (setBytes = memBuffer.SetMemByte(offset, memByte)))
					break;

			return setBytes;
		}

		/// <summary>
		/// A DBRDY low state is kept apart from other register faults because ErrorMessage reports
		/// it as the target not being in HDT mode.
		/// </summary>
		protected void UpdateWarningCode(Register reg)
		{
			if (REG_WARNING_CODE.DBRDY_LOW == reg.WarningCode)
				m_warningCode = MEM_WARNING_CODE.DBRDY_LOW;
			else if (REG_WARNING_CODE.ACCESS_OK != reg.WarningCode)
				m_warningCode = MEM_WARNING_CODE.REG_ERROR;
		}

		/// <summary>
		/// For INDEX addressing the segment and offset registers are read again, and the start
		/// address follows the offset register plus m_start_addr_offset. The buffers are rebuilt
		/// only when forceCreate is true, even if the address has changed.
		/// </summary>
		public bool UpdateIndexAddressAndCreate(bool forceCreate)
		{
			bool status = true;
			//For Logical or Index address types check if it's necessary 
			//to change the address by refreshing registers.
			if (null != m_segment_reg && null != m_seg_offset_reg)
			{
				status = m_segment_reg.ReadTarget();
				if (!status)
				{
					UpdateWarningCode(m_segment_reg);
					// A failed register read returns before anything is rebuilt, so the old
					// buffers and addresses stay as they were.
					return status;
				}
				status = m_seg_offset_reg.ReadTarget();
				if (!status)
				{
					UpdateWarningCode(m_seg_offset_reg);
					return status;
				}
				// m_start_address includes m_start_addr_offset, so with a nonzero offset this
				// comparison does not match and the address is recomputed on every call.
				if (m_segment != m_segment_reg.Value || m_start_address != m_seg_offset_reg.Value)
				{
					m_segment = m_segment_reg.Value;
					m_start_address = m_seg_offset_reg.Value + m_start_addr_offset;

				}
			}
			if (forceCreate) status = CreateMemBuffers();
			return status;
		}

		///<summary>
		///Read memory target (from the entire buffer/s containing this block of memory)
		///</summary>
		public override bool ReadTarget()
		{
			bool status = false;

			// false keeps the buffers already built; only INDEX register values are refreshed
			// here.
			status = UpdateIndexAddressAndCreate(false);
			//Set phys_type, if it hasn't been automatically performed by create memory buffers.
			if (status && m_bufferList.Count > 0 && !m_auto_phystype)
			{
				MemoryBuffer memBuf = (MemoryBuffer)m_bufferList[0];
				status = m_phystype_reg.ReadTarget();
				if (!status)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
				m_warningCode = memBuf.WritePhysType(m_phystype_reg, m_phys_type);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}
			uint bytesRead = 0, totalNumOfReadBytes = 0;

			foreach (MemoryBuffer memBuf in m_bufferList)
			{
				if (!status)
					break;

				m_warningCode = memBuf.ReadTarget(ref bytesRead);
				totalNumOfReadBytes += bytesRead;
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					// After a partial read m_num_bytes shrinks to the bytes actually read, so
					// later calls see only valid data.
					if (totalNumOfReadBytes > 0) m_num_bytes = totalNumOfReadBytes;

					return false;
				}
			}
			if (totalNumOfReadBytes > 0) m_num_bytes = totalNumOfReadBytes;

			return status;
		}

		/// <summary>
		/// Read memory target (from the entire buffer/s containing this block of memory)
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="numBytes"></param>
		/// <returns></returns>
		protected bool ReadTarget(uint offset, ref uint numBytes)
		{
			//Numbytes -> #of bytes read
			if (m_bufferList.Count < 1 || m_memBufIdx >= m_bufferList.Count)
				return false;

			MemoryBuffer memBuf;
			uint curOffset = offset;
			uint bytesLeftToRead = numBytes;

			//Initialization
			numBytes = 0;
			int i;
			for (i = m_memBufIdx; i < m_bufferList.Count; i++)
			{
				memBuf = (MemoryBuffer)m_bufferList[i];

				uint bytesRead = bytesLeftToRead;
				m_warningCode = memBuf.ReadTarget(curOffset, ref bytesRead);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode) //something's going wrong
				{
					UpdateWarningCode(m_phystype_reg);
					numBytes += bytesRead;
					return false;
				}
				else if (bytesRead > 0)
				{
					bytesLeftToRead -= bytesRead;
					numBytes += bytesRead;
				}

				if (0 == bytesLeftToRead) break;

				curOffset += bytesRead;

			} //for
			m_memBufIdx = i;
			return true;
		}

		/// <summary>
		/// WriteTarget all memory data buffers (all of the buffers containing this block of memory).
		/// </summary>
		/// <returns></returns>
		public override bool WriteTarget()
		{
			// The result is not used here.
			GetDirtyBytesNum();
			// The phys type register is read before any write, in automatic mode as well.
			if (!m_phystype_reg.ReadTarget())
			{
				UpdateWarningCode(m_phystype_reg);
				return false;
			}
			if (!m_auto_phystype)
			{
				if (m_bufferList.Count < 1)
					return false;
				MemoryBuffer memBuf = (MemoryBuffer)m_bufferList[0];
				m_warningCode = memBuf.WritePhysType(m_phystype_reg, m_phys_type);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}
			uint numBytes = 0;
			//WriteTarget all of the buffers that their data state is Dirty
			foreach (MemoryBuffer memBuf in m_bufferList)
			{
				// Each buffer decides for itself whether it has dirty bytes to write; the first
				// failure stops the remaining buffers from being written.
				if (MEM_WARNING_CODE.ACCESS_OK != (m_warningCode = memBuf.WriteTarget(ref numBytes)))
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}
			return true;
		}

		protected int GetDirtyBytesNum()
		{
			int num = 0;
			foreach (MemoryBuffer memBuf in m_bufferList)
				num += memBuf.GetDirtyBytesNum();
			return num;
		}

		/// <summary>
		/// Writes dirty buffers from m_memBufIdx onward until numDirtyBytes have been written. Once
		/// a buffer reports an error after writing some bytes, status is passed as false to the
		/// later buffers. The method returns false once such an error occurred.
		/// </summary>
		protected bool WriteTarget(uint offset, uint numDirtyBytes)
		{
			bool status = true;
			uint dirtyBytesWritten = 0;
			MEM_WARNING_CODE res = MEM_WARNING_CODE.ACCESS_OK;
			//WriteTarget all of the buffers that their data state is Dirty
			int i;
			for (i = m_memBufIdx; i < m_bufferList.Count; i++)
			{
				MemoryBuffer memBuf = (MemoryBuffer)m_bufferList[i];
				if (VALUE_STATUS.DIRTY == memBuf.DataState)
				{
					uint numBytes = numDirtyBytes - dirtyBytesWritten;
					res = memBuf.WriteTarget(ref offset, status, ref numBytes);
					if (MEM_WARNING_CODE.ACCESS_OK != res && numBytes > 0) status = false;
					dirtyBytesWritten += numBytes;
					offset += numBytes;
					if (dirtyBytesWritten >= numDirtyBytes) break;
				}
			}
			m_memBufIdx = i;
			return status;
		}

		public override VALUE_STATUS GetDataState(uint offset, uint numBytes)
		{
			// Resets the buffer cursor used by the indexed ReadTarget and WriteTarget overloads.
			m_memBufIdx = 0;
			VALUE_STATUS dataState = VALUE_STATUS.REFRESHED;
			MemoryBuffer curMemBuf = null;
			// Stops at the first dirty byte, because DIRTY outranks every other state; any other
			// non-REFRESHED state found along the way is kept unless a later one replaces it.
			for (uint j = offset; j < offset + numBytes && VALUE_STATUS.DIRTY != dataState; j++)
			{
				curMemBuf = GetMemoryBuffer(j);
				if (null == curMemBuf)
					break;
				VALUE_STATUS ds = curMemBuf.GetDataState(j);
				if (VALUE_STATUS.REFRESHED != ds)
					dataState = ds;
			}
			return dataState;
		}

		/// <summary>
		/// Returns an array list of disasm strings
		/// Assumes that the buffer has been read already. This generates strings from
		/// the entire memory block.
		/// To get full length of disassembly buffer check DISASM::GetLength()
		/// If max length wasn't specifed in disasmBuff then full length is returned otherwise truncated
		/// remaining bytes.
		/// </summary>
		/// <param name="size"></param>
		public ArrayList GetDisasmMnemonics(CODE_SIZE size)
		{
			ArrayList mnemonics = new ArrayList();
			DISASM disasmBuff = new DISASM();
			ulong ulCurPos = StartAddress;
			uint uiOffset = 0;

			string bytes = "", instruction = "";
			StringBuilder strBuilder;

			// The bytes are also packed one character per byte into data_string.
			StringBuilder dataBuilder = new StringBuilder("", (int)NumOfBytes * 2 + 256);
			byte[] rawData = GetMemBytes(0, NumOfBytes);
			for (int i = 0; i < NumOfBytes; i++)
				dataBuilder.Append(Convert.ToChar(rawData[i]));

			string data_string = dataBuilder.ToString();

			// Sets the disassembler mode: 16-bit clears both flags, 32-bit sets the D bit, and
			// 64-bit sets long mode only. Any other size leaves the DISASM defaults.
			if (CODE_SIZE.CODESIZE_16 == size)
			{
				disasmBuff.SetDbit(false);
				disasmBuff.SetLongMode(false);
			}
			else if (CODE_SIZE.CODESIZE_32 == size)
			{
				disasmBuff.SetDbit(true);
				disasmBuff.SetLongMode(false);
			}
			else if (CODE_SIZE.CODESIZE_64 == size)
			{
				disasmBuff.SetDbit(false);
				disasmBuff.SetLongMode(true);
			}

			while (uiOffset < NumOfBytes)
			{
				instruction = "";
				string instr;
				string ptrType = "";

				strBuilder = new StringBuilder("", 4096);
				//Disasm
				instr = disasmBuff.Disassemble(GetMemBytes(uiOffset, NumOfBytes - uiOffset), ulCurPos + uiOffset);
				// The hex dump stops at rawData's end, so an instruction that claims to run past
				// the block shows only the bytes that exist.
				for (int i = (int)uiOffset; i < disasmBuff.GetLength() + (int)uiOffset && i < rawData.Length; i++)
				{
					strBuilder.AppendFormat("{0:x2} ", rawData[i]);
				}
				bytes = strBuilder.ToString();
				// The byte column is padded to 35 characters so the mnemonics line up.
				bytes = bytes.PadRight(35, ' ').ToUpper();
				if (instr.ToString().Length > 0)
					instruction = instr.ToString();
				else
					instruction = "???";
				//for m_addr_type == ADDRESS_TYPE.LOGICAL or m_addr_type == ADDRESS_TYPE.INDEX use segment
				if (m_addr_type == ADDRESS_TYPE.LOGICAL || m_addr_type == ADDRESS_TYPE.INDEX)
					ptrType = string.Format("{0:x4}", Segment) + ":";
				else
					ptrType = "";
				strBuilder.Remove(0, strBuilder.Length);
				strBuilder.Append(ptrType.ToUpper());
				strBuilder.AppendFormat("{0:X16}", ulCurPos + uiOffset);
				strBuilder.Append("\t");
				strBuilder.Append(bytes);
				strBuilder.Append(instruction);
				mnemonics.Add(strBuilder.ToString());
				//Increment the offset the appropriate number of bytes, to get 
				//the next disasmbuffer
				uiOffset += (uint)disasmBuff.GetLength();
			}
			return mnemonics;
		}

		public string GetPerlCodeRefresh()
		{
			string perlCode = "";
			uint writeSize = 0;
			//You have to write perl code to get all valid bytes from the memory object
			for (uint byteIdx = 0; byteIdx < m_num_bytes; )
			{
				// The physical address is looked up for each chunk, so a chunk that crosses a page
				// or buffer edge uses its first byte's address.
				string physAddr = string.Format("0x{0:X16}", PhysicalAddress(byteIdx));

				if (byteIdx + 4 <= m_num_bytes)
					writeSize = 4;
				else if (byteIdx + 2 <= m_num_bytes)
					writeSize = 2;
				else if (byteIdx + 1 <= m_num_bytes)
					writeSize = 1;
				
				perlCode += "# Begin reading at physical address " + physAddr + Environment.NewLine;
				perlCode += "$retStatus=0;" + Environment.NewLine;
				//Clear buffer for reading (else the next read will append data to the first)
				perlCode += "$Val_offset" + string.Format("{0:d}", byteIdx) + "=hdtPerl::newqw '" + string.Format("{0:X16}" , 0) + "';" + Environment.NewLine;
				perlCode += "$address=hdtPerl::newqw '" + physAddr + "';" + Environment.NewLine;
				perlCode += string.Format("$retStatus = hdtPerl::read_memory64 $address, {0:d}, $Val_offset" + string.Format("{0:d}", byteIdx) + ";" + Environment.NewLine, writeSize * 8, byteIdx);
				perlCode += "# End reading at physical address " + physAddr + Environment.NewLine;
				perlCode += Environment.NewLine;

				byteIdx += writeSize;
			}

			return perlCode;
		}

		public string GetPerlCodeWriteChanges()
		{
			string perlCode = "";
			uint offset = 0;
			// dirtyBytesCnt is the total over all buffers; dirtyBytesLeft starts from it for every
			// buffer and is then set by GetDirtyBytes to the next dirty run.
			uint dirtyBytesCnt = (uint)GetDirtyBytesNum();

			for (int memBufIdx = 0; memBufIdx < m_bufferList.Count; memBufIdx ++)
			{
				uint dirtyBytesLeft = dirtyBytesCnt;
				MemoryBuffer memBuf = (MemoryBuffer)m_bufferList[memBufIdx];
				if (null != memBuf && VALUE_STATUS.DIRTY == memBuf.DataState)
				{
					offset = memBuf.Offset;
					while (offset < memBuf.Offset + memBuf.NumOfBytes)
					{
						// GetDirtyBytes moves offset to the start of the next dirty run and sets
						// dirtyBytesLeft to its length; 0 means the buffer has no more dirty
						// bytes.
						memBuf.GetDirtyBytes(ref offset, ref dirtyBytesLeft);
						if (dirtyBytesLeft == 0) break;
						uint end = offset + dirtyBytesLeft - 1;
						//Get chunk of dirty bytes and format it to perl code, find dirty byte size to write to memory :
						uint writeSize = 0;
						uint tmpOffset = offset;
						while (tmpOffset <= end)
						{
							//Use a 4 byte write if possible, else 2 bytes, else 1 byte
							if (tmpOffset + 4 <= end + 1)
								writeSize = 4;
							else if (tmpOffset + 2 <= end + 1)
								writeSize = 2;
							else if (tmpOffset + 1 <= end + 1)
								writeSize = 1;

							//Create perl code for writing to memory
							//Convert from byte array to ulong and change to hex string
							byte[] data = GetMemBytes(tmpOffset, writeSize);
							// The chunk bytes become one value that is written as a single
							// write_memory64 of writeSize * 8 bits.
							ulong value = HDTUtilities.ConvertByteArrayToUlong(data);
							string physAddr = string.Format("0x{0:X16}", PhysicalAddress(tmpOffset));
							perlCode += "# Begin writing at physical address " + physAddr + Environment.NewLine;
							perlCode += "$retStatus=0;" + Environment.NewLine;
							perlCode += "$address=hdtPerl::newqw '" + physAddr + "';" + Environment.NewLine;
							perlCode += "$value=hdtPerl::newqw '" + string.Format("0x{0:X16}", value) + "';" + Environment.NewLine;
							perlCode += string.Format("$retStatus = hdtPerl::write_memory64 $address, {0:d}, $value;" + Environment.NewLine, writeSize * 8);
							perlCode += "# End writing at physical address " + physAddr + Environment.NewLine;
							perlCode += Environment.NewLine;

							//Increment offset in preparation for next chunk
							tmpOffset += writeSize;
						}
						offset += dirtyBytesLeft;
						dirtyBytesCnt -= dirtyBytesLeft;
					}	//while (offset < offset + memBuf.NumOfBytes)
				}	//if dirty
			}
			return perlCode;
		}
		
		//--------------------------

		private InstructionNode GetCurrentInstruction(Core core, ref Register rIPReg)
		{
			Register segmentReg = core.RegisterArray.RegByID("200000000E1");
			rIPReg = core.RegisterArray.RegByID("10000000009");
			Create(core, segmentReg, rIPReg, 32, true, 0, 0);
			// Create with registers does not build buffers, so they are built here from the
			// current register values.
			UpdateIndexAddressAndCreate(true);
			if (!ReadTarget())
				return null;

			// The code size is taken from the mode's maximum linear address width in bits.
			ArrayList nodes = GenerateDisasmInstructions(0,
				(CODE_SIZE)core.OperatingMode.MaxLinearAddrWidthInBits);
			if (null != nodes && nodes.Count > 0 && nodes[0] is InstructionNode)
				return nodes[0] as InstructionNode;
			return null;
		}

		public bool SkipCurrentInstruction(Core core)
		{
			Register refr = null;
			InstructionNode inodePos = GetCurrentInstruction(core, ref refr);
			if (null != inodePos && null != refr)
			{
				//Change the RIP to point to the next instruction
				refr.Value += (ulong)inodePos.OpCodesSize;
				return refr.WriteTarget();
			}
			return false;
		}

		public bool ReplaceCurrentInstrWithNOPs(Core core)
		{
			Register refr = null;
			InstructionNode inodePos = GetCurrentInstruction(core, ref refr);
			if (null != inodePos && null != refr)
			{
				//Replace the current instruction with NOPs
				byte[] newNopBytes = new byte[inodePos.OpCodesSize];
				byte NOPByte = 0x90;
				for (int i = 0; i < newNopBytes.Length; i++)
				{
					newNopBytes.SetValue(NOPByte, i);
				}
				// The bytes are marked dirty so that WriteTarget sends them to the target.
				inodePos.DisasmDataObj.SetMemBytes(inodePos.Offset, newNopBytes, true);
				return inodePos.DisasmDataObj.WriteTarget();
			}
			return false;
		}

		#endregion

		#region Public Properties

		public string ErrorMessage
		{
			get
			{
				switch (m_warningCode)
				{
					case MEM_WARNING_CODE.ACCESS_OK: return "No error.";
					case MEM_WARNING_CODE.ACCESS_ERROR: return "Memory Access Error!";
					case MEM_WARNING_CODE.ADDR_CONVERSION_ERROR: return "Address Conversion Error: " + m_errorMsg;
					case MEM_WARNING_CODE.DBRDY_LOW: return "The target is not in HDT mode!";
					case MEM_WARNING_CODE.MEMORY_MAPPING_ERROR: return "Memory Type Error!";
					case MEM_WARNING_CODE.NULL_PHYSTYPE_REG: return "PhysType register object is null so PhysType value wasn't set for memory access.";
					case MEM_WARNING_CODE.NUM_BYTES_EQUAL_0: return "Number of bytes is 0. Set number of bytes and try again.";
					// Register faults are checked in a fixed order: segment register, then offset
					// register, then the phys type register. The first one with a known code
					// decides the message.
					case MEM_WARNING_CODE.REG_ERROR:
						//Check warning codes for assigned registers
						if (null != m_segment_reg)
						{
							if (REG_WARNING_CODE.INVALID_ACCESS_RO == m_segment_reg.WarningCode) return "Invalid register access. Register " + m_segment_reg.Name + " is read only";
							else if (REG_WARNING_CODE.INVALID_ACCESS_WO == m_segment_reg.WarningCode) return "Invalid register access. Register " + m_segment_reg.Name + " is write only";
							else if (REG_WARNING_CODE.ACCESS_ERROR == m_segment_reg.WarningCode) return "Register " + m_segment_reg.Name + " access error.";
						}
						if (null != m_seg_offset_reg)
						{
							if (REG_WARNING_CODE.INVALID_ACCESS_RO == m_seg_offset_reg.WarningCode) return "Invalid register access. Register " + m_seg_offset_reg.Name + " is read only";
							else if (REG_WARNING_CODE.INVALID_ACCESS_WO == m_seg_offset_reg.WarningCode) return "Invalid register access. Register " + m_seg_offset_reg.Name + " is write only";
							else if (REG_WARNING_CODE.ACCESS_ERROR == m_seg_offset_reg.WarningCode) return "Register " + m_seg_offset_reg.Name + " access error.";
						}
						if (null != m_phystype_reg)
						{
							if (REG_WARNING_CODE.INVALID_ACCESS_RO == m_phystype_reg.WarningCode) return "Invalid register access. Register " + m_phystype_reg.Name + " is read only";
							else if (REG_WARNING_CODE.INVALID_ACCESS_WO == m_phystype_reg.WarningCode) return "Invalid register access. Register " + m_phystype_reg.Name + " is write only";
							else if (REG_WARNING_CODE.ACCESS_ERROR == m_phystype_reg.WarningCode) return "Register " + m_phystype_reg.Name + " access error.";
						}
						return "Register error!";
						default : return "Unknown error!";
				}
			}
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// All fields are first reset to their declared defaults, because this constructor does not
		/// run the field initialisers' logic again for restored data.
		/// </summary>
		public MemDisasmObj(SerializationInfo info, StreamingContext context)
			: base()
		{
			//init. values
			m_phystype_reg = null;
			m_segment = ulong.MaxValue;
			m_addr_type = ADDRESS_TYPE.PHYSICAL;
			m_phys_type = 576;
			m_start_addr_offset = 0;
			m_start_linear_addr = ulong.MaxValue;
			m_auto_phystype = false;
			m_segment_reg = null;
			m_seg_offset_reg = null;
			m_bufferList = new ArrayList();
			m_memBufIdx = 0;
			m_setupMemTypeRegs = true;
            m_warningCode = MEM_WARNING_CODE.ACCESS_OK;
			m_lastMemBufSearched = null;

			//start
			int nodeIndex = (int)info.GetValue("node index", typeof(int));
			int coreIndex = (int)info.GetValue("core index", typeof(int));
			// The core is found again by node and core index in the current platform; this throws
			// if the indexes were never saved.
			base.m_core = Platform.Current[nodeIndex, coreIndex];

			base.m_start_address = (ulong)info.GetValue("m_start_address", typeof(ulong));
			m_segment = (ulong)info.GetValue("m_segment", typeof(ulong));
			m_addr_type = (ADDRESS_TYPE)info.GetValue("m_addr_type", typeof(ADDRESS_TYPE));
			base.m_num_bytes = (uint)info.GetValue("m_num_bytes", typeof(uint));
			m_phys_type = (ulong)info.GetValue("m_phys_type", typeof(ulong));
			m_start_addr_offset = (ulong)info.GetValue("m_start_addr_offset", typeof(ulong));
			m_start_linear_addr = (ulong)info.GetValue("m_start_linear_addr", typeof(ulong));
			m_auto_phystype = (bool)info.GetValue("m_auto_phystype", typeof(bool));
			
			object regPhysType = info.GetValue("m_phystype_reg", typeof(Register));
			if (null != regPhysType)
			{
				// Registers are not used as deserialized; the live register with the same ID is
				// looked up on the restored core, so reads and writes reach the target.
				string regPhysTypeID = (regPhysType as Register).ID;
				if (null != base.m_core)
				{
					m_phystype_reg = base.m_core.RegisterArray.RegByID(regPhysTypeID);
				}
			}
			object regSegment = info.GetValue("m_segment_reg", typeof(Register));
			object regSegOffset = info.GetValue("m_seg_offset_reg", typeof(Register));
			// Index registers are restored only as a pair, matching UpdateIndexAddressAndCreate,
			// which needs both of them.
			if (null != regSegment && null != regSegOffset)
			{
				string regSegmentID = (regSegment as Register).ID;
				string regSegOffsetID = (regSegOffset as Register).ID;
				if (null != base.m_core)
				{
					m_segment_reg = base.m_core.RegisterArray.RegByID(regSegmentID);
					m_seg_offset_reg = base.m_core.RegisterArray.RegByID(regSegOffsetID);
				}
			}
			m_bufferList = info.GetValue("m_bufferList", typeof(System.Collections.ArrayList)) as System.Collections.ArrayList;
			base.m_disasmInstrList = info.GetValue("m_disasmInstrList", typeof(System.Collections.ArrayList)) as System.Collections.ArrayList;
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The core is stored as its position in Platform.Current. A core that is not found
			// there leaves the indexes out, and deserializing then fails.
			if (null != base.m_core)
			{
				for (int i = 0; i < Platform.Current.Count; i++)
				{
					for (int j = 0; j < Platform.Current[i].Count; j++)
					{
						if (Platform.Current[i, j] == base.m_core)
						{
							info.AddValue("node index", i);
							info.AddValue("core index", j);
						}
					}
				}
			}
			info.AddValue("m_start_address", m_start_address);
			info.AddValue("m_segment", m_segment);
			info.AddValue("m_addr_type", m_addr_type);
			info.AddValue("m_num_bytes", base.m_num_bytes);
			info.AddValue("m_phys_type", m_phys_type);
			info.AddValue("m_start_addr_offset", m_start_addr_offset);
			info.AddValue("m_start_linear_addr", m_start_linear_addr);
			info.AddValue("m_auto_phystype", m_auto_phystype);
			info.AddValue("m_phystype_reg", this.m_phystype_reg);
			info.AddValue("m_segment_reg", this.m_segment_reg);
			info.AddValue("m_seg_offset_reg", this.m_seg_offset_reg);
			info.AddValue("m_bufferList", this.m_bufferList);
			info.AddValue("m_disasmInstrList", this.m_disasmInstrList);
		}
		#endregion
	}
}
