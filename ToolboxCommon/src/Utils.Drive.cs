using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Principal;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>The disk Windows runs from; null when it cannot be read.</summary>
        public static DriveInfo retrieveSystemDiskInfo()
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            }
            catch (Exception e)
            {
                Logging.PTLog("System disk info is not available: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The text of every value of the enum: a value with [Description("key")] takes that key's
        /// text from the assembly's Properties.Strings; otherwise, or when the key has no text, its name.
        /// </summary>
        public static IDictionary<T, string> getEnumStringsFromAssembly<T>(Assembly assembly) where T : struct, Enum
        {
            ResourceManager strings = null;
            string baseName = assembly.GetName().Name + ".Properties.Strings";
            if (assembly.GetManifestResourceNames().Contains(baseName + ".resources"))
                strings = new ResourceManager(baseName, assembly);

            var result = new Dictionary<T, string>();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (result.ContainsKey(value))
                    continue;
                string key = typeof(T).GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description;
                result[value] = (key != null ? strings?.GetString(key) : null) ?? value.ToString();
            }
            return result;
        }

        /// <summary>True when this process runs with administrator rights.</summary>
        public static bool isCurrentUserAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>Starts the program with administrator rights (UAC asks the user); null when it was refused.</summary>
        public static Process executeProcessElevated(string exe, string[] args)
        {
            var info = new ProcessStartInfo(exe, string.Join(" ", args.Select(quoteArgument)))
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            return Process.Start(info);
        }

        /// <summary>Opens a file, folder, program or URI (such as ms-settings:network) through the shell.</summary>
        public static void executeProcess(string target)
        {
            try
            {
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to open {0}: {1}", target, e.Message);
            }
        }

        static string quoteArgument(string arg)
            => arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";
    }
}
