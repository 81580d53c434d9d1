/*
 * Main tool window that hosts the About and Preferences panels. Both constructors read the name
 * and icon path from RecordApplication, so RecordApplication.initialize must have run first.
 * preparePanels registers the two panels and binds Preferences to the shared recorder.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ToolboxCommon;

namespace RecordCommon
{
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow(PanelTypes panelId) : base(panelId)
        {
            InitializeComponent();

            Title = RecordApplication.ToolName;
            Icon = new BitmapImage(new Uri(RecordApplication.ToolAppIconPath));

        }

        /// <summary>
        /// With no panel argument the window starts on About.
        /// </summary>
        public MainWindow() : base(PanelTypes.About)
        {
            InitializeComponent();
            Title = RecordApplication.ToolName;
            Icon = new BitmapImage(new Uri(RecordApplication.ToolAppIconPath));
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.About, new AboutPanel());

            PrefPanel pp = new PrefPanel();
            pp.DataContext = RecordApplication.Recorder;
            panels.add(PanelTypes.Preferences, pp);
        }
    }
}
