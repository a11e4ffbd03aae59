namespace VALTELOR.Kernel.Enumeration
{
    /// <summary>
    /// Values are explicit, so adding members shifts nothing. 0x9 to 0xB are unassigned. Completed
    /// (0) is also what UpdateException.ResultCode holds when no result is given; None is 0x10.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// processCompleted(强制刷新)
        /// </summary>
        Completed = 0,

        /// <summary>
        /// sendError(Internet 中断)
        /// </summary>
        NetworkDisconnected = 0x000001,

        /// <summary>
        /// nospace_display
        /// </summary>
        InsufficientHardDriveSpace = 0x000002,

        /// <summary>
        /// invalidFile_display
        /// </summary>
        CorruptedData = 0x000003,

        /// <summary>
        /// ERROR_TIMEOUT(网路超时)
        /// </summary>
        ServiceTimeout = 0x000004,

        /// <summary>
        /// serverHttpFailed(重试次数到了上限)
        /// </summary>
        ProtocolError = 0x000005,

        /// <summary>
        /// sendError(Open Connection Error)
        /// </summary>
        UnexpectedNetowrkError = 0x000006,

        /// <summary>
        /// invalidCrc_display
        /// infFailed_display
        /// </summary>
        UpdateFailed = 0x000007,

        /// <summary>
        /// errDeviceNotUpdate(未知错误)
        /// </summary>
        Unexpected = 0x000008,

        /// <summary>
        /// 0x0C = 12. The gap after Unexpected (8) is intentional in the numbering.
        /// </summary>
        PrequisiteUpdateFailed = 0x00000C,

        UnableToInstall = 0x00000D,

        UnableToUninstall = 0x00000E,

        SoftwareCanNotBeClosed = 0x00000F,

        None = 0x000010
    }
}
