/*
 * Declares the native ScriptEngine.dll entry points and adds a managed helper for reading error
 * text. InitScriptEngine or InitScriptEngineEx returns the IntPtr handle that the output-callback,
 * execute, error-message and close calls then take; GetLastErrorCode takes no handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    // This is the OutputCallBack delegate definition.
    internal delegate int SEOutputCallBack(String outputMessage);

	internal class SEWrapper
	{	
        public const String PERL = "Perl";


        [DllImport("ScriptEngine.dll", EntryPoint="SE_InitScriptEngine", CharSet=CharSet.Ansi)]
        public static extern IntPtr InitScriptEngine (String language);

        [DllImport("ScriptEngine.dll", EntryPoint="SE_InitScriptEngineEx", CharSet=CharSet.Ansi)]
        public static extern IntPtr InitScriptEngineEx (String language, Int32 accessLevel);
    
        [DllImport("ScriptEngine.dll", EntryPoint="SE_SetOutputCallback")]
        public static extern bool SetOutputCallback (IntPtr seHandle, SEOutputCallBack outputCallback, bool displayError, bool displayWarning);
		
        /// <summary>
        /// The native side writes into outputString up to outputLength characters, so outputLength
        /// must not exceed the builder's capacity.
        /// </summary>
        [DllImport("ScriptEngine.dll", EntryPoint="SE_ExecuteScriptCommand", CharSet=CharSet.Ansi)]
        public static extern bool ExecuteScriptCommand (IntPtr seHandle, String commandString, StringBuilder outputString, Int32 outputLength);	

        [DllImport("ScriptEngine.dll", EntryPoint="SE_ExecuteScriptFile")]
        public static extern bool ExecuteScriptFile (IntPtr seHandle, String fileName);

        [DllImport("ScriptEngine.dll", EntryPoint="SE_GetLastErrorMessage", CharSet=CharSet.Ansi)]
        private static extern bool GetLastErrorMsg (IntPtr seHandle, StringBuilder errorMessage, Int32 maxMessageLength);

        [DllImport("ScriptEngine.dll", EntryPoint="SE_GetLastErrorCode")]
        public static extern Int32 GetLastErrorCode();

        [DllImport("ScriptEngine.dll", EntryPoint="SE_CloseScriptEngine")]
        public static extern bool CloseScriptEngine(IntPtr seHandle);

        /// <summary>
        /// Allocates a 2048-character buffer and passes its capacity as the limit. The bool result
        /// is not checked, so a failed lookup returns whatever the buffer holds, empty if nothing
        /// was written.
        /// </summary>
        public static String GetLastErrorMessage (IntPtr seHandle)
        {
            StringBuilder sb = new StringBuilder(2048);
            GetLastErrorMsg (seHandle, sb, (Int32)sb.Capacity);
            return sb.ToString();
        }
     }		
}
