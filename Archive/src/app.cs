/*
 * Runs an archiving tool as a single-instance WPF application that turns command-line arguments
 * into window actions. The first launch and each later launch forwarded to it both check the
 * license first, then route arguments to the About or Preferences panel, to archiving into an
 * explicit target folder, or to archiving loose file arguments into a generated archive path. One
 * main window is shared by all calls and is built again lazily after it closes. The _wasToolOpened
 * flag decides whether archiving runs minimized in the background and whether a repeat launch
 * restores the window.
 */
namespace Archive;

using System.Linq;
using ArchiveCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
{
    public static ArchivePreferences Prefs { get; } = new ();
    private static readonly ToolIdentity _toolId = new ("Archive");
    private static readonly Client _toolChannel = new (_toolId);
    private static MainWindow? _mainWnd;
    /// <summary>
    /// Set by the About, Preferences, target-folder and no-files paths, and by any activation of
    /// the main window.
    /// </summary>
    private bool _wasToolOpened = false;

    internal static MainWindow? MainWnd { get {return _mainWnd;} }

    override protected void OnStartup (System.Windows.StartupEventArgs e)
    {
        base.OnStartup (e);

        // Закрываем программу, если лицензия закончилась
        if (closeOnLicenseExpired())
        { return; }

        _toolChannel.SetToolState (ToolStates.Busy, false);
        HandleArgs(e.Args);
    }

    /// <summary>
    /// If no window exists and recreate is true, a window is created with panelId given to its
    /// constructor. If a window exists, it switches to panelId instead. If no window exists and
    /// recreate is false, the result is null, so callers using ?. do nothing.
    /// </summary>
    private MainWindow? getMainWindow(PanelTypes panelId = PanelTypes.COUNT, bool recreate = true)
    {
        if (_mainWnd == null && recreate) {
            _mainWnd = new (panelId);
            _mainWnd.ShowActivated = true;
            _mainWnd.Closed += mainWnd_Closed;
            _mainWnd.Activated += (s, e) => _wasToolOpened = true;
        }
        else if (_mainWnd != null)
        {
            _mainWnd.showPanel(panelId);
        }

        return _mainWnd;
    }

    private void mainWnd_Closed(object? sender, System.EventArgs e)
    {
        // Dropping the reference lets the next getMainWindow call build a fresh window instead of
        // reusing a closed one.
        _mainWnd = null;
    }

    override protected void OnExit (System.Windows.ExitEventArgs e)
    {
        base.OnExit (e);
        _toolChannel.SetToolState (ToolStates.Idle, false);
    }

    internal static void sendProgressToAgent(double progress)
    {
        var backImage = System.Windows.Application.Current.FindResource("backImage") as System.Windows.Controls.Image;
        // The "backImage" resource must be an Image, or the null-forgiving access throws.
        var bmp = Utils.prepareProgressImage(_mainWnd, backImage!.Source, progress, 96, System.Windows.Media.Brushes.White, null);
        var packet = new ImagePacket();
        packet.asTiff(bmp!);
        _toolChannel.sendCommand(packet);
    }

    public void OnFirstInstance(string[] args)
    {
        // Uses recreate false so an exit request closes an existing window but never creates one.
        _toolChannel.OnExitFromTool += (s) => getMainWindow(PanelTypes.COUNT, false)?.ForceClose();

        CEP.log(CEP.ACTION_LAUNCH, new () { { "Type", _launchType }});
        // Run blocks until the application exits, so the quit entry is logged only after shutdown.
        base.Run();
        CEP.log(CEP.ACTION_QUIT);
    }

    public void OnSecondInstance(string[] args)
    {
        // Закрываем программу, если запустили повторно и лицензия закончилась
        if (closeOnLicenseExpired())
        { return; }
        HandleArgs(args);
        // Windows the user never opened, such as background archiving, stay minimized instead of
        // being brought forward.
        if (_wasToolOpened)
            getMainWindow()?.restoreAndActivate();
    }

    private bool closeOnLicenseExpired()
    {
        // On failure, any existing window is force-closed without creating one, and true makes
        // callers skip argument handling.
        if (!LicenseManager.canContinueWork())
        {
            getMainWindow(PanelTypes.COUNT, false)?.ForceClose();
            LicenseManager.finishOnLicenseError();
            return true;
        }
        return false;
    }

    public void HandleArgs(string[] args)
    {
        // When no folder preference is set, the path helpers below are called without a base
        // folder.
        var isFolderPrefAvailable = ArchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.Show) != null;
        if (args.Contains("--about"))
        {
            CEP.log (CEP.ACTION_OPEN_WINDOW, new () { { "Window", "About" } });
            _wasToolOpened = true;
            var mainWnd = getMainWindow(PanelTypes.About)!;
            mainWnd.Show();
            mainWnd.showPanel(PanelTypes.About);
        }
        else if (args.Contains("--prefs"))
        {
            CEP.log (CEP.ACTION_OPEN_WINDOW, new () { { "Window", "Preferences" } });
            _wasToolOpened = true;
            var mainWnd = getMainWindow(PanelTypes.Prefs)!;
            mainWnd.Show();
            mainWnd.showPanel(PanelTypes.Prefs);
        }
        else if (args.Contains(SevenZWrapper.TARGET_ARG_PREFIX))
        {
            _wasToolOpened = true;
            var mainWnd = getMainWindow()!;
            mainWnd.Show();
            var index = args.ToList().IndexOf(SevenZWrapper.TARGET_ARG_PREFIX);
            // The expected layout is prefix, target, then at least one file. For example, with
            // [prefix, "D:\out", "a.txt"], index is 0 and 0+2 < 3, so saveTo is "D:\out" and files
            // is ["a.txt"].
            if (index + 2 < args.Length)
            {
                var saveTo = args[index + 1];
                // A target folder that does not exist is passed through the path helper, using the
                // preferred folder when one is available.
                if (!System.IO.Directory.Exists(saveTo)) 
                {
                    saveTo = isFolderPrefAvailable ? SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(saveTo, true, ArchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.Show)!)
                    : SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(saveTo, true, null);
                }
                var files = new System.Collections.Generic.List<string>();
                index += 2;
                for (; index < args.Length; index++)
                    files.Add(args[index]);

                mainWnd.runArchivationToFolder(files.ToArray(), saveTo);
            }
            else
            {
                string message = $"Incorrect arguments. Must be: {SevenZWrapper.TARGET_ARG_PREFIX} [path to target] [path to file 1] [path to file 2] ... [path to file N] \nYou specify {string.Join(" ", args)}";
                System.Console.Out.Write (message + "\n");
                Logging.PTLog (message);
                // If the window refuses to shut down, it stays open because it was already shown
                // above.
                TryShutdown();
                return;
            }
        }
        else
        {
            // Removes the value that follows --locale, and the next line removes every argument
            // starting with "--". For example, ["--locale", "ru", "a.txt"] leaves only "a.txt" to
            // pass to GetFilesFromArgs.
            var filesInArgs = args.Contains("--locale") && System.Array.IndexOf(args, "--locale") + 1 < args.Length ? SevenZWrapper.GetFilesFromArgs(args.Where(x => x != args[System.Array.IndexOf(args, "--locale") + 1])) : args;
            filesInArgs = SevenZWrapper.GetFilesFromArgs(filesInArgs.Where(x => !x.StartsWith("--")));

            if (filesInArgs.Length == 0)
            {
                _wasToolOpened = true;
                getMainWindow()!.Show();
                return;
            }

            var mainWnd = getMainWindow()!;
            // Archiving starts minimized unless the user has already opened the window, and the
            // same flag is passed to runArchivation.
            mainWnd.WindowState = _wasToolOpened ? System.Windows.WindowState.Normal : System.Windows.WindowState.Minimized;
            mainWnd.Show();
            mainWnd.runArchivation(filesInArgs, 
                isFolderPrefAvailable ? SevenZWrapper.GenerateFullResultArchivePath(filesInArgs, ArchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.Show)!)
                : SevenZWrapper.GenerateFullResultArchivePath(filesInArgs),
                _wasToolOpened);
        }
    }

    private bool TryShutdown()
    {
        // recreate defaults to true here, so a window is created if none exists, just to be asked
        // whether shutdown is allowed.
        bool canShutDown = getMainWindow()!.CanShutdown();
        if (canShutDown)
            Shutdown();
        return canShutDown;
    }
    override protected void onExitEvent()
    {
        if (TryShutdown())
            return;
        // If shutdown is refused, the exit is deferred to the wait handlers.
        startWaitForExitHandlers(WaitHandlersType.Exit);
    }
    override protected void onTurnOffEvent()
    {
        if (TryShutdown())
            return;
        // The shutdown is handled the same way, deferred with the TurnOff handler type.
        startWaitForExitHandlers(WaitHandlersType.TurnOff);
    }
}
