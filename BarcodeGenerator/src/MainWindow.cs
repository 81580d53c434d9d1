using System.Windows;
using ToolboxCommon;
using BarcodeGenerator.Properties;

namespace BarcodeGenerator
{
    /// <summary>
    /// The tool's window: the Create panel and the About panel. The Create panel keeps a set size,
    /// since the barcode is drawn to fit it, and the window grows and shrinks with its text box;
    /// About takes the size of its content.
    /// </summary>
    public class MainWindow : ToolMainWindow
    {
        private const double CREATE_WIDTH = 360.0;
        private const double CREATE_HEIGHT = 480.0;

        private CreatePanel _createPanel = new CreatePanel();

        public MainWindow(PanelTypes panel) : base(panel)
        {
            // diff is positive when the text box shrinks.
            _createPanel.OnTextSizeChanged += diff =>
            {
                if (SizeToContent == SizeToContent.Manual)
                    Height -= diff;
            };
            fitToPanel(getActivePanel().ID);
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add((PanelTypes)App.CREATE_PANEL_ID, _createPanel, Strings.toolName);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        protected override void makeSizeToContentAfterSwitch(int panelIndex) => fitToPanel(getPanelIdByIndex(panelIndex));

        private void fitToPanel(int panelId)
        {
            if (panelId == App.CREATE_PANEL_ID)
            {
                SizeToContent = SizeToContent.Manual;
                Width = CREATE_WIDTH;
                Height = CREATE_HEIGHT;
            }
            else
                SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
