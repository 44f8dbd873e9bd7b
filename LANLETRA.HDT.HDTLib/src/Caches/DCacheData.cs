/*
 * Loads a byte buffer into a core's data cache by writing cache arrays directly over JTAG, one
 * line per step. WriteBlock and WriteBlockExtra build an instance for the given node and core, set
 * the options and hand WriteCacheDelegate to a SmartProgressController as its work item. Each call
 * of that delegate takes the index and tag from m_physAddr and picks a way. It then queues data
 * writes for up to MaxBank banks plus writes to three tag arrays, sends them as one batch and
 * moves the address on by 64. m_physAddr, m_dataIndex, m_way and m_bytesWritten carry state from
 * one call to the next.
 */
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
    public class DCacheData
    {
        /// <summary>
        /// Address of the line that the next delegate call writes; it grows by 64 on each call that
        /// is not skipped or cancelled.
        /// </summary>
        ulong m_physAddr;
        /// <summary>
        /// Built from the input by CreateArrayList with DataSize/8 as its second argument; each
        /// element fills one bank of the data array.
        /// </summary>
        ArrayList m_data;
        /// <summary>
        /// Next element of m_data to write. It also ends the bank loop once the buffer is used up,
        /// so the last line can get fewer than MaxBank banks.
        /// </summary>
        int m_dataIndex;
        /// <summary>
        /// Way for the current line. Without best fit it advances when the index comes back to 0;
        /// with best fit it is chosen again for each line.
        /// </summary>
        ulong m_way;
        CacheArray m_caData;
        CacheArray m_caTagA, m_caTagB, m_caTagC;
        RegisterField m_indexField, m_tagField;
        int            m_bytesWritten;
        bool           m_bestFit;

        /// <summary>
        /// Only WriteBlockExtra sets these options; WriteBlock leaves all of them false.
        /// </summary>
        bool m_writeBackBit = false;
        bool m_sharedBit = false;
        bool m_dirtyBit = false;
        bool m_writeableBit = false;
        bool m_SMCBit = false;

        /// <summary>
        /// The index layout comes from the data array and the tag layout from tag array A, and each
        /// step applies both to the same physical address.
        /// </summary>
        private DCacheData(Byte[] data, ulong physAddr, int node, int core)
        {
            m_caData = Platform.Current[node, core].CacheArray.CacheArrayByID(4);
            m_caTagA = Platform.Current[node, core].CacheArray.CacheArrayByID(1);
            m_caTagB = Platform.Current[node, core].CacheArray.CacheArrayByID(2);
            m_caTagC = Platform.Current[node, core].CacheArray.CacheArrayByID(3);
            m_indexField = m_caData.GetField("Index");
            m_tagField = m_caTagA.GetField("Tag");
 
            m_physAddr = physAddr;
            // Each element counts as DataSize/8 bytes in m_bytesWritten, so with a DataSize of 64
            // every bank adds 8 bytes.
            m_data = HDTUtilities.CreateArrayList(data, m_caData.DataSize / 8);
            m_dataIndex = 0;
            m_way = 0;
            m_bytesWritten = 0;
            m_bestFit = false;
        }

        /// <summary>
        /// Runs once per progress step; calls flagged as cancelled or done do nothing, so a
        /// cancelled load sends no more batches.
        /// </summary>
        private void WriteCacheDelegate(ProgressEventArgs e)
        {
            //
            // ignore cancel actions
            //
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                ArrayList elements = new ArrayList();
                ulong index = HDTUtilities.GetBitsValue(m_physAddr, m_indexField.StartBit, m_indexField.EndBit);
                ulong tag = HDTUtilities.GetBitsValue(m_physAddr, m_tagField.StartBit, m_tagField.EndBit);
    
                //
                // go to the next way if index is 0 and at least one block of data has been
                // downloaded.  the reason why we must use m_dataIndex > 0 is because if
                // the user download to address 0x80 which has the index of 0x2, a block at
                // index 0x0 is also needed.  if we do not do this check, the block at index
                // 0x0 will always be written to way 1 (overwritting what may have already
                // be at address 0x80)
                //
                if (index == 0 && m_dataIndex > 0)
                {
                    // If the load starts at index 0, the first line stays in way 0. When a later
                    // line again has index 0, m_dataIndex is above 0 and the lines from there go
                    // to way 1, and to way 2 on the next such line.
                    m_way++;
                }

                //
                // check for best fit.
                //
                if (m_bestFit)
                {
                    //
                    // first check if any of the ways have already been assigned
                    // in this index
                    //
                    bool bFound = false;
                    // Best fit sets m_way again from scratch, so the increment above has no effect
                    // here; only ways 0 and 1 are searched.
                    m_way = 0;
                    // First pass reuses a way that already holds a valid line with the same tag at
                    // this index, so reloading an address overwrites its own line.
                    for (int i = 0; i < 2; ++i)
                    {
                        m_caTagA.Reset();
                        m_caTagA.SetFieldValue("Index", index);
                        m_caTagA.SetFieldValue("WAY", (ulong)i);
                        m_caTagA.Read();

                        if ((m_caTagA.GetField("Tag").Value == tag) && (m_caTagA.GetField("V").Value == 1))
                        {
                            m_way = (ulong)i;
                            bFound = true;
                            break;
                        }
                    }

                    // Second pass runs only when the first found nothing, and takes the first way
                    // whose valid bit is 0.
                    for (int i = 0; i < 2 && !bFound; ++i)
                    {
                        m_caTagA.Reset();
                        m_caTagA.SetFieldValue("Index", index);
                        m_caTagA.SetFieldValue("WAY", (ulong)i);
                        m_caTagA.Read();

                        if (m_caTagA.GetField("V").Value == 0)
                        {
                            m_way = (ulong)i;
                            bFound = true;
                            break;
                        }
                    }

                    // Both ways hold valid lines with other tags. Yes reuses way 0. No skips this
                    // line: the address and m_dataIndex move on with nothing queued or sent, and
                    // m_bytesWritten does not count it.
                    if (!bFound)
                    {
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

                // One data write per bank, each carrying one element; the loop stops early once
                // m_data runs out.
                for (int i = 0; i < m_caData.MaxBank && m_dataIndex < m_data.Count; ++i)
                {
                    m_caData.Reset();
                    m_caData.SetFieldValue("WAY", m_way);
                    m_caData.SetFieldValue("Index", index);
                    m_caData.SetFieldValue("Bank", (ulong)i);
                    m_caData.SetFieldValue("Data", (ulong)m_data[m_dataIndex++]);
                    // Counted when the write is queued; the batch is sent after all tag writes are
                    // added.
                    m_bytesWritten += m_caData.DataSize / 8;

                    elements.AddRange(m_caData.WriteBatchElements());
                }

                // Tag arrays A and B get the common fields from SetTagArray, then SMC, WB and Wr
                // set to 1 or 0 from the options; with WriteBlock all three are 0.
                SetTagArray(m_caTagA, m_way, index, tag);
                if (m_SMCBit)
                {
                    m_caTagA.SetFieldValue("SMC", 1);
                }
                else
                {
                    m_caTagA.SetFieldValue("SMC", 0);
                }
                
                if (m_writeBackBit)
                {
                    m_caTagA.SetFieldValue("WB", 1);
                }
                else
                {
                    m_caTagA.SetFieldValue("WB", 0);
                }
                if (m_writeableBit)
                {
                    m_caTagA.SetFieldValue("Wr", 1);
                }
                else
                {
                    m_caTagA.SetFieldValue("Wr", 0);
                }
                elements.AddRange(m_caTagA.WriteBatchElements());

                SetTagArray(m_caTagB, m_way, index, tag);
                if (m_SMCBit)
                {
                    m_caTagB.SetFieldValue("SMC", 1);
                }
                else
                {
                    m_caTagB.SetFieldValue("SMC", 0);
                }
                
                if (m_writeBackBit)
                {
                    m_caTagB.SetFieldValue("WB", 1);
                }
                else
                {
                    m_caTagB.SetFieldValue("WB", 0);
                }
                if (m_writeableBit)
                {
                    m_caTagB.SetFieldValue("Wr", 1);
                }
                else
                {
                    m_caTagB.SetFieldValue("Wr", 0);
                }
                elements.AddRange(m_caTagB.WriteBatchElements());

                // Tag array C gets State 7 for dirty and shared, 6 for dirty only and 3 for shared
                // only; with neither flag, State is not set after SetTagArray.
                SetTagArray(m_caTagC, m_way, index, tag);
                if (m_dirtyBit)
                {
                    if (m_sharedBit)
                    {
                        m_caTagC.SetFieldValue("State", 7);
                    }
                    else
                    {
                        m_caTagC.SetFieldValue("State", 6);
                    }
                }
                else if (m_sharedBit)
                {
                    m_caTagC.SetFieldValue("State", 3);
                }

                elements.AddRange(m_caTagC.WriteBatchElements());
              
                // The data banks and all three tag entries for this line go to the target in a
                // single batch, with the data first.
                JTagLib.Current.HDT_DoBatch(elements);
                                
                m_physAddr += 64;
            }
        }

        /// <summary>
        /// Resets the array and fills the fields shared by all tag arrays; a caller's later write
        /// to a field of the same name, such as SMC, replaces the value set here.
        /// </summary>
        private void SetTagArray(CacheArray caTag, ulong way, ulong index, ulong tag)
        {
            caTag.Reset();                      
            caTag.SetFieldValue("WAY", way);    // specify way
            caTag.SetFieldValue("TP", 0);       // check every parity bit
            caTag.SetFieldValue("SP0", 1);      // skip check for hardware prefetcher
            caTag.SetFieldValue("SP1", 0);      // check every parity bit
            caTag.SetFieldValue("Writeable", 1);// enable store
            caTag.SetFieldValue("V", 1);        // valid bit
            caTag.SetFieldValue("SMC", 0);      // SMC bit
            caTag.SetFieldValue("Writeback", 1);// allow cacheable writes
            caTag.SetFieldValue("Index", index);// physical address: set index
            caTag.SetFieldValue("Tag", tag);

        }
            
        /// <summary>
        /// Returns m_bytesWritten as it stands when StartProgress returns; the progress total is
        /// the number of elements in m_data.
        /// </summary>
        public static int WriteBlock(byte[] data, ulong physAddr, int node, int core, bool bestfit)
        {
            DCacheData cacheData = new DCacheData(data, physAddr, node, core);
            cacheData.m_bestFit = bestfit;

            SmartProgressController spc = new SmartProgressController(cacheData.m_data.Count,
                                                                      8,
                                                                      new WorkDelegate(cacheData.WriteCacheDelegate),
                                                                      null);
            spc.ProgressTitle = "Loading DCache...";
            spc.StartProgress();

            return cacheData.m_bytesWritten;
        }
        /// <summary>
        /// Works like WriteBlock plus five cache-state options, which change only the SMC, WB and
        /// Wr fields of tag arrays A and B and the State field of tag array C.
        /// </summary>
        public static int WriteBlockExtra(byte[] data, ulong physAddr, int node, int core, bool bestfit,
                                                    bool writeBackBit,
                                                    bool sharedBit,
                                                    bool dirtyBit,
                                                    bool writeableBit,
                                                    bool SMCBit)
        {
            DCacheData cacheData = new DCacheData(data, physAddr, node, core);
            cacheData.m_bestFit = bestfit;
            cacheData.m_writeBackBit = writeBackBit;
            cacheData.m_sharedBit = sharedBit;
            cacheData.m_dirtyBit = dirtyBit;
            cacheData.m_writeableBit = writeableBit;
            cacheData.m_SMCBit = SMCBit;

            SmartProgressController spc = new SmartProgressController(cacheData.m_data.Count,
                                                                      8,
                                                                      new WorkDelegate(cacheData.WriteCacheDelegate),
                                                                      null);
            spc.ProgressTitle = "Loading DCache...";
            spc.StartProgress();

            return cacheData.m_bytesWritten;
        }
    }


}
