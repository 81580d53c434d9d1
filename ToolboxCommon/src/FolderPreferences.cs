using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>Which folders a tool offers for its output (smallest version; H2 owns this file).</summary>
    [Flags]
    public enum PreferencesOutputFolders
    {
        PictureFolders = 1,
        SetDestFolder = 2,
    }

    public enum FolderCheckAction
    {
        OpenLastFolder,
    }

    /// <summary>A tool's output folder (smallest version; H2 owns this file): the user's Pictures folder.</summary>
    public class FolderPreferences
    {
        internal static FolderPreferences Current { get; private set; }

        readonly PreferencesOutputFolders _folders;

        public FolderPreferences(PreferencesOutputFolders folders, string toolName)
        {
            _folders = folders;
            Current = this;
        }

        public string getFolderPath(FolderCheckAction action)
        {
            string folder = Environment.GetFolderPath(_folders.HasFlag(PreferencesOutputFolders.PictureFolders)
                ? Environment.SpecialFolder.MyPictures : Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
