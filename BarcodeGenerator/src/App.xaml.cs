/*
 * Application object for the barcode tool. At startup and at each later launch request it checks
 * the license, then opens or reuses the main window on the create panel, or on the About panel
 * when the arguments contain --about. A Client channel named for the tool reports Working after
 * startup and Closed on exit, and closes the main window when the agent asks the tool to exit.
 * Preferences live in one lazily created static instance that the panels share.
 */
using System;
using System.Windows;
using System.Linq;
using ToolboxCommon.License;
using ToolboxCommon;

using ToolboxCommon.Communication;

namespace BarcodeGenerator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        internal static App Instance => Application.Current as App;
        /// <summary>
        /// Null until performAction creates the main window, and also whenever MainWindow is not a
        /// MainWindow.
        /// </summary>
        internal static MainWindow MainWnd => Instance.MainWindow as MainWindow;
        internal static readonly int CREATE_PANEL_ID = 5;

        /// <summary>
        /// Channel to the agent, identified by the tool name. Its state is set to Working after
        /// startup and to Closed on exit, and it raises OnExitFromTool.
        /// </summary>
        Client _agentChannel = new Client(new ToolIdentity("BarcodeGenerator"));

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // With an expired license the window is closed and startup stops before any panel is
            // shown or any state is reported.
            if (closeOnLicenseExpired())
            {
                return;
            }

            performAction(e.Args);
            _agentChannel.SetToolState(ToolStates.Working);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _agentChannel.SetToolState(ToolStates.Closed);
            base.OnExit(e);
        }

        private static BarcodeGeneratorPrefs _prefs;
        /// <summary>
        /// Created on first read and then shared, so every caller sees the same preference object.
        /// </summary>
        public static BarcodeGeneratorPrefs Prefs
        {
            get
            {
                if (_prefs == null)
                {
                    _prefs = new BarcodeGeneratorPrefs();
                }
                return _prefs;
            }
        }

        private void performAction(string[] args)
        {
            // The default panel comes from CREATE_PANEL_ID, and only --about overrides it.
            PanelTypes panel = (PanelTypes)CREATE_PANEL_ID;
            if (args.Contains("--about"))
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary { { "Window", "About" } });
                panel = PanelTypes.About;
            }

            // The first request builds the window on the chosen panel. Later requests, such as a
            // second instance, switch the panel of the existing window.
            if (MainWnd == null)
            {
                MainWindow = new MainWindow(panel);
                MainWindow.ShowActivated = true;
            }
            else
            {
                MainWnd.showPanel(panel);
            }

            MainWindow.Show();
            MainWnd.restoreAndActivate();
        }

        public class EntryPoint : EntryPointBase<EntryPoint, App>
        {
            /// <summary>
            /// WPF requires the UI thread to run in a single-threaded apartment.
            /// </summary>
            [STAThread]
            public static void Main(string[] args) => Start(ToolsGuids.BarcodeGenerator, BarcodeGenerator.Properties.Strings.toolName, args);
        }

        public void OnFirstInstance(string[] args)
        {
            if (closeOnLicenseExpired())
            {
                return;
            }

            // An exit request from the agent closes the main window if one exists.
            _agentChannel.OnExitFromTool += (Client s) =>
            {
                if (MainWnd != null)
                {
                    MainWnd.Close();
                };
            };

            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary { { "Type", _launchType } });

            // Run blocks until the application shuts down, so the quit event is logged only after
            // exit.
            Run();
           
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (!closeOnLicenseExpired())
            {
                // A later launch reuses this process, and its arguments select the panel of the
                // existing window.
                performAction(args);
            }
        }

        /// <summary>
        /// Returns true after closing the window and passing control to the license error path, so
        /// callers stop their work.
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                MainWindow?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }
    }
}
