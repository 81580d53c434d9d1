/*
 * Hosts the About and Preferences panels, keyed by PanelTypes, and opens on the panel passed to
 * the base constructor.
 */
using System.Windows;
using ToolboxCommon;

namespace EjectVolumes
{
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow(PanelTypes panel) : base(panel)
        {
            InitializeComponent();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel());
        }
    }
}
