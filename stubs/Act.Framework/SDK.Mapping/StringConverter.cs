// Small working replacement of the engine SDK's text conversion: a text as a value of the type of
// the given default, or the default when the text does not read as one.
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
