using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>
    /// The output-folder choice of the tool's <see cref="FolderPreferences.Current"/>: same folder
    /// as the source, a chosen folder (picked through "Choose…"), or iTunes for a converter.
    /// </summary>
    public class SaveComboPanel : UserControl
    {
        readonly ComboBox _combo = new ComboBox { MinWidth = 260 };
        bool _filling;

        public SaveComboPanel()
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Save to:", Margin = new Thickness(0, 0, 0, 4) });
            panel.Children.Add(_combo);
            Content = panel;
            _combo.SelectionChanged += onSelectionChanged;
        }

        public void prepareComboBox()
        {
            FolderPreferences prefs = FolderPreferences.Current;
            if (prefs == null)
                return;
            _filling = true;
            var items = new List<KeyValuePair<KnownFolders, string>>
            {
                new KeyValuePair<KnownFolders, string>(KnownFolders.SameAsSource, "Same folder as the source"),
                new KeyValuePair<KnownFolders, string>(KnownFolders.Custom, prefs.getFolderPath(FolderCheckAction.DisableChecks)),
            };
            if (prefs.Kind.HasFlag(PreferencesOutputFolders.ConvertAudio))
                items.Add(new KeyValuePair<KnownFolders, string>(KnownFolders.iTunes, "iTunes"));
            items.Add(new KeyValuePair<KnownFolders, string>(KnownFolders.Empty, "Choose…"));
            _combo.ItemsSource = items;
            _combo.DisplayMemberPath = "Value";
            _combo.SelectedValuePath = "Key";
            _combo.SelectedValue = prefs.FolderId;
            _filling = false;
        }

        void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FolderPreferences prefs = FolderPreferences.Current;
            if (_filling || prefs == null || !(_combo.SelectedValue is KnownFolders id))
                return;
            if (id == KnownFolders.Empty)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = prefs.getFolderPath(FolderCheckAction.DisableChecks) })
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        prefs.CustomPath = dialog.SelectedPath;
                }
                id = KnownFolders.Custom;
            }
            prefs.FolderId = id;
            prefs.save();
            Dispatcher.BeginInvoke(new System.Action(prepareComboBox));
        }
    }
}
