/*
 * Main window of a tool that extracts archives by running 7z.exe through SevenZWrapper. It holds a
 * drop panel, a progress panel, an about panel and a preferences panel. Every archive path ends in
 * createArchiverWithTargetDir, which builds a wrapper, wires its events, starts it and adds a row
 * to the progress panel. Archives that ask for a password are pushed onto passwordQuestions, and
 * the drop panel switches to a password form for the top one. Finished jobs are moved to the
 * completed list and saved to App.Prefs.CompletedItemsList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.Controls;
using Unarchive.Properties;

namespace Unarchive
{
	/// <summary>
	/// Logika interakce pro MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ToolMainWindow
	{
		/// <summary>
		/// Cancels every running job before closing. Close still passes through OnClosing, which
		/// may prompt again while password questions are pending.
		/// </summary>
		public void ForceClose()
		{
			ArchiveCommon.ProgressPanel progressPanel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
			progressPanel.CancelAllRunningProcesses();
			Close();
		}

		/// <summary>
		/// Looks only at running jobs in the progress panel; pending password questions do not stop
		/// a shutdown here.
		/// </summary>
		public bool CanShutdown()
		{
			ArchiveCommon.ProgressPanel progressPanel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
			if (!progressPanel.IsAnyRunning())
				return true;

			return false;
		}
		/// <summary>
		/// Set while OnClosing runs, so a nested close request returns right after the base handler
		/// and does not reach the prompt a second time.
		/// </summary>
		private bool _isClosing;
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (_isClosing)
			{
				return;
			}
			else
				_isClosing = true;

			ArchiveCommon.ProgressPanel progressPanel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
			// With no running job and no pending password question, the close goes ahead without a
			// prompt.
			if (!progressPanel.IsAnyRunning() && passwordQuestions.Count == 0)
			{
				_isClosing = false;
				return;
			}

			// During system shutdown no prompt is shown and everything is cancelled at once.
			// Otherwise a Yes/No box decides, and No sets e.Cancel to keep the window open.
			if (Utils.inShutdownStarted() || MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.quitQuestionDesc), Strings.quitQuestion, MsgBoxButton.YesNo, MsgBoxImage.Question) == MsgBoxResult.Yes)
			{

				foreach (var item in passwordQuestions)
				{
					item.Cancel();
				}
				progressPanel.CancelAllRunningProcesses();
			}
			else
				e.Cancel = true;

			_isClosing = false;
		}


		public MainWindow() : this(PanelTypes.Unknown)
		{
		}

		/// <summary>
		/// _wasActivated records that the window has been focused at least once. The Finished
		/// handler reads it when deciding whether to close on its own.
		/// </summary>
		public MainWindow(PanelTypes panel) : base(panel)
		{
			InitializeComponent();
			Activated += (s, e) =>
			{
				_wasActivated = true;
			};
		}
		/// <summary>
		/// Archives waiting for a password, newest on top. The form always shows the top entry, and
		/// onPasswordAccepted and onPasswordCancel act on it.
		/// </summary>
		private Stack<ArchiveCommon.SevenZWrapper> passwordQuestions = new Stack<ArchiveCommon.SevenZWrapper>();
		private bool _wasActivated;

		/// <summary>
		/// The progress panel is loaded with the saved completed list, so earlier results show at
		/// start. Its tab button is enabled only when the panel holds items.
		/// </summary>
		protected override void preparePanels(ToolPanelCollection panels)
		{
			var dropPanel = new DropPanel();

			panels.add(PanelTypes.dropTab, dropPanel, Strings.tabDropTooltip);
			panels.setPanelMaxHeight(dropPanel, 300);

			var progressPanel = new ArchiveCommon.ProgressPanel();
			// If the window Height is unset (NaN), the progress panel gets no height limit.
			progressPanel.MaxHeight = double.IsNaN(Height) ? double.PositiveInfinity : Height;
			progressPanel.DropPanelText = Strings.dropDescription;
			// Clear-all empties the saved history. If no rows are left, the progress tab is
			// disabled and the drop panel is shown.
			progressPanel.OnClearAllButtonPressed += (s, e) =>
			{
				App.Prefs.CompletedItemsList = new List<ArchiveCommon.CompletedItem>();
				if (progressPanel.ItemsCount() == 0)
				{
					enableTopPanelButton(PanelTypes.progressTab, false);
					showPanel(PanelTypes.dropTab);
				}
			};

			progressPanel.AddCompletedList(App.Prefs.CompletedItemsList, onItemButtonClick);
			panels.add(PanelTypes.progressTab, progressPanel, Strings.tabProgressTooltip);

			panels.add(PanelTypes.aboutTab, new AboutPanel());
			panels.add(PanelTypes.prefTab, new PrefPanel());

			if (progressPanel.ItemsCount() != 0)
			{
				enableTopPanelButton(PanelTypes.progressTab, true);
			}
			else
			{
				enableTopPanelButton(PanelTypes.progressTab, false);
			}
		}

		/// <summary>
		/// Extracts into the folder taken from the user's folder preference.
		/// </summary>
		internal void runUnarchivation(string archivePath)
		{
			createArchiver(archivePath, UnarchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.fetchUserPicked));
		}

		/// <summary>
		/// If prefsPath is null, the output path is derived from the archive path alone; otherwise
		/// it is placed under prefsPath. wasToolOpened false marks a launch made only for this job.
		/// </summary>
		public void createArchiver(string archivePath, string prefsPath = null, string password = null, bool wasToolOpened = true)
		{
			var targetPath = prefsPath != null ? 
				ArchiveCommon.SevenZWrapper.GenerateOutputPathForExtract(archivePath, prefsPath) : 
				ArchiveCommon.SevenZWrapper.GenerateOutputPathForExtract(archivePath);
					
			createArchiverWithTargetDir(archivePath, targetPath, password, wasToolOpened);
		}

		public void createArchiverWithBasePath(string archivePath, string basePath, string password = null, bool wasToolOpened = true)
		{
			var targetPath = ArchiveCommon.SevenZWrapper.GenerateOutputPathForExtract(archivePath, basePath);
			createArchiverWithTargetDir(archivePath, targetPath, password, wasToolOpened);
		}

		/// <summary>
		/// A missing file, or a failure while reading its size, is logged and returns early, so no
		/// wrapper and no row are created.
		/// </summary>
		private void createArchiverWithTargetDir(string archivePath, string targetPath, string password = null, bool wasToolOpened = true)
		{

			var stringsKeeper = new ArchiveStringsKeeper();
			try
			{
				var archiveFile = new FileInfo(archivePath);
				if (!archiveFile.Exists)
				{
					Logging.PTLog("Archive path does not exist");
					return;
				}
				CEP.log(CEP.ACTION_START, null, new CEPDictionary { { "ArchiveSize", archiveFile.Length } });
			}
			catch (Exception e)
			{
				Logging.PTLog("An error occurred while extracting archive size: {0}", e.Message);
				return;
			}

			// 7z.exe is expected in the install folder.
			var archiver = new ArchiveCommon.SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe"));
			archiver.SetResultPath(targetPath);

			archiver.OnPasswordQuestion += OnPasswordQuestion;
			archiver.OnWrongPassword += OnWrongPassword;
			archiver.OnNotAnArchive += OnNotAnArchive;
			archiver.OnValidationCompleted += OnValidationCompleted;
			archiver.OnSuccessfulCompletion += OnSuccessfulCompletion;

			// Any progress value other than 100 shows a Normal taskbar state; at exactly 100 the
			// taskbar indicator is cleared.
			archiver.ProgressChanged += (p) =>
			{
				reportProgress(p.progress != 100 ? System.Windows.Shell.TaskbarItemProgressState.Normal : System.Windows.Shell.TaskbarItemProgressState.None);
			};
			archiver.Finished += (ArchiveCommon.SevenZWrapper.FinishedEventArgs args) =>
			{
				CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Status", args.Status.ToString() } });
				// ClosePasswordPanel either re-shows the next pending question or, if none is
				// left, restores the drop area.
				ClosePasswordPanel();

				var panel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
				panel.MoveToCompleted(archiver);
				// A cancelled job has left the list and the history (cancelArchiving) before its end
				// arrives, so it is not written back.
				if (args.Status != ArchiveCommon.SevenZWrapper.FinishStatus.Cancelled)
				{
					// The list is read, appended and then assigned back, so the property setter
					// receives the updated list.
					var completedList = App.Prefs.CompletedItemsList;
					completedList.Add(new ArchiveCommon.CompletedItem
					{
						name = archiver.SourceName,
						statusString = args.getStatusText(archiver.TargetPath, stringsKeeper),
						fullResultPath = archiver.TargetPath,
					});
					App.Prefs.CompletedItemsList = completedList;
				}

				// opened from cmd or from agent, now there's nothing else to do
				if (CanShutdown() && !wasToolOpened && !_wasActivated)
				{
					Close();
				}
			};

			var panelItem = new ArchiveCommon.SingleArchiveProcess(archiver, Path.GetFileName(archivePath), stringsKeeper);
			panelItem.ButtonClicked += onItemButtonClick;
			// A double-click on a row that ended with a wrong password, or as protected, reopens
			// its question and keeps the typed text. RemoveArchiveQuestion first takes it out of
			// the stack so it is not pushed twice.
			panelItem.MouseDoubleClick += (s, a) =>
			{
				if (archiver.GetFinishStatus() == ArchiveCommon.SevenZWrapper.FinishStatus.InvalidPass ||
					archiver.GetFinishStatus() == ArchiveCommon.SevenZWrapper.FinishStatus.FileProtected)
				{
					RemoveArchiveQuestion(archiver);
					ShowPasswordPanel(archiver, false);
				}
			};
			archiver.Unarchive(archivePath, password);

			getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab).AddItem(panelItem);

			enableTopPanelButton(PanelTypes.progressTab, true);
		}

		/// <summary>
		/// Runs on the UI thread through Invoke. It only switches to the progress tab when no
		/// password question is pending, so an open form is not hidden.
		/// </summary>
		private void OnValidationCompleted()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (passwordQuestions.Count == 0)
				{
					ClosePasswordPanel();
					showPanel(PanelTypes.progressTab);
				}

			});
		}

		public string GetTargetFromSelectFolderDialog(string startFrom)
		{
			return Win32Api.browseForFolder(startFrom, "", this, 1u);
		}

		/// <summary>
		/// Each selected file starts its own job. Returns true when the dialog was confirmed and
		/// false when it was cancelled.
		/// </summary>
		internal bool onOpenButtonClicked()
		{
			var dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.AddExtension = true;
			dialog.Multiselect = true;
			dialog.DefaultExt = ".zip";
			// also some files cannot be open on windows, but can unarchived by 7z
			dialog.Filter = "Archive files|*.7z;*.apm;*.ar;*.a;*.deb;*.lib;*.arj;*.bz2;*.bzip2;*.tbz2;*.tbz;*.cab;*.hxs;*.hxi;*.hxr;*.hxq;*.hxw;*.lit;*.cpio;*.cramfs;*.dmg;*.elfv;*.ext;*.ext2;*.ext3;*.ext4;*.img;*.fat;*.img;*.gz;*.gzip;*.tgz;*.tpz;*.gpt;*.mbr;*.hfs;*.hfsx;*.ihex;*.iso;*.img;*.lzh;*.lha;*.lzma;*.lzma86;*.macho;*.mbr;*.mslz;*.mub;*.nsis;*.ntfs;*.img;*.sys;*.te;*.pmd;*.qcow;*.qcow2;*.qcow2c;*.rar;*.r00;*.rar;*.r00;*.rpm;*.001;*.squashfs;*.swf;*.swf;*.tar;*.ova;*.udf;*.iso;*.img;*.scap;*.uefif;*.vdi;*.vhd;*.vmdk;*.wim;*.swm;*.esd;*.xar;*.pkg;*.xz;*.txz;*.z;*.taz;*.zip;*.zipx;*.xpi;*.odt;*.ods";
			if (dialog.ShowDialog() == true)
			{
				foreach (var file in dialog.FileNames)
				{
					createArchiver(file, UnarchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.fetchUserPicked));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restores and shows the window for the question, and takes the job's row off the progress
		/// panel while it waits.
		/// </summary>
		private void OnPasswordQuestion(ArchiveCommon.SevenZWrapper archiver, EventArgs args)
		{
			ShowPasswordPanel(archiver);
			WindowState = WindowState.Normal;
			Show();
			removeArchiverFromProgressTab(archiver);
		}

		/// <summary>
		/// Pushing before drawing keeps the form in step with the stack top. clearPassword false
		/// keeps the text already typed.
		/// </summary>
		private void ShowPasswordPanel(ArchiveCommon.SevenZWrapper archiver, bool clearPassword = true)
		{
			passwordQuestions.Push(archiver);


			showPanel(PanelTypes.dropTab);
			SetToPasswordPanel(archiver, clearPassword);
		}

		private void SetToPasswordPanel(ArchiveCommon.SevenZWrapper archiver, bool clearPassword = true)
		{
			var dropPanel = getPanel<DropPanel>(PanelTypes.dropTab);
			// enable password grid
			dropPanel.passwordGrid.Visibility = Visibility.Visible;
			// hide drop area
			dropPanel.dropFileCanvas.Visibility = Visibility.Collapsed;

			dropPanel.title.Text = string.Format(Strings.passwordQuestion, archiver.SourceName);
			// The "incorrect password" label shows only when the archiver's last finish status is
			// InvalidPass.
			dropPanel.incorrectPass.Visibility = archiver.GetFinishStatus() == ArchiveCommon.SevenZWrapper.FinishStatus.InvalidPass ? Visibility.Visible : Visibility.Collapsed;

			if (clearPassword)
			{
				dropPanel.txtPasswordbox.Password = string.Empty;
			}
		}

		/// <summary>
		/// While questions remain, the top is popped and shown again; ShowPasswordPanel pushes it
		/// back, so the stack size does not change and the form stays. Only an empty stack brings
		/// back the drop area.
		/// </summary>
		private void ClosePasswordPanel()
		{
			if (passwordQuestions.Count > 0)
			{
				ShowPasswordPanel(passwordQuestions.Pop());
				return;
			}

			var dropPanel = getPanel<DropPanel>(PanelTypes.dropTab);
			// disable password grid
			dropPanel.passwordGrid.Visibility = Visibility.Collapsed;
			// show drop area
			dropPanel.dropFileCanvas.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Stops the running attempt and asks again without clearing the typed text.
		/// </summary>
		private void OnWrongPassword(ArchiveCommon.SevenZWrapper archiver)
		{
			archiver.Cancel();
			ShowPasswordPanel(archiver, false);
		}

		/// <summary>
		/// Shows a modal warning, then moves the row to the completed list and switches to the
		/// progress tab.
		/// </summary>
		private void OnNotAnArchive(ArchiveCommon.SevenZWrapper archiver)
		{
			MsgBox.showModal(string.Format(ArchiveCommon.Properties.Strings.notAnArchiveFull, archiver.SourceName),
				ArchiveCommon.Properties.Strings.unarchiveError, MsgBoxButton.Ok, MsgBoxImage.Warning);

			var panel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
			panel.MoveToCompleted(archiver);
			showPanel(PanelTypes.progressTab);
		}

		private void OnSuccessfulCompletion(ArchiveCommon.SevenZWrapper archiver)
		{
			// Dispatcher used, because of async call from proc exit event 
			Utils.execInDispatcher(() =>
			{
				removeArchiverFromProgressTab(archiver);
			});
		}

		/// <summary>
		/// An empty password only beeps and leaves the question open. Otherwise the top question is
		/// popped, its old row is removed and its job cancelled, and a new job starts with the same
		/// source, the same target and the given password.
		/// </summary>
		internal void onPasswordAccepted(string pass)
		{
			if (pass.Length == 0)
			{
				System.Media.SystemSounds.Beep.Play();
			}
			else
			{
				try
				{
					var archiver = passwordQuestions.Pop();
					archiver.ResetPasswordState();
					removeArchiverFromProgressTab(archiver);
					archiver.Cancel();
					createArchiverWithTargetDir(archiver.SourcePath, archiver.TargetPath, pass);
					archiver.PassPassword(pass);
				}
				catch (Exception e) // File already processed
				{
					Logging.PTLog("Attempted to click multiple times: {0}", e.Message);
				}
			}
		}

		/// <summary>
		/// Cancels and drops the top question with its row. ClosePasswordPanel then shows the next
		/// question or the drop area.
		/// </summary>
		internal void onPasswordCancel()
		{
			CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Status", "PasswordCancelled" } });
			if (passwordQuestions.Count > 0)
			{
				var archiver = passwordQuestions.Pop();
				archiver.Cancel();
				removeArchiverFromProgressTab(archiver);
			}

			ClosePasswordPanel();
		}

		/// <summary>
		/// When the last row goes, the drop tab is shown and the progress tab button is disabled.
		/// </summary>
		private void removeArchiverFromProgressTab(ArchiveCommon.SevenZWrapper archiver)
		{
			// remove archiver
			getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab).RemoveItem(archiver);
			if (getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab).ItemsCount() == 0)
			{
				showPanel(PanelTypes.dropTab);
				enableTopPanelButton(PanelTypes.progressTab, false);
			}
		}

		/// <summary>
		/// The row button opens the result for a finished job and cancels an unfinished one.
		/// </summary>
		private void onItemButtonClick(ArchiveCommon.SingleArchiveProcess item)
		{
			if (item.IsComplete)
			{
				showItemInFolder(item);
			}
			else
			{
				cancelArchiving(item);
			}
		}

		/// <summary>
		/// Explorer is opened only if the target path is non-empty and still exists.
		/// </summary>
		private void showItemInFolder(ArchiveCommon.SingleArchiveProcess item)
		{
			if (!string.IsNullOrEmpty(item.TargetFullPath) &&
				ArchiveCommon.SevenZWrapper.Exists(item.TargetFullPath))
			{
				Utils.showFileInExplorer(item.TargetFullPath);
			}
		}

		/// <summary>
		/// Besides cancelling, this deletes the job from the saved history, withdraws any pending
		/// password question for it and resets the taskbar state.
		/// </summary>
		private void cancelArchiving(ArchiveCommon.SingleArchiveProcess item)
		{
			item.Cancel();
			var panel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);
			panel.RemoveItem(item);
			App.Prefs.CompletedItemsList = item.deleteFromCompleted(App.Prefs.CompletedItemsList);
			
			CheckPasswordQuestion(item);
			
			reportProgress(System.Windows.Shell.TaskbarItemProgressState.None);

			if (panel.ItemsCount() == 0)
			{
				showPanel(PanelTypes.dropTab);
				enableTopPanelButton(PanelTypes.progressTab, false);
			}

		}

		/// <summary>
		/// Only the first question whose wrapper matches the row is removed.
		/// </summary>
		private void CheckPasswordQuestion(ArchiveCommon.SingleArchiveProcess singleArchiveProcess)
		{
			if (passwordQuestions.Count > 0)
			{
				ArchiveCommon.SevenZWrapper archiverToRemove = null;
				foreach (var archiver in passwordQuestions)
				{
					if (singleArchiveProcess.IsSameArchiver(archiver))
					{
						archiverToRemove = archiver;
						break;
					}
				}
				if (archiverToRemove != null)
				{
					RemoveArchiveQuestion(archiverToRemove);
				}
			}
		}

		/// <summary>
		/// Stack.ToArray lists the top first. Example: a stack of C, B, A (top first) with B
		/// removed gives [C, A], reversed [A, C]; the constructor pushes A and then C, so C stays
		/// on top. The new top is then popped and re-shown, which pushes it back.
		/// </summary>
		private void RemoveArchiveQuestion(ArchiveCommon.SevenZWrapper archiverToRemove)
		{
			var list = new List<ArchiveCommon.SevenZWrapper>(passwordQuestions.ToArray());
			list.Remove(archiverToRemove);
			// ToArray lists the top first; reversed, the rebuilt stack keeps its order.
			list.Reverse();
			passwordQuestions = new Stack<ArchiveCommon.SevenZWrapper>(list);
			
			if (passwordQuestions.Count > 0)
			{
				ShowPasswordPanel(passwordQuestions.Pop());
			}
		}

		/// <summary>
		/// Creates TaskbarItemInfo on first use, then sets its state and the panel's total
		/// progress, and sends the same value to the agent.
		/// </summary>
		private void reportProgress(System.Windows.Shell.TaskbarItemProgressState taskState)
		{
			var progressPanel = getPanel<ArchiveCommon.ProgressPanel>(PanelTypes.progressTab);

			double progress = progressPanel.TotalProgress();
			var taskbarItem = TaskbarItemInfo;
			if (taskbarItem == null)
			{
				TaskbarItemInfo = taskbarItem = new System.Windows.Shell.TaskbarItemInfo();
			}
			taskbarItem.ProgressState = taskState;
			taskbarItem.ProgressValue = progress;

			App.sendProgressToAgent(progress);
		}

		/// <summary>
		/// The drop is handed to the drop panel. DragLeave is then called to reset the border and
		/// stop the drag animation.
		/// </summary>
		private void MainWindow_Drop(object sender, System.Windows.DragEventArgs e)
		{
			BorderBrush = SystemColors.ActiveBorderBrush;
			var dropPanel = getPanel<DropPanel>(PanelTypes.dropTab);
			dropPanel.PasteCanvas_Drop(sender, e);
			MainWindow_DragLeave(sender, e);
		}

		private void MainWindow_DragOver(object sender, DragEventArgs e)
		{
			BorderBrush = (FindResource("HighlightWindowBorder") as System.Windows.Media.SolidColorBrush);

			// A drag that allows only Link is refused, and the cursor shows No.
			if (e.AllowedEffects == DragDropEffects.Link)
			{
				e.Effects = DragDropEffects.None;
				Mouse.SetCursor(Cursors.No);
			}
		}

		private void MainWindow_DragLeave(object sender, DragEventArgs e)
		{
			Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;
			var dropPanel = getPanel<DropPanel>(PanelTypes.dropTab);
			dropPanel.dropFileCanvas.stopDragAnimation();
		}

		/// <summary>
		/// Key presses are forwarded to the drop panel.
		/// </summary>
		private void ToolMainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			var dropPanel = getPanel<DropPanel>(PanelTypes.dropTab);
			dropPanel.onMainPanelKeyDown(e);
		}
	}
}
