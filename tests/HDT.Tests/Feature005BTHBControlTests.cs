/*
 * Tests the BTHB Control controller with its form. The tests edit grid objects for core 0.0, write
 * them with WriteChanges or WriteAll, and check the registers read back. The last test round-trips
 * FormData with BinaryFormatter to check that it is restored and that reader mode follows the
 * revision key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.BTHBControl;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 005 BTHB Control through its controller and form as the program creates them.
	/// </summary>
	public class Feature005BTHBControlTests
	{
		static ulong ReadMsr(string id) { return Feature003BreakpointsTests.Read(id); }

		/// <summary>
		/// Invokes a private event handler on the target by name, passing a null sender and
		/// EventArgs.Empty.
		/// </summary>
		static void Handler(object target, string name)
		{
			target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(target, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void EditedBaseAndLimitAreWrittenWithTheSpanRoundedToWholeEntries()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BTHBControlController ctrl = new BTHBControlController();
			using (FrmBTHBControl frm = new FrmBTHBControl("BTHB Control", ctrl))
			{
				ctrl.Read(0, 0);
				HDTGridObject[] objs = ctrl.GridObjects(0, 0);
				objs[0].Data = "100000";
				objs[1].Data = "100FFF";   // span 0x1000 = 4096, 4096 % 12 = 4
				ctrl.WriteChanges(0, 0);
				Assert.Equal(0x100000ul, ReadMsr("300C0011007"));
				// The limit is lowered by the remainder 4, from 0x100FFF to 0x100FFB, which makes
				// the span 0xFFC = 4092 = 341 * 12 whole entries.
				Assert.Equal(0x100FFBul, ReadMsr("300C0011009"));
			}
		}

		[Fact]
		public void SetupForCodeFlowPresetsTheRegistersAndWriteAllAlignsTheLimit()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BTHBControlController ctrl = new BTHBControlController();
			using (FrmBTHBControl frm = new FrmBTHBControl("BTHB Control", ctrl))
			{
				Handler(frm, "miSetupCodeFlow_Click");
				HDTGridObject[] objs = ctrl.GridObjects(0, 0);
				Assert.Equal("A0000", objs[0].Data);
				Assert.Equal("A7FFF", objs[1].Data);
				ctrl.WriteAll(0, 0);
				// The span is 0xA7FFF + 1 - 0xA0000 = 0x8000 = 32768, and 32768 % 12 = 8, so the
				// limit written is 0xA7FFF - 8 = 0xA7FF7.
				Assert.Equal(0xA7FF7ul, ReadMsr("300C0011009"));
				Assert.Equal(0x10340ul, ReadMsr("300C0011010"));
			}
		}

		[Fact]
		public void SavedDataLoadsBackAndAnotherBoardsFileOpensReadOnly()
		{
			JTagOperation.EnterHDTDebugModeAll();
			BTHBControlController ctrl = new BTHBControlController();
			using (FrmBTHBControl frm = new FrmBTHBControl("BTHB Control", ctrl))
			{
				ctrl.Read(0, 0);
				ctrl.GridObjects(0, 0)[3].Data = "1234";
				MemoryStream file = new MemoryStream();
				new BinaryFormatter().Serialize(file, frm.FormData);

				// The field is cleared before loading, so a restored "1234" can only come from the
				// saved data.
				ctrl.GridObjects(0, 0)[3].Data = "0";
				file.Position = 0;
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(file);
				Assert.False(ctrl.ReaderMode);
				Assert.Equal("1234", ctrl.GridObjects(0, 0)[3].Data);

				file.Position = 0;
				// A second copy from the same stream is given another board's revision key, and
				// assigning it puts the controller in reader mode.
				FrmBTHBControl.BTHBControlData other = (FrmBTHBControl.BTHBControlData)new BinaryFormatter().Deserialize(file);
				other.ControllerData.m_revKeys[0] = 70402;
				frm.FormData = other;
				Assert.True(ctrl.ReaderMode);
			}
		}
	}
}
