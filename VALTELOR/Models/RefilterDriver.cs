/*
 * Checks whether one driver shown in the UI still qualifies as an update. It rebuilds the full
 * driver list for the selected model from two local JSON files: one holds every driver's details,
 * and the other maps model to category to driver IDs. It keeps the entries whose Id equals the
 * view model's product code and passes them through the injected filter.
 */
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models.Interfaces;
using VALTELOR.ViewModels;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALTELOR.Models
{
    public class RefilterDriver : IRefilterDriver
    {
        private readonly IDriverFilter _driverFilter;
        private readonly IMachineInfo _machineInfo;

        public RefilterDriver(IDriverFilter driverFilter,
            IMachineInfo machineInfo)
        {
            _driverFilter = driverFilter;
            _machineInfo = machineInfo;
        }

        /// <summary>
        /// Returns true when at least one entry with the matching Id survives the filter.
        /// ProductCode must be an integer string, otherwise int.Parse throws here.
        /// </summary>
        public bool IsRecovered(UpdatableDriverViewModel updatableDriverViewModel, string selectedModel)
        {
            IList<DriverDetailResponse> drivers = GetAllDriverList(selectedModel);
            // response is target driver
            IList<DriverDetailResponse> targetDriver = new List<DriverDetailResponse>();
            int id = int.Parse(updatableDriverViewModel.Driver.ProductCode);
            foreach (DriverDetailResponse driver in drivers)
            {
                if (driver.Id == id)
                {
                    targetDriver.Add(driver);
                }
            }
            return _driverFilter.Filter(targetDriver).Any();
        }

        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        private IList<DriverDetailResponse> GetAllDriverList(string selectedModelName)
        {
            string driverDetailsRepackResponse = File.ReadAllText(AppParameter.ConfigPath);
            List<DriverDetailResponse> drivers = new List<DriverDetailResponse>();
            Dictionary<string, Dictionary<string, List<int>>> allModelAndDrivers = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<int>>>>(File.ReadAllText(AppParameter.IdsPath));
            // This lookup sits outside the try, so a model name absent from the IDs file throws
            // KeyNotFoundException to the caller.
            Dictionary<string, List<int>> idsToQueryConfig = allModelAndDrivers[selectedModelName];

            try
            {
                if (idsToQueryConfig != null)
                {
                    foreach (string category in idsToQueryConfig.Keys)
                    {
                        // convert category name string to enum -- space needs to be underline
                        if (Enum.TryParse(category.Replace(' ', '_'), out DriverCategory categoryEnum))
                        {
                            // An empty ID list for a category adds nothing and skips the details
                            // lookup.
                            int[] idsToQuery = idsToQueryConfig[category].ToArray();
                            if (idsToQuery.Length != 0)
                            {
                                List<DriverDetailResponse> singleCategoryResponse = GetSingleCategoryDrivers(idsToQuery, driverDetailsRepackResponse);
                                // The category comes from the IDs file and overwrites whatever the
                                // details file held; for example, key "Card Reader" becomes
                                // DriverCategory.Card_Reader.
                                singleCategoryResponse.ForEach(x => x.Category = categoryEnum);
                                drivers.AddRange(singleCategoryResponse);
                            }
                        }
                        else
                        {
                            _logger.Warn($"Cannot parse category [{category.Replace(' ', '_')}] to enum correctly.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in a category, including an ID not present in the details file,
                // discards the drivers gathered from earlier categories and returns an empty list.
                _logger.Error("Server request error: " + ex.ToString());
                drivers = new List<DriverDetailResponse>();
            }

            return drivers;
        }

        /// <summary>
        /// Parses the whole details JSON again on each call and returns one entry per requested ID
        /// in config order; a repeated ID gives a repeated entry, and a missing ID makes First
        /// throw.
        /// </summary>
        private List<DriverDetailResponse> GetSingleCategoryDrivers(int[] idsToQueryConfig, string driversDetails)
        {
            // match id from driver repack list
            List<DriverDetailResponse> allDrivers = JsonConvert.DeserializeObject<List<DriverDetailResponse>>(driversDetails);
            List<DriverDetailResponse> drivers = new List<DriverDetailResponse>();
            var os = _machineInfo.GetMachineInfo(MachineInfoType.Os);
            int indexOfIDsQueryConfig = 0;
            while (indexOfIDsQueryConfig < idsToQueryConfig.Count())
            {
                drivers.Add(allDrivers.Where(x => x.Id == idsToQueryConfig[indexOfIDsQueryConfig]).First());
                indexOfIDsQueryConfig++;
            }
            return drivers;
        }
    }
}
