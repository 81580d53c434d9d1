/*
 * Lists the quality choices for video conversion, each tagged with a DescriptionAttribute string
 * that code can read back through reflection to map a value to its text.
 */
using System.ComponentModel;

namespace ConvertVideo
{
    public enum VideoQuality
    {
        /// <summary>
        /// OriginalQuality is 0, the default value of this enum, so an unset field of this type
        /// reads as this choice.
        /// </summary>
        [Description("preferredQuality_Original")]
        OriginalQuality = 0,
        [Description("preferredQuality_HigherQuality1080")]
        VideoQualityHigherQuality1080 = 1,
        [Description("preferredQuality_HigherQuality720")]
        VideoQualityHigherQuality720 = 2,
        [Description("preferredQuality_HigherQuality480")]
        VideoQualityHigherQuality480 = 3,
        /// <summary>
        /// Values jump here instead of continuing at 4, so any integer cast to this enum must use
        /// these exact numbers.
        /// </summary>
        [Description("preferredQuality_NormalQuality480")]
        VideoQualityNormalUpTo480 = 480,
        [Description("preferredQuality_normal")]
        VideoQualityNormalUpTo720 = 720,
        [Description("preferredQuality_high")]
        VideoQualityNormalUpTo1080 = 1080,
        [Description("preferredQuality_LowerQuality1080")]
        VideoQualityLowerQuality1080 = 2160,
        [Description("preferredQuality_LowerQuality720")]
        VideoQualityLowerQuality720 = 4320,
        [Description("preferredQuality_LowerQuality480")]
        VideoQualityLowerQuality480 = 8640,
    }
}
