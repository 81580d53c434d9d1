/*
 * Hosts the tool's four panels and routes each file source (open dialog, drop, Ctrl+V paste, shell
 * context menu and opened archives) into determineIfEncryptOrDecryptMode. That method tells
 * MainPanel to show its decrypt or encrypt view and reports whether to switch to the encryption
 * panel. The drop panel sits under PanelTypes.main; the encryption tab stays disabled until a file
 * set is accepted, and returnToDropPanel disables it again. Drop, paste, context-menu and archive
 * entry points refuse new files while MainPanel is busy, and closing during a job asks first and
 * then cancels it. Progress goes both to the taskbar and, through App, to the agent.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using EncryptFiles.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;
using ToolboxCommon.Overlays;
using static System.Net.Mime.MediaTypeNames;

namespace EncryptFiles
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// This single MainPanel instance is registered as the encryption panel and queried for
        /// CurrentlyInProgress and CurrentMode throughout.
        /// </summary>
        private MainPanel _mainPanel = new MainPanel();
        private DropPanel _dropPanel = new DropPanel();
        internal MainPanel MainPanel => _mainPanel;
        /// <summary>
        /// Compared with == against Path.GetExtension, which is case-sensitive, so only an exact
        /// lower-case .pboxz triggers automatic decryption.
        /// </summary>
        private const string ENCRYPT_EXTENSION = ".pboxz";

        public MainWindow(PanelTypes type) : base(type)
        {
            InitializeComponent();
        }

        override protected void preparePanels(ToolPanelCollection panels)
        {
            // The drop panel's open button leads to the file dialog in OnOpenButtonPressed.
            _dropPanel.OnOpenButtonPressed += OnOpenButtonPressed;
            panels.add(PanelTypes.main, _dropPanel);

            panels.add(PanelTypes.encryption, _mainPanel);
            // Disabled until a selection is accepted; determineIfEncryptOrDecryptMode enables it
            // again.
            enableTopPanelButton(PanelTypes.encryption, false);

            // preferences
            panels.add(PanelTypes.preferences, new PrefPanel());

            panels.add(PanelTypes.about, new AboutPanel());

            // With an expired trial, the preferences tab is disabled from the start.
            if (LicenseManager.License.IsTrialExpired())
            {
                enableTopPanelButton(PanelTypes.preferences, false);
            }
        }

        protected override void heightAnimationCompleted()
        {
            base.heightAnimationCompleted();

            // Only a MainPanel is told that the panel switch finished; other active panels get
            // just the base handling.
            var activePanel = getActivePanel()?.Panel as MainPanel;
            if (activePanel != null)
            {
                activePanel.switchCompleted();
            }
        }

        //--------------------------------------------------------------

        private void OnOpenButtonPressed()
        {
            // Files picked here go through the same mode decision as drops; cancelling the dialog
            // changes nothing.
            var fileDialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (fileDialog.ShowDialog() == true)
            {
                if (determineIfEncryptOrDecryptMode(fileDialog.FileNames))
                {
                    showPanel(PanelTypes.encryption);
                }
            }
        }

        //--------------------------------------------------------------

        public void OnContextMenuOpened(string[] files, ForceActionType forceActionType = ForceActionType.None)
        {
            // A running job blocks new input: the user is warned and these files are discarded.
            if (_mainPanel.CurrentlyInProgress)
            {
                MsgBox.showModal(Strings.errProcessInProgress, Strings.toolName, MsgBoxButton.cancel, MsgBoxImage.warning);
                return;
            }

            if (determineIfEncryptOrDecryptMode(files, forceActionType))
            {
                enableTopPanelButton(PanelTypes.encryption, true);
                showPanel(PanelTypes.encryption);
            }
        }

        public void OnPboxzOpened(string file, ForceActionType forceActionType = ForceActionType.None)
        {
            if (_mainPanel.CurrentlyInProgress)
            {
                MsgBox.showModal(Strings.errProcessInProgress, Strings.toolName, MsgBoxButton.cancel, MsgBoxImage.warning);
                return;
            }

            if (determineIfEncryptOrDecryptMode(new string[] { file }, forceActionType))
            {
                showPanel(PanelTypes.encryption);
            }
        }

        //--------------------------------------------------------------

        public void ShowTrialExpiredOverlay()
        {
            ToolOverlay.show(ToolOverlayPanels.info);
        }

        //--------------------------------------------------------------

        private bool determineIfEncryptOrDecryptMode(string[] files, ForceActionType forceActionType = ForceActionType.None)
        {
            // Read first, yet consulted only after the decrypt test, so decryption still works
            // with an expired trial and only encryption is blocked.
            bool trialIsOver = LicenseManager.License.IsTrialExpired();
            
            // Enabled before the outcome is known, so it stays enabled even when the trial branch
            // returns false.
            enableTopPanelButton(PanelTypes.encryption, true);

            // If we want to force decryption or
            // the user dropped a file that has extension .pboxz and we are currently not in the encryption tab and we are not forcing encryption
            if (forceActionType == ForceActionType.ForceDecrypt
                || (files.Length == 1
                && System.IO.Path.GetExtension(files[0]) == ENCRYPT_EXTENSION
                && _mainPanel.CurrentMode != EncryptMode.Encrypt
                && forceActionType != ForceActionType.ForceEncrypt))
            {
                // Forced decryption uses only files[0]. Example: a.pboxz dropped alone while
                // CurrentMode is None or Decrypt lands here; the same drop while CurrentMode is
                // Encrypt falls through and is treated as a file to encrypt.
                _mainPanel.showDecryptPanel(files[0]);
                return true;
            }           
            else if (trialIsOver)
            {
                // Returning false keeps the caller from switching panels.
                ShowTrialExpiredOverlay();
                return false;
            }
            else
            {
                // The flag passed along is true when the drop panel is visible or the action was
                // forced, and false for an unforced call while the drop panel is hidden.
                _mainPanel.ShowEncryptPanel(files, _dropPanel.IsVisible || forceActionType != ForceActionType.None);
                return true;
            }
        }

        //--------------------------------------------------------------

        private bool checkDragType(IDataObject data)
        {
            // Only file-list drags start the drop animation; other formats are ignored on enter.
            return data.GetFormats().Contains(DataFormats.FileDrop);
        }

        private void onDragEnter(object sender, DragEventArgs e)
        {
            if (!checkDragType(e.Data))
            {
                return;
            }

            DropPanel panel = getPanel<DropPanel>(PanelTypes.main);
            panel.dropFileCanvas.startDragAnimation();
        }

        private void onDrop(object sender, DragEventArgs e)
        {
            // Drops are refused while a job runs; the drag animation still stops.
            if (_mainPanel.CurrentlyInProgress)
            {
                onDragLeave(sender, e);
                MsgBox.showModal(Strings.errProcessInProgress, Strings.toolName, MsgBoxButton.cancel, MsgBoxImage.warning);
                return;
            }

            // An accepted drop resets the border to the system active-border brush.
            BorderBrush = SystemColors.ActiveBorderBrush;

            DropPanel panel = getPanel<DropPanel>(PanelTypes.main);
            showPanel(PanelTypes.main);

            if (panel.Visibility != Visibility.Visible)
            {
                showPanel(PanelTypes.main);
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] droppedPath = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (determineIfEncryptOrDecryptMode(droppedPath))
                {
                    showPanel(PanelTypes.encryption);
                }
                _dropPanel.dropFileCanvas.stopDragAnimation();
            }

            // Reached on every path past the busy check, so the drop animation stops even when the
            // data held no file list.
            onDragLeave(sender, e);
        }

        private void onDragLeave(object sender, DragEventArgs e)
        {
            DropPanel panel = getPanel<DropPanel>(PanelTypes.main);
            panel.dropFileCanvas.stopDragAnimation();
        }

        private void onDragOver(object sender, DragEventArgs e)
        {
            // Link-only drags are rejected with the not-allowed cursor.
            if (e.AllowedEffects == DragDropEffects.Link)
            {
                // AllowedEffects must equal Link exactly; a source that also allows Copy or Move
                // is not rejected here.
                e.Effects = DragDropEffects.None;
                Mouse.SetCursor(Cursors.No);
            }
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // Either Ctrl key plus V, with a file list on the clipboard, acts as a paste.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.V && Clipboard.ContainsFileDropList())
                {
                    // Like a drop, a paste is refused while a job runs.
                    if (_mainPanel.CurrentlyInProgress)
                    {
                        MsgBox.showModal(Strings.errProcessInProgress, Strings.toolName, MsgBoxButton.cancel, MsgBoxImage.warning);
                        return;
                    }

                    // handle paste
                    string[] droppedPath = (string[])Clipboard.GetData(DataFormats.FileDrop);
                    if (determineIfEncryptOrDecryptMode(droppedPath))
                    {
                        // move to page with content
                        _mainPanel.LoadFiles(droppedPath);
                        showPanel(PanelTypes.encryption);
                    }
                }
            }
        }

        internal void returnToDropPanel()
        {
            // Undoes what an accepted selection does: back to the drop panel with the encryption
            // tab disabled.
            showPanel(PanelTypes.main);
            enableTopPanelButton(PanelTypes.encryption, false);
        }

        public void reportProgress(System.Windows.Shell.TaskbarItemProgressState taskState, int progress)
        {
            // A new TaskbarItemInfo is assigned on each call. progress is a percentage: 75 becomes
            // 0.75 for both the taskbar and the agent, and 100.0 and the double cast avoid integer
            // division.
            TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo
            {
                ProgressState = taskState,
                ProgressValue = progress / 100.0
            };

            App.sendProgressToAgent((double)progress / 100);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // base runs first, then the in-progress question; answering no sets Cancel and keeps
            // the window open, while yes cancels the job and lets closing continue.
            base.OnClosing(e);
            if (_mainPanel.CurrentlyInProgress)
            {
                MsgBoxResult result = MsgBox.showModal(Strings.inProgressQuitMsg, Strings.toolName ,MsgBoxButton.yesno, MsgBoxImage.warning);
                if (result == MsgBoxResult.no){
                    e.Cancel = true;
                    return;
                }
                _mainPanel.Cancel();
            }
        }
    }
}
