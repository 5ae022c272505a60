/*
 * Starts the updater under mono in a new temporary folder. It captures the console output, the
 * exit code and the Log.txt written in that folder, and returns them for the tests to assert on.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>Runs the built TALLENEX.Wiz.AutoUpdater.exe under mono, as a user would, in a fresh folder.</summary>
    internal class Updater
    {
        public int ExitCode;
        public string Output;
        public string Log;

        public static Updater Run(params string[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TALLENEX.Wiz.AutoUpdater.exe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all lets mono resolve paths case-insensitively and with backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // stall the child process.
                Updater run = new Updater { Output = p.StandardOutput.ReadToEnd() };
                p.WaitForExit();
                // The sbyte cast turns an exit status of 255 into -1, the value the tests expect
                // from a failed run.
                run.ExitCode = (sbyte)p.ExitCode;
                string log = Path.Combine(dir, "Log.txt");
                // A missing log file gives an empty string, as the /HELP test expects.
                run.Log = File.Exists(log) ? File.ReadAllText(log) : "";
                return run;
            }
        }
    }
}
