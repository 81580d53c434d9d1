using System.Linq;

namespace StateCommon
{
    /// <summary>The names of the state tools' shared-memory maps, and how a launch changes a tool's mode.</summary>
    public static class StateDefines
    {
        public const string BREAK_TIME_MAP_ID = "Toolbox-BreakTime-State";

        /// <summary>A later launch opens the tool's window unless it asks for none.</summary>
        public static RunningMode CalculateNewRunningMode(RunningMode current, string[] args)
        {
            return args != null && args.Contains("--no-window") ? current : current | RunningMode.UserInterface;
        }
    }
}
