/*
 * Checks that the TCP client raises heartbeats only while linked and that UnLink is not reported
 * as a drop. Also checks that the bounded queue hands items to its handler in order, refuses items
 * when full and refuses everything after Dispose.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class SupportTests
    {
        [Fact]
        public void TcpHeartbeatsOnlyWhileConnectedAndUnLinkIsNoDrop()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int beats = 0;
            bool dropped = false;
            var tcp = new SOLNOTECTcp { heartbeatInterval = 1, autoReconnect = true };
            // beats is incremented with Interlocked because the callback can run off the test
            // thread.
            tcp.onHeartbeat = () => Interlocked.Increment(ref beats);
            tcp.onDisconnected = () => dropped = true;

            Assert.True(tcp.Link("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true));
            using (listener.AcceptTcpClient())
            {
                KodiTests.waitFor(() => beats >= 2, 5000);
                // After UnLink the count must stay the same, and onDisconnected must not fire even
                // though autoReconnect is on.
                tcp.UnLink();
                int after = beats;
                Thread.Sleep(1500);
                Assert.Equal(after, beats);
                Assert.False(tcp.isConnected);
                Assert.False(dropped);
            }
            listener.Stop();
        }

        [Fact]
        public void QueueHandsItemsOnInOrderAndRefusesWhenFull()
        {
            var gate = new ManualResetEvent(false);
            var taken = new ManualResetEvent(false);
            var seen = new System.Collections.Generic.List<int>();
            var queue = new PCQueue<int>("Test", ThreadPriority.Normal, 2);
            // The handler signals that it has taken an item, then blocks on the gate, so the queue
            // holds the items that follow.
            queue.onDequeued = item => { taken.Set(); gate.WaitOne(); lock (seen) seen.Add(item); };

            Assert.True(queue.TryEnqueue(1));
            // Item 1 has now left the queue, so 2 and 3 fill its two slots and 4 is refused.
            taken.WaitOne();
            Assert.True(queue.TryEnqueue(2));
            Assert.True(queue.TryEnqueue(3));
            Assert.False(queue.TryEnqueue(4));
            gate.Set();
            KodiTests.waitFor(() => seen.Count == 3);
            Assert.Equal(new[] { 1, 2, 3 }, seen);
            queue.Dispose();
            Assert.False(queue.TryEnqueue(5));
        }
    }
}
