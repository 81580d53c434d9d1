using System;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>File helpers (smallest working version; the owner's version replaces it).</summary>
    public static partial class FileUtils
    {
        /// <summary>Deletes the file if it is there; a failure is logged, not thrown.</summary>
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
    }
}
