/*
 * Preferences panel whose bindings read and write App.Prefs through the DataContext; it also lets
 * Return and Space toggle the checkbox that has focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace CleanDrive
{
    public partial class PrefPanel : ToolboxCommon.ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            DataContext = App.Prefs;
        }

        private void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                // A null state counts as unchecked, so it becomes checked.
                chk.IsChecked = !chk.IsChecked.GetValueOrDefault();
            }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            App.MainWnd.Width = 300;
        }
    }
}
