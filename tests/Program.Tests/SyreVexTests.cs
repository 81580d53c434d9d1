using System;
using System.IO;
using System.Linq;
using System.Threading;
using SyreVex;
using ToolboxCommon.Notifications;
using Windows.UI.Notifications;
using Xunit;

namespace Program.Tests
{
    public class SyreVexTests
    {
        static SyreVexTests()
        {
            // No SyreVex is started by the tests: the hand-over is read back by the test itself.
            NotificationDefines.NotifierPath = Path.Combine(Path.GetTempPath(), "no-such-notifier.exe");
        }

        static System.Xml.XmlDocument lastToast(string tag)
        {
            var toast = ToastNotificationManager.History.GetHistory(NotificationDefines.ToolboxAppID).Last(t => tag == null || t.Tag == tag);
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(toast.Content.GetXml());
            return xml;
        }

        [Fact]
        public void AToolsNotification_IsHandedOverAndShownAsToast_AndItsButtonRunsFromTheProtocolLink()
        {
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var n = new Notification("Some Tool", null)
            {
                Title = "Done",
                Subtitle = "3 images",
                InformativeText = "Saved to Pictures",
                ActionButtonTitle = "Show",
                ButtonAction = new ExecuteAction("/bin/sh", "-c \"touch " + marker + "\""),
                ToastAction = new OpenInFolderAction("/tmp/a.png"),
                Sound = Audio.Reminder,
                Tag = Guid.NewGuid().ToString(),
            };

            string value = n.show();
            Assert.NotNull(value);
            NotificationsManager.showNotificationFromRegistry(value);
            Assert.Null(Notification.fromRegistry(value));   // read once, then removed

            var xml = lastToast(n.Tag);
            Assert.Equal(new[] { "Done", "3 images", "Saved to Pictures" }, xml.SelectNodes("//text").Cast<System.Xml.XmlNode>().Select(x => x.InnerText));
            Assert.Equal("ms-winsoundevent:Notification.Reminder", xml.SelectSingleNode("//audio/@src").Value);
            var button = (System.Xml.XmlElement)xml.SelectSingleNode("//action");
            Assert.Equal("Show", button.GetAttribute("content"));
            string link = button.GetAttribute("arguments");
            // App.performAction hands on the links that start with the prefix the toasts use
            Assert.StartsWith("prltoolbox-notify://", link);
            Assert.StartsWith(Win10Notification.PROTOCOL_PREFIX, xml.DocumentElement.GetAttribute("launch"));

            NotificationsManager.hadleProtocolAction(link);
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void AnActionOfUnknownType_ComesBackEmpty()
        {
            var back = BaseButtonAction.fromDictionary(new System.Collections.Generic.Dictionary<string, object> { { "type", "System.String, mscorlib" } });
            Assert.Same(BaseButtonAction.Empty, back);
            var open = (OpenFileAction)BaseButtonAction.fromDictionary((System.Collections.Generic.Dictionary<string, object>)new OpenFileAction("x.txt").serialize());
            Assert.Equal("x.txt", open.Path);
        }
    }
}
