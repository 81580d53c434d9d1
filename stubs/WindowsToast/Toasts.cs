// Stand-in for the Windows toast API (Windows.UI.Notifications, Windows.Data.Xml.Dom, Windows.Foundation),
// whose contracts no registry serves. Only the members SyreVex's Win10Notification calls. The toast XML is
// built for real (on System.Xml); a shown toast is logged to the debug output and kept in the in-memory
// history that ToastNotificationManager.History returns, instead of reaching the Action Center.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();

        public XmlElement CreateElement(string tagName) => new XmlElement(this, _doc.CreateElement(tagName));

        /// <summary>
        /// Returns nothing in this stub, unlike Windows, whose AppendChild returns the appended
        /// node.
        /// </summary>
        public void AppendChild(XmlElement child) => _doc.AppendChild(child._el);

        public string GetXml() => _doc.OuterXml;
    }

    public class XmlElement
    {
        internal readonly System.Xml.XmlElement _el;

        internal XmlElement(XmlDocument owner, System.Xml.XmlElement el)
        {
            OwnerDocument = owner;
            _el = el;
        }

        public XmlDocument OwnerDocument { get; }

        public string InnerText
        {
            get => _el.InnerText;
            set => _el.InnerText = value;
        }

        public void SetAttribute(string name, string value) => _el.SetAttribute(name, value);

        public void AppendChild(XmlElement child) => _el.AppendChild(child._el);
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;
    using Windows.Foundation;

    public sealed class NotificationData
    {
        public NotificationData(IEnumerable<KeyValuePair<string, string>> initialValues)
        {
            foreach (var pair in initialValues)
                Values[pair.Key] = pair.Value;
        }

        public IDictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }

    public sealed class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; internal set; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) => Content = content;

        public XmlDocument Content { get; }
        public string Group { get; set; }
        public string Tag { get; set; }
        public NotificationData Data { get; set; }

        /// <summary>
        /// Never raised in this stub, unlike Windows, which raises it when a toast fails to show.
        /// </summary>
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
    }

    public sealed class ToastNotifier
    {
        readonly string _appId;

        internal ToastNotifier(string appId) => _appId = appId;

        public void Show(ToastNotification notification)
        {
            Debug.WriteLine($"Toast for {_appId}: {notification.Content.GetXml()}");
            ToastNotificationManager.History.add(_appId, notification);
        }
    }

    public sealed class ToastNotificationHistory
    {
        readonly Dictionary<string, List<ToastNotification>> _shown = new Dictionary<string, List<ToastNotification>>();

        internal void add(string appId, ToastNotification toast)
        {
            lock (_shown)
            {
                if (!_shown.TryGetValue(appId, out var list))
                    _shown[appId] = list = new List<ToastNotification>();
                list.RemoveAll(t => t.Tag == toast.Tag && t.Group == toast.Group);
                list.Add(toast);
            }
        }

        public IReadOnlyList<ToastNotification> GetHistory(string applicationId)
        {
            lock (_shown)
                return _shown.TryGetValue(applicationId ?? string.Empty, out var list) ? list.ToArray() : new ToastNotification[0];
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier(string applicationId) => new ToastNotifier(applicationId);
    }
}
