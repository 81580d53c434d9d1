/*
 * Each member's integer value is the break length in minutes, and its Description holds a
 * resource-string name taken with nameof, not display text.
 */
using System.ComponentModel;

namespace BreakTime
{
    public enum BreakDuration
    {
        [Description(nameof(Properties.Strings.BreakOneMin))]
        BreakOneMin = 1,
        [Description(nameof(Properties.Strings.BreakThreeMins))]
        BreakThreeMins = 3,
        [Description(nameof(Properties.Strings.BreakFiveMins))]
        BreakFiveMins = 5,
        [Description(nameof(Properties.Strings.BreakTenMins))]
        BreakTenMins = 10,
        [Description(nameof(Properties.Strings.BreakFifteenMins))]
        BreakFifteenMins = 15,
        /// <summary>
        /// Reuses WorkDuration's twenty-minute resource name rather than one specific to breaks.
        /// </summary>
        [Description(nameof(Properties.Strings.WorkBreakTwentyMins))]
        BreakTwentyMins = 20
    }
}
