/*
 * Supplies the fakes and file fixtures the tests share. TestMachineInfo, NavigationRecorder and
 * DialogRecorder stand in for the machine, page and message services that ViewModelLocator takes.
 * Catalogue writes the model catalogue and install records at AppParameter's paths and builds a
 * locator over them. Driver entries are anonymous objects serialized with Newtonsoft.Json, so
 * their property names become the JSON keys, and Response parses one back into a
 * DriverDetailResponse. Tests that need a catalogue call Write before NewLocator.
 */
using CCSharpUtils.Hardware.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using VALTELOR.Enumeration;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models;
using VALTELOR.Models.Interfaces;
using VALTELOR.Models.LocalCommunication;
using VALTELOR.ViewModels;
using WpfUILib.UI.Service.Dialog;
using Xunit;

// The catalogue and the record files sit at fixed paths, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALTELOR.Tests
{
    /// <summary>
    /// Answers what WMI, the registry and setupapi answer on Windows.
    /// </summary>
    internal class TestMachineInfo : IMachineInfo
    {
        /// <summary>
        /// GetDeviceList returns this same list, so a test can replace a device after building a
        /// filter and the next check sees the change.
        /// </summary>
        public List<Device> Devices { get; } = new List<Device>();

        /// <summary>
        /// Os and ProjectName answer with Catalogue's constants, which tie the machine to the
        /// hardware ID key and the model written to the catalogue. Types with no case of their own
        /// answer with their enum name.
        /// </summary>
        public string GetMachineInfo(MachineInfoType type) => type switch
        {
            MachineInfoType.Os => Catalogue.Os,
            MachineInfoType.OsSimplified => "Win11",
            MachineInfoType.ProjectName => Catalogue.Model,
            _ => type.ToString()
        };

        public IList<Device> GetDeviceList() => Devices;
    }

    /// <summary>
    /// Records the pages that the main window's frame would show.
    /// </summary>
    internal class NavigationRecorder : INavigationService
    {
        public List<string> Pages { get; } = new List<string>();

        public PageType CurrentPage { get; private set; }

        public void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo) => NavigateTo(navigateTargetUri, cultureInfo, null);

        /// <summary>
        /// Only the target URI is recorded, such as "Views/SelectionPage.xaml"; the culture and
        /// parameter are dropped.
        /// </summary>
        public void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo, object parameter) => Pages.Add(navigateTargetUri.ToString());
    }

    /// <summary>
    /// Records the messages that the main window would show.
    /// </summary>
    internal class DialogRecorder : IDialogService
    {
        public List<DialogMessage> Messages { get; } = new List<DialogMessage>();

        public void ShowMessage(DialogMessage dlgMsg) => Messages.Add(dlgMsg);
    }

    /// <summary>
    /// Writes the model catalogue (config.json, ids.json) beside the test host, where the program
    /// reads it, and clears the records that an earlier test left.
    /// </summary>
    internal static class Catalogue
    {
        public const string Model = "TestModel";
        public const string Os = "Windows 11 (64-bit)";

        /// <summary>
        /// With no navigator given, a fresh recorder is used. Dialogs always go to a new
        /// DialogRecorder that the test never sees.
        /// </summary>
        public static ViewModelLocator NewLocator(TestMachineInfo machineInfo, NavigationRecorder navigation = null)
            => new ViewModelLocator(machineInfo, navigation ?? new NavigationRecorder(), new DialogRecorder());

        public static void Write(object[] drivers, Dictionary<string, int[]> categories)
        {
            File.WriteAllText(AppParameter.ConfigPath, JsonConvert.SerializeObject(drivers));
            // ids.json holds one model, Model, mapping category names to the entry ids in it.
            File.WriteAllText(AppParameter.IdsPath, JsonConvert.SerializeObject(new Dictionary<string, Dictionary<string, int[]>> { [Model] = categories }));
            // File.Delete throws when the folder is missing, so the folder is created first.
            // Deleting the saved list and records keeps one test's leftovers out of the next.
            Directory.CreateDirectory(Path.GetDirectoryName(AppParameter.DriverListPath));
            File.Delete(AppParameter.DriverListPath);
            File.Delete(AppParameter.InstalledDriverListPath);
            // Reset so that INF data set by an earlier test does not carry over.
            DriverHelper.LocalInfInfo = new Dictionary<string, List<string>>();
        }

        public static object Driver(int id, string name, string mechanism, string severity = "HIGH", string version = "2.0",
            string[] hwIds = null, string regKey = null, string[] inf = null, string link = null, string install = "install.sh")
            => new
            {
                Id = id,
                Vendor = "Vendor",
                severity,
                Name_eng = name,
                Install_command = install,
                Reg_key = regKey,
                Link = link ?? $"file:///packages/{name.Replace(" ", "")}_V{version}_00{id}_ab.zip",
                mechanism,
                Internal_category = "Drivers",
                Inf = inf,
                Hw_id = new Dictionary<string, string[]> { [Os] = hwIds ?? new string[0] }
            };

        /// <summary>
        /// Round-trips through JSON so that the response's own JSON mapping fills it, the fields
        /// parsed from the link included.
        /// </summary>
        public static DriverDetailResponse Response(object driver)
            => JsonConvert.DeserializeObject<DriverDetailResponse>(JsonConvert.SerializeObject(driver));

        /// <summary>
        /// Each record carries version 2.0, the Driver default. The file is replaced as a whole by
        /// one entry under Model, so records for any other model are lost.
        /// </summary>
        public static void WriteInstalled(params string[] driverNames)
        {
            var records = new InstalledDriver();
            foreach (var name in driverNames)
            {
                records.InstalledDriverList.Add(new InstalledDriverContent { DriverName = name, Version = "2.0" });
            }
            File.WriteAllText(AppParameter.InstalledDriverListPath, JsonConvert.SerializeObject(new Dictionary<string, InstalledDriver> { [Model] = records }));
        }

        /// <summary>
        /// Reads the whole record file, keyed by model; it throws if a test left no such file.
        /// </summary>
        public static Dictionary<string, InstalledDriver> ReadInstalled()
            => JsonConvert.DeserializeObject<Dictionary<string, InstalledDriver>>(File.ReadAllText(AppParameter.InstalledDriverListPath));
    }
}
