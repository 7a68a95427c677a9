/*
 * Test helpers that run the host program through dotnet on scenario text written into a run
 * folder, capture its combined output, and pick lines and numbers out of it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CWSkate.Tests
{
    // Runs the stand-in host program on a scenario in a fresh run folder and returns what it printed.
    public static class HostRun
    {
        /// <summary>
        /// The build configuration is the output folder's parent, and the repository root is five
        /// levels up: from .../tests/CWSkate.Tests/bin/Debug/net10.0 that gives Debug and the
        /// folder above tests.
        /// </summary>
        public static string Run(string scenario, string runDir = null)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string config = bin.Parent.Name;
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            string host = Path.Combine(root, "stubs", "Host", "bin", config, "net10.0", "Host.dll");
            runDir ??= NewRunDir();
            string file = Path.Combine(runDir, "scenario.txt");
            Directory.CreateDirectory(runDir);
            File.WriteAllText(file, scenario);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(host);
            psi.ArgumentList.Add(file);
            psi.ArgumentList.Add(runDir);
            using var p = Process.Start(psi);
            // Stderr drains asynchronously while stdout is read, so a full pipe cannot stall the
            // process; stderr text is appended after stdout, not interleaved.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            output += err.Result;
            Assert.True(p.ExitCode == 0, "host failed:\n" + output);
            return output;
        }

        public static string NewRunDir() => Path.Combine(Path.GetTempPath(), "cwskate-" + Guid.NewGuid().ToString("N"));

        // The lines that contain the text.
        public static string[] Lines(string output, string contains) =>
            output.Split('\n').Where(l => l.Contains(contains)).ToArray();

        // The last printed state line.
        public static string LastState(string output) => Lines(output, "state: ").Last();

        /// <summary>
        /// Parses the first number after the marker, so "x= -1.5" with "x=" gives -1.5; with no
        /// match the empty capture makes Parse throw.
        /// </summary>
        public static float Number(string line, string after) =>
            float.Parse(Regex.Match(line, Regex.Escape(after) + @"\s*(-?[0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }
}
