/*
 * Runs real downloads against an in-process HTTP server. Each test instance gets fresh site and
 * output folders and an HttpListener on a free loopback port, with a background thread serving
 * files from the site folder; Dispose stops the listener. Tests write media into the site folder
 * with ffmpeg. They then either go through GrabbersManager and wait on its end events, or build a
 * MediaGrabber, feed parseVideoInfo a hand-made page dictionary in the extractor's field names,
 * and call downloadParsedVideo. Results are checked by bytes, by the file names in the output
 * folder and by ffprobe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DownloaderCommon;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// DownloadVideo's downloads through GrabbersManager and MediaGrabber: the page extractor
    /// (Debian's yt-dlp) reads a URL on a local server the test runs, the grabber downloads the
    /// media it finds, ffmpeg converts audio. Needs yt-dlp and ffmpeg.
    /// </summary>
    public class DownloaderCommonTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own pair of folders and
        /// its own server.
        /// </summary>
        readonly string _site = newFolder(), _output = newFolder();
        readonly HttpListener _server = new HttpListener();
        readonly string _baseUrl;

        public DownloaderCommonTests()
        {
            // Binding to port 0 lets the OS pick a free loopback port; the probe is stopped at
            // once so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The address ends in a slash, the prefix form HttpListener requires.
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _server.Prefixes.Add(_baseUrl);
            _server.Start();
            // A background thread never keeps the test process alive after the tests end.
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closing the listener makes the pending GetContext throw, which ends serve.
        /// </summary>
        public void Dispose() => _server.Close();

        static string newFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "download-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Answers one request at a time from the site folder until the listener stops listening.
        /// </summary>
        void serve()
        {
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // The URL path, without its leading slash, is taken as relative to the site
                // folder; for example, /clip.mp4 maps to _site/clip.mp4.
                string file = Path.Combine(_site, context.Request.Url.AbsolutePath.TrimStart('/'));
                var response = context.Response;
                // A missing file gets a 404, which the no-page test case relies on.
                if (!File.Exists(file))
                    response.StatusCode = 404;
                else
                {
                    string ext = Path.GetExtension(file);
                    // The content type comes from the extension alone: .mp4 is video, .m4a is
                    // audio, and anything else is HTML.
                    response.ContentType = ext == ".mp4" ? "video/mp4" : ext == ".m4a" ? "audio/mp4" : "text/html";
                    byte[] body = File.ReadAllBytes(file);
                    response.ContentLength64 = body.Length;
                    // HEAD requests get the headers, with the real length, but no body.
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        try
                        {
                            response.OutputStream.Write(body, 0, body.Length);
                        }
                        catch (Exception)
                        {
                            // the client went away
                        }
                    }
                }
                // Closing can throw if the client has already gone; the error is ignored so the
                // loop keeps serving.
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs ffmpeg with the given input arguments to write into the site folder, overwriting
        /// any existing file (-y), and waits for it to finish before returning the path.
        /// </summary>
        string makeMedia(string name, string ffmpegInput)
        {
            string path = Path.Combine(_site, name);
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y " + ffmpegInput + " \"" + path + "\"") { UseShellExecute = false }))
                p.WaitForExit();
            return path;
        }

        static string probeFormat(string path)
        {
            var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=format_name -of default=nw=1:nk=1 \"" + path + "\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var p = Process.Start(info))
            {
                string text = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return text;
            }
        }

        class Result
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public bool Completed;
            public Exception Failure;
        }

        /// <summary>
        /// Hooks the manager's two end events to one Result. On failure, Failure is never left
        /// null, because a missing exception is replaced.
        /// </summary>
        static Result watch(GrabbersManager manager)
        {
            var result = new Result();
            manager.DownloadCompleted += (info, ui, grabber) => { result.Completed = true; result.Done.Set(); };
            manager.DownloadFailed += (info, grabber, ui, ex) => { result.Failure = ex ?? new Exception("failed"); result.Done.Set(); };
            return result;
        }

        [Fact]
        public void AVideoPageIsAnalysed_AndItsMediaDownloadedIntoTheOutputFolder()
        {
            // One second of test pattern and sine tone, as MPEG-4 video with AAC audio, cut to the
            // shorter stream.
            string source = makeMedia("clip.mp4", "-f lavfi -i testsrc=d=1:s=160x120 -f lavfi -i sine=d=1 -c:v mpeg4 -c:a aac -shortest");
            var manager = new GrabbersManager { IsVideo = true };
            var result = watch(manager);

            // The URL points straight at the media file, and the title is expected to come from
            // its file name.
            MediaGrabber grabber = manager.addDownload(_baseUrl + "clip.mp4", _output);

            Assert.True(result.Done.Wait(TimeSpan.FromSeconds(120)), "the download never ended");
            Assert.Null(result.Failure);
            Assert.True(result.Completed);
            Assert.Equal("clip", grabber.Info.title);
            Assert.Equal(Path.Combine(_output, "clip.mp4"), grabber.targetPath);
            // Byte-for-byte equality shows the file was downloaded unchanged, without re-encoding.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(grabber.targetPath));
            Assert.Equal(DownloadState.Finished, grabber.State);
            Assert.False(manager.hasActiveDownloads());
        }

        [Fact]
        public void ASavedPendingDownload_IsResumedAtTheNextStart_AsDownloadVideosWindowDoes()
        {
            string source = makeMedia("clip.mp4", "-f lavfi -i testsrc=d=1:s=160x120 -c:v mpeg4 -an");
            // DownloadVideo's persistence file, removed before and after so only this test's entry
            // is read back.
            string stored = Path.Combine(ToolboxCommon.ToolPreferences.PreferencesFolder, "DownloadVideo.xml");
            File.Delete(stored);
            try
            {
                var prefs = new DownloadVideo.DownloadVideoPrefs();
                prefs.PendingDownloads.Add(new DownloadFile { ID = "1", Url = _baseUrl + "clip.mp4", Title = "clip", IsVideo = true });
                prefs.SavePendingDownloads();
                // WPF writes a changed preference at once; Mono's WindowsBase does not tell, so it is written here.
                prefs.save(DownloadVideo.DownloadVideoPrefs.PendingDataProp);

                // MainWindow.resumePendingDownloads, once the window is loaded
                var manager = new GrabbersManager();
                var result = watch(manager);
                MediaGrabber added = null;
                manager.DownloadAdded += g => added = g;
                // A fresh prefs object reads the pending list back from the file, as the next
                // start would.
                foreach (DownloadFile file in new DownloadVideo.DownloadVideoPrefs().PendingDownloads)
                {
                    // IsVideo is set on the manager for each entry before that entry is resumed.
                    manager.IsVideo = file.IsVideo;
                    manager.resumeDownload(file, _output);
                }

                Assert.True(result.Done.Wait(TimeSpan.FromSeconds(120)), "the download never ended");
                Assert.Null(result.Failure);
                // DownloadAdded hands over the resumed grabber, which must keep the saved ID.
                Assert.Equal("1", added.ID);
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(added.targetPath));
            }
            finally
            {
                File.Delete(stored);
            }
        }

        [Fact]
        public void AudioOnly_IsDownloadedAndRemuxedForPlayers()
        {
            string source = makeMedia("song.m4a", "-f lavfi -i sine=d=1 -c:a aac");
            // Audio only, keeping the original format.
            var manager = new GrabbersManager { IsVideo = false, AudioFormat = FormatOutput.Original };
            var result = watch(manager);

            MediaGrabber grabber = manager.addDownload(_baseUrl + "song.m4a", _output);

            Assert.True(result.Done.Wait(TimeSpan.FromSeconds(120)), "the download never ended");
            Assert.Null(result.Failure);
            Assert.Equal(Path.Combine(_output, "song.m4a"), grabber.targetPath);
            // Only the final file may be left in the output folder.
            Assert.Equal(new[] { grabber.targetPath }, Directory.GetFiles(_output));
            Assert.Contains("m4a", probeFormat(grabber.targetPath));
            // BytesReceived must equal the served file's length exactly.
            Assert.Equal(new FileInfo(source).Length, grabber.BytesReceived);
            Assert.Null(grabber.Info.partialFile);
            Assert.False(File.Exists(grabber.Info.audioPartialFile));
        }

        // A page with only its address: the audio is taken out of what it serves, here a video
        // with no sound, so nothing comes out and the downloaded file is kept.
        [Fact]
        public void AudioThatCannotBeExtracted_LeavesTheDownloadedFile()
        {
            string source = makeMedia("silent.mp4", "-f lavfi -i testsrc=d=1:s=160x120 -c:v mpeg4 -an");
            // A minimal page with no formats list: only a title, an extension and the address.
            var page = new Dictionary<string, object> { { "title", "silent" }, { "ext", "mp4" }, { "webpage_url", _baseUrl + "silent.mp4" } };
            var grabber = new MediaGrabber(new MediaInfo { url = _baseUrl + "silent.mp4" }, false, false) { DownloadPath = _output };
            var done = new ManualResetEventSlim();
            grabber.DownloadCompleted += (i, ui, g) => done.Set();
            grabber.DownloadFailed += (i, g, ui, ex) => done.Set();

            // parseVideoInfo returns its resulting state directly, so the analysis is checked
            // before the download starts.
            Assert.Equal(DownloadState.Analyzed, grabber.parseVideoInfo(page));
            grabber.downloadParsedVideo(false, false);

            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "the download never ended");
            // Either end event sets done; the test only checks that the served video is left
            // unchanged at targetPath.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(grabber.targetPath));
        }

        // The items of a playlist are analysed at the same time, each taking a name in the folder.
        [Fact]
        public void ItemsAnalysedAtOnce_TakeDifferentNames()
        {
            // Every grabber gets this same page with one audio format of known size, so all of
            // them start from the same title.
            var page = new Dictionary<string, object>
            {
                { "title", Guid.NewGuid().ToString("N") }, { "ext", "m4a" },
                { "formats", new object[] { new Dictionary<string, object> { { "url", _baseUrl + "song.m4a" }, { "ext", "m4a" }, { "protocol", "http" }, { "acodec", "mp4a.40.2" }, { "filesize", 1000 } } } },
            };
            var grabbers = new List<MediaGrabber>();
            for (int round = 0; round < 20; round++)
            {
                // 20 grabbers per round, all writing to the same output folder.
                var items = Enumerable.Range(0, 20).Select(i => new MediaGrabber(new MediaInfo { url = _baseUrl + "song.m4a", parent = new MediaInfo() }, false, false) { DownloadPath = _output }).ToList();
                // The barrier releases all 20 threads together, so their parseVideoInfo calls
                // overlap as much as possible.
                var start = new Barrier(items.Count);
                var threads = items.Select(g => new Thread(() => { start.SignalAndWait(); g.parseVideoInfo(page); })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                grabbers.AddRange(items);
            }

            // Across 20 rounds of 20, all 400 target paths must be distinct.
            Assert.Equal(grabbers.Count, grabbers.Select(g => g.targetPath).Distinct().Count());
        }

        [Fact]
        public void SeparateVideoAndAudio_AreDownloadedInParallelAndMerged_AndTheirTempFilesDeleted()
        {
            makeMedia("video.mp4", "-f lavfi -i testsrc=d=1:s=160x120 -c:v mpeg4 -an");
            makeMedia("audio.m4a", "-f lavfi -i sine=d=1 -c:a aac");
            // Two formats: video only (acodec none, height 120) and audio only (vcodec none, abr
            // 128), fetched separately and merged into one file.
            var page = new Dictionary<string, object>
            {
                { "title", "movie" }, { "ext", "mp4" },
                { "formats", new object[]
                    {
                        new Dictionary<string, object> { { "format_id", "v" }, { "url", _baseUrl + "video.mp4" }, { "ext", "mp4" }, { "protocol", "http" }, { "vcodec", "mp4v" }, { "acodec", "none" }, { "height", 120 } },
                        new Dictionary<string, object> { { "format_id", "a" }, { "url", _baseUrl + "audio.m4a" }, { "ext", "m4a" }, { "protocol", "http" }, { "vcodec", "none" }, { "acodec", "mp4a.40.2" }, { "abr", 128 } },
                    } },
            };
            // With subtitles on: the page has none, so only the merged file is left.
            var grabber = new MediaGrabber(new MediaInfo { url = _baseUrl + "video.mp4" }, true, true) { DownloadPath = _output };
            var done = new ManualResetEventSlim();
            Exception failure = null;
            grabber.DownloadCompleted += (i, ui, g) => done.Set();
            grabber.DownloadFailed += (i, g, ui, ex) => { failure = ex; done.Set(); };

            Assert.Equal(DownloadState.Analyzed, grabber.parseVideoInfo(page));
            grabber.downloadParsedVideo(true, false);

            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "the download never ended");
            Assert.Null(failure);
            Assert.Equal(Path.Combine(_output, "movie.mp4"), grabber.targetPath);
            Assert.Equal(new[] { grabber.targetPath }, Directory.GetFiles(_output));
            // Both temporary parts recorded in Info must be deleted after the merge.
            Assert.False(File.Exists(grabber.Info.partialFile), "temp video left");
            Assert.False(File.Exists(grabber.Info.audioPartialFile), "temp audio left");
            Assert.Equal(DownloadState.Finished, grabber.State);
        }

        [Fact]
        public void ConvertToMp4_TakesTheWebmFormatsWhenThePageHasNoOther()
        {
            // Only webm formats: a 1000-byte video and a 100-byte audio.
            var page = new Dictionary<string, object>
            {
                { "title", "clip" }, { "ext", "webm" },
                { "formats", new object[]
                    {
                        new Dictionary<string, object> { { "format_id", "v" }, { "url", _baseUrl + "v.webm" }, { "ext", "webm" }, { "protocol", "http" }, { "vcodec", "vp9" }, { "acodec", "none" }, { "height", 720 }, { "filesize", 1000 } },
                        new Dictionary<string, object> { { "format_id", "a" }, { "url", _baseUrl + "a.webm" }, { "ext", "webm" }, { "protocol", "http" }, { "vcodec", "none" }, { "acodec", "opus" }, { "abr", 160 }, { "filesize", 100 } },
                    } },
            };
            var grabber = new MediaGrabber(new MediaInfo { url = _baseUrl + "v.webm" }, true, false) { DownloadPath = _output };
            // The option start() sets from the user's choice.
            typeof(MediaGrabber).GetField("_convertOptions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(grabber, ConvertOptions.ConvertToMp4);

            Assert.Equal(DownloadState.Analyzed, grabber.parseVideoInfo(page));
            Assert.Equal("webm", grabber.VidExt);
            // fullSize adds up both chosen formats: 1000 + 100 = 1100.
            Assert.Equal(1100, grabber.Info.fullSize);
            // VidExt stays webm, while the target takes .mp4 from the conversion option.
            Assert.Equal(Path.Combine(_output, "clip.mp4"), grabber.targetPath);
        }

        // A missing page is the server's answer (HTTP 404), not a lost connection to retry.
        [Theory]
        [InlineData("page.html")]
        [InlineData("missing.html")]
        public void APageWithNoMedia_OrNoPage_IsReportedFailed(string page)
        {
            // page.html is written for both cases; missing.html is never created, so the server
            // answers 404 for it.
            File.WriteAllText(Path.Combine(_site, "page.html"), "<html><body>No media here</body></html>");
            var manager = new GrabbersManager { IsVideo = true };
            var result = watch(manager);

            MediaGrabber grabber = manager.addDownload(_baseUrl + page, _output);

            Assert.True(result.Done.Wait(TimeSpan.FromSeconds(60)), "the failure was never reported");
            Assert.False(result.Completed);
            // Both cases must surface the same localized videoNotFound message.
            Assert.Equal(DownloaderCommon.Properties.Strings.videoNotFound, result.Failure.Message);
            Assert.Equal(DownloadState.AnalyzingFailed, grabber.State);
            Assert.Empty(Directory.GetFiles(_output));
        }
    }
}
