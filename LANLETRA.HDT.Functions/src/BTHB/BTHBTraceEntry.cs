/*
 * Turns a memory dump of 12-byte trace records into a list of entry objects and exposes the fields
 * packed into each record. CreateTraceEntries joins two memory objects into one and walks the
 * bytes with BuildTraceEntriesFromMemoryObject, where tags 3, 4, 6 and 11 take two records per
 * entry. It then folds each tag 10 entry into the entry before it with SetTimeStamps, maps the tag
 * 8 indexes onto the merged list and marks mode bits that changed from one entry to the next. Line
 * numbers start at 2 and advance by the number of records an entry spans.
 */
using System;
using System.Collections;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions.BTHB
{
    /// <summary>
    /// A single entry of the branch trace buffer
    /// </summary>
    [Serializable()]
    public class BTHBTraceEntry
    {
        /// <summary>
        /// Keeps the record arrays as given: low is the first 12-byte record, and high is the
        /// second record of a two-record entry or null. NumLines becomes 2 only when high is
        /// supplied, so it follows the arrays passed in, not the tag.
        /// </summary>
        public BTHBTraceEntry( int tag, byte[] high, byte[] low, ulong offset, int lineNumber )
        {
            m_Tag = tag;
            m_EntryHigh = high;
            m_EntryLow = low;
            m_lineNumber = lineNumber;
            m_offsetFromBase = offset;
            if ( high != null )
                m_numLines = 2;

            // Tags parsed from a record are the upper four bits of byte 11, so they fall in 0 to
            // 15; any other value passed in gets an empty description.
            switch ( tag )
            {
                case 0:  m_Comments = "Trace Start"; break;
                case 1:  m_Comments = "Conditional Branch Bit Map"; break;
                case 2:  m_Comments = "JMP, CALL, RET, SYSCALL, or SYSRET"; break;
                case 3:  m_Comments = "Instruction Breakpoint, Exceptions"; break;
                case 4:  m_Comments = "INTR, NMI, INT, INTO, BOUND, or INT3"; break;
                case 5:  m_Comments = "IRET"; break;
                case 6:  m_Comments = "System Management Interrupt"; break;
                case 7:  m_Comments = "RSM"; break;
                case 8:  m_Comments = "Register Load"; break;
                case 9:  m_Comments = "User Supplied Trace Message"; break;
                case 10: m_Comments = "Time Stamp Counter (63:00)"; break;
                case 11: m_Comments = "Data Breakpoints"; break;
                case 12:
                case 13:
                case 14:
                case 15: m_Comments = "Reserved"; break;
                default: m_Comments = ""; break;
            }
        }

        /// <summary>
        /// Same as the overload below, with a local index list whose contents are discarded.
        /// </summary>
        public static ArrayList CreateTraceEntries( ArrayList memObjs, ulong baseAddr, ulong limitAddr )
        {
            ArrayList regLoadEntryIndexes = new ArrayList();
            return CreateTraceEntries( memObjs, baseAddr, limitAddr, ref regLoadEntryIndexes );
        }

        public static ArrayList CreateTraceEntries( ArrayList memObjs, ulong baseAddr, ulong limitAddr, ref ArrayList regLoadEntryIndexes )
        {
            // Only the first two memory objects are used; fewer than two gives null, and any
            // further ones are ignored.
            if ( memObjs == null || memObjs.Count < 2 )
                return null;

            // The second object's bytes are appended onto the first, so memObjs[0] itself ends up
            // holding the whole buffer.
            MemDisasmObj combined = CombineMemoryObjects( (MemDisasmObj)memObjs[0], (MemDisasmObj)memObjs[1] );
            if ( combined == null )
                return null;

            ArrayList entries = BuildTraceEntriesFromMemoryObject( combined, baseAddr, limitAddr, ref regLoadEntryIndexes );
            ArrayList unmerged = entries;
            // Time stamps are folded in before flags are compared, so flags are compared between
            // neighbouring entries that are not time stamp entries. The register load indexes
            // then follow their entries into the merged list.
            entries = SetTimeStamps( entries );
            // Each index is mapped through the object it pointed to. Register load entries have
            // tag 8 and SetTimeStamps drops only tag 10 entries, so IndexOf finds each of them.
            for ( int i=0; regLoadEntryIndexes != null && i<regLoadEntryIndexes.Count; i++ )
                regLoadEntryIndexes[i] = entries.IndexOf( unmerged[(int)regLoadEntryIndexes[i]] );
            // Starting at 1 compares every entry with the one before it; the first entry keeps all
            // change flags false.
            for ( int i=1; i<entries.Count; i++ )
            {
                BTHBTraceEntry curr = entries[i] as BTHBTraceEntry;
                BTHBTraceEntry prev = entries[i-1] as BTHBTraceEntry;
                MarkTraceDifferences( ref curr, ref prev );
            }
            return entries;
        }

        /// <summary>
        /// Appends the bytes of the second memory object to the first one
        /// </summary>
        public static MemDisasmObj CombineMemoryObjects( MemDisasmObj memObj, MemDisasmObj memObj2 )
        {
            // A null first object gives null; a null second object returns the first unchanged.
            if ( memObj == null )
                return null;

            if ( memObj2 != null )
            {
                // The result is the first object's bytes followed by the second's, e.g. 96 and 48
                // bytes give 144, with the second object beginning at offset 96.
                byte[] combined = new byte[ memObj.NumOfBytes + memObj2.NumOfBytes ];
                for ( int i=0; i<memObj.NumOfBytes; i++ )
                    combined[i] = memObj.GetMemByte( (uint)i );
                for ( int i=0; i<memObj2.NumOfBytes; i++ )
                    combined[i + memObj.NumOfBytes] = memObj2.GetMemByte( (uint)i );

                // The first object is recreated at its own start address with the combined length
                // and then filled from offset 0, so the caller's object is modified and returned
                // rather than a new one.
                memObj.Create( Platform.Current[0, 0], 0, memObj.StartAddress, ADDRESS_TYPE.PHYSICAL,
                    (uint)combined.Length, true, 576, 0 );
                memObj.SetMemBytes( 0, combined, true );
            }
            return memObj;
        }

        /// <summary>
        /// Flags the mode bits that changed since the previous entry
        /// </summary>
        public static bool MarkTraceDifferences( ref BTHBTraceEntry currEntry, ref BTHBTraceEntry prevEntry )
        {
            // Returns false only when either entry is null; otherwise true, whether or not any bit
            // differed.
            if ( prevEntry == null || currEntry == null )
                return false;

            byte[] curr = currEntry.EntryLow;
            byte[] prev = prevEntry.EntryLow;

            // Each test isolates one mode bit in bytes 10 and 11 of the first record, the same
            // bits the REX to PG properties read. Flags are only set here, not cleared, so a flag
            // set earlier stays set.
            if ( (curr[10] & 0x08) != (prev[10] & 0x08) )
                currEntry.flagREX = true;
            if ( (curr[10] & 0x10) != (prev[10] & 0x10) )
                currEntry.flagLMA = true;
            if ( (curr[10] & 0x20) != (prev[10] & 0x20) )
                currEntry.flagL = true;
            if ( (curr[10] & 0x40) != (prev[10] & 0x40) )
                currEntry.flagSU = true;
            if ( (curr[10] & 0x80) != (prev[10] & 0x80) )
                currEntry.flagSM = true;
            if ( (curr[11] & 0x01) != (prev[11] & 0x01) )
                currEntry.flagVM = true;
            if ( (curr[11] & 0x02) != (prev[11] & 0x02) )
                currEntry.flagD = true;
            if ( (curr[11] & 0x04) != (prev[11] & 0x04) )
                currEntry.flagPE = true;
            if ( (curr[11] & 0x08) != (prev[11] & 0x08) )
                currEntry.flagPG = true;

            return true;
        }

        public static ArrayList BuildTraceEntriesFromMemoryObject( MemDisasmObj memObj, ulong baseAddr, ulong limitAddr, ref ArrayList regLoadEntryIndexes )
        {
            byte[] low, high;
            bool truncated = false;
            // Numbering starts at 2, as in ResetLineNumbers and SetTimeStamps. It advances by the
            // records an entry spans, even for entries dropped as truncated.
            int lineNumber = 2;
            ulong offset = 0;
            ArrayList entries = new ArrayList();

            if ( memObj == null )
                return null;

            int pos = 0;
            while ( pos < memObj.NumOfBytes )
            {
                low = null;
                high = null;
                truncated = false;
                try
                {
                    int tag;
                    // pos is 0 only on the first pass, so this alignment runs once per walk.
                    if ( pos == 0 )
                    {
                        // Skip leading second lines of two line entries
                        int start = pos - NUM_BYTES_PER_ENTRY;
                        // Records are read from the start until one carries a tag other than 3, 4,
                        // 6 or 11; an exception while reading ends the walk through the catch
                        // below.
                        do
                        {
                            start += NUM_BYTES_PER_ENTRY;
                            low = memObj.GetMemBytes( (uint)start, (uint)NUM_BYTES_PER_ENTRY );
                            tag = low[11] >> 4;
                        } while ( IsTwoLineTag( tag ) );

                        // Only the parity of that record's position is kept. If records 0 to 2
                        // carry two-record tags and record 3 does not, start is 36 and reduces to
                        // 12, so the walk begins at record 1 and pairs it with record 2.
                        while ( start >= 2 * NUM_BYTES_PER_ENTRY )
                            start -= 2 * NUM_BYTES_PER_ENTRY;
                        pos = start;
                    }

                    low = memObj.GetMemBytes( (uint)pos, (uint)NUM_BYTES_PER_ENTRY );
                    // The offset is measured from baseAddr and wraps past limitAddr. With baseAddr
                    // 0x1000, limitAddr 0x1FFF, StartAddress 0x1F00 and pos 0x200, the offset
                    // 0x1100 would land at 0x2100, so it becomes 0x1100 - 0xFFF - 1 = 0x100.
                    offset = (ulong)pos + (memObj.StartAddress - baseAddr);
                    if ( offset + baseAddr > limitAddr )
                        offset = offset - (limitAddr - baseAddr) - 1;

                    tag = low[11] >> 4;
                    if ( IsTwoLineTag( tag ) )
                    {
                        pos += NUM_BYTES_PER_ENTRY;
                        // The second record is read only if all 12 of its bytes lie inside the
                        // object; otherwise the entry is marked truncated and is not added.
                        if ( pos <= (long)memObj.NumOfBytes - NUM_BYTES_PER_ENTRY )
                            high = memObj.GetMemBytes( (uint)pos, (uint)NUM_BYTES_PER_ENTRY );
                        else
                            truncated = true;
                    }

                    if ( !truncated )
                        entries.Add( new BTHBTraceEntry( tag, high, low, offset, lineNumber ) );

                    lineNumber++;
                    if ( IsTwoLineTag( tag ) )
                        lineNumber++;

                    // Recorded after the Add, so the index points at the entry just created; tag 8
                    // entries span one record and are never truncated.
                    if ( regLoadEntryIndexes != null && tag == 8 )
                        regLoadEntryIndexes.Add( entries.Count - 1 );
                }
                catch
                {
                    // Any failure while reading ends the walk and returns the entries built so far
                    // instead of throwing.
                    return entries;
                }
                // Moves past the current record; for a two-record entry, pos already sits on its
                // second record.
                pos += NUM_BYTES_PER_ENTRY;
            }
            return entries;
        }

        public static ArrayList BuildTraceEntriesFromMemoryObject( MemDisasmObj memObj, ulong baseAddr, ulong limitAddr )
        {
            ArrayList regLoadEntryIndexes = new ArrayList();
            return BuildTraceEntriesFromMemoryObject( memObj, baseAddr, limitAddr, ref regLoadEntryIndexes );
        }

        /// <summary>
        /// Recomputes numbering after a list has been edited. Every element must be a
        /// BTHBTraceEntry, since the as-cast otherwise gives null and the property set throws.
        /// </summary>
        public static void ResetLineNumbers( ref ArrayList traceEntries )
        {
            int lineNumber = 2;
            for ( int i=0; i<traceEntries.Count; i++ )
            {
                BTHBTraceEntry entry = traceEntries[i] as BTHBTraceEntry;
                entry.LineNumber = lineNumber;
                lineNumber++;
                if ( IsTwoLineTag( entry.Tag ) )
                    lineNumber++;
            }
        }

        /// <summary>
        /// Moves time stamp entries onto the entry before them
        /// </summary>
        public static ArrayList SetTimeStamps( ArrayList traceEntries )
        {
            // Kept entries are numbered afresh from 2 here, so removed time stamp entries leave no
            // gaps in the numbering.
            ArrayList ret = new ArrayList();
            int lineNumber = 2;
            // The loop runs once past the last entry (curr null there), so the last entry, or a
            // lone one, is added and numbered as prev. A trailing time stamp entry is skipped.
            for ( int i=1; i<=traceEntries.Count; i++ )
            {
                BTHBTraceEntry curr = i < traceEntries.Count ? traceEntries[i] as BTHBTraceEntry : null;
                BTHBTraceEntry prev = traceEntries[i-1] as BTHBTraceEntry;
                // Only the entry right before a tag 10 entry receives its value, read from the
                // first 8 bytes of that entry's first record. A time stamp entry at index 0, or
                // one right after a folded time stamp, is reached as prev and stays in the list as
                // an ordinary entry.
                if ( curr != null && curr.Tag == 10 )
                {
                    prev.TimeStampExists = true;
                    prev.TimeStamp = ToUInt64( curr.EntryLow );
                    // Skipping the time stamp entry keeps it out of the result and out of the
                    // numbering.
                    i++;
                }

                prev.LineNumber = lineNumber;
                lineNumber++;
                if ( IsTwoLineTag( prev.Tag ) )
                    lineNumber++;

                ret.Add( prev );
            }
            return ret;
        }

        public int Tag { get { return m_Tag; } }

        public string Comment { get { return m_Comments; } }

        public int LineNumber
        {
            get { return m_lineNumber; }
            set { m_lineNumber = value; }
        }

        public ulong OffsetFromBase { get { return m_offsetFromBase; } }

        public byte[] EntryHigh { get { return m_EntryHigh; } }

        public byte[] EntryLow { get { return m_EntryLow; } }

        public bool TimeStampExists
        {
            get { return m_timeStampExists; }
            set { m_timeStampExists = value; }
        }

        public ulong TimeStamp
        {
            get { return m_timeStamp; }
            set { m_timeStamp = value; }
        }

        /// <summary>
        /// Bytes 0 to 7 of the first record, read as a little-endian 64-bit value.
        /// </summary>
        public ulong FirstLineAddress { get { return ToUInt64( m_EntryLow ); } }

        public ushort FirstLineSelector
        {
            // Bytes 8 and 9 of the first record, with byte 9 as the high byte.
            get { return (ushort)((m_EntryLow[9] << 8) + m_EntryLow[8]); }
        }

        public ulong SecondLineAddress
        {
            get
            {
                if ( m_EntryHigh != null && m_EntryHigh.Length > 0 )
                    return ToUInt64( m_EntryHigh );
                // Single-record entries have no second line; ulong.MaxValue here and 0xFFFF below
                // stand for that absent value.
                return ulong.MaxValue;
            }
        }

        public ushort SecondLineSelector
        {
            get
            {
                ushort selector = 0xFFFF;
                if ( m_EntryHigh != null && m_EntryHigh.Length > 0 )
                    selector = (ushort)((m_EntryHigh[9] << 8) + m_EntryHigh[8]);
                return selector;
            }
        }

        /// <summary>
        /// The low three bits of byte 10. Bits 3 to 7 of byte 10 and bits 0 to 3 of byte 11 hold
        /// the mode bits below, and bits 4 to 7 of byte 11 hold the tag.
        /// </summary>
        public byte FirstLineNotUsedField { get { return (byte)(m_EntryLow[10] & 0x07); } }

        public uint PG { get { return (m_EntryLow[11] & 0x08) > 0 ? 1u : 0u; } }

        public uint PE { get { return (m_EntryLow[11] & 0x04) > 0 ? 1u : 0u; } }

        public uint D { get { return (m_EntryLow[11] & 0x02) > 0 ? 1u : 0u; } }

        public uint VM { get { return (m_EntryLow[11] & 0x01) > 0 ? 1u : 0u; } }

        public uint SM { get { return (m_EntryLow[10] & 0x80) > 0 ? 1u : 0u; } }

        public uint SU { get { return (m_EntryLow[10] & 0x40) > 0 ? 1u : 0u; } }

        public uint L { get { return (m_EntryLow[10] & 0x20) > 0 ? 1u : 0u; } }

        public uint LMA { get { return (m_EntryLow[10] & 0x10) > 0 ? 1u : 0u; } }

        public uint REX { get { return (m_EntryLow[10] & 0x08) > 0 ? 1u : 0u; } }

        public int NumLines { get { return m_numLines; } }

        private static bool IsTwoLineTag( int tag )
        {
            return tag == 3 || tag == 4 || tag == 6 || tag == 11;
        }

        /// <summary>
        /// Reads bytes 7 down to 0, so byte 0 ends up least significant: bytes 0x10, 0x20 and six
        /// zeros give 0x2010. The array must hold at least 8 bytes.
        /// </summary>
        private static ulong ToUInt64( byte[] bytes )
        {
            ulong ret = 0;
            for ( int i=7; i>=0; i-- )
                ret = (ret << 8) + bytes[i];
            return ret;
        }

        /// <summary>
        /// Size of one record in bytes; every step through the buffer and every record read uses
        /// it.
        /// </summary>
        public static int NUM_BYTES_PER_ENTRY = 12;
        public static byte IDTR_REG_ENCODING = 0;
        public static byte GDTR_REG_ENCODING = 1;
        public static byte LDTR_REG_ENCODING = 2;
        public static byte CR3_REG_ENCODING = 3;

        /// <summary>
        /// Tag names used by the code-flow analysis, on the tag numbers of BTHB_ENTRY_TAG: the bit map is the
        /// runstamp, tag 2 (JMP, CALL, RET, SYSCALL, SYSRET) and IRET give the destination of an indirect
        /// transfer, 8 and above (register load, user label, TSC, data breakpoint, reserved) carry no code
        /// flow. A direct branch and the IFU/NOP entries have no tag in this buffer, so lie past the 4 bits.
        /// </summary>
        public enum TAG_ENTRY
        {
            /// <summary>
            /// TAG_EXCEPTION and TAG_GPFAULT share the value 3, so turning 3 back into a name
            /// cannot tell them apart.
            /// </summary>
            TAG_RUNSTAMP = 1, TAG_CALL_IND = 2, TAG_EXCEPTION = 3, TAG_GPFAULT = 3, TAG_INT = 4, TAG_RET_IND = 5,
            TAG_EXTERNAL_INT = 6, TAG_BRANCH_IND = 7, TAG_BINARY_TRANSLATION = 8, TAG_DB_ENTRY = 11,
            TAG_BRANCH_DIR = 16, TAG_FROM_IFU = 17, TAG_NOP = 18
        }

        /// <summary>
        /// Set by MarkTraceDifferences when the matching mode bit differs from the previous
        /// entry's.
        /// </summary>
        public bool flagPG = false;
        public bool flagPE = false;
        public bool flagD = false;
        public bool flagVM = false;
        public bool flagSM = false;
        public bool flagSU = false;
        public bool flagL = false;
        public bool flagLMA = false;
        public bool flagREX = false;

        protected int m_Tag;
        protected string m_Comments;
        protected byte[] m_EntryHigh;
        protected byte[] m_EntryLow;
        protected int m_lineNumber;
        protected ulong m_offsetFromBase;
        /// <summary>
        /// Becomes 2 in the constructor when a second record is given.
        /// </summary>
        protected int m_numLines = 1;
        protected bool m_timeStampExists = false;
        protected ulong m_timeStamp = 0;
    } // end class BTHBTraceEntry
}
