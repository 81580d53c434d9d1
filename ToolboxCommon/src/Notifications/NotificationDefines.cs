using System;
using System.IO;

namespace ToolboxCommon.Notifications
{
    /// <summary>Names shared by the tools that hand notifications over and SyreVex, which shows them.</summary>
    public static class NotificationDefines
    {
        /// <summary>HKCU key of SyreVex.</summary>
        public const string NotifierRegPath = "Software\\Elratix\\Elratix Toolbox\\Tools\\SyreVex";

        /// <summary>HKCU key where a tool leaves its notification for SyreVex (one value per notification).</summary>
        public const string NotificationsRegPath = NotifierRegPath + "\\Notifications";

        /// <summary>HKCU key of the in-product notifications' stored states (one value per id, plus "ShownIds").</summary>
        public const string IpnRegPath = NotifierRegPath + "\\IPN";

        /// <summary>The application id the toolbox's toasts are shown under.</summary>
        public const string ToolboxAppID = "Elratix.Toolbox";

        /// <summary>The notification program, installed next to the tools.</summary>
        public static string NotifierPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyreVex.exe");

        public enum IPNProductType
        {
            PTB = 1,
        }

        public enum IPNOSType
        {
            Windows = 0,
            MacOS = 1,
        }
    }
}
