using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The base of a tool's preferences panel.</summary>
    public class ToolPrefsPanel : UserControl
    {
        public ToolPrefsPanel()
        {
            Margin = new Thickness(20);
            MinWidth = 300;
        }
    }
}
