/*
 * Shows and saves Archive's preferences: the output folder combo and the password checkbox.
 */
namespace Archive;

using ToolboxCommon;

public partial class PrefPanel : ToolPrefsPanel
{
    public PrefPanel()
    {
        InitializeComponent();
        saveComboPanel.Preferences = ArchivePreferences.FolderPrefs;
        saveComboPanel.prepareComboBox();
        protectPwd.IsChecked = App.Prefs.ProtectWithPassword;
    }

    private void protectPwdClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // IsChecked is nullable; only true turns protection on.
        App.Prefs.ProtectWithPassword = protectPwd.IsChecked == true;
    }
}
