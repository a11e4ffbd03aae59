// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.Environment): restarting Windows.
using System.Diagnostics;

namespace CCSharpUtils.Environment
{
    /// <summary>
    /// Taken by RestartViewModel, which calls nothing of it.
    /// </summary>
    public interface IEnvironment
    {
    }

    public interface IOperationSystem
    {
        void Reboot();
    }

    public class OperationSystem : IOperationSystem
    {
        public void Reboot()
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
