using System.Linq;
using ToolboxCommon;

namespace StateCommon
{
    /// <summary>The shared-memory map ids of the state tools, and how a launch's arguments set a tool's running mode.</summary>
    public static class StateDefines
    {
        public const string DO_NOT_SLEEP_MAP_ID = "Local\\Toolbox.DoNotSleep.State";
        public const string SLEEP_TIMER_MAP_ID = "Local\\Toolbox.SleepTimer.State";
        public const string PRES_MODE_MAP_ID = "Local\\Toolbox.PresentationMode.State";
        public const string PRES_MODE_PREF_MAP_ID = "Local\\Toolbox.PresentationMode.Preferences";
        public const string HIDE_DESKTOP_MAP_ID = "Local\\Toolbox.HideDesktop.State";
        public const string DO_NOT_DISTURB_MAP_ID = "Local\\Toolbox.DoNotDisturb.State";
        public const string BREAK_TIME_MAP_ID = "Local\\Toolbox.BreakTime.State";

        /// <summary>
        /// The running mode of a first launch: --prefs or --about opens a window, any other launch
        /// (plain, --restore at login, or the toast's --notification) turns the mode on.
        /// </summary>
        public static RunningMode GetTypeFromArgs(string[] args)
        {
            args = args ?? new string[0];
            if (args.Contains(ToolboxApplication.PreferencesArgument) || args.Contains(ToolboxApplication.AboutArgument))
                return RunningMode.UserInterface;
            return RunningMode.StateOn;
        }

        /// <summary>
        /// The running mode after a later launch: a window launch adds the window bit, a plain launch
        /// toggles the mode.
        /// </summary>
        public static RunningMode CalculateNewRunningMode(RunningMode current, string[] args)
        {
            RunningMode requested = GetTypeFromArgs(args);
            if (requested == RunningMode.StateOn)
                return current ^ RunningMode.StateOn;
            return current | requested;
        }

        /// <summary>The argument a tool's toast button relaunches it with.</summary>
        public const string NotificationArgument = "--notification";
    }
}
