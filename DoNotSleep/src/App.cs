/*
 * Keeps a single-instance tool's "do not sleep" mode. The first launch starts the WPF application,
 * and later launches are handled by OnSecondInstance with their own arguments. Both paths either
 * toggle the mode through MainDoNotSleepLogic or open a preferences or info window through
 * OpenWindow. The running-mode flags live in _runningMode and are copied to shared memory for
 * other tools. The on/off state is reported through CEPScheduler and the tool channel. The process
 * ends when tryShutdown finds no window and no CLOCK flag, or directly from TurnOff and the
 * turn-off timer.
 */
using StateCommon;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Controls;
using Strings = DoNotSleep.Properties.Strings;

namespace DoNotSleep
{
    public partial class App : ToolboxCommon.ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        /// <summary>
        /// True while the mode is on. MainDoNotSleepLogic flips it, so each plain launch alternates
        /// between TurnOn and TurnOff.
        /// </summary>
        private Boolean DoNotSleep = false;
        private MainWindow _appWindow = null;
        private DoNotToolsController _doNotSleepController;
        private SharedMemory _sharedToolState;
        /// <summary>
        /// Flags parsed from launch arguments. They are written to shared memory whenever they
        /// change, and the CLOCK flag keeps tryShutdown from ending the process.
        /// </summary>
        private RunningMode _runningMode;
        private BitmapImage toolRed = null;
        private BitmapImage toolOff = null;
        private StateToolClient _toolChannel;
        private ApplicationType Type = ApplicationType.APP_TYPE_NOT_DISTURB;
        private const string ST_TOOL_SCHEDULE_NAME = "SleepTimer.exe";
        private static DoNotSleepPreferences _prefs = null;
        /// <summary>
        /// Created on first read and then reused for the whole process, so the controller, the
        /// notification text and the preferences panel all read one object.
        /// </summary>
        public static DoNotSleepPreferences Prefs
        {
            get { if (_prefs == null) _prefs = new DoNotSleepPreferences(); return _prefs; }
        }

        public void OnFirstInstance(string[] args)
        {
            // The channel must exist before Run, because Run raises OnStartup, whose toggle path
            // reports state through SendActiveState and _toolChannel.
            _toolChannel = new StateToolClient(new ToolboxCommon.Communication.ToolIdentity("DoNotSleep"), this);
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary { { "Type", _launchType } });
            Type = GetStateToolTypeFromArgs(args);
            // Blocks until the application exits, so the quit event is logged after shutdown.
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {        
            //If comes from scheduler then we need to manipulate and do differents actions
            _runningMode = StateDefines.CalculateNewRunningMode(_runningMode, args);
            
            // The new flags are merged from the previous ones and the arguments, then published.
            // If they include CLOCK, tryShutdown at the end leaves the process running.
            if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);

            ApplicationType newType = GetStateToolTypeFromArgs(args);
            // A launch without a window request toggles the mode, so launching again while it is
            // on turns it off.
            if (newType == ApplicationType.APP_TYPE_NOT_DISTURB)
            {
                MainDoNotSleepLogic();
            }
            else
            {
              OpenWindow(newType);
            }

            if (Type != ApplicationType.APP_TYPE_NOT_DISTURB)
                Type = newType;

            // Ends the process if this launch left no window open and no CLOCK flag.
            tryShutdown();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            toolRed = new BitmapImage(new Uri("pack://application:,,,/Images/toolRed.ico"));
            toolOff = new BitmapImage(new Uri("pack://application:,,,/Images/toolIcon.ico"));
            _runningMode = StateDefines.GetTypeFromArgs(e.Args);
            _sharedToolState = new SharedMemory(StateDefines.DO_NOT_SLEEP_MAP_ID);

