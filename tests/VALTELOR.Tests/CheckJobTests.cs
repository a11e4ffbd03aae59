/*
 * Drives the driver check from the catalogue to the offered list through a locator built on a fake
 * machine and a page recorder. Tests first write the files they rely on, mostly through Catalogue,
 * then run StatusPresentation's commands. They check the offered names, the pages visited and the
 * rewritten install record. GetUpdateDrivers takes the model name,
 * CheckNotInstallDriverAndRequiredJsonFileExist covers a restart from a saved driver list, and
 * CheckFactoryMode reads a process flow INI file. The files sit at fixed paths that every test
 * shares.
 */
using CCSharpUtils.Hardware;
using CCSharpUtils.Hardware.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALTELOR.Enums;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models;
using Xunit;

namespace VALTELOR.Tests
{
    public class CheckJobTests
    {
        /// <summary>
        /// Maps the one category to ids 1 to 3, the ids that WriteThreeCameras gives its three
        /// entries. The tests that use that helper share this one instance.
        /// </summary>
        private static readonly Dictionary<string, int[]> ThreeCameras = new Dictionary<string, int[]> { ["Camera"] = new[] { 1, 2, 3 } };

        /// <summary>
        /// All three entries use the "Unknown" mechanism and name no hardware IDs. The tests using
        /// them expect all three to be offered on a bare TestMachineInfo, in name order.
        /// </summary>
        private static void WriteThreeCameras()
            => Catalogue.Write(new[] { Catalogue.Driver(1, "Camera A", "Unknown"), Catalogue.Driver(2, "Camera B", "Unknown"), Catalogue.Driver(3, "Camera C", "Unknown") }, ThreeCameras);

        /// <summary>
        /// The offered entries are 1 (HIGH, Audio), 2 (HIGH, Camera), 3 (MEDIUM) and 4 (LOW). The
        /// expected order therefore puts severity first and Audio before Camera within HIGH,
        /// whatever order ids.json lists categories or ids in. Entry 5 names a hardware ID the
        /// machine lacks, and entry 6 is already in the install record.
        /// </summary>
        [Fact]
        public void OffersTheModelsDriversBySeverityCategoryAndNameAndPrunesStaleRecords()
        {
            var machine = new TestMachineInfo();
            // The device's local driver is version 1.0 under an oem INF, below the catalogue's
            // default 2.0, so entry 1 matches it.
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
            // One record names an entry still in the model's catalogue and the other names none.
            // The last assertion expects only the first to survive the check.
            Catalogue.WriteInstalled("Installed Camera", "Driver No Longer Offered");
            var navigation = new NavigationRecorder();
            // The recorder is passed in so that the pages the check navigates to can be asserted.
            var status = Catalogue.NewLocator(machine, navigation).StatusPresentation;

            status.GetUpdateDrivers.Execute(Catalogue.Model);

            // A non-empty offer is expected to stop at the selection page and go no further.
            Assert.Equal(new[] { "Views/SelectionPage.xaml" }, navigation.Pages);
            Assert.Equal(new[] { "Audio Driver", "Camera Tool", "Utility", "Chipset Inf" }, status.UpdatableDrivers.Select(x => x.Name));
            Assert.Equal(new[] { "Installed Camera" }, Catalogue.ReadInstalled()[Catalogue.Model].InstalledDriverList.Select(x => x.DriverName));
        }

        /// <summary>
        /// Records are kept per model. The check for TestModel finds no record of its own, so all
        /// three cameras are offered, and the record under "Other" must come through unchanged even
        /// though it names Camera A.
        /// </summary>
        [Fact]
        public void ARecordForAnotherModelOnlyRemovesNothing()
        {
            WriteThreeCameras();
            var otherModel = new InstalledDriver();
            otherModel.InstalledDriverList.Add(new InstalledDriverContent { DriverName = "Camera A", Version = "2.0" });
            // Written by hand because WriteInstalled always files its records under
            // Catalogue.Model.
            File.WriteAllText(AppParameter.InstalledDriverListPath, JsonConvert.SerializeObject(new Dictionary<string, InstalledDriver> { ["Other"] = otherModel }));
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;

            status.GetUpdateDrivers.Execute(Catalogue.Model);

            Assert.Equal(new[] { "Camera A", "Camera B", "Camera C" }, status.UpdatableDrivers.Select(x => x.Name));
            Assert.Equal("Camera A", Assert.Single(Catalogue.ReadInstalled()["Other"].InstalledDriverList).DriverName);
        }

