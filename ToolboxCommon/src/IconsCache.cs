using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Shell icons of files, kept by extension. Files of the extensions given (";"-separated,
    /// such as ".exe;.lnk") carry their own icons and are kept by full path.
    /// </summary>
    public class IconsCache
    {
        readonly HashSet<string> _ownIconExtensions = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>(System.StringComparer.OrdinalIgnoreCase);
        readonly bool _large;

        public IconsCache(string extensions, bool large)
        {
            foreach (string ext in (extensions ?? "").Split(';'))
                if (ext.Length > 0)
                    _ownIconExtensions.Add(ext.Trim());
            _large = large;
        }

        public ImageSource this[string fileName]
        {
            get
            {
                string ext = Path.GetExtension(fileName);
                string key = Directory.Exists(fileName) ? "<folder>" : ext.Length == 0 || _ownIconExtensions.Contains(ext) ? fileName : ext;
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
