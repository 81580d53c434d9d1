/*
 * Records short clips with RecordHelper into a per-instance temp folder and inspects the results
 * with ffprobe. The constructor points FilesHelper's folder preferences at that folder and swaps
 * RecordHelper.ScreenInput for a generated gray source. Both are static, so Dispose restores
 * ScreenInput and FfmpegPath and deletes the folder. record starts a recording, lets it run for
 * 1.5 seconds, stops it and waits for Finished; streams lists the kinds of stream in a file. The
 * cases cover merging with a microphone, keeping the parts of a mixed source, recording without
 * sound, a start that fails, and the native file-name callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RecordCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Recordings go through RecordHelper and FilesHelper to a temp output folder. The screen is
    /// ffmpeg's generated picture (there is no desktop here) and the sound comes from the CSCore
    /// stand-in's devices; ffmpeg encodes and merges as it does on Windows.
    /// </summary>
    public class RecordCommonTests : IDisposable
    {
        readonly string _out = Path.Combine(Path.GetTempPath(), "RecordCommonTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The static values are saved first so Dispose can put them back for later tests.
        /// </summary>
        readonly string _screenInput = RecordHelper.ScreenInput;
        readonly string _ffmpeg = RecordHelper.FfmpegPath;
        readonly RecordPreferences _prefs = new RecordPreferences("RecordCommonTests");

        public RecordCommonTests()
        {
            Directory.CreateDirectory(_out);
            var folder = new FolderPreferences(PreferencesOutputFolders.ScreenCapture, "RecordCommonTests");
            folder.setFolder(KnownFolders.Custom, _out);
            FilesHelper.FolderPrefs = folder;
            // A 160x120 gray picture from ffmpeg's lavfi input, with a {0} slot left for the rate.
            RecordHelper.ScreenInput = "-f lavfi -i color=c=gray:s=160x120:r={0}";
        }

        public void Dispose()
        {
            RecordHelper.ScreenInput = _screenInput;
            RecordHelper.FfmpegPath = _ffmpeg;
            Directory.Delete(_out, true);
        }

        static RecordResult record(RecordHelper recorder)
        {
            var done = new ManualResetEventSlim();
            // Starts as Failed; the wait below makes sure Finished has replaced it.
            RecordResult result = RecordResult.Failed;
            // Subscribed before the start, so a result raised during the start is not missed.
            recorder.Finished += r => { result = r; done.Set(); };
            recorder.doStartRecord();
            Assert.True(recorder.IsRecordInProgress);
            Thread.Sleep(1500);
            recorder.doStopRecord();
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the recording did not end");
            Assert.False(recorder.IsRecordInProgress);
            // By the time Finished arrives, recording and post-processing are both over.
            Assert.False(recorder.IsInPostProcess);
            return result;
        }

        static string streams(string file)
        {
            // Asking only for codec_type, with no section names, gives one word per stream, such
            // as video or audio, on its own line.
            var info = new ProcessStartInfo("ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(info))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Line ends are made uniform so the stream kinds join as, for example,
                // "video,audio".
                return text.Replace("\r", "").Trim().Replace("\n", ",");
            }
        }

        [Fact]
        public void AMicrophoneRecording_IsMergedIntoThePlannedFile_AndItsPartsAreRemoved()
        {
            // A microphone source, so there is one audio part to merge with the video.
            _prefs.AudioSource = "mic|standin-capture";

            RecordResult result = record(new RecordHelper(_prefs, false));

            Assert.Equal(RecordResult.Stopped, result);
            Assert.Equal(_out, Path.GetDirectoryName(FilesHelper.FinalFilePath));
            // The final name follows a fixed pattern built from the date and time.
            Assert.Matches(@"^Recording \d{4}-\d\d-\d\d at \d\d\.\d\d\.\d\d\.mp4$", Path.GetFileName(FilesHelper.FinalFilePath));
            Assert.Equal("video,audio", streams(FilesHelper.FinalFilePath));
            // Without kept parts, the temp folder of parts is gone once the merge is done.
            Assert.False(Directory.Exists(FilesHelper.TempFolder));
        }

        [Fact]
        public void KeptParts_StayBesideTheMergedFile_OneAudioPartPerSourceOfAMixedEndpoint()
        {
            _prefs.AudioSource = "mixed|standin-capture";

            // The second argument keeps the parts. The mixed source gives two audio parts, each
            // checked to hold only audio.
            RecordResult result = record(new RecordHelper(_prefs, true));

            Assert.Equal(RecordResult.Stopped, result);
            Assert.Equal("video,audio", streams(FilesHelper.FinalFilePath));
            Assert.Equal("video", streams(FilesHelper.getVideoPartFile()));
            Assert.Equal(2, FilesHelper.getAudioParts().Length);
            foreach (string part in FilesHelper.getAudioParts())
                Assert.Equal("audio", streams(part));
            // Kept parts stay on disk, so the test removes them itself.
            Directory.Delete(FilesHelper.TempFolder, true);
        }

        [Fact]
        public void WithoutSound_TheVideoIsWrittenStraightToTheFinalFile()
        {
            _prefs.AudioSource = "none";

            RecordResult result = record(new RecordHelper(_prefs, false));

            Assert.Equal(RecordResult.Stopped, result);
            // With no sound there is nothing to merge, so the video part is the final file itself.
            Assert.Equal(FilesHelper.FinalFilePath, FilesHelper.getVideoPartFile());
            Assert.Equal("video", streams(FilesHelper.FinalFilePath));
        }

        [Fact]
        public void ARecordingThatCannotStart_EndsAsInitFailed_AndLeavesNoFiles()
        {
            _prefs.AudioSource = "mic|standin-capture";
            // A path to a program that does not exist makes the start fail.
            RecordHelper.FfmpegPath = Path.Combine(_out, "no-such-ffmpeg");
            var recorder = new RecordHelper(_prefs, false);
            RecordResult? result = null;
            recorder.Finished += r => result = r;

            recorder.doStartRecord();

            // Checked right after doStartRecord, so the failure is reported before that call
            // returns.
            Assert.Equal(RecordResult.RecordInitFailed, result);
            Assert.False(recorder.IsRecordInProgress);
            Assert.Empty(Directory.GetFiles(_out));
            Assert.False(Directory.Exists(FilesHelper.TempFolder));
        }

        [Fact]
        public void TheFileNameCallback_CopiesOnlyWhenTheBufferFits_AndAlwaysGivesTheLength()
        {
            _prefs.AudioSource = "mic|standin-capture";
            // update sets up the part names from the recorder's audio source without starting a
            // recording.
            FilesHelper.update(new RecordHelper(_prefs, false).AudioSource);
            string audio = FilesHelper.getAudioPartFile(0);
            // 2048 bytes hold 1024 UTF-16 chars, the size given in the second call.
            IntPtr buffer = Marshal.AllocHGlobal(1024 * 2);
            try
            {
                // A sentinel 'x' in the first char shows whether anything was copied.
                Marshal.WriteInt16(buffer, 'x');
                // Index 1 names the first audio part, as the comparison with getAudioPartFile(0)
                // shows. With a buffer one char too small, the length still comes back but the
                // sentinel stays, so nothing was written.
                Assert.Equal(audio.Length, FilesHelper.getFileName(1, buffer, audio.Length - 1));
                Assert.Equal('x', (char)Marshal.ReadInt16(buffer));

                Assert.Equal(audio.Length, FilesHelper.getFileName(1, buffer, 1024));
                Assert.Equal(audio, Marshal.PtrToStringUni(buffer, audio.Length));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                // The parts folder is removed here, since nothing else clears it in this test.
                Directory.Delete(FilesHelper.TempFolder, true);
            }
        }
    }
}
