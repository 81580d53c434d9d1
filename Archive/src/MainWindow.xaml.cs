/*
 * Runs Archive's jobs from the window. Files come from the drop panel, the Open dialog or App's
 * argument handling; archiveFiles and runArchivationToFolder pick the archive path, and
 * runArchivation either starts a SevenZWrapper job at once or, with password protection on, queues
 * it and shows the password question on the drop panel. Finished jobs go to the progress panel's
 * history and the stored preferences list, and taskbar and agent progress follow each change.
 * Closing cancels running jobs and drops queued ones, after asking unless the system is shutting
 * down.
 */
namespace Archive;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ArchiveCommon;
using ToolboxCommon;
using ToolboxCommon.Controls;
using Archive.Properties;

/// <summary>
/// Archive's window: the drop panel (which also asks for the password when archives are
/// protected), the progress panel with the history, About and Preferences.
/// </summary>
public partial class MainWindow : ToolMainWindow
{
    /// <summary>Jobs waiting for their password, the first one asked now.</summary>
    private readonly Queue<(string[] files, string archivePath, bool wasToolOpened)> _passwordQuestions = new ();
    /// <summary>
    /// Set on any activation; with wasToolOpened and the queue it decides whether a finished
    /// command-line job closes the window.
    /// </summary>
    private bool _wasActivated;

    public MainWindow() : this(PanelTypes.None)
    {
    }

    public MainWindow(PanelTypes panel) : base(panel)
    {
        InitializeComponent();
        Activated += (s, e) => _wasActivated = true;
    }

    /// <summary>
    /// The null-forgiving operators rely on preparePanels having added both panels.
    /// </summary>
    private ProgressPanel Progress => getPanel<ProgressPanel>(PanelTypes.progressTab)!;

    private DropPanel DropPanel => getPanel<DropPanel>(PanelTypes.dropTab)!;

    protected override void preparePanels(ToolPanelCollection panels)
    {
        var dropPanel = new DropPanel();
        panels.add(PanelTypes.dropTab, dropPanel, Strings.tabDropTooltip);
        panels.setPanelMaxHeight(dropPanel, 300);

        var progressPanel = new ProgressPanel();
        progressPanel.DropPanelText = Strings.dropDescription;
        progressPanel.OnClearAllButtonPressed += (s, e) =>
        {
            // Clear all wipes the stored history at once; the progress tab is disabled and the
            // drop panel shown only if no items remain, running ones included.
            App.Prefs.CompletedItemsList = new List<CompletedItem>();
            if (progressPanel.ItemsCount() == 0)
            {
                enableTopPanelButton(PanelTypes.progressTab, false);
                showPanel(PanelTypes.dropTab);
            }
        };
        // History from earlier runs is loaded here, and its buttons share onItemButtonClick with
        // running items.
        progressPanel.AddCompletedList(App.Prefs.CompletedItemsList, onItemButtonClick);
        panels.add(PanelTypes.progressTab, progressPanel, Strings.tabProgressTooltip);
        panels.setPanelMaxHeight(progressPanel, 300);

        panels.add(PanelTypes.About, new AboutPanel());
        panels.add(PanelTypes.Prefs, new PrefPanel());

        enableTopPanelButton(PanelTypes.progressTab, progressPanel.ItemsCount() != 0);
    }

    #region Archiving
    /// <summary>Archives the files into (or as) the target: an existing folder gets a new archive named after the files.</summary>
    public void runArchivationToFolder(string[] files, string saveTo)
    {
        // With files ["C:\a\report.docx"] and the existing folder "D:\Out", the archive is
        // "D:\Out\report.zip", or "D:\Out\report (2).zip" when that is taken; a saveTo that is not
        // a folder is used as the archive path itself.
        string archivePath = Directory.Exists(saveTo) ? SevenZWrapper.GenerateFullResultArchivePath(files, saveTo) : saveTo;
        runArchivation(files, archivePath, true);
    }

    /// <summary>Files from a drop, a paste or the Open dialog, archived into the output folder of the preferences.</summary>
    internal void archiveFiles(string[] paths)
    {
        // Only paths that exist are kept; if none do, the user is warned and nothing is archived.
        string[] files = SevenZWrapper.GetFilesFromArgs(paths);
        if (files.Length == 0)
        {
            MsgBox.showModal(Strings.errInvalidFile, Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }
        string? folder = ArchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.Show);
        // With no output folder the archive goes next to the files: two files in "C:\docs" give
        // "C:\docs\docs.zip", named after their folder.
        runArchivation(files, folder != null ? SevenZWrapper.GenerateFullResultArchivePath(files, folder) : SevenZWrapper.GenerateFullResultArchivePath(files));
    }

