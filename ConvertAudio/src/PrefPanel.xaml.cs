/*
 * Preferences panel that connects its save-folder combo to the tool's folder preferences and opens
 * combo drop-downs on Return or Space.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace ConvertAudio {
	public partial class PrefPanel : ToolPrefsPanel {
		public PrefPanel() {
			InitializeComponent();
			saveComboPanel.Preferences = ConvertAudioPrefs.FolderPrefs;
			saveComboPanel.prepareComboBox();
		}

		private void comboBox_KeyDown(object sender, KeyEventArgs e) {
			var combo = sender as ComboBox;

			if( e.Key == Key.Return || e.Key == Key.Space )
				combo.IsDropDownOpen = true;
		}
	}
}
