/*
 * Holds the captions for menu groups and form title bars as public members with no behaviour of
 * their own. The group names are constants, so an assembly that references one gets the value
 * compiled into it and must be rebuilt to see a change. The form titles are static fields that any
 * code may reassign at run time, and later reads see the new value.
 */
using System;

namespace LANLETRA.HDT.Functions 
{

    /// <summary>
    /// Window and menu titles; changing one changes only the caption shown.
    /// </summary>
    public class FeatureNames
    {
        //MENU FORM'S NAME
        public const string EmptyGroup = "";
        /// <summary>
        /// These group names are compile-time constants, so unlike the form titles below they can
        /// serve as case labels or attribute arguments.
        /// </summary>
        public const string JTAGGroup = "JTAG Command Tools";
        public const string PCIGroup = "PCI Configuration";
        public const string DebugGroup = "Debug Utilities";
        public const string RegisterGroup = "Processor Registers";
        public const string APICGroup = "APIC";
        public const string MemoryGroup = "Memory Debuggers";
        public const string DownloadGroup = "Download Tools";
        public const string BTHBGroup = "BTHB Debuggers";
        /// <summary>
        /// The trademark sign is a non-ASCII character, so the source file's encoding has to
        /// preserve it for the caption to compile as written.
        /// </summary>
        public const string HTGroup = "HyperTransport™ Technology";

        //The following names are displayed in the title of the your custom forms

        //PCI
        public static string PCIConfigSpaceForm = "PCI Configuration Space";
        /// <summary>
        /// These form titles are ordinary static fields, set once when the class is first used and
        /// writable afterwards, not constants.
        /// </summary>
        public static string PCIDeviceSearchForm = "PCI Device Search";
        public static string PCIRegistersForm = "PCI Configuration Registers";

        //HT
        public static string HTTraceRegistersForm = "HyperTransport™ Trace Registers";
        public static string HTTraceAnalyzerForm = "HyperTransport™ Trace Data Viewer";
        public static string HTTDefinitionForm = "HyperTransport™ Trace Control";
        public static string HTMemoryMapForm = "HyperTransport™ Memory Map";

        //Debuggers
        public static string BreakpointsForm = "Breakpoints";
        public static string JtagForm = "JTAG";
        public static string ScriptConsoleForm = "Script Console";
        public static string StatusInfoForm = "Status Info";
        /// <summary>
        /// The field name and its caption differ here, so look the member up by field name rather
        /// than by the text shown.
        /// </summary>
        public static string EventTriggerForm = "Event Analyzer";

        //Register
        public static string CPURegistersForm = "CPU Registers";
        public static string PerfRegistersForm = "Performance Registers";
        public static string SSERegistersForm = "SSE Registers";
        public static string MSRRegistersForm = "Model Specific Registers";
        public static string SegmentRegistersForm = "Segment Registers";
        public static string LastBranchRegistersForm = "Last Branch Registers";
        /// <summary>
        /// The ampersand is part of the stored string; whatever displays it decides whether it is
        /// drawn or read as a mnemonic marker.
        /// </summary>
        public static string TRSMMRegistersForm = "TR & SMM Registers";
        public static string SEMRegistersForm = "SEM Registers";
        public static string MTRRRegistersForm = "MTRR Registers";
        public static string DebugRegistersForm = "Debug Registers";
        public static string MCARegistersForm = "MCA Registers";
        public static string EmemRegistersForm = "Emulation Memory Registers";
        public static string FPURegistersForm = "FPU Registers";
        public static string ProgramRegistersForm = "Program Registers";

        //APIC
        public static string LocalAPICRegistersForm = "Local APIC Registers";

        //Save 
        public static string SaveTextReportsForm = "Save Text Reports";

        //Memory
        public static string MemoryDumpForm = "Memory Dump";
        public static string DisassemblyForm = "Disassembly";

        //MSR
        public static string SingleMSR = "Single MSR";

        //BTHB
        public static string BTHBControlForm = "BTHB Control";

        //Address Translator
        public static string AddrTranslatorForm = "Address Translator";

        //Target Memory Search
        public static string TargetMemorySearchForm = "Target Memory Search";

        //IO APIC
        public static string IOAPICRegistersForm = "IO APIC Registers";
        /// <summary>
        /// These translator forms have empty titles.
        /// </summary>
        public static string DCacheLineTransForm = "";
        /// <summary>
        /// As static fields these three titles can be given text at run time; nothing in this class
        /// assigns them.
        /// </summary>
        public static string ICacheLineTransForm = "";
        public static string L2CacheLineTransForm = "";

        //ICache disassembly
        public static string ICacheDisassemblyForm = "ICache Disassembly";

        //BTHB
        public static string BTHBDataViewerForm	= "BTHB Data Viewer";
 }

}
