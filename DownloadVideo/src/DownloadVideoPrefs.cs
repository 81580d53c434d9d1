/*
 * Holds the DownloadVideo settings as dependency properties so panels can bind to them, and keeps
 * the unfinished downloads and playlists together as one XML string in PendingData. That string is
 * read into a PendingLists object the first time PendingDownloads or PendingPlaylists is used.
 * From then on callers change the cached lists directly, and nothing reaches PendingData until
 * SavePendingDownloads serializes them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadVideo
{
    /// <summary>
    /// The tool's preferences, and the downloads (and playlists) still unfinished, kept to resume
    /// them at the next start.
    /// </summary>
    [ToolName("DownloadVideo")]
    public class DownloadVideoPrefs : ToolPreferences
    {
        /// <summary>
        /// Each registration sets the default that applies until a value is set: no subtitles,
        /// Quality1080, the original audio format, PreferMp4, and not yet asked.
        /// </summary>
        public static readonly DependencyProperty DownloadSubtitlesProp = DependencyProperty.Register(
            "DownloadSubtitles", typeof(bool), typeof(DownloadVideoPrefs), new PropertyMetadata(false));
        public static readonly DependencyProperty QualityProp = DependencyProperty.Register(
            "Quality", typeof(VideoQuality), typeof(DownloadVideoPrefs), new PropertyMetadata(VideoQuality.Quality1080));
        public static readonly DependencyProperty AudioFormatProp = DependencyProperty.Register(
            "AudioFormat", typeof(FormatOutput), typeof(DownloadVideoPrefs), new PropertyMetadata(FormatOutput.Original));
        public static readonly DependencyProperty ConvertOptionsProp = DependencyProperty.Register(
            "ConvertOptions", typeof(ConvertOptions), typeof(DownloadVideoPrefs), new PropertyMetadata(ConvertOptions.PreferMp4));
        public static readonly DependencyProperty ConvertAskedProp = DependencyProperty.Register(
            "ConvertAsked", typeof(bool), typeof(DownloadVideoPrefs), new PropertyMetadata(false));
        /// <summary>
        /// Registered without metadata, so its default is null, which Pending treats as no pending
        /// work.
        /// </summary>
        public static readonly DependencyProperty PendingDataProp = DependencyProperty.Register(
            "PendingData", typeof(string), typeof(DownloadVideoPrefs));

        /// <summary>
        /// WPF bindings call GetValue and SetValue directly and bypass these wrappers, so the
        /// wrappers must not hold any other logic.
        /// </summary>
        public bool DownloadSubtitles
        {
            get => (bool)GetValue(DownloadSubtitlesProp);
            set => SetValue(DownloadSubtitlesProp, value);
        }

        public VideoQuality Quality
        {
            get => (VideoQuality)GetValue(QualityProp);
            set => SetValue(QualityProp, value);
        }

        public FormatOutput AudioFormat
        {
            get => (FormatOutput)GetValue(AudioFormatProp);
            set => SetValue(AudioFormatProp, value);
        }

        public ConvertOptions ConvertOptions
        {
            get => (ConvertOptions)GetValue(ConvertOptionsProp);
            set => SetValue(ConvertOptionsProp, value);
        }

        /// <summary>Whether the user answered the convert-to-MP4 question.</summary>
        public bool ConvertAsked
        {
            get => (bool)GetValue(ConvertAskedProp);
            set => SetValue(ConvertAskedProp, value);
        }

        /// <summary>The resume lists as XML.</summary>
        public string PendingData
        {
            get => (string)GetValue(PendingDataProp);
            set => SetValue(PendingDataProp, value);
        }

        /// <summary>
        /// XmlSerializer needs public members and a public parameterless constructor; the public
        /// fields and the implicit constructor provide both.
        /// </summary>
        public class PendingLists
        {
            public List<DownloadFile> Downloads = new List<DownloadFile>();
            public List<Playlist> Playlists = new List<Playlist>();
        }

        PendingLists _pending;

        /// <summary>
        /// Read only once: after _pending is set, a later change to PendingData is not picked up.
        /// XmlSerializer reports malformed XML as InvalidOperationException, which is logged and,
        /// like an empty string, ends with empty lists, so callers never get null.
        /// </summary>
        PendingLists Pending
        {
            get
            {
                if (_pending == null)
                {
                    try
                    {
                        _pending = string.IsNullOrEmpty(PendingData) ? null
                            : (PendingLists)new XmlSerializer(typeof(PendingLists)).Deserialize(new StringReader(PendingData));
                    }
                    catch (InvalidOperationException e)
                    {
                        Logging.LOG("The pending downloads cannot be read: " + e.Message);
                    }
                    _pending ??= new PendingLists();
                }
                return _pending;
            }
        }

        public List<DownloadFile> PendingDownloads => Pending.Downloads;

        public List<Playlist> PendingPlaylists => Pending.Playlists;

        /// <summary>
        /// Writes back the whole cached object, so callers change PendingDownloads or
        /// PendingPlaylists first and then call this. Serialization and the PendingData setter are
        /// handed to Utils.execInDispatcher, because a DependencyObject may only be changed on the
        /// thread that owns it.
        /// </summary>
        public void SavePendingDownloads()
        {
            Utils.execInDispatcher(() =>
            {
                var writer = new StringWriter();
                new XmlSerializer(typeof(PendingLists)).Serialize(writer, Pending);
                PendingData = writer.ToString();
            });
        }
    }
}
