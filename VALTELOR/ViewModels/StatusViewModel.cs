/*
 * Runs the driver-update workflow for a supported model. It checks the config and ids JSON files,
 * then builds the UpdatableDriverViewModel rows from the update checker's candidates. Those
 * candidates are filtered against the recorded driver list (entries marked not to update) and
 * against the installed-driver record for that model, matched by name and version. Checked rows
 * are then started on background tasks, and the task consumer's done and error events lead to
 * completion handling on the WPF dispatcher. That handling merges the new versions into the
 * installed-driver record, writes it unless all drivers are shown, and navigates to the completion
 * page. Factory mode is kept as the Finished key of the ProcessFlow section in an .ini file, and
 * switching it also edits a Run registry value or triggers a reboot.
 */
using VALTELOR.Enums;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models;
using VALTELOR.Models.Interfaces;
using VALTELOR.Models.Update;
using VALTELOR.Utilities;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CCSharpUtils.Registry;
using VALTELOR.Kernel.Parameter;
using Microsoft.Win32;
using System.Windows.Input;
using CCSharpUtils.IO;
using System.ComponentModel;
using System.Windows.Threading;
namespace VALTELOR.ViewModels
{
    public class StatusViewModel : ObservableRecipient
    {
        /// <summary>
        /// Shared by every instance of this view model.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Reads the recorded driver list (model plus per-driver IsUpdate flags) from
        /// AppParameter.DriverListPath.
        /// </summary>
        private static readonly IFileStream<SystemDriver> _fileStream = new JsonFileStream<SystemDriver>();
        /// <summary>
        /// Reads and writes the installed-driver record, keyed by supported model name.
        /// </summary>
        private static readonly IFileStream<Dictionary<string, InstalledDriver>> _fileStreamInstalledDriver = new JsonFileStream<Dictionary<string, InstalledDriver>>();
        private readonly IRefilterDriver _refilterDriver;
        private readonly IDispatcherController _dispatcher;
        private readonly ITaskConsumer _taskConsumer;
        private readonly IUpdateCheckable _updateChecker;
        private readonly INavigationService _navigationService;
        private readonly IDialogService _dialogService;
        private readonly VALTELORConfigInfoViewModel _valtelorConfigInfoViewModel;
        /// <summary>
        /// True from the moment updates are started until completion handling sees the task
        /// consumer finished. Completion handling also uses it to ignore callbacks that arrive
        /// after the batch has ended.
        /// </summary>
        private bool _isUpdating;
        private bool _isInitializedLocalInf = true;
        private List<UpdatableDriverViewModel> _updatableDrivers = new List<UpdatableDriverViewModel>();
        private ViewModelLocator _viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();
        /// <summary>
        /// The ini path shares its base path with the executable that ChangeFactoryMode registers
        /// to run at startup.
        /// </summary>
        private string _iniFilePath = (AppParameter.AsProcFCFilePath+".ini");
        private string _sectionName = "ProcessFlow";
        /// <summary>
        /// Key inside the ProcessFlow section: a value of "0" means factory mode and "1" means
        /// normal mode.
        /// </summary>
        private string _inikey = "Finished";
        private string _selectedModel;
        public StatusViewModel(
            ITaskConsumer taskConsumer,
            IUpdateCheckable updateChecker,
            INavigationService navigationService,
            IDialogService dialogService,
            IRefilterDriver refilterDriver,
            VALTELORConfigInfoViewModel valtelorConfigInfoViewModel)
        {
            _refilterDriver = refilterDriver;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _taskConsumer = taskConsumer;
            _updateChecker = updateChecker;
            _valtelorConfigInfoViewModel = valtelorConfigInfoViewModel;
            // Done and error events go to the same handler, so a failed driver still counts toward
            // finishing the batch.
            _taskConsumer.UpdateDone += (doneTask) => { OnDriverUpdateDone(doneTask); };
            _taskConsumer.UpdateError += (doneTask) => { OnDriverUpdateDone(doneTask); };
            // Gives RecordedSystemDrivers a non-null value before any driver list file has been
            // read.
            RecordedSystemDrivers = new SystemDriver();
            SetupCommand();
        }

