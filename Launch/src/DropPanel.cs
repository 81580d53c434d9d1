/*
 * Runs the launcher's list of files, folders and links. Items arrive by drop, paste or file
 * dialog, become LaunchFilePanel rows, and are stored in App.Prefs.launchFiles, which is saved
 * after each change. A row is matched to its stored entry by its path, and a path already stored
 * is refused with a beep. Rows can be removed one at a time or reordered by dragging; after
 * either, the stored order is rewritten from the panel's order. The launch button runs
 * LaunchController.LaunchAction, logs it and closes the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;

namespace Launch
{
	/// <summary>
	/// Interaction logic for DropPanel.xaml
	/// </summary>
	public partial class DropPanel
	{
		/// <summary>
		/// Passed to DoDragDrop as the drag source; the row actually dragged is kept in
		/// _realDragSource.
		/// </summary>
		private UIElement _dummyDragSource = new UIElement();
		/// <summary>
		/// Locked around the logged launch in btnLaunchClick.
		/// </summary>
		public Object calllock = new object();

		/// <summary>
		/// A left-button press on a row sets _isMouseDown, and passing the system drag distance
		/// sets _isDragging. Both are cleared on release or drop.
		/// </summary>
		private bool _isMouseDown;
		private bool _isDragging;
		private Point _startPos;
		private UIElement _realDragSource;

		/// <summary>
		/// With load true, the saved items are shown in their stored Index order and the drop grid
		/// is disabled. Otherwise the list grid is hidden and the empty drop canvas is shown.
		/// </summary>
		public DropPanel(bool load)
		{
			InitializeComponent();

            dropFileCanvas.EnableDisableDropGridUI(!load);
			if (load)
			{
                droplist.FilesPanel.Visibility = Visibility.Visible;

				foreach (var lf in App.Prefs.launchFiles.OrderBy(x => x.Index))
				{
					droplist.FilesPanel.Children.Add(GetLaunchFilePanel(lf));
				}
			}
			else
			{
				
				droplist.LaunchGrid.Visibility = Visibility.Collapsed;
				
				
				dropFileCanvas.Visibility = Visibility.Visible;
			}
		}


		/// <summary>
		/// Both overloads build a row whose remove menu item and close button carry the row itself
		/// as CommandParameter, so the click handlers know which row to remove.
		/// </summary>
		public LaunchFilePanel GetLaunchFilePanel(string file,LaunchType launchType)
		{
			LaunchFilePanel liLaunchFile = new LaunchFilePanel(file, launchType);

			liLaunchFile.menuRemoveFromlist.CommandParameter = liLaunchFile;
			liLaunchFile.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
			liLaunchFile.closeFile.CommandParameter = liLaunchFile;
			liLaunchFile.closeFile.Click += CloseFile_Click;
			liLaunchFile.ItemPath  = file;

			return liLaunchFile;
		}

		private void MenuRemoveFromlist_Click(object sender, RoutedEventArgs e)
		{
			var liFile = (LaunchFilePanel)(sender as MenuItem).CommandParameter;
			RemoveFromList(liFile);
		}

		public LaunchFilePanel GetLaunchFilePanel(LaunchFile file)
		{
			LaunchFilePanel liLaunchFile = new LaunchFilePanel(file);

			liLaunchFile.menuRemoveFromlist.CommandParameter = liLaunchFile;
			liLaunchFile.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
			liLaunchFile.closeFile.CommandParameter = liLaunchFile;
			liLaunchFile.closeFile.Click += CloseFile_Click;
			liLaunchFile.ItemPath = file.LaunchPath;

			return liLaunchFile;
		}

		

		private void AddLaunchFileToSet(LaunchFilePanel li, LaunchType type)
		{

			LaunchFile launchfile = new LaunchFile();
			launchfile.FileName = li.LaunchItem;
			launchfile.LaunchPath = li.ItemPath;
			launchfile.LaunchType = type;
			// Runs after the row is added, so the index is the row's position. Example: with two
			// rows present, the new third row gets Count 3 minus 1, that is 2.
			launchfile.Index = droplist.FilesPanel.Children.Count - 1;
			App.Prefs.launchFiles.Add(launchfile);
		}


		private void AddFileToPanelAndSave(string file, LaunchType launchtype)
		{
			// The row is built first because its ItemPath is the key for the duplicate check.
			var panel = GetLaunchFilePanel(file, launchtype);


			if (!App.Prefs.launchFiles.Exists(x => x.LaunchPath == panel.ItemPath))
			{
				droplist.FilesPanel.Children.Add(panel);
				AddLaunchFileToSet(panel, launchtype);
				App.Prefs.SaveAll();
				droplist.ScrollViewMain.ScrollToEnd();
				return;
			}
			// A path already in the list is not added again; the beep is the only response.
			SystemSounds.Beep.Play();

		}

		/// <summary>
		/// Returns true when files or text were accepted. Anything else, or any exception while
		/// adding, gives false and the invalid-item message, queued on the dispatcher so it opens
		/// after this method returns.
		/// </summary>
		public bool DropAction(DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] droppedfiles = (string[])e.Data.GetData(DataFormats.FileDrop);
					AddFilesToPanelAndSave(droppedfiles);
					droplist.LaunchGrid.Visibility = Visibility.Visible;
					droplist.FilesPanel.Visibility = Visibility.Visible;
				}
				else if (e.Data.GetDataPresent(DataFormats.Text))
				{
					// Dropped text is treated as a link and must parse as a Uri.
					string droppedLink = (string)e.Data.GetData(DataFormats.Text);
					AddLinkToPanelAndSave(droppedLink);
					droplist.LaunchGrid.Visibility = Visibility.Visible;
					droplist.FilesPanel.Visibility = Visibility.Visible;
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke(
						new Action(() => { MsgBox.showModal(Launch.Properties.Strings.errInvalidItem, Launch.Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Exclamation); }),
						System.Windows.Threading.DispatcherPriority.Normal);
					return false;
				}

				return true;
			}
			catch
			{
				e.Handled = true;
				Application.Current.Dispatcher.BeginInvoke(
					new Action(() => { MsgBox.showModal(Launch.Properties.Strings.errInvalidItem, Launch.Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Exclamation); }),
					System.Windows.Threading.DispatcherPriority.Normal);
				return false;
			}
		}

		
		public bool DoPaste()
		{
			// Read before the checks; it is null when the clipboard holds no text.
			var txt = (string)Clipboard.GetData(DataFormats.Text);

			// Check if Data contains a link
			if ((Clipboard.ContainsData(DataFormats.Text) || Clipboard.ContainsData(DataFormats.StringFormat)) && txt != null && txt.StartsWith("http"))
			{
				// Reached only for text starting with http. Text is tried before file lists, so it
				// wins when the clipboard holds both.
				AddLinkToPanelAndSave(txt);
				droplist.LaunchGrid.Visibility = Visibility.Visible;
				droplist.FilesPanel.Visibility = Visibility.Visible;
                dropFileCanvas.EnableDisableDropGridUI(false);

                return true;
			}

			if (Clipboard.ContainsData(DataFormats.FileDrop))
			{
				// Read file list from Clipboard
				string[] droppedfiles = (string[])Clipboard.GetData(DataFormats.FileDrop);
                AddFilesToPanelAndSave(droppedfiles);
                droplist.LaunchGrid.Visibility = Visibility.Visible;
				droplist.FilesPanel.Visibility = Visibility.Visible;
                dropFileCanvas.EnableDisableDropGridUI(false);

                return true;
			}
			// Neither a link nor a file list. The message is shown at once and modally, unlike the
			// queued one in DropAction.
			MsgBox.showModal(Launch.Properties.Strings.errInvalidItem, Launch.Properties.Strings.toolName, MsgBoxButton.OK,MsgBoxImage.Information);
			return false;
		}

		/// <summary>
		/// Accepts links that resolve to an absolute Uri and add the link to the file list
		/// </summary>
		/// <param name="link">a valid link (absolute uri)</param>
		public void AddLinkToPanelAndSave(string link)
		{
			try
			{
				Uri url = new Uri(link);
				// Stored in the Uri's normalized absolute form, so two spellings that normalize
				// alike count as one duplicate. A relative or malformed string throws
				// UriFormatException instead.
				AddFileToPanelAndSave(url.AbsoluteUri, LaunchType.Link);
			}
			catch (UriFormatException)
			{
				MsgBox.showModal(Launch.Properties.Strings.errInvalidItem, Launch.Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Information);
			}
		}

		/// <summary>
		/// Accepts file paths and adds them to the file list
		/// </summary>
		/// <param name="files">a collection that contains file paths</param>
		public void AddFilesToPanelAndSave(string[] files)
		{
			foreach (string file in files)
			{
				// GetAttributes throws for a path that does not exist; within DropAction this ends
				// in the invalid-item message.
				var attributes = File.GetAttributes(file);
				if (attributes.HasFlag(FileAttributes.Directory))
				{
					AddFileToPanelAndSave(file, LaunchType.Folder);
					continue;
				}

				AddFileToPanelAndSave(file,LaunchType.File);
			}		
		}

		
		private void CloseFile_Click(object sender, RoutedEventArgs e)
		{
			var liFile = (LaunchFilePanel)((Button)sender).CommandParameter;
			RemoveFromList(liFile);
		}


		
		private void RemoveFromList(LaunchFilePanel li)
		{

			droplist.FilesPanel.Children.Remove(li);
			// The entry is removed by path. The remaining rows' paths then set the new stored
			// order before saving.
			App.Prefs.launchFiles.RemoveAll(x => x.LaunchPath == li.ItemPath);
			App.Prefs.setOrder(droplist.FilesPanel.Children.OfType<LaunchFilePanel>().Select(x => x.ItemPath));
			App.Prefs.SaveAll();
			// When no rows are left, the empty drop canvas comes back.
			if (droplist.FilesPanel.Children.Count == 0)
			{
				droplist.LaunchGrid.Visibility = Visibility.Collapsed;
				dropFileCanvas.Visibility = Visibility.Visible;
                dropFileCanvas.EnableDisableDropGridUI(true);
            }

		}



		#region CallBacks from usercontrols
		private void btnBrowseClick()
		{
			OpenFiles();
		}

		private void btnLaunchClick()
		{
			var failed = false;

			// Logs start and stop around LaunchAction. The stop entry carries a Failed status only
			// when some item was invalid.
			lock (calllock)
			{
				CEP.log(CEP.ACTION_START, new CEPDictionary()
				{
					{"TrialExpired",LicenseManager.License.IsTrialExpired()}
				});
				failed = !LaunchController.LaunchAction();
				CEP.log(CEP.ACTION_STOP, null, failed ? new CEPDictionary()
				{
					{"Status","Failed"}
				} : null);
			}

			if (failed)
			{
				// Sent only on failure; the main window closes in both cases.
				SendNotificationHelper.SendNotification();
			}
			

			Application.Current.MainWindow.Close();
		}

		private void clearAllClick()
		{
			App.Prefs.launchFiles.Clear();
			App.Prefs.SaveAll();
			dropFileCanvas.Visibility = Visibility.Visible;
			dropFileCanvas.EnableDisableDropGridUI(true);
		}

		private void addItemHeaderOnAddTitleClicked()
		{
			OpenFiles();
		}

		private void OpenFiles()
		{
			string[] filenames = droplist.OpenFiles();
			// A null result from the dialog leaves the list unchanged. Every chosen path is added
			// as a File, and duplicates beep.
			if (filenames != null)
			{
                dropFileCanvas.EnableDisableDropGridUI(false);
                foreach (string file in filenames)
				{
					AddFileToPanelAndSave(file,LaunchType.File);	
				}
			}
		}

		private void droplistOnDropUIElement(UIElement droptarget)
		{
			// Finds the drop target's position. A row marked isBottom means insert after it, so a
			// target at index 2 gives 3. If the target is not a row here, -1 is passed on.
			int indexOfDroptarget = -1;
			int index = 0;
			foreach (UIElement elem in droplist.FilesPanel.Children)
			{
				if (elem.Equals(droptarget))
				{
					if (((LaunchFilePanel)elem).isBottom)
					{
						indexOfDroptarget = index + 1;
						break;
					}
					indexOfDroptarget = index;
					break;
				}
				index++;
			}


			droplist.Sort(_realDragSource, indexOfDroptarget);
			// The new visual order is saved as the stored order. The drag state is then reset and
			// the mouse capture released.
			App.Prefs.setOrder(droplist.FilesPanel.Children.OfType<LaunchFilePanel>().Select(x => x.ItemPath));
			App.Prefs.SaveAll();

			_isMouseDown = false;
			_isDragging = false;
			_realDragSource.ReleaseMouseCapture();
		}

        private void droplist_OnSpPreviewMouse(MouseEventArgs e)
        {

            if (_isMouseDown && !_isDragging)
            {
                // A drag starts only when the pointer has moved farther than the system's minimum
                // drag distance on either axis since the press.
                if (Math.Abs(e.GetPosition(droplist.FilesPanel).X - _startPos.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(e.GetPosition(droplist.FilesPanel).Y - _startPos.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _isDragging = true;
                    _realDragSource = e.Source as UIElement;
                    _realDragSource.CaptureMouse();
                    // The row travels under the format name UIElement, which sp_DragEnter checks
                    // for.
                    DragDrop.DoDragDrop(_dummyDragSource, new
                        DataObject("UIElement", e.Source, true), DragDropEffects.Move);
                }
            }

        }

        private void sp_PreviewMouseLeftButtonDown(MouseEventArgs e)
		{
			// A press on the panel's background, not on a row, does not arm a drag.
			if (e.Source != droplist.FilesPanel)
			{
				_isMouseDown = true;
				_startPos = e.GetPosition(droplist.FilesPanel);
			}
		}

		private void sp_DragEnter(DragEventArgs e)
		{
			// Other data, such as dropped files, keeps its default effect here.
			if (!e.Data.GetDataPresent("UIElement"))
			{
				return;
			}
			e.Effects = DragDropEffects.Move;
		}

		private void sp_PreviewMouseLeftButtonUp(MouseEventArgs e)
		{
			_isMouseDown = false;
			_isDragging = false;
			// _realDragSource stays null until the first drag, hence the null check.
			_realDragSource?.ReleaseMouseCapture();
		}
		#endregion
	}
}
