/*
 * Drives real audio conversions end to end. A generated WAV tone, or a file that is not media,
 * goes to a ConversionsManager, is probed, and is started from the ParsingCompleted handler. The
 * test then waits until a completion or failure event sets a shared wait handle, and checks the
 * output on disk and with ffprobe. The cases cover two output containers, a non-media input, a
 * source deleted before ffmpeg runs, unwritable destinations, the desktop fallback with a name
 * clash, and cancelling midway. Each test makes its own GUID-named temp folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ConvertCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// ConvertAudio's conversions as its window drives them: ConversionsManager.AddGrabber (audio),
    /// ParseVideoParams (ffprobe), Start on ParsingCompleted (ffmpeg), then ConversionCompleted or
    /// ConversionFailed. Needs Debian's ffmpeg.
    /// </summary>
    public class ConvertCommonTests
    {
        static string newFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "convert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A mono 16-bit 8 kHz WAV of a 440 Hz tone.</summary>
        static string writeWav(string dir, double seconds)
        {
            // Always named tone.wav, which is why every test expects an output named tone plus the
            // new extension.
            string path = Path.Combine(dir, "tone.wav");
            // The sample count is rate times seconds, truncated: one second gives 8000 samples, or
            // 16000 data bytes.
            int rate = 8000, samples = (int)(rate * seconds);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Standard RIFF/WAVE header. The RIFF size is the 36 header bytes that follow it
                // plus the data, so 16036 for one second. The "fmt " chunk has size 16, format 1
                // (PCM) and one channel.
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                // The byte rate is the sample rate times two bytes per sample; block align is 2
                // and there are 16 bits per sample.
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples * 2);
                // Each sample is a 440 Hz sine at amplitude 8000, well inside the 16-bit range of
                // ±32767.
                for (int i = 0; i < samples; i++)
                    w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            }
            return path;
        }

        static string probeFormat(string path)
        {
            // Asks ffprobe for the container's format name alone, with no section wrapper and no
            // key, so stdout is a bare name that can be compared directly.
            var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=format_name -of default=nw=1:nk=1 \"" + path + "\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var p = Process.Start(info))
            {
                string text = p.StandardOutput.ReadToEnd().Trim();
                // All of stdout is read before waiting for exit, so a full pipe cannot stall the
                // child process.
                p.WaitForExit();
                return text;
            }
        }

        /// <summary>
        /// Shared between the engine's event handlers and the test thread. Done is the only
        /// synchronisation, and the test reads the other fields only after Done is set.
        /// </summary>
        class Run
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            /// <summary>
            /// Parsed holds whatever state parsing reported. Failed stays null unless
            /// ConversionFailed fires; it then carries that state, Failed or Cancelled in these
            /// tests.
            /// </summary>
            public ConvertEngine.ConversionState? Parsed, Failed;
            public bool Completed;
            /// <summary>
            /// Largest percent reported so far; the cancel test uses it to show the run stopped
            /// short of 100.
            /// </summary>
            public int MaxProgress;
        }

        /// <summary>Adds and probes the file, and starts converting it once parsed, as the items do.</summary>
        static (ConvertEngine, Run) convert(string file, AudioOutputContainer container, string outDir, Action<ConvertEngine> onProgress = null, KnownFolders location = KnownFolders.Custom)
        {
            // The container enum is passed as its int, and isVideo false selects audio.
            var engine = new ConversionsManager().AddGrabber(file, (int)container, isVideo: false);
            var run = new Run();
            engine.ParsingCompleted += (e, state) =>
            {
                run.Parsed = state;
                // Only a successful parse starts the conversion; with any other state nothing is
                // started, and the test waits on the failure event.
                if (state == ConvertEngine.ConversionState.Parsed)
                    e.Start(new ConvertAudioPrefParams(location, e.AudioContainerFromExt, outDir));
            };
            engine.ConversionProgress += (e, percent, size) =>
            {
                run.MaxProgress = Math.Max(run.MaxProgress, percent);
                onProgress?.Invoke(e);
            };
            engine.ConversionCompleted += e => { run.Completed = true; run.Done.Set(); };
            engine.ConversionFailed += (e, state) => { run.Failed = state; run.Done.Set(); };
            // Probing starts last, after every handler is attached, so no event can fire before
            // the test listens.
            engine.ParseVideoParams(file);
            return (engine, run);
        }

        [Theory]
        [InlineData(AudioOutputContainer.MP3, ".mp3", "mp3", KnownFolders.Custom)]
        // Same as source, the first run's default: the folder preference gives no path.
        [InlineData(AudioOutputContainer.OGG, ".ogg", "ogg", KnownFolders.SameAsSource)]
        public void AWavIsProbedAndConvertedToTheChosenAudioFormat(AudioOutputContainer container, string ext, string format, KnownFolders location)
        {
            string dir = newFolder();
            // SameAsSource passes no output folder, so the destination is expected in the source
            // folder itself.
            string outDir = location == KnownFolders.SameAsSource ? null : newFolder();
            string wav = writeWav(dir, 1);

            var (engine, run) = convert(wav, container, outDir, location: location);

            Assert.True(run.Done.Wait(TimeSpan.FromSeconds(60)), "no end of conversion");
            Assert.Equal(ConvertEngine.ConversionState.Parsed, run.Parsed);
            Assert.Null(run.Failed);
            Assert.True(run.Completed);
            Assert.Equal(Path.Combine(outDir ?? dir, "tone" + ext), engine.DestVideoPath);
            Assert.True(File.Exists(engine.DestVideoPath));
            Assert.Equal(format, probeFormat(engine.DestVideoPath));
            Assert.Equal(ConvertEngine.ConversionState.Converted, engine._state);
            // A fresh manager must report no active conversion once this one is converted; the
            // cancel test shows that such a fresh manager also reaches engines added through
            // another.
            Assert.False(new ConversionsManager().hasActiveConversion());
            // "Cancel all" leaves a finished conversion as it is.
            new ConversionsManager().cancelAll();
            Assert.Equal(ConvertEngine.ConversionState.Converted, engine._state);
        }

        [Fact]
        public void AFileThatIsNotMedia_IsReportedFailed_AndNeverConverted()
        {
            string dir = newFolder(), outDir = newFolder();
            string file = Path.Combine(dir, "notes.mp3");
            File.WriteAllText(file, "this is not audio");
            var manager = new ConversionsManager();
            // Starts at -1, so the final assert proves calcTotalProgress raised
            // OverallProgressChanged with 0 rather than never raising it.
            double lastProgress = -1;
            manager.OverallProgressChanged += (s, progress, state) => lastProgress = progress;

            var (engine, run) = convert(file, AudioOutputContainer.WAV, outDir);

            Assert.True(run.Done.Wait(TimeSpan.FromSeconds(30)), "no failure reported");
            Assert.Equal(ConvertEngine.ConversionState.Failed, run.Failed);
            Assert.True(engine.IsFailed);
            // A file that failed to probe must produce no output file.
            Assert.Empty(Directory.GetFiles(outDir));
            Assert.False(manager.hasActiveConversion());
            manager.calcTotalProgress();
            Assert.Equal(0, lastProgress);
        }

        [Fact]
        public void AnFfmpegFailure_IsReportedAndLeavesNoFile()
        {
            string dir = newFolder(), outDir = newFolder();
            string wav = writeWav(dir, 1);
            // The handlers are wired by hand rather than through convert, because the parse
            // handler must delete the source and then start whatever the parse state is.
            var engine = new ConversionsManager().AddGrabber(wav, (int)AudioOutputContainer.MP3, isVideo: false);
            var done = new ManualResetEventSlim();
            ConvertEngine.ConversionState? failed = null;
            bool completed = false;
            // The source goes away between probing and converting, so ffmpeg cannot read it.
            engine.ParsingCompleted += (e, state) =>
            {
                File.Delete(wav);
                e.Start(new ConvertAudioPrefParams(KnownFolders.Custom, e.AudioContainerFromExt, outDir));
            };
            engine.ConversionCompleted += e => { completed = true; done.Set(); };
            engine.ConversionFailed += (e, state) => { failed = state; done.Set(); };
            engine.ParseVideoParams(wav);

            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the failure was never reported");
            Assert.False(completed);
            Assert.Equal(ConvertEngine.ConversionState.Failed, failed);
            Assert.Empty(Directory.GetFiles(outDir));
            Assert.False(new ConversionsManager().hasActiveConversion());
        }

        [Theory]
        // Custom chosen with no folder picked: there is no destination, and the worker throws
        // before ffmpeg runs.
        [InlineData(null)]
        // A folder gone by the time the result is copied there.
        [InlineData("gone")]
        public void AnOutputThatCannotBeWritten_IsReportedFailed(string folder)
        {
            string dir = newFolder();
            // null gives Custom with no folder; "gone" names a subfolder that is never created.
            var (engine, run) = convert(writeWav(dir, 1), AudioOutputContainer.MP3, folder == null ? null : Path.Combine(dir, folder));

            Assert.True(run.Done.Wait(TimeSpan.FromSeconds(60)), "the failure was never reported");
            Assert.False(run.Completed);
            Assert.Equal(ConvertEngine.ConversionState.Failed, run.Failed);
        }

        [Fact]
        public void AFolderThatRefusesWrites_SendsTheResultToTheDesktop_UnderAFreeName()
        {
            string dir = newFolder(), desktop = newFolder();
            // A file already named tone.mp3 on the substitute desktop forces the fallback to pick
            // another name, and that file must be left untouched.
            string kept = Path.Combine(desktop, "tone.mp3");
            File.WriteAllText(kept, "kept");
            string oldDesktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            // The desktop location is redirected through XDG_DESKTOP_DIR and restored in finally,
            // even when an assert fails.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                // /sys refuses new files, even to root.
                var (engine, run) = convert(writeWav(dir, 1), AudioOutputContainer.MP3, "/sys");

                Assert.True(run.Done.Wait(TimeSpan.FromSeconds(60)), "no end of conversion");
                Assert.True(run.Completed);
                // The free name inserts (1) before the extension.
                Assert.Equal(Path.Combine(desktop, "tone(1).mp3"), engine.DestVideoPath);
                Assert.Equal("kept", File.ReadAllText(kept));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", oldDesktop);
            }
        }

        [Fact]
        public void CancelStopsARunningConversion()
        {
            string dir = newFolder(), outDir = newFolder();
            // Two hours of sound: ffmpeg takes seconds over it, so the cancel reaches it while it runs.
            string wav = writeWav(dir, 7200);
            // Stays 0 until the first cancel. Interlocked.Exchange lets exactly one progress
            // callback call cancelAll, even if several callbacks arrive together.
            int cancelled = 0;

            // Waits for a progress above 0, so the cancel lands after ffmpeg has started.
            var (engine, run) = convert(wav, AudioOutputContainer.MP3, outDir,
                e => { if (e.Percent > 0 && Interlocked.Exchange(ref cancelled, 1) == 0) new ConversionsManager().cancelAll(); });

            Assert.True(run.Done.Wait(TimeSpan.FromSeconds(120)), "the cancellation never ended the conversion");
            Assert.Equal(1, cancelled);
            Assert.False(run.Completed);
            Assert.Equal(ConvertEngine.ConversionState.Cancelled, run.Failed);
            // A cancellation is reported through ConversionFailed as Cancelled, and progress must
            // never have reached 100.
            Assert.True(run.MaxProgress < 100);
            Assert.Empty(Directory.GetFiles(outDir));
            // Removes the large source: 7200 s × 8000 samples × 2 bytes = 115,200,000 bytes.
            File.Delete(wav);
        }
    }
}
