// Small working replacement of the engine SDK's text conversion: a text as a value of the default's type, or the default.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Act.SDK.Mapping.Converters
{
    public static class StringConverter
    {
        public static T ConvertTo<T>(this string value, T defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value.Trim());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
