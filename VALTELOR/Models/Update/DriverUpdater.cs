/*
 * Runs a driver's install or uninstall batch file, located relative to the folder of the entry
 * assembly. A missing file raises UpdateFailException with CannotFindFileSpecified before anything
 * runs. Otherwise a new ExecutableUpdater launches the file with an empty argument, and its errors
 * pass through to the caller.
 */
using NLog;
using System.IO;
using System.Reflection;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public class DriverUpdater
    {
        private static readonly string assemblyPath = Assembly.GetEntryAssembly().Location;
        private static readonly string assemblyRootPath = Directory.GetParent(assemblyPath).FullName;
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public void Install(UpdatableDriver driver)
        {
            // Path.Combine returns the second path unchanged when it is rooted, so an absolute
            // batch path bypasses the application folder.
            var installerPath = Path.Combine(assemblyRootPath, driver.InstallBatchFilePath);

            _logger.Trace("InstallerPath: " + installerPath);

            if (!File.Exists(installerPath))
            {
                _logger.Trace("Install File not exist!!!");
                throw new UpdateFailException(UpdateErrorCode.CannotFindFileSpecified);
            }

            var updater = new ExecutableUpdater();

            updater.Install(installerPath, "");
        }

        public void Uninstall(UpdatableDriver driver)
        {
            var uninstallerPath = Path.Combine(assemblyRootPath, driver.UninstallBatchFilePath);

            _logger.Trace("UninstallerPath: " + uninstallerPath);

            if (!File.Exists(uninstallerPath))
            {
                _logger.Trace("Uninstall File not exist!!!");
                throw new UpdateFailException(UpdateErrorCode.CannotFindFileSpecified);
            }

            var updater = new ExecutableUpdater();

            // Uninstall reuses ExecutableUpdater.Install, which only launches the given file.
            updater.Install(uninstallerPath, "");
        }
    }
}
