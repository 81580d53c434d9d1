namespace NetworkUsage.Properties {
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
                    resourceMan = new ResourceManager("NetworkUsage.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Network Usage".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Since {0}".</summary>
        public static string sinceTime {
            get {
                return ResourceManager.GetString("sinceTime", resourceCulture);
            }
        }

        /// <summary>Looks up "Today's data".</summary>
        public static string general_TodayData {
            get {
                return ResourceManager.GetString("general_TodayData", resourceCulture);
            }
        }

        /// <summary>Looks up "Reset".</summary>
        public static string resetData {
            get {
                return ResourceManager.GetString("resetData", resourceCulture);
            }
        }

        /// <summary>Looks up "Export...".</summary>
        public static string exportData {
            get {
                return ResourceManager.GetString("exportData", resourceCulture);
            }
        }

        /// <summary>Looks up "CSV files (*.csv)|*.csv".</summary>
        public static string csvFilter {
            get {
                return ResourceManager.GetString("csvFilter", resourceCulture);
            }
        }

        /// <summary>Looks up "NetworkUsage.csv".</summary>
        public static string exportFileName {
            get {
                return ResourceManager.GetString("exportFileName", resourceCulture);
            }
        }
    }
}
