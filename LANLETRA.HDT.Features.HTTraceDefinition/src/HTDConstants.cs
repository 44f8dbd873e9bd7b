/*
 * Holds the display strings, list labels and register index numbers for a HyperTransport trace
 * definition, all as public static members. The only logic is SubfieldToName, which maps a longer
 * subfield string onto one of the short packet or trigger names listed in HTPacketInfo.
 */
using System;

namespace LANLETRA.HDT.Features.HTTraceDefinition {
	
	public class HTPacketInfo {
		public static string[] C_NC_LIST = new string[] { "Coherent Packets", "Noncoherent Packets" };
		public static string[] STARTSTOP_TRIGGER = new string[] { "Target Done", 
			"Source Done", "Probe", "Response", "Command Trigger"};
		public static string[] CAPTURE_TRIGGER = new string[] { "Data Associated", "Probe Issued", "Response", 
			"Command Trigger"};
		/// <summary>
		/// Scans goodList in order and returns the first entry that occurs anywhere inside sub, or
		/// null if none does. Order matters: with STARTSTOP_TRIGGER, a sub of "Probe Response"
		/// yields "Probe", because "Probe" is listed before "Response". An empty goodList returns
		/// null without reading sub, but a null sub with a non-empty list throws on IndexOf.
		/// </summary>
		public static string SubfieldToName(string sub, string[] goodList){
			foreach(string good in goodList){
				if(sub.IndexOf(good) > -1)
					return good;
			}
			return null;
		}
	}

	public class HTDConstants {
		/// <summary>
		/// The register indices run 0 to 13 with no gaps, so NUM_ITEMS (14) equals the count of
		/// real registers and fits as an array length indexed by these values.
		/// </summary>
		public enum REG_INDEX {START = 0, STOP = 1, CAPTURE = 2, CONTROL = 3, BASELIMIT = 4, ADDRPTR = 5,
							   CMD0HIGH = 6, CMD1HIGH = 7, MASK0HIGH = 8, MASK1HIGH = 9, CMD0LOW = 10, 
							   CMD1LOW = 11, MASK0LOW = 12, MASK1LOW = 13, NUM_ITEMS = 14};

		public static string STR_IF = "If";
		public static string STR_THEN = "Then";
		public static string START_LABEL = "Trace Start and Capture Conditions";
		public static string STOP_LABEL = "Trace Stop Conditions";
		public static string STOP_THEN_STRING = "Stop Tracing";
		public static string EMPTY_VALUE = " [None]";
		public static int NUM_CLAUSE_ITEMS = 2;

		public static string OP_OR = "Or";
		public static string OP_AND = "And";

		public static string COLNAME_OP = " ";
		public static string COLNAME_ITEM = "Item"; 
		public static string COLNAME_ADDREM = "+/-";
		public static string COLNAME_CONTROL = "Match";
		public static string COLNAME_REGBITS = "Trigger on Packet Types";
		public static string COLNAME_PKTTYPES = "Command/Packet Types";
		public static string COLNAME_ENC = "Encoding Info";
		public static string COLNAME_ADDR = "Address";
		public static string THEN_CAPTURE_STRING = "Start and Capture";

		public static string ADD_BUTTON_STRING = "Add";
		public static string REM_BUTTON_STRING = "Remove";

		public static string STRING_SRCPTR = "All Commands to SrcPtr[4:0]";
		public static string STRING_DSTPTR = "All Commands to DstPtr[4:0]";
		public static string DSTPTR_SUBFIELD = "TrcCmdDstPtr[4:0]";
		public static string SRCPTR_SUBFIELD = "TrcCmdSrcPtr[4:0]";

		public static string TRC_SRI = "System Request Interface";
		public static string TRC_MCT = "Memory Controller";
		public static string HT_LINK0 = "HT Link 0";
		public static string HT_LINK1 = "HT Link 1";
		public static string HT_LINK2 = "HT Link 2";
		
		public static string trigger0 = "Trigger 0";
		public static string trigger1 = "Trigger 1"; 
		public static string MPEnable = "MpEnable";
		
		
		public static string goTooltip = "Go: Enters HDT Mode, Sets address pointer, Enables Trace Mode, Disables some trace bits, Writes registers to target, Exits HDT Mode. Turn off some actions in Settings";
	}
}
