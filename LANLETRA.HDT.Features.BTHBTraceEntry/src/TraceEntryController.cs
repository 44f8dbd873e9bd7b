using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using System;
using System.Collections;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
    using BTHBTraceEntry = LANLETRA.HDT.Functions.BTHB.BTHBTraceEntry;

    /// <summary>
    /// Serializable ControllerData class for Trace node entry parameters
    /// </summary>
    [Serializable]
    public class TraceEntryControllerData : ControllerData
    {
        #region Public Variables

        /// <summary>
        /// These are the complete, unfiltered entries, and the list itself is what gets serialized.
        /// </summary>
        public ArrayList m_traceEntries;

        #endregion

        #region Constructors

        /// <summary>
        /// Deserialization constructor for the TraceEntry controller data
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TraceEntryControllerData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or restoring saved data fails.
            this.m_traceEntries = (ArrayList)info.GetValue("TraceEntryController_traceEntries", typeof(ArrayList));
        }

        /// <summary>
        /// Constructor that takes a ArrayList parameter 
        /// </summary>
        /// <param name="traceEntries">Completely unfiltered trace entries</param>
        public TraceEntryControllerData(ArrayList traceEntries)
        {
            m_traceEntries = traceEntries;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Serializes the Trace node entries variables
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The list is stored under a fixed key that the deserialization constructor reads
            // back.
            info.AddValue("TraceEntryController_traceEntries", this.m_traceEntries);
        }

        #endregion
    }

    /// <summary>
    /// Controller for TraceEntry DTI
    /// </summary>
    public class TraceEntryController : HDT.HDTLib.IHDTController
    {
        #region Constructors

        /// <summary>
        /// Empty constructor
        /// </summary>
        public TraceEntryController()
        {
        }

        #endregion

        #region Public Variables

        public ArrayList traceEntries;
        public ArrayList dumpedTraceEntries;

        #endregion

        #region Public Functions

        /// <summary>
        /// Takes a list of trace entries and returns a subset of the list based on the tags also given
        /// </summary>
        /// <param name="traceEntries">List of all trace entries</param>
        /// <param name="tags">Arraylist of tags the user wants to keep</param>
        /// <returns></returns>
        public ArrayList FilterTraceEntries(ArrayList traceEntries, ArrayList tags)
        {
            // Default value is false
            return FilterTraceEntries(traceEntries, tags, false);
        }

        /// <summary>
        /// Takes a list of trace entries and returns a subset of the list based on the tags also given
        /// </summary>
        /// <param name="traceEntries">List of all trace entries</param>
        /// <param name="tags">Arraylist of tags the user wants to keep</param>
        /// <returns></returns>
        public ArrayList FilterTraceEntries(ArrayList traceEntries, ArrayList tags, bool traceSuspend)
        {
            ArrayList returnList = new ArrayList();
            BTHBTraceEntry entry = null;
            int tag;
            // Entry numbers start at 2. Each kept entry adds one, and tags 3, 4, 6 and 11 add one
            // more for their two address lines. For example, keeping tags 1, 3 and 5 numbers them
            // 2, 3 and 6.
            int entryCount = 2; // Start the entry number at 2
            // A null input gives null rather than an empty list, so callers must tell "no input"
            // apart from "nothing matched".
            if (traceEntries == null || tags == null)
            {
                return null;
            }
            for (int i = 0; i < traceEntries.Count; i++)
            {
                // A non-trace element makes entry null, and the next member access then throws.
                entry = traceEntries[i] as BTHBTraceEntry;

                // If we're doing suspend only, weed out non-suspend traces
                if (traceSuspend && entry.SU <= 0)
                    continue;

                // If we're doing suspend only and the tags list is empty, then gen a new entry with parts and give it back
                // Would be same if no tags, but no reason to check everything when we need all the parts in that case
                if (traceSuspend && entry.SU > 0 && tags.Count <= 0)
                {
                    // A new entry is built instead of reusing the original, so the source list
                    // keeps its own numbering while this copy gets entryCount.
                    BTHBTraceEntry genEntry = new BTHBTraceEntry(entry.Tag, entry.EntryHigh, entry.EntryLow, entry.OffsetFromBase, entryCount);

                    // Copy over the flags
                    genEntry.flagPG = entry.flagPG;
                    genEntry.flagPE = entry.flagPE;
                    genEntry.flagD = entry.flagD;
                    genEntry.flagVM = entry.flagVM;
                    genEntry.flagSM = entry.flagSM;
                    genEntry.flagSU = entry.flagSU;
                    genEntry.flagL = entry.flagL;
                    genEntry.flagLMA = entry.flagLMA;
                    genEntry.flagREX = entry.flagREX;
                    genEntry.TimeStamp = entry.TimeStamp;

                    entryCount++;
                    // Special address holding cases
                    // Tacks on 2 extra to compensate for the 2 hidden address lines on tags 3, 4, 6 and 11
                    if (genEntry.Tag == 3 || genEntry.Tag == 4 || genEntry.Tag == 6 || genEntry.Tag == 11)
                    {
                        entryCount++;
                    }

                    returnList.Add(genEntry);

                    continue;
                }


                // An entry is kept at most once; the break stops duplicate tags in the list from
                // adding it twice.
                for (int j = 0; j < tags.Count; j++)
                {
                    tag = (int)tags[j];
                    if (tag == entry.Tag)
                    {
                        // The flags are not part of the constructor, so each one is copied by
                        // hand. A flag added to the entry type must be copied in all four copy
                        // blocks.
                        BTHBTraceEntry tempEntry = new BTHBTraceEntry(entry.Tag, entry.EntryHigh, entry.EntryLow, entry.OffsetFromBase, entryCount);

                        // Copy over the flags
                        tempEntry.flagPG = entry.flagPG;
                        tempEntry.flagPE = entry.flagPE;
                        tempEntry.flagD = entry.flagD;
                        tempEntry.flagVM = entry.flagVM;
                        tempEntry.flagSM = entry.flagSM;
                        tempEntry.flagSU = entry.flagSU;
                        tempEntry.flagL = entry.flagL;
                        tempEntry.flagLMA = entry.flagLMA;
                        tempEntry.flagREX = entry.flagREX;
                        tempEntry.TimeStamp = entry.TimeStamp;

                        entryCount++;
                        // Special address holding cases
                        // Tacks on 2 extra to compensate for the 2 hidden address lines on tags 3, 4, 6 and 11
                        if (tempEntry.Tag == 3 || tempEntry.Tag == 4 || tempEntry.Tag == 6 || tempEntry.Tag == 11)
                        {
                            entryCount++;
                        }

                        returnList.Add(tempEntry);
                        break;
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Takes a list of trace entries and returns a subset of the list based on the given filter selection
        /// </summary>
        /// <param name="traceEntries">List of all trace entries</param>
        /// <param name="selFilter">Selected filter</param>
        /// <returns></returns>
        public ArrayList FilterTraceEntriesSelector(ArrayList traceEntries, uint selFilter)
        {
            ArrayList returnList = new ArrayList();
            BTHBTraceEntry entry = null;
            int entryCount = 2; // Start the entry number at 2

            if (traceEntries == null)
            {
                return null;
            }

            for (int i = 0; i < traceEntries.Count; i++)
            {
                entry = traceEntries[i] as BTHBTraceEntry;

                // First check the EntryLow/MacroCount field (big endian for the 2 bytes at bits 48-63)
                string filterTest = "" + entry.EntryLow[9].ToString("X2") + entry.EntryLow[8].ToString("X2");
                // The two bytes are joined as hex text with byte 9 first, so byte 9 is the high
                // byte. For example, EntryLow[9]=0x01 and EntryLow[8]=0x2A give "012A", which is
                // 298.
                uint numFilterTest = Convert.ToUInt32(filterTest, 16);
                // An entry is kept if either its low or its high 16-bit field matches. The low
                // field is tested first, and the continue keeps a match on both from being added
                // twice.
                if (numFilterTest == selFilter)
                {
                    BTHBTraceEntry tempEntry = new BTHBTraceEntry(entry.Tag, entry.EntryHigh, entry.EntryLow, entry.OffsetFromBase, entryCount);

                    // Copy over the flags
                    tempEntry.flagPG = entry.flagPG;
                    tempEntry.flagPE = entry.flagPE;
                    tempEntry.flagD = entry.flagD;
                    tempEntry.flagVM = entry.flagVM;
                    tempEntry.flagSM = entry.flagSM;
                    tempEntry.flagSU = entry.flagSU;
                    tempEntry.flagL = entry.flagL;
                    tempEntry.flagLMA = entry.flagLMA;
                    tempEntry.flagREX = entry.flagREX;
                    tempEntry.TimeStamp = entry.TimeStamp;

                    entryCount++;
                    // Special address holding cases
                    // Tacks on 2 extra to compensate for the 2 hidden address lines on tags 3, 4, 6 and 11
                    if (tempEntry.Tag == 3 || tempEntry.Tag == 4 || tempEntry.Tag == 6 || tempEntry.Tag == 11)
                    {
                        entryCount++;
                    }

                    returnList.Add(tempEntry);
                    continue;
                }

                // If we don't have the high entry, skip it
                if (entry.EntryHigh == null)
                {
                    continue;
                }

                // Check the EntryHigh/MROMCount field (big endian for the 2 bytes at bits 48-63)
                filterTest = "" + entry.EntryHigh[9].ToString("X2") + entry.EntryHigh[8].ToString("X2");
                numFilterTest = Convert.ToUInt32(filterTest, 16);
                if (numFilterTest == selFilter)
                {
                    BTHBTraceEntry tempEntry = new BTHBTraceEntry(entry.Tag, entry.EntryHigh, entry.EntryLow, entry.OffsetFromBase, entryCount);

                    // Copy over the flags
                    tempEntry.flagPG = entry.flagPG;
                    tempEntry.flagPE = entry.flagPE;
                    tempEntry.flagD = entry.flagD;
                    tempEntry.flagVM = entry.flagVM;
                    tempEntry.flagSM = entry.flagSM;
                    tempEntry.flagSU = entry.flagSU;
                    tempEntry.flagL = entry.flagL;
                    tempEntry.flagLMA = entry.flagLMA;
                    tempEntry.flagREX = entry.flagREX;
                    tempEntry.TimeStamp = entry.TimeStamp;

                    entryCount++;
                    // Special address holding cases
                    // Tacks on 2 extra to compensate for the 2 hidden address lines on tags 3, 4, 6 and 11
                    if (tempEntry.Tag == 3 || tempEntry.Tag == 4 || tempEntry.Tag == 6 || tempEntry.Tag == 11)
                    {
                        entryCount++;
                    }

                    returnList.Add(tempEntry);
                    continue;
                }
            }
            return returnList;
        }


        /// <summary>
        /// Takes the start and end addresses from a user loaded .hbtrc file and create new memory objects to match
        /// </summary>
        /// <param name="startAddress">The start address contained in the .hbtrc file</param>
        /// <param name="stopAddress">The end address to dump</param>
        /// <param name="memObjs">List to add the finished memory lists to</param>
        /// <param name="node">The node to pull the objs from</param>
        /// <param name="core">The core to pull the objs from</param>
        /// <returns></returns>
        public bool RequestMemoryObject(ref UInt64 startAddress, ref UInt64 stopAddress, ref ArrayList memObjs, int node, int core)
        {
            SPBMemDisasmObj memory1 = null;
            SPBMemDisasmObj memory2 = null;
            UInt64 size;
            int alignment = 12; // Used for alignment purposes
            UInt64 subAlign;

            bool retVal = true;
            // The buffer start and end are read from the selected node and core's registers, but
            // the memory objects below are always created on Platform.Current[0, 0].
            Register regStart = Platform.Current[node, core].RegisterArray.RegByID("300C0011007");
            Register regEnd = Platform.Current[node, core].RegisterArray.RegByID("300C0011009");

            // The target is read first so that Value holds the current hardware bounds before any
            // address arithmetic.
            regStart.ReadTarget();
            regEnd.ReadTarget();

            // Align the startAddress relative to the buffer start
            subAlign = startAddress - regStart.Value;
            // Rounds the offset from the buffer start down to a multiple of 12 bytes, so reads
            // begin on an entry boundary measured from the buffer base. For example, a base of
            // 0x1000 and a start of 0x1011 give an offset of 17, which becomes 12, so the start
            // moves to 0x100C.
            subAlign = subAlign - (subAlign % (ulong)alignment);
            // startAddress is passed by ref, so the caller sees the aligned start. It can move
            // below the requested value but never below regStart.Value.
            startAddress = regStart.Value + subAlign;

            memory1 = new SPBMemDisasmObj();

            // Do a lightweight check to see if we need to exit right away
            if ((stopAddress == startAddress) || 
                (startAddress < regStart.Value) ||
                (startAddress > regEnd.Value) ||
                (stopAddress < regStart.Value) ||
                (stopAddress > regEnd.Value))
            {
                retVal = false;
            }
            // If the stopAddress is greater than the startAddress, we can do a normal dump, otherwise
            // we need to use the ITRC dump start and end addresses to loop around
            else if (stopAddress > startAddress)
            {
                // If the stop address is greater than the end of our buffer, truncate it
                if (stopAddress > regEnd.Value)
                {
                    stopAddress = regEnd.Value;
                }
                size = stopAddress - startAddress;

                // size is cast to 32 bits, so a range above 4 GB would be cut short by the cast.
                memory1.Create(Platform.Current[0, 0], 0, startAddress,
                    (ADDRESS_TYPE)0, (UInt32)size, false,
                    576, 0);
            }
            else // stopAddress < startAddress, a looping read is needed
            {
                // Deserialized the ITRC dump start and end addresses
                if ((regStart != null) && (regEnd != null))
                {
                    regEnd.ReadTarget();
                    // Adds one because regEnd is treated as inclusive here, so the first read runs
                    // through the last byte of the buffer.
                    size = regEnd.Value - startAddress + 1;
                    memory1.Create(Platform.Current[0, 0], 0, startAddress,
                        (ADDRESS_TYPE)0, (UInt32)size, false,
                        576, 0);  // First memory object goes from startAddress to ITRC end

                    // If we have a first memory object, create the second one
                    memory2 = new SPBMemDisasmObj();
                    if (memory2 != null)
                    {
                        regStart.ReadTarget();
                        // Unlike the first read, this size excludes stopAddress itself. The second
                        // read covers the buffer base up to, but not including, the stop address.
                        size = stopAddress - regStart.Value;
                        memory2.Create(Platform.Current[0, 0], 0, regStart.Value,
                            (ADDRESS_TYPE)0, (UInt32)size, false,
                            576, 0);  // Second memory object dumps from ITRC start to our trace dump end
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else
                {
                    retVal = false;
                }
            }

            if (retVal)
            {
                memory1.ReadTarget();

                if (memory2 != null)
                {
                    memory2.ReadTarget();
                }

                // memory2 is always added, even when no wrap was needed. In that case the second
                // slot is null, so callers must expect two items and check the second one for
                // null.
                memObjs.Add(memory1);
                memObjs.Add(memory2);
            }

            return retVal;
        }

	#endregion

        #region Properties

        /// <summary>
        /// Property to get the current controller data for serialization
        /// </summary>
        public TraceEntryControllerData ControllerData
        {
            get
            {
                // Only dumpedTraceEntries is saved. Filtered views are rebuilt from it after a
                // restore.
                return (new TraceEntryControllerData(this.dumpedTraceEntries));
            }
            set
            {
                TraceEntryControllerData data = value;

                this.dumpedTraceEntries = data.m_traceEntries;
                // After a restore both fields refer to the same list, so a change made through one
                // shows through the other.
                this.traceEntries = dumpedTraceEntries;
            }
        }
        #endregion
    }
}
