/*
 * Shows the break preferences and writes each change straight to App.Prefs. The constructor fills
 * every control from the stored values while _loading is true, so selection handlers that fire
 * during that setup do nothing. After that, each user change stores the new value and raises an
 * event for lengths and work hours. BreakOrWorkDurationChanged carries true for the work length
 * and false for the break length. OnWorkScheduleSettingChanged carries the schedule switch state
 * for the check box, and true for day and hour changes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace BreakTime;

/// <summary>
/// The preferences: work and break lengths, snooze, full screen, idle as a break, and the work
/// hours by weekday. Length changes raise BreakOrWorkDurationChanged, work-hours changes
/// OnWorkScheduleSettingChanged.
/// </summary>
public partial class PrefPanel : UserControl
{
    public event Action<bool> BreakOrWorkDurationChanged;
    public event Action<bool> OnWorkScheduleSettingChanged;

    /// <summary>
    /// Cleared only at the end of the constructor; the combo box handlers return early while it is
    /// set.
    /// </summary>
    bool _loading = true;

    public PrefPanel()
    {
        InitializeComponent();

        fillEnum(cmbWork, App.Prefs.WorkDuration, EnumToStringConverter<WorkDuration>.toString);
        fillEnum(cmbBreak, App.Prefs.BreakDuration, EnumToStringConverter<BreakDuration>.toString);
        cmbSnooze.SelectedItem = App.Prefs.SnoozeDuration;
        chkFullScreen.IsChecked = App.Prefs.FullScreen;
        chkRestWorkIdle.IsChecked = App.Prefs.RestWorkIdle;
        chkWorkSchedule.IsChecked = App.Prefs.UseWorkSchedule;

        string[] names = CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames;
        // The buttons start at the culture's first weekday and wrap with % 7: with Monday (1)
        // first, i = 6 gives (1 + 6) % 7 = 0, so Sunday is the last button.
        int first = (int)CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
        for (int i = 0; i < 7; i++)
        {
            var day = (DayOfWeek)((first + i) % 7);
            var button = new DayButton { Day = names[(int)day], DayId = day, IsChecked = App.Prefs.WorkDays.HasFlag(dayFlag(day)), MinWidth = 34 };
            button.OnDaySelected += onDaySelected;
            dayButtons.Children.Add(button);
        }
        fillHours(cmbFrom, App.Prefs.WorkFrom);
        fillHours(cmbTo, App.Prefs.WorkTo);
        updateScheduleControls();
        _loading = false;
    }

    /// <summary>
    /// One bit per DayOfWeek: Sunday (0) is 1, Monday is 2 and Saturday (6) is 64.
    /// Scheduler.isInWorkHours and nextWorkHoursStart build the same bits.
    /// </summary>
    static SelectedDaysInWeek dayFlag(DayOfWeek day) => (SelectedDaysInWeek)(1 << (int)day);

    static void fillEnum<T>(ComboBox box, T selected, Func<T, string> text) where T : struct, Enum
    {
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            var item = new ComboBoxItem { Content = text(value), Tag = value };
            box.Items.Add(item);
            if (value.Equals(selected))
                box.SelectedItem = item;
        }
    }

    /// <summary>
    /// Adds 48 half-hour items from 00:00 to 23:30, each tagged with its TimeSpan. A stored time
    /// that is not on the half hour leaves nothing selected.
    /// </summary>
    static void fillHours(ComboBox box, TimeSpan selected)
    {
        for (var time = TimeSpan.Zero; time < TimeSpan.FromDays(1); time += TimeSpan.FromMinutes(30))
        {
            var item = new ComboBoxItem { Content = DateTime.Today.Add(time).ToString("t"), Tag = time };
            box.Items.Add(item);
            if (time == selected)
                box.SelectedItem = item;
        }
    }

    void updateScheduleControls()
    {
        schedulePanel.IsEnabled = App.Prefs.UseWorkSchedule;
        txtNoDays.Visibility = App.Prefs.WorkDays == SelectedDaysInWeek.None ? Visibility.Visible : Visibility.Collapsed;
    }

    void cmbWork_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading || !(cmbWork.SelectedItem is ComboBoxItem item))
            return;
        App.Prefs.WorkDuration = (WorkDuration)item.Tag;
        BreakOrWorkDurationChanged?.Invoke(true);
    }

    void cmbBreak_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading || !(cmbBreak.SelectedItem is ComboBoxItem item))
            return;
        App.Prefs.BreakDuration = (BreakDuration)item.Tag;
        BreakOrWorkDurationChanged?.Invoke(false);
    }

    void cmbSnooze_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Unlike the other boxes, the selected item here must be the SnoozeDuration value itself,
        // not a ComboBoxItem.
        if (!_loading && cmbSnooze.SelectedItem is SnoozeDuration snooze)
            App.Prefs.SnoozeDuration = snooze;
    }

    /// <summary>
    /// Click is raised only by user interaction, not by setting IsChecked in the constructor, so
    /// these check box handlers need no _loading check.
    /// </summary>
    void chkFullScreen_Click(object sender, RoutedEventArgs e) => App.Prefs.FullScreen = chkFullScreen.IsChecked == true;

    void chkRestWorkIdle_Click(object sender, RoutedEventArgs e) => App.Prefs.RestWorkIdle = chkRestWorkIdle.IsChecked == true;

    void chkWorkSchedule_Click(object sender, RoutedEventArgs e)
    {
        App.Prefs.UseWorkSchedule = chkWorkSchedule.IsChecked == true;
        updateScheduleControls();
        OnWorkScheduleSettingChanged?.Invoke(App.Prefs.UseWorkSchedule);
    }

    void onDaySelected(DayButton button)
    {
        SelectedDaysInWeek days = App.Prefs.WorkDays;
        // Sets or clears only this day's bit. Unchecking every day leaves None, which shows
        // txtNoDays.
        App.Prefs.WorkDays = button.IsChecked == true ? days | dayFlag(button.DayId) : days & ~dayFlag(button.DayId);
        updateScheduleControls();
        OnWorkScheduleSettingChanged?.Invoke(true);
    }

    void cmbHours_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading || !((sender as ComboBox)?.SelectedItem is ComboBoxItem item))
            return;
        // One handler serves both hour boxes; the sender decides which end of the work hours is
        // stored.
        if (sender == cmbFrom)
            App.Prefs.WorkFrom = (TimeSpan)item.Tag;
        else
            App.Prefs.WorkTo = (TimeSpan)item.Tag;
        OnWorkScheduleSettingChanged?.Invoke(true);
    }
}
