/*
 * Wraps ConvertParams' video constructor, moving quality from the first argument to the last where
 * the base constructor expects it.
 */
using ToolboxCommon;
using static ConvertCommon.ConvertEngine;

namespace ConvertCommon
{
    public class ConvertVideoPrefParams : ConvertParams
    {
        public ConvertVideoPrefParams(VideoQuality quality, KnownFolders location, VideoOutputContainer container, string path) :
            base(location, container, path, quality)
        { }
    }   
}
