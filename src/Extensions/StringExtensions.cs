using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Draberia.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a lowercase hex digest, 32 characters long; a null input throws.
        /// </summary>
        public static string MD5(this string s)
        {
            using (var md5 = MD5CryptoServiceProvider.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                    sb.Append(b.ToString("x2").ToLower());
                return sb.ToString();
            }
        }

        /// <summary>
        /// Each part must be a decimal number from 0 to 255 with at most three characters; a
        /// leading plus or minus, or a space, is rejected because only digits are parsed.
        /// </summary>
        public static bool IsValidIPv4(this string s, bool allowCIDR)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            string[] parts = s.Split('.');
            if (parts.Length != 4)
                return false;

            // CIDR is only supported on the last octet
            if (allowCIDR)
            {
                var final = parts[3].Split('/');
                if (final.Length > 2)
                {
                    return false;
                }
                else if (final.Length == 2)
                {
                    int value = 0;
                    // CIDR must be 1 to 32
                    if (!int.TryParse(final[1], NumberStyles.None, CultureInfo.InvariantCulture, out value) || (value < 1 || value > 32))
                        return false;
                    // The prefix is stripped so that the octet itself is validated below.
                    parts[3] = final[0];
                }
            }

            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 3)
                    return false;

                if (int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out int value))
                {
                    if (value < 0 || value > 255)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
