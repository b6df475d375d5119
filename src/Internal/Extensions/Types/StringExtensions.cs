using System;
using System.Security.Cryptography;
using System.Text;

namespace act.web.api.Internal.Extensions.Types
{
    public static class StringExtensions
    {
        /// <summary>
        /// A 64-bit hash of the text that stays the same across processes and runs (the first
        /// eight bytes of its SHA-256), so it can be stored and compared. Null gives 0.
        /// </summary>
        public static long Get64BitHashCode(this string value)
        {
            if (value == null)
            {
                return 0;
            }

            using (var sha = SHA256.Create())
            {
                return BitConverter.ToInt64(sha.ComputeHash(Encoding.UTF8.GetBytes(value)), 0);
            }
        }
    }
}
