using System;
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

namespace LANLETRA.HDT.HDTLib.Caches
{
    /// <summary>
    /// Loads a byte block into one core's instruction cache by writing data, then tag arrays
    /// directly, one 64-byte line per progress step.
    /// </summary>
    public class ICacheData
    {
        ulong m_physAddr;
        ArrayList m_data;
        int m_dataIndex;
        ulong m_way;
        CacheArray m_caData;
        CacheArray m_caTagA, m_caTagC;
        RegisterField m_indexField, m_tagField;
        int            m_bytesWritten;

        private ICacheData(Byte[] data, ulong physAddr, int node, int core)
        {
            m_caData = Platform.Current[node, core].CacheArray.CacheArrayByID(17);
            m_caTagA = Platform.Current[node, core].CacheArray.CacheArrayByID(15);
            m_caTagC = Platform.Current[node, core].CacheArray.CacheArrayByID(16);

            m_indexField = m_caData.GetField("Index");
            m_tagField = m_caTagA.GetField("Tag");

 
            m_physAddr = physAddr;
            // Data is split into DataSize/8-byte words, one per bank write.
            m_data = HDTUtilities.CreateArrayList(data, m_caData.DataSize / 8);
            m_dataIndex = 0;
            m_way = 0;
            m_bytesWritten = 0;
        }

        private void WriteCacheDelegate(ProgressEventArgs e)
        {
            //
            // ignore cancel actions
            //
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                ArrayList elements = new ArrayList();
                // Index and tag are recomputed from the advancing address on each step, so
                // consecutive steps fill consecutive lines.
                ulong index = HDTUtilities.GetBitsValue(m_physAddr, m_indexField.StartBit, m_indexField.EndBit);
                ulong tag = HDTUtilities.GetBitsValue(m_physAddr, m_tagField.StartBit, m_tagField.EndBit);
    
                //
                // go to the second way if index is 0 and at least one block of data has been
                // downloaded.  the reason why we must use m_dataIndex > 0 is because if
                // the user download to address 0x80 which has the index of 0x2, a block at
                // index 0x0 is also needed.  if we do not do this check, the block at index
                // 0x0 will always be written to way 1 (overwritting what may have already
                // be at address 0x80)
                //
                if (index == 0 && m_dataIndex > 0)
                {
                    // Once the index wraps back to 0 after data has been written, later lines go
                    // to way 1 so they do not overwrite earlier ones; a third wrap still uses way
                    // 1.
                    m_way = 1;
                }

                // One line fills at most MaxBank banks; the last line may be partial when the data
                // runs out.
                for (int i = 0; i < m_caData.MaxBank && m_dataIndex < m_data.Count; ++i)
                {
                    m_caData.Reset();
                    m_caData.SetFieldValue("WAY", m_way);
                    m_caData.SetFieldValue("Index", index);
                    m_caData.SetFieldValue("Bank", (ulong)i);
                    m_caData.SetFieldValue("Data", (ulong)m_data[m_dataIndex++]);
                    m_bytesWritten += m_caData.DataSize / 8;

                    elements.AddRange(m_caData.WriteBatchElements());
                }

                SetTagArray(m_caTagA, m_way, index, tag);
                elements.AddRange(m_caTagA.WriteBatchElements());
                
                SetTagArray(m_caTagC, m_way, index, tag);
                elements.AddRange(m_caTagC.WriteBatchElements());
              
                // All bank writes and both tag writes for the line go to the target as one batch.
                JTagLib.Current.HDT_DoBatch(elements);
                                
                // Advances one 64-byte cache line per step regardless of how many banks were
                // filled.
                m_physAddr += 64;
            }
        }

        private void SetTagArray(CacheArray caTag, ulong way, ulong index, ulong tag)
        {
            caTag.Reset();                      
            caTag.SetFieldValue("WAY", way);    // specify way
            caTag.SetFieldValue("TP", 0);       // check every parity bit
            caTag.SetFieldValue("VP", 1);       // skip check for hardware prefetcher
            caTag.SetFieldValue("StP", 0);      // check every parity bit
            caTag.SetFieldValue("V", 1);        // valid bit
            caTag.SetFieldValue("State", 0);
            caTag.SetFieldValue("Index", index);// physical address: set index
            caTag.SetFieldValue("Tag", tag);
        }

        public static int WriteBlock(byte[] data, ulong physAddr, int node, int core)
        {
            ICacheData cacheData = new ICacheData(data, physAddr, node, core);

            SmartProgressController spc = new SmartProgressController(cacheData.m_data.Count,
                                                                      8,
                                                                      new WorkDelegate(cacheData.WriteCacheDelegate),
                                                                      null);
            spc.ProgressTitle = "Loading ICache...";
            spc.StartProgress();

            // Byte count comes only from banks actually written, so a cancelled load returns fewer
            // bytes than given.
            return cacheData.m_bytesWritten;
        }
    }
}
