// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.Diagnostics): running a program
// silently and collecting what it writes.
using System.Diagnostics;

namespace CCSharpUtils.Diagnostics
{
    public interface IProcess
    {
        /// <summary>
        /// Runs the process to its end and returns its exit code.
        /// </summary>
        int StartProcess(ProcessStartInfo processStartInfo, out string message);
    }

    public class DotNetProcess : IProcess
    {
        int IProcess.StartProcess(ProcessStartInfo processStartInfo, out string message)
        {
            message = "";
            return StartProcess(processStartInfo, ref message);
        }

        public int StartProcess(ProcessStartInfo processStartInfo, ref string output)
        {
            using var process = Process.Start(processStartInfo);
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    public static class CommonProcessStartInfo
    {
        /// <summary>
        /// No shell and no window, output redirected, run in targetPath. Administrator rights come
        /// from the calling program, which the manifest starts elevated.
        /// </summary>
        public static ProcessStartInfo GetRedirectAdminProcessWithSilentMode(string batPath, string args, string targetPath)
        {
            return new ProcessStartInfo(batPath, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                WorkingDirectory = targetPath
            };
        }
    }
}
