/*
 * Builds the main window's panels and switches between them on events from the clean logic.
 * preparePanels creates the scan, file list and result panels. The scan panel's ItemSizeClicked
 * fills the file list and shows it, and UICleanLogic.CleanFinished refreshes and shows the result
 * panel. Closing stops running cleaners and removes the static CleanFinished handler.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using CleanDriveCommon;
using ToolboxCommon;

namespace CleanDrive
{
    /// <summary>
    /// The scan panel, a category's file list, the result of a clean, About and the preferences.
    /// The file list and the result are reached from the scan panel, not from the top panel.
    /// </summary>
    public class MainWindow : ToolMainWindow
    {
        public const PanelTypes CLEAN_PANEL = PanelTypes.Main;
        /// <summary>
        /// Numbers beyond the shared panel types, used for the two panels that are reached only
        /// from the scan flow.
        /// </summary>
        public const PanelTypes FILES_PANEL = (PanelTypes)5;
        public const PanelTypes RESULT_PANEL = (PanelTypes)6;

        CleanItemsPanel _cleanPanel;
        FileListViewer _filesPanel;
        ResultPanel _resultPanel;

        public MainWindow() : base(CLEAN_PANEL)
        {
            Title = Properties.Strings.toolName;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/CleanDrive;component/Images/appIcon.ico"));
            // Their top panel buttons are disabled, so these panels open only through showFiles
            // and showResult.
            enableTopPanelButton(FILES_PANEL, false);
            enableTopPanelButton(RESULT_PANEL, false);

            // _cleanPanel is assigned only in preparePanels, so this line needs preparePanels to
            // have run before it.
            _cleanPanel.ItemSizeClicked += showFiles;
            UICleanLogic.CleanFinished += showResult;
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _cleanPanel = new CleanItemsPanel();
            _filesPanel = new FileListViewer();
            _resultPanel = new ResultPanel();
            panels.add(CLEAN_PANEL, _cleanPanel, Properties.Strings.toolName);
            panels.add(FILES_PANEL, _filesPanel);
            panels.add(RESULT_PANEL, _resultPanel);
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel());
        }

        void showFiles(CleanerBase cleaner)
        {
            _filesPanel.addFileViews(cleaner);
            showPanel(FILES_PANEL);
        }

        internal void switchBackFromFilesList() => showPanel(CLEAN_PANEL);

        void showResult()
        {
            _resultPanel.updateResults();
            showPanel(RESULT_PANEL);
        }

        /// <summary>Closing stops the cleaners that still work.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cleaners are stopped only when no handler cancelled the close.
            if (!e.Cancel && (UICleanLogic.InWork || UICleanLogic.HasWorkingCleaner))
                UICleanLogic.terminate();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Otherwise the static event would keep this window referenced and call showResult
            // after it closed.
            UICleanLogic.CleanFinished -= showResult;
            base.OnClosed(e);
        }
    }
}
