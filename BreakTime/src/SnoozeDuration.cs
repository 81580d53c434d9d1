/*
 * Integer values are snooze lengths in minutes; each Description attribute carries a
 * resource-string name rather than display text.
 */
using System.ComponentModel;

namespace BreakTime
{
    public enum SnoozeDuration
    {
        [Description(nameof(Properties.Strings.snoozeOneMin))]
        SnoozeOneMin = 1,
        [Description(nameof(Properties.Strings.snoozeThreeMin))]
        SnoozeThreeMins = 3,
        [Description(nameof(Properties.Strings.snoozeFiveMin))]
        SnoozeFiveMins = 5,
        [Description(nameof(Properties.Strings.snoozeTenMin))]
        SnoozeTenMins = 10
    }
}
