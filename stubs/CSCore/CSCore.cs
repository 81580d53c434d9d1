// Stand-in for the CSCore audio library (not served on NuGet for this build): only the members
// DownloaderCommon calls. Decoding and Media Foundation encoding are handed to the ffmpeg program
// (ffmpeg.exe in the program's folder, else ffmpeg on the PATH).
using System;
using System.Diagnostics;
using System.IO;

namespace CSCore
{
    /// <summary>The format of a source's samples, as far as the callers pass it on.</summary>
    public class WaveFormat
    {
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
        internal static void run(string arguments)
        {
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            var info = new ProcessStartInfo(File.Exists(local) ? local : "ffmpeg", "-y -hide_banner -loglevel error " + arguments)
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

namespace CSCore.MediaFoundation
{
    /// <summary>An encoder writing one target file with one audio encoder and bit rate.</summary>
    public class MediaFoundationEncoder : IDisposable
    {
        readonly string _targetFile, _encoder;
        readonly int _bitRate;

        MediaFoundationEncoder(string targetFile, string encoder, int bitRate)
        {
            _targetFile = targetFile;
            _encoder = encoder;
            _bitRate = bitRate;
        }

        public static MediaFoundationEncoder CreateMP3Encoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(targetFilename, "libmp3lame -f mp3", bitRate);

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(targetFilename, "aac -f mp4", bitRate);

        public static MediaFoundationEncoder CreateWMAEncoder(WaveFormat sourceFormat, string targetFilename, int bitRate = 192000)
            => new MediaFoundationEncoder(targetFilename, "wmav2 -f asf", bitRate);

        /// <summary>Encodes the whole source into the encoder's file.</summary>
        public static void EncodeWholeSource(MediaFoundationEncoder encoder, IWaveSource source)
        {
            var file = (FileWaveSource)source;
            FFmpeg.run(string.Format("-i \"{0}\" -vn -c:a {1} -b:a {2} \"{3}\"", file.Path, encoder._encoder, encoder._bitRate, encoder._targetFile));
        }

        public void Dispose()
        {
        }
    }
}
