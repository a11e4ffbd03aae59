/*
 * Bundles the given error list, kept by reference, with a SystemInfoForErrorList created fresh
 * each time an ErrorInfo is built.
 */
using System.Collections.Generic;

namespace VALTELOR.Models
{
    public class ErrorInfo
    {
        public ErrorInfo(List<ErrorDriver> errorDriverList)
        {
            ErrorList = errorDriverList;
            SystemInfo = new SystemInfoForErrorList();
        }

        public SystemInfoForErrorList SystemInfo { get; set; }

        public List<ErrorDriver> ErrorList { get; set; }
    }
}
