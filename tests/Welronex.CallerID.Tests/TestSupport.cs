/*
 * Shared helpers for the tests. A module initializer points the per-user folders at a fresh
 * temporary directory before any test runs. WithWindow builds a TrayContext with its window shown,
 * and PumpUntil runs the message loop until a condition holds. Click answers the modal dialogs
 * that a button opens. StandInServer runs the server executable on ApiBaseUrl's port and waits
 * until it accepts connections. Parallel runs are disabled because the tests share the registry,
 * key file, ports and static state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here for frameworks that lack it; the compiler only needs a type with this name to
    /// emit a module initializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace mirazo.Tests
{
    internal static class TestSupport
    {
        public const string SampleKey = "ixk_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NOj";
        public const string UnknownKey = "ixk_000000000000000000000000000000000000000000000000";

        /// <summary>The per-user folders (key, DPAPI keys, logs) point at a temporary one for the whole run.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryUserFolders()
        {
            // Deleting the folder first gives every run empty key, log and encryption-key storage.
            string home = Path.Combine(Path.GetTempPath(), "welronex-tests");
            if (Directory.Exists(home))
            {
                Directory.Delete(home, true);
            }
            // Mono places ApplicationData under XDG_CONFIG_HOME and LocalApplicationData under
            // XDG_DATA_HOME, so setting these before first use redirects the key file and logs.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
        }

        public static void SendPacket(int port, string line)
        {
            using (UdpClient udp = new UdpClient())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(line);
                // The ASCII line is sent as one datagram to the loopback address.
                udp.Send(bytes, bytes.Length, "127.0.0.1", port);
            }
        }

        public static int DevicePort
        {
            get { return Int32.Parse(ConfigurationManager.AppSettings["DevicePort"]); }
        }

        public static T Private<T>(object owner, string field)
        {
            // A wrong field name makes GetField return null, so this throws
            // NullReferenceException.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Single throws unless exactly one control with that name exists anywhere in the
            // form's tree.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Starts the program's parts as Program.Main does, with the window shown.</summary>
        public static void WithWindow(Action<TrayContext, UI.MainForm> test)
        {
            // A fresh AutoReset handle is passed as the show signal, and trayStart false makes the
            // context show the window at once.
            using (EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.AutoReset))
            using (TrayContext context = new TrayContext(false, signal))
            {
                UI.MainForm form = Private<UI.MainForm>(context, "_form");
                PumpUntil(() => form.Visible);
                // Leaving the using disposes the context, which unregisters the signal and
                // disposes the monitor, dispatcher, icon and form, freeing the UDP port for the
                // next test.
                test(context, form);
            }
        }

        public static void PumpUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting for the UI");
                // DoEvents runs queued BeginInvoke calls and timer ticks, because no
                // Application.Run loop serves this thread in tests.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Clicks a button of the form. Each modal dialog that opens (at once or later) gets the
        /// next answer: a DialogResult, or a string typed into its text box and confirmed.
        /// Returns the dialogs' texts.
        /// </summary>
        public static List<string> Click(Form form, string button, params object[] answers)
        {
            List<string> texts = new List<string>();
            Queue<object> pending = new Queue<object>(answers);
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // A dialog is picked only while its DialogResult is None, so one already
                    // answered is not answered again before it closes.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(
                        f => f != form && f.Modal && f.Visible && f.DialogResult == DialogResult.None);
                    if (dialog == null || pending.Count == 0) return;
                    // If the dialog has a private msgbox_text field, its value is taken; otherwise
                    // the window title is. The detail-mode test expects the password prompt's
                    // title, then the message text.
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
                    object answer = pending.Dequeue();
                    if (answer is string)
                    {
                        // A string answer requires exactly one TextBox in the dialog; the box is
                        // filled and the dialog confirmed with OK.
                        dialog.Controls.OfType<TextBox>().Single().Text = (string)answer;
                        answer = DialogResult.OK;
                    }
                    // Setting DialogResult on a modal form closes it and returns from its
                    // ShowDialog.
                    dialog.DialogResult = (DialogResult)answer;
                };
                timer.Start();
                // PerformClick runs the handler synchronously; a dialog it opens runs its own
                // modal loop, in which the timer keeps ticking.
                Find<Button>(form, button).PerformClick();
                // Answers meant for dialogs that open after the click returns are given while
                // pumping here, until all have been used.
                PumpUntil(() => pending.Count == 0);
            }
            return texts;
        }
    }

    /// <summary>Runs the Welronex server's stand-in (stubs/WelronexApi) on ApiBaseUrl's port.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;

        public StandInServer()
        {
            // Only the port of ApiBaseUrl is passed, and the server listens on localhost.
            int port = new Uri(ConfigurationManager.AppSettings["ApiBaseUrl"]).Port;
            _process = Process.Start(new ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelronexApi.exe"), port.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // A successful TCP connect shows that the listener is up; the connection is
                    // closed at once.
                    using (new TcpClient("localhost", port)) return;
                }
                catch (SocketException)
                {
                    // The fixture fails after 15 s of refused connections.
                    Assert.True(watch.ElapsedMilliseconds < 15000, "the server stand-in did not start");
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kill ends the server, which loops forever; the wait gives it up to 5 s to exit.
            _process.Kill();
            _process.WaitForExit(5000);
        }
    }
}
