/*
 * Work-period lengths in minutes, from 20 to 90, with the integer value itself giving the minutes;
 * each member's Description holds a resource-string name taken with nameof, not display text.
 */
using System.ComponentModel;

namespace BreakTime
{
    public enum WorkDuration
    {
        /// <summary>
        /// Uses the same resource name as BreakDuration.BreakTwentyMins, so both twenty-minute
        /// options share one string.
        /// </summary>
        [Description(nameof(Properties.Strings.WorkBreakTwentyMins))]
        WorkTwentyMins = 20,
        [Description(nameof(Properties.Strings.WorkTwentyFiveMins))]
        WorkTwentyFiveMins = 25,
        [Description(nameof(Properties.Strings.WorkThirtyMins))]
        WorkThirtyMins = 30,
        [Description(nameof(Properties.Strings.WorkThirtyFiveMins))]
        WorkThirtyFiveMins = 35,
        [Description(nameof(Properties.Strings.WorkFortyMins))]
        WorkFortyMins = 40,
        [Description(nameof(Properties.Strings.WorkFortyFiveMins))]
        WorkFortyFiveMins = 45,
        [Description(nameof(Properties.Strings.WorkFiftyMins))]
        WorkFiftyMins = 50,
        [Description(nameof(Properties.Strings.WorkSixtyMins))]
        WorkSixtyMins = 60,
        [Description(nameof(Properties.Strings.WorkNinetyMins))]
        WorkNinetyMins = 90
    }
}
