/*
 * Wires the running program together as the message-loop context. An InputMonitor on the
 * DevicePort setting feeds numbers into one CallDispatcher, whose results become rows in a
 * MainForm. A tray icon offers Show and Exit. Device and dispatcher events arrive on other
 * threads, so their UI work goes through OnUiThread, which posts to the form with BeginInvoke.
 * Setting showSignal shows the window through a thread-pool wait. The window is shown at start
 * unless trayStart is set, and Exit closes everything and ends the loop.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using mirazo.Api;
using mirazo.Device;
using mirazo.Security;
using mirazo.UI;

namespace mirazo
{
    /// <summary>
    /// Uygulamanın parçalarını kurar ve birbirine bağlar: arama kuyruğu,
    /// kurulum penceresi, tepsi simgesi ve Caller ID cihazı.
    /// </summary>
    internal sealed class TrayContext : ApplicationContext
    {
        private const string TrayTitle = "Welronex Caller ID";

        private readonly CallDispatcher _dispatcher;
        private readonly MainForm _form;
        private readonly NotifyIcon _trayIcon;
        private readonly InputMonitor _monitor;
        private readonly RegisteredWaitHandle _showWait;

        public TrayContext(bool trayStart, EventWaitHandle showSignal)
        {
            _dispatcher = new CallDispatcher();
            _form = new MainForm(_dispatcher);
            // Pencere hiç gösterilmese de başka iş parçacıklarından BeginInvoke için tutamaç gerekir.
            IntPtr handle = _form.Handle;

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Göster", null, (s, e) => _form.ShowAndActivate());
            menu.Items.Add("Çıkış", null, (s, e) => Exit());
            _trayIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                ContextMenuStrip = menu,
                Visible = true
            };
            _trayIcon.DoubleClick += (s, e) => _form.ShowAndActivate();
            // The tray text tells whether a key is stored; it is refreshed whenever the form
            // raises KeyChanged.
            UpdateTrayText();

            _form.KeyChanged += (s, e) => UpdateTrayText();
            _dispatcher.CallCompleted += Dispatcher_CallCompleted;

            // DevicePort must be present and numeric in App.config, or Int32.Parse throws and the
            // context is not built.
            _monitor = new InputMonitor(Int32.Parse(ConfigurationManager.AppSettings["DevicePort"]));
            _monitor.StateChanged += (s, e) => OnUiThread(() => _form.SetDeviceStatus(e.State, e.Text));
            // Device calls go in with manual false, so the dispatcher's repeat filter applies to
            // them; window test calls pass true.
            _monitor.NumberReceived += (s, e) => _dispatcher.Enqueue(e.Number, false);
            // Start comes after the handlers are attached, so a state set during Start (such as
            // Unavailable) still reaches the form.
            _monitor.Start();

            // İkinci kopya açılınca sinyal gelir: bu kopyanın penceresi gösterilir.
            _showWait = ThreadPool.RegisterWaitForSingleObject(showSignal,
                (state, timedOut) => OnUiThread(_form.ShowAndActivate), null, Timeout.Infinite, false);

            if (!trayStart)
            {
                _form.Show();
            }
        }

        private void Dispatcher_CallCompleted(object sender, CallCompletedEventArgs e)
        {
            // Manual calls get the [Test] prefix in both the short and the detail text, e.g.
            // "[Test] Yıldız Yapı Malzemeleri Ltd. Şti.".
            string mark = e.Manual ? "[Test] " : String.Empty;
            string text = mark + e.Result.Describe();
            // The detail text adds the attempt count; a call that failed after retries ends in "
            // (3 deneme)".
            string detail = mark + e.Result.DescribeDetail() + " (" + e.Attempts + " deneme)";
            bool success = e.Result.Kind == ApiResultKind.Success;
            // This handler runs on the dispatcher's thread, so the history row is added through
            // the form's thread.
            OnUiThread(() => _form.AddHistory(e.ReceivedAt, e.Phone, text, detail, success));
        }

        private void UpdateTrayText()
        {
            _trayIcon.Text = TrayTitle + (TokenStore.Exists() ? " - Anahtar kayıtlı" : " - Anahtar kayıtlı değil");
        }

        private void OnUiThread(MethodInvoker action)
        {
            try
            {
                // BeginInvoke queues without waiting, so worker threads never block on the UI. It
                // throws InvalidOperationException once the form's handle is gone.
                _form.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // Pencere kapanırken gelen sonuç — yok say.
            }
        }

        private void Exit()
        {
            // AllowClose must come first, or Close would be treated like a user's close and only
            // hide the window to the tray.
            _form.AllowClose();
            _form.Close();
            _monitor.Dispose();
            _dispatcher.Dispose();
            _trayIcon.Visible = false;
            // ExitThread ends this context's message loop and raises ThreadExit.
            ExitThread();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregistering first stops a late signal from posting to a form that is being
                // disposed.
                _showWait.Unregister(null);
                _monitor.Dispose();
                _dispatcher.Dispose();
                _trayIcon.Dispose();
                _form.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