        public bool IsUpdating
        {
            get => _isUpdating;
            set => SetProperty(ref _isUpdating, value);
        }

        public bool HasAnyFinishedDriverUpdates { get; private set; }
        /// <summary>
        /// Reading this runs the full check with isProperty true. It rereads the files and may
        /// replace UpdatableDrivers, but it never deletes the driver list file.
        /// </summary>
        public bool IsCheckedNotInstallDriver { get => CheckNotInstallDriverAndRequiredJsonFileExist(true); }
        public bool IsInitializedLocalInf { get => _isInitializedLocalInf; set => SetProperty(ref _isInitializedLocalInf, value); }
        public bool IsFactoryMode { get; set; }
        /// <summary>
        /// The getter copies the config value into the update checker on every read, so candidate
        /// lookups use the same setting that the UI shows.
        /// </summary>
        public bool IsShowingAllDrivers
        {
            get
            {
                _updateChecker.IsShowingAllDrivers = _valtelorConfigInfoViewModel.IsShowingAllDrivers;
                return _valtelorConfigInfoViewModel.IsShowingAllDrivers;
            }
            set
            {
                _updateChecker.IsShowingAllDrivers = value;
                _valtelorConfigInfoViewModel.IsShowingAllDrivers = value;
            }
        }
        public RelayCommand<string> GetUpdateDrivers { get; set; }
        public RelayCommand UpdateDrivers { get; private set; }
        public KeyEventHandler WindowPreviewDownEventHandler { get; set; }
        public SystemDriver RecordedSystemDrivers { get; set; }
        public Dictionary<string, InstalledDriver> InstalledDriverDictionary { get; set; }
        public List<UpdatableDriverViewModel> UpdatableDrivers
        {
            // Each new row gets a PropertyChanged subscription so the header checkbox and the
            // counters refresh when a row changes.
            get => _updatableDrivers; set
            {
                SetProperty(ref _updatableDrivers, value);
                foreach (var target in _updatableDrivers)
                {
                    target.PropertyChanged += OnUpdateTargetPresentationPropertyChanged;
                }
            }
        }
        /// <summary>
        /// Built fresh on every read from the rows whose GetErrorDriver returns non-null.
        /// </summary>
        public List<ErrorDriver> ErrorDriverList
        {
            get
            {
                List<ErrorDriver> errorDrivers = new List<ErrorDriver>();
                foreach (UpdatableDriverViewModel driver in _updatableDrivers)
                {
                    ErrorDriver errorDriver = driver.GetErrorDriver();
                    if (errorDriver != null)
                    {
                        errorDrivers.Add(errorDriver);
                    }
                }
                return errorDrivers;
            }
        }
        public ErrorInfo ErrorInformation { get => new ErrorInfo(ErrorDriverList); }
        /// <summary>
        /// Three-state header checkbox: true when all rows are checked, null when only some are,
        /// and false when none are. Setting it to null unchecks every row.
        /// </summary>
        public bool? IsAllDriversSelected
        {
            get =>
                GetCheckedStatusOfHeaderCheckbox(UpdatableDrivers);

            set => SetCheckedStatusOfChildCheckboxes(UpdatableDrivers, value);
        }

