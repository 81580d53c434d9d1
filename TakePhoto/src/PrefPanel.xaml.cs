/*
 * Binds the instant-photo checkbox and the camera list to App.Prefs: init fills them from the
 * saved values, and each change handler writes the user's choice straight back.
 */
using System.Windows;
using System.Windows.Controls;
using MFCapture;

namespace TakePhoto
{
    /// <summary>The instant-photo preference and the camera to use.</summary>
    public partial class PrefPanel : UserControl
    {
        public PrefPanel()
        {
            InitializeComponent();
        }

        /// <summary>Shows the saved preferences and lists the cameras connected now.</summary>
        public void init()
        {
            chkInstantPhoto.IsChecked = App.Prefs.makeInstantPhoto;
            var devices = App.CaptureCore.getVideoDevices();
            cmbCamera.ItemsSource = devices;
            // When the saved camera is not among the devices found now, Find returns null and
            // nothing is selected, so cameraSource keeps its value until the user picks a camera.
            cmbCamera.SelectedItem = devices.Find( d => d.ID == App.Prefs.cameraSource );
        }

        private void chkInstantPhoto_Changed( object sender, RoutedEventArgs e )
        {
            App.Prefs.makeInstantPhoto = chkInstantPhoto.IsChecked == true;
        }

        private void cmbCamera_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if( cmbCamera.SelectedItem is DeviceInfo device )
            {
                App.Prefs.cameraSource = device.ID;
            }
        }
    }
}
