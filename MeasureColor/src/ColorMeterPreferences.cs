/*
 * Holds two tool settings as dependency properties so UI elements can bind to them: the output
 * format, which defaults to HEX, and the last picked color, which defaults to white. Bindings look
 * them up by the registered names "Format" and "ChosenColor", which match the wrapper properties.
 */
using System.Windows;
using System.Windows.Media;
using ToolboxCommon;

namespace MeasureColor
{
    [ToolName("MeasureColor")]
    public class ColorMeterPreferences : ToolPreferences
    {
        public static readonly DependencyProperty FormatProp = DependencyProperty.Register("Format", typeof(ColorFormat), typeof(ColorMeterPreferences), new UIPropertyMetadata(ColorFormat.HEX));
        public static readonly DependencyProperty ChosenColorProp = DependencyProperty.Register("ChosenColor", typeof(Color), typeof(ColorMeterPreferences), new UIPropertyMetadata(Colors.White));

        public ColorFormat Format
        {
            get => (ColorFormat)GetValue(FormatProp);
            set => SetValue(FormatProp, value);
        }

        public Color ChosenColor
        {
            get => (Color)GetValue(ChosenColorProp);
            set => SetValue(ChosenColorProp, value);
        }
    }
}
