using System;

namespace DownloaderCommon
{
    /// <summary>Where a download is: analysis, download, merge or conversion, and how it ended.</summary>
    public enum DownloadState
    {
        None,
        Analyzing,
        Analyzed,
        AnalyzingFailed,
        Downloading,
        DownloadFinished,
        DownloadFailed,
        Merging,
        MergeFailed,
        Converting,
        Finished,
        Pending,
        Cancelled,
        ConnectionFailed,
        ServerConnectionUnavailable,
        ErrorCanNotResume,
    }

    /// <summary>The preferred video height in lines; the best the page offers at the top.</summary>
    public enum VideoQuality
    {
        Quality360 = 360,
        Quality480 = 480,
        Quality720 = 720,
        Quality1080 = 1080,
        VideoQualityMax = 4320,
    }

    /// <summary>What to do with a video the page offers only as WebM.</summary>
    public enum ConvertOptions
    {
        KeepOriginal,
        PreferMp4,
        ConvertToMp4,
    }

    /// <summary>The audio format of an audio download; Original keeps what the page serves.</summary>
    public enum FormatOutput
    {
        Original,
        MP3,
        M4A,
        AAC,
        WAV,
        WMA,
    }

    /// <summary>The row that shows one download (or playlist) to the user.</summary>
    public interface IDisplayItem
    {
        void updateItemInfo();
        void updatePlayListInfo();
        void startDownloadPlaylistSelection();
        void downloadFailed(MediaGrabber grabber, Exception ex);
        void downloadCompleted();
        void updateItemThumbnail();
        void stateChanged(DownloadState state, long totalBytes, int itemsCount);
        void mergeProgress(int percent, long totalBytes);
    }

    /// <summary>An unfinished download, kept to resume it.</summary>
    public class DownloadFile
    {
        public string ID { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string TargetPath { get; set; }
        public string PartialFile { get; set; }
        public string AudioPartialFile { get; set; }
        public long CurrentPosition { get; set; }
        public long AudioCurrentPosition { get; set; }
        public bool IsVideo { get; set; }
    }

    /// <summary>An unfinished playlist, kept to resume it.</summary>
    public class Playlist
    {
        public string PlaylistID { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string TargetPath { get; set; }
    }
}

namespace DownloadVideo
{
    /// <summary>The page extractor could not download a stream (as opposed to a lost connection).</summary>
    public class DownloaderException : Exception
    {
        public DownloaderException(string message) : base(message)
        {
        }
    }
}
