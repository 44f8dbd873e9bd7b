/*
 * Wraps a native Perl script engine handle in a disposable class that runs script files or single
 * commands and collects their output. The constructor opens the engine in mode 1 for engineering
 * builds and 0 otherwise, then registers OutProc as the output callback. Each execute call stores
 * its delegate, clears the buffer, runs the script, reports completion or error to the delegate,
 * then clears it. Close releases the handle, and both Dispose and the finalizer call it.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    #region ScriptEngine
    public class ScriptEngine : IDisposable
    {
        /// <summary>
        /// Held in a field so the callback delegate stays referenced, and is not collected, for as
        /// long as the engine may invoke it.
        /// </summary>
        private SEOutputCallBack secb;
        private StringBuilder outputString;
        private IntPtr seHandle;
        private ScriptOutputDelegate scriptOutput=null;

        public ScriptEngine()
        {
            Directory.SetCurrentDirectory(Application.StartupPath);
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.ENGINEERING)
            {
                seHandle = SEWrapper.InitScriptEngineEx("Perl", 1);
            }
            else
            {
                seHandle = SEWrapper.InitScriptEngineEx("Perl", 0);
            }
            if (seHandle == IntPtr.Zero)
            {
                throw new SEException("Unable to get a good handle for the script engine");
            }
            outputString = new StringBuilder();
            secb = new SEOutputCallBack(OutProc);
            SEWrapper.SetOutputCallback(seHandle, secb, true, true);
			// Turns floating point exceptions off again after the script engine call
			FixForDotNetBug.TurnOffFPException();
        }
        public string ExecuteScriptFile(string scriptFileName, ScriptOutputDelegate scriptOut)
        {
            scriptOutput = scriptOut;
            ScriptOutputArgs soa = new ScriptOutputArgs();
            soa.scriptFile = scriptFileName;
            // Clearing here makes the returned string hold only this run's output; when a delegate
            // is given, messages go to it and the returned string stays empty.
            outputString.Length = 0;
            if (SEWrapper.ExecuteScriptFile(seHandle, scriptFileName))
            {
                FixForDotNetBug.TurnOffFPException();
                soa.done = true;
                if (scriptOutput != null) scriptOutput.Invoke(null, soa);
                scriptOutput = null;
                return outputString.ToString();
            }
            // On failure the exception is built from the handle, its message goes to the delegate
            // flagged as an error, and that same exception is thrown.
            SEException se = new SEException(seHandle);
            soa.error=true;
            soa.output = se.Message;
            if (scriptOutput != null) scriptOutput.Invoke(null, soa);
            scriptOutput = null;
            throw se;
        }
        public string ExecuteScriptCommand(string scriptCommand, ScriptOutputDelegate scriptOut)
        {
            scriptOutput = scriptOut;
            ScriptOutputArgs soa = new ScriptOutputArgs(false);
            soa.command = scriptCommand;
            outputString.Length = 0;
            if (SEWrapper.ExecuteScriptCommand(seHandle, scriptCommand,null,0))
            {
                FixForDotNetBug.TurnOffFPException();
                soa.done = true;
                if (scriptOutput != null) scriptOutput.Invoke(null, soa);
                scriptOutput = null;
                return outputString.ToString();
            }
            SEException se = new SEException(seHandle);
            soa.output = se.Message;
            soa.error = true;
            if (scriptOutput != null) scriptOutput.Invoke(null, soa);
            scriptOutput = null;
            throw se;
        }
        /// <summary>
        /// Unlike the overload above, this neither clears nor returns the buffer, and a failed run
        /// is neither reported nor thrown.
        /// </summary>
        public void ExecuteScriptCommand(string scriptCommand)
        {
            if (SEWrapper.ExecuteScriptCommand(seHandle, scriptCommand, null, 0))
            {
                FixForDotNetBug.TurnOffFPException();
            }
        }
        public void Close()
        {
            // Zeroing the handle afterwards makes a second Close, or the finalizer after Dispose,
            // do nothing.
            if (seHandle != IntPtr.Zero)
            {
                SEWrapper.CloseScriptEngine(seHandle);
                seHandle = IntPtr.Zero;
				// Turns floating point exceptions off again after the script engine call
				FixForDotNetBug.TurnOffFPException();
            }
        }
        public void Dispose()
        {
            this.Close();
            GC.SuppressFinalize(this);
        }
        ~ScriptEngine()
        {
            this.Close();
        }

        /// <summary>
        /// Each message goes to the delegate as new ScriptOutputArgs while one is set, or is
        /// appended to the buffer otherwise; the result is always 0.
        /// </summary>
        int OutProc(string msg)
        {
            if (scriptOutput != null) 
            {
                scriptOutput.Invoke(null, new ScriptOutputArgs(msg));
            }
            else outputString.Append(msg);
            return 0;
        }

    }
    #endregion ScriptEngine
}
