/*
 * Drives HT trace control through FrmHTTDefinition and the ClauseDefinition dialog, calling
 * private handlers by reflection. Results are checked in the controller's views and in config
 * space, which Trace reads directly with a bus scan. The dialog tests fill grid cells and call the
 * combo-box handler as a selection would, then press OK or type into a cell. Other tests cover the
 * trace-buffer base shown as the start address, Refresh and Write on one node or all nodes, Start
 * Trace under the HDT mode properties, and save and load. Tests that change a config dword or a
 * property set it back afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Features.HTTraceDefinition;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 016 HT Trace Control: the clause dialog, Refresh/Write, Start Trace and Save/Load,
	/// through the controller and form as the program creates them; the trace registers are in
	/// function 2 of the simulated HT devices (bus 0, devices 24 and 25).
	/// </summary>
	public class Feature016HTTraceDefinitionTests
	{
		static readonly string Name = FeatureNames.HTTDefinitionForm;
		static readonly HDTFeatureControllerArgs Node0 = new HDTFeatureControllerArgs { currentNode = 0, currentCore = 0 };

		static object Field(object o, string name) { return Feature021PCIDeviceSearchTests.Field(o, name); }

		static object Invoke(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>A dword of the trace function's config space on a node.</summary>
		static ulong Trace(int node, ulong offset)
		{
			ulong v = 0;
			// The scan goes from core 0 of node 0 to bus 0, device 24 + node, function 2; a failed
			// scan fails the assertion instead of returning 0.
			Assert.True(new PCIDeviceFactory().BusScan(JTagLib.Current.GetCpuMask(0, 0), 0, 24 + node, 2, true, offset, ref v));
			return v;
		}

		/// <summary>
		/// Looks among node 0's subfield objects of one register for a matching name; returns null
		/// when none matches.
		/// </summary>
		static HDTGridTextBoxObject Sub(HTTDefinitionController ctrl, HTDConstants.REG_INDEX reg, string name)
		{
			foreach (HDTGridTextBoxObject o in ctrl.m_MainSubfieldObjects[0][(int)reg])
				if (o.Name == name)
					return o;
			return null;
		}

		[Fact]
		public void ClauseDialogSetsACommandTriggerAndItsCommandAndMaskRegisters()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			using (ClauseDefinition dlg = new ClauseDefinition(ctrl, HTDConstants.REG_INDEX.START))
			{
				dlg.Show();                                      // OK reads only the grids shown
				HDTGridControl grid = (HDTGridControl)Field(dlg, "ifGridControl");
				(grid[1, 2].Tag as HDTGridComboBoxObject).ComboBoxText = "Command Trigger 0";
				// The combo object's text and the cell text are both set before the handler runs,
				// as a selection leaves them.
				grid[1, 2].Text = "Command Trigger 0";
				Invoke(dlg, "gridHandleComboBoxSelection", grid, 1, 2, "Command Trigger 0", 0);
				// Choosing a command trigger turns the next cell into a drop-down check list.
				Assert.Equal("DropDownCheckList", grid[1, 3].Tag);
				grid[1, 3].Text = "Noncoherent Packets";
				grid[1, 4].Text = "Probe";
				grid[1, 5].Text = "RdSized";
				Invoke(dlg, "gridHandleComboBoxSelection", grid, 1, 5, "RdSized", 0);
				grid[1, 7].Tag = "1234567800,0";
				Invoke(dlg, "okButton_Click", null, EventArgs.Empty);

				Assert.Contains("Command Trigger 0 (Probe)", (string[])ctrl.RetrieveSettingsByIndex(0, HTDConstants.REG_INDEX.START).ToArray(typeof(string)));
				// Choosing Noncoherent Packets sets ncLDTEn0 and leaves cLDTEn0 at 0.
				Assert.Equal("1", Sub(ctrl, HTDConstants.REG_INDEX.CONTROL, "ncLDTEn0").Data);
				Assert.Equal("0", Sub(ctrl, HTDConstants.REG_INDEX.CONTROL, "cLDTEn0").Data);
				// The address goes to the command registers and the don't-care mask to the mask
				// registers: command high holds address bits 39:8, mask high is 0.
				Assert.Equal("12345678", ((HDTGridTextBoxObject)ctrl.GetHDTView(0, (int)HTDConstants.REG_INDEX.CMD0HIGH)).Data);
				Assert.Equal(0ul, Convert.ToUInt64(((HDTGridTextBoxObject)ctrl.GetHDTView(0, (int)HTDConstants.REG_INDEX.MASK0HIGH)).Data, 16));
			}
		}

		[Fact]
		public void EditingAClauseCellThatIsNotAComboBoxMarksTheRowChanged()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			using (ClauseDefinition dlg = new ClauseDefinition(ctrl, HTDConstants.REG_INDEX.START))
			{
				dlg.Show();
				HDTGridControl grid = (HDTGridControl)Field(dlg, "ifGridControl");
				(grid[1, 2].Tag as HDTGridComboBoxObject).ComboBoxText = "Command Trigger 0";
				grid[1, 2].Text = "Command Trigger 0";
				Invoke(dlg, "gridHandleComboBoxSelection", grid, 1, 2, "Command Trigger 0", 0);
				grid[1, 5].Text = "RdSized";
				Invoke(dlg, "gridHandleComboBoxSelection", grid, 1, 5, "RdSized", 0);
				// RdSized leaves the next cell without a tag, so it is a plain cell.
				Assert.Null(grid[1, 6].Tag);
				grid.CurrentCell.MoveTo(1, 6);					// the encodings cell
				// Typing through the renderer marks the row's combo object in column 2 as dirty.
				grid.CurrentCell.Renderer.ControlText = "0";
				Assert.Equal(VALUE_STATUS.DIRTY, (grid[1, 2].Tag as HDTGridComboBoxObject).DataState);
			}
		}

		[Fact]
		public void AddressRangeStartsAtTheTraceBufferBase()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// The base/limit dword is kept and written back at the end.
			ulong baseLimit = Trace(0, 0x80);
			Feature021PCIDeviceSearchTests.SetConfig(24, 2, 0x80, 0x00200020);	// base and limit 0x20 << 24
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			{
				HTTraceAddressControl address = (HTTraceAddressControl)Field(frm, "addressControl");
				Assert.Equal("Trace Buffer Base", address.StartTypeString);
				// 0x20 << 24 = 0x20000000, shown with Trace Buffer Base as the start type.
				Assert.Equal(0x20000000ul, address.StartAddress);
			}
			Feature021PCIDeviceSearchTests.SetConfig(24, 2, 0x80, baseLimit);
		}

		[Fact]
		public void RefreshAndWriteReachTheSelectedNodeOrAllNodes()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			{
				Invoke(frm, "hdtFeatureController_ReadClick", null, Node0);
				// The edit is in node 0's view; Write reaches only node 0, so node 1 keeps its own
				// value at 0x98.
				ctrl.GetHDTView(0, (int)HTDConstants.REG_INDEX.STOP).Data = "4000";
				Invoke(frm, "hdtFeatureController_WriteClick", null, Node0);
				Assert.Equal(0x4000ul, Trace(0, 0x98));
				Assert.NotEqual(0x4000ul, Trace(1, 0x98));

				// Write All from the all-nodes button writes the same values to node 1 as well.
				Invoke(frm, "hdtFeatureController_AllNodesWriteAllClick", null, Node0);
				Assert.Equal(0x4000ul, Trace(1, 0x98));
			}
		}

		[Fact]
		public void StartTraceEntersHDTSetsTraceModeAndPointerAndWritesAll()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			{
				// HDT mode is left first, so Start Trace has to enter it by itself.
				ctrl.ExitHDTMode(true);
				Assert.False(JTagOperation.IsDBReadyAssertedAll());
				// With ExitDBRdyOnGo off the target stays in HDT mode after the go, so the
				// registers below can be read.
				PropertyPage.SetBool(Name, HTTraceUtilities.ExitDBRdyOnGo, false);
				try
				{
					Invoke(frm, "goButton_Click", null, EventArgs.Empty);
				}
				finally
				{
					PropertyPage.SetBool(Name, HTTraceUtilities.ExitDBRdyOnGo, true);
				}
				Assert.True(JTagOperation.IsDBReadyAssertedAll());
				Assert.Equal(1ul, Trace(0, 0x90) & 1);            // TraceModeEn
				Assert.Equal(0ul, Trace(0, 0x90) & 2);            // TcbModeEn off by default
				// Worked example: with a base field of 0x20, 0x20 << 24 = 0x20000000, and >> 6
				// gives 0x800000, which is 0x84's value.
				Assert.Equal((Trace(0, 0x80) & 0xFFFF) << 24 >> 6 & 0xFFFFFFFF, Trace(0, 0x84)); // pointer at base
			}
		}

		[Fact]
		public void StartTraceWithoutHDTModeAndEnterOffAppliesNothing()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			{
				ulong before = Trace(0, 0x90);
				// With HDT mode left and EnterDBRdyOnGo off, Start Trace can't enter HDT mode,
				// shows a message and writes nothing.
				ctrl.ExitHDTMode(true);
				PropertyPage.SetBool(Name, HTTraceUtilities.EnterDBRdyOnGo, false);
				string message;
				try
				{
					message = Feature022RegistersTests.MessageOf(() => Invoke(frm, "goButton_Click", null, EventArgs.Empty));
				}
				finally
				{
					PropertyPage.SetBool(Name, HTTraceUtilities.EnterDBRdyOnGo, true);
					// The property and debug mode are restored whether or not the go threw.
					JTagOperation.EnterHDTDebugModeAll();
				}
				Assert.Equal("Failed to enter HDT mode. Cannot apply values to the Trace Registers.", message);
				Assert.Equal(before, Trace(0, 0x90));
			}
		}

		[Fact]
		public void SavedDefinitionLoadsBackAndSavesAsText()
		{
			JTagOperation.EnterHDTDebugModeAll();
			HTTDefinitionController ctrl = new HTTDefinitionController();
			using (FrmHTTDefinition frm = new FrmHTTDefinition(Name, ctrl))
			{
				Invoke(frm, "hdtFeatureController_ReadClick", null, Node0);
				// The edit is never written, so the 0x4000 the second controller shows comes from
				// the serialized FormData.
				ctrl.GetHDTView(0, (int)HTDConstants.REG_INDEX.STOP).Data = "4000";
				MemoryStream s = new MemoryStream();
				new BinaryFormatter().Serialize(s, frm.FormData);
				s.Position = 0;
				HTTDefinitionController ctrl2 = new HTTDefinitionController();
				using (FrmHTTDefinition frm2 = new FrmHTTDefinition(Name, ctrl2))
				{
					frm2.FormData = (FormDataObject)new BinaryFormatter().Deserialize(s);
					// A file from the same platform loads into the live registers, not read-only.
					Assert.False(ctrl2.ReaderMode);
					Assert.Equal(0x4000ul, Convert.ToUInt64(ctrl2.GetHDTView(0, (int)HTDConstants.REG_INDEX.STOP).Data, 16));
				}
				StreamWriter w = new StreamWriter(new MemoryStream());
				ctrl.SaveToTextFile(0, w);
				// The writer is flushed and its stream rewound so the reader sees the whole text.
				w.Flush();
				w.BaseStream.Position = 0;
				Assert.Contains(HTTraceUtilities.START_REG_NAME, new StreamReader(w.BaseStream).ReadToEnd());
			}
		}
	}
}
