using System;
using System.Diagnostics;
using System.Reflection;
using ToolboxCommon;

namespace StateCommon
{
    /// <summary>
    /// The running tool's task at login (Windows Task Scheduler, through schtasks): it starts the
    /// tool again with <see cref="ToolboxApplication.RestoreArgument"/>, or the given arguments.
    /// </summary>
    public static class ToolScheduler
    {
        public static string TaskName => "Toolbox\\" + Assembly.GetEntryAssembly()?.GetName().Name;

        public static void scheduleAtLogin(bool schedule, string args = ToolboxApplication.RestoreArgument)
        {
            string exe = Assembly.GetEntryAssembly()?.Location;
            string command = schedule
                ? $"/Create /F /SC ONLOGON /RL LIMITED /TN \"{TaskName}\" /TR \"\\\"{exe}\\\" {args}\""
                : $"/Delete /F /TN \"{TaskName}\"";
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo("schtasks.exe", command) { UseShellExecute = false, CreateNoWindow = true }))
                    process.WaitForExit(10000);
            }
            catch (Exception e)
            {
                Logging.PTLog("schtasks {0} failed: {1}", command, e.Message);
            }
        }
    }

    /// <summary>The usage events of a state tool's mode: the tool and its start or stop.</summary>
    public static class CEPScheduler
    {
        public static void changeState(string tool, string action, CEPDictionary values = null)
            => CEP.log(action, new CEPDictionary { { "Tool", tool } }, values);
    }

    /// <summary>The names the user knows the state tools by.</summary>
    public static class ToolsIDs
    {
        public static string getLocalizedToolNameById(string id)
            => Properties.Strings.ResourceManager.GetString("toolName" + id, Properties.Strings.Culture) ?? id;
    }
}
