using CCSharpUtils.Diagnostics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models.Update;
using VALTELOR.ViewModels;
using Xunit;

namespace VALTELOR.Tests
{
    public class InstallJobTests
    {
        /// <summary>
        /// Packs an install command that runs the given shell lines first, leaves installed.txt in
        /// its folder and exits with the given code, and returns the package's file:// link, named
        /// with a hash that is right or not.
        /// </summary>
        private static string MakePackage(string name, int exitCode, bool rightHash = true, string firstLines = "")
        {
            // Each package gets its own temporary folder, so equal names in different tests do not
            // collide.
            var work = Directory.CreateTempSubdirectory().FullName;
            var zip = Path.Combine(work, "package.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                var script = archive.CreateEntry("install.sh");
                // rwx for the owner, so that the extracted script can be run.
                script.ExternalAttributes = Convert.ToInt32("700", 8) << 16;
                using var writer = new StreamWriter(script.Open());
                // firstLines run before the marker is written, so a test can make the script wait
                // or log before it ends.
                writer.Write($"#!/bin/sh\n{firstLines}echo ran > installed.txt\nexit {exitCode}\n");
            }
            // The hash is the first 16 hex digits of the zip's SHA-256 in lower case, taken before
            // the rename on the same bytes. A package meant to fail gets "0000" instead.
            var hash = rightHash ? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(zip)))[..16].ToLowerInvariant() : "0000";
            // For example "Tool_V1.0_001_<hash>.zip", which the rule tests show parses to driver
            // name Tool, version 1.0, serial 001 and file name Tool_V1.0_001.
            var package = Path.Combine(work, $"{name}_V1.0_001_{hash}.zip");
            File.Move(zip, package);
            return new Uri(package).AbsoluteUri;
        }

        /// <summary>
        /// Deletes the folder that the driver's package is extracted to, left by an earlier test,
        /// and returns its path.
        /// </summary>
        private static string ClearPackageFolder(object catalogueEntry)
        {
            var response = Catalogue.Response(catalogueEntry);
            // Builds the folder the package is expected to be extracted to: assembly root,
            // internal category, vendor, then the file name parsed from the link. Here that is
            // Drivers/Vendor/<name>_V1.0_001.
            var packageFolder = Path.Combine(AppParameter.AssemblyRootPath, response.Internal_category, response.Vendor, response.FileName);
            if (Directory.Exists(packageFolder))
            {
                Directory.Delete(packageFolder, true);
            }
            return packageFolder;
        }

        /// <summary>
        /// Runs one driver's Update through the locator's TaskConsumer and waits for its end.
        /// </summary>
        private static async Task<(UpdatableDriverViewModel driver, bool done, bool finished, string packageFolder)> Update(object catalogueEntry)
        {
            var response = Catalogue.Response(catalogueEntry);
            var packageFolder = ClearPackageFolder(catalogueEntry);
            var consumer = Catalogue.NewLocator(new TestMachineInfo()).TaskConsumer;
            var driver = new UpdatableDriverViewModel(consumer, new UpdatableDriver(response));
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            // thread that raises the consumer's event.
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps the first outcome, so a second event can neither throw nor
            // overwrite it.
            consumer.UpdateDone += task => ended.TrySetResult(true);
            consumer.UpdateError += task => ended.TrySetResult(false);
            try
            {
                driver.Update.Execute(null);
                // WaitAsync throws TimeoutException after 30 seconds if neither event comes, so a
                // stuck install fails the test instead of hanging it.
                var done = await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
                // IsFinished is read after the event, so each test can check that its one ended
                // driver also ends the batch.
                return (driver, done, consumer.IsFinished, packageFolder);
            }
            finally
            {
                // A fresh consumer is made per call and disposed on every path, a timeout
                // included.
                consumer.Dispose();
            }
        }

        [Fact]
        public async Task DownloadsChecksExtractsAndRunsTheInstallCommand()
        {
            var link = MakePackage("Tool", 0);

            var (driver, done, finished, packageFolder) = await Update(Catalogue.Driver(1, "Tool", "Unknown", link: link));

            Assert.True(done);
            Assert.True(finished);
            Assert.Equal(UpdateState.Finished, driver.State);
            Assert.Equal(UpdateErrorCode.NoError, driver.ErrorCode);
            // The marker in the package folder shows that the script ran there after download,
            // hash check and extraction.
            Assert.True(File.Exists(Path.Combine(packageFolder, "installed.txt")));
        }

        [Fact]
        public async Task APackageWhoseHashDiffersIsNotInstalledAndEndsTheBatch()
        {
            var link = MakePackage("Corrupt", 0, rightHash: false);

            var (driver, done, finished, packageFolder) = await Update(Catalogue.Driver(1, "Corrupt", "Unknown", link: link));

            Assert.False(done);
            Assert.True(finished);
            Assert.Equal(UpdateErrorCode.DownloadedDataCorrupted, driver.ErrorCode);
            Assert.Equal(UpdateState.Failed, driver.State);
            // With a wrong hash the test expects nothing extracted at all, as well as the error
            // code and failed state.
            Assert.False(Directory.Exists(packageFolder));
        }

        /// <summary>
        /// A script exiting with 1 is expected to give UnknownError. An install command naming a
        /// file the package lacks is expected to give CannotFindFileSpecified. Both fail the driver
        /// and finish the batch.
        /// </summary>
        [Theory]
        [InlineData(1, "install.sh", UpdateErrorCode.UnknownError)]
        [InlineData(0, "missing.sh", UpdateErrorCode.CannotFindFileSpecified)]
        public async Task AFailingOrMissingInstallCommandFailsTheDriver(int exitCode, string installCommand, UpdateErrorCode expectedError)
        {
            var link = MakePackage("Outcome", exitCode);

            var (driver, done, finished, packageFolder) = await Update(Catalogue.Driver(1, "Outcome", "Unknown", link: link, install: installCommand));

            Assert.False(done);
            Assert.True(finished);
            Assert.Equal(expectedError, driver.ErrorCode);
            Assert.Equal(UpdateState.Failed, driver.State);
        }

        /// <summary>
        /// Waits up to 30 seconds for the condition, which must then hold.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            // Polls every 20 ms for up to 30 seconds, then checks once more so that a condition
            // that never held fails the assertion.
            var deadline = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < deadline)
            {
                await Task.Delay(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task ACancelledDriverDoesNotHoldTheBatch()
        {
            var consumer = Catalogue.NewLocator(new TestMachineInfo()).TaskConsumer;
            var driver = new UpdatableDriverViewModel(consumer, new UpdatableDriver(Catalogue.Response(Catalogue.Driver(1, "Cancelled", "Unknown", link: MakePackage("Cancelled", 0)))));
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            consumer.UpdateCanceled += task => cancelled.TrySetResult(true);
            try
            {
                // Cancelled before Update runs, so the test expects UpdateCanceled and a finished
                // batch rather than a batch left waiting on this driver.
                driver.CancelDownload();
                driver.Update.Execute(null);
                await cancelled.Task.WaitAsync(TimeSpan.FromSeconds(30));

                Assert.True(consumer.IsFinished);
            }
            finally
            {
                consumer.Dispose();
            }
        }

        /// <summary>
        /// The first driver's install waits for a file, so the second waits for the install slot
        /// and the low one stays in the install queue while the urgent one is queued after it.
        /// </summary>
        [Fact]
        public async Task AMoreUrgentDriverQueuedLaterInstallsBeforeALessUrgentOne()
        {
            var work = Directory.CreateTempSubdirectory().FullName;
            var go = Path.Combine(work, "go");
            var order = Path.Combine(work, "order.txt");
            var consumer = Catalogue.NewLocator(new TestMachineInfo()).TaskConsumer;
            var downloaded = new ConcurrentBag<string>();
            var installed = new ConcurrentBag<string>();
            // ProductCode is matched against the entry id as a string, so "3" below is the LOW
            // driver.
            consumer.DownloadDone += task => downloaded.Add(task.ProductCode);
            consumer.UpdateDone += task => installed.Add(task.ProductCode);
            // Each script appends its id to order.txt, so the file's lines give the order of
            // installs.
            UpdatableDriverViewModel Driver(int id, string severity, string firstLines = "")
                => new UpdatableDriverViewModel(consumer, new UpdatableDriver(Catalogue.Response(Catalogue.Driver(id, $"Queued{id}", "Unknown", severity: severity,
                    link: MakePackage($"Queued{id}", 0, firstLines: firstLines + $"echo {id} >> {order}\n")))));
            try
            {
                // Driver 1 looks for the go file up to 600 times, 0.05 s apart, which is about 30
                // seconds. A failed test thus cannot leave the script running much longer than
                // that.
                Driver(1, "HIGH", $"for i in $(seq 600); do [ -f {go} ] && break; sleep 0.05; done\n").Update.Execute(null);
                Driver(2, "HIGH").Update.Execute(null);
                Driver(3, "LOW").Update.Execute(null);
                // Waiting for 3's download before queueing 4 makes sure the LOW driver is already
                // in the install queue when the HIGH one arrives.
                await Until(() => downloaded.Contains("3"));
                Driver(4, "HIGH").Update.Execute(null);
                await Until(() => downloaded.Contains("4"));
                // Only now is driver 1 released, with 2, 3 and 4 all waiting. The expected order
                // puts 4 (HIGH) ahead of 3 (LOW) though 4 came later.
                File.WriteAllText(go, "");

                await Until(() => installed.Count == 4);
                Assert.Equal(new[] { "1", "2", "4", "3" }, File.ReadAllLines(order));
            }
            finally
            {
                // Written again in finally so that driver 1's script stops waiting even when an
                // assertion above failed.
                File.WriteAllText(go, "");
                consumer.Dispose();
            }
        }

        [Fact]
        public async Task TheErrorReportListsTheFailedDriverAndUntickedOnesAreNotQueued()
        {
            var unticked = Catalogue.Driver(3, "Unticked", "Unknown", link: MakePackage("Unticked", 0));
            // Cleared before the run, so its absence afterwards means the unticked package was
            // never extracted.
            var untickedFolder = ClearPackageFolder(unticked);
            Catalogue.Write(new[] { Catalogue.Driver(1, "Good", "Unknown", link: MakePackage("Good", 0)), Catalogue.Driver(2, "Corrupt", "Unknown", link: MakePackage("Corrupt", 0, rightHash: false)), unticked },
                new Dictionary<string, int[]> { ["Camera"] = new[] { 1, 2, 3 } });
            var locator = Catalogue.NewLocator(new TestMachineInfo());
            var status = locator.StatusPresentation;
            try
            {
                status.GetUpdateDrivers.Execute(Catalogue.Model);
                // Unticked after the check has offered and ticked all three, and before the update
                // starts.
                status.UpdatableDrivers.Single(x => x.Name == "Unticked").NeedUpdate = false;

                status.UpdateDrivers.Execute(null);
                // Every ticked driver must have ended too: one may not be queued yet when the other ends.
                await Until(() => locator.TaskConsumer.IsFinished && status.UpdatableDrivers.All(x => x.State == UpdateState.Finished || x.State == UpdateState.Failed));

                Assert.Equal(UpdateState.Finished, status.UpdatableDrivers.Single(x => x.Name == "Good").State);
                // The test expects unticked drivers to be dropped from the list once the update
                // starts.
                Assert.DoesNotContain(status.UpdatableDrivers, x => x.Name == "Unticked");
                Assert.False(Directory.Exists(untickedFolder));
                var error = Assert.Single(status.ErrorInformation.ErrorList);
                // The version is "1.0" because a link is given, and it is parsed from the package
                // name rather than taken from the catalogue default 2.0.
                Assert.Equal(("Corrupt", "1.0", "00000003"), (error.DriverName, error.Version, error.ErrorCode));
            }
            finally
            {
                locator.TaskConsumer.Dispose();
            }
        }

        /// <summary>
        /// Ends as a Windows installer would; a Linux process cannot exit with 3010.
        /// </summary>
        private class ExitingProcess : IProcess
        {
            /// <summary>
            /// Starts nothing and reports 3010 with an empty message, whatever the start info says.
            /// </summary>
            public int StartProcess(ProcessStartInfo processStartInfo, out string message)
            {
                message = "";
                return 3010;
            }
        }

        [Fact]
        public void ExitCode3010CountsAsInstalled()
        {
            // Install gets a real but empty file, so only the exit code can decide the outcome.
            var installer = Path.Combine(Directory.CreateTempSubdirectory().FullName, "setup.exe");
            File.WriteAllText(installer, "");

            // There is no assertion: the test passes as long as Install returns without throwing
            // on exit code 3010.
            new ExecutableUpdater(new ExitingProcess()).Install(installer, "");
        }
    }
}
