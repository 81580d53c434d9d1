/*
 * Camera page of the main window. Its capture button forwards to App.takePhotoClick, and App calls
 * showPanels to switch between the live preview, a camera-detection panel and an error text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ToolboxCommon;
using Properties = TakePhoto.Properties;

namespace TakePhoto.UserControls
{
    public partial class CameraPanel : UserControl
    {
        internal enum DisplayStyles
        {
            None,
            Preview,
            DetectCamera,
            NoCameraError,
            CameraBusyError,
            NoFormatError
        }
        
        public CameraPanel()
        {
            InitializeComponent();
        }
        private void CameraCapture_Click( object sender, RoutedEventArgs e )
        {
            App.takePhotoClick();
        }

        /// <summary>
        /// None hides all three elements and leaves the text unchanged.
        /// </summary>
        internal void showPanels( DisplayStyles style )
        {
            imgWebCam.Visibility = style == DisplayStyles.Preview ? Visibility.Visible : Visibility.Hidden;
            // Relies on enum order: NoCameraError, CameraBusyError and NoFormatError are the
            // values at or after NoCameraError, so each of them shows the error text. None,
            // Preview and DetectCamera hide it.
            notFoundText.Visibility = ( int )style >= (int)DisplayStyles.NoCameraError ? Visibility.Visible : Visibility.Hidden;
            detectCameraPanel.Visibility = style == DisplayStyles.DetectCamera ? Visibility.Visible : Visibility.Hidden;

            switch ( style )
            {
                case DisplayStyles.Preview:
                    {
                        // Hands the App's current camera device to the preview image;
                        // CurrentCamera reads it through App.Instance.
                        imgWebCam.attachCamera( App.CurrentCamera );
                    }
                    break;

                case DisplayStyles.NoCameraError:
                    {
                        notFoundText.Text = Properties.Strings.cameraNotFound;
                        break;
                    }

                case DisplayStyles.NoFormatError:
                    {
                        notFoundText.Text = Properties.Strings.formatNotFound;
                        break;
                    }

                case DisplayStyles.CameraBusyError:
                    {
                        notFoundText.Text = Properties.Strings.cameraIsBusy;
                        break;
                    }
            }
        }

    }
}