        [Fact]
        public void ShowingAllDriversOffersTheWholeModelAndLeavesTheRecordsAlone()
        {
            Catalogue.Write(new[] { Catalogue.Driver(1, "Unmatched Audio", "HW_ID", hwIds: new[] { @"PCI\VEN_9" }), Catalogue.Driver(2, "Installed Camera", "Unknown") },
                new Dictionary<string, int[]> { ["Audio"] = new[] { 1 }, ["Camera"] = new[] { 2 } });
            Catalogue.WriteInstalled("Installed Camera", "Driver No Longer Offered");
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;

            // Set before the check, so both the entry whose hardware ID matches no device and the
            // one recorded as installed are offered. No record is pruned either, so the count
            // stays at 2.
            status.IsShowingAllDrivers = true;
            status.GetUpdateDrivers.Execute(Catalogue.Model);

            Assert.Equal(new[] { "Unmatched Audio", "Installed Camera" }, status.UpdatableDrivers.Select(x => x.Name));
            Assert.Equal(2, Catalogue.ReadInstalled()[Catalogue.Model].InstalledDriverList.Count);
        }

        [Fact]
        public void EveryOfferedDriverStartsTickedAndTheHeaderFollowsTheTicks()
        {
            WriteThreeCameras();
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;
            status.GetUpdateDrivers.Execute(Catalogue.Model);
            var changed = new List<string>();
            // Subscribed only after the check, so the names collected come from the tick changes
            // below.
            status.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Assert.All(status.UpdatableDrivers, driver => Assert.True(driver.NeedUpdate));
            Assert.True(status.IsAllDriversSelected);

            status.UpdatableDrivers[1].NeedUpdate = false;
            // The header is three-state: true when all are ticked, and null when only some are, as
            // here with 2 of 3.
            Assert.Null(status.IsAllDriversSelected);
            Assert.Equal(2, status.CheckedInstallDriverCount);
            Assert.Contains(nameof(status.IsAllDriversSelected), changed);

            // Setting the header to null clears every tick, so it then reads false and the count
            // falls from 2 to 0.
            status.IsAllDriversSelected = null;
            Assert.False(status.IsAllDriversSelected);
            Assert.Equal(0, status.CheckedInstallDriverCount);

            // Setting it to true ticks all three again.
            status.IsAllDriversSelected = true;
            Assert.Equal(3, status.CheckedInstallDriverCount);
        }

        [Fact]
        public void AModelWithNothingToOfferEndsAtOnce()
        {
            Catalogue.Write(new[] { Catalogue.Driver(1, "Unmatched Audio", "HW_ID", hwIds: new[] { @"PCI\VEN_9" }) }, new Dictionary<string, int[]> { ["Audio"] = new[] { 1 } });
            var navigation = new NavigationRecorder();
            var status = Catalogue.NewLocator(new TestMachineInfo(), navigation).StatusPresentation;

            // Entry 1 names a hardware ID no device has, so nothing is offered. The test expects
            // the check to jump straight to the completion page as finished.
            status.GetUpdateDrivers.Execute(Catalogue.Model);

            Assert.Equal(new[] { "Views/InstallationCompletePage.xaml" }, navigation.Pages);
            Assert.Equal(UpdateCompletionStatus.Finished, status.CompleteStatus);
        }

        [Fact]
        public void FactoryModeIsReadFromTheProcessFlowSectionAndInstallsWithoutATick()
        {
            // The INI file's folder may not exist on a fresh host, so it is created here, and the
            // file is deleted in finally.
            var iniPath = AppParameter.AsProcFCFilePath + ".ini";
            Directory.CreateDirectory(Path.GetDirectoryName(iniPath));
            WriteThreeCameras();
            var navigation = new NavigationRecorder();
            var locator = Catalogue.NewLocator(new TestMachineInfo(), navigation);
            var status = locator.StatusPresentation;
            try
            {
                // Only the ProcessFlow section counts. Finished = 1 there gives false although
                // [Other] says 0, and the swapped content below gives true.
                File.WriteAllText(iniPath, "[Other]\nFinished = 0\n[ProcessFlow]\nFinished = 1\n");
                Assert.False(status.CheckFactoryMode());
                File.WriteAllText(iniPath, "[Other]\nFinished = 1\n[ProcessFlow]\nFinished = 0\n");
                status.IsFactoryMode = status.CheckFactoryMode();

                // In factory mode the check is expected to go past the selection page to the
                // installing page with all three entries, with no tick set by the test.
                status.GetUpdateDrivers.Execute(Catalogue.Model);

                Assert.True(status.IsFactoryMode);
                Assert.Equal(new[] { "Views/SelectionPage.xaml", "Views/InstallingPage.xaml" }, navigation.Pages);
                Assert.Equal(3, status.UpdatableDrivers.Count);
            }
            finally
            {
                // The installs begun above run on the locator's TaskConsumer, which is disposed
                // here whether or not an assertion failed.
                locator.TaskConsumer.Dispose();
                File.Delete(iniPath);
            }
        }

