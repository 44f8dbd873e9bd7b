/*
 * Checks the program's start-up path. The first test copies the shipped config, adds a feature
 * entry whose assembly cannot be found, and loads the feature list in a fresh application domain
 * that uses the copy. It then reads the results back as "name|form type|controller type" strings.
 * The second test halts every core, builds the status control, and checks that its grid follows
 * the DBRdy state through a resume and a re-entry into debug mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Features.StatusInfo;
using LANLETRA.HDT.HDTApplication;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// The program's start-up: the feature list from HDTApplication.exe.config and the status control.
	/// </summary>
	public class StartupTests
	{
		/// <summary>
		/// Used both to find the shipped config and as the child domain's ApplicationBase, so the
		/// child resolves the same feature assemblies as this domain.
		/// </summary>
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

		[Fact]
		public void FeatureListLoadsEveryConfiguredFeatureAndSkipsOneThatCannotLoad()
		{
			// The program's own config, with one more entry whose assembly does not exist.
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Bin, "HDTApplication.exe.config"));
			XmlNode list = config.SelectSingleNode("/configuration/FeatureList");
			// Only element children are counted, so comments and whitespace in the section do not
			// change the expected total; the extra bad entry must add nothing to it.
			int configured = list.ChildNodes.OfType<XmlElement>().Count();
			// A shallow clone keeps the first entry's other attributes, so only the assembly
			// reference is unusable.
			XmlElement bad = (XmlElement)list.FirstChild.CloneNode(false);
			bad.SetAttribute("FeatureName", "Missing Feature");
			bad.SetAttribute("Assembly", "LANLETRA.HDT.Features.Missing");
			list.AppendChild(bad);
			string path = Path.Combine(Path.GetTempPath(), "HDTFeatures.test.config");
			config.Save(path);

			// HDTFeatures reads the section once per application domain.
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Bin, ConfigurationFile = path };
			AppDomain domain = AppDomain.CreateDomain("FeatureList", null, setup);
			try
			{
				// The callback is a static method, so the delegate has no test instance to marshal
				// into the child domain.
				domain.DoCallBack(LoadFeatureList);
				string[] loaded = (string[])domain.GetData("loaded");
				Assert.Equal(configured, loaded.Length);
				Assert.DoesNotContain(loaded, f => f.StartsWith("Missing Feature"));
				Assert.Contains("Script Console|LANLETRA.HDT.Features.ScriptConsole.FrmScript|LANLETRA.HDT.Features.ScriptConsole.ScriptConsoleController", loaded);
				// Appending "|" turns an empty last field into "||", so every entry must have a
				// name, a form type and a controller type, e.g. "A|B|" becomes "A|B||" and fails.
				Assert.All(loaded, f => Assert.DoesNotContain("||", f + "|"));
				Assert.Equal("Script Console", domain.GetData("ScriptConsoleForm"));
			}
			finally
			{
				// Unloading in finally discards the child domain and what it loaded even when an
				// assertion throws.
				AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// Runs inside the child domain; results go out through SetData as plain strings because
		/// the child's objects are not handed back directly.
		/// </summary>
		static void LoadFeatureList()
		{
			List<string> loaded = new List<string>();
			foreach (DictionaryEntry entry in HDTFeatures.featureList)
			{
				FeatureInfo info = (FeatureInfo)entry.Value;
				// A type that failed to resolve becomes an empty field, which the "||" check above
				// catches.
				loaded.Add(entry.Key + "|" + (info.featureType == null ? "" : info.featureType.FullName) + "|" + (info.controllerType == null ? "" : info.controllerType.FullName));
			}
			AppDomain.CurrentDomain.SetData("loaded", loaded.ToArray());
			AppDomain.CurrentDomain.SetData("ScriptConsoleForm", FeatureNames.ScriptConsoleForm);
		}

		[Fact]
		public void StatusInfoShowsARowPerCoreAndFollowsDBReady()
		{
			// Relative paths in the code under test resolve against the test output directory.
			Environment.CurrentDirectory = Bin;
			Assert.True(JTagOperation.EnterHDTDebugModeAll());
			StatusInfoControl status = new StatusInfoControl();
			HDTGridControl grid = status.Controls.OfType<HDTGridControl>().Single();
			Assert.Equal(4, status.RowCount);
			Assert.Equal("K8 dual-core 940 (simulated)", grid[3, (int)STATUS_FIELDS.CPUNAME].Text);
			Assert.Equal("1", grid[4, (int)STATUS_FIELDS.CORE].Text);
			Assert.Equal("1", grid[4, (int)STATUS_FIELDS.DBRDY].Text);

			try
			{
				// Resumed cores: DBRdy drops and the advanced fields no longer apply.
				Assert.True(JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME));
				// The result is not asserted; the call refreshes the DBRdy state that the grid
				// shows before it is checked.
				JTagOperation.IsDBReadyAssertedAll();
				Assert.Equal("0", grid[2, (int)STATUS_FIELDS.DBRDY].Text);
				Assert.Equal("n/a", grid[2, (int)STATUS_FIELDS.OPMODE].Text);
			}
			finally
			{
				// Re-entering debug mode in finally leaves the cores halted for later checks even
				// when an assertion inside the try fails.
				Assert.True(JTagOperation.EnterHDTDebugModeAll());
			}
			Assert.Equal("1", grid[2, (int)STATUS_FIELDS.DBRDY].Text);
			Assert.Equal("Legacy 32-bit Mode", grid[2, (int)STATUS_FIELDS.OPMODE].Text);
			Assert.Equal("1024", grid[1, (int)STATUS_FIELDS.L2SIZE].Text);
			Assert.Equal("BSP", grid[1, (int)STATUS_FIELDS.BSPAP].Text);
			Assert.Equal("AP", grid[2, (int)STATUS_FIELDS.BSPAP].Text);
		}
	}
}
