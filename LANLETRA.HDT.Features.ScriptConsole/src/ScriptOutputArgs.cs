using System;

namespace LANLETRA.HDT.Features.ScriptConsole
{
	/// <summary>
	/// With no arguments it is the clear signal sent before a run; the bool form ends the output;
	/// the string form carries text.
	/// </summary>
	public class ScriptOutputArgs : EventArgs
	{
        // Result of script file execution. This is the path as typed by the user.
        public String scriptFile = "";
        // Result of command execution. This is the command that was typed by the user.
        public String command = "";
        // Output text
        public String output = "";
        // Directive to Display update form to stop resfreshing display periodically
        public Boolean done = false;
        // True result of script engine has reported script error.
        // False result is from Perl or an internal script engine error has been detected.
        public Boolean error = false;

        // Default constructor - need to create objecst with no parameters
        public ScriptOutputArgs()
            : base() { }

        // Used for ending the output
        public ScriptOutputArgs(bool error)
            : base() 
        { 
            // The end marker sets done, whatever the error value.
            done = true; 
            this.error = error;
        }

        // Used for displaying the output
        public ScriptOutputArgs(String output)
            : base()
        {
            this.output = output;
        }
    }
}
