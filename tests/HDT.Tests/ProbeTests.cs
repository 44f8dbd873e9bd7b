/*
 * Checks the probe wrapper directly: connect, per-core masks, a 64-bit MSR write read back, a
 * memory block round trip, and a probe error raised as an exception with its mapped message.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// The probe wrapper (012 JTAG) on the simulated probe and target.
	/// </summary>
	public class ProbeTests
	{
		/// <summary>
		/// Address-space numbers passed to the probe calls.
		/// </summary>
		const byte MSR = 3, MEM = 4;

		[Fact]
		public void ProbeOpensAndReadsBackWhatWasWritten()
		{
			JTagLib probe = JTagLib.Current;
			Assert.True(probe.ConnectToTarget());
			ulong core = probe.GetCpuMask(0, 0);
			// Node 0, core 0 is mask 1; node 1, core 1 must get a different mask.
			Assert.Equal(1ul, core);
			Assert.NotEqual(core, probe.GetCpuMask(1, 1));

			probe.HDT_Write(core, MSR, 0x1D9, 64, 0x3);
			Assert.Equal(0x3ul, probe.HDT_Read(core, MSR, 0x1D9, 64));

			byte[] data = { 1, 2, 3, 4, 5 };
			probe.HDT_WriteBlock(core, MEM, 0x2000, (uint)data.Length, data);
			byte[] back = new byte[data.Length];
			probe.HDT_ReadBlock(core, MEM, 0x2000, (uint)back.Length, back);
			Assert.Equal(data, back);
		}

		[Fact]
		public void ProbeErrorSurfacesWithTheMappedMessage()
		{
			// A 65-bit size is refused, and the error surfaces as JTagLibException with the mapped
			// text.
			JTagLibException ex = Assert.Throws<JTagLibException>(() => JTagLib.Current.HDT_Read(1, MSR, 0x1D9, 65));
			Assert.Contains("Invalid Bit Size", ex.Message);
		}
	}
}
