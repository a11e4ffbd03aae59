/*
 * Shape of the installed-record file: for each model, a list of driver name and version pairs,
 * which starts empty so a newly constructed entry has a list to add to.
 */
using System.Collections.Generic;

namespace VALTELOR.Models
{
    public class InstalledDriver
    {
        public InstalledDriver()
        {
            InstalledDriverList = new List<InstalledDriverContent>();
        }

        public List<InstalledDriverContent> InstalledDriverList { get; set; }
    }

    public class InstalledDriverContent
    {
        public string DriverName { get; set; }
        public string Version { get; set; }
    }
}
