namespace ToolboxCommon.Notifications
{
    /// <summary>How an in-product notification is shown: as a system toast or as a custom (HTML) window.</summary>
    public enum NotificationTypes
    {
        System,
        Custom,
    }
}
