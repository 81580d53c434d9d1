// Stand-in for CSCore (not served on NuGet for this build), with only the members RecordCommon and
// DownloaderCommon call. No sound device is driven: the one capture device and the one playback
// device it lists give silence in real time, so the code above them runs. Decoding and encoding are
// handed to the ffmpeg program (ffmpeg.exe in the program's folder, else ffmpeg on the PATH).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CSCore
{
    /// <summary>PCM format: sample rate, bits per sample, channels.</summary>
    public class WaveFormat
    {
        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
        public int BytesPerSecond => SampleRate * Channels * BitsPerSample / 8;

        /// <summary>A format not known until the source is decoded.</summary>
        internal WaveFormat()
        {
        }

        public WaveFormat(int sampleRate, int bits, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
        }
    }

    /// <summary>A decodable audio source: here the file it reads.</summary>
    public interface IWaveSource : IDisposable
    {
        WaveFormat WaveFormat { get; }
    }

    internal sealed class FileWaveSource : IWaveSource
    {
        public FileWaveSource(string path) => Path = path;

        public string Path { get; }

        public WaveFormat WaveFormat { get; } = new WaveFormat();

        public void Dispose()
        {
        }
    }

    public static class Extensions
    {
        /// <summary>Writes the source as a PCM WAV file.</summary>
        public static void WriteToFile(this IWaveSource source, string filename)
            => FFmpeg.run(string.Format("-i \"{0}\" -vn -c:a pcm_s16le -f wav \"{1}\"", ((FileWaveSource)source).Path, filename));
    }

    internal static class FFmpeg
    {
        internal static string program
        {
            get
            {
                string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
                return File.Exists(local) ? local : MediaFoundation.MediaFoundationEncoder.FfmpegPath;
            }
        }

        internal static void run(string arguments)
        {
            var info = new ProcessStartInfo(program, "-y -hide_banner -loglevel error " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("ffmpeg failed: " + error);
            }
        }
    }
}

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        public static CodecFactory Instance { get; } = new CodecFactory();

        /// <summary>The source of an audio (or video) file; it is decoded when encoded.</summary>
        public IWaveSource GetCodec(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("No file to decode", filename);
            return new FileWaveSource(filename);
        }
    }
}


