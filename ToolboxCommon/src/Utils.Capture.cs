using System;
using System.IO;
using ToolboxCommon.Controls;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>
        /// True when Windows Media Foundation is installed (its mfplat.dll is in the system folder);
        /// otherwise the user is told, in the tool's name, and false is returned.
        /// </summary>
        public static bool isMediaFoundationPresents(string toolName)
        {
            if (File.Exists(Path.Combine(Environment.SystemDirectory, "mfplat.dll")))
                return true;
            Logging.PTLog("Media Foundation is not present");
            MsgBox.showModal(string.Format(TS.mediaFoundationMissing, toolName), toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
            return false;
        }

        /// <summary>The date and time in a .NET format (quoted text kept as it is), in the given or the current culture.</summary>
        public static string defaultFormatDateTime(string format, DateTime dateTime, IFormatProvider provider = null)
            => dateTime.ToString(format, provider);
    }
}
