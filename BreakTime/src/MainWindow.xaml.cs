/*
 * Hosts the break, about and preferences panels. The window is narrowed or widened when the
 * preferences panel is shown, and panel events become the tracking events that App handles. App
 * calls the internal methods to push Scheduler updates into the main panel's countdown and
 * next-break display. Start/stop clicks read App.Prefs.IsTracking to choose which event to raise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using System.Runtime.CompilerServices;
using System.Globalization;
using BreakTime.UserControls;
using System.Net.Mail;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace BreakTime;

public partial class MainWindow : ToolMainWindow
{
    /// <summary>
    /// The preferences panel gets 430 pixels for a Japanese UI and 386 otherwise.
    /// </summary>
    internal static readonly int PREFS_PANEL_MAXWIDTH = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? 430 : 386;
    /// <summary>
    /// A panel id outside the named PanelTypes, cast to PanelTypes where panels are added or shown.
    /// App compares PanelSwitch ids against it.
    /// </summary>
    public const int BREAK_PANEL = 5;

    private MainPanel _mainPanel;
    private PrefPanel _prefPanel;

    /// <summary>
    /// True when the Scheduler's elapsed time is negative or the main panel reports a countdown.
    /// The schedule handler uses it so a countdown already running is not restarted.
    /// </summary>
    private bool IsCurrentlyCountingDown
    {
        get
        {
            return (Scheduler.ElapsedTime < 0 || _mainPanel.IsCountingDown);
        }
    }

    internal MainPanel MainPanel => _mainPanel;

    public MainWindow(PanelTypes panel)
        : base(panel)
    {
        InitializeComponent();

        // The initial width is the preferences width only when the window opens on that panel.
        Width = MaxWidth = panel == PanelTypes.Preferences ? PREFS_PANEL_MAXWIDTH : MainPanel.DEFINED_MAXWIDTH;
    }

    public event Action OnTrackingStopped;

    public event Action OnTrackingStarted;

    protected override void preparePanels(ToolPanelCollection panels)
    {
        _mainPanel = new MainPanel();
        _mainPanel.StartStopClicked += onStartStopClicked;

        _prefPanel = new PrefPanel();
        _prefPanel.BreakOrWorkDurationChanged += onBreakOrWorkDurationChanged;


        // The main panel's limit is the larger of the two widths, so it fits whichever width the
        // window takes.
        panels.setPanelMaxWidth(_mainPanel, Math.Max(MainPanel.DEFINED_MAXWIDTH, PREFS_PANEL_MAXWIDTH));
        _prefPanel.OnWorkScheduleSettingChanged += onWorkScheduleSettingChanged;
        panels.add((PanelTypes)BREAK_PANEL, _mainPanel, CommonResources["MainBreakImg"], CommonResources["MainBreakImgPressed"], Properties.Strings.tabBreakTime);
        panels.add(PanelTypes.About, new AboutPanel(), null);
        panels.add(PanelTypes.Preferences, _prefPanel, null);
    }

    protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
    {
        System.Windows.Input.FocusManager.SetFocusedElement(this, _topPanel);

        if (getPanelIdByIndex(nextIdx) == (int)PanelTypes.Preferences)
        {
            Width = MaxWidth = PREFS_PANEL_MAXWIDTH;
        }
        else
        {
            Width = MaxWidth = MainPanel.DEFINED_MAXWIDTH;
        }

        // Width is fixed by the lines above; only the height follows the content.
        SizeToContent = SizeToContent.Height;
        return base.beforeSwitchAnimation(prevIdx, nextIdx);
    }

    private void onWorkScheduleSettingChanged(bool switchState)
    {
        // Nothing happens unless tracking is on. Outside the schedule, tracking and any break
        // window stop, and the next schedule start is set up. Otherwise the timer restarts only if
        // no countdown is running.
        if (App.Prefs.IsTracking)
        {
            if (switchState)
            {
                if (Scheduler.IsOutsideSchedule == false)
                {
                    if (!IsCurrentlyCountingDown)
                    {
                        Scheduler.restartWorkDurationTimer();
                    }
                    _mainPanel.createAndLoadTrackingText();
                }
                else
                {
                    Scheduler.switchOffWorkTracking();
                    BreakNotifications.CloseBreakWindow();
                    Scheduler.startNextWorkSchedule();

                    _mainPanel.showNotTrackingOutsideSchedule();
                }
            }
            else
            {
                if (!IsCurrentlyCountingDown)
                {
                    Scheduler.restartWorkDurationTimer();
                }
            }
        }
    }

    private void onStartStopClicked()
    {
        if (App.Prefs.IsTracking)
        {
            OnTrackingStarted?.Invoke();
        }
        else
        {
            OnTrackingStopped?.Invoke();
        }
    }

    private void onBreakOrWorkDurationChanged(bool isWork)
    {
        _mainPanel.changeTrackingDescription(isWork); 
    }

    internal void closeFirstTimePanel()
    {
        showPanel(PanelTypes.Preferences);
        // The main panel is left in its Stopped view for when the user returns from preferences.
        _mainPanel.showView(MainPanel.Views.Stopped);
    }

    public void ForceClose()
    {
        // Closing raises Closed, which App handles in onMainWndClosed.
        Close();
    }

    internal void onNextBreakTimeChanged(DateTime newDate)
    {
        DateTime utcNow = DateTime.UtcNow;

        _mainPanel.DurationView.showNextBreak(true);
        _mainPanel.updateNextBreakTimeInPanel(newDate);
        // Elapsed seconds are now minus the next break, so a break five minutes ahead gives -300.
        _mainPanel.DurationView.updateTimeCountdown((int)(utcNow - newDate).TotalSeconds);
    }

    internal void onRestartWorkTimer(DateTime? newDate)
    {
        _mainPanel.createAndLoadTrackingText();
        _mainPanel.DurationView.showNextBreak(true);
        _mainPanel.updateNextBreakTimeInPanel(newDate);
    }

    internal void updateTimeCountdown(int elapsedSeconds)
    {
        _mainPanel.DurationView.updateTimeCountdown(elapsedSeconds);
    }

    internal void hideNextBreakTime()
    {
        _mainPanel.DurationView.showNextBreak(false);
    }

    internal void onReActivateUser()
    {
        _mainPanel.DurationView.showNextBreak(true);
        _mainPanel.updateNextBreakTimeInPanel();
    }

    internal void onWorkHoursResumed()
    {
        _mainPanel.createAndLoadTrackingText();
    }

    internal void onWorkHoursFinished()
    {
        _mainPanel.showNotTrackingOutsideSchedule();
    }

}
