namespace VALTELOR.Kernel.Enumeration
{
    /// <summary>
    ///  - High    : Critical Patch
    ///  - Medium  : Suggested Upgrade
    ///  - Low     : Optional Upgrade
    /// </summary>
    public enum DriverSeverity
    {
        /// <summary>
        /// Declaration order becomes UpdatableDriver.Priority, so reordering changes both sort
        /// order and stored priorities.
        /// </summary>
        HIGH,
        MEDIUM,
        LOW,
        UNDEFINED
    }
}
