/*
 * Collects file-type strings: bare extensions without a leading dot, and Open/Save filter entries.
 * Each filter entry is a description and a wildcard pattern joined by a single vertical bar. Only
 * constants are declared, so the class holds no state. Some patterns are shared by several
 * entries, and some names repeat members of other classes, so match on the text.
 */
using System;

namespace LANLETRA.HDT.Functions 
{ 

    /// <summary>
    /// Use this class to access extensions.
    /// </summary>
    public class FileExtensions
    {
        /// <summary>
        /// JTAG file extension
        /// </summary>
        public const string JTAGFileExt = "juf";

        /// <summary>
        /// Perl file extension
        /// </summary>
        public const string PerlFileExt = "pl";

		//Open/Save dialog display strings
		public const string TextFile				= "Text File (*.txt)|*.txt";
		/// <summary>
		/// Breakpoints, BTHBTraceEntry, IOAccess, PCIDeviceSearch and SaveTextReports also appear
		/// in FeatureIds, where they hold ids; here the same names hold filter strings, so the
		/// values are unrelated.
		/// </summary>
		public const string Breakpoints				= "Breakpoints file (*.bpr)|*.bpr";
		/// <summary>
		/// The three Perl entries share the *.pl pattern and differ only in description, so a
		/// file's extension alone does not tell which kind it is.
		/// </summary>
		public const string PerlRefresh				= "Perl Refresh File (*.pl)|*.pl";
		public const string PerlWriteChanges		= "Perl Write Changes File (*.pl)|*.pl";
		public const string PerlWriteAll			= "Perl Write All File (*.pl)|*.pl";
		public const string BTHB					= "BTHB file (*.bthbr)|*.bthbr";
		public const string BTHBTraceEntry			= "BTHB Data Viewer file (*.bthbte)|*.bthbte";
		public const string EventTrigger			= "Events Analyzer Data (*.ead)|*.ead";
		/// <summary>
		/// Contains the ™ sign, as do both HyperTransport trace entries below, so the source file's
		/// encoding must keep that character intact.
		/// </summary>
		public const string HTMemoryMap				= "HyperTransport™ Memory Map file (*.htmm)|*.htmm";
		public const string IOAccess				= "IOAccess file (*.ioa)|*.ioa";
		/// <summary>
		/// The pattern here is *.jtag, while JTAGFileExt above holds juf; the two constants name
		/// different extensions.
		/// </summary>
		public const string JTAG					= "Jtag file (*.jtag)|*.jtag";
		/// <summary>
		/// Memory dumps come in two forms: .md for the whole dump and .bin for the buffer alone.
		/// </summary>
		public const string MemoryDumpAll			= "Memory Dump file - all (*.md)|*.md";
		public const string MemoryDumpBufferOnly	= "Memory Dump file - buffer only (*.bin)|*.bin";
		public const string PCIDeviceSearch			= "PCI Device Search file (*.pcids)|*.pcids";
		public const string PCIRegisters			= "PCI Registers file (*.pcir)|*.pcir";
		public const string HTTRegisters			= "HTT Registers file (*.httrs)|*.httrs";
		public const string PCIConfigSpace			= "PCI Config Space  file (*.pcics)|*.pcics";
		public const string PerformanceRegister		= "Performance Registers file (*.prfr)|*.prfr";
		public const string CPURegister				= "CPU Registers file (*.cpur)|*.cpur";
		public const string SSERegisters			= "SSE Registers file (*.sser)|*.sser";
		public const string MSRRegisters			= "MSRs file (*.msr)|*.msr";
		public const string GPRs					= "GPRs file (*.gsr)|*.gsr";
		public const string SBRs					= "SBRs file (*.sbr)|*.sbr";
		public const string SegmentRegisters		= "Segment Registers file (*.segr)|*.segr";
		public const string LastBranchRegisters		= "Last Branch Registers file (*.lbr)|*.lbr";
		public const string TRSMMRegisters			= "TR & SMM Registers file (*.trsmmr)|*.trsmmr";
		public const string SEMRegisters			= "SEM Registers file (*.semr)|*.semr";
		public const string MTRRRegisters			= "MTRR Registers file (*.mtrr)|*.mtrr";
		public const string DebugRegisters			= "Debug Registers file (*.dbgr)|*.dbgr";
		public const string MCARegisters			= "MCA Registers file (*.mcar)|*.mcar";
		public const string EmulationMemRegisters	= "Emulation Mem Registers file (*.ememr)|*.ememr";
		public const string FPURegisters			= "FPU Registers file (*.fpur)|*.fpur";
		public const string LocalAPICRegisters		= "Local APIC Registers file (*.lapicr)|*.lapicr";
		public const string rIP						= "rIP file (*.rip)|*.rip";
		public const string GPRCompact				= "GPRCompact file (*.gprc)|*.gprc";
		public const string ProgramRegisters		= "ProgramRegisters file (*.pgmr)|*.pgmr";
		public const string IOApicLocator			= "IOApic Locator file (*.ioapicl)|*.ioapicl";
		public const string SaveTextReports			= "Save Text Reports File (*.str)|*.str";
		public const string HDTLayout				= "HDT Layout Files(*.hdtcfg)|*.hdtcfg";
		public const string IOApicRegister			= "IO Apic Register File (*.ioapicr)|*.ioapicr";
		public const string HTTraceDefinition		= "HyperTransport™ Trace Control File (*.httc)|*.httc";
		public const string HTTraceAnalyzer			= "HyperTransport™ Trace Data Viewer File (*.httdv)|*.httdv";
		public const string CacheArray				= "Cache Array file (*.ca)|*.ca";
		public const string CacheLineTrans			= "Cache Line Trans file (*.clt)|*.clt";
		public const string ICacheDisasm			= "ICache Disassembly (*.icd)|*.icd";
		public const string PerfMon					= "Performance Counter Monitors (*.pcm)|*.pcm";
		/// <summary>
		/// The *.* pattern matches every file name, so this entry lists files of any type.
		/// </summary>
		public const string AllFiles				= "All Files(*.*)|*.*";
		public const string BTHBCodeFlow			= "BTHB Code Flow file (*.bcf)|*.bcf";
    }
}
