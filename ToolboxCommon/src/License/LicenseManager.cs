using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows;

namespace ToolboxCommon.License
{
    /// <summary>
    /// The licence the toolbox keeps in %ProgramData%\Toolbox\License.json, for example
    /// {"status": "active" | "trial", "expires": "2027-01-31T00:00:00Z", "signed": true, "webDomain": "…"}.
    /// No file, or one that cannot be read, is no licence.
    /// </summary>
    public partial class LicenseInfo
    {
        readonly Dictionary<string, object> _values;

        public string Raw { get; }

        internal LicenseInfo(string raw)
        {
            Raw = raw;
            try
            {
                _values = raw == null ? null : new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(raw);
            }
            catch (Exception e)
            {
                Logging.PTLog("The licence is not readable: {0}", e.Message);
            }
            _values ??= new Dictionary<string, object>();
        }

        string value(string key) => _values.TryGetValue(key, out object v) ? v as string : null;

        bool Expired => DateTime.TryParse(value("expires"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime expires)
            && expires <= DateTime.UtcNow;

        public bool IsTrial => value("status") == "trial";

        /// <summary>A signed trial is one its user registered; some tools may go on after it ends.</summary>
        public bool IsSigned => _values.TryGetValue("signed", out object v) && v is bool b && b;

        public bool IsValid() => value("status") == "active" && !Expired;

        public bool IsTrialExpired() => IsTrial && Expired;

        public string GetRawAsJson() => Raw;

        public string GetWebDomain() => value("webDomain");
    }

    /// <summary>What a tool may do when its licence is a signed trial that has ended.</summary>
    public class LicenseApplyInfo
    {
        public virtual bool canWorkAfterSignedTrialExpired() => false;
    }

    public static partial class LicenseManager
    {
        public static string LicenseFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Toolbox", "License.json");

        /// <summary>The licence as it is on disk now.</summary>
        public static LicenseInfo License => new LicenseInfo(File.Exists(LicenseFilePath) ? readLicense() : null);

        static string readLicense()
        {
            try
            {
                return File.ReadAllText(LicenseFilePath);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read the licence: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// True with an active licence or a running trial; after a signed trial ends, only when the
        /// tool's <paramref name="applyInfo"/> allows it. Without one, the tool's own
        /// LicenseApplyInfo subclass, found in its entry assembly, is asked.
        /// </summary>
        public static bool canContinueWork(LicenseApplyInfo applyInfo = null)
        {
            LicenseInfo license = License;
            applyInfo ??= findApplyInfo();
            if (license.IsValid())
                return true;
            if (license.IsTrial)
                return !license.IsTrialExpired() || (license.IsSigned && applyInfo != null && applyInfo.canWorkAfterSignedTrialExpired());
            return false;
        }

        static LicenseApplyInfo findApplyInfo()
        {
            Type type = Assembly.GetEntryAssembly()?.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(LicenseApplyInfo)) && !t.IsAbstract);
            return type == null ? null : (LicenseApplyInfo)Activator.CreateInstance(type);
        }

        /// <summary>Tells the user that the licence does not allow the tool to work, and ends the tool.</summary>
        public static void finishOnLicenseError()
        {
            Logging.PTLog("The licence does not allow {0} to work; finishing.", Utils.getCurrentToolName());
            var app = Application.Current;
            if (app == null)
                return;
            Utils.execInDispatcher(() =>
            {
                MessageBox.Show(Properties.Strings.licenseError.ReplaceParams(), Utils.getCurrentToolName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                app.Shutdown();
            });
        }

        /// <summary>Calls <paramref name="onExpired"/> when the licence file changes so that the tool may no longer work.</summary>
        internal static FileSystemWatcher watch(Action onExpired)
        {
            string folder = Path.GetDirectoryName(LicenseFilePath);
            if (!Directory.Exists(folder))
                return null;
            var watcher = new FileSystemWatcher(folder, Path.GetFileName(LicenseFilePath));
            FileSystemEventHandler changed = (s, e) =>
            {
                if (!canContinueWork())
                    onExpired();
            };
            watcher.Changed += changed;
            watcher.Created += changed;
            watcher.Deleted += changed;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }
    }
}
