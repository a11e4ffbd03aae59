/*
 * Collects facts about the local machine and its installed devices for the driver filters. Device
 * enumeration asks HardwareHelper for four device registry properties of every present device. It
 * keeps the devices whose four values could all be read, as index-aligned lists, then turns each
 * one into a Device by reading the driver description, version and INF path from the device's
 * driver key under the class registry root. Scalar facts such as model, BIOS and OS are fetched on
 * first request and cached per instance in a dictionary, so later calls return the stored string
 * without querying again.
 */
using CCSharpUtils.Hardware;
using CCSharpUtils.Infrastructure;
using CCSharpUtils.Registry;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models.Interfaces;
using VALTELOR.Utilities;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Registry = CCSharpUtils.Registry;

namespace VALTELOR.Models
{
    public class MachineInfoModel : IMachineInfo
    {
        /// <summary>
        /// Appended to the Os value so it reads like "Windows 11 (64-bit)"; the hardware filter
        /// uses that exact string as a key into each response's hardware ID table.
        /// </summary>
        private static readonly string _os_bit = Environment.Is64BitOperatingSystem ? "(64-bit)" : "(32-bit)";
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly IInfrastructure _infrastructure;
        private readonly IWinNTRegistry _registry;
        /// <summary>
        /// Per-instance cache filled lazily by GetMachineInfo; entries are never cleared, so a
        /// value read once stays fixed for the object's lifetime.
        /// </summary>
        private Dictionary<MachineInfoType, string> _machineInfoRecord = new Dictionary<MachineInfoType, string>();

        private static readonly string deviceRootPath = @"SYSTEM\CurrentControlSet\Control\Class\";
        /// <summary>
        /// Static reader used by the static GetDeviceInfo, which cannot reach the injected
        /// _registry instance field.
        /// </summary>
        private static readonly IRegistry _localregistry = new LocalMachineRegistry();

        public MachineInfoModel(IWinNTRegistry registry, IInfrastructure infrastructure)
        {
            _registry = registry;
            _infrastructure = infrastructure;
        }

        /// <summary>
        /// Returns four parallel lists keyed by property, where position i in each list belongs to
        /// the same device.
        /// </summary>
        public static Dictionary<SetupDiGetDeviceRegistryProperty, List<string>> GetDeviceProperties()
        {
            List<SetupDiGetDeviceRegistryProperty> queryProperties = new List<SetupDiGetDeviceRegistryProperty>
            {
            SetupDiGetDeviceRegistryProperty.SPDRP_DRIVER,
            SetupDiGetDeviceRegistryProperty.SPDRP_HARDWAREID,
            SetupDiGetDeviceRegistryProperty.SPDRP_COMPATIBLEIDS,
            SetupDiGetDeviceRegistryProperty.SPDRP_DEVICEDESC,
        };

            var properties =
            HardwareHelper.GetDeviceProperties(queryProperties, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES);

            var filteredProperties = new Dictionary<SetupDiGetDeviceRegistryProperty, List<string>>();
            queryProperties.ForEach(prop => filteredProperties.Add(prop, new List<string>()));
            // The loop runs over the device description count; if another property list is
            // shorter, indexing it throws, and that device is logged and skipped.
            for (int device = 0; device < properties[SetupDiGetDeviceRegistryProperty.SPDRP_DEVICEDESC].Count; device++)
            {
                string deviceDesc = "";
                string device_driver = "";

                try
                {
                    // All four reads happen before any Add, so a failing read leaves every output
                    // list untouched and the lists stay aligned by index.
                    deviceDesc = properties[SetupDiGetDeviceRegistryProperty.SPDRP_DEVICEDESC][device];
                    device_driver = properties[SetupDiGetDeviceRegistryProperty.SPDRP_DRIVER][device];
                    string HardwareID = properties[SetupDiGetDeviceRegistryProperty.SPDRP_HARDWAREID][device];
                    string CompatibleID = properties[SetupDiGetDeviceRegistryProperty.SPDRP_COMPATIBLEIDS][device];

                    filteredProperties[SetupDiGetDeviceRegistryProperty.SPDRP_DEVICEDESC].Add(deviceDesc);
                    filteredProperties[SetupDiGetDeviceRegistryProperty.SPDRP_DRIVER].Add(device_driver);
                    filteredProperties[SetupDiGetDeviceRegistryProperty.SPDRP_HARDWAREID].Add(HardwareID);
                    filteredProperties[SetupDiGetDeviceRegistryProperty.SPDRP_COMPATIBLEIDS].Add(CompatibleID);
                }
                catch
                {
                    _logger.Warn("Cannot filter device property for " + deviceDesc + " with driver software key " + device_driver);
                    continue;
                }
            }
            return filteredProperties;
        }

