using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BreakTime.UserControls;
using ToolboxCommon;

namespace BreakTime;

/// <summary>
/// Shows the break when it falls due, as a toast or full screen on every monitor as the
/// preferences say, follows it to its end and handles the user's answer: skip, or snooze for the
/// snooze duration (dismissing the toast snoozes too).
/// </summary>
public static class BreakNotifications
{
    static BreakNotificationWindow _toast;
    static readonly List<BreakFullScreenWindow> _fullScreens = new();

    static BreakNotifications()
    {
        Scheduler.OnBreakTicked += onBreakTicked;
        Scheduler.OnBreakFinished += onBreakFinished;
    }

    /// <summary>The break is due: it begins now and is shown.</summary>
    public static void TimeForBreak()
    {
        CloseBreakWindow();
        Scheduler.beginBreak();
        int minutes = App.Prefs.BreakMinutes;

        if (App.Prefs.FullScreen)
        {
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var window = new BreakFullScreenWindow(screen.Bounds.Width, screen.Bounds.Height, screen.Bounds.X, screen.Bounds.Y)
                {
                    InformativeText = Pluralize.Format("takeBreakDesc", minutes),
                    ActionButtonTitle = Properties.Strings.skipBreak,
                    OtherButtonTitle = Properties.Strings.snooze,
                };
                // The clicked window closes itself: only the others are closed by the answer.
                window.Clicked += click => { _fullScreens.Remove(window); onFullScreenClicked(click); };
                window.Closed += (s, e) => _fullScreens.Remove(window);
                _fullScreens.Add(window);
                window.Show();
            }
        }
        else
        {
            ShowNotification(Properties.Strings.takeBreak, Pluralize.Format("takeBreakDesc", minutes),
                Properties.Strings.snooze, Properties.Strings.skipBreak, Theme.Current.TakeBreakNotifIcon, false);
        }
    }

    /// <summary>
    /// Shows the toast: its other button (or a dismissal) and its action button answer it;
    /// a completed break's toast only closes.
    /// </summary>
    public static void ShowNotification(string title, string informativeText, string otherButtonTitle, string actionButtonTitle, object icon, bool isCompleted)
    {
        _toast?.forceClose();
        var toast = new BreakNotificationWindow
        {
            AppName = Properties.Strings.toolName,
            NotifTitle = title,
            InformativeText = informativeText,
            OtherButtonTitle = otherButtonTitle,
            ActionButtonTitle = actionButtonTitle,
            LogoImagePath = icon?.ToString(),
            IsCompleted = isCompleted,
        };
        // Answered once the click is over: the close button closes its toast itself after reporting.
        toast.Clicked += click => toast.Dispatcher.BeginInvoke(new System.Action(() => onToastClicked(toast, click)));
        toast.Closed += (s, e) =>
        {
            if (_toast == toast)
                _toast = null;
        };
        _toast = toast;
        toast.Show();
    }

    /// <summary>Ends any break and closes its windows.</summary>
    public static void stopTimers()
    {
        if (Scheduler.InBreak)
            Scheduler.switchOffWorkTracking();
        CloseBreakWindow();
    }

    public static void CloseBreakWindow()
    {
        _toast?.forceClose();
        _toast = null;
        foreach (var window in _fullScreens.ToList())
            window.Close();
        _fullScreens.Clear();
    }

    static void onToastClicked(BreakNotificationWindow toast, ClickType click)
    {
        if (toast.IsCompleted || click == ClickType.Toast)
        {
            if (click != ClickType.Toast && _toast == toast)
                toast.forceClose();
            return;
        }
        answer(click == ClickType.Skip);
    }

    static void onFullScreenClicked(ClickType click)
    {
        answer(click == ClickType.ActionButton);
    }

    static void answer(bool skip)
    {
        CloseBreakWindow();
        if (skip)
            Scheduler.restartWorkDurationTimer();
        else
            Scheduler.snooze((int)App.Prefs.SnoozeDuration);
    }

    static void onBreakTicked(int secondsLeft)
    {
        foreach (var window in _fullScreens)
            window.UpdateCountdown(secondsLeft);
        if (_toast != null && !_toast.IsCompleted && !string.IsNullOrEmpty(_toast.LogoImagePath))
            _toast.GenerateProgressLogoIcon(1 - secondsLeft / (App.Prefs.BreakMinutes * 60.0));
    }

    static void onBreakFinished()
    {
        CloseBreakWindow();
        App.Prefs.BreakCount++;
        ShowNotification(Pluralize.Format("notifBreakComplete", App.Prefs.BreakCount), null, null,
            Properties.Strings.done, Theme.Current.TakeBreakNotifIcon, true);
    }
}
