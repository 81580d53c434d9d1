namespace ArchiveCommon.Properties {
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
                    resourceMan = new ResourceManager("ArchiveCommon.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up ""{0}" is not an archive, or it is damaged.".</summary>
        public static string notAnArchiveFull {
            get {
                return ResourceManager.GetString("notAnArchiveFull", resourceCulture);
            }
        }

        /// <summary>Looks up "Unarchive error".</summary>
        public static string unarchiveError {
            get {
                return ResourceManager.GetString("unarchiveError", resourceCulture);
            }
        }

        /// <summary>Looks up "Cancelled".</summary>
        public static string cancelled {
            get {
                return ResourceManager.GetString("cancelled", resourceCulture);
            }
        }

        /// <summary>Looks up "Cancel".</summary>
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }

        /// <summary>Looks up "Archive".</summary>
        public static string defaultArchiveName {
            get {
                return ResourceManager.GetString("defaultArchiveName", resourceCulture);
            }
        }
    }
}
