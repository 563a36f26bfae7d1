using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZERO.Tests
{
    public class CleanupTests
    {
        /// <summary>
        /// The settings folder under the profile's local application data, built from HOMEDRIVE and
        /// HOMEPATH; the test writes both lists and user.config here.
        /// </summary>
        private static readonly string Folder = Path.Combine(
            Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH"),
            "AppData", "Local", "Lena_Varga");

        private static Process Start(string arguments)
        {
            // Redirecting standard input and output requires UseShellExecute to be false.
            return Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZEROCleanup.exe"), arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        private static string RunSilent()
        {
            using (var cleanup = Start("silent"))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // while the test waits for it.
                var output = cleanup.StandardOutput.ReadToEnd();
                Assert.True(cleanup.WaitForExit(20000));
                return output;
            }
        }

        [Fact]
        public void Silent_DeletesBothListsAndTheSettingsFolder_ThenSaysTheyWereCleared()
        {
            var user = Environment.GetEnvironmentVariable("USERNAME");
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, user + "_Banned_List_Monitor.zero"), "banned");
            File.WriteAllText(Path.Combine(Folder, user + "_Ignored_List_Monitor.zero"), "ignored");
            File.WriteAllText(Path.Combine(Folder, "user.config"), "settings");

            var first = RunSilent();

            Assert.Contains(user + "_Banned_List_Monitor.zero\" has been deleted!", first);
            Assert.Contains(user + "_Ignored_List_Monitor.zero\" has been deleted!", first);
            Assert.Contains("Lena_Varga\\\" has been deleted!", first);
            Assert.False(Directory.Exists(Folder));

            // The second run finds no files or folder left, and the lines it prints for that case
            // are asserted.
            var second = RunSilent();

            Assert.Contains("The banned settings have been cleared!", second);
            Assert.Contains("The ignored settings have been cleared!", second);
            Assert.Contains("The zero system directory has been removed!", second);
        }

        [Fact]
        public void WithoutSilent_WaitsForEnter()
        {
            using (var cleanup = Start(string.Empty))
            {
                // Without "silent" the process must still be running after 3 seconds; the empty
                // line written to stdin is the Enter it waits for.
                Assert.False(cleanup.WaitForExit(3000));
                cleanup.StandardInput.WriteLine();
                Assert.True(cleanup.WaitForExit(20000));
                Assert.Contains("ZERO Cleanup has finished!", cleanup.StandardOutput.ReadToEnd());
            }
        }
    }
}
