using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ArchiveCommon;
using ToolboxCommon;

namespace EncryptFiles
{
	/// <summary>
	/// The encryption tab: the files and passwords to encrypt, or the password of a .pboxz to
	/// decrypt; then the job's progress and its result. The jobs run through SevenZWrapper into
	/// the output folder of the preferences (next to the source by default).
	/// </summary>
	public partial class MainPanel : UserControl
	{
		private ProgressPanel _progress;
		private string _decryptPath;

		public bool CurrentlyInProgress { get; private set; }

		public EncryptMode CurrentMode { get; private set; } = EncryptMode.None;

		public MainPanel()
		{
			InitializeComponent();
			_encryptPanel.EncryptButtonClicked += startEncryption;
		}

		/// <summary>The output folder chosen in the preferences; null means next to the source.</summary>
		private static string outputFolder() => new FolderPreferences(PreferencesOutputFolders.EncryptFiles, Utils.getCurrentToolName()).getFolderPath(FolderCheckAction.Show);

		private static SevenZWrapper newEncryptor() => new SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe"));

		#region Views
		private void showView(UIElement view)
		{
			_encryptPanel.Visibility = view == _encryptPanel ? Visibility.Visible : Visibility.Collapsed;
			_decryptPanel.Visibility = view == _decryptPanel ? Visibility.Visible : Visibility.Collapsed;
			_jobView.Content = view == _encryptPanel || view == _decryptPanel ? null : view;
		}

		/// <summary>Files to encrypt: a new list when they come from the drop panel or a forced action, else added to the list.</summary>
		public void ShowEncryptPanel(string[] files, bool fromDropOrForced)
		{
			CurrentMode = EncryptMode.Encrypt;
			showView(_encryptPanel);
			_encryptPanel.showFilesPanel(false);
			_encryptPanel.addItems(files, fromDropOrForced);
		}

		public void LoadFiles(string[] files)
		{
			if (CurrentMode == EncryptMode.Encrypt)
				_encryptPanel.addItems(files, false);
		}

		public void showDecryptPanel(string path)
		{
			CurrentMode = EncryptMode.Decrypt;
			_decryptPath = path;
			_decryptFile.Text = Path.GetFileName(path);
			_decryptPassword.Password = null;
			_decryptPassword.showErrorMark(false);
			showView(_decryptPanel);
		}

		/// <summary>The tab is on screen: the password box takes the typing.</summary>
		public void switchCompleted()
		{
			if (_encryptPanel.IsVisible)
				_encryptPanel.focusPasswordBox();
			else if (_decryptPanel.IsVisible)
				Keyboard.Focus(_decryptPassword.txtPasswordbox);
		}
		#endregion

		#region Jobs
		private void startEncryption(IEnumerable<FileItemInfo> items, string password)
		{
			// The list is cleared once this returns, so the paths are taken now.
			string[] files = items.Select(i => i.FullPath).ToArray();
			SevenZWrapper encryptor = newEncryptor();
			string folder = outputFolder();
			encryptor.SetResultPath(SevenZWrapper.GenerateFullResultArchivePath(files, folder, SevenZWrapper.ENC_EXT));
			CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "Encrypt" }, { "Files", files.Length } });
			startJob(encryptor, encryptor.TargetPath, EncryptMode.Encrypt);
			encryptor.Encrypt(files, password);
		}

		private void startDecryption(string password)
		{
			SevenZWrapper encryptor = newEncryptor();
			string folder = outputFolder();
			if (folder != null)
				encryptor.SetResultPath(folder);
			CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "Decrypt" } });
			startJob(encryptor, _decryptPath, EncryptMode.Decrypt);
			encryptor.Decrypt(_decryptPath, password);
		}

		private void startJob(SevenZWrapper encryptor, string title, EncryptMode mode)
		{
			CurrentlyInProgress = true;
			_progress = new ProgressPanel(encryptor, title, new EncryptStringsKeeper(mode));
			_progress.OnCompleted += (wrapper, errorMsg) =>
			{
				CurrentlyInProgress = false;
				var result = new ResultPanel(wrapper, errorMsg);
				result.OnErrorOccurred += onResultBack;
				showView(result);
			};
			_progress.OnCancelled += wrapper =>
			{
				CurrentlyInProgress = false;
				CurrentMode = EncryptMode.None;
				App.MainWnd.returnToDropPanel();
			};
			encryptor.Finished += p =>
			{
				// Cancelled and the like raise no OnCompleted: the job is over all the same.
				if (p.Status == SevenZWrapper.FinishStatus.Cancelled)
					CurrentlyInProgress = false;
			};
			showView(_progress);
		}

		/// <summary>Back from an error: a decryption asks for the password again, an encryption starts over.</summary>
		private void onResultBack(SevenZWrapper wrapper)
		{
			if (wrapper.Type == SevenZWrapper.OperationType.Decrypt)
			{
				showDecryptPanel(wrapper.SourcePath);
				_decryptPassword.showErrorMark(true);
				return;
			}
			CurrentMode = EncryptMode.None;
			App.MainWnd.returnToDropPanel();
		}

		public void Cancel()
		{
			_progress?.Cancel();
		}
		#endregion

		#region Decrypt password
		private void decryptPasswordChanged()
		{
			_decryptPassword.showErrorMark(false);
			_decryptBtn.IsEnabled = _decryptPassword.Password.Length > 0;
		}

		private void decryptPasswordKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && _decryptBtn.IsEnabled)
				startDecryption(_decryptPassword.Password);
		}

		private void decryptBtnClicked(object sender, RoutedEventArgs e)
		{
			startDecryption(_decryptPassword.Password);
		}
		#endregion
	}
}
