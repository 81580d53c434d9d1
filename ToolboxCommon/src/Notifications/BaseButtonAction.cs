namespace ToolboxCommon.Notifications
{
    /// <summary>What a notification's button does when clicked.</summary>
    public abstract class BaseButtonAction
    {
        public abstract void execute();
    }
}
