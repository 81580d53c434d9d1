using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The output-folder choice of a preference panel (smallest version; H2 owns this file).</summary>
    public class SaveComboPanel : UserControl
    {
        readonly ComboBox _combo = new ComboBox();

        public SaveComboPanel() => Content = _combo;

        /// <summary>Lists the tool's output folder.</summary>
        public void prepareComboBox()
        {
            _combo.Items.Clear();
            _combo.Items.Add(FolderPreferences.Current?.getFolderPath(FolderCheckAction.OpenLastFolder));
            _combo.SelectedIndex = 0;
        }
    }
}
