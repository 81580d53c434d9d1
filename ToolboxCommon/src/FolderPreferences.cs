using System;
using System.IO;
using System.Xml.Linq;

namespace ToolboxCommon
{
    /// <summary>The kinds of output folder a tool keeps; a tool may combine them.</summary>
    [Flags]
    public enum PreferencesOutputFolders
    {
        None = 0,
        Video = 1,
        ConvertAudio = 2,
        OnlyGlobalFolder = 0x100,
    }

    /// <summary>What getFolderPath does with the folder before handing it back.</summary>
    public enum FolderCheckAction
    {
        DisableChecks = 0,
        CreateIfNeeded,
        FullOrMinimal,
    }

    /// <summary>Where a tool writes its output.</summary>
    public enum KnownFolders
    {
        Empty = 0,
        SameAsSource,
        Custom,
        iTunes,
    }

    /// <summary>
    /// A tool's output-folder choice, kept in %APPDATA%\Toolbox\Preferences\&lt;tool&gt;.folder.xml.
    /// With no choice made, output goes to the user's folder for its kind (Music, Videos).
    /// </summary>
    public class FolderPreferences
    {
        readonly PreferencesOutputFolders _kind;
        readonly string _filePath;

        /// <summary>The last one a tool made: the one its preferences panel edits.</summary>
        public static FolderPreferences Current { get; private set; }

        public PreferencesOutputFolders Kind => _kind;
        public KnownFolders FolderId { get; set; } = KnownFolders.Custom;
        public string CustomPath { get; set; }

        public FolderPreferences(PreferencesOutputFolders kind, string toolName)
        {
            _kind = kind;
            Current = this;
            _filePath = Path.Combine(ToolPreferences.PreferencesFolder, toolName + ".folder.xml");
            try
            {
                if (File.Exists(_filePath))
                {
                    XElement root = XElement.Load(_filePath);
                    FolderId = (KnownFolders)Enum.Parse(typeof(KnownFolders), (string)root.Attribute("Id"));
                    CustomPath = (string)root.Attribute("Path");
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read the output folder of {0}: {1}", toolName, e.Message);
            }
        }

        public string DefaultPath => Environment.GetFolderPath((_kind & PreferencesOutputFolders.Video) != 0
            ? Environment.SpecialFolder.MyVideos : Environment.SpecialFolder.MyMusic);

        public void save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                new XElement("Folder", new XAttribute("Id", FolderId), new XAttribute("Path", CustomPath ?? string.Empty)).Save(_filePath);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to save the output folder: {0}", e.Message);
            }
        }

        public KnownFolders getKnownFolderId(FolderCheckAction action) => FolderId;

        /// <summary>The chosen folder (the default one when none was chosen), created when asked.</summary>
        public string getFolderPath(FolderCheckAction action)
        {
            string path = string.IsNullOrEmpty(CustomPath) ? DefaultPath : CustomPath;
            if (action == FolderCheckAction.CreateIfNeeded || action == FolderCheckAction.FullOrMinimal)
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Logging.PTLog("Cannot create {0}: {1}", path, e.Message);
                    if (action == FolderCheckAction.FullOrMinimal)
                        path = DefaultPath;
                }
            }
            return path;
        }
    }
}
