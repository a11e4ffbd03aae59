/*
 * Static paths and identifiers, each computed once when the type is first used. Data files sit
 * under CommonApplicationData, then BRIVERIA, then the entry assembly name. The config and ids
 * files sit beside the executable.
 */
using System;
using System.IO;
using System.Reflection;

namespace VALTELOR.Kernel.Parameter
{
    public class AppParameter
    {
        public static readonly string BrandName = "BRIVERIA";
        /// <summary>
        /// Null when there is no entry assembly.
        /// </summary>
        public static readonly string AssemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
        /// <summary>
        /// Machine-wide data folder per brand and assembly, e.g.
        /// ProgramData\BRIVERIA\&lt;assembly&gt;\DriverList.json.
        /// </summary>
        public static readonly string DriverListPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BrandName, AssemblyName, "DriverList.json");
        public static readonly string InstalledDriverListPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BrandName, AssemblyName, "InstalledDriverList.json");

        public static readonly string AssemblyPath = Assembly.GetEntryAssembly()?.Location;    //目前執行檔位置
        /// <summary>
        /// Empty when the executable location is not an existing file, and then ConfigPath and
        /// IdsPath become bare relative names such as "config.json".
        /// </summary>
        public static readonly string AssemblyRootPath = File.Exists(AssemblyPath) ? Directory.GetParent(AssemblyPath).FullName : ""; //目前執行檔存放目錄
        public static readonly string ConfigPath = Path.Combine(AssemblyRootPath, "config.json");
        public static readonly string IdsPath = Path.Combine(AssemblyRootPath, "ids.json");
        public static readonly string InfCacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BrandName, AssemblyName, "infs.cache");

        public static readonly string VALTELORGuid = "570C7322-470B-49E8-A569-5181051794F6";   //VALTELOR Guid

        /// <summary>
        /// Case-insensitive, so "smdp" also matches.
        /// </summary>
        public static readonly bool IsSMDP = AssemblyName.Equals("SMDP", StringComparison.OrdinalIgnoreCase);

        public static readonly string AsProcFCName = "AsProcFC";
        /// <summary>
        /// Joins the fixed tool folder with the bare name, with no extension added.
        /// </summary>
        public static readonly string AsProcFCFilePath = Path.Combine(@"C:\eSupport\Factory\ProcTool", AsProcFCName);
    }
}
