/*
 * Wraps ConvertParams' audio constructor, so these settings carry a folder choice, an audio
 * container and a path, and no video quality.
 */
using ToolboxCommon;
using static ConvertCommon.ConvertEngine;

namespace ConvertCommon
{
    public class ConvertAudioPrefParams : ConvertParams
    {
        public ConvertAudioPrefParams(KnownFolders location, AudioOutputContainer container, string path) :
            base(location, container, path)
        { }
    }
}
