using System;
using System.Text;

namespace act.web.api.Internal.Extensions.Types.Strings
{
    public static class StringExtensions
    {
        /// <summary>The text's UTF-8 bytes as Base64 text; null stays null.</summary>
        public static string ToBase64String(this string value)
        {
            return value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
