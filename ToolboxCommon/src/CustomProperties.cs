using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Attached properties for the tools' text boxes (smallest working version; the owner's
    /// version replaces it). ContainsUserTextError draws the box's border red while set.
    /// </summary>
    public static partial class CustomProperties
    {
        public static readonly DependencyProperty ContainsUserTextErrorProperty = DependencyProperty.RegisterAttached("ContainsUserTextError", typeof(bool), typeof(CustomProperties),
            new PropertyMetadata(false, (d, e) =>
            {
                if (d is TextBox box)
                {
                    if ((bool)e.NewValue)
                        box.BorderBrush = Brushes.Red;
                    else
                        box.ClearValue(Control.BorderBrushProperty);
                }
            }));

        public static bool GetContainsUserTextError(TextBox box) => (bool)box.GetValue(ContainsUserTextErrorProperty);

        public static void SetContainsUserTextError(TextBox box, bool value) => box.SetValue(ContainsUserTextErrorProperty, value);
    }
}
