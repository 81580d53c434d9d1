using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CSCore.CoreAudioAPI;
using CSCore.MediaFoundation;
using CSCore.SoundIn;
using RecordCommon.Properties;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>
    /// The recorder: the screen goes through ffmpeg into the video part, each sound source through a
    /// capture and an AAC encoder into an audio part (FilesHelper plans the files). On stop the parts
    /// are merged into the final file and removed, unless the parts are to be kept. It is also what
    /// the preferences panel and the floating window bind to.
    /// </summary>
    public class RecordHelper : INotifyPropertyChanged
    {
        internal const string NoSoundId = "none";
        const string LoopbackId = "loopback";
        const string MicPrefix = "mic|";
        const string MixedPrefix = "mixed|";

        /// <summary>The ffmpeg program: next to the tool, else on the PATH.</summary>
        public static string FfmpegPath { get; set; } = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"))
            ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe") : "ffmpeg";

        /// <summary>
        /// The ffmpeg input that captures the screen; {0} is the frame rate, {1} 1 or 0 for the mouse
        /// pointer, {2} the area options. Windows' desktop by default.
        /// </summary>
        public static string ScreenInput { get; set; } = "-f gdigrab -framerate {0} -draw_mouse {1} {2} -i desktop";

        /// <summary>Seconds of countdown before the next recording starts.</summary>
        public static int Delay { private get; set; }

        readonly RecordPreferences _prefs;
        readonly bool _keepParts;
        readonly object _sync = new object();
        Process _video;
        readonly List<(WasapiCapture capture, MediaFoundationEncoder encoder)> _audio = new List<(WasapiCapture, MediaFoundationEncoder)>();
        Task _postProcess;
        bool _recording, _postProcessing, _countdownVisible, _isArea;
        int _countdown;

        // What the running application does around a recording (none when made without it).
        Action<bool> _recordingChanged;
        Action _finished;
        Action<int> _startCountdown;
        Action _stopCountdown;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when a recording has ended and its files are in place.</summary>
        public event Action<RecordResult> Finished;

        /// <summary>The recorder of the running RecordApplication.</summary>
        public RecordHelper() : this(RecordApplication.Prefs, RecordApplication.KeepPartsFiles)
        {
            wireApplication();
        }

        internal RecordHelper(RecordPreferences prefs, bool keepParts)
        {
            _prefs = prefs;
            _keepParts = keepParts;
            AudioSources = listAudioSources();
        }

        #region Bindable state

        public bool IsRecordInProgress { get => _recording; private set => set(ref _recording, value, nameof(IsRecordInProgress)); }
        public bool IsInPostProcess { get => _postProcessing; private set => set(ref _postProcessing, value, nameof(IsInPostProcess)); }
        public bool DelayCounterVisible { get => _countdownVisible; private set => set(ref _countdownVisible, value, nameof(DelayCounterVisible)); }
        /// <summary>Seconds left before the recording starts.</summary>
        public int Countdown { get => _countdown; private set => set(ref _countdown, value, nameof(Countdown)); }

        public IList<CaptureEndPoint> AudioSources { get; }

        public CaptureEndPoint AudioSource
        {
            get => AudioSources.FirstOrDefault(s => s.Id == _prefs.AudioSource) ?? AudioSources[0];
            set { _prefs.AudioSource = value?.Id ?? NoSoundId; raise(nameof(AudioSource)); }
        }

        public RecordQuality Quality
        {
            get => _prefs.Quality;
            set { _prefs.Quality = value; raise(nameof(Quality)); }
        }

        public bool ShowCursor
        {
            get => _prefs.ShowCursor;
            set { _prefs.ShowCursor = value; raise(nameof(ShowCursor)); }
        }

        /// <summary>The screen area to record for <see cref="RecordType.Area"/> (left, top, width, height), set by the tool's picker.</summary>
        public System.Drawing.Rectangle? CaptureArea { get; set; }

        void set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                raise(name);
            }
        }

        void raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>No sound, each microphone, the speakers, and each microphone with the speakers.</summary>
        static IList<CaptureEndPoint> listAudioSources()
        {
            var list = new List<CaptureEndPoint> { new CaptureEndPoint(NoSoundId, Strings.noSound, AudioDevType.None) };
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    var microphones = enumerator.EnumAudioEndpoints(DataFlow.Capture, DeviceState.Active).ToList();
                    foreach (MMDevice mic in microphones)
                        list.Add(new CaptureEndPoint(MicPrefix + mic.DeviceID, mic.FriendlyName, AudioDevType.Microphone, false, mic.DeviceID));
                    list.Add(new CaptureEndPoint(LoopbackId, Strings.systemSound, AudioDevType.Loopback));
                    foreach (MMDevice mic in microphones)
                        list.Add(new CaptureEndPoint(MixedPrefix + mic.DeviceID, string.Format(Strings.micAndSystemSound, mic.FriendlyName), AudioDevType.Microphone, true, mic.DeviceID));
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to list the sound devices: {0}", e.Message);
            }
            return list;
        }

        #endregion

        #region Start and stop

        /// <summary>Starts a recording, after the countdown when a delay is set.</summary>
        public void doStartRecord()
        {
            if (IsRecordInProgress || DelayCounterVisible)
                return;
            // The files of the last recording are still being merged.
            _postProcess?.Wait();
            if (Delay > 0 && _startCountdown != null)
            {
                DelayCounterVisible = true;
                Countdown = Delay;
                _startCountdown(Delay);
                return;
            }
            startRecording();
        }

        /// <summary>One second of the countdown has passed; at zero the recording starts.</summary>
        internal void countdownTick()
        {
            if (!DelayCounterVisible)
                return;
            Countdown--;
            if (Countdown > 0)
                return;
            DelayCounterVisible = false;
            _stopCountdown?.Invoke();
            startRecording();
        }

        void startRecording()
        {
            lock (_sync)
            {
                CaptureEndPoint source = AudioSource;
                FilesHelper.update(source);
                try
                {
                    if (FilesHelper.HasAudio)
                        startAudio(source);
                    startVideo();
                }
                catch (Exception e)
                {
                    Logging.PTLog("Failed to start recording: {0}", e.Message);
                    stopParts();
                    end(RecordResult.RecordInitFailed);
                    return;
                }
                IsRecordInProgress = true;
            }
            _recordingChanged?.Invoke(true);
        }

        void startAudio(CaptureEndPoint source)
        {
            var captures = new List<WasapiCapture>();
            using (var enumerator = new MMDeviceEnumerator())
            {
                if (source.DevType == AudioDevType.Microphone)
                    captures.Add(new WasapiCapture { Device = enumerator.EnumAudioEndpoints(DataFlow.Capture, DeviceState.Active).FirstOrDefault(d => d.DeviceID == source.DeviceId) });
                if (source.DevType == AudioDevType.Loopback || source.isMixed)
                    captures.Add(new WasapiLoopbackCapture());
            }
            string[] parts = FilesHelper.getAudioParts();
            for (int i = 0; i < captures.Count && i < parts.Length; i++)
            {
                WasapiCapture capture = captures[i];
                capture.Initialize();
                var encoder = MediaFoundationEncoder.CreateAACEncoder(capture.WaveFormat, parts[i]);
                capture.DataAvailable += (s, e) => encoder.Write(e.Data, e.Offset, e.ByteCount);
                _audio.Add((capture, encoder));
                capture.Start();
            }
        }

        void startVideo()
        {
            int fps, crf;
            switch (Quality)
            {
                case RecordQuality.Low: fps = 10; crf = 32; break;
                case RecordQuality.High: fps = 30; crf = 20; break;
                default: fps = 15; crf = 26; break;
            }
            System.Drawing.Rectangle? area = _isArea ? CaptureArea : null;
            string areaOptions = area.HasValue
                ? $"-offset_x {area.Value.X} -offset_y {area.Value.Y} -video_size {area.Value.Width & ~1}x{area.Value.Height & ~1}"
                : string.Empty;
            string input = string.Format(ScreenInput, fps, ShowCursor ? 1 : 0, areaOptions);
            _video = Process.Start(new ProcessStartInfo(FfmpegPath)
            {
                Arguments = $"-y -loglevel error {input} -c:v libx264 -preset veryfast -crf {crf} -pix_fmt yuv420p -vf \"pad=ceil(iw/2)*2:ceil(ih/2)*2\" \"{FilesHelper.getVideoPartFile()}\"",
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true,
            });
        }

        /// <summary>Stops the countdown, or the recording; the parts are then merged in the background.</summary>
        public void doStopRecord()
        {
            if (DelayCounterVisible)
            {
                DelayCounterVisible = false;
                _stopCountdown?.Invoke();
                return;
            }
            bool videoOk;
            lock (_sync)
            {
                if (!IsRecordInProgress)
                    return;
                videoOk = stopParts();
                IsRecordInProgress = false;
                IsInPostProcess = true;
            }
            _recordingChanged?.Invoke(false);

            if (!videoOk)
                end(RecordResult.Failed);
            else if (FilesHelper.NeedMerge)
                _postProcess = Task.Run(() => end(merge()));
            else
                end(RecordResult.Stopped);
        }

        /// <summary>Ends the video and the sound captures; false when the video was not written.</summary>
        bool stopParts()
        {
            foreach (var (capture, encoder) in _audio)
            {
                capture.Stop();
                encoder.Dispose();
                capture.Dispose();
            }
            _audio.Clear();

            if (_video == null)
                return false;
            try
            {
                // "q" asks ffmpeg to finish the file.
                _video.StandardInput.Write("q");
                _video.StandardInput.Close();
            }
            catch (IOException) { }
            if (!_video.WaitForExit(15000))
                _video.Kill();
            bool ok = _video.ExitCode == 0 && File.Exists(FilesHelper.getVideoPartFile());
            _video.Dispose();
            _video = null;
            return ok;
        }

        /// <summary>The video part with the sound parts (mixed when there are two) into the final file.</summary>
        static RecordResult merge()
        {
            string[] audio = FilesHelper.getAudioParts().Where(File.Exists).ToArray();
            if (audio.Length == 0)
                return RecordResult.MergeFailed;
            string inputs = string.Join(" ", new[] { FilesHelper.getVideoPartFile() }.Concat(audio).Select(f => $"-i \"{f}\""));
            string map = audio.Length == 1
                ? "-map 0:v -map 1:a"
                : $"-filter_complex \"{string.Concat(Enumerable.Range(1, audio.Length).Select(i => $"[{i}:a]"))}amix=inputs={audio.Length}:duration=longest[a]\" -map 0:v -map \"[a]\"";
            using (var ffmpeg = Process.Start(new ProcessStartInfo(FfmpegPath)
            {
                Arguments = $"-y -loglevel error {inputs} {map} -c:v copy -c:a aac \"{FilesHelper.FinalFilePath}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            }))
            {
                ffmpeg.WaitForExit();
                return ffmpeg.ExitCode == 0 ? RecordResult.Stopped : RecordResult.MergeFailed;
            }
        }

        /// <summary>Removes what the result leaves behind (the parts stay when they are to be kept) and reports it.</summary>
        void end(RecordResult result)
        {
            if (!_keepParts)
                FilesHelper.cleanup(result);
            else if (result != RecordResult.Stopped)
                FilesHelper.cleanup(RecordResult.MergeFailed);
            Logging.PTLog("Recording ended: {0}, {1}", result, FilesHelper.FinalFilePath);
            IsInPostProcess = false;
            Finished?.Invoke(result);
            _finished?.Invoke();
        }

        /// <summary>Ends a recording or countdown and waits for the merge, before the application exits.</summary>
        public void finalize()
        {
            if (DelayCounterVisible)
                doStopRecord();
            doStopRecord();
            _postProcess?.Wait();
        }

        #endregion

        #region The running application

        /// <summary>
        /// The agent's icon blinks while recording; the countdown shows in a floating window; when a
        /// recording has ended the application exits if nothing else keeps it.
        /// </summary>
        void wireApplication()
        {
            _isArea = RecordApplication.ToolType == RecordType.Area;
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            var blink = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromMilliseconds(500) };
            bool lit = false;
            blink.Tick += (s, e) => RecordApplication.sendBlinkToAgent(lit = !lit);
            _recordingChanged = recording => dispatcher.BeginInvoke(new Action(() =>
            {
                blink.IsEnabled = recording;
                RecordApplication.sendBlinkToAgent(lit = recording);
            }));
            _finished = () => dispatcher.BeginInvoke(new Action(RecordApplication.shutdownIfPossible));

            FloatingWindow countdownWindow = null;
            var seconds = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromSeconds(1) };
            seconds.Tick += (s, e) =>
            {
                if (Countdown > 1)
                    countdownWindow._textBlock.Text = string.Format(Strings.countdown, Countdown - 1);
                countdownTick();
            };
            _startCountdown = delay =>
            {
                countdownWindow = new FloatingWindow(string.Format(Strings.countdown, delay));
                countdownWindow.Show();
                seconds.Start();
            };
            _stopCountdown = () =>
            {
                seconds.Stop();
                countdownWindow?.Close();
                countdownWindow = null;
            };
        }

        #endregion
    }
}
