/*
 * Starts the Unarchive tool as a single-instance WPF application and routes command-line arguments
 * into one shared main window that queues archives for extraction. Arguments can come from the
 * first launch through OnStartup or from later launches through OnSecondInstance. Both paths first
 * check the license and then call HandleArgs, which picks a target-folder mode, a folder-dialog
 * mode or a plain file list. The static _mainWnd is created lazily by getMainWindow and cleared
 * when the window closes. _wasToolOpened decides whether extraction windows appear normal or
 * minimized. Tool state and progress icons are reported to an agent over the static _toolChannel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ArchiveCommon;
using ToolboxCommon.License;
using System.Windows.Interop;

namespace Unarchive
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        /// <summary>
        /// Read by static members such as MainWnd and sendProgressToAgent; it is null from window
        /// close until the next getMainWindow call with recreate true.
        /// </summary>
        private static MainWindow _mainWnd;
        /// <summary>
        /// Becomes true on the first window activation or when an interactive mode is requested;
        /// while false, extractions run in a minimized window and second launches do not bring it
        /// forward.
        /// </summary>
        private bool _wasToolOpened = false;
        /// <summary>
        /// Set in OnStartup, so sendProgressToAgent depends on startup having run first.
        /// </summary>
        private static Image _backImageRes;
        internal static MainWindow MainWnd
        {
            get { return _mainWnd; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The license check runs before any resource lookup or window creation, so an expired
            // license leaves no window behind.
            if (closeOnLicenseExpired()) return;
            _backImageRes = Application.Current.FindResource("backImage") as Image;
            _toolChannel.SetToolState(ToolStates.Initializing);
            getMainWindow();
            HandleArgs(e.Args);
        }

        /// <summary>
        /// With no window and recreate true, a new window is built with panelId; otherwise an
        /// existing window switches to panelId. With recreate false and no window it returns null,
        /// which callers handle with the null-conditional operator.
        /// </summary>
        private MainWindow getMainWindow(PanelTypes panelId = PanelTypes.NoAny, bool recreate = true)
        {
            if (_mainWnd == null && recreate)
            {
                _mainWnd = new MainWindow(panelId);
                _mainWnd.ShowActivated = true;
                _mainWnd.Closed += mainWnd_Closed;
                // The first activation counts as the user having seen the tool.
                _mainWnd.Activated += (s, e) =>
                {
                    _wasToolOpened = true;
                };
            }
            else
            {
                if (_mainWnd == null)
                    return _mainWnd;
                _mainWnd.showPanel(panelId);
            }
            return _mainWnd;
        }

        private void mainWnd_Closed(object sender, EventArgs e)
        {
            // Clearing the reference makes the next getMainWindow call build a fresh window.
            _mainWnd = null;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.NotRunning);
        }

        internal static void sendProgressToAgent(double progress)
        {
            // The progress is drawn over the backImage resource and sent as a TIFF image packet.
            BitmapSource iconImage = Utils.prepareProgressImage(_mainWnd, _backImageRes.Source, progress);
            ImagePacket icon = new ImagePacket();
            icon.asTiff(iconImage);
            _toolChannel.sendCommand(icon);
        }

        public void OnFirstInstance(string[] args)
        {
            // recreate is false so an exit request never builds a window only to close it.
            _toolChannel.OnExitFromTool += (s) => { getMainWindow(PanelTypes.NoAny, false)?.ForceClose(); };
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary{ { "Type", _launchType } });
            // Run blocks until the application exits, so the quit event is logged after the
            // message loop ends.
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired()) return;
            HandleArgs(args);
            // A window that has only run minimized extractions stays minimized.
            if (_wasToolOpened)
                getMainWindow(PanelTypes.NoAny).restoreAndActivate();
        }

        private bool closeOnLicenseExpired()
        {
            // When work can't continue, any existing window is force-closed without creating one,
            // and true tells the caller to stop.
            if (!LicenseManager.canContinueWork())
            {
                getMainWindow(recreate: false)?.ForceClose();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The modes are checked in order and the first matching flag returns, so later flags in
        /// the same call are ignored.
        /// </summary>
        public void HandleArgs(string[] args)
        {
            if (args.Contains("--about"))
            {
                _wasToolOpened = true;
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary{ { "Window", "About" } });
                var win = getMainWindow(PanelTypes.About);
                win.Show();
                win.showPanel(PanelTypes.About);
                return;
            }
            if (args.Contains(SevenZWrapper.TARGET_ARG_PREFIX))
            {
                var win = getMainWindow();
                // Arguments are expected as the flag, then a folder name, then archive paths.
                win.WindowState = _wasToolOpened ? WindowState.Normal : WindowState.Minimized;
                win.Show();
                // Example: flag at index 0 with args [flag, Out, C:\a\b.zip] gives 0 + 2 < 3, so
                // outPath becomes C:\a\Out.
                int index = Array.AsReadOnly(args).IndexOf(SevenZWrapper.TARGET_ARG_PREFIX);
                if (index + 2 < args.Length)
                {
                    string outPath = Path.Combine(Path.GetDirectoryName(args[index + 2]), args[index + 1]);
                    if (!Directory.Exists(outPath))
                    {
                        // If creating the directory throws, the folder name is reused on the
                        // Desktop, and that path is not created here.
                        outPath = SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(outPath, true);
                        try
                        {
                            Directory.CreateDirectory(outPath);
                        }
                        catch (Exception ex)
                        {
                            Logging.PTLog("Unable to create new directory {0}: {1}", outPath, ex.Message);
                            outPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), args[index + 1]);
                        }
                    }
                    // Skipping the flag and folder name makes the loop start at the first archive,
                    // which also set the output location.
                    index += 2;
                    for (; index < args.Length; index++)
                    {
                        win.createArchiverWithBasePath(args[index], outPath, wasToolOpened: _wasToolOpened);
                    }
                }
                else
                {
                    string msg = $"Incorrect arguments. Must be: {SevenZWrapper.TARGET_ARG_PREFIX} [path to target] [path to archive 1] [path to archive 2] ... [path to archive N] " +
                                 $"\nYou specify {string.Join(" ", args)}";
                    Console.Out.Write(msg + "\n");
                    Logging.PTLog(msg);
                    // With too few arguments the message goes to the console and the log before a
                    // shutdown is attempted.
                    TryShutdown();
                }
                return;
            }
            if (args.Contains(SevenZWrapper.SELECT_TARGET_ARG_PREFIX))
            {
                _wasToolOpened = true;
                var win = getMainWindow();
                win.WindowState = WindowState.Normal;
                win.Show();
                int index = Array.AsReadOnly(args).IndexOf(SevenZWrapper.SELECT_TARGET_ARG_PREFIX);
                // At least one archive must follow the flag; its directory is where the folder
                // dialog starts.
                if (index + 1 < args.Length)
                {
                    string outPath = win.GetTargetFromSelectFolderDialog(Path.GetDirectoryName(args[index + 1]));
                    // A null result means no folder was chosen, so nothing is extracted.
                    if (outPath == null)
                    {
                        TryShutdown();
                        return;
                    }
                    index++;
                    for (; index < args.Length; index++)
                    {
                        // wasToolOpened is passed as true because the user already interacted with
                        // the dialog.
                        win.createArchiverWithBasePath(args[index], outPath, wasToolOpened: true);
                    }
                }
                else
                {
                    string msg = $"Incorrect arguments. Must be: {SevenZWrapper.SELECT_TARGET_ARG_PREFIX} [path to archive 1] [path to archive 2] ... [path to archive N] " +
                                 $"\nYou specify {string.Join(" ", args)}";
                    Console.Out.Write(msg + "\n");
                    Logging.PTLog(msg);
                    TryShutdown();
                }
                return;
            }
            // Only arguments that do not start with "--" are passed to GetFilesFromArgs.
            string[] files = SevenZWrapper.GetFilesFromArgs(args.Where((x) => !x.StartsWith("--")));
            if (files.Length > 0)
            {
                var win = getMainWindow();
                win.WindowState = _wasToolOpened ? WindowState.Normal : WindowState.Minimized;
                win.Show();
                foreach (string file in files)
                {
                    // With --from-shell-ext the output folder is passed as null; otherwise the
                    // folder comes from FolderPrefs.
                    win.createArchiver(file, args.Contains("--from-shell-ext") ? null : UnarchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.Choose), wasToolOpened: _wasToolOpened);
                }
            }
            else
            {
                // A launch with no flag and no files just shows the window in its normal state.
                _wasToolOpened = true;
                getMainWindow().Show();
            }
        }

        /// <summary>
        /// Shutdown happens only when the window allows it. getMainWindow here builds a window if
        /// none exists. False lets callers fall back to waiting.
        /// </summary>
        private bool TryShutdown()
        {
            if (getMainWindow().CanShutdown())
            {
                Shutdown();
                return true;
            }
            return false;
        }

        protected override void onExitEvent()
        {
            // A refused shutdown starts the exit wait handlers instead.
            if (!TryShutdown())
                startWaitForExitHandlers(WaitHandlersType.Exit);
        }

        protected override void onTurnOffEvent()
        {
            if (!TryShutdown())
                startWaitForExitHandlers(WaitHandlersType.TurnOff);
        }

        /// <summary>
        /// A single static channel shared by all static and instance members.
        /// </summary>
        private static Client _toolChannel = new Client(new ToolIdentity("Unarchive"));
        public static UnarchivePreferences Prefs { get; } = new UnarchivePreferences();
    }
}
