/*
 * Presents one Kodi player as a video server device by filling in power, media routing, playback
 * and menu capabilities and binding their callbacks to private handlers. Each handler sends its
 * command through the shared SOLNOTECKodi object with action, request or hold. Playback state
 * comes back through apply, which takes a player id, speed and item JSON, derives a status and
 * content info, and updates playback only when their combined text differs from the last one.
 * currentPlayerId and lastState are guarded by stateLock because apply writes them while command
 * handlers read the player id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.BaseClass.EntityModel.AV;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Exposes a single Kodi player as a video server device with power, media routing, playback
    /// and menu capabilities. Every command goes out through the shared SOLNOTECKodi connection.
    /// </summary>
    public class KodiPlayer : SOLNOTECVideoServerDevice
    {
        public const string cOutput = "output"; // "nodes" index and default key for the Kodi output, as used in "connectors"
        public const string cSource = "source"; // Default key for the Kodi source, as used in "availableRoutes"

        /// <summary>
        /// Shared connection passed in by the constructor; every command below, and the repeat
        /// control used by press and hold, goes through it.
        /// </summary>
        private readonly SOLNOTECKodi kodiServer;
        private readonly object stateLock = new object();
        private int currentPlayerId = -1; // -1 means not playing
        /// <summary>
        /// Signature of the last applied status and content, compared by apply to skip unchanged
        /// updates; it starts empty and apply always builds a non-empty signature, so the first
        /// apply call that gets past parsing always reports a change.
        /// </summary>
        private string lastState = string.Empty;

        public KodiPlayer(SOLNOTECKodi kodi)
        {
            kodiServer = kodi;
            // The device starts with placeholder identity values and is marked unavailable; the
            // constructor itself never changes these.
            Number = 1;
            Name = "?";
            Manufacturer = "?";
            Model = "?";
            isAvailable = false;

            // Power is tracked only on this object: the power handlers change this state and may
            // stop playback, but never switch the Kodi host on or off.
            power.state = SOLNOTECDevicePowerState.Off;
            power.onOn = powerOn;
            power.onOff = powerOff;
            power.onToggle = powerToggle;

            setupMedia();

            setupPlayback();

            setupMenu();
        }

        /// <summary>
        /// These shortcuts read Capabilities on every access, so menu returns whatever object
        /// setupMenu last stored in Capabilities.menuButton.
        /// </summary>
        public SOLNOTECDevicePower power { get { return Capabilities.devicePower; } }
        public SOLNOTECMediaDevice media { get { return Capabilities.mediaDevice; } }
        public SOLNOTECMediaPlayback playback { get { return Capabilities.mediaPlayback; } }
        public SOLNOTECMenuButton menu { get { return Capabilities.menuButton; } }

        public SOLNOTECKodi kodi { get { return kodiServer; } }

        /// <summary>
        /// Taking the lock gives readers a value consistent with the one apply stores under the
        /// same lock.
        /// </summary>
        public int playerId { get { lock (stateLock) { return currentPlayerId; } } }

        private void setupMedia()
        {
            List<SOLNOTECMediaDeviceContentAttribute> attributes = new List<SOLNOTECMediaDeviceContentAttribute>
            {
                SOLNOTECMediaDeviceContentAttribute.Video,
                SOLNOTECMediaDeviceContentAttribute.Audio
            };

            // The nodes, the connector and the routes all use the keys cOutput ("output") and
            // cSource ("source"). The connector's Node and the route source lists refer to node
            // keys.
            media.hasNodeSubContainers = false;
            // No route switching is offered: one output is fed by one source, and the route to it
            // is marked permanently active.
            media.hasRoute = false;

            // *** Just one output, no subcontainers

            // For unspecified output use key "output"
            media.nodes[cOutput] = new SOLNOTECMediaDeviceNode() { Entity = null, Name = "?", ContentAttributes = attributes, SubContainerId = null };

            // For unspecified output use key "output"
            media.connectors[cOutput] = new SOLNOTECMediaDeviceConnector() { Name = "?", Node = cOutput, Group = null, SlotLabel = null, Type = SOLNOTECMediaDeviceConnectorType.Hdmi, ContentAttributes = attributes };

            // *** Just one input, no subcontainers

            // For unspecified input use key "source"
            media.nodes[cSource] = new SOLNOTECMediaDeviceNode() { Entity = null, Name = "?", ContentAttributes = attributes, SubContainerId = null };

            // For unspecified input use key "source"
            // In the below, Video=source and Audio=source
            media.availableRoutes[cOutput] = new SOLNOTECMediaDeviceAvailableRoute() { VideoSources = new List<string> { cSource }, AudioSources = new List<string> { cSource }, PermanentlyActive = true };

             // The active route is fixed to the only source for both video and audio, matching the
             // single available route.
             media.activeRoutes[cOutput] = new SOLNOTECMediaDeviceActiveRoute() { Video = cSource, Audio = cSource };
        }

        private void setupPlayback()
        {
            // Only content info is advertised; every optional feature flag below is turned off,
            // and just the ten transport callbacks are wired.
            SOLNOTECMediaPlayback target = playback;

            // Until the first apply call, playback reports Stop with an empty content info object.
            target.status = SOLNOTECMediaPlaybackPlaybackStatus.Stop;
            target.contentInfo = new SOLNOTECMediaPlaybackContentInfo();

            target.hasContentInfo = true;
            target.hasChapterPosition = false;
            target.hasPosition = false;
            target.hasRepeatMode = false;
            target.hasShuffleMode = false;
            target.hasEject = false;
            target.hasFavorite = false;
            target.hasFirst = false;
            target.hasLast = false;
            target.hasLive = false;
            target.hasNextDisc = false;
            target.hasPreviousDisc = false;
            target.hasRecord = false;
            target.hasRepeat = false;
            target.hasReplay = false;
            target.hasSelectItem = false;
            target.hasSetRepeatMode = false;
            target.hasSetShuffleMode = false;
            target.hasShuffle = false;
            target.hasSpeedSlow = false;
            target.hasUserFeedbackNegative = false;
            target.hasUserFeedbackPositive = false;

            target.onPlay = playPressed;
            target.onPause = pausePressed;
            target.onTogglePlayPause = togglePlayPausePressed;
            target.onStop = stopPressed;
            target.onNext = nextPressed;
            target.onPrevious = previousPressed;
            target.onForwardSkip = forwardSkipPressed;
            target.onReverseSkip = reverseSkipPressed;
            target.onForwardScan = forwardScanPressed;
            target.onReverseScan = reverseScanPressed;
        }

        private void setupMenu()
        {
            // The menu capability object is replaced here, so the handlers must be wired after
            // this line; menu reads Capabilities.menuButton and would otherwise return the old
            // object.
            Capabilities.menuButton = new SOLNOTECMenuButton { hasClear = false, hasExit = false, hasPopupMenu = false, hasSearch = false, hasTopMenu = false };

            SOLNOTECMenuButton target = menu;

            target.onUp = upPressed;
            target.onDown = downPressed;
            target.onLeft = leftPressed;
            target.onRight = rightPressed;
            target.onPageUp = pageUpPressed;
            target.onPageDown = pageDownPressed;
            target.onSelect = selectPressed;
            target.onBack = backPressed;
            target.onHome = homePressed;
            target.onMenu = menuPressed;
            target.onInfo = infoPressed;
            target.onOptions = optionsPressed;
            target.onSettings = settingsPressed;
        }

        /// <summary>
        /// Common path for single-shot buttons: it logs, ends any repeat running on the shared
        /// connection, then runs the handler.
        /// </summary>
        private void press(SOLNOTECCommandFunction function, Action handler)
        {
            onConsole?.Invoke($"KodiPlayer.press: function={function}");

            // stopRepeat runs for every function value, so a Low call still ends a repeat started
            // by a held navigation key, even though it sends no command.
            kodiServer.stopRepeat();

            // Low sends nothing; any other function value runs the handler once.
            if (function != SOLNOTECCommandFunction.Low)
                handler();
        }

        /// <summary>
        /// Sends a JSON-RPC method with no parameters, such as Input.Up.
        /// </summary>
        private void input(string method)
        {
            onConsole?.Invoke("KodiPlayer.input: action=" + method);
            kodiServer.request(method);
        }

        private void playPause(bool play)
        {
            // The id is read once so the check and the request below use the same value even if
            // apply changes it meanwhile.
            int player = playerId;

            onConsole?.Invoke($"KodiPlayer.playPause: on={play}, player={player}");

            // A negative id means no active player: play then falls back to the plain play action,
            // and pause does nothing.
            if (player < 0)
            {
                // With player 1 active, pause sends Player.PlayPause with
                // {"playerid":1,"play":false}; the explicit flag sets the state instead of
                // toggling it.
                if (play)
                    kodiServer.action("play");
            }
            else
                kodiServer.request("Player.PlayPause", new JObject { { "playerid", player }, { "play", play } });
        }

        private void setPower(bool on)
        {
            onConsole?.Invoke($"KodiPlayer.setPower: on={on}");

            power.state = on ? SOLNOTECDevicePowerState.On : SOLNOTECDevicePowerState.Off;

            // Turning off stops an active player; turning on sends nothing to Kodi.
            if (!on)
            {
                if (playerId >= 0)
                    kodiServer.action("stop");
            }

            // Listeners are notified on both on and off, even when the state did not change.
            kodiServer.onUpdate?.Invoke(this);
        }

        /// <summary>
        /// Maps a player report to playback status and content info and returns true only when
        /// something visible changed; type is only logged. Example: id 1 with speed 1 gives Play,
        /// speed 0 or null gives Pause, speed 2 gives Forward, speed -2 gives Reverse, and any
        /// negative id gives Stop with empty content info whatever the speed.
        /// </summary>
        public bool apply(int id, string type, int? speed, JToken item)
        {
            onConsole?.Invoke($"KodiPlayer.apply: player={id}, type={type}, speed={speed}");

            try
            {
                SOLNOTECMediaPlaybackContentInfo contentInfo;
                SOLNOTECMediaPlaybackPlaybackStatus status = SOLNOTECMediaPlaybackPlaybackStatus.Stop;

                if (id >= 0)
                {
                    // A null speed counts as 0, so an active player with no speed reported shows
                    // as paused.
                    switch (speed ?? 0)
                    {
                        case 1: status = SOLNOTECMediaPlaybackPlaybackStatus.Play; break;
                        case 0: status = SOLNOTECMediaPlaybackPlaybackStatus.Pause; break;
                        // Speed is not null here, because null was mapped to case 0; any value
                        // above 1 is forward scanning and any negative value is reverse.
                        default: status = (speed > 1) ? SOLNOTECMediaPlaybackPlaybackStatus.Forward : SOLNOTECMediaPlaybackPlaybackStatus.Reverse; break;
                    }
                }

                // With no active player the item is ignored, so stale metadata is cleared.
                contentInfo = parseContentInfo(id < 0 ? null : item);

                // Example signature: "Play;Title;Artist;Album;" for an item with no description.
                string state = $"{status};{contentInfo.Title};{contentInfo.Artist};{contentInfo.Album};{contentInfo.Description}";

                lock (stateLock)
                {
                    // The id is stored even when the signature is unchanged, so playerId always
                    // follows the latest report.
                    currentPlayerId = id;

                    if (state == lastState)
                        return false;

                    lastState = state;
                }

                // Playback is written outside the lock; only the id and signature are protected by
                // it.
                playback.status = status;
                playback.contentInfo = contentInfo;

                return true;
            }
            catch (Exception e)
            {
                // Any exception, for example from reading the item fields, is reported and counts
                // as no change; if it happens before the lock, the stored id and signature stay as
                // they were.
                onException?.Invoke("KodiPlayer.apply", e);

                return false;
            }
        }

        /// <summary>
        /// Builds display text from a Kodi item, falling back between fields: label when there is
        /// no title, director when no artist is found, and show title in place of album for
        /// episodes.
        /// </summary>
        private static SOLNOTECMediaPlaybackContentInfo parseContentInfo(JToken item)
        {
            SOLNOTECMediaPlaybackContentInfo info = new SOLNOTECMediaPlaybackContentInfo();

            // Without an item the content info is left as newly built, which is how a stopped
            // player is shown.
            if (item == null)
                return info;

            string title = text(item["title"]);
            info.Title = title != string.Empty ? title : text(item["label"]);

            // Only a non-empty artist list is used; the names are joined with ", " and blanks are
            // dropped by text.
            if (item["artist"] is JArray artists && artists.Count > 0) //   list
                info.Artist = text(artists);

            if (info.Artist == string.Empty)
                info.Artist = text(item["director"]);

            info.Album = text(item["album"]);
            string showTitle = text(item["showtitle"]);
            // Missing episode and season become -1 and a missing duration becomes 0, which turns
            // off the descriptions below.
            int episode = item["episode"]  ?.ToObject<int?>() ?? -1;
            int season = item["season"]  ?.ToObject<int?>() ?? -1;
            int duration = item["duration"]?.ToObject<int?>() ?? 0;

            // For an episode the show title replaces the album, and season 2, episode 5 gives "S2
            // E5"; without a show title, a positive duration with an empty artist gives a text
            // such as "From 180 sec" instead.
            if (showTitle != string.Empty)
            {
                info.Album = showTitle;

                if (episode >= 0 && season >= 0)
                    info.Description = $"S{season} E{episode}"; // e.g. "S21 E3", "S1 E3"
            }
            else if (duration > 0 && info.Artist == string.Empty)
                info.Description = $"From {duration} sec"; //   e.g. "From 180 sec"

            return info;
        }

        private static string text(JToken token)
        {
            // Missing tokens and JSON null give an empty string. Text values are trimmed, so
            // whitespace-only counts as empty. A list, such as Kodi's director, is joined.
            if (token is JArray list)
                return string.Join(", ", list.Select(text).Where(name => name != string.Empty));

            // The null-coalescing guards against the string cast returning null; other token
            // values are converted to text before trimming.
            return token != null && token.Type != JTokenType.Null ? (((string)token) ?? string.Empty).Trim() : string.Empty;
        }

        private void powerOn()
        {
            setPower(true);
        }

        private void powerOff()
        {
            setPower(false);
        }

        private void powerToggle()
        {
            // Any state other than On, including Off, makes the toggle switch on.
            setPower(power.state != SOLNOTECDevicePowerState.On);
        }

        private void playPressed(SOLNOTECCommandFunction function)
        {
            press(function, play);
        }

        private void play()
        {
            playPause(true);
        }

        private void pausePressed(SOLNOTECCommandFunction function)
        {
            press(function, pause);
        }

        private void pause()
        {
            playPause(false);
        }

        private void togglePlayPausePressed(SOLNOTECCommandFunction function)
        {
            press(function, togglePlayPause);
        }

        private void togglePlayPause()
        {
            kodiServer.action("playpause");
        }

        private void stopPressed(SOLNOTECCommandFunction function)
        {
            press(function, stop);
        }

        private void stop()
        {
            kodiServer.action("stop");
        }

        private void nextPressed(SOLNOTECCommandFunction function)
        {
            press(function, next);
        }

        private void next()
        {
            kodiServer.action("skipnext");
        }

        private void previousPressed(SOLNOTECCommandFunction function)
        {
            press(function, previous);
        }

        private void previous()
        {
            kodiServer.action("skipprevious");
        }

        private void forwardSkipPressed(SOLNOTECCommandFunction function)
        {
            press(function, forwardSkip);
        }

        private void forwardSkip()
        {
            kodiServer.action("stepforward");
        }

        private void reverseSkipPressed(SOLNOTECCommandFunction function)
        {
            press(function, reverseSkip);
        }

        private void reverseSkip()
        {
            kodiServer.action("stepback");
        }

        private void forwardScanPressed(SOLNOTECCommandFunction function)
        {
            press(function, forwardScan);
        }

        private void forwardScan()
        {
            kodiServer.action("fastforward");
        }

        private void reverseScanPressed(SOLNOTECCommandFunction function)
        {
            press(function, reverseScan);
        }

        private void reverseScan()
        {
            kodiServer.action("rewind");
        }

        /// <summary>
        /// Navigation keys go through hold with the function value rather than through press, so
        /// the shared connection controls how they repeat; press-based buttons end such a repeat.
        /// </summary>
        private void upPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(up, function);
        }

        private void up()
        {
            input("Input.Up");
        }

        private void downPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(down, function);
        }

        private void down()
        {
            input("Input.Down");
        }

        private void leftPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(left, function);
        }

        private void left()
        {
            input("Input.Left");
        }

        private void rightPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(right, function);
        }

        private void right()
        {
            input("Input.Right");
        }

        private void pageUpPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(pageUp, function);
        }

        /// <summary>
        /// Page moves use Kodi actions, not Input methods like the arrow keys.
        /// </summary>
        private void pageUp()
        {
            kodiServer.action("pageup");
        }

        private void pageDownPressed(SOLNOTECCommandFunction function)
        {
            kodiServer.hold(pageDown, function);
        }

        private void pageDown()
        {
            kodiServer.action("pagedown");
        }

        private void selectPressed(SOLNOTECCommandFunction function)
        {
            press(function, select);
        }

        private void select()
        {
            input("Input.Select");
        }

        private void backPressed(SOLNOTECCommandFunction function)
        {
            press(function, back);
        }

        private void back()
        {
            input("Input.Back");
        }

        private void homePressed(SOLNOTECCommandFunction function)
        {
            press(function, home);
        }

        private void home()
        {
            input("Input.Home");
        }

        private void menuPressed(SOLNOTECCommandFunction function)
        {
            press(function, contextMenu);
        }

        private void contextMenu()
        {
            input("Input.ContextMenu");
        }

        private void infoPressed(SOLNOTECCommandFunction function)
        {
            press(function, info);
        }

        private void info()
        {
            input("Input.Info");
        }

        private void optionsPressed(SOLNOTECCommandFunction function)
        {
            press(function, options);
        }

        private void options()
        {
            input("Input.Info");
        }

        private void settingsPressed(SOLNOTECCommandFunction function)
        {
            press(function, settings);
        }

        /// <summary>
        /// Opens Kodi's system information window through GUI.ActivateWindow.
        /// </summary>
        private void settings()
        {
            kodiServer.request("GUI.ActivateWindow", new JObject { { "window", "systeminfo" } });
        }
    }
}
