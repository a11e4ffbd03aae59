// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.Hardware): the present devices'
// registry properties read through setupapi.dll.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CCSharpUtils.Hardware
{
    public class Driver
    {
        public Driver(string name, string version, string infPath)
        {
            Name = name;
            Version = version;
            InfPath = infPath;
        }

        public string Name { get; }
        public string Version { get; }
        public string InfPath { get; }
    }

    /// <summary>
    /// Values of Windows' SPDRP_ constants.
    /// </summary>
    public enum SetupDiGetDeviceRegistryProperty : uint
    {
        SPDRP_DEVICEDESC = 0x00,
        SPDRP_HARDWAREID = 0x01,
        SPDRP_COMPATIBLEIDS = 0x02,
        SPDRP_DRIVER = 0x09
    }

    /// <summary>
    /// Values of Windows' DIGCF_ flags.
    /// </summary>
    [Flags]
    public enum DIGCF : uint
    {
        DIGCF_PRESENT = 0x02,
        DIGCF_ALLCLASSES = 0x04
    }

    public static class HardwareHelper
    {
        /// <summary>
        /// One list per property, in device order. A value keeps its terminating and separating
        /// '\0' characters; a property that a device lacks is "".
        /// </summary>
        public static Dictionary<SetupDiGetDeviceRegistryProperty, List<string>> GetDeviceProperties(List<SetupDiGetDeviceRegistryProperty> properties, DIGCF flags)
        {
            var result = new Dictionary<SetupDiGetDeviceRegistryProperty, List<string>>();
            properties.ForEach(property => result[property] = new List<string>());

            IntPtr deviceInfoSet = SetupDiGetClassDevs(IntPtr.Zero, null, IntPtr.Zero, flags);
            try
            {
                var deviceInfo = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
                for (uint index = 0; SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfo); index++)
                {
                    foreach (var property in properties)
                    {
                        result[property].Add(GetProperty(deviceInfoSet, ref deviceInfo, property));
                    }
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return result;
        }

        private static string GetProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfo, SetupDiGetDeviceRegistryProperty property)
        {
            SetupDiGetDeviceRegistryPropertyW(deviceInfoSet, ref deviceInfo, property, out _, null, 0, out uint size);
            if (size == 0)
            {
                return "";
            }
            var buffer = new byte[size];
            return SetupDiGetDeviceRegistryPropertyW(deviceInfoSet, ref deviceInfo, property, out _, buffer, size, out size)
                ? Encoding.Unicode.GetString(buffer, 0, (int)size)
                : "";
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(IntPtr classGuid, string enumerator, IntPtr hwndParent, DIGCF flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryPropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, SetupDiGetDeviceRegistryProperty property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}

namespace CCSharpUtils.Hardware.Models
{
    public class Device
    {
        public Device(string[] hardwareIds, string[] compatibleIds, Driver driver)
        {
            HardwareIDs = hardwareIds;
            CompatibleIDs = compatibleIds;
            Driver = driver;
        }

        public string[] HardwareIDs { get; }
        public string[] CompatibleIDs { get; }
        public Driver Driver { get; }
    }
}
