/*
 * Builds the preference controls in code and binds each one by name to a property of App.Prefs, so
 * a change in a control is stored there without any further code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DownloaderCommon;
using DownloadVideo.Properties;
using ToolboxCommon;

namespace DownloadVideo
{
    /// <summary>Preferences: the output folder, subtitles, video quality and audio format.</summary>
    public class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            var folder = new SaveComboPanel { Preferences = App.FolderPrefs };
            folder.prepareComboBox();
            var subtitles = new CheckBox { Content = Strings.downloadSubtitles, Margin = new Thickness(0, 10, 0, 0) };
            // IsChecked binds two-way by default. Click is raised after the toggle has already
            // pushed the new value through the binding, so the handler copies the stored value to
            // the running downloads when there are any.
            subtitles.SetBinding(CheckBox.IsCheckedProperty, new Binding("DownloadSubtitles") { Source = App.Prefs });
            subtitles.Click += (s, e) => { if (App.downloads != null) App.downloads.DownloadSubtitles = App.Prefs.DownloadSubtitles; };
            var panel = new StackPanel();
            panel.Children.Add(folder);
            panel.Children.Add(subtitles);
            panel.Children.Add(new TextBlock { Text = Strings.quality, Margin = new Thickness(0, 10, 0, 4) });
            panel.Children.Add(combo(typeof(VideoQuality), "Quality"));
            panel.Children.Add(combo(typeof(FormatOutput), "AudioFormat"));
            Content = panel;
        }

        static ComboBox combo(Type enumType, string property)
        {
            var box = new ComboBox { ItemsSource = Enum.GetValues(enumType), Margin = new Thickness(0, 0, 0, 6) };
            // SelectedItem binds two-way by default, and the items are the enum's own values, so
            // the selection is the stored property value itself. The property argument must name a
            // property of App.Prefs.
            box.SetBinding(ComboBox.SelectedItemProperty, new Binding(property) { Source = App.Prefs });
            return box;
        }
    }
}
