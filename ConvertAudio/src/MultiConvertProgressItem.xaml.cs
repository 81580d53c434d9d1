/*
 * Shows one list entry for a batch of audio conversions, or a finished entry restored from
 * history. The batch constructor creates a timestamped output folder, attaches handlers to every
 * engine and starts parsing each file. A successful parse starts that engine's conversion.
 * Progress events refresh the percent, the size text and the time estimate. Each completed or
 * failed engine is marked ready, and when the ready count reaches the count of non-failed engines,
 * the files are moved into the folder, the entry switches to its completed look, Complete is
 * raised and a notification is shown. If every engine fails, the entry is marked invalid and
 * Complete is raised without moving anything.
 */
using ConvertCommon;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;
using System.Collections.Generic;
using ConvertAudio.Properties;

namespace ConvertAudio {
    public partial class MultiConvertProgressItem : UserControl, INotifyPropertyChanged, IConvertItem {
        /// <summary>
        /// Backing field for Percent, which notifies through INotifyPropertyChanged instead of a
        /// dependency property.
        /// </summary>
        private int _percent;
        public static readonly DependencyProperty TotalFilesTitleProperty = DependencyProperty.Register(
            "TotalFilesTitle", typeof(String), typeof(MultiConvertProgressItem));
        public static readonly DependencyProperty TimerProperty = DependencyProperty.Register(
            "TimerValue", typeof(String), typeof(MultiConvertProgressItem));
        public static readonly DependencyProperty SizeProgressProperty = DependencyProperty.Register(
            "SizeProgress", typeof(String), typeof(MultiConvertProgressItem));
        public static readonly DependencyProperty TotalFileProgressProperty = DependencyProperty.Register(
            "TotalFileProgress", typeof(String), typeof(MultiConvertProgressItem));
        public static readonly DependencyProperty IsCompleteProp = DependencyProperty.Register(
                    "IsComplete", typeof(bool),
                    typeof(MultiConvertProgressItem), new PropertyMetadata(false));

        public event Action<MultiConvertProgressItem> Complete;
        public event Action<IConvertItem> ContextMenuOpened;
        public event Action<IConvertItem> ActionButtonClick;

        public MultiConversionsInfo MultiConversionsInfo { get; set; }
        public String Id { get; set; }
        public bool IsInvalid { get; set; }
        public String FolderPath { get; private set; }

