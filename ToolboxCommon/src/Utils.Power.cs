using System;
using Microsoft.Win32;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>True when Windows runs inside a Parallels virtual machine, as its BIOS says.</summary>
        public static bool isInParallelsVM()
        {
            try
            {
                using (RegistryKey bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    string manufacturer = bios?.GetValue("SystemManufacturer") as string;
                    string product = bios?.GetValue("SystemProductName") as string;
                    return (manufacturer ?? string.Empty).IndexOf("Parallels", StringComparison.OrdinalIgnoreCase) >= 0
                        || (product ?? string.Empty).IndexOf("Parallels", StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read the BIOS description: {0}", e.Message);
                return false;
            }
        }
    }
}
