/*
 * Holds the tool's preferences as WPF dependency properties: the output container (MP3 by
 * default), the pinned tray icon flag and a byte blob holding the conversion history.
 * PastConversions turns that blob into a list of ConversionFile by XML deserialization and caches
 * the list in a static field. SaveAll serializes the list back into the blob. Changes to the list
 * only reach the blob once SaveAll runs. The output location is not stored here; it is read from
 * the static folder preferences.
 */
using ConvertCommon;
using System;
using System.Collections.Generic;
using ToolboxCommon;
using System.Xml.Serialization;
using System.IO;
using System.Windows;

namespace ConvertAudio {
    [ToolName("ConvertAudio")]
    public class ConvertAudioPrefs : ToolPreferences {

        public static readonly DependencyProperty ContainerProp = DependencyProperty.Register(
            "Container", typeof(AudioOutputContainer), typeof(ConvertAudioPrefs),
            new UIPropertyMetadata(AudioOutputContainer.MP3));
        public static readonly DependencyProperty TrayIconPinnedProp =
            DependencyProperty.Register("TrayIconPinned", typeof(bool), typeof(ConvertAudioPrefs));
        public static readonly DependencyProperty convertFilesProp =
            DependencyProperty.Register("convertFileData", typeof(byte[]), typeof(ConvertAudioPrefs));

        /// <summary>
        /// Static cache shared by every instance. Once it is filled, later changes to
        /// convertFileData are not decoded again, because the getter returns the cached list.
        /// </summary>
        private static List<ConversionFile> _pastConversions;

        /// <summary>
        /// Folder settings combine the ConvertAudio and OnlyGlobalFolder flags and are keyed by the
        /// current tool name.
        /// </summary>
        private static FolderPreferences _folderPrefs =
            new FolderPreferences(PreferencesOutputFolders.ConvertAudio | PreferencesOutputFolders.OnlyGlobalFolder, Utils.getCurrentToolName());
        public static FolderPreferences FolderPrefs { get { return _folderPrefs; } }

        public AudioOutputContainer Container {
            get { return (AudioOutputContainer)GetValue(ContainerProp); }
            set { SetValue(ContainerProp, value); }
        }
        public KnownFolders Location {
            // Computed on each read from the folder preferences, with the default check action;
            // there is no setter.
            get { return FolderPrefs.getKnownFolderId(default(FolderCheckAction)); }
        }
        public bool TrayIconPinned {
            get { return (bool)GetValue(TrayIconPinnedProp); }
            set { SetValue(TrayIconPinnedProp, value); }
        }
        public byte[] convertFileData {
            get { return ((byte[])GetValue(convertFilesProp)); }
            set { SetValue(convertFilesProp, value); }
        }
        public List<ConversionFile> PastConversions {
            get {
                // With no stored bytes, the first read starts an empty list. Otherwise the bytes
                // are decoded once and the result is cached.
                if (convertFileData == null) {
                    return _pastConversions ??= new List<ConversionFile>();
                }
                if (_pastConversions == null) {
                    using (var ms = new MemoryStream(convertFileData)) {
                        var serializer = new XmlSerializer(typeof(List<ConversionFile>));
                        try {
                            return _pastConversions = ((List<ConversionFile>)serializer.Deserialize(ms));
                        } catch (InvalidOperationException) {
                            return _pastConversions = new List<ConversionFile>();
                        }
                    }
                } else {
                    return _pastConversions;
                }
            }
            set {
                // Replaces only the cached list; convertFileData keeps the old bytes until
                // SaveAll.
                _pastConversions = value;
            }
        }
        public void SaveAll() {
            // Runs on the dispatcher because a dependency property must be set on the thread that
            // owns the object.
            Utils.execInDispatcher(() => {
                using (var ms = new MemoryStream()) {
                    var serializer = new XmlSerializer(typeof(List<ConversionFile>));
                    // Reads through the getter, so a history that was never loaded is decoded
                    // first and then written back.
                    serializer.Serialize(ms, PastConversions);
                    convertFileData = ms.ToArray();
                }
            });
        }
    }
}
