/*
 * Runs the colour tool as a single-instance app. The first instance checks the licence and enters
 * Run, whose startup marks the tool as having a window and shows the panel the arguments ask for.
 * Later launches only re-check the licence and route their arguments to the same window. The one
 * MainWindow is created on first use and then reused; closing it shuts the app down, and exit
 * reports the tool as windowless.
 */
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace MeasureColor
{
    public class App : ToolboxApplication, ISingleInstanceApp
    {
        static readonly Client _toolChannel = new Client(new ToolIdentity("MeasureColor"));

        public static ColorMeterPreferences Prefs { get; } = new ColorMeterPreferences();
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
            // Queued on the dispatcher so that Shutdown runs on the UI thread rather than inside
            // the channel's callback.
            _toolChannel.OnExitFromTool += (s) => Dispatcher.BeginInvoke(new System.Action(Shutdown));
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

        /// <summary>--about opens the About panel, anything else the colour panel.</summary>
        void handleArgs(string[] args)
        {
            PanelTypes panel = GetStateToolTypeFromArgs(args) == ApplicationType.About ? PanelTypes.About : PanelTypes.Main;
            if (panel == PanelTypes.About)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
            if (MainWnd == null)
            {
                MainWnd = new MainWindow(panel);
                // Closing the window ends the whole app, and the field is cleared so a later
                // licence close finds no window.
                MainWnd.Closed += (s, e) => { MainWnd = null; Shutdown(); };
                MainWindow = MainWnd;
            }
            else
                MainWnd.showPanel(panel);
            // A newly created window needs Show; restoreAndActivate then brings either window
            // forward.
            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }
    }
}
