using System;
using System.Text.RegularExpressions;
using System.Windows;
using ToolboxCommon;

namespace BreakTime;

/// <summary>
/// BreakTime's preferences. The last one made is <see cref="Current"/>, which the scheduler reads;
/// every change is also announced through the static <see cref="PropertyChanged"/>.
/// </summary>
[ToolName("BreakTime")]
public class BreakTimePrefs : ToolPreferences
{
    public static readonly DependencyProperty IsTrackingProp = DependencyProperty.Register("IsTracking", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
    public static readonly DependencyProperty LastLaunchDateProp = DependencyProperty.Register("LastLaunchDate", typeof(DateTime), typeof(BreakTimePrefs), new PropertyMetadata(DateTime.MinValue));
    public static readonly DependencyProperty BreakCountProp = DependencyProperty.Register("BreakCount", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
    public static readonly DependencyProperty BreakDurationProp = DependencyProperty.Register("BreakDuration", typeof(BreakDuration), typeof(BreakTimePrefs), new PropertyMetadata(BreakDuration.BreakFiveMins));
    public static readonly DependencyProperty WorkDurationProp = DependencyProperty.Register("WorkDuration", typeof(WorkDuration), typeof(BreakTimePrefs), new PropertyMetadata(WorkDuration.WorkFortyFiveMins));
    public static readonly DependencyProperty SnoozeDurationProp = DependencyProperty.Register("SnoozeDuration", typeof(SnoozeDuration), typeof(BreakTimePrefs), new PropertyMetadata(SnoozeDuration.SnoozeFiveMins));
    public static readonly DependencyProperty TestWorkDurationProp = DependencyProperty.Register("TestWorkDuration", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
    public static readonly DependencyProperty TestBreakDurationProp = DependencyProperty.Register("TestBreakDuration", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
    public static readonly DependencyProperty FullScreenProp = DependencyProperty.Register("FullScreen", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
    public static readonly DependencyProperty RestWorkIdleProp = DependencyProperty.Register("RestWorkIdle", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(true));
    public static readonly DependencyProperty UseWorkScheduleProp = DependencyProperty.Register("UseWorkSchedule", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
    public static readonly DependencyProperty WorkDaysProp = DependencyProperty.Register("WorkDays", typeof(SelectedDaysInWeek), typeof(BreakTimePrefs), new PropertyMetadata(SelectedDaysInWeek.Weekdays));
    public static readonly DependencyProperty WorkFromProp = DependencyProperty.Register("WorkFrom", typeof(TimeSpan), typeof(BreakTimePrefs), new PropertyMetadata(new TimeSpan(9, 0, 0)));
    public static readonly DependencyProperty WorkToProp = DependencyProperty.Register("WorkTo", typeof(TimeSpan), typeof(BreakTimePrefs), new PropertyMetadata(new TimeSpan(18, 0, 0)));

    /// <summary>Raised for every preference that changes.</summary>
    public static event Action<DependencyProperty> PropertyChanged;

    public static BreakTimePrefs Current { get; private set; }

    public BreakTimePrefs()
    {
        Current = this;
    }

    public bool IsTracking { get => (bool)GetValue(IsTrackingProp); set => SetValue(IsTrackingProp, value); }
    public DateTime LastLaunchDate { get => (DateTime)GetValue(LastLaunchDateProp); set => SetValue(LastLaunchDateProp, value); }
    /// <summary>Breaks taken today.</summary>
    public int BreakCount { get => (int)GetValue(BreakCountProp); set => SetValue(BreakCountProp, value); }
    public BreakDuration BreakDuration { get => (BreakDuration)GetValue(BreakDurationProp); set => SetValue(BreakDurationProp, value); }
    public WorkDuration WorkDuration { get => (WorkDuration)GetValue(WorkDurationProp); set => SetValue(WorkDurationProp, value); }
    public SnoozeDuration SnoozeDuration { get => (SnoozeDuration)GetValue(SnoozeDurationProp); set => SetValue(SnoozeDurationProp, value); }
    /// <summary>Minutes that replace the work duration when not 0.</summary>
    public int TestWorkDuration { get => (int)GetValue(TestWorkDurationProp); set => SetValue(TestWorkDurationProp, value); }
    /// <summary>Minutes that replace the break duration when not 0.</summary>
    public int TestBreakDuration { get => (int)GetValue(TestBreakDurationProp); set => SetValue(TestBreakDurationProp, value); }
    /// <summary>The break is shown full screen instead of as a toast.</summary>
    public bool FullScreen { get => (bool)GetValue(FullScreenProp); set => SetValue(FullScreenProp, value); }
    /// <summary>Idle time as long as a break counts as the break.</summary>
    public bool RestWorkIdle { get => (bool)GetValue(RestWorkIdleProp); set => SetValue(RestWorkIdleProp, value); }
    public bool UseWorkSchedule { get => (bool)GetValue(UseWorkScheduleProp); set => SetValue(UseWorkScheduleProp, value); }
    public SelectedDaysInWeek WorkDays { get => (SelectedDaysInWeek)GetValue(WorkDaysProp); set => SetValue(WorkDaysProp, value); }
    /// <summary>Local time of day the work hours start.</summary>
    public TimeSpan WorkFrom { get => (TimeSpan)GetValue(WorkFromProp); set => SetValue(WorkFromProp, value); }
    /// <summary>Local time of day the work hours end.</summary>
    public TimeSpan WorkTo { get => (TimeSpan)GetValue(WorkToProp); set => SetValue(WorkToProp, value); }

    /// <summary>The work minutes in force: the test value when set.</summary>
    public int WorkMinutes => TestWorkDuration == 0 ? (int)WorkDuration : TestWorkDuration;

    /// <summary>The break minutes in force: the test value when set.</summary>
    public int BreakMinutes => TestBreakDuration == 0 ? (int)BreakDuration : TestBreakDuration;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        PropertyChanged?.Invoke(e.Property);
    }

    /// <summary>The number in the work duration's text, as the user reads it.</summary>
    public static int ExtractNumberFromWorkDurationString() => extractNumber(EnumToStringConverter<WorkDuration>.toString(Current.WorkDuration), (int)Current.WorkDuration);

    /// <summary>The number in the break duration's text, as the user reads it.</summary>
    public static int ExtractNumberFromBreakDurationString() => extractNumber(EnumToStringConverter<BreakDuration>.toString(Current.BreakDuration), (int)Current.BreakDuration);

    static int extractNumber(string text, int fallback)
    {
        Match match = Regex.Match(text ?? string.Empty, @"\d+");
        return match.Success ? int.Parse(match.Value) : fallback;
    }
}
