namespace RecognizeText.Properties {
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
                    resourceMan = new ResourceManager("RecognizeText.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Recognize Text".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Recognizing text…".</summary>
        public static string progressMsg {
            get {
                return ResourceManager.GetString("progressMsg", resourceCulture);
            }
        }

        /// <summary>Looks up "No text was recognized in the image.".</summary>
        public static string errNotConverted {
            get {
                return ResourceManager.GetString("errNotConverted", resourceCulture);
            }
        }

        /// <summary>Looks up "The language data is not on this computer yet. Download it now?".</summary>
        public static string downloadLangQ {
            get {
                return ResourceManager.GetString("downloadLangQ", resourceCulture);
            }
        }

        /// <summary>Looks up "Downloading the {0} language data: {1}%".</summary>
        public static string downloadProgress {
            get {
                return ResourceManager.GetString("downloadProgress", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} language data is required".</summary>
        public static string lbldownloadRequire {
            get {
                return ResourceManager.GetString("lbldownloadRequire", resourceCulture);
            }
        }

        /// <summary>Looks up "Downloading the {0} language data…".</summary>
        public static string initialDownloadMsg {
            get {
                return ResourceManager.GetString("initialDownloadMsg", resourceCulture);
            }
        }

        /// <summary>Looks up "The {0} language data could not be downloaded. Check the Internet connection and try again.".</summary>
        public static string errDownload {
            get {
                return ResourceManager.GetString("errDownload", resourceCulture);
            }
        }

        /// <summary>Looks up "Language:".</summary>
        public static string language {
            get {
                return ResourceManager.GetString("language", resourceCulture);
            }
        }

        /// <summary>Looks up "Recognize".</summary>
        public static string recognize {
            get {
                return ResourceManager.GetString("recognize", resourceCulture);
            }
        }

        /// <summary>Looks up "Copy".</summary>
        public static string copy {
            get {
                return ResourceManager.GetString("copy", resourceCulture);
            }
        }

        /// <summary>Looks up "Back".</summary>
        public static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }

        /// <summary>Looks up "Use high-quality language data (larger downloads, better results)".</summary>
        public static string useHighQuality {
            get {
                return ResourceManager.GetString("useHighQuality", resourceCulture);
            }
        }

        /// <summary>Looks up "Open an image".</summary>
        public static string openImageTitle {
            get {
                return ResourceManager.GetString("openImageTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*".</summary>
        public static string imageFilter {
            get {
                return ResourceManager.GetString("imageFilter", resourceCulture);
            }
        }

        /// <summary>Looks up "English".</summary>
        public static string langEnglish {
            get {
                return ResourceManager.GetString("langEnglish", resourceCulture);
            }
        }

        /// <summary>Looks up "Chinese (Simplified)".</summary>
        public static string langChineseSimple {
            get {
                return ResourceManager.GetString("langChineseSimple", resourceCulture);
            }
        }

        /// <summary>Looks up "Chinese (Traditional)".</summary>
        public static string langChineseTraditional {
            get {
                return ResourceManager.GetString("langChineseTraditional", resourceCulture);
            }
        }

        /// <summary>Looks up "Chinese (Simplified, vertical)".</summary>
        public static string langChineseSimpleVert {
            get {
                return ResourceManager.GetString("langChineseSimpleVert", resourceCulture);
            }
        }

        /// <summary>Looks up "Chinese (Traditional, vertical)".</summary>
        public static string langChineseTraditionalVert {
            get {
                return ResourceManager.GetString("langChineseTraditionalVert", resourceCulture);
            }
        }

        /// <summary>Looks up "Czech".</summary>
        public static string langCzech {
            get {
                return ResourceManager.GetString("langCzech", resourceCulture);
            }
        }

        /// <summary>Looks up "French".</summary>
        public static string langFrench {
            get {
                return ResourceManager.GetString("langFrench", resourceCulture);
            }
        }

        /// <summary>Looks up "German".</summary>
        public static string langGerman {
            get {
                return ResourceManager.GetString("langGerman", resourceCulture);
            }
        }

        /// <summary>Looks up "Italian".</summary>
        public static string langItalian {
            get {
                return ResourceManager.GetString("langItalian", resourceCulture);
            }
        }

        /// <summary>Looks up "Japanese".</summary>
        public static string langJapanese {
            get {
                return ResourceManager.GetString("langJapanese", resourceCulture);
            }
        }

        /// <summary>Looks up "Japanese (vertical)".</summary>
        public static string langJapaneseVert {
            get {
                return ResourceManager.GetString("langJapaneseVert", resourceCulture);
            }
        }

        /// <summary>Looks up "Korean".</summary>
        public static string langKorean {
            get {
                return ResourceManager.GetString("langKorean", resourceCulture);
            }
        }

        /// <summary>Looks up "Korean (vertical)".</summary>
        public static string langKoreanVert {
            get {
                return ResourceManager.GetString("langKoreanVert", resourceCulture);
            }
        }

        /// <summary>Looks up "Polish".</summary>
        public static string langPolish {
            get {
                return ResourceManager.GetString("langPolish", resourceCulture);
            }
        }

        /// <summary>Looks up "Portuguese".</summary>
        public static string langPortugeuse {
            get {
                return ResourceManager.GetString("langPortugeuse", resourceCulture);
            }
        }

        /// <summary>Looks up "Russian".</summary>
        public static string langRussian {
            get {
                return ResourceManager.GetString("langRussian", resourceCulture);
            }
        }

        /// <summary>Looks up "Spanish".</summary>
        public static string langSpanish {
            get {
                return ResourceManager.GetString("langSpanish", resourceCulture);
            }
        }
    }
}
