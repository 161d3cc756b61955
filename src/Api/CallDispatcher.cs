/*
 * Runs phone-number submissions on one background thread so callers never block on the network.
 * Enqueue adds a call to a locked queue and sets an event, dropping automatic repeats of a number
 * within 5 seconds. The worker drains the queue, sends each call through ApiClient with up to
 * three attempts, and raises CallCompleted with the final result on the worker thread. Dispose
 * stops the loop and waits briefly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mirazo.Core;
using mirazo.Security;

namespace mirazo.Api
{
    /// <summary>
    /// Raised once per processed call. Attempts is 0 when nothing was sent because no key was
    /// stored.
    /// </summary>
    internal sealed class CallCompletedEventArgs : EventArgs
    {
        public string Phone { get; private set; }
        public DateTime ReceivedAt { get; private set; }
        public ApiResult Result { get; private set; }
        public int Attempts { get; private set; }
        public bool Manual { get; private set; }

        public CallCompletedEventArgs(string phone, DateTime receivedAt, ApiResult result, int attempts, bool manual)
        {
            Phone = phone;
            ReceivedAt = receivedAt;
            Result = result;
            Attempts = attempts;
            Manual = manual;
        }
    }

    internal sealed class CallDispatcher : IDisposable
    {
        private sealed class PendingCall
        {
            public string Phone;
            public DateTime ReceivedUtc;
            public DateTime ReceivedLocal;
            public bool Manual;
        }

        private readonly object _sync = new object();
        private readonly Queue<PendingCall> _queue = new Queue<PendingCall>();
        /// <summary>
        /// Holds the last accepted time for each number that arrived as an automatic call; touched
        /// only under _sync.
        /// </summary>
        private readonly Dictionary<string, DateTime> _recent = new Dictionary<string, DateTime>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly Thread _worker;

        private volatile bool _stopping;

        public event EventHandler<CallCompletedEventArgs> CallCompleted;

        public CallDispatcher()
        {
            _worker = new Thread(WorkerLoop) { IsBackground = true, Name = "CallDispatcher" };
            _worker.Start();
        }

        /// <summary>
        /// Returns false when an automatic call repeats a number accepted less than 5 seconds ago.
        /// Manual calls skip the check and are not recorded. Example: automatic calls at 0 s, 3 s
        /// and 6 s; the one at 3 s is dropped, and the one at 6 s is accepted because the window
        /// counts from 0 s.
        /// </summary>
        public bool Enqueue(string phone, bool manual)
        {
            var now = DateTime.UtcNow;
            lock (_sync)
            {
                if (!manual)
                {
                    PruneRecent(now);
                    DateTime last;
                    if (_recent.TryGetValue(phone, out last) && (now - last).TotalSeconds < 5)
                    {
                        return false;
                    }
                    _recent[phone] = now;
                }
                _queue.Enqueue(new PendingCall
                {
                    Phone = phone,
                    ReceivedUtc = now,
                    ReceivedLocal = DateTime.Now,
                    Manual = manual
                });
            }
            // Set outside the lock; a signal arriving while the worker is busy stays set, so the
            // next WaitOne returns at once.
            _signal.Set();
            return true;
        }

        private void PruneRecent(DateTime nowUtc)
        {
            // Cleanup starts only once 32 numbers are tracked. Stale entries below that never
            // block a call, because the 5-second comparison still applies.
            if (_recent.Count < 32) return;
            var expired = new List<string>();
            foreach (var pair in _recent)
            {
                if ((nowUtc - pair.Value).TotalSeconds >= 5) expired.Add(pair.Key);
            }
            foreach (var key in expired) _recent.Remove(key);
        }

        private void WorkerLoop()
        {
            while (!_stopping)
            {
                PendingCall call = null;
                lock (_sync)
                {
                    if (_queue.Count > 0) call = _queue.Dequeue();
                }

                // The queue is checked under the lock before waiting, so a call enqueued just
                // before WaitOne is not missed.
                if (call == null)
                {
                    _signal.WaitOne();
                    continue;
                }

                try
                {
                    Process(call);
                }
                catch (Exception ex)
                {
                    Logger.Error("Arama işlenirken beklenmeyen hata", ex);
                }
            }
        }

        private void Process(PendingCall call)
        {
            string masked = PhoneNormalizer.Mask(call.Phone);
            string apiKey = TokenStore.Load();
            if (apiKey == null)
            {
                Logger.Warn("Arama gönderilmedi, API anahtarı yok: " + masked);
                Raise(call, ApiResult.Of(ApiResultKind.NoKey, 0, null), 0);
                return;
            }
            ApiResult result = null;
            int attempt = 0;
            // Allows attempts 1 to 3, with a 1.5 s pause only after the first and second Transient
            // failures. Example: three timeouts end with a Transient result and attempt 3.
            while (attempt <= 2 && !_stopping)
            {
                // Checked before every attempt, the first included. A call that waited more than
                // 60 seconds is never sent and is reported as Expired.
                if ((DateTime.UtcNow - call.ReceivedUtc).TotalSeconds > 60)
                {
                    result = ApiResult.Of(ApiResultKind.Expired, 0, null);
                    break;
                }

                attempt++;
                result = ApiClient.SendIncomingCall(apiKey, call.Phone);
                if (!result.IsRetryable)
                {
                    break;
                }
                if (attempt <= 2)
                {
                    Thread.Sleep(1500);
                }
            }

            apiKey = null;

            // Null only when shutdown began before the first attempt; no event is raised then.
            if (result == null)
            {
                return;
            }

            string line = "Arama " + masked + " → " + result.Kind + " (HTTP " + result.HttpStatus +
                          ", " + attempt + " deneme)";
            if (result.Kind == ApiResultKind.Success)
            {
                Logger.Info(line);
            }
            else
            {
                Logger.Warn(line + (string.IsNullOrEmpty(result.Message) ? string.Empty : ": " + result.Message));
            }
            Raise(call, result, attempt);
        }

        private void Raise(PendingCall call, ApiResult result, int attempts)
        {
            var handler = CallCompleted;
            if (handler != null)
            {
                handler(this, new CallCompletedEventArgs(call.Phone, call.ReceivedLocal, result, attempts, call.Manual));
            }
        }

        public void Dispose()
        {
            _stopping = true;
            _signal.Set();
            // Waits at most one second; a worker still inside a send or pause keeps running as a
            // background thread until its next loop check.
            _worker.Join(1000);
        }
    }
}
