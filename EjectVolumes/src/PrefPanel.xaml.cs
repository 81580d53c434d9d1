/*
 * Preferences panel whose checkboxes toggle from the keyboard.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace EjectVolumes
{
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If IsChecked is null, it stays null, because ! on a bool? that is null yields null.
        /// </summary>
        void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;

            if (e.Key == Key.Enter || e.Key == Key.Space)
                checkbox.IsChecked = !checkbox.IsChecked;
        }
    }
}
