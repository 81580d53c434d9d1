/*
 * Converts one media file with the external ffmpeg tool after probing it with ffprobe, and reports
 * each step through events raised via Utils.execInDispatcher. ParseVideoParams runs ffprobe on a
 * new thread, and parsingReceived turns its JSON output into _inputParams. Start then runs
 * ThreadProc on the thread pool, which picks a free destination name, builds ffmpeg arguments from
 * _inputParams and runs ConvertVideoUsingFFMpeg into a temporary file. ffmpeg's stderr lines drive
 * progress in errorReceived, and completeConversion moves the temporary file into place or deletes
 * it. The shared _state field decides which of these steps still run, and Cancel kills ffmpeg and
 * marks the engine Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;
using ConvertCommon.Properties;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Linq;

namespace ConvertCommon
{
    /// <summary>
    /// Start relies on ParseVideoParams having finished with Parsed, because
    /// GenerateArgsFromParsedVideo reads the streams parsing stored, and with none it maps no
    /// stream at all. One instance handles one file. Its token source is never replaced, so a
    /// cancelled engine stays cancelled.
    /// </summary>
    public class ConvertEngine
    {
        /// <summary>
        /// Path.Combine with a single argument returns it unchanged, so this is the application
        /// base folder. Both tools run with it as their working directory.
        /// </summary>
        static string BASE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Tool locations are looked up once, when the class is first used, and are shared by every
        /// instance.
        /// </summary>
        static string FFMPEG_PATH = Utils.findProgram("ffmpeg.exe");
        static string FFPROBE_PATH = Utils.findProgram("ffprobe.exe");

        /// <summary>
        /// Source extensions counted as video or audio input, each lower case with a leading dot.
        /// List.Contains compares case-sensitively, so an extension must be lower-cased before it
        /// is tested against this list.
        /// </summary>
        public static readonly List<string> VIDEO_AUDIO_FORMATS = new List<string>
        {
            ".3g2",
            ".3g2",
            ".3gp",
            ".3gp",
            ".3gpp",
            ".aac",
            ".ac3",
            ".aiff",
            ".amr",
            ".ape",
            ".au",
            ".avi",
            ".caf",
            ".der",
            ".divx",
            ".dv",
            ".flac",
            ".flv",
            ".fly",
            ".m4a",
            ".m4b",
            ".m4r",
            ".m4v",
            ".m4v",
            ".mkv",
            ".mov",
            ".mp3",
            ".mp4",
            ".mp4",
            ".mpeg",
            ".mpg",
            ".oga",
            ".ogg",
            ".ogv",
            ".opus",
            ".pga",
            ".qt",
            ".rmvb",
            ".swf",
            ".ts",
            ".ts",
            ".vob",
            ".von",
            ".wav",
            ".web",
            ".webm",
            ".wem",
            ".wma",
            ".wmv",
            ".wmv",
            ".rm"
        };
        /// <summary>
        /// Every event is raised through Utils.execInDispatcher. ConversionProgress carries the
        /// percent and the estimated output Size in bytes. ConversionFailed and ParsingCompleted
        /// carry the state that triggered them.
        /// </summary>
        public event Action<ConvertEngine> ConversionCompleted;
        public event Action<ConvertEngine, int, long> ConversionProgress;
        public event Action<ConvertEngine, ConversionState> ConversionFailed;
        public event Action<ConvertEngine> VideoAddedToITunes;
        public event Action<ConvertEngine, ConversionState> StateChanged;
        public event Action<ConvertEngine, ConversionState> ParsingCompleted;

        /// <summary>
        /// Token taken from _tokenSource in the constructor. ThreadProc checks it between its
        /// steps.
        /// </summary>
        CancellationToken _cancelToken;
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Current stage of the engine. setState also raises StateChanged, while setParsingState
        /// writes the field directly without raising it.
        /// </summary>
        public ConversionState _state;
        private Process ffmpegProcess = null;
        private Process ffprobeProcess = null;
        private const string HOME_VIDEOS = "Home Videos";
        /// <summary>
        /// Accumulates ffprobe's JSON lines for parsingReceived until ffprobe's output ends.
        /// </summary>
        StringBuilder output = new StringBuilder();
        public String VideoFile { get; set; }
        public ConvertParams PrefParams { get; set; }
        /// <summary>
        /// Assigned a new GUID string in the constructor, since the initializer leaves it null.
        /// </summary>
        public string Id = null;
        public bool IsRunning = false;

        public bool IsReady = false;

        public InputParams _inputParams { get; set; }

        /// <summary>
        /// Largest frame count among the video streams GenerateArgsFromParsedVideo handles.
        /// errorReceived divides ffmpeg's current frame by it to get the percent.
        /// </summary>
        public long MaxFrames { get; set; }

        public bool IsVideo;

        /// <summary>
        /// The constructor sets only one of these two, depending on isVideo. The other keeps its
        /// default value.
        /// </summary>
        public VideoOutputContainer VideoContainerFromExt { get; private set; }

        public AudioOutputContainer AudioContainerFromExt { get; private set; }

        public bool IsFailed = false;
        private int _percent = 0;
        public int Percent
        {
            get
            {
                return _percent;
            }
        }
        /// <summary>
        /// TotalSize is the source size from ffprobe. Size estimates the bytes done as TotalSize
        /// scaled by the fraction of the duration ffmpeg reports as processed. Only time-based
        /// progress lines update it.
        /// </summary>
        public long TotalSize { get; private set; }
        public long Size { get; private set; }
        public string DestVideoPath { get; set; }
        /// <summary>
        /// ffmpeg writes here, in the system temp folder. completeConversion copies the result to
        /// DestVideoPath and deletes this file.
        /// </summary>
        private String TempVideoPath { get; set; }
        /// <summary>
        /// Serialises the copy or delete of the temporary file in completeConversion. Monitor locks
        /// are re-entrant, so the nested completeConversion call can take the lock again on the
        /// same thread.
        /// </summary>
        public object resource_lock = new object();
        /// <summary>
        /// container is the integer value of a VideoOutputContainer or an AudioOutputContainer, as
        /// isVideo says. It is only cast here, never checked against either enum.
        /// </summary>
        public ConvertEngine(String videoFile, int container, bool isVideo)
        {

            if (Id == null)
            {
                Id = Guid.NewGuid().ToString();
            }
            this.VideoFile = videoFile;
            if (isVideo)
            {
                this.VideoContainerFromExt = (VideoOutputContainer)container;
            }
            else
            {
                this.AudioContainerFromExt = (AudioOutputContainer)container;
            }
            _inputParams = new InputParams();
            this.IsVideo = isVideo;
            _cancelToken = _tokenSource.Token;
        }
        /// <summary>
        /// Returns without doing anything if the engine was cancelled through CancelFFmpeg. The
        /// conversion runs on the thread pool, and async void gives the caller nothing to await, so
        /// results arrive only through the events.
        /// </summary>
        public async void Start(ConvertParams prefParams)
        {
            if (_state == ConversionState.Cancelled)
            {
                return;
            }
            // Once Cancel has been called, the method stops here by throwing
            // OperationCanceledException instead of starting a conversion.
            _cancelToken.ThrowIfCancellationRequested();
            if (_cancelToken.IsCancellationRequested)
            {
                _cancelToken.ThrowIfCancellationRequested();
            }
            this.PrefParams = prefParams;

            try
            {
                // If the token is cancelled before the task starts, Task.Run never runs the
                // delegate and the await throws; the outer catch logs that. Non-cancellation
                // exceptions that ThreadProc rethrows also reach that catch.
                await Task.Run(() =>
                {
                    try
                    {
                        ThreadProc(prefParams);
                    }
                    catch (OperationCanceledException e)
                    {
                        Logging.PTLogExt("OperationCanceledException thrown with message: " + e.Message);
                    }
                }, _tokenSource.Token);
            }
            catch (Exception e)
            {
                // Every failure here has already been reported by ThreadProc, so this only logs
                // it.
                Logging.PTLog("Error occurred starting conversion for " + VideoFile + " - " + e.Message);
            }
        }
        /// <summary>
        /// Finishes a conversion according to _state once ffmpeg has exited. The failure states
        /// delete the temporary output and raise ConversionFailed. Converted moves the output into
        /// place and raises ConversionCompleted. Any other state leaves the switch with nothing
        /// done.
        /// </summary>
        private void completeConversion()
        {
            ConversionState curState = _state;
            switch (curState)
            {
                case ConversionState.Corrupted:
                case ConversionState.Failed:
                case ConversionState.Cancelled:
                    lock (resource_lock)
                    {
                        try
                        {

                            Logging.PTLog("Conversion failed/cancelled or corrupted, deleting file...");
                            // Any exception from the delete or from the event is swallowed by the
                            // empty catch. IsFailed is set only if the delete succeeded.
                            File.Delete(TempVideoPath);
                            IsFailed = true;
                            Utils.execInDispatcher(() => ConversionFailed.Invoke(this, _state));

                        }
                        catch
                        {

                        }
                    }
                    return;

                case ConversionState.Converted:
                    lock (resource_lock)
                    {
                        try
                        {
                            try
                            {
                                // The destination name is worked out again here, because a file
                                // may have appeared under the name ThreadProc chose while ffmpeg
                                // was running.
                                DestVideoPath = FileUtils.createNonDuplicatedFilename(Path.GetDirectoryName(DestVideoPath), Path.GetFileName(DestVideoPath));

                                // Copy with overwrite followed by Delete moves the file. This also
                                // works when the temp folder is on another volume.
                                File.Copy(TempVideoPath, DestVideoPath, true);
                                File.Delete(TempVideoPath);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                string filenameOnly = Path.GetFileName(DestVideoPath);
                                // If the chosen folder refuses writes, the result goes to the
                                // Desktop under the first free name there, as in the chosen folder.
                                DestVideoPath = FileUtils.createNonDuplicatedFilename(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), filenameOnly);

                                File.Copy(TempVideoPath, DestVideoPath, true);
                                File.Delete(TempVideoPath);
                            }


                        }
                        catch (Exception e)
                        {
                            Logging.LOG(string.Format("An unexpected error occurred while copying to destination video path: {0}", e));
                            // With no output written, the conversion is reported failed and its
                            // temp output dropped.
                            if (!File.Exists(DestVideoPath))
                            {
                                // The recursive call takes the failure branch, which deletes the
                                // temporary file and raises ConversionFailed.
                                setState(ConversionState.Failed);
                                completeConversion();
                                return;
                            }
                        }

                    }
                    // For the iTunes location the file is also added to iTunes; setiTunesAdded
                    // then raises VideoAddedToITunes.
                    if (PrefParams.Location == KnownFolders.iTunes)
                    {
                        iTunes.Instance.addFileToiTunes(this);
                    }
                    Utils.execInDispatcher(() =>
                    {
                        ConversionCompleted?.Invoke(this);
                    });


                    break;

            }
        }
        /// <summary>
        /// Runs on a pool thread started by Start. It chooses the destination folder and a free
        /// file name, creates the temp path, builds ffmpeg's arguments, and then blocks in
        /// ConvertVideoUsingFFMpeg until ffmpeg exits.
        /// </summary>
        private void ThreadProc(ConvertParams prefParams)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                DestVideoPath = VideoFile;

                string fileName = Path.GetFileNameWithoutExtension(VideoFile);

                string destPath;
                // KnownFolders.iTunes writes into the Home Videos media folder. SameAsSource
                // writes into the source's folder, and any other location uses
                // prefParams.DestPath.
                switch (prefParams.Location)
                {
                    case KnownFolders.iTunes:
                        destPath = saveInITunes();
                        break;
                    case KnownFolders.SameAsSource:
                        destPath = Path.GetDirectoryName(VideoFile);

                        break;
                    default:
                        destPath = prefParams.DestPath;
                        break;
                }

                int attempt = 0;
                string destVideoFile = string.Empty;
                // Reverse lookup in OutputContainerExtension.ext of the extension that maps to the
                // chosen container. The first matching key wins.
                string ext = OutputContainerExtension.ext.FirstOrDefault(x => x.Value == prefParams.Container).Key;
                // Adds a counter in parentheses until the name is free. For movie.mkv converted to
                // a container with extension .mp4 when movie.mp4 already exists, attempt 0 tries
                // movie.mp4 and attempt 1 tries movie(1).mp4.
                do
                {
                    _cancelToken.ThrowIfCancellationRequested();
                    destVideoFile = Path.Combine(destPath, fileName + (attempt > 0 ? "(" + attempt + ")" : string.Empty) + ext);
                    attempt++;
                } while (File.Exists(destVideoFile));

                DestVideoPath = destVideoFile;

                // The GUID name keeps concurrent conversions from sharing a temp file. The
                // extension is kept because ffmpeg picks its output format from it unless -f is
                // given.
                TempVideoPath = Path.Combine(Path.GetTempPath(), string.Format("{0}{1}", Guid.NewGuid(), ext));


                List<string> video_args = GenerateArgsFromParsedVideo(VideoFile, TempVideoPath, prefParams.Quality, prefParams.Container);


                _cancelToken.ThrowIfCancellationRequested();

                ConvertVideoUsingFFMpeg(video_args);

            }
            catch (OperationCanceledException e)
            {
                Logging.PTLogExt("OperationCanceledException thrown with message: " + e.Message);
            }
            catch (Exception e)
            {
                Logging.PTLog("Unable to convert video", e.Data);
                // A failure before ffmpeg runs (destination or arguments) is reported here, as
                // completeConversion reports one after it.
                IsFailed = true;
                setState(ConversionState.Failed);
                Utils.execInDispatcher(() => ConversionFailed?.Invoke(this, _state));
                // The rethrow passes the failure up through Task.Run to Start, which logs it
                // again. Cancellation is handled in the first catch and does not get this far.
                throw e;
            }
        }
        /// <summary>
        /// The token is cancelled first, so ThreadProc stops at its next check. CancelFFmpeg then
        /// marks the engine Cancelled and kills ffmpeg if it has been started.
        /// </summary>
        public void Cancel()
        {
            try
            {

                _tokenSource.Cancel();
                CancelFFmpeg();
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Conversion could not be cancelled", e.Message);
            }


        }
        public void CancelFFmpeg()
        {
            // The state is set before the kill. ConvertVideoUsingFFMpeg, on waking from
            // WaitForExit, then leaves it alone, and completeConversion takes its cancel branch
            // and deletes the temporary file.
            setState(ConversionState.Cancelled);
            if (ffmpegProcess != null)
            {
                try
                {
                    // If either call throws, the failure is logged and IsRunning stays as it was.
                    ffmpegProcess.CancelErrorRead();
                    ffmpegProcess.Kill();
                    IsRunning = false;
                }
                catch (Exception e)
                {
                    Logging.PTLog("Failed to terminate  ffmpegProcess. {0}", e);
                    return;
                }
            }
        }
        /// <summary>
        /// Builds the Home Videos folder under the user profile's Music media folder and creates it
        /// when it is missing. A creation error is logged and rethrown, so ThreadProc reports the
        /// conversion as failed.
        /// </summary>
        private string saveInITunes()
        {

            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string destPath = Path.Combine(userProfile, @"Music\iTunes\iTunes Media\Home Videos");

            if (!Directory.Exists(destPath))
            {
                try
                {
                    Directory.CreateDirectory(destPath);
                }
                catch (Exception e)
                {
                    Logging.PTLog(Strings.errHomeVideoiTunes, e.Data);
                    throw;
                }
            }
            return destPath;
        }
        /// <summary>
        /// The state is set before the event is queued, so handlers of VideoAddedToITunes already
        /// see AddedToiTunes.
        /// </summary>
        public void setiTunesAdded()
        {
            setState(ConversionState.AddedToiTunes);
            Utils.execInDispatcher(() => VideoAddedToITunes?.Invoke(this));

        }
        /// <summary>
        /// Sets Analyzing and returns at once, while ffprobe runs on a new thread. The outcome
        /// arrives as ParsingCompleted, plus ConversionFailed for failed, corrupted or audio-less
        /// input.
        /// </summary>
        public void ParseVideoParams(string videofile)
        {
            setState(ConversionState.Analyzing);
            new Thread(
                () =>
                {
                    GetVideoParams(videofile);
                })
            { }.Start();
        }
        /// <summary>
        /// Records a parse outcome without overwriting Cancelled, yet still raises ParsingCompleted
        /// with the new value. Failed and Corrupted also set IsFailed and raise ConversionFailed.
        /// Callers raise that event themselves for NoAudioFound.
        /// </summary>
        private void setParsingState(ConversionState value)
        {
            if (_state != ConversionState.Cancelled)
                _state = value;
            Utils.execInDispatcher(() => ParsingCompleted?.Invoke(this, value));
            if (value == ConversionState.Failed ||
                value == ConversionState.Corrupted)
            {
                IsFailed = true;
                Utils.execInDispatcher(() => ConversionFailed.Invoke(this, value));
            }
        }
        /// <summary>
        /// Runs ffprobe on the file and blocks this thread until ffprobe exits. The JSON arrives
        /// line by line through parsingReceived, which parses it once the output ends.
        /// </summary>
        private void GetVideoParams(string videofile)
        {
            VideoFile = videofile;
            DestVideoPath = videofile;
            var info = new ProcessStartInfo();

            // Asks ffprobe for the container and every stream as JSON. The path is quoted so that
            // spaces survive.
            info.Arguments = string.Format(
                                                    @"-print_format json -show_format -show_streams -i ""{0}""", videofile);
            info.RedirectStandardOutput = true;
            info.FileName = FFPROBE_PATH;
            info.WorkingDirectory = BASE_PATH;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            var output = new StringBuilder();
            var error = new StringBuilder();
            ffprobeProcess = new Process();
            try
            {
                this.ffprobeProcess = Process.Start(info);
                this.IsRunning = true;
                this.ffprobeProcess.OutputDataReceived += (sender, e) => { parsingReceived(sender, e); };
                this.ffprobeProcess.BeginOutputReadLine();

                // The parameterless WaitForExit also waits for asynchronously read output to reach
                // its end, so parsingReceived has seen the final null line by the time this
                // returns.
                this.ffprobeProcess.WaitForExit();

            }
            catch (Exception e)
            {
                Logging.PTLog(Strings.errExtractVideoParams, e.Message);

                // If Process.Start threw, this still refers to the unstarted Process created
                // above, so Close is not called on null.
                this.ffprobeProcess.Close();
                ffprobeProcess = null;
                setParsingState(ConversionState.Failed);
                return;
            }
            finally
            {
                this.IsRunning = false;
                ffprobeProcess = null;
            }


        }
        /// <summary>
        /// Each non-null line is buffered, and a null Data marks the end of ffprobe's output and
        /// triggers the parse. Any exception during parsing, such as a missing key or an unexpected
        /// value type, is logged and reported as ConversionFailed with Failed, without changing
        /// _state.
        /// </summary>
        void parsingReceived(object sender, DataReceivedEventArgs e)
        {
            var invCulture = CultureInfo.InvariantCulture;
            try
            {
                if (e.Data != null)
                {
                    this.output.AppendLine(e.Data);
                }
                else
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();

                    IDictionary<string, object> result = serializer.DeserializeObject(this.output.ToString()) as IDictionary<string, object>;
                    // Empty or non-JSON output ends the parse as Failed.
                    if (result == null || result.Count == 0)
                    {
                        this.IsFailed = true;
                        setState(ConversionState.Failed);
                        Utils.execInDispatcher(() => ConversionFailed.Invoke(this, ConversionState.Failed));
                        return;
                    }
                    // Reads the format-level values: duration in seconds, overall bit rate and
                    // file size. The size also becomes TotalSize, and a 0 percent progress event
                    // is raised straight away.
                    IDictionary<string, object> format = result["format"] as IDictionary<string, object>;

                    if (format.ContainsKey("duration"))
                    {
                        this._inputParams.duration = Convert.ToDouble(format["duration"], invCulture);
                    }
                    if (format.ContainsKey("bit_rate"))
                    {
                        this._inputParams.bit_rate = Convert.ToInt32(format["bit_rate"], invCulture);
                    }
                    if (format.ContainsKey("size"))
                    {
                        this.TotalSize = this._inputParams.size = Convert.ToInt64(format["size"], invCulture);

                        Utils.execInDispatcher(() => ConversionProgress.Invoke(this, 0, Size));

                    }




                    object[] streams = result["streams"] as object[];

                    // Each stream is kept or skipped by its codec_type. Only kept streams are
                    // added to _inputParams.streams and counted.
                    foreach (Dictionary<string, object> stream in streams)
                    {
                        StreamParams sp = new StreamParams();

                        if (stream.ContainsKey("codec_type"))
                        {

                            if (stream["codec_type"].Equals("video"))
                            {
                                // Video streams with zero width are skipped. So are streams
                                // flagged attached_pic, which marks an image such as cover art
                                // stored as a video stream.
                                if (stream.ContainsKey("width") && Convert.ToInt32(stream["width"], invCulture) == 0)
                                    continue;

                                if (stream.ContainsKey("disposition"))
                                {
                                    var disposition = stream["disposition"] as Dictionary<string, object>;
                                    if (Convert.ToBoolean(disposition["attached_pic"]))
                                        continue;
                                }

                                sp.type = StreamType.StreamTypeVideo;
                                _inputParams.vstreams_num++;
                            }
                            else if (stream["codec_type"].Equals("audio"))
                            {
                                sp.type = StreamType.StreamTypeAudio;
                                _inputParams.astreams_num++;
                                if (stream.ContainsKey("channels"))
                                {
                                    // The channel count later decides whether
                                    // GenerateArgsFromParsedVideo downmixes to two channels.
                                    sp.achannels = Convert.ToInt32(stream["channels"]);
                                }
                            }
                            else if (stream["codec_type"].Equals("subtitle") && !stream["codec_name"].Equals("dvd_subtitle"))
                            {
                                // dvd_subtitle streams fall to the final else and are skipped, as
                                // are streams of any other type, such as data or attachments.
                                sp.type = StreamType.StreamTypeSubtitle;
                                _inputParams.substreams_num++;
                            }
                            else
                                continue;

                            if (stream.ContainsKey("index"))
                            {
                                sp.sid = Convert.ToInt32(stream["index"], invCulture);
                            }
                            if (stream.ContainsKey("codec_name"))
                            {
                                sp.codec = (string)stream["codec_name"];
                            }
                            if (stream.ContainsKey("profile"))
                            {
                                sp.profile = (string)stream["profile"];
                            }
                            if (stream.ContainsKey("width"))
                            {
                                sp.width = Convert.ToInt32(stream["width"], invCulture);
                            }
                            if (stream.ContainsKey("height"))
                            {
                                sp.height = Convert.ToInt32(stream["height"], invCulture);
                            }
                            if (stream.ContainsKey("r_frame_rate"))
                            {
                                // Frame rates come as fractions: "30000/1001" gives fps_num 30000
                                // and fps_den 1001. A "0/0" rate falls back to avg_frame_rate.
                                String[] fraction = ((string)stream["r_frame_rate"]).Split('/');
                                sp.fps_num = Convert.ToInt32(fraction[0], invCulture);
                                sp.fps_den = Convert.ToInt32(fraction[1], invCulture);
                                if (sp.fps_den == 0 && sp.fps_num == 0)
                                {
                                    if (stream.ContainsKey("avg_frame_rate"))
                                    {
                                        String[] fr = ((string)stream["avg_frame_rate"]).Split('/');
                                        sp.fps_num = Convert.ToInt32(fr[0], invCulture);
                                        sp.fps_den = Convert.ToInt32(fr[1], invCulture);
                                    }
                                }
                            }
                            // This check runs for each kept stream. It fires as soon as a subtitle
                            // stream is kept before any video or audio stream, and the parse ends
                            // as Corrupted.
                            if (_inputParams.vstreams_num == 0 && _inputParams.astreams_num == 0)
                            {
                                setParsingState(ConversionState.Corrupted);
                                return; // Can't convert video
                            }


                            if (stream.ContainsKey("bit_rate"))
                            {
                                sp.bit_rate = Convert.ToInt32(stream["bit_rate"], invCulture);
                            }
                            if (stream.ContainsKey("sample_rate"))
                            {
                                sp.sample_rate = Convert.ToInt32(stream["sample_rate"], invCulture);
                            }
                            // The frame count is kept in nb_frames. When it is absent it stays 0,
                            // and GenerateArgsFromParsedVideo estimates it instead.
                            if (stream.ContainsKey("nb_frames"))
                            {
                                sp.nb_frames = Convert.ToInt64(stream["nb_frames"], invCulture);
                            }

                            _inputParams.streams.Add(sp);
                            _inputParams.streams_num++;
                        }
                    }
                    // In audio mode, a file without audio streams cannot be converted.
                    // setParsingState raises ConversionFailed only for Failed and Corrupted, so
                    // the event is raised here for NoAudioFound.
                    if (_inputParams.astreams_num == 0 && !IsVideo)
                    {
                        IsFailed = true;
                        setParsingState(ConversionState.NoAudioFound);
                        Utils.execInDispatcher(() => ConversionFailed?.Invoke(this, ConversionState.NoAudioFound));
                        return; // Can't convert audio
                    }

                    setParsingState(ConversionState.Parsed);
                }
            }
            catch (Exception ee)
            {
                Logging.PTLog("An error occurred while parsing data from video", ee);
                IsFailed = true;
                Utils.execInDispatcher(() => ConversionFailed?.Invoke(this, ConversionState.Failed));
            }

        }
        /// <summary>
        /// Builds ffmpeg's argument list from the parsed streams: codec options and a -map for each
        /// stream kept, size and bit-rate limits from videoQuality, and container-specific audio
        /// settings. Some entries hold several tokens, such as "-ar 44100". They work because
        /// ConvertVideoUsingFFMpeg joins every entry with spaces. It also recomputes MaxFrames for
        /// progress.
        /// </summary>
        public List<String> GenerateArgsFromParsedVideo(string srcPath, string dstPath, VideoQuality videoQuality, int container)
        {
            // -y lets ffmpeg overwrite the output file, and -stats keeps the progress lines
            // errorReceived parses. Paths are quoted because the list becomes one command line.
            List<String> video_args = new List<string>() { "-hide_banner", "-stats", "-y", "-i",string.Format("\"{0}\"", srcPath) };
            // A height limit of 0 means no size limit in the checks below.
            int maxHeight = (int)GetVideoHeightValue(videoQuality);
            // Width limit for a 16:9 frame at the height limit, rounded up to a multiple of 8. A
            // limit of 720 gives 720*16/9 = 1280, plus 7 is 1287, masked with ~7 to 1280. A limit
            // of 480 gives 853, then 860, then 856. In C#, + binds tighter than &.
            int maxWidth = maxHeight == 0 ? 0 : (maxHeight  * 16 / 9 + 7 & ~7);


            MaxFrames = 0;
            int vstream_index = 0;
            int astream_index = 0;
            int sustream_index = 0;
            // The per-type indexes count only streams that receive codec options, so they number
            // the output streams of each kind from 0.
            for (int stream_index = 0; stream_index < this._inputParams.streams_num; ++stream_index)
            {
                StreamParams stream = _inputParams.streams[stream_index];
                // A null or empty encoder means the container has no codec for this stream type,
                // for example subtitles in AVI. Such a stream gets no -map and is left out.
                string encoder = getCodecDef(container, stream.type);
                if (string.IsNullOrEmpty(encoder))
                {
                    Logging.PTLogExt(string.Format("Encoder for convert '{0}' to format '{1}' unsupported, pass stream.", stream.codec, container));
                    continue;
                }
                if (stream.type == StreamType.StreamTypeVideo)
                {
                    // A video stream with an unknown frame rate gets no codec options, no -map and
                    // no vstream_index.
                    if (stream.fps_num != 0 && stream.fps_den != 0)
                    {


                        long nb_frames = 0;
                        if (stream.nb_frames == 0)
                        {
                            // Estimates the frame count from the duration when ffprobe gave none.
                            // 120.5 s at 30000/1001 gives 120.5*30000/1001 = 3611.39, truncated to
                            // 3611.
                            nb_frames = (long)(_inputParams.duration * stream.fps_num / stream.fps_den);
                        }
                        else
                        {
                            nb_frames = stream.nb_frames;
                        }

                        if (nb_frames > MaxFrames)
                            MaxFrames = nb_frames;

                        // The stream is copied unchanged when its codec already matches the
                        // encoder and it fits both limits. ffprobe's h264 counts as matching
                        // h264_mf. When the height limit is 0, the test fails for any stream with
                        // a positive width, so such streams are re-encoded.
                        if (((stream.codec == "h264" && encoder == "h264_mf") || stream.codec == encoder) &&
                            stream.width <= maxWidth && stream.height <= maxHeight)
                        {
                            video_args.Add(string.Format("-c:v:{0} ", vstream_index) + "copy");
                        }
                        else
                        {
                            int width = stream.width;
                            int height = stream.height;
                            if (maxWidth > 0 && maxHeight > 0)
                            {
                                // Scales by the larger of the two ratios, so both sides fit and
                                // the aspect ratio is kept. The computed side is rounded up to a
                                // multiple of 8. For 1920x1080 with limits 1280x720, both ratios
                                // are 1.5, so the else branch runs: width becomes 1280 + 7 masked
                                // to 1280, and height becomes 720.
                                if (width > maxWidth || height > maxHeight)
                                {
                                    float w_rat = (float)width / maxWidth;
                                    float h_rat = (float)height / maxHeight;
                                    if (w_rat > h_rat)
                                    {
                                        width = maxWidth;
                                        height = (int)(height / w_rat) + 7 & ~7;
                                    }
                                    else
                                    {
                                        width = (int)(width / h_rat) + 7 & ~7;
                                        height = maxHeight;
                                    }
                                }

                            }
                            else
                            {
                                // With no limit, the size stays the same but each side is rounded
                                // up to a multiple of 8: 1366x768 becomes 1368x768.
                                width = width + 7 & ~7;
                                height = height + 7 & ~7;
                            }

                            // Uses the container-level bit rate from ffprobe, not the stream's
                            // own. With a cap, the value is limited to the cap and raised to at
                            // least 100000. With BitRate.None it passes through as is, which is 0
                            // if ffprobe gave no bit_rate.
                            BitRate maxBitRate = GetBitRateFromQuality(videoQuality);
                            int video_bit_rate = this._inputParams.bit_rate;
                            if (maxBitRate != BitRate.None)
                            {
                                if (video_bit_rate > (int)maxBitRate)
                                    video_bit_rate = (int)maxBitRate;
                                if (video_bit_rate < 100000)
                                    video_bit_rate = 100000;
                            }

                            video_args.Add("-s");
                            video_args.Add(string.Format("{0}x{1}", width, height));
                            video_args.Add(string.Format("-c:v:{0}", vstream_index));
                            video_args.Add(encoder);
                            video_args.Add(string.Format("-b:v:{0}", vstream_index));
                            video_args.Add(video_bit_rate.ToString());
                        }
                        vstream_index++;
                    }
                }
                else if (stream.type == StreamType.StreamTypeAudio)
                {
                    // These containers take a single audio stream. Any further audio stream is
                    // skipped without a -map, and a stream with more than two channels is
                    // downmixed to 2.
                    if (container == (int)VideoOutputContainer.FLV ||
                        container == (int)AudioOutputContainer.AC3 ||
                        container == (int)AudioOutputContainer.AIFF ||
                        container == (int)AudioOutputContainer.FLAC ||
                        container == (int)AudioOutputContainer.MP3 ||
                        container == (int)AudioOutputContainer.WAV)
                    {
                        if (astream_index >= 1)
                        {
                            Logging.PTLogExt("Multiple audio streams are not supported for output, skip stream.");
                            continue;
                        }

                        if (stream.achannels > 2)
                        {
                            video_args.Add(string.Format("-ac:a:0 {0}", "2"));
                        }
                    }

                    // FLV gets one of three sample rates. A 16000 Hz source becomes 22050, and a
                    // 48000 Hz source becomes 44100.
                    if (container == (int)VideoOutputContainer.FLV)
                    {
                        if (stream.sample_rate <= 11025)
                        {
                            video_args.Add("-ar 11025");
                        }
                        else if (stream.sample_rate <= 22050)
                        {
                            video_args.Add("-ar 22050");
                        }
                        else
                        {
                            video_args.Add("-ar 44100");
                        }
                    }

                    if (container == (int)VideoOutputContainer.FLV ||
                        container == (int)VideoOutputContainer.WMV ||
                        container == (int)AudioOutputContainer.WMA)
                    {
                        if (stream.achannels > 2)
                        {
                            video_args.Add(string.Format("-ac:a:{0} {1}", astream_index, "2"));
                        }
                    }
                    // M4R output is cut to 29.99 seconds, mono at 192k, in the mp4 format; no -c:a
                    // is added in this branch. Setting the duration keeps the time-based progress
                    // in errorReceived measured against the shortened length.
                    if (container == (int)AudioOutputContainer.M4R)
                    {
                        this._inputParams.duration = 29.99;
                        video_args.Add("-f mp4 -t 29.99 -ac 1");
                        video_args.Add(string.Format("-b:a:{0}", astream_index));
                        video_args.Add("192k");
                    }
                    else if (stream.codec == encoder)
                    {
                        video_args.Add(string.Format("-c:a:{0}", astream_index));
                        video_args.Add("copy");
                    }
                    else
                    {
                        video_args.Add(string.Format("-c:a:{0}", astream_index));
                        video_args.Add(encoder);
                        // MP3 uses quality-based encoding chosen from the source's overall bit
                        // rate: -q:a 4 at or below 129000, and -q:a 2 above it.
                        if (container == (int)AudioOutputContainer.MP3)
                        {
                            if(_inputParams.bit_rate <= 129000)
                            {
                                video_args.Add(string.Format("-q:a:{0} 4", astream_index));
                            }
                            else
                            {
                                video_args.Add(string.Format("-q:a:{0} 2", astream_index));
                            }
                        }
                        else
                        {
                            video_args.Add(string.Format("-b:a:{0}", astream_index));
                            video_args.Add("192k");
                            // Other re-encoded audio gets 192k and a standard sample rate. Rates
                            // below 44100 become 44100, and rates between 44100 and 48000 or above
                            // 48000 become 48000. Exactly 44100 and 48000 are left alone. For
                            // example, 32000 becomes 44100 and 96000 becomes 48000.
                            if (stream.sample_rate < 44100)
                            {
                                video_args.Add("-ar 44100");
                            }
                            else if ((stream.sample_rate > 44100 && stream.sample_rate < 48000) ||
                                stream.sample_rate > 48000)
                            {
                                video_args.Add("-ar 48000");
                            }
                        }
                    }
                    astream_index++;
                }
                else if (stream.type == StreamType.StreamTypeSubtitle)
                {
                    video_args.Add(string.Format("-c:s:{0}", sustream_index));
                    video_args.Add(encoder);
                    sustream_index++;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("stream");
                }
                // Because of the explicit -map options, only streams that reach this line are
                // written to the output, each addressed by the input index ffprobe reported.
                video_args.Add("-map " + string.Format("0:{0}", _inputParams.streams[stream_index].sid));
            }
            // These flags use the parsed counts, not the mapped streams. A file whose only video
            // stream was skipped for its frame rate therefore gets no -vn. -dn is added
            // unconditionally and drops data streams.
            if (_inputParams.vstreams_num == 0)
                video_args.Add("-vn");
            if (_inputParams.astreams_num == 0)
                video_args.Add("-an");
            if (_inputParams.substreams_num == 0)
                video_args.Add("-sn");
            video_args.Add("-dn");

            video_args.Add(string.Format("\"{0}\"", dstPath));

            return video_args;
        }
        /// <summary>
        /// Returns the ffmpeg encoder for a stream type in the given container, or null when the
        /// container has none. Values below 1000 are read as VideoOutputContainer and all others as
        /// AudioOutputContainer, so audio containers yield only an audio codec. Containers in
        /// neither switch give null for every type.
        /// </summary>
        public string getCodecDef(int container, StreamType type)
        {
            string VideoCodec = null;
            string AudioCodec = null;
            string SubCodec = null;
            if (container < 1000)
            {
                switch ((VideoOutputContainer)container)
                {
                    case VideoOutputContainer.MP4:
                        VideoCodec = "h264_mf";
                        AudioCodec = "aac_mf";
                        SubCodec = "mov_text";

                        break;
                    case VideoOutputContainer.AVI:
                        VideoCodec = "mpeg4";
                        AudioCodec = "ac3";

                        break;
                    case VideoOutputContainer.MOV:
                        VideoCodec = "h264_mf";
                        AudioCodec = "aac";
                        SubCodec = "mov_text";

                        break;
                    case VideoOutputContainer.MKV:
                        VideoCodec = "mpeg4";
                        AudioCodec = "ac3";
                        SubCodec = "ass";

                        break;
                    case VideoOutputContainer.FLV:
                        VideoCodec = "flv1";
                        AudioCodec = "adpcm_swf";

                        break;
                    case VideoOutputContainer.WMV:
                        VideoCodec = "msmpeg4v3";
                        AudioCodec = "aac_mf";

                        break;
                }
            }
            if (container >= 1000)
            {
                switch ((AudioOutputContainer)container)
                {
                    case AudioOutputContainer.MP3:
                        AudioCodec = "mp3";
                        break;
                    case AudioOutputContainer.AAC:
                    case AudioOutputContainer.M4A:
                    case AudioOutputContainer.M4R:
                        AudioCodec = "aac";
                        break;
                    case AudioOutputContainer.FLAC:
                        AudioCodec = "flac";
                        break;
                    case AudioOutputContainer.OGG:
                        AudioCodec = "libvorbis";
                        break;
                    case AudioOutputContainer.WAV:
                        AudioCodec = "pcm_s16le";
                        break;
                    case AudioOutputContainer.WMA:
                        AudioCodec = "wmav2";
                        break;
                    case AudioOutputContainer.AC3:
                        AudioCodec = "ac3";
                        break;
                    case AudioOutputContainer.AIFF:
                        AudioCodec = "pcm_s16be";
                        break;
                }
            }
            switch (type)
            {
                case StreamType.StreamTypeVideo:
                    return VideoCodec;
                case StreamType.StreamTypeAudio:
                    return AudioCodec;
                case StreamType.StreamTypeSubtitle:
                    return SubCodec;
                default:
                    return null;
            }
        }
        /// <summary>
        /// The values after Cancelled are aliases that share the numbers above, so neither a switch
        /// nor a comparison can tell an alias from its target.
        /// </summary>
        public enum ConversionState
        {
            NotStarted,
            Analyzing,
            Parsed,
            Converting,
            Corrupted,
            NoAudioFound,
            Failed,
            Converted,
            AddedToiTunes,
            Cancelled,
            // The names ConvertAudio uses for the same states.
            Idle = NotStarted,
            /// <summary>
            /// Parsing and ParsingComplete both equal Parsed, not Analyzing. ConversionCompleted
            /// equals AddedToiTunes, not Converted.
            /// </summary>
            Parsing = Parsed,
            ParsingComplete = Parsed,
            ConversionComplete = Converted,
            Completed = Converted,
            ConversionCompleted = AddedToiTunes,
            ErrFileIsNotVideo = Failed,
            ErrCorruptedVideo = Corrupted,
            UnknownFormat = Corrupted,
            TimeOut = Corrupted,
            NoAudioTrackFound = NoAudioFound,
            NoAudioStream = NoAudioFound,
            VideoIsSilent = NoAudioFound,
            Interrupted = Cancelled
        }
        /// <summary>
        /// The lambda captures value rather than reading _state, so handlers get this state even if
        /// another change happens before the dispatcher runs them.
        /// </summary>
        public void setState(ConversionState value)
        {
            this._state = value;
            Utils.execInDispatcher(() => StateChanged?.Invoke(this, value));
        }
        /// <summary>
        /// Runs ffmpeg and blocks until it exits, with stderr feeding errorReceived. Afterwards,
        /// the exit code settles the state if it is still Converting, and completeConversion moves
        /// or deletes the output.
        /// </summary>
        public void ConvertVideoUsingFFMpeg(List<String> video_args)
        {
            if (this._state == ConversionState.Cancelled)
            {
                Logging.PTLogExt("Conversion has been cancelled");
                IsRunning = false;
                return;
            }
            setState(ConversionState.Converting);
            var info = new ProcessStartInfo();




            // Entries are joined with single spaces into one command line. The quotes added by
            // GenerateArgsFromParsedVideo keep paths with spaces intact.
            info.Arguments = String.Join(" ", video_args);
            Logging.PTLogExt("Conversion has started with " + info.Arguments + "...");


            info.RedirectStandardError = true;
            info.FileName = FFMPEG_PATH;
            info.WorkingDirectory = BASE_PATH;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            ffmpegProcess = new Process();

            try
            {

                // EnableRaisingEvents makes the Exited handler run. The handler is attached only
                // after the process has started.
                this.ffmpegProcess = Process.Start(info);
                ffmpegProcess.EnableRaisingEvents = true;
                this.IsRunning = true;
                ffmpegProcess.Exited += new EventHandler(FfmpegProcess_Exited);
                this.ffmpegProcess.ErrorDataReceived += (sender, e) => { errorReceived(sender, e); };
                this.ffmpegProcess.BeginErrorReadLine();

                this.ffmpegProcess.WaitForExit();

                // The exit code sets the state only while it is still Converting. A cancel has
                // already set Cancelled, and errorReceived or the Exited handler may already have
                // set Converted.
                if (_state == ConversionState.Converting)
                {
                    setState(ffmpegProcess.ExitCode == 0 ? ConversionState.Converted : ConversionState.Failed);
                }
                completeConversion();


            }
            catch (Exception e)
            {
                try
                {
                    Logging.PTLogExt("Conversion has failed with " + e.Message + "...");
                    setState(ConversionState.Failed);
                    completeConversion();

                    // If Kill throws InvalidOperationException, the two lines after it are
                    // skipped. The finally block still clears IsRunning.
                    this.ffmpegProcess.Kill();
                    IsRunning = false;
                    IsFailed = true;
                }
                catch (InvalidOperationException)
                {
                    Logging.PTLogExt("Conversion has failed with InvalidOperationException...");
                }
                return;

            }
            finally
            {
                IsRunning = false;
            }


        }
        private void FfmpegProcess_Exited(Object sender, EventArgs e)
        {
            Process proc = sender as Process;
            try
            {
                // A zero exit code marks the conversion Converted. Any other code keeps the
                // current state; ConvertVideoUsingFFMpeg then reports it as failed.
                setState(proc.ExitCode == 0 ? ConversionState.Converted : _state);
                IsRunning = false;
                IsFailed = (proc.ExitCode == 0) ? false : true;
            }
            catch (InvalidOperationException)
            {
                Logging.PTLogExt("Process was not created properly");
            }
        }
        /// <summary>
        /// Turns one ffmpeg stderr line into progress. Lines with "frame=" give frames done over
        /// MaxFrames. Other lines with "time=" give elapsed time over the source duration and also
        /// update Size. Every non-empty line is logged.
        /// </summary>
        internal void errorReceived(object sender, DataReceivedEventArgs e)
        {
            int progressValue = 0;
            long total = MaxFrames;
            long curFrame = 0;
            if (!string.IsNullOrEmpty(e.Data))
            {
                Logging.PTLogExt(e.Data);
                int frameIndexStart = e.Data.IndexOf("frame=");
                if (frameIndexStart != -1)
                {
                    int frameIndexEnd = e.Data.IndexOf("fps");
                    if (frameIndexEnd != -1)
                    {

                        // Takes the text between "frame=" and the first "fps". From "frame= 1500
                        // fps= 30", the piece "frame= 1500 " splits on '=' and trims to 1500. With
                        // MaxFrames at 3000, the percent is 100*1500/3000 = 50.
                        string value = e.Data.Substring(frameIndexStart, frameIndexEnd - frameIndexStart);
                        string[] fract = value.Split('=');
                        value = fract[1].Trim();
                        curFrame = Convert.ToInt32(value);

                    }
                    if (curFrame != 0)
                    {
                        progressValue = (int)(100d * curFrame / total);
                        Utils.execInDispatcher(() => ConversionProgress.Invoke(this, progressValue, Size));
                        _percent = progressValue;
                    }
                    // Reaching 100 percent, or a line containing "video:" or "audio:", marks the
                    // conversion Converted before ffmpeg exits. ConvertVideoUsingFFMpeg then
                    // leaves the state alone after the exit.
                    if (progressValue == 100 || e.Data.IndexOf("video:") != -1 || e.Data.IndexOf("audio:") != -1)
                    {
                        setState(ConversionState.Converted);
                        return;
                    }
                }
                else
                {
                    int timeIndex = e.Data.IndexOf("time=");
                    if (timeIndex != -1)
                    {
                        try
                        {
                            var invCulture = CultureInfo.InvariantCulture;

                            // The dot is searched from the "time=" position, before the index
                            // moves past the label. For "time=00:01:30.50" the value is
                            // "00:01:30", which gives (0*60+1)*60+30 = 90 seconds; the fraction is
                            // dropped. A line with no later dot makes Substring throw. The
                            // exception is logged, and the event below still goes out with 0
                            // percent.
                            int dotIndex = e.Data.IndexOf(".", timeIndex);
                            timeIndex += "time=".Length;
                            string value = e.Data.Substring(timeIndex, dotIndex - timeIndex);
                            if (!String.IsNullOrEmpty(value))
                            {
                                string[] time = value.Split(':');
                                double totalTime = 0;
                                if (time.Length >= 3)
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        int v = 0;
                                        Int32.TryParse(time[i], out v);
                                        totalTime = totalTime * 60 + v;
                                    }
                                }
                                // Elapsed time is capped at the duration, while the percent
                                // divides by the duration rounded down. 90 s of a 180.4 s file
                                // gives 90/180*100 = 50, and Size becomes TotalSize times
                                // 90/180.4.
                                if (totalTime > _inputParams.duration)
                                {
                                    totalTime = _inputParams.duration;
                                }
                                double wholeDuration = Math.Floor(_inputParams.duration);
                                _percent = progressValue = (int)(totalTime / wholeDuration * 100);
                                this.Size = (long)(TotalSize * (totalTime / _inputParams.duration));

                            }
                        }
                        catch (Exception ecx)
                        {

                            Logging.PTLogExt("Could not extract time for progress...{0}", ecx.Message);
                        }
                        Utils.execInDispatcher(() => ConversionProgress.Invoke(this, progressValue, Size));
                    }


                }



            }

        }
        /// <summary>
        /// Maps a quality to its bit-rate cap; OriginalQuality has no cap. Qualities not listed,
        /// VideoQualityHigherQuality720 among them, fall through to HighQualityUpTo720.
        /// </summary>
        private BitRate GetBitRateFromQuality(VideoQuality videoQuality)
        {
            //max rate 
            switch (videoQuality)
            {
                case VideoQuality.OriginalQuality:
                    return BitRate.None;
                case VideoQuality.VideoQualityNormalUpTo1080:
                    return BitRate.NormalQualityUpTo1080;
                case VideoQuality.VideoQualityNormalUpTo480:
                    return BitRate.NormalQualityUpTo480;
                case VideoQuality.VideoQualityNormalUpTo720:
                    return BitRate.NormalQualityUpTo720;
                case VideoQuality.VideoQualityLowerQuality1080:
                    return BitRate.LowerQualityUpTo1080;
                case VideoQuality.VideoQualityLowerQuality480:
                    return BitRate.LowerQualityUpTo480;
                case VideoQuality.VideoQualityLowerQuality720:
                    return BitRate.LowerQualityUpTo720;
                case VideoQuality.VideoQualityHigherQuality1080:
                    return BitRate.HighQualityUpTo1080;
                case VideoQuality.VideoQualityHigherQuality480:
                    return BitRate.HighQualityUpTo480;

            }
            return BitRate.HighQualityUpTo720;

        }
        /// <summary>
        /// Groups qualities by resolution. Every 1080 variant gives High, every 720 variant gives
        /// Medium, and OriginalQuality gives Original. All other values, the 480 variants among
        /// them, give Low.
        /// </summary>
        private VideoHeight GetVideoHeightValue(VideoQuality videoQuality)
        {
            switch (videoQuality)
            {
                case VideoQuality.OriginalQuality:
                    return VideoHeight.Original;
                case VideoQuality.VideoQualityHigherQuality1080:
                case VideoQuality.VideoQualityNormalUpTo1080:
                case VideoQuality.VideoQualityLowerQuality1080:
                    return VideoHeight.High;
                case VideoQuality.VideoQualityHigherQuality720:
                case VideoQuality.VideoQualityNormalUpTo720:
                case VideoQuality.VideoQualityLowerQuality720:
                    return VideoHeight.Medium;
            }
            return VideoHeight.Low;

        }
        public enum StreamType
        {
            StreamTypeVideo,
            StreamTypeAudio,
            StreamTypeSubtitle
        };
        /// <summary>
        /// One stream that ffprobe reported and parsing kept. sid is ffprobe's index and is used in
        /// the -map option. fps_num over fps_den is the frame rate. nb_frames stays 0 when ffprobe
        /// gave no frame count, and achannels is set only for audio.
        /// </summary>
        public class StreamParams
        {
            public int sid;
            public StreamType type;
            public int bit_rate;
            public int sample_rate;
            public int fps_num;
            public int fps_den;
            public int width;
            public int height;
            public int layout;
            public String codec;
            public String profile;
            public long nb_frames;
            public int achannels;
        };
        /// <summary>
        /// Format-level values from ffprobe, plus the kept streams. streams_num equals the number
        /// of entries in streams and bounds the loop in GenerateArgsFromParsedVideo. The per-type
        /// counts include every kept stream, even ones later left unmapped.
        /// </summary>
        public class InputParams
        {
            public char[] format;
            public double duration;
            public int bit_rate;
            public long size;
            public int streams_num;
            public int vstreams_num;
            public int astreams_num;
            public int substreams_num;
            public List<StreamParams> streams;
            public InputParams()
            {
                streams = new List<StreamParams>();
            }
        };

        /// <summary>
        /// Maps a file extension, with or without its leading dot, to the container value in
        /// OutputContainerExtension.ext, so "mp4" is looked up as ".mp4". Unknown extensions give
        /// 0.
        /// </summary>
        public static int GetOutputContainer(string container)
        {
            if (!container.StartsWith("."))
            {
                container = "." + container;
            }

            int value;
            if (OutputContainerExtension.ext.TryGetValue(container, out value))
            {
                return value;
            }

            // unknown
            return 0;
        }

        // Finalizer to clean up processes if this object is garbage collected - failsafe mechanism
        ~ConvertEngine()
        {
            try
            {
                ffprobeProcess?.Kill();
            }
            catch
            {
            }
            try
            {
                // Errors from Kill, such as on a process that has already ended, are swallowed so
                // the finalizer never throws. ffprobeProcess is normally null here, because
                // GetVideoParams clears it after ffprobe exits.
                ffmpegProcess?.Kill();
            }
            catch
            {
            }

        }

    }



}
