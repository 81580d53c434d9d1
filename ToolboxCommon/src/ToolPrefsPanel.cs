using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The base of a tool's preferences panel.</summary>
    public class ToolPrefsPanel : UserControl
    {
        public ToolPrefsPanel()
        {
            Padding = new Thickness(12);
        }
    }
}
