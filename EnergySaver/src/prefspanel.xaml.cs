/*
 * Preferences panel for the tool: it opens the learn-more link and lets a focused checkbox toggle
 * from the keyboard.
 */
using System.Diagnostics;
using System.Windows.Controls;

namespace EnergySaver
{
    public partial class PrefsPanel : ToolboxCommon.ToolPrefsPanel {
        public PrefsPanel() {
            InitializeComponent();
        }
        private void learnMoreLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Process.Start(ToolboxCommon.Links.EnergySaverLearnMoreLink);
        }
        private void checkbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            CheckBox checkbox = sender as CheckBox;

            // Return or Space flips IsChecked; because IsChecked is nullable, negating null leaves
            // it null.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space)
                checkbox.IsChecked = !checkbox.IsChecked;
        }
    }
}
