/*
 * Builds a shared table of trace command descriptors, then converts between command names, option
 * text and the raw command and mask words used for trace triggers. BuildTriggerList fills the
 * static triggerCmds table from ListOfAllEntries and must run first, because every lookup by
 * command name reads that table and uses what it finds. GetTriggerValues packs a name, an option
 * string and an address into command and mask words. GetMoreEncodings and GetAddressFromCommand
 * read those words back, using the same bit positions for the coherent, isochronous, doubleword
 * and pass-posted options.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace LANLETRA.HDT.Functions.HTTrace
{
    /// <summary>
    /// Summary description for HTTEntryUtilities.
    /// </summary>
    public class HTTEntryUtilities
    {
        /// <summary>
        /// GetExtraEncoding matches these labels exactly after trimming, and GetMoreEncodings emits
        /// them, so text produced by one is parsed by the other; changing a label changes both
        /// sides.
        /// </summary>
        private static string NCoherent = "Non-coherent";
        private static string Coherent = "Coherent";
        private static string Isoc = "Isochronous";
        private static string Normal = "Normal";
        private static string Byte = "Byte";
        private static string DoubleWord = "Doubleword";
        private static string PassPosted = "Resp pass posted req";
        private static string NotPassPosted = "Resp not pass posted req";

        /// <summary>
        /// Keyed by CommandName with the descriptor as value, shared by all static methods and
        /// filled only by BuildTriggerList. Hashtable enumeration order is unspecified, so
        /// CommandToString and ListOfEntryNames, which walk it, see no fixed order.
        /// </summary>
        protected static Hashtable triggerCmds = new Hashtable();
        public static void BuildTriggerList()
        {
            // ListOfAllEntries builds a fresh list on every get, so each call creates new
            // descriptor objects.
            ArrayList allCmds = ListOfAllEntries;
            foreach (HTTraceEntry entry in allCmds)
            {
                HTTraceEntry foundEntry = entry;
                // remove NOP from trigger commands
                if ((!(foundEntry is NOP)) && (!triggerCmds.ContainsKey(foundEntry.CommandName)))
                {
                    // When two descriptors share a CommandName the first one added is kept, and
                    // calling BuildTriggerList again adds only names not yet present.
                    triggerCmds.Add(foundEntry.CommandName, foundEntry);
                }
            }
        }
        /// <summary>
        /// Matches the value bits64 takes from cmdLow for positions 5 to 0 against each entry's
        /// inclusive StartEncode to StopEncode range and returns the first match's name; for
        /// example, 0x0A matches an entry spanning 0x08 to 0x0F. Since Hashtable order is
        /// unspecified, overlapping ranges have no defined winner. With an empty table or no match
        /// the AllCommand name is returned.
        /// </summary>
        public static string CommandToString(ulong cmdLow)
        {
            HTTraceEntry foundEntry;
            string entryName;
            // This instance is created only to read its CommandName, which the loop skips and
            // which is also the fallback result.
            AllCommand allCmd = new AllCommand(0, 0, 0, 0, 0);
            int cmdBits = (int)HTTraceEntry.bits64(cmdLow, 5, 0);
            IDictionaryEnumerator triggerEnumerator = triggerCmds.GetEnumerator();
            while (triggerEnumerator.MoveNext())
            {
                entryName = (string)triggerEnumerator.Key;
                if (entryName != allCmd.CommandName) //don't bother with all command
                {
                    foundEntry = (HTTraceEntry)triggerEnumerator.Value;

                    if ((cmdBits >= foundEntry.StartEncode)
                        && (cmdBits <= foundEntry.StopEncode))
                    {
                        return entryName;
                    }
                }
            }
            return allCmd.CommandName;
        }

        /// <summary>
        /// Descriptors are built with zero arguments; only their names, encode ranges and address
        /// fields are read by this class. SizedReadWrite and CacheBlockReq appear several times and
        /// are told apart by the name passed as the last argument. The cache-block, probe and
        /// related entries are added only when Build.ACCESS_PRIVILEGE is INTERNAL.
        /// </summary>
        public static ArrayList ListOfAllEntries
        {
            get
            {
                ArrayList listOfCmds = new ArrayList();
                listOfCmds.Add(new NOP(0, 0, 0, 0, 0));
                listOfCmds.Add(new Flush(0, 0, 0, 0, 0));
                listOfCmds.Add(new SizedReadWrite(0, 0, 0, 0, 0, (HTTraceEntry.WrSized + "(" + HTTraceEntry.Posted + ")")));
                listOfCmds.Add(new SizedReadWrite(0, 0, 0, 0, 0, (HTTraceEntry.WrSized + "(" + HTTraceEntry.NonPosted + ")")));
                listOfCmds.Add(new SizedReadWrite(0, 0, 0, 0, 0, HTTraceEntry.RdSized));
                listOfCmds.Add(new ReadResponse(0, 0, 0, 0, 0));
                listOfCmds.Add(new TargetDone(0, 0, 0, 0, 0));
                listOfCmds.Add(new Fence(0, 0, 0, 0, 0));
                listOfCmds.Add(new Broadcast(0, 0, 0, 0, 0));
                listOfCmds.Add(new AtomicRdModWr(0, 0, 0, 0, 0));
                listOfCmds.Add(new AddressExt(0, 0, 0, 0, 0));
                listOfCmds.Add(new SyncError(0, 0, 0, 0, 0));
                listOfCmds.Add(new AllCommand(0, 0, 0, 0, 0));
                if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
                {
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.VicBlk));
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.ValidateBlk));
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.RdBlk));
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.RdBlkS));
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.RdBlkMod));
                    listOfCmds.Add(new CacheBlockReq(0, 0, 0, 0, 0, HTTraceEntry.CtoD));
                    listOfCmds.Add(new ProbeResponse(0, 0, 0, 0, 0));
                    listOfCmds.Add(new TargetStart(0, 0, 0, 0, 0));
                    listOfCmds.Add(new SourceDone(0, 0, 0, 0, 0));
                    listOfCmds.Add(new MemCancel(0, 0, 0, 0, 0));
                    listOfCmds.Add(new ProbeRequest(0, 0, 0, 0, 0));
                }
                return listOfCmds;
            }
        }
        /// <summary>
        /// Names come from the trigger table, so NOP is absent and the list is empty until
        /// BuildTriggerList has run; the order follows Hashtable enumeration.
        /// </summary>
        public static StringCollection ListOfEntryNames
        {
            get
            {
                StringCollection listOfEntryNames = new StringCollection();
                IDictionaryEnumerator triggerEnumerator = triggerCmds.GetEnumerator();
                while (triggerEnumerator.MoveNext())
                {
                    listOfEntryNames.Add((string)triggerEnumerator.Key);
                }
                return listOfEntryNames;
            }
        }

        /// <summary>
        /// Returns the shared table itself, so any change a caller makes to it affects every method
        /// here.
        /// </summary>
        public static Hashtable TriggerCmds
        {
            get { return triggerCmds; }
        }

        /// <summary>
        /// Width of the descriptor's address field, AddressStop minus AddressStart.
        /// </summary>
        private static int GetMaskLength(HTTraceEntry entry)
        {
            return (entry.AddressStop - entry.AddressStart);
        }
        /// <summary>
        /// Bit position in the low command word where GetTriggerValues places address bits: 32
        /// minus the field width, after 31 is first taken off widths above 31. For example, width 6
        /// gives 26, and width 40 gives 40 − 31 = 9, so 23.
        /// </summary>
        private static int GetAddressLowStart(HTTraceEntry entry)
        {
            int maskLength = GetMaskLength(entry);
            if (maskLength > 31)
                maskLength -= 31; //up to 76 bits
            return (32 - maskLength);
        }

        // some commands WILL trigger on all accesses if you set the
        // packet address or packet address maks type to 0
        public static string GetPacketAddressMaskLength(string commandType)
        {
            // Stays null when commandType is not in the trigger table, so callers get null rather
            // than "0" for unknown names.
            string maskLength = null;
            if (triggerCmds.ContainsKey(commandType))
            {
                HTTraceEntry entry = (HTTraceEntry)triggerCmds[commandType];
                if (entry.HasAddressField)
                    maskLength = "40";
                else
                    maskLength = "0";
            }
            return maskLength;
        }

        /// <summary>
        /// Turns a comma-separated option string into bits 0 to 3 of the command word. Only the set
        /// state of each pair adds a bit; Non-coherent, Normal, Byte, the not-pass-posted text,
        /// empty items and unknown text add nothing. For example, "Coherent, Normal, Doubleword"
        /// gives 0x1 | 0x4 = 0x5. encBits must not be null, since Split is called on it.
        /// </summary>
        private static int GetExtraEncoding(string encBits)
        {
            int extraEncodingBits = 0;
            string[] encs = encBits.Split(',');
            foreach (string enc in encs)
            {
                string tmp = enc.Trim();
                if (tmp == Coherent)
                    extraEncodingBits |= 0x1;
                else if (tmp == Isoc)
                    extraEncodingBits |= 0x2;
                else if (tmp == DoubleWord)
                    extraEncodingBits |= 0x4;
                else if (tmp == PassPosted)
                    extraEncodingBits |= 0x8;
            }
            return extraEncodingBits;
        }
        /// <summary>
        /// commandName must be a key of the trigger table, because Hashtable returns null for an
        /// unknown key and the entry is dereferenced right after. When the entry has no address
        /// field, commandHigh and maskHigh keep the values the caller passed.
        /// </summary>
        public static void GetTriggerValues(string commandName, ulong address, ulong addressMask, 
            ref ulong commandHigh, ref ulong maskHigh, ref ulong commandLow, ref ulong maskLow, 
            string encBits)
        {
            ulong addressLower, maskLower;
            // make sure we get the right value for the high 16 bits of mask and cmd
            ulong addr1622 = 0xFFFFFFFF00; // bits 39-8
            ulong addr78 = 0xFF; //bits 7-0
            ulong lowerMask = 0;
            ulong extraEncoding = 0;
            // Sets bits 31 to 6 of maskLow. The low six bits get StopEncode − StartEncode, so a
            // range of 0x08 to 0x0F gives 0x07 and maskLow 0xFFFFFFC7.
            ulong maskBits = 0xFFFFFFC0;

            HTTraceEntry entry = (HTTraceEntry)triggerCmds[commandName];
            // Option bits from encBits are ORed onto the start encoding, so they share the low
            // bits with the command code.
            commandLow = (ulong)(entry.StartEncode | GetExtraEncoding(encBits));
            extraEncoding = (ulong)(entry.StopEncode - entry.StartEncode);
            maskLow = extraEncoding | maskBits;
            if (entry.HasAddressField)
            {
                // set high 16 bits
                commandHigh = (address & addr1622) >> 8;
                // Address bits 39 to 8 become the high words; for example, address 0x12345678AB
                // gives commandHigh 0x12345678, and its low byte 0xAB is handled below.
                maskHigh = (addressMask & addr1622) >> 8;
                addressLower = address & addr78;
                maskLower = addressMask & addr78;

                // set low 32 bits
                maskLow = maskLow & 0xFFFFFF;  //to clear the extra enc mask
                // With AddressStart 26, address bits 7 to 2 are kept (0xFC) and mask bits 25 and
                // 24 are forced on; otherwise only bits 7 to 3 are kept (0xF8) and mask bits 26 to
                // 24 are forced on.
                if (entry.AddressStart == 26)
                {
                    lowerMask = 0xFC;
                    maskLow = maskLow | 0x3000000; //the extra mask bits;
                }
                else
                {
                    lowerMask = 0xF8;
                    maskLow = maskLow | 0x7000000;
                }
                // Continuing the example: 0xAB & 0xFC = 0xA8, and shifted right 2 this gives 0x2A.
                // If GetAddressLowStart returns 26, the value lands at 0xA8000000, so bits 31 to
                // 24 of commandLow read back as 0xA8.
                addressLower = (addressLower & lowerMask) >> 2;
                commandLow = commandLow | (addressLower << GetAddressLowStart(entry));
                // clear the cmd bits in the address mask
                maskLower = (maskLower & lowerMask) >> 2;
                maskLow = maskLow | (maskLower << GetAddressLowStart(entry));
            }
        }

        /// <summary>
        /// Reverses the address packing of GetTriggerValues: commandHigh as eight hex digits,
        /// followed by two digits from bits64(commandLow, 31, 24). For example, 0x12345678 and 0xA8
        /// give "12345678A8". Returns null for commands without an address field, and commandType
        /// must be a key of the trigger table.
        /// </summary>
        public static string GetAddressFromCommand(string commandType, ulong commandLow, ulong commandHigh)
        {
            HTTraceEntry entry = (HTTraceEntry)triggerCmds[commandType];
            if (entry.HasAddressField)
            {
                ulong lowAddress = HTTraceEntry.bits64(commandLow, 31, 24);
                return (commandHigh.ToString("X8") + lowAddress.ToString("X2"));
            }
            else
                return null;
        }

        /// <summary>
        /// Returns null unless the command is a SizedReadWrite. Otherwise the list holds four
        /// option pairs, with two empty strings in place of the pass-posted pair for writes, so it
        /// always has nine items. The last item describes the state of bits 0 to 3 of commandLow.
        /// </summary>
        public static ArrayList GetMoreEncodings(string commandName, ulong commandLow)
        {
            ArrayList moreEncodings = null;
            string encodingOption = "";
            HTTraceEntry entry = (HTTraceEntry)triggerCmds[commandName];
            if (entry is SizedReadWrite)
            {
                moreEncodings = new ArrayList();
                moreEncodings.Add(NCoherent);
                moreEncodings.Add(Coherent);
                moreEncodings.Add(Normal);
                moreEncodings.Add(Isoc);
                moreEncodings.Add(Byte);
                moreEncodings.Add(DoubleWord);
                if (entry.CommandName == HTTraceEntry.RdSized)
                {
                    moreEncodings.Add(NotPassPosted);
                    moreEncodings.Add(PassPosted);
                }
                else
                {
                    moreEncodings.Add("");
                    moreEncodings.Add("");
                }
                // compile our checked default option
                if (HTTraceEntry.bitn64(commandLow, 0) == 0)
                    encodingOption = NCoherent;
                else
                    encodingOption = Coherent;
                encodingOption += ", ";
                if (HTTraceEntry.bitn64(commandLow, 1) == 0)
                    encodingOption += Normal;
                else
                    encodingOption += Isoc;
                encodingOption += ", ";
                if (HTTraceEntry.bitn64(commandLow, 2) == 0)
                    encodingOption += Byte;
                else
                    encodingOption += DoubleWord;
                if (entry.CommandName == HTTraceEntry.RdSized)
                {
                    encodingOption += ", ";
                    if (HTTraceEntry.bitn64(commandLow, 3) == 0)
                        encodingOption += NotPassPosted;
                    else
                        encodingOption += PassPosted;
                }
                // For example, RdSized with low bits 0101 gives "Coherent, Normal, Doubleword,
                // Resp not pass posted req", which GetExtraEncoding turns back into 0x5.
                moreEncodings.Add(encodingOption);
            }
            return moreEncodings;
        }
        /// <summary>
        /// Returns the display names of five ports from HTTraceEntry.portToString, in a fixed
        /// order.
        /// </summary>
        public static StringCollection GetXBarPorts()
        {
            StringCollection listOfEntryNames = new StringCollection();
            // ignore CPU portA and portB, we can't trigger and capture on those ports
            listOfEntryNames.Add(HTTraceEntry.portToString((int)HTTraceEntry.Port.HTC1));
            listOfEntryNames.Add(HTTraceEntry.portToString((int)HTTraceEntry.Port.HTC2));
            listOfEntryNames.Add(HTTraceEntry.portToString((int)HTTraceEntry.Port.HTB0));
            listOfEntryNames.Add(HTTraceEntry.portToString((int)HTTraceEntry.Port.HTB1));
            listOfEntryNames.Add(HTTraceEntry.portToString((int)HTTraceEntry.Port.HTB2));
            return listOfEntryNames;
        }
    }
}
