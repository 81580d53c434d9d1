using ToolboxCommon;

namespace MeasureColor
{
    /// <summary>
    /// Closed generic types, because XAML cannot name generic type arguments.
    /// </summary>
    public sealed class ColorFormatToStringConverter : EnumToStringConverter<ColorFormat> { }
    public sealed class ColorFormatEnumExtension : EnumToStringExtension<ColorFormat> { }
};
