namespace ToolboxCommon.Notifications
{
    /// <summary>A toast about a tool's result, with an action button and a click action.</summary>
    public class Notification
    {
        public string AppName { get; }
        public string LogoImagePath { get; }
        public string Title { get; set; }
        public string InformativeText { get; set; }
        public string ActionButtonTitle { get; set; }
        public string OtherButtonTitle { get; set; }
        public BaseButtonAction ButtonAction { get; set; }
        public BaseButtonAction ToastAction { get; set; }

        public Notification(string appName, string iconPackUri)
        {
            AppName = appName;
            LogoImagePath = iconPackUri;
        }

        /// <summary>Hands the notification on to be shown; here it is written to the log.</summary>
        public void show()
        {
            Logging.PTLog("Notification from {0}: {1} - {2}", AppName, Title, InformativeText);
        }
    }
}
