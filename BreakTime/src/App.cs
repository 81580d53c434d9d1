/*
 * Runs the break tool: it relays Scheduler events to the main window, keeps running-mode flags
 * published in shared memory, and reacts to session, power and clock changes. OnStartup checks the
 * licence, resets the daily break count, creates the shared state and resumes tracking if it was
 * left on. It then hooks system events and handles the arguments; a later launch passes its
 * arguments through OnSecondInstance instead. The window is made on demand by getMainWindow and
 * dropped when closed. Closing it ends the process only when tracking is off, so tracking goes on
 * with no window.
 */
using System;
using System.CodeDom.Compiler;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using StateCommon;
using Application = System.Windows.Application;

namespace BreakTime;

public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
{
    #region Fields

    #region tool prefs

    public static BreakTimePrefs Prefs { get; } = new();

    /// <summary>
    /// True only when LastLaunchDate still holds DateTime.MinValue. It is cleared once the user
    /// leaves the break panel.
    /// </summary>
    internal static bool IsFirstLaunchBehavior { get; private set; }

    #endregion

    #region runtime

    /// <summary>
    /// Null whenever no window is open. Every Scheduler handler uses ?. on it, so updates that
    /// arrive then are dropped.
    /// </summary>
    private static MainWindow _mainWnd;
    internal static MainWindow MainWnd => _mainWnd;

    private static readonly ToolIdentity _toolId = new("BreakTime");
    private Client _toolChannel = new(_toolId);
    /// <summary>
    /// Null until OnStartup creates it, so the handlers that can run earlier test it before
    /// writing.
    /// </summary>
    private SharedMemory _sharedToolState;
    /// <summary>
    /// Bit flags: RUNNING is set at startup and cleared when the window closes, and TRACKING
    /// follows the tracking state. Each change is written to _sharedToolState.
    /// </summary>
    private RunningMode _runningMode;
    /// <summary>
    /// Set by onSystemSessionSwitch; while it is true, the end of a work period shows no break
    /// notification.
    /// </summary>
    private static bool isLocked = false;

    #endregion

    #endregion
    public App()
    {
        Scheduler.OnTimerTicked += onSchedulerTimerTicked;
        Scheduler.OnWorkDurationOver += onSchedulerWorkDurationOver;
        Scheduler.OnReActivateUser += onSchedulerReActivateUser;
        Scheduler.OnUserIdleEqualToBreakDuration += onSchedulerUserIdleEqualToBreakDuration;
        Scheduler.OnRestartWorkTimer += onSchedulerRestartWorkTimer;
        Scheduler.OnNextBreakTimeChanged += onSchedulerNextBreakTimeChanged;
        Scheduler.OnWorkHoursFinished += onSchedulerWorkHoursFinished;
        Scheduler.OnWorkHoursResumed += onSchedulerWorkHoursResumed;

        // This must be read here, before OnStartup overwrites LastLaunchDate; read later, it would
        // always be false.
        IsFirstLaunchBehavior = Prefs.LastLaunchDate == DateTime.MinValue;
        // An exit request only closes the window; onMainWndClosed then decides whether the process
        // stops, which depends on Prefs.IsTracking.
        _toolChannel.OnExitFromTool += s => _mainWnd?.ForceClose();
    }

    private void onSchedulerWorkHoursResumed()
    {
        ToolScheduler.scheduleAtLogin(true);
        _mainWnd?.onWorkHoursResumed();
    }

    private void onSchedulerWorkHoursFinished()
    {
        ToolScheduler.scheduleAtLogin(false);
        _mainWnd?.onWorkHoursFinished();
    }

    /// <summary>
    /// Run blocks until the application exits, so the quit event is logged only after shutdown.
    /// The arguments are handled in OnStartup, after the licence check.
    /// </summary>
    public void OnFirstInstance(string[] args)
    {
        CEP.log(CEP.ACTION_LAUNCH, new() { { "Type", _launchType } });
        Run();
        CEP.log(CEP.ACTION_QUIT);
    }

    private void Wnd_OnTrackingStopped()
    {
        // Only the TRACKING bit is cleared, so RUNNING keeps its value in the published state.
        _runningMode &= ~RunningMode.TRACKING;
        if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
        ToolScheduler.scheduleAtLogin(false);
        Prefs.IsTracking = false;
        _mainWnd?.hideNextBreakTime();
    }

    private void Wnd_OnTrackingStarted()
    {
        Prefs.IsTracking = true;
        // The login launch passes "--no-window", so handleArgs opens nothing, while OnStartup
        // resumes tracking because IsTracking was saved as true just above.
        ToolScheduler.scheduleAtLogin(true, "--no-window");
        _runningMode |= RunningMode.TRACKING;
        if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);
        Scheduler.startWorkTracking();
    }

    private void onSchedulerTimerTicked(int elapsedSeconds)
    {
        _mainWnd?.updateTimeCountdown(elapsedSeconds);
    }

    private void onSchedulerNextBreakTimeChanged(DateTime newDate)
    {
        _mainWnd?.onNextBreakTimeChanged(newDate);
    }

    private void onSchedulerRestartWorkTimer(DateTime? newDate = null)
    {
        _mainWnd?.onRestartWorkTimer(newDate);
    }

    private void onSchedulerUserIdleEqualToBreakDuration()
    {
        _mainWnd?.hideNextBreakTime();
    }

    private void onSchedulerReActivateUser()
    {
        _mainWnd?.onReActivateUser();
    }

    private void onSchedulerWorkDurationOver()
    {
        _mainWnd?.hideNextBreakTime();
        // A locked session suppresses the notification, but the next-break display is still
        // hidden.
        if (!isLocked)
            BreakNotifications.TimeForBreak();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // On a failed licence check the window is closed and nothing below runs, so no state is
        // published and no system events are hooked.
        if (closeOnLicenseExpired()) return;

        // The count is kept per UTC day: last launch at 23:50 UTC and now 00:10 UTC the next day
        // gives different dates, so it resets to 0.
        if (Prefs.LastLaunchDate.Date != DateTime.UtcNow.Date)
            Prefs.BreakCount = 0;
        Prefs.LastLaunchDate = DateTime.UtcNow;

        _runningMode = RunningMode.RUNNING;
        // Created at every start, so tracking started later is published too.
        _sharedToolState = new SharedMemory(StateDefines.BREAK_TIME_MAP_ID);
        _sharedToolState.SetData(_runningMode);
        if (Prefs.IsTracking)
        {
            Logging.PTLog("Break Tracking resumed");

            // Wnd_OnTrackingStarted ORs in TRACKING and publishes again; repeating the OR leaves
            // the same value.
            _runningMode |= RunningMode.TRACKING;
            _sharedToolState.SetData(_runningMode);

            Wnd_OnTrackingStarted();
        }
        Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(onSystemSessionSwitch);
        Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(onSystemSessionEnding);
        Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(onSystemPowerModeChanged);
        Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(onSystemTimeChanged);

        _toolChannel.SetToolState(ToolStates.Running);

        // Arguments are handled last, so any window they open already sees the tracking state set
        // above.
        handleArgs(e.Args);

        if (e.Args.Contains("--dbg-show-notification"))
        {
            BreakNotifications.ShowNotification(
                BreakTime.Properties.Strings.takeBreak,
                Pluralize.Format("takeBreakDesc", (int)Prefs.BreakDuration),
                BreakTime.Properties.Strings.snooze,
                BreakTime.Properties.Strings.skipBreak,
                Theme.Current.TakeBreakNotifIcon,
                false);
        }
    }

    private void onSystemTimeChanged(object sender, EventArgs e)
    {
        Prefs.BreakCount = 0;
    }

    private void onSystemSessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
    {
        // Every reason other than SessionLock counts as unlocked. The else branch therefore runs
        // both on lock and on any switch while tracking is off, stopping the timer in both cases.
        isLocked = e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock;

        if (!isLocked && Prefs.IsTracking)
        {
            Scheduler.restartWorkDurationTimer();
            Logging.PTLog("User has unlocked. Scheduler will restart");
        }
        else
        {
            Scheduler.WorkTrackingTimer.Stop();
            Logging.PTLog("User has locked. Scheduler will stop");
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);
        _toolChannel.SetToolState(ToolStates.Stopped);
    }

    private void onSystemPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
        // Every power mode change, not just suspend, switches off work tracking.
        Scheduler.switchOffWorkTracking();
    }

    private void onSystemSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
    {
        Scheduler.switchOffWorkTracking();
    }

    public void OnSecondInstance(string[] args)
    {
        if (closeOnLicenseExpired()) return;

        // The new instance's arguments update the flags before handleArgs may open a window;
        // getMainWindow then makes a window if none exists.
        _runningMode = StateDefines.CalculateNewRunningMode(_runningMode, args);
        if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);

        handleArgs(args);
        getMainWindow().restoreAndActivate();
    }

    /// <summary>
    /// With recreate true, a missing window is made on panelId and its events are wired once here;
    /// an existing window is just switched to panelId. With recreate false and no window, null is
    /// returned, which closeOnLicenseExpired relies on.
    /// </summary>
    private MainWindow getMainWindow(PanelTypes panelId = PanelTypes.All, bool recreate = true)
    {
        if (_mainWnd == null && recreate)
        {
            _mainWnd = new MainWindow(panelId) { ShowActivated = true };
            _mainWnd.Closed += onMainWndClosed;
            _mainWnd.OnTrackingStarted += Wnd_OnTrackingStarted;
            _mainWnd.OnTrackingStopped += Wnd_OnTrackingStopped;
            _mainWnd.PanelSwitch += (s, e) =>
            {
                onPanelsSwitched(e.Previous, e.Next);
            };
            _mainWnd.Show();
        }
        else
        {
            if (_mainWnd == null) return _mainWnd;
            _mainWnd.showPanel(panelId);
        }
        return _mainWnd;
    }

    private void onPanelsSwitched(int fromPanel, int toPanel)
    {
        // Leaving the break panel ends first-launch behaviour. The return means chooseContent is
        // not called even if the target is also the break panel.
        if (fromPanel == BreakTime.MainWindow.BREAK_PANEL)
        {
            IsFirstLaunchBehavior = false;
            return;
        }

        if (toPanel == BreakTime.MainWindow.BREAK_PANEL)
        {
            _mainWnd.MainPanel.chooseContent();
        }
    }

    private void onMainWndClosed(object sender, EventArgs e)
    {
        // Clearing the reference first lets the next getMainWindow call build a new window.
        _mainWnd = null;
        _runningMode &= ~RunningMode.RUNNING;
        if (_sharedToolState != null) _sharedToolState.SetData(_runningMode);

        // While tracking is on, the process stays alive with no window and only RUNNING is
        // cleared.
        if (!Prefs.IsTracking)
        {
            _runningMode &= ~RunningMode.TRACKING;
            _toolChannel.SetToolState(ToolStates.Stopped);
            Shutdown();
        }
    }

    /// <summary>
    /// The tracking events are wired once per window, where getMainWindow makes it. "--no-window"
    /// opens no window.
    /// </summary>
    public void handleArgs(string[] args)
    {
        MainWindow wnd = null;
        if (args.Contains("--about"))
        {
            CEP.log(CEP.ACTION_OPEN_WINDOW, new() { { "Window", "About" } });
            // A new window starts on the panel given to its constructor and an existing one is
            // switched inside getMainWindow; this call repeats the switch in both cases. "--about"
            // takes precedence over "--prefs".
            wnd = getMainWindow(PanelTypes.About);
            wnd.showPanel(PanelTypes.About);
            return;
        }
        else
        if (args.Contains("--prefs"))
        {
            CEP.log(CEP.ACTION_OPEN_WINDOW, new() { { "Window", "Preferences" } });
            wnd = getMainWindow(PanelTypes.Preferences);
            wnd.showPanel(PanelTypes.Preferences);
            return;
        }
        else if(!args.Contains("--no-window"))
        {
            wnd = getMainWindow();
            wnd.showPanel((PanelTypes)BreakTime.MainWindow.BREAK_PANEL);
        }
    }

    /// <summary>
    /// Returns true when the caller must stop. It clears IsTracking and closes an existing window
    /// without creating one just to close it.
    /// </summary>
    private bool closeOnLicenseExpired()
    {
        if (!LicenseManager.canContinueWork())
        {
            Prefs.IsTracking = false;
            getMainWindow(PanelTypes.All, false)?.ForceClose();
            LicenseManager.finishOnLicenseError();
            return true;
        }
        return false;
    }

    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Passes the tool guid, localized name and raw arguments to the base Start.
            Start(ToolsGuids.BreakTime, BreakTime.Properties.Strings.toolName, args);
        }
    }
}
