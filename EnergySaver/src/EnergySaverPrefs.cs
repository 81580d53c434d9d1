/*
 * Holds the tool's preferences as WPF dependency properties on a ToolPreferences subclass. The
 * four power options default to on and use PowerPropertyMetadata, which tags each one with a
 * SaverOptionsGroups value and attaches optionsChanged. detectBattery (on by default) and
 * doNotShowDialog (off by default) use plain metadata with no callback. A change to a power option
 * therefore saves just that property and pushes the current options to the native saver through
 * Provider; Provider.init reads the groups at startup.
 */
using System.Windows;
using ToolboxCommon;

namespace EnergySaver
{
    [ToolName("EnergySaver")]
    public class EnergySaverPrefs : ToolboxCommon.ToolPreferences {
        /// <summary>
        /// With detectBattery off, a power-check launch shuts down at once in App.performAction.
        /// </summary>
        public static readonly DependencyProperty detectBatteryProp       = DependencyProperty.Register("detectBattery", typeof(bool), typeof(EnergySaverPrefs), new UIPropertyMetadata(true));
        public static readonly DependencyProperty reduceBrightnessProp    = DependencyProperty.Register("reduceBrightness", typeof(bool), typeof(EnergySaverPrefs), new PowerPropertyMetadata(true, SaverOptionsGroups.REDUCE_BRIGHTNESS, optionsChanged));
        public static readonly DependencyProperty cpuOptimizationProp     = DependencyProperty.Register("cpuOptimization", typeof(bool), typeof(EnergySaverPrefs), new PowerPropertyMetadata(true, SaverOptionsGroups.CPU_OPTIMIZATION, optionsChanged));
        public static readonly DependencyProperty videoOptimizationProp   = DependencyProperty.Register("videoOptimization", typeof(bool), typeof(EnergySaverPrefs), new PowerPropertyMetadata(true, SaverOptionsGroups.VIDEO_OPTIMIZATION, optionsChanged));
        public static readonly DependencyProperty setupPowerPlanProp      = DependencyProperty.Register("setupPowerPlan", typeof(bool), typeof(EnergySaverPrefs), new PowerPropertyMetadata(true, SaverOptionsGroups.SET_POWER_TIMERS, optionsChanged));
        /// <summary>
        /// doNotShowDialog suppresses the enable dialog on launch; ToolEnableWindow sets it when
        /// the user enables after a manual run with the battery off.
        /// </summary>
        public static readonly DependencyProperty doNotShowDialogProp     = DependencyProperty.Register("doNotShowDialog", typeof(bool), typeof(EnergySaverPrefs), new UIPropertyMetadata(false));

        public bool detectBattery {
            get {
                return (bool)GetValue(detectBatteryProp);
            }
            set {
                SetValue(detectBatteryProp, value);
            }
        }
        public bool reduceBrightness {
            get {
                return (bool)GetValue(reduceBrightnessProp);
            }
            set {
                SetValue(reduceBrightnessProp, value);
            }
        }
        public bool cpuOptimization {
            get {
                return (bool)GetValue(cpuOptimizationProp);
            }
            set {
                SetValue(cpuOptimizationProp, value);
            }
        }
        public bool videoOptimization {
            get {
                return (bool)GetValue(videoOptimizationProp);
            }
            set {
                SetValue(videoOptimizationProp, value);
            }
        }
        public bool setupPowerPlan {
            get {
                return (bool)GetValue(setupPowerPlanProp);
            }
            set {
                SetValue(setupPowerPlanProp, value);
            }
        }
        public bool doNotShowDialog {
            get {
                return (bool)GetValue(doNotShowDialogProp);
            }
            set {
                SetValue(doNotShowDialogProp, value);
            }
        }

        /// <summary>
        /// WPF invokes this callback only when the effective value changes, so setting an option to
        /// its current value neither saves nor calls the native side. The single changed property
        /// is saved before setActiveOptions runs.
        /// </summary>
        private static void optionsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs evn) {
            (obj as EnergySaverPrefs).save(evn.Property);

            Provider.setActiveOptions();
        }
    }
}
