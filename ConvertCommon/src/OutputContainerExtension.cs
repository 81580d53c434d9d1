/*
 * Maps an output file extension to the container value it stands for, with video and audio
 * containers side by side as plain int values.
 */
using System;
using System.Collections.Generic;

namespace ConvertCommon
{
    /// <summary>
    /// The file extension (with its dot) of each output container, VideoOutputContainer and
    /// AudioOutputContainer values as int.
    /// </summary>
    public static class OutputContainerExtension
    {
        /// <summary>
        /// The comparer is ordinal and ignores case, so ".MP4" finds the same entry as ".mp4". Keys
        /// need the leading dot, and the caller must know from the extension whether the int is a
        /// VideoOutputContainer or an AudioOutputContainer value.
        /// </summary>
        public static readonly IDictionary<string, int> ext = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp4", (int)VideoOutputContainer.MP4 },
            { ".avi", (int)VideoOutputContainer.AVI },
            { ".mov", (int)VideoOutputContainer.MOV },
            { ".flv", (int)VideoOutputContainer.FLV },
            { ".wmv", (int)VideoOutputContainer.WMV },
            { ".mkv", (int)VideoOutputContainer.MKV },
            { ".aac", (int)AudioOutputContainer.AAC },
            { ".ac3", (int)AudioOutputContainer.AC3 },
            { ".aiff", (int)AudioOutputContainer.AIFF },
            { ".flac", (int)AudioOutputContainer.FLAC },
            { ".m4a", (int)AudioOutputContainer.M4A },
            { ".m4r", (int)AudioOutputContainer.M4R },
            { ".mp3", (int)AudioOutputContainer.MP3 },
            { ".ogg", (int)AudioOutputContainer.OGG },
            { ".wav", (int)AudioOutputContainer.WAV },
            { ".wma", (int)AudioOutputContainer.WMA },
        };
    }
}
