using System.Security;

namespace Draberia.Extensions
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Null or empty input gives an empty SecureString; the result is not made read-only.
        /// </summary>
        public static SecureString ToSecureString(this string plainString)
        {
            var secureString = new SecureString();
            if (string.IsNullOrEmpty(plainString))
                return secureString;

            foreach (char c in plainString)
                secureString.AppendChar(c);

            return secureString;
        }
    }
}
