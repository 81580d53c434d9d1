/*
 * Lists the countdown lengths and the end-of-countdown actions offered as preferences.
 */
using System.ComponentModel;

namespace SleepTimer
{
    /// <summary>
    /// Each value is the countdown length in minutes; App casts it with (int) for
    /// TimeSpan.FromMinutes, so SixHours gives 360 minutes.
    /// </summary>
    public enum SleepAfterDuration : int
    {
        [Description("DurationFifteenMins")]
        FifteenMins = 15,
        [Description("DurationThirtyMins")]
        ThirtyMins = 30,
        [Description("DurationFourtyFiveMins")]
        FourtyFiveMins = 45,
        [Description("DurationOneHour")]
        OneHour = 60,
        [Description("DurationTwoHours")]
        TwoHours = 120,
        [Description("DurationThreeHours")]
        ThreeHours = 180,
        [Description("DurationSixHours")]
        SixHours = 360,
    }

    /// <summary>
    /// App sleeps for Sleep and otherwise shuts down, passing true to ActionController.Shutdown
    /// only for ForceShutdown.
    /// </summary>
    public enum TimerAction : int
    {
        [Description("sleep")]
        Sleep = 0,
        [Description("shutdown")]
        Shutdown = 1,
        [Description("forceShutdown")]
        ForceShutdown = 2,
    }
}
