using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>File-system helpers that log instead of throwing.</summary>
    public static partial class FileUtils
    {
        public static bool FileOrDirectoryExists(string path) => File.Exists(path) || Directory.Exists(path);

        /// <summary>
        /// The path of <paramref name="name"/> in <paramref name="dir"/>; when it is taken,
        /// "name(1).ext", "name(2).ext" … whichever is free first.
        /// </summary>
        public static string createNonDuplicatedFilename(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
            for (int i = 1; FileOrDirectoryExists(path); i++)
                path = Path.Combine(dir, stem + "(" + i + ")" + ext);
            return path;
        }

        /// <summary>
        /// Deletes a file; with <paramref name="includeFolders"/> also a folder at that path, with its
        /// content when <paramref name="recursive"/>. A missing path or a failure is only logged.
        /// </summary>
        public static void safeDelete(string path, bool includeFolders = false, bool recursive = false)
        {
            if (string.IsNullOrEmpty(path))
                return;
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                else if (includeFolders && Directory.Exists(path))
                    Directory.Delete(path, recursive);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to delete {0}: {1}", path, e.Message);
            }
        }
    }
}
