/*
 * Exercises the simulated target. Platform.Current reports two nodes of two cores each, and
 * DataStore builds a fallback record for an unknown CPUID. Entering HDT mode asserts DBReady on
 * all cores, and a resume clears it. A register field written to the target reads back.
 */
using System;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Discovery (Platform, DataStore over ODBC) and debug-mode control (JTagOperation) on the
	/// simulated target.
	/// </summary>
	public class TargetTests
	{
		[Fact]
		public void PlatformDiscoversTheSimulatedTarget()
		{
			Platform platform = Platform.Current;
			Assert.Equal(PlatformStatus.SUCCESS, platform.Status);
			Assert.Equal(new int[] { 2, 2 }, platform.CoresPerNode);
			Assert.Equal("K8 dual-core 940 (simulated)", platform[1].Name);
			Core core = platform[1, 1];
			Assert.NotNull(core.RegisterArray.RegByID(RegIds.rIP));
			Assert.Equal("Legacy 32-bit Mode", core.OperatingMode.NameOpMode);
		}

		[Fact]
		public void UnknownCpuGetsAnEstimatedRecord()
		{
			DataStore store = DataStore.Create(new uint[] { 0x213 });
			// The fallback name shows the CPUID in hex without a prefix: 0x213 gives "213".
			Assert.Equal("Unknown K8 CPUID = 213", store.m_cpuRecordArray[0].ProcName);
			Assert.NotEmpty(store.RegisterArray);
		}

		[Fact]
		public void HdtModeHaltsAndResumeRunsTheCores()
		{
			Assert.True(JTagOperation.EnterHDTDebugModeAll());
			Assert.True(JTagOperation.IsDBReadyAssertedAll());

			Assert.True(JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME));
			Assert.False(JTagOperation.IsDBReadyAssertedAll());

			// Halting the cores again leaves the target in debug mode for the other tests.
			Assert.True(JTagOperation.EnterHDTDebugModeAll());
		}

		[Fact]
		public void RegisterWrittenIsReadBack()
		{
			Register debugCtl = Platform.Current[0, 1].RegisterArray.RegByID("300000001D9");
			Assert.True(debugCtl.ReadTarget());
			debugCtl.SetFieldValue("BTF", 1);
			Assert.True(debugCtl.WriteTarget());
			// The local field is cleared first, so the 1 checked below can only come from the
			// read, not from the cached value.
			debugCtl.SetFieldValue("BTF", 0);
			Assert.True(debugCtl.ReadTarget());
			Assert.Equal(1ul, debugCtl.GetFieldValue("BTF"));
		}
	}
}
