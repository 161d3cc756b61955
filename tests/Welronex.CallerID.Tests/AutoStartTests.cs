/*
 * Tests that the auto-start checkbox and AutoStart.Initialize manage this executable's value under
 * the current user's Run key. Each test instance captures the existing value when it is built and
 * restores it, or deletes it if there was none, in Dispose, which xUnit calls after every test.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using mirazo.Core;
using Xunit;

namespace mirazo.Tests
{
    /// <summary>Mono keeps the registry per user; each test puts back the entry it found.</summary>
    public class AutoStartTests : IDisposable
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "Welronex.CallerID";

        /// <summary>
        /// Read runs in the field initializer, so the value is captured before any test body
        /// changes it.
        /// </summary>
        private readonly object _saved = Read();

        private static object Read()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                return (key == null) ? null : key.GetValue(ValueName);
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                // With false, DeleteValue does not throw when the value is already absent.
                if (_saved == null) key.DeleteValue(ValueName, false);
                else key.SetValue(ValueName, _saved);
            }
        }

        [Fact]
        public void Check_box_writes_the_run_entry_with_tray_and_removes_it()
        {
            // Starting with no entry makes ticking the box a real change.
            AutoStart.SetEnabled(false);
            TestSupport.WithWindow((context, form) =>
            {
                CheckBox box = TestSupport.Find<CheckBox>(form, "chkAutoStart");
                box.Checked = true;
                // The entry quotes the executable path, which may contain spaces, and adds --tray
                // so the program starts hidden in the tray.
                Assert.Equal("\"" + Application.ExecutablePath + "\" --tray", Read());
                box.Checked = false;
                Assert.Null(Read());
            });
        }

        [Fact]
        public void Initialize_points_a_moved_entry_at_this_exe_and_adds_none()
        {
            AutoStart.SetEnabled(false);
            AutoStart.Initialize();
            Assert.False(AutoStart.IsEnabled());

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                // An entry pointing at another path, as after the program is moved, is rewritten
                // to this exe. The first half shows that Initialize creates no entry when none
                // exists.
                key.SetValue(ValueName, "\"C:\\Eski\\Welronex.CallerID.exe\" --tray");
            }
            AutoStart.Initialize();
            Assert.Equal("\"" + Application.ExecutablePath + "\" --tray", Read());
        }
    }
}
