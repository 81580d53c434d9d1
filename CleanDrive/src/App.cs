/*
 * Starts the tool as a single instance and routes command-line arguments to the main window. Main
 * first waits for a process named after ELEVATE_PARAM, then hands over to Start. OnStartup checks
 * the license, creates the window and reports that a window is open. OnFirstInstance runs the
 * application loop between the launch and quit log entries, while OnSecondInstance passes a later
 * launch's arguments to the same window through handleArgs. The static Client reports the window
 * state and closes the window when asked to exit.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace CleanDrive
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        /// <summary>
        /// A restart with administrator rights waits for the process that asked for it to end, so
        /// that it becomes the first instance.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Needs a value after the flag: "--elevated 4321" waits for process 4321, and a
            // missing or non-numeric id skips the wait.
            int idx = Array.IndexOf(args, App.ELEVATE_PARAM);
            if (idx >= 0 && idx + 1 < args.Length && int.TryParse(args[idx + 1], out int pid))
            {
                try
                {
                    // Waits at most 10 seconds; the tool then starts whether or not that process
                    // has ended.
                    Process.GetProcessById(pid).WaitForExit(10000);
                }
                catch (ArgumentException)
                {
                    // Already gone.
                }
            }
            Start(ToolsGuids.CleanDrive, Properties.Strings.toolName, args);
        }
    }

    public class App : ToolboxApplication, ISingleInstanceApp
    {
        /// <summary>Followed by the id of the process that restarts the tool elevated.</summary>
        public const string ELEVATE_PARAM = "--elevated";
        /// <summary>Followed by "x,y": where that process's window was.</summary>
        public const string POSITION_PARAM = "--position";

        static readonly Client _toolChannel = new Client(new ToolIdentity("CleanDrive"));

        internal static CleanDrivePreferences Prefs { get; } = new CleanDrivePreferences();
        public static CommonPreferences CommonPrefs { get; } = new CommonPreferences();
        public static IconsCache IconsCache { get; } = new IconsCache(".exe;.lnk;.ico", false);
        public static new MainWindow MainWnd { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (closeOnLicenseExpired())
                return;

            MainWnd = new MainWindow();
            // Cleared on close, so the null checks in handleArgs, closeOnLicenseExpired and the
            // exit handler skip a closed window.
            MainWnd.Closed += (s, a) => MainWnd = null;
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
            _toolChannel.OnExitFromTool += (s) => MainWnd?.Close();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            // A later launch is checked against the license again, so an expired license closes
            // the open window instead of showing a panel.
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

        /// <summary>--about and --prefs open their panels; POSITION_PARAM places the window where the unelevated one was.</summary>
        void handleArgs(string[] args)
        {
            if (MainWnd == null)
                return;
            int idx = Array.IndexOf(args, POSITION_PARAM);
            if (idx >= 0 && idx + 1 < args.Length)
            {
                try
                {
                    // Point.ToString wrote it in this culture: "x;y" where the decimal separator is a comma.
                    var culture = CultureInfo.CurrentCulture;
                    // Example: in a culture with a decimal comma, the value "120,5;80" splits into
                    // "120,5" and "80", giving Left 120.5 and Top 80; elsewhere the same point is
                    // written "120.5,80".
                    char separator = culture.NumberFormat.NumberDecimalSeparator == "," ? ';' : ',';
                    string[] xy = args[idx + 1].Split(separator);
                    MainWnd.WindowStartupLocation = WindowStartupLocation.Manual;
                    MainWnd.Left = double.Parse(xy[0], culture);
                    MainWnd.Top = double.Parse(xy[1], culture);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                    // An unparsable value, or one with a single part, is only logged, and the
                    // panel below is still chosen and shown.
                    Logging.PTLog("Bad window position {0}", args[idx + 1]);
                }
            }

            switch (GetStateToolTypeFromArgs(args))
            {
                case ApplicationType.About:
                    CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                    MainWnd.showPanel(PanelTypes.About);
                    break;
                case ApplicationType.Preferences:
                    CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
                    MainWnd.showPanel(PanelTypes.Preferences);
                    break;
                // Any other launch type opens the clean panel.
                default:
                    MainWnd.showPanel(CleanDrive.MainWindow.CLEAN_PANEL);
                    break;
            }
            // Runs for every launch, so a second launch brings the existing window forward.
            MainWnd.restoreAndActivate();
        }
    }
}
