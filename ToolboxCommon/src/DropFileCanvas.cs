using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    /// <summary>The area files are dropped on: an invitation and an Open button; a drag over it is highlighted.</summary>
    public class DropFileCanvas : UserControl
    {
        static readonly Brush NormalBorder = new SolidColorBrush(Color.FromArgb(60, 51, 51, 51));
        static readonly Brush DragBorder = new SolidColorBrush(Color.FromRgb(0, 120, 215));

        readonly Border _border;
        readonly StackPanel _dropGrid;

        public event Action ButtonClick;

        public DropFileCanvas()
        {
            var button = new Button { Content = TS.open, Margin = new Thickness(0, 10, 0, 0), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Center };
            button.Click += (s, e) => ButtonClick?.Invoke();
            _dropGrid = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            _dropGrid.Children.Add(new TextBlock { Text = TS.dropFileHere, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
            _dropGrid.Children.Add(button);
            _border = new Border { BorderThickness = new Thickness(2), BorderBrush = NormalBorder, CornerRadius = new CornerRadius(4), Padding = new Thickness(12), MinHeight = 160, MinWidth = 300, Child = _dropGrid };
            Content = _border;
        }

        public void startDragAnimation() => _border.BorderBrush = DragBorder;

        public void stopDragAnimation() => _border.BorderBrush = NormalBorder;

        public void EnableDisableDropGridUI(bool enable) => _dropGrid.IsEnabled = enable;
    }
}
