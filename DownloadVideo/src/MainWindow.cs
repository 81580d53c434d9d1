/*
 * Builds the tool's panels and turns a typed address into a download on the shared App.downloads
 * manager, while keeping App.Prefs.PendingDownloads in step with it. Each started download is
 * added to that resume list and saved at once, the list is replayed when the window has loaded,
 * and positions are refreshed before downloads are cancelled on close. Closing asks before
 * cancelling active downloads unless ForceClose has set the flag first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DownloaderCommon;
using DownloadVideo.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace DownloadVideo
{
    /// <summary>
    /// The tool's window: the address panel, the progress panel, the playlist panel (shown while
    /// a playlist is chosen from), About and Preferences.
    /// </summary>
    public class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// The playlist panel is cast from a number because PanelTypes has no named member for it;
        /// this one value keys both the panel and its top button.
        /// </summary>
        public const PanelTypes PLAYLIST_PANEL = (PanelTypes)5;

        /// <summary>
        /// Set only by ForceClose, so onClosing lets the window close without asking.
        /// </summary>
        bool _forceClose;

        public ProgressPanel progressPanel => getPanel<ProgressPanel>(PanelTypes.Progress);

        public MainWindow(PanelTypes panel) : base(panel)
        {
            Closing += onClosing;
            // Resuming reaches App.MainWnd, which is stored once this constructor has returned.
            Loaded += (s, e) => resumePendingDownloads();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            var main = new MainPanel();
            main.btnDownload.Click += (s, e) => startDownload(main);
            panels.add(PanelTypes.Main, main, Strings.download);
            panels.add(PanelTypes.Progress, new ProgressPanel());
            panels.add(PLAYLIST_PANEL, new PlaylistPanel(), Strings.playlist);
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel());
            // The playlist button starts disabled; showPlaylist turns it on while a playlist is
            // chosen from.
            enableTopPanelButton(PLAYLIST_PANEL, false);
        }

        /// <summary>Starts the download of the address typed or pasted in the main panel.</summary>
        void startDownload(MainPanel main)
        {
            string url = main.txtUrl.Text.Trim();
            // A relative or malformed address, or a missing manager, ends here silently and the
            // text stays in the box.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri _) || App.downloads == null)
                return;
            // If the dialog is dismissed without a true result, ConvertAsked stays false, so the
            // question comes again next time and this download uses the stored options.
            if (!App.Prefs.ConvertAsked)
            {
                var alert = new AlertWindow { Owner = this };
                if (alert.ShowDialog() == true)
                {
                    App.Prefs.ConvertOptions = alert.ChosenOption;
                    App.Prefs.ConvertAsked = true;
                }
            }
            GrabbersManager downloads = App.downloads;
            // These settings go on the shared manager just before addDownload, so each download
            // takes the choices of that moment; index 0 of the kind box means video.
            downloads.IsVideo = main.cmbKind.SelectedIndex == 0;
            downloads.Quality = App.Prefs.Quality;
            downloads.ConvertOptions = App.Prefs.ConvertOptions;
            downloads.AudioFormat = App.Prefs.AudioFormat;
            downloads.DownloadSubtitles = App.Prefs.DownloadSubtitles;
            MediaGrabber grabber = downloads.addDownload(url, App.getDefaultDownloadPath());
            // Saved at once so a later run can resume it even if this run never reaches
            // savePendingPositions.
            App.Prefs.PendingDownloads.Add(Helpers.getDownloadFile(grabber.Info, grabber.targetPath));
            App.Prefs.SavePendingDownloads();
            main.txtUrl.Clear();
        }

        /// <summary>The downloads a previous run left unfinished start again from where they stopped.</summary>
        void resumePendingDownloads()
        {
            if (App.downloads == null)
                return;
            // A copy is iterated, so the resume list may change during the loop without breaking
            // the enumeration.
            foreach (DownloadFile file in App.Prefs.PendingDownloads.ToList())
            {
                App.downloads.IsVideo = file.IsVideo;
                App.downloads.resumeDownload(file, App.getDefaultDownloadPath());
            }
            // IsVideo was changed per file above; it goes back to true once the loop ends.
            App.downloads.IsVideo = true;
        }

        public void prepareDownloadItem(SingleDownloadItem item)
        {
            // Inserted at index 0 so the newest download is on top.
            progressPanel.SpDownloads.Children.Insert(0, item);
            enableTopPanelButton(PanelTypes.Progress, true);
            showPanel(PanelTypes.Progress);
        }

        public void showPlaylist(bool show)
        {
            enableTopPanelButton(PLAYLIST_PANEL, show);
            showPanel(show ? PLAYLIST_PANEL : PanelTypes.Progress);
        }

        public void cancelAllAction()
        {
            App.downloads.cancelAll();
            // A copy, because removeDownloadItemFromStack removes items from the Children
            // collection being walked.
            foreach (SingleDownloadItem item in progressPanel.SpDownloads.Children.OfType<SingleDownloadItem>().ToList())
            {
                progressPanel.removeDownloadItemFromStack(App.downloads, item);
                App.downloads.removeGrabber(item.Grabber);
            }
        }

        public void clearAll()
        {
            foreach (SingleDownloadItem item in progressPanel.SpPastDownloads.Children.OfType<SingleDownloadItem>().ToList())
                App.downloads.removeGrabber(item.Grabber);
            progressPanel.SpPastDownloads.Children.Clear();
        }

        /// <summary>Closes without asking; unfinished downloads stay in the resume list.</summary>
        public void ForceClose()
        {
            _forceClose = true;
            // Positions are read while the grabbers are still in the manager, before cancelAll.
            savePendingPositions();
            App.downloads?.cancelAll();
            Close();
        }

        void onClosing(object sender, CancelEventArgs e)
        {
            // No question when forced, when there is no manager, or when nothing is active.
            if (_forceClose || App.downloads == null || !App.downloads.hasActiveDownloads())
                return;
            if (MsgBox.showModal(DownloaderCommon.Properties.Strings.cancelDownloads, Utils.getCurrentToolName(), MsgBoxButton.YesNo, MsgBoxImage.Warning) == MsgBoxResult.Yes)
            {
                savePendingPositions();
                App.downloads.cancelAll();
            }
            else
                e.Cancel = true;
        }

        /// <summary>The resume list gets how far each unfinished download got.</summary>
        void savePendingPositions()
        {
            if (App.downloads == null)
                return;
            foreach (MediaGrabber grabber in App.downloads.Grabbers)
            {
                // Only records already in the resume list are updated: a download removed from the
                // stack has had its record deleted, so FindIndex gives -1 and it is not added
                // back.
                int index = App.Prefs.PendingDownloads.FindIndex(f => f.ID == grabber.ID);
                if (index >= 0)
                    App.Prefs.PendingDownloads[index] = Helpers.getDownloadFile(grabber.Info, grabber.targetPath);
            }
            App.Prefs.SavePendingDownloads();
        }
    }
}
