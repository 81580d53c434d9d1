/*
 * Shows the outcome of one SevenZWrapper run: either an error message with a back button, or the
 * result file or folder with its icon, name, size and a file-location button. The internal
 * constructor stores the target path and error, then calls showResults. showResults replaces
 * FileOrFolderPath's full path with a bare name and formats ResultMsg in place, so a second call
 * would treat that name as a path. onFileLocClick raises OnErrorOccurred on error and otherwise
 * opens the result location; dragging the icon offers the target as a file drop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ArchiveCommon;
using EncryptFiles.Properties;

using Path = System.IO.Path;

namespace EncryptFiles
{
	/// <summary>
	/// Interaction logic for ResultPanel.xaml
	/// </summary>
	public partial class ResultPanel : UserControl
	{
		// checks whether the operation has any error or not
		public bool HasError => !string.IsNullOrWhiteSpace(ErrorMsg);

		public static readonly DependencyProperty FileOrFolderPathProp = DependencyProperty.Register("FileOrFolderPath", typeof(string), typeof(ResultPanel), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty ErrorMsgProp = DependencyProperty.Register("ErrorMsg", typeof(string), typeof(ResultPanel), new PropertyMetadata(string.Empty));

		/// <summary>
		/// The defaults are the encryption texts; resultEncryptMsg is also the template formatted
		/// when the target is missing.
		/// </summary>
		public static readonly DependencyProperty TitleProp = DependencyProperty.Register("Title", typeof(string), typeof(ResultPanel), new PropertyMetadata(Strings.encrypted));

		public static readonly DependencyProperty ResultMsgProp = DependencyProperty.Register("ResultMsg", typeof(string), typeof(ResultPanel), new PropertyMetadata(Strings.resultEncryptMsg));

		public static readonly DependencyProperty FileSizeStringProp = DependencyProperty.Register("FileSizeString", typeof(string), typeof(ResultPanel), new PropertyMetadata(string.Empty));

		public event Action<SevenZWrapper> OnErrorOccurred;

		public string FileOrFolderPath
		{
			get { return (string)GetValue(FileOrFolderPathProp); }
			set { SetValue(FileOrFolderPathProp, value); }
		}

		public string ErrorMsg
		{
			get { return (string)GetValue(ErrorMsgProp); }
			set { SetValue(ErrorMsgProp, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProp); }
			set { SetValue(TitleProp, value); }
		}

		public string ResultMsg
		{
			get { return (string)GetValue(ResultMsgProp); }
			set { SetValue(ResultMsgProp, value); }
		}

		public string FileSizeString
		{
			get { return (string)GetValue(FileSizeStringProp); }
			set { SetValue(FileSizeStringProp, value); }
		}

		private SevenZWrapper Encryptor;

		public ResultPanel()
		{
			InitializeComponent();
		}

		internal ResultPanel(SevenZWrapper encryptor, string errorMsg) : this()
		{
			FileOrFolderPath				= encryptor.TargetPath;
			ErrorMsg						= errorMsg;
			Encryptor						= encryptor;
			showResults();
		}

		internal void showResults()
		{
			// With an error, the button reads back and, when clicked, raises OnErrorOccurred
			// instead of opening the location.
			btnFileLoc.Content		= HasError ? Strings.back : Strings.FileLocation;
			
			if (HasError)
			{
				txtResultMsg.Text	= ErrorMsg;
				resultTitle.Text	= Strings.error;
			}

			// A missing target hides the icon, shows only its name, and fills the current
			// ResultMsg template with that name; no size is computed.
			if (!FileUtils.FileOrDirectoryExists(FileOrFolderPath))
			{
				fileIcon.Visibility		= Visibility.Collapsed;
				FileOrFolderPath		= Path.GetFileName(FileOrFolderPath);
				ResultMsg				= string.Format(ResultMsg, FileOrFolderPath);
				UpdateLayout();
				return;
			}

			// An icon is extracted only for decryption; otherwise fileIcon keeps its source from
			// the XAML.
			if (Encryptor.Type == SevenZWrapper.OperationType.Decrypt)
			{
				fileIcon.Source		= Utils.extractIcon(FileOrFolderPath, true);
			}

			fileIcon.Visibility		= Visibility.Visible;
			FileAttributes attr		= System.IO.File.GetAttributes(FileOrFolderPath);
			Title					= Encryptor.Type == SevenZWrapper.OperationType.Decrypt ? Strings.decrypted : Strings.encrypted;

			if (attr.HasFlag(FileAttributes.Directory))
			{
				// The displayed name becomes the folder's last path segment.
				DirectoryInfo dir	= new DirectoryInfo(FileOrFolderPath);
				// Every file in the folder and its subfolders is summed.
				FileSizeString		= SizeNomination.makeString(dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length));
				FileOrFolderPath	= dir.Name;
			}
			else
			{
				FileInfo file		= new FileInfo(FileOrFolderPath);
				FileSizeString		= SizeNomination.makeString(file.Length);
				FileOrFolderPath	= file.Name;
			}

			// The message template is chosen by operation type and filled with the bare name set
			// just above.
			ResultMsg				= string.Format(Encryptor.Type == SevenZWrapper.OperationType.Decrypt ? Strings.resultDecryptMsg : Strings.resultEncryptMsg, FileOrFolderPath);

			UpdateLayout();
		}

		private void onFileLocClick(object sender, RoutedEventArgs e)
		{
			if (HasError)
			{
				OnErrorOccurred?.Invoke(Encryptor);
				return;
			}

			Encryptor.OpenResultPath();
		}

		private void onImageMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				dragDropFile();
			}
		}

		private void dragDropFile()
		{
			// Only an existing file can be dragged; a folder result fails File.Exists, so nothing
			// happens.
			if(!System.IO.File.Exists(Encryptor.TargetPath))
				return;

			// Logs that a drag began, with the operation type.
			CEP.log(CEP.ACTION_START, new CEPDictionary{{"Action","DragImage"},{"Type",Encryptor.Type}}, null);

			DataObject dataObject			= new DataObject(DataFormats.FileDrop, new[] { Encryptor.TargetPath });
			DragDrop.DoDragDrop(fileIcon, dataObject, DragDropEffects.Copy);
		}

		private void onImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marks the press as handled so it does not bubble to parent elements.
			e.Handled = true;
		}
	}
}
