using System;
using System.Security.Cryptography;
using System.Text;

namespace ServicePOS.Helpers {
    /// <summary>
    /// Helper class for security operations to avoid code duplication
    /// </summary>
    public static class SecurityHelper {
        /// <summary>
        /// The count is written into each hash, so changing it affects only new hashes.
        /// VerifyPassword reads the count from the stored string.
        /// </summary>
        private const int Iterations = 600000;

        /// <summary>
        /// Hash a password with PBKDF2-SHA256 and a random salt, stored as iterations:salt:hash in hex
        /// </summary>
        /// <param name="password">Plain text password</param>
        /// <returns>Hashed password</returns>
        public static string HashPassword(string password) {
            // A new 16-byte salt on every call means the same password never hashes to the same
            // string, so hashes must be compared through VerifyPassword.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
            // For example, "600000:" is followed by 32 hex characters of salt, a colon, and 64 of
            // hash.
            return $"{Iterations}:{Convert.ToHexString(salt)}:{Convert.ToHexString(hash)}";
        }
        
        /// <summary>
        /// Verify a password against a hash
        /// </summary>
        /// <param name="password">Plain text password</param>
        /// <param name="hash">Hashed password to compare against</param>
        /// <returns>True if password matches hash</returns>
        public static bool VerifyPassword(string password, string hash) {
            // Exactly three parts means the salted format. Bad hex or a bad count in a stored
            // value throws instead of returning false.
            string[] parts = hash.Split(':');
            if (parts.Length == 3) {
                byte[] expected = Convert.FromHexString(parts[2]);
                byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromHexString(parts[1]), int.Parse(parts[0]), HashAlgorithmName.SHA256, expected.Length);
                // FixedTimeEquals returns false when the lengths differ.
                return CryptographicOperations.FixedTimeEquals(actual, expected);
            }
            // A hash stored before salting is a single SHA256 in hex.
            using (SHA256 sha256Hash = SHA256.Create()) {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder builder = new StringBuilder();
                foreach (var item in bytes) {
                    builder.Append(item.ToString("x2"));
                }
                string hashedPassword = builder.ToString();
                // Ignoring case accepts the stored hex in either case; the builder itself writes
                // lower case.
                return StringComparer.OrdinalIgnoreCase.Compare(hashedPassword, hash) == 0;
            }
        }
    }
}
