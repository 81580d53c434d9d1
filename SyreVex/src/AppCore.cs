/*
 * Holds application-wide helpers that don't touch WPF. These handle command-line switches, read
 * values from the tool's key under HKEY_CURRENT_USER, format and parse dates in one fixed
 * invariant format, and post work to the UI thread. Dispatcher and Shutdown start as null, and
 * dispExec and forceClose do nothing until they are set. performAction handles the switches of the
 * current process and those forwarded through secondInstance; closing on --turnoff waits until
 * every argument has been handled.
 */
using System;
using System.Windows.Threading;

using ToolboxCommon;
using ToolboxCommon.Notifications;
using System.Web.Script.Serialization;

namespace SyreVex
{
    /// <summary>
    /// SyreVex's program logic that needs no WPF: the command line, registry and date helpers, and
    /// hand-off to the UI thread. <see cref="App"/> plugs in its dispatcher and shutdown.
    /// </summary>
    internal static class AppCore
    {
        #region app-related

        /// <summary>
        /// Default key for getRegValue and its typed wrappers; it is opened relative to
        /// HKEY_CURRENT_USER.
        /// </summary>
        internal const string SERVICE_REG_KEY = "Software\\Elratix\\Elratix Toolbox\\Tools\\SyreVex";

        /// <summary>
        /// Shared by parseDate and dateToString so stored dates round-trip exactly: 24-hour clock,
        /// second precision, no time zone.
        /// </summary>
        internal static readonly string DATE_FMT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>The UI thread's dispatcher; null when there is no application (nothing is handed on).</summary>
        internal static Dispatcher Dispatcher { get; set; }

        /// <summary>Ends the application's message loop.</summary>
        internal static Action Shutdown { get; set; }

        internal static void checkStateAndClose()
        {
            // Closes only when no in-product notification check is in progress; otherwise the
            // application keeps running.
            if (!IPNManager.IsInProgress)
                forceClose();
        }

        internal static void secondInstance(string[] args)
        {
            performAction(args);
            // don't finish here 
            // because might not process command line because of async processing
        }

        public static void performAction(string[] args)
        {
            bool turnOff = false;

            // Arguments are read left to right, and --reg consumes the following argument as its
            // value.
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                switch (arg)
                {
                    case "--reg":
                        // the following process the case, when arg is encoded into Registry
                        if (i < (args.Length - 1))
                            NotificationsManager.showNotificationFromRegistry(args[++i]);
                        break;
                    case "--turnoff":
                        turnOff = true;
                        break;
                    case "--check-ipn":
                        IPNManager.checkIpnStatus(forced: false);
                        break;
                    case "--check-ipn-forced":
                        IPNManager.checkIpnStatus(forced: true);
                        break;
                    default:
                        // Any argument that isn't a known switch is tested for the toast protocol
                        // prefix; all other text is ignored.
                        if (arg.StartsWith(Win10Notification.PROTOCOL_PREFIX))
                            NotificationsManager.handleProtocolAction(arg);
                        break;
                }
            }

            // Closing waits until the loop ends, so switches placed after --turnoff still run.
            if (turnOff)
                forceClose();
        }

        internal static object getRegValue(string name, string keyName = SERVICE_REG_KEY)
        {
            try
            {
                // CreateSubKey opens the key, creating it if absent, so even a read can leave an
                // empty key behind. Any exception is logged and treated as a missing value.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName))
                    return key?.GetValue(name);
            }
            catch (Exception ex)
            {
                Logging.LOGEXT($"Failed to read registry value: {ex}");
            }

            return null;
        }

        /// <summary>
        /// A value of a non-string registry type, such as a DWORD, also yields defaultValue.
        /// </summary>
        internal static string getRegString(string name, string defaultValue = null, string keyName = SERVICE_REG_KEY)
            => getRegValue(name, keyName) as string ?? defaultValue;

        internal static int getRegInt(string name, int defaultValue = 0, string keyName = SERVICE_REG_KEY)
        {
            object val = getRegValue(name, keyName);
            // Formatting through an interpolated string accepts both DWORD values and numeric
            // strings. Null becomes an empty string, which fails to parse and gives defaultValue.
            return int.TryParse($"{val}", out int ret) ? ret : defaultValue;
        }

        internal static void forceClose()
        {
            Shutdown?.Invoke();
        }

        internal static void dispExec(Action action)
        {
            // Queued at Normal priority without waiting for it to run; without a dispatcher the
            // action is dropped.
            Dispatcher?.BeginInvoke(DispatcherPriority.Normal, action);
        }

        #endregion

        #region other

        /// <summary>
        /// Text not exactly in DATE_FMT, including null, returns false. AssumeLocal marks the
        /// parsed value as local time.
        /// </summary>
        internal static bool parseDate(string str, out DateTime dt)
            => DateTime.TryParseExact(str, DATE_FMT, System.Globalization.CultureInfo.InvariantCulture,
                                      System.Globalization.DateTimeStyles.AssumeLocal, out dt);

        internal static string dateToString(DateTime dt)
            => dt.ToString(DATE_FMT, System.Globalization.CultureInfo.InvariantCulture);

        #endregion
    }

}
