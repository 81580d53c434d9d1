using ToolboxCommon;
using static ConvertCommon.ConvertEngine;

namespace ConvertCommon
{
    public class ConvertParams
    {
        protected ConvertParams(KnownFolders location, string destPath)
        {
            DestPath = destPath;
            // With no destination path the location is forced to Empty, so a folder choice never
            // stands without a path; "same as source" needs none.
            Location = DestPath != null || location == KnownFolders.SameAsSource ? location : KnownFolders.Empty;
        }

        public ConvertParams(KnownFolders location, AudioOutputContainer container, string destPath) : 
            this(location, destPath)
        {
            // The container is kept as an int so audio and video share one field. Their enum
            // ranges (0–5 and from 1000) do not overlap.
            this.Container = (int)container; 
        }

        public ConvertParams(KnownFolders location, VideoOutputContainer container, string destPath, VideoQuality quality) : 
            this(location, destPath)
        {
            this.Container = (int)container;
            this.Quality = quality;
        }


        public KnownFolders Location { get;  }
        public int Container{ get; }
        public string DestPath { get; }
        public VideoQuality Quality { get; }
    }
}
