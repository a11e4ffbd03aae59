using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models;
using VALTELOR.Models.Update;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace VALTELOR.ViewModels
{
    /// <summary>
    /// One offered driver: a row of the selection and installing pages, and the task that
    /// TaskConsumer downloads, validates and installs.
    /// </summary>
    public class UpdatableDriverViewModel : ObservableObject, IUpdatable
    {
        private readonly ITaskConsumer _taskConsumer;
        private readonly ManualResetEventSlim _resumed = new ManualResetEventSlim(true);
        /// <summary>
        /// Starts ticked, so factory mode installs every offered driver without showing the list.
        /// </summary>
        private bool _needUpdate = true;
        private UpdateState _state;
        private UpdateErrorCode _errorCode;

        public UpdatableDriverViewModel(ITaskConsumer taskConsumer, UpdatableDriver driver)
        {
            _taskConsumer = taskConsumer;
            Driver = driver;
            Update = new RelayCommand(() => _taskConsumer.Enqueue(this));
        }

        public UpdatableDriver Driver { get; }
        public string Name => Driver.Name;
        public string Version => Driver.Version;
        public int Priority => Driver.Priority;
        public string ProductCode => Driver.ProductCode;
        public double FileSize => Driver.FileSize;
        public string PackageDownloadLink => Driver.PackageDownloadPath;
        public bool IsCanceled { get; private set; }
        public RelayCommand Update { get; }

        public bool NeedUpdate
        {
            get => _needUpdate;
            set => SetProperty(ref _needUpdate, value);
        }

        public UpdateState State
        {
            get => _state;
            private set => SetProperty(ref _state, value);
        }

        public UpdateErrorCode ErrorCode
        {
            get => _errorCode;
            private set => SetProperty(ref _errorCode, value);
        }

        /// <summary>
        /// The folder of the install command, where DriverUpdater looks for it.
        /// </summary>
        private string PackageFolder => Path.Combine(AppParameter.AssemblyRootPath, Path.GetDirectoryName(Driver.InstallBatchFilePath));

        /// <summary>
        /// The package is kept in the vendor folder, above the folder it is extracted to.
        /// </summary>
        private string PackageFilePath => Path.Combine(Path.GetDirectoryName(PackageFolder), Path.GetFileName(PackageDownloadLink));

        /// <summary>
        /// Reads the link (http, https or file) into the package file. A network fault arrives as
        /// WebException; a cancel as OperationCanceledException.
        /// </summary>
        public void Download()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PackageFilePath));
#pragma warning disable SYSLIB0014 // WebRequest reads file:// links as well as http(s) ones.
            using var response = WebRequest.Create(PackageDownloadLink).GetResponse();
#pragma warning restore SYSLIB0014
            using var source = response.GetResponseStream();
            using var target = File.Create(PackageFilePath);
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                _resumed.Wait();
                if (IsCanceled)
                {
                    throw new OperationCanceledException();
                }
                target.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// The package's SHA-256 must start with the hash part of its name, case ignored.
        /// </summary>
        public bool Validate()
        {
            using var package = File.OpenRead(PackageFilePath);
            return Convert.ToHexString(SHA256.HashData(package)).StartsWith(Driver.SHA256, StringComparison.OrdinalIgnoreCase);
        }

        public void Pause() => _resumed.Reset();

        public void Resume() => _resumed.Set();

        public void CancelDownload() => IsCanceled = true;

        /// <summary>
        /// Extracts the package over its folder, uninstalls the old version where the driver asks
        /// for it, then runs the install command.
        /// </summary>
        public void Install()
        {
            SetUpdateState(UpdateState.Installing);
            ZipFile.ExtractToDirectory(PackageFilePath, PackageFolder, true);
            var driverUpdater = new DriverUpdater();
            if (Driver.NeedUninstallBeforeInstall)
            {
                driverUpdater.Uninstall(Driver);
            }
            driverUpdater.Install(Driver);
            SetUpdateState(UpdateState.Finished);
        }

        public void SetUpdateFailed(UpdateErrorCode errorCode)
        {
            ErrorCode = errorCode;
            State = UpdateState.Failed;
        }

        public void SetUpdateState(UpdateState updateState) => State = updateState;

        public ErrorDriver GetErrorDriver() => ErrorCode == UpdateErrorCode.NoError ? null : new ErrorDriver(this);

        public override string ToString() => $"{Name} {Version}";
    }
}
