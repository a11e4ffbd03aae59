using CCSharpUtils.Hardware;
using CCSharpUtils.Hardware.Models;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VALTELOR.Tests
{
    public class CheckJobTests
    {
        [Fact]
        public void OffersTheModelsDriversBySeverityCategoryAndNameAndPrunesStaleRecords()
        {
            var machine = new TestMachineInfo();
            machine.Devices.Add(new Device(new[] { @"PCI\VEN_1" }, new string[0], new Driver("Old audio", "1.0", @"C:\Windows\INF\oem1.inf")));
            Catalogue.Write(new[]
            {
                Catalogue.Driver(1, "Audio Driver", "HW_ID", hwIds: new[] { @"PCI\VEN_1" }),
                Catalogue.Driver(2, "Camera Tool", "Unknown"),
                Catalogue.Driver(3, "Utility", "Reg_key", severity: "MEDIUM", regKey: @"SOFTWARE\Vendor\Utility\Version"),
                Catalogue.Driver(4, "Chipset Inf", "Inf", severity: "LOW", inf: new[] { "chipset.inf" }),
                Catalogue.Driver(5, "Other Audio", "HW_ID", hwIds: new[] { @"PCI\VEN_2" }),
                Catalogue.Driver(6, "Installed Camera", "Unknown"),
            }, new Dictionary<string, int[]>
            {
                ["Software and Utility"] = new[] { 3 },
                ["Camera"] = new[] { 2, 6 },
                ["Chipset"] = new[] { 4 },
                ["Audio"] = new[] { 5, 1 },
            });
            Catalogue.WriteInstalled("Installed Camera", "Driver No Longer Offered");
            var navigation = new NavigationRecorder();
            var status = Catalogue.NewLocator(machine, navigation).StatusPresentation;

            status.GetUpdateDrivers.Execute(Catalogue.Model);

            Assert.Equal(new[] { "Views/SelectionPage.xaml" }, navigation.Pages);
            Assert.Equal(new[] { "Audio Driver", "Camera Tool", "Utility", "Chipset Inf" }, status.UpdatableDrivers.Select(x => x.Name));
            Assert.Equal(new[] { "Installed Camera" }, Catalogue.ReadInstalled()[Catalogue.Model].InstalledDriverList.Select(x => x.DriverName));
        }
    }
}
