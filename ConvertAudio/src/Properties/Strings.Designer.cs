namespace ConvertAudio.Properties {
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
                    resourceMan = new ResourceManager("ConvertAudio.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Convert Audio".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Add files to convert.".</summary>
        public static string tabDropTooltip {
            get {
                return ResourceManager.GetString("tabDropTooltip", resourceCulture);
            }
        }

        /// <summary>Looks up "Could not convert {0}.".</summary>
        public static string errFailConversion {
            get {
                return ResourceManager.GetString("errFailConversion", resourceCulture);
            }
        }

        /// <summary>Looks up "The file is damaged or its format is not supported.".</summary>
        public static string errFailConversionDesc {
            get {
                return ResourceManager.GetString("errFailConversionDesc", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} has no audio to convert.".</summary>
        public static string errNoAudio {
            get {
                return ResourceManager.GetString("errNoAudio", resourceCulture);
            }
        }

        /// <summary>Looks up "The conversion failed.".</summary>
        public static string errFailed {
            get {
                return ResourceManager.GetString("errFailed", resourceCulture);
            }
        }

        /// <summary>Looks up "Conversion is Complete".</summary>
        public static string completeConversion {
            get {
                return ResourceManager.GetString("completeConversion", resourceCulture);
            }
        }

        /// <summary>Looks up "Converting: {0}% complete".</summary>
        public static string conversionPercentMsg {
            get {
                return ResourceManager.GetString("conversionPercentMsg", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} files".</summary>
        public static string totalFilesTitle {
            get {
                return ResourceManager.GetString("totalFilesTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} of {1} converted".</summary>
        public static string totalFilesProgress {
            get {
                return ResourceManager.GetString("totalFilesProgress", resourceCulture);
            }
        }

        /// <summary>Looks up "{0} of {1} - {2} left".</summary>
        public static string sizeProgress {
            get {
                return ResourceManager.GetString("sizeProgress", resourceCulture);
            }
        }

        /// <summary>Looks up "'Converted Audio 'yyyy-MM-dd HH.mm.ss".</summary>
        public static string filePathConvertedAudioFiles {
            get {
                return ResourceManager.GetString("filePathConvertedAudioFiles", resourceCulture);
            }
        }

        /// <summary>Looks up "Open...".</summary>
        public static string openWithDots {
            get {
                return ResourceManager.GetString("openWithDots", resourceCulture);
            }
        }
    }
}
