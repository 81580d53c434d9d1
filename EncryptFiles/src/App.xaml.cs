/*
 * Starts the encryption tool behind a license check and turns command-line arguments into the
 * panel the main window should show. OnStartup and OnSecondInstance both run the license check
 * first and then pass their arguments to performAction. performAction creates the MainWindow on
 * first use, picks a decrypt, encrypt, about or preferences action from the flags, then shows and
 * activates the window. OnFirstInstance links the agent's exit request to closing the window and
 * logs launch and quit events around base.Run. The static agent channel is shared: tool state is
 * set on after startup and off on exit, and progress images from the main window travel through
 * it.
 */
using System;
using System.Linq;
using System.Windows;
using EncryptFiles.Properties;
using ToolboxCommon;
using ArchiveCommon;
using System.Windows.Controls;
using ToolboxCommon.License;
using System.Windows.Media.Imaging;
using ToolboxCommon.Communication;
using System.Runtime.CompilerServices;
using ToolboxCommon.Overlays;
using ToolboxCommon.Controls;

namespace EncryptFiles
{
    /// <summary>
    /// None leaves the choice to the file list itself; the two forced values come from
    /// shell-extension arguments and override the .pboxz extension check in MainWindow.
    /// </summary>
    public enum ForceActionType { None, ForceEncrypt, ForceDecrypt }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        internal static new App Instance => Current as App;
        internal static new MainWindow MainWnd => Instance.MainWindow as MainWindow;
        /// <summary>
        /// One channel per process, created when App is first used; startup, exit and
        /// sendProgressToAgent all send through it.
        /// </summary>
        private static Client _agentChannel = new Client(new ToolIdentity("EncryptFiles"));
        internal static IconsCache IconsCache = new IconsCache(".exe;.lnk", true);

        /// <summary>
        /// Static so it is visible outside App; performAction sets it only on the two
        /// shell-extension paths and leaves it untouched on all others.
        /// </summary>
        internal static ForceActionType _forceType = ForceActionType.None;

        /// <summary>
        /// Set from the process's own command line in performAction; when true,
        /// performOnLicenseExpiredAction shows the trial overlay even while the trial is still
        /// valid.
        /// </summary>
        bool _dbgTrial = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Stops before any window work when the license check fails; closeOnLicenseExpired has
            // already closed the window and finished the license error.
            if (closeOnLicenseExpired())
            {
                return;
            }

