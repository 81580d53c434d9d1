/*
 * Builds the CleanDrive main panel: one row per UICleanLogic entry, a summary of the selected size
 * and free disk space, and a clean button. The constructor subscribes to UICleanLogic's static
 * finish events, adds each entry's UI item, restores its check from App.Prefs and starts a scan.
 * Check changes update the preferences and the shown total. The button asks for confirmation
 * before calling UICleanLogic.startClean, and onCalculationFinished and onCleanFinished restore it
 * when the work completes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using CleanDriveCommon;
using ToolboxCommon.Controls;
using CleanDrive.Properties;

namespace CleanDrive
{
    public partial class CleanItemsPanel : UserControl
    {
        public event Action<CleanerBase> ItemSizeClicked;
        public event Action ItemCheckChanged;

        public CleanItemsPanel()
        {
            // Subscribed before startScan runs below, so the end of the first scan reaches this
            // panel.
            UICleanLogic.CalculationFinished += onCalculationFinished;
            UICleanLogic.CleanFinished += onCleanFinished;

            InitializeComponent();

            var items = App.Prefs.Items;
            foreach (var info in UICleanLogic.Infos)
            {
                var ui = info.UIItem;
                ui.StorageSizeClicked += (x, y) => onStorageSizeClicked(info.Cleaner);
                _itemsList.Children.Add(ui);

                // Items needing elevation keep whatever check state their UI item already has. The
                // handler is attached after this assignment, so the restore never reaches
                // itemCheckedChanged.
                if (!ui.NeedElevation)
                {
                    ui.IsChecked = items.Contains(info.Cleaner.ItemType);
                }
                ui.CheckedChanged += itemCheckedChanged;
            }
            startScan();

            // Free and total space are shown only when every cleaner's folders are on the system
            // disk. Otherwise, or if reading the drive properties throws, the disk block is hidden
            // and the totals are centred.
            if (UICleanLogic.allFoldersOnSameDisk())
            {
                var drv = Utils.retrieveSystemDiskInfo();
                if (drv != null)
                {
                    try
                    {
                        _freeAmtTxt.Text = UICleanLogic.getTextForSize(drv.AvailableFreeSpace);
                        _totalAmtTxt.Text = UICleanLogic.getTextForSize(drv.TotalSize);
                        // Trimming backslashes turns a root name such as C:\ into C:.
                        _systemDrv.Text = string.Format(Strings.systemDisk, drv.RootDirectory.Name.Trim(new char[] { '\\' }));
                    }
                    catch(Exception ex)
                    {
                        Logging.PTLog("Drive Info properties could not be retrieved - {0}", ex);
                        HideSysDiskInfo();
                    }
                }
            }
            else
            {
                HideSysDiskInfo();
            }
        }

        private void onStorageSizeClicked(CleanerBase cleaner)
        {
            if (ItemSizeClicked != null)
                ItemSizeClicked(cleaner);
        }

        private void HideSysDiskInfo()
        {
            sysDiskInfo.Visibility = Visibility.Collapsed;
            _valueTxt.HorizontalAlignment = HorizontalAlignment.Center;
            _actionText.HorizontalAlignment = HorizontalAlignment.Center;

            // With no column definitions the grid has a single column, so the remaining text can
            // be centred.
            cleaninfoGrid.ColumnDefinitions.Clear();
            cleaninfoGrid.HorizontalAlignment = HorizontalAlignment.Center;
        }

        private void itemCheckedChanged(CleanItemsType type)
        {
            var ui = UICleanLogic.getInfo(type).UIItem;
            // While a scan or clean is running, the saved list is left alone, so checks that
            // UICleanLogic sets during that time do not change the preferences.
            if (!UICleanLogic.InWork)
            {
                if (ui.IsChecked)
                {
                    App.Prefs.addItem(type);
                }
                else
                {
                    App.Prefs.removeItem(type);
                }

                // Entries needing elevation change the in-memory list but are saved only when the
                // clean button saves everything.
                if (!ui.NeedElevation)
                {
                    App.Prefs.saveItems();
                }
            }
            _valueTxt.Text = UICleanLogic.getTextForSize(UICleanLogic.SizeSelected);
            if (!UICleanLogic.InWork)
            {
                enableButtons();
            }

            if (ItemCheckChanged != null)
                ItemCheckChanged();
        }

        private void onCalculationFinished()
        {
            _valueTxt.Text = UICleanLogic.getTextForSize(UICleanLogic.SizeSelected);
            _actionText.Text = Strings.readyText;
            _cleanButton.IsEnabled = true;
            _cleanButton.Content = Strings.cleanUpText;
            // Overrides the unconditional enable above, so a scan that ends with nothing checked
            // leaves the button disabled.
            enableButtons();
        }

        /// <summary>
        /// Enables the clean button only if at least one item is checked. Value blocks of checked
        /// items are enabled; unchecked ones are left as they are.
        /// </summary>
        private void enableButtons()
        {
            bool anyChecked = false;

            foreach (var info in UICleanLogic.Infos)
            {
                var ui = info.UIItem;
                if (ui.IsChecked)
                {
                    anyChecked = true;
                    ui.ValueBlockEnabled = true;
                }
            }

            _cleanButton.IsEnabled = anyChecked;
        }

        private void onCleanFinished()
        {
            _cleanButton.Visibility = Visibility.Visible;
            _cleanIndicator.Visibility = Visibility.Collapsed;
            _cleanButton.IsEnabled = true;
            _valueTxt.Text = UICleanLogic.getTextForSize(UICleanLogic.SizeSelected);
        }

        internal void startScan()
        {
            _valueTxt.Text = "...";
            _actionText.Text = Strings.scanningText;
            _cleanButton.IsEnabled = false;
            _cleanButton.Content = Strings.scanningText;
            UICleanLogic.calculateSize();
        }

        private void cleanButtonClick(object sender, RoutedEventArgs e)
        {
            // Saves first, so the check list, including entries needing elevation, is stored even
            // if the user answers No.
            App.Prefs.saveItems();

            // The size quoted here is the exact byte total of the checked items, not the rounded
            // SizeSelected used in the summary.
            var text = string.Format(StringSubsitution.ReplaceParams(Strings.questionDetails, new string[] { }), UICleanLogic.getTextForSize(UICleanLogic.getSize(false)));
            text = Strings.questionTitle + "\r\n" + text;
            var msg = MsgBox.showModal(text, Strings.toolName, MsgBoxButton.YesNo, MsgBoxImage.Question);
            if (msg == MsgBoxResult.Yes)
            {
                _cleanButton.IsEnabled = false;
                // Hidden rather than collapsed, the button keeps its layout space while the
                // indicator shows; onCleanFinished swaps them back.
                _cleanIndicator.Visibility = Visibility.Visible;
                _cleanButton.Visibility = Visibility.Hidden;
                _actionText.Text = Strings.cleaningText;
                UICleanLogic.startClean();
            }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            App.MainWnd.SizeToContent = SizeToContent.Height;
            App.MainWnd.Width = 300;
        }
    }
}
