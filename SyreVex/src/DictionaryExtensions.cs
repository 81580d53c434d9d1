using System;
using System.Collections.Generic;

namespace SyreVex
{
    internal static class DictionaryExtensions
    {
        /// <summary>The value under <paramref name="key"/> as <typeparamref name="T"/> (numbers converted); <paramref name="defaultValue"/> when absent or of another kind.</summary>
        internal static T get<T>(this IDictionary<string, object> dictionary, string key, T defaultValue = default)
        {
            if (dictionary == null || !dictionary.TryGetValue(key, out object value) || value == null)
                return defaultValue;
            if (value is T typed)
                return typed;
            try
            {
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
