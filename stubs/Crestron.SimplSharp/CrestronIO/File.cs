// Stand-in for Crestron's SIMPL# library (Crestron.SimplSharp.CrestronIO.File): only the members
// this library calls.
namespace Crestron.SimplSharp.CrestronIO
{
    public static class File
    {
        /// <summary>
        /// Maps a control-system path such as \user\tracecpllc.txt onto CrestronConsole.root.
        /// </summary>
        public static bool Exists(string path)
        {
            string relative = (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
            return System.IO.File.Exists(System.IO.Path.Combine(CrestronConsole.root, relative));
        }
    }
}
