/*
 * Application host that runs one shared GrabbersManager and forwards its events to a single main
 * window. Startup first checks the license, then builds the manager and subscribes to its events,
 * then opens or reuses the window according to the command-line switches. Most manager handlers
 * pass their work through execInDispatcher, so UI updates run on the WPF dispatcher thread. The
 * manager, the window, the preferences and the folder preferences are held in static members that
 * the rest of the tool reads. On exit or turn-off, the app shuts down only when no downloads are
 * active; otherwise it starts the base class's wait handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using ToolboxCommon;
using ToolboxCommon.License;
using DownloaderCommon;
using System.Windows.Media;
using ToolboxCommon.Communication;
using Microsoft.Win32;
using DownloadVideo.Properties;
using System.Xml.Serialization;

namespace DownloadVideo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public class EntryPoint : EntryPointBase<EntryPoint, App>
        {
            [STAThread]
            public static void Main(string[] args)
            {
                Start(ToolsGuids.DownloadVideo, Strings.toolName, args);
            }
        }

		/// <summary>
		/// Holds the arguments of the latest launch. OnFirstInstance and OnSecondInstance overwrite
		/// it, and the second-instance path overwrites it even when the license check stops the
		/// action.
		/// </summary>
		string[] _lastArguments = new string[0];

        /// <summary>
        /// This is the one main window, shared through MainWnd. It is null until createMainWindow
        /// runs and again after the window closes or the license check closes it.
        /// </summary>
        static MainWindow wnd = null;
        static DownloadVideoPrefs _prefs = new DownloadVideoPrefs();
        /// <summary>
        /// Created when the type initialises, so getDefaultDownloadPath works before startup
        /// finishes.
        /// </summary>
        static FolderPreferences _folderPrefs = new FolderPreferences(PreferencesOutputFolders.Video, Utils.getCurrentToolName());
        internal static GrabbersManager downloads { get; private set; }

        Client _agentChannel = new Client(new ToolIdentity("DownloadVideo"));

        /// <summary>
        /// The order matters. If the license check fails, the method returns before downloads is
        /// created, and downloads stays null. The handlers are subscribed before performAction
        /// creates the window, so events the manager raises early can still find MainWnd null.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (disableOnLicense())
                return;

            downloads = new GrabbersManager();
            downloads.IsVideo = true;
            downloads.DownloadSubtitles = Prefs.DownloadSubtitles;

            downloads.OverallProgressChanged += Downloads_OverallProgressChanged;
            downloads.DLStateChanged += Downloads_StateChanged;
            downloads.DownloadAnalysed += Downloads_DownloadAnalysed;
            downloads.DownloadCompleted += Downloads_DownloadCompleted;
            downloads.DownloadFailed += Downloads_DownloadFailed;
            downloads.DownloadInProgress += Downloads_DownloadInProgress;
            downloads.DownloadPlaylistStarted += Downloads_DownloadPlaylistStarted;
            downloads.ItemPropertiesUpdated += Downloads_ItemPropertiesUpdated;
            downloads.MergeInProgress += Downloads_MergeInProgress;
            downloads.PlaylistLoaded += Downloads_PlaylistLoaded;
            downloads.PlaylistProcessed += Downloads_PlaylistProcessed;
            downloads.PlaylistFinished += Downloads_PlaylistFinished;
            downloads.PlaylistIncompleted += Downloads_PlaylistIncompleted;
            downloads.NewItemAdded += Downloads_NewItemAdded;
            downloads.DownloadAdded += Downloads_DownloadAdded;

            // Both a normal launch and a second instance use performAction, so the same switches
            // behave the same way.
            performAction(e.Args);
            // The agent is told the tool is running only after the window exists. OnExit reports
            // Stopped.
            _agentChannel.SetToolState(ToolStates.Running, false);
        }

        private void Downloads_PlaylistIncompleted(MediaInfo info)
        {
            if (MainWnd != null && MainWnd.progressPanel != null)
            {
                MainWnd.progressPanel.downloadIncomplete(info);
            }
        }

        /// <summary>
        /// Maps the manager's overall state to the taskbar state. NotStarted becomes Indeterminate,
        /// Active and Paused become Normal, and Failed becomes Error. Any other state keeps None,
        /// which hides the bar. Every call replaces the whole TaskbarItemInfo and also sends the
        /// same progress to the agent as an image.
        /// </summary>
        private void Downloads_OverallProgressChanged(object sender, double progress, GrabbersManager.OverallState state)
        {
            execInDispatcher(() =>
            {
                TaskbarItemProgressState pState = TaskbarItemProgressState.None;
                switch (state)
                {
                    case GrabbersManager.OverallState.NotStarted:
                        pState = TaskbarItemProgressState.Indeterminate;
                        break;
                    case GrabbersManager.OverallState.Active:
                    case GrabbersManager.OverallState.Paused:
                        pState = TaskbarItemProgressState.Normal;
                        break;
                    case GrabbersManager.OverallState.Failed:
                        pState = TaskbarItemProgressState.Error;
                        break;
                }

                TaskbarItemInfo ti = new TaskbarItemInfo { ProgressState = pState, ProgressValue = progress };
                if (Current.MainWindow != null)
                {
                    (Current as App).MainWindow.TaskbarItemInfo = ti;
                }

                (Current as App).sendProgressToAgent(progress);
            });
        }

        internal static string getDefaultDownloadPath()
        {
            // Uses the configured folder when getFolderPath returns a path. When it returns null,
            // the code falls back to the preferences' default folder, resolved through
            // FolderPreferences.resolve.
            return FolderPrefs.getFolderPath(FolderCheckAction.FullOrMinimal) ?? FolderPreferences.resolve(FolderPrefs.DefaultFolder, null);
        }

        private void Downloads_DownloadAdded(MediaGrabber grabber)
        {
            // The grabber's completion and failure reach the window once, through the
            // manager-level events.
            SingleDownloadItem sdi = new SingleDownloadItem(grabber);

            sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
            sdi.MenuRemoveAllClicked += Sdi_MenuRemoveAllClicked;
            sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
            

            // The item must be prepared before it is attached as grabber.uiItem.
            MainWnd.prepareDownloadItem(sdi);
            grabber.uiItem = sdi;
        }

        private void Grabber_DownloadFailed(MediaInfo info, MediaGrabber grabber, IDisplayItem displayItem, Exception ex)
        {
            execInDispatcher(() =>
            {
                if (MainWnd != null)
                {
                    MainWnd.getPanel<ProgressPanel>(PanelTypes.Progress).downloadFailed(grabber, ex);
                }
            });
        }

        private void Grabber_DownloadCompleted(MediaInfo info, IDisplayItem displayItem, MediaGrabber grabber)
        {
            execInDispatcher(() =>
            {
                if (MainWnd != null)
                {
                    MainWnd.getPanel<ProgressPanel>(PanelTypes.Progress).downloadCompleted(grabber);
                }

                Downloads_DownloadCompleted(info, displayItem, grabber);
            });
        }

        /// <summary>
        /// Removes the visual entry first. For a playlist, it then removes the grabber of every
        /// child item before the playlist's own grabber, so no child grabber stays in the manager.
        /// </summary>
        private void Sdi_CloseDownloadClicked(IDisplayItem item)
        {
            SingleDownloadItem sdi = item as SingleDownloadItem;
            MainWnd.progressPanel.removeDownloadItemFromStack(downloads, sdi);

            if (sdi.Grabber.Info.items != null)
            {
                foreach (MediaInfo mi in sdi.Grabber.Info.items)
                {
                    downloads.removeGrabber(mi.grabber);
                }
            }

            downloads.removeGrabber(sdi.Grabber);
        }

        /// <summary>
        /// The same menu entry does two things. On an item in the active list it cancels all
        /// downloads. On any other item, such as a past download, it clears the list.
        /// </summary>
        private void Sdi_MenuRemoveAllClicked(IDisplayItem item)
        {
            if (MainWnd.progressPanel.SpDownloads.Children.Contains(item as SingleDownloadItem))
            {
                MainWnd.cancelAllAction();
            }
            else
            {
                MainWnd.clearAll();
            }
        }

        /// <summary>
        /// Fixes the menu just before it shows. For an active item, "remove all" appears only when
        /// more than one download is active, and the single-item entry reads as cancel. For a past
        /// item, the single entry reads as remove from list. An item in neither list keeps its
        /// current labels.
        /// </summary>
        private void Sdi_ContextMenuOpened(IDisplayItem item)
        {
            SingleDownloadItem sdi = (SingleDownloadItem)item;
            ProgressPanel progressPanel = MainWnd.progressPanel;

            if (progressPanel.SpDownloads.Children.Contains(item as SingleDownloadItem))
            {
                if (progressPanel.SpDownloads.Children.Count > 1)
                {
                    sdi.MenuRemoveAll.Visibility = Visibility.Visible;
                    sdi.MenuRemoveAll.Header = DownloaderCommon.Properties.Strings.cancelDownloads;
                }
                else
                {
                    sdi.MenuRemoveAll.Visibility = Visibility.Collapsed;
                }
                sdi.MenuRemoveFromlist.Header = Strings.cancelDownload;
            }
            else if (progressPanel.SpPastDownloads.Children.Contains(item as SingleDownloadItem))
            {
                sdi.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
            }
        }

        /// <summary>
        /// A playlist with at least one entry switches to the progress panel. A count of zero or
        /// less goes back to the main panel.
        /// </summary>
        private void Downloads_PlaylistLoaded(int count)
        {
            if (count > 0)
            {
                MainWnd.showPanel(PanelTypes.Progress);
            }
            else
            {
                MainWnd.showPanel(PanelTypes.Main);
            }
        }

        private void Downloads_PlaylistFinished(MediaInfo info)
        {
            MainWnd.getPanel<PlaylistPanel>(DownloadVideo.MainWindow.PLAYLIST_PANEL).showListInfo(info);
        }

        private void Downloads_PlaylistProcessed(MediaGrabber grabber)
        {
            execInDispatcher(() =>
            {
                MainWnd.getPanel<PlaylistPanel>(DownloadVideo.MainWindow.PLAYLIST_PANEL);
                MainWnd.showPlaylist(true);
            });
        }

        private void Downloads_NewItemAdded(MediaGrabber grabber)
        {
            MainWnd.getPanel<PlaylistPanel>(DownloadVideo.MainWindow.PLAYLIST_PANEL).addNewItem(true, Prefs.DownloadSubtitles, grabber);
        }

        /// <summary>
        /// The percentage is truncated, not rounded, before it is passed on; 57.9 becomes 57. Both
        /// the parent playlist and the item's own UI get the same value.
        /// </summary>
        private void Downloads_MergeInProgress(MediaGrabber grabber, MediaInfo Info, IDisplayItem uiItem, double percent, long totalBytes)
        {
            execInDispatcher(() =>
            {
                MediaInfo parent = Info.parent;
                if (parent != null)
                {
                    parent.itemMergeProgress((int)percent, grabber);
                }

                if (uiItem != null)
                {
                    uiItem.mergeProgress((int)percent, totalBytes);
                }
            });
        }

        private void Downloads_ItemPropertiesUpdated(IDisplayItem uiItem)
        {
            execInDispatcher(() =>
            {
                if (uiItem != null)
                {
                    uiItem.updatePlayListInfo();
                }
            });
        }

        private void Downloads_DownloadPlaylistStarted(IDisplayItem uiItem)
        {
            execInDispatcher(() =>
            {
                if (uiItem != null)
                {
                    uiItem.startDownloadPlaylistSelection();
                }
            });
        }

        /// <summary>
        /// When the grabber has not reported any bytes yet, the received count is seeded from the
        /// audio and video stream positions. For example, an audio position of 2000 and a video
        /// position of 8000 give 10000. The parent is then updated, then the item, and finally the
        /// overall total is recalculated from all grabbers.
        /// </summary>
        private void Downloads_DownloadInProgress(MediaInfo Info, IDisplayItem uiItem)
        {
            execInDispatcher(() =>
            {
                MediaInfo parent = Info.parent;

                if (Info.grabber.BytesReceived == 0)
                {
                    Info.grabber.BytesReceived = Info.audioCurrentPosition + Info.currentPosition;
                }

                if (parent != null)
                {
                    parent.itemDownloadProgress(Info);
                }

                if (uiItem != null)
                {
                    uiItem.updateItemInfo();
                }

                downloads.calcTotalProgress();
            });
        }
        /// <summary>
        /// Passing true means the queued update is dropped if the main window has gone by the time
        /// the dispatcher runs it.
        /// </summary>
        private void Downloads_DownloadFailed(MediaInfo Info, MediaGrabber grabber, IDisplayItem uiItem, Exception ex)
        {
            execInDispatcher(() =>
            {
                MediaInfo parent = Info.parent;

                if (parent != null)
                {
                    parent.itemDownloadFailed(Info, ex);
                }
                if (uiItem != null)
                {
                    uiItem.downloadFailed(grabber, ex);
                }
                if (MainWnd != null)
                {
                    MainWnd.progressPanel.downloadFailed(grabber, ex);
                }

            }, true);

        }

		/// <summary>
		/// Updates the progress panel, the parent playlist and the item UI, then removes the
		/// finished ID from the persisted pending lists and saves them.
		/// </summary>
		private void Downloads_DownloadCompleted(MediaInfo Info, IDisplayItem uiItem, MediaGrabber grabber)
		{
			execInDispatcher(() =>
			{
                MainWnd?.getPanel<ProgressPanel>(PanelTypes.Progress).downloadCompleted(grabber);

                MediaInfo parent = Info.parent;
				if (parent != null)
				{
					parent.itemDownloadCompleted(Info);
				}

				if (uiItem != null)
				{
                    // A grabber that ended in ErrorCanNotResume does not get the completed look,
                    // although it is still removed from the pending lists below.
                    if (Info.grabber.State != DownloadState.ErrorCanNotResume)
                    {
                        uiItem.downloadCompleted();
                    }
				}

                // Only the first entry with a matching ID is removed from each list. The same ID
                // is checked against single downloads and against playlists, so one completion can
                // clear either kind.
                DownloadFile df = Prefs.PendingDownloads
                    .FirstOrDefault(x => (x.ID == Info.ID));
                Prefs.PendingDownloads.Remove(df);

                Playlist pl = Prefs.PendingPlaylists
                    .FirstOrDefault(x => x.PlaylistID == Info.ID);
                Prefs.PendingPlaylists.Remove(pl);

                Prefs.SavePendingDownloads();
            });

		}

		private void Downloads_DownloadAnalysed(IDisplayItem uiItem)
        {
            execInDispatcher(() =>
            {
                if (uiItem != null)
                {
                    uiItem.updateItemThumbnail();
                }
            });
        }

        private void Downloads_StateChanged(MediaInfo Info, IDisplayItem uiItem, DownloadState value, long totalBytes)
        {
            execInDispatcher(() =>
            {
                MediaInfo parent = Info.parent;
                
                if (parent != null)
                {
                    parent.itemStateChanged(value);
                }

                if (uiItem != null)
                {
                    // The item count is passed only for playlists; single downloads report 0.
                    uiItem.stateChanged(value, totalBytes, Info.isPlaylist ? Info.items.Count : 0);
                }
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _agentChannel.SetToolState(ToolStates.Stopped, false);

            base.OnExit(e);
        }

        /// <summary>
        /// Draws the progress over the "backImage" application resource, using 96 and a red brush,
        /// and sends it to the agent as a TIFF image packet.
        /// </summary>
        internal void sendProgressToAgent(double progress)
        {
            Image img = (FindResource("backImage") as Image);
            BitmapSource bs = Utils.prepareProgressImage(wnd, img.Source, progress, 96, Brushes.Red);

            ImagePacket packet = new ImagePacket();
            packet.asTiff(bs);

            _agentChannel.sendCommand(packet);
        }

        /// <summary>
        /// "--about" is checked before "--prefs", so it wins when both are given. Any other
        /// arguments just open or reuse the window. Every path ends by restoring and activating the
        /// window, so a second launch brings the existing window to the front.
        /// </summary>
        void performAction(string[] args)
        {
            if (args.Contains("--about"))
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                createMainWindow(PanelTypes.About);
                wnd.showPanel(PanelTypes.About);
            }
            else if (args.Contains("--prefs"))
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
                createMainWindow(PanelTypes.Preferences);
                wnd.showPanel(PanelTypes.Preferences);
            }
            else
            {
                createMainWindow();
            }

            wnd.restoreAndActivate();
        }

        /// <summary>
        /// The window is constructed only once. Later calls just switch the existing window to
        /// panelId, which is None when no panel is given.
        /// </summary>
        void createMainWindow(PanelTypes panelId = PanelTypes.None)
        {
            if (wnd == null)
            {
                wnd = new MainWindow(panelId);
                wnd.Closed += wnd_Closed;
                App.Current.MainWindow = wnd;
                wnd.Show();
                wnd.Activate();
            }
            else
            {
                wnd.showPanel(panelId);
            }
        }

        /// <summary>
        /// Closing the main window ends the application. The static reference is then cleared so
        /// later code sees no window.
        /// </summary>
        void wnd_Closed(object sender, EventArgs e)
        {
            Shutdown();
            wnd = null;
        }

        /// <summary>
        /// The exit callback from the agent force-closes the window. Run blocks until the
        /// application stops, so the quit event is logged only after shutdown.
        /// </summary>
        public void OnFirstInstance(string[] args)
        {
            _agentChannel.OnExitFromTool += (s) =>
            {
                if (wnd != null)
                {
                    wnd.ForceClose();
                }
            };

            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });

            _lastArguments = args;
            Run(wnd);
            
            CEP.log(CEP.ACTION_QUIT);
        }

        /// <summary>
        /// Runs in the first process for each later launch. It checks the license again before
        /// acting on the new arguments.
        /// </summary>
        public void OnSecondInstance(string[] args)
		{
            if (disableOnLicense())
            {
                _lastArguments = args;
                return;
            }

            performAction(args);
        }

        /// <summary>
        /// On a failed license check it closes the window without the normal close flow, clears the
        /// reference and hands control to the license manager. It returns true so callers stop.
        /// </summary>
        internal bool disableOnLicense()
        {
            if (!LicenseManager.canContinueWork())
            {
                wnd?.ForceClose();
                wnd = null;

                LicenseManager.finishOnLicenseError();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when a window exists and the manager reports active downloads. With
        /// no window, it shuts down whatever the download state.
        /// </summary>
        private bool tryShutdown()
        {
            if (wnd != null)
            {
                wnd.getPanel<MainPanel>(PanelTypes.Main);
                if (downloads.hasActiveDownloads())
                {
                    return false;
                }
            }
            Shutdown();
            return true;
        }

        /// <summary>
        /// The pending-download check is turned off even when shutdown is delayed. The turn-off
        /// path below does not do this.
        /// </summary>
        protected override void onExitEvent()
        {
            if (!tryShutdown())
            {
                startWaitForExitHandlers(WaitHandlersType.exit);
            }

            PendingDLScheduler.instance.turnOffCheckPendingDownloads();
        }

        protected override void onTurnOffEvent()
        {
            if (!tryShutdown())
            {
                startWaitForExitHandlers(WaitHandlersType.turnOff);
            }
        }

        internal static MainWindow MainWnd => wnd;

        /// <summary>
        /// BeginInvoke queues the action and returns at once, so callers don't wait for it and the
        /// order of queued updates is kept. When there is no current Application, the action is
        /// dropped. With checkMainWnd set, the window is checked when the action runs, not when it
        /// is queued.
        /// </summary>
        internal static void execInDispatcher(Action action, bool checkMainWnd = false)
        {
            if (Current != null)
            {
                Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!checkMainWnd || MainWnd != null)
                        action();
                }));
            }
        }

        public static DownloadVideoPrefs Prefs => _prefs;
        public static FolderPreferences FolderPrefs => _folderPrefs;
    }
}
