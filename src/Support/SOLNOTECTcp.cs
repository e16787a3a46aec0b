/*
 * Each Link starts one background thread that owns its socket from start to finish. The thread
 * connects, reads until the peer closes or the socket is closed, and then tries again while
 * autoReconnect holds. The socket field and the current stop event are shared with the caller's
 * thread under syncLock. UnLink sets the event and closes the socket, which makes a blocked
 * Connect or Receive throw so the thread leaves its loop. The connect, receive and disconnect
 * callbacks run on that thread, not on the caller's.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// TCP client. Connects on a thread of its own, hands received bytes to onRx, sends text as
    /// UTF-8, calls onHeartbeat every heartbeatInterval seconds while connected and, with
    /// autoReconnect, connects again every cReconnectDelay ms after the link drops.
    /// </summary>
    public class SOLNOTECTcp : IDisposable
    {
        public const int cReconnectDelay = 3000;

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<Exception> onInvalidAddress;
        public Action<byte[]> onRx;
        public Action onConnected;
        public Action onReconnected;
        /// <summary>
        /// Called when an open link drops, not after UnLink or Dispose.
        /// </summary>
        public Action onDisconnected;
        public Action onHeartbeat;

        bool traceRxValue;
        bool autoReconnectValue;
        int heartbeatIntervalValue;
        bool keepAlive;
        readonly object syncLock = new object();
        Socket socket;
        ManualResetEvent stop;

        public bool traceRx { get => traceRxValue; set => traceRxValue = value; }
        public bool autoReconnect { get => autoReconnectValue; set => autoReconnectValue = value; }
        /// <summary>
        /// Seconds between heartbeats; 0 for none.
        /// </summary>
        public int heartbeatInterval { get => heartbeatIntervalValue; set => heartbeatIntervalValue = value; }

        /// <summary>
        /// Copies the field first, because the link thread can set it to null between the null
        /// check and the read of Connected.
        /// </summary>
        public bool isConnected
        {
            get
            {
                var current = socket;
                return current != null && current.Connected;
            }
        }

        /// <summary>
        /// Turns TCP keep-alive on for every connection made after this call.
        /// </summary>
        public void enableKeepAlive()
        {
            keepAlive = true;
        }

        /// <summary>
        /// Starts connecting to host, which must be an IP address, else onInvalidAddress is called
        /// and false returned. With wait, returns once the first attempt ends, true when it
        /// connected.
        /// </summary>
        public bool Link(string host, int port, bool wait)
        {
            onConsole?.Invoke($"SOLNOTECTcp.Link({host}, {port})");
            IPAddress address;
            try
            {
                address = IPAddress.Parse(host);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentNullException)
            {
                onInvalidAddress?.Invoke(ex);
                return false;
            }

            // Stops any earlier link first, so the earlier thread's event is set and its socket
            // closed before the new thread starts.
            UnLink();
            // Each link gets its own pair of events. The old thread keeps its own event, which is
            // already set, so replacing stop here never revives it.
            var attempted = new ManualResetEvent(false);
            var stopping = new ManualResetEvent(false);
            lock (syncLock)
            {
                stop = stopping;
            }
            var thread = new Thread(() => run(new IPEndPoint(address, port), stopping, attempted)) { Name = "SOLNOTECTcp", IsBackground = true };
            thread.Start();

            if (!wait)
                return true;

            // attempted is set after a successful connect and again in run's finally block, so
            // this returns after the first attempt whether it connected or failed. isConnected is
            // checked afterward, so a link that drops at once returns false.
            attempted.WaitOne();
            return isConnected;
        }

        public void UnLink()
        {
            lock (syncLock)
            {
                // Setting the event ends run's reconnect wait at once and stops its loop, and
                // closing the socket breaks a blocked Connect or Receive. Clearing stop means a
                // second UnLink leaves the event alone.
                stop?.Set();
                stop = null;
                socket?.Close();
            }
        }

        public void Dispose()
        {
            UnLink();
        }

        public bool TxSend(string text)
        {
            // Uses the same copy-then-check as isConnected. Returns false without sending when
            // there is no link, and also when Send throws, in which case the error goes only to
            // onConsole.
            var current = socket;
            if (current == null || !current.Connected)
                return false;

            try
            {
                current.Send(Encoding.UTF8.GetBytes(text));
                return true;
            }
            catch (Exception ex)
            {
                onConsole?.Invoke("SOLNOTECTcp.TxSend failed: " + ex.Message);
                return false;
            }
        }

        void run(IPEndPoint endPoint, ManualResetEvent stopping, ManualResetEvent attempted)
        {
            bool connectedBefore = false;
            // Each round starts with a fresh socket. connectedBefore outlives the rounds, so only
            // this thread's first connection raises onConnected, while a new Link starts a new
            // thread that raises it again. The loop condition waits cReconnectDelay ms on the stop
            // event and returns true as soon as the event is set, so a stopped link leaves at
            // once. Without autoReconnect the thread ends after one round.
            do
            {
                var current = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Checking the event and publishing the socket under the same lock as UnLink means
                // one of two things happens: UnLink sees this socket and closes it, or this check
                // sees the event set and the thread ends.
                lock (syncLock)
                {
                    if (stopping.WaitOne(0))
                        break;
                    socket = current;
                }

                bool connected = false;
                SOLNOTECTimer heartbeat = null;
                try
                {
                    current.Connect(endPoint);
                    if (keepAlive)
                        current.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    connected = true;
                    attempted.Set();
                    onConsole?.Invoke("SOLNOTECTcp connected to " + endPoint);

                    // heartbeatInterval is in seconds and the timer takes milliseconds, so 5
                    // becomes 5000. An interval of 0 creates no timer.
                    if (heartbeatInterval > 0)
                        heartbeat = new SOLNOTECTimer(() => onHeartbeat?.Invoke(), heartbeatInterval * 1000d, true, true);
                    if (connectedBefore)
                        onReconnected?.Invoke();
                    else
                        onConnected?.Invoke();
                    connectedBefore = true;

                    receive(current);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    // Refused connects and sockets closed by UnLink land here and are only logged.
                    // Any other exception goes to onException.
                    onConsole?.Invoke("SOLNOTECTcp " + endPoint + ": " + ex.Message);
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECTcp.run", ex);
                }
                finally
                {
                    // Runs after both success and failure: it stops the heartbeat, releases a
                    // waiting Link, and clears the socket field only if the field still holds this
                    // socket.
                    heartbeat?.Dispose();
                    attempted.Set();
                    lock (syncLock)
                    {
                        if (socket == current)
                            socket = null;
                    }
                    current.Close();
                }

                // onDisconnected fires only when this round had connected and no UnLink or Dispose
                // has stopped the link.
                if (connected && !stopping.WaitOne(0))
                    onDisconnected?.Invoke();
            }
            while (autoReconnect && !stopping.WaitOne(cReconnectDelay));
        }

        void receive(Socket current)
        {
            // The buffer is reused, and each read is copied into an array of exactly the bytes
            // received, so a 10-byte read gives a 10-byte array that onRx may keep. TCP can split
            // or join messages across reads, so onRx receives fragments, not framed messages.
            var buffer = new byte[4096];
            int count;
            while ((count = current.Receive(buffer)) > 0)
            {
                var data = new byte[count];
                Array.Copy(buffer, data, count);
                if (traceRx)
                    onConsole?.Invoke("SOLNOTECTcp Rx " + Encoding.UTF8.GetString(data));
                onRx?.Invoke(data);
            }
        }
    }
}
