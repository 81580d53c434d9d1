using System;
using Microsoft.Win32;

using ToolboxCommon;
using ToolboxCommon.Notifications;

namespace SyreVex
{
    /// <summary>Shows the tools' toasts and the in-product notifications, and runs the actions of their clicks.</summary>
    public static class NotificationsManager
    {
        const string TOASTS_SETTINGS_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\PushNotifications";

        /// <summary>False when the user turned toasts off in Windows' settings.</summary>
        public static bool IsNotificationsEnabled
        {
            get
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(TOASTS_SETTINGS_KEY))
                        return !(key?.GetValue("ToastEnabled") is int enabled) || enabled != 0;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>Shows the toast a tool left in the registry value <paramref name="valueName"/> (Notification.show).</summary>
        public static void showNotificationFromRegistry(string valueName)
        {
            var info = Notification.fromRegistry(valueName);
            if (info == null)
            {
                Logging.LOG($"No notification under {valueName}");
                return;
            }
            new Win10Notification(info).show();
        }

        /// <summary>Runs the action of a clicked toast: "&lt;prefix&gt;?action=&lt;base64 JSON&gt;".</summary>
        public static void handleProtocolAction(string url)
        {
            const string ACTION_PRM = "?action=";
            int idx = url.IndexOf(ACTION_PRM, StringComparison.Ordinal);
            if (idx < 0)
                return;
            string query = url.Substring(idx + ACTION_PRM.Length);
            int end = query.IndexOfAny(new[] { '&', '/' });
            try
            {
                Win10Notification.handleActionString(end < 0 ? query : query.Substring(0, end));
            }
            catch (Exception ex)
            {
                Logging.LOG($"Failed to perform toast action {url}: {ex}");
            }
        }

        /// <summary>Shows an in-product notification, unless the agent says none may be shown now (a forced check shows anyway).</summary>
        internal static void showNotification(IPNNotification info)
        {
            if (!info.ForcedShow && (!info.checkAddConditions(out _) || !IPNManager.canShowIpn()))
                return;
            info.show();
        }
    }
}
