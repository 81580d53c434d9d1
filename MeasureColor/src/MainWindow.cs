using ToolboxCommon;

namespace MeasureColor
{
    /// <summary>The colour panel and the About panel.</summary>
    public class MainWindow : ToolMainWindow
    {
        public MainWindow(PanelTypes panel) : base(panel)
        {
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.Main, new ColorPanel());
            panels.add(PanelTypes.About, new AboutPanel());
        }

        /// <summary>
        /// Hides this window while the pick window follows the mouse; showing it again refreshes the
        /// colour panel with the kept colour.
        /// </summary>
        public void pick()
        {
            var picker = new PickWindow();
            Hide();
            if (!picker.startPicker(kept => restoreAndActivate()))
            {
                Logging.PTLog("Failed to start the colour picker");
                picker.Close();
                restoreAndActivate();
            }
        }
    }
}
