// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.Registry): values under
// HKEY_LOCAL_MACHINE.
using System.IO;

namespace CCSharpUtils.Registry
{
    public interface IRegistry
    {
        /// <summary>
        /// The value as text, or null when the key or the value is missing.
        /// </summary>
        string GetValue(string path, string name);

        void SetValue(string path, string name, string value);
    }

    public class LocalMachineRegistry : IRegistry
    {
        public string GetValue(string path, string name)
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
            return key?.GetValue(name)?.ToString();
        }

        public void SetValue(string path, string name, string value)
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path);
            key.SetValue(name, value);
        }
    }

    public interface IWinNTRegistry
    {
        bool IsWindows11();
    }

    public class WinNTRegistry : IWinNTRegistry
    {
        private readonly IRegistry _registry = new LocalMachineRegistry();

        /// <summary>
        /// Windows 11 starts at build 22000.
        /// </summary>
        public bool IsWindows11()
        {
            return int.Parse(_registry.GetValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber")) >= 22000;
        }
    }

    public static class SpecificPathRegistryHelper
    {
        private const string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static void RunApplicationOnceAfterRebooting(IRegistry registry, string command)
        {
            registry.SetValue(RunOnceKey, ValueName(command), command);
        }

        public static void AlwaysRunApplicationAfterRebooting(IRegistry registry, string command)
        {
            registry.SetValue(RunKey, ValueName(command), command);
        }

        /// <summary>
        /// "\"C:\x\AsProcFC.exe\"" gives "AsProcFC".
        /// </summary>
        private static string ValueName(string command)
        {
            return Path.GetFileNameWithoutExtension(command.Trim('"'));
        }
    }
}
