/*
 * Dialog that asks the user to enable the saver, opened by App either automatically or as a manual
 * run. The two runManual methods set flags that change what the buttons and closing do. Enable may
 * turn on the autostart preferences and always runs the main window's action. Cancel may turn off
 * battery detection and always shuts the app down, and closing a manual-run dialog without
 * enabling also shuts it down.
 */
using System.Diagnostics;
using ToolboxCommon.Controls;

namespace EnergySaver
{
    public partial class ToolEnableWindow : ToolboxCommon.AuxWindow {
        private bool _manualRun = false;
        private bool _batteryOff = false;

        public ToolEnableWindow() {
            InitializeComponent();

            acceptClose();
        }

        protected override void OnClosed(System.EventArgs e) {
            // For example, a manual run with the dialog still allowed and the saver inactive after
            // closing shuts the app down. After Enable with the battery off, doNotShowDialog is
            // true, so the app keeps running.
            if(_manualRun && !App.Prefs.doNotShowDialog && !Provider.IsActive)
                ToolboxCommon.ProviderBase<App, MainWindow>.shutdown();
            
            base.OnClosed(e);
        }

        private void cancelClick(object sender, System.Windows.RoutedEventArgs e) {
            // Only an automatic launch with the dialog suppressed turns battery detection off on
            // cancel, which makes later power-check launches shut down at once.
            if(!_manualRun) {
                if(App.Prefs.doNotShowDialog) {
                    App.Prefs.detectBattery = false;
                }
            }
            
            Close();
            ToolboxCommon.ProviderBase<App, MainWindow>.shutdown();
        }
        private void enableBtnClick(object sender, System.Windows.RoutedEventArgs e) {
            if(_manualRun) {
                // When we run manually and battery was off
                // make autostart enabled
                if (_batteryOff) {
                    App.Prefs.doNotShowDialog = true;
                    App.Prefs.detectBattery = true;
                }
            }
            else {
            // For an automatic launch, Enable turns battery detection back on when the dialog is
            // suppressed.
            if(App.Prefs.doNotShowDialog) {
                App.Prefs.detectBattery = true;
                }
            }

            // The main window's action runs before Close, so OnClosed checks Provider.IsActive
            // after that action has run.
            ToolboxCommon.ProviderBase<App, MainWindow>.createMainWindow().performAction();
            Close();
        }

        /// <summary>
        /// This variant hides the remember box and the learn-more link. _batteryOff is set only
        /// here, and enableBtnClick uses it to turn on autostart.
        /// </summary>
        internal void runManualBatteryOff() {
            rememberChoice.Visibility = System.Windows.Visibility.Hidden;
            firstLine.Text            = ToolboxCommon.StringSubsitution.ReplaceParams(Properties.Strings.manualRunFirst);
            learnMoreLink.Visibility  = System.Windows.Visibility.Collapsed;
            
            _manualRun = true;
            _batteryOff = true;

            showActive();
        }
        /// <summary>
        /// Keeps the default layout; _batteryOff stays false, so Enable changes no preferences.
        /// </summary>
        internal void runManualBatteryOn() {
            _manualRun = true;
            showActive();
        }
        private void learnMoreLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Process.Start(ToolboxCommon.Links.EnergySaverLearnMoreLink);
        }

        internal void showActive() {
            // Activate after Show brings the window to the front even when it was already open.
            Show();
            Activate();
        }
    }
}
