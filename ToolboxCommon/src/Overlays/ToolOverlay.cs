/*
 * Covers the application's main window with a nearly opaque panel showing the trial-ended texts.
 * show wraps the window's existing content in a named Grid once, then adds a named Border on top
 * of it. Both names are checked, so a repeated call neither nests hosts nor stacks panels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon.Overlays
{
    /// <summary>The panels a tool can lay over its main window.</summary>
    public enum ToolOverlayPanels
    {
        /// <summary>The trial has ended.</summary>
        info,
    }

    /// <summary>Lays a panel over the whole of the main window, which it then covers for good.</summary>
    public static class ToolOverlay
    {
        const string OverlayName = "_toolOverlay";

        public static void show(ToolOverlayPanels panel)
        {
            Window window = Application.Current?.MainWindow;
            if (window == null)
                return;
            // A Grid draws later children over earlier ones in the same cell, so moving the old
            // content into it lets the overlay lie above it.
            if (!(window.Content is Grid host && host.Name == OverlayName + "Host"))
            {
                var content = window.Content as UIElement;
                // Content is cleared before the element is moved, because a WPF element can have
                // only one logical parent.
                window.Content = null;
                host = new Grid { Name = OverlayName + "Host" };
                if (content != null)
                    host.Children.Add(content);
                window.Content = host;
            }
            // If an overlay is already there, the call does nothing more.
            foreach (UIElement child in host.Children)
                if (child is FrameworkElement fe && fe.Name == OverlayName)
                    return;

            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(24) };
            text.Children.Add(new TextBlock { Text = TS.trialExpired, FontSize = 18, FontWeight = FontWeights.SemiBold, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = TS.trialExpiredDesc, Margin = new Thickness(0, 8, 0, 0), TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
            // An alpha of 235 out of 255 leaves the window faintly visible under near-opaque
            // white.
            host.Children.Add(new Border { Name = OverlayName, Background = new SolidColorBrush(Color.FromArgb(235, 255, 255, 255)), Child = text });
            // The panel value is used only in this log line.
            Logging.PTLog("Overlay {0} shown", panel);
        }
    }
}
