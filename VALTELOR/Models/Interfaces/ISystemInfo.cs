/*
 * Returns a SystemInformation object that describes the system.
 */
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Interfaces
{
    public interface ISystemInfo
    {
        SystemInformation GetSystemInformation();
    }
}
