/*
 * Shows one FileDetails as a list row: its cached icon, short name, formatted size and a button
 * that reveals the item on disk. The full path is the name's tooltip.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using ToolboxCommon;
using CleanDriveCommon;

namespace CleanDrive
{
    public partial class FileViewer : ColorizedListViewItem
    {
        FileDetails _file;
        public FileViewer(FileDetails file)
        {
            InitializeComponent();
            _file = file;
            fileIcon.Source = App.IconsCache[file.Name];
            try
            {
                // FileInfo throws on some path strings; in that case the name is cut out of the
                // raw path with Path.GetFileName instead.
                txtFileName.Text = (new FileInfo(file.Name)).Name;
            }
            catch
            {
                txtFileName.Text = Path.GetFileName(file.Name);
            }
            txtSize.Text = UICleanLogic.getTextForFileSize(file.Size, true);
            txtFileName.ToolTip = file.Name;
            btnLocation.ToolTip = ToolboxCommon.Properties.Strings.showItemExplorer;
        }

        private void onBtnLocationClick(object sender, RoutedEventArgs e)
        {
            // A folder is opened through the shell; a file, or a path gone since the scan, is shown
            // selected in Explorer instead.
            if (Directory.Exists(_file.Name))
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = _file.Name,
                    UseShellExecute = true
                };
                p.Start();
            }
            else
                Utils.showFileInExplorer(_file.Name);
        }
    }
}
