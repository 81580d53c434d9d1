using System;
using System.ComponentModel;

namespace StateCommon
{
    /// <summary>
    /// What a state tool is doing, published in its shared-memory map for the other tools. The
    /// tools name the same bits in their own words: every "mode is on" word is <see cref="StateOn"/>
    /// (DoNotSleep's clock, SleepTimer's countdown, PresentationMode's state), every "window is
    /// open" word is <see cref="UserInterface"/>. BreakTime's bits are its own (no tool reads them).
    /// </summary>
    [Flags]
    public enum RunningMode
    {
        None = 0,

        StateOn = 1,
        RUNNING_MODE_CLOCK = StateOn,
        CountDown = StateOn,

        UserInterface = 2,
        RUNNING_MODE_PREFERENCES = UserInterface,
        RUNNING_MODE_INFO = UserInterface,
        Opened = UserInterface,

        RUNNING = 4,
        TRACKING = 8,
    }

    /// <summary>How long a mode stays on once turned on. Each Description is a key of Properties.Strings.</summary>
    public enum DurationOption
    {
        [Description("durationPermanent")]
        Permanent = 0,
        [Description("duration1Hour")]
        _1_Hour = 1,
        [Description("duration3Hours")]
        _3_Hours = 2,
        [Description("duration6Hours")]
        _6_Hours = 3,
        [Description("durationEndOfDay")]
        Until_the_end_of_the_day = 4,
    }

    /// <summary>Tools whose mode works against the asking one's.</summary>
    [Flags]
    public enum ToolsConflicted
    {
        None = 0,
        TOOLS_CONFLICT_NONE = None,

        SleepTimer = 1,
        TOOLS_CONFLICT_SLEEP_TIMER = SleepTimer,

        All_SleepTools = SleepTimer,
    }
}
