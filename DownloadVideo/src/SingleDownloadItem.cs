/*
 * Displays one MediaGrabber as a row, driven from outside through IDisplayItem. As the download
 * moves on, the owner calls stateChanged, updateItemInfo, updatePlayListInfo, mergeProgress,
 * downloadFailed and downloadCompleted, and each call rewrites the bar and status line from the
 * grabber's current values. The row does not act on user requests itself: the close button and the
 * remove-from-list menu item both raise CloseDownloadClicked, the clear-all item raises
 * MenuRemoveAllClicked, and opening the menu raises ContextMenuOpened. Only double-click is
 * handled here, and it opens the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DownloaderCommon;
using DownloadVideo.Properties;
using ToolboxCommon;
using TS = ToolboxCommon.Properties.Strings;

namespace DownloadVideo
{
    /// <summary>
    /// One download (or playlist) in the progress panel: thumbnail, title, progress, state and
    /// time left, with a close button and a menu to remove it or all of them.
    /// </summary>
    public class SingleDownloadItem : UserControl, IDisplayItem
    {
        /// <summary>
        /// Sized to MediaGrabber's preferred thumbnail size, so the space is reserved before a
        /// picture is set.
        /// </summary>
        readonly Image _thumbnail = new Image { Width = MediaGrabber.preferredThumbWidth, Height = MediaGrabber.preferredThumbHeight, Margin = new Thickness(0, 0, 8, 0) };
        readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 300 };
        readonly TextBlock _status = new TextBlock { Foreground = Brushes.Gray };
        readonly ProgressBar _progress = new ProgressBar { Height = 4, Maximum = 100, Margin = new Thickness(0, 3, 0, 3) };

        public MediaGrabber Grabber { get; }
        public MenuItem MenuRemoveFromlist { get; } = new MenuItem { Header = TS.removeFromList };
        public MenuItem MenuRemoveAll { get; } = new MenuItem { Header = TS.clearAll };

        public event Action<IDisplayItem> ContextMenuOpened;
        public event Action<IDisplayItem> MenuRemoveAllClicked;
        public event Action<IDisplayItem> CloseDownloadClicked;

        public SingleDownloadItem(MediaGrabber grabber)
        {
            Grabber = grabber;
            var close = new Button { Content = "✕", Padding = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Top, ToolTip = Strings.cancelDownload };
            close.Click += (s, e) => CloseDownloadClicked?.Invoke(this);
            MenuRemoveFromlist.Click += (s, e) => CloseDownloadClicked?.Invoke(this);
            MenuRemoveAll.Click += (s, e) => MenuRemoveAllClicked?.Invoke(this);
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(MenuRemoveFromlist);
            ContextMenu.Items.Add(MenuRemoveAll);
            ContextMenuOpening += (s, e) => ContextMenuOpened?.Invoke(this);
            MouseDoubleClick += onDoubleClick;

            var text = new StackPanel { Width = 320 };
            text.Children.Add(_title);
            text.Children.Add(_progress);
            text.Children.Add(_status);
            var row = new DockPanel { Margin = new Thickness(6) };
            DockPanel.SetDock(close, Dock.Right);
            row.Children.Add(close);
            row.Children.Add(_thumbnail);
            row.Children.Add(text);
            Content = row;

            // The row starts with the URL when the title is not known yet, and in the analyzing
            // look.
            _title.Text = grabber.Info.title ?? grabber.Info.url;
            _status.Text = Strings.analyzing;
            _progress.IsIndeterminate = true;
        }

        void onDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string path = Grabber.targetPath;
            // Opens the target only once the download is finished and the path exists as a file or
            // a folder; UseShellExecute lets the shell choose the program.
            if (Grabber.State == DownloadState.Finished && (File.Exists(path) || Directory.Exists(path)))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public void updateItemInfo()
        {
            // Nothing changes until the total size is known, which also keeps the division below
            // from dividing by zero.
            if (Grabber.TotalBytes <= 0)
                return;
            _progress.IsIndeterminate = false;
            // For example, 25 MB received of 100 MB sets the bar to 25. The time left shows as "…"
            // while the grabber has no estimate.
            _progress.Value = 100.0 * Grabber.BytesReceived / Grabber.TotalBytes;
            _status.Text = string.Format(Strings.timeLeft, Utils.getSizeString(Grabber.BytesReceived), Utils.getSizeString(Grabber.TotalBytes),
                Grabber.estimatedTime.HasValue ? Utils.getTimeLeftString(Grabber.estimatedTime.Value) : "…");
        }

        public void updatePlayListInfo()
        {
            _title.Text = Grabber.Info.title;
            // Adds the finished and analyzed counts in brackets after the item count, then goes on
            // to the byte progress through updateItemInfo.
            _status.Text = string.Format(Strings.playlistItems, Grabber.Info.items?.Count ?? 0) + $" ({Grabber.Info.finishedCount}/{Grabber.Info.analyzedCount})";
            updateItemInfo();
        }

        public void startDownloadPlaylistSelection() => updatePlayListInfo();

        public void downloadFailed(MediaGrabber grabber, Exception ex)
        {
            _progress.IsIndeterminate = false;
            _status.Foreground = Brushes.Red;
            // Shows the exception's message when there is one, otherwise the name of the grabber's
            // state.
            _status.Text = ex?.Message ?? grabber.State.ToString();
        }

        public void downloadCompleted()
        {
            _progress.IsIndeterminate = false;
            _progress.Value = 100;
            // Keeps the current title when the grabber has no target file name.
            _title.Text = Grabber.targetFileName ?? _title.Text;
            _status.Text = Strings.finished;
        }

        public void updateItemThumbnail() => _thumbnail.Source = Grabber.prepareThumbnail();

        public void stateChanged(DownloadState state, long totalBytes, int itemsCount)
        {
            if (!string.IsNullOrEmpty(Grabber.Info.title))
                _title.Text = Grabber.Info.title;
            // The bar is indeterminate only while the state is Analyzing. A non-zero itemsCount
            // marks a playlist and shows the count instead of the state name. The thumbnail is
            // fetched once the state is Analyzed.
            _progress.IsIndeterminate = state == DownloadState.Analyzing;
            _status.Text = itemsCount > 0 ? string.Format(Strings.playlistItems, itemsCount) : state.ToString();
            if (state == DownloadState.Analyzed)
                updateItemThumbnail();
        }

        public void mergeProgress(int percent, long totalBytes)
        {
            _progress.IsIndeterminate = false;
            _progress.Value = percent;
            // String concatenation turns the enum value into its name, for example "Merging 42%".
            _status.Text = DownloadState.Merging + $" {percent}%";
        }
    }
}
