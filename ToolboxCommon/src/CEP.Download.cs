namespace ToolboxCommon
{
    public static partial class CEP
    {
        /// <summary>Usage events of the audio and video downloaders.</summary>
        public static class DownloadAudio
        {
            public const string ACTION_ADD_PLAYLIST = "AddPlaylist";
            public const string ACTION_SONG_COUNT = "SongCount";
        }
    }
}
