using System;
using System.Xml;
using System.Reflection;

/// The Logger uses the Log4Net library and the application config file to configure logging.
/// Logging levels:
/// ALL - Everything gets written into log file. Potential performance issue.
/// DEBUG - Debugging messages are logged.
/// ERROR - Error messages are logged.
/// FATAL - Only fatal messages are logged.
/// INFO - Informational messages are logged.
/// 
/// The logging level can be read and set from the application.

[assembly: log4net.Config.XmlConfigurator]

namespace LANLETRA.HDT.Functions
{
	/// <summary>
	/// Provides ability to specify logging level and retrieve ranged log information.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// The logger is named after the Logger type itself.
		/// </summary>
		public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public Logger()
		{
		}

		/// <summary>
		/// Reads the level from the config file in the current directory, not beside the
		/// executable; a missing or unreadable file reports OFF.
		/// </summary>
		public static LogState EnabledState
		{
			get
			{
				string state = "";
				string path = System.Environment.CurrentDirectory + "\\" + "HDTApplication.exe.config";
				XmlDocument document = GetXmlDocument( path );
				if(document == null)
					return LogState.OFF;

				XmlNodeList nodeList = document.GetElementsByTagName("level");
				// With several level elements, the last one read wins.
				foreach (XmlNode node in nodeList)
				{
					state = node.Attributes["value"].Value;
				}

				if (state == "OFF")
					return LogState.OFF;
				if (state == "FATAL")
					return LogState.FATAL;
				if (state == "ERROR")
					return LogState.ERROR;
				if (state == "WARN")
					return LogState.WARN;
				if (state == "INFO")
					return LogState.INFO;
				if (state == "DEBUG")
					return LogState.DEBUG;
				if (state == "ALL")
					return LogState.ALL;

				// An unknown or absent level is rewritten to WARN in the file, so reading this
				// property can change the config.
				Logger.Enable(LogState.WARN);
				return LogState.WARN;
			}
		}

		/// <summary>
		/// Sets every level element in the config to state and saves; returns false only if the
		/// file cannot be loaded.
		/// </summary>
		public static bool Enable(LogState state)
		{
			string path = System.Environment.CurrentDirectory + @"\" + "HDTApplication.exe.config";
			XmlDocument document = GetXmlDocument( path );
			if(document == null)
				return false;

			XmlNodeList nodeList = document.GetElementsByTagName("level");
			foreach (XmlNode node in nodeList)
			{
				node.Attributes["value"].Value = state.ToString();
			}

			document.Save( path );

			return true;
		}

		/// <summary>
		/// Any load or parse failure returns null instead of throwing; external resolution is off
		/// so no referenced resources are fetched.
		/// </summary>
		private static XmlDocument GetXmlDocument(string path)
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.Load( path );
			
				return document;
			}
			catch
			{
				return null;
			}
		}
	}

}
