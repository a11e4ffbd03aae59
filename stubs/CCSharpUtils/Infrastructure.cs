// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.Infrastructure): the machine's
// model names and BIOS values read through WMI.
using System.Management;

namespace CCSharpUtils.Infrastructure
{
    public interface IInfrastructure
    {
        string GetDevicePrimaryModelName();

        string GetDeviceSecondModelName();

        string GetBiosInformation(string property);
    }

    public class WmiInfrastructure : IInfrastructure
    {
        public string GetDevicePrimaryModelName() => Query("Win32_ComputerSystem", "Model");

        public string GetDeviceSecondModelName() => Query("Win32_ComputerSystem", "SystemFamily");

        public string GetBiosInformation(string property) => Query("Win32_BIOS", property);

        /// <summary>
        /// The property of the first instance of the class, or null when there is none.
        /// </summary>
        private static string Query(string className, string property)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {className}");
            foreach (ManagementBaseObject instance in searcher.Get())
            {
                return instance[property]?.ToString();
            }
            return null;
        }
    }
}
