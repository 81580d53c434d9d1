using System.IO;

namespace ToolboxCommon
{
    public partial class ToolPreferences
    {
        /// <summary>Preferences kept under the given name rather than the type's <see cref="ToolNameAttribute"/>.</summary>
        protected ToolPreferences(string toolName)
        {
            ToolName = toolName;
            _filePath = Path.Combine(PreferencesFolder, ToolName + ".xml");
            load();
        }
    }
}
