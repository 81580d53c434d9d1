/*
 * Maps CommonStrings values to Unarchive's localized resource strings, so shared archive code gets
 * tool-specific text through StringsKeeper.
 */
using ArchiveCommon;

namespace Unarchive
{
    //With this class we don't have to reference Unarchive from ArchiveCommon
    class ArchiveStringsKeeper : StringsKeeper
    {
        public string getByEnum(CommonStrings str)
        {
            switch (str)
            {
                case CommonStrings.Completed:
                    return Properties.Strings.completed;
                case CommonStrings.Failed:
                    return Properties.Strings.failed;
                case CommonStrings.FailedToProcess:
                    return Properties.Strings.failedToProcess;
                case CommonStrings.FinishedWithErrors:
                    return Properties.Strings.finishedWithErrors;
                case CommonStrings.ItemCompressingPercent:
                    return Properties.Strings.unarchivePercentMsg;
                case CommonStrings.ToolIcon:
                    // The icon is a fixed pack URI into this assembly rather than a localized
                    // resource.
                    return "pack://application:,,,/Unarchive;component/Images/appIcon.ico";
                case CommonStrings.ToolName:
                    return Properties.Strings.toolName;
                default:
                    // Unmapped values give an empty string instead of throwing.
                    return "";
            }
        }
    }
}
