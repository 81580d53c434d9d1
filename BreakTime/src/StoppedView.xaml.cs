using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace BreakTime;

/// <summary>Tracking is off: the work and break lengths, today's breaks, and Start.</summary>
public partial class StoppedView : UserControl
{
    public StoppedView()
    {
        InitializeComponent();
    }

    /// <summary>Today's breaks, shown once there was one.</summary>
    public void updateLastBreakInfo()
    {
        int count = App.Prefs.BreakCount;
        txtThoughYouTook.Text = Pluralize.Format("thoughYouTook", count);
        txtThoughYouTook.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The work and break lengths in force, and today's breaks.</summary>
    public void updateThoughTookTexts()
    {
        txtDescription.Text = string.Format(Properties.Strings.breakDurationDesc, App.Prefs.BreakMinutes, App.Prefs.WorkMinutes);
        updateLastBreakInfo();
    }

    void startTracking_Click(object sender, RoutedEventArgs e)
    {
        MainView.of(this)?.startTracking();
    }
}

/// <summary>Finds the main panel a view is shown in.</summary>
static class MainView
{
    public static MainPanel of(DependencyObject view)
    {
        for (DependencyObject d = view; d != null; d = LogicalTreeHelper.GetParent(d))
        {
            if (d is MainPanel panel)
                return panel;
        }
        return null;
    }
}
