namespace ToolboxCommon
{
    /// <summary>The look of the running tool.</summary>
    public class Theme
    {
        public static Theme Current { get; } = new Theme();

        /// <summary>The icon of a break reminder: the tool's own.</summary>
        public string TakeBreakNotifIcon => "pack://application:,,,/Images/appIcon.ico";
    }
}
