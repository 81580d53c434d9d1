/*
 * Main window of an audio extraction tool. Media files arrive from an open dialog, a Ctrl+V paste
 * or a drag-and-drop, and each is registered with the shared ConversionsManager through
 * AddGrabber. Each single file gets its own progress item and each multi-file batch gets one
 * combined item, all placed in the progress panel's current list. When an engine reports
 * completion or failure, its item moves to the past-conversions list and is appended to
 * App.Prefs.PastConversions, which is rebuilt in the constructor and saved when the window closes.
 * Overall progress from the manager is mirrored to the taskbar and to the app's agent. Removing
 * items cancels their engines, and once both lists are empty the progress tab is disabled and the
 * drop panel is shown again.
 */
using ConvertAudio.Properties;
using ConvertCommon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;

namespace ConvertAudio
{
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// Shared list of queued entries: single items add their engine's VideoFile and batch items
        /// add their TotalFilesTitle; removeConversion removes by the item's FilePath or
        /// FolderPath.
        /// </summary>
        public static List<string> videosToConvert = new List<string>();

        /// <summary>
        /// Owns every conversion engine: loads go through AddGrabber, and removals and cancels go
        /// through RemoveGrabber or cancelAll.
        /// </summary>
        private ConversionsManager conversions = new ConversionsManager();

        /// <summary>
        /// Chains to the typed constructor with PanelTypes.Invalid.
        /// </summary>
        public MainWindow() : this(PanelTypes.Invalid)
        {
            InitializeComponent();
        }

        public MainWindow(PanelTypes type) : base(type)
        {
            InitializeComponent();

            // preparePanels leaves the Window1 progress tab disabled; it is enabled here only when
            // saved history exists and is rebuilt into items.
            if (App.Prefs.PastConversions.Count != 0)
            {
                enableTopPanelButton(PanelTypes.Window1, true);
                AddToPastConversionList();
            }

            // Overall progress from every engine is reported through this one event.
            conversions.OverallProgressChanged += Conversions_OverallProgressChanged;
        }

        /// <summary>
        /// Maps the manager's state onto the taskbar: Started shows an indeterminate bar, Running a
        /// normal bar and Error a red bar. Any other state keeps None, which shows no progress
        /// indicator. The taskbar object is built inside Utils.execInDispatcher because
        /// TaskbarItemInfo is a WPF object tied to the UI thread.
        /// </summary>
        private void Conversions_OverallProgressChanged(object sender, double progress, ConversionsManager.OverallState state)
        {
            TaskbarItemProgressState taskState = TaskbarItemProgressState.None;
            switch (state)
            {
                case ConversionsManager.OverallState.Started:
                    taskState = TaskbarItemProgressState.Indeterminate;
                    break;
                case ConversionsManager.OverallState.Running:
                    taskState = TaskbarItemProgressState.Normal;
                    break;
                case ConversionsManager.OverallState.Error:
                    taskState = TaskbarItemProgressState.Error;
                    break;
            }

            Utils.execInDispatcher(() =>
            {
                TaskbarItemInfo info = new TaskbarItemInfo()
                {
                    ProgressState = taskState,
                    ProgressValue = progress,
                };
                // With no application main window (for example while shutting down), neither the
                // taskbar nor the agent is updated.
                if (Application.Current.MainWindow != null)
                {
                    Window mainWindow = System.Windows.Window.GetWindow(Application.Current.MainWindow);
                    mainWindow.TaskbarItemInfo = info;
                    ((App)Application.Current).sendProgressToAgent(progress);
                }
            }
            );
        }

        /////////////////////////////////////////////Generic functions//////////////////////////////////////////////

        public void AddToPastConversionList()
        {
            // Walks history from last to first, so the most recently appended record ends up as
            // the first child. For example, records [a, b, c] produce items c, b, a. A record
            // whose audio file or folder no longer exists is flagged IsInvalid on the stored
            // object itself, so the flag is saved with the prefs.
            List<ConversionFile> pastConversions = App.Prefs.PastConversions;
            for (int i = pastConversions.Count - 1; i >= 0; i--)
            {
                ConversionFile file = pastConversions[i];
                if (!FileUtils.FileOrDirectoryExists(file.AudioPath)) file.IsInvalid = true;//if registry entry doesnt exist set IsInvalid = true;

                onFileLoadFromRegistry(file);
            }
        }

