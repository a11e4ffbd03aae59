/*
 * Checks the filters that decide which catalogue entries a machine is offered, using responses
 * built through Catalogue's JSON round trip. The hardware filter is checked against a
 * TestMachineInfo's devices. The INF filter is checked against DriverHelper.LocalInfInfo.
 * RefilterDriver pairs a hardware filter with the same machine and is asked whether a driver still
 * passes.
 */
using CCSharpUtils.Hardware;
using CCSharpUtils.Hardware.Models;
using System.Collections.Generic;
using System.Linq;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models;
using VALTELOR.Models.LocalCommunication;
using VALTELOR.Models.Update;
using VALTELOR.ViewModels;
using Xunit;

namespace VALTELOR.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Builds one device with a single hardware ID, an empty second ID list, and a local driver
        /// with the given version and INF path. The default path is an oem INF.
        /// </summary>
        private static Device Device(string hardwareId, string version, string infPath = "oem7.inf")
            => new Device(new[] { hardwareId }, new string[0], new Driver("Local " + hardwareId, version, infPath));

        /// <summary>
        /// Catalogue.Driver has no category field, so the category is set on the parsed response
        /// instead.
        /// </summary>
        private static DriverDetailResponse HardwareResponse(int id, string hardwareId, string version, DriverCategory category)
        {
            var response = Catalogue.Response(Catalogue.Driver(id, "Driver" + id, "HW_ID", version: version, hwIds: new[] { hardwareId }));
            response.Category = category;
            return response;
        }

        [Fact]
        public void TheHardwareFilterOffersWhatTheDevicesLackOrRunOlder()
        {
            var machine = new TestMachineInfo();
            // Devices B, C and D keep the default oem INF. C is the only device whose local
            // version equals its entry's, and it is the only match the test expects to block an
            // offer.
            machine.Devices.AddRange(new[]
            {
                Device(@"PCI\A", "1.0", @"C:\Windows\INF\audio.inf"),
                Device(@"PCI\B", ""),
                Device(@"PCI\C", "2.0"),
                Device(@"PCI\D", "0.5"),
            });
            var responses = new List<DriverDetailResponse>
            {
                HardwareResponse(1, @"PCI\A", "1.0", DriverCategory.Audio),
                HardwareResponse(2, @"PCI\B", "1.0", DriverCategory.Camera),
                HardwareResponse(3, @"PCI\C", "2.0", DriverCategory.Chipset),
                HardwareResponse(4, @"PCI\D", "1.0", DriverCategory.Software_and_Utility),
                HardwareResponse(5, @"PCI\D", "3.0", DriverCategory.Software_and_Utility),
                HardwareResponse(6, @"USB\VID_1234", "1.0", DriverCategory.Card_Reader),
                HardwareResponse(7, @"PCI\E", "1.0", DriverCategory.Chipset),
            };

            var offered = new RemoteHardwareDriverFilter(machine).Filter(responses);

            // 1: not an oem INF; 2: no local version; 3: same version; 5 replaces 4 on device D;
            // 6: card reader with a USB ID; 7: no such device.
            Assert.Equal(new[] { 1, 2, 5, 6 }, offered.Select(x => x.Id));
        }

        [Fact]
        public void TheInfFilterOffersWhatIsOlderLocally()
        {
            // Local INF data is keyed by lower-case file name, each value a date then a version.
            // Entry 1 names "OLDER.INF" yet is offered, so the test expects the lookup to ignore
            // case. Both entries carry the catalogue default 2.0, newer than 1.0 and equal to 2.0.
            DriverHelper.LocalInfInfo = new Dictionary<string, List<string>>
            {
                ["older.inf"] = new List<string> { "1/1/2020", "1.0" },
                ["same.inf"] = new List<string> { "1/1/2020", "2.0" },
            };
            var responses = new List<DriverDetailResponse>
            {
                Catalogue.Response(Catalogue.Driver(1, "Older", "Inf", inf: new[] { "OLDER.INF" })),
                Catalogue.Response(Catalogue.Driver(2, "Same", "Inf", inf: new[] { "same.inf" })),
            };

            var offered = new RemoteInfSoftwareDriverFilter().Filter(responses);

            Assert.Equal(new[] { 1 }, offered.Select(x => x.Id));
        }

        [Fact]
        public void ADriverIsRecoveredWhileItStillPassesTheFilter()
        {
            // The model's catalogue entry names PCI\A, while the response inside the view model
            // below names no hardware IDs.
            Catalogue.Write(new[] { Catalogue.Driver(1, "Audio Driver", "HW_ID", hwIds: new[] { @"PCI\A" }) }, new Dictionary<string, int[]> { ["Audio"] = new[] { 1 } });
            var machine = new TestMachineInfo();
            machine.Devices.Add(Device(@"PCI\A", "1.0"));
            var refilter = new RefilterDriver(new RemoteHardwareDriverFilter(machine), machine);
            // The first argument is where a TaskConsumer goes; no update runs here, so null is
            // passed.
            var driver = new UpdatableDriverViewModel(null, new UpdatableDriver(Catalogue.Response(Catalogue.Driver(1, "Audio Driver", "HW_ID"))));

            Assert.True(refilter.IsRecovered(driver, Catalogue.Model));

            // With the device raised to 2.0, equal to the catalogue's version, the driver no
            // longer passes and is not recovered.
            machine.Devices[0] = Device(@"PCI\A", "2.0");
            Assert.False(refilter.IsRecovered(driver, Catalogue.Model));
        }
    }
}
