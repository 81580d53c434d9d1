/*
 * Shows the files a cleaner found as a list of rows, with each of the cleaner's folders merged
 * into one row whose size is the sum of the files beneath it. addFileViews sets the title first
 * and then builds the rows. The built list is kept in a static per-type cache shared by all
 * viewers, so later views of the same type reuse it until clearCache empties it. The Back button
 * returns the main window to its previous view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CleanDriveCommon;
using System.Linq;
using ToolboxCommon;

namespace CleanDrive
{
    public partial class FileListViewer : UserControl
    {
        private CleanerBase _cleaner;
        /// <summary>
        /// Shared across instances and holding the merged, sorted list per cleaner type. Changes to
        /// a cleaner's results are not seen until clearCache is called.
        /// </summary>
        private static Dictionary<CleanItemsType, List<FileDetails>> _filesCache = new Dictionary<CleanItemsType, List<FileDetails>>();

        public FileListViewer()
        {
            InitializeComponent();
        }

        internal static void clearCache()
        {
            _filesCache.Clear();
        }

        public void addFileViews(CleanerBase cleaner)
        {
            _cleaner = cleaner;
            setCleanTypeTitle(cleaner.ItemType);
            setDirectoriesAndFiles();
        }


        private void setCleanTypeTitle(CleanItemsType cleanItemsType)
        {
            var enumStrings = Utils.getEnumStringsFromAssembly<CleanItemsType>(typeof(CleanItemsType).Assembly);
            txtTitle.Text = enumStrings[cleanItemsType];
            // Detaching any ItemsSource lets setDirectoriesAndFiles fill Items directly, which WPF
            // refuses to allow while an ItemsSource is set.
            filesList.ItemsSource = null;
        }

        internal static List<FileDetails> getCachedFiles(CleanItemsType type)
        {
            List<FileDetails> files;
            if (_filesCache.TryGetValue(type, out files))
                return files;
            else
                return null;
        }

        private void setDirectoriesAndFiles()
        {
            filesList.Items.Clear();
            // The cached list is the same object handed back by getCachedFiles, so every viewer of
            // this type shares it.
            List<FileDetails> all = getCachedFiles(_cleaner.ItemType);
            if (all == null)
            {
                all = new List<FileDetails>();
                List<FileDetails> folders = _cleaner.Directories;
                // Copied so that removing counted files leaves the cleaner's own list unchanged; a
                // null Files is treated as empty.
                List<FileDetails> filesNoFolders = new List<FileDetails>(_cleaner.Files ?? new List<FileDetails>());
                if (folders != null)
                {
                    foreach (var dir in folders)
                    {
                        string dirName = dir.NameLowCase;
                        long size = 0;
                        for (int i = 0; i < filesNoFolders.Count; )
                        {
                            // A file is counted toward the first folder that is its lowercase Parent
                            // or contains it, then removed, so later folders never count it twice.
                            var parent = filesNoFolders[i].Parent;
                            if (parent != null && (parent == dirName || parent.StartsWith(dirName + System.IO.Path.DirectorySeparatorChar)))
                            {
                                size += filesNoFolders[i].Size;
                                filesNoFolders.RemoveAt(i);
                            }
                            else
                                i++;
                        }
                        // The folder's own FileDetails object receives the summed size, so the
                        // cleaner's Directories entries are changed too.
                        dir.Size = size;
                        all.Add(dir);
                    }
                }
                all.AddRange(filesNoFolders);
                // Worked example: folder c:\tmp with files under c:\tmp (100) and c:\tmp\a (50),
                // plus a file under c:\other (30), gives the rows tmp 150 and then the c:\other
                // file at 30. Equal sizes keep folders before files, because the sort is stable.
                all = new List<FileDetails>(all.OrderByDescending(x => x.Size));
                _filesCache[_cleaner.ItemType] = all;
            }

            foreach (var file in all)
                filesList.Items.Add(new FileViewer(file));
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Lets the main window fit its height to the list each time the viewer is loaded.
            App.MainWnd.SizeToContent = SizeToContent.Height;
        }
        private void backButtonClick(object sender, RoutedEventArgs e)
        {
            App.MainWnd.switchBackFromFilesList();
        }
    }
}
