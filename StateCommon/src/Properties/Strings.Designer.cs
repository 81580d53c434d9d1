namespace StateCommon.Properties {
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
                    resourceMan = new ResourceManager("StateCommon.Properties.Strings", typeof(Strings).Assembly);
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

        /// <summary>Looks up "%TOOLNAME% keeps the computer awake while {0} is counting down to put it to sleep or shut it down.".</summary>
        public static string warningSleepTimer {
            get {
                return ResourceManager.GetString("warningSleepTimer", resourceCulture);
            }
        }

        /// <summary>Looks up "Sleep timer".</summary>
        public static string toolNameSleepTimer {
            get {
                return ResourceManager.GetString("toolNameSleepTimer", resourceCulture);
            }
        }

        /// <summary>Looks up "Do not sleep".</summary>
        public static string toolNameDoNotSleep {
            get {
                return ResourceManager.GetString("toolNameDoNotSleep", resourceCulture);
            }
        }

        /// <summary>Looks up "Presentation mode".</summary>
        public static string toolNamePresentationMode {
            get {
                return ResourceManager.GetString("toolNamePresentationMode", resourceCulture);
            }
        }

        /// <summary>Looks up "Permanently".</summary>
        public static string durationPermanent {
            get {
                return ResourceManager.GetString("durationPermanent", resourceCulture);
            }
        }

        /// <summary>Looks up "For 1 hour".</summary>
        public static string duration1Hour {
            get {
                return ResourceManager.GetString("duration1Hour", resourceCulture);
            }
        }

        /// <summary>Looks up "For 3 hours".</summary>
        public static string duration3Hours {
            get {
                return ResourceManager.GetString("duration3Hours", resourceCulture);
            }
        }

        /// <summary>Looks up "For 6 hours".</summary>
        public static string duration6Hours {
            get {
                return ResourceManager.GetString("duration6Hours", resourceCulture);
            }
        }

        /// <summary>Looks up "Until the end of the day".</summary>
        public static string durationEndOfDay {
            get {
                return ResourceManager.GetString("durationEndOfDay", resourceCulture);
            }
        }
    }
}
