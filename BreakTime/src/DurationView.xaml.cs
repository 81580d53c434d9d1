using System;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace BreakTime;

/// <summary>Tracking is on: the lengths, the time to the next break, today's breaks, and Stop.</summary>
public partial class DurationView : UserControl
{
    public DurationView()
    {
        InitializeComponent();
    }

    /// <summary>A break is running now.</summary>
    public bool IsCountingDown => Scheduler.InBreak;

    public void updateBreakDurationText(int workDuration, int breakDuration)
    {
        txtOutsideSchedule.Visibility = Visibility.Collapsed;
        txtBreakDuration.Text = string.Format(Properties.Strings.breakDurationDesc, breakDuration, workDuration);
    }

    /// <summary>Outside the work hours: when tracking resumes.</summary>
    public void updateOutsideScheduleText()
    {
        showNextBreak(false);
        DateTime? next = Scheduler.NextScheduleStart;
        txtOutsideSchedule.Text = next == null ? Properties.Strings.noDaysSelected
            : string.Format(Properties.Strings.nextTrackingDateDesc, next.Value.ToLocalTime().ToString("g"));
        txtOutsideSchedule.Visibility = Visibility.Visible;
    }

    public void updateYouTookText()
    {
        int count = App.Prefs.BreakCount;
        txtYouTook.Text = Pluralize.Format("youTook", count);
        txtYouTook.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public void showNextBreak(bool show)
    {
        nextBreakPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Seconds relative to the next break: below 0 it is still ahead.</summary>
    public void updateTimeCountdown(int elapsedSeconds)
    {
        txtCountdown.Text = TimeSpan.FromSeconds(Math.Abs(elapsedSeconds)).ToString(@"hh\:mm\:ss");
    }

    void stopTracking_Click(object sender, RoutedEventArgs e)
    {
        MainView.of(this)?.stopTracking();
    }
}
