// Stand-in for Crestron's SIMPL# library (Crestron.SimplSharp.CrestronConsole): only the members
// this library calls. The control system's program comments are read from a file on this machine.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        /// <summary>
        /// The folder that stands in for the control system's file system: \user\ and the program
        /// comments files live below it (/tmp/crestron on Linux).
        /// </summary>
        public static readonly string root = Path.Combine(Path.GetTempPath(), "crestron");

        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Answers "progComments:N" with the text of progComments&lt;N&gt;.txt under root, read at
        /// each call. Any other command, or a missing file, gives false and an empty response.
        /// </summary>
        public static bool SendControlSystemCommand(string command, ref string response)
        {
            response = string.Empty;
            Match found = Regex.Match(command ?? string.Empty, @"^progComments:([0-9]+)$");
            if (!found.Success)
                return false;

            string path = Path.Combine(root, "progComments" + found.Groups[1].Value + ".txt");
            if (!System.IO.File.Exists(path))
                return false;

            response = System.IO.File.ReadAllText(path);
            return true;
        }
    }
}
