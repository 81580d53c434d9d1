/*
 * Starts the tool as a single-instance WPF application and decides what to show on each launch.
 * Command-line arguments are parsed into the App flags before any decision: first in
 * OnFirstInstance before Run, and again for every later launch in OnSecondInstance. A launch stops
 * early when an uninstall is requested, the license no longer allows work or the VM check applies,
 * and the tool is then reported unavailable through the agent channel. Otherwise performAction or
 * the main window's action chooses between the enable dialog, a manual-run form of it and the main
 * window. Provider carries out the native power changes.
 */
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Controls;
using ToolboxCommon.License;

namespace EnergySaver
{
    public class EntryPoint : ToolboxCommon.EntryPointBase<EntryPoint, App> {
        /// <summary>
        /// WPF windows need the startup thread to be a single-threaded apartment, which is why Main
        /// has this attribute.
        /// </summary>
        [System.STAThreadAttribute()]
        public static void Main(string[] args) {
            Start(ToolsGuids.EnergySaver, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxCommon.ToolboxApplication, ToolboxCommon.ISingleInstanceApp, ToolboxCommon.IInitializable {
        /// <summary>
        /// Shared preferences object read by Provider, ToolEnableWindow and the launch logic; it is
        /// static, so every window sees the same values.
        /// </summary>
        public static EnergySaverPrefs Prefs { get; } = new EnergySaverPrefs();
        internal static ToolboxCommon.ApplicationType AppType { get; private set; }

        /// <summary>
        /// When set, the launch carried the power-check argument, and performAction follows the
        /// automatic branch instead of the manual one.
        /// </summary>
        internal bool PerformCheckPower { get; private set; } = false;
        internal bool IgnoreBecauseRunAsTest { get; private set; } = false;
        /// <summary>
        /// Unlike the other flags, ForceUninstall is OR-ed in parseToolTypeFromArgs, so once any
        /// launch asks for an uninstall it stays set for later launches in the same process.
        /// </summary>
        internal bool ForceUninstall { get; private set; } = false;
        internal bool IgnoreVM { get; private set; } = false;

        /// <summary>
        /// Channel to the agent, used to report the tool state and to receive the exit request; the
        /// static SetToolState reaches it through the running App.
        /// </summary>
        Client _agentChannel = new Client( new ToolIdentity("EnergySaver") );

        /// <summary>
        /// Calling Provider.init here runs Provider's static setup, which creates the native saver,
        /// and registers the power option groups before any launch logic uses them.
        /// </summary>
        public App() {
            Provider.init();
        }
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            base.OnStartup(e);

            CEP.log(CEP.ACTION_LAUNCH);

            // A run-as-test launch skips both the VM check and the battery check, so the rest of
            // the logic can run on a machine without a battery.
            if(!IgnoreBecauseRunAsTest) {
                // Stops before performAction when the VM check applies; nothing is shown and no
                // shutdown is started here.
                if(isDisabledInVM())
                    return;

                if(!Provider.HaveBattery) {
                    MsgBox.showModal(EnergySaver.Properties.Strings.noBatteryWarning, EnergySaver.Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
                    // With no battery and no test flag, the warning is shown modally and the app
                    // shuts down before performAction can run.
                    ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.shutdown();
                    return;
                }
            }              

            performAction();
        }

        protected override void OnExit(System.Windows.ExitEventArgs e) {
            // Reports the tool unavailable to the agent on every exit, whatever caused it.
            _agentChannel.SetToolState(ToolStates.Unavailable, false);

            // The quit event carries a reason only when no battery is present, which matches the
            // shutdown path in OnStartup.
            if(Provider.HaveBattery) {
                CEP.log(CEP.ACTION_QUIT);
            }
            else {
                CEP.log(CEP.ACTION_QUIT, new CEPDictionary{
                    { "Reason", "No battery" }
                });
            }

            base.OnExit(e);
        }

        void parseToolTypeFromArgs(string[] args) {
            AppType               = GetStateToolTypeFromArgs(args);
            // Each flag is a plain membership test on the argument list, so argument order does
            // not matter and a repeated argument counts once.
            PerformCheckPower     = System.Linq.Enumerable.Contains(args, Defines.PowerCheckArgument);
            IgnoreBecauseRunAsTest= System.Linq.Enumerable.Contains(args, Defines.RunAsTestArgument);
            IgnoreVM              = System.Linq.Enumerable.Contains(args, "--ignore-vm");
            ForceUninstall       |= System.Linq.Enumerable.Contains(args, Defines.EnergySaverUninstall);

            if(IgnoreBecauseRunAsTest)
                ToolboxCommon.Logging.PTLog("Is battery present check disabled by command line argument");
        }

        #region ISingleInstanceApp
        public void OnFirstInstance(string[] args) {

            // Parsing happens before Run so that OnStartup and performAction see this launch's
            // flags.
            parseToolTypeFromArgs(args);

            if(closeOnUninstall() || closeOnLicenseExpired())
                return;

            // On the first launch in a VM, a manual launch always shows the warning, but a
            // power-check launch shows it only if CommonPreferences has not recorded it yet. For
            // example, a second power-check launch in a VM shows nothing and only reports the tool
            // unavailable.
            if(!IgnoreBecauseRunAsTest && isDisabledInVM()) {
                var cp = new ToolboxCommon.CommonPreferences();
                if(!PerformCheckPower || !cp.DisabledInVmDialogShown) {
                    cp.DisabledInVmDialogShown = true;
                    MsgBox.showModal(ToolboxCommon.StringSubsitution.ReplaceParams(EnergySaver.Properties.Strings.toolIsUnavailable), EnergySaver.Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
                }
                _agentChannel.SetToolState(ToolStates.Unavailable, false);
                return;
            }

            // Subscribed before Run, so an exit request from the agent at any later time closes
            // the main window, deactivates the saver and shuts down, in that order.
            _agentChannel.OnExitFromTool += (Client s) => { 
                var mainWindow = ToolboxCommon.ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.MainWindow;
                if(null != mainWindow)
                    mainWindow.forceClose(); 
                Provider.deactivate();
                ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.shutdown();
            };
            // Run starts the WPF application; OnStartup follows and calls performAction when its
            // checks pass.
            Run();
        }

        public void OnSecondInstance(string[] args) {
            // A launch that arrives while the app is shutting down is ignored, so it cannot open
            // windows on a closing app.
            if(ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.IsShuttingDown)
                return;

            // Re-parsing overwrites the first launch's flags, except ForceUninstall, which can
            // only become true.
            parseToolTypeFromArgs(args);

            if(closeOnUninstall() || closeOnLicenseExpired() || isDisabledInVM()) {
                _agentChannel.SetToolState(ToolStates.Unavailable, false);
                return;
            }
            // For a power-check launch, if the main window reports inWait, this launch does
            // nothing more.
            if(PerformCheckPower && ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.createMainWindow().inWait)
                return;

            // With forceCreate false this only looks up an enable window that is already open; if
            // one exists it is brought to the front, otherwise the main window runs its action.
            var w = Provider.getToolEnableWindow(false);
            if(null != w)
                w.showActive();
            else
                ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.createMainWindow().performAction();
        }

        /// <summary>
        /// Returns true after starting shutdown so the caller stops handling the launch; deactivate
        /// with forceUninstall calls the native uninstall even when the saver is not active.
        /// </summary>
        bool closeOnUninstall() {
            if(ForceUninstall) {
                Provider.deactivate(forceUninstall: true);
                ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.shutdown();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters here: the saver is deactivated and the main window closed before the
        /// license error handling and the shutdown.
        /// </summary>
        bool closeOnLicenseExpired() {
            if(!LicenseManager.canContinueWork()) {
                Provider.deactivate();
                var mainWindow = ToolboxCommon.ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.MainWindow;
                if(null != mainWindow)
                    mainWindow.forceClose();
                LicenseManager.finishOnLicenseError();
                ToolboxCommon.ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.shutdown();
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Static entry point for Provider, which holds no App instance; it reaches the running
        /// App's channel through ProviderBase.
        /// </summary>
        internal static void SetToolState(ToolStates state) {
            ToolboxCommon.ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.App._agentChannel.SetToolState(state, false);
        }

        /// <summary>
        /// A power-check launch with detectBattery off shuts down. If the saver is already active
        /// or dialogs are suppressed, it returns and leaves the app running. Otherwise it reuses
        /// the main window's action or opens the enable dialog. Launches without the power-check
        /// argument go through the type and battery checks below.
        /// </summary>
        void performAction() {
            if(!IgnoreBecauseRunAsTest && !Provider.HaveBattery)
                return;

            if(PerformCheckPower) {
                if(!Prefs.detectBattery) {
                    ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.shutdown();
                    return; 
                }

                if(Provider.IsActive)
                    return;

                if(Prefs.doNotShowDialog)
                    return;

                if(ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.MainWindow != null) {
                    ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.MainWindow.performAction();
                }
                else {
                    var w = Provider.getToolEnableWindow();

                    CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary{
                        { "Window", "Launch from agent for enable" }
                    });

                    w.showActive();
                }
            }
            else {
                // Activator and modifier launches only bring up an enable window that is already
                // open; if none exists they fall through to the main window action at the end.
                if(AppType == ToolboxCommon.ApplicationType.ACTIVATOR || AppType == ToolboxCommon.ApplicationType.MODIFIER) {
                    var w = Provider.getToolEnableWindow(false);
                    if(null != w) {
                        CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary{
                            { "Window", AppType.ToString() }
                        });
                        w.showActive();
                        return;
                    }
                }
                else if(!Prefs.doNotShowDialog) {
                    var w = Provider.getToolEnableWindow();
                    if(Provider.IsOnBattery) {
                        CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary{
                            { "Window", "Launch when battery ON" }
                        });

                        w.runManualBatteryOn();
                    }
                    else {
                        CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary{
                            { "Window", "Launch when battery OFF" }
                        });

                        w.runManualBatteryOff();
                    }

                    return;
                }

                ProviderBase<EnergySaver.App, EnergySaver.MainWindow>.createMainWindow().performAction();
            }
        }

        private bool isDisabledInVM() {
            // The --ignore-vm argument overrides the VM check completely.
            return !IgnoreVM && ToolboxCommon.Utils.isInParallelsVM();
        }
        protected override bool shouldAddToRecentList() {
            return false;
        }
    }
}
