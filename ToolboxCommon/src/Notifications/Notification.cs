namespace ToolboxCommon.Notifications
{
    /// <summary>A toast of a tool: its application name, icon and title; show() hands it on.</summary>
    public partial class Notification
    {
        public string AppName { get; }
        public string LogoImagePath { get; }
        public string Title { get; set; }

        public Notification(string appName, string iconPackUri)
        {
            AppName = appName;
            LogoImagePath = iconPackUri;
        }

        public void show()
        {
            Logging.PTLog("Notification of {0}: {1}", AppName, Title);
        }
    }
}
