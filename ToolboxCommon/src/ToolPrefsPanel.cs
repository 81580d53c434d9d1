using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The base of a tool's preferences panel: its content laid out with the panels' margin.</summary>
    public class ToolPrefsPanel : UserControl
    {
        public ToolPrefsPanel()
        {
            Padding = new Thickness(16);
            MinWidth = 300;
        }
    }
}
