/*
 * Gives machine details as strings keyed by MachineInfoType, and the device list.
 */
using System.Collections.Generic;

using CCSharpUtils.Hardware.Models;

using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Interfaces
{
    public interface IMachineInfo
    {
        string GetMachineInfo(MachineInfoType type);
        IList<Device> GetDeviceList();
    }
}
