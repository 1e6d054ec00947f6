using System;
using System.Security.Cryptography;
using System.Text;

namespace ServicePOS.Helpers {
    /// <summary>
    /// Helper class for security operations to avoid code duplication
    /// </summary>
    public static class SecurityHelper {
        /// <summary>
        /// Hash a password using SHA256
        /// </summary>
        /// <param name="password">Plain text password</param>
        /// <returns>Hashed password</returns>
        public static string HashPassword(string password) {
            using (SHA256 sha256Hash = SHA256.Create()) {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder builder = new StringBuilder();
                foreach (var item in bytes) {
                    builder.Append(item.ToString("x2"));
                }
                return builder.ToString();
            }
        }
        
        /// <summary>
        /// Verify a password against a hash
        /// </summary>
        /// <param name="password">Plain text password</param>
        /// <param name="hash">Hashed password to compare against</param>
        /// <returns>True if password matches hash</returns>
        public static bool VerifyPassword(string password, string hash) {
            string hashedPassword = HashPassword(password);
            return StringComparer.OrdinalIgnoreCase.Compare(hashedPassword, hash) == 0;
        }
    }
}
