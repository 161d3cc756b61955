/*
 * Listens for UDP packets from a caller ID device and turns each into a normalized phone number
 * event. Start binds the port and, on success, starts a background reader thread; either way it
 * reports the outcome through StateChanged on the calling thread. The reader decodes packets as
 * ASCII, extracts the number and raises NumberReceived on the reader thread. Dispose stops the
 * reader by closing the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using mirazo.Core;

namespace mirazo.Device
{
    internal enum DeviceState
    {
        NotStarted,
        Running,
        Unavailable
    }

    internal sealed class DeviceStateEventArgs : EventArgs
    {
        public DeviceState State { get; private set; }
        public string Text { get; private set; }

        public DeviceStateEventArgs(DeviceState state, string text)
        {
            State = state;
            Text = text;
        }
    }

    internal sealed class NumberReceivedEventArgs : EventArgs
    {
        public string Number { get; private set; }

        public NumberReceivedEventArgs(string number)
        {
            Number = number;
        }
    }

    /// <summary>
    /// Ağ üzerindeki Caller ID cihazını dinler: cihaz her gelen arama için
    /// UDP ile tek satırlık ASCII paket gönderir; numara, satırdaki ilk
    /// 10-13 haneli rakam dizisidir (hat, tarih, saat alanları daha kısadır).
    /// </summary>
    internal sealed class InputMonitor : IDisposable
    {
        /// <summary>
        /// The lookarounds reject digit runs that sit inside a longer run, so a 14-digit sequence
        /// gives no match at all rather than 13 of its digits.
        /// </summary>
        private static readonly Regex NumberPattern = new Regex(@"(?<!\d)\d{10,13}(?!\d)");

        private readonly int _port;
        private UdpClient _client;
        private Thread _reader;
        private volatile bool _stopping;

        public DeviceState State { get; private set; }

        public event EventHandler<DeviceStateEventArgs> StateChanged;
        public event EventHandler<NumberReceivedEventArgs> NumberReceived;

        public InputMonitor(int port)
        {
            _port = port;
            State = DeviceState.NotStarted;
        }

        /// <summary>
        /// A bind failure leaves the monitor Unavailable with no reader thread. The state text
        /// tells a port in use apart from other errors.
        /// </summary>
        public void Start()
        {
            UdpClient client = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                // Mono soketleri SO_REUSEADDR ile açar; port başka bir programdaysa ortak dinlenmemeli.
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                // Binds to every local IPv4 address on the configured port.
                client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
            }
            catch (SocketException ex)
            {
                client.Close();
                Logger.Error("Cihaz portu açılamadı (UDP " + _port + ")", ex);
                SetState(DeviceState.Unavailable, "Kullanılamıyor (UDP " + _port +
                    (ex.SocketErrorCode == SocketError.AddressAlreadyInUse ? " başka bir programda açık)" : " açılamadı)"));
                return;
            }

            _client = client;
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "InputMonitor" };
            _reader.Start();
            Logger.Info("Cihaz dinleniyor (UDP " + _port + ")");
            SetState(DeviceState.Running, "Dinleniyor (UDP " + _port + ")");
        }

        private void ReadLoop()
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (!_stopping)
            {
                byte[] packet;
                try
                {
                    packet = _client.Receive(ref remote);
                }
                catch (SocketException)
                {
                    // A socket error on one receive does not stop listening; the loop tests
                    // _stopping again before the next receive.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // Raised once Dispose has closed the client, and ends the loop directly.
                    break;
                }
                HandlePacket(Encoding.ASCII.GetString(packet).Trim());
            }
        }

        private void HandlePacket(string line)
        {
            Match match = NumberPattern.Match(line);
            // Only the first match is used, and Normalize may still refuse it, in which case the
            // packet is logged and skipped. Example: "L1 01234567890 1405" matches 01234567890,
            // because 1405 is too short.
            string number = match.Success ? PhoneNormalizer.Normalize(match.Value) : null;
            if (number == null)
            {
                Logger.Warn("Cihaz paketinde numara yok, atlandı: " + line);
                return;
            }

            Logger.Info("Cihazdan arama: " + PhoneNormalizer.Mask(number));
            EventHandler<NumberReceivedEventArgs> handler = NumberReceived;
            if (handler != null)
            {
                handler(this, new NumberReceivedEventArgs(number));
            }
        }

        private void SetState(DeviceState state, string text)
        {
            State = state;
            EventHandler<DeviceStateEventArgs> handler = StateChanged;
            if (handler != null)
            {
                handler(this, new DeviceStateEventArgs(state, text));
            }
        }

        public void Dispose()
        {
            // _stopping is set before closing. A receive interrupted with a SocketException then
            // exits the loop instead of waiting again.
            _stopping = true;
            if (_client != null)
            {
                _client.Close();
            }
            if (_reader != null)
            {
                // Waits up to one second for the reader thread to finish.
                _reader.Join(1000);
            }
        }
    }
}
