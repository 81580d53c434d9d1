namespace ToolboxCommon
{
    /// <summary>The command-line arguments the toolbox agent and the installer hand to tools.</summary>
    public static class Defines
    {
        /// <summary>The agent asks EnergySaver to check the power source.</summary>
        public const string PowerCheckArgument = "--check-power";

        /// <summary>A test run: the virtual machine and battery checks are skipped.</summary>
        public const string RunAsTestArgument = "--run-as-test";

        /// <summary>The uninstaller asks EnergySaver to restore the power settings it changed.</summary>
        public const string EnergySaverUninstall = "--uninstall";

        /// <summary>The tool was started by its hotkey.</summary>
        public const string LaunchFromHotkeyPrm = "--hotkey";
    }
}
