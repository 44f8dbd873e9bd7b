/*
 * Holds display strings as constants: refresh and open options, progress bar and detection
 * settings, trace event categories, and polling and reset options. Nothing is computed here. Where
 * these texts are compared, a match depends on the exact string, not on the member's name.
 */
using System;
using System.Drawing;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions
{
    public class PropertyNames
    {
		public const string RefreshSingleStep = "Refresh sync with Single Step";
		public const string RefreshHDTOn = "Refresh sync with HDT On";
		public const string RefreshHDTOff = "Refresh sync with HDT Off";
		public const string Node = "Open with Node";
		public const string Core = "Open with Core";
		public const string ProgressBarUseThreshold = "Progress Bar usage threshold";
		public const string ProgressBarWorkIncrement = "Progress Bar work increment";
		public const string DetectCPUReset			= "Detect CPU Reset";
		public const string DetectTriggerIn			= "Detect Trigger In";
		public const string IOAccessNode = "IO Access Node";
		public const string DispL2Cache = "Display L2Cache";

		/// <summary>
		/// This text equals InstructionBreakpointExceptions below. Likewise INTR_INT3,
		/// SYSTEM_INTERRUPT and DATA_BREAKPOINT equal INTR_NMI_INT_INTO_BOUND_INT3,
		/// SystemManagementInterrupt and DataBreakpoints, so a comparison by text cannot tell each
		/// pair apart.
		/// </summary>
		public const string INSTR_BREAKPOINT_EXCEPTION	= "Instruction Breakpoint, Exceptions";
		public const string INTR_INT3				= "INTR, NMI, INT, INTO, BOUND, or INT3";
		public const string SYSTEM_INTERRUPT		= "System Management Interrupt";
		public const string DATA_BREAKPOINT			= "Data Breakpoints";
		public const string START_ANOTHER_TRACE = "Start Another Trace Process";
		/// <summary>
		/// The color text and the enable text on the next line differ, so each setting is kept
		/// under its own string.
		/// </summary>
		public const string COND_BRANCH_TAKEN_COLOR = "Conditional Branch Taken";
		public const string COND_BRANCH_TAKEN_ENABLE = "Enable Conditional Branch Taken Color";
		public const string ShowTSCColumn = "Show TSC Column";
		public const string TraceStart				= "Trace Start";

		public const string ConditionalBranchBitmap = "Conditional Branch Bitmap";
		public const string JMP_CALL_RET_SYSCALL_SYSRET	= "JMP, CALL, RET, SYSCALL, or SYSRET";
		public const string InstructionBreakpointExceptions= "Instruction Breakpoint, Exceptions";
		public const string INTR_NMI_INT_INTO_BOUND_INT3= "INTR, NMI, INT, INTO, BOUND, or INT3";
		public const string IRET					= "IRET";
		public const string SystemManagementInterrupt= "System Management Interrupt";
		public const string RSM						= "RSM";
		public const string RegisterLoad			= "Register Load";
		public const string UserSuppliedTraceMessage= "User Supplied Trace Message";
		public const string TimeStampCounter		= "Time Stamp Counter (63:00)";
		public const string DataBreakpoints			= "Data Breakpoints";
		public const string Reserved				= "Reserved";
		public const string WriteAllUponReset		= "Write All Upon Reset";
		public const string PollingDBReady			= "Polling DBRdy";
		public const string PollingDelay			= "Polling Delay";
		public const string ResetBeforeRefresh		= "Reset Before Refresh";
		/// <summary>
		/// This member holds the text "Refresh After Write", and any code that compares by text
		/// sees only that string.
		/// </summary>
		public const string ResetAfterWrite			= "Refresh After Write";
		public const string AutoTrack_rIP			= "Auto Track rIP";
		public const string AppendToList			= "Append To List";
	}
}
