/*
 * Hosts the tool's panels: it registers the camera panel under the app's camera panel ID, plus
 * About and Settings panels. On each panel switch it starts the camera preview when the camera
 * panel becomes active and stops the camera otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using MFCapture;
using TakePhoto.UserControls;
using ToolboxCommon;

namespace TakePhoto
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// The parameterless constructor passes -1, cast to PanelTypes, as the starting panel.
        /// </summary>
        public MainWindow() : this( ( PanelTypes )( -1 ) )
        {
        }
        public MainWindow( PanelTypes type ) : base( type )
        {
            InitializeComponent();

            PanelSwitch += onPanelSwitch;
        }
        private void onPanelSwitch( object sender, PanelSwitchArgs e )
        {
            if( e.Next == App.CAMERA_PANEL_ID )
            {
                App.prepareCameraPreview();
            }
            else
            {
                // Instance is null when the current application is not this App, and then nothing
                // is stopped.
                App.Instance?.stopCamera();
            }
        }

        PrefPanel _prefPanel;
        CameraPanel _cameraPanel;
        protected override void preparePanels( ToolPanelCollection panels )
        {
            _cameraPanel = new CameraPanel();
            panels.add( ( PanelTypes )App.CAMERA_PANEL_ID, _cameraPanel, FindResource( "TakePhotoButton" ), FindResource( "TakePhotoButtonPressed" ), MFCapture.Properties.Strings.toolTipCamera );
            panels.add( PanelTypes.About, new AboutPanel(), null );

            // The preferences panel is kept in a field so that init can run on it once it has been
            // added.
            _prefPanel = new PrefPanel();
            panels.add( PanelTypes.Settings, _prefPanel, null );

            // init must be called after set content
            _prefPanel.init();
        }
    }
}
