/*
 * Exception for script engine failures whose message is given directly or read from the native
 * engine's last error for a handle.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    public class SEException : ApplicationException
    {
        public SEException(String what) : base(what)
        {
            FixForDotNetBug.TurnOffFPException();
        }
        public SEException(IntPtr seHandle)
            : base (SEWrapper.GetLastErrorMessage(seHandle))
        {
            FixForDotNetBug.TurnOffFPException();
        }
    }
}
