/*
 * Collects dropped file and folder paths into one sorted list, keeps the drop area's icon and
 * file/folder summary in step with it, checks the password pair, and passes the list and password
 * to subscribers of EncryptButtonClicked. addItems merges a batch with directories first and then
 * files, and refreshes the summary once at the end. Every password edit runs through
 * editsTextChanged, which sets the encrypt button and the error marks. performEncrypt first drops
 * paths that no longer exist, then raises the event, and then clears both passwords and the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.Controls;
using EncryptFiles.Properties;
using static ToolboxCommon.Ext;

namespace EncryptFiles
{
	/// <summary>
	/// Interaction logic for EncryptPanel.xaml
	/// </summary>
	public partial class EncryptPanel : UserControl
	{
		/// <summary>
		/// The working list, kept with all directories ahead of all files and each group in name
		/// order; the files list view, the summary and the encrypt event all read this one
		/// collection.
		/// </summary>
		private ObservableCollection<FileItemInfo>		_items			= new ObservableCollection<FileItemInfo>();

		public EncryptPanel()
		{
			InitializeComponent();
			focusPasswordBox();
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			_filesList.Files = _items;
		}

		[SuppressMessage("ReSharper", "DoNotCall.2")]
		internal void focusPasswordBox()
		{
			// Keyboard focus and logical focus are both set on the inner password box, so typing
			// goes there as soon as the panel appears.
			Keyboard.Focus(pwdToEncrypt.txtPasswordbox);
			pwdToEncrypt.txtPasswordbox.Focus();
		}

		public void addItems(string[] files, bool removeExisting)
		{
			// When removeExisting is true, the batch replaces the current list; otherwise it is
			// merged in.
			if (removeExisting)
			{
				_items.Clear();
			}

			foreach (string path in files)
			{
				try
				{
					FileItemInfo		newFileItem = new FileItemInfo(path);

					// A path that isSame reports as already listed is skipped without a message.
					if (_items.Any(f => f.isSame(newFileItem)))
					{
						continue;
					}

					int		insertAtIdx = -1;

					if (newFileItem.IsDirectory)
					{
						// A directory goes before the first directory whose name sorts after it.
						// If there is none, it goes at the end of the directory block. Example:
						// with [A, C, x.txt], adding B gives index 1, and adding D finds no match,
						// so it uses the directory count 2 and lands just before x.txt.
						insertAtIdx = _items.findIndex(x => x.IsDirectory &&
						                                    x.compareNameWith(newFileItem) > 0);

						if (insertAtIdx < 0)
						{
							insertAtIdx = _items.Count(x => x.IsDirectory);
						}
					}
					else
					{
						// A file goes before the first file that sorts after it, or at the very
						// end of the list.
						insertAtIdx = _items.findIndex(x => !x.IsDirectory &&
						                                    x.compareNameWith(newFileItem) > 0);

						if (insertAtIdx < 0)
						{
							insertAtIdx = _items.Count;
						}
					}

					_items.Insert(insertAtIdx, newFileItem);
				}
				catch (FileNotFoundException ex)
				{
					Logging.LOG("File could not be found - " + ex.Message);
				}
				catch (Exception ex)
				{
					Logging.LOG("Error occurred when retrieving file attrs and properties - " + ex.Message);
				}
			}

			updateFileCount();
			_dropEncFile.switchDropGridUI();
		}

		private void updateFileCount()
		{
			// The icon is shown only when exactly one item is listed; otherwise it is cleared and
			// collapsed.
			_dropEncFile.FileIcon = _items.Count == 1 ? Utils.extractIcon(_items[0].FullPath, true) : null;
			_dropEncFile.FileIconImg.Visibility = _items.Count == 1 ? Visibility.Visible : Visibility.Collapsed;

			_dropEncFile.FileName = getFormattedTotalFilesFolders();
		}

		private string getFormattedTotalFilesFolders()
		{
			int	 totalFolders = 0;

			// A single item is shown by its trimmed name instead of a count.
			if (_items.Count == 1)
			{
				return Utils.trimPath(_dropEncFile.FileTextBlock,
				                      Path.GetFileName(_items[0].FullPath),
				                      _dropEncFile.FileTextBlock.MaxWidth);
			}

			// Folders are counted from attributes read on disk, not from IsDirectory; files are
			// whatever remains.
			totalFolders = calculateTotalFolders();

			int		totalFiles = Math.Abs(_items.Count - totalFolders);
			string	fileAndfolderTotal = "";

			if (totalFiles > 0)
			{
				fileAndfolderTotal += Pluralize.Format("totalFiles", totalFiles);
			}

			// Example: 3 files and 2 folders give the files phrase joined by " & " to the folders
			// phrase. With 0 files, only the folders phrase is shown. With no folders, only the
			// files phrase is shown.
			if (totalFolders > 0 && totalFiles > 0)
			{
				fileAndfolderTotal += " & " + Pluralize.Format("totalFolders", totalFolders);
			}
			else if (totalFolders > 0)
			{
				fileAndfolderTotal = Pluralize.Format("totalFolders", totalFolders);
			}

			fileAndfolderTotal = Utils.trimPath(_dropEncFile.FileTextBlock,
			               fileAndfolderTotal,
			               _dropEncFile.FileTextBlock.MaxWidth);

			return fileAndfolderTotal;
		}

		private int	 calculateTotalFolders()
		{
			return _items.Count(f => File.GetAttributes(f.FullPath).HasFlag(FileAttributes.Directory));
		}

		private void passwordEditPasswordChanged()
		{
			// Each change first hides both messages and the confirm mark; editsTextChanged then
			// shows again whatever still applies.
			_passwordError.Visibility = _confirmPasswordError.Visibility = Visibility.Hidden;
			confirmPwdToEncrypt.showErrorMark(false);

			editsTextChanged();
		}

		private void passwordEditLostFocus(object sender, RoutedEventArgs e)
		{
			passwordEditPasswordChanged();
			// The main box's mark is cleared only here, when it loses focus, and in
			// confirmPasswordEditPasswordChanged, not on each keystroke in the main box.
			pwdToEncrypt.showErrorMark(false);
		}

		private void confirmPasswordEditPasswordChanged()
		{
			_passwordError.Visibility = _confirmPasswordError.Visibility = Visibility.Hidden;
			confirmPwdToEncrypt.showErrorMark(false);
			pwdToEncrypt.showErrorMark(false);

			editsTextChanged();
		}

		private void confirmPasswordEditLostFocus(object sender, RoutedEventArgs e)
		{
			confirmPasswordEditPasswordChanged();
		}

		private void editsTextChanged()
		{
			// Nothing happens until the control has finished initializing, so events raised while
			// the XAML loads do not touch the controls.
			if (!IsInitialized)
			{
				return;
			}

			// Example: "abc"/"abc" enables the button; "abc"/"abd" disables it; a matching pair of
			// 257 characters also disables it.
			btnEncrypt.IsEnabled = pwdToEncrypt.Password.Length	> 0		&&
			                       confirmPwdToEncrypt.Password.Length	> 0		&&
			                       confirmPwdToEncrypt.Password == pwdToEncrypt.Password	&&
			                       pwdToEncrypt.Password.Length	<= 256;

			// A mismatch is flagged only once both boxes have text, so a pair that is half filled
			// in shows no error.
			if (confirmPwdToEncrypt.Password != pwdToEncrypt.Password &&
			    confirmPwdToEncrypt.Password.Length > 0				 &&
			    pwdToEncrypt.Password.Length > 0)
			{
				_confirmPasswordError.Visibility = Visibility.Visible;
				confirmPwdToEncrypt.showErrorMark(true);
				pwdToEncrypt.showErrorMark(true);
			}

			if (pwdToEncrypt.Password.Length > 256)
			{
				_passwordError.Visibility = Visibility.Visible;
				pwdToEncrypt.showErrorMark(true);
			}
		}

		private void encryptBtnClicked(object sender, RoutedEventArgs e)
		{
			performEncrypt();
		}

		private void pwdToEncrypt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Enter acts like the button, but only while the button is enabled.
			if (e.Key == Key.Return && btnEncrypt.IsEnabled)
			{
				performEncrypt();
			}
		}

		private void performEncrypt()
		{
			// Encryption stops only when pruning removed something and left nothing. A list that
			// was empty to begin with prunes nothing, so the event is still raised.
			if (removeNonExistentFiles() && _items.Count == 0)
			{
				MsgBox.showModal(Strings.errFilesNotFound, Strings.encryptionFailed,
				                 MsgBoxButton.OK, MsgBoxImage.Error);

				App.MainWnd.returnToDropPanel();
				return;
			}

			// Subscribers receive the live collection, which is cleared right after the call
			// returns, so they must read it during the call.
			EncryptButtonClicked?.Invoke(_items, pwdToEncrypt.Password);
			pwdToEncrypt.Password = confirmPwdToEncrypt.Password = null;
			_items.Clear();
		}

		internal bool removeNonExistentFiles()
		{
			int	 oldCount = _items.Count;

			// The index advances only when an item is kept, because RemoveAt moves the next item
			// into slot i.
			for (int i = 0; i < _items.Count;)
			{
				FileItemInfo		item = _items[i];

				if (Directory.Exists(item.FullPath) || File.Exists(item.FullPath))
				{
					i++;
					continue;
				}

				_items.RemoveAt(i);
			}

			updateFileCount();
			// Returns true when at least one path was removed.
			return _items.Count < oldCount;
		}

		private void onFileNameClicked()
		{
			showFilesPanel(true);
		}

		[SuppressMessage("ReSharper", "RedundantPropertyPatternCase")]
		internal void showFilesPanel(bool showOrHide)
		{
			// The file list and the encrypt info take the same spot, so showing one hides the
			// other.
			_filesPanel.Visibility	= showOrHide ? Visibility.Visible : Visibility.Hidden;
			_encryptInfo.Visibility	= showOrHide ? Visibility.Hidden : Visibility.Visible;

			if (showOrHide)
			{
				_filesList.updateView();
			}
		}

		/// <summary>
		/// Raised by performEncrypt with the item list and the entered password.
		/// </summary>
		internal event Action<IEnumerable<FileItemInfo>, string>   EncryptButtonClicked;

		private void onDropAreaDragEnter(object sender, DragEventArgs e)
		{
			_dropEncFile.startDragAnimation();
		}

		private void onDropAreaDragLeave(object sender, DragEventArgs e)
		{
			_dropEncFile.stopDragAnimation();
		}
	}
}
