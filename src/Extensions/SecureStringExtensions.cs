/*
 * Converts between plain strings and SecureString in both directions. The reverse direction goes
 * through unmanaged memory so that only the returned managed string remains afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Draberia.Extensions
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Appends each character in turn and never calls MakeReadOnly, so the result can still be
        /// changed; the caller owns it and should dispose it.
        /// </summary>
        public static SecureString ToSecureString(this string plainString)
        {
            var secureString = new SecureString();
            // Null and empty input both give an empty SecureString rather than null.
            if (string.IsNullOrEmpty(plainString))
                return secureString;

            foreach (char c in plainString)
                secureString.AppendChar(c);

            return secureString;
        }

        /// <summary>
        /// Copies the characters out through unmanaged memory, which is zeroed and freed after.
        /// </summary>
        public static string ToUnsecureString(this SecureString secureString)
        {
            // A null SecureString gives an empty string, not null and not an exception.
            if (secureString == null)
                return string.Empty;

            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