            //If another sleep tool is also running we need to show a warning
            ToolsConflicted conflicts = StateController.OtherToolsInConflict(ToolsConflicted.TOOLS_CONFLICT_SLEEP_TIMER);
            // A conflicting sleep tool only produces a warning. Startup continues, and the mode is
            // still published and toggled below.
            if (conflicts != ToolsConflicted.TOOLS_CONFLICT_NONE)
            {
                String sleepTimerName = ToolsIDs.getLocalizedToolNameById("SleepTimer");
                String message = String.Format(StateCommon.Properties.Strings.warningSleepTimer, sleepTimerName );
                MsgBox.showModal(ToolboxCommon.StringSubsitution.ReplaceParams(message), Strings.toolName);
            }
            _sharedToolState.SetData(_runningMode);
            // The controller gets the duration as it stands at startup. Later changes reach it
            // through ScheduleTurningOffIfNeeded.
            _doNotSleepController = new DoNotToolsController("DoNotSleep", Prefs.DoNotSleepDuration);
            _doNotSleepController.OnTurnOffTimerTicked += doNotSleepController_OnTurnOffTimerTicked;
            ApplicationType type = GetStateToolTypeFromArgs(e.Args);
            if (type != ApplicationType.APP_TYPE_NOT_DISTURB)
            {
                OpenWindow(type);
            }
            else
            {
                MainDoNotSleepLogic();
            }
        }

        void doNotSleepController_OnTurnOffTimerTicked()
        {
            // While a visible window is open, the tick is ignored and the mode stays on. Otherwise
            // the mode is turned off and the process exits.
            if (this._appWindow == null || !this._appWindow.IsVisible)
            {
                TurnOff();
                Current.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Releases the shared-memory region opened in OnStartup. The null check covers an exit
            // before it was created.
            if (_sharedToolState != null)
                _sharedToolState.Close();
            base.OnExit(e);
        }

        private void MainDoNotSleepLogic()
        {
            // On license failure, disableOnLicense has already turned the mode off and started the
            // license-error exit, so nothing is toggled.
            if (disableOnLicense())
                return;

            //Normal behavior
            if (DoNotSleep == false)
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }

        private void TurnOff()
        {
            bool? prefMode = (bool?)SharedMemory.GetDataSingleFromHashTable<object>(StateDefines.PRES_MODE_PREF_MAP_ID, "DoNotSleep");
            RunningMode presMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
            RunningMode sleepMode = SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID);
            // The controller is disabled unless all three hold: the sleep timer's mode has CLOCK,
            // the presentation mode has CLOCK, and this tool's presentation preference is true. A
            // missing preference reads as false, so with CLOCK, CLOCK and null the first branch
            // runs.
            if (!sleepMode.HasFlag(RunningMode.RUNNING_MODE_CLOCK) || (!presMode.HasFlag(RunningMode.RUNNING_MODE_CLOCK) || (presMode.HasFlag(RunningMode.RUNNING_MODE_CLOCK) && !prefMode.GetValueOrDefault())))
            {
                _doNotSleepController.disableDoNotMode(true);
                SendActiveState(false);
                // Checked before DoNotSleep is cleared below, so the "inactive" notification
                // appears only when the mode was actually on.
                if (DoNotSleep) showNotification(false);
            }
            else
            {
                //DoNotSleep is on and presentationMode is on
                //But DoNotSleep will be turned off at apply time
                SendActiveState(false);
                // In this branch the controller is left enabled. Only the state report and the
                // login task are removed.
                _doNotSleepController.deleteTaskScheduleAtLogin();              
            }
            
            DoNotSleep = false;
            // Every turn-off ends the process, whichever branch ran.
            Shutdown();
            return;
        }

        private void TurnOn()
        {
            DoNotSleep = true;
            _doNotSleepController.enableDoNotMode();
            SendActiveState(true);
            // When base.isRestoreRestart is set, the mode is re-enabled without the "active"
            // notification.
            if (!base.isRestoreRestart)
                showNotification(true);
        }

        /// <summary>
        /// Returns true after turning the mode off, closing any window and handing over to the
        /// license error handling. Callers then stop their own work.
        /// </summary>
        internal bool disableOnLicense()
        {
            if (!ToolboxCommon.License.LicenseManager.canContinueWork())
            {
                TurnOff();
                if (_appWindow != null) _appWindow.Close();
                ToolboxCommon.License.LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            //remove Preferences and Info
            _runningMode &= ~(RunningMode.RUNNING_MODE_PREFERENCES | RunningMode.RUNNING_MODE_INFO);
            if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
            _appWindow = null;
            tryShutdown();
        }

        private void OpenWindow(ApplicationType type)
        {
            if (disableOnLicense())
                return;

            // Only preference and info requests are logged, and the log names the info page
            // "About".
            if (type == ApplicationType.APP_TYPE_PREFERENCES || type == ApplicationType.APP_TYPE_INFO)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary {
                    { "Window", type == ApplicationType.APP_TYPE_PREFERENCES ? "Preferences" : "About" }
                });
            }

            // Singleton logic
            if (_appWindow != null && _appWindow.IsVisible)
            {
                // A visible window is reused and switched to the requested panel instead of
                // opening a second one.
                _appWindow.restoreAndActivate();
                if (type == ApplicationType.APP_TYPE_PREFERENCES)
                {
                    _appWindow.showPanel(PanelTypes.PAGE_TYPE_PREFERENCES);
                }
                else if (type == ApplicationType.APP_TYPE_INFO)
                {
                    _appWindow.showPanel(PanelTypes.PAGE_TYPE_INFO);
                }
            }
            else
            {
                MainWindow newWindow = null;
                if (type == ApplicationType.APP_TYPE_PREFERENCES)
                {
                    newWindow = new MainWindow(PanelTypes.PAGE_TYPE_PREFERENCES);
                }
                else if (type == ApplicationType.APP_TYPE_INFO)
                {
                    newWindow = new MainWindow(PanelTypes.PAGE_TYPE_INFO);
                }
                // Subscribing before Show lets appWindowClosed clear the window flags whenever
                // this window closes.
                newWindow.Closed += appWindowClosed;
                newWindow.Show();
                newWindow.restoreAndActivate();
                // A previous window that is no longer visible is closed before the field moves to
                // the new one.
                if (_appWindow != null) _appWindow.Close();
                _appWindow = newWindow;
            }
        }

        /// <summary>
        /// Only the current window's close clears the preference and info flags and may end the
        /// process. A replaced window closing later changes nothing.
        /// </summary>
        private void appWindowClosed(object sender, EventArgs e)
        {
            //remove Preferences and Info
            if (sender == _appWindow)
            {
                _runningMode &= ~(RunningMode.RUNNING_MODE_PREFERENCES | RunningMode.RUNNING_MODE_INFO);
                if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
                _appWindow = null;
                tryShutdown();
            }
        }

        /// <summary>
        /// Reports start or stop, with the current duration preference, to CEPScheduler, then sets
        /// the tool state on the channel.
        /// </summary>
        private void SendActiveState(bool active)
        {
            CEPScheduler.changeState("DoNotSleep", active ? CEP.ACTION_START : CEP.ACTION_STOP, new CEPDictionary { { "Duration", Prefs.DoNotSleepDuration } });
            _toolChannel.SetToolState(active ? ToolStates.State_On : ToolStates.State_Off);
        }
   
        private void showNotification(bool active)
        {
            string msg = Strings.dontSleepActive;
            // Durations with no case here, such as the default Permanent, keep the generic
            // "active" text.
            switch (Prefs.DoNotSleepDuration)
            {
                case DurationOption.Until_the_end_of_the_day:
                    msg = Strings.dontSleepActiveUntilEndOfDay;
                    break;
                case DurationOption._6_Hours:
                    msg = Strings.dontSleepActive6Hours;
                    break;
                case DurationOption._3_Hours:
                    msg = Strings.dontSleepActive3Hours;
                    break;
                case DurationOption._1_Hour:
                    msg = Strings.dontSleepActive1Hour;
                    break;
            }

            var notification = new ToolboxCommon.Notifications.Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico")
            {
                Title = active ? msg : Strings.dontSleepInActive
            };
            _toolChannel.SetActivateTool(true);
            notification.show();
            tryShutdown();
        }

        /// <summary>
        /// Called by the preferences panel when the duration changes, so the controller can
        /// reschedule its turn-off.
        /// </summary>
        public void ScheduleTurningOffIfNeeded()
        { 
            _doNotSleepController.scheduleTurningOffIfNeeded();
        }

        private void tryShutdown() {
            Utils.execInDispatcher( delegate ()
            {
                // With _appWindow null and _runningMode holding only PREFERENCES, the condition
                // holds and the process shuts down. If CLOCK is also set, it keeps running.
                if (_appWindow == null && !this._runningMode.HasFlag(RunningMode.RUNNING_MODE_CLOCK))
                {
                    Shutdown();
                }
            });
        }
        
        /// <summary>
        /// Base-class hook that turns the mode off, reports the off state and ends the process.
        /// </summary>
        protected override void onTurnOffEvent()
        {
            TurnOff();
            SendActiveState(false);
            Shutdown();
        }
    }
}
