namespace ToolboxCommon.Notifications
{
    /// <summary>The sound a toast plays.</summary>
    public enum Audio
    {
        Default,
        None,
        Reminder,
    }
}
