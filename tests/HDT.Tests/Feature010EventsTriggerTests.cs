/*
 * Runs the Event Analyzer through an EventsTriggerForm and an ETController created as the program
 * creates them. Private handlers are called by reflection through Call, and private controls are
 * read through Field. Select puts the states grid on a row and runs the same selection and popup
 * code a click does, so the menu handlers that follow act on that row. The tests cover adding,
 * copying and deleting states and clauses, the clause dialog, counters, a full run that polls
 * DBRdy, and saving and loading .ead files. The run test swaps HDTGlobals.HDTApplication for the
 * Application_ stub and puts the original back in finally.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.EventsTrigger;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 010 Event Analyzer: states of if/then clauses, the clause dialog, counters, a run on
	/// DBRdy and .ead files, through the form and controller as the program creates them.
	/// </summary>
	public class Feature010EventsTriggerTests
	{
		/// <summary>
		/// Finds a public or non-public instance method by name; an overloaded name would make
		/// GetMethod throw AmbiguousMatchException.
		/// </summary>
		static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
				.Invoke(target, args);
		}

		/// <summary>
		/// Reads a public or non-public instance field by name and casts it to T.
		/// </summary>
		static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
		}

		static EventsTriggerForm Form(ETController ctrl)
		{
			return new EventsTriggerForm(FeatureNames.EventTriggerForm, ctrl);
		}

		/// <summary>Moves to a row of the states grid, as a click does, and opens the context menu.</summary>
		static void Select(EventsTriggerForm frm, int row)
		{
			HDTGridControl grid = Field<HDTGridControl>(frm, "gridStates");
			// Moving to the If/Then button column selects the clause row, as a click there does.
			grid.CurrentCell.MoveTo(row, (int)EventsTriggerForm.COL.IF_THEN_BUTTON);
			Call(frm, "SelectClauseRows");
			Call(frm, "contextMenu1_Popup", null, EventArgs.Empty);
		}

		/// <summary>
		/// Stands in for the running program: it creates no features, and only
		/// PollDBReadyButtonChecked holds a value, which the run test sets before the run and
		/// checks afterwards.
		/// </summary>
		class Application_ : IHDTApplication
		{
			public Form CreateFeature(string featureName, bool show, ArrayList objects) { return null; }
			public Form CreateFeature(string featureName, bool show) { return null; }
			public ArrayList GetFeatures() { return new ArrayList(); }
			public bool PollDBReadyButtonChecked { get; set; }
		}

		[Fact]
		public void StatesAndClausesAreAddedCopiedAndDeletedButTheLastStays()
		{
			ETController ctrl = new ETController();
			using (EventsTriggerForm frm = Form(ctrl))
			{
				State s1 = ctrl.State(0);
				Select(frm, 2);		// the If row of state 1 (row 1 is its title)
				Call(frm, "AddClause_Click", null, EventArgs.Empty);
				Assert.Equal(2, s1.ClauseCount);
				// Copy acts on the selected clause, and paste adds the copy, giving three clauses.
				Select(frm, s1.GetClause(0).StartRow);
				Call(frm, "CopyClause_Click", null, EventArgs.Empty);
				Call(frm, "PasteClause_Click", null, EventArgs.Empty);
				Assert.Equal(3, s1.ClauseCount);
				Call(frm, "AddState_Click", null, EventArgs.Empty);
				Assert.Equal(2, ctrl.StateCount);

				// Deleting clause 0 three times removes only two clauses.
				for (int i = 0; i < 3; i++)
				{
					Select(frm, s1.GetClause(0).StartRow);
					Call(frm, "DeleteClause_Click", null, EventArgs.Empty);
				}
				Assert.Equal(1, s1.ClauseCount);	// the last clause can't be removed
				// With the state's title row selected, DeleteClause_Click removes the whole state.
				for (int i = 0; i < 2; i++)
				{
					Select(frm, ctrl.State(0).StartRow);
					Call(frm, "DeleteClause_Click", null, EventArgs.Empty);
				}
				Assert.Equal(1, ctrl.StateCount);	// nor the last state
			}
		}

		[Fact]
		public void DeletingTheFirstClauseMovesTheNextOneUpUnderTheStateTitle()
		{
			ETController ctrl = new ETController();
			using (EventsTriggerForm frm = Form(ctrl))
			{
				State s1 = ctrl.State(0);
				Select(frm, 2);
				Call(frm, "AddClause_Click", null, EventArgs.Empty);
				// The reference shows the remaining clause is the same object, moved up rather
				// than copied.
				Clause second = s1.GetClause(1);
				Select(frm, s1.GetClause(0).StartRow);
				Call(frm, "DeleteClause_Click", null, EventArgs.Empty);
				Assert.Same(second, s1.GetClause(0));
				Assert.Equal(2, second.StartRow);	// row 1 is the state title
			}
		}

		[Fact]
		public void ClauseDialogStoresTheThenActionOrMarksEmptyFieldsBlue()
		{
			ETController ctrl = new ETController();
			// The clause belongs to a new State not attached to ctrl; both dialogs edit this same
			// clause.
			Clause clause = new State(true).GetClause(0);
			using (ClauseDefinitionForm dlg = new ClauseDefinitionForm(clause, ctrl))
			{
				HDTGridControl then = Field<HDTGridControl>(dlg, "gridThen");
				int act = (int)ClauseDefinitionForm.THEN_COL.ACTION;
				then[1, act].Text = ThenActionStrs.INCREMENT_COUNTER;
				// Calling the combo-box handler as a selection would makes the dialog update the
				// row for the new action before OK.
				Call(dlg, "gridThen_HandleComboBoxSelection", 1, act, ThenActionStrs.INCREMENT_COUNTER, 6, true, null);
				Call(dlg, "buttonOK_Click", null, EventArgs.Empty);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
				Assert.StartsWith("Increment Counter 1", clause.GetThenActionsStr(0));
			}

			// Harmless mistake: Run Perl File with the file dialog cancelled (no file)
			using (ClauseDefinitionForm dlg = new ClauseDefinitionForm(clause, ctrl))
			{
				HDTGridControl then = Field<HDTGridControl>(dlg, "gridThen");
				int act = (int)ClauseDefinitionForm.THEN_COL.ACTION;
				then[1, act].Text = ThenActionStrs.RUN_PERL_FILE;
				Call(dlg, "gridThen_HandleComboBoxSelection", 1, act, ThenActionStrs.RUN_PERL_FILE, 8, false, "");
				string box = Feature022RegistersTests.MessageOf(() => Call(dlg, "buttonOK_Click", null, EventArgs.Empty));
				Assert.StartsWith("Please select or enter data into empty buttons", box);
				// The empty file cell is REG_ADDR, and it is colored LightBlue.
				Assert.Equal(Color.LightBlue, then[1, (int)ClauseDefinitionForm.THEN_COL.REG_ADDR].BackColor);
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
				Assert.Equal(ThenActionStrs.INCREMENT_COUNTER, clause.GetThenAction(0).Action);	// nothing stored
			}
		}

		[Fact]
		public void CountersResetOneOrAll()
		{
			ETController ctrl = new ETController();
			using (EventsTriggerForm frm = Form(ctrl))
			{
				// Counter i gets 5 + i, so the counters hold 5, 6, 7, 8.
				for (int i = 0; i < ETConstants.NUM_COUNTERS; i++)
					ctrl.SetCounterValue(i, 5 + i);
				// The button at row 2, column 2 resets only the second counter: 6 becomes 0.
				Call(frm, "gridCounters_CellButtonClicked", null, new GridCellButtonClickedEventArgs(2, 2));
				Assert.Equal(new long[] { 5, 0, 7, 8 }, ctrl.Counters);
				Call(frm, "buttonResetAll_Click", null, EventArgs.Empty);
				Assert.Equal(new long[] { 0, 0, 0, 0 }, ctrl.Counters);
			}
		}

		[Fact]
		public void RunPollsDBRdyThroughTheStatesUntilAClauseStops()
		{
			JTagOperation.EnterHDTDebugModeAll();
			// rbx is cleared first, so a final 0x1234 can only come from the Write GPR action.
			Register rbx = Platform.Current[0, 0].RegisterArray.RegByID("10000000003");
			rbx.Value = 0;
			rbx.WriteTarget();
			IHDTApplication program = HDTGlobals.HDTApplication;
			Application_ app = new Application_();
			app.PollDBReadyButtonChecked = true;
			HDTGlobals.HDTApplication = app;
			ETController ctrl = new ETController();
			try
			{
				using (EventsTriggerForm frm = Form(ctrl))
				{
					// State 1: IF TRUE THEN Increment Counter 1, Go to State 2
					Clause c = ctrl.State(0).GetClause(0);
					// Actions count counters from 1, so "1" here is what CounterValue(0) reads.
					c.GetThenAction(0).Action = ThenActionStrs.INCREMENT_COUNTER;
					c.GetThenAction(0).ActionRegAddr = "1";
					c.AddThenAction().Action = ThenActionStrs.GO_TO_STATE;
					c.GetThenAction(1).ActionRegAddr = "2";
					// State 2: IF Counter 1 >= 3 THEN Write to GPR rBX = 1234, Stop; IF TRUE THEN Go to State 1
					Call(frm, "AddState_Click", null, EventArgs.Empty);
					State s2 = ctrl.State(1);
					c = s2.GetClause(0);
					IfExpression cond = c.GetIfExpression(0);
					cond.LeftItem = IfLeftItemStrs.COUNTER;
					cond.LeftRegAddr = "1";
					cond.Operator = ">=";
					cond.RightItem = DataItemStrs.CONSTANT;
					cond.RightRegAddr = "3";
					ThenAction write = c.GetThenAction(0);
					write.Action = ThenActionStrs.WRITE_GPR;
					write.Node = 0;
					write.Core = 0;
					write.ActionObj = rbx;
					write.DataItem = DataItemStrs.CONSTANT;
					// The constant is taken as hex: "1234" ends as 0x1234 in rbx.
					write.DataRegAddr = "1234";
					c.AddThenAction().Action = ThenActionStrs.STOP;
					c = s2.AddClause(true);
					c.GetThenAction(0).Action = ThenActionStrs.GO_TO_STATE;
					c.GetThenAction(0).ActionRegAddr = "1";

					// Trace of the run: state 1 adds 1 and goes to state 2, and state 2 sends it
					// back while the counter is 1 or 2. At 3, state 2 writes rbx and stops, so the
					// counter ends at 3.
					Field<RadioButton>(frm, "radiobutPollDBRdy").Checked = true;
					Field<NumericUpDown>(frm, "nudPollingDelay").Value = 10;
					Call(frm, "buttonEnable_Click", null, EventArgs.Empty);	// returns when the Stop clause ends the run

					Assert.Equal(3, ctrl.CounterValue(0));
					rbx.ReadTarget();
					Assert.Equal(0x1234ul, rbx.Value);
					Assert.Equal("Enable", Field<Button>(frm, "buttonEnable").Text);
					Assert.True(app.PollDBReadyButtonChecked);	// given back after the run
				}
			}
			finally
			{
				HDTGlobals.HDTApplication = program;
				// Entering debug mode again leaves the target stopped for later tests.
				JTagOperation.EnterHDTDebugModeAll();
			}
		}

		[Fact]
		public void EadFileCarriesStatesCountersAndThePerlFile()
		{
			string perl = Path.GetTempFileName();
			File.WriteAllText(perl, "print \"hello\\n\";\n");
			ETController ctrl = new ETController();
			using (EventsTriggerForm frm = Form(ctrl))
			{
				ThenAction run = ctrl.State(0).GetClause(0).GetThenAction(0);
				run.Action = ThenActionStrs.RUN_PERL_FILE;
				run.ActionRegAddr = perl;
				// Counter index 2 holds 9, to show counter values travel in the file.
				ctrl.SetCounterValue(2, 9);
				string ead = Path.GetTempFileName();
				Call(frm, "PerformSave", ead, 1);	// Save As, filter 1 = *.ead
				// With the Perl file gone before the load, the loaded action can only get the
				// script from the .ead file itself, written out to a new file named by
				// ActionRegAddr.
				File.Delete(perl);

				ETController loaded = new ETController();
				using (EventsTriggerForm frm2 = Form(loaded))
				using (FileStream fs = File.OpenRead(ead))
				{
					frm2.FormData = (FormDataObject)new BinaryFormatter().Deserialize(fs);	// Load
					ThenAction back = loaded.State(0).GetClause(0).GetThenAction(0);
					Assert.Equal(ThenActionStrs.RUN_PERL_FILE, back.Action);
					Assert.True(back.TempFileUsed);
					Assert.Equal("print \"hello\\n\";\n", File.ReadAllText(back.ActionRegAddr));
					Assert.Equal(9, loaded.CounterValue(2));
					Assert.False(loaded.ReaderMode);	// same platform: full mode
				}
				File.Delete(ead);
			}
		}
	}
}
