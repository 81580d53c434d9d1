/*
 * Preferences panel for the turn-off duration stored in App.Prefs. The extra description is shown
 * only for the until-end-of-day option. After the panel has loaded, each selection change
 * refreshes that description and asks App to reschedule the turn-off. Enter or Space opens the
 * drop-down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace DoNotSleep
{
    /// <summary>
    /// Interaction logic for PrefPanel.xaml
    /// </summary>
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            // Set once here because the selection handler ignores changes made before the panel is
            // loaded.
            cmbDescription.Visibility = App.Prefs.DoNotSleepDuration ==  StateCommon.DurationOption.Until_the_end_of_the_day ? System.Windows.Visibility.Visible : Visibility.Collapsed;
        }
        private  void PrefsChanged()
        {
            ((App)Application.Current).ScheduleTurningOffIfNeeded();
        }

        private void doNotSleepDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The binding's first selection, while the panel is made, is not the user's.
            if (!IsLoaded)
                return;
            Utils.execInDispatcher(() =>
            {
                // Reads the stored preference rather than the event arguments, so visibility
                // follows the bound value.
                this.cmbDescription.Visibility = App.Prefs.DoNotSleepDuration == StateCommon.DurationOption.Until_the_end_of_the_day ? System.Windows.Visibility.Visible : Visibility.Collapsed;
            });
            PrefsChanged();
        }

        private void cmbDoNotSleepDuration_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                cmbDoNotSleepDuration.IsDropDownOpen = true;
            }
        }
    }

    public sealed class DurationToStringConverter : EnumToStringConverter<StateCommon.DurationOption> { }
    public sealed class DurationEnumExtension : EnumToStringExtension<StateCommon.DurationOption> { }
}
