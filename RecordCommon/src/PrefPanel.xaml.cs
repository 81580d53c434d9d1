/*
 * Preferences panel for the tool. It points its save-folder combo at the shared folder preferences
 * and lets Return or Space toggle check boxes and open combo boxes. It also declares the
 * RecordQuality converter and markup extension used by its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RecordCommon.Properties;
using ToolboxCommon;

namespace RecordCommon
{
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            // Preferences must be assigned before prepareComboBox fills the list from them.
            saveComboPanel.Preferences = RecordApplication.FolderPrefs;
            saveComboPanel.prepareComboBox();
        }

        #region InputChecking
        private void checkBoxKeyDown(object sender, KeyEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                // IsChecked is bool?, so an indeterminate (null) box stays null when negated.
                chk.IsChecked = !chk.IsChecked;
            }
        }

        private void comboBoxKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                combo.IsDropDownOpen = true;
            }
        }
        #endregion
    }

    #region Converters

    /// <summary>
    /// Closes the generic enum-to-string converter over RecordQuality and gives it the
    /// parameterless constructor XAML needs.
    /// </summary>
    public sealed class QualityToStringConverter : EnumToStringConverter<RecordQuality>
    { 
        public QualityToStringConverter() { }
    }

    public sealed class QualityEnumExtension : EnumToStringExtension<RecordQuality>
    { 
        public QualityEnumExtension() { }
    }
    #endregion
}
