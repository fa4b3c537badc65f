/*
 * Protects the password with Windows DPAPI in the current user's scope, as UTF-16 bytes, and
 * Decrypt turns Encrypt's result back into text only under that same user account.
 */
using System.Security.Cryptography;
using System.Text;

namespace QuickControlNativeLib
{
    /// <summary>
    /// Keeps the QuickControl password encrypted for the current user (DPAPI).
    /// </summary>
    public static class PasswordHelper
    {
        private static readonly byte[] entropy = { 0x00, 0x00, 0x00, 0x00 };

        public static byte[] Encrypt(string password)
        {
            return ProtectedData.Protect(Encoding.Unicode.GetBytes(password), entropy, DataProtectionScope.CurrentUser);
        }

        public static string Decrypt(byte[] encrypted)
        {
            // Unprotect throws CryptographicException when the bytes were not protected for this
            // user or are damaged.
            return Encoding.Unicode.GetString(ProtectedData.Unprotect(encrypted, entropy, DataProtectionScope.CurrentUser));
        }
    }
}
