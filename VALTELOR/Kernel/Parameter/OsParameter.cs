/*
 * The supported Windows versions. The getter returns the shared list itself, so any change a
 * caller makes is seen by every caller.
 */
using System.Collections.Generic;

namespace VALTELOR.Kernel.Parameter
{
    public class OsParameter
    {
        private static readonly List<string> supportedOS = new List<string>()
        {
            "Windows 10",
            "Windows 11"
        };

        public static List<string> SupportedOS { get { return supportedOS; } }
    }
}
