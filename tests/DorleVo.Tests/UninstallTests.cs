/*
 * Starts the uninstall.exe that sits beside the test binaries as a separate process. Checks that
 * it deletes the DorleVo folder under the machine-wide application data folder, contents included,
 * and that it exits with code 0 whether or not that folder exists. Both tests use that real,
 * shared folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DorleVo.Tests
{
    public class UninstallTests
    {
        private static readonly string DataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorleVo");

        /// <summary>
        /// Runs uninstall.exe the way its users start it and waits for it to end.
        /// </summary>
        private static int RunUninstaller()
        {
            // The exe is found only if it has been copied into the test output folder.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uninstall.exe");
            // With UseShellExecute off, the exe starts directly, and the test can wait for its
            // exit code.
            using (Process process = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void RemovesTheMachineWideFolderWithItsContents()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "sub"));
            File.WriteAllText(Path.Combine(DataFolder, "sub", "history.dat"), "$word");

            Assert.Equal(0, RunUninstaller());

            Assert.False(Directory.Exists(DataFolder));
        }

        [Fact]
        public void ExitsCleanlyWhenTheFolderIsMissing()
        {
            // The recursive delete ensures the folder is missing, even if an earlier run left it
            // behind.
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);

            Assert.Equal(0, RunUninstaller());
        }
    }
}
