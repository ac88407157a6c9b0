/*
 * Starts the built example under mono with only -path given, then checks that it fails with exit
 * code 1 and names url, and not path, as missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZENRIVAN.Common.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ExampleReportsTheMissingArgsOnly()
        {
            // The example is built beside the tests, which may run from a shadow copy.
            var example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
            // Because -path is given, url is the only argument that may be reported as missing.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" -path a b", example))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // All output is read before WaitForExit, since waiting first could stall a child
                // that fills the redirected pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(1, process.ExitCode);
                Assert.Contains("Missed args: 'url'", output);
                Assert.DoesNotContain("'path'", output);
            }
        }
    }
}