            performAction(e.Args);
            _agentChannel.SetToolState(ToolStates.on);
        }

        public void OnFirstInstance(string[] args)
        {
            if (closeOnLicenseExpired())
            {
                return;
            }

			// Subscribed before base.Run, so an exit request from the agent closes the main
			// window.
			_agentChannel.OnExitFromTool += (s) => { if (MainWnd != null) MainWnd.Close(); };
            
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() 
            {
                { "Type", _launchType},
                { "TrialExpired", LicenseManager.License.IsTrialExpired() },
            });

            // base.Run blocks until the application shuts down, so the quit event is logged only
            // after that.
            base.Run();
            CEP.log(CEP.ACTION_QUIT);
        }
        
        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired())
            {
                return;
            }

            // A later launch's arguments reuse the existing window, because performAction builds
            // one only when MainWnd is null.
            performAction(args);
        }

        public override void performOnLicenseExpiredAction()
        {
            // Runs the check on the dispatcher, so the overlay is shown from the UI thread.
            Utils.execInDispatcher(() =>
            {
                // With the debug flag or an expired trial, only the info overlay is shown, and
                // only if a window exists; any other license expiry falls back to the base
                // handling.
                if (_dbgTrial || LicenseManager.License.IsTrialExpired())
                {
                    Logging.PTLog("Trial is expired after deactivation. Show Trial Expired Overlay.");
                    if (MainWnd != null)
                    {
                        ToolOverlay.show(ToolOverlayPanels.info);
                    }
                }
                else
                {
                    base.performOnLicenseExpiredAction();
                }
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The agent is told the tool is off before the base shutdown handling runs.
            _agentChannel.SetToolState(ToolStates.off);
            base.OnExit(e);
        }

        /// <summary>
        /// Expects progress as a fraction, e.g. 0.45 for 45 percent as passed by
        /// MainWindow.reportProgress. The fraction is drawn over the backImage resource's source,
        /// encoded as TIFF and sent to the agent, so MainWnd and that resource must exist.
        /// </summary>
        internal static void sendProgressToAgent(double progress)
        {
            Image backImage = Current.FindResource("backImage") as Image;

            BitmapSource progressImage = Utils.prepareProgressImage(MainWnd, backImage.Source, progress);
            ImagePacket packet = new ImagePacket();
            packet.asTiff(progressImage);
            _agentChannel.sendCommand(packet);
        }

        private void performAction(string[] args)
        {
            // Starts at the drop panel; each recognised flag below overrides it, and unrecognised
            // arguments leave the drop panel showing.
            PanelTypes type = PanelTypes.main;

            if (MainWnd == null)
            {
                MainWindow = new MainWindow(type);
                MainWindow.ShowActivated = true;
            }

            // This is -1 when the flag is absent, which makes both shell-extension branches below
            // fail their first test.
            int shellExt = Array.IndexOf(args, "--from-shell-ext");

            // Checked first: a single argument whose text contains the encrypted-archive extension
            // takes precedence over any flag parsing.
            if (args.Length == 1 && args[0].Contains(SevenZWrapper.ENC_EXT))
            {
                // pboxz dropped on EXE or shortcut -> decrypt pboxz always
                type = PanelTypes.encryption;
                MainWnd.OnPboxzOpened(args[0], ForceActionType.ForceDecrypt);
            }
            else if (shellExt >= 0 && shellExt + 2 < args.Length && args[shellExt + 1] == "--decrypt")
            {
                // pboxz opened via context menu -> decrypt pboxz always
                _forceType = ForceActionType.ForceDecrypt;
                // Example: ["--from-shell-ext","--decrypt","a.pboxz"] gives shellExt 0, passes 0 +
                // 2 < 3, and opens args[2].
                type = PanelTypes.encryption;
                // The archive path follows the two flags.
                MainWnd.OnPboxzOpened(args[shellExt + 2], ForceActionType.ForceDecrypt);
            }
            else if (shellExt >= 0 && shellExt + 1 < args.Length && args[shellExt + 1] == "--encrypt")
            { 
                // files opened via drop on context menu -> encrypt only
                if (LicenseManager.License.IsTrialExpired())
                {
                    // An expired trial blocks encryption: preferences are disabled, the overlay is
                    // shown, and type stays main.
                    MainWnd.enableTopPanelButton(PanelTypes.preferences, false);
                    MainWnd.ShowTrialExpiredOverlay();
                }
                else
                {
                    _forceType = ForceActionType.ForceEncrypt;

                    CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                    {
                        {"Window", "From ShellExtension"}
                    });


                    // Example: ["--from-shell-ext","--encrypt","x","y"] passes 0 + 1 < 4, and
                    // Skip(2) yields x and y; with nothing after the flags the array is empty.
                    type = PanelTypes.encryption;
                    // Every argument after the two flags is a file to encrypt.
                    MainWnd.OnContextMenuOpened(args.Skip(shellExt + 2).ToArray(), ForceActionType.ForceEncrypt);
                }
            }
            else if (args.Contains("--about"))
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                {
                    {"Window", "About"}
                });

                type = PanelTypes.about;
            }
            else if (args.Contains("--prefs"))
            {
                // Preferences open only on a live trial; otherwise type stays main and the trial
                // overlay is shown instead.
                if (!LicenseManager.License.IsTrialExpired())
                {
                    type = PanelTypes.preferences;
                    CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                    {
                        {"Window", "Preferences"}
                    });
                }
                else
                {
                    MainWnd.enableTopPanelButton(PanelTypes.preferences, false);
                    MainWnd.ShowTrialExpiredOverlay();
                }
            }

            // The window is shown and activated on every path through the chain above, blocked
            // ones included.
            MainWnd.showPanel(type);
            MainWindow.Show();
            MainWnd.restoreAndActivate();

            // Read from Environment.GetCommandLineArgs, the current process's command line, not
            // from args; when set, the expired-trial handling is queued once through
            // performActionAfterTimeout with 1000.
            _dbgTrial = Environment.GetCommandLineArgs().Contains("--dbg-trial");
            if (_dbgTrial)
            {
                Utils.performActionAfterTimeout(1000, performOnLicenseExpiredAction);
            }
        }

        /// <summary>
        /// Returns true when the license forbids work, after closing any open window and letting
        /// LicenseManager finish the error; callers must return at once.
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork(null))
            {
                MainWindow?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }

            return false;
        }
    }

    public class EncryptFilesLicenseApplyInfo : LicenseApplyInfo
    {
        /// <summary>
        /// Answers true unconditionally, so wherever this is consulted the tool may keep working
        /// after a signed trial has expired.
        /// </summary>
        public override bool canWorkAfterSignedTrialExpired()
        {
            return true;
        }
    }
}
