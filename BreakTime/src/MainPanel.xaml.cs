/*
 * Tray panel that shows one of three views: first-time, stopped or running, the last also used
 * when tracking outside the work schedule. chooseContent makes this choice from App and Scheduler
 * state. It runs again after start, after stop and whenever BreakCountProp changes. startTracking
 * and stopTracking flip App.Prefs.IsTracking, log through CEP, raise StartStopClicked and then
 * choose the view again. Durations are read with the test value winning whenever it is non-zero.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace BreakTime
{
    public partial class MainPanel : UserControl
    {
        internal const int DEFINED_MAXWIDTH = 300;

        internal enum Views { FirstTime, Stopped, Running }

        public event Action NextClicked;
        public event Action StartStopClicked;

        public MainPanel()
        {
            InitializeComponent();

            // Width and MaxWidth are both pinned to 300, so the panel keeps exactly that width.
            Width = MaxWidth = DEFINED_MAXWIDTH;

            chooseContent();
            BreakTimePrefs.PropertyChanged += prefsPropChanged;
        }

        internal void chooseContent()
        {
            // Refreshes the duration texts with workTimeChanged false, so choosing a view never
            // resets the next break time.
            changeTrackingDescription(false);
            // First-launch behaviour takes precedence; outside-schedule text needs tracking,
            // IsOutsideSchedule and UseWorkSchedule all true; otherwise tracking shows the running
            // view and anything else shows stopped.
            if (App.IsFirstLaunchBehavior)
                showView(Views.FirstTime);
            else if (App.Prefs.IsTracking && Scheduler.IsOutsideSchedule && App.Prefs.UseWorkSchedule)
                createAndLoadOutsideScheduleText();
            else if (App.Prefs.IsTracking)
                createAndLoadTrackingText();
            else
                showView(Views.Stopped);
        }

        public void createAndLoadTrackingText()
        {
            // A non-zero test value overrides the preference; for example TestWorkDuration 2 with
            // WorkDuration 50 gives 2.
            int workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
            int breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration;
            createAndLoadBreakDurationText(workDuration, breakDuration);

            showView(Views.Running);

            // если щас не на паузе то нужно высчитать время до начала перерыва и добавить в заметку о следующем перерыве
            _stoppedView.updateLastBreakInfo();
            // Only when no work time has elapsed is the break end reset to now plus the work
            // duration; otherwise the existing EndWorkTime is kept.
            if (Scheduler.ElapsedTime <= 0)
                updateNextBreakTimeInPanel();
        }

        void createAndLoadOutsideScheduleText()
        {
            showView(Views.Running);

            _stoppedView.updateLastBreakInfo();
            _durationView.updateOutsideScheduleText();
        }

        void createAndLoadBreakDurationText(int workDuration, int breakDuration)
        {
            _durationView.updateBreakDurationText(workDuration, breakDuration);
        }

        #region
        /// <summary>
        /// Passing true also restarts the countdown by setting EndWorkTime to now plus the work
        /// duration.
        /// </summary>
        internal void changeTrackingDescription(bool workTimeChanged)
        {
            int workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
            int breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration;
            createAndLoadBreakDurationText(workDuration, breakDuration);
            _durationView.updateYouTookText();

            // if changed work time on stopped window
            if (workTimeChanged)
                updateNextBreakTimeInPanel();

            _stoppedView.updateThoughTookTexts();
        }

        /// <summary>
        /// With no argument the end time is UTC now plus the work duration in minutes, for example
        /// 10:00 with 45 gives 10:45; a supplied date is stored unchanged.
        /// </summary>
        public void updateNextBreakTimeInPanel(DateTime? newDate = default(DateTime?))
        {
            if (newDate == null)
            {
                int workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
                newDate = DateTime.UtcNow.AddMinutes(workDuration);
            }
            Scheduler.EndWorkTime = newDate.Value;
        }

        internal bool IsCountingDown => _durationView.IsCountingDown;
        #endregion

        internal DurationView DurationView => _durationView;

        /// <summary>
        /// For first launch mode when user opens app from tray
        /// </summary>
        public void showNotTrackingOutsideSchedule()
        {
            // Switches off the next-break display before chooseContent selects the view.
            _durationView.showNextBreak(false);
            chooseContent();
        }

        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            NextClicked?.Invoke();
        }

        public void startTracking()
        {
            App.Prefs.IsTracking = true;

            // CEP
            {
                // Logs the durations parsed from the preference strings along with the start
                // action.
                CEPDictionary parameters = new CEPDictionary
                {
                    { "WorkDuration", BreakTimePrefs.ExtractNumberFromWorkDurationString() },
                    { "BreakDuration", BreakTimePrefs.ExtractNumberFromBreakDurationString() }
                };
                CEP.log(CEP.ACTION_START, parameters, null);
            }

            // Raised after IsTracking changes, so handlers see the new state.
            StartStopClicked?.Invoke();

            chooseContent();
        }

        public void stopTracking()
        {
            App.Prefs.IsTracking = false;

            // CEP
            {
                CEP.log(CEP.ACTION_STOP, null, null);
            }

            StartStopClicked?.Invoke();

            chooseContent();

            // Timers are stopped only after the stopped view has been chosen.
            BreakNotifications.stopTimers();
            Scheduler.WorkTrackingTimer.Stop();
        }

        void prefsPropChanged(DependencyProperty prop)
        {
            // Only a change to BreakCountProp triggers a new view choice; other preference changes
            // are ignored here.
            if (prop == BreakTimePrefs.BreakCountProp)
                chooseContent();
        }

        /// <summary>
        /// Exactly one view is left visible; choosing Stopped also refreshes the last-break info.
        /// </summary>
        internal void showView(Views view)
        {
            switch (view)
            {
                case Views.FirstTime: // first time
                    _firstTimeView.Visibility = Visibility.Visible;
                    _durationView.Visibility = _stoppedView.Visibility = Visibility.Collapsed;
                    break;
                case Views.Running: // tracking is on
                    _durationView.Visibility = Visibility.Visible;
                    _firstTimeView.Visibility = _stoppedView.Visibility = Visibility.Collapsed;
                    break;
                case Views.Stopped: // tracking is off
                    _stoppedView.Visibility = Visibility.Visible;
                    _durationView.Visibility = _firstTimeView.Visibility = Visibility.Collapsed;
                    _stoppedView.updateLastBreakInfo();
                    break;
            }
        }
    }
}
