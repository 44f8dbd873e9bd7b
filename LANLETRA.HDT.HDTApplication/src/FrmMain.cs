/*
 * Runs the main window of the hardware debug tool. At startup it checks the adapter firmware,
 * builds the Feature Explorer tree and the menus for every registered feature, node and core, and
 * then docks feature forms that are created on demand through reflection. Feature windows live in
 * the Syncfusion DockingManager and TabbedMDIManager, and the Windows menu finds them by window
 * text, so any rename or close has to update both. Layouts are serialized as FrmMainData followed
 * by bar, dock and tab-group state. On close the window writes or deletes default.hdtcfg,
 * depending on Restore Layout. Debug commands go to JTagOperation for all CPUs or for a chosen
 * core, and a DBReady callback can open a polling dialog.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.HDTLib.PollingWindow;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Features.ScriptConsole;
using LANLETRA.HDT.Features.StatusInfo;
using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Tools.XPMenus;
using Syncfusion.Windows.Forms.Tools;

namespace LANLETRA.HDT.HDTApplication
{	
	/// <summary>
	/// FrmMain main application window
	/// </summary>
    public class FrmMain : Form,IHDTApplication, IPollDBReady
	{
        /// <summary>
        /// Hosts every feature form. Its Controls enumerator is the list that this class walks to
        /// find, save, rename and close features.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.DockingManager dockingManager;		
        private Syncfusion.Windows.Forms.Tools.XPMenus.MainFrameBarManager mainFrameBarManager1;
        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar MainMenuBar;
        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar HDTBar;
        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar ScriptConsoleBar;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbFile;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbEdit;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbView;
        /// <summary>
        /// Filled at startup by populateFavoritesView. The designer settings keep this submenu
        /// hidden.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbFavoriteLayouts;
        /// <summary>
        /// The fixed window commands take the first six items. Feature entries follow them, added
        /// by AddToWindowsMenuList and removed by RemoveFromWindowsList.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbWindows;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbHelp;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem barItem13;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem barItem14;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biOpen;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSave;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSaveAs;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biOpenLayout;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSaveLayoutAs;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biExit;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPrint;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biCopy;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPaste;
        /// <summary>
        /// Left-docked panel that holds tvFeatureList. It is a Panel and not a Form, so
        /// dockingManager_DockVisibilityChanged never closes it.
        /// </summary>
        private Panel paFeatureExplorer;
		
		
		private System.ComponentModel.IContainer components;
        private TreeView tvFeatureList;
        /// <summary>
        /// Filled at runtime by AddRecentLayout, one entry per layout opened through Open Layout.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbRecentLayouts;
        private BarItem biHDTOn;
        private BarItem biLBR1;
        private BarItem biHDTReset;
        private BarItem biHDTInit;
        private BarItem biHDTSMI;
        private BarItem biHDTRSM;
        private BarItem biSingleStep;
        private BarItem biFlushCache;
        private BarItem biFlushTLB;
        private BarItem biDBReqDeAssert;
        private BarItem biDBReady;
        private BarItem biRefreshAll;
        private BarItem biDBReqAssert;
        private BarItem biConsoleShow;
        private BarItem biConsoleRun;
        private BarItem biConsoleLoad;
        private BarItem biConsoleRecOn;
        private BarItem biConsoleRecOff;
        private BarItem biExitrIP;
        private BarItem biBPS0;
        private BarItem biStepTransfer;
        private BarItem biResetTAP;
        /// <summary>
        /// Its Checked state forces DBReady polling in OnDBReadyAssertedAll. Cancelling the polling
        /// dialog clears it.
        /// </summary>
        private BarItem biPollDBReady;
        private BarItem biHDTExit;
        private BarItem biExitHDTResume;
        private BarItem biToggleDBReq;
        private BarItem biPrintPreview;
        private BarItem barItemHelp_About;
        private BarItem biHelp_Contents;
        /// <summary>
        /// When checked, WndProc saves the layout as default.hdtcfg at close. When unchecked,
        /// WndProc deletes any existing default file.
        /// </summary>
        private BarItem biRestoreLayout;
        private BarItem biNewVerticalTabGroup;
        private BarItem biMoveToPrevTabGroup;
        private BarItem biMoveToNextTabGroup;
        private BarItem biNewHorizontalTabGroup;
        private BarItem biCloseAllFeatures;        
        private BarItem biDisableBIST;
        private ParentBarItem pbFeatures;
        private ParentBarItem pbHDT;
        private ParentBarItem pbCommands;
        private ParentBarItem pbMiscellaneous;
        private ParentBarItem pbScriptConsole;
        private BarItem biRename;
        private ParentBarItem pbLogging;
        private BarItem biOff;
        private BarItem biFatal;
        private BarItem biError;
        private BarItem biWarn;
        private BarItem biInfo;
        private BarItem biDebug;
        private BarItem biAll;
        private BarItem biOptions;
        private BarItem biSaveLayoutAndFeatureData;
        /// <summary>
        /// Created in the constructor rather than by the designer, and attached to this form as its
        /// MDI container.
        /// </summary>
        private TabbedMDIManager tabbedMDIManager;
        private BarItem biFind;
        /// <summary>
        /// Drop-down that replaces biSingleStep when the platform has more than one node, or more
        /// than one core on node 0. Its items are built in the constructor.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem biNodeCoreSingleStep;
        /// <summary>
        /// Node/core selector for right-clicks in the Feature Explorer. ShowSelectorMenu rebuilds
        /// it for each feature.
        /// </summary>
        private ContextMenu m_selectorMenu;
		/// <summary>
		/// Path of the layout last opened through Open Layout. While it is empty, saving the
		/// current layout before opening another one goes through Save As.
		/// </summary>
		private string m_CurrnetLayoutFile = "";


		
		public FrmMain()
		{
            // Set before InitializeComponent, so any code that reaches the application through
            // HDTGlobals during construction already finds this instance.
            HDTGlobals.HDTApplication = this;
			// Starts with the border-drawing attempt in FrmMain_Paint enabled. That attempt is
			// switched off for good after its first exception.
			ForceDivByZeroExc = false;
			InitializeComponent();
            this.Text = "LANLETRA Hardware Debug Tool (LANLETRA Confidential)";
            m_pollDBReady = false;
            // No script console exists yet. ShowScriptConsole reads this flag to choose between
            // showing and hiding.
            ToggleScriptConsole = false;

			
			
            // The tabbed MDI manager attaches to this form, which the designer marks as an MDI
            // container, before any feature form is docked as an MDI child.
            tabbedMDIManager = new TabbedMDIManager();
            tabbedMDIManager.AttachToMdiContainer(this);


            // Docks the Feature Explorer panel at the left, 150 wide, with its close button hidden
            // so the tree cannot be dismissed.
            dockingManager.DockControl(paFeatureExplorer, this, DockingStyle.Left, 150);
            dockingManager.SetDockLabel(paFeatureExplorer, "Feature Explorer");
            dockingManager.SetCloseButtonVisibility(paFeatureExplorer, false);
            // Dock icons are indexes into ilFeatures. AddDockableForm and SetFrmMainData pass each
            // form's Tag, which CreateFeatureForm sets to the feature's image index.
            dockingManager.ImageList = ilFeatures;
            tabbedMDIManager.UseIconsInTabs = false;

            //When using USB1.1, warn user about performance.
            if (JTagLib.Current.GetDeviceType() == DEVTYPE.POSSUM_USB_1)
            {
                MessageBox.Show("HDT is currently using USB 1.1.  While HDT was designed to work with USB 1.1, performance will be significantly increased by using USB 2.0.  If you find performance to be too slow, please use USB 2.0.", "USB 1.1 Detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            //Checks if Possum, needs firmware upgrade
            m_stopApplication = PossumFirmwareCheck();

            // When the firmware check asks to stop, no JTAG hooks, menus or feature lists are set
            // up. Main then closes the form without running it.
            if (! m_stopApplication)
            {
                // DoEvents lets the splash screen paint before the platform, node and feature
                // setup below runs.
                FrmSplash.ShowSplashScreen();
                Application.DoEvents();

                jtagLib = JTagLib.Current;
                // This handler re-reads DBReady for all CPUs whenever the library reports HDT off.
                jtagLib.OnHDTOff += new JTagLib.JTagDelegate(jtagLib_OnHDTOff);
                //Callback for OnDBReadyChanged
                m_OnDBReadyAssertedAll = new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
                // The delegate is kept in a field so that OnDBReadyAssertedAll can remove and
                // re-add this same instance around its modal polling dialog.
                JTagOperation.AddDBReadyChangedDelegateToEnd(m_OnDBReadyAssertedAll);

                Platform pcb = Platform.Current;
                // Example: CoresPerNode {1} skips this block, and the plain Single Step button
                // stays. {2}, or {1,1}, builds the per-core drop-down instead.
                if( pcb.CoresPerNode.Length > 1 || pcb.CoresPerNode[0] > 1 )   // cores per node count is not 1?
                {
                    // node and core add to list
                    for( int node = 0; node < pcb.CoresPerNode.Length; node++)
                    {
                        // Example for CoresPerNode {2,2}: the items are Node 0, Core 0; Node 0,
                        // Core 1; Node 1, Core 0; Node 1, Core 1. The All item is added after
                        // them.
                        for( int core = 0; core < pcb.CoresPerNode[node]; core++ )
                        {
                            BarItem core_bi = new BarItem("Node " + node + ", Core " + core, new EventHandler(SetupSingleStepCore));
                            // The first core starts checked, so the drop-down button single-steps
                            // node 0, core 0 until SetupSingleStepCore selects another item.
                            if( node == 0 && core == 0 )
                            {
                                core_bi.Checked = true;
                                biNodeCoreSingleStep.Tooltip = "Single Step " + core_bi.Text;
                            }
                            // SingleStepCoreClick reads the Core stored in Tag and uses its
                            // CoreMask to step just that core.
                            core_bi.Tag = pcb[node, core];
                            // Each runtime item is registered with the bar manager and also placed
                            // under its parent. Every menu item this class builds at runtime
                            // follows the same two steps.
                            mainFrameBarManager1.Items.Add(core_bi);
                            biNodeCoreSingleStep.Items.Add(core_bi);
                        }
                    }

                    // all nodes and cores add to list
                    BarItem all_bi = new BarItem("All", new EventHandler(SetupSingleStepCore));
                    // All carries no Tag, and SingleStepCoreClick treats that as a request to step
                    // every CPU.
                    mainFrameBarManager1.Items.Add(all_bi);
                    biNodeCoreSingleStep.Items.Add(all_bi);

                    // hide all cores/nodes option and show all nodes and cores single step option
                    biNodeCoreSingleStep.Visible = true;
                    // Only one of the two Single Step buttons is shown. The designer hides the
                    // drop-down, and it is made visible only here.
                    biSingleStep.Visible = false;
                }

                FrmSplash.CloseForm();

                BreakpointController breakpointControler = BreakpointController.Current;
                
                //Fills the Feature Explorer widow                
                populateFeatureList();
                //Fills the Favorites List
                populateFavoritesView();



                // Now by default, just enable this option.
                biLBR1_Click(null, null);
                // Both handlers toggle their button. Calling each once from the unchecked designer
                // state turns LBR=1 and BPS=0 on at startup; a second call would turn them off
                // again.
                biBPS0_Click(null, null);
                // Disable BIST stays usable only when node 0's RevKey is 80000 or more.
                if (( pcb[0].RevKey) < 80000)
                {
                    biDisableBIST.Enabled = false;
                }
                //Right Click on Feature Explorer for multiple node-core platform
                m_selectorMenu = new ContextMenu();
			
                // Whenever the script console is activated, this handler moves focus into its
                // script window.
                dockingManager.DockControlActivated += new DockActivationChangedEventHandler(dockingManager_DockControlActivated);
            }

		}

        /// <summary>
        /// Returns true when the application must stop. That happens when the adapter firmware is
        /// older than the FirmWare app setting, whatever the user answers, and when the loader
        /// fails to start. Device types other than the two USB ones, and any exception, return
        /// false, and the run continues.
        /// </summary>
        private bool PossumFirmwareCheck()
        {
            bool firmwareUpdated = false;

            DEVTYPE devType;
            // A failure to read the device type is logged and treated as nothing to upgrade.
            try
            {
                devType = JTagLib.Current.GetDeviceType();
            }
            catch (Exception exc)
            {
                Logger.log.Error(exc.ToString());
                Logger.log.Error(exc.StackTrace);
                return false;
            }

            if ((devType == DEVTYPE.POSSUM_USB_1) || (devType == DEVTYPE.POSUM_USB_2))
            {
                try
                {
                    // The running firmware version is the field that GetBitsValue extracts as bits
                    // 16 through 31 of the library's Version word.
                    int fwVersion = (int)HDTUtilities.GetBitsValue(JTagLib.Current.Version, 16, 31);

                    // Parsed as hexadecimal, so a setting of 1A gives 26. Malformed text throws
                    // into the outer catch. A missing setting is null, which Convert.ToInt32 turns
                    // into 0, so no upgrade is requested.
                    int fwExpected = Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["FirmWare"], 16);

                    if (fwVersion < fwExpected)
                    {

                        // Set before the user is asked, so even a No answer stops the application.
                        firmwareUpdated = true;
                        // The progress controller gets 12000 for a USB 2 device and 30000 for a
                        // USB_1 device, as its first argument.
                        int timeOut = 12000;
                        if (devType == DEVTYPE.POSSUM_USB_1)
                            timeOut = 30000;

                        m_progressBar = new SmartProgressController(timeOut, 1, new WorkDelegate(ShowProgress), null);
                        // The progress dialog cannot be cancelled. It ends only when
                        // OnProcessExited cancels it once the loader exits.
                        m_progressBar.CancelButtonEnabled = false;
                        m_progressBar.ProgressTitle = "Possum FirmWare Download";

                        DialogResult dr = MessageBox.Show("You are using an older version of the Possum Firmware(0x" + fwVersion.ToString("X") + "). HDT Application requires Possum FirmWare(0x" + fwExpected.ToString("X") + "). To install new Firmware, FIRST power off and on the Possum, and THEN click Yes to begin Firmware download. Are you ready to download new Firmware?", "New FirmWare Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (dr == DialogResult.Yes)
                        {
                            // The possum_loader setting holds the loader file and its argument
                            // separated by a space. For "loader.exe image.bin" the process runs
                            // loader.exe with image.bin, and any pieces after the second are
                            // dropped.
                            string parms = System.Configuration.ConfigurationSettings.AppSettings["possum_loader"];

                            string[] splitParms = parms.Split(' ');

                            m_process = new Process();
                            m_process.StartInfo = new ProcessStartInfo(splitParms[0], splitParms[1]);
                            // The loader runs with a hidden window. EnableRaisingEvents must be
                            // set for Exited to fire, and OnProcessExited depends on that event.
                            m_process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            m_process.Exited += new EventHandler(OnProcessExited);
                            m_process.EnableRaisingEvents = true;

                            try
                            {
                                m_process.Start();
                            }
                            catch (Exception exc)
                            {
                                Logger.log.Error("Application Failed to Install");
                                Logger.log.Error(exc.Message.ToString());
                                return true;   //To stop the Application.
                            }

                            // If the loader is still running, StartProgress shows the progress
                            // dialog and calls ShowProgress for each step until OnProcessExited
                            // cancels it. A loader that has already finished skips the dialog.
                            if (!m_process.HasExited)
                            {
                                m_progressBar.StartProgress();
                            }

                            // Exit code 0 means success. Any other code tells the user to restart
                            // the application so the download runs again. Both paths still return
                            // true and stop this run.
                            if (m_process.ExitCode == 0)
                            {
                                MessageBox.Show("Possum Firmware has been updated. You must power down Possum device before restarting HDT Application for firmware to be activated.", "FirmWare Upgraded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                m_process.Close();
                            }
                            else
                            {
                                MessageBox.Show("Possum Firmware FAILED. Restart HDT Application without powering off/on Possum to restart Firmware download", "FirmWare Upgraded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                m_process.Close();
                            }

                        }
                    }

                }
                catch (Exception exc)
                {
                    Logger.log.Error(exc.ToString());
                    Logger.log.Error(exc.StackTrace);
                    return false;
                }
            }
            return firmwareUpdated;
        }
		/// <summary>
		/// Work callback for the firmware progress bar, called once per unit of work. Before the
		/// last unit it only waits about 10 ms. At the last unit it pumps messages until the loader
		/// process exits, so the dialog cannot finish while the download is still running.
		/// </summary>
		public void ShowProgress(ProgressEventArgs e)
		{
			if (e.RemainingWork <= 1)	// in case of done. we arepolling and it gets out of sync from amount specified
			{						// so here we make sure we see completed and pop up box is removed
				while (!m_process.HasExited)
				{
					Thread.Sleep(10);
					Application.DoEvents();
				}
			}
			else
				Thread.Sleep(10);
		}

        /// <summary>
        /// Raised by Process when the loader ends. Cancelling the progress bar lets StartProgress
        /// return in PossumFirmwareCheck.
        /// </summary>
        private void OnProcessExited(Object sender, System.EventArgs e)
		{
			// tell smaart progress bar to exit
            if (m_progressBar != null)
                m_progressBar.CancelProgress(1);
		}

        /// <summary>
        /// Creates the Status Info control and docks it across the top at a height from
        /// GetStatusInfoDockHeight. FrmMain_Load calls this after the form is shown, and
        /// biStatusInfo_Click relies on m_statusInfo being set here.
        /// </summary>
        private void AddFormControls()
        {
            m_statusInfo = new StatusInfoControl();
            m_statusInfo.Text = "Status Info";
            m_statusInfo.Name = "Status Info";
            dockingManager.DockControl(m_statusInfo, this, DockingStyle.Top, GetStatusInfoDockHeight(m_statusInfo));
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Properties are saved only on an explicit Dispose, after the designer components have
			// been released.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}


                //Save properties
                PropertyPage.Properties.Save();
			}
			base.Dispose( disposing );
		}


        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmMain));
			this.iToolBarIcons = new System.Windows.Forms.ImageList(this.components);
			this.ilFeatures = new System.Windows.Forms.ImageList(this.components);
			this.iScriptConsoleIcons = new System.Windows.Forms.ImageList(this.components);
			this.dockingManager = new Syncfusion.Windows.Forms.Tools.DockingManager(this.components);
			this.mainFrameBarManager1 = new Syncfusion.Windows.Forms.Tools.XPMenus.MainFrameBarManager(this.components, this);
			this.MainMenuBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "MainMenuBar");
			this.pbFile = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biOpen = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biRename = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biSave = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biSaveAs = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biPrint = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biPrintPreview = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biOpenLayout = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biSaveLayoutAs = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbRecentLayouts = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biExit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbEdit = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biCopy = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biPaste = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biFind = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbView = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.barItem13 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.barItem14 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbFeatures = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.pbHDT = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.pbCommands = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biHDTOn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHDTExit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biExitrIP = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biExitHDTResume = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHDTReset = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHDTInit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHDTSMI = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHDTRSM = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biLBR1 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biBPS0 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biDisableBIST = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biSingleStep = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biStepTransfer = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biFlushCache = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biFlushTLB = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biResetTAP = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biDBReqAssert = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biDBReqDeAssert = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biToggleDBReq = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biDBReady = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biPollDBReady = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbMiscellaneous = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biRefreshAll = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbLogging = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biOff = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biFatal = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biError = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biWarn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biInfo = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biDebug = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biAll = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biOptions = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biSaveLayoutAndFeatureData = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbScriptConsole = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biConsoleShow = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biConsoleLoad = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biConsoleRun = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biConsoleRecOn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biConsoleRecOff = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbFavoriteLayouts = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.pbWindows = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.biRestoreLayout = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biNewHorizontalTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biNewVerticalTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biMoveToPrevTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biMoveToNextTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biCloseAllFeatures = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.pbHelp = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			this.barItemHelp_About = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.biHelp_Contents = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
			this.HDTBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "HDTToolBar");
			this.ScriptConsoleBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "ScriptConsoleToolbar");
			this.paFeatureExplorer = new System.Windows.Forms.Panel();
			this.tvFeatureList = new System.Windows.Forms.TreeView();
			this.biNodeCoreSingleStep = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
			((System.ComponentModel.ISupportInitialize)(this.dockingManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mainFrameBarManager1)).BeginInit();
			this.paFeatureExplorer.SuspendLayout();
			this.SuspendLayout();
			// 
			// iToolBarIcons
			// 
			this.iToolBarIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.iToolBarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iToolBarIcons.ImageStream")));
			this.iToolBarIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilFeatures
			// 
			this.ilFeatures.ImageSize = new System.Drawing.Size(16, 16);
			this.ilFeatures.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFeatures.ImageStream")));
			this.ilFeatures.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// iScriptConsoleIcons
			// 
			this.iScriptConsoleIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.iScriptConsoleIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iScriptConsoleIcons.ImageStream")));
			this.iScriptConsoleIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// dockingManager
			// 
			this.dockingManager.DockLayoutStream = ((System.IO.MemoryStream)(resources.GetObject("dockingManager.DockLayoutStream")));
			this.dockingManager.HostControl = this;
			this.dockingManager.DockStateChanged += new Syncfusion.Windows.Forms.Tools.DockStateChangeEventHandler(this.dockingManager_DockStateChanged);
			this.dockingManager.DockContextMenu += new Syncfusion.Windows.Forms.Tools.DockContextMenuEventHandler(this.dockingManager_DockContextMenu);
			this.dockingManager.DockVisibilityChanged += new Syncfusion.Windows.Forms.Tools.DockVisibilityChangedEventHandler(this.dockingManager_DockVisibilityChanged);
			// 
			// mainFrameBarManager1
			// 
			this.mainFrameBarManager1.BarPositionInfo = ((System.IO.MemoryStream)(resources.GetObject("mainFrameBarManager1.BarPositionInfo")));
			this.mainFrameBarManager1.Bars.Add(this.MainMenuBar);
			this.mainFrameBarManager1.Bars.Add(this.HDTBar);
			this.mainFrameBarManager1.Bars.Add(this.ScriptConsoleBar);
			this.mainFrameBarManager1.Categories.Add("MainMenuBar");
			this.mainFrameBarManager1.Categories.Add("File");
			this.mainFrameBarManager1.Categories.Add("Edit");
			this.mainFrameBarManager1.Categories.Add("View");
			this.mainFrameBarManager1.Categories.Add("HDT");
			this.mainFrameBarManager1.Categories.Add("HDTToolbar");
			this.mainFrameBarManager1.Categories.Add("ScriptConsoleToolbar");
			this.mainFrameBarManager1.Categories.Add("Help");
			this.mainFrameBarManager1.Categories.Add("Windows");
			this.mainFrameBarManager1.Categories.Add("Logging");
			this.mainFrameBarManager1.CurrentBaseFormType = "System.Windows.Forms.Form";
			this.mainFrameBarManager1.Form = this;
			this.mainFrameBarManager1.ImageList = null;
			this.mainFrameBarManager1.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																											  this.biHDTOn,
																											  this.biHDTExit,
																											  this.biExitrIP,
																											  this.biExitHDTResume,
																											  this.biHDTReset,
																											  this.biHDTInit,
																											  this.biHDTSMI,
																											  this.biHDTRSM,
																											  this.biLBR1,
																											  this.biBPS0,
																											  this.biDisableBIST,
																											  this.biSingleStep,
																											  this.biNodeCoreSingleStep,
																											  this.biStepTransfer,
																											  this.biFlushCache,
																											  this.biConsoleShow,
																											  this.biFlushTLB,
																											  this.biResetTAP,
																											  this.biDBReqAssert,
																											  this.biDBReqDeAssert,
																											  this.biToggleDBReq,
																											  this.biDBReady,
																											  this.biPollDBReady,
																											  this.biRefreshAll,
																											  this.biConsoleLoad,
																											  this.pbCommands,
																											  this.biConsoleRun,
																											  this.pbFile,
																											  this.pbEdit,
																											  this.pbView,
																											  this.pbFeatures,
																											  this.pbHDT,
																											  this.pbFavoriteLayouts,
																											  this.pbWindows,
																											  this.pbHelp,
																											  this.biOpen,
																											  this.biSave,
																											  this.biSaveAs,
																											  this.biOpenLayout,
																											  this.biSaveLayoutAs,
																											  this.pbRecentLayouts,
																											  this.biExit,
																											  this.biPrint,
																											  this.biCopy,
																											  this.biPaste,
																											  this.barItem13,
																											  this.barItem14,
																											  this.biConsoleRecOn,
																											  this.biConsoleRecOff,
																											  this.biPrintPreview,
																											  this.barItemHelp_About,
																											  this.biHelp_Contents,
																											  this.biRestoreLayout,
																											  this.biNewHorizontalTabGroup,
																											  this.biNewVerticalTabGroup,
																											  this.biMoveToPrevTabGroup,
																											  this.biMoveToNextTabGroup,
																											  this.biCloseAllFeatures,
																											  this.pbMiscellaneous,
																											  this.pbScriptConsole,
																											  this.biRename,
																											  this.pbLogging,
																											  this.biOff,
																											  this.biFatal,
																											  this.biError,
																											  this.biWarn,
																											  this.biInfo,
																											  this.biDebug,
																											  this.biAll,
																											  this.biOptions,
																											  this.biSaveLayoutAndFeatureData,
																											  this.biFind});
			this.mainFrameBarManager1.LargeImageList = null;
			this.mainFrameBarManager1.ResetCustomization = false;
			// 
			// MainMenuBar
			// 
			this.MainMenuBar.BarName = "MainMenuBar";
			this.MainMenuBar.BarStyle = ((Syncfusion.Windows.Forms.Tools.XPMenus.BarStyle)((Syncfusion.Windows.Forms.Tools.XPMenus.BarStyle.DrawDragBorder | Syncfusion.Windows.Forms.Tools.XPMenus.BarStyle.MultiLine)));
			this.MainMenuBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																									 this.pbFile,
																									 this.pbEdit,
																									 this.pbView,
																									 this.pbFeatures,
																									 this.pbHDT,
																									 this.pbFavoriteLayouts,
																									 this.pbWindows,
																									 this.pbHelp});
			this.MainMenuBar.Manager = this.mainFrameBarManager1;
			// 
			// pbFile
			// 
			this.pbFile.CategoryIndex = 0;
			this.pbFile.ID = "&File";
			this.pbFile.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								this.biOpen,
																								this.biRename,
																								this.biSave,
																								this.biSaveAs,
																								this.biPrint,
																								this.biPrintPreview,
																								this.biOpenLayout,
																								this.biSaveLayoutAs,
																								this.biSaveLayoutAndFeatureData,
																								this.pbRecentLayouts,
																								this.biExit});
			this.pbFile.SeparatorIndices.AddRange(new int[] {
																4,
																6,
																9});
			this.pbFile.Text = "&File";
			this.pbFile.BeforePopup += new System.ComponentModel.CancelEventHandler(this.pbFile_BeforePopup);
			// 
			// biOpen
			// 
			this.biOpen.CategoryIndex = 1;
			this.biOpen.ID = "&Open";
			this.biOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.biOpen.Text = "&Open";
			this.biOpen.Click += new System.EventHandler(this.biOpen_Click);
			// 
			// biRename
			// 
			this.biRename.CategoryIndex = 1;
			this.biRename.ID = "Re&name";
			this.biRename.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.biRename.Text = "Re&name";
			this.biRename.Click += new System.EventHandler(this.biRename_Click);
			// 
			// biSave
			// 
			this.biSave.CategoryIndex = 1;
			this.biSave.ID = "&Save";
			this.biSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.biSave.Text = "&Save";
			this.biSave.Click += new System.EventHandler(this.biSave_Click);
			// 
			// biSaveAs
			// 
			this.biSaveAs.CategoryIndex = 1;
			this.biSaveAs.ID = "Save &As";
			this.biSaveAs.Text = "Save &As...";
			this.biSaveAs.Click += new System.EventHandler(this.biSaveAs_Click);
			// 
			// biPrint
			// 
			this.biPrint.CategoryIndex = 1;
			this.biPrint.ID = "&Print";
			this.biPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.biPrint.Text = "&Print";
			this.biPrint.Click += new System.EventHandler(this.biPrint_Click);
			// 
			// biPrintPreview
			// 
			this.biPrintPreview.CategoryIndex = 1;
			this.biPrintPreview.ID = "Print Pre&view";
			this.biPrintPreview.Text = "Print Pre&view";
			this.biPrintPreview.Click += new System.EventHandler(this.biPrintPreview_Click);
			// 
			// biOpenLayout
			// 
			this.biOpenLayout.CategoryIndex = 1;
			this.biOpenLayout.ID = "Open &Layout";
			this.biOpenLayout.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
			this.biOpenLayout.Text = "Open &Layout";
			this.biOpenLayout.Click += new System.EventHandler(this.biOpenLayout_Click);
			// 
			// biSaveLayoutAs
			// 
			this.biSaveLayoutAs.CategoryIndex = 1;
			this.biSaveLayoutAs.ID = "Save La&yout As";
			this.biSaveLayoutAs.Text = "Save La&yout As";
			this.biSaveLayoutAs.Click += new System.EventHandler(this.biSaveLayoutAs_Click);
			// 
			// biSaveLayoutAndFeatureData
			// 
			this.biSaveLayoutAndFeatureData.CategoryIndex = 1;
			this.biSaveLayoutAndFeatureData.ID = "Save Layout and Feature Data";
			this.biSaveLayoutAndFeatureData.Text = "Save Layout and Feature Data";
			this.biSaveLayoutAndFeatureData.Click += new System.EventHandler(this.biSaveLayoutAndFeatureData_Click);
			// 
			// pbRecentLayouts
			// 
			this.pbRecentLayouts.CategoryIndex = 1;
			this.pbRecentLayouts.ID = "&Recent Layouts";
			this.pbRecentLayouts.Text = "&Recent Layouts";
			// 
			// biExit
			// 
			this.biExit.CategoryIndex = 1;
			this.biExit.ID = "E&xit";
			this.biExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.biExit.Text = "E&xit";
			this.biExit.Click += new System.EventHandler(this.biExit_Click);
			// 
			// pbEdit
			// 
			this.pbEdit.CategoryIndex = 0;
			this.pbEdit.ID = "&Edit";
			this.pbEdit.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								this.biCopy,
																								this.biPaste,
																								this.biFind});
			this.pbEdit.Text = "&Edit";
			this.pbEdit.Popup += new System.EventHandler(this.pbEdit_Popup);
			// 
			// biCopy
			// 
			this.biCopy.CategoryIndex = 2;
			this.biCopy.ID = "Copy";
			this.biCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.biCopy.Text = "Copy";
			this.biCopy.Click += new System.EventHandler(this.biCopy_Click);
			// 
			// biPaste
			// 
			this.biPaste.CategoryIndex = 2;
			this.biPaste.ID = "Paste";
			this.biPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.biPaste.Text = "Paste";
			this.biPaste.Click += new System.EventHandler(this.biPaste_Click);
			// 
			// biFind
			// 
			this.biFind.CategoryIndex = 2;
			this.biFind.ID = "Find";
			this.biFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.biFind.Text = "Find";
			this.biFind.Click += new System.EventHandler(this.biFind_Click);
			// 
			// pbView
			// 
			this.pbView.CategoryIndex = 0;
			this.pbView.ID = "&View";
			this.pbView.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								this.barItem13,
																								this.barItem14});
			this.pbView.Text = "&View";
			// 
			// barItem13
			// 
			this.barItem13.CategoryIndex = 3;
			this.barItem13.ID = "Status &Info";
			this.barItem13.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
			this.barItem13.Text = "Status &Info";
			this.barItem13.Click += new System.EventHandler(this.biStatusInfo_Click);
			// 
			// barItem14
			// 
			this.barItem14.CategoryIndex = 3;
			this.barItem14.ID = "Script Co&nsole";
			this.barItem14.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.barItem14.Text = "Script Co&nsole";
			this.barItem14.Click += new System.EventHandler(this.biScriptConsole_Click);
			// 
			// pbFeatures
			// 
			this.pbFeatures.CategoryIndex = 0;
			this.pbFeatures.ID = "Feat&ures";
			this.pbFeatures.Text = "Feat&ures";
			// 
			// pbHDT
			// 
			this.pbHDT.CategoryIndex = 0;
			this.pbHDT.ID = "H&DT";
			this.pbHDT.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																							   this.pbCommands,
																							   this.pbMiscellaneous,
																							   this.pbScriptConsole});
			this.pbHDT.Text = "H&DT";
			// 
			// pbCommands
			// 
			this.pbCommands.CategoryIndex = 4;
			this.pbCommands.ID = "&Commands";
			this.pbCommands.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																									this.biHDTOn,
																									this.biHDTExit,
																									this.biExitrIP,
																									this.biExitHDTResume,
																									this.biHDTReset,
																									this.biHDTInit,
																									this.biHDTSMI,
																									this.biHDTRSM,
																									this.biLBR1,
																									this.biBPS0,
																									this.biDisableBIST,
																									this.biSingleStep,
																									this.biStepTransfer,
																									this.biFlushCache,
																									this.biFlushTLB,
																									this.biResetTAP,
																									this.biDBReqAssert,
																									this.biDBReqDeAssert,
																									this.biToggleDBReq,
																									this.biDBReady,
																									this.biPollDBReady});
			this.pbCommands.Text = "&Commands";
			// 
			// biHDTOn
			// 
			this.biHDTOn.CategoryIndex = 5;
			this.biHDTOn.ID = "HDT On";
			this.biHDTOn.ImageIndex = 0;
			this.biHDTOn.ImageList = this.iToolBarIcons;
			this.biHDTOn.Shortcut = System.Windows.Forms.Shortcut.AltF5;
			this.biHDTOn.Text = "HDT On";
			this.biHDTOn.Tooltip = "Enter HDT debug mode";
			this.biHDTOn.Click += new System.EventHandler(this.biHDTOn_Click);
			// 
			// biHDTExit
			// 
			this.biHDTExit.CategoryIndex = 5;
			this.biHDTExit.ID = "HDT Exit";
			this.biHDTExit.ImageIndex = 1;
			this.biHDTExit.ImageList = this.iToolBarIcons;
			this.biHDTExit.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.biHDTExit.Text = "Exit HDT";
			this.biHDTExit.Tooltip = "Resume operation at current state";
			this.biHDTExit.Click += new System.EventHandler(this.biHDTOff_Click);
			// 
			// biExitrIP
			// 
			this.biExitrIP.CategoryIndex = 5;
			this.biExitrIP.ID = "Exit rIP";
			this.biExitrIP.ImageIndex = 2;
			this.biExitrIP.ImageList = this.iToolBarIcons;
			this.biExitrIP.Text = "Exit rIP";
			this.biExitrIP.Tooltip = "Resume operation at architectural CS:rIP";
			this.biExitrIP.Click += new System.EventHandler(this.biExitrIP_Click);
			// 
			// biExitHDTResume
			// 
			this.biExitHDTResume.CategoryIndex = 5;
			this.biExitHDTResume.ID = "Exit Res";
			this.biExitHDTResume.ImageIndex = 3;
			this.biExitHDTResume.ImageList = this.iToolBarIcons;
			this.biExitHDTResume.Text = "Exit HDT Resume";
			this.biExitHDTResume.Tooltip = "Resume operation at the instruction next to breakpoint";
			this.biExitHDTResume.Click += new System.EventHandler(this.biExitHDTResume_Click);
			// 
			// biHDTReset
			// 
			this.biHDTReset.CategoryIndex = 5;
			this.biHDTReset.ID = "HDT Reset";
			this.biHDTReset.ImageIndex = 4;
			this.biHDTReset.ImageList = this.iToolBarIcons;
			this.biHDTReset.Text = "HDT Reset";
			this.biHDTReset.Tooltip = "Resume Operation at Hardware Reset";
			this.biHDTReset.Click += new System.EventHandler(this.biHDTReset_Click);
			// 
			// biHDTInit
			// 
			this.biHDTInit.CategoryIndex = 5;
			this.biHDTInit.ID = "HDT Init";
			this.biHDTInit.ImageIndex = 5;
			this.biHDTInit.ImageList = this.iToolBarIcons;
			this.biHDTInit.Text = "HDT Init";
			this.biHDTInit.Tooltip = "Resume operation at INIT";
			this.biHDTInit.Click += new System.EventHandler(this.biHDTInit_Click);
			// 
			// biHDTSMI
			// 
			this.biHDTSMI.CategoryIndex = 5;
			this.biHDTSMI.ID = "HDT SMI";
			this.biHDTSMI.ImageIndex = 6;
			this.biHDTSMI.ImageList = this.iToolBarIcons;
			this.biHDTSMI.Text = "HDT SMI";
			this.biHDTSMI.Tooltip = "Resume operation with SMI";
			this.biHDTSMI.Click += new System.EventHandler(this.biHDTSMI_Click);
			// 
			// biHDTRSM
			// 
			this.biHDTRSM.CategoryIndex = 5;
			this.biHDTRSM.ID = "HDT RSM";
			this.biHDTRSM.ImageIndex = 7;
			this.biHDTRSM.ImageList = this.iToolBarIcons;
			this.biHDTRSM.Text = "HDT RSM";
			this.biHDTRSM.Tooltip = "Resume operation with RSM";
			this.biHDTRSM.Click += new System.EventHandler(this.biHDTRSM_Click);
			// 
			// biLBR1
			// 
			this.biLBR1.CategoryIndex = 5;
			this.biLBR1.ID = "Set LBR=1";
			this.biLBR1.ImageIndex = 8;
			this.biLBR1.ImageList = this.iToolBarIcons;
			this.biLBR1.Text = "Set LBR=1";
			this.biLBR1.Tooltip = "Set DebugCtlMSR.LBR=1 when resuming operation";
			this.biLBR1.Click += new System.EventHandler(this.biLBR1_Click);
			// 
			// biBPS0
			// 
			this.biBPS0.CategoryIndex = 5;
			this.biBPS0.ID = "biBPS0";
			this.biBPS0.ImageIndex = 9;
			this.biBPS0.ImageList = this.iToolBarIcons;
			this.biBPS0.Text = "Set BPS=0";
			this.biBPS0.Tooltip = "Set all breakpoint status bits = 0 when resuming operation";
			this.biBPS0.Click += new System.EventHandler(this.biBPS0_Click);
			// 
			// biDisableBIST
			// 
			this.biDisableBIST.CategoryIndex = 5;
			this.biDisableBIST.ID = "Disable BIST";
			this.biDisableBIST.ImageIndex = 21;
			this.biDisableBIST.ImageList = this.iToolBarIcons;
			this.biDisableBIST.Text = "Disable BIST";
			this.biDisableBIST.Tooltip = "Disable any BIST operation";
			this.biDisableBIST.Click += new System.EventHandler(this.biDisableBIST_Click);
			// 
			// biSingleStep
			// 
			this.biSingleStep.CategoryIndex = 5;
			this.biSingleStep.ID = "Single Step";
			this.biSingleStep.ImageIndex = 10;
			this.biSingleStep.ImageList = this.iToolBarIcons;
			this.biSingleStep.Shortcut = System.Windows.Forms.Shortcut.F8;
			this.biSingleStep.Text = "Single Step";
			this.biSingleStep.Tooltip = "Single Step Instruction at Architectural CS:rIP";
			this.biSingleStep.Click += new System.EventHandler(this.biSingleStep_Click);
			// 
			// biStepTransfer
			// 
			this.biStepTransfer.CategoryIndex = 5;
			this.biStepTransfer.ID = "biStepTransfer";
			this.biStepTransfer.ImageIndex = 11;
			this.biStepTransfer.ImageList = this.iToolBarIcons;
			this.biStepTransfer.Text = "Step Transfer";
			this.biStepTransfer.Tooltip = "Set Single Step breakpoint, then Single-Step";
			this.biStepTransfer.Click += new System.EventHandler(this.biStepTransfer_Click);
			// 
			// biFlushCache
			// 
			this.biFlushCache.CategoryIndex = 5;
			this.biFlushCache.ID = "Flush Cache";
			this.biFlushCache.ImageIndex = 12;
			this.biFlushCache.ImageList = this.iToolBarIcons;
			this.biFlushCache.Text = "Flush Cache";
			this.biFlushCache.Tooltip = "Write back and invalidate all caches";
			this.biFlushCache.Click += new System.EventHandler(this.biFlushCache_Click);
			// 
			// biFlushTLB
			// 
			this.biFlushTLB.CategoryIndex = 5;
			this.biFlushTLB.ID = "Flush TLB";
			this.biFlushTLB.ImageIndex = 13;
			this.biFlushTLB.ImageList = this.iToolBarIcons;
			this.biFlushTLB.Text = "Flush TLB";
			this.biFlushTLB.Tooltip = "Execute Microcode function Flush_TLB";
			this.biFlushTLB.Click += new System.EventHandler(this.biFlushTLB_Click);
			// 
			// biResetTAP
			// 
			this.biResetTAP.CategoryIndex = 5;
			this.biResetTAP.ID = "biResetTAP";
			this.biResetTAP.ImageIndex = 14;
			this.biResetTAP.ImageList = this.iToolBarIcons;
			this.biResetTAP.Text = "Reset TAP";
			this.biResetTAP.Tooltip = "Reset target TAP";
			this.biResetTAP.Click += new System.EventHandler(this.biResetTAP_Click);
			// 
			// biDBReqAssert
			// 
			this.biDBReqAssert.CategoryIndex = 5;
			this.biDBReqAssert.ID = "DB Req Assert";
			this.biDBReqAssert.ImageIndex = 15;
			this.biDBReqAssert.ImageList = this.iToolBarIcons;
			this.biDBReqAssert.Text = "DB Req Assert";
			this.biDBReqAssert.Tooltip = "Assert target DBReq";
			this.biDBReqAssert.Click += new System.EventHandler(this.biDBReqAssert_Click);
			// 
			// biDBReqDeAssert
			// 
			this.biDBReqDeAssert.CategoryIndex = 5;
			this.biDBReqDeAssert.ID = "DB Req DeAssert";
			this.biDBReqDeAssert.ImageIndex = 16;
			this.biDBReqDeAssert.ImageList = this.iToolBarIcons;
			this.biDBReqDeAssert.Text = "DB Req DeAssert";
			this.biDBReqDeAssert.Tooltip = "Deassert target DBReq";
			this.biDBReqDeAssert.Click += new System.EventHandler(this.biDBReqDeAssert_Click);
			// 
			// biToggleDBReq
			// 
			this.biToggleDBReq.CategoryIndex = 5;
			this.biToggleDBReq.ID = "Toggle DB Req";
			this.biToggleDBReq.ImageIndex = 17;
			this.biToggleDBReq.ImageList = this.iToolBarIcons;
			this.biToggleDBReq.Text = "Toggle DB Req";
			this.biToggleDBReq.Tooltip = "Assert then Deassert target DBReq";
			this.biToggleDBReq.Click += new System.EventHandler(this.biToggleDBReq_Click);
			// 
			// biDBReady
			// 
			this.biDBReady.CategoryIndex = 5;
			this.biDBReady.ID = "DBReady";
			this.biDBReady.ImageIndex = 18;
			this.biDBReady.ImageList = this.iToolBarIcons;
			this.biDBReady.Text = "DBReady";
			this.biDBReady.Tooltip = "Refresh target DBRdy status";
			this.biDBReady.Click += new System.EventHandler(this.biDBReady_Click);
			// 
			// biPollDBReady
			// 
			this.biPollDBReady.CategoryIndex = 5;
			this.biPollDBReady.ID = "PollDBReady";
			this.biPollDBReady.ImageIndex = 19;
			this.biPollDBReady.ImageList = this.iToolBarIcons;
			this.biPollDBReady.Text = "PollDBReady";
			this.biPollDBReady.Tooltip = "Poll target DBRdy status when DBRdy goes Low";
			this.biPollDBReady.Click += new System.EventHandler(this.biPollDBReady_Click);
			// 
			// pbMiscellaneous
			// 
			this.pbMiscellaneous.CategoryIndex = 4;
			this.pbMiscellaneous.ID = "&Miscellaneous";
			this.pbMiscellaneous.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																										 this.biRefreshAll,
																										 this.pbLogging,
																										 this.biOptions});
			this.pbMiscellaneous.Text = "&Miscellaneous";
			// 
			// biRefreshAll
			// 
			this.biRefreshAll.CategoryIndex = 5;
			this.biRefreshAll.ID = "Refresh All";
			this.biRefreshAll.ImageIndex = 20;
			this.biRefreshAll.ImageList = this.iToolBarIcons;
			this.biRefreshAll.Text = "Refresh All";
			this.biRefreshAll.Tooltip = "Refresh all opened features at current settings";
			this.biRefreshAll.Click += new System.EventHandler(this.biRefreshAll_Click);
			// 
			// pbLogging
			// 
			this.pbLogging.CategoryIndex = 9;
			this.pbLogging.ID = "&Logging";
			this.pbLogging.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								   this.biOff,
																								   this.biFatal,
																								   this.biError,
																								   this.biWarn,
																								   this.biInfo,
																								   this.biDebug,
																								   this.biAll});
			this.pbLogging.Text = "&Logging";
			this.pbLogging.Popup += new System.EventHandler(this.pbLogging_Popup);
			// 
			// biOff
			// 
			this.biOff.CategoryIndex = 9;
			this.biOff.ID = "&Off";
			this.biOff.Text = "&Off";
			this.biOff.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biFatal
			// 
			this.biFatal.CategoryIndex = 9;
			this.biFatal.ID = "&Fatal";
			this.biFatal.Text = "&Fatal";
			this.biFatal.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biError
			// 
			this.biError.CategoryIndex = 9;
			this.biError.ID = "&Error";
			this.biError.Text = "&Error";
			this.biError.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biWarn
			// 
			this.biWarn.CategoryIndex = 9;
			this.biWarn.ID = "&Warn";
			this.biWarn.Text = "&Warn";
			this.biWarn.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biInfo
			// 
			this.biInfo.CategoryIndex = 9;
			this.biInfo.ID = "&Info";
			this.biInfo.Text = "&Info";
			this.biInfo.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biDebug
			// 
			this.biDebug.CategoryIndex = 9;
			this.biDebug.ID = "&Debug";
			this.biDebug.Text = "&Debug";
			this.biDebug.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biAll
			// 
			this.biAll.CategoryIndex = 9;
			this.biAll.ID = "&All";
			this.biAll.Text = "&All";
			this.biAll.Click += new System.EventHandler(this.Logging_Click);
			// 
			// biOptions
			// 
			this.biOptions.CategoryIndex = 6;
			this.biOptions.ID = "&Options";
			this.biOptions.Text = "&Options";
			this.biOptions.Tooltip = "Options";
			this.biOptions.Click += new System.EventHandler(this.biOptions_Click);
			// 
			// pbScriptConsole
			// 
			this.pbScriptConsole.CategoryIndex = 4;
			this.pbScriptConsole.ID = "Script Co&nsole_1";
			this.pbScriptConsole.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																										  this.biConsoleShow,
																										  this.biConsoleLoad,
																										  this.biConsoleRun,
																										  this.biConsoleRecOn,
																										  this.biConsoleRecOff});
			this.pbScriptConsole.Text = "Script Co&nsole";
			// 
			// biConsoleShow
			// 
			this.biConsoleShow.CategoryIndex = 6;
			this.biConsoleShow.ID = "Show Console";
			this.biConsoleShow.ImageIndex = 4;
			this.biConsoleShow.ImageList = this.iScriptConsoleIcons;
			this.biConsoleShow.Text = "Show Console";
			this.biConsoleShow.Click += new System.EventHandler(this.biConsoleShow_Click);
			// 
			// biConsoleLoad
			// 
			this.biConsoleLoad.CategoryIndex = 6;
			this.biConsoleLoad.ID = "Load";
			this.biConsoleLoad.ImageIndex = 0;
			this.biConsoleLoad.ImageList = this.iScriptConsoleIcons;
			this.biConsoleLoad.Text = "Load";
			this.biConsoleLoad.Click += new System.EventHandler(this.biConsoleLoad_Click);
			// 
			// biConsoleRun
			// 
			this.biConsoleRun.CategoryIndex = 6;
			this.biConsoleRun.ID = "Run";
			this.biConsoleRun.ImageIndex = 3;
			this.biConsoleRun.ImageList = this.iScriptConsoleIcons;
			this.biConsoleRun.Text = "Run";
			this.biConsoleRun.Click += new System.EventHandler(this.biConsoleRun_Click);
			// 
			// biConsoleRecOn
			// 
			this.biConsoleRecOn.CategoryIndex = 6;
			this.biConsoleRecOn.ID = "Record On";
			this.biConsoleRecOn.ImageIndex = 2;
			this.biConsoleRecOn.ImageList = this.iScriptConsoleIcons;
			this.biConsoleRecOn.Text = "Record On";
			this.biConsoleRecOn.Click += new System.EventHandler(this.biConsoleRecOn_Click);
			// 
			// biConsoleRecOff
			// 
			this.biConsoleRecOff.CategoryIndex = 6;
			this.biConsoleRecOff.ID = "Record Off";
			this.biConsoleRecOff.ImageIndex = 1;
			this.biConsoleRecOff.ImageList = this.iScriptConsoleIcons;
			this.biConsoleRecOff.Text = "Record Off";
			this.biConsoleRecOff.Click += new System.EventHandler(this.biConsoleRecOff_Click);
			// 
			// pbFavoriteLayouts
			// 
			this.pbFavoriteLayouts.CategoryIndex = 0;
			this.pbFavoriteLayouts.ID = "Favori&te Layouts";
			this.pbFavoriteLayouts.Text = "Favori&te Layouts";
			this.pbFavoriteLayouts.Visible = false;
			// 
			// pbWindows
			// 
			this.pbWindows.CategoryIndex = 0;
			this.pbWindows.ID = "W&indows";
			this.pbWindows.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								   this.biRestoreLayout,
																								   this.biNewHorizontalTabGroup,
																								   this.biNewVerticalTabGroup,
																								   this.biMoveToPrevTabGroup,
																								   this.biMoveToNextTabGroup,
																								   this.biCloseAllFeatures});
			this.pbWindows.SeparatorIndices.AddRange(new int[] {
																   1,
																   5});
			this.pbWindows.Text = "W&indows";
			this.pbWindows.Popup += new System.EventHandler(this.pbWindows_Popup);
			// 
			// biRestoreLayout
			// 
			this.biRestoreLayout.CategoryIndex = 8;
			this.biRestoreLayout.Checked = false;
			this.biRestoreLayout.ID = "Restore &Layout";
			this.biRestoreLayout.Shortcut = System.Windows.Forms.Shortcut.F3;
			this.biRestoreLayout.Text = "Restore &Layout";
			this.biRestoreLayout.Click += new System.EventHandler(this.biRestoreLayout_Click);
			// 
			// biNewHorizontalTabGroup
			// 
			this.biNewHorizontalTabGroup.CategoryIndex = 8;
			this.biNewHorizontalTabGroup.ID = "New Ho&rizontal Tab Group";
			this.biNewHorizontalTabGroup.Text = "New Ho&rizontal Tab Group";
			this.biNewHorizontalTabGroup.Click += new System.EventHandler(this.biNewHorizontalTabGroup_Click);
			// 
			// biNewVerticalTabGroup
			// 
			this.biNewVerticalTabGroup.CategoryIndex = 8;
			this.biNewVerticalTabGroup.ID = "New &Vertical Tab Group";
			this.biNewVerticalTabGroup.Text = "New &Vertical Tab Group";
			this.biNewVerticalTabGroup.Click += new System.EventHandler(this.biNewVerticalTabGroup_Click);
			// 
			// biMoveToPrevTabGroup
			// 
			this.biMoveToPrevTabGroup.CategoryIndex = 8;
			this.biMoveToPrevTabGroup.ID = "Move To &Previous Tab Group";
			this.biMoveToPrevTabGroup.Text = "Move To &Previous Tab Group";
			this.biMoveToPrevTabGroup.Click += new System.EventHandler(this.biMoveToPrevTabGroup_Click);
			// 
			// biMoveToNextTabGroup
			// 
			this.biMoveToNextTabGroup.CategoryIndex = 8;
			this.biMoveToNextTabGroup.ID = "Move To Ne&xt Tab Group";
			this.biMoveToNextTabGroup.Text = "Move To Ne&xt Tab Group";
			this.biMoveToNextTabGroup.Click += new System.EventHandler(this.biMoveToNextTabGroup_Click);
			// 
			// biCloseAllFeatures
			// 
			this.biCloseAllFeatures.CategoryIndex = 8;
			this.biCloseAllFeatures.ID = "&Close All Features";
			this.biCloseAllFeatures.Text = "&Close All Features";
			this.biCloseAllFeatures.Click += new System.EventHandler(this.biCloseAllFeatures_Click);
			// 
			// pbHelp
			// 
			this.pbHelp.CategoryIndex = 0;
			this.pbHelp.ID = "&Help";
			this.pbHelp.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								this.biHelp_Contents,
																								this.barItemHelp_About});
			this.pbHelp.Text = "&Help";
			// 
			// barItemHelp_About
			// 
			this.barItemHelp_About.CategoryIndex = 7;
			this.barItemHelp_About.ID = "&About HDT ...";
			this.barItemHelp_About.Text = "&About HDT ...";
			this.barItemHelp_About.Click += new System.EventHandler(this.barItemHelp_About_Click);
			// 
			// biHelp_Contents
			// 
			this.biHelp_Contents.CategoryIndex = 7;
			this.biHelp_Contents.ID = "Contents and Index";
			this.biHelp_Contents.Text = "Contents and Index";
			this.biHelp_Contents.Click += new System.EventHandler(this.biHelp_Contents_Click);
			// 
			// HDTBar
			// 
			this.HDTBar.BarName = "HDTToolBar";
			this.HDTBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																								this.biHDTOn,
																								this.biHDTExit,
																								this.biExitrIP,
																								this.biExitHDTResume,
																								this.biHDTReset,
																								this.biHDTInit,
																								this.biHDTSMI,
																								this.biHDTRSM,
																								this.biLBR1,
																								this.biBPS0,
																								this.biDisableBIST,
																								this.biSingleStep,
																								this.biNodeCoreSingleStep,
																								this.biStepTransfer,
																								this.biFlushCache,
																								this.biFlushTLB,
																								this.biResetTAP,
																								this.biDBReqAssert,
																								this.biDBReqDeAssert,
																								this.biToggleDBReq,
																								this.biDBReady,
																								this.biPollDBReady,
																								this.biRefreshAll});
			this.HDTBar.Manager = this.mainFrameBarManager1;
			// 
			// ScriptConsoleBar
			// 
			this.ScriptConsoleBar.BarName = "ScriptConsoleToolbar";
			this.ScriptConsoleBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
																										  this.biConsoleShow,
																										  this.biConsoleLoad,
																										  this.biConsoleRun,
																										  this.biConsoleRecOn,
																										  this.biConsoleRecOff});
			this.ScriptConsoleBar.Manager = this.mainFrameBarManager1;
			// 
			// paFeatureExplorer
			// 
			this.paFeatureExplorer.Controls.Add(this.tvFeatureList);
			this.paFeatureExplorer.Location = new System.Drawing.Point(32, 96);
			this.paFeatureExplorer.Name = "paFeatureExplorer";
			this.paFeatureExplorer.Size = new System.Drawing.Size(128, 248);
			this.paFeatureExplorer.TabIndex = 6;
			// 
			// tvFeatureList
			// 
			this.tvFeatureList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvFeatureList.ImageList = this.ilFeatures;
			this.tvFeatureList.ItemHeight = 18;
			this.tvFeatureList.Location = new System.Drawing.Point(0, 0);
			this.tvFeatureList.Name = "tvFeatureList";
			this.tvFeatureList.Size = new System.Drawing.Size(128, 248);
			this.tvFeatureList.Sorted = true;
			this.tvFeatureList.TabIndex = 4;
			this.tvFeatureList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvFeatureList_MouseDown);
			this.tvFeatureList.DoubleClick += new System.EventHandler(this.tvFeatureList_DoubleClick);
			// 
			// biNodeCoreSingleStep
			// 
			this.biNodeCoreSingleStep.CategoryIndex = 5;
			this.biNodeCoreSingleStep.ID = "biNodeCoreSingleStep";
			this.biNodeCoreSingleStep.ImageIndex = 10;
			this.biNodeCoreSingleStep.ImageList = this.iToolBarIcons;
			this.biNodeCoreSingleStep.ParentStyle = Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItemStyle.DropDown;
			this.biNodeCoreSingleStep.Text = "Single Step";
			this.biNodeCoreSingleStep.Visible = false;
			this.biNodeCoreSingleStep.Click += new System.EventHandler(this.SingleStepCoreClick);
			// 
			// FrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(800, 486);
			this.Controls.Add(this.paFeatureExplorer);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.Name = "FrmMain";
			this.Text = "LANLETRA Hardware Debug Tool (LANLETRA Internal Only)";
			this.Load += new System.EventHandler(this.FrmMain_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FrmMain_Paint);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmMain_Closing);
			((System.ComponentModel.ISupportInitialize)(this.dockingManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mainFrameBarManager1)).EndInit();
			this.paFeatureExplorer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion


        #region Main Entry Point
        /// <summary>
        /// The form is built first because its constructor runs the firmware check and platform
        /// discovery. The run is then cancelled by that check, or by a No to the
        /// communication-error or unknown-CPU prompts, where No is the default button.
        /// </summary>
        [STAThread]
        static void Main() 
		{
            try
            {
                Logger.log.Info("HDT Application starting.");
                bool continueApp = true;

                FrmMain application = new FrmMain();

                if (application.m_stopApplication)
                {
                    continueApp = false;
                }
                else if (Platform.Current.Status == PlatformStatus.COMMUNICATION_ERROR)
                {

                    if (MessageBox.Show("Communication error between HDT and target computer.  Do you want to continue with invalid data?",
                        "HDT Communication Error",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        continueApp = false;
                    }
                }
                else if (Platform.Current.Status == PlatformStatus.UNKNOWN_CPU)
                {
                    if (MessageBox.Show("Unknown CPU on target computer (Please report to HDT Team).  Do you want to continue?",
                        "HDT Unknown CPU Error",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        continueApp = false;
                    }


                }

                // Written back so that WndProc skips default-layout handling when the form is
                // closed without running.
                application.m_stopApplication = !continueApp;

                if (continueApp == true)
                {
                    // Blocks in the message loop until the main window closes. The ending message
                    // is logged after that.
                    Application.Run(application);
                }
                else
                {
                    application.Close();
                }


                Logger.log.Info("HDT Application ending.");

            }
            catch (Exception exc)
            {
                // An exception that escapes construction or Application.Run is logged with its
                // stack trace and shown to the user.
                Logger.log.Error(exc.ToString());
                Logger.log.Error(exc.StackTrace);
                MessageBox.Show(exc.ToString(), "Report the fatal error to HDT administrator with details");
            }//catch
		}
        #endregion

		/// <summary>
		/// Reads any command line arguments 
		/// </summary>
		private string GetCommandLineFile() 
		{
			// Joins every command-line argument that does not contain .exe, separated by spaces,
			// which rebuilds a path the shell split apart. For HDT.exe my layout.hdtcfg the result
			// is "my layout.hdtcfg". With no extra arguments the result is empty.
			string layoutFile = "";
			string[] args = Environment.GetCommandLineArgs() ;		
			foreach (string item in args)
			{
				if (item.IndexOf(".exe",0) == -1 )
				{
					layoutFile = layoutFile + " " + item;
				}
			}
			return layoutFile.Trim();
		}	

		/// <summary>
		/// Feature menu items are titled with the feature name, which is the key that
		/// CreateNewFeature looks up in the feature list.
		/// </summary>
		private void biFeature_Click(object sender, System.EventArgs e)
		
		{
			CreateNewFeature((sender as BarItem).Text,true);		
		}		



		
		/// <summary>
		/// Checks shrinking to 0x0. 0x0 seemed to cause InvalidOperationException
		/// issues in DockingManager when restoring positions
		/// </summary>
		private void dockingManager_DockStateChanged(object sender, DockStateChangeEventArgs arg)
		{
			foreach( Control ctrl in arg.Controls )
			{
                // Only docked Forms are checked. Other controls, such as the Feature Explorer
                // panel, are left alone.
                if (ctrl is Form)
                {
                    // 350 is the fallback applied to whichever dimension has collapsed to zero.
                    // The other dimension keeps its current value.
                    if (ctrl.Width == 0)  // control shrunk to near 0 width - not really visible anyway, so set to default new size
                    {
                        dockingManager.SetControlSize(ctrl, new System.Drawing.Size(350, ctrl.Height));
                    }
                    if (ctrl.Height == 0)  // control shrunk to near 0 height - not really visible anyway, so set to default new size
                    {
                        dockingManager.SetControlSize(ctrl, new System.Drawing.Size(ctrl.Width, 350));
                    }
                    // Forms that implement IHDTDockStateChanged are told whether the docking
                    // manager now holds them as float-only.
                    if (ctrl is IHDTDockStateChanged)
                    {
                        (ctrl as IHDTDockStateChanged).FloatStateChanged(dockingManager.GetFloatOnly(ctrl));
                    }
                }
			}
		}

        private void tvFeatureList_DoubleClick(object sender, System.EventArgs e)
        {
            // Double-clicking a feature leaf creates and docks a new instance. A group node's text
            // creates nothing unless a registered feature has the same name.
            CreateNewFeature(tvFeatureList.SelectedNode.Text, true);		
        }

		private void FrmMain_Load(object sender, System.EventArgs e)
		{
		    try
			{
 				// Showing the form and pumping messages first makes the main window appear before
 				// status info is docked and any layout is loaded.
 				Show();
                Application.DoEvents();
                
				AddFormControls();


				//Create and Add HDTControls to workspace			
				string layout = GetCommandLineFile();
				// A layout given on the command line is loaded with its saved feature data. The
				// default layout restores only which features are open and their names.
				if(layout != "")
				{				
					LoadLayout(layout, true);
				}
				else
				{
					//Load layout ot default hdtcfg file?
					Directory.SetCurrentDirectory(Application.StartupPath);
                    // The relative name resolves against the startup folder set just above, which
                    // is the same folder WndProc saves default.hdtcfg into.
                    if (File.Exists("default.hdtcfg"))
					{
						// Restore Layout reflects whether a default layout exists. WndProc reads
						// this check at close to decide between saving and deleting that file.
						biRestoreLayout.Checked = true;
                        LoadLayout("default.hdtcfg", false);
					}
					else
					{
						biRestoreLayout.Checked = false;
					}
				}
				TopMost = true;			//Bug in using showDialog in Forms window. Workaround.
				TopMost = false;		//Bug in using showDialog in Forms window. Workaround.
			}
			catch(Exception exc)
			{
				// Load failures are only logged. The window stays open with whatever had been
				// docked by then.
				Logger.log.Warn(exc.ToString());
			}
		}

		private void dockingManager_DockVisibilityChanged(object sender, Syncfusion.Windows.Forms.Tools.DockVisibilityChangedEventArgs arg)
		{
            // Hiding a docked feature form closes and disposes it instead of keeping it hidden.
            if (arg.Control is Form && dockingManager.GetDockVisibility(arg.Control) == false)
            {
                // Docking is turned off before Close, in the same order used by CloseAllFeatures,
                // SetFrmMainData and FrmMain_Closing.
                dockingManager.SetEnableDocking(arg.Control, false);

                RemoveFromWindowsList(arg.Control.Text);

                // Forgetting the console makes ShowScriptConsole create a new one the next time it
                // is shown.
                if ( (arg.Control as Form).Name == "Script Console" )
                {
                    ToggleScriptConsole = false;
                    m_scriptConsoleForm = null;
                }

                (arg.Control as Form).Close();
                (arg.Control as Form).Dispose();
                GC.Collect();
            }
		}

        /*
         *  Removes forms from the widnow list so it does not confuse the user.
         */
        private void RemoveFromWindowsList(string featureTabName)
        {
            // Items are copied into a list first, so entries are removed outside the enumeration
            // of pbWindows.Items.
            IEnumerator en = pbWindows.Items.GetEnumerator();
            ArrayList list = new ArrayList();
            
            while (en.MoveNext())
            {
                if (en.Current is BarItem)
                {
                    list.Add(en.Current);
                }
            }

            // Every entry with matching text is removed. One separator index 6 is removed with
            // each, matching the one that AddToWindowsMenuList adds per entry.
            foreach (BarItem bi in list)
            {
                if (bi.Text == featureTabName)
                {
                    pbWindows.Items.Remove(bi);
                    pbWindows.SeparatorIndices.Remove(6);                    
                }
            }
        }

        /// <summary>
        /// Asks for a layout file. If a layout file is linked or any non-console feature is open,
        /// it offers three choices: Yes saves and closes everything, No closes without saving, and
        /// Cancel stops here. The chosen file is then added to Recent Layouts, loaded with its
        /// feature data and remembered as the current layout.
        /// </summary>
        private void biOpenLayout_Click(object sender, System.EventArgs e)
		{
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = ".";
            dlg.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            if(dlg.ShowDialog() == DialogResult.OK)
            {
                // See if current layout is open and if so if they want to save it
                if ((m_CurrnetLayoutFile != "") || (IsFeatureOpened == true) )
                {
                    DialogResult l_answer=MessageBox.Show(this, "Do you want to save the current Layout", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (l_answer==DialogResult.Yes)
                    { 
                        if (m_CurrnetLayoutFile == "")  // if no file is linked to open layout, do save as
                        {
                            biSaveLayoutAs_Click(biSaveLayoutAs, new EventArgs());
                        }// else save to currnt layout file
                        else
                        {
                            SaveLayout(m_CurrnetLayoutFile, false);
                        }

                        CloseAllFeatures(); // here we do close all so we do not accumulate lots of layouts
                    }
                
                    if (l_answer==DialogResult.No)
                    {
                        CloseAllFeatures();
                    }
                    
                    if (l_answer==DialogResult.Cancel)
                    {
                        return;
                    }
                }

                // Added on every successful open, so opening the same file twice lists it twice.
                AddRecentLayout(dlg.FileName);
                LoadLayout(dlg.FileName, true);
                m_CurrnetLayoutFile = dlg.FileName;  // memory the folder/filename of the loaded layout
            }
		}

        /// <summary>
        /// True when the docking manager holds any Form whose FormData feature is not the script
        /// console.
        /// </summary>
        private bool IsFeatureOpened
        {
            get
            {
                bool isFeatureOpened = false;
                IEnumerator en = dockingManager.Controls;
                while (en.MoveNext())
                {
                    if ((en.Current is Form) && (!((IHDTForm)en.Current).FormData.feature.Equals(FeatureNames.ScriptConsoleForm)))
                    {
                        isFeatureOpened = true;
                    }
                }
                return isFeatureOpened;
            }
        }

        /// <summary>
        /// Saves the layout only. Each open feature is stored as its feature type and name, without
        /// its data.
        /// </summary>
        private void biSaveLayoutAs_Click(object sender, System.EventArgs e)
		{
            SaveFileDialog dlgSaveLayoutAs = new SaveFileDialog();
            dlgSaveLayoutAs.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            if(dlgSaveLayoutAs.ShowDialog() == DialogResult.OK)
            {
                SaveLayout(dlgSaveLayoutAs.FileName, false);
            }		
		}

        private void biExit_Click(object sender, System.EventArgs e)
        {
            Close();	
        }


		/// <summary>
		/// Recent-layout items carry the file path in ID, which AddRecentLayout sets.
		/// </summary>
		private void biRecentItem_Click(object sender, System.EventArgs e)
		{
			LoadLayout((sender as BarItem).ID, true);
		}		

        /// <summary>
        /// The size is captured before docking and applied again both to the docking manager and to
        /// the form after it becomes an MDI child. The dock icon comes from Tag, which must hold
        /// the int image index set in CreateFeatureForm.
        /// </summary>
        private void AddDockableForm(Form form)
        {
            System.Drawing.Size size = new System.Drawing.Size(form.Width, form.Height);
            dockingManager.DockControl(form, this, DockingStyle.Right, 0);
            dockingManager.SetAsMDIChild(form, true);
            dockingManager.SetControlSize(form, size);
            dockingManager.SetDockIcon(form, (int)form.Tag);
            form.Height = size.Height;
            form.Width = size.Width;        
        }


		/// <summary>
		/// Create and display a new feature within the application
		/// </summary>
		private Form CreateNewFeature(string featureName, bool show)
		{
			// An empty form name makes CreateFeatureForm choose a unique name. An unknown feature
			// gives null, which is returned without docking.
			Form form = CreateFeatureForm(featureName, "", show);
			if (show && form != null)
			{
                AddDockableForm(form);
			}
			return form;
		}
		/// <summary>
		/// Create and display a new feature within the application
		/// </summary>
		private Form CreateFeatureForm(string featureName, string formName, bool show)
		{
			// Looks the feature up in HDTFeatures.featureList. When it is present, the method
			// builds its controller type and then its form type through a constructor that takes
			// the feature name and the controller. An unknown name returns null.
			Form form = null;
			IHDTController controller = null;
			

			//Create instance of controller and feature
			if ( HDTFeatures.featureList.Contains(featureName) )
			{
				FeatureInfo info = (FeatureInfo)HDTFeatures.featureList[featureName];
				controller = (IHDTController)Activator.CreateInstance(info.controllerType);
				object[] args = new object[2]{featureName, controller};
				// The form type needs a public constructor taking (string, controller). Otherwise
				// Activator.CreateInstance throws to the caller.
				form = (Form)Activator.CreateInstance(info.featureType, args);

				//Set up form control and dock manager
                if ((form != null) && form is IHDTForm)
				{			
					// Tag holds the image index that the later dock-icon calls cast back with
					// (int).
					form.Tag = info.imageIndex;
					
                    //If formName contains the feature name, then create a unique name for this feature
					if (formName.IndexOf(featureName, 0) != -1 || formName == "")
                    {
						// Only an empty formName keeps this unique name. Any non-empty formName
						// replaces it on the next step, although GetUniqueName has still been
						// called when formName contains the feature name. A saved name such as My
						// Regs is used directly.
						featureName = FormUtilities.GetUniqueName(featureName);
                    }
	                    
					if (formName.Length > 0)
					{						
						featureName = formName;
					}									

					//Set form control text
					form.Text = featureName;
					form.Name = featureName;

					
					// Shown features become non-top-level, borderless forms, because a Form must
					// not be top-level to be placed inside another control.
					if (show) 
					{
						form.TopLevel = false;										
						form.FormBorderStyle = FormBorderStyle.None;
					}

					// The script console is kept out of the Windows menu. It is reached through
					// its own View and toolbar commands.
					if (!((IHDTForm)form).FormData.feature.Equals(FeatureNames.ScriptConsoleForm)) 
                    {
						AddToWindowsMenuList(form.Text, form);					
                    }

                    // A Properties entry is added to the form's own context menu only when the
                    // property page holds settings for this feature. Its MenuItem sender makes
                    // biOptions_Click open the active feature's properties.
                    if (form.ContextMenu != null && PropertyPage.Properties.GetProperties((string)args[0]) != null)
                    {
                        MenuItem bi = new MenuItem("Properties", new System.EventHandler(this.biOptions_Click));
                        form.ContextMenu.MenuItems.Add(bi);
                    }
				}
			}

			return form;
		}
		
		/// <summary>
		/// Adds a Recent Layouts entry whose ID holds the path that biRecentItem_Click loads.
		/// Entries exist only for the current session.
		/// </summary>
		private void AddRecentLayout(string layout)
		{
			BarItem biRecentLayouts = new BarItem(layout);
			biRecentLayouts.Click += new System.EventHandler(this.biRecentItem_Click);
			biRecentLayouts.ID = layout;
			mainFrameBarManager1.Items.Add(biRecentLayouts);
			pbRecentLayouts.Items.Add(biRecentLayouts);			
		}

		/// <summary>
		/// Reads MainFormData first. Only if it is a FrmMainData are the feature forms rebuilt
		/// through SetFrmMainData, followed by bar, dock and tab-group state, so the dock state is
		/// applied after the forms exist again. Any failure, including a missing file, is logged as
		/// a warning only.
		/// </summary>
		private void LoadLayout(string fileName, bool saveFeatureData)
		{
			try
			{
				FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				AppStateSerializer ss = new AppStateSerializer(SerializeMode.BinaryFmtStream,fs);
				object fd = ss.DeserializeObject("MainFormData");
				if(fd is FrmMainData)
				{
					SetFrmMainData((FrmMainData)fd, saveFeatureData);
					mainFrameBarManager1.LoadBarState(ss);        
					dockingManager.LoadDockState(ss);			
					tabbedMDIManager.LoadTabGroupStates(ss);
				}
				fs.Close();
			}
			catch (Exception exc)
			{
				Logger.log.Warn(exc.ToString());
			}
		}


        /// <summary>
        /// Renumbers auto-named features, then forces the .hdtcfg extension, so default becomes
        /// default.hdtcfg. It then writes MainFormData followed by bar, tab-group and dock state
        /// and persists them. loadFeatureData chooses between storing each feature's full FormData
        /// or only its feature and name. Only IOException is caught and shown.
        /// </summary>
        private void SaveLayout(string fileName, bool loadFeatureData)
        {
            try
            {
                RenameFeatures();
                if (!fileName.EndsWith(".hdtcfg"))
                {
                    fileName = fileName + ".hdtcfg";
                }
                FileStream fs = new FileStream(fileName, FileMode.Create);
                AppStateSerializer ss = new AppStateSerializer(SerializeMode.BinaryFmtStream, fs);
                ss.SerializeObject("MainFormData", GetFrmMainData(loadFeatureData), true);
                mainFrameBarManager1.SaveBarState(ss);
                tabbedMDIManager.SaveTabGroupStates(ss);
                dockingManager.SaveDockState(ss);
                ss.PersistNow();
                fs.Close();
            }
            catch (System.IO.IOException exc)
            {
                MessageBox.Show(exc.Message, "Save Error");
            }
        }
		
        /// <summary>
        /// Returns the first docked control whose Text equals the name, cast to Form. A matching
        /// control that is not a Form, or no match at all, gives null.
        /// </summary>
        private Control GetFeatureWindow(string featureName)
        {
            Control control = null;

            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            while ( myEnumerator.MoveNext() )
            {
                Control ctrl = (Control)myEnumerator.Current;
                if ( ctrl.Text == featureName )
                {
                    control = ctrl as Form;
                    break;
                }
            }
            return control;
        }

		/// <summary>
		/// Adds a Windows menu entry titled with the window text, marks it as the current window,
		/// and adds separator index 6. That index falls after the six fixed window commands, and
		/// RemoveFromWindowsList removes one such index per entry.
		/// </summary>
		private void AddToWindowsMenuList(string windowText, Control ctrl)
		{						
			BarItem biFeature = new BarItem(windowText);
			biFeature.Click += new System.EventHandler(this.biWndListItem_Click);

			mainFrameBarManager1.Items.Add(biFeature);
			pbWindows.Items.Add(biFeature);
			
			CheckWindowsListItem(biFeature);			
			pbWindows.SeparatorIndices.Add(6);
		}

		/// <summary>
		/// Finds the docked form by the entry's text and focuses it. It also activates every tabbed
		/// MDI child whose text matches, then marks the entry as current.
		/// </summary>
		private void biWndListItem_Click(object sender, System.EventArgs e)
		{
			if (sender is BarItem)
			{
				BarItem bi = (BarItem)sender;

                Control ctrl = GetFeatureWindow(bi.Text);
                
                if ((ctrl != null) && ctrl is Form)
				{
					ctrl.Focus();
                    foreach (Form frm in tabbedMDIManager.MdiChildren)
                    {
                        if (frm.Text == ctrl.Text)
                        {
                            frm.Activate();
                        }
                    }

					CheckWindowsListItem(bi);
				}
			}
		}
	
		/// <summary>
		/// Works like a radio group. Every other checked entry is cleared except Restore Layout,
		/// whose check is a separate option, and Close All Features never receives a check.
		/// </summary>
		private void CheckWindowsListItem(BarItem bi)
		{
			IEnumerator en = pbWindows.Items.GetEnumerator();
			
			while (en.MoveNext())
			{
				if (en.Current is BarItem)
				{
					BarItem winItem = en.Current as BarItem;
					if ((winItem.Text != "Restore &Layout")
						&& (winItem != bi)							//So it doesn't get checked twice and on/off again
						&& (winItem.Checked==true)) 
					{
						winItem.Checked = false;
					}
				}
			}
	
			if (bi.Text != "&Close All Features")
			{
				bi.Checked = true;
			}
		}	
	
		/// <summary>
		/// Fills Feature Explorer with list of features
		/// </summary>
		private void populateFeatureList()
		{						
			// Builds the Feature Explorer tree and the Features menu in passes. First it collects
			// the distinct non-empty group names and adds them in alphabetical order; then it
			// attaches every feature under its group. Features with an empty group appear in
			// neither place. The tree sorts itself through its Sorted setting, while the menu
			// keeps its order through InsertMenuItems.
			bool featureGroupExists = false;
			int imageIndex = 0;
			ArrayList fgroups;
			FeatureInfo fi;		
			fgroups = new ArrayList();

			//All parent nodes (feature groups) in Featuer Explorer
			foreach (string feature in HDTFeatures.featureList.Keys) 
			{				
				fi = (FeatureInfo)HDTFeatures.featureList[feature];					
				
				foreach (TreeNode fg in tvFeatureList.Nodes)
				{
					if (fg.Text.Equals(fi.featureGroup))
					{
						featureGroupExists = true;
						break;
					}
				}
				
				if (featureGroupExists == true) 
				{
					featureGroupExists = false;	//Reset for next iteration
				}
				else if (fi.featureGroup.Equals("") == false)
				{				
					// LastIndexOf keeps a group from being added twice when several features share
					// it.
					if (fgroups.LastIndexOf(fi.featureGroup) == -1)
					{
						fgroups.Add(fi.featureGroup);
					}
				}
			}
			
			//Sort parent nodes (feature groups) by alphabetical order
			fgroups.Sort();
			
			//All parent tree nodes (feature groups)
			foreach (string fg in fgroups)
			{													
                // Each group becomes both a tree root and a Features submenu with the same text.
                // The later passes match fi.featureGroup against that text.
                tvFeatureList.Nodes.Add(fg);

                ParentBarItem pbiFeatureGroup = new ParentBarItem(fg);
			
				mainFrameBarManager1.Items.Add(pbiFeatureGroup);
				pbFeatures.Items.Add(pbiFeatureGroup);
				imageIndex++;
			}

			//All child nodes (features) in Feature Explorer
			foreach (TreeNode treeNode in tvFeatureList.Nodes)
			{				
				foreach (string feature in HDTFeatures.featureList.Keys) 
				{
					fi = (FeatureInfo)HDTFeatures.featureList[feature];

					if (treeNode.Text.Equals(fi.featureGroup))
					{						
						//Add child node
						TreeNode tn = new TreeNode(feature, fi.imageIndex, fi.imageIndex);
                        // Leaf nodes use the feature's image index for both the normal and the
                        // selected state.
                        treeNode.Nodes.Add(tn);
					}
				}
			}
			
			//All child bar items (features) in the Feature menu
			foreach (ParentBarItem pbFeatureGroup in pbFeatures.Items)
			{
				foreach (string feature in HDTFeatures.featureList.Keys) 
				{
					fi = (FeatureInfo)HDTFeatures.featureList[feature];					
					
					if (pbFeatureGroup.Text.Equals(fi.featureGroup))
					{
						// Feature menu items are titled with the feature name, which
						// biFeature_Click passes to CreateNewFeature.
						BarItem biFeature = new BarItem(feature);
						biFeature.Click += new System.EventHandler(this.biFeature_Click);
						
						mainFrameBarManager1.Items.Add(biFeature);
						
						biFeature.ImageList = ilFeatures;
						biFeature.ImageIndex = fi.imageIndex;
						
						InsertMenuItems(pbFeatureGroup, biFeature);
					}
				}
			}			
		}

		/// <summary>
		/// Finds the new item's position by sorting the existing texts together with the new one,
		/// then inserts it there. Example: existing Alpha and Gamma plus Beta sorts Beta to index
		/// 1, between them. For a duplicate text, IndexOf finds the first match, so the new item
		/// goes before the existing one.
		/// </summary>
		private void InsertMenuItems(ParentBarItem pb, BarItem biInsert)
		{
			ArrayList ar = new ArrayList();
			
			foreach (BarItem bi in pb.Items) 
			{
				ar.Add(bi.Text);
			}
			
			ar.Add(biInsert.Text);

			ar.Sort();
			int index = 0;			
			index = ar.IndexOf(biInsert.Text, 0);			
			if (index != -1)
			{
				pb.Items.Insert(index, biInsert);				
			}
		}

		/// <summary>
		/// Fills Favorites Menu with list of layouts in FavoriteLayout folder
		/// </summary>
		private void populateFavoritesView()
		{			
			try
			{
				// Lists each .hdtcfg file in the FavoriteLayouts folder under the startup path
				// that deserializes to FrmMainData, keeping its full path in ID for
				// biFavorite_Click. Subfolders become submenus, filled recursively. A missing
				// folder is ignored silently, and other errors are logged.
				DirectoryInfo diStartDir = new DirectoryInfo(Application.StartupPath + "\\FavoriteLayouts\\");
				FileInfo[] fiList;
				DirectoryInfo[] diList;
						
				fiList = diStartDir.GetFiles();
				diList = diStartDir.GetDirectories();

				//All child bar items (layouts / files) in Favorites View menu
				for(int i=0; i<fiList.Length; i++)
				{
					string fileName = fiList[i].ToString();
					if (fileName.EndsWith(".hdtcfg"))
					{
                        // Each candidate file is opened and its MainFormData read, so only files
                        // that really hold a layout are listed.
                        FileStream fs = new FileStream(Application.StartupPath + "\\FavoriteLayouts\\" + fileName, FileMode.Open, FileAccess.Read);
						AppStateSerializer ss = new AppStateSerializer(SerializeMode.BinaryFmtStream,fs);
						object fd = ss.DeserializeObject("MainFormData");
						if(fd is FrmMainData)
						{							
							TreeNode node = new TreeNode(fileName);
							
							BarItem biFavorite = new BarItem(fileName);
							biFavorite.ID = fiList[i].FullName;
							biFavorite.Click += new System.EventHandler(this.biFavorite_Click);
						
							mainFrameBarManager1.Items.Add(biFavorite);
							pbFavoriteLayouts.Items.Add(biFavorite);
						}
						fs.Close();
					}
				}												

				//All child bar items (directories) in Favorites View menu
				for (int i=0; i<diList.Length; i++)
				{
					ParentBarItem pbChildParent = new ParentBarItem(diList[i].Name);

					mainFrameBarManager1.Items.Add(pbChildParent);
					pbFavoriteLayouts.Items.Add(pbChildParent);

					string newPath = diList[i].FullName;
					
					populateFavoritesViewFromPath(newPath, pbChildParent);									
				}						
			}
            catch (Exception exc)
			{
                if (!(exc is DirectoryNotFoundException))
                { 
                    Logger.log.Error(exc.ToString());
                }
			}
		}

		/// <summary>
		/// Same listing for one subfolder, attaching files and nested folders under pbiParent. An
		/// error here goes only to the console and ends the listing of this folder. Nested folders
		/// already visited keep their items.
		/// </summary>
		private void populateFavoritesViewFromPath(string path, ParentBarItem pbiParent)
		{			
			try
			{
				DirectoryInfo diStartDir = new DirectoryInfo(path);
				FileInfo[] fiList;
				DirectoryInfo[] diList;
						
				fiList = diStartDir.GetFiles();
				diList = diStartDir.GetDirectories();
						
				//All child bar items (layouts / files) in Favorites View menu
				for(int i=0; i<fiList.Length; i++)
				{
					string fileName = fiList[i].ToString();
					if (fileName.EndsWith(".hdtcfg"))
					{
						FileStream fs = new FileStream(path + "\\" + fileName, FileMode.Open, FileAccess.Read);
						AppStateSerializer ss = new AppStateSerializer(SerializeMode.BinaryFmtStream,fs);
						object fd = ss.DeserializeObject("MainFormData");
						if(fd is FrmMainData)
						{							
							TreeNode node = new TreeNode(fileName);

							BarItem biFavorite = new BarItem(fileName);
							biFavorite.ID = fiList[i].FullName;
                            biFavorite.Click += new System.EventHandler(this.biFavorite_Click);
						
							mainFrameBarManager1.Items.Add(biFavorite);
							pbiParent.Items.Add(biFavorite);
						}
						fs.Close();
					}
				}
						
				//All child bar items (directories) in Favorites View menu
				for (int i=0; i<diList.Length; i++)
				{
					ParentBarItem pbChildParent = new ParentBarItem(diList[i].Name);

                    mainFrameBarManager1.Items.Add(pbChildParent);
                    pbiParent.Items.Add(pbChildParent);

					string newPath = diList[i].FullName;
					
					populateFavoritesViewFromPath(newPath, pbChildParent);									
				}						
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc.ToString());
			}
		}

		/// <summary>
		/// Sets FrmMainData form attributes
		/// </summary>
		private void SetFrmMainData(FrmMainData fd, bool saveFeatureData)
		{
			//remove all forms from the dockingManager control collection
			System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
			
			//create temp list
			ArrayList tempControlList = new ArrayList();
			
			// The docked controls are copied into a list before any are closed, because closing a
			// form changes the docking manager's collection.
			while (myEnumerator.MoveNext())
			{
				tempControlList.Add(myEnumerator.Current);
			}
			
			foreach (Control ctrl in tempControlList)
			{
				//close all instances of each feature
				if (ctrl is Form)
				{
                    Form formFeature = ctrl as Form;

					// Docking is disabled before Close, matching the other close paths.
					dockingManager.SetEnableDocking(ctrl, false);
                    formFeature.Close();
				}
			}

			//Create new formObject and restore container controls
			foreach(FormDataObject formData in fd.featureForms)
			{
                // Null entries in the saved list are skipped.
                if (formData != null)
                {
                    // Passing the saved formName makes the restored window keep its saved title.
                    Form featureForm = CreateFeatureForm(formData.feature, formData.formName, true);

                    // A restored console is remembered so that ShowScriptConsole and the console
                    // toolbar commands act on it.
                    if (featureForm.Name == "Script Console")
                    {
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = featureForm;
                    }

                    // Only when saveFeatureData is true does the saved FormData replace the data
                    // the new form created for itself.
                    if (saveFeatureData)
                    {
                        (featureForm as IHDTForm).FormData = formData;
                    }

                    // Restored forms are docked at the right with zero size. LoadLayout calls
                    // LoadDockState after this method returns.
                    dockingManager.DockControl(featureForm, this, DockingStyle.Right, 0);
                    dockingManager.SetDockIcon(featureForm, (int)featureForm.Tag);
                }			
			
			}
		}

	
		/// <summary>
		/// Generates FrmMainData form attributes
		/// </summary>
		private FrmMainData GetFrmMainData(bool loadFeatureData)
		{
			// Captures the window position and size, plus one entry per docked IHDTForm that has
			// FormData. When loadFeatureData is true, the live FormData is stored after its
			// formName is synced to the window name. Otherwise a new FormDataObject holding only
			// the feature and formName is stored, so the layout reopens empty features.
			FrmMainData fd = new FrmMainData();

			fd.posx = Location.X;
			fd.posy = Location.Y;
			fd.height = Height;
			fd.width = Width;
		
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
			while ( myEnumerator.MoveNext() )
			{
				
                if (myEnumerator.Current is IHDTForm && (myEnumerator.Current as IHDTForm).FormData != null)
				{
                    // Building the data also marks a docked console as open and remembered.
                    if ((myEnumerator.Current as Form).Name == "Script Console")
                    {
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = myEnumerator.Current as Form;
                    }

                    if (loadFeatureData)
                    {
                        (myEnumerator.Current as IHDTForm).FormData.formName = (myEnumerator.Current as Form).Name;
                        fd.featureForms.Add((myEnumerator.Current as IHDTForm).FormData);
                    }
                    else 
                    {
                        FormDataObject o = new FormDataObject((myEnumerator.Current as IHDTForm).FormData.feature, (myEnumerator.Current as IHDTForm).FormData.formName);
                        fd.featureForms.Add(o);
                    }
				}
			}
			return fd;
		}


        /// <summary>
        /// Clears the unique-name registry, then renames each form whose text still contains its
        /// feature name, in docking order. The new name is applied to the dock label, Text, Name
        /// and the parent's Text. User-renamed forms and the script console keep their names.
        /// </summary>
        private void RenameFeatures()
        {
            System.Collections.IEnumerator enumerator = dockingManager.Controls;

            //create temp list
            ArrayList tempControlList = new ArrayList();

            //Unique names
            FormUtilities.ResetUniqueHash();

            while (enumerator.MoveNext())
            {
                tempControlList.Add(enumerator.Current);
            }

            //Rename
            foreach (Control ctrl in tempControlList)
            {
                if (ctrl is Form 
                    && (ctrl is IHDTForm) 
                    && ((IHDTForm)ctrl).FormData != null 
                    && ((IHDTForm)ctrl).FormData.feature.Equals(FeatureNames.ScriptConsoleForm) == false 
                    && ctrl.Text.IndexOf(((IHDTForm)ctrl).FormData.feature) != -1)                    
                {
                    string newFormName = FormUtilities.GetUniqueName(((IHDTForm)ctrl).FormData.feature);
                    dockingManager.SetDockLabel(ctrl, newFormName);
					ctrl.Text = newFormName;
					ctrl.Name = newFormName;
					ctrl.Parent.Text = newFormName;
                }
            }            
        }

        /// <summary>
        /// Retitles every Windows menu entry whose text matches. Call it with the old text, before
        /// the form's Text changes.
        /// </summary>
        private void RenameWindowsListEntry(string featureTabName, string newname)
        {
            ArrayList tempList = new ArrayList();
            IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is BarItem)
                {
                    tempList.Add(myEnumerator.Current as BarItem);
                }
            }

            foreach (BarItem bi in tempList)
            {
                if (bi.Text == featureTabName)
                {
                    bi.Text = newname;
                }
            }
        }


		/// <summary>
		/// Favorite items hold the layout's full path in ID.
		/// </summary>
		private void biFavorite_Click(object sender, System.EventArgs e)
		{
			LoadLayout((sender as BarItem).ID, true);
		}

		private void biScriptConsole_Click(object sender, System.EventArgs e)
		{
			ShowScriptConsole();
		}

		/// <summary>
		/// Toggles the console. If it is hidden, it creates and docks a new console at the bottom,
		/// 150 high, or re-docks the remembered one. If it is shown, it disables docking of the
		/// remembered console, or, when none is remembered, finds a docked form named Script
		/// Console and closes it.
		/// </summary>
		private void ShowScriptConsole()
		{
			if (ToggleScriptConsole == false)
			{				
                if (m_scriptConsoleForm == null)
                {
                    Form formScriptConsole = CreateFeatureForm(FeatureNames.ScriptConsoleForm, FeatureNames.ScriptConsoleForm, true);

                    if (formScriptConsole != null)
                    {
                        FeatureInfo fi = (FeatureInfo)HDTFeatures.featureList[FeatureNames.ScriptConsoleForm];
                        dockingManager.DockControl(formScriptConsole, this, DockingStyle.Bottom, 150);
                        dockingManager.SetDockIcon(formScriptConsole, fi.imageIndex);
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = formScriptConsole;
                    }
                }
                else
                {
                    FeatureInfo fi = (FeatureInfo)HDTFeatures.featureList[FeatureNames.ScriptConsoleForm];
                    dockingManager.DockControl(m_scriptConsoleForm, this, DockingStyle.Bottom, 150);
                    dockingManager.SetDockIcon(m_scriptConsoleForm, fi.imageIndex);
                    ToggleScriptConsole = true;
                }
			}
			else
			{
                if (m_scriptConsoleForm == null)
                {
                    System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

                    while (myEnumerator.MoveNext())
                    {
                        if ((myEnumerator.Current is IHDTForm)
                            && ((IHDTForm)myEnumerator.Current).FormData != null
                            && ((myEnumerator.Current as Form).Name == "Script Console"))
                        {
                            dockingManager.SetEnableDocking(myEnumerator.Current as Form, false);
                            ToggleScriptConsole = false;
                            (myEnumerator.Current as Form).Close();
                            break;
                        }
                    }
                }
                else
                {
                    dockingManager.SetEnableDocking(m_scriptConsoleForm, false);
                    ToggleScriptConsole = false;
                }
			}
		}

        private int GetStatusInfoDockHeight(StatusInfoControl statusInfo)
        {
            // 42 plus one RowHeight per row, capped at three rows. With RowHeight 20, two rows
            // give 82, and five rows give 142, which is capped to 102.
            int height = 42;
            height += statusInfo.RowHeight * statusInfo.RowCount;
            if (height >  42 + statusInfo.RowHeight * 3)
            {
                height = 42 + statusInfo.RowHeight * 3;
            }
            return height;
        }


        /// <summary>
        /// The capability check is repeated here because the item also has a keyboard shortcut,
        /// even though pbFile_BeforePopup disables it.
        /// </summary>
        private void biSave_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            if (form != null && (form  is IHDTSaveable ))
            {
                (form as IHDTSaveable).SaveForm();
            }
        }

        private void biSaveAs_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            if (form != null && (form is IHDTSaveable ))
            {
                (form as IHDTSaveable).SaveFormAs();
            }
        }	

        /// <summary>
        /// Prefers the active control of the active MDI child, then falls back to the docking
        /// manager's active control. Returns null when neither is an IHDTForm.
        /// </summary>
        private IHDTForm GetActiveFeature()
        {
            IHDTForm form = null;

            if (this.ActiveMdiChild != null && this.ActiveMdiChild.ActiveControl is IHDTForm)
            {
                form = (this.ActiveMdiChild.ActiveControl as IHDTForm);
            }

            if (form == null && dockingManager.ActiveControl is IHDTForm)
            {
                form = (dockingManager.ActiveControl as IHDTForm);
            }
            return form;        
        }

        /// <summary>
        /// Returns every docked IHDTForm, including the script console, in docking-manager order.
        /// </summary>
        public ArrayList GetFeatures()
        {            
            ArrayList formList = new ArrayList();
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
            
            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is IHDTForm)
                {
                    formList.Add(myEnumerator.Current);
                }
            }
            return formList;
        }

        /// <summary>
        /// Each time the File menu opens, Save, Save As, Rename and Print are reset to generic
        /// disabled entries. They are then enabled and named after the active feature according to
        /// the interfaces it implements. Clearing biRename.Tag makes Rename act on the active
        /// feature rather than on a window picked from a dock context menu.
        /// </summary>
        private void pbFile_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IHDTForm form = GetActiveFeature();

            biSave.Text = "Save";
            biSave.Enabled = false;
            biSaveAs.Text = "Save As...";
            biSaveAs.Enabled = false;
            biRename.Text = "Re&name...";
            biRename.Enabled = false;
            biRename.Tag = null;

            biPrint.Text = "Print";
            biPrint.Enabled = false;
            biPrintPreview.Enabled = false;

            if (form != null)
            {
                biRename.Text = "Re&name " + form.FormData.formName;
                biRename.Enabled = true;
                if (form is IHDTSaveable && (form as IHDTSaveable).SaveEnabled())
                {
                    biSave.Text = "Save " + form.FormData.formName;
                    biSave.Enabled = true;
                }
                if (form is IHDTSaveable && (form as IHDTSaveable).SaveAsEnabled())
                {
                    biSaveAs.Text = "Save " + form.FormData.formName + " As...";
                    biSaveAs.Enabled = true;
                }
                if (form is IHDTPrintable)
                {
                    biPrint.Enabled = true;
                    biPrintPreview.Enabled = true;
                    biPrint.Text = "Print " + form.FormData.formName;
                }
            }
        }

        /// <summary>
        /// Opens a single saved feature file. A FormDataObject becomes a new docked MDI feature
        /// holding that data under a fresh unique name. A failure to create or fill the form shows
        /// the invalid-file message.
        /// </summary>
        private void biOpen_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                object infile = FormUtilities.LoadFormData(dlg.FileName);
                if (infile is FormDataObject)
                {
                    try
                    {
                        FormDataObject fd = infile as FormDataObject;
                        Form formFeature = CreateFeatureForm(fd.feature, "", true);
                        (formFeature as IHDTForm).FormData = fd;
                        dockingManager.DockControl(formFeature, this, DockingStyle.Right, 0);
                        dockingManager.SetDockIcon(formFeature, (int)formFeature.Tag);
                        dockingManager.SetAsMDIChild(formFeature, true);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Not a valid HDT Feature Save File.", "HDT File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);                        
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid HDT Feature Save File.", "HDT File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Prints only after the user confirms the print dialog. A feature that returns no document
        /// does nothing.
        /// </summary>
        private void biPrint_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            if (form != null && form is IHDTPrintable)
            {
                PrintDocument pd = (form as IHDTPrintable).GetPrintDocument();
                if (pd != null)
                {
                    PrintDialog printDialog = new PrintDialog();
                    printDialog.Document = pd;
                    if (printDialog.ShowDialog()== DialogResult.OK)
                    {
                        pd.Print();
                    }
                }
            }
        }



		/// <summary>
		/// Draws a border around an empty rectangle inside a try. After the first exception
		/// ForceDivByZeroExc stays true, and later paints skip the call.
		/// </summary>
		private void FrmMain_Paint(object sender, PaintEventArgs e)
		{
			if (ForceDivByZeroExc == false)
			{
				Rectangle r = new Rectangle(0, 0, 0, 0);				
				try
				{
					ControlPaint.DrawBorder(e.Graphics, r, BackColor, 1, ButtonBorderStyle.None, 
						Color.Black, 1, ButtonBorderStyle.None, 
						Color.Black, 1, ButtonBorderStyle.None, 
						Color.Black, 1, ButtonBorderStyle.Outset);
				}
				catch (Exception exc)
				{
					ForceDivByZeroExc = true;
					Logger.log.Info(exc.ToString());
				}
			}
		}	



		
		/// <summary>
		/// An HDT-off event that carries a Core is logged as an error. In every case DBReady is
		/// re-read for all CPUs.
		/// </summary>
		private void jtagLib_OnHDTOff(Object sender, JTagArgs e)
		{
			if (e.Core != null)
				Logger.log.Error("Someone has called HDTOff on an individual core.THIS IS NOT CORRECT");
			JTagOperation.IsDBReadyAssertedAll(true);
		}



		
		/// <summary>
		/// Decides whether to poll. The toolbar toggle, or PollDBReady set through IPollDBReady,
		/// forces polling; otherwise the active feature's own PollDBReady decides.
		/// </summary>
		private void OnDBReadyAssertedAll(DBReadyState dbReadyState)
		{
			bool pollDBReady = false;
			
			if (biPollDBReady.Checked || m_pollDBReady)
			{
				pollDBReady = true;
			}
			else		//Check if current form wants us to poll
			{		
				IHDTForm activeForm = GetActiveFeature();
				
				if (activeForm is IPollDBReady) 
				{	
					pollDBReady = (activeForm as IPollDBReady).PollDBReady;
				}
			}
			
			//Fire progress meter only when it's ready
			if (pollDBReady && dbReadyState == DBReadyState.ALL_HIGH)
			{
				// While the modal polling dialog runs, this handler is unhooked so DBReady changes
				// cannot open a second dialog. It is re-added at the end of the list afterwards.
				Application.DoEvents();
				JTagOperation.RemoveDBReadyChangedDelegate(m_OnDBReadyAssertedAll);
				FrmPollingDBRdy PollingDBRdy = new FrmPollingDBRdy();
				DialogResult answer = PollingDBRdy.StartPolling();
				// Cancelling the poll also turns the toolbar toggle off.
				if (answer == DialogResult.Cancel)
				{
					biPollDBReady.Checked = false;
				}
				JTagOperation.AddDBReadyChangedDelegateToEnd(m_OnDBReadyAssertedAll);
			}
		}
		
		
		#region IPollDBReady Members
		
		/// <summary>
		/// Set by callers through IPollDBReady to force polling regardless of the toolbar button.
		/// </summary>
		public bool PollDBReady
		{
			get { return m_pollDBReady; }
			set {m_pollDBReady = value; }
		}
		
		public bool PollDBReadyButtonChecked 
		{
			get { return biPollDBReady.Checked;}
			set { biPollDBReady.Checked = value; }
		}
		#endregion IPollDBReady Members
		
		#region Command menu functions
		
		/// <summary>
		/// Like most commands below, this acts on all CPUs through JTagOperation.
		/// </summary>
		private void biHDTOn_Click(object sender, System.EventArgs e)
		{
			JTagOperation.EnterHDTDebugModeAll();
		}

		private void biHDTOff_Click(object sender, System.EventArgs e)
		{	
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
		}

		private void biExitrIP_Click(object sender, System.EventArgs e)
		{
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
		}

		private void biExitHDTResume_Click(object sender, System.EventArgs e)
		{
			// we need to set the single step bit before we do this,
			// so that the debugger breaks at the first instruction
			Platform platform = Platform.Current;
			foreach (Node node in platform.NodeList)
			{
				foreach (Core core in node.Cores)
				{
					//set bit 16 (ss: single-step trap flag) of debug status
					Register.SetBits(core.RegisterArray.RegByID("10000000008"), 65536);
				}
			}

			// The resume is sent only after every core's register has been updated.
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
		}

		private void biHDTReset_Click(object sender, System.EventArgs e)
		{
			// Reset, INIT, SMI, RSM and Reset TAP ask for OK first. Cancel sends nothing to the
			// target.
			if (MessageBox.Show("Resume Operation at Hardware Reset?",
				"HDT Reset Confirmation",
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_RESET);
			}
		}
		
		private void biHDTInit_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Resume Operation at INIT?",
				"HDT Init Confirmation",
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_INIT);
			}
		}

		private void biHDTSMI_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Resume Operation with SMI?",
				"HDT SMI Confirmation",
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_SMI);
			}
		}

		private void biHDTRSM_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Resume Operation with RSM?",
				"HDT RSM Confirmation",
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_RSM);
			}
		}
	
		/// <summary>
		/// Toggles the button and copies its state into JTagOperation. The tooltip says the flag is
		/// applied when operation resumes.
		/// </summary>
		private void biLBR1_Click(object sender, System.EventArgs e)
		{
			biLBR1.Checked = ! biLBR1.Checked;
			JTagOperation.DebugCtlMSR_LBR1 = biLBR1.Checked;
		}

        private void biBPS0_Click(object sender, System.EventArgs e)
        {
            biBPS0.Checked = !biBPS0.Checked;
            JTagOperation.ResetBPStatus = biBPS0.Checked;
        }

		private void biDisableBIST_Click(object sender, System.EventArgs e)
		{
			biDisableBIST.Checked = ! biDisableBIST.Checked;
			JTagOperation.DisableBISTFlag = biDisableBIST.Checked;
			
		}		

		private void biSingleStep_Click(object sender, System.EventArgs e)
		{
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
		}

        /// <summary>
        /// Steps whichever drop-down item is checked. An item tagged with a Core steps that core's
        /// mask, and the untagged All item steps all CPUs. SetupSingleStepCore keeps a single item
        /// checked.
        /// </summary>
        private void SingleStepCoreClick(object sender, System.EventArgs e)
		{
			foreach( BarItem core_bi in biNodeCoreSingleStep.Items )
			{
				if( core_bi.Checked )
				{
                    if (core_bi.Tag is Core )
                    {
                        JTagOperation.MiscFunction((core_bi.Tag as Core).CoreMask, MISC_FUNCTION.SINGLE_STEP);
                    }
                    else
                    {
                        JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
                    }
                    
				}
			}
		}

        /// <summary>
        /// Radio-style selection: clears every drop-down check, checks the clicked item and names
        /// it in the button tooltip. It does not step anything.
        /// </summary>
        private void SetupSingleStepCore(object sender, System.EventArgs e)
		{
			foreach( BarItem core_bi in biNodeCoreSingleStep.Items )
			{
				core_bi.Checked = false;
			}
			(sender as BarItem).Checked = true;
			biNodeCoreSingleStep.Tooltip = "Single Step " + (sender as BarItem).Text;
		}

        /// <summary>
        /// Sets three register bits on each core of every node, then single-steps all CPUs.
        /// </summary>
        private void biStepTransfer_Click(object sender, System.EventArgs e)
		{
			Platform platform = Platform.Current;
			foreach (Node node in platform.NodeList)
			{
				foreach (Core core in node.Cores)
				{
					// sets branch trace msr bit.
					Register.SetBits(core.RegisterArray.RegByID("300000001D9"), 2);
                    //set bit 8 of debug status
                    Register.SetBits(core.RegisterArray.RegByID("10000000008"), 256);
					// set nbpmc0 ctr en bit
					Register.SetBits(core.RegisterArray.RegByID("300C001100A"), 1);
				}
			}
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
		}

        private void biFlushCache_Click(object sender, System.EventArgs e)
		{	
			JTagOperation.MiscFunction( JTagLib.Current.AllCPUs, MISC_FUNCTION.WBINVD);		
		}

		private void biFlushTLB_Click(object sender, System.EventArgs e)
		{
			JTagOperation.MiscFunction( JTagLib.Current.AllCPUs, MISC_FUNCTION.FLUSH_TLB);
		}

        private void biResetTAP_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Reset Target TAP?",
				"Reset TAP Confirmation", 
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				JTagOperation.ResetTAP();
			}
		}

		private void biDBReqAssert_Click(object sender, System.EventArgs e)
		{
			JTagOperation.AssertDBReqAll(true);
		}

		private void biDBReqDeAssert_Click(object sender, System.EventArgs e)
		{
			JTagOperation.AssertDBReqAll(false);
		}

		/// <summary>
		/// Asserting and then deasserting at once pulses DBReq on all CPUs.
		/// </summary>
		private void biToggleDBReq_Click(object sender, System.EventArgs e)
		{
			JTagOperation.AssertDBReqAll(true);
			JTagOperation.AssertDBReqAll(false);
		}

		private void biDBReady_Click(object sender, System.EventArgs e)
		{
			JTagOperation.IsDBReadyAssertedAll();
		}

		/// <summary>
		/// Turning the toggle on while DBReady is not asserted on all CPUs starts polling right
		/// away, by calling the handler with ALL_HIGH.
		/// </summary>
		private void biPollDBReady_Click(object sender, System.EventArgs e)
		{
			biPollDBReady.Checked = ! biPollDBReady.Checked;
			if (biPollDBReady.Checked && ! JTagOperation.IsDBReadyAssertedAll())
			{
				OnDBReadyAssertedAll(DBReadyState.ALL_HIGH);
			}
		}

		#endregion Command menu functions
		
		#region Miscellaneous menu functions

        /// <summary>
        /// Runs ReadClickAction on each docked feature form whose controller has refresh enabled.
        /// </summary>
        private void biRefreshAll_Click(object sender, System.EventArgs e)
		{
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;							
            while ( myEnumerator.MoveNext() )
            {
                if ( (myEnumerator.Current is Form)
                        && (myEnumerator.Current is IHDTFeatureController)
                        && (((IHDTFeatureController)myEnumerator.Current).HDTFeatureController.RefreshEnabled))
                {									
                    ((IHDTFeatureController)myEnumerator.Current).HDTFeatureController.ReadClickAction();
                }
            }
		}
		
		private void biPrintPreview_Click(object sender, System.EventArgs e)
		{
            IHDTForm form = GetActiveFeature();
            try
            {
                if (form != null && form is IHDTPrintable)
                {
                    PrintDocument pd = (form as IHDTPrintable).GetPrintDocument();
                    if (pd != null)
                    {
                        PrintPreviewDialog previewDialog = new PrintPreviewDialog();
                        previewDialog.Document = pd;
                        previewDialog.ShowDialog();	
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "An error occurred attempting to preview the feature - " + exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.log.Warn(exc.ToString());
            }          
		}

        /// <summary>
        /// Flips the Status Info dock visibility. m_statusInfo must already exist, and FrmMain_Load
        /// creates it.
        /// </summary>
        private void biStatusInfo_Click(object sender, EventArgs e)
        {
            if (dockingManager.GetDockVisibility(m_statusInfo))
            {
                dockingManager.SetDockVisibility(m_statusInfo, false);
            }
            else
            {
                dockingManager.SetDockVisibility(m_statusInfo, true);
            }
        }

        private void barItemHelp_About_Click(object sender, EventArgs e)
        {
            FrmAboutDlgWnd about = new FrmAboutDlgWnd();
            about.ShowDialog();
        }

        /// <summary>
        /// The help file is expected next to the executable. If the shell cannot open it, its path
        /// is shown so it can be opened by hand.
        /// </summary>
        private void biHelp_Contents_Click(object sender, EventArgs e)
        {
            string path = Application.StartupPath + "\\HDT6.chm";
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception)
            {
                MessageBox.Show("HDT was unable to open the document." +
                   System.Environment.NewLine +
                   "To manually open the document please navigate to: " +
                   System.Environment.NewLine +
                   path, "Error",
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        } //end Help->Contents
        #endregion Miscellaneous menu functions

        /// <summary>
        /// Hides the docking menu's Hide entry, since a hidden feature would be closed by
        /// dockingManager_DockVisibilityChanged. For non-console features it also inserts Rename at
        /// position 3, with a separator, once per menu.
        /// </summary>
        private void dockingManager_DockContextMenu(object sender, DockContextMenuEventArgs arg)
        {
            foreach (BarItem bi in arg.ContextMenu.ParentBarItem.Items)
            {
                if (bi.Text == "&Hide")
                {
                    bi.Visible = false;
                }
            }
            if (arg.Owner is IHDTForm && (arg.Owner as IHDTForm).FormData != null && (arg.Owner as IHDTForm).FormData.feature.Equals(FeatureNames.ScriptConsoleForm) == false)
            {
                biRename.Text = "Re&name " + (arg.Owner as IHDTForm).FormData.formName;
                biRename.Enabled = true;
                // Tag records the right-clicked window's text, so biRename_Click renames that
                // window rather than the active one.
                biRename.Tag = arg.Owner.Text;
                if (arg.ContextMenu.ParentBarItem.Items.Contains(biRename) == false)
                {
                    arg.ContextMenu.ParentBarItem.Items.Insert(3, biRename);
                    arg.ContextMenu.ParentBarItem.SeparatorIndices.Add(3);
                }
            }
        }

        /// <summary>
        /// Renames the window recorded in Tag by the dock context menu, or otherwise the active
        /// feature. The script console is never renamed. The new name goes to the dock label, the
        /// Windows menu entry, the form's Text and Name, and its parent's Name and Text.
        /// </summary>
        private void biRename_Click(object sender, System.EventArgs e)
        {
            IHDTForm activeForm = null;
            if (biRename.Tag != null && (string)biRename.Tag != string.Empty)
            {
                activeForm = (IHDTForm)GetFeatureWindow((string)biRename.Tag);
            }
            else
            {
                activeForm = this.GetActiveFeature();
            }

            if (activeForm != null &&
                activeForm.FormData != null &&
                activeForm.FormData.feature.Equals(FeatureNames.ScriptConsoleForm) == false)
            {
                FrmRename rename = new FrmRename((activeForm as Form).Text);
                if (rename.ShowDialog() == DialogResult.OK)
                {
                    dockingManager.SetDockLabel(activeForm as Form, rename.NewFeatureName);
                    // The Windows menu entry is found by the old Text, so this must run before
                    // Text is overwritten below.
                    RenameWindowsListEntry((activeForm as Form).Text, rename.NewFeatureName);

                    (activeForm as Form).Text = rename.NewFeatureName;
                    (activeForm as Form).Name = rename.NewFeatureName;
                    (activeForm as Form).Parent.Name = rename.NewFeatureName;
                    (activeForm as Form).Parent.Text = rename.NewFeatureName;
                }
            }
            // Cleared so that a later Rename from the File menu or F2 targets the active feature
            // again.
            biRename.Tag = null;
        }

        private void biNewHorizontalTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.CreateNewHorizontalGroup();
        }

        private void biNewVerticalTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.CreateNewVerticalGroup();
        }

        private void biMoveToPrevTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.MoveToPreviousTabGroup();
        }

        private void biMoveToNextTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.MoveToNextTabGroup();
        }

        private void biCloseAllFeatures_Click(object sender, System.EventArgs e)
        {
            CloseAllFeatures();
        }

        private void CloseAllFeatures()
        {
            // Create enumerator of all items in controls
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            /*
             *  I created a temporary list to store the items in controls because I need to persiste the order in controls.
             *  Otherwise if the main feature window is removed, the order of items in controls will change.  For example 
             *      I open a scriptConsole, then a PerfCounter and finally a snp windows.  The order of the controls is:
             *      dockingManager.Control[0] = ScriptConsole, [1] = Perf, [2] = snp.  When I restore the layout, upon closing
             *      the form, the Perf form will be removed, and the order of controls will change to [0]=ScriptConsole, [1] = snp.
             *      snp and PerfCounter will be swapped and only the first two forms will be restored.  That is why I create a temp
             *      variable to hold the controls, ensuring that their order is persisted.
             */
            ArrayList tempList = new ArrayList();
            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is Form &&
                    ((IHDTForm)myEnumerator.Current).FormData.feature.Equals(FeatureNames.ScriptConsoleForm) == false)
                {
                    tempList.Add(myEnumerator.Current as Form);
                }
            }
            // Each form leaves the Windows menu before it is closed. The script console was
            // excluded above and stays open.
            foreach (Form form in tempList)
            {
                dockingManager.SetEnableDocking(form, false);
                RemoveFromWindowsList(form.Text);
                form.Close();
            }

            GC.Collect();
        }

        /// <summary>
        /// Only flips the option. WndProc reads it when the window closes.
        /// </summary>
        private void biRestoreLayout_Click(object sender, System.EventArgs e)
        {
            biRestoreLayout.Checked = ! biRestoreLayout.Checked;
        }

        /// <summary>
        /// Shows only the tab-group commands the tabbed manager currently allows, then re-marks the
        /// active feature's entry as current.
        /// </summary>
        private void pbWindows_Popup(object sender, System.EventArgs e)
        {
            biMoveToNextTabGroup.Visible = tabbedMDIManager.CanMoveToNextTabGroup();
            biMoveToPrevTabGroup.Visible = tabbedMDIManager.CanMoveToPreviousTabGroup();
            biNewHorizontalTabGroup.Visible = tabbedMDIManager.CanCreateNewHorizontalGroup();
            biNewVerticalTabGroup.Visible = tabbedMDIManager.CanCreateNewVerticalGroup();

            //Programatically uncheck all items other than the new activated window.
            IHDTForm activeForm = GetActiveFeature();
            if (activeForm != null)
            {                
                IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();
                ArrayList temporaryList = new ArrayList();
                while (myEnumerator.MoveNext())
                {
                    if (myEnumerator.Current is BarItem)
                    {
                        temporaryList.Add(myEnumerator.Current as BarItem);
                    }
                }
            
                foreach (BarItem bi in temporaryList)
                {
                    if (bi.Text == (activeForm as Form).Text)
                    {
                        CheckWindowsListItem(bi);
                    }
                }               
            }

        }

        private void biConsoleShow_Click(object sender, System.EventArgs e)
        {
            this.ShowScriptConsole();
        }

        /// <summary>
        /// The console toolbar commands do nothing until a console has been created or restored.
        /// </summary>
        private void biConsoleLoad_Click(object sender, System.EventArgs e)
        {
            if (this.m_scriptConsoleForm != null)
            {
                (this.m_scriptConsoleForm as FrmScript).LoadScript();            
            }
        }

        private void biConsoleRun_Click(object sender, System.EventArgs e)
        {
            if (this.m_scriptConsoleForm != null)
            {
                (m_scriptConsoleForm as FrmScript).RunScript();
            }
        }

        private void biConsoleRecOn_Click(object sender, System.EventArgs e)
        {
            if (this.m_scriptConsoleForm != null)
            {
                (this.m_scriptConsoleForm as FrmScript).StartRecording(null, null);
            }
        }

        private void biConsoleRecOff_Click(object sender, System.EventArgs e)
        {
            if (this.m_scriptConsoleForm != null)
            {
                (this.m_scriptConsoleForm as FrmScript).StopRecording(null, null);
            }
        }

        /// <summary>
        /// 0x0010 is the Win32 WM_CLOSE message. Unless startup asked to stop, the layout is saved
        /// to default.hdtcfg when Restore Layout is checked; otherwise an existing default file is
        /// deleted. This runs before base.WndProc, which raises Closing, so the layout is captured
        /// before FrmMain_Closing disposes the docked controls.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0010)
            {
                if (!m_stopApplication)
                {
                    // Relative file names below resolve in the startup folder, where FrmMain_Load
                    // looks for default.hdtcfg.
                    Directory.SetCurrentDirectory(Application.StartupPath);

                    if (biRestoreLayout.Checked)
                    {
                        SaveLayout("default", false);   // now loadFeatureData is false, but this is closing so how does it matter?
                    }
                    else if (File.Exists("default.hdtcfg"))
                    {
                        try
                        {
                            File.Delete("default.hdtcfg");
                        }
                        catch (Exception exc)
                        {
                            Logger.log.Warn(exc.ToString());
                        }					
                    }
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Public entry point that creates and docks a feature with an empty initialization list.
        /// </summary>
        public Form CreateFeature(string featureName, bool show )
        {
            return CreateFeature(featureName, show, new ArrayList());
        }

        /// <summary>
        /// After creation, a form implementing IHDTInitialize receives the objects list. A null
        /// form is returned as it is.
        /// </summary>
        public Form CreateFeature(string featureName, bool show, ArrayList objects) 
        {
            Form frm = CreateNewFeature(featureName, show);
            if ((frm != null) && (frm is IHDTInitialize)) 
            {
                (frm as IHDTInitialize).InitializeForm(objects);
            }
            return frm;
        }

        /// <summary>
        /// Matches the clicked item to a log level by its text and enables that level. The other
        /// items' checks are reset by pbLogging_Popup the next time the menu opens.
        /// </summary>
        private void Logging_Click(object sender, EventArgs e)
        {
            if (sender is BarItem)
            {
                BarItem bi = (sender as BarItem);
                bi.Checked = true;
                if (bi.Text == biOff.Text)
                    Logger.Enable(LogState.OFF);
                
                if (bi.Text == biFatal.Text)
                    Logger.Enable(LogState.FATAL);
                
                if (bi.Text == biError.Text)
                    Logger.Enable(LogState.ERROR);
                
                if (bi.Text == biWarn.Text)
                    Logger.Enable(LogState.WARN);
                
                if (bi.Text == biInfo.Text)
                    Logger.Enable(LogState.INFO);
                
                if (bi.Text == biDebug.Text)
                    Logger.Enable(LogState.DEBUG);
                
                if (bi.Text == biAll.Text)
                    Logger.Enable(LogState.ALL);
            }
        }

        private void pbLogging_Popup(object sender, EventArgs e)
        {
            biOff.Checked = false;
            biFatal.Checked = false;
            biError.Checked = false;
            biWarn.Checked = false;
            biInfo.Checked = false;
            biDebug.Checked = false;
            biAll.Checked = false;
            switch (Logger.EnabledState)
            {
                case LogState.OFF:
                    biOff.Checked = true;
                    break;

                case LogState.FATAL:
                    biFatal.Checked = true;
                    break;

                case LogState.ERROR:
                    biError.Checked = true;
                    break;

                case LogState.WARN:
                    biWarn.Checked = true;
                    break;

                case LogState.INFO:
                    biInfo.Checked = true;
                    break;

                case LogState.DEBUG:
                    biDebug.Checked = true;
                    break;

                case LogState.ALL:
                    biAll.Checked = true;
                    break;

                // A state outside the listed levels falls back to WARN, and the logger is set to
                // match.
                default:
                    biWarn.Checked = true;
                    Logger.Enable(LogState.WARN);
                    break;
            }

        }

        /// <summary>
        /// Only the Properties entry that CreateFeatureForm adds to a feature's context menu is a
        /// MenuItem. From there the active feature's name is passed; the menu-bar Options item
        /// passes an empty name.
        /// </summary>
        private void biOptions_Click(object sender, System.EventArgs e)
        {
            string activeFeature = "";

            if (sender is MenuItem)
            {
                IHDTForm form = GetActiveFeature();
                if (form != null)
                {
                    activeFeature = form.FormData.feature;
                }
            }
            FrmProperty.ShowProperties(activeFeature);
        }

        /// <summary>
        /// Activating the script console puts focus in its script window.
        /// </summary>
        private void dockingManager_DockControlActivated(object sender, DockActivationChangedEventArgs arg)
        {
            if ((arg.Control != null) && (arg.Control is FrmScript))
            {
                (arg.Control as FrmScript).SetFocusOnScriptWindow();
            }
        }




        // feature explorer context menu handling
        private void tvFeatureList_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click selects the node under the cursor. Group nodes clear the context menu,
            // and leaves get a node/core selector built for their feature.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = tvFeatureList.GetNodeAt(e.X, e.Y);
                if (node != null)
                {
                    tvFeatureList.SelectedNode = node;
                    // if this node has children, it is not a leaf node.  need to click on 1 of the children
                    if (node.GetNodeCount(true) > 0 )
                    {
                        tvFeatureList.ContextMenu = null;
                    }
                    else
                    {                        
                        ShowSelectorMenu(node.Text);
                    }
                }
            }
        }

        // creates menu system based on nodes list
        private void ShowSelectorMenu(string feature)
        {
            // The menu is emptied first. On a platform with one node of one core it stays empty,
            // and nothing new is attached.
            m_selectorMenu.MenuItems.Clear();

            int[] nodeList = Platform.Current.CoresPerNode;
            if (nodeList.Length <= 1 && nodeList[0] <= 1)		
            {
                return;
            }

            FeatureInfo fi = (FeatureInfo)(HDTFeatures.featureList[feature]);
            if (fi == null)
            {
                return;
            }
            // CORE_BASED features get one item per node, with per-core entries and All Cores only
            // for nodes that have more than one core, then a final All Nodes. NODE_BASED features
            // get one item per node plus All Node. Any other selector gets no menu. Example: {2,1}
            // gives Node 0 (Core 0, Core 1, All Cores), Node 1 and All Nodes.
            switch (fi.BaseSelector)
            {
                case SelectorType.CORE_BASED:
                    for (int i = 0; i < nodeList.Length; i++)
                    {
                        MenuItem nodeMenuItem = AddMenuItem(m_selectorMenu.MenuItems, "Node " + i);

                        if (nodeList[i] > 1)
                        {
                            for (int j = 0; j < nodeList[i]; j++)
                            {
                                AddMenuItem(nodeMenuItem.MenuItems, "Core " + j);
                            }
                            AddMenuItem(nodeMenuItem.MenuItems, "All Cores");
                        }
                    }
                    AddMenuItem(m_selectorMenu.MenuItems, "All Nodes");

                    this.tvFeatureList.ContextMenu = m_selectorMenu;
                break;

                case SelectorType.NODE_BASED:
                    for (int i = 0; i < nodeList.Length; i++)
                    {
                        AddMenuItem(m_selectorMenu.MenuItems, "Node " + i);
                    }
                    AddMenuItem(m_selectorMenu.MenuItems, "All Node");

                    this.tvFeatureList.ContextMenu = m_selectorMenu;
                break;

                default:
                    tvFeatureList.ContextMenu = null;
                break;
            }
        }

        /// <summary>
        /// Every selector item, including parent node items, sends its clicks to MenuItem_Click.
        /// </summary>
        private MenuItem AddMenuItem(Menu.MenuItemCollection coll, string menuName)
        {
            MenuItem mi = new MenuItem(menuName);
            mi.Click += new EventHandler(this.MenuItem_Click);
            coll.Add(mi);
            return mi;
        }

        /// <summary>
        /// Text containing Node gives the node and leaves core at 0. Text containing Core gives the
        /// core, and the node comes from the parent menu that holds the item. Example: Core 1 under
        /// Node 2 opens node 2, core 1; All Cores under Node 2 gives core -1; All Nodes gives node
        /// -1.
        /// </summary>
        private void MenuItem_Click(object sender, System.EventArgs e)
        {
            if (sender is MenuItem)
            {
                int node = 0;
                int core = 0;
                MenuItem mi = sender as MenuItem;
                if (mi.Text.IndexOf("Node", 0) != -1)
                {
                    node = GetNodeOrCore(mi.Text);
                }
                else if (mi.Text.IndexOf("Core", 0) != -1)
                {
                    // Core items sit only under top-level node items, so scanning the parents of
                    // m_selectorMenu finds the owning node.
                    core = GetNodeOrCore(mi.Text);
                    // find node index
                    foreach (MenuItem menu in this.m_selectorMenu.MenuItems)
                    {
                        if (menu.IsParent)
                        {
                            if (menu.MenuItems.Contains(mi))
                            {
                                node = GetNodeOrCore(menu.Text);
                            }
                        }
                    }
                }

                OpenFeatureForSelectedNodeCore(tvFeatureList.SelectedNode.Text, node, core);
            }
        }
        /// <summary>
        /// Node 3 gives 3 and Core 1 gives 1. Any text with Node or Core that also contains All
        /// gives -1, and text containing neither word gives 0. int.Parse throws if anything other
        /// than a number remains after the prefix is removed.
        /// </summary>
        private int GetNodeOrCore(string val)
        {
            if (val.IndexOf("Node", 0) != -1)
            {
                if (val.IndexOf("All", 0) != -1)
                {
                    return -1;
                }
                else
                {
                    string pattern = "Node ";
                    string target = "";
                    string sValue = val.Replace(pattern, target);
                    int iValue = int.Parse(sValue);
                    return iValue;
                }
            }
            else if (val.IndexOf("Core", 0) != -1)
            {
                if (val.IndexOf("All", 0) != -1)
                {
                    return -1;
                }
                else
                {
                    string pattern = "Core ";
                    string target = "";
                    string sValue = val.Replace(pattern, target);
                    int iValue = int.Parse(sValue);
                    return iValue;
                }
            }
            return 0;
        }
        /// <summary>
        /// Opens one feature window per selected node/core and binds each one through SetNodeCore.
        /// Example for CORE_BASED with {2,2}: node -1 opens (0,0), (0,1), (1,0) and (1,1); node 1,
        /// core -1 opens (1,0) and (1,1); node 1, core 0 opens a single window. NODE_BASED always
        /// uses core 0, and any other selector opens one window at (0,0).
        /// </summary>
        private void OpenFeatureForSelectedNodeCore(string featureName, int node, int core)
        {

            if (featureName == string.Empty)
            {
                return;
            }
            FeatureInfo fi = (FeatureInfo)(HDTFeatures.featureList[featureName]);
            if (fi == null)
            {
                return;
            }

            // create core based selection
            int[] nodeList = Platform.Current.CoresPerNode;
            switch (fi.BaseSelector)
            {
                case SelectorType.CORE_BASED:
                    if (node == -1)
                    {
                        for (int i = 0; i < nodeList.Length; i++)
                        {
                            for (int j = 0; j < nodeList[i]; j++)
                            {
                                Form control = CreateNewFeature(featureName, true);
                                if (control != null && control is IHDTFeatureController)
                                {
                                    (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(i, j);
                                }
                            }
                        }
                    }
                    else if (core == -1)
                    {
                        for (int i = 0; i < nodeList[node]; i++)
                        {
                            Form control = CreateNewFeature(featureName, true);
                            if (control != null && control is IHDTFeatureController)
                            {
                                (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, i);
                            }

                        }
                    }
                    else
                    {
                        Form control = CreateNewFeature(featureName, true);
                        if (control != null && control is IHDTFeatureController)
                        {
                            (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, core);
                        }
                    }
                    break;

                case SelectorType.NODE_BASED:
                    if (node == -1)
                    {
                        for (int i = 0; i < nodeList.Length; i++)
                        {
                            Form control = CreateNewFeature(featureName, true);
                            if (control != null && control is IHDTFeatureController)
                            {
                                (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(i, 0);
                            }
                        }
                    }
                    else
                    {
                        Form control = CreateNewFeature(featureName, true);
                        if (control != null && control is IHDTFeatureController)
                        {
                            (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, 0);
                        }
                    }
                    break;

                default:
                    {
                        Form control = CreateNewFeature(featureName, true);
                        if (control != null && control is IHDTFeatureController)
                        {
                            (control as IHDTFeatureController).HDTFeatureController.SetNodeCore(0, 0);
                        }
                    }
                    break;
            }
        }

        private void biCopy_Click(object sender, System.EventArgs e)
        {
            IHDTForm activeFeature = GetActiveFeature();
            if (activeFeature is Form && ((activeFeature as Form).ActiveControl is IHDTCopyPaste))
            {
                ((activeFeature as Form).ActiveControl as IHDTCopyPaste).HDTCopy();
            }
        }

        private void biPaste_Click(object sender, System.EventArgs e)
        {
            IHDTForm activeFeature = GetActiveFeature();
            if (activeFeature is Form && ((activeFeature as Form).ActiveControl is IHDTCopyPaste))
            {
                ((activeFeature as Form).ActiveControl as IHDTCopyPaste).HDTPaste();
            }
        }

        private void pbEdit_Popup(object sender, System.EventArgs e)
        {
            biCopy.Enabled = false;
            biPaste.Enabled = false;
            biFind.Enabled = false;


            // Copy and Paste are enabled only when the active feature's focused control is an
            // HDTGridControl. Find needs only one visible grid anywhere inside the feature.
            if ((GetActiveFeature() is Form) && ((GetActiveFeature() as Form).ActiveControl is HDTGridControl))
            {
                biCopy.Enabled = true;
                biPaste.Enabled = true;
            }
            Form frm = (GetActiveFeature() as Form);
            if (frm != null)
            {
                ArrayList controlList = FindHDTGridControls(frm);
                if (controlList.Count > 0)
                {
                    biFind.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search of child controls that collects visible HDTGridControls. It does not
        /// look inside a grid, and hidden grids are skipped.
        /// </summary>
        private ArrayList FindHDTGridControls(Control control)
        {
            ArrayList list = new ArrayList();

            foreach (Control ctrl in control.Controls)
            {
                if (ctrl is HDTGridControl)
                {
                    if (ctrl.Visible)
                    {
                        list.Add(ctrl);
                    }
                }
                else
                {
                    if (ctrl.Controls.Count > 0)
                    {
                        list.AddRange(FindHDTGridControls(ctrl));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Find searches every visible grid of the active feature, and FrmGridFind receives the
        /// list even when it is empty.
        /// </summary>
        private void biFind_Click(object sender, System.EventArgs e)
        {
            Form frm = (GetActiveFeature() as Form);
            if (frm != null)
            {
                ArrayList controlList = FindHDTGridControls(frm);
                FrmGridFind findForm = new FrmGridFind(controlList);
                findForm.ShowDialog();
            }
        }

        /// <summary>
        /// Unlike Save Layout As, this stores each feature's full data with the layout.
        /// </summary>
        private void biSaveLayoutAndFeatureData_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog dlgSaveLayoutAs = new SaveFileDialog();
            dlgSaveLayoutAs.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            if (dlgSaveLayoutAs.ShowDialog() == DialogResult.OK)
            {
                SaveLayout(dlgSaveLayoutAs.FileName, true);
            }
        }

        /// <summary>
        /// Disables docking on every docked control and disposes it, then disposes the docking
        /// manager itself. By this point WndProc has already saved or removed the default layout.
        /// </summary>
        private void FrmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
            //create temp list
            ArrayList tempControlList = new ArrayList();
            while (myEnumerator.MoveNext())
            {
                tempControlList.Add( myEnumerator.Current );
            }
            foreach (Control ctrl in tempControlList)
            {
                dockingManager.SetEnableDocking(ctrl, false);
                ctrl.Dispose();  //To fix for any memory leaks while closing the Application.
            }
            dockingManager.Dispose();
        }

        #region Member variables
        /// <summary>
        /// Library instance whose OnHDTOff event the constructor subscribes to.
        /// </summary>
        private JTagLib jtagLib;
		/// <summary>
		/// True while the script console counts as shown. ShowScriptConsole, SetFrmMainData,
		/// GetFrmMainData and dock visibility changes all update it.
		/// </summary>
		private bool ToggleScriptConsole;
		
		/// <summary>
		/// The console form, or null when none has been created or the last one was closed through
		/// a visibility change.
		/// </summary>
		private Form m_scriptConsoleForm;
		/// <summary>
		/// Set after the first exception in FrmMain_Paint so that later paints skip the border
		/// call.
		/// </summary>
		private bool ForceDivByZeroExc;
		
		//Status Info window
		private StatusInfoControl m_statusInfo;
		
		//Polling and DBReady callback variables
		private JTagOperation.JTagOperationDelegate m_OnDBReadyAssertedAll;
		/// <summary>
		/// Backing value for PollDBReady. When true, OnDBReadyAssertedAll polls whatever the
		/// toolbar state is.
		/// </summary>
		private bool m_pollDBReady;
		
		/// <summary>
		/// Created only when a firmware download is offered. OnProcessExited cancels it.
		/// </summary>
		private SmartProgressController m_progressBar;
        /// <summary>
        /// True when the form must not run. The firmware check sets it, then Main updates it from
        /// the user's answers, and WndProc skips default-layout handling while it is set.
        /// </summary>
        private bool m_stopApplication;
        /// <summary>
        /// Firmware loader process, watched for exit by ShowProgress and OnProcessExited.
        /// </summary>
        private Process m_process;
        /// <summary>
        /// Toolbar command icons, selected by each item's ImageIndex.
        /// </summary>
        private ImageList iToolBarIcons;
        /// <summary>
        /// Feature icons shared by the tree, the feature menu items and the dock tabs through image
        /// indexes.
        /// </summary>
        private ImageList ilFeatures;		
        private ImageList iScriptConsoleIcons;
        #endregion Member variables


    }
}
