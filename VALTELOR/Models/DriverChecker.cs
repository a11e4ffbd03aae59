/*
 * Builds the list of drivers to offer for one model. GetDriverList reads the ids file, which maps
 * a model name to category names and lists of driver ids, and picks each id's record from the
 * driver details in the config file. GetUpdateTask either runs that list through every injected
 * filter or keeps it whole when IsShowingAllDrivers is set. It turns the list into UpdatableDriver
 * items only when the machine's OS matches a supported one. Outside show-all mode it then hides
 * drivers already recorded as installed for the model, drops stale records, rewrites the record
 * file and sorts the result.
 */
using CCSharpUtils.IO;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models.Update;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALTELOR.Models
{
    public class DriverChecker : IUpdateCheckable
    {
        public DriverChecker(IEnumerable<IDriverFilter> selectors, Interfaces.IMachineInfo machineInfo)
        {
            _selectors = selectors;
            _machineInfo = machineInfo;
        }

        /// <summary>
        /// When true, both the filters and the installed-record step are skipped, and the record
        /// file is not read or written.
        /// </summary>
        public bool IsShowingAllDrivers { get; set; }

        /// <summary>
        /// selectedModelName must be a key in the ids file, or the dictionary lookup throws
        /// KeyNotFoundException. A model with no entry in the installed record file has nothing
        /// recorded to remove.
        /// </summary>
        public List<UpdatableDriver> GetUpdateTask(string selectedModelName)
        {
            var updatableDriverList = new List<UpdatableDriver>();
            var driverList = GetDriverList(selectedModelName);
            _logger.Trace($"Show all drivers Checkbox is clicked or not: {IsShowingAllDrivers}");
            if (!IsShowingAllDrivers)
            {
                // Each filter gets the whole list and its results are appended, so a driver
                // returned by two filters appears twice.
                foreach (var selector in _selectors)
                {
                    updatableDriverList.AddRange(DriverResponseToUpdatableDriver(selector.Filter(driverList)));
                }
            }
            else
            {
                updatableDriverList.AddRange(DriverResponseToUpdatableDriver(driverList));
            }

            //已履歷功能
            var installedDriverListPath = AppParameter.InstalledDriverListPath;
            if (!IsShowingAllDrivers && File.Exists(installedDriverListPath))
            {
                var installedModelAndDrivers = _fileStreamInstalledDriver.ReadFile(installedDriverListPath);
                var removeRecordList = new List<InstalledDriverContent>();
                // A record matching a listed driver by name and version hides that driver; for
                // example, record Foo 1.2 removes the first Foo 1.2 item. A record with no match
                // is queued for deletion because that name and version is not in the current list.
                foreach (var driver in installedModelAndDrivers.GetValueOrDefault(selectedModelName)?.InstalledDriverList ?? new List<InstalledDriverContent>())
                {
                    //只要判斷名稱和版本是否吻合即可
                    var availableDriver = updatableDriverList.Where(x => x.Name == driver.DriverName && x.Version == driver.Version);
                    if (availableDriver.Any())
                    {
                        _ = updatableDriverList.Remove(availableDriver.First());
                        _logger.Trace($"Need to record: {driver.DriverName}, version: {driver.Version}");
                    }
                    else
                    {
                        removeRecordList.Add(driver);
                        _logger.Trace($"Need to remove: {driver.DriverName}, version: {driver.Version}");
                    }
                }
                // Deletion runs after the loop because removing from InstalledDriverList while
                // enumerating it would throw.
                foreach (var removeRecordDriver in removeRecordList)
                {
                    _ = installedModelAndDrivers[selectedModelName].InstalledDriverList.Remove(removeRecordDriver);
                }

                // The file is rewritten whenever it existed, even when no record changed.
                _fileStreamInstalledDriver.WriteFile(installedModelAndDrivers, installedDriverListPath, true);
                _logger.Debug("Write json finish");
            }
            //至此完成

            updatableDriverList.Sort();
            return updatableDriverList;
        }

        private List<UpdatableDriver> DriverResponseToUpdatableDriver(IList<DriverDetailResponse> driverRepackResponses)
        {
            var result = new List<UpdatableDriver>();

            var supportedOS = OsParameter.SupportedOS;
            var currentOS = _machineInfo.GetMachineInfo(MachineInfoType.Os);
            // The OS check is all-or-nothing: if the machine OS contains none of the supported
            // entries, an empty list is returned and no driver is offered.
            if (supportedOS.Where(x => currentOS.Contains(x)).Any())
            {
                foreach (var driverRepackResponse in driverRepackResponses)
                {
                    result.Add(new UpdatableDriver(driverRepackResponse));
                }
            }

            return result;
        }

        /// <summary>
        /// Reading both files, parsing the ids JSON and the model lookup sit outside the try, so
        /// those failures reach the caller. Any error inside the loop instead yields an empty list,
        /// discarding categories already gathered.
        /// </summary>
        private IList<DriverDetailResponse> GetDriverList(string selectedModelName)
        {
            var driverDetails = File.ReadAllText(AppParameter.ConfigPath);
            var filteredDrivers = new List<DriverDetailResponse>();

            //load hwIds from config
            var path = AppParameter.IdsPath;
            var allModelAndDrivers = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<int>>>>(File.ReadAllText(path));
            var singleModelDrivers = allModelAndDrivers[selectedModelName];

            try
            {
                if (singleModelDrivers is not null)
                {
                    //將所有ids分類丟進去
                    foreach (var key in singleModelDrivers.Keys)
                    {
                        //Server回傳的類別名稱與Enum有底線, 因此將空白轉為底線
                        var formText = key.Replace(' ', '_');
                        // A key that names no DriverCategory member is logged and skipped rather
                        // than failing the model.
                        if (Enum.TryParse(formText, out DriverCategory categoryEnum))
                        {
                            var items = singleModelDrivers[key].ToArray();
                            // Categories with no ids are skipped before the config text is parsed.
                            if (items.Length == 0)
                            {
                                continue;
                            }
                            var drivers = GetSingleCategoryDrivers(items, driverDetails);
                            // Category comes from the ids file key and overwrites whatever the
                            // config record carried.
                            drivers.ForEach(x => x.Category = categoryEnum);
                            filteredDrivers.AddRange(drivers);
                        }
                        else
                        {
                            _logger.Warn($"Cannot parse category [{formText}] to enum correctly.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Server request error: " + ex.ToString());
                filteredDrivers = new List<DriverDetailResponse>();
            }

            return filteredDrivers;
        }

        /// <summary>
        /// Parses the full config text on every call, so once per category. Records are returned in
        /// the order of the given ids, and an id listed twice yields the same record twice. First
        /// throws InvalidOperationException for an id absent from the config, which GetDriverList
        /// catches.
        /// </summary>
        private List<DriverDetailResponse> GetSingleCategoryDrivers(int[] idsToQueryConfig, string driversDetails)
        {
            var allDrivers = JsonConvert.DeserializeObject<List<DriverDetailResponse>>(driversDetails);
            var catchedDrivers = new List<DriverDetailResponse>();

            _ = _machineInfo.GetMachineInfo(MachineInfoType.Os);
            for (int i = 0; i < idsToQueryConfig.Count(); i++)
            {
                catchedDrivers.Add(allDrivers.Where(x => x.Id == idsToQueryConfig[i]).First());
            }

            return catchedDrivers;
        }

        private static readonly IFileStream<Dictionary<string, InstalledDriver>> _fileStreamInstalledDriver = new JsonFileStream<Dictionary<string, InstalledDriver>>();

        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly IEnumerable<IDriverFilter> _selectors;
        private readonly Interfaces.IMachineInfo _machineInfo;
    }
}
