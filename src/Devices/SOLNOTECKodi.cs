/*
 * Drives a Kodi media player over a TCP JSON-RPC connection and mirrors its playback state into a
 * KodiPlayer. Callers use request or action, which put a KodiRequest on a producer-consumer queue.
 * Its dequeue handler Send writes one JSON message, records it as the single pending request and
 * blocks until the matching reply arrives or 3000 ms pass. OnRx cuts the incoming bytes into whole
 * JSON objects, and OnMessage either hands each one to the pending request's callback or treats it
 * as a notification. Connecting, or a Player or Playlist notification, starts a chained refresh
 * that asks for the active player, then its item, then its speed, before updating the player.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Kodi のコントロールドライバ (直接制御 / JSON-RPC over TCP port 9090)
    /// </summary>
    public partial class SOLNOTECKodi : IDisposable
    {
        /// <summary>
        /// Kodi の TCP 制御ポート。
        /// </summary>
        public const int cPort = 9090;

        /// <summary>
        /// Host callbacks, each invoked behind a null check, so any of them may stay unset. onAdd
        /// fires on the first link; onUpdate fires on later links and whenever the player's
        /// availability or state changes.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidAddress;
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;

        /// <summary>
        /// 通知 (id を持たない JSON-RPC 発信) を受けた通知。
        /// </summary>
        public Action<string, JToken> onNotification;

        /// <summary>
        /// Created in the constructor and passed to onAdd and onUpdate; this class writes its
        /// availability, firmware version and playback state.
        /// </summary>
        KodiPlayer playerValue;

        public KodiPlayer player
        {
            get => playerValue;
            private set => playerValue = value;
        }

        /// <summary>
        /// request checks this flag, but OnHeartbeat calls Enqueue directly, so pings keep going
        /// out while it is false.
        /// </summary>
        bool enabledValue = true;
        /// <summary>
        /// true のとき動作する。  false にすると停止し、動作しなくなる。
        /// </summary>
        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        string nameValue = string.Empty;
        /// <summary>
        /// システム名
        /// </summary>
        public string name
        {
            get => nameValue;
            private set => nameValue = value;
        }

        string versionValue = string.Empty;
        /// <summary>
        /// システムバージョン
        /// </summary>
        public string version
        {
            get => versionValue;
            private set => versionValue = value;
        }

        /// <summary>
        /// Guards the receive parser state and the repeat timer fields; OnRx, ResetRx, hold,
        /// RepeatTick and stopRepeat all lock on it.
        /// </summary>
        readonly object syncLock = new object();

        /// <summary>
        /// repeatTimer is the current hold timer, and ticks from any other timer instance are
        /// ignored. repeatCount counts only the ticks that actually ran the step.
        /// </summary>
        SOLNOTECTimer repeatTimer;
        int repeatCount;

        SOLNOTECTcp connection;
        PCQueue<KodiRequest> queue;
        /// <summary>
        /// Guards pending, lastId and KodiRequest.Answered. It is also the monitor that Send waits
        /// on and that OnMessage, OnDisconnected and Dispose pulse.
        /// </summary>
        readonly object pendingLock = new object();
        readonly StringBuilder rxBuffer = new StringBuilder();
        /// <summary>
        /// Kept across OnRx calls so that a multi-byte UTF-8 character split between two TCP chunks
        /// still decodes correctly.
        /// </summary>
        readonly Decoder rxDecoder = new UTF8Encoding(false).GetDecoder();
        /// <summary>
        /// Brace-matching state for OnRx: the nesting depth of the object being collected, whether
        /// the parser is inside a JSON string, and whether the previous string character was a
        /// backslash.
        /// </summary>
        int rxDepth;
        bool rxInString;
        bool rxEscaped;
        /// <summary>
        /// lastId gives each sent request a new id. pending is the one request whose reply is
        /// awaited, so a reply carrying any other id is dropped.
        /// </summary>
        int lastId;
        KodiRequest pending;
        /// <summary>
        /// refreshing is non-zero while a refresh's Player.GetActivePlayers is in flight. queued
        /// counts requests that were enqueued but not yet taken by Send, and RepeatTick skips its
        /// ticks while it is positive.
        /// </summary>
        int refreshing;
        int queued;
        readonly object linkLock = new object();
        /// <summary>
        /// added decides whether LinkCore announces the player with onAdd or onUpdate. disposed
        /// stops linking, enqueuing, receiving and waiting.
        /// </summary>
        bool added;
        bool disposed;

        public SOLNOTECKodi()
        {
            // Each dequeued request is handed to Send, which does the transmission and the wait
            // for its reply.
            queue = new PCQueue<KodiRequest>("KodiQueue", ThreadPriority.Normal, 100);
            queue.onDequeued = Send;
            player = new KodiPlayer(this);
        }

        /// <summary>
        /// Sets the logger on this object, on the player and on the current connection. A
        /// connection created later picks up onConsole in LinkCore.
        /// </summary>
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            player.onConsole = console;
            var tcp = connection;
            if (tcp != null)
                tcp.onConsole = console;
        }

        /// <summary>
        /// disposed is set before pendingLock is pulsed, so a Send blocked in Monitor.Wait wakes up
        /// and does not wait again. The connection and the queue are released afterwards.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Dispose()");
            disposed = true;
            stopRepeat();
            lock (pendingLock)
            {
                Monitor.PulseAll(pendingLock);
            }
            connection?.Dispose();
            queue?.Dispose();
        }

        /// <summary>
        /// host:port へ接続する。
        /// </summary>
        public bool Link(string host, int port = cPort)
        {
            // Link attempts are serialised under linkLock. Any exception is reported through
            // onException, and the method then returns false.
            onConsole?.Invoke($"Link({host}, {port})");
            try
            {
                lock (linkLock)
                {
                    return LinkCore(host, port);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
                return false;
            }
        }

        /// <summary>
        /// Disposes the previous connection, clears queued work and parser state, and marks the
        /// player unavailable before building a new connection. The player is announced even when
        /// host is blank; in that case the method returns false without connecting.
        /// </summary>
        bool LinkCore(string host, int port)
        {
            onConsole?.Invoke($"Connect({host}, {port})");
            if (disposed)
                return false;

            ClearQueue();
            connection?.Dispose();
            ResetRx();
            player.onException = onException;
            player.isAvailable = false;

            if (!added)
                onAdd?.Invoke(player);
            else
                onUpdate?.Invoke(player);
            added = true;

            host = (host ?? string.Empty).Trim();
            if (host.Length == 0)
                return false;

            // Reconnects also run OnConnected, so every connection resets the parser and asks
            // again for properties and playback state.
            var tcp = new SOLNOTECTcp();
            tcp.onConsole           = onConsole;
            tcp.onException         = onException;
            tcp.onInvalidAddress    = ex =>
            {
                onConsole?.Invoke($"有効なIPAddressでない:{host}");
                onInvalidAddress?.Invoke();
                if (player.isAvailable)
                {
                    player.isAvailable = false;
                    onUpdate?.Invoke(player);
                }
            };
            tcp.onRx                = OnRx;
            tcp.onConnected         = OnConnected;
            tcp.onReconnected       = OnConnected;
            tcp.onDisconnected      = OnDisconnected;
            // Each heartbeat enqueues a JSONRPC.Ping, and its reply marks the player available
            // again through OnMessage.
            tcp.onHeartbeat         = OnHeartbeat;
            tcp.traceRx             = false;
            tcp.autoReconnect       = true;
            tcp.heartbeatInterval   = 60;           // 60 秒
            tcp.enableKeepAlive();
            connection = tcp;
            // A port of zero or less falls back to cPort.
            return tcp.Link(host, port <= 0 ? cPort : port, false);
        }

        /// <summary>
        /// 接続を切る
        /// </summary>
        public void UnLink()
        {
            onConsole?.Invoke("UnLink()");
            if (disposed)
                return;

            // Queued requests are cleared before the connection drops. The player is then reported
            // unavailable outside the lock.
            lock (linkLock)
            {
                ClearQueue();
                connection?.UnLink();
            }
            SetAvailable(false);
        }

        /// <summary>
        /// キューを排出する
        /// </summary>
        void ClearQueue()
        {
            // queued and refreshing are zeroed because discarded items never reach Send, which
            // would otherwise lower or release them. Any repeating hold is also stopped.
            onConsole?.Invoke("ClearQueue()");
            stopRepeat();
            queue.Clear();
            Interlocked.Exchange(ref queued, 0);
            Interlocked.Exchange(ref refreshing, 0);
        }

        public bool isConnected
        {
            get => connection != null && connection.isConnected;
        }

        /// <summary>
        /// Application.GetProperties is queued before refresh, so name and version are asked for
        /// ahead of the playback state.
        /// </summary>
        void OnConnected()
        {
            onConsole?.Invoke("OnConnected()");
            ResetRx();
            var parameters = new JObject
            {
                { "properties", new JArray("name", "version") }
            };
            request("Application.GetProperties", parameters, OnApplicationProperties);
            refresh();
        }

        /// <summary>
        /// Clearing pending and pulsing wakes a Send that is waiting for a reply that will never
        /// come. That Send then logs a timeout, since its request was not answered.
        /// </summary>
        void OnDisconnected()
        {
            onConsole?.Invoke("OnDisconnected()");
            lock (pendingLock)
            {
                pending = null;
                Monitor.PulseAll(pendingLock);
            }
            SetAvailable(false);
        }

        /// <summary>
        /// Goes through Enqueue instead of request, so the ping is sent even when enabled is false,
        /// and it has no result callback.
        /// </summary>
        void OnHeartbeat()
        {
            onConsole?.Invoke("OnHeartbeat()");
            Enqueue(new KodiRequest { Method = "JSONRPC.Ping" });
        }

        /// <summary>
        /// version becomes "major.minor", with missing parts read as 0; for example, major 19 and
        /// minor 4 give "19.4". If the reply has no version object, the previous value is kept and
        /// copied to the player again.
        /// </summary>
        void OnApplicationProperties(JToken result)
        {
            onConsole?.Invoke("OnApplicationProperties " + result?.ToString(Formatting.None));
            name = (string)result?["name"] ?? string.Empty;
            var ver = result?["version"];
            if (ver != null)
                version = string.Format("{0}.{1}", ((int?)ver["major"]).GetValueOrDefault(), ((int?)ver["minor"]).GetValueOrDefault());
            player.FirmwareVersion = version;
        }

        /// <summary>
        /// onUpdate fires only on a real change, so repeated messages do not flood the host.
        /// </summary>
        void SetAvailable(bool available)
        {
            onConsole?.Invoke($"SetAvailable({available})");
            if (player.isAvailable == available)
                return;

            player.isAvailable = available;
            onUpdate?.Invoke(player);
        }

        /// <summary>
        /// Splits the TCP byte stream into complete top-level JSON objects and keeps a partial
        /// object across calls. Characters outside an object are skipped until the next '{'. Braces
        /// inside strings, including strings with escaped quotes, do not change the depth. Messages
        /// are collected under syncLock and dispatched after the lock is released.
        /// </summary>
        void OnRx(byte[] data)
        {
            if (data == null || data.Length == 0 || disposed)
                return;

            var messages = new List<string>();
            lock (syncLock)
            {
                var chars = new char[rxDecoder.GetCharCount(data, 0, data.Length)];
                int count = rxDecoder.GetChars(data, 0, data.Length, chars, 0);
                for (int index = 0; index < count; index++)
                {
                    char ch = chars[index];
                    if (rxDepth == 0)
                    {
                        if (ch != '{')
                            continue;
                        rxBuffer.Clear();
                    }
                    rxBuffer.Append(ch);
                    if (rxInString)
                    {
                        if (rxEscaped)
                            rxEscaped = false;
                        else if (ch == '\\')
                            rxEscaped = true;
                        else if (ch == '"')
                            rxInString = false;
                    }
                    else if (ch == '"')
                        rxInString = true;
                    else if (ch == '{')
                        rxDepth++;
                    else if (ch == '}')
                    {
                        // When the depth returns to zero, the buffer holds one whole object. For
                        // example, {"a":"}"} yields one message, because its inner brace lies
                        // inside a string.
                        if (--rxDepth == 0)
                        {
                            messages.Add(rxBuffer.ToString());
                            rxBuffer.Clear();
                        }
                    }
                }

                // An object that never closes is discarded, along with the decoder state, and
                // parsing starts again at the next '{'.
                if (rxBuffer.Length > 1048576)
                {
                    onConsole?.Invoke(string.Format("Rx buffer exceeds {0} chars", 1048576));
                    ResetRxState();
                }
            }

            foreach (var message in messages)
                OnMessage(message);
        }

        void ResetRx()
        {
            lock (syncLock)
            {
                ResetRxState();
            }
        }

        void ResetRxState()
        {
            rxBuffer.Clear();
            rxDecoder.Reset();
            rxDepth = 0;
            rxInString = false;
            rxEscaped = false;
        }

        /// <summary>
        /// Any object that parses marks the player available. A message with a method and no id is
        /// a notification. A message without an id is reported only if it carries an error.
        /// Otherwise its id must equal the pending request's id.
        /// </summary>
        void OnMessage(string text)
        {
            onConsole?.Invoke("Rx <" + text + ">");
            try
            {
                var message = JObject.Parse(text);
                SetAvailable(true);

                string method = (string)message["method"];
                if (method != null && message["id"] == null)
                {
                    OnNotificationReceived(method, message["params"]);
                    return;
                }

                int? id = (int?)message["id"];
                if (!id.HasValue)
                {
                    var error = message["error"];
                    if (error != null)
                        onError?.Invoke(string.Format("Kodi error: {0} ({1})", (string)error["message"], (int?)error["code"]));
                    return;
                }

                KodiRequest item;
                // pending is matched and cleared under pendingLock together with the pulse, so the
                // waiting Send sees Answered set and goes on to the next request.
                lock (pendingLock)
                {
                    item = pending;
                    if (item == null || item.Id != id.Value)
                    {
                        onConsole?.Invoke($"Unexpected response id {id}");
                        return;
                    }
                    pending = null;
                    item.Answered = true;
                    Monitor.PulseAll(pendingLock);
                }

                // An error reply goes to onError and skips OnResult, so a refresh chain stops at
                // the step that failed.
                var failure = message["error"];
                if (failure != null)
                {
                    string reason = string.Format("{0} failed: {1} ({2})", item.Method, (string)failure["message"], (int?)failure["code"]);
                    onConsole?.Invoke("Error " + reason);
                    onError?.Invoke(reason);
                    return;
                }

                // Runs on the receiving thread after pending is released, so the callback may
                // enqueue follow-up requests.
                item.OnResult?.Invoke(message["result"]);
            }
            catch (Exception ex)
            {
                onException?.Invoke("OnMessage <" + text + ">", ex);
            }
        }

        /// <summary>
        /// Player and Playlist notifications trigger refresh, after the host's onNotification has
        /// seen them.
        /// </summary>
        void OnNotificationReceived(string method, JToken data)
        {
            onConsole?.Invoke("Notification " + method);
            onNotification?.Invoke(method, data);
            if (method.StartsWith("Player.", StringComparison.Ordinal) || method.StartsWith("Playlist.", StringComparison.Ordinal))
                refresh();
        }

        /// <summary>
        /// Only one refresh runs at a time. For example, two notifications in a row raise the
        /// counter to 1 and then 2, and the second one backs out. If enqueuing fails, the counter
        /// is released at once.
        /// </summary>
        public void refresh()
        {
            onConsole?.Invoke("refresh()");
            if (Interlocked.Increment(ref refreshing) > 1)
            {
                Interlocked.Decrement(ref refreshing);
                return;
            }
            if (!request("Player.GetActivePlayers", null, OnActivePlayers))
                Interlocked.Decrement(ref refreshing);
        }

        /// <summary>
        /// Only the first active player is used. With no active player, the player is applied with
        /// id -1, an empty type, and no speed or item. The guard is released here, and Send also
        /// releases it once the GetActivePlayers request finishes.
        /// </summary>
        void OnActivePlayers(JToken result)
        {
            onConsole?.Invoke("OnActivePlayers " + result?.ToString(Formatting.None));
            Interlocked.Exchange(ref refreshing, 0);

            var players = result as JArray;
            var first = players != null && players.Count > 0 ? players[0] : null;
            if (first == null)
            {
                if (player.apply(-1, string.Empty, null, null))
                    onUpdate?.Invoke(player);
                return;
            }

            int playerId = ((int?)first["playerid"]).GetValueOrDefault();
            string playerType = (string)first["type"] ?? string.Empty;
            var parameters = new JObject
            {
                { "playerid", playerId },
                { "properties", new JArray("title", "artist", "director", "album", "showtitle", "season", "episode", "duration") }
            };
            // Captures the player id and type so the next steps can pass them on.
            request("Player.GetItem", parameters, item => OnPlayerItem(playerId, playerType, item));
        }

        /// <summary>
        /// Gets the player's speed, then applies id, type, speed and the item to the player.
        /// </summary>
        void OnPlayerItem(int playerId, string playerType, JToken result)
        {
            onConsole?.Invoke("OnPlayerItem " + result?.ToString(Formatting.None));
            var parameters = new JObject
            {
                { "playerid", playerId },
                { "properties", new JArray("speed") }
            };
            request("Player.GetProperties", parameters, properties =>
            {
                // onUpdate fires only when apply returns true. The speed and the item are each
                // null when a reply lacks them.
                if (player.apply(playerId, playerType, (int?)properties?["speed"], result?["item"]))
                    onUpdate?.Invoke(player);
            });
        }

        /// <summary>
        /// Returns false without queuing when the object is disabled or disposed, or when method is
        /// empty. A true result means only that the request was queued, not that it was answered.
        /// </summary>
        public bool request(string method, JObject parameters = null, Action<JToken> onResult = null)
        {
            onConsole?.Invoke($"request({method}) enabled={enabled}");
            if (!enabled || disposed || string.IsNullOrEmpty(method))
                return false;

            return Enqueue(new KodiRequest { Method = method, Parameters = parameters, OnResult = onResult });
        }

        /// <summary>
        /// queued is raised before TryEnqueue so that Send cannot lower it first, and it is lowered
        /// again if the queue rejects the item.
        /// </summary>
        bool Enqueue(KodiRequest item)
        {
            onConsole?.Invoke("Enqueue " + item.Method);
            if (disposed)
                return false;

            Interlocked.Increment(ref queued);
            if (queue.TryEnqueue(item))
                return true;

            Interlocked.Decrement(ref queued);
            onConsole?.Invoke("Enqueue " + item.Method + " rejected");
            return false;
        }

        /// <summary>
        /// Sends Input.ExecuteAction with the given action name and no result callback.
        /// </summary>
        public bool action(string name)
        {
            onConsole?.Invoke("action " + name);
            var parameters = new JObject
            {
                { "action", name }
            };
            return request("Input.ExecuteAction", parameters, null);
        }

        /// <summary>
        /// A request dequeued while disconnected is dropped without calling OnResult. The counter
        /// is clamped at zero because ClearQueue may have zeroed it while items were still being
        /// dequeued.
        /// </summary>
        void Send(KodiRequest item)
        {
            onConsole?.Invoke("Send " + item.Method);
            if (Interlocked.Decrement(ref queued) < 0)
                Interlocked.Exchange(ref queued, 0);

            try
            {
                var tcp = connection;
                if (tcp == null || !tcp.isConnected)
                {
                    onConsole?.Invoke("Send " + item.Method + " not connected");
                    return;
                }

                var message = new JObject
                {
                    { "jsonrpc", "2.0" },
                    { "method", item.Method }
                };
                if (item.Parameters != null)
                    message["params"] = item.Parameters;

                // pending is set before TxSend, so even an immediate reply finds its request to
                // match against.
                lock (pendingLock)
                {
                    item.Id = ++lastId;
                    message["id"] = item.Id;
                    pending = item;
                }

                string json = message.ToString(Formatting.None);
                onConsole?.Invoke("Tx <" + json + ">");
                if (!tcp.TxSend(json))
                {
                    onConsole?.Invoke("Send " + item.Method + " failed");
                    lock (pendingLock)
                    {
                        pending = null;
                    }
                    return;
                }

                // Waits at most 3000 ms, and any pulse, such as one from a disconnect, ends the
                // wait early. A timed-out request is forgotten only if it is still pending; a late
                // reply to it is then logged as an unexpected id.
                lock (pendingLock)
                {
                    if (!item.Answered && !disposed)
                        Monitor.Wait(pendingLock, 3000);
                    if (!item.Answered)
                    {
                        onConsole?.Invoke($"{item.Method} no response within {3000} ms");
                        if (pending == item)
                            pending = null;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Send " + item.Method, ex);
            }
            finally
            {
                // Releases the refresh guard whatever happened, so a lost or unanswered
                // GetActivePlayers does not block later refreshes.
                if (item.Method == "Player.GetActivePlayers")
                    Interlocked.Exchange(ref refreshing, 0);
            }
        }

        /// <summary>
        /// With Low or a null step, the method only stops a running repeat. Any other function runs
        /// step once. High also starts a timer, created with interval argument 250, that reruns
        /// step until stopRepeat is called or the repeat limit is reached.
        /// </summary>
        public void hold(Action step, SOLNOTECCommandFunction function)
        {
            onConsole?.Invoke($"hold({function})");
            stopRepeat();
            if (function == SOLNOTECCommandFunction.Low || step == null)
                return;

            step();
            if (function != SOLNOTECCommandFunction.High)
                return;

            lock (syncLock)
            {
                repeatCount = 0;
                SOLNOTECTimer timer = null;
                // timer is assigned after construction and passed to RepeatTick, which compares it
                // with repeatTimer so that ticks from a replaced or stopped timer do nothing.
                timer = new SOLNOTECTimer(delegate { RepeatTick(step, timer); }, 250d, true, true);
                repeatTimer = timer;
            }
        }

        /// <summary>
        /// A tick is skipped, without being counted, while requests are still queued, so repeats
        /// cannot outrun the connection. After 40 counted ticks the timer is disposed. step itself
        /// runs outside syncLock.
        /// </summary>
        void RepeatTick(Action step, SOLNOTECTimer timer)
        {
            onConsole?.Invoke($"RepeatTick({repeatCount})");
            lock (syncLock)
            {
                if (repeatTimer == null || repeatTimer != timer)
                    return;
                if (Volatile.Read(ref queued) > 0)
                    return;
                if (++repeatCount > 40)
                {
                    repeatTimer.Dispose();
                    repeatTimer = null;
                    return;
                }
            }
            step();
        }

        /// <summary>
        /// Safe to call when no repeat is running; hold, ClearQueue and Dispose all call it.
        /// </summary>
        public void stopRepeat()
        {
            onConsole?.Invoke("stopRepeat()");

            lock (syncLock)
            {
                repeatTimer?.Dispose();
                repeatTimer = null;
            }
        }

        /// <summary>
        /// One queued JSON-RPC call. Send sets Id and OnMessage sets Answered, both under
        /// pendingLock, and OnResult receives the result token.
        /// </summary>
        sealed class KodiRequest
        {
            public int Id;
            public string Method;
            public JObject Parameters;
            public Action<JToken> OnResult;
            public bool Answered;
        }
    }
}
