/*
 * Keeps a row's Background in step with its state. Every mouse enter or leave and every selection
 * change calls colorize, which picks the selected brush first, then the hover brush, then the
 * background captured when the row first loaded. Until that first Loaded, colorize changes
 * nothing, so brushes set before the row is shown are left alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// A list row that colours its background: <see cref="HoverBrush"/> under the mouse,
    /// <see cref="SelectedBrush"/> while selected, its own Background otherwise.
    /// </summary>
    public class ColorizedListViewItem : ListViewItem
    {
        /// <summary>
        /// The default brushes are created once and shared by every row that does not set its own.
        /// </summary>
        public static readonly DependencyProperty HoverBrushProperty = DependencyProperty.Register("HoverBrush", typeof(Brush), typeof(ColorizedListViewItem),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xE5, 0xF3, 0xFF))));

        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(ColorizedListViewItem),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xCC, 0xE8, 0xFF))));

        Brush _normalBackground;

        public Brush HoverBrush
        {
            get => (Brush)GetValue(HoverBrushProperty);
            set => SetValue(HoverBrushProperty, value);
        }

        public Brush SelectedBrush
        {
            get => (Brush)GetValue(SelectedBrushProperty);
            set => SetValue(SelectedBrushProperty, value);
        }

        public ColorizedListViewItem()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // ??= keeps the first capture. A later Loaded, after the row is re-attached, would
            // otherwise record a hover or selected brush as the normal one. A null Background
            // becomes Transparent so colorize always has a non-null brush to fall back to.
            Loaded += (s, e) => { _normalBackground ??= Background ?? Brushes.Transparent; colorize(); };
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            colorize();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            colorize();
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            colorize();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            colorize();
        }

        void colorize()
        {
            if (_normalBackground != null)
                Background = IsSelected ? SelectedBrush : IsMouseOver ? HoverBrush : _normalBackground;
        }
    }
}
