/*
 * Turns a shared Notification description into a Windows toast, shows it, and tracks the temporary
 * image files that toasts point at. show builds the toast XML, during which images are copied or
 * re-encoded into PNG files in the temp folder. The toast carries the list of its own files in its
 * Data, and the same files are merged into a per-app list in the registry while holding a mutex.
 * After showing, and again after handleActionString runs a clicked action, cleanUpTempFiles
 * deletes every listed file that no toast still in the notification history needs. The body and
 * the buttons use protocol activation, and their argument is a base64 JSON of app id, tag and the
 * serialized action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using System.Text;
using ToolboxCommon;
using System.Web.Script.Serialization;
using Windows.Foundation;
using Microsoft.Win32;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Media.Imaging;

namespace SyreVex
{
    public class Win10Notification
    {
        internal Win10Notification(ToolboxCommon.Notifications.Notification info)
        {
            apply(info);
        }

        /// <summary>
        /// Replaces the whole description. Values that are read later, such as AppID and the
        /// titles, come from _info when show runs.
        /// </summary>
        public void apply(ToolboxCommon.Notifications.Notification info)
        {
            _info = info;
            // An empty Tag in the info keeps the current tag, which by default is a fresh GUID, so
            // apply never leaves the toast without a tag.
            if (!String.IsNullOrEmpty(info.Tag))
                Tag = info.Tag;
        }

        public void show()
        {
            // Collects every temp file created while the XML is built, including files that end up
            // unused when a conversion fails.
            List<string> tmpFiles = new List<string>();

            ToastNotification toast = new ToastNotification(getToastXml(tmpFiles));
            toast.Group = DEFAULT_TOASTS_GROUP;
            // The file list goes into the toast's own Data, so cleanUpTempFiles can later see
            // which files toasts still in history need.
            string tmpFilesAsString = new JavaScriptSerializer().Serialize(tmpFiles.ToArray());
            toast.Data = new NotificationData(new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("tempFiles", tmpFilesAsString) });
            // The same value was already written into the launch and button arguments, so a click
            // hands this tag back to handleActionString.
            toast.Tag = Tag;
            toast.Failed += onToastFailed;
            // Files are listed in the registry before the toast is shown, so any later cleanup can
            // find and delete them.
            updateTempFilesList(tmpFiles);
            ToastNotificationManager.CreateToastNotifier(AppID).Show(toast);

            // Runs right away. This toast's files are passed as the keep list, and history entries
            // with its tag are skipped.
            cleanUpTempFiles(AppID, Tag, tmpFiles);
        }

        private XmlDocument getToastXml(List<string> tmpFiles)
        {
            // Create the toast element and set its activation type and launch parameter
            XmlDocument toastXmlDoc = new XmlDocument();
            XmlElement toastEl = toastXmlDoc.CreateElement("toast");
            toastXmlDoc.AppendChild(toastEl);
            // The body click uses protocol activation: the launch value is a URI carrying the
            // encoded ToastAction.
            toastEl.SetAttribute("launch", actionToString(ToastAction));
            toastEl.SetAttribute("activationType", "protocol");
            // Default adds no duration attribute. Infinite uses the reminder scenario, which keeps
            // the toast on screen until the user acts on it.
            switch(Duration)
            {
                case ToastDuration.Long:
                    toastEl.SetAttribute("duration", "long");
                    break;
                case ToastDuration.Short:
                    toastEl.SetAttribute("duration", "short");
                    break;
                case ToastDuration.Infinite:
                    toastEl.SetAttribute("duration", "long");
                    toastEl.SetAttribute("scenario", "reminder");
                    break;
            }

            // Create the visual element containing the toast content
            XmlElement visualEl = toastXmlDoc.CreateElement("visual");
            toastEl.AppendChild(visualEl);

            // Create the binding element
            XmlElement bindEl = toastXmlDoc.CreateElement("binding");
            visualEl.AppendChild(bindEl);
            bindEl.SetAttribute("template", "ToastGeneric");

            // Empty strings are skipped by appendText, so missing lines leave no empty text
            // elements; the order gives title, then subtitle, then body.
            appendText(bindEl, Title);
            appendText(bindEl, Subtitle);
            appendText(bindEl, InformativeText);

            // Each prepareImage call may add temp files, and a null result means the image element
            // is left out.
            string logo = prepareImage(LogoImagePath, tmpFiles);
            appendImage(bindEl, logo, "appLogoOverride", LogoImageCrop);
            string contentImg = prepareImage(ContentImagePath, tmpFiles);
            appendImage(bindEl, contentImg, null, ContentImageCrop);

            // Create the actions element
            XmlElement actionsEl = toastXmlDoc.CreateElement("actions");
            toastEl.AppendChild(actionsEl);

            // Buttons without a title are left out; with neither title, the actions element stays
            // empty.
            appendAction(actionsEl, ActionButtonTitle, ButtonAction);
            appendAction(actionsEl, OtherButtonTitle, OtherButtonAction);

            // Create the audio element
            if(Sound != ToolboxCommon.Notifications.Audio.Default)
            {
                // Sound Default adds no audio element; a value not matched below appends an audio
                // element with no attributes.
                var audioEl = toastXmlDoc.CreateElement("audio");
                switch (Sound)
                {
                    case ToolboxCommon.Notifications.Audio.None:
                        audioEl.SetAttribute("silent", "true");
                        break;
                    case ToolboxCommon.Notifications.Audio.Reminder:
                        audioEl.SetAttribute("src", "ms-winsoundevent:Notification.Reminder");
                        break;
                    default:
                        break;
                }
                toastEl.AppendChild(audioEl);
            }

            return toastXmlDoc;
        }

        /// <summary>
        /// Packs app id, tag and the action's serialized dictionary into JSON, encodes it as UTF-8
        /// base64 and escapes it for the URI; handleActionString reverses each step. The escaping
        /// is needed because base64 output can contain '+', '/' and '='.
        /// </summary>
        private string actionToString(ToolboxCommon.Notifications.BaseButtonAction action)
        {
            var dictionary = new Dictionary<string, object>
            {
                { "appID", AppID },
                { "tag", Tag },
                { "a", action.serialize() }
            };
            string result = new JavaScriptSerializer().Serialize(dictionary);
            string result64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
            return PROTOCOL_PREFIX + "?action=" + Uri.EscapeDataString(result64);
        }
        /// <summary>
        /// Failures arrive asynchronously after Show has returned. They are only logged, and the
        /// toast's temp files stay listed for a later cleanup.
        /// </summary>
        private void onToastFailed(ToastNotification sender, ToastFailedEventArgs fail)
        {
            Logging.LOG(string.Format("Failed to show toast: ({0}), {1}", fail?.ErrorCode, fail));
        }

        /// <summary>
        /// Returns a URI string for a PNG copy of the image. It returns null when the path is
        /// empty, isn't a valid URI, or can't be copied or converted.
        /// </summary>
        private string prepareImage(string imagePath, List<string> tmpFiles)
        {
            if(string.IsNullOrEmpty(imagePath))
                return null;

            if (!Uri.TryCreate(imagePath, UriKind.RelativeOrAbsolute, out Uri uri))
                return null;

            // The short temp name is created and listed before the copy, so it is tracked for
            // cleanup even if the copy fails.
            if (imagePath.Length > 250)
            {
                // toast path can be limited to 250 characters, lets copy image into temp folder
                string fn = getTempFileName(System.IO.Path.GetExtension(imagePath));
                addTempFile(fn, tmpFiles);
                try
                {
                    // Rewrites the path to its extended-length form for File.Copy. \\server\share
                    // becomes \\?\UNC\server\share, and a local path gets \\?\ in front. Paths
                    // already in that form, or starting with //, are kept as they are.
                    if (imagePath.StartsWith("\\\\") && !imagePath.StartsWith("\\\\?\\"))
                        imagePath = "\\\\?\\UNC\\" + imagePath.Substring(2);
                    else if (!imagePath.StartsWith("\\\\?\\") && !imagePath.StartsWith("//"))
                        imagePath = "\\\\?\\" + imagePath;
                    System.IO.File.Copy(imagePath, fn, true);
                    imagePath = fn;
                    // The URI is rebuilt from the short copy, so toPng reads the copy rather than
                    // the long path.
                    Uri.TryCreate(imagePath, UriKind.RelativeOrAbsolute, out uri);
                } catch
                {
                    return null;
                }
            }

            // Every image, whether short or copied, is re-encoded to PNG.
            return toPng(uri, tmpFiles);
        }

        private string toPng(Uri uri, List<string> tmpFiles)
        {
            try
            {
                // Any failure from loading through saving lands in the empty catch, and null is
                // returned.
                BitmapSource bmp = new BitmapImage(uri);

                // convert to png
                int w = (int)bmp.Width;
                int h = (int)bmp.Height;

                // Width and height are rounded up to multiples of 4, and the image is stretched to
                // fill them. A 101 x 64 image gives w = 101 - 1 + 4 = 104 and keeps h = 64.
                if (w % 4 != 0)
                    w = w - (w % 4) + 4;  // round up to a multiple of 4
                if (h % 4 != 0)
                    h = h - (h % 4) + 4;  // round up to a multiple of 4

                // Rendered at 96 DPI, so one unit of the rounded size is one pixel of the PNG.
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(w, h, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                var drawingVisual = new System.Windows.Media.DrawingVisual();
                using (System.Windows.Media.DrawingContext dc = drawingVisual.RenderOpen())
                {
                    var rect = new System.Windows.Rect(0, 0, w, h);
                    dc.DrawImage(bmp, rect);
                }
                targetBitmap.Render(drawingVisual);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                string fn = getTempFileName(".png");
                using (System.IO.FileStream stream = System.IO.File.Create(fn)) {
                    encoder.Save(stream);
                }
                // From here uri points at the first PNG, which is the result unless the scaling
                // below replaces it.
                uri = new Uri(fn, UriKind.RelativeOrAbsolute);
                bmp = targetBitmap;
                addTempFile(fn, tmpFiles);

                // resizing
                if (bmp.Width > CONTENT_MAX_WIDTH || bmp.Height > CONTENT_MAX_HEIGHT)
                {
                    // One factor for both axes keeps the aspect ratio. A 3840 x 1600 image gives
                    // scaleW 0.5 and scaleH 0.675, and the smaller, 0.5, makes it 1920 x 800.
                    double scaleW = CONTENT_MAX_WIDTH / bmp.Width;
                    double scaleH = CONTENT_MAX_HEIGHT / bmp.Height;
                    double scale = Math.Min(scaleW, scaleH);
                    var scaled = new TransformedBitmap(bmp, new System.Windows.Media.ScaleTransform(scale, scale));
                    encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(scaled));
                    fn = getTempFileName(".png");
                    using (System.IO.FileStream stream = System.IO.File.Create(fn))
                        encoder.Save(stream);
                    uri = new Uri(fn, UriKind.RelativeOrAbsolute);
                    // Both PNGs stay in tmpFiles, so the unscaled one is tracked and cleaned up
                    // like any other temp file.
                    addTempFile(fn, tmpFiles);
                }
                return uri.ToString();
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Reserves a unique name by creating an empty file, trying up to ten GUID names; a name
        /// that exists or can't be created is skipped.
        /// </summary>
        private string getTempFileName(string ext = ".tmp")
        {
            string temp = System.IO.Path.GetTempPath();
            for(int i = 0; i < 10; ++i)
            {
                string fn = Guid.NewGuid().ToString("N") + ext;
                fn = System.IO.Path.Combine(temp, fn);
                try
                {
                    if (!System.IO.File.Exists(fn))
                    {
                        using (System.IO.FileStream st = System.IO.File.Create(fn))
                        {
                            st.Close();
                            return fn;
                        }
                    }
                } catch { }
            }
            // If all ten tries fail, it returns a random name without creating the file, and the
            // caller's own write creates it.
            return System.IO.Path.Combine(temp, System.IO.Path.GetRandomFileName() + ext);
        }

        private void addTempFile(string filePath, List<string> tmpFiles)
        {
            Logging.LOGEXT("Added tmp content: " + filePath);
            tmpFiles.Add(filePath);
        }

        /// <summary>
        /// Merges this toast's files into the app's registry list while holding MutexLocker for
        /// REGISTRY_TEMP_FILES_BRANCH_MTX. cleanUpTempFiles takes the same lock, so their
        /// read-modify-write steps don't interleave.
        /// </summary>
        private void updateTempFilesList(List<string> tmpFiles)
        {
            // With no files there is nothing to add, and the registry isn't touched.
            if (tmpFiles.Count == 0)
                return;

            try
            {
                using (new MutexLocker(REGISTRY_TEMP_FILES_BRANCH_MTX))
                {
                    using (RegistryKey tempFilesKey = Registry.CurrentUser.CreateSubKey(REGISTRY_TEMP_FILES_KEY))
                    {
                        var oldList = getTempFilesListFromRegistryKey(tempFilesKey, AppID);
                        List<string> newList;
                        // The HashSet drops duplicates; a missing or unreadable old list is simply
                        // replaced by this toast's list.
                        if (oldList != null)
                        {
                            HashSet<string> aggregatedList = new HashSet<string>();
                            foreach (string oldFile in oldList)
                                aggregatedList.Add(oldFile);
                            foreach (string fileToKeep in tmpFiles)
                                aggregatedList.Add(fileToKeep);
                            newList = aggregatedList.ToList();
                        } else
                            newList = tmpFiles;

                        string newListAsString = new JavaScriptSerializer().Serialize(newList.ToArray());
                        tempFilesKey?.SetValue(AppID, newListAsString);
                        
                    }
                }
            }
            catch (Exception e) 
            {
                Logging.LOG(string.Format("Failed to update temp files list: {0}", e));
            }
        }

        /// <summary>
        /// Returns null both when the value is absent and when its JSON can't be read, so callers
        /// treat both cases as having no list.
        /// </summary>
        private static List<string> getTempFilesListFromRegistryKey(RegistryKey key, string appID)
        {
            if (key?.GetValue(appID) is string oldTempFilesList)
            {
                try
                {
                    return new JavaScriptSerializer().Deserialize<List<string>>(oldTempFilesList);
                }
                catch (Exception e)
                {
                    Logging.LOG(string.Format("Failed to read previous temp files list: {0}", e));
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a keep set from keepFilesInitial and from the tempFiles data of every toast still
        /// in the app's history. Then, under the same mutex as updateTempFilesList, it rewrites the
        /// registry list with only the kept entries and collects the rest. The collected files are
        /// deleted after the lock is released.
        /// </summary>
        private static void cleanUpTempFiles(string appID, string tag, List<string> keepFilesInitial)
        {
            // Remove files from disabled notifications
            var history = ToastNotificationManager.History.GetHistory(appID);
            // Building the keep list
            HashSet<string> keepFiles = new HashSet<string>();
            if (keepFilesInitial != null)
                foreach (string fileToKeep in keepFilesInitial)
                    keepFiles.Add(fileToKeep);
            foreach (var notif in history)
            {
                try
                {
                    // Toasts with the given tag add nothing to the keep set. From show, that
                    // toast's files are already in keepFilesInitial; after a click, the clicked
                    // toast's files become free to delete.
                    if (notif.Tag == tag)
                        continue;
                    var data = notif.Data;
                    if (data?.Values == null)
                        continue;
                    if (!data.Values.TryGetValue("tempFiles", out string value))
                        continue;
                    // A toast whose data can't be parsed is skipped by the catch and keeps none of
                    // its files.
                    var list = new JavaScriptSerializer().Deserialize<List<string>>(value);
                    foreach (string fileToKeep in list)
                        keepFiles.Add(fileToKeep);
                    continue;
                }
                catch { }
            }

            HashSet<string> removeList = new HashSet<string>();
            try
            {
                using (new MutexLocker(REGISTRY_TEMP_FILES_BRANCH_MTX))
                {
                    using (RegistryKey tempFilesKey = Registry.CurrentUser.CreateSubKey(REGISTRY_TEMP_FILES_KEY))
                    {
                        var oldList = getTempFilesListFromRegistryKey(tempFilesKey, appID);
                        // Without a readable list, nothing is deleted and the registry value stays
                        // as it is.
                        if (oldList != null)
                        {
                            List<string> newList = new List<string>();
                            foreach (string fileInPrevList in oldList)
                            {
                                // Example: the registry lists A, B and C, and the keep set holds
                                // B, so the value is rewritten as [B] and A and C are deleted.
                                if (keepFiles.Contains(fileInPrevList))
                                {
                                    newList.Add(fileInPrevList);
                                    continue;
                                }
                                removeList.Add(fileInPrevList);
                                continue;
                            }
                            var newListInString = new JavaScriptSerializer().Serialize(newList.ToArray());
                            tempFilesKey?.SetValue(appID, newListInString);
                        }
                    }
                }
            }
            catch
            {
            }
            // Remove files
            foreach (string fileToClean in removeList)
                FileUtils.safeDelete(fileToClean, false, false);
        }

        /// <summary>
        /// Each button gets its own protocol arguments holding its encoded action, in the same
        /// format as the body's launch value.
        /// </summary>
        private void appendAction(XmlElement parent, string title, ToolboxCommon.Notifications.BaseButtonAction action)
        {
            if (string.IsNullOrEmpty(title))
                return;
            var actionEl = parent.OwnerDocument.CreateElement("action");
            actionEl.SetAttribute("content", title);
            actionEl.SetAttribute("activationType", "protocol");
            actionEl.SetAttribute("arguments", actionToString(action));
            parent.AppendChild(actionEl);
        }

        /// <summary>
        /// placement is null for the content image; the logo passes appLogoOverride.
        /// </summary>
        private void appendImage(XmlElement parent, string img, string placement, ImageCrop crop)
        {
            if (string.IsNullOrEmpty(img))
                return;
            var imageEl = parent.OwnerDocument.CreateElement("image");
            if (!string.IsNullOrEmpty(placement))
                imageEl.SetAttribute("placement", placement);
            imageEl.SetAttribute("src", img);
            switch (crop)
            {
                // Default writes no hint-crop attribute at all.
                case ImageCrop.None:
                    imageEl.SetAttribute("hint-crop", "none");
                    break;
                case ImageCrop.Circle:
                    imageEl.SetAttribute("hint-crop", "circle");
                    break;
                default:
                    break;
            }
            parent.AppendChild(imageEl);
        }

        private void appendText(XmlElement parent, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var textEl = parent.OwnerDocument.CreateElement("text");
            // Setting InnerText stores a text node, so characters such as < or & are escaped
            // rather than read as markup.
            textEl.InnerText = text;
            parent.AppendChild(textEl);
        }

        /// <summary>
        /// Every toast shown by this class goes into this group.
        /// </summary>
        internal const string DEFAULT_TOASTS_GROUP = "ElratixToolbox";

        internal const string PROTOCOL_PREFIX = "prltoolbox-notify://";

        private const string REGISTRY_TEMP_FILES_BRANCH_MTX = "ElratixToolbox.Notification.Reg.Tmp.Files";
        private static readonly string REGISTRY_TEMP_FILES_KEY = "Software\\Elratix\\Elratix Toolbox\\Tools\\SyreVex\\TmpContent";

        /// <summary>
        /// AppID names the toast notifier, keys the temp-file list in the registry, and selects the
        /// history that cleanup reads.
        /// </summary>
        internal string AppID 
        {
            get { return _info.AppID; }
        }

        internal string AppName
        {
            get { return _info.AppName; }
        }

        internal string Title
        {
            get
            {
                return _info.Title;
            }
        }

        internal string Subtitle
        {
            get
            {
                return _info.Subtitle;
            }
        }

        internal string InformativeText
        {
            get
            { 
                return _info.InformativeText;
            }
        }

        internal string ActionButtonTitle
        {
            get
            {
                return _info.ActionButtonTitle;
            }
        }

        internal string OtherButtonTitle
        {
            get
            {
                return _info.OtherButtonTitle;
            }
        }

        internal string ContentImagePath
        {
            get
            {
                return _info.ContentImagePath;
            }
        }

        /// <summary>
        /// Defaults to ImageCrop.Default, so content images get no hint-crop attribute.
        /// </summary>
        internal ImageCrop ContentImageCrop { get; set; }

        internal string LogoImagePath
        {
            get
            {
                return _info.LogoImagePath;
            }
        }
        /// <summary>
        /// Logos are circle-cropped unless this property is changed before show.
        /// </summary>
        internal ImageCrop LogoImageCrop { get; set; } = ImageCrop.Circle;

        internal ToolboxCommon.Notifications.Audio Sound
        {
            get
            {
                return _info.Sound;
            }
        }

        internal ToolboxCommon.Notifications.BaseButtonAction ToastAction
        {
            get
            {
                // A missing action falls back to BaseButtonAction.Empty, so actionToString always
                // has an action to serialize.
                return _info.ToastAction??ToolboxCommon.Notifications.BaseButtonAction.Empty;
            }
        }

        internal ToolboxCommon.Notifications.BaseButtonAction ButtonAction
        {
            get
            {
                return _info.ButtonAction??ToolboxCommon.Notifications.BaseButtonAction.Empty;
            }
        }

        internal ToolboxCommon.Notifications.BaseButtonAction OtherButtonAction
        {
            get
            {
                return _info.OtherButtonAction ?? ToolboxCommon.Notifications.BaseButtonAction.Empty;
            }
        }

        /// <summary>
        /// A random GUID per instance unless apply takes one from the info; cleanUpTempFiles
        /// matches history toasts against this value.
        /// </summary>
        internal string Tag { get; set; } = Guid.NewGuid().ToString("D");

        internal ToastDuration Duration { get; set; }

        /// <summary>
        /// The constructor replaces this at once through apply.
        /// </summary>
        private ToolboxCommon.Notifications.Notification _info = new ToolboxCommon.Notifications.Notification();

        /// <summary>
        /// Reverses actionToString: it unescapes, base64-decodes as UTF-8 and parses the JSON. It
        /// then rebuilds the action from its "a" dictionary, runs it, and cleans up temp files with
        /// the clicked tag left out of the keep set. Malformed input throws to the caller, and
        /// cleanup runs only after execute returns.
        /// </summary>
        internal static void handleActionString(string queryStr)
        {
            // Decode base64
            byte[] actionBytes = Convert.FromBase64String(Uri.UnescapeDataString(queryStr));
            string action = Encoding.UTF8.GetString(actionBytes);
            Logging.LOGEXT("Perform acition from string: " + action);

            Dictionary<string, object> dictionary = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(action);
            string appID = dictionary.get<string>("appID", null);
            string tag = dictionary.get<string>("tag", null);

            var actionValues = dictionary.get<Dictionary<string, object>>("a", null);
            var buttonAction = ToolboxCommon.Notifications.BaseButtonAction.fromDictionary(actionValues);
            buttonAction.execute();

            cleanUpTempFiles(appID, tag, null);
        }

        // sizes are taken from MS documentation
        private static double CONTENT_MAX_WIDTH = 1920.0;
        /// <summary>
        /// Limits used by toPng; an image larger on either axis is scaled down to fit both.
        /// </summary>
        private static double CONTENT_MAX_HEIGHT = 1080.0;
        /// <summary>
        /// Default maps to no hint-crop attribute in appendImage.
        /// </summary>
        public enum ImageCrop : int { Default = 0, None, Circle };
        /// <summary>
        /// Default writes no duration attribute in getToastXml.
        /// </summary>
        public enum ToastDuration : int { Default = 0, Short, Long, Infinite };
    }
}