    /// <summary>Archives the files; with password protection on, the password is asked for first.</summary>
    public void runArchivation(string[] files, string archivePath, bool wasToolOpened = true)
    {
        if (App.Prefs.ProtectWithPassword)
        {
            // The question shows the head of the queue; later jobs wait their turn there.
            _passwordQuestions.Enqueue((files, archivePath, wasToolOpened));
            // The window is restored and shown, since a command-line job may have left it
            // minimized or hidden.
            WindowState = WindowState.Normal;
            Show();
            showPasswordQuestion();
            return;
        }
        // A null password makes the wrapper build an archive without encryption.
        startArchiver(files, archivePath, null, wasToolOpened);
    }

    private void startArchiver(string[] files, string archivePath, string? password, bool wasToolOpened)
    {
        var stringsKeeper = new ArchiveStringsKeeper();
        // Only the file count and whether a password was given are logged, never the password.
        CEP.log(CEP.ACTION_START, null, new CEPDictionary { { "Files", files.Length }, { "Password", password != null } });

        // When 7z.exe is missing from the install folder, the wrapper looks for 7-Zip on the PATH.
        var archiver = new SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe"));
        archiver.SetResultPath(archivePath);
        // At 100 percent the taskbar progress is switched off rather than shown full.
        archiver.ProgressChanged += (p) =>
            reportProgress(p.progress != 100 ? System.Windows.Shell.TaskbarItemProgressState.Normal : System.Windows.Shell.TaskbarItemProgressState.None);
        archiver.Finished += (args) =>
        {
            CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Status", args.Status.ToString() } });
            // The getter reads a fresh list from the stored bytes, so the added item is kept only
            // by the assignment back below.
            Progress.MoveToCompleted(archiver);
            var completedList = App.Prefs.CompletedItemsList;
            completedList.Add(new CompletedItem
            {
                name = archiver.TargetName,
                statusString = args.getStatusText(archiver.TargetPath, stringsKeeper),
                fullResultPath = archiver.TargetPath,
            });
            App.Prefs.CompletedItemsList = completedList;
            // Resets the taskbar after each job, whatever the others are doing.
            reportProgress(System.Windows.Shell.TaskbarItemProgressState.None);

            // Started from the command line or the agent and never looked at: nothing is left to do.
            if (CanShutdown() && !wasToolOpened && !_wasActivated && _passwordQuestions.Count == 0)
                Close();
        };

        // The wrapper was made on the UI thread, so its events are queued on that dispatcher and
        // cannot run before AddItem below in this same turn.
        var item = new SingleArchiveProcess(archiver, Path.GetFileName(archivePath), stringsKeeper);
        item.ButtonClicked += onItemButtonClick;
        // Returns at once; 7-Zip runs on a background thread.
        archiver.Archive(files, password);
        Progress.AddItem(item);
        enableTopPanelButton(PanelTypes.progressTab, true);
        showPanel(PanelTypes.progressTab);
    }

