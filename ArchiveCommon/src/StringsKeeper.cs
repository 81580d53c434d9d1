namespace ArchiveCommon
{
    /// <summary>The texts the shared archive code shows, named once for every tool.</summary>
    public enum CommonStrings
    {
        Completed,
        Failed,
        FailedToProcess,
        FinishedWithErrors,
        /// <summary>The progress of one item, a format with the percent as {0}.</summary>
        ItemCompressingPercent,
        cPrcentValue = ItemCompressingPercent,
        /// <summary>The wrong-password message, a format with the item's name as {0}.</summary>
        cPasswordIncorrect,
        /// <summary>The message for an archive that cannot be read, a format with the item's name as {0}.</summary>
        cSourceArchiveError,
        /// <summary>A pack URI of the tool's icon.</summary>
        ToolIcon,
        ToolName,
    }

    /// <summary>
    /// Gives each <see cref="CommonStrings"/> in the using tool's words, so that this library needs
    /// no reference to the tool. An empty text means the tool has none.
    /// </summary>
    public interface StringsKeeper
    {
        string getByEnum(CommonStrings str);
    }
}
