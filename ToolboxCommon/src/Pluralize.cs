/*
 * Picks the plural form of a string resource for a count and formats the count into it. Format
 * searches the invariant resource set's keys for one that starts with the key plus an underscore
 * and ends with the count's category. It then tries the "_other" form, then the key itself, and
 * looks the chosen name up in the current UI culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace ToolboxCommon
{
    /// <summary>
    /// Plural forms from a tool's Properties.Strings: for a key "k" the texts "k_&lt;word&gt;_one",
    /// "_few", "_many" and "_other" are the forms of the count, and "k" itself is the fallback. The
    /// chosen text gets the count as {0}.
    /// </summary>
    public static class Pluralize
    {
        /// <summary>
        /// NoInlining keeps this frame on the stack, so GetCallingAssembly reports the caller's
        /// assembly and its Properties.Strings rather than this assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Format(string resourceKey, int count) => Format(Assembly.GetCallingAssembly(), resourceKey, count);

        public static string Format(Assembly assembly, string resourceKey, int count)
        {
            var resources = new ResourceManager(assembly.GetName().Name + ".Properties.Strings", assembly);
            string text = null;
            try
            {
                // The invariant set serves only to list the key names. The text itself is then
                // looked up in the current UI culture.
                var set = resources.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                string form = "_" + category(count, CultureInfo.CurrentUICulture);
                string name = set?.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key)
                    .FirstOrDefault(k => k.StartsWith(resourceKey + "_", StringComparison.Ordinal) && k.EndsWith(form, StringComparison.Ordinal));
                // When a language's one, few or many form is missing, the other form is tried. In
                // English a count of 5 asks for "_other" directly.
                if (name == null && form != "_other")
                    name = set?.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key)
                        .FirstOrDefault(k => k.StartsWith(resourceKey + "_", StringComparison.Ordinal) && k.EndsWith("_other", StringComparison.Ordinal));
                text = resources.GetString(name ?? resourceKey, CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
            }
            // If no resource is found, the key itself is formatted, so a missing string shows as
            // its key.
            text = text ?? resourceKey;
            try
            {
                return string.Format(text, count);
            }
            catch (FormatException)
            {
                // A text with a bad placeholder is returned unformatted instead of throwing.
                return text;
            }
        }

        /// <summary>The plural category of a count: East Slavic and Polish rules, else English (one/other).</summary>
        static string category(int count, CultureInfo culture)
        {
            // For ru, 21 gives n10 1 and n100 21, so "one"; 24 gives "few"; 12 gives n100 12, so
            // "many". A negative count uses its absolute value.
            int n = Math.Abs(count), n10 = n % 10, n100 = n % 100;
            switch (culture.TwoLetterISOLanguageName)
            {
                case "ru":
                case "uk":
                case "be":
                    if (n10 == 1 && n100 != 11) return "one";
                    if (n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14)) return "few";
                    return "many";
                case "pl":
                    // Polish differs only in "one": 21 is "many" here, not "one".
                    if (n == 1) return "one";
                    if (n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14)) return "few";
                    return "many";
                default:
                    return n == 1 ? "one" : "other";
            }
        }
    }
}