        /// <summary>
        /// Registers the four panels by slot: Window0 drop, Window1 progress, Window2 about and
        /// Window3 preferences. The dropPanel and progressPanel properties later resolve their
        /// panels from these slots.
        /// </summary>
        protected override void preparePanels(ToolPanelCollection panels)
        {
            DropPanel dropPanel = new DropPanel();
            dropPanel.dropFileCanvas.ButtonClick += onDropFileCanvasButtonClick;
            panels.add(PanelTypes.Window0, dropPanel, Strings.tabDropTooltip);
            // Caps the drop panel's height at 385.
            panels.setPanelMaxHeight(dropPanel, 385);

            // The flag tells the progress panel whether saved history exists when it is created.
            ProgressPanel progressPanel = new ProgressPanel(App.Prefs.PastConversions.Count != 0);
            progressPanel.OnClickAllClicked += onProgressPanelClickAllClicked;
            panels.add(PanelTypes.Window1, progressPanel);
            // Progress stays disabled until there is something to show; the constructor and the
            // load paths enable it.
            enableTopPanelButton(PanelTypes.Window1, false);

            panels.add(PanelTypes.Window2, new AboutPanel());
            panels.add(PanelTypes.Window3, new PrefPanel());

            // Without a valid license, the top panel is switched off.
            if (!ToolboxCommon.License.LicenseManager.License.IsValid())
                switchTopPanel(false);
        }

        /// <summary>
        /// Builds an item for a history record, wired like a live item except for two things: its
        /// progress comes from the stored ConvertStatus, and its "remove all" menu clears history
        /// through the progress panel rather than using MenuRemoveAll_Click.
        /// </summary>
        private void onFileLoadFromRegistry(ConversionFile file)
        {
            if (!file.isMultiFiles)
            {
                SingleConvertProgressItem scpi = new SingleConvertProgressItem(file);
                scpi.ContextMenuOpened += onContextMenuOpened;
                scpi.IsInvalid = file.IsInvalid;
                scpi.PercentValue = file.ConvertStatus;
                scpi.ActionButtonClick += onItemActionBtn;
                scpi.MouseDoubleClick += onItemMouseDoubleClick;
                scpi.menuRemoveFromlist.CommandParameter = scpi;
                scpi.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
                scpi.menuRemoveAll.Click += clearAllBtnClick;
                progressPanel.spPastConversions.Children.Add(scpi);
            }
            else
            {
                MultiConvertProgressItem mcpi = new MultiConvertProgressItem(file);
                mcpi.ContextMenuOpened += onContextMenuOpened;
                mcpi.IsInvalid = file.IsInvalid;
                mcpi.TotalFileProgress = file.ConvertStatus;
                mcpi.ActionButtonClick += onItemActionBtn;
                mcpi.MouseDoubleClick += onItemMouseDoubleClick;
                mcpi.menuRemoveFromlist.CommandParameter = mcpi;
                mcpi.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
                mcpi.menuRemoveAll.Click += clearAllBtnClick;
                progressPanel.spPastConversions.Children.Add(mcpi);
            }
        }

        /// <summary>
        /// A finished item's button reveals the output in Explorer; on any other item the same
        /// button cancels and removes it.
        /// </summary>
        private void onItemActionBtn(IConvertItem item)
        {
            if (item.IsComplete)
                showItemInExplorer(item);
            else
                removeConversion(item);
        }

        /// <summary>
        /// getItemPath returns null once the output is gone, and then nothing is opened.
        /// </summary>
        private void showItemInExplorer(IConvertItem item)
        {
            string path = getItemPath(item);
            if (path is not null)
                Utils.showFileInExplorer(path);
        }

        private void clearAllBtnClick(object sender, RoutedEventArgs e)
        {
            progressPanel.ClearAllAction(sender, e);
        }

        private void onProgressPanelClickAllClicked()
        {
            clearAll();
        }

