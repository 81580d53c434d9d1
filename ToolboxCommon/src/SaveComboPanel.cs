using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    /// <summary>
    /// The output-folder choice of a preferences panel: the known folders, the folder picked last,
    /// and "Choose…", which asks for a folder. The choice is kept at once through
    /// <see cref="FolderPreferences"/> of the running tool.
    /// </summary>
    public class SaveComboPanel : UserControl
    {
        readonly ComboBox _combo = new ComboBox { MinWidth = 220, Margin = new Thickness(0, 4, 0, 0) };
        readonly List<(KnownFolders folder, string path)> _entries = new List<(KnownFolders, string)>();
        FolderPreferences _prefs;
        bool _filling;

        public FolderPreferences Preferences
        {
            get => _prefs ??= FolderPreferences.forTool(Utils.getCurrentToolName());
            set => _prefs = value;
        }

        public SaveComboPanel()
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = TS.saveTo });
            panel.Children.Add(_combo);
            Content = panel;
            _combo.SelectionChanged += onSelectionChanged;
        }

        /// <summary>Fills the list and selects the folder chosen now.</summary>
        public void prepareComboBox()
        {
            _filling = true;
            _combo.Items.Clear();
            _entries.Clear();
            var (current, custom) = Preferences.read();
            foreach (KnownFolders folder in new[] { KnownFolders.SameAsSource, KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Pictures, KnownFolders.Music, KnownFolders.Videos })
                addEntry(folder, null, folder == KnownFolders.SameAsSource ? TS.sameAsSource : FolderPreferences.resolve(folder, null));
            if (current == KnownFolders.Custom && !string.IsNullOrEmpty(custom))
                addEntry(KnownFolders.Custom, custom, custom);
            if (Preferences.Kind.HasFlag(PreferencesOutputFolders.ConvertAudio))
                addEntry(KnownFolders.iTunes, null, "iTunes");
            addEntry(KnownFolders.Empty, null, TS.chooseFolder);
            _combo.SelectedIndex = System.Math.Max(0, _entries.FindIndex(e => e.folder == current && (current != KnownFolders.Custom || e.path == custom)));
            _filling = false;
        }

        void addEntry(KnownFolders folder, string path, string text)
        {
            _entries.Add((folder, path));
            _combo.Items.Add(text);
        }

        void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_filling || _combo.SelectedIndex < 0)
                return;
            var (folder, path) = _entries[_combo.SelectedIndex];
            if (folder == KnownFolders.Empty)
            {
                string picked = Win32Api.browseForFolder(null, TS.chooseFolder, Window.GetWindow(this), 1u);
                if (picked != null)
                    Preferences.setFolder(KnownFolders.Custom, picked);
                prepareComboBox();
                return;
            }
            Preferences.setFolder(folder, path);
        }
    }
}
