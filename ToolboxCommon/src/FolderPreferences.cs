using System;
using System.Collections.Generic;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>The kinds of output folder a tool writes to.</summary>
    [Flags]
    public enum PreferencesOutputFolders
    {
        None = 0,
        ScreenCapture = 1,
        Images = 4,
        PictureFolders = 8,
        SetDestFolder = 16,
    }

    /// <summary>What getFolderPath does about the folder.</summary>
    public enum FolderCheckAction
    {
        Show = 0,
        CreateIfNeeded = 1,
        OpenLastFolder = 2,
    }

    /// <summary>The folders an output folder can be.</summary>
    public enum KnownFolders
    {
        Empty = 0,
        Pictures,
        Videos,
        Custom,
    }

    /// <summary>
    /// A tool's output folder: one the user chose for the tool, else the user's Pictures for images
    /// and Videos for screen recordings.
    /// </summary>
    public class FolderPreferences
    {
        static readonly Dictionary<string, string> _chosen = new Dictionary<string, string>();

        readonly PreferencesOutputFolders _folders;
        readonly string _toolName;

        public FolderPreferences(PreferencesOutputFolders folders, string toolName)
        {
            _folders = folders;
            _toolName = toolName;
        }

        public string getFolderPath(FolderCheckAction action = FolderCheckAction.Show)
        {
            string path;
            lock (_chosen)
                _chosen.TryGetValue(_toolName, out path);
            path ??= Environment.GetFolderPath(_folders.HasFlag(PreferencesOutputFolders.ScreenCapture)
                ? Environment.SpecialFolder.MyVideos
                : Environment.SpecialFolder.MyPictures);
            if (action == FolderCheckAction.CreateIfNeeded)
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Keeps the tool's choice; <paramref name="customPath"/> is read for Custom only.</summary>
        public void setFolder(KnownFolders folder, string customPath = null)
        {
            lock (_chosen)
            {
                if (folder == KnownFolders.Custom)
                    _chosen[_toolName] = customPath;
                else
                    _chosen.Remove(_toolName);
            }
        }
    }
}
