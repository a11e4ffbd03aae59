/*
 * Fills the static LocalInfInfo with the inf table read by DismHelper: each inf name maps to a
 * date and its highest version. InitializedLocalInfSoftware tries once. On an exception it sets
 * IsInitializedLocalInf to false, logs, and tries one more time, and a second exception goes to
 * the caller. DismHelper catches its own errors, so a failed DISM read usually shows up as an
 * empty table rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using VALTELOR.Kernel.Extension;
using VALTELOR.Kernel.Parameter;
using VALTELOR.ViewModels;

using CCSharpUtils.IO;
using VALTELOR.Helper;
using NLog;

namespace VALTELOR.Models.LocalCommunication
{
    public static class DriverHelper
    {
        /// <summary>
        /// Resolved when the type is initialized, before any method runs.
        /// </summary>
        private static readonly ViewModelLocator _viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();

        private static NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        private static IFileStream<DriverInfCache> _fileStream = new JsonFileStream<DriverInfCache>();

        public static Dictionary<string, List<string>> LocalInfInfo= new Dictionary<string, List<string>>();

        public static async Task InitializedLocalInfSoftware()
        {
            try
            {
                await GetLocalInfInfo();
            }
            catch (Exception ex)
            {
                _viewModelLocator.StatusPresentation.IsInitializedLocalInf = false;
                _logger.Warn(ex, "Cannot get local *.inf information correctly.");

                await GetLocalInfInfo();
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and returns a completed task.
        /// </summary>
        private static async Task GetLocalInfInfo()
        {
            LocalInfInfo = DismHelper.GetDriverInfs();

            DriverInfCache driverInfCache = new DriverInfCache();
            driverInfCache.CacheTime = DateTime.Now;
            driverInfCache.DriverInfs = LocalInfInfo;
        }
    }

    /// <summary>
    /// A timestamped copy of the inf table. Its shape matches the JsonFileStream field.
    /// </summary>
    public class DriverInfCache
    {
        public DateTime CacheTime { get; set; }
        public Dictionary<string, List<string>> DriverInfs { get; set; } = new Dictionary<string, List<string>>();
    }
}
