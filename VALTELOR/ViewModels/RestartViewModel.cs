/*
 * Ends a driver update run. The Reboot command reads flags from the shared StatusViewModel. If the
 * update has already finished, it closes the app. Otherwise it may save the recorded driver list
 * and register the app to run once after restart, then reboots. In factory mode the reboot runs
 * immediately; otherwise it is handed to a dialog as its post action. RebootWithoutRegistry
 * restarts directly, skipping both the file write and the run-once entry.
 */
using CCSharpUtils.Environment;
using CCSharpUtils.IO;
using CCSharpUtils.Registry;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VALTELOR.Enums;
using VALTELOR.Kernel.Parameter;
using VALTELOR.Models;
using VALTELOR.Models.Interfaces;
using VALTELOR.Utilities;
using NLog;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR.ViewModels
{
    public class RestartViewModel : ObservableObject
    {
        public RestartViewModel(
            StatusViewModel statusViewModel,
            IDialogService dialogService,
            IFileStream<SystemDriver> fileStream,
            IFileStream<Dictionary<string, InstalledDriver>> fileStreamInstalledDriver,
            IMessageHelperDialogMessage messageHelperDialogMessage,
            IEnvironment environment,
            IOperationSystem operationSystem,
            IRegistry registry)
        {
            _dialogService = dialogService;
            _statusViewModel = statusViewModel;
            _messageHelperDialogMessage = messageHelperDialogMessage;
            _operationSystem = operationSystem;
            _fileStream = fileStream;
            _fileStreamInstalledDriver = fileStreamInstalledDriver;
            _registry = registry;

            // Reboot stays null until this runs, so the command exists once construction ends.
            SetupCommand();
        }

        public RelayCommand Reboot { get; set; }
        public void RebootWithoutRegistry()
        {
            _operationSystem.Reboot();
        }
        private void SetupCommand()
        {
            Reboot = new RelayCommand(RebootCommand);
        }
        private void RebootCommand()
        {
            // A finished update needs no restart, so the app shuts down instead; either flag alone
            // is enough.
            if (_statusViewModel.IsUpdateComplete || _statusViewModel.CompleteStatus == UpdateCompletionStatus.Finished)
            {
                _logger.Info($"Close app when Update driver complete");
                Application.Current.Shutdown();
                return;
            }


            // The recorded list is written before any dialog or reboot, so it is on disk before
            // the machine restarts.
            if (!_statusViewModel.IsShowingAllDrivers)
            {
                _fileStream.WriteFile(_statusViewModel.RecordedSystemDrivers, AppParameter.DriverListPath);
            }

            // The hint differs between first launch and later runs; it is built even in factory
            // mode, where it is never shown.
            DialogMessage message = _statusViewModel.IsFirstLaunch ? _messageHelperDialogMessage.ReturnGetRestartHint() : _messageHelperDialogMessage.ReturnGetFinishInstallingDriverAndRestartHint();
            if (_statusViewModel.IsFactoryMode)
            {
                PostAction();
                return;
            }
            // The reboot is deferred to the dialog's post action rather than run here.
            message.PostAction = PostAction;
            _dialogService.ShowMessage(message);

            void PostAction()
            {
                _logger.Info($"Registry Runonce and Rebooting");
                if (!_statusViewModel.IsShowingAllDrivers)
                {
                    // The run-once entry is added only when the driver list was written, and the
                    // executable path is quoted so paths with spaces stay whole.
                    SpecificPathRegistryHelper.RunApplicationOnceAfterRebooting(_registry, "\"" + Process.GetCurrentProcess().MainModule!.FileName + "\"");
                }
                _operationSystem.Reboot();
            }
        }

        private readonly IFileStream<SystemDriver> _fileStream;
        private readonly IFileStream<Dictionary<string, InstalledDriver>> _fileStreamInstalledDriver;
        private readonly IDialogService _dialogService;
        private readonly IOperationSystem _operationSystem;
        private readonly IRegistry _registry;
        private readonly StatusViewModel _statusViewModel;
        private readonly IMessageHelperDialogMessage _messageHelperDialogMessage = new MessageHelperDialogMessage();
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
