using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>A list row of the tools' file lists (smallest version; H5 owns this file).</summary>
    public class ColorizedListViewItem : ListViewItem
    {
    }
}
