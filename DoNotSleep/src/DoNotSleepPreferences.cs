/*
 * Holds this tool's persisted preferences under the tool name "DoNotSleep": the turn-off duration,
 * which defaults to Permanent, and whether the tray icon is pinned, which defaults to false.
 */
using System.Windows;
using StateCommon;
using ToolboxCommon;

namespace DoNotSleep
{
    [ToolName("DoNotSleep")]
    public class DoNotSleepPreferences : ToolPreferences
    {
        /*
         * The DP must be explicitly backed by instance fields 
         * to enable access for the XmlSerializer
         */
        public static readonly DependencyProperty DoNotSleepDurationProp =
            DependencyProperty.Register("DoNotSleepDuration", typeof(DurationOption), typeof(DoNotSleepPreferences), new PropertyMetadata(DurationOption.Permanent));
        public static readonly DependencyProperty TrayIconPinnedProp =
            DependencyProperty.Register("TrayIconPinned", typeof(bool), typeof(DoNotSleepPreferences));

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue, because WPF bindings set the
        /// dependency property directly and bypass any other logic placed here.
        /// </summary>
        public DurationOption DoNotSleepDuration
        {
            get { return (DurationOption)GetValue(DoNotSleepDurationProp); }
            set { SetValue(DoNotSleepDurationProp, value); }
        }

        public bool TrayIconPinned
        {
            get { return (bool)GetValue(TrayIconPinnedProp); }
            set { SetValue(TrayIconPinnedProp, value); }
        }
    }
}
