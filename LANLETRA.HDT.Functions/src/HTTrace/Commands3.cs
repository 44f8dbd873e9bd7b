/*
 * Turns one captured 64-bit trace quadword into a typed command entry. Each constructor passes its
 * arguments to the HTTraceEntry base, then slices qwd into named byte fields with bits64 (a range
 * given as high and low position) and bitn64 (one position). It then fills shared base state:
 * m_commandName, m_routeInfo, m_commandRangeStart/Stop, m_address with m_hasAddressField for
 * commands that carry an address, and m_coherentData for the coherent layouts. Coherent classes
 * route by source and destination unit/node pairs through GetRouting. NC-prefixed classes read a
 * unit-id layout and route through GetNCRouting or a literal "U<unit>.<tag>" string.
 * GetPacketDefinition later renders the remaining fields as a comma-separated hex list.
 */
using System;

namespace LANLETRA.HDT.Functions.HTTrace
{
    /// <summary>
    /// Coherent atomic read-modify-write entry. It uses the coherent header layout: unit and node
    /// pairs for source and destination, a tag, a compat bit, a mask/count field and an address.
    /// [Serializable] puts these private fields into serialized state, so renaming or retyping them
    /// changes what serialized data holds.
    /// </summary>
    [Serializable]
    public class AtomicRdModWr : HTTraceEntry
    {
        /// <summary>
        /// Unit fields come from two-position ranges (0..3) and node fields from three-position
        /// ranges (0..7), so every value fits a byte. These values feed both GetRouting and
        /// m_coherentData.
        /// </summary>
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_compat = 0;
        private byte m_maskcount = 0;

