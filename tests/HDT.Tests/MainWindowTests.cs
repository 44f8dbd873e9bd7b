using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTApplication;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// One main window for the class, created as the program creates it.
	/// </summary>
	public class MainWindowFixture : IDisposable
	{
		public readonly FrmMain Main;

		public MainWindowFixture()
		{
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			JTagOperation.EnterHDTDebugModeAll();
			Main = new FrmMain();
			Main.Show();
		}

		/// <summary>Runs a menu command's handler as a click on it does.</summary>
		public object Click(string handler, object sender = null)
		{
			MethodInfo method = typeof(FrmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			return method.Invoke(Main, new object[] { sender, EventArgs.Empty });
		}

		public void Dispose()
		{
			Main.Dispose();
			JTagOperation.EnterHDTDebugModeAll();
		}
	}

	/// <summary>
	/// The main window's commands (011 FrmMain) on the simulated target.
	/// </summary>
	public class MainWindowTests : IClassFixture<MainWindowFixture>
	{
		readonly MainWindowFixture m_app;

		public MainWindowTests(MainWindowFixture app)
		{
			m_app = app;
		}

		[Fact]
		public void HdtCommandsChangeTheTargetsDebugState()
		{
			m_app.Click("biHDTOff_Click");
			Assert.False(JTagOperation.IsDBReadyAssertedAll());
			m_app.Click("biHDTOn_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());

			// single step leaves the cores halted with DR6.BS set
			Core core = Platform.Current[1, 0];
			m_app.Click("biSingleStep_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
			Assert.Equal(1ul, (JTagLib.Current.HDT_Read(core.CoreMask, 2, 0x248, 64) >> 14) & 1);

			m_app.Click("biExitrIP_Click");
			Assert.False(JTagOperation.IsDBReadyAssertedAll());
			m_app.Click("biDBReqAssert_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
			Assert.True(JTagOperation.GetDBReqAsserted(core.CoreMask));
			m_app.Click("biDBReqDeAssert_Click");
			Assert.False(JTagOperation.GetDBReqAsserted(core.CoreMask));
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
		}
	
		[Fact]
		public void LoggingLevelIsRewrittenInTheConfig()
		{
			object debug = typeof(FrmMain).GetField("biDebug", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_app.Main);
			object warn = typeof(FrmMain).GetField("biWarn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_app.Main);
			try
			{
				m_app.Click("Logging_Click", debug);
				Assert.Equal(LogState.DEBUG, Logger.EnabledState);
				Assert.Contains("<level value=\"DEBUG\" />", File.ReadAllText("HDTApplication.exe.config"));
			}
			finally
			{
				m_app.Click("Logging_Click", warn);
			}
			Assert.Equal(LogState.WARN, Logger.EnabledState);
		}

		[Fact]
		public void OptionsApplyWritesThePropertyFile()
		{
			Form options = (Form)Activator.CreateInstance(typeof(FrmProperty), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "General" }, null);
			TreeView tree = (TreeView)typeof(FrmProperty).GetField("tvFeatures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
			GridControl grid = (GridControl)typeof(FrmProperty).GetField("gcProperties", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
			MethodInfo apply = typeof(FrmProperty).GetMethod("butApply_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			TreeNode general = null;
			foreach (TreeNode node in tree.Nodes)
				if (node.Text == "General")
					general = node;
			typeof(FrmProperty).GetMethod("tvFeatures_AfterSelect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(options, new object[] { tree, new TreeViewEventArgs(general) });
			Assert.Equal("Detect CPU Reset", grid[1, 1].Text);
			try
			{
				grid[1, 2].CellValue = true;
				apply.Invoke(options, new object[] { null, EventArgs.Empty });
				Assert.True(PropertyPage.GetBool("General", "Detect CPU Reset"));
				Assert.Contains("<value>True</value>", File.ReadAllText("PropertyPage.config"));
			}
			finally
			{
				grid[1, 2].CellValue = false;
				apply.Invoke(options, new object[] { null, EventArgs.Empty });
			}
			Assert.False(PropertyPage.GetBool("General", "Detect CPU Reset"));
		}
	
		[Fact]
		public void LayoutSavedAndLoadedBringsBackItsFeatures()
		{
			string layout = Path.Combine(Path.GetTempPath(), "HDT test layout.hdtcfg");
			Form memory = m_app.Main.CreateFeature("Memory Dump", true);
			Assert.NotNull(memory);
			string name = memory.Name;
			Invoke("SaveLayout", layout, false);
			m_app.Click("biCloseAllFeatures_Click");
			Assert.DoesNotContain(name, OpenFeatures());

			Invoke("LoadLayout", layout, true);
			Assert.Contains(name, OpenFeatures());

			// a file that is not a layout changes nothing
			File.WriteAllText(layout, "not a layout");
			Invoke("LoadLayout", layout, true);
			Assert.Contains(name, OpenFeatures());
			m_app.Click("biCloseAllFeatures_Click");
		}

		string[] OpenFeatures()
		{
			return m_app.Main.GetFeatures().Cast<Form>().Select(f => f.Name).ToArray();
		}

		void Invoke(string method, params object[] args)
		{
			typeof(FrmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_app.Main, args);
		}
	}
}