        //////////////////////////////////DropPanel/Drag&Drop functions//////////////////////////////////////////
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Either Ctrl key combined with V triggers a paste of files from the clipboard.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.V)
                    DoPaste();
            }
        }

        /// <summary>
        /// The dialog filter adds one "*" pattern per entry of VIDEO_AUDIO_FORMATS. If the list
        /// held ".mp3" and ".wav", the filter would be "Media Files |*.mp3;*.wav;". The drag
        /// animation runs while the dialog is open and is stopped whether or not the user picks
        /// files.
        /// </summary>
        private void onDropFileCanvasButtonClick()
        {
            dropPanel.dropFileCanvas.startDragAnimation();
            OpenFileDialog fd = new OpenFileDialog();
            string result = "Media Files |";
            foreach (var av in ConvertEngine.VIDEO_AUDIO_FORMATS)
                result += "*" + av + ";";
            fd.Filter = result;
            fd.Multiselect = true;
            if (fd.ShowDialog() == true)
            {
                // Two or more files go to LoadFiles as one batch; a single file goes to LoadFile,
                // which also validates size and extension.
                if (fd.FileNames.Length > 1)
                    LoadFiles(fd.FileNames);
                else LoadFile(fd.FileNames[0]);

            }
            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        public void DoPaste()
        {
            dropPanel.dropFileCanvas.startDragAnimation();
            // GetData returns null when the clipboard holds no file list; then the animation is
            // stopped and nothing is loaded.
            var files = (string[])Clipboard.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0)
            {
                dropPanel.dropFileCanvas.stopDragAnimation();
                return;
            }

            if (files.Length == 1)
                LoadFile(files[0]);
            else LoadFiles(files);
            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        /// <summary>
        /// Looks up the panel registered in preparePanels on each access.
        /// </summary>
        DropPanel dropPanel
        {
            get { return getPanel<DropPanel>(PanelTypes.Window0); }
        }

        public ProgressPanel progressPanel
        {
            get { return getPanel<ProgressPanel>(PanelTypes.Window1); }
        }

        /// <summary>
        /// Only a Windows file-drop list is accepted.
        /// </summary>
        private bool checkDragType(IDataObject data)
        {
            if (!data.GetDataPresent(DataFormats.FileDrop))
                return false;
            return true;
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            // A drag whose source offers only Link is refused with the not-allowed cursor.
            if (e.AllowedEffects == DragDropEffects.Link)
            {
                e.Effects = DragDropEffects.None;
                Mouse.SetCursor(Cursors.No);
            }
        }

        private void MainWindow_DragEnter(object sender, DragEventArgs e)
        {
            // Highlights the window border for the drag; DragLeave restores it to
            // ActiveBorderBrush.
            BorderBrush = this.FindResource("HighlightWindowBorder") as SolidColorBrush;
            if (checkDragType(e.Data))
            {
                dropPanel.dropFileCanvas.startDragAnimation();
                e.Effects = DragDropEffects.Link;
            }
            else
                e.Effects = DragDropEffects.None;
        }

        private void MainWindow_DragLeave(object sender, DragEventArgs e)
        {
            Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;
            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        /// <summary>
        /// Calls DragLeave first, so the border and animation are reset even when the dropped data
        /// is rejected.
        /// </summary>
        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            MainWindow_DragLeave(sender, e);
            if (!checkDragType(e.Data))
                return;
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);

            // As with paste, more than one file makes a batch and exactly one goes through
            // LoadFile.
            if (files.Length > 1)
                LoadFiles(files);
            else LoadFile(files[0]);
        }

        ///////////////////////////////////////////Grabber Load files////////////////////////////////////////////
        public void LoadFiles(string[] files)
        {
            // Registers one engine per file, using the preferred output container and the
            // audio-only flag. This path runs no size or extension checks and subscribes to no
            // engine events; the batch item built from these engines reports its own completion.
            var engines = new List<ConvertEngine>();

            foreach (var file in files)
            {
                ConvertEngine cve = conversions.AddGrabber(file, (int)App.Prefs.Container, isVideo: false);
                engines.Add(cve);
            }
            onFileLoadToGrabber(engines);
        }

        public void LoadFile(string fileName)
        {
            // Validation happens in this order: the manager must accept the file, otherwise
            // "Failed" is logged with a beep; then a zero-length file reports "CorruptedVideo";
            // then an extension not in VIDEO_AUDIO_FORMATS reports "UnknownFormat". Each of these
            // returns before any item is created.
            ConvertEngine cve = conversions.AddGrabber(fileName, (int)App.Prefs.Container, isVideo: false);
            if (cve == null)
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary()
                {
                    { "Status", "Failed" }
                });
                SystemSounds.Beep.Play();
                return;
            }
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Length == 0)
                {
                    CEP.log(CEP.ACTION_STOP, null, new CEPDictionary()
                    {
                        { "Status", "CorruptedVideo" }
                    });
                    MsgBox.showModal(string.Format(Strings.errFailConversion, fileName), Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Info);
                    return;
                }

                // FileInfo.Extension keeps the leading dot and is lowercased here, so "Song.MP3"
                // is checked as ".mp3".
                if (!ConvertEngine.VIDEO_AUDIO_FORMATS.Contains(fileInfo.Extension.ToLower()))
                {
                    CEP.log(CEP.ACTION_STOP, null, new CEPDictionary()
                    {
                        { "Status", "UnknownFormat" }
                    });
                    MsgBox.showModal(string.Format(Strings.errFailConversion, fileName), Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Info);
                    return;
                }
            }
            catch (Exception)
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary()
                {
                    { "Status", "ErrorUnknown" }
                });
                MsgBox.showModal(string.Format(Strings.errFailConversion, fileName), Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Info);
                return;
            }

            enableTopPanelButton(PanelTypes.Window1, true);
            showPanel(PanelTypes.Window1);
            // Only single-file loads subscribe to engine failure and completion; those handlers
            // find the item again by matching its path.
            cve.ConversionFailed += onSingleConversionFailed;
            cve.ConversionCompleted += onConversionCompleted;
            onFileLoadToGrabber(new List<ConvertEngine>() { cve });
        }

        private void onFileLoadToGrabber(List<ConvertEngine> engines)
        {
            // One engine makes a single-file item and anything else makes a combined batch item.
            if (engines.Count == 1)
            {
                loadSinglePanel(engines[0]);
            }
            else loadMultiPanel(engines);
        }

        /// <summary>
        /// Batch items start with "cancel" wording on their context menu. Their "remove all" entry
        /// carries the item itself, so MenuRemoveAll_Click can tell whether it is still queued.
        /// Completion comes from the item's own Complete event rather than from an engine.
        /// </summary>
        private void loadMultiPanel(List<ConvertEngine> multiFileGrabbers)
        {
            MultiConvertProgressItem mcp = new MultiConvertProgressItem(multiFileGrabbers);

            enableTopPanelButton(PanelTypes.Window1, true);
            showPanel(PanelTypes.Window1);

            mcp.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            mcp.menuRemoveFromlist.CommandParameter = mcp;
            mcp.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
            mcp.ActionButtonClick += onItemActionBtn;
            mcp.MouseDoubleClick += onItemMouseDoubleClick;
            mcp.menuRemoveAll.CommandParameter = mcp;
            mcp.menuRemoveAll.Click += MenuRemoveAll_Click;

            mcp.Complete += Mcp_OnCompletion;

            videosToConvert.Add(mcp.TotalFilesTitle);
            progressPanel.spConvertingVideoItems.Children.Add(mcp);
        }

        /// <summary>
        /// The stop action is logged before the null check, so it is recorded even for a null item.
        /// </summary>
        private void Mcp_OnCompletion(MultiConvertProgressItem mcp)
        {
            CEP.log(CEP.ACTION_STOP, null, null);
            if (mcp is null)
                return;
            MoveMultiPanelToCompleted(mcp);
        }

        private void loadSinglePanel(ConvertEngine cve)
        {
            // Unlike batch items, single items update their menu wording through
            // onContextMenuOpened every time the menu opens.
            SingleConvertProgressItem scpi = new SingleConvertProgressItem(cve);
            scpi.ContextMenuOpened += onContextMenuOpened;
            scpi.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            scpi.menuRemoveFromlist.CommandParameter = scpi;
            scpi.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
            scpi.ActionButtonClick += onItemActionBtn;
            scpi.MouseDoubleClick += onItemMouseDoubleClick;
            scpi.menuRemoveAll.CommandParameter = scpi;
            scpi.menuRemoveAll.Click += MenuRemoveAll_Click;

            videosToConvert.Add(cve.VideoFile);
            progressPanel.spConvertingVideoItems.Children.Add(scpi);
        }

        /// <summary>
        /// Opens the output only when the shell has an AppID or a command associated with its
        /// extension; otherwise it returns silently. UseShellExecute makes the shell open the path
        /// with its associated program.
        /// </summary>
        private void onItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string path = getItemPath(sender as IConvertItem);
            if (path is not null)
            {
                string ext = System.IO.Path.GetExtension(path);
                if (string.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.AppID, ext)) &&
                    string.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.Command, ext)))
                    return;
                Process.Start(new ProcessStartInfo() { FileName = path, UseShellExecute = true });
            }
        }

        /// <summary>
        /// A single item must have an existing file at FilePath and a batch item an existing
        /// directory at FolderPath; otherwise, or for any other item type, the result is null.
        /// </summary>
        private string getItemPath(IConvertItem item)
        {
            string path = null;
            if (item as SingleConvertProgressItem is SingleConvertProgressItem sci)
            {
                path = sci.FilePath;
                if (!File.Exists(path))
                    return null;
            }
            if (item as MultiConvertProgressItem is MultiConvertProgressItem mci)
            {
                path = mci.FolderPath;
                if (!Directory.Exists(path))
                    return null;
            }
            return path;
        }

        //////////////////////////////functionality of context menu to remove downloads from the list//////////////////////////
        private void MenuRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // When the menu belongs to a queued item, every running conversion is cancelled;
            // otherwise the click clears history. A batch item also has its own conversions
            // cleared afterwards.
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            SingleConvertProgressItem scpi = mi.CommandParameter as SingleConvertProgressItem;
            MultiConvertProgressItem mcpi = mi.CommandParameter as MultiConvertProgressItem;
            if ((scpi != null && progressPanel.spConvertingVideoItems.Children.Contains(scpi)) ||
                (mcpi != null && progressPanel.spConvertingVideoItems.Children.Contains(mcpi)))
                CancelAllAction();
            else
                progressPanel.ClearAllAction(sender, e);
            if (mcpi != null)
                mcpi.clearAllConversions();
        }

        /// <summary>
        /// Called after the progress panel clears its history; it returns to the drop panel only
        /// when nothing is still converting.
        /// </summary>
        private void clearAll()
        {
            if (getPanel<ProgressPanel>(PanelTypes.Window1).spConvertingVideoItems.Children.Count == 0)
                EnableDropPanelAndDisableProgress();
        }

        /// <summary>
        /// Engines are cancelled before their items are removed from the queue. The progress tab
        /// stays open while history items remain.
        /// </summary>
        public void CancelAllAction()
        {
            conversions.cancelAll();
            progressPanel.spConvertingVideoItems.Children.Clear();

            if (progressPanel.spPastConversions.Children.Count == 0)
                EnableDropPanelAndDisableProgress();
        }

        private void EnableDropPanelAndDisableProgress()
        {
            enableTopPanelButton(PanelTypes.Window1, false);
            showPanel(PanelTypes.Window0); //shows the drop panel
        }

        /// <summary>
        /// The menu item's CommandParameter holds the progress item it belongs to, set when that
        /// item was built.
        /// </summary>
        private void MenuRemoveFromlist_Click(object sender, RoutedEventArgs e)

        {
            MenuItem mi = sender as MenuItem;
            removeConversion(mi.CommandParameter as IConvertItem);
        }

        /// <summary>
        /// The item type decides the key: a File item uses FilePath and a batch item uses
        /// FolderPath. A queued item logs "Cancelled" and leaves the queue. A history item leaves
        /// the panel, and every saved record whose AudioPath equals the key is dropped from prefs.
        /// Whichever list held it, its engines are then stopped. Once history is empty its header
        /// is hidden, and if the queue is also empty the view returns to the drop panel. The new
        /// total progress is sent to the agent.
        /// </summary>
        private void removeConversion(IConvertItem item)
        {
            ProgressPanel progpan = getPanel<ProgressPanel>(PanelTypes.Window1);

            var finalPath = item.ItemType == ConvertItemTypes.File ? (item as SingleConvertProgressItem).FilePath : (item as MultiConvertProgressItem).FolderPath;
            var element = item as UIElement;
            if (progpan.spConvertingVideoItems.Children.Contains(element))
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary
                {
                    { "Status", "Cancelled" }
                });
                videosToConvert.Remove(finalPath);
                progpan.spConvertingVideoItems.Children.Remove(element);
            }
            if (progpan.spPastConversions.Children.Contains(element))
            {
                progpan.spPastConversions.Children.Remove(element);
                App.Prefs.PastConversions.RemoveAll(x => x.AudioPath == finalPath);
            }

            if (element is SingleConvertProgressItem) //stops audio extraction and removes it frm the list
            {
                // A single item's engine is removed from the manager and then cancelled; an item
                // with no engine skips both steps.
                if ((element as SingleConvertProgressItem)._converter != null)
                    conversions.RemoveGrabber((element as SingleConvertProgressItem)._converter);
                (element as SingleConvertProgressItem)._converter?.Cancel();
            }
            else
            {
                // Each engine in a batch is marked not running, removed from the manager and then
                // cancelled, in that order. An item with no batch info has no engines to stop.
                var pci = (MultiConvertProgressItem)element;
                if (pci.MultiConversionsInfo is not null)
                {
                    foreach (var grab in pci.MultiConversionsInfo.conversions)
                    {
                        grab.IsRunning = false;
                        conversions.RemoveGrabber(grab);
                        grab.Cancel();
                    }
                }
            }

            if (progpan.spPastConversions.Children.Count == 0)
            {
                progpan.pastConversionsHeader.Visibility = Visibility.Collapsed;
                if (progpan.spConvertingVideoItems.Children.Count == 0)
                {
                    enableTopPanelButton(PanelTypes.Window1, false);
                    showPanel(PanelTypes.Window0); //shows the drop panel
                }
            }
            ((App)Application.Current).sendProgressToAgent(progpan.TotalProgress());
        }

        /// <summary>
        /// Adjusts only single items. In the queue, "remove" reads as cancel and "remove all"
        /// appears only when more than one item is queued. In history, the wording becomes remove
        /// and clear all, again shown only for more than one item. For example, with three items
        /// queued, the menu shows "cancel conversions". An item in neither list hides "remove all".
        /// </summary>
        private void onContextMenuOpened(IConvertItem item)
        {
            if (item as SingleConvertProgressItem is not SingleConvertProgressItem scpi)
                return;

            //determine if item is in queue
            if (progressPanel.spConvertingVideoItems.Children.Contains(scpi))
            {
                if (progressPanel.spConvertingVideoItems.Children.Count > 1)
                {
                    scpi.menuRemoveAll.Visibility = Visibility.Visible;
                    scpi.menuRemoveAll.Header = ConvertCommon.Properties.Strings.cancelConversions;
                }
                else scpi.menuRemoveAll.Visibility = Visibility.Collapsed;
                scpi.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            }
            else if (progressPanel.spPastConversions.Children.Contains(scpi))
            {
                if (progressPanel.spPastConversions.Children.Count > 1)
                {
                    scpi.menuRemoveAll.Visibility = Visibility.Visible;
                    scpi.menuRemoveAll.Header = ToolboxCommon.Properties.Strings.clearAll;
                }
                else scpi.menuRemoveAll.Visibility = Visibility.Collapsed;
                scpi.menuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
            }
            else scpi.menuRemoveAll.Visibility = Visibility.Collapsed;
        }

        //////////////////////////////////Moving to completed functions/////////////////////////////////////////////
        private void onConversionCompleted(ConvertEngine grabber)
        {
            CEP.log(CEP.ACTION_STOP, null, null);

            // An engine in the Interrupted state (cancelled) produces no move to history.
            if (grabber is null) return;

            if (grabber._state == ConvertEngine.ConversionState.Interrupted)
                return;

            // If no queued item matches, item is null. The type check then fails, and the null
            // cast hands null to MoveMultiPanelToCompleted, which ignores it.
            var item = FindItemByGrabber(grabber, progressPanel.spConvertingVideoItems.Children);

            if (item is SingleConvertProgressItem)
            {
                SingleConvertProgressItem singleItem = (SingleConvertProgressItem)item;
                // The item first records the engine's completion, then moves to history.
                singleItem.Cve_OnConversionCompleted(grabber);
                MoveToCompleted(singleItem, grabber);
            }
            else
            {
                MultiConvertProgressItem pci = (MultiConvertProgressItem)item;
                MoveMultiPanelToCompleted(pci);
            }
        }

        /// <summary>
        /// Returns the first item whose output path equals the engine's VideoFile: FilePath for
        /// single items and FolderPath for any other item. Returns null when nothing matches.
        /// </summary>
        private UIElement FindItemByGrabber(ConvertEngine grabber, UIElementCollection collection)
        {
            foreach (UIElement item in collection)
            {
                if (item is SingleConvertProgressItem)
                {
                    if ((item as SingleConvertProgressItem).FilePath == grabber.VideoFile)
                        return item;
                }
                else if ((item as MultiConvertProgressItem).FolderPath == grabber.VideoFile)
                    return item;
            }
            return null;
        }

        public void MoveToCompleted(SingleConvertProgressItem itemToMove, ConvertEngine grabber)
        {
            // The output name is taken from the engine's destination path before the null check.
            string filename = new FileInfo(grabber.DestVideoPath).Name;
            if (itemToMove != null)
            {
                try
                {
                    // An invalid item, after a failed or silent conversion, only leaves the queue.
                    // Because RemoveFromCurrentConversions makes the history header visible, the
                    // header is hidden again when history is empty, and the view falls back to the
                    // drop panel when both lists are empty.
                    if (itemToMove.IsInvalid == true)
                    {
                        RemoveFromCurrentConversions(itemToMove);
                        if (progressPanel.spPastConversions.Children.Count == 0)
                        {
                            progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
                            if (progressPanel.spConvertingVideoItems.Children.Count == 0)
                                App.MainWnd.EnableDropPanelAndDisableProgress();
                        }
                    }
                    else
                    {
                        RemoveFromCurrentConversions(itemToMove);
                        itemToMove.AudioName = filename;
                        // In this branch IsInvalid is false, so the tooltip becomes the file name.
                        itemToMove.ToolTip = itemToMove.IsInvalid ? itemToMove.PercentValue : filename;
                        progressPanel.AddToCompletedConversion(itemToMove);
                        // Appending to prefs keeps history order, which the reverse loop in
                        // AddToPastConversionList relies on at the next start.
                        AddConvertedFileToRegistry(itemToMove);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the move is logged and the item is left where the failure
                    // stopped it.
                    Logging.PTLogExt("Could not move to completed. {0}", ex.Message);
                }
            }
        }

        public void MoveMultiPanelToCompleted(MultiConvertProgressItem itemToMove)
        {
            if (itemToMove != null)
            {
                try
                {
                    {
                        // RemoveFromCurrentConversions shows the history header, so the invalid
                        // branch re-checks history and hides the header again when history is
                        // empty.
                        RemoveFromCurrentConversions(itemToMove);
                        if (!(itemToMove.IsInvalid is true))
                        {
                            // A valid batch item goes to history and prefs; its saved name and
                            // path come from MultiConversionsInfo.FinalPath.
                            progressPanel.AddToCompletedConversion(itemToMove);
                            AddConvertedFileToRegistry(itemToMove);
                        }
                        else
                        {
                            RemoveFromCurrentConversions(itemToMove);
                            if (progressPanel.spPastConversions.Children.Count == 0)
                            {
                                progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
                                if (progressPanel.spConvertingVideoItems.Children.Count == 0)
                                    App.MainWnd.EnableDropPanelAndDisableProgress();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.PTLogExt("Could not move to completed. {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Always shows the history header, because it expects an item to be added there; callers
        /// that add nothing must hide the header again.
        /// </summary>
        public void RemoveFromCurrentConversions(UIElement element)
        {
            progressPanel.pastConversionsHeader.Visibility = Visibility.Visible;
            progressPanel.spConvertingVideoItems.Children.Remove(element);
        }

        private void AddConvertedFileToRegistry(UIElement element)
        {
            // The record is kept in memory until the Closed handler saves all prefs.
            ConversionFile file = GetConversionFile(element);
            App.Prefs.PastConversions.Add(file);
        }

        private ConversionFile GetConversionFile(UIElement element)
        {
            // A single item saves its FilePath and PercentValue. A batch item saves FinalPath, the
            // file name taken from that path, and its SizeProgress. A batch item therefore needs
            // MultiConversionsInfo.
            if (element is SingleConvertProgressItem)
            {
                var item = (SingleConvertProgressItem)element;

                return new ConversionFile()
                {
                    AudioName = item.AudioName,
                    AudioPath = item.FilePath,
                    ConvertStatus = item.PercentValue,
                    isMultiFiles = false
                };
            }
            else
            {
                var item = (MultiConvertProgressItem)element;

                return new ConversionFile()
                {
                    AudioName = Path.GetFileName(item.MultiConversionsInfo.FinalPath),
                    AudioPath = item.MultiConversionsInfo.FinalPath,
                    ConvertStatus = item.SizeProgress,
                    isMultiFiles = true
                };
            }
        }

        /// <summary>
        /// Ignores interrupted (cancelled) engines. Otherwise it cancels the engine and logs a stop
        /// before looking up the item. Failed and UnknownFormat show the conversion-failure
        /// message, and VideoIsSilent shows the no-audio message. Both cases mark the item invalid,
        /// so MoveToCompleted removes it from the queue without adding it to history. Any other
        /// state leaves the item in the queue.
        /// </summary>
        private void onSingleConversionFailed(ConvertEngine grabber, ConvertEngine.ConversionState state)
        {
            if (grabber._state == ConvertEngine.ConversionState.Interrupted)
                return;

            grabber.Cancel();
            CEP.log(CEP.ACTION_STOP, null, null);
            var itemToMove = (SingleConvertProgressItem)FindItemByGrabber(grabber, progressPanel.spConvertingVideoItems.Children);

            if (itemToMove == null) return;

            switch (state)
            {
                case ConvertEngine.ConversionState.Failed:
                case ConvertEngine.ConversionState.UnknownFormat:
                    {
                        itemToMove.IsInvalid = true;
                        MsgBox.showModal(string.Format(Strings.errFailConversion, grabber.VideoFile), Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Info);
                        MoveToCompleted(itemToMove, grabber);
                        break;
                    }
                case ConvertEngine.ConversionState.VideoIsSilent:
                    {
                        itemToMove.IsInvalid = true;
                        MsgBox.showModal(string.Format(Strings.errNoAudio, grabber.VideoFile), Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Info);
                        MoveToCompleted(itemToMove, grabber);
                        break;
                    }
            }
        }

        private void ToolMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing with active conversions asks first: Yes cancels them all and lets the window
            // close, and No cancels the close.
            if (conversions.hasActiveConversion())
            {
                if (MsgBox.showModal(StringSubsitution.ReplaceParams(ConvertCommon.Properties.Strings.quitWarningLong), ConvertCommon.Properties.Strings.quitWarningShort, MsgBoxButton.YesNo, MsgBoxImage.Warning) == MsgBoxResult.Yes)
                    conversions.cancelAll();
                else
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Cancels active conversions without asking, then closes.
        /// </summary>
        public void ForceClose()
        {
            if (conversions != null && conversions.hasActiveConversion())
            {
                conversions.cancelAll();
            }
            Close();
        }

        private void ToolMainWindow_Closed(object sender, EventArgs e)
        {
            // Saves all preferences, including the past-conversions list built during this
            // session.
            App.Prefs.SaveAll();
        }
    }
}
