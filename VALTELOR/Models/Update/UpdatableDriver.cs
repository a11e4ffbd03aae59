/*
 * A driver update entry copied field by field from a DriverDetailResponse. The parameterless
 * constructor leaves every property at its default. ID is the data-annotation key, and NotMapped
 * excludes Type and NeedUninstallBeforeInstall from mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public class UpdatableDriver : IComparable<UpdatableDriver>
    {
        public UpdatableDriver()
        {
        }

        public UpdatableDriver(DriverDetailResponse driverRepackResponse)
        {
            Name = driverRepackResponse.Name_eng;
            PackageDownloadPath = driverRepackResponse.Link;
            // The severity is stored as its integer value, and CompareTo sorts smaller numbers
            // first.
            Priority = (int)driverRepackResponse.Severity;
            Version = driverRepackResponse.Version;
            FileSize = driverRepackResponse.Size;
            ID = driverRepackResponse.Id;
            Category = driverRepackResponse.Category;
            SHA256 = driverRepackResponse.SHA256;
            InstallBatchFilePath = driverRepackResponse.InstallBatchFilePath;
            UninstallBatchFilePath = driverRepackResponse.UninstallBatchFilePath;
            Mechanism = driverRepackResponse.Mechanism;
            NeedUninstallBeforeInstall = driverRepackResponse.NeedUninstallBeforeInstall;
        }

        public string UpdatedTime { get; set; }

        [NotMapped]
        public string Type { get { return "Driver"; } }

        [Key]
        public int ID { get; private set; }

        public string Name { get; private set; }

        public string PackageDownloadPath { get; private set; }

        public int Priority { get; private set; }

        public string Version { get; private set; }

        public double FileSize { get; private set; }

        public string SHA256 { get; private set; }

        public string InstallBatchFilePath { get; private set; }

        public string UninstallBatchFilePath { get; private set; }

        /// <summary>
        /// The ID as text, for example ID 42 gives "42".
        /// </summary>
        public string ProductCode { get { return ID.ToString(); } }

        public DriverCategory Category { get; set; }

        /// <summary>
        /// Uses the identifier, not the EnumMember text, so Software_and_Utility becomes "Software
        /// and Utility".
        /// </summary>
        public string CategoryName { get { return Category.ToString().Replace('_', ' '); } }

        public MechanismCategory Mechanism { get; private set; }

        [NotMapped]
        public bool NeedUninstallBeforeInstall { get; private set; }

        /// <summary>
        /// Orders by Priority ascending, then by the category identifier text, then by Name. For
        /// example, two drivers with equal priority in Audio and Bluetooth sort Audio first.
        /// Category comparison uses identifiers such as "Card_Reader", not the serialized names.
        /// </summary>
        public int CompareTo(UpdatableDriver other)
        {
            int priorityCompareResult = Priority.CompareTo(other.Priority);

            if (priorityCompareResult == 0)
            {
                int categoryCompareResult = Category.ToString().CompareTo(other.Category.ToString());
                if (categoryCompareResult != 0)
                    return categoryCompareResult;

                return Name.CompareTo(other.Name);
            }
            else
            {
                return priorityCompareResult;
            }
        }
    }
}
