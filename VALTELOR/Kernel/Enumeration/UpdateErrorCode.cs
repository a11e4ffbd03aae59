namespace VALTELOR.Kernel.Enumeration
{
    /// <summary>Update return code</summary>
    public enum UpdateErrorCode
    {
        /// <summary>No error was found.</summary>
        NoError = 0,

        /// <summary>Can't connect to the Internet.</summary>
        UnableToConnectToTheInternet = 0x000001,

        /// <summary>Connection time out.</summary>
        ConnectionTimeOut = 0x000002,

        /// <summary>Downloaded data is corrupted.</summary>
        DownloadedDataCorrupted = 0x000003,

        /// <summary>Driver install failed because there is no enough free space on the hard drive.</summary>
        InsufficientHardDriveSpace = 0x000004,

        /// <summary>Driver update failed.</summary>
        UnableToUpdateDriver = 0x000005,

        /// <summary>Can't find any software version for this device.</summary>
        CannotFindFileSpecified = 0x000006,

        /// <summary>Update cancelled by user.</summary>
        Cancelled = 0x000007,

        /// <summary>Duplicated task.</summary>
        DuplicatedTask = 0x000008,

        /// <summary>
        /// Unknown mechanism.
        /// </summary>
        UnknownMechanism = 0x000009,

        /// <summary>The device is not supported.</summary>
        DeviceNotSupported = 0x000100,

        /// <summary>Cannot find service npXX.</summary>
        CannotFindService = 0x000101,

        /// <summary>Unknown error returned from NewPlatform.</summary>
        UnknownError = 0x000FFF
    }
}
