/*
 * A panel whose controls bind to the shared App.Prefs object, so changes made here go straight
 * into the preferences. Pressing Enter or Space in a combo box opens its dropdown.
 */
using ConvertCommon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace ConvertAudio {
    public partial class DropPanel : System.Windows.Controls.UserControl {
        public DropPanel() {
            InitializeComponent();
            DataContext = App.Prefs;
        }

        private void comboBox_KeyDown(object sender, KeyEventArgs e) {
            var comboBox = sender as ComboBox;
            if (e.Key == Key.Return) {
                comboBox.IsDropDownOpen = true;
            } else if (e.Key == Key.Space) {
                comboBox.IsDropDownOpen = true;
            }
        }
    }
}
