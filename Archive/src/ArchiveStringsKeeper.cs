/*
 * Supplies Archive's own resource texts for the shared archive messages; MainWindow passes it to
 * each SingleArchiveProcess and to getStatusText.
 */
namespace Archive;

using ArchiveCommon;

/// <summary>Archive's words for the shared archive texts; "" for those it has none for.</summary>
class ArchiveStringsKeeper : StringsKeeper
{
    /// <summary>
    /// Password failures ask for cPasswordIncorrect, which falls to the default here, so
    /// getStatusText shows the Failed text for them. ToolIcon returns a pack URI, not a text.
    /// </summary>
    public string getByEnum(CommonStrings str) => str switch
    {
        CommonStrings.Completed => Properties.Strings.completed,
        CommonStrings.Failed => Properties.Strings.failed,
        CommonStrings.FailedToProcess => Properties.Strings.failedToProcess,
        CommonStrings.FinishedWithErrors => Properties.Strings.finishedWithErrors,
        CommonStrings.ItemCompressingPercent => Properties.Strings.archivePercentMsg,
        CommonStrings.ToolIcon => "pack://application:,,,/Archive;component/Images/appIcon.ico",
        CommonStrings.ToolName => Properties.Strings.toolName,
        _ => "",
    };
}