        /// <summary>
        /// The base constructor runs first with the raw arguments. Decoding here then overwrites
        /// the per-command base fields, so every assignment below reflects this command's layout.
        /// </summary>
        public AtomicRdModWr(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            // bitn64 yields a single position as a byte, 0 or 1, so no cast is needed here, unlike
            // the bits64 ranges.
            m_compat = bitn64(qwd, 21);
            // Four positions (25..22) give a count of 0..15.
            m_maskcount = (byte)bits64(qwd, 25, 22);
            // m_addressStart must be set before the next line, which reads it as the low end of
            // the low address slice.
            m_addressStart = 27;
            // The low slice covers positions 31 down to 27, which is five positions and matches
            // the width argument 5. If m_addressStart changes, this width must change with it;
            // Broadcast uses 26 and passes 6.
            m_address = makeAddress((uint)bits64(qwd, 63, 32), (uint)bits64(qwd, 31, (byte)m_addressStart), 5);
            m_hasAddressField = true;

            // identification
            m_commandName = "Atomic_RMW";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            // Start and stop are equal, so this command occupies a single value of the range.
            m_commandRangeStart = 61;
            m_commandRangeStop = 61;

            // For example, source unit 2, source node 5, destination unit 0 and destination node 3
            // give "SrcUnit=2, SrcNode=5, DstUnit=0, DstNode=3". ToString("X") is uppercase hex
            // with no padding, so 10 prints as "A".
            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Lists only the fields that the routing and coherent strings leave out, as hex digits.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = " Compat=" + m_compat.ToString("X");
            details += ", Count=" + m_maskcount.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Non-coherent atomic read-modify-write. A sequence id, unit id and PassPW bit replace the
    /// coherent unit/node pairs, while the tag, compat, count and address positions match
    /// AtomicRdModWr.
    /// </summary>
    [Serializable]
    public class NCAtomicRdModWr : HTTraceEntry
    {
        private byte m_seqid = 0;
        private byte m_unitid = 0;
        private byte m_passpw = 0;
        private byte m_compat = 0;
        private byte m_maskcount = 0;

        public NCAtomicRdModWr(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            // The sequence id is split across two ranges: positions 7..6 form the upper two bits
            // and 14..13 the lower two. For example, 7..6 = 2 and 14..13 = 1 give (2 << 2) + 1 =
            // 9. The maximum is (3 << 2) + 3 = 15.
            m_seqid = (byte)((bits64(qwd, 7, 6) << 2) + bits64(qwd, 14, 13));
            // Five positions (12..8) give a unit id of 0..31.
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_passpw = bitn64(qwd, 15);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_compat = bitn64(qwd, 21);
            m_maskcount = (byte)bits64(qwd, 25, 22);
            m_addressStart = 27;
            // Same five-position low slice as AtomicRdModWr, because m_addressStart is again 27.
            m_address = makeAddress((uint)bits64(qwd, 63, 32), (uint)bits64(qwd, 31, (byte)m_addressStart), 5);
            m_hasAddressField = true;

            // identification
            m_commandName = "Atomic_RMW";
            // The NC route is built from unit id, tag and sequence id instead of node pairs. No
            // m_coherentData is set for this layout.
            m_routeInfo = GetNCRouting(m_unitid, m_srctag, m_seqid);

            m_commandRangeStart = 61;
            m_commandRangeStop = 61;
        }

        /// <summary>
        /// Unlike the coherent classes, the ids go here, because no coherent string carries them.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "SeqID=" + m_seqid.ToString("X");
            details += ", UintID=" + m_unitid.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            details += ", Compat=" + m_compat.ToString("X");
            details += ", Count=" + m_maskcount.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent probe request. The second unit/node pair is named target rather than destination,
    /// but it sits in the same positions (12..11 and 15..13).
    /// </summary>
    [Serializable]
    public class ProbeRequest : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_tgtunit = 0;
        private byte m_tgtnode = 0;
        private byte m_md = 0;
        private byte m_rd = 0;
        private byte m_nextstate = 0;

        public ProbeRequest(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_tgtunit = (byte)bits64(qwd, 12, 11);
            m_tgtnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            // MD and RD are single positions 23 and 24. NextState takes the two positions 26..25,
            // giving 0..3.
            m_md = bitn64(qwd, 23);
            m_rd = bitn64(qwd, 24);
            m_nextstate = (byte)bits64(qwd, 26, 25);
            // Like the atomic commands, the address low slice starts at 27, so the width argument
            // below is 5.
            m_addressStart = 27;
            m_address = makeAddress((uint)bits64(qwd, 63, 32), (uint)bits64(qwd, 31, (byte)m_addressStart), 5);
            m_hasAddressField = true;

            // identification
            m_commandName = "Probe";
            // Target values are passed in the destination slots of GetRouting, keeping the
            // units-then-nodes argument order.
            m_routeInfo = GetRouting(m_srcunit, m_tgtunit, m_srcnode, m_tgtnode, m_srctag);

            // The range is the single value 56.
            m_commandRangeStart = 56;
            m_commandRangeStop = 56;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", TgtUnit=" + m_tgtunit.ToString("X") + ", TgtNode=" + m_tgtnode.ToString("X");
        }

        public override string GetPacketDefinition()
        {
            string details = "MD=" + m_md.ToString("X");
            details += ", RD=" + m_rd.ToString("X");
            details += ", NextState=" + m_nextstate.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent broadcast entry. It carries routing and an address but no extra flags.
    /// </summary>
    [Serializable]
    public class Broadcast : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_tgtunit = 0;
        private byte m_tgtnode = 0;

        public Broadcast(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_tgtunit = (byte)bits64(qwd, 12, 11);
            m_tgtnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            // The address low slice starts one position lower than in the atomic and probe
            // commands. Positions 31..26 are six positions, which is why makeAddress gets 6.
            m_addressStart = 26;
            m_address = makeAddress((uint)bits64(qwd, 63, 32), (uint)bits64(qwd, 31, (byte)m_addressStart), 6);
            m_hasAddressField = true;

            // identification
            m_commandName = "Broadcast";
            m_routeInfo = GetRouting(m_srcunit, m_tgtunit, m_srcnode, m_tgtnode, m_srctag);

            // This is the only class here whose range spans two values, 58 through 59.
            m_commandRangeStart = 58;
            m_commandRangeStop = 59;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", TgtUnit=" + m_tgtunit.ToString("X") + ", TgtNode=" + m_tgtnode.ToString("X");
        }

        /// <summary>
        /// Returns an empty string because every decoded field already appears in the route or
        /// coherent data.
        /// </summary>
        public override string GetPacketDefinition()
        {
            return "";
        }
    }

    /// <summary>
    /// Non-coherent broadcast. It combines the NC id layout with Broadcast's six-position address
    /// slice.
    /// </summary>
    [Serializable]
    public class NCBroadcast : HTTraceEntry
    {
        private byte m_seqid = 0;
        private byte m_unitid = 0;
        private byte m_passpw = 0;

        public NCBroadcast(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            // Same split as NCAtomicRdModWr: positions 7..6 shifted up two, plus 14..13.
            m_seqid = (byte)((bits64(qwd, 7, 6) << 2) + bits64(qwd, 14, 13));
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_passpw = bitn64(qwd, 15);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_addressStart = 26;
            // The width 6 pairs with m_addressStart 26, as in Broadcast.
            m_address = makeAddress((uint)bits64(qwd, 63, 32), (uint)bits64(qwd, 31, (byte)m_addressStart), 6);
            m_hasAddressField = true;

            // identification
            m_commandName = "Broadcast";
            m_routeInfo = GetNCRouting(m_unitid, m_srctag, m_seqid);

            m_commandRangeStart = 58;
            m_commandRangeStop = 59;
        }

        public override string GetPacketDefinition()
        {
            string details = "SeqID=" + m_seqid.ToString("X");
            details += ", UintID=" + m_unitid.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent probe response. It has no address, so m_address, m_addressStart and
    /// m_hasAddressField are not assigned here.
    /// </summary>
    [Serializable]
    public class ProbeResponse : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_NXA = 0;
        private byte m_shared = 0;

        public ProbeResponse(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            // Error is position 21, NXA position 29 and Shared position 31.
            m_error = bitn64(qwd, 21);
            m_NXA = bitn64(qwd, 29);
            m_shared = bitn64(qwd, 31);

            // identification
            m_commandName = "ProbeResponse";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            m_commandRangeStart = 49;
            m_commandRangeStop = 49;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Prints only Error and Shared from the flags decoded above.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            details += ", Shared=" + m_shared.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent read response. It decodes the most flags of any class here: error, count, cancel,
    /// NXA, probe and shared, with no address.
    /// </summary>
    [Serializable]
    public class ReadResponse : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_maskcount = 0;
        private byte m_cancel = 0;
        private byte m_NXA = 0;
        private byte m_probe = 0;
        private byte m_shared = 0;

        public ReadResponse(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            // The count uses the same four positions (25..22) as the atomic mask/count, so it
            // ranges 0..15.
            m_maskcount = (byte)bits64(qwd, 25, 22);
            m_cancel = bitn64(qwd, 26);
            m_NXA = bitn64(qwd, 29);
            m_probe = bitn64(qwd, 30);
            m_shared = bitn64(qwd, 31);

            // identification
            m_commandName = "RdResponse";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            m_commandRangeStart = 48;
            m_commandRangeStop = 48;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Prints Error, Count, Cancel, Probe and Shared in that order.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            details += ", Count=" + m_maskcount.ToString("X");
            details += ", Cancel=" + m_cancel.ToString("X");
            details += ", Probe=" + m_probe.ToString("X");
            details += ", Shared=" + m_shared.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Non-coherent read response. An isoc bit at 7 and a bridge bit at 14 occupy positions that
    /// the NC request layouts use for the sequence id.
    /// </summary>
    [Serializable]
    public class NCReadResponse : HTTraceEntry
    {
        private byte m_isoc = 0;
        private byte m_unitid = 0;
        private byte m_bridge = 0;
        private byte m_passpw = 0;
        private byte m_error = 0;
        private byte m_maskcount = 0;
        private byte m_NXA = 0;

        public NCReadResponse(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            // Position 7 alone is read here, so no sequence id can be formed for this entry.
            m_isoc = bitn64(qwd, 7);
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_bridge = bitn64(qwd, 14);
            m_passpw = bitn64(qwd, 15);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            m_maskcount = (byte)bits64(qwd, 25, 22);
            m_NXA = bitn64(qwd, 29);

            // identification
            m_commandName = "RdResponse";
            // The route is built inline rather than through GetNCRouting. For example, unit id
            // 0x1A and tag 5 give "U1A.5".
            m_routeInfo = "U" + m_unitid.ToString("X") + "." + m_srctag.ToString("X");

            m_commandRangeStart = 48;
            m_commandRangeStop = 48;
        }

        /// <summary>
        /// Includes NXA, unlike the coherent responses, along with the unit id and all NC flags.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "UintID=" + m_unitid.ToString("X");
            details += ", Count=" + m_maskcount.ToString("X");
            details += ", Isoc=" + m_isoc.ToString("X");
            details += ", Bridge=" + m_bridge.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            details += ", Error=" + m_error.ToString("X");
            details += ", NXA=" + m_NXA.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent target-done response, with routing, error and NXA only.
    /// </summary>
    [Serializable]
    public class TargetDone : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_NXA = 0;

        public TargetDone(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            m_NXA = bitn64(qwd, 29);

            // identification
            m_commandName = "TgtDone";
            // Uses the same coherent routing call as the other responses, with the destination
            // pair in the second and fourth slots.
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            m_commandRangeStart = 51;
            m_commandRangeStop = 51;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Only the error bit is reported beyond the route and coherent data.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Non-coherent target-done. Its decode positions are identical to NCReadResponse, and only the
    /// name, range and output order differ.
    /// </summary>
    [Serializable]
    public class NCTargetDone : HTTraceEntry
    {
        private byte m_isoc = 0;
        private byte m_unitid = 0;
        private byte m_bridge = 0;
        private byte m_passpw = 0;
        private byte m_error = 0;
        private byte m_maskcount = 0;
        private byte m_NXA = 0;

        public NCTargetDone(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_isoc = bitn64(qwd, 7);
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_bridge = bitn64(qwd, 14);
            m_passpw = bitn64(qwd, 15);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            m_maskcount = (byte)bits64(qwd, 25, 22);
            m_NXA = bitn64(qwd, 29);

            // identification
            m_commandName = "TgtDone";
            // Same inline "U<unit>.<tag>" form as NCReadResponse.
            m_routeInfo = "U" + m_unitid.ToString("X") + "." + m_srctag.ToString("X");

            m_commandRangeStart = 51;
            m_commandRangeStop = 51;
        }

        /// <summary>
        /// Starts with Isoc rather than UintID, unlike NCReadResponse. Count is decoded but not
        /// listed.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Isoc=" + m_isoc.ToString("X");
            details += ", UintID=" + m_unitid.ToString("X");
            details += ", Bridge=" + m_bridge.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            details += ", Error=" + m_error.ToString("X");
            details += ", NXA=" + m_NXA.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent source-done response. It adds a cancel bit at 26 and a write-cancel bit at 31 to
    /// the usual error and NXA.
    /// </summary>
    [Serializable]
    public class SourceDone : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_cancel = 0;
        private byte m_NXA = 0;
        private byte m_wrcan = 0;

        public SourceDone(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            // Position 26 matches ReadResponse's cancel, and position 31 holds WrCan where the
            // other responses keep Shared.
            m_cancel = bitn64(qwd, 26);
            m_NXA = bitn64(qwd, 29);
            m_wrcan = bitn64(qwd, 31);

            // identification
            m_commandName = "SrcDone";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            m_commandRangeStart = 52;
            m_commandRangeStop = 52;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Reports Error, Cancel and WrCan.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            details += ", Cancel=" + m_cancel.ToString("X");
            details += ", WrCan=" + m_wrcan.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent target-start response, with the same decode as TargetDone but a different name and
    /// range value.
    /// </summary>
    [Serializable]
    public class TargetStart : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_NXA = 0;

        public TargetStart(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            m_NXA = bitn64(qwd, 29);

            // identification
            m_commandName = "TgtStart";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            // The range is the single value 50, one below TargetDone's 51.
            m_commandRangeStart = 50;
            m_commandRangeStop = 50;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Coherent memory-cancel entry, laid out like TargetStart and TargetDone, with range value 53.
    /// </summary>
    [Serializable]
    public class MemCancel : HTTraceEntry
    {
        private byte m_srcunit = 0;
        private byte m_srcnode = 0;
        private byte m_dstunit = 0;
        private byte m_dstnode = 0;
        private byte m_error = 0;
        private byte m_NXA = 0;

        public MemCancel(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_srcunit = (byte)bits64(qwd, 7, 6);
            m_srcnode = (byte)bits64(qwd, 10, 8);
            m_dstunit = (byte)bits64(qwd, 12, 11);
            m_dstnode = (byte)bits64(qwd, 15, 13);
            m_srctag = (byte)bits64(qwd, 20, 16);
            m_error = bitn64(qwd, 21);
            m_NXA = bitn64(qwd, 29);

            // identification
            m_commandName = "MemCancel";
            m_routeInfo = GetRouting(m_srcunit, m_dstunit, m_srcnode, m_dstnode, m_srctag);

            m_commandRangeStart = 53;
            m_commandRangeStop = 53;

            m_coherentData = "SrcUnit=" + m_srcunit.ToString("X") + ", SrcNode=" + m_srcnode.ToString("X") + ", DstUnit=" + m_dstunit.ToString("X") + ", DstNode=" + m_dstnode.ToString("X");
        }

        /// <summary>
        /// Only the error bit is reported.
        /// </summary>
        public override string GetPacketDefinition()
        {
            string details = "Error=" + m_error.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Non-coherent flush. It decodes the NC id fields and tag but has no address and builds no
    /// route.
    /// </summary>
    [Serializable]
    public class Flush : HTTraceEntry
    {
        private byte m_seqid = 0;
        private byte m_unitid = 0;
        private byte m_passpw = 0;

        public Flush(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_seqid = (byte)((bits64(qwd, 7, 6) << 2) + bits64(qwd, 14, 13));
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_passpw = bitn64(qwd, 15);
            // The tag is decoded, but m_routeInfo is not assigned here, so it keeps whatever value
            // the base constructor left.
            m_srctag = (byte)bits64(qwd, 20, 16);

            // identification
            m_commandName = "Flush";

            // The range is the single value 2.
            m_commandRangeStart = 2;
            m_commandRangeStop = 2;
        }

        public override string GetPacketDefinition()
        {
            // Same three-field format as NCBroadcast and Fence.
            string details = "SeqID=" + m_seqid.ToString("X");
            details += ", UintID=" + m_unitid.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Non-coherent fence, with ids only: no tag, no address, and an explicitly empty route.
    /// </summary>
    [Serializable]
    public class Fence : HTTraceEntry
    {
        private byte m_seqid = 0;
        private byte m_unitid = 0;
        private byte m_passpw = 0;

        public Fence(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            m_seqid = (byte)((bits64(qwd, 7, 6) << 2) + bits64(qwd, 14, 13));
            m_unitid = (byte)bits64(qwd, 12, 8);
            m_passpw = bitn64(qwd, 15);

            // identification
            m_commandName = "Fence";
            // Set to an empty string so route output for this entry is blank.
            m_routeInfo = "";

            m_commandRangeStart = 60;
            m_commandRangeStop = 60;
        }

        public override string GetPacketDefinition()
        {
            string details = "SeqID=" + m_seqid.ToString("X");
            details += ", UintID=" + m_unitid.ToString("X");
            details += ", PassPW=" + m_passpw.ToString("X");
            return details;
        }
    }

    /// <summary>
    /// Address-extension entry. The constructor decodes nothing from qwd itself and only labels the
    /// entry and sets its range value to 62.
    /// </summary>
    [Serializable]
    public class AddressExt : HTTraceEntry
    {
        public AddressExt(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            // identification
            m_commandName = "AddrExt";
            // Set to an empty string because no routing fields are read.
            m_routeInfo = "";

            m_commandRangeStart = 62;
            m_commandRangeStop = 62;
        }

        public override string GetPacketDefinition()
        {
            return "";
        }
    }

    /// <summary>
    /// Sync/error entry. Like AddressExt, it only names the entry and sets its single range value,
    /// 63.
    /// </summary>
    [Serializable]
    public class SyncError : HTTraceEntry
    {
        public SyncError(ulong qwd, byte controlByte, byte ncLdtPorts, int htNode, ulong physicalAddress)
            : base(qwd, controlByte, ncLdtPorts, htNode, physicalAddress)
        {
            // identification
            m_commandName = "Sync/Error";
            m_routeInfo = "";

            m_commandRangeStart = 63;
            m_commandRangeStop = 63;
        }

        /// <summary>
        /// Returns an empty string because no fields are decoded for this command.
        /// </summary>
        public override string GetPacketDefinition()
        {
            return "";
        }
    }
}
