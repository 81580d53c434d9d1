using ToolboxCommon;

namespace MeasureColor
{
    /// <summary>
    /// Closed generic types, because XAML cannot name generic type arguments.
    /// </summary>
    public sealed class ColorFormatToStringConverter : EnumToStringConverter<ColorFormat> { }
    public sealed class ColorFormatEnumExtension : EnumToStringExtension<ColorFormat>
    {
        /// <summary>The formats as the converter shows them, since the combo box binds SelectedItem through it.</summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
            => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select((ColorFormat[])System.Enum.GetValues(typeof(ColorFormat)), EnumToStringConverter<ColorFormat>.toString));
    }
};
