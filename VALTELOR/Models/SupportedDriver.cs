/*
 * Holds one driver as matched between the local machine and a remote driver response: the local
 * name and version next to the remote name, version, category, registry key, INF list and
 * mechanism. One constructor takes the local name and version as plain strings. The other reads
 * them from a detected Device and also copies its hardware IDs. Instances sort by category name,
 * then by display name.
 */
using CCSharpUtils.Hardware;
using CCSharpUtils.Hardware.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models
{
    public class SupportedDriver : IComparable<SupportedDriver>
    {
        public SupportedDriver()
        {
        }

        /// <summary>
        /// Used where no local device backs the entry, so Hw_id stays null here.
        /// </summary>
        public SupportedDriver(string localName, string localVersion, DriverDetailResponse response)
        {
            this.Version = localVersion;
            this.MatchRemoteVersion = response.Version;
            this.RemoteDriverName = response.Name_eng;
            this.LocalDriverName = localName;
            this.Category = response.Category;
            this.Reg_key = response.Reg_key;
            this.RemoteResponse = response;
            this.Mechanism = response.Mechanism;
            this.Inf = response.Inf;
        }

        public SupportedDriver(Device device, DriverDetailResponse response)
        {
            this.Version = device.Driver.Version;
            this.MatchRemoteVersion = response.Version;
            this.RemoteDriverName = response.Name_eng;
            this.LocalDriverName = device.Driver.Name;
            this.Category = response.Category;
            this.Hw_id = device.HardwareIDs.ToList();
            this.Reg_key = response.Reg_key;
            this.RemoteResponse = response;
            this.Mechanism = response.Mechanism;
            this.Inf = response.Inf;
        }

        /// <summary>
        /// Marked as the key for the data-annotation schema; RemoteResponse, DisplayName and
        /// Version are excluded from mapping.
        /// </summary>
        [Key]
        public string RemoteDriverName { get; set; }

        [NotMapped]
        public DriverDetailResponse RemoteResponse { get; private set; }

        public MechanismCategory Mechanism { get; set; }

        public string LocalDriverName { get; set; }

        public List<string> Hw_id { get; set; }

        public DriverCategory Category { get; set; }

        /// <summary>
        /// Turns underscores in the enum name into spaces, so a member named A_B shows as "A B".
        /// </summary>
        public string DisplayCategory => Category.ToString().Replace("_", " ");

        public string Reg_key { get; set; }

        public List<string> Inf { get; set; }

        [NotMapped]
        public string DisplayName
            => string.IsNullOrEmpty(RemoteDriverName) ? LocalDriverName : RemoteDriverName;

        [NotMapped]
        public string Version { get; set; }
        public string MatchRemoteVersion { get; set; }

        /// <summary>
        /// Compares the category enum names as strings, not their numeric values, and falls back to
        /// DisplayName only on a tie. Two drivers in the same category therefore order by remote
        /// name, or by local name where the remote name is empty.
        /// </summary>
        public int CompareTo(SupportedDriver other)
        {
            int categoryCompare = Category.ToString().CompareTo(other.Category.ToString());
            if (categoryCompare != 0)
            {
                return categoryCompare;
            }

            return DisplayName.CompareTo(other.DisplayName);
        }

        public override string ToString()
        {
            return RemoteDriverName + " - " + Version;
        }
    }
}
