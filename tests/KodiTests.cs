/*
 * Drives the library against a live Kodi JSON-RPC server and checks what comes back through the
 * callbacks and the player model. xUnit builds a fresh instance, and so a fresh SOLNOTECKodi, for
 * every test and disposes it afterward. Every test drives that one server's shared playback and
 * window state, so the assembly attribute runs the tests one at a time. Two tests place a local
 * listener in front: one relays to the real server and then cuts the link, and the other writes
 * raw bytes itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel.AV;
using SOLNOTEC.Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// Runs against the Kodi that test.sh starts on 127.0.0.1:9090.
    /// </summary>
    public class KodiTests : IDisposable
    {
        readonly SOLNOTECKodi kodi = new SOLNOTECKodi();
        readonly List<string> errors = new List<string>();
        readonly List<string> sent = new List<string>();
        int added;
        int updated;

        public KodiTests()
        {
            // Interlocked is used because these callbacks fire on the library's threads while the
            // test thread reads the counts.
            kodi.onAdd = device => Interlocked.Increment(ref added);
            kodi.onUpdate = device => Interlocked.Increment(ref updated);
            kodi.onError = error => { lock (errors) errors.Add(error); };
            // Keeps only the console lines that start with "Tx <", which are the requests as sent
            // and which sentCount searches.
            kodi.setConsole(line => { if (line.StartsWith("Tx <")) lock (sent) sent.Add(line); });
        }

        SOLNOTECMediaPlayback playback => kodi.player.playback;

        public void Dispose()
        {
            kodi.Dispose();
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or the time runs out, then asserts it once
        /// more, so a timeout fails the test instead of returning quietly.
        /// </summary>
        internal static void waitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        void link(int port = SOLNOTECKodi.cPort)
        {
            Assert.True(kodi.Link("127.0.0.1", port));
            // A true result only means the link has started. The wait makes sure the player is
            // available and the version has been read.
            waitFor(() => kodi.player.isAvailable && kodi.version != string.Empty);
        }

        int sentCount(string method)
        {
            // Matches the quoted name anywhere in the line, so "pagedown" also counts a line whose
            // params contain that string.
            lock (sent)
                return sent.Count(line => line.Contains("\"" + method + "\""));
        }

        void playTone()
        {
            string file = Path.Combine(Path.GetTempPath(), "tone.wav");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // 8000 samples a second × 2 bytes × 60 s gives 960000 data bytes.
                int bytes = 8000 * 2 * 60; // 60 s of 8 kHz 16-bit mono silence
                // A 44-byte PCM WAV header. The RIFF size is 36 plus the data size, followed by a
                // 16-byte fmt chunk with format 1, one channel, 8000 Hz, 16000 bytes a second,
                // 2-byte blocks and 16 bits.
                writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + bytes); writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(bytes); writer.Write(new byte[bytes]);
            }
            kodi.request("Player.Open", new JObject { { "item", new JObject { { "file", file } } } });
            // Opening a file is asynchronous, so the test waits for the status the library
            // reports.
            waitFor(() => playback.status == SOLNOTECMediaPlaybackPlaybackStatus.Play);
        }

        void expect(SOLNOTECMediaPlaybackPlaybackStatus status, Action<SOLNOTECCommandFunction> press)
        {
            press(SOLNOTECCommandFunction.Pulse);
            waitFor(() => playback.status == status);
        }

        [Fact]
        public void LinkAnnouncesThePlayerOnceAndReadsKodisVersion()
        {
            // Link(" ") fails, yet onAdd has already fired once. The later real link does not fire
            // it again, although it does raise updates.
            bool invalid = false;
            kodi.onInvalidAddress = () => invalid = true;

            Assert.False(kodi.Link(" "));
            Assert.Equal(1, added);
            link();
            Assert.Equal("Kodi", kodi.name);
            // The version has the form digits.digits and is also copied to the player's
            // FirmwareVersion.
            Assert.Matches(new Regex(@"^[0-9]+\.[0-9]+$"), kodi.version);
            Assert.Equal(kodi.version, kodi.player.FirmwareVersion);
            Assert.Equal(1, added);
            Assert.True(updated > 0);

            kodi.UnLink();
            Assert.False(kodi.player.isAvailable);
            // A host name is rejected because only IP addresses are accepted, which is what sets
            // the invalid flag.
            Assert.False(kodi.Link("not.an.address"));
            Assert.True(invalid);
        }

        [Fact]
        public void PlayingAFileShowsItsStatusAndContentAndTransportDrivesIt()
        {
            bool pinged = false;
            link();
            playTone();
            waitFor(() => playback.contentInfo.Title == "tone.wav" && playback.contentInfo.Description == "From 60 sec");

            // Scans are separate states: a reverse scan from Forward returns to Play, a second
            // reverse scan gives Reverse, and Play ends the scan.
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Pause, playback.onPause);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Play, playback.onPlay);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Pause, playback.onTogglePlayPause);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Play, playback.onTogglePlayPause);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Forward, playback.onForwardScan);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Play, playback.onReverseScan);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Reverse, playback.onReverseScan);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Play, playback.onPlay);
            // These presses are sent without waiting on status. They only have to produce no
            // error.
            playback.onForwardSkip(SOLNOTECCommandFunction.Pulse);
            playback.onReverseSkip(SOLNOTECCommandFunction.Pulse);
            playback.onPrevious(SOLNOTECCommandFunction.Pulse);
            // A Low stop goes out before the Pulse stop whose result the wait checks.
            playback.onStop(SOLNOTECCommandFunction.Low);
            expect(SOLNOTECMediaPlaybackPlaybackStatus.Stop, playback.onStop);
            // Stopping also clears the title.
            Assert.Equal(string.Empty, playback.contentInfo.Title);
            playback.onNext(SOLNOTECCommandFunction.Pulse);
            // The ping is the last request sent, and waiting for its reply gives the replies to
            // the earlier presses time to arrive before errors is checked.
            kodi.request("JSONRPC.Ping", null, result => pinged = true);
            waitFor(() => pinged);
            Assert.Empty(errors);
        }

        [Fact]
        public void PowerOffStopsThePlayer()
        {
            link();
            int before = updated;
            // The asserts right after onOn show that it changes the state and raises an update
            // before returning. The stop after onOff, by contrast, has to be waited for.
            kodi.player.power.onOn();
            Assert.Equal(SOLNOTECDevicePowerState.On, kodi.player.power.state);
            Assert.True(updated > before);

            playTone();
            kodi.player.power.onOff();
            Assert.Equal(SOLNOTECDevicePowerState.Off, kodi.player.power.state);
            waitFor(() => playback.status == SOLNOTECMediaPlaybackPlaybackStatus.Stop);

            kodi.player.power.onToggle();
            Assert.Equal(SOLNOTECDevicePowerState.On, kodi.player.power.state);
            kodi.player.power.onToggle();
            Assert.Equal(SOLNOTECDevicePowerState.Off, kodi.player.power.state);
            Assert.Empty(errors);
        }

        [Fact]
        public void HeldDirectionRepeatsUntilReleasedAndAtMostFortyTimes()
        {
            link();
            kodi.player.menu.onDown(SOLNOTECCommandFunction.High);
            // High keeps sending Input.Down until Low arrives. After Low, 300 ms lets any last
            // send through, and then the count must stay the same for 700 ms.
            waitFor(() => sentCount("Input.Down") >= 3);
            kodi.player.menu.onDown(SOLNOTECCommandFunction.Low);
            Thread.Sleep(300);
            int held = sentCount("Input.Down");
            Thread.Sleep(700);
            Assert.Equal(held, sentCount("Input.Down"));

            kodi.player.menu.onPageDown(SOLNOTECCommandFunction.Pulse);
            waitFor(() => sentCount("pagedown") == 1);

            kodi.player.menu.onUp(SOLNOTECCommandFunction.High);
            // Up is held and never released, yet the count must reach 41 and still be 41 600 ms
            // later.
            waitFor(() => sentCount("Input.Up") == 41, 30000);
            Thread.Sleep(600);
            Assert.Equal(41, sentCount("Input.Up"));
            Assert.Empty(errors);
        }

        [Fact]
        public void MenuKeysReachKodiAndSettingsOpensSystemInfo()
        {
            link();
            var menu = kodi.player.menu;
            // These presses are sent back to back with no waits, and only errors is checked at the
            // end.
            foreach (var press in new[] { menu.onHome, menu.onMenu, menu.onBack, menu.onInfo, menu.onBack, menu.onOptions, menu.onBack })
                press(SOLNOTECCommandFunction.Pulse);

            // Kodi drops a window change while its busy dialog shows, so settings is pressed again.
            int window = 0;
            // Each round presses settings, asks the server for its current window and sleeps 500
            // ms. It repeats until the window id is 10007 or 30 s have passed.
            waitFor(() =>
            {
                menu.onSettings(SOLNOTECCommandFunction.Pulse);
                kodi.request("GUI.GetProperties", new JObject { { "properties", new JArray("currentwindow") } }, result => window = (int)result["currentwindow"]["id"]);
                Thread.Sleep(500);
                return window == 10007;
            }, 30000);
            menu.onSelect(SOLNOTECCommandFunction.Pulse);
            menu.onHome(SOLNOTECCommandFunction.Pulse);
            Assert.Empty(errors);
        }

        [Fact]
        public void RoutingFeedsTheHdmiOutputFromTheSource()
        {
            // No link is needed, because the topology is filled before any connection: an HDMI
            // connector "output" fed permanently from the node "source".
            var media = kodi.player.media;
            Assert.Equal(SOLNOTECMediaDeviceConnectorType.Hdmi, media.connectors["output"].Type);
            Assert.Equal("output", media.connectors["output"].Node);
            Assert.True(media.nodes.ContainsKey("source"));
            Assert.Equal(new[] { "source" }, media.availableRoutes["output"].VideoSources);
            Assert.True(media.availableRoutes["output"].PermanentlyActive);
            Assert.Equal("source", media.activeRoutes["output"].Audio);
        }

        [Fact]
        public void ErrorsReachOnErrorAndThePlayerFollowsADroppedLink()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var links = new List<TcpClient>();
            // A relay that pairs every accepted connection with a new connection to the real
            // server and copies bytes both ways. Closing the pairs drops the library's link while
            // the server keeps running.
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var server = new TcpClient("127.0.0.1", SOLNOTECKodi.cPort);
                    lock (links)
                        links.AddRange(new[] { client, server });
                    _ = client.GetStream().CopyToAsync(server.GetStream());
                    _ = server.GetStream().CopyToAsync(client.GetStream());
                }
            });

            link(((IPEndPoint)listener.LocalEndpoint).Port);
            // An unknown method comes back as a single onError message that names the method and
            // gives the server's error text.
            kodi.request("Nope.Nothing");
            waitFor(() => errors.Count == 1);
            Assert.Contains("Nope.Nothing failed: Method not found.", errors[0]);

            lock (links)
                links.ForEach(link => link.Close());
            // The player becomes unavailable when the link drops, then available again once the
            // library reconnects through the relay, which is still listening.
            waitFor(() => !kodi.player.isAvailable);
            waitFor(() => kodi.player.isAvailable);
            listener.Stop();
        }

        [Fact]
        public void MessagesSplitAcrossReadsAreFramedWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var notified = new List<string>();
            kodi.onNotification = (method, data) => { lock (notified) notified.Add(method + " " + (string)data["text"]); };

            Assert.True(kodi.Link("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            using (var client = listener.AcceptTcpClient())
            {
                // One stream holding leading junk, a string that contains braces and an escaped
                // quote, and a second object that has no jsonrpc field.
                byte[] message = Encoding.UTF8.GetBytes("junk{\"jsonrpc\":\"2.0\",\"method\":\"Other.OnTest\",\"params\":{\"text\":\"a}\\\"{é\"}}{\"method\":\"Other.OnNext\",\"params\":{\"text\":\"\"}}");
                int split = Array.IndexOf(message, (byte)0xC3) + 1; // inside the two bytes of é
                // The first write ends between the two bytes of é, and the pause lets it arrive as
                // a read of its own, so framing and UTF-8 decoding have to wait for the rest.
                client.GetStream().Write(message, 0, split);
                Thread.Sleep(200);
                client.GetStream().Write(message, split, message.Length - split);
                waitFor(() => notified.Count == 2);
                Assert.True(kodi.player.isAvailable);
            }
            // Both notifications arrive whole and in order, the junk is skipped, and the empty
            // text stays empty.
            Assert.Equal(new[] { "Other.OnTest a}\"{é", "Other.OnNext " }, notified);
            listener.Stop();
        }
    }
}
