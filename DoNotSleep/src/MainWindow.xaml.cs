/*
 * Window hosting the tool's about and preferences panels. The constructor picks the first panel
 * shown, and preparePanels registers both under the keys App.OpenWindow switches between.
 */
using System.Windows;
using ToolboxCommon;

namespace DoNotSleep
{
    public partial class MainWindow : ToolMainWindow
    {

        public MainWindow(PanelTypes panel)
            :
            base(panel)
        {
            InitializeComponent();
        }

        //Child classes MUST override this method
        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.PAGE_TYPE_INFO, new ToolboxCommon.AboutPanel());
            panels.add(PanelTypes.PAGE_TYPE_PREFERENCES, new PrefPanel());
        }
    }
}
