/*
 * Passes the drop panel's user actions to the main window. Dropped, pasted or picked files go to
 * archiveFiles, and the password grid's OK and Cancel go to its password queue. The window
 * switches between the grid and the drop canvas, and forwards its own drop and key events here.
 */
namespace Archive;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class DropPanel : UserControl
{
    public DropPanel()
    {
        InitializeComponent();
    }

    /// <summary>Ctrl+V archives the files copied in the file manager.</summary>
    internal void onMainPanelKeyDown(KeyEventArgs e)
    {
        // Either Ctrl key counts; without a file list on the clipboard the key press does nothing.
        if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)) && e.Key == Key.V && Clipboard.ContainsFileDropList())
            App.MainWnd!.archiveFiles(Clipboard.GetFileDropList().Cast<string>().ToArray());
    }

    /// <summary>All the files of one drop go into one archive.</summary>
    public void PasteCanvas_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
            App.MainWnd!.archiveFiles((string[])e.Data.GetData(DataFormats.FileDrop));
        // Runs after every drop, files or not, so the animation started on DragEnter stops.
        dropFileCanvas.stopDragAnimation();
    }

    private void DropPanel_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetFormats().Contains(DataFormats.FileDrop))
            dropFileCanvas.startDragAnimation();
    }

    private void passwordChanged()
    {
        // Any character above 127, outside ASCII, shows the warning; it is checked again on each
        // change.
        nonEnWarning.Visibility = txtPasswordbox.Password.Any(c => c > 127) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void btnOkClick(object sender, RoutedEventArgs e) => App.MainWnd!.onPasswordAccepted(txtPasswordbox.Password);

    private void btnCancelClick(object sender, RoutedEventArgs e) => App.MainWnd!.onPasswordCancel();

    private void dropFileCanvasButtonClick() => App.MainWnd!.onOpenButtonClicked();
}
