/*
 * Selects registry-detected software whose installed version is older than the server's. Each
 * Reg_key response's key path names a version value. The DisplayName and that version are read
 * from the same registry key through RegisterHelper, and the two versions are compared.
 */
using CCSharpUtils.Registry;
using VALTELOR.Kernel.Enumeration;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Registry = CCSharpUtils.Registry;

namespace VALTELOR.Models
{
    public class RemoteSoftwareDriverFilter : IDriverFilter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly IRegistry _registry;

        public RemoteSoftwareDriverFilter(IRegistry registry)
        {
            _registry = registry;
        }

        public IList<DriverDetailResponse> Filter(IList<DriverDetailResponse> repackResponses)
        {
            IList<DriverDetailResponse> Softwares = new List<DriverDetailResponse> { };

            foreach (DriverDetailResponse response in SeizeServerSoftwareList(repackResponses))
            {
                try
                {
                    var RealDisplayName = RegisterHelper.GetValueFromReg(response.Reg_key, "DisplayName");
                    var localVersion = RegisterHelper.GetValueFromReg(response.Reg_key);

                    // GetValueFromReg returns an empty string on failure, so new Version then
                    // throws and the catch below treats the software as not installed.
                    if (IsUpdatable(response, localVersion))
                    {
                        _logger.Debug("Update Software Driver when remote driver version is higher");
                        _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName: {RealDisplayName}");

                        // Only updates get this flag; responses added by the catch path below are
                        // passed on unchanged.
                        if (response.Uninstall_command != null)
                        {
                            response.NeedUninstallBeforeInstall = true;
                        }
                        Softwares.Add(response);

                    }
                }
                catch
                {
                    // Any failure, including a missing or unparsable local version, adds the
                    // response as a new install.
                    _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName is null");
                    _logger.Error("Registry is not exist: " + response.Reg_key);
                    Softwares.Add(response);
                }
            }
            return Softwares;
        }

        /// <summary>
        /// Strictly greater wins: equal versions such as 3.1 and 3.1 are not updates, and a version
        /// string with fewer than two components throws.
        /// </summary>
        protected virtual bool IsUpdatable(DriverDetailResponse response, string localVersion)
        {
            return IsServerDriverVersionHigher(new Version(response.Version), new Version(localVersion));
        }

        private static bool IsServerDriverVersionHigher(Version serverRepackDriverVersion, Version installedDriverVersion)
        {
            // if server driver version is higher, return true
            // if server driver version is lower or equal, return false
            return serverRepackDriverVersion > installedDriverVersion;
        }

        private static IEnumerable<DriverDetailResponse> SeizeServerSoftwareList(IList<DriverDetailResponse> repackResponses)
        {
            return repackResponses.Where(x => x.Mechanism == MechanismCategory.Reg_key);
        }
    }

}
