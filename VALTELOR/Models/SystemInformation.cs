/*
 * SystemInfoModel turns an IMachineInfo source into a SystemInformation snapshot and builds a new
 * one on every call. The snapshot queries the source once per field in its constructor: model
 * name, project name, BIOS version, hardware number, icon and simplified OS. It keeps those
 * results, so an existing snapshot does not see later changes on the machine.
 */
using VALTELOR.Models.Interfaces;
using System.Collections.Generic;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models
{
    public class SystemInfoModel : ISystemInfo
    {
        private readonly IMachineInfo _machineInfo;

        public SystemInfoModel(IMachineInfo machineInfo)
        {
            _machineInfo = machineInfo;
        }

        public SystemInformation GetSystemInformation()
        {
            return new SystemInformation(_machineInfo);
        }
    }

    public class SystemInformation
    {
        private readonly IMachineInfo _machineInfoModel;

        /// <summary>
        /// Makes six separate GetMachineInfo calls, one per MachineInfoType; the setters are
        /// private, so the values cannot change afterwards.
        /// </summary>
        public SystemInformation(IMachineInfo machineInfo)
        {
            _machineInfoModel = machineInfo;
            ModelName = _machineInfoModel.GetMachineInfo(MachineInfoType.ModelName);
            ProjectName = _machineInfoModel.GetMachineInfo(MachineInfoType.ProjectName);
            BiosVersion = _machineInfoModel.GetMachineInfo(MachineInfoType.BIOSVersion);
            HardwareNumber = _machineInfoModel.GetMachineInfo(MachineInfoType.HardwareNumber);
            DeviceIcon = _machineInfoModel.GetMachineInfo(MachineInfoType.Icon);
            Os = _machineInfoModel.GetMachineInfo(MachineInfoType.OsSimplified);
        }

        public string ModelName { get; private set; }
        public string ProjectName { get; private set; }
        public string HardwareNumber { get; private set; }
        public string BiosVersion { get; private set; }
        public string Os { get; private set; }
        public IList<SupportedDriver> Devices { get; private set; }
        public string DeviceIcon { get; private set; }
        public bool IsSupported { get; private set; }
    }
}
