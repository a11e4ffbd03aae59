/*
 * Selects HW_ID-mechanism drivers that match a present device. For each such response it looks up
 * the hardware ID list stored under the machine's Os string. It compares that list
 * case-insensitively with each device's hardware IDs and then its compatible IDs, and records a
 * SupportedDriver for the first device where the match is also updatable. Filter reduces those
 * records to the underlying responses.
 */
using CCSharpUtils.Hardware.Models;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALTELOR.Models
{
    public class RemoteHardwareDriverFilter : IDriverFilter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly IMachineInfo _machineInfo;

        public RemoteHardwareDriverFilter(IMachineInfo machineInfo)
        {
            _machineInfo = machineInfo;
        }

        public IList<DriverDetailResponse> Filter(IList<DriverDetailResponse> repackResponses)
        {
            return FilterSupportedDriver(repackResponses).Select(x => x.RemoteResponse).ToList();
        }

        public IList<SupportedDriver> FilterSupportedDriver(IList<DriverDetailResponse> repackResponses)
        {

            List<SupportedDriver> matchingDrivers = new List<SupportedDriver> { };
            IList<Device> deviceList = _machineInfo.GetDeviceList();

            foreach (var response in SeizeServerHardwareList(repackResponses))
            {
                _logger.Trace("response name: " + response.DriverName);
                foreach (Device device in deviceList)
                {
                    // A response with no entry for the current Os string is never matched to any
                    // device.
                    if (response.Hw_id.ContainsKey(_machineInfo.GetMachineInfo(MachineInfoType.Os)))
                    {
                        var RealHardwareIDs = device.HardwareIDs.Intersect(response.Hw_id[_machineInfo.GetMachineInfo(MachineInfoType.Os)], StringComparer.OrdinalIgnoreCase);

                        // Hardware IDs are tried before compatible IDs; a hit on either stops the
                        // device loop, so each response yields at most one record.
                        if (FoundUpdatableDriver(response, device, RealHardwareIDs, matchingDrivers))
                        {
                            _logger.Trace("FoundUpdatableDriver HW:" + response.DriverName);
                            break;
                        }

                        var RealDpInfCompatibleIDs = device.CompatibleIDs.Intersect(response.Hw_id[_machineInfo.GetMachineInfo(MachineInfoType.Os)], StringComparer.OrdinalIgnoreCase);

                        if (FoundUpdatableDriver(response, device, RealDpInfCompatibleIDs, matchingDrivers))
                        {
                            _logger.Trace("FoundUpdatableDriver CP:" + response.DriverName);

                            break;
                        }
                        // When no device has matched by the last one, a card reader response
                        // listing a USB ID is still added, paired with the last device.
                        if (device == deviceList.Last() && ResponseContainsUSBHwId(response))
                        {
                            matchingDrivers.Add(new SupportedDriver(device, response));
                        }
                    }

                }
            }
            
            return matchingDrivers;
        }

        /// <summary>
        /// Requires at least one shared ID. It then reports an update when the local version is
        /// unknown, when the INF path does not contain "oem" (case-sensitive), or when the server
        /// version is strictly higher. A version string that Version cannot parse throws and is not
        /// caught in this class.
        /// </summary>
        protected virtual bool IsUpdatable(DriverDetailResponse response, Device device, IEnumerable<string> realHardwareID)
        {
            if (realHardwareID.Any())
            {
                if (string.IsNullOrEmpty(device.Driver.Version))
                {
                    _logger.Debug($"Cannot find version but HWid matchs: ");
                    _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName: {device.Driver.Name}");
                    return true;
                }
                if (!device.Driver.InfPath.Contains("oem"))
                {
                    _logger.Debug("InfPath is not oem: ");
                    _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName: {device.Driver.Name}");
                    return true;
                }
                if (IsServerDriverVersionHigher(new Version(response.Version), new Version(device.Driver.Version)))
                {
                    _logger.Debug("Update Hardware Driver if local version is lower");
                    _logger.Debug($"Remote DriverName: {response.DriverName}; local DriverName: {device.Driver.Name}");
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true whenever IsUpdatable does, even if no record is added. For
        /// Software_and_Utility, a record with the same hardware ID sequence is replaced only by a
        /// strictly higher version; for example, 1.10.0 replaces 1.2.0 because Version compares
        /// numerically. Other categories are always appended.
        /// </summary>
        private bool FoundUpdatableDriver(DriverDetailResponse response, Device device, IEnumerable<string> sameID, List<SupportedDriver> matchingDrivers)
        {
            if (IsUpdatable(response, device, sameID))
            {
                var sameDeviceDrivers = matchingDrivers.Where(d => d.Hw_id.SequenceEqual(device.HardwareIDs));
                if (sameDeviceDrivers.Any() && response.Category == DriverCategory.Software_and_Utility)
                {
                    var first = sameDeviceDrivers.First();
                    if (new Version(response.Version) > new Version(first.MatchRemoteVersion))
                    {
                        matchingDrivers.Remove(first);
                        matchingDrivers.Add(new SupportedDriver(device, response));
                    }
                }
                else
                {
                    matchingDrivers.Add(new SupportedDriver(device, response));
                }

                return true;
            }

            return false;
        }


        private bool IsServerDriverVersionHigher(Version serverRepackDriverVersion, Version installedDriverVersion)
        {
            // if server driver version is higher, return true
            // if server driver version is lower or equal, return false
            return (serverRepackDriverVersion > installedDriverVersion);
        }

        /// <summary>
        /// Keeps only responses matched by hardware ID; the Inf and Reg_key mechanisms are handled
        /// by the other filter classes.
        /// </summary>
        private IEnumerable<DriverDetailResponse> SeizeServerHardwareList(IList<DriverDetailResponse> repackResponses)
        {
            return repackResponses.Where(x => x.Mechanism == MechanismCategory.HW_ID);
        }

        private bool ResponseContainsUSBHwId(DriverDetailResponse response)
        {
            foreach (var Hw_id in response.Hw_id[_machineInfo.GetMachineInfo(MachineInfoType.Os)])
            {
                if (Hw_id.Contains("USB") && response.Category == DriverCategory.Card_Reader)
                {
                    _logger.Debug("response hw_id contains usb and type is care reader");
                    return true;
                }
            }

            return false;
        }
    }
}
