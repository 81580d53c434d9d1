/*
 * Provides two ways to fetch one stream of a page into a file behind the IDownloader interface.
 * HttpDownloader requests the URL itself on a background task, using HTTP Range headers to resume
 * and to fetch in chunks. DLVideoDownloader starts the external extractor program and reads its
 * progress from standard output; DLAudioDownloader only switches which MediaInfo position gets
 * updated. Both write progress into the MediaInfo, raise DownloadProgressChanged, record when data
 * last arrived for isNetworkHung, and end a cancelled run with a WebException of status
 * RequestCanceled. A caller starts with DownloadFileTaskAsync, and to stop calls CancelAsync and
 * then CompleteCancellation.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadVideo
{
    /// <summary>Downloads one stream of a page (video or audio) to a file, resuming at a position.</summary>
    public interface IDownloader : IDisposable
    {
        /// <summary>Bytes received and total bytes of this stream.</summary>
        event Action<long, long> DownloadProgressChanged;
        event Action<MediaInfo> OnIncompleteDownload;

        /// <summary>
        /// startPos is the byte offset to resume from. In both implementations the returned task
        /// faults with a RequestCanceled WebException after CancelAsync.
        /// </summary>
        Task DownloadFileTaskAsync(long startPos, string url, string formatId, string destPath, bool verbose);
        Task StartDownloadSubtitles(string url, string folder);
        void CancelAsync();
        void CompleteCancellation();
        bool isCanceled { get; }
        /// <summary>
        /// True when no data has arrived for longer than HttpDownloader.HungTimeout.
        /// </summary>
        bool isNetworkHung();
    }

    /// <summary>Downloads a stream's own URL over HTTP(S), in chunks when the page asks for them.</summary>
    public class HttpDownloader : IDownloader
    {
        /// <summary>
        /// Public and static, so this one value governs the hang check of both downloaders.
        /// </summary>
        public static TimeSpan HungTimeout = TimeSpan.FromSeconds(30);

        readonly MediaInfo _info;
        readonly bool _isVideo;
        /// <summary>
        /// Zero or less means a single request for the whole rest of the file.
        /// </summary>
        readonly long _chunkSize;
        volatile bool _canceled;
        volatile HttpWebRequest _request;
        /// <summary>
        /// Counts from construction, so a download that never receives its first bytes also reports
        /// as hung once the timeout passes.
        /// </summary>
        DateTime _lastData = DateTime.Now;
        Task _task;

        public event Action<long, long> DownloadProgressChanged;
        public event Action<MediaInfo> OnIncompleteDownload;

        public bool isCanceled => _canceled;

        public HttpDownloader(MediaInfo info, string url, bool isVideo, long chunkSize)
        {
            _info = info;
            _isVideo = isVideo;
            _chunkSize = chunkSize;
        }

        public bool isNetworkHung() => DateTime.Now - _lastData > HungTimeout;

        /// <summary>
        /// Keeps the task so that CompleteCancellation can wait for it.
        /// </summary>
        public Task DownloadFileTaskAsync(long startPos, string url, string formatId, string destPath, bool verbose)
            => _task = Task.Run(() => download(startPos, url, destPath));

        void download(long pos, string url, string destPath)
        {
            long total = -1;
            using (var file = new FileStream(destPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                // A resume never starts past what is already on disk: asking for 5000 with a
                // 3000-byte file resumes at 3000.
                pos = Math.Min(pos, file.Length);
                // Only chunked downloads go round again, and only while the total is known, not
                // yet reached and the download has not been cancelled.
                do
                {
                    _request = WebRequest.CreateHttp(url);
                    // With chunks of 1048576 and pos 0, the first range is bytes 0–1048575 and the
                    // next one 1048576–2097151. Without chunks, an open range is sent only when
                    // resuming.
                    if (_chunkSize > 0)
                        _request.AddRange(pos, pos + _chunkSize - 1);
                    else if (pos > 0)
                        _request.AddRange(pos);
                    using (var response = (HttpWebResponse)_request.GetResponse())
                    {
                        // A server that ignores the range answers with the whole file, so writing
                        // restarts from the beginning.
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                            pos = 0; // the server sends the whole file
                        // The total is taken from the first response only.
                        if (total < 0)
                            total = contentTotal(response, pos);
                        // Cuts the file at the write position, so bytes left after it by an
                        // earlier attempt do not remain.
                        file.SetLength(pos);
                        file.Position = pos;
                        using (Stream stream = response.GetResponseStream())
                        {
                            var buffer = new byte[65536];
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Checked once per buffer. CancelAsync also aborts the request,
                                // which can end the read with an exception of its own.
                                if (_canceled)
                                    throw new WebException("The download was cancelled", WebExceptionStatus.RequestCanceled);
                                file.Write(buffer, 0, read);
                                pos += read;
                                _lastData = DateTime.Now;
                                if (_isVideo) _info.currentPosition = pos; else _info.audioCurrentPosition = pos;
                                // When the total is unknown (-1), the bytes received so far are
                                // reported as the total.
                                DownloadProgressChanged?.Invoke(pos, Math.Max(total, pos));
                            }
                        }
                    }
                } while (_chunkSize > 0 && total > 0 && pos < total && !_canceled);
            }
            if (_canceled)
                throw new WebException("The download was cancelled", WebExceptionStatus.RequestCanceled);
            // A known total that was not reached means the server stopped early:
            // OnIncompleteDownload is raised first, then the task faults.
            if (total > 0 && pos < total)
            {
                OnIncompleteDownload?.Invoke(_info);
                throw new WebException("The download ended early", WebExceptionStatus.ConnectionClosed);
            }
        }

        static long contentTotal(HttpWebResponse response, long pos)
        {
            // "Content-Range: bytes 0-99/1234" gives the whole length; else the length sent plus the start.
            var range = Regex.Match(response.Headers[HttpResponseHeader.ContentRange] ?? "", @"/(\d+)");
            if (range.Success)
                return long.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture);
            // Returns -1 when the response carries no length at all, which stops the chunk loop
            // and turns off the early-end check.
            return response.ContentLength >= 0 ? response.ContentLength + pos : -1;
        }

        public Task StartDownloadSubtitles(string url, string folder) => Task.FromResult(0);

        public void CancelAsync()
        {
            // The flag is set before the abort, so the reading loop treats the abort as a
            // cancellation. Errors from Abort are ignored.
            _canceled = true;
            try
            {
                _request?.Abort();
            }
            catch (Exception)
            {
            }
        }

        public void CompleteCancellation()
        {
            try
            {
                // Waits at most five seconds for the download task to end.
                _task?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                // the cancelled download's own exception
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Downloads a stream that is not a plain HTTP file (DASH, HLS …) through the page extractor,
    /// given the page URL and the stream's format id.
    /// </summary>
    public class DLVideoDownloader : IDownloader
    {
        /// <summary>
        /// Matches lines such as "[download]  12.5% of ~ 40.00MiB": group 1 is the percent, group 2
        /// the size and group 3 its unit.
        /// </summary>
        static readonly Regex ProgressLine = new Regex(@"\[download\]\s+([\d.]+)% of\s+~?\s*([\d.]+)\s*([KMG]?i?B)", RegexOptions.Compiled);

        protected readonly MediaInfo _info;
        protected virtual bool IsVideo => true;
        volatile bool _canceled;
        volatile Process _process;
        DateTime _lastData = DateTime.Now;

        public event Action<long, long> DownloadProgressChanged;
        public event Action<MediaInfo> OnIncompleteDownload;

        public bool isCanceled => _canceled;

        public DLVideoDownloader(MediaInfo info) => _info = info;

        public bool isNetworkHung() => DateTime.Now - _lastData > HttpDownloader.HungTimeout;

        /// <summary>
        /// The format id, output path and page URL are quoted with Helpers.quote and passed as
        /// arguments; startPos is not among them.
        /// </summary>
        public Task DownloadFileTaskAsync(long startPos, string url, string formatId, string destPath, bool verbose)
            => Task.Run(() => run(string.Format("-f {0} --no-part --continue --newline -o {1} {2}", Helpers.quote(formatId), Helpers.quote(destPath), Helpers.quote(url)), destPath));

        /// <summary>The page's subtitles as .vtt files named subtitle.&lt;language&gt;.vtt in the folder.</summary>
        public Task StartDownloadSubtitles(string url, string folder)
            => Task.Run(() =>
            {
                Directory.CreateDirectory(folder);
                // destPath is null here, so run reports no progress for subtitles. The %(ext)s in
                // the output name is passed to the program as written.
                run(string.Format("--skip-download --write-subs --sub-format vtt -o {0} {1}", Helpers.quote(Path.Combine(folder, "subtitle.%(ext)s")), Helpers.quote(url)), null);
            });

        void run(string arguments, string destPath)
        {
            var info = new ProcessStartInfo(Utils.findProgram(Helpers.EXTRACTOR), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            string lastError = null;
            using (var process = Process.Start(info))
            {
                _process = process;
                // Standard error is read in the background and its last non-empty line is kept as
                // the failure message, while standard output is read line by line on this thread.
                // Draining both pipes keeps either one from filling up and stalling the program.
                process.ErrorDataReceived += (s, e) => { if (!string.IsNullOrEmpty(e.Data)) lastError = e.Data; };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // Every output line counts as activity for isNetworkHung, whether or not it
                    // reports progress.
                    _lastData = DateTime.Now;
                    Match m = ProgressLine.Match(line);
                    if (destPath != null && m.Success)
                    {
                        long total = toBytes(m.Groups[2].Value, m.Groups[3].Value);
                        // The received bytes come from the percent of the total: 12.5% of 40.00MiB
                        // gives 41943040 × 0.125 = 5242880.
                        long received = (long)(total * double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / 100);
                        if (IsVideo) _info.currentPosition = received; else _info.audioCurrentPosition = received;
                        DownloadProgressChanged?.Invoke(received, total);
                    }
                }
                process.WaitForExit();
                _process = null;
                // Checked before the exit code, so a killed process is reported as a cancellation
                // and not as a failure.
                if (_canceled)
                    throw new WebException("The download was cancelled", WebExceptionStatus.RequestCanceled);
                if (process.ExitCode != 0)
                    throw new DownloaderException(lastError ?? "The extractor failed");
            }
        }

        static long toBytes(string number, string unit)
        {
            double value = double.Parse(number, CultureInfo.InvariantCulture);
            // B, K, M and G give powers 0 to 3, and an "i" in the unit picks base 1024 instead of
            // 1000. So "40.00MiB" is 40 × 1024² and "3.5MB" is 3500000.
            int power = "BKMG".IndexOf(unit[0]);
            return (long)(value * Math.Pow(unit.Contains("i") ? 1024 : 1000, Math.Max(0, power)));
        }

        public void CancelAsync()
        {
            _canceled = true;
            try
            {
                // Killing can fail if the process has just exited; that error is ignored, and run
                // then sees the flag.
                _process?.Kill();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Nothing is left to wait for here: run itself waits for the process to exit and throws
        /// once it has been killed.
        /// </summary>
        public void CompleteCancellation()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The audio stream of a page through the page extractor.</summary>
    public class DLAudioDownloader : DLVideoDownloader
    {
        /// <summary>
        /// This override is the only change: progress goes to MediaInfo.audioCurrentPosition
        /// instead of currentPosition.
        /// </summary>
        protected override bool IsVideo => false;

        public DLAudioDownloader(MediaInfo info) : base(info)
        {
        }
    }
}
