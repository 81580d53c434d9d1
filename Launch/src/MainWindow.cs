using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace Launch
{
	/// <summary>
	/// The set (drop panel), About and the preferences. Files, folders and links are dropped on
	/// the window or pasted with Ctrl+V.
	/// </summary>
	public class MainWindow : ToolMainWindow
	{
		DropPanel _dropPanel;

		public MainWindow() : base(PanelTypes.Main)
		{
			Title = Properties.Strings.toolName;
			Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Launch;component/Images/appIcon.ico"));
			AllowDrop = true;
			Drop += onDrop;
			KeyDown += onKeyDown;
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			_dropPanel = new DropPanel(App.Prefs.launchFiles.Count > 0) { Width = 320, MinHeight = 300 };
			panels.add(PanelTypes.Main, _dropPanel, Properties.Strings.toolName);
			panels.add(PanelTypes.About, new AboutPanel());
			panels.add(PanelTypes.Preferences, new PrefPanel());
		}

		void onDrop(object sender, DragEventArgs e)
		{
			// An item dragged within the list is the list's own.
			if (e.Handled || e.Data.GetDataPresent("UIElement"))
				return;
			showPanel(PanelTypes.Main);
			_dropPanel.DropAction(e);
		}

		void onKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
			{
				showPanel(PanelTypes.Main);
				_dropPanel.DoPaste();
			}
		}
	}
}
