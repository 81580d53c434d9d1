using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>
    /// The base of a tool's preferences panel.
    /// Smallest working version for CleanDrive and Launch (H5); the archive helper's version replaces it.
    /// </summary>
    public class ToolPrefsPanel : UserControl
    {
        public ToolPrefsPanel()
        {
            Padding = new Thickness(12);
        }
    }
}
