using System;
using System.Windows;
using System.Windows.Controls;
using DownloaderCommon;

namespace DownloadVideo
{
    /// <summary>The downloads running now above the finished (or failed) ones.</summary>
    public class ProgressPanel : UserControl
    {
        public StackPanel SpDownloads { get; } = new StackPanel();
        public StackPanel SpPastDownloads { get; } = new StackPanel();

        public ProgressPanel()
        {
            var all = new StackPanel();
            all.Children.Add(SpDownloads);
            all.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            all.Children.Add(SpPastDownloads);
            Content = new ScrollViewer { Content = all, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 420, MinWidth = 420 };
        }

        void moveToPast(MediaGrabber grabber)
        {
            if (grabber?.uiItem is SingleDownloadItem item && SpDownloads.Children.Contains(item))
            {
                SpDownloads.Children.Remove(item);
                SpPastDownloads.Children.Insert(0, item);
            }
        }

        public void downloadCompleted(MediaGrabber grabber) => moveToPast(grabber);

        public void downloadFailed(MediaGrabber grabber, Exception ex) => moveToPast(grabber);

        /// <summary>A download that stopped before its end: it stays in the list, marked.</summary>
        public void downloadIncomplete(MediaInfo info)
            => (info.grabber?.uiItem as SingleDownloadItem)?.downloadFailed(info.grabber, new Exception(DownloadState.Pending.ToString()));

        /// <summary>The item leaves the lists, and the resume list: a removed download is not resumed.</summary>
        public void removeDownloadItemFromStack(GrabbersManager manager, SingleDownloadItem item)
        {
            SpDownloads.Children.Remove(item);
            SpPastDownloads.Children.Remove(item);
            App.Prefs.PendingDownloads.RemoveAll(f => f.ID == item.Grabber.ID);
            App.Prefs.SavePendingDownloads();
        }
    }
}
