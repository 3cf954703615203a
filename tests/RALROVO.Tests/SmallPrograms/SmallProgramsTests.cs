/*
 * Starts each small command-line program from the test output folder as its own mono process, in a
 * fresh temp directory, and checks its exit code, the files it leaves and its combined output. The
 * file manipulator returns 1 for copy and 2 for move, matching the verb without regard to case; it
 * returns 254 for an unknown verb and 255, printing the exception, when the source file is
 * missing. The service manipulator returns 255 for a service it cannot reach.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RALROVO.Tests.SmallPrograms
{
    public class SmallProgramsTests
    {
        // Starts a program copied beside the tests as a user does: mono Program.exe args.
        static int Run(string exe, string workDir, out string output, params string[] args)
        {
            // Only the program path is quoted; the arguments are joined with single spaces.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + string.Join(" ", args))
            { WorkingDirectory = workDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and block the child process.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                // The test fails if the program has not exited within 60 seconds.
                Assert.True(p.WaitForExit(60000));
                // Standard error is appended after standard output, so exception names can be
                // found in either stream.
                output += err.Result;
                return p.ExitCode;
            }
        }

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "smallprogs_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FileManipulator_CopiesAndMoves()
        {
            string dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "data");
            Assert.Equal(1, Run("RALROVO.FileManipulator.exe", dir, out _, "copy", "a.txt", "b.txt"));
            Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "b.txt")));
            // "MOVE" in capitals also matches, and the move replaces the existing a.txt.
            Assert.Equal(2, Run("RALROVO.FileManipulator.exe", dir, out _, "MOVE", "b.txt", "a.txt"));
            Assert.False(File.Exists(Path.Combine(dir, "b.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileManipulator_UnknownVerbAndMissingSource()
        {
            string dir = TempDir();
            Assert.Equal(254, Run("RALROVO.FileManipulator.exe", dir, out _, "rename", "a.txt", "b.txt"));
            Assert.Equal(255, Run("RALROVO.FileManipulator.exe", dir, out string output, "copy", "missing.txt", "b.txt"));
            Assert.Contains("FileNotFoundException", output);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileManipulator_MoveOfMissingSourceKeepsTarget()
        {
            string dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "b.txt"), "data");
            // A move whose source is missing fails with 255 before the existing target is touched.
            Assert.Equal(255, Run("RALROVO.FileManipulator.exe", dir, out _, "move", "missing.txt", "b.txt"));
            Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "b.txt")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ServiceManipulator_UnreachableService_Returns255()
        {
            Assert.Equal(255, Run("RALROVO.ServiceManipulator.exe", Path.GetTempPath(), out string output, "NoSuchService", "start"));
            Assert.Contains("Exception", output);
        }
    }
}
