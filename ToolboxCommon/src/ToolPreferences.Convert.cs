using System;
using System.ComponentModel;
using System.Globalization;

namespace ToolboxCommon
{
    public partial class ToolPreferences
    {
        /// <summary>How a preference's value is written as text: byte arrays as base64, the rest by their type's converter.</summary>
        static TypeConverter converterFor(Type type) => type == typeof(byte[]) ? new Base64Converter() : TypeDescriptor.GetConverter(type);

        class Base64Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => Convert.FromBase64String((string)value);

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                => destinationType == typeof(string) ? Convert.ToBase64String((byte[])value) : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
