/*
 * Finds the version of the running control system program by sending the console command
 * progComments:1 and matching a "Simpl+ v" or "S+ v" version pattern in the reply. A found version
 * is cached for good; until then, each public call retries the command, throttled once three
 * attempts have failed. All state is static and read or written under syncLock.
 */
using System;
using Crestron.SimplSharp;
using System.Text.RegularExpressions;

namespace SOLNOTEC.License
{
    public static class SOLNOTECHomeVersion
    {
        public static Action<string> onConsole;
        public static Action<string, Exception> onException;

        private static readonly object syncLock = new object();
        private static string versionText = string.Empty;
        private static int versionMajor = 0;
        private static int versionMinor = 0;
        private static int attempts = 0;
        /// <summary>
        /// TickCount of the last attempt, used by load to throttle retries.
        /// </summary>
        private static int lastAttempt = 0;

        public static string version()
        {
            onConsole?.Invoke("SOLNOTECHomeVersion.version");

            lock (syncLock)
            {
                load();

                return versionText;
            }
        }

        public static bool atLeast(int major, int minor, bool unknown = false)
        {
            onConsole?.Invoke($"SOLNOTECHomeVersion.atLeast: {major}.{minor}");

            lock (syncLock)
            {
                load();

                // While no version has been found, the caller's default answer is returned.
                if (versionText == string.Empty)
                    return unknown;

                // Example: with version 2.5, atLeast(2, 3) is true, atLeast(2, 6) is false, and
                // atLeast(1, 9) is true.
                return (versionMajor > major) || ((versionMajor == major) && (versionMinor >= minor));
            }
        }

        private static void load()
        {
            if (versionText != string.Empty)
                return;

            // After three failures, a new attempt is made only once at least 60000 ms of TickCount
            // have passed since the previous one; each new attempt restarts that wait.
            if (attempts >= 3 && Environment.TickCount - lastAttempt < 60000) // Need to wait more than 60 sec from "attempts" reached 3
                return;

            attempts++;
            lastAttempt = Environment.TickCount;

            onConsole?.Invoke($"SOLNOTECHomeVersion.load: [re]trying #{attempts:D}");

            try
            {
                string response = string.Empty;
                bool gotIt = CrestronConsole.SendControlSystemCommand("progComments:1", ref response);

                Match found = match(response ?? string.Empty); // Prevent a null from crashing Regex

                onConsole?.Invoke($"SOLNOTECHomeVersion.load: gotit={gotIt}, matched={found.Success}");

                // An unmatched reply leaves the version empty, so a later call tries again.
                if (!found.Success)
                    return;

                // Group 2 is the major number, group 3 the minor number, and group 1 the whole
                // text, so "Simpl+ v2:5" gives major 2, minor 5 and text "2:5".
                versionMajor = int.Parse(found.Groups[2].Value);
                versionMinor = int.Parse(found.Groups[3].Value);
                versionText = found.Groups[1].Value;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHomeVersion.load", e);
            }
        }

        private static Match match(string comments)
        {
            onConsole?.Invoke("SOLNOTECHomeVersion.match");

            Match found = Match.Empty;

            foreach (string prefix in new[] { "Simpl+", "S+" })
            {
                // Matches the prefix, one or more spaces, "v", optional spaces, then digits, "."
                // or ":", and digits; "Simpl+" is tried before "S+".
                found = Regex.Match(comments ?? string.Empty, Regex.Escape(prefix) + @"[ ]+v[ ]*(([0-9]+)[.:]([0-9]+))");
                if (found.Success)
                    break;
            }

            return found;
        }
    }
}
