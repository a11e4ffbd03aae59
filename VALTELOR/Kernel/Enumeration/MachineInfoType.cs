/*
 * Keys for the string details returned by IMachineInfo.GetMachineInfo.
 */
namespace VALTELOR.Kernel.Enumeration
{
    public enum MachineInfoType
    {
        ModelName,
        BIOSVersion,
        HardwareNumber,
        OsVersion,
        Os,
        OsSimplified,
        Icon,
        ProjectName,
    }
}
