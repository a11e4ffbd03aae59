/*
 * How a driver is matched, stored in UpdatableDriver.Mechanism.
 */
namespace VALTELOR.Kernel.Enumeration
{
    public enum MechanismCategory
    {
        Unknown,
        Reg_key,
        HW_ID,
        Inf
    }
}
