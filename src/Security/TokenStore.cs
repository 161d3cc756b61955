/*
 * Checks, encrypts, stores and reads back the user's API key as a single file under the roaming
 * application data folder. The key is encrypted with DPAPI in CurrentUser scope, so only the same
 * Windows user account can decrypt the file. Normalize and IsValidFormat work on pasted text.
 * Save, Load, Exists, GetStoredPrefix and Delete all share one fixed file path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using mirazo.Core;

namespace mirazo.Security
{
    /// <summary>
    /// Kullanıcının API anahtarı: %APPDATA%\Welronex\CallerID altında,
    /// DPAPI (CurrentUser) ile şifreli saklanır.
    /// </summary>
    internal static class TokenStore
    {
        private const string KeyPrefix = "ixk_";
        private const int KeyLength = 52;

        private static string StorePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Welronex", "CallerID", "apikey.dat");
            }
        }

        /// <summary>Yapıştırılan metni kırpar; null için boş metin.</summary>
        public static string Normalize(string text)
        {
            return (text == null) ? String.Empty : text.Trim();
        }

        /// <summary>ixk_ + 48 harf/rakam (toplam 52).</summary>
        public static bool IsValidFormat(string key)
        {
            if (key == null || key.Length != KeyLength || !key.StartsWith(KeyPrefix, StringComparison.Ordinal))
            {
                return false;
            }
            // The loop starts after the prefix and accepts only ASCII letters and digits, so
            // accented and other Unicode letters fail.
            for (int i = KeyPrefix.Length; i < key.Length; i++)
            {
                char c = key[i];
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')))
                {
                    return false;
                }
            }
            return true;
        }

        public static void Save(string key)
        {
            // No optional entropy is passed, so decryption depends only on the user account.
            // Exceptions from encryption or from the file write are not caught here and reach the
            // caller.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(key), null, DataProtectionScope.CurrentUser);
            string path = StorePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            Logger.Info("API anahtarı kaydedildi");
        }

        /// <summary>Kayıtlı anahtar; yoksa ya da çözülemezse null.</summary>
        public static string Load()
        {
            string path = StorePath;
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                // Decryption fails for a file written by another user account or for corrupted
                // bytes. Either case is logged and turned into null.
                byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                Logger.Error("Kayıtlı anahtar okunamadı", ex);
                return null;
            }
        }

        public static bool Exists()
        {
            // Only checks that the file exists, so it can return true while Load returns null for
            // an unreadable file.
            return File.Exists(StorePath);
        }

        public static void Delete()
        {
            string path = StorePath;
            if (File.Exists(path))
            {
                File.Delete(path);
                Logger.Info("API anahtarı silindi");
            }
        }

        /// <summary>Kayıtlı anahtarın ilk 8 karakteri; yoksa null.</summary>
        public static string GetStoredPrefix()
        {
            string key = Load();
            // Eight characters cover the four-character prefix plus four more for a key in the
            // valid format. Stored text shorter than eight characters is returned whole.
            return (key == null) ? null : key.Substring(0, Math.Min(8, key.Length));
        }
    }
}