namespace CSCore.CoreAudioAPI
{
    public enum DataFlow { Render = 0, Capture = 1, All = 2 }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, UnPlugged = 8, All = 15 }

    public enum Role { Console = 0, Multimedia = 1, Communications = 2 }

    public class MMDevice : IDisposable
    {
        public string FriendlyName { get; }
        public string DeviceID { get; }
        public DataFlow DataFlow { get; }

        internal MMDevice(string id, string name, DataFlow flow)
        {
            DeviceID = id;
            FriendlyName = name;
            DataFlow = flow;
        }

        public void Dispose() { }
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>, IDisposable
    {
        readonly List<MMDevice> _devices;

        internal MMDeviceCollection(List<MMDevice> devices) => _devices = devices;

        public int Count => _devices.Count;
        public MMDevice this[int index] => _devices[index];
        public IEnumerator<MMDevice> GetEnumerator() => _devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    /// <summary>Lists the stand-in's devices: one microphone and one set of speakers.</summary>
    public class MMDeviceEnumerator : IDisposable
    {
        internal static readonly MMDevice Microphone = new MMDevice("standin-capture", "Stand-in microphone", DataFlow.Capture);
        internal static readonly MMDevice Speakers = new MMDevice("standin-render", "Stand-in speakers", DataFlow.Render);

        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            var list = new List<MMDevice>();
            if (dataFlow != DataFlow.Render)
                list.Add(Microphone);
            if (dataFlow != DataFlow.Capture)
                list.Add(Speakers);
            return new MMDeviceCollection(list);
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => dataFlow == DataFlow.Render ? Speakers : Microphone;

        public void Dispose() { }
    }
}

namespace CSCore.SoundIn
{
    using CSCore.CoreAudioAPI;

    public class DataAvailableEventArgs : EventArgs
    {
        public byte[] Data { get; }
        public int Offset { get; }
        public int ByteCount { get; }
        public WaveFormat Format { get; }

        public DataAvailableEventArgs(byte[] data, int offset, int byteCount, WaveFormat format)
        {
            Data = data;
            Offset = offset;
            ByteCount = byteCount;
            Format = format;
        }
    }

    /// <summary>Captures from a capture device: here, 16-bit stereo silence every 10 ms.</summary>
    public class WasapiCapture : IDisposable
    {
        Thread _thread;
        volatile bool _running;

        public MMDevice Device { get; set; }
        public WaveFormat WaveFormat { get; private set; }
        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        public void Initialize()
        {
            Device ??= defaultDevice();
            WaveFormat = new WaveFormat(44100, 16, 2);
        }

        protected virtual MMDevice defaultDevice() => MMDeviceEnumerator.Microphone;

        public void Start()
        {
            if (WaveFormat == null)
                throw new InvalidOperationException("Initialize the capture first.");
            _running = true;
            _thread = new Thread(run) { IsBackground = true, Name = "Stand-in capture " + Device.FriendlyName };
            _thread.Start();
        }

        void run()
        {
            int chunk = WaveFormat.BytesPerSecond / 100;
            var clock = Stopwatch.StartNew();
            long sent = 0;
            while (_running)
            {
                // As many 10 ms blocks as real time has passed, so the length matches the clock.
                while (_running && sent * 10 < clock.ElapsedMilliseconds)
                {
                    DataAvailable?.Invoke(this, new DataAvailableEventArgs(new byte[chunk], 0, chunk, WaveFormat));
                    sent++;
                }
                Thread.Sleep(5);
            }
        }

        public void Stop()
        {
            _running = false;
            _thread?.Join();
            _thread = null;
        }

        public void Dispose() => Stop();
    }

    /// <summary>Captures what a playback device plays.</summary>
    public class WasapiLoopbackCapture : WasapiCapture
    {
        protected override MMDevice defaultDevice() => MMDeviceEnumerator.Speakers;
    }
}

namespace CSCore.MediaFoundation
{
    /// <summary>
    /// Encodes into one target file with one audio encoder and bit rate, through ffmpeg: PCM that is
    /// written to it streams into ffmpeg; a whole source is encoded from its file.
    /// </summary>
    public class MediaFoundationEncoder : IDisposable
    {
        /// <summary>The program that encodes.</summary>
        public static string FfmpegPath = "ffmpeg";

        readonly WaveFormat _format;
        readonly string _targetFile, _encoder;
        readonly int _bitRate;
        Process _process;
        Stream _input;

        MediaFoundationEncoder(WaveFormat format, string targetFile, string encoder, int bitRate)
        {
            _format = format;
            _targetFile = targetFile;
            _encoder = encoder;
            _bitRate = bitRate;
        }

        public static MediaFoundationEncoder CreateMP3Encoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(sourceFormat, targetFilename, "libmp3lame -f mp3", bitRate);

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(sourceFormat, targetFilename, "aac -f mp4", bitRate);

        public static MediaFoundationEncoder CreateWMAEncoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(sourceFormat, targetFilename, "wmav2 -f asf", bitRate);

        /// <summary>Encodes the whole source into the encoder's file.</summary>
        public static void EncodeWholeSource(MediaFoundationEncoder encoder, IWaveSource source)
        {
            var file = (FileWaveSource)source;
            FFmpeg.run(string.Format("-i \"{0}\" -vn -c:a {1} -b:a {2} \"{3}\"", file.Path, encoder._encoder, encoder._bitRate, encoder._targetFile));
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_process == null)
            {
                var info = new ProcessStartInfo(FFmpeg.program)
                {
                    Arguments = string.Format("-y -loglevel error -f s{0}le -ar {1} -ac {2} -i - -c:a {3} -b:a {4} \"{5}\"",
                        _format.BitsPerSample, _format.SampleRate, _format.Channels, _encoder, _bitRate, _targetFile),
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                };
                _process = Process.Start(info);
                _input = _process.StandardInput.BaseStream;
            }
            _input.Write(buffer, offset, count);
        }

        /// <summary>Ends the streamed input, if any, and waits for the file to be finished.</summary>
        public void Dispose()
        {
            if (_process == null)
                return;
            try
            {
                _input.Close();
            }
            catch (IOException) { }
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