        /// <summary>
        /// Writes the saved driver list for a restart: the model name plus each driver's name and
        /// tick, in the given order.
        /// </summary>
        private static void WriteDriverList(params (string name, bool ticked)[] drivers)
            => File.WriteAllText(AppParameter.DriverListPath, JsonConvert.SerializeObject(new SystemDriver
            {
                SupportedModel = Catalogue.Model,
                DriverList = drivers.Select(x => new SystemDriverContent { DriverName = x.name, IsUpdate = x.ticked }).ToList()
            }));

        [Fact]
        public void ARestartResumesTheTickedDriversThatAreNotInstalled()
        {
            WriteThreeCameras();
            WriteDriverList(("Camera A", true), ("Camera B", false), ("Camera C", true));
            Catalogue.WriteInstalled("Camera C");
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;

            // Camera B was unticked and Camera C is recorded as installed, so only Camera A is
            // left to resume, and the run counts as neither a first launch nor complete.
            Assert.True(status.CheckNotInstallDriverAndRequiredJsonFileExist());

            Assert.False(status.IsFirstLaunch);
            Assert.False(status.IsUpdateComplete);
            Assert.Equal(new[] { "Camera A" }, status.UpdatableDrivers.Select(x => x.Name));
        }

        [Fact]
        public void ARestartWithNothingLeftFinishesTheRun()
        {
            WriteThreeCameras();
            WriteDriverList(("Camera A", false), ("Camera B", false), ("Camera C", true));
            Catalogue.WriteInstalled("Camera C");
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;

            // No ticked driver is left uninstalled, so the check is expected to end the run as
            // finished and delete the saved driver list.
            Assert.True(status.CheckNotInstallDriverAndRequiredJsonFileExist());

            Assert.True(status.IsUpdateComplete);
            Assert.Equal(UpdateCompletionStatus.Finished, status.CompleteStatus);
            Assert.False(File.Exists(AppParameter.DriverListPath));
        }

        [Fact]
        public void AMissingCatalogueFailsTheStartCheck()
        {
            WriteThreeCameras();
            var status = Catalogue.NewLocator(new TestMachineInfo()).StatusPresentation;
            // Deleted after the locator is built, so the start check itself must find the
            // catalogue missing and return false.
            File.Delete(AppParameter.ConfigPath);

            Assert.False(status.CheckNotInstallDriverAndRequiredJsonFileExist());
        }

        [Fact]
        public void TheModelListIsTheCataloguesAndTheMachinesModelIsSelected()
        {
            // ids.json lists "Other" first and the machine's model second, which gives the
            // expected selected index of 1.
            File.WriteAllText(AppParameter.IdsPath, JsonConvert.SerializeObject(new Dictionary<string, object> { ["Other"] = new { }, [Catalogue.Model] = new { } }));
            var osPath = Path.Combine(AppParameter.AssemblyRootPath, "os.json");
            // os.json names an OS other than Catalogue.Os, the one TestMachineInfo reports, and
            // the test expects IsValidOS to be false. The file sits at the assembly root, so
            // finally deletes it.
            File.WriteAllText(osPath, "{ \"os_version\": \"Windows 10 Pro\" }");
            try
            {
                var config = Catalogue.NewLocator(new TestMachineInfo()).VALTELORConfigInfoViewModel;

                Assert.Equal(new[] { "Other", Catalogue.Model }, config.SupportedModels);
                Assert.Equal(Catalogue.Model, config.SelectedSupportedModel);
                Assert.Equal(1, config.SelectedSupportedModelIndex);
                Assert.False(config.IsValidOS);
            }
            finally
            {
                File.Delete(osPath);
            }
        }
    }
}
