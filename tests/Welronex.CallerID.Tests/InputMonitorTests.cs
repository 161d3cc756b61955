/*
 * Drives InputMonitor with UDP packets sent to localhost port 4711. A caller line yields its
 * number through NumberReceived, and a second monitor on a port already bound reports Unavailable.
 */
using System.Collections.Concurrent;
using mirazo.Device;
using Xunit;

namespace mirazo.Tests
{
    public class InputMonitorTests
    {
        private const int Port = 4711;

        [Fact]
        public void Packet_yields_its_number_and_one_without_a_number_yields_nothing()
        {
            // BlockingCollection lets the test wait for numbers raised on the monitor's own
            // thread.
            BlockingCollection<string> numbers = new BlockingCollection<string>();
            using (InputMonitor monitor = new InputMonitor(Port))
            {
                monitor.NumberReceived += (s, e) => numbers.Add(e.Number);
                monitor.Start();
                Assert.Equal(DeviceState.Running, monitor.State);

                // A line ending in P carries no number and must raise nothing, so the second
                // packet's number is the only one expected.
                TestSupport.SendPacket(Port, "01 I 11/12 14:05 P\r\n");
                TestSupport.SendPacket(Port, "01 I 11/12 14:05 05321234567\r\n");
                string number;
                Assert.True(numbers.TryTake(out number, 5000));
                Assert.Equal("05321234567", number);
                // A further 300 ms with nothing taken shows that no other number arrived.
                Assert.False(numbers.TryTake(out number, 300));
            }
        }

        [Fact]
        public void Second_monitor_on_a_port_in_use_is_unavailable()
        {
            using (InputMonitor first = new InputMonitor(Port))
            using (InputMonitor second = new InputMonitor(Port))
            {
                string text = null;
                second.StateChanged += (s, e) => text = e.Text;
                first.Start();
                // The second monitor cannot bind the port, so its state and text are already set
                // when Start returns.
                second.Start();
                Assert.Equal(DeviceState.Unavailable, second.State);
                Assert.Equal("Kullanılamıyor (UDP 4711 başka bir programda açık)", text);
            }
        }
    }
}
