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
		public FrmScriptData(Form f) : base("Script Console", f.Name) {}
		}
	}
