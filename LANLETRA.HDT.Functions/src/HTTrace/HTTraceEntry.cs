/*
 * Base type for decoded trace records, plus the factory that builds them from a captured memory
 * buffer. CreateEntriesFromMemoryObject walks the buffer, pairs each quadword with its control
 * byte, computes its wrapped physical address and hands it to CreateNewEntry. CreateNewEntry picks
 * a subclass from the control byte and the low six command bits. The base constructor decodes the
 * trace type and the ports, and decides non-coherency against a port mask; subclass constructors
 * then fill the protected name, address, encode range and routing fields. Timestamp quadwords
 * back-fill earlier entries through AssignTimestamps.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using System.Collections;

namespace LANLETRA.HDT.Functions.HTTrace
{
	[Serializable]
	public class HTTraceEntry
	{
		public enum PKT_TYPE
		{
			PKT_NCLDT_CMD,
			PKT_CLDT_CMD,
			PKT_DATA,
			PKT_TS
		};
		/// <summary>
		/// Port numbers as carried in the 3-bit source and destination fields of the control byte;
		/// the values 3 and 4 have no member.
		/// </summary>
		public enum PORTS
		{
			LDT_PORT_HB     = 0,
			LDT_PORT_SRI    = 1,
			LDT_PORT_MCT    = 2,
			LDT_PORT_LDT0   = 5,
			LDT_PORT_LDT1   = 6,
			LDT_PORT_LDT2   = 7
		};
		public enum Port
		{
			HTC1 = PORTS.LDT_PORT_HB,
			HTC2 = PORTS.LDT_PORT_MCT,
			HTB0 = PORTS.LDT_PORT_LDT0,
			HTB1 = PORTS.LDT_PORT_LDT1,
			HTB2 = PORTS.LDT_PORT_LDT2
		};
		/// <summary>
		/// The implicit values 0 to 3 match the two low control-byte bits, which extractTraceType
		/// casts directly to this type.
		/// </summary>
		public enum TRACE_TYPE
		{
			CMD,          // Just the command, no data
			CMD_WITH_DAT, // A command packet followed immediately by a data packet
			DAT,          // Just the data packet
			TSC           // Timestamp packet
		};

		// Commands
		public static string VicBlk		= "VicBlk";
		public static string CtoD		= "CtoD";
		public static string ValidateBlk= "ValidateBlk";
		public static string RdBlk		= "RdBlk";
		public static string RdBlkS		= "RdBlkS";
		public static string RdBlkMod	= "RdBlkMod";
		/// <summary>
		/// GetSizedName starts its names with WrSized or RdSized and uses NonPosted and Posted as
		/// its flag words. The sized subclasses test names against these with StartsWith and
		/// IndexOf.
		/// </summary>
		public static string WrSized	= "WrSized";
		public static string RdSized	= "RdSized";
		public static string NonPosted	= "Non-posted";
		public static string Posted		= "Posted";

		#region Protected data members
		protected byte  m_packetSrc           = 0;
		protected byte  m_packetDest          = 0;
		protected byte  m_srctag              = 0;
		private   int   m_node;
		private   byte  m_ncLdtPorts;
		private   ulong m_qword;
		private   byte  m_controlByte;
		private   ulong m_timestamp;
		private	  ulong	m_physicalAddress;
		private   TRACE_TYPE m_traceType;
		private   byte  m_packetType;
		protected ulong m_address             = 0;
		/// <summary>
		/// The lowest quadword bit of the address field; subclasses set it to 26 or 27.
		/// </summary>
		protected int   m_addressStart        = 0;
		protected int   m_addressStop         = 63;
		/// <summary>
		/// The range of six-bit command codes this entry type decodes, exposed as StartEncode and
		/// StopEncode and set by subclasses.
		/// </summary>
		protected int   m_commandRangeStart   = 0;
		protected int   m_commandRangeStop    = 0;
		protected string m_commandName        = "UNKNOWN";
		protected bool  m_hasAddressField     = false;
		protected string m_routeInfo          = "";
		protected string m_coherentData       = "";
		/// <summary>
		/// True when the source or destination port is in the non-coherent port mask. It drives
		/// Coherency and the keep filter in CreateEntriesFromMemoryObject.
		/// </summary>
		private bool    m_isNcLdt             = false;
		#endregion

		#region Public properties
		public ulong Address
		{
			get { return m_address; }
		}
		public int AddressStart
		{
			get { return m_addressStart; }
		}
		public int AddressStop
		{
			get { return m_addressStop; }
		}
		public int StartEncode
		{
			get { return m_commandRangeStart; }
		}
		public int StopEncode
		{
			get { return m_commandRangeStop; }
		}
		public bool HasAddressField
		{
			get { return m_hasAddressField; }
		}
		public string CommandName
		{
			get	{ return m_commandName;	}
		}
		public int Node
		{
			get { return m_node; }
		}
		public ulong Quadword
		{
			get	{ return m_qword;	}
		}
		public ulong PhysicalAddress
		{
			get	{ return m_physicalAddress; }
		}
		public byte ControlByte
		{
			get { return m_controlByte; }
		}
		public string TraceType
		{
			get	{ return traceTypeToString(m_traceType); }
		} 
		public string Coherency
		{
			get
			{
				if (m_isNcLdt || m_traceType == TRACE_TYPE.TSC)
				{
					return " ";
				}
				return "C";
			}
		}
		public string SrcDest
		{
			get
			{
				if (m_traceType == TRACE_TYPE.TSC)
				{
					return "";
				}
				return portToString(m_packetSrc) + "-->" + portToString(m_packetDest);
			}
		}
		
		public ulong Timestamp
		{
			get {return m_timestamp;}
			// Setting a value also marks it valid, which is how AssignTimestamps knows where to
			// stop walking back.
			set {m_timestamp = value; validTimestamp = true;}
		}
		public bool IsTimestamp
		{
			get {return IS_CMD_TSC(m_controlByte);}
		}
		public string RouteInfo
		{
			get {return m_routeInfo;}
		}
		public virtual string CommandNameField
		{
			get {return "Cmd=" + m_commandName;}
		}
		public string AddressField
		{
			get 
			{
				if (HasAddressField)
				{
					return m_address.ToString("X");
				}
				return "";
			}
		}
		public virtual string SourceTag
		{
			get {return m_srctag.ToString("X");}
   		}
		public string CoherentData
		{
			get {return m_coherentData;}
		}

		#endregion

		#region Constructors
		private byte command = 0;
		/// <summary>
		/// Entries start without a timestamp until AssignTimestamps or the Timestamp constructor
		/// fills one in.
		/// </summary>
		public bool validTimestamp = false;

		/// <summary>
		/// Decodes the control byte: bits 1:0 give the trace type, bits 4:2 the source port and
		/// bits 7:5 the destination port. For example, 0xD4 gives CMD from HT0 to HT1. Subclass
		/// constructors run after this and overwrite the protected decode fields.
		/// </summary>
		public HTTraceEntry( ulong qword, 
								byte controlByte, 
								byte ncLdtPorts, 
								int htNode, 
								ulong physicalAddress)
		{
			m_ncLdtPorts		= ncLdtPorts;
			command				= (byte)bits64(qword, 5,0);
			m_node				= htNode;
			m_qword				= qword;
			m_controlByte		= controlByte;
			m_physicalAddress	= physicalAddress;
			m_traceType			= extractTraceType(controlByte);
			m_packetSrc			= extractSrc(controlByte);
			m_packetDest		= extractDest(controlByte);
			m_isNcLdt			= isPacketNcLdt(m_ncLdtPorts,
				m_packetSrc, m_packetDest);
			m_packetType		= traceTypeToPacketType(m_traceType, m_isNcLdt,
				m_packetSrc,  m_packetDest);
		}
		#endregion

		#region Factory Method
		/// <summary>
		/// Returns an empty list when memObj is null or no full block fits in the range. Unreadable
		/// bytes and unrecognized commands are skipped without error.
		/// </summary>
		public static ArrayList CreateEntriesFromMemoryObject(
			MemDisasmObj memObj, 
            int startIndex, 
			int stopIndex, 
			byte ncTotal, 
			int htNode,
			ulong startAddress,
			ulong baseAddress,
			ulong limitAddress
		)
		{
			bool shouldAdd = true;
			HTTraceEntry newEntry;
			ArrayList entryList = new ArrayList();
            byte [] memBytes;
            ulong q;
            byte[] qwBytes;
            ulong t;
			Timestamp prevTimestamp = null;
			ulong address;

			int NUM_BYTES_PER_ENTRY = HTTraceUtilities.NUM_BYTES_PER_ENTRY;

			if (memObj != null)
			{
			    // Each block starts with an 8-byte group whose bytes 1 to 7 are the control bytes
			    // for the seven quadwords that follow; byte 0 is not read. A block is only started
			    // when NUM_BYTES_PER_ENTRY bytes fit up to stopIndex.
			    for (int i = startIndex; i <= (stopIndex-NUM_BYTES_PER_ENTRY); 
					i += NUM_BYTES_PER_ENTRY)
			    {
                    qwBytes = memObj.GetMemBytes((uint)i, 8);
                    if (qwBytes != null)
                    {
                        for (int j = 1; j < 8; j++)
                        {
			                t = (ulong)(i + j * 8);
                            memBytes = memObj.GetMemBytes((uint)t, 8);

                            if (memBytes != null)
                            {
                                q = BitConverter.ToUInt64(memBytes, 0);
 				                // A timestamp quadword stamps the trailing entries that still lack
 				                // one before its own entry is created, so entries read before it
 				                // receive its value.
 				                if (IS_CMD_TSC(qwBytes[j]))
                                {
                                    AssignTimestamps(q, entryList);
                                }
						        // The address is the buffer offset plus startAddress, wrapped back
						        // to baseAddress once it passes limitAddress. For example, with
						        // base 0x0 and limit 0x1000, 0x1010 becomes 0x10.
						        address = t + startAddress;
						        if (address > limitAddress)
						        {
							        address = (address - limitAddress) + baseAddress;
						        }
                                newEntry = CreateNewEntry(q, qwBytes[j], ncTotal, htNode, address);

                                if (newEntry != null)
						        {
							        // Unless Build.ACCESS_PRIVILEGE is INTERNAL, only timestamps
							        // and non-coherent packets are kept.
							        shouldAdd = (newEntry.IsTimestamp || Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL || newEntry.m_isNcLdt);
							        // A timestamp that arrives while the list is empty goes to the
							        // else branch and is added without the order check.
							        if (newEntry is Timestamp && entryList.Count > 0)
							        {
								        // prevTimestamp is the timestamp last recorded by the
								        // branch below; a smaller new value marks this one out of
								        // order.
								        if (prevTimestamp != null && prevTimestamp.Timestamp > newEntry.m_timestamp)
								        {
									        ((Timestamp)newEntry).SetAsOutOfOrderTSC(true);
								        }
								        // A timestamp directly after another timestamp in the list
								        // is neither added nor recorded, so a run of timestamps
								        // keeps only its first.
								        if (!(entryList[entryList.Count-1] is Timestamp))
								        {
									        if (shouldAdd)
									        {
										        entryList.Add(newEntry);
									        }
									        prevTimestamp = newEntry as Timestamp;
								        }
							        }
							        else 
							        {
								        if (shouldAdd)
								        {
									        entryList.Add(newEntry);
								        }
							        }                 
						        }
                            }
                        }                   
                    }
				}
			}
			return entryList;
		}
		/// <summary>
		/// Walks back from the newest entry, giving each entry without a valid timestamp this
		/// value, and stops at the first entry that already has one. For example, with [A(valid),
		/// B, C] both C and B receive the value and A keeps its own. An empty list is left
		/// unchanged.
		/// </summary>
		public static void AssignTimestamps(ulong quadword, ArrayList entryList)
		{
			HTTraceEntry entry;
			int last = (entryList.Count - 1);
			while (last >= 0)
			{
				entry = entryList[last] as HTTraceEntry;
				if (!entry.validTimestamp)
				{
					entry.Timestamp = quadword;	
					last--;
				}
				else
				{
					last = -1;
				}
			}
		}
		/// <summary>
		/// The control byte is checked before the command bits, so timestamp and data quadwords are
		/// never decoded as commands. The sized tests come before the single-code tests and claim
		/// codes 8 to 31 and 40 to 47. Codes with no match, such as 62 and 63, yield null, which
		/// the caller skips.
		/// </summary>
		public static HTTraceEntry CreateNewEntry( ulong quadword, 
			byte controlByte, 
			byte ncTotal, 
			int htNode, 
			ulong physAddress)
		{
			uint command = (uint)bits64(quadword,5,0);
			// The three mask bits move up two places to line up with encode_port's values for HT0,
			// HT1 and HT2 (4, 8, 0x10); for example, 5 becomes 0x14.
			ncTotal &= 7;
			ncTotal <<= 2;
			bool isNcLdt = isPacketNcLdt(ncTotal, extractSrc(controlByte), 
				extractDest(controlByte));
			if (IS_CMD_TSC(controlByte))
			{
				return new Timestamp(quadword, controlByte, ncTotal, htNode, 
					physAddress);
			} 
			else if (IS_CMD_DATA(controlByte))
			{
				return new DataPacket(quadword, controlByte, ncTotal, htNode, 
					physAddress);
			}
			else if (IS_CMD_WrSized(command) || IS_CMD_RdSized(command))
			{
				// Sized, atomic, broadcast, read-response and target-done commands each have a
				// separate non-coherent type, chosen by isNcLdt.
				if (isNcLdt)
					return new NCSizedReadWrite(quadword, controlByte, ncTotal, htNode, 
						physAddress, GetSizedName(command));
				else
					return new SizedReadWrite(quadword, controlByte, ncTotal, htNode, 
						physAddress, GetSizedName(command));

			}
			else if (IS_CMD_VicBlk(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "VicBlk");
			}
			else if (IS_CMD_ValidateBlk(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "ValidateBlk");
			}
			else if (IS_CMD_CtoD(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "CtoD");
			}
			else if (IS_CMD_RdBlk(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "RdBlk");
			}
			else if (IS_CMD_RdBlkS(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "RdBlkS");
			}
			else if (IS_CMD_RdBlkMod(command))
			{
				return new CacheBlockReq(quadword, controlByte ,ncTotal, htNode, physAddress, "RdBlkMod");
			}
			else if (IS_CMD_Atomic_RMW(command ))
			{
				if (isNcLdt)
					return new NCAtomicRdModWr(quadword, controlByte, ncTotal, htNode, physAddress);
				else
					return new AtomicRdModWr(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_Probe(command ))
			{
				return new ProbeRequest(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_Broadcast(command ))
			{
				if (isNcLdt)
					return new NCBroadcast(quadword, controlByte, ncTotal, htNode, physAddress);
				else
					return new Broadcast(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_ProbeResp(command ))
			{
				return new ProbeResponse(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_RdResponse(command ))
			{
				if (isNcLdt)
					return new NCReadResponse(quadword, controlByte, ncTotal, htNode, physAddress);
				else
					return new ReadResponse(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_TgtDone(command ))
			{
				if (isNcLdt)
					return new NCTargetDone(quadword, controlByte, ncTotal, htNode, physAddress);
				else
					return new TargetDone(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_SrcDone(command ))
			{
				return new SourceDone(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_TgtStart(command ))
			{
				return new TargetStart(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_MemCancel(command ))
			{
				return new MemCancel(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_Fence(command ))
			{
				return new Fence(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_Flush(command ))
			{
				return new Flush(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			else if (IS_CMD_Nop(command ))
			{
				return new NOP(quadword, controlByte, ncTotal, htNode, physAddress);
			}
			return null;
		}
		#endregion
		/// <summary>
		/// Subclasses override this to describe their decoded fields; it forms the last column of
		/// ToString.
		/// </summary>
		public virtual string GetPacketDefinition()
		{
			return "";
		}
		public override string ToString()
		{
			string desc;
			desc = m_physicalAddress.ToString("X16");
			desc += "  " + m_node.ToString("X2");
			desc += "  " + m_qword.ToString("X16");
			desc += "  " + ControlByte.ToString("X2");
			desc += "  " + TraceType;
			desc += "  " + Coherency;
			desc += "  " + SrcDest;
			desc += "  " + RouteInfo;
			desc += "  " + GetPacketDefinition();
			return desc;
		}

		#region Conversion and translations
		public static string traceTypeToString(TRACE_TYPE traceType)
		{
			string result_cmd      = "CMD";
			string result_cwd      = "CwD";
			string result_dat      = "DAT";
			string result_tsc      = "TSC";
			string result_unknown  = "???";
			
			if (traceType == TRACE_TYPE.CMD)
			{
				return result_cmd;
			}
			if (traceType == TRACE_TYPE.CMD_WITH_DAT)
			{
				return result_cwd;
			}
			if (traceType == TRACE_TYPE.DAT)
			{
				return result_dat;
			}			
			if (traceType == TRACE_TYPE.TSC)
			{
				return result_tsc;
			}			
			return result_unknown;
		}
		/// <summary>
		/// Commands with or without data map to the non-coherent or coherent command type,
		/// depending on isNcLdt. DAT and TSC map to the data and timestamp types.
		/// </summary>
		protected byte traceTypeToPacketType(TRACE_TYPE traceType, 
			bool isNcLdt, 
			byte src, byte dest)
		{
			if (traceType == TRACE_TYPE.CMD || traceType == TRACE_TYPE.CMD_WITH_DAT)
			{
				if (isNcLdt)
				{
					return (byte)PKT_TYPE.PKT_NCLDT_CMD;
				}
				return (byte)PKT_TYPE.PKT_CLDT_CMD;
			}
			else if (traceType == TRACE_TYPE.DAT)
			{
				return (byte)PKT_TYPE.PKT_DATA;
			}
			else if (traceType == TRACE_TYPE.TSC)
			{
				return (byte)PKT_TYPE.PKT_TS;
			}
			return (byte)PORTS.LDT_PORT_HB;
		}
		/// <summary>
		/// Unknown port numbers such as 3 or 4 are reported on standard error and returned as the
		/// number followed by "?", for example "3?".
		/// </summary>
		public static string portToString(byte ldt_port)
		{
			string result_hb     = "HB";
			string result_sri    = "SRI";
			string result_mct    = "MCT";
			string result_ldt0   = "HT0";
			string result_ldt1   = "HT1";
			string result_ldt2   = "HT2";
			string result		 = "???";

			PORTS port = (PORTS) ldt_port;
			switch (port )
			{
				case PORTS.LDT_PORT_HB   : return result_hb;
				case PORTS.LDT_PORT_SRI  : return result_sri;
				case PORTS.LDT_PORT_MCT  : return result_mct;
				case PORTS.LDT_PORT_LDT0 : return result_ldt0;
				case PORTS.LDT_PORT_LDT1 : return result_ldt1;
				
				case PORTS.LDT_PORT_LDT2 : return result_ldt2;
				default                  : 
				{
					Console.Error.WriteLine("*** ERROR in portToString: Bad NB port " + ldt_port);
					result = ldt_port.ToString() + "?";
					Console.Error.WriteLine("bad ldt_port: " + result); break;
				}
			}
			return result;
		}
		/// <summary>
		/// True when either port's bit from encode_port is set in the mask. For example, mask 0x14
		/// with source HB (1) and destination HT2 (0x10) gives 0x14 &amp; 0x11 = 0x10, so the
		/// packet counts as non-coherent.
		/// </summary>
		protected static bool isPacketNcLdt(byte ncldt_ports, byte src, byte dest)
		{
			bool result = ((ncldt_ports & 
				(encode_port(src) | encode_port(dest))) != 0);

			return result;
		}
		/// <summary>
		/// Maps a port number to one mask bit. HB and SRI share bit 1, and unknown ports give 0, so
		/// they never match a mask.
		/// </summary>
		protected static UInt32 encode_port(UInt32 pid)
		{
			PORTS thePort = (PORTS) (int) pid;
			switch (thePort)
			{
				case PORTS.LDT_PORT_HB  : 
				case PORTS.LDT_PORT_SRI : return 1;
				case PORTS.LDT_PORT_MCT : return 2;
				case PORTS.LDT_PORT_LDT0: return 4;
				case PORTS.LDT_PORT_LDT1: return 8;
				case PORTS.LDT_PORT_LDT2: return 0x10;
				default : 
				{
					Console.Error.WriteLine("Bad port ID in encode_port");
					return 0;
				}
			}
		}
		protected static TRACE_TYPE extractTraceType(byte controlByte)
		{
			return (TRACE_TYPE) bits32(controlByte, 1,0);
		}
		protected static byte extractSrc(byte controlByte)
		{
			return (byte)bits32(controlByte, 4, 2);
		}
		protected static byte extractDest(byte controlByte)
		{
			return (byte)bits32(controlByte, 7, 5);
		}


		/// <summary>
		/// Returns bits i down to j of x, right-aligned. For example, rawbits(0xD4, 7, 5) shifts
		/// 0xD4 right to 6 and masks it with 7, giving 6.
		/// </summary>
		protected static ulong rawbits(ulong x, int i, int j)
		{
			return (x >> j) & ((1UL << (i - j + 1)) - 1);
		}
		public static ulong bits64(ulong x, byte i, byte j)
		{
			return rawbits(x, i, j);
		}
		protected static uint bits32(uint x, byte i, byte j)
		{
			return (uint) rawbits(x, i, j);
		}
		public static byte bitn64(ulong x, byte n)
		{
			return (byte) bits64(x, n, n);
		}
		protected static byte bitn32(uint x, byte n)
		{
			return (byte) rawbits(x, n, n);
		}

		/// <summary>
		/// Joins addrHi above the numLoBits-wide addrLo, then shifts left to make a byte address:
		/// by 2 when six low bits are given, by 3 when five are. For example, hi 1 and lo 3 with
		/// six bits give 0x43, then 0x10C. Any other width is reported on standard error and
		/// returned without the extra shift.
		/// </summary>
		protected ulong makeAddress(uint addrHi, uint addrLo, byte numLoBits)
		{
			ulong result = ((ulong)addrHi << (int) numLoBits) + addrLo;
			if (numLoBits == 5)
			{
				result = (result << 3) & 0xFFFFFFFFFFFFFFF8;
			}
			else if (numLoBits == 6)
			{
				result = (result << 2) & 0xFFFFFFFFFFFFFFFC;
			}               
			else 
			{
				Console.Error.WriteLine("bad numLoBits in CHtPacketFields::makeAddress");
			}
			return result;
		}
		#endregion

		#region Type fields in the flow control control byte
		/// <summary>
		/// Matches only when the whole control byte equals 3, which is the TSC trace type with
		/// source and destination fields both zero. IS_CMD_DATA, by contrast, checks just the two
		/// low bits.
		/// </summary>
		public static bool IS_CMD_TSC(byte controlByte)
		{
			return (controlByte == (byte)TRACE_TYPE.TSC);
		}
		public static bool IS_CMD_DATA(byte controlByte)
		{
			return (extractTraceType(controlByte) == TRACE_TYPE.DAT) ;
		}
		#endregion

		#region Generic analysis for link command field and packet definition 
		public static bool IS_CMD_Nop(uint cmd)
		{
			return (cmd == 0x00);
		}
		/// <summary>
		/// Builds a name such as WrSized(Coherent, Normal, Dword, Posted) for code 0x2D. Bits 4:3
		/// are 01, so it is a write, and bits 0, 1, 2 and 5 are 1, 0, 1 and 1. Any code that is not
		/// WrSized is named RdSized.
		/// </summary>
		protected static string GetSizedName(uint cmd)
		{
			string result;
			
			if (IS_CMD_WrSized(cmd))
			{
				result = WrSized + "(";
			}
			else
			{
				result = RdSized + "(";
			}	

			// The command bits 0, 1, 2 and 5 select the coherent, isoc, dword and posted flags in
			// that order.
			if (bitn32(cmd, 0) == 0)
			{
				result += "Noncoherent, ";
			}
			else 
			{
				result += "Coherent, ";
			}

			if (bitn32(cmd, 1) == 0)
			{
				result += "Normal, ";
			}
			else
			{
				result += "Isoc, ";
			}

			if (bitn32(cmd,2) == 0)
			{
				result += "Byte, ";
			}
			else
			{
				result += "Dword, ";
			}

			if (bitn32(cmd,5) == 0)
			{
				result += NonPosted + ", ";
			}
			else
			{
				result += Posted + ", ";
			}

			// Drops the trailing ", " left by the last flag before closing the parenthesis.
			result = result.Substring(0, result.Length - 2) + ")";
			return result;
		}
		/// <summary>
		/// For example, unit 1, tag 0x1F and sequence 9 give U1.1F.9.
		/// </summary>
		protected static string GetNCRouting(byte unitId, byte srcTag, byte seqId)
		{
			string desc;
			desc = "U" + unitId.ToString("X") + "." + srcTag.ToString("X") + "." + 
				seqId.ToString("X");
			return desc;
		}
		/// <summary>
		/// For example, units 3 and 2 with nodes 1 and 0 and tag 0x1F give H1.1F-&gt;M0, since
		/// GetUnit maps 2 to M, 3 to H and anything else to P.
		/// </summary>
		protected static string GetRouting(byte src, byte dest, byte srcNode, 
			byte destNode, byte srcTag)
		{
			string srcPort = GetUnit(src);
			string destPort = GetUnit(dest);
			string desc = srcPort + srcNode.ToString("X") + "." + srcTag.ToString("X") + 
				"->" + destPort + destNode.ToString("X");
			return desc;
		}
		private static string GetUnit(byte srcdst)
		{
			if (srcdst == 2)
			{
				return "M";
			}
			if (srcdst == 3)
			{
				return "H";
			}
			return "P";
		}
		/// <summary>
		/// Bits 4:3 equal to 01 covers codes 8 to 15 and 40 to 47; RdSized's bits 5:4 equal to 01
		/// covers codes 16 to 31.
		/// </summary>
		public static bool IS_CMD_WrSized(uint cmd)
		{
			return (bits32(cmd, 4, 3) == 1);
		}
		public static bool IS_CMD_RdSized(uint cmd)
		{
			return (bits32(cmd, 5, 4) == 1);
		}
		public static bool IS_CMD_VicBlk(uint cmd)
		{
			return (cmd == 1);		
		}
		public static bool IS_CMD_Flush(uint cmd)
		{
			return (cmd == 2);
		}
		public static bool IS_CMD_ValidateBlk(uint cmd)
		{
			return (cmd == 3);
		}
		public static bool IS_CMD_RdBlk(uint cmd)
		{
			return (cmd == 4);
		}
		public static bool IS_CMD_RdBlkS(uint cmd)
		{
			return (cmd == 5);		
		}
		public static bool IS_CMD_RdBlkMod(uint cmd)
		{
			return (cmd == 6);		
		}
		public static bool IS_CMD_CtoD(uint cmd)
		{
			return (cmd == 7);			
		}
		public static bool IS_CMD_RdResponse(uint cmd)
		{
			return (cmd == 48);		
		}
		public static bool IS_CMD_ProbeResp(uint cmd)
		{
			return (cmd == 49);
		}
		public static bool IS_CMD_TgtStart(uint cmd)
		{
			return (cmd == 50);
		}
		public static bool IS_CMD_TgtDone(uint cmd)
		{
			return (cmd == 51);
		}
		public static bool IS_CMD_SrcDone(uint cmd)
		{
			return (cmd == 52);
		}
		public static bool IS_CMD_MemCancel(uint cmd)
		{
			return (cmd == 53);
		}
		/// <summary>
		/// Bits 5:1 equal to 29 covers codes 58 and 59; Probe's value of 28 covers 56 and 57.
		/// </summary>
		public static bool IS_CMD_Broadcast(uint cmd)
		{
			return (bits32(cmd, 5, 1) == 29);		
		}
		public static bool IS_CMD_Probe(uint cmd)
		{
			return (bits32(cmd, 5, 1) == 28);		
		}
		public static bool IS_CMD_Fence(uint cmd)
		{
			return (cmd == 60);
		}
		public static bool IS_CMD_Atomic_RMW(uint cmd)
		{
			return (cmd == 61);
		}
		public static bool IS_CMD_AddrExt(uint cmd)
		{
			return (cmd == 62);
		}
		public static bool IS_CMD_SyncError(uint cmd)
		{
			return (cmd == 63);
		}
		#endregion
	}
}
