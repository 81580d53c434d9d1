namespace BarcodeGenerator.Properties {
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
                    resourceMan = new ResourceManager("BarcodeGenerator.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Barcode Generator".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "Type or paste a text to make its barcode.".</summary>
        public static string imgBarcodeDesc {
            get {
                return ResourceManager.GetString("imgBarcodeDesc", resourceCulture);
            }
        }

        /// <summary>Looks up "Barcode_{0}_{1}.png".</summary>
        public static string barcodeFileName {
            get {
                return ResourceManager.GetString("barcodeFileName", resourceCulture);
            }
        }

        /// <summary>Looks up "The text is too long for this barcode type: at most 80 characters.".</summary>
        public static string descErrCodeLength {
            get {
                return ResourceManager.GetString("descErrCodeLength", resourceCulture);
            }
        }

        /// <summary>Looks up "This barcode type takes only Latin letters, digits and common symbols (ASCII).".</summary>
        public static string descErrAsciiChars {
            get {
                return ResourceManager.GetString("descErrAsciiChars", resourceCulture);
            }
        }

        /// <summary>Looks up "This barcode type takes digits only.".</summary>
        public static string descErrOnlyDigts {
            get {
                return ResourceManager.GetString("descErrOnlyDigts", resourceCulture);
            }
        }

        /// <summary>Looks up "The last digit is not the right check digit for the digits before it.".</summary>
        public static string descErrInvalidChecksum {
            get {
                return ResourceManager.GetString("descErrInvalidChecksum", resourceCulture);
            }
        }

        /// <summary>Looks up "This barcode type takes {0} digits, or {1} with the check digit.".</summary>
        public static string descErrDigitsLength {
            get {
                return ResourceManager.GetString("descErrDigitsLength", resourceCulture);
            }
        }

        /// <summary>Looks up "This barcode type takes an even number of digits.".</summary>
        public static string descErrEvenLength {
            get {
                return ResourceManager.GetString("descErrEvenLength", resourceCulture);
            }
        }

        /// <summary>Looks up "The barcode could not be made from this text.".</summary>
        public static string errGenericMsg {
            get {
                return ResourceManager.GetString("errGenericMsg", resourceCulture);
            }
        }

        /// <summary>Looks up "Copy".</summary>
        public static string copy {
            get {
                return ResourceManager.GetString("copy", resourceCulture);
            }
        }
    }
}
