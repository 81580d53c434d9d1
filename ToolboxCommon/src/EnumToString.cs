using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Data;
using System.Windows.Markup;

namespace ToolboxCommon
{
    /// <summary>
    /// Shows an enum value as text: a value with [Description("key")] shows the text that key has
    /// in the enum's own assembly's Properties.Strings, else the key; any other value shows its name.
    /// </summary>
    public class EnumToStringConverter<T> : IValueConverter where T : struct, Enum
    {
        public static string toString(T value)
        {
            string name = value.ToString();
            string key = typeof(T).GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description;
            if (key == null)
                return name;

            Assembly assembly = typeof(T).Assembly;
            string baseName = assembly.GetName().Name + ".Properties.Strings";
            try
            {
                if (assembly.GetManifestResourceNames().Contains(baseName + ".resources"))
                    return new ResourceManager(baseName, assembly).GetString(key) ?? key;
            }
            catch (MissingManifestResourceException)
            {
            }
            return key;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is T enumValue ? toString(enumValue) : value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is T)
                return value;
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (toString(item) == value as string)
                    return item;
            }
            return Binding.DoNothing;
        }
    }

    /// <summary>Lists an enum's values, for a ComboBox's ItemsSource whose SelectedItem is bound to the enum.</summary>
    public class EnumToStringExtension<T> : MarkupExtension where T : struct, Enum
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => Enum.GetValues(typeof(T));
    }
}
