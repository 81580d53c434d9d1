using System.Windows;
using ToolboxCommon;

namespace SleepTimer
{
    /// <summary>
    /// The countdown the user chose and what happens at its end. TestSleepAfterDuration (minutes,
    /// 0 = off) is set only in the stored preferences, to try the tool with a short countdown.
    /// </summary>
    [ToolName("SleepTimer")]
    public class SleepTimerPrefs : ToolPreferences
    {
        public static readonly DependencyProperty SleepAfterDurationProp =
            DependencyProperty.Register("SleepAfterDuration", typeof(SleepAfterDuration), typeof(SleepTimerPrefs), new PropertyMetadata(SleepTimer.SleepAfterDuration.ThirtyMins));
        public static readonly DependencyProperty TimerActionProp =
            DependencyProperty.Register("TimerAction", typeof(TimerAction), typeof(SleepTimerPrefs), new PropertyMetadata(SleepTimer.TimerAction.Sleep));
        public static readonly DependencyProperty TestSleepAfterDurationProp =
            DependencyProperty.Register("TestSleepAfterDuration", typeof(int), typeof(SleepTimerPrefs), new PropertyMetadata(0));

        public SleepAfterDuration SleepAfterDuration
        {
            get { return (SleepAfterDuration)GetValue(SleepAfterDurationProp); }
            set { SetValue(SleepAfterDurationProp, value); }
        }

        public TimerAction TimerAction
        {
            get { return (TimerAction)GetValue(TimerActionProp); }
            set { SetValue(TimerActionProp, value); }
        }

        public int TestSleepAfterDuration
        {
            get { return (int)GetValue(TestSleepAfterDurationProp); }
            set { SetValue(TestSleepAfterDurationProp, value); }
        }

        /// <summary>The minutes of the countdown the tool runs.</summary>
        public static int CountdownMinutes()
        {
            return App.Prefs.TestSleepAfterDuration != 0 ? App.Prefs.TestSleepAfterDuration : (int)App.Prefs.SleepAfterDuration;
        }
    }
}
