using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Shell icons of files, kept once per extension; files with the listed extensions (such as
    /// ".exe;.lnk") carry their own icon and are kept per path.
    /// Smallest working version for CleanDrive (H5); the archive helper's version replaces it.
    /// </summary>
    public class IconsCache
    {
        readonly HashSet<string> _ownIconExtensions;
        readonly bool _large;
        readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        public IconsCache(string extensions, bool large)
        {
            _ownIconExtensions = new HashSet<string>((extensions ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            _large = large;
        }

        public ImageSource this[string fileName]
        {
            get
            {
                string ext = Path.GetExtension(fileName) ?? string.Empty;
                string key = ext.Length == 0 || _ownIconExtensions.Contains(ext) ? fileName : ext;
                lock (_icons)
                {
                    if (!_icons.TryGetValue(key, out ImageSource icon))
                        _icons[key] = icon = Utils.extractIcon(fileName, _large);
                    return icon;
                }
            }
        }
    }
}
