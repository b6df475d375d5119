// Small working replacement of the engine SDK's extensions: Unix time of a date, and the capitalized form of a name.
using System;

namespace Act.SDK.Mapping.Extensions
{
    public static class DateTimeExtensions
    {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Whole seconds since 1970-01-01 UTC; a local time is taken to UTC first.</summary>
        public static long UnixTimeFromDateTime(this DateTime value)
            => (long)Math.Floor((value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).Subtract(epoch).TotalSeconds);
    }

    public static class StringExtensions
    {
        /// <summary>The text with its first character in upper case: "id" gives "Id".</summary>
        public static string Capitalize(this string value)
            => string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);
    }
}
