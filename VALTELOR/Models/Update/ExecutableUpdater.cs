/*
 * Launches an installer or uninstaller through an IProcess and turns its exit code into
 * exceptions. Before launching, it scans the installer's folder for the longest file or folder
 * path. When that path exceeds 259 characters, the whole folder is copied into the temp directory
 * and the copy is run instead. A non-zero exit code raises UpdateException carrying the code,
 * which Install either tolerates or rewraps with UnableToInstall.
 */
using CCSharpUtils.Diagnostics;
using VALTELOR.Kernel;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public class ExecutableUpdater
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly string longPathSpecifier = @"\\?\";

        private readonly IProcess _process;
        /// <summary>
        /// Any full path longer than this many characters triggers the copy to temp.
        /// </summary>
        private int _maxPath = 259;

        public ExecutableUpdater(IProcess process)
        {
            _process = process;
        }

        public ExecutableUpdater() : this(new DotNetProcess())
        {
        }

        /// <summary>
        /// The method to run / start the process for install / uninstall
        /// </summary>
        /// <param name="installerPath">
        ///  The installerPath is the full path include the executable which will be executed
        /// </param>
        /// <param name="argument">
        ///  The argment which will pass to the installerPath
        /// </param>
        public void Install(string installerPath, string argument)
        {
            try
            {
                LaunchProcess(installerPath, argument);
            }
            catch(UpdateException ex)
            {
                // Exit codes 259 and 3010 are accepted as success and only logged; any other code
                // becomes UnableToInstall. This throw leaves the method, because the sibling catch
                // below does not catch exceptions raised inside another catch block.
                if (ex.ExitCode != 259 && ex.ExitCode != 3010)
                {
                    throw new UpdateException($"Fail to install software: {ex.Message}, exit code: {ex.ExitCode}",
                                              ex, UpdateResult.UnableToInstall);
                }
                else
                {
                    _logger.Debug($"Ignore install exit code: {ex.ExitCode}");
                }
            }
            catch (Exception ex)
            {
                // Every other failure, such as a directory or copy error from LaunchProcess, is
                // wrapped the same way with UnableToInstall.
                throw new UpdateException("Fail to install software.", ex, UpdateResult.UnableToInstall);
            }
        }

        private void LaunchProcess(string executablePath, string argument)
        {
            string targetPath = Directory.GetParent(executablePath).FullName;
            var longestItem = FindLongestItem(targetPath);
            _logger.Trace($"Longest item in {targetPath} is: {longestItem}");
            
            if (longestItem.Length > _maxPath)
            {
                var tmpFolderPath = Path.GetTempPath();

                if (!Directory.Exists(tmpFolderPath))
                {
                    _logger.Debug("Create temp file");
                    Directory.CreateDirectory(tmpFolderPath); 
                }

                _logger.Debug("Ready to copy");
                // Example: for C:\App\Drivers\X\setup.bat the folder name is X, the copy goes to
                // TEMP\X, and the file run becomes TEMP\X\setup.bat.
                var folderName = Directory.GetParent(executablePath).Name;
                var newPath = Path.Combine(tmpFolderPath, folderName);

                // A folder with that name left in temp by an earlier run may be stale or a partial
                // copy, so it is removed and the installer copied afresh.
                if (Directory.Exists(newPath))
                {
                    Directory.Delete(newPath, true);
                }

                Directory.CreateDirectory(newPath);
                // The source gets the \\?\ prefix so that entries longer than the usual Windows
                // path limit can still be read during the copy.
                CopyDirectory(longPathSpecifier + targetPath, newPath, true);
                _logger.Debug("Path too long, copy folder to temp folder");

                // Takes the text after the last backslash, so the executable path must use
                // backslashes.
                var fileName = executablePath.Substring(executablePath.LastIndexOf('\\') + 1);
                executablePath = Path.Combine(newPath, fileName);
                // After relocation the installer runs in the copied folder, so its relative paths
                // still resolve.
                targetPath = newPath;
            }

            var processStartInfo
                = CommonProcessStartInfo.GetRedirectAdminProcessWithSilentMode(
                    batPath: executablePath,
                    args: argument,
                    targetPath: targetPath);

            var exitCode = _process.StartProcess(processStartInfo, out var message);

            // Any non-zero code is thrown with ExitCode set; Install decides which codes to
            // tolerate.
            if (exitCode != 0)
            {
                throw new UpdateException($"\nError code: {exitCode}\nMessage: {message}")
                { ExitCode = exitCode };
            }
        }

        /// <summary>
        /// Copies files first, then each subfolder by recursion. A failure at any depth is logged
        /// at that level and again by every enclosing call as it rethrows.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDir);

                if (!dir.Exists)
                    throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

                // The subfolder list is read before the destination is created, so a destination
                // inside the source is not copied into itself.
                DirectoryInfo[] dirs = dir.GetDirectories();

                Directory.CreateDirectory(destinationDir);

                foreach (FileInfo file in dir.GetFiles())
                {
                    string targetFilePath = System.IO.Path.Combine(destinationDir, file.Name);
                    // CopyTo does not overwrite, but in LaunchProcess the destination was just
                    // recreated empty, so names cannot clash.
                    file.CopyTo(targetFilePath);
                }

                if (recursive)
                {
                    foreach (DirectoryInfo subDir in dirs)
                    {
                        string newDestinationDir = System.IO.Path.Combine(destinationDir, subDir.Name);
                        CopyDirectory(subDir.FullName, newDestinationDir, true);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error("Copy directory failed: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the longest full path among all files and folders at any depth below the
        /// directory, comparing string length only; on a tie the first one found is kept.
        /// </summary>
        private string FindLongestItem(string directory)
        {
            try
            {
                var files = Directory.GetFiles(directory);
                var subDirectories = Directory.GetDirectories(directory);
                var longestItem = files.Concat(subDirectories).OrderByDescending(item => item.Length).FirstOrDefault();

                foreach (string subDir in subDirectories)
                {
                    var longestItemInSubDir = FindLongestItem(subDir);
                    if (longestItemInSubDir != null
                        && longestItemInSubDir.Length > longestItem.Length)
                    {
                        longestItem = longestItemInSubDir;
                    }
                }

                return longestItem;
            }
            catch(Exception ex)
            {
                _logger.Error("Folder traverse failed: " + ex.ToString());
                throw;
            }
        }
    }
}
