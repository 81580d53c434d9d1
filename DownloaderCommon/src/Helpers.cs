using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Web.Script.Serialization;
using ToolboxCommon;

namespace DownloaderCommon
{
    /// <summary>
    /// Runs the page extractor (yt-dlp, found as ffmpeg is) and reads its JSON description of the
    /// page's media.
    /// </summary>
    public static class Helpers
    {
        public const string EXTRACTOR = "yt-dlp.exe";

        /// <summary>
        /// The JSON the extractor prints for the URL (a top-level page lists a playlist's entries
        /// without resolving them; an item of a playlist is read alone). Analyzing means it was
        /// read; a network failure gives ConnectionFailed, anything else AnalyzingFailed.
        /// </summary>
        public static DownloadState getMediaInfo(ref Process process, string url, bool isTopLevel, bool verbose, out IDictionary<string, object> json)
        {
            json = null;
            var info = new ProcessStartInfo(Utils.findProgram(EXTRACTOR),
                string.Format("-J --no-warnings {0}{1}{2}", isTopLevel ? "--flat-playlist " : "--no-playlist ", verbose ? "--verbose " : "", quote(url)))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            string output, error;
            using (process = Process.Start(info))
            {
                var errorTask = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                error = errorTask.Result;
                if (process.ExitCode != 0)
                {
                    Logging.LOG("The extractor failed for " + url + ": " + error);
                    // An HTTP error is the server's answer (a missing page), not a lost connection.
                    return error.IndexOf("Unable to download", StringComparison.OrdinalIgnoreCase) >= 0 && error.IndexOf("HTTP Error", StringComparison.OrdinalIgnoreCase) < 0
                        || error.IndexOf("urlopen error", StringComparison.OrdinalIgnoreCase) >= 0
                        ? DownloadState.ConnectionFailed : DownloadState.AnalyzingFailed;
                }
            }
            process = null;
            json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 }.DeserializeObject(output) as IDictionary<string, object>;
            return json == null ? DownloadState.AnalyzingFailed : DownloadState.Analyzing;
        }

        /// <summary>The value as text; null when the key is missing or null.</summary>
        public static string getString(IDictionary<string, object> json, string key)
            => json != null && json.TryGetValue(key, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;

        /// <summary>The value as a whole number; 0 when the key is missing, null or not a number.</summary>
        public static int getInt(IDictionary<string, object> json, string key)
        {
            try
            {
                return json != null && json.TryGetValue(key, out object value) && value != null ? (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)) : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The length the server gives for the URL; 0 when it gives none.</summary>
        public static long contentSize(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = request.GetResponse())
                    return Math.Max(0, response.ContentLength);
            }
            catch (Exception e)
            {
                Logging.LOGEXT("No size for " + url + ": " + e.Message);
                return 0;
            }
        }

        public static string quote(string text) => "\"" + text + "\"";

        /// <summary>The file extension of a chosen audio format; null for Original.</summary>
        public static string getFormatTypeStr(FormatOutput format)
            => format == FormatOutput.Original ? null : format.ToString().ToLowerInvariant();

        /// <summary>The record that lets the download be resumed later.</summary>
        public static DownloadFile getDownloadFile(MediaInfo info, string targetPath) => new DownloadFile
        {
            ID = info.ID,
            Url = info.url,
            Title = info.title,
            TargetPath = targetPath,
            PartialFile = info.partialFile,
            AudioPartialFile = info.audioPartialFile,
            CurrentPosition = info.currentPosition,
            AudioCurrentPosition = info.audioCurrentPosition,
            IsVideo = info.grabber?.IsVideo ?? true,
        };
    }
}
