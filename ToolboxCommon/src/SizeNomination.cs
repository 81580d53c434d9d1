using System.Globalization;

namespace ToolboxCommon
{
    /// <summary>Byte amounts in binary units, and their text.</summary>
    public static class SizeNomination
    {
        public const double KB_DENOMINATOR = 1024d;
        public const double MB_DENOMINATOR = KB_DENOMINATOR * 1024d;
        public const double GB_DENOMINATOR = MB_DENOMINATOR * 1024d;

        /// <summary>The other spelling of <see cref="MB_DENOMINATOR"/>.</summary>
        public const double MB_NUMERIC = MB_DENOMINATOR;

        /// <summary>The amount in the largest unit it reaches, e.g. "512 B", "1.5 MB", "2.25 GB".</summary>
        public static string makeString(long bytes)
        {
            if (bytes < KB_DENOMINATOR)
                return bytes.ToString(CultureInfo.CurrentCulture) + " B";
            if (bytes < MB_DENOMINATOR)
                return (bytes / KB_DENOMINATOR).ToString("0.##", CultureInfo.CurrentCulture) + " " + Properties.Strings.kilobytes;
            if (bytes < GB_DENOMINATOR)
                return (bytes / MB_DENOMINATOR).ToString("0.##", CultureInfo.CurrentCulture) + " " + Properties.Strings.megabytes;
            return (bytes / GB_DENOMINATOR).ToString("0.##", CultureInfo.CurrentCulture) + " GB";
        }
    }
}
