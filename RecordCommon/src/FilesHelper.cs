/*
 * Works out where a recording is saved and which intermediate files the capture writes. update
 * builds a time-stamped name, finds a free final path in the preferred folder, and sets the
 * temporary names. When there is no audio the video goes straight to the final path. With audio,
 * separate video and audio part files go into a new unique subfolder under local application data
 * so they can be merged later. The part-file getters, the native getFileName callback and cleanup
 * all read the static state that update sets, so update must run first for each recording.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using RecordCommon.Properties;
using ToolboxCommon;

namespace RecordCommon
{
    internal class FilesHelper
    {
        private static readonly string RecordTempFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DradeLin", "Recording");

        internal const string DefaultResultExtension = ".mp4";
        internal static string ShortFileName { get; private set; }
        internal static string TempFileName { get; private set; }
        internal static string TempFolder { get; private set; }
        internal static string FinalFilePath { get; private set; }

        /// <summary>
        /// Number of audio part files: 0 with no audio endpoint, 1 for a single endpoint, 2 for a
        /// mixed endpoint. It starts at 1, so HasAudio is true until update runs.
        /// </summary>
        static private int _audioDevicesCount = 1;

        /// <summary>Where the recordings go (RecordApplication.FolderPrefs).</summary>
        internal static FolderPreferences FolderPrefs { get; set; } = new FolderPreferences(PreferencesOutputFolders.ScreenCapture, Utils.getCurrentToolName());

        internal static void update(CaptureEndPoint audioEndpoint)
        {
            ShortFileName = Utils.defaultFormatDateTime(Strings.recordFileName, DateTime.Now, null);

            if (audioEndpoint == null || audioEndpoint.DevType == AudioDevType.None)
            {
                _audioDevicesCount = 0;
            }
            else
            {
                _audioDevicesCount = audioEndpoint.isMixed ? 2 : 1;
            }

            // Falls back to resolving the default folder when the preferences yield no path.
            var folder = FolderPrefs.getFolderPath() ?? FolderPreferences.resolve(FolderPrefs.DefaultFolder, null);

            FinalFilePath = Path.Combine(folder, ShortFileName + DefaultResultExtension);
            // If X.mp4 already exists the loop tries X (1).mp4, then X (2).mp4, and so on until a
            // name is free.
            int idx = 1;
            while (File.Exists(FinalFilePath))
            {
                FinalFilePath = Path.Combine(folder, ShortFileName + $" ({idx})" + DefaultResultExtension);
                ++idx;
            }

            if (HasAudio)
            {
                if (!Directory.Exists(RecordTempFolder))
                {
                    Directory.CreateDirectory(RecordTempFolder);
                }

                string intermSubFolder = Path.Combine(RecordTempFolder, ShortFileName);
                idx = 1;
                while (Directory.Exists(intermSubFolder))
                {
                    // Same numbering scheme, but the suffix goes on the folder name, for example X
                    // (1).
                    intermSubFolder = Path.Combine(RecordTempFolder, ShortFileName) + $" ({idx})";
                    ++idx;
                }
                Directory.CreateDirectory(intermSubFolder);

                TempFolder = intermSubFolder;
                // A base path with no extension; the part getters add suffixes such as .video.mp4
                // to it.
                TempFileName = Path.Combine(intermSubFolder, ShortFileName);
            }
            else
            {
                // Capture final resulting file

                TempFolder = Path.GetDirectoryName(FinalFilePath);
                // The capture writes the final file directly. TempFolder is then the output
                // folder, which cleanupTemporary never deletes because it removes folders only
                // when HasAudio is true.
                TempFileName = FinalFilePath;
            }
        }

        internal static bool HasAudio { get => _audioDevicesCount > 0; }
        /// <summary>
        /// Separate parts exist only when audio is captured, so merging is needed in exactly that
        /// case.
        /// </summary>
        internal static bool NeedMerge { get => HasAudio; }


        internal static string getVideoPartFile()
        {
            return HasAudio ? TempFileName + ".video.mp4" : FinalFilePath;
        }

        internal static string getAudioPartFile(int partIdx)
        {
            // Yields .audio0.mp4, plus .audio1.mp4 for a mixed endpoint, and null when there is no
            // audio.
            return HasAudio ? TempFileName + $".audio{partIdx}.mp4" : null;
        }

        internal static string[] getAudioParts()
        {
            if (!HasAudio)
                return new string[0];

            string[] result = new string[_audioDevicesCount];
            for (int k = 0; k < result.Length; ++k)
            {
                result[k] = getAudioPartFile(k);
            }
            return result;
        }

        /// <summary>
        /// Id 0 asks for the video part and id n of 1 or more asks for audio part n-1. The UTF-16
        /// characters are copied with no terminator, and only when buffSize (in chars) is large
        /// enough. The required length is returned either way, so a caller passing 20 for a 40-char
        /// path gets nothing copied and 40 back.
        /// </summary>
        private static int getFileNameImpl(int fileNameId, IntPtr buff, int buffSize)
        {
            char[] fileName = (fileNameId == 0 ? getVideoPartFile() : getAudioPartFile(fileNameId-1)).ToCharArray();
            if (buffSize >= fileName.Length)
            {
                Marshal.Copy(fileName, 0, buff, fileName.Length);
            }

            return fileName.Length;
        }

        internal delegate int GetFileNameCallback(int fileNameId, IntPtr buff, int buffSize);
        /// <summary>
        /// Stored in a static field, so the same delegate instance stays reachable for as long as
        /// the class is loaded.
        /// </summary>
        internal static GetFileNameCallback getFileName = getFileNameImpl;

        //////// Various housekeeping utilities ////////////////////////////////

        internal static void cleanup(RecordResult result = RecordResult.Stopped)
        {
            // Stopped keeps the final file and removes the parts. MergeFailed deletes the final
            // file but leaves the parts. The failure and cancel results delete both, and any other
            // value touches nothing.
            switch (result)
            {
                case RecordResult.Stopped:
                    cleanupTemporary();
                    break;
                case RecordResult.MergeFailed:
                    safeDelete(FinalFilePath);
                    break;
                case RecordResult.Cancelled:
                case RecordResult.Failed:
                case RecordResult.RecordInitFailed:
                case RecordResult.SelectionFailed:
                    safeDelete(FinalFilePath);
                    cleanupTemporary();
                    break;
                default:
                    break;
            }
        }

        private static void cleanupTemporary()
        {
            foreach(string f in getAudioParts())
            {
                safeDelete(f);
            }

            if (HasAudio)
            {
                safeDelete(getVideoPartFile());

                try
                {
                    // Non-recursive, so it throws if anything is left in the folder; that error is
                    // swallowed.
                    Directory.Delete(TempFolder);
                }
                catch { }
            }
        }

        private static void safeDelete(string filename)
        {
            try
            {
                // All exceptions are swallowed, including those for a locked file or a null name.
                File.Delete(filename);
            }
            catch { }
        }
    }
}
