namespace TakePhoto.Properties {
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
                    resourceMan = new ResourceManager("TakePhoto.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "Take Photo".</summary>
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }

        /// <summary>Looks up "No camera is connected.".</summary>
        public static string errNoCamera {
            get {
                return ResourceManager.GetString("errNoCamera", resourceCulture);
            }
        }

        /// <summary>Looks up "The camera is being used by another program.".</summary>
        public static string cameraIsBusy {
            get {
                return ResourceManager.GetString("cameraIsBusy", resourceCulture);
            }
        }

        /// <summary>Looks up "The camera gives no picture format that can be shown.".</summary>
        public static string formatNotFound {
            get {
                return ResourceManager.GetString("formatNotFound", resourceCulture);
            }
        }

        /// <summary>Looks up "No camera was found. Connect a camera and it will be picked up.".</summary>
        public static string cameraNotFound {
            get {
                return ResourceManager.GetString("cameraNotFound", resourceCulture);
            }
        }

        /// <summary>Looks up "Photo taken".</summary>
        public static string cameraNotifTitle {
            get {
                return ResourceManager.GetString("cameraNotifTitle", resourceCulture);
            }
        }

        /// <summary>Looks up "The photo was saved to your Pictures folder.".</summary>
        public static string photoCapturedInfoText {
            get {
                return ResourceManager.GetString("photoCapturedInfoText", resourceCulture);
            }
        }

        /// <summary>Looks up "Close".</summary>
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }

        /// <summary>Looks up "'Photo 'yyyy-MM-dd' at 'HH.mm.ss'.png'".</summary>
        public static string captureFilename {
            get {
                return ResourceManager.GetString("captureFilename", resourceCulture);
            }
        }

        /// <summary>Looks up "Take the photo at once, without opening the camera window".</summary>
        public static string instantPhoto {
            get {
                return ResourceManager.GetString("instantPhoto", resourceCulture);
            }
        }

        /// <summary>Looks up "Camera:".</summary>
        public static string cameraSource {
            get {
                return ResourceManager.GetString("cameraSource", resourceCulture);
            }
        }
    }
}
