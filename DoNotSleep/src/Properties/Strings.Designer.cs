namespace DoNotSleep.Properties {
    /// Localizable strings.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// Returns the cached ResourceManager instance used by this class.
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DoNotSleep.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// Looks up a localized string similar to Allow your computer to remain online even if inactive..
        public static string description {
            get {
                return ResourceManager.GetString("description", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is active..
        public static string dontSleepActive {
            get {
                return ResourceManager.GetString("dontSleepActive", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is active for 1 hour..
        public static string dontSleepActive1Hour {
            get {
                return ResourceManager.GetString("dontSleepActive1Hour", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is active for 3 hours..
        public static string dontSleepActive3Hours {
            get {
                return ResourceManager.GetString("dontSleepActive3Hours", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is active for 6 hours..
        public static string dontSleepActive6Hours {
            get {
                return ResourceManager.GetString("dontSleepActive6Hours", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is active until the end of the day..
        public static string dontSleepActiveUntilEndOfDay {
            get {
                return ResourceManager.GetString("dontSleepActiveUntilEndOfDay", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode is inactive..
        public static string dontSleepInActive {
            get {
                return ResourceManager.GetString("dontSleepInActive", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep mode allows your computer to remain online even if the mouse or keyboard is inactive. This type of mode is useful for several situations such as when watching a movie or a recorded presentation..
        public static string fullDescription {
            get {
                return ResourceManager.GetString("fullDescription", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep,do not go to sleep now,stay on,do not go home,do not leave,do not close,stay online,stay connected,do not disconnect,do not lock,do not turn off the screen,wake up,keep computer online,keep watching,keep listen,avoid inactivity,away from keyboard,leave active.
        public static string keywords {
            get {
                return ResourceManager.GetString("keywords", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The computer could go to sleep if you are not interacting with the mouse or keyboard..
        public static string tip1 {
            get {
                return ResourceManager.GetString("tip1", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The computer will not go to asleep..
        public static string tip2 {
            get {
                return ResourceManager.GetString("tip2", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Sleep...
        public static string tip3 {
            get {
                return ResourceManager.GetString("tip3", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Do not sleep.
        public static string toolName {
            get {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to until the end of the day.
        public static string untilDayDescr {
            get {
                return ResourceManager.GetString("untilDayDescr", resourceCulture);
            }
        }
    }
}
