namespace RecordCommon.Properties {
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
                    resourceMan = new ResourceManager("RecordCommon.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "'Recording 'yyyy-MM-dd' at 'HH.mm.ss".</summary>
        public static string recordFileName {
            get {
                return ResourceManager.GetString("recordFileName", resourceCulture);
            }
        }

        /// <summary>Looks up "Record sound from:".</summary>
        public static string audioSource {
            get {
                return ResourceManager.GetString("audioSource", resourceCulture);
            }
        }

        /// <summary>Looks up "Quality:".</summary>
        public static string quality {
            get {
                return ResourceManager.GetString("quality", resourceCulture);
            }
        }

        /// <summary>Looks up "Show the mouse pointer".</summary>
        public static string showCursor {
            get {
                return ResourceManager.GetString("showCursor", resourceCulture);
            }
        }

        /// <summary>Looks up "Sound:".</summary>
        public static string audioTitle {
            get {
                return ResourceManager.GetString("audioTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "No sound".</summary>
        public static string noSound {
            get {
                return ResourceManager.GetString("noSound", resourceCulture);
            }
        }

        /// <summary>Looks up "System sound".</summary>
        public static string systemSound {
            get {
                return ResourceManager.GetString("systemSound", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} and system sound".</summary>
        public static string micAndSystemSound {
            get {
                return ResourceManager.GetString("micAndSystemSound", resourceCulture);
            }
        }

        /// <summary>Looks up "Recording starts in {0}…".</summary>
        public static string countdown {
            get {
                return ResourceManager.GetString("countdown", resourceCulture);
            }
        }

        /// <summary>Looks up "Low".</summary>
        public static string qualityLow {
            get {
                return ResourceManager.GetString("qualityLow", resourceCulture);
            }
        }

        /// <summary>Looks up "Medium".</summary>
        public static string qualityMedium {
            get {
                return ResourceManager.GetString("qualityMedium", resourceCulture);
            }
        }

        /// <summary>Looks up "High".</summary>
        public static string qualityHigh {
            get {
                return ResourceManager.GetString("qualityHigh", resourceCulture);
            }
        }
    }
}
