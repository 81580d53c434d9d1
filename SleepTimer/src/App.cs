/*
 * Runs a single-instance tool that counts down a chosen number of minutes and then has
 * ActionController put the computer to sleep or shut it down. Startup creates a shared-memory
 * block holding the RunningMode flags (Opened, CountDown) and reports the tool as On over the tool
 * channel; each later change to the window or the countdown writes the flags back. MainWindow
 * raises start and cancel events, and start builds a one-second DispatcherTimer whose tick
 * decrements _time, redraws the progress shape, sends a progress image to the agent and shows
 * warnings at 60 and 30 seconds. At zero the chosen action is applied and a further five-second
 * counter then cancels the window. The app shuts itself down once no window is open and no
 * countdown is running.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using StateCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using ToolboxCommon.Notifications;
using Communication = ToolboxCommon.Communication;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using Strings = SleepTimer.Properties.Strings;

namespace SleepTimer
{
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        private static readonly ToolIdentity _toolId = new ToolIdentity("SleepTimer");
        /// <summary>
        /// Static, so App.Prefs is readable from MainWindow; the tick re-reads the durations from
        /// it every second.
        /// </summary>
        private static SleepTimerPrefs _prefs = new SleepTimerPrefs();

        public static SleepTimerPrefs Prefs => _prefs;

        /// <summary>
        /// Null whenever no window is open; mainWnd_Closed resets it, and the countdown keeps
        /// running without a window, so every use here checks it first.
        /// </summary>
        private static MainWindow _mainWnd = null;

        /// <summary>
        /// Null when no countdown exists; stopAndResetTimer clears it, and MainWindow.preparePanels
        /// reads it to learn whether a countdown is already running.
        /// </summary>
        public DispatcherTimer _timer;
        /// <summary>
        /// Remaining countdown time, set in initializeTimer and lowered by one second on each tick.
        /// </summary>
        private TimeSpan _time;
        private ActionController _actionController;
        private SharedMemory _sharedToolState = null;
        private RunningMode _runningMode;
        /// <summary>
        /// Latest frozen progress shape; OnSecondInstance reuses it to redraw a reopened window
        /// without waiting for a tick.
        /// </summary>
        private StreamGeometry _circleArea;
        private const int CIRCLE_HEIGHT = 240;
        private double _cachedDpi;

        private DispatcherTimer lastSecondsTimer;

        private Client _toolChannel = new Client(_toolId);

        /// <summary>
        /// base.Run blocks for the whole life of the application, so CEP.ACTION_QUIT is logged only
        /// after the app has shut down.
        /// </summary>
        public void OnFirstInstance(string[] args)
        {
            // An exit request from the tool channel closes an existing window but never creates
            // one.
            _toolChannel.OnExitFromTool += (s) =>
            {
                var wnd = getMainWindow(createIfNotExists: false);
                wnd?.ForceClose();
            };

            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType }, { "TrialExpired", ToolboxCommon.License.LicenseManager.License.IsTrialExpired() } });
            base.Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            // A later launch (re)opens the window; the countdown bit stays the timer's.
            _runningMode |= RunningMode.Opened;
            // Stays null when OnStartup returned early because the license check failed.
            if (_sharedToolState != null)
            {
                _sharedToolState.SetData(_runningMode);
            }


            if (closeOnLicenseExpired())
            {
                return;
            }

            HandleArgs(args);
            // A launch from the notification's Cancel button has already been handled by
            // HandleArgs, so the window is not brought forward.
            if (args.Contains(StateDefines.NotificationArgument))
                return;

            if (_circleArea != null)
            {
                _mainWnd.SendProgress(_circleArea);
            }

            getMainWindow().restoreAndActivate();
        }

        /// <summary>
        /// The license check runs before the shared memory, the system-event handlers and the On
        /// state are set up, so a blocked start leaves none of them behind.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (closeOnLicenseExpired())
            {
                return;
            }

            _runningMode = RunningMode.Opened;
            _sharedToolState = new SharedMemory(StateDefines.SLEEP_TIMER_MAP_ID);
            _sharedToolState.SetData(_runningMode);

            // Both handlers only call Stop: _timer, _time and the sleep mode set through
            // ActionController keep their values.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            _toolChannel.SetToolState(ToolStates.On);

            HandleArgs(e.Args);
        }

        public override void performOnLicenseExpiredAction()
        {

        }

        private bool disableOnLicense()
        {
            if (!LicenseManager.canContinueWork())
            {
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (_timer != null && _timer.IsEnabled && e.Mode == PowerModes.Suspend)
            {
                _timer.Stop();
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (_timer != null && _timer.IsEnabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// A notification launch cancels the countdown, the About argument opens the window on the
        /// About panel, and any other launch just makes sure the window exists.
        /// </summary>
        private void HandleArgs(string[] args)
        {
            if (args.Contains(StateDefines.NotificationArgument))
            {
                notification_Action();
                return;
            }

            if (args.Contains(AboutArgument))
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                getMainWindow(panelId: PanelTypes.AboutWindow).showPanel(PanelTypes.AboutWindow);
            }
            else
            {
                getMainWindow();
            }
        }

        /// <summary>
        /// Creates the window on the requested panel and hooks its events; an existing window only
        /// switches panel; with createIfNotExists false and no window it returns null.
        /// </summary>
        private MainWindow getMainWindow(PanelTypes panelId = PanelTypes.Tracker, bool createIfNotExists = true)
        {
            if (_mainWnd == null && createIfNotExists)
            {
                _mainWnd = new MainWindow(panelId);
                // A window created while a countdown runs shows the remaining time at once instead
                // of waiting for the next tick.
                if (_timer != null)
                    _mainWnd.UpdateTimeFormat(_time);

                _mainWnd.OnCountdownStarted += _mainWnd_OnCountdownStarted;
                _mainWnd.OnCountdownCancelled += _mainWnd_OnCountdownCancelled;
                _mainWnd.ShowActivated = true;
                _mainWnd.Closed += mainWnd_Closed;
                _mainWnd.Show();
            }
            else if (_mainWnd != null)
            {
                _mainWnd.showPanel(panelId);
            }

            return _mainWnd;
        }

        private void initializeTimer()
        {
            // A non-zero TestSleepAfterDuration overrides the chosen duration; with it at 0 and
            // SleepAfterDuration ThirtyMins, _time starts at 30:00.
            if (Prefs.TestSleepAfterDuration != 0)
                _time = TimeSpan.FromMinutes(Prefs.TestSleepAfterDuration);
            else
                _time = TimeSpan.FromMinutes((int)Prefs.SleepAfterDuration);
            _actionController = new ActionController(_time);
            if (_mainWnd != null)
                _mainWnd.UpdateTimeFormat(_time);
            // OR keeps the Opened bit so readers of the shared state see both window and
            // countdown.
            _runningMode |= RunningMode.CountDown;

            if (_sharedToolState != null)
            {
                _sharedToolState.SetData(_runningMode);
            }

            _toolChannel.SetToolState(ToolStates.On);

            // The tick runs on the UI dispatcher, so it can touch the window and the fields here
            // without locking.
            _timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (e, g) =>
            {
                if (_mainWnd != null)
                    _mainWnd.UpdateTimeFormat(_time);
                // The zero value is shown on the window before the action runs; only non-zero
                // times are decremented.
                if (_time == TimeSpan.Zero)
                {
                    OnCountdownStopped();
                }
                else
                {
                    _time = _time.Add(TimeSpan.FromSeconds(-1));
                }

                // The test follows the decrement, so a warning appears on the tick where the time
                // becomes 60 or 30 seconds; a one-minute countdown goes from 60 straight to 59 and
                // so gets only the 30-second warning.
                if (_time.TotalSeconds == 60 || _time.TotalSeconds == 30)
                {
                    showNotification((short)_time.TotalSeconds);
                }

                var totalTime = Prefs.TestSleepAfterDuration != 0 ? Prefs.TestSleepAfterDuration : (int)Prefs.SleepAfterDuration;
                // Fraction of the countdown already elapsed: with a 30-minute total and 7:30 left,
                // 1 - 7.5 / 30 = 0.75; it reaches 1 at zero.
                var progress = 1 - _time.TotalMinutes / totalTime;
                _circleArea = calculateNewGeometry(progress);
                if (_mainWnd != null)
                    _mainWnd.UpdateTimeFormat(_time);
                if (_mainWnd != null)
                    _mainWnd.SendProgress(_circleArea);
                sendProgressToAgent(progress);

                // After the zero tick _timer is null, so with no window open the app reports Off
                // and exits here.
                if ((_timer == null && _mainWnd == null) || (_mainWnd == null && !_timer.IsEnabled))
                {
                    _toolChannel.SetToolState(ToolStates.Off);
                    this.Shutdown();
                }
            }, Current.Dispatcher);

            // Switched back off with false in stopAndResetTimer.
            _actionController.ChangeSleepMode(true);
            _timer.Start();
        }

        private StreamGeometry calculateNewGeometry(double percent)
        {
            var streamGeo = Utils.prepareCountdownShape(percent, CIRCLE_HEIGHT);
            // A frozen geometry is immutable and can be handed to the window and kept in
            // _circleArea.
            streamGeo.Freeze();
            return streamGeo;
        }

        /// <summary>
        /// Blocks cancelling, then counts fivesecs from 5 down to 0 over five ticks; the sixth tick
        /// stops this timer and cancels the window, which raises OnCountdownCancelled and so
        /// reaches _mainWnd_OnCountdownCancelled.
        /// </summary>
        private void ShowCounterForLastFiveSeconds()
        {
            if (_mainWnd != null)
                _mainWnd.DisableCancellation();

            TimeSpan fivesecs = TimeSpan.FromSeconds(5);

            lastSecondsTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (e, g) =>
            {
                if (fivesecs == TimeSpan.Zero)
                {
                    lastSecondsTimer.Stop();
                    if (_mainWnd != null)
                        _mainWnd.Cancel();
                }
                else
                {
                    fivesecs = fivesecs.Add(TimeSpan.FromSeconds(-1));
                }
            }, Current.Dispatcher);

            lastSecondsTimer.Start();
        }

        private void OnCountdownStopped()
        {
            // The timer is stopped and the action applied first; the five-second counter and the
            // cleared CountDown bit follow.
            stopAndResetTimer(true);

            ShowCounterForLastFiveSeconds();
            _runningMode &= ~RunningMode.CountDown;
            if (_sharedToolState != null)
            {
                _sharedToolState.SetData(_runningMode);
            }
        }

        /// <summary>
        /// Stops and forgets the countdown, undoes the sleep mode change, clears the agent image
        /// and reports Off; with applyAction it then sleeps or shuts down, passing true to Shutdown
        /// for ForceShutdown and false for Shutdown.
        /// </summary>
        private void stopAndResetTimer(bool applyAction)
        {
            if (_timer != null)
                _timer.Stop();
            if (_actionController != null)
                _actionController.ChangeSleepMode(false);
            _timer = null;
            sendProgressToAgent(1); //remove percentage counter from the agent
            _toolChannel.SetToolState(ToolStates.Off);
            if (applyAction && _actionController != null)
            {
                if (Prefs.TimerAction == TimerAction.Sleep)
                    _actionController.Sleep();
                else
                    _actionController.Shutdown(Prefs.TimerAction == TimerAction.Shutdown ? false : true);
            }
        }

        /// <summary>
        /// Clears the CountDown bit and stops without running the sleep or shutdown action.
        /// </summary>
        private void _mainWnd_OnCountdownCancelled()
        {
            _runningMode &= ~RunningMode.CountDown;
            if (_sharedToolState != null)
            {
                _sharedToolState.SetData(_runningMode);
            }
            stopAndResetTimer(applyAction: false);
        }

        private void _mainWnd_OnCountdownStarted(object sender)
        {
            // Resets the window's circle to the empty shape (progress 0) before the new countdown
            // starts; the event comes from the window, so it already exists.
            getMainWindow(createIfNotExists: false).UpdateCircleRotation(Utils.prepareCountdownShape(0, CIRCLE_HEIGHT));
            initializeTimer();
        }

        private void mainWnd_Closed(object sender, EventArgs e)
        {
            // With no running countdown, closing the window ends the app; otherwise the countdown
            // goes on in the background and the tick shuts the app down later.
            if (_timer == null || !_timer.IsEnabled)
            {
                _toolChannel.SetToolState(ToolStates.Off);
                this.Shutdown();
            }
            _mainWnd = null;
            _runningMode &= ~RunningMode.Opened;
            if (_sharedToolState != null)
            {
                _sharedToolState.SetData(_runningMode);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            _toolChannel.SetToolState(ToolStates.Off);
        }

        /// <summary>
        /// Closes any open window without creating one before handing the license error on.
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                var mainWnd = getMainWindow(createIfNotExists: false);
                mainWnd?.ForceClose();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the agent an image whose shaded fraction is 1 - progress; at progress 0.75 a
        /// quarter remains and the text is the formatted _time, while progress of exactly 1 sends
        /// empty text.
        /// </summary>
        internal void sendProgressToAgent(double progress)
        {
            string formattedTime = string.Empty;
            if (progress != 1) //remove drawing for complete progress.
            {
                formattedTime = Utils.formatTime(_time);
            }

            // The DPI is cached so images keep the last window's scale after the window has
            // closed; before any window has existed it is 0.
            if (_mainWnd != null)
                _cachedDpi = VisualTreeHelper.GetDpi(_mainWnd).PixelsPerDip;
            Image runningImage = FindResource("runningImage") as Image;
            var data = Utils.prepareProgressImage(_cachedDpi, runningImage.Source, 1f - progress, 96f, Brushes.Red, formattedTime);
            var imagePacket = new ImagePacket();
            // The image is encoded as TIFF inside an ImagePacket before being sent over the tool
            // channel.
            imagePacket.asTiff(data);
            _toolChannel.sendCommand(imagePacket);
        }

        public void showNotification(short timeRemainingSecs)
        {
            Notification notif = new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
            notif.ActionButtonTitle = Strings.cancel;
            notif.Title = Strings.toolName;
            if (Prefs.TimerAction == TimerAction.Sleep)
            {
                // 30 seconds or less picks the thirty-second wording, anything else the one-minute
                // wording.
                notif.InformativeText = string.Format(Strings.notifSleepActionWarning, timeRemainingSecs <= 30 ? Strings.thirtySecs : Strings.oneMin);
            }
            else
            {
                notif.InformativeText = string.Format(Strings.notifShutActionWarning, timeRemainingSecs <= 30 ? Strings.thirtySecs : Strings.oneMin);
            }
            // The button starts the entry assembly again with NotificationArgument; when the app
            // is already running, that launch arrives through OnSecondInstance and HandleArgs
            // calls notification_Action.
            notif.ButtonAction = new ExecuteAction(Path.GetFileName(Assembly.GetEntryAssembly().Location), StateDefines.NotificationArgument);

            notif.show();
        }

        private void notification_Action()
        {
            // Stops without applying the action; Cancel on the window raises OnCountdownCancelled,
            // so the stop path runs once more, while with no window the app just exits.
            stopAndResetTimer(applyAction: false);

            if (_mainWnd != null)
            {
                _mainWnd.Cancel();
            }
            else
            {
                this.Shutdown();
            }
        }
    }
}
