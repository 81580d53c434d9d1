using System.Diagnostics;

namespace ToolboxCommon
{
    // Smallest working version for CleanDrive and NetworkUsage (H5); the archive helper's version replaces it.
    public static partial class Utils
    {
        /// <summary>Opens Explorer with the file selected.</summary>
        public static void showFileInExplorer(string path)
        {
            try
            {
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (System.Exception e)
            {
                Logging.PTLog("Failed to show {0} in Explorer: {1}", path, e.Message);
            }
        }
    }
}
