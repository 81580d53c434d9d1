using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>The kind of output a tool writes, which picks its default folder; modifiers are or-ed in.</summary>
    [Flags]
    public enum PreferencesOutputFolders
    {
        None = 0,
        ScreenCapture = 1,
        PictureFolders = 2,
        Images = 4,
        Video = 8,
        Unarchive = 16,
        ConvertAudio = 32,
        Archive = 64,
        EncryptFiles = 128,
        /// <summary>The user may set the folder to write to.</summary>
        SetDestFolder = 0x1000,
        /// <summary>One folder kept for the whole toolbox rather than for this tool.</summary>
        OnlyGlobalFolder = 0x2000,
    }

    /// <summary>How <see cref="FolderPreferences.getFolderPath(FolderCheckAction)"/> treats the chosen folder.</summary>
    public enum FolderCheckAction
    {
        /// <summary>The folder as chosen.</summary>
        Show = 0,
        Choose = Show,
        fetchUserPicked = Show,
        OpenLastFolder = Show,
        FullOrMinimal = Show,
        /// <summary>The folder is made when it is missing.</summary>
        CreateIfNeeded = 1,
        /// <summary>The folder as chosen, not made.</summary>
        DisableChecks = Show,
    }

    /// <summary>The folders a tool can write to. SameAsSource means next to the file worked on.</summary>
    public enum KnownFolders
    {
        Empty = 0,
        SameAsSource,
        SameAsAudio = SameAsSource,
        Desktop,
        Documents,
        Pictures,
        Music,
        Videos,
        iTunes,
        Custom,
    }

    /// <summary>
    /// A tool's output folder: a known folder or one the user picked, kept in
    /// %APPDATA%\Toolbox\Preferences\&lt;tool&gt;.folder (the line "KnownFolder|path").
    /// With nothing chosen, the kind of output gives the default.
    /// </summary>
    public class FolderPreferences
    {
        static readonly System.Collections.Generic.Dictionary<string, PreferencesOutputFolders> _toolFolders = new System.Collections.Generic.Dictionary<string, PreferencesOutputFolders>();

        readonly PreferencesOutputFolders _folders;
        readonly string _filePath;

        public FolderPreferences(PreferencesOutputFolders folders, string toolName)
        {
            _folders = folders;
            lock (_toolFolders)
                _toolFolders[toolName] = folders;
            string owner = folders.HasFlag(PreferencesOutputFolders.OnlyGlobalFolder) ? "Toolbox" : toolName;
            _filePath = Path.Combine(ToolPreferences.PreferencesFolder, owner + ".folder");
        }

        /// <summary>The tool's output folder, of the kind the tool made its own with (none when it made none yet).</summary>
        public static FolderPreferences forTool(string toolName)
        {
            PreferencesOutputFolders folders;
            lock (_toolFolders)
                _toolFolders.TryGetValue(toolName, out folders);
            return new FolderPreferences(folders, toolName);
        }

        internal PreferencesOutputFolders Kind => _folders;

        /// <summary>The default when the user has chosen nothing.</summary>
        public KnownFolders DefaultFolder
        {
            get
            {
                if ((_folders & (PreferencesOutputFolders.ScreenCapture | PreferencesOutputFolders.Video)) != 0)
                    return KnownFolders.Videos;
                if ((_folders & (PreferencesOutputFolders.PictureFolders | PreferencesOutputFolders.Images)) != 0)
                    return KnownFolders.Pictures;
                return KnownFolders.SameAsSource;
            }
        }

        /// <summary>The chosen known folder (Custom for one the user picked).</summary>
        public KnownFolders getKnownFolderId(FolderCheckAction action = FolderCheckAction.Show) => read().folder;

        /// <summary>The folder to write to; null means next to the source.</summary>
        public string getFolderPath(FolderCheckAction action = FolderCheckAction.Show)
        {
            var (folder, custom) = read();
            string path = resolve(folder, custom);
            if (path != null && action == FolderCheckAction.CreateIfNeeded)
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Logging.PTLog("Failed to create the output folder {0}: {1}", path, e.Message);
                }
            }
            return path;
        }

        /// <summary>Keeps the user's choice; <paramref name="customPath"/> is read for Custom only.</summary>
        public void setFolder(KnownFolders folder, string customPath = null)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                File.WriteAllText(_filePath, folder + "|" + (folder == KnownFolders.Custom ? customPath : ""));
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to save the output folder: {0}", e.Message);
            }
        }

        public static string resolve(KnownFolders folder, string custom)
        {
            switch (folder)
            {
                case KnownFolders.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                case KnownFolders.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                case KnownFolders.Pictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case KnownFolders.Music: return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case KnownFolders.Videos: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case KnownFolders.iTunes: return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
                case KnownFolders.Custom: return string.IsNullOrEmpty(custom) ? null : custom;
                default: return null;
            }
        }

        internal (KnownFolders folder, string custom) read()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    string[] parts = File.ReadAllText(_filePath).Trim().Split(new[] { '|' }, 2);
                    if (Enum.TryParse(parts[0], out KnownFolders folder))
                        return (folder, parts.Length > 1 ? parts[1] : null);
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read the output folder: {0}", e.Message);
            }
            return (DefaultFolder, null);
        }
    }

    public partial class ToolPreferences
    {
        /// <summary>The running tool's output folder; a tool with its own kind of output hides this with its own.</summary>
        public static FolderPreferences FolderPrefs => FolderPreferences.forTool(Utils.getCurrentToolName());
    }
}
