/*
 * Builds the network usage window: the general panel at a fixed size with reset and export buttons
 * docked under it, plus About. Reset and export are handed to NUApp. Data updates arrive through
 * updateNetworks and updateGeneralTitle, which only forward to the general panel. Closing the
 * window hides it instead of closing it until NUApp.IsQuitting is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using NetworkUsage.Properties;
using ToolboxCommon;

namespace NetworkUsage {
  /// <summary>
  /// The general panel with reset and export under it, and About.
  /// </summary>
  public class MainWindow: ToolMainWindow {
    internal static readonly Size NETWORKS_PANEL_SIZE = new Size(440, 280);

    private GeneralPanel _general;

    public MainWindow() : base(PanelTypes.Main) {
      Title = Strings.toolName;
      Icon = BitmapFrame.Create(new Uri("pack://application:,,,/NetworkUsage;component/Images/appIcon.ico"));
      // _general is assigned only in preparePanels, so that method must have run before this line.
      _general.updateGeneralTitle(false);
    }

    protected override void preparePanels(ToolPanelCollection panels) {
      _general = new GeneralPanel() { Width = NETWORKS_PANEL_SIZE.Width, Height = NETWORKS_PANEL_SIZE.Height };
      var reset = new Button() { Content = Strings.resetData, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
      reset.Click += (s, e) => NUApp.resetCounters();
      var export = new Button() { Content = Strings.exportData, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
      export.Click += onExportClick;
      var buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
      buttons.Children.Add(reset);
      buttons.Children.Add(export);
      DockPanel.SetDock(buttons, Dock.Bottom);
      var page = new DockPanel();
      page.Children.Add(buttons);
      // Added last, the general panel fills the room the bottom-docked buttons leave, since a
      // DockPanel stretches its last child.
      page.Children.Add(_general);

      panels.add(PanelTypes.Main, page, Strings.toolName);
      panels.add(PanelTypes.About, new AboutPanel());
    }

    internal void updateNetworks(List<NetworkChannelInfo> networks) {
      _general.updateNetworks(networks);
    }

    internal void updateGeneralTitle(bool isResetClicked) {
      _general.updateGeneralTitle(isResetClicked);
    }

    internal void forceShow() {
      showPanel(PanelTypes.Main);
      restoreAndActivate();
    }

    private void onExportClick(object sender, RoutedEventArgs e) {
      var dlg = new SaveFileDialog() { Filter = Strings.csvFilter, FileName = Strings.exportFileName };
      // ShowDialog returns a nullable bool, so a cancelled or dismissed dialog exports nothing.
      if (dlg.ShowDialog(this) == true) {
        NUApp.exportData(dlg.FileName);
      }
    }

    /// <summary>
    /// Closing only hides the window; the floating window and the counting go on.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e) {
      base.OnClosing(e);
      // NUApp.quit sets IsQuitting before it closes this window, so only that close goes through.
      if (!NUApp.IsQuitting) {
        e.Cancel = true;
        Hide();
      }
    }
  }
}
