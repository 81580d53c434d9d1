/*
 * Lists each network as a grid row with a type glyph, name, sent, received and total amounts. The
 * grid keeps rows of TextBlocks that are reused between updates. updateNetworks adds or trims rows
 * until their count is the number of networks plus the title row. The panel also sets its title
 * text and opens the system network settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using NetworkUsage.Properties;

namespace NetworkUsage {
  public partial class GeneralPanel: UserControl {
    internal static class Signs {
      internal const string Ethernet = "\uE839";
      internal const string Wifi = "\uE701";
      internal const string HotSpot = "\uE71B";
      internal const string Bluetooth = "\uE702";
      internal const string OtherNet = "\uEC27";

      /// <summary>
      /// Any type not listed, including values added to the enum later, gets the OtherNet glyph.
      /// </summary>
      internal static string getSign(NetworkChannelType netType) {
        switch (netType) {
          case NetworkChannelType.Ethernet:
            return Ethernet;
          case NetworkChannelType.Bluetooth:
            return Bluetooth;
          case NetworkChannelType.Wifi:
            return Wifi;
          case NetworkChannelType.HotSpot:
            return HotSpot;
          default:
            return OtherNet;
        }
      }
    }

    private Style _activeItemsStyle;
    private Style _inactiveItemsStyle;
    private Style _symbolsStyle;
    private Thickness _gridItemMargin;

    /// <summary>
    /// FindResource throws if a key is missing, so these resources must exist in the XAML or the
    /// application resources.
    /// </summary>
    public GeneralPanel() {
      InitializeComponent();
      _activeItemsStyle = FindResource("General.ActiveText") as Style;
      _inactiveItemsStyle = FindResource("General.InactiveText") as Style;
      _symbolsStyle = FindResource("General.Symbol") as Style;
      _gridItemMargin = (Thickness)FindResource("General.GridItemMargin");
    }

    /// <summary>
    /// Opens the system network settings page through the ms-settings URI scheme.
    /// </summary>
    private void onNetworkPrefsBtnClick(object sender, RoutedEventArgs e) {
      ToolboxCommon.Utils.executeProcess("ms-settings:network");
    }

    internal void updateNetworks(System.Collections.Generic.IEnumerable<NetworkChannelInfo> networks) {
      int row = 1; // skip title
      // Active networks come first, because false sorts before true; the rest are in name order.
      foreach (var net in networks.OrderBy(x=> !x.IsActive).ThenBy(n => n.Name)) {
        // Rows are created only when needed, and their TextBlocks are then restyled by
        // addGridItem.
        while (_itemsGrid.RowDefinitions.Count <= row) {
          addNewRow();
        }

        var st = net.IsActive ? _activeItemsStyle : _inactiveItemsStyle;
        addGridItem(Signs.getSign(net.Type), net.Name, _symbolsStyle, row, 0);
        addGridItem(net.Name, net.Name, st, row, 1);
        addGridItem(Observer.amountToString(net.Sent), net.Name, st, row, 2);
        addGridItem(Observer.amountToString(net.Received), net.Name, st, row, 3);
        addGridItem(Observer.amountToString(net.Sent + net.Received), net.Name, st, row, 4);
        row++;
      }

      // For example, three networks leave four row definitions; any extra rows and their cells are
      // removed.
      while (_itemsGrid.RowDefinitions.Count > row) {
        removeLastRow();
      }
    }

    /// <summary>
    /// Removes the last cnt children. This works only because addNewRow appends exactly one
    /// TextBlock per column, in row order.
    /// </summary>
    private void removeLastRow() {
      int cnt = _itemsGrid.ColumnDefinitions.Count;
      _itemsGrid.Children.RemoveRange(_itemsGrid.Children.Count - cnt, cnt);
      _itemsGrid.RowDefinitions.RemoveAt(_itemsGrid.RowDefinitions.Count - 1);
    }

    private void addNewRow() {
      _itemsGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new GridLength(32) });
      int rowIdx = _itemsGrid.RowDefinitions.Count - 1;
      for (var col = 0; col < _itemsGrid.ColumnDefinitions.Count; col++) {
        var tb = new TextBlock();
        // Only the amount columns, index 2 and up, get the item margin; the glyph and name columns
        // do not.
        if (col > 1) {
          tb.Margin = _gridItemMargin;
        }
        Grid.SetRow(tb, rowIdx);
        Grid.SetColumn(tb, col);
        _itemsGrid.Children.Add(tb);
      }
    }

    /// <summary>
    /// Finds the cell by its position in Children, not by its Grid row and column. With five
    /// columns, row 1 column 0 maps to child 4 and row 2 column 0 maps to child 9.
    /// </summary>
    private void addGridItem(string text, string description, Style style, int row, int column) {
      int idx = row * _itemsGrid.ColumnDefinitions.Count + column - 1; // adjust for the title
      var tb = _itemsGrid.Children[idx] as TextBlock;
      tb.Style = style;
      tb.Text = text;
      tb.ToolTip = description;
    }

    /// <summary>
    /// Lets the user drag the main window by this panel.
    /// </summary>
    private void onLeftMouseDown(object sender, MouseButtonEventArgs e) {
      NUApp.MainWindow.DragMove();
    }

    /// <summary>
    /// After a reset the title shows the current short time in "t" format; otherwise it shows the
    /// text for today's data.
    /// </summary>
    internal void updateGeneralTitle(bool isResetClicked) {
      generalTitle.Text = isResetClicked ? string.Format(Strings.sinceTime, DateTime.Now.ToString("t")) : Strings.general_TodayData;
    }
  }
}
