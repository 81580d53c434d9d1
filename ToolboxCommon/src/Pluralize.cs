using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ToolboxCommon
{
    /// <summary>
    /// A count in words: the running tool's Properties.Strings holds the key's forms as
    /// key[_unit]_one and key[_unit]_other; the form for the count is filled with it.
    /// </summary>
    public static class Pluralize
    {
        public static string Format(string resourceKey, int count)
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            var strings = new ResourceManager(assembly.GetName().Name + ".Properties.Strings", assembly);
            string suffix = count == 1 ? "_one" : "_other";
            string text = null;
            foreach (DictionaryEntry entry in strings.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                string key = (string)entry.Key;
                if (key.StartsWith(resourceKey + "_") && key.EndsWith(suffix))
                    text = strings.GetString(key);
            }
            return string.Format(text ?? strings.GetString(resourceKey) ?? resourceKey, count);
        }
    }
}
