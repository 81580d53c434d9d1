/*
 * Declares the enums and the item interface shared by the conversion code: output containers,
 * quality presets, bit rates, item kinds and video heights. Some quality values are taken from
 * VideoHeight, so changing a height also changes those presets' numbers.
 */
using System;
using System.ComponentModel;

namespace ConvertCommon
{
    /// <summary>
    /// Container enumeration
    /// </summary>
    public enum VideoOutputContainer
    {
        /// <summary>
        /// ConvertParams casts these values to int and stores them in the same Container field that
        /// holds audio containers.
        /// </summary>
        MP4 = 0,
        AVI = 1,
        MOV = 2,
        FLV = 3,
        WMV = 4,
        MKV = 5
    }

    /// <summary>
    /// Values start at 1000, above every VideoOutputContainer value, so an int Container tells
    /// audio from video. The rest count up by one, so WMA is 1009.
    /// </summary>
    public enum AudioOutputContainer
    {
        AAC = 1000,
        AC3,
        AIFF,
        FLAC,
        M4A,
        M4R,
        MP3,
        OGG,
        WAV,
        WMA
    }

    /// <summary>
    /// Video quality enumeration that display in conversion settings
    /// </summary>
    public enum VideoQuality
    {
        [Description("preferredQuality_Original")]
        OriginalQuality = 0,
        [Description("preferredQuality_HigherQuality1080")]
        VideoQualityHigherQuality1080 = 1,
        [Description("preferredQuality_HigherQuality720")]
        VideoQualityHigherQuality720 = 2,
        [Description("preferredQuality_HigherQuality480")]
        VideoQualityHigherQuality480 = 3,
        /// <summary>
        /// These three take their numbers from VideoHeight: 480, 720 and 1080.
        /// </summary>
        [Description("preferredQuality_NormalQuality480")]
        VideoQualityNormalUpTo480 = (int)VideoHeight.Low,
        [Description("preferredQuality_normal")]
        VideoQualityNormalUpTo720 = (int)VideoHeight.Medium, 
        [Description("preferredQuality_high")]
        VideoQualityNormalUpTo1080 = (int)VideoHeight.High,
        /// <summary>
        /// Each lower-quality value doubles the one before it: 1080 × 2 = 2160, then 4320, then
        /// 8640. This keeps them clear of the height values and of 0 to 3.
        /// </summary>
        [Description("preferredQuality_LowerQuality1080")]
        VideoQualityLowerQuality1080 = VideoQualityNormalUpTo1080 * 2,
        [Description("preferredQuality_LowerQuality720")]
        VideoQualityLowerQuality720 = VideoQualityLowerQuality1080 * 2,
        [Description("preferredQuality_LowerQuality480")]
        VideoQualityLowerQuality480 = VideoQualityLowerQuality720 * 2
    }

    public enum BitRate
    {
        None = -1,
        /// <summary>
        /// Within each tier the 720 rate is twice the 480 rate, and the 1080 rate is twice the 720
        /// rate. High is 1.5 times Normal, so 3000000 × 1.5 = 4500000.
        /// </summary>
        LowerQualityUpTo480 = 1000000,
        LowerQualityUpTo720 = 2000000,
        LowerQualityUpTo1080 = 4000000,
        NormalQualityUpTo480 = 1500000,
        NormalQualityUpTo720 = 3000000,
        NormalQualityUpTo1080 = 6000000,
        HighQualityUpTo480 = 2250000,
        HighQualityUpTo720 = 4500000,
        HighQualityUpTo1080 = 9000000
    }

    /// <summary>
    /// A single or multiple conversion item
    /// </summary>
    public interface IConvertItem
    {
        /// <summary>
        /// Conversion Item type
        /// </summary>
        ConvertItemTypes ItemType { get; }

        /// <summary>
        /// To decide different behaviors
        /// </summary>
        bool IsComplete { get; }
    }

    public enum ConvertItemTypes
    {
        Single = 0,
        Multiple = 1,
        /// <summary>
        /// These are aliases with the same numbers as Single and Multiple, so either name compares
        /// equal, and ToString of 0 or 1 may give either name.
        /// </summary>
        File = Single,
        MultiProgress = Multiple
    }

    /// <summary>
    /// Video height enumeration
    /// </summary>
    public enum VideoHeight
    {
        Original = 0,
        High = 1080,
        Medium = 720,
        Low = 480
    }
}
