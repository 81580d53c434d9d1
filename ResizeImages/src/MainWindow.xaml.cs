/*
 * Hosts the drop, About and Preferences panels and switches the window between two layouts. The
 * compact layout is a fixed 300×425 size that cannot be resized; it is used for an empty drop
 * panel, running progress, or other panels. The list layout is resizable with a 650×499 minimum,
 * and it takes its size from App.Prefs.WindowSize once the drop panel holds files. Panel switches
 * go through beforeSwitchAnimation, which saves the user's size and then applies the final layout
 * via heightAnimationCompleted. Drops, Ctrl+V and closing are passed on to the drop panel, whose
 * events switch the layout back here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace ResizeImages
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ToolMainWindow
	{
		/// <summary>
		/// Assigned in preparePanels; only MainWindow_DragLeave checks it for null before use.
		/// </summary>
		private DropPanel _dropPanel;

		public MainWindow() : this(default(PanelTypes)) { }

		private double _defaultHeight = 425;
		private double _defaultWidth = 300;

		/// <summary>
		/// Minimums of the list layout; its actual size always comes from App.Prefs.WindowSize.
		/// </summary>
		private double _filesHeight = 499;
		private double _filesWidth = 650;

		public MainWindow(PanelTypes panel) : base(panel)
		{
			InitializeComponent();

			Width = _defaultWidth;
			Height = _defaultHeight;
			SizeToContent = SizeToContent.Manual;
			_dropPanel.showDropPanel();
		}

		/// <summary>
		/// Applies the target panel's layout directly, stores nextIdx in _currentPanel and then
		/// runs heightAnimationCompleted itself before returning false. _currentPanel must be
		/// updated first because heightAnimationCompleted reads it.
		/// </summary>
		protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
		{
			SizeToContent = SizeToContent.Manual;

			var prevPanel = getPanelIdByIndex(prevIdx);
			var nextPanel = getPanelIdByIndex(nextIdx);

			// The size must be saved before returnToDefaultWindow changes Width and Height, or the
			// compact size would be stored; it is the user's only while the list is shown.
			if (prevPanel == PanelIds.DropPanel && _dropPanel.HasChildren())
			{
				SaveWindowSize();
			}				
			
			if (nextPanel == PanelIds.DropPanel)
			{
				ShowAppropriatePanelInProgress();
			}
			else
			{
				returnToDefaultWindow();
			}

			_currentPanel = nextIdx;

			heightAnimationCompleted();

			return false;
		}

		/// <summary>
		/// ActualWidth/ActualHeight are the rendered size, so callers save only while the list
		/// layout is on screen.
		/// </summary>
		private void SaveWindowSize()
		{
			App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
		}

		/// <summary>
		/// With no files, shows either the progress view (resize still running) or the empty drop
		/// area at compact size; with files, restores the list layout at the saved size.
		/// </summary>
		private void ShowAppropriatePanelInProgress()
		{
			if (!_dropPanel.HasChildren())
			{
				if (_dropPanel.IsResizeInProgress)
				{
					_dropPanel.showProgressPanel();
				}
				else
				{
					_dropPanel.showDropPanel();
				}
				returnToDefaultWindow();
			}
			else
			{
				_dropPanel.showDropListAndSettings();
				ResizeMode = ResizeMode.CanResize;
				MinWidth = _filesWidth;
				MinHeight = _filesHeight;
				Width = App.Prefs.WindowSize.Width;
				Height = App.Prefs.WindowSize.Height;
			}
		}

		protected override void heightAnimationCompleted()
		{
			base.heightAnimationCompleted();
			var panelId = getPanelIdByIndex(_currentPanel);

			if (panelId == PanelIds.DropPanel && _dropPanel.HasChildren())
			{
				var drop = getPanel<DropPanel>(PanelTypes.DropPanel);
				SizeToContent = SizeToContent.Manual;
				ResizeMode = ResizeMode.CanResize;
				MinWidth = _filesWidth;
				MinHeight = _filesHeight;
				// NaN is WPF's Auto size, so the drop panel stretches with the resizable window.
				drop.Width = drop.Height = double.NaN;
				Width = App.Prefs.WindowSize.Width;
				Height = App.Prefs.WindowSize.Height;
			}
			else
			{
				returnToDefaultWindow(panelId);
			}
		}

		protected override void makeSizeToContentAfterSwitch(int panelIndex)
		{
			int panelId = getPanelIdByIndex(panelIndex);
			// Base sizing runs only when the target is not the drop panel and the drop panel holds
			// no files; while a list exists, other panels keep the manual size as well.
			if (panelId != PanelIds.DropPanel && !_dropPanel.HasChildren())
			{
				base.makeSizeToContentAfterSwitch(panelIndex);
			}
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			_dropPanel = new DropPanel();
			_dropPanel.NewFilesAdded += _dropPanel_OnNewFilesAdded;
			_dropPanel.ReturnedToDropPanel += _dropPanel_OnReturnToDropPanel;
			_dropPanel.ShowProgress += _dropPanel_OnShowProgress;
			panels.add(PanelTypes.DropPanel, _dropPanel, Properties.Strings.tabResizeImages);

			panels.add(PanelTypes.About, new AboutPanel(), null);
			panels.add(PanelTypes.Preferences, new PrefPanel(), null);
		}

		private void _dropPanel_OnShowProgress()
		{
			returnToDefaultWindow();
		}

		private void _dropPanel_OnReturnToDropPanel()
		{
			returnToDefaultWindow();
		}

		/// <summary>
		/// Callers without an argument get the fixed 300×425 size. For the About panel only the
		/// width is fixed and the height follows content. Both cases clear the list minimums and
		/// turn off resizing.
		/// </summary>
		private void returnToDefaultWindow(int panelId = PanelIds.DropPanel)
		{
			SizeToContent = SizeToContent.Manual;
			if (panelId != PanelIds.AboutPanel)
			{
				MinWidth = MinHeight = 0;
				Width = _defaultWidth;
				Height = _defaultHeight;
			}
			else
			{
                MinWidth = 0;
                MinHeight = 0;
				Width = _defaultWidth;
				SizeToContent = SizeToContent.Height;
			}

			ResizeMode = ResizeMode.CanMinimize;
		}

		private void _dropPanel_OnNewFilesAdded()
		{
			// Files added while another panel is active leave the layout alone; the list layout
			// appears when the drop panel is shown again.
			if (getActivePanel().ID == PanelIds.DropPanel)
			{
				SizeToContent = SizeToContent.Manual;
				Width = App.Prefs.WindowSize.Width;
				Height = App.Prefs.WindowSize.Height;
				MinWidth = _filesWidth;
				MinHeight = _filesHeight;
				ResizeMode = ResizeMode.CanResize;
				_dropPanel.showDropListAndSettings();
				_dropPanel.CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
			}
		}

		public void ForceClose()
		{
			Close();
		}

		private void ToolMainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Either Ctrl key counts; after pasting, the drop panel is brought to front.
			if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
			{
				if (e.Key == Key.V) // it is CTRL+V/Command+V combination
				{
					_dropPanel.DoPaste();
					showPanel(PanelTypes.DropPanel);
				}
			}
		}

		private void ToolMainWindow_PreviewDrop(object sender, DragEventArgs e)
		{
			_dropPanel.dropAction(sender, e);
			showPanel(PanelTypes.DropPanel);
			// Reuses the drag-leave handler to restore the border and stop the drag animation.
			MainWindow_DragLeave(sender, e);
		}

		private void MainWindow_DragEnter(object sender, DragEventArgs e)
		{
			if (!checkDragType(e.Data))
			{
				return;
			}
			_dropPanel.dropFileCanvas.startDragAnimation();
		}

		/// <summary>
		/// True only if FileDrop is among the offered formats, so other drags start no animation.
		/// </summary>
		private bool checkDragType(IDataObject data)
		{
			foreach (var format in data.GetFormats())
			{
				if (format == DataFormats.FileDrop)
				{
					return true;
				}
			}
			return false;
		}

		private void MainWindow_DragLeave(object sender, DragEventArgs e)
		{
			var parent = Window.GetWindow(this);
			parent.BorderBrush = SystemColors.ActiveBorderBrush;

			if (_dropPanel != null)
			{
				_dropPanel.dropFileCanvas.stopDragAnimation();
			}
		}

		private void ToolMainWindow_DragOver(object sender, DragEventArgs e)
		{
			BorderBrush = FindResource("HighlightWindowBorder") as SolidColorBrush;
			// A source that allows only linking is refused and shown the No cursor.
			if (e.AllowedEffects == DragDropEffects.Link)
			{
				e.Effects = DragDropEffects.None;
				Mouse.SetCursor(Cursors.No);
			}
		}

		private void ToolMainWindow_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Normal;
			}
		}

		private void ToolMainWindow_Closing(object sender, CancelEventArgs e)
		{
			// Saves the list size only if it is on screen, then shuts the drop panel down.
			if (getActivePanel().ID == PanelIds.DropPanel && _dropPanel.HasChildren())
			{
				SaveWindowSize();
			}
			_dropPanel.ForceClose();
		}
	}
}
