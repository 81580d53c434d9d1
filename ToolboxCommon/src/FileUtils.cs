using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>File helpers (smallest version; H7 owns this file).</summary>
    public static partial class FileUtils
    {
        public static bool FileOrDirectoryExists(string path) => File.Exists(path) || Directory.Exists(path);

        public static void safeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to delete {0}: {1}", path, e.Message);
            }
        }

        /// <summary>Deletes a file, or a folder (with its content when <paramref name="recursive"/>), logging instead of throwing.</summary>
        public static bool safeDelete(string path, bool isFolder, bool recursive)
        {
            try
            {
                if (isFolder || Directory.Exists(path))
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, recursive);
                }
                else if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to delete {path}: {e.Message}");
                return false;
            }
        }

        /// <summary>A path in <paramref name="folder"/> for <paramref name="fileName"/> that names no existing file: "name (2).ext" and on.</summary>
        public static string createNonDuplicatedFilename(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            string name = Path.GetFileNameWithoutExtension(fileName), ext = Path.GetExtension(fileName);
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, $"{name} ({i}){ext}");
            return path;
        }
    }
}
