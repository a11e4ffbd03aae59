/*
 * Holds the wizard's shared objects. The three services come in through the constructor; every
 * other model or view model is built the first time its property is read, and that same instance
 * is returned after. Reading one property can build others first: StatusPresentation builds
 * TaskConsumer and VALTELORConfigInfoViewModel, which builds SystemInfoPresentation, and Restart
 * builds StatusPresentation. Each object that takes a service gets the locator's own instance.
 */
using CCSharpUtils.Environment;
using CCSharpUtils.IO;
using CCSharpUtils.Registry;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models;
using VALTELOR.Models.Interfaces;
using VALTELOR.Models.Update;
using VALTELOR.Utilities;
using System;
using System.Collections.Generic;

namespace VALTELOR.ViewModels
{
    /// <summary>
    /// Joins the wizard's models and view models. Each one is made on first use, because their
    /// field initialisers read the shared locator while it is building them.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Each field stays null until its property is first read and is never reset afterwards.
        /// </summary>
        private SystemInfoViewModel _systemInfoPresentation;
        private VALTELORConfigInfoViewModel _valtelorConfigInfoViewModel;
        private ITaskConsumer _taskConsumer;
        private StatusViewModel _statusPresentation;
        private RestartViewModel _restart;
        private IServerRepackDrivers _driverSelectionVM;

        /// <summary>
        /// Only stores the services, so the properties below can use them whenever they are first
        /// read.
        /// </summary>
        public ViewModelLocator(IMachineInfo machineInfo, INavigationService navigationService, IDialogService dialogService)
        {
            MachineInfo = machineInfo;
            NavigationService = navigationService;
            DialogService = dialogService;
        }

        public IMachineInfo MachineInfo { get; }

        public INavigationService NavigationService { get; }

        public IDialogService DialogService { get; }

        public SystemInfoViewModel SystemInfoPresentation
            => _systemInfoPresentation ??= new SystemInfoViewModel(new SystemInfoModel(MachineInfo));

        public VALTELORConfigInfoViewModel VALTELORConfigInfoViewModel
            => _valtelorConfigInfoViewModel ??= new VALTELORConfigInfoViewModel(SystemInfoPresentation);

        /// <summary>
        /// One priority level per DriverSeverity value, since a driver's Priority is its severity's
        /// ordinal.
        /// </summary>
        public ITaskConsumer TaskConsumer
            => _taskConsumer ??= new TaskConsumer(Enum.GetValues<DriverSeverity>().Length);

        /// <summary>
        /// The status view model shares TaskConsumer and VALTELORConfigInfoViewModel with every
        /// other reader of the locator. RefilterDriver gets its own RemoteHardwareDriverFilter, a
        /// separate object from the one in DriverChecker's list.
        /// </summary>
        public StatusViewModel StatusPresentation
            => _statusPresentation ??= new StatusViewModel(
                TaskConsumer,
                new DriverChecker(new IDriverFilter[]
                {
                    new RemoteHardwareDriverFilter(MachineInfo),
                    new RemoteSoftwareDriverFilter(new LocalMachineRegistry()),
                    new RemoteInfSoftwareDriverFilter(),
                    new RemoteUnknownDriverFilter()
                }, MachineInfo),
                NavigationService,
                DialogService,
                new RefilterDriver(new RemoteHardwareDriverFilter(MachineInfo), MachineInfo),
                VALTELORConfigInfoViewModel);

        /// <summary>
        /// RestartViewModel calls nothing of its IEnvironment, so none is handed in.
        /// </summary>
        public RestartViewModel Restart
            => _restart ??= new RestartViewModel(
                StatusPresentation,
                DialogService,
                new JsonFileStream<SystemDriver>(),
                new JsonFileStream<Dictionary<string, InstalledDriver>>(),
                new MessageHelperDialogMessage(),
                null,
                new OperationSystem(),
                new LocalMachineRegistry());

        /// <summary>
        /// Built with no arguments, so it draws on no service or other view model of the locator.
        /// </summary>
        public IServerRepackDrivers DriverSelectionVM
            => _driverSelectionVM ??= new FakeDriverSelectionViewModel();
    }
}
