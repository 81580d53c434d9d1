/*
 * Runs a single-instance tool that switches a set of effects on and off. The effects are hiding
 * desktop icons, do-not-disturb and keeping the machine awake, each enabled in Prefs. A launch can
 * also open a Preferences or About window instead. The first launch goes through OnFirstInstance
 * and OnStartup, and later launches reach OnSecondInstance with their arguments. After each change
 * the running-mode flags are written to one shared memory map and the effect flags to another.
 * Turning an effect off leaves it alone while another tool's map still has StateOn set. The
 * process ends once no window is open and StateOn is clear.
 */
using StateCommon;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using ToolboxCommon.Notifications;
using ToolboxCommon.Controls;
using PresentationMode.Properties;

namespace PresentationMode
{
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
	{
		private static readonly ToolIdentity _toolId = new ToolIdentity("PresentationMode");
		/// <summary>
		/// The one tracked window; tryShutdown waits until this is null.
		/// </summary>
		static MainWindow _appWindow = null;

		static CommonPreferences _commonPrefs = new CommonPreferences();
		public static CommonPreferences CommonPrefs
		{
			get { return _commonPrefs; }
		}

		static PresentationModePrefs _prefs = new PresentationModePrefs();
		public static PresentationModePrefs Prefs
		{
			get { return _prefs; }
		}

		/// <summary>
		/// Kind of launch, read again from each launch's arguments; a state-tool launch toggles the
		/// effects and any other kind opens a window.
		/// </summary>
		private ApplicationType Type = ApplicationType.StateToolType;

		/// <summary>
		/// Created in OnFirstInstance before base.Run, so the startup path and OnExit can report
		/// tool state through it.
		/// </summary>
		private StateToolClient _toolChannel;
		/// <summary>
		/// Holds _runningMode under PRES_MODE_MAP_ID; it is created in OnStartup, which is why
		/// other methods check it for null.
		/// </summary>
		private SharedMemory _sharedToolState;

		HideDesktopController _hideDesktopController;
		DoNotToolsController _dndController; //Do Not Disturb Controller
		DoNotToolsController _doNotSleepController; //Do Not Sleep Controller

		/// <summary>
		/// Started by TurnOn to apply the effects after a delay; TurnOff stops it so a pending tick
		/// cannot apply them after turning off.
		/// </summary>
		private DispatcherTimer _notificationTimer;
		private StateController _stateController;

		#region ISingleInstanceApp Members

		/// <summary>
		/// base.Run blocks until shutdown, so the quit event is logged only after the application
		/// exits.
		/// </summary>
		public void OnFirstInstance(string[] args)
		{
			_toolChannel = new StateToolClient(_toolId, this);
			CEP.log(CEP.ACTION_LAUNCH);
			Type = GetStateToolTypeFromArgs(args);
			base.Run();
			CEP.log(CEP.ACTION_QUIT);
		}

		public void OnSecondInstance(string[] args)
		{
			if (closeOnLicenseExpired()) return;

			// The notification's button relaunches the tool with this argument, which applies the
			// effects at once instead of waiting for the timer.
			if (args.Contains(StateDefines.NotificationArgument))
			{
				sendState(true);
				PresModeMainLogic(true);
				tryShutdown();
				return;
			}

			Type = GetStateToolTypeFromArgs(args);
			if (Type == ApplicationType.StateToolType)
			{
				// Merges the new launch's arguments into the running-mode flags before publishing
				// them.
				_runningMode = StateDefines.CalculateNewRunningMode(_runningMode, args);
				if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
				// A first launch that opened a window made neither of these.
				if (_preferencesTable == null) initializePreferences();
				if (_stateController == null) _stateController = CreateStateController();
				SwitchPresentationState();
			}
			else
				OpenWindow(Type);
		}

		/// <summary>
		/// Order matters: license check, read mode from arguments, warn about conflicting sleep
		/// tools, publish the mode, then toggle the state or open a window.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			if (closeOnLicenseExpired()) return;

			_runningMode = StateDefines.GetTypeFromArgs(e.Args);
			_sharedToolState = new SharedMemory(StateDefines.PRES_MODE_MAP_ID);

			// A conflict only shows a modal warning; startup then continues as normal.
			var conflicts = StateController.OtherToolsInConflict(ToolsConflicted.All_SleepTools);
			if (conflicts != ToolsConflicted.None)
			{
				string sleepTimerName = ToolsIDs.getLocalizedToolNameById("SleepTimer");
				string message = string.Format(StateCommon.Properties.Strings.warningSleepTimer, sleepTimerName);
				MsgBox.showModal(StringSubsitution.ReplaceParams(message), Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
			} 

			_sharedToolState.SetData(_runningMode);

			Type = GetStateToolTypeFromArgs(e.Args);
			if (Type == ApplicationType.StateToolType)
			{
				initializePreferences();
				_stateController = CreateStateController();
				SwitchPresentationState();
			}
			else
				OpenWindow(Type);
		}

		/// <summary>
		/// A visible window is reused by switching it to the requested panel; otherwise a new
		/// window is shown, any hidden previous one is closed and the new one becomes _appWindow.
		/// </summary>
		private void OpenWindow(ApplicationType type)
		{
			if ((type == ApplicationType.PreferenceType) || (type == ApplicationType.AboutType))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary { { "Window", type == ApplicationType.PreferenceType ? "Preferences" : "About" } });
			}

