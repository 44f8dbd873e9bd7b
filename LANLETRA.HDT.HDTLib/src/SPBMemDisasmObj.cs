using System;
using System.Collections;
using LANLETRA.HDT.Functions.Memory;
using System.Runtime.Serialization;
using FormsCom = System.Windows.Forms.Application;
namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// This is the memory disassembly class with Smart Progress Bar support 
    /// by adding functionalities in MemDisasmObj/MemoryObj base classes.
    /// </summary>
    [Serializable()]
    public class SPBMemDisasmObj : MemDisasmObj
    {
        /// <summary>
        /// The following may be necessary if we have memory chunk cross the block alignment boundary
        /// </summary>
        [field: NonSerialized]     // delegate is not serializable !!!
        public event MemBlockReadDelegate OnMemBlockRead;
        public delegate void MemBlockReadDelegate(object sender, 
                                                    UInt32 offset, 
                                                    UInt32 numBytes);

        private const UInt32 NUM_BYTES_BOUNDARY = 1048576;  // 1MB 
        private const UInt32 CHUNK_DISASM_NUM_BYTES = 4608;  // 4.5KB  
        
        // support for SPB 
        private UInt32 m_spbWorkIncrement = 4096;
        private UInt32 m_spbWriteWorkIncrement = 768;
        private bool m_useSPB = true;
        private UInt32 m_spbThreshold = 8192;
        private SmartProgressBar.SmartProgressController m_SPBController = null;
        private UInt32 m_curOffset = 0;
        private CODE_SIZE m_codeSize;
        private bool m_readPhysType = false;
        private bool m_writeValid = true;

        private string m_spbTitle;

        public SPBMemDisasmObj() : base() { m_spbTitle = "Dumping memory"; }

        #region public accessors
        public UInt32 SPBWorkIncrement
        {
            set { m_spbWorkIncrement = value; }
        }

        /// <summary>
        /// Number of bytes threshold in argument list.
        /// When ReadTarget() is called, if num_bytes read is less than this, we don't use SPB
        /// </summary>
        public UInt32 SPBThreshold
        {
            get { return m_spbThreshold; }
            set { m_spbThreshold = value; }
        }

        public bool UseSPB
        {
            set { m_useSPB = value; }
        }

        /// <summary>
        /// need to be set from external
        /// </summary>
        public string SPBTitle
        {
            set { m_spbTitle = value; }
        }
        #endregion public accessors

        #region Scheduled read
        public override bool ReadTarget()
        {
            // Index, address and buffers must exist before the physical-type register is read or
            // written.
            if (!UpdateIndexAddressAndCreate(false)) 
                return false;

            if (!m_phystype_reg.ReadTarget())
            {
                UpdateWarningCode(m_phystype_reg);
                return false;
            }
            // With manual physical type, only the first buffer writes the type, so an empty buffer
            // list is a failure rather than a no-op.
            if (!m_auto_phystype)   // this will write ONLY one MSR 
            {
                if (m_bufferList.Count < 1) return false;
                MemoryBuffer m = (MemoryBuffer)m_bufferList[0];
                m_warningCode = m.WritePhysType(m_phystype_reg, m_phys_type);
                if (m_warningCode != 0)
                {
                    UpdateWarningCode(m_phystype_reg);
                    return false;
                }
            }
            // Each chunk read advances from the first buffer, so a second ReadTarget on the same
            // object would otherwise continue past the last buffer used.
            m_memBufIdx = 0;    // this needs to be reset to 0 if ReadTarget is invoked more than once!!!
            // check if we need to bring in SPB to help reading large amount of memory
            if ((!m_useSPB)
                ||
                (m_useSPB && m_num_bytes <= m_spbThreshold))
                return ReadTarget(0, ref m_num_bytes);
            // if SPB is turned on and num_bytes are larger than the maximum that we allow to read at a time
            m_curOffset = 0;
            m_readPhysType = true;
            // The controller is created per call, so the read runs in fixed increments of
            // m_spbWorkIncrement bytes; for example 20000 bytes at 4096 per step needs five chunk
            // calls, the last one covering the 3616-byte tail.
            m_SPBController = new SmartProgressBar.SmartProgressController((int)m_num_bytes,
                                                                (int)m_spbWorkIncrement,
                                                                new SmartProgressBar.WorkDelegate(ReadMemChunk), null);
            m_SPBController.ProgressTitle = m_spbTitle;
            m_SPBController.StartProgress();

            return true;
        }

        /// <summary>
        /// Work callback for a scheduled read, called once per increment until WorkIsDone is set or
        /// the user cancels.
        /// </summary>
        public void ReadMemChunk(SmartProgressBar.ProgressEventArgs e)
        {
            try
            {
                // On cancel, the byte count is cut to what was completed, so later consumers see
                // only the bytes actually read.
                if (e.WorkIsCancelled)
                    m_num_bytes = (UInt32)e.OverallCompletedWork;
                else
                {
                    bool valid = true;
                    // Passed by reference, so the base read can lower it to the byte count
                    // actually read in this chunk.
                    UInt32 num = m_spbWorkIncrement;
                    // The first chunk redoes the index setup and re-reads the physical-type
                    // register before any data is read.
                    if (e.OverallCompletedWork < 1)
                    {
                        valid = UpdateIndexAddressAndCreate(false);
                        if (valid)
                        {
                            valid = m_phystype_reg.ReadTarget();
                            if (!valid)
                            {
                                m_num_bytes = 0;
                                UpdateWarningCode(m_phystype_reg);
                            }
                        }
                    }
                    if (valid) 
                        valid = ReadTarget(m_curOffset, ref num);
                    // if we need to read MSRs, we should re-read physType first
                    if (m_readPhysType)
                    {
                        m_readPhysType = false;
                    }
                    // pass the current memBlock to caller
                    if (OnMemBlockRead != null)
                        OnMemBlockRead(this, m_curOffset, num);
                    if (!valid)
                    {
                        // On failure, the byte count is trimmed to the completed work plus this
                        // chunk, so partial data stays visible.
                        if (e.OverallCompletedWork + num > 0)
                            m_num_bytes = (UInt32)e.OverallCompletedWork + num;
                    }
                    m_curOffset += m_spbWorkIncrement;
                    // Completed work is compared after subtracting one increment because the
                    // controller counts this chunk before the callback finishes.
                    e.WorkIsDone = (!valid) || ((e.OverallCompletedWork - m_spbWorkIncrement) >= m_num_bytes);
                }
            }
            catch (Exception aE)
            {
                // Only the chunks before the current offset were read completely.
                if (m_curOffset < m_num_bytes)
                    m_num_bytes = m_curOffset;
                e.WorkIsDone = true;
            }
        }
        #endregion  Scheduled read


        #region Scheduled write
        /// <summary>
        /// Unlike ReadTarget, no index setup is done here; the write relies on the buffers already
        /// in place.
        /// </summary>
        public override bool WriteTarget()
        {
            if (!m_phystype_reg.ReadTarget())
            {
                UpdateWarningCode(m_phystype_reg);
                return false;
            }
            if (!m_auto_phystype)   // this will write ONLY one MSR 
            {
                if (m_bufferList.Count < 1) return false;
                MemoryBuffer m = (MemoryBuffer)m_bufferList[0];
                m_warningCode = m.WritePhysType(m_phystype_reg, m_phys_type);
                if (m_warningCode != 0)
                {
                    UpdateWarningCode(m_phystype_reg);
                    return false;
                }
            }
            m_memBufIdx = 0;    // this needs to be reset to 0 if WriteTarget is invoked more than once!!!

            // Only dirty bytes count toward the threshold, so a large buffer with few edits is
            // written in one call.
            int numBytes = GetDirtyBytesNum();
            // check if we need to bring in SPB to help writing large amount of memory
            if ((!m_useSPB)
                ||
                (m_useSPB && numBytes <= m_spbThreshold))
                return WriteTarget(0, (UInt32)numBytes);
            // if SPB is turned on and num_bytes are larger than the maximum that we allow to write at a time
            m_curOffset = 0;
            m_readPhysType = true;
            // Writes use the smaller m_spbWriteWorkIncrement, 768 bytes, so a 2000-byte write
            // takes three chunks of 768, 768 and 464.
            m_SPBController = new SmartProgressBar.SmartProgressController(numBytes,
                                                                (int)m_spbWriteWorkIncrement,
                                                                new SmartProgressBar.WorkDelegate(WriteMemChunk), null);
            m_SPBController.ProgressTitle = "Writing memory";
            m_writeValid = true;
            m_SPBController.StartProgress();

            return m_writeValid;
        }

        public void WriteMemChunk(SmartProgressBar.ProgressEventArgs e)
        {
            try
            {
                if (!e.WorkIsCancelled)
                {
                    // The last chunk is clipped to the remaining work so the write never runs past
                    // the dirty range.
                    bool valid;
                    if (e.RemainingWork >= m_spbWriteWorkIncrement)
                    {
                        valid = WriteTarget(m_curOffset, m_spbWriteWorkIncrement);
                    }
                    else
                    {
                        valid = WriteTarget(m_curOffset, (UInt32)e.RemainingWork);
                    }
                    if (m_readPhysType)
                    {
                        m_readPhysType = false;
                    }

                    m_curOffset += m_spbWriteWorkIncrement;
                    // Completion is taken from the controller's remaining work, not from
                    // m_curOffset.
                    m_writeValid = valid;
                    e.WorkIsDone = (!valid) || (e.RemainingWork <= 0);
                }
            }
            catch (Exception aE)
            {
                m_writeValid = false;
                e.WorkIsDone = true;
            }
        }
        #endregion Scheduled write 

        #region Scheduled disassembly
        public override ArrayList GenerateDisasmInstructions(int instrIdx, CODE_SIZE codeSize)
        {
            // Disassembly starts at the byte offset of the requested instruction, not at offset
            // zero.
            m_curOffset = PreDisasmSetup(instrIdx);
            m_codeSize = codeSize;
            // The progress bar is used only when more than 4608 bytes remain past the start
            // offset.
            if (m_useSPB 
                && ((m_num_bytes - m_curOffset) > CHUNK_DISASM_NUM_BYTES))
            {
                m_SPBController = new SmartProgressBar.SmartProgressController((int)(m_num_bytes - m_curOffset),
                                                (int)CHUNK_DISASM_NUM_BYTES,
                                                new SmartProgressBar.WorkDelegate(SPBDisassembleMemChunck), null);
                m_SPBController.ProgressTitle = "Generating disassembly instructions";
                m_SPBController.StartProgress();
            }
            else
            {
                DisassembleMemChunck(m_curOffset, codeSize, m_num_bytes - m_curOffset);
            }
            return m_disasmInstrList;
        }
        public void SPBDisassembleMemChunck(SmartProgressBar.ProgressEventArgs e)
        {
            try
            {
                if (!e.WorkIsCancelled)
                {
                    // The tail chunk is clipped to the bytes left in the buffer.
                    UInt32 num = CHUNK_DISASM_NUM_BYTES < (m_num_bytes - m_curOffset) ?
                                CHUNK_DISASM_NUM_BYTES : (m_num_bytes - m_curOffset);
                    DisassembleMemChunck(m_curOffset, m_codeSize, num);
                    // The next chunk starts at the end of the last decoded instruction, so an
                    // instruction crossing a chunk edge is decoded whole rather than split.
                    m_curOffset = ((InstructionNode)m_disasmInstrList[m_disasmInstrList.Count - 1]).Offset +
                            (UInt32)((InstructionNode)m_disasmInstrList[m_disasmInstrList.Count - 1]).OpCodesSize;
                    // This assumes each chunk appended at least one instruction; an empty list
                    // would throw here and end the schedule through the catch.
                    e.WorkIsDone = m_curOffset >= m_num_bytes;
                }
            }
            catch (Exception aE)
            {
                e.WorkIsDone = true;
            }
        }
        #endregion Scheduled disassembly

        #region Serialization
        // Special constructor is required for Serialization. 
        public SPBMemDisasmObj(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        // GetObjectData is called when Serialization occurs. We need to 
        // put data into the SerializationInfo that will be serialized.
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No fields of its own are serialized; the progress state and event are rebuilt at run
            // time.
            base.GetObjectData(info, context);
        }
        #endregion Serialization

    }
}
