/*
 * Starts an executable under mono with redirected streams, feeds it the given input and returns
 * its exit code with all it printed to both output streams.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Padronizando.Tests
{
    /// <summary>Runs a program of the build under Mono, as this machine runs it, and captures what it prints.</summary>
    internal static class MonoProcess
    {
        public static (int ExitCode, string Output, string Error) Run(string exe, string arguments, string input = "")
        {
            // Arguments follow the quoted path as given, so callers must quote any empty argument
            // or one with spaces.
            var startInfo = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error drains in the background, so a child that fills that pipe cannot
                // stall while this thread reads standard output.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                // Closing the input gives the child end of input, even when the input is empty.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }
    }
}
