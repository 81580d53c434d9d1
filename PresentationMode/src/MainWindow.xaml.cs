/*
 * Passes the requested panel to the base window, and preparePanels registers the About and
 * Preferences panels under their panel types.
 */
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace PresentationMode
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
			panels.add(PanelTypes.Preference, new PrefPanel());
		}
	}
}
