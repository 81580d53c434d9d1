using System;
using ToolboxCommon;

namespace SyreVex
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (!NotificationsManager.IsNotificationsEnabled)
            {
                Logging.LOGEXT($"Notifications disabled, exit");
                return;
            }

            var app = new App();
            app.InitializeComponent();

            // Handle multiple instances case
            // The command line is acted on in run(), here or, through the pipe, in the first instance
            var instanceController = new InstanceController();

            Logging.LOGEXT($"Run with arguments: {string.Join(" ", args)}");
            instanceController.run(args);

            // Notifications are done, we invoked action and can close everything, even if IPN is in progress
            app.Shutdown();
        }
    }
}