        public bool IsFirstLaunch { get; set; }
        public bool IsUpdateComplete { get; set; }
        public bool IsUnstalledDialogShowed { get; set; }
        /// <summary>
        /// These counts are recomputed on each read. Their change notifications come from
        /// OnUpdateTargetPresentationPropertyChanged.
        /// </summary>
        public int InstalledDriverCount { get => GetInstalledDriverCount(UpdatableDrivers); }
        public int NotInstalledDriverCount { get => GetNotInstalledDriverCount(UpdatableDrivers); }
        public int CheckedInstallDriverCount { get => GetCheckedInstallDriverCount(UpdatableDrivers); }
        public UpdateCompletionStatus CompleteStatus { get; set; }
        /// <summary>
        /// True as soon as any row ends with an error code other than NoError.
        /// </summary>
        public bool HasErrorsOccured => _updatableDrivers.Any(x => x.ErrorCode != UpdateErrorCode.NoError);
        /// <summary>
        /// Returns false when either file is missing or either one fails to deserialize, and true
        /// otherwise. The deserialized values are discarded, so parsing only validates their
        /// format. Afterwards it either marks a first launch or restores the rows from the recorded
        /// driver list.
        /// </summary>
        public bool CheckNotInstallDriverAndRequiredJsonFileExist(bool isProperty = false)
        {
            if (!File.Exists(AppParameter.ConfigPath) || !File.Exists(AppParameter.IdsPath))
            {
                _logger.Info("config.json or ids.json is missing.");
                return false;
            }
            var result = true;
            try
            {
                _ = JsonConvert.DeserializeObject
                    <List<DriverDetailResponse>>(File.ReadAllText(AppParameter.ConfigPath));
                _ = JsonConvert.DeserializeObject
                    <Dictionary<string, Dictionary<string, List<int>>>>(File.ReadAllText(AppParameter.IdsPath));
                // When all drivers are shown, the recorded list is ignored and the run is treated
                // like a first launch.
                if (IsShowingAllDrivers)
                {
                    IsFirstLaunch = true;
                }
                else if (File.Exists(AppParameter.DriverListPath))
                {
                    // Replaces the in-memory record with the one on disk, which carries the model
                    // the previous run was working on.
                    RecordedSystemDrivers = _fileStream.ReadFile(AppParameter.DriverListPath);
                    _logger.Info("RecordedSystemDrivers.SupportedModel: " + RecordedSystemDrivers.SupportedModel);
                    // A model that is already selected in the config takes precedence over the
                    // recorded one.
                    if (string.IsNullOrEmpty(_valtelorConfigInfoViewModel.SelectedSupportedModel))
                    {
                        _valtelorConfigInfoViewModel.SelectedSupportedModel = RecordedSystemDrivers.SupportedModel;
                    }
                    // Drops candidates that the record lists with IsUpdate false, then drops those
                    // already installed at the same version.
                    var needUpdatedDrivers = NeedUpdateDrivers(_updateChecker.GetUpdateTask(RecordedSystemDrivers.SupportedModel));
                    if (File.Exists(AppParameter.InstalledDriverListPath))
                    {
                        needUpdatedDrivers = RemoveInstalledDrivers(needUpdatedDrivers, RecordedSystemDrivers.SupportedModel);
                    }
                    UpdatableDrivers = needUpdatedDrivers.Select(x => new UpdatableDriverViewModel(_taskConsumer, x))
                        .ToList();
                    // Nothing left to install marks the update as finished. Outside the property
                    // getter, the record file is also deleted, so the next check takes the
                    // first-launch path.
                    if (needUpdatedDrivers.Count == 0)
                    {
                        IsUpdateComplete = true;
                        CompleteStatus = UpdateCompletionStatus.Finished;
                        if (!isProperty)
                        {
                            File.Delete(AppParameter.DriverListPath);
                        }
                    }
                }
                else
                {
                    IsFirstLaunch = true;
                }
                _logger.Info("Read config file successed.");
            }
            catch
            {
                result = false;
                _logger.Info("Read config file failed.");
            }
            return result;
        }
        /// <summary>
        /// Rewrites only the first Finished line found after the ProcessFlow header. If the section
        /// or key is missing, the lines stay unchanged, but the file is still rewritten.
        /// </summary>
        public void ChangeFactoryMode(bool isFactoryMode)
        {
            string[] lines = File.ReadAllLines(_iniFilePath, Encoding.UTF8);
            bool sectionFound = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string currentLine = lines[i].Trim();
                if (currentLine.StartsWith("[" + _sectionName + "]"))
                {
                    sectionFound = true;
                }
                else if (sectionFound && currentLine.StartsWith(_inikey))
                {
                    lines[i] = _inikey+" = " + (isFactoryMode ? "0" : "1");
                    break;
                }
            }

