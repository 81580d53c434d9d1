/*
 * Displays the bytes freed, summing CleanedSize over every entry whether checked or not. Its
 * new-scan button clears the file list cache, starts a size calculation and switches back to the
 * clean panel.
 */
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace CleanDrive
{
    public partial class ResultPanel : UserControl
    {
        public ResultPanel()
        {
            InitializeComponent();
        }

        private void newScanClick(object sender, RoutedEventArgs e)
        {
            FileListViewer.clearCache();
            UICleanLogic.calculateSize();
            App.MainWnd.showPanel(MainWindow.CLEAN_PANEL);
        }

        internal long updateResults()
        {
            long size = 0;
            foreach (var i in UICleanLogic.Infos)
            {
                size += i.Cleaner.CleanedSize;
            }

            _valueTxt.Text = UICleanLogic.getTextForSize(size);
            return size;
        }
    }
}
