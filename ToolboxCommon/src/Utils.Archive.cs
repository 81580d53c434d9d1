using System.Diagnostics;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>Opens Explorer with the item selected (smallest version; H2 owns this file).</summary>
        public static void showFileInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            try
            {
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (System.Exception e)
            {
                Logging.PTLog("Failed to show {0}: {1}", path, e.Message);
            }
        }
    }
}