    internal bool onOpenButtonClicked()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = Strings.addFile };
        // A cancelled dialog archives nothing and reports false.
        if (dialog.ShowDialog() != true)
            return false;
        archiveFiles(dialog.FileNames);
        return true;
    }

    private void onItemButtonClick(SingleArchiveProcess item)
    {
        // The button cancels a running item; on a finished one it reveals the result, only if that
        // file still exists.
        if (!item.IsComplete)
        {
            item.Cancel();
            return;
        }
        if (!string.IsNullOrEmpty(item.TargetFullPath) && SevenZWrapper.Exists(item.TargetFullPath))
            Utils.showFileInExplorer(item.TargetFullPath);
    }
    #endregion

    #region Password
    private void showPasswordQuestion()
    {
        // The third field, wasToolOpened, is not needed to ask the question.
        var (files, archivePath, _) = _passwordQuestions.Peek();
        showPanel(PanelTypes.dropTab);
        DropPanel.dropFileCanvas.Visibility = Visibility.Collapsed;
        DropPanel.passwordGrid.Visibility = Visibility.Visible;
        DropPanel.title.Text = Strings.withPassword + " " + Path.GetFileName(archivePath);
        // Clears the password typed for the previous job.
        DropPanel.txtPasswordbox.Password = string.Empty;
        DropPanel.txtPasswordbox.txtPasswordbox.Focus();
    }

    private void closePasswordQuestion()
    {
        // Called after a job leaves the queue: if more wait, the next question replaces the old
        // one instead of the drop canvas.
        if (_passwordQuestions.Count > 0)
        {
            showPasswordQuestion();
            return;
        }
        DropPanel.passwordGrid.Visibility = Visibility.Collapsed;
        DropPanel.dropFileCanvas.Visibility = Visibility.Visible;
    }

    internal void onPasswordAccepted(string password)
    {
        // An empty password is refused with a beep and the question stays open.
        if (password.Length == 0 || _passwordQuestions.Count == 0)
        {
            System.Media.SystemSounds.Beep.Play();
            return;
        }
        // Dequeue must come before closePasswordQuestion, which would otherwise show the same job
        // again.
        var (files, archivePath, wasToolOpened) = _passwordQuestions.Dequeue();
        closePasswordQuestion();
        startArchiver(files, archivePath, password, wasToolOpened);
    }

    internal void onPasswordCancel()
    {
        // The check avoids Dequeue on an empty queue, which throws.
        if (_passwordQuestions.Count > 0)
            _passwordQuestions.Dequeue();
        // The cancelled job is dropped; no archive is made for it.
        CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Status", "PasswordCancelled" } });
        closePasswordQuestion();
    }
    #endregion

    #region Closing
    /// <summary>Only running jobs stop a shutdown; a pending password question does not.</summary>
    public bool CanShutdown() => !Progress.IsAnyRunning();

    /// <summary>
    /// App calls this on the agent's exit command and on an expired license.
    /// </summary>
    public void ForceClose()
    {
        Progress.CancelAllRunningProcesses();
        _passwordQuestions.Clear();
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Nothing running and no question waiting: the window closes without asking.
        if (!Progress.IsAnyRunning() && _passwordQuestions.Count == 0)
            return;
        // During system shutdown no question is asked; Yes drops waiting jobs and cancels running
        // ones, No keeps the window open.
        if (Utils.inShutdownStarted() || MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.quitQuestionDesc), Strings.quitQuestion, MsgBoxButton.YesNo, MsgBoxImage.Question) == MsgBoxResult.Yes)
        {
            _passwordQuestions.Clear();
            Progress.CancelAllRunningProcesses();
        }
        else
            e.Cancel = true;
    }
    #endregion

    #region Taskbar, drag and keys
    private void reportProgress(System.Windows.Shell.TaskbarItemProgressState taskState)
    {
        double progress = Progress.TotalProgress();
        // The taskbar info is created on the first report.
        TaskbarItemInfo ??= new System.Windows.Shell.TaskbarItemInfo();
        TaskbarItemInfo.ProgressState = taskState;
        TaskbarItemInfo.ProgressValue = progress;
        // The same value goes to the agent, drawn as a progress image.
        App.sendProgressToAgent(progress);
    }

    private void MainWindow_Drop(object sender, DragEventArgs e)
    {
        DropPanel.PasteCanvas_Drop(sender, e);
        // Reuses DragLeave to put the border back after the drop.
        MainWindow_DragLeave(sender, e);
    }

    private void MainWindow_DragOver(object sender, DragEventArgs e)
    {
        BorderBrush = FindResource("HighlightWindowBorder") as System.Windows.Media.SolidColorBrush;
        // A drag that offers only Link is refused with the No cursor.
        if (e.AllowedEffects == DragDropEffects.Link)
        {
            e.Effects = DragDropEffects.None;
            Mouse.SetCursor(Cursors.No);
        }
    }

    private void MainWindow_DragLeave(object sender, DragEventArgs e)
    {
        BorderBrush = SystemColors.ActiveBorderBrush;
        DropPanel.dropFileCanvas.stopDragAnimation();
    }

    /// <summary>
    /// The window's key presses go to the drop panel's Ctrl+V handling.
    /// </summary>
    private void MainWindow_KeyDown(object sender, KeyEventArgs e) => DropPanel.onMainPanelKeyDown(e);
    #endregion
}
