/*
 * Turns captured trace memory into a flat list of HTTraceEntry rows, then filters it, merges it by
 * timestamp, or saves and loads it as a dump file. The memory is held either as one MemDisasmObj
 * per node or as a single object. SetupTraceEntries must run first: it stores the memory objects
 * and per-node address arrays and preallocates dumpedTraceEntries with null slots.
 * CreateTraceEntries then fills those slots in place and ends each object's rows with a null
 * marker, and CreateNewTraceEntries decides from a view's requested rows whether to rebuild and
 * which 64-byte-aligned range to decode. The merge filters split the list at those markers, may
 * compute per-node clock offsets from timestamp counter registers, and interleave entries by
 * adjusted timestamp.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.HTTraceAnalyzer
{
    public class HTTAnalyzerController : IHDTController
    {
        private bool m_readerMode = false;
        /// <summary>
        /// Selects TCB mode; when false, CreateNewTraceEntries also rebuilds if the requested rows
        /// contain two consecutive null markers.
        /// </summary>
        protected bool m_isTCB = false;
        /// <summary>
        /// When true, memoryObjects holds one object per node and CreateTraceEntries continues into
        /// the next node's object; when false only memoryObjects[0] is decoded.
        /// </summary>
        protected bool m_isAllNodes = false;
        /// <summary>
        /// Only changed by SetupTraceEntries when the passed node is within the platform's node
        /// count; otherwise the previous value stays.
        /// </summary>
        protected int m_tapNode = 0;

        private int[] m_coresPerNode;
        /// <summary>
        /// These three arrays are indexed by node and passed per node to
        /// HTTraceEntry.CreateEntriesFromMemoryObject.
        /// </summary>
        protected ulong[] m_baseAddresses;
        protected ulong[] m_limitAddresses;
        protected ulong[] m_startAddresses;
        /// <summary>
        /// Per-node offsets added to each entry's timestamp by GetLeastTimestamp; CalculateTimeDiff
        /// fills them from the clocks, and MERGEALL_NOADJUST sets them to zero.
        /// </summary>
        protected long[] timeDiffs;
        protected ArrayList memoryObjects;
        /// <summary>
        /// After CreateTraceEntries this refers to the same ArrayList instance as
        /// dumpedTraceEntries; while it is null, CreateNewTraceEntries always rebuilds.
        /// </summary>
        public ArrayList traceEntries;
        /// <summary>
        /// Preallocated with null slots so CreateTraceEntries can assign by index; a null left in a
        /// slot also serves as the end-of-object marker read by SeparateEntries.
        /// </summary>
        public ArrayList dumpedTraceEntries;

        // ensure that filter indices and maximum number of items (as NUM_ITEMS)
        // are consistent with HTTrace_Reader_GUI.FilterText filter list
        public enum FILTER
        {
            /// <summary>
            /// FilterTraceEntries casts its integer filterIndex straight to these values, so the
            /// order here is the contract with the caller.
            /// </summary>
            TEXT = 0,
            ADDTSC,
            MERGEALL_ADJUST,
            MERGEALL_NOADJUST,
            FILTER_COMMAND,
            FILTER_ADDRESS,
            FILTER_XBAR,
            FILTER_ROUTING,
            NUM_ITEMS
        }

        public HTTAnalyzerController() : base()
        {
            // Cached once at construction, so later platform changes are not reflected in
            // CoresPerNode.
            m_coresPerNode = LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode;
        }

        public int[] CoresPerNode
        {
            get { return m_coresPerNode; }
        }

        public bool ReaderMode
        {
            get { return m_readerMode; }
        }

        public bool IsTCB
        {
            get { return m_isTCB; }
        }

        /// <summary>
        /// Resets all decoding state and discards existing entries, so CreateTraceEntries must be
        /// called afterwards before any rows are visible.
        /// </summary>
        public void SetupTraceEntries(int tapNode, bool isTCB, ArrayList memList, bool allNodes,
            ulong[] startAddresses, ulong[] baseAddresses, ulong[] limitAddresses)
        {
            int bufSize = 0;
            int i;

            if ((tapNode >= 0) && (tapNode < LANLETRA.HDT.Functions.PCB.Platform.Current.Count))
            {
                m_tapNode = tapNode;
            }
            m_isTCB = isTCB;
            memoryObjects = memList;
            m_isAllNodes = allNodes;
            // Each array is copied rather than kept by reference, and a null argument becomes a
            // zero-filled array sized to the node count.
            SetAddressArray(startAddresses, ref m_startAddresses);
            SetAddressArray(baseAddresses, ref m_baseAddresses);
            SetAddressArray(limitAddresses, ref m_limitAddresses);

            if ((memoryObjects != null) && (memoryObjects.Count > 0))
            {
                int linkWidth = 0;
                for (i = 0; i < memoryObjects.Count; i++)
                {
                    // Non-MemDisasmObj items add nothing to the buffer size and are skipped again
                    // by CreateTraceEntries.
                    if (memoryObjects[i] is MemDisasmObj)
                    {
                        linkWidth = (int)(memoryObjects[i] as MemDisasmObj).NumOfBytes;
                        // Buffer rows are reserved per object from its byte count, at seven rows
                        // per NUM_BYTES_PER_ENTRY bytes plus one row.
                        bufSize += (7 * linkWidth / HTTraceUtilities.NUM_BYTES_PER_ENTRY) + 1;
                    }
                }
            }

            // add another '1' to account for possibility of having a timestamp on the last
            // dword in the memory object ie: if memory object has 21 dwords, we may need
            // a trace buffer with 28 entries
            HTTraceEntry[] initArray = new HTTraceEntry[bufSize];
            // Wrapping a fresh array yields an ArrayList whose Count already equals bufSize, all
            // null, which makes the indexed writes in CreateTraceEntries possible.
            dumpedTraceEntries = new ArrayList(initArray);
            traceEntries = null;
        }

        private void SetAddressArray(ulong[] array, ref ulong[] destArray)
        {
            int i;

            if (array == null)
            {
                destArray = new ulong[LANLETRA.HDT.Functions.PCB.Platform.Current.Count];
            }
            else
            {
                destArray = new ulong[array.Length];
                for (i = 0; i < destArray.Length; i++)
                {
                    destArray[i] = array[i];
                }
            }
        }

        /// <summary>
        /// Rows map to memory at seven rows per 64-byte block; for example startRow 20 and
        /// bottomRow 30 give startIndex 14, startAddr 2*64 = 128 and endAddr (4+1)*64 = 320.
        /// </summary>
        public bool CreateNewTraceEntries(int htNode, int startRow, int bottomRow)
        {
            bool retVal = true;
            int startAddr;
            int endAddr;
            bool bCreate = false;
            // Rounds down to the first row of its 7-row block, e.g. 20 becomes 14.
            int startIndex = startRow - (startRow % 7); // must always pass a row that is NOT 'blank' (marker)

            int nodeIndex = htNode;

            try
            {
                if (traceEntries == null)
                {
                    bCreate = true;
                }
                // check that we're not crossing an LDTSTOP boundary
                // trust only over-run ... under-run may make sense
                else if (!m_isTCB)
                {
                    // Two adjacent null rows inside the requested range mean the decoded data
                    // stops there, so decoding restarts at the first of them.
                    for (int i = startRow; i < bottomRow; i++)
                    {
                        if ((traceEntries.Count > i) && (traceEntries.Count > (i + 1)) &&
                            (traceEntries[i] == null) && (traceEntries[i + 1] == null))
                        {
                            startIndex = i;
                            bCreate = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any failure while inspecting the current list is treated as a reason to rebuild.
                bCreate = true;
            }

            if (bCreate)
            {
                int entries;

                // Kept before the per-node adjustment, because rows are written at the global list
                // position while addresses are computed relative to the node.
                int localStartIndex = startIndex;
                // in All Nodes mode, need to figure out which node we are in and
                // and adjust all the start and stop addresses to account for the
                // fact that we might be starting past node/core 0, particularly if
                // this is a 2P system and node0 == 0 entries and node 1 == some entries
                if (htNode == LANLETRA.HDT.Functions.PCB.Platform.Current.Count)
                {
                    entries = (dumpedTraceEntries.Count / htNode);
                    nodeIndex = 0; // start with node 0

                    // while we still have an address past the current node (ie node 0)
                    // move to the next node
                    while (startIndex > entries)
                    {
                        startIndex -= entries;
                        bottomRow -= entries;
                        nodeIndex++;
                    }
                }
                else
                {
                    nodeIndex = htNode;
                }


                int endIndex = bottomRow;
                int startAddrOffset = (startIndex / 7);
                int endAddrOffset = (endIndex / 7);
                startAddr = startAddrOffset * 64;
                // The end address includes the whole block holding bottomRow.
                endAddr = (endAddrOffset + 1) * 64;
                retVal = CreateTraceEntries(nodeIndex, localStartIndex, startAddr, endAddr);
            }

            return retVal;
        }

        /// <summary>
        /// Decodes the range [startAddress, stopAddress) of one node's memory object into
        /// dumpedTraceEntries starting at startIndex, and any exception inside is swallowed,
        /// leaving whatever rows were written.
        /// </summary>
        protected bool CreateTraceEntries(int currentNode, int startIndex, int startAddress, int stopAddress)
        {
            ArrayList values;
            byte linkWidth;
            int startIndexLcl = (int)startIndex;
            int targetMemObjIndex = currentNode;

            try
            {
                if (!m_isAllNodes)
                {
                    // if we arent doing all nodes, there's only 1 memory object to process and
                    // it's at index 0 in the list
                    targetMemObjIndex = 0;
                }

                if ((memoryObjects != null) && (memoryObjects.Count > 0) &&
                    (targetMemObjIndex >= 0) && (targetMemObjIndex < memoryObjects.Count) &&
                    (memoryObjects[targetMemObjIndex] is MemDisasmObj))
                {
                    // The link width used to split the memory into entries comes from the tap node
                    // and the node being decoded.
                    linkWidth = HTTraceUtilities.GetNCLinkTotal(m_tapNode, currentNode);

                    MemDisasmObj memObj = memoryObjects[targetMemObjIndex] as MemDisasmObj;
                    values = HTTraceEntry.CreateEntriesFromMemoryObject(memObj, startAddress, stopAddress, linkWidth,
                        currentNode, m_startAddresses[currentNode], m_baseAddresses[currentNode], m_limitAddresses[currentNode]);
                    foreach (HTTraceEntry entry in values)
                    {
                        dumpedTraceEntries[startIndexLcl] = entry;
                        startIndexLcl++;
                    }

                    // insert 'null' marker to denote end of this memory object
                    dumpedTraceEntries[startIndexLcl++] = null;

                    // The part of the range past this object's size continues into the next node's
                    // object from address 0; e.g. stopAddress 300 with a 256-byte object goes on
                    // to node+1 for 44 bytes.
                    Int64 addr = stopAddress - memObj.NumOfBytes;
                    if ((addr > 0) && (((int)currentNode + 1) < LANLETRA.HDT.Functions.PCB.Platform.Current.Count) && m_isAllNodes)
                    {
                        CreateTraceEntries(currentNode + 1, startIndexLcl, 0, (int)addr);
                    }
                }
            }
            catch
            {

            }

            // Set even when nothing was decoded, so callers see the preallocated list.
            traceEntries = dumpedTraceEntries;

            return (traceEntries != null && (traceEntries.Count > 0));
        }

        /// <summary>
        /// Returns a new list except for the merge modes with zero or one memory object, which hand
        /// back the input list itself; TEXT and any unlisted index give an empty list.
        /// </summary>
        public ArrayList FilterTraceEntries(int tapNode, ArrayList traceEntries, int filterIndex, string filterInput)
        {
            if (traceEntries == null)
            {
                return null;
            }

            bool match = true;
            ArrayList filteredEntries = new ArrayList();
            FILTER filter = (FILTER)filterIndex;

            switch (filter)
            {
                case FILTER.ADDTSC:
                    foreach (HTTraceEntry entry in traceEntries)
                    {
                        // Drops both null markers and timestamp entries.
                        if ((entry != null) && (!entry.IsTimestamp))
                        {
                            filteredEntries.Add(entry);
                        }
                    }
                    break;

                case FILTER.MERGEALL_ADJUST:
                    if ((memoryObjects == null) || (memoryObjects.Count == 1))
                    {
                        filteredEntries = traceEntries;
                    }
                    else
                    {
                        Register[] highReg;
                        Register[] lowReg;
                        // Reads every node's counter registers now to fill timeDiffs; the register
                        // arrays returned are not used here.
                        CalcDiffs(tapNode, out highReg, out lowReg);
                        filteredEntries = MergeMemoryObjects(traceEntries);
                    }
                    break;

                case FILTER.MERGEALL_NOADJUST:
                    if ((memoryObjects == null) || (memoryObjects.Count == 1))
                    {
                        filteredEntries = traceEntries;
                    }
                    else
                    {
                        // All-zero offsets make the merge order by raw recorded timestamps.
                        timeDiffs = new long[LANLETRA.HDT.Functions.PCB.Platform.Current.Count];
                        filteredEntries = MergeMemoryObjects(traceEntries);
                    }
                    break;

                case FILTER.FILTER_ADDRESS:
                    foreach (HTTraceEntry entry in traceEntries)
                    {
                        if ((entry != null) && (entry.HasAddressField))
                        {
                            // Hex digits are padded to a common length on both sides, then
                            // compared position by position, where an uppercase 'X' in the filter
                            // matches any digit. For example filter "1X0" matches address 0x1A0
                            // ("1A0") but not 0x20 ("020").
                            string address = entry.Address.ToString("X");
                            while (filterInput.Length < address.Length)
                            {
                                // filterInput keeps its padding for later entries, which is
                                // harmless since the extra leading zeros are only compared against
                                // zero-padded addresses.
                                filterInput = "0" + filterInput;
                            }
                            while (address.Length < filterInput.Length)
                            {
                                address = "0" + address;
                            }
                            char[] filterInputChars = filterInput.ToCharArray();
                            char[] addressChars = address.ToCharArray();
                            match = true;
                            for (int i = 0; (i < filterInputChars.Length) && (match != false); i++)
                            {
                                if ((filterInputChars[i] != 'X') && (filterInputChars[i] != addressChars[i]))
                                {
                                    match = false;
                                }
                            }

                            if (match)
                            {
                                filteredEntries.Add(entry);
                            }
                        }
                    }
                    break;

                case FILTER.FILTER_COMMAND:
                    bool addThis = false;
                    foreach (HTTraceEntry entry in traceEntries)
                    {
                        if (entry != null)
                        {
                            // A command matches by prefix; failing that, two write-sized commands
                            // match when both contain the NonPosted text or both contain the
                            // Posted text.
                            addThis = entry.CommandName.StartsWith(filterInput);
                            if ((!addThis) && (filterInput.StartsWith(HTTraceEntry.WrSized)) &&
                                entry.CommandName.StartsWith(HTTraceEntry.WrSized))
                            {
                                // both contain wrSizedX
                                addThis = (((filterInput.IndexOf(HTTraceEntry.NonPosted) > -1) &&
                                            (entry.CommandName.IndexOf(HTTraceEntry.NonPosted) > -1)) ||
                                           ((filterInput.IndexOf(HTTraceEntry.Posted) > -1) &&
                                            (entry.CommandName.IndexOf(HTTraceEntry.Posted) > -1)));
                            }

                            if (addThis)
                            {
                                filteredEntries.Add(entry);
                            }
                        }
                    }
                    break;

                case FILTER.FILTER_ROUTING:
                    foreach (HTTraceEntry entry in traceEntries)
                    {
                        // Routing needs an exact string match, whereas the crossbar filter below
                        // accepts any substring of SrcDest.
                        if ((entry != null) && (entry.RouteInfo == filterInput))
                        {
                            filteredEntries.Add(entry);
                        }
                    }
                    break;

                case FILTER.FILTER_XBAR:
                    foreach (HTTraceEntry entry in traceEntries)
                    {
                        if ((entry != null) && (entry.SrcDest.IndexOf(filterInput) > -1))
                        {
                            filteredEntries.Add(entry);
                        }
                    }
                    break;
            }

            return filteredEntries;
        }

        /// <summary>
        /// Splits the flat list into one list per node, moving to the next list at each null
        /// marker; e.g. [a, b, null, c, null] gives [a, b] and [c]. Stops once the marker count
        /// reaches the node count.
        /// </summary>
        protected ArrayList[] SeparateEntries(ArrayList traceEntries)
        {
            int startIndex = 0;
            ArrayList[] traceObjects = null;

            if (traceEntries != null)
            {
                traceObjects = new ArrayList[LANLETRA.HDT.Functions.PCB.Platform.Current.Count];
                int i;

                for (i = 0; i < traceObjects.Length; i++)
                {
                    traceObjects[i] = new ArrayList();
                }

                foreach (HTTraceEntry entry in traceEntries)
                {
                    if (entry == null)
                    {
                        startIndex++;
                    }
                    else
                    {
                        if (entry.IsTimestamp)
                        {
                            // clear out the 'outoforder' flag, so it will get recalculated
                            (entry as Timestamp).SetAsOutOfOrderTSC(false);
                        }
                        traceObjects[startIndex].Add(entry);
                    }

                    if (startIndex >= traceObjects.Length)
                    {
                        break;
                    }
                }
            }

            return traceObjects;
        }

        /// <summary>
        /// Repeatedly takes the head of whichever node list has the smallest adjusted timestamp
        /// until every list is empty, producing one interleaved list without null markers.
        /// </summary>
        private ArrayList MergeMemoryObjects(ArrayList traceEntries)
        {
            ArrayList mergedEntries = new ArrayList();
            ArrayList[] traceObjects = SeparateEntries(traceEntries);

            // Starts with node 0 as the preferred node for ties; afterwards the node last taken
            // from is preferred, keeping its equal-timestamp entries together.
            int latestEntry = GetLeastTimestamp(0, GetLatestEntries(traceObjects));
            while (latestEntry != -1)
            {
                mergedEntries.Add(traceObjects[latestEntry][0]);
                if (traceObjects[latestEntry].Count != 0)
                {
                    traceObjects[latestEntry].RemoveAt(0);
                }
                latestEntry = GetLeastTimestamp(latestEntry, GetLatestEntries(traceObjects));
            }

            return mergedEntries;
        }

        /// <summary>
        /// Returns each node's first remaining entry, null for empty lists, or null overall once
        /// all lists are empty, which ends the merge loop.
        /// </summary>
        protected HTTraceEntry[] GetLatestEntries(ArrayList[] traceObjects)
        {
            HTTraceEntry[] latestEntries = null;
            bool entriesFound = false;

            if (traceObjects != null)
            {
                latestEntries = new HTTraceEntry[traceObjects.Length];
                for (int i = 0; i < latestEntries.Length; i++)
                {
                    if ((traceObjects[i] != null) && (traceObjects[i].Count != 0))
                    {
                        latestEntries[i] = (traceObjects[i][0] as HTTraceEntry);
                        entriesFound = true;
                    }
                    else
                    {
                        latestEntries[i] = null;
                    }
                }

                if (!entriesFound)
                {
                    latestEntries = null;
                }
            }

            return latestEntries;
        }

        /// <summary>
        /// Returns the node whose head entry has the least timestamp after adding that node's
        /// timeDiffs offset, or -1 if none has one. timeDiffs must have at least entries.Length
        /// elements.
        /// </summary>
        protected int GetLeastTimestamp(int currentIndex, HTTraceEntry[] entries)
        {
            int i = 0;
            long tsLow = 0;
            long tsNext = 0;

            if ((entries == null) || (currentIndex < 0))
            {
                return -1;
            }

            // move to first available reference timestamp
            while ((i < entries.Length) && (entries[i] == null))
            {
                i++;
            }

            // no entries available
            if (i == entries.Length)
            {
                return -1;
            }

            // The first non-null head seeds the minimum; later heads replace it when strictly
            // smaller, or when equal and the head belongs to currentIndex.
            tsLow = (long)entries[i].Timestamp;
            tsLow += timeDiffs[i];
            HTTraceEntry entry;

            for (int j = (int)(i + 1); j < entries.Length; j++)
            {
                entry = entries[j];
                if (entry != null)
                {
                    tsNext = (long)entry.Timestamp;
                    tsNext += timeDiffs[j];
                    if ((tsNext < tsLow) || ((tsNext == tsLow) && (j == currentIndex)))
                    {
                        i = j;
                        tsLow = tsNext;
                    }
                }
            }

            if ((i < 0) || (i >= entries.Length) || (entries[i] == null))
            {
                i = -1;
            }

            return i;
        }

        /// <summary>
        /// Builds one register pair per node plus an extra final pair that is a second handle to
        /// node 0's registers, so node 0's counter is sampled both first and last.
        /// </summary>
        protected void CalcDiffs(int tapNode, out Register[] highReg, out Register[] lowReg)
        {
            // always have the high and low registers
            highReg = new PCIRegister[LANLETRA.HDT.Functions.PCB.Platform.Current.Count + 1];
            lowReg = new PCIRegister[LANLETRA.HDT.Functions.PCB.Platform.Current.Count + 1];
            ulong[] highValue = new ulong[highReg.Length];
            ulong[] lowValue = new ulong[lowReg.Length];

            if (HTTraceUtilities.TapNodeValid(tapNode))
            {
                // The CPU mask is set globally on PCIRegister before any register read below, and
                // only for a valid tap node.
                PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            }

            // locate the timestamp counter registers of each node
            for (int i = 0; i < LANLETRA.HDT.Functions.PCB.Platform.Current.Count; i++)
            {
                // Only one Func for all modes
                PCIDevice dev = HTTraceUtilities.GetPCIDevice(HTTraceUtilities.HTTRACE_BUS, HTTraceUtilities.FIRST_HT_DEVICE + i, HTTraceUtilities.HTTRACE_FUNCTION);

                if (dev != null)
                {
                    highReg[i] = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.TSC_HIGH_REG);
                    lowReg[i] = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.TSC_LOW_REG);

                    // do this outside so it only gets done once
                    if (i == 0)
                    {
                        highReg[highReg.Length - 1] = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.TSC_HIGH_REG);
                        lowReg[lowReg.Length - 1] = dev.PCIRegisterList.RegisterByName(HTTraceUtilities.TSC_LOW_REG);
                    }
                }
            }

            // capture current timestamp value for any 'other' reference clocks
            for (int i = 0; i < highReg.Length; i++)
            {
                // Registers are read in node order, which CalculateTimeDiff relies on when
                // spreading node 0's elapsed time evenly across the reads.
                highReg[i].ReadTarget();
                lowReg[i].ReadTarget();

                highValue[i] = highReg[i].Value;
                lowValue[i] = lowReg[i].Value;
            }

            CalculateTimeDiff(highValue, lowValue);
        }

        /// <summary>
        /// Assumes the samples were taken at equal intervals between the first and second reading
        /// of node 0. For example, with two nodes, node 0 at 1000, node 1 at 5000 and node 0 again
        /// at 1100, the step is 50. That gives offsets 0 and 1050 - 5000 = -3950.
        /// </summary>
        protected void CalculateTimeDiff(ulong[] high, ulong[] low)
        {
            if ((high != null) && low != null && (high.Length > 1) && (low.Length > 1))
            {
                ulong time0;
                ulong time1;
                int cnt = high.Length - 1;
                time0 = GetTSC(high[0], low[0]);
                time1 = GetTSC(high[cnt], low[cnt]);
                long diff = (long)((time1 - time0) / (ulong)cnt);
                long t0 = 0;
                // Sized to the node count, excluding the extra final sample.
                timeDiffs = new long[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    t0 = ((long)time0 + (diff * i)) - (long)GetTSC(high[i], low[i]);
                    timeDiffs[i] = t0;
                }
            }
        }

        protected ulong GetTSC(ulong high, ulong low)
        {
            ulong time;
            // For example high 1 and low 5 give 0x100000005; low is expected to fit in 32 bits.
            time = (high << 32);
            time |= low;
            return time;
        }

        /// <summary>
        /// Writes every memory object's bytes back to back in list order, and any exception turns
        /// the result into false.
        /// </summary>
        public bool SaveToMemoryDumpFile(System.IO.FileStream fs)
        {
            byte[] bytes;
            bool retVal = false;

            try
            {
                if ((fs != null) && (this.memoryObjects != null))
                {
                    foreach (MemDisasmObj obj in memoryObjects)
                    {
                        if (obj != null)
                        {
                            bytes = (obj as LANLETRA.HDT.Functions.Memory.MemDisasmObj).GetMemBytes(0, obj.NumOfBytes);
                            if (bytes != null)
                            {
                                fs.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                    // Success is judged by the stream's total length, which also counts content
                    // the stream held before this call.
                    retVal = (fs.Length != 0);
                }
            }
            catch
            {
                retVal = false;           
            }

            return retVal;
        }

        /// <summary>
        /// Loads the whole file as one memory object and decodes all of it in TCB, single-node mode
        /// with zero-filled address arrays, replacing any previous state.
        /// </summary>
        public bool LoadMemoryDumpFile(System.IO.FileStream fs)
        {
            byte[] bytes;
            bool retVal = false;
            ArrayList memObjList = new ArrayList();
            HDTLib.SPBMemDisasmObj memObj = new HDTLib.SPBMemDisasmObj();

            if ((fs != null) && (fs.Length > 0))
            {
                bytes = new byte[fs.Length];
                // Reads the file into a buffer sized to its whole length.
                fs.Read(bytes, 0, (int)fs.Length);
                memObj.CreateDummyBuffer((uint)bytes.Length);
                memObj.SetMemBytes(0, bytes, false);
                memObjList.Add(memObj);
                SetupTraceEntries(0, true, memObjList, false, null, null, null);
                CreateTraceEntries(0, 0, 0, (int)fs.Length);
                retVal = true;
            }

            return retVal;
        }

        #region IHDTController Members

        public ControllerData ControllerData
        {
            get
            {
                // Each read makes a new snapshot object that shares the current traceEntries list
                // rather than a copy.
                return new HTTAnalyzerControllerData(traceEntries, m_isTCB);
            }
            set
            {
                // A value of any other type leaves data null, and the next line then throws.
                HTTAnalyzerControllerData data = value as HTTAnalyzerControllerData;
                dumpedTraceEntries = data.m_traceEntries;
                // Both lists point at the same restored instance, matching the state
                // CreateTraceEntries leaves behind.
                traceEntries = dumpedTraceEntries;
                m_isTCB = data.m_isTCB;
            }
        }

        #endregion

        [Serializable]
        public class HTTAnalyzerControllerData : ControllerData
        {
            public bool m_isTCB;
            public ArrayList m_traceEntries;

            public HTTAnalyzerControllerData(ArrayList traceEntries,
                bool isTCB)
            {
                this.m_traceEntries = traceEntries;
                this.m_isTCB = isTCB;
            }

            /// <summary>
            /// Restores the two fields from the keys written by GetObjectData, so the key names
            /// must stay identical in both methods.
            /// </summary>
            public HTTAnalyzerControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                this.m_traceEntries = (ArrayList)info.GetValue("traceEntries", typeof(ArrayList));
                this.m_isTCB = (bool)info.GetValue("isTCB", typeof(bool));
            }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("traceEntries", this.m_traceEntries);
                info.AddValue("isTCB", this.m_isTCB);
            }
        }
    }
}
