/*
 * Tests for the trace switch, which is turned on by flag files in the user folder or by an alsoOn
 * callback, and for reading the program version from a program comments file. The flag-file test
 * swaps Console.Out for a StringWriter so it can compare every line the switch writes. It restores
 * the console and deletes both flag files in finally, so a failed assertion leaves no file that
 * would switch tracing on in a later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Crestron.SimplSharp;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// CreateDirectory also returns the folder when it already exists, so this runs safely
        /// every time the class loads and gives the full path of the folder the switch watches.
        /// </summary>
        static readonly string user = Directory.CreateDirectory(Path.Combine(CrestronConsole.root, "user")).FullName;

        [Fact]
        public void EitherFlagFileTurnsTheTraceOnUntilBothAreRemoved()
        {
            string traceFile = Path.Combine(user, "tracecpllc.txt");
            string assemblyFile = Path.Combine(user, "SOLNOTEC");
            var changes = new List<bool>();
            var output = new StringWriter();
            var console = Console.Out;
            // The switch writes its messages to Console.Out, so captured output is the only way to
            // check their text.
            Console.SetOut(output);
            try
            {
                using (var trace = new SOLNOTECDebugSwitch(typeof(SOLNOTECKodi).Assembly, "Kodi", false))
                {
                    trace.onChanged = on => changes.Add(on);
                    trace.Start();
                    Assert.False(trace.isOn);

                    File.WriteAllText(traceFile, string.Empty);
                    KodiTests.waitFor(() => trace.isOn);
                    trace.Log("Rx <x>");

                    // Both files now exist. The sleeps give the switch time to see each change,
                    // and removing the first file must not turn tracing off while the second
                    // remains.
                    File.WriteAllText(assemblyFile, string.Empty);
                    Thread.Sleep(1500);
                    File.Delete(traceFile);
                    Thread.Sleep(1500);
                    Assert.True(trace.isOn);

                    File.Delete(assemblyFile);
                    KodiTests.waitFor(() => !trace.isOn);
                }
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(traceFile);
                File.Delete(assemblyFile);
            }

            // Exactly two changes are recorded. Adding the second file and removing the first
            // raise no event.
            Assert.Equal(new[] { true, false }, changes);
            string version = typeof(SOLNOTECKodi).Assembly.GetName().Version.ToString();
            Assert.Equal(new[] { $"Kodi v{version}: Trace ON", $"Kodi v{version}: Rx <x>", $"Kodi v{version}: Trace OFF" },
                output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void AlsoOnIsReadAtStartAndAThrowReadsAsOff()
        {
            var failures = new List<string>();
            using (var trace = new SOLNOTECDebugSwitch(typeof(SOLNOTECKodi).Assembly, "Kodi", false))
            {
                trace.alsoOn = () => true;
                trace.Start();
                Assert.True(trace.isOn);
            }
            using (var trace = new SOLNOTECDebugSwitch(typeof(SOLNOTECKodi).Assembly, "Kodi", false))
            {
                // The first switch set no onException, so the single failure recorded comes from
                // this throwing callback. It is reported under the named source and leaves isOn
                // false.
                trace.alsoOn = () => throw new InvalidOperationException();
                trace.onException = (source, e) => failures.Add(source);
                trace.Start();
                Assert.False(trace.isOn);
            }
            Assert.Equal(new[] { "SOLNOTECDebugSwitch.updateAlsoOn" }, failures);
        }

        [Fact]
        public void ProgramVersionIsReadFromTheProgramCommentsOnceFound()
        {
            string comments = Path.Combine(Directory.CreateDirectory(CrestronConsole.root).FullName, "progComments1.txt");
            File.Delete(comments);
            // With no comments file the version is empty, and atLeast returns its third argument's
            // value of true.
            Assert.Equal(string.Empty, SOLNOTECHomeVersion.version());
            Assert.True(SOLNOTECHomeVersion.atLeast(1, 0, true));

            // The expected result is "2.5" from "Simpl+ v2.5", not the "v 9:9" that comes earlier
            // in the text.
            File.WriteAllText(comments, "Room S+ v 9:9, Simpl+ v2.5");
            try
            {
                Assert.Equal("2.5", SOLNOTECHomeVersion.version());
            }
            finally
            {
                File.Delete(comments);
            }
            // The file is gone, yet the version found earlier is still returned.
            Assert.Equal("2.5", SOLNOTECHomeVersion.version());
            Assert.True(SOLNOTECHomeVersion.atLeast(2, 5));
            // The comparison treats major and minor as numbers, not text. 2.5 counts as at least
            // 1.9 because the major part 2 is greater than 1, even though the minor part 9 is
            // greater than 5.
            Assert.True(SOLNOTECHomeVersion.atLeast(1, 9));
            Assert.False(SOLNOTECHomeVersion.atLeast(2, 6));
            Assert.False(SOLNOTECHomeVersion.atLeast(3, 0));
        }
    }
}