        public String TotalFilesTitle {
            get { return GetValue(TotalFilesTitleProperty) as String; }
            set { SetValue(TotalFilesTitleProperty, value); }
        }
        public String TimerValue {
            get { return GetValue(TimerProperty) as String; }
            set { SetValue(TimerProperty, value); }
        }
        public String SizeProgress {
            get { return GetValue(SizeProgressProperty) as String; }
            set { SetValue(SizeProgressProperty, value); }
        }
        public String TotalFileProgress {
            get { return GetValue(TotalFileProgressProperty) as String; }
            set { SetValue(TotalFileProgressProperty, value); }
        }
        public bool IsComplete {
            get { return (bool)GetValue(IsCompleteProp); }
            set { SetValue(IsCompleteProp, value); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChange(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public int Percent {
            get {
                return _percent;
            }
            set {
                _percent = value;
                NotifyPropertyChange("Percent");
            }
        }
        public ConvertItemTypes ItemType { get { return ConvertItemTypes.MultiProgress; } }

        /// <summary>
        /// Replaced in onParsingComplete each time an engine starts, so the estimate counts from
        /// the latest start.
        /// </summary>
        EstimateTime EstimateTime = new EstimateTime(DateTime.Now);
        /// <summary>
        /// Batch constructor. The list must not be empty, because the first file's folder is the
        /// base when the location is SameAsSource.
        /// </summary>
        public MultiConvertProgressItem(List<ConvertCommon.ConvertEngine> conversions) {
            InitializeComponent();
            Id = Guid.NewGuid().ToString();
            SizeProgress = ConvertCommon.Properties.Strings.calculatingText;
            this.MultiConversionsInfo = new MultiConversionsInfo(Id, conversions);
            // The title counts only engines that have not failed.
            TotalFilesTitle = String.Format(Properties.Strings.totalFilesTitle, this.MultiConversionsInfo.Conversions);
            // When the location is SameAsSource, the new folder sits beside the first file;
            // otherwise it goes in the global output folder.
            var dirName = Path.GetDirectoryName(conversions[0].VideoFile);
            if(App.Prefs.Location != KnownFolders.SameAsSource) {
                dirName = ConvertAudioPrefs.FolderPrefs.getFolderPath(FolderCheckAction.DisableChecks);
            }
            // The subfolder name comes from a format string filled with the current time;
            // CreateDirectory does nothing if the folder already exists.
            FolderPath = Path.Combine(dirName,
               Utils.defaultFormatDateTime(Properties.Strings.filePathConvertedAudioFiles, DateTime.Now));
            Directory.CreateDirectory(FolderPath);

            thumbnail.Source = Utils.extractIcon(FolderPath, true);
            // Handlers are attached before ParseVideoParams, so they are in place before any parse
            // result arrives.
            foreach (var convertItem in conversions) {
                convertItem.ParsingCompleted += onParsingComplete;
                convertItem.StateChanged += onStateChanged;
                convertItem.ConversionFailed += onConversionFailed;
                convertItem.ConversionProgress += onConversionProgress;
                convertItem.ConversionCompleted += onConversionCompleted;
                convertItem.ParseVideoParams(convertItem.VideoFile);
            }
        }

        /// <summary>
        /// Detaches the progress-related handlers from one engine; ParsingCompleted stays attached.
        /// </summary>
        private void deactivateEvents(ConvertEngine conversion) {
            conversion.StateChanged -= onStateChanged;
            conversion.ConversionFailed -= onConversionFailed;
            conversion.ConversionProgress -= onConversionProgress;
            conversion.ConversionCompleted -= onConversionCompleted;
        }

        private void onAllConversionsReady() {
            MultiConversionsInfo.FinalPath = FolderPath;
            // Only engines that are ready, not running and not failed are moved. The query is lazy
            // and runs when the loop starts.
            var convertedFiles = MultiConversionsInfo.conversions
                       .Where(x => x.IsReady && !x.IsRunning && !x.IsFailed)
                       .Select(x => { return x.DestVideoPath; });
            foreach (var filePath in convertedFiles) {
                try {
                    // File.Copy does not overwrite, so a name clash throws. The message box shows
                    // the error and the loop continues with the next file. The source is deleted
                    // only after a successful copy.
                    File.Copy(filePath, Path.Combine(FolderPath, Path.GetFileName(filePath)));
                    FileUtils.safeDelete(filePath);
                } catch (Exception ex) {
                    MsgBox.showModal(ex.Message, Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Error);
                }
            }
            // The "total files" text moves to the progress line, and the title becomes the folder
            // name.
            TotalFileProgress = TotalFilesTitle;
            SizeProgress = ConvertAudio.Properties.Strings.completeConversion;
            TotalFilesTitle = Path.GetFileName(MultiConversionsInfo.FinalPath);
            ToolTip = txtAudioName.Text;
            changeItemToCompleted();

            Complete?.Invoke(this);

            showNotification(new DirectoryInfo(MultiConversionsInfo.FinalPath).Name);
        }

        /// <summary>
        /// The failed engine is cancelled first. Example: 3 engines, all failed, ready 0: the entry
        /// becomes invalid and Complete fires with no folder move. With 3 engines, 1 failed and 2
        /// ready, the failure is handled as a completion: Conversions is 2 and Ready is 2, so the
        /// batch finishes.
        /// </summary>
        private void onConversionFailed(ConvertEngine conversion, ConvertEngine.ConversionState newState) {
            conversion.Cancel();
            if (MultiConversionsInfo.TotalConversions == MultiConversionsInfo.FailedConversions
                && MultiConversionsInfo.ReadyConversions == 0) {
                this.IsInvalid = true;
                Complete?.Invoke(this);
                return;
            }
            onConversionCompleted(conversion);
        }

        /// <summary>
        /// Restores a finished entry from history. No engines are attached and MultiConversionsInfo
        /// stays unset. The Open menu items appear only for valid entries; invalid ones get red
        /// text.
        /// </summary>
        public MultiConvertProgressItem(ConversionFile conversionFile) {
            InitializeComponent();
            TotalFilesTitle = conversionFile.AudioName;
            FolderPath = conversionFile.AudioPath;
            IsInvalid = conversionFile.IsInvalid;
            thumbnail.Source = Utils.extractIcon(FolderPath, true);
            if (conversionFile.IsInvalid) {
                txtAudioName.Foreground = Brushes.Red;
            } else {
                menuOpen.Visibility = Visibility.Visible;
                menuShowItemExplorer.Visibility = Visibility.Visible;
            }
            changeItemToCompleted();
        }

        /// <summary>
        /// Both states refresh the same size text, title, file count and tooltip.
        /// </summary>
        private void onStateChanged(ConvertEngine conversion, ConvertEngine.ConversionState newState) {
            switch (newState) {
                case ConvertEngine.ConversionState.ConversionComplete:
                    SizeProgress = getSizeProgressText();
                    TotalFilesTitle = String.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                    TotalFileProgress = String.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
                    ToolTip = txtAudioName.Text;
                    break;
                case ConvertEngine.ConversionState.ParsingComplete:
                    SizeProgress = getSizeProgressText();
                    TotalFilesTitle = String.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                    TotalFileProgress = String.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
                    ToolTip = txtAudioName.Text;
                    break;
            }
        }


        /// <summary>
        /// A value of zero or less shows the "calculating" text instead of a size estimate and
        /// refreshes the counts.
        /// </summary>
        private void onConversionProgress(ConvertEngine cve, int progressValue, long Size) {
            EstimateTime?.Stop();
            setProgress();
            if (progressValue > 0) {
                EstimateTime.setEstimate(progressValue);
                SizeProgress = getSizeProgressText();
            } else {
                SizeProgress = ConvertCommon.Properties.Strings.calculatingText;
                TotalFilesTitle = String.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                TotalFileProgress = String.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
            }
        }

        /// <summary>
        /// IsIndeterminate reads Percent before it is updated, so the bar leaves indeterminate mode
        /// on the update after the first nonzero percent. Example: 3 ready of 4 gives (100.0 * 3) /
        /// 4 = 75.
        /// </summary>
        private void setProgress() {
            progressBar.IsIndeterminate = Percent == 0;
            Percent = (int)((100.0 * MultiConversionsInfo.ReadyConversions) / MultiConversionsInfo.Conversions);
        }

        /// <summary>
        /// Totals add up every engine, failed ones included. The regex strips tabs and line breaks
        /// so the text stays on one line. With no bytes counted yet, it shows the "calculating"
        /// text.
        /// </summary>
        private String getSizeProgressText() {
            if (MultiConversionsInfo.TotalCurrentSize > 0) {
                return Regex.Replace(string.Format(Properties.Strings.sizeProgress,
                    Utils.getSizeString(MultiConversionsInfo.TotalCurrentSize),
                    Utils.getSizeString(MultiConversionsInfo.TotalSize), EstimateTime.getTimeLeft()), @"\t|\n|\r", "");
            }
            return ConvertCommon.Properties.Strings.calculatingText;
        }

        private void onParsingComplete(ConvertEngine conversion, ConvertEngine.ConversionState newState) {
            if (newState != ConvertEngine.ConversionState.Parsed)
                return; // a failed probe is reported through ConversionFailed
            TotalFileProgress = ConvertCommon.Properties.Strings.parsed;
            KnownFolders knownFolder = App.Prefs.Location;
            // The output container follows the file's extension, not the Container preference.
            AudioOutputContainer outputContainer = conversion.AudioContainerFromExt;
            string dirPath = ConvertAudioPrefs.FolderPrefs.getFolderPath(FolderCheckAction.DisableChecks);
            // Each engine starts as soon as its own parse succeeds, using the current location and
            // the global folder path.
            conversion.Start(new ConvertAudioPrefParams(knownFolder, outputContainer, dirPath));
            EstimateTime = new EstimateTime(DateTime.Now);
            SizeProgress = EstimateTime.getTimeLeft();
            updateProgressPanel(conversion, newState);
        }

        /// <summary>
        /// Completed and failed engines both pass through here. The engine that brings the ready
        /// count up to the non-failed count triggers the batch finish.
        /// </summary>
        private void onConversionCompleted(ConvertEngine conversion) {
            conversion.IsReady = true;
            if (this.MultiConversionsInfo.ReadyConversions == this.MultiConversionsInfo.Conversions) {
                // Remove events for this conversions
                deactivateEvents(conversion);
                onAllConversionsReady();
            } else {
                updateProgressPanel(conversion, ConvertEngine.ConversionState.ParsingComplete);
            }
        }

        private void hideProgress() {
            progressBar.Visibility = Visibility.Hidden;
        }

        private void changeItemToCompleted() {
            hideProgress();
            SizeProgress = ConvertAudio.Properties.Strings.completeConversion;
            Grid.SetRow(txtAudioName, 0);
            Grid.SetRow(sizeProgress, 1);
            thumbnail.Visibility = Visibility.Visible;
            subProgressText.Visibility = Visibility.Hidden;
            IsComplete = true;
        }

        /// <summary>
        /// Runs on the dispatcher because it sets dependency properties.
        /// </summary>
        private void updateProgressPanel(ConvertEngine conversion, ConvertEngine.ConversionState newState) {
            Utils.execInDispatcher(() => {
                SizeProgress = getSizeProgressText();
                TotalFilesTitle = String.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                TotalFileProgress = String.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions, EstimateTime.getTimeLeft());
            });
        }

        private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e) {
            // Does nothing if the folder has since been removed.
            if (System.IO.Directory.Exists(FolderPath)) {
                Utils.showFileInExplorer(FolderPath);
            }
        }

        private void menuOpen_Click(object sender, RoutedEventArgs e) {
            if (System.IO.Directory.Exists(FolderPath)) {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo(FolderPath);
                // With shell execution the folder path opens in its default handler. The process
                // object is disposed right after start, without waiting.
                startInfo.UseShellExecute = true;
                process.StartInfo = startInfo;
                process.Start();
                process.Dispose();
            }
        }

        /// <summary>
        /// Passes the entry itself to listeners so they can act on it.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e) {
            ContextMenuOpened?.Invoke(this);
        }

