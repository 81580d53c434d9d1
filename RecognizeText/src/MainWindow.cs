/*
 * Hosts the tool's panels in one resizable window and routes images into recognition.
 * preparePanels builds the drop, recognize, preferences and About panels and wires their events.
 * Drop, Open and paste each end in loadImage or showImage, which switch to the Preview panel on
 * success.
 */
namespace RecognizeText
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    using RecognizeText.Properties;
    using ToolboxCommon;

    /// <summary>
    /// The drop panel, the image panel (selection, language, Recognize and the text), the
    /// preferences and About. An image comes by drop, paste (Ctrl+V) or Open; the window keeps its
    /// size between runs.
    /// </summary>
    public class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// Used as a PanelTypes value for the drop panel, both here and in App.
        /// </summary>
        internal const int DROP_PANEL_ID = 5;

        private MainPanel _mainPanel;
        private RecognizePanel _recognizePanel;
        private PrefPanel _prefPanel;

        public MainWindow(PanelTypes panel) : base(panel)
        {
            Title = Strings.toolName;
            ResizeMode = ResizeMode.CanResize;
            SizeToContent = SizeToContent.Manual;
            Width = App.Prefs.WindowSize.Width;
            Height = App.Prefs.WindowSize.Height;
            AllowDrop = true;
            // Drag enter and leave only animate the drop canvas; the file itself is handled in
            // onDrop.
            DragEnter += (s, e) => _mainPanel.dropFileCanvas.startDragAnimation();
            DragLeave += (s, e) => _mainPanel.dropFileCanvas.stopDragAnimation();
            Drop += onDrop;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => paste()));
            Closing += (s, e) => App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _mainPanel = new MainPanel();
            _mainPanel.dropFileCanvas.ButtonClick += openFile;
            _recognizePanel = new RecognizePanel();
            _prefPanel = new PrefPanel();
            _prefPanel.chkUseHighQualityLang.Content = Strings.useHighQuality;
            _prefPanel.chkUseHighQualityLang.IsChecked = App.Prefs.UseHighQualityLanguage;
            // A quality change is saved to preferences and applied at once to the recognize panel.
            _prefPanel.OnUseHighQualityChanged += useHighQuality =>
            {
                App.Prefs.UseHighQualityLanguage = useHighQuality;
                _recognizePanel.changeQuality(useHighQuality);
            };

            panels.add((PanelTypes)DROP_PANEL_ID, _mainPanel);
            panels.add(PanelTypes.Preview, _recognizePanel);
            panels.add(PanelTypes.Preferences, _prefPanel);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        /// <summary>The window keeps the size the user gave it.</summary>
        protected override void makeSizeToContentAfterSwitch(int panelIndex)
        {
        }

        private void onDrop(object sender, DragEventArgs e)
        {
            // The drop panel's own handler runs first; then only the first dropped file is loaded.
            _mainPanel.dropAction(sender, e);
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
                loadImage(files[0]);
        }

        private void openFile()
        {
            var dialog = new OpenFileDialog { Title = Strings.openImageTitle, Filter = Strings.imageFilter };
            if (dialog.ShowDialog(this) == true)
                loadImage(dialog.FileName);
        }

        private void paste()
        {
            // A bitmap on the clipboard takes precedence over copied files; of a file list only
            // the first path is tried, and FirstOrDefault gives null on an empty list, which
            // loadImage ignores.
            if (Clipboard.ContainsImage())
                showImage(() => { _recognizePanel.extractTextPanel.ImageText = Clipboard.GetImage(); return true; });
            else if (Clipboard.ContainsFileDropList())
                loadImage(Clipboard.GetFileDropList().Cast<string>().FirstOrDefault());
        }

        private void loadImage(string path)
        {
            // A missing path does nothing and shows no message; only a failed load of an existing
            // file warns.
            if (path != null && File.Exists(path))
                showImage(() => _recognizePanel.LoadImage(path));
        }

        private void showImage(Func<bool> load)
        {
            _recognizePanel.resultPanel.goBack();
            // Preview is shown only if the loader returns true; a false result keeps the current
            // panel and shows the warning. The clipboard loader always returns true.
            if (load())
                showPanel(PanelTypes.Preview);
            else
                ToolboxCommon.Controls.MsgBox.showModal(Strings.errNotConverted, Strings.toolName, ToolboxCommon.Controls.MsgBoxButton.OK, ToolboxCommon.Controls.MsgBoxImage.Warning);
        }
    }
}
