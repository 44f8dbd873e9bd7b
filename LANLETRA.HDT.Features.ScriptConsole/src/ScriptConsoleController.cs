/*
 * Keeps up to 50 typed commands with a shared cursor for recall and prefix search, and runs
 * commands or script files through ScriptEngine, passing output to a ScriptOutputDelegate.
 * Commands share one engine made in the constructor, while each script file gets its own engine
 * that is disposed afterwards. Every execute method drops the calling thread to Lowest priority
 * and never restores it.
 */
using System;
using System.Collections;
using System.Threading;

using LANLETRA.HDT.HDTLib;


namespace LANLETRA.HDT.Features.ScriptConsole
{
    public class ScriptConsoleController : IHDTController
    {
        public delegate void ExecuteCommandDelegate(String command, ScriptOutputDelegate scriptOutput);
        public delegate void ExecuteScriptFileDelegate(String fileName, ScriptOutputDelegate scriptOutput);

        private const int CommandHistorySize = 50;

        private ArrayList commandHistory;
        /// <summary>
        /// Cursor into commandHistory; after an add it equals Count, one past the newest entry.
        /// </summary>
        private int historyIndex;
        private ScriptEngine scriptEngine;

        public ExecuteCommandDelegate executeCommand;
        public ExecuteScriptFileDelegate executeScriptFile;

		public ScriptConsoleController()
		{
            commandHistory = new ArrayList(CommandHistorySize);
            historyIndex = 0;
		    scriptEngine = new ScriptEngine();

            executeCommand = new ExecuteCommandDelegate(ExecuteCommandString);
            executeScriptFile = new ExecuteScriptFileDelegate(ExecuteScriptFile);
        }

        /// <summary>
        /// Steps forward with wraparound: with three entries and the cursor at 3, it becomes 4,
        /// wraps to 0 and returns the oldest. Empty history gives "".
        /// </summary>
        public String getNextCommand()
        {
            String cmd = "";
            if (commandHistory.Count > 0)
            {
                historyIndex++;
                if (historyIndex >= commandHistory.Count)
                {
                    historyIndex = 0;
                }

                cmd = (String)commandHistory[historyIndex];
            }

            return cmd;
        }

        /// <summary>
        /// Steps back with wraparound: from 3 it returns index 2, the newest; from 0 it wraps to
        /// Count-1.
        /// </summary>
        public String getPreviousCommand()
        {
            String cmd = "";
            if (commandHistory.Count > 0)
            {
                historyIndex--;
                if (historyIndex < 0)
                {
                    historyIndex = commandHistory.Count - 1;
                }

                cmd = (String)commandHistory[historyIndex];
            }

            return cmd;
        }

        /// <summary>
        /// Searches backwards from the cursor, visiting each entry once, and returns only the text
        /// after the matching prefix. With history ["ls","print 1"] and cursor 2, the cursor resets
        /// to 0, moves to 1 and "pr" returns "int 1". The cursor stays on the match, so repeating
        /// the search finds older matches, and it returns to its start when nothing matches.
        /// </summary>
        public String findCommandString(String cmdSearch)
        {
            String cmd = "";

            if (commandHistory.Count == 0)
            {
                return cmd;
            }

            if (historyIndex < 0 || 
                historyIndex >= commandHistory.Count)
            {
                historyIndex = 0;
            }
                
            int startIndex = historyIndex;
            do
            {
                historyIndex--;
                if (historyIndex < 0)
                {
                    historyIndex = commandHistory.Count - 1;
                }

                // Check to see if the command starts with that text that we 
                // are searching for
                if (((String)commandHistory[historyIndex]).StartsWith(cmdSearch))
                {
                    cmd = ((String)commandHistory[historyIndex]).Substring(cmdSearch.Length);
                    break;
                }
            }
            while (startIndex != historyIndex);

            return cmd;
        }

        /// <summary>
        /// Drops the oldest entry at 50 so the list never grows past that; duplicates are kept.
        /// </summary>
        public void addCommandString(String cmd)
        {
            if (commandHistory.Count >= CommandHistorySize)
            {
                commandHistory.RemoveAt(0);
            }

            commandHistory.Add(cmd);
            historyIndex = commandHistory.Count;
        }

        public void ExecuteCommandString(String cmd, ScriptOutputDelegate scriptOutput)
        {
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
            
            // Clear existing results from the console before running the command
            scriptOutput(null, new ScriptOutputArgs());
            if (scriptEngine != null)
            {
                scriptEngine.ExecuteScriptCommand(cmd, scriptOutput);
            }
        }

        /// <summary>
        /// Unlike the overload above, sends no clearing call and takes no output delegate.
        /// </summary>
        public void ExecuteCommandString(String cmd)
        {
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
            if (scriptEngine != null)
            {
                scriptEngine.ExecuteScriptCommand(cmd);
            }
        }

        public void ExecuteScriptFile(String fileName, ScriptOutputDelegate scriptOutput)
        {
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;

            // Clear existing results from the console before running the script
            scriptOutput(null, new ScriptOutputArgs());
            // This local engine hides the shared field, and using disposes it even when the script
            // throws.
            using (ScriptEngine scriptEngine = new ScriptEngine())
            {
                scriptEngine.ExecuteScriptFile(fileName, scriptOutput);
            }
        }
    }
}
