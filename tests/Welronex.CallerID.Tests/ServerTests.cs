/*
 * Runs the client, dispatcher and window against the server process that StandInServer starts.
 * NoServerTests instead expect nothing listening at ApiBaseUrl; the class fixture is disposed
 * after its class, and test parallelization is off. Dispatch enqueues phones as manual calls on a
 * fresh CallDispatcher and collects the requested number of CallCompleted results. Tests that need
 * a key save the sample key first and delete it afterwards, because TokenStore is shared per-user
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using mirazo.Api;
using mirazo.Security;
using Xunit;

namespace mirazo.Tests
{
    /// <summary>The project's own client, dispatcher and window against the server's stand-in.</summary>
    public class ServerTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// count may be smaller than phones.Length. The results are read in arrival order, which
        /// the tests below expect to match the order of the phones.
        /// </summary>
        internal static CallCompletedEventArgs[] Dispatch(int count, params string[] phones)
        {
            BlockingCollection<CallCompletedEventArgs> results = new BlockingCollection<CallCompletedEventArgs>();
            using (CallDispatcher dispatcher = new CallDispatcher())
            {
                dispatcher.CallCompleted += (s, e) => results.Add(e);
                foreach (string phone in phones)
                {
                    // true marks a test call, which the repeat filter lets through, so the same
                    // number may be sent twice.
                    dispatcher.Enqueue(phone, true);
                }
                CallCompletedEventArgs[] done = new CallCompletedEventArgs[count];
                for (int i = 0; i < count; i++)
                {
                    // Each result may take up to 15 s, leaving room for the retries against a
                    // server that does not answer.
                    Assert.True(results.TryTake(out done[i], 15000));
                }
                return done;
            }
        }

        [Fact]
        public void Key_test_accepts_the_sample_key_and_refuses_an_unknown_one()
        {
            // The server's data must contain SampleKey and must not contain UnknownKey.
            Assert.Equal(ApiResultKind.Success, ApiClient.TestKey(TestSupport.SampleKey).Kind);
            Assert.Equal(ApiResultKind.Unauthorized, ApiClient.TestKey(TestSupport.UnknownKey).Kind);
        }

        [Fact]
        public void Test_call_names_the_customer_and_an_unknown_number_is_kayitsiz()
        {
            TokenStore.Save(TestSupport.SampleKey);
            CallCompletedEventArgs[] done = Dispatch(2, "05321234567", "05320000000");
            TokenStore.Delete();

            Assert.Equal(ApiResultKind.Success, done[0].Result.Kind);
            // The customer name comes from the server's data; a number not in it is described as
            // "Kayıtsız numara".
            Assert.Equal("Yıldız Yapı Malzemeleri Ltd. Şti.", done[0].Result.Describe());
            // One attempt shows that a successful reply is not retried.
            Assert.Equal(1, done[0].Attempts);
            Assert.Equal("Kayıtsız numara", done[1].Result.Describe());
        }

        [Fact]
        public void Device_packet_ends_as_a_row_of_the_history()
        {
            TokenStore.Save(TestSupport.SampleKey);
            TestSupport.WithWindow((context, form) =>
            {
                Label device = TestSupport.Find<Label>(form, "lblDevice");
                // The packet is sent only after the monitor reports listening on DevicePort; a UDP
                // datagram sent before the bind would be lost.
                TestSupport.PumpUntil(() => device.Text == "Cihaz: ● Dinleniyor (UDP 4000)");
                ListView history = TestSupport.Find<ListView>(form, "lvHistory");
                TestSupport.SendPacket(TestSupport.DevicePort, "01 I 11/12 14:05 05059876543\r\n");
                TestSupport.PumpUntil(() => history.Items.Count > 0);
                // Column 1 holds the masked number, and column 2 holds the outcome mark and the
                // customer name.
                Assert.Equal("0505*****43", history.Items[0].SubItems[1].Text);
                Assert.Equal("✓ Ayşe Kaya", history.Items[0].SubItems[2].Text);
            });
            TokenStore.Delete();
        }
    }

    /// <summary>
    /// Not a fixture user, so no server is started for these tests.
    /// </summary>
    public class NoServerTests
    {
        [Fact]
        public void Call_without_a_key_ends_as_NoKey()
        {
            // With no key stored, the call ends without contacting the server.
            TokenStore.Delete();
            CallCompletedEventArgs done = ServerTests.Dispatch(1, "05321234567")[0];
            Assert.Equal(ApiResultKind.NoKey, done.Result.Kind);
            Assert.Equal("API anahtarı kayıtlı değil", done.Result.Describe());
        }

        [Fact]
        public void Server_that_does_not_answer_ends_as_Transient_after_three_attempts()
        {
            TokenStore.Save(TestSupport.SampleKey);
            CallCompletedEventArgs done = ServerTests.Dispatch(1, "05321234567")[0];
            TokenStore.Delete();
            Assert.Equal(ApiResultKind.Transient, done.Result.Kind);
            // Three attempts is the dispatcher's limit when the connection fails each time.
            Assert.Equal(3, done.Attempts);
        }

        [Fact]
        public void Repeat_from_the_device_within_5_seconds_is_dropped()
        {
            using (CallDispatcher dispatcher = new CallDispatcher())
            {
                Assert.True(dispatcher.Enqueue("05321234567", false));
                // The same number from the device again at once is refused with false, but a
                // manual call is still accepted.
                Assert.False(dispatcher.Enqueue("05321234567", false));
                Assert.True(dispatcher.Enqueue("05321234567", true));
            }
        }

        [Fact]
        public void Key_is_saved_without_the_server_only_when_the_user_says_so()
        {
            TokenStore.Delete();
            TestSupport.WithWindow((context, form) =>
            {
                TestSupport.Find<TextBox>(form, "txtKey").Text = TestSupport.SampleKey;
                // With no server, the key check fails and the window asks whether to save anyway;
                // answering No stores nothing.
                string asked = TestSupport.Click(form, "btnSave", DialogResult.No)[0];
                Assert.StartsWith("Sunucuya ulaşılamadı, hata verdi.", asked);
                Assert.False(TokenStore.Exists());

                // Yes answers that question and OK the confirmation that follows, after which the
                // key is stored.
                TestSupport.Click(form, "btnSave", DialogResult.Yes, DialogResult.OK);
                Assert.Equal(TestSupport.SampleKey, TokenStore.Load());
            });
            TokenStore.Delete();
        }
    }
}
