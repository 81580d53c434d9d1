namespace Launch.Properties {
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
                    resourceMan = new ResourceManager("Launch.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Launch".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Some items could not be opened".</summary>
        public static string notifSubtitle {
            get {
                return ResourceManager.GetString("notifSubtitle", resourceCulture);
            }
        }

        /// <summary>Looks up "They were moved, renamed or deleted.".</summary>
        public static string informTxt {
            get {
                return ResourceManager.GetString("informTxt", resourceCulture);
            }
        }

        /// <summary>Looks up "Remove from set".</summary>
        public static string removeFromSet {
            get {
                return ResourceManager.GetString("removeFromSet", resourceCulture);
            }
        }

        /// <summary>Looks up "Close".</summary>
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }

        /// <summary>Looks up "Launch".</summary>
        public static string launch {
            get {
                return ResourceManager.GetString("launch", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} cannot be opened: its kind of link is not supported.".</summary>
        public static string errUnsupported {
            get {
                return ResourceManager.GetString("errUnsupported", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} cannot be opened: access is denied.".</summary>
        public static string errAccessDenied {
            get {
                return ResourceManager.GetString("errAccessDenied", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} cannot be opened: no app is set to open it.".</summary>
        public static string errFileAssociation {
            get {
                return ResourceManager.GetString("errFileAssociation", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} cannot be opened.".</summary>
        public static string errUnknown {
            get {
                return ResourceManager.GetString("errUnknown", resourceCulture);
            }
        }

        /// <summary>Looks up "Only files, folders and links can be added.".</summary>
        public static string errInvalidItem {
            get {
                return ResourceManager.GetString("errInvalidItem", resourceCulture);
            }
        }
    }
}
