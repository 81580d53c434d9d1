/*
 * Lists the entries of one playlist as check boxes, each tagged with its MediaGrabber, and sends
 * the ticked ones for download. Entries arrive one at a time through addNewItem. showListInfo then
 * puts titles on them and enables Download, and download trims the playlist to the ticked entries
 * before handing it to App.downloads.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DownloaderCommon;
using DownloadVideo.Properties;

namespace DownloadVideo
{
    /// <summary>A playlist's items, each to tick or not, and the button that downloads the ticked ones.</summary>
    public class PlaylistPanel : UserControl
    {
        readonly TextBlock _info = new TextBlock { FontWeight = FontWeights.SemiBold };
        readonly StackPanel _items = new StackPanel();
        readonly Button _download = new Button { Content = Strings.download, Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Right, IsEnabled = false };
        MediaGrabber _playlist;

        public PlaylistPanel()
        {
            _download.Click += (s, e) => download();
            var panel = new DockPanel { Margin = new Thickness(12), MinWidth = 420 };
            DockPanel.SetDock(_info, Dock.Top);
            DockPanel.SetDock(_download, Dock.Bottom);
            panel.Children.Add(_info);
            panel.Children.Add(_download);
            panel.Children.Add(new ScrollViewer { Content = _items, MaxHeight = 360, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }

        public void addNewItem(bool isChecked, bool downloadSubtitles, MediaGrabber grabber)
        {
            // An entry from another playlist, compared through its parent's grabber, resets the
            // panel, so the list only ever holds the entries of one playlist.
            if (_playlist != grabber.Info.parent?.grabber)
            {
                _playlist = grabber.Info.parent?.grabber;
                _items.Children.Clear();
                _download.IsEnabled = false;
                _info.Text = Strings.analyzing;
            }
            grabber.DownloadSubtitles = downloadSubtitles;
            // The check box shows the URL until showListInfo replaces it with a title. It keeps
            // the URL when no title is known.
            _items.Children.Add(new CheckBox { IsChecked = isChecked, Tag = grabber, Content = grabber.Info.url, Margin = new Thickness(0, 2, 0, 2) });
        }

        /// <summary>The playlist was analysed: its title, its items' titles, and Download is enabled.</summary>
        public void showListInfo(MediaInfo info)
        {
            _info.Text = info.title + " - " + string.Format(Strings.playlistItems, info.items?.Count ?? 0);
            foreach (CheckBox box in _items.Children.OfType<CheckBox>())
                box.Content = ((MediaGrabber)box.Tag).Info.title ?? box.Content;
            _download.IsEnabled = true;
        }

        void download()
        {
            if (_playlist == null)
                return;
            // IsChecked != true also treats an unset box as unticked. Unticked entries are removed
            // from the playlist's own item list, so the MediaGrabber passed on holds only the
            // chosen entries.
            foreach (CheckBox box in _items.Children.OfType<CheckBox>().Where(b => b.IsChecked != true))
                _playlist.Info.items.Remove(((MediaGrabber)box.Tag).Info);
            App.downloads.downloadPlaylist(_playlist);
            App.MainWnd.showPlaylist(false);
        }
    }
}
