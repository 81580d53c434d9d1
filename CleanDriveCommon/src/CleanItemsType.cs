/*
 * Lists the cleanable categories as enum members and attaches each one's data as attributes:
 * resource keys for its text and tooltip, the CleanerBase type that does the work, a normal and a
 * hover colour, and flags for administrator rights and for being shown only when found. Members
 * take their numbers from their position, so moving or inserting one renumbers every member after
 * it. The attribute classes below only store their constructor arguments, except that the two
 * colour attributes parse their string when they are built.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using static CleanDriveCommon.CleanerBase;

namespace CleanDriveCommon
{
    /// <summary>
    /// The categories CleanDrive measures and cleans, numbered 0, 1, 2… in the order the tool
    /// lists them. [Description] names the category's text in Properties.Strings.
    /// </summary>
    public enum CleanItemsType
    {
        /// <summary>
        /// RecycleBin is 0. Every member sets CheckVisibility, while only SystemTemp and SystemLogs
        /// also set NeedElevation.
        /// </summary>
        [Description("item_RecycleBin"), ItemTooltip("tip_RecycleBin"), CleanerType(typeof(RecycleBinCleaner)),
         ItemColor("#FF2B7CD3"), ItemHoverColor("#FF5A9BE0"), CheckVisibility(false)]
        RecycleBin,

        [Description("item_UserTemp"), ItemTooltip("tip_UserTemp"), CleanerType(typeof(UserTempCleaner)),
         ItemColor("#FF1E9E6A"), ItemHoverColor("#FF4CB98B"), CheckVisibility(false)]
        UserTemp,

        [Description("item_BrowsersCaches"), ItemTooltip("tip_BrowsersCaches"), CleanerType(typeof(BrowsersCacheCleaner)),
         ItemColor("#FFE8A317"), ItemHoverColor("#FFEFBB4F"), CheckVisibility(false)]
        BrowsersCaches,

        [Description("item_OfficeCaches"), ItemTooltip("tip_OfficeCaches"), CleanerType(typeof(OfficeCacheCleaner)),
         ItemColor("#FFD9534F"), ItemHoverColor("#FFE37C79"), CheckVisibility(false)]
        OfficeCaches,

        [Description("item_MessengersCaches"), ItemTooltip("tip_MessengersCaches"), CleanerType(typeof(MessengerCacheCleaner)),
         ItemColor("#FF8E5CC2"), ItemHoverColor("#FFA882D2"), CheckVisibility(true)]
        MessengersCaches,

        [Description("item_SystemTemp"), ItemTooltip("tip_SystemTemp"), CleanerType(typeof(SystemTempCleaner)),
         ItemColor("#FF17A2B8"), ItemHoverColor("#FF4BBACB"), CheckVisibility(false), NeedElevation(true)]
        SystemTemp,

        [Description("item_SystemLogs"), ItemTooltip("tip_SystemLogs"), CleanerType(typeof(SystemLogsCleaner)),
         ItemColor("#FF6C757D"), ItemHoverColor("#FF90989F"), CheckVisibility(false), NeedElevation(true)]
        SystemLogs,

        [Description("item_ItuneTempFiles"), ItemTooltip("tip_tempFiles"), CleanerType(typeof(ITunesTempFilesCleaner)),
         ItemColor("#FFF06292"), ItemHoverColor("#FFF48BAE"), CheckVisibility(true)]
        iTunesTempFiles,

        [Description("item_mobileApps"), ItemTooltip("tip_mobileApps"), CleanerType(typeof(MobileApplicationCleaner)),
         ItemColor("#FF8BC34A"), ItemHoverColor("#FFA6D175"), CheckVisibility(true)]
        MobileApplications,

        [Description("item_iosDeviceBackups"), ItemTooltip("tip_iosDeviceBackups"), CleanerType(typeof(iOSDeviceBackupsCleaner)),
         ItemColor("#FFFF7043"), ItemHoverColor("#FFFF9470"), CheckVisibility(true)]
        iOSDeviceBackups,

        [Description("item_OldiOSsoftwareUpdates"), ItemTooltip("tip_OldiOSsoftwareUpdates"), CleanerType(typeof(OldiOSsoftwareUpdatesCleaner)),
         ItemColor("#FF5C6BC0"), ItemHoverColor("#FF838FD0"), CheckVisibility(true)]
        OldiOSsoftwareUpdates,

        /// <summary>
        /// DownloadsFolder is the last member, with the value 11.
        /// </summary>
        [Description("item_DownloadsFolder"), ItemTooltip("tip_DownloadsFolder"), CleanerType(typeof(DownloadsFolderCleaner)),
         ItemColor("#FF795548"), ItemHoverColor("#FF9A7B70"), CheckVisibility(false)]
        DownloadsFolder,
    }

    public static class CleanConstants
    {
        /// <summary>Months after a clean before the toolbox reminds the user to clean again.</summary>
        public const int delayAfterCleanMonths = 1;
    }

    #region Attributes of the CleanItemsType members
    /// <summary>The colour of the category's check box and bar segment ("#AARRGGBB").</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemColorAttribute : Attribute
    {
        /// <summary>
        /// ColorConverter parses the string when the attribute object is created, which happens
        /// when the field's attributes are read, so a malformed string throws then and not at
        /// compile time. For example "#FF2B7CD3" gives alpha 0xFF, red 0x2B, green 0x7C and blue
        /// 0xD3.
        /// </summary>
        public ItemColorAttribute(string color) { Color = (Color)ColorConverter.ConvertFromString(color); }
        public Color Color { get; }
    }

    /// <summary>The colour of the category's check box under the mouse.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemHoverColorAttribute : Attribute
    {
        /// <summary>
        /// Parsed the same way as ItemColorAttribute, at the moment the attribute is read.
        /// </summary>
        public ItemHoverColorAttribute(string color) { Color = (Color)ColorConverter.ConvertFromString(color); }
        public Color Color { get; }
    }

    /// <summary>The CleanerBase type (with a public parameterless constructor) that measures and cleans the category.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CleanerTypeAttribute : Attribute
    {
        /// <summary>
        /// Only the Type is stored; nothing here checks that it derives from CleanerBase or has a
        /// parameterless constructor.
        /// </summary>
        public CleanerTypeAttribute(Type value) { Value = value; }
        public Type Value { get; }
    }

    /// <summary>The resource key of the category's tooltip.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemTooltipAttribute : Attribute
    {
        public ItemTooltipAttribute(string tooltip) { Tooltip = tooltip; }
        public string Tooltip { get; }
    }

    /// <summary>Cleaning the category needs administrator rights.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NeedElevationAttribute : Attribute
    {
        public NeedElevationAttribute(bool isElevationNeeded) { IsElevationNeeded = isElevationNeeded; }
        public bool IsElevationNeeded { get; }
    }

    /// <summary>The category is shown only once a scan finds its folders.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CheckVisibilityAttribute : Attribute
    {
        /// <summary>
        /// Every member sets this, either true or false.
        /// </summary>
        public CheckVisibilityAttribute(bool value) { Value = value; }
        public bool Value { get; }
    }
    #endregion
}
