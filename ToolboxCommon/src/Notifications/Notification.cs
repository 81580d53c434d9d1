/*
 * Carries a toast's texts, images, sound and click actions from a tool to SyreVex through the
 * current user's registry. show turns pack-URI images into temp files, stores the serialised
 * dictionary as JSON under a fresh value name and launches SyreVex with that name. On the other
 * side, fromRegistry reads the JSON, deletes the value and rebuilds the object with
 * fromDictionary. serialize and fromDictionary must agree on the keys, which both take from nameof
 * on the properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.Win32;

namespace ToolboxCommon.Notifications
{
    /// <summary>
    /// A toast a tool asks for. <see cref="show"/> hands it to SyreVex, the toolbox's notification
    /// program: the notification is written as JSON to a value under
    /// <see cref="NotificationDefines.NotificationsRegPath"/> and SyreVex is started with
    /// "--reg &lt;value name&gt;"; SyreVex reads it back with <see cref="fromRegistry"/>.
    /// </summary>
    public class Notification
    {
        public Notification()
        {
        }

        public Notification(string appName, string iconPackUri)
        {
            AppName = appName;
            LogoImagePath = iconPackUri;
        }

        /// <summary>
        /// AppID starts as the toolbox id, but a notification read back without an AppID key gets
        /// null, since fromDictionary sets every property from the dictionary.
        /// </summary>
        public string AppID { get; set; } = NotificationDefines.ToolboxAppID;
        public string AppName { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string ActionButtonTitle { get; set; }
        public string OtherButtonTitle { get; set; }
        public string ContentImagePath { get; set; }
        public string LogoImagePath { get; set; }
        public string Tag { get; set; }
        public string Argument { get; set; }
        public Audio Sound { get; set; }

        /// <summary>
        /// Each action is stored as the nested dictionary its own serialize writes, or as null when
        /// it is unset.
        /// </summary>
        public BaseButtonAction ToastAction { get; set; }
        public BaseButtonAction ButtonAction { get; set; }
        public BaseButtonAction OtherButtonAction { get; set; }

        /// <summary>Hands the notification to SyreVex. Returns the registry value it was left in, null on failure.</summary>
        public string show()
        {
            try
            {
                // Images are resolved before serialising, so the stored paths are files SyreVex
                // can open. A failed resolve leaves that path null.
                LogoImagePath = resolveImage(LogoImagePath);
                ContentImagePath = resolveImage(ContentImagePath);

                // The "N" format gives 32 hex digits with no dashes. A new name on each call keeps
                // notifications that are shown close together from overwriting each other.
                string name = Guid.NewGuid().ToString("N");
                using (var key = Registry.CurrentUser.CreateSubKey(NotificationDefines.NotificationsRegPath))
                    key.SetValue(name, new JavaScriptSerializer().Serialize(serialize()));

                // A failure to start SyreVex is only logged: the value stays in the registry and
                // its name is still returned.
                try
                {
                    Process.Start(new ProcessStartInfo(NotificationDefines.NotifierPath, "--reg " + name) { UseShellExecute = false });
                }
                catch (Exception e)
                {
                    Logging.LOG($"Failed to start {NotificationDefines.NotifierPath}: {e.Message}");
                }
                return name;
            }
            catch (Exception e)
            {
                // Any earlier failure, such as a registry error, ends here and returns null.
                Logging.LOG($"Failed to show notification '{Title}': {e}");
                return null;
            }
        }

        /// <summary>Reads and removes the notification a tool left under <paramref name="valueName"/>; null if none.</summary>
        public static Notification fromRegistry(string valueName)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(NotificationDefines.NotificationsRegPath))
                {
                    // A missing value and one that is not a string both mean there is nothing to
                    // show.
                    if (!(key.GetValue(valueName) is string json))
                        return null;
                    // The value is removed before parsing, so each notification is read at most
                    // once, even when its JSON cannot be parsed.
                    key.DeleteValue(valueName, false);
                    return fromDictionary(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json));
                }
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to read notification {valueName}: {e}");
                return null;
            }
        }

        /// <summary>
        /// Sound is written as its enum name and each action as its own dictionary, which the
        /// serializer writes as a nested JSON object.
        /// </summary>
        Dictionary<string, object> serialize() => new Dictionary<string, object>
        {
            { nameof(AppID), AppID },
            { nameof(AppName), AppName },
            { nameof(Title), Title },
            { nameof(Subtitle), Subtitle },
            { nameof(InformativeText), InformativeText },
            { nameof(ActionButtonTitle), ActionButtonTitle },
            { nameof(OtherButtonTitle), OtherButtonTitle },
            { nameof(ContentImagePath), ContentImagePath },
            { nameof(LogoImagePath), LogoImagePath },
            { nameof(Tag), Tag },
            { nameof(Argument), Argument },
            { nameof(Sound), Sound.ToString() },
            { nameof(ToastAction), ToastAction?.serialize() },
            { nameof(ButtonAction), ButtonAction?.serialize() },
            { nameof(OtherButtonAction), OtherButtonAction?.serialize() },
        };

        static Notification fromDictionary(Dictionary<string, object> values)
        {
            // These helpers turn a missing key, or a value of the wrong type, into null instead of
            // throwing.
            string str(string key) => values.TryGetValue(key, out object v) ? v as string : null;
            // An action is read only when the key holds a nested dictionary, and an unknown type
            // name inside it gives BaseButtonAction.Empty rather than null.
            BaseButtonAction action(string key)
                => values.TryGetValue(key, out object v) && v is Dictionary<string, object> d ? BaseButtonAction.fromDictionary(d) : null;

            // Sound falls back to Default when the key is missing or names no Audio member, since
            // Enum.TryParse returns false for both.
            return new Notification
            {
                AppID = str(nameof(AppID)),
                AppName = str(nameof(AppName)),
                Title = str(nameof(Title)),
                Subtitle = str(nameof(Subtitle)),
                InformativeText = str(nameof(InformativeText)),
                ActionButtonTitle = str(nameof(ActionButtonTitle)),
                OtherButtonTitle = str(nameof(OtherButtonTitle)),
                ContentImagePath = str(nameof(ContentImagePath)),
                LogoImagePath = str(nameof(LogoImagePath)),
                Tag = str(nameof(Tag)),
                Argument = str(nameof(Argument)),
                Sound = Enum.TryParse(str(nameof(Sound)), out Audio sound) ? sound : Audio.Default,
                ToastAction = action(nameof(ToastAction)),
                ButtonAction = action(nameof(ButtonAction)),
                OtherButtonAction = action(nameof(OtherButtonAction)),
            };
        }

        /// <summary>SyreVex cannot read the tool's own resources: a pack URI is saved to a file it can open.</summary>
        static string resolveImage(string path)
        {
            // Only pack URIs, matched without regard to case, are resolved; null, file paths and
            // web addresses pass through unchanged.
            if (path == null || !path.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                return path;
            try
            {
                return savePackResource(path);
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to save image {path}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Copies the resource to %TEMP%\Toolbox\Notifications as the current tool's name, an
        /// underscore and the resource's file name, e.g. ".../Images/logo.png" becomes
        /// "&lt;tool&gt;_logo.png". A later call with the same names overwrites that file.
        /// </summary>
        static string savePackResource(string packUri)
        {
            var uri = new Uri(packUri);
            var info = Application.GetResourceStream(uri);
            // A null resource info gives a null path, which show then stores as the image.
            if (info == null)
                return null;
            string folder = Path.Combine(Path.GetTempPath(), "Toolbox", "Notifications");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Utils.getCurrentToolName() + "_" + Path.GetFileName(uri.AbsolutePath));
            using (var stream = info.Stream)
            using (var output = File.Create(file))
                stream.CopyTo(output);
            return file;
        }
    }
}
