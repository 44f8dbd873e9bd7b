/*
 * WriteBlock builds one loader for each call and then lets a progress controller call
 * WriteCacheDelegate repeatedly. Each call writes one line: its data elements go bank by bank into
 * the data array, and its tag then goes into the tag array, all in one probe batch. The call then
 * moves the physical address on by 64. Between calls, m_physAddr, m_dataIndex and m_way carry the
 * position, and m_bytesWritten holds the total that WriteBlock returns.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

namespace LANLETRA.HDT.HDTLib.Caches
{
    /// <summary>
    /// Loads a byte block into one core's L2 cache through the L2 data and tag arrays, one
    /// 64-byte line per progress step; like DCacheData, with optional best-fit way selection and
    /// the dirty state bits set on request.
    /// </summary>
    public class L2CacheData
    {
        ulong m_physAddr;
        /// <summary>
        /// The data is split into elements of DataSize/8 bytes, one for each bank write.
        /// m_dataIndex is the next element to write.
        /// </summary>
        ArrayList m_data;
        int m_dataIndex;
        ulong m_way;
        ulong m_numWays;
        CacheArray m_caData;
        CacheArray m_caTag;
        RegisterField m_indexField, m_tagField;
        int            m_bytesWritten;
        bool           m_bestFit;
        bool           m_setDirty;

        private L2CacheData(Byte[] data, ulong physAddr, int node, int core)
        {
            m_caData = Platform.Current[node, core].CacheArray.CacheArrayByID(31);
            m_caTag = Platform.Current[node, core].CacheArray.CacheArrayByID(30);
            m_indexField = m_caData.GetField("Index");
            m_tagField = m_caTag.GetField("Tag");
            RegisterField wayField = m_caTag.GetField("WAY");
            // The way count is 2 to the power of the width of the tag array's WAY field; for
            // example, a field at bits 0 to 3 is 4 bits wide and gives 16 ways.
            m_numWays = 1UL << (wayField.EndBit - wayField.StartBit + 1);

            m_physAddr = physAddr;
            m_data = HDTUtilities.CreateArrayList(data, m_caData.DataSize / 8);
            m_dataIndex = 0;
            m_way = 0;
            m_bytesWritten = 0;
        }

        private void WriteCacheDelegate(ProgressEventArgs e)
        {
            // No work is done once the controller reports that the run is cancelled or done.
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                ArrayList elements = new ArrayList();
                // Index and tag are taken from the current line's address, at the bit positions of
                // the data array's Index field and the tag array's Tag field.
                ulong index = HDTUtilities.GetBitsValue(m_physAddr, m_indexField.StartBit, m_indexField.EndBit);
                ulong tag = HDTUtilities.GetBitsValue(m_physAddr, m_tagField.StartBit, m_tagField.EndBit);

                // each wrap of the index moves to the next way, as in the data cache
                if (index == 0 && m_dataIndex > 0)
                {
                    // Index 0 with m_dataIndex above 0 means that lines at higher indexes were
                    // already written. With 16 ways, way 15 goes back to 0.
                    m_way = (m_way + 1) % m_numWays;
                }

                if (m_bestFit)
                {
                    // a valid way already holding this tag first, else the first invalid way
                    bool bFound = false;
                    // Each probe reads the tag entry of way i at this index. A way found in either
                    // pass replaces the round-robin choice, and pass 1 is skipped once pass 0 has
                    // found one.
                    for (ulong pass = 0; pass < 2 && !bFound; ++pass)
                    {
                        for (ulong i = 0; i < m_numWays; ++i)
                        {
                            m_caTag.Reset();
                            m_caTag.SetFieldValue("Index", index);
                            m_caTag.SetFieldValue("WAY", i);
                            m_caTag.Read();
                            ulong state = m_caTag.GetField("State").Value;
                            if ((pass == 0) ? (state != 0 && m_caTag.GetField("Tag").Value == tag) : (state == 0))
                            {
                                m_way = i;
                                bFound = true;
                                break;
                            }
                        }
                    }

                    if (!bFound)
                    {
                        // The default button is No, which leaves the cache at this index unwritten
                        // and moves on to the next line.
                        if (MessageBox.Show("There are no available Ways at Index 0x" + index.ToString("X") + Environment.NewLine +
                                            "Do you want to override the data in Way 0?",
                                            "Cache Download Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                            m_way = 0;
                        }
                        else
                        {
                            m_physAddr += 64;
                            m_dataIndex += m_caData.DataSize / 8;
                            return;
                        }
                    }
                }

                // The loop stops after MaxBank banks or when the data runs out, so a short last
                // line writes only the banks it has data for.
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

                // the state bits as the data cache's tag C: 6 dirty, 2 clean; the valid bit as the I-cache tag
                m_caTag.Reset();
                m_caTag.SetFieldValue("WAY", m_way);
                m_caTag.SetFieldValue("Index", index);
                m_caTag.SetFieldValue("Tag", tag);
                m_caTag.SetFieldValue("State", m_setDirty ? 6UL : 2UL);
                m_caTag.SetFieldValue("V", 1);
                // The tag is appended to the same batch after the data banks, so one HDT_DoBatch
                // call writes the whole line.
                elements.AddRange(m_caTag.WriteBatchElements());

                JTagLib.Current.HDT_DoBatch(elements);

                // The next call takes its index and tag from the following 64-byte line.
                m_physAddr += 64;
            }
        }

        public static int WriteBlock(byte[] data, ulong physAddr, int node, int core, bool bestfit, bool setDirty)
        {
            L2CacheData cacheData = new L2CacheData(data, physAddr, node, core);
            cacheData.m_bestFit = bestfit;
            cacheData.m_setDirty = setDirty;

            // The controller gets the element count and a step of 8, and calls WriteCacheDelegate
            // to do the work.
            SmartProgressController spc = new SmartProgressController(cacheData.m_data.Count,
                                                                      8,
                                                                      new WorkDelegate(cacheData.WriteCacheDelegate),
                                                                      null);
            spc.ProgressTitle = "Loading L2 Cache...";
            spc.StartProgress();

            // This is the byte count the delegate calls have added up by the time StartProgress
            // returns. A line skipped in the best-fit dialog adds nothing to it.
            return cacheData.m_bytesWritten;
        }
    }
}