            // Leaving factory mode registers the executable in quotes to run after every reboot,
            // then asks Restart to reboot.
            if (!isFactoryMode)
            {
                var localMachineRegistry = new LocalMachineRegistry();
                var exeFileName = AppParameter.AsProcFCFilePath + ".exe";
                SpecificPathRegistryHelper.AlwaysRunApplicationAfterRebooting(localMachineRegistry, "\"" + exeFileName + "\"");
                _viewModelLocator.Restart.RebootWithoutRegistry();
            }
            else
            {
                // Entering factory mode opens the Run key writable and deletes the value named
                // AsProcFCName, but only if it exists, because DeleteValue would throw on a
                // missing value.
                using var runKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (runKey != null && (string)runKey.GetValue(AppParameter.AsProcFCName) != null)
                {
                    runKey.DeleteValue(AppParameter.AsProcFCName);
                }
            }

            // The ini is written back as UTF-8 without a byte order mark.
            var utf8WithoutBom = new UTF8Encoding(false);
            File.WriteAllLines(_iniFilePath, lines, utf8WithoutBom);
            _logger.Trace("Set the value of Finished in AsProcFC.ini to " + (isFactoryMode ? "0" : "1"));
        }
        /// <summary>
        /// Defaults to false when the section or key is absent. The value is the last
        /// space-separated token, so "Finished = 0" yields "0" and true, while "Finished=0" yields
        /// the whole token and false. A missing ini file throws from ReadAllLines.
        /// </summary>
        public bool CheckFactoryMode()
        {
            string[] lines = File.ReadAllLines(_iniFilePath, Encoding.UTF8);
            bool sectionFound = false;
            bool isInFactoryMode = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string currentLine = lines[i].Trim();
                if (currentLine.StartsWith("[" + _sectionName + "]"))
                {
                    sectionFound = true;
                }
                else if (sectionFound && currentLine.StartsWith(_inikey))
                {
                    isInFactoryMode = currentLine.Split(' ').Last() == "0";
                    break;
                }
            }
            return isInFactoryMode;
        }
        private void SetupCommand()
        {
            GetUpdateDrivers = new RelayCommand<string>(GetUpdateDriversCommand);
            UpdateDrivers = new RelayCommand(UpdateSpecifiedDrivers);
        }
        /// <summary>
        /// Builds a new in-memory record of which drivers to update and keeps only the checked
        /// rows. It then opens the installing page and starts each row's Update command on its own
        /// task.
        /// </summary>
        private void UpdateSpecifiedDrivers()
        {
            var driversForUpdating = new List<SystemDriverContent>();
            // With a record file present, the candidates are recomputed for the recorded model and
            // matched against the current rows. Without one, the rows are copied directly.
            if (File.Exists(AppParameter.DriverListPath))
            {
                driversForUpdating = OrganizeSystemDriverList(RemoveInstalledDrivers(_updateChecker.GetUpdateTask(RecordedSystemDrivers.SupportedModel), RecordedSystemDrivers.SupportedModel));
            }
            else
            {
                foreach (var driver in UpdatableDrivers)
                {
                    driversForUpdating.Add(new SystemDriverContent { DriverName = driver.Name, IsUpdate = driver.NeedUpdate });
                }
            }

            // The new record takes its model from the config selection, not from the previous
            // record.
            RecordedSystemDrivers = new SystemDriver { SupportedModel = _valtelorConfigInfoViewModel.SelectedSupportedModel, DriverList = driversForUpdating };
            // Unchecked rows are removed here, so later counts and the installed-record merge see
            // only the drivers being installed.
            UpdatableDrivers = UpdatableDrivers.Where(x => x.NeedUpdate).ToList();
            OnPropertyChanged(nameof(UpdatableDrivers));

            _navigationService.NavigateTo(new Uri("Views/InstallingPage.xaml", UriKind.Relative), new CultureInfo(CultureInfo.CurrentCulture.Name));
            _logger.Debug("Ready to update");
            // Set before any task starts, so completion callbacks raised by those tasks find
            // IsUpdating already true.
            IsUpdating = true;
            // Tasks are started in ascending Priority order, but they run concurrently, so the
            // order fixes only when each one starts.
            UpdatableDrivers.OrderBy(x => x.Priority).ToList().ForEach(x =>
            {
                Task.Factory.StartNew(() =>
                {
                    x.Update.Execute(null);
                });
            });
        }
        /// <summary>
        /// Candidates are filtered only against the installed record here, not against the recorded
        /// driver list.
        /// </summary>
        private void GetUpdateDriversCommand(string selectedModel)
        {
            _selectedModel = selectedModel;
            var updatableDrivers = _updateChecker.GetUpdateTask(selectedModel);
            updatableDrivers = RemoveInstalledDrivers(updatableDrivers, selectedModel);
            if (updatableDrivers.Count > 0)
            {
                _navigationService.NavigateTo(new Uri("Views/SelectionPage.xaml", UriKind.Relative), new CultureInfo(CultureInfo.CurrentCulture.Name));
                UpdatableDrivers = updatableDrivers.Select(x => new UpdatableDriverViewModel(_taskConsumer, x)).ToList();
                // In factory mode the selection page is skipped and every candidate (initially as
                // checked as its row makes it) is started immediately.
                if (IsFactoryMode)
                {
                    UpdateSpecifiedDrivers();
                }
            }
            else
            {
                // With nothing to install, factory mode is turned off. That registers the startup
                // entry and requests a reboot.
                CompleteStatus = UpdateCompletionStatus.Finished;
                _navigationService.NavigateTo(new Uri("Views/InstallationCompletePage.xaml", UriKind.Relative), new CultureInfo(CultureInfo.CurrentCulture.Name));
                if (IsFactoryMode)
                {
                    ChangeFactoryMode(false);
                }
            }
        }
        /// <summary>
        /// Rereads the record file and removes each candidate that the file lists by name with
        /// IsUpdate false. It iterates a copy so the original list can be modified during the loop,
        /// and it returns that same modified list.
        /// </summary>
        private List<UpdatableDriver> NeedUpdateDrivers(List<UpdatableDriver> updatableDrivers)
        {
            SystemDriver systemDriver = _fileStream.ReadFile(AppParameter.DriverListPath);
            foreach (UpdatableDriver updatableDriver in updatableDrivers.ToList())
            {
                foreach (SystemDriverContent driverInfo in systemDriver.DriverList)
                {
                    if (updatableDriver.Name == driverInfo.DriverName && !driverInfo.IsUpdate)
                    {
                        updatableDrivers.Remove(updatableDriver);
                    }
                }
            }
            return updatableDrivers;
        }
        /// <summary>
        /// Does nothing when all drivers are shown or no installed record exists. Only entries
        /// stored under the given model count, and a candidate is removed only when both name and
        /// version match. For example, installed X 1.0 against candidate X 1.1 keeps the candidate.
        /// </summary>
        private List<UpdatableDriver> RemoveInstalledDrivers(List<UpdatableDriver> updatableDrivers, string selectedModel)
        {
            if (File.Exists(AppParameter.InstalledDriverListPath) && !IsShowingAllDrivers)
            {
                var installDriverDict = _fileStreamInstalledDriver.ReadFile(AppParameter.InstalledDriverListPath);
                foreach (UpdatableDriver updatableDriver in updatableDrivers.ToList())
                {
                    foreach (var installDriver in installDriverDict.ToList())
                    {
                        if (installDriver.Key == selectedModel)
                        {
                            foreach (var driverInfo in installDriver.Value.InstalledDriverList.ToList())
                            {
                                if (updatableDriver.Name == driverInfo.DriverName && updatableDriver.Version == driverInfo.Version)
                                {
                                    updatableDrivers.Remove(updatableDriver);
                                }
                            }
                        }
                    }
                }
            }
            return updatableDrivers;
        }
        /// <summary>
        /// Maps each candidate to a record entry. A candidate that has a row with the same name
        /// takes that row's NeedUpdate value; one with no matching row is added with IsUpdate
        /// false.
        /// </summary>
        private List<SystemDriverContent> OrganizeSystemDriverList(List<UpdatableDriver> updatableDrivers)
        {
            var driversForUpdating = new List<SystemDriverContent>();
            foreach (var updatableDriver in updatableDrivers)
            {
                var driverCount = 0;
                foreach (var driver in UpdatableDrivers)
                {
                    if (updatableDriver.Name == driver.Name)
                    {
                        driversForUpdating.Add(new SystemDriverContent { DriverName = driver.Name, IsUpdate = driver.NeedUpdate });
                        break;
                    }
                    else
                    {
                        // driverCount reaches the row count only after the last row failed to
                        // match. For example, with rows A and B and candidate C, the counts go 1
                        // and then 2, and C is added as false. If there are no rows at all, the
                        // inner loop never runs and the candidate is left out.
                        driverCount++;
                        if (driverCount >= UpdatableDrivers.Count())
                        {
                            driversForUpdating.Add(new SystemDriverContent { DriverName = updatableDriver.Name, IsUpdate = false });
                        }
                    }
                }
            }
            return driversForUpdating;
        }
        /// <summary>
        /// Merges the versions just installed into the record for SelectedSupportedModel. Only
        /// checked drivers without errors count.
        /// </summary>
        private Dictionary<string, InstalledDriver> GetInstalledDriverDictionary()
        {
            List<InstalledDriverContent> installedDriverListContents = new List<InstalledDriverContent>();
            Dictionary<string, InstalledDriver> installedDriverDictionary = new Dictionary<string, InstalledDriver>();
            // Only checked rows without errors are merged. A model that already has an entry is
            // updated in place, and a new model gets a new entry.
            if (File.Exists(AppParameter.InstalledDriverListPath))
            {
                installedDriverDictionary = _fileStreamInstalledDriver.ReadFile(AppParameter.InstalledDriverListPath);
                var dictCount = 0;
                foreach (var installedDriverInfoDict in installedDriverDictionary.ToList())
                {
                    if (installedDriverInfoDict.Key == _valtelorConfigInfoViewModel.SelectedSupportedModel)
                    {
                        InstalledDriver installedDriverInfo = installedDriverInfoDict.Value;
                        foreach (var updatableDriver in UpdatableDrivers)
                        {
                            if (updatableDriver.NeedUpdate && updatableDriver.ErrorCode == UpdateErrorCode.NoError)
                            {
                                var driverCount = 0;
                                // Iterates a copy so that appending to the live list inside the
                                // loop does not break the enumeration. A same-named entry with a
                                // different version has its version replaced and the loop stops.
                                foreach (var driverInfo in installedDriverInfo.InstalledDriverList.ToList())
                                {
                                    if (updatableDriver.Name == driverInfo.DriverName && updatableDriver.Version != driverInfo.Version)
                                    {
                                        driverInfo.Version = updatableDriver.Version;
                                        break;
                                    }
                                    driverCount++;
                                    // driverCount reaches the list's count only when the scan got
                                    // past the last entry without breaking, and the row is then
                                    // appended. For example, with entries A and B and row C, the
                                    // counts go 1 and then 2, and C is appended.
                                    if (driverCount == installedDriverInfo.InstalledDriverList.Count)
                                    {
                                        _logger.Debug("Add driver to InstalledDriverJson with new selected model");
                                        installedDriverInfo.InstalledDriverList.Add(new InstalledDriverContent
                                        {
                                            DriverName = updatableDriver.Name,
                                            Version = updatableDriver.Version
                                        });
                                    }
                                }
                                // An empty list skips the loop above, so the row is appended here
                                // instead.
                                if (installedDriverInfo.InstalledDriverList.Count == 0)
                                {
                                    _logger.Debug("Add driver to InstalledDriverJson with new selected model");
                                    installedDriverInfo.InstalledDriverList.Add(new InstalledDriverContent
                                    {
                                        DriverName = updatableDriver.Name,
                                        Version = updatableDriver.Version
                                    });
                                }
                            }
                        }
                        break;
                    }
                    else
                    {
                        // dictCount reaches the dictionary size only after the last key failed to
                        // match the selected model. A new entry is then built from the qualifying
                        // rows.
                        dictCount++;
                        if (dictCount == installedDriverDictionary.Count)
                        {
                            foreach (var updatableDriver in UpdatableDrivers)
                            {
                                if (updatableDriver.NeedUpdate && updatableDriver.ErrorCode == UpdateErrorCode.NoError)
                                {
                                    _logger.Debug("Add driver to InstalledDriverJson with new selected model");
                                    installedDriverListContents.Add(new InstalledDriverContent { DriverName = updatableDriver.Name, Version = updatableDriver.Version });
                                }
                            }
                            installedDriverDictionary.Add(_valtelorConfigInfoViewModel.SelectedSupportedModel, new InstalledDriver { InstalledDriverList = installedDriverListContents });
                        }
                    }
                }
            }
            else
            {
                // Without a file, a fresh dictionary is returned with a single entry for the
                // selected model.
                _logger.Trace("Install driver count: " + UpdatableDrivers.Count);
                foreach (var updatableDriver in UpdatableDrivers)
                {
                    if (updatableDriver.NeedUpdate && updatableDriver.ErrorCode == UpdateErrorCode.NoError)
                    {
                        _logger.Debug("Add driver to InstalledDriverJson");
                        installedDriverListContents.Add(new InstalledDriverContent { DriverName = updatableDriver.Name, Version = updatableDriver.Version });
                    }
                }
                installedDriverDictionary.Add(_valtelorConfigInfoViewModel.SelectedSupportedModel, new InstalledDriver { InstalledDriverList = installedDriverListContents });
            }
            return installedDriverDictionary;
        }
        /// <summary>
        /// Can be raised for each finished or failed driver. All real work is deferred to
        /// CheckIsUpdateFinishedAndDoAction.
        /// </summary>
        private void OnDriverUpdateDone(IUpdatable doneTask)
        {
            HasAnyFinishedDriverUpdates = true;
            CheckIsUpdateFinishedAndDoAction();
        }
        private void CheckIsUpdateFinishedAndDoAction()
        {
            // Queued on the application dispatcher, so completion handling and navigation run on
            // the UI thread even when the event comes from a worker task.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // A callback queued behind the one that ended the batch finds it ended already.
                if (!IsUpdating)
                {
                    return;
                }
                // Stays true while the task consumer still reports unfinished work, so only the
                // callback that sees it finished runs the steps below.
                IsUpdating = !_taskConsumer.IsFinished;
                if (!IsUpdating)
                {
                    // A remaining record file means more checking is pending (CheckComplete).
                    // Otherwise the status asks for a restart.
                    if (File.Exists(AppParameter.DriverListPath))
                    {
                        CompleteStatus = UpdateCompletionStatus.CheckComplete;
                    }
                    else
                    {
                        CompleteStatus = UpdateCompletionStatus.Restart;
                    }
                    InstalledDriverDictionary = GetInstalledDriverDictionary();
                    // When all drivers are shown, the merged record is kept in memory but not
                    // saved.
                    if (!IsShowingAllDrivers)
                    {
                        _fileStreamInstalledDriver.WriteFile(InstalledDriverDictionary, AppParameter.InstalledDriverListPath, true);
                    }
                    _logger.Debug("Write InstalledDriverList.json finished.");
                    if (HasErrorsOccured)
                    {
                        _dialogService.ShowMessage(MessageHelper.GetErrorHint);
                    }
                    _navigationService.NavigateTo(new Uri("Views/InstallationCompletePage.xaml", UriKind.Relative), new CultureInfo(CultureInfo.CurrentCulture.Name));
                    // In factory mode, the reboot is issued after the completion page has been
                    // requested.
                    if (IsFactoryMode)
                    {
                        _viewModelLocator.Restart.Reboot.Execute(null);
                    }
                }
            }));
        }

        /// <summary>
        /// With 3 rows, 2 checked gives null, 3 checked gives true, and 0 checked gives false. An
        /// empty list gives 0 == 0 and therefore true.
        /// </summary>
        private bool? GetCheckedStatusOfHeaderCheckbox(List<UpdatableDriverViewModel> targetCollection)
        {
            var needUpdateCount = 0;
            bool? isCheckedAll = false;
            foreach (var updatableDriver in targetCollection)
            {
                if (updatableDriver.NeedUpdate) { needUpdateCount++; }
            }
            if (needUpdateCount == targetCollection.Count) { isCheckedAll = true; }
            else if (needUpdateCount != targetCollection.Count && needUpdateCount > 0) { isCheckedAll = null; }
            else { isCheckedAll = false; }
            return isCheckedAll;
        }
        /// <summary>
        /// A null value is treated as false for every row.
        /// </summary>
        private void SetCheckedStatusOfChildCheckboxes(List<UpdatableDriverViewModel> targetCollection, bool? value)
        {
            foreach (var updatableDriver in targetCollection)
            {
                if (value == null)
                {
                    value = false;
                }
                updatableDriver.NeedUpdate = (bool)value;
            }
        }
        private int GetInstalledDriverCount(List<UpdatableDriverViewModel> targetCollection)
        {
            var installedDriverCount = 0;
            foreach (var updatableDriver in targetCollection)
            {
                if (updatableDriver.State == UpdateState.Finished) { installedDriverCount++; }
            }
            return installedDriverCount;
        }
        /// <summary>
        /// Example: 4 checked rows with 1 finished gives 3.
        /// </summary>
        private int GetNotInstalledDriverCount(List<UpdatableDriverViewModel> targetCollection)
        {
            var installedDriverCount = 0;
            var needUpdateCount = 0;
            foreach (var updatableDriver in targetCollection)
            {
                if (updatableDriver.State == UpdateState.Finished) { installedDriverCount++; }
                if (updatableDriver.NeedUpdate) { needUpdateCount++; }
            }
            return needUpdateCount - installedDriverCount;
        }
        private int GetCheckedInstallDriverCount(List<UpdatableDriverViewModel> targetCollection)
        {
            var needUpdateCount = 0;
            foreach (var updatableDriver in targetCollection)
            {
                if (updatableDriver.NeedUpdate) { needUpdateCount++; }
            }
            return needUpdateCount;
        }
        /// <summary>
        /// Turns per-row changes into notifications for the aggregate properties that the view
        /// binds to.
        /// </summary>
        private void OnUpdateTargetPresentationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is UpdatableDriverViewModel)
            {
                if (e.PropertyName == nameof(UpdatableDriverViewModel.NeedUpdate))
                {
                    OnPropertyChanged(nameof(IsAllDriversSelected));
                    OnPropertyChanged(nameof(CheckedInstallDriverCount));
                }
                if (e.PropertyName == nameof(UpdatableDriverViewModel.State))
                {
                    OnPropertyChanged(nameof(InstalledDriverCount));
                    OnPropertyChanged(nameof(NotInstalledDriverCount));
                }
            }
        }
    }
}
