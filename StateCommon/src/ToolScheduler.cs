using System;
using System.Diagnostics;
using Microsoft.Win32;
using ToolboxCommon;

namespace StateCommon
{
    /// <summary>Starts the running tool at the user's login, through the user's Run key.</summary>
    public static class ToolScheduler
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void scheduleAtLogin(bool enable, string args = null)
        {
            try
            {
                using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    string name = "Toolbox-" + Utils.getCurrentToolName();
                    if (enable)
                        run.SetValue(name, "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"" + (string.IsNullOrEmpty(args) ? "" : " " + args));
                    else
                        run.DeleteValue(name, false);
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to change the start at login: {0}", e.Message);
            }
        }
    }
}
