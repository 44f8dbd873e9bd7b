/*
 * Holds the display labels for the disassembly view's actions (opcode column, hardware and
 * software breakpoints, stepping, jumping rIP and running to cursor) and the Windows Forms
 * Shortcut keys paired with some of those labels.
 */
using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.Disassembly
{
    public class DisassemblyConstants
    {
        public const string DISPLAY_OPCODE = "Display Opcode Column";
        public const string INSERT_HWBP = "Insert HW Breakpoint";
        public const string REMOVE_HWBP = "Remove HW Breakpoint";
        public const string ENABLE_HWBP = "Enable HW Breakpoint";
        public const string DISABLE_HWBP = "Disable HW Breakpoint";

        public const string INSERT_SWBP = "Insert SW Breakpoint";
        public const string REMOVE_SWBP = "Remove SW Breakpoint";
        public const string ENABLE_SWBP = "Enable SW Breakpoint";
        public const string DISABLE_SWBP = "Disable SW Breakpoint";

        public const string STEP_INTO = "Step Into (Single Step)";
        public const string STEP_OVER = "Step Over";
        public const string JUMP_RIP = "Jump rIP to Next Row";
        public const string RUN_TO_CURSOR = "Run to Cursor";

        /// <summary>
        /// Shortcut values come from the Windows Forms menu Shortcut enumeration; this class
        /// defines no SK_ constant for the Remove, Disable or Jump rIP labels.
        /// </summary>
        public const Shortcut SK_DISPLAY_OPCODE = Shortcut.AltF3;
        public const Shortcut SK_INSERT_HWBP = Shortcut.F9;
        public const Shortcut SK_ENABLE_HWBP = Shortcut.CtrlF9;
        public const Shortcut SK_INSERT_SWBP = Shortcut.ShiftF9;
        public const Shortcut SK_ENABLE_SWBP = Shortcut.CtrlShiftF9;
        public const Shortcut SK_STEP_INTO = Shortcut.F8;
        public const Shortcut SK_STEP_OVER = Shortcut.AltF10;
        public const Shortcut SK_RUN_TO_CURSOR = Shortcut.F7;

    }
}
