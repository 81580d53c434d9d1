/*
 * Starts the checksum tool as a single-instance WPF app. Start-up and every later launch first
 * check the license, then send their arguments to the one main window, which shows the About or
 * Verify panel. OnFirstInstance runs the message loop between a launch log entry and a quit log
 * entry. The tool channel is told when the window opens and when the app exits, and an exit
 * request from that channel closes the window.
 */
using System;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace VerifyChecksum
{
    public partial class App : ToolboxApplication, ISingleInstanceApp
    {
        static readonly ToolIdentity _toolId = new ToolIdentity("VerifyChecksum");
	    static readonly ToolboxCommon.Communication.Client _toolChannel = new ToolboxCommon.Communication.Client(_toolId);

        public static VerifyChecksumPrefs Prefs { get; } = new VerifyChecksumPrefs();
        /// <summary>
        /// Null when start-up stops at the license check and again once the window closes, which is
        /// why every use goes through ?.
        /// </summary>
        internal static MainWindow MainWnd { get; private set; }

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);

            // Returning here stops start-up before any window exists, so MainWnd stays null.
            if (closeOnLicenseExpired())
                return;

            MainWnd = new MainWindow();
            MainWnd.Closed += (s, e) => MainWnd = null;
            _toolChannel.SetToolState(ToolStates.HasWindowOpen);

            handleArgs(evn.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.NoWindowOpen);
        }

        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += (s) => MainWnd?.Close();

            CEP.log(CEP.ACTION_LAUNCH,
                new CEPDictionary()
                {
                    { "Type", _launchType }
                });

            // Blocks until the application shuts down, so the quit entry is logged only after the
            // loop ends.
            Run();

            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            // Each later launch repeats the license check before its arguments are handled.
            if (closeOnLicenseExpired())
                return;

            handleArgs(args);
        }

        private bool closeOnLicenseExpired()
        {
            // When work cannot continue, the window is closed before the license error handling
            // runs, and true tells the caller to stop.
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        public void handleArgs(string[] args)
        {
            var stateToolType = GetStateToolTypeFromArgs(args);
            // Only the license-registration launch type opens About; any other result shows the
            // Verify panel.
            if (stateToolType == ApplicationType.LicenseRegistration)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                MainWnd?.showPanel(PanelTypes.About);
            }
            else
                MainWnd?.showPanel(PanelTypes.Verify);

            // Showing and restoring after the panel switch brings the window forward on the first
            // launch and on each later one.
            MainWnd?.Show();
            MainWnd?.restoreAndActivate();
        }
    }
}
