// Stand-in for CSCore, with only the members RecordCommon calls. No sound device is driven: the
// one capture device and the one playback device it lists give silence in real time, so the code
// above them runs. The AAC encoder hands the PCM it is given to the ffmpeg program.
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

        public WaveFormat(int sampleRate, int bits, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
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
    /// <summary>Encodes PCM into an AAC .mp4 file, through ffmpeg.</summary>
    public class MediaFoundationEncoder : IDisposable
    {
        /// <summary>The program that encodes.</summary>
        public static string FfmpegPath = "ffmpeg";

        readonly Process _process;
        readonly Stream _input;

        MediaFoundationEncoder(WaveFormat format, string targetFilename, int bitRate)
        {
            var info = new ProcessStartInfo(FfmpegPath)
            {
                Arguments = string.Format("-y -loglevel error -f s{0}le -ar {1} -ac {2} -i - -c:a aac -b:a {3} -f mp4 \"{4}\"",
                    format.BitsPerSample, format.SampleRate, format.Channels, bitRate, targetFilename),
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true,
            };
            _process = Process.Start(info);
            _input = _process.StandardInput.BaseStream;
        }

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(sourceFormat, targetFilename, bitRate);

        public void Write(byte[] buffer, int offset, int count) => _input.Write(buffer, offset, count);

        /// <summary>Ends the input and waits for the file to be finished.</summary>
        public void Dispose()
        {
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
