/*
 * Holds the panel where the user adds image files (by drag and drop, paste or a folder dialog),
 * sees them listed, picks a target width and height or a target file size, and starts a resize.
 * Loading happens in a fixed chain. LoadAllFiles expands the input into _allFiles on a pool thread
 * and raises FilesLoaded. LoadImages then runs a LoadImage worker that adds one row per valid
 * image. When that finishes, a LoadSize worker computes sizes, and its completion shows the totals
 * and clears _allFiles. Setting changes restart a Recalculation worker, and the resize button runs
 * a Resize worker whose callbacks reset the panel and show a notification. The static imageCount
 * and _wasResized, the label flags read by the LoadingDots timer, and the
 * _changingWidth/_changingHeight guards are shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ResizeImages.Properties;
using ResizeImages.UserControls;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using OpenInFolderAction = ToolboxCommon.Notifications.OpenInFolderAction;

namespace ResizeImages
{
	public partial class DropPanel : UserControl, INotifyPropertyChanged
	{	
		/// <summary>
		/// Registered with a default of -1; the constructor sets it to 30000.
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(long),typeof(DropPanel), new UIPropertyMetadata(-1L));
		/// <summary>
		/// Static, so it is shared by every DropPanel. It is incremented for each row added and
		/// decremented when a row is removed, and reset to 0 after a resize ends, fails or is
		/// cancelled, and whenever the resize parameters are cleared.
		/// </summary>
		private static int imageCount = 0;
		/// <summary>
		/// Static because showNotification and determineNotificationMsg are static.
		/// SetNewSizesOfBitmaps sets it to true when either box held a non-zero number.
		/// </summary>
		private static bool _wasResized = false;

		/// <summary>
		/// Each worker is replaced with a new instance on every run. ForceClose and _resize_Click
		/// cancel whichever ones exist.
		/// </summary>
		private LoadImage _loadImageWorker = null;
		private LoadSize _loadSizeWorker = null;
		private Recalculation _recalculationWorker = null;
		public Resize _resizeWorker;

		private LoadingDots _loadingDots;

		/// <summary>
		/// Only a checked file-size radio selects FileSize; unchecked or null both give ImageSize.
		/// </summary>
		public ResizingMode resizingMode => radioFileSize.IsChecked == true ? ResizingMode.FileSize : ResizingMode.ImageSize;

		public event Action NewFilesAdded;
		public event Action ReturnedToDropPanel;
		public event Action ShowProgress;
		/// <summary>
		/// Set as soon as files are dropped, pasted or chosen, so HasChildren reports content
		/// before any row exists. Cleared once the images have loaded.
		/// </summary>
		private bool _filesDropped = false;
		/// <summary>
		/// Once set by ForceClose, the resize worker's completed and cancelled callbacks return
		/// without touching the UI.
		/// </summary>
		private bool _forceClose = false;

		public event Action FilesLoaded;

		/// <summary>
		/// One icon per extension, taken from the first file that has it. Keys are the extensions
		/// exactly as Path.GetExtension returns them, so ".JPG" and ".jpg" are cached separately.
		/// </summary>
		private Dictionary<string, ImageSource> _cachedFileExtIcons = new Dictionary<string, ImageSource>();

		public long MaxValue
		{
			get { return (long)GetValue(MaxValueProperty); }

			set {SetValue(MaxValueProperty, value);}
		}

		public static readonly DependencyProperty TotalSizeProperty = DependencyProperty.Register("TotalSize", typeof(long), typeof(SingleImageItem), new UIPropertyMetadata(0L));

		public long TotalSize
		{
			get { return (long)GetValue(TotalSizeProperty); }
			set { SetValue(TotalSizeProperty, value); }
		}

		/// <summary>
		/// The field is named ProgressProperty, but the registered property name is "PercentValue".
		/// </summary>
		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("PercentValue", typeof(string), typeof(DropPanel), new UIPropertyMetadata(string.Empty));

		public string PercentValue
		{
			get { return (string)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChange(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private int percent;
		public int Percent
		{
			get { return percent; }
			set
			{
				// The change notification is raised under the name "PercentValue", not "Percent".
				percent = value;
				this.NotifyPropertyChange("PercentValue");
			}
		}

		/// <summary>
		/// Returns null when ResizeEngine already has the path marked as shown, so dropping the
		/// same file twice yields one row. Otherwise it marks the path and builds the row. The row
		/// is stored as its own remove button's CommandParameter so CloseFile_Click can tell which
		/// row was clicked.
		/// </summary>
		public SingleImageItem GetSingleItemPanel(string file)
		{

			if (ResizeEngine.ImageAlreadyInUI(file))
			{
				return null;
			}

			ResizeEngine.MarkImageInUI(file);

			var icon = RetrieveCachedFileIcon(file);

			var si = new SingleImageItem(file, icon);
			si.removeFileBtn.CommandParameter = si;
			si.removeFileBtn.Click += CloseFile_Click;
			si.ItemPath = file;

			return si;
		}

		List<string> _allFiles = new List<string>();

		public DropPanel()
		{
			// The LoadingDots timer has to exist before anything can start it, so it is created
			// right after the XAML loads. Subscribing to FilesLoaded is what connects LoadAllFiles
			// to LoadImages.
			InitializeComponent();

			StartNewTimerInstance();

			lblImgCount.Text = ToolboxCommon.Pluralize.Format("imgCountDesc", imageCount);
			lblSizeDiff.Text = string.Format(Strings.sizeDesc, string.Format(Strings.sizeDiffDesc, 0, ToolboxCommon.Properties.Strings.kilobytes, 0, ToolboxCommon.Properties.Strings.kilobytes));

			LoadAspectRatioButton(_btnAspectRatio);

			MaxValue = 30000;

			_txtSize.Height = 32;

			FilesLoaded += DropPanel_OnFilesLoaded;
			WidthOrHeightChanged += DropPanel_OnWidthOrHeightChanged;
			PercentValue = string.Format(Strings.processingMsg, 0);

			_resize.IsEnabled = false;
			chkKeepImageMetadata.IsChecked = App.Prefs.KeepImageMetadata;
		}

		private void CheckIfMaxValueReached(TextBox txtBox, int maxValue)
		{
			long number;
			// A text that cannot be parsed leaves number at 0.
			long.TryParse(txtBox.Text, out number);
			if (number != -1 && number > maxValue)
				txtBox.Text = txtBox.ToString();
		}

		/// <summary>
		/// Extracts the icon only the first time an extension is seen; later files with the same
		/// extension reuse the cached icon.
		/// </summary>
		private ImageSource RetrieveCachedFileIcon(string filename)
		{
			var ext = Path.GetExtension(filename);
			if (!_cachedFileExtIcons.ContainsKey(ext))
			{
				_cachedFileExtIcons.Add(ext, Utils.extractIcon(filename, true));
			}

			return _cachedFileExtIcons[ext];
		}

		/// <summary>
		/// These flags choose which labels timerTick animates. _changeCounter stays true while rows
		/// are being added, and becomes false once loading completes and during recalculation, so
		/// that only the size label shows the dots then.
		/// </summary>
		bool _changeCounter = true;
		bool _changeSizeDiff = true;

		/// <summary>
		/// Called by LoadingDots with the current dots string, which is appended to the
		/// "calculating" text of each label whose flag is set.
		/// </summary>
		private void timerTick(string dots)
		{
			if (_changeSizeDiff)
				lblSizeDiff.Text = string.Format(Strings.sizeDesc, (Strings.txtCalculatingSize + dots));

			if (_changeCounter)
				lblImgCount.Text = string.Format(ToolboxCommon.Pluralize.Format("imgCountDesc", imageCount), (Strings.txtCalculatingSize + dots));
		}

		/// <summary>
		/// Each text handler clears its own guard flag after raising the event. This clears the
		/// other box's flag, then replaces any running recalculation with one that uses the new
		/// values.
		/// </summary>
		void DropPanel_OnWidthOrHeightChanged(bool isWidth)
		{
			if (!isWidth)
				_changingWidth = false;
			else
				_changingHeight = false;

			_recalculationWorker?.Cancel();
			SetNewSizesOfBitmaps();
		}

		/// <summary>
		/// Posted to the dispatcher because it is called from worker callbacks. Each total above
		/// 1000 is divided by 1000 and labelled in megabytes. For example, a total of 2500 is shown
		/// as 2500/1000 with the megabytes unit, while 800 stays 800 in kilobytes.
		/// </summary>
		public void UpdateTotalSizes()
		{
			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					_loadingDots.stop();
					var actualSize = ResizeEngine.GetTotalBitmapsSize();
					var resizeSize = ResizeEngine.GetTotalNewBitmapSize();
					lblSizeDiff.Text = string.Format(
						Strings.sizeDiffDesc, resizeSize > 1000 ? resizeSize / 1000 : resizeSize,
						resizeSize > 1000 ? ToolboxCommon.Properties.Strings.megabytes : ToolboxCommon.Properties.Strings.kilobytes,
						actualSize > 1000 ? actualSize / 1000 : actualSize,
						actualSize > 1000 ? ToolboxCommon.Properties.Strings.megabytes : ToolboxCommon.Properties.Strings.kilobytes);

				}));
		}

		/// <summary>
		/// Raised from the pool thread in LoadAllFiles. Only the control changes are posted to the
		/// dispatcher; the dots and LoadImages are started on the calling thread.
		/// </summary>
		private void DropPanel_OnFilesLoaded()
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				_filesDropped = true;
				_resize.IsEnabled = false;
				EnableDisableControls(false);
			}));
			
			_loadingDots.start();
			LoadImages();
		}

		private void StartNewTimerInstance()
		{
			_loadingDots = new LoadingDots();
			_loadingDots.OnTimerTicked += timerTick;
		}

		void _loadImageWorker_OnAllImagesLoadCompleted()
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
				() =>
				{
					// When every loaded bitmap is invalid (InvalidCount equals Count and is
					// non-zero), only the short error notification is shown and the resize button
					// stays disabled.
					if (InputBitmaps.InvalidCount > 0 && InputBitmaps.Count == InputBitmaps.InvalidCount)
					{
						showNotification(false);
					}
					else
					{
						_filesDropped = false;
						_resize.IsEnabled = true;
						_changeCounter = false;
						_changeSizeDiff = true;
						lblImgCount.Text = ToolboxCommon.Pluralize.Format("imgCountDesc", imageCount);

						// Size loading needs the current format, mode, metadata choice and target
						// size, so it starts only after all images have loaded.
						_loadSizeWorker = new LoadSize(App.Prefs.ImgFormat, determineLoadTypeOnLoad(), resizingMode, App.Prefs.KeepImageMetadata, GetSizeInKB());
						_loadSizeWorker.LoadSizeCompletedCallback += _loadSizeWorker_AllSizesLoadedCompleted;
						_loadSizeWorker.Start();

						if (filesList.Items.Count > 0)
						{
							// Selecting the last row, scrolling to it and then clearing the
							// selection brings the newest rows into view without leaving any row
							// highlighted.
							filesList.SelectedIndex = filesList.Items.Count - 1;
							filesList.ScrollIntoView(filesList.SelectedItem);
							filesList.SelectedIndex = -1;

							CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
						}

					}
				}));
		}


		void _loadSizeWorker_AllSizesLoadedCompleted()
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				// The dots are restarted here because UpdateTotalSizes stops them once the totals
				// are written.
				_loadingDots.start();
				filesList.Visibility = Visibility.Visible;
				EnableDisableControls(true);
				UpdateTotalSizes();

				// Emptied so the next drop or paste starts from an empty list.
				_allFiles.Clear();
			}));
		}

		public void LoadImages()
		{
			// A new worker is built over the current _allFiles. It reports each image through
			// OnImageLoaded and the end of the batch through OnAllImagesLoadCompleted.
			_loadImageWorker = new LoadImage(_allFiles);

			_loadImageWorker.OnImageLoaded += _loadImageWorker_OnImageLoaded;
			_loadImageWorker.OnAllImagesLoadCompleted += _loadImageWorker_OnAllImagesLoadCompleted;
			_loadImageWorker.Start();
		}
		
		private LoadType determineLoadTypeOnLoad()
		{
			// Any target format other than Original loads the images for the new format.
			return App.Prefs.ImgFormat != ResizeImageFormat.Original ? LoadType.LoadWithNewFormat : LoadType.LoadWithOriginal;
		}

		void _loadImageWorker_OnImageLoaded(string itemPath, InputBitmap inputBitmap)
		{
			// Null or invalid bitmaps get no row and are not counted.
			if (inputBitmap == null || !inputBitmap.IsValid)
				return;

			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				filesList.Visibility = Visibility.Visible;
				var si = GetSingleItemPanel(itemPath);

				if (si == null)
					return;

				filesList.Items.Add(si);
				imageCount++;
				_changeSizeDiff = _changeCounter = true;

				// NewFilesAdded fires only for the first row of a batch, when the list goes from
				// empty to one item.
				if (NewFilesAdded != null && filesList.Items.Count == 1)
				{
					NewFilesAdded();
				}

				// The running count is passed as fileCount, so while the first image is the only
				// one, its width and height fill the boxes.
				ReCalculateResizeParameters(inputBitmap, imageCount);
			}));
		}

		internal void ForceClose()
		{
			// The flag is set before the cancels so that any completion callback the cancelled
			// resize worker raises returns early.
			_forceClose = true;
            _loadImageWorker?.Cancel();
			_loadSizeWorker?.Cancel();
			_recalculationWorker?.Cancel();
			_resizeWorker?.Cancel();
		}

		/// <summary>
		/// Hides the progress grid, shows the resize button again, and raises ShowProgress.
		/// </summary>
		private void FinalizeProgress()
		{
			_progressResizeGrid.Visibility = Visibility.Collapsed;
			_resize.Visibility = Visibility.Visible;

			if (ShowProgress != null)
				ShowProgress.Invoke();
		}

		/// <summary>
		/// Returns to the drop view, notifies unless the run was cancelled, opens the first file of
		/// the converted folder in Explorer, and resets the list and the counter.
		/// </summary>
		private void ResizeEngine_OnConversionCompleted(RunWorkerCompletedEventArgs result, bool cancelled)
		{
			IsResizeInProgress = false;

			showDropPanel();

			if (ReturnedToDropPanel != null)
				ReturnedToDropPanel();

			if (!cancelled)
				showNotification(true, imageCount);

			var convertedImagesFolder = new DirectoryInfo(ResizeEngine.GetConvertedImagesFolder());
			Utils.showFileInExplorer(convertedImagesFolder.EnumerateFiles().Select(f => f.FullName).FirstOrDefault());

			FinalizeProgress();

			filesList.Items.Clear();
			imageCount = 0;
		}
		
		/// <summary>
		/// Refreshes only the size label, not the counter, after removing the bitmap. An empty list
		/// returns to the drop view.
		/// </summary>
		private void Si_OnImageClosed(SingleImageItem si)
		{
			_changeSizeDiff = true;
			_changeCounter = false;

			ResizeEngine.RemoveInputBitmap(si.ItemPath);

			UpdateTotalSizes();

			if (filesList.Items.Count == 0)
			{ 
				showDropPanel();
				ReturnedToDropPanel();
			}
		}

		/// <summary>
		/// When the last row goes, ClearResizeParameters already sets imageCount to 0, so the early
		/// return skips the decrement below. With one row left, that image's size refills the
		/// boxes. Otherwise the counter drops by one; for example, removing one of three rows shows
		/// 2.
		/// </summary>
		private void CloseFile_Click(object sender, RoutedEventArgs e)
		{
			Button b = (Button)sender;
			var si = (SingleImageItem)b.CommandParameter;
			filesList.Items.Remove(si);

			ResizeEngine.RemoveInputBitmap(si.ItemPath);

			if (filesList.Items.Count == 0)
			{
				filesList.Visibility = Visibility.Collapsed;
				dropFileCanvasGrid.Visibility = Visibility.Visible;

				ClearResizeParameters();
				showDropPanel();

				if (ReturnedToDropPanel != null)
					ReturnedToDropPanel();

				return;
			}
			else if (filesList.Items.Count == 1)
			{
				var item = filesList.Items[0] as SingleImageItem;
				if (item != null)
				{
					var inputBitmap = ResizeEngine.GetInputBitmap(item.ItemPath);
					ReCalculateResizeParameters(inputBitmap, 1);	
				}

			}

			lblImgCount.Text = ToolboxCommon.Pluralize.Format("imgCountDesc", imageCount = (imageCount - 1));
			CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
			UpdateTotalSizes();
		}

		private void clearAll_Click(object sender, RoutedEventArgs e)
		{
			showDropPanel();

			// Resetting the minimum size lets the hosting window shrink back to the drop view.
			this.MinWidth = 0;
			this.MinHeight = 0;

			if (ReturnedToDropPanel != null)
				ReturnedToDropPanel();
			
			filesList.Items.Clear();

			_loadingDots.stop();
			ResizeEngine.RemoveAllInputBitmaps();
			filesList.Visibility = Visibility.Collapsed;
			dropFileCanvasGrid.Visibility = Visibility.Visible;
			ClearResizeParameters();
		}
		
		/// <summary>
		/// Setting both guard flags makes both text-change handlers return while this method writes
		/// the boxes. That prevents an aspect-ratio round trip and stops WidthOrHeightChanged from
		/// starting a recalculation. The finally block always clears the flags, and errors are only
		/// logged.
		/// </summary>
		public void ReCalculateResizeParameters(InputBitmap inputBitmap, int fileCount)
		{
			try
			{
				_changingHeight = _changingWidth = true;
				
				// Only a single image fills the boxes, and a -1 from the engine leaves that box
				// unchanged. With several images, one filled box leaves a watermark on the empty
				// one; if both boxes are filled or both are empty, both are cleared.
				if (fileCount == 1 && ResizeEngine.BitmapCount() == 1)
				{
					int width, height;
					ResizeEngine.LoadWidthAndHeightFromImage(inputBitmap, out width, out height);

					if (width != -1) _txtWidth.Text = width.ToString();
					if (height != -1) _txtHeight.Text = height.ToString();
				}
				else if (!String.IsNullOrEmpty(_txtHeight.Text) && String.IsNullOrEmpty(_txtWidth.Text))
				{
					CustomProperties.SetWatermarkText(this._txtWidth, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
				}
				else if (!String.IsNullOrEmpty(_txtWidth.Text) && String.IsNullOrEmpty(_txtHeight.Text))
				{
					CustomProperties.SetWatermarkText(this._txtHeight, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
				}
				else
				{
					CustomProperties.SetWatermarkText(this._txtHeight, Strings.originalValues);
					_txtHeight.Text = _txtWidth.Text = string.Empty;
				}
			}
			catch (Exception ex)
			{
				Logging.PTLog("An error occurred when recalculating proportions - " + ex.Message);
			}
			finally
			{
				_changingHeight = _changingWidth = false;
			}
		}

		/// <summary>
		/// The boxes are written without the guard flags, so their TextChanged handlers run for
		/// these writes.
		/// </summary>
		private void ClearResizeParameters()
		{
			_txtHeight.Text = _txtWidth.Text = string.Empty;
			lblImgCount.Text = Pluralize.Format("imgCountDesc", imageCount = 0);
			lblSizeDiff.Text = string.Format(Strings.sizeDesc, string.Format(Strings.sizeDiffDesc, 0, ToolboxCommon.Properties.Strings.kilobytes, 0, ToolboxCommon.Properties.Strings.kilobytes)); 
		}

		/// <summary>
		/// Remembers the last folder chosen so the next dialog opens there. A cancelled dialog
		/// returns null and keeps the previous folder.
		/// </summary>
		static string _prevPath = null;
		internal static string chooseItem()
		{
			string chosenItem = Win32Api.browseForFolder(_prevPath, ToolboxCommon.Properties.Strings.selectionTitle, App.wnd);
			if (chosenItem != null)
				_prevPath = chosenItem;
			return chosenItem;
		}
	
		private void onAddImageClick(object sender, RoutedEventArgs e)
		{
			selectFileFromDlg();

			// LoadAllFiles returns at its await, so this runs before the new folder's rows exist.
			// The newly loaded rows are scrolled into view later by
			// _loadImageWorker_OnAllImagesLoadCompleted.
			filesList.SelectedIndex = filesList.Items.Count - 1;
			filesList.ScrollIntoView(filesList.SelectedItem);
		}

		void AddSingleItemsFromFolder(string folder)
		{
			// The folder is passed as a one-item array, and ExtractImagesFromFolderRecursively
			// expands it into image files.
			this.LoadAllFiles(null, new string[]{folder});
		}

		/// <summary>
		/// Returns whether a folder was chosen. A null or empty choice changes no state.
		/// </summary>
		bool selectFileFromDlg()
		{
			string chosenItem = chooseItem();
			if (!string.IsNullOrEmpty(chosenItem))
			{
				_filesDropped = true;
				AddSingleItemsFromFolder(chosenItem);
				return true;
			}
			return false;
		}

		void dropFileCanvasButtonClick()
		{
			selectFileFromDlg();
		}

		/// <summary>
		/// Collapses the list, settings, labels, footer and progress grid, leaving only the drop
		/// canvas.
		/// </summary>
		public void showDropPanel()
		{
			this.AllowDrop = true;

			dropFileCanvasGrid.Visibility = Visibility.Visible;
			dropFileCanvas.Visibility = Visibility.Visible;
			dropFileCanvasGrid.Visibility = Visibility.Visible;

			_progressResizeGrid.Visibility = Visibility.Collapsed; 
			filesList.Visibility = Visibility.Collapsed;

			_resizeOptionsGrid.Visibility = Visibility.Collapsed;

			FilesPanel.Visibility = Visibility.Collapsed;

			separatorResize.Visibility = Visibility.Collapsed;

			lblImgCount.Visibility = Visibility.Collapsed;

			lblSizeDiff.Visibility = Visibility.Collapsed;
			
			_resize.Visibility = Visibility.Collapsed;

			footerSeparator.Visibility = Visibility.Collapsed;
			footer.Visibility = Visibility.Collapsed;
		}
		
		/// <summary>
		/// The inverse of showDropPanel: the list and settings are shown, and the drop canvas and
		/// progress grid are hidden.
		/// </summary>
		public void showDropListAndSettings()
		{
			this.AllowDrop = true;
			
			filesList.Visibility = Visibility.Visible;

			_resizeOptionsGrid.Visibility = Visibility.Visible;

			FilesPanel.Visibility = Visibility.Visible;

			separatorResize.Visibility = Visibility.Visible;

			lblImgCount.Visibility = Visibility.Visible;

			lblSizeDiff.Visibility = Visibility.Visible;
			
			_resize.Visibility = Visibility.Visible;

			footerSeparator.Visibility = Visibility.Visible;
			footer.Visibility = Visibility.Visible;

			_progressResizeGrid.Visibility = Visibility.Collapsed;
			dropFileCanvasGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Overlays the progress grid in place of the resize button and leaves the list visible.
		/// </summary>
		public void showProgressPanel()
		{
			_progressResizeGrid.Visibility = Visibility.Visible;
			_resize.Visibility = Visibility.Collapsed;
		}

		internal void dropAction(object sender, DragEventArgs e)
		{
			// A false result means the drag held no file-drop data or reading it threw, so the
			// controls are re-enabled here. The drag animation is stopped in every case.
			if (!this.loadDroppedFiles(sender, e))
				EnableDisableControls(true);

			dropFileCanvas.stopDragAnimation();
		}

		public bool HasChildren()
		{
			return _filesDropped || filesList.Items.Count != 0;
		}

		private void image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			System.Diagnostics.Process.Start(Links.ElratixLogoUrl);
			e.Handled = true;
		}

		private void combobox_KeyDown(object sender, KeyEventArgs e)
		{
			var comboBox = sender as ComboBox;
			// Enter opens the drop-down so the list can be used from the keyboard.
			if (e.Key == Key.Return)
			{
				comboBox.IsDropDownOpen = true;
			}
		}

		public void SetNewSizesOfBitmaps() 
		{
			// Returns before the timer exists and when there are no bitmaps, though the dots are
			// started in between.
			if (_loadingDots == null)
				return;

			if (!_loadingDots.IsEnabled)
				_loadingDots.start();

			if (InputBitmaps.Count == 0)
				return;

			// Cancelling the previous worker means only the newest settings produce the final
			// totals.
			if (_recalculationWorker != null)
				_recalculationWorker.Cancel();

			_changeSizeDiff = true;
			_changeCounter = false;
			
			// Empty or non-numeric boxes parse as 0. For example, width "800" and an empty height
			// give width 800 and height 0, which makes _wasResized true.
			Int32.TryParse(_txtWidth.Text, out int width);
			Int32.TryParse(_txtHeight.Text, out int height);

			var imageFormat = App.Prefs.ImgFormat;
			var keepProportions = App.Prefs.PreserveProportions;

			// The constructor takes height before width.
			_recalculationWorker = new Recalculation(imageFormat, keepProportions,  height, width, GetSizeInKB(), App.Prefs.KeepImageMetadata, resizingMode);
			_recalculationWorker.OnRecalculatedImage += RecalcInputBitmap_OnRecalculatedImage;
			_recalculationWorker.OnRecalculationComplete += RecalcInputBitmap_OnRecalculationComplete;

			_recalculationWorker.Start();
			_wasResized = width != 0 || height != 0;
		}

		private void RecalcInputBitmap_OnRecalculatedImage()
		{
			_changeSizeDiff = true;
			_changeCounter = false;
		}


		/// <summary>
		/// Clears the reference so a later call does not cancel a finished worker, then stops the
		/// dots and shows the new totals.
		/// </summary>
		private void RecalcInputBitmap_OnRecalculationComplete()
		{
			_recalculationWorker = null;
			_loadingDots.stop();
			UpdateTotalSizes();
		}

		/// <summary>
		/// Toggles the preference, restyles the button, recalculates with the new setting, and then
		/// updates the watermark of whichever box is empty. A box next to a filled one shows the
		/// scale hint only while proportions are kept.
		/// </summary>
		private void AspectRatio_Click(object sender, RoutedEventArgs e)
		{
			App.Prefs.PreserveProportions = !App.Prefs.PreserveProportions;

			LoadAspectRatioButton(sender as Button);
			SetNewSizesOfBitmaps();

			if (String.IsNullOrEmpty(_txtWidth.Text))
			{
				if (String.IsNullOrEmpty(_txtHeight.Text))
					CustomProperties.SetWatermarkText(this._txtWidth, Strings.originalValues);
				else
					CustomProperties.SetWatermarkText(this._txtWidth, !App.Prefs.PreserveProportions? Strings.originalValues: Strings.scaleProp);
			}
			else
			{
				if (String.IsNullOrEmpty(_txtHeight.Text))
				{
					if (String.IsNullOrEmpty(_txtWidth.Text))
						CustomProperties.SetWatermarkText(this._txtHeight, Strings.originalValues);
					else
						CustomProperties.SetWatermarkText(this._txtHeight, !App.Prefs.PreserveProportions? Strings.originalValues: Strings.scaleProp);
				}
			}
		}

		/// <summary>
		/// When proportions are on, the button shows the lock icon on the theme's blue background.
		/// When off, it becomes transparent with a bottom border and no icon.
		/// </summary>
		private void LoadAspectRatioButton(Button b)
		{
			if (App.Prefs.PreserveProportions)
			{
				BitmapImage bi = new BitmapImage();
				bi.BeginInit();
				bi.UriSource = new Uri("pack://application:,,,/ResizeImages;component/Images/lock_icon.ico");
				b.Background = (Brush)Theme.Current.ButtonBlueNormalBackground;
				bi.EndInit();
				_lockImage.Source = bi;
			}
			else
			{
				b.Background = Brushes.Transparent;
				b.BorderBrush = (Brush)Theme.Current.ButtonMonochromeBottomBorder;
				_lockImage.Source = null;
			}
		}

		/// <summary>
		/// Returns true once the paths are handed to LoadAllFiles, even if none of them turn out to
		/// be images; in that case LoadAllFiles re-enables the controls itself.
		/// </summary>
		private bool loadDroppedFiles(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					var filepaths = (string[])e.Data.GetData(DataFormats.FileDrop);
					LoadAllFiles(sender, filepaths);
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// This is async void, so callers return at the await. The folder expansion and the
		/// FilesLoaded event both run on a pool thread.
		/// </summary>
		private async void LoadAllFiles(object sender, string[] initialFiles)
		{
			this.EnableDisableControls(false);

			await System.Threading.Tasks.Task.Run
			(
				() =>
				{
					_allFiles = ResizeHelper.ExtractImagesFromFolderRecursively(initialFiles.ToList());

					if (_allFiles.Count > 0)
					{
						if (FilesLoaded != null)
						{
							FilesLoaded();
						}
					}
					else
					{
						EnableDisableControls(true);
					}
				}
			);
		}

		/// <summary>
		/// Changes are posted to the dispatcher so this can be called from the pool thread in
		/// LoadAllFiles.
		/// </summary>
		private void EnableDisableControls(bool isEnabled)
		{
			this.Dispatcher.BeginInvoke(
				new Action(
				() =>
				{
					clearAllBtn.IsEnabled = isEnabled;
					_btnAspectRatio.IsEnabled = isEnabled;
				}));
		}

		public void DoPaste()
		{
			// Only file-drop clipboard data is used. A null array re-enables the controls and
			// stops.
			if (Clipboard.ContainsData(DataFormats.FileDrop))
			{
				var files = (String[])Clipboard.GetData(DataFormats.FileDrop);

				if (files == null)
				{
					this.EnableDisableControls(true);
					return;
				}
				
				_filesDropped = true;
				LoadAllFiles(null, files);
			}
		}

		private void numberBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var regex = new Regex("[^0-9]+");
			// Rejects any typed chunk that contains a non-digit, so "-" and "a" never reach the
			// box.
			e.Handled = regex.IsMatch(e.Text);
		}

		public bool IsResizeInProgress { get; private set; }

		private void _resize_Click(object sender, RoutedEventArgs e)
		{
			IsResizeInProgress = true;
			showProgressPanel();
            
            // Loading, sizing and recalculation are cancelled so none of them runs alongside the
            // resize.
            _loadImageWorker?.Cancel();
			_loadSizeWorker?.Cancel();
			_recalculationWorker?.Cancel();
		
			Utils.execInDispatcher(() =>
			{
				Int32.TryParse(_txtWidth.Text, out int width);
				Int32.TryParse(_txtHeight.Text, out int height);

				CEPDictionary dictionary = new CEPDictionary();
				dictionary.Add("ImageFormat", GetCEPFormatDescription());
				dictionary.Add("ImageCount", ResizeEngine.BitmapCount());
				dictionary.Add("TotalPreviousSize", ResizeEngine.GetTotalBitmapsSize());
				dictionary.Add("ResizeMode", resizingMode);
				CEP.log(CEP.ACTION_START, dictionary);

				// Set before the worker, which takes the run's folder when made: the output folder; null is next to the first source (SameAsSource).
				ResizeEngine.ConvertBaseFolder = App.FolderPrefs.getFolderPath(FolderCheckAction.CreateIfNeeded)
					?? Path.GetDirectoryName(filesList.Items.OfType<SingleImageItem>().First().ItemPath);
				_resizeWorker = new Resize(App.Prefs.PreserveProportions, App.Prefs.ImgFormat, width, height, App.Prefs.KeepImageMetadata, resizingMode, this.GetSizeInKB());

				_resizeWorker.OnConversionCancelled += _resizeWorker_OnConversionCancelled;
				_resizeWorker.OnConversionFailed += _resizeWorker_OnConversionFailed;
				_resizeWorker.ResizeCompleted += _resizeWorker_OnConversionCompleted;
				// Each progress report sets Percent, and the formatted message then goes into
				// PercentValue on the UI thread.
				_resizeWorker.ProgressChanged += p => Dispatcher.BeginInvoke(new Action(() => PercentValue = string.Format(Strings.processingMsg, Percent = p)));

				_resizeWorker.Start();

				ResizeEngine.ResetCurrentConvertFolder();
			});
		}

		/// <summary>
		/// For example, "5" gives 5 in KB mode and 5000 otherwise. Non-numeric text gives 0.
		/// </summary>
		private int GetSizeInKB()
		{
			Int32.TryParse(_txtSize.Text, out var sizeInKb);
			sizeInKb = App.Prefs.ResizeMeasurement == ResizeMeasure.KB ? sizeInKb : sizeInKb * 1000;
			return sizeInKb;
		}

		
		/// <summary>
		/// Passing no file count makes showNotification use the failure title and subtitle.
		/// </summary>
		private void _resizeWorker_OnConversionFailed()
		{

			Utils.execInDispatcher(() =>
			{
				IsResizeInProgress = false;
				showDropPanel();

				if (ReturnedToDropPanel != null)
					ReturnedToDropPanel();

				showNotification(true);

				FinalizeProgress();

				ResizeEngine.RemoveAllInputBitmaps();
				filesList.Items.Clear();
				imageCount = 0;
			});
		}
		
		private void _resizeWorker_OnConversionCompleted()
		{
			// After ForceClose the UI is not updated.
			if (_forceClose) return;

			Utils.execInDispatcher(() =>
			{
				IsResizeInProgress = false;
				showDropPanel();

				ReturnedToDropPanel?.Invoke();

				var convertedImagesFolder = new DirectoryInfo(ResizeEngine.GetConvertedImagesFolder());
				var firstConvertedImage = convertedImagesFolder.EnumerateFiles().FirstOrDefault();

				string pathToOpen = firstConvertedImage.FullName;

				// if only 1 file, don't open resized folder, but move the converted file into a non-duplicate file name
				// > this needs to be done because Explorer opens up to the folder where images were first opened.
				if (convertedImagesFolder.EnumerateFiles().Count() == 1)
				{
					// The run's folder was made in the output folder (or next to the source).
					var userFilesLocation = convertedImagesFolder.Parent.FullName;
					var filename = firstConvertedImage.Name;

					// For example, a run folder holding only "a.jpg" gets its file copied to the
					// folder above under a name that does not clash, and the run folder is then
					// deleted.
					pathToOpen = FileUtils.createNonDuplicatedFilename(userFilesLocation, filename);
					File.Copy(firstConvertedImage.FullName, pathToOpen, true);
					FileUtils.safeDelete(convertedImagesFolder.FullName, true, true);
				}

				showNotification(true, imageCount, pathToOpen);
				Utils.showFileInExplorer(pathToOpen);
				FinalizeProgress();

				ResizeEngine.RemoveAllInputBitmaps();
				filesList.Items.Clear();
				imageCount = 0;
			});
		}

		/// <summary>
		/// Returns to the drop view without a notification. It clears the rows but not the engine's
		/// input bitmaps.
		/// </summary>
		private void _resizeWorker_OnConversionCancelled()
		{
			if (_forceClose) return;

			Utils.execInDispatcher(() =>
			{
				IsResizeInProgress = false;
				showDropPanel();

				if (ReturnedToDropPanel != null)
					ReturnedToDropPanel();

				FinalizeProgress();

				filesList.Items.Clear();
				imageCount = 0;
			});
		}

		/// <summary>
		/// Every value not listed, including Original, is reported as "Original".
		/// </summary>
		public string GetCEPFormatDescription()
		{
			switch (App.Prefs.ImgFormat)
			{
				case ResizeImageFormat.PNG:
					return "PNG";
				case ResizeImageFormat.JPEG:
					return "JPG";
				case ResizeImageFormat.TIFF:
					return "TIFF";
				default:
					return "Original";
			}
			
		}

		/// <summary>
		/// Produces one of three notifications: only error text when fullNotif is false; a success
		/// message with an optional Show button when a file count is given; or a failure message
		/// when fileCount stays -1.
		/// </summary>
		public static void showNotification(bool fullNotif, int fileCount = -1, string resultPath = null)
		{
			var notif = new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico");

			if (fullNotif)
			{
				notif.OtherButtonTitle = ToolboxCommon.Properties.Strings.close;
				if (fileCount >= 0)
				{
					notif.Title = determineNotificationMsg(fileCount);
					notif.Subtitle = ToolboxCommon.Properties.Strings.showItemExplorer;

					// The result given (a single image copied out of the converted folder), else
					// getConvertedFile, which returns null for an empty folder or on an error, so the
					// Show button is only added when there is a file to open.
					string result = resultPath ?? getConvertedFile();
					if (result != null)
					{
						notif.ButtonAction = new OpenInFolderAction(result);
						notif.ActionButtonTitle = Strings.show;
					}
				}
				else
				{
					notif.Title = Strings.titleResizeFailed;
					notif.Subtitle = Strings.imagesFailedDesc;
				}
			}
			else
			{
				notif.InformativeText = Strings.errImageProcess;
			}

			notif.show();
		}

		/// <summary>
		/// For example, a typed width with a PNG target gives the converted-and-resized text, a
		/// typed width with Original gives the resized text, and no typed size gives the converted
		/// text.
		/// </summary>
		private static string determineNotificationMsg(int fileCount)
		{
			if (_wasResized && App.Prefs.ImgFormat != ResizeImageFormat.Original)
				return string.Format(Strings.convertedResizedNotif, fileCount);
			else if (_wasResized)
				return string.Format(Strings.resizedNotif, fileCount);
			else
				return string.Format(Strings.convertedNotif, fileCount);
		}

		static string getConvertedFile()
		{
			try
			{
				var convertedFolder = new DirectoryInfo(ResizeEngine.GetConvertedImagesFolder());
				var file = convertedFolder.EnumerateFiles().FirstOrDefault();
				return file?.FullName;
			}
			catch(Exception ex)
			{
				Logging.PTLog("Failed to get converted File: ", ex);
				return null;
			}
			
		}

		private void progressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Rebuilds the message from the current Percent value.
			PercentValue = string.Format(Strings.processingMsg, this.Percent);
		}

		private void closeConversionBtn_Click(object sender, RoutedEventArgs e)
		{
			// Cancels the running resize and resets the panel here, without waiting for the
			// worker's callbacks.
			IsResizeInProgress = false;
			_resizeWorker.Cancel();

			showDropPanel();

			if (ReturnedToDropPanel != null)
				ReturnedToDropPanel();
			
			FinalizeProgress();
			
			ResizeEngine.RemoveAllInputBitmaps();
			
			filesList.Items.Clear();
			imageCount = 0;
		}

		private void cmbImageFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The metadata option is checked before recalculating so the new sizes use the current
			// metadata choice.
			CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
			SetNewSizesOfBitmaps();
		}

		/// <summary>
		/// Original always allows metadata. Any other format allows it only when every listed file
		/// already has that format, so converting a mix of JPEG and PNG files to JPEG returns
		/// false. An empty list returns true.
		/// </summary>
		internal bool canUseMetadata(ResizeImageFormat fileFormat)
		{
			if (fileFormat == ResizeImageFormat.Original)
				return true;

			var otherFormatItem = filesList.Items.OfType<SingleImageItem>().FirstOrDefault(si => ResizeEngine.getImageFormatFromFilename(si.ItemPath) != fileFormat);
			return otherFormatItem == null;
		}
		
		private void checkbox_KeyDown(object sender, KeyEventArgs e)
		{
			var checkBox = sender as CheckBox;
			if (e.Key == Key.Return || e.Key == Key.Space)
			{
				// Enter or Space toggles the box; a null state stays null.
				checkBox.IsChecked = !checkBox.IsChecked;
			}

		}

		private void radioImageSize_Checked(object sender, RoutedEventArgs e)
		{
			// Skips events raised before the control has loaded.
			if (!IsLoaded) return;

			_imageSizePanel.Visibility = Visibility.Visible;
			_fileSizePanel.Visibility = Visibility.Collapsed;
			SetNewSizesOfBitmaps();
		}

		private void radioFileSize_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsLoaded) return;

			_imageSizePanel.Visibility = Visibility.Collapsed;
			_fileSizePanel.Visibility = Visibility.Visible;
			// File-size mode recalculates only when a positive size has been entered.
			recalculateSizes();
		}

		private void cmbResizeMeasure_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			recalculateSizes();
		}

		private void recalculateSizes()
		{
			// For example, "" or "0" causes no recalculation.
			Int32.TryParse(_txtSize.Text, out int sizeInKb);
			if (sizeInKb > 0)
				this.SetNewSizesOfBitmaps();
	}

		public void CheckIfMetaDataOptionShouldShow(ResizeImageFormat fileFormat)
		{ 
			if (chkKeepImageMetadata != null)
			{ 
				// When disabled, the box is unchecked but the saved preference is kept, because
				// chkKeepImageMetadataCheckedChanged ignores changes while the box is disabled.
				// When re-enabled, the box shows the saved preference again.
				chkKeepImageMetadata.IsEnabled = canUseMetadata(fileFormat);
				if (!chkKeepImageMetadata.IsEnabled)
				{
					chkKeepImageMetadata.IsChecked = false;
				}
				else
					chkKeepImageMetadata.IsChecked = App.Prefs.KeepImageMetadata;
			}
		}

		private void chkKeepImageMetadataCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (chkKeepImageMetadata.IsEnabled)
				App.Prefs.KeepImageMetadata = chkKeepImageMetadata.IsChecked == true;
		}

		/// <summary>
		/// Each flag marks that one box is writing the other, so the other box's handler returns
		/// instead of writing back.
		/// </summary>
		private bool _changingWidth = false;
		private bool _changingHeight = false;

		/// <summary>
		/// With proportions on and exactly one row, the height is computed from the new width.
		/// Writing it fires _txtHeight_TextChanged, which returns because _changingWidth is set.
		/// With several rows, the height is cleared and its watermark shows the scale hint. Either
		/// way, WidthOrHeightChanged(true) then starts a recalculation.
		/// </summary>
		private void _txtWidth_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_changingHeight)
				return;

			if (App.Prefs.PreserveProportions)
			{
				_changingWidth = true;

				if (filesList.Items.Count == 1)
				{
					var item = (filesList.Items[0]) as SingleImageItem;
                    item.Style = (Style)FindResource("ListItemStyle");
					int newWidth = 0;
					// Pasted text that is not a width (letters, or past int's range) clears both
					// boxes like empty text.
					if (Int32.TryParse(_txtWidth.Text, out newWidth))
					{

						int newHeight = ResizeEngine.CalculateAspectRatioWidthHeight(item.ItemPath, newWidth, 0);
						_txtHeight.Text = newHeight.ToString();
					}
					else
					{
						_txtHeight.Text = _txtWidth.Text = string.Empty;
					}
				}
				else
				{
					_txtHeight.Text = string.Empty;
					if (String.IsNullOrEmpty(_txtWidth.Text))
						CustomProperties.SetWatermarkText(this._txtHeight, Strings.originalValues);
					else
						CustomProperties.SetWatermarkText(this._txtHeight, Strings.scaleProp);
				}
			}

			if (WidthOrHeightChanged != null)
			{
				WidthOrHeightChanged(true);
			}

			_changingWidth = false;
		}

		/// <summary>
		/// Raised by both box handlers with true for width and false for height. The constructor
		/// connects it to DropPanel_OnWidthOrHeightChanged.
		/// </summary>
		private event Action<bool> WidthOrHeightChanged;

		/// <summary>
		/// Mirrors _txtWidth_TextChanged: with one row, the width is computed from the new height;
		/// with several rows, the width is cleared and its watermark shows the scale hint. A height
		/// that cannot be parsed empties both boxes.
		/// </summary>
		private void _txtHeight_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_changingWidth)
				return;

			if (App.Prefs.PreserveProportions)
			{
				_changingHeight = true;

				if (filesList.Items.Count == 1)
				{
					var item = (filesList.Items[0]) as SingleImageItem;
					int newHeight = 0;
					if (Int32.TryParse(_txtHeight.Text, out newHeight))
					{

						int newWidth = ResizeEngine.CalculateAspectRatioWidthHeight(item.ItemPath, 0, newHeight);
						_txtWidth.Text = newWidth.ToString();
					}
					else
					{
						_txtHeight.Text = _txtWidth.Text = string.Empty;
					}
				}
				else
				{
					_txtWidth.Text = string.Empty;

					if (String.IsNullOrEmpty(_txtHeight.Text))
						CustomProperties.SetWatermarkText(this._txtWidth, Strings.originalValues);
					else
						CustomProperties.SetWatermarkText(this._txtWidth, Strings.scaleProp);
				}
			}

			if (WidthOrHeightChanged != null)
			{
				WidthOrHeightChanged(false);
			}
			_changingHeight = false;
		}

		/// <summary>
		/// Each edit to the size box recalculates only when its value is above zero.
		/// </summary>
		private void _txtSize_TextChanged(object sender, TextChangedEventArgs e)
		{
			recalculateSizes();
		}
	}
}
