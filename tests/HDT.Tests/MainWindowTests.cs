/*
 * Drives the main window as the program creates it: xUnit builds one FrmMain per test class
 * through MainWindowFixture, and each test runs private menu handlers by reflection, then checks
 * menu state, open features or the simulated target through JTagOperation and JTagLib. Because the
 * window and the target are shared, tests that open features usually end with Close All Features,
 * and those that change a setting or the debug state put it back in a finally block or with a last
 * command. The Field, Invoke, InvokeResult and Click helpers all look up non-public instance
 * members of FrmMain by name. Restore Layout gets a separate class with its own windows, since
 * closing a window is what saves or removes the default layout.
 */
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
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Features.Registers;
using LANLETRA.HDT.Features.StatusInfo;
using LANLETRA.HDT.HDTApplication;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Windows.Forms.Tools.XPMenus;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// One main window for the class, created as the program creates it.
	/// </summary>
	public class MainWindowFixture : IDisposable
	{
		/// <summary>
		/// The one main window that every test in MainWindowTests shares.
		/// </summary>
		public readonly FrmMain Main;

		public MainWindowFixture()
		{
			// Makes relative paths such as "HDTApplication.exe.config" and "PropertyPage.config"
			// resolve next to the test binaries.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			// The target is halted before the window is created, so the window starts in debug
			// mode.
			JTagOperation.EnterHDTDebugModeAll();
			Main = new FrmMain();
			Main.Show();
		}

		/// <summary>Runs a menu command's handler as a click on it does.</summary>
		public object Click(string handler, object sender = null)
		{
			// Throws NullReferenceException if no non-public instance method has that name.
			MethodInfo method = typeof(FrmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			// sender lets handlers that read the clicked item from it (logging level, recent
			// layout, window list) get a real item.
			return method.Invoke(Main, new object[] { sender, EventArgs.Empty });
		}

		public void Dispose()
		{
			// Re-entering debug mode after disposing leaves the target halted for whatever runs
			// next.
			Main.Dispose();
			JTagOperation.EnterHDTDebugModeAll();
		}
	}

	/// <summary>
	/// The main window's commands (011 FrmMain) on the simulated target.
	/// </summary>
	public class MainWindowTests : IClassFixture<MainWindowFixture>
	{
		/// <summary>
		/// Set from the class fixture that xUnit shares across all tests of the class.
		/// </summary>
		readonly MainWindowFixture m_app;

		public MainWindowTests(MainWindowFixture app)
		{
			m_app = app;
		}

		[Fact]
		public void HdtCommandsChangeTheTargetsDebugState()
		{
			// Exit HDT: Status Info shows the cores running at once
			GridControl status = (GridControl)Field<Control>("m_statusInfo").Controls.Find("statusGrid", true)[0];
			// The Status Info grid is read straight after the command, with no refresh in between.
			m_app.Click("biHDTOff_Click");
			Assert.Equal("0", status[1, (int)STATUS_FIELDS.DBRDY].Text);
			Assert.Equal("n/a", status[1, (int)STATUS_FIELDS.OPMODE].Text);
			Assert.False(JTagOperation.IsDBReadyAssertedAll());
			m_app.Click("biHDTOn_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());

			// single step leaves the cores halted with DR6.BS set
			Core core = Platform.Current[1, 0];
			m_app.Click("biSingleStep_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
			// Reads 64 bits and keeps bit 14 (value >> 14, then & 1), the bit that DR6BS also
			// reads.
			Assert.Equal(1ul, (JTagLib.Current.HDT_Read(core.CoreMask, 2, 0x248, 64) >> 14) & 1);

			// Resuming lets DBRdy drop; asserting DBReq must halt the cores again and leave DBReq
			// asserted until it is deasserted.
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
			// The two logging menu items are passed as sender because Logging_Click picks the
			// level from it.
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
				// Runs even when an assertion fails, so the config file returns to WARN for the
				// other tests.
				m_app.Click("Logging_Click", warn);
			}
			Assert.Equal(LogState.WARN, Logger.EnabledState);
		}

		[Fact]
		public void OptionsApplyWritesThePropertyFile()
		{
			// FrmProperty's constructor is not public, so it is created by reflection with
			// "General" as its argument.
			Form options = (Form)Activator.CreateInstance(typeof(FrmProperty), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "General" }, null);
			TreeView tree = (TreeView)typeof(FrmProperty).GetField("tvFeatures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
			GridControl grid = (GridControl)typeof(FrmProperty).GetField("gcProperties", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
			MethodInfo apply = typeof(FrmProperty).GetMethod("butApply_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			TreeNode general = null;
			foreach (TreeNode node in tree.Nodes)
				if (node.Text == "General")
					general = node;
			// Selecting the General node is what fills gcProperties; before that the cells checked
			// next hold nothing.
			typeof(FrmProperty).GetMethod("tvFeatures_AfterSelect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(options, new object[] { tree, new TreeViewEventArgs(general) });
			Assert.Equal("Detect CPU Reset", grid[1, 1].Text);
			try
			{
				// Row 1 column 1 holds the property name and column 2 its value.
				grid[1, 2].CellValue = true;
				apply.Invoke(options, new object[] { null, EventArgs.Empty });
				Assert.True(PropertyPage.GetBool("General", "Detect CPU Reset"));
				// Checks the file as well as the in-memory value, so Apply must have saved it.
				Assert.Contains("<value>True</value>", File.ReadAllText("PropertyPage.config"));
			}
			finally
			{
				// Resets the value and applies again, so the property file is back to False even
				// if an assertion failed.
				grid[1, 2].CellValue = false;
				apply.Invoke(options, new object[] { null, EventArgs.Empty });
			}
			Assert.False(PropertyPage.GetBool("General", "Detect CPU Reset"));
		}
	
		[Fact]
		public void LayoutSavedAndLoadedBringsBackItsFeatures()
		{
			// A fixed name under the temp folder; each run overwrites the file.
			string layout = Path.Combine(Path.GetTempPath(), "HDT test layout.hdtcfg");
			Form memory = m_app.Main.CreateFeature("Memory Dump", true);
			Assert.NotNull(memory);
			string name = memory.Name;
			// Saved with false as the second argument, whereas the data-layout test passes true
			// and then checks the reopened window's FormData.
			Invoke("SaveLayout", layout, false);
			m_app.Click("biCloseAllFeatures_Click");
			Assert.DoesNotContain(name, OpenFeatures());

			Invoke("LoadLayout", layout, true);
			Assert.Contains(name, OpenFeatures());

			// a file that is not a layout changes nothing
			File.WriteAllText(layout, "not a layout");
			// The file now holds text that is not a layout, and the Memory Dump window must still
			// be open after loading it.
			Invoke("LoadLayout", layout, true);
			Assert.Contains(name, OpenFeatures());
			m_app.Click("biCloseAllFeatures_Click");
		}

		[Fact]
		public void SingleStepDropDownAndStepTransferReachTheirCores()
		{
			Core chosen = Platform.Current[1, 0];
			Core other = Platform.Current[0, 0];
			// Clearing bit 14 on both cores first means a set bit afterwards can only come from
			// this test's step.
			ClearDR6BS(chosen);
			ClearDR6BS(other);
			BarItem item = null;
			// The drop-down item for a core is the one whose Tag is that Core object.
			foreach (BarItem bi in Field<ParentBarItem>("biNodeCoreSingleStep").Items)
				if (bi.Tag == chosen)
					item = bi;
			// Choosing the item sets the target core; SingleStepCoreClick then steps only that
			// core.
			m_app.Click("SetupSingleStepCore", item);
			m_app.Click("SingleStepCoreClick");
			// The tooltip names the chosen node and core, here node 1, core 0.
			Assert.Equal("Single Step Node 1, Core 0", Field<ParentBarItem>("biNodeCoreSingleStep").Tooltip);
			Assert.Equal(1ul, DR6BS(chosen));
			Assert.Equal(0ul, DR6BS(other));

			// step transfer sets DebugCtl.BTF and steps every core; flushes and a DBReq toggle leave the target halted
			m_app.Click("biStepTransfer_Click");
			// Read before checking, since the test needs the target's value and not the cached
			// one.
			Register debugCtl = other.RegisterArray.RegByID("300000001D9");
			debugCtl.ReadTarget();
			// value & 2 is 2 only when bit 1 is set.
			Assert.Equal(2ul, debugCtl.Value & 2);
			Assert.Equal(1ul, DR6BS(other));
			// Flush Cache, Flush TLB, Toggle DBReq and DBReady run in this order, and the target
			// must end halted with DBReq not asserted.
			m_app.Click("biFlushCache_Click");
			m_app.Click("biFlushTLB_Click");
			m_app.Click("biToggleDBReq_Click");
			m_app.Click("biDBReady_Click");
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
			Assert.False(JTagOperation.GetDBReqAsserted(other.CoreMask));

			// a core that runs is not stepped: it keeps running
			m_app.Click("biExitrIP_Click");
			// All cores are running here, so the step command must leave them running.
			m_app.Click("SingleStepCoreClick");
			Assert.False(JTagOperation.IsDBReadyAssertedAll());
			// Halts the target again for the tests that follow.
			m_app.Click("biHDTOn_Click");
		}

		[Fact]
		public void LbrToggleDecidesWhatAResumeSets()
		{
			Core core = Platform.Current[0, 1];
			Register debugCtl = core.RegisterArray.RegByID("300000001D9");
			try
			{
				// Each of the three clicks flips its item's check mark, as the asserts below show.
				m_app.Click("biLBR1_Click");
				m_app.Click("biBPS0_Click");
				m_app.Click("biDisableBIST_Click");
				Assert.False(Field<BarItem>("biLBR1").Checked);
				Assert.False(Field<BarItem>("biBPS0").Checked);
				Assert.True(Field<BarItem>("biDisableBIST").Checked);
				debugCtl.ReadTarget();
				// Clears bit 0 on the target so the resume below decides its value.
				debugCtl.Value = debugCtl.Value & ~1ul;
				debugCtl.WriteTarget();
				// Resume then halt: with the items toggled, bit 0 stays 0.
				m_app.Click("biExitrIP_Click");
				m_app.Click("biHDTOn_Click");
				debugCtl.ReadTarget();
				Assert.Equal(0ul, debugCtl.Value & 1);
			}
			finally
			{
				// Clicking again restores the three check marks even when an assert failed.
				m_app.Click("biLBR1_Click");
				m_app.Click("biBPS0_Click");
				m_app.Click("biDisableBIST_Click");
			}
			m_app.Click("biExitrIP_Click");
			m_app.Click("biHDTOn_Click");
			debugCtl.ReadTarget();
			// With the toggles restored, the same resume and halt sets bit 0 back to 1.
			Assert.Equal(1ul, debugCtl.Value & 1);
			Assert.False(Field<BarItem>("biDisableBIST").Checked);
		}

		[Fact]
		public void PollDBReadyOnAHaltedTargetOnlyChecksTheButton()
		{
			// The target is already halted, so the click only checks the button.
			m_app.Click("biPollDBReady_Click");
			Assert.True(m_app.Main.PollDBReadyButtonChecked);
			// DBRdy asserted: the polling dialog returns at once
			Invoke("OnDBReadyAssertedAll", DBReadyState.ALL_HIGH);
			// Calls the DBRdy callback with ALL_HIGH directly, the state the polling dialog would
			// report.
			Assert.True(m_app.Main.PollDBReadyButtonChecked);
			m_app.Click("biPollDBReady_Click");
			Assert.False(m_app.Main.PollDBReadyButtonChecked);
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
		}

		[Fact]
		public void RecentLayoutWithFeatureDataReopensAReader()
		{
			string layout = Path.Combine(Path.GetTempPath(), "HDT test data layout.hdtcfg");
			// Program Registers is saved with its register data; Breakpoints is saved with its
			// names only.
			Form regs = Open("Program Registers");
			string breakpoints = Open("Breakpoints").Name;	// its data holds only its names
			// true saves each feature's data along with the layout.
			Invoke("SaveLayout", layout, true);
			string name = regs.Name;
			m_app.Click("biCloseAllFeatures_Click");
			// Adds the file to the recent list, as opening or saving a layout from the menu would.
			Invoke("AddRecentLayout", layout);
			BarItem recent = null;
			// A recent item's ID is its full file path.
			foreach (BarItem bi in Field<ParentBarItem>("pbRecentLayouts").Items)
				if (bi.ID == layout)
					recent = bi;
			m_app.Click("biRecentItem_Click", recent);
			// Single fails if the layout reopened the registers window twice or not at all.
			Form reopened = m_app.Main.GetFeatures().Cast<Form>().Single(f => f.Name == name);
			Assert.True(((IHDTForm)reopened).FormData is FrmRegister.RegisterData);
			Assert.Equal("Program Registers", ((IHDTForm)reopened).FormData.feature);
			Assert.Contains(breakpoints, OpenFeatures());

			// a recent layout whose file is gone changes nothing
			File.Delete(layout);
			// The file is gone, so the click must leave the open features as they are.
			m_app.Click("biRecentItem_Click", recent);
			Assert.Contains(name, OpenFeatures());
			m_app.Click("biCloseAllFeatures_Click");
		}

		[Fact]
		public void FileMenuFollowsTheActiveFeature()
		{
			// Open makes the form the active feature; the read fills its grids so they have
			// something to print.
			Form regs = Open("Program Registers");
			((IHDTFeatureController)regs).HDTFeatureController.ReadClickAction();
			// The File menu sets its items only in BeforePopup, so it must run before the checks.
			Invoke("pbFile_BeforePopup", null, new System.ComponentModel.CancelEventArgs());
			Assert.Equal("Re&name " + regs.Name, Field<BarItem>("biRename").Text);
			Assert.False(Field<BarItem>("biSave").Enabled);
			Assert.True(Field<BarItem>("biSaveAs").Enabled);
			Assert.True(Field<BarItem>("biPrint").Enabled);
			Assert.True(Field<BarItem>("biPrintPreview").Enabled);
			Assert.NotNull(((IHDTPrintable)regs).GetPrintDocument());

			// Open accepts only a feature data file
			string file = Path.Combine(Path.GetTempPath(), "HDT test feature.txt");
			File.WriteAllText(file, "not a feature data file");
			// LoadFormData on text that is not a feature data file must not give a FormDataObject.
			Assert.False(FormUtilities.LoadFormData(file) is FormDataObject);
			m_app.Click("biCloseAllFeatures_Click");
			// With no feature open, BeforePopup must disable Save As and Print.
			Invoke("pbFile_BeforePopup", null, new System.ComponentModel.CancelEventArgs());
			Assert.False(Field<BarItem>("biSaveAs").Enabled);
			Assert.False(Field<BarItem>("biPrint").Enabled);
		}

		[Fact]
		public void EditCopiesPastesAndFindsInTheActiveGrid()
		{
			Form regs = Open("Program Registers");
			Register rdx = Platform.Current[0, 0].RegisterArray.RegByID("10000000002");
			// 0x20F12 makes rDX's cell text differ from rAX's, so the paste below is seen to
			// change something.
			rdx.Value = 0x20F12;
			rdx.WriteTarget();
			((IHDTFeatureController)regs).HDTFeatureController.ReadClickAction();
			HDTGridControl grid = null;
			// Picks the grid that has an rDX row; RowOf gives -1 when the name is missing.
			foreach (HDTGridControl g in (System.Collections.ArrayList)InvokeResult("FindHDTGridControls", regs))
				if (RowOf(g, "rDX") > 0)
					grid = g;
			// The Edit menu follows the focused grid, and DoEvents lets the focus change be
			// handled first.
			grid.Focus();
			Application.DoEvents();
			m_app.Click("pbEdit_Popup");
			Assert.True(Field<BarItem>("biCopy").Enabled);
			Assert.True(Field<BarItem>("biFind").Enabled);
			Assert.NotEqual(grid[RowOf(grid, "rDX"), 3].Text, grid[RowOf(grid, "rAX"), 3].Text);
			// Copies column 3 of rDX and pastes it into column 3 of rAX through the grid's current
			// cell.
			grid.CurrentCell.MoveTo(RowOf(grid, "rDX"), 3);
			m_app.Click("biCopy_Click");
			grid.CurrentCell.MoveTo(RowOf(grid, "rAX"), 3);
			m_app.Click("biPaste_Click");
			Assert.Equal(grid[RowOf(grid, "rDX"), 3].Text, grid[RowOf(grid, "rAX"), 3].Text);

			// Find searches only the grids that are shown
			int shown = ((System.Collections.ArrayList)InvokeResult("FindHDTGridControls", regs)).Count;
			// Hiding one grid must lower the count by exactly one.
			grid.Visible = false;
			Assert.Equal(shown - 1, ((System.Collections.ArrayList)InvokeResult("FindHDTGridControls", regs)).Count);
			m_app.Click("biCloseAllFeatures_Click");
		}

		[Fact]
		public void ViewTogglesStatusInfoAndScriptConsole()
		{
			Control statusInfo = Field<Control>("m_statusInfo");
			DockingManager docking = Field<DockingManager>("dockingManager");
			// Each click flips Status Info's dock visibility, so two clicks return to where it
			// started.
			m_app.Click("biStatusInfo_Click");
			Assert.False(docking.GetDockVisibility(statusInfo));
			m_app.Click("biStatusInfo_Click");
			Assert.True(docking.GetDockVisibility(statusInfo));

			// The first click shows the console as a feature; the next hides it and removes it
			// from the feature list.
			m_app.Click("biScriptConsole_Click");
			Form console = Field<Form>("m_scriptConsoleForm");
			Assert.Contains(console, m_app.Main.GetFeatures().Cast<Form>());
			m_app.Click("biScriptConsole_Click");
			Assert.DoesNotContain(console, m_app.Main.GetFeatures().Cast<Form>());
			// shown again, it is the same console; Close All Features leaves it
			m_app.Click("biScriptConsole_Click");
			// Showing it again reuses the same form and does not create a new one.
			Assert.Same(console, Field<Form>("m_scriptConsoleForm"));
			m_app.Click("biCloseAllFeatures_Click");
			Assert.Contains(console, m_app.Main.GetFeatures().Cast<Form>());
			// Hides the console again so later tests start without it.
			m_app.Click("biScriptConsole_Click");
		}

		[Fact]
		public void RefreshAllReadsEveryFeature()
		{
			Open("Program Registers");
			Register rflags = Platform.Current[0, 0].RegisterArray.RegByID("10000000008");
			rflags.ReadTarget();
			ulong onTarget = rflags.Value;
			// Flips bit 7 in the cached Value only, with no write to the target: on a target value
			// of 0x202 the cache becomes 0x282, and Refresh All must bring it back to 0x202.
			rflags.Value = onTarget ^ 0x80;
			m_app.Click("biRefreshAll_Click");
			Assert.Equal(onTarget, rflags.Value);
			m_app.Click("biCloseAllFeatures_Click");
		}

		[Fact]
		public void WindowsMenuGroupsListsAndRenames()
		{
			Form first = Open("Program Registers");
			Form second = Open("Debug Registers");
			TabbedMDIManager tabs = Field<TabbedMDIManager>("tabbedMDIManager");
			// With every document in one group there is no previous group to move to.
			Assert.False(tabs.CanMoveToPreviousTabGroup());
			m_app.Click("biNewVerticalTabGroup_Click");
			Assert.True(tabs.CanMoveToPreviousTabGroup());
			// a group of one document cannot be split again
			Assert.False(tabs.CanCreateNewHorizontalGroup());
			// Moving the document back joins the two groups into one again.
			m_app.Click("biMoveToPrevTabGroup_Click");
			Assert.False(tabs.CanMoveToPreviousTabGroup());

			// the window list activates and checks the chosen window only
			BarItem firstItem = WindowItem(first.Text);
			m_app.Click("biWndListItem_Click", firstItem);
			Assert.True(firstItem.Checked);
			Assert.False(WindowItem(second.Text).Checked);

			// the dock context menu hides Hide and offers Rename of that window
			ParentBarItem menu = new ParentBarItem();
			// Stands in for the docking manager's own menu, with the four items the handler looks
			// for.
			menu.Items.AddRange(new BarItem[] { new BarItem("Dock &Left"), new BarItem("Dock &Right"), new BarItem("&Tabbed Document"), new BarItem("&Hide") });
			// PopupMenu's constructor is not public, so it is built by reflection around the item
			// list.
			PopupMenu popup = (PopupMenu)Activator.CreateInstance(typeof(PopupMenu), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { menu }, null);
			Invoke("dockingManager_DockContextMenu", null, new DockContextMenuEventArgs(popup, second));
			Assert.False(menu.Items.Cast<BarItem>().Single(bi => bi.Text == "&Hide").Visible);
			Assert.Contains(Field<BarItem>("biRename"), menu.Items.Cast<BarItem>());
			Assert.Equal(second.Text, Field<BarItem>("biRename").Tag);
			// Clears the tag the context menu set, so the rename below does not depend on it.
			Field<BarItem>("biRename").Tag = null;
			Invoke("RenameWindowsListEntry", second.Text, "Renamed Registers");
			Assert.NotNull(WindowItem("Renamed Registers"));
			// The form's text is changed to match the list entry, so Close All Features can find
			// and remove the entry.
			second.Text = "Renamed Registers";
			m_app.Click("biCloseAllFeatures_Click");
			Assert.Null(WindowItem("Renamed Registers"));
		}

		[Fact]
		public void FeatureExplorerOpensFeaturesOnTheChosenNodeAndCore()
		{
			TreeView tree = Field<TreeView>("tvFeatureList");
			TreeNode memory = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Memory").Nodes.Cast<TreeNode>().Single(n => n.Text == "Memory Dump");
			tree.SelectedNode = memory;
			// Opening a feature by double click and opening it from the menu each add a window,
			// giving two Memory Dump windows.
			m_app.Click("tvFeatureList_DoubleClick");
			m_app.Click("biFeature_Click", new BarItem("Memory Dump"));
			Assert.Equal(2, m_app.Main.GetFeatures().Cast<Form>().Count(f => f.Text.StartsWith("Memory Dump")));
			m_app.Click("biCloseAllFeatures_Click");

			// right click: Node 1 > Core 0 opens the feature on that core
			Invoke("ShowSelectorMenu", "Memory Dump");
			// ShowSelectorMenu sets the tree's context menu to a node list that ends with All
			// Nodes.
			ContextMenu selector = tree.ContextMenu;
			Assert.Equal(new[] { "Node 0", "Node 1", "All Nodes" }, selector.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			// Index 1 is Node 1; its Core 0 item opens the feature on node 1, core 0.
			MenuItem core0 = selector.MenuItems[1].MenuItems.Cast<MenuItem>().Single(m => m.Text == "Core 0");
			m_app.Click("MenuItem_Click", core0);
			// Close All Features ran just before, so index 0 is the only open feature.
			HDTFeatureController place = ((IHDTFeatureController)m_app.Main.GetFeatures()[0]).HDTFeatureController;
			Assert.Equal(1, place.GetSelectedNode());
			Assert.Equal(0, place.GetSelectedCore());
			m_app.Click("biCloseAllFeatures_Click");

			// a feature that is not node or core based gets no selector menu
			Invoke("ShowSelectorMenu", "IO Access");
			Assert.Null(tree.ContextMenu);
		}

		/// <summary>
		/// Creates a feature, then activates its host window and focuses the form inside it, so the
		/// main window's menus treat it as the active feature.
		/// </summary>
		Form Open(string feature)
		{
			Form form = m_app.Main.CreateFeature(feature, true);
			Form host = (Form)form.Parent;
			host.Activate();
			host.ActiveControl = form;
			// Handles the activation messages before the caller reads any menu state.
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Gives null when no Windows menu item has that text.
		/// </summary>
		BarItem WindowItem(string text)
		{
			return Field<ParentBarItem>("pbWindows").Items.Cast<BarItem>().FirstOrDefault(bi => bi.Text == text);
		}

		/// <summary>
		/// Scans column 1 from row 1, skipping the header row 0, and gives -1 when no row has that
		/// name.
		/// </summary>
		static int RowOf(GridControl grid, string name)
		{
			for (int row = 1; row <= grid.RowCount; row++)
				if (grid[row, 1].Text == name)
					return row;
			return -1;
		}

		/// <summary>
		/// Read-modify-write that clears only bit 14 (mask 0x4000) and keeps the other bits.
		/// </summary>
		static void ClearDR6BS(Core core)
		{
			JTagLib.Current.HDT_Write(core.CoreMask, 2, 0x248, 64, JTagLib.Current.HDT_Read(core.CoreMask, 2, 0x248, 64) & ~0x4000ul);
		}

		/// <summary>
		/// Gives 1 when bit 14 is set: for 0x4FF0, 0x4FF0 &gt;&gt; 14 is 1 and 1 &amp; 1 is 1.
		/// </summary>
		static ulong DR6BS(Core core)
		{
			return (JTagLib.Current.HDT_Read(core.CoreMask, 2, 0x248, 64) >> 14) & 1;
		}

		/// <summary>
		/// Reads a non-public field of the shared main window and casts it to T.
		/// </summary>
		T Field<T>(string name)
		{
			return (T)typeof(FrmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_app.Main);
		}

		object InvokeResult(string method, params object[] args)
		{
			return typeof(FrmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_app.Main, args);
		}

		/// <summary>
		/// The Name of every open feature form, in the order GetFeatures gives them.
		/// </summary>
		string[] OpenFeatures()
		{
			return m_app.Main.GetFeatures().Cast<Form>().Select(f => f.Name).ToArray();
		}

		void Invoke(string method, params object[] args)
		{
			typeof(FrmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_app.Main, args);
		}
	}

	/// <summary>
	/// Restore Layout in a main window of its own: closing saves default.hdtcfg while the toggle
	/// is on and removes it while it is off.
	/// </summary>
	public class MainWindowRestoreLayoutTests
	{
		[Fact]
		public void RestoreLayoutSavesTheDefaultLayoutOnCloseAndDropsItWhenOff()
		{
			// Sets the folder itself, since this class does not use MainWindowFixture.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			MethodInfo toggle = typeof(FrmMain).GetMethod("biRestoreLayout_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			string file = Path.Combine(Application.StartupPath, "default.hdtcfg");
			// Deleting first ensures the file checked below was written by this window's close.
			File.Delete(file);
			FrmMain main = new FrmMain();
			main.Show();
			main.CreateFeature("Memory Dump", true);
			// Turns Restore Layout on before closing; closing is what saves default.hdtcfg.
			toggle.Invoke(main, new object[] { null, EventArgs.Empty });
			main.Close();
			// The saved layout names the first Memory Dump window, "Memory Dump 1".
			Assert.Contains("Memory Dump 1", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(file)));

			// This window is closed without clicking the toggle, and the file must be gone
			// afterwards.
			main = new FrmMain();
			main.Show();
			main.Close();
			Assert.False(File.Exists(file));
		}
	}
}
