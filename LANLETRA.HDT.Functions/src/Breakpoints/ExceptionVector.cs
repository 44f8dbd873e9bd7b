using System;

namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for ExceptionVector.
	/// </summary>

    public class ExceptionVector
    {
        /// <summary>
        /// Values are two-digit upper-case hex strings of the exception vector number.
        /// </summary>
        public const string DE = "00"; // Divide Error
        public const string DB = "01"; // Debug Exception
        public const string NMI = "02"; // Nonmaskable Interrupt
        public const string BP = "03"; // Breakpoint
        public const string OF = "04"; // Overflow
        public const string BR = "05"; // Bound
        public const string UD = "06"; // Undefined Opcode
        public const string NM = "07"; // No Math Coprocessor
        public const string DF = "08"; // Double Fault
        public const string CSO = "09"; // Coprocessor Segment Overrun
        public const string TS = "0A"; // Invalid TSS
        public const string NP = "0B"; // Segment Not Present
        public const string SS = "0C"; // Stack Exception
        public const string GP = "0D"; // General Protection
        public const string PF = "0E"; // Page Fault
        public const string Reserved = "0F"; // Reserved
        public const string MF = "10"; // Floating-Point Error
        public const string AC = "11"; // Alignment Check
        public const string MC = "12"; // Machine Check
        public const string XM = "13"; // Streaming SIMD exception

    }
}
