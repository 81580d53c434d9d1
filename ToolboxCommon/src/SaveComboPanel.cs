using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The output folder of a preferences panel.</summary>
    public class SaveComboPanel : UserControl
    {
        readonly ComboBox _combo = new ComboBox { MinWidth = 220, Margin = new Thickness(0, 4, 0, 0) };

        public SaveComboPanel()
        {
            Content = _combo;
        }

        /// <summary>Shows the running tool's output folder.</summary>
        public void prepareComboBox()
        {
            _combo.Items.Clear();
            _combo.Items.Add(new FolderPreferences(PreferencesOutputFolders.None, Utils.getCurrentToolName()).getFolderPath());
            _combo.SelectedIndex = 0;
        }
    }
}