        /// <summary>
        /// Builds one Device per driver key; a device whose strings or registry reads fail is
        /// logged and left out, so the result can be shorter than the input lists.
        /// </summary>
        public static List<CCSharpUtils.Hardware.Models.Device> GetDeviceInfo(Dictionary<SetupDiGetDeviceRegistryProperty, List<string>> properties)
        {
            List<CCSharpUtils.Hardware.Models.Device> result = new List<CCSharpUtils.Hardware.Models.Device>();
            var DeviceKeys = properties[SetupDiGetDeviceRegistryProperty.SPDRP_DRIVER];
            var HardwareIDs = properties[SetupDiGetDeviceRegistryProperty.SPDRP_HARDWAREID];
            var CompatibleIDs = properties[SetupDiGetDeviceRegistryProperty.SPDRP_COMPATIBLEIDS];
            for (var i = 0; i < DeviceKeys.Count; i++)
            {
                try
                {
                    // Each ID value is treated as a NUL-separated list: the double NUL is removed
                    // first, then splitting on NUL yields the individual IDs.
                    var HardwareID = HardwareIDs.ElementAt(i).Replace("\0\0", "").Split('\0');
                    var CompatibleID = CompatibleIDs.ElementAt(i).Replace("\0\0", "").Split('\0');
                    // Drops the final character of the driver key before using it as a subkey
                    // under deviceRootPath; an empty key stays empty, which points at the class
                    // root itself.
                    var deviceKey = DeviceKeys.ElementAt(i).Length == 0 ? "" : DeviceKeys.ElementAt(i).Substring(0, DeviceKeys.ElementAt(i).Length - 1);
                    var target_path = System.IO.Path.Combine(deviceRootPath, deviceKey);
                    string driverName = _localregistry.GetValue(target_path, "DriverDesc");
                    string DriverVersion = _localregistry.GetValue(target_path, "DriverVersion");
                    string InfPath = _localregistry.GetValue(target_path, "InfPath");
                    Driver DriverClass = new Driver(driverName, DriverVersion, InfPath);
                    result.Add(new CCSharpUtils.Hardware.Models.Device(HardwareID, CompatibleID, DriverClass));
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Get driver information Error: " + DeviceKeys[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the cached string for type if present; otherwise computes it through the
        /// matching case, stores it and returns it. A type with no case is never stored, so the
        /// final lookup throws KeyNotFoundException.
        /// </summary>
        public string GetMachineInfo(MachineInfoType type)
        {
            if (_machineInfoRecord.ContainsKey(type))
            {
                return _machineInfoRecord[type];
            }

            switch (type)
            {
                case MachineInfoType.ModelName:
                    _machineInfoRecord[type] = _infrastructure.GetDeviceSecondModelName();
                    _logger.Trace("Get device model name " + _machineInfoRecord[type]);
                    break;
                case MachineInfoType.ProjectName:
                    _machineInfoRecord[type] = _infrastructure.GetDevicePrimaryModelName();
                    _logger.Trace("Get device project name " + _machineInfoRecord[type]);
                    break;
                case MachineInfoType.BIOSVersion:
                    _machineInfoRecord[type] = _infrastructure.GetBiosInformation("SMBIOSBIOSVersion");
                    break;
                case MachineInfoType.HardwareNumber:
                    _machineInfoRecord[type] = _infrastructure.GetBiosInformation("SerialNumber");
                    break;
                case MachineInfoType.OsSimplified:
                    _machineInfoRecord[type] = GetSimplifiedOSVersion();
                    break;
                case MachineInfoType.Os:
                    _machineInfoRecord[type] = GetOSVersion() + " " + _os_bit;
                    break;

                case MachineInfoType.Icon:
                    _machineInfoRecord[type] = GetDeviceIcon();
                    break;
            }

            return _machineInfoRecord[type];
        }

        /// <summary>
        /// Runs the device enumeration on the thread pool and blocks until it finishes; a failure
        /// during enumeration yields an empty list rather than an exception.
        /// </summary>
        public IList<CCSharpUtils.Hardware.Models.Device> GetDeviceList()
        {
            _logger.Debug("GetDeviceList");
            List<CCSharpUtils.Hardware.Models.Device> localDevices = new List<CCSharpUtils.Hardware.Models.Device>();
            Task.Run(async () =>
            {
                localDevices = await GetDevices();
            }).Wait();
            _logger.Debug("GetDeviceList End");
            return localDevices;
        }

        /// <summary>
        /// Wraps the two-step enumeration so that a failure, such as a missing property list,
        /// becomes a warning and an empty list.
        /// </summary>
        private static async Task<List<CCSharpUtils.Hardware.Models.Device>> GetDevices()
        {
            try
            {
                return GetDeviceInfo(GetDeviceProperties());
            }
            catch
            {
                _logger.Warn("Cannot get device list correctly.");
                return new List<CCSharpUtils.Hardware.Models.Device>();
            }
        }

        /// <summary>
        /// Both OS helpers depend only on IsWindows11, so any system that is not Windows 11 is
        /// reported as Windows 10.
        /// </summary>
        private string GetOSVersion()
        {
            if (!_registry.IsWindows11())
            {
                return "Windows 10";
            }
            else
            {
                return "Windows 11";
            }
        }

        private string GetSimplifiedOSVersion()
        {
            if (!_registry.IsWindows11())
            {
                return "Win10";
            }
            else
            {
                return "Win11";
            }
        }

        /// <summary>
        /// Maps the model type to a WPF pack URI of a bundled image: NX gets the notebook image,
        /// AIO and DT share one, and anything else falls back to the default.
        /// </summary>
        private string GetDeviceIcon()
        {
            switch (DeviceHelper.GetModelType())
            {
                case ModelType.NX:
                    return "pack://application:,,,/UI/Assets/DeviceNB.png";
                case ModelType.AIO:
                case ModelType.DT:
                    return "pack://application:,,,/UI/Assets/DeviceDTAIO.png";
                default:
                    return "pack://application:,,,/UI/Assets/DeviceDefault.png";
            }
        }
    }
}
