/*
 * Declares the preferences all tools share as registered dependency properties, each wrapped by a
 * CLR property that only calls GetValue and SetValue. An unset value reads as its registered
 * default: false for the flag and DateTime.MinValue for each date.
 */
using System;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>The preferences the tools share, kept like any tool's under the name "Common".</summary>
    [ToolName("Common")]
    public class CommonPreferences : ToolPreferences
    {
        /// <summary>
        /// Registering the same name twice for one owner type throws, so a new preference needs a
        /// name not yet used here.
        /// </summary>
        public static readonly DependencyProperty DisabledInVmDialogShownProp = DependencyProperty.Register("DisabledInVmDialogShown", typeof(bool), typeof(CommonPreferences), new PropertyMetadata(false));
        public static readonly DependencyProperty LastPowerChangeTimeProp = DependencyProperty.Register("LastPowerChangeTime", typeof(DateTime), typeof(CommonPreferences), new PropertyMetadata(DateTime.MinValue));
        /// <summary>
        /// With MinValue as the default, a date that was never written compares earlier than any
        /// real date; for example, LastCleanDate &lt; DateTime.UtcNow is true on first use.
        /// </summary>
        public static readonly DependencyProperty LastCleanDateProp = DependencyProperty.Register("LastCleanDate", typeof(DateTime), typeof(CommonPreferences), new PropertyMetadata(DateTime.MinValue));
        public static readonly DependencyProperty CleanDriveShowNotifDateProp = DependencyProperty.Register("CleanDriveShowNotifDate", typeof(DateTime), typeof(CommonPreferences), new PropertyMetadata(DateTime.MinValue));

        /// <summary>The "not available in a virtual machine" message was shown once.</summary>
        public bool DisabledInVmDialogShown
        {
            get => (bool)GetValue(DisabledInVmDialogShownProp);
            set => SetValue(DisabledInVmDialogShownProp, value);
        }

        /// <summary>When EnergySaver last turned its power mode on or off (UTC).</summary>
        public DateTime LastPowerChangeTime
        {
            get => (DateTime)GetValue(LastPowerChangeTimeProp);
            set => SetValue(LastPowerChangeTimeProp, value);
        }

        public DateTime LastCleanDate
        {
            get => (DateTime)GetValue(LastCleanDateProp);
            set => SetValue(LastCleanDateProp, value);
        }

        public DateTime CleanDriveShowNotifDate
        {
            get => (DateTime)GetValue(CleanDriveShowNotifDateProp);
            set => SetValue(CleanDriveShowNotifDateProp, value);
        }
    }
}
