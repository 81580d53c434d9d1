namespace EnergySaver
{
    /// <summary>The Windows power messages the main window listens for.</summary>
    internal static class PowerTunings
    {
        /// <summary>Sent to every window when the power source or battery state changes.</summary>
        internal const int WM_POWERBROADCAST = 0x218;
    }
}