			if (_appWindow != null && _appWindow.IsVisible)
			{
				_appWindow.restoreAndActivate();

				if (type == ApplicationType.PreferenceType) _appWindow.showPanel(PanelTypes.Preference);
				else if (type == ApplicationType.AboutType) _appWindow.showPanel(PanelTypes.About);
				return;
			}

			MainWindow wnd = null;
			if (type == ApplicationType.PreferenceType) wnd = new MainWindow(PanelTypes.Preference);
			else if (type == ApplicationType.AboutType) wnd = new MainWindow(PanelTypes.About);

			wnd.Show();
			wnd.restoreAndActivate();
			wnd.Closed += Wnd_Closed;
			if (_appWindow != null) _appWindow.Close();
			_appWindow = wnd;
		}

		/// <summary>
		/// Clears the UserInterface flag and forgets the window so tryShutdown can end the process
		/// when the state is also off.
		/// </summary>
		private void Wnd_Closed(object sender, EventArgs e)
		{
			_runningMode &= ~RunningMode.UserInterface;
			if (_sharedToolState != null)
                _sharedToolState.SetData(_runningMode);

			_appWindow = null;
            if (_sharedToolState != null)
                _sharedToolState.SetData(_runningMode);
            tryShutdown();
		}

		protected override void OnExit(ExitEventArgs e)
		{

			// Reports Unavailable so other tools stop seeing this one as active.
			_toolChannel.SetToolState(ToolboxCommon.ToolStates.Unavailable, false);
			if (_sharedToolState != null) _sharedToolState.Close();
			base.OnExit(e);
		}

		protected override bool shouldAddToRecentList()
		{
			return false;
		}

		#endregion

		#region PresentationController

		/// <summary>
		/// Bit flags such as StateOn and UserInterface, tested with HasFlag and cleared with &amp;=
		/// ~.
		/// </summary>
		internal RunningMode _runningMode = RunningMode.None;

		private StateController CreateStateController()
		{
			// The controller is built with the duration in Prefs; its OnTurnOffTimerTicked event
			// ends the state.
			StateController controller = new StateController(Prefs.PresentationDuration);
			controller.OnTurnOffTimerTicked += _stateController_OnTurnOffTimerTicked;
			return controller;
		}

		private void _stateController_OnTurnOffTimerTicked()
		{
			// StateOn is cleared before TurnOff so the tryShutdown inside it sees the state as
			// off.
			_runningMode &= ~RunningMode.StateOn;
			if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
            TurnOff();
		}

		#endregion

		#region Turning On and Off

		/// <summary>
		/// Toggle memory for SwitchPresentationState, kept apart from the StateOn flag in
		/// _runningMode.
		/// </summary>
		bool StateEnabled;
		private void SwitchPresentationState()
		{
			if (!StateEnabled) TurnOn();
			else TurnOff();
		}

        /// <summary>
        /// Does not apply the effects itself: it shows the notification and starts the 4-second
        /// timer, and when isRestoreRestart is true neither of these starts here.
        /// </summary>
        void TurnOn()
		{
			StateEnabled = true;
			ToolScheduler.scheduleAtLogin(true);
			if (!isRestoreRestart)
			{
				showNotification(true);
                startWaitForActivation();
            }
			sendState(true);
		}

		/// <summary>
		/// The timer is stopped first, then the state is reported, the effects are undone and the
		/// notification is shown, before attempting shutdown.
		/// </summary>
		void TurnOff()
		{
			Logging.PTLog("Turning off Presentation Mode...");
			_notificationTimer?.Stop();
			sendState(false);
			PresModeMainLogic(false);
			StateEnabled = false;
			showNotification(false);
			ToolScheduler.scheduleAtLogin(false);
			Logging.PTLog("Turned off Presentation Mode...");
            tryShutdown();
		}

		/// <summary>
		/// Only effects enabled in Prefs are touched, both when turning on and when turning off.
		/// </summary>
		void PresModeMainLogic(bool enable)
		{
			if (Prefs.HideDesktop) ChangeHideDesktopState(enable);
			if (Prefs.DoNotDisturb) ChangeDoNotDisturbState(enable);
			if (Prefs.DoNotSleep) ChangeSleepMode(enable);
		}

		public void ScheduleTurningOffIfNeeded()
		{
			// The first call only creates the controller; later calls ask the existing one to
			// schedule.
			if( _stateController == null )
				_stateController = CreateStateController();
			else
				_stateController.ScheduleTurningOffIfNeeded();
		}
        
		protected override void onTurnOffEvent()
		{
			// Shutdown is called directly because tryShutdown would keep the process alive while a
			// window is open or StateOn is set.
			TurnOff();
			Shutdown();
		}

		#endregion

		#region Hide Desktop

		internal void ChangeHideDesktopState(bool enable)
		{
			// The effect's new state is written to the shared preferences table before it is
			// applied.
			updatePreferenceState("HideDesktop", enable);
			if (enable) HDTurnOn();
			else HDTurnOff();
		}

		private void HDTurnOn()
		{
			if (_hideDesktopController == null) _hideDesktopController = createDesktopController();
			if (!_hideDesktopController.iconsVisible) _hideDesktopController.updateState(false);

			_hideDesktopController.iconsVisible = false;
		}

		private void HDTurnOff()
		{
			// Icons come back only if the hide-desktop tool's map lacks StateOn, so that tool's
			// own hiding stays in place.
			RunningMode mode = SharedMemory.GetData<RunningMode>(StateDefines.HIDE_DESKTOP_MAP_ID);
			if (!mode.HasFlag(RunningMode.StateOn))
			{
				forceEnableIcons();
			}
		}

		private HideDesktopController createDesktopController()
		{
			CEPScheduler.changeState("PresentationMode", CEP.ACTION_START);
			HideDesktopController controller = new HideDesktopController();
			controller.IconsAppeared += _controller_IconsAppeared;
			controller.IconsVisibilityChanged += _controller_IconsVisibilityChanged;

			return controller;
		}

		private void _controller_IconsVisibilityChanged(object sender, IconsVisibilityEventArgs e)
		{
			if (e.iconsVisible) CEPScheduler.changeState("PresentationMode", CEP.ACTION_STOP);
			_hideDesktopController.updateState(e.iconsVisible);
		}

		/// <summary>
		/// After the icons reappear the controller is dropped, so the next use creates a new one.
		/// </summary>
		void _controller_IconsAppeared(object sender, IconsVisibilityEventArgs e)
		{
			_controller_IconsVisibilityChanged(sender, e);

			_hideDesktopController = null;
		}

		private void forceEnableIcons()
		{
			if (_hideDesktopController == null) _hideDesktopController = createDesktopController();

			// A controller that is not watching, such as one just created, is left as it is and
			// nothing is changed.
			if (_hideDesktopController.watchInProgress)
			{
				_hideDesktopController.iconsVisible = true;
				_hideDesktopController = null;
			}
		}

		#endregion

		#region Do Not Disturb

		internal void ChangeDoNotDisturbState(bool enable)
		{
			updatePreferenceState("DoNotDisturb", enable);
			// Created once, with the duration in Prefs at the time of first use.
			if (_dndController == null) _dndController = new DoNotToolsController("DoNotDisturb", Prefs.PresentationDuration);

			if (enable) DNDTurnOn();
			else DNDTurnOff();
		}

		private void DNDTurnOff()
		{
			RunningMode mode = SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_DISTURB_MAP_ID);
			if (!mode.HasFlag(RunningMode.StateOn))
			{
				_dndController.disableDoNotMode(true);
			}
		}

		private void DNDTurnOn()
		{
			_dndController.enableDoNotMode();
		}

		#endregion

		#region Sleep

		internal void ChangeSleepMode(bool enable)
		{
			updatePreferenceState("DoNotSleep", enable);
			// The sleep controller always uses the Permanent duration, whatever the presentation
			// duration is.
			if (_doNotSleepController == null) _doNotSleepController = new DoNotToolsController("DoNotSleep", DurationOption.Permanent);

			if (enable) DNSTurnOn();
			else DNSTurnOff();
		}

		private void DNSTurnOff()
		{
			RunningMode sleepMode = SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_SLEEP_MAP_ID);
			RunningMode sleepTimer = SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID);
			// Sleep is allowed again only when neither the do-not-sleep map nor the sleep-timer
			// map has StateOn set.
			if (!sleepTimer.HasFlag(RunningMode.StateOn) && !sleepMode.HasFlag(RunningMode.StateOn))
			{
				_doNotSleepController.disableDoNotMode(false);
			}
		}

		private void DNSTurnOn()
		{
			_doNotSleepController.enableDoNotMode();
		}

		#endregion

		#region FeedBack

		void sendState(bool toolEnabled, bool permanent = false)
		{
			// With the default permanent=false an enabled tool reports Available; a disabled tool
			// always reports Unavailable.
			var state = (permanent ? ToolStates.OnInAllSessions : ToolStates.Available);
			_toolChannel.SetToolState(toolEnabled ? state : ToolStates.Unavailable, false);
		}

		void showNotification(bool active)
		{
			string notifMsg = Strings.notifMsgEnabled;
			// Durations without their own message, such as Permanent, keep the generic enabled
			// message.
			switch (Prefs.PresentationDuration)
			{
				case DurationOption.Until_the_end_of_the_day:
					notifMsg = Strings.notifMsgEnabledUntilEndDay;
					break;
				case DurationOption._6_Hours:
					notifMsg = Strings.notifMsgEnabled6Hours;
					break;
				case DurationOption._3_Hours:
					notifMsg = Strings.notifMsgEnabled3Hours;
					break;
				case DurationOption._1_Hour:
					notifMsg = Strings.notifMsgEnabled1Hours;
					break;
				default:
					break;
			}
			var notif = new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
			notif.Title = active ? notifMsg : StringSubsitution.ReplaceParams(Strings.notifMsgDisabled);
			// SyreVex shows a button only with a title: this one turns the effects on at once.
			notif.ActionButtonTitle = active ? Strings.btnEnable : null;
			// The action relaunches the entry assembly with NotificationArgument, which the
			// running instance handles in OnSecondInstance.
			if (active)
				notif.ButtonAction = new ExecuteAction(Path.GetFileName(Assembly.GetEntryAssembly().Location), StateDefines.NotificationArgument);

			notif.show();
		}

		void startWaitForActivation()
		{
			// Each call makes a new timer, and the tick handler stops it, so it fires once.
			_notificationTimer = new DispatcherTimer();
			_notificationTimer.Interval = TimeSpan.FromSeconds(4);
			_notificationTimer.Tick += (s, e) => {
				((DispatcherTimer)s).Stop();
				PresModeMainLogic(true);
				tryShutdown();
			};
			_notificationTimer.Start();
		}
        
        void tryShutdown()
        {
            // Runs on the dispatcher and shuts down only when no window is tracked and StateOn is
            // clear.
            Utils.execInDispatcher(() => {
                if (_appWindow == null 
                    && !_runningMode.HasFlag(RunningMode.StateOn))
                {
                    Shutdown();
                }
            });
        }

        #endregion

        #region License

        bool closeOnLicenseExpired()
        {
            // Returns true after turning the state off, closing the main window and handing over
            // to the license error handling; callers then return at once.
            if( LicenseManager.canContinueWork() == false )
            {
                if( _runningMode.HasFlag( RunningMode.StateOn ) )
                {
                    StateEnabled = false;
                    TurnOff();
                }
                var wMain = MainWindow as MainWindow;
                wMain?.Close();

                LicenseManager.finishOnLicenseError();
                return true;
            }

            return false;
        }

        #endregion

        #region Notify Map File

        /// <summary>
        /// A second map, separate from _sharedToolState, that carries the table of the three effect
        /// flags.
        /// </summary>
        SharedMemory _sharedPreferences;
        Hashtable _preferencesTable;
        /// <summary>
        /// Entries start from Prefs and are later overwritten by updatePreferenceState with each
        /// effect's actual state.
        /// </summary>
        private void initializePreferences()
        {
            _sharedPreferences = new SharedMemory(StateDefines.PRES_MODE_PREF_MAP_ID);
            _preferencesTable = new Hashtable();
            _preferencesTable.Add("HideDesktop", Prefs.HideDesktop);
            _preferencesTable.Add("DoNotDisturb", Prefs.DoNotDisturb);
            _preferencesTable.Add("DoNotSleep", Prefs.DoNotSleep);

            _sharedPreferences.SetData(_preferencesTable);
        }

        private void updatePreferenceState(string identifier, bool enable)
        {
            // Before initializePreferences has run this does nothing, for example on the
            // notification path after a launch that only opened a window.
            if (_preferencesTable != null) {
                _preferencesTable[identifier] = enable;
                _sharedPreferences.SetData(_preferencesTable);
            }
        }

        #endregion
    }
}
