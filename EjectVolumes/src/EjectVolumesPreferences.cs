/*
 * Holds two boolean preferences as WPF dependency properties, both defaulting to true, which App
 * reads to choose which volume types to eject.
 */
using System.Windows;

namespace EjectVolumes
{
    [ToolboxCommon.ToolName("EjectVolumes")]
    public class EjectVolumesPreferences : ToolboxCommon.ToolPreferences
    {
        /// <summary>
        /// The default of true includes external volumes until the user turns this off.
        /// </summary>
        public static readonly DependencyProperty ExternalVolumesProp =
            DependencyProperty.Register("ExternalVolumes", typeof(bool)
                , typeof(EjectVolumesPreferences), new PropertyMetadata(true));

        public bool ExternalVolumes
        {
            get
            {
                return (bool)GetValue(ExternalVolumesProp);
            }
            set
            {
                SetValue(ExternalVolumesProp, value);
            }
        }

        /// <summary>
        /// Also defaults to true, so connected images are included unless turned off.
        /// </summary>
        public static readonly DependencyProperty ConnectedImagesProp =
            DependencyProperty.Register("ConnectedImages", typeof(bool)
                , typeof(EjectVolumesPreferences), new PropertyMetadata(true));

        public bool ConnectedImages
        {
            get
            {
                return (bool)GetValue(ConnectedImagesProp);
            }
            set
            {
                SetValue(ConnectedImagesProp, value);
            }
        }
    }
}
