/*
 * Carries one media item, or a playlist of items, from metadata parsing to a finished file on
 * disk. start runs mainLoop on a new thread; mainLoop calls getMediaInfo to read the JSON
 * metadata, pick video and audio formats and reserve a unique target name, then either hands a
 * parsed playlist to the UI or calls startDownloader. startDownloader fetches the chosen streams,
 * optionally with subtitles, then runs ffmpeg to merge, extract or remux, or CSCore's Media
 * Foundation encoder to change the audio format. Progress from the downloaders is summed into
 * TotalBytes and BytesReceived and reported through throttled dispatcher timers, and every state
 * change goes out through DLStateChanged. A playlist grabber starts its items' grabbers in the
 * background, pausing once five are still parsing, and rebuilds its own totals from their states.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using System.Web;
using ToolboxCommon;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Net.Security;
using System.Windows.Media;
using CSCore;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;
using System.Linq;
using System.Threading.Tasks;

namespace DownloaderCommon
{
    /// <summary>
    /// One instance per media item or playlist; playlist items get their own instances, reachable
    /// through Info.items[i].grabber, and file names are reserved in a static list shared by all
    /// instances.
    /// </summary>
    public class MediaGrabber
    {
        /// <summary>
        /// Member names are matched against the lowercased "protocol" string of a format entry
        /// through Enum.GetNames and Enum.TryParse, so they must stay spelled exactly like those
        /// strings; formats with any other protocol are skipped. Only http and https use
        /// HttpDownloader with a direct URL; the other two go through the DL downloaders, which get
        /// the page URL and a format id.
        /// </summary>
        internal enum Protocols : int
        {
            http,
            https,
            http_dash_segments,
            m3u8_native,
        }

        public string ID { get; set; }

        public string DownloadPath { get; set; }

        /// <summary>
        /// Set by start. Its integer value acts as the target height in findBestFormats and is
        /// compared with 2304 when formats are chosen and when merge arguments are built.
        /// </summary>
        public VideoQuality _quality;
        // Local
        private ConvertOptions _convertOptions;

        /// <summary>
        /// Requested output audio format; Original keeps whatever extension was downloaded.
        /// </summary>
        private FormatOutput _soundFormat;

        /// <summary>
        /// Running external processes are kept here so Cancel can kill them through
        /// cancelAllRunningProcesses; the merge, convert and subtitle steps set theirs back to null
        /// when the process ends.
        /// </summary>
        private Process _mergeProcess, _subtitleProcess, _convertProcess, _infoProcess;
        /// <summary>
        /// Replaced on every download attempt; Cancel reaches the current ones through these
        /// fields.
        /// </summary>
        private DownloadVideo.IDownloader _videoDownloader, _audioDownloader;
        private DownloadVideo.IDownloader _subtitleDownloader;

        /// <summary>
        /// Null until elapsedTimerTick has collected a speed sample.
        /// </summary>
        private TimeSpan? _estimatedTime;

        /// <summary>
        /// Per-stream counters that the progress handlers add together; the constructor seeds the
        /// received values from the resume positions stored in Info.
        /// </summary>
        private long _videoTotal, _videoReceived;
        private long _audioTotal, _audioReceived;
        private long _subtitleTotal, _subtitleReceived;

        /// <summary>
        /// Set by Cancel and by a downloader's incomplete-download event. It stops
        /// downloadCompleted from marking the item finished, stops merge failures from becoming
        /// exceptions, and ends the playlist start loop.
        /// </summary>
        private bool _cancelled;

        // FFMpeg - audio conversion constants
        private const string M4A = "m4a";
        /// <summary>
        /// Lowercase extensions, compared with lowercased "ext" values from the metadata and with
        /// the string from Helpers.getFormatTypeStr.
        /// </summary>
        private const string AAC = "aac";
        private const string MP3 = "mp3";
        private const string MP4 = "mp4";
        private const string WEBM = "webm";
        private const string WAV = "wav";
        private const string WMA = "wma";

        // Network
        private string _videoURL, _audioURL, _audioCodec;
        private string _videoFmt, _audioFmt;
        /// <summary>
        /// Taken from "http_chunk_size" in a format's downloader_options and passed to
        /// HttpDownloader; when both chosen formats carry one, the audio value is the one kept.
        /// </summary>
        private long _chunkSize;
        // Downloading position
        private long _currentPosition;
        /// <summary>
        /// Resume offsets copied from Info; the downloaders themselves read Info.currentPosition
        /// and Info.audioCurrentPosition.
        /// </summary>
        private long _currentAudioPosition;

        /// <summary>
        /// getMediaInfo resets both to http, and a failed Enum.TryParse also leaves the default
        /// first member http, so an unrecognised protocol is treated as a direct HTTP URL.
        /// </summary>
        private Protocols _videoProtocol, _audioProtocol;
        public Action<MediaGrabber> OnProcessPlaylist;

        /// <summary>
        /// Lowercased "ext" of the chosen video format, or of the whole entry; it is reset to an
        /// empty string before each parse, and parseVideoInfo fails while it stays empty.
        /// </summary>
        string _vidExt;
        public string VidExt => _vidExt;

        private IDisplayItem _uiItem;
        /// <summary>
        /// Set only while empty, so the extension found on the first successful parse stays even if
        /// the item is parsed again.
        /// </summary>
        private string _audioExt;

        /// <summary>
        /// Audio extensions startDownloader can use as downloaded; audio with another extension and
        /// a non-HTTP protocol is fetched as a whole file and its audio track is extracted.
        /// </summary>
        private string[] _supportedAudioFormats = new string[5] { M4A , AAC, MP3 , WAV,WEBM};

        /// <summary>
        /// The "abr" of the audio format findMatchingAudioFormats chose; the Media Foundation
        /// encoder receives it multiplied by 1000, with 192000 when it is 0 or less.
        /// </summary>
        private int _audioBitrate;

        /// <summary>
        /// Raised when a downloader reports an incomplete download, and by downloadAudio before it
        /// throws.
        /// </summary>
        public event Action<MediaInfo> OnIncompleteDownload;

        public WaitHandle parseWaiter => _parseEvent;
        /// <summary>
        /// Auto-reset event set after parsing and by downloadFailed, downloadCompleted and Cancel.
        /// A playlist's start loop waits on it, and each successful wait consumes one signal.
        /// </summary>
        private AutoResetEvent _parseEvent = new AutoResetEvent(false);

        // Models
        public MediaInfo Info { get; private set; }
        public DownloadState State { get; set; }

        public string targetPath => Info.targetPath;
        public string targetFileName => Info.targetFileName;

        /// <summary>
        /// For a playlist these are raised to the sum of the items' values, and
        /// updateItemsProperties never lowers them.
        /// </summary>
        public long TotalBytes { get; set; }
        public long BytesReceived { get; set; }
        public Nullable<TimeSpan> estimatedTime { get { return _estimatedTime; } }

        /// <summary>
        /// One-shot coalescing timer: the first progress update starts it and its tick stops it and
        /// raises DownloadInProgress once, so listeners see at most one progress event per 300 ms.
        /// Being a DispatcherTimer, it ticks on the dispatcher of the thread that created the
        /// grabber.
        /// </summary>
        private DispatcherTimer _throttleTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(300), IsEnabled = false };
        /// <summary>
        /// The first tick after 3 seconds only records a baseline, then elapsedTimerTick switches
        /// it to one second.
        /// </summary>
        DispatcherTimer _calcEstimatedTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(3000), IsEnabled = false };

        public event Action<IDisplayItem> DownloadAnalysed;
        public event Action<IDisplayItem> ItemPropertiesUpdated;
        public event Action<IDisplayItem> DownloadPlaylistStarted;

        public event Action<MediaInfo, IDisplayItem> DownloadInProgress;
        public event Action<MediaInfo, IDisplayItem, MediaGrabber> DownloadCompleted;
        public event Action<MediaGrabber, MediaInfo, IDisplayItem, double , long > MergeInProgress;
        public event Action<MediaInfo, MediaGrabber, IDisplayItem, Exception> DownloadFailed;
        public event Action<MediaInfo, IDisplayItem, DownloadState, long> DLStateChanged;
        public event Action<IDisplayItem> ItemThumbnailReset;
        public event Action<MediaGrabber, VideoQuality, ConvertOptions, FormatOutput> PlaylistProcessed;

        public bool IsVerbose { get; set; }

        public bool DownloadSubtitles { get; set; }

        public bool IsVideo { get; set; }

        /// <summary>
        /// Static reservation list of lowercased full target paths, shared by every grabber and
        /// locked on itself, so items of one playlist parsed at the same time cannot pick the same
        /// name. Entries are removed after a merge, an extraction or a finished playlist.
        /// </summary>
        private static List<string> _usedFileNames = new List<string>();

        /// <summary>
        /// Thumbnail canvas size; the RenderTargetBitmaps use 96 dpi, so these are also pixel
        /// counts.
        /// </summary>
        public static readonly double preferredThumbWidth = 64;
        public static readonly double preferredThumbHeight = 36;

        /// <summary>
        /// Guards only the uiItem property; the rest of the class reads _uiItem directly.
        /// </summary>
        private object _uiGuard = new object();

        /// <summary>
        /// Baseline bytes and time for elapsedTimerTick, plus the rolling list of per-sample speeds
        /// in bytes per second.
        /// </summary>
        private long _lastBytes;
        private DateTime _lastCalcTime;
        private List<double> _lastSpeeds = new List<double>();

        /// <summary>
        /// Getter and setter each take _uiGuard, so a reference set on one thread is read
        /// consistently on another.
        /// </summary>
        public IDisplayItem uiItem
        {
            get
            {
                lock (_uiGuard)
                {
                    return _uiItem;
                }
            }
            set
            {
                lock(_uiGuard)
                {
                    _uiItem = value;
                }
            }
        }

        public string Url => Info.url;

        /// <summary>
        /// Links itself to the item through info.grabber and seeds the counters from the stored
        /// resume positions, so a resumed item starts with BytesReceived already at video plus
        /// audio position, for example 4000 + 1000 = 5000. The timers are wired here but are not
        /// started until progress arrives.
        /// </summary>
        public MediaGrabber(MediaInfo info ,bool isVideo, bool downloadSubtitles, FormatOutput soundFormat = FormatOutput.Original)
        {
            ID = info.ID;
            this._soundFormat = soundFormat;
            info.grabber = this;
            _currentPosition = info.currentPosition;
            _currentAudioPosition = info.audioCurrentPosition;

            Info = info;
            IsVideo = isVideo;
            DownloadSubtitles = downloadSubtitles;
            Info.targetPath = info.targetPath;
            _throttleTimer.Tick += timerTick;
            _calcEstimatedTimer.Tick += elapsedTimerTick;

            _videoReceived = info.currentPosition;
            _audioReceived = info.audioCurrentPosition;

            BytesReceived = _videoReceived + _audioReceived;
        }

        /// <summary>
        /// This method recreates the `estimatedTime` property by calculating an average speed across the last 60 seconds,
        /// so that the current speed is smoothed out.
        /// </summary>
        private void elapsedTimerTick(object sender, EventArgs e)
        {
            // _lastBytes stays zero until a sample is taken with bytes received, so each tick up
            // to then only records a baseline and switches the 3-second first interval to one
            // second.
            if (_lastBytes == 0)
            {
                // Prepare first calculation - send every second
                _lastCalcTime = DateTime.Now;
                _lastBytes = BytesReceived;
                _calcEstimatedTimer.Stop();
                _calcEstimatedTimer.Interval = TimeSpan.FromSeconds(1);
                _calcEstimatedTimer.Start();
                return;
            }

            // Speed is bytes per second since the last accepted sample; for example 3,000,000
            // bytes in 1.5 seconds gives 2,000,000 B/s.
            var secs = (DateTime.Now - _lastCalcTime).TotalSeconds;
            var lastSpeed = (BytesReceived - _lastBytes) / secs;
            // A zero or negative sample is dropped and the baseline is not moved, so the next
            // positive sample spans the whole stall and pulls the average down.
            if (lastSpeed > 0)
            {
                _lastSpeeds.Add(lastSpeed);
                // The list keeps at most 60 samples, dropping the oldest first; at one sample per
                // second that is about the last minute.
                if (_lastSpeeds.Count > 60)
                {
                    _lastSpeeds.RemoveAt(0);
                }
                var averageSpeed = _lastSpeeds.Sum() / _lastSpeeds.Count;

                // Remaining bytes divided by the average speed: 50,000,000 bytes left at 2,000,000
                // B/s gives 25 seconds.
                _estimatedTime = TimeSpan.FromSeconds((TotalBytes - BytesReceived) / averageSpeed);
                _lastBytes = BytesReceived;
                _lastCalcTime = DateTime.Now;

                uiItem.updateItemInfo();
            }
        }

        /// <summary>
        /// State is set before DLStateChanged is raised, so handlers that read State see the new
        /// value; the current TotalBytes is passed along.
        /// </summary>
        private void setState(DownloadState value)
        {
            State = value;
            if (DLStateChanged != null)
                DLStateChanged(Info, _uiItem, value, TotalBytes);
        }

        /// <summary>
        /// Returns the cached file if there is one; otherwise downloads thumbnailUrl once into a
        /// temp file. Null comes back when there is no URL or the download fails, because
        /// resetThumbnail then clears thumbnailFile.
        /// </summary>
        public string getThumbnailPath()
        {
            if (!String.IsNullOrEmpty(Info.thumbnailFile))
                return Info.thumbnailFile;
            if( String.IsNullOrEmpty(Info.thumbnailUrl))
                return null;

            // Path.GetTempFileName creates an empty file, and its path is stored before the
            // download so resetThumbnail can delete it if the download fails.
            Info.thumbnailFile = Path.GetTempFileName();
            using (var webClient = new WebClient())
            {
                try
                {
                    webClient.DownloadFile(Info.thumbnailUrl, Info.thumbnailFile);
                }
                catch
                {
                    resetThumbnail();
                }
            }
            return Info.thumbnailFile;
        }

        /// <summary>
        /// Deletes the cached file, ignoring errors, and clears the image and its count so
        /// prepareThumbnail or preparePlaylistThumbnail builds a new one; listeners are told
        /// through ItemThumbnailReset.
        /// </summary>
        public void resetThumbnail()
        {
            try
            {
                if (!String.IsNullOrEmpty(Info.thumbnailFile))
                    File.Delete(Info.thumbnailFile);
            }
            catch { }
            Info.thumbnailFile = null;
            Info.thumbnail = null;
            Info.thumbnailImgCount = 0;

            if (ItemThumbnailReset != null)
                ItemThumbnailReset(_uiItem);
        }

        /// <summary>
        /// A null path returns without doing anything. The options are stored in fields because
        /// mainLoop, format selection and merging read them later on the worker thread.
        /// </summary>
        public void start(string downloadPath, VideoQuality quality, ConvertOptions convertOptions, FormatOutput audioFormat = FormatOutput.Original, bool onlyParse = false)
        {
            if (downloadPath == null) return;

            _soundFormat = audioFormat;

            _quality = quality;
            _convertOptions = convertOptions;
            DownloadPath = downloadPath;

            // A thread made with new Thread is a foreground thread, so the process stays alive
            // until mainLoop returns.
            var thr = new Thread(() => mainLoop(onlyParse, audioFormat));
            thr.Start();
        }

        /// <summary>
        /// Takes the field by ref so it is set to null even when Kill fails; errors are ignored
        /// because the process can exit between the HasExited check and Kill.
        /// </summary>
        private void cancelRunningProcess(ref Process process)
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch { }
            process = null;
        }

        /// <summary>
        /// Kills the info, merge, convert and subtitle processes; the downloaders are stopped
        /// separately by Cancel.
        /// </summary>
        private void cancelAllRunningProcesses()
        {
            cancelRunningProcess(ref _infoProcess);
            cancelRunningProcess(ref _mergeProcess);
            cancelRunningProcess(ref _convertProcess);
            cancelRunningProcess(ref _subtitleProcess);
        }

        /// <summary>
        /// Runs on the thread started by start. An item parsed before is downloaded directly unless
        /// only parsing was asked for. Otherwise the item is parsed, the playlist loop waiting on
        /// parseWaiter is released, and the result decides between queuing a retry, reporting
        /// failure, handing a playlist to the UI, or downloading.
        /// </summary>
        public void mainLoop(bool onlyParse, FormatOutput audioFormat)
        {
            try
            {
                // With onlyParse false and the item already parsed, no new metadata is fetched: a
                // playlist goes to downloadPlaylist and a single item to startDownloader.
                if (!onlyParse && Info.isParsed)
                {
                    if (Info.isPlaylist)
                        downloadPlaylist(_quality, _convertOptions, audioFormat);
                    else
                    {
                        startDownloader(audioFormat);
                    }
                    return;
                }

                // Finished and Merging are kept so a resumed item is not shown as analyzing again.
                if (State != DownloadState.Finished && State != DownloadState.Merging)
                {
                    setState(DownloadState.Analyzing);
                }
                // Media info
                Exception iex = null;
                // isParsed is cleared while parsing because prepareTargetName only searches for a
                // free name while it is false. Only single items are marked parsed afterwards; a
                // playlist keeps the value parsePlaylistInfo left.
                Info.isParsed = false;
                DownloadState mediaStatus = getMediaInfo(out iex, audioFormat);
                if (!Info.isPlaylist)
                    Info.isParsed = true;
                // Set before the result is checked, so a waiting playlist loop can start the next
                // item even if this one failed.
                _parseEvent.Set();

                // The analysis result is published unless the item was already Finished or
                // Merging.
                setState(State != DownloadState.Finished && State != DownloadState.Merging ? mediaStatus : State);
                if (mediaStatus == DownloadState.Cancelled)
                {
                    // Download is canceled, data are cleared
                    return;
                }
                // Anything other than Analyzed, or a missing DownloadPath, stops here.
                // ConnectionFailed puts the item on PendingDLScheduler's pending list; every other
                // result is reported through downloadFailed with the exception from getMediaInfo.
                if (mediaStatus != DownloadState.Analyzed || DownloadPath == null)
                {
                    if (mediaStatus == DownloadState.ConnectionFailed)
                    {
                        // Helpers.getDownloadFile builds the entry from Info and the reserved
                        // target path.
                        PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(Info, this.targetPath));
                    }
                    else
                    {
                        downloadFailed(iex);
                    }
                    return;
                }
                // A parsed playlist is not downloaded here; PlaylistProcessed is raised on the
                // dispatcher so the UI can ask how to process it, and downloadPlaylist runs on the
                // next start call.
                if (Info.isPlaylist)
                {
                    // Notify UI, that playlist is parsed and we can ask user how to process it
                    Utils.execInDispatcher(() => PlaylistProcessed?.Invoke(this, _quality, _convertOptions, audioFormat));
                    return;
                }
                if (onlyParse)
                {
                    return;
                }
            }
            catch (ThreadAbortException)
            {
                // Thread aborted
            }
            catch (Exception ex)
            {
                // An exception while parsing is logged and the item is queued as pending; control
                // then reaches the startDownloader call below.
                Logging.LOG(String.Format("Media info parsing failed: {0}", ex));
                PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(Info, this.Info.targetPath));
            }
            // Start download
            startDownloader(audioFormat);
        }

        /// <summary>
        /// Used for an item that is already parsed: updates the flags and runs startDownloader on a
        /// thread-pool thread with the stored sound format.
        /// </summary>
        public void downloadParsedVideo(bool isVideo, bool isVerbose)
        {
            IsVideo = isVideo;
            IsVerbose = isVerbose;

            // The stored _soundFormat is used, not a parameter, so it must already be set by the
            // constructor or by start.
            ThreadPool.QueueUserWorkItem((o) => startDownloader(_soundFormat));
        }

        /// <summary>
        /// Being async void, callers cannot await it or catch its errors; every failure is handled
        /// in its own catch and reported through state changes and DownloadFailed.
        /// </summary>
        public async void startDownloader(FormatOutput soundFormat = FormatOutput.Original)
        {
            if (State == DownloadState.Finished)
                return;
            // Merging here means both partial files survived an earlier run, so the merge is
            // retried first. On success the partial files are deleted and the item completes; on
            // failure the code falls through to a fresh download.
            if (State == DownloadState.Merging)
            {
                if (mergeVideoAndAudio(Info.partialFile, Info.audioPartialFile))
                {
                    FileUtils.safeDelete(Info.partialFile, false, false);
                    FileUtils.safeDelete(Info.audioPartialFile, false, false);
                    downloadCompleted();
                    return;
                }
            }
            setState(DownloadState.Downloading);
            Logging.LOG(String.Format("Start downloading with parameters: {0}, {1}", _quality, _convertOptions));
            try
            {
                Exception dlException;
                // Video goes through downloadVideoAudio, which also merges and raises completion
                // itself. Audio either comes as a whole file with its audio extracted, or goes
                // through downloadAudio with an optional conversion.
                if (IsVideo)
                {
                    await downloadVideoAudio(true);
                }
                else if (_audioFmt == null && _audioProtocol != Protocols.http && _audioProtocol != Protocols.https && !_supportedAudioFormats.Contains(_audioExt))
                {
                    // This branch is taken when no audio format id was chosen, the audio protocol
                    // is not plain HTTP and the extension is not in _supportedAudioFormats. The
                    // file is downloaded to targetPath without a completion event, then ffmpeg
                    // keeps only its audio.
                    dlException = await downloadVideoAudio(false);
                    extractAudioFromVideoFile(Info.targetPath);
                    // If no progress ever set TotalBytes and the download succeeded, the size of
                    // the extracted file is used instead.
                    if (this.TotalBytes == 0 && dlException == null)
                    {
                        try
                        {
                            var f = new FileInfo(Info.targetPath);
                            this.TotalBytes = f.Length;
                        }
                        catch
                        {
                        }
                    }
                    downloadCompleted(dlException);
                }
                else
                {
                    dlException = await downloadAudio();
                    // A state changed to Pending during the download skips conversion and
                    // completion.
                    if (this.State != DownloadState.Pending)
                    {
                        // Example: an m4a download with MP3 chosen goes to Media Foundation; an
                        // m4a or aac download with Original, or with the same format chosen, is
                        // only remuxed by ffmpeg; anything else is kept as it is.
                        var chosenFormat = Helpers.getFormatTypeStr(soundFormat);
                        if (Info.grabber._audioExt != chosenFormat && soundFormat != FormatOutput.Original)
                        {
                            setState(DownloadState.Converting);
                            convertToDiffFormatWithMediaFoundation(chosenFormat);
                        }
                        else if (Info.grabber._audioExt == M4A || Info.grabber._audioExt == AAC)
                        {
                            convertToProperEncoding(Info.targetPath);
                        }
                        // DownloadFinished is published first, then downloadCompleted moves the
                        // item to Finished unless an error or a cancel stops it.
                        setState(DownloadState.DownloadFinished);
                        downloadCompleted(dlException);
                    }
                }
            }
            catch (Exception ex)
            {
                // A WebException with ProtocolError, an HTTP error status, marks the server as
                // unavailable and queues a retry; RequestCanceled means a plain cancel and returns
                // after deleting the partial target without raising a failure; any other web error
                // is ConnectionFailed and also queued.
                if (ex is WebException)
                {
                    WebException wex = (WebException)ex;
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        // If 503 we might be blocked? need to reset?
                        setState(DownloadState.ServerConnectionUnavailable);

                        PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(Info, this.Info.targetPath));
                    }
                    else if (wex.Status == WebExceptionStatus.RequestCanceled)
                    {
                        // processException turns a cancel caused by a hung network into
                        // UnknownError, so only a deliberate cancel reaches this branch.
                        setState(DownloadState.Cancelled);
                        FileUtils.safeDelete(targetPath, false, false);
                        return;
                    }
                    else
                    {
                        setState(DownloadState.ConnectionFailed);
                        PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(Info, this.Info.targetPath));
                    }
                }
                else
                {
                    // Other exceptions change the state only when the message is the merge-failure
                    // text that downloadVideoAudio creates.
                    if (ex.Message == Properties.Strings.errVideoAudioMergeFailed)
                        setState(DownloadState.MergeFailed);
                }
                // Every failure except a cancel is reported, then the target file is deleted.
                downloadFailed(ex);

                // delete - we will never resume interrupted downloads
                FileUtils.safeDelete(targetPath, false, false);
            }
        }

        /// <summary>
        /// Decodes the downloaded file with CSCore's CodecFactory into a uniquely named temp file:
        /// WAV is written directly, mp3 and wma use their Media Foundation encoders, and any other
        /// format uses the AAC encoder. An abr of 160 becomes a bitrate of 160000. Errors are
        /// swallowed after the garbage collection calls, so the downloaded copy stays in place.
        /// </summary>
        private void convertToDiffFormatWithMediaFoundation(string chosenFormat)
        {
            try
            {
                // The encoded file goes to a separate unique path first, so the downloaded source
                // is never overwritten before encoding has finished.
                var targetPath = Utils.GetUniqueFileName(chosenFormat);
                using (IWaveSource source = CSCore.Codecs.CodecFactory.Instance.GetCodec(Info.targetPath))
                {
                    // WAV is written as it is decoded; the other formats go through their encoder.
                    Func<WaveFormat, string, int, CSCore.MediaFoundation.MediaFoundationEncoder> createEncoder =
                        chosenFormat == MP3 ? CSCore.MediaFoundation.MediaFoundationEncoder.CreateMP3Encoder
                        : chosenFormat == WMA ? CSCore.MediaFoundation.MediaFoundationEncoder.CreateWMAEncoder
                        : (Func<WaveFormat, string, int, CSCore.MediaFoundation.MediaFoundationEncoder>)CSCore.MediaFoundation.MediaFoundationEncoder.CreateAACEncoder;
                    // The encoder factory is chosen above, but for WAV it is never called.
                    if (chosenFormat == WAV)
                        source.WriteToFile(targetPath);
                    else using (var encoder = createEncoder(source.WaveFormat, targetPath, (_audioBitrate <= 0 ? 192000 : _audioBitrate * 1000)))
                    {

                        try
                        {
                            CSCore.MediaFoundation.MediaFoundationEncoder.EncodeWholeSource(encoder, source);
                        }
                        catch (Exception ex)
                        {
                            Logging.LOG(string.Format("Failed to encode file: {0}", ex));
                            throw;
                        }
                    }
                }
                GC.Collect(); // Free memory so file can be deleted
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();

                // A failed encoding went to the catch below, which keeps the downloaded copy;
                // otherwise the existence of the output file is the success signal. The source is
                // deleted and the target renamed to the new extension before the move.
                if (File.Exists(targetPath))
                {
                    // Because isParsed is already true, prepareTargetName builds the name from the
                    // title with the new extension without searching for a free one, then the
                    // encoded file is moved there.
                    FileUtils.safeDelete(Info.targetPath, false, false);
                    // Right target name.  
                    prepareTargetName(Path.GetDirectoryName(Info.targetPath), "." + chosenFormat);
                    Utils.moveFile(targetPath, this.Info.targetPath);
                }
                else
                {
                    Logging.LOG("Failed to convert audio using special flags. Keep downloaded copy");
                }
            }
            catch (Exception)
            {
                // The same garbage collection runs on failure so the temp and source files are not
                // left locked.
                GC.Collect(); // Free memory so file can be deleted
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
            }
        }


        /// <summary>
        /// Remuxes an m4a or aac download with ffmpeg into an m4a container without re-encoding;
        /// +faststart places the index at the start of the file. ffmpeg's output lines go through
        /// processLine, which raises MergeInProgress. The downloaded file is replaced only when the
        /// output file exists, and the exit code is not checked.
        /// </summary>
        private void convertToProperEncoding(string targetPath)
        {
            var path = Utils.getInstallLocation();
            var convertedPath = Utils.GetUniqueFileName(M4A);
            try
            {
                using (Process process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Utils.findProgram("ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = path
                    }
                }
                ) // Final Freeze on disposing.
                {
                    _convertProcess = process;

                    var outputFile = Helpers.quote(convertedPath);

                    if (String.IsNullOrEmpty(_convertProcess.StartInfo.Arguments))
                      {
                        // The process is new, so its Arguments are always empty here and this
                        // format is always used.
                        _convertProcess.StartInfo.Arguments = String.Format("-i {0} -c:a copy -movflags +faststart {1}", Helpers.quote(Info.targetPath), outputFile);
                    }
                    Logging.LOGEXT("Choosed ext: " + _audioExt + ", used arguments: " + _convertProcess.StartInfo.Arguments);

                    if (_convertProcess != null)
                    {
                        _convertProcess.Start();
                        StringBuilder output = new StringBuilder();
                        TimeSpan duration = new TimeSpan();
                        _convertProcess.OutputDataReceived += (sender, e) =>
                        {
                            processLine(e.Data, ref duration);
                            output.AppendLine(e.Data);

                        };
                        _convertProcess.ErrorDataReceived += (sender, e) =>
                        {
                            processLine(e.Data, ref duration);
                            output.AppendLine(e.Data);
                        };
                        _convertProcess.BeginOutputReadLine();
                        _convertProcess.BeginErrorReadLine();
                        
                        // The handlers were attached after Start, but reading only begins with
                        // BeginOutputReadLine and BeginErrorReadLine, so no line is lost;
                        // WaitForExit blocks until the output streams are drained.
                        _convertProcess.WaitForExit();                        
                        _convertProcess.Close();
                        _convertProcess = null;
                        // A missing output file means ffmpeg failed; the downloaded copy is left
                        // in place.
                        if (System.IO.File.Exists(convertedPath))
                        {
                            FileUtils.safeDelete(Info.targetPath, false, false);
                            Utils.moveFile(convertedPath, this.Info.targetPath);
                        }
                        else
                        {
                            Logging.LOG("Failed to convert audio using special flags. Keep downloaded copy");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LOG("Failed to start ffmpeg: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the parse event first so a playlist loop waiting on this item is not blocked by its
        /// failure.
        /// </summary>
        private void downloadFailed(Exception ex)
        {
            _parseEvent.Set();
            if (DownloadFailed != null)
                DownloadFailed(Info, this, _uiItem, ex);
        }

        /// <summary>
        /// Downloads a separate audio stream to a temp file, then copies it to targetPath. The temp
        /// path in Info.audioPartialFile is reused so an interrupted download can resume at
        /// audioCurrentPosition. Without a separate audio URL the whole file is downloaded and its
        /// audio extracted instead.
        /// </summary>
        private async Task<Exception> downloadAudio()
        {
            _cancelled = false;
            Exception exc = null;
            if (_audioURL != null)
            {
                // The first attempt creates a unique m4a temp name and stores it in Info for later
                // resumes.
                var audioTmpPath = Info.audioPartialFile != null ? Info.audioPartialFile : Utils.GetUniqueFileName(M4A);
                Info.audioPartialFile = audioTmpPath;
                // The DL downloader receives the page URL and the format id, and HttpDownloader
                // receives the direct audio URL, as the calls below show.
                if (UseYouTubeAudioDownloader)
                    _audioDownloader = new DownloadVideo.DLAudioDownloader(Info);
                else
                    _audioDownloader = new DownloadVideo.HttpDownloader(Info, _audioURL,false, _chunkSize);
                _audioDownloader.DownloadProgressChanged += audioDownloadProgressChanged;
                _audioDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;

                try
                {
                    if (UseYouTubeAudioDownloader)
                        await _audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, Info.url, _audioFmt, audioTmpPath, IsVerbose);
                    else
                        await _audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, _audioURL, _audioFmt, audioTmpPath, IsVerbose);
                    // A download set to Pending meanwhile keeps only the temp file; otherwise the
                    // temp file is copied over the target.
                    if (this.State != DownloadState.Pending)
                    {
                        File.Copy(audioTmpPath, Info.targetPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // we can lost connection and recieve socket special (01001) exception
                    //  we ignore this when we are processing `CancelAsync`
                    if (!_audioDownloader.isCanceled || _audioDownloader.isNetworkHung())
                    {
                        // A cancel is ignored unless the network hung. A DownloaderException marks
                        // the download failed, any other error a lost connection; listeners are
                        // told the download is incomplete before a generic exception goes to
                        // startDownloader.
                        exc = processException(ex, _videoDownloader, _audioDownloader);
                        setState(exc is DownloadVideo.DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                        OnIncompleteDownload?.Invoke(Info);
                        throw new Exception("Incomplete download");
                    }
                }
                _audioDownloader.Dispose();
                // The temp file is deleted only after a completed, non-pending download, so a
                // pending item can still resume from it.
                if (exc == null)
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    if (this.State != DownloadState.Pending)
                        FileUtils.safeDelete(audioTmpPath, false, false);
                }
            }
            else // There is NO separate audio - need to download and extract audio part from the single file
            {
                // Downloads the single stream to targetPath without a completion event, then lets
                // ffmpeg keep only the audio.
                await downloadVideoAudio(false);
                extractAudioFromVideoFile(Info.targetPath);
            }
            if (exc != null)
                throw exc;
            return exc;
        }

        /// <summary>
        /// Runs ffmpeg to copy only the audio streams of targetPath, at the best VBR quality, into
        /// a temp m4a, then replaces targetPath with it. Returns true only when ffmpeg exits with 0
        /// and the output exists; on failure the original file is left as it was.
        /// </summary>
        private bool extractAudioFromVideoFile(string targetPath)
        {
            bool processSuccess = false;
            var path = Utils.getInstallLocation();
            try
            {
                using (Process process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Utils.findProgram("ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = path
                    }
                })
                {
                    var convertedPath = Utils.GetUniqueFileName(M4A);

                    if (String.IsNullOrEmpty(process.StartInfo.Arguments))
                    {
                        // "-map a" selects every audio stream and drops video; "-q:a 0" asks for
                        // the highest variable quality.
                        process.StartInfo.Arguments = String.Format("-i {0} -q:a 0 -map a \"{1}\"", Helpers.quote(Info.targetPath), convertedPath);
                    }
                    // Prepare the conversion executable
                    process.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    process.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    // The name reservation is released after ffmpeg finishes, whether or not it
                    // succeeded.
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    if (process.ExitCode == 0 && File.Exists(convertedPath))
                    {
                        processSuccess = true;
                        FileUtils.safeDelete(Info.targetPath, false, false);
                        Utils.moveFile(convertedPath, Info.targetPath);
                    }
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.LOG("Failed to start ffmpeg: " + ex.Message);
            }
            return processSuccess;
        }

        /// <summary>
        /// True for dash segments and m3u8; these downloaders are given Info.url and a format id
        /// instead of a direct stream URL.
        /// </summary>
        bool UseYouTubeAudioDownloader { get { return _audioProtocol !=  Protocols.http  && _audioProtocol != Protocols.https;} }
        bool UseYouTubeVideoDownloader { get { return _videoProtocol !=  Protocols.http && _videoProtocol != Protocols.https; } }

        /// <summary>
        /// Creates the video and audio downloaders for the chosen protocols, and a subtitle
        /// downloader when subtitles are wanted. Only the incomplete-download events are hooked
        /// here; the caller attaches the progress handlers.
        /// </summary>
        private void initializeDownloaders()
        {
            _audioDownloader = UseYouTubeAudioDownloader ? (DownloadVideo.IDownloader)new DownloadVideo.DLAudioDownloader(Info) : new DownloadVideo.HttpDownloader(Info, _audioURL, false, _chunkSize);
            _videoDownloader = UseYouTubeVideoDownloader ? (DownloadVideo.IDownloader)new DownloadVideo.DLVideoDownloader(Info) : new DownloadVideo.HttpDownloader(Info, _videoURL, true, _chunkSize);
            // Subtitles always use a DLVideoDownloader, whatever the video protocol.
            if (DownloadSubtitles)
            {
                _subtitleDownloader = new DownloadVideo.DLVideoDownloader(Info);
            }
            _videoDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;
            _audioDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;
        }

        /// <summary>
        /// Shared by the video and audio downloaders: marks the grabber cancelled so no completion
        /// or merge error follows, then forwards the event.
        /// </summary>
        private void _audiovideoDownloader_OnIncompleteDownload(MediaInfo info)
        {
            _cancelled = true;
            OnIncompleteDownload?.Invoke(info);

        }

        /// <summary>
        /// With both a video and an audio URL, downloads the two streams and optional subtitles in
        /// parallel and merges them with ffmpeg. Otherwise it downloads one stream, straight to
        /// targetPath or to a temp file when WebM must become MP4. It then arranges subtitles and
        /// raises completion only if reportProgress is true. Any error is thrown to the caller
        /// after state and events have been updated.
        /// </summary>
        private async Task<Exception> downloadVideoAudio(bool reportProgress = true)
        {
            _cancelled = false;
            Exception exception = null;
            
            // Reusing Info.partialFile lets an interrupted download resume at
            // Info.currentPosition.
            var videoTmpPath = Info.partialFile == null ? Utils.GetUniqueFileName(MP4) : Info.partialFile;
            Info.partialFile = videoTmpPath;

            var fileName = Path.GetFileNameWithoutExtension(Info.targetPath);

            // subtitlePath is a folder next to the target, named after it without the extension: a
            // target Music\Song.mp4 gives Music\Song.
            Info.subtitlePath = Path.Combine(Path.GetDirectoryName(Info.targetPath),fileName);

            // Both URLs are needed for the split path; when findBestFormats dropped the separate
            // audio because the video has its own, the single-stream branch runs.
            if (_videoURL != null && _audioURL != null)
            {
                var audioTmpPath = Info.audioPartialFile == null ? Utils.GetUniqueFileName(M4A) : Info.audioPartialFile;
                
                Info.audioPartialFile = audioTmpPath;

                initializeDownloaders();

                this._videoDownloader.DownloadProgressChanged += videoDownloadProgressChanged;
                this._audioDownloader.DownloadProgressChanged += audioDownloadProgressChanged;

                if (_subtitleDownloader != null)
                {
                    this._subtitleDownloader.DownloadProgressChanged += _subtitleDownloader_DownloadProgressChanged;
                }

                try
                {
                    // The DL downloaders take the page URL; HttpDownloader takes the direct stream
                    // URL.
                    string tempVideoURL = UseYouTubeVideoDownloader ? Info.url : _videoURL;
                    string tempAudioURL = UseYouTubeAudioDownloader ? Info.url : _audioURL;

                    List<Task> taskList = new List<Task>()
                    {
                        _videoDownloader.DownloadFileTaskAsync(Info.currentPosition, tempVideoURL, _videoFmt, videoTmpPath, IsVerbose),
						_audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, tempAudioURL, _audioFmt, audioTmpPath, IsVerbose)
                    };

                    if (_subtitleDownloader != null)
                    {
                        taskList.Add(_subtitleDownloader.StartDownloadSubtitles(Info.url,Info.subtitlePath));
                    }

                    // Task.WhenAll waits for all the tasks even if one fails, then throws that
                    // task's exception here.
                    await Task.WhenAll(taskList);
                    if (this.State != DownloadState.Pending)
                    {
                        setState(DownloadState.DownloadFinished);
                    }
                }
                catch (Exception ex)
                {
                    // we can lost connection and recieve socket special (01001) exception
                    //  we ignore this when we are processing `CancelAsync`
                    if (!(_videoDownloader.isCanceled || _audioDownloader.isCanceled) || (_videoDownloader.isNetworkHung() || _audioDownloader.isNetworkHung()))
                    {
                        // Errors count unless a cancel is under way on either downloader; a hung
                        // network counts even during a cancel. A DownloaderException marks the
                        // download failed and any other exception a lost connection.
                        exception = processException(ex, _videoDownloader, _audioDownloader);
                        setState(exception is DownloadVideo.DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                    }
                }
                _videoDownloader.Dispose();
                _audioDownloader.Dispose();
                // A download set to Pending returns before merging and keeps both partial files
                // for a later resume.
                if (this.State == DownloadState.Pending)
                    return exception;
                if (exception == null)
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    setState(DownloadState.Merging);
                    // A failed merge becomes the merge-failure exception, which startDownloader
                    // maps to MergeFailed, unless the grabber was cancelled, for example when
                    // Cancel killed ffmpeg.
                    if (!mergeVideoAndAudio(videoTmpPath, audioTmpPath))
                    {
                        if(!_cancelled)
                            exception = new Exception(Properties.Strings.errVideoAudioMergeFailed);
                    }
                }
                // The temporary streams are deleted once the merge succeeded (with subtitles the
                // state stays Merging until the subtitle folder is arranged).
                if (Info.grabber.State == DownloadState.Finished || (DownloadSubtitles && Info.grabber.State == DownloadState.Merging && exception == null))
                {
                    FileUtils.safeDelete(videoTmpPath, false, false);
                    FileUtils.safeDelete(audioTmpPath, false, false);
                }
            }
            else
            {
                // Single-stream path: the video URL, or the audio URL when there is no video, is
                // downloaded as one file.
                _videoDownloader = UseYouTubeVideoDownloader ? (DownloadVideo.IDownloader)new DownloadVideo.DLVideoDownloader(Info) : new DownloadVideo.HttpDownloader(Info, _videoURL, true, _chunkSize);
                this._videoDownloader.DownloadProgressChanged += videoDownloadProgressChanged;
                _videoDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;
                
                if (DownloadSubtitles)
                {
                    _subtitleDownloader = new DownloadVideo.DLVideoDownloader(Info);
                    this._subtitleDownloader.DownloadProgressChanged += _subtitleDownloader_DownloadProgressChanged;
                }

                try
                {
                    var tempVideoURL = UseYouTubeVideoDownloader ? Info.url : _videoURL;
                    var fmt = _videoFmt;
                    // With no video URL the audio URL and audio format id are used, so an
                    // audio-only entry can still be saved through the video downloader.
                    if (_videoURL == null)
                    {
                        tempVideoURL = UseYouTubeVideoDownloader ? Info.url : _audioURL;
                        fmt = _audioFmt;
                    }

                    // partialFile points at the file actually being written, the temp file for a
                    // WebM-to-MP4 conversion and the target otherwise, so a resume appends to the
                    // right file.
                    Info.partialFile = ((_vidExt == WEBM) && (_convertOptions == ConvertOptions.ConvertToMp4)) ? videoTmpPath : Info.targetPath;

                    List<Task> taskList = new List<Task>()
                    {
                        _videoDownloader.DownloadFileTaskAsync(Info.currentPosition,  tempVideoURL, fmt,
                        ((_vidExt == WEBM) && (_convertOptions == ConvertOptions.ConvertToMp4) ? videoTmpPath : Info.targetPath),
                        IsVerbose)
                    };

                    if (DownloadSubtitles)
                    {
                        taskList.Add(_subtitleDownloader.StartDownloadSubtitles(Info.url, Info.subtitlePath));
                    }

                    await Task.WhenAll(taskList);
                }
                catch (Exception ex)
                {
                    // Only the video downloader ran in this branch; processException accepts a
                    // null or earlier audio downloader.
                    if (!_videoDownloader.isCanceled || _videoDownloader.isNetworkHung())
                    {
                        exception = processException(ex, _videoDownloader, _audioDownloader);
                        setState(exception is DownloadVideo.DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                    }
                }
                _videoDownloader.Dispose();

                // Only a WebM stream with ConvertToMp4 is post-processed: mergeVideoAndAudio with
                // no audio path re-encodes it into an MP4 at targetPath.
                if ((exception == null) && ((_vidExt == WEBM) && (_convertOptions == ConvertOptions.ConvertToMp4)))
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    if (this.State == DownloadState.Pending)
                        return exception;
                    //All progress is send - no need to send it again
                    setState(DownloadState.Merging);
                    if (!mergeVideoAndAudio(videoTmpPath, null))
                    {
                        if (!_cancelled)
                            exception = new Exception(Properties.Strings.errVideoAudioMergeFailed);
                    }
                    // The temp WebM is deleted whether the conversion succeeded or not.
                    FileUtils.safeDelete(videoTmpPath, false, false);
                }
            }
            // A pending download leaves subtitles and completion for the next run.
            if (this.State == DownloadState.Pending)
                return exception;

            // Each .vtt file in the subtitle folder is converted to .srt, then the media file is
            // moved into that folder and targetPath follows it. When no subtitles arrived the
            // empty folder is removed. Errors here are only logged and do not fail the download.
            if (DownloadSubtitles)
            {
                try
                {
                    string newTargetPath = Path.GetFileName(Info.targetPath);
                    // Directory.GetFiles throws when the folder does not exist; the catch below
                    // logs it.
                    string[] files = Directory.GetFiles(Info.subtitlePath, "*.vtt");
                    if (files != null && files.Length > 0)
                    {
                        foreach (var item in files)
                        {
                            convertSubtitleToSRTFormat(item);
                        }
                        var newFileName = Path.Combine(Info.subtitlePath, newTargetPath);

                        // The media file joins its subtitles: Music\Song.mp4 becomes
                        // Music\Song\Song.mp4, and Finished is set here because mergeVideoAndAudio
                        // leaves that to this step when subtitles are on.
                        Utils.moveFile(Info.targetPath, newFileName);
                        Info.targetPath = newFileName;

                        setState(DownloadState.Finished);
                    }
                    else
                    {
                        // Directory.Delete without the recursive flag throws if the folder is not
                        // empty; the catch logs that case.
                        Directory.Delete(Info.subtitlePath);
                    }

                }
                catch (Exception ex)
                {
                    Logging.LOG(String.Format("Could not create/move/delete files for specified directory - Reason: {0}", ex));
                }
            }

            // Audio extraction calls this with reportProgress false and raises completion itself
            // after extracting.
            if (reportProgress && this.State != DownloadState.Pending)
                downloadCompleted(exception);
            if (exception != null)
                throw exception;

            return exception;
        }

        /// <summary>
        /// Every progress handler reports the sum of all three streams; for example video 3 of 10
        /// MB and audio 1 of 2 MB give 4 of 12 MB.
        /// </summary>
        private void _subtitleDownloader_DownloadProgressChanged(long received, long total)
        {
            _subtitleReceived = received;
            _subtitleTotal = total;
            downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }

        private void audioDownloadProgressChanged(long received, long total)
        {
            // A report of 0 received keeps the previous value, so the total does not drop to zero
            // when a downloader reports 0, while a new total is still taken.
            this._audioReceived = (received == 0 ? this._audioReceived : received);
            this._audioTotal = total;
            downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }

        private void videoDownloadProgressChanged(long received, long total)
        {
            this._videoReceived = (received == 0 ? this._videoReceived : received);
            this._videoTotal = total;
            downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }

        /// <summary>
        /// Runs ffmpeg to write an .srt next to the given .vtt, then renames it by replacing
        /// "subtitle" in its path with the target's base name. The source .vtt is deleted in the
        /// finally block even when ffmpeg fails.
        /// </summary>
        private void convertSubtitleToSRTFormat(string subtitlePath)
        {
            var ffmpegInstallLocation = Utils.getInstallLocation();
            string convertedFileName = Path.GetFileNameWithoutExtension(subtitlePath) + ".srt";
            string newSubtitlePath = Path.Combine(Path.GetDirectoryName(subtitlePath),convertedFileName );
            try
            {
                using (Process process = new Process
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Utils.findProgram("ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = ffmpegInstallLocation
                    }
                }
                    )
                {
                    _subtitleProcess = process;
                    // -y overwrites an existing output, the file: prefix makes ffmpeg read and
                    // write the paths as plain files, and -f srt forces the output format.
                    _subtitleProcess.StartInfo.Arguments = $" -y -loglevel \"repeat+info\" -i file:{Helpers.quote(subtitlePath)} -f srt file:{Helpers.quote(newSubtitlePath)}";
                    _subtitleProcess.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    _subtitleProcess.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _subtitleProcess.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _subtitleProcess.BeginOutputReadLine();
                    _subtitleProcess.BeginErrorReadLine();
                    _subtitleProcess.WaitForExit();
                    _subtitleProcess = null;

                    // Replace acts on the whole path string, so every occurrence of "subtitle" is
                    // replaced, including any in folder names.
                    Utils.moveFile(newSubtitlePath, newSubtitlePath.Replace("subtitle", Path.GetFileNameWithoutExtension(Info.targetFileName)));
                }
            }
            catch (Exception ex)
            {
                Logging.LOG("Failed to start ffmpeg: " + ex.Message);
            }
            finally
            {
                // The .vtt is deleted here, after the conversion attempt and on every path.
                FileUtils.safeDelete(subtitlePath, false, false);
            }
        }

        /// <summary>
        /// Builds ffmpeg arguments from the container, the convert option, the quality and the
        /// audio codec, runs ffmpeg into targetPath and reports progress through processLine. On
        /// success it reads the output size into TotalBytes and sets Finished unless subtitles
        /// still have to be arranged. Returns true only on ffmpeg exit code 0; a failure logs
        /// ffmpeg's output.
        /// </summary>
        private bool mergeVideoAndAudio(string videoPath, string audioPath)
        {
            bool mergeSuccess = false;
            var path = Utils.getInstallLocation();
            try
            {
                using (Process mergeProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Utils.findProgram("ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = path
                    }
                }
                ) // Final Freeze on disposing.
                {
                    // Stored in the field so Cancel can kill the merge; it is set back to null
                    // after exit and again at the end of the method.
                    _mergeProcess = mergeProcess;
                    //webm format is only supported by Firefox, Opera and Chrome browsers
                    //https://stackoverflow.com/a/23334340
                    if (this._vidExt == WEBM)
                    {
                        // ConvertToMp4 re-encodes WebM video to mpeg4 and the audio to AAC with
                        // loudness normalisation and drops subtitle streams. A null audioPath
                        // gives a single-input command, as used by the single-stream WebM
                        // conversion.
                        if (_convertOptions == ConvertOptions.ConvertToMp4)
                        {
                            if (audioPath == null)
                                mergeProcess.StartInfo.Arguments = String.Format("-i {0} -y -c:v mpeg4 -c:a aac -filter:a loudnorm -sn -strict -2 {1}", Helpers.quote(videoPath), Helpers.quote(Info.targetPath));
                            else
                                mergeProcess.StartInfo.Arguments = String.Format("-i {0} -y -i {1} -c:v mpeg4 -c:a aac -filter:a loudnorm -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                        }
                        else
                        {
                            // Below this quality value the target is renamed to .mp4 while the
                            // video stream is still copied; prepareTargetName does not search for
                            // a free name here because the item is already parsed.
                            if ((int)_quality < 2304)
                            {
                                prepareTargetName(Path.GetDirectoryName(Info.targetPath), ".mp4");
                            }

                            // WebM without conversion copies the video and encodes the audio with
                            // vorbis; this path assumes a separate audio file.
                            mergeProcess.StartInfo.Arguments = String.Format("-i {0} -i {1} -y -c:v copy -c:a vorbis -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                        }
                    }

                    // Only non-WebM containers get here with empty arguments: the video is copied
                    // and the audio codec is chosen below.
                    if (String.IsNullOrEmpty(_mergeProcess.StartInfo.Arguments))
                    {
                        var opts = "-y -i {0} -i {1} -c:v copy -c:a ";
                        var param = "vorbis";

                        //
                        // On a lower quality we have a chance that we are able to download m4a (aac) separately
                        if ((int)_quality < 2304 && (this._audioCodec == "opus" || this._audioCodec == "vorbis"))
                        {
                            // Example: quality below 2304 with an opus or vorbis track gives "-c:a
                            // aac".
                            param = AAC;
                        }
                        else if (_vidExt == MP4)
                        {
                            //
                            // https://trac.ffmpeg.org/wiki/Encode/AAC
                            if (this._audioCodec == "opus")
                            {
                                // In an mp4 container an opus track is encoded with vorbis plus
                                // loudness normalisation.
                                param = "vorbis -filter:a loudnorm"; // https://trac.ffmpeg.org/wiki/AudioVolume
                            }
                            else if(this._audioCodec.StartsWith("mp4a") || this._audioCodec.StartsWith(M4A))
                            {
                                // An mp4a or m4a track in an mp4 container is copied unchanged, as
                                // is, for example, an "mp4a.40.2" track at any quality.
                                param = "copy";
                            }
                        }

                        // Every other combination keeps the vorbis default; the three placeholders
                        // are the video, audio and target paths.
                        opts += param + " -sn -strict -2 {2}";

                        mergeProcess.StartInfo.Arguments = string.Format(opts, Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                    }
                    Logging.LOGEXT("Choosed ext: " + _vidExt + ", used arguments: " + _mergeProcess.StartInfo.Arguments);

                    // Prepare the conversion executable
                    _mergeProcess.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    _mergeProcess.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _mergeProcess.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _mergeProcess.BeginOutputReadLine();
                    _mergeProcess.BeginErrorReadLine();
                    _mergeProcess.WaitForExit();
                    // The null-conditional returns null, not 0, when the field has been cleared,
                    // so that case counts as a failure.
                    mergeSuccess = (_mergeProcess?.ExitCode == 0);

                    _mergeProcess = null;
                    // The target name stays reserved until ffmpeg has finished writing it.
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    // An error reading the size is ignored, so mergeSuccess stays true even if
                    // TotalBytes and the state are not updated.
                    if (mergeSuccess)
                    {
                        try
                        {
                            using (var fs = File.OpenRead(Info.targetPath))
                            {
                                TotalBytes = fs.Length;
                                fs.Close();
                            }
                            // With subtitles the state stays Merging; downloadVideoAudio sets
                            // Finished after moving the file into the subtitle folder.
                            if (!DownloadSubtitles)
                            {
                                setState(DownloadState.Finished);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // The collected stdout and stderr are logged only when the merge fails.
                        Logging.LOG(String.Format("Merging failed: {0}", output));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LOG("Failed to start ffmpeg: " + ex.Message);
            }
            // Also cleared after an exception, so Cancel never kills a process that has already
            // been disposed.
            _mergeProcess = null;
            return mergeSuccess;
        }

        /// <summary>
        /// Reads one ffmpeg output line: "Duration:" lines set the total length, and "frame="
        /// progress lines after that give the size written and the percentage through
        /// MergeInProgress. Each line is logged, and lines that fail to parse are ignored.
        /// </summary>
        private void processLine(string line, ref TimeSpan duration)
        {
            if (!String.IsNullOrEmpty(line))
            {
                line = line.Trim();
                Logging.LOGEXT(line);
                try
                {
                    // Lines are trimmed first, so indented "Duration: 00:03:25.12, start: ..."
                    // lines match; the text between index 10 and the first comma is parsed as a
                    // TimeSpan.
                    if (line.StartsWith("Duration: "))
                    {
                        int ix = line.IndexOf(",", 10);
                        var d = TimeSpan.Parse(line.Substring(10, ix - 10));
                        // With two inputs ffmpeg prints two durations, and the longer one is kept
                        // as the 100 % mark.
                        if (d > duration)
                            duration = d;
                    }
                    else if (duration.TotalMilliseconds > 0)
                    {
                        // Progress is ignored until a duration is known, which avoids dividing by
                        // zero.
                        if (line.StartsWith("frame="))
                        {
                            // Without a size field the reported bytes fall back to the sum of the
                            // video and audio totals.
                            var bytes = _videoTotal + _audioTotal;
                            var ix = line.IndexOf("size=");
                            if (ix > 0)
                            {
                                var ix2 = line.IndexOf("kb", StringComparison.InvariantCultureIgnoreCase);
                                if (ix2 > 0)
                                {
                                    // "size=    2048kB" gives 2048, which becomes 2048 * 1024 =
                                    // 2,097,152 bytes; the "kb" search ignores case so it also
                                    // matches "kB".
                                    string size = line.Substring(ix + 5, ix2 - ix - 5).Trim();
                                    int kb = 0;
                                    if (Int32.TryParse(size, out kb))
                                        bytes = kb * 1024L;
                                }
                            }

                            // Send completion
                            ix = line.IndexOf("time=");
                            // The time value runs to the next space; "time=00:01:00.00" against a
                            // duration of 00:03:25.12 gives 100 * 60000 / 205120 ≈ 29.3 %.
                            if (ix > 0)
                            {
                                var ix2 = line.IndexOf(' ', ix + 5);
                                if (ix2 > 0)
                                {
                                    TimeSpan currTime = TimeSpan.Parse(line.Substring(ix + 5, ix2 - ix - 5));
                                    double v = 100 * currTime.TotalMilliseconds / duration.TotalMilliseconds;
                                    if (MergeInProgress != null)
                                        MergeInProgress(this, Info, _uiItem, v , bytes);
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Always stops both timers and signals the parse event. Finished and DownloadCompleted
        /// only follow when nothing was cancelled and no error was passed in.
        /// </summary>
        private void downloadCompleted(Exception ex = null)
        {
            _throttleTimer.Stop();
            _calcEstimatedTimer.Stop();
            _parseEvent.Set();
            if (_cancelled || ex != null)
                return;
            setState(DownloadState.Finished);
            if (DownloadCompleted != null)
                DownloadCompleted(Info, this._uiItem, this);
        }

        private void downloadProgress()
        {
            if (DownloadInProgress != null)
                DownloadInProgress(Info, this._uiItem);
        }

        /// <summary>
        /// Completion handler in the shape of an AsyncCompletedEventHandler; it ignores its
        /// arguments and calls downloadCompleted.
        /// </summary>
        private void merger_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            downloadCompleted();
        }

        /// <summary>
        /// Clears the results of any earlier parse, gets the JSON metadata through
        /// Helpers.getMediaInfo, and either expands a playlist or picks formats for a single entry.
        /// The out exception is a prepared "not found" error even when no exception occurs, so
        /// callers should read it only on failure. A thrown exception queues the item as pending
        /// and returns AnalyzingFailed.
        /// </summary>
        public DownloadState getMediaInfo(out Exception ex, FormatOutput fmtChosen = FormatOutput.Original)
        {
            Info.thumbnailUrl = null;
            // All URLs and format ids are cleared, so a format left over from an earlier parse
            // cannot be mixed with new metadata.
            _videoURL = _audioURL = _videoFmt = _audioFmt = null;
            _videoProtocol = Protocols.http;
            _audioProtocol = Protocols.http;
            ex = new Exception(IsVideo ? Properties.Strings.videoNotFound : Properties.Strings.audioNotFound);
            _vidExt = "";
            try
            {
                IDictionary<string, object> json;
                DownloadState state = Helpers.getMediaInfo(ref _infoProcess, Info.url, !Info.isItemInPlaylist, false, out json);
                // Helpers.getMediaInfo returns Analyzing when JSON was obtained; any other state
                // is passed up, for example ConnectionFailed, which mainLoop queues for a retry.
                if (state != DownloadState.Analyzing)
                    return state;

                Info.info = json;
                // Items already inside a playlist are never checked for being a playlist
                // themselves.
                if (!Info.isItemInPlaylist)
                {
                    string type = Helpers.getString(json, "_type");
                    if (String.Equals("playlist", type, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var url = Helpers.getString(json, "webpage_url");
                        Info.url = url;
                        // A playlist with entries is finished here without choosing formats; one
                        // without an entries array falls through to parseVideoInfo with its page
                        // URL.
                        if (parsePlaylistInfo())
                            return DownloadState.Analyzed;
                    }
                    Logging.LOGEXT("Choosed ext: " + Info.title + ", used arguments: " + Info.url);
                }
                return parseVideoInfo(Info.info, Helpers.getFormatTypeStr(fmtChosen));
            }
            catch (Exception e)
            {
                // Replaces the prepared "not found" error with the real cause.
                ex = e;
                PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(Info, this.targetPath));
                setState(DownloadState.AnalyzingFailed);
                return DownloadState.AnalyzingFailed;
            }
        }

        private bool parsePlaylistInfo()
        {
            Info.title = Helpers.getString(Info.info, "title");
            // Entries are expected as an object array; anything else is treated as no entries.
            object[] entries = Info.info["entries"] as object[];
            if (entries == null)
            {
                //There is no playlist entries, but we have the url so decide later
                Info.isParsed = true;
                return false;
            }
            // An empty extension makes prepareTargetName pick a free folder name from the title
            // for the playlist's items.
            prepareTargetName(DownloadPath, "");
            Info.items = new List<MediaInfo>();

            // The playlist URL's scheme, host, path and query are used to build a page URL for
            // entries that give only an id.
            Uri src = new Uri(Info.url);
            var srcArgs = HttpUtility.ParseQueryString(src.Query);

            foreach (var i in entries)
            {
                var item = i as IDictionary<string, object>;
                if (item == null)
                    continue;

                // Entries whose ie_key is "YoutubePlayList" are skipped, so nested playlists are
                // not expanded.
                if (!"YoutubePlayList".Equals(Helpers.getString(item, "ie_key"), StringComparison.InvariantCultureIgnoreCase))
                {
                    MediaInfo m = new MediaInfo() { parent = Info };

                    var url = Helpers.getString(item, "url");
                    if (url != null)
                    {
                        try
                        {
                            // new Uri throws for a relative or bare-id string, so only an absolute
                            // URL is taken as is; anything else is handed to prepareVideoUrl as an
                            // id.
                            new Uri(url);
                            m.url = url;
                        }
                        catch
                        {
                        }
                    }
                    // Entries that end up without a URL are logged but not added to Info.items; no
                    // grabbers are created here.
                    if (m.url == null)
                        prepareVideoUrl(src, srcArgs, m, Helpers.getString(item, "url"));
                    if (m.url != null)
                        Info.items.Add(m);
                    Logging.LOGEXT("+++ list item " + m.url);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds an item URL from the playlist page by setting the "v" argument to the id and
        /// joining all query arguments again. Example: a query of list=X with id abc gives the same
        /// scheme, host and path with ?list=X&amp;v=abc. Empty ids are skipped.
        /// </summary>
        private void prepareVideoUrl(Uri baseUri, NameValueCollection args, MediaInfo item, string id)
        {
            if (String.IsNullOrEmpty(id))
                return;
            // The collection is shared by all entries of one playlist, so each call overwrites the
            // "v" value left by the previous entry.
            args["v"] = id;

            string query = null;
            foreach (string key in args.Keys)
            {
                if (query == null) query = "?";
                else query += "&";
                query += key + "=" + args[key];
            }
            // Values are joined as stored in the collection, without encoding them again.
            item.url = baseUri.Scheme + "://" + baseUri.Host + baseUri.AbsolutePath + query;
        }

        /// <summary>
        /// Fallback when no usable format was found: the entry's own "url" becomes the video or
        /// audio URL and its size is found with Helpers.contentSize. A missing "url" throws, and
        /// parseVideoInfo's catch then uses webpage_url.
        /// </summary>
        private void extractUrlAndSizeFromJson(IDictionary<string, object> json)
        {
            if (IsVideo)
            {
                this._videoURL = (string)json["url"];
                Info.fullSize += Helpers.contentSize(this._videoURL);
            }
            else
            {
                this._audioURL = (string)json["url"];
                Info.fullSize += Helpers.contentSize(this._audioURL);
            }
        }
        /// <summary>
        /// Fills Info and the URL, protocol, format-id and extension fields from one entry's JSON,
        /// picking formats with findMatchingAudioFormats for audio or findBestFormats for video.
        /// Returns AnalyzingFailed without a URL, title or extension; otherwise chooses the target
        /// extension and reserves the target name.
        /// </summary>
        public DownloadState parseVideoInfo(IDictionary<string, object> json, string fmtChosen = null)
        {
            _vidExt = Helpers.getString(json, "ext").ToLower();

            Info.duration = TimeSpan.FromSeconds(Helpers.getInt(json, "duration"));
            Info.fullSize = 0;
            // Language
            Info.language = Helpers.getString(json, "language");
            // An empty language becomes null, so the +5 language bonus in format scoring only
            // applies to a real language.
            if (Info.language == "") Info.language = null; // Normalize

            try
            {
                // Formats
                IDictionary<string, object> videoFormat = null, audioFormat = null;
                // Entries without a formats list, and lists where nothing matched, use the entry's
                // top-level url.
                if (json.ContainsKey("formats"))
                {
                    var formats = (IList<object>)json["formats"];
                    if (!IsVideo)
                    {
                        findMatchingAudioFormats(formats, out audioFormat, fmtChosen);
                    }
                    else
                    {
                        findBestFormats(_quality, formats, out videoFormat, out audioFormat);
                    }
                    // This fallback runs only when neither a video nor an audio format was chosen.
                    if (videoFormat == null && audioFormat == null)
                        extractUrlAndSizeFromJson(json);
                }
                else
                {
                    extractUrlAndSizeFromJson(json);
                }
                if (videoFormat != null)
                {
                    _vidExt = Helpers.getString(videoFormat, "ext").ToLower();
                    Enum.TryParse<Protocols>(Helpers.getString(videoFormat, "protocol"), out _videoProtocol);
                    this._videoURL = Helpers.getString(videoFormat, "url");

                    // Sizes are only counted for direct HTTP streams; "filesize" 0 means unknown,
                    // and the URL is then asked for its content length. Segmented streams add
                    // nothing to fullSize.
                    if (_videoProtocol == Protocols.http || _videoProtocol == Protocols.https)
                    {
                        var size = Helpers.getInt(videoFormat, "filesize");
                        if (size == 0)
                            Info.fullSize += Helpers.contentSize(this._videoURL);
                        else
                            Info.fullSize += size;
                    }
                    _videoFmt = Helpers.getString(videoFormat, "format_id");
                    // The cast expects an int; any failure in this block goes to the catch below.
                    if (videoFormat.ContainsKey("downloader_options"))
                    {
                        var downloaderOptions = videoFormat["downloader_options"] as IDictionary<string, object>;
                        _chunkSize = (int)downloaderOptions["http_chunk_size"];
                    }
                }
                if (audioFormat != null)
                {
                    // Kept from an earlier parse when already set.
                    if (string.IsNullOrEmpty(_audioExt))
                    {
                        _audioExt = Helpers.getString(audioFormat, "ext").ToLower();
                    }
                    // Unlike the video format, the audio codec is recorded; mergeVideoAndAudio
                    // uses it to choose the audio option.
                    Enum.TryParse<Protocols>(Helpers.getString(audioFormat, "protocol"), out _audioProtocol);
                    this._audioCodec = ((Helpers.getString(audioFormat, "acodec")) ?? "").ToLower();
                    this._audioURL = Helpers.getString(audioFormat, "url");
                    if (_audioProtocol == Protocols.http || _audioProtocol == Protocols.https)
                    {
                        var size = Helpers.getInt(audioFormat, "filesize");
                        if (size == 0)
                            Info.fullSize += Helpers.contentSize(this._audioURL);
                        else
                            Info.fullSize += size;
                    }
                    _audioFmt = Helpers.getString(audioFormat, "format_id");
                    if (audioFormat.ContainsKey("downloader_options"))
                    {
                        var downloaderOptions = audioFormat["downloader_options"] as IDictionary<string, object>;
                        _chunkSize = (int)downloaderOptions["http_chunk_size"];
                    }
                }

            }
            catch
            {
                // Any error while reading formats falls back to the page URL as the video URL.
                this._videoURL = Helpers.getString(json, "webpage_url");
            }
            Info.title = Helpers.getString(json, "title");
            Info.thumbnailUrl = Helpers.getString(json, "thumbnail");
            // Parsing fails without any stream URL, title or container extension.
            if (string.IsNullOrEmpty(_videoURL) && string.IsNullOrEmpty(_audioURL))
            {
                return DownloadState.AnalyzingFailed;
            }

            // _vidExt must be set even for audio items, because it comes from the entry's "ext".
            if (string.IsNullOrEmpty(Info.title) || string.IsNullOrEmpty(_vidExt))
            {
                return DownloadState.AnalyzingFailed;
            }

            // Video targets use .mp4 unless WebM is kept without a conversion option; for example
            // WebM with no option stays .webm. Audio uses _audioExt. A null _audioExt leaves "."
            // alone, which becomes .m4a when a video URL exists and .mp3 otherwise.
            string ext = "." + (IsVideo ? _vidExt : _audioExt);
            if (_videoURL != null)
            {
                if (IsVideo)
                {
                    // Every non-WebM container is named .mp4, as are WebM streams with
                    // ConvertToMp4 or PreferMp4.
                    if ((_vidExt != WEBM || _convertOptions == ConvertOptions.ConvertToMp4 || _convertOptions == ConvertOptions.PreferMp4))
                    {
                        ext = ".mp4";
                    }
                }
                else if (ext == ".")
                {
                    ext = ".m4a";
                }
            }
            // Reached only when _audioExt is empty and there is no video URL.
            if (ext == ".")
                ext = ".mp3";
            // Prepare file name based on case insensitive match or return local file name
            prepareTargetName(DownloadPath, ext, Info.IsPartial);
            return DownloadState.Analyzed;
        }

        /// <summary>
        /// Builds Info.targetFileName from the title without characters that are invalid in file
        /// names, adds fileExt and combines it with downloadPath. Unless the item is partial or
        /// already parsed, it then finds and reserves a free name; an empty fileExt selects the
        /// folder branch for playlists.
        /// </summary>
        internal void prepareTargetName(string downloadPath, string fileExt, bool isPartial = false)
        {
            string title = Info.title ?? "";
            // Invalid characters are removed, not replaced: the title "A/B: C" with ".mp3" gives
            // "AB C.mp3".
            Info.targetFileName = string.Join("", title.Split(Path.GetInvalidFileNameChars())) + fileExt;
            Info.targetPath = Path.Combine(downloadPath, Info.targetFileName);
            // A partial download keeps the exact name it was written under, so resuming appends to
            // the same file.
            if (isPartial)
                return;
            string sourceName = Path.GetFileNameWithoutExtension(Info.targetFileName);
            if (!string.IsNullOrEmpty(fileExt))
            {
                // No unique file name for parsing
                if (!Info.isParsed)
                {
                    // File exist - rename
                    var targetDir = Path.Combine(downloadPath, sourceName);
                    int ix = 1;
                    // A name counts as taken if the file exists, if another grabber has reserved
                    // it, or, for items not in a playlist, if a folder with the same base name
                    // exists, since subtitles go into such a folder. Example: "Song.mp3" taken
                    // gives "Song (1).mp3", then "Song (2).mp3".
                    // Grabbers of a playlist reserve names at the same time, so the check and the
                    // reservation are one step under the list's lock.
                    lock (_usedFileNames)
                    {
                        // Each attempt rebuilds both the file path and the folder path from
                        // sourceName with the next number, so the folder check always matches the
                        // candidate file.
                        while (File.Exists(Info.targetPath) || (!Info.isItemInPlaylist && Directory.Exists(targetDir)) || _usedFileNames.Contains(Info.targetPath.ToLower()))
                        {
                            var name = string.Format("{0} ({1}){2}", sourceName, ix, fileExt);
                            Info.targetPath = Path.Combine(downloadPath, name);
                            targetDir = Path.Combine(downloadPath, Path.GetFileNameWithoutExtension(Info.targetPath));
                            ++ix;
                        }
                        Info.targetFileName = Path.GetFileName(Info.targetPath);
                        _usedFileNames.Add(Info.targetPath.ToLower());
                    }
                }
            }
            else
            {
                // Directory name
                int ix = 1;
                // The folder branch only checks folders that exist on disk, then reserves the
                // chosen path; "Album" taken gives "Album (1)", then "Album (2)".
                while (Directory.Exists(Info.targetPath))
                {
                    var name = string.Format("{0} ({1})", sourceName, ix);
                    Info.targetPath = Path.Combine(downloadPath, name);
                    ++ix;
                }
                Info.targetFileName = Path.GetFileName(Info.targetPath);
                // Reserved until updateItemsProperties sees every item finished.
                lock (_usedFileNames)
                    _usedFileNames.Add(Info.targetPath.ToLower());
            }
        }

        /// <summary>
        /// Scores each format that has audio and a supported protocol and keeps the highest score
        /// in audioFormat, together with its abr in _audioBitrate. A format whose extension matches
        /// frmtChosen gets 2,000,000 plus its abr; otherwise its abr, plus 1,020,000 for m4a or
        /// 100,000 for mp4. Example: webm at 160 scores 160, m4a at 128 scores 1,020,128, and mp3
        /// at 128 with frmtChosen "mp3" scores 2,000,128.
        /// </summary>
        public void findMatchingAudioFormats(IList<object> formats, out IDictionary<string, object> audioFormat, string frmtChosen)
        {
            int ratio = 0;
            audioFormat = null;
            foreach (var j in formats)
            {
                var frmt = j as IDictionary<string, object>;
                if (frmt == null) continue;
                // Formats with acodec "none" are video-only and never chosen as audio.
                if (Helpers.getString(frmt, "acodec") == "none") continue;

                var protocol = Helpers.getString(frmt, "protocol").ToLower();
                // Protocols are compared lowercased with the enum names, so any protocol outside
                // the four is skipped.
                if (!Enum.GetNames(typeof(Protocols)).Contains(protocol))
                {
                    continue;//skip not supported formats like  'ism'
                }

                int currRatio = 0;
                var ext = Helpers.getString(frmt, "ext");
                var abr = Helpers.getInt(frmt, "abr");
                // A frmtChosen that is null never matches, so the default ranking decides.
                if (frmtChosen != null && String.Equals(ext, frmtChosen, StringComparison.OrdinalIgnoreCase))
                {
                    currRatio += 2000000;
                    currRatio += abr;
                }
                else
                {
                    // m4a ranks above mp4 and both above anything else, whatever the bitrate; abr
                    // only breaks ties inside a group.
                    currRatio += abr;
                    if (ext == M4A)
                        currRatio += 1020000;
                    if (ext == MP4)
                        currRatio += 100000;
                }

                // The +5 language bonus only breaks ties between formats with the same score.
                if (Info.language != null)
                {
                    if (Info.language == Helpers.getString(frmt, "language"))
                        currRatio += 5;
                }

                // Strictly greater wins, so on equal scores the earlier format stays, and a format
                // scoring 0 is never chosen.
                if (ratio < currRatio)
                {
                    audioFormat = frmt;
                    ratio = currRatio;
                    _audioBitrate = abr;
                }
            }
        }

        /// <summary>
        /// Ranks every format with a supported protocol that is not AV1: video formats, with a
        /// vcodec, and audio formats separately. Container bonuses, a height penalty against the
        /// target quality, fps, abr and language are added up. With ConvertToMp4 WebM is skipped,
        /// and a second pass allows it when no video was found. A separate audio choice is dropped
        /// when the chosen video already carries audio.
        /// </summary>
        private void findBestFormats(VideoQuality qual, IList<object> formats, out IDictionary<string, object> videoFormat, out IDictionary<string, object> audioFormat, bool secondAttempt = false)
        {
            videoFormat = null;
            audioFormat = null;
            IDictionary<string, object> audioBestQuality = null;
            int q = (int)qual;

            int vRatio = int.MinValue, aRatio = int.MinValue;

            foreach (var j in formats)
            {

                var format = j as IDictionary<string, object>;
                if (format == null) continue;
                logFormat("+++ Found format:", format);
                var protocol = Helpers.getString(format, "protocol").ToLower();
                // Unsupported protocols are skipped before the codecs are read.
                if (!Enum.GetNames(typeof(Protocols)).Contains(protocol))
                {
                    continue;//skip not supported formats like  'ism'
                }
                var ext = Helpers.getString(format, "ext");
                var acodec = (Helpers.getString(format, "acodec") ?? "").ToLower();
                var vcodec = (Helpers.getString(format, "vcodec") ?? "").ToLower();

                // AV1 video is excluded by its codec prefix.
                if (vcodec.StartsWith("av01") || vcodec.StartsWith("av1"))
                { 
                    continue;// AV1 video codec is not supported
                }

                int h = Helpers.getInt(format, "height");
                int abr = Helpers.getInt(format, "abr");
                int fps = Helpers.getInt(format, "fps");

                ext = ext.ToLower();
                var thisRatio = 0;

                // WebM gets 1,000,000 points, plus 200 at VideoQualityMax; MP4 gets 1,000,100, so
                // at equal height MP4 leads by 100 unless maximum quality is asked for.
                if (ext == WEBM)
                {
                    // The second pass sets secondAttempt, which stops WebM being skipped.
                    if (_convertOptions == ConvertOptions.ConvertToMp4 && !secondAttempt)
                    {
                        Logging.LOGEXT("Setting is Mp4LowerQuality, skipping...");
                        continue; // webm format is only supported by Firefox, Opera and Chrome browsers
                    }
                    thisRatio += 1000000;
                    if (_quality == VideoQuality.VideoQualityMax)
                    {
                        thisRatio += 200;
                    }
                }
                else if (ext == MP4)
                {
                    // m4a gets 100,000, far below both video containers; other extensions get
                    // nothing.
                    thisRatio += 1000100;
                }
                else if (ext == M4A)
                {
                    thisRatio += 100000;
                }

                // Being above the target costs 100 points per line, being below costs 1000, so a
                // higher resolution is preferred to a lower one. For a target of 720, MP4 at 1080p
                // and 30 fps scores 1,000,100 − 36,000 + 30 = 964,130, and MP4 at 480p scores
                // 760,130. Audio formats have a height of 0, so they all lose the same q × 1000
                // and their order is unchanged.
                if (h > q)
                    thisRatio -= (h - q) * 100;
                else
                    thisRatio -= (q - h) * 1000;

                if (Info.language != null)
                {
                    if (Info.language == Helpers.getString(format, "language"))
                        thisRatio += 5;
                }

                // fps and abr are added as plain numbers, so for equal containers and heights 60
                // fps beats 30 fps.
                thisRatio += fps;
                thisRatio += abr;

                var res = Helpers.getString(format, "resolution");

                // Formats with a real vcodec compete as video even if they also carry audio.
                if (vcodec != "" && vcodec != "none")
                {
                    if (vRatio < thisRatio)
                    {
                        vRatio = thisRatio;
                        videoFormat = format;
                    }
                }
                else if (acodec != "none" || res == "audio only")
                {
                    // Formats with an audio codec, with an empty acodec, or marked "audio only"
                    // compete as audio.
                    if (aRatio < thisRatio)
                    {
                        aRatio = thisRatio;
                        audioFormat = format;
                        // Best audio format for M4A files
                        if (q < 2304 && acodec != "opus" && acodec != "vorbis")
                        {
                            // Below 2304 this records a format only when it has just become the
                            // best audio and is neither opus nor vorbis, so the result depends on
                            // the order of the list. For example an m4a listed before a
                            // higher-scoring opus format is kept here, but one listed after it is
                            // never the leader.
                            audioBestQuality = format;
                        }
                    }
                }
            }

            // The recorded non-opus, non-vorbis choice replaces the best-scoring audio at these
            // qualities.
            if (q < 2304 && audioBestQuality != null)
            {
                audioFormat = audioBestQuality;
            }

            // Try again allowing WebM, which the merge converts to MP4
            if (videoFormat == null && _convertOptions == ConvertOptions.ConvertToMp4 && !secondAttempt)
            {
                // The second pass allows WebM, which mergeVideoAndAudio then re-encodes to MP4;
                // the logging below is skipped for the first pass.
                findBestFormats(qual, formats, out videoFormat, out audioFormat, true);
                return;
            }

            logFormat("Choosen video format:", videoFormat);
            Logging.LOGEXT($"\tVideo rating: {vRatio}");

            logFormat("Choosen audio format:", audioFormat);
            Logging.LOGEXT($"\tAudio rating: {aRatio}");

            // A video with its own audio codec needs no separate audio, so audioFormat is cleared
            // and downloadVideoAudio takes the single-stream path.
            if (audioFormat != null && videoFormat != null)
            {
                var videoAudio = (Helpers.getString(videoFormat, "acodec") ?? "");
                
                if (videoAudio != "" && videoAudio != "none")
                {
                    Logging.LOGEXT("Audio format reset to use audio track from video: "+ videoAudio);
                    audioFormat = null;
                }
            }
        }

        private void logFormat(string prefix, IDictionary<string, object> format)
        {
            if (format == null)
            {
                Logging.LOGEXT(prefix + "<none>");
                return;
            }
            Logging.LOGEXT(prefix);
            foreach (var kvp in format)
            {
                Logging.LOGEXT($"\t{kvp.Key}: {kvp.Value}");
            }
        }

        /// <summary>
        /// A RequestCanceled error caused by a hung network on either downloader is wrapped as
        /// UnknownError, so startDownloader treats it as a lost connection instead of a cancel; all
        /// other exceptions are returned unchanged.
        /// </summary>
        private Exception processException(Exception ex, DownloadVideo.IDownloader videoDownloader, DownloadVideo.IDownloader audioDownloader)
        {
            Exception e = ex;
            WebException we = ex as WebException;
            if (we != null && we.Status == WebExceptionStatus.RequestCanceled)
            {
                if ((videoDownloader != null && videoDownloader.isNetworkHung()) ||
                    (audioDownloader != null && audioDownloader.isNetworkHung()))
                {
                    e = new WebException("", we, WebExceptionStatus.UnknownError, null);
                }
            }
            return e;
        }

        /// <summary>
        /// Sets the cancel flag first so completion and merge-failure paths see it, asks both
        /// downloaders to cancel and waits for that to complete, detaches the progress handlers so
        /// late reports are ignored, kills running ffmpeg and info processes, cancels every
        /// playlist item's grabber, and finally releases a playlist loop waiting on this grabber.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;

            // CancelAsync and CompleteCancellation are called in that order on both downloaders.
            _videoDownloader?.CancelAsync();
            _audioDownloader?.CancelAsync();
            _videoDownloader?.CompleteCancellation();
            _audioDownloader?.CompleteCancellation();

            // Handlers are removed so progress arriving after the cancel does not restart the
            // timers.
            if (_audioDownloader != null)
            {
                _audioDownloader.DownloadProgressChanged -= audioDownloadProgressChanged;
                _audioDownloader.OnIncompleteDownload -= _audiovideoDownloader_OnIncompleteDownload;
            }
            if (_videoDownloader != null)
            {
                _videoDownloader.DownloadProgressChanged -= videoDownloadProgressChanged;
                _videoDownloader.OnIncompleteDownload -= _audiovideoDownloader_OnIncompleteDownload;
            }
            if (_subtitleDownloader != null)
            {
                _subtitleDownloader.DownloadProgressChanged -= _subtitleDownloader_DownloadProgressChanged;
            }

            // Running processes are killed after the downloaders have been stopped.
            cancelAllRunningProcesses();

            // Playlist items are cancelled one by one; items without a grabber are skipped.
            if (Info.items != null)
            {
                foreach (var item in Info.items)
                    if (item.grabber != null)
                        item.grabber.Cancel();
            }

            // Wakes a playlist loop waiting on this grabber's parse event so it can see the cancel
            // flag and end.
            _parseEvent.Set();

        }

        /// <summary>
        /// Stops itself before raising the event, so the next progress update starts a new 300 ms
        /// window.
        /// </summary>
        private void timerTick(object sender, EventArgs e)
        {
            _throttleTimer.Stop();
            downloadProgress();
        }

        /// <summary>
        /// Stores the totals and starts the throttle timer and the estimate timer if they are idle.
        /// Playlist items do not start the estimate timer; updateItemsProperties starts the
        /// playlist's own. Errors while starting a timer are only logged.
        /// </summary>
        private void downloadProgressChanged(long bytesReceived, long totalBytes)
        {
            TotalBytes = totalBytes;
            BytesReceived = bytesReceived;

            try
            {
                // Reset timer.
                if (!_throttleTimer.IsEnabled)
                    _throttleTimer.Start();

                // Starts the estimate only for items that are not in a playlist.
                if (_calcEstimatedTimer.IsEnabled == false && Info.isItemInPlaylist==false)
                    _calcEstimatedTimer.Start();
            }
            catch (Exception ex)
            {
                Logging.LOGEXT("Error on string throttle timer: " + ex.Message);
            }
        }

        /// <summary>
        /// Fits the downloaded thumbnail into a 64 by 36 box for video, 36 by 36 for audio, keeping
        /// its proportions and centring it on black. Example: 480 by 360 into 64 by 36 uses
        /// min(0.133, 0.1) = 0.1, giving 48 by 36 drawn at x = 8. The result is cached in
        /// Info.thumbnail; playlists build a collage instead.
        /// </summary>
        public ImageSource prepareThumbnail()
        {
            // Audio thumbnails are square, 36 by 36, because only the width is reduced.
            int maxW = IsVideo ? (int)preferredThumbWidth : 36, maxH = (int)preferredThumbHeight;
            if (Info.isPlaylist)
            {
                return preparePlaylistThumbnail();
            }
            // Called before the cache check, so a thumbnail that has not been downloaded yet is
            // fetched now; null means none is available.
            if (String.IsNullOrEmpty(getThumbnailPath()))
                return null;
            if (Info.thumbnail != null)
                return Info.thumbnail;

            try
            {
                BitmapImage img = new BitmapImage(new Uri(Info.thumbnailFile));
                double w = img.Width, h = img.Height;
                // Using the smaller scale makes the whole image fit; the other direction is padded
                // with black.
                double scaleW = maxW / w, scaleH = maxH / h;
                double scale = Math.Min(scaleW, scaleH);
                w = w * scale;
                h = h * scale;
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // The black background fills the whole canvas, so the margins next to the
                    // image are black.
                    drawingContext.DrawRectangle(Brushes.Black, null, new Rect(0, 0, maxW, maxH));
                    Rect rcDest = new Rect((maxW - w) / 2, (maxH - h) / 2, w, h);
                    drawingContext.DrawImage(img, rcDest);
                }
                RenderTargetBitmap bitmap = new RenderTargetBitmap(maxW, maxH, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(drawingVisual);
                Info.thumbnail = bitmap;
                Info.thumbnailImgCount = 1;
                return Info.thumbnail;
            }
            catch (Exception ex)
            {
                Logging.LOG(String.Format("Can't read image for thumbnail: {0}", ex));
            }
            return null;
        }

        /// <summary>
        /// Draws up to three item thumbnails as overlapping 50 by 28 cards with white borders on a
        /// 64 by 36 canvas, caches the result, and also saves it as a PNG in Info.thumbnailFile.
        /// Needs at least two item thumbnails, otherwise it returns null.
        /// </summary>
        private ImageSource preparePlaylistThumbnail()
        {
            const int MAX_PL_THUMBS = 3;
            // No rebuild once three images are in the collage, or once every item is in it.
            if (Info.thumbnailImgCount > 2 || Info.thumbnailImgCount >= Info.items.Count)
                return Info.thumbnail;

            ImageSource[] thumbs = new ImageSource[MAX_PL_THUMBS];
            int cnt = 0;
            // Collect up to 3 item thumbnails
            for (int i = 0; i < Info.items.Count && cnt < MAX_PL_THUMBS; i++)
                if (Info.items[i].grabber != null && Info.items[i].grabber.prepareThumbnail() != null)
                    thumbs[cnt++] = Info.items[i].thumbnail;
            // A single thumbnail is not enough for a collage.
            if (cnt < 2)
                return null;
            // Save image
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                int left = 14;
                int top = 0;
                Pen pen = new Pen(Brushes.White, 1);
                Info.thumbnailImgCount = 0;
                // Cards are drawn from the last collected to the first, so the first item ends up
                // on top. Integer division sets the step: with three cards the offsets are 7 and
                // 4, placing them at (14,0), (7,4) and (0,8); with two they are 14 and 8.
                for (int i = cnt - 1; i >= 0; i--)
                {
                    Rect rcDest = new Rect(left, top, 50, 28);
                    drawingContext.DrawImage(thumbs[i], rcDest);
                    drawingContext.DrawRectangle(Brushes.Transparent, pen, rcDest);
                    ++Info.thumbnailImgCount;
                    // The divisor cnt − 1 is at least 1 here, because cnt is at least 2.
                    left -= 14 / (cnt - 1);
                    top += 8 / (cnt - 1);
                }
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)preferredThumbWidth, (int)preferredThumbHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);
            Info.thumbnail = bitmap;
            if (String.IsNullOrEmpty(Info.thumbnailFile))
                Info.thumbnailFile = Path.GetTempFileName();

            try
            {
                // The saved PNG uses preferredThumbWidth for both sides, a 64 by 64 canvas with
                // the collage drawn inside it.
                drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    Rect rcDest = new Rect((preferredThumbWidth - bitmap.Width) / 2, (preferredThumbWidth - bitmap.Height) / 2, bitmap.Width, bitmap.Height);
                    drawingContext.DrawImage(bitmap, rcDest);
                }
                RenderTargetBitmap img = new RenderTargetBitmap((int)preferredThumbWidth, (int)preferredThumbWidth, 96, 96, PixelFormats.Pbgra32);
                img.Render(drawingVisual);

                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(img));

                // Errors while saving are ignored; the collage in memory is still returned.
                using (var stream = File.Create(Info.thumbnailFile))
                    enc.Save(stream);
            }
            catch { }

            return Info.thumbnail;
        }

        /// <summary>
        /// Creates the playlist folder, removes failed and cancelled items from Info.items, and
        /// starts the remaining grabbers on a new thread. Nothing starts when there is no UI item
        /// or the playlist is already Finished.
        /// </summary>
        private void downloadPlaylist(VideoQuality quality, ConvertOptions convertOptions, FormatOutput soundFormat)
        {
            setState(DownloadState.Analyzed);
            try
            {
                // The folder path was reserved by parsePlaylistInfo through prepareTargetName; an
                // error creating it is ignored.
                Directory.CreateDirectory(Info.targetPath);
            }
            catch { }
            List<MediaGrabber> grabbers = new List<MediaGrabber>();
            if (Info.items != null)
            {
                // The index only advances when an item is kept, because RemoveAt moves the next
                // item into the current slot.
                for (int i = 0; i < Info.items.Count;)
                {
                    MediaGrabber mediaGrabber = Info.items[i].grabber;

                    switch (mediaGrabber.State)
                    {
                        case DownloadState.AnalyzingFailed:
                        case DownloadState.DownloadFailed:
                        case DownloadState.ConnectionFailed:
                        case DownloadState.Cancelled:
                            Info.items.RemoveAt(i);
                            break;
                        default:
                            grabbers.Add(mediaGrabber);
                            ++i;
                            break;
                    }
                }
            }
            if (DownloadPlaylistStarted != null)
                DownloadPlaylistStarted(_uiItem);
            // Downloading is published and the totals are rebuilt before the start thread runs.
            if ((_uiItem != null) && (State != DownloadState.Finished))
            {
                setState(DownloadState.Downloading);
                updateItemsProperties();
                var thr = new Thread(() => downloadPlaylistAsync(grabbers, quality, convertOptions, Info.targetPath, soundFormat));
                thr.Start();
            }
        }

        /// <summary>
        /// Starts the grabbers in list order with the playlist folder as their path. Once five are
        /// still parsing, it waits for one of them to signal its parse event before starting the
        /// next. Finished grabbers are skipped. A cancel ends the loop; otherwise it waits once
        /// more, then logs the item count.
        /// </summary>
        private void downloadPlaylistAsync(List<MediaGrabber> grabbers, VideoQuality qual, ConvertOptions conv, string path, FormatOutput soundFormat)
        {
            try
            {
                List<WaitHandle> handlers = new List<WaitHandle>();
                int total = grabbers.Count;
                while ((grabbers.Count > 0) && (!_cancelled))
                {
                    // WaitAny returns the index of the handle that was signalled, and that handle
                    // is removed from the list. An auto-reset event is consumed by the wait, so it
                    // is not counted twice.
                    if (handlers.Count >= 5)
                    {
                        int ix = WaitHandle.WaitAny(handlers.ToArray());
                        handlers.RemoveAt(ix);
                    }
                    if (!_cancelled && (grabbers.Count > 0))
                    {
                        var grabber = grabbers[0];
                        grabbers.RemoveAt(0);

                        // Finished grabbers are not started again and take no slot.
                        if (grabber.State != DownloadState.Finished)
                        {
                            grabber.start(path, qual, conv, soundFormat, false);
                            handlers.Add(grabber.parseWaiter);
                        }
                    }
                }
                // After the loop it waits for one more of the items still parsing before logging
                // the total.
                if (!_cancelled)
                {
                    if (handlers.Count > 0)
                    {
                        int ix = WaitHandle.WaitAny(handlers.ToArray());
                        handlers.RemoveAt(ix);
                    }
                    var evt = CEP.DownloadAudio.ACTION_ADD_PLAYLIST;
                    CEPDictionary parameters = new CEPDictionary();
                    parameters.Add(CEP.DownloadAudio.ACTION_SONG_COUNT, total);
                    CEP.log(evt, parameters);
                }
            }
            catch (ThreadAbortException)
            {
                // Thread aborted
            }
            catch (Exception ex)
            {
                Logging.LOG(String.Format("Error downloading playlist: {0}", ex));
            }
        }

        /// <summary>
        /// Rebuilds the playlist's counts and byte totals from its items' states. It starts the
        /// estimate once every item is analysed and completes or fails the playlist when every item
        /// has finished. Does nothing until the playlist is marked parsed.
        /// </summary>
        internal void updateItemsProperties()
        {
            if (!Info.isParsed)
                return;

            long total = 0, received = 0;
            Info.analyzedCount = 0;
            Info.finishedCount = 0;
            if (Info.items != null)
            {
                // Items without a parent, and items whose grabber was cancelled, are left out of
                // every count, though they still count in Info.items.Count.
                for (int i = 0; i < Info.items.Count; ++i)
                    if (Info.items[i].parent != null && !Info.items[i].grabber._cancelled)
                    {
                        var grabber = Info.items[i].grabber;
                        DownloadState state = grabber.State;
                        switch (state)
                        {
                            case DownloadState.Analyzed:
                            case DownloadState.Downloading:
                            case DownloadState.DownloadFinished:
                            case DownloadState.Merging:
                            case DownloadState.Finished:
                            case DownloadState.Pending:
                                if (state == DownloadState.Finished) Info.finishedCount++;
                                // Until an item reports real progress, its estimated fullSize
                                // stands in. Example: one Finished item of 10 MB plus one
                                // Downloading item with fullSize 8 MB and 2 MB received, while a
                                // third failed, gives 18 MB total, 2 MB received and an analysed
                                // count of 2.
                                if(grabber.TotalBytes == 0)
                                {
                                    total += grabber.Info.fullSize;
                                }
                                else
                                {
                                    total += grabber.TotalBytes;
                                }
                                received += grabber.BytesReceived;
                                Info.analyzedCount++;
                                break;
                            default:
                                break;
                        }
                    }
                // The totals are only raised, never lowered, so an item whose estimate gives way
                // to a smaller real size does not make the playlist total shrink.
                if (total > TotalBytes)
                    TotalBytes = total;
                if (received > BytesReceived)
                    BytesReceived = received;
                // The estimate timer starts only when every item has been analysed.
                if (Info.analyzedCount == Info.items.Count && _calcEstimatedTimer.IsEnabled==false)
                    _calcEstimatedTimer.Start();
                if (ItemPropertiesUpdated != null)
                    ItemPropertiesUpdated(_uiItem);

                // With every item finished, the reservation of the playlist folder name is
                // released.
                if (Info.finishedCount == Info.items.Count)
                {
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    // An empty playlist counts as finished, so it fails here once, unless it was
                    // cancelled or has already failed.
                    if (Info.items.Count == 0)
                    {
                        if ((State != DownloadState.DownloadFailed) && (!_cancelled))
                        {
                            setState(DownloadState.DownloadFailed);
                            downloadFailed(new Exception(Properties.Strings.downloadFailed));
                        }
                    }
                    else if (State != DownloadState.Finished)
                    {
                        downloadCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Called with a playlist item's new state: an analysed item lets the UI refresh the
        /// thumbnail while the collage has fewer than three images, then the totals are rebuilt.
        /// </summary>
        internal void itemStateChanged(DownloadState state)
        {
            if (state == DownloadState.Analyzed && Info.thumbnailImgCount < 3 && DownloadAnalysed != null)
                DownloadAnalysed(_uiItem);
            updateItemsProperties();
        }
    }
}
