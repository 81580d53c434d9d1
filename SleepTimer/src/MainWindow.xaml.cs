/*
 * Hosts the timer panel and an About panel, forwards the timer panel's start and cancel events to
 * App after logging them through CEP, and exposes methods App calls to push remaining time,
 * progress shapes and cancellation into the panel. The timer panel is created in preparePanels, so
 * the methods that use it work only after the panels have been prepared.
 */
using System;
using System.Windows;
using StateCommon;
using SleepTimer.Properties;
using System.Windows.Media;

using ToolboxCommon;

namespace SleepTimer
{
    public partial class MainWindow : ToolMainWindow
    {
        private const PanelTypes timerPanel = PanelTypes.Tracker;

        /// <summary>
        /// Set in preparePanels; UpdateCircleRotation checks it for null, the other forwarding
        /// methods use it directly.
        /// </summary>
        private TimerPanel _timerPanel;

        public delegate void CountdownStarted(object sender);

        public event CountdownStarted OnCountdownStarted;

        public delegate void CountdownStopped();

        /// <summary>
        /// App subscribes to both events in getMainWindow; they are invoked without a null check,
        /// so a subscriber must be attached before the panel raises them.
        /// </summary>
        public event CountdownStopped OnCountdownCancelled;

        public MainWindow() : this(timerPanel)
        {
            InitializeComponent();
        }

        public MainWindow(PanelTypes panel) : base(panel)
        {
            InitializeComponent();
        }


        protected override void preparePanels(ToolPanelCollection panels)
        {
            // Tells the panel whether a countdown is already running by checking App._timer, so a
            // window reopened mid-countdown starts in the running state.
            _timerPanel = new TimerPanel((Application.Current as App)._timer != null);

            _timerPanel.OnCountdownStarted += _timerPanel_OnCountdownStarted;
            _timerPanel.OnCountdownCancelled += _timerPanel_OnCountdownCancelled;
            panels.add(timerPanel, _timerPanel, FindResource("panelButton"), FindResource("panelButtonSelected"), SleepTimer.Properties.Strings.tabTimerTooltip);
            panels.add(PanelTypes.AboutWindow, new AboutPanel(), null);
        }

        private void _timerPanel_OnCountdownCancelled()
        {
            CEP.log(CEP.ACTION_STOP, new CEPDictionary() { { "TimerAction", App.Prefs.TimerAction.ToString() } }, new CEPDictionary() { { "Reason", "Cancelled" } });
            OnCountdownCancelled.Invoke();
        }

        /// <summary>
        /// Logs the action and the countdown length before App starts its timer through
        /// OnCountdownStarted.
        /// </summary>
        private void _timerPanel_OnCountdownStarted(object sender)
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary() { { "TimerAction", App.Prefs.TimerAction.ToString() } }, new CEPDictionary() { { "DurationMins", SleepTimerPrefs.CountdownMinutes() }, { "TrialExpired", ToolboxCommon.License.LicenseManager.License.IsTrialExpired() } });
            OnCountdownStarted.Invoke(sender);
        }

        /// <summary>
        /// Calls the base Close directly; App uses it for exit requests and license failures.
        /// </summary>
        public void ForceClose()
        {
            base.Close();
        }

        public void UpdateCircleRotation(StreamGeometry circleArea)
        {
            _timerPanel?.ChangeCircleRotation(circleArea);
        }

        public void UpdateTimeFormat(TimeSpan time)
        {
            _timerPanel.setFormattedTimeText(time);
        }

        public void SendProgress(Geometry circleArea)
        {
            _timerPanel.sendProgress(circleArea);
        }

        public void DisableCancellation()
        {
            _timerPanel.disableEnableCancellation(false);
        }

        /// <summary>
        /// Raises OnCountdownCancelled first, so App stops its countdown before the panel resets
        /// itself.
        /// </summary>
        public void Cancel()
        {
            OnCountdownCancelled.Invoke();
            _timerPanel.Cancel();
        }
    }
}
