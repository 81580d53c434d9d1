namespace CleanDrive.Properties {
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
                    resourceMan = new ResourceManager("CleanDrive.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "CleanDrive".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "System disk {0}".</summary>
        public static string systemDisk {
            get {
                return ResourceManager.GetString("systemDisk", resourceCulture);
            }
        }

        /// <summary>Looks up "Total:".</summary>
        public static string totalText {
            get {
                return ResourceManager.GetString("totalText", resourceCulture);
            }
        }

        /// <summary>Looks up "Free:".</summary>
        public static string freeText {
            get {
                return ResourceManager.GetString("freeText", resourceCulture);
            }
        }

        /// <summary>Looks up "Ready to clean".</summary>
        public static string readyText {
            get {
                return ResourceManager.GetString("readyText", resourceCulture);
            }
        }

        /// <summary>Looks up "Clean up".</summary>
        public static string cleanUpText {
            get {
                return ResourceManager.GetString("cleanUpText", resourceCulture);
            }
        }

        /// <summary>Looks up "Scanning...".</summary>
        public static string scanningText {
            get {
                return ResourceManager.GetString("scanningText", resourceCulture);
            }
        }

        /// <summary>Looks up "Cleaning...".</summary>
        public static string cleaningText {
            get {
                return ResourceManager.GetString("cleaningText", resourceCulture);
            }
        }

        /// <summary>Looks up "Clean the selected items?".</summary>
        public static string questionTitle {
            get {
                return ResourceManager.GetString("questionTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} will be removed from your disk. This cannot be undone.".</summary>
        public static string questionDetails {
            get {
                return ResourceManager.GetString("questionDetails", resourceCulture);
            }
        }

        /// <summary>Looks up "0 GB".</summary>
        public static string gbEmpty {
            get {
                return ResourceManager.GetString("gbEmpty", resourceCulture);
            }
        }

        /// <summary>Looks up "0 bytes".</summary>
        public static string emptyByteFormat {
            get {
                return ResourceManager.GetString("emptyByteFormat", resourceCulture);
            }
        }

        /// <summary>Looks up "{0:0.00} MB".</summary>
        public static string mbFormat {
            get {
                return ResourceManager.GetString("mbFormat", resourceCulture);
            }
        }

        /// <summary>Looks up "{0:0.00} GB".</summary>
        public static string gbFormat {
            get {
                return ResourceManager.GetString("gbFormat", resourceCulture);
            }
        }

        /// <summary>Looks up "Cleaned".</summary>
        public static string cleanedText {
            get {
                return ResourceManager.GetString("cleanedText", resourceCulture);
            }
        }

        /// <summary>Looks up "New scan".</summary>
        public static string newScan {
            get {
                return ResourceManager.GetString("newScan", resourceCulture);
            }
        }

        /// <summary>Looks up "Remind me to clean the drive".</summary>
        public static string remindCleanDrive {
            get {
                return ResourceManager.GetString("remindCleanDrive", resourceCulture);
            }
        }

        /// <summary>Looks up "A month after the last clean, the toolbox reminds you that the drive may need cleaning again.".</summary>
        public static string remindCleanDriveDesc {
            get {
                return ResourceManager.GetString("remindCleanDriveDesc", resourceCulture);
            }
        }
    }
}
