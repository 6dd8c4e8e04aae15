using System;
using System.Security.Cryptography;
using System.Text;

namespace SolbeTo.Internal
{
    /// <summary>
    /// Keeps the stored batch credentials readable only by the current Windows user (DPAPI), as
    /// base64 text that fits a string setting.
    /// </summary>
    public static class SecureIt
    {
        public static string EncryptString(this string value)
        {
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// An empty token, one never stored, gives an empty string.
        /// </summary>
        public static string DecryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
