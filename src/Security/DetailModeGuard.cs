/*
 * Checks a Detail Mode password by comparing the lowercase SHA-256 hex digest of its UTF-8 bytes
 * with a fixed digest. Consecutive failures are counted in static state that every caller in the
 * process shares. Every third failure in a row resets the count and sets a UTC deadline 60 seconds
 * ahead. Until that deadline passes, Verify returns false without hashing or counting.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using mirazo.Core;

namespace mirazo.Security
{
    /// <summary>
    /// Detay Modu şifresi. Kodda yalnızca şifrenin SHA-256 özeti durur.
    /// Arka arkaya 3 hatalı denemeden sonra 60 saniye kilitlenir.
    /// </summary>
    internal static class DetailModeGuard
    {
        private const string PasswordHash = "3e0c76be72f792c626ee2dbc058b762494e9b9a83befdeb5ca86a2ed4146051c";
        private const int MaxFailures = 3;
        private const int LockoutSeconds = 60;

        private static int _failures;
        /// <summary>
        /// MinValue means never locked: the remaining span is then hugely negative and
        /// LockoutRemainingSeconds gives 0.
        /// </summary>
        private static DateTime _lockedUntilUtc = DateTime.MinValue;

        /// <summary>Kilidin bitmesine kalan saniye; kilitli değilse 0.</summary>
        public static int LockoutRemainingSeconds
        {
            get
            {
                double remaining = (_lockedUntilUtc - DateTime.UtcNow).TotalSeconds;
                // Rounds up so a partial second still counts: 0.2 s left gives 1, and the result
                // reaches 0 only once the deadline has passed.
                return (remaining > 0) ? (int)Math.Ceiling(remaining) : 0;
            }
        }

        public static bool Verify(string password)
        {
            // During lockout even the right password fails, and the failure is not counted, so the
            // lockout is not extended.
            if (LockoutRemainingSeconds > 0)
            {
                return false;
            }

            // A null password counts as a failure. The ordinal comparison matches the lowercase
            // hex that Hash produces.
            if (password != null && String.Equals(Hash(password), PasswordHash, StringComparison.Ordinal))
            {
                _failures = 0;
                return true;
            }

            _failures++;
            if (_failures >= MaxFailures)
            {
                // Clearing the count here means that after a lockout another three wrong tries are
                // needed before the next one.
                _failures = 0;
                _lockedUntilUtc = DateTime.UtcNow.AddSeconds(LockoutSeconds);
                Logger.Warn("Detay Modu: " + MaxFailures + " hatalı şifre, " + LockoutSeconds + " saniye kilitlendi");
            }
            return false;
        }

        private static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    // x2 writes two lowercase hex digits per byte, so the 32-byte digest becomes
                    // 64 characters, the stored form.
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
