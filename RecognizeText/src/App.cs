/*
 * Runs the tool as a single-instance application; both the first launch and later ones pass their
 * arguments to handleArgs, which creates or reuses the one MainWnd. The tool channel reports a
 * window open at startup and none at exit, and its exit request shuts the app down.
 */
namespace RecognizeText
{
    using System;
    using System.Windows;
    using ToolboxCommon;
    using ToolboxCommon.Communication;
    using ToolboxCommon.License;

    public class App : ToolboxApplication, ISingleInstanceApp
    {
        /// <summary>
        /// The drop panel has no named PanelTypes member, so MainWindow's id is cast to one and
        /// compared and passed like the others.
        /// </summary>
        const PanelTypes DropPanel = (PanelTypes)RecognizeText.MainWindow.DROP_PANEL_ID;
        static readonly Client _toolChannel = new Client(new ToolIdentity("RecognizeText"));

        public static RecognizeTextPrefs Prefs { get; } = new RecognizeTextPrefs();
        internal static new MainWindow MainWnd { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _toolChannel.SetToolState(ToolStates.HasWindowOpen);
            handleArgs(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.NoWindowOpen);
        }

        public void OnFirstInstance(string[] args)
        {
            if (closeOnLicenseExpired())
                return;
            // Shutdown is queued on the application's dispatcher rather than called inside the
            // channel's callback.
            _toolChannel.OnExitFromTool += (s) => Dispatcher.BeginInvoke(new Action(Shutdown));
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired())
                return;
            handleArgs(args);
        }

        bool closeOnLicenseExpired()
        {
            if (LicenseManager.canContinueWork())
                return false;
            MainWnd?.Close();
            LicenseManager.finishOnLicenseError();
            return true;
        }

        /// <summary>--about and --prefs open their panels; anything else the image panels.</summary>
        void handleArgs(string[] args)
        {
            ApplicationType type = GetStateToolTypeFromArgs(args);
            PanelTypes panel = type == ApplicationType.About ? PanelTypes.About
                : type == ApplicationType.Preferences ? PanelTypes.Preferences
                : DropPanel;
            // Only About and Preferences are logged as opened windows; the drop panel is not.
            if (panel != DropPanel)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", panel.ToString() } });
            // A later launch without --about or --prefs keeps the panel the existing window
            // already shows and only brings that window forward.
            if (MainWnd == null)
            {
                MainWnd = new MainWindow(panel);
                // Closing the window ends the application, and MainWnd is cleared so no closed
                // window is kept.
                MainWnd.Closed += (s, e) => { MainWnd = null; Shutdown(); };
                MainWindow = MainWnd;
            }
            else if (panel != DropPanel)
                MainWnd.showPanel(panel);
            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }
    }
}
