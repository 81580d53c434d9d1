using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DownloaderCommon
{
    /// <summary>
    /// One page's media (a video, an audio track or a playlist of them): what the extractor said
    /// about it, where it goes and how far its download got.
    /// </summary>
    public class MediaInfo
    {
        object _thumbnail;

        public string ID { get; set; } = Guid.NewGuid().ToString();
        public MediaGrabber grabber { get; set; }
        public MediaInfo parent;
        public List<MediaInfo> items;

        public string url;
        public string title;
        public string language;
        public TimeSpan duration;
        public long fullSize;
        public IDictionary<string, object> info;

        public string targetPath;
        public string targetFileName;
        public string partialFile;
        public string audioPartialFile;
        public string subtitlePath;
        public long currentPosition;
        public long audioCurrentPosition;
        public bool IsPartial;

        public string thumbnailFile;
        public string thumbnailUrl;
        public int thumbnailImgCount;

        // Kept as object so the class loads where WPF's imaging is absent.
        public ImageSource thumbnail
        {
            get => (ImageSource)_thumbnail;
            set => _thumbnail = value;
        }

        public bool isParsed { get; set; }
        public bool isPlaylist => items != null;
        public bool isItemInPlaylist => parent != null;

        public int analyzedCount;
        public int finishedCount;

        // A playlist hears of its items through these; each recounts the playlist.
        public void itemMergeProgress(int percent, MediaGrabber item) => grabber?.updateItemsProperties();

        public void itemDownloadProgress(MediaInfo item) => grabber?.updateItemsProperties();

        public void itemDownloadFailed(MediaInfo item, Exception ex) => grabber?.updateItemsProperties();

        public void itemDownloadCompleted(MediaInfo item) => grabber?.updateItemsProperties();

        public void itemStateChanged(DownloadState state) => grabber?.itemStateChanged(state);
    }
}
