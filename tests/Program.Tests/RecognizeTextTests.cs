/*
 * Exercises RecognizeText's download of missing English training data, and the recognition that
 * follows, against a one-shot HTTP server on the loopback address. The constructor moves any
 * existing training file aside, starts the listener on a free port with a background thread to
 * answer it, and makes it the process's default proxy. Dispose undoes all three. The serve thread
 * answers a single request with the local eng.traineddata, or in stall mode sends one chunk and
 * then waits until it is released. Bitmaps with a drawn word are fed to Recognizer, and every
 * event is waited for with a timeout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RecognizeText;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The language server is answered by a local server on 127.0.0.1 that WebClient reaches as its
    /// HTTP proxy, so the address LanguageDownloader names stays as it is. It serves Debian's
    /// eng.traineddata; recognition goes through the Tesseract stand-in to the tesseract program.
    /// </summary>
    [Collection(nameof(RecognizeTextTests))]
    public class RecognizeTextTests : IDisposable
    {
        /// <summary>
        /// Picks the first eng.traineddata found below the folder. If there is none, the index
        /// throws while the class is being set up, and every test fails.
        /// </summary>
        static readonly string Debian = Directory.GetFiles("/usr/share/tesseract-ocr", "eng.traineddata", SearchOption.AllDirectories)[0];
        readonly string _target = Path.Combine(LanguageDownloader.LowQLanguagePath, "eng.traineddata");
        /// <summary>
        /// Set only when a file was moved aside, so Dispose knows whether there is one to put back.
        /// </summary>
        readonly string _aside;
        readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back later from LocalEndpoint.
        /// </summary>
        readonly TcpListener _server = new TcpListener(IPAddress.Loopback, 0);
        readonly byte[] _data = File.ReadAllBytes(Debian);
        readonly ManualResetEventSlim _release = new ManualResetEventSlim();
        /// <summary>
        /// _requested holds the first request line the server saw. _stall makes serve send only the
        /// first chunk.
        /// </summary>
        string _requested;
        bool _stall;

        public RecognizeTextTests()
        {
            // A unique suffix keeps the moved file from clashing with any earlier leftover.
            if (File.Exists(_target))
                File.Move(_target, _aside = _target + "." + Guid.NewGuid().ToString("N"));
            _server.Start();
            // A background thread, so a server still blocked in AcceptTcpClient never keeps the
            // process alive.
            new Thread(serve) { IsBackground = true }.Start();
            // WebClient follows WebRequest.DefaultWebProxy, so every download in the process now
            // goes to this listener.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)_server.LocalEndpoint).Port);
        }

        public void Dispose()
        {
            // Releasing first lets a stalled serve thread return. Stopping the listener then ends
            // any wait in AcceptTcpClient, and serve swallows the exception this raises.
            _release.Set();
            _server.Stop();
            WebRequest.DefaultWebProxy = _proxy;
            // Any file the test downloaded is removed before the earlier one is moved back, since
            // File.Move fails when the target exists.
            if (File.Exists(_target))
                File.Delete(_target);
            if (_aside != null)
                File.Move(_aside, _target);
        }

        void serve()
        {
            try
            {
                // Only one connection is ever accepted; a second request would get no answer.
                using (TcpClient client = _server.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // Through a proxy, the request line carries the full URL, which the first test
                    // compares.
                    _requested = reader.ReadLine();
                    // Headers are read up to the blank line that ends them, and their values are
                    // not used.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // Content-Length lets the client report percentages and know when the body is
                    // complete.
                    byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {_data.Length}\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    int sent = 0;
                    while (sent < _data.Length)
                    {
                        // Writes go in chunks of at most 64 KB. For a 100,000-byte file, that is
                        // 65,536 bytes and then 34,464.
                        int n = Math.Min(64 * 1024, _data.Length - sent);
                        stream.Write(_data, sent, n);
                        sent += n;
                        // In the cancel case only a first part is sent, then the download is left hanging.
                        if (_stall)
                        {
                            _release.Wait(TimeSpan.FromSeconds(30));
                            return;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        static Bitmap drawWord(string word)
        {
            // The bitmap is large enough for the word at 48 pixels, and black on white keeps it
            // clear for recognition.
            var bmp = new Bitmap(480, 140);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 48, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.DrawString(word, font, Brushes.Black, 30, 40);
            }
            return bmp;
        }

        [Fact]
        public void MissingLanguageData_IsDownloadedFromTheServer_ThenTheWordIsRecognised()
        {
            var recognizer = new Recognizer(new LanguageDownloader(RecognizeLanguage.English, false));
            string text = null;
            // WebClient raises its progress events from the thread pool here (no dispatcher), so they
            // may arrive out of order and after the download's end: the highest one is what counts.
            int maxProgress = -1;
            var gate = new object();
            var done = new ManualResetEventSlim();
            // Progress values are taken under a lock because they may come from several pool
            // threads at once.
            recognizer.OnDownloadChanged += (percent, language) => { lock (gate) maxProgress = Math.Max(maxProgress, percent); };
            recognizer.OnTextExtracted += t => { text = t; done.Set(); };

            // With the training file moved aside, GetText has to download it before recognising.
            recognizer.GetText(drawWord("TOOLBOX"));

            Assert.True(done.Wait(TimeSpan.FromSeconds(90)), "no text was extracted");
            Assert.Equal("GET http://download.toolbox.example/toolbox-win/text_recognition/eng.traineddata HTTP/1.1", _requested);
            // The saved file has exactly the served length, so the download was written in full.
            Assert.Equal(_data.Length, new FileInfo(_target).Length);
            // A late 100 may still be on its way after the text arrived, so this waits up to five
            // seconds before the check.
            SpinWait.SpinUntil(() => { lock (gate) return maxProgress == 100; }, TimeSpan.FromSeconds(5));
            lock (gate)
                Assert.Equal(100, maxProgress);
            // Contains is used because the recognised text may carry whitespace or line ends
            // around the word.
            Assert.Contains("TOOLBOX", text);
        }

        [Fact]
        public void CancelledDownload_IsReportedCancelled_LeavesNoFile_AndDoesNotGoOnToRecognition()
        {
            // Set before anything connects, so the server sends only the first chunk.
            _stall = true;
            var downloader = new LanguageDownloader(RecognizeLanguage.English, false);
            bool downloaded = false, failed = false;
            var cancelled = new ManualResetEventSlim();
            // Cancels on the first progress report, while the server is holding back the rest of
            // the file.
            downloader.OnDownloadProgressChanged += (percent, language) => downloader.CancelDownload();
            downloader.OnLanguageTrainDataDownloaded += () => downloaded = true;
            downloader.OnLanguageTrainDataFailed += (language, error) => failed = true;
            downloader.OnLanguageTrainDataCancelled += () => cancelled.Set();

            downloader.DownloadTrainedData();

            Assert.True(cancelled.Wait(TimeSpan.FromSeconds(30)), "the cancel was not reported");
            Assert.False(downloaded);
            Assert.False(failed);
            // No partial file is left under the target name, and the downloader agrees that the
            // language data is missing.
            Assert.False(File.Exists(_target));
            Assert.False(downloader.DoesLanguageTrainedDataExist(RecognizeLanguage.English));
        }

        [Fact]
        public void CancelThatComesAsTheDownloadEnds_DoesNotGoOnToRecognition()
        {
            var downloader = new LanguageDownloader(RecognizeLanguage.English, false);
            Recognizer recognizer = null;
            var cancelled = new ManualResetEventSlim();
            // Answered before the recognizer hears of the finished download: the download can no longer be stopped.
            downloader.OnLanguageTrainDataDownloaded += () =>
            {
                try { recognizer.Cancel(); } catch (Exception) { }   // no main window here to show the preview in
                cancelled.Set();
            };
            // Created after the handler above is added, so that handler runs before anything
            // Recognizer attaches to the same event.
            recognizer = new Recognizer(downloader);
            bool started = false;
            recognizer.OnStartRecognizing += () => started = true;
            // Either event counts as recognition having gone ahead.
            recognizer.OnTextExtracted += t => started = true;

            recognizer.GetText(drawWord("TOOLBOX"));

            Assert.True(cancelled.Wait(TimeSpan.FromSeconds(30)), "the download did not end");
            // Gives any recognition that slipped through two seconds to start before the flags are
            // read.
            Thread.Sleep(2000);
            Assert.True(recognizer.IsCancelled);
            Assert.False(started);
        }
    }

    // The proxy is the whole process's: no other test runs while these do.
    [CollectionDefinition(nameof(RecognizeTextTests), DisableParallelization = true)]
    public class RecognizeTextTestsCollection
    {
    }
}
