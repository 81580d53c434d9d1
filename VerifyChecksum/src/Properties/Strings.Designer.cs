namespace VerifyChecksum.Properties {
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
                    resourceMan = new ResourceManager("VerifyChecksum.Properties.Strings", typeof(Strings).Assembly);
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

        public static string aboutText {
            get {
                return ResourceManager.GetString("aboutText", resourceCulture);
            }
        }

        public static string checksumCopied {
            get {
                return ResourceManager.GetString("checksumCopied", resourceCulture);
            }
        }

        public static string checksumTitle {
            get {
                return ResourceManager.GetString("checksumTitle", resourceCulture);
            }
        }

        public static string compareTxt {
            get {
                return ResourceManager.GetString("compareTxt", resourceCulture);
            }
        }

        public static string completeConversion {
            get {
                return ResourceManager.GetString("completeConversion", resourceCulture);
            }
        }

        public static string copy_to_clipboard {
            get {
                return ResourceManager.GetString("copy_to_clipboard", resourceCulture);
            }
        }

        public static string description {
            get {
                return ResourceManager.GetString("description", resourceCulture);
            }
        }

        public static string doesntMatch {
            get {
                return ResourceManager.GetString("doesntMatch", resourceCulture);
            }
        }

        public static string dropInitTxt {
            get {
                return ResourceManager.GetString("dropInitTxt", resourceCulture);
            }
        }

        public static string dropPastTxt {
            get {
                return ResourceManager.GetString("dropPastTxt", resourceCulture);
            }
        }

        public static string errCorruptedFile {
            get {
                return ResourceManager.GetString("errCorruptedFile", resourceCulture);
            }
        }

        public static string errFailed {
            get {
                return ResourceManager.GetString("errFailed", resourceCulture);
            }
        }

        public static string fileNotFound {
            get {
                return ResourceManager.GetString("fileNotFound", resourceCulture);
            }
        }

        public static string inputChecksum {
            get {
                return ResourceManager.GetString("inputChecksum", resourceCulture);
            }
        }

        public static string keywords {
            get {
                return ResourceManager.GetString("keywords", resourceCulture);
            }
        }

        public static string match {
            get {
                return ResourceManager.GetString("match", resourceCulture);
            }
        }

        public static string onlyOneFileTxt {
            get {
                return ResourceManager.GetString("onlyOneFileTxt", resourceCulture);
            }
        }

        public static string progressString {
            get {
                return ResourceManager.GetString("progressString", resourceCulture);
            }
        }

        public static string quitWarningLong {
            get {
                return ResourceManager.GetString("quitWarningLong", resourceCulture);
            }
        }

        public static string quitWarningShort {
            get {
                return ResourceManager.GetString("quitWarningShort", resourceCulture);
            }
        }

        public static string resultChecksumTxt {
            get {
                return ResourceManager.GetString("resultChecksumTxt", resourceCulture);
            }
        }

        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        public static string uploadedFileChecksum {
            get {
                return ResourceManager.GetString("uploadedFileChecksum", resourceCulture);
            }
        }
    }
}
