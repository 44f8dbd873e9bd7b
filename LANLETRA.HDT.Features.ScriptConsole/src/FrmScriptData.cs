/*
 * Carries a script console's command history, console lines, file name and title as form data,
 * writing them in GetObjectData and reading them back in the serialization constructor under the
 * same keys.
 */
using System;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.ScriptConsole
{
	/// <summary>
	/// Serializable so the console state can be saved with the form; every field must stay
	/// serializable.
	/// </summary>
	[Serializable]
	public class FrmScriptData : FormDataObject
		{
		public string[] history;
		public string[] console;
		public string fileName;
		public string title;
		/// <summary>
		/// Passes the fixed label "Script Console" and the form's Name to the base; the four fields
		/// stay null until set.
		/// </summary>
		public FrmScriptData(Form f) : base("Script Console", f.Name) {}
		public FrmScriptData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
			history = (string[])info.GetValue("history", typeof(string[]));
			console = (string[])info.GetValue("console", typeof(string[]));
			fileName = info.GetString("fileName");
			title = info.GetString("title");
			}
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
			base.GetObjectData(info, context);
			// These keys must match those read in the serialization constructor, or restoring
			// saved data fails.
			info.AddValue("history", history);
			info.AddValue("console", console);
			info.AddValue("fileName", fileName);
			info.AddValue("title", title);
			}
		}
	}
