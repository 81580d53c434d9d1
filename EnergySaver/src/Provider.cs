/*
 * Bridges the tool to the native EnergySaverCore library and keeps track of the enable window.
 * Provider's static initialization creates one Provider, whose constructor creates the native
 * saver and passes the Provider itself as a COM handler. Every static member then works through
 * that shared saver. init registers each power preference's option group. activate and deactivate
 * switch the saver, record the change time in common preferences, report the tool state and show a
 * notification.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.License;
using ToolboxCommon.Notifications;

namespace EnergySaver
{
    public class Provider : ProviderBase<EnergySaver.App, MainWindow>, IEnergySaverHandler, System.IDisposable {
        internal static ToolboxCommon.CommonPreferences CommonPrefs { get; } = new ToolboxCommon.CommonPreferences();

        private static ToolEnableWindow _toolEnableWindow = null;
        private static IEnergySaver _energySaver = null;
        /// <summary>
        /// This line must stay after the _energySaver initializer: static initializers run in
        /// textual order, so a later "= null" would wipe out the saver that the constructor just
        /// created.
        /// </summary>
        private static Provider instance { get; } = new Provider();
        [DllImport("EnergySaverCore.dll" ,               CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)] 
        [return: MarshalAs( UnmanagedType.Interface )]
        private static extern IEnergySaver createEnergySaver( System.IntPtr handler );
        [DllImport("EnergySaverCore.dll" ,               CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal static extern int isBatteryPresent();

        public Provider() {
            // The native side receives an IUnknown pointer for this object, which implements
            // IEnergySaverHandler.
            _energySaver = createEnergySaver( Marshal.GetIUnknownForObject(this) );
        }

        /// <summary>
        /// Only preferences whose metadata is PowerPropertyMetadata are registered, each by
        /// property name with its option group, so detectBattery and doNotShowDialog are skipped.
        /// </summary>
        internal static void init() {
            foreach(var prop in App.Prefs.getProperties()) {
                var meta = prop.GetMetadata(typeof(EnergySaverPrefs)) as PowerPropertyMetadata;
                if(null != meta)
                	_energySaver.addPowerPropertyGroup(prop.Name, meta.OptionsGroup);
            }
        }

        /// <summary>
        /// Keeps at most one enable window. With forceCreate false, the call returns null when none
        /// is open; the Closing handler clears the cache so the next call builds a new window.
        /// </summary>
        internal static ToolEnableWindow getToolEnableWindow(bool forceCreate = true) {
            if(null == _toolEnableWindow && forceCreate) {
                _toolEnableWindow = new ToolEnableWindow();
                _toolEnableWindow.ShowActivated = true;
                _toolEnableWindow.Closing += (object s, CancelEventArgs e) => { _toolEnableWindow = null; };
            }
            return _toolEnableWindow;
        }

        /// <summary>
        /// The native calls return ints, and any nonzero value counts as true.
        /// </summary>
        internal static bool HaveBattery    { get { return isBatteryPresent() != 0;   } }
        internal static bool IsActive       { get { return _energySaver.isActive() != 0; } } 
        internal static bool IsOnBattery    { get { return _energySaver.isOnBattery() != 0; } }

        ~Provider() {
            Dispose();
        }

        public void Dispose() {
            // Clearing the field after the release makes a second Dispose, such as one from the
            // finalizer, do nothing.
            if(_energySaver != null) {
                Marshal.ReleaseComObject(_energySaver);
                _energySaver = null;
            }
        }

        internal static void activate() {
            var energy = _energySaver;
            // Does nothing when the saver is already active, so repeated calls log and notify only
            // once.
            if(energy.isActive() == 0) {
                CEP.log(CEP.ACTION_START);
                App.SetToolState( ToolStates.Working );
                // The change time is saved to common preferences before the native activation
                // call.
                CommonPrefs.LastPowerChangeTime = System.DateTime.UtcNow;
                CommonPrefs.save(CommonPreferences.LastPowerChangeTimeProp);
                energy.activate();

                showNotification(Properties.Strings.enableNotification);
            }
        }

        /// <summary>
        /// Builds a flag set from the enabled options. For example, only brightness and CPU on
        /// yields REDUCE_BRIGHTNESS | CPU_OPTIMIZATION.
        /// </summary>
        internal static SaverOptionsGroups getSaverOptions() {
            return (SaverOptionsGroups)((App.Prefs.reduceBrightness  ? (int)SaverOptionsGroups.REDUCE_BRIGHTNESS  : 0) |
                                        (App.Prefs.setupPowerPlan    ? (int)SaverOptionsGroups.SET_POWER_TIMERS   : 0) |
                                        (App.Prefs.cpuOptimization   ? (int)SaverOptionsGroups.CPU_OPTIMIZATION   : 0) | 
                                        (App.Prefs.videoOptimization ? (int)SaverOptionsGroups.VIDEO_OPTIMIZATION : 0));
        }

        internal static void setActiveOptions() {
            _energySaver.setActiveOptions();
        }

        internal static void deactivate( bool forceUninstall = false ) {
            var energy = _energySaver;
            // A forced uninstall always records the change time and calls the native uninstall,
            // even when the saver is inactive; the stop log, unavailable state and notification
            // happen only if the saver was active. For example, an uninstall while inactive saves
            // the time and uninstalls without a notification.
            if(forceUninstall || energy.isActive() != 0) {
                CommonPrefs.LastPowerChangeTime = System.DateTime.UtcNow;
                CommonPrefs.save(CommonPreferences.LastPowerChangeTimeProp);

                if(energy.isActive() != 0) {
                    CEP.log(CEP.ACTION_STOP);
                    App.SetToolState( ToolStates.Unavailable );
                    showNotification(Properties.Strings.disableNotification);
                }

                // uninstall takes the place of deactivate here; the native deactivate is not
                // called on this path.
                if(forceUninstall) {
                    energy.uninstall();
                    return;
                }

                energy.deactivate();
            }
        }

        internal static void showNotification(string text) {
            // The icon is loaded from the application's own resources through a pack URI.
            var notification = new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
            notification.Title = text;
            notification.show();
        }

        public void energySaverStateChanged() {
        }
    }
}
