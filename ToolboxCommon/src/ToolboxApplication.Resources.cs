using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace ToolboxCommon
{
    public partial class ToolboxApplication
    {
        /// <summary>
        /// The text of a resource key: an application string resource, else the first loaded
        /// assembly whose Properties.Strings holds the key; the key itself when none does.
        /// </summary>
        public static string getResouceString(string key)
        {
            if (Current?.TryFindResource(key) is string text)
                return text;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                string baseName = assembly.GetName().Name + ".Properties.Strings";
                try
                {
                    if (assembly.GetManifestResourceNames().Contains(baseName + ".resources")
                        && new ResourceManager(baseName, assembly).GetString(key) is string found)
                        return found;
                }
                catch (Exception)
                {
                }
            }
            return key;
        }
    }
}
