/*
 * Single-instance WPF application that hosts one recording tool and toggles recording from
 * launches and toolbox events. initialize stores the tool's identity and icons, hooks session
 * ending and the toolbox exit request, and creates preferences and shared memory. It must run
 * before OnFirstInstance, whose Run triggers OnStartup, which creates Recorder. Later launches
 * arrive through OnSecondInstance and either open a window or start and stop recording. Each start
 * or stop is reported through sendActiveState to the shared memory and the tool channel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using RecordCommon.Properties;

using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace RecordCommon
{
    public partial class RecordApplication : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        static BitmapImage toolboxIconImage;
        static BitmapImage toolboxRedImage;

        private static string KEEP_FILES_ARG = "--keep-parts";
        public static string ToolName { get; private set; }
        static internal string ToolAppIconPath { get; private set; }
        static internal RecordType ToolType { get; private set; }
        static internal bool KeepPartsFiles { get; private set; }
        static internal string ToolId { get; private set; }

        static internal MainWindow MainWnd { get; private set; }

        static public RecordPreferences Prefs { get; private set; }
        static public FolderPreferences FolderPrefs => FilesHelper.FolderPrefs;

        static internal RecordHelper Recorder { get; private set; }

        private SharedMemory _sharedMemory;
        private Client _toolChannel;

        /// <summary>
        /// Chosen from the launch arguments before Run, then read by OnStartup to decide between
        /// opening a window and recording.
        /// </summary>
        private ApplicationType Type = ApplicationType.MAIN;

        public RecordApplication()
        {

        }

        public void initialize(string toolName, string toolId,
                                RecordType toolType ,string toolAppIconPath,
                                string toolboxIconPath, string toolboxActiveIconPath)
        {
            ToolName = toolName;
            ToolAppIconPath = toolAppIconPath;
            ToolType = toolType;
            ToolId = toolId;

            SessionEnding += (s, e) =>
            {
                forceFinalize();
            };

            _toolChannel = new Client( new ToolIdentity(toolId));
            _toolChannel.OnExitFromTool += (s) =>
            {
                // A toolbox exit request stops any recording before the window closes and the app
                // shuts down.
                if (Recorder.IsRecordInProgress)
                {
                    Recorder.doStopRecord();
                    sendActiveState(false);
                }

                MainWindow?.Close();

                Shutdown();
            };

            Prefs = new RecordPreferences(toolId);

            toolboxIconImage = new BitmapImage(new Uri(toolboxIconPath));
            toolboxRedImage = new BitmapImage(new Uri(toolboxActiveIconPath));

            _sharedMemory = new SharedMemory(CommonDefines.RECORDING_TOOLS_ID);
        }

        public void OnFirstInstance(string[] args)
        {
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType }});
            if (closeOnLicenseExpired())
            {
                return;
            }
            Type = GetStateToolTypeFromArgs(args);
            KeepPartsFiles = args.Contains(KEEP_FILES_ARG);

            // Blocks until shutdown, after which the inactive state is reported.
            Run();
            sendActiveState(false);
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            // A null Recorder means OnStartup has not run yet, so the launch is ignored.
            if (closeOnLicenseExpired() || Recorder == null)
            {
                return;
            }

            // A hotkey launch can only stop a recording and never starts one.
            if (args.Contains(Defines.LaunchFromHotkeyPrm)) 
            {
                if(Recorder.IsRecordInProgress)
                {
                    Recorder.doStopRecord();
                    sendActiveState(false);
                }
                return;
            }

            var type = GetStateToolTypeFromArgs(args);
            if (type == ApplicationType.MAIN)
            {
                // An open main window takes priority: it is brought forward and recording is left
                // as it is.
                if (MainWnd != null)
                {
                    MainWnd.restoreAndActivate();
                }
                else if (Recorder.IsRecordInProgress)
                {
                    Recorder.doStopRecord();
                    sendActiveState(false);
                }
                else
                {
                    mainLogic(args);
                }
            }
            else
            {
                openWindow(type); 
                Type = type;
            }
        }

        bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Reports inactive first. If a recording is running it is stopped, and Shutdown is not
        /// called in that branch; otherwise the app shuts down at once.
        /// </summary>
        void forceFinalize()
        {
            sendActiveState(false);

            if (Recorder != null && Recorder.IsRecordInProgress)
            {
                Recorder.doStopRecord();
            }
            else
            {
                Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Created after the base startup and before any window, since windows and panels bind
            // to it.
            Recorder = new RecordHelper();

            if (Type != ApplicationType.MAIN)
                openWindow(Type);
            else
                mainLogic(Environment.GetCommandLineArgs());
        }

        static internal void shutdownIfPossible()
        {
            // Exits only when no recording or post-processing is running and the main window is
            // missing or hidden.
            if (!Recorder.IsRecordInProgress && !Recorder.IsInPostProcess && 
                (MainWnd == null || !MainWnd.IsVisible))
            {
                Current.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The recorder is finalised before the inactive state is reported and the base exit
            // runs.
            Recorder.finalize();
            sendActiveState(false);
            base.OnExit(e);
        }

        private void openWindow(ApplicationType type)
        {
            if (type == ApplicationType.ABOUT ||
                type == ApplicationType.PREFERENCES)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary { { "Window", type == ApplicationType.PREFERENCES ? "Preferences" : "About" } });
            }

            // A visible window is reused and switched to the requested panel rather than being
            // replaced.
            if (MainWnd != null && MainWnd.IsVisible)
            {
                MainWnd.WindowState = WindowState.Normal;
                MainWnd.Activate();
                if (type == ApplicationType.PREFERENCES)
                {
                    MainWnd.showPanel(PanelTypes.Preferences);
                }
                else if (type == ApplicationType.ABOUT)
                {
                    MainWnd.showPanel(PanelTypes.About);
                }

                return;
            }

            if (type == ApplicationType.PREFERENCES)
            {
                MainWnd = new MainWindow(PanelTypes.Preferences);
            }
            else if (type == ApplicationType.ABOUT)
            {
                MainWnd = new MainWindow(PanelTypes.About);
            }
            else
            {
                MainWnd = new MainWindow();
            }

            // Clearing MainWnd lets the next launch create a new window and may end the app when
            // nothing else is running.
            MainWnd.Closed += (s, e) =>
            {
                MainWnd = null;
                shutdownIfPossible();
            };

            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }

        public void mainLogic(string[] args)
        {
            // A visible delay countdown counts as active, so a trigger during the countdown stops
            // rather than starting again.
            if (!Recorder.IsRecordInProgress && !Recorder.DelayCounterVisible)
            {
                int idx = Array.IndexOf(args, "--delay");
                // For args app --delay 5, idx is 1 and 1 < 2, so Delay becomes 5. A trailing or
                // non-numeric --delay value gives 0.
                if (idx >= 0 && 
                    idx < (args.Length - 1) && 
                    Int32.TryParse(args[idx+1], out int v))
                {
                    RecordHelper.Delay = v;
                }
                else
                {
                    RecordHelper.Delay = 0;
                }

                Recorder.doStartRecord();
                sendActiveState(true);
            }
            else
            {
                Recorder.doStopRecord();
                sendActiveState(false);
            }
        }

        private void sendActiveState(bool active)
        {
            // The active flag goes both to the shared memory and to the tool channel as Active or
            // Inactive.
            _sharedMemory.SetData(active);
            _toolChannel.SetToolState(active ? ToolStates.Active : ToolStates.Inactive, false);
        }

        internal static void sendBlinkToAgent(bool blink)
        {
            // Sends the red icon while blinking and the normal toolbox icon otherwise, encoded as
            // PNG, through the running instance's channel.
            ImagePacket pkt = new ImagePacket();
            pkt.asPng(blink ? toolboxRedImage : toolboxIconImage);
            Instance._toolChannel.sendCommand(pkt);
        }

        /// <summary>
        /// Toolbox exit and turn-off events both go through forceFinalize, so a running recording
        /// is stopped instead of the app closing immediately.
        /// </summary>
        protected override void onExitEvent()  
        { 
            forceFinalize();
        }
        protected override void onTurnOffEvent() 
        { 
            forceFinalize();
        }

        /// <summary>
        /// Null when Application.Current is not a RecordApplication.
        /// </summary>
        internal static RecordApplication Instance => Current as RecordApplication;
    }
}
