namespace ToolboxCommon.Properties {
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
                    resourceMan = new ResourceManager("ToolboxCommon.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Version {0}".</summary>
        public static string aboutVersion {
            get {
                return ResourceManager.GetString("aboutVersion", resourceCulture);
            }
        }

        /// <summary>Looks up "Your licence is active.".</summary>
        public static string licenseActive {
            get {
                return ResourceManager.GetString("licenseActive", resourceCulture);
            }
        }

        /// <summary>Looks up "You are using the trial version.".</summary>
        public static string licenseTrial {
            get {
                return ResourceManager.GetString("licenseTrial", resourceCulture);
            }
        }

        /// <summary>Looks up "No valid licence was found.".</summary>
        public static string licenseNone {
            get {
                return ResourceManager.GetString("licenseNone", resourceCulture);
            }
        }

        /// <summary>Looks up "%TOOLNAME% cannot work without a valid %PRODUCT% licence.".</summary>
        public static string licenseError {
            get {
                return ResourceManager.GetString("licenseError", resourceCulture);
            }
        }

        /// <summary>Looks up "Drop a file here".</summary>
        public static string dropFileHere {
            get {
                return ResourceManager.GetString("dropFileHere", resourceCulture);
            }
        }

        /// <summary>Looks up "Only one file can be dropped, not a folder or several files.".</summary>
        public static string dragError {
            get {
                return ResourceManager.GetString("dragError", resourceCulture);
            }
        }

        /// <summary>Looks up "Open".</summary>
        public static string open {
            get {
                return ResourceManager.GetString("open", resourceCulture);
            }
        }

        /// <summary>Looks up "Open…".</summary>
        public static string openWithDots {
            get {
                return ResourceManager.GetString("openWithDots", resourceCulture);
            }
        }

        /// <summary>Looks up "Clear All".</summary>
        public static string clearAll {
            get {
                return ResourceManager.GetString("clearAll", resourceCulture);
            }
        }

        /// <summary>Looks up "Close".</summary>
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }

        /// <summary>Looks up "KB".</summary>
        public static string kilobytes {
            get {
                return ResourceManager.GetString("kilobytes", resourceCulture);
            }
        }

        /// <summary>Looks up "MB".</summary>
        public static string megabytes {
            get {
                return ResourceManager.GetString("megabytes", resourceCulture);
            }
        }

        /// <summary>Looks up "Select a folder".</summary>
        public static string selectionTitle {
            get {
                return ResourceManager.GetString("selectionTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "Remove from List".</summary>
        public static string removeFromList {
            get {
                return ResourceManager.GetString("removeFromList", resourceCulture);
            }
        }

        /// <summary>Looks up "Save".</summary>
        public static string save {
            get {
                return ResourceManager.GetString("save", resourceCulture);
            }
        }

        /// <summary>Looks up "Show in Explorer".</summary>
        public static string showItemExplorer {
            get {
                return ResourceManager.GetString("showItemExplorer", resourceCulture);
            }
        }

        /// <summary>Looks up "Save to:".</summary>
        public static string saveTo {
            get {
                return ResourceManager.GetString("saveTo", resourceCulture);
            }
        }

        /// <summary>Looks up "Same folder as the source".</summary>
        public static string sameAsSource {
            get {
                return ResourceManager.GetString("sameAsSource", resourceCulture);
            }
        }

        /// <summary>Looks up "Choose a folder…".</summary>
        public static string chooseFolder {
            get {
                return ResourceManager.GetString("chooseFolder", resourceCulture);
            }
        }

        /// <summary>Looks up "Your trial has ended".</summary>
        public static string trialExpired {
            get {
                return ResourceManager.GetString("trialExpired", resourceCulture);
            }
        }

        /// <summary>Looks up "Buy a licence to go on using this tool.".</summary>
        public static string trialExpiredDesc {
            get {
                return ResourceManager.GetString("trialExpiredDesc", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} needs Windows Media Foundation, which is not installed on this computer. On Windows N and KN editions it comes with the Media Feature Pack.".</summary>
        public static string mediaFoundationMissing {
            get {
                return ResourceManager.GetString("mediaFoundationMissing", resourceCulture);
            }
        }

        /// <summary>Looks up "About".</summary>
        public static string about {
            get {
                return ResourceManager.GetString("about", resourceCulture);
            }
        }

        /// <summary>Looks up "Preferences".</summary>
        public static string preferences {
            get {
                return ResourceManager.GetString("preferences", resourceCulture);
            }
        }
    }
}