        /// <summary>
        /// With an error, only the title and text are set. Otherwise the buttons act on FinalPath.
        /// With iTunes, the entry executable is relaunched with the flag and then the path in quotes.
        /// </summary>
        public void showNotification(String text = null, Exception error = null, bool iTunes = false) {
            Notification notification = new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico");

            // On error only the title and text are set; buttons and actions stay unset.
            if (error != null) {
                notification.Title = Strings.errFailed;
                notification.InformativeText = text;
            } else {
                // title
                notification.Title = Strings.completeConversion;
                notification.Argument = MultiConversionsInfo.FinalPath;
                notification.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
                notification.OtherButtonTitle = ConvertCommon.Properties.Strings.close;
                notification.Subtitle = text;
                if (iTunes) {
                    notification.InformativeText = ConvertCommon.Properties.Strings.notifyTextiTunes;
                    notification.ButtonAction = new ExecuteAction(
                      Path.GetFileName(Assembly.GetEntryAssembly().Location),
                      "--notification-action \"" + MultiConversionsInfo.FinalPath + "\"");

                    notification.ToastAction = new ExecuteAction(
                        Path.GetFileName(Assembly.GetEntryAssembly().Location),
                        "--notification-toast \"" + MultiConversionsInfo.FinalPath + "\"");

                } else {
                    notification.InformativeText = ConvertCommon.Properties.Strings.notifyText;
                    notification.ToastAction = new OpenInFolderAction(MultiConversionsInfo.FinalPath);
                    notification.ButtonAction = new OpenFileAction(MultiConversionsInfo.FinalPath);
                }
            }
            notification.show();
        }

        /// <summary>
        /// Empties the list that MultiConversionsInfo reads, so every count and total drops to
        /// zero.
        /// </summary>
        public void clearAllConversions() {
            MultiConversionsInfo.conversions.Clear();
        }

        /// <summary>
        /// Forwards the click with the entry itself as the argument.
        /// </summary>
        private void onActionBtnClick(object sender, RoutedEventArgs e) =>
    this.ActionButtonClick?.Invoke(this);
    }
}
