using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>The kinds of output folder a tool writes to.</summary>
    [Flags]
    public enum PreferencesOutputFolders
    {
        Images = 1,
        ScreenCapture = 2,
    }

    /// <summary>What getFolderPath does about the folder.</summary>
    public enum FolderCheckAction
    {
        CreateIfNeeded,
    }

    /// <summary>A tool's output folder: the user's Pictures for images, Videos for screen recordings.</summary>
    public class FolderPreferences
    {
        readonly PreferencesOutputFolders _kind;
        readonly string _toolName;

        public FolderPreferences(PreferencesOutputFolders kind, string toolName)
        {
            _kind = kind;
            _toolName = toolName;
        }

        public string getFolderPath(FolderCheckAction action)
        {
            string path = Environment.GetFolderPath(_kind.HasFlag(PreferencesOutputFolders.ScreenCapture)
                ? Environment.SpecialFolder.MyVideos
                : Environment.SpecialFolder.MyPictures);
            if (action == FolderCheckAction.CreateIfNeeded)
                Directory.CreateDirectory(path);
            return path;
        }
    }
}
