/*
 * Keeps the current user's Windows Run entry in step with this executable, so that it starts at
 * logon with the --tray argument. SetEnabled writes or removes the entry, and IsEnabled reports
 * whether the entry exists. Initialize points an existing entry at the current executable path but
 * never creates one. All three use the same key path, value name and command string. Failures they
 * catch are logged instead of thrown.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace mirazo.Core
{
    /// <summary>
    /// Windows açılışında başlatma: kullanıcının Run kaydı
    /// (HKCU\...\Run, "Welronex.CallerID" = "exe yolu" --tray).
    /// </summary>
    internal static class AutoStart
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "Welronex.CallerID";

        /// <summary>
        /// The path is quoted so that a folder name with spaces still reaches Windows as one
        /// argument ahead of --tray.
        /// </summary>
        private static string Command
        {
            get { return "\"" + Application.ExecutablePath + "\" --tray"; }
        }

        public static bool IsEnabled()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                // Only the presence of the value counts, so an entry that points at another
                // executable still reports as enabled.
                return key != null && key.GetValue(ValueName) != null;
            }
        }

        /// <summary>Run kaydını yazar ya da siler; değiştirilemezse false döner.</summary>
        public static bool SetEnabled(bool enabled)
        {
            try
            {
                // CreateSubKey opens the Run key for writing and creates it if it is absent, so
                // disabling succeeds even when the key does not exist.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
                {
                    if (enabled)
                    {
                        key.SetValue(ValueName, Command);
                    }
                    else
                    {
                        // Passing false means a missing value is not an error, so disabling twice
                        // still returns true.
                        key.DeleteValue(ValueName, false);
                    }
                }
                Logger.Info("Otomatik başlatma " + (enabled ? "açıldı" : "kapatıldı"));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Otomatik başlatma ayarı değiştirilemedi", ex);
                return false;
            }
        }

        /// <summary>Kayıt başka bir yolu gösteriyorsa (program taşınmış/güncellenmiş) bu exe'ye çevirir.</summary>
        public static void Initialize()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
                {
                    string current = (key == null) ? null : key.GetValue(ValueName) as string;
                    // Paths are compared case-insensitively, as Windows paths are. A missing value
                    // is left missing, so a user who turned auto-start off stays off.
                    if (current != null && !String.Equals(current, Command, StringComparison.OrdinalIgnoreCase))
                    {
                        key.SetValue(ValueName, Command);
                        Logger.Info("Otomatik başlatma yolu güncellendi: " + Command);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Otomatik başlatma kaydı denetlenemedi", ex);
            }
        }
    }
}
