using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>File helpers (smallest version; H7 owns this file).</summary>
    public static partial class FileUtils
    {
        public static bool FileOrDirectoryExists(string path) => File.Exists(path) || Directory.Exists(path);

        /// <summary>Deletes a file, or a folder (with its content when <paramref name="recursive"/>), logging instead of throwing.</summary>
        public static bool safeDelete(string path, bool isFolder = false, bool recursive = false)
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
                Logging.PTLog("Failed to delete {0}: {1}", path, e.Message);
                return false;
            }
        }
    }
}
