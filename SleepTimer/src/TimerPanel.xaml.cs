/*
 * Switches the countdown tab between an idle mode and a running mode. When idle, the duration and
 * action combos can be edited, Start is visible, and the time text shows the preferred duration.
 * When running, the combos are locked and Cancel replaces Start. Start and Cancel change the mode
 * here first and then raise OnCountdownStarted or OnCountdownCancelled. While running, the owner
 * drives the display from outside: the shape through sendProgress or ChangeCircleRotation, the
 * time through setFormattedTimeText, and the Cancel button through disableEnableCancellation.
 * _running is set only by showRunning, and it stops the duration handler from overwriting the live
 * countdown text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;
using SleepTimer.Properties;

namespace SleepTimer
{
    /// <summary>
    /// The timer tab: the countdown's shape and time, the duration and the action to choose, and
    /// Start or Cancel. While a countdown runs the choices are locked.
    /// </summary>
    public partial class TimerPanel : UserControl
    {
        /// <summary>
        /// Raised after the panel has switched itself to running mode; the argument is this panel.
        /// </summary>
        public event Action<object> OnCountdownStarted;

        /// <summary>
        /// Raised from the Cancel click before the panel resets itself to idle mode.
        /// </summary>
        public event Action OnCountdownCancelled;

        /// <summary>
        /// Holds the last mode passed to showRunning; only durationCombo_SelectionChanged reads it.
        /// </summary>
        bool _running;

        public TimerPanel(bool countdownRunning)
        {
            InitializeComponent();
            // Both calls touch controls from the XAML, so they must come after
            // InitializeComponent.
            showRunning(countdownRunning);
            showActionDescription();
        }

        void showRunning(bool running)
        {
            _running = running;
            durationCombo.IsEnabled = actionCombo.IsEnabled = !running;
            startButton.Visibility = running ? Visibility.Collapsed : Visibility.Visible;
            cancelButton.Visibility = running ? Visibility.Visible : Visibility.Collapsed;
            // Re-enables Cancel on every mode change, which undoes any earlier
            // disableEnableCancellation(false).
            cancelButton.IsEnabled = true;
            if (!running)
            {
                // Clearing the shape and showing the full preferred duration wipes whatever the
                // owner drew during the countdown.
                countdownShape.Data = null;
                timeText.Text = Utils.formatTime(TimeSpan.FromMinutes(SleepTimerPrefs.CountdownMinutes()));
            }
        }

        void showActionDescription()
        {
            switch (App.Prefs.TimerAction)
            {
                case TimerAction.Sleep:
                    actionDescription.Text = Strings.actionSleepDescription;
                    break;
                case TimerAction.Shutdown:
                    actionDescription.Text = Strings.actionShutdownDescription;
                    break;
                default:
                    // Any action other than Sleep and Shutdown shows the force-shutdown alert text
                    // as its description.
                    actionDescription.Text = Strings.alertForceShutdown;
                    break;
            }
        }

        private void durationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check covers selection events raised while InitializeComponent is still
            // building controls and timeText doesn't exist yet. While running, the text belongs to
            // the countdown and is left alone.
            if (!_running && timeText != null)
                timeText.Text = Utils.formatTime(TimeSpan.FromMinutes(SleepTimerPrefs.CountdownMinutes()));
        }

        private void actionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as the duration handler: the description block may not exist yet while
            // the XAML is loading.
            if (actionDescription != null)
                showActionDescription();
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // The panel locks itself before listeners are told, so a listener that calls Cancel
            // right away leaves it idle.
            showRunning(true);
            OnCountdownStarted?.Invoke(this);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Listeners hear about the cancel first, and only then does the panel return to idle
            // mode.
            OnCountdownCancelled?.Invoke();
            Cancel();
        }

        /// <summary>Back to the choices once the countdown is stopped.</summary>
        public void Cancel()
        {
            showRunning(false);
        }

        public void ChangeCircleRotation(StreamGeometry circleArea)
        {
            countdownShape.Data = circleArea;
        }

        public void sendProgress(Geometry circleArea)
        {
            countdownShape.Data = circleArea;
        }

        public void setFormattedTimeText(TimeSpan time)
        {
            timeText.Text = Utils.formatTime(time);
        }

        public void disableEnableCancellation(bool enable)
        {
            cancelButton.IsEnabled = enable;
        }
    }

    public sealed class DurationToStringConverter : EnumToStringConverter<SleepAfterDuration> { }
    public sealed class DurationEnumExtension : EnumToStringExtension<SleepAfterDuration> { }
    public sealed class ActionToStringConverter : EnumToStringConverter<TimerAction> { }
    public sealed class ActionEnumExtension : EnumToStringExtension<TimerAction> { }
}
