/*
 * Reads commands from standard input and turns them into calls on a SOLNOTECKodi player. It prints
 * the player's state each time the library reports an add or an update. The arguments give the
 * host and port, and the debug switch sends the library's console output to its log only while the
 * switch is on. A typed line is checked against quit, power, link and unlink, mode and then the
 * press table, in that order, and any other non-empty line prints usage. Once input ends, the Kodi
 * object is disposed first and then the switch.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;

namespace KodiExample
{
    /// <summary>
    /// Does the control-system program's part: creates the library's classes, joins them, and
    /// turns typed lines into the presses a touch panel would send.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// An empty implementation, needed only because the mode interlock's constructor takes an
        /// ICPLLCOwner.
        /// </summary>
        class Owner : ICPLLCOwner { }

        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            // If the second argument is not a number, int.Parse throws before anything connects.
            int port = args.Length > 1 ? int.Parse(args[1]) : SOLNOTECKodi.cPort;

            var kodi = new SOLNOTECKodi();
            var trace = new SOLNOTECDebugSwitch(typeof(SOLNOTECKodi).Assembly, "Kodi", false);
            // The cast gives the conditional a delegate type, because null on its own has none.
            // Turning the switch off passes null to setConsole.
            trace.onChanged = on => kodi.setConsole(on ? (Action<string>)trace.Log : null);
            trace.Start();

            Console.WriteLine("Program version: " + SOLNOTECHomeVersion.version());

            kodi.onAdd = device => show("add", kodi);
            kodi.onUpdate = device => show("update", kodi);
            kodi.onError = error => Console.WriteLine("error: " + error);
            kodi.Link(host, port);

            var modes = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice { Name = "Modes" }, "mode");
            var player = kodi.player;
            // Each handler is read from the player once, here, so a handler assigned to the player
            // later would not be reached through this table. The keys are lowercase and the lookup
            // is case-sensitive, which is why the command word is lowered below.
            var presses = new Dictionary<string, Action<SOLNOTECCommandFunction>>
            {
                { "play", player.playback.onPlay }, { "pause", player.playback.onPause },
                { "playpause", player.playback.onTogglePlayPause }, { "stop", player.playback.onStop },
                { "next", player.playback.onNext }, { "previous", player.playback.onPrevious },
                { "skipforward", player.playback.onForwardSkip }, { "skipreverse", player.playback.onReverseSkip },
                { "scanforward", player.playback.onForwardScan }, { "scanreverse", player.playback.onReverseScan },
                { "up", player.menu.onUp }, { "down", player.menu.onDown }, { "left", player.menu.onLeft },
                { "right", player.menu.onRight }, { "pageup", player.menu.onPageUp }, { "pagedown", player.menu.onPageDown },
                { "select", player.menu.onSelect }, { "back", player.menu.onBack }, { "home", player.menu.onHome },
                { "menu", player.menu.onMenu }, { "info", player.menu.onInfo }, { "options", player.menu.onOptions },
                { "settings", player.menu.onSettings }
            };

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces collapse, so "  play   high " gives the words play and high. Any
                // words after the second are ignored.
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
                // The argument keeps its case, so "power ON" matches no branch and prints usage,
                // and "play HIGH" sends a Pulse.
                string argument = words.Length > 1 ? words[1] : string.Empty;

                // Typing quit and reaching the end of input (ReadLine returns null) both leave the
                // loop the same way.
                if (command == "quit")
                    break;
                else if (command == "power" && argument == "on")
                    player.power.onOn();
                else if (command == "power" && argument == "off")
                    player.power.onOff();
                else if (command == "power" && argument == "toggle")
                    player.power.onToggle();
                else if (command == "link")
                    kodi.Link(host, port);
                else if (command == "unlink")
                    kodi.UnLink();
                else if (command == "mode" && argument != string.Empty)
                {
                    // A bare "mode" with no name skips this branch and falls through to usage.
                    modes.setMode(argument);
                    Console.WriteLine("mode: " + modes.Current);
                }
                else if (presses.TryGetValue(command, out var press))
                    press(argument == "high" ? SOLNOTECCommandFunction.High : argument == "low" ? SOLNOTECCommandFunction.Low : SOLNOTECCommandFunction.Pulse);
                else if (command != string.Empty)
                    Console.WriteLine("usage: power on|off|toggle, <" + string.Join("|", presses.Keys) + "> [high|low], link, unlink, mode <name>, quit");
            }

            kodi.Dispose();
            trace.Dispose();
            return 0;
        }

        /// <summary>
        /// Reads kodi.player afresh on every call, and puts the content fields in quotes so an
        /// empty field shows as "".
        /// </summary>
        static void show(string what, SOLNOTECKodi kodi)
        {
            KodiPlayer player = kodi.player;
            var info = player.playback.contentInfo;
            Console.WriteLine($"{what}: available={player.isAvailable} {kodi.name} {player.FirmwareVersion} power={player.power.state} {player.playback.status} \"{info.Title}\" \"{info.Artist}\" \"{info.Album}\" \"{info.Description}\"");
        }
    }
}
