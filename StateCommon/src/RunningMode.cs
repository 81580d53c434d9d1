using System;

namespace StateCommon
{
    /// <summary>
    /// What a state tool publishes in its shared-memory map: whether its mode is on and whether
    /// its window is open. Tools name the two bits in their own words; each word points at one bit.
    /// </summary>
    [Flags]
    public enum RunningMode
    {
        None = 0,

        StateOn = 1,
        TRACKING = StateOn,

        UserInterface = 2,
        RUNNING = UserInterface,
    }
}
