/*
 * Keeps one running copy per session and starts the tray application. A named auto-reset event
 * does two jobs: it detects an earlier copy, and it carries that copy's "show window" request. A
 * second launch only signals the event and exits. The first launch reads the --tray flag, hooks
 * global exception logging, sets up rendering, logging, network and autostart, then runs the
 * message loop under a TrayContext that receives the same event handle. The handle stays open
 * until the loop ends, so later launches can still find and signal it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using mirazo.Api;
using mirazo.Core;
using mirazo.UI;

namespace mirazo
{
    /// <summary>
    /// Uygulama giriş noktası.
    ///
    /// Tek instance: aynı uygulamanın ikinci kopyası açılırsa ilk
    /// çalışan örneğe "göster" sinyali gönderilip ikinci kopya kapatılır.
    ///
    /// --tray: Windows açılışından gelen kopyalar açılışta pencereyi
    /// göstermez, arka planda çalışır.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The "Local\" prefix scopes the event name to the current logon session, so copies in
        /// other sessions do not detect each other.
        /// </summary>
        private const string SingleInstanceEventName = "Local\\Welronex.CallerID_SingleInstance_Show";

        [STAThread]
        private static void Main(string[] args)
        {
            // Set to true only when this call created the event; false means another copy already
            // holds it open.
            bool firstInstance;
            using (EventWaitHandle showSignal = new EventWaitHandle(
                false, EventResetMode.AutoReset, SingleInstanceEventName, out firstInstance))
            {
                if (!firstInstance)
                {
                    // Uygulama zaten çalışıyor; o örnekte pencereyi getir ve çık.
                    showSignal.Set();
                    return;
                }

                // The match is case-insensitive and can be at any position, so "--TRAY" also
                // counts; other arguments are ignored.
                bool trayStart = Array.Exists(args, a => String.Equals(a, "--tray", StringComparison.OrdinalIgnoreCase));

                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (s, e) => Logger.Error("Beklenmeyen UI hatası", e.Exception);
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                    Logger.Error("Beklenmeyen hata", e.ExceptionObject as Exception);

                // Both calls must come before any control is created;
                // SetCompatibleTextRenderingDefault throws once a window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Logger.CleanupOldLogs();
                Logger.Info("Uygulama başladı (v" + Application.ProductVersion + ", CLR " + (Environment.Version != null ? Environment.Version.ToString() : String.Empty) + (trayStart ? ", tepside" : String.Empty) + ")");

                ApiClient.ConfigureNetwork();

                AutoStart.Initialize();

                using (TrayContext context = new TrayContext(trayStart, showSignal))
                {
                    Application.Run(context);
                }

                Logger.Info("Uygulama kapandı");
            }
        }
    }
}
