using System;
using System.Diagnostics;
using System.IO;

namespace ToolboxCommon
{
    /// <summary>
    /// Writes a tool's log to %LOCALAPPDATA%\Toolbox\Logs\&lt;tool&gt;.log. A message with arguments is
    /// formatted with string.Format; one that cannot be formatted is written with its arguments
    /// appended.
    /// </summary>
    public static partial class Logging
    {
        static readonly object _lock = new object();

        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Toolbox", "Logs");

        public static string LogFilePath => Path.Combine(LogFolder, Utils.getCurrentToolName() + ".log");

        public static void PTLog(string message) => write("INFO", message);

        public static void PTLog(string format, params object[] args) => write("INFO", format, args);

        /// <summary>Extended (verbose) messages go to the same log with their own mark.</summary>
        public static void PTLogExt(string message) => write("EXT", message);

        public static void PTLogExt(string format, params object[] args) => write("EXT", format, args);

        public static void LOG(string message) => write("INFO", message);

        public static void LOGEXT(string message) => write("EXT", message);

        static void write(string level, string format, params object[] args)
        {
            string text = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(format, args);
                }
                catch (FormatException)
                {
                    text = format + " " + string.Join(" ", args);
                }
            }

            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Process.GetCurrentProcess().Id}] {level} {text}";
            Debug.WriteLine(line);
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the tool.
            }
        }
    }
}
