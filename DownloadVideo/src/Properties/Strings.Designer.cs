namespace DownloadVideo.Properties {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Strings {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("DownloadVideo.Properties.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>Looks up "Download Video".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Cancel Download".</summary>
        public static string cancelDownload {
            get {
                return ResourceManager.GetString("cancelDownload", resourceCulture);
            }
        }

        /// <summary>Looks up "Download".</summary>
        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }

        /// <summary>Looks up "Analyzing...".</summary>
        public static string analyzing {
            get {
                return ResourceManager.GetString("analyzing", resourceCulture);
            }
        }

        /// <summary>Looks up "Paste or type the page address of a video:".</summary>
        public static string pasteUrl {
            get {
                return ResourceManager.GetString("pasteUrl", resourceCulture);
            }
        }

        /// <summary>Looks up "Download subtitles".</summary>
        public static string downloadSubtitles {
            get {
                return ResourceManager.GetString("downloadSubtitles", resourceCulture);
            }
        }

        /// <summary>Looks up "Quality".</summary>
        public static string quality {
            get {
                return ResourceManager.GetString("quality", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} items".</summary>
        public static string playlistItems {
            get {
                return ResourceManager.GetString("playlistItems", resourceCulture);
            }
        }

        /// <summary>Looks up "This video is offered only as WebM. Convert it to MP4?".</summary>
        public static string convertQuestion {
            get {
                return ResourceManager.GetString("convertQuestion", resourceCulture);
            }
        }

        /// <summary>Looks up "Convert to MP4".</summary>
        public static string convertToMp4 {
            get {
                return ResourceManager.GetString("convertToMp4", resourceCulture);
            }
        }

        /// <summary>Looks up "Keep WebM".</summary>
        public static string keepOriginal {
            get {
                return ResourceManager.GetString("keepOriginal", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} of {1} - {2} left".</summary>
        public static string timeLeft {
            get {
                return ResourceManager.GetString("timeLeft", resourceCulture);
            }
        }

        /// <summary>Looks up "Finished".</summary>
        public static string finished {
            get {
                return ResourceManager.GetString("finished", resourceCulture);
            }
        }

        /// <summary>Looks up "Playlist".</summary>
        public static string playlist {
            get {
                return ResourceManager.GetString("playlist", resourceCulture);
            }
        }
    }
}
