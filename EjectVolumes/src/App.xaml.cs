/*
 * Runs a single-instance tool that either ejects volumes and shows a notification, or opens a
 * window on its About or Preferences panel, depending on the command-line arguments. OnStartup and
 * OnSecondInstance both pass arguments to performAction, so a later launch is handled inside the
 * running instance. Before each action the license is checked. For an eject, a volume-type mask
 * built from the preferences goes to the native DoEjectEx with a pinned buffer, which is retried
 * once if it is too small. EjectResult turns the buffer into notification text. The app then shuts
 * down unless a window is open.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using ToolboxCommon.License;

namespace EjectVolumes
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Start(ToolsGuids.EjectVolumes,Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        [DllImport("EjectVolumesCore.dll")]
        public static extern Boolean DoEject(uint volTypes);

        [DllImport("EjectVolumesCore.dll", SetLastError = true)]
        public static extern Boolean DoEjectEx(uint volTypes, IntPtr data, out IntPtr psize);

        private static EjectVolumesPreferences _prefs;
        public static EjectVolumesPreferences Prefs
        {
            get
            {
                if (_prefs == null)
                    _prefs = new EjectVolumesPreferences();
                return _prefs;
            }
        }

        /// <summary>
        /// The open window, or null when none is open; tryShutdown reads it to decide whether to
        /// exit.
        /// </summary>
        private MainWindow wnd;

        /// <summary>
        /// Returns true after closing the main window and calling finishOnLicenseError, so the
        /// caller must stop at once.
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                var window = MainWindow as MainWindow;
                if (window != null) window.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            performAction(Environment.GetCommandLineArgs(), true);
        }

        /// <summary>
        /// The default type ejects and notifies; the other types reuse an open window by switching
        /// its panel, or create one.
        /// </summary>
        protected void performAction(string[] args, bool shutdownAfterEject)
        {
            if (closeOnLicenseExpired()) return;

            var appType = GetStateToolTypeFromArgs(args);
            if (appType == ApplicationType.Default)
            {
                string result = performEject();
                showNotification(result);
            }
            else
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                    { { "Window", (appType == ApplicationType.About) ? "About" : "Preferences" } });

                if (wnd == null)
                {
                    wnd = new MainWindow((appType == ApplicationType.About) ?
                        PanelTypes.About : PanelTypes.Preferences);
                    MainWindow = wnd;
                    // Clearing the field on close lets a later request build a fresh window and
                    // lets tryShutdown exit.
                    wnd.Closed += (s, e) => wnd = null;
                    wnd.ShowActivated = true;
                    wnd.Show();
                }
                else
                {
                    wnd.showPanel((appType == ApplicationType.About) ?
                        PanelTypes.About : PanelTypes.Preferences);
                    wnd.restoreAndActivate();
                }
            }
        }

        protected string performEject()
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary()
            {
                { "VolumeTypes", getVolumeTypesToEject() }
            });
            // Starts at 1024 bytes; the out parameter receives the size needed, e.g. 3000, which
            // is then allocated for one retry; a second failure is not retried.
            IntPtr dataSize = new IntPtr(1 * 1024);
            // Pinned so the garbage collector cannot move the array while native code writes to
            // its address.
            var data = GCHandle.Alloc(new byte[dataSize.ToInt32()], GCHandleType.Pinned);
            bool eject_result = DoEjectEx((uint)getVolumeTypesToEject(), data.AddrOfPinnedObject(), out dataSize);

            // SetLastError on the import is what makes GetLastWin32Error return the native call's
            // error here.
            if (eject_result == false && Marshal.GetLastWin32Error() == (long)Win32Errors.ERROR_INSUFFICIENT_BUFFER)
            {
                // reallocate the buffer with a bigger size, given we have obtained a new data length
                data.Free();
                data = GCHandle.Alloc(new byte[dataSize.ToInt32()], GCHandleType.Pinned);
                eject_result = DoEjectEx((uint)getVolumeTypesToEject(), data.AddrOfPinnedObject(), out dataSize);
            }

            // The buffer is read before it is freed on the next line; the pointer is valid only
            // while the handle is pinned.
            string notification_text = EjectResult.ejectResultToString(eject_result, data.AddrOfPinnedObject());
            data.Free();
            CEP.log(CEP.ACTION_STOP, null, !eject_result ? new CEPDictionary() { { "Status", "Failed" } } : null);
            return notification_text;
        }

        private volumeTypes getVolumeTypesToEject()
        {
            // Example: both preferences true gives 1 | 2 = 3; both false passes 0 to the native
            // call.
            volumeTypes volTypes = volumeTypes.volTypeNone;
            if (Prefs.ExternalVolumes)
                volTypes |= volumeTypes.volTypeSafeRemovable;
            if (Prefs.ConnectedImages)
                volTypes |= volumeTypes.volTypeImages;
            return volTypes;
        }

        // Win32 error codes which we are interested in
        private enum Win32Errors : int
        {
            ERROR_SUCCESS = 0,
            ERROR_INSUFFICIENT_BUFFER = 122,
        };

        /// <summary>
        /// Flag values that are OR-ed together and passed as a uint to DoEjectEx.
        /// </summary>
        private enum volumeTypes
        {
            volTypeNone = 0,
            volTypeSafeRemovable = 1,
            volTypeImages = 2,
        }

        private void showNotification(string text)
        {
            Notification notification = new Notification(EjectVolumes.Properties.Strings.toolName,
                "pack://application:,,,/Images/appIcon.ico");
            notification.Title = text;
            notification.show();

            tryShutdown();
        }

        /// <summary>
        /// With a window open, an eject leaves the app running; the check runs via
        /// Utils.execInDispatcher.
        /// </summary>
        private void tryShutdown()
        {
            Utils.execInDispatcher(() =>
            {
                if (wnd == null) Shutdown();
            });
        }

        public void OnFirstInstance(string[] args)
        {
            // Run blocks until the application shuts down, so the quit event is logged only on
            // exit.
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary { { "Type", _launchType } });
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            performAction(args, false);
        }
    }
}
