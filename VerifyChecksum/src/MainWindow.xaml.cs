/*
 * Main tool window that takes one file from the open dialog, drag and drop or Ctrl+V and hashes it
 * on a background HashAlgorithms worker, showing the result in the verify panel. Each load cancels
 * and replaces the current worker. Worker events are marshalled to the dispatcher, and events from
 * a replaced worker are dropped while a newer one runs. HasActiveCalculation is shared state:
 * loadFile sets it, the worker handlers clear it, and closing asks for confirmation while it is
 * set. Leaving the verify panel saves its resizable size and shrinks the window, and returning
 * restores that size.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;
using ToolboxCommon.Controls;
using VerifyChecksum.Properties;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;

namespace VerifyChecksum {
    using MS = VerifyChecksum.Properties.Strings;

    public partial class MainWindow : ToolMainWindow {
        /// <summary>
        /// Registered in preparePanels and wired to the open and recalculate events in the
        /// constructor, so the same instance lives for the window's lifetime.
        /// </summary>
        private VerifyPanel verifyPanel = new VerifyPanel();
        /// <summary>
        /// Starts as a worker with no file and is replaced on every loadFile; the event handlers
        /// compare the sending worker against this field to spot stale events.
        /// </summary>
        private HashAlgorithms hashWorker = new HashAlgorithms();

        public const int VERIFY_PANEL_ID = 0;
        /// <summary>
        /// Used as the MinHeight of the verify panel, while the other panels reuse STANDARD_WIDTH
        /// for width, minimum height and height.
        /// </summary>
        const double STANDARD_HEIGHT = 521;
        const double STANDARD_WIDTH = 300;

        public bool HasActiveCalculation { get; private set; } = false;

        /// <summary>
        /// Holds the verify panel size captured when switching away, and restoreMainPanelSize
        /// applies it on return.
        /// </summary>
        private double SelectedWidth {
            get; set;
        }

        private double SelectedHeight {
            get; set;
        }

        public MainWindow() : this(PanelTypes.Verify) {
        }

        public MainWindow(PanelTypes panel) : base(panel) {
            InitializeComponent();

            verifyPanel.OpenButtonPressed += verifyPanel_OpenButtonPressed;
            verifyPanel.RecalculateHash += recalculateHash;
        }

        /// <summary>
        /// SizeToContent is set to Manual first so the explicit Height and Width stick.
        /// </summary>
        private void restoreMainPanelSize() {
            SizeToContent = SizeToContent.Manual;
            Height = SelectedHeight;
            Width = SelectedWidth;
            MinHeight = STANDARD_HEIGHT;
            Dispatcher.Invoke(UpdateLayout);
        }

        /// <summary>
        /// Leaving the verify panel saves its size and shrinks the window. Entering it bypasses the
        /// base animation by returning false after doing the completion work itself.
        /// </summary>
        protected override bool beforeSwitchAnimation(int prev, int next) {
            if (prev == VERIFY_PANEL_ID) {
                SelectedWidth = ActualWidth;
                SelectedHeight = ActualHeight;

                Width = STANDARD_WIDTH;
                MinHeight = STANDARD_WIDTH;
                Height = STANDARD_WIDTH;
            } else if (next == VERIFY_PANEL_ID) {
                // Set before heightAnimationCompleted, which reads _currentPanel to decide whether
                // the verify panel is showing.
                _currentPanel = next;

                restoreMainPanelSize();

                heightAnimationCompleted();
                return false;
            }
            return base.beforeSwitchAnimation(prev, next);
        }

        /// <summary>
        /// Only the verify panel may be resized, and it gets its saved size back. Every other panel
        /// is fixed.
        /// </summary>
        protected override void heightAnimationCompleted() {
            base.heightAnimationCompleted();
            if (getPanelIdByIndex(_currentPanel) == VERIFY_PANEL_ID) {
                ResizeMode = ResizeMode.CanResize;

                restoreMainPanelSize();

                return;
            }
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// The drop canvas animates while the dialog is open. With Multiselect off, FileNames[0] is
        /// the single chosen file.
        /// </summary>
        private void verifyPanel_OpenButtonPressed() {
            verifyPanel.dropFileCanvas.startDragAnimation();

            // Show OpenFileDialog
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog() == true) {
                loadFile(openFileDialog.FileNames[0]);
            }

            verifyPanel.dropFileCanvas.stopDragAnimation();
        }

        /// <summary>
        /// The verify panel is added first so its index matches VERIFY_PANEL_ID, and About comes
        /// second.
        /// </summary>
        protected override void preparePanels(ToolPanelCollection panels) {
            panels.add(PanelTypes.Verify, verifyPanel, CommonResources["DropButtonImg"], CommonResources["DropButtonPressedImg"]);
            enableTopPanelButton(VERIFY_PANEL_ID);

            panels.add(PanelTypes.About, new AboutPanel());

            if (!ToolboxCommon.License.LicenseManager.License.IsValid()) {
                switchTopPanel(false);
            }
        }

        #region Drag n' drop
        /// <summary>
        /// A drag that only offers Link is refused, with a no-entry cursor.
        /// </summary>
        private void MainWindow_DragOver(object sender, DragEventArgs e) {
            if (e.AllowedEffects == DragDropEffects.Link) {
                e.Effects = DragDropEffects.None;
                Mouse.SetCursor(Cursors.No);
            }
        }

        /// <summary>
        /// Highlights the border, then accepts only a single file. More than one path, or one
        /// directory, puts the canvas into its error state and returns without setting Effects.
        /// </summary>
        private void MainWindow_DragEnter(object sender, DragEventArgs e) {
            BorderBrush = FindResource("HighlightWindowBorder") as SolidColorBrush;

            if (checkDragType(e.Data)) {
                // Check if files > 1, or if its a single file dir
                if (((string[])e.Data.GetData(DataFormats.FileDrop)).Length > 1 || Directory.Exists(((string[])e.Data.GetData(DataFormats.FileDrop))[0])) {
                    verifyPanel.dropFileCanvas.switchDragErr(true);
                    return;
                }

                verifyPanel.dropFileCanvas.startDragAnimation();
                e.Effects = DragDropEffects.Link;
            } else {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Also called by MainWindow_Drop so a completed drop gets the same cleanup as a cancelled
        /// drag.
        /// </summary>
        private void MainWindow_DragLeave(object sender, DragEventArgs e) {
            Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;

            verifyPanel.dropFileCanvas.stopDragAnimation();
            verifyPanel.dropFileCanvas.switchDragErr(false);
        }

        /// <summary>
        /// Switches to the verify panel even when the drop is rejected, but loads only when there
        /// is exactly one path and it is not a directory.
        /// </summary>
        private void MainWindow_Drop(object sender, DragEventArgs e) {
            MainWindow_DragLeave(sender, e);

            base.showPanel(ToolboxCommon.PanelTypes.Verify);

            // Get detailed information about the files
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (files.Length == 1 && !Directory.Exists(files[0])) {
                loadFile(files[0]);
            }
        }
        #endregion

        public void loadFile(string fileName) {
            verifyPanel.dropFileCanvas.hideActionBtn();

            // The running worker is cancelled before the field is replaced, because afterwards
            // nothing holds a reference that could cancel it. It no longer counts as active, and
            // its late events are ignored once a newer calculation runs.
            if (HasActiveCalculation) {
                hashWorker.cancel();
                HasActiveCalculation = false;
            }

            // The new worker replaces the field before the file check, so on a missing file the
            // unstarted worker stays current and HasActiveCalculation remains false.
            hashWorker = new HashAlgorithms(fileName);

            if (!File.Exists(fileName) || hashWorker == null) {
                MsgBox.showModal(MS.fileNotFound, MS.toolName, image: MsgBoxImage.Warning);

                // Logs the preferred algorithm from App.Prefs, because no calculation ran.
                CEP.log(CEP.ACTION_STOP, new CEPDictionary {
                    {"FailedToCalculate", fileName}
                }, new CEPDictionary {
                    {"Algorithm", App.Prefs.Checksum}
                });
                return;
            }

            // Handlers are attached before start so no event from this worker is missed.
            hashWorker.CalculationFailed += OnCalculationFailed;
            hashWorker.CalculationCompleted += OnCalculationCompleted;
            hashWorker.CalculationCanceled += OnCalculationCanceled;

            verifyPanel.prepareUIForCalculations(fileName);
            // Set before start so the quit prompt covers the whole run. This worker's completion
            // handlers clear it on the dispatcher.
            HasActiveCalculation = true;

            hashWorker.start();
        }

        /// <summary>
        /// Reloads vp.FullFileName only when the panel's CalculatedHash differs from the
        /// uploadedFileChecksum resource string.
        /// </summary>
        private void recalculateHash(VerifyPanel vp) {
            bool isCalculatedHash = verifyPanel.CalculatedHash != MS.uploadedFileChecksum;
            if (isCalculatedHash) {
                loadFile(vp.FullFileName);
            }
        }

        void OnCalculationFailed(HashAlgorithms worker) {
            // Worker events arrive from the background calculation, so UI work is marshalled to
            // the dispatcher. A replaced worker's event is dropped while a newer one runs.
            Utils.execInDispatcher(() => {
                // A foreign worker's event is dropped only while another calculation is active.
                // For example, if worker A is replaced by B and B is still running, A's late event
                // returns here, but once B finishes, an event from A would still be handled.
                if (worker != hashWorker && HasActiveCalculation)
                    return;
                MsgBox.showModal(
                    String.Format(MS.errCorruptedFile, worker.FilePath),
                    MS.toolName,
                    image: MsgBoxImage.Warning
                );
                
                CEP.log(CEP.ACTION_STOP, new CEPDictionary {
                    {"FailedToCalculate", worker.FilePath}
                }, new CEPDictionary {
                    {"Algorithm", worker.Checksum}
                });

                // The panel's old result is cleared so the failed file shows no stale hash.
                verifyPanel.clearOldResult();
                HasActiveCalculation = false;
            });
        }

        void OnCalculationCompleted(HashAlgorithms worker) {
            Utils.execInDispatcher(() => {
                if (worker != hashWorker && HasActiveCalculation)
                    return;
                // Shows the finished worker's result, which is not necessarily the file the panel
                // was last prepared for.
                verifyPanel.setResult(worker.Result);
                
                CEP.log(CEP.ACTION_STOP, new CEPDictionary {
                    {"Calculated", worker.FilePath}
                }, new CEPDictionary {
                    {"Algorithm", worker.Checksum}
                });
                HasActiveCalculation = false;
            });
        }

        void OnCalculationCanceled() {
            Utils.execInDispatcher(() => {
                // Only a replaced worker (or one stopped by closing) is cancelled, so while a
                // calculation is active the cancel is a replaced worker's.
                if (HasActiveCalculation)
                    return;
                // Hides the progress indicator and brings back the copy button.
                verifyPanel._progress.Visibility = Visibility.Hidden;
                verifyPanel._copyBtn.Visibility = Visibility.Visible;
                HasActiveCalculation = false;
            });
        }

        /// <summary>
        /// Ctrl+V with either Ctrl key pastes a file from the clipboard.
        /// </summary>
        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl)) {
                if (e.Key == System.Windows.Input.Key.V) {
                    doPaste();
                }
            }
        }

        /// <summary>
        /// Reads file paths from the clipboard and loads only a single non-directory path, the same
        /// rule as drag and drop.
        /// </summary>
        public void doPaste() {
            verifyPanel.dropFileCanvas.startDragAnimation();

            string[] files = (string[])Clipboard.GetData(DataFormats.FileDrop);
            if (files != null && files.Length == 1 && !Directory.Exists(files[0])) {
                verifyPanel.dropFileCanvas.stopDragAnimation();
                loadFile(files[0]);
            }
        }

        private bool checkDragType(IDataObject data) {
            return data.GetDataPresent(DataFormats.FileDrop);
        }

        /// <summary>
        /// While hashing, asks before closing. Yes cancels the worker and lets the window close,
        /// and No cancels the close.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            if (HasActiveCalculation) {
                MsgBoxResult mbResult = MsgBox.showModal(String.Format("{0} {1}",
                    MS.quitWarningLong.ReplaceParams(), MS.quitWarningShort),
                    MS.toolName, buttons: MsgBoxButton.YesNo, image: MsgBoxImage.Question
                );
                if (mbResult == MsgBoxResult.YES) {
                    hashWorker?.cancel();
                    return;
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Maximizing is undone at once, so the window stays in its normal state.
        /// </summary>
        private void ToolMainWindow_StateChanged(object sender, System.EventArgs e) {
            if (WindowState == WindowState.Maximized) {
                WindowState = WindowState.Normal;
            }
        }
    }
}
