using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using ToolboxCommon;

namespace BreakTime;

/// <summary>
/// Tracks the work period, the break and the work hours. While tracking, <see cref="WorkTrackingTimer"/>
/// ticks every second: the work period runs until <see cref="EndWorkTime"/>, then the break is due
/// (<see cref="OnWorkDurationOver"/>); a break that was begun runs for the break duration, with
/// <see cref="ElapsedTime"/> below 0, and then the next work period starts. Outside the work hours
/// tracking pauses until their next start. Times are UTC; the work hours are local.
/// </summary>
public static class Scheduler
{
    /// <summary>Seconds to the break (below 0) while the work period runs.</summary>
    public static event Action<int> OnTimerTicked;
    public static event Action OnWorkDurationOver;
    /// <summary>The user is back after an idle time as long as a break.</summary>
    public static event Action OnReActivateUser;
    public static event Action OnUserIdleEqualToBreakDuration;
    /// <summary>A new work period started; it ends at the given time.</summary>
    public static event Action<DateTime?> OnRestartWorkTimer;
    /// <summary>The break was put off to the given time.</summary>
    public static event Action<DateTime> OnNextBreakTimeChanged;
    public static event Action OnWorkHoursFinished;
    public static event Action OnWorkHoursResumed;
    /// <summary>Seconds left of the break, each second of it.</summary>
    public static event Action<int> OnBreakTicked;
    public static event Action OnBreakFinished;

    /// <summary>The current UTC time.</summary>
    public static Func<DateTime> Clock = () => DateTime.UtcNow;

    /// <summary>How long the user has not touched the keyboard or mouse.</summary>
    public static Func<TimeSpan> IdleTime = getIdleTime;

