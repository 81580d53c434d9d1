/*
 * Two attached properties restyle a TextBox directly from their change callbacks. The watermark
 * paints the hint as the box's Background while the text is empty, and the error flag sets a red
 * BorderBrush. Clearing either restores the value the box would have without them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>Attached properties the tools set on their text boxes.</summary>
    public static partial class CustomProperties
    {
        #region WatermarkText

        /// <summary>A grey hint shown in an empty text box.</summary>
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.RegisterAttached(
            "WatermarkText", typeof(string), typeof(CustomProperties), new PropertyMetadata(null, onWatermarkChanged));

        public static string GetWatermarkText(TextBox box) => (string)box.GetValue(WatermarkTextProperty);

        public static void SetWatermarkText(TextBox box, string value) => box.SetValue(WatermarkTextProperty, value);

        static void onWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox box))
                return;
            // Removing the handler first keeps one handler per box however often the watermark
            // changes; removing a handler that was never added does nothing.
            box.TextChanged -= updateWatermark;
            box.TextChanged += updateWatermark;
            // The hint is applied at once, since TextChanged fires only on the next edit.
            updateWatermark(box, null);
        }

        static void updateWatermark(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            string text = GetWatermarkText(box);
            // The hint shows only when the text is empty and a hint is set, so a null hint clears
            // the background on every change.
            if (string.IsNullOrEmpty(box.Text) && !string.IsNullOrEmpty(text))
                box.Background = new VisualBrush(new TextBlock { Text = text, Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0) })
                {
                    // Stretch None draws the hint at its natural size, left-aligned, instead of
                    // scaling it to fill the box.
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                };
            else
                box.ClearValue(Control.BackgroundProperty);
        }

        #endregion

        #region ContainsUserTextError

        /// <summary>Marks a text box whose text the tool cannot use (red border).</summary>
        public static readonly DependencyProperty ContainsUserTextErrorProperty = DependencyProperty.RegisterAttached(
            "ContainsUserTextError", typeof(bool), typeof(CustomProperties), new PropertyMetadata(false, onErrorChanged));

        public static bool GetContainsUserTextError(TextBox box) => (bool)box.GetValue(ContainsUserTextErrorProperty);

        public static void SetContainsUserTextError(TextBox box, bool value) => box.SetValue(ContainsUserTextErrorProperty, value);

        static void onErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox box))
                return;
            // ClearValue removes the local red, letting a style or the default border show again.
            if ((bool)e.NewValue)
                box.BorderBrush = Brushes.Red;
            else
                box.ClearValue(Control.BorderBrushProperty);
        }

        #endregion
    }
}
