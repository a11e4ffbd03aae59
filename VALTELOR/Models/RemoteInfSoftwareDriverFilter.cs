/*
 * Selects INF-mechanism drivers that are missing locally or newer than the local copy. Local INF
 * names come from DriverHelper.LocalInfInfo, a map from name to a list whose second item is the
 * installed version. These names are matched case-insensitively against each response's Inf names.
 */
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models.LocalCommunication;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALTELOR.Models
{
    public class RemoteInfSoftwareDriverFilter : IDriverFilter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public IList<DriverDetailResponse> Filter(IList<DriverDetailResponse> repackResponses)
        {
            return FilterSupportedDriver(repackResponses).Select(x => x.RemoteResponse).ToList();
        }

        public IList<SupportedDriver> FilterSupportedDriver(IList<DriverDetailResponse> repackResponses)
        {
            List<SupportedDriver> matchedDrivers = new List<SupportedDriver> { };
            Dictionary<string, List<string>> Local_Inf_DriverList = DriverHelper.LocalInfInfo;
            List<string> local_Inf_DriverName = new List<string>(Local_Inf_DriverList.Keys);

            foreach (var response in SeizeServerInfSoftwareList(repackResponses))
            {
                try
                {
                    // Intersect is lazy, so this is re-evaluated at each use; only the first
                    // matching name is used for the version and the record.
                    var RealInfDriverName = local_Inf_DriverName.Intersect(response.Inf, StringComparer.OrdinalIgnoreCase);

                    if (IsUpdatable(response, Local_Inf_DriverList, RealInfDriverName))
                    {
                        if (RealInfDriverName.Any())
                        {
                            _logger.Debug("Update Inf Driver when remote driver version is higher");
                            _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName: {RealInfDriverName.First()}");
                            matchedDrivers.Add(new SupportedDriver(RealInfDriverName.First(), Local_Inf_DriverList[RealInfDriverName.First()][1], response));
                        }
                        else
                        {
                            _logger.Debug("Update Inf Driver when driver doesn't exist in local");
                            _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName is null");
                            // A driver with no local INF is recorded under the response's own name
                            // with version 0.0.0.0.
                            matchedDrivers.Add(new SupportedDriver(response.DriverName, "0.0.0.0", response));
                        }
                    }
                }
                catch
                {
                    // A failure for one response, such as an unparsable version or a local entry
                    // with fewer than two items, is logged and that response is skipped.
                    _logger.Error($"Inf is not matched: {response.Inf}");
                }

            }
            return matchedDrivers;
        }

        /// <summary>
        /// True when no local name matches, or when the server version is strictly higher than the
        /// installed one, for example 2.0.1 over 2.0.0.
        /// </summary>
        protected virtual bool IsUpdatable(DriverDetailResponse response, Dictionary<string, List<string>> localInfInfo, IEnumerable<string> realInfDriverName)
        {
            return !realInfDriverName.Any() || (realInfDriverName.Any() && IsServerDriverVersionHigher(new Version(response.Version), new Version(localInfInfo[realInfDriverName.First()][1])));
        }


        private static bool IsServerDriverVersionHigher(Version serverRepackDriverVersion, Version installedDriverVersion)
        {
            // if server driver version is higher, return true
            // if server driver version is lower or equal, return false
            return (serverRepackDriverVersion > installedDriverVersion);
        }

        private static IEnumerable<DriverDetailResponse> SeizeServerInfSoftwareList(IList<DriverDetailResponse> repackResponses)
        {
            return repackResponses.Where(x => x.Mechanism == MechanismCategory.Inf);
        }


    }
}