    public static readonly DispatcherTimer WorkTrackingTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    static readonly DispatcherTimer _scheduleTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };

    static bool _breakDue;
    static bool _idleBreak;
    static bool _outsideHours;

    static Scheduler()
    {
        WorkTrackingTimer.Tick += (s, e) => tick();
        _scheduleTimer.Tick += (s, e) => scheduleTick();
    }

    static BreakTimePrefs Prefs => BreakTimePrefs.Current;

    /// <summary>When the work period ends and the break falls due.</summary>
    public static DateTime EndWorkTime { get; set; }

    /// <summary>When the running break ends.</summary>
    public static DateTime BreakEndTime { get; private set; }

    /// <summary>Seconds worked in this period; below 0 the seconds left of a running break; 0 when stopped.</summary>
    public static int ElapsedTime { get; private set; }

    public static bool InBreak { get; private set; }

    /// <summary>When tracking resumes after the work hours, if it is paused.</summary>
    public static DateTime? NextScheduleStart { get; private set; }

    /// <summary>The work schedule is on and now is outside its hours.</summary>
    public static bool IsOutsideSchedule => Prefs.UseWorkSchedule && !isInWorkHours(Clock().ToLocalTime(), Prefs);

    /// <summary>Starts tracking: a work period, or a pause until the work hours start.</summary>
    public static void startWorkTracking()
    {
        if (IsOutsideSchedule)
        {
            pauseForWorkHours();
            return;
        }
        restartWorkDurationTimer();
    }

    /// <summary>Starts a new work period from now.</summary>
    public static void restartWorkDurationTimer()
    {
        _scheduleTimer.Stop();
        NextScheduleStart = null;
        _outsideHours = _breakDue = _idleBreak = InBreak = false;
        ElapsedTime = 0;
        EndWorkTime = Clock().AddMinutes(Prefs.WorkMinutes);
        WorkTrackingTimer.Start();
        OnRestartWorkTimer?.Invoke(EndWorkTime);
    }

    /// <summary>Stops the work period and any break.</summary>
    public static void switchOffWorkTracking()
    {
        WorkTrackingTimer.Stop();
        _breakDue = _idleBreak = InBreak = false;
        ElapsedTime = 0;
    }

    /// <summary>Waits for the next start of the work hours, when tracking resumes.</summary>
    public static void startNextWorkSchedule()
    {
        NextScheduleStart = nextWorkHoursStart(Clock().ToLocalTime(), Prefs)?.ToUniversalTime();
        _scheduleTimer.Start();
    }

    /// <summary>The break that fell due begins now and lasts the break duration.</summary>
    public static void beginBreak()
    {
        _breakDue = false;
        InBreak = true;
        BreakEndTime = Clock().AddMinutes(Prefs.BreakMinutes);
        ElapsedTime = -(int)(BreakEndTime - Clock()).TotalSeconds;
        WorkTrackingTimer.Start();
    }

    /// <summary>Puts the break off by the minutes: the work period goes on until then.</summary>
    public static void snooze(int minutes)
    {
        _breakDue = InBreak = false;
        EndWorkTime = Clock().AddMinutes(minutes);
        WorkTrackingTimer.Start();
        OnNextBreakTimeChanged?.Invoke(EndWorkTime);
    }

    /// <summary>One second of tracking.</summary>
    public static void tick()
    {
        DateTime now = Clock();
        if (IsOutsideSchedule)
        {
            pauseForWorkHours();
            return;
        }

        if (InBreak)
        {
            int left = (int)Math.Ceiling((BreakEndTime - now).TotalSeconds);
            if (left > 0)
            {
                ElapsedTime = -left;
                OnBreakTicked?.Invoke(left);
                return;
            }
            InBreak = false;
            OnBreakFinished?.Invoke();
            restartWorkDurationTimer();
            return;
        }

        if (Prefs.RestWorkIdle && !_breakDue)
        {
            TimeSpan idle = IdleTime();
            if (!_idleBreak && idle >= TimeSpan.FromMinutes(Prefs.BreakMinutes))
            {
                _idleBreak = true;
                OnUserIdleEqualToBreakDuration?.Invoke();
            }
            else if (_idleBreak && idle < WorkTrackingTimer.Interval + WorkTrackingTimer.Interval)
            {
                _idleBreak = false;
                ElapsedTime = 0;
                EndWorkTime = now.AddMinutes(Prefs.WorkMinutes);
                OnReActivateUser?.Invoke();
            }
            if (_idleBreak)
                return;
        }

        ElapsedTime = (int)(now - EndWorkTime.AddMinutes(-Prefs.WorkMinutes)).TotalSeconds;
        if (now >= EndWorkTime)
        {
            if (!_breakDue)
            {
                _breakDue = true;
                Logging.PTLog("Work duration is over");
                OnWorkDurationOver?.Invoke();
            }
            return;
        }
        OnTimerTicked?.Invoke((int)(now - EndWorkTime).TotalSeconds);
    }

    /// <summary>Checks, while paused for the work hours, whether they have started.</summary>
    public static void scheduleTick()
    {
        if (!Prefs.IsTracking)
        {
            _scheduleTimer.Stop();
            return;
        }
        if (IsOutsideSchedule)
            return;
        Logging.PTLog("Work hours resumed");
        OnWorkHoursResumed?.Invoke();
        restartWorkDurationTimer();
    }

    static void pauseForWorkHours()
    {
        switchOffWorkTracking();
        // The event's handlers read when work resumes.
        startNextWorkSchedule();
        if (!_outsideHours)
        {
            _outsideHours = true;
            Logging.PTLog("Work hours finished");
            OnWorkHoursFinished?.Invoke();
        }
    }

    /// <summary>The local time is on a work day, from the start up to the end of the work hours.</summary>
    public static bool isInWorkHours(DateTime local, BreakTimePrefs prefs)
    {
        var day = (SelectedDaysInWeek)(1 << (int)local.DayOfWeek);
        return prefs.WorkDays.HasFlag(day) && local.TimeOfDay >= prefs.WorkFrom && local.TimeOfDay < prefs.WorkTo;
    }

    /// <summary>The next local start of the work hours after the time; null with no work day.</summary>
    public static DateTime? nextWorkHoursStart(DateTime local, BreakTimePrefs prefs)
    {
        for (int d = 0; d <= 7; d++)
        {
            DateTime start = local.Date.AddDays(d) + prefs.WorkFrom;
            if (start > local && prefs.WorkDays.HasFlag((SelectedDaysInWeek)(1 << (int)start.DayOfWeek)))
                return start;
        }
        return null;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    [DllImport("user32.dll")]
    static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

    static TimeSpan getIdleTime()
    {
        var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
        if (!GetLastInputInfo(ref info))
            return TimeSpan.Zero;
        return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
    }
}
