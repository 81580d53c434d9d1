using System;
using System.Collections.Concurrent;
using System.Threading;
using ToolboxCommon;

namespace DownloaderCommon
{
    /// <summary>
    /// Downloads that stopped for a lost connection. Once a minute, while checking is on, each is
    /// handed to <see cref="RetryDownload"/> to be tried again.
    /// </summary>
    public class PendingDLScheduler
    {
        public static PendingDLScheduler instance { get; } = new PendingDLScheduler();

        public static TimeSpan CheckInterval = TimeSpan.FromMinutes(1);

        readonly Timer _timer;

        public ConcurrentBag<DownloadFile> PendingDownloads { get; } = new ConcurrentBag<DownloadFile>();

        public event Action<DownloadFile> RetryDownload;

        PendingDLScheduler()
        {
            _timer = new Timer(s => checkPendingDownloads(), null, CheckInterval, CheckInterval);
        }

        public void checkPendingDownloads()
        {
            while (PendingDownloads.TryTake(out DownloadFile file))
            {
                Logging.LOG("Retrying the pending download " + file.Url);
                RetryDownload?.Invoke(file);
            }
        }

        /// <summary>Stops the checks (the tool is about to exit).</summary>
        public void turnOffCheckPendingDownloads() => _timer.Change(Timeout.Infinite, Timeout.Infinite);
    }
}
