namespace DownloaderCommon.Properties {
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
                    resourceMan = new ResourceManager("DownloaderCommon.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "The video and audio could not be merged.".</summary>
        public static string errVideoAudioMergeFailed {
            get {
                return ResourceManager.GetString("errVideoAudioMergeFailed", resourceCulture);
            }
        }

        /// <summary>Looks up "No video was found on this page.".</summary>
        public static string videoNotFound {
            get {
                return ResourceManager.GetString("videoNotFound", resourceCulture);
            }
        }

        /// <summary>Looks up "No audio was found on this page.".</summary>
        public static string audioNotFound {
            get {
                return ResourceManager.GetString("audioNotFound", resourceCulture);
            }
        }

        /// <summary>Looks up "The download failed.".</summary>
        public static string downloadFailed {
            get {
                return ResourceManager.GetString("downloadFailed", resourceCulture);
            }
        }

        /// <summary>Looks up "Cancel All Downloads".</summary>
        public static string cancelDownloads {
            get {
                return ResourceManager.GetString("cancelDownloads", resourceCulture);
            }
        }
    }
}
