namespace ToolboxCommon
{
    /// <summary>Arguments the toolbox launches its tools with.</summary>
    public static class Defines
    {
        /// <summary>The tool was launched by its hotkey.</summary>
        public const string LaunchFromHotkeyPrm = "--hotkey";
    }
}
