using System;
using System.Runtime.InteropServices;
using System.Security;

namespace act.web.api.Internal.Extensions.Types
{
    /// <summary>
    /// Moves text into and out of a SecureString. Null stays null both ways.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>The text as a read-only SecureString.</summary>
        public static SecureString Secure(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var secure = new SecureString();
            foreach (var c in value)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>The plain text of a SecureString; the unmanaged copy is zeroed and freed.</summary>
        public static string Unsecure(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }
    }
}
