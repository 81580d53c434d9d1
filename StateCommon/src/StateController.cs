using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;

namespace StateCommon
{
    /// <summary>
    /// Turns a state tool's mode off when its <see cref="DurationOption"/> has run out: once
    /// made, and again on each <see cref="ScheduleTurningOffIfNeeded"/>, it raises
    /// <see cref="OnTurnOffTimerTicked"/> at the turn-off time. A permanent mode is never turned off.
    /// </summary>
    public class StateController
    {
        public delegate void TurnOffTimerTicked();

        public event TurnOffTimerTicked OnTurnOffTimerTicked;

        DurationOption _duration;
        DispatcherTimer _timer;

        public StateController(DurationOption duration)
        {
            _duration = duration;
            schedule();
        }

        /// <summary>When the turn-off is due, if any.</summary>
        public DateTime? TurnOffTime { get; private set; }

        /// <summary>Counts the duration again from now, taking the tool's current preference (it may just have changed).</summary>
        public void ScheduleTurningOffIfNeeded()
        {
            _duration = currentDuration(_duration);
            schedule();
        }

        void schedule()
        {
            _timer = restartTimer(_timer, TurnOffTime = GetTurnOffTime(_duration, DateTime.Now), () => OnTurnOffTimerTicked?.Invoke());
        }

        /// <summary>The time a mode turned on at <paramref name="from"/> turns off: null for a permanent one; midnight for the end of the day.</summary>
        public static DateTime? GetTurnOffTime(DurationOption duration, DateTime from)
        {
            switch (duration)
            {
                case DurationOption._1_Hour:
                    return from.AddHours(1);
                case DurationOption._3_Hours:
                    return from.AddHours(3);
                case DurationOption._6_Hours:
                    return from.AddHours(6);
                case DurationOption.Until_the_end_of_the_day:
                    return from.Date.AddDays(1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Which of <paramref name="tools"/> are on now: a sleep timer counting down works against
        /// keeping the computer awake.
        /// </summary>
        public static ToolsConflicted OtherToolsInConflict(ToolsConflicted tools)
        {
            ToolsConflicted found = ToolsConflicted.None;
            if (tools.HasFlag(ToolsConflicted.SleepTimer) && SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID).HasFlag(RunningMode.StateOn))
                found |= ToolsConflicted.SleepTimer;
            return found;
        }

        /// <summary>Stops <paramref name="timer"/> and starts a new one that calls <paramref name="tick"/> once at <paramref name="at"/>; null when there is no time.</summary>
        internal static DispatcherTimer restartTimer(DispatcherTimer timer, DateTime? at, Action tick)
        {
            timer?.Stop();
            if (at == null)
                return null;
            TimeSpan wait = at.Value - DateTime.Now;
            var next = new DispatcherTimer { Interval = wait > TimeSpan.Zero ? wait : TimeSpan.Zero };
            next.Tick += (s, e) =>
            {
                next.Stop();
                tick();
            };
            next.Start();
            return next;
        }

        /// <summary>The duration the running tool's preferences (its App.Prefs) hold now, else <paramref name="fallback"/>.</summary>
        internal static DurationOption currentDuration(DurationOption fallback)
        {
            object prefs = Application.Current?.GetType().GetProperty("Prefs", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            PropertyInfo property = prefs?.GetType().GetProperties().FirstOrDefault(p => p.PropertyType == typeof(DurationOption));
            return property != null ? (DurationOption)property.GetValue(prefs) : fallback;
        }
    }
}
