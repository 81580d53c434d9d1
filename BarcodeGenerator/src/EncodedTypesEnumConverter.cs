/*
 * Ties EncodedTypes to the shared enum-to-string converter and markup extension bases.
 */
using ToolboxCommon;

namespace BarcodeGenerator
{
    public sealed class EncodedTypesEnumConverter : EnumToStringConverter<EncodedTypes>
    {
    }

    public sealed class EncodedTypesEnumExtension : EnumToStringExtension<EncodedTypes>
    {

    }
}
