/*
 * Keeps every download grabber, including one per playlist item, in a locked list and relays each
 * grabber's events through the manager's own events. Downloads enter through addDownload or
 * resumeDownload. Both build a MediaInfo and pass it to startNew, which registers the grabber
 * through createGrabber, announces it and starts it with the manager's current quality and format
 * settings. When a grabber reports a parsed playlist, onPlaylistProcessed makes grabbers for the
 * items and analyses them one by one on a background thread. Every state change recomputes the
 * overall progress from a snapshot of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolboxCommon;

namespace DownloaderCommon
{
    /// <summary>
    /// The tool's downloads: makes a grabber for each URL (and for each item of a playlist),
    /// passes their events on, and adds up their progress.
    /// </summary>
    public class GrabbersManager
    {
        /// <summary>
        /// Summary state sent with OverallProgressChanged. calcTotalProgress picks it in the
        /// priority order Active, Paused, Failed, then NotStarted.
        /// </summary>
        public enum OverallState
        {
            NotStarted,
            Active,
            Paused,
            Failed,
        }

        /// <summary>
        /// States in which a grabber counts as running. removeGrabber and cancelAll cancel such
        /// grabbers, retryDownload skips them, and calcTotalProgress counts them.
        /// </summary>
        static readonly DownloadState[] ActiveStates =
        {
            DownloadState.Analyzing, DownloadState.Downloading, DownloadState.DownloadFinished, DownloadState.Merging, DownloadState.Converting,
        };

        /// <summary>
        /// Every access locks the list itself; readers outside the lock go through Grabbers.
        /// </summary>
        readonly List<MediaGrabber> _grabbers = new List<MediaGrabber>();

        /// <summary>
        /// IsVideo, DownloadSubtitles and AudioFormat go into each grabber when it is created.
        /// Quality, ConvertOptions and AudioFormat are passed at each start, so a change reaches
        /// only grabbers made or started afterwards.
        /// </summary>
        public bool IsVideo { get; set; } = true;
        public bool DownloadSubtitles { get; set; }
        public VideoQuality Quality { get; set; } = VideoQuality.Quality1080;
        public ConvertOptions ConvertOptions { get; set; } = ConvertOptions.PreferMp4;
        public FormatOutput AudioFormat { get; set; } = FormatOutput.Original;

        /// <summary>
        /// Raised by calcTotalProgress with the manager as sender, the received share from 0 to 1,
        /// and the summary state.
        /// </summary>
        public event Action<object, double, OverallState> OverallProgressChanged;
        /// <summary>
        /// The other events relay the same-named grabber events unchanged, for every grabber this
        /// manager creates, playlist items included.
        /// </summary>
        public event Action<MediaInfo, IDisplayItem, DownloadState, long> DLStateChanged;
        public event Action<IDisplayItem> DownloadAnalysed;
        public event Action<MediaInfo, IDisplayItem, MediaGrabber> DownloadCompleted;
        public event Action<MediaInfo, MediaGrabber, IDisplayItem, Exception> DownloadFailed;
        public event Action<MediaInfo, IDisplayItem> DownloadInProgress;
        public event Action<IDisplayItem> DownloadPlaylistStarted;
        public event Action<IDisplayItem> ItemPropertiesUpdated;
        public event Action<MediaGrabber, MediaInfo, IDisplayItem, double, long> MergeInProgress;
        public event Action<int> PlaylistLoaded;
        public event Action<MediaGrabber> PlaylistProcessed;
        public event Action<MediaInfo> PlaylistFinished;
        public event Action<MediaInfo> PlaylistIncompleted;
        public event Action<MediaGrabber> NewItemAdded;
        public event Action<MediaGrabber> DownloadAdded;

        public GrabbersManager()
        {
            // Restart requests from the scheduler arrive at retryDownload, which matches them to
            // grabbers by ID.
            PendingDLScheduler.instance.RetryDownload += retryDownload;
        }

        public List<MediaGrabber> Grabbers
        {
            // Returns a copy taken under the lock, so callers can enumerate it while other threads
            // add or remove grabbers.
            get { lock (_grabbers) return _grabbers.ToList(); }
        }

        /// <summary>Adds the URL's download and starts analysing and downloading it into the folder.</summary>
        public MediaGrabber addDownload(string url, string downloadPath)
            => startNew(new MediaInfo { url = url }, downloadPath);

        /// <summary>Starts again a download left unfinished by an earlier run, from where it stopped.</summary>
        public MediaGrabber resumeDownload(DownloadFile file, string downloadPath)
            => startNew(new MediaInfo
            {
                ID = file.ID,
                url = file.Url,
                title = file.Title,
                targetPath = file.TargetPath,
                partialFile = file.PartialFile,
                audioPartialFile = file.AudioPartialFile,
                currentPosition = file.CurrentPosition,
                audioCurrentPosition = file.AudioCurrentPosition,
                IsPartial = true,
            }, downloadPath);

        MediaGrabber startNew(MediaInfo info, string downloadPath)
        {
            MediaGrabber grabber = createGrabber(info);
            // Raised before start, so listeners learn of the grabber before any event that start
            // raises.
            DownloadAdded?.Invoke(grabber);
            grabber.start(downloadPath, Quality, ConvertOptions, AudioFormat);
            return grabber;
        }

        /// <summary>Downloads the items of an analysed playlist that are still in it, five at a time.</summary>
        public void downloadPlaylist(MediaGrabber playlist)
        {
            // Marks the playlist as parsed and reports its item count (zero when items is null).
            // It then starts the playlist again in the folder it was first given.
            playlist.Info.isParsed = true;
            PlaylistLoaded?.Invoke(playlist.Info.items?.Count ?? 0);
            playlist.start(playlist.DownloadPath, Quality, ConvertOptions, AudioFormat);
        }

        MediaGrabber createGrabber(MediaInfo info)
        {
            // Every grabber made here, playlist items included, joins _grabbers, so removal,
            // cancelling and progress all see it.
            var grabber = new MediaGrabber(info, IsVideo, DownloadSubtitles, AudioFormat);
            grabber.DLStateChanged += (i, ui, state, total) =>
            {
                DLStateChanged?.Invoke(i, ui, state, total);
                // Any state change of any grabber recomputes the overall progress.
                calcTotalProgress();
            };
            grabber.DownloadAnalysed += ui => DownloadAnalysed?.Invoke(ui);
            grabber.ItemPropertiesUpdated += ui => ItemPropertiesUpdated?.Invoke(ui);
            grabber.DownloadPlaylistStarted += ui => DownloadPlaylistStarted?.Invoke(ui);
            grabber.DownloadInProgress += (i, ui) => DownloadInProgress?.Invoke(i, ui);
            grabber.DownloadCompleted += (i, ui, g) => DownloadCompleted?.Invoke(i, ui, g);
            grabber.DownloadFailed += (i, g, ui, ex) => DownloadFailed?.Invoke(i, g, ui, ex);
            grabber.MergeInProgress += (g, i, ui, percent, bytes) => MergeInProgress?.Invoke(g, i, ui, percent, bytes);
            // The grabber's incomplete-download event is relayed under the name
            // PlaylistIncompleted.
            grabber.OnIncompleteDownload += i => PlaylistIncompleted?.Invoke(i);
            grabber.PlaylistProcessed += onPlaylistProcessed;
            lock (_grabbers)
                _grabbers.Add(grabber);
            return grabber;
        }

        /// <summary>
        /// A playlist was read: each of its items gets a grabber and is analysed in turn; the
        /// playlist is finished (ready to choose from) when all are.
        /// </summary>
        void onPlaylistProcessed(MediaGrabber playlist, VideoQuality quality, ConvertOptions options, FormatOutput format)
        {
            // Item grabbers are created and announced through NewItemAdded before
            // PlaylistProcessed is raised, so listeners already know the items when the playlist
            // event arrives.
            var items = playlist.Info.items.Select(createGrabber).ToList();
            foreach (MediaGrabber item in items)
                NewItemAdded?.Invoke(item);
            PlaylistProcessed?.Invoke(playlist);
            // Runs on a background thread, so waiting on the items never blocks the caller and the
            // thread does not keep the process alive.
            new Thread(() =>
            {
                foreach (MediaGrabber item in items)
                {
                    // Each item starts in the playlist's target folder, with the settings carried
                    // by the event rather than the manager's current ones, and with the last
                    // argument true. The wait on parseWaiter holds back the next item until this
                    // one signals, so items are analysed strictly in order.
                    item.start(playlist.Info.targetPath, quality, options, format, true);
                    item.parseWaiter.WaitOne();
                }
                // Raised on the dispatcher thread, only after every item has signalled.
                Utils.execInDispatcher(() => PlaylistFinished?.Invoke(playlist.Info));
            }) { IsBackground = true }.Start();
        }

        void retryDownload(DownloadFile file)
        {
            // Searches a snapshot; a file whose ID matches no grabber is ignored.
            MediaGrabber grabber = Grabbers.FirstOrDefault(g => g.ID == file.ID);
            // Restarts only an idle grabber, one that is not running, not Finished and not
            // Cancelled, for example Pending or DownloadFailed. It resumes in its own folder with
            // the manager's current settings.
            if (grabber != null && !ActiveStates.Contains(grabber.State) && grabber.State != DownloadState.Finished && grabber.State != DownloadState.Cancelled)
                grabber.start(grabber.DownloadPath, Quality, ConvertOptions, AudioFormat);
        }

        public void removeGrabber(MediaGrabber grabber)
        {
            if (grabber == null)
                return;
            // Only a running grabber is cancelled; any other is just dropped from the list.
            // Progress is then recomputed without it.
            if (ActiveStates.Contains(grabber.State))
                grabber.Cancel();
            lock (_grabbers)
                _grabbers.Remove(grabber);
            calcTotalProgress();
        }

        public void cancelAll()
        {
            // Cancels over a snapshot, so a cancel that changes the list does not disturb the
            // loop.
            foreach (MediaGrabber grabber in Grabbers.Where(g => ActiveStates.Contains(g.State)))
                grabber.Cancel();
        }

        public bool hasActiveDownloads() => Grabbers.Any(g => ActiveStates.Contains(g.State));

        /// <summary>The share of bytes received over the downloads still running (playlists counted as one).</summary>
        public void calcTotalProgress()
        {
            // Counts only top-level grabbers (items with a parent are left out), and only those
            // that are running or Pending.
            var running = Grabbers.Where(g => g.Info.parent == null && (ActiveStates.Contains(g.State) || g.State == DownloadState.Pending)).ToList();
            long total = running.Sum(g => g.TotalBytes), received = running.Sum(g => g.BytesReceived);
            // Example: one grabber Downloading and one Pending gives Active. Only Pending ones
            // give Paused. No running grabber but one with ConnectionFailed gives Failed. Grabbers
            // that are only Analyzing or Converting give NotStarted.
            OverallState state = running.Any(g => g.State == DownloadState.Downloading || g.State == DownloadState.Merging) ? OverallState.Active
                : running.Any(g => g.State == DownloadState.Pending) ? OverallState.Paused
                : running.Count == 0 && Grabbers.Any(g => g.State == DownloadState.DownloadFailed || g.State == DownloadState.ConnectionFailed) ? OverallState.Failed
                : OverallState.NotStarted;
            // Example: 40 of 100 bytes and 60 of 300 bytes give 100 / 400 = 0.25. The share is
            // capped at 1 and stays 0 while no total is known.
            OverallProgressChanged?.Invoke(this, total > 0 ? Math.Min(1.0, (double)received / total) : 0, state);
        }
    }
}
