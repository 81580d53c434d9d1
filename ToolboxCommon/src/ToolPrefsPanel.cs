using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>Base of the tools' preference panels (smallest version; H2 owns this file).</summary>
    public class ToolPrefsPanel : UserControl
    {
    }
}
