/*
 * Drives the main window through its buttons and the tray menu, with the server process running.
 * It covers start visibility and the show signal, hiding and quitting, and saving, testing and
 * deleting the key. It also covers a test call reaching the history and the password-guarded
 * detail mode with its lockout. Asserts check dialog texts by their openings as Click returns
 * them. The key file and DetailModeGuard's lockout outlast a test, so key tests delete the key at
 * the end.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using mirazo.Security;
using mirazo.UI;
using Xunit;

namespace mirazo.Tests
{
    /// <summary>The window's jobs, clicked as a user does, with the server's stand-in running.</summary>
    public class WindowTests : IClassFixture<StandInServer>
    {
        [Fact]
        public void Start_shows_the_window_unless_from_windows_and_the_signal_shows_it()
        {
            // With trayStart false the window is already visible when the test body runs.
            TestSupport.WithWindow((context, form) => Assert.True(form.Visible));

            using (EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.AutoReset))
            using (TrayContext context = new TrayContext(true, signal))
            {
                Form form = TestSupport.Private<Form>(context, "_form");
                // Gives the context time to show anything it would; with trayStart true the window
                // must still be hidden.
                Thread.Sleep(300);
                Application.DoEvents();
                Assert.False(form.Visible);
                // Setting the signal runs the registered wait on a pool thread, which posts
                // ShowAndActivate to the form; pumping lets it run.
                signal.Set();
                TestSupport.PumpUntil(() => form.Visible);
            }
        }

        [Fact]
        public void Window_hides_to_the_tray_and_the_menu_shows_it_or_quits()
        {
            TestSupport.WithWindow((context, form) =>
            {
                NotifyIcon tray = TestSupport.Private<NotifyIcon>(context, "_trayIcon");
                bool ended = false;
                context.ThreadExit += (s, e) => ended = true;

                // A close without AllowClose only hides the window to the tray; the form is not
                // disposed.
                form.Close();
                Assert.False(form.Visible);
                // Item 0 is Göster, and PerformClick shows the window synchronously.
                tray.ContextMenuStrip.Items[0].PerformClick();
                Assert.True(form.Visible);
                // No answers are passed, since hiding opens no dialog.
                TestSupport.Click(form, "btnHide");
                Assert.False(form.Visible);

                // Item 1 is Çıkış: Exit closes and disposes the form, hides the icon and raises
                // ThreadExit before PerformClick returns.
                tray.ContextMenuStrip.Items[1].PerformClick();
                Assert.True(ended);
                Assert.True(form.IsDisposed);
                Assert.False(tray.Visible);
            });
        }

        [Fact]
        public void Save_checks_format_and_server_then_stores_the_key()
        {
            TokenStore.Delete();
            TestSupport.WithWindow((context, form) =>
            {
                TextBox box = TestSupport.Find<TextBox>(form, "txtKey");
                // A short key fails the local format check before any server call.
                box.Text = "ixk_kisa";
                Assert.StartsWith("Anahtar biçimi geçersiz.", TestSupport.Click(form, "btnSave", DialogResult.OK)[0]);
                // A well-formed key that the server refuses is reported and not stored.
                box.Text = TestSupport.UnknownKey;
                Assert.StartsWith("Anahtar doğrulanamadı", TestSupport.Click(form, "btnSave", DialogResult.OK)[0]);
                Assert.False(TokenStore.Exists());

                // Spaces around the key are trimmed before it is checked and saved.
                box.Text = " " + TestSupport.SampleKey + " ";
                Assert.StartsWith("Anahtar kaydedildi.", TestSupport.Click(form, "btnSave", DialogResult.OK)[0]);
                Assert.Equal(TestSupport.SampleKey, TokenStore.Load());
                // The status label shows the eight-character prefix followed by dots, and the tray
                // text was updated through KeyChanged.
                Assert.Equal("Durum: ● Kayıtlı anahtar: ixk_B2r6••••••••", TestSupport.Find<Label>(form, "lblKeyStatus").Text);
                Assert.Equal("Welronex Caller ID - Anahtar kayıtlı", TestSupport.Private<NotifyIcon>(context, "_trayIcon").Text);
            });
            TokenStore.Delete();
        }

        [Fact]
        public void Test_checks_the_typed_key_or_the_stored_one()
        {
            TokenStore.Delete();
            TestSupport.WithWindow((context, form) =>
            {
                // With an empty box and no stored key, the test asks for a key instead of calling
                // the server.
                Assert.Equal("Test edilecek bir anahtar girin.", TestSupport.Click(form, "btnTest", DialogResult.OK)[0]);
                TestSupport.Find<TextBox>(form, "txtKey").Text = TestSupport.UnknownKey;
                Assert.StartsWith("Bağlantı testi başarısız", TestSupport.Click(form, "btnTest", DialogResult.OK)[0]);

                TokenStore.Save(TestSupport.SampleKey);
                // An empty box makes the test use the stored key.
                TestSupport.Find<TextBox>(form, "txtKey").Text = "";
                Assert.Equal("Bağlantı başarılı, anahtar geçerli.", TestSupport.Click(form, "btnTest", DialogResult.OK)[0]);
            });
            TokenStore.Delete();
        }

        [Fact]
        public void Delete_removes_the_key_after_confirmation()
        {
            TokenStore.Save(TestSupport.SampleKey);
            TestSupport.WithWindow((context, form) =>
            {
                // No in the confirmation keeps the key; Yes deletes it and refreshes the status
                // label.
                TestSupport.Click(form, "btnDelete", DialogResult.No);
                Assert.True(TokenStore.Exists());
                TestSupport.Click(form, "btnDelete", DialogResult.Yes);
                Assert.False(TokenStore.Exists());
                Assert.StartsWith("Durum: ● Anahtar kayıtlı değil", TestSupport.Find<Label>(form, "lblKeyStatus").Text);
            });
        }

        [Fact]
        public void Test_call_needs_a_valid_number_and_a_stored_key_and_lands_in_the_history()
        {
            TokenStore.Delete();
            TestSupport.WithWindow((context, form) =>
            {
                TextBox phone = TestSupport.Find<TextBox>(form, "txtTestPhone");
                ListView history = TestSupport.Find<ListView>(form, "lvHistory");
                phone.Text = "05321234567";
                // The key check comes before the number check: a valid number is still refused
                // while no key is stored.
                Assert.Equal("Önce API anahtarını kaydedin.", TestSupport.Click(form, "btnSendTest", DialogResult.OK)[0]);
                TokenStore.Save(TestSupport.SampleKey);
                // The hyphen makes the number invalid.
                phone.Text = "0532-123";
                Assert.StartsWith("Telefon numarası yalnızca rakam", TestSupport.Click(form, "btnSendTest", DialogResult.OK)[0]);

                phone.Text = "05321234567";
                // No answers are passed because a valid test call opens no dialog; its result
                // arrives later through CallCompleted.
                TestSupport.Click(form, "btnSendTest");
                TestSupport.PumpUntil(() => history.Items.Count > 0);
                // Successful rows begin with a check mark, and manual calls carry the [Test] mark.
                Assert.Equal("✓ [Test] Yıldız Yapı Malzemeleri Ltd. Şti.", history.Items[0].SubItems[2].Text);
            });
            TokenStore.Delete();
        }

        [Fact]
        public void Detail_mode_needs_the_password_ends_on_hide_and_locks_after_three_wrong()
        {
            TestSupport.WithWindow((context, form) =>
            {
                MainForm main = (MainForm)form;
                // A failed row is added directly, with different short and detail texts, so the
                // test can watch column 2 switch between them.
                main.AddHistory(System.DateTime.Now, "05321234567", "Hata verdi", "Rejected [HTTP 403]: Reddedildi: yasak", false);
                ListViewItem row = TestSupport.Find<ListView>(form, "lvHistory").Items[0];

                // One wrong password gives two dialogs: the prompt, answered with the string, and
                // the error message, confirmed with OK.
                Assert.Equal(new List<string> { "Detay Modu", "Şifre hatalı." }, TestSupport.Click(form, "btnDetail", "yanlis", DialogResult.OK));
                // The accepted password opens detail mode with no further dialog, and it clears
                // the failure count.
                TestSupport.Click(form, "btnDetail", "wlrx-destek-4817");
                Assert.True(main.DetailMode);
                // In detail mode a failed row shows its detail text.
                Assert.Equal("✗ Rejected [HTTP 403]: Reddedildi: yasak", row.SubItems[2].Text);
                // Hiding the window ends detail mode and puts the short text back.
                TestSupport.Click(form, "btnHide");
                Assert.False(main.DetailMode);
                Assert.Equal("✗ Hata verdi", row.SubItems[2].Text);

                main.ShowAndActivate();
                // After the earlier success these are failures one and two, so there is no lockout
                // yet.
                TestSupport.Click(form, "btnDetail", "yanlis", DialogResult.OK);
                TestSupport.Click(form, "btnDetail", "yanlis", DialogResult.OK);
                Assert.Equal(0, DetailModeGuard.LockoutRemainingSeconds);
                // The third failure in a row starts the 60-second lockout.
                TestSupport.Click(form, "btnDetail", "yanlis", DialogResult.OK);
                // While locked, the button shows a message instead of the password prompt, so only
                // OK is given.
                Assert.StartsWith("Çok fazla hatalı deneme.", TestSupport.Click(form, "btnDetail", DialogResult.OK)[0]);
                // Even the accepted password fails during lockout. This static lockout lasts 60 s
                // into any later test in the same run.
                Assert.False(DetailModeGuard.Verify("wlrx-destek-4817"));
            });
        }
    }
}
