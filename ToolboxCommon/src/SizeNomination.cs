using System.Globalization;

namespace ToolboxCommon
{
    /// <summary>Byte amounts as text (smallest version; H5 owns this file).</summary>
    public static class SizeNomination
    {
        /// <summary>The amount in the largest unit it reaches, e.g. "512 B", "1.5 MB".</summary>
        public static string makeString(long bytes)
        {
            if (bytes < 1024)
                return bytes.ToString(CultureInfo.CurrentCulture) + " B";
            if (bytes < 1024 * 1024)
                return (bytes / 1024d).ToString("0.##", CultureInfo.CurrentCulture) + " " + Properties.Strings.kilobytes;
            if (bytes < 1024L * 1024 * 1024)
                return (bytes / (1024d * 1024)).ToString("0.##", CultureInfo.CurrentCulture) + " " + Properties.Strings.megabytes;
            return (bytes / (1024d * 1024 * 1024)).ToString("0.##", CultureInfo.CurrentCulture) + " GB";
        }
    }
}
