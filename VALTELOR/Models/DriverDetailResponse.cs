/*
 * Holds one driver record deserialized from the config JSON. Severity and mechanism arrive as raw
 * strings in private fields and are mapped to enums on each read, falling back to UNDEFINED and
 * Unknown. Assigning Link, which deserialization also does, parses the package file name into
 * FileName, SHA256, SerialNumber, DriverName, Version and SubVersion, and the batch file paths are
 * built from FileName. Records sort by severity, category and English name, and compare equal by
 * Id alone.
 */
using CCSharpUtils.CCSystem.Validator;
using VALTELOR.Kernel.Enumeration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace VALTELOR.Models
{
    public class DriverDetailResponse : IComparable<DriverDetailResponse>
    {
        public int Id { get; set; }
        public string Vendor { get; set; }

        [JsonIgnore]
        public DriverSeverity Severity => GenericArgumentValidator<DriverSeverity>.CastNameToEnumWithDefault(_driverSeverity, DriverSeverity.UNDEFINED, true);

        [JsonProperty("severity")]
        private string _driverSeverity;

        public string Name_eng { get; set; }
        public string Name_chs { get; set; }
        public string Name_cht { get; set; }
        public string Install_command { get; set; }
        public string Uninstall_command { get; set; }
        public string Reg_key { get; set; }

        /// <summary>
        /// Every assignment re-parses, so a link not shaped like
        /// Name_V&lt;version&gt;[Sub&lt;n&gt;]_&lt;serial&gt;_&lt;hash&gt; throws from this setter,
        /// including during deserialization. A missing underscore or "_V" gives Substring a
        /// negative length, and a non-numeric Sub part fails int.Parse.
        /// </summary>
        public string Link
        {
            get => _link; set
            {
                _link = value;
                ParsingAttributes();
            }
        }
        private string _link;
        public DriverCategory Category { get; set; }

        [JsonProperty("mechanism")]
        private string _mechanismCategory;

        [JsonIgnore]
        public MechanismCategory Mechanism => GenericArgumentValidator<MechanismCategory>.CastNameToEnumWithDefault(_mechanismCategory, MechanismCategory.Unknown, true);

        public int Size { get; set; }
        public string Internal_category { get; set; }
        public List<string> Inf { get; set; }
        [NotMapped]
        public bool NeedUninstallBeforeInstall { get; set; }
        /// <summary>
        /// Starts as an empty dictionary so it is non-null when the JSON omits hw_id.
        /// </summary>
        public Dictionary<string, List<string>> Hw_id { get; set; } = new();

        /// <summary>
        /// Example: link "x/Foo_V1.2Sub4_001_ab.zip" gives PackageName "Foo_V1.2Sub4_001_ab", SHA256
        /// "ab", FileName "Foo_V1.2Sub4_001", SerialNumber "001", DriverName "Foo", Version "1.2"
        /// and SubVersion 4.
        /// </summary>
        private void ParsingAttributes()
        {
            PackageName = Path.GetFileNameWithoutExtension(_link);

            //get sha256
            int splitIndex = PackageName.LastIndexOf("_");
            SHA256 = PackageName.Substring(splitIndex + 1);

            //get file name
            FileName = PackageName.Substring(0, splitIndex);

            //get package number
            SerialNumber = FileName.Substring(FileName.LastIndexOf("_") + 1);

            //get driver name and version splits
            string nvStr = FileName.Substring(0, FileName.LastIndexOf("_"));

            //get driver name and version split index
            int nvSplitIndex = nvStr.LastIndexOf("_V");

            //get driver name and version
            DriverName = nvStr.Substring(0, nvSplitIndex);
            string versionStr = nvStr.Substring(nvSplitIndex + 2);
            // Only the first two pieces of the split are used; without Sub, "Foo_V2.0_001_ab"
            // gives Version "2.0" and SubVersion 0.
            if (versionStr.Contains("Sub"))
            {
                string[] versionSplit = versionStr.Split(new[] { "Sub" }, StringSplitOptions.None);
                Version = versionSplit[0];
                SubVersion = int.Parse(versionSplit[1]);
            }
            else
            {
                Version = versionStr;
                SubVersion = 0;
            }
        }

        [NotMapped]
        public string FileName { get; private set; }

        [NotMapped]
        public string SHA256 { get; private set; }

        [NotMapped]
        public string Version { get; private set; }

        [NotMapped]
        public int SubVersion { get; private set; }

        [NotMapped]
        public string SerialNumber { get; private set; }

        [NotMapped]
        public string DriverName { get; private set; }

        [NotMapped]
        public string PackageName { get; private set; }  //檔名

        /// <summary>
        /// Relative path joined from four values; Path.Combine throws on a null argument, so
        /// Install_command must be set before this is read.
        /// </summary>
        [NotMapped]
        public string InstallBatchFilePath => Path.Combine(Internal_category, Vendor, FileName, Install_command);

        /// <summary>
        /// Null instead of a path when there is no uninstall command, so callers must check before
        /// using it.
        /// </summary>
        [NotMapped]
        public string UninstallBatchFilePath => Uninstall_command == null ? null : Path.Combine(Internal_category, Vendor, FileName, Uninstall_command);

        /// <summary>
        /// Orders by severity enum value, then by category name as text, then by English name;
        /// Name_eng must be non-null on this instance.
        /// </summary>
        public int CompareTo(DriverDetailResponse other)
        {
            var result = Severity.CompareTo(other.Severity);
            if (result == 0)
            {
                result = Category.ToString().CompareTo(other.Category.ToString());
                return result != 0 ? result : Name_eng.CompareTo(other.Name_eng);
            }

            return result;
        }

        /// <summary>
        /// Two records are equal whenever their Ids match, whatever their other fields hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DriverDetailResponse response &&
                   Id == response.Id;
        }
    }
}
