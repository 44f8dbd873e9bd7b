using System;
using System.Reflection;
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
	}
}
