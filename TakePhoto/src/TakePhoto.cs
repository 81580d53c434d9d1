/*
 * Runs the photo tool as a single-instance WPF application that captures stills from a Media
 * Foundation camera and saves them as PNG files. The first launch and each later launch go through
 * performAction. It either opens the main window on the requested panel or, in instant-photo mode
 * with no window, opens the camera, keeps requesting photos for two seconds and saves the next
 * frame. Camera setup opens the saved device, falls back to the first connected camera and retries
 * on a 300 ms timer. It then blocks for up to two seconds until the first frame or an error event
 * sets the shared state. Frames are encoded on the dispatcher thread, written to the images folder
 * and announced by a notification, which may also shut the app down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.IO;
using MFCapture;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;
using Properties = TakePhoto.Properties;
using EntryPointClass = TakePhoto.App.EntryPoint;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;

namespace TakePhoto
{
    /// <summary>
    /// Persisted options: whether a launch takes a photo without showing a window, and the ID of
    /// the chosen camera, which defaults to the noCamera marker.
    /// </summary>
    [ToolNameAttribute( "TakePhoto" )]
    public class TakePhotoPreferences : ToolPreferences
    {
        public static readonly DependencyProperty makeInstantPhotoProp = DependencyProperty.Register( nameof( makeInstantPhoto ), typeof( bool ), typeof( TakePhotoPreferences ), new UIPropertyMetadata( false ) );
        public bool makeInstantPhoto 
        { 
            get => (bool)GetValue(makeInstantPhotoProp);
            set => SetValue( makeInstantPhotoProp, value );
        }
        public static readonly DependencyProperty cameraSourceProp = DependencyProperty.Register( nameof( cameraSource ), typeof( string ), typeof( TakePhotoPreferences ), new UIPropertyMetadata( App.noCamera ) );
        public string cameraSource
        {
            get => (string)GetValue( cameraSourceProp );
            set => SetValue( cameraSourceProp, value );
        }

        /// <summary>
        /// False until a real device ID has been stored; it is checked before a preview is prepared
        /// or a photo is taken.
        /// </summary>
        internal bool hasCamera => cameraSource != App.noCamera;
    }

    public class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public class EntryPoint : EntryPointBase<EntryPointClass, App>
        {
            [STAThread]
            public static void Main( string[] args )
            {
                // Returns before the application is started when Media Foundation is not
                // available.
                if ( !Utils.isMediaFoundationPresents( TakePhoto.Properties.Strings.toolName ) )
                    return;

                Start( ToolsGuids.TakePhoto, TakePhoto.Properties.Strings.toolName, args );
            }
        }
        /// <summary>
        /// Channel to the agent; it reports Busy from startup and Ready on exit.
        /// </summary>
        private Client _agentChannel = new( new ToolIdentity( "TakePhoto" ) );

        /// <summary>
        /// Loads the application's resources (the camera button images) before the main window
        /// looks them up.
        /// </summary>
        public void InitializeComponent()
        {
            Resources.MergedDictionaries.Add( new ResourceDictionary { Source = new Uri( "/TakePhoto;component/Resources.xaml", UriKind.Relative ) } );
        }

        /// <summary>
        /// CheckCamera is set just before a capture starts. The camera event handlers then move it
        /// to Preview, CameraBusy or Error, and tryStartCapture reads it after waiting.
        /// </summary>
        private enum States
        {
            CheckCamera,
            Preview,
            CameraBusy,
            NoCamera,
            Error
        };
        internal static readonly string noCamera = "noCamera";
        private static TakePhotoPreferences _prefs;
        internal static readonly int CAMERA_PANEL_ID = 5;

        /// <summary>
        /// Created on first access and shared by every caller.
        /// </summary>
        public static TakePhotoPreferences Prefs
        {
            get { 
                if( _prefs == null )
                {
                    _prefs = new TakePhotoPreferences();
                }
                return _prefs; 
            }
        }
        public static FolderPreferences FolderPrefs => _folderPrefs;
        
        /// <summary>
        /// True while an instant-photo run is in progress; closeApplicationIfNeeded shuts the app
        /// down only while it is set.
        /// </summary>
        internal static bool inAction
        {
            get;
            private set;
        }
        private CameraDevice _cameraDevice;
        internal static CameraDevice CurrentCamera => Instance._cameraDevice;

        protected override void OnStartup( StartupEventArgs e )
        {
            base.OnStartup( e );
            CaptureCore.DeviceChanged += CaptureCore_DeviceChanged;
            _agentChannel.SetToolState( ToolStates.Busy, false ); 
            performAction( e.Args );
        }
        /// <summary>
        /// Runs only while the camera panel is active. If the saved camera ID is still listed,
        /// nothing happens. Otherwise the first listed camera is saved and the preview is rebuilt.
        /// With no cameras left, the saved ID stays as it was and setup runs anyway, ending in the
        /// detection panel and then the no-camera error.
        /// </summary>
        private void CaptureCore_DeviceChanged()
        {
            var mainWindow = Windows.OfType<MainWindow>().FirstOrDefault();
            if( mainWindow?.getActivePanel().ID == CAMERA_PANEL_ID )
            {
                string camID = Prefs.cameraSource;
                List<DeviceInfo> lst = CaptureCore.getVideoDevices();
                DeviceInfo? itm = lst.Find( x => x.ID == camID );

                if ( itm == null )
                {
                    if( lst.Count > 0 )
                    {
                        Prefs.cameraSource = lst[ 0 ].ID;
                    }
                    prepareCameraPreview();
                }
            }
        }

        public override void performOnLicenseExpiredAction()
        {
            // no action required, work can not be started
        }
        protected override void OnExit( ExitEventArgs e )
        {
            _agentChannel.SetToolState( ToolStates.Ready, false );
            base.OnExit( e );
        }
        /// <summary>
        /// Returns the saved camera if it is still connected, otherwise the first listed one. With
        /// no cameras it resets the preference to noCamera and shows an error before returning
        /// null.
        /// </summary>
        static internal DeviceInfo? getCurrentDeviceInfo()
        {
            List<DeviceInfo> lst = CaptureCore.getVideoDevices();
            if( lst.Count == 0 )
            {
                Prefs.cameraSource = noCamera;
                MsgBox.showModal( TakePhoto.Properties.Strings.errNoCamera, TakePhoto.Properties.Strings.toolName );
                return null;
            }

            var itm = lst.Find( x => x.ID == Prefs.cameraSource );
            return itm == null ? lst[0] : itm;
        }

        /// <summary>
        /// Serves both the first launch and the arguments of later launches. --about takes
        /// precedence over --prefs; with neither, the camera panel is used.
        /// </summary>
        private void performAction( string[] args )
        {
            PanelTypes panelType = ( PanelTypes )App.CAMERA_PANEL_ID;

            // check if we have explicit panel requested
            if( args.Contains( "--about" ) )
            {
                CEP.log( CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                {
                    { "Window", "About" },
                } );
                panelType = PanelTypes.About;
            }
            else if( args.Contains( "--prefs" ) )
            {
                CEP.log( CEP.ACTION_OPEN_WINDOW, new CEPDictionary()
                {
                    { "Window", "Preferences" },
                } );

                panelType = PanelTypes.Settings;
            }

            // special behavior when no any main window
            if ( Prefs.makeInstantPhoto && MainWnd == null && ( int )panelType == CAMERA_PANEL_ID )
            {
                // dispatcher not available, application can be shutdown
                if( Current == null || Current.Dispatcher == null )
                {
                    return;
                }

                // Set before setup so that closeApplicationIfNeeded shuts the app down once the
                // photo's notification has been shown.
                inAction = true;

                // The result is used only to detect that no camera is connected; the error message
                // has already been shown.
                var info = getCurrentDeviceInfo();
                if ( info == null )
                {
                    Shutdown();
                    inAction = false;
                    return;
                }

                // Blocks for up to ShotPauseInterval while the camera starts; on failure, the
                // state left by the event handlers picks the message.
                bool isSetupComplete = setupCamera();

                if( !isSetupComplete )
                {
                    if( _state == States.CameraBusy )
                    {
                        MsgBox.showModal( TakePhoto.Properties.Strings.cameraIsBusy, TakePhoto.Properties.Strings.toolName );
                    }
                    else
                    {
                        MsgBox.showModal( TakePhoto.Properties.Strings.formatNotFound, TakePhoto.Properties.Strings.toolName );
                    }

                    inAction = false;
                    Shutdown();
                    return;
                }

                if ( _cameraDevice == null )
                {
                    Shutdown();
                    inAction = false;
                    return;
                }

                // Adds the delayed-shot handler unless isSetOnNewFrame reports that a handler is
                // already set, as tryStartCapture may have done.
                if( !_cameraDevice.isSetOnNewFrame() )
                {
                    _cameraDevice.NewFrame += captureDevice_OnNewFrame;
                }

                // Starts the two-second window during which each incoming frame requests another
                // photo.
                _startTime = DateTime.Now;
                takePhoto();
            }
            else
            {
                // A later launch reuses the open window and switches it to the requested panel.
                bool shouldCreateMainWindow = MainWnd == null;
                if ( shouldCreateMainWindow )
                {
                    MainWindow = new MainWindow( panelType );
                    MainWindow.Loaded += mainWindowLoaded;
                    MainWindow.ShowActivated = true;
                }
                else
                {
                    MainWnd.showPanel( panelType );
                }

                MainWindow.Show();
                MainWnd.restoreAndActivate();
            }
        }
        private DateTime _startTime;
        private void mainWindowLoaded( object sender, RoutedEventArgs e )
        {
            prepareCameraPreview();
        }
        
        internal static readonly int ShotPauseInterval = 2000; // 2 sec
        /// <summary>
        /// Handles frames in instant-photo mode, ignoring those with a null pointer. For
        /// ShotPauseInterval after _startTime, each frame asks for another photo. The first frame
        /// after that is saved, the handler removes itself, and stopping the camera is queued.
        /// Example: with the start at 0 ms, frames at 400 and 1900 ms call takePhoto, and a frame
        /// at 2050 ms is saved.
        /// </summary>
        private void captureDevice_OnNewFrame( IntPtr data, int stride, int bufferSize )
        {
            if ( data == IntPtr.Zero )
            {
                return;
            }

            if ( (DateTime.Now - _startTime).TotalMilliseconds < ShotPauseInterval )
            {
                takePhoto();
            }
            else
            {
                saveImage( data, stride, bufferSize );
                _cameraDevice.NewFrame -= captureDevice_OnNewFrame;
                // Stopping is queued on the dispatcher instead of running inside this frame
                // handler.
                Dispatcher.BeginInvoke( () =>
                {
                    stopCamera();
                }, DispatcherPriority.Normal );
            }
        }

        /// <summary>
        /// The stride argument is unused; saveImageInRightThread derives the row length from the
        /// current format. Encoding is queued on the dispatcher thread with the copied bytes.
        /// </summary>
        public static void saveImage( IntPtr data, int stride, int bufferSize)
        {
            // create copy of shot, because window just need two frames to render itself
            byte[] tmpData = new byte[ bufferSize ];
            System.Runtime.InteropServices.Marshal.Copy( data, tmpData, 0, bufferSize );

            Utils.execInDispatcher( () => 
            {
                saveImageInRightThread( tmpData );
            } );
        }

        /// <summary>
        /// Reads the format from the open device, so it needs _cameraDevice to still be set. If the
        /// application has gone after the file is written, only inAction is cleared and no
        /// notification is shown.
        /// </summary>
        private static void saveImageInRightThread( byte[] data )
        {
            var fmt = Instance._cameraDevice.CurrentFormat;
            // The data is rows of width * bytesPerPixel bytes in the camera's pixel format. For
            // example, 640x480 Bgr24 at 3 bytes gives a stride of 1920 and 921600 bytes.
            BitmapSource tmpSource = BitmapSource.Create( fmt.width, fmt.height, 96, 96, fmt.wpfFormat, null, data, fmt.width * fmt.bytesPerPixel );

            // A nonzero flipped value mirrors the image vertically, so the first row ends up at the
            // bottom.
            if( fmt.flipped != 0 )
            {
                ScaleTransform tfm = new ScaleTransform( 1, -1 );
                tmpSource = new TransformedBitmap( tmpSource, tfm );
            }

            // encode in PNG and save to file
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add( BitmapFrame.Create( tmpSource ) );

            // FileMode.Create overwrites a file that already has the generated name.
            string destinationPhoto = GetCaptureFilename();
            using( FileStream f = new FileStream( destinationPhoto, FileMode.Create ) )
            {
                png.Save( f );
            }

            if( Application.Current == null )
            {
                inAction = false;
                return;
            }

            showNotification( destinationPhoto );
        }
        /// <summary>
        /// Shows the notification for a saved file, then lets closeApplicationIfNeeded decide
        /// whether the app should end.
        /// </summary>
        public static void showNotification( string destinationPhoto )
        {
            new Notification( TakePhoto.Properties.Strings.toolName,
                              "pack://application:,,,/Images/appIcon.ico" )
            {
                ActionButtonTitle = ToolboxCommon.Properties.Strings.open,
                Title = TakePhoto.Properties.Strings.cameraNotifTitle,
                InformativeText = TakePhoto.Properties.Strings.photoCapturedInfoText,
                OtherButtonTitle = TakePhoto.Properties.Strings.close,
                ButtonAction = new OpenFileAction( destinationPhoto ),
                ToastAction = new OpenInFolderAction( destinationPhoto )
            }.show();

            closeApplicationIfNeeded();
        }
        /// <summary>
        /// Queued on the dispatcher. It shuts down only for a windowless instant-photo run still
        /// marked inAction, so an open main window keeps the app alive.
        /// </summary>
        private static void closeApplicationIfNeeded()
        {
            Utils.execInDispatcher( () =>
            {
                if ( Prefs.makeInstantPhoto && MainWnd == null && inAction )
                {
                    Application.Current.Shutdown();
                }
            } );
        }
        
        /// <summary>
        /// Images output folder for this tool; the folder is created when a file name is built.
        /// </summary>
        static private FolderPreferences _folderPrefs = new ( PreferencesOutputFolders.Images, Utils.getCurrentToolName() );
        /// <summary>
        /// Joins the folder with a name formatted from the captureFilename template and the current
        /// time, so two captures that format to the same name get one path.
        /// </summary>
        public static string GetCaptureFilename()
        {
            return Path.Combine( _folderPrefs.getFolderPath( FolderCheckAction.CreateIfNeeded ), 
                                 Utils.defaultFormatDateTime( TakePhoto.Properties.Strings.captureFilename, DateTime.Now ) );
        }

        /// <summary>
        /// The notification is shown only for a non-empty path; inAction is cleared one second
        /// later on a pool thread rather than at once.
        /// </summary>
        internal void photoCaptured( string destinationPhoto )
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                if( !string.IsNullOrEmpty( destinationPhoto ) )
                {
                    showNotification( destinationPhoto );
                }

                Task.Run( async () =>
                {
                    await Task.Delay( TimeSpan.FromMilliseconds( 1000 ) );
                    inAction = false;
                } );
            } );
        }

        /// <summary>
        /// A license failure returns before any handler is attached. Run returns only when the app
        /// quits, so the quit event is logged last.
        /// </summary>
        public void OnFirstInstance( string[] args )
        {
            if ( closeOnLicenseExpired() )
            {
                return;
            }

            _agentChannel.OnExitFromTool += ( Client s ) =>
            {
                MainWnd?.Close();
            };

            // When we launch the application as shortcut or as panel
            CEP.log( CEP.ACTION_LAUNCH, new CEPDictionary()
            {
                { "Type", _launchType },
                { "TrialExpired", LicenseManager.License.IsTrialExpired() }
            } );

            Run();

            CEP.log( CEP.ACTION_QUIT );
        }
        /// <summary>
        /// Later launches reuse this instance: their arguments go through performAction after the
        /// same license check.
        /// </summary>
        public void OnSecondInstance( string[] args )
        {
            if ( !closeOnLicenseExpired() )
            {
                performAction( args );
            }
        }
        /// <summary>
        /// Returns true after closing the window and ending through the license manager when work
        /// may not continue; callers then stop.
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if ( LicenseManager.canContinueWork() == false )
            {
                MainWindow?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        internal static MFCore CaptureCore => MFCore.Instance;
        /// <summary>
        /// Photo request from the camera panel's button. It refuses with a message when no camera
        /// is saved, when no device is open, or when the latest start attempt reported the camera
        /// busy.
        /// </summary>
        internal static void takePhotoClick()
        {
            // take photo from button or mouse click
            if ( !Prefs.hasCamera || Instance._cameraDevice == null )
            {
                MsgBox.showModal( TakePhoto.Properties.Strings.errNoCamera, TakePhoto.Properties.Strings.toolName );
                return;
            }

            // Camera is busy
            if( _state == States.CameraBusy )
            {
                MsgBox.showModal( TakePhoto.Properties.Strings.cameraIsBusy, TakePhoto.Properties.Strings.toolName );
                return;
            }

            takePhoto();
        }
        /// <summary>
        /// Does nothing without an open device; the start and stop events are logged around the
        /// request.
        /// </summary>
        private static void takePhoto()
        {
            if ( Instance._cameraDevice != null )
            {
                CEP.log( CEP.ACTION_START, new CEPDictionary()
                {
                    { "TrialExpired", LicenseManager.License.IsTrialExpired() }
                } );
                Instance._cameraDevice.takePhoto();
                CEP.log( CEP.ACTION_STOP );
            }
        }

        /// <summary>
        /// Requests a format sized to the desktop work area; the width and height are truncated to
        /// whole pixels later.
        /// </summary>
        internal bool setupCamera()
        {
            var rcWorkArea = SystemParameters.WorkArea;
            return setupCameraFormat( rcWorkArea.Width, rcWorkArea.Height );
        }
        private int _attemptCount;
        /// <summary>
        /// Makes one attempt at once. If that fails for any reason, including a failed capture
        /// start, it shows the detection panel and starts a 300 ms retry timer, then returns false.
        /// Results of later attempts never reach the caller.
        /// </summary>
        private bool setupCameraFormat( double width, double height )
        {
            // The count includes the immediate attempt, so the error appears after ten failed
            // device creations in total.
            _attemptCount = 0;
            if ( setupCameraTimerTick( null, width, height ) )
            {
                return true;
            }

            MainWnd?.getPanel<TakePhoto.UserControls.CameraPanel>( ( PanelTypes )CAMERA_PANEL_ID ).showPanels( TakePhoto.UserControls.CameraPanel.DisplayStyles.DetectCamera );

            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds( 300 ), IsEnabled = false };
            timer.Tick += ( object o, EventArgs e ) =>
            {
                setupCameraTimerTick( timer, width, height );
            };

            timer.Start();
            return false;
        }
        /// <summary>
        /// Each attempt first disposes any open device. If the saved camera cannot be opened, the
        /// first connected camera is saved and tried. Once a device exists the timer stops and
        /// capture starts. On the tenth failure the timer stops and the no-camera error is shown.
        /// </summary>
        private bool setupCameraTimerTick( DispatcherTimer timer, double width, double height )
        {
            stopCamera();

            _cameraDevice = CaptureCore.createCameraDevice( Prefs.cameraSource );

            if( _cameraDevice == null )
            {
                // if specified camera is broken, try to select any another
                // connected camera.
                List<DeviceInfo> lst = CaptureCore.getVideoDevices();
                if ( lst.Count > 0 )
                {
                    Prefs.cameraSource = lst[ 0 ].ID;
                    _cameraDevice = CaptureCore.createCameraDevice( Prefs.cameraSource );
                }
            }

            if ( _cameraDevice == null )
            {
                if( ++_attemptCount >= 10 )
                {
                    timer?.Stop();
                    MainWnd?.getPanel<TakePhoto.UserControls.CameraPanel>( ( PanelTypes )CAMERA_PANEL_ID ).showPanels( TakePhoto.UserControls.CameraPanel.DisplayStyles.NoCameraError );
                }
                return false;
            }
            
            timer?.Stop();
            return tryStartCapture( ( int )width, ( int )height );
        }
        /// <summary>
        /// Hooks the three events that end the wait, then blocks the calling thread on _cameraEvent
        /// for up to ShotPauseInterval. Only a first frame, which sets Preview, gives success. A
        /// busy or error event, or no event within two seconds (state still CheckCamera), returns
        /// false.
        /// </summary>
        private bool tryStartCapture( int width, int height )
        {
            // try to select desired format
            _cameraDevice.VideoError += cameraDeviceCaptureBreak;
            _cameraDevice.StartCaptureError += cameraDeviceStartCaptureError;
            _cameraDevice.NewFrame += cameraDeviceOnNewFrame;

            if ( _cameraDevice.setupFormat( width, height ) )
            {
                // HACKHACK: The camera can busy. In this case we have a delay and we must wait
                _cameraEvent.Reset();
                // The event is reset and the state set before startCapture, so a signal or state
                // left over from an earlier attempt cannot pass as success.
                _state = States.CheckCamera;
                _cameraDevice.startCapture( CameraDevice.States.PreviewCapturePhoto );
                _cameraEvent.WaitOne( ShotPauseInterval );

                if( _state != States.Preview )
                {
                    return false;
                }
                MainWnd?.getPanel<TakePhoto.UserControls.CameraPanel>( ( PanelTypes )CAMERA_PANEL_ID ).showPanels( TakePhoto.UserControls.CameraPanel.DisplayStyles.Preview );

                // cameraDeviceOnNewFrame has removed itself by now. Unless isSetOnNewFrame reports
                // a handler, the delayed-shot handler is added in instant mode and saveImage
                // otherwise.
                if ( !_cameraDevice.isSetOnNewFrame() )
                {
                    if ( Prefs.makeInstantPhoto )
                    {
                        _cameraDevice.NewFrame += captureDevice_OnNewFrame;
                    }
                    else
                    {
                        _cameraDevice.NewFrame += saveImage;
                    }
                }

                return true;
            }
            else
            {
                // Format setup failed, so no capture is started.
                MainWnd?.getPanel<TakePhoto.UserControls.CameraPanel>( ( PanelTypes )CAMERA_PANEL_ID ).showPanels( TakePhoto.UserControls.CameraPanel.DisplayStyles.NoFormatError );
            }

            return false;
        }

        #region Handle events from camera
        /// <summary>
        /// Signaled by whichever camera event arrives first after a capture start; it is
        /// auto-reset, so one Set releases one wait.
        /// </summary>
        private static AutoResetEvent _cameraEvent = new AutoResetEvent( false );
        /// <summary>
        /// First frame after a start: it records success, detaches so that later frames don't
        /// signal again, and releases the wait.
        /// </summary>
        private void cameraDeviceOnNewFrame( IntPtr data, int stride, int size )
        {
            _state = States.Preview;
            _cameraDevice.NewFrame -= cameraDeviceOnNewFrame;
            _cameraEvent.Set();
        }
        /// <summary>
        /// Capture could not start: the wait is released with CameraBusy, and the busy panel is
        /// queued on the dispatcher when one exists.
        /// </summary>
        private void cameraDeviceStartCaptureError()
        {
            _state = States.CameraBusy;
            _cameraEvent.Set();
            if( Dispatcher != null )
            {
                Dispatcher.BeginInvoke( () =>
                {
                    showCameraBusy();
                }, DispatcherPriority.Normal );
            }
        }
        private void cameraDeviceCaptureBreak()
        {
            _state = States.Error;
            _cameraEvent.Set();
        }
        #endregion

        private void showCameraBusy()
        {
            if( MainWnd != null )
            {
                MainWnd.getPanel<TakePhoto.UserControls.CameraPanel>( ( PanelTypes )CAMERA_PANEL_ID ).showPanels( TakePhoto.UserControls.CameraPanel.DisplayStyles.CameraBusyError );
            }
        }

        /// <summary>
        /// Stops and disposes the open device and clears the field, so a second call does nothing;
        /// setup calls it before each attempt.
        /// </summary>
        internal void stopCamera()
        {
            if ( _cameraDevice != null )
            {
                _cameraDevice.stop();
                _cameraDevice.Dispose();
                _cameraDevice = null;
            }
        }

        /// <summary>
        /// Setup runs only when a main window exists, except when no camera is saved: then it is
        /// tried once, even without one.
        /// </summary>
        internal static void prepareCameraPreview()
        {
            if( !Prefs.hasCamera )
            {
                Instance.setupCamera();
                return;
            }

            if( MainWnd != null )
            {
                Instance.setupCamera();
            }
        }

        /// <summary>
        /// Static and shared by the event handlers and both photo paths; it holds the outcome of
        /// the latest capture start.
        /// </summary>
        private static States _state;
        /// <summary>
        /// Null when no application is current or the current one is not this App.
        /// </summary>
        internal static App? Instance => Current as App;
        internal static MainWindow? MainWnd => Instance?.MainWindow as MainWindow;
    }
}
