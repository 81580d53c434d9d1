namespace ToolboxCommon.Notifications
{
    /// <summary>
    /// A toast a tool shows: its texts and the actions of its buttons and body.
    /// <see cref="show"/> writes it to the tool's log.
    /// </summary>
    public class Notification
    {
        public string AppName { get; set; }
        public string LogoImagePath { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string Argument { get; set; }
        public string ActionButtonTitle { get; set; }
        public string OtherButtonTitle { get; set; }
        public BaseButtonAction ButtonAction { get; set; }
        public BaseButtonAction ToastAction { get; set; }
        public BaseButtonAction OtherButtonAction { get; set; }

        public Notification()
        {
        }

        public Notification(string appName, string iconPackUri)
        {
            AppName = appName;
            LogoImagePath = iconPackUri;
        }

        public void show()
        {
            Logging.PTLog("Notification {0}: {1} / {2} / {3}", AppName, Title, Subtitle, InformativeText);
        }
    }
}
