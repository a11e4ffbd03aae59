/*
 * Plain data for a supported model and its driver names, each flagged for update; the list starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace VALTELOR.Models
{
    public class SystemDriver
    {
        public SystemDriver()
        {
            DriverList = new List<SystemDriverContent>();
        }
        public string SupportedModel { get; set; }
        public List<SystemDriverContent> DriverList { get; set; }
    }

    public class SystemDriverContent
    {
        public string DriverName { get; set; }
        public bool IsUpdate { get; set; }
    }
}
